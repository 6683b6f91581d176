/*
 * Reads and writes sales credit notes through OleDb and keeps the stock ledger in step with them.
 * Read methods put an escaped value in place of a quoted placeholder in the SQL text and run it
 * through QueryHelper. Delete and Update each open one transaction. Inside it they call DoStockIn
 * to reverse or rebuild the InventoryTransactions and InventoryCost rows, write the detail tables,
 * adjust Returned counts on invoice or order lines, and move AppliedCreditAmount and NetDueAmount
 * on the linked invoice. DoStockIn finishes by recomputing Inventory.Qty per batch from
 * InventoryCost.
 */
using System;
using System.Data;
using System.Data.OleDb;
using MelmeBex.DAL.Base.Sales;
using System.Data.Common;
using System.Configuration.Provider;
using System.Collections.Generic;
using MelmeBex.DAL.OleDb.Common;
using System.Data.SqlTypes;

namespace MelmeBex.DAL.OleDb.Sales 
{
	/// <summary>
	/// Summary description for SalesCreditNotes.
	/// </summary>

	public class SalesCreditNotes : SalesCreditNotesBase
	{
        /// <summary>
        /// Set only by Delete, from just after its transaction begins until it commits or rolls
        /// back. GetApplyToInvoiceDetails and GetApplyToSalesDetails pass it to
        /// QueryHelper.ExecuteQuery, so their reads run inside Delete's transaction. At any other
        /// time it is null.
        /// </summary>
        private DbTransaction activeTransaction = null;

		/// <summary>
		/// Escape single quotes in a value that is placed inside a SQL string literal
		/// </summary>
		/// <param name="value">Value</param>
		/// <returns>Escaped value</returns>
		private static string EscapeSqlValue(string value)
		{
			// Doubles each single quote so the value cannot close the surrounding literal, e.g.
			// it's becomes it''s. Callers then use String.Replace, which drops the placeholder
			// when the new value is null.
			return value == null ? null : value.Replace("'", "''");
		}

		#region "Create New DS"
		/// <summary>
		/// Create new typed dataset that contains SaleCreditNotes and SaleCreditNoteDetails
		/// Just table structure only, no records
		/// </summary>
		/// <returns>A typed dataset that contain two datatables: SaleCreditNotes and SaleCreditNoteDetails</returns>
		public override DataTable CreateNew()
		{
			
			// Adds nothing to the base implementation.
			return base.CreateNew();
		}
		#endregion

		#region "Get/Find - SaleCreditNotes/SaleCreditNoteDetails Records"
		/// <summary>
		/// Get All SaleCreditNotes/SaleCreditNoteDetails Records by Date
		/// </summary>
		/// <param name="fromDate">From Date</param>
		/// <param name="toDate">To Date</param>
		/// <returns>DataTable contains records</returns>
		public override DataTable GetByDate(DateTime fromDate, DateTime toDate)
		{

			// Both bounds drop their time of day. For example, a fromDate of day D at 14:30
			// becomes D 00:00.
			DateTime from = new DateTime(fromDate.Year, fromDate.Month, fromDate.Day, 0, 0, 0);
			DateTime to = new DateTime(toDate.Year, toDate.Month, toDate.Day, 0, 0, 0);
			// Moving the upper bound to the next midnight lets the query's half-open range, >=
			// from and < to, include every time on toDate. A toDate of day E at 09:00 becomes E+1
			// 00:00, so a note at E 23:59 is returned.
			to = to.AddDays(1);

			DataTable dt = new DataTable("SaleCreditNotes");
			DbConnection cnn = ConnectionHelper.CreateConnection();
			DbDataAdapter da = ConnectionHelper.CreateDataAdapter();

            DbCommand cmd = ConnectionHelper.CreateCommand();
			// Results are sorted newest first.
			string Comd = "SELECT * " +
				"FROM SaleCreditNotes WHERE (SaleCreditNoteDate >= @fromdate) AND (SaleCreditNoteDate < @todate) " +
				"ORDER BY SaleCreditNoteDate DESC";


			cmd.Connection = cnn;
			cmd.CommandText = Comd;
			// OleDb binds parameters by position, so they must be added in the order @fromdate and
			// @todate appear in the text. The same rule governs every command built in this class.
			cmd.Parameters.Add(QueryHelper.CreateInputDateTimeParam("@fromdate", "SaleCreditNoteDate", DataRowVersion.Current));
			cmd.Parameters.Add(QueryHelper.CreateInputDateTimeParam("@todate", "SaleCreditNoteDate", DataRowVersion.Current));

			cmd.Parameters[0].Value = from;
			cmd.Parameters[1].Value = to;

			da.SelectCommand = cmd;
			// Fill opens the connection when it is closed and restores that state afterwards.
			da.Fill(dt);
			return dt;
		}
		/// <summary>
		/// Get All SaleCreditNotes/SaleCreditNoteDetails Records associated to that Customer
		/// </summary>
		/// <param name="customerID">customerID</param>
		/// <returns>DataTable contains records</returns>
		public override DataTable GetByCustomerID(string customerID)
		{

			// The placeholder sits inside the quotes and is replaced as text, not bound as a
			// parameter. The escaped value therefore stays within the literal.
			const string comd = "SELECT * " +
				"FROM SaleCreditNotes WHERE CustomerID = '@customerID'";
			string cmdText = comd.Replace("@customerID", EscapeSqlValue(customerID));
			return QueryHelper.ExecuteQuery(cmdText, "SaleCreditNotes");

		}

		#endregion

		#region "Delete SaleCreditNotes/SaleCreditNoteDetails Records"
		/// <summary>
		/// Delete Individual SaleCreditNotes Records 
		/// </summary>
		/// <param name="masterRow">Current Row</param>
		/// <returns>true, if success</returns>
		public override bool Delete(DataRow masterRow, DataTable masterDataTable, String userID)
		{

			// The order matters. Detail lines are read inside the transaction, stock is reversed
			// for each table, and the detail rows are marked deleted. The master row is deleted by
			// its Original TransactionID. Finally the deleted invoice lines drive the item,
			// Returned and invoice-amount reversals. masterRow is read through its Original
			// version, and UpdateSaleInvoiceTable subtracts only when its RowState is Deleted.
			bool ret = false;
			DbConnection connection = ConnectionHelper.CreateConnection();
			DbTransaction Transaction = connection.BeginTransaction();
            activeTransaction = Transaction;
			try
			{
				// Both reads happen after activeTransaction is set, so they see the database as
				// this transaction sees it.
				DataTable appfromsalesDataTable = GetApplyToSalesDetails(masterRow["TransactionID", DataRowVersion.Original].ToString());
				DataTable appforinvoicesDataTable = GetApplyToInvoiceDetails(masterRow["TransactionID", DataRowVersion.Original].ToString());

				if(appforinvoicesDataTable != null)
				{
					// With IsDeleted, DoStockIn matches every ledger row whose
					// ReferenceTransactionID equals this note's TransactionID, whatever its
					// TabOrder. When the invoice table has rows, this call already removes the
					// movements of both tables. The second call rereads the ledger and finds none
					// left.
					DoStockIn(connection, Transaction, appforinvoicesDataTable, userID, false, true, false, masterRow);
				}

				// Marking the rows deleted makes GetChanges below return them. No adapter update
				// is run on these tables in this method.
				foreach (DataRow r in appforinvoicesDataTable.Rows)
				{
					r.Delete();
				}
				if(appfromsalesDataTable != null)
				{
					DoStockIn(connection, Transaction, appfromsalesDataTable, userID, false, true, true, masterRow);
				}
				foreach (DataRow r in appfromsalesDataTable.Rows)
				{
					r.Delete();
				}

				using (DbCommand cmd = connection.CreateCommand())
				{
					cmd.Transaction = Transaction;
					cmd.CommandText = "DELETE FROM SaleCreditNotes WHERE TransactionID = '" + EscapeSqlValue(masterRow["TransactionID", DataRowVersion.Original].ToString()) + "'";
					cmd.ExecuteNonQuery();
				}	

				if(appforinvoicesDataTable != null)
				{
					// GetChanges holds only the rows just marked deleted, or is null when the
					// table had none. Each such row still exposes its Original values.
					DataTable dactlChgs = appforinvoicesDataTable.GetChanges();
					if(dactlChgs != null)
					{
						ItemUpdateHelper.UpdateItemsFromApplyToInvoices(dactlChgs, connection, Transaction);
						// Subtracts each deleted line's original Returned from the invoice or
						// order line it was counted against.
						UpdateSaleInvoiceDetailsForReturnedQty(connection, Transaction, dactlChgs, masterRow["SaleInvoiceTransactionID", DataRowVersion.Original].ToString());
						UpdateSaleInvoiceTable(connection, Transaction, masterRow, true);
					}
				}	
				if(appfromsalesDataTable != null)
				{
					DataTable dactlChgs = appfromsalesDataTable.GetChanges();
					if(dactlChgs != null)
					{						
						ItemUpdateHelper.UpdateItemsFromApplyToSales(dactlChgs, connection, Transaction);
					}
				}				
				Transaction.Commit();
				// Runs only after the commit succeeds, removing the deleted master rows from the
				// table.
				masterDataTable.AcceptChanges();
				ret = true;
                activeTransaction = null;
			}
			catch
			{
				ret = false;
				// Rollback undoes every database step above. RejectChanges restores the master
				// table's rows, and the exception is rethrown, so false is never actually returned
				// from this path.
				Transaction.Rollback();
				masterDataTable.RejectChanges();
                activeTransaction = null;
				throw;
			}

			return ret;
		}
		/// <summary>
		/// Update SaleInvoiceDetails - Reduce 'Returned Qty'
		/// </summary>
		/// <param name="conn">Connection</param>
		/// <param name="tx">Transaction</param>
		/// <param name="dt">DataTable</param>
		/// <param name="siTxID">SaleInvoice's Transaction ID</param>
		/// <returns>true, if success</returns>
		private bool UpdateSaleInvoiceDetailsForReturnedQty(DbConnection conn, DbTransaction tx, DataTable dt, string siTxID)
		{
			// Undoes a return count. For each row, read through its Original version, the row's
			// Returned is subtracted from the matching line of the invoice whose TransactionID is
			// siTxID. The matching line is in ApplyForSaleOrderDetails when FromSaleOrder is 1,
			// otherwise in SaleInvoiceDetails. For example, an original Returned of 3 takes a
			// stored Returned of 5 down to 2. A null Returned counts as 0 and leaves the line
			// unchanged.
			bool ret = false;
			DbCommand cmd = conn.CreateCommand();
			string comd1, comd2;
			int retQty;
			// One command is reused for every row, with only its text changing, and it is disposed
			// after the loop.
			using (cmd)
			{	
				comd1 = "UPDATE ApplyForSaleOrderDetails SET Returned = Returned - {0} " +
					"WHERE TransactionID = '{1}' AND ItemID = '{2}'";
				comd2 = "UPDATE SaleInvoiceDetails SET Returned = Returned - {0} " +
					"WHERE TransactionID = '{1}' AND ItemID = '{2}'";

				cmd.Transaction = tx;
				foreach(DataRow r in dt.Rows)
				{
					retQty = 0;
					if(r["Returned", DataRowVersion.Original] != System.DBNull.Value)
					{
						retQty = Convert.ToInt32(r["Returned", DataRowVersion.Original]);
					}

					if(r["FromSaleOrder", DataRowVersion.Original] != System.DBNull.Value && Convert.ToInt32(r["FromSaleOrder", DataRowVersion.Original]) == 1)
					{
						// retQty is an int, so it is formatted as a plain number. The two ids are
						// escaped before going into their quoted slots.
						cmd.CommandText = string.Format(comd1, retQty, EscapeSqlValue(siTxID), EscapeSqlValue(Convert.ToString(r["ItemID", DataRowVersion.Original])));
					}
					else
					{
						cmd.CommandText = string.Format(comd2, retQty, EscapeSqlValue(siTxID), EscapeSqlValue(Convert.ToString(r["ItemID", DataRowVersion.Original])));
					}
					
					cmd.ExecuteNonQuery();	
				}
				// Reached only when every statement ran. Any failure throws instead of returning
				// false.
				ret = true;
			}

			return ret;
		}
		#endregion

		#region "Get/Find - ApplyForSaleInvoices/ApplyForSaleOrders"
		/// <summary>
		/// Get All Invoices that associated to that Customer
		/// </summary>
		/// <param name="customerID">customerID</param>
		/// <returns>DataTable contains records</returns>
		public override DataTable GetInvoicesForCustomer(string customerID, bool excludeFullPaid)
		{
			string Comd = "";
			// With excludeFullPaid set, the query returns the customer's invoices that are not
			// PaymentStatus 2 and still have at least one line not fully returned. That means
			// either an order-derived line with Shipped > Returned or a direct line with Quantity
			// > Returned. UNION merges the two halves and drops duplicate invoices.
			if(excludeFullPaid)
			{
				Comd = "SELECT DISTINCT SaleInvoices.SaleInvoiceID, SaleInvoices.SaleInvoiceDate, SaleInvoices.CustomerPO, SaleInvoices.ShipVia, SaleInvoices.Terms, SaleInvoices.SalesRepID, SaleInvoices.SalesTax, SaleInvoices.Freight, SaleInvoices.BillingAddress, SaleInvoices.ShippingAddress, SaleInvoices.DeliveryDate, SaleInvoices.CustomerID, SaleInvoices.SaleMemo, SaleInvoices.ShippingMethodID, SaleInvoices.SaleQuoteTransactionID, SaleInvoices.IsFromQuote, SaleInvoices.SaleOrderTransactionID, SaleInvoices.GrandTotal,SaleInvoices.AmountPaid, SaleInvoices.ShipDate, SaleInvoices.RealAmountPaid, SaleInvoices.CreditAmount, SaleInvoices.TransactionID, SaleInvoices.PaymentStatus, SaleInvoices.AppliedCreditAmount, SaleInvoices.NetDueAmount "+
					"FROM ApplyForSaleOrderDetails, SaleInvoices WHERE " +
					"ApplyForSaleOrderDetails.Shipped > ApplyForSaleOrderDetails.Returned AND SaleInvoices.CustomerID = '" + EscapeSqlValue(customerID) + "' " +
					"AND SaleInvoices.TransactionID = ApplyForSaleOrderDetails.TransactionID AND (SaleInvoices.PaymentStatus <> 2) " +
					"UNION " +
					"SELECT DISTINCT SaleInvoices.SaleInvoiceID, SaleInvoices.SaleInvoiceDate, SaleInvoices.CustomerPO, SaleInvoices.ShipVia, SaleInvoices.Terms, SaleInvoices.SalesRepID, SaleInvoices.SalesTax, SaleInvoices.Freight, SaleInvoices.BillingAddress, SaleInvoices.ShippingAddress, SaleInvoices.DeliveryDate, SaleInvoices.CustomerID, SaleInvoices.SaleMemo, SaleInvoices.ShippingMethodID, SaleInvoices.SaleQuoteTransactionID, SaleInvoices.IsFromQuote, SaleInvoices.SaleOrderTransactionID, SaleInvoices.GrandTotal,SaleInvoices.AmountPaid, SaleInvoices.ShipDate, SaleInvoices.RealAmountPaid, SaleInvoices.CreditAmount, SaleInvoices.TransactionID, SaleInvoices.PaymentStatus, SaleInvoices.AppliedCreditAmount, SaleInvoices.NetDueAmount "+
					"FROM SaleInvoiceDetails, SaleInvoices WHERE " +
					"SaleInvoiceDetails.Quantity > SaleInvoiceDetails.Returned AND SaleInvoices.CustomerID = '" + EscapeSqlValue(customerID) + "' " +
					"AND SaleInvoices.TransactionID = SaleInvoiceDetails.TransactionID AND (SaleInvoices.PaymentStatus <> 2) " ;
			}
			else
			{
				// Otherwise the query returns every invoice of the customer, with no line or
				// payment check.
				Comd = "SELECT * " +
					"FROM SaleInvoices WHERE CustomerID = '" + EscapeSqlValue(customerID) + "' " ;
			}
			return QueryHelper.ExecuteQuery(Comd, "SaleInvoices");
		}
		/// <summary>
		/// Testing console
		/// </summary>
		public void JustTestConsole()
		{
			Console.WriteLine("Hello ");
		}
		/// <summary>
		/// Get the records from ApplyForSaleInvoices that match to the specified ID 
		/// </summary>
		/// <param name="transactionID">TransactionID</param>
		/// <returns>DataTable contains records</returns>
		public override DataTable GetApplyToInvoiceDetails( string transactionID)
		{
			const string Comd = "SELECT * " +
				"FROM ApplyForSaleInvoiceDetails WHERE TransactionID = '@transactionID' ";
			string cmdText = Comd.Replace("@transactionID", EscapeSqlValue(transactionID));
			// Passes activeTransaction, which is null unless Delete is running.
			return QueryHelper.ExecuteQuery(cmdText, "ApplyForSaleInvoiceDetails", activeTransaction);
		}
		/// <summary>
		/// Get the records from SaleCreditNoteDetails that match to the specified ID 
		/// </summary>
		/// <param name="transactionID">TransactionID</param>
		/// <returns>DataTable contains records</returns>
		public override DataTable GetApplyToSalesDetails(string transactionID)
		{

			const string Comd = "SELECT * " +
				"FROM SaleCreditNoteDetails WHERE TransactionID = '@transactionID' ";
			string cmdText = Comd.Replace("@transactionID", EscapeSqlValue(transactionID));
			// Reads within Delete's transaction in the same way as GetApplyToInvoiceDetails.
			return QueryHelper.ExecuteQuery(cmdText, "SaleCreditNoteDetails", activeTransaction);
		}
		#endregion

		#region "Update SaleInvoiceDetails/ApplyForSaleOrderDetails"
		/// <summary>
		/// Update SaleInvoiceDetails/ApplyForSaleOrderDetails
		/// </summary>
		/// <param name="dt">DataTable</param>
		/// <param name="conn">Connection</param>
		/// <param name="tx">Transaction</param>
		/// <param name="siTxID">SaleInvoice's Transaction ID</param>
		/// <returns>true, if success</returns>
		private bool UpdateSaleInvoiceDetails(DbConnection conn, DbTransaction tx, DataTable dt, string siTxID)
		{
			// Applies the change in each line's Returned to the invoice or order line it belongs
			// to. The change is Current minus Original. For example, 2 to 5 adds 3. A new row has
			// no Original, so a current 4 adds 4. A deleted row has no Current, so an original 3
			// adds -3. A row whose two versions are equal adds 0.
			bool ret = false;
			DbCommand cmd = conn.CreateCommand();
			string cmdText;
			double qtyChgs;
			bool isFromSO;
			using (cmd)
			{				
				cmd.Transaction = tx;
				cmdText = "UPDATE {0} SET Returned = Returned + {1} " +
					"WHERE TransactionID = '{2}' AND ItemID = '{3}'";
				foreach(DataRow r in dt.Rows)
				{
					qtyChgs = 0;
					if(r.HasVersion(DataRowVersion.Current))
					{
						qtyChgs = Convert.ToInt32(r["Returned", DataRowVersion.Current]);
					}
					if(r.HasVersion(DataRowVersion.Original))
					{
						qtyChgs -= Convert.ToInt32(r["Returned", DataRowVersion.Original]);
					}
					isFromSO = false;
					// A deleted row only has Original values, so FromSaleOrder and ItemID are read
					// from that version.
					DataRowVersion version = r.RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Current;
					if(r["FromSaleOrder", version] != System.DBNull.Value)
					{
						isFromSO = Convert.ToInt32(r["FromSaleOrder", version]) == 1;
					}
					
					// The target table name is chosen from the flag and put into the text together
					// with the quantity and the escaped ids.
					cmd.CommandText = string.Format(cmdText, isFromSO ? "ApplyForSaleOrderDetails" : "SaleInvoiceDetails",  qtyChgs, EscapeSqlValue(siTxID), EscapeSqlValue(Convert.ToString(r["ItemID", version])));
					cmd.ExecuteNonQuery();	
				}
				ret = true;
			}
			return ret;
		}
		#endregion

		#region "Create New / Update SaleCreditNotes/SaleCreditNoteDetails Records"
		/// <summary>
		/// Update SaleInvoices/ApplyForSaleInvoices/SaleCreditNoteDetails Records
		/// </summary>
		/// <param name="currentMasterRow">current Row</param>
		/// <returns>true, if success</returns>
		public override bool Update(DataRow currentMasterRow, DataTable masterDataTable, DataTable applyToInvoicesDataTable, DataTable applyToSalesDataTable, string userID, bool isNewRecord)
		{

			bool ret = false;


			double originalAmountApplied = 0;
			double currentAmountApplied = 0;
			bool isOldRecord = false;
			// An Added master row has no Original version, so isOldRecord is false for a new note.
			if(currentMasterRow.HasVersion(DataRowVersion.Original))
			{
				isOldRecord = true;
			}
			if(isOldRecord)
			{
				// Both versions are captured now, because the row is rebuilt from them below to apply
				// only the change.
				double.TryParse(currentMasterRow["AppliedCreditAmount", DataRowVersion.Original].ToString(), out originalAmountApplied);
				double.TryParse(currentMasterRow["AppliedCreditAmount", DataRowVersion.Current].ToString(), out currentAmountApplied);
			}
			DbConnection connection = ConnectionHelper.CreateConnection();
			DbTransaction Transaction = connection.BeginTransaction();

			try
			{
				// Insert Command
				string insertComd = @"INSERT INTO SaleCreditNotes 
											  (SaleCreditNoteDate,
											   TransactionID,
											   CustomerPO,
											   ShipVia,
											   Terms,
											   SalesRepID,
											   SalesTax,
											   Freight,
											   BillingAddress,
											   CustomerID,
											   CreditMemo, ShippingMethodID,
											   SaleInvoiceTransactionID,
											   GrandTotal,
											   AmountPaid,
											   AppliedCreditAmount)
											   VALUES
											   (@p1,
											   @p2,
											   @p3,
											   @p4,
											   @p5,
											   @p6,
											   @p7,
											   @p8,
											   @p9,
											   @p10,
											   @p11,
											   @p12,
											   @p13,
											   @p14,
											   @p15,
											   @p16)";
										
				// Insert, delete and update commands are wired to one adapter. Each parameter maps
				// a column of masterDataTable and is filled from the row version named by
				// SourceVersion.
				OleDbCommand insertCommand = new OleDbCommand(insertComd, ((OleDbConnection)connection));

				insertCommand.CommandText = insertComd;
				insertCommand.Parameters.Add("@p1", OleDbType.Date, 4, "SaleCreditNoteDate").SourceVersion = DataRowVersion.Current;
				insertCommand.Parameters.Add("@p2", OleDbType.VarChar, 50, "TransactionID").SourceVersion = DataRowVersion.Current;
				insertCommand.Parameters.Add("@p3", OleDbType.Integer, 4, "CustomerPO").SourceVersion = DataRowVersion.Current;
				insertCommand.Parameters.Add("@p4", OleDbType.VarChar, 30, "ShipVia").SourceVersion = DataRowVersion.Current;
				insertCommand.Parameters.Add("@p5", OleDbType.VarChar, 50, "Terms").SourceVersion = DataRowVersion.Current;
				insertCommand.Parameters.Add("@p6", OleDbType.VarChar, 30, "SalesRepID").SourceVersion = DataRowVersion.Current;
				insertCommand.Parameters.Add("@p7", OleDbType.Double, 8, "SalesTax").SourceVersion = DataRowVersion.Current;
				insertCommand.Parameters.Add("@p8", OleDbType.Double, 8, "Freight").SourceVersion = DataRowVersion.Current;
				insertCommand.Parameters.Add("@p9", OleDbType.VarChar, 200, "BillingAddress").SourceVersion = DataRowVersion.Current;
				insertCommand.Parameters.Add("@p10", OleDbType.VarChar, 50, "CustomerID").SourceVersion = DataRowVersion.Current;
				insertCommand.Parameters.Add("@p11", OleDbType.VarChar, 100, "CreditMemo").SourceVersion = DataRowVersion.Current;
				insertCommand.Parameters.Add("@p12", OleDbType.VarChar, 50, "ShippingMethodID").SourceVersion = DataRowVersion.Current;
				insertCommand.Parameters.Add("@p13", OleDbType.VarChar, 50, "SaleInvoiceTransactionID").SourceVersion = DataRowVersion.Current;
				insertCommand.Parameters.Add("@p14", OleDbType.Double, 8, "GrandTotal").SourceVersion = DataRowVersion.Current;
				insertCommand.Parameters.Add("@p15", OleDbType.Double, 8, "AmountPaid").SourceVersion = DataRowVersion.Current;
				insertCommand.Parameters.Add("@p16", OleDbType.Double, 8, "AppliedCreditAmount").SourceVersion = DataRowVersion.Current;
				insertCommand.Transaction = (OleDbTransaction)Transaction;


				// Delete Command
				string deleteComd = @"DELETE FROM SaleCreditNotes 
								  WHERE TransactionID = @p1";
				OleDbCommand deleteCommand = new OleDbCommand(deleteComd, ((OleDbConnection)connection));

				deleteCommand.CommandText = deleteComd;
				// Deletes locate the stored row by the TransactionID it was loaded with.
				deleteCommand.Parameters.Add("@p1", OleDbType.VarChar, 50, "TransactionID").SourceVersion = DataRowVersion.Original;
				deleteCommand.Transaction = (OleDbTransaction)Transaction;

				// Update Command
				string updtComd2 = @"UPDATE SaleCreditNotes SET SaleCreditNoteDate = @p1,
																CustomerPO = @p2,
																ShipVia = @p3,
																Terms = @p4,
																SalesRepID = @p5,
																SalesTax = @p6,
																Freight = @p7,
																BillingAddress = @p8,
																CustomerID = @p9,
																CreditMemo = @p10, ShippingMethodID = @p11,
																SaleInvoiceTransactionID = @p12,
																GrandTotal = @p13,
																AmountPaid = @p14,
																AppliedCreditAmount = @p15
																WHERE TransactionID = @p16 ";

				
				OleDbCommand updateCommand = new OleDbCommand(updtComd2, ((OleDbConnection)connection));

				updateCommand.Parameters.Add("@p1", OleDbType.Date, 4, "SaleCreditNoteDate").SourceVersion = DataRowVersion.Current;
				updateCommand.Parameters.Add("@p2", OleDbType.Integer, 4, "CustomerPO").SourceVersion = DataRowVersion.Current;
				updateCommand.Parameters.Add("@p3", OleDbType.VarChar, 30, "ShipVia").SourceVersion = DataRowVersion.Current;
				updateCommand.Parameters.Add("@p4", OleDbType.VarChar, 50, "Terms").SourceVersion = DataRowVersion.Current;
				updateCommand.Parameters.Add("@p5", OleDbType.VarChar, 30, "SalesRepID").SourceVersion = DataRowVersion.Current;
				updateCommand.Parameters.Add("@p6", OleDbType.Double, 8, "SalesTax").SourceVersion = DataRowVersion.Current;
				updateCommand.Parameters.Add("@p7", OleDbType.Double, 8, "Freight").SourceVersion = DataRowVersion.Current;
				updateCommand.Parameters.Add("@p8", OleDbType.VarChar, 200, "BillingAddress").SourceVersion = DataRowVersion.Current;
				updateCommand.Parameters.Add("@p9", OleDbType.VarChar, 50, "CustomerID").SourceVersion = DataRowVersion.Current;
				updateCommand.Parameters.Add("@p10", OleDbType.VarChar, 100, "CreditMemo").SourceVersion = DataRowVersion.Current;
				updateCommand.Parameters.Add("@p11", OleDbType.VarChar, 50, "ShippingMethodID").SourceVersion = DataRowVersion.Current;
				updateCommand.Parameters.Add("@p12", OleDbType.VarChar, 50, "SaleInvoiceTransactionID").SourceVersion = DataRowVersion.Current;
				updateCommand.Parameters.Add("@p13", OleDbType.Double, 8, "GrandTotal").SourceVersion = DataRowVersion.Current;
				updateCommand.Parameters.Add("@p14", OleDbType.Double, 8, "AmountPaid").SourceVersion = DataRowVersion.Current;
				updateCommand.Parameters.Add("@p15", OleDbType.Double, 8, "AppliedCreditAmount").SourceVersion = DataRowVersion.Current;
				// The key parameter is added last because the WHERE clause is last in the text,
				// and OleDb binds by position.
				updateCommand.Parameters.Add("@p16", OleDbType.VarChar, 50, "TransactionID").SourceVersion = DataRowVersion.Original;
				updateCommand.Transaction = (OleDbTransaction)Transaction;

				using(OleDbDataAdapter adapter = new OleDbDataAdapter("SELECT * FROM SaleCreditNotes", ((OleDbConnection)connection)))
				{
					adapter.UpdateCommand = updateCommand;
					adapter.DeleteCommand = deleteCommand;
					adapter.InsertCommand = insertCommand;
					// Row states are kept after the write. UpdateSaleInvoiceTable later reads
					// RowState and Original values from currentMasterRow, and AcceptChanges runs
					// only after the commit.
					adapter.AcceptChangesDuringUpdate = false;
					// Writes every pending change in masterDataTable, not only currentMasterRow.
					adapter.Update(masterDataTable);
				}

				if(applyToInvoicesDataTable != null)
				{
					// DoStockIn runs before the table is written. It rebuilds the ledger from the
					// lines' Returned quantities and stores each line's Cost, so that cost is
					// saved by UpdateTable below.
					DoStockIn(connection, Transaction, applyToInvoicesDataTable, userID, isNewRecord, false, false, currentMasterRow);

					// The changes are captured before the table is written and handed to
					// ItemUpdateHelper.
					DataTable dtActlChg = applyToInvoicesDataTable.GetChanges();

					if(QueryHelper.UpdateTable(connection, Transaction, applyToInvoicesDataTable, "ApplyForSaleInvoiceDetails"))
					{
						if(dtActlChg != null)
						{
							ItemUpdateHelper.UpdateItemsFromApplyToInvoices(dtActlChg, connection, Transaction);
						}
						// Runs over the whole table, so each line's Original and Current Returned
						// turn into a quantity change on the invoice or order line.
						UpdateSaleInvoiceDetails(connection, Transaction, applyToInvoicesDataTable, currentMasterRow["SaleInvoiceTransactionID"].ToString());

						if(isOldRecord)
						{
							// The row is rebuilt with AppliedCreditAmount Original set to the
							// saved old value and Current set to the new one. It is then Modified,
							// and UpdateSaleInvoiceTable applies only the difference. For example,
							// 100 to 130 adds 30 to AppliedCreditAmount and takes 30 from
							// NetDueAmount. AcceptChanges here also clears the row's other pending
							// column changes; the master was already written above.
							currentMasterRow["AppliedCreditAmount"] = originalAmountApplied;
							currentMasterRow.AcceptChanges();
							currentMasterRow["AppliedCreditAmount"] = currentAmountApplied;			
							
							UpdateSaleInvoiceTable(connection, Transaction, currentMasterRow, false);
						}
						else
						{
							// A new credit note applies its whole amount; the row is still Added,
							// as the master's changes are kept until the commit.
							UpdateSaleInvoiceTable(connection, Transaction, currentMasterRow, false);
						}
					}
				}

				if(applyToSalesDataTable != null)
				{
					// Same steps for the credit note's own lines, with
					// IsSalesCreditNoteDetailsTable true so their ledger rows get TabOrder 1.
					DoStockIn(connection, Transaction, applyToSalesDataTable, userID, isNewRecord, false, true, currentMasterRow);

					DataTable dtActlChg = applyToSalesDataTable.GetChanges();
					if(QueryHelper.UpdateTable(connection, Transaction, applyToSalesDataTable, "SaleCreditNoteDetails"))
					{
						if(dtActlChg != null)
						{
							ItemUpdateHelper.UpdateItemsFromApplyToSales(dtActlChg, connection, Transaction);
						}
						// Accepted straight away inside the transaction; nothing later in this
						// method reads this table's row versions.
						applyToSalesDataTable.AcceptChanges();
					}
				}
				
				Transaction.Commit();
				// Accepted only now, so a failed save leaves the note and its invoice lines pending.
				masterDataTable.AcceptChanges();
				if(applyToInvoicesDataTable != null)
				{
					applyToInvoicesDataTable.AcceptChanges();
				}
				ret = true;
			}
			catch
			{
				// Rolls back every statement, including the stock and invoice updates, then
				// rethrows to the caller.
				ret = false;
				Transaction.Rollback();
				throw;
			}
					
			return ret;
		}
		/// <summary>
		/// Update SaleInvoices
		/// </summary>
		/// <param name="conn">Connection</param>
		/// <param name="tx">Transaction</param>
		/// <param name="row">Datarow</param>
		/// <param name="isDelete">true, if deleting</param>
		/// <returns>true, if success</returns>
		private bool UpdateSaleInvoiceTable(DbConnection conn, DbTransaction tx, DataRow row, bool isDelete)
		{
			// Moves the credit amount between AppliedCreditAmount and NetDueAmount on the invoice
			// named by the row's SaleInvoiceTransactionID. Both columns always change by the same
			// amount in opposite directions. The branch is chosen from row.RowState, not from
			// isDelete.
			bool ret = false;

			DbCommand cmd = conn.CreateCommand();
			string cmdText;
			using (cmd)
			{			
				cmd.Transaction = tx;
				cmdText = "";	

				if(row.RowState != DataRowState.Deleted) // add/edit
				{
					cmdText = "UPDATE SaleInvoices SET "+
						"AppliedCreditAmount = AppliedCreditAmount + @p1, NetDueAmount = NetDueAmount - @p2 " + // if -ve, it is not normal
						"WHERE TransactionID = @p3 ";
					cmd.CommandText = cmdText;
				}
				else // delete sale return
				{
					cmdText = "UPDATE SaleInvoices SET "+
						"AppliedCreditAmount = AppliedCreditAmount - @p1, NetDueAmount = NetDueAmount + @p2 " + // if +ve, it is not normal
						"WHERE TransactionID = @p3 ";
					cmd.CommandText = cmdText;
				}
				// The three parameters are added in the order @p1, @p2, @p3 that the text uses.
				// Their values are set directly below.
				cmd.Parameters.Add(QueryHelper.CreateInputDoubleParam("@p1", "AppliedCreditAmount", DataRowVersion.Current));
				cmd.Parameters.Add(QueryHelper.CreateInputDoubleParam("@p2", "NetDueAmount", DataRowVersion.Current));
				cmd.Parameters.Add(QueryHelper.CreateInputStringParam("@p3", "TransactionID", 50, DataRowVersion.Current));

				if(row.RowState == DataRowState.Deleted)
				{
					// For a deleted note the whole original applied amount is taken back, and the
					// invoice is found through the Original version.
					cmd.Parameters["@p1"].Value = row["AppliedCreditAmount", DataRowVersion.Original];
					cmd.Parameters["@p2"].Value = row["AppliedCreditAmount", DataRowVersion.Original];
	
					cmd.Parameters["@p3"].Value = row["SaleInvoiceTransactionID", DataRowVersion.Original];
				}
				else
				{
					if(row.RowState == DataRowState.Added)
					{
						// For a new note the full amount is applied.
						cmd.Parameters["@p1"].Value = row["AppliedCreditAmount"];
						cmd.Parameters["@p2"].Value = row["AppliedCreditAmount"];
					}
					else if(row.RowState == DataRowState.Modified)
					{
						if(row.HasVersion(DataRowVersion.Original))
						{
							// For an edited note only the difference is applied. For example,
							// Original 130 and Current 100 give -30: AppliedCreditAmount drops 30
							// and NetDueAmount rises 30.
							cmd.Parameters["@p1"].Value = Convert.ToDouble(row["AppliedCreditAmount", DataRowVersion.Current]) - Convert.ToDouble(row["AppliedCreditAmount", DataRowVersion.Original]);
							cmd.Parameters["@p2"].Value = Convert.ToDouble(row["AppliedCreditAmount", DataRowVersion.Current]) - Convert.ToDouble(row["AppliedCreditAmount", DataRowVersion.Original]);
						}
						else
						{
							cmd.Parameters["@p1"].Value = row["AppliedCreditAmount"];
							cmd.Parameters["@p2"].Value = row["AppliedCreditAmount"];
						}
					}

					cmd.Parameters["@p3"].Value = row["SaleInvoiceTransactionID"];
				}
		
				cmd.ExecuteNonQuery();
				ret = true;
			}
			return ret;	
		}
		#endregion

		#region "Get/Find DataTables"
		/// <summary>
		/// Get SaleCreditNotes/SaleCreditNoteDetails Record By TransactionID
		/// </summary>
		/// <param name="transactionID">transactionID, is a KEY to fetch the records</param>
		/// <returns>A Datatable contains requested record</returns>
		public override DataTable GetByTransactionID(string transactionID)
		{
			const string comd = "SELECT * " +
				"FROM SaleCreditNotes WHERE TransactionID = '@transactionID'";
			string cmdText = comd.Replace("@transactionID", EscapeSqlValue(transactionID));
			return QueryHelper.ExecuteQuery(cmdText, "SaleCreditNotes");
		}
		#endregion

		#region "Find Barcodes"
		/// <summary>
		/// Find barcodes by barcode/boxID
		/// </summary>
		/// <param name="barcode">Barcode</param>
		/// <returns>DataTable contains Barcodes</returns>
		public override int FindBarcodes(string barcode, ref DataTable contentCodes)
		{

			// The lookup first tries an exact BarcodeID match. Result 1 means exactly one barcode
			// row matched. Result 2 means no single barcode matched but one or more rows share a
			// non-empty BoxID equal to the value. Result 0 means neither, and contentCodes is left
			// as passed in.
			const string Comd = "SELECT * FROM StockInBarcodes WHERE BarcodeID = '@barcode'";

			string cmdText = Comd.Replace("@barcode", EscapeSqlValue(barcode));
			DataTable dt = QueryHelper.ExecuteQuery(cmdText, "StockInBarcodes");
			// Two or more rows with the same BarcodeID do not count as a match, and the box search
			// runs instead.
			if(dt != null && dt.Rows.Count == 1)
			{
				contentCodes = dt;
				return 1;
			}
			const string comd = "SELECT * FROM StockInBarcodes WHERE ((BoxID IS NOT NULL) AND (BoxID <> '')) AND BoxID = '@barcode'";
			string cmdTxt = comd.Replace("@barcode", EscapeSqlValue(barcode));
			dt = QueryHelper.ExecuteQuery(cmdTxt, "StockInBarcodes");
			if(dt != null && dt.Rows.Count > 0)
			{
				contentCodes = dt;
				return 2;
			}
			return 0;
		}
		/// <summary>
		/// Get records that associated to that specified transactionID
		/// </summary>
		/// <param name="transactionID">transactionID</param>
		/// <returns>DataTable</returns>
		public override DataTable GetAssociatedBarcodes(string transactionID)
		{

			// LIKE is given the escaped id as written, with no wildcards added.
			const string Comd = "SELECT * FROM IMEIList WHERE TransactionID LIKE '@transactionID'";
			string cmdText = Comd.Replace("@transactionID", EscapeSqlValue(transactionID));
			return QueryHelper.ExecuteQuery(cmdText, "IMEIList");
		}
		/// <summary>
		/// Update IMEIList Table
		/// </summary>
		/// <param name="barcodesDataTable">DataTable contains modification</param>
		/// <returns>true, if success</returns>
		public override bool UpdateAssociatedBarcodes(DataTable barcodesDataTable)
		{
			// Written through QueryHelper without any transaction of this class.
			return QueryHelper.UpdateTable(barcodesDataTable, "IMEIList");
			
		}
		#endregion

		#region "DoStockIn"
		/// <summary>
		/// Update Inventory Table (Based InventoryCost Table)
		/// </summary>
		/// <param name="conn">Connection</param>
		/// <param name="tx">Transaction</param>
		/// <param name="inventoryCostTable">DataTable</param>
		private void UpdateInventoryTableFromInventoryCost(DbConnection conn, DbTransaction tx, DataTable inventoryCostTable)
		{
			// Reloads every Inventory row inside the transaction. Each row's Qty becomes the sum
			// of QtyIn minus QtyOut over the in-memory InventoryCost rows of the same BatchNo. For
			// example, rows (10,0), (0,4) and (3,0) give 9. CurrentRows counts rows added in this
			// run and skips rows deleted in it. A batch with no cost rows gets 0.
			DataTable dt = QueryHelper.ExecuteQuery("SELECT * FROM Inventory", "Inventory", tx);

			foreach(DataRow r in dt.Rows)
			{
				DataView dv = new DataView(inventoryCostTable, "BatchNo = '" + r["BatchNo"].ToString() + "'", null, DataViewRowState.CurrentRows);
				int total = 0;
				foreach(DataRowView v in dv)
				{
					total += Convert.ToInt32(v["QtyIn"]) - Convert.ToInt32(v["QtyOut"]);
				}
				r["Qty"] = total;
			}

			// Writes the recomputed quantities for the whole table.
			QueryHelper.UpdateTable(conn, tx, dt, "Inventory");
		}
		/// <summary>
		/// Add a new datarow to InventoryCost DataTable
		/// </summary>
		/// <param name="inventoryCostTable">InventoryCost DataTable</param>
		/// <param name="salesRow">DataRow from SaleCreditNoteDetails</param>
		/// <param name="userID">UserID</param>
		/// <param name="createdDate">Created Date</param>
		/// <param name="qtyIn">QtyIn</param>
		/// <param name="qtyOut">qtyOut</param>
		/// <param name="relatedRecordID">RelatedRecordID</param>
		/// <param name="cost">Cost</param>
		/// <param name="batchNo">BatchNo</param>
		private void AddNewInventoryCostRow(ref DataTable inventoryCostTable, DataRow 
			salesRow, string userID, DateTime createdDate, int qtyIn, int qtyOut, int relatedRecordID, double cost, string batchNo, string saleCreditNoteTransactionID, DateTime? expiryDate)
		{
			// Builds an unsaved InventoryCost row and adds it to the table. The adapter in
			// DoStockIn inserts it later.
			DataRow newInventoryCostRow = inventoryCostTable.NewRow();
			newInventoryCostRow["BatchNo"] = batchNo;
			newInventoryCostRow["ItemID"] = salesRow["ItemID"];
			newInventoryCostRow["QtyIn"] = qtyIn;
			newInventoryCostRow["QtyOut"] = qtyOut;
			// Cost is kept to two decimals, e.g. 12.3456 becomes 12.35.
			newInventoryCostRow["Cost"] = Math.Round(cost, 2);
			newInventoryCostRow["AdjustmentNo"] = System.DBNull.Value;
			if(!expiryDate.HasValue)
			{
				newInventoryCostRow["ExpiryDate"] = System.DBNull.Value;
			}
			else
			{
				newInventoryCostRow["ExpiryDate"] = expiryDate;
			}
			
			newInventoryCostRow["CreatedDate"] = createdDate;
			newInventoryCostRow["CreatedBy"] = userID;
			if(saleCreditNoteTransactionID == null)
			{
				newInventoryCostRow["SaleCreditNoteTransactionID"] = System.DBNull.Value;
			}
			else
			{
				newInventoryCostRow["SaleCreditNoteTransactionID"] = saleCreditNoteTransactionID;
			}
			
			inventoryCostTable.Rows.Add(newInventoryCostRow);
		}
		/// <summary>
		/// Add a new datarow to InventoryTransactions DataTable
		/// </summary>
		/// <param name="inventoryTransactionTable">InventoryTransactions DataTable</param>
		/// <param name="salesRow">DataRow from SaleCreditNoteDetails</param>
		/// <param name="userID">UserID</param>
		/// <param name="createdDate">Created Date</param>
		/// <param name="qty">Qty</param>
		/// <param name="cost">Cost</param>
		/// <param name="batchNo">BatchNo</param>
		/// <param name="referenceInventoryCostRecordID">ReferenceInventoryCostRecordID</param>
		/// <param name="relatedRecordID">RelatedRecordID</param>
		/// <param name="isSalesCreditNoteDetailsTable">true, if from SalesCreditNoteDetails</param>
		private void AddNewInventoryTransactionRow(ref DataTable
			inventoryTransactionTable, DataRow salesRow, string userID, DateTime
			createdDate, int qty, double cost, string batchNo, int
			referenceInventoryCostRecordID, int relatedRecordID, bool
			isSalesCreditNoteDetailsTable, int recordOrder)
		{
			// TransactionType 3 marks a credit-note movement. RelatedRecordID links a return to
			// the sale ledger row it is returned against, and -1 means none.
			// CalculateAlreadyReturnedQuantity sums returns through that link.
			DataRow newInventoryTransactionRow = inventoryTransactionTable.NewRow();
			newInventoryTransactionRow["ReferenceTransactionID"] = salesRow["TransactionID"];
			newInventoryTransactionRow["Qty"] = qty;
			newInventoryTransactionRow["BatchNo"] = batchNo;
			newInventoryTransactionRow["Cost"] = Math.Round(cost, 2);
			newInventoryTransactionRow["CreatedDate"] = createdDate;
			newInventoryTransactionRow["CreatedBy"] = userID;
			newInventoryTransactionRow["TransactionType"] = 3; // Sales CN
			newInventoryTransactionRow["ItemID"] = salesRow["ItemID"];
			newInventoryTransactionRow["ReferenceInventoryCostRecordID"] = referenceInventoryCostRecordID;
			if(relatedRecordID == -1)
			{
				newInventoryTransactionRow["RelatedRecordID"] = System.DBNull.Value;
			}
			else
			{
				newInventoryTransactionRow["RelatedRecordID"] = relatedRecordID;
			}
			// TabOrder records which table the movement came from: 1 for credit-note lines, 0 for
			// invoice lines. An edit uses it to reverse only that table's movements.
			if(isSalesCreditNoteDetailsTable)
			{
				newInventoryTransactionRow["TabOrder"] = 1;
			}
			else
			{
				newInventoryTransactionRow["TabOrder"] = 0;
			}
			newInventoryTransactionRow["RecordOrder"] = recordOrder;
			inventoryTransactionTable.Rows.Add(newInventoryTransactionRow);
		}
		/// <summary>
		/// Calculate the qty that was already returned against a sales transaction
		/// </summary>
		/// <param name="inventoryTransactionsTable">InventoryTransactions Table</param>
		/// <param name="currentInventoryTransactionsRow">Current DataRow from InventoryTransactions</param>
		/// <returns>Already returned Qty</returns>
		private int CalculateAlreadyReturnedQuantity(DataTable inventoryTransactionsTable, DataRow currentInventoryTransactionsRow)
		{
			// Sums Qty over current ledger rows whose RelatedRecordID is the given sale row's
			// RecordID. Rows added earlier in the same DoStockIn run are counted, so two lines
			// cannot both claim the same sold units. Rows deleted in the reversal step are not
			// counted, so a document's own previous returns are freed before it is rebuilt. For
			// example, a sale of -10 with 4 already returned leaves 6.
			int totalReturnedQty = 0;

			string filter = string.Format("RelatedRecordID = '{0}'", Convert.ToInt32(currentInventoryTransactionsRow["RecordID"]));

			DataView dv = new DataView(inventoryTransactionsTable, filter, null, DataViewRowState.CurrentRows);
			if(dv != null)
			{
				foreach(DataRowView dvRow in dv)
				{
					totalReturnedQty += Convert.ToInt32(dvRow["Qty"]);
				}
			}

			return totalReturnedQty;
		}
		/// <summary>
		/// Do Stock In and Update InventoryCost and InventoryTransactions table.
		/// </summary>
		/// <param name="conn">Connection</param>
		/// <param name="tx">Transaction</param>
		/// <param name="dataTable">DataTable to Update</param>
		/// <param name="IsNewRecord">true, if new record</param>
		/// <param name="IsDeleted">true, if deleted</param>
		/// <param name="IsSalesCreditNoteDetailsTable">true, if from SalesCreditNoteDetails</param>
		/// <param name="masterDataRow">SaleInvoices DataRow</param>
		/// <returns>true, if success</returns>
		public override bool DoStockIn(DbConnection conn, DbTransaction tx, DataTable dataTable, string userID, bool IsNewRecord, bool IsDeleted, bool IsSalesCreditNoteDetailsTable, DataRow masterDataRow)
		{
			// Loads InventoryTransactions, InventoryCost and Items whole, inside the transaction,
			// and works on them in memory. It either reverses this note's movements (IsDeleted) or
			// reverses and then rebuilds them from dataTable. It then writes the pending ledger
			// and cost changes and recomputes Inventory. The return value reflects only the last
			// adapter write that had changes.
			bool ret = false;
			DataTable inventoryTransactionTable = QueryHelper.ExecuteQuery("SELECT * FROM InventoryTransactions", "InventoryTransactions", tx);
			DataTable inventoryCostTable = QueryHelper.ExecuteQuery("SELECT * FROM InventoryCost", "InventoryCost", tx);
			DataTable itemTable = QueryHelper.ExecuteQuery("SELECT * FROM Items", "Items", tx);

			#region "Insert/Delete/Update Commands"
			#region "Insert Command"
			// Each adapter command binds by position, so every Parameters.Add sequence follows its
			// placeholder order in the text.
			string insertComd = @"INSERT INTO InventoryTransactions(BatchNo, ReferenceTransactionID, Qty, Cost, CreatedDate, CreatedBy, TransactionType, ItemID, ReferenceInventoryCostRecordID, RelatedRecordID, TabOrder, RecordOrder)
											VALUES (@batchNo, @referenceTransactionID, @qty, @cost, @createdDate, @createdBy, @transactionType, @itemID, @referenceInventoryCostRecordID, @relatedRecordID, @tabOrder, @recordOrder)";

			OleDbCommand insertCommand = new OleDbCommand(insertComd, ((OleDbConnection)conn));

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
			#endregion
			#region "Delete Command"
			string deleteComd = "DELETE FROM InventoryTransactions WHERE RecordID = @recordID";
			OleDbCommand deleteCommand = new OleDbCommand(deleteComd, ((OleDbConnection)conn));

			deleteCommand.Parameters.Add("@recordID", OleDbType.VarChar, 50, "RecordID").SourceVersion = DataRowVersion.Original;
			deleteCommand.Transaction = (OleDbTransaction)tx;
			#endregion
			#region "Update Command"
			string updateComd = @"UPDATE InventoryTransactions SET Qty = @qty, Cost = @cost, CreatedDate = @createdDate, CreatedBy = @createdBy, 
ItemID = @itemID, ReferenceInventoryCostRecordID = @referenceInventoryCostRecordID, RelatedRecordID = @relatedRecordID, TabOrder = @tabOrder, RecordOrder = @recordOrder
WHERE RecordID = @recordID";
			OleDbCommand updateCommand = new OleDbCommand(updateComd, ((OleDbConnection)conn));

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
			#endregion
			#endregion
			#region "Insert/Delete/Update Commands (Inventory Cost Table)"
			// Insert Inventory Cost
			string insertCostComd = @"INSERT INTO InventoryCost(BatchNo, ItemID, QtyIn, QtyOut, Cost, AdjustmentNo, ExpiryDate, CreatedDate, CreatedBy, RelatedRecordID, SaleCreditNoteTransactionID) 
                  VALUES (@batchNo, @itemID, @qtyIn, @qtyOut, @cost, @adjustmentNo, @expiryDate, @createdDate, @createdBy, @relatedRecordID, @saleCreditNoteTransactionID)";

			OleDbCommand insertCostCommand = new OleDbCommand(insertCostComd, ((OleDbConnection)conn));

			insertCostCommand.Parameters.Add("@batchNo", OleDbType.VarChar, 50, "BatchNo").SourceVersion = DataRowVersion.Current;
			insertCostCommand.Parameters.Add("@itemID", OleDbType.VarChar, 50, "ItemID").SourceVersion = DataRowVersion.Current;
			insertCostCommand.Parameters.Add("@qtyIn", OleDbType.Integer, 4, "QtyIn").SourceVersion = DataRowVersion.Current;
			insertCostCommand.Parameters.Add("@qtyOut", OleDbType.Integer, 4, "QtyOut").SourceVersion = DataRowVersion.Current;
			insertCostCommand.Parameters.Add("@cost", OleDbType.Double, 8, "Cost").SourceVersion = DataRowVersion.Current;
			insertCostCommand.Parameters.Add("@adjustmentNo", OleDbType.VarChar, 50, "AdjustmentNo").SourceVersion = DataRowVersion.Current;
			insertCostCommand.Parameters.Add("@expiryDate", OleDbType.Date, 4, "ExpiryDate").SourceVersion = DataRowVersion.Current;
			insertCostCommand.Parameters.Add("@createdDate", OleDbType.Date, 4, "CreatedDate").SourceVersion = DataRowVersion.Current;
			insertCostCommand.Parameters.Add("@createdBy", OleDbType.VarChar, 50, "CreatedBy").SourceVersion = DataRowVersion.Current;
			insertCostCommand.Parameters.Add("@relatedRecordID", OleDbType.Integer, 4, "RelatedRecordID").SourceVersion = DataRowVersion.Current;
			insertCostCommand.Parameters.Add("@saleCreditNoteTransactionID", OleDbType.VarChar, 50, "SaleCreditNoteTransactionID").SourceVersion = DataRowVersion.Current;
			insertCostCommand.Transaction = (OleDbTransaction)tx;

			// Delete Inventory Cost
			string deleteCostComd = "DELETE FROM InventoryCost WHERE RecordID = @recordID";
			OleDbCommand deleteCostCommand = new OleDbCommand(deleteCostComd, ((OleDbConnection)conn));

			deleteCostCommand.Parameters.Add("@recordID", OleDbType.Integer, 4, "RecordID").SourceVersion = DataRowVersion.Original;
			deleteCostCommand.Transaction = (OleDbTransaction)tx;

			// Update Inventory Cost
			string updateCostComd = @"UPDATE InventoryCost SET ItemID = @itemID, QtyIn = @qtyIn, QtyOut = @qtyOut, Cost = @cost, AdjustmentNo = @adjustmentNo, 
ExpiryDate = @expiryDate, CreatedDate = @createdDate, CreatedBy = @createdBy, RelatedRecordID = @relatedRecordID, SaleCreditNoteTransactionID = @saleCreditNoteTransactionID
WHERE RecordID = @recordID";
			OleDbCommand updateCostCommand = new OleDbCommand(updateCostComd, ((OleDbConnection)conn));

			updateCostCommand.Parameters.Add("@itemID", OleDbType.VarChar, 50, "ItemID").SourceVersion = DataRowVersion.Current;
			updateCostCommand.Parameters.Add("@qtyIn", OleDbType.Integer, 4, "QtyIn").SourceVersion = DataRowVersion.Current;
			updateCostCommand.Parameters.Add("@qtyOut", OleDbType.Integer, 4, "QtyOut").SourceVersion = DataRowVersion.Current;
			updateCostCommand.Parameters.Add("@cost", OleDbType.Double, 8, "Cost").SourceVersion = DataRowVersion.Current;
			updateCostCommand.Parameters.Add("@adjustmentNo", OleDbType.VarChar, 50, "AdjustmentNo").SourceVersion = DataRowVersion.Current;
			updateCostCommand.Parameters.Add("@expiryDate", OleDbType.Date, 4, "ExpiryDate").SourceVersion = DataRowVersion.Current;
			updateCostCommand.Parameters.Add("@createdDate", OleDbType.Date, 4, "CreatedDate").SourceVersion = DataRowVersion.Current;
			updateCostCommand.Parameters.Add("@createdBy", OleDbType.VarChar, 50, "CreatedBy").SourceVersion = DataRowVersion.Current;
			updateCostCommand.Parameters.Add("@relatedRecordID", OleDbType.Integer, 4, "RelatedRecordID").SourceVersion = DataRowVersion.Current;
			updateCostCommand.Parameters.Add("@saleCreditNoteTransactionID", OleDbType.VarChar, 50, "SaleCreditNoteTransactionID").SourceVersion = DataRowVersion.Current;
			updateCostCommand.Parameters.Add("@recordID", OleDbType.Integer, 4, "RecordID").SourceVersion = DataRowVersion.Original;
			updateCostCommand.Transaction = (OleDbTransaction)tx;

			#endregion
			#region "IsDelete"
			if(IsDeleted) // Delete
			{
				// An empty table reverses nothing. The TransactionID comes from the first row
				// only, which relies on every line sharing the note's TransactionID.
				if(dataTable.Rows.Count > 0)
				{
					List<DataRow> rowsToDelete = new List<DataRow>();

					DataView dvInventoryTransaction;
					// A deleted first row only exposes its Original values.
					if(dataTable.Rows[0].RowState == DataRowState.Deleted)
					{
						dvInventoryTransaction = new DataView(inventoryTransactionTable, "ReferenceTransactionID = '" + dataTable.Rows[0]["TransactionID", DataRowVersion.Original].ToString() + "'", null, DataViewRowState.CurrentRows);
					}
					else
					{
						dvInventoryTransaction = new DataView(inventoryTransactionTable, "ReferenceTransactionID = '" + dataTable.Rows[0]["TransactionID"].ToString() + "'", null, DataViewRowState.CurrentRows);
					}
					if(dvInventoryTransaction != null)
					{
						foreach (DataRowView dataRowView in dvInventoryTransaction)
						{
							// If the item is not found exactly once or has no CostingMethod, no
							// cost row is touched, but the ledger row is still queued for deletion
							// below.
							DataView itemData = new DataView(itemTable, "ItemID = '" + dataRowView["ItemID"].ToString() + "'", null, DataViewRowState.CurrentRows);
							if(itemData.Count == 1)
							{
								DataRow itemRecord = itemData[0].Row;
								if(itemRecord["CostingMethod"] != System.DBNull.Value)
								{
									int costingMethod = Convert.ToInt32(itemRecord["CostingMethod"]);
									if(costingMethod == 0) // Avg
									{
										// Under average costing the return created its own cost
										// row: QtyOut 0, QtyIn equal to the ledger Qty, the same
										// Cost, and tagged with the note's id. That row is
										// deleted, skipping any already marked deleted.
										string filter = string.Format("BatchNo = '{0}' AND QtyOut = '0' AND QtyIn = '{1}' AND Cost = '{2}' AND SaleCreditNoteTransactionID = '{3}' ",
											dataRowView["BatchNo"].ToString(), Convert.ToInt32(dataRowView["Qty"]), Convert.ToDouble(dataRowView["Cost"]), dataRowView["ReferenceTransactionID"].ToString());
										DataView dvAvgCost = new DataView(inventoryCostTable, filter, null, DataViewRowState.CurrentRows);
										if(dvAvgCost.Count > 0)
										{
											int i = 0;
											while(dvAvgCost[i].Row.RowState == DataRowState.Deleted)
											{
												i++;
											}
											DataRow row = dvAvgCost[i].Row;
											row.Delete();
										}
									}
									else if(costingMethod == 1 || costingMethod == 2 || costingMethod == 3) // Lower Unit Cost / Last Unit Cost (21/7/2006) / Expiry Date (27/7/2006)
									{
										if(dataRowView["TabOrder"] != System.DBNull.Value)
										{
											if(Convert.ToInt32(dataRowView["TabOrder"]) == 1)
											{
												// Credit-note lines (TabOrder 1) under the other
												// costing methods are reversed like the average case
												// when their cost row is still unused.
												string filter = string.Format("BatchNo = '{0}' AND QtyOut = '0' AND QtyIn = '{1}' AND Cost = '{2}' AND SaleCreditNoteTransactionID = '{3}' ",
													dataRowView["BatchNo"].ToString(), Convert.ToInt32(dataRowView["Qty"]), Convert.ToDouble(dataRowView["Cost"]), dataRowView["ReferenceTransactionID"].ToString());
												DataView dvLUC = new DataView(inventoryCostTable, filter, null, DataViewRowState.CurrentRows);
												if(dvLUC.Count > 0)
												{
													int i = 0;
													while(dvLUC[i].Row.RowState == DataRowState.Deleted)
													{
														i++;
													}
													DataRow row = dvLUC[i].Row;
													row.Delete();
												}
												else
												{
													// If no untouched row matches, the cost row has
													// already been drawn from, as its QtyOut is not 0.
													// It is kept, and its QtyIn is zeroed instead, so
													// its outflow history stays.
													filter = string.Format("BatchNo = '{0}' AND QtyIn = '{1}' AND Cost = '{2}' AND SaleCreditNoteTransactionID= '{3}' ",
														dataRowView["BatchNo"].ToString(), Convert.ToInt32(dataRowView["Qty"]), Convert.ToDouble(dataRowView["Cost"]), dataRowView["ReferenceTransactionID"].ToString());
													dvLUC = new DataView(inventoryCostTable, filter, null, DataViewRowState.CurrentRows);
													if(dvLUC.Count > 0)
													{
														int i = 0;
														// Skips rows whose QtyIn is already 0, as they were
														// reversed earlier in this loop.
														while(Convert.ToInt32(dvLUC[i].Row["QtyIn"]) == 0)
														{
															i++;
														}
														DataRow row = dvLUC[i].Row;
														row["QtyIn"] = 0;
													}
												}
											}
											else // TabOrder 0 - SalesCreditNoteTransactionID
											{
												// Invoice lines (TabOrder 0) had reduced QtyOut on
												// the sale's cost row, so the ledger Qty is added
												// back. For example, QtyOut 6 after a return of 4
												// becomes 10 again. Nothing changes unless exactly
												// one row has that RecordID.
												string filter = string.Format("RecordID = '{0}'",
													Convert.ToInt32(dataRowView.Row["ReferenceInventoryCostRecordID"]));
												DataView dvLUC = new DataView(inventoryCostTable, filter, null, DataViewRowState.CurrentRows);
												if(dvLUC.Count == 1)
												{
													DataRow row = dvLUC[0].Row;
													row["QtyOut"] = Convert.ToInt32(row["QtyOut"]) + Convert.ToInt32(dataRowView["Qty"]);
												}
											}
										}
									}
								}
							}
							// Deletion waits until after the loop because deleting a row removes
							// it from the view being enumerated.
							rowsToDelete.Add(dataRowView.Row);
						}

						foreach (DataRow deleteRow in rowsToDelete)
						{
							deleteRow.Delete();
						}
					}
				}
			}
			#endregion
			#region "Editing & Insert New (Effected by costing method)"
			else
			{
				// When an existing document is edited, the previous movements of this table's lines
				// (by TabOrder) are first reversed exactly as they are on delete. The code below then
				// rebuilds them from the current rows. A new record has nothing to reverse.
				if(!IsNewRecord && dataTable.Rows.Count > 0)
				{
					List<DataRow> rowsToDelete = new List<DataRow>();

					DataView dvInventoryTransaction;
					if(dataTable.Rows[0].RowState == DataRowState.Deleted)
					{
						dvInventoryTransaction = new DataView(inventoryTransactionTable, "ReferenceTransactionID = '" + dataTable.Rows[0]["TransactionID", DataRowVersion.Original].ToString() + "'", null, DataViewRowState.CurrentRows);
					}
					else
					{
						dvInventoryTransaction = new DataView(inventoryTransactionTable, "ReferenceTransactionID = '" + dataTable.Rows[0]["TransactionID"].ToString() + "'", null, DataViewRowState.CurrentRows);
					}
					// Appends to the existing filter, giving e.g. ReferenceTransactionID = 'X' AND
					// TabOrder = 1, so an edit reverses only this table's movements.
					dvInventoryTransaction.RowFilter += " AND TabOrder = " + (IsSalesCreditNoteDetailsTable ? 1 : 0);
					if(dvInventoryTransaction != null)
					{
						foreach (DataRowView dataRowView in dvInventoryTransaction)
						{
							DataView itemData = new DataView(itemTable, "ItemID = '" + dataRowView["ItemID"].ToString() + "'", null, DataViewRowState.CurrentRows);
							if(itemData.Count == 1)
							{
								DataRow itemRecord = itemData[0].Row;
								if(itemRecord["CostingMethod"] != System.DBNull.Value)
								{
									int costingMethod = Convert.ToInt32(itemRecord["CostingMethod"]);
									if(costingMethod == 0) // Avg
									{
										string filter = string.Format("BatchNo = '{0}' AND QtyOut = '0' AND QtyIn = '{1}' AND Cost = '{2}' AND SaleCreditNoteTransactionID = '{3}' ",
											dataRowView["BatchNo"].ToString(), Convert.ToInt32(dataRowView["Qty"]), Convert.ToDouble(dataRowView["Cost"]), dataRowView["ReferenceTransactionID"].ToString());
										DataView dvAvgCost = new DataView(inventoryCostTable, filter, null, DataViewRowState.CurrentRows);
										if(dvAvgCost.Count > 0)
										{
											int i = 0;
											while(dvAvgCost[i].Row.RowState == DataRowState.Deleted)
											{
												i++;
											}
											DataRow row = dvAvgCost[i].Row;
											row.Delete();
										}
									}
									else if(costingMethod == 1 || costingMethod == 2 || costingMethod == 3) // Lower Unit Cost/ Last Unit Cost (21/7/2006) / Expiry Date (27/7/2006)
									{
										if(dataRowView["TabOrder"] != System.DBNull.Value)
										{
											if(Convert.ToInt32(dataRowView["TabOrder"]) == 1)
											{
												string filter = string.Format("BatchNo = '{0}' AND QtyOut = '0' AND QtyIn = '{1}' AND Cost = '{2}' AND SaleCreditNoteTransactionID = '{3}' ",
													dataRowView["BatchNo"].ToString(), Convert.ToInt32(dataRowView["Qty"]), Convert.ToDouble(dataRowView["Cost"]), dataRowView["ReferenceTransactionID"].ToString());
												DataView dvLUC = new DataView(inventoryCostTable, filter, null, DataViewRowState.CurrentRows);
												if(dvLUC.Count > 0)
												{
													int i = 0;
													while(dvLUC[i].Row.RowState == DataRowState.Deleted)
													{
														i++;
													}
													DataRow row = dvLUC[i].Row;
													row.Delete();
												}
												else
												{
													filter = string.Format("BatchNo = '{0}' AND QtyIn = '{1}' AND Cost = '{2}' AND SaleCreditNoteTransactionID= '{3}' ",
														dataRowView["BatchNo"].ToString(), Convert.ToInt32(dataRowView["Qty"]), Convert.ToDouble(dataRowView["Cost"]), dataRowView["ReferenceTransactionID"].ToString());
													dvLUC = new DataView(inventoryCostTable, filter, null, DataViewRowState.CurrentRows);
													if(dvLUC.Count > 0)
													{
														int i = 0;
														while(Convert.ToInt32(dvLUC[i].Row["QtyIn"]) == 0)
														{
															i++;
														}
														DataRow row = dvLUC[i].Row;
														row["QtyIn"] = 0;
													}
												}
											}
											else // TabOrder 0 - SalesCreditNoteTransactionID
											{
												string filter = string.Format("RecordID = '{0}'",
													Convert.ToInt32(dataRowView.Row["ReferenceInventoryCostRecordID"]));
												DataView dvLUC = new DataView(inventoryCostTable, filter, null, DataViewRowState.CurrentRows);
												if(dvLUC.Count == 1)
												{
													DataRow row = dvLUC[0].Row;
													row["QtyOut"] = Convert.ToInt32(row["QtyOut"]) + Convert.ToInt32(dataRowView["Qty"]);
												}
											}
										}
									}
								}
							}
							rowsToDelete.Add(dataRowView.Row);
						}

						foreach (DataRow deleteRow in rowsToDelete)
						{
							deleteRow.Delete();
						}
					}
				}
				// recordOrder counts only non-deleted lines, so the first one gets 0.
				int recordOrder = -1;
				double totalCost = 0;
				foreach(DataRow dataRow in dataTable.Rows)
				{
					if(dataRow.RowState != DataRowState.Deleted)
					{
						// totalCost gathers unit cost times quantity over every movement made for
						// this line and is stored in the line's Cost at the end.
						totalCost = 0;
						recordOrder++;
						DateTime? expiryDate = null;

						// An expiry date is taken only from credit-note lines whose IsExpiryUsed
						// is 1. Invoice lines pass null, except the expiry-date leftover case
						// below.
						if(IsSalesCreditNoteDetailsTable)
						{
							if(dataRow["IsExpiryUsed"] != System.DBNull.Value)
							{
								if(Convert.ToInt32(dataRow["IsExpiryUsed"]) == 1)
								{
									expiryDate = Convert.ToDateTime(dataRow["ExpiryDate"]);
								}
							}
						}

						DataView itemData = new DataView(itemTable, "ItemID = '" + dataRow["ItemID"].ToString() + "'", null, DataViewRowState.CurrentRows);
						if(itemData.Count == 1)
						{
							DataRow itemRecord = itemData[0].Row;

							if(itemRecord["CostingMethod"] != System.DBNull.Value)
							{
								int costingMethod = Convert.ToInt32(itemRecord["CostingMethod"]);
							
								if(costingMethod == 0) // Avg
								{
									if(IsSalesCreditNoteDetailsTable)
									{
										
										// A credit-note line under average costing puts its whole
										// Quantity back at the item's AvgCost, in a batch named
										// "[Default]" followed by the ItemID. Its ledger row has
										// no RelatedRecordID.
										AddNewInventoryCostRow(ref inventoryCostTable, dataRow, userID, DateTime.Now, Convert.ToInt32(dataRow["Quantity"]), 0, -1, Convert.ToDouble(itemRecord["AvgCost"]), "[Default]" + itemRecord["ItemID"].ToString(), dataRow["TransactionID"].ToString(), expiryDate);
										
										AddNewInventoryTransactionRow(ref inventoryTransactionTable, dataRow, userID, DateTime.Now, Convert.ToInt32(dataRow["Quantity"]), Convert.ToDouble(itemRecord["AvgCost"]), "[Default]" + itemRecord["ItemID"].ToString(), 0, -1, IsSalesCreditNoteDetailsTable, recordOrder);

										totalCost += Convert.ToDouble(itemRecord["AvgCost"]) * Convert.ToInt32(dataRow["Quantity"]);
									}
									else
									{
										// An invoice line's Returned quantity is spread over the
										// invoice's TransactionType 2 ledger rows for the same
										// item, newest RecordID first, until nothing is left.
										int leftOverReturnedQty = Convert.ToInt32(dataRow["Returned"]);

										string filter = string.Format("ReferenceTransactionID = '{0}' AND TransactionType = '2' AND ItemID = '{1}'", masterDataRow["SaleInvoiceTransactionID"], itemRecord["ItemID"].ToString());
										DataView dvSalesInventoryTransaction = new DataView(inventoryTransactionTable, filter, "RecordID DESC", DataViewRowState.CurrentRows);
										if(dvSalesInventoryTransaction != null)
										{
											foreach (DataRowView dataRowView in dvSalesInventoryTransaction)
											{
												if(leftOverReturnedQty == 0)
												{
													break;
												}
												// Sale rows hold negative Qty, so negating gives the
												// units sold. Units already returned against the row
												// are then removed. For example, Qty -10 with 4
												// returned leaves 6. A Returned of 8 takes those 6
												// here and carries 2 to the next older row.
												int dvQty = Convert.ToInt32(dataRowView["Qty"]) * -1;
												int alreadyReturnedQty = CalculateAlreadyReturnedQuantity(inventoryTransactionTable, dataRowView.Row);

												dvQty -= alreadyReturnedQty;

												if(dvQty > 0)
												{
													int returnedQty = 0;
													if(leftOverReturnedQty >= dvQty)
													{
														returnedQty = dvQty;
													}
													else
													{
														returnedQty = leftOverReturnedQty;
													}

													// Under average costing the returned units go back
													// at the item's AvgCost, into the batch they were
													// sold from.
													totalCost += Convert.ToDouble(itemRecord["AvgCost"]) * returnedQty;

													AddNewInventoryCostRow(ref inventoryCostTable, dataRow, userID, DateTime.Now, returnedQty, 0, -1, Convert.ToDouble(itemRecord["AvgCost"]), dataRowView["BatchNo"].ToString(), dataRow["TransactionID"].ToString(), expiryDate);
										
													AddNewInventoryTransactionRow(ref inventoryTransactionTable, dataRow, userID, DateTime.Now, returnedQty, Convert.ToDouble(itemRecord["AvgCost"]), dataRowView["BatchNo"].ToString(), 0, Convert.ToInt32(dataRowView["RecordID"]), IsSalesCreditNoteDetailsTable, recordOrder);

													leftOverReturnedQty -= returnedQty;
												}
											}

											// Any quantity the sale rows cannot absorb goes into
											// the "[Default]" batch with no related sale row.
											if(leftOverReturnedQty > 0)
											{
												AddNewInventoryCostRow(ref inventoryCostTable, dataRow, userID, DateTime.Now, leftOverReturnedQty, 0, -1, Convert.ToDouble(itemRecord["AvgCost"]), "[Default]" + itemRecord["ItemID"].ToString(), dataRow["TransactionID"].ToString(), expiryDate);
										
												AddNewInventoryTransactionRow(ref inventoryTransactionTable, dataRow, userID, DateTime.Now, leftOverReturnedQty, Convert.ToDouble(itemRecord["AvgCost"]), "[Default]" + itemRecord["ItemID"].ToString(), 0, -1, IsSalesCreditNoteDetailsTable, recordOrder);
												totalCost += Convert.ToDouble(itemRecord["AvgCost"]) * leftOverReturnedQty;
											}
										}
									}
								}
								else if(costingMethod == 1 || costingMethod == 2 || costingMethod == 3) // LUC / Last Unit Cost (21/7/2006) / Expiry Date (27/7/2006)
								{
									if(IsSalesCreditNoteDetailsTable)
									{
										// Same as the average case, using the item's LUC value as
										// the cost.
										AddNewInventoryCostRow(ref inventoryCostTable, dataRow, userID, DateTime.Now, Convert.ToInt32(dataRow["Quantity"]), 0, -1, Convert.ToDouble(itemRecord["LUC"]), "[Default]" + itemRecord["ItemID"].ToString(), dataRow["TransactionID"].ToString(), expiryDate);
										
										AddNewInventoryTransactionRow(ref inventoryTransactionTable, dataRow, userID, DateTime.Now, Convert.ToInt32(dataRow["Quantity"]), Convert.ToDouble(itemRecord["LUC"]), "[Default]" + itemRecord["ItemID"].ToString(), 0, -1, IsSalesCreditNoteDetailsTable, recordOrder);

										totalCost += Convert.ToDouble(itemRecord["LUC"]) * Convert.ToInt32(dataRow["Quantity"]);
									}
									else
									{
										int leftOverReturnedQty = Convert.ToInt32(dataRow["Returned"]);

										string filter = string.Format("ReferenceTransactionID = '{0}' AND TransactionType = '2' AND ItemID = '{1}'", masterDataRow["SaleInvoiceTransactionID"], itemRecord["ItemID"].ToString());
										DataView dvSalesInventoryTransaction = new DataView(inventoryTransactionTable, filter, "RecordID DESC", DataViewRowState.CurrentRows);
										if(dvSalesInventoryTransaction != null)
										{
											foreach (DataRowView dataRowView in dvSalesInventoryTransaction)
											{
												if(leftOverReturnedQty == 0)
												{
													break;
												}
												int dvQty = Convert.ToInt32(dataRowView["Qty"]) * -1;
												int alreadyReturnedQty = CalculateAlreadyReturnedQuantity(inventoryTransactionTable, dataRowView.Row);

												dvQty -= alreadyReturnedQty;
												
												if(dvQty > 0)
												{
													int returnedQty = 0;
													if(leftOverReturnedQty >= dvQty)
													{
														returnedQty = dvQty;
													}
													else
													{
														returnedQty = leftOverReturnedQty;
													}

													// A ReferenceInventoryCostRecordID of 0 means the
													// sale row points at no cost row. The cost row is
													// instead found by batch, sold quantity, QtyIn 0,
													// cost and the invoice's SaleInvoiceTransactionID,
													// and its QtyOut is reduced by the returned amount.
													if(Convert.ToInt32(dataRowView["ReferenceInventoryCostRecordID"]) == 0)
													{
														#region Sales from fake inventory

														filter = string.Format("BatchNo = '{0}' AND QtyOut = '{1}' AND QtyIn = '0' AND Cost = '{2}' AND SaleInvoiceTransactionID = '{3}'",
															dataRowView["BatchNo"].ToString(), Convert.ToInt32(dataRowView["Qty"]) * -1, Convert.ToDouble(dataRowView["Cost"]), masterDataRow["SaleInvoiceTransactionID"].ToString());
														DataView dvFromInventoryCost = new DataView(inventoryCostTable, filter, null, DataViewRowState.CurrentRows);
														if(dvFromInventoryCost.Count > 0)
														{
															DataRow foundRecord = dvFromInventoryCost[0].Row;

															foundRecord["QtyOut"] = Convert.ToInt32(foundRecord["QtyOut"]) - returnedQty;

															totalCost += Convert.ToDouble(foundRecord["Cost"]) * returnedQty;

															AddNewInventoryTransactionRow(ref inventoryTransactionTable, dataRow, userID, DateTime.Now, returnedQty, Convert.ToDouble(foundRecord["Cost"]), dataRowView["BatchNo"].ToString(), Convert.ToInt32(foundRecord["RecordID"]), Convert.ToInt32(dataRowView["RecordID"]), IsSalesCreditNoteDetailsTable, recordOrder);

														}
														#endregion 
													}
													else
													{
														#region Sales from correct inventory
														// Otherwise the referenced cost row is found
														// directly by RecordID. Its QtyOut is reduced, and
														// the new ledger row points back to both that cost
														// row and the sale row.
														DataView dvFromInventoryCost = new DataView(inventoryCostTable, "RecordID = '" + Convert.ToInt32(dataRowView["ReferenceInventoryCostRecordID"]).ToString() + "'", null, DataViewRowState.CurrentRows);
														DataRow foundRecord = dvFromInventoryCost[0].Row;

														foundRecord["QtyOut"] = Convert.ToInt32(foundRecord["QtyOut"]) - returnedQty;

														totalCost += Convert.ToDouble(foundRecord["Cost"]) * returnedQty;

														AddNewInventoryTransactionRow(ref inventoryTransactionTable, dataRow, userID, DateTime.Now, returnedQty, Convert.ToDouble(foundRecord["Cost"]), dataRowView["BatchNo"].ToString(), Convert.ToInt32(foundRecord["RecordID"]), Convert.ToInt32(dataRowView["RecordID"]), IsSalesCreditNoteDetailsTable, recordOrder);
														#endregion
													}

													leftOverReturnedQty -= returnedQty;
												}
											}

											if(leftOverReturnedQty > 0)
											{
												// Under the expiry-date method the leftover stock is
												// stamped with the current time as its expiry.
												if(costingMethod == 3) // Expiry Date
												{
													AddNewInventoryCostRow(ref inventoryCostTable, dataRow, userID, DateTime.Now, leftOverReturnedQty, 0, -1, Convert.ToDouble(itemRecord["LUC"]), "[Default]" + itemRecord["ItemID"].ToString(), dataRow["TransactionID"].ToString(), DateTime.Now);										
												}
												else
												{
													AddNewInventoryCostRow(ref inventoryCostTable, dataRow, userID, DateTime.Now, leftOverReturnedQty, 0, -1, Convert.ToDouble(itemRecord["LUC"]), "[Default]" + itemRecord["ItemID"].ToString(), dataRow["TransactionID"].ToString(), expiryDate);
													
												}
												AddNewInventoryTransactionRow(ref inventoryTransactionTable, dataRow, userID, DateTime.Now, leftOverReturnedQty, Convert.ToDouble(itemRecord["LUC"]), "[Default]" + itemRecord["ItemID"].ToString(), 0, -1, IsSalesCreditNoteDetailsTable, recordOrder);

												totalCost += Convert.ToDouble(itemRecord["LUC"]) * leftOverReturnedQty;
											}
										}
									}
				
								}
							}
						}
						// For example, 4 units at 2.50 and 2 at 3.00 give a line Cost of 16.00.
						dataRow["Cost"] = totalCost;
					}
				}
			}
			#endregion
			#region "Update Database"
			using ( OleDbDataAdapter Adapter = new OleDbDataAdapter("SELECT * FROM InventoryTransactions", (OleDbConnection)conn))
			{
				// Only the pending changes are sent. The full table keeps its states, so the
				// Inventory recount below still sees added rows and skips deleted ones.
				DataTable dataTableChanges = inventoryTransactionTable.GetChanges();
				Adapter.UpdateCommand = updateCommand;
				Adapter.DeleteCommand = deleteCommand;
				Adapter.InsertCommand = insertCommand;
				if(dataTableChanges != null)
				{
					// Ledger rows are written before cost rows. ret is overwritten by the cost
					// write whenever that table has changes.
					ret = Adapter.Update(dataTableChanges) > 0;
				}
			}

			using ( OleDbDataAdapter Adapter = new OleDbDataAdapter("SELECT * FROM InventoryCost", (OleDbConnection)conn))
			{
				DataTable dataTableChanges = inventoryCostTable.GetChanges();
				Adapter.UpdateCommand = updateCostCommand;
				Adapter.DeleteCommand = deleteCostCommand;
				Adapter.InsertCommand = insertCostCommand;
				if(dataTableChanges != null)
				{
					ret = Adapter.Update(dataTableChanges) > 0;
				}
			}
			#endregion

			// Runs last so Inventory.Qty reflects every cost row added, changed or deleted above.
			UpdateInventoryTableFromInventoryCost(conn, tx, inventoryCostTable);
			return ret;
		}
		#endregion
	}

}
