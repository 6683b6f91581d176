namespace MelmeBex.DAL.Base.Reports
{
	using System;
	
	/// <summary>
	/// Every member returns the default for its type, so a caller on this base gets null tables and
	/// false results; a database layer must override each one to do real work.
	/// </summary>
	public class CommonHelperBase {
		
		public virtual System.Data.DataTable ExecuteQuery(string commandText) {
			return default(System.Data.DataTable);
		}
		
		/// <summary>
		/// Same result as the string overload in this base class, null, until a derived class runs
		/// the supplied command.
		/// </summary>
		public virtual System.Data.DataTable ExecuteQuery(System.Data.Common.DbCommand command) {
			return default(System.Data.DataTable);
		}
		
		/// <summary>
		/// The name is spelled "Commad"; overrides must keep that spelling or they add a new method
		/// instead of replacing this one.
		/// </summary>
		public virtual System.Data.Common.DbCommand GetDbCommad() {
			return default(System.Data.Common.DbCommand);
		}
		
		/// <summary>
		/// Returns null here, so chaining further calls on the result throws unless a derived class
		/// returns the command.
		/// </summary>
		public virtual System.Data.Common.DbCommand AddParameter(System.Data.Common.DbCommand command, string paramName, string srcColumn, System.Data.DataRowVersion rowVersion) {
			return default(System.Data.Common.DbCommand);
		}
	}
}

namespace MelmeBex.DAL.Base.Utilities
{
	using System;
	
	/// <summary>
	/// Each check answers false in this base, which callers would read as "key not in use".
	/// </summary>
	public class IDCheckerBase : System.Object {
		
		public virtual bool StringKeyExists(string keyColName, string tableName, object keyValue) {
			return default(bool);
		}
		
		public virtual bool StringKeyExists(string keyColName1, string keyColName2, string tableName, object keyValue1, object keyValue2) {
			return default(bool);
		}
		
		/// <summary>
		/// The overloads with an except column take a value to leave out of the match, and the
		/// two-key overloads pass their key values in the same order as their column names.
		/// </summary>
		public virtual bool StringKeyExistsWithException(string keyColName, string exceptColName, string tableName, object keyValue, object exceptValue) {
			return default(bool);
		}
		
		public virtual bool StringKeyExistsWithException(string keyColName1, string keyColName2, string exceptColName, string tableName, object keyValue1, object keyValue2, object exceptValue) {
			return default(bool);
		}
	}
}

namespace MelmeBex.DAL.Base.Sales
{
	using System;
	
	/// <summary>
	/// Receipt operations; all tables come back null and all updates report false until overridden.
	/// </summary>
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
		/// Takes an open connection and transaction from the caller so the stock change can join
		/// the receipt's own unit of work; the flags tell a new record from a deleted one.
		/// </summary>
		public virtual bool DoStockOut(System.Data.Common.DbConnection conn, System.Data.Common.DbTransaction tx, System.Data.DataTable dataTable, string userID, bool IsNewRecord, bool IsDeleted) {
			return default(bool);
		}
	}
}
