/*
 * Runs a stored procedure that counts matching articles per starting letter and returns one
 * SearchLetter per result row. SearchArticlesByLetter opens a connection from
 * QuasaRiaConnectionManager and prefixes the procedure name with the owner and qualifier it
 * supplies. It then maps the fields of the search parameters onto SQL parameters; most optional
 * fields are added only when they differ from a default, so the procedure's own defaults apply
 * otherwise. Any exception is logged and whatever list was built so far is returned.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using DotNetNuke.Entities.Portals;

namespace EvriRen.Modules.LanraVexNews
{
    public static partial class NewsDataDB
    {
        #region "Begin Data Functions Block"

/// <summary>
/// The connection and command sit in using blocks, so both are disposed even when an exception is
/// caught below. The result list is created before the try, so callers never receive null.
/// </summary>
public static List<SearchLetter> SearchArticlesByLetter(NewsDataController.Params_SearchArticles p_ifld, PortalSettings portalSettings) { List<SearchLetter> SearchArticlesByLetter = new List<SearchLetter>(); try{ using(SqlConnection conn= QuasaRiaConnectionManager.GetDBConnection()) { using(SqlCommand cmd=new SqlCommand($@"{QuasaRiaConnectionManager.GetOwnerAndQualifier()}spLanraVex_SearchArticlesByLetter",conn)) {cmd.CommandType= CommandType.StoredProcedure;
                                // A timeout of zero makes ADO.NET wait without limit for the
                                // procedure to finish.
                                cmd.CommandTimeout = 0;
cmd.Parameters.Add("@PortalID",SqlDbType.Int).Value= p_ifld.PortalID;
cmd.Parameters.Add("@ModuleID",SqlDbType.Int).Value= p_ifld.ModuleID;
cmd.Parameters.Add("@UserID",SqlDbType.Int).Value= p_ifld.UserID;
// The sort column and direction are always sent. A string longer than the declared size, 30 here
// and 4 for direction, is cut to that size before it is sent.
cmd.Parameters.Add("@OrderByColumnName",SqlDbType.NVarChar,30).Value= p_ifld.OrderByColumnName;
cmd.Parameters.Add("@OrderByDirection",SqlDbType.NVarChar,4).Value= p_ifld.OrderByDirection;
// Nullable fields are sent only when they hold a value, so null leaves the procedure's default in
// place.
if(p_ifld.OrderByCustomFieldID.HasValue) {
cmd.Parameters.Add("@OrderByCustomFieldID",SqlDbType.Int).Value= p_ifld.OrderByCustomFieldID.Value;
}
cmd.Parameters.Add("@ItemsFrom",SqlDbType.Int).Value= p_ifld.ItemsFrom;
cmd.Parameters.Add("@ItemsTo",SqlDbType.Int).Value= p_ifld.ItemsTo;
// The non-short-circuit | still just ORs two comparisons. Both dates go out for either range type,
// so with FromDateTime the ToDate value is sent as well.
if(p_ifld.EventsDateRangeType== EventsDateRangeType.FromToDateTime | p_ifld.EventsDateRangeType==EventsDateRangeType.FromDateTime) {
cmd.Parameters.Add("@EventsDateRangeType",SqlDbType.TinyInt).Value= p_ifld.EventsDateRangeType;
cmd.Parameters.Add("@FromDate",SqlDbType.DateTime).Value= p_ifld.FromDate;
cmd.Parameters.Add("@ToDate",SqlDbType.DateTime).Value= p_ifld.ToDate; }
// Zero is treated as "not set" here and for the other integer filters below.
if(p_ifld.OuterModuleID!=0) {
cmd.Parameters.Add("@OuterModuleID",SqlDbType.Int).Value= p_ifld.OuterModuleID;
}
if(p_ifld.OnlyOneCategory.HasValue) {
cmd.Parameters.Add("@OnlyOneCategory",SqlDbType.Int).Value= p_ifld.OnlyOneCategory.Value;
}
// Only true is sent, so false and an absent value reach the procedure the same way.
if(p_ifld.Featured == true) {
cmd.Parameters.Add("@Featured",SqlDbType.Bit).Value= p_ifld.Featured;
}
// The test is inverted: only false is sent, so a true value relies on the procedure's default.
if(!p_ifld.ShowAllAuthors ) {//then send param
cmd.Parameters.Add("@ShowAllAuthors",SqlDbType.Bit).Value= p_ifld.ShowAllAuthors;
}
if(p_ifld.FilterByAuthor!=0) {
cmd.Parameters.Add("@FilterByAuthor",SqlDbType.Int).Value= p_ifld.FilterByAuthor;
}
if(p_ifld.FilterByGroupID!=0) {
cmd.Parameters.Add("@FilterByGroupID",SqlDbType.Int).Value= p_ifld.FilterByGroupID;
}
if(p_ifld.FilterByTags== true) {
cmd.Parameters.Add("@FilterByTags",SqlDbType.Bit).Value= p_ifld.FilterByTags;
}
if(p_ifld.FilterByArticles==true) {
cmd.Parameters.Add("@FilterByArticles",SqlDbType.Bit).Value= p_ifld.FilterByArticles;
}
if(p_ifld.FilterByDNNUserID!=0) {
cmd.Parameters.Add("@FilterByDNNUserID",SqlDbType.Int).Value= p_ifld.FilterByDNNUserID;
}
if(p_ifld.FilterByDNNGroupID!=0) {
cmd.Parameters.Add("@FilterByDNNGroupID",SqlDbType.Int).Value= p_ifld.FilterByDNNGroupID;
}
if(p_ifld.EditOnlyAsOwner) {
cmd.Parameters.Add("@EditOnlyAsOwner",SqlDbType.Bit).Value= p_ifld.EditOnlyAsOwner;
}
if(p_ifld.UserCanApprove) {
cmd.Parameters.Add("@UserCanApprove",SqlDbType.Bit).Value= p_ifld.UserCanApprove;
}
if(!string.IsNullOrEmpty(p_ifld.LocaleCode)) {
cmd.Parameters.Add("@LocaleCode",SqlDbType.NVarChar,20).Value= p_ifld.LocaleCode;
}
if(p_ifld.IsSocialInstance) {
cmd.Parameters.Add("@IsSocialInstance",SqlDbType.Bit).Value= p_ifld.IsSocialInstance;
}
if(!String.IsNullOrEmpty( p_ifld.FirstOrderBy)) {
cmd.Parameters.Add("@FirstOrderBy",SqlDbType.NVarChar,20).Value= p_ifld.FirstOrderBy;
}
if(p_ifld.Perm_ViewAllCategores==true) {
cmd.Parameters.Add("@Perm_ViewAllCategores",SqlDbType.Bit).Value= p_ifld.Perm_ViewAllCategores;
}
if(p_ifld.Perm_EditAllCategores==true) {
cmd.Parameters.Add("@Perm_EditAllCategores",SqlDbType.Bit).Value= p_ifld.Perm_EditAllCategores;
}
if(p_ifld.AdminOrSuperUser==true) {
cmd.Parameters.Add("@AdminOrSuperUser",SqlDbType.Bit).Value= p_ifld.AdminOrSuperUser;
}
// The value 1 is omitted and any other value is sent, for example 2 goes through as a TinyInt.
if(p_ifld.CategoryFilterType!=1) {
cmd.Parameters.Add("@CategoryFilterType",SqlDbType.TinyInt).Value= p_ifld.CategoryFilterType;
}
if(!p_ifld.PermissionSettingsSource) {//then send param
cmd.Parameters.Add("@PermissionSettingsSource",SqlDbType.Bit).Value= p_ifld.PermissionSettingsSource;
}
if(!p_ifld.FillterSettingsSource) {//then send param
cmd.Parameters.Add("@FillterSettingsSource",SqlDbType.Bit).Value= p_ifld.FillterSettingsSource;
}
if(p_ifld.HideUnlocalizedItems==true) {
cmd.Parameters.Add("@HideUnlocalizedItems",SqlDbType.Bit).Value= p_ifld.HideUnlocalizedItems;
}
if(!String.IsNullOrEmpty( p_ifld.NewsFilterCategories )) {
cmd.Parameters.Add("@NewsFilterCategories",SqlDbType.NVarChar,1000).Value= p_ifld.NewsFilterCategories;
}
if(!String.IsNullOrEmpty( p_ifld.NewsFilterAuthors)) {
cmd.Parameters.Add("@NewsFilterAuthors",SqlDbType.NVarChar,1000).Value= p_ifld.NewsFilterAuthors;
}
if(!String.IsNullOrEmpty( p_ifld.NewsFilterGroups )) {
cmd.Parameters.Add("@NewsFilterGroups",SqlDbType.NVarChar,1000).Value= p_ifld.NewsFilterGroups;
}
if(p_ifld.FilterByTagID.HasValue) {
cmd.Parameters.Add("@FilterByTagID",SqlDbType.Int).Value= p_ifld.FilterByTagID.Value;
}
if(p_ifld.AdminFuturePostsVisible==true) {
cmd.Parameters.Add("@AdminFuturePostsVisible",SqlDbType.Bit).Value= p_ifld.AdminFuturePostsVisible;
}
if(p_ifld.UseAndOperator) {
cmd.Parameters.Add("@UseAndOperator",SqlDbType.Bit).Value= p_ifld.UseAndOperator;
}
if(p_ifld.GoogleMapsFilter!= GoogleMapsFilter.None) {
// The enum is cast to byte to fit the TinyInt parameter, and None is never sent.
cmd.Parameters.Add("@GoogleMapsFilter",SqlDbType.TinyInt).Value= (byte)p_ifld.GoogleMapsFilter;
}
if(p_ifld.OrderByID.HasValue) {
cmd.Parameters.Add("@OrderByID",SqlDbType.Int).Value= p_ifld.OrderByID.Value;
}
// SearchOnlySelectedCFGroup is considered only when a fields template is given.
if(p_ifld.FieldsTemplateID.HasValue) {
cmd.Parameters.Add("@FieldsTemplateID",SqlDbType.Int).Value= p_ifld.FieldsTemplateID.Value;
if(p_ifld.SearchOnlySelectedCFGroup==true) {
cmd.Parameters.Add("@SearchOnlySelectedCFGroup",SqlDbType.Bit).Value= p_ifld.SearchOnlySelectedCFGroup;
}
}
#pragma warning disable CS0618
if(!String.IsNullOrEmpty( p_ifld.CFGeneratedSQL)) {
// A size of -1 declares nvarchar(max), so the text is sent without truncation.
cmd.Parameters.Add("@CFGeneratedSQL",SqlDbType.NVarChar,-1).Value= p_ifld.CFGeneratedSQL;
}
#pragma warning restore CS0618
// SearchNewsFields is sent only together with a find condition.
if(!String.IsNullOrEmpty( p_ifld.SimpleSearchFindCondition)) {
cmd.Parameters.Add("@SimpleSearchFindCondition",SqlDbType.NVarChar,2048).Value= p_ifld.SimpleSearchFindCondition;
cmd.Parameters.Add("@SearchNewsFields",SqlDbType.TinyInt).Value= (byte)p_ifld.SearchNewsFields;
}
#pragma warning disable CS0618
if(!String.IsNullOrEmpty( p_ifld.SysDatesWhereCondition)) {
cmd.Parameters.Add("@SysDatesWhereCondition",SqlDbType.NVarChar,300).Value= p_ifld.SysDatesWhereCondition;
}
#pragma warning restore CS0618
if(p_ifld.IsPortalSharing) {
cmd.Parameters.Add("@IsPortalSharing",SqlDbType.Bit).Value= p_ifld.IsPortalSharing;
}
if(p_ifld.CanEditAllContent) {
cmd.Parameters.Add("@CanEditAllContent",SqlDbType.Bit).Value= p_ifld.CanEditAllContent;
}
// This flag goes out whenever it is not true, so a false value overrides the procedure's default.
if(p_ifld.QueryPermissionsPerArticles != true) {//then send param
cmd.Parameters.Add("@QueryPermissionsPerArticles",SqlDbType.Bit).Value= p_ifld.QueryPermissionsPerArticles;
}
if(!p_ifld.QueryModulePermissions ) {//then send param
cmd.Parameters.Add("@QueryModulePermissions",SqlDbType.Bit).Value= p_ifld.QueryModulePermissions;
}
// The letter filter is limited to 20 characters, and the alphabet list to 2000.
if(!String.IsNullOrEmpty( p_ifld.ByLetter )) {
cmd.Parameters.Add("@ByLetter",SqlDbType.NVarChar,20).Value= p_ifld.ByLetter;
}
if(!String.IsNullOrEmpty( p_ifld.Alphabet )) {
cmd.Parameters.Add("@Alphabet",SqlDbType.NVarChar,2000).Value= p_ifld.Alphabet;
}
#pragma warning disable CS0618
if(!String.IsNullOrEmpty( p_ifld.PartialSql )) {
cmd.Parameters.Add("@PartialSql",SqlDbType.NVarChar,-1).Value= p_ifld.PartialSql;
}
#pragma warning restore CS0618
// In debug mode the procedure is asked for its statement text instead of rows. ExecuteScalar reads
// the first column of the first row, and that text is wrapped in an exception so it can be logged
// under code "27". The returned list stays empty.
if(CodesAndSettings.DebugMode) {
cmd.Parameters.Add("@RunAndReturnStatementString",SqlDbType.Bit).Value=true;
// SingleResult reads only the first result set. Rows with no data add nothing.
Exception excp=new Exception(Convert.ToString(cmd.ExecuteScalar())); DataAccess.LogException(excp,"27", 1, PortalController.GetCurrentPortalSettings());}else {using(SqlDataReader drd=cmd.ExecuteReader(CommandBehavior.SingleResult)){ if(drd.HasRows) {
 // Each row gives the letter from ByLetter and the count from Count1. A null ByLetter becomes an
 // empty string, but a null Count1 makes Convert.ToInt32 throw. That exception lands in the catch
 // below, so only the rows read before it are kept.
 while(drd.Read()) {SearchArticlesByLetter.Add(new SearchLetter{StartsWith=Convert.ToString(drd["ByLetter"]),Count=Convert.ToInt32(drd["Count1"])});}
}}}}}}catch(Exception exc){DataAccess.LogException(exc,"28", 1, PortalController.GetCurrentPortalSettings());}
// The list is returned whether the query ran, ran in debug mode, or failed.
return SearchArticlesByLetter;
}


        #endregion //"Begin Data Functions"
    }
}
