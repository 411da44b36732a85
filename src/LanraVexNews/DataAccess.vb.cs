/*
 * Runs SQL against the news module's tables for several jobs: listing and removing user and role
 * grants on articles, checking whether a user may edit an article, storing each module's main-news
 * sharing portal, logging social posts and a queue of pending ones, keeping category menu image
 * settings, and linking roles to articles as social groups. Each method gets its own connection
 * from QuasaRiaConnectionManager, puts the owner-and-qualifier prefix in front of every table
 * name, binds its inputs as typed parameters and disposes the command and connection before it
 * returns. No state is kept between calls. Read methods return a DataSet holding one named table,
 * or a typed list.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using DotNetNuke;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Framework;
using System.Data.SqlTypes;

namespace EvriRen.Modules.LanraVexNews
{
  
    public static partial class DataAccess
    {
        #region Retrive Articles at once
        /// <summary>
        /// Lists the users granted directly on one article, with their display name, first and last
        /// name and email, in a table named tblUsers. The inner join drops any grant row whose
        /// UserID has no matching row in Users. An article with no grants gives an empty result.
        /// </summary>
        public static DataSet GetUsersToArticle(int ArticleID)
        {
            DataSet ds = new DataSet();
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The prefix from GetOwnerAndQualifier is joined straight into the SQL text, so it
                // must end in whatever separator the table names need. Only ArticleID is a bound
                // parameter.
                using (SqlCommand cmd = new SqlCommand("SELECT t1.UserID,t2.DisplayName, t2.FirstName, t2.LastName, t2.Email  FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNNews_ArticlesToUsers t1 INNER JOIN " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "Users t2 ON t1.UserID = t2.UserID WHERE t1.ArticleID = @ArticleID", conn))
                {
                    cmd.Parameters.Add("@ArticleID", System.Data.SqlDbType.Int).Value = ArticleID;
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        // SqlDataAdapter.Fill opens the connection itself if it is closed and
                        // leaves it as it found it. The table name here is the key callers use to
                        // read ds.Tables.
                        da.Fill(ds, "tblUsers");
                    }
                }
            }
            return ds;
        }


        /// <summary>
        /// Works like GetUsersToArticle, but for role grants. It returns RoleID, RoleName and
        /// Description in a table named tblRoles, and drops grant rows that point at a missing
        /// role.
        /// </summary>
        public static DataSet GetRolesToArticle(int ArticleID)
        {
            DataSet ds = new DataSet();
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("SELECT t1.RoleID, t2.RoleName, t2.Description FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNNews_ArticlesToRoles t1 INNER JOIN " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "Roles t2 ON t1.RoleID = t2.RoleID WHERE t1.ArticleID = @ArticleID", conn))
                {
                    cmd.Parameters.Add("@ArticleID", System.Data.SqlDbType.Int).Value = ArticleID;
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        da.Fill(ds, "tblRoles");
                    }
                }
            }
            return ds;
        }
        #endregion

        #region Remove at Once
        /// <summary>
        /// Deletes the single grant pairing this user with this article. If no such row exists,
        /// nothing is deleted and no error is raised.
        /// </summary>
        public static void RemoveUserFromArticle(int ArticleID, int UserID)
        {
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNNews_ArticlesToUsers WHERE ArticleID = @ArticleID AND UserID = @UserID", conn))
                {
                    cmd.Parameters.Add("@ArticleID", System.Data.SqlDbType.Int).Value = ArticleID;
                    cmd.Parameters.Add("@UserID", System.Data.SqlDbType.Int).Value = UserID;
                    // The count of affected rows returned by ExecuteNonQuery is discarded, so
                    // callers can't tell whether a row was actually removed.
                    cmd.ExecuteNonQuery();
                }
            }

        }

        /// <summary>
        /// Does the same as RemoveUserFromArticle, but for the article-to-role link table, matched
        /// on both ArticleID and RoleID.
        /// </summary>
        public static void RemoveRoleFromArticle(int ArticleID, int RoleID)
        {
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNNews_ArticlesToRoles WHERE ArticleID = @ArticleID AND RoleID = @RoleID", conn ))
                {
                    cmd.Parameters.Add("@ArticleID", System.Data.SqlDbType.Int).Value = ArticleID;
                    cmd.Parameters.Add("@RoleID", System.Data.SqlDbType.Int).Value = RoleID;
                    cmd.ExecuteNonQuery();
                }
            }

        }


        /// <summary>
        /// Clears every role grant on the article in one statement. The user grants in
        /// EasyDNNNews_ArticlesToUsers are not touched.
        /// </summary>
        public static void RemoveAllRoleFromArticle(int ArticleID)
        {
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNNews_ArticlesToRoles WHERE ArticleID = @ArticleID", conn))
                {
                    cmd.Parameters.Add("@ArticleID", System.Data.SqlDbType.Int).Value = ArticleID;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Clears every direct user grant on the article. It is the user-side counterpart of
        /// RemoveAllRoleFromArticle, and role grants stay in place.
        /// </summary>
        public static void RemoveAllUserFromArticle(int ArticleID)
        {
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNNews_ArticlesToUsers WHERE ArticleID = @ArticleID", conn))
                {
                    cmd.Parameters.Add("@ArticleID", System.Data.SqlDbType.Int).Value = ArticleID;
                    cmd.ExecuteNonQuery();
                }
            }

        }
        #endregion

        #region Check Authorization
        /// <summary>
        /// Returns true only when the single value read back is exactly 1. The value is 1 when the
        /// user has a direct grant or belongs to at least one granted role.
        /// </summary>
        public static bool CanUserEditArticleByArticlePermission(int UserID, int ArticleID)
        {
            bool result = false;

            // Despite its name, ds holds the table-name prefix string, not a DataSet. It is used
            // three times in the query below.
            string ds = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The query returns a single row: 1 when either grant exists and 0 otherwise.
                // ExecuteScalar reads only the first column of that row.
                using(SqlCommand cmd = new SqlCommand("SELECT CASE WHEN EXISTS (SELECT ArticleID FROM " + ds + "EasyDNNNews_ArticlesToUsers WHERE ArticleID = @ArticleID AND UserID = @UserID) " +
                                                    " OR EXISTS " +
                                                    "(SELECT ArticleID FROM " + ds + "EasyDNNNews_ArticlesToRoles WHERE ArticleID = @ArticleID AND RoleID IN (SELECT RoleId FROM " + ds + "UserRoles WHERE UserId = @UserID)) THEN 1 ELSE 0 END", conn
                    ))
                {
                    cmd.Parameters.Add("@ArticleID", System.Data.SqlDbType.Int).Value = ArticleID;
                    cmd.Parameters.Add("@UserID", System.Data.SqlDbType.Int).Value = UserID;
                    // The cast to int assumes the CASE returns a non-null value, which it does even
                    // when no rows match (the value is 0).
                    result = ((int)cmd.ExecuteScalar() == 1);
                }
            }

            // Stays false unless the scalar read back was exactly 1. An exception from the query
            // propagates rather than returning false.
            return result;
        }
        #endregion
    
        #region Main News Portal Sharing

        /// <summary>
        /// Keeps at most one row per ModuleID through update-or-insert logic in one batch. If a row
        /// exists, its SharingPortalID is overwritten. Otherwise a new row is added.
        /// </summary>
        public static void InsertUpdateMainNewsPortalSharing(int ModuleID, int? SharingPortalID)
        {
            string ds = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The IF EXISTS check and the write run as one command, so the caller needs no
                // earlier lookup. Both branches reuse the same two parameters.
                using (SqlCommand cmd = new SqlCommand("IF EXISTS ( SELECT ModuleID FROM " + ds + "EasyDNNNews_MainNewsSharing WHERE ModuleID = @ModuleID ) " +
                                                            " UPDATE " + ds + "EasyDNNNews_MainNewsSharing " +
                                                            " SET SharingPortalID = @SharingPortalID  " +
                                                            " WHERE ModuleID = @ModuleID " +
                                                    " ELSE " +
                                                    " INSERT INTO " + ds + "EasyDNNNews_MainNewsSharing (ModuleID, SharingPortalID) VALUES (@ModuleID, @SharingPortalID) ", conn

                    ))
                {
                    cmd.Parameters.Add("@ModuleID", System.Data.SqlDbType.Int).Value = ModuleID;
                    // A null SharingPortalID is stored as SQL NULL through DBNull.Value, because a
                    // bare null in Value would not send a NULL to the server.
                    if (!SharingPortalID.HasValue)
                    {
                        cmd.Parameters.Add("@SharingPortalID", System.Data.SqlDbType.Int).Value = DBNull.Value;
                    }
                    else
                    {
                        cmd.Parameters.Add("@SharingPortalID", System.Data.SqlDbType.Int).Value = SharingPortalID;
                    }

                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Reads the sharing portal stored for a module, but only when it differs from the given
        /// PortalID. For example, if module 5 stores 2, calling with PortalID 2 returns null and
        /// calling with PortalID 0 returns 2.
        /// </summary>
        public static int? GetMainNewsSharingPortalID(int ModuleID, int PortalID)
        {
            int? result = null;

            string ds = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // A stored NULL also yields no row, because NULL <> @PortalID is never true in
                // SQL. So a module saved with a null sharing portal reads back as null here.
                using (SqlCommand cmd = new SqlCommand("SELECT SharingPortalID FROM " + ds + "EasyDNNNews_MainNewsSharing WHERE ModuleID = @ModuleID AND SharingPortalID <> @PortalID", conn
                    ))
                {
                    cmd.Parameters.Add("@ModuleID", System.Data.SqlDbType.Int).Value = ModuleID;
                    cmd.Parameters.Add("@PortalID", System.Data.SqlDbType.Int).Value = PortalID;

                    // ExecuteScalar returns null when no row matches and DBNull.Value when the
                    // first column is NULL. The check below maps both cases to a null result.
                    object answer = cmd.ExecuteScalar();

                    if (answer != null && answer != DBNull.Value)
                        result = Convert.ToInt32(answer);
                }
            }

            return result;
        }


        #endregion

        #region Social Network General
        /// <summary>
        /// Appends one row recording a social network post for an article. Nothing here checks for
        /// an earlier identical post. SocialNetwork and PostType are stored as plain integers
        /// without validation.
        /// </summary>
        public static void InsertSocialNetworkPostStatistic(int ArticleID, int? UserID, int SocialNetwork, string PostedToAccountID, string PostedToName, int PostType, DateTime PostDateTime)
        {
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("INSERT INTO " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNNews_SocialSharingStatistics (ArticleID, UserID, SocialNetwork, PostedTo_AccountID, PostedTo_Name, PostType, PostDateTime) " +
                                                        "VALUES (@ArticleID, @UserID , @SocialNetwork ,@PostedTo_AccountID ,@PostedTo_Name , @PostType , @PostDateTime) ", conn))
                {
                    cmd.Parameters.Add("@ArticleID", System.Data.SqlDbType.Int).Value = ArticleID;
                    // A null UserID is written as SQL NULL, so posts without a known user can
                    // still be logged.
                    if (UserID.HasValue)
                    {
                        cmd.Parameters.Add("@UserID", System.Data.SqlDbType.Int).Value = UserID.Value;
                    }
                    else
                    {
                        cmd.Parameters.Add("@UserID", System.Data.SqlDbType.Int).Value = System.DBNull.Value;
                    }

                    cmd.Parameters.Add("@SocialNetwork", System.Data.SqlDbType.Int).Value = SocialNetwork;
                    cmd.Parameters.Add("@PostType", System.Data.SqlDbType.Int).Value = PostType;
                    // The account id is sent as VarChar with size 250, while the name is NVarChar
                    // with size 350. Only the name keeps non-ASCII characters as Unicode.
                    cmd.Parameters.Add("@PostedTo_AccountID", System.Data.SqlDbType.VarChar, 250).Value = PostedToAccountID;
                    cmd.Parameters.Add("@PostedTo_Name", System.Data.SqlDbType.NVarChar, 350).Value = PostedToName;
                    // PostDateTime is stored as the given DateTime without any time zone
                    // conversion here.
                    cmd.Parameters.Add("@PostDateTime", System.Data.SqlDbType.DateTime).Value = PostDateTime;
                    cmd.ExecuteNonQuery();
                }
            }
        }
        #endregion

        #region Social Network Sharing Statistics
        /// <summary>
        /// Returns every logged post for one article in a table named tblData. The rows are ordered
        /// by PostID descending, so the highest PostID comes first.
        /// </summary>
        public static DataSet GetSocialSharingByArticle(int ArticleID)
        {
            DataSet ds = new DataSet();
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("SELECT PostID, ArticleID, UserID, SocialNetwork, PostedTo_AccountID, PostedTo_Name, PostType, PostDateTime  FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNNews_SocialSharingStatistics WHERE ArticleID = @ArticleID ORDER BY PostID DESC", conn))
                {
                    cmd.Parameters.Add("@ArticleID", System.Data.SqlDbType.Int).Value = ArticleID;
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        da.Fill(ds, "tblData");
                    }
                }
            }
            return ds;
        }

        #endregion

        #region Social Network Post Queue
        /// <summary>
        /// Adds one pending post to the queue table, keyed by news module, article and social
        /// network. GetSocialNetworkArticlesToPost reads the queue back, and
        /// RemoveSocialNetworkPostTemp clears it per article.
        /// </summary>
        public static void InsertSocialNetworkPostTemp(int NewsModuleID, int ArticleID, int SocialNetwork, int SocialGroupID, int SocialUserID)
        {
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("INSERT INTO " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNNews_SocialPostTemp (moduleId, ArticleID, SocialNetwork, SocialGroupID, SocialUserID) " +
                                                        "VALUES (@moduleId, @ArticleID , @SocialNetwork ,@SocialGroupID , @SocialUserID) ", conn))
                {
                    // The value from the NewsModuleID argument is stored in the moduleId column,
                    // which the queue reader joins to Modules.
                    cmd.Parameters.Add("@moduleId", System.Data.SqlDbType.Int).Value = NewsModuleID;
                    cmd.Parameters.Add("@ArticleID", System.Data.SqlDbType.Int).Value = ArticleID;
                    cmd.Parameters.Add("@SocialNetwork", System.Data.SqlDbType.Int).Value = SocialNetwork;
                    cmd.Parameters.Add("@SocialGroupID", System.Data.SqlDbType.Int).Value = SocialGroupID;
                    cmd.Parameters.Add("@SocialUserID", System.Data.SqlDbType.Int).Value = SocialUserID;

                    cmd.ExecuteNonQuery();
                }
            }
        }


        /// <summary>
        /// Removes every queued row for the article across all modules and networks, not just one
        /// network's entry.
        /// </summary>
        public static void RemoveSocialNetworkPostTemp(int ArticleID)
        {
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNNews_SocialPostTemp WHERE ArticleID = @ArticleID", conn))
                {
                    cmd.Parameters.Add("@ArticleID", System.Data.SqlDbType.Int).Value = ArticleID;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Reads only the Permalink column of the queued rows for an article. If the article has
        /// more than one queued row, more than one Permalink row is returned.
        /// </summary>
        public static DataSet GetSocialNetworkPostTemp(int ArticleID)
        {
            DataSet ds = new DataSet();
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("SELECT Permalink FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNNews_SocialPostTemp WHERE ArticleID = @ArticleID", conn))
                {
                    cmd.Parameters.Add("@ArticleID", System.Data.SqlDbType.Int).Value = ArticleID;
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        da.Fill(ds, "tblData");
                    }
                }
            }
            return ds;
        }

        /// <summary>
        /// Returns the whole queue with each row's PortalId, taken from the Modules table, in a
        /// table named tblToPost. The inner join leaves out queued rows whose moduleId has no row
        /// in Modules.
        /// </summary>
        public static DataSet GetSocialNetworkArticlesToPost()
        {
            DataSet ds = new DataSet();

            string DBOwner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // ORDER BY moduleId groups the rows by module, so a caller can handle all of one
                // module's posts together. The order within one module is not fixed.
                using (SqlCommand cmd = new SqlCommand("SELECT  t1.moduleId, t1.ArticleID, t1.SocialNetwork, t2.PortalId FROM " + DBOwner + "EasyDNNNews_SocialPostTemp t1 " +
                                                        " INNER JOIN " + DBOwner + "Modules t2 ON t1.moduleId = t2.ModuleID" +
                                                        " ORDER BY moduleId ", conn))
                {
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        da.Fill(ds, "tblToPost");
                    }
                }
            }


            return ds;
        }


        #endregion


        #region Menu Image Set
        /// <summary>
        /// Inserts a new image-size row for a module and category. Nothing here checks for an
        /// existing row, so a caller that may already have a row should use
        /// UpdateCategoryMenuImageSet instead.
        /// </summary>
        public static void AddCategoryMenuImageSet(int ModuleID, int CategoryID, int Width, int Height, int Created,string Resizing)
        {
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("INSERT INTO " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNNews_MenuCatImages (moduleId, CategoryID, width , height , created , resizing) " +
                                                        "VALUES (@moduleId, @CategoryID , @width , @height , @created , @Resizing) ", conn))
                {
                    cmd.Parameters.Add("@ModuleID", System.Data.SqlDbType.Int).Value = ModuleID;
                    cmd.Parameters.Add("@CategoryID", System.Data.SqlDbType.Int).Value = CategoryID;
                    cmd.Parameters.Add("@width", System.Data.SqlDbType.Int).Value = Width;
                    cmd.Parameters.Add("@height", System.Data.SqlDbType.Int).Value = Height;
                    // Created is an int bound as a Bit parameter, so it is written to a bit
                    // column.
                    cmd.Parameters.Add("@created", System.Data.SqlDbType.Bit).Value = Created;
                    // The resizing value is bound as NVarChar with a declared size of 15.
                    cmd.Parameters.Add("@Resizing", System.Data.SqlDbType.NVarChar, 15).Value = Resizing;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Overwrites width, height, created and resizing on the row matched by module and
        /// category. If no row matches, nothing is written. Unlike
        /// InsertUpdateMainNewsPortalSharing, there is no insert fallback.
        /// </summary>
        public static void UpdateCategoryMenuImageSet(int ModuleID, int CategoryID, int Width, int Height, int Created, string Resizing)
        {
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNNews_MenuCatImages SET width = @width , height = @height , created =  @created , resizing = @resizing WHERE moduleId = @moduleId AND CategoryID = @CategoryID" , conn))
                {
                    cmd.Parameters.Add("@ModuleID", System.Data.SqlDbType.Int).Value = ModuleID;
                    cmd.Parameters.Add("@CategoryID", System.Data.SqlDbType.Int).Value = CategoryID;
                    cmd.Parameters.Add("@width", System.Data.SqlDbType.Int).Value = Width;
                    cmd.Parameters.Add("@height", System.Data.SqlDbType.Int).Value = Height;
                    cmd.Parameters.Add("@created", System.Data.SqlDbType.Bit).Value = Created;
                    cmd.Parameters.Add("@Resizing", System.Data.SqlDbType.NVarChar, 15).Value = Resizing;
                    cmd.ExecuteNonQuery();
                }
            }
        }
        #endregion

        #region SocialGroups

        /// <summary>
        /// Builds a list of the roles the user holds in the given portal, keeping only roles that
        /// match the literal IsSystemRole, SecurityMode and Status filters in the query. If the
        /// user has no such roles, the list is empty, never null.
        /// </summary>
        public static List<NewsSocialSecurity> GetNewsSocialSecurityGroupsByUser(int portalId, int userId)
        {
            List<NewsSocialSecurity> result = new List<NewsSocialSecurity>();

            string DBOwner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("SELECT t2.RoleID, t2.RoleName, t2.Description FROM " + DBOwner + "Roles t2 INNER JOIN " +
                                                      DBOwner + "UserRoles p ON t2.RoleID = p.RoleID  INNER JOIN " +
                                                      DBOwner + "Users u ON p.UserID = u.UserID WHERE t2.IsSystemRole = 0 AND t2.SecurityMode = 0 AND t2.Status = 1 AND t2.PortalID = @PortalID AND u.UserID = @UserID", conn))
                {
                    cmd.Parameters.Add("@PortalID", System.Data.SqlDbType.Int).Value = portalId;
                    cmd.Parameters.Add("@UserID", System.Data.SqlDbType.Int).Value = userId;
                    // SingleResult tells the provider that only one result set is expected. The
                    // reader is disposed before the connection.
                    using(SqlDataReader sqlDataReader = cmd.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        // The HasRows check only skips the loop. Without it, Read would simply
                        // return false at once with the same outcome.
                        if (sqlDataReader.HasRows)
                        {
                            while (sqlDataReader.Read())
                            {
                                // RoleID is cast directly and needs a non-null int column.
                                // Convert.ToString turns a NULL RoleName or Description into an
                                // empty string rather than null.
                                result.Add(new NewsSocialSecurity
                                {
                                    RoleID = (int)sqlDataReader["RoleID"],
                                    RoleName = Convert.ToString(sqlDataReader["RoleName"]),
                                    Description = Convert.ToString(sqlDataReader["Description"])
                                });
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Uses the same role filter as GetNewsSocialSecurityGroupsByUser, then removes roles
        /// already linked to the article in EasyDNNNews_NewsSocialGroups. For example, a user in
        /// roles 3 and 7, with role 7 linked to article 10, gets only role 3 for article 10.
        /// </summary>
        public static DataSet GetnewsSocialSecurityAndArticleGroupsByUser(int PortalID, int UserID, int ArticleID)
        {
            DataSet result = new DataSet();

            string DBOwner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("SELECT t2.RoleID, t2.RoleName, t2.Description FROM " + DBOwner + "Roles t2 INNER JOIN " +
                                                      DBOwner + "UserRoles p ON t2.RoleID = p.RoleID  INNER JOIN " +
                                                      DBOwner + "Users u ON p.UserID = u.UserID WHERE t2.IsSystemRole = 0 AND t2.SecurityMode = 0 AND t2.Status = 1 AND t2.PortalID = @PortalID AND u.UserID = @UserID " +
                                                      "AND t2.RoleID NOT IN (SELECT t5.RoleID FROM " + DBOwner + "EasyDNNNews_NewsSocialGroups t5 WHERE t5.ArticleID = @ArticleID );", conn))
                {
                    cmd.Parameters.Add("@PortalID", System.Data.SqlDbType.Int).Value = PortalID;
                    cmd.Parameters.Add("@UserID", System.Data.SqlDbType.Int).Value = UserID;
                    cmd.Parameters.Add("@ArticleID", System.Data.SqlDbType.Int).Value = ArticleID;
                    // Unlike the list-returning method above, this one returns its rows as a
                    // DataSet table named tblData.
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        da.Fill(result, "tblData");
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Removes all social group links for the article. Calling this before a series of
        /// InsertNewsSocialGroupItem calls replaces the whole set of links.
        /// </summary>
        public static void RemoveAllnewsSocialGroupsByArticleID(int ArticleID)
        {
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNNews_NewsSocialGroups WHERE ArticleID = @ArticleID", conn))
                {
                    cmd.Parameters.Add("@ArticleID", System.Data.SqlDbType.Int).Value = ArticleID;
                    cmd.ExecuteNonQuery();
                }
            }
        }


        /// <summary>
        /// Adds one role-to-article social group link. Nothing here checks for an existing pair
        /// before inserting.
        /// </summary>
        public static void InsertNewsSocialGroupItem(int RoleID, int ArticleID )
        {
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("INSERT INTO " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNNews_NewsSocialGroups (RoleID, ArticleID) " +
                                                        "VALUES (@RoleID, @ArticleID) ", conn))
                {
                    cmd.Parameters.Add("@RoleID", System.Data.SqlDbType.Int).Value = RoleID;
                    cmd.Parameters.Add("@ArticleID", System.Data.SqlDbType.Int).Value = ArticleID;
                    cmd.ExecuteNonQuery();
                }
            }
        }
        #endregion

    }

}
