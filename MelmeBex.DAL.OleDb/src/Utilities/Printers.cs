/*
 * Reads printer-to-module assignments from PrinterConfiguration and writes a changed DataTable
 * back through an OleDb adapter. Update builds insert, delete and update commands that share one
 * transaction, so all row changes commit or roll back together. The table's changes are accepted
 * only after the commit succeeds.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.Common;

namespace MelmeBex.DAL.OleDb.Utilities
{
    public class Printers : MelmeBex.DAL.Base.Utilities.PrintersBase
    {
        public override DataTable GetByModuleName(string modules)
        {
            // Single quotes are doubled so the value stays inside the SQL literal; null becomes an
            // empty string.
            string sql = "SELECT * FROM PrinterConfiguration WHERE ModuleName = '" +
                (modules ?? string.Empty).Replace("'", "''") + "'";
            return QueryHelper.ExecuteQuery(sql, "PrinterConfiguration");
        }

        public override DataTable GetAll()
        {
            string sql = "SELECT * FROM PrinterConfiguration";
            return QueryHelper.ExecuteQuery(sql, "PrinterConfiguration");
        }

        public override bool Update(DataTable masterDataTable)
        {
            bool result = false;

            DbConnection conn = ConnectionHelper.CreateConnection();
            DbTransaction tx = conn.BeginTransaction();

            try
            {
                string sql;

                sql = "INSERT INTO PrinterConfiguration (ModuleName, PrinterName) VALUES (@p1, @p2)";
                OleDbCommand insertCommand = new OleDbCommand(
                    sql, (OleDbConnection)conn);
                // OleDb binds parameters by position, so the order of these Add calls must match
                // the order of placeholders in the SQL text.
                insertCommand.Parameters.Add("@p1", OleDbType.VarChar,
                    50, "ModuleName").SourceVersion = DataRowVersion.Current;
                insertCommand.Parameters.Add("@p2", OleDbType.VarChar,
                    200, "PrinterName").SourceVersion = DataRowVersion.Current;
                insertCommand.Transaction = (OleDbTransaction)tx;

                sql = "DELETE FROM PrinterConfiguration WHERE ModuleName = @p1";
                OleDbCommand deleteCommand = new OleDbCommand(
                    sql, (OleDbConnection)conn);
                // The Original version is used so the delete matches the row's key as it was
                // loaded, even if the row was edited before deletion.
                deleteCommand.Parameters.Add("@p1", OleDbType.VarChar,
                    50, "ModuleName").SourceVersion = DataRowVersion.Original;
                deleteCommand.Transaction = (OleDbTransaction)tx;

                sql = "UPDATE PrinterConfiguration SET ModuleName = @p1, PrinterName = @p2 WHERE (ModuleName = @p3)";
                OleDbCommand updateCommand = new OleDbCommand(
                    sql, (OleDbConnection)conn);
                updateCommand.Parameters.Add("@p1", OleDbType.VarChar,
                    50, "ModuleName").SourceVersion = DataRowVersion.Current;
                updateCommand.Parameters.Add("@p2", OleDbType.VarChar,
                    200, "PrinterName").SourceVersion = DataRowVersion.Current;
                // @p3 reads the Original ModuleName, so a row whose module name was changed still
                // finds its stored row.
                updateCommand.Parameters.Add("@p3", OleDbType.VarChar,
                    50, "ModuleName").SourceVersion = DataRowVersion.Original;
                updateCommand.Transaction = (OleDbTransaction)tx;

                sql = "SELECT ModuleName, PrinterName FROM PrinterConfiguration";
                OleDbDataAdapter adapter = new OleDbDataAdapter(
                    sql, (OleDbConnection)conn);
                adapter.UpdateCommand = updateCommand;
                adapter.DeleteCommand = deleteCommand;
                adapter.InsertCommand = insertCommand;
                // Rows keep their pending state during Update, so if any command or the commit
                // throws, the table still holds every change and can be saved again.
                adapter.AcceptChangesDuringUpdate = false;

                adapter.Update(masterDataTable);

                tx.Commit();

                // AcceptChanges runs only after the commit, marking all rows unchanged once the
                // database holds them.
                masterDataTable.AcceptChanges();
                result = true;
            }
            catch
            {
                // After the rollback the exception is rethrown, so a failure reaches the caller
                // rather than returning false.
                tx.Rollback();
                result = false;

                throw;
            }

            return result;
        }
    }
}
