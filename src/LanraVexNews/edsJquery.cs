using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace EvriRen.Modules.LanraVexNews
{
	// globally adds jquery to the head of the page. Note if it's already there it doesn't add it...
	public static class edsJquery
	{
		/// <summary>
		/// Only the version string "v1.7.1" does anything; any other value, including null, falls
		/// through the switch and adds no script.
		/// </summary>
		public static void loadEdsJquery(Page page, string modulePath, string version)
		{
			switch (version)
			{
				case "v1.7.1":

					// The fixed control ID "edsjquery" lets several modules on one page share a
					// single script tag instead of each adding its own.
					var jqueryLib = (HtmlGenericControl)page.Header.FindControl("edsjquery");

					//if it doesn't exist then create and add it to the header
					if (jqueryLib == null)
					{
						var objJQueryLib = new HtmlGenericControl("script");
						objJQueryLib.Attributes.Add("src", modulePath + "js/edsjquery.js");
						objJQueryLib.Attributes.Add("type", "text/javascript");
						objJQueryLib.ID = "edsjquery";
						objJQueryLib.Attributes.Add("edsjquery", "1");
						page.Header.Controls.Add(objJQueryLib);
					}
					else
					{
						int edsjqueryMax = 0;
						// An existing tag is rewritten only when its marker attribute parses as an
						// integer below 3; a missing or non-numeric marker leaves the tag
						// unchanged.
						if (int.TryParse(jqueryLib.Attributes["edsjquery"], out edsjqueryMax) && edsjqueryMax < 3)
						{
							jqueryLib.Attributes["src"] = modulePath + "js/edsjquery.js";
							jqueryLib.Attributes["edsjquery"] = "1";
						}

						jqueryLib.Dispose();
					}

					break;
			}
		}
	}
}
