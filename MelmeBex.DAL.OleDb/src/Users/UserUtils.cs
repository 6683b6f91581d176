/*
 * Reads and writes user accounts, module entries and per-user permissions through QueryHelper,
 * building the SQL text directly and returning each result as a DataTable named after its source
 * table. Lookups by user ID pass the ID through EscapeSqlString before quoting it into the query.
 * UpdateUsers saves the user table and any permission rows on one connection inside one
 * transaction, so both tables change or neither does.
 */
using System;
using System.Data.Common;
using System.Data.OleDb;
using System.Data;

using MelmeBex.DAL.Base.Users;

namespace MelmeBex.DAL.OleDb.Users
{
    public class UserUtils : UserUtilsBase
    {
        /// <summary>
        /// User ID that GetAllUsers leaves out of its results.
        /// </summary>
        private const string BUILT_IN_USER = "melmebex";

        public override DataTable GetAllProtectedTasks()
        {
            string sqlQuery = "SELECT * FROM ModuleList";
            return QueryHelper.ExecuteQuery(sqlQuery, "ModuleList");
        }

        public override DataTable GetAllUsers()
        {
            string sqlQuery = "SELECT * FROM UserList WHERE UserID <> '"+BUILT_IN_USER+"'";
            return QueryHelper.ExecuteQuery(sqlQuery, "UserList");
        }

        /// <summary>
        /// Returns true once both updates and the commit succeed. On any failure it rolls back and
        /// the exception reaches the caller instead of a false result.
        /// </summary>
        public override bool UpdateUsers(DataTable dataTable, DataTable permissionsDataTable)
        {
            bool success = false;

            DbConnection connection = ConnectionHelper.CreateConnection();
            try
            {
                DbTransaction transaction = connection.BeginTransaction();
                try
                {
                    // Update the user list
                    QueryHelper.UpdateTable(connection, transaction, dataTable, "UserList");

                    // Perform updates to the protected tasks list
                    if (permissionsDataTable != null && permissionsDataTable.Rows.Count > 0)
                    {
                        // Runs only when permission rows exist, so a null or empty table leaves
                        // UserPermissions untouched while UserList is still saved.
                        QueryHelper.UpdateTable(connection, transaction, permissionsDataTable, "UserPermissions");
                    }

                    transaction.Commit();
                    // Accepting changes only after the commit keeps the row states pending if an
                    // update or the commit throws, so the same table can be saved again.
                    dataTable.AcceptChanges();
                    if (permissionsDataTable != null) permissionsDataTable.AcceptChanges();

                    success = true;
                }
                catch
                {
                    // Undoes the UserList update if the permissions update or the commit failed,
                    // then rethrows the original exception.
                    transaction.Rollback();
                    throw;
                }
            }
            finally
            {
                if (connection != null)
                {
                    connection.Dispose();
                }
            }

            return success;
        }

        public override DataTable GetUserPermissions(string userID)
        {
            string sqlQuery = "SELECT * FROM UserPermissions WHERE UserID = '" + EscapeSqlString(userID) + "'";
            return QueryHelper.ExecuteQuery(sqlQuery, "UserPermissions");
        }

        public override bool UpdateUserPermissions(DataTable dataTable)
        {
            // Adds nothing to the base class behaviour.
            return base.UpdateUserPermissions(dataTable);
        }

        public override DataTable GetUserInfo(string userID)
        {
            string sqlQuery = "SELECT * FROM UserList " +
                              "WHERE UserID = '"     + EscapeSqlString(userID) + "'";
            return QueryHelper.ExecuteQuery(sqlQuery, "UserList");
        }

        public override bool UpdateUserInfo(DataTable dataTable)
        {
            // Unlike UpdateUsers, no connection or transaction is opened here.
            return QueryHelper.UpdateTable(dataTable, "UserList");
        }

        private static string EscapeSqlString(string value)
        {
            // Doubles each single quote, so ab'c becomes ab''c and stays one SQL string literal. A
            // null value is returned as null.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
