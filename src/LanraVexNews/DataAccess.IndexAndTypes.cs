#define TRACE
using DotNetNuke.UI.Skins;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;


namespace EvriRen.Modules.LanraVexNews
{
  public static partial class DataAccess
  {
    /// <summary>
    /// Returns the Name column of every filter-category row for the portal. An unknown portal, or
    /// one with no rows, gives an empty list, never null.
    /// </summary>
    public static List<string> GetPortalFilterCategories(int portalId)
    {
      List<string> stringList = new List<string>();
      // The connection is used without an Open call here, so GetDBConnection must hand back a
      // connection that is already open.
      using (SqlConnection dbConnection = QuasaRiaConnectionManager.GetDBConnection())
      {
        using (SqlCommand sqlCommand = new SqlCommand("SELECT * FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "zenvelio_news_PortalFilterCategories WHERE PortalID=@PortalID", dbConnection))
        {
          sqlCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = portalId;
          using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader(CommandBehavior.SingleResult))
          {
            // Read() alone would also return false when there are no rows. This check only skips
            // the loop.
            if (sqlDataReader.HasRows)
            {
              while (sqlDataReader.Read())
                stringList.Add(sqlDataReader["Name"].ToString());
            }
          }
        }
      }
      return stringList;
    }

    /// <summary>
    /// Removes every filter category of the portal at once. Nothing is thrown when no rows match.
    /// </summary>
    public static void DeletePortalFilterCategories(int PortalID)
    {
      using (SqlConnection dbConnection = QuasaRiaConnectionManager.GetDBConnection())
      {
        using (SqlCommand sqlCommand = new SqlCommand("DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "zenvelio_news_PortalFilterCategories WHERE PortalID=@PortalID", dbConnection))
        {
          sqlCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
          sqlCommand.ExecuteNonQuery();
        }
      }
    }

    /// <summary>
    /// The rows land in a table named "ArticleGalleries_Settings". Callers look it up by that name,
    /// so renaming it breaks them.
    /// </summary>
    public static DataSet GetGaleriesSettingByArticleID(int ArticleID)
    {
      DataSet dataSet = new DataSet();
      using (SqlConnection dbConnection = QuasaRiaConnectionManager.GetDBConnection())
      {
        using (SqlCommand selectCommand = new SqlCommand("SELECT * FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "zenvelio_news_ArticleGalleries_Settings WHERE ArticleID=@ArticleID", dbConnection))
        {
          selectCommand.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
          using (SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(selectCommand))
            sqlDataAdapter.Fill(dataSet, "ArticleGalleries_Settings");
        }
      }
      return dataSet;
    }

    /// <summary>
    /// Returns false when there is no settings row, when IsDST is DBNull, or when its text is not
    /// "True" or "False". Missing or unreadable data therefore means no daylight saving.
    /// </summary>
    public static bool GetGeneralSetingDST(int PortalID)
    {
      bool result = false;
      using (SqlConnection dbConnection = QuasaRiaConnectionManager.GetDBConnection())
      {
        // TOP 1 keeps the result to a single value even if a portal has duplicate settings rows.
        using (SqlCommand sqlCommand = new SqlCommand("SELECT TOP 1 IsDST FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "zenvelio_news_GeneralSettings WHERE PortalID = @PortalID", dbConnection))
        {
          sqlCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
          // DBNull and null both become an empty string here, and TryParse of an empty string
          // fails and leaves result false.
          bool.TryParse(Convert.ToString(sqlCommand.ExecuteScalar()), out result);
        }
      }
      return result;
    }

    public static void DeleteIndexedArticle(int ArticleID)
    {
      using (SqlConnection dbConnection = QuasaRiaConnectionManager.GetDBConnection())
      {
        using (SqlCommand sqlCommand = new SqlCommand("DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "zenvelio_news_Articles_Indexed WHERE ArticleID=@ArticleID", dbConnection))
        {
          sqlCommand.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
          sqlCommand.ExecuteNonQuery();
        }
      }
    }

    /// <summary>
    /// A null PortalID clears the index for every portal. A value clears only articles whose
    /// category belongs to that portal.
    /// </summary>
    public static void DeleteAllIndexedArticles(int? PortalID)
    {
      try
      {
        string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
        using (SqlConnection dbConnection = QuasaRiaConnectionManager.GetDBConnection())
        {
          string sql = string.Empty;
          // The index rows hold no portal column, so the portal is reached through the article's
          // category.
          if (PortalID.HasValue)
            sql = "DELETE art FROM " + ownerAndQualifier + "zenvelio_news_Articles_Indexed art INNER JOIN  " + ownerAndQualifier + "zenvelio_news_Categories cat ON cat.CategoryID = art.ArticleCategoryID WHERE cat.PortalID=@PortalID";
          else
            sql = "DELETE FROM " + ownerAndQualifier + "zenvelio_news_Articles_Indexed";
          using (SqlCommand sqlCommand = new SqlCommand(sql, dbConnection))
          {
            // The parameter is added only in the portal branch, because the unfiltered statement
            // has no @PortalID placeholder.
            if (PortalID.HasValue)
              sqlCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
            sqlCommand.ExecuteNonQuery();
          }
        }
      }
      catch (Exception ex)
      {
        LogException(ex, "DataAccess => DeleteAllIndexedArticles()", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
      }
    }

    /// <summary>
    /// Overwrites any existing topic link for the article. If no article has that ID, nothing
    /// changes and no error is raised.
    /// </summary>
    public static void UpdateArticleTopicId(int ArticleID, int SimpleForumTopicId)
    {
      using (SqlConnection dbConnection = QuasaRiaConnectionManager.GetDBConnection())
      {
        using (SqlCommand sqlCommand = new SqlCommand("UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "zenvelio_news_Articles SET SimpleForumTopicId=@SimpleForumTopicId WHERE ArticleID=@ArticleID", dbConnection))
        {
          sqlCommand.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
          sqlCommand.Parameters.Add("@SimpleForumTopicId", SqlDbType.Int).Value = SimpleForumTopicId;
          sqlCommand.ExecuteNonQuery();
        }
      }
    }

    public sealed class ModeratePublished
    {
      public int PortalID { get; set; }

      public int UserID { get; set; }

      public int ArticleID { get; set; }

      public int NewsModuleID { get; set; }

      public bool Perm_EditAllCategores { get; set; }

      public bool AdminOrSuperUser { get; set; }

      public bool EditOnlyAsOwner { get; set; }

      public bool PermissionSettingsSource { get; set; }

      /// <summary>
      /// Null means no forced state. A value takes the state to be applied directly.
      /// </summary>
      public bool? ForceState { get; set; }
    }

    public class ModerateApproved
    {
      public int PortalID { get; set; }

      public int UserID { get; set; }

      public int ArticleID { get; set; }

      public int NewsModuleID { get; set; }

      public bool Perm_ViewAllCategores { get; set; }

      public bool AdminOrSuperUser { get; set; }

      public bool UserCanApprove { get; set; }

      public bool PermissionSettingsSource { get; set; }

      public bool? ForceState { get; set; }
    }

    public class AuthorInfo
    {
      public int UserId { get; set; }

      public int PortalId { get; set; }
    }

    public class Upgrade_Category_Temp
    {
      public int CategoryId { get; set; }

      public string Name { get; set; }

      public string Description { get; set; }
    }

    /// <summary>
    /// Adds the locale to the base category fields, giving one row per category and language.
    /// </summary>
    public class Upgrade_Category_Localization_Temp : DataAccess.Upgrade_Category_Temp
    {
      public string LocaleCode { get; set; }
    }
  }
}
