/*
 * Custom-field lookups for a portal, run as parameterized SQL over connections from
 * QuasaRiaConnectionManager, with each table name prefixed by its owner-and-qualifier string. Each
 * method catches any exception, logs it with its own error code against the current portal
 * settings, and returns its default value. Callers therefore cannot tell a failed query from an
 * empty result.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DotNetNuke.Entities.Portals;
using EvriRen;

namespace EvriRen.Modules.LanraVexNews.CustomFields
{
    public static partial class CustomFieldsDB
    {
        /// <summary>
        /// Returns true only when a custom field with this token already exists in the given
        /// portal, and false when none does or when the query fails.
        /// </summary>
        public static bool CheckTokenAveilibility(string token, int PortalID)
        {
            string cleanToken = token.Trim().ToLower();
            if (
                cleanToken == "pane.title.UserNews" ||
                cleanToken == "pane.title.AdminNews" ||
                cleanToken == "pane.title.ChangeToReview" ||
                cleanToken == "pane.title.ContentControls" ||
                cleanToken == "pane.title.ControlTemplates"
                ) { return false; }
            Boolean rez = false;
            try
            {
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand("SELECT CASE WHEN EXISTS (SELECT * FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[dbo].[EasyDNNNewsCustomFields] WHERE [CustomFieldToken] = @cfToken AND [PortalID] = @PortalID ) THEN CAST (1 AS BIT ) ELSE CAST (0  AS BIT  ) END", cn))
                    {
                        // The query uses the token exactly as passed, not the trimmed, lowercased
                        // copy, so matching follows the column's collation.
                        cmd.Parameters.Add("@cfToken", SqlDbType.NVarChar, 250).Value = token;
                        cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                        // The CASE yields a BIT, which ExecuteScalar returns as a boolean;
                        // converting it to an int gives 1 when a row exists.
                        rez = Convert.ToInt32(cmd.ExecuteScalar()) == 1;

                    }
                }
            }
            catch (System.Exception exc)
            {
                DataAccess.LogException(exc, "ERROR IN CODE[200]", 1, PortalController.GetCurrentPortalSettings());
            }
            return rez;
        }

        /// <summary>
        /// Returns the portal's custom fields that have a row in the range-parent table, one
        /// distinct row per control type, field ID, name and token.
        /// </summary>
        public static DataSet GetRangeParentCustomFieldsByControlType(int PortalID)
        {
            // If an error occurs before Fill, the caller gets this DataSet with no tables, not an
            // empty "Range" table.
            DataSet myDataSet = new DataSet();
            String strOwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            try
            {
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand("SELECT DISTINCT [ControlTypeID],[EasyDNNNewsCustomFields].[CustomFieldsID],[CustomFieldName],[CustomFieldToken] FROM " + strOwnerAndQualifier + "[dbo].[EasyDNNNewsCustomFields] WITH (NOLOCK) INNER JOIN " + strOwnerAndQualifier + "[dbo].[EasyDNNNewsCustomFieldsRangParentType] ON [EasyDNNNewsCustomFields].[CustomFieldsID] = [EasyDNNNewsCustomFieldsRangParentType].[CustomFieldsID] WHERE [PortalID] = @PortalID", cn))
                    {
                        cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                        using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                        {
                            // Callers read the results from the table named "Range".
                            da.Fill(myDataSet, "Range");
                        }
                    }
                }
            }
            catch (System.Exception exc)
            {
                DataAccess.LogException(exc, "ERROR IN CODE[201]", 1, PortalController.GetCurrentPortalSettings());
            }
            return myDataSet;
        }

        /// <summary>
        /// Returns a two-element array holding [ControlTypeID, RangeID] as strings for one custom
        /// field in one portal.
        /// </summary>
        public static string[] GetRangeIDTypeByCFid(int PortalID, int CustomFieldID)
        {
            // Both elements stay null when no row matches or the query fails.
            string[] myArray = new string[2];
            String strOwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            try
            {
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand("SELECT [ControlTypeID],[RangeID] FROM  " + strOwnerAndQualifier + "[dbo].[EasyDNNNewsCustomFields] WITH (NOLOCK) INNER JOIN " + strOwnerAndQualifier + "[dbo].[EasyDNNNewsCustomFieldsRangParentType]  ON [EasyDNNNewsCustomFields].[CustomFieldsID] = [EasyDNNNewsCustomFieldsRangParentType].[CustomFieldsID] WHERE [PortalID] = @PortalID and [EasyDNNNewsCustomFields].[CustomFieldsID] = @CustomFieldsID", cn))
                    {
                        cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                        cmd.Parameters.Add("@CustomFieldsID", SqlDbType.Int).Value = CustomFieldID;
                        // SingleRow reads only the first match, so if a field has several
                        // range-parent rows, the others are ignored.
                        using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleRow))
                        {

                            if (dr.HasRows)
                            {
                                dr.Read();
                                myArray[0] = dr["ControlTypeID"].ToString();
                                // A DBNull column becomes an empty string here, not null.
                                myArray[1] = dr["RangeID"].ToString();
                            }
                        }
                    }
                }
            }
            catch (System.Exception exc)
            {
                DataAccess.LogException(exc, "ERROR IN CODE[202]", 1, PortalController.GetCurrentPortalSettings());
            }
            return myArray;
        }
    }
}
