// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
namespace DotNetNuke.Entities.Users.Social
{
    public class UserRelationship
    {
        public int UserId { get; set; }
        public int CreatedByUserID { get; set; }
        public int RelationshipId { get; set; }
        public RelationshipStatus Status { get; set; }
    }
}
