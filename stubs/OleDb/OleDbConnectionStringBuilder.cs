// Stand-in for System.Data.OleDb (Jet/Access is not on this machine): holds only the members
// MelmeBex.DAL.OleDb calls and hands the work on to SQLite through Mono.Data.Sqlite.
using System.Data.Common;

namespace System.Data.OleDb
{
	public class OleDbConnectionStringBuilder : DbConnectionStringBuilder
	{
		public OleDbConnectionStringBuilder(string connectionString)
		{
			ConnectionString = connectionString;
		}

		public string DataSource
		{
			get { object value; return TryGetValue("Data Source", out value) ? (string)value : ""; }
			set { this["Data Source"] = value; }
		}
	}
}
