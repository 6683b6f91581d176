/*
 * Reads and writes sale quotes and their detail lines through OleDb, and turns a quote into a sale
 * order or a sale invoice. Queries return DataTables, filled either by a data adapter or by
 * QueryHelper.ExecuteQuery. Update saves a master table and an optional details table inside one
 * transaction. The two conversion methods share one pattern: reserve a new transaction number,
 * copy the quote header, flag the quote with ConvertedID, copy each detail line and adjust item
 * stock, then commit and confirm the number, or roll back and cancel it. InsertDetailFromQuote and
 * UpdateItemQuantities are the per-line steps both conversions run, using commands built once and
 * reused.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;

using MelmeBex.DAL.Base;
using MelmeBex.DAL.Base.Sales;

namespace MelmeBex.DAL.OleDb.Sales
{
	/// <summary>
	/// Implements the <see cref="SalesQuotesBase"/> class.
	/// </summary>
	public class SalesQuotes : SalesQuotesBase
	{
		/// <summary>
		/// Returns quotes in a whole-day range, newest first, in a table named SaleQuotes. If
		/// toDate is earlier than fromDate, for example 5 May to 3 May, the bounds become 5 May and
		/// 4 May, no date can satisfy both tests, and the table comes back with no rows.
		/// </summary>
		public override DataTable GetByDate(DateTime fromDate, DateTime toDate)
		{
			// Both bounds are cut to midnight and the upper one moves a day on, so every time on
			// toDate is included. For example, 3 May 14:30 to 5 May 09:00 queries from 3 May 00:00
			// up to, but not including, 6 May 00:00.
			DateTime dateFrom = new DateTime(fromDate.Year, fromDate.Month, fromDate.Day, 0, 0, 0);
            DateTime dateTo = new DateTime(toDate.Year, toDate.Month, toDate.Day, 0, 0, 0);
            dateTo = dateTo.AddDays(1);

			DataTable table = new DataTable("SaleQuotes");
			// The connection, adapter and command all come from ConnectionHelper, so the provider
			// types are decided there. The command is attached to the connection by hand before
			// use.
			DbConnection conn = ConnectionHelper.CreateConnection();
			DbDataAdapter adapter = ConnectionHelper.CreateDataAdapter();
			DbCommand cmd = ConnectionHelper.CreateCommand();
			// The upper bound is exclusive, so a quote stamped exactly at midnight at the start of
			// the day after toDate is left out.
			string SQLStatement = @"SELECT * FROM SaleQuotes WHERE (SaleQuoteDate >= @fromdate) AND (SaleQuoteDate < @todate) ORDER BY SaleQuoteDate DESC";
			cmd.Connection = conn;
			cmd.CommandText = SQLStatement;
            cmd.Parameters.Add(QueryHelper.CreateInputDateTimeParam("@fromdate", "SaleQuoteDate", DataRowVersion.Current));
            cmd.Parameters.Add(QueryHelper.CreateInputDateTimeParam("@todate", "SaleQuoteDate", DataRowVersion.Current));

            // Index 0 feeds @fromdate and index 1 feeds @todate because that is the order they
            // were added, which is also the order of the placeholders in the statement.
            cmd.Parameters[0].Value = dateFrom;
            cmd.Parameters[1].Value = dateTo;

			adapter.SelectCommand = cmd;
			// Fill adds one row per matching quote. If the connection is closed, Fill opens it and
			// closes it again afterwards.
			adapter.Fill(table);

			return table;
		}

		/// <summary>
		/// Saves pending inserts, edits and deletions in masterDataTable to SaleQuotes, then any
		/// pending changes in detailsDataTable to SaleQuoteDetails, all in one transaction. On any
		/// exception the transaction is rolled back and the exception is rethrown, so a returned
		/// true means everything was committed.
		/// </summary>
		public override bool Update(DataTable masterDataTable, DataTable detailsDataTable)
		{
			bool result = false;
			DbConnection	conn = ConnectionHelper.CreateConnection();
			// Every command below is enlisted in this transaction. ADO.NET refuses to run a
			// command on this connection without it while the transaction is pending.
			DbTransaction	transaction = conn.BeginTransaction();

			try
			{
				// The seventeen placeholders are matched to parameters by position, because OleDb
				// binds parameters by order and not by name. The Add calls below must therefore
				// stay in the same order as the column list.
				string insertSQL = @"INSERT INTO SaleQuotes (TransactionID, SaleQuoteDate, CustomerPO, ShipVia,  Terms, SalesRepID, SalesTax, Freight,  BillingAddress, ShippingAddress, DeliveryDate, CustomerID,  SaleMemo, ShippingMethodID, ShipDate, Amount, ConvertedID)VALUES (@p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10,@p11, @p12, @p13, @p14, @p15, @p16, @p17)";
				OleDbCommand insertCmd			= new OleDbCommand(insertSQL, (OleDbConnection)conn);
				insertCmd.Transaction			= (OleDbTransaction)transaction;
				// Insert values come from each added row's Current version, the only version an
				// added row has.
				insertCmd.Parameters.Add("@p1", OleDbType.VarChar, 50, "TransactionID").SourceVersion					= DataRowVersion.Current;
				insertCmd.Parameters.Add("@p2", OleDbType.Date, 4, "SaleQuoteDate").SourceVersion						= DataRowVersion.Current;
				insertCmd.Parameters.Add("@p3", OleDbType.Integer, 4, "CustomerPO").SourceVersion						= DataRowVersion.Current;
				insertCmd.Parameters.Add("@p4", OleDbType.VarChar, 30, "ShipVia").SourceVersion							= DataRowVersion.Current;
				insertCmd.Parameters.Add("@p5", OleDbType.VarChar, 50, "Terms").SourceVersion							= DataRowVersion.Current;
				insertCmd.Parameters.Add("@p6", OleDbType.VarChar, 50, "SalesRepID").SourceVersion						= DataRowVersion.Current;
				insertCmd.Parameters.Add("@p7", OleDbType.Double, 8, "SalesTax").SourceVersion							= DataRowVersion.Current;
				insertCmd.Parameters.Add("@p8", OleDbType.Double, 8, "Freight").SourceVersion							= DataRowVersion.Current;
				insertCmd.Parameters.Add("@p9", OleDbType.VarChar, 200, "BillingAddress").SourceVersion				= DataRowVersion.Current;
				insertCmd.Parameters.Add("@p10", OleDbType.VarChar, 200, "ShippingAddress").SourceVersion				= DataRowVersion.Current;
				insertCmd.Parameters.Add("@p11", OleDbType.Date, 4, "DeliveryDate").SourceVersion						= DataRowVersion.Current;
				insertCmd.Parameters.Add("@p12", OleDbType.VarChar, 50, "CustomerID").SourceVersion						= DataRowVersion.Current;
				insertCmd.Parameters.Add("@p13", OleDbType.VarChar, 50, "SaleMemo").SourceVersion						= DataRowVersion.Current;
				insertCmd.Parameters.Add("@p14", OleDbType.VarChar, 50, "ShippingMethodID").SourceVersion				= DataRowVersion.Current;
				insertCmd.Parameters.Add("@p15", OleDbType.Date, 4, "ShipDate").SourceVersion							= DataRowVersion.Current;
				insertCmd.Parameters.Add("@p16", OleDbType.Double, 8, "Amount").SourceVersion							= DataRowVersion.Current;
				insertCmd.Parameters.Add("@p17", OleDbType.Integer, 5, "ConvertedID").SourceVersion						= DataRowVersion.Current;

				string deleteSQL = "DELETE FROM SaleQuotes WHERE TransactionID = @p1";
				OleDbCommand deleteCmd			= new OleDbCommand(deleteSQL, (OleDbConnection)conn);
				deleteCmd.Transaction			= (OleDbTransaction)transaction;
				// The key is read from the Original version because deleted rows have no Current
				// version. The row is then found by the key value that is stored in the database.
				deleteCmd.Parameters.Add("@p1", OleDbType.VarChar ,50, "TransactionID").SourceVersion				= DataRowVersion.Original;

				// TransactionID is not in the SET list. The row is found through @p17, which holds
				// the key's Original value, while the other sixteen columns take their Current
				// values.
				string updateSQL				= "UPDATE SaleQuotes SET  SaleQuoteDate = @p1, CustomerPO = @p2, ShipVia = @p3,  Terms = @p4, SalesRepID = @p5, SalesTax = @p6, Freight = @p7,  BillingAddress = @p8, ShippingAddress = @p9, DeliveryDate = @p10, CustomerID = @p11,  SaleMemo = @p12, ShippingMethodID = @p13, ShipDate = @p14, Amount = @p15,  ConvertedID = @p16 WHERE TransactionID = @p17";
				OleDbCommand updateCmd			= new OleDbCommand(updateSQL, (OleDbConnection)conn);
				updateCmd.Transaction			= (OleDbTransaction)transaction;
				updateCmd.Parameters.Add("@p1", OleDbType.Date, 4, "SaleQuoteDate").SourceVersion						= DataRowVersion.Current;
				updateCmd.Parameters.Add("@p2", OleDbType.Integer, 4, "CustomerPO").SourceVersion						= DataRowVersion.Current;
				updateCmd.Parameters.Add("@p3", OleDbType.VarChar, 30, "ShipVia").SourceVersion							= DataRowVersion.Current;
				updateCmd.Parameters.Add("@p4", OleDbType.VarChar, 50, "Terms").SourceVersion							= DataRowVersion.Current;
				updateCmd.Parameters.Add("@p5", OleDbType.VarChar, 50, "SalesRepID").SourceVersion						= DataRowVersion.Current;
				updateCmd.Parameters.Add("@p6", OleDbType.Double, 8, "SalesTax").SourceVersion							= DataRowVersion.Current;
				updateCmd.Parameters.Add("@p7", OleDbType.Double, 8, "Freight").SourceVersion							= DataRowVersion.Current;
				updateCmd.Parameters.Add("@p8", OleDbType.VarChar, 200, "BillingAddress").SourceVersion				= DataRowVersion.Current;
				updateCmd.Parameters.Add("@p9", OleDbType.VarChar, 200, "ShippingAddress").SourceVersion				= DataRowVersion.Current;
				updateCmd.Parameters.Add("@p10", OleDbType.Date, 4, "DeliveryDate").SourceVersion						= DataRowVersion.Current;
				updateCmd.Parameters.Add("@p11", OleDbType.VarChar, 50, "CustomerID").SourceVersion						= DataRowVersion.Current;
				updateCmd.Parameters.Add("@p12", OleDbType.VarChar, 50, "SaleMemo").SourceVersion						= DataRowVersion.Current;
				updateCmd.Parameters.Add("@p13", OleDbType.VarChar, 50, "ShippingMethodID").SourceVersion				= DataRowVersion.Current;
				updateCmd.Parameters.Add("@p14", OleDbType.Date, 4, "ShipDate").SourceVersion							= DataRowVersion.Current;
				updateCmd.Parameters.Add("@p15", OleDbType.Double, 8, "Amount").SourceVersion							= DataRowVersion.Current;
				updateCmd.Parameters.Add("@p16", OleDbType.Integer, 5, "ConvertedID").SourceVersion						= DataRowVersion.Current;
				// @p17 is added last because its placeholder comes last, in the WHERE clause.
				// Added earlier, positional binding would feed it one of the SET values.
				updateCmd.Parameters.Add("@p17", OleDbType.VarChar ,50, "TransactionID").SourceVersion					= DataRowVersion.Original;

				OleDbDataAdapter adapter		= new OleDbDataAdapter("SELECT * FROM SaleQuotes", (OleDbConnection)conn);
				using(adapter)
				{
					adapter.InsertCommand		= insertCmd;
					adapter.DeleteCommand		= deleteCmd;
					adapter.UpdateCommand		= updateCmd;
					// With this off, master rows keep their Added, Modified or Deleted state after
					// the adapter runs. If the details save fails and the transaction rolls back,
					// the table still holds the changes and the call can be repeated.
					adapter.AcceptChangesDuringUpdate	= false;
					// Sends one command per changed row, choosing insert, update or delete by the
					// row's state. Unchanged rows send nothing.
					adapter.Update(masterDataTable);
				}


				// If there is any change in the details
				if(detailsDataTable != null)
				{
					DataTable changes = detailsDataTable.GetChanges();
					// GetChanges returns null when nothing is pending, and && then skips the save.
					// The full details table, not the changes copy, is what goes to
					// QueryHelper.UpdateTable, and its row states are accepted only when that call
					// returns true.
					if((changes!=null) && QueryHelper.UpdateTable(conn, transaction, detailsDataTable, "SaleQuoteDetails"))
						detailsDataTable.AcceptChanges();
				}


				// Master row states are accepted only after both tables have been written without
				// an exception.
				masterDataTable.AcceptChanges();
			
				transaction.Commit();
				result = true;
			}
			catch 
			{
				transaction.Rollback();
				result = false;
				throw;
			}

			return result;
		}
		/// <summary>
		/// Delegates to SalesQuotesBase. This class adds no behaviour of its own here.
		/// </summary>
		public override bool Update(DataTable masterDataTable, DataTable detailsDataTable, string userID)
		{
			return base.Update (masterDataTable, detailsDataTable, userID);
		}
		/// <summary>
		/// Returns all quotes for one customer. The ID is placed inside a quoted literal after
		/// EscapeLiteral doubles its single quotes, so an ID written A'B is sent as 'A''B'.
		/// </summary>
		public override DataTable GetByCustomerID(string customerID)
		{
			return QueryHelper.ExecuteQuery("SELECT * FROM SaleQuotes WHERE CustomerID = '" + EscapeLiteral(customerID) + "'", "SaleQuotes");
		}
		public override System.Data.DataTable GetByTransactionID(string transactionID)
		{
			return base.GetByTransactionID (transactionID);
		}
		/// <summary>
		/// The quote ID is an Int32 and is written into the statement as digits, so it needs no
		/// quoting. The result table is named SaleQuotes.
		/// </summary>
		public override DataTable GetByQuoteID(Int32 quoteID)
		{
			string SQLString = "SELECT * FROM SaleQuotes WHERE SaleQuoteID = " + quoteID.ToString();
			return QueryHelper.ExecuteQuery(SQLString, "SaleQuotes");
		}
		public override bool DeleteQuote(string transactionID)
		{
			return base.DeleteQuote (transactionID);
		}
		/// <summary>
		/// Returns the detail lines of one quote, matched on TransactionID, in a table named
		/// SaleQuoteDetails. The ID is escaped the same way as in GetByCustomerID.
		/// </summary>
		public override DataTable GetDetails(string transactionID)
		{
			string SQLString = "SELECT * FROM SaleQuoteDetails WHERE TransactionID = '" + EscapeLiteral(transactionID) + "'";
			return QueryHelper.ExecuteQuery(SQLString, "SaleQuoteDetails");
		}

		/// <summary>
		/// Doubles each single quote so the value can sit inside a single-quoted SQL literal. Null
		/// stays null, and concatenating null in C# adds nothing, so the caller's query then
		/// compares against an empty literal.
		/// </summary>
		private static string EscapeLiteral(string value)
		{
			return value == null ? null : value.Replace("'", "''");
		}

		private static void AddTransactionIDParam(DbCommand cmd, string transactionID)
		{
			DbParameter param		= cmd.CreateParameter();
			param.ParameterName		= "@transactionid";
			param.Value				= (object)transactionID ?? DBNull.Value;
			cmd.Parameters.Add(param);
		}

		/// <summary>
		/// Copies a quote into SaleOrders and SaleOrderDetails under a newly generated sale-order
		/// number. It then marks the quote with ConvertedID 1 and moves each line's quantity from
		/// available stock to the quantity on sale orders. It returns false after rolling back when
		/// no quote matches, or when the header insert or the flag update affects no row; any
		/// exception is rolled back and rethrown.
		/// </summary>
		public override bool ConvertToOrder(string transactionID)
		{
			bool	result = false;
			DbConnection	conn			= ConnectionHelper.CreateConnection();
			TransactionNumberGenerator noGen			= new TransactionNumberGenerator();
			// The number is taken before the transaction begins. Every exit below therefore either
			// hands it back through CancelNo or confirms it through CommitedNo.
			string	transactionNo		= noGen.GetNextNo(TransactionType.SALE_ORDER);
			DbTransaction	transaction		= conn.BeginTransaction();
			try
			{

				// Copy the sale quote
				DbCommand	readQuoteCmd	= conn.CreateCommand();
				readQuoteCmd.Transaction	= transaction;
				readQuoteCmd.CommandText	= "SELECT * FROM SaleQuotes WHERE TransactionID = @transactionid";
				AddTransactionIDParam(readQuoteCmd, transactionID);
				DbDataReader quoteReader	= readQuoteCmd.ExecuteReader();

				// copy over the header
				using(quoteReader)
				{
					// If no quote matches, no header is written and result stays false; the
					// conversion then stops below and gives its number back.
					if(quoteReader.Read())
					{
					
					
						DbCommand	cmd				= conn.CreateCommand();
						cmd.Transaction				= transaction;
						cmd.CommandText				= "INSERT INTO SaleOrders (TransactionID,  SaleOrderDate,  CustomerPO, ShipVia,  Terms,  SalesRepID, SalesTax,  Freight, BillingAddress, ShippingAddress, DeliveryDate, CustomerID,  SaleMemo, ShippingMethodID, Amount, ShipDate) VALUES ( @transactionid,  @saleorderdate,  @customerpo, @shipvia,  @terms, @salesrepid, @salestax, @freight, @billingaddress, @shippingaddress, @deliverydate, @customerid, @salememo, @shippingmethodid, @amount, @shipdate)";

						// Parameters are added in the order of the VALUES placeholders, which is
						// what positional binding matches. That is why @saleorderdate is built
						// first but added second.
						OleDbParameter param		= new OleDbParameter("@saleorderdate", OleDbType.Date, 8, "SaleOrderDate");
                        cmd.Parameters.Add(QueryHelper.CreateInputStringParam("@transactionid", "TransactionID", 50, DataRowVersion.Current));
						cmd.Parameters.Add(param);
                        cmd.Parameters.Add(QueryHelper.CreateInputInt32Param("@customerpo", "CustomerPO", DataRowVersion.Current));
                        cmd.Parameters.Add(QueryHelper.CreateInputStringParam("@shipvia", "ShipVia", 50, DataRowVersion.Current));
                        cmd.Parameters.Add(QueryHelper.CreateInputStringParam("@terms", "Terms", 50, DataRowVersion.Current));
                        cmd.Parameters.Add(QueryHelper.CreateInputStringParam("@salesrepid", "SalesRepID", 30, DataRowVersion.Current));
                        cmd.Parameters.Add(QueryHelper.CreateInputDoubleParam("@salestax", "SalesTax", DataRowVersion.Current));
                        cmd.Parameters.Add(QueryHelper.CreateInputDoubleParam("@freight", "Freight", DataRowVersion.Current));
                        cmd.Parameters.Add(QueryHelper.CreateInputStringParam("@billingaddress", "BillingAddress", 200, DataRowVersion.Current));
                        cmd.Parameters.Add(QueryHelper.CreateInputStringParam("@shippingaddress", "ShippingAddress", 200, DataRowVersion.Current));
						
                        param						= new OleDbParameter("@deliverydate", OleDbType.Date, 8, "DeliveryDate");
                        cmd.Parameters.Add(param);
                        cmd.Parameters.Add(QueryHelper.CreateInputStringParam("@customerid", "CustomerID", 50, DataRowVersion.Current));
                        cmd.Parameters.Add(QueryHelper.CreateInputStringParam("@salememo", "SaleMemo", 50, DataRowVersion.Current));
                        cmd.Parameters.Add(QueryHelper.CreateInputStringParam("@shippingmethodid", "ShippingMethodID", 30, DataRowVersion.Current));
                        cmd.Parameters.Add(QueryHelper.CreateInputDoubleParam("@amount", "Amount", DataRowVersion.Current));
						
                        param						= new OleDbParameter("@shipdate", OleDbType.Date, 9, "ShipDate");
                        cmd.Parameters.Add(param);

						// Values are assigned by name once all parameters exist. The new order
						// gets the generated number, and every other column is copied from the
						// quote row, with SaleQuoteDate becoming SaleOrderDate.
						cmd.Parameters["@transactionid"].Value	= transactionNo;
						cmd.Parameters["@saleorderdate"].Value	= quoteReader["SaleQuoteDate"];
						cmd.Parameters["@customerpo"].Value		= quoteReader["customerpo"];
						cmd.Parameters["@shipvia"].Value		= quoteReader["ShipVia"];
						cmd.Parameters["@terms"].Value			= quoteReader["Terms"];
						cmd.Parameters["@salesrepid"].Value		= quoteReader["SalesRepID"];
						cmd.Parameters["@salestax"].Value		= quoteReader["SalesTax"];
						cmd.Parameters["@freight"].Value		= quoteReader["freight"];
						cmd.Parameters["@billingaddress"].Value	= quoteReader["BillingAddress"];
						cmd.Parameters["@shippingaddress"].Value = quoteReader["ShippingAddress"];
						cmd.Parameters["@deliverydate"].Value	= quoteReader["DeliveryDate"];
						cmd.Parameters["@customerid"].Value		= quoteReader["CustomerID"];
						cmd.Parameters["@salememo"].Value		= quoteReader["SaleMemo"];
						cmd.Parameters["@shippingmethodid"].Value = quoteReader["ShippingMethodID"];
						cmd.Parameters["@amount"].Value			= quoteReader["Amount"];
						cmd.Parameters["@shipdate"].Value		= quoteReader["ShipDate"];

						// result is true only if the insert affected a row.
						result							= cmd.ExecuteNonQuery() > 0;

						// Now, set the Quote's Converted ID = 1
						DbCommand	convert					= conn.CreateCommand();
						convert.Transaction					= transaction;
						convert.CommandText					= "UPDATE SaleQuotes SET ConvertedID = 1 WHERE TransactionID = @transactionid";
						AddTransactionIDParam(convert, transactionID);
						// Because && short-circuits, the flag update is skipped when the insert
						// affected no row. result stays true only if both statements changed a
						// row.
						result								= result && convert.ExecuteNonQuery() > 0;
						convert.Dispose();
						
					}
				}
				// Returning from inside the try bypasses the catch, so this rollback and CancelNo
				// are the only cleanup on this path.
				if(!result)
				{
					transaction.Rollback();
					noGen.CancelNo(TransactionType.SALE_ORDER, transactionNo);
					return result;
				}

				// Copy over the details

				DbCommand	detailsCmd					= conn.CreateCommand();
				detailsCmd.Transaction						= transaction;
				// This insert is prepared once and then run again for every quote line, with only
				// the parameter values changing between runs.
				detailsCmd.CommandText						= "INSERT INTO SaleOrderDetails ( TransactionID, ItemID, Description, Quantity, UnitPrice, LUC, Amount, Remark)VALUES ( @transactionid, @itemid, @description, @quantity, @unitprice, @luc, @amount, @remark)";
                detailsCmd.Parameters.Add(QueryHelper.CreateInputStringParam("@transactionid", "TransactionID", 50, DataRowVersion.Current));
                detailsCmd.Parameters.Add(QueryHelper.CreateInputStringParam("@itemid", "ItemID", 50, DataRowVersion.Current));
                detailsCmd.Parameters.Add(QueryHelper.CreateInputStringParam("@description", "Description", 50, DataRowVersion.Current));
                detailsCmd.Parameters.Add(QueryHelper.CreateInputInt32Param("@quantity", "Quantity", DataRowVersion.Current));
                detailsCmd.Parameters.Add(QueryHelper.CreateInputDoubleParam("@unitprice", "UnitPrice", DataRowVersion.Current));
                detailsCmd.Parameters.Add(QueryHelper.CreateInputDoubleParam("@luc", "LUC", DataRowVersion.Current));
                detailsCmd.Parameters.Add(QueryHelper.CreateInputDoubleParam("@amount", "Amount", DataRowVersion.Current));
                detailsCmd.Parameters.Add(QueryHelper.CreateInputStringParam("@remark", "Remark", 50, DataRowVersion.Current));
				detailsCmd.Prepare();
				
				// Now update the items that are now on SO instead of quote.
				DbCommand	itemCmd						= conn.CreateCommand();
				itemCmd.Transaction						= transaction;
				// UpdateItemQuantities puts the same line quantity into both quantity parameters.
				// For example, a line of 5 takes QtyAvailable from 20 to 15 and QtyOnSO from 3 to
				// 8.
				itemCmd.CommandText						= "UPDATE Items SET QtyAvailable = QtyAvailable - @qtyavailble, QtyOnSO = QtyOnSO + @qtyonso WHERE ItemID = @itemid";
                itemCmd.Parameters.Add(QueryHelper.CreateInputInt32Param("@qtyavailable", "QtyAvailable", DataRowVersion.Current));
                itemCmd.Parameters.Add(QueryHelper.CreateInputInt32Param("@qtyonso", "QtyOnSO", DataRowVersion.Current));
                itemCmd.Parameters.Add(QueryHelper.CreateInputStringParam("@itemid", "ItemID", 50, DataRowVersion.Current));

				// The same variables are reused for the details query. The header reader was
				// disposed when its using block ended.
				readQuoteCmd							= conn.CreateCommand();
				readQuoteCmd.Transaction				= transaction;
				readQuoteCmd.CommandText				= "SELECT * FROM SaleQuoteDetails WHERE TransactionID = @transactionid";
				AddTransactionIDParam(readQuoteCmd, transactionID);
				quoteReader								= readQuoteCmd.ExecuteReader();

				using(quoteReader)
				{
					
					// The two helpers' return values are not used here. Only an exception stops
					// the loop and leads to the rollback.
					while(quoteReader.Read())
					{
	
						InsertDetailFromQuote(detailsCmd, quoteReader, transactionNo);
						UpdateItemQuantities(itemCmd, quoteReader);

					}
				}
				

				transaction.Commit();
				// The sale-order number is confirmed only after Commit has returned.
				noGen.CommitedNo(TransactionType.SALE_ORDER, transactionNo);

			}
			catch
			{
				transaction.Rollback();
				noGen.CancelNo(TransactionType.SALE_ORDER, transactionNo);
				throw;
			}
			// Reaching this point means the header step set result to true, so a completed
			// conversion returns true.
			return result;
		}
		/// <summary>
		/// Fills the prepared detail insert from the reader's current row and runs it, returning
		/// whether a row was inserted. The transactionID argument carries the new document number,
		/// which replaces the quote's own ID. The reader must already be positioned on a row by
		/// Read.
		/// </summary>
		private bool InsertDetailFromQuote(DbCommand cmd, DbDataReader quoteReader, string transactionID)
		{
			bool result						= false;
			cmd.Parameters["@transactionid"].Value	=	transactionID;
			cmd.Parameters["@itemid"].Value	= quoteReader["ItemID"];
			cmd.Parameters["@description"].Value = quoteReader["Description"];
			cmd.Parameters["@quantity"].Value = quoteReader["Quantity"];
			cmd.Parameters["@unitprice"].Value = quoteReader["UnitPrice"];
			cmd.Parameters["@luc"].Value	= quoteReader["LUC"];
			cmd.Parameters["@amount"].Value	= quoteReader["Amount"];
			cmd.Parameters["@remark"].Value	= quoteReader["Remark"];

			result							= cmd.ExecuteNonQuery() > 0;
			return result;

		}
		/// <summary>
		/// Sets the three parameters by position: the line quantity goes into both quantity slots
		/// and ItemID into the third, matching the order they were added in both conversions.
		/// Returns whether any Items row was updated, which is false when no item has that ID.
		/// </summary>
		private bool UpdateItemQuantities(DbCommand cmd, DbDataReader quoteReader)
		{
			bool result						= false;
			cmd.Parameters[0].Value			= quoteReader["Quantity"];
			cmd.Parameters[1].Value			= quoteReader["Quantity"];
			cmd.Parameters[2].Value			= quoteReader["ItemID"];
			result							= cmd.ExecuteNonQuery() > 0;
			return result;

		}
		/// <summary>
		/// Follows the same flow as ConvertToOrder, with four differences. The target tables are
		/// SaleInvoices and SaleInvoiceDetails, the number comes from the sale-invoice sequence,
		/// ConvertedID is set to 2, and stock leaves both QtyAvailable and QtyOnHand.
		/// </summary>
		public override bool ConvertToInvoice(string transactionID)
		{
			bool	result = false;
			DbConnection	conn			= ConnectionHelper.CreateConnection();
			TransactionNumberGenerator noGen			= new TransactionNumberGenerator();
			string	transactionNo		= noGen.GetNextNo(TransactionType.SALE_INVOICE);
			DbTransaction	transaction		= conn.BeginTransaction();
			try
			{

				// Copy the sale quote
				DbCommand	readQuoteCmd	= conn.CreateCommand();
				readQuoteCmd.Transaction	= transaction;
				readQuoteCmd.CommandText	= "SELECT * FROM SaleQuotes WHERE TransactionID = @transactionid";
				AddTransactionIDParam(readQuoteCmd, transactionID);
				DbDataReader quoteReader	= readQuoteCmd.ExecuteReader();

				// copy over the header
				using(quoteReader)
				{
					if(quoteReader.Read())
					{
					
					
						DbCommand	cmd				= conn.CreateCommand();
						cmd.Transaction				= transaction;
						// Sixteen columns are written here. Unlike the sale-order insert, ShipDate
						// is not in the list, and the two totals replace Amount.
						cmd.CommandText				= "INSERT INTO SaleInvoices (TransactionID,  SaleInvoiceDate,  CustomerPO, ShipVia,  Terms,  SalesRepID, SalesTax,  Freight, BillingAddress, ShippingAddress, DeliveryDate, CustomerID,  SaleMemo, ShippingMethodID, GrandTotal, NetDueAmount) VALUES ( @transactionid,  @saleinvoicedate,  @customerpo, @shipvia,  @terms, @salesrepid, @salestax, @freight, @billingaddress, @shippingaddress, @deliverydate, @customerid, @salememo, @shippingmethodid, @grandtotal, @netdueamount)";

						OleDbParameter param		= new OleDbParameter("@saleinvoicedate", OleDbType.Date, 8, "SaleInvoiceDate");
                        cmd.Parameters.Add(QueryHelper.CreateInputStringParam("@transactionid", "TransactionID", 50, DataRowVersion.Current));
						cmd.Parameters.Add(param);
                        cmd.Parameters.Add(QueryHelper.CreateInputInt32Param("@customerpo", "CustomerPO", DataRowVersion.Current));
                        cmd.Parameters.Add(QueryHelper.CreateInputStringParam("@shipvia", "ShipVia", 50, DataRowVersion.Current));
                        cmd.Parameters.Add(QueryHelper.CreateInputStringParam("@terms", "Terms", 50, DataRowVersion.Current));
                        cmd.Parameters.Add(QueryHelper.CreateInputStringParam("@salesrepid", "SalesRepID", 30, DataRowVersion.Current));
                        cmd.Parameters.Add(QueryHelper.CreateInputDoubleParam("@salestax", "SalesTax", DataRowVersion.Current));
                        cmd.Parameters.Add(QueryHelper.CreateInputDoubleParam("@freight", "Freight", DataRowVersion.Current));
                        cmd.Parameters.Add(QueryHelper.CreateInputStringParam("@billingaddress", "BillingAddress", 200, DataRowVersion.Current));
                        cmd.Parameters.Add(QueryHelper.CreateInputStringParam("@shippingaddress", "ShippingAddress", 200, DataRowVersion.Current));
						
                        param						= new OleDbParameter("@deliverydate", OleDbType.Date, 8, "DeliveryDate");
                        cmd.Parameters.Add(param);
                        cmd.Parameters.Add(QueryHelper.CreateInputStringParam("@customerid", "CustomerID", 50, DataRowVersion.Current));
                        cmd.Parameters.Add(QueryHelper.CreateInputStringParam("@salememo", "SaleMemo", 50, DataRowVersion.Current));
                        cmd.Parameters.Add(QueryHelper.CreateInputStringParam("@shippingmethodid", "ShippingMethodID", 30, DataRowVersion.Current));
                        cmd.Parameters.Add(QueryHelper.CreateInputDoubleParam("@grandtotal", "GrandTotal", DataRowVersion.Current));
                        cmd.Parameters.Add(QueryHelper.CreateInputDoubleParam("@netdueamount", "NetDueAmount", DataRowVersion.Current));
						

						cmd.Parameters["@transactionid"].Value	= transactionNo;
						cmd.Parameters["@saleinvoicedate"].Value	= quoteReader["SaleQuoteDate"];
						cmd.Parameters["@customerpo"].Value		= quoteReader["customerpo"];
						cmd.Parameters["@shipvia"].Value		= quoteReader["ShipVia"];
						cmd.Parameters["@terms"].Value			= quoteReader["Terms"];
						cmd.Parameters["@salesrepid"].Value		= quoteReader["SalesRepID"];
						cmd.Parameters["@salestax"].Value		= quoteReader["SalesTax"];
						cmd.Parameters["@freight"].Value		= quoteReader["freight"];
						cmd.Parameters["@billingaddress"].Value	= quoteReader["BillingAddress"];
						cmd.Parameters["@shippingaddress"].Value = quoteReader["ShippingAddress"];
						cmd.Parameters["@deliverydate"].Value	= quoteReader["DeliveryDate"];
						cmd.Parameters["@customerid"].Value		= quoteReader["CustomerID"];
						cmd.Parameters["@salememo"].Value		= quoteReader["SaleMemo"];
						cmd.Parameters["@shippingmethodid"].Value = quoteReader["ShippingMethodID"];
						// The quote's single Amount fills both totals. A quote of 250.00 becomes
						// an invoice with GrandTotal 250.00 and NetDueAmount 250.00.
						cmd.Parameters["@grandtotal"].Value			= quoteReader["Amount"];
						cmd.Parameters["@netdueamount"].Value		= quoteReader["Amount"];
						

						result							= cmd.ExecuteNonQuery() > 0;

						// Now, set the Quote's Converted ID = 2
						DbCommand	convert					= conn.CreateCommand();
						convert.Transaction					= transaction;
						convert.CommandText					= "UPDATE SaleQuotes SET ConvertedID = 2 WHERE TransactionID = @transactionid";
						AddTransactionIDParam(convert, transactionID);
						result								= result && convert.ExecuteNonQuery() > 0;
						convert.Dispose();
						
					}
				}
				// As in ConvertToOrder, this early return bypasses the catch, so the rollback and
				// the number cancel here are its only cleanup.
				if(!result)
				{
					transaction.Rollback();
					noGen.CancelNo(TransactionType.SALE_INVOICE, transactionNo);
					return result;
				}

				// Copy over the details

				DbCommand	detailsCmd					= conn.CreateCommand();
				detailsCmd.Transaction						= transaction;
				detailsCmd.CommandText						= "INSERT INTO SaleInvoiceDetails ( TransactionID, ItemID, Description, Quantity, UnitPrice, LUC, Amount, Remark)VALUES ( @transactionid, @itemid, @description, @quantity, @unitprice, @luc, @amount, @remark)";
                detailsCmd.Parameters.Add(QueryHelper.CreateInputStringParam("@transactionid", "TransactionID", 50, DataRowVersion.Current));
                detailsCmd.Parameters.Add(QueryHelper.CreateInputStringParam("@itemid", "ItemID", 50, DataRowVersion.Current));
                detailsCmd.Parameters.Add(QueryHelper.CreateInputStringParam("@description", "Description", 50, DataRowVersion.Current));
                detailsCmd.Parameters.Add(QueryHelper.CreateInputInt32Param("@quantity", "Quantity", DataRowVersion.Current));
                detailsCmd.Parameters.Add(QueryHelper.CreateInputDoubleParam("@unitprice", "UnitPrice", DataRowVersion.Current));
                detailsCmd.Parameters.Add(QueryHelper.CreateInputDoubleParam("@luc", "LUC", DataRowVersion.Current));
                detailsCmd.Parameters.Add(QueryHelper.CreateInputDoubleParam("@amount", "Amount", DataRowVersion.Current));
                detailsCmd.Parameters.Add(QueryHelper.CreateInputStringParam("@remark", "Remark", 50, DataRowVersion.Current));
				detailsCmd.Prepare();
				
				// Now update the items that are now invoiced instead of quoted.
				DbCommand	itemCmd						= conn.CreateCommand();
				itemCmd.Transaction						= transaction;
				// Invoicing takes the line quantity off both available and on-hand stock. For
				// example, a line of 5 moves QtyAvailable from 20 to 15 and QtyOnHand from 30 to
				// 25.
				itemCmd.CommandText						= "UPDATE Items SET QtyAvailable = QtyAvailable - @qtyavailble, QtyOnHand = QtyOnHand - @qtyonhand WHERE ItemID = @itemid";
                itemCmd.Parameters.Add(QueryHelper.CreateInputInt32Param("@qtyavailable", "QtyAvailable", DataRowVersion.Current));
                itemCmd.Parameters.Add(QueryHelper.CreateInputInt32Param("@qtyonhand", "QtyOnHand", DataRowVersion.Current));
                itemCmd.Parameters.Add(QueryHelper.CreateInputStringParam("@itemid", "ItemID", 50, DataRowVersion.Current));
				
				
	
				readQuoteCmd							= conn.CreateCommand();
				readQuoteCmd.Transaction				= transaction;
				readQuoteCmd.CommandText				= "SELECT * FROM SaleQuoteDetails WHERE TransactionID = @transactionid";
				AddTransactionIDParam(readQuoteCmd, transactionID);
				quoteReader								= readQuoteCmd.ExecuteReader();

				using(quoteReader)
				{
					
					while(quoteReader.Read())
					{
	
						InsertDetailFromQuote(detailsCmd, quoteReader, transactionNo);
						UpdateItemQuantities(itemCmd, quoteReader);

					}
				}
				

				transaction.Commit();
				// The invoice number is confirmed only once Commit has returned.
				noGen.CommitedNo(TransactionType.SALE_INVOICE, transactionNo);

			}
			catch
			{
				transaction.Rollback();
				// Any exception from the header, the detail lines or the stock updates hands the
				// reserved invoice number back here.
				noGen.CancelNo(TransactionType.SALE_INVOICE, transactionNo);
				throw;
			}
			return result;
		}
	}
}
