/*
 * Serves JSON requests for managing news categories and their per-language localizations.
 * Process_Request checks the base parameters, the portal, the loaded settings and the
 * AddEditCategories permission. It then stores the context in _Context and dispatches on the
 * methodName request value to one private handler, which reads a serialized DTO or id from the
 * request, calls CategoryDB and writes one serialized response object. Category images are kept in
 * a folder per category at NewsLinks/{categoryId} under the portal home directory: Create_Image
 * saves an upload and a thumbnail there, Remove_Image empties it, and DeleteCategory deletes it.
 * SaveCategory, DeleteCategory and CategoryMove clear the portal's news and rotator cache after
 * changing data; the locale handlers do not.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.SessionState;
using DotNetNuke.Services.Localization;
using EvriRen.Modules.LanraVexNews;
using EvriRen.Modules.LanraVexNews.Categories;
using EvriRen.Modules.LanraVexnews.Library;
using EvriRen.Modules.LanraVexnews.FrameworkHelpers;
using EvriRen.Modules.LanraVexNews.Administration.Services;

namespace EvriRen.Modules.LanraVexnews.Administration.Services
{
    /// <summary>
    /// IRequiresSessionState makes ASP.NET give this handler read and write access to session
    /// state; request handling enters through the overridden Process_Request.
    /// </summary>
    public class NewsCategoryController :
    HttpHandlerBase, IRequiresSessionState
    {
        #region Properties

        /// <summary>
        /// Assigned in Process_Request only after every check has passed, and every private handler
        /// reads the request and writes the response through it, so a handler called before that
        /// assignment would find it null.
        /// </summary>
        private HttpContext _Context;

        /// <summary>
        /// Upload extensions Create_Image accepts. An entry matches only in the form
        /// Path.GetExtension returns after ToLower, which is lowercase with the leading dot, e.g.
        /// ".png"; a file with any other extension is skipped without an error and Create_Image
        /// reports Created false.
        /// </summary>
        private static string[] arrFileExtensions = new string[]
        {
            "EXTENSION_PLACEHOLDER_1",
            "EXTENSION_PLACEHOLDER_2",
            "EXTENSION_PLACEHOLDER_3",
            "EXTENSION_PLACEHOLDER_4",
            "EXTENSION_PLACEHOLDER_5"
        };

        /// <summary>
        /// Loaded per request in Process_Request and used there only to build NewsModuleSettings.
        /// </summary>
        private SettingsController.NewsPortalSettings _NewsPortalSettings;
        private SettingsController.NewsPortalSettings NewsPortalSettings
        {
            get { return _NewsPortalSettings; }
            set { _NewsPortalSettings = value; }
        }

        /// <summary>
        /// Loaded per request in Process_Request; Create_Image reads ShrinkThumb and the thumbnail
        /// width and height from it.
        /// </summary>
        private SettingsController.NewsModuleSettings _NewsModuleSettings;
        private SettingsController.NewsModuleSettings NewsModuleSettings
        {
            get { return _NewsModuleSettings; }
            set { _NewsModuleSettings = value; }
        }

        /// <summary>
        /// Loaded per request in Process_Request; the only flag checked in this handler is
        /// AddEditCategories.
        /// </summary>
        private PermissionsController.Permissions _Permissions;
        private PermissionsController.Permissions Permissions
        {
            get { return _Permissions; }
            set { _Permissions = value; }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Empties the category's image folder of all files, the thumbnail included, but leaves the
        /// folder itself. Nothing happens for a null category, an empty CategoryImage or a missing
        /// folder.
        /// </summary>
        private void Remove_Image(Category category)
        {
            if (category != null)
            {
                if (!string.IsNullOrEmpty(category.CategoryImage)
                && Directory.Exists(portalSettings.HomeDirectoryMapPath + "NewsLinks/" + category.CategoryID)
                )
                {
                    DirectoryInfo di =
                        new DirectoryInfo(portalSettings.HomeDirectoryMapPath + "NewsLinks/" + category.CategoryID);
                    try
                    {
                        // The first file that fails to delete ends the loop, so later files stay;
                        // the exception is logged and not rethrown, so callers go on as if removal
                        // succeeded.
                        foreach (FileInfo file in di.GetFiles("*.*"))
                        {
                            file.Delete();
                        }
                    }
                    catch (Exception ex)
                    {
                        DataAccess.LogException(ex, "Delete_News_Images", 1, portalSettings);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the image.
        /// </summary>
        /// <param name="categoryID">The category ID.</param>
        /// <returns></returns>
        private CreateImageInfo Create_Image(int categoryID, HttpPostedFile file)
        {
            // Starts with Created false and FileName null, and is returned in that state when
            // there is no file, the extension is rejected or anything throws before the save
            // completes.
            CreateImageInfo cti = new CreateImageInfo();

            try
            {
                if (file != null)
                {
                    string fileName = file.FileName;

                    // Some browsers send a full file path
                    if (fileName.Contains(@"\"))
                    {
                        // Keeps only the part after the last backslash, e.g. "C:\photos\pic.JPG"
                        // becomes "pic.JPG".
                        fileName = fileName.Substring(fileName.LastIndexOf(@"\") + 1);
                    }

                    // Strips any slashes still present so the name cannot point into another
                    // folder, e.g. "a/b.png" becomes "ab.png".
                    fileName = fileName.Replace(@"\", "").Replace(@"/", "");
                    // Drops every non-ASCII character, e.g. "café.png" becomes "caf.png".
                    fileName = Regex.Replace(fileName, @"[^\x00-\x7F]", "");

                    // Remove Invalid Filename Characters
                    foreach (char strBadChar in System.IO.Path.GetInvalidFileNameChars())
                    {
                        // Removes each character the file system rejects in a name, so SaveAs
                        // below is given a bare file name.
                        fileName = fileName.Replace(strBadChar.ToString(), string.Empty);
                    }

                    // Check Extension
                    if (arrFileExtensions.Contains(
                        System.IO.Path.GetExtension(fileName).ToLower()
                        ))
                    {
                        // Add Directory if doesn't exist
                        if (!Directory.Exists(portalSettings.HomeDirectoryMapPath + "NewsLinks/" + categoryID))
                        {
                            // Created on the first upload for the category; the folder name is the
                            // category id, which is why a new category must have its id before an
                            // image can be saved.
                            Directory.CreateDirectory(portalSettings.HomeDirectoryMapPath
                                + "NewsLinks/" + categoryID);
                        }

                        // Save Image in Portal
                        file.SaveAs(portalSettings.HomeDirectoryMapPath
                            + "NewsLinks/" + categoryID + @"\" + fileName);
                        // Set only after SaveAs returned, so if the thumbnail step below throws,
                        // the catch logs it and the caller still gets Created true with this name
                        // for the saved original.
                        cti.FileName = fileName;
                        cti.Created = true;

                        // ShrinkThumb selects a proportional resize; otherwise the image is
                        // resized and cropped around its center. Both write a "_Thumb" variant
                        // into the same category folder using the module's thumbnail width and
                        // height, and the other numeric arguments go to NewsData as they stand.
                        if (NewsModuleSettings.ShrinkThumb)
                        {
                            NewsData.ProportionalyResizeImage(portalSettings.HomeDirectoryMapPath, portalSettings.HomeDirectory,
                            fileName, NewsModuleSettings.ThumbImageWidth,
                            NewsModuleSettings.ThumbImageHeight,
                            @"NewsLinks/" + categoryID, moduleId, 97, "_Thumb", false, 95);
                        }
                        else
                        {
                            NewsData.SmartResizeAndCrop(portalSettings.HomeDirectoryMapPath, portalSettings.HomeDirectory,
                            fileName, NewsModuleSettings.ThumbImageWidth,
                            NewsModuleSettings.ThumbImageHeight,
                            @"NewsLinks/" + categoryID, moduleId, 97, "_Thumb",
                            CropResizeMode.Center, false, 95);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in sanitizing, saving or resizing is logged here instead of reaching
                // the caller, which sees only what cti held when it happened.
                DataAccess.LogException(ex, "Create_Image", 1, portalSettings);
            }

            return cti;
        }

        /// <summary>
        /// Creates the image.
        /// </summary>
        /// <param name="categoryID">The category ID.</param>
        /// <returns></returns>
        private CreateImageInfo Create_Image(int categoryID)
        {
            // Get the Image
           return Create_Image(categoryID, _Context.Request.Files["fileToUpload"]);
        }

        /// <summary>
        /// Handles both add and update. After reading and checking the categoryDto form value, a
        /// CategoryID above zero selects an update of an existing category and anything else
        /// creates a new one. Validation failures write a MessageResponse carrying a code and
        /// return before any database change.
        /// </summary>
        private void SaveCategory()
        {
            if (string.IsNullOrEmpty(_Context.Request["categoryDto"]))
            {
                // A missing categoryDto value is a malformed request, so it gets an HTTP 400
                // instead of a JSON message.
                _Context.Response.StatusCode = 400;
                CompleteContext(_Context);
                return;
            }

            CategoryDto categoryDto = null;

            try
            {
                categoryDto =
                DataContractHelper.Deserialize<CategoryDto>(_Context.Request["categoryDto"]);
            }
            catch (Exception ex)
            {
                // A deserialization failure is logged and leaves categoryDto null, so it reaches
                // the client as the 502 message below, not as an HTTP error.
                DataAccess.LogException(ex, "categoryDto", 1, portalSettings);
            }

            if (categoryDto == null)
            {
                // The status stays the 200 set in Process_Request; the outcome is carried only by
                // the Message code in the body.
                _Context.Response.Write(DataContractHelper.Serialize(new MessageResponse { Message = "502" }));
                return;
            }

            if (categoryDto.CategoryName == null)
            {
                _Context.Response.Write(DataContractHelper.Serialize(new MessageResponse { Message = "503" }));
                return;
            }

            // Trims first, so a name made only of spaces becomes empty and is refused with 503 by
            // the next check.
            categoryDto.CategoryName = StringHelpers.CleanInvalidHexadecimalChars(categoryDto.CategoryName.Trim());

            if (string.IsNullOrEmpty(categoryDto.CategoryName))
            {
                _Context.Response.Write(DataContractHelper.Serialize(new MessageResponse { Message = "503" }));
                return;
            }
                        
            // Existing Category
            if (categoryDto.CategoryID != null
                && categoryDto.CategoryID > 0)
            {
                //------------------------------------------------------------------------------
                // Update Category
                //------------------------------------------------------------------------------

                // Check If it exists
                Category category = CategoryDB.GetCategory(portalId, categoryDto.CategoryID.Value);

                // The lookup uses the handler's portalId; when it finds nothing, 504 is written
                // and nothing is changed.
                if (category == null)
                {
                    _Context.Response.Write(DataContractHelper.Serialize(new MessageResponse { Message = "504" }));
                    return;
                }

                // If New Image is being uploaded, save it
                if (_Context.Request.Files["fileToUpload"] == null)
                {
                    // If the existing image has been deleted
                    if (string.IsNullOrEmpty(categoryDto.CategoryImage))
                    {
                        // With no upload, an empty CategoryImage in the DTO means the client
                        // cleared the image, so the files and the localized image overrides are
                        // removed.
                        Remove_Image(category);
                        CategoryDB.DeleteCategoryImages(category.CategoryID);
                    }
                    // Check to see if the existing image has changed
                    else if (category.CategoryImage != categoryDto.CategoryImage)
                    {
                        // A different file name cannot be taken without an upload, so the stored
                        // name is kept, e.g. stored "a.png" and sent "b.png" saves "a.png".
                        categoryDto.CategoryImage = category.CategoryImage;
                    }
                }
                else
                {
                    // Remove the old image
                    Remove_Image(category);
                    // The old files are removed first so the folder holds only the new upload and
                    // its thumbnail.
                    CreateImageInfo cti = Create_Image(category.CategoryID, _Context.Request.Files["fileToUpload"]);
                    if (cti.Created)
                    {
                        categoryDto.CategoryImage = cti.FileName;
                    }
                    else
                    {
                        // If the upload was rejected or failed, the category ends up with no
                        // image, because the old files were already deleted above.
                        categoryDto.CategoryImage = null;
                    }

                    // Delete the override localized images
                    CategoryDB.DeleteCategoryImages(category.CategoryID);
                }

                // CategoryUrl
                if (string.IsNullOrEmpty(category.CategoryURL))
                {
                    // The URL rules are keyed on the stored CategoryURL, not on the DTO. With no
                    // stored URL and a link type other than None, the new URL is written to every
                    // existing localization.
                    if (categoryDto.CategoryLinkType != CategoryLinkType.None)
                    {
                        string url = string.Empty;

                        if (categoryDto.CategoryLinkType == CategoryLinkType.PageOnSite)
                        {
                            // A page link is stored as the page id in text, e.g. 42 becomes "42".
                            url = categoryDto.CategoryLinkPageOnSite.ToString();
                        }
                        else
                        {
                            url = categoryDto.CategoryLinkCustomUrl;
                        }

                        foreach (var categoryLocalization in CategoryDB.GetCategoryLocalizations(categoryDto.CategoryID.Value))
                        {
                            CategoryDB.UpdateCategoryLocalizationCategoryUrl(categoryDto.CategoryID.Value,
                               categoryLocalization.LocaleCode, url);
                        }
                    }
                }
                else
                {
                    // Link type None clears the URL of every localization by writing null.
                    if (categoryDto.CategoryLinkType == CategoryLinkType.None)
                    {
                        foreach (var categoryLocalization in CategoryDB.GetCategoryLocalizations(categoryDto.CategoryID.Value))
                        {
                            CategoryDB.UpdateCategoryLocalizationCategoryUrl(categoryDto.CategoryID.Value,
                               categoryLocalization.LocaleCode, null);
                        }
                    }
                    else
                    {
                        // Determine if the CategoryUrl was originally an integer pointing to a Page on Site
                        int i;
                        // A stored URL that parses as an integer is read as a page link, e.g.
                        // "57"; any other text is read as a custom URL.
                        if (int.TryParse(category.CategoryURL, out i))
                        {
                            // Switching from a page link to another type copies
                            // CategoryLinkCustomUrl into each localization.
                            if (categoryDto.CategoryLinkType != CategoryLinkType.PageOnSite)
                            {
                                // Update all localizations to reflect the new linking type
                                foreach (var categoryLocalization in CategoryDB.GetCategoryLocalizations(categoryDto.CategoryID.Value))
                                {
                                    CategoryDB.UpdateCategoryLocalizationCategoryUrl(categoryDto.CategoryID.Value,
                                       categoryLocalization.LocaleCode, categoryDto.CategoryLinkCustomUrl);
                                }
                            }
                        }
                        else
                        {
                            // Url
                            if (categoryDto.CategoryLinkType != CategoryLinkType.Url)
                            {
                                // The stored URL is custom text and the new type is not Url, so
                                // the page id is written to each localization, but only when one
                                // was sent.
                                if (categoryDto.CategoryLinkPageOnSite != null)
                                {
                                    foreach (var categoryLocalization in CategoryDB.GetCategoryLocalizations(categoryDto.CategoryID.Value))
                                    {
                                        CategoryDB.UpdateCategoryLocalizationCategoryUrl(categoryDto.CategoryID.Value,
                                           categoryLocalization.LocaleCode, categoryDto.CategoryLinkPageOnSite.ToString());
                                    }
                                }
                            }
                        }
                    }
                }

                // Save the Information back to the Database
                CategoryDB.UpdateCategory(categoryDto.CategoryDtoToCategory(portalId));

                // Return Details
                CategoryDto newCategoryDto = new CategoryDto();
                // The response is rebuilt from a fresh read after UpdateCategory, so the client
                // gets the values as stored.
                newCategoryDto.CreateFrom(CategoryDB.GetCategory(portalId, categoryDto.CategoryID.Value));
                    _Context.Response.Write(DataContractHelper.Serialize(new CategoryResponse
                    {
                        Success = true,
                        CategoryDto = newCategoryDto
                    }));
            }
            else
            {
                //------------------------------------------------------------------------------
                // Create Category
                //------------------------------------------------------------------------------

                // Save the Information back to the Database              
                categoryDto.CategoryImage = null;
                // The image is cleared before the insert because the image folder is named after
                // the new id, which exists only once AddCategory returns.
                int newCategoryId = CategoryDB.AddCategory(categoryDto.CategoryDtoToCategory(portalId));

                // Save the Picture and update
                if (newCategoryId < 1)
                {
                    // An id below 1 is taken as a failed insert: 505 is written, and no image is
                    // saved and no cache is cleared.
                    _Context.Response.Write(DataContractHelper.Serialize(new MessageResponse { Message = "505" }));
                    return;
                }

                // This overload reads the "fileToUpload" file from _Context; with no upload it
                // returns Created false and the category keeps a null image.
                CreateImageInfo cti = Create_Image(newCategoryId);
                if (cti.Created)
                {
                    // The image name is written in a second database call because it could only be
                    // saved once the id existed.
                    CategoryDB.UpdateCategoryImage(newCategoryId, cti.FileName);
                }

                // Return Details
                CategoryDto newCategoryDto = new CategoryDto();
                newCategoryDto.CreateFrom(CategoryDB.GetCategory(portalId, newCategoryId));
                    _Context.Response.Write(DataContractHelper.Serialize(new CategoryResponse
                    {
                        Success = true,
                        CategoryDto = newCategoryDto
                    }));
            }

            // Reached only after a successful update or create; every early return above skips the
            // cache clear.
            edsCacheManager.ClearNewsAndRotatorCacheByPortal(portalId);
        }

        /// <summary>
        /// Deletes a category and all its child categories, but only when none of them holds an
        /// article. The list of categories is read before the delete, so their ids are still known
        /// afterwards for removing each image folder and localized image set.
        /// </summary>
        private void DeleteCategory(int categoryId)
        {
            MessageResponse messageResponse = new MessageResponse();

            // Any article in the category or in any descendant blocks the whole delete with 507.
            if (CategoryDB.ExistsArticleInCategoryAndAllChildCategories(portalId, categoryId))
            {
                messageResponse.Success = false;
                messageResponse.Message = "507";
            }
            else
            {
                List<Category> listCategories = CategoryDB.GetCategoryAndAllChildCategories(portalId, categoryId);
                // An empty list means the id matched no category in this portal, reported as 509.
                if (listCategories.Count > 0)
                {
                    // A count above zero from CategoryDB.DeleteCategory means rows were removed;
                    // zero gives the same 507 as the article check.
                    if (CategoryDB.DeleteCategory(portalId, categoryId) > 0)
                    {
                        foreach (var category in listCategories)
                        {
                            // Runs for each category in the list read before the delete, so child
                            // folders are removed as well as the parent's.
                            DirectoryHelper.Delete(portalSettings.HomeDirectoryMapPath
                                + @"NewsLinks/" + category.CategoryID, true);

                            // Delete the override localized images
                            CategoryDB.DeleteCategoryImages(category.CategoryID);
                        }

                        messageResponse.Success = true;
                        messageResponse.Message = "508";
                        edsCacheManager.ClearNewsAndRotatorCacheByPortal(portalId);
                    }
                    else
                    {
                        messageResponse.Success = false;
                        messageResponse.Message = "507";
                    }
                }
                else
                {
                    messageResponse.Success = false;
                    messageResponse.Message = "509";
                }
            }

            // Every branch fills messageResponse, and this single write sends it.
            _Context.Response.Write(DataContractHelper.Serialize(messageResponse));
        }

        /// <summary>
        /// Reads a categoryMoveDto, stamps it with the handler's portalId and passes it to
        /// CategoryDB.CategoryMove. Both outcomes clear the cache and return the full category list
        /// refreshed after the move, so the client can redraw the tree either way.
        /// </summary>
        private void CategoryMove()
        {
            if (string.IsNullOrEmpty(_Context.Request["categoryMoveDto"]))
            {
                _Context.Response.StatusCode = 400;
                CompleteContext(_Context);
                return;
            }

            CategoryMoveDto categoryMoveDto = null;

            try
            {
                categoryMoveDto =
                DataContractHelper.Deserialize<CategoryMoveDto>(_Context.Request["categoryMoveDto"]);
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "Data", 1, portalSettings);
            }

            // A category id below 1 is refused along with a DTO that failed to deserialize.
            if (categoryMoveDto == null || categoryMoveDto.CategoryId < 1)
            {
                _Context.Response.Write(DataContractHelper.Serialize(new MessageResponse { Message = "502" }));
                return;
            }

            // Overwrites any portal id sent by the client, so the move always runs against this
            // handler's portal.
            categoryMoveDto.PortalId = portalId;
            var result = CategoryDB.CategoryMove(categoryMoveDto);

            // The result is the number of categories changed, e.g. 3 produces "Number of
            // Categories updated: 3"; zero or less is reported with Success false.
            if (result > 0)
            {
                edsCacheManager.ClearNewsAndRotatorCacheByPortal(portalId);
                _Context.Response.Write(DataContractHelper.Serialize(
                    new CategoryMoveResponse(GetCategories().CategoryDtoList)
                    {
                        Success = true,
                        Message = "Number of Categories updated: " + result
                    }
                    ));
            }
            else
            {
                 // The cache is cleared here too, even though no category was reported as changed.
                 edsCacheManager.ClearNewsAndRotatorCacheByPortal(portalId);
                 var getCategoriesResponse = GetCategories();
                 getCategoriesResponse.Success = false;
                _Context.Response.Write(DataContractHelper.Serialize(
                    new CategoryMoveResponse(getCategoriesResponse.CategoryDtoList)
                    {
                        Success = false,
                        Message = "Number of Categories updated: " + result
                    }
                    ));
            }
        }

        /// <summary>
        /// Maps every category of the portal to a CategoryDto. Success is true and CategoryDtoList
        /// is assigned only when at least one category exists; for an empty portal neither is set
        /// here.
        /// </summary>
        private CategoryListResponse GetCategories()
        {
            List<Category> categoryList = CategoryDB.GetCategories(portalId);
            List<CategoryDto> categoryDtoList = new List<CategoryDto>();
            foreach (Category category in categoryList)
            {
                var categoryDto = new CategoryDto();
                categoryDto.CreateFrom(category);
                categoryDtoList.Add(categoryDto);
            }

            CategoryListResponse messageResponse = new CategoryListResponse();

            if (categoryDtoList.Count >= 1)
            {
                messageResponse.Success = true;
                messageResponse.CategoryDtoList = categoryDtoList;
            }

            return messageResponse;
        }

        /// <summary>
        /// Needs a categoryId that StringHelpers.TryParseIntPrimaryKeySql accepts; otherwise the
        /// reply is HTTP 400.
        /// </summary>
        private void GetCategoryLocales()
        {
            int categoryId;
            if (!StringHelpers.TryParseIntPrimaryKeySql(_Context.Request["categoryId"], out categoryId))
            {
                _Context.Response.StatusCode = 400;
                CompleteContext(_Context);
                return;
            }

            // Return List
            _Context.Response.Write(DataContractHelper.Serialize(
                new CategoryLocalesResponse
                {
                    Success = true,
                    CategoryLocaleDtoList = CategoryDB.GetCategoryLocales(categoryId)
                }));
        }

        /// <summary>
        /// Adds or updates one localization of a category. Checks run in this order: the DTO, the
        /// locale, the name, the category's existence, and the URL rule. Only after all of them
        /// pass is the text encoded and the row written.
        /// </summary>
        private void SaveCategoryLocale()
        {
            if (string.IsNullOrEmpty(_Context.Request["categoryLocaleDto"]))
            {
                _Context.Response.StatusCode = 400;
                CompleteContext(_Context);
                return;
            }

            CategoryLocaleDto categoryLocaleDto = null;

            try
            {
                categoryLocaleDto =
                DataContractHelper.Deserialize<CategoryLocaleDto>(_Context.Request["categoryLocaleDto"]);
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "categoryLocaleDto", 1, portalSettings);
            }

            if (categoryLocaleDto == null)
            {
                _Context.Response.Write(DataContractHelper.Serialize(new MessageResponse { Message = "702" }));
                return;
            }

            Locale locale = null;
            // A locale is accepted only if the portal has it and it is not the portal's default
            // language; when none matches, locale stays null and 703 is written.
            foreach (Locale portalLocale in new LocaleController().GetLocales(portalSettings.PortalId).Values)
            {
                if (categoryLocaleDto.LocaleCode == portalLocale.Code
                && portalSettings.DefaultLanguage != portalLocale.Code)
                {
                    locale = portalLocale;
                }
            }

            if (locale == null)
            {
                _Context.Response.Write(DataContractHelper.Serialize(new MessageResponse { Message = "703" }));
                return;
            }

            if (categoryLocaleDto.CategoryName == null)
            {
                _Context.Response.Write(DataContractHelper.Serialize(new MessageResponse { Message = "503" }));
                return;
            }

            categoryLocaleDto.CategoryName = StringHelpers.CleanInvalidHexadecimalChars(categoryLocaleDto.CategoryName.Trim());

            if (string.IsNullOrEmpty(categoryLocaleDto.CategoryName))
            {
                _Context.Response.Write(DataContractHelper.Serialize(new MessageResponse { Message = "503" }));
                return;
            }

            // Check If it exists
            Category category = CategoryDB.GetCategory(portalId, categoryLocaleDto.CategoryID);

            if (category == null)
            {
                _Context.Response.Write(DataContractHelper.Serialize(new MessageResponse { Message = "504" }));
                return;
            }

            // CategoryUrl
            // Use the same CategoryUrl for the locale
            string categoryUrl = null;
            // The locale's URL must have the same kind as the category's stored URL. An integer
            // stored URL needs PageOnSite with a page id, else 706; a text URL needs Url with a
            // non-empty custom URL, else 707. With no stored URL the localization gets null.
            if (!string.IsNullOrEmpty(category.CategoryURL))
            {
                int i;
                if (int.TryParse(category.CategoryURL, out i))
                {
                    // pageOnSite
                    if (categoryLocaleDto.CategoryLinkType == CategoryLinkType.PageOnSite
                        && categoryLocaleDto.CategoryLinkPageOnSite != null)
                    {
                        categoryUrl = categoryLocaleDto.CategoryLinkPageOnSite.ToString();
                    }
                    else
                    {
                        _Context.Response.Write(DataContractHelper.Serialize(new MessageResponse { Message = "706" }));
                        return;
                    }
                }
                else
                {
                    // Url
                    if (categoryLocaleDto.CategoryLinkType == CategoryLinkType.Url
                            && !string.IsNullOrEmpty(categoryLocaleDto.CategoryLinkCustomUrl))
                    {
                        categoryUrl = categoryLocaleDto.CategoryLinkCustomUrl.Trim();
                    }
                    else
                    {
                        _Context.Response.Write(DataContractHelper.Serialize(new MessageResponse { Message = "707" }));
                        return;
                    }
                }
            }

            // Encode html        
            if (categoryLocaleDto.CategoryText != null)
            {
                // Trimmed and HTML-encoded before it is stored, e.g. "<b>x</b>" becomes
                // "&lt;b&gt;x&lt;/b&gt;".
                categoryLocaleDto.CategoryText = HttpUtility.HtmlEncode(categoryLocaleDto.CategoryText.Trim());
            }

            // Passes the portal locale's Text along with its code; a true result returns the
            // refreshed locale list, a false one gives 708.
            if (CategoryDB.InsertUpdateCategoryLocalization(categoryLocaleDto.CategoryID, categoryLocaleDto.LocaleCode,
                locale.Text, categoryLocaleDto.CategoryName,
                categoryLocaleDto.CategoryText,
                categoryUrl))
            {
                // Return List
                _Context.Response.Write(DataContractHelper.Serialize(
                    new CategoryLocalesResponse
                    {
                        Success = true,
                        CategoryLocaleDtoList = CategoryDB.GetCategoryLocales(categoryLocaleDto.CategoryID)
                    }));                
            }
            else
            {
                _Context.Response.Write(DataContractHelper.Serialize(new MessageResponse { Message = "708" }));
            }
        }

        /// <summary>
        /// Applies the same DTO, locale and category checks as SaveCategoryLocale, without the name
        /// and URL rules. The result of the delete is not checked, so success means only that the
        /// checks passed, and the reply is the refreshed locale list.
        /// </summary>
        private void DeleteCategoryLocale()
        {
            if (string.IsNullOrEmpty(_Context.Request["categoryLocaleDto"]))
            {
                _Context.Response.StatusCode = 400;
                CompleteContext(_Context);
                return;
            }

            CategoryLocaleDto categoryLocaleDto = null;

            try
            {
                categoryLocaleDto =
                DataContractHelper.Deserialize<CategoryLocaleDto>(_Context.Request["categoryLocaleDto"]);
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "categoryLocaleDto", 1, portalSettings);
            }

            if (categoryLocaleDto == null)
            {
                _Context.Response.Write(DataContractHelper.Serialize(new MessageResponse { Message = "702" }));
                return;
            }

            Locale locale = null;
            // As in SaveCategoryLocale, the portal's default language cannot be chosen, so its
            // content is never deleted here.
            foreach (Locale portalLocale in new LocaleController().GetLocales(portalSettings.PortalId).Values)
            {
                if (categoryLocaleDto.LocaleCode == portalLocale.Code
                && portalSettings.DefaultLanguage != portalLocale.Code)
                {
                    locale = portalLocale;
                }
            }

            if (locale == null)
            {
                _Context.Response.Write(DataContractHelper.Serialize(new MessageResponse { Message = "703" }));
                return;
            }

            // Check If it exists
            Category category = CategoryDB.GetCategory(portalId, categoryLocaleDto.CategoryID);

            if (category == null)
            {
                _Context.Response.Write(DataContractHelper.Serialize(new MessageResponse { Message = "504" }));
                return;
            }

            CategoryDB.DeleteCategoryLocalization(categoryLocaleDto.CategoryID, categoryLocaleDto.LocaleCode);

            // Return List
            _Context.Response.Write(DataContractHelper.Serialize(
                new CategoryLocalesResponse
                {
                    Success = true,
                    CategoryLocaleDtoList = CategoryDB.GetCategoryLocales(categoryLocaleDto.CategoryID)
                }));
        }
        #endregion
  
        #region API Methods
        /// <summary>
        /// Runs the checks in order (base parameters, portal match, settings, permission) and stops
        /// at the first failure with 400 or 403. It then dispatches on methodName, and
        /// CompleteContext ends the response on every path.
        /// </summary>
        protected override void Process_Request(HttpContext context)
        {
            // Set before any check so that error replies carry the same content type and encoding
            // as normal ones.
            context.Response.ContentType = "application/json";
            context.Response.ContentEncoding = Encoding.UTF8;
            
            try
            {
                if (!validBaseParameters)
                {
                    context.Response.StatusCode = 400;
                    CompleteContext(context);
                    return;
                }

                // The portal id from the request must equal the current portal's id, so a request
                // cannot work on another portal's categories.
                if (portalId != portalSettings.PortalId)
                {
                    context.Response.StatusCode = 400;
                    CompleteContext(context);
                    return;
                }

                // Get The Settings for the Portal and Module
                SettingsController settingsController = new SettingsController();
                NewsPortalSettings = settingsController.GetPortalSettings(portalId);
                // Module settings are built from the portal settings, so this call must come after
                // GetPortalSettings.
                NewsModuleSettings = settingsController.GetModuleSettings(NewsPortalSettings, moduleId);

                if (NewsPortalSettings == null || NewsModuleSettings == null)
                {
                    context.Response.StatusCode = 403;
                    CompleteContext(context);
                    return;
                }

                // Check Permissions        
                PermissionsController permissionsController = new PermissionsController();
                Permissions = permissionsController.GetPermissions(portalSettings, userInfo,
                    NewsModuleSettings);

                // The only permission checked; it covers every method below, including the
                // read-only ones.
                if (!Permissions.AddEditCategories)
                {
                    context.Response.StatusCode = 403;
                    CompleteContext(context);
                    return;
                }

                // Access to context will no longer work, so we copy it
                _Context = context;

                // Set Base Settings
                context.Response.Expires = -1;
                // Handlers report most failures as JSON messages under this 200; only missing or
                // unparsable parameters switch it to 400.
                context.Response.StatusCode = 200;

                // Process Request
                String methodName = context.Request["methodName"];

                // A missing or unknown methodName matches no case, so the request completes with
                // 200 and an empty body.
                switch (methodName)
                {                                            
                    case "getCategories":
                        // The category list is wrapped with portalSettings in a
                        // CategoryManagerMeta before it is serialized.
                        _Context.Response.Write(DataContractHelper.Serialize(new CategoryManagerMeta(portalSettings, GetCategories())));

                        break;
                    // Both names run SaveCategory; the CategoryID in the DTO, not the method name,
                    // decides between add and update.
                    case "addCategory":
                    case "updateCategory":
                        SaveCategory();
                        break;
                    case "deleteCategory":
                        int categoryId;
                        if (!StringHelpers.TryParseIntPrimaryKeySql(context.Request["categoryId"], out categoryId))
                        {
                            _Context.Response.StatusCode = 400;
                            CompleteContext(_Context);
                            return;
                        }

                        DeleteCategory(categoryId);
                        break;
                    case "categoryMove":
                        CategoryMove();
                        break;
                    case "getCategoryLocales":
                        GetCategoryLocales();
                        break;
                    case "saveCategoryLocale":
                        SaveCategoryLocale();
                        break;
                    case "deleteCategoryLocale":
                        DeleteCategoryLocale();
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception from the checks or a handler ends here, is logged, and turns the
                // status into 204.
                context.Response.StatusCode = 204;
                DataAccess.LogException(ex, "Upload_Image", 1, portalSettings);
            }

            CompleteContext(context);
        }
        #endregion

        /// <summary>
        /// Result of Create_Image: Created is true only once the upload was written to disk, and
        /// FileName is the sanitized name it was saved under in the category's folder.
        /// </summary>
        public class CreateImageInfo
        {
            public bool Created { get; set; }
            public string FileName { get; set; }
        }
    }
}
