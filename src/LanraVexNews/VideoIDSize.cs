/*
 * Pairs a video ID with its width and height, all three kept as strings.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace EvriRen.Modules.LanraVexNews
{
	public class VideoIDSize
	{
		public string videoID;
		public string videoWidth;
		public string videoHeight;
	}
}
