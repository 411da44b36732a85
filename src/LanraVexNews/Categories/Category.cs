using System;
using System.Collections;
using System.Collections.Generic;
using DotNetNuke.Entities.Portals;
using EvriRen.Modules.LanraVexNews.Categories.View;

namespace EvriRen.Modules.LanraVexNews.Categories
{
    #region Class: CategoryLocalization

    /// <summary>
    /// Holds one category's name, description and URL for a single locale, keyed by CategoryID and
    /// LocaleCode.
    /// </summary>
    public class CategoryLocalization
    {
        #region Variables
        private int _categoryId;
        private string _localeCode;
        private string _localeString;
        private string _categoryName;
        private string _categoryText;
        private string _categoryURL;
        #endregion

        #region Properties
        /// <summary>
        /// Gets and sets the CategoryID
        /// </summary>
        public int CategoryID
        {
            get { return _categoryId; }
            set { _categoryId = value; }
        }
        /// <summary>
        /// Gets and sets the LocaleCode
        /// </summary>
        public string LocaleCode
        {
            get { return _localeCode; }
            set { _localeCode = value; }
        }
        /// <summary>
        /// Gets and sets the LocaleString
        /// </summary>
        public string LocaleString
        {
            get { return _localeString; }
            set { _localeString = value; }
        }
        /// <summary>
        /// Gets and sets the CategoryName.  This is the Category's locale based name.
        /// </summary>
        public string CategoryName
        {
            get { return _categoryName; }
            set { _categoryName = value; }
        }
        /// <summary>
        /// Gets and sets the CategoryText.  This is the Category's locale based description.
        /// </summary>
        public string CategoryText
        {
            get { return _categoryText; }
            set { _categoryText = value; }
        }
        /// <summary>
        /// Gets and sets the CategoryURL.  This is the Category's locale based URL, when a category is hyperlinked.
        /// </summary>
        /// <value>The URL.</value>
        public string CategoryURL
        {
            get { return _categoryURL; }
            set { _categoryURL = value; }
        }
        #endregion
    }
    #endregion

    #region Class: Category

    /// <summary>
    /// This is the class for LanraVexNews categories.
    /// </summary>
    [Serializable]
    public class Category
    {
        #region  Properties
        /// <summary>
        /// the categoryID
        /// </summary>
        public int CategoryID { get; set; }
        /// <summary>
        /// the portalID
        /// </summary>
        public int PortalID { get; set; }
        /// <summary>
        /// the categoryName
        /// </summary>
        public string CategoryName { get; set; }
        /// <summary>
        /// the position
        /// </summary>
        public int Position { get; set; }
        /// <summary>
        /// the parentCategoryID
        /// </summary>
        public int ParentCategoryID { get; set; }
        /// <summary>
        /// the level
        /// </summary>
        public int Level { get; set; }
        /// <summary>
        /// the categoryURL
        /// </summary>
        public string CategoryURL { get; set; }
        /// <summary>
        /// the categoryImage
        /// </summary>
        public string CategoryImage { get; set; }
        /// <summary>
        /// the categoryText
        /// </summary>
        public string CategoryText { get; set; }
        /// <summary>
        /// the Colour
        /// </summary>
        public string Color { get; set; }
        /// <summary>
        /// the Show
        /// </summary>
        public bool Show { get; set; }
        /// <summary>
        /// the NewsModuleID
        /// </summary>
        public int NewsModuleID { get; set; }
        /// <summary>
        /// the TabID
        /// </summary>
        public int TabID { get; set; }
        /// <summary>
        /// the article count
        /// </summary>
        public int Count { get; set; }
        /// <summary>
        /// the category name, indented w.r.t. the category hierarchy
        /// </summary>
        public string IndentedName
        {
            // Each level adds three non-breaking spaces before a single normal space. For example,
            // Level 2 gives six &nbsp; entities, a space and the name, while Level 0 still gives a
            // leading space.
            get
            {
                string spaces = string.Empty;
                for (int i = 0; i < Level; i++)
                {
                    spaces += @"&nbsp;&nbsp;&nbsp;";
                }
                // CategoryName is appended without encoding, so any markup in it stays in the
                // returned string.
                return spaces + " " + CategoryName;
            }
        }
        /// <summary>
        /// the searchable text, combining CategoryName and CategoryText as plain text
        /// </summary>
        public string SearchableText
        {
            get
            {
                // CategoryText is HTML-decoded before being reduced to searchable text. TrimEnd
                // drops the joining space when the text part comes out empty, so "News" plus an
                // empty text gives "News".
                return (CategoryName + " " + StringHelpers.GetSearchableText(System.Web.HttpUtility.HtmlDecode(CategoryText))).TrimEnd();
            }
            // Assignments are accepted but discarded. The value is always computed from
            // CategoryName and CategoryText.
            set { }
        }
        #endregion
        #region  Methods

        /// <summary>
        /// Copies only the ID, portal, name, URL, colour, text and image. Position, level, parent,
        /// visibility, module, tab and count are not carried over.
        /// </summary>
        public Article.Category GetArticleCategory()
        {
            return new Article.Category(this.CategoryID, this.PortalID, this.CategoryName, this.CategoryURL, this.Color, this.CategoryText, this.CategoryImage);
        }

        /// <summary>
        /// This method returns the URL of the Category.  Handles both friendly URLs and Default DNN URLs.
        /// </summary>
        /// <param name="PortalId">the ID of the portal being accessed.</param>
        /// <param name="TabId">the ID of the tab the news module exists on.</param>
        /// <param name="ModuleId">the ID of the ModuleModel.</param>
        /// <param name="DisplayAllAuthors">a value indicating whether all authors should be 
        /// listed, or if only those in the menu.</param>
        /// <param name="hideUnlocalizedItems">a value indicating whether unlocalized items should be hidden</param>
        /// <returns>the url of the category</returns>
        public string GetURL(int portalId, MenuController.MenuSettings menuSettings, Dictionary<string, string> diReplaceCharacters, bool useFriendlyUrls, string socialParams, string eventsQueryString)
        {
            // Delegates to the fuller overload, taking the module ID and both display flags from
            // the menu settings.
            return GetURL(portalId, menuSettings.ModuleID, menuSettings.DisplayAllAuthors, menuSettings.HideUnlocalizedItems, diReplaceCharacters, useFriendlyUrls, socialParams, eventsQueryString);
        }

        /// <summary>
        /// This method returns the URL of the Category.  Handles both friendly URLs and Default DNN URLs.
        /// </summary>
        /// <param name="PortalId">the ID of the portal being accessed.</param>
        /// <param name="ModuleId">the ID of the ModuleModel.</param>
        /// <param name="DisplayAllAuthors">a value indicating whether all authors should be 
        /// listed, or if only those in the menu.</param>
        /// <param name="hideUnlocalizedItems">a value indicating whether unlocalized items should be hidden</param>
        /// <returns>the url of the category</returns>
        public string GetURL(int portalId, int moduleId, bool displayAllAuthors, bool hideUnlocalizedItems, Dictionary<string, string> diReplaceCharacters, bool useFriendlyUrls, string socialParams, string eventsQueryString)
        {
            // if no specified url, generate url using category ID
            if (string.IsNullOrEmpty(CategoryURL))
            {
                // if this site uses friendly URLs, create Friendly URL
                if (useFriendlyUrls)
                {
                    // Builds one query string that the friendly URL provider rewrites. Author
                    // filtering is added only when not all authors are displayed. The category
                    // name is reduced by the replace table and then cleaned, so it can trail the
                    // ID as a readable path part.
                    return DotNetNuke.Services.Url.FriendlyUrl.FriendlyUrlProvider.Instance().FriendlyUrl(new DotNetNuke.Entities.Tabs.TabController().GetTab(TabID, portalId, false), "?tabid="
                        + TabID + Globals.QueryStrings.FromModuleIDFURL + NewsModuleID
                        + (displayAllAuthors ? "" : Globals.QueryStrings.UserModuleIDFURL + moduleId + Globals.QueryStrings.ModuleIDFURL)
                        + eventsQueryString 
                        + (hideUnlocalizedItems ? Globals.QueryStrings.HideUnlocalizedFURL : "") 
                        + (string.IsNullOrEmpty(socialParams) ? "" : "&" + socialParams)
                        + Globals.QueryStrings.CategoryIDFURL + CategoryID.ToString()
                        + "/" + StringHelpers.CleanNameForURLQuery(StringHelpers.ReplaceCharacters(CategoryName, diReplaceCharacters)));
                }
                // non friendly URLs
                else
                {
                    // NavigateURL takes each query part as a separate argument, so the ampersands
                    // are stripped from eventsQueryString here. The friendly branch above appends
                    // the same string unchanged.
                    return DotNetNuke.Common.Globals.NavigateURL(TabID, "", Globals.QueryStrings.FromModuleID + NewsModuleID.ToString()
                        , (displayAllAuthors ? "" : Globals.QueryStrings.UserModuleID + moduleId.ToString())
                        , (displayAllAuthors ? "" : Globals.QueryStrings.AuthorsInMenu)
                        , (string.IsNullOrEmpty(eventsQueryString) ? "" : eventsQueryString.Replace("&",""))
                        , (hideUnlocalizedItems ? Globals.QueryStrings.HideUnlocalized : "")
                        ,    socialParams
                        , Globals.QueryStrings.CategoryID + CategoryID
                        , "/" + StringHelpers.CleanNameForURLQuery(StringHelpers.ReplaceCharacters(CategoryName, diReplaceCharacters)));
                }
            }
            // if this is a url, just return it.
            else
            {
                int announcementTabID;
                // A CategoryURL that parses as an integer is treated as a tab ID and turned into a
                // page link. Any other text, such as a full address, is returned unchanged at the
                // end.
                if (Int32.TryParse(CategoryURL, out announcementTabID))
                {
                    // find the announcement tab's portal
                    if (PortalID != portalId)
                    {
                        if (useFriendlyUrls)
                        {
                            try
                            {
                                // When the category belongs to another portal, the link is built
                                // with that portal's first alias and settings so the address
                                // points at the other site. Any failure here, including a portal
                                // with no alias, is swallowed and execution falls through to
                                // return the raw CategoryURL text, which is then just the numeric
                                // tab ID.
                                IDictionaryEnumerator entryAnnouncementPortalAlias = new PortalAliasController().GetPortalAliasByPortalID(PortalID).GetEnumerator();
                                // The result of MoveNext is not checked. With no alias, reading
                                // Value throws, and the catch below turns that into the fallback
                                // return.
                                entryAnnouncementPortalAlias.MoveNext();
                                PortalAliasInfo announcementPortalAlias = (PortalAliasInfo)entryAnnouncementPortalAlias.Value;
                                PortalSettings announcementPortalSettings = new DotNetNuke.Entities.Portals.PortalSettings(announcementTabID, announcementPortalAlias);
                                if (announcementPortalSettings != null)
                                {
                                    // Passing the other portal's settings makes the provider build
                                    // the address for that site rather than the current one.
                                    return DotNetNuke.Services.Url.FriendlyUrl.FriendlyUrlProvider.Instance().FriendlyUrl(new DotNetNuke.Entities.Tabs.TabController().GetTab(announcementTabID, PortalID, false), "?tabid="
                                        + announcementTabID.ToString() + (string.IsNullOrEmpty(socialParams) ? "" : "&" + socialParams), "", announcementPortalSettings);
                                }
                            }
                            catch { }
                        }
                        else
                        {
                            // Without friendly URLs, the link to the other portal's tab carries
                            // only the tab ID and the social parameters, with no alias or portal
                            // settings.
                            return DotNetNuke.Common.Globals.NavigateURL(announcementTabID, "", socialParams);
                        }
                    }
                    else
                    {
                        // if this site uses friendly URLs, create Friendly URL
                        if (useFriendlyUrls)
                        {
                            // The tab is looked up under the category's PortalID, which in this
                            // branch equals the requested portal.
                            return DotNetNuke.Services.Url.FriendlyUrl.FriendlyUrlProvider.Instance().FriendlyUrl(new DotNetNuke.Entities.Tabs.TabController().GetTab(announcementTabID, PortalID, false), "?tabid="
                                + announcementTabID.ToString() + (string.IsNullOrEmpty(socialParams) ? "" : "&" + socialParams));
                        }
                        // non friendly URLs
                        else
                        {
                            return DotNetNuke.Common.Globals.NavigateURL(announcementTabID, "", socialParams);
                        }
                    }
                }
                return CategoryURL;
            }
        }
        #endregion
    }
    #endregion

    // A list item in the catalog list.
    [System.Xml.Serialization.XmlRoot(ElementName="Categories")]
    public sealed class CategoryListItem
    {
        private int _id;
        private string _name;

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public String Name
        {
            get { return _name; }
            set { _name = value; }
        }
    }

    #region Class: CategoryShort
    /// <summary>
    /// A reduced category view carrying only what is needed for an indented hierarchy list.
    /// </summary>
    public sealed class CategoryShort
    {
        private int _portalID;
        private int _categoryID;
        private string _categoryName;
        private int _parentCategoryID;
        private int _level;

        #region Properties

        public int PortalID { get { return _portalID; } set { _portalID = value; } }
        public int CategoryID { get { return _categoryID; } set { _categoryID = value; } }
        public string CategoryName { get { return _categoryName; } set { _categoryName = value; } }
        public int ParentCategoryID { get { return _parentCategoryID; } set { _parentCategoryID = value; } }
        public int Level { get { return _level; } set { _level = value; } }

        public string IndentedName
        {
            // Same indentation as Category.IndentedName: Level 1 gives three &nbsp; entities, a
            // space and then CategoryName.
            get
            {
                string spaces = string.Empty;
                for (int i = 0; i < Level; i++)
                {
                    spaces += @"&nbsp;&nbsp;&nbsp;";
                }
                return spaces + " " + CategoryName;
            }
        }

        #endregion
    }
    #endregion

    //  Describes a catalog category.
    //  <remarks>  A catalog can be made up of categories.  This class defines
    //  those categories</remarks>
    [Serializable()]
    public sealed class CatalogCategory
    {
        /// <summary>
        /// All values except ViewHtml can be set only here, so a catalog category's link data is
        /// fixed after construction.
        /// </summary>
        public CatalogCategory(int categoryID, int portalID, string categoryName, int level, string categoryURL, string categoryImage, string categoryText)
        {
            CategoryID = categoryID;
            PortalID = portalID;
            CategoryName = categoryName;
            Level = level;
            CategoryURL = categoryURL;
            CategoryImage = categoryImage;
            CategoryText = categoryText;
        }

        public int CategoryID { get; private set; }
        public int PortalID { get; private set; }
        public string CategoryName { get; private set; }
        public int Level { get; private set; }
        public string CategoryURL { get; private set; }
        public string CategoryImage { get; private set; }
        public string CategoryText { get; private set; }
        /// <summary>
        /// The only property that can be set after construction.
        /// </summary>
        public string ViewHtml { get; set; }

        /// <summary>
        /// This method returns the URL of the Category.  Handles both friendly URLs and Default DNN URLs.
        /// </summary>
        /// <param name="PortalId">the ID of the portal being accessed.</param>
        /// <param name="TabId">the ID of the tab the news module exists on.</param>
        /// <param name="ModuleId">the ID of the ModuleModel.</param>
        /// <returns>the url of the category</returns>
        public string GetURL(int PortalId, int TabId, int ModuleId, Dictionary<string, string> diReplaceCharacters, bool UseFriendlyUrls, string eventsQueryString)
        {
            // if no specified url, generate url using category ID
            if (string.IsNullOrEmpty(CategoryURL))
            {
                // if this site uses friendly URLs, create Friendly URL
                if (UseFriendlyUrls)
                {
                    return DotNetNuke.Services.Url.FriendlyUrl.FriendlyUrlProvider.Instance().FriendlyUrl(new DotNetNuke.Entities.Tabs.TabController().GetTab(TabId, PortalId, false), "?tabid="
                    + TabId + Globals.QueryStrings.FromModuleIDFURL + ModuleId
                    + eventsQueryString + Globals.QueryStrings.CategoryIDFURL + CategoryID
                    + "/" + StringHelpers.CleanNameForURLQuery(StringHelpers.ReplaceCharacters(CategoryName, diReplaceCharacters)));
                }
                //  non friendly URLs
                else
                {
                    // Each query part is a separate NavigateURL argument, so ampersands in
                    // eventsQueryString are removed. The friendly branch concatenates it as given.
                    return DotNetNuke.Common.Globals.NavigateURL(TabId, "", Globals.QueryStrings.FromModuleID + ModuleId.ToString()
                        , (string.IsNullOrEmpty(eventsQueryString) ? "" : eventsQueryString.Replace("&", ""))
                        , Globals.QueryStrings.CategoryID + CategoryID
                        , "/" + StringHelpers.CleanNameForURLQuery(StringHelpers.ReplaceCharacters(CategoryName, diReplaceCharacters)));
                }
            }
            // if this is a url, just return it.
            else
            {
                int announcementTabID;
                // A numeric CategoryURL is read as a tab ID. Non-numeric text is returned verbatim
                // at the end.
                if (Int32.TryParse(CategoryURL, out announcementTabID))
                {
                    // find the announcement tab's portal
                    if (PortalID != PortalId)
                    {
                        if (UseFriendlyUrls)
                        {
                            try
                            {
                                // Takes the first alias of the category's own portal so the
                                // friendly URL is resolved against that site. Any exception is
                                // swallowed, and the method then returns CategoryURL as is, which
                                // is the tab ID text.
                                IDictionaryEnumerator entryAnnouncementPortalAlias = new DotNetNuke.Entities.Portals.PortalAliasController().GetPortalAliasByPortalID(PortalID).GetEnumerator();
                                // The result of MoveNext is not checked. An empty alias list makes
                                // Value throw, and that ends in the fallback return.
                                entryAnnouncementPortalAlias.MoveNext();
                                DotNetNuke.Entities.Portals.PortalAliasInfo announcementPortalAlias = (DotNetNuke.Entities.Portals.PortalAliasInfo)entryAnnouncementPortalAlias.Value;
                                DotNetNuke.Entities.Portals.PortalSettings announcementPortalSettings = new DotNetNuke.Entities.Portals.PortalSettings(announcementTabID, announcementPortalAlias);
                                if (announcementPortalSettings != null)
                                {
                                    return DotNetNuke.Services.Url.FriendlyUrl.FriendlyUrlProvider.Instance().FriendlyUrl(new DotNetNuke.Entities.Tabs.TabController().GetTab(announcementTabID, PortalID, false), "?tabid="
                                                                        + announcementTabID.ToString(), "", announcementPortalSettings);
                                }
                            }
                            catch { }
                        }
                        else
                        {
                            // Without friendly URLs, only the tab ID is passed, with no alias or
                            // settings of the other portal.
                            return DotNetNuke.Common.Globals.NavigateURL(announcementTabID);
                        }
                    }
                    else
                    {
                        // if this site uses friendly URLs, create Friendly URL
                        if (UseFriendlyUrls)
                        {
                            return DotNetNuke.Services.Url.FriendlyUrl.FriendlyUrlProvider.Instance().FriendlyUrl(new DotNetNuke.Entities.Tabs.TabController().GetTab(announcementTabID, PortalID, false), "?tabid="
                                                                            + announcementTabID.ToString());
                        }
                        else
                        {
                            return DotNetNuke.Common.Globals.NavigateURL(announcementTabID);
                        }
                    }
                }
                return CategoryURL;
            }
        }
    }

    #region Class: CategoryImage
    /// <summary>
    /// This is the class for LanraVexNews category images.
    /// </summary>
    public sealed class CategoryImage
    {
        private int _width;
        private int _height;
        private string _resizing;

        #region Properties

        public int Width { get { return _width; } set { _width = value; } }
        public int Height { get { return _height; } set { _height = value; } }
        public string Resizing { get { return _resizing; } set { _resizing = value; } }
        #endregion
    }
    #endregion
}
