/*
 * Virtual save, read-all and read-by-module-name operations on printer DataTables; each returns
 * only false or null here.
 */
namespace MelmeBex.DAL.Base.Utilities
{
	using System;
	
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
