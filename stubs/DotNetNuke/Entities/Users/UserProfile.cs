// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Entities.Profile;

namespace DotNetNuke.Entities.Users
{
    public class UserProfile
    {
        private readonly List<ProfilePropertyDefinition> _properties = new List<ProfilePropertyDefinition>();

        /// <summary>The profile property of that name, or null when the user has none.</summary>
        public ProfilePropertyDefinition GetProperty(string propertyName)
        {
            return _properties.FirstOrDefault(p => string.Equals(p.PropertyName, propertyName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
