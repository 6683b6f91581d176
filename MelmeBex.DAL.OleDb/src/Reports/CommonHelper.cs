/*
 * Runs report queries for the OleDb layer and returns rows in a DataTable named Reports; callers
 * get a command from GetDbCommad, add date-time parameters, then execute it.
 */
using MelmeBex.DAL.Base;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;


namespace MelmeBex.DAL.OleDb.Reports
{
	public 	class CommonHelper : MelmeBex.DAL.Base.Reports.CommonHelperBase
	{
		public override DataTable ExecuteQuery(string commandText)
		{
			return QueryHelper.ExecuteQuery(commandText,"Reports");     
		}

		public override DataTable ExecuteQuery(DbCommand command)
		{ 
			DataTable table = new DataTable("Reports");
			
			//----- Create Connection
			DbConnection connection = ConnectionHelper.CreateConnection();
			DbDataAdapter adapter = ConnectionHelper.CreateDataAdapter();

			command.Connection = connection;
			adapter.SelectCommand = command;
			// Fill opens the connection itself if it is closed and closes it afterward.
			adapter.Fill(table);

			return(table);
		}

		public override DbCommand GetDbCommad()
		{
			return ConnectionHelper.CreateCommand();
		}
       
		public override DbCommand AddParameter(DbCommand command, string paramName,string srcColumn,DataRowVersion rowVersion)
		{
			// Each parameter added here is a date-time input; the same command is returned so
			// calls can be chained.
			command.Parameters.Add(QueryHelper.CreateInputDateTimeParam(paramName,srcColumn,rowVersion));
			return command;
		}
	}
}
