/*
 * Declares overridable query helpers. Callers can run SQL text or a prepared DbCommand, obtain a
 * command and attach parameters bound to a source column and row version.
 */
namespace MelmeBex.DAL.Base.Reports
{
	using System;
	
	public class CommonHelperBase {
		
		public virtual System.Data.DataTable ExecuteQuery(string commandText) {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable ExecuteQuery(System.Data.Common.DbCommand command) {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.Common.DbCommand GetDbCommad() {
			return default(System.Data.Common.DbCommand);
		}
		
		/// <summary>
		/// Returns null rather than the command that was passed in. A call chained on the result,
		/// such as AddParameter(...).Parameters, throws NullReferenceException on a base instance.
		/// </summary>
		public virtual System.Data.Common.DbCommand AddParameter(System.Data.Common.DbCommand command, string paramName, string srcColumn, System.Data.DataRowVersion rowVersion) {
			return default(System.Data.Common.DbCommand);
		}
	}
}
