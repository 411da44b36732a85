/*
 * Reads and writes per-portal and per-module article filter lists, and saves two groups of email
 * settings into the LanraVexNewsSettings table, using plain ADO.NET commands on connections from
 * QuasaRiaConnectionManager. Each method gets its own connection and disposes it, along with its
 * command and adapter, before returning. The only thing shared between calls is the owner and
 * qualifier prefix placed before every table name. A caller can replace a filter by deleting all
 * rows for a portal or module and then inserting article IDs one at a time. The two update methods
 * overwrite fixed column sets in one portal's settings row and store empty text as NULL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using DotNetNuke.Entities.Portals;
using EvriRen.Modules.LanraVexNews;
using EvriRen.Modules.LanraVexNews.Events;

namespace EvriRen.Modules.LanraVexNews {


    public static partial class SettingsDB {

        /// <summary>
        /// Returns one row per filter entry for the portal, in a DataTable named "Table". The RIGHT
        /// JOIN keeps filter rows whose ArticleID has no matching article, so those rows come back
        /// with a null Title instead of being dropped. For example, filter IDs 4 and 9 with only
        /// article 4 present give (4, its title) and (9, NULL).
        /// </summary>
        public static DataSet GetAtricleIDsTitleFromPortalFilter(Int32 PortalID) {
            // The prefix is concatenated straight in front of each table name, so it must carry
            // its own separator; only PortalID travels as a parameter.
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            DataSet ds = new DataSet();
            // The nested using blocks dispose the connection, command and adapter even when Fill
            // throws, and the exception still reaches the caller because this read has no catch.
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection()) {
                using (SqlCommand cmd = new SqlCommand("SELECT f.ArticleID, n.Title FROM " + owner + "LanraVexNewsArticles AS n RIGHT JOIN " + owner + "FilterArticlesInPortals AS f ON n.ArticleID=f.ArticleID " +
                                                        "WHERE (f.PortalID=@PortalID)", conn)) {
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd)) {
                        da.Fill(ds, "Table");
                    }
                }
            }
            // A portal with no filter rows yields a DataSet holding an empty table, not null.
            return ds;
        }

        /// <summary>
        /// Module counterpart of GetAtricleIDsTitleFromPortalFilter, with the same RIGHT JOIN, so
        /// orphaned filter IDs also return with a null Title.
        /// </summary>
        public static DataSet GetAtricleIDsTitleFromModuleFilter(Int32 ModuleID) {
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            DataSet ds = new DataSet();
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection()) {
                using (SqlCommand cmd = new SqlCommand("SELECT f.ArticleID, n.Title FROM " + owner + "LanraVexNewsArticles AS n RIGHT JOIN " + owner + "FilterArticlesInModules AS f ON n.ArticleID=f.ArticleID " +
                                                        "WHERE (f.ModuleID=@ModuleID)", conn)) {
                    cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd)) {
                        // The table here is named "Table1", unlike "Table" in the portal version,
                        // so a caller that looks tables up by name must use the matching name.
                        da.Fill(ds, "Table1");
                    }
                }
            }
            return ds;
        }

        /// <summary>
        /// Removes every filter row for the portal in one statement. Zero matching rows is not an
        /// error, and because nothing is caught here, a database failure reaches the caller.
        /// </summary>
        public static void DelAtricleIDsFromPortalFilter(Int32 PortalID) {
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection()) {
                using (SqlCommand cmd = new SqlCommand("DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "FilterArticlesInPortals " +
                    "WHERE (PortalID=@PortalID)", conn)) {
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Same as the portal delete, applied to FilterArticlesInModules by ModuleID, with failures
        /// likewise left uncaught.
        /// </summary>
        public static void DelAtricleIDsFromModuleFilter(Int32 ModuleID) {
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection()) {
                using (SqlCommand cmd = new SqlCommand("DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "FilterArticlesInModules " +
                    "WHERE (ModuleID=@ModuleID)", conn)) {
                    cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Adds one (PortalID, ArticleID) row without first checking whether the pair or the
        /// article already exists.
        /// </summary>
        public static void InsertArticleIDToPortalFilter(Int32 PortalID, Int32 ArticleID) {
            try {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection()) {
                    using (SqlCommand cmd = new SqlCommand("INSERT INTO " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "FilterArticlesInPortals " +
                        "(PortalID, ArticleID) VALUES (@PortalID, @ArticleID)", conn)) {
                        cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                        cmd.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex) {
                // Any exception, from opening the connection or from the database, is logged with
                // the current portal settings and not rethrown, so the caller gets no signal that
                // the row was not added.
                DataAccess.LogException(ex, "SQLDataProvider - InsertArticleIDToPortalFilter", 1, PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Module version of InsertArticleIDToPortalFilter, with the same unchecked insert and the
        /// same logged, swallowed failure.
        /// </summary>
        public static void InsertArticleIDToModuleFilter(Int32 ModuleID, Int32 ArticleID) {
            try {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection()) {
                    using (SqlCommand cmd = new SqlCommand("INSERT INTO " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "FilterArticlesInModules " +
                        "(ModuleID, ArticleID) VALUES (@ModuleID, @ArticleID)", conn)) {
                        cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                        cmd.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex) {
                DataAccess.LogException(ex, "SQLDataProvider - InsertArticleIDToModuleFilter", 1, PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Returns full article rows for a comma-separated ID list. The IDs are written into the
        /// SQL text rather than passed as parameters, so only parts that parse as Int32 are let
        /// through.
        /// </summary>
        public static DataSet GetAllFilterArticlesByArticleIDList(string ArticleIDList) {
            DataSet ds = new DataSet();
            List<string> safeIDs = new List<string>();
            // Null input becomes an empty string, whose split yields one empty part that fails to
            // parse. Each part is trimmed, parsed and rewritten with ToString. For "3, x
            // ,012,99999999999" the kept IDs are "3" and "12": "x" is not a number and the last
            // part overflows Int32.
            foreach (string part in (ArticleIDList ?? string.Empty).Split(',')) {
                int id;
                if (int.TryParse(part.Trim(), out id))
                    safeIDs.Add(id.ToString());
            }
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection()) {
                using (SqlCommand cmd = new SqlCommand("SELECT * FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNewsArticles " +
                                                        "WHERE (ArticleID IN (" + (safeIDs.Count > 0 ? string.Join(",", safeIDs) : "NULL") + "))", conn)) {
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd)) {
                        da.Fill(ds, "Table");
                    }
                }
            }
            return ds;
        }

        /// <summary>
        /// Overwrites the event email settings in the LanraVexNewsSettings row whose PortalID comes
        /// from the settings object. If no row has that PortalID, the UPDATE changes nothing and no
        /// row is inserted.
        /// </summary>
        public static void UpdateEventPostWhereToOpen(EventPostEmailSettings eventPostEmailSettings) {
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection()) {
                using (SqlCommand cmd = new SqlCommand("UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNewsSettings " +
                                                       "SET [EventPostWhereToOpen]=@EventPostWhereToOpen, [CreatePostLogFile]=@CreatePostLogFile, [DefaultPostFromMail]=@DefaultPostFromMail, [DefaultReplyTo]=@DefaultReplyTo, [DefaultPostFromName]=@DefaultPostFromName, [SubjectApprovalNeeded]=@SubjectApprovalNeeded, [SubjectEventRegistration]=@SubjectEventRegistration, [SubjectAwaitingApproval]=@SubjectAwaitingApproval, [SubjectConfirm]=@SubjectConfirm, [SubjectReject]=@SubjectReject, [SubjectVerify]=@SubjectVerify, [SubjectPaymentRequest]=@SubjectPaymentRequest, [TemplateApprovalNeeded]=@TemplateApprovalNeeded, [TemplateEventRegistration]=@TemplateEventRegistration, [TemplateAwaitingApproval]=@TemplateAwaitingApproval, [TemplateConfirm]=@TemplateConfirm, [TemplateReject]=@TemplateReject, [TemplateVerify]=@TemplateVerify, [TemplatePaymentRequest]=@TemplatePaymentRequest, " +
                                                       "[EventRegistrationEnableCaptcha]=@EventRegistrationEnableCaptcha,[DoubleOptInUserVerification]=@DoubleOptInUserVerification, [SubjectUnregisterNotification]=@SubjectUnregisterNotification,[TemplateUnregisterNotification]=@TemplateUnregisterNotification,[EventRegistrationTermsAndConditionsAgreement]=@EventRegistrationTermsAndConditionsAgreement,[EventRegistrationEmailUseAgreement]=@EventRegistrationEmailUseAgreement WHERE (PortalID=@PortalID)", conn)) {
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = eventPostEmailSettings.PortalID;
                    // The where-to-open value is stored only when it contains a "|" character.
                    // Null, empty or any value without it, such as "x", is written as NULL, while
                    // "x|y" is kept as given.
                    cmd.Parameters.Add("@EventPostWhereToOpen", SqlDbType.NVarChar, 50).Value = (!string.IsNullOrEmpty(eventPostEmailSettings.EventPostWhereToOpen) && eventPostEmailSettings.EventPostWhereToOpen.Contains("|")) ? (object)eventPostEmailSettings.EventPostWhereToOpen : DBNull.Value;
                    // Flag settings are sent as bit values exactly as the settings object holds
                    // them; the empty-to-NULL rule used for text does not apply to them.
                    cmd.Parameters.Add("@CreatePostLogFile", SqlDbType.Bit).Value = eventPostEmailSettings.CreatePostLogFile;
                    // Each text setting follows one rule: null or empty becomes DBNull, otherwise
                    // the string is sent. With a declared Size of 256, SqlClient cuts a longer
                    // input value to that length.
                    cmd.Parameters.Add("@DefaultPostFromMail", SqlDbType.NVarChar, 256).Value = !string.IsNullOrEmpty(eventPostEmailSettings.DefaultPostFromMail) ? (object)eventPostEmailSettings.DefaultPostFromMail : DBNull.Value;
                    cmd.Parameters.Add("@DefaultReplyTo", SqlDbType.NVarChar, 256).Value = !string.IsNullOrEmpty(eventPostEmailSettings.DefaultReplyTo) ? (object)eventPostEmailSettings.DefaultReplyTo : DBNull.Value;
                    cmd.Parameters.Add("@DefaultPostFromName", SqlDbType.NVarChar, 256).Value = !string.IsNullOrEmpty(eventPostEmailSettings.DefaultPostFromName) ? (object)eventPostEmailSettings.DefaultPostFromName : DBNull.Value;
                    cmd.Parameters.Add("@SubjectApprovalNeeded", SqlDbType.NVarChar, 256).Value = !string.IsNullOrEmpty(eventPostEmailSettings.SubjectApprovalNeeded) ? (object)eventPostEmailSettings.SubjectApprovalNeeded : DBNull.Value;
                    cmd.Parameters.Add("@SubjectEventRegistration", SqlDbType.NVarChar, 256).Value = !string.IsNullOrEmpty(eventPostEmailSettings.SubjectEventRegistration) ? (object)eventPostEmailSettings.SubjectEventRegistration : DBNull.Value;
                    cmd.Parameters.Add("@SubjectAwaitingApproval", SqlDbType.NVarChar, 256).Value = !string.IsNullOrEmpty(eventPostEmailSettings.SubjectAwaitingApproval) ? (object)eventPostEmailSettings.SubjectAwaitingApproval : DBNull.Value;
                    cmd.Parameters.Add("@SubjectConfirm", SqlDbType.NVarChar, 256).Value = !string.IsNullOrEmpty(eventPostEmailSettings.SubjectConfirm) ? (object)eventPostEmailSettings.SubjectConfirm : DBNull.Value;
                    cmd.Parameters.Add("@SubjectReject", SqlDbType.NVarChar, 256).Value = !string.IsNullOrEmpty(eventPostEmailSettings.SubjectReject) ? (object)eventPostEmailSettings.SubjectReject : DBNull.Value;
                    cmd.Parameters.Add("@SubjectVerify", SqlDbType.NVarChar, 256).Value = !string.IsNullOrEmpty(eventPostEmailSettings.SubjectVerify) ? (object)eventPostEmailSettings.SubjectVerify : DBNull.Value;
                    cmd.Parameters.Add("@SubjectPaymentRequest", SqlDbType.NVarChar, 256).Value = !string.IsNullOrEmpty(eventPostEmailSettings.SubjectPaymentRequest) ? (object)eventPostEmailSettings.SubjectPaymentRequest : DBNull.Value;
                    // A Size of -1 declares nvarchar(max) for the template bodies, so they are not
                    // cut to a fixed length as the 256-size subjects are.
                    cmd.Parameters.Add("@TemplateApprovalNeeded", SqlDbType.NVarChar, -1).Value = !string.IsNullOrEmpty(eventPostEmailSettings.TemplateApprovalNeeded) ? (object)eventPostEmailSettings.TemplateApprovalNeeded : DBNull.Value;
                    cmd.Parameters.Add("@TemplateEventRegistration", SqlDbType.NVarChar, -1).Value = !string.IsNullOrEmpty(eventPostEmailSettings.TemplateEventRegistration) ? (object)eventPostEmailSettings.TemplateEventRegistration : DBNull.Value;
                    cmd.Parameters.Add("@TemplateAwaitingApproval", SqlDbType.NVarChar, -1).Value = !string.IsNullOrEmpty(eventPostEmailSettings.TemplateAwaitingApproval) ? (object)eventPostEmailSettings.TemplateAwaitingApproval : DBNull.Value;
                    cmd.Parameters.Add("@TemplateConfirm", SqlDbType.NVarChar, -1).Value = !string.IsNullOrEmpty(eventPostEmailSettings.TemplateConfirm) ? (object)eventPostEmailSettings.TemplateConfirm : DBNull.Value;
                    cmd.Parameters.Add("@TemplateReject", SqlDbType.NVarChar, -1).Value = !string.IsNullOrEmpty(eventPostEmailSettings.TemplateReject) ? (object)eventPostEmailSettings.TemplateReject : DBNull.Value;
                    cmd.Parameters.Add("@TemplateVerify", SqlDbType.NVarChar, -1).Value = !string.IsNullOrEmpty(eventPostEmailSettings.TemplateVerify) ? (object)eventPostEmailSettings.TemplateVerify : DBNull.Value;
                    cmd.Parameters.Add("@TemplatePaymentRequest", SqlDbType.NVarChar, -1).Value = !string.IsNullOrEmpty(eventPostEmailSettings.TemplatePaymentRequest) ? (object)eventPostEmailSettings.TemplatePaymentRequest : DBNull.Value;
                    cmd.Parameters.Add("@EventRegistrationEnableCaptcha", SqlDbType.Bit).Value = eventPostEmailSettings.EventRegistrationEnableCaptcha;
                    cmd.Parameters.Add("@DoubleOptInUserVerification", SqlDbType.Bit).Value = eventPostEmailSettings.DoubleOptInUserVerification;
                    // The unregister-notification subject and template follow the same size and
                    // NULL rules as the other subject and template pairs.
                    cmd.Parameters.Add("@SubjectUnregisterNotification", SqlDbType.NVarChar, 256).Value = !string.IsNullOrEmpty(eventPostEmailSettings.SubjectUnregisterNotification) ? (object)eventPostEmailSettings.SubjectUnregisterNotification : DBNull.Value;
                    cmd.Parameters.Add("@TemplateUnregisterNotification", SqlDbType.NVarChar, -1).Value = !string.IsNullOrEmpty(eventPostEmailSettings.TemplateUnregisterNotification) ? (object)eventPostEmailSettings.TemplateUnregisterNotification : DBNull.Value;
                    cmd.Parameters.Add("@EventRegistrationTermsAndConditionsAgreement", SqlDbType.Bit).Value = eventPostEmailSettings.EventRegistrationTermsAndConditionsAgreement;
                    cmd.Parameters.Add("@EventRegistrationEmailUseAgreement", SqlDbType.Bit).Value = eventPostEmailSettings.EventRegistrationEmailUseAgreement;
                    // Every listed column is overwritten at once, so a caller must pass a fully
                    // filled settings object. A blank field clears the stored value to NULL rather
                    // than leaving the old value in place.
                    cmd.ExecuteNonQuery();
                }
            }
        }
        
        /// <summary>
        /// Overwrites the notification email settings in the LanraVexNewsSettings row for portalId.
        /// Unlike UpdateEventPostWhereToOpen, the portal comes from a separate argument rather than
        /// from the settings object, and a missing row again means nothing is changed.
        /// </summary>
        public static void UpdateNotificationsEmailSettings(Int32 portalId, INotificationsEmailSettings iNotificationsEmailSettings) {
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection()) {
                using (SqlCommand cmd = new SqlCommand("UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNewsSettings " +
                                                       "SET [NotificationsLinkWhereToOpen]=@NotificationsLinkWhereToOpen, [NotificationSubjectNewArticle]=@NotificationSubjectNewArticle, [NotificationSubjectNewEvent]=@NotificationSubjectNewEvent, [NotificationSubjectEditArticle]=@NotificationSubjectEditArticle, [NotificationSubjectRequestForApproveArticle]=@NotificationSubjectRequestForApproveArticle, [NotificationSubjectNewComment]=@NotificationSubjectNewComment, [NotificationSubjectRequestForApproveComment]=@NotificationSubjectRequestForApproveComment, [NotificationTemplateNewArticle]=@NotificationTemplateNewArticle, [NotificationTemplateNewEvent]=@NotificationTemplateNewEvent, [NotificationTemplateEditArticle]=@NotificationTemplateEditArticle, [NotificationTemplateRequestForApproveArticle]=@NotificationTemplateRequestForApproveArticle, [NotificationTemplateNewComment]=@NotificationTemplateNewComment, [NotificationTemplateRequestForApproveComment]=@NotificationTemplateRequestForApproveComment, [NotificationDefaultFromMail]=@NotificationDefaultFromMail, [NotificationDefaultReplyTo]=@NotificationDefaultReplyTo, [NotificationDefaultFromName]=@NotificationDefaultFromName WHERE (PortalID=@PortalID)", conn)) {
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = portalId;
                    // Same rule as for the event setting: only a value containing "|" is stored;
                    // anything else, including null or empty, becomes NULL.
                    cmd.Parameters.Add("@NotificationsLinkWhereToOpen", SqlDbType.NVarChar, 50).Value = (!string.IsNullOrEmpty(iNotificationsEmailSettings.NotificationsLinkWhereToOpen) && iNotificationsEmailSettings.NotificationsLinkWhereToOpen.Contains("|")) ? (object)iNotificationsEmailSettings.NotificationsLinkWhereToOpen : DBNull.Value;
                    // Subjects and the default sender fields are sent as 256-character parameters
                    // and the templates as nvarchar(max). Each null or empty value is written as
                    // NULL.
                    cmd.Parameters.Add("@NotificationSubjectNewArticle", SqlDbType.NVarChar, 256).Value = !string.IsNullOrEmpty(iNotificationsEmailSettings.NotificationSubjectNewArticle) ? (object)iNotificationsEmailSettings.NotificationSubjectNewArticle : DBNull.Value;
                    cmd.Parameters.Add("@NotificationSubjectNewEvent", SqlDbType.NVarChar, 256).Value = !string.IsNullOrEmpty(iNotificationsEmailSettings.NotificationSubjectNewEvent) ? (object)iNotificationsEmailSettings.NotificationSubjectNewEvent : DBNull.Value;
                    cmd.Parameters.Add("@NotificationSubjectEditArticle", SqlDbType.NVarChar, 256).Value = !string.IsNullOrEmpty(iNotificationsEmailSettings.NotificationSubjectEditArticle) ? (object)iNotificationsEmailSettings.NotificationSubjectEditArticle : DBNull.Value;
                    cmd.Parameters.Add("@NotificationSubjectRequestForApproveArticle", SqlDbType.NVarChar, 256).Value = !string.IsNullOrEmpty(iNotificationsEmailSettings.NotificationSubjectRequestForApproveArticle) ? (object)iNotificationsEmailSettings.NotificationSubjectRequestForApproveArticle : DBNull.Value;
                    cmd.Parameters.Add("@NotificationSubjectNewComment", SqlDbType.NVarChar, 256).Value = !string.IsNullOrEmpty(iNotificationsEmailSettings.NotificationSubjectNewComment) ? (object)iNotificationsEmailSettings.NotificationSubjectNewComment : DBNull.Value;
                    cmd.Parameters.Add("@NotificationSubjectRequestForApproveComment", SqlDbType.NVarChar, 256).Value = !string.IsNullOrEmpty(iNotificationsEmailSettings.NotificationSubjectRequestForApproveComment) ? (object)iNotificationsEmailSettings.NotificationSubjectRequestForApproveComment : DBNull.Value;
                    cmd.Parameters.Add("@NotificationTemplateNewArticle", SqlDbType.NVarChar, -1).Value = !string.IsNullOrEmpty(iNotificationsEmailSettings.NotificationTemplateNewArticle) ? (object)iNotificationsEmailSettings.NotificationTemplateNewArticle : DBNull.Value;
                    cmd.Parameters.Add("@NotificationTemplateNewEvent", SqlDbType.NVarChar, -1).Value = !string.IsNullOrEmpty(iNotificationsEmailSettings.NotificationTemplateNewEvent) ? (object)iNotificationsEmailSettings.NotificationTemplateNewEvent : DBNull.Value;
                    cmd.Parameters.Add("@NotificationTemplateEditArticle", SqlDbType.NVarChar, -1).Value = !string.IsNullOrEmpty(iNotificationsEmailSettings.NotificationTemplateEditArticle) ? (object)iNotificationsEmailSettings.NotificationTemplateEditArticle : DBNull.Value;
                    cmd.Parameters.Add("@NotificationTemplateRequestForApproveArticle", SqlDbType.NVarChar, -1).Value = !string.IsNullOrEmpty(iNotificationsEmailSettings.NotificationTemplateRequestForApproveArticle) ? (object)iNotificationsEmailSettings.NotificationTemplateRequestForApproveArticle : DBNull.Value;
                    cmd.Parameters.Add("@NotificationTemplateNewComment", SqlDbType.NVarChar, -1).Value = !string.IsNullOrEmpty(iNotificationsEmailSettings.NotificationTemplateNewComment) ? (object)iNotificationsEmailSettings.NotificationTemplateNewComment : DBNull.Value;
                    cmd.Parameters.Add("@NotificationTemplateRequestForApproveComment", SqlDbType.NVarChar, -1).Value = !string.IsNullOrEmpty(iNotificationsEmailSettings.NotificationTemplateRequestForApproveComment) ? (object)iNotificationsEmailSettings.NotificationTemplateRequestForApproveComment : DBNull.Value;
                    cmd.Parameters.Add("@NotificationDefaultFromMail", SqlDbType.NVarChar, 256).Value = !string.IsNullOrEmpty(iNotificationsEmailSettings.NotificationDefaultFromMail) ? (object)iNotificationsEmailSettings.NotificationDefaultFromMail : DBNull.Value;
                    cmd.Parameters.Add("@NotificationDefaultReplyTo", SqlDbType.NVarChar, 256).Value = !string.IsNullOrEmpty(iNotificationsEmailSettings.NotificationDefaultReplyTo) ? (object)iNotificationsEmailSettings.NotificationDefaultReplyTo : DBNull.Value;
                    cmd.Parameters.Add("@NotificationDefaultFromName", SqlDbType.NVarChar, 256).Value = !string.IsNullOrEmpty(iNotificationsEmailSettings.NotificationDefaultFromName) ? (object)iNotificationsEmailSettings.NotificationDefaultFromName : DBNull.Value;
                    // All sixteen notification columns are overwritten in one statement for the
                    // portal's row, so a blank property erases the previously saved value.
                    cmd.ExecuteNonQuery();
                }
            }
        }
    }
}
