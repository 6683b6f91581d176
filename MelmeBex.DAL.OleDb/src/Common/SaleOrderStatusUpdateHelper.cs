/*
 * Recomputes whether a sale order is closed, using the caller's connection and transaction. It
 * sums the unshipped quantity over the order's detail rows, then sets CloseSO to 1 only when that
 * sum is exactly zero. When hasInvoice is true it also sets HasInvoices to 1.
 */
using System;
using System.Data.Common;

namespace MelmeBex.DAL.OleDb.Common
{
    public static class SaleOrderStatusUpdateHelper
    {
        public static bool UpdateStatus(
            DbConnection conn, DbTransaction tx, string transactionID, bool hasInvoice)
        {
            bool result = false;

            using (DbCommand cmd = conn.CreateCommand())
            {
                string query;

                query = "SELECT SUM(Quantity-ShippedQty) AS [Delta] " +
                    "FROM SaleOrderDetails WHERE TransactionID = ?";

                cmd.CommandText = query;
                cmd.Transaction = tx;

                DbParameter idParameter = cmd.CreateParameter();
                idParameter.Value = transactionID ?? string.Empty;
                cmd.Parameters.Add(idParameter);

                // With no detail rows, SUM yields NULL, so delta stays -1 and the order is left
                // open.
                int delta = -1;
                object val = cmd.ExecuteScalar();
                if (val != DBNull.Value)
                {
                    delta = Convert.ToInt32(val);
                }

                if (hasInvoice)
                {
                    query = "UPDATE SaleOrders SET CloseSO = {0}, HasInvoices = 1 " +
                    "WHERE TransactionID = ?";
                }
                else
                {
                    query = "UPDATE SaleOrders SET CloseSO = {0} " +
                    "WHERE TransactionID = ?";
                }

                // For example, details of 5 ordered/5 shipped and 3 ordered/3 shipped give delta
                // 0, so CloseSO becomes 1; any nonzero sum, negative included, gives 0.
                int isClose = (delta == 0) ? 1 : 0;
                query = string.Format(query, isClose);

                // The same command is reused, so the existing parameter still binds the
                // transaction ID to the remaining ? placeholder.
                cmd.CommandText = query;
                result = (cmd.ExecuteNonQuery() > 0);
            }

            return result;
        }
    }
}
