/*
 * Turns enum types into a dictionary keyed by numeric value or a localized key/value list, and
 * parses numeric strings into enum values. Each method reads the type argument through
 * Enum.GetValues or Enum.IsDefined on every call, with no caching.
 */
using System;
using System.Collections.Generic;
using System.Text;

using DotNetNuke.Services.Localization;
using EvriRen.Modules.LanraVexNews.Administration.Services;
using System.Web.UI.WebControls;

namespace EvriRen.Modules.LanraVexNews.FrameworkHelpers
{
    public static class EnumHelper
    {
        public static Dictionary<int, string> ConvertToDictionary<T>() where T : struct
        {
            var results = new Dictionary<int, string>();
            var values = Enum.GetValues(typeof(T));

            foreach (var val in values)
            {
                // Unboxing to int requires an int-backed enum, and any other underlying type
                // throws InvalidCastException here. Two names that share one value make Add throw
                // on the duplicate key.
                var key = (int)val;
                results.Add(key, val.ToString());
            }

            return results;
        }

        public static List<KeyValueItem> ConvertToLocalizedList<T>(string resourceFilePath) where T : struct
        {
            var results = new List<KeyValueItem>();
            var values = Enum.GetValues(typeof(T));

            foreach (var val in values)
            {
                var key = val.ToString();
                var value = Localization.GetString(key, resourceFilePath);
                // A missing resource falls back to the enum name, so the list always has one entry
                // per value with non-empty text.
                if (string.IsNullOrEmpty(value))
                {
                    results.Add(new KeyValueItem(key, key));
                }
                else
                {
                    results.Add(new KeyValueItem(key, value));
                }
            }

            return results;
        }

        public static bool TryParseEnum<T>(this string value, out T result)
            where T : struct
        {
            if (string.IsNullOrEmpty(value))
            {
                result = default(T);
                return false;
            }

            int intBuffer;

            // Only numeric text is accepted: "2" passes and becomes that member if 2 is defined,
            // while a member's name fails at this step.
            if (!int.TryParse(value, out intBuffer))
            {
                result = default(T);
                return false;
            }

            Type type = typeof(T);

            if (!Enum.IsDefined(type, intBuffer))
            {
                result = default(T);
                return false;
            }

            result = (T)Enum.Parse(type, value);
            return true;
        }
    }
}
