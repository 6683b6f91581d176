/*
 * Searches Employees for a text contained in EmployeeID or Name, lists employees whose Role is 1
 * or 2, and saves an edited table back, all through QueryHelper.
 */
using System.Data;
using MelmeBex.DAL.Base.Employees;

namespace MelmeBex.DAL.OleDb.Employees
{
	public class Employees : EmployeesBase
	{
		public override DataTable GetByID(string idLike)
		{
			DataTable dataTable= null;			
			string commandText = "SELECT * FROM Employees WHERE " + 
				"EmployeeID LIKE @idLike1" +
				" OR Name LIKE @idLike2";
			dataTable = QueryHelper.ExecuteParamQuery(commandText, "Employees",
				QueryHelper.CreateInputValueParam("@idLike1", "%" + idLike + "%"),
				QueryHelper.CreateInputValueParam("@idLike2", "%" + idLike + "%"));
			return dataTable;
		}

		public override DataTable GetByName(string nameLike)
		{
			DataTable dataTable= null;			
			// Runs the same filter as GetByID: "Jo" becomes "%Jo%" and matches that text anywhere
			// in EmployeeID or Name.
			string commandText = "SELECT * FROM Employees WHERE " + 
				"EmployeeID LIKE @nameLike1" +
				" OR Name LIKE @nameLike2";
			dataTable = QueryHelper.ExecuteParamQuery(commandText, "Employees",
				QueryHelper.CreateInputValueParam("@nameLike1", "%" + nameLike + "%"),
				QueryHelper.CreateInputValueParam("@nameLike2", "%" + nameLike + "%"));
			return dataTable;
		}

		public override bool Update(DataTable dataTable)
		{
			return QueryHelper.UpdateTable(dataTable, "Employees");			
		}

		
		public override DataTable GetAllWhoSalesReps()
		{
			DataTable dataTable= null;
			// Role is compared to literal numbers, so rows with a null Role are left out.
			string commandText = "SELECT * FROM Employees WHERE " +
				"Role = 1 OR Role = 2";
			dataTable = QueryHelper.ExecuteQuery(commandText, "Employees");
			return dataTable;
		}		
	}
}
