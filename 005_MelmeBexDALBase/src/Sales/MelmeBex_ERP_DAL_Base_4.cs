namespace MelmeBex.DAL.Base.Sales
{
	using System;
	
	/// <summary>
	/// Sales invoice operations, including lookups for sales orders and IMEI lists.
	/// </summary>
	public class SalesInvoicesBase : System.Object {
		
		public virtual System.Data.DataTable GetByDate(System.DateTime fromDate, System.DateTime toDate) {
			return default(System.Data.DataTable);
		}
		
		/// <summary>
		/// salesOrdersDataTable carries the orders the invoice draws on; isNewRecord tells insert
		/// from edit.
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
		/// fromSaleOrders picks the details drawn from sales orders rather than the invoice's own.
		/// </summary>
		public virtual System.Data.DataTable GetDetails(string transactionID, bool fromSaleOrders) {
			return default(System.Data.DataTable);
		}
		
		/// <summary>
		/// excludeClosedOrder leaves out orders that are already closed.
		/// </summary>
		public virtual System.Data.DataTable GetSalesOrdersForCustomer(string customerID, bool excludeClosedOrder) {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetSalesOrdersDetails(string transactionID) {
			return default(System.Data.DataTable);
		}
		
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
		
		public virtual System.Data.DataTable GetApplyForSaleOrderDetails(string transactionID, string salesOrderTransactionID) {
			return default(System.Data.DataTable);
		}
		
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
		/// Connection and transaction come from the caller so stock out commits or rolls back with
		/// the invoice.
		/// </summary>
		public virtual bool DoStockOut(System.Data.Common.DbConnection conn, System.Data.Common.DbTransaction tx, System.Data.DataTable dataTable, string userID, bool IsNewRecord, bool IsDeleted, bool IsSalesInvoiceDetailsTable) {
			return default(bool);
		}
	}
}

namespace MelmeBex.DAL.Base.Purchases
{
	using System;
	
	/// <summary>
	/// Purchase order operations; the two Update overloads are told apart by the last parameter,
	/// bool IsNew or string userID.
	/// </summary>
	public class PurchaseOrdersBase : System.Object {
		
		public virtual System.Data.DataTable GetByDate(System.DateTime fromDate, System.DateTime toDate) {
			return default(System.Data.DataTable);
		}
		
		public virtual bool Update(System.Data.DataTable masterDataTable, System.Data.DataTable detailsDataTable, bool IsNew) {
			return default(bool);
		}
		
		public virtual bool UpdateAfterDelete(System.Data.DataTable masterDataTable, System.Data.DataTable detailsDataTable, string transactionID) {
			return default(bool);
		}
		
		public virtual bool Update(System.Data.DataTable masterDataTable, System.Data.DataTable detailsDataTable, string userID) {
			return default(bool);
		}
		
		public virtual System.Data.DataTable GetByTransactionID(string transactionID) {
			return default(System.Data.DataTable);
		}
		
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

namespace MelmeBex.DAL.Base.Users
{
	using System;
	
	/// <summary>
	/// Users, protected tasks and per-user permissions.
	/// </summary>
	public class UserUtilsBase : System.Object {
		
		public virtual System.Data.DataTable GetAllUsers() {
			return default(System.Data.DataTable);
		}
		
		/// <summary>
		/// Saves users and permissions together in one call.
		/// </summary>
		public virtual bool UpdateUsers(System.Data.DataTable dataTable, System.Data.DataTable permissionsDataTable) {
			return default(bool);
		}
		
		public virtual System.Data.DataTable GetAllProtectedTasks() {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetUserPermissions(string userID) {
			return default(System.Data.DataTable);
		}
		
		public virtual bool UpdateUserPermissions(System.Data.DataTable dataTable) {
			return default(bool);
		}
		
		public virtual System.Data.DataTable GetUserInfo(string userID) {
			return default(System.Data.DataTable);
		}
		
		public virtual bool UpdateUserInfo(System.Data.DataTable dataTable) {
			return default(bool);
		}
	}
}

namespace MelmeBex.DAL.Base.Employees
{
	using System;
	
	/// <summary>
	/// Employee lookups, including those who are sales reps.
	/// </summary>
	public class EmployeesBase : System.Object {
		
		public virtual System.Data.DataTable GetByName(string nameLike) {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetByID(string idLike) {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetAllWhoSalesReps() {
			return default(System.Data.DataTable);
		}
		
		public virtual bool Update(System.Data.DataTable dataTable) {
			return default(bool);
		}
	}
}

namespace MelmeBex.DAL.Base.Vendors
{
	using System;
	
	/// <summary>
	/// Vendor lookups by partial name or ID.
	/// </summary>
	public class VendorsBase : System.Object {
		
		public virtual System.Data.DataTable GetByName(string nameLike) {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetByID(string idLike) {
			return default(System.Data.DataTable);
		}
		
		public virtual bool Update(System.Data.DataTable dataTable) {
			return default(bool);
		}
	}
}

namespace MelmeBex.DAL.Base
{
	using System;
	
	/// <summary>
	/// These codes are the transactType keys used by the number generator and prefix settings.
	/// Fields are static readonly, not const, so assemblies that use them read them at run time and
	/// pick up changes without recompiling.
	/// </summary>
	public static class TransactionType {
		
		public static readonly string SALE_INVOICE = "SI";
		
		public static readonly string SALE_ORDER = "SO";
		
		public static readonly string SALE_QUOTE = "SQ";
		
		public static readonly string SALE_CREDIT_NOTE = "SCN";
		
		public static readonly string SALE_RECEIPT = "SR";
		
		public static readonly string PURCHASE_INVOICE = "PI";
		
		public static readonly string PURCHASE_ORDER = "PO";
		
		public static readonly string PURCHASE_CREDIT_NOTE = "PCN";
		
		public static readonly string PURCHASE_PAYMENT = "PP";
		
		/// <summary>
		/// Box barcodes share this code list, and BoxBarcodePrefixCheck checks their prefix on its
		/// own.
		/// </summary>
		public static readonly string BOX_BARCODE = "BC";
		
		public static readonly string INVENTORY_BATCH = "IB";
		
		public static readonly string INVENTORY_ADJUSTMENT = "ADJ";
		
		public static readonly string BUILD_UNBUILD_ITEM = "BU";
	}
}
