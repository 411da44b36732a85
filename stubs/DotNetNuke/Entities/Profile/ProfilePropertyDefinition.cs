// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
namespace DotNetNuke.Entities.Profile
{
    public class ProfilePropertyDefinition
    {
        public string PropertyName { get; set; }
        public string PropertyValue { get; set; }
        public string DefaultValue { get; set; }
    }
}
