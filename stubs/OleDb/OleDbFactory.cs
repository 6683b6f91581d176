// Stand-in for System.Data.OleDb (Jet/Access is not on this machine): holds only the members
// MelmeBex.DAL.OleDb calls and hands the work on to SQLite through Mono.Data.Sqlite.
using System.Data.Common;

namespace System.Data.OleDb
{
	public sealed class OleDbFactory : DbProviderFactory
	{
		public static readonly OleDbFactory Instance = new OleDbFactory();

		public override DbConnection CreateConnection() { return new OleDbConnection(); }
		public override DbCommand CreateCommand() { return new OleDbCommand(); }
		public override DbDataAdapter CreateDataAdapter() { return new OleDbDataAdapter(); }
		public override DbCommandBuilder CreateCommandBuilder() { return new OleDbCommandBuilder(); }
		public override DbParameter CreateParameter() { return new OleDbParameter(); }
	}
}
