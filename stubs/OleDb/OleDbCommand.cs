// Stand-in for System.Data.OleDb (Jet/Access is not on this machine): holds only the members
// MelmeBex.DAL.OleDb calls and hands the work on to SQLite through Mono.Data.Sqlite.
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	/// <summary>
	/// Parameters bind by position, as in OLE DB: each "?" and each distinct "@name", in order of
	/// first appearance, takes the next parameter of the collection, whatever its name.
	/// </summary>
	public sealed class OleDbCommand : DbCommand
	{
		private readonly OleDbParameterCollection parameters = new OleDbParameterCollection();

		public OleDbCommand() { CommandText = ""; }
		public OleDbCommand(string commandText, OleDbConnection connection) { CommandText = commandText ?? ""; Connection = connection; }

		public override string CommandText { get; set; }
		public override int CommandTimeout { get; set; }
		public override CommandType CommandType { get; set; }
		public override bool DesignTimeVisible { get; set; }
		public override UpdateRowSource UpdatedRowSource { get; set; }
		public new OleDbConnection Connection { get; set; }
		public new OleDbTransaction Transaction { get; set; }
		public new OleDbParameterCollection Parameters { get { return parameters; } }

		protected override DbConnection DbConnection { get { return Connection; } set { Connection = (OleDbConnection)value; } }
		protected override DbTransaction DbTransaction { get { return Transaction; } set { Transaction = (OleDbTransaction)value; } }
		protected override DbParameterCollection DbParameterCollection { get { return parameters; } }
		protected override DbParameter CreateDbParameter() { return new OleDbParameter(); }

		public override void Cancel() { }
		public override void Prepare() { }

		public override int ExecuteNonQuery()
		{
			using (SqliteCommand inner = CreateInner())
				return inner.ExecuteNonQuery();
		}

		/// <summary>
		/// SQLite gives whole numbers as Int64; Jet gives its Long, so they come back as Int32.
		/// </summary>
		public override object ExecuteScalar()
		{
			using (SqliteCommand inner = CreateInner())
				return OleDbDataReader.ToJet(inner.ExecuteScalar());
		}

		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
		{
			return new OleDbDataReader(CreateInner().ExecuteReader(behavior));
		}

		private SqliteCommand CreateInner()
		{
			if (Connection == null || Connection.State != ConnectionState.Open)
				throw new InvalidOperationException("ExecuteNonQuery requires an open and available Connection.");
			List<string> names = new List<string>();
			StringBuilder sql = new StringBuilder();
			string text = CommandText;
			char quote = '\0';
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (quote != '\0')
				{
					if (c == quote) quote = '\0';
					sql.Append(c);
				}
				else if (c == '\'' || c == '"')
				{
					quote = c;
					sql.Append(c);
				}
				else if (c == '?')
				{
					names.Add(null);
					sql.Append("@p").Append(names.Count);
				}
				else if (c == '@' && i + 1 < text.Length && (char.IsLetterOrDigit(text[i + 1]) || text[i + 1] == '_'))
				{
					int end = i + 1;
					while (end < text.Length && (char.IsLetterOrDigit(text[end]) || text[end] == '_'))
						end++;
					string name = text.Substring(i, end - i).ToLowerInvariant();
					int position = names.IndexOf(name);
					if (position < 0)
					{
						names.Add(name);
						position = names.Count - 1;
					}
					sql.Append("@p").Append(position + 1);
					i = end - 1;
				}
				else
					sql.Append(c);
			}
			if (names.Count > parameters.Count)
				throw new InvalidOperationException("No value given for one or more required parameters.");
			SqliteCommand inner = new SqliteCommand(sql.ToString(), Connection.Inner);
			if (Transaction != null)
				inner.Transaction = Transaction.Inner;
			for (int i = 0; i < names.Count; i++)
			{
				OleDbParameter parameter = parameters[i];
				object value = parameter.Value;
				DbType type = parameter.DbType;
				if (value is DateTime)
					value = DateTime.SpecifyKind((DateTime)value, DateTimeKind.Unspecified);
				// DbType.Date is OLE DB's DBTYPE_DBDATE, which holds the date alone.
				if (type == DbType.Date)
				{
					type = DbType.DateTime;
					if (value is DateTime)
						value = ((DateTime)value).Date;
				}
				inner.Parameters.Add(new SqliteParameter("@p" + (i + 1), type) { Value = value ?? DBNull.Value });
			}
			return inner;
		}
	}
}
