using System;
using System.Data;
using System.IO;
using MelmeBex.DAL.OleDb;

namespace DataExample
{
	/// <summary>
	/// Saves the customer given on the command line (ID and name) and prints what a search by
	/// that name finds. The database file is made from the shipped schema when it is missing.
	/// </summary>
	static class Program
	{
		static int Main(string[] args)
		{
			if (args.Length != 2)
			{
				Console.Error.WriteLine("usage: DataExample.exe CUSTOMER-ID NAME");
				return 2;
			}
			DataManager data = new DataManager();
			string folder = Path.GetDirectoryName(typeof(DataManager).Assembly.Location);
			if (!File.Exists(Path.Combine(folder, "MelmeBex.mdb")))
				data.QueryExecutor.Execute(File.ReadAllText(Path.Combine(folder, "Schema.sql")));

			DataTable customers = data.Customers.GetByID(args[0]);
			DataRow row = null;
			foreach (DataRow found in customers.Rows)
				if ((string)found["CustomerID"] == args[0])
					row = found;
			if (row == null)
				row = customers.Rows.Add(args[0]);
			row["Name"] = args[1];
			data.Customers.Update(customers);

			foreach (DataRow found in data.Customers.GetByName(args[1]).Rows)
				Console.WriteLine("{0}\t{1}", found["CustomerID"], found["Name"]);
			return 0;
		}
	}
}
