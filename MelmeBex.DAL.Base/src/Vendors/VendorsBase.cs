/*
 * Every member is virtual and returns its type's default until a derived class overrides it.
 */
namespace MelmeBex.DAL.Base.Vendors
{
	using System;
	
	/// <summary>
	/// Vendor lookups by partial name or ID.
	/// </summary>
	public class VendorsBase : System.Object {
		
		/// <summary>
		/// Both lookups give null here, not an empty table.
		/// </summary>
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
