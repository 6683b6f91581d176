/*
 * Declares overridable sales credit-note operations. These cover creation, reads by date, customer
 * and transaction, a save that applies the note to invoices and to sales, deletion, invoice lookup
 * for a customer, barcode handling and stock-in. The only method that takes a connection and
 * transaction is DoStockIn, and this class ignores both. Every member returns null, false or 0
 * here.
 */
namespace MelmeBex.DAL.Base.Sales
{
	using System;
	
	public class SalesCreditNotesBase : System.Object {
		
		public virtual System.Data.DataTable CreateNew() {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetByDate(System.DateTime fromDate, System.DateTime toDate) {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetByCustomerID(string customerID) {
			return default(System.Data.DataTable);
		}
		
		/// <summary>
		/// Takes the current master row as well as the master table, so a derived class can tell
		/// which row in the table is being saved. Here all six arguments are ignored and the result
		/// is false.
		/// </summary>
		public virtual bool Update(System.Data.DataRow currentMasterRow, System.Data.DataTable masterDataTable, System.Data.DataTable applyToInvoicesDataTable, System.Data.DataTable applyToSalesDataTable, string userID, bool isNewRecord) {
			return default(bool);
		}
		
		public virtual bool Delete(System.Data.DataRow masterRow, System.Data.DataTable masterDataTable, string userID) {
			return default(bool);
		}
		
		public virtual System.Data.DataTable GetApplyToSalesDetails(string transactionID) {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetApplyToInvoiceDetails(string transactionID) {
			return default(System.Data.DataTable);
		}
		
		/// <summary>
		/// excludeFullPaid is meant to filter out invoices that are fully paid. The base returns
		/// null whichever value is passed.
		/// </summary>
		public virtual System.Data.DataTable GetInvoicesForCustomer(string customerID, bool excludeFullPaid) {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetByTransactionID(string transactionID) {
			return default(System.Data.DataTable);
		}
		
		/// <summary>
		/// contentCodes is passed by ref but never assigned here, so the caller keeps its own
		/// table. The count returned is 0.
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
		/// The stock-in counterpart of the DoStockOut methods on invoices and receipts, with the
		/// same IsNewRecord and IsDeleted flags plus a details-table flag and the master row. It
		/// returns false here.
		/// </summary>
		public virtual bool DoStockIn(System.Data.Common.DbConnection conn, System.Data.Common.DbTransaction tx, System.Data.DataTable dataTable, string userID, bool IsNewRecord, bool IsDeleted, bool IsSalesCreditNoteDetailsTable, System.Data.DataRow masterDataRow) {
			return default(bool);
		}
	}
}
