// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
// Followers live in DNN's database, which is not here: requests change nothing.
namespace DotNetNuke.Entities.Users.Social
{
    public class FollowersController
    {
        public static FollowersController Instance { get; } = new FollowersController();

        public void FollowUser(UserInfo targetUser)
        {
        }

        public void UnFollowUser(UserInfo targetUser)
        {
        }
    }
}
