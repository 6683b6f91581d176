/*
 * Reads purchase payments, the invoice and credit note lines they are applied to, and their
 * expense lines from an OLE DB database. It also saves one payment, with every balance it affects,
 * inside a single transaction. Update writes the payment rows through a data adapter and moves
 * PrepaymentUsed on referenced prepayments. It then hands the expense lines to DoStockIn for stock
 * records, adjusts Paid and IsPaid on invoices and AmountUsed and IsPaid on credit notes, saves
 * the application lines, recomputes InvoiceStatus and item AvgCost, and commits. The line passes
 * read each DataRow's RowState, so they must run before those lines are saved and accepted, and
 * the master table is accepted only after the commit. DoStockIn loads its stock tables whole,
 * edits them in memory, writes back only the changed rows and then rebuilds Inventory quantities
 * from the cost rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.OleDb;
using System.Data.Common;
using MelmeBex.DAL.Base.Purchases;

namespace MelmeBex.DAL.OleDb.Purchases
{
    /// <summary>
    /// Each data method here builds its SQL for the OLE DB provider. The read methods return a
    /// filled DataTable, and the write methods take the caller's DataTables, with their pending row
    /// states, as input.
    /// </summary>
    public class Payments : PaymentsBase
    {
        /// <summary>
        /// Returns payments dated from the start of fromDate's day to the end of toDate's day,
        /// newest first, so the times of both arguments are dropped. For example, the 5th at 15:30
        /// to the 7th at 09:00 gives the bounds 5th 00:00 and 8th 00:00, so all three days match. A
        /// fromDate later than toDate makes the lower bound reach or pass the upper one, so no row
        /// matches.
        /// </summary>
        public override DataTable GetByDate(DateTime fromDate, DateTime toDate)
        {
            //
            // Set time to 12:00 am for bottom (fromDate)
            //
            DateTime fromDateTemp = new DateTime(fromDate.Year, fromDate.Month, fromDate.Day, 0, 0, 0);
            //
            // Set time to 12:00 am of the next day for top (toDate)
            //
            DateTime toDateTemp = new DateTime(toDate.Year, toDate.Month, toDate.Day, 0, 0, 0);
            // Moving to the next midnight lets payments made at any time on toDate match. Because
            // the upper test is <, a payment at exactly midnight of the next day does not match.
            toDateTemp = toDateTemp.AddDays(1);

            DataTable dt = new DataTable("Payments");

            DbConnection conn = ConnectionHelper.CreateConnection();
            DbDataAdapter adapter = ConnectionHelper.CreateDataAdapter();
            DbCommand cmd = ConnectionHelper.CreateCommand();
            string selectCmd;

            selectCmd = @"SELECT * FROM Payments WHERE (PaymentDate >= @fromdate) AND (PaymentDate < @todate) ORDER BY PaymentDate DESC";

            cmd.Connection = conn;
            cmd.CommandText = selectCmd;
            // With the OLE DB provider, parameters bind by position rather than by name, so the
            // two Adds must stay in the order @fromdate and @todate appear in the SQL. The source
            // column and row version given here matter only when an adapter takes values from a
            // DataRow; Fill does not use them.
            cmd.Parameters.Add(QueryHelper.CreateInputDateTimeParam("@fromdate",
                "PaymentDate", DataRowVersion.Current));
            cmd.Parameters.Add(QueryHelper.CreateInputDateTimeParam("@todate",
                "PaymentDate", DataRowVersion.Current));
            // Values are set by index, which relies on the Add order above.
            cmd.Parameters[0].Value = fromDateTemp;
            cmd.Parameters[1].Value = toDateTemp;

            adapter.SelectCommand = cmd;
            // Fill opens the connection if it is closed and closes it again when done; a
            // connection that was already open is left open.
            adapter.Fill(dt);

            return dt;
        }

        /// <summary>
        /// Turns an ExecuteScalar result into text for double.TryParse. ExecuteScalar gives null
        /// when the query returns no row, and that becomes "0.0", so a missing invoice or credit
        /// note reads as 0. Any non-null value must be a boxed double, or the cast throws
        /// InvalidCastException.
        /// </summary>
        private string SafeConvert(object o)
        {
            if (o != null)
            {
                return ((double)o).ToString();
            }
            else
            {
                return "0.0";
            }
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal; for example,
        /// it's becomes it''s. A null value comes back as null, and string concatenation or
        /// string.Format then turns it into an empty string.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Saves one payment and everything it affects inside a single transaction: the master
        /// rows, prepayment balances, expense lines and stock, invoice and credit note balances,
        /// application lines, invoice status and item average cost. Most decisions are driven by
        /// RowState, so the caller passes the tables with their pending changes. IsDelete selects
        /// the reversal logic, and IsPrepayment skips quantity updates and stamps the expense rows
        /// with transactionID. The method returns true after the commit. On any exception it rolls
        /// back and rethrows, so a failure never comes back as false.
        /// </summary>
        public override bool Update(DataTable masterDataTable, DataTable detailsDataTable,
            DataTable expenseDetailsDataTable, bool IsNew, bool IsDelete, string transactionID,
            bool IsPrepayment, string userID)
        {
            var result = false;

            DbConnection conn = ConnectionHelper.CreateConnection();
            // Every command below must be given tx as its Transaction, because OLE DB refuses to
            // run a command on a connection with a pending local transaction unless the command is
            // enlisted in it.
            DbTransaction tx = conn.BeginTransaction();

            try
            {
                // Insert for new master rows. Because OLE DB binds by position, @p1 to @p10 must
                // be added in exactly the order of the column list.
                string insertCmd = @"INSERT INTO Payments (";
                insertCmd = insertCmd + "TransactionID, PaymentDate, VendorID, PaymentAmount, Reference, ";
                insertCmd = insertCmd + "FullAddress, PaymentMemo, PaymentMethodID, IsPrepayment, PrepaymentUsed) ";
                insertCmd = insertCmd + "VALUES (@p1, @p2, @p3, @p4, @p5, ";
                insertCmd = insertCmd + "@p6, @p7, @p8, @p9, @p10)";

                OleDbCommand pInsertCmd = new OleDbCommand(insertCmd, (OleDbConnection)conn);
                // SourceColumn ties each parameter to a DataTable column, so the adapter copies
                // that column's Current value from each Added row before it runs the insert.
                pInsertCmd.Parameters.Add("@p1", OleDbType.VarChar, 50, "TransactionID").SourceVersion = DataRowVersion.Current;
                pInsertCmd.Parameters.Add("@p2", OleDbType.Date, 4, "PaymentDate").SourceVersion = DataRowVersion.Current;
                pInsertCmd.Parameters.Add("@p3", OleDbType.VarChar, 30, "VendorID").SourceVersion = DataRowVersion.Current;
                pInsertCmd.Parameters.Add("@p4", OleDbType.Double, 8, "PaymentAmount").SourceVersion = DataRowVersion.Current;
                pInsertCmd.Parameters.Add("@p5", OleDbType.VarChar, 200, "Reference").SourceVersion = DataRowVersion.Current;
                pInsertCmd.Parameters.Add("@p6", OleDbType.VarChar, 200, "FullAddress").SourceVersion = DataRowVersion.Current;
                pInsertCmd.Parameters.Add("@p7", OleDbType.VarChar, 200, "PaymentMemo").SourceVersion = DataRowVersion.Current;
                pInsertCmd.Parameters.Add("@p8", OleDbType.VarChar, 30, "PaymentMethodID").SourceVersion = DataRowVersion.Current;
                pInsertCmd.Parameters.Add("@p9", OleDbType.Integer, 4, "IsPrepayment").SourceVersion = DataRowVersion.Current;
                pInsertCmd.Parameters.Add("@p10", OleDbType.Double, 8, "PrepaymentUsed").SourceVersion = DataRowVersion.Current;
                pInsertCmd.Transaction = (OleDbTransaction)tx;

                string deleteCmd = @"DELETE FROM Payments WHERE TransactionID = @p1";

                OleDbCommand pDeleteCmd = new OleDbCommand(deleteCmd, (OleDbConnection)conn);
                // The delete reads TransactionID from the Original version, the only version a
                // Deleted row still has.
                pDeleteCmd.Parameters.Add("@p1", OleDbType.VarChar, 50, "TransactionID").SourceVersion = DataRowVersion.Original;
                pDeleteCmd.Transaction = (OleDbTransaction)tx;

                // Update for edited master rows. The key @p10 comes last in the SQL, so it is
                // added last. It uses the Original TransactionID, so a row whose key was edited in
                // memory still updates the stored record.
                string updateCmd = @"UPDATE Payments SET PaymentDate = @p1, ";
                updateCmd = updateCmd + "VendorID = @p2, PaymentAmount = @p3, Reference = @p4, FullAddress = @p5, ";
                updateCmd = updateCmd + "PaymentMemo = @p6, PaymentMethodID = @p7, IsPrepayment = @p8, PrepaymentUsed = @p9 ";
                updateCmd = updateCmd + "WHERE (TransactionID = @p10)";

                OleDbCommand pUpdateCmd = new OleDbCommand(updateCmd, (OleDbConnection)conn);
                pUpdateCmd.Parameters.Add("@p1", OleDbType.Date, 4, "PaymentDate").SourceVersion = DataRowVersion.Current;
                pUpdateCmd.Parameters.Add("@p2", OleDbType.VarChar, 30, "VendorID").SourceVersion = DataRowVersion.Current;
                pUpdateCmd.Parameters.Add("@p3", OleDbType.Double, 8, "PaymentAmount").SourceVersion = DataRowVersion.Current;
                pUpdateCmd.Parameters.Add("@p4", OleDbType.VarChar, 200, "Reference").SourceVersion = DataRowVersion.Current;
                pUpdateCmd.Parameters.Add("@p5", OleDbType.VarChar, 200, "FullAddress").SourceVersion = DataRowVersion.Current;
                pUpdateCmd.Parameters.Add("@p6", OleDbType.VarChar, 200, "PaymentMemo").SourceVersion = DataRowVersion.Current;
                pUpdateCmd.Parameters.Add("@p7", OleDbType.VarChar, 30, "PaymentMethodID").SourceVersion = DataRowVersion.Current;
                pUpdateCmd.Parameters.Add("@p8", OleDbType.Integer, 4, "IsPrepayment").SourceVersion = DataRowVersion.Current;
                pUpdateCmd.Parameters.Add("@p9", OleDbType.Double, 8, "PrepaymentUsed").SourceVersion = DataRowVersion.Current;
                pUpdateCmd.Parameters.Add("@p10", OleDbType.VarChar, 50, "TransactionID").SourceVersion = DataRowVersion.Original;
                pUpdateCmd.Transaction = (OleDbTransaction)tx;

                // The adapter is constructed with this select, but Update does not run it; Update
                // uses only the three commands assigned below.
                string selectCmd = "SELECT TransactionID, PaymentDate, VendorID, PaymentAmount, Reference, ";
                selectCmd = selectCmd + "FullAddress, PaymentMemo, PaymentMethodID, IsPrepayment ";
                selectCmd = selectCmd + "FROM Payments";

                OleDbDataAdapter adapter = new OleDbDataAdapter(selectCmd, (OleDbConnection)conn);
                adapter.UpdateCommand = pUpdateCmd;
                adapter.DeleteCommand = pDeleteCmd;
                adapter.InsertCommand = pInsertCmd;
                // With this set to false, Update leaves each master row in its Added, Modified or
                // Deleted state. AcceptChanges runs only after the commit, so after a rollback the
                // caller's table still holds its pending changes.
                adapter.AcceptChangesDuringUpdate = false;

                // Runs the insert, update or delete command for each changed row according to its
                // RowState; unchanged rows are skipped.
                adapter.Update(masterDataTable);

                // check if we need to update the used amounts for prepayment payments
                int intIsPrepayment = 0;
                foreach (DataRow row in detailsDataTable.Rows)
                {
                    // reset value
                    intIsPrepayment = 0;
                    // A line removed in an edit can be read only through its Original version.
                    DataRowVersion version = row.RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Current;

                    // TryParse leaves 0 when the flag is DBNull or not a number, so such a line is
                    // treated as not using a prepayment.
                    int.TryParse(row["IsPrepayment", version].ToString(), out intIsPrepayment);

                    if (intIsPrepayment == 1)
                    {
                        // On prepayment lines, this column holds the TransactionID of the
                        // prepayment whose PrepaymentUsed is adjusted below.
                        string prepaymentTransactionID = row["PurchaseInvoiceTransactionID", version].ToString();
                        double amount = 0.0;
                        // New lines, and every line when the whole payment is deleted, apply the
                        // full amount. Edited lines apply only the change. For example, 100 edited
                        // to 60 gives an amount of -40. A removed line takes its amount back.
                        if (row.RowState == DataRowState.Added || IsDelete)
                        {
                            amount = Convert.ToDouble(row["RealAmountPaid"]);
                        }
                        else if (row.RowState == DataRowState.Modified)
                        {
                            // take the diff on the old and new amounts
                            amount = Convert.ToDouble(row["RealAmountPaid"]);
                            // The Original version holds the amount as it was last loaded or
                            // accepted, so the difference is measured against the stored line.
                            double oldamount = Convert.ToDouble(row["RealAmountPaid", DataRowVersion.Original]);

                            amount = amount - oldamount;
                        }
                        else if (row.RowState == DataRowState.Deleted)
                        {
                            amount = -Convert.ToDouble(row["RealAmountPaid", DataRowVersion.Original]);
                        }

                        // A fresh command is made for each line and enlisted in the transaction,
                        // so its change rolls back with the rest.
                        DbCommand cmdOverPayments = conn.CreateCommand();
                        cmdOverPayments.Transaction = tx;

                        // Outside a delete, the amount is subtracted from PrepaymentUsed in the
                        // SQL itself. For example, a stored 500 with a new line of 100 becomes
                        // 400, and an edit from 100 to 60 (amount -40) turns 400 into 440. When
                        // the whole payment is deleted, the full amount is added back, so 400
                        // returns to 500.
                        if (!IsDelete)
                        {
                            cmdOverPayments.CommandText = "UPDATE Payments SET PrepaymentUsed = PrepaymentUsed - @p1 WHERE TransactionID = @p2";
                            cmdOverPayments.Parameters.Add(new OleDbParameter("@p1", OleDbType.Double, 8));
                            cmdOverPayments.Parameters["@p1"].Value = amount;
                            cmdOverPayments.Parameters.Add(new OleDbParameter("@p2", OleDbType.VarChar, 50));
                            cmdOverPayments.Parameters["@p2"].Value = prepaymentTransactionID;
                        }
                        else
                        {
                            cmdOverPayments.CommandText = "UPDATE Payments SET PrepaymentUsed = PrepaymentUsed + @prepaymentused WHERE TransactionID = @transactionid";

                            cmdOverPayments.Parameters.Clear();
                            // @prepaymentused is added before @transactionid, matching their order
                            // in the SQL, which is the order that position-based binding uses.
                            cmdOverPayments.Parameters.Add(QueryHelper.CreateInputDoubleParam("@prepaymentused",
                                "PrepaymentUsed", DataRowVersion.Current));
                            cmdOverPayments.Parameters.Add(QueryHelper.CreateInputStringParam("@transactionid",
                                "TransactionID", 50, DataRowVersion.Original));

                            cmdOverPayments.Parameters["@prepaymentused"].Value = amount;
                            cmdOverPayments.Parameters["@transactionid"].Value = prepaymentTransactionID;
                        }

                        cmdOverPayments.ExecuteNonQuery();
                    }
                }

                if (IsPrepayment)
                {
                    foreach (DataRow row in expenseDetailsDataTable.Rows)
                    {
                        // set transactionid in case this is supposed to be a data row and converted into a prepayment
                        row["TransactionID"] = transactionID;

                        // An empty string, rather than DBNull, keeps these rows out of the
                        // empty-row removal below, which drops only rows whose ItemID is DBNull.
                        row["ItemID"] = "";
                    }
                }

                if (expenseDetailsDataTable != null)
                {
                    // remove empty rows first
                    List<DataRow> deleteRows = new List<DataRow>();
                    // Rows are collected first and removed afterwards, because removing from Rows
                    // while a foreach runs over it throws. Remove takes a row out of the table
                    // instead of marking it Deleted, so no DELETE is ever sent for these blank
                    // rows.
                    foreach (DataRow row in expenseDetailsDataTable.Rows)
                    {
                        // Deleted rows are passed over, because their Current ItemID cannot be
                        // read.
                        if (row.RowState != DataRowState.Deleted)
                        {
                            if (row["ItemID"] == DBNull.Value)
                            {
                                deleteRows.Add(row);
                            }
                        }
                    }
                    foreach (DataRow row in deleteRows)
                    {
                        expenseDetailsDataTable.Rows.Remove(row);
                    }

                    // DoStockIn runs before the expense rows are saved and accepted, so it still
                    // sees their RowState, including whether the first row is Deleted. Its return
                    // value is not checked here.
                    DoStockIn(conn, tx, expenseDetailsDataTable, userID, IsNew, IsDelete);

                    // if prepayment, no details update, no quantity update
                    if (!IsPrepayment)
                    {
                        // GetChanges is taken before the save because AcceptChanges below clears
                        // every row state. The copy keeps the Added, Modified and Deleted rows for
                        // the quantity and cost helpers. It is null when nothing changed, and
                        // those helpers are then skipped.
                        DataTable tempDetailsDT = expenseDetailsDataTable.GetChanges();
                        // The expense rows are accepted, and quantities updated, only when
                        // UpdateTable reports success.
                        if (QueryHelper.UpdateTable(conn, tx, expenseDetailsDataTable, "Expenses"))
                        {
                            // update quantities
                            if (tempDetailsDT != null)
                            {
                                MelmeBex.DAL.OleDb.Common.ItemUpdateHelper.UpdateItemsQuantitiesForPurchase(tempDetailsDT,
                                    conn, tx, true, true, false, true, "Quantity");

                                MelmeBex.DAL.OleDb.Common.ItemUpdateHelper.UpdateLUCForExpenses(
                                    transactionID, tempDetailsDT,
                                    conn, tx);
                            }

                            expenseDetailsDataTable.AcceptChanges();
                        }
                    }
                    else if (!IsDelete)
                    {
                        // if prepayment, no quantity update
                        QueryHelper.UpdateTable(conn, tx, expenseDetailsDataTable, "Expenses");
                        expenseDetailsDataTable.AcceptChanges();
                    }
                }

                // Outside a delete, each application line moves the balance of the document it
                // points to. Invoice lines adjust PurchaseInvoices.Paid and IsPaid, and lines that
                // are neither invoices nor prepayments adjust PurchaseCreditNotes.AmountUsed and
                // IsPaid. Prepayment lines were handled in the loop above.
                if (!IsDelete)
                {
                    double paid = 0.0;
                    double diff = 0.0;

                    // The three commands are reused for every line, so each use clears Parameters
                    // first; without the clear, Add would append and the positional binding would
                    // shift. pCmd and cmd get their transaction inside the loop, and tempCmd gets
                    // it here.
                    var pCmd = conn.CreateCommand();
                    var cmd = conn.CreateCommand();
                    var tempCmd = conn.CreateCommand();
                    tempCmd.Transaction = tx;

                    // These lines have not been saved yet, so their RowState still tells new,
                    // edited, unchanged and removed lines apart.
                    foreach (DataRow row in detailsDataTable.Rows)
                    {
                        DataRowVersion version = row.RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Current;
                        if (Convert.ToInt32(row["IsInvoice", version]) == 1)
                        {
                            // get Paid first:
                            pCmd.CommandText = "SELECT Paid FROM PurchaseInvoices WHERE TransactionID = @transactionid";
                            pCmd.Parameters.Clear();
                            pCmd.Parameters.Add(QueryHelper
                                .CreateInputStringParam("@transactionid", "TransactionID", 50, DataRowVersion.Current));
                            pCmd.Parameters["@transactionid"].Value = row["PurchaseInvoiceTransactionID", version].ToString();
                            pCmd.Transaction = tx;
                            // When no invoice has this TransactionID, ExecuteScalar gives null and
                            // paid starts at 0.
                            double.TryParse(SafeConvert(pCmd.ExecuteScalar()), out paid);

                            // The stored Paid is moved by the change on this line. For example, a
                            // stored 300 with a line edited from 100 to 150 becomes 350. Unchanged
                            // lines add 0, new lines add their full amount and removed lines take
                            // theirs off.
                            if (row.RowState == DataRowState.Modified)
                            {
                                diff = Convert.ToDouble(row["RealAmountPaid", DataRowVersion.Current]) -
                                    Convert.ToDouble(row["RealAmountPaid", DataRowVersion.Original]);
                            }
                            else if (row.RowState == DataRowState.Added)
                            {
                                diff = Convert.ToDouble(row["RealAmountPaid"]);
                            }
                            else if (row.RowState == DataRowState.Unchanged)
                            {
                                diff = 0.0;
                            }
                            else if (row.RowState == DataRowState.Deleted)
                            {
                                diff = -Convert.ToDouble(row["RealAmountPaid", DataRowVersion.Original]);
                            }


                            paid = paid + diff;


                            // The new total is written as an absolute value computed in code,
                            // unlike the prepayment step above, which applies its change inside
                            // the SQL.
                            cmd.CommandText = "UPDATE PurchaseInvoices SET Paid = @paid WHERE TransactionID = @transactionid";

                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(QueryHelper.CreateInputDoubleParam("@paid", "Paid", DataRowVersion.Current));
                            cmd.Parameters.Add(QueryHelper
                                .CreateInputStringParam("@transactionid", "TransactionID", 50, DataRowVersion.Original));

                            cmd.Parameters["@paid"].Value = paid;
                            cmd.Parameters["@transactionid"].Value = row["PurchaseInvoiceTransactionID", version].ToString();
                            cmd.Transaction = tx;

                            cmd.ExecuteNonQuery();


                            // Paid is read back to set IsPaid: exactly 0 gives 0, and any other
                            // value, negative included, gives 1. For example, a stored 100 whose
                            // only line of 100 is removed drops to 0, and IsPaid becomes 0.
                            paid = 0.0;
                            tempCmd.CommandText = "SELECT Paid FROM PurchaseInvoices WHERE TransactionID = @transactionid";
                            tempCmd.Parameters.Clear();
                            tempCmd.Parameters.Add(QueryHelper
                                .CreateInputStringParam("@transactionid", "TransactionID", 50, DataRowVersion.Current));
                            tempCmd.Parameters["@transactionid"].Value = row["PurchaseInvoiceTransactionID", version].ToString();
                            double.TryParse(SafeConvert(tempCmd.ExecuteScalar()), out paid);

                            if (paid == 0.0)
                            {
                                // The TransactionID is placed in the SQL as a quoted literal after
                                // EscapeSql doubles its quotes.
                                tempCmd.CommandText = string.Format("UPDATE PurchaseInvoices SET IsPaid = 0 WHERE TransactionID = '{0}'",
                                    EscapeSql(row["PurchaseInvoiceTransactionID", version].ToString()));
                            }
                            else
                            {
                                tempCmd.CommandText = string.Format("UPDATE PurchaseInvoices SET IsPaid = 1 WHERE TransactionID = '{0}'",
                                    EscapeSql(row["PurchaseInvoiceTransactionID", version].ToString()));
                            }

                            tempCmd.ExecuteNonQuery();
                        }
                        else if (Convert.ToInt32(row["IsInvoice", version]) == 0 && Convert.ToInt32(row["IsPrepayment", version]) == 0)
                        {
                            diff = 0.0;

                            var realAmountPaid = 0.0;
                            var origRealAmountPaid = 0.0;
                            var creditnoteUsedAmount = 0.0;
                            var newCreditNoteUsedAmount = 0.0;

                            // TryParse leaves 0 when the current amount (the old one of a removed
                            // line) is DBNull or not a number.
                            double.TryParse(row["RealAmountPaid", version].ToString(), out realAmountPaid);
                            // Edited lines give their change. New lines give their full amount,
                            // because origRealAmountPaid stays 0. Removed lines give the negative
                            // of their old amount, and unchanged lines give their full amount.
                            if (row.RowState == DataRowState.Modified)
                            {
                                if (row.HasVersion(DataRowVersion.Original))
                                {
                                    // If the row had no Original version, origRealAmountPaid would
                                    // stay 0 and the whole current amount would count as the
                                    // change.
                                    double.TryParse(row["RealAmountPaid", DataRowVersion.Original].ToString(), out origRealAmountPaid);
                                }

                                diff = realAmountPaid - origRealAmountPaid;
                            }
                            else if (row.RowState == DataRowState.Unchanged)
                            {
                                diff = realAmountPaid;
                            }
                            else if (row.RowState == DataRowState.Added)
                            {
                                diff = realAmountPaid - origRealAmountPaid;
                            }
                            else if (row.RowState == DataRowState.Deleted)
                            {
                                diff = -realAmountPaid;
                            }

                            // The sign is then flipped. For example, a new line of -50 gives a
                            // diff of -50, flipped to 50; with a stored AmountUsed of 20, the new
                            // AmountUsed is 70.
                            diff = diff * -1;

                            creditnoteUsedAmount = 0.0;
                            tempCmd.CommandText = "SELECT AmountUsed FROM PurchaseCreditNotes WHERE TransactionID = @transactiond";
                            tempCmd.Parameters.Clear();
                            tempCmd.Parameters.Add(QueryHelper
                                .CreateInputStringParam("@transactionid", "TransactionID", 50, DataRowVersion.Current));
                            tempCmd.Parameters["@transactionid"].Value = row["PurchaseInvoiceTransactionID", version].ToString();
                            // A credit note that is not found reads as 0.
                            double.TryParse(SafeConvert(tempCmd.ExecuteScalar()), out creditnoteUsedAmount);
                            newCreditNoteUsedAmount = 0.0;

                            // new amount to save
                            if (row.RowState == DataRowState.Modified)
                            {
                                newCreditNoteUsedAmount = diff + creditnoteUsedAmount;
                            }
                            else if (row.RowState == DataRowState.Added || row.RowState == DataRowState.Deleted)
                            {
                                newCreditNoteUsedAmount = diff + creditnoteUsedAmount;
                            }
                            else
                            {
                                newCreditNoteUsedAmount = creditnoteUsedAmount;
                            }

                            // IsPaid is 1 for any nonzero new AmountUsed and 0 when it is exactly
                            // 0. It is written before AmountUsed, and both writes are inside the
                            // transaction.
                            if (newCreditNoteUsedAmount != 0.0)
                            {
                                tempCmd.CommandText = string.Format("UPDATE PurchaseCreditNotes SET IsPaid = 1 WHERE TransactionID = '{0}'",
                                    EscapeSql(row["PurchaseInvoiceTransactionID", version].ToString()));
                            }
                            else
                            {
                                tempCmd.CommandText = string.Format("UPDATE PurchaseCreditNotes SET IsPaid = 0 WHERE TransactionID = '{0}'",
                                    EscapeSql(row["PurchaseInvoiceTransactionID", version].ToString()));
                            }

                            tempCmd.ExecuteNonQuery();

                            // AmountUsed is overwritten with the absolute value computed above.
                            tempCmd.CommandText = "UPDATE PurchaseCreditNotes SET AmountUsed = @amountused WHERE TransactionID = @transactionid";

                            tempCmd.Parameters.Clear();
                            tempCmd.Parameters.Add(QueryHelper.CreateInputDoubleParam("@amountused", "AmountUsed", DataRowVersion.Current));
                            tempCmd.Parameters.Add(QueryHelper
                                .CreateInputStringParam("@transactionid", "TransactionID", 50, DataRowVersion.Original));

                            tempCmd.Parameters["@amountused"].Value = newCreditNoteUsedAmount;
                            tempCmd.Parameters["@transactionid"].Value = row["PurchaseInvoiceTransactionID", version].ToString();

                            tempCmd.ExecuteNonQuery();
                        }
                    }
                }
                else
                {
                    // Deleting the payment reverses its effect using each line's current values,
                    // without looking at RowState. Paid invoice lines take their amount off Paid,
                    // and every line with IsInvoice 0 is applied to its credit note.
                    double paid = 0.0;
                    var tempCmd = conn.CreateCommand();
                    tempCmd.Transaction = tx;

                    foreach (DataRow row in detailsDataTable.Rows)
                    {
                        // Only invoice lines whose IsPaid is 1 are reversed; other invoice lines
                        // leave the invoice untouched.
                        if (Convert.ToInt32(row["IsInvoice"]) == 1 && Convert.ToInt32(row["IsPaid"]) == 1)
                        {
                            double.TryParse(row["RealAmountPaid"].ToString(), out paid);

                            // The amount is subtracted inside the SQL, so the stored Paid is not
                            // read first. For example, a Paid of 300 and a line of 100 leave 200.
                            tempCmd.CommandText = "UPDATE PurchaseInvoices SET Paid = Paid - @paid WHERE TransactionID = @transactionid";

                            tempCmd.Parameters.Clear();
                            tempCmd.Parameters.Add(QueryHelper
                                .CreateInputDoubleParam("@paid", "Paid", DataRowVersion.Current));
                            tempCmd.Parameters.Add(QueryHelper
                                .CreateInputStringParam("@transactionid", "TransactionID", 50, DataRowVersion.Original));
                            tempCmd.Parameters["@paid"].Value = paid;
                            tempCmd.Parameters["@transactionid"].Value = row["PurchaseInvoiceTransactionID"].ToString();
                            tempCmd.Transaction = tx;

                            tempCmd.ExecuteNonQuery();

                            paid = 0.0;
                            tempCmd.CommandText = "SELECT Paid FROM PurchaseInvoices WHERE TransactionID = @transactionid";
                            tempCmd.Parameters.Clear();
                            tempCmd.Parameters.Add(QueryHelper
                                .CreateInputStringParam("@transactionid", "TransactionID", 50, DataRowVersion.Current));
                            tempCmd.Parameters["@transactionid"].Value = row["PurchaseInvoiceTransactionID"].ToString();
                            double.TryParse(SafeConvert(tempCmd.ExecuteScalar()), out paid);

                            // IsPaid is cleared when Paid reaches exactly 0; otherwise it is left
                            // as it was, so this path never sets it to 1.
                            if (paid == 0.0)
                            {
                                tempCmd.CommandText = string.Format("UPDATE PurchaseInvoices SET IsPaid = 0 WHERE TransactionID = '{0}'",
                                    EscapeSql(row["PurchaseInvoiceTransactionID"].ToString()));

                                tempCmd.ExecuteNonQuery();
                            }
                        }

                        // Only IsInvoice is tested here, so prepayment lines also reach the credit
                        // note update.
                        if (Convert.ToInt32(row["IsInvoice"]) == 0)
                        {
                            double credittotal = 0.0;
                            tempCmd.CommandText = "SELECT AmountUsed FROM PurchaseCreditNotes WHERE TransactionID = @transactionid";
                            tempCmd.Parameters.Clear();
                            tempCmd.Parameters.Add(QueryHelper
                                .CreateInputStringParam("@transactionid", "TransactionID", 50, DataRowVersion.Current));
                            tempCmd.Parameters["@transactionid"].Value = row["PurchaseInvoiceTransactionID"].ToString();
                            double.TryParse(SafeConvert(tempCmd.ExecuteScalar()), out credittotal);

                            var paid2 = 0.0;
                            double.TryParse(row["RealAmountPaid"].ToString(), out paid2);

                            // The line amount is negated and then subtracted from the stored
                            // AmountUsed. For example, an AmountUsed of 80 and a line of -30 give
                            // 80 - 30 = 50, and a line of -80 gives 0, which also clears IsPaid.
                            paid2 = paid2 * -1;

                            var total = credittotal - paid2;
                            if (total == 0)
                            {
                                tempCmd.CommandText = string.Format("UPDATE PurchaseCreditNotes SET IsPaid = 0 WHERE TransactionID = '{0}'",
                                    EscapeSql(row["PurchaseInvoiceTransactionID"].ToString()));

                                tempCmd.ExecuteNonQuery();
                            }

                            // AmountUsed is written with the new total whether or not IsPaid was
                            // cleared.
                            tempCmd.CommandText = "UPDATE PurchaseCreditNotes SET AmountUsed = @amountused WHERE TransactionID = @transactionid";

                            tempCmd.Parameters.Clear();
                            tempCmd.Parameters.Add(QueryHelper.CreateInputDoubleParam("@amountused", "AmountUsed", DataRowVersion.Current));
                            tempCmd.Parameters.Add(QueryHelper
                                .CreateInputStringParam("@transactionid", "TransactionID", 50, DataRowVersion.Original));

                            tempCmd.Parameters["@amountused"].Value = total;
                            tempCmd.Parameters["@transactionid"].Value = row["PurchaseInvoiceTransactionID"].ToString();

                            tempCmd.ExecuteNonQuery();
                        }
                    }

                    int qty = 0;
                    // for expense details (this will also cater non-item type of expenses)
                    if (!IsPrepayment)
                    {
                        // Outside a prepayment, each expense line's Quantity is taken straight off
                        // the item's QtyOnHand and QtyAvailable. A Quantity that is DBNull or not
                        // a number subtracts 0. qty is an int, so only digits and a sign reach the
                        // SQL.
                        foreach (DataRow expenseRow in expenseDetailsDataTable.Rows)
                        {
                            qty = 0;
                            int.TryParse(expenseRow["Quantity"].ToString(), out qty);

                            tempCmd.CommandText = string.Format("UPDATE Items SET QtyOnHand = QtyOnHand - {0}, QtyAvailable = QtyAvailable - {1} WHERE ItemID = '{2}'",
                                qty, qty, EscapeSql(expenseRow["ItemID"].ToString()));
                            tempCmd.ExecuteNonQuery();
                        }
                    }


                }

                // The lines are copied before they are saved, so that the status below is also set
                // for the invoices of removed lines.
                DataTable statusDetailsDT = detailsDataTable.Copy();

                // details update
                if (detailsDataTable != null)
                {
                    // The application lines are accepted only when UpdateTable reports success.
                    if (QueryHelper.UpdateTable(conn, tx, detailsDataTable, "PaymentApplyForInvoiceDetails"))
                    {
                        detailsDataTable.AcceptChanges();
                    }
                }

                double invoiceTotal = 0.0;
                double invoicePaid = 0.0;
                double invoiceCNAmount = 0.0;
                int invoicestatus = 0;

                // This command reads each invoice after the Paid updates above; those ran in the
                // same transaction, so the new values are seen.
                DbCommand cmd2 = conn.CreateCommand();
                cmd2.Transaction = tx;

                //
                // Determine invoice status
                //

                foreach (DataRow row in statusDetailsDT.Rows)
                {
                    DataRowVersion version = row.RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Current;
                    if (Convert.ToInt32(row["IsInvoice", version]) == 1)
                    {
                        // get Paid first:
                        cmd2.CommandText = string.Format("SELECT Paid FROM PurchaseInvoices WHERE TransactionID = '{0}'",
                            EscapeSql(row["PurchaseInvoiceTransactionID", version].ToString()));
                        // Each value is read with its own query, and an invoice that is not found
                        // reads as 0.
                        double.TryParse(SafeConvert(cmd2.ExecuteScalar()), out invoicePaid);

                        cmd2.CommandText = string.Format("SELECT Total FROM PurchaseInvoices WHERE TransactionID = '{0}'",
                            EscapeSql(row["PurchaseInvoiceTransactionID", version].ToString()));
                        double.TryParse(SafeConvert(cmd2.ExecuteScalar()), out invoiceTotal);

                        cmd2.CommandText = string.Format("SELECT CreditNoteAmount FROM PurchaseInvoices WHERE TransactionID = '{0}'",
                            EscapeSql(row["PurchaseInvoiceTransactionID", version].ToString()));
                        double.TryParse(SafeConvert(cmd2.ExecuteScalar()), out invoiceCNAmount);

                        invoicestatus = 0;

                        // The status is 0 when Paid is 0 or less, 1 when Paid is positive, and 2
                        // when Paid plus CreditNoteAmount reaches Total. For example, Total 1000
                        // with Paid 600 gives 1, and adding a credit note of 400 gives 2. A Paid
                        // of 0 stays 0 even when the credit note covers the whole total.
                        if (invoicePaid > 0.0)
                        {
                            invoicestatus = 1;

                            if (invoicePaid + invoiceCNAmount >= invoiceTotal)
                            {
                                invoicestatus = 2;
                            }
                        }

                        cmd2.CommandText = string.Format("UPDATE PurchaseInvoices SET InvoiceStatus = {0} WHERE TransactionID = '{1}'",
                            invoicestatus, EscapeSql(row["PurchaseInvoiceTransactionID", version].ToString()));

                        cmd2.ExecuteNonQuery();
                    }
                }

                #region Items

                //
                // Update Items
                //
                string itemids = "";
                // The item IDs of all expense lines are joined into a quoted, comma-separated list
                // such as 'A1','B2',. When there are no expense lines, the query gets no WHERE
                // clause, so every item is loaded and recomputed.
                if (expenseDetailsDataTable != null)
                {
                    foreach (DataRow row in expenseDetailsDataTable.Rows)
                    {
                        itemids = itemids + "'" + EscapeSql(row["ItemID"].ToString()) + "',";
                    }
                }

                string selectItemCmd = "SELECT * FROM Items ";
                if (itemids.Length > 0)
                {
                    // Remove drops the trailing comma, so 'A1','B2', becomes 'A1','B2'.
                    itemids = itemids.Remove(itemids.Length - 1, 1);
                    selectItemCmd = selectItemCmd + "WHERE ItemID IN (" + itemids + ")";
                }
                DataTable itemsTable = QueryHelper.ExecuteQuery(selectItemCmd, "Items", tx);
                foreach (DataRow row in itemsTable.Rows)
                {
                    // AvgCost is recomputed only for items with CostingMethod 0, as the
                    // quantity-weighted cost of their remaining stock in InventoryCost. For
                    // example, a cost row of 10 in at 5 and one of 10 in with 5 out at 8 give 15
                    // units and a cost of 50 + 40 = 90, so AvgCost is 6.
                    if (row["CostingMethod"] != DBNull.Value && Convert.ToInt32(row["CostingMethod"]) == 0)
                    {
                        var recordObj = QueryHelper
                            .ExecuteScalar(string.Format("SELECT SUM(QtyIn) - SUM(QtyOut) FROM InventoryCost WHERE ItemID = '{0}'",
                            EscapeSql(row["ItemID"].ToString())), tx);
                        var totalUnits = 0;
                        // SUM returns DBNull when the item has no cost rows, which leaves 0 units
                        // and gives an AvgCost of 0 below.
                        if (recordObj != DBNull.Value)
                        {
                            totalUnits = Convert.ToInt32(recordObj);
                        }
                        var totalCost = 0.0;
                        recordObj = QueryHelper
                            .ExecuteScalar(string.Format("SELECT SUM((QtyIn - QtyOut) * Cost) FROM InventoryCost WHERE ItemID = '{0}'",
                            EscapeSql(row["ItemID"].ToString())), tx);
                        if (recordObj != DBNull.Value)
                        {
                            totalCost = Convert.ToDouble(recordObj);
                        }

                        // Zero units would divide by zero, so AvgCost is set to 0 instead.
                        if (totalUnits == 0)
                        {
                            row["AvgCost"] = 0;
                        }
                        else
                        {
                            row["AvgCost"] = totalCost / totalUnits;
                        }
                    }
                }

                QueryHelper.UpdateTable(conn, tx, itemsTable, "Items");
                #endregion



                // Everything above commits together; if any step threw, the catch below undoes all
                // of it.
                tx.Commit();


                // The master rows are accepted only after the commit, so a rolled-back save leaves
                // them in their pending states.
                masterDataTable.AcceptChanges();
                result = true;
            }
            catch
            {
                // throw; rethrows the same exception, with its original stack trace, after the
                // rollback.
                tx.Rollback();
                result = false;

                throw;
            }

            return result;
        }

        /// <summary>
        /// Matches any VendorID that contains the text; for example, 12 finds A120 and 12B. A null
        /// vendorID becomes an empty string in the pattern, giving '%%', which matches every
        /// payment whose VendorID is not null.
        /// </summary>
        public override DataTable GetByVendorID(string vendorID)
        {
            string selectCmd = "SELECT * FROM Payments WHERE VendorID LIKE '%" + EscapeSql(vendorID) + "%'";

            return QueryHelper.ExecuteQuery(selectCmd, "Payments");
        }

        /// <summary>
        /// Uses the same substring match as GetByVendorID, sorted by vendor and then newest payment
        /// first. string.Format also turns a null vendorID into an empty pattern.
        /// </summary>
        public override DataTable GetByVendorIDForSearch(string vendorID)
        {
            var orderByClause = "ORDER BY VendorID, PaymentDate DESC";

            string selectCmd = string.Format("SELECT * FROM Payments WHERE VendorID LIKE '%{0}%' {1}", EscapeSql(vendorID), orderByClause);

            return QueryHelper.ExecuteQuery(selectCmd, "Payments");
        }

        public override DataTable GetByPaymentID(int paymentID)
        {
            // paymentID is an int, so adding it directly to the SQL can only produce digits.
            string selectCmd = @"SELECT * FROM Payments WHERE PaymentID = " + paymentID;

            return QueryHelper.ExecuteQuery(selectCmd, "Payments");
        }

        public override DataTable GetDetails(string transactionID)
        {
            // Exact match on TransactionID, unlike the vendor searches.
            string selectCmd = @"SELECT * FROM PaymentApplyForInvoiceDetails WHERE TransactionID = '" + EscapeSql(transactionID) + "'";

            return QueryHelper.ExecuteQuery(selectCmd, "PaymentApplyForInvoiceDetails");
        }

        public override DataTable GetExpenseDetails(string transactionID)
        {
            // Expense lines of one payment, found by exact TransactionID.
            string selectCmd = @"SELECT * FROM Expenses WHERE TransactionID = '" + EscapeSql(transactionID) + "'";

            return QueryHelper.ExecuteQuery(selectCmd, "Expenses");
        }


        public override bool UpdateAfterDelete(DataTable masterDataTable, DataTable detailsDataTable,
            string transactionID)
        {
            bool result = false;

            DbConnection conn = ConnectionHelper.CreateConnection();


            return result;
        }

        #region [Inventory Helper Methods]

        /// <summary>
        /// Sets each Inventory row's Qty to the sum of QtyIn minus QtyOut over the in-memory cost
        /// rows with the same BatchNo. The view uses CurrentRows, so rows marked Deleted are left
        /// out and rows just added are counted. For example, cost rows of 10 in, and of 5 in with 3
        /// out, give a Qty of 12, and a batch with no cost rows gets 0. Every Inventory row is
        /// loaded and recalculated, not just the batches of this payment.
        /// </summary>
        private void UpdateInventoryTableFromInventoryCost(DbConnection conn, DbTransaction tx,
            DataTable inventoryCostTable)
        {
            DataTable inventoryTable = QueryHelper.ExecuteQuery("SELECT * FROM Inventory", "Inventory", tx);

            foreach (DataRow row in inventoryTable.Rows)
            {
                DataView dv = new DataView(inventoryCostTable, "BatchNo = '" + row["BatchNo"].ToString() + "'",
                    null, DataViewRowState.CurrentRows);

                int tempQty = 0;
                foreach (DataRowView rowView in dv)
                {
                    tempQty = tempQty + Convert.ToInt32(rowView["QtyIn"]) - Convert.ToInt32(rowView["QtyOut"]);
                }

                row["Qty"] = tempQty;
            }

            QueryHelper.UpdateTable(conn, tx, inventoryTable, "Inventory");

        }

        // should be used for goods received, CLST/ALST, and adjust stocks for adding stocks
        private void AddNewInventoryCostRow(ref DataTable inventoryCostTable, string itemID, string userID, DateTime createdDate,
            int qtyIn, int qtyOut, double cost, string batchNo, string paymentTransactionID, DateTime? expiryDate)
        {
            // Builds one stock-in cost row in memory; it reaches the database only when DoStockIn
            // sends the table's changes. Cost is rounded to two places, so 3.14159 becomes 3.14,
            // and a null expiryDate is stored as DBNull.
            DataRow row = inventoryCostTable.NewRow();

            row["BatchNo"] = batchNo;
            row["ItemID"] = itemID;
            row["QtyIn"] = qtyIn;
            row["QtyOut"] = qtyOut;
            row["Cost"] = Math.Round(cost, 2);
            row["AdjustmentNo"] = DBNull.Value;
            if (expiryDate == null)
            {
                row["ExpiryDate"] = DBNull.Value;
            }
            else
            {
                row["ExpiryDate"] = expiryDate;
            }
            row["CreatedDate"] = createdDate;
            row["CreatedBy"] = userID;
            row["PaymentTransactionID"] = paymentTransactionID;

            inventoryCostTable.Rows.Add(row);
        }

        private void AddNewInventoryTransactionRow(ref DataTable inventoryTransactionTable,
            DataRow paymentRow, string userID,
            DateTime createdDate, int qty, double cost, string batchNo, int recordOrder)
        {
            // Builds the movement row that pairs with a cost row. ReferenceTransactionID and
            // ItemID come from the expense line, Qty, Cost and BatchNo match the cost row, and
            // Cost is rounded the same way, which lets the removal step find the pair again by
            // value. RecordOrder carries the line's position.
            DataRow row = inventoryTransactionTable.NewRow();

            row["ReferenceTransactionID"] = paymentRow["TransactionID"];
            row["Qty"] = qty;
            row["BatchNo"] = batchNo;
            row["Cost"] = Math.Round(cost, 2);
            row["CreatedDate"] = createdDate;
            row["CreatedBy"] = userID;
            row["TransactionType"] = 7; // 7 means goods received/Payment
            row["ItemID"] = paymentRow["ItemID"];
            row["ReferenceInventoryCostRecordID"] = 0;
            row["RelatedRecordID"] = DBNull.Value;
            row["TabOrder"] = 1;

            row["RecordOrder"] = recordOrder;

            inventoryTransactionTable.Rows.Add(row);
        }

        #endregion

        /// <summary>
        /// Brings stock records in line with a payment's expense lines. It loads
        /// InventoryTransactions, InventoryCost and Items whole and builds insert, update and
        /// delete commands for the first two. IsDeleted removes the payment's stock rows and takes
        /// precedence, IsNewRecord adds a cost row and a movement row for each item line, and
        /// otherwise the old rows are removed and new ones added. Only changed rows are written,
        /// movements first, and Inventory quantities are then rebuilt. It returns true when the
        /// last adapter update that ran changed at least one row.
        /// </summary>
        public override bool DoStockIn(DbConnection conn, DbTransaction tx, DataTable dataTable,
            string userID, bool IsNewRecord, bool IsDeleted)
        {
            bool result = false;

            var inventoryTransactionTable = QueryHelper.ExecuteQuery("SELECT * FROM InventoryTransactions", "InventoryTransactions", tx);
            var inventoryCostTable = QueryHelper.ExecuteQuery("SELECT * FROM InventoryCost", "InventoryCost", tx);
            var itemsTable = QueryHelper.ExecuteQuery("SELECT * FROM Items", "Items", tx);

            #region [Create InventoryTransactionTable Commands]
            // Movement insert. The twelve parameters are added below in the column order, as
            // position-based binding requires.
            string insertInventoryTransactionTableCmd = "INSERT INTO InventoryTransactions(";
            insertInventoryTransactionTableCmd = insertInventoryTransactionTableCmd +
                "BatchNo, ReferenceTransactionID, Qty, Cost, " +
                "CreatedDate, CreatedBy, TransactionType, ItemID, " +
                "ReferenceInventoryCostRecordID, RelatedRecordID, TabOrder, RecordOrder) ";
            insertInventoryTransactionTableCmd = insertInventoryTransactionTableCmd + "VALUES (";
            insertInventoryTransactionTableCmd = insertInventoryTransactionTableCmd +
                "@batchNo, @referenceTransactionID, @qty, @cost, " +
                "@createdDate, @createdBy, @transactionType, @itemID, " +
                "@referenceInventoryCostRecordID, @relatedRecordID, @tabOrder, @recordOrder)";


            OleDbCommand insertInventoryTransactionTableSqlCommand =
                new OleDbCommand(insertInventoryTransactionTableCmd, (OleDbConnection)conn);

            insertInventoryTransactionTableSqlCommand.Parameters.Add("@batchNo", OleDbType.VarChar, 50, "BatchNo").SourceVersion = DataRowVersion.Current;
            insertInventoryTransactionTableSqlCommand.Parameters.Add("@referenceTransactionID", OleDbType.VarChar, 50, "ReferenceTransactionID").SourceVersion = DataRowVersion.Current;
            insertInventoryTransactionTableSqlCommand.Parameters.Add("@qty", OleDbType.Integer, 4, "Qty").SourceVersion = DataRowVersion.Current;
            insertInventoryTransactionTableSqlCommand.Parameters.Add("@cost", OleDbType.Double, 8, "Cost").SourceVersion = DataRowVersion.Current;
            insertInventoryTransactionTableSqlCommand.Parameters.Add("@createdDate", OleDbType.Date, 4, "CreatedDate").SourceVersion = DataRowVersion.Current;
            insertInventoryTransactionTableSqlCommand.Parameters.Add("@createdBy", OleDbType.VarChar, 50, "CreatedBy").SourceVersion = DataRowVersion.Current;
            insertInventoryTransactionTableSqlCommand.Parameters.Add("@transactionType", OleDbType.Integer, 4, "TransactionType").SourceVersion = DataRowVersion.Current;
            insertInventoryTransactionTableSqlCommand.Parameters.Add("@itemID", OleDbType.VarChar, 30, "ItemID").SourceVersion = DataRowVersion.Current;
            insertInventoryTransactionTableSqlCommand.Parameters.Add("@referenceInventoryCostRecordID", OleDbType.Integer, 4, "ReferenceInventoryCostRecordID").SourceVersion = DataRowVersion.Current;
            insertInventoryTransactionTableSqlCommand.Parameters.Add("@relatedRecordID", OleDbType.Integer, 4, "RelatedRecordID").SourceVersion = DataRowVersion.Current;
            insertInventoryTransactionTableSqlCommand.Parameters.Add("@tabOrder", OleDbType.Integer, 4, "TabOrder").SourceVersion = DataRowVersion.Current;
            insertInventoryTransactionTableSqlCommand.Parameters.Add("@recordOrder", OleDbType.Integer, 4, "RecordOrder").SourceVersion = DataRowVersion.Current;
            insertInventoryTransactionTableSqlCommand.Transaction = (OleDbTransaction)tx;




            // Deletes and updates find the stored row by its Original RecordID.
            string deleteInventoryTransactionTableCmd = @"DELETE FROM InventoryTransactions WHERE RecordID = @recordID";
            OleDbCommand deleteInventoryTransactionTableSqlCommand =
                new OleDbCommand(deleteInventoryTransactionTableCmd, (OleDbConnection)conn);

            deleteInventoryTransactionTableSqlCommand.Parameters.Add("@recordID", OleDbType.VarChar, 50, "RecordID").SourceVersion = DataRowVersion.Original;
            deleteInventoryTransactionTableSqlCommand.Transaction = (OleDbTransaction)tx;






            // BatchNo, ReferenceTransactionID and TransactionType are not in the SET list, so an
            // update never changes them.
            string updateInventoryTransactionTableCmd = "UPDATE InventoryTransactions SET ";
            updateInventoryTransactionTableCmd = updateInventoryTransactionTableCmd +
                "Qty = @qty, Cost = @cost, " +
                "CreatedDate = @createdDate, CreatedBy = @createdBy, " +
                "ItemID = @itemID, ReferenceInventoryCostRecordID = @referenceInventoryCostRecordID, " +
                "RelatedRecordID = @relatedRecordID, TabOrder = @tabOrder, RecordOrder = @recordOrder ";
            updateInventoryTransactionTableCmd = updateInventoryTransactionTableCmd +
                "WHERE RecordID = @recordID";


            OleDbCommand updateInventoryTransactionTableSqlCommand =
                new OleDbCommand(updateInventoryTransactionTableCmd, (OleDbConnection)conn);

            updateInventoryTransactionTableSqlCommand.Parameters.Add("@qty", OleDbType.Integer, 4, "Qty").SourceVersion = DataRowVersion.Current;
            updateInventoryTransactionTableSqlCommand.Parameters.Add("@cost", OleDbType.Double, 8, "Cost").SourceVersion = DataRowVersion.Current;
            updateInventoryTransactionTableSqlCommand.Parameters.Add("@createdDate", OleDbType.Date, 4, "CreatedDate").SourceVersion = DataRowVersion.Current;
            updateInventoryTransactionTableSqlCommand.Parameters.Add("@createdBy", OleDbType.VarChar, 50, "CreatedBy").SourceVersion = DataRowVersion.Current;
            updateInventoryTransactionTableSqlCommand.Parameters.Add("@itemID", OleDbType.VarChar, 30, "ItemID").SourceVersion = DataRowVersion.Current;
            updateInventoryTransactionTableSqlCommand.Parameters.Add("@referenceInventoryCostRecordID", OleDbType.Integer, 4, "ReferenceInventoryCostRecordID").SourceVersion = DataRowVersion.Current;
            updateInventoryTransactionTableSqlCommand.Parameters.Add("@relatedRecordID", OleDbType.Integer, 4, "RelatedRecordID").SourceVersion = DataRowVersion.Current;
            updateInventoryTransactionTableSqlCommand.Parameters.Add("@tabOrder", OleDbType.Integer, 4, "TabOrder").SourceVersion = DataRowVersion.Current;
            updateInventoryTransactionTableSqlCommand.Parameters.Add("@recordOrder", OleDbType.Integer, 4, "RecordOrder").SourceVersion = DataRowVersion.Current;

            updateInventoryTransactionTableSqlCommand.Parameters.Add("@recordID", OleDbType.VarChar, 50, "RecordID").SourceVersion = DataRowVersion.Original;
            updateInventoryTransactionTableSqlCommand.Transaction = (OleDbTransaction)tx;
            #endregion

            #region [Create InventoryCost Table Commands]

            // Cost row insert, with its parameters again added in column order.
            string insertInventoryCostTableCmd = "INSERT INTO InventoryCost(";
            insertInventoryCostTableCmd = insertInventoryCostTableCmd + "BatchNo, ItemID, QtyIn, QtyOut, ";
            insertInventoryCostTableCmd = insertInventoryCostTableCmd + "Cost, AdjustmentNo, ExpiryDate, CreatedDate, ";
            insertInventoryCostTableCmd = insertInventoryCostTableCmd + "CreatedBy, PaymentTransactionID) ";
            insertInventoryCostTableCmd = insertInventoryCostTableCmd + "VALUES (";
            insertInventoryCostTableCmd = insertInventoryCostTableCmd + "@batchNo, @itemID, @qtyIn, @qtyOut, ";
            insertInventoryCostTableCmd = insertInventoryCostTableCmd + "@cost, @adjustmentNo, @expiryDate, @createdDate, ";
            insertInventoryCostTableCmd = insertInventoryCostTableCmd + "@createdBy, @paymentTransactionID)";


            OleDbCommand insertInventoryCostTableSqlCommand =
                new OleDbCommand(insertInventoryCostTableCmd, (OleDbConnection)conn);

            insertInventoryCostTableSqlCommand.Parameters.Add("@batchNo", OleDbType.VarChar, 50, "BatchNo").SourceVersion = DataRowVersion.Current;
            insertInventoryCostTableSqlCommand.Parameters.Add("@itemID", OleDbType.VarChar, 50, "ItemID").SourceVersion = DataRowVersion.Current;
            insertInventoryCostTableSqlCommand.Parameters.Add("@qtyIn", OleDbType.Integer, 4, "QtyIn").SourceVersion = DataRowVersion.Current;
            insertInventoryCostTableSqlCommand.Parameters.Add("@qtyOut", OleDbType.Integer, 4, "QtyOut").SourceVersion = DataRowVersion.Current;
            insertInventoryCostTableSqlCommand.Parameters.Add("@cost", OleDbType.Double, 8, "Cost").SourceVersion = DataRowVersion.Current;
            insertInventoryCostTableSqlCommand.Parameters.Add("@adjustmentNo", OleDbType.VarChar, 50, "AdjustmentNo").SourceVersion = DataRowVersion.Current;
            insertInventoryCostTableSqlCommand.Parameters.Add("@expiryDate", OleDbType.Date, 4, "ExpiryDate").SourceVersion = DataRowVersion.Current;
            insertInventoryCostTableSqlCommand.Parameters.Add("@createdDate", OleDbType.Date, 4, "CreatedDate").SourceVersion = DataRowVersion.Current;
            insertInventoryCostTableSqlCommand.Parameters.Add("@createdBy", OleDbType.VarChar, 50, "CreatedBy").SourceVersion = DataRowVersion.Current;
            insertInventoryCostTableSqlCommand.Parameters.Add("@paymentTransactionID", OleDbType.VarChar, 50, "PaymentTransactionID").SourceVersion = DataRowVersion.Current;

            insertInventoryCostTableSqlCommand.Transaction = (OleDbTransaction)tx;




            string deleteInventoryCostTableCmd = @"DELETE FROM InventoryCost WHERE RecordID = @recordID";
            OleDbCommand deleteInventoryCostTableSqlCommand =
                new OleDbCommand(deleteInventoryCostTableCmd, (OleDbConnection)conn);

            deleteInventoryCostTableSqlCommand.Parameters.Add("@recordID", OleDbType.Integer, 4, "RecordID").SourceVersion = DataRowVersion.Original;
            deleteInventoryCostTableSqlCommand.Transaction = (OleDbTransaction)tx;




            // BatchNo is not in the SET list, so an update keeps a cost row's batch.
            string updateInventoryCostTableCmd = "UPDATE InventoryCost SET ";
            updateInventoryCostTableCmd = updateInventoryCostTableCmd +
                "ItemID = @itemID, QtyIn = @qtyIn, ";
            updateInventoryCostTableCmd = updateInventoryCostTableCmd +
                "QtyOut = @qtyOut, Cost = @cost, ";
            updateInventoryCostTableCmd = updateInventoryCostTableCmd +
                "AdjustmentNo = @adjustmentNo, ExpiryDate = @expiryDate, CreatedDate = @createdDate, ";
            updateInventoryCostTableCmd = updateInventoryCostTableCmd + "CreatedBy = @createdBy, PaymentTransactionID = @paymentTransactionID ";
            updateInventoryCostTableCmd = updateInventoryCostTableCmd + "WHERE RecordID = @recordID";


            OleDbCommand updateInventoryCostTableSqlCommand =
                new OleDbCommand(updateInventoryCostTableCmd, (OleDbConnection)conn);

            updateInventoryCostTableSqlCommand.Parameters.Add("@itemID", OleDbType.VarChar, 50, "ItemID").SourceVersion = DataRowVersion.Current;
            updateInventoryCostTableSqlCommand.Parameters.Add("@qtyIn", OleDbType.Integer, 4, "QtyIn").SourceVersion = DataRowVersion.Current;
            updateInventoryCostTableSqlCommand.Parameters.Add("@qtyOut", OleDbType.Integer, 4, "QtyOut").SourceVersion = DataRowVersion.Current;
            updateInventoryCostTableSqlCommand.Parameters.Add("@cost", OleDbType.Double, 8, "Cost").SourceVersion = DataRowVersion.Current;
            updateInventoryCostTableSqlCommand.Parameters.Add("@adjustmentNo", OleDbType.VarChar, 50, "AdjustmentNo").SourceVersion = DataRowVersion.Current;
            updateInventoryCostTableSqlCommand.Parameters.Add("@expiryDate", OleDbType.Date, 4, "ExpiryDate").SourceVersion = DataRowVersion.Current;
            updateInventoryCostTableSqlCommand.Parameters.Add("@createdDate", OleDbType.Date, 4, "CreatedDate").SourceVersion = DataRowVersion.Current;
            updateInventoryCostTableSqlCommand.Parameters.Add("@createdBy", OleDbType.VarChar, 50, "CreatedBy").SourceVersion = DataRowVersion.Current;
            updateInventoryCostTableSqlCommand.Parameters.Add("@paymentTransactionID", OleDbType.VarChar, 50, "PaymentTransactionID").SourceVersion = DataRowVersion.Current;

            updateInventoryCostTableSqlCommand.Parameters.Add("@recordID", OleDbType.Integer, 4, "RecordID").SourceVersion = DataRowVersion.Original;
            updateInventoryCostTableSqlCommand.Transaction = (OleDbTransaction)tx;

            #endregion

            #region [Update InventoryTransaction Table and InventoryCost Table]

            // NOTE: it was ASSUMED that the ExpenseDetails table is already synched with the Database at this point
            if (IsDeleted)
            {
                // delete from InventoryTransactionTable and InventoryCost table

                if (dataTable.Rows.Count > 0)
                {
                    List<DataRow> toDeleteRows = new List<DataRow>();

                    DataView dvInventoryTransaction;

                    // Only the first expense row's TransactionID is read; it is used to find every
                    // movement row that references the payment.
                    if (dataTable.Rows[0].RowState == DataRowState.Deleted)
                    {
                        // the row here is in delete state, so we need to get the original
                        dvInventoryTransaction = new DataView(inventoryTransactionTable,
                            "ReferenceTransactionID = '" + dataTable.Rows[0]["TransactionID", DataRowVersion.Original].ToString() + "'", null,
                            DataViewRowState.CurrentRows);
                    }
                    else
                    {
                        dvInventoryTransaction = new DataView(inventoryTransactionTable,
                            "ReferenceTransactionID = '" + dataTable.Rows[0]["TransactionID"].ToString() + "'", null,
                            DataViewRowState.CurrentRows);
                    }

                    if (dvInventoryTransaction != null)
                    {
                        foreach (DataRowView row in dvInventoryTransaction)
                        {
                            // A movement row whose item is missing, listed twice, or has no
                            // CostingMethod skips the cost step but is still queued for deletion
                            // below.
                            var dvItems = new DataView(itemsTable, "ItemID = '" + row["ItemID"].ToString() + "'", null,
                                DataViewRowState.CurrentRows);

                            if (dvItems.Count == 1)
                            {
                                var itemRow = dvItems[0].Row;

                                if (itemRow["CostingMethod"] != DBNull.Value)
                                {
                                    var costingMethod = Convert.ToInt32(itemRow["CostingMethod"]);

                                    if (costingMethod == 0)
                                    {
                                        // Finds the cost row that the add path created together
                                        // with this movement: same batch, QtyOut 0, QtyIn equal to
                                        // the movement's Qty, the same rounded Cost and this
                                        // payment's TransactionID. For example, a movement of 10
                                        // at 4.5 in batch [Default]X5 matches a cost row with
                                        // QtyIn 10, QtyOut 0 and Cost 4.5 in that batch.
                                        var query2 = string.Format(
                                            "BatchNo = '{0}' AND QtyOut = '0' AND " +
                                            "QtyIn = '{1}' AND Cost = '{2}' AND " +
                                            "PaymentTransactionID = '{3}' ",
                                            row["BatchNo"].ToString(), Convert.ToInt32(row["Qty"]),
                                            Convert.ToDouble(row["Cost"]), row["ReferenceTransactionID"].ToString());

                                        var dvInventoryCost = new DataView(inventoryCostTable,
                                            query2, null, DataViewRowState.CurrentRows);

                                        // With no matching cost row, nothing is removed from
                                        // InventoryCost for this movement.
                                        if (dvInventoryCost.Count > 0)
                                        {
                                            var i = 0;
                                            while (dvInventoryCost[i].Row.RowState == DataRowState.Deleted)
                                            {
                                                i++;
                                            }
                                            // One cost row is deleted per movement row. A deleted
                                            // row leaves the CurrentRows view, so when a payment
                                            // received the same item twice at the same cost, the
                                            // second movement's lookup finds the second cost row.
                                            var invCostRow = dvInventoryCost[i].Row;
                                            invCostRow.Delete();
                                        }
                                    }
                                    else if (costingMethod == 1 || costingMethod == 2 || costingMethod == 3)
                                    {
                                        // Costing methods 1 to 3 first try the same untouched cost
                                        // row as method 0.
                                        var query2 = string.Format(
                                            "BatchNo = '{0}' AND QtyOut = '0' AND " +
                                            "QtyIn = '{1}' AND Cost = '{2}' AND " +
                                            "PaymentTransactionID = '{3}' ",
                                            row["BatchNo"].ToString(), Convert.ToInt32(row["Qty"]),
                                            Convert.ToDouble(row["Cost"]), row["ReferenceTransactionID"].ToString());

                                        var dvInventoryCost = new DataView(inventoryCostTable, query2, null,
                                            DataViewRowState.CurrentRows);

                                        if (dvInventoryCost.Count > 0)
                                        {
                                            var i = 0;
                                            while (dvInventoryCost[i].Row.RowState == DataRowState.Deleted)
                                            {
                                                i++;
                                            }

                                            var invCostRow = dvInventoryCost[i].Row;
                                            invCostRow.Delete();
                                        }
                                        else
                                        {
                                            // If stock has already gone out of the row (QtyOut not
                                            // 0), the row is kept and its QtyIn set to 0, so the
                                            // remaining QtyOut stays on record. For example, QtyIn
                                            // 10 with QtyOut 4 becomes QtyIn 0 with QtyOut 4,
                                            // which counts as -4 when Inventory quantities are
                                            // rebuilt.
                                            var query3 = string.Format(
                                                "BatchNo = '{0}' AND QtyIn = '{1}' AND " +
                                                "Cost = '{2}' AND PaymentTransactionID = '{3}' ",
                                                row["BatchNo"].ToString(), Convert.ToInt32(row["Qty"]),
                                                Convert.ToDouble(row["Cost"]), row["ReferenceTransactionID"].ToString());

                                            dvInventoryCost = new DataView(inventoryCostTable,
                                                query3, null, DataViewRowState.CurrentRows);

                                            if (dvInventoryCost.Count > 0)
                                            {
                                                var i = 0;
                                                while (Convert.ToInt32(dvInventoryCost[i].Row["QtyIn"]) == 0)
                                                {
                                                    i++;
                                                }

                                                var invCostRow = dvInventoryCost[i].Row;
                                                invCostRow["QtyIn"] = 0;
                                            }
                                        }
                                    }
                                }
                            }

                            // Every movement row that references the payment is queued, whatever
                            // the cost step found.
                            toDeleteRows.Add(row.Row);
                        }

                        // The rows are deleted after the loop, because each Delete takes a row out
                        // of the view being enumerated.
                        foreach (DataRow row in toDeleteRows)
                        {
                            row.Delete();
                        }

                    }
                }

            }
            else if (IsNewRecord)
            {
                // just add new record
                var recordOrder = -1;
                // recordOrder counts every expense row before the ItemID check, so it is the row's
                // position in the table and can skip numbers where a row has no item.
                foreach (DataRow row in dataTable.Rows)
                {
                    recordOrder++;
                    if (row["ItemID"] != DBNull.Value)
                    {
                        DateTime? expiryDate = null;
                        // An expiry date is kept only when IsExpiryUsed is 1; otherwise the cost
                        // row gets DBNull.
                        if (row["IsExpiryUsed"] != DBNull.Value && Convert.ToInt32(row["IsExpiryUsed"]) == 1)
                        {
                            expiryDate = Convert.ToDateTime(row["ExpiryDate"]);
                        }



                        DataView dvItems = new DataView(itemsTable, "ItemID = '" + row["ItemID"].ToString() + "'", null,
                            DataViewRowState.CurrentRows);

                        // Lines whose item is not found exactly once, or whose CostingMethod is
                        // DBNull or outside 0 to 3, add no stock rows.
                        if (dvItems.Count == 1)
                        {
                            DataRow drItems = dvItems[0].Row;

                            if (drItems["CostingMethod"] != DBNull.Value)
                            {
                                int costingMethod = Convert.ToInt32(drItems["CostingMethod"]);

                                // Method 0 values the stock at the item's AvgCost, and methods 1
                                // to 3 at its LUC; the cost comes from Items, not from the expense
                                // line. Both paths use the batch name [Default] followed by the
                                // item ID, such as [Default]X5. Each adds a cost row with QtyIn
                                // equal to Quantity and QtyOut 0, plus a matching movement row.
                                if (costingMethod == 0)
                                {
                                    AddNewInventoryCostRow(ref inventoryCostTable, row["ItemID"].ToString(), userID,
                                        DateTime.Now, Convert.ToInt32(row["Quantity"]),
                                        0, Convert.ToDouble(drItems["AvgCost"]),
                                        "[Default]" + drItems["ItemID"].ToString(), row["TransactionID"].ToString(),
                                        expiryDate);

                                    AddNewInventoryTransactionRow(ref inventoryTransactionTable,
                                        row, userID, DateTime.Now,
                                        Convert.ToInt32(row["Quantity"]), Convert.ToDouble(drItems["AvgCost"]),
                                        "[Default]" + drItems["ItemID"].ToString(),
                                        recordOrder);
                                }
                                else if (costingMethod == 1 || costingMethod == 2 || costingMethod == 3)
                                {
                                    AddNewInventoryCostRow(ref inventoryCostTable, row["ItemID"].ToString(), userID,
                                        DateTime.Now, Convert.ToInt32(row["Quantity"]),
                                        0, Convert.ToDouble(drItems["LUC"]),
                                        "[Default]" + drItems["ItemID"].ToString(), row["TransactionID"].ToString(),
                                        expiryDate);

                                    AddNewInventoryTransactionRow(ref inventoryTransactionTable,
                                        row, userID, DateTime.Now,
                                        Convert.ToInt32(row["Quantity"]), Convert.ToDouble(drItems["LUC"]),
                                        "[Default]" + drItems["ItemID"].ToString(),
                                        recordOrder);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // delete from InventoryTransactionTable and InventoryCost table
                // then, add new Rows to InventoryTransactionTable and InventoryCost
                if (dataTable.Rows.Count > 0)
                {
                    // An edit removes the payment's old stock rows exactly as the delete path
                    // does, then adds rows for the current lines below.
                    List<DataRow> toDeleteRows = new List<DataRow>();

                    DataView dvInventoryTransaction;

                    if (dataTable.Rows[0].RowState == DataRowState.Deleted)
                    {
                        // the row here is in delete state, so we need to get the original
                        dvInventoryTransaction = new DataView(inventoryTransactionTable,
                            "ReferenceTransactionID = '" + dataTable.Rows[0]["TransactionID", DataRowVersion.Original].ToString() + "'", null,
                            DataViewRowState.CurrentRows);
                    }
                    else
                    {
                        dvInventoryTransaction = new DataView(inventoryTransactionTable,
                            "ReferenceTransactionID = '" + dataTable.Rows[0]["TransactionID"].ToString() + "'", null,
                            DataViewRowState.CurrentRows);
                    }

                    if (dvInventoryTransaction != null)
                    {
                        foreach (DataRowView row in dvInventoryTransaction)
                        {

                            var dvItems = new DataView(itemsTable, "ItemID = '" + row["ItemID"].ToString() + "'", null,
                                DataViewRowState.CurrentRows);
                            if (dvItems.Count == 1)
                            {
                                var itemRow = dvItems[0].Row;

                                if (itemRow["CostingMethod"] != DBNull.Value)
                                {
                                    var costingMethod = Convert.ToInt32(itemRow["CostingMethod"]);

                                    if (costingMethod == 0)
                                    {
                                        // Same cost row lookup as in the delete path, so a row can
                                        // be found only if it still matches the movement's batch,
                                        // quantity, cost and payment.
                                        var query2 = string.Format(
                                            "BatchNo = '{0}' AND QtyOut = '0' AND " +
                                            "QtyIn = '{1}' AND Cost = '{2}' AND " +
                                            "PaymentTransactionID = '{3}' ",
                                            row["BatchNo"].ToString(), Convert.ToInt32(row["Qty"]),
                                            Convert.ToDouble(row["Cost"]), row["ReferenceTransactionID"].ToString());

                                        var dvInventoryCost = new DataView(inventoryCostTable,
                                            query2, null, DataViewRowState.CurrentRows);

                                        if (dvInventoryCost.Count > 0)
                                        {
                                            var i = 0;
                                            while (dvInventoryCost[i].Row.RowState == DataRowState.Deleted)
                                            {
                                                i++;
                                            }
                                            var invCostRow = dvInventoryCost[i].Row;
                                            invCostRow.Delete();
                                        }
                                    }
                                    else if (costingMethod == 1 || costingMethod == 2 || costingMethod == 3)
                                    {
                                        var query2 = string.Format(
                                            "BatchNo = '{0}' AND QtyOut = '0' AND " +
                                            "QtyIn = '{1}' AND Cost = '{2}' AND " +
                                            "PaymentTransactionID = '{3}' ",
                                            row["BatchNo"].ToString(), Convert.ToInt32(row["Qty"]),
                                            Convert.ToDouble(row["Cost"]), row["ReferenceTransactionID"].ToString());

                                        var dvInventoryCost = new DataView(inventoryCostTable, query2, null,
                                            DataViewRowState.CurrentRows);

                                        if (dvInventoryCost.Count > 0)
                                        {
                                            var i = 0;
                                            while (dvInventoryCost[i].Row.RowState == DataRowState.Deleted)
                                            {
                                                i++;
                                            }

                                            var invCostRow = dvInventoryCost[i].Row;
                                            invCostRow.Delete();
                                        }
                                        else
                                        {
                                            var query3 = string.Format(
                                                "BatchNo = '{0}' AND QtyIn = '{1}' AND " +
                                                "Cost = '{2}' AND PaymentTransactionID = '{3}' ",
                                                row["BatchNo"].ToString(), Convert.ToInt32(row["Qty"]),
                                                Convert.ToDouble(row["Cost"]), row["ReferenceTransactionID"].ToString());

                                            dvInventoryCost = new DataView(inventoryCostTable,
                                                query3, null, DataViewRowState.CurrentRows);

                                            if (dvInventoryCost.Count > 0)
                                            {
                                                var i = 0;
                                                while (Convert.ToInt32(dvInventoryCost[i].Row["QtyIn"]) == 0)
                                                {
                                                    i++;
                                                }

                                                var invCostRow = dvInventoryCost[i].Row;
                                                invCostRow["QtyIn"] = 0;
                                            }
                                        }
                                    }
                                }
                            }

                            toDeleteRows.Add(row.Row);
                        }

                        foreach (DataRow row in toDeleteRows)
                        {
                            row.Delete();
                        }

                    }
                }

                // just add new record
                var recordOrder = -1;
                foreach (DataRow row in dataTable.Rows)
                {
                    // Removed expense lines are skipped, so their stock stays removed. Here
                    // recordOrder counts only the lines that are not Deleted.
                    if (row.RowState != DataRowState.Deleted)
                    {
                        recordOrder++;
                        if (row["ItemID"] != DBNull.Value)
                        {
                            DateTime? expiryDate = null;
                            if (row["IsExpiryUsed"] != DBNull.Value && Convert.ToInt32(row["IsExpiryUsed"]) == 1)
                            {
                                expiryDate = Convert.ToDateTime(row["ExpiryDate"]);
                            }

                            var dvItems = new DataView(itemsTable, "ItemID = '" + row["ItemID"].ToString() + "'", null,
                                DataViewRowState.CurrentRows);

                            if (dvItems.Count == 1)
                            {
                                var itemRow = dvItems[0].Row;
                                if (itemRow["CostingMethod"] != DBNull.Value)
                                {
                                    var costingMethod = Convert.ToInt32(itemRow["CostingMethod"]);

                                    if (costingMethod == 0)
                                    {
                                        // Same cost source and batch name as for a new record, so
                                        // the removal lookup can find these rows on the next save.
                                        AddNewInventoryCostRow(ref inventoryCostTable, row["ItemID"].ToString(),
                                            userID, DateTime.Now, Convert.ToInt32(row["Quantity"]),
                                            0, Convert.ToDouble(itemRow["AvgCost"]),
                                            "[Default]" + itemRow["ItemID"].ToString(), row["TransactionID"].ToString(),
                                            expiryDate);

                                        AddNewInventoryTransactionRow(ref inventoryTransactionTable,
                                            row, userID, DateTime.Now,
                                            Convert.ToInt32(row["Quantity"]), Convert.ToDouble(itemRow["AvgCost"]),
                                            "[Default]" + itemRow["ItemID"].ToString(),
                                            recordOrder);
                                    }
                                    else if (costingMethod == 1 || costingMethod == 2 || costingMethod == 3)
                                    {
                                        AddNewInventoryCostRow(ref inventoryCostTable, row["ItemID"].ToString(),
                                            userID, DateTime.Now, Convert.ToInt32(row["Quantity"]),
                                            0, Convert.ToDouble(itemRow["LUC"]),
                                            "[Default]" + itemRow["ItemID"].ToString(), row["TransactionID"].ToString(),
                                            expiryDate);

                                        AddNewInventoryTransactionRow(ref inventoryTransactionTable,
                                            row, userID, DateTime.Now,
                                            Convert.ToInt32(row["Quantity"]), Convert.ToDouble(itemRow["LUC"]),
                                            "[Default]" + itemRow["ItemID"].ToString(),
                                            recordOrder);
                                    }
                                }
                            }
                        }
                    }
                }
            }



            #endregion


            #region [Update For Real]

            OleDbDataAdapter adapter2 = new OleDbDataAdapter("SELECT * FROM InventoryTransactions", (OleDbConnection)conn);
            // Only the changed rows are sent, through the commands built above; the full in-memory
            // table keeps its row states.
            var tempInventoryTransactionTable = inventoryTransactionTable.GetChanges();

            using (adapter2)
            {
                adapter2.UpdateCommand = updateInventoryTransactionTableSqlCommand;
                adapter2.DeleteCommand = deleteInventoryTransactionTableSqlCommand;
                adapter2.InsertCommand = insertInventoryTransactionTableSqlCommand;

                // GetChanges gives null when nothing changed, and the write is then skipped, which
                // leaves result as it was.
                if (tempInventoryTransactionTable != null)
                {
                    result = adapter2.Update(tempInventoryTransactionTable) > 0;
                }
            }



            OleDbDataAdapter adapter3 =
                new OleDbDataAdapter("SELECT * FROM InventoryCost", (OleDbConnection)conn);

            var tempInventoryCostTable = inventoryCostTable.GetChanges();

            using (adapter3)
            {
                adapter3.UpdateCommand = updateInventoryCostTableSqlCommand;
                adapter3.DeleteCommand = deleteInventoryCostTableSqlCommand;
                adapter3.InsertCommand = insertInventoryCostTableSqlCommand;

                if (tempInventoryCostTable != null)
                {
                    // Cost rows are written after movements, so result reflects whichever of the
                    // two updates ran last.
                    result = adapter3.Update(tempInventoryCostTable) > 0;
                }
            }

            // The rebuild reads the in-memory cost table, whose current rows match what was just
            // written.
            UpdateInventoryTableFromInventoryCost(conn, tx, inventoryCostTable);
            #endregion

            return result;
        }

    }
}
