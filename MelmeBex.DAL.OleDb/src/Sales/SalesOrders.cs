/*
 * Reads and writes sale orders and their detail lines through OleDb. The read methods either run a
 * parameterised date-range query or embed quoted literal values, and each returns a filled
 * DataTable. Saving writes the changed master rows through a data adapter, then the detail rows,
 * then adjusts item stock from the changed details and recomputes the order's status, all on one
 * connection and transaction that commits or rolls back as a unit. Deleting removes the master
 * record and passes the order's detail lines, marked deleted, to the stock update in one
 * transaction; meanwhile the activeTransaction field makes GetDetails read inside that
 * transaction. Master rows are accepted only after a commit, so a failure leaves the caller's
 * master table with its changes still pending.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using MelmeBex.DAL.Base.Sales;
using MelmeBex.DAL.OleDb.Common;


namespace MelmeBex.DAL.OleDb.Sales
{
    /// <summary>
    /// Implements SalesOrdersBase for OleDb; its one field, activeTransaction, is the only state
    /// shared between methods and links DeleteOrder to GetDetails.
    /// </summary>
    public class SalesOrders : SalesOrdersBase
    {
        /// <summary>
        /// Set only while DeleteOrder runs, so that GetDetails reads inside the open delete
        /// transaction.
        /// </summary>
        private DbTransaction activeTransaction;

        /// <summary>
        /// Returns the SaleOrders rows dated from the start of fromDate's day up to, but not
        /// including, the start of the day after toDate, newest first; the time parts of both
        /// arguments are ignored.
        /// </summary>
        public override DataTable GetByDate(DateTime fromDate, DateTime toDate)
        {
            // The start is truncated to midnight, so a fromDate of 1 March 09:15 becomes 1 March
            // 00:00 and earlier orders that day are still included.
            DateTime myFromDate = new DateTime(fromDate.Year, fromDate.Month, fromDate.Day, 0, 0, 0);
            // The end date is moved to midnight of the next day, so the whole last day is
            // included. For example, a toDate of 5 March 14:30 becomes 6 March 00:00.
            DateTime myToDate = new DateTime(toDate.Year, toDate.Month, toDate.Day, 0, 0, 0);
            myToDate = myToDate.AddDays(1);

            DataTable dt = new DataTable("SaleOrders");
            DbConnection cn = ConnectionHelper.CreateConnection();
            DbDataAdapter da = ConnectionHelper.CreateDataAdapter();

            DbCommand cmd = ConnectionHelper.CreateCommand();
            string query = "SELECT * FROM SaleOrders WHERE (SaleOrderDate >= @fromdate) " +
                        "AND (SaleOrderDate < @todate) " +
                        "ORDER BY SaleOrderDate DESC";
            cmd.Connection = cn;
            cmd.CommandText = query;

            // The parameters are bound by position, so their order must match the placeholder
            // order in the query.
            cmd.Parameters.Add(QueryHelper.CreateInputDateTimeParam(
                "@fromdate", "SaleOrderDate", DataRowVersion.Current));
            cmd.Parameters.Add(QueryHelper.CreateInputDateTimeParam(
                "@todate", "SaleOrderDate", DataRowVersion.Current));

            // Values are set by index after both parameters exist, so index 0 must hold the lower
            // bound and index 1 the upper bound; a fromDate later than toDate gives an empty
            // result.
            cmd.Parameters[0].Value = myFromDate;
            cmd.Parameters[1].Value = myToDate;

            da.SelectCommand = cmd;
            // With no matching orders, an empty table named SaleOrders is returned.
            da.Fill(dt);
            return dt;
        }

        public override DataTable GetByCustomerID(string customerID)
        {
            // The ID is embedded as a quoted literal with each single quote doubled, so ab'c
            // becomes 'ab''c'; a null ID becomes an empty string and matches only rows whose
            // CustomerID is empty.
            string query = "SELECT * FROM SaleOrders WHERE CustomerID = '" + (customerID ?? "").Replace("'", "''") + "'";
            return QueryHelper.ExecuteQuery(query, "SaleOrders");
        }

        /// <summary>
        /// Saves master rows, detail rows, item stock and order status in one transaction; any
        /// failure rolls back everything and rethrows.
        /// </summary>
        public override bool Update(DataRow currentMasterRow, DataTable masterDataTable, 
            DataTable detailsDataTable, string userID)
        {
            bool updated = false;
            DbConnection cn = ConnectionHelper.CreateConnection();
            // BeginTransaction needs an open connection, so CreateConnection must return one that
            // is already open; every command below is bound to this transaction.
            DbTransaction tr = cn.BeginTransaction();

            try
            {
                string queryInsert = "INSERT INTO SaleOrders (" +
                        "TransactionID, SaleOrderDate, CustomerPO, ShipVia,  Terms, SalesRepID, SalesTax, Freight,  BillingAddress, ShippingAddress, DeliveryDate, CustomerID,  SaleMemo, ShippingMethodID, ShipDate, Amount,  SaleQuoteNo,CloseSO, HasInvoices)" +
            "VALUES (" +
                "@p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10," +
                "@p11, @p12, @p13, @p14, @p15, @p16, @p17, @p18, @p19)";
                // OleDb binds parameters by position, not by name, so the Add order must match the
                // column order in the statement.
                OleDbCommand InsertCommand = new OleDbCommand(queryInsert, (OleDbConnection)cn);
                // OleDb rejects a command on a connection with a pending transaction unless the
                // command's Transaction is set, so each of the three adapter commands is given tr.
                InsertCommand.Transaction = (OleDbTransaction)tr;
                InsertCommand.Parameters.Add("@p1", OleDbType.VarChar, 50, "TransactionID").SourceVersion = DataRowVersion.Current;
                InsertCommand.Parameters.Add("@p2", OleDbType.Date, 4, "SaleOrderDate").SourceVersion = DataRowVersion.Current;
                InsertCommand.Parameters.Add("@p3", OleDbType.Integer, 4, "CustomerPO").SourceVersion = DataRowVersion.Current;
                InsertCommand.Parameters.Add("@p4", OleDbType.VarChar, 30, "ShipVia").SourceVersion = DataRowVersion.Current;
                InsertCommand.Parameters.Add("@p5", OleDbType.VarChar, 50, "Terms").SourceVersion = DataRowVersion.Current;
                InsertCommand.Parameters.Add("@p6", OleDbType.VarChar, 50, "SalesRepID").SourceVersion = DataRowVersion.Current;
                InsertCommand.Parameters.Add("@p7", OleDbType.Double, 8, "SalesTax").SourceVersion = DataRowVersion.Current;
                InsertCommand.Parameters.Add("@p8", OleDbType.Double, 8, "Freight").SourceVersion = DataRowVersion.Current;
                InsertCommand.Parameters.Add("@p9", OleDbType.VarChar, 200, "BillingAddress").SourceVersion = DataRowVersion.Current;
                InsertCommand.Parameters.Add("@p10", OleDbType.VarChar, 200, "ShippingAddress").SourceVersion = DataRowVersion.Current;
                InsertCommand.Parameters.Add("@p11", OleDbType.Date, 4, "DeliveryDate").SourceVersion = DataRowVersion.Current;
                InsertCommand.Parameters.Add("@p12", OleDbType.VarChar, 50, "CustomerID").SourceVersion = DataRowVersion.Current;
                InsertCommand.Parameters.Add("@p13", OleDbType.VarChar, 50, "SaleMemo").SourceVersion = DataRowVersion.Current;
                InsertCommand.Parameters.Add("@p14", OleDbType.VarChar, 50, "ShippingMethodID").SourceVersion = DataRowVersion.Current;
                InsertCommand.Parameters.Add("@p15", OleDbType.Date, 4, "ShipDate").SourceVersion = DataRowVersion.Current;
                InsertCommand.Parameters.Add("@p16", OleDbType.Double, 8, "Amount").SourceVersion = DataRowVersion.Current;
                InsertCommand.Parameters.Add("@p17", OleDbType.Integer, 4, "SaleQuoteNo").SourceVersion = DataRowVersion.Current;
                InsertCommand.Parameters.Add("@p18", OleDbType.Integer, 4, "CloseSO").SourceVersion = DataRowVersion.Current;
                InsertCommand.Parameters.Add("@p19", OleDbType.Integer, 4, "HasInvoices").SourceVersion = DataRowVersion.Current;


                // TransactionID is the key here, so it takes the last placeholder and the @p
                // numbers shift by one against the insert; the Add calls below follow this
                // statement's order, not the insert's.
                string queryUpdate = "UPDATE SaleOrders SET " +
                         " SaleOrderDate = @p1, CustomerPO = @p2, ShipVia = @p3,  Terms = @p4, " +
                         "SalesRepID = @p5, SalesTax = @p6, Freight = @p7,  BillingAddress = @p8, " +
                         "ShippingAddress = @p9, DeliveryDate = @p10, CustomerID = @p11,  SaleMemo = @p12, " +
                         "ShippingMethodID = @p13, ShipDate = @p14, Amount = @p15,  SaleQuoteNo = @p16, " +
                        "CloseSO = @p17, HasInvoices = @p18 WHERE " +
                        "TransactionID = @p19";

                OleDbCommand UpdateCommand = new OleDbCommand(queryUpdate, (OleDbConnection)cn);
                UpdateCommand.Transaction = (OleDbTransaction)tr;
                UpdateCommand.Parameters.Add("@p1", OleDbType.Date, 4, "SaleOrderDate").SourceVersion = DataRowVersion.Current;
                UpdateCommand.Parameters.Add("@p2", OleDbType.Integer, 4, "CustomerPO").SourceVersion = DataRowVersion.Current;
                UpdateCommand.Parameters.Add("@p3", OleDbType.VarChar, 30, "ShipVia").SourceVersion = DataRowVersion.Current;
                UpdateCommand.Parameters.Add("@p4", OleDbType.VarChar, 50, "Terms").SourceVersion = DataRowVersion.Current;
                UpdateCommand.Parameters.Add("@p5", OleDbType.VarChar, 50, "SalesRepID").SourceVersion = DataRowVersion.Current;
                UpdateCommand.Parameters.Add("@p6", OleDbType.Double, 8, "SalesTax").SourceVersion = DataRowVersion.Current;
                UpdateCommand.Parameters.Add("@p7", OleDbType.Double, 8, "Freight").SourceVersion = DataRowVersion.Current;
                UpdateCommand.Parameters.Add("@p8", OleDbType.VarChar, 200, "BillingAddress").SourceVersion = DataRowVersion.Current;
                UpdateCommand.Parameters.Add("@p9", OleDbType.VarChar, 200, "ShippingAddress").SourceVersion = DataRowVersion.Current;
                UpdateCommand.Parameters.Add("@p10", OleDbType.Date, 4, "DeliveryDate").SourceVersion = DataRowVersion.Current;
                UpdateCommand.Parameters.Add("@p11", OleDbType.VarChar, 50, "CustomerID").SourceVersion = DataRowVersion.Current;
                UpdateCommand.Parameters.Add("@p12", OleDbType.VarChar, 50, "SaleMemo").SourceVersion = DataRowVersion.Current;
                UpdateCommand.Parameters.Add("@p13", OleDbType.VarChar, 50, "ShippingMethodID").SourceVersion = DataRowVersion.Current;
                UpdateCommand.Parameters.Add("@p14", OleDbType.Date, 4, "ShipDate").SourceVersion = DataRowVersion.Current;
                UpdateCommand.Parameters.Add("@p15", OleDbType.Double, 8, "Amount").SourceVersion = DataRowVersion.Current;
                UpdateCommand.Parameters.Add("@p16", OleDbType.Integer, 4, "SaleQuoteNo").SourceVersion = DataRowVersion.Current;
                UpdateCommand.Parameters.Add("@p17", OleDbType.Integer, 4, "CloseSO").SourceVersion = DataRowVersion.Current;
                UpdateCommand.Parameters.Add("@p18", OleDbType.Integer, 4, "HasInvoices").SourceVersion = DataRowVersion.Current;
                // The Original version is used so that a row whose TransactionID was edited still
                // finds its stored record.
                UpdateCommand.Parameters.Add("@p19", OleDbType.VarChar, 50, "TransactionID").SourceVersion = DataRowVersion.Original;

                string queryDelete = "DELETE FROM SaleOrders WHERE " +
                        "TransactionID = @p1";

                OleDbCommand DeleteCommand = new OleDbCommand(queryDelete, (OleDbConnection)cn);
                DeleteCommand.Transaction = (OleDbTransaction)tr;
                // A Deleted row keeps only its Original version, so the key must come from it;
                // reading the Current version of a deleted row throws.
                DeleteCommand.Parameters.Add("@p1", OleDbType.VarChar, 50, "TransactionID").SourceVersion = DataRowVersion.Original;
                

                // Update never runs this select text; for each changed row the adapter picks the
                // insert, update or delete command by its RowState and skips Unchanged rows.
                OleDbDataAdapter da = new OleDbDataAdapter("SELECT * FROM SaleOrders", (OleDbConnection)cn);
                using (da)
                {
                    da.InsertCommand = InsertCommand;
                    da.DeleteCommand = DeleteCommand;
                    da.UpdateCommand = UpdateCommand;
                    // With this off, rows keep their Added, Modified or Deleted state after their
                    // command runs, instead of being accepted one by one as each succeeds.
                    da.AcceptChangesDuringUpdate = false;
                    // Every changed row of masterDataTable is written, not just currentMasterRow;
                    // an update or delete that affects no rows raises DBConcurrencyException,
                    // which reaches the catch and rolls back.
                    da.Update(masterDataTable);
                }

                // With no details table, only the master rows are saved and neither stock nor
                // status is touched.
                if (detailsDataTable != null)
                {
                    // Changes are captured before UpdateTable, because a successful update may
                    // accept changes and empty the set used for the stock update.
                    DataTable changedDetails = detailsDataTable.GetChanges();
                    // If UpdateTable returns false, the stock and status steps are skipped, but
                    // the transaction still commits the master changes below.
                    if (QueryHelper.UpdateTable(cn, tr, detailsDataTable, "SaleOrderDetails"))
                    {
                        if (changedDetails != null) {
                            // Stock is adjusted only from detail rows that changed, inside the
                            // same transaction.
                            ItemUpdateHelper.UpdateItemsFromSaleOrder(changedDetails, cn, tr);
                        }

                        // The status is recomputed for the order named by currentMasterRow, after
                        // its details and stock have been written in the same transaction.
                        SaleOrderStatusUpdateHelper.UpdateStatus(cn, tr, currentMasterRow["TransactionID"].ToString(), false);
                        // Details are accepted only after the status update; the master table is
                        // accepted only after Commit, so a rollback leaves both tables with
                        // pending changes.
                        detailsDataTable.AcceptChanges();                    
                    }
                }
                tr.Commit();
                masterDataTable.AcceptChanges();
                updated = true;
            }
            catch
            {
                updated = false;
                // Rollback undoes the master, detail, stock and status writes together; the bare
                // throw keeps the original exception and its stack trace.
                tr.Rollback();
                throw ;
            }
            // Every failure rethrows, so a normal return always carries true.
            return updated;
        }

        public override DataTable GetDetails(string transactionID)
        {
            // Uses the same quoting as GetByCustomerID: single quotes are doubled and a null ID
            // becomes an empty string.
            string query = "SELECT * FROM SaleOrderDetails WHERE TransactionID = '" + (transactionID ?? "").Replace("'", "''") + "'";
            // Runs inside activeTransaction when one is set.
            return QueryHelper.ExecuteQuery(query, "SaleOrderDetails", activeTransaction);
        }

        /// <summary>
        /// Runs the same single-transaction save as the four-argument Update.
        /// </summary>
        public override bool Update(DataRow currentMasterRow, DataTable masterDataTable, 
            DataTable detailsDataTable)
        {
            // Passes an empty user ID.
            return Update(currentMasterRow, masterDataTable, detailsDataTable, "");
        }


        public override DataTable GetByOrderID(int orderID)
        {
            // The integer is appended without quotes, so SaleOrderID is compared as a number.
            string query = "SELECT * FROM SaleOrders WHERE SaleOrderID = " + orderID.ToString();
            return QueryHelper.ExecuteQuery(query, "SaleOrders");
        }


        /// <summary>
        /// Deletes the SaleOrders row for transactionID and passes that order's detail lines,
        /// marked deleted, to the stock update, all in one transaction.
        /// </summary>
        public override bool DeleteOrder(string transactionID, DataTable masterDataTable)
        {
            bool deleted = false;
            DbConnection cn = ConnectionHelper.CreateConnection();
            DbTransaction tr = cn.BeginTransaction();
            // Stored so that GetDetails runs inside this transaction; it is cleared on both commit
            // and rollback.
            activeTransaction = tr;
            try
            {
                // Details are read before the master row is deleted, and through
                // activeTransaction, so the read shares the transaction with the writes that
                // follow.
                DataTable details = this.GetDetails(transactionID);

                foreach (DataRow row in details.Rows)
                {
                    // Marking the rows Deleted lets the stock update see them as removed lines; no
                    // SaleOrderDetails rows are deleted here.
                    row.Delete();
                }

                using (DbCommand cmd = cn.CreateCommand())
                {
                    cmd.Transaction = tr;

                    // The parameter is positional (?), and a null ID becomes an empty string.
                    cmd.CommandText = "DELETE FROM SaleOrders WHERE TransactionID = ?";
                    DbParameter idParam = cmd.CreateParameter();
                    idParam.Value = transactionID ?? "";
                    cmd.Parameters.Add(idParam);
                    // The affected-row count is not checked, so an ID that matches no order
                    // deletes nothing and the method carries on.
                    cmd.ExecuteNonQuery();
                }

                if (details != null)
                {
                    // GetChanges returns null when the order has no detail lines, because then no
                    // row was marked Deleted; for an order with three lines it returns those three
                    // Deleted rows.
                    DataTable changedDetails = details.GetChanges();
                    
                    if (changedDetails != null)
                    {
                        // The whole details table, with its rows in Deleted state, is passed to
                        // the stock update.
                        ItemUpdateHelper.UpdateItemsFromSaleOrder(details, cn, tr);
                    }
                }
                tr.Commit();
                // Only this order's row is accepted, so other pending edits in the master table
                // stay pending; the row is not removed from it here.
                foreach (DataRow row in masterDataTable.Select("TransactionID = '" + (transactionID ?? "").Replace("'", "''") + "'", null, DataViewRowState.CurrentRows | DataViewRowState.Deleted))
                {
                    // AcceptChanges on a row the caller already marked Deleted removes it from the
                    // table; on an Unchanged or Modified row it keeps the row and makes its
                    // current values the new original ones.
                    row.AcceptChanges();
                }
                deleted = true;
                // The field is cleared once the work is done, so later GetDetails calls run
                // outside any transaction.
                activeTransaction = null;
            }
            catch
            {
                deleted = false;
                // Rollback restores the order record and the stock; the rows in masterDataTable
                // are left unaccepted.
                tr.Rollback();
                activeTransaction = null;
                throw;
            }

            return deleted;
        }
    }
}
