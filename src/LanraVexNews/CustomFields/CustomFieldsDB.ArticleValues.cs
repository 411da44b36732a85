/*
 * Reads and writes per-article custom field values, which are stored in one SQL table per kind of
 * value: rich text, text, integer, decimal and bit, plus locale-keyed tables for rich text and
 * text. Each method gets its own connection from QuasaRiaConnectionManager, puts the owner and
 * qualifier string in front of the table name, and passes the values as typed parameters. Most
 * writers come in pairs: a plain Insert that adds a row, and an InsertUpdate that writes the row
 * keyed by custom field and article (and by locale for the localized tables). Writers log failures
 * through DataAccess.LogException and return normally, while the readers let exceptions reach the
 * caller.
 */
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Security.Permissions;
using DotNetNuke.Services.Localization;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Linq;
using System.Web.UI.WebControls;

namespace EvriRen.Modules.LanraVexNews.CustomFields {
	public static partial class CustomFieldsDB {

		/// <summary>
		///  Inserts Text Row into EasyDNNnewsCustomFieldsRText Table Requires CustomFieldID, ArticleID and RText
		/// </summary>
		public static void InsertCustomFieldRText(int CustomFieldID, int ArticleID, string RText) {
			// The blank check is inside the try, so a null RText throws on Trim and is logged
			// rather than reaching the caller. A value made only of whitespace writes nothing.
			try {
				if (!string.IsNullOrEmpty(RText.Trim())) {
					using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection()) {
						// No existing row for the pair is looked for here.
						// InsertUpdateCustomFieldRText is the form that overwrites. Only the table
						// prefix is concatenated into the SQL, and all values travel as
						// parameters.
						using (SqlCommand cmd = new SqlCommand("Insert into " + QuasaRiaConnectionManager.GetOwnerAndQualifier()
							+ "EasyDNNnewsCustomFieldsRText (CustomFieldID, ArticleID, RText) Values ( @CustomFieldID , @ArticleID , @RText )", con)) {
							cmd.Parameters.Add("@CustomFieldID", System.Data.SqlDbType.Int).Value = CustomFieldID;
							cmd.Parameters.Add("@ArticleID", System.Data.SqlDbType.Int).Value = ArticleID;
							cmd.Parameters.Add("@RText", System.Data.SqlDbType.NVarChar, -1).Value = RText; //'-1' is for (max)
							cmd.ExecuteNonQuery();
						}
					}
				}
			}
			catch (Exception exc) {
				// The exception is logged and not rethrown, so the caller gets no sign that the
				// row was not written.
				DataAccess.LogException(exc, "Error in CustomFieldsDataAccess InsertCustomFieldRText method", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
			}
		}

		/// <summary>
		/// Makes the stored rich text for a custom field and article follow RText. A value that
		/// trims to empty deletes the rows for the pair, and any other value is inserted or
		/// replaces the stored one. The untrimmed value is what gets stored.
		/// </summary>
		public static void InsertUpdateCustomFieldRText(int CustomFieldID, int ArticleID, string RText) {
			// This call is outside the try, so a failure here reaches the caller without being
			// logged.
			string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
			try {
				using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection()) {
					if (string.IsNullOrEmpty(RText.Trim())) {
						// The delete matches on the pair alone, so it removes every row for that
						// field and article.
						using (SqlCommand cmd = new SqlCommand("Delete from " + OwnerAndQualifier + "EasyDNNnewsCustomFieldsRText where CustomFieldID = @CustomFieldID and ArticleID = @ArticleID", con)) {
							cmd.Parameters.Add("@CustomFieldID", System.Data.SqlDbType.Int).Value = CustomFieldID;
							cmd.Parameters.Add("@ArticleID", System.Data.SqlDbType.Int).Value = ArticleID;
							cmd.ExecuteNonQuery();
						}
					}
					else {
						// All of this runs as one batch. The existence check reads with UPDLOCK
						// and SERIALIZABLE hints, which take an update lock over the key range for
						// the pair, and then either the INSERT or the UPDATE runs. Example: the
						// first call for field 7 on article 42 inserts a row, and a later call
						// with new text updates that same row.
						using (SqlCommand cmd = new SqlCommand("SET ARITHABORT ON; IF NOT EXISTS (SELECT * FROM " + OwnerAndQualifier + "EasyDNNnewsCustomFieldsRText WITH (UPDLOCK, SERIALIZABLE) WHERE CustomFieldID = @CustomFieldID AND ArticleID = @ArticleID) INSERT INTO " + OwnerAndQualifier + "EasyDNNnewsCustomFieldsRText ( CustomFieldID, ArticleID, RText ) VALUES ( @CustomFieldID , @ArticleID , @RText ) ELSE UPDATE " + OwnerAndQualifier + "EasyDNNnewsCustomFieldsRText SET RText = @RText WHERE CustomFieldID = @CustomFieldID AND ArticleID = @ArticleID", con)) {
							cmd.Parameters.Add("@CustomFieldID", System.Data.SqlDbType.Int).Value = CustomFieldID;
							cmd.Parameters.Add("@ArticleID", System.Data.SqlDbType.Int).Value = ArticleID;
							cmd.Parameters.Add("@RText", System.Data.SqlDbType.NVarChar, -1).Value = RText; //'-1' is for (max)
							cmd.ExecuteNonQuery();
						}
					}
				}
			}
			catch (Exception exc) {
				DataAccess.LogException(exc, "Error in CustomFieldsDataAccess InsertUpdateCustomFieldRText method", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
			}
		}

		/// <summary>
		/// This is the localized form, keyed by field, article and locale. Unlike
		/// InsertUpdateCustomFieldRText it has no blank check, so an empty or whitespace string is
		/// stored as a row instead of deleting one.
		/// </summary>
		public static void InsertUpdateCustomFieldRTextLoc(int CustomFieldID, int ArticleID, string RText, string LocaleCode) {
			string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
			try {
				using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection()) {
					using (SqlCommand cmd = new SqlCommand("SET ARITHABORT ON; IF NOT EXISTS (SELECT * FROM " + OwnerAndQualifier + "EasyDNNnewsCustomFieldsRTextL WITH (UPDLOCK, SERIALIZABLE) WHERE CustomFieldID = @CustomFieldID AND ArticleID = @ArticleID and Locale = @Locale) INSERT INTO " + OwnerAndQualifier + "EasyDNNnewsCustomFieldsRTextL ( CustomFieldID, ArticleID, RText, Locale ) VALUES ( @CustomFieldID , @ArticleID , @RText, @Locale ) ELSE UPDATE " + OwnerAndQualifier + "EasyDNNnewsCustomFieldsRTextL SET RText = @RText WHERE CustomFieldID = @CustomFieldID AND ArticleID = @ArticleID and Locale = @Locale", con)) {
						cmd.Parameters.Add("@CustomFieldID", System.Data.SqlDbType.Int).Value = CustomFieldID;
						cmd.Parameters.Add("@ArticleID", System.Data.SqlDbType.Int).Value = ArticleID;
						cmd.Parameters.Add("@RText", System.Data.SqlDbType.NVarChar, -1).Value = RText; //'-1' is for (max)
						// Locale is sent as nvarchar(20), and SqlClient cuts a longer string
						// parameter down to its declared size. Codes that share their first 20
						// characters would therefore address the same row.
						cmd.Parameters.Add("@Locale", System.Data.SqlDbType.NVarChar, 20).Value = LocaleCode;
						cmd.ExecuteNonQuery();
					}
				}
			}
			catch (Exception exc) {
				DataAccess.LogException(exc, "Error in CustomFieldsDataAccess InsertUpdateCustomFieldRTextLoc method", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
			}
		}

		// Text

		/// <summary>
		/// Inserts Custom Field Text Row for Custom Field and Article
		/// </summary>
		public static void InsertCustomFieldText(int customFieldId, int articleId, string text) {
			// This guard runs before the try, so a null text throws NullReferenceException to the
			// caller instead of being logged. Whitespace-only text is skipped without any write.
			if (string.IsNullOrEmpty(text.Trim())) { return; }
			try {
				using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection()) {
					using (SqlCommand cmd = new SqlCommand("Insert into " + QuasaRiaConnectionManager.GetOwnerAndQualifier()
						+ "EasyDNNnewsCustomFieldsText (CustomFieldID, ArticleID, [Text]) Values ( @CustomFieldID , @ArticleID , @Text )", con)) {
						cmd.Parameters.Add("@CustomFieldID", System.Data.SqlDbType.Int).Value = customFieldId;
						cmd.Parameters.Add("@ArticleID", System.Data.SqlDbType.Int).Value = articleId;
						// Because the size is fixed at 4000, SqlClient sends at most 4000
						// characters. A 5000-character string would be stored as its first 4000.
						cmd.Parameters.Add("@Text", System.Data.SqlDbType.NVarChar, 4000).Value = text;
						cmd.ExecuteNonQuery();
					}
				}
			}
			catch (Exception exc) {
				DataAccess.LogException(exc, "Error in CustomFieldsDataAccess InsertCustomFieldText method", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
			}
		}

		/// <summary>
		/// Applies the same delete-or-upsert rule as InsertUpdateCustomFieldRText to the plain text
		/// table, with its 4000-character parameter.
		/// </summary>
		public static void InsertUpdateCustomFieldText(int customFieldId, int articleId, string text) {
			string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
			try {
				using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection()) {
					if (string.IsNullOrEmpty(text.Trim())) {
						using (SqlCommand cmd = new SqlCommand("Delete from " + OwnerAndQualifier + "EasyDNNnewsCustomFieldsText where CustomFieldID = @CustomFieldID and ArticleID = @ArticleID", con)) {
							cmd.Parameters.Add("@CustomFieldID", System.Data.SqlDbType.Int).Value = customFieldId;
							cmd.Parameters.Add("@ArticleID", System.Data.SqlDbType.Int).Value = articleId;
							cmd.ExecuteNonQuery();
						}
					}
					else {
						// This uses the same locking upsert batch as the rich text version. Text
						// longer than 4000 characters is cut down before it reaches the server, so
						// an update can shorten what was there.
						using (SqlCommand cmd = new SqlCommand("SET ARITHABORT ON; IF NOT EXISTS (SELECT * FROM " + OwnerAndQualifier + "EasyDNNnewsCustomFieldsText WITH (UPDLOCK, SERIALIZABLE) WHERE CustomFieldID = @CustomFieldID AND ArticleID = @ArticleID) INSERT INTO " + OwnerAndQualifier + "EasyDNNnewsCustomFieldsText ( CustomFieldID, ArticleID, [Text] ) VALUES ( @CustomFieldID , @ArticleID , @Text ) ELSE UPDATE " + OwnerAndQualifier + "EasyDNNnewsCustomFieldsText SET [Text] = @Text WHERE CustomFieldID = @CustomFieldID AND ArticleID = @ArticleID", con)) {
							cmd.Parameters.Add("@CustomFieldID", System.Data.SqlDbType.Int).Value = customFieldId;
							cmd.Parameters.Add("@ArticleID", System.Data.SqlDbType.Int).Value = articleId;
							cmd.Parameters.Add("@Text", System.Data.SqlDbType.NVarChar, 4000).Value = text;
							cmd.ExecuteNonQuery();
						}
					}
				}
			}
			catch (Exception exc) {
				DataAccess.LogException(exc, "Error in CustomFieldsDataAccess InsertUpdateCustomFieldText method", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
			}
		}

		/// <summary>
		/// There is no try block here, so database errors reach the caller. ExecuteScalar yields
		/// null when no row matches and DBNull for a NULL column. Convert.ToString turns both into
		/// an empty string, so the result cannot tell a missing value from a stored empty one. If
		/// several rows match, only the first one read is returned.
		/// </summary>
		public static string GetCustomFieldTextValue(int CustomFieldID, int ArticleID) {
			string text = string.Empty;
			using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection()) {
				using (SqlCommand cmd = new SqlCommand("Select [Text] From " + QuasaRiaConnectionManager.GetOwnerAndQualifier()
					+ "EasyDNNnewsCustomFieldsText where CustomFieldID = @CustomFieldID and ArticleID = @ArticleID", con)) {
					cmd.Parameters.Add("@CustomFieldID", System.Data.SqlDbType.Int).Value = CustomFieldID;
					cmd.Parameters.Add("@ArticleID", System.Data.SqlDbType.Int).Value = ArticleID;
					text = Convert.ToString(cmd.ExecuteScalar());
				}
			}
			return text;
		}

		/// <summary>
		/// Gets a string List of all file names uploaded in File Upload Custom Fields by ArticleID
		/// </summary>
		/// <returns>List(Of String)</returns>
		public static List<string> GetCFFileUploadFileNamesByArticleID(int ArticleID) {
			List<string> fileNames = new List<string>();
			string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
			using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection()) {
				// The comma join with f.CustomFieldID = t.CustomFieldID works as an inner join.
				// Only text rows whose field definition has CustomFieldType 25 come back, one name
				// per row, with duplicates kept.
				using (SqlCommand cmd = new SqlCommand("select t.Text from " + OwnerAndQualifier + "EasyDNNnewsCustomFields " + "as f, " + OwnerAndQualifier + "EasyDNNnewsCustomFieldsText as t where f.CustomFieldType = 25 and t.ArticleID = @ArticleID and f.CustomFieldID = t.CustomFieldID", con)) {
					cmd.Parameters.Add("@ArticleID", System.Data.SqlDbType.Int).Value = ArticleID;
					// SingleResult tells the reader to expect one result set. When nothing
					// matches, the list comes back empty, not null.
					using (SqlDataReader dr = cmd.ExecuteReader(System.Data.CommandBehavior.SingleResult)) {
						if (dr.HasRows) {
							while (dr.Read()) {
								fileNames.Add(dr["Text"].ToString());
							}
						}
					}
				}
			}
			return fileNames;
		}

		/// <summary>
		/// Gets a List of CFFileUploadInfo object based on Custom Field ID
		/// </summary>
		/// <returns>List(Of CFFileUploadInfo)</returns>
		public static List<CFFileUploadInfo> GetCFFileUploadFileNamesByCustomFieldID(int CustomFieldID) {
			// Uses the same join as GetCFFileUploadFileNamesByArticleID but filters by field
			// instead of article. It yields one ArticleID and file name pair for each text row of
			// the field. A field whose type is not 25 gives an empty list.
			List<CFFileUploadInfo> fileNamesAndIDs = new List<CFFileUploadInfo>();
			string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
			using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection()) {
				using (SqlCommand cmd = new SqlCommand("select t.ArticleID, t.Text from " + OwnerAndQualifier + "EasyDNNnewsCustomFields " + "as f, " + OwnerAndQualifier + "EasyDNNnewsCustomFieldsText as t where f.CustomFieldType = 25 and f.CustomFieldID = @CustomFieldID and f.CustomFieldID = t.CustomFieldID", con)) {
					cmd.Parameters.Add("@CustomFieldID", System.Data.SqlDbType.Int).Value = CustomFieldID;
					using (SqlDataReader dr = cmd.ExecuteReader(System.Data.CommandBehavior.SingleResult)) {
						if (dr.HasRows) {
							while (dr.Read()) {
								CFFileUploadInfo FileInfo = new CFFileUploadInfo();
								// The direct cast needs ArticleID to arrive as a non-null int.
								// Anything else throws InvalidCastException out of this method,
								// since nothing here catches it.
								FileInfo.ArticleID = (int)dr["ArticleID"];
								FileInfo.FileName = dr["Text"].ToString();
								fileNamesAndIDs.Add(FileInfo);
							}
						}
					}
				}
			}
			return fileNamesAndIDs;
		}

		/// <summary>
		/// This is the localized text upsert. Like InsertUpdateCustomFieldRTextLoc, it stores blank
		/// text instead of deleting it. The owner prefix is read inside the try here, so failures
		/// from it are logged as well.
		/// </summary>
		public static void InsertUpdateCustomFieldTextLoc(int CustomFieldID, int ArticleID, string Text, string LocaleCode) {
			try {
				string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
				using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection()) {
					using (SqlCommand cmd = new SqlCommand("SET ARITHABORT ON; IF NOT EXISTS (SELECT * FROM " + OwnerAndQualifier + "EasyDNNnewsCustomFieldsTextL WITH (UPDLOCK, SERIALIZABLE) WHERE CustomFieldID = @CustomFieldID AND ArticleID = @ArticleID and Locale = @Locale ) INSERT INTO " + OwnerAndQualifier + "EasyDNNnewsCustomFieldsTextL ( CustomFieldID, ArticleID, [Text], Locale ) VALUES ( @CustomFieldID , @ArticleID , @Text, @Locale ) ELSE UPDATE " + OwnerAndQualifier + "EasyDNNnewsCustomFieldsTextL SET [Text] = @Text WHERE CustomFieldID = @CustomFieldID AND ArticleID = @ArticleID and Locale = @Locale", con)) {
						cmd.Parameters.Add("@CustomFieldID", System.Data.SqlDbType.Int).Value = CustomFieldID;
						cmd.Parameters.Add("@ArticleID", System.Data.SqlDbType.Int).Value = ArticleID;
						cmd.Parameters.Add("@Text", System.Data.SqlDbType.NVarChar, 4000).Value = Text;
						cmd.Parameters.Add("@Locale", System.Data.SqlDbType.NVarChar, 20).Value = LocaleCode;
						cmd.ExecuteNonQuery();
					}
				}
			}
			catch (Exception exc) {
				DataAccess.LogException(exc, "Error in CustomFieldsDataAccess InsertUpdateCustomFieldTextLoc method", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
			}
		}

		/// <summary>
		/// Inserts Custom Field Int Row for Custom Field and Article
		/// </summary>
		public static void InsertCustomFieldInt(int CustomFieldID, int ArticleID, int Int) {
			// Plain insert for integer values. No value is treated as empty, so 0 is written like
			// any other number.
			try {
				using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection()) {
					using (SqlCommand cmd = new SqlCommand("Insert into " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNnewsCustomFieldsInt ( CustomFieldID , ArticleID , [Int] ) Values ( @CustomFieldID , @ArticleID , @Int )", con)) {
						cmd.Parameters.Add("@CustomFieldID", System.Data.SqlDbType.Int).Value = CustomFieldID;
						cmd.Parameters.Add("@ArticleID", System.Data.SqlDbType.Int).Value = ArticleID;
						cmd.Parameters.Add("@Int", System.Data.SqlDbType.Int).Value = Int;
						cmd.ExecuteNonQuery();
					}
				}
			}
			catch (Exception exc) {
				DataAccess.LogException(exc, "Error in CustomFieldsDataAccess InsertCustomFieldInt method", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
			}
		}

		/// <summary>
		/// Upserts the integer for the pair. There is no delete path, so through this method a
		/// stored value can only be replaced, never removed.
		/// </summary>
		public static void InsertUpdateCustomFieldInt(int CustomFieldID, int ArticleID, int Int) {
			string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
			try {
				using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection()) {
					using (SqlCommand cmd = new SqlCommand("SET ARITHABORT ON; IF NOT EXISTS (SELECT * FROM " + OwnerAndQualifier + "EasyDNNnewsCustomFieldsInt WITH (UPDLOCK, SERIALIZABLE) WHERE CustomFieldID = @CustomFieldID AND ArticleID = @ArticleID) INSERT INTO " + OwnerAndQualifier + "EasyDNNnewsCustomFieldsInt ( CustomFieldID, ArticleID, [Int] ) VALUES ( @CustomFieldID , @ArticleID , @Int ) ELSE UPDATE " + OwnerAndQualifier + "EasyDNNnewsCustomFieldsInt SET [Int] = @Int WHERE CustomFieldID = @CustomFieldID AND ArticleID = @ArticleID", con)) {
						cmd.Parameters.Add("@CustomFieldID", System.Data.SqlDbType.Int).Value = CustomFieldID;
						cmd.Parameters.Add("@ArticleID", System.Data.SqlDbType.Int).Value = ArticleID;
						cmd.Parameters.Add("@Int", System.Data.SqlDbType.Int).Value = Int;
						cmd.ExecuteNonQuery();
					}
				}
			}
			catch (Exception exc) {
				DataAccess.LogException(exc, "Error in CustomFieldsDataAccess InsertUpdateCustomFieldInt method", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
			}
		}

		/// <summary>
		/// Inserts Custom Field Decimal Row for Custom Field and Article
		/// </summary>
		public static void InsertCustomFieldDecimal(int CustomFieldID, int ArticleID, decimal Decimal) {
			try {
				using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection()) {
					using (SqlCommand cmd = new SqlCommand("Insert into " + QuasaRiaConnectionManager.GetOwnerAndQualifier()
						+ "EasyDNNnewsCustomFieldsDecimal ( CustomFieldID , ArticleID , [Decimal] ) Values ( @CustomFieldID , @ArticleID , @Decimal )", con)) {
						cmd.Parameters.Add("@CustomFieldID", System.Data.SqlDbType.Int).Value = CustomFieldID;
						cmd.Parameters.Add("@ArticleID", System.Data.SqlDbType.Int).Value = ArticleID;
						// Precision and scale are not set on the parameter, so SqlClient derives
						// them from the value being sent, and the column's own type decides how
						// the value is stored.
						cmd.Parameters.Add("@Decimal", System.Data.SqlDbType.Decimal).Value = Decimal;
						cmd.ExecuteNonQuery();
					}
				}
			}
			catch (Exception exc) {
				DataAccess.LogException(exc, "Error in CustomFieldsDataAccess InsertCustomFieldDecimal method", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
			}
		}

		/// <summary>
		/// Decimal upsert using the same locking batch as the other InsertUpdate methods. Because
		/// GetOwnerAndQualifier is called inside the try, any failure from it is also logged and
		/// swallowed.
		/// </summary>
		public static void InsertUpdateCustomFieldDecimal(int CustomFieldID, int ArticleID, decimal Decimal) {
			try {
				string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
				using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection()) {
					using (SqlCommand cmd = new SqlCommand("SET ARITHABORT ON; IF NOT EXISTS (SELECT * FROM " + OwnerAndQualifier + "EasyDNNnewsCustomFieldsDecimal WITH (UPDLOCK, SERIALIZABLE) WHERE CustomFieldID = @CustomFieldID AND ArticleID = @ArticleID) INSERT INTO " + OwnerAndQualifier + "EasyDNNnewsCustomFieldsDecimal ( CustomFieldID, ArticleID, [Decimal] ) VALUES ( @CustomFieldID , @ArticleID , @Decimal ) ELSE UPDATE " + OwnerAndQualifier + "EasyDNNnewsCustomFieldsDecimal SET [Decimal] = @Decimal WHERE CustomFieldID = @CustomFieldID AND ArticleID = @ArticleID", con)) {
						cmd.Parameters.Add("@CustomFieldID", System.Data.SqlDbType.Int).Value = CustomFieldID;
						cmd.Parameters.Add("@ArticleID", System.Data.SqlDbType.Int).Value = ArticleID;
						cmd.Parameters.Add("@Decimal", System.Data.SqlDbType.Decimal).Value = Decimal;
						cmd.ExecuteNonQuery();
					}
				}
			}
			catch (Exception exc) {
				DataAccess.LogException(exc, "Error in CustomFieldsDataAccess InsertUpdateCustomFieldDecimal method", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
			}
		}

		/// <summary>
		/// Inserts Custom Field Bit Row for Custom Field and Article
		/// </summary>
		public static void InsertCustomFieldBit(int CustomFieldID, int ArticleID, bool Bit) {
			// The bool is stored as a SQL bit, so true becomes 1 and false becomes 0. False is
			// written as a row, not treated as a missing value.
			try {
				using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection()) {
					using (SqlCommand cmd = new SqlCommand("Insert into " + QuasaRiaConnectionManager.GetOwnerAndQualifier()
						+ "EasyDNNnewsCustomFieldsBit ( CustomFieldID , ArticleID , [Bit] ) Values ( @CustomFieldID , @ArticleID , @Bit )", con)) {
						cmd.Parameters.Add("@CustomFieldID", System.Data.SqlDbType.Int).Value = CustomFieldID;
						cmd.Parameters.Add("@ArticleID", System.Data.SqlDbType.Int).Value = ArticleID;
						cmd.Parameters.Add("@Bit", System.Data.SqlDbType.Bit).Value = Bit;
						cmd.ExecuteNonQuery();
					}
				}
			}
			catch (Exception exc) {
				DataAccess.LogException(exc, "Error in CustomFieldsDataAccess InsertCustomFieldBit method", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
			}
		}

		/// <summary>
		/// Bit upsert. As with the integer version, no path removes the row, so passing false
		/// updates the stored bit to 0 rather than deleting anything.
		/// </summary>
		public static void InsertUpdateCustomFieldBit(int CustomFieldID, int ArticleID, bool Bit) {
			string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
			try {
				using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection()) {
					using (SqlCommand cmd = new SqlCommand("SET ARITHABORT ON; IF NOT EXISTS (SELECT * FROM " + OwnerAndQualifier + "EasyDNNnewsCustomFieldsBit WITH (UPDLOCK, SERIALIZABLE) WHERE CustomFieldID = @CustomFieldID AND ArticleID = @ArticleID) INSERT INTO " + OwnerAndQualifier + "EasyDNNnewsCustomFieldsBit ( CustomFieldID, ArticleID, [Bit] ) VALUES ( @CustomFieldID , @ArticleID , @Bit ) ELSE UPDATE " + OwnerAndQualifier + "EasyDNNnewsCustomFieldsBit SET [Bit] = @Bit WHERE CustomFieldID = @CustomFieldID AND ArticleID = @ArticleID", con)) {
						cmd.Parameters.Add("@CustomFieldID", System.Data.SqlDbType.Int).Value = CustomFieldID;
						cmd.Parameters.Add("@ArticleID", System.Data.SqlDbType.Int).Value = ArticleID;
						cmd.Parameters.Add("@Bit", System.Data.SqlDbType.Bit).Value = Bit;
						cmd.ExecuteNonQuery();
					}
				}
			}
			catch (Exception exc) {
				// As with every writer in this class, the caller only sees a normal return,
				// whether or not the bit was stored.
				DataAccess.LogException(exc, "Error in CustomFieldsDataAccess InsertUpdateCustomFieldBit method", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
			}
		}
	}
}
