/*
 * Reads and writes the news module's workflow tables with parameterised SQL. These cover workflow
 * definitions, their states, per-state approval permissions for roles and users, each article's
 * record in each state, the edit-user history of those records and a state log. Each public static
 * method builds its SQL with the owner/qualifier prefix, runs one command on its own connection
 * and maps the rows into view objects, so calls share no state and no transaction spans two
 * methods. None of the delete methods removes dependent rows in other tables, so callers combine
 * them in the order they need. The methods that catch exceptions log them through
 * DataAccess.LogException and rethrow them unchanged.
 */
using DotNetNuke.Entities.Portals;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace EvriRen.Modules.LanraVexNews.Workflows
{
    /// <summary>
    /// Data access for workflows, their states, state approval permissions and the per-article
    /// state records and logs. Every method opens its own connection from QuasaRiaConnectionManager,
    /// and every table name is prefixed with GetOwnerAndQualifier().
    /// </summary>
    public static class WorkflowsDB
    {
        /// <summary>
        /// Returns the workflows the given portal can see: every row with WorkflowType 2 in any
        /// portal, plus the rows whose PortalId equals the argument. Four correlated subqueries add
        /// the usage counts from which InUse and NumberOfStates are derived. An empty result gives
        /// an empty list, never null.
        /// </summary>
        public static List<WorkflowViewMeta> GetAllWorkflows(int PortalId)
        {
            List<WorkflowViewMeta> meta = new List<WorkflowViewMeta>();
            // The connection is used without calling Open, so this relies on GetDBConnection
            // returning a connection that is already open. The using block closes it after the
            // return statement inside it has been evaluated.
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // ArticleCount counts only articles with IsDeleted=0 that point at the workflow.
                // CategoryCount counts categories bound to it. ArticleStateCount counts article
                // state rows in any of the workflow's states, whether or not the article is
                // deleted. NumberOfStates counts the workflow's states.
                SqlCommand cmd = new SqlCommand("select "
                 + QuasaRiaConnectionManager.GetOwnerAndQualifier()
                   + "Workflow.Id,"
                   + QuasaRiaConnectionManager.GetOwnerAndQualifier()
                   + "Workflow.PortalId,"
                   + QuasaRiaConnectionManager.GetOwnerAndQualifier()
                   + "Workflow.Name,"
                   + QuasaRiaConnectionManager.GetOwnerAndQualifier()
                   + "Workflow.Description,"
                   + QuasaRiaConnectionManager.GetOwnerAndQualifier()
                   + "Workflow.CreatedDate,"
                   + QuasaRiaConnectionManager.GetOwnerAndQualifier()
                   + "Workflow.WorkflowType, (select count(*) from "
                     + QuasaRiaConnectionManager.GetOwnerAndQualifier()
                     + "Article a where a.WorkflowId=Workflow.Id and a.IsDeleted=0) as ArticleCount,"
                     + "(select count(*) from "
                     + QuasaRiaConnectionManager.GetOwnerAndQualifier()
                     + "Category where "
                     + QuasaRiaConnectionManager.GetOwnerAndQualifier()
                     + "Category.WorkflowId=Workflow.Id) as CategoryCount"
                     + ",(select count(*) from "
                     + QuasaRiaConnectionManager.GetOwnerAndQualifier()
                     + "Article_Workflow_States aws inner join "
                     + QuasaRiaConnectionManager.GetOwnerAndQualifier()
                     + "Workflow_States ws on aws.StateId=ws.StateId where ws.WorkflowId=Workflow.Id) as ArticleStateCount"
                     + ",(select count(*) from "
                     + QuasaRiaConnectionManager.GetOwnerAndQualifier()
                     + "Workflow_States where "
                     + QuasaRiaConnectionManager.GetOwnerAndQualifier()
                     + "Workflow_States.WorkflowId=Workflow.Id) as NumberOfStates"
                     + " from "
                     + QuasaRiaConnectionManager.GetOwnerAndQualifier()
                     + "Workflow "
                     + "where (Workflow.WorkflowType=2 or Workflow.PortalId=@PortalId)", cn);

                try
                {
                    // PortalId is bound as a parameter, while only the table prefix is
                    // concatenated into the SQL text.
                    cmd.Parameters.Add("@PortalId", System.Data.SqlDbType.Int).Value = PortalId;

                    // SingleResult is enough because the statement is one SELECT that produces a
                    // single result set.
                    SqlDataReader myreader = cmd.ExecuteReader(System.Data.CommandBehavior.SingleResult);
                    try
                    {
                        // If there are no rows the loop is skipped and the list stays empty, which
                        // callers receive as a normal result.
                        if (myreader.HasRows)
                        {
                            while (myreader.Read())
                            {
                                WorkflowViewMeta w = new WorkflowViewMeta();

                                w.Id = (int)myreader["Id"];
                                // PortalId is nullable in the table. When it is NULL the property
                                // keeps its default value, so a missing portal is not marked in
                                // any special way.
                                if (myreader["PortalId"] != DBNull.Value)
                                {
                                    w.PortalId = (int)myreader["PortalId"];
                                }

                                w.Name = (string)myreader["Name"];
                                // A NULL Description leaves the property at its default and is not
                                // turned into an empty string.
                                if (myreader["Description"] != DBNull.Value)
                                {
                                    w.Description = (string)myreader["Description"];
                                }

                                w.CreatedDate = (DateTime)myreader["CreatedDate"];
                                // The stored integer is cast straight to the enum. A value the
                                // enum does not define still casts, without an error.
                                w.WorkflowType = (Workflowtype)((int)myreader["WorkflowType"]);
                                // A workflow counts as in use if its type is anything other than
                                // UserDefind, or if any of the three counts is above zero. For
                                // example, a user-defined workflow with 0 articles, 0 categories
                                // and 0 article state rows gives false, and the same workflow with
                                // one category gives true. A workflow whose articles are all
                                // deleted but still have state rows stays in use through
                                // ArticleStateCount.
                                w.InUse = w.WorkflowType != Workflowtype.UserDefind || ((int)myreader["ArticleCount"]) > 0 || ((int)myreader["CategoryCount"]) > 0 || ((int)myreader["ArticleStateCount"]) > 0;
                                w.NumberOfStates = (int)myreader["NumberOfStates"];

                                meta.Add(w);
                            }
                        }
                    }
                    finally
                    {
                        // The reader is disposed before the command in the outer finally, and both
                        // before the connection, so nothing is still open when the using block
                        // ends.
                        myreader.Dispose();
                    }
                }
                finally
                {
                    cmd.Dispose();
                }
                return meta;
            }
        }

        /// <summary>
        /// Loads one workflow by Id with the same usage counts and InUse rule as GetAllWorkflows.
        /// It returns null when no row matches. The portal filter is not applied here, so any
        /// portal's workflow can be fetched by Id.
        /// </summary>
        public static WorkflowViewMeta GetWorkflowViewMeta(int id)
        {
            WorkflowViewMeta meta = null;
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The column list and subqueries match GetAllWorkflows, and only the WHERE clause
                // differs, so changes to the projection have to be made in both places to keep the
                // two results consistent.
                SqlCommand cmd = new SqlCommand("select "
                + QuasaRiaConnectionManager.GetOwnerAndQualifier()
                  + "Workflow.Id,"
                  + QuasaRiaConnectionManager.GetOwnerAndQualifier()
                  + "Workflow.PortalId,"
                  + QuasaRiaConnectionManager.GetOwnerAndQualifier()
                  + "Workflow.Name,"
                  + QuasaRiaConnectionManager.GetOwnerAndQualifier()
                  + "Workflow.Description,"
                  + QuasaRiaConnectionManager.GetOwnerAndQualifier()
                  + "Workflow.CreatedDate,"
                  + QuasaRiaConnectionManager.GetOwnerAndQualifier()
                  + "Workflow.WorkflowType, (select count(*) from "
                    + QuasaRiaConnectionManager.GetOwnerAndQualifier()
                    + "Article a where a.WorkflowId=Workflow.Id and a.IsDeleted=0) as ArticleCount,"
                    + "(select count(*) from "
                    + QuasaRiaConnectionManager.GetOwnerAndQualifier()
                    + "Category where "
                    + QuasaRiaConnectionManager.GetOwnerAndQualifier()
                    + "Category.WorkflowId=Workflow.Id) as CategoryCount"
                    + ",(select count(*) from "
                    + QuasaRiaConnectionManager.GetOwnerAndQualifier()
                    + "Article_Workflow_States aws inner join "
                    + QuasaRiaConnectionManager.GetOwnerAndQualifier()
                    + "Workflow_States ws on aws.StateId=ws.StateId where ws.WorkflowId=Workflow.Id) as ArticleStateCount"
                    + ",(select count(*) from "
                    + QuasaRiaConnectionManager.GetOwnerAndQualifier()
                    + "Workflow_States where "
                    + QuasaRiaConnectionManager.GetOwnerAndQualifier()
                    + "Workflow_States.WorkflowId=Workflow.Id) as NumberOfStates"
                    + " from "
                    + QuasaRiaConnectionManager.GetOwnerAndQualifier()
                    + "Workflow "
                    + "where Workflow.Id=@Id", cn);

                try
                {
                    cmd.Parameters.Add("@Id", System.Data.SqlDbType.Int).Value = id;

                    SqlDataReader myreader = cmd.ExecuteReader(System.Data.CommandBehavior.SingleResult);
                    try
                    {
                        if (myreader.HasRows)
                        {
                            // A new object is created for each row read, so if more than one row
                            // came back the last one read would be the one returned.
                            while (myreader.Read())
                            {
                                meta = new WorkflowViewMeta();

                                meta.Id = (int)myreader["Id"];
                                if (myreader["PortalId"] != DBNull.Value)
                                {
                                    meta.PortalId = (int)myreader["PortalId"];
                                }

                                meta.Name = (string)myreader["Name"];
                                if (myreader["Description"] != DBNull.Value)
                                {
                                    meta.Description = (string)myreader["Description"];
                                }

                                meta.CreatedDate = (DateTime)myreader["CreatedDate"];
                                meta.WorkflowType = (Workflowtype)((int)myreader["WorkflowType"]);
                                // The same InUse rule as in GetAllWorkflows: any non-UserDefind
                                // type is always in use, and a user-defined one is in use only
                                // when at least one count is positive.
                                meta.InUse = meta.WorkflowType != Workflowtype.UserDefind || ((int)myreader["ArticleCount"]) > 0 || ((int)myreader["CategoryCount"]) > 0 || ((int)myreader["ArticleStateCount"]) > 0;
                                meta.NumberOfStates = (int)myreader["NumberOfStates"];
                            }
                        }
                    }
                    finally
                    {
                        myreader.Dispose();
                    }
                }
                finally
                {
                    cmd.Dispose();
                }
                return meta;
            }
        }

        /// <summary>
        /// Loads the plain Workflow entity by Id through SELECT *, with none of the usage counts or
        /// state totals. It returns null when the Id does not exist. The mapping reads only the
        /// named columns, so extra columns in the table are ignored.
        /// </summary>
        public static Workflow GetWorkflow(int WorkflowId)
        {
            Workflow meta = null;
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("SELECT * FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "Workflow WHERE Id=@Id", cn))
                {
                    cmd.Parameters.Add("@Id", System.Data.SqlDbType.Int).Value = WorkflowId;
                    // The reader, command and connection are all in using blocks here, which
                    // disposes them the same way the explicit finally blocks do in the other
                    // readers.
                    using (SqlDataReader myreader = cmd.ExecuteReader(System.Data.CommandBehavior.SingleResult))
                    {
                        if (myreader.HasRows)
                        {
                            while (myreader.Read())
                            {
                                meta = new Workflow();

                                meta.Id = (int)myreader["Id"];
                                // A NULL PortalId leaves the property at its default, in the same
                                // way as the view-meta readers.
                                if (myreader["PortalId"] != DBNull.Value)
                                {
                                    meta.PortalId = (int)myreader["PortalId"];
                                }

                                meta.Name = (string)myreader["Name"];
                                if (myreader["Description"] != DBNull.Value)
                                {
                                    meta.Description = (string)myreader["Description"];
                                }

                                meta.CreatedDate = (DateTime)myreader["CreatedDate"];
                                meta.WorkflowType = (Workflowtype)((int)myreader["WorkflowType"]);
                            }
                        }
                    }
                }
            }
            return meta;
        }

        /// <summary>
        /// Deletes only the Workflow row with this Id. States, permissions, and article or category
        /// references to it are not touched here, so callers that want those gone remove them with
        /// the other methods. A nonexistent Id simply affects zero rows.
        /// </summary>
        public static void DeleteWorkflow(int Id)
        {
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "Workflow WHERE Id=@Id", cn))
                {
                    cmd.Parameters.Add("@Id", System.Data.SqlDbType.Int).Value = Id;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Inserts a workflow and returns its new identity value. PortalId, Name, Description and
        /// WorkflowType come from the passed object, and CreatedDate is not sent, so the table
        /// supplies it. The returned id is only reached on success, because failures are rethrown.
        /// </summary>
        public static int InsertWorkflow(Workflow workflow)
        {
            int id = 0;
            try
            {
                // The prefix is fetched once and reused to qualify the table and column names in
                // the INSERT text.
                string ownerandQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand("INSERT INTO " + ownerandQualifier + "Workflow " +
                        "(" + ownerandQualifier + "Workflow.PortalId," + ownerandQualifier + "Workflow.Name, " + ownerandQualifier + "Workflow.Description, Workflow.WorkflowType) " +
                        "VALUES(@PortalId,@Name, @Description, @WorkflowType) select @@IDENTITY; ", conn))
                    {
                        cmd.Parameters.Add("@PortalId", System.Data.SqlDbType.Int).Value = workflow.PortalId;
                        // Name and Description are assigned as they are. A null reference, as
                        // opposed to DBNull.Value, leaves the parameter without a value, and
                        // SqlClient then fails the command because the parameter was not supplied.
                        cmd.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 250).Value = workflow.Name;
                        cmd.Parameters.Add("@Description", System.Data.SqlDbType.NVarChar, 2000).Value = workflow.Description;
                        cmd.Parameters.Add("@WorkflowType", System.Data.SqlDbType.Int).Value = (int)workflow.WorkflowType;
                        // The identity comes back as a numeric value, not an int, so
                        // Convert.ToInt32 is used instead of a direct cast.
                        id = Convert.ToInt32(cmd.ExecuteScalar());
                    }
                }
            }
            catch (Exception exc)
            {
                // The error is logged with a freshly constructed PortalSettings and then rethrown
                // with throw;, which keeps the original stack trace for the caller.
                DataAccess.LogException(exc, "LanraVexworkflow - dbiis", DataAccess.WslLogType.Error_Logging, new PortalSettings());
                throw;
            }
            return id;
        }

        /// <summary>
        /// Changes only Name and Description. PortalId, WorkflowType and CreatedDate keep their
        /// stored values, and an unknown id affects no rows without raising an error.
        /// </summary>
        public static void UpdateWorkflow(int id, string name, string description)
        {
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "Workflow " +
                        "SET " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "Workflow.Name=@Name," + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "Workflow.Description=@Description WHERE Id=@Id", conn))
                {
                    cmd.Parameters.Add("@Id", System.Data.SqlDbType.Int).Value = id;
                    cmd.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 250).Value = name;
                    // SqlClient cuts input strings to the declared parameter size before sending
                    // them, so Name is limited to 250 characters and Description to 200 characters
                    // in this update.
                    cmd.Parameters.Add("@Description", System.Data.SqlDbType.NVarChar, 200).Value = description;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Points one article at another workflow by setting Article.WorkflowId. The article's
        /// existing rows in Article_Workflow_States are left in place;
        /// DeleteAllArticleWorkflowStates is the method that clears them.
        /// </summary>
        public static void UpdateArticleWorkflowId(int articleId, int workflowId)
        {
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "Article " +
                        "SET WorkflowId=@WorkFlowId WHERE Id=@ArticleId", conn))
                {
                    cmd.Parameters.Add("@ArticleId", System.Data.SqlDbType.Int).Value = articleId;
                    cmd.Parameters.Add("@WorkFlowId", System.Data.SqlDbType.Int).Value = workflowId;
                    cmd.ExecuteNonQuery();
                }
            }
        }


        /// <summary>
        /// Lists every state of one workflow, with a flag showing whether articles use the workflow
        /// and one showing whether any article rows sit in each state. The query has no ORDER BY,
        /// so the rows come in whatever order the server returns, and callers sort by Position if
        /// they need the sequence.
        /// </summary>
        public static List<WorkflowStateViewMeta> GetAllWorkflowStates(int WorkflowId)
        {
            List<WorkflowStateViewMeta> meta = new List<WorkflowStateViewMeta>();
            // A WorkflowId of 0 returns an empty list without opening a connection.
            if (WorkflowId == 0)
            {
                return meta;
            }
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // WorkflowStateCount counts the article rows recorded in this state. WFInUse
                // counts every article whose WorkflowId is this workflow, with no IsDeleted
                // filter, unlike ArticleCount in GetAllWorkflows.
                SqlCommand cmd = new SqlCommand("SELECT " +
                                QuasaRiaConnectionManager.GetOwnerAndQualifier() + "Workflow_States.StateId, " +
                                QuasaRiaConnectionManager.GetOwnerAndQualifier() + "Workflow_States.WorkflowId, " +
                                QuasaRiaConnectionManager.GetOwnerAndQualifier() + "Workflow_States.Title, " +
                                QuasaRiaConnectionManager.GetOwnerAndQualifier() + "Workflow_States.Position, " +
                                QuasaRiaConnectionManager.GetOwnerAndQualifier() + "Workflow_States.StateType, " +
                                "(SELECT COUNT(*) FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "Article_Workflow_States WHERE " +
                                QuasaRiaConnectionManager.GetOwnerAndQualifier() + "Article_Workflow_States.StateID=Workflow_States.StateID) AS WorkflowStateCount, " +
                                "(SELECT COUNT(*) FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "Article WHERE " +
                                QuasaRiaConnectionManager.GetOwnerAndQualifier() + "Article.WorkflowId=Workflow_States.WorkflowId) AS WFInUse " +
                                "FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "Workflow_States WHERE " +
                                QuasaRiaConnectionManager.GetOwnerAndQualifier() + "Workflow_States.WorkflowId=@WorkflowId", cn);


                try
                {
                    cmd.Parameters.Add("@WorkflowId", System.Data.SqlDbType.Int).Value = WorkflowId;

                    SqlDataReader myreader = cmd.ExecuteReader(System.Data.CommandBehavior.SingleResult);
                    try
                    {
                        if (myreader.HasRows)
                        {
                            while (myreader.Read())
                            {
                                WorkflowStateViewMeta smeta = new WorkflowStateViewMeta();

                                smeta.StateId = (int)myreader["StateId"];
                                smeta.WorkflowId = (int)myreader["WorkflowId"];

                                smeta.Title = (string)myreader["Title"];
                                smeta.Position = (int)myreader["Position"];
                                smeta.WorkflowStateType = (WorkflowStateType)((int)myreader["StateType"]);

                                // WFInUse depends only on the workflow, so every state in the
                                // returned list carries the same WorkflowInUse value.
                                smeta.WorkflowInUse = ((int)myreader["WFInUse"]) > 0;
                                // A state is marked in use as soon as a single article row
                                // references it. For example, a count of 1 gives true and a count
                                // of 0 gives false.
                                smeta.WorkflowStateInUse = ((int)myreader["WorkflowStateCount"]) > 0;
                                meta.Add(smeta);
                            }
                        }
                    }
                    finally
                    {
                        myreader.Dispose();
                    }
                }
                finally
                {
                    cmd.Dispose();
                }
                return meta;
            }
        }

        /// <summary>
        /// Renames a state and changes nothing else. UpdateWorkflowStateTitle is the variant that
        /// also rewrites AllRolesApprove.
        /// </summary>
        public static void UpdateWorkflowState(int StateId, string Title)
        {
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "Workflow_States " +
                        "SET " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "Workflow_States.Title=@Title WHERE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "Workflow_States.StateId=@StateId", cn))
                {
                    cmd.Parameters.Add("@StateId", System.Data.SqlDbType.Int).Value = StateId;
                    cmd.Parameters.Add("@Title", System.Data.SqlDbType.NVarChar, 250).Value = Title;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Deletes only the Workflow_States row. Its permissions are removed by
        /// DeleteStateRoleAndUserPermissions and its article rows by DeleteArticleWorkflowState,
        /// which the caller runs separately.
        /// </summary>
        public static void DeleteWorkflowState(int StateId)
        {
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "Workflow_States " +
                        "WHERE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "Workflow_States.StateId=@StateId", cn))
                {
                    cmd.Parameters.Add("@StateId", System.Data.SqlDbType.Int).Value = StateId;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Inserts a state and returns its identity. Position is not in the column list, so it
        /// takes whatever the table supplies. The object's AllUserEdit value is stored in the
        /// AllRolesApprove column, the same column GetArticleWorkflowStates and GetWorkflowState
        /// read back into AllUserEdit.
        /// </summary>
        public static int InsertWorkflowState(WorkflowState workflow)
        {
            int id = 0;
            try
            {
                string ownerandQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand("INSERT INTO " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "Workflow_States" +
                        "(" + ownerandQualifier + "Workflow_States.WorkflowId, " + ownerandQualifier + "Workflow_States.Title, " + ownerandQualifier + "Workflow_States.StateType," + ownerandQualifier + "Workflow_States.AllRolesApprove) " +
                        "VALUES(@WorkflowId,@Title, @StateType,@AllRolesApprove) select @@IDENTITY; ", conn))
                    {
                        cmd.Parameters.Add("@WorkflowId", System.Data.SqlDbType.Int).Value = workflow.WorkflowId;
                        cmd.Parameters.Add("@Title", System.Data.SqlDbType.NVarChar, 250).Value = workflow.Title;
                        // The state type enum is stored as its integer value, which the readers
                        // cast back to WorkflowStateType.
                        cmd.Parameters.Add("@StateType", System.Data.SqlDbType.Int).Value = (int)workflow.WorkflowStateType;
                        cmd.Parameters.Add("@AllRolesApprove", System.Data.SqlDbType.Bit).Value = workflow.AllUserEdit;
                        // As in InsertWorkflow, @@IDENTITY arrives as a numeric value and is
                        // converted to int.
                        id = Convert.ToInt32(cmd.ExecuteScalar());
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "LanraVexworkflow - dbiis", DataAccess.WslLogType.Error_Logging, new PortalSettings());
                throw;
            }
            return id;
        }

        /// <summary>
        /// Sets both Title and AllRolesApprove for one state. ExecuteScalar on an UPDATE has no
        /// result set to return, and its return value is ignored here.
        /// </summary>
        public static void UpdateWorkflowStateTitle(int stateid, string title, bool allRolesApprove)
        {
            try
            {
                string ownerandQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand("UPDATE " + ownerandQualifier + "Workflow_States SET  Title = @Title,AllRolesApprove=@AllRolesApprove  where StateId = @StateId", conn))
                    {
                        cmd.Parameters.Add("@StateId", System.Data.SqlDbType.Int).Value = stateid;
                        cmd.Parameters.Add("@Title", System.Data.SqlDbType.NVarChar, 250).Value = title;
                        cmd.Parameters.Add("@AllRolesApprove", System.Data.SqlDbType.Bit).Value = allRolesApprove;
                        cmd.ExecuteScalar();
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "LanraVexworkflow - dbiis", DataAccess.WslLogType.Error_Logging, new PortalSettings());
                throw;
            }
        }


        /// <summary>
        /// Upserts the record of one article in one state, using StateId plus the Id column, which
        /// holds the article id, as the key. An existing row gets new FinishedBy and StateStatus
        /// values; otherwise a new row is inserted. Neither branch sets LastEditTime.
        /// </summary>
        public static int InsertUpdateArticleWorkflowState(WorkflowArticleState workflowArticleState)
        {
            int id = 0;
            try
            {
                string ownerandQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // Both branches end with select @StateId, so the value returned is the state
                    // id that was passed in and not the row's own identity. For example, StateId 7
                    // with article 42 returns 7 whether the row was updated or inserted.
                    using (SqlCommand cmd =
                        new SqlCommand("IF EXISTS (SELECT 1 FROM " + ownerandQualifier + "Article_Workflow_States WHERE " + ownerandQualifier + "Article_Workflow_States.StateId = @StateId AND " + ownerandQualifier + "Article_Workflow_States.Id = @ArticleId) " +
                                                      "BEGIN " +
                                                      "UPDATE " + ownerandQualifier + "Article_Workflow_States SET " + ownerandQualifier + "Article_Workflow_States.FinishedBy =@FinishedBy, " + ownerandQualifier + "Article_Workflow_States.StateStatus=@StateStatus WHERE " + ownerandQualifier + "Article_Workflow_States.StateId = @StateId AND Id=@ArticleId  select @StateId; END " +
                                                      "ELSE " +
                                                      "BEGIN " +
                                                      "INSERT INTO " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "Article_Workflow_States (StateId, Id, FinishedBy,StateStatus) " +
                                                      "VALUES(@StateId,@ArticleId, @FinishedBy,@StateStatus); select @StateId;  " +
                                                      "END ", conn))
                    {
                        cmd.Parameters.Add("@StateId", System.Data.SqlDbType.Int).Value = workflowArticleState.StateId;
                        cmd.Parameters.Add("@ArticleId", System.Data.SqlDbType.Int).Value = workflowArticleState.ArticleId;

                        // A null FinishedByUserId and the value -1 are both stored as NULL. For
                        // example, -1 becomes NULL and 15 is stored as 15.
                        if (!workflowArticleState.FinishedByUserId.HasValue || workflowArticleState.FinishedByUserId.Value == -1)
                        {
                            cmd.Parameters.Add("@FinishedBy", System.Data.SqlDbType.Int).Value = DBNull.Value;
                        }
                        else
                        {
                            cmd.Parameters.Add("@FinishedBy", System.Data.SqlDbType.Int).Value = workflowArticleState.FinishedByUserId;
                        }


                        // The status enum is stored as an int, which GetArticleWorkflowStates
                        // reads back as ArticleWorkflowStateStatus.
                        cmd.Parameters.Add("@StateStatus", System.Data.SqlDbType.Int).Value = (int)workflowArticleState.Status;
                        // A direct cast works because @StateId is bound as an Int, so the selected
                        // scalar is already an int.
                        id = (int)cmd.ExecuteScalar();
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "LanraVexworkflow - dbiis", DataAccess.WslLogType.Error_Logging, new PortalSettings());
                throw;
            }

            return id;
        }


        /// <summary>
        /// Removes the record of one article in one state. Edit-user history rows that refer to it
        /// through StateItemId are not deleted here.
        /// </summary>
        public static void DeleteArticleWorkflowState(int articleId, int stateId)
        {
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "Article_Workflow_States WHERE " +
                    QuasaRiaConnectionManager.GetOwnerAndQualifier() + "Article_Workflow_States.Id=@Id AND " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "Article_Workflow_States.StateId=@StateId", cn))
                {
                    cmd.Parameters.Add("@Id", System.Data.SqlDbType.Int).Value = articleId;
                    cmd.Parameters.Add("@StateId", System.Data.SqlDbType.Int).Value = stateId;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Removes every approval permission, both role rows and user rows, of one state. The inner
        /// join to Workflow_States means rows are only deleted while the state row still exists, so
        /// this has to run before DeleteWorkflowState; afterwards the join matches nothing and the
        /// permissions stay.
        /// </summary>
        public static void DeleteStateRoleAndUserPermissions(int stateId)
        {
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("DELETE A  from " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "Workflow_States_Permission A join " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "Workflow_States B  on A.StateId=B.StateId WHERE  A.StateId=@StateId", cn))
                {
                    cmd.Parameters.Add("@StateId", System.Data.SqlDbType.Int).Value = stateId;
                    cmd.ExecuteNonQuery();
                }
            }
        }



        /// <summary>
        /// Removes the article's rows in every state of every workflow, regardless of WorkflowId.
        /// To keep a trace in the log, call CopyFromArticleWorkflowStateToLog first, because the
        /// copy reads these same rows.
        /// </summary>
        public static void DeleteAllArticleWorkflowStates(int articleId)
        {
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "Article_Workflow_States WHERE " +
                    QuasaRiaConnectionManager.GetOwnerAndQualifier() + "Article_Workflow_States.Id=@Id", cn))
                {
                    cmd.Parameters.Add("@Id", System.Data.SqlDbType.Int).Value = articleId;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public static int InsertArticleWorkflowStateLog(WorkflowArticleStateLog workflowArticleStateLog)
        {
            int id = 0;
            try
            {
                string ownerandQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd =
                        new SqlCommand("INSERT INTO " + ownerandQualifier + "Article_Workflow_states_log " + "(StateId, Id, UserId, DateFinished,EditStatus) " +
                                                      "VALUES(@StateId,@ArticleId, @UserId,@DateFinished,@LogAction);  " + " SELECT SCOPE_IDENTITY() ", conn))
                    {
                        cmd.Parameters.Add("@StateId", System.Data.SqlDbType.Int).Value = workflowArticleStateLog.StateId;
                        cmd.Parameters.Add("@ArticleId", System.Data.SqlDbType.Int).Value = workflowArticleStateLog.ArticleId;

                        // Only an explicit -1 is turned into NULL here. Every other case,
                        // including a UserId with no value, is passed to
                        // StringHelpers.ValueOrDBnull.
                        if (workflowArticleStateLog.UserId.HasValue && workflowArticleStateLog.UserId.HasValue && workflowArticleStateLog.UserId.Value == -1)
                        {
                            cmd.Parameters.Add("@UserId", System.Data.SqlDbType.Int).Value = DBNull.Value;
                        }
                        else
                        {
                            cmd.Parameters.Add("@UserId", System.Data.SqlDbType.Int).Value = StringHelpers.ValueOrDBnull(workflowArticleStateLog.UserId);
                        }


                        cmd.Parameters.Add("@DateFinished", System.Data.SqlDbType.DateTime).Value = workflowArticleStateLog.DateFinished;

                        // EditStatus is sent as a Bit, so the log column holds a two-valued flag
                        // rather than an enum value.
                        cmd.Parameters.Add("@LogAction", System.Data.SqlDbType.Bit).Value = workflowArticleStateLog.EditStatus;
                        id = Convert.ToInt32(cmd.ExecuteScalar());
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "LanraVexworkflow - dbiis", DataAccess.WslLogType.Error_Logging, new PortalSettings());
                throw;
            }
            return id;
        }

        /// <summary>
        /// Adds one edit-history row for an article state record. ArticleStateItemId is matched
        /// against Article_Workflow_States.StateItemId, the join GetArticleWorkflowStates uses to
        /// build each state's edit list.
        /// </summary>
        public static void InsertArticleWorkflowStateUserEdit(int ArticleStateItemId, int UserId, ArticleWorkflowStateEditedStatus articleWorkflowStateEditedStatus)
        {
            try
            {
                string ownerandQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand("INSERT INTO " + ownerandQualifier + "Article_Workflow_states_EditUsers " + "(StateItemId, UserId,EditStatus) " +
                                                      "VALUES(@StateItemId, @UserId,@EditStatus);  " + " SELECT SCOPE_IDENTITY() ", conn))
                    {
                        cmd.Parameters.Add("@StateItemId", System.Data.SqlDbType.Int).Value = ArticleStateItemId;
                        // A UserId of -1 is stored as NULL. GetArticleWorkflowStates then finds no
                        // user for that row and shows its display name as "[system]".
                        if (UserId == -1)
                        {
                            cmd.Parameters.Add("@UserId", System.Data.SqlDbType.Int).Value = DBNull.Value;
                        }
                        else
                        {
                            cmd.Parameters.Add("@UserId", System.Data.SqlDbType.Int).Value = UserId;
                        }

                        cmd.Parameters.Add("@EditStatus", System.Data.SqlDbType.Int).Value = articleWorkflowStateEditedStatus;
                        // The SCOPE_IDENTITY() value that ExecuteScalar returns is discarded, so
                        // callers get no id for the new history row.
                        cmd.ExecuteScalar();
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "LanraVexworkflow - dbiis", DataAccess.WslLogType.Error_Logging, new PortalSettings());
                throw;
            }
        }


        /// <summary>
        /// Copies every current state row of the article into the log in one INSERT…SELECT.
        /// FinishedBy becomes UserId and LastEditTime becomes DateFinished, while EditStatus is not
        /// set by this statement. If the article has no state rows, nothing is inserted and no
        /// error is raised.
        /// </summary>
        public static void CopyFromArticleWorkflowStateToLog(int articleId)
        {
            try
            {
                string ownerandQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The copy works on whatever rows exist when it runs, so it has to come before
                    // DeleteAllArticleWorkflowStates to capture them.
                    using (SqlCommand cmd = new SqlCommand("INSERT INTO " + ownerandQualifier + "Article_Workflow_states_log(StateId, Id, UserId, DateFinished) " +
                                                      "SELECT StateId,Id,FinishedBy,LastEditTime FROM " + ownerandQualifier + "Article_Workflow_States WHERE " + ownerandQualifier + "Article_Workflow_States.Id=@ArticleId ", conn))
                    {
                        cmd.Parameters.Add("@ArticleId", System.Data.SqlDbType.Int).Value = articleId;
                        cmd.ExecuteScalar();
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "LanraVexworkflow - dbiis", DataAccess.WslLogType.Error_Logging, new PortalSettings());
                throw;
            }
        }

        /// <summary>
        /// Gets all states of the workflow together with the article's status and edit history in each state.
        /// </summary>
        /// <param name="articleid">The articleid.</param>
        /// <param name="userId">The user id (if User has approve right).</param>
        /// <returns></returns>
        public static List<WorkflowStateViewMeta> GetArticleWorkflowStates(int wotkflowId, int articleid, int userId)
        {
            // The list holds one entry per row of the final query. States the article has not
            // reached are included too, with their article-specific fields left unset.
            List<WorkflowStateViewMeta> meta = new List<WorkflowStateViewMeta>();
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                string ownerandQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                // The CTE left-joins all states of the workflow to the article's rows, so
                // unreached states keep NULL Id, FinishedBy and StateStatus. xmlItemData gathers
                // that state's edit history for the article as <Items><ItemData> XML, newest
                // first, and left-joins Users so that a missing user yields no DisplayName
                // element. The outer left join keeps permission rows granted to the user directly
                // or to a role the user holds that has not expired and has already taken effect. A
                // state with several matching permissions therefore appears once per match.
                SqlCommand cmd = new SqlCommand("with data as(SELECT  A.Id,B.StateId,B.WorkflowId,B.Title,B.Position,B.AllRolesApprove,B.StateType," +
                                "A.FinishedBy," +
                                 "A.StateStatus, [xmlItemData] = (SELECT D.DisplayName, C.Title as StateTitle,C.DateCreated,C.EditStatus FROM " + ownerandQualifier + "Article_Workflow_States O INNER JOIN " + ownerandQualifier + "Article_Workflow_States" +
                            "_EditUsers C ON O.StateItemId=C.StateItemId LEFT JOIN " + ownerandQualifier + "Users D on D.UserID=C.UserId WHERE O.StateId = B.StateId AND O.Id = A.Id AND O.StateId = A.StateId order by DateCreated desc for xml path ('ItemData'), root ('Items'), elements ) " +
                            " from " + ownerandQualifier + "Workflow_States B left JOIN " +
                            ownerandQualifier + "Article_Workflow_States A ON " +
                             "A.StateId=B.StateId and " + "A.Id=@ArticleId" +
                                " WHERE B.WorkflowId= @WorkFlowId) " +
                            " select data.Id,data.StateId,data.WorkflowId,data.Title,data.Position,data.AllRolesApprove,data.StateType,data.StateStatus, data.FinishedBy," + ownerandQualifier + "Workflow_States_Permission.RoleId,data.xmlItemData as xmlItemData, " +
                            " CASE WHEN " + ownerandQualifier + "Workflow_States_Permission.Workflow_States_PermissionId is NULL and " + ownerandQualifier + "Workflow_States_Permission.UserId is NULL THEN NULL Else 1 END  as CanuserApprove from data LEFT JOIN " + ownerandQualifier + "Workflow_States_Permission " +
                            " ON " + ownerandQualifier + "Workflow_States_Permission.StateId=data.StateId and (" + ownerandQualifier + "Workflow_States_Permission.UserId=@UserId or " + ownerandQualifier + "Workflow_States_Permission.RoleId IN(select " + ownerandQualifier + "UserRoles.RoleId from " + ownerandQualifier + "UserRoles where " + ownerandQualifier + "UserRoles.UserID=@UserId and ((" + ownerandQualifier + "UserRoles.ExpiryDate is null or " + ownerandQualifier + "UserRoles.ExpiryDate>GetDate() ) AND (" + ownerandQualifier + "UserRoles.EffectiveDate is null or (" + ownerandQualifier + "UserRoles.EffectiveDate<Getdate()) )))) ", cn);


                try
                {
                    // @UserId is used twice, once in the direct user check and once in the role
                    // lookup, and both take this single value.
                    cmd.Parameters.Add("@ArticleId", System.Data.SqlDbType.Int).Value = articleid;
                    cmd.Parameters.Add("@WorkFlowId", System.Data.SqlDbType.Int).Value = wotkflowId;
                    cmd.Parameters.Add("@UserId", System.Data.SqlDbType.Int).Value = userId;
                    SqlDataReader myreader = cmd.ExecuteReader(System.Data.CommandBehavior.SingleResult);
                    try
                    {
                        if (myreader.HasRows)
                        {
                            while (myreader.Read())
                            {
                                WorkflowStateViewMeta smeta = new WorkflowStateViewMeta();

                                // Id is NULL for states the article has no row in, and the
                                // property then keeps its default value.
                                if (myreader["Id"] != DBNull.Value)
                                {
                                    smeta.Id = (int)myreader["Id"];
                                }

                                smeta.StateId = (int)myreader["StateId"];
                                smeta.WorkflowId = (int)myreader["WorkflowId"];

                                smeta.Title = (string)myreader["Title"];
                                smeta.Position = (int)myreader["Position"];
                                smeta.AllUserEdit = (bool)myreader["AllRolesApprove"];
                                smeta.WorkflowStateType = (WorkflowStateType)((int)myreader["StateType"]);
                                // StateStatus is NULL for unreached states, so Status keeps its
                                // default value there.
                                if (myreader["StateStatus"] != DBNull.Value)
                                {
                                    smeta.Status = (ArticleWorkflowStateStatus)((int)myreader["StateStatus"]);
                                }

                                // Convert.ToString turns DBNull into an empty string, so states
                                // with no edit history skip the XML parsing entirely.
                                string itemdatastring = Convert.ToString(myreader["xmlItemData"]);
                                if (!string.IsNullOrEmpty(itemdatastring))
                                {
                                    // The FOR XML PATH result is a single document rooted at
                                    // Items. Each child ItemData element is one edit row, already
                                    // sorted newest first by the SQL.
                                    System.Xml.Linq.XElement editelem = System.Xml.Linq.XElement.Parse(itemdatastring);

                                    // The edit list is created only when there is at least one
                                    // history entry. Otherwise AsrticleStateItemUserEditList keeps
                                    // its default value.
                                    if (!editelem.IsEmpty)
                                    {
                                        smeta.AsrticleStateItemUserEditList = new List<AsrticleStateItemUserEdit>();
                                        foreach (System.Xml.Linq.XElement elem in editelem.Elements())
                                        {
                                            AsrticleStateItemUserEdit editData = new AsrticleStateItemUserEdit();
                                            // With FOR XML ELEMENTS, a NULL column produces no
                                            // element, so a missing DisplayName means the UserId
                                            // was NULL or did not match a user. Both cases are
                                            // labelled "[system]".
                                            if (elem.Element("DisplayName") != null)
                                            {
                                                editData.FinishedByUserDisplayName = Convert.ToString(elem.Element("DisplayName").Value);
                                            }
                                            else
                                            {
                                                editData.FinishedByUserDisplayName = "[system]";
                                            }

                                            // StateTitle is taken from the edit row's own Title
                                            // column (C.Title) and not from the state definition's
                                            // Title.
                                            editData.StateTitle = Convert.ToString(elem.Element("StateTitle").Value);
                                            editData.DateCreate = Convert.ToDateTime(elem.Element("DateCreated").Value);

                                            // EditStatus is read as text from the XML, parsed to
                                            // an int and cast to ArticleWorkflowStateEditedStatus.
                                            editData.EditStatus = (ArticleWorkflowStateEditedStatus)Convert.ToInt32(elem.Element("EditStatus").Value);

                                            smeta.AsrticleStateItemUserEditList.Add(editData);
                                        }
                                    }
                                }

                                // CanuserApprove is worked out only for states where AllUserEdit
                                // is false. When AllRolesApprove is set, the flag stays at its
                                // default, so callers check AllUserEdit as well. For example, a
                                // state with AllRolesApprove=0 and one matching role gets
                                // CanuserApprove=true.
                                if (!smeta.AllUserEdit)
                                {
                                    // A matched role permission shows up as a non-NULL RoleId, and
                                    // any other match shows up in CanuserApprove, so either value
                                    // means the user may approve.
                                    if (myreader["RoleId"] != DBNull.Value || myreader["CanuserApprove"] != DBNull.Value)
                                    {
                                        smeta.CanuserApprove = true;
                                    }
                                }

                                meta.Add(smeta);
                            }
                        }
                    }
                    finally
                    {
                        myreader.Dispose();
                    }
                }
                finally
                {
                    cmd.Dispose();
                }
                return meta;
            }
        }


        /// <summary>
        /// Grants approval of one state to one role by inserting a permission row with RoleId set
        /// and UserId left out. There is no duplicate check, so a repeated call adds a second row,
        /// and GetArticleWorkflowStates then returns that state once per matching row.
        /// </summary>
        public static void InsertWorkflowStateRolePermission(int stateId, int roleId)
        {
            try
            {
                string ownerandQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand("INSERT INTO " + ownerandQualifier + "Workflow_States_Permission " + "(StateId, RoleId) " +
                                                      "VALUES(@StateId, @RoleId);  " + " SELECT SCOPE_IDENTITY() ", conn))
                    {
                        cmd.Parameters.Add("@StateId", System.Data.SqlDbType.Int).Value = stateId;
                        cmd.Parameters.Add("@RoleId", System.Data.SqlDbType.Int).Value = roleId;
                        cmd.ExecuteScalar();
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "LanraVexworkflow - dbiis", DataAccess.WslLogType.Error_Logging, new PortalSettings());
                throw;
            }
        }

        /// <summary>
        /// Grants approval of one state to one user, leaving RoleId out of the inserted row. As
        /// with roles, repeated calls add duplicate permission rows.
        /// </summary>
        public static void InsertWorkflowStateUserPermission(int stateId, int userId)
        {
            try
            {
                string ownerandQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand("INSERT INTO " + ownerandQualifier + "Workflow_States_Permission " + "(StateId, UserId) " +
                                                      "VALUES(@StateId, @UserId);  " + " SELECT SCOPE_IDENTITY() ", conn))
                    {
                        cmd.Parameters.Add("@StateId", System.Data.SqlDbType.Int).Value = stateId;
                        cmd.Parameters.Add("@UserId", System.Data.SqlDbType.Int).Value = userId;
                        cmd.ExecuteScalar();
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "LanraVexworkflow - dbiis", DataAccess.WslLogType.Error_Logging, new PortalSettings());
                throw;
            }
        }

        /// <summary>
        /// Returns the role ids allowed to approve a state, each marked Selected for use as a
        /// preset choice. The inner join to Roles leaves out user-based permission rows, whose
        /// RoleId is NULL, and rows pointing at roles that no longer exist.
        /// </summary>
        public static List<ApproveRoleData> GetWorkflowStateRolePermissions(int stateId)
        {
            List<ApproveRoleData> meta = new List<ApproveRoleData>();
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                string ownerandQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                SqlCommand cmd = new SqlCommand("SELECT " + ownerandQualifier + "Workflow_States_Permission.RoleId FROM " +
                ownerandQualifier + "Workflow_States_Permission INNER JOIN " + ownerandQualifier + "Roles ON " +
                ownerandQualifier + "Workflow_States_Permission.RoleId=" + ownerandQualifier + "Roles.RoleId WHERE " +
                ownerandQualifier + "Workflow_States_Permission.StateId=@StateId"
                , cn);

                try
                {
                    cmd.Parameters.Add("@StateId", System.Data.SqlDbType.Int).Value = stateId;

                    SqlDataReader myreader = cmd.ExecuteReader(System.Data.CommandBehavior.SingleResult);
                    try
                    {
                        if (myreader.HasRows)
                        {
                            while (myreader.Read())
                            {
                                ApproveRoleData meta1 = new ApproveRoleData();


                                meta1.RoleId = (int)myreader["RoleId"];
                                // Every returned role is a granted one, so Selected is always
                                // true. Roles without permission are not in the list at all.
                                meta1.Selected = true;

                                meta.Add(meta1);
                            }
                        }
                    }
                    finally
                    {
                        myreader.Dispose();
                    }
                }
                finally
                {
                    cmd.Dispose();
                }
                return meta;
            }
        }

        /// <summary>
        /// Returns the users allowed to approve a state, with their login and display names. The
        /// inner join to Users leaves out role-based rows and any permission whose user row no
        /// longer exists.
        /// </summary>
        public static List<ApproveUserData> GetWorkflowStateUserPermissions(int stateId)
        {
            List<ApproveUserData> meta = new List<ApproveUserData>();
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                string ownerandQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                SqlCommand cmd = new SqlCommand("SELECT " + ownerandQualifier + "Workflow_States_Permission.UserId," + ownerandQualifier +
                    "Users.Username," + ownerandQualifier + "Users.DisplayName FROM " + ownerandQualifier + "Workflow_States_Permission INNER JOIN " + ownerandQualifier + "Users ON " +
                    ownerandQualifier + "Workflow_States_Permission.UserId=" + ownerandQualifier + "Users.UserId WHERE " +
                    ownerandQualifier + "Workflow_States_Permission.StateId=@StateId"
                    , cn);

                try
                {
                    cmd.Parameters.Add("@StateId", System.Data.SqlDbType.Int).Value = stateId;

                    SqlDataReader myreader = cmd.ExecuteReader(System.Data.CommandBehavior.SingleResult);
                    try
                    {
                        if (myreader.HasRows)
                        {
                            while (myreader.Read())
                            {
                                ApproveUserData meta1 = new ApproveUserData();
                                meta1.UserID = (int)myreader["UserId"];
                                // Convert.ToString turns a NULL Username or DisplayName into an
                                // empty string, so these properties are never set from DBNull.
                                meta1.UserName = Convert.ToString(myreader["Username"]);
                                meta1.DisplayName = Convert.ToString(myreader["DisplayName"]);


                                meta.Add(meta1);
                            }
                        }
                    }
                    finally
                    {
                        myreader.Dispose();
                    }
                }
                finally
                {
                    cmd.Dispose();
                }
                return meta;
            }
        }

        /// <summary>
        /// Loads one state by id with its AllRolesApprove flag and whether any article row sits in
        /// it. It returns null when the id does not exist. Unlike GetAllWorkflowStates, it does not
        /// fill WorkflowInUse.
        /// </summary>
        public static WorkflowStateViewMeta GetWorkflowState(int stateId)
        {
            WorkflowStateViewMeta meta = null;
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand("SELECT B.StateId,B.WorkflowId,B.Title,B.Position,B.AllRolesApprove,B.StateType," +
                                "(SELECT COUNT(*) FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "Article_Workflow_States WHERE " +
                                QuasaRiaConnectionManager.GetOwnerAndQualifier() + "Article_Workflow_States.StateID=B.StateID) AS WorkflowStateCount " +
                                "FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "Workflow_States B WHERE B.StateId=@StateId"
                                , cn);

                try
                {
                    cmd.Parameters.Add("@StateId", System.Data.SqlDbType.Int).Value = stateId;

                    SqlDataReader myreader = cmd.ExecuteReader(System.Data.CommandBehavior.SingleResult);
                    try
                    {
                        if (myreader.HasRows)
                        {
                            while (myreader.Read())
                            {
                                meta = new WorkflowStateViewMeta();
                                meta.StateId = (int)myreader["StateId"];
                                meta.WorkflowId = (int)myreader["WorkflowId"];

                                meta.Title = (string)myreader["Title"];
                                meta.Position = (int)myreader["Position"];
                                meta.WorkflowStateType = (WorkflowStateType)((int)myreader["StateType"]);


                                // Any article row recorded in this state marks it in use. For
                                // example, a count of 2 gives true and a count of 0 gives false.
                                meta.WorkflowStateInUse = ((int)myreader["WorkflowStateCount"]) > 0;
                                meta.AllUserEdit = (bool)myreader["AllRolesApprove"];
                            }
                        }
                    }
                    finally
                    {
                        myreader.Dispose();
                    }
                }
                finally
                {
                    cmd.Dispose();
                }
                return meta;
            }
        }
    }
}
