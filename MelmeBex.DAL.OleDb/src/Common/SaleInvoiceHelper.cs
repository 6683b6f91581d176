/*
 * Adjusts credit figures on SaleInvoices rows found by TransactionID, on the caller's connection
 * and transaction, using parameters built by AddParameter.
 */
using System;
using System.Data.Common;

namespace MelmeBex.DAL.OleDb.Common
{
    public static class SaleInvoiceHelper
    {
        /// <summary>
        /// Applies a credit in one statement: an amount of 50 turns AppliedCreditAmount 100 and
        /// NetDueAmount 400 into 150 and 350. Returns true even when no invoice matches.
        /// </summary>
        public static bool UpdateSaleInvoices(DbConnection conn, DbTransaction tx, string siTxID, Double amount)
        {
            bool result = false;
            DbCommand cmd = conn.CreateCommand();

            using (cmd)
            {
                cmd.Transaction = tx;

                cmd.CommandText = "UPDATE SaleInvoices SET AppliedCreditAmount = AppliedCreditAmount + @amount, " +
                          "NetDueAmount = NetDueAmount - @amount WHERE TransactionID = @txid";
                AddParameter(cmd, "@amount", amount);
                AddParameter(cmd, "@txid", siTxID ?? string.Empty);
                cmd.ExecuteNonQuery();
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Overwrites AppliedCreditAmount instead of adding to it, and returns true only if at
        /// least one row was updated.
        /// </summary>
        public static bool UpdateSaleInvoiceCreditAmount(string transactionID, double creditAmount, DbConnection conn, DbTransaction tx)
        {
            Boolean result = false;
            var saleInvoiceCreditamntCmd = conn.CreateCommand();
            using (saleInvoiceCreditamntCmd)
            {
                saleInvoiceCreditamntCmd.Transaction = tx;
                saleInvoiceCreditamntCmd.CommandText = "UPDATE SaleInvoices SET AppliedCreditAmount = @amount WHERE TransactionID = @txid";
                AddParameter(saleInvoiceCreditamntCmd, "@amount", creditAmount);
                AddParameter(saleInvoiceCreditamntCmd, "@txid", transactionID ?? string.Empty);
                result = saleInvoiceCreditamntCmd.ExecuteNonQuery() > 0;
            }
            return result;

        }

        /// <summary>
        /// Uses the command's own CreateParameter, so the parameter belongs to the command's
        /// provider.
        /// </summary>
        private static void AddParameter(DbCommand cmd, string name, object value)
        {
            DbParameter parameter = cmd.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value;
            cmd.Parameters.Add(parameter);
        }
    }
}
