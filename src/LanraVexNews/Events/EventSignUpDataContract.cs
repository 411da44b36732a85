/*
 * Data carriers for event sign-up. EventSignUpParameters holds the caller's module, portal, user
 * and article IDs, an optional recurring ID, and admin and status flags. The other classes carry
 * user lists, view permissions, and a return code with an item ID.
 */
using System;
using System.Collections.Generic;

namespace EvriRen.Modules.LanraVexNews.Events
{
    public sealed class EventSignUpParameters
    {
        public int News_ModuleID { get; set; }
        public int PortalID { get; set; }
        public int UserID { get; set; }
        public int ArticleID { get; set; }
        public int? RecurringID { get; set; }
        public bool IsAdminOrSuperUser { get; set; }
        public Byte UserStatus { get; set; }
    }

    public sealed class EventSignUpUserInfo
    {
        public int UserID { get; set; }
        public string DisplayName { get; set; }
        public string Email { get; set; }
    }

    public sealed class EventSignUpUserInfoListData
    {
        public EventSignUpUserInfoListData()
        {
            // Starts the list empty so callers can add to it without a null check.
            this.EventSignUpUserInfoList = new List<EventSignUpUserInfo>();
        }

        public List<EventSignUpUserInfo> EventSignUpUserInfoList { get; set; }
        /// <summary>
        /// Set separately from the list, so it need not equal EventSignUpUserInfoList.Count.
        /// </summary>
        public int Count { get; set; }
    }

    public sealed class EventSignUpViewData
    {
        public bool CanViewArticle { get; set; }
        public bool HasRegistrationRights { get; set; }        
        public bool IsRegistrationEnabled { get; set; }
        public Byte? ShowRegistredUsersTo { get; set; }
        public int? ShowRegistredUsersRoleID { get; set; }
    }

    public sealed class EventSignUpSPReturnData
    {
        public short ReturnCode { get; set; }
        public int EventUserItemID { get; set; }
        public int? EventRegistrationRole { get; set; }
    }
}
