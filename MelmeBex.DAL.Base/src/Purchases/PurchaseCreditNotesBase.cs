/*
 * Declares overridable purchase credit-note operations. These cover lookups by date, ID, vendor
 * and purchase invoice, several Update overloads that differ in which related tables they accept,
 * deletion, barcode handling and stock-out. DoStockOut takes a caller's connection and
 * transaction, which this class ignores. Every member returns null, false or 0 here.
 */
namespace MelmeBex.DAL.Base.Purchases
{
	using System;
	
	public class PurchaseCreditNotesBase : System.Object {
		
		public virtual System.Data.DataTable GetByDate(System.DateTime fromDate, System.DateTime toDate) {
			return default(System.Data.DataTable);
		}
		
		public virtual bool Update(System.Data.DataTable masterDataTable, System.Data.DataTable detailsDataTable) {
			return default(bool);
		}
		
		/// <summary>
		/// The widest overload: it takes invoice-apply and direct-invoice tables, the transaction
		/// ID, an IsNew flag, the userID and the master row. The base ignores all ten arguments and
		/// returns false.
		/// </summary>
		public virtual bool Update(System.Data.DataTable masterDataTable, System.Data.DataTable detailsDataTable, System.Data.DataTable piDetailsDataTable, System.Data.DataTable invoiceTable, System.Data.DataTable applyInvoiceTable, System.Data.DataTable directInvoiceTable, string transactionID, bool IsNew, string userID, System.Data.DataRow masterRow) {
			return default(bool);
		}
		
		/// <summary>
		/// Differs from the ten-argument overload by taking temporary purchase-invoice detail
		/// tables and no userID. It also returns false here.
		/// </summary>
		public virtual bool Update(System.Data.DataTable masterDataTable, System.Data.DataTable detailsDataTable, System.Data.DataTable detailsInvoiceDataTable, System.Data.DataTable tempPIDetailsDataTable, System.Data.DataTable tempDirectPIDetailsDataTable, bool IsNew) {
			return default(bool);
		}
		
		public virtual bool Update(System.Data.DataTable masterDataTable, System.Data.DataTable detailsDataTable, string userID) {
			return default(bool);
		}
		
		/// <summary>
		/// dataManager is typed as object, so a derived class has to cast it before use. The base
		/// ignores it along with pcnID, piID and the double creditTotal, and returns false.
		/// </summary>
		public virtual bool UpdateAfterDelete(object dataManager, System.Data.DataTable masterDataTable, string pcnID, string piID, double creditTotal, string userID, System.Data.DataRow masterRow) {
			return default(bool);
		}
		
		public virtual System.Data.DataTable GetByTransactionID(string transactionID) {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetByCreditNoteID(int creditNoteID) {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetByVendorID(string vendorID) {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetByVendorIDForSearch(string vendorID) {
			return default(System.Data.DataTable);
		}
		
		public virtual bool DeleteCreditNote(string transactionID) {
			return default(bool);
		}
		
		public virtual System.Data.DataTable GetDetails(string transactionID) {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetTableApplyForPurchaseInvoiceDetails(string transactionID) {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetCreditNoteByPurchaseInvoice(string transactionID) {
			return default(System.Data.DataTable);
		}
		
		/// <summary>
		/// The base never assigns contentCodes, so the caller's ref variable keeps the table it
		/// held before the call. The result is 0.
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
		/// The three flags, IsNewRecord, IsDeleted and IsPurchaseCreditNoteDetailsTable, let one
		/// method serve several cases. The base ignores them and the connection and transaction,
		/// and returns false.
		/// </summary>
		public virtual bool DoStockOut(System.Data.Common.DbConnection conn, System.Data.Common.DbTransaction tx, System.Data.DataTable dataTable, string userID, bool IsNewRecord, bool IsDeleted, bool IsPurchaseCreditNoteDetailsTable, System.Data.DataRow masterRow) {
			return default(bool);
		}
	}
}
