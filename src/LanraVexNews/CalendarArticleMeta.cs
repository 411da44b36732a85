/*
 * Extends Article with calendar data: a linked tab and module, a whole-day flag, map data, and
 * category CSS classes held as XML.
 */
using System;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security;
using System.Xml.Linq;



namespace EvriRen.Modules.LanraVexNews
{
    [Serializable]
    public class CalendarArticleMeta : Article
    {
        public int LinkTabId { get; set; }
        public int LinkModuleId { get; set; }
        public bool WholeDay { get; set; }
        public string GoogleMapData { get; set; }
        public XElement CssCategoryClasses { get; set; }
    }
}
