// Stand-in for System.Data.OleDb (Jet/Access is not on this machine): holds only the members
// MelmeBex.DAL.OleDb calls and hands the work on to SQLite through Mono.Data.Sqlite.
using System.Data.Common;

namespace System.Data.OleDb
{
	public sealed class OleDbParameter : DbParameter
	{
		private DbType? dbType;

		public OleDbParameter() { ParameterName = ""; SourceColumn = ""; SourceVersion = DataRowVersion.Current; Direction = ParameterDirection.Input; }
		public OleDbParameter(string name, object value) : this() { ParameterName = name; Value = value; }
		public OleDbParameter(string name, OleDbType type) : this() { ParameterName = name; OleDbType = type; }
		public OleDbParameter(string name, OleDbType type, int size) : this(name, type) { Size = size; }
		public OleDbParameter(string name, OleDbType type, int size, string sourceColumn) : this(name, type, size) { SourceColumn = sourceColumn; }

		/// <summary>
		/// Without a type set, the type follows the value, as OLE DB infers it.
		/// </summary>
		public override DbType DbType
		{
			get
			{
				if (dbType.HasValue) return dbType.Value;
				if (Value == null || Value is DBNull) return DbType.String;
				switch (Type.GetTypeCode(Value.GetType()))
				{
					// Int16, Byte and Boolean values report Int32 here, and Single and Decimal
					// values report Double; OleDbParameter infers DbType Int16, Byte, Boolean,
					// Single and Decimal for them.
					case TypeCode.Int16: case TypeCode.Int32: case TypeCode.Byte: case TypeCode.Boolean: return DbType.Int32;
					case TypeCode.Int64: return DbType.Int64;
					case TypeCode.Single: case TypeCode.Double: case TypeCode.Decimal: return DbType.Double;
					case TypeCode.DateTime: return DbType.DateTime;
					case TypeCode.String: return DbType.String;
					default: return Value is byte[] ? DbType.Binary : DbType.String;
				}
			}
			set { dbType = value; }
		}

		public OleDbType OleDbType
		{
			get
			{
				switch (DbType)
				{
					case DbType.Int32: case DbType.Int64: return OleDbType.Integer;
					case DbType.Double: return OleDbType.Double;
					case DbType.Date: case DbType.DateTime: return OleDbType.Date;
					default: return OleDbType.VarChar;
				}
			}
			set
			{
				switch (value)
				{
					case OleDbType.Integer: dbType = DbType.Int32; break;
					case OleDbType.Double: dbType = DbType.Double; break;
					case OleDbType.Date: dbType = DbType.DateTime; break;
					// VarChar sets String here, while in OleDbParameter it corresponds to
					// AnsiString.
					default: dbType = DbType.String; break;
				}
			}
		}

		public override ParameterDirection Direction { get; set; }
		public override bool IsNullable { get; set; }
		public override string ParameterName { get; set; }
		public override int Size { get; set; }
		public override string SourceColumn { get; set; }
		public override bool SourceColumnNullMapping { get; set; }
		public override DataRowVersion SourceVersion { get; set; }
		public override object Value { get; set; }
		public override void ResetDbType() { dbType = null; }
	}
}
