/*
 * Scans an HTML template for conditional tokens that start with the begin prefix, turns each one
 * into an ExpressionInfo and keeps the valid ones, and can then strip those markers from a
 * template. The constructor runs the scan once and stores the result, so ExpressionTokenList
 * reflects only the template passed in. The parameterless ClearExpressionTokens works on that
 * stored template using the collected list. The ref overload rescans whatever string it is given,
 * pairing each begin prefix with the nearest following end prefix, and does not use the list.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;

namespace EvriRen.Modules.LanraVexNews.Tokens
{
    public class TokenExpressions
    {

        private readonly string _beginExpressionPrefix;
        private readonly string _endExpressionPrefix;
        private readonly string _htmlTemplate;

        private List<ExpressionInfo> _expressionTokenList;

        public TokenExpressions(string htmlTemplate, string beginExpressionPrefix, string endExpressionPrefix)
        {
            this._beginExpressionPrefix = beginExpressionPrefix;
            this._endExpressionPrefix = endExpressionPrefix;
            this._htmlTemplate = htmlTemplate;

            this.ExpressionTokenList = this.Initialize(this._htmlTemplate);
        }

        public List<ExpressionInfo> ExpressionTokenList
        {
            get => this._expressionTokenList;
            private set => this._expressionTokenList = value;
        }

        /// <summary>
        /// Returns an empty list when the template has no begin prefix, or no end prefix after the
        /// first one; these searches are case-sensitive, unlike those in the ref overload of
        /// ClearExpressionTokens.
        /// </summary>
        private List<ExpressionInfo> Initialize(string htmlTemplate)
        {
            var beginIndexToken = htmlTemplate.IndexOf(this._beginExpressionPrefix);
            if (beginIndexToken < 0)
            {
                return new List<ExpressionInfo>();
            }

            var endIndexToken = htmlTemplate.IndexOf(this._endExpressionPrefix, beginIndexToken);
            if (endIndexToken < 0)
            {
                return new List<ExpressionInfo>();
            }

            // Caps the loop at 1000 passes, so tokens beyond that count are not collected.
            var watchDog = 0;
            this.ExpressionTokenList = new List<ExpressionInfo>();
            // The loop also stops once no end prefix follows the latest begin prefix, so tokens
            // after the last end prefix are never collected.
            while ((beginIndexToken >= 0) && (endIndexToken >= 0) && (watchDog < 1000))
            {
                watchDog++;

                // A token runs from its prefix to the first "]" after it, so a value containing
                // "]" is cut short.
                var endIndex = htmlTemplate.IndexOf("]", beginIndexToken + this._beginExpressionPrefix.Length);
                if (endIndex < 0)
                {
                    // advance to next templatetoken
                    beginIndexToken = htmlTemplate.IndexOf(this._beginExpressionPrefix, beginIndexToken + 1);
                    if (beginIndexToken > 0)
                    {
                        endIndexToken = htmlTemplate.IndexOf(this._endExpressionPrefix, beginIndexToken);
                    }
                }
                else
                {
                    var tokenString = htmlTemplate.Substring(beginIndexToken, endIndex - beginIndexToken + 1);
                    try
                    {
                        // Invalid tokens are skipped without notice, and the same token text
                        // appearing twice is added twice; an exception from the parser ends the
                        // whole scan but keeps what was already collected.
                        var expression = new ExpressionInfo(tokenString, this._beginExpressionPrefix,
                            this._endExpressionPrefix);
                        if (expression.IsValid)
                        {
                            this.ExpressionTokenList.Add(expression);
                        }
                    }
                    catch
                    {
                        break;
                    }

                    //advance cursor
                    beginIndexToken = htmlTemplate.IndexOf(this._beginExpressionPrefix, endIndex);
                    // The next search starts at the closing bracket, so a prefix inside the
                    // current token's text is not picked up.
                    if (beginIndexToken > 0)
                    {
                        endIndexToken = htmlTemplate.IndexOf(this._endExpressionPrefix, beginIndexToken);
                    }
                }
            }


            return this.ExpressionTokenList;
        }

        public string ClearExpressionTokens()
        {
            // With nothing collected, the stored template is returned unchanged.
            if (this.ExpressionTokenList.Count == 0)
            {
                return this._htmlTemplate;
            }

            var template = this._htmlTemplate;
            foreach (var expressionInfo in this.ExpressionTokenList)
            {
                // Each pair goes to StringHelpers with template passed by ref, so the changes
                // build up across iterations, and duplicate entries process the same pair again.
                StringHelpers.RemovePartTokensCaseInsensitive(expressionInfo.Token, expressionInfo.EndToken, ref template);
            }

            return template;
        }

        /// <summary>
        /// Works on the caller's string, not the stored template, and finds prefixes ignoring case.
        /// </summary>
        public void ClearExpressionTokens(ref string template)
        {
            var beginIndexToken = template.IndexOf(this._beginExpressionPrefix, StringComparison.OrdinalIgnoreCase);
            int watchDog = 0;
            while (beginIndexToken != -1 && watchDog < 1000)
            {
                watchDog++;
                var resumeIndex = beginIndexToken + this._beginExpressionPrefix.Length;

                // The "]" is searched for from the prefix's own start. The closing token is the
                // first end prefix after it whatever its name, so with nested blocks the outer
                // opener pairs with the first closer that follows.
                var endIndex = template.IndexOf("]", beginIndexToken, StringComparison.OrdinalIgnoreCase);
                if (endIndex > -1)
                {
                    var tokenString = template.Substring(beginIndexToken, endIndex + 1 - beginIndexToken);

                    var endBeginIndex =
                        template.IndexOf(this._endExpressionPrefix, beginIndexToken, StringComparison.OrdinalIgnoreCase);
                    if (endBeginIndex > -1)
                    {
                        var endEndIndex = template.IndexOf("]", endBeginIndex, StringComparison.OrdinalIgnoreCase);
                        if (endEndIndex > -1)
                        {
                            var endtokenString =
                                template.Substring(endBeginIndex, endEndIndex + 1 - endBeginIndex);
                            var lengthBefore = template.Length;
                            StringHelpers.RemovePartTokensCaseInsensitive(tokenString, endtokenString, ref template);
                            // A changed length means text was removed, so the search restarts at
                            // the same index, where new text now sits; an unchanged length moves
                            // past this prefix.
                            if (template.Length != lengthBefore)
                            {
                                resumeIndex = beginIndexToken;
                            }

                        }
                    }
                }

                // The search resumes where the removed token stood, or else just past the current
                // prefix, which bounds the loop together with the watchdog.
                beginIndexToken = template.IndexOf(this._beginExpressionPrefix, resumeIndex,
                    StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
