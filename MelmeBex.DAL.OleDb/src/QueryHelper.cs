/*
 * Static helpers that run SQL through the OLE DB provider. Each call builds a fresh connection,
 * command and adapter from ConnectionHelper, then either fills a named DataTable or returns a
 * single value. The UpdateTable methods write back a table's pending changes, using commands a
 * command builder generates from a SELECT * on the target table. The Create…Param methods build
 * typed input parameters, either carrying a value for queries or bound to a source column and row
 * version for adapter updates. Parameters must be supplied in the order their placeholders appear
 * in the SQL.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using MelmeBex.DAL.Base;

namespace MelmeBex.DAL.OleDb
{
	/// <summary>
	/// Summary description for QueryHelper.
	/// </summary>
	public class QueryHelper
	{
		/// <summary>
		/// Private constructor: the class is used only through its static members.
		/// </summary>
		private QueryHelper() {}

		public static DataTable ExecuteQuery(string commandText, string tableName)
		{
			DataTable dataTable = new DataTable(tableName);
			DbConnection conn = ConnectionHelper.CreateConnection();	
			DbDataAdapter dataAdapter = ConnectionHelper.CreateDataAdapter();
			DbCommand cmd = conn.CreateCommand();			
			cmd.Connection = conn;			
			cmd.CommandText = commandText;
			dataAdapter.SelectCommand = cmd;
			// Fill opens the connection if it is closed and closes it again afterwards; tableName
			// only names the returned table.
			dataAdapter.Fill(dataTable);
			return dataTable;
		}

		public static DataTable ExecuteQuery(string commandText, string tableName, DbTransaction tx)
		{
			DataTable dataTable = new DataTable(tableName);
			DbConnection conn = ConnectionHelper.CreateConnection();			
			DbDataAdapter dataAdapter = ConnectionHelper.CreateDataAdapter();
			DbCommand cmd = conn.CreateCommand();						
			cmd.Connection = conn;
			cmd.Transaction = tx;
			cmd.CommandText = commandText;
			dataAdapter.SelectCommand = cmd;
			dataAdapter.Fill(dataTable);
			return dataTable;
		}

		public static DataTable ExecuteParamQuery(string commandText, string tableName, params DbParameter[] parameters)
		{
			DataTable dataTable = new DataTable(tableName);
			DbConnection conn = ConnectionHelper.CreateConnection();
			DbDataAdapter dataAdapter = ConnectionHelper.CreateDataAdapter();
			DbCommand cmd = conn.CreateCommand();
			cmd.Connection = conn;
			cmd.CommandText = commandText;
			// Parameters are added in array order, which must match placeholder order because OLE
			// DB binds them by position.
			foreach (DbParameter param in parameters)
			{
				cmd.Parameters.Add(param);
			}
			dataAdapter.SelectCommand = cmd;
			dataAdapter.Fill(dataTable);
			return dataTable;
		}
		
		public static object ExecuteScalar(string commandText)
		{			
			object obj = null;
			DbConnection conn = ConnectionHelper.CreateConnection();
			DbCommand cmd = conn.CreateCommand();
			cmd.Connection = conn;									
			cmd.CommandText = commandText;
			
			// Returns the first column of the first row, or null when the query yields no rows.
			obj = cmd.ExecuteScalar();

			return obj;				
		}

		public static object ExecuteScalar(string commandText, DbTransaction tx)
		{			
			object obj = null;				
			DbConnection conn = ConnectionHelper.CreateConnection();			
			DbCommand cmd = conn.CreateCommand();
			cmd.Transaction = tx;
			cmd.Connection = conn;			
			cmd.CommandText = commandText;												
			obj = cmd.ExecuteScalar();			
			return obj;				
		}

		public static object ExecuteParamScalar(string commandText, params DbParameter[] parameters)
		{
			object obj = null;
			DbConnection conn = ConnectionHelper.CreateConnection();
			DbCommand cmd = conn.CreateCommand();
			cmd.Connection = conn;
			cmd.CommandText = commandText;
			foreach (DbParameter param in parameters)
			{
				cmd.Parameters.Add(param);
			}
			obj = cmd.ExecuteScalar();
			return obj;
		}

		public static bool UpdateTable(DbConnection conn, DbTransaction tx, DataTable dataTable, string tableName)
		{
			bool isSuccess = false;

			using (DbDataAdapter dataAdapter = ConnectionHelper.CreateDataAdapter())			
			{
				//Create select command
				DbCommand selectCommand = conn.CreateCommand();
				selectCommand.Connection = conn;
				// This SELECT only gives the command builder the table's columns and key;
				// generating UPDATE and DELETE needs a primary key or unique column in that
				// result.
				selectCommand.CommandText = "SELECT * FROM " + tableName;
				selectCommand.Transaction = tx;
				dataAdapter.SelectCommand = selectCommand;
			
				//Create insert, delete and update statements				
				DbCommandBuilder builder = ConnectionHelper.CreateCommandBuilder();				
				builder.DataAdapter = dataAdapter;		
				// With SetAllValues true, the generated UPDATE assigns every column, not only the
				// ones that changed.
				builder.SetAllValues = true;

				dataAdapter.InsertCommand = builder.GetInsertCommand();
				// Each generated command is put in the caller's transaction, so all writes commit
				// or roll back together.
				dataAdapter.InsertCommand.Transaction = tx;

				dataAdapter.DeleteCommand = builder.GetDeleteCommand();
				dataAdapter.DeleteCommand.Transaction = tx;

				dataAdapter.UpdateCommand = builder.GetUpdateCommand();
				dataAdapter.UpdateCommand.Transaction = tx;
			
				// GetChanges returns a copy holding only added, modified and deleted rows, or null
				// when nothing changed, in which case false is returned without touching the
				// database. Because the copy is what gets updated, dataTable itself keeps its
				// pending row states here.
				DataTable changesTable = dataTable.GetChanges();

				if (changesTable != null)
				{
					// True only if at least one row was affected; a concurrency conflict or
					// database error surfaces as an exception from Update.
					isSuccess = ( dataAdapter.Update(changesTable) >  0 );
				}
				
			}

			return isSuccess;
		}

		public static bool UpdateTable(DataTable dataTable, string tableName)
		{
			bool isSuccess = false;
			
			DbConnection conn = ConnectionHelper.CreateConnection();			
			using (DbDataAdapter dataAdapter = ConnectionHelper.CreateDataAdapter())			
			{				
				//Create select command				
				DbCommand selectCommand = conn.CreateCommand();				
				selectCommand.Connection = conn;				
				selectCommand.CommandText = "SELECT * FROM " + tableName;				
				dataAdapter.SelectCommand = selectCommand;
				//Create insert, delete and update statements
				DbCommandBuilder builder = ConnectionHelper.CreateCommandBuilder();	
				builder.DataAdapter = dataAdapter;
				
				builder.SetAllValues = true;
				// This flag applies to the changes copy that Update receives; the original table
				// is brought in line separately below.
				builder.DataAdapter.AcceptChangesDuringUpdate = true;
											
				dataAdapter.InsertCommand = builder.GetInsertCommand();

				dataAdapter.DeleteCommand = builder.GetDeleteCommand();

				dataAdapter.UpdateCommand = builder.GetUpdateCommand();

				DataTable changesTable = dataTable.GetChanges();

				if (changesTable != null)
				{
					isSuccess = ( dataAdapter.Update(changesTable) >  0 );
					//We've updated and saved all data so NO modified rows now exist at this point					
					dataTable.AcceptChanges();
				}
			}

			return isSuccess;
		}

		public static bool UpdateTableRef(ref DataTable dataTable, string tableName)
		{
			bool isSuccess = false;

			DbConnection conn = ConnectionHelper.CreateConnection();			
			using (DbDataAdapter dataAdapter = ConnectionHelper.CreateDataAdapter())			
			{
				//Create select command
				DbCommand selectCommand = conn.CreateCommand();
				selectCommand.Connection = conn;
				selectCommand.CommandText = "SELECT * FROM " + tableName;
				dataAdapter.SelectCommand = selectCommand;
			
				//Create insert, delete and update statements
				DbCommandBuilder builder = ConnectionHelper.CreateCommandBuilder();	
				builder.DataAdapter = dataAdapter;
				
				dataAdapter.InsertCommand = builder.GetInsertCommand();

				dataAdapter.DeleteCommand = builder.GetDeleteCommand();

				dataAdapter.UpdateCommand = builder.GetUpdateCommand();

				// Updates the caller's table directly, so the adapter accepts each row's changes
				// itself. SetAllValues is left at its default, so UPDATE writes only changed
				// columns, and an unchanged table yields false.
				isSuccess = ( dataAdapter.Update(dataTable) >  0 );			
			}
			return isSuccess;
		}

		
		public static DbParameter CreateInputStringParam(string paramName, string srcColumn, int size, DataRowVersion rowVersion)
		{			
			// Size limits the string length sent. SourceColumn and SourceVersion let an adapter
			// take the value from that version of each row when it runs the command during Update.
			DbParameter inputParam = ConnectionHelper.CreateParameter();
			inputParam.DbType = DbType.String;
			inputParam.Direction = ParameterDirection.Input;
			inputParam.ParameterName = paramName;			
			inputParam.SourceColumn = srcColumn;
			inputParam.SourceVersion = rowVersion;
			inputParam.Size = size;
			return inputParam;
		}

		public static DbParameter CreateInputValueParam(string paramName, string value)
		{
			DbParameter inputParam = ConnectionHelper.CreateParameter();
			inputParam.DbType = DbType.String;
			inputParam.Direction = ParameterDirection.Input;
			inputParam.ParameterName = paramName;
			// A null value is sent as an empty string, never as DBNull, so a null search text
			// still builds "%%" patterns and an equality test compares against an empty string.
			inputParam.Value = value ?? string.Empty;
			return inputParam;
		}

		public static DbParameter CreateInputMemoParam(string paramName, string srcColumn, DataRowVersion rowVersion)
		{			
			OleDbParameter inputParam = new OleDbParameter();
			return inputParam;
		}

		public static DbParameter CreateInputInt32Param(string paramName, string srcColumn, DataRowVersion rowVersion)
		{			
			DbParameter inputParam = ConnectionHelper.CreateParameter();
			inputParam.DbType = DbType.Int32;
			inputParam.Direction = ParameterDirection.Input;
			inputParam.ParameterName = paramName;			
			inputParam.SourceColumn = srcColumn;
			inputParam.SourceVersion = rowVersion;
			// Size is the byte width of the type: 4 for Int32 here, and 8 for Double below.
			inputParam.Size = 4;
			return inputParam;
		}

		public static DbParameter CreateInputDoubleParam(string paramName, string srcColumn, DataRowVersion rowVersion)
		{
			DbParameter inputParam = ConnectionHelper.CreateParameter();
			inputParam.DbType = DbType.Double;
			inputParam.Direction = ParameterDirection.Input;
			inputParam.ParameterName = paramName;			
			inputParam.SourceColumn = srcColumn;
			inputParam.SourceVersion = rowVersion;
			inputParam.Size = 8;
			return inputParam;
		}

		public static DbParameter CreateInputDateTimeParam(string paramName, string srcColumn, DataRowVersion rowVersion)
		{
			// The cast needs ConnectionHelper to hand back an OleDbParameter; any other type
			// throws InvalidCastException.
			DbParameter inputParam = ConnectionHelper.CreateParameter();
			// OleDbType.Date carries the time of day too; DbType.Date would send the date alone.
			((OleDbParameter)inputParam).OleDbType = OleDbType.Date;
			inputParam.Direction = ParameterDirection.Input;
			inputParam.ParameterName = paramName;			
			inputParam.SourceColumn = srcColumn;
			inputParam.SourceVersion = rowVersion;
			inputParam.Size = 8;

			return inputParam;
		}

	}
}
