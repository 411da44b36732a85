// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
// Friends and followers live in DNN's database, which is not here: no two users are related.
namespace DotNetNuke.Entities.Users.Social
{
    public class RelationshipController : IRelationshipController
    {
        public static IRelationshipController Instance { get; } = new RelationshipController();

        public UserRelationship GetFollowingRelationship(UserInfo initiatingUser, UserInfo targetUser)
        {
            return null;
        }

        public UserRelationship GetFriendRelationship(UserInfo initiatingUser, UserInfo targetUser)
        {
            return null;
        }
    }
}
