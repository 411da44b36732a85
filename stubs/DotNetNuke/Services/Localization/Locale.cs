// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
namespace DotNetNuke.Services.Localization
{
    public class Locale
    {
        public string Code { get; set; }
        public string Text { get; set; }
    }
}
