/*
 * Serializable wrapper holding a ThemeData list under the serialized key themeDatas.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace EvriRen.Modules.LanraVexNews.ThemeSelection
{
    [DataContract]
    [Serializable]
    public class ThemesInfo
    {
        [DataMember(Name = "themeDatas")]
        public List<ThemeData> ThemeDatas { get; set; }
    }
}
