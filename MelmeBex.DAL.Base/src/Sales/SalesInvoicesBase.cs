/*
 * Declares overridable sales-invoice operations. These cover reads by date, transaction, invoice
 * ID, customer and sales order, outstanding invoices, a save that also takes sales-order rows,
 * deletion, detail reads, sales-order lookups, IMEI lists, barcode handling and stock-out. Every
 * member returns null, false or 0 in this class.
 */
namespace MelmeBex.DAL.Base.Sales
{
	using System;
	
	public class SalesInvoicesBase : System.Object {
		
		public virtual System.Data.DataTable GetByDate(System.DateTime fromDate, System.DateTime toDate) {
			return default(System.Data.DataTable);
		}
		
		/// <summary>
		/// The save takes the current master row, the master and detail tables, a sales-orders
		/// table, the userID and an isNewRecord flag. The base ignores all six arguments and
		/// returns false.
		/// </summary>
		public virtual bool Update(System.Data.DataRow currentMasterRow, System.Data.DataTable masterDataTable, System.Data.DataTable detailsDataTable, System.Data.DataTable salesOrdersDataTable, string userID, bool isNewRecord) {
			return default(bool);
		}
		
		public virtual System.Data.DataTable GetByTransactionID(string transactionID) {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetByInvoiceID(int invoiceID) {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetInvoicesBySaleOrder(string transactionID) {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetByCustomerID(string customerID) {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetOutstandingByCustomerID(string customerID) {
			return default(System.Data.DataTable);
		}
		
		public virtual bool DeleteSalesInvoice(System.Data.DataRow masterRow, System.Data.DataTable masterDataTable, string userID) {
			return default(bool);
		}
		
		public virtual System.Data.DataTable GetDetails(string transactionID) {
			return default(System.Data.DataTable);
		}
		
		/// <summary>
		/// This overload adds fromSaleOrders, so one method name serves both details stored on the
		/// invoice and details drawn from sales orders. Both overloads return null here.
		/// </summary>
		public virtual System.Data.DataTable GetDetails(string transactionID, bool fromSaleOrders) {
			return default(System.Data.DataTable);
		}
		
		/// <summary>
		/// excludeClosedOrder is meant to filter out closed orders. The base returns null
		/// regardless of its value.
		/// </summary>
		public virtual System.Data.DataTable GetSalesOrdersForCustomer(string customerID, bool excludeClosedOrder) {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetSalesOrdersDetails(string transactionID) {
			return default(System.Data.DataTable);
		}
		
		/// <summary>
		/// There are three IMEI reads. GetIMEIListForSalesItem and GetIMEIListForSalesOrder both
		/// take a transactionID and an itemID, while GetIMEIList takes the transactionID alone. All
		/// three return null here, and UpdateIMEIList returns false.
		/// </summary>
		public virtual System.Data.DataTable GetIMEIListForSalesItem(string transactionID, string itemID) {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetIMEIListForSalesOrder(string transactionID, string itemID) {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetIMEIList(string transactionID) {
			return default(System.Data.DataTable);
		}
		
		public virtual bool UpdateIMEIList(System.Data.DataTable imeiDataTable) {
			return default(bool);
		}
		
		/// <summary>
		/// Takes both the invoice transactionID and the sales-order transactionID, so a derived
		/// class can scope the apply details to one pairing. The base returns null.
		/// </summary>
		public virtual System.Data.DataTable GetApplyForSaleOrderDetails(string transactionID, string salesOrderTransactionID) {
			return default(System.Data.DataTable);
		}
		
		/// <summary>
		/// The ref contentCodes table is left exactly as the caller passed it, and the count
		/// returned is 0.
		/// </summary>
		public virtual int FindBarcodes(string barcode, ref System.Data.DataTable contentCodes) {
			return default(int);
		}
		
		public virtual System.Data.DataTable GetAssociatedBarcodes(string transactionID) {
			return default(System.Data.DataTable);
		}
		
		public virtual bool UpdateAssociatedBarcodes(System.Data.DataTable barcodesDataTable) {
			return default(bool);
		}
		
		/// <summary>
		/// The IsSalesInvoiceDetailsTable flag lets one stock-out method handle more than one kind
		/// of table. The base ignores the flag and the connection and transaction, and returns
		/// false.
		/// </summary>
		public virtual bool DoStockOut(System.Data.Common.DbConnection conn, System.Data.Common.DbTransaction tx, System.Data.DataTable dataTable, string userID, bool IsNewRecord, bool IsDeleted, bool IsSalesInvoiceDetailsTable) {
			return default(bool);
		}
	}
}
