/*
 * Holds the available theme names in a single multi-line string literal.
 */
namespace EvriRen.Modules.LanraVexNews.ThemeSelection
{
    public static class ThemesInfoData
    {
        public static string ThemesList = @"Amazon
            
Moonbow
            
Pipes
            
";
    }
}
