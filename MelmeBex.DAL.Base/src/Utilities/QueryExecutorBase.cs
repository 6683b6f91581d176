/*
 * Turns command text into a DataTable; here it returns only null.
 */
namespace MelmeBex.DAL.Base.Utilities
{
	using System;
	
	public class QueryExecutorBase : System.Object {
		
		public virtual System.Data.DataTable Execute(string commandText) {
			return default(System.Data.DataTable);
		}
	}
}
