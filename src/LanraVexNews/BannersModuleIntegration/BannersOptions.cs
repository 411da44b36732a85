/*
 * Holds banner display options, defaulting to a file source, banner type, no group and one banner.
 */
using System;

namespace EvriRen.Modules.LanraVexNews.BannersModuleIntegration
{
    public class BannersOptions
    {
        public string Source;
        public BannerType Type;
        public string Group;
        public int Count;
        public int Repeat;

        public BannersOptions()
        {
            Source = @"file";
            Type = BannerType.Banner;
            Group = string.Empty;
            // Repeat is not set here, so it stays 0.
            Count = 1;
        }
    }
}
