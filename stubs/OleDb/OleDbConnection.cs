// Stand-in for System.Data.OleDb (Jet/Access is not on this machine): holds only the members
// MelmeBex.DAL.OleDb calls and hands the work on to SQLite through Mono.Data.Sqlite.
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	/// <summary>
	/// Opens a new SQLite connection on every Open, so a closed or disposed connection opens again
	/// once its ConnectionString is set; Dispose clears the string, as OLE DB does.
	/// </summary>
	public sealed class OleDbConnection : DbConnection
	{
		private string connectionString = "";
		internal SqliteConnection Inner;

		public override string ConnectionString
		{
			get { return connectionString; }
			set { connectionString = value ?? ""; }
		}

		public override string Database { get { return ""; } }
		public override string DataSource { get { return new OleDbConnectionStringBuilder(connectionString).DataSource; } }
		public override string ServerVersion { get { return Inner == null ? "" : Inner.ServerVersion; } }
		public override ConnectionState State { get { return Inner == null ? ConnectionState.Closed : Inner.State; } }

		public override void ChangeDatabase(string databaseName) { throw new NotSupportedException(); }

		public override void Open()
		{
			if (State == ConnectionState.Open)
				throw new InvalidOperationException("The connection is already open.");
			if (connectionString == "")
				throw new InvalidOperationException("The ConnectionString property has not been initialized.");
			Inner = new SqliteConnection("Data Source=" + DataSource);
			Inner.Open();
		}

		public override void Close()
		{
			if (Inner != null)
				Inner.Dispose();
			Inner = null;
		}

		protected override void Dispose(bool disposing)
		{
			Close();
			connectionString = "";
			base.Dispose(disposing);
		}

		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
		{
			return new OleDbTransaction(this, Inner.BeginTransaction());
		}

		protected override DbCommand CreateDbCommand()
		{
			return new OleDbCommand(null, this);
		}
	}
}
