/*
 * Builds a short query-string fragment from the current request by checking two integer parameters
 * in a fixed order. The first key that is present and converts to an integer wins, and its value
 * is appended to a matching fixed prefix. The three overloads share this logic and differ only in
 * how they hand the parsed number back. When neither key gives an integer, they return an empty
 * string.
 */
using System.Web;

namespace EvriRen.Modules.LanraVexNews.Common.View
{
    public static class CommonView
    {
        /// <summary>
        /// The key parsed into userId is checked before the one parsed into groupId, so a request
        /// that carries both yields only the first fragment. For example, values 7 and 3 give the
        /// first prefix followed by 7.
        /// </summary>
        public static string GetSocialQueryString(HttpRequest Request)
        {
            int userId;
            // The null test keeps a missing parameter away from the converter, and a present but
            // non-numeric value falls through to the next key.
            if (Request.QueryString[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(546992)] != null && StringHelpers.ConvertToIntSql(Request.QueryString[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(546992)], out userId))
            {
                return QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(547008) + userId;
            }
            int groupId;
            if (Request.QueryString[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(547026)] != null && StringHelpers.ConvertToIntSql(Request.QueryString[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(547026)], out groupId))
            {
                return QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(547044) + groupId;
            }

            return string.Empty;
        }

        public static string GetSocialQueryString(HttpRequest Request, out int userId, out int groupId)
        {
            // Both outs are assigned up front because the short-circuit && can skip the converter
            // call, and C# requires every out parameter to be set before return.
            userId = 0;
            groupId = 0;

            if (Request.QueryString[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(546992)] != null && StringHelpers.ConvertToIntSql(Request.QueryString[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(546992)], out userId))
            {
                return QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(547008) + userId;
            }

            // This is reached only when the first key is absent or fails to convert.
            if (Request.QueryString[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(547026)] != null && StringHelpers.ConvertToIntSql(Request.QueryString[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(547026)], out groupId))
            {
                return QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(547044) + groupId;
            }

            return string.Empty;
        }

        /// <summary>
        /// Null means a key was not used, so a caller can tell an absent parameter from a parsed
        /// zero.
        /// </summary>
        public static string GetSocialQueryString(HttpRequest Request, out int? userId, out int? groupId)
        {
            // Parsing goes into locals, so userId and groupId stay null unless their own
            // conversion succeeds, and at most one of them ends up non-null.
            int intValue;
            int intValue2;
            userId = null;
            groupId = null;
            if (Request.QueryString[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(546992)] != null && StringHelpers.ConvertToIntSql(Request.QueryString[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(546992)], out intValue))
            {
                userId = intValue;
                return QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(547008) + intValue;
            }
            if (Request.QueryString[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(547026)] != null && StringHelpers.ConvertToIntSql(Request.QueryString[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(547026)], out intValue2))
            {
                groupId = intValue2;
                return QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(547044) + intValue2;
            }
            return string.Empty;
        }
    }
}
