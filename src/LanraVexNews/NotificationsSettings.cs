using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using DotNetNuke;
using DotNetNuke.Entities.Users;
using DotNetNuke.Common;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Services.Localization;
using DotNetNuke.Entities.Tabs;
using EvriRen.Modules.LanraVexnews.Library;


namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// Serializable means every property type, including NotificationProvider, must itself be
    /// serializable for binary serialization of these settings to succeed.
    /// </summary>
    [Serializable()]
    public class NotificationsSettings : INotificationSettings
    {
        /// <summary>
        /// Gets or sets a value indicating whethe admin has to approve the posted article
        /// </summary>
        public bool ArticleApproveConfirm { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether admin has to approve the posted comment
        /// </summary>
        public bool CommentApproveConfirm { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the author of the article has to approve the comment before it gets posted.
        /// </summary>
        public bool ArticleAuthorCommentApproveConfirm { get; set; }

        public bool SendEventRegistrationInfoToArticleAuthor { get; set; }

        /// <summary>
        /// Notification Provider
        /// </summary>
        public NotificationProvider NotificationProvider { get; set; }
    }
}
