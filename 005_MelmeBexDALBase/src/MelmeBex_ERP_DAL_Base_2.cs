namespace MelmeBex.DAL.Base
{
	using System;
	
	/// <summary>
	/// Unlike most base classes here, the number calls have non-default results: GetNextNo gives an
	/// empty string and CommitedNo reports success.
	/// </summary>
	public class TransactionNumberGeneratorBase : System.Object {
		
		/// <summary>
		/// Returns an empty string, not null, so a caller that only checks for null would go on
		/// with an empty transaction number.
		/// </summary>
		public virtual string GetNextNo(string transactType) {
			return string.Empty;
		}
		
		/// <summary>
		/// Reports true without doing anything, so a commit appears to succeed even when no number
		/// was issued.
		/// </summary>
		public virtual bool CommitedNo(string transactType, string id) {
			return true;
		}
		
		/// <summary>
		/// Does nothing in this base; a number taken from GetNextNo is never given back unless a
		/// derived class overrides this.
		/// </summary>
		public virtual void CancelNo(string transactType, string id) {
		}
		
		/// <summary>
		/// No effect here; any pool size passed in is ignored.
		/// </summary>
		public virtual void ReinitializeIDPool(string transactType, int poolSize) {
		}
		
		/// <summary>
		/// Gives 0 in this base.
		/// </summary>
		public virtual int GetPoolSize() {
			return default(int);
		}
		
		public virtual bool DeleteTransactionNumberByTransactionID(string transactID) {
			return default(bool);
		}
	}
}

namespace MelmeBex.DAL.Base.Purchases
{
	using System;
	
	/// <summary>
	/// Purchase credit note operations; several Update overloads differ only in which related
	/// tables they take, and overload resolution picks one by argument count and types.
	/// </summary>
	public class PurchaseCreditNotesBase : System.Object {
		
		public virtual System.Data.DataTable GetByDate(System.DateTime fromDate, System.DateTime toDate) {
			return default(System.Data.DataTable);
		}
		
		public virtual bool Update(System.Data.DataTable masterDataTable, System.Data.DataTable detailsDataTable) {
			return default(bool);
		}
		
		public virtual bool Update(System.Data.DataTable masterDataTable, System.Data.DataTable detailsDataTable, System.Data.DataTable piDetailsDataTable, System.Data.DataTable invoiceTable, System.Data.DataTable applyInvoiceTable, System.Data.DataTable directInvoiceTable, string transactionID, bool IsNew, string userID, System.Data.DataRow masterRow) {
			return default(bool);
		}
		
		public virtual bool Update(System.Data.DataTable masterDataTable, System.Data.DataTable detailsDataTable, System.Data.DataTable detailsInvoiceDataTable, System.Data.DataTable tempPIDetailsDataTable, System.Data.DataTable tempDirectPIDetailsDataTable, bool IsNew) {
			return default(bool);
		}
		
		public virtual bool Update(System.Data.DataTable masterDataTable, System.Data.DataTable detailsDataTable, string userID) {
			return default(bool);
		}
		
		/// <summary>
		/// dataManager is typed object, so any value compiles here.
		/// </summary>
		public virtual bool UpdateAfterDelete(object dataManager, System.Data.DataTable masterDataTable, string pcnID, string piID, double creditTotal, string userID, System.Data.DataRow masterRow) {
			return default(bool);
		}
		
		public virtual System.Data.DataTable GetByTransactionID(string transactionID) {
			return default(System.Data.DataTable);
		}
		
		/// <summary>
		/// Takes an int even though the other lookups take a string transaction ID.
		/// </summary>
		public virtual System.Data.DataTable GetByCreditNoteID(int invoiceID) {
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
		/// contentCodes is passed by ref so an override can hand back a table; in this base it is
		/// left unchanged and the count is 0.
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
		/// The connection and transaction come from the caller so the stock move joins that
		/// transaction; the bool flags pick new, deleted, or details-table handling.
		/// </summary>
		public virtual bool DoStockOut(System.Data.Common.DbConnection conn, System.Data.Common.DbTransaction tx, System.Data.DataTable dataTable, string userID, bool IsNewRecord, bool IsDeleted, bool IsPurchaseCreditNoteDetailsTable, System.Data.DataRow masterRow) {
			return default(bool);
		}
	}
}

namespace MelmeBex.DAL.Base.Extra
{
	using System;
	
	/// <summary>
	/// Lookup lists for payment and shipping methods; all results are null or false until
	/// overridden.
	/// </summary>
	public class ExtraBase : System.Object {
		
		public virtual System.Data.DataTable GetAllPaymentMethods() {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable NewPaymentMethod() {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetPaymentMethodsByName(string nameLike) {
			return default(System.Data.DataTable);
		}
		
		public virtual bool UpdatePaymentMethods(System.Data.DataTable dataTamble) {
			return default(bool);
		}
		
		public virtual System.Data.DataTable GetShippingMethodsByName(string nameLike) {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetAllShippingMethods() {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable NewShippingMethod() {
			return default(System.Data.DataTable);
		}
		
		public virtual bool UpdateShippingMethods(System.Data.DataTable dataTable) {
			return default(bool);
		}
	}
}

namespace MelmeBex.DAL.Base.Generator
{
	using System;
	
	/// <summary>
	/// Settings for transaction number prefixes; Update does nothing in this base.
	/// </summary>
	public class TransactionNumberGeneratorSettingsBase : System.Object {
		
		public virtual System.Data.DataTable GetAll() {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetAllVisible() {
			return default(System.Data.DataTable);
		}
		
		public virtual void Update(System.Data.DataTable dataTable) {
		}
		
		/// <summary>
		/// Gives null here, unlike GetNextNo, which gives an empty string.
		/// </summary>
		public virtual string GetTransactionNumberPrefix(string type) {
			return default(string);
		}
		
		/// <summary>
		/// Gives false in this base.
		/// </summary>
		public virtual bool TransactionNumberPrefixCheck(string prefix, string tableName) {
			return default(bool);
		}
		
		public virtual bool BoxBarcodePrefixCheck(string prefix) {
			return default(bool);
		}
	}
}

namespace MelmeBex.DAL.Base.Sales
{
	using System;
	
	/// <summary>
	/// Sales quote operations; in this base the Convert methods report false and do nothing.
	/// </summary>
	public class SalesQuotesBase : System.Object {
		
		public virtual System.Data.DataTable GetByDate(System.DateTime fromDate, System.DateTime toDate) {
			return default(System.Data.DataTable);
		}
		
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
		
		public virtual bool ConvertToOrder(string transactionID) {
			return default(bool);
		}
		
		public virtual bool ConvertToInvoice(string transactionID) {
			return default(bool);
		}
	}
	
	/// <summary>
	/// Sales order operations; the Update overloads take the current master row before the tables.
	/// </summary>
	public class SalesOrdersBase : System.Object {
		
		public virtual System.Data.DataTable GetByDate(System.DateTime fromDate, System.DateTime toDate) {
			return default(System.Data.DataTable);
		}
		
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
		/// Takes the master table as well as the ID, unlike DeleteQuote, which takes only the ID.
		/// </summary>
		public virtual bool DeleteOrder(string transactionID, System.Data.DataTable masterDataTable) {
			return default(bool);
		}
		
		public virtual System.Data.DataTable GetDetails(string transactionID) {
			return default(System.Data.DataTable);
		}
	}
}

namespace MelmeBex.DAL.Base.Purchases
{
	using System;
	
	/// <summary>
	/// Purchase invoice operations, including updates from purchase orders and inventory batch
	/// updates.
	/// </summary>
	public class PurchaseInvoicesBase : System.Object {
		
		public virtual System.Data.DataTable GetByDate(System.DateTime fromDate, System.DateTime toDate) {
			return default(System.Data.DataTable);
		}
		
		/// <summary>
		/// Gives false in this base.
		/// </summary>
		public virtual bool IsAnySupplierInvoiceNo(string value, string transactionID) {
			return default(bool);
		}
		
		public virtual bool Update(System.Data.DataTable masterDataTable, System.Data.DataTable detailsDataTable) {
			return default(bool);
		}
		
		/// <summary>
		/// The parameter here is named MasterDataTable, where the other overloads use
		/// masterDataTable; callers passing named arguments must match each overload's spelling.
		/// </summary>
		public virtual bool Update(System.Data.DataTable MasterDataTable, System.Data.DataTable detailsDataTable, System.Data.DataTable poDetailsDataTable, System.Data.DataTable tempPODataTable, System.Data.DataTable poTable, bool IsNewRecord, System.Data.DataRow currentMasterRow, string userID) {
			return default(bool);
		}
		
		public virtual bool Update(System.Data.DataTable masterDataTable, System.Data.DataTable detailsDataTable, System.Data.DataTable detailsInvoiceDataTable, System.Data.DataTable poDetailsDataTableForUpdate, System.Data.DataTable itemsDataTable, string POTransactionID, bool IsNew) {
			return default(bool);
		}
		
		public virtual bool Update(System.Data.DataTable masterDataTable, System.Data.DataTable detailsDataTable, string userID) {
			return default(bool);
		}
		
		public virtual System.Data.DataTable GetByTransactionID(string transactionID) {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetByInvoiceID(int invoiceID) {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetByVendorID(string vendorID) {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetPurchaseInvoicesAvailableTransactionsByVendorID(string vendorID) {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetByVendorIDStatus(string vendorID) {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetByVendorIDForSearch(string vendorID) {
			return default(System.Data.DataTable);
		}
		
		public virtual bool DeleteInvoice(string transactionID) {
			return default(bool);
		}
		
		public virtual System.Data.DataTable GetDetails(string transactionID) {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetTableApplyForPurchaseOrderDetails(string transactionID) {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetInvoicesByPurchaseOrder(string transactionID) {
			return default(System.Data.DataTable);
		}
		
		public virtual bool UpdateAfterDelete(System.Data.DataTable masterDataTable, System.Data.DataTable detailsDataTable, System.Data.DataTable directDetailsDataTable, string transactionID, string poTransactionID, string userID) {
			return default(bool);
		}
		
		/// <summary>
		/// Uses a DataSet here, where the credit note classes use a DataTable for barcodes.
		/// </summary>
		public virtual System.Data.DataSet GetAssociatedBarcodes(string transactionID) {
			return default(System.Data.DataSet);
		}
		
		public virtual bool UpdateAssociatedBarcodes(System.Data.DataSet barcodeDataset) {
			return default(bool);
		}
		
		/// <summary>
		/// The three inventory batch methods share one signature and take the caller's connection
		/// and transaction so each update can join the invoice save.
		/// </summary>
		public virtual bool UpdateInventoryBatchFromInvoice(System.Data.Common.DbConnection conn, System.Data.Common.DbTransaction tx, System.Data.DataTable dataTable, string userID, string vendorID, bool IsNewRecord, bool IsDeleted, bool IsPurchaseInvoiceDetailsTable) {
			return default(bool);
		}
		
		public virtual bool UpdateInventoryBatchCostFromInvoice(System.Data.Common.DbConnection conn, System.Data.Common.DbTransaction tx, System.Data.DataTable dataTable, string userID, string vendorID, bool IsNewRecord, bool IsDeleted, bool IsPurchaseInvoiceDetailsTable) {
			return default(bool);
		}
		
		public virtual bool UpdateInventoryBatchTransactionFromInvoice(System.Data.Common.DbConnection conn, System.Data.Common.DbTransaction tx, System.Data.DataTable dataTable, string userID, string vendorID, bool IsNewRecord, bool IsDeleted, bool IsPurchaseInvoiceDetailsTable) {
			return default(bool);
		}
	}
}
