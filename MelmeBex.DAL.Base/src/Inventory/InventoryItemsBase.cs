/*
 * Declares the overridable inventory operations. These cover item and item-class lookups and
 * saves, bills of materials, adjustment reasons and adjustments, locations, building and
 * unbuilding items, and reads of the inventory, cost and transaction tables. Two members,
 * AddDefaultInventoryBatch and DoStockOutForBuildItems, take a DbConnection and a DbTransaction
 * from the caller. This class ignores both, so it never opens, commits or rolls back anything.
 * Every member returns null or false, except GetNextItemAdjustmentID, which returns -1.
 */
namespace MelmeBex.DAL.Base.Inventory
{
	using System;
	
	public class InventoryItemsBase : System.Object {
		
		public virtual System.Data.DataTable GetAll() {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetByName(string nameLike) {
			return default(System.Data.DataTable);
		}
		
		/// <summary>
		/// GetByID and GetByName take pattern strings, named idLike and nameLike, rather than exact
		/// keys. The base ignores the argument and returns null.
		/// </summary>
		public virtual System.Data.DataTable GetByID(string idLike) {
			return default(System.Data.DataTable);
		}
		
		/// <summary>
		/// ItemExists returns false here for any itemID, including null. A caller that checks
		/// existence before inserting would therefore always take the "not found" branch.
		/// </summary>
		public virtual bool ItemExists(string itemID) {
			return default(bool);
		}
		
		public virtual bool Update(System.Data.DataTable dataTable) {
			return default(bool);
		}
		
		/// <summary>
		/// This overload saves a master table together with a bill-of-materials table and a userID.
		/// A false result, which is all the base returns, does not tell the caller which table
		/// failed.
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
		
		/// <summary>
		/// GetBOMForBuildUnbuild is separate from GetBOM, so a derived class can shape the bill of
		/// materials differently for build and unbuild screens. Here both return null.
		/// </summary>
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
			// Returns -1 instead of default(int), which is 0. A caller that uses this value
			// directly as the next adjustment ID gets -1 from a base instance.
			return -1;
		}
		
		public virtual System.Data.DataTable NewAdjustment(string itemID) {
			return default(System.Data.DataTable);
		}
		
		public virtual bool UpdateItemsAdjustment(System.Data.DataTable dataTable) {
			return default(bool);
		}
		
		/// <summary>
		/// Takes a date range from fromDate to toDate. The base does not compare the two dates and
		/// returns null even if fromDate is later than toDate.
		/// </summary>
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
		/// UpdateBuiltItem takes the master row, an int delta, the master and BOM tables, a
		/// reference, an isBuild flag, a userID and a transactionID. The base reads none of these
		/// eight arguments and returns false.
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
		
		/// <summary>
		/// The schema getters, GetInventoryTransactionsSchema and GetInventoryAdjustmentSchema,
		/// return null here. A caller that expects column definitions to add rows to gets no table
		/// at all.
		/// </summary>
		public virtual System.Data.DataTable GetInventoryTransactionsSchema() {
			return default(System.Data.DataTable);
		}
		
		/// <summary>
		/// Receives the caller's connection and transaction but does not use them. This leaves all
		/// transaction handling, including commit and rollback, with the caller.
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
		/// Takes five tables (items, inventory, cost, transactions and adjustment) for one
		/// adjustment save. The base reads none of them and returns false.
		/// </summary>
		public virtual bool UpdateInventoryAdjustment(System.Data.DataTable itemsDataTable, System.Data.DataTable inventoryDataTable, System.Data.DataTable inventoryCostDataTable, System.Data.DataTable inventoryTransactionsDataTable, System.Data.DataTable adjustmentDataTable) {
			return default(bool);
		}
		
		/// <summary>
		/// DoStockOutForBuildItems takes the same connection and transaction pair as
		/// AddDefaultInventoryBatch, plus the build inputs. Here it returns false without touching
		/// any of them.
		/// </summary>
		public virtual bool DoStockOutForBuildItems(System.Data.Common.DbConnection conn, System.Data.Common.DbTransaction tx, System.Data.DataTable masterDataTable, System.Data.DataTable detailsDataTable, System.Data.DataRow masterDataRow, int delta, bool isBuild, string userID, string transactionID) {
			return default(bool);
		}
	}
}
