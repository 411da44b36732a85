/*
 * Reads and writes the module's SQL Server tables for tags, tag-to-article links, article
 * categories, archived article versions, gallery pictures and category lists. Every method opens
 * its own connection from QuasaRiaConnectionManager and prefixes each table name with
 * GetOwnerAndQualifier(). Caller values go in as typed parameters, except the history column list,
 * which is rebuilt as bracketed identifiers before it is put into the SQL text. Tag maintenance
 * chains calls: UpdateNewTagName can call AddNewTag, repoint link rows and then call DeleteNewTag.
 * Most methods let database exceptions propagate; only AddNewTag and AddLanraVexNewsTagsItems
 * catch them and log them.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Web;
namespace EvriRen.Modules.LanraVexNews
{ 
    /// <summary>
    /// Data access functionality
    /// </summary>
    public static partial class DataAccess
    {  /// <summary>
        /// Delete the categories of this article
        /// </summary>
        public static void DeleteArticleCategories(int ArticleID)
        {
            // Removes every category link row for the article in one statement; rows in the
            // category table are left alone.
            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand command = new SqlCommand("DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnews_articlecategories WHERE ArticleID = @ArticleID", connection))
                {
                    command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                    // No Open call is made on the connection, so ExecuteNonQuery only succeeds if
                    // GetDBConnection returns an already open connection; the same holds for every
                    // ExecuteScalar and ExecuteReader call in this class.
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Reports whether any link row still references the tag, for example after
        /// DeleteTagsItemsByArticleIDAndTagID has removed one link.
        /// </summary>
        public static bool ExistsTagInItemsTable(int TagID)
        {
            bool result = false;
            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The CASE casts both branches to int, so the scalar is a boxed Int32 and the
                // (int) unboxing below cannot fail on type; EXISTS also means the query always
                // returns exactly one row.
                using (SqlCommand command = new SqlCommand("SELECT CASE WHEN EXISTS (SELECT * FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + 
                    "LanraVexnews_tags_items WHERE TagID = @TagID) THEN CAST(1 AS int) ELSE CAST(0 AS int) END", connection))
                {
                    command.Parameters.Add("@TagID", SqlDbType.Int).Value = TagID;
                    result = ((int)command.ExecuteScalar()) == 1;
                }
            }
            return result;
        }

        /// <summary>
        /// Add a tag and return the new tag ID
        /// </summary>
        public static int AddNewTag(int PortalID, string Name)
        {
            // Name.Trim() runs before any try block, so a null Name throws NullReferenceException,
            // while an empty or whitespace-only name returns 0 without touching the database.
            if (string.IsNullOrEmpty(Name.Trim()))
            {
                return 0;
            }

            int returnTagID = 0;
            
            try
            {
                string OwnerQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // Both statements run in one batch, so SCOPE_IDENTITY() refers to the row
                    // inserted just above, and the SELECT returns that new TagID as the scalar.
                    // Every row created here is marked Localized 'E', which is the only value the
                    // paging queries below list.
                    using (SqlCommand command = new SqlCommand(
                        "INSERT INTO " + OwnerQualifier + "LanraVexnews_tags (PortalID, Name, Localized) VALUES (@PortalID, @Name, 'E' ); " + 
                        "SELECT " + OwnerQualifier + "LanraVexnews_tags.[TagID] FROM " + 
                        OwnerQualifier + "LanraVexnews_tags WHERE [TagID] = SCOPE_IDENTITY()"
                        , connection))
                    {
                        command.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                        command.Parameters.Add("@Name", SqlDbType.NVarChar, 50).Value = Name.Trim();
                        // Convert.ToInt32 converts whatever numeric type the identity column comes
                        // back as, so no exact boxed type is assumed.
                        returnTagID = Convert.ToInt32(command.ExecuteScalar());
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged with the declaring type's name and the current portal
                // settings, and is not rethrown. The method then returns 0, so callers cannot tell
                // a database failure from a blank name.
                LogException(ex, System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name, 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }
            return returnTagID;
        }

        /// <summary>
        /// Inserts one article-to-tag link row with no duplicate check here; whether a second
        /// identical row is accepted depends on the table's constraints.
        /// </summary>
        public static void AddLanraVexNewsTagsItems(int ArticleID, int TagID)
        {
            try
            {
                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand command = new SqlCommand(
                        "INSERT INTO " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnews_tags_items (ArticleID, TagID) VALUES (@ArticleID, @TagID); "
                        , connection))
                    {
                        command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                        command.Parameters.Add("@TagID", SqlDbType.Int).Value = TagID;
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so the method returns normally even when no
                // link row was written.
                LogException(ex, System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name, 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Removes only the link between this article and this tag; the tag row itself stays, even
        /// when no other article uses it.
        /// </summary>
        public static void DeleteTagsItemsByArticleIDAndTagID(int ArticleID, int TagID)
        {
            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand command = new SqlCommand("DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnews_tags_items " +
                    "WHERE ArticleID = @ArticleID AND TagID = @TagID", connection))
                {
                    command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                    command.Parameters.Add("@TagID", SqlDbType.Int).Value = TagID;
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Update a tag name, optionally merging it with a tag of the same name
        /// </summary>
        public static int UpdateNewTagName(int TagID, string Name, int CountNumber, string Localized, int PortalId, bool meregeTags = false)
        {
            // Return codes: -1 when the trimmed name is blank and nothing runs; 0 once the rename
            // batch has run; 1 only after a merge has repointed link rows.
            int returnValue = -1;
            // Name.Trim() on a null Name throws NullReferenceException here, before any SQL runs.
            if (!string.IsNullOrEmpty(Name.Trim()))
            {
                string OwnerQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The UPDATE touches a row only if portal, TagID and Localized all match and
                    // the stored name differs, so renaming to the same name changes nothing. The
                    // UPDATE returns no result set, which makes the trailing SELECT 0 the first
                    // result set. ExecuteScalar therefore yields 0 whenever the batch runs,
                    // whether or not a row was updated.
                    using (SqlCommand command = new SqlCommand(
                        "UPDATE " + OwnerQualifier + "LanraVexnews_tags SET Name = @Name WHERE " + OwnerQualifier + "LanraVexnews_tags.PortalID = @PortalID AND " +
                        "[TagID] = @TagID AND [Localized] = @Localized AND [Name] <> @Name; " + 
                        "SELECT 0;"
                        , connection))
                    {
                        command.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalId;
                        command.Parameters.Add("@TagID", SqlDbType.Int).Value = TagID;
                        // No size is given for @Localized, so the provider infers the NVarChar
                        // length from the string value.
                        command.Parameters.Add("@Localized", SqlDbType.NVarChar).Value = Localized;
                        command.Parameters.Add("@Name", SqlDbType.NVarChar, 50).Value = Name.Trim();
                        returnValue = (int)command.ExecuteScalar();
                    }
                }
            }

            //Si existe otro tag con este nuevo nombre
            if (returnValue == 0)
            {
                // Because returnValue is 0 after every non-blank rename, this branch depends only
                // on meregeTags. Without it the method returns 0 after the rename alone.
                if (meregeTags)
                {
                    // AddNewTag always inserts a new Localized 'E' row with the trimmed name and
                    // returns its identity. It returns 0 on failure, in which case nothing is
                    // repointed and the method still returns 0.
                    int newTagID = AddNewTag(PortalId, Name.Trim());

                    //Actualizo los tagsItem, reemplazando el tag a borrar por el tag que si existe
                    if (newTagID != 0)
                    {
                        string OwnerQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                        using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                        {
                            // Repoints every link row of the old TagID to the new one, across all
                            // articles and with no portal filter. For example, with TagID 7 and
                            // newTagID 42, all items tagged 7 become tagged 42.
                            using (SqlCommand command = new SqlCommand("UPDATE " + OwnerQualifier + "LanraVexnews_tags_items SET TagID = @TagIDNew WHERE TagID = @TagID"
                                , connection))
                            {
                                command.Parameters.Add("@TagIDNew", SqlDbType.Int).Value = newTagID;
                                command.Parameters.Add("@TagID", SqlDbType.Int).Value = TagID;
                                command.ExecuteNonQuery();
                                returnValue = 1;
                            }
                        }

                        // Runs only after the link rows have been repointed, so when the old tag
                        // is deleted no item row still references its TagID.
                        DeleteNewTag(TagID);
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Deletes every row in the tags table with this TagID, whatever its Localized value; link
        /// rows in the items table are not touched here.
        /// </summary>
        public static void DeleteNewTag(int TagID)
        {
            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand command = new SqlCommand("DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnews_tags WHERE TagID = @TagID" 
                    , connection))
                {
                    command.Parameters.Add("@TagID", SqlDbType.Int).Value = TagID;
                    command.ExecuteNonQuery();
                }
            } 
        }

        /// <summary>
        /// Returns one page of the portal's Localized 'E' tags, ordered by name, in a table named
        /// "tags". Each row carries TotalItemsNumber, its count of link rows.
        /// </summary>
        public static DataSet GetAllNewTags(int PortalID, int maximumRows, int startRowIndex)
        {
            System.Data.DataSet dataset = new System.Data.DataSet();
            string OwnerQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The LEFT JOIN keeps tags that have no link rows, and for those TotalItemsNumber
                // comes back as DBNull rather than 0, so readers must handle null. ROW_NUMBER is
                // computed after the portal and Localized filter, so page bounds count only the
                // rows that are listed.
                using (SqlCommand command = new SqlCommand("SELECT * FROM (SELECT ROW_NUMBER() OVER (ORDER BY Tags.Name ASC) AS RowNumber, Tags.TagID, Tags.PortalID, Tags.Name, Tags.Localized, TotalItems.TotalItemsNumber FROM " + 
                    OwnerQualifier + "LanraVexnews_tags as Tags LEFT JOIN (SELECT COUNT(" +
                    OwnerQualifier + "LanraVexnews_tags_items.[TagID]) as TotalItemsNumber, TagID FROM " +
                    OwnerQualifier + "LanraVexnews_tags_items GROUP BY TagID) as TotalItems ON Tags.TagID = TotalItems.TagID where Tags.PortalID = @PortalID AND " + 
                    "Localized = 'E') as PagedTags WHERE RowNumber BETWEEN @RowBoundStart AND @RowBoundEnd ORDER BY RowNumber", connection))
                {
                    command.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    // startRowIndex is zero based, while ROW_NUMBER starts at 1. For example,
                    // startRowIndex 20 with maximumRows 10 gives bounds 21 to 30, the third page
                    // of ten.
                    command.Parameters.Add("@RowBoundStart", SqlDbType.Int).Value = startRowIndex + 1;
                    command.Parameters.Add("@RowBoundEnd", SqlDbType.Int).Value = startRowIndex + maximumRows;
                    using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                    {
                        adapter.Fill(dataset, "tags");
                    }
                }
            }
            return dataset;
        }

        /// <summary>
        /// Counts the same rows GetAllNewTags pages over (this portal, Localized 'E'), so the
        /// result can serve as the total for its paging. The row and index arguments do not affect
        /// the count.
        /// </summary>
        public static int GetAllNewTagsTotalTags(int PortalID, int maximumRows, int startRowIndex)
        {
            int result = 0;
            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand command = new SqlCommand(
                    "SELECT COUNT([TagID]) as totalTags FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnews_tags where PortalID = @PortalID AND " +
                    "Localized = 'E'"
                    , connection))
                {
                    command.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    // COUNT always returns one int row, so the unboxing cast holds even when the
                    // portal has no tags (result 0).
                    result = (int)command.ExecuteScalar();
                }
            }
            return result;
        }

        /// <summary>
        /// Returns every tags-table row sharing this TagID, one per Localized value, ordered by
        /// Localized, in a table named "tags". An unknown TagID yields an empty table.
        /// </summary>
        public static DataSet GetAllLocalizedLangByTag(int TagID)
        {
            System.Data.DataSet dataset = new System.Data.DataSet();
            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand command = new SqlCommand("SELECT Name, Localized FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnews_tags WHERE TagID = @TagID" +
                    " ORDER BY Localized", connection))
                {
                    command.Parameters.Add("@TagID", SqlDbType.Int).Value = TagID;
                    using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                    {
                        adapter.Fill(dataset, "tags");
                    }
                }
            }
            return dataset;
        }

        public static int GetArticleTagsCount(int ArticleID)
        {
            string OwnerQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            int returnTagsNumber = 0;
            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The INNER JOIN skips link rows whose TagID has no tag row, and counts a link
                // once per tag row sharing that TagID. For example, an article with two links, one
                // pointing to a tag stored under two Localized values, gives 3.
                using (SqlCommand command= new SqlCommand(
                    "SELECT COUNT(Tags.[TagID]) as TagsNumber" + 
                    " FROM " + OwnerQualifier + "LanraVexnews_tags AS Tags INNER JOIN " + OwnerQualifier + "LanraVexnews_tags_items AS TagsItems" +
                    " ON Tags.[TagID] = TagsItems.[TagID] " +
                    " WHERE TagsItems.[ArticleID] = @ArticleID"
                    , connection))
                {
                    command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                    returnTagsNumber = (int)command.ExecuteScalar();
                }
            }

            return returnTagsNumber;
        }

        /// <summary>
        /// Returns one archive article by ID
        /// </summary>
        public static DataSet GetOneArchiveArticle(int HistoryEntryID)
        {
            // Returns all columns of the matching history row in a table named "articles"; an
            // unknown HistoryEntryID yields an empty table, not null.
            System.Data.DataSet dataset = new System.Data.DataSet();
            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand command = new SqlCommand("SELECT * FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnews_history WHERE [HistoryEntryID] = @HistoryEntryID", connection))
                {
                    command.Parameters.Add("@HistoryEntryID", SqlDbType.Int).Value = HistoryEntryID;
                    using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                    {
                        adapter.Fill(dataset, "articles");
                    }
                }
            }
            return dataset;
        }

        /// <summary>
        /// Deletes one archive article by ID
        /// </summary>
        public static void DeleteOneArchiveArticle(int HistoryEntryID)
        {
            // Removes the single archived version only; the live article and other versions of it
            // are untouched.
            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand command = new SqlCommand("DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnews_history WHERE [HistoryEntryID] = @HistoryEntryID", connection))
                {
                    command.Parameters.Add("@HistoryEntryID", SqlDbType.Int).Value = HistoryEntryID;
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Returns archived articles for one article
        /// </summary>
        public static DataSet GetArchiveArticles(int ArticleID, string archistory)
        {
            System.Data.DataSet dataset = new System.Data.DataSet();
            // The column names supplied by the caller cannot be sent as parameters, so they are
            // rebuilt as bracketed identifiers before being joined into the SELECT text.
            string columnList = BuildHistoryColumnList(archistory);
            if (columnList == null)
            {
                // An invalid or blank column list returns a DataSet with no tables at all. Callers
                // looking up Tables["articles"] then get null rather than an empty table.
                return dataset;
            }
            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // Versions come back newest first, by LastModifiedDate.
                using (SqlCommand command = new SqlCommand("SELECT " + columnList + " FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnews_history WHERE [ArticleID] = @ArticleID ORDER BY [LastModifiedDate] DESC", connection))
                {
                    command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                    using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                    {
                        adapter.Fill(dataset, "articles");
                    }
                }
            }
            return dataset;
        }

        /// <summary>
        /// Turns a comma separated list of column names into a list of quoted identifiers
        /// </summary>
        private static string BuildHistoryColumnList(string columns)
        {
            // Returns null for null or whitespace input and for any empty entry, which
            // GetArchiveArticles treats as "run no query".
            if (string.IsNullOrWhiteSpace(columns))
            {
                return null;
            }
            List<string> quoted = new List<string>();
            foreach (string item in columns.Split(','))
            {
                string name = item.Trim();
                // A lone "*" is kept bare so that SELECT * stays possible; it cannot be combined
                // with brackets.
                if (name == "*")
                {
                    quoted.Add(name);
                    continue;
                }
                // An already bracketed name is unwrapped first, so it is not wrapped twice. For
                // example, "[Body]" becomes "Body" and ends up as "[Body]" again.
                if (name.Length > 1 && name.StartsWith("[") && name.EndsWith("]"))
                {
                    name = name.Substring(1, name.Length - 2);
                }
                // Empty names end the whole list, not just the entry. For example, "Title,,Body"
                // and "[]" both return null.
                if (name.Length == 0)
                {
                    return null;
                }
                // Each closing bracket is doubled, T-SQL's escape inside a bracketed identifier.
                // For example, "Title, a]b" becomes "[Title], [a]]b]", so the whole entry stays a
                // single identifier.
                quoted.Add("[" + name.Replace("]", "]]") + "]");
            }
            return string.Join(", ", quoted);
        }

        /// <summary>
        /// Returns all articles categories IDs
        /// </summary>
        public static List<String> GetArticleCategories(int ArticleID)
        {
            // The INNER JOIN drops link rows whose category no longer exists in the category
            // table. IDs come back as strings via ToString(); an article with no categories yields
            // an empty list, never null.
            string OwnerQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            List<String> categoriesList = new List<String>();
            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand command = new SqlCommand(
                    "SELECT Categories.[CategoryID] FROM " + OwnerQualifier + "LanraVexnews_articlecategories AS ArticleCategories" +
                    " INNER JOIN " + OwnerQualifier + "LanraVexnews_stories_cat AS Categories ON ArticleCategories.[CategoryID] = Categories.[CategoryID] " +
                    " WHERE ArticleCategories.[ArticleID] = @ArticleID"
                    , connection))
                {
                    command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                    using (SqlDataReader dr = command.ExecuteReader(System.Data.CommandBehavior.SingleResult))
                    {
                        if (dr.HasRows)
                        {
                            while (dr.Read())
                            {
                                // A DBNull CategoryID would become an empty string here instead of
                                // throwing.
                                categoriesList.Add(dr["CategoryID"].ToString());
                            }
                        }
                    }
                }
            }

            return categoriesList;
        }

        /// <summary>
        /// Returns all articles categories IDs
        /// </summary>
        public static List<int> GetArticleCategorieIDs(int articleId)
        {
            // Runs the same query as GetArticleCategories but keeps the IDs as integers.
            string OwnerQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            List<int> categoriesList = new List<int>();
            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand command = new SqlCommand(
                    "SELECT Categories.[CategoryID] FROM " + OwnerQualifier + "LanraVexnews_articlecategories AS ArticleCategories" +
                    " INNER JOIN " + OwnerQualifier + "LanraVexnews_stories_cat AS Categories ON ArticleCategories.[CategoryID] = Categories.[CategoryID] " +
                    " WHERE ArticleCategories.[ArticleID] = @ArticleID"
                    , connection))
                {
                    command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = articleId;
                    using (SqlDataReader dr = command.ExecuteReader(System.Data.CommandBehavior.SingleResult))
                    {
                        if (dr.HasRows)
                        {
                            while (dr.Read())
                            {
                                // Unboxing with (int) requires CategoryID to arrive as a SQL int;
                                // any other numeric type, or DBNull, throws InvalidCastException.
                                categoriesList.Add((int)dr["CategoryID"]);
                            }
                        }
                    }
                }
            }

            return categoriesList;
        }

        /// <summary>
        /// Returns the galleries of a category
        /// </summary>
        public static System.Data.DataSet GetCatGalleriesByUserID(int CategoryID, bool ByUserID, int UserID)
        {
            System.Data.DataSet returndataset = new System.Data.DataSet();
            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                string sqlString = "";
                // ByUserID only adds the owner filter; UserID has no effect when it is false.
                if (ByUserID)
                {
                    sqlString = "SELECT GalleryName, GalleryID FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnews_galleries WHERE CategoryID = @CategoryID" +
                    " AND OwnerID = @UserID";
                }
                else
                {
                    sqlString = "SELECT GalleryName, GalleryID FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnews_galleries WHERE CategoryID = @CategoryID";
                }
                using (SqlCommand command = new SqlCommand(sqlString, connection))
                {
                    command.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                    // @UserID is added in both cases, but only the ByUserID query text refers to
                    // it.
                    command.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                    using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                    {
                        adapter.Fill(returndataset, "galleriesOfCategory");
                    }
                }
            }
            return returndataset;
        }

        /// <summary>
        /// Deletes one image of a gallery
        /// </summary>
        public static void DeleteImage(int PictureID)
        {
            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // Removes only the picture's database row by PictureID.
                using (SqlCommand command = new SqlCommand("DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnews_pictures WHERE PictureID = @PictureID", connection))
                {
                    command.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Returns the number of images in a gallery
        /// </summary>
        public static int GetNumberOfImages(int GalleryID)
        {
            int returnValue = 0;
            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // COUNT returns one int row even for an unknown gallery, so the unboxing cast
                // holds and the result is 0.
                using (SqlCommand command= new SqlCommand("SELECT COUNT([PictureID]) as totalImages FROM " +
                    QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnews_pictures WHERE GalleryID = @GalleryID"
                    , connection))
                {
                    command.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                    returnValue = (int)command.ExecuteScalar();
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Returns the gallery categories in the module
        /// </summary>
        public static System.Data.DataSet GetGalleryCategories(int PortalID)
        {
            System.Data.DataSet dataset = new System.Data.DataSet();
            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // AND binds tighter than OR, so the condition reads: own portal, or portal -1 with
                // bit 4 set in shareable, and either way Cat_Val must be 4. For example, a portal
                // -1 row with shareable 5 is listed, while one with shareable 2 is not.
                using (SqlCommand command = new SqlCommand("SELECT * FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnews_stories_cat WHERE Cat_Val = 4 AND (PortalID = @PortalID OR PortalID = -1 and (shareable & Cast(4 as smallint))<>0)" +
                    " ORDER BY Cat_order, CategoryID", connection))
                {
                    command.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                    {
                        adapter.Fill(dataset, "categories");
                    }
                }
            }
            return dataset;
        }

        /// <summary>
        /// Returns all the news categories  (all content types) in the module
        /// </summary>
        public static System.Data.DataSet GetNewsCategoriesAll(int PortalID)
        {
            System.Data.DataSet dataset = new System.Data.DataSet();
            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // Includes the portal's own categories of any Cat_Val, plus portal -1 categories
                // with any of bits 1, 2 or 4 set in shareable. For example, shareable 8 or 0
                // leaves a portal -1 row out.
                using (SqlCommand command = new SqlCommand("SELECT * FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() +
                    "LanraVexnews_stories_cat WHERE (PortalID = @PortalID OR PortalID = -1 and (shareable & Cast(1 as smallint))<>0 OR " +
                "PortalID = -1 and (shareable & Cast(2 as smallint))<>0 OR PortalID = -1 and (shareable & Cast(4 as smallint))<>0 ) " +
                    "ORDER BY Cat_order, CategoryID", connection))
                {
                    command.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                    {
                        adapter.Fill(dataset, "categories");
                    }
                }
            }
            return dataset;
        }

        /// <summary>
        /// Returns all the news categories  (all content types) in the module with it's posicion in the list
        /// </summary>
        public static DataSet GetNewsCategoriesAllPosition(int PortalID)
        {
            DataSet dataset = new DataSet();
            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // Uses the same filter and order as GetNewsCategoriesAll. position is numbered
                // from 1 over the filtered rows only, so with three visible categories positions
                // run 1, 2, 3 regardless of CategoryID gaps.
                using (SqlCommand command = new SqlCommand("SELECT ROW_NUMBER() OVER(ORDER BY Cat_order, CategoryID) AS position, CategoryID, Cat_Val, Cat_Name, Cat_Description, Cat_Order FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() +
                    "LanraVexnews_stories_cat WHERE (PortalID = @PortalID OR PortalID = -1 and (shareable & Cast(1 as smallint))<>0 OR " +
                "PortalID = -1 and (shareable & Cast(2 as smallint))<>0 OR PortalID = -1 and (shareable & Cast(4 as smallint))<>0 ) " +
                    "ORDER BY Cat_order, CategoryID", connection))
                {
                    command.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                    {
                        adapter.Fill(dataset, "categories");
                    }
                }
            }
            return dataset;
        }
    }
}
