/*
 * Handles a JSON HTTP request that cancels the signed-in user's registration for an event article.
 * CustomValidate parses the query values into fields and loads portal settings, module settings
 * and permissions. Process_Request then stores the context, rejects anonymous users and, for mode
 * "r", runs RegisterUser, which depends on those fields. RegisterUser checks the event, the
 * caller's approved registration and the cancellation time window. It then unregisters, clears the
 * cache, sends notifications, may remove a role, and writes a serialized ResponseInfo; exceptions
 * inside the handler's try end in status 204.
 */
using System;
using System.Web;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using EvriRen.Modules.LanraVexnews.FrameworkHelpers;
using EvriRen.Modules.LanraVexnews.Library;
using EvriRen.Modules.LanraVexNews.Widgets.MyEvents;
using DotNetNuke.Application;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;
using DotNetNuke.Security;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.Localization;
using DotNetNuke.Web.Client.ClientResourceManagement;

namespace EvriRen.Modules.LanraVexNews.Events.Services
{
	public class EventRegistration : HttpHandlerBase
	{
		#region REQUESTED PARAMETERS

		/// <summary>
		/// The module and tab the event opens in come from the omi query value and that module's
		/// TabID, or from the MyEvents settings when omi is absent.
		/// </summary>
		private int openInModuleId;
		private int openInTabId;

		private int eventId;
		private int eventUserId;
		/// <summary>
		/// Set only when rId is present and parses; otherwise it stays null and is passed as null
		/// to CheckEventArticle.
		/// </summary>
		private int? recurringEventId;

		#endregion

		/// <summary>
		/// Loaded in CustomValidate, and RegisterUser uses them without null checks, so
		/// RegisterUser depends on validation having reached its end.
		/// </summary>
		private SettingsController.NewsPortalSettings portalSettings2;
		private SettingsController.NewsModuleSettings moduleSettings;
		private PermissionsController.Permissions permissions;

		/// <summary>
		/// This is the reply body: through DataContractHelper its members are written under the
		/// names success and message.
		/// </summary>
		[DataContract( Name = "response" )]
		public class ResponseInfo
		{
			public ResponseInfo( bool success, string message )
			{
				Success = success;
				Message = message;
			}

			[DataMember( Name = "success" )]
			public bool Success { get; set; }

			[DataMember( Name = "message" )]
			public string Message { get; set; }

		}

		/// <summary>
		/// Stored by Process_Request so that RegisterUser and DataReadError can write to the same
		/// response.
		/// </summary>
		private HttpContext _context;

		/// <summary>
		/// Returns true as soon as a value fails to parse or a lookup comes back null or deleted,
		/// and returns false only after every field is filled.
		/// </summary>
		protected override bool CustomValidate( HttpContext context )
		{
			if ( !StringHelpers.TryParseIntPrimaryKeySql( context.Request[ "id" ], out eventId ) )
				return true;
			if ( !StringHelpers.TryParseIntPrimaryKeySql( context.Request[ "euId" ], out eventUserId ) )
				return true;

			int parsedRecurringEventId;
			// rId is optional, but if it is given it must parse, or validation stops.
			if ( !string.IsNullOrEmpty( context.Request["rId"] ) )
			{
				if ( !StringHelpers.TryParseIntPrimaryKeySql( context.Request["rId"], out parsedRecurringEventId ) )
					return true;
				recurringEventId = parsedRecurringEventId;
			}

			if ( !string.IsNullOrEmpty( context.Request["omi"] ) )
			{
				if ( !StringHelpers.TryParseIntPrimaryKeySql( context.Request["omi"], out openInModuleId ) )
					return true;

				ModuleInfo module = new ModuleController().GetModule( openInModuleId, Null.NullInteger );
				if ( module != null && !module.IsDeleted )
					openInTabId = module.TabID;
				else
					return true;
			}
			else
			{
				// Without omi, the target module and tab come from this handler module's MyEvents
				// settings.
				var settings = new MyEventsController().GetSettings( portalId, moduleId );
				if ( settings == null )
					return true;

				openInModuleId = settings.OpenInModuleId;
				openInTabId = settings.OpenInTabId;
			}

			var controller = new SettingsController();
			portalSettings2 = controller.GetPortalSettings( portalId );
			if ( portalSettings2 == null )
				return true;

			moduleSettings = controller.GetModuleSettings( portalSettings2, openInModuleId );
			if ( moduleSettings == null )
				return true;

			permissions = new PermissionsController().GetPermissions( portalSettings, userInfo, moduleSettings );
			return false;
		}

		private void RegisterUser()
		{
			// The article is read with the target module's settings and the caller's permissions;
			// null means it cannot be read, so the 400 reply is sent.
			var article = new NewsDataController( portalSettings, userInfo, portalSettings2.DaylightSavingTime ).GetArticle( portalId, moduleSettings, permissions, eventId );
			if ( article == null )
			{
				DataReadError();
				return;
			}
			article.CheckEventArticle( recurringEventId, null );

			bool success = false;
			if ( article.EventInfo != null )
			{
				// Cancelling requires a typed event that is still open to registration and allows
				// cancellations.
				if ( article.EventInfo.EventType.HasValue && !article.EventInfo.DisableFurtherRegistration && article.EventInfo.EnableCancelRegistrations )
				{
					// Combined with the check above, this passes only when EventType is 0.
					if ( ( !article.EventInfo.EventType.HasValue || article.EventInfo.EventType.HasValue && article.EventInfo.EventType.Value == 0 )
						&& article.EventInfo.EventType != null )
					{
						var eventUser = EventsDataDB.GetEventUserShortInfo( userInfo.UserID, article.ArticleID, article.EventInfo.RecurringID );
						// The registration must belong to the signed-in user, match the euId sent,
						// and be both registered and approved.
						if ( eventUser != null && eventUser.EventUserID == eventUserId && eventUser.IsRegistrated && eventUser.ApproveStatus == ApproveStatus.Approved )
						{
							bool disabledDays = false, enabledDays = false;
							DateTime now = TimeZoneInfo.ConvertTimeFromUtc( DateTime.UtcNow, portalSettings.TimeZone );

							DateTime startDate = TimeZoneInfo.ConvertTimeFromUtc( article.EventInfo.StartDate, portalSettings.TimeZone );
							// disabledDays means now is before the cut-off, which is either the
							// start itself or the start minus DisableDaysBeforeStartDate minutes.
							// For a 10:00 start and a value of 60, cancelling stops at 9:00.
							if ( article.EventInfo.DisableDaysBeforeStartDate == null )
							{
								// Without a disable period, cancelling is possible until the event starts
								if ( now < startDate )
									disabledDays = true;
							}
							else if ( now < startDate.AddMinutes( -article.EventInfo.DisableDaysBeforeStartDate.Value ) )
								disabledDays = true;

							if ( disabledDays )
							{
								// enabledDays means the window has opened, either after
								// PublishDate or after the start minus EnableDaysBeforeStartDate
								// minutes. With 1440 and a 10:00 start it opens at 10:00 the day
								// before, and both flags must be true to cancel.
								if ( article.EventInfo.EnableDaysBeforeStartDate == null )
								{
									if ( now > article.PublishDate )
										enabledDays = true;
								}
								else if ( now > startDate.AddMinutes( -article.EventInfo.EnableDaysBeforeStartDate.Value ) )
									enabledDays = true;
							}

							//Pay Restriction Date
							if ( article.EventInfo.PaymentByType == PaymentByType.ByDateRestriction )
							{
								if ( disabledDays )
								{
									if ( enabledDays )
									{
										// When the date-restricted payment reports registration as
										// inactive, both flags are cleared so no cancellation
										// takes place.
										if ( !article.EventInfo.DateRestrictionPayment( portalSettings, userInfo, portalSettings2, null ).IsRegistrationActive() )
										{
											disabledDays = false;
											enabledDays = false;
										}
									}
								}
							}

							if ( disabledDays )
							{
								if ( enabledDays )
								{
									// With approval required, the row is set to waiting for
									// approval instead of deleted; only a return value of 1 counts
									// as success.
									var ret = EventsDataDB.UnregisterEventUser( article.ArticleID, article.EventInfo.RecurringID, eventUser.EventUserID,
										eventUserId, article.EventInfo.RegistrationApproval ? IsDeletedStatus.WaitingForApproval : IsDeletedStatus.Deleted, true );
									if ( ret == 1 )
									{
										success = true;
										edsCacheManager.ClearNewsArticleAndRotatorCacheByPortal( portalId, article.ArticleID );
										EmailNotifications emailNotifications = new EmailNotifications( portalSettings, eventUserId, openInModuleId, openInTabId, NotificationContentType.CancelRegistration );
										if ( article.EventInfo.RegistrationApproval )
										{
											emailNotifications.SendAwaitingApproval();
											emailNotifications.SendApprovalNeeded();
										}
										else
										{
											emailNotifications.SendUnregisterUser();

											if ( article.EventInfo.EventRegistrationRole != null )
											{
												// If no user id is found, .Value throws, and the
												// catch in Process_Request answers with status 204.
												int? userId = EventsDataDB.GetRegistratedUserIDByEventUserID( eventUser.EventUserID );
												var user = new UserController().GetUser( portalId, userId.Value );
												var role = new RoleController().GetRole( article.EventInfo.EventRegistrationRole.Value, portalId );
												if ( user != null && role != null )
												{
													// The role is removed only when removal is allowed
													// and the user currently holds it.
													if ( RoleController.CanRemoveUserFromRole( portalSettings, user.UserID, article.EventInfo.EventRegistrationRole.Value ) )
													{
														if ( user.IsInRole( role.RoleName ) )
															RoleController.DeleteUserRole( user, role, portalSettings, false );
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}

			// Any failed check above leaves success false, which yields the generic failure
			// message with status 200.
			if ( success )
				_context.Response.Write( DataContractHelper.Serialize( new ResponseInfo( true, "RegistrationLimitReached.Text" ) ) );
			else
				_context.Response.Write( DataContractHelper.Serialize( new ResponseInfo( false, "GenericFail.Error" ) ) );
		}

		private void DataReadError()
		{
			// Writes a 400 reply with a failure body and completes the response.
			_context.Response.StatusCode = 400;
			_context.Response.Write( DataContractHelper.Serialize( new ResponseInfo( false, "DataReadError.Error" ) ) );
			CompleteContext( _context );
		}

		protected override void Process_Request( HttpContext context )
		{
			context.Response.ContentType = "application/json";
			context.Response.ContentEncoding = Encoding.UTF8;

			_context = context;

			try
			{
				// Anonymous callers get the 400 reply. The return skips the later CompleteContext
				// call, because DataReadError has already made it.
				if ( !validBaseParameters || userInfo.UserID == Null.NullInteger )
				{
					DataReadError();
					return;
				}

				// An expiry of -1 minutes marks the reply as already expired for caches.
				context.Response.Expires = -1;
				context.Response.StatusCode = 200;
				// Only mode "r" does any work; any other mode gets an empty 200 reply.
				switch ( context.Request["mode"] )
				{
					case "r":
						RegisterUser();
						break;
				}
			}
			catch
			{
				context.Response.StatusCode = 204;
			}
			CompleteContext( context );
		}
	}
}
