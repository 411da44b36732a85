// Stand-in for the module's hidden-strings class. The module's own strings (column names, SQL
// fragments, markup, keys) were hidden behind ssU9ILleUQ(int); the table that held them is not
// part of the source. This stand-in decodes nothing and holds no text: every call answers an
// empty string, so the code that reads one takes its own path for a missing value (README).
namespace QQKYBPFMK8s7faZhd6
{
    public static class AjL7UYIEu5oa05paU3
    {
        public static string ssU9ILleUQ(int id)
        {
            return string.Empty;
        }
    }
}
