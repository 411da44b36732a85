/*
 * Reads and writes event payment costs, their per-locale names, and checks whether an email is
 * already registered for an event. Each method opens its own connection from
 * QuasaRiaConnectionManager. It builds SQL by prefixing object names with the owner/qualifier
 * string and passes values as typed parameters. Except for the registration check, every method
 * catches any exception, logs it through DataAccess.LogException with the current portal settings,
 * and then returns its default: false, an empty or partial list, or nothing. Callers cannot tell a
 * failure from a genuine negative or empty result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;

namespace EvriRen.Modules.LanraVexNews.Events
{
    public static partial class EventsDataDB
    {

        /// <summary>
        /// A plain holder that pairs an event flag with a nullable recurring ID.
        /// </summary>
        public class EventDataCheck
        {
            public bool IsEvent { get; set; }
            public int? RecurringID { get; set; }
        }

        /// <summary>
        /// A plain holder in which Exists records whether a value was found, so a Value of zero can
        /// be told apart from an absent entry.
        /// </summary>
        public class TaxTableValue
        {
            public bool Exists { get; set; }
            public decimal Value { get; set; }
        }

        #region Insert

        /// <summary>
        /// Inserts or updates the name of one cost in one locale through a stored procedure. The
        /// procedure takes three owner-qualified identifiers built from ownerQualifier, followed by
        /// the cost ID, locale code and name.
        /// </summary>
        public static bool InsertUpdateEventPaymentCostLocalization(EventPaymentCostLocalization eventPaymentCostLocalization)
        {
            bool result = false;

            string ownerQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            try
            {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    SqlCommand myCommand = new SqlCommand("exec " + ownerQualifier + "LanraVexnews_InsertUpdateEventPaymentCostLocalization " + ownerQualifier + "LanraVexnews, " + ownerQualifier + "LanraVexnewsUsers, " + ownerQualifier + "LanraVexnewsRoles, @CostId, @LocaleCode, @Name", conn);
                    try
                    {
                        myCommand.Parameters.Add("@CostId", SqlDbType.Int).Value = eventPaymentCostLocalization.CostId;
                        myCommand.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = eventPaymentCostLocalization.LocaleCode;
                        myCommand.Parameters.Add("@Name", SqlDbType.NVarChar, 256).Value = eventPaymentCostLocalization.Name;

                        // If the procedure returns no row, ExecuteScalar gives null and
                        // Convert.ToBoolean yields false. If it returns DBNull, the conversion
                        // throws, and the catch below logs the error and leaves result false.
                        result = Convert.ToBoolean(myCommand.ExecuteScalar());
                    }
                    finally
                    {
                        // Disposing the command in finally releases it even when ExecuteScalar
                        // throws. The connection is released separately by the enclosing using
                        // block.
                        if (myCommand != null)
                        {
                            myCommand.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // After logging, the method falls through and returns false, exactly as if the
                // procedure itself had reported false.
                DataAccess.LogException(ex, "EventsDataDB.InsertUpdateEventPaymentCostLocalization", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }

            return result;
        }
        #endregion

        #region Get

        /// <summary>
        /// Returns every cost of the article in Position order, each with its name in the requested
        /// locale. Because of the left outer join, costs without a translation still appear.
        /// </summary>
        public static List<EventPaymentCostLocalization> GetEventPaymentCostLocalization(int ArticleID, string LocaleCode)
        {
            List<EventPaymentCostLocalization> result = new List<EventPaymentCostLocalization>();

            string ownerQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            try
            {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    SqlCommand myCommand = new SqlCommand("select epc.Id, epcl.Name from " + ownerQualifier + "LanraVexnews_EventPaymentCost epc left outer join " + ownerQualifier + "LanraVexnews_EventPaymentCostLocalization epcl on (epcl.CostId = epc.Id and epcl.LocaleCode = @LocaleCode) where epc.EventArticleID = @ArticleID order by Position asc", conn);
                    try
                    {
                        myCommand.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                        myCommand.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = LocaleCode;

                        SqlDataReader dr = myCommand.ExecuteReader();
                        try
                        {
                            if (dr.HasRows)
                            {
                                while (dr.Read())
                                {
                                    // A cost with no localization row has a DBNull Name, and its
                                    // ToString() gives an empty string, so untranslated costs come
                                    // back with Name equal to "". LocaleCode is copied from the
                                    // argument rather than read from the row.
                                    EventPaymentCostLocalization epcl = new EventPaymentCostLocalization
                                    {
                                        CostId = Convert.ToInt32(dr["Id"]),
                                        Name = dr["Name"].ToString(),
                                        LocaleCode = LocaleCode
                                    };

                                    result.Add(epcl);
                                }
                            }
                        }
                        finally
                        {
                            if (dr != null)
                            {
                                dr.Dispose();
                            }
                        }
                    }
                    finally
                    {
                        if (myCommand != null)
                        {
                            myCommand.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "EventsDataDB.GetEventPaymentCosts", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }
            return result;
        }

        /// <summary>
        /// Gets the EventPaymentCosts list.
        /// </summary>
        /// <param name="ArticleID">The Article ID.</param>
        /// <returns>List of EventPaymentCost</returns>
        public static List<EventPaymentCost> GetEventPaymentCosts(int ArticleID)
        {
            // The list stays empty when the article has no costs or when the query fails before
            // the first row is read.
            List<EventPaymentCost> result = new List<EventPaymentCost>();

            try
            {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand myCommand = new SqlCommand("exec " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnews_GetEventPaymentCost @ArticleID", conn))
                    {
                        myCommand.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;

                        using (SqlDataReader dr = myCommand.ExecuteReader())
                        {
                            if (dr.HasRows)
                            {
                                while (dr.Read())
                                {
                                    // Value is converted using the invariant culture and rounded
                                    // to two decimals with midpoints away from zero, so 12.345
                                    // becomes 12.35 and -12.345 becomes -12.35. Convert.ToByte
                                    // throws OverflowException for a Position outside 0–255. That
                                    // exception is logged, and the costs read before that row are
                                    // still returned.
                                    EventPaymentCost epc = new EventPaymentCost
                                    {
                                        Id = Convert.ToInt32(dr["Id"]),
                                        Name = dr["Name"].ToString(),
                                        Value = Math.Round(Convert.ToDecimal(dr["Value"], CultureInfo.InvariantCulture), 2, MidpointRounding.AwayFromZero),
                                        Position = Convert.ToByte(dr["Position"])
                                    };

                                    result.Add(epc);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "EventsDataDB.GetEventPaymentCosts", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }

            return result;
        }
        #endregion

        #region Delete

        /// <summary>
        /// Delete a EventPaymentCost.
        /// </summary>
        /// <param name="Id">The EventPaymentCost ID.</param>
        /// <param name="ArticleID">The Article ID.</param>
        public static void DeleteEventPaymentCosts(int Id, int ArticleID)
        {

            try
            {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The procedure receives both the cost ID and the article ID. The affected-row
                    // count from ExecuteNonQuery is discarded, so the caller learns neither
                    // whether a row was removed nor whether the call failed.
                    using (SqlCommand myCommand = new SqlCommand("exec " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnews_DeleteEventPaymentCost @Id, @ArticleID ", conn))
                    {
                        myCommand.Parameters.Add("@Id", SqlDbType.Int).Value = Id;
                        myCommand.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;

                        myCommand.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "EventsDataDB.DeleteEventPaymentCosts", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }

        }

        public static void DeleteEventPaymentCostsLocalization(int CostId, string LocaleCode)
        {
            try
            {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // Removes the name of one cost for one locale. As with the other deletes, the
                    // outcome is not reported to the caller.
                    using (SqlCommand myCommand = new SqlCommand("exec " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnews_DeleteEventPaymentCostLocalization @CostId, @LocaleCode", conn))
                    {
                        myCommand.Parameters.Add("@CostId", SqlDbType.Int).Value = CostId;
                        myCommand.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = LocaleCode;

                        myCommand.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "EventsDataDB.DeleteEventPaymentCostsLocalization", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }

        }

        #endregion

        #region Exists


        /// <summary>
        /// Checks if the DNN user is already registered for the event
        /// </summary>
        /// <param name="ArticleID">The Article ID.</param>
        /// <param name="RecurringID">The Recurring ID</param>
        /// <param name="Email">The Email</param>
        /// <returns>Boolean</returns>
        public static bool IsDNNUserAlreadyRegisteredByEmail(int ArticleID, int? RecurringID, string Email)
        {
            // This method has no try/catch, so connection or SQL errors propagate to the caller
            // instead of being logged.
            bool result = false;

            string ownerQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The RecurringID condition sits inside the subquery on EventUser. With
                // RecurringID = 5 it adds "RecurringID = @RecurringID"; with null it adds
                // "RecurringID is null", since "= NULL" never matches in SQL. The email is
                // compared with LIKE, so any % or _ in it acts as a wildcard.
                SqlCommand myCommand = new SqlCommand("select Id from " + ownerQualifier + "LanraVexNews_EventRegistration where EventArticleID = @ArticleID and Enabled = 1 AND EventUserID in (select EventUserID from " + ownerQualifier + "LanraVexNews_EventUser where Email like @Email " + (RecurringID.HasValue ? " and RecurringID = @RecurringID " : " and RecurringID is null") + ")", conn);
                try
                {
                    myCommand.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                    // The parameter is added only when the query text references it. Adding it
                    // unconditionally would leave an unused parameter, and in the null case there
                    // would be no value to bind.
                    if (RecurringID.HasValue)
                        myCommand.Parameters.Add("@RecurringID", SqlDbType.Int).Value = RecurringID;
                    myCommand.Parameters.Add("@Email", SqlDbType.NVarChar, 256).Value = Email;

                    // ExecuteScalar returns the first matching registration Id, or null when
                    // nothing matches. Convert.ToBoolean turns a nonzero Id such as 42 into true,
                    // and both null and an Id of 0 into false.
                    result = Convert.ToBoolean(myCommand.ExecuteScalar());
                }
                finally
                {
                    if (myCommand != null)
                    {
                        myCommand.Dispose();
                    }
                }
            }

            return result;
        }

        #endregion
    }
}
