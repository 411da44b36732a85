// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
namespace DotNetNuke.Entities.Users.Social
{
    public enum RelationshipStatus
    {
        Pending = 1,
        Accepted = 2
    }
}
