/*
 * Declares overridable employee lookups by name pattern and ID pattern, a lookup of employees who
 * act as sales reps, and a table save. Every member here returns null or false.
 */
namespace MelmeBex.DAL.Base.Employees
{
	using System;
	
	public class EmployeesBase : System.Object {
		
		public virtual System.Data.DataTable GetByName(string nameLike) {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetByID(string idLike) {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetAllWhoSalesReps() {
			return default(System.Data.DataTable);
		}
		
		public virtual bool Update(System.Data.DataTable dataTable) {
			return default(bool);
		}
	}
}
