/*
 * Declares overridable receipt operations. These cover a new-receipt table, reads by date and
 * customer, a save spanning master, apply-to-invoice and revenue tables, deletion, revenue and
 * prepayment reads, outstanding credit notes and stock-out. Every member returns null or false in
 * this class.
 */
namespace MelmeBex.DAL.Base.Sales
{
	using System;
	
	public class ReceiptsBase : System.Object {
		
		public virtual System.Data.DataTable CreateNew() {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetByDate(System.DateTime fromDate, System.DateTime toDate) {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetByCustomer(string customerID) {
			return default(System.Data.DataTable);
		}
		
		/// <summary>
		/// Saves three tables together: the receipt master, its invoice allocations and its revenue
		/// lines, along with a userID and an isNewRecord flag. The base returns false without
		/// reading any of them.
		/// </summary>
		public virtual bool Update(System.Data.DataTable masterDataTable, System.Data.DataTable applyToInvoiceDataTable, System.Data.DataTable revenueDataTable, string userID, bool isNewRecord) {
			return default(bool);
		}
		
		public virtual bool Delete(string receiptID, string userID) {
			return default(bool);
		}
		
		public virtual System.Data.DataTable GetRevenues(string transactionID) {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetApplyToInvoiceDetails(string transactionID) {
			return default(System.Data.DataTable);
		}
		
		/// <summary>
		/// GetPrepaymentsFromCustomerID is keyed by customer, while GetPrepayments is keyed by a
		/// receipt transactionID. Both return null here.
		/// </summary>
		public virtual System.Data.DataTable GetPrepaymentsFromCustomerID(string customerID) {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetPrepayments(string transactionID) {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetOutstandingCreditNoteFromCustomerID(string customerID) {
			return default(System.Data.DataTable);
		}
		
		/// <summary>
		/// Receives the caller's connection and transaction together with IsNewRecord and IsDeleted
		/// flags. The base uses none of them, so no stock movement happens and the transaction
		/// stays as it was.
		/// </summary>
		public virtual bool DoStockOut(System.Data.Common.DbConnection conn, System.Data.Common.DbTransaction tx, System.Data.DataTable dataTable, string userID, bool IsNewRecord, bool IsDeleted) {
			return default(bool);
		}
	}
}
