/*
 * Declares overridable reads and checks for transaction-number settings: listing all or only the
 * visible entries, looking up a prefix by type, and two prefix checks. All of these return null or
 * false here.
 */
namespace MelmeBex.DAL.Base.Generator
{
	using System;
	
	public class TransactionNumberGeneratorSettingsBase : System.Object {
		
		public virtual System.Data.DataTable GetAll() {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetAllVisible() {
			return default(System.Data.DataTable);
		}
		
		/// <summary>
		/// Update returns void, so it cannot report a failure. This body does nothing, which leaves
		/// the changes in dataTable unsaved.
		/// </summary>
		public virtual void Update(System.Data.DataTable dataTable) {
		}
		
		public virtual string GetTransactionNumberPrefix(string type) {
			return default(string);
		}
		
		/// <summary>
		/// The prefix check takes a tableName alongside the prefix, while BoxBarcodePrefixCheck
		/// takes only the prefix. Both return false in this class.
		/// </summary>
		public virtual bool TransactionNumberPrefixCheck(string prefix, string tableName) {
			return default(bool);
		}
		
		public virtual bool BoxBarcodePrefixCheck(string prefix) {
			return default(bool);
		}
	}
}
