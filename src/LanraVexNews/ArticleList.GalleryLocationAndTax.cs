/*
 * Expands gallery markers in an article's rendered HTML into Gravity thumbnail URLs, and works out
 * the reader's country and region and the payment tax that follows from them. fillGravityGallery
 * rewrites the template string in place, keeping its scan position in the _StartIndex and
 * _EndIndex fields, and caches per-portal SharingInfo in SharingInfoDictionary. getLocationInfo
 * merges the store location from NewsSettings with the current user's profile. getPaymentTax calls
 * getLocationInfo for the location-based tax modes, and getUserProfile reads raw profile values
 * for the lookup that matches by value.
 */
namespace EvriRen.Modules.LanraVexNews
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text;
    using System.Web;
    using System.Web.UI;
    using DotNetNuke.Common.Lists;
    using DotNetNuke.Common.Utilities;
    using DotNetNuke.Entities.Portals;
    using DotNetNuke.Entities.Users;
    using EvriRen.Modules.LanraVexNews.Common.View;
    using EvriRen.Modules.LanraVexNews.Events;
    using EvriRen.Modules.LanraVexNews.Search;
    using EvriRen.Modules.LanraVexNews.Tokens;
    using EvriRen.Modules.LanraVexNews.Workflows;

    public sealed partial class ArticleList
    {
        /// <summary>
        /// r is the rendered template and is rewritten by reference. m picks the detail or
        /// thumbnail size defaults. Three marker forms are handled: "&lt;!--android{id}--&gt;",
        /// which wraps a gallery picture; "&lt;!--anig{id}--&gt;", which is followed by size
        /// settings that run up to the next "&lt;!--"; and "&lt;!--anig{id}##...--&gt;", which is
        /// replaced by the image URL.
        /// </summary>
        private void fillGravityGallery(Article a, ref string r, NewsViewMode m)
        {
            // Templates with no marker skip all work, so the gallery flag is not raised for them.
            if (r.Contains("<!--android"))
            {
                if (a.ArticleGalleryID != null)
                {
                    // The flag is raised as soon as the article has a gallery and a marker, even
                    // if no picture resolves later or an exception is caught below.
                    initGravityGallery = true;
                    try
                    {
                        // Each portal gets one SharingInfo, built on first use, which later
                        // articles from the same portal reuse.
                        if (!SharingInfoDictionary.ContainsKey(a.PortalID))
                        {
                            SharingInfoDictionary.Add(a.PortalID, new SharingInfo(a.PortalID, Request.ApplicationPath));
                        }

                        var portalInfo = SharingInfoDictionary[a.PortalID];

                        var startKey = "<!--android";
                        var endKey = "-->";

                        var ids = new List<int>();
                        var idsString = new StringBuilder();

                        // The first pass only collects ids. For a template holding
                        // "<!--android12-->", "<!--android7-->" and "<!--android12-->", ids
                        // becomes [12, 7] and idsString becomes "12,7,".
                        _StartIndex = r.IndexOf(startKey);
                        while (_StartIndex != -1)
                        {
                            _EndIndex = r.IndexOf(endKey, _StartIndex);
                            // An unterminated marker stops the scan, and the ids found before it
                            // are still processed.
                            if (_EndIndex == -1)
                            {
                                break;
                            }

                            int imageId;
                            // Text between the prefix and "-->" that is not an integer is ignored,
                            // including the empty text of "<!--android-->". A repeated id is added
                            // only once.
                            if (int.TryParse(r.Substring(_StartIndex + startKey.Length, _EndIndex - (_StartIndex + startKey.Length)),
                                    out imageId) && !ids.Contains(imageId))
                            {
                                ids.Add(imageId);
                                idsString.Append(imageId + ",");
                            }

                            // The scan resumes after the current marker's end, so the same marker
                            // is never read twice.
                            _StartIndex = r.IndexOf(startKey, _EndIndex);
                        }

                        // With no valid ids no query is made, and the "android" markers stay in r.
                        if (ids.Count > 0)
                        {
                            // Drops the trailing comma, so "12,7," becomes "12,7" before it goes
                            // to the query.
                            idsString.Remove(idsString.Length - 1, 1);
                            var dsGalPictures =
                                NewsGalleryContentController.GetArticleGaleriesForEditArticle(
                                    a.ArticleGalleryID.Value, idsString.ToString());
                            if (dsGalPictures.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow drGalPicture in dsGalPictures.Tables[0].Rows)
                                {
                                    // Ids that get a gallery row are removed here, so the ids left
                                    // over are the ones the final loop strips.
                                    ids.Remove(Convert.ToInt32(drGalPicture["NewsGalleryContentID"]));
                                    var pd = new PictureData();
                                    // Sizes default to the module's main-image or thumbnail
                                    // settings for this view mode. The Shrink flags can only
                                    // switch resizing to Proportional; otherwise resizeImages
                                    // keeps its PictureData default.
                                    if (m == NewsViewMode.Detail)
                                    {
                                        pd.width = NewsModuleSettings.MainImageWidth;
                                        pd.height = NewsModuleSettings.MainImageHeight;
                                        if (NewsModuleSettings.ShrinkMain)
                                        {
                                            pd.resizeImages = ResizeMethod.Proportional;
                                        }
                                    }
                                    else
                                    {
                                        pd.width = NewsModuleSettings.ThumbImageWidth;
                                        pd.height = NewsModuleSettings.ThumbImageHeight;
                                        if (NewsModuleSettings.ShrinkThumb)
                                        {
                                            pd.resizeImages = ResizeMethod.Proportional;
                                        }
                                    }

                                    // Unwraps the picture by removing its marker and the first
                                    // "-->" after it. The later text is removed first so
                                    // _StartIndex still points at the marker when that is cut.
                                    startKey = "<!--android" + drGalPicture["NewsGalleryContentID"] + "-->";
                                    endKey = "-->";
                                    _StartIndex = r.IndexOf(startKey);
                                    if (_StartIndex != -1)
                                    {
                                        _EndIndex = r.IndexOf(endKey, _StartIndex + startKey.Length);
                                        if (_EndIndex != -1)
                                        {
                                            r = r.Remove(_EndIndex, endKey.Length);
                                            r = r.Remove(_StartIndex, startKey.Length);
                                        }
                                    }

                                    // The settings block is the text after "<!--anig{id}-->" up to
                                    // the next "<!--".
                                    startKey = "<!--anig" + drGalPicture["NewsGalleryContentID"] + "-->";
                                    endKey = "<!--";
                                    _StartIndex = r.IndexOf(startKey);
                                    if (_StartIndex != -1)
                                    {
                                        _EndIndex = r.IndexOf(endKey, _StartIndex);
                                        if (_EndIndex != -1)
                                        {
                                            var picSettings = r.Substring(_StartIndex + startKey.Length,
                                                _EndIndex - (_StartIndex + startKey.Length));
                                            _StartIndex = picSettings.IndexOf("width:");
                                            int iWidth;
                                            // The text before "width:" must parse as an integer
                                            // and becomes the width. For picSettings
                                            // "300width:height:200;style:crop" this gives width
                                            // 300, height 200 and Crop. If that parse fails, no
                                            // thumbnail is made for this picture and its
                                            // placeholder stays.
                                            if (_StartIndex != -1 &&
                                                int.TryParse(picSettings.Substring(0, _StartIndex), out iWidth))
                                            {
                                                // "height:" is searched only after the "width:"
                                                // label.
                                                _StartIndex = picSettings.IndexOf("height:", _StartIndex);
                                                if (_StartIndex != -1)
                                                {
                                                    _StartIndex += "height:".Length;
                                                    _EndIndex = picSettings.IndexOf(";", _StartIndex);
                                                    int iHeight;
                                                    // Without a ";" the whole rest of the block is
                                                    // parsed as the height, and no style is read.
                                                    if (_EndIndex != -1)
                                                    {
                                                        if (int.TryParse(picSettings.Substring(_StartIndex, _EndIndex - _StartIndex),
                                                                out iHeight))
                                                        {
                                                            // Width and height overwrite the defaults only as a
                                                            // pair: if the height does not parse, both defaults
                                                            // stay.
                                                            pd.width = iWidth;
                                                            pd.height = iHeight;

                                                            _StartIndex =
                                                                picSettings.IndexOf("style:", _EndIndex);
                                                            if (_StartIndex != -1)
                                                            {
                                                                _StartIndex += "style:".Length;
                                                                var cropString =
                                                                    picSettings.Substring(_StartIndex);
                                                                // Any style value other than these two leaves the
                                                                // resize method that was set from the mode defaults.
                                                                if (cropString == "proportional")
                                                                {
                                                                    pd.resizeImages = ResizeMethod.Proportional;
                                                                }
                                                                else if (cropString == "crop")
                                                                {
                                                                    pd.resizeImages = ResizeMethod.Crop;
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else if (
                                                        int.TryParse(
                                                            picSettings.Substring(
                                                                _StartIndex),
                                                            out iHeight))
                                                    {
                                                        pd.width = iWidth;
                                                        pd.height = iHeight;
                                                    }

                                                    // The thumbnail is requested even when the height
                                                    // failed to parse, in which case the mode defaults
                                                    // are used.
                                                    var gal = GravityGalleryController.GetGravityThumbnail(
                                                        Convert.ToInt32(drGalPicture["FileId"]),
                                                        false,
                                                        drGalPicture["Title"].ToString(),
                                                        string.Empty,
                                                        drGalPicture["Description"].ToString(), pd.resizeImages, pd.width,
                                                        pd.height,
                                                        portalInfo.HomeDirectory, portalInfo.portalInfo.HomeDirectoryMapPath, true,
                                                        NewsModuleSettings.CropResizeMode, NewsModuleSettings.ArticleImageJpegQuality,
                                                        false, 95);
                                                    if (GenerateImageAbsoluteUrl)
                                                    {
                                                        // A relative result is resolved against the
                                                        // request's scheme, host and application path. An
                                                        // absolute result comes back unchanged, because
                                                        // combining a base Uri with an absolute Uri returns
                                                        // the absolute one.
                                                        var imgUri = new Uri(gal, UriKind.RelativeOrAbsolute);
                                                        gal = new Uri(
                                                            new Uri(HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority) +
                                                                    HttpContext.Current.Request.ApplicationPath), imgUri).AbsoluteUri;
                                                    }

                                                    // The "##" placeholder is a separate marker from the
                                                    // settings one. Only its first occurrence is
                                                    // replaced, from its start through its closing
                                                    // "-->", by the URL.
                                                    startKey = "<!--anig" + drGalPicture["NewsGalleryContentID"] + "##";
                                                    endKey = "-->";
                                                    _StartIndex = r.IndexOf(startKey);
                                                    if (_StartIndex != -1)
                                                    {
                                                        _EndIndex = r.IndexOf(endKey, _StartIndex);
                                                        r = r.Remove(_StartIndex, _EndIndex + endKey.Length - _StartIndex);
                                                        r = r.Insert(_StartIndex, gal);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // When there is no settings marker, the thumbnail is built
                                        // with the view-mode defaults only.
                                        var thumbnail = GravityGalleryController.GetGravityThumbnail(
                                            Convert.ToInt32(drGalPicture["FileId"]),
                                            false,
                                            drGalPicture["Title"].ToString(),
                                            string.Empty,
                                            drGalPicture["Description"].ToString(), pd.resizeImages, pd.width,
                                            pd.height,
                                            portalInfo.HomeDirectory, portalInfo.portalInfo.HomeDirectoryMapPath, true,
                                            NewsModuleSettings.CropResizeMode, NewsModuleSettings.ArticleImageJpegQuality,
                                            false, 95);
                                        if (GenerateImageAbsoluteUrl)
                                        {
                                            var thumbnailUri = new Uri(thumbnail, UriKind.RelativeOrAbsolute);
                                            thumbnail = new Uri(
                                                new Uri(HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority) +
                                                        HttpContext.Current.Request.ApplicationPath), thumbnailUri).AbsoluteUri;
                                        }

                                        r = r.Replace("<!--anig" + drGalPicture["NewsGalleryContentID"] + "-->", thumbnail);
                                    }
                                }
                            }

                            // Ids with no gallery row lose only their opening marker, since the
                            // "-->" search starts at the marker and finds its own end. Only the
                            // first occurrence is removed, and the content after it stays.
                            foreach (var id in ids)
                            {
                                startKey = "<!--android" + id + "-->";
                                endKey = "-->";
                                _StartIndex = r.IndexOf(startKey);
                                if (_StartIndex != -1)
                                {
                                    _EndIndex = r.IndexOf(endKey, _StartIndex);
                                    if (_EndIndex != -1)
                                    {
                                        r = r.Remove(_StartIndex, _EndIndex + endKey.Length - _StartIndex);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        // Any failure in the gallery pass is logged and swallowed, so r keeps
                        // whatever edits were made before the exception.
                        DataAccess.LogException(exc, "Could not process gallery in article view/list", CurrentUserId,
                            CurrentPortalSettings);
                    }
                }
                else
                {
                    // An article without a gallery has every "<!--android...-->" comment removed,
                    // text inside included.
                    var startKey = "<!--android";
                    var endKey = "-->";
                    _StartIndex = r.IndexOf(startKey);
                    while (_StartIndex != -1)
                    {
                        _EndIndex = r.IndexOf(endKey, _StartIndex);
                        if (_EndIndex == -1)
                        {
                            break;
                        }

                        r = r.Remove(_StartIndex, _EndIndex + endKey.Length - _StartIndex);
                        // The search restarts at the same index because the removal moved the
                        // following text into that position.
                        _StartIndex = r.IndexOf(startKey, _StartIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Fills the store location first so both branches can fall back on it. With
        /// useUserProfile, the profile's Country and Region values are treated as list-entry ids.
        /// Without it, they are matched against list-entry values. Only the fallback paths here set
        /// Exists or UserHasDefinedCountry to false.
        /// </summary>
        private UserLocationInfo getLocationInfo(bool useUserProfile)
        {
            var r = new UserLocationInfo();

            if (!string.IsNullOrEmpty(NewsSettings.StoreCountry))
            {
                // StoreCountry is matched against the Value of entries in the "Country" list; a
                // value with no match leaves every store field empty.
                var fromStore = new ListController().GetListEntryInfoItems("Country")
                    .Where(e => e.Value == NewsSettings.StoreCountry).FirstOrDefault();
                if (fromStore != null)
                {
                    r.PortalStoreCountryKey = fromStore.Value;
                    r.PortalStoreCountryName = fromStore.Text;
                    if (!string.IsNullOrEmpty(NewsSettings.StoreRegion))
                    {
                        // Regions are listed under the parent key "Country:" plus the country
                        // value, so the store region must belong to the store country.
                        var fromStoreRegion = new ListController().GetListEntryInfoItems("Region",
                            "Country:" + r.PortalStoreCountryKey).FirstOrDefault(e => e.Value == NewsSettings.StoreRegion);
                        if (fromStoreRegion != null)
                        {
                            r.PortalStoreRegionKey = fromStoreRegion.Value;
                            r.PortalStoreRegionName = fromStoreRegion.Text;
                        }
                    }
                }
            }

            if (useUserProfile)
            {
                // A non-numeric profile value, or an id with no list entry, leaves CountryKey
                // empty, and the store fallback below is then used.
                var prop = CurrentUser.Profile.GetProperty("Country");
                if (prop != null && !string.IsNullOrEmpty(prop.PropertyValue) &&
                    int.TryParse(prop.PropertyValue, out var entryId))
                {
                    var le = new ListController().GetListEntryInfo(entryId);
                    if (le != null)
                    {
                        r.CountryKey = le.Value;
                        r.CountryName = le.Text;
                    }
                }

                // The region is read only once a country has resolved, and a failed region lookup
                // leaves the region empty without falling back.
                if (!string.IsNullOrEmpty(r.CountryKey))
                {
                    prop = CurrentUser.Profile.GetProperty("Region");
                    if (prop != null && !string.IsNullOrEmpty(prop.PropertyValue) &&
                        int.TryParse(prop.PropertyValue, out entryId))
                    {
                        var le = new ListController().GetListEntryInfo(entryId);
                        if (le != null)
                        {
                            r.RegionKey = le.Value;
                            r.RegionName = le.Text;
                        }
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(r.PortalStoreCountryKey))
                    {
                        // The store region is copied along with the country, even when it is
                        // empty.
                        r.CountryKey = r.PortalStoreCountryKey;
                        r.CountryName = r.PortalStoreCountryName;
                        r.RegionKey = r.PortalStoreRegionKey;
                        r.RegionName = r.PortalStoreRegionName;
                        r.UserHasDefinedCountry = false;
                    }
                    else
                    {
                        // With neither a user country nor a store country, the result is marked as
                        // missing.
                        r.Exists = false;
                        r.UserHasDefinedCountry = false;
                    }
                }
            }
            else
            {
                // getUserProfile falls back to the property's default value, so a blank profile
                // can still resolve to a country here.
                var userHomeCountry = getUserProfile("Country");
                var userHomeRegion = getUserProfile("Region");
                if (!string.IsNullOrEmpty(userHomeCountry))
                {
                    var lei = new ListController().GetListEntryInfoItems("Country")
                        .Where(e => e.Value == userHomeCountry).FirstOrDefault();
                    if (lei != null)
                    {
                        r.CountryKey = lei.Value;
                        r.CountryName = lei.Text;
                    }
                }

                if (!string.IsNullOrEmpty(r.CountryKey))
                {
                    if (!string.IsNullOrEmpty(userHomeRegion))
                    {
                        // As with the store region, the user's region must be listed under the
                        // resolved country to be accepted.
                        var lei = new ListController().GetListEntryInfoItems("Region",
                            "Country:" + r.CountryKey).Where(e => e.Value == userHomeRegion).FirstOrDefault();
                        if (lei != null)
                        {
                            r.RegionKey = lei.Value;
                            r.RegionName = lei.Text;
                        }
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(r.PortalStoreCountryKey))
                    {
                        r.CountryKey = r.PortalStoreCountryKey;
                        r.CountryName = r.PortalStoreCountryName;
                        r.RegionKey = r.PortalStoreRegionKey;
                        r.RegionName = r.PortalStoreRegionName;
                        r.UserHasDefinedCountry = false;
                    }
                    else
                    {
                        r.Exists = false;
                        r.UserHasDefinedCountry = false;
                    }
                }
            }

            return r;
        }

        /// <summary>
        /// isEvent is passed to getLocationInfo as useUserProfile, so event payments resolve the
        /// profile by list-entry id. When browserUserMode is false, the two location-based modes
        /// return with no tax and without touching IsValid or Message.
        /// </summary>
        private TaxInfo getPaymentTax(bool isEvent, bool browserUserMode)
        {
            var r = new TaxInfo();
            switch (NewsSettings.PaymentTaxType)
            {
                case PaymentTaxType.NoTax:
                    break;
                case PaymentTaxType.StandardTax:
                    r.TaxExists = true;
                    // Standard tax applies the single configured rate wherever the user is.
                    r.TaxValue = NewsSettings.TaxValue;
                    break;
                case PaymentTaxType.HomeStateOnly:
                    if (browserUserMode)
                    {
                        var ll = getLocationInfo(isEvent);
                        if (ll.Exists)
                        {
                            // Tax is added only when both the country and the region equal the
                            // configured home values. Any other location stays valid with no tax.
                            if (ll.CountryKey == NewsSettings.HomeCountry && ll.RegionKey == NewsSettings.HomeState)
                            {
                                r.TaxExists = true;
                                r.TaxValue = NewsSettings.TaxValue;
                            }
                        }
                        else
                        {
                            r.IsValid = false;
                            r.Message = "Could not find user setting for home state";
                            return r;
                        }
                    }

                    break;
                case PaymentTaxType.TaxTables:
                    if (browserUserMode)
                    {
                        var ll = getLocationInfo(isEvent);
                        if (ll.Exists)
                        {
                            // The tax table is looked up by portal, country and region for the
                            // resolved location.
                            var tax =
                                EventsDataDB.GetPortalEventTax(CurrentPortalId, ll.CountryKey, ll.RegionKey);
                            if (tax.Exists)
                            {
                                r.TaxExists = true;
                                r.TaxValue = tax.Value;
                            }
                            else
                            {
                                // A location the user defined gets a second lookup using the store
                                // location. When UserHasDefinedCountry is false, the location
                                // already came from the store fallback, so retrying would only
                                // repeat the failed lookup.
                                if (ll.UserHasDefinedCountry)
                                {
                                    tax = EventsDataDB.GetPortalEventTax(CurrentPortalId, ll.PortalStoreCountryKey,
                                        ll.PortalStoreRegionKey);
                                    if (tax.Exists)
                                    {
                                        r.TaxExists = true;
                                        r.TaxValue = tax.Value;
                                    }
                                    else
                                    {
                                        r.IsValid = false;
                                        r.Message = "Tax is not set in tax tables for current state.";
                                    }
                                }
                                else
                                {
                                    r.IsValid = false;
                                    r.Message =
                                        "Tax is not set in tax tables for current state and state from portal settings.";
                                }
                            }
                        }
                        else
                        {
                            r.IsValid = false;
                            r.Message = "Could not find user setting for home state";
                            return r;
                        }
                    }

                    break;
                default:
                    // A tax type not covered above marks the result invalid instead of silently
                    // charging no tax.
                    r.IsValid = false;
                    r.Message = "Unknown tax type in portal settings";
                    break;
            }

            return r;
        }

        /// <summary>
        /// Returns an empty string when the profile has no such property, and the property's
        /// default when the value is null. An empty value is returned as it is, not replaced by the
        /// default.
        /// </summary>
        private string getUserProfile(string key)
        {
            var property = CurrentUser.Profile.GetProperty(key);
            if (property == null)
            {
                return string.Empty;
            }

            if (property.PropertyValue == null)
            {
                return property.DefaultValue;
            }

            return property.PropertyValue;
        }
    }
}
