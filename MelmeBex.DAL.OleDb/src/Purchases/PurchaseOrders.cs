/*
 * Reads purchase orders and their detail lines, and writes order changes back to the database
 * through OleDb. The read methods each build one SELECT and fill a new DataTable, mostly through
 * the private ExecuteQuery helper that binds a single parameter. Update and UpdateAfterDelete open
 * a connection and a transaction, write the header rows and detail rows, and pass the detail
 * change set to ItemUpdateHelper for a quantity adjustment. They commit only when every step
 * succeeds; otherwise they roll back and rethrow. In-memory DataTables are accepted only after the
 * commit, so a failed save leaves the caller's pending changes intact.
 */
using System;
using System.Data;
using System.Data.OleDb;
using MelmeBex.DAL.Base.Purchases;

namespace MelmeBex.DAL.OleDb.Purchases
{
	/// <summary>
	/// Overrides the PurchaseOrdersBase operations for an OleDb data source; two overrides just
	/// defer to the base class.
	/// </summary>
	public class PurchaseOrders: PurchaseOrdersBase
    {

        public override DataTable GetByDate(DateTime fromDate, DateTime toDate)
        {
            // Both bounds are cut to midnight and the end moves forward one day, so the range is
            // whole days with an exclusive upper bound; a toDate late in a day becomes midnight of
            // the next day, so every purchase on that day is included.
            DateTime dtFromDate = new DateTime(fromDate.Year, fromDate.Month, fromDate.Day, 0, 0, 0);
            DateTime dtToDate = new DateTime(toDate.Year, toDate.Month, toDate.Day, 0, 0, 0); dtToDate = dtToDate.AddDays(1);

            DataTable returnDataTable = new DataTable("PurchaseOrders");
            System.Data.Common.DbConnection con = ConnectionHelper.CreateConnection();
            System.Data.Common.DbDataAdapter da = ConnectionHelper.CreateDataAdapter();
            System.Data.Common.DbCommand cmd = ConnectionHelper.CreateCommand();
            // Newest purchases come first.
            string sql = "SELECT * FROM PurchaseOrders WHERE (PurchaseDate >= @fromdate) AND (PurchaseDate < @todate) ORDER BY PurchaseDate DESC";
            cmd.Connection = con;
            cmd.CommandText = sql;
            cmd.Parameters.Add(QueryHelper.CreateInputDateTimeParam("@fromdate", "PurchaseDate", DataRowVersion.Current));
            cmd.Parameters.Add(QueryHelper.CreateInputDateTimeParam("@todate", "PurchaseDate", DataRowVersion.Current));
            // The values are set by index, so they follow the order of the two Add calls above,
            // which is also the order of the placeholders in the SQL.
            cmd.Parameters[0].Value = dtFromDate;
            cmd.Parameters[1].Value = dtToDate;
            da.SelectCommand = cmd;
            da.Fill(returnDataTable);

            return returnDataTable;
        }

        /// <summary>
        /// Saves the master rows with explicit INSERT, UPDATE and DELETE commands, then saves the
        /// detail rows and adjusts quantities, all inside one transaction; the method returns true
        /// or throws.
        /// </summary>
        public override bool Update(DataTable masterDataTable, DataTable detailsDataTable, bool IsNew)
		{
			bool returnValue = false;
            System.Data.Common.DbConnection conn = ConnectionHelper.CreateConnection();
            // The transaction spans the header writes, the detail writes and the quantity
            // adjustment, so they succeed or fail together.
            System.Data.Common.DbTransaction trans = conn.BeginTransaction();
			try
			{
				//Insert
				string sqlInsert, sqlUpdate, sqlDelete;
				sqlInsert  = "INSERT INTO PurchaseOrders (";
				sqlInsert += "TransactionID, PurchaseDate, ShipDate, ShipTo, SupplierInvNo, ";
				sqlInsert += "VendorID, PurchaseMemo, Freight, Tax, ";
				sqlInsert += "ShippingMethodID, ClosePO, RemitTo, Total) ";
				sqlInsert += "VALUES (@p1, @p2, @p3, @p4, @p5, ";
				sqlInsert += "@p6, @p7, @p8, @p9, @p10, @p11, @p12, ";
				sqlInsert += "@p13)";
				OleDbCommand myInsertCommand = new OleDbCommand(sqlInsert,(OleDbConnection)conn);
				// OleDbCommand binds parameters by position, not by name, so the Add calls must
				// stay in the same order as the placeholders in the SQL; each one maps a DataTable
				// column that the adapter reads per row.
				myInsertCommand.Parameters.Add("@p1", OleDbType.VarChar, 50, "TransactionID").SourceVersion = DataRowVersion.Current;
				myInsertCommand.Parameters.Add("@p2", OleDbType.Date, 4, "PurchaseDate").SourceVersion = DataRowVersion.Current;
				myInsertCommand.Parameters.Add("@p3", OleDbType.Date, 4, "ShipDate").SourceVersion = DataRowVersion.Current;
				myInsertCommand.Parameters.Add("@p4", OleDbType.VarChar, 200, "ShipTo").SourceVersion = DataRowVersion.Current;
				myInsertCommand.Parameters.Add("@p5", OleDbType.VarChar, 50, "SupplierInvNo").SourceVersion = DataRowVersion.Current;
				myInsertCommand.Parameters.Add("@p6", OleDbType.VarChar, 30, "VendorID").SourceVersion = DataRowVersion.Current;
				myInsertCommand.Parameters.Add("@p7", OleDbType.VarChar, 50, "PurchaseMemo").SourceVersion = DataRowVersion.Current;
				myInsertCommand.Parameters.Add("@p8", OleDbType.Double, 8, "Freight").SourceVersion = DataRowVersion.Current;
				myInsertCommand.Parameters.Add("@p9", OleDbType.Double, 8, "Tax").SourceVersion = DataRowVersion.Current;
				myInsertCommand.Parameters.Add("@p10", OleDbType.VarChar, 30, "ShippingMethodID").SourceVersion = DataRowVersion.Current;
				myInsertCommand.Parameters.Add("@p11", OleDbType.Integer, 4, "ClosePO").SourceVersion = DataRowVersion.Current;
				myInsertCommand.Parameters.Add("@p12", OleDbType.VarChar, 200, "RemitTo").SourceVersion = DataRowVersion.Current;
				myInsertCommand.Parameters.Add("@p13", OleDbType.Double, 8, "Total").SourceVersion = DataRowVersion.Current;
				// A command used on a connection with a pending transaction must have its
				// Transaction set, or OleDb refuses to run it.
				myInsertCommand.Transaction = (OleDbTransaction)trans;
                
                //Delete
                sqlDelete = "DELETE FROM PurchaseOrders WHERE TransactionID = @p1";
                OleDbCommand myDeleteCommand = new OleDbCommand(sqlDelete, (OleDbConnection)conn);
                // Deleted rows expose only their Original version, so the key must be read from
                // it.
                myDeleteCommand.Parameters.Add("@p1", OleDbType.VarChar, 50, "TransactionID").SourceVersion = DataRowVersion.Original;
                myDeleteCommand.Transaction = (OleDbTransaction)trans;

				//Update
				sqlUpdate  = "UPDATE PurchaseOrders SET PurchaseDate = @p1, ";
                sqlUpdate  += "ShipDate = @p2, ShipTo = @p3, SupplierInvNo = @p4, VendorID = @p5, ";
                sqlUpdate += "PurchaseMemo = @p6, Freight = @p7, Tax = @p8, ShippingMethodID = @p9, ";
                sqlUpdate += "ClosePO = @p10, RemitTo = @p11, Total = @p12 ";	
				sqlUpdate += "WHERE (TransactionID = @p13)";
				OleDbCommand myUpdateCommand = new OleDbCommand(sqlUpdate,(OleDbConnection)conn);
                myUpdateCommand.Parameters.Add("@p1", OleDbType.Date, 4, "PurchaseDate").SourceVersion = DataRowVersion.Current;
                myUpdateCommand.Parameters.Add("@p2", OleDbType.Date, 4, "ShipDate").SourceVersion = DataRowVersion.Current;
                myUpdateCommand.Parameters.Add("@p3", OleDbType.VarChar, 200, "ShipTo").SourceVersion = DataRowVersion.Current;
                myUpdateCommand.Parameters.Add("@p4", OleDbType.VarChar, 50, "SupplierInvNo").SourceVersion = DataRowVersion.Current;
                myUpdateCommand.Parameters.Add("@p5", OleDbType.VarChar, 30, "VendorID").SourceVersion = DataRowVersion.Current;
                myUpdateCommand.Parameters.Add("@p6", OleDbType.VarChar, 50, "PurchaseMemo").SourceVersion = DataRowVersion.Current;
                myUpdateCommand.Parameters.Add("@p7", OleDbType.Double, 8, "Freight").SourceVersion = DataRowVersion.Current;
                myUpdateCommand.Parameters.Add("@p8", OleDbType.Double, 8, "Tax").SourceVersion = DataRowVersion.Current;
                myUpdateCommand.Parameters.Add("@p9", OleDbType.VarChar, 30, "ShippingMethodID").SourceVersion = DataRowVersion.Current;
                myUpdateCommand.Parameters.Add("@p10", OleDbType.Integer, 4, "ClosePO").SourceVersion = DataRowVersion.Current;
                myUpdateCommand.Parameters.Add("@p11", OleDbType.VarChar, 200, "RemitTo").SourceVersion = DataRowVersion.Current;
                myUpdateCommand.Parameters.Add("@p12", OleDbType.Double, 8, "Total").SourceVersion = DataRowVersion.Current;
                // The WHERE key uses the Original TransactionID, so a row whose ID was edited in
                // memory still finds its stored record; this parameter is added last to match its
                // position in the SQL.
                myUpdateCommand.Parameters.Add("@p13", OleDbType.VarChar, 50, "TransactionID").SourceVersion = DataRowVersion.Original;
				myUpdateCommand.Transaction = (OleDbTransaction)trans;
				//Database Table Adapter
				string sqlStatement;
                // The adapter's Update writes each Added, Modified or Deleted row with the three
                // commands attached below; the SELECT only fills the adapter's select slot.
                sqlStatement = "SELECT TransactionID, PurchaseDate, ShipDate, ShipTo, SupplierInvNo, ";
                sqlStatement += "VendorID, PurchaseMemo, Freight, Tax, ";
                sqlStatement += "ShippingMethodID, ClosePO, RemitTo, Total FROM PurchaseOrders";
                OleDbDataAdapter tableAdapter = new OleDbDataAdapter(sqlStatement, (OleDbConnection)conn);
                tableAdapter.UpdateCommand = myUpdateCommand;
                tableAdapter.DeleteCommand = myDeleteCommand;
                tableAdapter.InsertCommand = myInsertCommand;
                // Rows keep their Added, Modified or Deleted state after the adapter writes them,
                // so a rollback leaves them pending for a retry; they are accepted after the
                // commit instead.
                tableAdapter.AcceptChangesDuringUpdate = false;

				//Update the changes to the database
				tableAdapter.Update(masterDataTable);

				if (detailsDataTable != null)
				{
					// The change set is captured before the details are written, so the quantity
					// adjustment works from the rows as they stood when Update was called.
					DataTable dt =  detailsDataTable.GetChanges();
                    // If this returns false, quantities are left alone and the detail rows keep
                    // their pending state, but the transaction still commits below.
                    if (QueryHelper.UpdateTable(conn, trans, detailsDataTable, "PurchaseOrderDetails"))
                    {
                        if (dt != null)
                        {
                            // Uses the same flags and quantity column name as UpdateAfterDelete.
                            MelmeBex.DAL.OleDb.Common.ItemUpdateHelper.UpdateItemsQuantitiesForPurchase(dt, conn, trans, true, false, true, false, "Quantity");
                        }
                        detailsDataTable.AcceptChanges();
                    }
				}
				trans.Commit();
				// Accepting only after the commit keeps the master rows pending if any earlier
				// step throws.
				masterDataTable.AcceptChanges();
				returnValue = true;

			} 
			catch
			{
				// Undoes the header and detail writes; the rethrow means callers get the exception
				// rather than false.
				trans.Rollback();
				returnValue = false;
				throw;
			}
			return returnValue;
		}
		
        public override bool UpdateAfterDelete(DataTable masterDataTable, DataTable detailsDataTable, string transactionID)
        {
            bool returnValue = false;
            System.Data.Common.DbConnection conn = ConnectionHelper.CreateConnection();
            System.Data.Common.DbTransaction trans = conn.BeginTransaction();
            try
            {
                // Marking the lines deleted makes GetChanges below return them as Deleted rows for
                // the stock adjustment. Select gives a copy of the rows, as an unsaved line leaves
                // the table when it is deleted.
                if (detailsDataTable != null)
                {
                    foreach (DataRow dr in detailsDataTable.Select())
                    {
                        dr.Delete();
                    }
                }
                // This SQL removes the header row only; the detail lines are only marked deleted
                // in memory above and passed on for the quantity adjustment.
                using (System.Data.Common.DbCommand cmd = conn.CreateCommand())
                {
                    cmd.Transaction = trans;
                    cmd.CommandText = "DELETE FROM PurchaseOrders WHERE TransactionID = @p1";
                    System.Data.Common.DbParameter param = cmd.CreateParameter();
                    param.ParameterName = "@p1";
                    // A null ID becomes an empty string, which matches only a header stored with
                    // an empty TransactionID.
                    param.Value = transactionID ?? "";
                    cmd.Parameters.Add(param);
                    cmd.ExecuteNonQuery();
                }//using System.Data.Common.DbCommand

                if (detailsDataTable != null)
                {
                    // After the deletes above, this returns the marked lines as Deleted rows, or
                    // null when the table had no rows.
                    DataTable dt = detailsDataTable.GetChanges();
                    if (dt != null)
                    {
                        MelmeBex.DAL.OleDb.Common.ItemUpdateHelper.UpdateItemsQuantitiesForPurchase(dt, conn, trans, true, false, true, false, "Quantity");
                    }
                }
                trans.Commit();
                // The detail table is not accepted here, so its lines stay marked Deleted after
                // the commit.
                masterDataTable.AcceptChanges();
                returnValue = true;

            }
            catch
            {
                trans.Rollback();
                returnValue = false;
                throw;
            }
            return returnValue;
        }        
        /// <summary>
        /// Defers entirely to the base class.
        /// </summary>
        public override bool Update(DataTable masterDataTable, DataTable detailsDataTable, string userID)
        {            
            return base.Update(masterDataTable, detailsDataTable, userID);
        }

        public override DataTable GetByVendorID(string vendorID)
        {
            // Matches the vendor ID anywhere in the stored value and keeps only open orders, where
            // ClosePO is 0 or NULL, oldest first within each vendor.
            string o_sql = "SELECT * FROM PurchaseOrders " +
                "WHERE PurchaseOrders.VendorID LIKE @vendorid AND ((PurchaseOrders.ClosePO = 0) OR (PurchaseOrders.ClosePO IS NULL)) " +
                "ORDER BY PurchaseOrders.VendorID, PurchaseDate ASC";

            // A vendorID of "AB" becomes "%AB%"; a null vendorID concatenates to "%%", which
            // matches every non-null VendorID.
            return ExecuteQuery(o_sql, "PurchaseOrders", "@vendorid", "%" + vendorID + "%");
        }

        public override DataTable GetByVendorIDForSearch(string vendorID)
        {
            // Unlike GetByVendorID, closed orders are included, and the newest come first within
            // each vendor.
            string o_sql = "SELECT * FROM PurchaseOrders WHERE VendorID LIKE @vendorid ORDER BY VendorID, PurchaseDate DESC";
            return ExecuteQuery(o_sql, "PurchaseOrders", "@vendorid", "%" + vendorID + "%");
        }

        public override DataTable GetByTransactionID(string transactionID)
        {
            string o_sql = "SELECT * FROM PurchaseOrders WHERE TransactionID = @transactionid";
            return ExecuteQuery(o_sql, "PurchaseOrders", "@transactionid", transactionID);
        }

        public override DataTable GetByOrderID(int orderID)
        {
            // The integer is placed straight into the SQL text and run through
            // QueryHelper.ExecuteQuery rather than the private helper below.
            string o_sql = "SELECT * FROM PurchaseOrders WHERE PurchaseOrderID = " + orderID;
            return QueryHelper.ExecuteQuery(o_sql, "PurchaseOrders");
        }

        public override bool DeleteOrder(string transactionID)
        {
            // Defers entirely to the base class.
            return base.DeleteOrder(transactionID);
        }

        public override DataTable GetDetails(string transactionID)
        {
            string o_sql = "SELECT * FROM PurchaseOrderDetails WHERE TransactionID = @transactionid";
            // Returns the detail lines for one order, in whatever order the database gives them.
            return ExecuteQuery(o_sql, "PurchaseOrderDetails", "@transactionid", transactionID);
        }

        /// <summary>
        /// Runs a SELECT with exactly one parameter and returns the rows in a new table named
        /// tableName; the adapter opens and closes the connection itself if it is closed.
        /// </summary>
        private DataTable ExecuteQuery(string sql, string tableName, string paramName, string paramValue)
        {
            DataTable returnDataTable = new DataTable(tableName);
            System.Data.Common.DbConnection con = ConnectionHelper.CreateConnection();
            System.Data.Common.DbDataAdapter da = ConnectionHelper.CreateDataAdapter();
            System.Data.Common.DbCommand cmd = ConnectionHelper.CreateCommand();
            cmd.Connection = con;
            cmd.CommandText = sql;
            System.Data.Common.DbParameter param = cmd.CreateParameter();
            param.ParameterName = paramName;
            // A null value becomes an empty string, so an equality lookup with null matches only
            // empty IDs.
            param.Value = paramValue ?? "";
            cmd.Parameters.Add(param);
            da.SelectCommand = cmd;
            da.Fill(returnDataTable);

            return returnDataTable;
        }
    }
}
