/*
 * Groups lowercase, dot-prefixed extensions for styles, markup and script or data files, in the
 * form DirectoryHelper.GetFiles compares against.
 */
namespace EvriRen.Modules.LanraVexNews
{
    public static class FileExtensions
    {
        public static string[] CssExtensions = new string[] { ".css", ".scss" };
        public static string[] HtmlExtensions = new string[] { ".html", ".cshtml", ".vbhtml", ".htm" };
        public static string[] JsonExtensions = new string[] {  ".js", ".json", ".tix" };
    }
}
