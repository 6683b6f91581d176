/*
 * Reads supplier credit notes and their lines, saves them, and undoes their effect on stock and on
 * purchase invoices. Queries are built as SQL text and run through QueryHelper, which returns
 * DataTables. The three Update overloads and UpdateAfterDelete each open one connection and one
 * transaction, write header, lines, item stock and invoice amounts in a fixed order, commit at the
 * end, and on an exception roll back and rethrow. DoStockOut loads the inventory tables into
 * memory, matches stock-out rows by transaction, batch, TabOrder and RecordOrder, writes the
 * changes back, then rebuilds Inventory quantities. Callers must pass tables whose RowState and
 * Original values are still intact.
 */
using System;
using System.Data;
using System.Data.OleDb;
using MelmeBex.DAL.Base.Purchases;
using System.Data.Common;
using MelmeBex.DAL.OleDb.Common;
using System.Collections.Generic;

namespace MelmeBex.DAL.OleDb.Purchases
{
    /// <summary>
    /// Data access for supplier credit notes raised against purchase invoices. Every multi-step
    /// save and the delete run inside one transaction on one connection, so stock, returned
    /// quantities and invoice credit totals either all change or none do.
    /// </summary>
    public class PurchaseCreditNotes : PurchaseCreditNotesBase
    {
        /// <summary>
        /// Returns the credit notes dated within the given days, newest first. The time-of-day
        /// parts of both arguments are ignored. If toDate is a day before fromDate, the computed
        /// end equals the start, no date satisfies both conditions, and an empty table comes back.
        /// </summary>
        public override DataTable GetByDate(DateTime fromDate, DateTime toDate)
        {
            // Both dates are cut to midnight and the end date is moved on one day, so the whole
            // end day is included. For example, 5 to 7 March covers 5 March 00:00 up to, but not
            // including, 8 March 00:00.
            DateTime myFromDate = new DateTime(fromDate.Year, fromDate.Month, fromDate.Day, 0, 0, 0);
            DateTime myToDate = new DateTime(toDate.Year, toDate.Month, toDate.Day, 0, 0, 0);
            myToDate = myToDate.AddDays(1);

            // The table is named after the database table, so callers that look it up by name in a
            // DataSet find it under PurchaseCreditNotes.
            DataTable dataTable = new DataTable("PurchaseCreditNotes");
            DbConnection conn = ConnectionHelper.CreateConnection();
            DbDataAdapter adapter = ConnectionHelper.CreateDataAdapter();

            string strSql =
                "SELECT * FROM PurchaseCreditNotes WHERE (CreditNoteDate >= @fromdate) " +
                "AND (CreditNoteDate < @todate) " +
                "ORDER BY CreditNoteDate DESC";
            // A parameterised command is used here because the values are DateTime objects, which
            // avoids formatting dates into the SQL text.
            DbCommand selectCommand = ConnectionHelper.CreateCommand();
            selectCommand.Connection = conn;
            selectCommand.CommandText = strSql;

            // OleDb binds parameters by position, not by name, so these two must be added in the
            // same order as @fromdate and @todate appear in the SQL. Swapping the lines would swap
            // the bounds and return nothing.
            selectCommand.Parameters.Add(QueryHelper.CreateInputDateTimeParam("@fromdate", "CreditNoteDate", DataRowVersion.Current));
            selectCommand.Parameters.Add(QueryHelper.CreateInputDateTimeParam("@todate", "CreditNoteDate", DataRowVersion.Current));

            // The parameters are addressed by index, which relies on the add order above: index 0
            // is the start bound and index 1 is the exclusive end bound.
            selectCommand.Parameters[0].Value = myFromDate;
            selectCommand.Parameters[1].Value = myToDate;

            adapter.SelectCommand = selectCommand;
            // Fill adds the matching rows to dataTable. With no matches the table still comes
            // back, with no rows.
            adapter.Fill(dataTable);

            return dataTable;
        }

        /// <summary>
        /// Returns every credit note whose VendorID contains the given text, newest first. An empty
        /// or null vendorID gives the pattern '%%', which matches every note with a non-null
        /// VendorID.
        /// </summary>
        public override DataTable GetByVendorID(string vendorID)
        {
            // VendorID is matched anywhere in the value. Quotes are doubled so the value stays
            // inside the SQL literal.
            string strSql = string.Format("SELECT * FROM PurchaseCreditNotes WHERE VendorID LIKE '%{0}%' ORDER BY CreditNoteDate DESC", EscapeSqlValue(vendorID));
            return QueryHelper.ExecuteQuery(strSql, "PurchaseCreditNotes");
        }

        /// <summary>
        /// Uses the same contains-match as GetByVendorID but sorts by VendorID first, so the notes
        /// of one vendor are grouped together, each group newest first.
        /// </summary>
        public override DataTable GetByVendorIDForSearch(string vendorID)
        {
            string strSql = string.Format("SELECT * FROM PurchaseCreditNotes WHERE VendorID LIKE '%{0}%' ORDER BY VendorID, CreditNoteDate DESC", EscapeSqlValue(vendorID));
            return QueryHelper.ExecuteQuery(strSql, "PurchaseCreditNotes");
        }

        /// <summary>
        /// Exact match on the credit note's own TransactionID. Zero or more rows may come back; the
        /// method does not check for uniqueness.
        /// </summary>
        public override DataTable GetByTransactionID(string transactionID)
        {
            string strSql = string.Format("SELECT * FROM PurchaseCreditNotes WHERE TransactionID = '{0}'", EscapeSqlValue(transactionID));
            return QueryHelper.ExecuteQuery(strSql, "PurchaseCreditNotes");
        }

        /// <summary>
        /// The ID is an int, so it is written into the SQL without quotes and needs no escaping.
        /// </summary>
        public override DataTable GetByCreditNoteID(int creditNoteID)
        {
            string strSql = string.Format("SELECT * FROM PurchaseCreditNotes WHERE PurchaseCreditNoteID = {0}", creditNoteID);
            return QueryHelper.ExecuteQuery(strSql, "PurchaseCreditNotes");
        }

        /// <summary>
        /// Saves the pending changes of a header table and a lines table, using commands that a
        /// command builder generates from SELECT * on each target table. No stock, invoice or
        /// purchase-order amounts are touched. When neither table has changes, nothing is written
        /// and false is returned.
        /// </summary>
        public override bool Update(DataTable masterDataTable, DataTable detailsDataTable)
        {
            bool ret = false;
            DbConnection conn = ConnectionHelper.CreateConnection();
            DbDataAdapter adapter = ConnectionHelper.CreateDataAdapter();
            // Every command used below is given tx. On a connection with a pending local
            // transaction, a command run without its Transaction set is rejected by the provider,
            // so each generated command is assigned tx explicitly.
            DbTransaction tx = conn.BeginTransaction();
            try
            {
                DbCommand selectCommand = conn.CreateCommand();
                selectCommand.Transaction = tx;
                selectCommand.CommandText = "SELECT * FROM PurchaseCreditNotes";

                DbCommandBuilder cmdBuilder = ConnectionHelper.CreateCommandBuilder();
                adapter.SelectCommand = selectCommand;
                cmdBuilder.DataAdapter = adapter;
                // With SetAllValues, the generated UPDATE sets every column of a modified row, not
                // only the columns that changed.
                cmdBuilder.SetAllValues = true;
                // The adapter accepts each row of the copy it writes. That copy is separate from
                // masterDataTable, which is accepted separately once the write has returned.
                cmdBuilder.DataAdapter.AcceptChangesDuringUpdate = true;

                // The generated commands are fetched and stored on the adapter so that each can be
                // given tx. The builder derives them from the SELECT text set just above.
                adapter.InsertCommand = cmdBuilder.GetInsertCommand();
                adapter.InsertCommand.Transaction = tx;
                adapter.DeleteCommand = cmdBuilder.GetDeleteCommand();
                adapter.DeleteCommand.Transaction = tx;
                adapter.UpdateCommand = cmdBuilder.GetUpdateCommand();
                adapter.UpdateCommand.Transaction = tx;

                // Only the changed rows are sent to the database. AcceptChanges is then called on
                // the source table so the same changes are not saved again.
                DataTable changes = masterDataTable.GetChanges();
                if (changes != null)
                {
                    // adapter.Update returns the number of rows affected across inserts, updates
                    // and deletes, so any write of one row or more counts as success.
                    ret = (adapter.Update(changes) > 0);
                    masterDataTable.AcceptChanges();
                }

                // The same adapter and select command are reused for the details table. A new
                // command builder is needed because the generated commands depend on the SELECT
                // text.
                selectCommand.Transaction = tx;
                selectCommand.CommandText = "SELECT * FROM PurchaseCreditNoteDetails";
                cmdBuilder = ConnectionHelper.CreateCommandBuilder();
                cmdBuilder.DataAdapter = adapter;
                cmdBuilder.SetAllValues = true;
                cmdBuilder.DataAdapter.AcceptChangesDuringUpdate = true;

                adapter.InsertCommand = cmdBuilder.GetInsertCommand();
                adapter.InsertCommand.Transaction = tx;
                adapter.DeleteCommand = cmdBuilder.GetDeleteCommand();
                adapter.DeleteCommand.Transaction = tx;
                adapter.UpdateCommand = cmdBuilder.GetUpdateCommand();
                adapter.UpdateCommand.Transaction = tx;

                changes = detailsDataTable.GetChanges();
                if (changes != null)
                {
                    // The result reflects only the last table written. Details changes replace the
                    // result from the master table.
                    ret = (adapter.Update(changes) > 0);
                    detailsDataTable.AcceptChanges();
                }

                // Nothing is permanent until this commit, so header and lines are saved together
                // or not at all.
                tx.Commit();
            }
            catch
            {
                // The rollback also undoes header rows already written, because both tables were
                // written through the same tx.
                tx.Rollback();
                ret = false;
                throw;
            }

            return ret;
        }

        /// <summary>
        /// Saves a credit note and carries its effects forward in one transaction: header,
        /// invoice-return lines with their stock-out, direct lines with their stock-out,
        /// last-unit-cost update, invoice status and credit amount, then the Returned counts on
        /// purchase-order and invoice lines. transactionID is used only for the LUC step, and
        /// IsNew, userID and masterRow are passed through to DoStockOut. Each table after the
        /// header may be null, which skips its step.
        /// </summary>
        public override bool Update(DataTable masterDataTable, DataTable detailsDataTable, DataTable piDetailsDataTable, DataTable invoiceTable, DataTable applyInvoiceTable, DataTable directInvoiceTable, string transactionID, bool IsNew, string userID, DataRow masterRow)
        {
            bool ret = false;
            DbConnection conn = ConnectionHelper.CreateConnection();
            DbTransaction tx = conn.BeginTransaction();
            try
            {

                // prepare an insert command
                string insertQuery =
                "INSERT INTO PurchaseCreditNotes (" +
                "CreditNoteDate, Freight, PurchaseInvoiceTransactionID, " +
                "PurchaseMemo, RemitTo, ShippingMethodID, " +
                "Tax, Total, TransactionID, VendorID, AppliedCreditAmount) " +
                "VALUES (" +
                "@p1, @p2, @p3, " +
                "@p4, @p5, @p6, " +
                "@p7, @p8, @p9, @p10, @p11)";

                // The commands are OleDb-specific, so the connection is cast to OleDbConnection.
                // If the helper returned a connection of another provider, the cast would throw
                // before anything is written.
                OleDbCommand insertCommand = new OleDbCommand(insertQuery, (OleDbConnection)conn);
                // The parameters are added in the order @p1 to @p11 because OleDb binds by
                // position. Each one names a source column, so the adapter fills it from that
                // column of each row when it runs the command.
                insertCommand.Parameters.Add("@p1", OleDbType.Date, 4, "CreditNoteDate").SourceVersion = DataRowVersion.Current;
                insertCommand.Parameters.Add("@p2", OleDbType.Double, 8, "Freight").SourceVersion = DataRowVersion.Current;
                insertCommand.Parameters.Add("@p3", OleDbType.VarChar, 50, "PurchaseInvoiceTransactionID").SourceVersion = DataRowVersion.Current;

                insertCommand.Parameters.Add("@p4", OleDbType.VarChar, 200, "PurchaseMemo").SourceVersion = DataRowVersion.Current;
                insertCommand.Parameters.Add("@p5", OleDbType.VarChar, 200, "RemitTo").SourceVersion = DataRowVersion.Current;
                insertCommand.Parameters.Add("@p6", OleDbType.VarChar, 30, "ShippingMethodID").SourceVersion = DataRowVersion.Current;

                insertCommand.Parameters.Add("@p7", OleDbType.Double, 8, "Tax").SourceVersion = DataRowVersion.Current;
                insertCommand.Parameters.Add("@p8", OleDbType.Double, 8, "Total").SourceVersion = DataRowVersion.Current;
                insertCommand.Parameters.Add("@p9", OleDbType.VarChar, 50, "TransactionID").SourceVersion = DataRowVersion.Current;

                insertCommand.Parameters.Add("@p10", OleDbType.VarChar, 30, "VendorID").SourceVersion = DataRowVersion.Current;
                insertCommand.Parameters.Add("@p11", OleDbType.Double, 8, "AppliedCreditAmount").SourceVersion = DataRowVersion.Current;

                // The hand-built commands are created on the connection but start with no
                // transaction, so each is given tx before use.
                insertCommand.Transaction = (OleDbTransaction)tx;

                // prepare a delete command
                string deleteQuery = "DELETE FROM PurchaseCreditNotes WHERE TransactionID = @p1";

                // The key uses the Original TransactionID, because a deleted row only exposes its
                // Original values.
                OleDbCommand deleteCommand = new OleDbCommand(deleteQuery, (OleDbConnection)conn);
                deleteCommand.Parameters.Add("@p1", OleDbType.VarChar, 50, "TransactionID").SourceVersion = DataRowVersion.Original;
                deleteCommand.Transaction = (OleDbTransaction)tx;

                // prepare an update command
                string updateQuery =
                    "UPDATE PurchaseCreditNotes SET " +
                    "CreditNoteDate = @p1, Freight = @p2, PurchaseInvoiceTransactionID = @p3, " +
                    "PurchaseMemo = @p4, RemitTo = @p5, ShippingMethodID = @p6, " +
                    "Tax = @p7, Total = @p8, VendorID = @p9, AppliedCreditAmount = @p10 " +
                    "WHERE (TransactionID = @p11)";

                // The UPDATE sets ten columns and leaves TransactionID out of SET, so this command
                // can never change a note's key.
                OleDbCommand updateCommand = new OleDbCommand(updateQuery, (OleDbConnection)conn);
                updateCommand.Parameters.Add("@p1", OleDbType.Date, 4, "CreditNoteDate").SourceVersion = DataRowVersion.Current;
                updateCommand.Parameters.Add("@p2", OleDbType.Double, 8, "Freight").SourceVersion = DataRowVersion.Current;
                updateCommand.Parameters.Add("@p3", OleDbType.VarChar, 50, "PurchaseInvoiceTransactionID").SourceVersion = DataRowVersion.Current;

                updateCommand.Parameters.Add("@p4", OleDbType.VarChar, 200, "PurchaseMemo").SourceVersion = DataRowVersion.Current;
                updateCommand.Parameters.Add("@p5", OleDbType.VarChar, 200, "RemitTo").SourceVersion = DataRowVersion.Current;
                updateCommand.Parameters.Add("@p6", OleDbType.VarChar, 30, "ShippingMethodID").SourceVersion = DataRowVersion.Current;

                updateCommand.Parameters.Add("@p7", OleDbType.Double, 8, "Tax").SourceVersion = DataRowVersion.Current;
                updateCommand.Parameters.Add("@p8", OleDbType.Double, 8, "Total").SourceVersion = DataRowVersion.Current;
                updateCommand.Parameters.Add("@p9", OleDbType.VarChar, 30, "VendorID").SourceVersion = DataRowVersion.Current;

                updateCommand.Parameters.Add("@p10", OleDbType.Double, 8, "AppliedCreditAmount").SourceVersion = DataRowVersion.Current;
                // The WHERE value comes from the Original version, so the row is found under the
                // TransactionID it was loaded with, even if the in-memory value was edited.
                updateCommand.Parameters.Add("@p11", OleDbType.VarChar, 50, "TransactionID").SourceVersion = DataRowVersion.Original;

                updateCommand.Transaction = (OleDbTransaction)tx;

                // prepare command builder
                string querySelectCommand =
                    "SELECT " +
                    "CreditNoteDate, Freight, PurchaseInvoiceTransactionID, " +
                    "PurchaseMemo, RemitTo, ShippingMethodID, " +
                    "Tax, Total, TransactionID, VendorID, AppliedCreditAmount FROM PurchaseCreditNotes";

                // This adapter's own select command has no transaction, which does not matter here
                // because only the three commands that carry tx are executed.
                OleDbDataAdapter adapter = new OleDbDataAdapter(querySelectCommand, (OleDbConnection)conn);

                adapter.UpdateCommand = updateCommand;
                adapter.DeleteCommand = deleteCommand;
                adapter.InsertCommand = insertCommand;
                // With this set to false, masterDataTable keeps its RowState after the write, so
                // DoStockOut and the rest of the method can still read the header as it was
                // submitted.
                adapter.AcceptChangesDuringUpdate = false;

                // The master row is written first. The detail tables saved later in this
                // transaction refer to its TransactionID.
                adapter.Update(masterDataTable);

                // A null table skips the whole invoice-return step: no stock-out, no save of those
                // lines and no item quantity update for them.
                if (piDetailsDataTable != null)
                {
                    // The stock-out must run before UpdateTable. It needs the rows' RowState and
                    // Original values, and these are lost once the changes are accepted.
                    DoStockOut(conn, tx, piDetailsDataTable, userID, IsNew, false, false, masterRow);

                    // The changes are copied before saving, because after the save the table no
                    // longer reports them. The item quantity update needs them afterwards.
                    DataTable changes = piDetailsDataTable.GetChanges();
                    // The item quantity update and AcceptChanges both depend on this save
                    // returning true. If it returns false, the lines keep their pending changes
                    // and the method still goes on to the later steps.
                    if (QueryHelper.UpdateTable(conn, tx, piDetailsDataTable, "ApplyForPurchaseInvoiceDetails"))
                    {
                        if (changes != null)
                        {
                            // The two item quantity calls differ only in the copied table and the
                            // column name passed: "Returned" for invoice-return lines here and
                            // "Quantity" for direct lines below.
                            ItemUpdateHelper.UpdateItemsQuantitiesForPurchaseCreditNotes(changes, conn, tx, true, "Returned");
                        }

                        // Accepting here means the table reaches the LUC step below with no
                        // pending changes.
                        piDetailsDataTable.AcceptChanges();
                    }
                }

                if (detailsDataTable != null)
                {

                    // Detail lines with no ItemID are removed entirely, not deleted, so they are
                    // neither saved nor stocked out. Rows already marked Deleted are kept, so that
                    // their deletion is still saved.
                    List<DataRow> rowsToDelete = new List<DataRow>();
                    // Rows are collected first and removed in a second loop, because removing rows
                    // from a DataRowCollection while a foreach runs over it throws
                    // InvalidOperationException.
                    foreach (DataRow row in detailsDataTable.Rows)
                    {
                        // Reading a column of a Deleted row through its default version throws
                        // DeletedRowInaccessibleException, so Deleted rows must be filtered out
                        // before ItemID is checked.
                        if (row.RowState != DataRowState.Deleted)
                        {
                            if (row["ItemID"] == DBNull.Value)
                            {
                                rowsToDelete.Add(row);
                            }
                        }
                    }

                    // Removing rows shifts the position of the rows after them, and DoStockOut
                    // numbers rows by position to set RecordOrder, so this removal must come
                    // before the stock-out call.
                    foreach (DataRow row in rowsToDelete)
                    {
                        detailsDataTable.Rows.Remove(row);
                    }

                    // The two stock-out calls differ in the last flag: true marks direct lines,
                    // which DoStockOut books under TabOrder 1 against the [Default] batch of the
                    // item.
                    DoStockOut(conn, tx, detailsDataTable, userID, IsNew, false, true, masterRow);

                    DataTable changes = detailsDataTable.GetChanges();
                    // The lines are saved only after the stock-out, because the stock-out reads
                    // their RowState and Original values.
                    if (QueryHelper.UpdateTable(conn, tx, detailsDataTable, "PurchaseCreditNoteDetails"))
                    {
                        if (changes != null)
                        {
                            ItemUpdateHelper.UpdateItemsQuantitiesForPurchaseCreditNotes(changes, conn, tx, true, "Quantity");
                        }

                        detailsDataTable.AcceptChanges();
                    }
                }

                // The item's LUC is recalculated only when both invoice-return details and direct
                // credit-note details were supplied.
                if (piDetailsDataTable != null && detailsDataTable != null)
                {
                    // The LUC step receives the transactionID argument, not the TransactionID held
                    // in masterRow, so the caller must make the two agree.
                    ItemUpdateHelper.UpdateLUCForCreditNoteDetails(transactionID, piDetailsDataTable, detailsDataTable, conn, tx);
                }

                if (invoiceTable != null)
                {
                    // An empty invoiceTable, like a null one, leaves the invoice untouched.
                    if (invoiceTable.Rows.Count > 0)
                    {
                        DbCommand cm = conn.CreateCommand();
                        cm.Transaction = tx;
                        // CreditNoteAmount is increased by the given amount, not replaced. Calling
                        // this twice for the same note counts it twice. Only the first row of
                        // invoiceTable is used.
                        cm.CommandText = "UPDATE PurchaseInvoices SET InvoiceStatus = @invoicestatus, CreditNoteAmount = CreditNoteAmount + @creditnoteamount WHERE TransactionID = @transactionid";
                        cm.Parameters.Clear();
                        // The three parameters are added in the order their placeholders appear in
                        // the SQL, as OleDb binding by position requires.
                        cm.Parameters.Add(QueryHelper.CreateInputInt32Param("@invoicestatus", "InvoiceStatus", DataRowVersion.Current));
                        cm.Parameters.Add(QueryHelper.CreateInputDoubleParam("@creditnoteamount", "CreditNoteAmount", DataRowVersion.Current));
                        cm.Parameters.Add(QueryHelper.CreateInputStringParam("@transactionid", "TransactionID", 50, DataRowVersion.Original));
                        // Convert.ToInt32 throws InvalidCastException on DBNull, so a null
                        // InvoiceStatus or CreditNoteAmount in the first row aborts the save and
                        // rolls it back.
                        cm.Parameters["@invoicestatus"].Value = Convert.ToInt32(invoiceTable.Rows[0]["InvoiceStatus"]);
                        cm.Parameters["@creditnoteamount"].Value = Convert.ToDouble(invoiceTable.Rows[0]["CreditNoteAmount"]);
                        cm.Parameters["@transactionid"].Value = invoiceTable.Rows[0]["TransactionID"].ToString();
                        cm.ExecuteNonQuery();
                    }
                }

                if (applyInvoiceTable != null)
                {
                    // One command object serves every row; its text and parameters are set again
                    // inside the loop.
                    DbCommand cm = conn.CreateCommand();
                    cm.Transaction = tx;
                    if (applyInvoiceTable.Rows.Count > 0)
                    {
                        // Each row runs one UPDATE. If no purchase-order line has that item and
                        // transaction, no row is affected and no error is raised.
                        foreach (DataRow row in applyInvoiceTable.Rows)
                        {
                            // Each row adds its Returned to the purchase-order line, keyed by item
                            // and transaction.
                            cm.CommandText = "UPDATE ApplyForPurchaseOrderDetails SET Returned = Returned + @returned WHERE ItemID = @itemid AND TransactionID = @transactionid";
                            cm.Parameters.Clear();
                            cm.Parameters.Add(QueryHelper.CreateInputInt32Param("@returned", "Returned", DataRowVersion.Current));
                            cm.Parameters.Add(QueryHelper.CreateInputStringParam("@itemid", "ItemID", 30, DataRowVersion.Original));
                            cm.Parameters.Add(QueryHelper.CreateInputStringParam("@transactionid", "TransactionID", 50, DataRowVersion.Original));
                            // The value is added to what is stored. For example, a stored Returned
                            // of 2 and a row Returned of 3 leave 5; a negative Returned lowers the
                            // stored count.
                            cm.Parameters["@returned"].Value = Convert.ToInt32(row["Returned"]);
                            cm.Parameters["@itemid"].Value = row["ItemID"].ToString();
                            cm.Parameters["@transactionid"].Value = row["TransactionID"].ToString();
                            cm.ExecuteNonQuery();
                        }
                    }
                    // The command is disposed whether or not any rows were processed.
                    cm.Dispose();
                }

                // Works like the purchase-order step above but on invoice lines. For example, an
                // invoice line with Returned 1 and a row Returned 4 ends at 5.
                if (directInvoiceTable != null)
                {
                    DbCommand cm = conn.CreateCommand();
                    cm.Transaction = tx;
                    if (directInvoiceTable.Rows.Count > 0)
                    {
                        foreach (DataRow row in directInvoiceTable.Rows)
                        {
                            cm.CommandText = "UPDATE PurchaseInvoiceDetails SET Returned = Returned + @returned WHERE ItemID = @itemid AND TransactionID = @transactionid";
                            // The parameters are cleared for every row, because the same command
                            // object is reused across iterations.
                            cm.Parameters.Clear();
                            cm.Parameters.Add(QueryHelper.CreateInputInt32Param("@returned", "Returned", DataRowVersion.Current));
                            cm.Parameters.Add(QueryHelper.CreateInputStringParam("@itemid", "ItemID", 30, DataRowVersion.Original));
                            cm.Parameters.Add(QueryHelper.CreateInputStringParam("@transactionid", "TransactionID", 50, DataRowVersion.Original));
                            cm.Parameters["@returned"].Value = Convert.ToInt32(row["Returned"]);
                            cm.Parameters["@itemid"].Value = row["ItemID"].ToString();
                            cm.Parameters["@transactionid"].Value = row["TransactionID"].ToString();
                            cm.ExecuteNonQuery();
                        }
                    }
                    cm.Dispose();
                }

                // The commit comes after every step above, so header, lines, stock, invoice and
                // order-line changes are kept together or rolled back together.
                tx.Commit();
                // AcceptChanges is called only after a successful commit. If the method throws,
                // the master table keeps its pending changes and the caller can retry.
                masterDataTable.AcceptChanges();
                // This overload returns true whenever it reaches the end; every failure reaches
                // the caller as an exception instead of a false result.
                ret = true;
            }
            catch
            {
                tx.Rollback();
                ret = false;
                throw;
            }

            return ret;
        }

        /// <summary>
        /// Saves a new or edited credit note by changing Items stock directly by the difference in
        /// each line, not through DoStockOut. It then saves the lines, adjusts the invoice's
        /// CreditNoteAmount, and saves the two temp tables into purchase-order and invoice lines.
        /// masterDataTable must have at least one row, and every table argument is used without a
        /// null check.
        /// </summary>
        public override bool Update(DataTable masterDataTable, DataTable detailsDataTable, DataTable detailsInvoiceDataTable, DataTable tempPIDetailsDataTable, DataTable tempDirectPIDetailsDataTable, bool IsNew)
        {
            // The invoice link is read from the first header row. An empty header table throws
            // here, before any transaction has begun.
            string piTransactionID = masterDataTable.Rows[0]["PurchaseInvoiceTransactionID"].ToString();

            double newAppliedCreditAmount = 0;
            double oldAppliedCreditAmount = 0;
            // If Total cannot be parsed, it becomes 0. For an edit, the invoice credit total is
            // adjusted by the change in Total rather than set to it.
            double.TryParse(masterDataTable.Rows[0]["Total", DataRowVersion.Current].ToString(), out newAppliedCreditAmount);
            if (!IsNew)
            {
                // The old Total is read before the header is saved, because AcceptChanges below
                // replaces the Original version with Current. A new note's row is Added and has no
                // Original version, so it is read only for edits.
                double.TryParse(masterDataTable.Rows[0]["Total", DataRowVersion.Original].ToString(), out oldAppliedCreditAmount);
            }

            bool ret = false;
            DbConnection conn = ConnectionHelper.CreateConnection();
            DbDataAdapter adapter = ConnectionHelper.CreateDataAdapter();
            DbTransaction tx = conn.BeginTransaction();
            try
            {
                DbCommand selectCommand = conn.CreateCommand();
                selectCommand.Transaction = tx;
                // The header is written through a command builder, as in the first overload,
                // before any stock change.
                selectCommand.CommandText = "SELECT * FROM PurchaseCreditNotes";

                DbCommandBuilder cmdBuilder = ConnectionHelper.CreateCommandBuilder();
                adapter.SelectCommand = selectCommand;
                cmdBuilder.DataAdapter = adapter;
                cmdBuilder.SetAllValues = true;
                cmdBuilder.DataAdapter.AcceptChangesDuringUpdate = true;

                adapter.InsertCommand = cmdBuilder.GetInsertCommand();
                adapter.InsertCommand.Transaction = tx;
                adapter.DeleteCommand = cmdBuilder.GetDeleteCommand();
                adapter.DeleteCommand.Transaction = tx;
                adapter.UpdateCommand = cmdBuilder.GetUpdateCommand();
                adapter.UpdateCommand.Transaction = tx;

                DataTable changes = masterDataTable.GetChanges();
                if (changes != null)
                {
                    ret = (adapter.Update(changes) > 0);
                    // After this point the header's Original values are gone, which is why both
                    // Total values were read earlier.
                    masterDataTable.AcceptChanges();
                }

                // re-add the stocks
                DbCommand distCommand = conn.CreateCommand();
                // One command is reused for every stock query and update in both loops. Its
                // parameters are cleared before each use so that no earlier binding is carried
                // over.
                distCommand.Transaction = tx;

                int returned = 0;
                int oldReturned = 0;
                int diffReturned = 0;
                int oldQtyOnHand = 0;
                int oldQtyAvail = 0;

                // For each invoice line, the change in Returned (new minus old) is taken off the
                // item's stock. A new note, or a line added in an edit, uses the full Returned,
                // and a removed line counts as 0. For example, Returned going from 3 to 1 gives
                // -2, and on-hand stock rises by 2.
                foreach (DataRow row in detailsInvoiceDataTable.Rows)
                {
                    // A Deleted row exposes only its Original values, so its ItemID is read from
                    // that version.
                    DataRowVersion version = row.RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Current;
                    int.TryParse(row.RowState == DataRowState.Deleted ? "0" : row["Returned", DataRowVersion.Current].ToString(), out returned);

                    // Added rows have no Original version, so HasVersion is false and the full new
                    // Returned is used.
                    if (!IsNew && row.HasVersion(DataRowVersion.Original))
                    {
                        int.TryParse(row["Returned", DataRowVersion.Original].ToString(), out oldReturned);

                        diffReturned = returned - oldReturned;
                    }
                    else
                    {
                        diffReturned = returned;
                    }

                    // A line whose Returned did not change causes no database work.
                    if (diffReturned != 0)
                    {
                        distCommand.CommandText = "SELECT QtyOnHand FROM Items WHERE ItemID = @itemid";
                        distCommand.Parameters.Clear();
                        distCommand.Parameters.Add(QueryHelper.CreateInputStringParam("@itemid", "ItemID", 30, DataRowVersion.Current));
                        distCommand.Parameters["@itemid"].Value = row["ItemID", version].ToString();
                        // If the item row is missing, ExecuteScalar returns null and the ToString
                        // call throws, which rolls back the whole save.
                        int.TryParse(distCommand.ExecuteScalar().ToString(), out oldQtyOnHand);

                        distCommand.CommandText = "SELECT QtyAvailable FROM Items WHERE ItemID = @itemid";
                        distCommand.Parameters.Clear();
                        distCommand.Parameters.Add(QueryHelper.CreateInputStringParam("@itemid", "ItemID", 30, DataRowVersion.Current));
                        distCommand.Parameters["@itemid"].Value = row["ItemID", version].ToString();
                        int.TryParse(distCommand.ExecuteScalar().ToString(), out oldQtyAvail);

                        distCommand.CommandText = "UPDATE Items SET QtyOnHand = @qtyonhand, QtyAvailable = @qtyavailable WHERE ItemID = @itemid";
                        distCommand.Parameters.Clear();
                        distCommand.Parameters.Add(QueryHelper.CreateInputInt32Param("@qtyonhand", "QtyOnHand", DataRowVersion.Current));
                        distCommand.Parameters.Add(QueryHelper.CreateInputInt32Param("@qtyavailable", "QtyAvailable", DataRowVersion.Current));
                        distCommand.Parameters.Add(QueryHelper.CreateInputStringParam("@itemid", "ItemID", 30, DataRowVersion.Original));

                        // For example, QtyOnHand 20 with a difference of 3 gives 17, and a
                        // difference of -2 gives 22. QtyAvailable moves by the same amount.
                        distCommand.Parameters["@qtyonhand"].Value = (oldQtyOnHand - diffReturned);
                        distCommand.Parameters["@qtyavailable"].Value = (oldQtyAvail - diffReturned);
                        distCommand.Parameters["@itemid"].Value = row["ItemID", version].ToString();

                        distCommand.ExecuteNonQuery();
                    }
                }

                // re-subtract the stocks
                int qtynew = 0;
                // These counters are reset so that nothing from the invoice-return loop carries
                // into the direct-line loop.
                int oldqty = 0;
                int diffQty = 0;
                oldQtyOnHand = 0;
                oldQtyAvail = 0;

                foreach (DataRow row in detailsDataTable.Rows)
                {
                    DataRowVersion version = row.RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Current;
                    // A Deleted direct line counts as quantity 0, so the whole old quantity goes
                    // back to stock.
                    int.TryParse(row.RowState == DataRowState.Deleted ? "0" : row["Quantity", DataRowVersion.Current].ToString(), out qtynew);

                    if (!IsNew && row.HasVersion(DataRowVersion.Original))
                    {
                        // Only edits of existing lines reach here. Added lines, and every line of
                        // a new note, take the else branch and use the full Quantity.
                        int.TryParse(row["Quantity", DataRowVersion.Original].ToString(), out oldqty);

                        // A line moved to another item gives the old item its whole old quantity
                        // back, so that the new item gives up the whole new quantity below.
                        if (!row["ItemID", DataRowVersion.Original].ToString().Equals(row["ItemID", version].ToString()))
                        {
                            distCommand.CommandText = "UPDATE Items SET QtyOnHand = QtyOnHand + @qty, QtyAvailable = QtyAvailable + @qty WHERE ItemID = @itemid";
                            distCommand.Parameters.Clear();
                            distCommand.Parameters.Add(QueryHelper.CreateInputInt32Param("@qty", "Quantity", DataRowVersion.Original));
                            distCommand.Parameters.Add(QueryHelper.CreateInputStringParam("@itemid", "ItemID", 30, DataRowVersion.Original));
                            // For example, a line moved from item A with Quantity 4 to item B with
                            // Quantity 6 adds 4 back to A here. oldqty then becomes 0, so B loses
                            // 6 below.
                            distCommand.Parameters["@qty"].Value = oldqty;
                            distCommand.Parameters["@itemid"].Value = row["ItemID", DataRowVersion.Original].ToString();
                            distCommand.ExecuteNonQuery();
                            oldqty = 0;
                        }

                        // The same rule applies to direct lines: the change in Quantity (new minus
                        // old) is taken off stock. For a new note or an added line, the whole
                        // Quantity is used.
                        diffQty = qtynew - oldqty;
                    }
                    else
                    {
                        // This branch covers a new note and lines added during an edit: the whole
                        // Quantity comes off stock.
                        diffQty = qtynew;
                    }

                    if (diffQty != 0)
                    {
                        distCommand.CommandText = "SELECT QtyOnHand FROM Items WHERE ItemID = @itemid";
                        distCommand.Parameters.Clear();
                        distCommand.Parameters.Add(QueryHelper.CreateInputStringParam("@itemid", "ItemID", 30, DataRowVersion.Current));
                        distCommand.Parameters["@itemid"].Value = row["ItemID", version].ToString();
                        int.TryParse(distCommand.ExecuteScalar().ToString(), out oldQtyOnHand);

                        distCommand.CommandText = "SELECT QtyAvailable FROM Items WHERE ItemID = @itemid";
                        distCommand.Parameters.Clear();
                        distCommand.Parameters.Add(QueryHelper.CreateInputStringParam("@itemid", "ItemID", 30, DataRowVersion.Current));
                        distCommand.Parameters["@itemid"].Value = row["ItemID", version].ToString();
                        int.TryParse(distCommand.ExecuteScalar().ToString(), out oldQtyAvail);

                        distCommand.CommandText = "UPDATE Items SET QtyOnHand = @qtyonhand, QtyAvailable = @qtyavailable WHERE ItemID = @itemid";
                        distCommand.Parameters.Clear();
                        distCommand.Parameters.Add(QueryHelper.CreateInputInt32Param("@qtyonhand", "QtyOnHand", DataRowVersion.Current));
                        distCommand.Parameters.Add(QueryHelper.CreateInputInt32Param("@qtyavailable", "QtyAvailable", DataRowVersion.Current));
                        distCommand.Parameters.Add(QueryHelper.CreateInputStringParam("@itemid", "ItemID", 30, DataRowVersion.Original));

                        // Same arithmetic as the invoice-return loop: the new value is the stored
                        // count minus the difference, so a negative difference raises stock.
                        distCommand.Parameters["@qtyonhand"].Value = (oldQtyOnHand - diffQty);
                        distCommand.Parameters["@qtyavailable"].Value = (oldQtyAvail - diffQty);
                        distCommand.Parameters["@itemid"].Value = row["ItemID", version].ToString();

                        distCommand.ExecuteNonQuery();
                    }
                }

                // The lines are saved only after both stock loops, because those loops read
                // RowState and Original values that AcceptChanges below clears.
                selectCommand.Transaction = tx;
                selectCommand.CommandText = "SELECT * FROM PurchaseCreditNoteDetails";
                cmdBuilder = ConnectionHelper.CreateCommandBuilder();
                cmdBuilder.DataAdapter = adapter;
                cmdBuilder.SetAllValues = true;
                cmdBuilder.DataAdapter.AcceptChangesDuringUpdate = true;

                adapter.InsertCommand = cmdBuilder.GetInsertCommand();
                adapter.InsertCommand.Transaction = tx;
                adapter.DeleteCommand = cmdBuilder.GetDeleteCommand();
                adapter.DeleteCommand.Transaction = tx;
                adapter.UpdateCommand = cmdBuilder.GetUpdateCommand();
                adapter.UpdateCommand.Transaction = tx;

                changes = detailsDataTable.GetChanges();
                if (changes != null)
                {
                    ret = (adapter.Update(changes) > 0);
                    // Once accepted, detailsDataTable no longer reports the deleted and edited
                    // lines it had before this save.
                    detailsDataTable.AcceptChanges();
                }

                // update purchase invoice
                double oldcreditnoteAmount = 0;
                double newcreditnoteAmount = 0;

                DbCommand pvCommand = conn.CreateCommand();
                pvCommand.CommandText = "SELECT CreditNoteAmount FROM PurchaseInvoices WHERE TransactionID = @transactionid";
                pvCommand.Parameters.Clear();
                pvCommand.Parameters.Add(QueryHelper.CreateInputStringParam("@transactionid", "TransactionID", 50, DataRowVersion.Current));
                pvCommand.Parameters["@transactionid"].Value = piTransactionID;
                pvCommand.Transaction = tx;
                // If no invoice has piTransactionID, ExecuteScalar returns null and ToString
                // throws, rolling back the whole save. A DBNull amount becomes an empty string and
                // parses as 0.
                double.TryParse(pvCommand.ExecuteScalar().ToString(), out oldcreditnoteAmount);

                // This is a new command with no transaction; tx is assigned before it runs.
                distCommand = conn.CreateCommand();

                if (!IsNew)
                {
                    // For an edit, the old Total is replaced inside the invoice's running credit
                    // amount. For example, 100 - 40 + 55 = 115. For a new note, this note's Total
                    // is added to the stored amount.
                    newcreditnoteAmount = (oldcreditnoteAmount - oldAppliedCreditAmount) + newAppliedCreditAmount;
                }
                else
                {
                    // For example, a stored amount of 100 and a new note Total of 55 give 155.
                    newcreditnoteAmount = oldcreditnoteAmount + newAppliedCreditAmount;
                }

                // The amount is written as an absolute value that was computed from the value read
                // inside this transaction.
                distCommand.CommandText = "UPDATE PurchaseInvoices SET CreditNoteAmount = @creditnoteamount WHERE TransactionID = @transactionid";
                distCommand.Parameters.Clear();
                distCommand.Parameters.Add(QueryHelper.CreateInputDoubleParam("@creditnoteamount", "CreditNoteAmount", DataRowVersion.Current));
                distCommand.Parameters.Add(QueryHelper.CreateInputStringParam("@transactionid", "TransactionID", 50, DataRowVersion.Original));
                distCommand.Parameters["@creditnoteamount"].Value = newcreditnoteAmount;
                distCommand.Parameters["@transactionid"].Value = piTransactionID;
                distCommand.Transaction = tx;
                distCommand.ExecuteNonQuery();

                selectCommand.Transaction = tx;
                // The invoice-return lines of the note are saved after the invoice total, again
                // through a fresh command builder because the SELECT text changed.
                selectCommand.CommandText = "SELECT * FROM ApplyForPurchaseInvoiceDetails";
                cmdBuilder = ConnectionHelper.CreateCommandBuilder();
                cmdBuilder.DataAdapter = adapter;
                cmdBuilder.SetAllValues = true;
                cmdBuilder.DataAdapter.AcceptChangesDuringUpdate = true;

                adapter.InsertCommand = cmdBuilder.GetInsertCommand();
                adapter.InsertCommand.Transaction = tx;
                adapter.DeleteCommand = cmdBuilder.GetDeleteCommand();
                adapter.DeleteCommand.Transaction = tx;
                adapter.UpdateCommand = cmdBuilder.GetUpdateCommand();
                adapter.UpdateCommand.Transaction = tx;

                changes = detailsInvoiceDataTable.GetChanges();
                if (changes != null)
                {
                    ret = (adapter.Update(changes) > 0);
                    detailsInvoiceDataTable.AcceptChanges();
                }

                selectCommand.Transaction = tx;
                // tempPIDetailsDataTable is written to ApplyForPurchaseOrderDetails, and
                // tempDirectPIDetailsDataTable below to PurchaseInvoiceDetails, so each must have
                // the columns of its target table.
                selectCommand.CommandText = "SELECT * FROM ApplyForPurchaseOrderDetails";
                cmdBuilder = ConnectionHelper.CreateCommandBuilder();
                cmdBuilder.DataAdapter = adapter;
                cmdBuilder.SetAllValues = true;
                cmdBuilder.DataAdapter.AcceptChangesDuringUpdate = true;

                adapter.InsertCommand = cmdBuilder.GetInsertCommand();
                adapter.InsertCommand.Transaction = tx;
                adapter.DeleteCommand = cmdBuilder.GetDeleteCommand();
                adapter.DeleteCommand.Transaction = tx;
                adapter.UpdateCommand = cmdBuilder.GetUpdateCommand();
                adapter.UpdateCommand.Transaction = tx;

                changes = tempPIDetailsDataTable.GetChanges();
                if (changes != null)
                {
                    ret = (adapter.Update(changes) > 0);
                    tempPIDetailsDataTable.AcceptChanges();
                }

                selectCommand.Transaction = tx;
                selectCommand.CommandText = "SELECT * FROM PurchaseInvoiceDetails";
                cmdBuilder = ConnectionHelper.CreateCommandBuilder();
                cmdBuilder.DataAdapter = adapter;
                cmdBuilder.SetAllValues = true;
                cmdBuilder.DataAdapter.AcceptChangesDuringUpdate = true;

                adapter.InsertCommand = cmdBuilder.GetInsertCommand();
                adapter.InsertCommand.Transaction = tx;
                adapter.DeleteCommand = cmdBuilder.GetDeleteCommand();
                adapter.DeleteCommand.Transaction = tx;
                adapter.UpdateCommand = cmdBuilder.GetUpdateCommand();
                adapter.UpdateCommand.Transaction = tx;

                changes = tempDirectPIDetailsDataTable.GetChanges();
                if (changes != null)
                {
                    // ret ends as the result of the last table that had changes; when none of the
                    // tables had changes it stays false.
                    ret = (adapter.Update(changes) > 0);
                    tempDirectPIDetailsDataTable.AcceptChanges();
                }

                // Everything in this overload, including the direct stock updates, is committed or
                // rolled back as one unit.
                tx.Commit();
            }
            catch
            {
                tx.Rollback();
                ret = false;
                throw;
            }

            return ret;
        }

        /// <summary>
        /// Returns the invoice-return lines of one credit note, matched exactly on its
        /// TransactionID.
        /// </summary>
        public override DataTable GetTableApplyForPurchaseInvoiceDetails(string transactionID)
        {
            string strSql = string.Format("SELECT * FROM ApplyForPurchaseInvoiceDetails WHERE TransactionID = '{0}'", EscapeSqlValue(transactionID));
            return QueryHelper.ExecuteQuery(strSql, "ApplyForPurchaseInvoiceDetails");
        }

        /// <summary>
        /// Returns the direct lines of one credit note, matched exactly on its TransactionID.
        /// </summary>
        public override DataTable GetDetails(string transactionID)
        {
            string strSql = string.Format("SELECT * FROM PurchaseCreditNoteDetails WHERE TransactionID = '{0}'", EscapeSqlValue(transactionID));
            return QueryHelper.ExecuteQuery(strSql, "PurchaseCreditNoteDetails");
        }

        /// <summary>
        /// Returns every credit note raised against one purchase invoice; an invoice with no notes
        /// gives an empty table.
        /// </summary>
        public override DataTable GetCreditNoteByPurchaseInvoice(string transactionID)
        {
            string strSql = string.Format("SELECT * FROM PurchaseCreditNotes WHERE PurchaseInvoiceTransactionID = '{0}'", EscapeSqlValue(transactionID));
            return QueryHelper.ExecuteQuery(strSql, "PurchaseCreditNotes");
        }

        /// <summary>
        /// Reverses a saved credit note and removes its header. pcnID is the note's TransactionID
        /// and piID the linked invoice's; creditTotal is taken off that invoice's credit amount.
        /// The steps run in this order: inventory rows, item stock, invoice-line and order-line
        /// Returned counts, invoice credit amount and status, header delete. Only the header row is
        /// deleted here.
        /// </summary>
        public override bool UpdateAfterDelete(object dataManager, DataTable masterDataTable, string pcnID, string piID, double creditTotal, string userID, DataRow masterRow)
        {
            bool ret = false;
            DbConnection conn = ConnectionHelper.CreateConnection();
            DbDataAdapter adapter = ConnectionHelper.CreateDataAdapter();
            DbTransaction tx = conn.BeginTransaction();

            try
            {
                DbCommand selectCommand = conn.CreateCommand();
                selectCommand.Transaction = tx;

                string strSql = string.Empty;
                int pcnDetailsQty = 0;
                int qtyonhand = 0;
                int qtyavail = 0;
                int returnedQty = 0;

                // pcnID is the credit note's TransactionID. Both detail sets are read inside the
                // transaction, so the reversal sees the rows as they are right now.
                strSql = string.Format("SELECT * FROM ApplyForPurchaseInvoiceDetails WHERE TransactionID = '{0}'", EscapeSqlValue(pcnID));
                // The tx overload of ExecuteQuery is used so these reads run inside the same
                // transaction as the writes that follow.
                DataTable applyForPIDetailsTable = QueryHelper.ExecuteQuery(strSql, "ApplyForPurchaseInvoiceDetails", tx);
                strSql = string.Format("SELECT * FROM PurchaseCreditNoteDetails WHERE TransactionID = '{0}'", EscapeSqlValue(pcnID));
                DataTable pcnDetailsTable = QueryHelper.ExecuteQuery(strSql, "PurchaseCreditNoteDetails", tx);

                // The inventory rows are reversed before the item stock counts are restored.
                if (applyForPIDetailsTable != null)
                {
                    // Both calls use delete mode (IsDeleted true), and masterRow supplies the note
                    // and invoice TransactionIDs that the stock-out rows are matched against.
                    DoStockOut(conn, tx, applyForPIDetailsTable, userID, false, true, false, masterRow);
                }

                if (pcnDetailsTable != null)
                {
                    DoStockOut(conn, tx, pcnDetailsTable, userID, false, true, true, masterRow);
                }

                DbCommand distCommand1 = conn.CreateCommand();
                DbCommand distCommand2 = conn.CreateCommand();
                DbCommand distCommand3 = conn.CreateCommand();
                DbCommand distCommand4 = conn.CreateCommand();

                distCommand1.Transaction = tx;
                distCommand2.Transaction = tx;
                distCommand3.Transaction = tx;
                distCommand4.Transaction = tx;

                // Each direct line's Quantity is read back from the database and added to
                // QtyOnHand and QtyAvailable. This undoes the stock reduction made when the line
                // was saved.
                foreach (DataRow row in pcnDetailsTable.Rows)
                {
                    distCommand1.CommandText = "SELECT Quantity FROM PurchaseCreditNoteDetails WHERE ItemID = @itemid AND TransactionID = @transactionid";
                    distCommand1.Parameters.Clear();
                    distCommand1.Parameters.Add(QueryHelper.CreateInputStringParam("@itemid", "ItemID", 30, DataRowVersion.Current));
                    distCommand1.Parameters.Add(QueryHelper.CreateInputStringParam("@transactionid", "TransactionID", 50, DataRowVersion.Current));
                    distCommand1.Parameters["@itemid"].Value = row["ItemID"].ToString();
                    distCommand1.Parameters["@transactionid"].Value = pcnID;
                    // The quantity is read from the database, not from the row, and a missing
                    // value parses as 0, which leaves stock unchanged.
                    int.TryParse(distCommand1.ExecuteScalar().ToString(), out pcnDetailsQty);

                    distCommand2.CommandText = "SELECT QtyOnHand FROM Items WHERE ItemID = @itemid";
                    distCommand2.Parameters.Clear();
                    distCommand2.Parameters.Add(QueryHelper.CreateInputStringParam("@itemid", "ItemID", 30, DataRowVersion.Current));
                    distCommand2.Parameters["@itemid"].Value = row["ItemID"].ToString();
                    int.TryParse(distCommand2.ExecuteScalar().ToString(), out qtyonhand);

                    distCommand3.CommandText = "SELECT QtyAvailable FROM Items WHERE ItemID = @itemid";
                    distCommand3.Parameters.Clear();
                    distCommand3.Parameters.Add(QueryHelper.CreateInputStringParam("@itemid", "ItemID", 30, DataRowVersion.Current));
                    distCommand3.Parameters["@itemid"].Value = row["ItemID"].ToString();
                    int.TryParse(distCommand3.ExecuteScalar().ToString(), out qtyavail);

                    // The UPDATE adds to the stored columns instead of writing a computed value.
                    // For example, QtyOnHand 8 and a line Quantity 3 give 11.
                    distCommand4.CommandText = "UPDATE Items SET QtyOnHand = QtyOnHand + @qtyonhand, QtyAvailable = QtyAvailable + @qtyavailable WHERE ItemID = @itemid";
                    distCommand4.Parameters.Clear();
                    distCommand4.Parameters.Add(QueryHelper.CreateInputInt32Param("@qtyonhand", "QtyOnHand", DataRowVersion.Current));
                    distCommand4.Parameters.Add(QueryHelper.CreateInputInt32Param("@qtyavailable", "QtyAvailable", DataRowVersion.Current));
                    distCommand4.Parameters.Add(QueryHelper.CreateInputStringParam("@itemid", "ItemID", 30, DataRowVersion.Original));
                    distCommand4.Parameters["@qtyonhand"].Value = pcnDetailsQty;
                    distCommand4.Parameters["@qtyavailable"].Value = pcnDetailsQty;
                    distCommand4.Parameters["@itemid"].Value = row["ItemID"].ToString();
                    distCommand4.ExecuteNonQuery();
                }

                DbCommand distCommand5 = conn.CreateCommand();
                distCommand5.Transaction = tx;
                distCommand2.Transaction = tx;
                distCommand3.Transaction = tx;
                distCommand4.Transaction = tx;

                // Each invoice-return line adds its Returned back to stock. IsInvoice chooses the
                // row looked up. With any other IsInvoice value, returnedQty keeps the previous
                // row's value.
                foreach (DataRow row in applyForPIDetailsTable.Rows)
                {
                    // IsInvoice selects which of the note's return rows the amount is read from.
                    // Convert.ToInt32 throws on DBNull, which aborts and rolls back the delete.
                    if (Convert.ToInt32(row["IsInvoice"]) == 1)
                    {
                        distCommand5.CommandText = "SELECT Returned FROM ApplyForPurchaseInvoiceDetails WHERE ItemID = @itemid AND TransactionID = @transactionid AND IsInvoice = 1";
                        distCommand5.Parameters.Clear();
                        distCommand5.Parameters.Add(QueryHelper.CreateInputStringParam("@itemid", "ItemID", 30, DataRowVersion.Current));
                        distCommand5.Parameters.Add(QueryHelper.CreateInputStringParam("@transactionid", "TransactionID", 50, DataRowVersion.Current));
                        distCommand5.Parameters["@itemid"].Value = row["ItemID"].ToString();
                        distCommand5.Parameters["@transactionid"].Value = pcnID;
                        int.TryParse(distCommand5.ExecuteScalar().ToString(), out returnedQty);
                    }
                    else if (Convert.ToInt32(row["IsInvoice"]) == 0)
                    {
                        distCommand5.CommandText = "SELECT Returned FROM ApplyForPurchaseInvoiceDetails WHERE ItemID = @itemid AND TransactionID = @transactionid AND IsInvoice = 0";
                        distCommand5.Parameters.Clear();
                        distCommand5.Parameters.Add(QueryHelper.CreateInputStringParam("@itemid", "ItemID", 30, DataRowVersion.Current));
                        distCommand5.Parameters.Add(QueryHelper.CreateInputStringParam("@transactionid", "TransactionID", 50, DataRowVersion.Current));
                        distCommand5.Parameters["@itemid"].Value = row["ItemID"].ToString();
                        distCommand5.Parameters["@transactionid"].Value = pcnID;
                        int.TryParse(distCommand5.ExecuteScalar().ToString(), out returnedQty);
                    }

                    // Undo qty in Item
                    distCommand2.CommandText = "SELECT QtyOnHand FROM Items WHERE ItemID = @itemid";
                    distCommand2.Parameters.Clear();
                    distCommand2.Parameters.Add(QueryHelper.CreateInputStringParam("@itemid", "ItemID", 30, DataRowVersion.Current));
                    distCommand2.Parameters["@itemid"].Value = row["ItemID"].ToString();
                    int.TryParse(distCommand2.ExecuteScalar().ToString(), out qtyonhand);

                    distCommand3.CommandText = "SELECT QtyAvailable FROM Items WHERE ItemID = @itemid";
                    distCommand3.Parameters.Clear();
                    distCommand3.Parameters.Add(QueryHelper.CreateInputStringParam("@itemid", "ItemID", 30, DataRowVersion.Current));
                    distCommand3.Parameters["@itemid"].Value = row["ItemID"].ToString();
                    int.TryParse(distCommand3.ExecuteScalar().ToString(), out qtyavail);

                    distCommand4.CommandText = "UPDATE Items SET QtyOnHand = QtyOnHand + @qtyonhand, QtyAvailable = QtyAvailable + @qtyavailable WHERE ItemID = @itemid";
                    distCommand4.Parameters.Clear();
                    distCommand4.Parameters.Add(QueryHelper.CreateInputInt32Param("@qtyonhand", "QtyOnHand", DataRowVersion.Current));
                    distCommand4.Parameters.Add(QueryHelper.CreateInputInt32Param("@qtyavailable", "QtyAvailable", DataRowVersion.Current));
                    distCommand4.Parameters.Add(QueryHelper.CreateInputStringParam("@itemid", "ItemID", 30, DataRowVersion.Original));
                    // The returned amount is added to both stock columns, so QtyOnHand 10 and
                    // returnedQty 2 give 12 in each.
                    distCommand4.Parameters["@qtyonhand"].Value = returnedQty;
                    distCommand4.Parameters["@qtyavailable"].Value = returnedQty;
                    distCommand4.Parameters["@itemid"].Value = row["ItemID"].ToString();
                    distCommand4.ExecuteNonQuery();
                }
                int purinv = 0;
                int purreturned = 0;

                // With an empty piID no invoice lines or order lines match, so the two loops below
                // do nothing.
                strSql = "SELECT * FROM PurchaseInvoiceDetails WHERE TransactionID = '" + EscapeSqlValue(piID) + "'";
                DataTable pinvdetailstable = QueryHelper.ExecuteQuery(strSql, "PurchaseInvoiceDetails", tx);
                strSql = "SELECT * FROM ApplyForPurchaseOrderDetails WHERE TransactionID = '" + EscapeSqlValue(piID) + "'";
                DataTable applyforPOdetailstable = QueryHelper.ExecuteQuery(strSql, "ApplyForPurchaseOrderDetails", tx);

                // Undo PINV
                DbCommand distCommand = conn.CreateCommand();
                DbCommand distCommand6 = conn.CreateCommand();

                distCommand.Transaction = tx;
                distCommand5.Transaction = tx;
                distCommand6.Transaction = tx;

                // On each invoice line, the amount this note returned (IsInvoice 0) is taken off
                // Returned. For example, Returned 5 minus 2 from this note leaves 3.
                foreach (DataRow row in pinvdetailstable.Rows)
                {
                    distCommand.CommandText = "SELECT Returned FROM PurchaseInvoiceDetails WHERE ItemID = @itemid AND TransactionID = @transactionid";
                    distCommand.Parameters.Clear();
                    distCommand.Parameters.Add(QueryHelper.CreateInputStringParam("@itemid", "ItemID", 30, DataRowVersion.Current));
                    distCommand.Parameters.Add(QueryHelper.CreateInputStringParam("@transactionid", "TransactionID", 50, DataRowVersion.Current));
                    distCommand.Parameters["@itemid"].Value = row["ItemID"].ToString();
                    distCommand.Parameters["@transactionid"].Value = piID;
                    // purinv is the invoice line's current Returned count, read inside the
                    // transaction.
                    int.TryParse(distCommand.ExecuteScalar().ToString(), out purinv);

                    distCommand5.CommandText = "SELECT Returned FROM ApplyForPurchaseInvoiceDetails WHERE ItemID = @itemid AND TransactionID = @transactionid AND IsInvoice = 0";
                    distCommand5.Parameters.Clear();
                    distCommand5.Parameters.Add(QueryHelper.CreateInputStringParam("@itemid", "ItemID", 30, DataRowVersion.Current));
                    distCommand5.Parameters.Add(QueryHelper.CreateInputStringParam("@transactionid", "TransactionID", 50, DataRowVersion.Current));
                    distCommand5.Parameters["@itemid"].Value = row["ItemID"].ToString();
                    distCommand5.Parameters["@transactionid"].Value = pcnID;
                    // Convert.ToString turns a null result into an empty string, so when this note
                    // has no IsInvoice 0 return for the item, purreturned parses as 0 and Returned
                    // stays as it is.
                    int.TryParse(Convert.ToString(distCommand5.ExecuteScalar()), out purreturned);

                    distCommand6.CommandText = "UPDATE PurchaseInvoiceDetails SET Returned = @returned WHERE ItemID = @itemid AND TransactionID = @transactionid";
                    distCommand6.Parameters.Clear();
                    distCommand6.Parameters.Add(QueryHelper.CreateInputInt32Param("@returned", "Returned", DataRowVersion.Current));
                    distCommand6.Parameters.Add(QueryHelper.CreateInputStringParam("@itemid", "ItemID", 30, DataRowVersion.Original));
                    distCommand6.Parameters.Add(QueryHelper.CreateInputStringParam("@transactionid", "TransactionID", 50, DataRowVersion.Original));
                    // An absolute value is written: the stored count minus this note's share.
                    distCommand6.Parameters["@returned"].Value = (purinv - purreturned);
                    distCommand6.Parameters["@itemid"].Value = row["ItemID"].ToString();
                    distCommand6.Parameters["@transactionid"].Value = piID;
                    distCommand6.ExecuteNonQuery();
                }

                DbCommand distCommand7 = conn.CreateCommand();
                DbCommand distCommand8 = conn.CreateCommand();
                distCommand7.Transaction = tx;
                distCommand5.Transaction = tx;
                distCommand8.Transaction = tx;

                // Lines with Received 0 or less are skipped; a DBNull Received throws and rolls
                // back.
                foreach (DataRow row in applyforPOdetailstable.Rows)
                {
                    // Purchase-order lines are adjusted only if something was received. The amount
                    // taken off is the IsInvoice 1 return recorded on this note.
                    if (Convert.ToInt32(row["Received"]) > 0)
                    {
                        distCommand7.CommandText = "SELECT Returned FROM ApplyForPurchaseOrderDetails WHERE ItemID = @itemid AND TransactionID = @transactionid";
                        distCommand7.Parameters.Clear();
                        distCommand7.Parameters.Add(QueryHelper.CreateInputStringParam("@itemid", "ItemID", 30, DataRowVersion.Current));
                        distCommand7.Parameters.Add(QueryHelper.CreateInputStringParam("@transactionid", "TransactionID", 50, DataRowVersion.Current));
                        distCommand7.Parameters["@itemid"].Value = row["ItemID"].ToString();
                        distCommand7.Parameters["@transactionid"].Value = piID;
                        int.TryParse(distCommand7.ExecuteScalar().ToString(), out purinv);

                        distCommand5.CommandText = "SELECT Returned FROM ApplyForPurchaseInvoiceDetails WHERE ItemID = @itemid AND TransactionID = @transactionid AND IsInvoice = 1";
                        distCommand5.Parameters.Clear();
                        distCommand5.Parameters.Add(QueryHelper.CreateInputStringParam("@itemid", "ItemID", 30, DataRowVersion.Current));
                        distCommand5.Parameters.Add(QueryHelper.CreateInputStringParam("@transactionid", "TransactionID", 50, DataRowVersion.Current));
                        distCommand5.Parameters["@itemid"].Value = row["ItemID"].ToString();
                        distCommand5.Parameters["@transactionid"].Value = pcnID;
                        // As with the invoice lines, a missing IsInvoice 1 return gives 0, so that
                        // order line's Returned is written back unchanged.
                        int.TryParse(Convert.ToString(distCommand5.ExecuteScalar()), out purreturned);

                        distCommand8.CommandText = "UPDATE ApplyForPurchaseOrderDetails SET Returned = @returned WHERE ItemID = @itemid AND TransactionID = @transactionid";
                        distCommand8.Parameters.Clear();
                        distCommand8.Parameters.Add(QueryHelper.CreateInputInt32Param("@returned", "Returned", DataRowVersion.Current));
                        distCommand8.Parameters.Add(QueryHelper.CreateInputStringParam("@itemid", "ItemID", 30, DataRowVersion.Original));
                        distCommand8.Parameters.Add(QueryHelper.CreateInputStringParam("@transactionid", "TransactionID", 50, DataRowVersion.Original));
                        // For example, an order line with Returned 4 and this note's IsInvoice 1
                        // return of 1 is set to 3.
                        distCommand8.Parameters["@returned"].Value = (purinv - purreturned);
                        distCommand8.Parameters["@itemid"].Value = row["ItemID"].ToString();
                        distCommand8.Parameters["@transactionid"].Value = piID;
                        distCommand8.ExecuteNonQuery();
                    }
                }

                // With an empty piID, the note is not tied to any invoice, and no invoice totals
                // or status are changed.
                if (!piID.Equals(""))
                {
                    // Undo CNT
                    double oldcreditnoteAmount = 0;
                    double newcreditnoteAmount = 0;

                    DbCommand pvCommand = conn.CreateCommand();
                    DbCommand distCommand9 = conn.CreateCommand();
                    pvCommand.Transaction = tx;
                    distCommand9.Transaction = tx;

                    pvCommand.CommandText = "SELECT CreditNoteAmount FROM PurchaseInvoices WHERE TransactionID = @transactionid";
                    pvCommand.Parameters.Clear();
                    pvCommand.Parameters.Add(QueryHelper.CreateInputStringParam("@transactionid", "TransactionID", 50, DataRowVersion.Current));
                    pvCommand.Parameters["@transactionid"].Value = piID;
                    // A missing invoice makes ExecuteScalar return null and ToString throw, which
                    // rolls back the delete.
                    double.TryParse(pvCommand.ExecuteScalar().ToString(), out oldcreditnoteAmount);

                    // This note's total is taken off the invoice's running credit amount. For
                    // example, 300 - 120 = 180.
                    newcreditnoteAmount = oldcreditnoteAmount - creditTotal;

                    distCommand9.CommandText = "UPDATE PurchaseInvoices SET CreditNoteAmount = @creditnoteamount WHERE TransactionID = @transactionid";
                    distCommand9.Parameters.Clear();
                    distCommand9.Parameters.Add(QueryHelper.CreateInputDoubleParam("@creditnoteamount", "CreditNoteAmount", DataRowVersion.Current));
                    distCommand9.Parameters.Add(QueryHelper.CreateInputStringParam("@transactionid", "TransactionID", 50, DataRowVersion.Original));
                    distCommand9.Parameters["@creditnoteamount"].Value = newcreditnoteAmount;
                    distCommand9.Parameters["@transactionid"].Value = piID;
                    distCommand9.ExecuteNonQuery();
                }

                // Update the Invoice Status in Purchase Invoice
                if (!piID.Equals(""))
                {
                    // The status is set from the invoice's own totals after the credit amount has
                    // been lowered, inside the same transaction.
                    double total = 0;
                    double paid = 0;
                    double creditnote = 0;
                    int status = 0;

                    DbCommand distCommand10 = conn.CreateCommand();
                    distCommand10.Transaction = tx;

                    distCommand10.CommandText = "SELECT Total FROM PurchaseInvoices WHERE TransactionID = @transactionid";
                    distCommand10.Parameters.Clear();
                    distCommand10.Parameters.Add(QueryHelper.CreateInputStringParam("@transactionid", "TransactionID", 50, DataRowVersion.Current));
                    distCommand10.Parameters["@transactionid"].Value = piID;
                    // One command serves all three reads; its parameters are cleared and rebound
                    // before each one.
                    double.TryParse(distCommand10.ExecuteScalar().ToString(), out total);

                    distCommand10.CommandText = "SELECT Paid FROM PurchaseInvoices WHERE TransactionID = @transactionid";
                    distCommand10.Parameters.Clear();
                    distCommand10.Parameters.Add(QueryHelper.CreateInputStringParam("@transactionid", "TransactionID", 50, DataRowVersion.Current));
                    distCommand10.Parameters["@transactionid"].Value = piID;
                    double.TryParse(distCommand10.ExecuteScalar().ToString(), out paid);

                    distCommand10.CommandText = "SELECT CreditNoteAmount FROM PurchaseInvoices WHERE TransactionID = @transactionid";
                    distCommand10.Parameters.Clear();
                    distCommand10.Parameters.Add(QueryHelper.CreateInputStringParam("@transactionid", "TransactionID", 50, DataRowVersion.Current));
                    distCommand10.Parameters["@transactionid"].Value = piID;
                    double.TryParse(distCommand10.ExecuteScalar().ToString(), out creditnote);

                    // The status is recalculated from Paid alone: 0 when nothing is paid, 1 when
                    // partly paid, and 2 when Paid is at least Total. CreditNoteAmount is read but
                    // not used in this decision.
                    if (paid > 0)
                    {
                        status = 1;

                        // For example, with Total 500: Paid 0 gives 0, Paid 200 gives 1, and Paid
                        // 500 or 600 gives 2.
                        if (paid >= total)
                        {
                            status = 2;
                        }
                    }

                    distCommand10.CommandText = "UPDATE PurchaseInvoices SET InvoiceStatus = @invoicestatus WHERE TransactionID = @transactionid";
                    distCommand10.Parameters.Clear();
                    distCommand10.Parameters.Add(QueryHelper.CreateInputInt32Param("@invoicestatus", "InvoiceStatus", DataRowVersion.Current));
                    distCommand10.Parameters.Add(QueryHelper.CreateInputStringParam("@transactionid", "TransactionID", 50, DataRowVersion.Original));
                    distCommand10.Parameters["@invoicestatus"].Value = status;
                    distCommand10.Parameters["@transactionid"].Value = piID;
                    distCommand10.ExecuteNonQuery();
                }

                // The header row is deleted last, after every dependent amount has been reversed
                // within the same transaction.
                distCommand.CommandText = "DELETE FROM PurchaseCreditNotes WHERE TransactionID = @transactionid";
                distCommand.Parameters.Clear();
                distCommand.Parameters.Add(QueryHelper.CreateInputStringParam("@transactionid", "TransactionID", 50, DataRowVersion.Original));
                distCommand.Parameters["@transactionid"].Value = pcnID;
                // If no header has pcnID, no row is deleted and no error is raised.
                distCommand.ExecuteNonQuery();
                tx.Commit();

                // The caller's header table is accepted only after a successful commit, so after a
                // rollback it still shows its pending changes.
                masterDataTable.AcceptChanges();
                ret = true;

                distCommand1.Dispose();
                distCommand2.Dispose();
                distCommand3.Dispose();
                distCommand4.Dispose();
                distCommand5.Dispose();
                distCommand.Dispose();
                distCommand5.Dispose();
                distCommand6.Dispose();
                distCommand7.Dispose();
                distCommand8.Dispose();
            }
            catch
            {
                tx.Rollback();
                ret = false;
                throw;
            }

            return ret;
        }

        public override int FindBarcodes(string barcode, ref DataTable contentCodes)
        {
            // An exact match on BarcodeID is tried first, and the box lookup runs only if that
            // does not give exactly one row.
            string strSql = string.Format("SELECT * FROM StockInBarcodes WHERE BarcodeID = '{0}'", EscapeSqlValue(barcode));
            DataTable ret = QueryHelper.ExecuteQuery(strSql, "StockInBarcodes");
            // A single exact barcode match returns 1. Otherwise, any number of rows sharing that
            // BoxID returns 2, and no match returns 0. Two or more rows with the same BarcodeID do
            // not count as a barcode match.
            if (ret != null && ret.Rows.Count == 1)
            {
                contentCodes = ret;
                return 1;
            }

            // An empty barcode can never match a box here, because BoxID cannot equal '' and
            // differ from '' at once.
            strSql = string.Format("SELECT * FROM StockInBarcodes WHERE ((BoxID IS NOT NULL) AND (BoxID <> '')) AND BoxID = '{0}'", EscapeSqlValue(barcode));
            ret = QueryHelper.ExecuteQuery(strSql, "StockInBarcodes");
            if (ret != null && ret.Rows.Count > 0)
            {
                contentCodes = ret;
                return 2;
            }

            // contentCodes is assigned only for results 1 and 2. On 0, the caller's table
            // reference is left as it was.
            return 0;
        }

        /// <summary>
        /// Returns the IMEIList rows recorded for one transaction.
        /// </summary>
        public override DataTable GetAssociatedBarcodes(string transactionID)
        {
            // LIKE with no wildcard behaves like an exact match unless the ID itself contains
            // wildcard characters.
            string strSql = string.Format("SELECT * FROM IMEIList WHERE TransactionID LIKE '{0}'", EscapeSqlValue(transactionID));
            return QueryHelper.ExecuteQuery(strSql, "IMEIList");
        }

        public override bool UpdateAssociatedBarcodes(DataTable barcodesDataTable)
        {
            // No connection or transaction from this class is passed in, so this save is not part
            // of the transactions used by the Update methods.
            return QueryHelper.UpdateTable(barcodesDataTable, "IMEIList");
        }

        /// <summary>
        /// Doubles single quotes so a value can be placed inside a quoted SQL literal
        /// </summary>
        /// <param name="value">Value to escape</param>
        /// <returns></returns>
        private static string EscapeSqlValue(string value)
        {
            // Null is passed through as null. string.Format turns it into an empty string inside
            // the literal.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Updates the Quantity field in the Inventory table from the InventoryCost table
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="tx"></param>
        /// <param name="inventoryCostTable">InventoryCost Table</param>
        private void UpdateInventoryTableFromInventoryCost(DbConnection conn, DbTransaction tx, DataTable inventoryCostTable)
        {
            // Every Inventory row is recalculated. A batch with no matching cost rows ends up with
            // a Qty of 0.
            DataTable inventoryTable = QueryHelper.ExecuteQuery("SELECT * FROM Inventory", "Inventory", tx);
            // The Inventory table is read inside tx, and every batch is rewritten from the cost
            // rows held in memory.
            foreach (DataRow inventoryRow in inventoryTable.Rows)
            {
                // BatchNo is placed inside the DataView filter literal without escaping, so the
                // filter expression depends on what the batch number contains.
                DataView inventoryCostView = new DataView(inventoryCostTable, "BatchNo = '" + inventoryRow["BatchNo"].ToString() + "'", null, DataViewRowState.CurrentRows);
                // The view uses CurrentRows, so cost rows deleted in memory by DoStockOut are left
                // out and rows added in memory are counted, matching what was just saved.
                int totalQty = 0;
                foreach (DataRowView dataRowView in inventoryCostView)
                {
                    // Convert.ToInt32 throws on a DBNull QtyIn or QtyOut, which aborts the
                    // caller's transaction.
                    totalQty = totalQty + Convert.ToInt32(dataRowView["QtyIn"]) - Convert.ToInt32(dataRowView["QtyOut"]);
                }

                inventoryRow["Qty"] = totalQty;
            }
            // The rebuilt quantities are written back within tx, together with the stock-out
            // changes that produced them.
            QueryHelper.UpdateTable(conn, tx, inventoryTable, "Inventory");
        }

        private int CalculateAlreadyReturnedQuantity(DataTable inventoryTransactionsTable, DataRow currentInventoryTransactionsRow)
        {
            int retc = 0;
            // Adds up Qty over all transaction rows whose RelatedRecordID points at the given
            // row's RecordID. If no rows refer to it, the result is 0.
            string filter = string.Format("RelatedRecordID = '{0}'", Convert.ToInt32(currentInventoryTransactionsRow["RecordID"]));
            DataView dataView = new DataView(inventoryTransactionsTable, filter, null, DataViewRowState.CurrentRows);
            if (dataView != null)
            {
                // Stock-out rows store negative quantities, so the sum is zero or below. For
                // example, two rows pointing at the same RecordID with Qty -2 and -3 give -5.
                foreach (DataRowView dataRowView in dataView)
                {
                    retc = retc + Convert.ToInt32(dataRowView["Qty"]);
                }
            }
            return retc;
        }

        /// <summary>
        /// Builds one InventoryCost row in memory and adds it to the table. Nothing reaches the
        /// database until DoStockOut sends the table's changes through its cost adapter.
        /// </summary>
        private void AddNewInventoryCostRow(ref DataTable inventoryCostTable, DataRow purchaseRow, string userID, DateTime createdDate,
            int qtyIn, int qtyOut, int relatedRecordID, double cost, string batchNo, string purchaseCreditNoteTransactionID)
        {
            // Cost is rounded to 2 decimal places before it is stored. For example, 12.345 becomes
            // 12.34 under .NET's default banker's rounding.
            DataRow newRow = inventoryCostTable.NewRow();
            // DoStockOut passes "[Default]" followed by the ItemID for direct lines, and reversals
            // later search for cost rows under that batch name.
            newRow["BatchNo"] = batchNo;
            newRow["ItemID"] = purchaseRow["ItemID"];
            newRow["QtyIn"] = qtyIn;
            newRow["QtyOut"] = qtyOut;
            newRow["Cost"] = Math.Round(cost, 2);
            // Cost rows created for credit notes never carry an adjustment number or an expiry
            // date.
            newRow["AdjustmentNo"] = DBNull.Value;
            newRow["ExpiryDate"] = DBNull.Value;
            newRow["CreatedDate"] = createdDate;
            newRow["CreatedBy"] = userID;
            // -1 is used to mean "no related record" and is stored as DBNull. A value of 0 is
            // stored as given.
            if (relatedRecordID == -1)
            {
                newRow["RelatedRecordID"] = DBNull.Value;
            }
            else
            {
                // DoStockOut passes 0 for costing method 0 and -1 for methods 1 to 3. This is why
                // only the method 0 reversal filters on RelatedRecordID = 0.
                newRow["RelatedRecordID"] = relatedRecordID;
            }

            // A null credit-note transaction ID is stored as DBNull, which marks cost rows that do
            // not belong to any credit note.
            if (purchaseCreditNoteTransactionID == null)
            {
                newRow["PurchaseCreditNoteTransactionID"] = DBNull.Value;
            }
            else
            {
                // Callers pass the line's TransactionID, which is the credit note's, and reversals
                // match it against masterRow's TransactionID.
                newRow["PurchaseCreditNoteTransactionID"] = purchaseCreditNoteTransactionID;
            }
            inventoryCostTable.Rows.Add(newRow);
        }

        /// <summary>
        /// Builds one stock-out row in memory. ReferenceTransactionID comes from the line's
        /// TransactionID, which is what reversals compare with masterRow's TransactionID. Every
        /// call shown passes 0 for referenceInventoryCostRecordID.
        /// </summary>
        private void AddNewInventoryTransactionRow(ref DataTable inventoryTransactionTable, DataRow purchaseRow, string userID, DateTime createdDate,
            int qty, double cost, string batchNo, int referenceInventoryCostRecordID, int relatedRecordID,
            bool isPurchaseCreditNoteDetailsTable, int recordOrder)
        {
            DataRow newRow = inventoryTransactionTable.NewRow();
            newRow["ReferenceTransactionID"] = purchaseRow["TransactionID"];
            newRow["Qty"] = qty;
            newRow["BatchNo"] = batchNo;
            newRow["Cost"] = Math.Round(cost, 2);
            newRow["CreatedDate"] = createdDate;
            newRow["CreatedBy"] = userID;
            // TransactionType 1 marks stock-out rows, and the lookups above only reverse rows of
            // this type. Receipts are looked up as type 0.
            newRow["TransactionType"] = 1;
            // The ItemID comes from the line, not from the item row, so it keeps the exact text
            // the line holds.
            newRow["ItemID"] = purchaseRow["ItemID"];
            newRow["ReferenceInventoryCostRecordID"] = referenceInventoryCostRecordID;
            if (relatedRecordID == -1)
            {
                newRow["RelatedRecordID"] = DBNull.Value;
            }
            else
            {
                newRow["RelatedRecordID"] = relatedRecordID;
            }

            if (isPurchaseCreditNoteDetailsTable)
            {
                newRow["TabOrder"] = 1;
            }
            else
            {
                newRow["TabOrder"] = 0;
            }
            // RecordOrder, together with ReferenceTransactionID, BatchNo, TransactionType and
            // TabOrder, forms the key that reversals and renumbering use to find this row.
            newRow["RecordOrder"] = recordOrder;
            inventoryTransactionTable.Rows.Add(newRow);
        }

        /// <summary>
        /// Performs stock out for a purchase credit note
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="tx"></param>
        /// <param name="dataTable">Should be ApplyForPurchaseInvoiceDetails or PurchaseCreditNoteDetails</param>
        /// <param name="userID"></param>
        /// <param name="IsNewRecord"></param>
        /// <param name="IsDeleted"></param>
        /// <param name="IsPurchaseCreditNoteDetailsTable"></param>
        /// <returns></returns>
        public override bool DoStockOut(DbConnection conn, DbTransaction tx, DataTable dataTable, string userID, bool IsNewRecord, bool IsDeleted, bool IsPurchaseCreditNoteDetailsTable, DataRow masterRow)
        {
            bool ret = false;

            // InventoryTransactions, InventoryCost and Items are each loaded whole inside the
            // transaction. All matching below runs against these in-memory copies, and the changes
            // are written back only at the end of the method.
            DataTable inventoryTransactionsTable = QueryHelper.ExecuteQuery("SELECT * FROM InventoryTransactions", "InventoryTransactions", tx);
            DataTable inventoryCostTable = QueryHelper.ExecuteQuery("SELECT * FROM InventoryCost", "InventoryCost", tx);
            DataTable itemsTable = QueryHelper.ExecuteQuery("SELECT * FROM Items", "Items", tx);

            string insertQuery = "INSERT INTO InventoryTransactions(" +
                "BatchNo, ReferenceTransactionID, Qty, Cost, CreatedDate, CreatedBy, TransactionType, ItemID, " +
                "ReferenceInventoryCostRecordID, RelatedRecordID, TabOrder, RecordOrder) " +
                "VALUES (@batchNo, @referenceTransactionID, @qty, @cost, @createdDate, @createdBy, @transactionType, " +
                "@itemID, @referenceInventoryCostRecordID, @relatedRecordID, @tabOrder, @recordOrder)";

            // Hand-built commands are used so that they can be enlisted in tx. Their parameters
            // follow the order of the VALUES placeholders, as OleDb binds by position.
            OleDbCommand insertCommand = new OleDbCommand(insertQuery, (OleDbConnection)conn);
            insertCommand.Parameters.Add("@batchNo", OleDbType.VarChar, 50, "BatchNo").SourceVersion = DataRowVersion.Current;
            insertCommand.Parameters.Add("@referenceTransactionID", OleDbType.VarChar, 50, "ReferenceTransactionID").SourceVersion = DataRowVersion.Current;
            insertCommand.Parameters.Add("@qty", OleDbType.Integer, 4, "Qty").SourceVersion = DataRowVersion.Current;
            insertCommand.Parameters.Add("@cost", OleDbType.Double, 8, "Cost").SourceVersion = DataRowVersion.Current;
            insertCommand.Parameters.Add("@createdDate", OleDbType.Date, 4, "CreatedDate").SourceVersion = DataRowVersion.Current;
            insertCommand.Parameters.Add("@createdBy", OleDbType.VarChar, 50, "CreatedBy").SourceVersion = DataRowVersion.Current;
            insertCommand.Parameters.Add("@transactionType", OleDbType.Integer, 4, "TransactionType").SourceVersion = DataRowVersion.Current;
            insertCommand.Parameters.Add("@itemID", OleDbType.VarChar, 30, "ItemID").SourceVersion = DataRowVersion.Current;
            insertCommand.Parameters.Add("@referenceInventoryCostRecordID", OleDbType.Integer, 4, "ReferenceInventoryCostRecordID").SourceVersion = DataRowVersion.Current;
            insertCommand.Parameters.Add("@relatedRecordID", OleDbType.Integer, 4, "RelatedRecordID").SourceVersion = DataRowVersion.Current;
            insertCommand.Parameters.Add("@tabOrder", OleDbType.Integer, 4, "TabOrder").SourceVersion = DataRowVersion.Current;
            insertCommand.Parameters.Add("@recordOrder", OleDbType.Integer, 4, "RecordOrder").SourceVersion = DataRowVersion.Current;

            insertCommand.Transaction = (OleDbTransaction)tx;
            string deleteQuery = "DELETE FROM InventoryTransactions WHERE RecordID = @recordID";

            // Deleted rows expose only their Original values, so the key is bound to Original
            // RecordID.
            OleDbCommand deleteCommand = new OleDbCommand(deleteQuery, (OleDbConnection)conn);
            deleteCommand.Parameters.Add("@recordID", OleDbType.VarChar, 50, "RecordID").SourceVersion = DataRowVersion.Original;
            deleteCommand.Transaction = (OleDbTransaction)tx;

            string updateQuery = "UPDATE InventoryTransactions SET " +
                "Qty = @qty, Cost = @cost, CreatedDate = @createdDate, CreatedBy = @createdBy, " +
                "ItemID = @itemID, ReferenceInventoryCostRecordID = @referenceInventoryCostRecordID, RelatedRecordID = @relatedRecordID, " +
                    "TabOrder = @tabOrder, RecordOrder = @recordOrder " +
                    "WHERE RecordID = @recordID";

            // The SET list leaves out BatchNo, ReferenceTransactionID and TransactionType, so
            // renumbering or editing a row through this command never moves it to another batch,
            // note or type.
            OleDbCommand updateCommand = new OleDbCommand(updateQuery, (OleDbConnection)conn);
            updateCommand.Parameters.Add("@qty", OleDbType.Integer, 4, "Qty").SourceVersion = DataRowVersion.Current;
            updateCommand.Parameters.Add("@cost", OleDbType.Double, 8, "Cost").SourceVersion = DataRowVersion.Current;
            updateCommand.Parameters.Add("@createdDate", OleDbType.Date, 4, "CreatedDate").SourceVersion = DataRowVersion.Current;
            updateCommand.Parameters.Add("@createdBy", OleDbType.VarChar, 50, "CreatedBy").SourceVersion = DataRowVersion.Current;
            updateCommand.Parameters.Add("@itemID", OleDbType.VarChar, 30, "ItemID").SourceVersion = DataRowVersion.Current;
            updateCommand.Parameters.Add("@referenceInventoryCostRecordID", OleDbType.Integer, 4, "ReferenceInventoryCostRecordID").SourceVersion = DataRowVersion.Current;
            updateCommand.Parameters.Add("@relatedRecordID", OleDbType.Integer, 4, "RelatedRecordID").SourceVersion = DataRowVersion.Current;
            updateCommand.Parameters.Add("@tabOrder", OleDbType.Integer, 4, "TabOrder").SourceVersion = DataRowVersion.Current;
            updateCommand.Parameters.Add("@recordOrder", OleDbType.Integer, 4, "RecordOrder").SourceVersion = DataRowVersion.Current;
            updateCommand.Parameters.Add("@recordID", OleDbType.VarChar, 50, "RecordID").SourceVersion = DataRowVersion.Original;
            updateCommand.Transaction = (OleDbTransaction)tx;



            string insertQueryInventoryCost = "INSERT INTO InventoryCost(" +
                "BatchNo, ItemID, QtyIn, QtyOut, Cost, AdjustmentNo, ExpiryDate, CreatedDate, CreatedBy, RelatedRecordID, PurchaseCreditNoteTransactionID) " +
                "VALUES (@batchNo, @itemID, @qtyIn, @qtyOut, @cost, @adjustmentNo, @expiryDate, @createdDate, @createdBy, @relatedRecordID, @purchaseCreditNoteTransactionID)";

            // The cost insert mirrors the columns set by AddNewInventoryCostRow, in the same order
            // as its placeholders.
            OleDbCommand insertCommandInventoryCost = new OleDbCommand(insertQueryInventoryCost, (OleDbConnection)conn);
            insertCommandInventoryCost.Parameters.Add("@batchNo", OleDbType.VarChar, 50, "BatchNo").SourceVersion = DataRowVersion.Current;
            insertCommandInventoryCost.Parameters.Add("@itemID", OleDbType.VarChar, 50, "ItemID").SourceVersion = DataRowVersion.Current;
            insertCommandInventoryCost.Parameters.Add("@qtyIn", OleDbType.Integer, 4, "QtyIn").SourceVersion = DataRowVersion.Current;
            insertCommandInventoryCost.Parameters.Add("@qtyOut", OleDbType.Integer, 4, "QtyOut").SourceVersion = DataRowVersion.Current;
            insertCommandInventoryCost.Parameters.Add("@cost", OleDbType.Double, 8, "Cost").SourceVersion = DataRowVersion.Current;
            insertCommandInventoryCost.Parameters.Add("@adjustmentNo", OleDbType.VarChar, 50, "AdjustmentNo").SourceVersion = DataRowVersion.Current;
            insertCommandInventoryCost.Parameters.Add("@expiryDate", OleDbType.Date, 4, "ExpiryDate").SourceVersion = DataRowVersion.Current;
            insertCommandInventoryCost.Parameters.Add("@createdDate", OleDbType.Date, 4, "CreatedDate").SourceVersion = DataRowVersion.Current;
            insertCommandInventoryCost.Parameters.Add("@createdBy", OleDbType.VarChar, 50, "CreatedBy").SourceVersion = DataRowVersion.Current;
            insertCommandInventoryCost.Parameters.Add("@relatedRecordID", OleDbType.Integer, 4, "RelatedRecordID").SourceVersion = DataRowVersion.Current;
            insertCommandInventoryCost.Parameters.Add("@purchaseCreditNoteTransactionID", OleDbType.VarChar, 50, "PurchaseCreditNoteTransactionID").SourceVersion = DataRowVersion.Current;
            insertCommandInventoryCost.Transaction = (OleDbTransaction)tx;

            string deleteQueryInventoryCost = "DELETE FROM InventoryCost WHERE RecordID = @recordID";

            OleDbCommand deleteCommandInventoryCost = new OleDbCommand(deleteQueryInventoryCost, (OleDbConnection)conn);
            deleteCommandInventoryCost.Parameters.Add("@recordID", OleDbType.Integer, 4, "RecordID").SourceVersion = DataRowVersion.Original;
            deleteCommandInventoryCost.Transaction = (OleDbTransaction)tx;

            string updateQueryInventoryCost =
                "UPDATE InventoryCost SET " +
                "ItemID = @itemID, QtyIn = @qtyIn, QtyOut = @qtyOut, Cost = @cost, " +
                "AdjustmentNo = @adjustmentNo, ExpiryDate = @expiryDate, CreatedDate = @createdDate, CreatedBy = @createdBy, " +
                "RelatedRecordID = @relatedRecordID, PurchaseCreditNoteTransactionID = @purchaseCreditNoteTransactionID " +
                "WHERE RecordID = @recordID";

            // As with the transaction update, BatchNo is left out of SET, so a cost row keeps its
            // batch. The key is bound to Original RecordID.
            OleDbCommand updateCommandInventoryCost = new OleDbCommand(updateQueryInventoryCost, (OleDbConnection)conn);
            updateCommandInventoryCost.Parameters.Add("@itemID", OleDbType.VarChar, 50, "ItemID").SourceVersion = DataRowVersion.Current;
            updateCommandInventoryCost.Parameters.Add("@qtyIn", OleDbType.Integer, 4, "QtyIn").SourceVersion = DataRowVersion.Current;
            updateCommandInventoryCost.Parameters.Add("@qtyOut", OleDbType.Integer, 4, "QtyOut").SourceVersion = DataRowVersion.Current;
            updateCommandInventoryCost.Parameters.Add("@cost", OleDbType.Double, 8, "Cost").SourceVersion = DataRowVersion.Current;
            updateCommandInventoryCost.Parameters.Add("@adjustmentNo", OleDbType.VarChar, 50, "AdjustmentNo").SourceVersion = DataRowVersion.Current;
            updateCommandInventoryCost.Parameters.Add("@expiryDate", OleDbType.Date, 4, "ExpiryDate").SourceVersion = DataRowVersion.Current;
            updateCommandInventoryCost.Parameters.Add("@createdDate", OleDbType.Date, 4, "CreatedDate").SourceVersion = DataRowVersion.Current;
            updateCommandInventoryCost.Parameters.Add("@createdBy", OleDbType.VarChar, 50, "CreatedBy").SourceVersion = DataRowVersion.Current;
            updateCommandInventoryCost.Parameters.Add("@relatedRecordID", OleDbType.Integer, 4, "RelatedRecordID").SourceVersion = DataRowVersion.Current;
            updateCommandInventoryCost.Parameters.Add("@purchaseCreditNoteTransactionID", OleDbType.VarChar, 50, "PurchaseCreditNoteTransactionID").SourceVersion = DataRowVersion.Current;
            updateCommandInventoryCost.Parameters.Add("@recordID", OleDbType.Integer, 4, "RecordID").SourceVersion = DataRowVersion.Original;

            updateCommandInventoryCost.Transaction = (OleDbTransaction)tx;

            // There are three modes. IsDeleted reverses earlier stock-out rows, IsNewRecord writes
            // new ones for every row, and the remaining mode looks at each row's RowState. When
            // IsDeleted is true it wins even if IsNewRecord is also true.
            if (IsDeleted)
            {
                #region Delete Mode
                // RecordOrder is the row's position in dataTable, starting at 0. It has to match
                // the RecordOrder stored when the stock-out was written, because that value is how
                // the matching InventoryTransactions row is found again.
                int recordOrder = -1;
                // Delete mode reads each line through its default version, so the rows passed in
                // must not be Deleted. UpdateAfterDelete passes tables it has just loaded, whose
                // rows are all Unchanged.
                foreach (DataRow itemRow in dataTable.Rows)
                {
                    recordOrder++;
                    DataView itemView = new DataView(itemsTable, "ItemID = '" + itemRow["ItemID"].ToString() + "'", null, DataViewRowState.CurrentRows);
                    // Rows whose ItemID matches no item, or matches more than one, are skipped
                    // without raising an error. The same is true of items with no CostingMethod.
                    if (itemView.Count == 1)
                    {
                        DataRow item = itemView[0].Row;
                        if (item["CostingMethod"] != DBNull.Value)
                        {
                            int tabOrder = 0;
                            
                            // TabOrder separates stock-outs written from PurchaseCreditNoteDetails
                            // (1) from those written from ApplyForPurchaseInvoiceDetails (0).
                            // RecordOrder can be the same in both tables, so TabOrder is needed to
                            // tell them apart.
                            if (IsPurchaseCreditNoteDetailsTable)
                            {
                                tabOrder = 1;
                            }
                            else
                            {
                                tabOrder = 0;
                            }


                            // Only values 0 to 3 are handled; any other CostingMethod falls
                            // through both branches and the line is skipped.
                            int costingMethod = Convert.ToInt32(item["CostingMethod"]);
                            
                            // Costing method 0 prices new stock-outs from AvgCost, and methods 1
                            // to 3 price them from LUC. The reversal steps are the same for every
                            // method, except that the cost-row filter for method 0 also requires
                            // RelatedRecordID = 0.
                            if (costingMethod == 0)
                            {
                                string inventoryTransactionsRowFilter = "";

                                if (IsPurchaseCreditNoteDetailsTable)
                                {
                                    // Lines typed directly on the credit note have no batch of
                                    // their own, so they are booked against the batch named
                                    // "[Default]" followed by the ItemID.
                                    inventoryTransactionsRowFilter = string.Format("ReferenceTransactionID = '{0}' AND BatchNo = '{1}' AND TransactionType = '1' AND TabOrder = '{2}' AND RecordOrder = '{3}'",
                                        masterRow["TransactionID"].ToString(),
                                        "[Default]" + item["ItemID"].ToString(),
                                        tabOrder,
                                        recordOrder);

                                }
                                else
                                {
                                    // For rows just loaded from the database, the Original and
                                    // Current BatchNo are the same.
                                    inventoryTransactionsRowFilter = string.Format("ReferenceTransactionID = '{0}' AND BatchNo = '{1}' AND TransactionType = '1' AND TabOrder = '{2}' AND RecordOrder = '{3}'",
                                        masterRow["TransactionID"].ToString(),
                                        itemRow["BatchNo", DataRowVersion.Original].ToString(),
                                        tabOrder,
                                        recordOrder);
                                }

                                // The view uses CurrentRows, so a transaction row already deleted
                                // in memory earlier in this call cannot be matched a second time.
                                DataView inventoryTransactionsView = new DataView(inventoryTransactionsTable, inventoryTransactionsRowFilter, null, DataViewRowState.CurrentRows);
                                // Nothing is reversed unless exactly one transaction row matches.
                                // With zero or several matches, the cost row and stock counts stay
                                // as they are.
                                if (inventoryTransactionsView != null && inventoryTransactionsView.Count == 1)
                                {
                                    DataRow inventoryTransactionsRow = inventoryTransactionsView[0].Row;
                                    if (IsPurchaseCreditNoteDetailsTable)
                                    {

                                        // Fetch the inventory cost row
                                        inventoryTransactionsRowFilter = string.Format(
                                            "BatchNo = '{0}' AND ItemID = '{1}' AND RelatedRecordID = '0' AND PurchaseCreditNoteTransactionID = '{2}'",
                                            "[Default]" + item["ItemID"].ToString(), itemRow["ItemID", DataRowVersion.Original].ToString(),
                                            masterRow["TransactionID"].ToString());
                                        DataView inventoryCostView = new DataView(inventoryCostTable, inventoryTransactionsRowFilter, null, DataViewRowState.CurrentRows);
                                        if (inventoryCostView != null)
                                        {
                                            if (inventoryCostView.Count > 0)
                                            {
                                                // For example, two direct lines of the same item
                                                // each wrote a matching cost row. The first line's
                                                // reversal deletes one of them, and the second
                                                // line's fresh view no longer contains it, so it
                                                // deletes the other.
                                                int rowIndex = 0;
                                                DataRow inventoryCostRow = inventoryCostView[rowIndex].Row;

                                                // The view was built with CurrentRows, so this loop
                                                // skips any row that is already marked Deleted. If
                                                // every matching row turns out to be deleted, the
                                                // indexer runs past the end of the view and throws,
                                                // and the caller's transaction is rolled back.
                                                while (inventoryCostRow.RowState == DataRowState.Deleted)
                                                {
                                                    rowIndex++;
                                                    inventoryCostRow = inventoryCostView[rowIndex].Row;
                                                }

                                                inventoryCostRow.Delete();
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Fetch the inventory cost row
                                        inventoryTransactionsRowFilter = string.Format(
                                            "PurchaseInvoiceTransactionID = '{0}' AND BatchNo = '{1}'  AND ItemID = '{2}'",
                                            masterRow["PurchaseInvoiceTransactionID"].ToString(),
                                            itemRow["BatchNo", DataRowVersion.Original].ToString(),
                                            itemRow["ItemID", DataRowVersion.Original].ToString());
                                        // The invoice batch's cost row must be unique for its
                                        // invoice, batch and item; otherwise QtyIn is left as it
                                        // is while the transaction row is still removed.
                                        DataView inventoryCostView = new DataView(inventoryCostTable, inventoryTransactionsRowFilter, null, DataViewRowState.CurrentRows);
                                        if (inventoryCostView != null && inventoryCostView.Count == 1)
                                        {
                                            DataRow inventoryCostRow = inventoryCostView[0].Row;
                                            // For a return against an invoice batch, the quantity
                                            // taken out is added back to that batch's QtyIn. The
                                            // Original version of Returned is used because that is
                                            // the value that was subtracted when the stock-out was
                                            // written.
                                            inventoryCostRow["QtyIn"] = Convert.ToInt32(inventoryCostRow["QtyIn"]) + Convert.ToInt32(itemRow["Returned", DataRowVersion.Original]);
                                        }
                                    }

                                    // The row is only marked Deleted in memory; the delete is sent
                                    // to the database by the adapter at the end of the method.
                                    inventoryTransactionsRow.Delete();
                                }
                            }
                            else if (costingMethod == 1 || costingMethod == 2 || costingMethod == 3)
                            {
                                string inventoryTransactionsRowFilter = "";

                                if (IsPurchaseCreditNoteDetailsTable)
                                {
                                    inventoryTransactionsRowFilter = string.Format("ReferenceTransactionID = '{0}' AND BatchNo = '{1}' AND TransactionType = '1' AND TabOrder = '{2}' AND RecordOrder = '{3}'",
                                        masterRow["TransactionID"].ToString(),
                                        "[Default]" + item["ItemID"].ToString(),
                                        tabOrder,
                                        recordOrder);
                                }
                                else
                                {
                                    inventoryTransactionsRowFilter = string.Format("ReferenceTransactionID = '{0}' AND BatchNo = '{1}' AND TransactionType = '1' AND TabOrder = '{2}' AND RecordOrder = '{3}'",
                                        masterRow["TransactionID"].ToString(),
                                        itemRow["BatchNo", DataRowVersion.Original].ToString(),
                                        tabOrder, recordOrder);
                                }

                                DataView inventoryTransactionsView = new DataView(inventoryTransactionsTable, inventoryTransactionsRowFilter, null, DataViewRowState.CurrentRows);
                                if (inventoryTransactionsView != null && inventoryTransactionsView.Count == 1)
                                {
                                    DataRow inventoryTransactionsRow = inventoryTransactionsView[0].Row;
                                    if (IsPurchaseCreditNoteDetailsTable)
                                    {
                                        // Fetch the inventory cost row
                                        inventoryTransactionsRowFilter = string.Format(
                                            "BatchNo = '{0}' AND ItemID = '{1}' AND PurchaseCreditNoteTransactionID = '{2}'",
                                            "[Default]" + item["ItemID"].ToString(),
                                            itemRow["ItemID", DataRowVersion.Original].ToString(),
                                            masterRow["TransactionID"].ToString());

                                        DataView inventoryCostView = new DataView(inventoryCostTable, inventoryTransactionsRowFilter, null, DataViewRowState.CurrentRows);
                                        if (inventoryCostView != null)
                                        {
                                            if (inventoryCostView.Count > 0)
                                            {
                                                int rowIndex = 0;
                                                DataRow inventoryCostRow = inventoryCostView[rowIndex].Row;

                                                while (inventoryCostRow.RowState == DataRowState.Deleted)
                                                {
                                                    rowIndex++;
                                                    inventoryCostRow = inventoryCostView[rowIndex].Row;
                                                }

                                                inventoryCostRow.Delete();
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Fetch the inventory cost row
                                        inventoryTransactionsRowFilter = string.Format(
                                            "PurchaseInvoiceTransactionID = '{0}' AND BatchNo = '{1}'  AND ItemID = '{2}'",
                                            masterRow["PurchaseInvoiceTransactionID"].ToString(), itemRow["BatchNo", DataRowVersion.Original].ToString(),
                                            itemRow["ItemID", DataRowVersion.Original].ToString());

                                        DataView inventoryCostView = new DataView(inventoryCostTable, inventoryTransactionsRowFilter, null, DataViewRowState.CurrentRows);
                                        if (inventoryCostView != null && inventoryCostView.Count == 1)
                                        {
                                            DataRow inventoryCostRow = inventoryCostView[0].Row;
                                            inventoryCostRow["QtyIn"] = Convert.ToInt32(inventoryCostRow["QtyIn"]) + Convert.ToInt32(itemRow["Returned", DataRowVersion.Original]);
                                        }
                                    }
                                    inventoryTransactionsRow.Delete();
                                }
                            }
                        }
                    }
                }
                #endregion
            }
            else if (IsNewRecord)
            {
                #region IsNewRecord mode
                // In this mode every line gets a new stock-out regardless of its RowState, and
                // lines are read through their default version, so none of them may be Deleted.
                int recordOrder = -1;
                foreach (DataRow itemRow in dataTable.Rows)
                {
                    recordOrder++;
                    DataView itemView = new DataView(itemsTable, "ItemID = '" + itemRow["ItemID"].ToString() + "'", null, DataViewRowState.CurrentRows);
                    if (itemView.Count == 1)
                    {
                        DataRow item = itemView[0].Row;
                        if (item["CostingMethod"] != DBNull.Value)
                        {
                            int costingMethod = Convert.ToInt32(item["CostingMethod"]);
                            if (costingMethod == 0)
                            {
                                if (IsPurchaseCreditNoteDetailsTable)
                                {
                                    // A direct credit-note line gets its own InventoryCost row,
                                    // with QtyOut set to the quantity and the cost taken from
                                    // AvgCost. It also gets a negative InventoryTransactions row.
                                    // For example, a Quantity of 5 writes QtyOut 5 and Qty -5.
                                    AddNewInventoryCostRow(ref inventoryCostTable, itemRow, userID, DateTime.Now, 0, Convert.ToInt32(itemRow["Quantity"]), 0, Convert.ToDouble(item["AvgCost"]), "[Default]" + item["ItemID"].ToString(), itemRow["TransactionID"].ToString());
                                    // Direct lines get a transaction row with no related record
                                    // (DBNull) and the TabOrder chosen by the flag.
                                    AddNewInventoryTransactionRow(ref inventoryTransactionsTable, itemRow, userID, DateTime.Now, Convert.ToInt32(itemRow["Quantity"]) * -1, Convert.ToDouble(item["AvgCost"]), "[Default]" + item["ItemID"].ToString(), 0, -1, IsPurchaseCreditNoteDetailsTable, recordOrder);
                                }
                                else
                                {
                                    // A return against an invoice line looks for the original
                                    // receipt: TransactionType 0 on the purchase invoice, for the
                                    // same batch and item. If that receipt is not found, no
                                    // stock-out is recorded for the row.
                                    string inventoryTransactionsRowFilter = string.Format("ReferenceTransactionID = '{0}' AND BatchNo = '{1}' AND TransactionType = '0' AND ItemID = '{2}'",
                                        masterRow["PurchaseInvoiceTransactionID"].ToString(), itemRow["BatchNo"].ToString(),
                                        itemRow["ItemID"].ToString());
                                    DataView inventoryTransactionsView = new DataView(inventoryTransactionsTable, inventoryTransactionsRowFilter, null, DataViewRowState.CurrentRows);
                                    if (inventoryTransactionsView != null && inventoryTransactionsView.Count == 1)
                                    {
                                        DataRow inventoryTransactionsRow = inventoryTransactionsView[0].Row;
                                        // If the invoice batch has no unique cost row, unitCost
                                        // stays 0, QtyIn is not changed, and the stock-out is
                                        // still written at a cost of 0.
                                        double unitCost = 0;
                                        inventoryTransactionsRowFilter = string.Format("PurchaseInvoiceTransactionID = '{0}' AND BatchNo = '{1}'  AND ItemID = '{2}'",
                                            masterRow["PurchaseInvoiceTransactionID"].ToString(), itemRow["BatchNo"].ToString(),
                                            itemRow["ItemID"].ToString());
                                        DataView inventoryCostView = new DataView(inventoryCostTable, inventoryTransactionsRowFilter, null, DataViewRowState.CurrentRows);
                                        if (inventoryCostView != null && inventoryCostView.Count == 1)
                                        {
                                            DataRow inventoryCostRow = inventoryCostView[0].Row;
                                            unitCost = Convert.ToDouble(inventoryCostRow["Cost"]);
                                            // Returned units are taken off the batch's QtyIn. For
                                            // example, QtyIn 10 with Returned 3 becomes 7. The
                                            // cost of that batch is used as the unit cost on the
                                            // new transaction row.
                                            inventoryCostRow["QtyIn"] = Convert.ToInt32(inventoryCostRow["QtyIn"]) - Convert.ToInt32(itemRow["Returned"]);
                                        }
                                        // RelatedRecordID points to the receipt's RecordID, so a
                                        // later edit or delete can trace this stock-out back to
                                        // that receipt.
                                        AddNewInventoryTransactionRow(ref inventoryTransactionsTable, itemRow, userID, DateTime.Now, Convert.ToInt32(itemRow["Returned"]) * -1, unitCost, itemRow["BatchNo"].ToString(), 0, Convert.ToInt32(inventoryTransactionsRow["RecordID"]), IsPurchaseCreditNoteDetailsTable, recordOrder);
                                    }
                                }
                            }
                            else if (costingMethod == 1 || costingMethod == 2 || costingMethod == 3)
                            {
                                // Methods 1 to 3 differ from method 0 only for direct lines: the
                                // cost is taken from LUC and the cost row's RelatedRecordID is
                                // DBNull. For example, LUC 4.5 and Quantity 2 write QtyOut 2 and
                                // Qty -2, both at 4.5.
                                if (IsPurchaseCreditNoteDetailsTable)
                                {
                                    AddNewInventoryCostRow(ref inventoryCostTable, itemRow, userID, DateTime.Now, 0, Convert.ToInt32(itemRow["Quantity"]), -1, Convert.ToDouble(item["LUC"]), "[Default]" + item["ItemID"].ToString(), itemRow["TransactionID"].ToString());
                                    AddNewInventoryTransactionRow(ref inventoryTransactionsTable, itemRow, userID, DateTime.Now, Convert.ToInt32(itemRow["Quantity"]) * -1, Convert.ToDouble(item["LUC"]), "[Default]" + item["ItemID"].ToString(), 0, -1, IsPurchaseCreditNoteDetailsTable, recordOrder);
                                }
                                else
                                {
                                    // The invoice-return path is the same for all four costing
                                    // methods: the receipt is found, the batch's QtyIn is lowered,
                                    // and a negative row points back at the receipt.
                                    string inventoryTransactionsRowFilter = string.Format("ReferenceTransactionID = '{0}' AND BatchNo = '{1}' AND TransactionType = '0' AND ItemID = '{2}'",
                                        masterRow["PurchaseInvoiceTransactionID"].ToString(), itemRow["BatchNo"].ToString(),
                                        itemRow["ItemID"].ToString());
                                    DataView inventoryTransactionsView = new DataView(inventoryTransactionsTable, inventoryTransactionsRowFilter, null, DataViewRowState.CurrentRows);
                                    if (inventoryTransactionsView != null && inventoryTransactionsView.Count == 1)
                                    {
                                        DataRow inventoryTransactionsRow = inventoryTransactionsView[0].Row;
                                        double unitCost = 0;
                                        inventoryTransactionsRowFilter = string.Format("PurchaseInvoiceTransactionID = '{0}' AND BatchNo = '{1}'  AND ItemID = '{2}'",
                                            masterRow["PurchaseInvoiceTransactionID"].ToString(), itemRow["BatchNo"].ToString(),
                                            itemRow["ItemID"].ToString());
                                        DataView inventoryCostView = new DataView(inventoryCostTable, inventoryTransactionsRowFilter, null, DataViewRowState.CurrentRows);
                                        if (inventoryCostView != null && inventoryCostView.Count == 1)
                                        {
                                            DataRow inventoryCostRow = inventoryCostView[0].Row;
                                            unitCost = Convert.ToDouble(inventoryCostRow["Cost"]);
                                            inventoryCostRow["QtyIn"] = Convert.ToInt32(inventoryCostRow["QtyIn"]) - Convert.ToInt32(itemRow["Returned"]);
                                        }
                                        AddNewInventoryTransactionRow(ref inventoryTransactionsTable, itemRow, userID, DateTime.Now, Convert.ToInt32(itemRow["Returned"]) * -1, unitCost, itemRow["BatchNo"].ToString(), 0, Convert.ToInt32(inventoryTransactionsRow["RecordID"]), IsPurchaseCreditNoteDetailsTable, recordOrder);
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion
            }
            else
            {
                #region Update mode
                int recordOrder = -1;
                // In update mode, recordOrder numbers the new rows, so it is moved back by one
                // each time a deleted row is reversed. itemsRecordOrder keeps the old positions,
                // so that existing stock-out rows can still be found under the RecordOrder they
                // were saved with.
                int itemsRecordOrder = -1;
                foreach (DataRow itemRow in dataTable.Rows)
                {
                    recordOrder++;
                    itemsRecordOrder++;
                    // For example, with rows A Unchanged, B Deleted and C Unchanged,
                    // itemsRecordOrder runs 0, 1, 2 and recordOrder runs 0, 0, 1, so C's stock-out
                    // at RecordOrder 2 is renumbered to 1. recordOrder drops only when B's old
                    // stock-out was found and reversed.
                    switch (itemRow.RowState)
                    {
                        case DataRowState.Added:

                            #region Added Item
                            // An Added row has no Original version, so its item is looked up
                            // through the current ItemID.
                            DataView itemView = new DataView(itemsTable, "ItemID = '" + itemRow["ItemID"].ToString() + "'", null, DataViewRowState.CurrentRows);
                            if (itemView.Count == 1)
                            {
                                DataRow item = itemView[0].Row;
                                if (item["CostingMethod"] != DBNull.Value)
                                {
                                    int costingMethod = Convert.ToInt32(item["CostingMethod"]);
                                    if (costingMethod == 0)
                                    {
                                        if (IsPurchaseCreditNoteDetailsTable)
                                        {
                                            AddNewInventoryCostRow(ref inventoryCostTable, itemRow, userID, DateTime.Now, 0, Convert.ToInt32(itemRow["Quantity"]), 0, Convert.ToDouble(item["AvgCost"]), "[Default]" + item["ItemID"].ToString(), itemRow["TransactionID"].ToString());
                                            AddNewInventoryTransactionRow(ref inventoryTransactionsTable, itemRow, userID, DateTime.Now, Convert.ToInt32(itemRow["Quantity"]) * -1, Convert.ToDouble(item["AvgCost"]), "[Default]" + item["ItemID"].ToString(), 0, -1, IsPurchaseCreditNoteDetailsTable, recordOrder);
                                        }
                                        else
                                        {
                                            string inventoryTransactionsRowFilter = string.Format("ReferenceTransactionID = '{0}' AND BatchNo = '{1}' AND TransactionType = '0' AND ItemID = '{2}'",
                                                masterRow["PurchaseInvoiceTransactionID"].ToString(), itemRow["BatchNo"].ToString(),
                                                itemRow["ItemID"].ToString());
                                            DataView inventoryTransactionsView = new DataView(inventoryTransactionsTable, inventoryTransactionsRowFilter, null, DataViewRowState.CurrentRows);
                                            if (inventoryTransactionsView != null && inventoryTransactionsView.Count == 1)
                                            {
                                                DataRow inventoryTransactionsRow = inventoryTransactionsView[0].Row;
                                                double unitCost = 0;
                                                inventoryTransactionsRowFilter = string.Format("PurchaseInvoiceTransactionID = '{0}' AND BatchNo = '{1}'  AND ItemID = '{2}'",
                                                    masterRow["PurchaseInvoiceTransactionID"].ToString(), itemRow["BatchNo"].ToString(),
                                                    itemRow["ItemID"].ToString());
                                                DataView inventoryCostView = new DataView(inventoryCostTable, inventoryTransactionsRowFilter, null, DataViewRowState.CurrentRows);
                                                if (inventoryCostView != null && inventoryCostView.Count == 1)
                                                {
                                                    DataRow inventoryCostRow = inventoryCostView[0].Row;
                                                    unitCost = Convert.ToDouble(inventoryCostRow["Cost"]);
                                                    inventoryCostRow["QtyIn"] = Convert.ToInt32(inventoryCostRow["QtyIn"]) - Convert.ToInt32(itemRow["Returned"]);
                                                }
                                                AddNewInventoryTransactionRow(ref inventoryTransactionsTable, itemRow, userID, DateTime.Now, Convert.ToInt32(itemRow["Returned"]) * -1, unitCost, itemRow["BatchNo"].ToString(), 0, Convert.ToInt32(inventoryTransactionsRow["RecordID"]), IsPurchaseCreditNoteDetailsTable, recordOrder);
                                            }
                                        }
                                    }
                                    else if (costingMethod == 1 || costingMethod == 2 || costingMethod == 3)
                                    {
                                        if (IsPurchaseCreditNoteDetailsTable)
                                        {
                                            AddNewInventoryCostRow(ref inventoryCostTable, itemRow, userID, DateTime.Now, 0, Convert.ToInt32(itemRow["Quantity"]), -1, Convert.ToDouble(item["LUC"]), "[Default]" + item["ItemID"].ToString(), itemRow["TransactionID"].ToString());
                                            AddNewInventoryTransactionRow(ref inventoryTransactionsTable, itemRow, userID, DateTime.Now, Convert.ToInt32(itemRow["Quantity"]) * -1, Convert.ToDouble(item["LUC"]), "[Default]" + item["ItemID"].ToString(), 0, -1, IsPurchaseCreditNoteDetailsTable, recordOrder);
                                        }
                                        else
                                        {
                                            string inventoryTransactionsRowFilter = string.Format("ReferenceTransactionID = '{0}' AND BatchNo = '{1}' AND TransactionType = '0' AND ItemID = '{2}'",
                                                masterRow["PurchaseInvoiceTransactionID"].ToString(), itemRow["BatchNo"].ToString(),
                                                itemRow["ItemID"].ToString());
                                            DataView inventoryTransactionsView = new DataView(inventoryTransactionsTable, inventoryTransactionsRowFilter, null, DataViewRowState.CurrentRows);
                                            if (inventoryTransactionsView != null && inventoryTransactionsView.Count == 1)
                                            {
                                                DataRow inventoryTransactionsRow = inventoryTransactionsView[0].Row;
                                                double unitCost = 0;
                                                inventoryTransactionsRowFilter = string.Format("PurchaseInvoiceTransactionID = '{0}' AND BatchNo = '{1}'  AND ItemID = '{2}'",
                                                    masterRow["PurchaseInvoiceTransactionID"].ToString(), itemRow["BatchNo"].ToString(),
                                                    itemRow["ItemID"].ToString());
                                                DataView inventoryCostView = new DataView(inventoryCostTable, inventoryTransactionsRowFilter, null, DataViewRowState.CurrentRows);
                                                if (inventoryCostView != null && inventoryCostView.Count == 1)
                                                {
                                                    DataRow inventoryCostRow = inventoryCostView[0].Row;
                                                    unitCost = Convert.ToDouble(inventoryCostRow["Cost"]);
                                                    inventoryCostRow["QtyIn"] = Convert.ToInt32(inventoryCostRow["QtyIn"]) - Convert.ToInt32(itemRow["Returned"]);
                                                }
                                                AddNewInventoryTransactionRow(ref inventoryTransactionsTable, itemRow, userID, DateTime.Now, Convert.ToInt32(itemRow["Returned"]) * -1, unitCost, itemRow["BatchNo"].ToString(), 0, Convert.ToInt32(inventoryTransactionsRow["RecordID"]), IsPurchaseCreditNoteDetailsTable, recordOrder);
                                            }
                                        }
                                    }
                                }
                            }
                            #endregion
                            break;

                        case DataRowState.Modified:

                            #region Modified Item
                            // A modified row is handled as a full reversal followed by a fresh
                            // stock-out. The Original values (batch, item, returned) are used to
                            // find and undo the old entry, and the Current values are used to
                            // write the new one.
                            itemView = new DataView(itemsTable, "ItemID = '" + itemRow["ItemID"].ToString() + "'", null, DataViewRowState.CurrentRows);
                            // The item is looked up by the current ItemID, and that item's costing
                            // method chooses the branch that reverses the old entry and writes the
                            // new one.
                            if (itemView.Count == 1)
                            {
                                DataRow item = itemView[0].Row;
                                if (item["CostingMethod"] != DBNull.Value)
                                {
                                    int tabOrder = 0;
                                    if (IsPurchaseCreditNoteDetailsTable)
                                    {
                                        tabOrder = 1;
                                    }
                                    else
                                    {
                                        tabOrder = 0;
                                    }

                                    int costingMethod = Convert.ToInt32(item["CostingMethod"]);
                                    if (costingMethod == 0)
                                    {
                                        string inventoryTransactionsRowFilter = "";

                                        if (IsPurchaseCreditNoteDetailsTable)
                                        {
                                            // The old entry is looked up under itemsRecordOrder,
                                            // its position when it was saved, and under the batch
                                            // name built from the Original ItemID.
                                            inventoryTransactionsRowFilter = string.Format("ReferenceTransactionID = '{0}' AND BatchNo = '{1}' AND TransactionType = '1' AND TabOrder = '{2}' AND RecordOrder = '{3}'",
                                                masterRow["TransactionID"].ToString(),
                                                "[Default]" + itemRow["ItemID", DataRowVersion.Original].ToString(),
                                                tabOrder,
                                                itemsRecordOrder);
                                        }
                                        else
                                        {
                                            inventoryTransactionsRowFilter = string.Format("ReferenceTransactionID = '{0}' AND BatchNo = '{1}' AND TransactionType = '1' AND TabOrder = '{2}' AND RecordOrder = '{3}'",
                                                masterRow["TransactionID"].ToString(),
                                                itemRow["BatchNo", DataRowVersion.Original].ToString(),
                                                tabOrder,
                                                itemsRecordOrder);
                                        }

                                        DataView inventoryTransactionsView = new DataView(inventoryTransactionsTable, inventoryTransactionsRowFilter, null, DataViewRowState.CurrentRows);
                                        if (inventoryTransactionsView != null && inventoryTransactionsView.Count == 1)
                                        {
                                            DataRow inventoryTransactionsRow = inventoryTransactionsView[0].Row;
                                            if (IsPurchaseCreditNoteDetailsTable)
                                            {
                                                // Fetch the inventory cost row
                                                inventoryTransactionsRowFilter = string.Format("BatchNo = '{0}' AND ItemID = '{1}' AND RelatedRecordID = '0' AND PurchaseCreditNoteTransactionID = '{2}'",
                                                    "[Default]" + itemRow["ItemID", DataRowVersion.Original].ToString(),
                                                    itemRow["ItemID", DataRowVersion.Original].ToString(),
                                                    masterRow["TransactionID"].ToString());
                                                DataView inventoryCostView = new DataView(inventoryCostTable, inventoryTransactionsRowFilter, null, DataViewRowState.CurrentRows);
                                                if (inventoryCostView != null && inventoryCostView.Count > 0)
                                                {
                                                    int rowIndex = 0;
                                                    DataRow inventoryCostRow = inventoryCostView[rowIndex].Row;

                                                    while (inventoryCostRow.RowState == DataRowState.Deleted)
                                                    {
                                                        rowIndex++;
                                                        inventoryCostRow = inventoryCostView[rowIndex].Row;
                                                    }

                                                    inventoryCostRow.Delete();
                                                }
                                            }
                                            else
                                            {
                                                // Fetch the inventory cost row
                                                inventoryTransactionsRowFilter = string.Format("PurchaseInvoiceTransactionID = '{0}' AND BatchNo = '{1}'  AND ItemID = '{2}'",
                                                    masterRow["PurchaseInvoiceTransactionID"].ToString(), itemRow["BatchNo", DataRowVersion.Original].ToString(),
                                                    itemRow["ItemID", DataRowVersion.Original].ToString());
                                                DataView inventoryCostView = new DataView(inventoryCostTable, inventoryTransactionsRowFilter, null, DataViewRowState.CurrentRows);
                                                if (inventoryCostView != null && inventoryCostView.Count == 1)
                                                {
                                                    DataRow inventoryCostRow = inventoryCostView[0].Row;
                                                    inventoryCostRow["QtyIn"] = Convert.ToInt32(inventoryCostRow["QtyIn"]) + Convert.ToInt32(itemRow["Returned", DataRowVersion.Original]);
                                                }
                                            }
                                            inventoryTransactionsRow.Delete();
                                        }

                                        // The new stock-out is written whether or not the old
                                        // entry was found, and under recordOrder, the line's
                                        // position after earlier deletions.
                                        if (IsPurchaseCreditNoteDetailsTable)
                                        {
                                            AddNewInventoryCostRow(ref inventoryCostTable, itemRow, userID, DateTime.Now, 0, Convert.ToInt32(itemRow["Quantity"]), 0, Convert.ToDouble(item["AvgCost"]), "[Default]" + item["ItemID"].ToString(), itemRow["TransactionID"].ToString());
                                            AddNewInventoryTransactionRow(ref inventoryTransactionsTable, itemRow, userID, DateTime.Now, Convert.ToInt32(itemRow["Quantity"]) * -1, Convert.ToDouble(item["AvgCost"]), "[Default]" + item["ItemID"].ToString(), 0, -1, IsPurchaseCreditNoteDetailsTable, recordOrder);
                                        }
                                        else
                                        {
                                            inventoryTransactionsRowFilter = string.Format("ReferenceTransactionID = '{0}' AND BatchNo = '{1}' AND TransactionType = '0' AND ItemID = '{2}'",
                                                masterRow["PurchaseInvoiceTransactionID"].ToString(), itemRow["BatchNo"].ToString(),
                                                itemRow["ItemID"].ToString());
                                            // The receipt is looked up with the current batch and
                                            // item, so an edited batch on an invoice-return line
                                            // takes its stock from the new batch.
                                            inventoryTransactionsView = new DataView(inventoryTransactionsTable, inventoryTransactionsRowFilter, null, DataViewRowState.CurrentRows);

                                            if (inventoryTransactionsView != null && inventoryTransactionsView.Count == 1)
                                            {
                                                DataRow inventoryTransactionsRow = inventoryTransactionsView[0].Row;
                                                double unitCost = 0;
                                                inventoryTransactionsRowFilter = string.Format("PurchaseInvoiceTransactionID = '{0}' AND BatchNo = '{1}'  AND ItemID = '{2}'",
                                                    masterRow["PurchaseInvoiceTransactionID"].ToString(), itemRow["BatchNo"].ToString(),
                                                    itemRow["ItemID"].ToString());
                                                DataView inventoryCostView = new DataView(inventoryCostTable, inventoryTransactionsRowFilter, null, DataViewRowState.CurrentRows);
                                                if (inventoryCostView != null && inventoryCostView.Count == 1)
                                                {
                                                    DataRow inventoryCostRow = inventoryCostView[0].Row;
                                                    unitCost = Convert.ToDouble(inventoryCostRow["Cost"]);
                                                    inventoryCostRow["QtyIn"] = Convert.ToInt32(inventoryCostRow["QtyIn"]) - Convert.ToInt32(itemRow["Returned"]);
                                                }
                                                AddNewInventoryTransactionRow(ref inventoryTransactionsTable, itemRow, userID, DateTime.Now, Convert.ToInt32(itemRow["Returned"]) * -1, unitCost, itemRow["BatchNo"].ToString(), 0, Convert.ToInt32(inventoryTransactionsRow["RecordID"]), IsPurchaseCreditNoteDetailsTable, recordOrder);
                                            }
                                        }
                                    }
                                    else if (costingMethod == 1 || costingMethod == 2 || costingMethod == 3)
                                    {
                                        string inventoryTransactionsRowFilter = "";

                                        if (IsPurchaseCreditNoteDetailsTable)
                                        {
                                            inventoryTransactionsRowFilter = string.Format("ReferenceTransactionID = '{0}' AND BatchNo = '{1}' AND TransactionType = '1' AND TabOrder = '{2}' AND RecordOrder = '{3}'",
                                                masterRow["TransactionID"].ToString(),
                                                "[Default]" + itemRow["ItemID", DataRowVersion.Original].ToString(),
                                                tabOrder,
                                                itemsRecordOrder);
                                        }
                                        else
                                        {
                                            inventoryTransactionsRowFilter = string.Format("ReferenceTransactionID = '{0}' AND BatchNo = '{1}' AND TransactionType = '1' AND TabOrder = '{2}' AND RecordOrder = '{3}'",
                                                masterRow["TransactionID"].ToString(),
                                                itemRow["BatchNo", DataRowVersion.Original].ToString(),
                                                tabOrder,
                                                itemsRecordOrder);
                                        }

                                        // The structure is the same as the method 0 case; only the
                                        // cost filter and the source of the cost for direct lines
                                        // differ.
                                        DataView inventoryTransactionsView = new DataView(inventoryTransactionsTable, inventoryTransactionsRowFilter, null, DataViewRowState.CurrentRows);
                                        if (inventoryTransactionsView != null && inventoryTransactionsView.Count == 1)
                                        {
                                            DataRow inventoryTransactionsRow = inventoryTransactionsView[0].Row;

                                            if (IsPurchaseCreditNoteDetailsTable)
                                            {
                                                // Fetch the inventory cost row
                                                inventoryTransactionsRowFilter = string.Format("BatchNo = '{0}' AND ItemID = '{1}' AND PurchaseCreditNoteTransactionID = '{2}'",
                                                    "[Default]" + itemRow["ItemID", DataRowVersion.Original].ToString(),
                                                    itemRow["ItemID", DataRowVersion.Original].ToString(),
                                                    masterRow["TransactionID"].ToString());
                                                DataView inventoryCostView = new DataView(inventoryCostTable, inventoryTransactionsRowFilter, null, DataViewRowState.CurrentRows);
                                                if (inventoryCostView != null)
                                                {
                                                    if (inventoryCostView.Count > 0)
                                                    {
                                                        int rowIndex = 0;
                                                        DataRow inventoryCostRow = inventoryCostView[rowIndex].Row;

                                                        while (inventoryCostRow.RowState == DataRowState.Deleted)
                                                        {
                                                            rowIndex++;
                                                            inventoryCostRow = inventoryCostView[rowIndex].Row;
                                                        }

                                                        inventoryCostRow.Delete();
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Fetch the inventory cost row
                                                inventoryTransactionsRowFilter = string.Format("PurchaseInvoiceTransactionID = '{0}' AND BatchNo = '{1}'  AND ItemID = '{2}'",
                                                    masterRow["PurchaseInvoiceTransactionID"].ToString(), itemRow["BatchNo", DataRowVersion.Original].ToString(),
                                                    itemRow["ItemID", DataRowVersion.Original].ToString());
                                                DataView inventoryCostView = new DataView(inventoryCostTable, inventoryTransactionsRowFilter, null, DataViewRowState.CurrentRows);
                                                if (inventoryCostView != null && inventoryCostView.Count == 1)
                                                {
                                                    DataRow inventoryCostRow = inventoryCostView[0].Row;
                                                    inventoryCostRow["QtyIn"] = Convert.ToInt32(inventoryCostRow["QtyIn"]) + Convert.ToInt32(itemRow["Returned", DataRowVersion.Original]);
                                                }
                                            }
                                            inventoryTransactionsRow.Delete();
                                        }

                                        if (IsPurchaseCreditNoteDetailsTable)
                                        {
                                            AddNewInventoryCostRow(ref inventoryCostTable, itemRow, userID, DateTime.Now, 0, Convert.ToInt32(itemRow["Quantity"]), -1, Convert.ToDouble(item["LUC"]), "[Default]" + item["ItemID"].ToString(), itemRow["TransactionID"].ToString());
                                            AddNewInventoryTransactionRow(ref inventoryTransactionsTable, itemRow, userID, DateTime.Now, Convert.ToInt32(itemRow["Quantity"]) * -1, Convert.ToDouble(item["LUC"]), "[Default]" + item["ItemID"].ToString(), 0, -1, IsPurchaseCreditNoteDetailsTable, recordOrder);
                                        }
                                        else
                                        {
                                            inventoryTransactionsRowFilter = string.Format("ReferenceTransactionID = '{0}' AND BatchNo = '{1}' AND TransactionType = '0' AND ItemID = '{2}'",
                                                masterRow["PurchaseInvoiceTransactionID"].ToString(), itemRow["BatchNo"].ToString(),
                                                itemRow["ItemID"].ToString());
                                            inventoryTransactionsView = new DataView(inventoryTransactionsTable, inventoryTransactionsRowFilter, null, DataViewRowState.CurrentRows);
                                            if (inventoryTransactionsView != null && inventoryTransactionsView.Count == 1)
                                            {
                                                DataRow inventoryTransactionsRow = inventoryTransactionsView[0].Row;
                                                double unitCost = 0;
                                                inventoryTransactionsRowFilter = string.Format("PurchaseInvoiceTransactionID = '{0}' AND BatchNo = '{1}'  AND ItemID = '{2}'",
                                                    masterRow["PurchaseInvoiceTransactionID"].ToString(), itemRow["BatchNo"].ToString(),
                                                    itemRow["ItemID"].ToString());
                                                DataView inventoryCostView = new DataView(inventoryCostTable, inventoryTransactionsRowFilter, null, DataViewRowState.CurrentRows);
                                                if (inventoryCostView != null && inventoryCostView.Count == 1)
                                                {
                                                    DataRow inventoryCostRow = inventoryCostView[0].Row;
                                                    unitCost = Convert.ToDouble(inventoryCostRow["Cost"]);
                                                    inventoryCostRow["QtyIn"] = Convert.ToInt32(inventoryCostRow["QtyIn"]) - Convert.ToInt32(itemRow["Returned"]);
                                                }
                                                AddNewInventoryTransactionRow(ref inventoryTransactionsTable, itemRow, userID, DateTime.Now, Convert.ToInt32(itemRow["Returned"]) * -1, unitCost, itemRow["BatchNo"].ToString(), 0, Convert.ToInt32(inventoryTransactionsRow["RecordID"]), IsPurchaseCreditNoteDetailsTable, recordOrder);
                                            }
                                        }
                                    }
                                }
                            }
                            #endregion
                            break;

                        case DataRowState.Deleted:

                            #region Deleted Item
                            // Only the Original version can be read from a deleted row, so the
                            // ItemID lookup uses it.
                            itemView = new DataView(itemsTable, "ItemID = '" + itemRow["ItemID", DataRowVersion.Original].ToString() + "'", null, DataViewRowState.CurrentRows);
                            if (itemView.Count == 1)
                            {
                                DataRow item = itemView[0].Row;
                                if (item["CostingMethod"] != DBNull.Value)
                                {
                                    int tabOrder = 0;
                                    if (IsPurchaseCreditNoteDetailsTable)
                                    {
                                        tabOrder = 1;
                                    }
                                    else
                                    {
                                        tabOrder = 0;
                                    }

                                    int costingMethod = Convert.ToInt32(item["CostingMethod"]);
                                    if (costingMethod == 0)
                                    {
                                        string inventoryTransactionsRowFilter = "";

                                        if (IsPurchaseCreditNoteDetailsTable)
                                        {
                                            inventoryTransactionsRowFilter = string.Format("ReferenceTransactionID = '{0}' AND BatchNo = '{1}' AND TransactionType = '1' AND TabOrder = '{2}' AND RecordOrder = '{3}'",
                                                masterRow["TransactionID"].ToString(),
                                                "[Default]" + item["ItemID"].ToString(),
                                                tabOrder,
                                                itemsRecordOrder);
                                        }
                                        else
                                        {
                                            inventoryTransactionsRowFilter = string.Format("ReferenceTransactionID = '{0}' AND BatchNo = '{1}' AND TransactionType = '1' AND TabOrder = '{2}' AND RecordOrder = '{3}'",
                                                masterRow["TransactionID"].ToString(),
                                                itemRow["BatchNo", DataRowVersion.Original].ToString(),
                                                tabOrder,
                                                itemsRecordOrder);
                                        }

                                        DataView inventoryTransactionsView = new DataView(inventoryTransactionsTable, inventoryTransactionsRowFilter, null, DataViewRowState.CurrentRows);
                                        if (inventoryTransactionsView != null && inventoryTransactionsView.Count == 1)
                                        {
                                            DataRow inventoryTransactionsRow = inventoryTransactionsView[0].Row;

                                            if (IsPurchaseCreditNoteDetailsTable)
                                            {
                                                // Fetch the inventory cost row
                                                inventoryTransactionsRowFilter = string.Format("BatchNo = '{0}' AND ItemID = '{1}' AND RelatedRecordID = '0' AND PurchaseCreditNoteTransactionID = '{2}'",
                                                    "[Default]" + item["ItemID"].ToString(),
                                                    itemRow["ItemID", DataRowVersion.Original].ToString(),
                                                    masterRow["TransactionID"].ToString());
                                                DataView inventoryCostView = new DataView(inventoryCostTable, inventoryTransactionsRowFilter, null, DataViewRowState.CurrentRows);
                                                if (inventoryCostView != null && inventoryCostView.Count > 0)
                                                {
                                                    int rowIndex = 0;

                                                    DataRow inventoryCostRow = inventoryCostView[rowIndex].Row;

                                                    while (inventoryCostRow.RowState == DataRowState.Deleted)
                                                    {
                                                        rowIndex++;
                                                        inventoryCostRow = inventoryCostView[rowIndex].Row;
                                                    }

                                                    inventoryCostRow.Delete();
                                                }
                                            }
                                            else
                                            {
                                                // Fetch the inventory cost row
                                                inventoryTransactionsRowFilter = string.Format("PurchaseInvoiceTransactionID = '{0}' AND BatchNo = '{1}'  AND ItemID = '{2}'",
                                                    masterRow["PurchaseInvoiceTransactionID"].ToString(), itemRow["BatchNo", DataRowVersion.Original].ToString(),
                                                    itemRow["ItemID", DataRowVersion.Original].ToString());
                                                DataView inventoryCostView = new DataView(inventoryCostTable, inventoryTransactionsRowFilter, null, DataViewRowState.CurrentRows);
                                                if (inventoryCostView != null && inventoryCostView.Count == 1)
                                                {
                                                    DataRow inventoryCostRow = inventoryCostView[0].Row;
                                                    inventoryCostRow["QtyIn"] = Convert.ToInt32(inventoryCostRow["QtyIn"]) + Convert.ToInt32(itemRow["Returned", DataRowVersion.Original]);
                                                }
                                            }
                                            inventoryTransactionsRow.Delete();
                                            // The deleted row will not get a new stock-out, so
                                            // this keeps the RecordOrder values of the rows after
                                            // it continuous.
                                            recordOrder--;
                                        }
                                    }
                                    else if (costingMethod == 1 || costingMethod == 2 || costingMethod == 3)
                                    {
                                        string inventoryTransactionsRowFilter = "";

                                        if (IsPurchaseCreditNoteDetailsTable)
                                        {
                                            inventoryTransactionsRowFilter = string.Format("ReferenceTransactionID = '{0}' AND BatchNo = '{1}' AND TransactionType = '1' AND TabOrder = '{2}' AND RecordOrder = '{3}'",
                                                masterRow["TransactionID"].ToString(),
                                                "[Default]" + item["ItemID"].ToString(),
                                                tabOrder,
                                                itemsRecordOrder);
                                        }
                                        else
                                        {
                                            inventoryTransactionsRowFilter = string.Format("ReferenceTransactionID = '{0}' AND BatchNo = '{1}' AND TransactionType = '1' AND TabOrder = '{2}' AND RecordOrder = '{3}'",
                                                masterRow["TransactionID"].ToString(),
                                                itemRow["BatchNo", DataRowVersion.Original].ToString(),
                                                tabOrder,
                                                itemsRecordOrder);
                                        }

                                        DataView inventoryTransactionsView = new DataView(inventoryTransactionsTable, inventoryTransactionsRowFilter, null, DataViewRowState.CurrentRows);
                                        if (inventoryTransactionsView != null && inventoryTransactionsView.Count == 1)
                                        {
                                            DataRow inventoryTransactionsRow = inventoryTransactionsView[0].Row;
                                            if (IsPurchaseCreditNoteDetailsTable)
                                            {
                                                // Fetch the inventory cost row
                                                inventoryTransactionsRowFilter = string.Format("BatchNo = '{0}' AND ItemID = '{1}' AND PurchaseCreditNoteTransactionID = '{2}'",
                                                    "[Default]" + item["ItemID"].ToString(),
                                                    itemRow["ItemID", DataRowVersion.Original].ToString(),
                                                    masterRow["TransactionID"].ToString());
                                                DataView inventoryCostView = new DataView(inventoryCostTable, inventoryTransactionsRowFilter, null, DataViewRowState.CurrentRows);
                                                if (inventoryCostView != null)
                                                {
                                                    if (inventoryCostView.Count > 0)
                                                    {
                                                        int rowIndex = 0;
                                                        DataRow inventoryCostRow = inventoryCostView[rowIndex].Row;

                                                        while (inventoryCostRow.RowState == DataRowState.Deleted)
                                                        {
                                                            rowIndex++;
                                                            inventoryCostRow = inventoryCostView[rowIndex].Row;
                                                        }

                                                        inventoryCostRow.Delete();
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Fetch the inventory cost row
                                                inventoryTransactionsRowFilter = string.Format("PurchaseInvoiceTransactionID = '{0}' AND BatchNo = '{1}'  AND ItemID = '{2}'",
                                                    masterRow["PurchaseInvoiceTransactionID"].ToString(), itemRow["BatchNo", DataRowVersion.Original].ToString(),
                                                    itemRow["ItemID", DataRowVersion.Original].ToString());
                                                DataView inventoryCostView = new DataView(inventoryCostTable, inventoryTransactionsRowFilter, null, DataViewRowState.CurrentRows);
                                                if (inventoryCostView != null && inventoryCostView.Count == 1)
                                                {
                                                    DataRow inventoryCostRow = inventoryCostView[0].Row;
                                                    inventoryCostRow["QtyIn"] = Convert.ToInt32(inventoryCostRow["QtyIn"]) + Convert.ToInt32(itemRow["Returned", DataRowVersion.Original]);
                                                }
                                            }
                                            inventoryTransactionsRow.Delete();
                                            recordOrder--;
                                        }
                                    }
                                }
                            }
                            #endregion
                            break;

                        case DataRowState.Unchanged:
                            // A row that moved up because an earlier row was deleted keeps its
                            // stock-out rows, renumbered to its new position so that they are
                            // found there later.
                            if (recordOrder != itemsRecordOrder)
                            {
                                // The filter uses the row's current values; an Unchanged row's
                                // current and Original values are the same, so this finds the rows
                                // written when the line was saved.
                                string movedRowFilter = string.Format("ReferenceTransactionID = '{0}' AND BatchNo = '{1}' AND TransactionType = '1' AND TabOrder = '{2}' AND RecordOrder = '{3}'",
                                    masterRow["TransactionID"].ToString(),
                                    IsPurchaseCreditNoteDetailsTable ? "[Default]" + itemRow["ItemID"].ToString() : itemRow["BatchNo"].ToString(),
                                    IsPurchaseCreditNoteDetailsTable ? 1 : 0,
                                    itemsRecordOrder);
                                // Select returns an array, so the matched rows can be changed
                                // inside the loop. Each changed row becomes Modified and is
                                // written by the update command, which sets RecordOrder.
                                foreach (DataRow movedRow in inventoryTransactionsTable.Select(movedRowFilter))
                                {
                                    movedRow["RecordOrder"] = recordOrder;
                                }
                            }
                            break;
                    }
                }
                #endregion
            }

            // Changes to InventoryTransactions are saved before changes to InventoryCost. The
            // Inventory quantities are then rebuilt from the cost table still held in memory.
            DbDataAdapter adapter = new OleDbDataAdapter("SELECT * FROM InventoryTransactions", (OleDbConnection)conn);
            adapter.UpdateCommand = updateCommand;
            adapter.DeleteCommand = deleteCommand;
            adapter.InsertCommand = insertCommand;

            // Only rows added, changed or deleted in memory during this call are sent.
            DataTable changes = inventoryTransactionsTable.GetChanges();
            if (changes != null)
            {
                ret = (adapter.Update(changes) > 0);
            }

            DbDataAdapter adapterInventoryCost = new OleDbDataAdapter("SELECT * FROM InventoryCost", (OleDbConnection)conn);
            adapterInventoryCost.UpdateCommand = updateCommandInventoryCost;
            adapterInventoryCost.DeleteCommand = deleteCommandInventoryCost;
            adapterInventoryCost.InsertCommand = insertCommandInventoryCost;

            DataTable changesInventoryCost = inventoryCostTable.GetChanges();

            if (changesInventoryCost != null)
            {
                // When both tables had changes, ret reflects the cost table, because it is written
                // last.
                ret = (adapterInventoryCost.Update(changesInventoryCost) > 0);
            }

            // Each Inventory batch's Qty is recalculated from the sum of QtyIn minus QtyOut. For
            // example, cost rows (10 in, 0 out) and (0 in, 4 out) give a Qty of 6.
            UpdateInventoryTableFromInventoryCost(conn, tx, inventoryCostTable);

            return ret;
        }
    }
}
