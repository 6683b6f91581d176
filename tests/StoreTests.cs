using System.Data;
using MelmeBex.DAL.OleDb;
using Xunit;

namespace Tests
{
	public class StoreTests
	{
		readonly DataManager data = Database.Create();

		[Fact]
		public void CustomersUpdateInsertsChangesAndDeletesAndGetMatchesInsideIdOrName()
		{
			DataTable table = data.Customers.GetByID("none");
			table.Rows.Add("C001", "Ayse Yilmaz");
			table.Rows.Add("C002", "Mehmet Kaya");
			Assert.True(data.Customers.Update(table));

			Assert.Equal(2, data.Customers.GetByID("C00").Rows.Count);
			DataTable found = data.Customers.GetByName("Kay");
			Assert.Equal("C002", found.Rows[0]["CustomerID"]);

			found.Rows[0]["Name"] = "Mehmet Demir";
			Assert.True(data.Customers.Update(found));
			Assert.Equal("C002", data.Customers.GetByName("Demir").Rows[0]["CustomerID"]);

			found.Rows[0].Delete();
			Assert.True(data.Customers.Update(found));
			Assert.Empty(data.Customers.GetByID("C002").Rows);
			Assert.Single(data.Customers.GetByID("C00").Rows);
		}
	}
}
