/*
 * Declares overridable sales-order operations: reads by date, transaction, order ID and customer,
 * two Update overloads, deletion and a detail read. Every member returns null or false in this
 * class.
 */
namespace MelmeBex.DAL.Base.Sales
{
	using System;
	
	public class SalesOrdersBase : System.Object {
		
		public virtual System.Data.DataTable GetByDate(System.DateTime fromDate, System.DateTime toDate) {
			return default(System.Data.DataTable);
		}
		
		/// <summary>
		/// The two Update overloads differ only in the trailing userID. Both take the current
		/// master row first, and both return false here.
		/// </summary>
		public virtual bool Update(System.Data.DataRow currentMasterRow, System.Data.DataTable masterDataTable, System.Data.DataTable detailsDataTable) {
			return default(bool);
		}
		
		public virtual bool Update(System.Data.DataRow currentMasterRow, System.Data.DataTable masterDataTable, System.Data.DataTable detailsDataTable, string userID) {
			return default(bool);
		}
		
		public virtual System.Data.DataTable GetByTransactionID(string transactionID) {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetByOrderID(int orderID) {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetByCustomerID(string customerID) {
			return default(System.Data.DataTable);
		}
		
		/// <summary>
		/// DeleteOrder takes the master table as well as the transactionID, unlike DeleteQuote and
		/// the purchase DeleteOrder, which take only the ID. The base returns false.
		/// </summary>
		public virtual bool DeleteOrder(string transactionID, System.Data.DataTable masterDataTable) {
			return default(bool);
		}
		
		public virtual System.Data.DataTable GetDetails(string transactionID) {
			return default(System.Data.DataTable);
		}
	}
}
