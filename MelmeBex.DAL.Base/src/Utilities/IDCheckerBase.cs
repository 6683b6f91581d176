/*
 * Virtual checks for whether one key value, or a pair of key values, occurs in a named table's
 * columns, with overloads that also take an except column and value. Every overload here only
 * returns false.
 */
namespace MelmeBex.DAL.Base.Utilities
{
	using System;
	
	public class IDCheckerBase : System.Object {
		
		public virtual bool StringKeyExists(string keyColName, string tableName, object keyValue) {
			return default(bool);
		}
		
		public virtual bool StringKeyExists(string keyColName1, string keyColName2, string tableName, object keyValue1, object keyValue2) {
			return default(bool);
		}
		
		public virtual bool StringKeyExistsWithException(string keyColName, string exceptColName, string tableName, object keyValue, object exceptValue) {
			return default(bool);
		}
		
		public virtual bool StringKeyExistsWithException(string keyColName1, string keyColName2, string exceptColName, string tableName, object keyValue1, object keyValue2, object exceptValue) {
			return default(bool);
		}
	}
}
