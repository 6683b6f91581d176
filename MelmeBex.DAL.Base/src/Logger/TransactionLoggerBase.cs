/*
 * Declares overridable reads of logged transactions by date range and a save of a log table. In
 * this class they return null and false.
 */
namespace MelmeBex.DAL.Base.Logger
{
	using System;
	
	public class TransactionLoggerBase : System.Object {
		
		public virtual System.Data.DataTable GetByDate(System.DateTime fromDate, System.DateTime toDate) {
			return default(System.Data.DataTable);
		}
		
		public virtual bool Update(System.Data.DataTable masterDataTable) {
			return default(bool);
		}
	}
}
