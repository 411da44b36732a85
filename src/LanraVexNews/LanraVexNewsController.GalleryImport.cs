/*
 * Imports gallery settings from XML, and in one case from the database, into one of four settings
 * stores chosen by a type string, and saves them through the matching controller's
 * InsertUpdateSettings. The Standard branch takes main image size, template, theme and responsive
 * flag from the module XML root or, when an article ID is given, from the article's first database
 * row. It then layers each existing settings file over one shared settings object and saves once
 * per file. The Lightbox, VideoGallery and AudioGallery branches read a few module XML elements
 * and save once. Errors are logged with the portal's settings or dropped.
 */
using System;

using System.Data;
using System.Xml;
using System.IO;

using DotNetNuke;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Search.Entities;
using DotNetNuke.Services.Search;
using DotNetNuke.Entities.Portals;

namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// EasyDNNnews controller - It handles all controller interactions
    /// </summary>
    /// -----------------------------------------------------------------------------
    #region Optional Interfaces
    public partial class LanraVexNewsController : ModuleSearchBase, IUpgradeable, IPortable
    #endregion
    {

        // Integration Functions to support standard importing controls

        private void LoadEasyDNNnewsImportData(string Type, int PortalID, int? CurrentModuleID, int? ArticleID, XmlDocument ModuleDoc, string[] xFiles)
        {
            // Outermost guard for the whole import. Anything thrown outside the inner per-branch
            // handlers ends the method with nothing logged and nothing saved, for example a
            // failure while constructing PortalSettings. The method returns void, so a caller
            // cannot learn from the call itself whether any settings were stored.
            try
            {
                // Built once from the portal ID and used in this method only as the context
                // argument to each DataAccess.LogException call. No setting is read from it, so
                // changing how it is built affects logging only.
                PortalSettings ps = new PortalSettings(PortalID);

                // The type string is compared exactly and case-sensitively against four literals.
                // A value such as "standard", "lightbox" or an empty string matches none of the
                // branches, and the method returns without reading anything or logging.
                if (Type == "Standard")
                {
                    #region "Chameleon"
                    // Branch-level handler for the Standard import. It catches and logs failures
                    // of the database lookup, a missing column in the returned row, or a null
                    // xFiles array hitting the foreach. Failures inside a single file are caught
                    // further in, so one bad file does not stop the others.
                    try
                    {
                        // Controller that persists the settings; the same instance serves every
                        // save made in the file loop below.
                        ChameleonController cc = new ChameleonController();
                        // A single settings object is shared by all files in the loop and is never
                        // reset between them. A value set from an earlier file therefore stays in
                        // effect for a later file that lacks that element, and each save sees the
                        // accumulated state.
                        ChameleonController.ChameleonSettings cs = new ChameleonController.ChameleonSettings();
                        // The portal, module and article IDs are copied before any parsing so that
                        // every later save, including one made after a partial read, carries them.
                        // ModuleID and ArticleID are nullable and stored as given, null included.
                        cs.PortalID = PortalID;
                        cs.ModuleID = CurrentModuleID;
                        cs.ArticleID = ArticleID;
                        // Reused as the out target of every Boolean.TryParse in this branch. Its
                        // value only matters immediately after a successful parse; a failed parse
                        // sets it to false, but the guarding if keeps that false from being
                        // assigned.
                        Boolean bFound = false;
                        // Reused as the out target of every int.TryParse here. A failed parse sets
                        // it to 0, which the surrounding if prevents from reaching the settings
                        // object, so a bad value never becomes a zero size.
                        int iTmp = 0;
                        // This flag gates the whole file loop. It starts true and becomes false
                        // only when an article ID is given and the database returns no row. In
                        // that case no file is read and no save happens for the article.
                        Boolean bResponsive = true;
                        // The source of the first settings depends on ArticleID. With no article
                        // ID they come from the module XML; with one they come from the database,
                        // and ModuleDoc is not read anywhere in this branch.
                        if (ArticleID == null)
                        {
                            // Root element of the module XML. A bare name passed to
                            // SelectSingleNode selects the first direct child element of the root
                            // with that name. Nested elements and later duplicates are ignored,
                            // and elements in a default XML namespace do not match an unprefixed
                            // name.
                            XmlNode node = ModuleDoc.DocumentElement;


                            // Three outcomes are possible. A missing or childless element, such as
                            // <MainImageHeight/>, gets the 500 default. Text that parses is
                            // assigned. Text that does not parse, such as "500px", enters this if,
                            // fails TryParse and leaves MainImageHeight as the settings object was
                            // constructed.
                            if (node.SelectSingleNode("MainImageHeight") != null && node.SelectSingleNode("MainImageHeight").HasChildNodes)
                            {
                                // ChildNodes[0] is the first child node. For plain text content
                                // its Value is that text; if the first child is an element, Value
                                // is null and TryParse returns false. With default integer styles,
                                // " 480 " parses to 480, while "480.0" and "1,200" fail.
                                if (int.TryParse(node.SelectSingleNode("MainImageHeight").ChildNodes[0].Value, out iTmp))
                                {
                                    cs.MainImageHeight = iTmp;
                                }
                            }
                            else
                            {
                                // Fallback height used only when the element is absent or has no
                                // child nodes at all.
                                cs.MainImageHeight = 500;
                            }

                            // Width follows the height pattern: 620 when missing or empty,
                            // unchanged when present but not an integer.
                            if (node.SelectSingleNode("MainImageWidth") != null && node.SelectSingleNode("MainImageWidth").HasChildNodes)
                            {
                                // For example, <MainImageWidth>800</MainImageWidth> gives 800, and
                                // <MainImageWidth>-1</MainImageWidth> gives -1 because no range
                                // check is applied.
                                if (int.TryParse(node.SelectSingleNode("MainImageWidth").ChildNodes[0].Value, out iTmp))
                                {
                                    cs.MainImageWidth = iTmp;
                                }
                            }
                            else
                            {
                                cs.MainImageWidth = 620;
                            }


                            // Text values are copied verbatim with no trimming or validation.
                            // Leading or trailing whitespace in the element text becomes part of
                            // the stored template name.
                            if (node.SelectSingleNode("Template") != null && node.SelectSingleNode("Template").HasChildNodes)
                            {
                                // If the element's first child is another element rather than
                                // text, Value is null and Template is set to null rather than to
                                // the fallback.
                                cs.Template = node.SelectSingleNode("Template").ChildNodes[0].Value;
                            }
                            else
                            {
                                cs.Template = "Winter";
                            }



                            // Theme and ThemeStyle follow the Template pattern. The first text
                            // child is stored as-is, and the fixed fallback strings apply only
                            // when the element is missing or has no children.
                            if (node.SelectSingleNode("Theme") != null && node.SelectSingleNode("Theme").HasChildNodes)
                            {
                                cs.Theme = node.SelectSingleNode("Theme").ChildNodes[0].Value;
                            }
                            else
                            {
                                cs.Theme = "BoogieBox";
                            }

                            if (node.SelectSingleNode("ThemeStyle") != null && node.SelectSingleNode("ThemeStyle").HasChildNodes)
                            {
                                // For example, <ThemeStyle>red</ThemeStyle> stores "red", while
                                // <ThemeStyle/> falls back to "blue" in the else branch below.
                                cs.ThemeStyle = node.SelectSingleNode("ThemeStyle").ChildNodes[0].Value;
                            }
                            else
                            {
                                cs.ThemeStyle = "blue";
                            }


                            // Responsive is compared as a string here, not parsed as a boolean.
                            // Only the exact lowercase text "false" yields false, so "False", "0"
                            // or "no" all yield true, and a missing or empty element yields false.
                            if (node.SelectSingleNode("Responsive") != null && node.SelectSingleNode("Responsive").HasChildNodes)
                            {
                                // Ordinal string equality; a trailing space as in "false " does
                                // not match and produces true.
                                if (node.SelectSingleNode("Responsive").ChildNodes[0].Value == "false")
                                {
                                    cs.Responsive = false;
                                }
                                else
                                {
                                    cs.Responsive = true;
                                }
                            }
                            else
                            {
                                // When the element is missing, the module XML path leaves
                                // responsive display off. An unparseable database value leads to
                                // the same result on the article path.
                                cs.Responsive = false;
                            }
                        }
                        else
                        {
                            // Convert.ToInt32 unboxes the nullable article ID; this branch runs
                            // only when ArticleID has a value. A missing column among those read
                            // below throws on the row indexer, is logged by the branch catch, and
                            // nothing is saved.
                            DataSet ds = DataAccess.GetGaleriesSettingByArticleID(Convert.ToInt32(ArticleID));
                            // Only the first row of the first table is used, and extra rows are
                            // ignored. A result with zero tables or zero rows takes the else path,
                            // which clears bResponsive.
                            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {
                                // The row supplies only the six values read below. All other
                                // settings for the article come from the files in the loop.
                                var s = ds.Tables[0].Rows[0];

                                // A database null reaches TryParse as an empty string via
                                // DBNull.ToString, fails, and falls back to 620. Unlike the XML
                                // path, every failed parse here gets the default.
                                if (int.TryParse(s["MainImageWidth"].ToString(), out iTmp))
                                {
                                    cs.MainImageWidth = iTmp;
                                }
                                else
                                { cs.MainImageWidth = 620; }

                                // Same rule for height: a parse failure, null included, gives 500.
                                if (int.TryParse(s["MainImageHeight"].ToString(), out iTmp))
                                {
                                    cs.MainImageHeight = iTmp;
                                }
                                else
                                {
                                    cs.MainImageHeight = 500;
                                }

                                // Copied through ToString, so a database null becomes an empty
                                // string rather than null, and no fallback name is applied on this
                                // path.
                                cs.Template = s["Template"].ToString();
                                cs.Theme = s["Theme"].ToString();
                                cs.ThemeStyle = s["ThemeStyle"].ToString();

                                // Boolean.TryParse accepts "true" or "false" in any letter case
                                // and with surrounding whitespace. Text such as "1", or the empty
                                // string from a null column, fails and sets false.
                                if (Boolean.TryParse(s["Responsive"].ToString(), out bFound))
                                {
                                    cs.Responsive = bFound;
                                }
                                else
                                {
                                    cs.Responsive = false;
                                }
                            }
                            else
                            {
                                // No stored settings for the article. Clearing the flag skips the
                                // whole file loop, so nothing, not even the IDs, is saved.
                                bResponsive = false;
                            }
                        }






                        // Declared outside the loop, so a CropImages value from one file carries
                        // into later files that lack the element. It starts false and is passed to
                        // every save separately from the settings object.
                        Boolean CropImages = false;

                        // Skipped only in the article case with no database row; on the module XML
                        // path the loop always runs.
                        if (bResponsive)
                        {
                            // Paths are processed in array order, and each existing file produces
                            // its own save. With files A then B, the save after B holds A's values
                            // overlaid by B's. An empty array means no save at all.
                            foreach (var xfile in xFiles)
                            {
                                // Per-file guard: malformed XML, an unreadable file or a failing
                                // save is logged, and the loop continues with the next path.
                                try
                                {

                                    // Paths that do not exist, including relative paths that
                                    // resolve elsewhere, are skipped with no log entry and no
                                    // save.
                                    if (File.Exists(xfile))
                                    {
                                        // A new document per file, so nothing in the XML itself
                                        // leaks between files; only the settings object and
                                        // CropImages carry over.
                                        XmlDocument xConfig = new XmlDocument();
                                        // With a null resolver, Load does not fetch external DTDs
                                        // or entities the file refers to, so only the file's own
                                        // content is read.
                                        xConfig.XmlResolver = null;
                                        xConfig.Load(xfile);
                                        // As with the module XML, each name below is looked up as
                                        // a direct child of this root, first match only.
                                        XmlNode node = xConfig.DocumentElement;

                                        // From here on every element is optional. A missing, empty
                                        // or unparseable element leaves the property at its
                                        // current value, which is either the constructed default
                                        // or a value from an earlier file. The resize mode below
                                        // is the only setting that gets a fallback inside the
                                        // loop.
                                        if (node.SelectSingleNode("CSSThemeDisplayStyle") != null && node.SelectSingleNode("CSSThemeDisplayStyle").HasChildNodes)
                                        {
                                            cs.CSSThemeDisplayStyle = node.SelectSingleNode("CSSThemeDisplayStyle").ChildNodes[0].Value;
                                        }


                                        // Audio and video placement values are stored as raw
                                        // strings; nothing here checks them against a known set.
                                        if (node.SelectSingleNode("AudioPlayPlace") != null && node.SelectSingleNode("AudioPlayPlace").HasChildNodes)
                                        {
                                            cs.AudioPlayPlace = node.SelectSingleNode("AudioPlayPlace").ChildNodes[0].Value;
                                        }

                                        if (node.SelectSingleNode("VideoPlayPlace") != null && node.SelectSingleNode("VideoPlayPlace").HasChildNodes)
                                        {
                                            cs.VideoPlayPlace = node.SelectSingleNode("VideoPlayPlace").ChildNodes[0].Value;
                                        }

                                        if (node.SelectSingleNode("NothngOnClick") != null && node.SelectSingleNode("NothngOnClick").HasChildNodes)
                                        {
                                            // Boolean elements in the files need the text true or
                                            // false in any case. "1", "yes" or "on" fail and leave
                                            // the property as it was.
                                            if (Boolean.TryParse(node.SelectSingleNode("NothngOnClick").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.NothngOnClick = bFound;
                                            }
                                        }

                                        // Gallery title and description visibility are set
                                        // independently; a file may carry one without the other.
                                        if (node.SelectSingleNode("ShowGalleryTitle") != null && node.SelectSingleNode("ShowGalleryTitle").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("ShowGalleryTitle").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.ShowGalleryTitle = bFound;
                                            }
                                        }

                                        if (node.SelectSingleNode("ShowGalleryDescription") != null && node.SelectSingleNode("ShowGalleryDescription").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("ShowGalleryDescription").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.ShowGalleryDescription = bFound;
                                            }
                                        }


                                        // The navigation and play/pause flags follow the same
                                        // parse-or-keep rule.
                                        if (node.SelectSingleNode("ShowNavigation") != null && node.SelectSingleNode("ShowNavigation").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("ShowNavigation").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.ShowNavigation = bFound;
                                            }
                                        }

                                        if (node.SelectSingleNode("ShowPlayPause") != null && node.SelectSingleNode("ShowPlayPause").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("ShowPlayPause").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.ShowPlayPause = bFound;
                                            }
                                        }

                                        // Direction and panel placement strings are copied without
                                        // validation, so a misspelled value is stored and passed
                                        // to the save as-is.
                                        if (node.SelectSingleNode("ThumbDirection") != null && node.SelectSingleNode("ThumbDirection").HasChildNodes)
                                        {
                                            cs.ThumbDirection = node.SelectSingleNode("ThumbDirection").ChildNodes[0].Value;
                                        }

                                        if (node.SelectSingleNode("CategoryDirection") != null && node.SelectSingleNode("CategoryDirection").HasChildNodes)
                                        {
                                            cs.CategoryDirection = node.SelectSingleNode("CategoryDirection").ChildNodes[0].Value;
                                        }

                                        if (node.SelectSingleNode("ThumbPanelInOut") != null && node.SelectSingleNode("ThumbPanelInOut").HasChildNodes)
                                        {
                                            cs.ThumbPanelInOut = node.SelectSingleNode("ThumbPanelInOut").ChildNodes[0].Value;
                                        }

                                        if (node.SelectSingleNode("ThumbPanelLRTB") != null && node.SelectSingleNode("ThumbPanelLRTB").HasChildNodes)
                                        {
                                            cs.ThumbPanelLRTB = node.SelectSingleNode("ThumbPanelLRTB").ChildNodes[0].Value;
                                        }


                                        // Category sizes and positions must be plain integers.
                                        // "200px" or "50%" fail and leave the property unchanged,
                                        // while "-10" parses and is stored, since no range is
                                        // enforced.
                                        if (node.SelectSingleNode("CategoryHeight") != null && node.SelectSingleNode("CategoryHeight").HasChildNodes)
                                        {
                                            if (int.TryParse(node.SelectSingleNode("CategoryHeight").ChildNodes[0].Value, out iTmp))
                                            {
                                                cs.CategoryHeight = iTmp;
                                            }
                                        }

                                        if (node.SelectSingleNode("CategoryWidth") != null && node.SelectSingleNode("CategoryWidth").HasChildNodes)
                                        {
                                            if (int.TryParse(node.SelectSingleNode("CategoryWidth").ChildNodes[0].Value, out iTmp))
                                            {
                                                cs.CategoryWidth = iTmp;
                                            }
                                        }

                                        if (node.SelectSingleNode("CategoryY") != null && node.SelectSingleNode("CategoryY").HasChildNodes)
                                        {
                                            if (int.TryParse(node.SelectSingleNode("CategoryY").ChildNodes[0].Value, out iTmp))
                                            {
                                                cs.CategoryY = iTmp;
                                            }
                                        }

                                        if (node.SelectSingleNode("CategoryX") != null && node.SelectSingleNode("CategoryX").HasChildNodes)
                                        {
                                            if (int.TryParse(node.SelectSingleNode("CategoryX").ChildNodes[0].Value, out iTmp))
                                            {
                                                cs.CategoryX = iTmp;
                                            }
                                        }


                                        // Each panel's InOut and LRTB values are copied as text,
                                        // like the direction values above.
                                        if (node.SelectSingleNode("CategoryInOut") != null && node.SelectSingleNode("CategoryInOut").HasChildNodes)
                                        {
                                            cs.CategoryInOut = node.SelectSingleNode("CategoryInOut").ChildNodes[0].Value;
                                        }


                                        if (node.SelectSingleNode("CategoryLRTB") != null && node.SelectSingleNode("CategoryLRTB").HasChildNodes)
                                        {
                                            cs.CategoryLRTB = node.SelectSingleNode("CategoryLRTB").ChildNodes[0].Value;
                                        }


                                        // The gallery caption block mirrors the category block:
                                        // four integers, then two strings, each optional.
                                        if (node.SelectSingleNode("GalleryCaptionHeight") != null && node.SelectSingleNode("GalleryCaptionHeight").HasChildNodes)
                                        {
                                            if (int.TryParse(node.SelectSingleNode("GalleryCaptionHeight").ChildNodes[0].Value, out iTmp))
                                            {
                                                cs.GalleryCaptionHeight = iTmp;
                                            }
                                        }

                                        if (node.SelectSingleNode("GalleryCaptionWidth") != null && node.SelectSingleNode("GalleryCaptionWidth").HasChildNodes)
                                        {
                                            if (int.TryParse(node.SelectSingleNode("GalleryCaptionWidth").ChildNodes[0].Value, out iTmp))
                                            {
                                                cs.GalleryCaptionWidth = iTmp;
                                            }
                                        }

                                        if (node.SelectSingleNode("GalleryCaptionY") != null && node.SelectSingleNode("GalleryCaptionY").HasChildNodes)
                                        {
                                            if (int.TryParse(node.SelectSingleNode("GalleryCaptionY").ChildNodes[0].Value, out iTmp))
                                            {
                                                cs.GalleryCaptionY = iTmp;
                                            }
                                        }

                                        if (node.SelectSingleNode("GalleryCaptionX") != null && node.SelectSingleNode("GalleryCaptionX").HasChildNodes)
                                        {
                                            if (int.TryParse(node.SelectSingleNode("GalleryCaptionX").ChildNodes[0].Value, out iTmp))
                                            {
                                                cs.GalleryCaptionX = iTmp;
                                            }
                                        }


                                        if (node.SelectSingleNode("GalleryCaptionInOut") != null && node.SelectSingleNode("GalleryCaptionInOut").HasChildNodes)
                                        {
                                            cs.GalleryCaptionInOut = node.SelectSingleNode("GalleryCaptionInOut").ChildNodes[0].Value;
                                        }


                                        if (node.SelectSingleNode("GalleryCaptionLRTB") != null && node.SelectSingleNode("GalleryCaptionLRTB").HasChildNodes)
                                        {
                                            cs.GalleryCaptionLRTB = node.SelectSingleNode("GalleryCaptionLRTB").ChildNodes[0].Value;
                                        }


                                        // The per-item caption block repeats the same layout:
                                        // height, width, Y, X, then InOut and LRTB.
                                        if (node.SelectSingleNode("CaptionHeight") != null && node.SelectSingleNode("CaptionHeight").HasChildNodes)
                                        {
                                            if (int.TryParse(node.SelectSingleNode("CaptionHeight").ChildNodes[0].Value, out iTmp))
                                            {
                                                cs.CaptionHeight = iTmp;
                                            }
                                        }

                                        if (node.SelectSingleNode("CaptionWidth") != null && node.SelectSingleNode("CaptionWidth").HasChildNodes)
                                        {
                                            if (int.TryParse(node.SelectSingleNode("CaptionWidth").ChildNodes[0].Value, out iTmp))
                                            {
                                                cs.CaptionWidth = iTmp;
                                            }
                                        }

                                        if (node.SelectSingleNode("CaptionY") != null && node.SelectSingleNode("CaptionY").HasChildNodes)
                                        {
                                            if (int.TryParse(node.SelectSingleNode("CaptionY").ChildNodes[0].Value, out iTmp))
                                            {
                                                cs.CaptionY = iTmp;
                                            }
                                        }

                                        if (node.SelectSingleNode("CaptionX") != null && node.SelectSingleNode("CaptionX").HasChildNodes)
                                        {
                                            if (int.TryParse(node.SelectSingleNode("CaptionX").ChildNodes[0].Value, out iTmp))
                                            {
                                                cs.CaptionX = iTmp;
                                            }
                                        }


                                        if (node.SelectSingleNode("CaptionInOut") != null && node.SelectSingleNode("CaptionInOut").HasChildNodes)
                                        {
                                            cs.CaptionInOut = node.SelectSingleNode("CaptionInOut").ChildNodes[0].Value;
                                        }


                                        if (node.SelectSingleNode("CaptionLRTB") != null && node.SelectSingleNode("CaptionLRTB").HasChildNodes)
                                        {
                                            cs.CaptionLRTB = node.SelectSingleNode("CaptionLRTB").ChildNodes[0].Value;
                                        }


                                        // These lookups use the same literal names as the
                                        // properties, ImapgePanelTopY and the rest, so a file must
                                        // carry elements spelled exactly that way to set them.
                                        if (node.SelectSingleNode("ImapgePanelTopY") != null && node.SelectSingleNode("ImapgePanelTopY").HasChildNodes)
                                        {
                                            if (int.TryParse(node.SelectSingleNode("ImapgePanelTopY").ChildNodes[0].Value, out iTmp))
                                            {
                                                cs.ImapgePanelTopY = iTmp;
                                            }
                                        }

                                        if (node.SelectSingleNode("ImapgePanelTopX") != null && node.SelectSingleNode("ImapgePanelTopX").HasChildNodes)
                                        {
                                            if (int.TryParse(node.SelectSingleNode("ImapgePanelTopX").ChildNodes[0].Value, out iTmp))
                                            {
                                                cs.ImapgePanelTopX = iTmp;
                                            }
                                        }

                                        if (node.SelectSingleNode("ImapgePanelWidth") != null && node.SelectSingleNode("ImapgePanelWidth").HasChildNodes)
                                        {
                                            if (int.TryParse(node.SelectSingleNode("ImapgePanelWidth").ChildNodes[0].Value, out iTmp))
                                            {
                                                cs.ImapgePanelWidth = iTmp;
                                            }
                                        }

                                        if (node.SelectSingleNode("ImapgePanelHeight") != null && node.SelectSingleNode("ImapgePanelHeight").HasChildNodes)
                                        {
                                            if (int.TryParse(node.SelectSingleNode("ImapgePanelHeight").ChildNodes[0].Value, out iTmp))
                                            {
                                                cs.ImapgePanelHeight = iTmp;
                                            }
                                        }

                                        // The thumbnail panel's size and position are integers,
                                        // parsed and kept under the same rules as the category
                                        // values.
                                        if (node.SelectSingleNode("ThumbPanelWidth") != null && node.SelectSingleNode("ThumbPanelWidth").HasChildNodes)
                                        {
                                            if (int.TryParse(node.SelectSingleNode("ThumbPanelWidth").ChildNodes[0].Value, out iTmp))
                                            {
                                                cs.ThumbPanelWidth = iTmp;
                                            }
                                        }

                                        if (node.SelectSingleNode("ThumbPanelHeight") != null && node.SelectSingleNode("ThumbPanelHeight").HasChildNodes)
                                        {
                                            if (int.TryParse(node.SelectSingleNode("ThumbPanelHeight").ChildNodes[0].Value, out iTmp))
                                            {
                                                cs.ThumbPanelHeight = iTmp;
                                            }
                                        }

                                        if (node.SelectSingleNode("ThumbPanelY") != null && node.SelectSingleNode("ThumbPanelY").HasChildNodes)
                                        {
                                            if (int.TryParse(node.SelectSingleNode("ThumbPanelY").ChildNodes[0].Value, out iTmp))
                                            {
                                                cs.ThumbPanelY = iTmp;
                                            }
                                        }

                                        if (node.SelectSingleNode("ThumbPanelX") != null && node.SelectSingleNode("ThumbPanelX").HasChildNodes)
                                        {
                                            if (int.TryParse(node.SelectSingleNode("ThumbPanelX").ChildNodes[0].Value, out iTmp))
                                            {
                                                cs.ThumbPanelX = iTmp;
                                            }
                                        }

                                        // Each sharing flag is independent. A file may set any
                                        // subset, and flags it does not mention keep their prior
                                        // values.
                                        if (node.SelectSingleNode("ShowTwitter") != null && node.SelectSingleNode("ShowTwitter").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("ShowTwitter").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.ShowTwitter = bFound;
                                            }
                                        }

                                        if (node.SelectSingleNode("ShowGooglePlus") != null && node.SelectSingleNode("ShowGooglePlus").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("ShowGooglePlus").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.ShowGooglePlus = bFound;
                                            }
                                        }

                                        if (node.SelectSingleNode("ShowFacebook") != null && node.SelectSingleNode("ShowFacebook").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("ShowFacebook").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.ShowFacebook = bFound;
                                            }
                                        }

                                        // Sorting choices are kept as raw strings; the file
                                        // supplies both the nested sort key and its type.
                                        if (node.SelectSingleNode("NestedSortingType") != null && node.SelectSingleNode("NestedSortingType").HasChildNodes)
                                        {
                                            cs.NestedSortingType = node.SelectSingleNode("NestedSortingType").ChildNodes[0].Value;
                                        }

                                        if (node.SelectSingleNode("NestedSorting") != null && node.SelectSingleNode("NestedSorting").HasChildNodes)
                                        {
                                            cs.NestedSorting = node.SelectSingleNode("NestedSorting").ChildNodes[0].Value;
                                        }
                                        // SocialSharingButtons is a flag separate from the three
                                        // per-service flags above; this code does not link them.
                                        if (node.SelectSingleNode("SocialSharingButtons") != null && node.SelectSingleNode("SocialSharingButtons").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("SocialSharingButtons").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.SocialSharingButtons = bFound;
                                            }
                                        }

                                        // The lightbox flags for sharing, print, email, title and
                                        // description are each parsed on their own.
                                        if (node.SelectSingleNode("LightboxSocialSharing") != null && node.SelectSingleNode("LightboxSocialSharing").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("LightboxSocialSharing").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.LightboxSocialSharing = bFound;
                                            }
                                        }

                                        if (node.SelectSingleNode("LightboxShowPrint") != null && node.SelectSingleNode("LightboxShowPrint").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("LightboxShowPrint").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.LightboxShowPrint = bFound;
                                            }
                                        }

                                        if (node.SelectSingleNode("LightboxShowEmail") != null && node.SelectSingleNode("LightboxShowEmail").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("LightboxShowEmail").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.LightboxShowEmail = bFound;
                                            }
                                        }

                                        if (node.SelectSingleNode("LightboxTitle") != null && node.SelectSingleNode("LightboxTitle").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("LightboxTitle").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.LightboxTitle = bFound;
                                            }
                                        }

                                        if (node.SelectSingleNode("LightboxDescription") != null && node.SelectSingleNode("LightboxDescription").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("LightboxDescription").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.LightboxDescription = bFound;
                                            }
                                        }

                                        // Opacity and padding are whole numbers here. "0.8" fails
                                        // int.TryParse and leaves LightboxOpacity unchanged, while
                                        // "80" is stored as 80.
                                        if (node.SelectSingleNode("LightboxOpacity") != null && node.SelectSingleNode("LightboxOpacity").HasChildNodes)
                                        {
                                            if (int.TryParse(node.SelectSingleNode("LightboxOpacity").ChildNodes[0].Value, out iTmp))
                                            {
                                                cs.LightboxOpacity = iTmp;
                                            }
                                        }

                                        if (node.SelectSingleNode("LightboxPadding") != null && node.SelectSingleNode("LightboxPadding").HasChildNodes)
                                        {
                                            if (int.TryParse(node.SelectSingleNode("LightboxPadding").ChildNodes[0].Value, out iTmp))
                                            {
                                                cs.LightboxPadding = iTmp;
                                            }
                                        }

                                        // The overlay and title/description display flags follow
                                        // the usual parse-or-keep rule.
                                        if (node.SelectSingleNode("OverlayGallery") != null && node.SelectSingleNode("OverlayGallery").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("OverlayGallery").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.OverlayGallery = bFound;
                                            }
                                        }

                                        if (node.SelectSingleNode("ShowTitle") != null && node.SelectSingleNode("ShowTitle").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("ShowTitle").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.ShowTitle = bFound;
                                            }
                                        }

                                        if (node.SelectSingleNode("ShowDescription") != null && node.SelectSingleNode("ShowDescription").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("ShowDescription").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.ShowDescription = bFound;
                                            }
                                        }

                                        if (node.SelectSingleNode("ShowMediaTitle") != null && node.SelectSingleNode("ShowMediaTitle").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("ShowMediaTitle").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.ShowMediaTitle = bFound;
                                            }
                                        }

                                        if (node.SelectSingleNode("ShowMediaDescription") != null && node.SelectSingleNode("ShowMediaDescription").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("ShowMediaDescription").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.ShowMediaDescription = bFound;
                                            }
                                        }

                                        if (node.SelectSingleNode("ShowMediaTitleThumbnail") != null && node.SelectSingleNode("ShowMediaTitleThumbnail").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("ShowMediaTitleThumbnail").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.ShowMediaTitleThumbnail = bFound;
                                            }
                                        }

                                        // OpenMediaUrl and NewWindow are separate flags; setting
                                        // one does not change the other.
                                        if (node.SelectSingleNode("OpenMediaUrl") != null && node.SelectSingleNode("OpenMediaUrl").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("OpenMediaUrl").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.OpenMediaUrl = bFound;
                                            }
                                        }

                                        if (node.SelectSingleNode("NewWindow") != null && node.SelectSingleNode("NewWindow").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("NewWindow").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.NewWindow = bFound;
                                            }
                                        }

                                        // ASSInterval is stored as parsed with no range check, so
                                        // 0 or a negative number passes through.
                                        if (node.SelectSingleNode("ASSInterval") != null && node.SelectSingleNode("ASSInterval").HasChildNodes)
                                        {
                                            if (int.TryParse(node.SelectSingleNode("ASSInterval").ChildNodes[0].Value, out iTmp))
                                            {
                                                cs.ASSInterval = iTmp;
                                            }
                                        }

                                        if (node.SelectSingleNode("RandomizeMedia") != null && node.SelectSingleNode("RandomizeMedia").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("RandomizeMedia").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.RandomizeMedia = bFound;
                                            }
                                        }

                                        // This is the only decimal in the loop. Decimal.TryParse
                                        // uses the current culture, so "62.5" parses to 62.5 where
                                        // the decimal separator is a period and fails where it is
                                        // a comma. The sizes that follow are integers.
                                        if (node.SelectSingleNode("SSImageWidth") != null && node.SelectSingleNode("SSImageWidth").HasChildNodes)
                                        {
                                            // Scoped to this block so the decimal result does not
                                            // mix with the shared integer iTmp.
                                            decimal iTmpd = 0;
                                            if (Decimal.TryParse(node.SelectSingleNode("SSImageWidth").ChildNodes[0].Value, out iTmpd))
                                            {
                                                cs.SSImageWidth = iTmpd;
                                            }
                                        }

                                        // SSImageHeight is an integer even though SSImageWidth
                                        // beside it is decimal, so "400.5" is ignored here.
                                        if (node.SelectSingleNode("SSImageHeight") != null && node.SelectSingleNode("SSImageHeight").HasChildNodes)
                                        {
                                            if (int.TryParse(node.SelectSingleNode("SSImageHeight").ChildNodes[0].Value, out iTmp))
                                            {
                                                cs.SSImageHeight = iTmp;
                                            }
                                        }

                                        if (node.SelectSingleNode("SSThumbImageWidth") != null && node.SelectSingleNode("SSThumbImageWidth").HasChildNodes)
                                        {
                                            if (int.TryParse(node.SelectSingleNode("SSThumbImageWidth").ChildNodes[0].Value, out iTmp))
                                            {
                                                cs.SSThumbImageWidth = iTmp;
                                            }
                                        }

                                        if (node.SelectSingleNode("SSThumbImageHeight") != null && node.SelectSingleNode("SSThumbImageHeight").HasChildNodes)
                                        {
                                            if (int.TryParse(node.SelectSingleNode("SSThumbImageHeight").ChildNodes[0].Value, out iTmp))
                                            {
                                                cs.SSThumbImageHeight = iTmp;
                                            }
                                        }

                                        // SliderEffect is copied as text with no check against a
                                        // list of effects.
                                        if (node.SelectSingleNode("SliderEffect") != null && node.SelectSingleNode("SliderEffect").HasChildNodes)
                                        {
                                            cs.SliderEffect = node.SelectSingleNode("SliderEffect").ChildNodes[0].Value;
                                        }

                                        if (node.SelectSingleNode("SSAutoSlide") != null && node.SelectSingleNode("SSAutoSlide").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("SSAutoSlide").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.SSAutoSlide = bFound;
                                            }
                                        }

                                        // SSAutoSlidePause is kept as text although SSAutoSlide
                                        // beside it is a boolean, so any string is stored
                                        // unchanged.
                                        if (node.SelectSingleNode("SSAutoSlidePause") != null && node.SelectSingleNode("SSAutoSlidePause").HasChildNodes)
                                        {
                                            cs.SSAutoSlidePause = node.SelectSingleNode("SSAutoSlidePause").ChildNodes[0].Value;
                                        }


                                        // OverlayColor is parsed as a boolean. A color value such
                                        // as "#000000" fails and leaves the property as it was.
                                        if (node.SelectSingleNode("OverlayColor") != null && node.SelectSingleNode("OverlayColor").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("OverlayColor").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.OverlayColor = bFound;
                                            }
                                        }

                                        // TG image sizes are integers and follow the parse-or-keep
                                        // rule.
                                        if (node.SelectSingleNode("TGImageWidth") != null && node.SelectSingleNode("TGImageWidth").HasChildNodes)
                                        {
                                            if (int.TryParse(node.SelectSingleNode("TGImageWidth").ChildNodes[0].Value, out iTmp))
                                            {
                                                cs.TGImageWidth = iTmp;
                                            }
                                        }

                                        if (node.SelectSingleNode("TGImageHeight") != null && node.SelectSingleNode("TGImageHeight").HasChildNodes)
                                        {
                                            if (int.TryParse(node.SelectSingleNode("TGImageHeight").ChildNodes[0].Value, out iTmp))
                                            {
                                                cs.TGImageHeight = iTmp;
                                            }
                                        }

                                        // TGCSSFile is stored as given; this method neither checks
                                        // that the file exists nor resolves the path.
                                        if (node.SelectSingleNode("TGCSSFile") != null && node.SelectSingleNode("TGCSSFile").HasChildNodes)
                                        {
                                            cs.TGCSSFile = node.SelectSingleNode("TGCSSFile").ChildNodes[0].Value;
                                        }

                                        // NG name and description flags, then NG thumbnail sizes,
                                        // follow the same rules as the other flags and integers.
                                        if (node.SelectSingleNode("NGShowName") != null && node.SelectSingleNode("NGShowName").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("NGShowName").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.NGShowName = bFound;
                                            }
                                        }

                                        if (node.SelectSingleNode("NGShowdescription") != null && node.SelectSingleNode("NGShowdescription").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("NGShowdescription").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.NGShowdescription = bFound;
                                            }
                                        }

                                        if (node.SelectSingleNode("NGThumbWidth") != null && node.SelectSingleNode("NGThumbWidth").HasChildNodes)
                                        {
                                            if (int.TryParse(node.SelectSingleNode("NGThumbWidth").ChildNodes[0].Value, out iTmp))
                                            {
                                                cs.NGThumbWidth = iTmp;
                                            }
                                        }

                                        if (node.SelectSingleNode("NGThumbHeight") != null && node.SelectSingleNode("NGThumbHeight").HasChildNodes)
                                        {
                                            if (int.TryParse(node.SelectSingleNode("NGThumbHeight").ChildNodes[0].Value, out iTmp))
                                            {
                                                cs.NGThumbHeight = iTmp;
                                            }
                                        }

                                        // VGSkin is copied as text.
                                        if (node.SelectSingleNode("VGSkin") != null && node.SelectSingleNode("VGSkin").HasChildNodes)
                                        {
                                            cs.VGSkin = node.SelectSingleNode("VGSkin").ChildNodes[0].Value;
                                        }

                                        // The two play-on-load flags, one for video and one for
                                        // audio, are set independently.
                                        if (node.SelectSingleNode("PlayOnLoad") != null && node.SelectSingleNode("PlayOnLoad").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("PlayOnLoad").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.PlayOnLoad = bFound;
                                            }
                                        }

                                        if (node.SelectSingleNode("AudioPlayOnLoad") != null && node.SelectSingleNode("AudioPlayOnLoad").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("AudioPlayOnLoad").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.AudioPlayOnLoad = bFound;
                                            }
                                        }

                                        // MediaSorting and MediaSortingAscType are independent
                                        // strings; either can be set without the other.
                                        if (node.SelectSingleNode("MediaSorting") != null && node.SelectSingleNode("MediaSorting").HasChildNodes)
                                        {
                                            cs.MediaSorting = node.SelectSingleNode("MediaSorting").ChildNodes[0].Value;
                                        }

                                        if (node.SelectSingleNode("MediaSortingAscType") != null && node.SelectSingleNode("MediaSortingAscType").HasChildNodes)
                                        {
                                            cs.MediaSortingAscType = node.SelectSingleNode("MediaSortingAscType").ChildNodes[0].Value;
                                        }


                                        // UseFlowPlayer is parsed as a boolean like the other
                                        // flags.
                                        if (node.SelectSingleNode("UseFlowPlayer") != null && node.SelectSingleNode("UseFlowPlayer").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("UseFlowPlayer").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.UseFlowPlayer = bFound;
                                            }
                                        }


                                        #region "Responsive Boolean"

                                        // Each *Responsive element is a boolean paired by name
                                        // with a size or position read above. The pair is read
                                        // independently, so a file can set the flag without the
                                        // value or the value without the flag.
                                        if (node.SelectSingleNode("CategoryHeightResponsive") != null && node.SelectSingleNode("CategoryHeightResponsive").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("CategoryHeightResponsive").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.CategoryHeightResponsive = bFound;
                                            }
                                        }

                                        if (node.SelectSingleNode("CategoryWidthResponsive") != null && node.SelectSingleNode("CategoryWidthResponsive").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("CategoryWidthResponsive").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.CategoryWidthResponsive = bFound;
                                            }
                                        }

                                        if (node.SelectSingleNode("CategoryYResponsive") != null && node.SelectSingleNode("CategoryYResponsive").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("CategoryYResponsive").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.CategoryYResponsive = bFound;
                                            }
                                        }

                                        if (node.SelectSingleNode("CategoryXResponsive") != null && node.SelectSingleNode("CategoryXResponsive").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("CategoryXResponsive").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.CategoryXResponsive = bFound;
                                            }
                                        }


                                        if (node.SelectSingleNode("GalleryCaptionHeightResponsive") != null && node.SelectSingleNode("GalleryCaptionHeightResponsive").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("GalleryCaptionHeightResponsive").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.GalleryCaptionHeightResponsive = bFound;
                                            }
                                        }


                                        if (node.SelectSingleNode("GalleryCaptionWidthResponsive") != null && node.SelectSingleNode("GalleryCaptionWidthResponsive").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("GalleryCaptionWidthResponsive").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.GalleryCaptionWidthResponsive = bFound;
                                            }
                                        }

                                        if (node.SelectSingleNode("GalleryCaptionYResponsive") != null && node.SelectSingleNode("GalleryCaptionYResponsive").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("GalleryCaptionYResponsive").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.GalleryCaptionYResponsive = bFound;
                                            }
                                        }

                                        if (node.SelectSingleNode("GalleryCaptionXResponsive") != null && node.SelectSingleNode("GalleryCaptionXResponsive").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("GalleryCaptionXResponsive").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.GalleryCaptionXResponsive = bFound;
                                            }
                                        }


                                        if (node.SelectSingleNode("CaptionHeightResponsive") != null && node.SelectSingleNode("CaptionHeightResponsive").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("CaptionHeightResponsive").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.CaptionHeightResponsive = bFound;
                                            }
                                        }

                                        if (node.SelectSingleNode("CaptionHeightResponsive") != null && node.SelectSingleNode("CaptionHeightResponsive").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("CaptionHeightResponsive").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.CaptionHeightResponsive = bFound;
                                            }
                                        }

                                        if (node.SelectSingleNode("CaptionHeightResponsive") != null && node.SelectSingleNode("CaptionHeightResponsive").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("CaptionHeightResponsive").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.CaptionHeightResponsive = bFound;
                                            }
                                        }

                                        if (node.SelectSingleNode("CaptionYResponsive") != null && node.SelectSingleNode("CaptionYResponsive").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("CaptionYResponsive").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.CaptionYResponsive = bFound;
                                            }
                                        }

                                        if (node.SelectSingleNode("CaptionXResponsive") != null && node.SelectSingleNode("CaptionXResponsive").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("CaptionXResponsive").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.CaptionXResponsive = bFound;
                                            }
                                        }

                                        // The image panel, thumbnail panel and SS responsive flags
                                        // below use the same parse-or-keep rule.
                                        if (node.SelectSingleNode("ImapgePanelTopYResponsive") != null && node.SelectSingleNode("ImapgePanelTopYResponsive").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("ImapgePanelTopYResponsive").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.ImapgePanelTopYResponsive = bFound;
                                            }
                                        }

                                        if (node.SelectSingleNode("ImapgePanelTopXResponsive") != null && node.SelectSingleNode("ImapgePanelTopXResponsive").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("ImapgePanelTopXResponsive").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.ImapgePanelTopXResponsive = bFound;
                                            }
                                        }

                                        if (node.SelectSingleNode("ImapgePanelWidthResponsive") != null && node.SelectSingleNode("ImapgePanelWidthResponsive").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("ImapgePanelWidthResponsive").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.ImapgePanelWidthResponsive = bFound;
                                            }
                                        }

                                        if (node.SelectSingleNode("ImapgePanelHeightResponsive") != null && node.SelectSingleNode("ImapgePanelHeightResponsive").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("ImapgePanelHeightResponsive").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.ImapgePanelHeightResponsive = bFound;
                                            }
                                        }

                                        if (node.SelectSingleNode("ThumbPanelWidthResponsive") != null && node.SelectSingleNode("ThumbPanelWidthResponsive").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("ThumbPanelWidthResponsive").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.ThumbPanelWidthResponsive = bFound;
                                            }
                                        }

                                        if (node.SelectSingleNode("ThumbPanelHeightResponsive") != null && node.SelectSingleNode("ThumbPanelHeightResponsive").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("ThumbPanelHeightResponsive").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.ThumbPanelHeightResponsive = bFound;
                                            }
                                        }

                                        if (node.SelectSingleNode("ThumbPanelYResponsive") != null && node.SelectSingleNode("ThumbPanelYResponsive").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("ThumbPanelYResponsive").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.ThumbPanelYResponsive = bFound;
                                            }
                                        }

                                        if (node.SelectSingleNode("ThumbPanelXResponsive") != null && node.SelectSingleNode("ThumbPanelXResponsive").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("ThumbPanelXResponsive").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.ThumbPanelXResponsive = bFound;
                                            }
                                        }

                                        if (node.SelectSingleNode("SSImageWidthResponsive") != null && node.SelectSingleNode("SSImageWidthResponsive").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("SSImageWidthResponsive").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.SSImageWidthResponsive = bFound;
                                            }
                                        }


                                        if (node.SelectSingleNode("SSImageHeightResponsive") != null && node.SelectSingleNode("SSImageHeightResponsive").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("SSImageHeightResponsive").ChildNodes[0].Value, out bFound))
                                            {
                                                cs.SSImageHeightResponsive = bFound;
                                            }
                                        }
                                        #endregion




                                        // CropImages goes into the local flag rather than the
                                        // settings object and reaches the controller as the second
                                        // argument of InsertUpdateSettings.
                                        if (node.SelectSingleNode("CropImages") != null && node.SelectSingleNode("CropImages").HasChildNodes)
                                        {
                                            if (Boolean.TryParse(node.SelectSingleNode("CropImages").ChildNodes[0].Value, out bFound))
                                            {
                                                CropImages = bFound;
                                            }
                                        }

                                        // Start value for the resize mode, reset on every
                                        // iteration. Unlike the other settings, the mode does not
                                        // carry over from an earlier file.
                                        string ir = "NoResize";

                                        if (node.SelectSingleNode("MainImageResizeMode") != null && node.SelectSingleNode("MainImageResizeMode").HasChildNodes)
                                        {
                                            ir = node.SelectSingleNode("MainImageResizeMode").ChildNodes[0].Value;
                                        }

                                        // Exact, case-sensitive matching picks the mode.
                                        // "Original" maps to Proportional and "VerticalCropToFit"
                                        // to CropHorizontalProportionalVertical. Everything else,
                                        // including the "NoResize" start value and "original" in
                                        // lower case, maps to Crop, so a file without the element
                                        // always saves with Crop.
                                        if (ir == "Original")
                                        {
                                            cs.MainImageResizeMode = ChameleonController.MainImageResizeModeMethods.Proportional;
                                        }
                                        else if (ir == "VerticalCropToFit")
                                        {
                                            cs.MainImageResizeMode = ChameleonController.MainImageResizeModeMethods.CropHorizontalProportionalVertical;
                                        }
                                        else
                                        { cs.MainImageResizeMode = ChameleonController.MainImageResizeModeMethods.Crop; }


                                        // One save per existing file, using the settings
                                        // accumulated so far. Three existing files mean three
                                        // calls, and the last holds the merged values of all
                                        // three; zero existing files mean no call.
                                        cc.InsertUpdateSettings(cs, CropImages);
                                    }

                                }
                                catch (Exception exc)
                                {
                                    // Per-file failure: the exception is logged with the portal
                                    // context, and processing continues with the next path. Saves
                                    // already made for earlier files stay in place.
                                    DataAccess.LogException(exc, "EasyDNNnews import error", 1, ps);
                                }
                            }
                        }


                    }
                    catch (Exception exc)
                    {
                        // Logged once for the branch. Files already saved before the failure stay
                        // saved, and later files are not processed.
                        DataAccess.LogException(exc, "EasyDNNnews import error", 1, ps);
                    }
                    #endregion
                }
                else if (Type == "Lightbox")
                {
                    #region "Lightbox"
                    // Branch-level handler for Lightbox. It logs failures from creating the
                    // controller or settings, or from the save. Errors while reading the XML are
                    // absorbed by the inner catch instead.
                    try
                    {


                        LightboxController lc = new LightboxController();
                        // Properties not found in the XML keep the values LightboxSettings was
                        // constructed with; no fallbacks are applied in this branch.
                        LightboxController.LightboxSettings ls = new LightboxController.LightboxSettings();
                        ls.PortalID = PortalID;
                        ls.ModuleID = CurrentModuleID;
                        // ArticleID is stored but does not choose a source. This branch always
                        // reads ModuleDoc, unlike the Standard branch.
                        ls.ArticleID = ArticleID;

                        // The read is guarded separately so that a bad document does not prevent
                        // the save. A null ModuleDoc, or a document with no root element, throws
                        // here; the catch below swallows it, and InsertUpdateSettings still runs
                        // with only the IDs set.
                        try
                        {
                            // Lookups are again first-match direct children of the root.
                            XmlNode node = ModuleDoc.DocumentElement;
                            {

                                // Each integer element uses its own block-scoped iTmp. A
                                // non-integer such as "150px" is ignored, and the property keeps
                                // its constructed value.
                                if (node.SelectSingleNode("ThumbWidth") != null && node.SelectSingleNode("ThumbWidth").HasChildNodes)
                                {
                                    int iTmp;
                                    if (Int32.TryParse(node.SelectSingleNode("ThumbWidth").ChildNodes[0].Value, out iTmp))
                                    {
                                        ls.ThumbWidth = iTmp;
                                    }
                                }

                                if (node.SelectSingleNode("ThumbHeight") != null && node.SelectSingleNode("ThumbHeight").HasChildNodes)
                                {
                                    int iTmp;
                                    if (Int32.TryParse(node.SelectSingleNode("ThumbHeight").ChildNodes[0].Value, out iTmp))
                                    {
                                        ls.ThumbHeight = iTmp;
                                    }
                                }

                                // ItemsPerPage and NumOfColumns are stored without a range check,
                                // so 0 or a negative value passes through to the save.
                                if (node.SelectSingleNode("ItemsPerPage") != null && node.SelectSingleNode("ItemsPerPage").HasChildNodes)
                                {
                                    int iTmp;
                                    if (Int32.TryParse(node.SelectSingleNode("ItemsPerPage").ChildNodes[0].Value, out iTmp))
                                    {
                                        ls.ItemsPerPage = iTmp;
                                    }
                                }

                                if (node.SelectSingleNode("NumOfColumns") != null && node.SelectSingleNode("NumOfColumns").HasChildNodes)
                                {
                                    int iTmp;
                                    if (Int32.TryParse(node.SelectSingleNode("NumOfColumns").ChildNodes[0].Value, out iTmp))
                                    {
                                        ls.NumOfColumns = iTmp;
                                    }
                                }

                                // GalleryTheme text is stored as-is; a non-text first child sets
                                // it to null.
                                if (node.SelectSingleNode("GalleryTheme") != null && node.SelectSingleNode("GalleryTheme").HasChildNodes)
                                {
                                    ls.GalleryTheme = node.SelectSingleNode("GalleryTheme").ChildNodes[0].Value;
                                }

                                // The show flags can only be turned off here. Exact lowercase
                                // "false" sets false; any other text, including "true", leaves the
                                // property untouched rather than setting it true.
                                if (node.SelectSingleNode("ShowTitle") != null && node.SelectSingleNode("ShowTitle").HasChildNodes)
                                {
                                    if (node.SelectSingleNode("ShowTitle").ChildNodes[0].Value == "false")
                                    {
                                        ls.ShowTitle = false;
                                    }
                                }

                                if (node.SelectSingleNode("ShowDescription") != null && node.SelectSingleNode("ShowDescription").HasChildNodes)
                                {
                                    if (node.SelectSingleNode("ShowDescription").ChildNodes[0].Value == "false")
                                    {
                                        ls.ShowDescription = false;
                                    }
                                }

                                // The lightbox title and description flags follow the same
                                // off-only rule.
                                if (node.SelectSingleNode("ShowLightBoxTitle") != null && node.SelectSingleNode("ShowLightBoxTitle").HasChildNodes)
                                {
                                    if (node.SelectSingleNode("ShowLightBoxTitle").ChildNodes[0].Value == "false")
                                    {
                                        ls.ShowLightBoxTitle = false;
                                    }
                                }

                                if (node.SelectSingleNode("ShowLightBoxDescription") != null && node.SelectSingleNode("ShowLightBoxDescription").HasChildNodes)
                                {
                                    if (node.SelectSingleNode("ShowLightBoxDescription").ChildNodes[0].Value == "false")
                                    {
                                        ls.ShowLightBoxDescription = false;
                                    }
                                }

                                // Responsive differs from the show flags: "false" gives false and
                                // any other text gives true. A missing element leaves it
                                // unchanged, whereas the Standard branch would set false.
                                if (node.SelectSingleNode("Responsive") != null && node.SelectSingleNode("Responsive").HasChildNodes)
                                {
                                    if (node.SelectSingleNode("Responsive").ChildNodes[0].Value == "false")
                                    {
                                        ls.Responsive = false;
                                    }
                                    else
                                    {
                                        ls.Responsive = true;
                                    }
                                }


                            }
                        }
                        catch
                        {



                        }



                        // Reached even when the XML read failed partway. Settings read before the
                        // failing element are saved along with the untouched constructed values.
                        lc.InsertUpdateSettings(ls);
                    }
                    catch (Exception exc)
                    {
                        // Logs failures from constructing the controller or settings, or from the
                        // save itself.
                        DataAccess.LogException(exc, "EasyDNNnews import error", 1, ps);
                    }
                    #endregion
                }
                else if (Type == "VideoGallery")
                {
                    #region "VideoGallery"
                    // Same shape as the Lightbox branch: IDs first, a guarded XML read, then one
                    // save. The local names lc and ls are reused but here hold the video gallery
                    // controller and settings.
                    try
                    {


                        VideoGalleryController lc = new VideoGalleryController();
                        // Only thumbnail size, paging, columns, theme and the two off-only show
                        // flags are read. No Responsive or lightbox element is read in this
                        // branch.
                        VideoGalleryController.VideoGallerySettings ls = new VideoGalleryController.VideoGallerySettings();
                        ls.PortalID = PortalID;
                        ls.ModuleID = CurrentModuleID;
                        ls.ArticleID = ArticleID;

                        // A read failure is swallowed here, and the save below still runs with
                        // whatever was set before it.
                        try
                        {
                            XmlNode node = ModuleDoc.DocumentElement;
                            {

                                // Same parse-or-keep rule as the other branches: a non-integer
                                // leaves the constructed value.
                                if (node.SelectSingleNode("ThumbWidth") != null && node.SelectSingleNode("ThumbWidth").HasChildNodes)
                                {
                                    int iTmp;
                                    if (Int32.TryParse(node.SelectSingleNode("ThumbWidth").ChildNodes[0].Value, out iTmp))
                                    {
                                        ls.ThumbWidth = iTmp;
                                    }
                                }

                                if (node.SelectSingleNode("ThumbHeight") != null && node.SelectSingleNode("ThumbHeight").HasChildNodes)
                                {
                                    int iTmp;
                                    if (Int32.TryParse(node.SelectSingleNode("ThumbHeight").ChildNodes[0].Value, out iTmp))
                                    {
                                        ls.ThumbHeight = iTmp;
                                    }
                                }

                                if (node.SelectSingleNode("ItemsPerPage") != null && node.SelectSingleNode("ItemsPerPage").HasChildNodes)
                                {
                                    int iTmp;
                                    if (Int32.TryParse(node.SelectSingleNode("ItemsPerPage").ChildNodes[0].Value, out iTmp))
                                    {
                                        ls.ItemsPerPage = iTmp;
                                    }
                                }

                                if (node.SelectSingleNode("NumOfColumns") != null && node.SelectSingleNode("NumOfColumns").HasChildNodes)
                                {
                                    int iTmp;
                                    if (Int32.TryParse(node.SelectSingleNode("NumOfColumns").ChildNodes[0].Value, out iTmp))
                                    {
                                        ls.NumOfColumns = iTmp;
                                    }
                                }

                                // Theme text is copied without validation.
                                if (node.SelectSingleNode("GalleryTheme") != null && node.SelectSingleNode("GalleryTheme").HasChildNodes)
                                {
                                    ls.GalleryTheme = node.SelectSingleNode("GalleryTheme").ChildNodes[0].Value;
                                }

                                // Off-only: exact "false" clears ShowTitle, and any other text
                                // keeps it.
                                if (node.SelectSingleNode("ShowTitle") != null && node.SelectSingleNode("ShowTitle").HasChildNodes)
                                {
                                    if (node.SelectSingleNode("ShowTitle").ChildNodes[0].Value == "false")
                                    {
                                        ls.ShowTitle = false;
                                    }
                                }

                                if (node.SelectSingleNode("ShowDescription") != null && node.SelectSingleNode("ShowDescription").HasChildNodes)
                                {
                                    if (node.SelectSingleNode("ShowDescription").ChildNodes[0].Value == "false")
                                    {
                                        ls.ShowDescription = false;
                                    }
                                }

                            }
                        }
                        catch
                        {



                        }



                        // Single save for the video gallery settings, made even when reading
                        // failed.
                        lc.InsertUpdateSettings(ls);
                    }
                    catch (Exception exc)
                    {
                        // Logs controller, settings or save failures for the video branch.
                        DataAccess.LogException(exc, "EasyDNNnews import error", 1, ps);
                    }
                    #endregion
                }
                else if (Type == "AudioGallery")
                {
                    #region "AudioGallery"
                    // Mirrors the VideoGallery branch element for element, storing into
                    // AudioGallerySettings through AudioGalleryController.
                    try
                    {


                        AudioGalleryController lc = new AudioGalleryController();
                        AudioGalleryController.AudioGallerySettings ls = new AudioGalleryController.AudioGallerySettings();
                        ls.PortalID = PortalID;
                        ls.ModuleID = CurrentModuleID;
                        ls.ArticleID = ArticleID;

                        // A null or rootless ModuleDoc is swallowed here, and the save still runs
                        // with the IDs.
                        try
                        {
                            XmlNode node = ModuleDoc.DocumentElement;
                            {

                                // Integers parse with default styles; " 120 " gives 120, and
                                // "120px" is ignored.
                                if (node.SelectSingleNode("ThumbWidth") != null && node.SelectSingleNode("ThumbWidth").HasChildNodes)
                                {
                                    int iTmp;
                                    if (Int32.TryParse(node.SelectSingleNode("ThumbWidth").ChildNodes[0].Value, out iTmp))
                                    {
                                        ls.ThumbWidth = iTmp;
                                    }
                                }

                                if (node.SelectSingleNode("ThumbHeight") != null && node.SelectSingleNode("ThumbHeight").HasChildNodes)
                                {
                                    int iTmp;
                                    if (Int32.TryParse(node.SelectSingleNode("ThumbHeight").ChildNodes[0].Value, out iTmp))
                                    {
                                        ls.ThumbHeight = iTmp;
                                    }
                                }

                                if (node.SelectSingleNode("ItemsPerPage") != null && node.SelectSingleNode("ItemsPerPage").HasChildNodes)
                                {
                                    int iTmp;
                                    if (Int32.TryParse(node.SelectSingleNode("ItemsPerPage").ChildNodes[0].Value, out iTmp))
                                    {
                                        ls.ItemsPerPage = iTmp;
                                    }
                                }

                                if (node.SelectSingleNode("NumOfColumns") != null && node.SelectSingleNode("NumOfColumns").HasChildNodes)
                                {
                                    int iTmp;
                                    if (Int32.TryParse(node.SelectSingleNode("NumOfColumns").ChildNodes[0].Value, out iTmp))
                                    {
                                        ls.NumOfColumns = iTmp;
                                    }
                                }

                                if (node.SelectSingleNode("GalleryTheme") != null && node.SelectSingleNode("GalleryTheme").HasChildNodes)
                                {
                                    ls.GalleryTheme = node.SelectSingleNode("GalleryTheme").ChildNodes[0].Value;
                                }

                                // Off-only flags, exactly as in the other gallery branches.
                                if (node.SelectSingleNode("ShowTitle") != null && node.SelectSingleNode("ShowTitle").HasChildNodes)
                                {
                                    if (node.SelectSingleNode("ShowTitle").ChildNodes[0].Value == "false")
                                    {
                                        ls.ShowTitle = false;
                                    }
                                }

                                if (node.SelectSingleNode("ShowDescription") != null && node.SelectSingleNode("ShowDescription").HasChildNodes)
                                {
                                    if (node.SelectSingleNode("ShowDescription").ChildNodes[0].Value == "false")
                                    {
                                        ls.ShowDescription = false;
                                    }
                                }

                            }
                        }
                        catch
                        {



                        }



                        // One save for the audio gallery settings, reached even after a failed
                        // read.
                        lc.InsertUpdateSettings(ls);
                    }
                    catch (Exception exc)
                    {
                        // Logs failures from the audio controller, settings construction or save.
                        DataAccess.LogException(exc, "EasyDNNnews import error", 1, ps);
                    }
                    #endregion
                }
            }
            catch
            { }
        }


    }

}
