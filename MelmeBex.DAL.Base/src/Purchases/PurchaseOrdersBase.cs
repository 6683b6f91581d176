/*
 * Declares overridable purchase-order operations: reads by date, transaction ID, order ID and
 * vendor, two Update overloads, a post-delete update, deletion and a detail fetch. Every member
 * returns null or false in this class.
 */
namespace MelmeBex.DAL.Base.Purchases
{
	using System;
	
	public class PurchaseOrdersBase : System.Object {
		
		public virtual System.Data.DataTable GetByDate(System.DateTime fromDate, System.DateTime toDate) {
			return default(System.Data.DataTable);
		}
		
		/// <summary>
		/// This overload takes an IsNew flag, while the overload taking a userID does not. Callers
		/// pick between them by argument type, and both return false here.
		/// </summary>
		public virtual bool Update(System.Data.DataTable masterDataTable, System.Data.DataTable detailsDataTable, bool IsNew) {
			return default(bool);
		}
		
		/// <summary>
		/// UpdateAfterDelete takes the master and detail tables plus the deleted transactionID. The
		/// base returns false without reading them.
		/// </summary>
		public virtual bool UpdateAfterDelete(System.Data.DataTable masterDataTable, System.Data.DataTable detailsDataTable, string transactionID) {
			return default(bool);
		}
		
		public virtual bool Update(System.Data.DataTable masterDataTable, System.Data.DataTable detailsDataTable, string userID) {
			return default(bool);
		}
		
		public virtual System.Data.DataTable GetByTransactionID(string transactionID) {
			return default(System.Data.DataTable);
		}
		
		/// <summary>
		/// Orders can be fetched by the int orderID or by the string transactionID, which are two
		/// separate keys. Both lookups return null here.
		/// </summary>
		public virtual System.Data.DataTable GetByOrderID(int orderID) {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetByVendorID(string vendorID) {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetByVendorIDForSearch(string vendorID) {
			return default(System.Data.DataTable);
		}
		
		public virtual bool DeleteOrder(string transactionID) {
			return default(bool);
		}
		
		public virtual System.Data.DataTable GetDetails(string transactionID) {
			return default(System.Data.DataTable);
		}
	}
}
