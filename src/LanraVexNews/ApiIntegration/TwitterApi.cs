/*
 * Posts an article to Twitter as its title followed by a shortened link, and attaches the
 * article's stored image when an image URL is given. The link is shortened first so the title can
 * be cut to fit beside it. The portal's stored consumer key and secret are then decoded and
 * combined with the module's access token and secret to authenticate the TweetSharp service. A
 * returned status is recorded as a social post statistic for the article, and send failures are
 * logged instead of being thrown to the caller.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Web.Hosting;

namespace EvriRen.Modules.LanraVexNews.ApiIntegration
{
    public static class TwitterApi
    {
		private const string DecodeKey = "DECODE_KEY_PLACEHOLDER";
		private const string DecodeSalt = "DECODE_SALT_PLACEHOLDER";
		private const string DecodeParameter = "DECODE_PARAMETER_PLACEHOLDER";
		private const string DecodeVector = "DECODE_VECTOR_PLACEHOLDER";

		public static void PostOnTwitter (DotNetNuke.Entities.Portals.PortalSettings portalSettings, SettingsController.NewsPortalSettings newsPortalSettings, SettingsController.NewsModuleSettings newsModuleSettings, Article article, string articleLink, string fullImageURL)
		{
			try {
				// Sets the process-wide protocol set to allow TLS 1.0 through 1.2 for the outgoing
				// calls; any failure here is ignored and posting continues.
				System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
			} catch {
			}
			string shortUrl = BitlyUrlShortener.ShortenUrl (articleLink);
			string articleTitle = article.Title;
			// Leaves room within 140 characters for the URL and the space before it: with a
			// 22-character short URL the title is cut to 140 - 24 = 116 characters, and the status
			// is 116 + 1 + 22 = 139 characters.
			if (articleTitle.Length > 140 - (shortUrl.Length + 2))
			{
				articleTitle = StringHelpers.StringCut(articleTitle, 140 - (shortUrl.Length + 2));
			}

			string consumerKey = DataAccess.DecodeData(newsPortalSettings.TwitterConsumerKey, DecodeKey, DecodeSalt, DecodeParameter, 2, DecodeVector, 128);
			string consumerSecret = DataAccess.DecodeData(newsPortalSettings.TwitterConsumerSecret, DecodeKey, DecodeSalt, DecodeParameter, 2, DecodeVector, 128);

			var service = new TweetSharp.TwitterService(consumerKey, consumerSecret);
			service.AuthenticateWith(consumerKey, consumerSecret, newsModuleSettings.TwitterAccessToken, newsModuleSettings.TwitterAccessSecret);

			try {
				TweetSharp.TwitterStatus twitterStatus;

				if (!string.IsNullOrEmpty(fullImageURL)) {
					// The image is read from the portal's article images folder, using the
					// ArticleID and the ArticleImage file name; fullImageURL only decides whether
					// media is sent.
					FileStream fileStream = new FileStream (HostingEnvironment.MapPath (portalSettings.HomeDirectory + EvriRen.Modules.LanraVexNews.Defaults.Articles.ImagesFolder + article.ArticleID + '/' + article.ArticleImage), FileMode.Open, FileAccess.Read);
					Dictionary<string, Stream> dictionary = new Dictionary<string, Stream> ();
					dictionary.Add(article.ArticleImage, fileStream);
					twitterStatus = service.SendTweetWithMedia(new TweetSharp.SendTweetWithMediaOptions { 
						Status = articleTitle + " " + shortUrl,
						Images = dictionary
					});
				} else {
					twitterStatus = service.SendTweet(new TweetSharp.SendTweetOptions { 
						Status = articleTitle + " " + shortUrl
					});
				}

				if (twitterStatus != null) {

					// Statistic failures are swallowed here, so they never reach the outer handler
					// and are not logged.
					try {
						DataAccess.InsertSocialNetworkPostStatistic (article.ArticleID, article.UserID, (short)EvriRen.Modules.LanraVexNews.SocialNetworkType.Twitter, twitterStatus.User.Id.ToString (), twitterStatus.User.ScreenName, (article.EventArticle ? 21 : 15), DateTime.UtcNow);
					} catch { 
					}

				}

			} catch (Exception exc) {
				DataAccess.LogException (exc, "ApiIntegration.TwitterApi -> PostOnTwitter", 1, portalSettings);
			}

		}
    }
}
