/*
 * Loads journal entries for a portal and tab module into a DataSet, narrowed to a caller-supplied
 * comma-separated list of journal ids and ordered newest first by Date. The three public loaders
 * build the same kind of query: each joins profile, post and the current user's vote, and the
 * profile and group variants add their own filters and joins. Each first asks IsDNN7OrAbove
 * whether to select the profile's LastModified column, then fills a table named Journal.
 */
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Users;
using EvriRen.Modules.LanraVexNews.FrameworkHelpers;

namespace EvriRen.Modules.LanraVexNews
{
	/// <summary>
	/// SocialMediaBoxDB
	/// </summary>
	public class SocialMediaBoxDB
	{
        /// <summary>
        /// Reads the platform version through DNNVersion.SafeDNNVersion and returns true only when
        /// that read succeeds and Major &gt;= 7, Minor &gt;= 0 and Revision &gt;= 1 all hold; a
        /// failed read yields false.
        /// </summary>
        private static bool IsDNN7OrAbove()
        {
            int Major, Minor, Build, Revision;
            bool isChecked = DNNVersion.SafeDNNVersion(out Major, out Minor, out Build, out Revision);
            if (isChecked && Major >= 7 && Minor >= 0 && Revision >= 1) return true;
            else return false;
        }
        // one of above DNN 7.1 added LastModified to the journal view
        public static DataSet Journal_ListForSummary(int PortalID, int ModuleId, int CurrentUserId, string JournalIds)
        {
            // Prepended to every table name and to the Split_csv function in the query text, so
            // all object names resolve under the configured owner and qualifier.
            string prefix = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            DataSet ds = new DataSet();
            // Decides whether ProfileLastModified appears in the result; when false the column is
            // absent, so readers of the returned table must not assume it exists.
            bool isDNN7OrAbove = IsDNN7OrAbove();
            // The using block disposes the connection once Fill returns; Fill itself opens a
            // closed connection for the read and closes it again.
            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // Journal rows are kept only when their JournalId is among the items Split_csv
                // produces from @JournalIds and they match the portal and tab module. Profile,
                // post and vote are LEFT joined, so a journal without them keeps null columns, and
                // the vote join only picks the current user's vote. UserDisplayName is LastName, a
                // space, then FirstName; for example, 'Lee' and 'Ana' give 'Lee Ana'.
                string q =
                    @"SELECT " + prefix + @"Journal.*, 
                                " + prefix + @"Profile.LastName + ' ' + " + prefix + @"Profile.FirstName As UserDisplayName,
                                " + (isDNN7OrAbove ? prefix + @"Profile.LastModified As ProfileLastModified, " : "") + @"
                                " + prefix + @"Profile.Photo As ProfilePhoto, " + prefix + @"Vote.VoteUp, " + prefix + @"Vote.UserID As VoteUserID
                          FROM " + prefix + @"Journal
                            LEFT JOIN " + prefix + @"Profile ON (" + prefix + @"Journal.ProfileId=" + prefix + @"Profile.ProfileId)
                            LEFT JOIN " + prefix + @"Post ON (" + prefix + @"Journal.JournalId = " + prefix + @"Post.JournalId)
                            LEFT JOIN " + prefix + @"Vote ON (" + prefix + @"Journal.JournalId = " + prefix + @"Vote.JournalId AND " + prefix + @"Vote.UserID = @CurrentUser )
                            INNER JOIN " + prefix + @"Split_csv(@JournalIds, ',') On (" + prefix + @"Journal.JournalId = Item)
                          WHERE " + prefix + @"Journal.PortalId=@Portal AND " + prefix + @"Journal.TabModuleId=@Module
                          ORDER BY ""Date"" DESC";
                SqlCommand command = new SqlCommand(q, connection);
                command.Parameters.Add("@Portal", SqlDbType.Int).Value = PortalID;
                command.Parameters.Add("@Module", SqlDbType.Int).Value = ModuleId;
                command.Parameters.Add("@CurrentUser", SqlDbType.Int).Value = CurrentUserId;
                // Sized to 1000 characters, so an id list such as '12,15,40' passes whole while a
                // longer list is cut at that size before the query sees it.
                command.Parameters.Add("@JournalIds", SqlDbType.NVarChar, 1000).Value = JournalIds;
                SqlDataAdapter da = new SqlDataAdapter(command);
                // Results land in ds.Tables["Journal"]; when no rows match, that table is empty
                // and the method does not return null.
                da.Fill(ds, "Journal");
            }
            return ds;
        }
        // one of above DNN 7.1 added LastModified to the journal view
        public static DataSet Journal_ListForProfile(int ProfileId, int PortalID, int ModuleId, int CurrentUserId, string JournalIds)
        {
		    string prefix = QuasaRiaConnectionManager.GetOwnerAndQualifier();
		    DataSet ds = new DataSet();
            bool isDNN7OrAbove = IsDNN7OrAbove();
            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
		    {
			    // Unlike the summary query, Profile is INNER joined and the WHERE adds
			    // Journal.ProfileId = @ProfileId, so only that profile's entries that have an
			    // existing profile row come back.
			    string q = 
				    @"SELECT " + prefix + @"Journal.*, 
                                " + prefix + @"Profile.LastName + ' ' + " + prefix + @"Profile.FirstName As UserDisplayName,
                                " + (isDNN7OrAbove ? prefix + @"Profile.LastModified As ProfileLastModified, " : "") + @"
                                " + prefix + @"Profile.Photo As ProfilePhoto, 
                                " + prefix + @"Vote.VoteUp, " + prefix + @"Vote.UserID As VoteUserID
					    FROM " + prefix + @"Journal
						    INNER JOIN " + prefix + @"Profile ON (" + prefix + @"Journal.ProfileId=" + prefix + @"Profile.ProfileId)
						    LEFT JOIN " + prefix + @"Post ON (" + prefix + @"Journal.JournalId = " + prefix + @"Post.JournalId)
                            LEFT JOIN " + prefix + @"Vote ON (" + prefix + @"Journal.JournalId = " + prefix + @"Vote.JournalId AND " + prefix + @"Vote.UserID = @CurrentUser )
                            INNER JOIN " + prefix + @"Split_csv(@JournalIds, ',') On (" + prefix + @"Journal.JournalId = Item)
                        WHERE " + prefix + @"Journal.ProfileId = @ProfileId 
                            AND " + prefix + @"Journal.PortalId=@Portal AND " + prefix + @"Journal.TabModuleId=@Module
					    ORDER BY ""Date"" DESC";
                SqlCommand command = new SqlCommand(q, connection);
                command.Parameters.Add("@ProfileId", SqlDbType.Int).Value = ProfileId;
                command.Parameters.Add("@Portal", SqlDbType.Int).Value = PortalID;
                command.Parameters.Add("@Module", SqlDbType.Int).Value = ModuleId;
                command.Parameters.Add("@CurrentUser", SqlDbType.Int).Value = CurrentUserId;
                command.Parameters.Add("@JournalIds", SqlDbType.NVarChar, 1000).Value = JournalIds;
			    SqlDataAdapter da = new SqlDataAdapter(command);
			    da.Fill(ds,"Journal");
            }
		    return ds;
	    }
        // one of above DNN 7.1 added LastModified to the journal view
        public static DataSet Journal_ListForGroup(int GroupId, int PortalID, int ModuleId, int CurrentUserId, string JournalIds)
        {
		    string prefix = QuasaRiaConnectionManager.GetOwnerAndQualifier();
		    DataSet ds = new DataSet();
            bool isDNN7OrAbove = IsDNN7OrAbove();
            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
		    {
			    // Adds an INNER join to GroupUser on the journal's GroupId, filtered by
			    // gu.CommunityUserId = @GroupId and RelationshipType 2, and returns GroupName,
			    // plus IsOwner as GroupIsOwner; a journal with no such GroupUser row is dropped.
			    string q = 
				    @"SELECT " + prefix + @"Journal.*, 
                            " + prefix + @"Profile.LastName + ' ' + " + prefix + @"Profile.FirstName As UserDisplayName,
                                " + (isDNN7OrAbove ? prefix + @"Profile.LastModified As ProfileLastModified, " : "") + @"
                                " + prefix + @"Profile.Photo As ProfilePhoto, 
                            gu.GroupName As GroupName, gu.IsOwner As GroupIsOwner, " 
                                + prefix + @"Vote.VoteUp, " + prefix + @"Vote.UserID As VoteUserID
					    FROM " + prefix + @"Journal
						    INNER JOIN " + prefix + @"Profile ON (" + prefix + @"Journal.ProfileId=" + prefix + @"Profile.ProfileId)
                            INNER JOIN " + prefix + @"GroupUser gu ON (" + prefix + @"Journal.GroupId=gu.GroupId)
						    LEFT JOIN " + prefix + @"Post ON (" + prefix + @"Journal.JournalId = " + prefix + @"Post.JournalId)
                            LEFT JOIN " + prefix + @"Vote ON (" + prefix + @"Journal.JournalId = " + prefix + @"Vote.JournalId AND " + prefix + @"Vote.UserID = @CurrentUser )
                            INNER JOIN " + prefix + @"Split_csv(@JournalIds, ',') On (" + prefix + @"Journal.JournalId = Item)
                        WHERE
                            gu.CommunityUserId=@GroupId AND gu.RelationshipType=2
                            AND " + prefix + @"Journal.PortalId=@Portal AND " + prefix + @"Journal.TabModuleId=@Module
					    ORDER BY ""Date"" DESC";
                SqlCommand command = new SqlCommand(q, connection);
                // The GroupId argument is compared with gu.CommunityUserId, not with
                // Journal.GroupId.
                command.Parameters.Add("@GroupId", SqlDbType.Int).Value = GroupId;
                command.Parameters.Add("@Portal", SqlDbType.Int).Value = PortalID;
                command.Parameters.Add("@Module", SqlDbType.Int).Value = ModuleId;
                command.Parameters.Add("@CurrentUser", SqlDbType.Int).Value = CurrentUserId;
                command.Parameters.Add("@JournalIds", SqlDbType.NVarChar, 1000).Value = JournalIds;
			    SqlDataAdapter da = new SqlDataAdapter(command);
			    da.Fill(ds,"Journal");
            }
		    return ds;
	    }
    }
}
