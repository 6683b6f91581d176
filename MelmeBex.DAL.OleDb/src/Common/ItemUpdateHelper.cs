/*
 * Keeps item stock counters and item costs in the Items table in step with edited detail
 * DataTables. Each quantity method builds one UPDATE statement from its flags. It then walks the
 * table's rows and, by RowState, sends a signed quantity for each row, using GetDelta to turn a
 * row's Original and Current versions into the change to apply. All statements run on the caller's
 * connection and transaction, so the caller commits or rolls back the whole set, and must call
 * these before the table's changes are accepted, while the rows still carry their states and
 * Original versions. The LUC methods copy an item's LUC into detail tables or derive SalesPrice
 * from it, and the short public wrappers fix the flags and quantity column for each kind of
 * document.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;

namespace MelmeBex.DAL.OleDb.Common
{
    /// <summary>
    /// Holds no fields, so every method works only through its arguments and the command it creates
    /// and disposes.
    /// </summary>
    public static class ItemUpdateHelper
    {
        /// <summary>
        /// utility function to get the change in a fields value.
        /// eg. calculates what needs to be changed in a particuler row after the update. This way the Qty on hand/avaialble for particular item is maintained.
        /// </summary>
        /// <param name="row"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public static double GetDelta(DataRow row, string fieldName)
        {
            double delta = 0;

            if (row.HasVersion(DataRowVersion.Current))
            {
                delta = Convert.ToDouble(row[fieldName, DataRowVersion.Current]);
            }
            if (row.HasVersion(DataRowVersion.Original))
            {
                delta -= Convert.ToDouble(row[fieldName, DataRowVersion.Original]);
            }

            return delta;
        }

        /// <summary>
        /// Replaces whatever parameters the command holds with the quantity first and the item id
        /// second, so each execution carries only the current row's values, in the order their
        /// placeholders first appear in the callers' SQL.
        /// </summary>
        private static void SetQuantityParameters(DbCommand cmd, object qty, string itemId)
        {
            cmd.Parameters.Clear();
            cmd.Parameters.Add(new OleDbParameter("@qty", qty));
            cmd.Parameters.Add(new OleDbParameter("@itemid", itemId));
        }

        /// <summary>
        /// Applies sales-side stock changes for each changed row of dt. QtyOnHand and QtyAvailable
        /// go down by the row's quantity change, and QtyOnSO goes down or up by it as subtractSO
        /// says. qtyColName names the quantity column, and the table must also have an ItemID
        /// column. Unchanged rows match no case of the switch and send nothing.
        /// </summary>
        public static bool UpdateItemsQuantities(DataTable dt, DbConnection conn, DbTransaction tx, bool includeQtyAvailable, bool includeQtyOnHand, bool includeQtyOnSO, bool subtractSO, string qtyColName)
        {
            bool result = false;
            using (DbCommand cmd = conn.CreateCommand())
            {

                cmd.Transaction = tx;
                // Each chosen column is appended with a leading comma, and the first comma is
                // removed below. For example, on-hand plus available gives "UPDATE Items SET
                // QtyOnHand = QtyOnHand - @qty ,QtyAvailable = QtyAvailable - @qty WHERE ItemID =
                // @itemid".
                String queryText = "UPDATE Items SET ";
                if (includeQtyOnHand) queryText += ",QtyOnHand = QtyOnHand - @qty ";
                if (includeQtyAvailable) queryText += ",QtyAvailable = QtyAvailable - @qty ";
                if (includeQtyOnSO)
                    if (subtractSO) queryText += ",QtyOnSO = QtyOnSO - @qty ";
                    else queryText += ",QtyOnSO = QtyOnSO + @qty ";
                queryText += "WHERE ItemID = @itemid";
                // The prefix holds no comma, so the first comma found is the one in front of the
                // first chosen column; removing it leaves the rest as separators.
                int index = queryText.IndexOf(',', 0);
                if (index != -1) queryText = queryText.Remove(index, 1);

                foreach (DataRow row in dt.Rows)
                {
                    // Computed for every row, including Deleted ones, whose Original version
                    // GetDelta reads.
                    double delta = GetDelta(row, qtyColName);

                    switch (row.RowState)
                    {
                        // A new line takes its whole quantity, because delta equals its Current
                        // value, so selling 3 units subtracts 3 from each chosen counter.
                        case DataRowState.Added:
                            cmd.CommandText = queryText;
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(new OleDbParameter("@qty", OleDbType.Integer, 4));
                            cmd.Parameters.Add(new OleDbParameter("@itemid", OleDbType.VarChar, 30));
                            cmd.Parameters["@qty"].Value = delta;
                            cmd.Parameters["@itemid"].Value = row["ItemID", DataRowVersion.Current];
                            cmd.ExecuteNonQuery();
                            break;
                        // A removed line has only its Original version, so both item id and
                        // quantity come from it. Delta is the negated old quantity, and
                        // subtracting it restores stock: deleting a line of 4 adds 4 back.
                        case DataRowState.Deleted:
                            cmd.CommandText = queryText;
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(new OleDbParameter("@qty", OleDbType.Integer, 4));
                            cmd.Parameters.Add(new OleDbParameter("@itemid", OleDbType.VarChar, 30));
                            cmd.Parameters["@qty"].Value = delta;
                            cmd.Parameters["@itemid"].Value = row["ItemID", DataRowVersion.Original];
                            cmd.ExecuteNonQuery();
                            break;
                        case DataRowState.Modified:
                            // Item ids are compared as strings across versions. When the line
                            // moved to another item, the old item gets its whole old quantity back
                            // and the new item takes its whole new quantity, instead of a single
                            // delta being sent.
                            if (!(row["ItemID", DataRowVersion.Original].ToString().Equals(row["ItemID", DataRowVersion.Current].ToString())))
                            {
                                int qtyPrv = 0;
                                // qtyPrv is the negated old quantity, so the subtracting SQL adds
                                // it back to the old item, and a DBNull old quantity counts as 0.
                                // Example: a line moved from item A with 5 to item B with 7 gives
                                // A +5 and B -7 on each chosen counter.
                                if (row.HasVersion(DataRowVersion.Original) && row[qtyColName, DataRowVersion.Original] != DBNull.Value)
                                    qtyPrv = -Convert.ToInt32(row[qtyColName, DataRowVersion.Original]);

                                cmd.CommandText = queryText;
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(new OleDbParameter("@qty", OleDbType.Integer, 4));
                                cmd.Parameters.Add(new OleDbParameter("@itemid", OleDbType.VarChar, 30));
                                cmd.Parameters["@qty"].Value = qtyPrv;
                                cmd.Parameters["@itemid"].Value = row["ItemID", DataRowVersion.Original].ToString();
                                cmd.ExecuteNonQuery();

                                // A DBNull new quantity sends 0, leaving the new item's counters
                                // unchanged.
                                int qtyNew = 0;
                                if (row[qtyColName, DataRowVersion.Current] != DBNull.Value)
                                    qtyNew = Convert.ToInt32(row[qtyColName, DataRowVersion.Current]);

                                cmd.CommandText = queryText;
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(new OleDbParameter("@qty", OleDbType.Integer, 4));
                                cmd.Parameters.Add(new OleDbParameter("@itemid", OleDbType.VarChar, 30));
                                cmd.Parameters["@qty"].Value = qtyNew;
                                cmd.Parameters["@itemid"].Value = row["ItemID", DataRowVersion.Current].ToString();
                                cmd.ExecuteNonQuery();
                            }
                            else
                            {
                                // Same item, so only the difference is sent: a line changed from 5
                                // to 8 subtracts 3 more.
                                cmd.CommandText = queryText;
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(new OleDbParameter("@qty", OleDbType.Integer, 4));
                                cmd.Parameters.Add(new OleDbParameter("@itemid", OleDbType.VarChar, 30));
                                cmd.Parameters["@qty"].Value = delta;
                                cmd.Parameters["@itemid"].Value = row["ItemID", DataRowVersion.Current].ToString();
                                cmd.ExecuteNonQuery();

                            }
                            break;
                    }
                }
                // Reached only when every statement has run; a failing statement throws out of the
                // method, so false is never returned.
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Reverses the sales path for returned lines. The delta is negated so the subtracting SQL
        /// raises QtyOnHand and QtyAvailable: a new return of 2 gives -2, and QtyOnHand - (-2) adds
        /// 2. The command text is set once before the loop because every row uses the same
        /// statement.
        /// </summary>
        private static bool UpdateItemsQuantitiesForReturn(DataTable dt, DbConnection conn, DbTransaction tx, bool includeQtyAvailable, bool includeQtyOnHand, string qtyColName)
        {
            bool result = false;
            using (var cmd = conn.CreateCommand())
            {
                cmd.Transaction = tx;
                String queryText = "UPDATE Items SET ";
                if (includeQtyOnHand) queryText += ",QtyOnHand = QtyOnHand - @qty ";
                if (includeQtyAvailable) queryText += ",QtyAvailable = QtyAvailable - @qty ";
                queryText += "WHERE ItemID = @itemid";
                int index = queryText.IndexOf(',', 0);
                if (index != -1) queryText = queryText.Remove(index, 1);
                cmd.CommandText = queryText;
                foreach (DataRow row in dt.Rows)
                {
                    double delta = -GetDelta(row, qtyColName);
                    switch (row.RowState)
                    {
                        case DataRowState.Added:
                            SetQuantityParameters(cmd, delta, row["ItemID", DataRowVersion.Current].ToString());
                            cmd.ExecuteNonQuery();
                            break;
                        // A deleted return line takes its stock back out: delta becomes +old
                        // quantity, so removing a return of 2 subtracts 2.
                        case DataRowState.Deleted:
                            SetQuantityParameters(cmd, delta, row["ItemID", DataRowVersion.Original].ToString());
                            cmd.ExecuteNonQuery();
                            break;
                        case DataRowState.Modified:
                            if (!(row["ItemID", DataRowVersion.Original].ToString().Equals(row["ItemID", DataRowVersion.Current].ToString())))
                            {
                                int qtyPrv = 0;
                                if (row.HasVersion(DataRowVersion.Original) && row[qtyColName, DataRowVersion.Original] != DBNull.Value)
                                    qtyPrv = Convert.ToInt32(row[qtyColName, DataRowVersion.Original]);

                                // The SQL subtracts, so the old return is taken off the old item
                                // here and the new return, negated, is added to the new item.
                                SetQuantityParameters(cmd, qtyPrv, row["ItemID", DataRowVersion.Original].ToString());
                                cmd.ExecuteNonQuery();

                                int qtyNew = 0;
                                if (row[qtyColName, DataRowVersion.Current] != DBNull.Value)
                                    qtyNew = -Convert.ToInt32(row[qtyColName, DataRowVersion.Current]);

                                SetQuantityParameters(cmd, qtyNew, row["ItemID", DataRowVersion.Current].ToString());
                                cmd.ExecuteNonQuery();

                            }
                            else
                            {
                                // Same item: a return changed from 2 to 5 gives delta -3, which
                                // adds 3 more to stock.
                                SetQuantityParameters(cmd, delta, row["ItemID", DataRowVersion.Current].ToString());
                                cmd.ExecuteNonQuery();
                            }
                            break;
                    }
                }
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Purchase counterpart of UpdateItemsQuantities. QtyOnHand and QtyAvailable rise by the
        /// row's quantity change, and QtyOnPO falls when substractPO is set and rises otherwise.
        /// Example: a new line of 10 with QtyOnHand and substractPO set adds 10 to QtyOnHand and
        /// takes 10 off QtyOnPO.
        /// </summary>
        public static bool UpdateItemsQuantitiesForPurchase(DataTable dt, DbConnection conn, DbTransaction tx, bool QtyAvailable, bool QtyOnHand, bool QtyOnPO, bool substractPO, string qtyColumnName)
        {
            bool result = false;
            using (var cmd = conn.CreateCommand())
            {
                cmd.Transaction = tx;
                String queryText = "UPDATE Items SET ";
                if (QtyOnHand) queryText += ",QtyOnHand = QtyOnHand + @qty ";
                if (QtyAvailable) queryText += ",QtyAvailable = QtyAvailable + @qty ";
                if (QtyOnPO)
                    if (substractPO) queryText += ",QtyOnPO = QtyOnPO - @qty ";
                    else queryText += ",QtyOnPO = QtyOnPO + @qty ";
                queryText += "WHERE ItemID = @itemid";
                int index = queryText.IndexOf(',', 0);
                if (index != -1) queryText = queryText.Remove(index, 1);
                cmd.CommandText = queryText;

                foreach (DataRow row in dt.Rows)
                {
                    double delta = GetDelta(row, qtyColumnName);

                    switch (row.RowState)
                    {
                        case DataRowState.Added:
                            SetQuantityParameters(cmd, delta, row["ItemID", DataRowVersion.Current].ToString());
                            cmd.ExecuteNonQuery();
                            break;
                        // A deleted line's delta is minus its old quantity, so the adding SQL
                        // takes those units back off.
                        case DataRowState.Deleted:
                            SetQuantityParameters(cmd, delta, row["ItemID", DataRowVersion.Original].ToString());
                            cmd.ExecuteNonQuery();
                            break;
                        case DataRowState.Modified:
                            // On an item change the old item loses its whole old quantity and the
                            // new item gains its whole new quantity, as in the sales path; the
                            // delta applies only when the item is unchanged.
                            if (!(row["ItemID", DataRowVersion.Original].ToString().Equals(row["ItemID", DataRowVersion.Current].ToString())))
                            {

                                SetQuantityParameters(cmd, -Convert.ToDouble(row[qtyColumnName, DataRowVersion.Original]), row["ItemID", DataRowVersion.Original].ToString());
                                cmd.ExecuteNonQuery();

                                // Overwrites the difference with the whole Current quantity, so
                                // the shared call below serves both the moved-item and the
                                // same-item case.
                                delta = Convert.ToDouble(row[qtyColumnName, DataRowVersion.Current]);
                            }
                            SetQuantityParameters(cmd, delta, row["ItemID", DataRowVersion.Current].ToString());
                            cmd.ExecuteNonQuery();
                            break;
                    }
                }
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Stamps each live expense line with its item's current LUC from Items, matching Expenses
        /// rows on both ItemID and transactionID. Each row uses two statements on one command, with
        /// the parameters cleared between them.
        /// </summary>
        public static bool UpdateLUCForExpenses(string transactionID, DataTable expenseDetailsDataTable, DbConnection conn, DbTransaction tx)
        {
            bool result = false;
            double lucval = 0.0;
            using (var cmd = conn.CreateCommand())
            {
                cmd.Transaction = tx;

                foreach (DataRow row in expenseDetailsDataTable.Rows)
                {
                    // Deleted rows are skipped because reading the default version of a deleted
                    // DataRow throws; for the other rows, row["ItemID"] reads the Current version.
                    if (row.RowState != DataRowState.Deleted)
                    {
                        cmd.CommandText = "SELECT LUC FROM Items WHERE ItemID = @itemid";
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(new OleDbParameter("@itemid", row["ItemID"].ToString()));
                        // A DBNull LUC converts to an empty string, TryParse fails and sets lucval
                        // to 0, so the expense line gets 0.
                        double.TryParse(cmd.ExecuteScalar().ToString(), out lucval);
                        cmd.CommandText = "UPDATE Expenses SET LUC = @luc WHERE ItemID = @itemid AND TransactionID = @txid";
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(new OleDbParameter("@luc", lucval));
                        cmd.Parameters.Add(new OleDbParameter("@itemid", row["ItemID"].ToString()));
                        cmd.Parameters.Add(new OleDbParameter("@txid", transactionID ?? string.Empty));
                        cmd.ExecuteNonQuery();
                    }
                }
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Writes each live row's LUC back to its item and recomputes SalesPrice as LUC plus the
        /// item's Percentage markup. Rows in any non-deleted state are used, Unchanged included,
        /// and rows whose LUC is DBNull, zero or negative are left alone.
        /// </summary>
        public static bool UpdateLUCForItems(DataTable dt, DbConnection conn, DbTransaction tx)
        {
            bool result = false;
            double percentage = 0.0;
            using (var cmd = conn.CreateCommand())
            {
                cmd.Transaction = tx;
                double salesPrice = 0;

                foreach (DataRow row in dt.Rows)
                {
                    if (row.RowState != DataRowState.Deleted)
                    {
                        if (row["LUC"] != DBNull.Value && Convert.ToDouble(row["LUC"]) > 0)
                        {
                            cmd.CommandText = "SELECT Percentage FROM Items WHERE ItemID = @itemid";
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(new OleDbParameter("@itemid", OleDbType.VarChar, 30));
                            cmd.Parameters["@itemid"].Value = row["ItemID"].ToString();

                            double.TryParse(cmd.ExecuteScalar().ToString(), out percentage);
                            // Example: LUC 80 with Percentage 25 gives 0.25 * 80 + 80 = 100. A
                            // DBNull Percentage fails to parse and becomes 0, making SalesPrice
                            // equal to LUC.
                            salesPrice = (((percentage / 100) * Convert.ToDouble(row["LUC"])) + Convert.ToDouble(row["LUC"]));
                            cmd.CommandText = "UPDATE Items SET LUC = @luc, SalesPrice = @salesprice WHERE ItemID = @itemid";
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(new OleDbParameter("@luc", OleDbType.Double, 8));
                            cmd.Parameters.Add(new OleDbParameter("@salesprice", OleDbType.Double, 8));
                            cmd.Parameters.Add(new OleDbParameter("@itemid", OleDbType.VarChar, 30));
                            cmd.Parameters["@luc"].Value = Convert.ToDouble(row["LUC"]);
                            cmd.Parameters["@salesprice"].Value = salesPrice;
                            cmd.Parameters["@itemid"].Value = row["ItemID"].ToString();
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                result = true;
            }
            return result;
        }
        #region Purchase CreditNote
        /// <summary>
        /// Stamps the current item LUC onto two detail tables of credit note pcnId. It handles
        /// ApplyForPurchaseInvoiceDetails lines with Returned above 0 first, then
        /// PurchaseCreditNoteDetails lines with Quantity above 0. Both loops skip deleted rows and
        /// match on ItemID and TransactionID, and a DBNull Returned or Quantity makes
        /// Convert.ToInt32 throw.
        /// </summary>
        public static bool UpdateLUCForCreditNoteDetails(string pcnId, DataTable applyForPIDetails, DataTable pcnDetails, DbConnection conn, DbTransaction tx)
        {
            bool result = false;
            double lucval = 0.0;
            using (var cmd = conn.CreateCommand())
            {
                cmd.Transaction = tx;

                foreach (DataRow row in applyForPIDetails.Rows)
                {
                    if (row.RowState != DataRowState.Deleted)
                    {
                        if (Convert.ToInt32(row["Returned"]) > 0)
                        {
                            lucval = 0.0;
                            cmd.CommandText = "SELECT LUC FROM Items WHERE ItemID = @itemid";
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(new OleDbParameter("@itemid", row["ItemID"].ToString()));
                            double.TryParse(cmd.ExecuteScalar().ToString(), out lucval);
                            // Created before the parameters are cleared but added only after, so
                            // it ends up first and lines up with @LUC.
                            OleDbParameter lucparameter = new OleDbParameter("@LUC", OleDbType.Double);
                            lucparameter.Value = lucval;
                            cmd.CommandText = "UPDATE ApplyForPurchaseInvoiceDetails SET LUC = @LUC WHERE ItemID = @itemid AND TransactionID = @txid";
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(lucparameter);
                            cmd.Parameters.Add(new OleDbParameter("@itemid", row["ItemID"].ToString()));
                            cmd.Parameters.Add(new OleDbParameter("@txid", pcnId ?? string.Empty));
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                foreach (DataRow row in pcnDetails.Rows)
                {
                    if (row.RowState != DataRowState.Deleted)
                    {
                        if (Convert.ToInt32(row["Quantity"]) > 0)
                        {
                            lucval = 0.0;
                            cmd.CommandText = "SELECT LUC FROM Items WHERE ItemID = @itemid";
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(new OleDbParameter("@itemid", row["ItemID"].ToString()));
                            double.TryParse(cmd.ExecuteScalar().ToString(), out lucval);
                            cmd.CommandText = "UPDATE PurchaseCreditNoteDetails SET LUC = @luc WHERE ItemID = @itemid AND TransactionID = @txid";
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(new OleDbParameter("@luc", lucval));
                            cmd.Parameters.Add(new OleDbParameter("@itemid", row["ItemID"].ToString()));
                            cmd.Parameters.Add(new OleDbParameter("@txid", pcnId ?? string.Empty));
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Stock decrease for purchase credit note lines: each row's quantity change is subtracted
        /// from both QtyOnHand and QtyAvailable, with no flags choosing the columns. Example: a new
        /// line of 6 takes 6 off both, and deleting it later gives delta -6, which puts the 6 back.
        /// </summary>
        public static bool UpdateItemsQuantitiesForPurchaseCreditNotes(DataTable dt, DbConnection conn, DbTransaction tx, bool isSubstract, string qtyColumnName)
        {
            bool result = false;
            using (var cmd = conn.CreateCommand())
            {
                cmd.Transaction = tx;
                String queryText = "UPDATE Items SET ";
                queryText += ",QtyOnHand = QtyOnHand - @qty ";
                queryText += ",QtyAvailable = QtyAvailable - @qty ";
                queryText += "WHERE ItemID = @itemid";
                // Both columns are always appended, so the leading comma is always found and
                // removed.
                int index = queryText.IndexOf(',', 0);
                if (index != -1) queryText = queryText.Remove(index, 1);
                cmd.CommandText = queryText;

                foreach (DataRow row in dt.Rows)
                {
                    double delta = GetDelta(row, qtyColumnName);

                    switch (row.RowState)
                    {
                        case DataRowState.Added:
                            SetQuantityParameters(cmd, delta, row["ItemID", DataRowVersion.Current].ToString());
                            cmd.ExecuteNonQuery();
                            break;
                        case DataRowState.Deleted:
                            SetQuantityParameters(cmd, delta, row["ItemID", DataRowVersion.Original].ToString());
                            cmd.ExecuteNonQuery();
                            break;
                        case DataRowState.Modified:
                            // On an item change the old item gets its whole old quantity back and
                            // the new item gives up its whole new quantity.
                            if (!(row["ItemID", DataRowVersion.Original].ToString().Equals(row["ItemID", DataRowVersion.Current].ToString())))
                            {
                                SetQuantityParameters(cmd, -Convert.ToDouble(row[qtyColumnName, DataRowVersion.Original]), row["ItemID", DataRowVersion.Original].ToString());
                                cmd.ExecuteNonQuery();
                                // For the new item, the whole new quantity replaces the
                                // difference, and the shared call below subtracts it.
                                delta = Convert.ToDouble(row[qtyColumnName, DataRowVersion.Current]);
                            }
                            SetQuantityParameters(cmd, delta, row["ItemID", DataRowVersion.Current].ToString());
                            cmd.ExecuteNonQuery();
                            break;
                    }
                }
                result = true;
            }
            return result;
        }

        #endregion
        /// <summary>
        /// Revenue lines lower QtyAvailable and QtyOnHand by the Quantity change; QtyOnSO is not
        /// included, so the subtractSO argument has no effect here.
        /// </summary>
        public static bool UpdateItemsFromRevenues(DataTable dt, DbConnection conn, DbTransaction tx)
        {
            return UpdateItemsQuantities(dt, conn, tx, true, true, false, true, "Quantity");
        }

        /// <summary>
        /// Sale order lines lower QtyAvailable and raise QtyOnSO by the Quantity change, and leave
        /// QtyOnHand as it is.
        /// </summary>
        public static bool UpdateItemsFromSaleOrder(DataTable dt, DbConnection conn, DbTransaction tx)
        {
            return UpdateItemsQuantities(dt, conn, tx, true, false, true, false, "Quantity");
        }

        /// <summary>
        /// Sale detail lines lower QtyAvailable and QtyOnHand by the Quantity change.
        /// </summary>
        public static bool UpdateItemsFromApplyToSaleDetails(DataTable dt, DbConnection conn, DbTransaction tx)
        {
            return UpdateItemsQuantities(dt, conn, tx, true, true, false, false, "Quantity");
        }

        /// <summary>
        /// Shipped amounts lower QtyOnHand and QtyOnSO by the change in the Shipped column, and
        /// leave QtyAvailable as it is.
        /// </summary>
        public static bool UpdateItemsFromApplyToSalesOrderDetails(DataTable dt, DbConnection conn, DbTransaction tx)
        {
            return UpdateItemsQuantities(dt, conn, tx, false, true, true, true, "Shipped");
        }

        /// <summary>
        /// The Returned column of invoice lines goes back into QtyOnHand and QtyAvailable through
        /// the negated-delta return path.
        /// </summary>
        public static bool UpdateItemsFromApplyToInvoices(DataTable dt, DbConnection conn, DbTransaction tx)
        {
            return UpdateItemsQuantitiesForReturn(dt, conn, tx, true, true, "Returned");
        }

        /// <summary>
        /// Same return path, keyed on the Quantity column.
        /// </summary>
        public static bool UpdateItemsFromApplyToSales(DataTable dt, DbConnection conn, DbTransaction tx)
        {
            return UpdateItemsQuantitiesForReturn(dt, conn, tx, true, true, "Quantity");
        }
    }
}
