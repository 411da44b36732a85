/*
 * Exposes flags and a profile id to the control's markup, and holds helpers that build URLs and
 * small HTML fragments. GetParameter rebuilds the current query string without the page-routing
 * keys and one chosen key, can append that key with a new value, and passes the pairs to
 * Globals.NavigateURL.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Linq;

using DotNetNuke.Entities.Portals;
using DotNetNuke.Common;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Modules;

namespace EvriRen.Modules.LanraVexNews
{
    public sealed partial class ArticleList
    {
        /// <summary>
        /// The setters are private, so code outside the class can only read these values.
        /// </summary>
        public bool includeAddThis
        {
            get { return _IncludeAddThis; }
            private set { _IncludeAddThis = value; }
        }

        public bool initContactForm
        {
            get { return _InitContactForm; }
            private set { _InitContactForm = value; }
        }

        public bool initAuthorFullInfo
        {
            get { return _InitAuthorFullInfo; }
            private set { _InitAuthorFullInfo = value; }
        }

        public bool initGravityGallery
        {
            get { return _InitGravityGallery; }
            private set { _InitGravityGallery = value; }
        }

        public bool initHtmlComments
        {
            get { return _InitHtmlComments; }
            private set { _InitHtmlComments = value; }
        }

        public string addThisProfileId
        {
            get { return _AddThisProfileId; }
            private set { _AddThisProfileId = value; }
        }

        #region Additional functions

        private string ThemeRelativePath(string path)
        {
            // The token is swapped out before ToAbsolute and put back afterwards, so the returned
            // path still contains the literal [THEME] text.
            if (path.Contains("[THEME]"))
            {
                return VirtualPathUtility.ToAbsolute(path.Replace("[THEME]", "[ARTICLE-ROOT]")).Replace("[ARTICLE-ROOT]", "[THEME]");
            }
            else
            {
                return VirtualPathUtility.ToAbsolute(path);
            }
        }

        private string GetParameter(string parameterValue, string parameterKey, bool includeParameter)
        {
            var newParameters = string.Empty;

            var keys = Request.QueryString.Keys;
            foreach (string key in keys)
            {
                // Keys are compared in lower case, so "TabId" is skipped just like "tabid".
                if ((key != null) && (key.ToLowerInvariant() != "tabid") && (key.ToLowerInvariant() != "_escaped_fragment_") && (key.ToLowerInvariant() != "mid") && (key.ToLowerInvariant() != "ctl") && !StringHelpers.IsXSSAttack(key))
                {
                    // The key is lowercased before this comparison, so a parameterKey containing
                    // capitals never matches.
                    if (parameterKey == key.ToLowerInvariant()) continue;
                    var value = Request.QueryString[key];
                    // Pairs whose value is flagged are dropped, and each kept pair ends with '&'.
                    if (!StringHelpers.IsXSSAttack(value))
                        newParameters += HttpContext.Current.Server.UrlEncode(key) + '=' + HttpContext.Current.Server.UrlEncode(value) + '&';
                }
            }

            if (includeParameter)
                if (!newParameters.ToLowerInvariant().Contains(parameterKey))
                {
                    newParameters = newParameters + parameterKey + '=' + parameterValue + '&';
                }

            // Splitting on '&' removes the trailing empty entry and leaves one "key=value" string
            // per pair.
            return Globals.NavigateURL("", newParameters.Split("&".ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
        }

        private string WrapTag(string tag, string text)
        {
            // WrapTag("b", "x") gives "<b>x</b>".
            return "<" + tag + ">" + text + "</" + tag + ">";
        }

        private string GetContactLink(string s)
        {
            return "<a href='mailto:" + s + "'>" + s + "</a>";
        }
        #endregion
    }
}
