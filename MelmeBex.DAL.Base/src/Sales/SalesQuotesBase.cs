/*
 * Declares overridable sales-quote operations. These cover reads by date, transaction, quote ID
 * and customer, two Update overloads, deletion, a detail read and conversion of a quote to an
 * order or an invoice. Every member returns null or false in this class.
 */
namespace MelmeBex.DAL.Base.Sales
{
	using System;
	
	public class SalesQuotesBase : System.Object {
		
		public virtual System.Data.DataTable GetByDate(System.DateTime fromDate, System.DateTime toDate) {
			return default(System.Data.DataTable);
		}
		
		/// <summary>
		/// The two Update overloads differ only by the optional userID. Both return false here.
		/// </summary>
		public virtual bool Update(System.Data.DataTable masterDataTable, System.Data.DataTable detailsDataTable) {
			return default(bool);
		}
		
		public virtual bool Update(System.Data.DataTable masterDataTable, System.Data.DataTable detailsDataTable, string userID) {
			return default(bool);
		}
		
		public virtual System.Data.DataTable GetByTransactionID(string transactionID) {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetByQuoteID(int quoteID) {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetByCustomerID(string customerID) {
			return default(System.Data.DataTable);
		}
		
		public virtual bool DeleteQuote(string transactionID) {
			return default(bool);
		}
		
		public virtual System.Data.DataTable GetDetails(string transactionID) {
			return default(System.Data.DataTable);
		}
		
		/// <summary>
		/// ConvertToOrder and ConvertToInvoice take only the quote's transactionID and report
		/// success as a bool. Both return false here, so a caller sees every conversion as failed.
		/// </summary>
		public virtual bool ConvertToOrder(string transactionID) {
			return default(bool);
		}
		
		public virtual bool ConvertToInvoice(string transactionID) {
			return default(bool);
		}
	}
}
