/*
 * Reads and writes the module's SQL Server tables for upgrade bookkeeping, author statistics,
 * category and article text, key/value info rows and article permissions, and also holds a pair of
 * symmetric text encode/decode helpers. Every database method follows the same pattern: it
 * prefixes table names with the owner/qualifier string from QuasaRiaConnectionManager, takes a
 * connection from the same manager inside a using block, binds typed parameters, and runs one
 * command. No state is shared between calls, so the methods can be called in any order. EncodeData
 * and DecodeData touch no database and are inverses only when given identical key parameters.
 */
namespace EvriRen.Modules.LanraVexNews {

    public static partial class DataAccess {

        /// <summary>
        /// Returns the GroupId of the user behind an author profile by joining the users table to
        /// the author profile on UserID; 0 means no match or a null group.
        /// </summary>
        public static int GetAuthorGroup(int AuthorProfileID) {
            int AuthorGroupId = 0;

            // The owner/qualifier prefix is put in front of every table name in the query so the
            // statement resolves against the configured schema.
            string DBowner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (System.Data.SqlClient.SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection()) {
                
                // ORDER BY GroupId together with ExecuteScalar means that when a user has several
                // group rows, the lowest GroupId wins; for example, groups 5 and 2 return 2.
                string query = "SELECT " + DBowner + "TESTIMONIALS_USERS.GroupId " +
                                 "FROM " + DBowner + "TESTIMONIALS_USERS INNER JOIN " + DBowner + "QuasaRia_AuthorProfile ON " + 
                                 DBowner + "QuasaRia_AuthorProfile.UserID = " + DBowner + "TESTIMONIALS_USERS.UserID " +
                                 "WHERE (" + DBowner + "QuasaRia_AuthorProfile.AuthorProfileId = @AuthorProfileId)" +
                                 "ORDER BY " + DBowner + "TESTIMONIALS_USERS.GroupId";
                using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(query, conn)) {
                    cmd.Parameters.Add("@AuthorProfileId", System.Data.SqlDbType.Int).Value = AuthorProfileID;
                    // ExecuteScalar returns null when no row matches, and Convert.ToInt32(null)
                    // yields 0, so a missing profile leaves the result at 0. A DBNull group is
                    // skipped by the check below and also leaves 0.
                    object obj = cmd.ExecuteScalar();
                    if (obj != System.DBNull.Value) {
                        AuthorGroupId = System.Convert.ToInt32(obj);
                    }
                }
            }

            return AuthorGroupId;
        }

        /// <summary>
        /// Recomputes an author's article total and stamps the current UTC time as the last article
        /// date on that author's profile row in the given portal.
        /// </summary>
        public static void UpdateAuthorArticleCount(int UserId, int PortalID) {
            string DBowner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (System.Data.SqlClient.SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection()) {
                // The COUNT subquery filters only on UserID, so it counts the user's articles in
                // every portal, while the outer WHERE updates just the profile row for this
                // portal. If no such row exists, nothing changes.
                string query = "UPDATE " + DBowner + "QuasaRia_AuthorProfile " +
                               "SET TotalArticles = (SELECT COUNT(ArticleId) FROM " + DBowner + "QuasaRia_Article WHERE UserID = @UserId), " +
                                   "LastArticleDate = @Date " +
                               "WHERE (UserId = @UserId) AND (PortalId = @PortalId)";

                using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(query, conn)) {
                    cmd.Parameters.Add("@UserId", System.Data.SqlDbType.Int).Value = UserId;
                    cmd.Parameters.Add("@PortalId", System.Data.SqlDbType.Int).Value = PortalID;
                    // The timestamp comes from the application clock in UTC, not from the database
                    // server.
                    cmd.Parameters.Add("@Date", System.Data.SqlDbType.DateTime).Value = System.DateTime.UtcNow;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Same recount as UpdateAuthorArticleCount, but the user is found from an article, and the
        /// last article date is taken from that article's ActiveDate instead of the current time.
        /// </summary>
        public static void UpdateAuthorArticleCountByArticleID(int ArticleID, int PortalID) {
            string DBowner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (System.Data.SqlClient.SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection()) {
                // Three subqueries look up the article's UserID: one for the count, one for the
                // WHERE, and one that supplies ActiveDate. All of them read the single @ArticleId
                // value bound below.
                string query = "UPDATE " + DBowner + "QuasaRia_AuthorProfile " +
                               "SET TotalArticles = (SELECT COUNT(ArticleId) FROM " + DBowner + "QuasaRia_Article WHERE " +
                               "UserID = (SELECT UserID FROM " + DBowner + "QuasaRia_Article WHERE ArticleId = @ArticleId)), " +
                               "LastArticleDate = (SELECT ActiveDate FROM " + DBowner + "QuasaRia_Article WHERE ArticleId = @ArticleId) " +
                               "WHERE (UserId = (SELECT UserID FROM " + DBowner + "QuasaRia_Article WHERE ArticleId = @ArticleId)) AND " +
                               "(PortalId = @PortalId)";
                using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(query, conn)) {
                    // This name differs from the @ArticleId used in the query text only in letter
                    // case.
                    cmd.Parameters.Add("@ArticleID", System.Data.SqlDbType.Int).Value = ArticleID;
                    cmd.Parameters.Add("@PortalId", System.Data.SqlDbType.Int).Value = PortalID;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Loads every row of the update table, finished or not, into a DataSet table named
        /// "UpdateInfo" for the caller to inspect.
        /// </summary>
        public static System.Data.DataSet GetUpdatesToDo() {
            System.Data.DataSet ds = new System.Data.DataSet();
            using (System.Data.SqlClient.SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection()) {
                using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("SELECT * FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "QuasaRia_Update", conn)) {
                    using (System.Data.SqlClient.SqlDataAdapter ad = new System.Data.SqlClient.SqlDataAdapter(cmd)) {
                        // Fill reads all rows, so the connection can be disposed before the
                        // DataSet is returned.
                        ad.Fill(ds, "UpdateInfo");
                    }
                }
            }
            return ds;
        }

        /// <summary>
        /// Marks the update row(s) with this version as done and records the database server's UTC
        /// time. An unknown version updates no rows and raises no error.
        /// </summary>
        public static void SaveFinisheadUpdate(string updateVersion) {
            string DBowner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            // GETUTCDATE runs on the server, unlike UpdateAuthorArticleCount, which sends an
            // application-side time.
            string query = "UPDATE " + DBowner + "QuasaRia_Update " + 
                                "SET UpdateDone = 1, UpdateDate = GETUTCDATE() " + 
                                "WHERE (UpdateVersion = @UpdateVersion)";
            using (System.Data.SqlClient.SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection()) {
                using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(query, conn)) {
                    cmd.Parameters.Add("@UpdateVersion", System.Data.SqlDbType.NVarChar, 20).Value = updateVersion;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Returns true when at least one update at or below the given version is still marked not
        /// done.
        /// </summary>
        public static bool RunUpdateCheck(string updateVersion) {
            bool needsUpdate = false;
            string DBowner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            // UpdateVersion is compared as NVarChar text under the column collation, character by
            // character, so "10" sorts before "9". The IF/ELSE always yields exactly one row
            // holding 1 or 0.
            string query = "IF (SELECT count(UpdateVersion) FROM " + DBowner + "QuasaRia_Update WHERE UpdateDone = 0 AND UpdateVersion <= @UpdateVersion) > 0 " + 
                               "SELECT 1 ELSE SELECT 0";

            using (System.Data.SqlClient.SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection()) {
                using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(query, conn)) {
                    cmd.Parameters.Add("@UpdateVersion", System.Data.SqlDbType.NVarChar, 20).Value = updateVersion;
                    // SELECT 1 and SELECT 0 produce SQL int values, which box to System.Int32 and
                    // allow the direct unboxing cast.
                    needsUpdate = ((int)cmd.ExecuteScalar() == 1);
                }
            }

            return needsUpdate;
        }

        /// <summary>
        /// Returns the InstallType stored for an exact update version.
        /// </summary>
        public static string SelectInstallType(string UpdateVersion) {
            string installType = string.Empty;
            using (System.Data.SqlClient.SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection()) {
                using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("SELECT InstallType FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "QuasaRia_Update WHERE UpdateVersion = @UpdateVersion", conn)) {
                    cmd.Parameters.Add("@UpdateVersion", System.Data.SqlDbType.NVarChar, 20).Value = UpdateVersion;
                    // When no row matches, ExecuteScalar returns null and the cast passes it
                    // through, so the caller receives null rather than string.Empty.
                    installType = (string)cmd.ExecuteScalar();
                }
            }
            return installType;
        }

        /// <summary>
        /// Loads every article row, ordered by ArticleId, into a DataSet table named "Articles".
        /// </summary>
        public static System.Data.DataSet GetAllArticles() {
            System.Data.DataSet ds = new System.Data.DataSet();
            using (System.Data.SqlClient.SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection()) {
                using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("SELECT * FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "QuasaRia_Article WHERE ArticleId > @ArticleId1 AND ArticleId < @ArticleId2 ORDER BY ArticleId", conn)) {
                    // The exclusive BigInt bounds from long.MinValue to long.MaxValue admit every
                    // ArticleId strictly between the extremes, which in practice covers the whole
                    // table.
                    cmd.Parameters.Add("@ArticleId1", System.Data.SqlDbType.BigInt).Value = long.MinValue;
                    cmd.Parameters.Add("@ArticleId2", System.Data.SqlDbType.BigInt).Value = long.MaxValue;
                    using (System.Data.SqlClient.SqlDataAdapter ad = new System.Data.SqlClient.SqlDataAdapter(cmd)) {
                        ad.Fill(ds, "Articles");
                    }
                }
            }
            return ds;
        }

        /// <summary>
        /// Reads every category's id, name and description into Upgrade_Category_Temp objects in
        /// CategoryId order. It returns an empty list when the table is empty.
        /// </summary>
        public static System.Collections.Generic.List<Upgrade_Category_Temp> GetAllCategories() {
            System.Collections.Generic.List<Upgrade_Category_Temp> categoryList = new System.Collections.Generic.List<Upgrade_Category_Temp>();
            using (System.Data.SqlClient.SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection()) {
                using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("SELECT CategoryId, Name, Description FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "QuasaRia_ArticleCategory ORDER BY CategoryId ", conn)) {
                    // SingleResult tells the provider that only one result set is expected.
                    using (System.Data.SqlClient.SqlDataReader reader = cmd.ExecuteReader(System.Data.CommandBehavior.SingleResult)) {
                        if (reader.HasRows) {
                            while (reader.Read()) {
                                // CategoryId is unboxed directly, so the column must come back as
                                // int. Convert.ToString turns a DBNull name or description into an
                                // empty string.
                                categoryList.Add(new Upgrade_Category_Temp() {
                                    CategoryId = (int)reader["CategoryId"],
                                    Name = System.Convert.ToString(reader["Name"]),
                                    Description = System.Convert.ToString(reader["Description"])
                                });
                            }
                        }
                    }
                }
            }
            return categoryList;
        }

        /// <summary>
        /// Same read as GetAllCategories, for the localization table. Rows are ordered by
        /// CategoryId and then LocaleCode, so all locales of one category are adjacent.
        /// </summary>
        public static System.Collections.Generic.List<Upgrade_Category_Localization_Temp> GetAllCategoryLocalizations() {
            System.Collections.Generic.List<Upgrade_Category_Localization_Temp> categoryLocalList = new System.Collections.Generic.List<Upgrade_Category_Localization_Temp>();
            using (System.Data.SqlClient.SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection()) {
                using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("SELECT CategoryId, LocaleCode, Name, Description FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "QuasaRia_ArticleCategory_Localization ORDER BY CategoryId, LocaleCode", conn)) {
                    using (System.Data.SqlClient.SqlDataReader reader = cmd.ExecuteReader(System.Data.CommandBehavior.SingleResult)) {
                        if (reader.HasRows) {
                            while (reader.Read()) {
                                categoryLocalList.Add(new Upgrade_Category_Localization_Temp() {
                                    CategoryId = (int)reader["CategoryId"],
                                    LocaleCode = System.Convert.ToString(reader["LocaleCode"]),
                                    Name = System.Convert.ToString(reader["Name"]),
                                    Description = System.Convert.ToString(reader["Description"])
                                });
                            }
                        }
                    }
                }
            }
            return categoryLocalList;
        }

        /// <summary>
        /// Writes the searchable text of a base category row, matched on CategoryId only.
        /// </summary>
        public static void UpdateCategoriesSearchableText(int categoryId, string searchableText) {
            using (System.Data.SqlClient.SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection()) {
                using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "QuasaRia_ArticleCategory SET SearchableText = @SearchableText WHERE CategoryId = @CategoryId", conn)) {
                    cmd.Parameters.Add("@CategoryId", System.Data.SqlDbType.Int).Value = categoryId;
                    // A size of -1 maps the parameter to nvarchar(max), so long text is not cut to
                    // a fixed length.
                    cmd.Parameters.Add("@SearchableText", System.Data.SqlDbType.NVarChar, -1).Value = searchableText;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Overload for the localized category row, matched on both CategoryId and LocaleCode; a
        /// pair with no row updates nothing.
        /// </summary>
        public static void UpdateCategoriesSearchableText(int categoryId, string localeCode, string searchableText) {
            using (System.Data.SqlClient.SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection()) {
                using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "QuasaRia_ArticleCategory_Localization SET SearchableText = @SearchableText WHERE CategoryId = @CategoryId AND LocaleCode = @LocaleCode", conn)) {
                    cmd.Parameters.Add("@CategoryId", System.Data.SqlDbType.Int).Value = categoryId;
                    cmd.Parameters.Add("@LocaleCode", System.Data.SqlDbType.NVarChar, 20).Value = localeCode;
                    cmd.Parameters.Add("@SearchableText", System.Data.SqlDbType.NVarChar, -1).Value = searchableText;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Loads every article localization row into a DataSet, using the same open-ended id bounds
        /// as GetAllArticles.
        /// </summary>
        public static System.Data.DataSet GetAllArticleLocalization() {
            System.Data.DataSet ds = new System.Data.DataSet();
            using (System.Data.SqlClient.SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection()) {
                using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("SELECT * FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "QuasaRia_Article_Localization WHERE ArticleId > @ArticleId1 AND ArticleId < @ArticleId2 ORDER BY ArticleId", conn)) {
                    cmd.Parameters.Add("@ArticleId1", System.Data.SqlDbType.BigInt).Value = long.MinValue;
                    cmd.Parameters.Add("@ArticleId2", System.Data.SqlDbType.BigInt).Value = long.MaxValue;
                    using (System.Data.SqlClient.SqlDataAdapter ad = new System.Data.SqlClient.SqlDataAdapter(cmd)) {
                        // The table is named "Articles" here too, so callers reading either
                        // DataSet use the same table name.
                        ad.Fill(ds, "Articles");
                    }
                }
            }
            return ds;
        }

        /// <summary>
        /// Stores cleaned article text for one article and locale in the localization table.
        /// </summary>
        public static void UpdateArticleLocalizationCleanData(int ArticleID, string LocaleCode, string CleanArticleData) {
            using (System.Data.SqlClient.SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection()) {
                using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "QuasaRia_Article_Localization SET CleanArticleData = @CleanArticleData WHERE ArticleId = @ArticleID AND LocaleCode = @LocaleCode", conn)) {
                    cmd.Parameters.Add("@ArticleID", System.Data.SqlDbType.Int).Value = ArticleID;
                    cmd.Parameters.Add("@LocaleCode", System.Data.SqlDbType.NVarChar, 20).Value = LocaleCode;
                    cmd.Parameters.Add("@CleanArticleData", System.Data.SqlDbType.NVarChar, -1).Value = CleanArticleData;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Stores cleaned article text on the base article row, matched on ArticleId alone.
        /// </summary>
        public static void UpdateArticleCleanData(int ArticleID, string CleanArticleData) {
            using (System.Data.SqlClient.SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection()) {
                using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "QuasaRia_Article SET CleanArticleData = @CleanArticleData WHERE ArticleId = @ArticleID", conn)) {
                    cmd.Parameters.Add("@ArticleID", System.Data.SqlDbType.Int).Value = ArticleID;
                    cmd.Parameters.Add("@CleanArticleData", System.Data.SqlDbType.NVarChar, -1).Value = CleanArticleData;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Encrypts UTF-8 text with Rijndael in CBC mode, using a key derived from the pass phrase,
        /// salt, hash name and iteration count. The cipher bytes are returned as Base64. DecodeData
        /// reverses this only when every parameter matches.
        /// </summary>
        public static string EncodeData(string plainText, string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize) {
            byte[] initVectorBytes;
            initVectorBytes = System.Text.Encoding.UTF8.GetBytes(initVector);
            byte[] saltValueBytes;
            saltValueBytes = System.Text.Encoding.UTF8.GetBytes(saltValue);
            byte[] plainTextBytes;
            plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            System.Security.Cryptography.PasswordDeriveBytes password;
            // PasswordDeriveBytes hashes the pass phrase with the salt for the given iterations
            // and algorithm, so the same inputs always give the same key bytes.
            password = new System.Security.Cryptography.PasswordDeriveBytes(passPhrase, saltValueBytes, hashAlgorithm, passwordIterations);
            byte[] keyBytes;
            // keySize is given in bits; for example, 256 becomes 32 key bytes, and it must be a
            // size Rijndael accepts.
            keyBytes = password.GetBytes(keySize / 8);
            System.Security.Cryptography.RijndaelManaged symmetricKey;
            symmetricKey = new System.Security.Cryptography.RijndaelManaged();
            // With the default 128-bit block, the UTF-8 bytes of initVector must come to 16 bytes
            // or CreateEncryptor rejects them.
            symmetricKey.Mode = System.Security.Cryptography.CipherMode.CBC;
            System.Security.Cryptography.ICryptoTransform encryptor;
            encryptor = symmetricKey.CreateEncryptor(keyBytes, initVectorBytes);
            System.IO.MemoryStream memoryStream;
            memoryStream = new System.IO.MemoryStream();
            System.Security.Cryptography.CryptoStream cryptoStream;
            cryptoStream = new System.Security.Cryptography.CryptoStream(memoryStream, encryptor, System.Security.Cryptography.CryptoStreamMode.Write);
            cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
            // FlushFinalBlock writes the last padded block. Without it, the final partial block
            // would be missing from memoryStream.
            cryptoStream.FlushFinalBlock();
            byte[] cipherTextBytes;
            cipherTextBytes = memoryStream.ToArray();
            memoryStream.Close();
            cryptoStream.Close();
            string cipherText;
            // Base64 makes the binary cipher text storable as a string. With the default padding
            // the result is always a whole number of 16-byte blocks, for example 16 bytes for text
            // up to 15 bytes.
            cipherText = System.Convert.ToBase64String(cipherTextBytes);
            return cipherText;
        }

        /// <summary>
        /// Decrypts Base64 text produced by EncodeData. The pass phrase, salt, hash name,
        /// iterations, IV and key size must all equal the encoding values, or the padding check
        /// fails or garbage results.
        /// </summary>
        public static string DecodeData(string cipherText, string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize) {
            byte[] initVectorBytes;
            initVectorBytes = System.Text.Encoding.UTF8.GetBytes(initVector);
            byte[] saltValueBytes;
            saltValueBytes = System.Text.Encoding.UTF8.GetBytes(saltValue);
            byte[] cipherTextBytes;
            // Invalid Base64 input throws FormatException here, before any key is derived.
            cipherTextBytes = System.Convert.FromBase64String(cipherText);
            System.Security.Cryptography.PasswordDeriveBytes password;
            password = new System.Security.Cryptography.PasswordDeriveBytes(passPhrase, saltValueBytes, hashAlgorithm, passwordIterations);
            byte[] keyBytes;
            keyBytes = password.GetBytes(keySize / 8);
            System.Security.Cryptography.RijndaelManaged symmetricKey;
            symmetricKey = new System.Security.Cryptography.RijndaelManaged();
            symmetricKey.Mode = System.Security.Cryptography.CipherMode.CBC;
            System.Security.Cryptography.ICryptoTransform decryptor;
            decryptor = symmetricKey.CreateDecryptor(keyBytes, initVectorBytes);
            System.IO.MemoryStream memoryStream;
            memoryStream = new System.IO.MemoryStream(cipherTextBytes);
            System.Security.Cryptography.CryptoStream cryptoStream;
            cryptoStream = new System.Security.Cryptography.CryptoStream(memoryStream, decryptor, System.Security.Cryptography.CryptoStreamMode.Read);
            byte[] plainTextBytes;
            // Padding makes the cipher text at least as long as the plain text, so a buffer of the
            // cipher length is large enough.
            plainTextBytes = new byte[cipherTextBytes.Length];
            int decryptedByteCount;
            // decryptedByteCount excludes the padding, so only that many bytes of the buffer hold
            // real text.
            decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
            memoryStream.Close();
            cryptoStream.Close();
            string plainText;
            // Decodes only the counted bytes, so the zero-filled tail of the buffer does not reach
            // the string.
            plainText = System.Text.Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
            return plainText;
        }

        /// <summary>
        /// Inserts an Info1/Info2 pair and returns the affected row count, which is 1 when the
        /// insert succeeds.
        /// </summary>
        public static int InsertInfoData(string Info1, string Info2) {
            int result = 0;
            using (System.Data.SqlClient.SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection()) {
                using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("INSERT INTO " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "QuasaRia_Info (Info1, Info2) VALUES (@Info1, @Info2)", conn)) {
                    cmd.Parameters.Add("@Info1", System.Data.SqlDbType.NVarChar, 300).Value = Info1;
                    cmd.Parameters.Add("@Info2", System.Data.SqlDbType.NVarChar, 300).Value = Info2;
                    // Nothing here checks for an existing Info1, so the same key can be inserted
                    // more than once.
                    result = cmd.ExecuteNonQuery();
                }
            }
            return result;
        }

        /// <summary>
        /// Deletes every row whose Info1 equals the key; an unknown key deletes nothing.
        /// </summary>
        public static void DeleteInfoData(string Info1) {
            using (System.Data.SqlClient.SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection()) {
                using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "QuasaRia_Info WHERE Info1 = @Info1", conn)) {
                    cmd.Parameters.Add("@Info1", System.Data.SqlDbType.NVarChar, 300).Value = Info1;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Returns the Info2 value stored under an Info1 key.
        /// </summary>
        public static string GetInfoData(string Info1) {
            string result = string.Empty;
            using (System.Data.SqlClient.SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection()) {
                using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("SELECT Info2 FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "QuasaRia_Info WHERE Info1 = @Info1", conn)) {
                    cmd.Parameters.Add("@Info1", System.Data.SqlDbType.NVarChar, 300).Value = Info1;
                    // When there is no row, ExecuteScalar gives null and Convert.ToString turns it
                    // into string.Empty; a DBNull value also becomes empty. With several rows, the
                    // first one returned is used.
                    result = System.Convert.ToString(cmd.ExecuteScalar());
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the numeric id SQL Server assigns to the current database.
        /// </summary>
        public static int GetDataBaseId() {
            int dataBaseId = 0;
            using (System.Data.SqlClient.SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection()) {
                // No owner prefix is used, because sysdatabases is a system view. DB_NAME() with
                // no argument names the database of this connection.
                using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("select dbid from sysdatabases as sd where sd.name = DB_NAME()", conn)) {
                    dataBaseId = System.Convert.ToInt32(cmd.ExecuteScalar());
                }
            }
            return dataBaseId;
        }

        /// <summary>
        /// Lists the HTTPAlias column of every row in the Tabs table in sorted order. Duplicates
        /// are kept, and null aliases become empty strings.
        /// </summary>
        public static System.Collections.Generic.List<string> GetAllHTTPAliases() {
            System.Collections.Generic.List<string> httpAliasList = new System.Collections.Generic.List<string>();
            using (System.Data.SqlClient.SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection()) {
                using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("SELECT HTTPAlias FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "Tabs ORDER BY HTTPAlias", conn)) {
                    using (System.Data.SqlClient.SqlDataReader reader = cmd.ExecuteReader(System.Data.CommandBehavior.SingleResult)) {
                        if (reader.HasRows) {
                            while (reader.Read()) {
                                // Convert.ToString maps DBNull to an empty string, so the list
                                // never holds null.
                                httpAliasList.Add(System.Convert.ToString(reader["HTTPAlias"]));
                            }
                        }
                    }
                }
            }
            return httpAliasList;
        }

        /// <summary>
        /// Adds a user permission row for an article, skipping the insert when an identical row
        /// already exists.
        /// </summary>
        public static void AddUserToArticle(int ArticleID, System.Nullable<int> UserID, bool Show, bool Edit, bool EventRegistration, bool DocumentDownload) {
            string DBowner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            // INSERT ... SELECT values EXCEPT SELECT an existing row inserts nothing when a row
            // with all six same values exists. A row for the same article and user but with
            // different flags still counts as new, so a second row is added.
            string query = "INSERT INTO " + DBowner + "QuasaRia_Article_Permission " +
                           "(ArticleID, UserID, ShowArticle, EditArticle, EventRegistration, DocumentDownload) " +
                           "SELECT " +
                           "@ArticleID, @UserID, @Show, @Edit, @EventRegistration, @DocumentDownload " +
                           "EXCEPT " +
                           "SELECT " +
                               DBowner + "QuasaRia_Article_Permission.ArticleID, " + DBowner + "QuasaRia_Article_Permission.UserID, " +
                               DBowner + "QuasaRia_Article_Permission.ShowArticle, " + DBowner + "QuasaRia_Article_Permission.EditArticle, " +
                               DBowner + "QuasaRia_Article_Permission.EventRegistration, " + DBowner + "QuasaRia_Article_Permission.DocumentDownload" +
                           " from " + DBowner + "QuasaRia_Article_Permission " +
                           "WHERE " + DBowner + "QuasaRia_Article_Permission.ArticleID = @ArticleID " +
                               "AND " + DBowner + "QuasaRia_Article_Permission.UserID = @UserID " +
                               "AND " + DBowner + "QuasaRia_Article_Permission.ShowArticle = @Show " +
                               "AND " + DBowner + "QuasaRia_Article_Permission.EditArticle = @Edit " +
                               "AND " + DBowner + "QuasaRia_Article_Permission.EventRegistration = @EventRegistration " +
                               "AND " + DBowner + "QuasaRia_Article_Permission.DocumentDownload = @DocumentDownload ";
            using (System.Data.SqlClient.SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection()) {
                using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(query, conn)) {
                    cmd.Parameters.Add("@ArticleID", System.Data.SqlDbType.Int).Value = ArticleID;
                    // A null UserID is sent as DBNull, because a null Nullable value cannot be
                    // bound as an Int parameter directly.
                    if (UserID.HasValue) {
                        cmd.Parameters.Add("@UserID", System.Data.SqlDbType.Int).Value = UserID;
                    }
                    else {
                        cmd.Parameters.Add("@UserID", System.Data.SqlDbType.Int).Value = System.DBNull.Value;
                    }
                    cmd.Parameters.Add("@Show", System.Data.SqlDbType.Bit).Value = Show;
                    cmd.Parameters.Add("@Edit", System.Data.SqlDbType.Bit).Value = Edit;
                    cmd.Parameters.Add("@EventRegistration", System.Data.SqlDbType.Bit).Value = EventRegistration;
                    cmd.Parameters.Add("@DocumentDownload", System.Data.SqlDbType.Bit).Value = DocumentDownload;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Role version of AddUserToArticle: inserts an article permission row keyed on RoleID
        /// instead of UserID, with the same duplicate check.
        /// </summary>
        public static void AddRoleToArticle(int ArticleID, int RoleID, bool Show, bool Edit, bool EventRegistration, bool DocumentDownload) {
            string DBowner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            // The UserID column is not listed, so the new row takes that column's default. Only a
            // row matching all six given values is treated as a duplicate.
            string query = "INSERT INTO " + DBowner + "QuasaRia_Article_Permission " +
                           "(ArticleID, RoleID, ShowArticle, EditArticle, EventRegistration, DocumentDownload) " +
                           "SELECT " +
                           "@ArticleID, @RoleID, @Show, @Edit, @EventRegistration, @DocumentDownload " +
                           "EXCEPT " +
                           "SELECT " +
                               DBowner + "QuasaRia_Article_Permission.ArticleID, " + DBowner + "QuasaRia_Article_Permission.RoleID, " +
                               DBowner + "QuasaRia_Article_Permission.ShowArticle, " + DBowner + "QuasaRia_Article_Permission.EditArticle, " +
                               DBowner + "QuasaRia_Article_Permission.EventRegistration, " + DBowner + "QuasaRia_Article_Permission.DocumentDownload" +
                           " from " + DBowner + "QuasaRia_Article_Permission " +
                           "WHERE " + DBowner + "QuasaRia_Article_Permission.ArticleID = @ArticleID " +
                               "AND " + DBowner + "QuasaRia_Article_Permission.RoleID = @RoleID " +
                               "AND " + DBowner + "QuasaRia_Article_Permission.ShowArticle = @Show " +
                               "AND " + DBowner + "QuasaRia_Article_Permission.EditArticle = @Edit " +
                               "AND " + DBowner + "QuasaRia_Article_Permission.EventRegistration = @EventRegistration " +
                               "AND " + DBowner + "QuasaRia_Article_Permission.DocumentDownload = @DocumentDownload ";
            using (System.Data.SqlClient.SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection()) {
                using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(query, conn)) {
                    cmd.Parameters.Add("@ArticleID", System.Data.SqlDbType.Int).Value = ArticleID;
                    cmd.Parameters.Add("@RoleID", System.Data.SqlDbType.Int).Value = RoleID;
                    cmd.Parameters.Add("@Show", System.Data.SqlDbType.Bit).Value = Show;
                    cmd.Parameters.Add("@Edit", System.Data.SqlDbType.Bit).Value = Edit;
                    cmd.Parameters.Add("@EventRegistration", System.Data.SqlDbType.Bit).Value = EventRegistration;
                    cmd.Parameters.Add("@DocumentDownload", System.Data.SqlDbType.Bit).Value = DocumentDownload;
                    cmd.ExecuteNonQuery();
                }
            }
        }
    }
}
