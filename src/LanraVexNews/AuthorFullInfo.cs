/*
 * Builds the HTML for a modal dialog that shows an author's title and biography with a close
 * button, for use as a popup.
 */
namespace EvriRen.Modules.LanraVexNews
{
       public static class AuthorFullInfo
       {
              public static string GenerateFullInfoModalWindowHtml(int ModuleId, int profileId, string title, string biography)
              {
                     // The title and biography are HTML-encoded before insertion. The two integer
                     // IDs are written as they are and form the dialog's class suffix and the
                     // close button's id; for example, module 5 and profile 9 give popup5-9 and id
                     // 5-9.
                     return "<div class=\"modal-dialog LanraVexNews-author-info-popup" + ModuleId + "-" + profileId + "\" role=\"document\">" +
                               "<div class=\"modal-content\">" +
                                   "<div class=\"modal-header\">" +
                                        "<h5 class=\"modal-title\">" + System.Web.HttpUtility.HtmlEncode(title) + "</h5>" +
                                   "</div>" +
                                   "<div class=\"modal-body\">" +
                                        "<p>" + System.Web.HttpUtility.HtmlEncode(biography) + "</p>" +
                                   "</div>" +
                                   "<button id=\"" + ModuleId + "-" + profileId + "\" type=\"button\" class=\"close desktop-close\">" +
                                        "<span aria-hidden=\"true\">&times;</span>" +
                                   "</button>" +
                               "</div>" +
                           "</div>";
              }
       }
}
