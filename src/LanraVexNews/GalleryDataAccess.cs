/*
 * Gallery data access for the news module, as static methods. Most methods build SQL text by
 * joining strings from ssU9ILleUQ with the owner and qualifier prefixes from
 * QuasaRiaConnectionManager, bind typed parameters, and run the command on a connection taken and
 * released inside that one method. One group of methods decides whether the gallery add-on may be
 * used. It reads setting rows, the module version from DataAccess.SelectModuleVersion and a key
 * checked against the host GUID. CheckForDemoGallery and CheckForGallery cache their answers
 * through DataCache and edsCacheManager. Other methods create galleries, read and write media rows
 * and localized text, and count media. The upload and embed methods store a thumbnail under the
 * portal home folder, then call InsertEmbed and, for a revision that resolves to an article,
 * ArticleRevisionsController.
 */
using static QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3;
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Web;
using System.Web.Hosting;
using DotNetNuke;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using EvriRen.Modules.LanraVexNews.ArticleRevisions;
using Newtonsoft.Json;

namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// Has only static members plus the private GalleryInstallInfo record, so it keeps no instance
    /// state. The only state that lasts between calls is in the database and in the cache entries
    /// written by CheckForDemoGallery and CheckForGallery.
    /// </summary>
    public class GalleryDataAccess
    {
        /// <summary>
        /// Runs one scalar query and returns true only when the scalar is exactly the integer 1.
        /// Any other integer gives false. The cast to int needs the query to return an int. There
        /// is no catch here, so a database error reaches the caller, which in this class is
        /// isGalleryInstaledIsDemo.
        /// </summary>
        private static bool isDotNetNuke7Installed()
        {
            bool returnValue = false;

            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The query text uses dbObjectQualifier, while most queries in this class use
                // GetOwnerAndQualifier. Keep whichever prefix a query already uses when editing
                // its SQL.
                SqlCommand command = new SqlCommand(ssU9ILleUQ(770174) + QuasaRiaConnectionManager.dbObjectQualifier() + ssU9ILleUQ(770348), cn);
                returnValue = (int)command.ExecuteScalar() == 1;
                command.Dispose();
            }

            return returnValue;
        }

        /// <summary>
        /// Reads one setting by numeric id and returns it as text. Convert.ToString turns both a
        /// null scalar (no matching row) and DBNull into an empty string. An exception is logged
        /// and also returns the empty string, so a caller cannot tell a missing setting from a
        /// failed query.
        /// </summary>
        private static string GetSettingValue(int SettingId)
        {
            string returnValue = string.Empty;
            try
            {
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    SqlCommand command = new SqlCommand(ssU9ILleUQ(770430) + QuasaRiaConnectionManager.GetOwnerAndQualifier() + ssU9ILleUQ(770486), cn);
                    // The same parameter-name string from ssU9ILleUQ(181772) is bound to ModuleID
                    // in InsertEmbed and InsertImage, so the setting id travels under that name.
                    command.Parameters.Add(ssU9ILleUQ(181772), SqlDbType.Int).Value = SettingId;
                    returnValue = Convert.ToString(command.ExecuteScalar());
                    command.Dispose();
                }
            }
            catch (Exception exc)
            {
                // Every LogException call in this class passes the current portal settings and the
                // same level value 1. Only the message string differs per call site.
                DataAccess.LogException(exc, ssU9ILleUQ(770580), 1, PortalController.GetCurrentPortalSettings());
            }

            return returnValue;
        }

        /// <summary>
        /// Returns four flags in fixed slots, starting as {false, false, true, false}. Slot 0 is
        /// set when the gallery may be used. Slot 1 is set when setting 6 equals
        /// ssU9ILleUQ(770832). Slot 2 is cleared only inside the dated window. Slot 3 is set when
        /// the version is too low or setting 6 matches neither known string. Example: setting 6
        /// equals ssU9ILleUQ(770832) and the stored date is 10 days old gives {true, true, false,
        /// false}; at 20 days it gives {true, true, true, false}.
        /// </summary>
        public static bool[] isGalleryInstaledIsDemo(string fileURL)
        {
            bool[] galleryAndIsInstalled = new bool[4] { false, false, true, false };
            // When the platform check returns false, no further check runs and the default array
            // is returned unchanged: {false, false, true, false}.
            if (isDotNetNuke7Installed())
            {
                //Check if Gallery is Installed and is Version Suported
                string[] versions = DataAccess.SelectModuleVersion(ssU9ILleUQ(770654)).Split(ssU9ILleUQ(17104).ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                // The version text is split on the characters of ssU9ILleUQ(17104), with empty
                // parts dropped. The first two parts go through TryParse, which leaves 0 for a
                // part that is not a number. Only major is compared below, so minor does not
                // change the result. Example: parts "09" and "02" give major 9, which passes; "08"
                // gives 8, which sets slot 3.
                int major = 0, minor = 0;
                int.TryParse(versions[0], out major);
                int.TryParse(versions[1], out minor);
                // Major must be 9 or higher. Otherwise slot 3 is set, slot 0 stays false, and
                // setting 6 is never read.
                if (major > 8)
                {
                    //now check if is demo period
                    string isTrial = GetSettingValue(6);
                    // Setting 6 is compared with two fixed strings. The first leads to a key check
                    // against setting 18. The second enables the gallery with a date check.
                    // Anything else, including the empty string GetSettingValue returns on error,
                    // sets slot 3.
                    if (isTrial == ssU9ILleUQ(770686))
                    {
                        //Now is evaluation version
                        string FQDNsKey = GetSettingValue(18);
                        // An empty or missing key returns the array as it stands, {false, false,
                        // true, false}. Slot 3 is not set on this path even though slot 0 stays
                        // false.
                        if (string.IsNullOrEmpty(FQDNsKey))
                            return galleryAndIsInstalled;

                        // A key equal to ssU9ILleUQ(18728) enables the gallery without decoding.
                        // That same string is what the upload and embed paths pass as
                        // MediaApproved, and what InsertEmbed binds when isRevision is false.
                        if (FQDNsKey == ssU9ILleUQ(18728))
                            galleryAndIsInstalled[0] = true;
                        else
                        {
                            try
                            {
                                // Any other key goes through DataAccess.DecodeData with the host
                                // GUID and fixed arguments. It counts as valid only when the
                                // decoded text contains that GUID. A decoding exception is logged
                                // and leaves slot 0 false.
                                string guid = DotNetNuke.Entities.Host.Host.GUID;
                                string decodedResult = DataAccess.DecodeData(FQDNsKey, guid, ssU9ILleUQ(770724), ssU9ILleUQ(16294), 2, ssU9ILleUQ(770758), 128);
                                if (decodedResult.Contains(guid))
                                {
                                    galleryAndIsInstalled[0] = true;
                                }
                            }
                            catch (Exception exc)
                            {
                                DataAccess.LogException(exc, ssU9ILleUQ(770794), 1, PortalController.GetCurrentPortalSettings());
                            }
                        }
                    }
                    else if (isTrial == ssU9ILleUQ(770832))
                    {
                        // This branch sets slots 0 and 1 whatever the date. The date only decides
                        // slot 2, through isTimeLimitDemoUnexpired, which is false when no stored
                        // date exists.
                        galleryAndIsInstalled[0] = true;
                        galleryAndIsInstalled[1] = true;
                        if (isTimeLimitDemoUnexpired())
                            galleryAndIsInstalled[2] = false;
                    }
                    else
                        galleryAndIsInstalled[3] = true;
                }
                else
                    galleryAndIsInstalled[3] = true;
            }
            return galleryAndIsInstalled;
        }

        /// <summary>
        /// Answers whether setting 6 equals ssU9ILleUQ(770832) and caches the result. The cast to
        /// bool? turns a missing cache entry into null. A cached false is non-null, so it is
        /// returned without a new query. GetSettingValue returns an empty string on a failed read,
        /// so a failure is stored as false until the entry is dropped.
        /// </summary>
        public static bool CheckForDemoGallery()
        {
            // One fixed key serves the whole installation. CheckForGallery's key includes the
            // portal id instead.
            string cachekey = ssU9ILleUQ(770870);
            bool? checkForGallery = (bool?)DataCache.GetCache(cachekey);
            if (checkForGallery == null)
            {
                checkForGallery = GetSettingValue(6) == ssU9ILleUQ(770832);
                edsCacheManager.SetCache(cachekey, checkForGallery);
            }

            return (checkForGallery.Value);
        }

        /// <summary>
        /// Decides per portal whether the gallery add-on is usable and caches the answer per
        /// portal. It reads one row into GalleryInstallInfo. It then requires Installed, a module
        /// major version above 8, and one of two cases. Either the row's Version equals
        /// ssU9ILleUQ(770686) and its Key equals the sentinel or decodes to text containing the
        /// host GUID, or the Version equals ssU9ILleUQ(770832) and the dated window is still open.
        /// Every other path stores and returns false.
        /// </summary>
        public static bool CheckForGallery(int portalId)
        {
            // Example: portalId 3 gives ssU9ILleUQ(32244) + "3" + ssU9ILleUQ(770934), so each
            // portal keeps its own cached answer.
            string cachekey = ssU9ILleUQ(32244) + portalId + ssU9ILleUQ(770934);
            bool? checkForGallery = (bool?)DataCache.GetCache(cachekey);
            if (checkForGallery == null)
            {
                string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                GalleryInstallInfo galleryInfo = new GalleryInstallInfo();

                // add-on table add-on version - this piece contains SQL
                try
                {
                    // A failed query is logged and leaves galleryInfo at its defaults, with
                    // Installed false. The method then caches false for the portal rather than
                    // throwing.
                    using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                    {
                        SqlCommand command = new SqlCommand(
                            ssU9ILleUQ(770976) + QuasaRiaConnectionManager.dbObjectQualifier() + ssU9ILleUQ(771354) + owner +
                            ssU9ILleUQ(771506) + owner + ssU9ILleUQ(771668) + owner + ssU9ILleUQ(771832), cn);
                        // CommandBehavior.SingleRow returns at most one row, and only that row is
                        // read.
                        SqlDataReader dr = command.ExecuteReader(CommandBehavior.SingleRow);

                        try
                        {
                            if (dr.HasRows)
                            {
                                dr.Read();

                                // Convert.ToBoolean throws on DBNull. That exception lands in the
                                // outer catch, is logged, and the portal is cached as false.
                                galleryInfo.Installed = Convert.ToBoolean(dr[ssU9ILleUQ(772316)]);

                                // Version, Key and Data are copied only when not DBNull. Otherwise
                                // they stay null, and a null Version matches neither string in the
                                // tests below.
                                if (dr[ssU9ILleUQ(19174)] != DBNull.Value)
                                    galleryInfo.Version = dr[ssU9ILleUQ(19174)].ToString();

                                if (dr[ssU9ILleUQ(772342)] != DBNull.Value)
                                    galleryInfo.Key = dr[ssU9ILleUQ(772342)].ToString();

                                if (dr[ssU9ILleUQ(772348)] != DBNull.Value)
                                    galleryInfo.Data = dr[ssU9ILleUQ(772348)].ToString();
                            }
                        }
                        finally
                        {
                            // The reader is disposed in finally, so it is released even if reading
                            // a column throws.
                            if (dr != null)
                                dr.Dispose();
                        }

                        command.Dispose();
                    }
                }
                catch (Exception exc)
                {
                    DataAccess.LogException(exc, ssU9ILleUQ(772366), 1, PortalController.GetCurrentPortalSettings());
                }

                // When Installed is false, the module version is never read and false is stored.
                if (galleryInfo.Installed)
                {
                    //Gallery is Intalled
                    string[] strTemp = DataAccess.SelectModuleVersion(ssU9ILleUQ(770654)).Split(ssU9ILleUQ(17104).ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                    int major = 0, minor = 0;

                    // This path guards against fewer than two parts. A version with no separator
                    // leaves major at 0, so the result is false and not an index error.
                    if (strTemp.Length > 1)
                    {
                        int.TryParse(strTemp[0], out major);
                        int.TryParse(strTemp[1], out minor);
                    }

                    if (major > 8)
                    {
                        //Gallery is Suported Version of Gallery
                        if (galleryInfo.Version == ssU9ILleUQ(770686)) //evaluation version
                        {
                            // The key rules match isGalleryInstaledIsDemo. The sentinel passes
                            // directly; otherwise the decoded key must contain the host GUID.
                            if (galleryInfo.Key == ssU9ILleUQ(18728))
                                checkForGallery = true;
                            else
                            {
                                try
                                {
                                    string guid = DotNetNuke.Entities.Host.Host.GUID;
                                    string decodedResult = DataAccess.DecodeData(galleryInfo.Key, guid, ssU9ILleUQ(770724), ssU9ILleUQ(16294), 2, ssU9ILleUQ(770758), 128);
                                    if (decodedResult.Contains(guid))
                                    {
                                        checkForGallery = true;
                                    }
                                    else
                                    {
                                        checkForGallery = false;
                                    }
                                }
                                catch
                                {
                                    // A decoding failure here gives false silently, with no
                                    // LogException call as isGalleryInstaledIsDemo makes.
                                    checkForGallery = false;
                                }
                            }
                        }
                        else if (galleryInfo.Version == ssU9ILleUQ(770832))
                        {
                            // The dated window is checked only when the cache entry is built.
                            // Later calls return the cached value without looking at the date
                            // again.
                            if (isTimeLimitDemoUnexpired())
                                checkForGallery = true;
                            else
                                checkForGallery = false;
                        }
                        else
                            checkForGallery = false;
                    }
                    else
                        checkForGallery = false;
                }
                else
                    checkForGallery = false;

                // Both true and false are cached. No code in this class removes the entry, so a
                // change to the install row shows here only after the cache entry goes away.
                edsCacheManager.SetCache(cachekey, checkForGallery);
            }

            return (checkForGallery.Value);
        }

        /// <summary>
        /// Reads one stored value by id as text. A missing row or DBNull gives an empty string
        /// through Convert.ToString. There is no catch, so errors go to the caller; in this class
        /// that is isTimeLimitDemoUnexpired, which logs them.
        /// </summary>
        private static string GetDemoCookie(int id)
        {
            string returnValue = string.Empty;

            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand command = new SqlCommand(ssU9ILleUQ(16606) + QuasaRiaConnectionManager.GetOwnerAndQualifier() + ssU9ILleUQ(772428), cn))
                {
                    command.Parameters.Add(ssU9ILleUQ(16738), SqlDbType.Int).Value = id;
                    returnValue = Convert.ToString(command.ExecuteScalar());
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Returns true only when a stored date exists and today is 0 to 15 whole days after it.
        /// The value from GetDemoCookie(5) is decoded, split on ';' and read as year, month and
        /// day. A value that fails to decode, has fewer than three parts, or makes no valid date
        /// throws inside the try, is logged, and gives false.
        /// </summary>
        private static bool isTimeLimitDemoUnexpired()
        {
            bool returnValue = false;
            try
            {
                // Checking hasDemoDate first means a missing row returns false without calling
                // DataAccess.DecodeData.
                if (hasDemoDate(5))
                {
                    string[] values = DataAccess.DecodeData(GetDemoCookie(5), ssU9ILleUQ(772510), ssU9ILleUQ(17176), ssU9ILleUQ(16294), 2, ssU9ILleUQ(17212), 128).Split(new char[] { ';' });
                    // DateTime.Now is local time and the stored date has no time part, so Days
                    // counts whole days from that date's midnight. Example: 23:00 on the 15th day
                    // after gives 15.96 days, Days 15, and true. The 16th day gives 16 and false.
                    TimeSpan timeSpan = DateTime.Now - new DateTime(Convert.ToInt32(values[0]), Convert.ToInt32(values[1]), Convert.ToInt32(values[2]));
                    // The lower bound rejects stored dates in the future, whose TimeSpan.Days is
                    // negative.
                    if (timeSpan.Days < 16 & timeSpan.Days >= 0)
                    {
                        returnValue = true;
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, ssU9ILleUQ(772576), 1, PortalController.GetCurrentPortalSettings());
            }

            return returnValue;
        }

        /// <summary>
        /// Returns true only when the scalar for the id is exactly the integer 1. It binds the same
        /// parameter-name string as GetDemoCookie, and the cast to int needs the query to return an
        /// int.
        /// </summary>
        private static bool hasDemoDate(int id)
        {
            bool returnValue = false;

            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand command = new SqlCommand(ssU9ILleUQ(772614) + QuasaRiaConnectionManager.GetOwnerAndQualifier() + ssU9ILleUQ(772708), cn))
                {
                    command.Parameters.Add(ssU9ILleUQ(16738), SqlDbType.Int).Value = id;
                    returnValue = (int)command.ExecuteScalar() == 1;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Fills a DataSet with one table, named by ssU9ILleUQ(773590), from a query bound to the
        /// portal id. The DataSet comes back even when the table has no rows. There is no catch, so
        /// database errors reach the caller.
        /// </summary>
        public static DataSet GetPageToOpenGallery(int PortalID)
        {
            DataSet ds = new DataSet();
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                SqlCommand cd = new SqlCommand(ssU9ILleUQ(772830) + owner + ssU9ILleUQ(772936) + owner + ssU9ILleUQ(773018) + owner + ssU9ILleUQ(773262) + owner + ssU9ILleUQ(773396), cn);
                cd.Parameters.Add(ssU9ILleUQ(20846), SqlDbType.Int).Value = PortalID;
                SqlDataAdapter ad = new SqlDataAdapter(cd);
                ad.Fill(ds, ssU9ILleUQ(773590));
                cd.Dispose();
            }
            return ds;
        }

        /// <summary>
        /// Looks up a desktop module by name for the portal and compares its version text with
        /// major and minor. A missing module returns false. Any parsing exception is swallowed and
        /// also gives false.
        /// </summary>
        public static bool isGalleryVersionInstalled(int portalId, int major, int minor, int revision)
        {
            bool returnValue = false;

            //Check if Gallery is Installed
            DesktopModuleInfo desktopModule = DesktopModuleController.GetDesktopModuleByModuleName(ssU9ILleUQ(773608), portalId);
            // Parsing is positional. Characters 0 to 1 are read as major and characters 3 to 4 as
            // minor, so the version text must start with two digits, one separator character and
            // two more digits. A shorter text throws in Substring and ends as false.
            if (desktopModule != null)
            {
                try
                {
                    if (desktopModule.Version.Contains(ssU9ILleUQ(17104)))
                    {
                        int thisMajor = Convert.ToInt32(desktopModule.Version.Substring(0, 2));
                        int thisMinor = Convert.ToInt32(desktopModule.Version.Substring(3, 2));

                        // Example: a version whose first two characters are 09 and whose
                        // characters 3 to 4 are 02 gives 9 and 2. Asked for 9.1 it returns true,
                        // for 9.3 false, and for 8.5 true, because a higher major passes whatever
                        // the minor.
                        if ((thisMajor > major) || ((thisMajor == major) && (thisMinor >= minor)))
                            returnValue = true;
                    }
                }
                catch (Exception exc) { }
            }

            return returnValue;
        }

        /// <summary>
        /// Runs one batch bound to the portal id and returns its scalar as an int. Convert.ToInt32
        /// gives 0 for a null scalar and throws on DBNull. There is no catch, so database errors
        /// reach the caller.
        /// </summary>
        public static int GetOrCreateDefaultNewsGalleryCategoryID(int PortalID)
        {
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            int returnValue = 0;
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                SqlCommand command = new SqlCommand(ssU9ILleUQ(773640) + owner + ssU9ILleUQ(773794) + owner + ssU9ILleUQ(774200) + owner + ssU9ILleUQ(774652), cn);
                command.Parameters.Add(ssU9ILleUQ(20846), SqlDbType.Int).Value = PortalID;
                returnValue = Convert.ToInt32(command.ExecuteScalar());
                command.Dispose();
            }

            return returnValue;
        }

        /// <summary>
        /// Same pattern with portal, category and user ids bound. Here errors are logged and give
        /// 0, so callers must treat 0 as no id.
        /// </summary>
        public static int GetOrCreateNewsSharedGalleryID(int PortalID, int CategoryID, int UserID)
        {
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            int returnValue = 0;

            try
            {
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    SqlCommand command = new SqlCommand(ssU9ILleUQ(775272) + owner + ssU9ILleUQ(775424) + owner + ssU9ILleUQ(775914) + owner + ssU9ILleUQ(776492), cn);
                    command.Parameters.Add(ssU9ILleUQ(20846), SqlDbType.Int).Value = PortalID;
                    command.Parameters.Add(ssU9ILleUQ(274620), SqlDbType.Int).Value = CategoryID;
                    command.Parameters.Add(ssU9ILleUQ(20892), SqlDbType.Int).Value = UserID;
                    // Convert.ToInt32 gives 0 for a null scalar. That matches the value returned
                    // from the catch, so the two cases look the same to a caller.
                    returnValue = Convert.ToInt32(command.ExecuteScalar());
                    command.Dispose();
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, ssU9ILleUQ(777422), 1, PortalController.GetCurrentPortalSettings());
            }

            return returnValue;
        }

        /// <summary>
        /// Inserts a gallery and returns the scalar from ExecuteScalar as an int. It has no catch,
        /// so errors reach the caller.
        /// </summary>
        public static int InsertGallery(int PortalID, int CategoryID, string GalleryName, string GalleryDescription, int UserID)
        {
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            int returnValue = 0;
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                SqlCommand command = new SqlCommand(ssU9ILleUQ(777514) + owner + ssU9ILleUQ(777814) + owner + ssU9ILleUQ(778272), cn);
                command.Parameters.Add(ssU9ILleUQ(20846), SqlDbType.Int).Value = PortalID;
                command.Parameters.Add(ssU9ILleUQ(274620), SqlDbType.Int).Value = CategoryID;
                // Name and description have declared sizes of 500 and 2000. SqlParameter sends at
                // most that many characters of a variable-length value, so longer text is cut when
                // sent.
                command.Parameters.Add(ssU9ILleUQ(778824), SqlDbType.NVarChar, 500).Value = GalleryName;
                command.Parameters.Add(ssU9ILleUQ(778852), SqlDbType.NVarChar, 2000).Value = GalleryDescription;
                command.Parameters.Add(ssU9ILleUQ(20892), SqlDbType.Int).Value = UserID;
                returnValue = Convert.ToInt32(command.ExecuteScalar());
                command.Dispose();
            }

            return returnValue;
        }

        /// <summary>
        /// Updates name and description for one gallery id. The query prefix ssU9ILleUQ(28548) is
        /// shared with the direct branch of UpdateShowMedia.
        /// </summary>
        public static void UpdateGalley(int GalleryID, string GalleryName, string GalleryDescription)
        {
            // A null description is replaced before binding. GalleryName gets no such replacement.
            if (GalleryDescription == null)
                GalleryDescription = ssU9ILleUQ(19174);

            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                SqlCommand command = new SqlCommand(ssU9ILleUQ(28548) + QuasaRiaConnectionManager.GetOwnerAndQualifier() + ssU9ILleUQ(778894), cn);
                command.Parameters.Add(ssU9ILleUQ(342180), SqlDbType.Int).Value = GalleryID;
                command.Parameters.Add(ssU9ILleUQ(778824), SqlDbType.NVarChar, 500).Value = GalleryName;
                command.Parameters.Add(ssU9ILleUQ(778852), SqlDbType.NVarChar, 2000).Value = GalleryDescription;
                command.ExecuteNonQuery();
                command.Dispose();
            }
        }

        /// <summary>
        /// Fills one table, named by ssU9ILleUQ(779276), with rows for the picture and portal. An
        /// empty table means no rows matched.
        /// </summary>
        public static DataSet GetMediaLocalizedLanguages(int PictureID, int PortalID)
        {
            DataSet ds = new DataSet();

            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                SqlCommand command = new SqlCommand(ssU9ILleUQ(23966) + QuasaRiaConnectionManager.GetOwnerAndQualifier() + ssU9ILleUQ(779122), cn);
                command.Parameters.Add(ssU9ILleUQ(20868), SqlDbType.Int).Value = PictureID;
                command.Parameters.Add(ssU9ILleUQ(20846), SqlDbType.Int).Value = PortalID;
                SqlDataAdapter ad = new SqlDataAdapter(command);
                ad.Fill(ds, ssU9ILleUQ(779276));
                command.Dispose();
            }

            return ds;
        }

        /// <summary>
        /// Returns a two-slot array with the title in slot 0 and the description in slot 1, taken
        /// from the one matching row. Both slots stay null when no row matches. A DBNull column
        /// becomes an empty string through Convert.ToString. It shares its query prefix with
        /// GetMediaTitleAndDescription but adds locale and portal filters.
        /// </summary>
        public static string[] GetLocalizedMediaTitleAndDescription(int PictureID, string LocaleCode, int PortalID)
        {
            string[] returnData = new string[2];

            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand command = new SqlCommand(ssU9ILleUQ(779288) + QuasaRiaConnectionManager.GetOwnerAndQualifier() + ssU9ILleUQ(779360), cn))
                {
                    command.Parameters.Add(ssU9ILleUQ(20868), SqlDbType.Int).Value = PictureID;
                    command.Parameters.Add(ssU9ILleUQ(41648), SqlDbType.NVarChar, 20).Value = LocaleCode;
                    command.Parameters.Add(ssU9ILleUQ(20846), SqlDbType.Int).Value = PortalID;

                    using (SqlDataReader dr = command.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        if (dr.HasRows)
                        {
                            dr.Read();
                            returnData[0] = Convert.ToString(dr[ssU9ILleUQ(17474)]);
                            returnData[1] = Convert.ToString(dr[ssU9ILleUQ(30184)]);
                        }
                    }
                }
            }

            return returnData;
        }

        /// <summary>
        /// Returns the affected-row count from ExecuteNonQuery, not an id. The count depends on how
        /// many statements the batch runs and whether it reports row counts.
        /// </summary>
        public static int InsertUpdateMediaContentLocalization(int PictureID, string LocaleCode, string LocaleString, string Title, string Description, string MediaUrl, int PortalID)
        {
            int returnValue = 0;
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                SqlCommand command = new SqlCommand(ssU9ILleUQ(779570) + owner + ssU9ILleUQ(779652) + owner + ssU9ILleUQ(779904) + owner + ssU9ILleUQ(780454), cn);
                command.Parameters.Add(ssU9ILleUQ(20868), SqlDbType.Int).Value = PictureID;
                command.Parameters.Add(ssU9ILleUQ(41648), SqlDbType.NVarChar, 20).Value = LocaleCode;
                command.Parameters.Add(ssU9ILleUQ(780902), SqlDbType.NVarChar, 150).Value = LocaleString;
                command.Parameters.Add(ssU9ILleUQ(780932), SqlDbType.NVarChar, 250).Value = Title;
                // Size -1 sends the description as nvarchar(max), so it is not cut. The other text
                // parameters are cut at their declared sizes.
                command.Parameters.Add(ssU9ILleUQ(644210), SqlDbType.NVarChar, -1).Value = Description;
                command.Parameters.Add(ssU9ILleUQ(780948), SqlDbType.NVarChar, 1500).Value = MediaUrl;
                command.Parameters.Add(ssU9ILleUQ(20846), SqlDbType.Int).Value = PortalID;
                returnValue = command.ExecuteNonQuery();
                command.Dispose();
            }

            return returnValue;
        }

        /// <summary>
        /// Copies localization from one gallery id to another in one batch. It returns nothing and
        /// has no catch, so errors reach the caller.
        /// </summary>
        public static void CopyGalleryLocalization(int GalleryIDToCopyFrom, int GalleryIDToCopyTo)
        {
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                SqlCommand command = new SqlCommand(ssU9ILleUQ(780970) + owner + ssU9ILleUQ(781012) + owner + ssU9ILleUQ(781340), cn);
                command.Parameters.Add(ssU9ILleUQ(781488), SqlDbType.Int).Value = GalleryIDToCopyFrom;
                command.Parameters.Add(ssU9ILleUQ(781532), SqlDbType.Int).Value = GalleryIDToCopyTo;
                command.ExecuteNonQuery();
                command.Dispose();
            }
        }

        /// <summary>
        /// Same pattern as CopyGalleryLocalization, with the same query prefix ssU9ILleUQ(780970)
        /// but a different body, and picture ids instead of gallery ids.
        /// </summary>
        public static void CopyMediaContentLocalization(int PictureIDToCopyFrom, int PictureIDToCopyTo)
        {
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                SqlCommand command = new SqlCommand(ssU9ILleUQ(780970) + owner + ssU9ILleUQ(781572) + owner + ssU9ILleUQ(781998), cn);
                command.Parameters.Add(ssU9ILleUQ(782142), SqlDbType.Int).Value = PictureIDToCopyFrom;
                command.Parameters.Add(ssU9ILleUQ(782186), SqlDbType.Int).Value = PictureIDToCopyTo;
                command.ExecuteNonQuery();
                command.Dispose();
            }
        }

        /// <summary>
        /// Returns the stored extension text, or an empty string when there is no row or the column
        /// is DBNull.
        /// </summary>
        public static string SelectFileExtension(int PictureID)
        {
            string returnValue = string.Empty;

            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                SqlCommand command = new SqlCommand(ssU9ILleUQ(782226) + QuasaRiaConnectionManager.GetOwnerAndQualifier() + ssU9ILleUQ(782282), cn);
                command.Parameters.Add(ssU9ILleUQ(20868), SqlDbType.Int).Value = PictureID;
                object obj = command.ExecuteScalar();

                // The null test covers the no-row case. DBNull passes the test but
                // Convert.ToString turns it into an empty string.
                if (obj != null) returnValue = Convert.ToString(obj);
            }

            return returnValue;
        }

        /// <summary>
        /// Returns a GalleryMedia even when no row matches, with every field left at its default,
        /// so null cannot be used to detect a missing row. The first four columns are cast directly
        /// and throw on DBNull. The rest are copied only when not DBNull.
        /// </summary>
        public static GalleryMedia LoadSingleMediaWithInfo(int PictureID, string LocaleCode)
        {
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            GalleryMedia g = new GalleryMedia();

            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                string sqlQuery = ssU9ILleUQ(782380) + owner + ssU9ILleUQ(783100) + owner + ssU9ILleUQ(784480) + owner + ssU9ILleUQ(784572);
                SqlCommand command = new SqlCommand(sqlQuery, cn);
                command.Parameters.Add(ssU9ILleUQ(20868), SqlDbType.Int).Value = PictureID;
                command.Parameters.Add(ssU9ILleUQ(41648), SqlDbType.NVarChar, 20).Value = LocaleCode;

                // SingleRow means the while loop below runs at most once.
                SqlDataReader dataReader = command.ExecuteReader(CommandBehavior.SingleRow);

                if (dataReader.HasRows)
                {
                    while (dataReader.Read())
                    {
                        // The casts need exact column types. The ids must come back as int and the
                        // text columns as string.
                        g.PictureID = (int)dataReader[ssU9ILleUQ(24116)];
                        g.UploaderUserID = (int)dataReader[ssU9ILleUQ(24138)];
                        g.GalleryID = (int)dataReader[ssU9ILleUQ(30252)];
                        g.FileName = (string)dataReader[ssU9ILleUQ(30164)];

                        if (dataReader[ssU9ILleUQ(17474)] != DBNull.Value)
                            g.Title = (string)dataReader[ssU9ILleUQ(17474)];

                        if (dataReader[ssU9ILleUQ(30184)] != DBNull.Value)
                            g.Description = (string)dataReader[ssU9ILleUQ(30184)];

                        if (dataReader[ssU9ILleUQ(30210)] != DBNull.Value)
                            g.ThumbUrl = (string)dataReader[ssU9ILleUQ(30210)];

                        if (dataReader[ssU9ILleUQ(30230)] != DBNull.Value)
                            g.MediaType = (string)dataReader[ssU9ILleUQ(30230)];

                        if (dataReader[ssU9ILleUQ(30274)] != DBNull.Value)
                            g.ShortEmbedUrl = (string)dataReader[ssU9ILleUQ(30274)];

                        if (dataReader[ssU9ILleUQ(30304)] != DBNull.Value)
                            g.ViewerThumb = (string)dataReader[ssU9ILleUQ(30304)];

                        if (dataReader[ssU9ILleUQ(30330)] != DBNull.Value)
                            g.Info = (string)dataReader[ssU9ILleUQ(30330)];

                        if (dataReader[ssU9ILleUQ(30742)] != DBNull.Value)
                            g.ImageUrl = (string)dataReader[ssU9ILleUQ(30742)];

                        if (dataReader[ssU9ILleUQ(30370)] != DBNull.Value)
                            g.HiResVersion = (string)dataReader[ssU9ILleUQ(30370)];

                        if (dataReader[ssU9ILleUQ(784994)] != DBNull.Value)
                            g.ExifMetaData = (string)dataReader[ssU9ILleUQ(784994)];

                        // Unboxing to double needs the GPS columns to be SQL float. A real or
                        // decimal column would throw here.
                        if (dataReader[ssU9ILleUQ(785014)] != DBNull.Value)
                            g.GPSLatitude = (double)dataReader[ssU9ILleUQ(785014)];

                        if (dataReader[ssU9ILleUQ(785040)] != DBNull.Value)
                            g.GPSLongitude = (double)dataReader[ssU9ILleUQ(785040)];
                    }
                }
                dataReader.Close();
                command.Dispose();
            }

            return g;
        }

        /// <summary>
        /// Records one download of a picture with the user and IP. It returns nothing and has no
        /// catch.
        /// </summary>
        public static void InsertMediaDownloadInfo(int PictureID, int UserID, string DownloadIP)
        {
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                SqlCommand command = new SqlCommand(ssU9ILleUQ(785068) + owner + ssU9ILleUQ(785108) + owner + ssU9ILleUQ(785458) + owner + ssU9ILleUQ(785760), cn);
                command.Parameters.Add(ssU9ILleUQ(20868), SqlDbType.Int).Value = PictureID;
                // A UserID of -1 is sent as NULL. Any other value, including 0, is sent as given.
                command.Parameters.Add(ssU9ILleUQ(20892), SqlDbType.Int).Value = UserID == -1 ? (object)DBNull.Value : (object)UserID;
                command.Parameters.Add(ssU9ILleUQ(785884), SqlDbType.NVarChar, 50).Value = DownloadIP;
                command.ExecuteNonQuery();
                command.Dispose();
            }
        }

        /// <summary>
        /// Fills one table, named by ssU9ILleUQ(786362), with the thumbnail rows for a gallery id.
        /// </summary>
        public static DataSet GetThumbs(int GalleryID)
        {
            DataSet ds = new DataSet();
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                SqlCommand command = new SqlCommand(ssU9ILleUQ(785910) + QuasaRiaConnectionManager.GetOwnerAndQualifier() + ssU9ILleUQ(786276), cn);
                command.Parameters.Add(ssU9ILleUQ(342180), SqlDbType.Int).Value = GalleryID;
                SqlDataAdapter ad = new SqlDataAdapter(command);
                ad.Fill(ds, ssU9ILleUQ(786362));
                command.Dispose();
            }
            return ds;
        }

        /// <summary>
        /// Queues a video for later processing by picture id. The UploadVideoFileToWistia path
        /// passes service code 0 and the UploadVideoFileToVimeo path passes 1. The scalar from
        /// ExecuteScalar is discarded.
        /// </summary>
        public static void SaveVideoServiceSchedulerItem(int PictureID, string VideoID, int VideoService)
        {
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                SqlCommand command = new SqlCommand(ssU9ILleUQ(786384) + QuasaRiaConnectionManager.dbObjectQualifier() + ssU9ILleUQ(786738) + owner + ssU9ILleUQ(787004) + owner + ssU9ILleUQ(787298), cn);
                command.Parameters.Add(ssU9ILleUQ(20868), SqlDbType.Int).Value = PictureID;
                // The video id is wrapped on both sides with ssU9ILleUQ(1902) before binding. The
                // wrapped text must fit the declared 64 characters or it is cut when sent.
                command.Parameters.Add(ssU9ILleUQ(787950), SqlDbType.NVarChar, 64).Value = ssU9ILleUQ(1902) + VideoID + ssU9ILleUQ(1902);
                command.Parameters.Add(ssU9ILleUQ(787970), SqlDbType.Int).Value = VideoService;

                command.ExecuteScalar();
                command.Dispose();
            }
        }

        /// <summary>
        /// With a positive revisionId, the change goes to ArticleRevisionsController with the
        /// inverse of showMedia as its last argument. With 0 or a negative value, a direct update
        /// runs on the media row.
        /// </summary>
        public static void UpdateShowMedia(int PictureID, int revisionId, bool showMedia)
        {
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                if (revisionId > 0)
                    ArticleRevisionsController.UpdateArticleGalleryMediaRevision(revisionId, PictureID, string.Empty, string.Empty, !showMedia);
                else
                {
                    SqlCommand command = new SqlCommand(ssU9ILleUQ(28548) + QuasaRiaConnectionManager.GetOwnerAndQualifier() + ssU9ILleUQ(788000), cn);
                    command.Parameters.Add(ssU9ILleUQ(20868), SqlDbType.Int).Value = PictureID;
                    command.ExecuteNonQuery();
                    command.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns two slots read from one row. The column named by ssU9ILleUQ(790272) goes to slot
        /// 0 and the one named by ssU9ILleUQ(790300) to slot 1. Both slots stay null when no row
        /// comes back and become empty strings when DBNull.
        /// </summary>
        public static string[] SelectWistiaAndVimeoAPIKey(int PortalID)
        {
            string[] returnValue = new string[2];
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The portal id is placed into the SQL text twice as a number. Each of those
                // places follows a part built with dbObjectQualifier.
                SqlCommand command = new SqlCommand(ssU9ILleUQ(788254) + QuasaRiaConnectionManager.dbObjectQualifier() + ssU9ILleUQ(788824) + owner +
                    ssU9ILleUQ(789100) + PortalID + ssU9ILleUQ(789188) + QuasaRiaConnectionManager.dbObjectQualifier() + ssU9ILleUQ(789616) +
                    owner + ssU9ILleUQ(789100) + PortalID + ssU9ILleUQ(789898), cn);
                SqlDataReader dr = command.ExecuteReader(CommandBehavior.SingleRow);

                try
                {
                    if (dr.HasRows)
                    {
                        dr.Read();
                        returnValue[0] = Convert.ToString(dr[ssU9ILleUQ(790272)]);
                        returnValue[1] = Convert.ToString(dr[ssU9ILleUQ(790300)]);
                    }
                }
                finally
                {
                    if (dr != null)
                        dr.Dispose();
                }

                command.Dispose();
            }

            return returnValue;
        }

        /// <summary>
        /// Uploads a posted file and registers it as an embed. It builds a multipart body in memory
        /// and posts it to a fixed URL, then parses the JSON reply into WistiaUploadResult. Only
        /// when result.type matches ssU9ILleUQ(790850) does it save a thumbnail, call InsertEmbed
        /// and queue the scheduler item. Any exception is logged and returns false.
        /// </summary>
        public static bool UploadVideoFileToWistia(PortalSettings portalSettings, string wistiaAPIKey, int UserId, int ModuleId, int galleryId, HttpPostedFile postedFile, int revisionId)
        {
            try
            {
                // The boundary is a fixed prefix plus DateTime.Now.Ticks. The same boundaryId is
                // written into the body and into ContentType, and the two must match for the
                // server to split the parts.
                string boundaryId = ssU9ILleUQ(790330) + DateTime.Now.Ticks.ToString(ssU9ILleUQ(19174));

                //build multi-part form for POST
                StringBuilder sb = new StringBuilder();
                sb.Append( ssU9ILleUQ(790388) + boundaryId + ssU9ILleUQ(7112));
                sb.Append( ssU9ILleUQ(790396));
                sb.Append(wistiaAPIKey);
                sb.Append( ssU9ILleUQ(790510) + boundaryId + ssU9ILleUQ(7112));
                sb.AppendFormat( ssU9ILleUQ(790522), postedFile.FileName);

                //get file into a byte array
                var fileData = new byte[] {};
                using (var ms = new MemoryStream())
                {
                    // The whole body, file bytes included, is held in a MemoryStream and then
                    // copied to an array. Memory use therefore grows with the upload size, and
                    // ContentLength is taken from that array.
                    byte[] data = Encoding.UTF8.GetBytes(sb.ToString());
                    ms.Write(data, 0, data.Length);

                    //copy bytes from file stream to upload request stream
                    using (var fileStream = postedFile.InputStream)
                    {
                        // The posted stream is copied in 1024-byte chunks until Read returns 0.
                        // Disposing it through using closes the posted file's input stream.
                        var tempbuffer = new byte[1024];
                        int bytesRead = 0;
                        while ((bytesRead = fileStream.Read(tempbuffer, 0, tempbuffer.Length)) != 0)
                        {
                            ms.Write(tempbuffer, 0, bytesRead);
                        }
                    }

                    //add trailing boundary line 
                    data = Encoding.UTF8.GetBytes( ssU9ILleUQ(790510) + boundaryId + ssU9ILleUQ(790388));
                    ms.Write(data, 0, data.Length);
                    fileData = ms.ToArray();
                }

                //send upload request to Wistia
                ServicePointManager.Expect100Continue = false;
                // The line above sets ServicePointManager.Expect100Continue, a process-wide
                // setting. It also applies to requests made later elsewhere in the application.
                var req = (HttpWebRequest)WebRequest.Create( ssU9ILleUQ(790732));
                req.Method =  ssU9ILleUQ(306740);
                req.Expect = String.Empty;
                req.Headers.Clear();
                // Headers are cleared first, so only the headers set here and the content length
                // go out with the request.
                req.ContentType =  ssU9ILleUQ(790786) + boundaryId;
                req.ContentLength = fileData.Length;
                // The request stream is written, flushed and closed before GetResponse.
                // HttpWebRequest needs the stream closed before it reads the response.
                var reqStream = req.GetRequestStream();

                //write file to request stream
                reqStream.Write(fileData, 0, fileData.Length);
                reqStream.Flush();
                reqStream.Close();

                //get response from the request
                var resp = req.GetResponse();
                var receiveStream = resp.GetResponseStream();
                var readStream = new StreamReader(receiveStream);
                var json = readStream.ReadToEnd();

                //process response
                WistiaUploadResult result = JsonConvert.DeserializeObject<WistiaUploadResult>(json);
                // ToLowerInvariant makes the match ignore the case of the reply. A missing type
                // throws on the null and ends in the catch as false.
                if (result.type.ToLowerInvariant() ==  ssU9ILleUQ(790850))
                {
                    //get gallery
                    var category = DataAccess.SelectGalleryCategory(galleryId);

                    // Create Full Path and File
                    if (!Directory.Exists(portalSettings.HomeDirectoryMapPath + ssU9ILleUQ(790864) + category + ssU9ILleUQ(19244) + galleryId.ToString()))
                    {
                        // The physical gallery folder is HomeDirectoryMapPath + ssU9ILleUQ(790864)
                        // + category + ssU9ILleUQ(19244) + galleryId. The thumbnail paths below
                        // build the same folder in virtual form, from HomeDirectory with
                        // ssU9ILleUQ(790922) and ssU9ILleUQ(3230).
                        Directory.CreateDirectory(portalSettings.HomeDirectoryMapPath + ssU9ILleUQ(790864) + category +  ssU9ILleUQ(19244) + galleryId.ToString());
                    }

                    // Media details
                    string mediaInfo =  ssU9ILleUQ(790904) + result.id;
                    // thumb ends as the bare file name, later passed as ViewerThumb. strSavedThumb
                    // ends as the virtual path, passed as ThumbUrl.
                    string thumb = string.Empty;

                    string strSavedThumb = string.Empty;

                    //save the thumbnail image that Wistia creates
                    try
                    {
                        //copy wistia thumbnail image from url with hashId as file name
                        WebClient webClient = new WebClient();
                        // The thumbnail is named from result.hashed_id with the extension
                        // ssU9ILleUQ(307216). HostingEnvironment.MapPath turns the virtual path
                        // into the physical target.
                        strSavedThumb = portalSettings.HomeDirectory + ssU9ILleUQ(790922) + category
                                      + ssU9ILleUQ(3230) + galleryId + ssU9ILleUQ(3230) +  result.hashed_id +  ssU9ILleUQ(307216);
                        // WebClient.DownloadFile replaces an existing file of the same name. A
                        // null thumbnail or a failed download falls into the catch below.
                        webClient.DownloadFile(result.thumbnail.url, HostingEnvironment.MapPath(strSavedThumb));
                        webClient.Dispose();
                        thumb = Path.GetFileName(strSavedThumb);
                    }
                    catch
                    {
                        //use default thumbnail because no image was given, or could not be resolved.
                        strSavedThumb =  ssU9ILleUQ(790962);
                        // The default image is copied under a name free in the gallery folder.
                        // Starting from ssU9ILleUQ(791062), the loop appends 1, 2, 3 and so on to
                        // the base name. Example: if the base name and base1 both exist, the copy
                        // is named base2.
                        int counter = 1;
                        thumb =  ssU9ILleUQ(791062);
                        string fileNameOnly = Path.GetFileNameWithoutExtension(thumb);
                        string extension = Path.GetExtension(thumb);
                        while (File.Exists(portalSettings.HomeDirectoryMapPath + ssU9ILleUQ(790864) + category + ssU9ILleUQ(19244) + galleryId + ssU9ILleUQ(19244) + thumb))
                        {
                            thumb = fileNameOnly + counter + extension;
                            counter++;
                        }

                        File.Copy(HostingEnvironment.MapPath(strSavedThumb), portalSettings.HomeDirectoryMapPath + ssU9ILleUQ(790864) + category + ssU9ILleUQ(19244) + galleryId + ssU9ILleUQ(19244) + thumb);
                        // After the copy, strSavedThumb is rebuilt as the virtual path of the
                        // copied file, so ThumbUrl points at the copy rather than at the default
                        // image.
                        strSavedThumb = portalSettings.HomeDirectory + ssU9ILleUQ(790922) + category
                                      + ssU9ILleUQ(3230) + galleryId + ssU9ILleUQ(3230) + thumb;
                    }

                    //complete meta info
                    string MediaPath =  ssU9ILleUQ(791084) + result.hashed_id +  ssU9ILleUQ(791176);

                    //Add to Gallery
                    var applyToRevision = false;

                    // A revision applies only when revisionId is nonzero and resolves to a nonzero
                    // article id. Otherwise the media is inserted with isRevision false.
                    if (revisionId != 0)
                    {
                        int articleId = ArticleRevisionsController.SelectArticleIdByRevisionId(revisionId);
                        if (articleId != 0)
                        {
                            applyToRevision = true;
                        }
                    }

                    // Title and description are empty. ShortEmbedUrl is ssU9ILleUQ(791620) plus
                    // the hashed id, and MediaApproved is the same ssU9ILleUQ(18728) value used by
                    // every embed path here.
                    int pictureId = InsertEmbed(portalSettings.PortalId, ModuleId, UserId, galleryId, category, string.Empty, string.Empty, MediaPath, strSavedThumb,  ssU9ILleUQ(322978), ssU9ILleUQ(791620) + result.hashed_id, thumb, mediaInfo,  ssU9ILleUQ(18728), applyToRevision);

                    if (pictureId != 0)
                    {
                        // The scheduler item and the revision update run only when InsertEmbed
                        // returns a nonzero id.
                        SaveVideoServiceSchedulerItem(pictureId, result.hashed_id, 0);

                        //if revision, also update description in ArticleGalleryMediaRevision
                        if (applyToRevision)
                        {
                            ArticleRevisionsController.UpdateArticleGalleryMediaRevision(revisionId, pictureId, string.Empty, string.Empty);
                        }
                    }
                    // True is returned once the reply type matched, whether or not InsertEmbed
                    // created a row.
                    return true;
                }
                return false;
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc,  ssU9ILleUQ(791696), 1, PortalController.GetCurrentPortalSettings());
                return false;
            }
        }

        /// <summary>
        /// Hands the posted stream and its length to VimeoAPI.UploadFile, which fills videoURL by
        /// reference. It returns false when UploadFile reports failure. Exceptions are logged with
        /// the same message string as UploadVideoFileToWistia and return false.
        /// </summary>
        public static bool UploadVideoFileToVimeo(PortalSettings portalSettings, string VimeoAPIKey, int UserId, int ModuleId, int galleryId, HttpPostedFile postedFile, int revisionId)
        {
            try
            {
                string videoURL = string.Empty;
                if (VimeoAPI.UploadFile(VimeoAPIKey, postedFile.InputStream, postedFile.InputStream.Length, ref videoURL))
                {
                    // The video id is the text after the last ssU9ILleUQ(3230) in the returned
                    // URL. A URL ending in that string gives an empty id.
                    string videoID = videoURL.Substring(videoURL.LastIndexOf( ssU9ILleUQ(3230)) + 1);
                    int category = DataAccess.SelectGalleryCategory(galleryId);

                    // Create Full Path and File
                    if (!Directory.Exists(portalSettings.HomeDirectoryMapPath + ssU9ILleUQ(790864) + category +  ssU9ILleUQ(19244) + galleryId.ToString()))
                    {
                        Directory.CreateDirectory(portalSettings.HomeDirectoryMapPath + ssU9ILleUQ(790864) + category +  ssU9ILleUQ(19244) + galleryId.ToString());
                    }

                    // Media details
                    string mediaInfo =  ssU9ILleUQ(791754);
                    string thumb = string.Empty;

                    // Get Media Thumbnail
                    string strSavedThumb = string.Empty;

                    try
                    {
                        // GetAvailableFileName picks a name for the gallery folder from the video
                        // id and the extension ssU9ILleUQ(307216). DownloadVideoThumbnail then
                        // returns the path it saved.
                        thumb = StringHelpers.GetAvailableFileName(HostingEnvironment.MapPath(portalSettings.HomeDirectory +  ssU9ILleUQ(790922) + category.ToString() +  ssU9ILleUQ(3230) + galleryId.ToString() +  ssU9ILleUQ(3230)),  videoID,  ssU9ILleUQ(307216));

                        strSavedThumb = portalSettings.HomeDirectory +  ssU9ILleUQ(790922) + category.ToString() +  ssU9ILleUQ(3230) + galleryId.ToString() +  ssU9ILleUQ(3230) + thumb;
                        strSavedThumb = VimeoAPI.DownloadVideoThumbnail(strSavedThumb, videoID);
                    }
                    catch
                    {
                        strSavedThumb = string.Empty;
                    }

                    // An exception and an empty return from DownloadVideoThumbnail both lead here.
                    // The default image is copied under a free name, using the same numbering loop
                    // as in UploadVideoFileToWistia.
                    if (string.IsNullOrEmpty(strSavedThumb))
                    {
                        strSavedThumb =  ssU9ILleUQ(790962);
                        int counter = 1;
                        thumb =  ssU9ILleUQ(791062);
                        string fileNameOnly = Path.GetFileNameWithoutExtension(thumb);
                        string extension = Path.GetExtension(thumb);
                        while (File.Exists(portalSettings.HomeDirectoryMapPath + ssU9ILleUQ(790864) + category +  ssU9ILleUQ(19244) + galleryId + ssU9ILleUQ(19244) + thumb))
                        {
                            thumb = fileNameOnly + counter.ToString() + extension;
                            counter++;
                        }

                        File.Copy(HostingEnvironment.MapPath(strSavedThumb), portalSettings.HomeDirectoryMapPath + ssU9ILleUQ(790864) + category +  ssU9ILleUQ(19244) + galleryId + ssU9ILleUQ(19244) + thumb);
                        strSavedThumb = portalSettings.HomeDirectory +  ssU9ILleUQ(790922) + category +  ssU9ILleUQ(3230) + galleryId +  ssU9ILleUQ(3230) + thumb;
                    }

                    // Complete Media Path
                    string MediaPath =  ssU9ILleUQ(791768) + videoID +  ssU9ILleUQ(791948);

                    //Add to Gallery
                    var applyToRevision = false;

                    if (revisionId != 0)
                    {
                        int articleId = ArticleRevisionsController.SelectArticleIdByRevisionId(revisionId);
                        if (articleId != 0)
                        {
                            applyToRevision = true;
                        }
                    }

                    // ShortEmbedUrl here is ssU9ILleUQ(792122) plus the video id, and the media
                    // type is the same ssU9ILleUQ(322978) used by every embed path.
                    int pictureId = InsertEmbed(portalSettings.PortalId, ModuleId, UserId, galleryId, category, string.Empty, string.Empty, MediaPath, strSavedThumb,  ssU9ILleUQ(322978), ssU9ILleUQ(792122) +
                        videoID, thumb, mediaInfo,  ssU9ILleUQ(18728), applyToRevision);

                    if (pictureId != 0)
                    {
                        // Service code 1 marks this scheduler item for the VimeoAPI path.
                        // UploadVideoFileToWistia queues code 0.
                        SaveVideoServiceSchedulerItem(pictureId, videoID, 1);

                        //if revision, also update title and description in ArticleGalleryMediaRevision
                        if (applyToRevision)
                        {
                            ArticleRevisionsController.UpdateArticleGalleryMediaRevision(revisionId, pictureId, string.Empty, string.Empty);
                        }
                    }
                    return true;
                }
                return false;
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc,  ssU9ILleUQ(791696), 1, PortalController.GetCurrentPortalSettings());
                return false;
            }
        }

        /// <summary>
        /// Turns a pasted URL into an embed row. The lowercased URL is tested, in order, for the
        /// branch marked YouTube, then the one marked Vimeo, then the one marked Wistia. A URL
        /// matching none of them adds nothing. Each branch extracts an id, builds MediaPath from a
        /// fixed template, saves a thumbnail or a copy of the default image, and calls InsertEmbed.
        /// There is no catch around the method, so a failed default-image copy or insert reaches
        /// the caller.
        /// </summary>
        public static void AddEmbedVideoToGallery(PortalSettings portalSettings, int PortalId, int ModuleId, int UserId, string strVideoURL, int galleryId, int revisionId)
        {
            // The category id is looked up once from the gallery and used in the folder and file
            // paths below and in the insert.
            int category = DataAccess.SelectGalleryCategory(galleryId);
            string MediaPath = "";

            // Create Full Path and File
            if (!Directory.Exists(portalSettings.HomeDirectoryMapPath + ssU9ILleUQ(790864) + category.ToString() +  ssU9ILleUQ(19244) + galleryId.ToString() + ssU9ILleUQ(19244)))
            {
                // This folder path ends with ssU9ILleUQ(19244), unlike the upload methods, so the
                // directory test and creation use a trailing separator.
                Directory.CreateDirectory(portalSettings.HomeDirectoryMapPath + ssU9ILleUQ(790864) + category.ToString() +  ssU9ILleUQ(19244) + galleryId.ToString() + ssU9ILleUQ(19244));
            }

            // Media details
            string mediaInfo = string.Empty;
            string thumb = string.Empty;
            string strSavedThumb = string.Empty;

            // Get Media Type
            string MediaType =  ssU9ILleUQ(792186);
            // MediaType starts as ssU9ILleUQ(792186) and switches to ssU9ILleUQ(792218) when the
            // URL contains ssU9ILleUQ(792198). The value goes only into the first two branches'
            // MediaPath templates. InsertEmbed always receives ssU9ILleUQ(322978) as its media
            // type.
            if (strVideoURL.ToLower().Contains(ssU9ILleUQ(792198)))
                MediaType = ssU9ILleUQ(792218);

            // Add the Video
            if (strVideoURL.ToLower().Contains(ssU9ILleUQ(792232)) || strVideoURL.ToLower().Contains(ssU9ILleUQ(792252)))
            {
                //---------------------- Detect Youtube video ------------------------------
                if (strVideoURL.Contains( ssU9ILleUQ(792278)) || strVideoURL.Contains( ssU9ILleUQ(792286)))
                {
                    // Get the encoded Youtube Video ID
                    string youTubeVideoID = "";

                    if (strVideoURL.Contains( ssU9ILleUQ(792278)))
                    {
                        // The id starts two characters after where ssU9ILleUQ(792278) begins and
                        // is cut at the first ssU9ILleUQ(1786). If the outer test matches but
                        // neither inner marker does, no id is taken and MediaPath stays empty when
                        // InsertEmbed runs.
                        youTubeVideoID = strVideoURL.Substring(strVideoURL.IndexOf( ssU9ILleUQ(792278)) + 2);
                        if (youTubeVideoID.Contains( ssU9ILleUQ(1786)))
                            youTubeVideoID = youTubeVideoID.Substring(0, youTubeVideoID.IndexOf( ssU9ILleUQ(1786)));
                    }
                    else if (strVideoURL.Contains( ssU9ILleUQ(792286)))
                    {
                        // For the second marker the id starts nine characters after its index. It
                        // is then cut at ssU9ILleUQ(1786) and at ssU9ILleUQ(306638), in that
                        // order.
                        youTubeVideoID = strVideoURL.Substring(strVideoURL.IndexOf( ssU9ILleUQ(792286)) + 9);
                        if (youTubeVideoID.Contains( ssU9ILleUQ(1786)))
                            youTubeVideoID = youTubeVideoID.Substring(0, youTubeVideoID.IndexOf( ssU9ILleUQ(1786)));
                        if (youTubeVideoID.Contains( ssU9ILleUQ(306638)))
                            youTubeVideoID = youTubeVideoID.Substring(0, youTubeVideoID.IndexOf( ssU9ILleUQ(306638)));
                    }

                    // Complete Media Path
                    MediaPath =  ssU9ILleUQ(792308) + MediaType +  ssU9ILleUQ(792388) + youTubeVideoID +  ssU9ILleUQ(792442);

                    // Get Media Thumbnail
                    mediaInfo =  ssU9ILleUQ(792532);
                    // thumb is first set to the id plus extension and then replaced by
                    // GetAvailableFileName's pick for the gallery folder. strSavedThumb is built
                    // from that final name.
                    thumb = youTubeVideoID +  ssU9ILleUQ(307216);
                    thumb = StringHelpers.GetAvailableFileName(HostingEnvironment.MapPath(portalSettings.HomeDirectory +  ssU9ILleUQ(790922) + category.ToString() +  ssU9ILleUQ(3230) + galleryId.ToString() +  ssU9ILleUQ(3230)), youTubeVideoID,  ssU9ILleUQ(307216));
                    strSavedThumb = portalSettings.HomeDirectory +  ssU9ILleUQ(790922) + category.ToString() +  ssU9ILleUQ(3230) + galleryId.ToString() +  ssU9ILleUQ(3230) + thumb;

                    string strImageURL = string.Empty;
                    try
                    {
                        // Download the Youtube thumbnail
                        strImageURL = MediaPath.Substring(MediaPath.IndexOf( ssU9ILleUQ(792550)) + 5);

                        // The image URL is taken from MediaPath itself, starting five characters
                        // after ssU9ILleUQ(792550). It is cut before ssU9ILleUQ(306638) when
                        // present, otherwise before ssU9ILleUQ(1880). If neither is found,
                        // Remove(-1) throws and the outer catch copies the default image.
                        if (strImageURL.Contains( ssU9ILleUQ(306638)))
                            strImageURL = strImageURL.Remove(strImageURL.IndexOf( ssU9ILleUQ(306638)));
                        else
                            strImageURL = strImageURL.Remove(strImageURL.IndexOf( ssU9ILleUQ(1880)));

                        // Replace the references for sd thumbs to hq for Youtube
                        strImageURL = strImageURL.Replace( ssU9ILleUQ(792562)
                                                     ,  ssU9ILleUQ(792610));
                        // The three replacements all map to ssU9ILleUQ(792610), so any of the
                        // three source forms leads to the same URL before the suffix is added.
                        strImageURL = strImageURL.Replace( ssU9ILleUQ(792652)
                                                     ,  ssU9ILleUQ(792610));
                        strImageURL = strImageURL.Replace( ssU9ILleUQ(792710)
                                                     ,  ssU9ILleUQ(792610));

                        // Try to get hq thumbs first
                        strImageURL = strImageURL +  ssU9ILleUQ(792776);

                        // Only the first download has its own catch. That catch swaps the suffix
                        // ssU9ILleUQ(792776) for ssU9ILleUQ(792816) and tries once more.
                        try
                        {
                            WebClient webClient = new WebClient();
                            webClient.DownloadFile(strImageURL, HostingEnvironment.MapPath(strSavedThumb));
                            webClient.Dispose();
                        }
                        catch (Exception error)
                        {
                            // Try to get sd thumbs if no hq thumbs
                            strImageURL = strImageURL.Replace( ssU9ILleUQ(792776)
                                                         ,  ssU9ILleUQ(792816));

                            // If this second download also fails, the outer catch copies the
                            // default image ssU9ILleUQ(792832) to the same strSavedThumb path.
                            WebClient webClient1 = new WebClient();
                            webClient1.DownloadFile(strImageURL, HostingEnvironment.MapPath(strSavedThumb));
                            webClient1.Dispose();
                        }
                    }
                    catch { strImageURL =  ssU9ILleUQ(792832); File.Copy(HostingEnvironment.MapPath(strImageURL), HostingEnvironment.MapPath(strSavedThumb)); }
                }

                //Add to Gallery
                var applyToRevision = false;

                // Same revision rule as the upload methods: a nonzero revisionId must resolve to a
                // nonzero article id.
                if (revisionId != 0)
                {
                    int articleId = ArticleRevisionsController.SelectArticleIdByRevisionId(revisionId);
                    if (articleId != 0)
                    {
                        applyToRevision = true;
                    }
                }

                // ShortEmbedUrl here is the URL as pasted. No scheduler item is saved on this
                // path, unlike the upload methods.
                int pictureId = InsertEmbed(PortalId, ModuleId, UserId, galleryId, category, string.Empty, string.Empty, MediaPath, strSavedThumb,  ssU9ILleUQ(322978), strVideoURL, thumb,
                    mediaInfo,  ssU9ILleUQ(18728), applyToRevision);

                if (applyToRevision)
                {
                    ArticleRevisionsController.UpdateArticleGalleryMediaRevision(revisionId, pictureId, string.Empty, string.Empty);
                }
            }
            //---------------------- Detect Vimeo video ------------------------------
            else if (strVideoURL.ToLower().Contains( ssU9ILleUQ(792926)))
            {
                // The id is the text after the last ssU9ILleUQ(3230). Any query text after it is
                // kept, and a trailing separator gives an empty id.
                string videoID = strVideoURL.Substring(strVideoURL.LastIndexOf( ssU9ILleUQ(3230)) + 1);
                MediaPath =  ssU9ILleUQ(792948) + MediaType +  ssU9ILleUQ(793028) + videoID +  ssU9ILleUQ(791948);
                // Get Media Thumbnail
                mediaInfo =  ssU9ILleUQ(791754);
                thumb = videoID +  ssU9ILleUQ(307216);
                // The first assignment to thumb is replaced at once by GetAvailableFileName's
                // pick, which the saved path is built from.
                thumb = StringHelpers.GetAvailableFileName(HostingEnvironment.MapPath(portalSettings.HomeDirectory +  ssU9ILleUQ(790922) + category.ToString() +  ssU9ILleUQ(3230) + galleryId.ToString() +  ssU9ILleUQ(3230)), videoID,  ssU9ILleUQ(307216));

                strSavedThumb = portalSettings.HomeDirectory +  ssU9ILleUQ(790922) + category.ToString() +  ssU9ILleUQ(3230) + galleryId.ToString() +  ssU9ILleUQ(3230) + thumb;
                // DownloadVideoThumbnail's return value replaces strSavedThumb. An exception or an
                // empty return both lead to the default copy below.
                try
                {
                    //download thumbnail with api
                    strSavedThumb = VimeoAPI.DownloadVideoThumbnail(strSavedThumb, videoID);
                }
                catch
                {
                    //if it could not be downloaded, then set to empty string
                    strSavedThumb = string.Empty;
                }

                //check for empty path
                if (string.IsNullOrEmpty(strSavedThumb))
                {
                    //no image, replace with default no-image placeholder
                    strSavedThumb = portalSettings.HomeDirectory +  ssU9ILleUQ(790922) + category.ToString() +  ssU9ILleUQ(3230) + galleryId.ToString() +  ssU9ILleUQ(3230) + thumb;
                    // The default image is copied under the name already chosen by
                    // GetAvailableFileName, without the numbering loop the upload methods use.
                    // File.Copy throws if a file of that name already exists.
                    string strImageURL =  ssU9ILleUQ(792832);
                    File.Copy(HostingEnvironment.MapPath(strImageURL), HostingEnvironment.MapPath(strSavedThumb));
                }
                //Add to Gallery
                var applyToRevision = false;

                // Same revision rule as the other branches.
                if (revisionId != 0)
                {
                    int articleId = ArticleRevisionsController.SelectArticleIdByRevisionId(revisionId);
                    if (articleId != 0)
                    {
                        applyToRevision = true;
                    }
                }

                int pictureId = InsertEmbed(PortalId, ModuleId, UserId, galleryId, category, string.Empty, string.Empty, MediaPath, strSavedThumb,  ssU9ILleUQ(322978), strVideoURL, thumb,
                    mediaInfo,  ssU9ILleUQ(18728), applyToRevision);

                if (applyToRevision)
                {
                    ArticleRevisionsController.UpdateArticleGalleryMediaRevision(revisionId, pictureId, string.Empty, string.Empty);
                }
            }
            //---------------------- Wistia URLs ------------------------------
            else if (strVideoURL.ToLower().Contains( ssU9ILleUQ(793084)) || strVideoURL.ToLower().Contains( ssU9ILleUQ(793110)))
            {
                //Get the id of the video
                string videoID = strVideoURL.Substring(strVideoURL.LastIndexOf( ssU9ILleUQ(3230)) + 1);
                // Text from ssU9ILleUQ(306638) onward is cut from the id.
                if (videoID.Contains( ssU9ILleUQ(306638)))
                    videoID = videoID.Substring(0, videoID.IndexOf( ssU9ILleUQ(306638)));

                // MediaPath and mediaInfo use the same prefixes, ssU9ILleUQ(791084) and
                // ssU9ILleUQ(790904), as UploadVideoFileToWistia. Only the MediaPath suffix
                // differs.
                MediaPath =  ssU9ILleUQ(791084) + videoID +  ssU9ILleUQ(793136);
                mediaInfo =  ssU9ILleUQ(790904) + videoID;
                // strVideoURL is replaced by ssU9ILleUQ(791620) plus the id. The pasted text is
                // not stored, and the value matches the ShortEmbedUrl form of the upload path.
                strVideoURL =  ssU9ILleUQ(791620) + videoID;

                // Get Thumbnail
                thumb = videoID +  ssU9ILleUQ(307216);
                thumb = StringHelpers.GetAvailableFileName(HostingEnvironment.MapPath(portalSettings.HomeDirectory +  ssU9ILleUQ(790922) + category.ToString() +  ssU9ILleUQ(3230) + galleryId.ToString() +  ssU9ILleUQ(3230)), videoID,  ssU9ILleUQ(307216));
                strSavedThumb = portalSettings.HomeDirectory +  ssU9ILleUQ(790922) + category.ToString() +  ssU9ILleUQ(3230) + galleryId.ToString() +  ssU9ILleUQ(3230) + thumb;

                try
                {
                    //Prepare web request..
                    ServicePointManager.Expect100Continue = false;
                    // Metadata is requested from a fixed URL plus the id. The method, content type
                    // and accept values are strings from ssU9ILleUQ, and default credentials are
                    // attached.
                    HttpWebRequest req = (HttpWebRequest)System.Net.WebRequest.Create( ssU9ILleUQ(793580)
                                     + videoID);
                    req.Method =  ssU9ILleUQ(0);
                    req.Expect = String.Empty;
                    req.Credentials = CredentialCache.DefaultCredentials;
                    req.Headers.Clear();
                    req.ContentType =  ssU9ILleUQ(306838);
                    req.Accept =  ssU9ILleUQ(186);
                    using (WebResponse response = req.GetResponse())
                    {
                        Stream dataStream = response.GetResponseStream();
                        StreamReader reader = new StreamReader(dataStream);
                        string responseFromServer = reader.ReadToEnd();
                        // The reply is parsed into WistiaMediaInfo, and its thumbnail_url is
                        // downloaded to strSavedThumb. A failure in the request, the parse or the
                        // download copies the default image to the same path instead.
                        WistiaMediaInfo wistiaMedia = JsonConvert.DeserializeObject<WistiaMediaInfo>(responseFromServer);

                        //get thumbnail from url, save as a local file
                        WebClient webClient = new WebClient();
                        webClient.DownloadFile(wistiaMedia.thumbnail_url, HostingEnvironment.MapPath(strSavedThumb));
                        webClient.Dispose();
                    }
                }
                catch { File.Copy(HostingEnvironment.MapPath( ssU9ILleUQ(792832)), HostingEnvironment.MapPath(strSavedThumb)); }

                //Add to Gallery
                var applyToRevision = false;

                if (revisionId != 0)
                {
                    int articleId = ArticleRevisionsController.SelectArticleIdByRevisionId(revisionId);
                    if (articleId != 0)
                    {
                        applyToRevision = true;
                    }
                }

                // InsertEmbed receives the rebuilt strVideoURL as ShortEmbedUrl. Its id goes to
                // the revision update without being checked for 0.
                int pictureId = InsertEmbed(PortalId, ModuleId, UserId, galleryId, category, string.Empty, string.Empty, MediaPath, strSavedThumb,  ssU9ILleUQ(322978), strVideoURL, thumb,
                    mediaInfo,  ssU9ILleUQ(18728), applyToRevision);

                //if revision, also update title and description in ArticleGalleryMediaRevision
                if (applyToRevision)
                {
                    ArticleRevisionsController.UpdateArticleGalleryMediaRevision(revisionId, pictureId, string.Empty, string.Empty);
                }
            }
        }

        /// <summary>
        /// Inserts one embed row and returns the scalar as an int, which is 0 when the scalar is
        /// null. There is no catch, so errors reach the caller. The created time is
        /// DateTime.UtcNow, taken at the call.
        /// </summary>
        public static int InsertEmbed(int PortalID, int ModuleID, int UserID, int GalleryID, int CategoryID, string Title, string Description, string FileName, string ThumbUrl, string MediaType, string ShortEmbedUrl, string ViewerThumb, string Info, string MediaApproved, bool isRevision)
        {
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            int returnValue = 0;
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                SqlCommand command = new SqlCommand(ssU9ILleUQ(793716) + owner + ssU9ILleUQ(793854) + owner + ssU9ILleUQ(794290) + owner + ssU9ILleUQ(795212), cn);
                command.Parameters.Add(ssU9ILleUQ(20846), SqlDbType.Int).Value = PortalID;
                command.Parameters.Add(ssU9ILleUQ(181772), SqlDbType.Int).Value = ModuleID;
                command.Parameters.Add(ssU9ILleUQ(20892), SqlDbType.Int).Value = UserID;
                command.Parameters.Add(ssU9ILleUQ(342180), SqlDbType.Int).Value = GalleryID;
                // The int CategoryID is bound to an NVarChar(50) parameter, so it is sent as text.
                command.Parameters.Add(ssU9ILleUQ(274620), SqlDbType.NVarChar, 50).Value = CategoryID;
                command.Parameters.Add(ssU9ILleUQ(780932), SqlDbType.NVarChar, 250).Value = Title;
                // Description is capped at 4000 characters here. InsertImage binds it with size -1
                // as nvarchar(max).
                command.Parameters.Add(ssU9ILleUQ(644210), SqlDbType.NVarChar, 4000).Value = Description;
                command.Parameters.Add(ssU9ILleUQ(795376), SqlDbType.NVarChar, 2500).Value = FileName;
                command.Parameters.Add(ssU9ILleUQ(795398), SqlDbType.NVarChar, 250).Value = ThumbUrl;
                command.Parameters.Add( ssU9ILleUQ(336458), SqlDbType.NVarChar, 30).Value = MediaType;
                command.Parameters.Add(ssU9ILleUQ(795420), SqlDbType.NVarChar, 250).Value = ShortEmbedUrl;
                command.Parameters.Add(ssU9ILleUQ(795452), SqlDbType.NVarChar, 250).Value = ViewerThumb;
                command.Parameters.Add(ssU9ILleUQ(795480), SqlDbType.NVarChar, 250).Value = Info;

                // isRevision sets two parameters: the bit bound at the end, and a five-character
                // text chosen between ssU9ILleUQ(18714) for true and ssU9ILleUQ(18728) for false.
                if (isRevision)
                {
                    command.Parameters.Add(ssU9ILleUQ(795494), SqlDbType.NVarChar, 5).Value = ssU9ILleUQ(18714);
                }
                else
                {
                    command.Parameters.Add(ssU9ILleUQ(795494), SqlDbType.NVarChar, 5).Value = ssU9ILleUQ(18728);
                }

                command.Parameters.Add(ssU9ILleUQ(795518), SqlDbType.NVarChar, 5).Value = MediaApproved;
                command.Parameters.Add(ssU9ILleUQ(795550), SqlDbType.DateTime).Value = DateTime.UtcNow;

                // The same flag is sent as a SQL bit, so both forms reach the query together.
                command.Parameters.Add(ssU9ILleUQ(795580), SqlDbType.Bit).Value = isRevision;

                returnValue = Convert.ToInt32(command.ExecuteScalar());
                command.Dispose();
            }

            return returnValue;
        }

        /// <summary>
        /// Inserts one image row with file, size, EXIF and GPS fields and returns the scalar as an
        /// int. ViewerThumb comes before ShortEmbedUrl in this parameter list, the reverse of
        /// InsertEmbed, so positional callers must follow each signature's order.
        /// </summary>
        public static int InsertImage(int PortalID, int ModuleID, int UserID, int GalleryID, int CategoryID, string Title, string Description, string FileName, string ThumbUrl, string MediaType, string ViewerThumb, string ShortEmbedUrl, string Info, string FileExtension, string ImageUrl, long FileSize, string ExifData, float GPSLatitude, float GPSLongitude, bool isRevision)
        {
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            int returnValue = 0;
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                SqlCommand command = new SqlCommand(ssU9ILleUQ(795606) + owner + ssU9ILleUQ(795756) + owner + ssU9ILleUQ(796192) + owner + ssU9ILleUQ(798190), cn);
                command.Parameters.Add(ssU9ILleUQ(20846), SqlDbType.Int).Value = PortalID;
                command.Parameters.Add(ssU9ILleUQ(181772), SqlDbType.Int).Value = ModuleID;
                command.Parameters.Add(ssU9ILleUQ(20892), SqlDbType.Int).Value = UserID;
                command.Parameters.Add(ssU9ILleUQ(342180), SqlDbType.Int).Value = GalleryID;
                // CategoryID is sent as VarChar(50) text here, where InsertEmbed uses
                // NVarChar(50).
                command.Parameters.Add(ssU9ILleUQ(274620), SqlDbType.VarChar, 50).Value = CategoryID;
                command.Parameters.Add(ssU9ILleUQ(780932), SqlDbType.NVarChar, 250).Value = Title;
                // Size -1 sends the description as nvarchar(max), so long text is not cut as it is
                // in InsertEmbed.
                command.Parameters.Add(ssU9ILleUQ(644210), SqlDbType.NVarChar, -1).Value = Description;
                command.Parameters.Add(ssU9ILleUQ(795376), SqlDbType.NVarChar, 2500).Value = FileName;
                command.Parameters.Add(ssU9ILleUQ(795398), SqlDbType.NVarChar, 250).Value = ThumbUrl;
                command.Parameters.Add( ssU9ILleUQ(336458), SqlDbType.NVarChar, 30).Value = MediaType;
                command.Parameters.Add(ssU9ILleUQ(795452), SqlDbType.NVarChar, 250).Value = ViewerThumb;
                command.Parameters.Add(ssU9ILleUQ(795420), SqlDbType.NVarChar, 250).Value = ShortEmbedUrl;
                command.Parameters.Add(ssU9ILleUQ(795480), SqlDbType.NVarChar, 250).Value = Info;

                if (isRevision)
                {
                    command.Parameters.Add(ssU9ILleUQ(795494), SqlDbType.NVarChar, 5).Value = ssU9ILleUQ(18714);
                }
                else
                {
                    command.Parameters.Add(ssU9ILleUQ(795494), SqlDbType.NVarChar, 5).Value = ssU9ILleUQ(18728);
                }

                // FileExtension is cut at five characters when sent.
                command.Parameters.Add(ssU9ILleUQ(798390), SqlDbType.NVarChar, 5).Value = FileExtension;
                command.Parameters.Add(ssU9ILleUQ(798422), SqlDbType.NVarChar, 1500).Value = ImageUrl;
                command.Parameters.Add(ssU9ILleUQ(795550), SqlDbType.DateTime).Value = DateTime.UtcNow;
                command.Parameters.Add(ssU9ILleUQ(798444), SqlDbType.BigInt).Value = FileSize;
                // EXIF text of 10 characters or fewer is stored as NULL. ExifData must not be
                // null, because its Length is read.
                command.Parameters.Add(ssU9ILleUQ(798466), SqlDbType.NVarChar).Value = ExifData.Length <= 10 ? (object)DBNull.Value : ExifData;
                // A coordinate is stored only when it is nonzero and finite; 0, NaN and both
                // infinities become NULL. Example: latitude 0 is stored as NULL, the same as NaN.
                command.Parameters.Add(ssU9ILleUQ(798488), SqlDbType.Float).Value = GPSLatitude != 0 && !Single.IsNaN(GPSLatitude) && !Single.IsNegativeInfinity(GPSLatitude) && !Single.IsPositiveInfinity(GPSLatitude) ? (object)GPSLatitude : DBNull.Value;
                command.Parameters.Add(ssU9ILleUQ(798516), SqlDbType.Float).Value = GPSLongitude != 0 && !Single.IsNaN(GPSLongitude) && !Single.IsNegativeInfinity(GPSLongitude) && !Single.IsPositiveInfinity(GPSLongitude) ? (object)GPSLongitude : DBNull.Value;
                command.Parameters.Add(ssU9ILleUQ(795580), SqlDbType.Bit).Value = isRevision;

                returnValue = Convert.ToInt32(command.ExecuteScalar());
                command.Dispose();
            }

            return returnValue;
        }

        /// <summary>
        /// Counts media of one type in a gallery.
        /// </summary>
        public static int GetNumberOfMediaInGalleryByType(int GalleryID, string MediaType)
        {
            int returnValue = 0;
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand command = new SqlCommand(ssU9ILleUQ(798546) + QuasaRiaConnectionManager.GetOwnerAndQualifier() + ssU9ILleUQ(798608), cn))
                {
                    command.Parameters.Add(ssU9ILleUQ(342180), SqlDbType.Int).Value = GalleryID;
                    command.Parameters.Add( ssU9ILleUQ(336458), SqlDbType.NVarChar, 20).Value = MediaType;

                    // The cast to int needs the query to return an int scalar. A null or a bigint
                    // scalar throws here.
                    returnValue = (int)command.ExecuteScalar();
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Reads image, video and audio counts from one row into a MediaCount. When no row comes
        /// back, all three keep their defaults.
        /// </summary>
        public static MediaCount GetNumberOfMediaInGallery(int GalleryID)
        {
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            MediaCount returnValue = new MediaCount();

            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                SqlCommand command = new SqlCommand(ssU9ILleUQ(798756) + owner + ssU9ILleUQ(799056) + owner + ssU9ILleUQ(799312) + owner + ssU9ILleUQ(799632), cn);
                try
                {
                     command.Parameters.Add(ssU9ILleUQ(342180), SqlDbType.Int).Value = GalleryID;

                    // The reader and the command are disposed in nested finally blocks, so both
                    // are released even if a cast below throws.
                    SqlDataReader dr = command.ExecuteReader(CommandBehavior.SingleRow);

                    try
                    {
                        if (dr.HasRows)
                        {
                            dr.Read();
                            // Each count is unboxed as an int, so the query must return non-null
                            // int columns.
                            returnValue.ImageCount = (int) dr[ssU9ILleUQ(799976)];
                            returnValue.VideoCount = (int) dr[ssU9ILleUQ(800000)];
                            returnValue.AudioCount = (int) dr[ssU9ILleUQ(800024)];
                        }
                    }
                    finally
                    {
                        if (dr != null)
                            dr.Dispose();
                    }
                }
                finally
                {
                    if (command != null)
                        command.Dispose();
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Returns title in slot 0 and description in slot 1 for a picture. Both slots stay null
        /// when no row matches, and DBNull becomes an empty string. This query has no locale or
        /// portal filter.
        /// </summary>
        public static string[] GetMediaTitleAndDescription(int PictureID)
        {
            string[] returnData = new string[2];

            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand command = new SqlCommand(ssU9ILleUQ(779288) + QuasaRiaConnectionManager.GetOwnerAndQualifier() + ssU9ILleUQ(800048), cn))
                {
                    command.Parameters.Add(ssU9ILleUQ(20868), SqlDbType.Int).Value = PictureID;

                    using (SqlDataReader dr = command.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        if (dr.HasRows)
                        {
                            dr.Read();
                            returnData[0] = Convert.ToString(dr[ssU9ILleUQ(17474)]);
                            returnData[1] = Convert.ToString(dr[ssU9ILleUQ(30184)]);
                        }
                    }
                }
            }

            return returnData;
        }

        /// <summary>
        /// Runs one update batch bound to PictureID. The affected-row count is discarded, and
        /// finally disposes the command even when execution throws.
        /// </summary>
        public static void SetAllImagesShowOptionByNewsSettings(int PictureID)
        {
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                SqlCommand command = new SqlCommand(ssU9ILleUQ(800148) + owner + ssU9ILleUQ(800276) + owner +
                                                    ssU9ILleUQ(800464) + owner + ssU9ILleUQ(800738), cn);
                try
                {
                    command.Parameters.Add(ssU9ILleUQ(20868), SqlDbType.Int).Value = PictureID;
                    command.ExecuteNonQuery();
                }
                finally
                {
                    if (command != null)
                        command.Dispose();
                }
            }
        }

        /// <summary>
        /// Reads the position value for a picture. It shares the query suffix ssU9ILleUQ(800048)
        /// with GetMediaTitleAndDescription.
        /// </summary>
        public static int GetMediaPosition(int PictureID)
        {
            // When no row matches, 10 is returned.
            int returnValue = 10;

            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand command = new SqlCommand(ssU9ILleUQ(800948) + QuasaRiaConnectionManager.GetOwnerAndQualifier() + ssU9ILleUQ(800048), cn))
                {
                    command.Parameters.Add(ssU9ILleUQ(20868), SqlDbType.Int).Value = PictureID;

                    using (SqlDataReader dr = command.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        if (dr.HasRows)
                        {
                            dr.Read();
                            // Convert.ToInt32 throws on DBNull, and there is no catch here, so
                            // such a row ends in an exception for the caller.
                            returnValue = Convert.ToInt32(dr[ssU9ILleUQ(18978)]);
                        }
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Holds the one row CheckForGallery reads. All fields start at their defaults, false and
        /// null, and keep them when the row is missing, a column is DBNull, or the query fails.
        /// </summary>
        private class GalleryInstallInfo
        {
            public bool Installed;
            /// <summary>
            /// Version is compared with the same two strings that isGalleryInstaledIsDemo compares
            /// setting 6 with; it is never parsed as a version number.
            /// </summary>
            public string Version;
            public string Key;
            public string Data;
        }
    }
}
