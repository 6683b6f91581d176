/*
 * Runs commandText through QueryHelper.ExecuteQuery, passing "temp" as its second argument, and
 * returns the resulting DataTable.
 */
using System.Data;
using System.Data.OleDb;
using System.Data.Common;
using MelmeBex.DAL.Base.Utilities;


namespace MelmeBex.DAL.OleDb.Utilities
{
    public class QueryExecutor : QueryExecutorBase
    {
        public override DataTable Execute(string commandText)
	    {
		    return QueryHelper.ExecuteQuery(commandText, "temp"); 
	    }
    }
}
