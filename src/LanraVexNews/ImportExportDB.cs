/*
 * Reads one portal's GUID and administrator role id from the platform Portals table into a small
 * holder object.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Modules;

namespace EvriRen.Modules.LanraVexNews
{
    public partial class ImportExportDB
    {
        /// <summary>
        /// Holder filled by getDnnPortalSettings. AdministratorRoleID stays -1 when the column is
        /// NULL.
        /// </summary>
        public class DnnPortalSetting
        {
            public DnnPortalSetting()
            {
                AdministratorRoleID = -1;
            }

            private Guid _GUID;

            public Guid GUID
            {
                get { return _GUID; }
                set { _GUID = value; }
            }

            private int _administratorRoleID;

            public int AdministratorRoleID
            {
                get { return _administratorRoleID; }
                set { _administratorRoleID = value; }
            }
        }

        /// <summary>
        /// Returns null when no Portals row has the id or the query throws; the error is logged
        /// first.
        /// </summary>
        public static DnnPortalSetting getDnnPortalSettings(int portalId)
        {
            DnnPortalSetting portalInfo = null;

            try
            {
                using (SqlConnection sqlconn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand sqlcomm = new SqlCommand("SELECT GUID, AdministratorRoleID FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "Portals WHERE PortalId = @PortalId", sqlconn))
                    {
                        sqlcomm.Parameters.Add("@PortalId", SqlDbType.Int).Value = portalId;
                        // SingleRow asks the provider for only the first row of the result.
                        using (SqlDataReader dr = sqlcomm.ExecuteReader(CommandBehavior.SingleRow))
                        {
                            if (dr.HasRows)
                            {
                                dr.Read();
                                portalInfo = new DnnPortalSetting();
                                // GUID is cast straight to Guid, so a NULL there throws and ends
                                // in the catch.
                                portalInfo.GUID = (Guid)dr["GUID"];
                                if (dr["AdministratorRoleID"] != DBNull.Value)
                                    portalInfo.AdministratorRoleID = Convert.ToInt32(dr["AdministratorRoleID"]);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                portalInfo = null;
                DataAccess.LogException(ex, "LanraVexNews :: Get Portal Settings", 1, PortalController.GetCurrentPortalSettings());
            }

            return portalInfo;
        }
    }
}
