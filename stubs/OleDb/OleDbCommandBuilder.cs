// Stand-in for System.Data.OleDb (Jet/Access is not on this machine): holds only the members
// MelmeBex.DAL.OleDb calls and hands the work on to SQLite through Mono.Data.Sqlite.
using System.Data.Common;

namespace System.Data.OleDb
{
	/// <summary>
	/// The base class writes INSERT, UPDATE and DELETE from the key and columns the SELECT's schema
	/// reports; this class gives it the "?" placeholders and the parameter types.
	/// </summary>
	public sealed class OleDbCommandBuilder : DbCommandBuilder
	{
		public OleDbCommandBuilder()
		{
			QuotePrefix = "[";
			QuoteSuffix = "]";
		}

		protected override void ApplyParameterInfo(DbParameter parameter, DataRow row, StatementType statementType, bool whereClause)
		{
			Type type = (Type)row[SchemaTableColumn.DataType];
			if (type == typeof(int)) ((OleDbParameter)parameter).OleDbType = OleDbType.Integer;
			else if (type == typeof(double) || type == typeof(decimal)) ((OleDbParameter)parameter).OleDbType = OleDbType.Double;
			else if (type == typeof(DateTime)) ((OleDbParameter)parameter).OleDbType = OleDbType.Date;
			else if (type == typeof(string)) ((OleDbParameter)parameter).OleDbType = OleDbType.VarChar;
		}

		protected override string GetParameterName(int parameterOrdinal) { return "p" + parameterOrdinal; }
		protected override string GetParameterName(string parameterName) { return parameterName; }
		protected override string GetParameterPlaceholder(int parameterOrdinal) { return "?"; }
		protected override void SetRowUpdatingHandler(DbDataAdapter adapter) { }
	}
}
