/*
 * Virtual operations that read and save users, their permissions, the protected tasks and user
 * info as DataTables. Every method here only returns null or false, so a derived class has to
 * override it to do anything. UpdateUsers takes the user table and a permissions table in one
 * call.
 */
namespace MelmeBex.DAL.Base.Users
{
	using System;
	
	public class UserUtilsBase : System.Object {
		
		public virtual System.Data.DataTable GetAllUsers() {
			return default(System.Data.DataTable);
		}
		
		public virtual bool UpdateUsers(System.Data.DataTable dataTable, System.Data.DataTable permissionsDataTable) {
			return default(bool);
		}
		
		public virtual System.Data.DataTable GetAllProtectedTasks() {
			return default(System.Data.DataTable);
		}
		
		public virtual System.Data.DataTable GetUserPermissions(string userID) {
			return default(System.Data.DataTable);
		}
		
		public virtual bool UpdateUserPermissions(System.Data.DataTable dataTable) {
			return default(bool);
		}
		
		public virtual System.Data.DataTable GetUserInfo(string userID) {
			return default(System.Data.DataTable);
		}
		
		public virtual bool UpdateUserInfo(System.Data.DataTable dataTable) {
			return default(bool);
		}
	}
}
