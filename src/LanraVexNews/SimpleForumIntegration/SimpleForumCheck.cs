/*
 * Works out whether a companion forum module is installed in the DNN database, whether its licence
 * is activated, and whether a demo period is running, and returns the answers in a
 * SimpleForumInstallInfo. IsSimpleForumInstalled drives the process: it reads a forum module
 * setting for the installed version, reads the newest install record and passes it to Validate2.
 * Validate2 decrypts and parses licence JSON and checks the host GUID, database id and domain,
 * plus a per-portal upgrade record for Standard licences. If activation fails, a settings entry
 * decides whether a time-limited demo is valid. All lookups use parameterised SqlCommands on
 * connections from QuasaRiaConnectionManager.
 */
using DotNetNuke.Entities.Host;
using EvriRen.Modules.LanraVexNews.Categories;
using EvriRen.Modules.LanraVexNews.FrameworkHelpers;
using EvriRen.Modules.LanraVexNews.Services;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
namespace EvriRen.Modules.LanraVexNews.SimpleForumIntegration
{
    public class SimpleForumCheck
    {		
        /// <summary>
        /// Decrypts with AES through DecryptStringAES; every caller in the file passes the same
        /// fixed install-data key.
        /// </summary>
        private static string ConvertUTF8(string text, string key)
        {
            return DecryptStringAES<AesManaged>(text, key);
        }

        /// <summary>
        /// Derives a key from sharedSecret with PasswordDeriveBytes (SHA512, 16 iterations, fixed
        /// salt) and decrypts the Base64 text in CBC mode with a fixed IV, returning UTF-8
        /// plaintext. Base64 decoding happens outside the try, so malformed text throws, while
        /// errors during decryption return an empty string.
        /// </summary>
        private static string DecryptStringAES<TAlgorithm>(string cipherText, string sharedSecret) where TAlgorithm : SymmetricAlgorithm, new()
        {
            byte[] initVectorBytes = Encoding.ASCII.GetBytes("<init-vector>");
            byte[] saltValueBytes = Encoding.ASCII.GetBytes("<salt-value>");
            byte[] cipherTextBytes = Convert.FromBase64String(cipherText);
            byte[] plainTextBytes;
            int decryptedByteCount = 0;

            using (TAlgorithm cipher = new TAlgorithm())
            {
                PasswordDeriveBytes password = new PasswordDeriveBytes(sharedSecret, saltValueBytes, "SHA512", 16);

                // 256 / 8 = 32 key bytes, which selects AES-256.
                byte[] keyBytes = password.GetBytes(256 / 8);

                cipher.Mode = CipherMode.CBC;

                try
                {
                    using (ICryptoTransform decryptor = cipher.CreateDecryptor(keyBytes, initVectorBytes))
                    {
                        using (MemoryStream memStream = new MemoryStream(cipherTextBytes))
                        {
                            using (CryptoStream cryptoStream = new CryptoStream(memStream, decryptor, CryptoStreamMode.Read))
                            {
                                // With CBC and padding the plaintext is never longer than the
                                // ciphertext, so a buffer of the ciphertext's length is large
                                // enough.
                                plainTextBytes = new byte[cipherTextBytes.Length];

                                // Only the decryptedByteCount bytes filled by this Read are
                                // decoded at the end.
                                decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
                            }
                        }
                    }
                }
                catch
                {
                    // Key or padding errors end here, and callers treat the empty string as a
                    // failed validation.
                    return String.Empty;
                }

                cipher.Clear();
            }

            return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
        }

        /// <summary>
        /// Returns the UpgradeEntryID of the newest row whose data equals Data exactly, as text. It
        /// returns an empty string when no row matches, because ExecuteScalar gives null and
        /// Convert.ToString turns null into "".
        /// </summary>
        private static string SelectUpgradeSettingsData(string Data)
        {
            string str = string.Empty;
            using (SqlConnection dBConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand sqlCommand = new SqlCommand(string.Concat("SELECT TOP 1 UpgradeEntryID FROM ", QuasaRiaConnectionManager.GetOwnerAndQualifier(), "lanraVexNewsUpgradeSettings WHERE UpgradeSettingData = @Data Order BY UpgradeEntryID Desc"), dBConnection))
                {
                    sqlCommand.Parameters.Add("@Data", SqlDbType.NVarChar, 300).Value = Data;
                    str = Convert.ToString(sqlCommand.ExecuteScalar());
                }
            }
            return str;
        }

        /// <summary>
        /// True only when the decrypted install record carries key as its host GUID, passes the
        /// database check and covers the current request host; a Standard licence also needs a
        /// matching per-portal record. strings is the pair from SelectInstallSettingsData, holding
        /// the install data and then the database id.
        /// </summary>
        private static bool Validate2(string[] strings, string key)
        {
            bool flag = false;
            string str = SimpleForumCheck.ConvertUTF8(strings[0], "<install-data-key>");
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }
            SimpleForumCheck.InstallValidationData installData = EvriRen.Modules.LanraVexNews.JsonHelper.Deserialize<SimpleForumCheck.InstallValidationData>(str);
            // && binds tighter than ||, so this reads HostGuid == key && ((DatabaseCheck && ids
            // match) || !DatabaseCheck). For example, DatabaseID 7 passes against "7" and fails
            // against "8", unless DatabaseCheck is false.
            if (installData.HostGuid == key && (installData.DatabaseCheck && installData.DatabaseID.ToString() == strings[1] || !installData.DatabaseCheck))
            {
                bool domainActivated = false;
                // Only the request host is lower-cased, so list entries must be stored in lower
                // case to match. A null list or a miss falls back to AllDomainsActivated.
                if (installData.ActivatedDomains == null || !installData.ActivatedDomains.Contains<string>(HttpContext.Current.Request.Url.Host.ToLowerInvariant()))
                {
                    if (installData.AllDomainsActivated)
                        domainActivated = true;
                }
                else
                    domainActivated = true;
                if (domainActivated)
                {
                    flag = true;
                    // Other licence types succeed once the domain check passes; Standard resets
                    // the result to false and must also pass the portal record check below.
                    if (installData.LicenseType == "Standard")
                    {
                        flag = false;
                        Guid current = DotNetNuke.Entities.Portals.PortalSettings.Current.GUID;
                        // The current portal GUID is encoded with the host GUID as key, and the
                        // result becomes the lookup value for the upgrade table.
                        string encodedPortalGuid = DataAccess.EncodeData(current.ToString(), key, "<encode-salt>", "SHA512", 2, "<encode-init-vector>", 128);
                        string upgradeData = SimpleForumCheck.SelectUpgradeSettingsData(encodedPortalGuid);
                        // The value returned by the lookup is passed on as ciphertext to be
                        // decrypted into the Standard record.
                        string standardJson = SimpleForumCheck.ConvertUTF8(upgradeData, "<install-data-key>");
                        if (string.IsNullOrEmpty(standardJson))
                        {
                            return false;
                        }
                        SimpleForumCheck.StandardInstallValidationData standardData = EvriRen.Modules.LanraVexNews.JsonHelper.Deserialize<SimpleForumCheck.StandardInstallValidationData>(standardJson);
                        // Both the current portal GUID and the host GUID must match what the
                        // record contains.
                        if (standardData.PortalGuid == DotNetNuke.Entities.Portals.PortalSettings.Current.GUID.ToString() && standardData.HostGuid == key)
                        {
                            flag = true;
                        }
                    }
                }
            }
            return flag;
        }


        /// <summary>
        /// Returns SFSettingData for the given entry id, or an empty string when no row exists;
        /// IsSimpleForumInstalled reads entry 5 as demo data.
        /// </summary>
        public static string SelectSimpleForumSettingsData(int EntryID)
        {
            string str = string.Empty;
            using (SqlConnection dBConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                SqlCommand sqlCommand = new SqlCommand(string.Concat("SELECT SFSettingData FROM ", QuasaRiaConnectionManager.GetOwnerAndQualifier(), "everSFSettings WHERE SFEntryID=@EntryID"), dBConnection);
                sqlCommand.Parameters.Add("@EntryID", SqlDbType.Int).Value = EntryID;
                str = Convert.ToString(sqlCommand.ExecuteScalar());
                sqlCommand.Dispose();
            }
            return str;
        }

        /// <summary>
        /// Returns the newest row's install data and database id. Both stay null when there are no
        /// rows or the install data is NULL, and IsSimpleForumInstalled checks for that before
        /// calling Validate2.
        /// </summary>
        public static string[] SelectInstallSettingsData()
        {
            string[] str = new string[2];
            using (SqlConnection dBConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand sqlCommand = new SqlCommand(string.Concat("SELECT TOP 1 InstallSettingData, DatabaseID FROM ", QuasaRiaConnectionManager.GetOwnerAndQualifier(), "lanraVexNewsInstallSettings Order BY InstallEntryID Desc"), dBConnection))
                {
                    using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        if (sqlDataReader.HasRows)
                        {
                            sqlDataReader.Read();
                            if (sqlDataReader["InstallSettingData"] != DBNull.Value)
                            {
                                str[0] = Convert.ToString(sqlDataReader["InstallSettingData"]);
                                str[1] = Convert.ToString(sqlDataReader["DatabaseID"]);
                            }
                        }
                    }
                }
            }
            return str;
        }

        /// <summary>
        /// Fills in the result in stages: installed flag and version, then activation, then demo
        /// status, which is read only when activation failed. Every flag stays false when the forum
        /// setting is not found.
        /// </summary>
        public static SimpleForumInstallInfo IsSimpleForumInstalled(int PortalID)
        {
            string str;
            str = string.Empty;
            SimpleForumInstallInfo installInfo = new SimpleForumInstallInfo();
            string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection dBConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // ExecuteScalar takes the first matching row, whichever module or portal it
                // belongs to.
                using (SqlCommand sqlCommand = new SqlCommand(string.Concat("SELECT SettingValue FROM ", ownerAndQualifier, "moduledefinitions as md INNER JOIN ", ownerAndQualifier, "modules as m ON md.moduledefid=m.moduledefid INNER JOIN ", ownerAndQualifier, "ModuleSettings as ms ON m.moduleid=ms.moduleid WHERE settingname = 'eversettings_updatesettings_updatever'"), dBConnection))
                {
                    str = Convert.ToString(sqlCommand.ExecuteScalar());
                }
                if (!string.IsNullOrEmpty(str))
                {
                    installInfo.IsForumInstalled = true;
                    // The setting is comma-separated, and at least three non-empty parts are
                    // needed. For example, "4,2,1" gives 4, 2 and 1; with fewer parts the version
                    // is left unset, and a part that does not parse becomes 0.
                    string[] versionParts = str.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    if (versionParts.Length > 2)
                    {
                        int.TryParse(versionParts[0].ToString(), out installInfo.versionField[0]);
                        int.TryParse(versionParts[1].ToString(), out installInfo.versionField[1]);
                        int.TryParse(versionParts[2].ToString(), out installInfo.versionField[2]);
                    }
                    string[] installSettings = SimpleForumCheck.SelectInstallSettingsData();
                    // The null checks stop Validate2 from working on a missing record; Host.GUID
                    // is the host key that the licence must contain.
                    if (installSettings[0] != null && installSettings[1] != null && SimpleForumCheck.Validate2(installSettings, Host.GUID))
                    {
                        installInfo.IsForumActivated = true;
                    }
                    if (!installInfo.IsForumActivated)
                    {
                        string demoData = SimpleForumCheck.SelectSimpleForumSettingsData(5);
                        if (!string.IsNullOrEmpty(demoData))
                        {
                            try
                            {
                                // The decoded demo data is read as year;month;day. IsDemo is set
                                // before parsing, and the catch clears it again if decoding,
                                // splitting or building the date fails.
                                string decodedDemoData = DataAccess.DecodeData(demoData, "", "", "SHA512", 2, "<decode-init-vector>", 128);
                                installInfo.IsDemo = true;
                                string[] dateParts = decodedDemoData.Split(new char[] { ';' });
                                DateTime dateTime = new DateTime(Convert.ToInt32(dateParts[0]), Convert.ToInt32(dateParts[1]), Convert.ToInt32(dateParts[2]));
                                DateTime now = DateTime.Now;
                                TimeSpan days = now - dateTime;
                                // Valid while the start date lies 0 to 15 whole days before local
                                // now; for example, a start ten days ago gives Days of 10. A
                                // future date, or one 16 or more days back, fails unless the
                                // request host contains the fixed text shown.
                                if (days.Days < 16 && days.Days >= 0 || HttpContext.Current.Request.Url.Host.ToLower().Contains("1.u"))
                                {
                                    installInfo.IsDemoValid = true;
                                }
                            }
                            catch
                            {
                                installInfo.IsDemo = false;
                                installInfo.IsDemoValid = false;
                            }
                        }
                    }
                }
            }
            return installInfo;
        }

        /// <summary>
        /// Shape of the decrypted install JSON. Validate2 reads HostGuid, DatabaseCheck,
        /// DatabaseID, LicenseType, ActivatedDomains and AllDomainsActivated.
        /// </summary>
        [Serializable]
        private class InstallValidationData
        {
            private bool _DatabaseCheck;

            public string HostGuid
            {
                get;
                set;
            }

            public string InvoiceID
            {
                get;
                set;
            }

            public string UpgradeInvoiceID
            {
                get;
                set;
            }

            public int DatabaseID
            {
                get;
                set;
            }

            public string LicenseType
            {
                get;
                set;
            }

            public List<string> ActivatedDomains
            {
                get;
                set;
            }

            public string IPAddress
            {
                get;
                set;
            }

            public DateTime ActivationDate
            {
                get;
                set;
            }

            public bool AllDomainsActivated
            {
                get;
                set;
            }

            public bool DatabaseCheck
            {
                get
                {
                    return this._DatabaseCheck;
                }
                set
                {
                    this._DatabaseCheck = value;
                }
            }

            public InstallValidationData()
            {
                // On construction DatabaseCheck is true, so the database id is compared unless the
                // data sets the flag to false.
                this._DatabaseCheck = true;
            }
        }

        /// <summary>
        /// Decrypted per-portal record for Standard licences; Validate2 compares its HostGuid and
        /// PortalGuid and does not read InvoiceID.
        /// </summary>
        [Serializable]
        private class StandardInstallValidationData
        {
            public string HostGuid
            {
                get;
                set;
            }

            public string PortalGuid
            {
                get;
                set;
            }

            public string InvoiceID
            {
                get;
                set;
            }

            public StandardInstallValidationData()
            {
            }
        }
    }
}
