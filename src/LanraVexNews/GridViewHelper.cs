/*
 * Extension method that replaces each GridView column header with a localized string. The lookup
 * key is the column's current header text plus ".Header".
 */
using System;
using System.Web.UI.WebControls;
using DotNetNuke.Services.Localization;

namespace EvriRen.Modules.LanraVexNews
{
    public static class GridViewHelper
    {
        public static void LocalizeHeaderColumns(this GridView gridView, string resourceFile)
        {
            string headerText;

            foreach (DataControlField dataControlField in gridView.Columns)
            {
                // Columns with empty header text are skipped because they give no key to look up.
                if (!String.IsNullOrEmpty(dataControlField.HeaderText))
                {
                    // Get COlumn header text
                    headerText = Localization.GetString(dataControlField.HeaderText + ".Header", resourceFile);

                    // A missing resource leaves the header as it was. For example, header "Title"
                    // is looked up as "Title.Header" and is replaced only when that key returns
                    // text.
                    if (!String.IsNullOrEmpty(headerText))
                    {
                        dataControlField.HeaderText = headerText;
                    }
                }
            }
        }
    }
}
