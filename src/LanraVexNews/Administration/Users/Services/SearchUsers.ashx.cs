/*
 * Answers a user search with a JSON array of three-string arrays, one per user of the current
 * portal that SearchDB.SearchUsers returns. The "search" request value is split into words by
 * StringHelpers.GetSearchConditionPhrase, and the words are joined into one query string. Each
 * user entry holds a label text, the bare id, and the name with the id in brackets, each escaped
 * by JsonHelper.Serialize. Invalid base parameters, an empty word list, no matches and any
 * exception all reply with "[]".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using EvriRen.Modules.LanraVexnews.Library;
using EvriRen.Modules.LanraVexnews.Administration.Users;

namespace EvriRen.Modules.LanraVexNews.Administration.Users.Services
{
    public class SearchUsers : HttpHandlerBase
    {
        protected override void Process_Request(HttpContext context)
        {
            context.Response.ContentType = "application/json";
            context.Response.ContentEncoding = Encoding.UTF8;

            if (!validBaseParameters)
            {
                context.Response.Write(@"[]");
                return;
            }

            StringBuilder sb = new StringBuilder();

            try
            {
                List<string> words = EvriRen.Modules.LanraVexNews.StringHelpers.GetSearchConditionPhrase(context.Request["search"]);
                if (words.Count == 0)
                {
                    context.Response.Write(@"[]");
                    return;
                }

                string searchQuery = string.Empty;
                foreach (string word in words)
                {
                    // Each word gets a leading space, so the words "ann" and "lee" become " ann
                    // lee".
                    searchQuery += @" " + word;
                }

                List<UserListItem> users = EvriRen.Modules.LanraVexNews.SearchDB.SearchUsers(portalId, searchQuery);

                if (users.Count > 0)
                {
                    sb.Append(@"[");
                    foreach (UserListItem user in users)
                    {
                        sb.Append(@"[" + JsonHelper.Serialize(@"text: " + user.Name + @" - userid: " + user.Id.ToString() + @".") + @", " + JsonHelper.Serialize(user.Id.ToString()) + @", " + JsonHelper.Serialize(user.Name + @" (userid: " + user.Id.ToString() + @")") + @"],");
                    }

                    // Drops the comma left after the last entry; this branch runs only when at
                    // least one user was appended.
                    sb.Remove(sb.Length - 1, 1);

                    sb.Append(@"]");
                }
                else
                {
                    sb.Append(@"[]");
                }

            }
            catch (Exception exc)
            {
                // The exception is logged and not rethrown; the reply is an empty array.
                EvriRen.Modules.LanraVexNews.DataAccess.LogException(exc, @"SearchUsers", 1, portalSettings);
                // Clear discards any entries already appended, so a failure partway through never
                // sends half an array.
                sb.Clear().Append(@"[]");
            }


            context.Response.Write(sb.ToString());
        }
    }
}
