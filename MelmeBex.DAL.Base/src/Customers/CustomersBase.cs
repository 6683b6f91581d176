/*
 * Declares overridable customer lookups, by name pattern and by ID pattern, plus a table save.
 * Here both lookups return null and Update returns false.
 */
namespace MelmeBex.DAL.Base.Customers
{
	using System;
	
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
