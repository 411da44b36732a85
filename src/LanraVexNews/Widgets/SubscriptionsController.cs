/*
 * Exposes subscription operations as static methods that pass their arguments unchanged to
 * SubscriptionsDB and return its result, with no state, caching or checks of their own. The
 * operations cover module subscription settings, checking whether an email belongs to a registered
 * user, and adding a subscription user. They also cover per-user subscriptions to a portal, to
 * categories and to authors, and each of these three groups has an insert-or-enable call and a
 * disable call.
 */
using System;
using System.Web;
using System.Data;

namespace EvriRen.Modules.LanraVexNews.Widgets
{
    public class SubscriptionsController
    {
        //get SubscriptionsSettings
        public static SubscriptionsSettings GetSubscriptionsSettings(int ModuleID)
        {
            return SubscriptionsDB.GetSubscriptionsSettings(ModuleID);
        }

        //save SubscriptionsSettings
        public static bool SaveSubscriptionsSettings(SubscriptionsSettings ss)
        {
            // The bool result comes straight from SubscriptionsDB, so its meaning is set there.
            return SubscriptionsDB.SaveSubscriptionsSettings(ss);
        }

        public static bool IsThisRegistratedUserEmail(int PortalID,string Email)
        {
            return SubscriptionsDB.IsThisRegistratedUserEmail(PortalID,Email);
        }

        /// <summary>
        /// Because subUser is passed by ref, SubscriptionsDB may replace the caller's variable with
        /// another SubscriptionUser instance, not only change fields of the one passed in.
        /// </summary>
        public static void InsertSubscriptionUser(ref SubscriptionUser subUser)
        {
            SubscriptionsDB.InsertSubscriptionUser(ref subUser);
        }

        #region subscription portal


        //enable or create subscription portal by user
        public static void InsertOrEnablePortalSubscrptionByUser(int PortalID, int SubscribedUserId)
        {
            SubscriptionsDB.InsertOrEnablePortalSubscrptionByUser(PortalID, SubscribedUserId);
        }

        //get subscripcion value by current dnn user
        public static Boolean GetPortalSubscrptionByDNNUserID(int PortalID, int UserId)
        {
            // Returns SubscriptionsDB's answer directly; no default is substituted here.
            return SubscriptionsDB.GetPortalSubscrptionByDNNUserID(PortalID, UserId);          
        }

        //disable subscription portal by user
        public static void DisablePortalSubscrptionByUser(int PortalID, int SubscribedUserId)
        {
            SubscriptionsDB.DisablePortalSubscrptionByUser(PortalID, SubscribedUserId);
        }
        #endregion

        #region subscription categories

        //get Categories With User Subscription
        public static DataSet GetCategoriesWithUserSubscription(int PortalID, int ModuleID,  int UserID, bool allCategories)
        {
            // The allCategories flag is forwarded as is; how it affects the returned DataSet
            // depends on SubscriptionsDB.
            return SubscriptionsDB.GetCategoriesWithUserSubscription(PortalID, ModuleID, UserID, allCategories);
        }

        //InsertOrEnableCategorySubscrptionByUser
        public static void InsertOrEnableCategorySubscrptionByUser(int CategoryID, int UserID)
        {
            SubscriptionsDB.InsertOrEnableCategorySubscrptionByUser(CategoryID, UserID);
        }

        //disable subscription category by user
        public static void DisableCategorySubscrptionByUser(int CategoryID, int SubscribedUserId)
        {
            SubscriptionsDB.DisableCategorySubscrptionByUser(CategoryID, SubscribedUserId);
        }

        #endregion

        #region subscription authors
        //get Authors With User Subscription
        public static DataSet GetAuthorsWithUserSubscription(int PortalID, int ModuleID, int UserID, bool allAuthors)
        {
            // As with categories, allAuthors and the resulting DataSet pass through without
            // change.
            return SubscriptionsDB.GetAuthorsWithUserSubscription(PortalID, ModuleID, UserID, allAuthors);
        }

        //InsertOrEnableAuthorSubscrptionByUser
        public static void InsertOrEnableAuthorSubscrptionByUser(int AuthorProfileID, int UserID)
        {
            SubscriptionsDB.InsertOrEnableAuthorSubscrptionByUser(AuthorProfileID, UserID);
        }

        //disable subscription author by user
        public static void DisableAuthorSubscrptionByUser(int AuthorProfileID, int SubscribedUserId)
        {
            SubscriptionsDB.DisableAuthorSubscrptionByUser(AuthorProfileID, SubscribedUserId);
        }

        #endregion

    }
}
