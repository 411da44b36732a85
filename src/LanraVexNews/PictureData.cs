/*
 * Holds a picture's target width, height and position with its resize method; the constructor sets
 * the method to Crop and leaves the numbers at 0.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace EvriRen.Modules.LanraVexNews
{
	public class PictureData
	{
		public int width;
		public int height;
		public int position;
        public ResizeMethod resizeImages;

        public PictureData() {
            resizeImages = ResizeMethod.Crop;
        }
	}
}
