/*
 * Static facade over AuthorsDB for author profiles, profile images and author profile groups. Each
 * method forwards its arguments unchanged and returns whatever AuthorsDB returns. It adds no
 * validation, caching or exception handling, so database errors reach the caller directly.
 */
using DotNetNuke.Services.Log.EventLog;
using System.Collections.Generic;

namespace EvriRen.Modules.LanraVexNews.Authors
{
    public static class AuthorProfileController
    {
        public static int InsertUpdateAuthorProfile(AuthorProfile authorProfile)
        {
            return AuthorsDB.InsertUpdateAuthorProfile(authorProfile);
        }

        public static void AddProfileToGroup(int groupId, int authorProfileId)
        {
            AuthorsDB.AddProfileToGroup(groupId, authorProfileId);
        }

        public static void UpdateAuthorProfileImage(int userId, string profileImage, int portalid)
        {
            AuthorsDB.UpdateAuthorProfileImage(userId, profileImage, portalid);
        }

        public static void DeleteAuthorProfileImages(int userId)
        {
            AuthorsDB.DeleteAuthorProfileImages(userId);
        }

        public static AuthorProfileMeta GetAuthorProfileMeta(int portalId, int userId)
        {
            return AuthorsDB.GetAuthorProfileMeta(portalId, userId);
        }

        /// <summary>
        /// Returns a single page of profiles for the portal, as selected by maximumRows and
        /// startRowIndex.
        /// </summary>
        public static System.Collections.Generic.List<AuthorProfileMeta> GetAllAuthorProfilesInPortalODS(int PortalID, int maximumRows, int startRowIndex)
        {
            return AuthorsDB.GetAllAuthorProfilesInPortalODS(PortalID, maximumRows, startRowIndex);
        }

        /// <summary>
        /// Takes the same paging arguments as the page query, so it can act as that query's count
        /// counterpart. It passes those arguments on even though a total count would not normally
        /// depend on them.
        /// </summary>
        public static int SelectTotalNumberAuthorsINportalODs(int PortalID, int maximumRows, int startRowIndex)
        {
            return AuthorsDB.SelectTotalNumberAuthorsINportalODs(PortalID, maximumRows, startRowIndex);
        }

        /// <summary>
        /// The int result comes straight from AuthorsDB. Its meaning, such as rows affected or a
        /// status code, is set there.
        /// </summary>
        public static int DeleteAuthorProfile(int UserID)
        {
            return AuthorsDB.DeleteAuthorProfile(UserID);
        }

        #region Group Profile Member Methods

        public static int InsertUpdateAuthorProfileGroup(AuthorProfileGroup authorProfileGroup)
        {
            return AuthorsDB.InsertUpdateAuthorProfileGroup(authorProfileGroup);
        }

        /// <summary>
        /// Takes a profile id, unlike DeleteProfileGroup, which takes a group id.
        /// </summary>
        public static void DeleteAuthorProfileGroups(int authorProfileId)
        {
            AuthorsDB.DeleteAuthorProfileGroups(authorProfileId);
        }

        public static List<AuthorGroup> GetAllProfileGroupsInPortal(int portalId)
        {
            return AuthorsDB.GetAllProfileGroupsInPortal(portalId);
        }

        public static void UpdateGroupProfileImage(int groupId, string groupImage)
        {
            AuthorsDB.UpdateGroupProfileImage(groupId, groupImage);
        }

        public static AuthorProfileGroup GetAuthorProfileGroup(int groupId)
        {
            return AuthorsDB.GetAuthorProfileGroup(groupId);
        }

        public static int DeleteAuthorGroupProfileImages(int groupId)
        {
            return AuthorsDB.DeleteAuthorGroupProfileImages(groupId);
        }

        public static bool AuthorProfileExists(int UserID, int PortalID)
        {
            return AuthorsDB.AuthorProfileExists(UserID, PortalID);
        }

        public static List<AuthorProfileGroup> GetAllAuthorProfileGroupsInPortal(int portalId)
        {
            return AuthorsDB.GetAllAuthorProfileGroupsInPortal(portalId);
        }

        public static int DeleteProfileGroup(int groupId)
        {
            return AuthorsDB.DeleteProfileGroup(groupId);
        }

        /// <summary>
        /// comandType is forwarded untouched, and AuthorsDB decides which direction or kind of swap
        /// it selects.
        /// </summary>
        public static void ExchangeAuthorGroupPositions(int portalId, int groupId, int comandType)
        {
            AuthorsDB.ExchangeAuthorGroupPositions(portalId, groupId, comandType);
        }


        #endregion
    }
}
