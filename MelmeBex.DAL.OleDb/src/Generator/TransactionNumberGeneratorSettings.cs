/*
 * Reads and writes the TransactSettings table, which holds number prefix settings per transaction
 * type, and checks whether a prefix already appears in stored transaction IDs or box barcodes.
 * Every query goes through QueryHelper as SQL built from strings, with single quotes in literal
 * values doubled. Update compares each modified row's original and current NoPrefix and
 * StartingNumber, resets LastSavedCounter where either changed, and saves the table. It then
 * deletes the TransactNumbers rows whose Status is not 1 for those types.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

using MelmeBex.DAL.Base.Generator;

namespace MelmeBex.DAL.OleDb.Generator
{
    public class TransactionNumberGeneratorSettings : TransactionNumberGeneratorSettingsBase
    {
        public override DataTable GetAll()
        {
            return QueryHelper.ExecuteQuery("SELECT * FROM TransactSettings", "GenSettings");
        }

        public override DataTable GetAllVisible()
        {
            return QueryHelper.ExecuteQuery("SELECT * FROM TransactSettings WHERE Visible = 1", "GenSettings");
        }

        public override string GetTransactionNumberPrefix(string type)
        {
            // A null type becomes an empty string, and quotes are doubled, so O'Neil is sent as
            // 'O''Neil'.
            string query = "SELECT NoPrefix FROM TransactSettings WHERE TransactType = '" + (type ?? "").Replace("'", "''") + "'";
            return QueryHelper.ExecuteScalar(query).ToString();
        }

        public override bool TransactionNumberPrefixCheck(string prefix, string tableName)
        {
            bool idInUse = false;
            // Each underscore in LIKE matches exactly one character, so prefix INV matches
            // INV000123 but not INV12 or INV0001234; tableName is inserted unchanged, and the
            // result is true when at least one row matches.
            string query = "SELECT COUNT(*) FROM " + tableName + " WHERE TransactionID LIKE '" + (prefix ?? "").Replace("'", "''") + "______' ";
            idInUse = (Convert.ToInt32(QueryHelper.ExecuteScalar(query)) > 0);
            return idInUse;
        }

        public override bool BoxBarcodePrefixCheck(string prefix)
        {
            bool idInUse = false;
            // This uses the same six-character-suffix match as the transaction check, applied to
            // BoxID in StockInBarcodes.
            string query = "SELECT COUNT(*) FROM StockInBarcodes WHERE BoxID LIKE '" + (prefix ?? "").Replace("'", "''") + "______' ";
            idInUse = (Convert.ToInt32(QueryHelper.ExecuteScalar(query)) > 0);
            return idInUse;
        }
        public override void Update(DataTable dataTable)
        {
            // a simple work around to reset the counter in case of user changes the prefix/number
            List<string> transTypes = new List<string>();
            // check for changes
            DbConnection cn = ConnectionHelper.CreateConnection();
            DbCommand cmd = cn.CreateCommand();
            foreach (DataRow row in dataTable.Rows)
            {
                // Only modified rows that still carry their original values are compared, so added
                // and deleted rows never trigger a reset.
                if (row.RowState == DataRowState.Modified && row.HasVersion(DataRowVersion.Original))
                {
                    // check if the prefix have changed
                    if (row["NoPrefix", DataRowVersion.Original].ToString() != row["NoPrefix", DataRowVersion.Current].ToString()
                        || row["StartingNumber", DataRowVersion.Original].ToString() != row["StartingNumber", DataRowVersion.Current].ToString())
                    {
                        // The counter is set before UpdateTable so the reset is saved along with
                        // the new prefix; the type is read from the original version of the row.
                        row["LastSavedCounter"] = 0;
                        // clear the empty transactions from the transactnumbers table for that transaction type
                        transTypes.Add(row["TransactType", DataRowVersion.Original].ToString());
                    }
                }
            }
            // send data table with current values to database
            QueryHelper.UpdateTable(dataTable, "TransactSettings");

            // delete unused numbers (empty / 0 numbers that will not have any usage in any case
            {
                string cmdtext;
                foreach (string type in transTypes)
                {
                    // The OleDb positional placeholder is filled by the single parameter added
                    // below, and rows with Status 1 are kept.
                    cmdtext = "DELETE FROM TransactNumbers WHERE TransactType = ? AND (Status <> 1)";
                    cmd.CommandText = cmdtext;
                    cmd.Parameters.Clear();
                    DbParameter typeParam = cmd.CreateParameter();
                    typeParam.Value = type;
                    cmd.Parameters.Add(typeParam);
                    cmd.ExecuteNonQuery();
                }
                // The command and connection are disposed after the loop, even when no type
                // changed.
                cmd.Dispose();
                cn.Dispose();
            }
        }
    }
}
