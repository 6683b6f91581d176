/*
 * A purchase-invoice data layer that derived classes must fill in. Every member here returns its
 * type's default, so table and DataSet lookups give null and every update, check and delete gives
 * false. Nothing is stored between calls, so no call order is needed. A database class overrides
 * these members to read and save invoice rows, their purchase-order links, barcodes and inventory
 * batches.
 */
namespace MelmeBex.DAL.Base.Purchases
{
	using System;
	
	/// <summary>
	/// Purchase invoice operations, including updates from purchase orders and inventory batch
	/// updates.
	/// </summary>
	public class PurchaseInvoicesBase : System.Object {
		
		/// <summary>
		/// Returns null here, so a caller must check for null before reading rows, as with every
		/// lookup in this class.
		/// </summary>
		public virtual System.Data.DataTable GetByDate(System.DateTime fromDate, System.DateTime toDate) {
			return default(System.Data.DataTable);
		}
		
		/// <summary>
		/// Gives false in this base.
		/// </summary>
		public virtual bool IsAnySupplierInvoiceNo(string value, string transactionID) {
			return default(bool);
		}
		
		/// <summary>
		/// The four Update overloads take two, eight, seven and three arguments, so each call binds
		/// by its argument count alone.
		/// </summary>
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
		
		/// <summary>
		/// Unlike the eight-argument overload, this one takes a purchase order transaction ID and
		/// an items table but no user ID or master row.
		/// </summary>
		public virtual bool Update(System.Data.DataTable masterDataTable, System.Data.DataTable detailsDataTable, System.Data.DataTable detailsInvoiceDataTable, System.Data.DataTable poDetailsDataTableForUpdate, System.Data.DataTable itemsDataTable, string POTransactionID, bool IsNew) {
			return default(bool);
		}
		
		public virtual bool Update(System.Data.DataTable masterDataTable, System.Data.DataTable detailsDataTable, string userID) {
			return default(bool);
		}
		
		public virtual System.Data.DataTable GetByTransactionID(string transactionID) {
			return default(System.Data.DataTable);
		}
		
		/// <summary>
		/// Takes an int invoice ID, while GetByTransactionID takes a string transaction ID.
		/// </summary>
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
		
		/// <summary>
		/// Gives false here, so a caller that treats false as failure sees every delete fail until
		/// a derived class overrides it.
		/// </summary>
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
		
		/// <summary>
		/// Unlike the purchase credit note version, this one takes no dataManager argument and
		/// names both the invoice and its purchase order transaction.
		/// </summary>
		public virtual bool UpdateAfterDelete(System.Data.DataTable masterDataTable, System.Data.DataTable detailsDataTable, System.Data.DataTable directDetailsDataTable, string transactionID, string poTransactionID, string userID) {
			return default(bool);
		}
		
		/// <summary>
		/// Uses a DataSet here, where the credit note classes use a DataTable for barcodes.
		/// </summary>
		public virtual System.Data.DataSet GetAssociatedBarcodes(string transactionID) {
			return default(System.Data.DataSet);
		}
		
		/// <summary>
		/// Takes the same DataSet type that GetAssociatedBarcodes returns, so the loaded barcodes
		/// can be passed back without conversion.
		/// </summary>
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
		
		/// <summary>
		/// Like UpdateInventoryBatchFromInvoice, this gives false in this base whatever the flags
		/// say.
		/// </summary>
		public virtual bool UpdateInventoryBatchCostFromInvoice(System.Data.Common.DbConnection conn, System.Data.Common.DbTransaction tx, System.Data.DataTable dataTable, string userID, string vendorID, bool IsNewRecord, bool IsDeleted, bool IsPurchaseInvoiceDetailsTable) {
			return default(bool);
		}
		
		/// <summary>
		/// IsNewRecord, IsDeleted and IsPurchaseInvoiceDetailsTable are passed unchanged to each of
		/// the three batch methods by a caller that wants them to agree.
		/// </summary>
		public virtual bool UpdateInventoryBatchTransactionFromInvoice(System.Data.Common.DbConnection conn, System.Data.Common.DbTransaction tx, System.Data.DataTable dataTable, string userID, string vendorID, bool IsNewRecord, bool IsDeleted, bool IsPurchaseInvoiceDetailsTable) {
			return default(bool);
		}
	}
}
