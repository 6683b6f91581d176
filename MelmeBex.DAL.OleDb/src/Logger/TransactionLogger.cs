/*
 * Fetches Histories rows logged between two calendar days, newest first, filling a DataTable with
 * its own adapter and command; saving is left to the base class.
 */
using System;
using System.Data;
using System.Data.Common;
using MelmeBex.DAL.Base.Logger;

namespace MelmeBex.DAL.OleDb.Logger
{
	/// <summary>
	/// Summary description for TransactionLogger.
	/// </summary>
	public class TransactionLogger : TransactionLoggerBase
	{
		public override DataTable GetByDate(DateTime fromDate, DateTime toDate)
		{
			// Both bounds drop their time of day, and the end moves to the next midnight, so the
			// half-open range covers whole days. For example, from 15:00 on one day to 09:30 two
			// days later selects everything from the first midnight up to, but not including, the
			// midnight after the last day.
			DateTime fromDateExact = new DateTime(fromDate.Year, fromDate.Month, fromDate.Day, 0, 0, 0);
			DateTime toDateExact = new DateTime(toDate.Year, toDate.Month, toDate.Day, 0, 0, 0);
			toDateExact = toDateExact.AddDays(1);


			DataTable dataTable = new DataTable("Histories");
			DbConnection conn = ConnectionHelper.CreateConnection();			
			DbDataAdapter dataAdapter = ConnectionHelper.CreateDataAdapter();
			DbCommand cmd = ConnectionHelper.CreateCommand();			
			string commandText = "SELECT * FROM Histories WHERE (HistoryDate >= @fromdate) AND " + 
				"(HistoryDate < @todate) ORDER BY HistoryDate DESC";

			cmd.Connection = conn;			
			cmd.CommandText = commandText;

			// Parameters are added in the order their placeholders appear, because OLE DB binds by
			// position; indexes 0 and 1 below rely on that order.
			cmd.Parameters.Add(QueryHelper.CreateInputDateTimeParam("@fromdate", "HistoryDate", DataRowVersion.Current));
			cmd.Parameters.Add(QueryHelper.CreateInputDateTimeParam("@todate", "HistoryDate", DataRowVersion.Current));

			cmd.Parameters[0].Value = fromDateExact;
			cmd.Parameters[1].Value = toDateExact;
				
			dataAdapter.SelectCommand = cmd;
			dataAdapter.Fill(dataTable);

			return dataTable;
		}

		public override bool Update(DataTable masterDataTable)
		{			
			return base.Update (masterDataTable);
		}
	}
}
