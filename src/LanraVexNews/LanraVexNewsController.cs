/*
 * Builds one module's export as a single string by appending fixed text from ssU9ILleUQ,
 * serialized portal and module settings, and XML returned by database queries into one
 * StringBuilder, in a fixed order. ExportModule first loads the module, the portal record from
 * ImportExportDB and both settings objects. It then writes a portal part (pages, general settings,
 * gallery taxonomies) and a module part (settings, permissions, article filters, gallery data,
 * essentials and a GUID-based tag). Each query opens its own connection from
 * QuasaRiaConnectionManager inside its own try/catch, so a failed query is logged and skipped
 * while the export goes on. Module blocks are left out when their PermissionsPMSource,
 * ArticlePMSource or LanraVexGalleryIntegrationPMSource flag is true.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Xml;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Common;
using static QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3;
// ReSharper disable AssignNullToNotNullAttribute

namespace EvriRen.Modules.LanraVexNews
{
    public partial class LanraVexNewsController : ModuleSearchBase, IUpgradeable, IPortable
    {
        #region IPortable Implementation

        /// <summary>
        /// Returns the export text, or an empty string when the module, the portal record or either
        /// settings object cannot be loaded. The order of the appends is the layout of the output,
        /// so moving a block moves its content in the result. Exceptions not handled by a per-query
        /// catch are caught at the end and logged, and whatever was appended up to that point is
        /// returned.
        /// </summary>
        public string ExportModule(int moduleId)
        {
            // Every section writes into this one buffer. It is returned as it stands even after a
            // failure, so the result can be a partial export.
            var xml = new StringBuilder();

            try
            {

                // Null.NullInteger is passed as the tab argument, so the lookup uses the module id
                // alone. A missing module ends the export with an empty string before anything is
                // written.
                var module = new ModuleController().GetModule(moduleId, Null.NullInteger);
                if (module == null)
                    return string.Empty;

                // Later code reads only the GUID of this record, in the tag section near the end,
                // but a null result here still aborts the whole export.
                var dnnSettings = ImportExportDB.getDnnPortalSettings(module.PortalID);
                if (dnnSettings == null)
                    return string.Empty;

                // The module settings are read through the portal settings loaded just before, so
                // both come from the same controller and portal.
                var sC = new SettingsController();
                var portalSettings = sC.GetPortalSettings(module.PortalID);
                var settings = sC.GetModuleSettings(portalSettings, moduleId);

                // Checked only after both loads. Either one missing gives an empty export rather
                // than a partial one.
                if (portalSettings == null || settings == null)
                    return string.Empty;

                // Fixed text that opens the output; nothing about the module is written before it.
                xml.Append(ssU9ILleUQ(1458094));

                // Fetched once and spliced into the command text of every query below, between
                // fixed pieces from ssU9ILleUQ, so each statement is built by string concatenation
                // around it.
                var ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                //Pages with lanraVexNews
                xml.Append(ImportExportDB.GetPagesWithLanraVexnewsXML(module.PortalID));

                // Written after the pages XML and before the serialized portal settings.
                xml.Append(ssU9ILleUQ(1458132));

                #region General

                // The portal-wide settings are written whole, serialized by SettingsController,
                // ahead of the taxonomy block.
                xml.Append(SettingsController.SerializeToString(portalSettings));

                #region Taxonomies

                // This text and the matching append after the gallery checks are both written
                // whether or not gallery integration is on. With it off, the export still carries
                // the two texts with nothing between them.
                xml.Append(ssU9ILleUQ(1458174));

                //get the taxonomies that have been created for news
                if (portalSettings.EnableGalleryIntegration)
                    if (GalleryDataAccess.CheckForGallery(module.PortalID))
                    {
                        // Picks which of four query sets runs. A value that matches none of the
                        // four compared strings writes nothing between the surrounding fixed
                        // texts.
                        var galleryDisplayData = portalSettings.GalleryDisplayData;
                        if (galleryDisplayData == ssU9ILleUQ(313730))
                        {
                            // Each branch writes its own marker before its query results, so the
                            // output shows which of the four branches ran.
                            xml.Append(ssU9ILleUQ(1458212));
                            try
                            {
                                using (var conn = QuasaRiaConnectionManager.GetDBConnection())
                                {
                                    // Portal-level query. The module id parameter is DBNull and
                                    // the bit parameter is 1, unlike the module-level gallery
                                    // queries further down, which pass the real module id and a
                                    // bit of 0.
                                    using (var cmd = new SqlCommand(ssU9ILleUQ(23966) + ownerAndQualifier + ssU9ILleUQ(1458276), conn))
                                    {
                                        // The same three parameter names are used in every gallery
                                        // query in this method; only the command text and the
                                        // values differ.
                                        cmd.Parameters.Add(ssU9ILleUQ(20846), SqlDbType.Int).Value = portalSettings.PortalID;
                                        cmd.Parameters.Add(ssU9ILleUQ(181772), SqlDbType.Int).Value = DBNull.Value;
                                        cmd.Parameters.Add(ssU9ILleUQ(1458766), SqlDbType.Bit).Value = 1;
                                        using (var xmlReader = (cmd.ExecuteXmlReader()))
                                        {
                                            // MoveToContent returns None when the reader holds no
                                            // content, so a query with no result appends nothing.
                                            if (xmlReader.MoveToContent() != XmlNodeType.None)
                                                xml.Append(xmlReader.ReadOuterXml());
                                        }
                                    }
                                }
                            }
                            catch (Exception exc) { DataAccess.LogException(exc, ssU9ILleUQ(1458812), 1, PortalController.GetCurrentPortalSettings()); }

                            //and term
                            try
                            {
                                using (var conn = QuasaRiaConnectionManager.GetDBConnection())
                                {
                                    // Second query for this kind, with the same parameter values
                                    // but a different command text. It runs on a fresh connection
                                    // and is logged on its own, so its failure leaves the first
                                    // query's output in place.
                                    using (var cmd = new SqlCommand(ssU9ILleUQ(23966) + ownerAndQualifier + ssU9ILleUQ(1458938), conn))
                                    {
                                        cmd.Parameters.Add(ssU9ILleUQ(20846), SqlDbType.Int).Value = portalSettings.PortalID;
                                        cmd.Parameters.Add(ssU9ILleUQ(181772), SqlDbType.Int).Value = DBNull.Value;
                                        cmd.Parameters.Add(ssU9ILleUQ(1458766), SqlDbType.Bit).Value = 1;
                                        using (var xmlReader = (cmd.ExecuteXmlReader()))
                                        {
                                            if (xmlReader.MoveToContent() != XmlNodeType.None)
                                                xml.Append(xmlReader.ReadOuterXml());
                                        }
                                    }
                                }
                            }
                            catch (Exception exc) { DataAccess.LogException(exc, ssU9ILleUQ(1459404), 1, PortalController.GetCurrentPortalSettings()); }
                        }
                        else if (galleryDisplayData == ssU9ILleUQ(328492))
                        {
                            // Same shape as the first branch: a marker, then one query with the
                            // same three parameter values.
                            xml.Append(ssU9ILleUQ(1459518));
                            try
                            {
                                using (var conn = QuasaRiaConnectionManager.GetDBConnection())
                                {
                                    // Only the command text and the log text differ from the other
                                    // branches; the parameters are again the portal id, DBNull and
                                    // 1.
                                    using (var cmd = new SqlCommand(ssU9ILleUQ(23966) + ownerAndQualifier + ssU9ILleUQ(1459580), conn))
                                    {
                                        cmd.Parameters.Add(ssU9ILleUQ(20846), SqlDbType.Int).Value = portalSettings.PortalID;
                                        cmd.Parameters.Add(ssU9ILleUQ(181772), SqlDbType.Int).Value = DBNull.Value;
                                        cmd.Parameters.Add(ssU9ILleUQ(1458766), SqlDbType.Bit).Value = 1;
                                        using (var xmlReader = (cmd.ExecuteXmlReader()))
                                        {
                                            if (xmlReader.MoveToContent() != XmlNodeType.None)
                                                xml.Append(xmlReader.ReadOuterXml());
                                        }
                                    }
                                }
                            }
                            catch (Exception exc) { DataAccess.LogException(exc, ssU9ILleUQ(1460042), 1, PortalController.GetCurrentPortalSettings()); }
                        }
                        else if (galleryDisplayData == ssU9ILleUQ(883326))
                        {
                            // Third display data kind, with a single query and the same
                            // portal-level parameter values.
                            xml.Append(ssU9ILleUQ(1460154));
                            try
                            {
                                using (var conn = QuasaRiaConnectionManager.GetDBConnection())
                                {
                                    using (var cmd = new SqlCommand(ssU9ILleUQ(23966) + ownerAndQualifier + ssU9ILleUQ(1460210), conn))
                                    {
                                        cmd.Parameters.Add(ssU9ILleUQ(20846), SqlDbType.Int).Value = portalSettings.PortalID;
                                        cmd.Parameters.Add(ssU9ILleUQ(181772), SqlDbType.Int).Value = DBNull.Value;
                                        cmd.Parameters.Add(ssU9ILleUQ(1458766), SqlDbType.Bit).Value = 1;
                                        using (var xmlReader = (cmd.ExecuteXmlReader()))
                                        {
                                            if (xmlReader.MoveToContent() != XmlNodeType.None)
                                                xml.Append(xmlReader.ReadOuterXml());
                                        }
                                    }
                                }
                            }
                            catch (Exception exc) { DataAccess.LogException(exc, ssU9ILleUQ(1460688), 1, PortalController.GetCurrentPortalSettings()); }
                        }
                        else if (galleryDisplayData == ssU9ILleUQ(790850))
                        {
                            xml.Append(ssU9ILleUQ(1460808));
                            try
                            {
                                using (var conn = QuasaRiaConnectionManager.GetDBConnection())
                                {
                                    // The fourth kind's single query, with the same portal-level
                                    // values. Here the command is created without a using block
                                    // and disposed by hand after the reader closes.
                                    var cmd = new SqlCommand(ssU9ILleUQ(23966) + ownerAndQualifier + ssU9ILleUQ(1460864), conn);
                                    cmd.Parameters.Add(ssU9ILleUQ(20846), SqlDbType.Int).Value = portalSettings.PortalID;
                                    cmd.Parameters.Add(ssU9ILleUQ(181772), SqlDbType.Int).Value = DBNull.Value;
                                    cmd.Parameters.Add(ssU9ILleUQ(1458766), SqlDbType.Bit).Value = 1;
                                    using (var xmlReader = (cmd.ExecuteXmlReader()))
                                    {
                                        if (xmlReader.MoveToContent() != XmlNodeType.None)
                                            xml.Append(xmlReader.ReadOuterXml());
                                    }
                                    cmd.Dispose();
                                }
                            }
                            catch (Exception exc) { DataAccess.LogException(exc, ssU9ILleUQ(1461342), 1, PortalController.GetCurrentPortalSettings()); }
                        }
                    }

                // Written even when gallery integration is off or no gallery is found for the
                // portal, closing the taxonomy text opened before the checks.
                xml.Append(ssU9ILleUQ(1461462));

                #endregion

                // Ends the general portal part; everything after this describes the module itself.
                xml.Append(ssU9ILleUQ(1461502));

                #endregion
                
                #region Module-Specific


                // Opens the module part, followed directly by the serialized module settings.
                xml.Append(ssU9ILleUQ(1461546));
                // The settings are serialized here, before any of the permission, filter or
                // gallery checks below read them.
                xml.Append(SettingsController.SerializeToString(settings));

                #region Security 30

                #region Setting security

                //if we are not sharing the settings permissions then export them
                if (!settings.PermissionsPMSource)
                {
                    #region setting Permissions

                    // Written only when PermissionsPMSource is false. The two permission queries
                    // follow, and their output sits between this text and the closing append after
                    // them.
                    xml.Append(ssU9ILleUQ(1461588));
                    try
                    {
                        using (var conn = QuasaRiaConnectionManager.GetDBConnection())
                        {
                            // The command text joins four fixed pieces with ownerAndQualifier
                            // inserted three times. The parameters are the module id,
                            // PermissionsPMSource (always false inside this block, so the bit is
                            // 0) and the portal id.
                            using (var cmd = new SqlCommand(ssU9ILleUQ(1461618) + ownerAndQualifier + ssU9ILleUQ(1463798) + ownerAndQualifier + ssU9ILleUQ(1464234) + ownerAndQualifier + ssU9ILleUQ(1464600), conn))
                            {
                                cmd.Parameters.Add(ssU9ILleUQ(181772), SqlDbType.Int).Value = moduleId;
                                cmd.Parameters.Add(ssU9ILleUQ(1458766), SqlDbType.Bit).Value = settings.PermissionsPMSource;
                                cmd.Parameters.Add(ssU9ILleUQ(20846), SqlDbType.Int).Value = portalSettings.PortalID;
                                using (var xmlReader = (cmd.ExecuteXmlReader()))
                                {
                                    if (xmlReader.MoveToContent() != XmlNodeType.None)
                                        xml.Append(xmlReader.ReadOuterXml());
                                }
                            }
                        }
                    }
                    catch (Exception exc) { DataAccess.LogException(exc, ssU9ILleUQ(1465316), 1, PortalController.GetCurrentPortalSettings()); }

                    try
                    {
                        using (var conn = QuasaRiaConnectionManager.GetDBConnection())
                        {
                            // Second permission query with the same three values but its own
                            // command text. Its output follows the first query's, and either one
                            // can fail alone.
                            using (var cmd = new SqlCommand(ssU9ILleUQ(1465442) + ownerAndQualifier + ssU9ILleUQ(1467622) + ownerAndQualifier + ssU9ILleUQ(1468058) + ownerAndQualifier + ssU9ILleUQ(1468422), conn))
                            {
                                cmd.Parameters.Add(ssU9ILleUQ(181772), SqlDbType.Int).Value = moduleId;
                                cmd.Parameters.Add(ssU9ILleUQ(1458766), SqlDbType.Bit).Value = settings.PermissionsPMSource;
                                cmd.Parameters.Add(ssU9ILleUQ(20846), SqlDbType.Int).Value = portalSettings.PortalID;
                                using (var xmlReader = (cmd.ExecuteXmlReader()))
                                {
                                    if (xmlReader.MoveToContent() != XmlNodeType.None)
                                        xml.Append(xmlReader.ReadOuterXml());
                                }
                            }
                        }
                    }
                    catch (Exception exc) { DataAccess.LogException(exc, ssU9ILleUQ(1469138), 1, PortalController.GetCurrentPortalSettings()); }

                    // Closes the permissions block, whether or not either query wrote anything.
                    xml.Append(ssU9ILleUQ(1469264));

                    #endregion
                }

                #endregion

                #endregion

                #region Article Sources

                // Article filter data is written only when ArticlePMSource is false.
                // FilterByArticleID then picks between the filter rules (categories, authors,
                // tags, custom fields) and a list of specific article ids, never both.
                if (!settings.ArticlePMSource)
                {
                    //How the curren instance is filtering articles
                    if (!settings.FilterByArticleID)
                    {
                        //Base Settings
                        #region Filter Type

                        //Get the filter type and selection criteria
                        try
                        {
                            // Categories are written only when the module does not show all of
                            // them. The block uses a pattern repeated below: an ExecuteScalar
                            // check keyed by module id, then an XML query that runs only if the
                            // check returns exactly 1.
                            if (!settings.ShowAllCategories)
                            {
                                using (var conn = QuasaRiaConnectionManager.GetDBConnection())
                                {
                                    var cmd = new SqlCommand(ssU9ILleUQ(1469296) + ownerAndQualifier + ssU9ILleUQ(1469368), conn);
                                    cmd.Parameters.Add(ssU9ILleUQ(181772), SqlDbType.Int).Value = moduleId;

                                    // The scalar is unboxed straight to int. A result of 1 runs
                                    // the XML query, while 0 or 2 skip it and write nothing for
                                    // categories.
                                    if ((int)cmd.ExecuteScalar() == 1)
                                    {
                                        // The XML query reuses the connection already open for the
                                        // check, with the module id as its only parameter.
                                        cmd = new SqlCommand(ssU9ILleUQ(1469576) + ownerAndQualifier + ssU9ILleUQ(1469652), conn);
                                        cmd.Parameters.Add(ssU9ILleUQ(181772), SqlDbType.Int).Value = moduleId;
                                        using (var xmlReader = (cmd.ExecuteXmlReader()))
                                        {
                                            if (xmlReader.MoveToContent() != XmlNodeType.None)
                                                xml.Append(xmlReader.ReadOuterXml());
                                        }
                                    }
                                    // Disposes the command cmd holds at this point, before the
                                    // using block closes the connection.
                                    cmd.Dispose();
                                }
                            }
                        }
                        catch (Exception exc) { DataAccess.LogException(exc, ssU9ILleUQ(1469904), 1, PortalController.GetCurrentPortalSettings()); }

                        //if show authosr is set to false then we include the authors in the filterrule criteria
                        try
                        {
                            if (!settings.ShowAllAuthors)
                            {
                                using (var conn = QuasaRiaConnectionManager.GetDBConnection())
                                {
                                    // A separate check and XML query from the category ones, so a
                                    // failure here is logged with its own text and the author
                                    // queries below still run.
                                    var cmd = new SqlCommand(ssU9ILleUQ(1470026) + ownerAndQualifier + ssU9ILleUQ(1470090), conn);
                                    cmd.Parameters.Add(ssU9ILleUQ(181772), SqlDbType.Int).Value = moduleId;

                                    if ((int)cmd.ExecuteScalar() == 1)
                                    {
                                        cmd = new SqlCommand(ssU9ILleUQ(1470296) + ownerAndQualifier + ssU9ILleUQ(1470364), conn);
                                        cmd.Parameters.Add(ssU9ILleUQ(181772), SqlDbType.Int).Value = moduleId;
                                        using (var xmlReader = (cmd.ExecuteXmlReader()))
                                        {
                                            if (xmlReader.MoveToContent() != XmlNodeType.None)
                                                xml.Append(xmlReader.ReadOuterXml());
                                        }
                                    }
                                    cmd.Dispose();
                                }
                            }
                        }
                        catch (Exception exc) { DataAccess.LogException(exc, ssU9ILleUQ(1470606), 1, PortalController.GetCurrentPortalSettings()); }

                        //Of the authors involved
                        try
                        {
                            // Same ShowAllAuthors condition as the block above but different
                            // command texts. When it is false, both author queries run, each
                            // behind its own scalar check.
                            if (!settings.ShowAllAuthors)
                            {
                                using (var conn = QuasaRiaConnectionManager.GetDBConnection())
                                {
                                    var cmd = new SqlCommand(ssU9ILleUQ(1470722) + ownerAndQualifier + ssU9ILleUQ(1470788), conn);
                                    cmd.Parameters.Add(ssU9ILleUQ(181772), SqlDbType.Int).Value = moduleId;

                                    if ((int)cmd.ExecuteScalar() == 1)
                                    {
                                        cmd = new SqlCommand(ssU9ILleUQ(1470990) + ownerAndQualifier + ssU9ILleUQ(1471060), conn);
                                        cmd.Parameters.Add(ssU9ILleUQ(181772), SqlDbType.Int).Value = moduleId;
                                        using (var xmlReader = (cmd.ExecuteXmlReader()))
                                        {
                                            if (xmlReader.MoveToContent() != XmlNodeType.None)
                                                xml.Append(xmlReader.ReadOuterXml());
                                        }
                                    }
                                    cmd.Dispose();
                                }
                            }
                        }
                        catch (Exception exc) { DataAccess.LogException(exc, ssU9ILleUQ(1471294), 1, PortalController.GetCurrentPortalSettings()); }




                        //get the filter type and selection criteria

                        try
                        {
                            // Unlike the ShowAll checks above, which write data when their flag is
                            // off, tags are written only when FilterByTags is on.
                            if (settings.FilterByTags)
                            {
                                using (var conn = QuasaRiaConnectionManager.GetDBConnection())
                                {
                                    var cmd = new SqlCommand(ssU9ILleUQ(1471408) + ownerAndQualifier + ssU9ILleUQ(1471470), conn);
                                    cmd.Parameters.Add(ssU9ILleUQ(181772), SqlDbType.Int).Value = moduleId;

                                    // Same rule as the other checks: only a scalar of exactly 1
                                    // lets the tag XML be written.
                                    if ((int)cmd.ExecuteScalar() == 1)
                                    {
                                        cmd = new SqlCommand(ssU9ILleUQ(1471678) + ownerAndQualifier + ssU9ILleUQ(1471744), conn);
                                        cmd.Parameters.Add(ssU9ILleUQ(181772), SqlDbType.Int).Value = moduleId;
                                        using (var xmlReader = (cmd.ExecuteXmlReader()))
                                        {
                                            if (xmlReader.MoveToContent() != XmlNodeType.None)
                                                xml.Append(xmlReader.ReadOuterXml());
                                        }
                                    }
                                    cmd.Dispose();
                                }
                            }
                        }
                        catch (Exception exc) { DataAccess.LogException(exc, ssU9ILleUQ(1471976), 1, PortalController.GetCurrentPortalSettings()); }

                        //if we are filtering by custom fields
                        if (settings.FilterByCustomFields)
                        {
                            // The custom field filter XML comes from ImportExportDB and has no
                            // local try/catch. An exception here reaches the outer handler, which
                            // ends the export with what has been built so far.
                            xml.Append(ImportExportDB.GetNewsModulesCustomFieldsFilterXMLByModuleId(moduleId));
                        }

                        #endregion
                    } //filter specific articles
                    else
                    {
                        settings.FilterByTags = false;
                        settings.ShowAllCategories = true;
                        settings.ShowAllAuthors = true;
                        settings.FilterByCustomFields = false;
                        #region Article Ids

                        // Only the article id list is written in this branch, using the same
                        // check-then-XML pattern keyed by module id.
                        try
                        {
                            using (var conn = QuasaRiaConnectionManager.GetDBConnection())
                            {
                                var cmd = new SqlCommand(ssU9ILleUQ(1472086) + ownerAndQualifier + ssU9ILleUQ(1472156), conn);
                                cmd.Parameters.Add(ssU9ILleUQ(181772), SqlDbType.Int).Value = moduleId;

                                // A scalar other than 1 means no article id XML is written, though
                                // the branch was still chosen over the filter rules.
                                if ((int)cmd.ExecuteScalar() == 1)
                                {
                                    cmd = new SqlCommand(ssU9ILleUQ(1472370) + ownerAndQualifier + ssU9ILleUQ(1472444), conn);
                                    cmd.Parameters.Add(ssU9ILleUQ(181772), SqlDbType.Int).Value = moduleId;
                                    using (var xmlReader = (cmd.ExecuteXmlReader()))
                                    {
                                        if (xmlReader.MoveToContent() != XmlNodeType.None)
                                            xml.Append(xmlReader.ReadOuterXml());
                                    }
                                }
                                cmd.Dispose();
                            }
                        }
                        catch (Exception exc) { DataAccess.LogException(exc, ssU9ILleUQ(1472698), 1, PortalController.GetCurrentPortalSettings()); }

                        #endregion
                    }
                }

                #endregion

                #region Gallery Integration

                // Module-level gallery data is written only when
                // LanraVexGalleryIntegrationPMSource is false, the module's
                // EnableGalleryIntegration is on and a gallery exists for the portal. Otherwise
                // nothing from this region is written, not even its surrounding fixed texts.
                if (!settings.LanraVexGalleryIntegrationPMSource)
                {

                    //Gallery Integration

                    if (settings.EnableGalleryIntegration)
                        if (GalleryDataAccess.CheckForGallery(module.PortalID))
                        {
                            // Uses the same surrounding texts and branch markers as the portal
                            // taxonomy block, but reads GalleryDisplayData from the module
                            // settings instead of the portal settings.
                            xml.Append(ssU9ILleUQ(1458174));
                            var galleryDisplayData = settings.GalleryDisplayData;
                            if (galleryDisplayData == ssU9ILleUQ(313730))
                            {
                                xml.Append(ssU9ILleUQ(1458212));
                                try
                                {
                                    using (var conn = QuasaRiaConnectionManager.GetDBConnection())
                                    {
                                        // Module-level variant of the first query. For module 385
                                        // in portal 0, it receives 0, 385 and
                                        // LanraVexGalleryIntegrationPMSource, which is false here
                                        // and so gives 0; the portal block sent 0, DBNull and 1.
                                        using (var cmd = new SqlCommand(ssU9ILleUQ(23966) + ownerAndQualifier + ssU9ILleUQ(1458276), conn))
                                        {
                                            cmd.Parameters.Add(ssU9ILleUQ(20846), SqlDbType.Int).Value = portalSettings.PortalID;
                                            cmd.Parameters.Add(ssU9ILleUQ(181772), SqlDbType.Int).Value = moduleId;
                                            cmd.Parameters.Add(ssU9ILleUQ(1458766), SqlDbType.Bit).Value = settings.LanraVexGalleryIntegrationPMSource;
                                            using (var xmlReader = (cmd.ExecuteXmlReader()))
                                            {
                                                if (xmlReader.MoveToContent() != XmlNodeType.None)
                                                    xml.Append(xmlReader.ReadOuterXml());
                                            }
                                        }
                                    }
                                }
                                catch (Exception exc) { DataAccess.LogException(exc, ssU9ILleUQ(1472816), 1, PortalController.GetCurrentPortalSettings()); }
                                //and term
                                try
                                {
                                    using (var conn = QuasaRiaConnectionManager.GetDBConnection())
                                    {
                                        // Second query for the first kind, with the same
                                        // module-level parameter values as the one before it.
                                        using (var cmd = new SqlCommand(ssU9ILleUQ(23966) + ownerAndQualifier + ssU9ILleUQ(1458938), conn))
                                        {
                                            cmd.Parameters.Add(ssU9ILleUQ(20846), SqlDbType.Int).Value = portalSettings.PortalID;
                                            cmd.Parameters.Add(ssU9ILleUQ(181772), SqlDbType.Int).Value = moduleId;
                                            cmd.Parameters.Add(ssU9ILleUQ(1458766), SqlDbType.Bit).Value = settings.LanraVexGalleryIntegrationPMSource;
                                            using (var xmlReader = (cmd.ExecuteXmlReader()))
                                            {
                                                if (xmlReader.MoveToContent() != XmlNodeType.None)
                                                    xml.Append(xmlReader.ReadOuterXml());
                                            }
                                        }
                                    }
                                }
                                catch (Exception exc) { DataAccess.LogException(exc, ssU9ILleUQ(1472942), 1, PortalController.GetCurrentPortalSettings()); }
                            }
                            else if (galleryDisplayData == ssU9ILleUQ(328492))
                            {
                                xml.Append(ssU9ILleUQ(1459518));
                                try
                                {
                                    using (var conn = QuasaRiaConnectionManager.GetDBConnection())
                                    {
                                        // Second kind at module level, with the portal id, the
                                        // module id and a bit of 0.
                                        using (var cmd = new SqlCommand(ssU9ILleUQ(23966) + ownerAndQualifier + ssU9ILleUQ(1459580), conn))
                                        {
                                            cmd.Parameters.Add(ssU9ILleUQ(20846), SqlDbType.Int).Value = portalSettings.PortalID;
                                            cmd.Parameters.Add(ssU9ILleUQ(181772), SqlDbType.Int).Value = moduleId;
                                            cmd.Parameters.Add(ssU9ILleUQ(1458766), SqlDbType.Bit).Value = settings.LanraVexGalleryIntegrationPMSource;
                                            using (var xmlReader = (cmd.ExecuteXmlReader()))
                                            {
                                                if (xmlReader.MoveToContent() != XmlNodeType.None)
                                                    xml.Append(xmlReader.ReadOuterXml());
                                            }
                                        }
                                    }
                                }
                                catch (Exception exc) { DataAccess.LogException(exc, ssU9ILleUQ(1473056), 1, PortalController.GetCurrentPortalSettings()); }
                            }
                            else if (galleryDisplayData == ssU9ILleUQ(883326))
                            {
                                xml.Append(ssU9ILleUQ(1460154));
                                try
                                {
                                    using (var conn = QuasaRiaConnectionManager.GetDBConnection())
                                    {
                                        // Third kind at module level, with the same three
                                        // parameter values.
                                        using (var cmd = new SqlCommand(ssU9ILleUQ(23966) + ownerAndQualifier + ssU9ILleUQ(1460210), conn))
                                        {
                                            cmd.Parameters.Add(ssU9ILleUQ(20846), SqlDbType.Int).Value = portalSettings.PortalID;
                                            cmd.Parameters.Add(ssU9ILleUQ(181772), SqlDbType.Int).Value = moduleId;
                                            cmd.Parameters.Add(ssU9ILleUQ(1458766), SqlDbType.Bit).Value = settings.LanraVexGalleryIntegrationPMSource;
                                            using (var xmlReader = (cmd.ExecuteXmlReader()))
                                            {
                                                if (xmlReader.MoveToContent() != XmlNodeType.None)
                                                    xml.Append(xmlReader.ReadOuterXml());
                                            }
                                        }
                                    }
                                }
                                catch (Exception exc) { DataAccess.LogException(exc, ssU9ILleUQ(1473168), 1, PortalController.GetCurrentPortalSettings()); }
                            }
                            else if (galleryDisplayData == ssU9ILleUQ(790850))
                            {
                                xml.Append(ssU9ILleUQ(1460808));
                                try
                                {
                                    using (var conn = QuasaRiaConnectionManager.GetDBConnection())
                                    {
                                        // Fourth kind at module level. Unlike its portal-level
                                        // counterpart, the command here is in a using block.
                                        using (var cmd = new SqlCommand(ssU9ILleUQ(23966) + ownerAndQualifier + ssU9ILleUQ(1460864), conn))
                                        {
                                            cmd.Parameters.Add(ssU9ILleUQ(20846), SqlDbType.Int).Value = portalSettings.PortalID;
                                            cmd.Parameters.Add(ssU9ILleUQ(181772), SqlDbType.Int).Value = moduleId;
                                            cmd.Parameters.Add(ssU9ILleUQ(1458766), SqlDbType.Bit).Value = settings.LanraVexGalleryIntegrationPMSource;
                                            using (var xmlReader = (cmd.ExecuteXmlReader()))
                                            {
                                                if (xmlReader.MoveToContent() != XmlNodeType.None)
                                                    xml.Append(xmlReader.ReadOuterXml());
                                            }
                                        }
                                    }
                                }
                                catch (Exception exc) { DataAccess.LogException(exc, ssU9ILleUQ(1473288), 1, PortalController.GetCurrentPortalSettings()); }
                            }
                            // Written only inside the gallery checks, unlike the portal block,
                            // where the matching closing text is written every time.
                            xml.Append(ssU9ILleUQ(1461462));
                        }
                }

                #endregion

                #region My Essentials

                // My Essentials data is written for every module that reaches this point, with no
                // settings flag guarding it, using the same check-then-XML pattern keyed by module
                // id.
                try
                {
                    using (var conn = QuasaRiaConnectionManager.GetDBConnection())
                    {
                        var cmd = new SqlCommand(ssU9ILleUQ(721878) + ownerAndQualifier + ssU9ILleUQ(1473408), conn);
                        cmd.Parameters.Add(ssU9ILleUQ(181772), SqlDbType.Int).Value = moduleId;

                        // Only a scalar of exactly 1 runs the XML query; a failure in either query
                        // is logged and the export moves on to the tag.
                        if ((int)cmd.ExecuteScalar() == 1)
                        {
                            cmd = new SqlCommand(ssU9ILleUQ(1473604) + ownerAndQualifier + ssU9ILleUQ(1473690), conn);
                            cmd.Parameters.Add(ssU9ILleUQ(181772), SqlDbType.Int).Value = moduleId;
                            using (var xmlReader = (cmd.ExecuteXmlReader()))
                            {
                                if (xmlReader.MoveToContent() != XmlNodeType.None)
                                    xml.Append(xmlReader.ReadOuterXml());
                            }
                        }
                        // Releases the command cmd holds at this point before the connection is
                        // closed by the using block.
                        cmd.Dispose();
                    }
                }
                catch (Exception exc) { DataAccess.LogException(exc, ssU9ILleUQ(1473926), 1, PortalController.GetCurrentPortalSettings()); }

                #endregion

                #region Tag

                try
                {
                    // The portal record's GUID is placed between two fixed texts. If building this
                    // throws, the error is logged and the export continues with the text after it.
                    xml.Append(ssU9ILleUQ(1474042) + dnnSettings.GUID + ssU9ILleUQ(1474070));
                }
                catch (Exception exc)
                {
                    DataAccess.LogException(exc, ssU9ILleUQ(1474100), 1, PortalController.GetCurrentPortalSettings());
                }
                // Written even when the GUID append fails, so the text after the tag is always
                // present once this point is reached.
                xml.Append(ssU9ILleUQ(1474156));
                #endregion

                #endregion

                // Final fixed text of the export. It is left out only when an exception reaches
                // the outer handler before this line.
                xml.Append(ssU9ILleUQ(1474200));
            }
            catch (Exception exc) { DataAccess.LogException(exc, ssU9ILleUQ(1474240), 1, PortalController.GetCurrentPortalSettings()); }

            // Returned whenever the method gets past the early returns, including after a logged
            // failure, in which case it holds only the sections written before that failure.
            return xml.ToString();
        }
        #endregion
    }
}
