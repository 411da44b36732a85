/*
 * Serves a gallery for one news item as a JSON string over HTTP. It reads item, module, tab,
 * tab-module and image-positioning values from the request and takes the portal and user objects
 * from HttpContext.Items. It then resolves the user's permissions and loads the article through
 * NewsDataController. When an article exists and the item id is non-zero, GravityHtmlOutput builds
 * the gallery output; every other exit, including an exception, sets an error object instead. The
 * finally block writes whatever _returnStr holds, so an early return still sends a response. The
 * file also holds a small published/approved flag holder.
 */
using Newtonsoft.Json;
using System;
using System.Text;
using System.Web;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Tabs;

namespace EvriRen.Modules.LanraVexNews
{
    public class GetGravityGaleryHtml : IHttpHandler, System.Web.SessionState.IRequiresSessionState
    {
        /// <summary>
        /// Per-request values filled by ProcessRequest; keeping them in instance fields relies on
        /// IsReusable returning false, so no two requests share one instance.
        /// </summary>
        int _itemId;
        int _moduleId;
        /// <summary>
        /// Int32.TryParse sets its out argument to zero on failure, so this initial 1 is replaced
        /// before any read.
        /// </summary>
        int _tabModuleId = 1;
        int _tabId;
        bool _imagePositioningDisabled;
        bool _ignorePreviewPassword;

        /// <summary>
        /// Response body; each exit path of ProcessRequest assigns it before the finally block
        /// writes it.
        /// </summary>
        string _returnStr = String.Empty;
        PortalSettings _portalSettings = null;
        UserInfo _userInfo = null;
        GravityGalleryController _controller = new GravityGalleryController();
        GravityGallerySettings _gallerySettings = new GravityGallerySettings();

        public void ProcessRequest(System.Web.HttpContext context)
        {
            try
            {
                // The HttpRequest indexer searches the query string, form, cookies and server
                // variables, so a value from any of them is accepted; a missing or non-numeric
                // value stops here with an error object.
                if (!Int32.TryParse(context.Request[CommonInput.ItemId], out _itemId))
                {
                    _returnStr = "{\"error\":\"ItemId parameter not found in request query string.\"}";
                    return;
                }
                if (!Int32.TryParse(context.Request[CommonInput.ModuleId], out _moduleId))
                {
                    _returnStr = "{\"error\":\"ModuleId parameter not found in request query string.\"}";
                    return;
                }
                if (!Int32.TryParse(context.Request[CommonInput.TabId], out _tabId))
                {
                    _returnStr = "{\"error\":\"TabId parameter not found in request query string.\"}";
                    return;
                }
                if (!Int32.TryParse(context.Request[CommonInput.TabModuleId], out _tabModuleId))
                {
                    _returnStr = "{\"error\":\"TabModuleId parameter not found in request query string.\"}";
                    return;
                }
                // bool.TryParse accepts only "true" or "false" in any letter case, so a value such
                // as "1" yields the error.
                if (!bool.TryParse(context.Request[CommonInput.ImagePositioningDisabled], out _imagePositioningDisabled))
                {
                    _returnStr = "{\"error\":\"ImagePositioningDisabled parameter not found in request query string.\"}";
                    return;
                }

                // The key is AdminGallery without its first character, and only the exact value
                // "1" skips the preview password.
                if (context.Request[CommonInput.AdminGallery.Substring(1)] != null && context.Request[CommonInput.AdminGallery.Substring(1)] == "1")
                {
                    _ignorePreviewPassword = true;
                }

                // A null entry ends with an error object; an entry of another type makes the cast
                // throw, and the catch turns that into an error object too.
                _portalSettings = (PortalSettings)context.Items[CommonInput.PortalSettings];
                if (_portalSettings == null)
                {
                    _returnStr = "{\"error\":\"PortalSettings not found for request.\"}";
                    return;
                }
                _userInfo = (UserInfo)context.Items[CommonInput.UserInfo];
                if (_userInfo == null)
                {
                    _returnStr = "{\"error\":\"UserInfo not found for request.\"}";
                    return;
                }

                String skinPath = "";

                SettingsController settingsController = new SettingsController();
                SettingsController.NewsPortalSettings portalSettings = settingsController.GetPortalSettings(_portalSettings.PortalId);
                // Module settings are looked up by _itemId, and the same id later selects
                // module-level permissions.
                SettingsController.NewsModuleSettings moduleSettings = settingsController.GetModuleSettings(portalSettings, _itemId);
                PermissionsController pc = new PermissionsController();
                PermissionsController.Permissions userPermissionSet = new PermissionsController.Permissions();
                // For a UserID of -1, permissions come from a cache, portal-wide when
                // PermissionsPMSource is set, otherwise for this item.
                if (_userInfo.UserID == -1)
                {
                    if (moduleSettings.PermissionsPMSource)
                    {
                        edsCacheManager.GetUnregisteredUserPortalPermissionsFromCache(_portalSettings.PortalId, pc, ref userPermissionSet, _userInfo, _portalSettings);
                    }
                    else
                    {
                        edsCacheManager.GetUnregisteredUserModulePermissionsFromCache(_portalSettings.PortalId, pc, ref userPermissionSet, _userInfo, _portalSettings, _itemId);
                    }
                }
                else
                {
                    // Passing a null module id requests portal-level permissions; otherwise
                    // _itemId scopes them.
                    userPermissionSet = pc.GetPermissions(_portalSettings.PortalId, moduleSettings.PermissionsPMSource ? (int?)null : _itemId, _userInfo, _portalSettings);
                }
                NewsDataController dataController = new NewsDataController(_portalSettings, _userInfo, portalSettings.DaylightSavingTime);

                var article = dataController.GetArticle(_portalSettings.PortalId, moduleSettings, userPermissionSet, _moduleId);

                if (article != null)
                {
                    // An item id of zero produces an error object even when an article was found.
                    if (_itemId != 0)
                    {
                        int starExtra = 0;
                        int starTotal = 0;
                        _gallerySettings.ModulePath = "/DesktopModules/LanraVexGallery";

                        String videoCode = String.Empty;
                        String imageSizeClass = String.Empty;
                        String imageVideo = String.Empty;
                        // The ref arguments return star counts and video code alongside the
                        // returned markup.
                        String sourceSetData = GravityHtmlOutput.CreateGravityGalleryHtml(String.Empty, moduleSettings, userPermissionSet,
                            _portalSettings, _tabId, _itemId, _userInfo, context.Request, article, skinPath,
                            moduleSettings.IsSocialInstance, true, _tabModuleId, ref starTotal, ref starExtra, ref videoCode, ref imageSizeClass,
                            ref imageVideo, moduleSettings.CropResizeMode, _imagePositioningDisabled, portalSettings.DisableSocialMediaBoxSharingButtons,
                            _ignorePreviewPassword);
                        // "gallery" carries videoCode and "imagevideo" carries the returned
                        // markup, both escaped by JsonConvert; the star counts are inserted as
                        // bare integers after a leading 1 in the result array.
                        _returnStr = "{" + CommonInput.Result + "\":[1,{"
                            + "\"gallery\":" + JsonConvert.SerializeObject(videoCode) + ","
                            + "\"startotal\":" + starTotal + ","
                            + "\"starextra\":" + starExtra + ","
                            + "\"imagevideo\":" + JsonConvert.SerializeObject(sourceSetData) + "}]}";
                    }
                    else
                    {
                        _returnStr = "{\"error\":\"ImagesHtml enpty\"}";
                    }
                }
                else
                {
                    _returnStr = "{\"error\":\"ContentInfo not found with that ItemId\"}";
                }
            }
            catch (Exception exception)
            {
                // Serializing the message escapes quotes and backslashes, so the error object
                // stays well-formed JSON.
                _returnStr = "{\"error\":" + JsonConvert.SerializeObject(exception.Message) + "}";
            }
            finally
            {
                // Success and error bodies alike go out as text/plain in UTF-8.
                context.Response.ContentType = "text/plain";
                context.Response.ContentEncoding = Encoding.UTF8;
                context.Response.Write(_returnStr);
            }
        }
        /// <summary>
        /// Returning false makes ASP.NET create a fresh handler per request, which the per-request
        /// instance fields depend on.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
    /// <summary>
    /// Holds two independent flags, both false until set.
    /// </summary>
    public sealed class ArticleStateInfo
    {
        bool _IsPublished;
        bool _IsApproved;

        public bool IsPublished
        {
            get { return _IsPublished; }
            set { _IsPublished = value; }
        }
        public bool IsApproved
        {
            get { return _IsApproved; }
            set { _IsApproved = value; }
        }
    }
}
