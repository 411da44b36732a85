// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
// A page; the host example fills one and hands it to TabController.AddTab.
namespace DotNetNuke.Entities.Tabs
{
    public class TabInfo
    {
        public int TabID { get; set; }
        public int PortalID { get; set; }
        public string TabName { get; set; }
        public string CultureCode { get; set; }
        public int Level { get; set; }
        public bool IsVisible { get; set; } = true;
        public bool IsDeleted { get; set; }

        /// <summary>The name indented by its level, as page lists show it.</summary>
        public string IndentedTabName
        {
            get { return new string('.', Level * 3) + TabName; }
        }
    }
}
