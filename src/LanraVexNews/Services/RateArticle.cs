/*
 * Records a 1-to-5 rating for an article and replies with the new average inside a strong element
 * whose id is RatingCurrentValue. CustomValidate checks the article id and rating. Process_Request
 * relies on the inherited validBaseParameters, then stores the rating and clears the portal's news
 * cache when the average returned is positive.
 */
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Common.Utilities;
using System.Text;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security;
using EvriRen.Modules.LanraVexNews.Categories;
using EvriRen.Modules.LanraVexnews.Library;

namespace EvriRen.Modules.LanraVexNews.Services
{
public class RateArticle : HttpHandlerBase
{
	int articleId;
	decimal rating;
	/// <summary>
	/// Returns true when a check fails and false once all pass.
	/// </summary>
	protected override bool CustomValidate(HttpContext context)
	{
		if (!StringHelpers.TryParseIntPrimaryKeySql(context.Request["aid"], out articleId))
		{
			return true;
		}

		// Invariant culture makes "4.5" parse the same on any server locale. NumberStyles.Any also
		// allows signs and thousands separators.
		if (!decimal.TryParse(context.Request.Form["rating"], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out rating))
		{
			//Not number!
			return true;
		}

		// Both bounds are exclusive: 0 and 6 fail, while 5 and 5.5 pass.
		if (!(rating > 0 && rating < 6))
		{
			return true;
		}

		return false;
	}


	protected override void Process_Request(HttpContext context)
	{
		context.Response.ContentType = "text/plain";
		context.Response.ContentEncoding = Encoding.UTF8;

		decimal averageRating = 0;

		try
		{
			if (!validBaseParameters)
			{
				context.Response.StatusCode = 400;
				context.Response.Write("<em>Bad request.</em>");
				CompleteContext(context);
				return;
			}

			averageRating = DataAccess.SetArticleRating(articleId, rating);

			if (averageRating > 0)
			{
				edsCacheManager.ClearNewsCacheByPortal(portalSettings.PortalId);
            }

			context.Response.Expires = -1;
			context.Response.StatusCode = 200;
		}
		catch
		{
			// On a failure the status becomes 204, and averageRating stays 0, so "0" is written.
			context.Response.StatusCode = 204;
		}


		// For example, an average of 4.25 is written as <strong
		// id="RatingCurrentValue">4.25</strong>.
		context.Response.Write(string.Format("<strong id=\"RatingCurrentValue\">{0}</strong>", averageRating));
		CompleteContext(context);
	}
}
}
