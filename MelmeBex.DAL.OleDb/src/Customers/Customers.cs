/*
 * Looks up Customers rows whose CustomerID or Name contains a search text and returns them as a
 * DataTable named Customers. It also writes an edited table back through QueryHelper.UpdateTable.
 */
using System.Data;
using MelmeBex.DAL.Base.Customers;

namespace MelmeBex.DAL.OleDb.Customers
{
	public class Customers : CustomersBase
	{
		public override DataTable GetByID(string idLike)
		{
			DataTable dataTable= null;
			string commandText = "SELECT * FROM Customers WHERE " + 
				"CustomerID LIKE @idLike1" +
				" OR Name LIKE @idLike2";
			// OLE DB binds parameters by position, so each of the two placeholders gets its own
			// parameter carrying the same pattern. A null idLike gives "%%", which matches any
			// non-null value.
			dataTable = QueryHelper.ExecuteParamQuery(commandText, "Customers",
				QueryHelper.CreateInputValueParam("@idLike1", "%" + idLike + "%"),
				QueryHelper.CreateInputValueParam("@idLike2", "%" + idLike + "%"));
			return dataTable;
		}

		public override DataTable GetByName(string nameLike)
		{
			DataTable dataTable= null;			
			string commandText = "SELECT * FROM Customers WHERE " + 
				"CustomerID LIKE @nameLike1" +
				" OR Name LIKE @nameLike2";
			dataTable = QueryHelper.ExecuteParamQuery(commandText, "Customers",
				QueryHelper.CreateInputValueParam("@nameLike1", "%" + nameLike + "%"),
				QueryHelper.CreateInputValueParam("@nameLike2", "%" + nameLike + "%"));
			return dataTable;
		}

		public override bool Update(DataTable dataTable)
		{
			return QueryHelper.UpdateTable(dataTable, "Customers");			
		}
		
	}
}
