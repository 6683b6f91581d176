/*
 * Holds two parallel sets of overridable operations, one for payment methods and one for shipping
 * methods. Each set has a get-all, a name lookup, a new-table call and a save. In this class every
 * getter returns null and both saves return false.
 */
namespace MelmeBex.DAL.Base.Extra
{
	using System;
	
	public class ExtraBase : System.Object {
		
		public virtual System.Data.DataTable GetAllPaymentMethods() {
			return default(System.Data.DataTable);
		}
		
		/// <summary>
		/// NewPaymentMethod and NewShippingMethod return a whole DataTable rather than a single
		/// row. The caller is expected to fill that table and pass it back to the matching Update
		/// method.
		/// </summary>
		public virtual System.Data.DataTable NewPaymentMethod() {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetPaymentMethodsByName(string nameLike) {
			return default(System.Data.DataTable);
		}
		
		public virtual bool UpdatePaymentMethods(System.Data.DataTable dataTable) {
			return default(bool);
		}
		
		public virtual System.Data.DataTable GetShippingMethodsByName(string nameLike) {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetAllShippingMethods() {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable NewShippingMethod() {
			return default(System.Data.DataTable);
		}
		
		public virtual bool UpdateShippingMethods(System.Data.DataTable dataTable) {
			return default(bool);
		}
	}
}
