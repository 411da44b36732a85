// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
namespace DotNetNuke.Entities.Users.Social
{
    public interface IRelationshipController
    {
        UserRelationship GetFollowingRelationship(UserInfo initiatingUser, UserInfo targetUser);
        UserRelationship GetFriendRelationship(UserInfo initiatingUser, UserInfo targetUser);
    }
}
