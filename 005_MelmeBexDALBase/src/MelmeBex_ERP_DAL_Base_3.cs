namespace MelmeBex.DAL.Base
{
	using System;
	
	/// <summary>
	/// Gives access to every data-access area; each property here returns null, so a derived
	/// manager must override any area that is used, or callers get a NullReferenceException.
	/// </summary>
	public class DataManagerBase : System.Object {
		
		/// <summary>
		/// All area properties are get-only and virtual; none caches an instance in this base.
		/// </summary>
		public virtual MelmeBex.DAL.Base.CompanyInfo.CompanyInformationBase CompanyInformation {
			get {
				return default(MelmeBex.DAL.Base.CompanyInfo.CompanyInformationBase);
			}
		}
		
		/// <summary>
		/// The name differs from the type: this property gives the transaction number generator.
		/// </summary>
		public virtual TransactionNumberGeneratorBase IDGenerator {
			get {
				return default(TransactionNumberGeneratorBase);
			}
		}
		
		public virtual MelmeBex.DAL.Base.Utilities.IDCheckerBase IDChecker {
			get {
				return default(MelmeBex.DAL.Base.Utilities.IDCheckerBase);
			}
		}
		
		public virtual MelmeBex.DAL.Base.Inventory.InventoryItemsBase Inventory {
			get {
				return default(MelmeBex.DAL.Base.Inventory.InventoryItemsBase);
			}
		}
		
		public virtual MelmeBex.DAL.Base.Customers.CustomersBase Customers {
			get {
				return default(MelmeBex.DAL.Base.Customers.CustomersBase);
			}
		}
		
		public virtual MelmeBex.DAL.Base.Vendors.VendorsBase Vendors {
			get {
				return default(MelmeBex.DAL.Base.Vendors.VendorsBase);
			}
		}
		
		public virtual MelmeBex.DAL.Base.Employees.EmployeesBase Employees {
			get {
				return default(MelmeBex.DAL.Base.Employees.EmployeesBase);
			}
		}
		
		public virtual MelmeBex.DAL.Base.Sales.SalesQuotesBase SalesQuotes {
			get {
				return default(MelmeBex.DAL.Base.Sales.SalesQuotesBase);
			}
		}
		
		public virtual MelmeBex.DAL.Base.Extra.ExtraBase Extras {
			get {
				return default(MelmeBex.DAL.Base.Extra.ExtraBase);
			}
		}
		
		/// <summary>
		/// The common query helper from the Reports namespace is exposed under this name.
		/// </summary>
		public virtual MelmeBex.DAL.Base.Reports.CommonHelperBase ReportHelper {
			get {
				return default(MelmeBex.DAL.Base.Reports.CommonHelperBase);
			}
		}
		
		public virtual MelmeBex.DAL.Base.Sales.ReceiptsBase Receipts {
			get {
				return default(MelmeBex.DAL.Base.Sales.ReceiptsBase);
			}
		}
		
		public virtual MelmeBex.DAL.Base.Users.UserUtilsBase Users {
			get {
				return default(MelmeBex.DAL.Base.Users.UserUtilsBase);
			}
		}
		
		public virtual MelmeBex.DAL.Base.Sales.SalesOrdersBase SalesOrders {
			get {
				return default(MelmeBex.DAL.Base.Sales.SalesOrdersBase);
			}
		}
		
		public virtual MelmeBex.DAL.Base.Utilities.QueryExecutorBase QueryExecutor {
			get {
				return default(MelmeBex.DAL.Base.Utilities.QueryExecutorBase);
			}
		}
		
		public virtual MelmeBex.DAL.Base.Sales.SalesInvoicesBase SalesInvoices {
			get {
				return default(MelmeBex.DAL.Base.Sales.SalesInvoicesBase);
			}
		}
		
		/// <summary>
		/// The property name is SaleCreditNotes, with no plural on Sale.
		/// </summary>
		public virtual MelmeBex.DAL.Base.Sales.SalesCreditNotesBase SaleCreditNotes {
			get {
				return default(MelmeBex.DAL.Base.Sales.SalesCreditNotesBase);
			}
		}
		
		public virtual MelmeBex.DAL.Base.Purchases.PurchaseOrdersBase PurchaseOrders {
			get {
				return default(MelmeBex.DAL.Base.Purchases.PurchaseOrdersBase);
			}
		}
		
		public virtual MelmeBex.DAL.Base.Purchases.PurchaseInvoicesBase PurchaseInvoices {
			get {
				return default(MelmeBex.DAL.Base.Purchases.PurchaseInvoicesBase);
			}
		}
		
		public virtual MelmeBex.DAL.Base.Purchases.PurchaseCreditNotesBase PurchaseCreditNotes {
			get {
				return default(MelmeBex.DAL.Base.Purchases.PurchaseCreditNotesBase);
			}
		}
		
		public virtual MelmeBex.DAL.Base.Purchases.PaymentsBase Payments {
			get {
				return default(MelmeBex.DAL.Base.Purchases.PaymentsBase);
			}
		}
		
		public virtual MelmeBex.DAL.Base.Utilities.PrintersBase Printers {
			get {
				return default(MelmeBex.DAL.Base.Utilities.PrintersBase);
			}
		}
		
		public virtual MelmeBex.DAL.Base.Logger.TransactionLoggerBase TransactionLogger {
			get {
				return default(MelmeBex.DAL.Base.Logger.TransactionLoggerBase);
			}
		}
	}
}

namespace MelmeBex.DAL.Base.Inventory
{
	using System;
	
	/// <summary>
	/// Inventory items, item classes, adjustments, locations, builds and batch tables; results are
	/// null or false until overridden.
	/// </summary>
	public class InventoryItemsBase : System.Object {
		
		public virtual System.Data.DataTable GetAll() {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetByName(string nameLike) {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetByID(string idLike) {
			return default(System.Data.DataTable);
		}
		
		public virtual bool ItemExists(string itemID) {
			return default(bool);
		}
		
		public virtual bool Update(System.Data.DataTable dataTable) {
			return default(bool);
		}
		
		/// <summary>
		/// This overload saves the item table together with its bill-of-materials table.
		/// </summary>
		public virtual bool Update(System.Data.DataTable masterTable, System.Data.DataTable bomTable, string userID) {
			return default(bool);
		}
		
		public virtual System.Data.DataTable GetItemClassByID(int itemClassID) {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetAllItemClasses() {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetItemClassByName(string itemClassLike) {
			return default(System.Data.DataTable);
		}
		
		public virtual bool UpdateItemClasses(System.Data.DataTable dataTable) {
			return default(bool);
		}
		
		public virtual System.Data.DataTable GetBOM(string itemID) {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetBOMForBuildUnbuild(string itemID) {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetAdjustmentReasonByName(string nameLike) {
			return default(System.Data.DataTable);
		}
		
		public virtual bool UpdateAdjustmentReason(System.Data.DataTable dataTable) {
			return default(bool);
		}
		// for ItemAdjusment
		
		public virtual int GetNextItemAdjustmentID() {
			// Gives -1 rather than 0, so callers can tell that no adjustment ID was produced.
			return -1;
		}
		
		public virtual System.Data.DataTable NewAdjustment(string itemID) {
			return default(System.Data.DataTable);
		}
		
		public virtual bool UpdateItemsAdjustment(System.Data.DataTable dataTable) {
			return default(bool);
		}
		
		public virtual System.Data.DataTable GetItemAdjustmentsByDate(System.DateTime fromDate, System.DateTime toDate) {
			return default(System.Data.DataTable);
		}
		// for Location
		
		public virtual System.Data.DataTable GetLocationList() {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetLocationByName(string nameLike) {
			return default(System.Data.DataTable);
		}
		
		public virtual bool UpdateLocationList(System.Data.DataTable dataTable) {
			return default(bool);
		}
		// for ItemBuild
		
		public virtual System.Data.DataTable GetBuiltItemByID(string itemID) {
			return default(System.Data.DataTable);
		}
		
		/// <summary>
		/// delta is the quantity change and isBuild picks build or unbuild; the transactionID ties
		/// the change to its logged transaction.
		/// </summary>
		public virtual bool UpdateBuiltItem(System.Data.DataRow masterDataRow, int delta, System.Data.DataTable masterDataTable, System.Data.DataTable bomDataTable, string reference, bool isBuild, string userID, string transactionID) {
			return default(bool);
		}
		
		public virtual System.Data.DataTable GetInventoryTable() {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetInventoryTableByItemID(string itemID) {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetInventoryCostTable() {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetInventoryCostTableByItemID(string itemID) {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetInventoryTransactionTable() {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetInventoryTransactionsTableByItemID(string itemID) {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetInventoryTransactionsSchema() {
			return default(System.Data.DataTable);
		}
		
		/// <summary>
		/// Uses the caller's connection and transaction so the default batch is created in the same
		/// unit of work as the item row.
		/// </summary>
		public virtual bool AddDefaultInventoryBatch(System.Data.Common.DbConnection conn, System.Data.Common.DbTransaction tx, System.Data.DataRow itemRow, string userID) {
			return default(bool);
		}
		
		public virtual System.Data.DataTable GetInventoryAdjustmentSchema() {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetInventoryAdjustmentByID(string transactionID) {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetAllInventoryAdjustment() {
			return default(System.Data.DataTable);
		}
		
		/// <summary>
		/// Takes five related tables to save in one call.
		/// </summary>
		public virtual bool UpdateInventoryAdjustment(System.Data.DataTable itemsDataTable, System.Data.DataTable inventoryDataTable, System.Data.DataTable inventoryCostDataTable, System.Data.DataTable inventoryTransactionsDataTable, System.Data.DataTable adjustmentDataTable) {
			return default(bool);
		}
		
		/// <summary>
		/// Connection and transaction come from the caller, so the stock out for the
		/// bill-of-materials components joins the build transaction.
		/// </summary>
		public virtual bool DoStockOutForBuildItems(System.Data.Common.DbConnection conn, System.Data.Common.DbTransaction tx, System.Data.DataTable masterDataTable, System.Data.DataTable detailsDataTable, System.Data.DataRow masterDataRow, int delta, bool isBuild, string userID, string transactionID) {
			return default(bool);
		}
	}
}

namespace MelmeBex.DAL.Base.Customers
{
	using System;
	
	/// <summary>
	/// Customer lookups by partial name or ID; results are null until overridden.
	/// </summary>
	public class CustomersBase : System.Object {
		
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

namespace MelmeBex.DAL.Base.Utilities
{
	using System;
	
	public class QueryExecutorBase : System.Object {
		
		/// <summary>
		/// Runs raw command text; this base gives null.
		/// </summary>
		public virtual System.Data.DataTable Execute(string commandText) {
			return default(System.Data.DataTable);
		}
	}
}

namespace MelmeBex.DAL.Base.CompanyInfo
{
	using System;
	
	public class CompanyInformationBase : System.Object {
		
		public virtual System.Data.DataTable GetAll() {
			return default(System.Data.DataTable);
		}
		
		public virtual bool Update(System.Data.DataTable dataTable) {
			return default(bool);
		}
		
		/// <summary>
		/// Gives null here, not an empty array.
		/// </summary>
		public virtual byte[] GetCompanyLogo() {
			return default(byte[]);
		}
	}
}

namespace MelmeBex.DAL.Base.Sales
{
	using System;
	
	/// <summary>
	/// Sales credit note operations; DoStockIn moves stock back in, unlike the DoStockOut methods
	/// elsewhere.
	/// </summary>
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
		/// excludeFullPaid asks for invoices that still have something owing.
		/// </summary>
		public virtual System.Data.DataTable GetInvoicesForCustomer(string customerID, bool excludeFullPaid) {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetByTransactionID(string transactionID) {
			return default(System.Data.DataTable);
		}
		
		/// <summary>
		/// As in the other FindBarcodes methods, contentCodes is passed by ref and the result count
		/// is 0 in this base.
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
		
		public virtual bool DoStockIn(System.Data.Common.DbConnection conn, System.Data.Common.DbTransaction tx, System.Data.DataTable dataTable, string userID, bool IsNewRecord, bool IsDeleted, bool IsSalesCreditNoteDetailsTable, System.Data.DataRow masterDataRow) {
			return default(bool);
		}
	}
}

namespace MelmeBex.DAL.Base.Logger
{
	using System;
	
	/// <summary>
	/// Transaction log read by date range and saved from a table.
	/// </summary>
	public class TransactionLoggerBase : System.Object {
		
		public virtual System.Data.DataTable GetByDate(System.DateTime fromDate, System.DateTime toDate) {
			return default(System.Data.DataTable);
		}
		
		public virtual bool Update(System.Data.DataTable masterDataTable) {
			return default(bool);
		}
	}
}

namespace MelmeBex.DAL.Base.Utilities
{
	using System;
	
	/// <summary>
	/// Printer settings, with a lookup by module name.
	/// </summary>
	public class PrintersBase : System.Object {
		
		public virtual bool Update(System.Data.DataTable masterDataTable) {
			return default(bool);
		}
		
		public virtual System.Data.DataTable GetAll() {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetByModuleName(string moduleName) {
			return default(System.Data.DataTable);
		}
	}
}
