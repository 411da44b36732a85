/*
 * Plain serializable data holders for the news module's authors, author groups, their profiles and
 * profile images. Their only behavior is the AuthorsAndGroups constructor creating its two lists.
 * Author and AuthorGroup carry a short id-and-name form, and AuthorsAndGroups bundles lists of
 * both. The two image types carry size requests keyed by user or group plus module. AuthorProfile
 * holds the full author profile, AuthorProfileMeta extends it with group and user name fields, and
 * AuthorProfileGroup holds the full group record.
 */
using System;

namespace EvriRen.Modules.LanraVexNews.Authors
{
    /// <summary>
    /// Simple object which is used to insert an LanraVexNews Author
    /// </summary>
    [Serializable]
    public sealed class Author
    {
        public int AuthorProfileID { get; set; }
        /// <summary>
        /// Nullable, so an author can be carried without any group id.
        /// </summary>
        public int? GroupID { get; set; }
        public string DisplayName { get; set; }
    }
    /// <summary>
    /// Simple object which is used to insert an LanraVexNews GroupAuthor
    /// </summary>
    [Serializable]
    public sealed class AuthorGroup
    {
        public int GroupID { get; set; }
        public string GroupName { get; set; }
    }
    /// <summary>
    /// This object contains an LanraVexNews User List and Group List
    /// </summary>
    [Serializable]
    public sealed class AuthorsAndGroups
    {
        /// <summary>
        /// These are public fields rather than properties. The constructor fills both, so a new
        /// instance never starts with null lists, though callers can still assign null later.
        /// </summary>
        public System.Collections.Generic.List<Author> authorList;
        public System.Collections.Generic.List<AuthorGroup> authorGroupList;

        /// <summary>
        /// CTor
        /// </summary>
        public AuthorsAndGroups()
        {
            // Both lists start empty, so callers can add authors and groups straight away.
            authorList = new System.Collections.Generic.List<Author>();
            authorGroupList = new System.Collections.Generic.List<AuthorGroup>();
        }
    }
    /// <summary>
    /// Simple object which is used to insert an LanraVexNews User Image
    /// </summary>
    [Serializable]
    public sealed class AuthorProfileImage
    {
        public int UserID { get; set; }
        public int ModuleID { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        /// <summary>
        /// Created is a flag carried alongside the requested Width and Height; nothing in this type
        /// sets it.
        /// </summary>
        public bool Created { get; set; }
        public string Resizing { get; set; }
        public ArticleProfileImageType ProfileImageType { get; set; }
    }
    /// <summary>
    /// Simple object which is used to insert an LanraVexNews Group Image
    /// </summary>
    [Serializable]
    public sealed class GroupProfileImage
    {
        public int GroupID { get; set; }
        public int ModuleID { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool Created { get; set; }
        public string Resizing { get; set; }
    }
    /// <summary>
    /// Full author profile. The [Serializable] mark, as on every type here, lets instances go
    /// through .NET serialization. LinkType is a byte here but an int on AuthorProfileGroup.
    /// </summary>
    [Serializable]
    public class AuthorProfile
    {
        public int AuthorProfileID { get; set; }
        public int PortalID { get; set; }
        public int UserID { get; set; }
        public string ShortInfo { get; set; }
        public string FullInfo { get; set; }
        public string ProfileImage { get; set; }
        public string FacebookURL { get; set; }
        public string TwitterURL { get; set; }
        public string GooglePlusURL { get; set; }
        public string LinkedInURL { get; set; }
        public DateTime DateAdded { get; set; }
        public bool Active { get; set; }
        public int ArticleCount { get; set; }
        public byte LinkType { get; set; }
        public string AuthorURL { get; set; }
        public string YouTubeURL { get; set; }
        public string InstagramURL { get; set; }
        public string WebsiteURL { get; set; }
    }
    [Serializable]
    public sealed class AuthorProfileMeta : AuthorProfile
    {
        /// <summary>
        /// Inherits every AuthorProfile member and adds group and user name fields. The property is
        /// spelled GroupId here but GroupID on the other types.
        /// </summary>
        public int GroupId { get; set; }
        public string GroupName { get; set; }
        public string Username { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string DisplayName { get; set; }
    }
    [Serializable]
    public sealed class AuthorProfileGroup
    {
        public int PortalID { get; set; }
        public int GroupID { get; set; }
        public string GroupName { get; set; }
        public string GroupInfo { get; set; }
        public string GroupImage { get; set; }
        public string FacebookURL { get; set; }
        public string TwitterURL { get; set; }
        public string GooglePlusURL { get; set; }
        public string LinkedInURL { get; set; }
        /// <summary>
        /// Parent is nullable, so a group can carry no parent id, while Level and Position are
        /// plain ints that default to 0.
        /// </summary>
        public int? Parent { get; set; }
        public int Level { get; set; }
        public int Position { get; set; }
        public string GroupContactEmail { get; set; }
        public int LinkType { get; set; }
        public string GroupURL { get; set; }
        public string YouTubeURL { get; set; }
        public string InstagramURL { get; set; }
        public string WebsiteURL { get; set; }
    }
}
