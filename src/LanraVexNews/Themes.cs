/*
 * Pulls the group description embedded in a template file, which is the text between the first
 * opening group-information tag and the closing tag that follows it.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Text;

namespace EvriRen.Modules.LanraVexNews
{
    public static class Themes
    {
        public static string getFileTemplateGroup(string filePath)
        {
            string _tplContent = string.Empty;

            // A read failure is logged with a new PortalSettings and leaves the content empty, so
            // the method returns an empty string.
            try
            {
                _tplContent = File.ReadAllText(filePath, System.Text.Encoding.UTF8);
            }

            catch (Exception ex)
            {
                DataAccess.LogException(ex, filePath, 1, new DotNetNuke.Entities.Portals.PortalSettings());
            }

            if (!_tplContent.Contains("<NewsTemplatingGroupInformation>"))
            {
                return "";
            }
            else
            {
                // Only the first opening tag counts; "x<NewsTemplatingGroupInformation> Blue
                // </NewsTemplatingGroupInformation>" gives "Blue", and a missing closing tag gives
                // an empty string.
                string _letsSTART = _tplContent.Substring(_tplContent.IndexOf("<NewsTemplatingGroupInformation>") + "<NewsTemplatingGroupInformation>".Length);

                if (_letsSTART.Contains("</NewsTemplatingGroupInformation>"))
                {
                    return _letsSTART.Remove(_letsSTART.IndexOf("</NewsTemplatingGroupInformation>")).Trim();
                }
                else
                {
                    return "";
                }
            }
        }
    }
}
