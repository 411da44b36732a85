// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
// Friendships live in DNN's database, which is not here: requests change nothing.
namespace DotNetNuke.Entities.Users.Social
{
    public class FriendsController
    {
        public static FriendsController Instance { get; } = new FriendsController();

        public void AddFriend(UserInfo targetUser)
        {
        }

        public void AcceptFriend(UserInfo targetUser)
        {
        }

        public void DeleteFriend(UserInfo targetUser)
        {
        }
    }
}
