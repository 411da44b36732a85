/*
 * Groups the show, edit, event registration and document download flags for a named entry; one
 * subclass adds a role ID and the other a user ID.
 */
namespace EvriRen.Modules.LanraVexNews.Administration
{
    public class ArticleCustomPermission
    {
        public string Name { get; set; }
        public bool Show { get; set; }
        public bool Edit { get; set; }
        public bool EventRegistration { get; set; }
        public bool DocumentDownload { get; set; }
    }

    public class ArticleCustomPermissionByRole:ArticleCustomPermission
    {
        public int RoleId { get; set; }
    }

    public class ArticleCustomPermissionByUser : ArticleCustomPermission
    {
        public int UserId { get; set; }
    }

    
}
