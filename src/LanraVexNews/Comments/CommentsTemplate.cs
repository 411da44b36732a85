/*
 * Nine public string fields named for the parts of a comments section, with no behaviour beyond a
 * constructor. Callers read and assign the fields directly, and a field that has not been assigned
 * reads as string.Empty, never null.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace EvriRen.Modules.LanraVexNews.Comments
{
    public class CommentsTemplate
    {
        /// <summary>
        /// Simple constructor to make sure implement always works.
        /// </summary>
        public CommentsTemplate()
        {
            // Every field starts as string.Empty rather than null, so reading or concatenating a
            // part that was never assigned yields an empty string instead of a null reference.
            this.CommentsSectionWrapperHeader = string.Empty;
            this.CommentsListHeader = string.Empty;
            this.SingleCommentInList = string.Empty;
            this.CommentsListFooter = string.Empty;
            this.CommentsSectionWrapperFooter = string.Empty;
            this.CommentsAddForm = string.Empty;
            this.CommentsAddFormUnregisteredUser = string.Empty;
            this.CommentsVisibleOnlyToSubscribers = string.Empty;
            this.NoPermissionToPostComments = string.Empty;
        }

        public string CommentsSectionWrapperHeader;
        public string CommentsListHeader;
        public string SingleCommentInList;
        public string CommentsListFooter;
        public string CommentsSectionWrapperFooter;
        public string CommentsAddForm;
        public string CommentsAddFormUnregisteredUser;
        public string CommentsVisibleOnlyToSubscribers;
        public string NoPermissionToPostComments;
    }
}
