// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
// Replaces "[Object:Property]" and "[Object:Property|format]" tokens: Portal (the portal settings),
// User (the accessing user), Module:ModuleID, and Date/DateTime (now). Other tokens stay as written.
using System;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;

namespace DotNetNuke.Services.Tokens
{
    public class TokenReplace
    {
        private static readonly Regex Token = new Regex(@"\[(\w+):(\w+)(?:\|([^\]]*))?\]");

        public UserInfo AccessingUser { get; set; }
        public int ModuleId { get; set; } = -1;
        public PortalSettings PortalSettings { get; set; }

        public string ReplaceEnvironmentTokens(string sourceText)
        {
            if (string.IsNullOrEmpty(sourceText))
            {
                return sourceText;
            }
            PortalSettings portalSettings = PortalSettings ?? PortalController.GetCurrentPortalSettings();
            return Token.Replace(sourceText, match =>
            {
                string objectName = match.Groups[1].Value.ToLowerInvariant();
                string property = match.Groups[2].Value;
                string format = match.Groups[3].Success ? match.Groups[3].Value : null;
                object value;
                switch (objectName)
                {
                    case "portal":
                        if (!TryGetProperty(portalSettings, property, out value)) return match.Value;
                        break;
                    case "user":
                        if (!TryGetProperty(AccessingUser, property, out value)) return match.Value;
                        break;
                    case "module":
                        if (!string.Equals(property, "ModuleID", StringComparison.OrdinalIgnoreCase)) return match.Value;
                        value = ModuleId;
                        break;
                    case "date":
                    case "datetime":
                        if (!string.Equals(property, "Now", StringComparison.OrdinalIgnoreCase)) return match.Value;
                        value = DateTime.Now;
                        break;
                    default:
                        return match.Value;
                }
                var formattable = value as IFormattable;
                return formattable != null && !string.IsNullOrEmpty(format)
                    ? formattable.ToString(format, CultureInfo.CurrentCulture)
                    : Convert.ToString(value, CultureInfo.CurrentCulture);
            });
        }

        private static bool TryGetProperty(object source, string name, out object value)
        {
            value = null;
            PropertyInfo property = source == null ? null
                : source.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (property == null)
            {
                return false;
            }
            value = property.GetValue(source, null);
            return true;
        }
    }
}
