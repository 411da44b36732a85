/*
 * Stores and reads the rows that tie news articles and galleries to security keys or roles. It
 * also keeps the tags and categories a module instance or portal filters on, and the links from
 * categories to a news module or a redirect target. Every method gets its own connection from
 * QuasaRiaConnectionManager, puts the owner-and-qualifier prefix in front of each table name,
 * binds all caller values as typed parameters, and disposes the connection before returning. Read
 * methods return either a list or a DataSet whose single table has a fixed name that callers look
 * up. Some insert and delete methods catch and log every exception, while the rest let failures
 * reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using System.Web.Security;
using System.Web;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;

namespace EvriRen.Modules.LanraVexNews
{
public static partial class DataAccess
{
 
/// <summary>
/// Adds one key row for an article with no check for an existing identical pair, so a repeated call
/// stores whatever the table's own constraints allow. Exceptions propagate here, unlike the gallery
/// inserts below.
/// </summary>
public static void InsertNewsSocialSecurity(int ArticleID, string SecurityKey)
{
    // ExecuteNonQuery needs an open connection and none is opened in this method, so it relies on
    // GetDBConnection returning one already open. The using block disposes it on every path,
    // including when the command throws.
    using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
    {
        // The qualifier goes straight in front of the table name, so the table used follows
        // whatever owner and prefix the connection manager reports.
        string query = @"INSERT INTO" + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNnewsNewsSocialSecurity(ArticleID,SecurityKey)VALUES(@ArticleID,@SecurityKey)";
          
        using (SqlCommand command = new SqlCommand(query, connection))
        {
       
            command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
            // Declared as NVarChar with size 50, so a longer key is cut to 50 characters when the
            // parameter is sent.
            command.Parameters.Add("@SecurityKey", SqlDbType.NVarChar, 50).Value = SecurityKey;
          
            command.ExecuteNonQuery();
        }
    }
}

/// <summary>
/// Removes every key row for the article in one statement. An article with no rows is a no-op and
/// raises nothing.
/// </summary>
public static void RemoveAllNewsSocialSecurity(int ArticleID)
{
    using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
    {
        string query = @"DELETE FROM" + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNnewsNewsSocialSecurity WHERE ArticleID=@ArticleID";
          
        using (SqlCommand command = new SqlCommand(query, connection))
        {
       
            command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
          
            command.ExecuteNonQuery();
        }

    }

}
/// <summary>
/// Returns the keys in whatever order the server yields them, since the query has no ORDER BY. An
/// article with no rows gives an empty list, never null.
/// </summary>
public static List<string> GetnewsSocialSecurityByArticle(int ArticleID)
{ 
    List<string> data = new List<string>();

    using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
    {
        string query = @"SELECT SecurityKey
		FROM" + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNnewsNewsSocialSecurity WHERE ArticleID=@ArticleID";

        using (SqlCommand command = new SqlCommand(query, connection))
        {
            command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;

            // SingleResult tells the provider that only one result set is expected, which matches
            // the single SELECT.
            using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.SingleResult))
            {
                // The while loop alone already stops on an empty reader, so this check only skips
                // work and does not change the result.
                if (reader.HasRows)
                {
                    {
                        while (reader.Read())
                        {

                            // DBNull.ToString returns an empty string, so a NULL key shows up as
                            // "" in the list rather than being skipped.
                            data.Add(reader["SecurityKey"].ToString());                          
                        }
                    }

                }

            }

        }

    }
    return data;
}
/// <summary>
/// Gallery form of the key insert. Any failure, including a failed connection, is logged and
/// swallowed, so the caller cannot tell whether the row was written.
/// </summary>
public static void InsertGallerySecurity(int GalleryID, string SecurityKey)
{
    try
    {
        using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
        {
            string query = @"INSERT INTO" + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNnewsGallerySecurity(GalleryID,SecurityKey)VALUES(@GalleryID,@SecurityKey)";

            using (SqlCommand command = new SqlCommand(query, connection))
            {

                command.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                command.Parameters.Add("@SecurityKey", SqlDbType.NVarChar, 50).Value = SecurityKey;

                command.ExecuteNonQuery();
            }
        }
    }
    catch (Exception ex)
    {
        // The label names the method so log entries can be traced back here. The current portal
        // settings are read at the moment of failure and passed with the exception.
        LogException(ex, "DataAccess.cs,InsertGallerySecurity", 1, PortalController.GetCurrentPortalSettings());
    }
}

/// <summary>
/// Removes all key rows for the gallery. Errors are logged and swallowed as in the insert, so a
/// failed delete leaves the old keys in place without notice.
/// </summary>
public static void DeleteGallerySecurity(int GalleryID)
{

    try
    {
        using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
        {
            string query = @"DELETE FROM" + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNnewsGallerySecurity WHERE GalleryID=@GalleryID";

            using (SqlCommand command = new SqlCommand(query, connection))
            {

                command.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;

                command.ExecuteNonQuery();
            }

        }
    }
    catch (Exception ex)
    {
        LogException(ex, "DataAccess.cs,DeleteGallerySecurity", 1, PortalController.GetCurrentPortalSettings());
    }

}
/// <summary>
/// Links a gallery to a role ID, which is kept in a separate table from the string keys. Errors are
/// logged, not thrown.
/// </summary>
public static void InsertGallerySocialGroupSecurity(int GalleryID,int RoleID)
{
    try
    {
        using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
        {
            string query = @"INSERT INTO" + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNnewsGallerySocialGroupSecurity(GalleryID,RoleID)VALUES(@GalleryID,@RoleID)";

            using (SqlCommand command = new SqlCommand(query, connection))
            {

                command.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                command.Parameters.Add("@RoleID", SqlDbType.Int).Value = RoleID;

                command.ExecuteNonQuery();
            }
        }
    }
    catch (Exception ex)
    {
        LogException(ex, "DataAccess.cs,InsertGallerySocialGroupSecurity", 1, PortalController.GetCurrentPortalSettings());
    }
}

/// <summary>
/// Unlike its insert counterpart, this delete has no try/catch, so database errors propagate to the
/// caller.
/// </summary>
public static void DeleteGallerySocialGroupSecurity(int GalleryID)
{

    using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
    {
        string query = @"DELETE FROM" + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNnewsGallerySocialGroupSecurity WHERE GalleryID=@GalleryID";

        using (SqlCommand command = new SqlCommand(query, connection))
        {

            command.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;

            command.ExecuteNonQuery();
        }

    }

}




/// <summary>
/// Only the InstanceModuleID column is tested. Rows written by InsertPortalFilterTagByInstance are
/// keyed by PortalID and are cleared through RemoveAllFilterTagsByPortal.
/// </summary>
public static void RemoveAllFilterTagsByInstance(int InstanceModuleID)
{
    using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
    {
        string query = @"DELETE FROM" + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNnewsFilterTags WHERE InstanceModuleID=@InstanceModuleID";

        using (SqlCommand command = new SqlCommand(query, connection))
        {

            command.Parameters.Add("@InstanceModuleID", SqlDbType.Int).Value = InstanceModuleID;

            command.ExecuteNonQuery();
        }

    }

}
/// <summary>
/// The inner join drops filter rows whose TagID has no matching row in the tags table. The result
/// therefore holds only tags that still exist, together with their names.
/// </summary>
public static DataSet GetAllFilterTagsByInstance(int InstanceModuleID)
{ 
    DataSet data = new DataSet();

    // Read once and reused for both table names in the join.
    string q=QuasaRiaConnectionManager.GetOwnerAndQualifier();
    using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
        {
            string query = @"SELECT FT.InstanceModuleID, FT.TagID, T.TagName
FROM "+q+@"EasyDNNnewsTags AS T INNER JOIN
"+q+@"EasyDNNnewsFilterTags AS FT ON T.TagID = FT.TagID WHERE FT.InstanceModuleID=@InstanceModuleID";

      
            using (SqlCommand command = new SqlCommand(query, connection))
         {
               command.Parameters.Add("@InstanceModuleID", SqlDbType.Int).Value = InstanceModuleID;

         
                using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                {
                    // Fill opens the connection itself if it is closed and restores its prior
                    // state afterwards. Rows land in a table named "Tags", which callers index by
                    // that name.
                    adapter.Fill(data,"Tags");
                }
            }

        }
   return data;
}
public static DataSet GetAllFilterTagsByTagIDList(string TagIDList)
{ 
    DataSet data = new DataSet();

    using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
        {
            using (SqlCommand command = new SqlCommand())
            {
                List<string> tagParameters = new List<string>();
                // A null list is treated as empty. Split then yields one empty entry, which fails
                // parsing, so no parameter is added.
                foreach (string tagId in (TagIDList ?? string.Empty).Split(','))
                {
                    int parsedTagId;
                    if (int.TryParse(tagId.Trim(), out parsedTagId))
                    {
                        // Names are numbered by the count of accepted entries, not by position in
                        // the input, so skipped entries leave no gaps in the numbering.
                        string parameterName = "@TagID" + tagParameters.Count;
                        tagParameters.Add(parameterName);
                        command.Parameters.Add(parameterName, SqlDbType.Int).Value = parsedTagId;
                    }
                }

                // With no valid IDs the clause becomes IN (NULL), which matches no row, so the
                // result is an empty "Data" table instead of a syntax error from an empty list.
                // Duplicate IDs only add parameters with equal values, and IN still matches each
                // row once.
                string query = @"SELECT T.TagName, FT.InstanceModuleID, FT.TagID
FROM "+QuasaRiaConnectionManager.GetOwnerAndQualifier()+@"EasyDNNnewsTags AS T INNER JOIN
"+QuasaRiaConnectionManager.GetOwnerAndQualifier()+@"EasyDNNnewsFilterTags AS FT ON T.TagID = FT.TagID
WHERE FT.TagID IN (" + (tagParameters.Count > 0 ? string.Join(",", tagParameters) : "NULL") + ")";

                // Text and connection are set only after the loop because the IN list depends on
                // how many parameters were added.
                command.CommandText = query;
                command.Connection = connection;
         
                using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                {
                    adapter.Fill(data,"Data");
                }
            }
        }

        
    
   return data;
}


/// <summary>
/// Adds a tag filter for one module instance without setting PortalID, so these rows are found by
/// the instance queries. Errors are logged, not thrown.
/// </summary>
public static void InsertFilterTagByInstance(int InstanceModuleID, int TagID)
{
    try
    {
        using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
        {
            string query = @"INSERT INTO" + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNnewsFilterTags(InstanceModuleID,TagID)VALUES(@InstanceModuleID,@TagID)";

            using (SqlCommand command = new SqlCommand(query, connection))
            {

                command.Parameters.Add("@InstanceModuleID", SqlDbType.Int).Value = InstanceModuleID;
                command.Parameters.Add("@TagID", SqlDbType.Int).Value = TagID;

                command.ExecuteNonQuery();
            }
        }
    }
    catch (Exception ex)
    {
        LogException(ex, "DataAccess.cs,InsertFilterTagByInstance", 1, PortalController.GetCurrentPortalSettings());
    }
}

/// <summary>
/// Portal counterpart of RemoveAllFilterTagsByInstance, matching on PortalID only. Unlike the
/// portal insert, it throws on database errors.
/// </summary>
public static void RemoveAllFilterTagsByPortal(int FilterPortalID)
{
    using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
    {
        string query = @"DELETE FROM" + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNnewsFilterTags WHERE PortalID=@PortalID";

        using (SqlCommand command = new SqlCommand(query, connection))
        {

            command.Parameters.Add("@PortalID", SqlDbType.Int).Value = FilterPortalID;

            command.ExecuteNonQuery();
        }

    }

}
/// <summary>
/// Same join as the instance query but filtered on PortalID, so filter rows whose tag no longer
/// exists are again left out.
/// </summary>
public static DataSet GetAllFilterTagsByPortal(int FilterPortalID)
{ 
    DataSet data = new DataSet();
    string q=QuasaRiaConnectionManager.GetOwnerAndQualifier();
    using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
        {
            string query = @"SELECT FT.InstanceModuleID, FT.TagID, T.TagName
FROM "+q+@"EasyDNNnewsTags AS T INNER JOIN
"+q+@"EasyDNNnewsFilterTags AS FT ON T.TagID = FT.TagID WHERE FT.PortalID=@PortalID";

      
            using (SqlCommand command = new SqlCommand(query, connection))
         {
               command.Parameters.Add("@PortalID", SqlDbType.Int).Value = FilterPortalID;

         
                using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                {
                    adapter.Fill(data,"Tags");
                }
            }

        }
   return data;
}


/// <summary>
/// Writes only PortalID and TagID and leaves InstanceModuleID to the table's default, so these rows
/// are read and cleared through the portal methods. Errors are logged and swallowed.
/// </summary>
public static void InsertPortalFilterTagByInstance(int FilterPortalID, int TagID)
{
    try
    {
        using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
        {
            string query = @"INSERT INTO" + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNnewsFilterTags(PortalID,TagID)VALUES(@PortalID,@TagID)";

            using (SqlCommand command = new SqlCommand(query, connection))
            {

                command.Parameters.Add("@PortalID", SqlDbType.Int).Value = FilterPortalID;
                command.Parameters.Add("@TagID", SqlDbType.Int).Value = TagID;

                command.ExecuteNonQuery();
            }
        }
    }
    catch (Exception ex)
    {
        LogException(ex, "DataAccess.cs,InsertPortalFilterTagByInstance", 1, PortalController.GetCurrentPortalSettings());
    }
}



/// <summary>
/// Links a category in a source module to the module and tab that show its news. There is no
/// duplicate check and no try/catch.
/// </summary>
public static void SaveCategoryNewsLink(int sourceModuleId, int categoryId, int newsModuleId, int newsModuleTabId)
{
    using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
    {
        // Columns and values are paired by position in this statement, so adding a column means
        // extending both lists and adding a matching parameter.
        String query = @"INSERT INTO" + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNNewsCategoryNewsLink(
																sourceModuleId,
																categoryId,
																newsModuleId,
																newsModuleTabId)
												VALUES	(@sourceModuleId,
																@categoryId,
																@newsModuleId,
																@newsModuleTabId)";

        using (SqlCommand command = new SqlCommand(query, connection))
        {
            command.Parameters.Add("@sourceModuleId", SqlDbType.Int).Value = sourceModuleId;
            command.Parameters.Add("@categoryId", SqlDbType.Int).Value = categoryId;
            command.Parameters.Add("@newsModuleId", SqlDbType.Int).Value = newsModuleId;
            command.Parameters.Add("@newsModuleTabId", SqlDbType.Int).Value = newsModuleTabId;
            command.ExecuteNonQuery();
        }

    }

}

/// <summary>
/// Portal-wide form with the same shape, keyed by source portal and stored in its own table.
/// </summary>
public static void SavePortalCategoryNewsLink(int sourcePortalId, int categoryId, int newsModuleId, int newsModuleTabId)
{
    using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
    {
        String query = @"INSERT INTO" + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNnewsPortalCategoryNewsLink(
																sourcePortalId,
																categoryId,
																newsModuleId,
																newsModuleTabId)
												VALUES	(@sourcePortalId,
																@categoryId,
																@newsModuleId,
																@newsModuleTabId)";

        using (SqlCommand command = new SqlCommand(query, connection))
        {
            command.Parameters.Add("@sourcePortalId", SqlDbType.Int).Value = sourcePortalId;
            command.Parameters.Add("@categoryId", SqlDbType.Int).Value = categoryId;
            command.Parameters.Add("@newsModuleId", SqlDbType.Int).Value = newsModuleId;
            command.Parameters.Add("@newsModuleTabId", SqlDbType.Int).Value = newsModuleTabId;
            command.ExecuteNonQuery();
        }

    }

}
/// <summary>
/// Stores the redirect target for a category. The arguments come as module then tab, while the
/// columns list tab then module. The bindings below map by parameter name, so newsModuleTabId lands
/// in redirectTabId and newsModuleId in redirectModuleId.
/// </summary>
public static void SaveCategoryRedirectNewsLink(int sourceModuleId, int categoryId, int newsModuleId, int newsModuleTabId)
{
    using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
    {
        String query = @"INSERT INTO" + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNNewsCategoryRedirectNewsLink(moduleId,
																categoryId,
																redirectTabId,
																redirectModuleId)
												VALUES	(@moduleId,
																@categoryId,
																@redirectTabId,
																@redirectModuleId)";

        using (SqlCommand command = new SqlCommand(query, connection))
        {
            // This table's key column is moduleId, not sourceModuleId as in the news link table,
            // which is why DelCategoryRedirectNewsLinksByModuleID filters on moduleId.
            command.Parameters.Add("@moduleId", SqlDbType.Int).Value = sourceModuleId;
            command.Parameters.Add("@categoryId", SqlDbType.Int).Value = categoryId;
            command.Parameters.Add("@redirectTabId", SqlDbType.Int).Value = newsModuleTabId;
            command.Parameters.Add("@redirectModuleId", SqlDbType.Int).Value = newsModuleId;
            command.ExecuteNonQuery();
        }

    }

}

/// <summary>
/// Portal form of the redirect link, with the same tab-before-module mapping of the last two
/// arguments.
/// </summary>
public static void SavePortalCategoryRedirectNewsLink(int sourcePortalId, int categoryId, int newsModuleId, int newsModuleTabId)
{
    using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
    {
        String query = @"INSERT INTO" + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNnewsPortalCategoryRedirectNewsLink(
																sourcePortalId,
																categoryId,
																redirectTabId,
																redirectModuleId)
												VALUES	(@sourcePortalId,
																@categoryId,
																@redirectTabId,
																@redirectModuleId)";

        using (SqlCommand command = new SqlCommand(query, connection))
        {
            command.Parameters.Add("@sourcePortalId", SqlDbType.Int).Value = sourcePortalId;
            command.Parameters.Add("@categoryId", SqlDbType.Int).Value = categoryId;
            command.Parameters.Add("@redirectTabId", SqlDbType.Int).Value = newsModuleTabId;
            command.Parameters.Add("@redirectModuleId", SqlDbType.Int).Value = newsModuleId;
            command.ExecuteNonQuery();
        }

    }

}
/// <summary>
/// Clears the links SaveCategoryNewsLink created for one source module. Portal links sit in a
/// separate table and need DelCategoryNewsLinksByPortalID.
/// </summary>
public static void DelCategoryNewsLinksByModuleID(int moduleId)
{
    using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
    {
        string query = @"DELETE FROM" + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNNewsCategoryNewsLink WHERE sourceModuleId=@sourceModuleId";

        using (SqlCommand command = new SqlCommand(query, connection))
        {

            command.Parameters.Add("@sourceModuleId", SqlDbType.Int).Value = moduleId;

            command.ExecuteNonQuery();
        }

    }

}

/// <summary>
/// Clears every portal-level news link for the given portal. A portal with no rows is a no-op.
/// </summary>
public static void DelCategoryNewsLinksByPortalID(int portalId)
{
    using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
    {
        string query = @"DELETE FROM" + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNnewsPortalCategoryNewsLink WHERE sourcePortalId=@sourcePortalId";

        using (SqlCommand command = new SqlCommand(query, connection))
        {

            command.Parameters.Add("@sourcePortalId", SqlDbType.Int).Value = portalId;

            command.ExecuteNonQuery();
        }

    }

}
/// <summary>
/// Matches on moduleId, the column SaveCategoryRedirectNewsLink fills from its sourceModuleId
/// argument.
/// </summary>
public static void DelCategoryRedirectNewsLinksByModuleID(int moduleId)
{
    using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
    {
        string query = @"DELETE FROM" + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNNewsCategoryRedirectNewsLink WHERE moduleId=@moduleId";

        using (SqlCommand command = new SqlCommand(query, connection))
        {

            command.Parameters.Add("@moduleId", SqlDbType.Int).Value = moduleId;

            command.ExecuteNonQuery();
        }

    }

}

/// <summary>
/// Clears the portal-level redirect links written by SavePortalCategoryRedirectNewsLink for this
/// portal.
/// </summary>
public static void DelCategoryRedirectNewsLinksByPortalID(int portalId)
{
    using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
    {
        string query = @"DELETE FROM" + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNnewsPortalCategoryRedirectNewsLink WHERE sourcePortalId=@sourcePortalId";

        using (SqlCommand command = new SqlCommand(query, connection))
        {

            command.Parameters.Add("@sourcePortalId", SqlDbType.Int).Value = portalId;

            command.ExecuteNonQuery();
        }

    }

}
/// <summary>
/// Returns every column of the portal's categories in a table named "X", ordered by ParentID so
/// rows sharing a parent come together. Within one ParentID the order is not fixed, and SQL
/// Server's ascending sort puts NULL ParentID rows first.
/// </summary>
public static DataSet GetAllCategoriesByPortalAndSortByParent(int PortalID)
{
    DataSet data = new DataSet();

    using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
    {
        string query = @"SELECT *
		FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNnewsNewsCategories
		WHERE PortalID=@PortalID
	   ORDER BY ParentID
        ";

        using (SqlCommand command = new SqlCommand(query, connection))
        {
            command.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;

            using (SqlDataAdapter adapter = new SqlDataAdapter(command))
            {
                adapter.Fill(data, "X");
            }
        }

    }
    return data;
}


public static DataSet GetLogoImageFromDB(int ActiveTabID)
{
    DataSet dataSet = new DataSet();

    using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
    {
        string query = @"SELECT PortalLogo 
		FROM" + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNnewsNewsCategories WHERE PortalID=@ID";

        using (SqlCommand command = new SqlCommand(query, connection))
        {
       
            command.Parameters.Add("@ID", SqlDbType.Int).Value = ActiveTabID;

            using (SqlDataAdapter adapter = new SqlDataAdapter(command))
            {
                adapter.Fill(dataSet, "LogoData");
            }
        }
    }
    return dataSet;
}
/// <summary>
/// Adds a category to a portal's filter set. Errors are logged and swallowed, so a failed insert
/// still returns normally.
/// </summary>
public static void InsertPortalFilterCategory(int PortalID, int CategoryID)
{
    try
    {
        using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
        {
            string query = @"INSERT INTO " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNNewsPortalFilterCategory(PortalID,CategoryID)VALUES(@PortalID,@CategoryID)";

            using (SqlCommand command = new SqlCommand(query, connection))
            {

                command.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                command.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;

                command.ExecuteNonQuery();
            }
        }
    }
    catch (Exception ex)
    {
        LogException(ex, "DataAccess.cs,InsertPortalFilterCategory", 1, PortalController.GetCurrentPortalSettings());
    }
}

}
}
