/*
 * Runs as a DotNetNuke scheduled task that hands the whole feed import to one shared FeedImporter
 * and records the outcome in the schedule history. On success the importer's returned text becomes
 * the history note. On any exception the task is marked failed, the exception details are written
 * to the history, and the exception is passed to Errored and the portal exception log. Private
 * helpers strip CDATA markers, compute an expiry date from news portal settings, and load a feed
 * URL into an Argotic AtomFeed.
 */
using System;
using System.Linq;
using System.Web;
using System.IO;
using System.Data.SqlClient;
using System.Xml;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Xml.Serialization;
using DotNetNuke.Common;
using DotNetNuke.Entities.Users;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Security.Roles;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Services.Log.EventLog;
using DotNetNuke.Services.Scheduling;
using DotNetNuke.Services.Exceptions;
using EvriRen.Modules.LanraVexNews;
using DotNetNuke.Entities.Modules;
using static EvriRen.Modules.LanraVexNews.SettingsController;
using EvriRen.Modules.LanraVexNews.CommonHelper;
using RSSFeedImport = EvriRen.Modules.LanraVexNews.RSSFeedImport;
using DotNetNuke.Framework;

using Argotic.Syndication;
using System.Data.Common;


namespace LanbeVan
{
	public partial class ImportData : SchedulerClient
	{
		public override void DoWork()
		{
			try
			{
				string loggingInfo = FeedImporter.Instance.Run();
				this.ScheduleHistoryItem.Succeeded = true;
				this.ScheduleHistoryItem.AddLogNote(loggingInfo);
			}
			catch (Exception ex)
			{
				this.ScheduleHistoryItem.Succeeded = false;
				this.ScheduleHistoryItem.AddLogNote("LanbeVan - CRITICAL: " + ex.ToString() + "."
					+ ex.Data.ToString() + "."
					+ ex.Source.ToString() + "."
					+ ex.InnerException + "."
					+ ex.StackTrace.ToString() + "."
					+ ex.Message.ToString());
				Errored(ref ex);
				DotNetNuke.Services.Exceptions.Exceptions.LogException(ex);
			}
		}

		#region Private Methods

		/// <summary>
		/// The full "&lt;![CDATA[" marker is removed before the bare "[CDATA[" one; in the other
		/// order "&lt;![CDATA[Hi]]&gt;" would leave "&lt;!Hi" instead of "Hi".
		/// </summary>
		private static string FormatCheck(string input)
		{
			input = input.Replace("<![CDATA[", "");
			input = input.Replace("[CDATA[", "");
			input = input.Replace("]]>", "");
			return input.ToString();
		}

		/// <summary>
		/// The incoming expireDate comes back unchanged only for StaticDate with no
		/// ExpireDateValue. Otherwise it is derived from publishDate; for example, Weeks with a
		/// value of 2 gives publishDate plus 14 days. Unknown types are treated as years.
		/// </summary>
		private static DateTime GetExpireDateValue(PortalSettings pportalSettings, NewsPortalSettings set, DateTime publishDate, DateTime expireDate)
		{
			try
			{
				switch (set.ExpireDateValueType)
				{
					case (int)NewsPortalSettings.DiffDateTypes.Days:
						expireDate = publishDate.AddDays(set.ExpireDateValueToAdd);
						break;
					case (int)NewsPortalSettings.DiffDateTypes.Weeks:
						expireDate = publishDate.AddDays(7 * set.ExpireDateValueToAdd);
						break;
					case (int)NewsPortalSettings.DiffDateTypes.Months:
						expireDate = publishDate.AddMonths(set.ExpireDateValueToAdd);
						break;
					case (int)NewsPortalSettings.DiffDateTypes.Years:
						expireDate = publishDate.AddYears(set.ExpireDateValueToAdd);
						break;
					case (int)NewsPortalSettings.DiffDateTypes.StaticDate:
						if (set.ExpireDateValue != null)
							expireDate = DateTimeHelper.ConvertDateTimeFromUTC(set.ExpireDateValue.Value, pportalSettings, LCID);
						break;
					default:
						expireDate = publishDate.AddYears(set.ExpireDateValueToAdd);
						break;

				}
			}
			catch
			{
				// Any failure, such as an addition overflowing DateTime, pushes the date far into
				// the future. It then still goes through the SQL range check below.
				expireDate = publishDate.AddYears(1000);
			}
			// A date outside the SQL datetime range is replaced with one year after publishDate.
			if (!StringHelpers.CheckSQLDateTimeRange(expireDate))
				expireDate = publishDate.AddYears(1);
			return expireDate;
		}

		/// <summary>
		/// Each feed item becomes an AtomEntry appended to syndication.Entries, and isIntialized is
		/// set once any item is added. An empty feed returns the caller's incoming flag. Any
		/// exception returns false, but entries appended before it are kept.
		/// </summary>
		private static bool AddFeedEnrty(RSSFeedImport.RSSFeedImportSettings info, AtomFeed syndication, ref bool isIntialized)
		{
			try
			{
				using (XmlReader reader = XmlReader.Create(info.RSSURL))
				{
					System.ServiceModel.Syndication.SyndicationFeed feed = System.ServiceModel.Syndication.SyndicationFeed.Load(reader);
					reader.Close();
					foreach (var item in feed.Items)
					{
						AtomEntry entry = new AtomEntry();
						entry.Title = new AtomTextConstruct(StringHelpers.DecodeAndCleanHtml(item.Title.Text));
						if (item.Content != null)
							entry.Summary = new AtomTextConstruct(((System.ServiceModel.Syndication.TextSyndicationContent)(item.Content)).Text);
						entry.PublishedOn = item.PublishDate.DateTime;
						if (item.Links != null && item.Links.Count > 0)
							entry.Links.Add(new AtomLink(item.Links[0].Uri));
						syndication.Entries = syndication.Entries.Append(entry);
						isIntialized = true;
					}
				}
				return isIntialized;
			}
			catch
			{
				return false;
			}
		}

		#endregion

		private class CxpPityKamUZRJTH0A
		{
			public int NrWvmKh9Bu;
			public int dwRvP9MLHG;
			public int p7IvodbmFW;
			public string sFvv94L0wk;
		}

		internal partial class FeedImporter
		{
			private FeedImporter() { }

			/// <summary>
			/// The field is volatile so threads skipping the lock see a fully built instance.
			/// </summary>
			private static volatile ImportData.FeedImporter instance;
			private static object instanceLock = new object();
			private bool lck = false;

			public static ImportData.FeedImporter Instance
			{
				get
				{
					// The outer check avoids locking after creation. The inner check stops two
					// racing threads from each creating an instance.
					if (instance == null)
					{
						lock (instanceLock)
						{
							if (instance == null)
								instance = new ImportData.FeedImporter();
						}
					}
					return instance;
				}
			}
		}
	}
}
