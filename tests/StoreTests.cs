/*
 * Tests the remaining data layer classes: customers, vendors, employees, company information,
 * extras, registration, users, printers, history, query and report helpers and the key checker.
 * Each test saves rows through an Update method, reads them back through the Get methods, then
 * edits or deletes and saves again. Several tests break a save on purpose to check that nothing
 * partial is kept and that the rows stay pending. Lookup methods match text anywhere inside a
 * value, and for vendors and employees a search by ID also matches names and the reverse.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using MelmeBex.DAL.OleDb;
using MelmeBex.DAL.OleDb.Extra;
using Xunit;

namespace Tests
{
	public class StoreTests
	{
		readonly DataManager data = Database.Create();

		[Fact]
		public void CustomersUpdateInsertsChangesAndDeletesAndGetMatchesInsideIdOrName()
		{
			// Looking up ID "none" gives an empty table with the customer schema.
			DataTable table = data.Customers.GetByID("none");
			table.Rows.Add("C001", "Ayse Yilmaz");
			table.Rows.Add("C002", "Mehmet Kaya");
			Assert.True(data.Customers.Update(table));

			// "C00" finds both customers, so the ID match is not exact.
			Assert.Equal(2, data.Customers.GetByID("C00").Rows.Count);
			DataTable found = data.Customers.GetByName("Kay");
			Assert.Equal("C002", found.Rows[0]["CustomerID"]);

			// The found table can be edited and saved straight back.
			found.Rows[0]["Name"] = "Mehmet Demir";
			Assert.True(data.Customers.Update(found));
			Assert.Equal("C002", data.Customers.GetByName("Demir").Rows[0]["CustomerID"]);

			found.Rows[0].Delete();
			Assert.True(data.Customers.Update(found));
			Assert.Empty(data.Customers.GetByID("C002").Rows);
			Assert.Single(data.Customers.GetByID("C00").Rows);
		}

		[Fact]
		public void VendorsUpdateInsertsChangesAndDeletesAndGetMatchesInsideIdOrName()
		{
			DataTable table = data.Vendors.GetByID("none");
			table.Rows.Add("V001", "O'Brien Ltd");
			table.Rows.Add("V002", "Kaya Gida");
			Assert.True(data.Vendors.Update(table));

			// GetByName matches "V00" in the IDs, and GetByID matches "O'Bri" in a name, so each
			// searches both columns.
			Assert.Equal(2, data.Vendors.GetByName("V00").Rows.Count);
			DataTable found = data.Vendors.GetByID("O'Bri");
			Assert.Equal("V001", found.Rows[0]["VendorID"]);
			found.Rows[0]["VendorName"] = "Demir AS";
			Assert.True(data.Vendors.Update(found));
			Assert.Equal("V001", data.Vendors.GetByName("Demir").Rows[0]["VendorID"]);

			found.Rows[0].Delete();
			Assert.True(data.Vendors.Update(found));
			// Single checks that V001's delete removed exactly that row.
			Assert.Equal("V002", data.Vendors.GetByID("V00").Rows.Cast<DataRow>().Single()["VendorID"]);
		}

		[Fact]
		public void EmployeesUpdateGetMatchesInsideIdOrNameAndSalesRepsHaveRoleOneOrTwo()
		{
			DataTable table = data.Employees.GetByID("none");
			table.Rows.Add("E001", "Ali Veli", 1);
			table.Rows.Add("E002", "Can Kaya", 2);
			table.Rows.Add("E003", "Ece Tan", 3);
			Assert.True(data.Employees.Update(table));

			// Roles 1 and 2 count as sales reps and role 3 does not; the IDs are sorted because
			// row order is not fixed.
			Assert.Equal(new[] { "E001", "E002" }, data.Employees.GetAllWhoSalesReps().Rows.Cast<DataRow>().Select(r => (string)r["EmployeeID"]).OrderBy(s => s));
			Assert.Equal(3, data.Employees.GetByName("E00").Rows.Count);
			DataTable found = data.Employees.GetByID("Kaya");
			// Moving Can Kaya to role 3 leaves one sales rep.
			found.Rows[0]["Role"] = 3;
			Assert.True(data.Employees.Update(found));
			Assert.Single(data.Employees.GetAllWhoSalesReps().Rows);

			found.Rows[0].Delete();
			Assert.True(data.Employees.Update(found));
			Assert.Empty(data.Employees.GetByName("Kaya").Rows);
		}

		[Fact]
		public void CompanyInformationUpdateAndGetCompanyLogoGivesTheSavedBytes()
		{
			// With no company row, GetCompanyLogo gives 100 zero bytes.
			Assert.Equal(new byte[100], data.CompanyInformation.GetCompanyLogo());
			// The second, shorter logo checks that the read-back length follows CompanyLogoLength
			// and not the earlier 250 bytes.
			foreach (int length in new[] { 250, 200 })
			{
				// The byte cast wraps, e.g. i = 40 gives 280, stored as 24.
				byte[] logo = Enumerable.Range(0, length).Select(i => (byte)(i * 7)).ToArray();
				DataTable table = data.CompanyInformation.GetAll();
				// The first pass adds the company row, and the second edits the same row.
				if (table.Rows.Count == 0)
					table.Rows.Add(null, "Melme", 0, null);
				table.Rows[0]["CompanyLogoLength"] = length;
				table.Rows[0]["CompanyLogo"] = logo;
				Assert.True(data.CompanyInformation.Update(table));
				Assert.Equal(logo, data.CompanyInformation.GetCompanyLogo());
			}
			// After both saves there is still exactly one company row.
			Assert.Equal("Melme", data.CompanyInformation.GetAll().Rows.Cast<DataRow>().Single()["CompanyName"]);
		}

		[Fact]
		public void ExtrasPaymentAndShippingMethodsStartEmptySaveAndMatchByName()
		{
			// NewPaymentMethod gives an empty table to fill, not saved rows.
			DataTable payments = data.Extras.NewPaymentMethod();
			Assert.Empty(payments.Rows);
			payments.Rows.Add("P1", "Nakit");
			payments.Rows.Add("P2", "Kredi Karti");
			Assert.True(data.Extras.UpdatePaymentMethods(payments));
			Assert.Equal(2, data.Extras.GetAllPaymentMethods().Rows.Count);
			// "Kart" matches inside "Kredi Karti".
			DataTable found = data.Extras.GetPaymentMethodsByName("Kart");
			found.Rows[0]["PaymentMethodName"] = "Havale";
			Assert.True(data.Extras.UpdatePaymentMethods(found));
			Assert.Equal("P2", data.Extras.GetPaymentMethodsByName("Hav").Rows[0]["PaymentMethodID"]);

			DataTable shipping = data.Extras.NewShippingMethod();
			Assert.Empty(shipping.Rows);
			shipping.Rows.Add("S1", "Kargo");
			Assert.True(data.Extras.UpdateShippingMethods(shipping));
			Assert.Equal("S1", data.Extras.GetShippingMethodsByName("arg").Rows[0]["ShippingMethodID"]);
			// Deleting the only shipping method and saving leaves the list empty.
			shipping.Rows[0].Delete();
			Assert.True(data.Extras.UpdateShippingMethods(shipping));
			Assert.Empty(data.Extras.GetAllShippingMethods().Rows);
		}

		[Fact]
		public void RegisteredUserKeepsOneRowAndReadsItsText()
		{
			// With nothing registered the key reads as an empty string and the check returns "0".
			Assert.Equal(string.Empty, Extra.GetEncKey());
			Assert.Equal("0", Extra.IsUserRegistered("Firma A"));
			Extra.UpdateRegisteredUser("Firma A", "key one");
			// A second registration replaces the first, since only the later name and key are read
			// back.
			Extra.UpdateRegisteredUser("Firma B", "key two");
			Assert.Equal("key two", Extra.GetEncKey());
			Assert.Equal("Firma B", Extra.GetLicenseName());
			Assert.Equal("1", Extra.IsUserRegistered("Firma B"));
			Assert.Equal("0", Extra.IsUserRegistered("Firma A"));
		}

		[Fact]
		public void UsersSaveWithPermissionsInOneTransactionAndLeaveOutTheBuiltInUser()
		{
			// Each ModuleList row is one protected task, so two are expected.
			data.QueryExecutor.Execute("INSERT INTO ModuleList VALUES ('Sales', 'Satis'); INSERT INTO ModuleList VALUES ('Stock', 'Stok')");
			Assert.Equal(2, data.Users.GetAllProtectedTasks().Rows.Count);

			DataTable users = data.Users.GetAllUsers();
			// The built-in user row is passed in but not saved, as the Single check below shows.
			users.Rows.Add("melmebex", "Built in", "x");
			users.Rows.Add("ayse", "Ayse", "1");
			DataTable permissions = data.Users.GetUserPermissions("ayse");
			permissions.Rows.Add("ayse", "Sales");
			Assert.True(data.Users.UpdateUsers(users, permissions));
			Assert.Equal("ayse", data.Users.GetAllUsers().Rows.Cast<DataRow>().Single()["UserID"]);
			Assert.Equal("Sales", data.Users.GetUserPermissions("ayse").Rows.Cast<DataRow>().Single()["ModuleName"]);

			// The same tables save again without inserting the saved permission twice.
			permissions.Rows.Add("ayse", "Stock");
			Assert.True(data.Users.UpdateUsers(users, permissions));
			Assert.Equal(2, data.Users.GetUserPermissions("ayse").Rows.Count);

			DataTable info = data.Users.GetUserInfo("ayse");
			info.Rows[0]["UserPassword"] = "2";
			Assert.True(data.Users.UpdateUserInfo(info));
			Assert.Equal("2", data.Users.GetUserInfo("ayse").Rows[0]["UserPassword"]);

			// The duplicate permission fails, so the new user is rolled back with it.
			users.Rows.Add("can", "Can", "3");
			DataTable duplicate = data.Users.GetUserPermissions("none");
			duplicate.Rows.Add("ayse", "Sales");
			Assert.ThrowsAny<Exception>(() => data.Users.UpdateUsers(users, duplicate));
			Assert.Empty(data.Users.GetUserInfo("can").Rows);
		}

		[Fact]
		public void PrintersUpdateInsertsRenamesByOriginalModuleAndDeletes()
		{
			DataTable table = data.Printers.GetAll();
			table.Rows.Add("Sales", "HP 1");
			table.Rows.Add("Stock", "HP 2");
			Assert.True(data.Printers.Update(table));
			Assert.Equal("HP 1", data.Printers.GetByModuleName("Sales").Rows[0]["PrinterName"]);

			// The row is renamed from Sales to Invoices, and the update finds it by the module
			// name it was read with.
			table.Rows[0]["ModuleName"] = "Invoices";
			table.Rows[0]["PrinterName"] = "Epson";
			table.Rows[1].Delete();
			Assert.True(data.Printers.Update(table));
			Assert.Empty(data.Printers.GetByModuleName("Sales").Rows);
			Assert.Equal("Epson", data.Printers.GetAll().Rows.Cast<DataRow>().Single()["PrinterName"]);

			// A failed save keeps every row pending, so the retry without the duplicate stores the rest.
			table.Rows.Add("Stock", "HP 3");
			// A second Invoices row clashes with the renamed one and makes the save throw.
			DataRow duplicate = table.Rows.Add("Invoices", "HP 4");
			Assert.ThrowsAny<Exception>(() => data.Printers.Update(table));
			// Deleting a row that was only added removes it from the table, so the retry saves
			// just the Stock row.
			duplicate.Delete();
			Assert.True(data.Printers.Update(table));
			Assert.Equal("HP 3", data.Printers.GetByModuleName("Stock").Rows[0]["PrinterName"]);
		}

		[Fact]
		public void TransactionLoggerGetByDateTakesTheWholeLastDayNewestFirst()
		{
			data.QueryExecutor.Execute("INSERT INTO Histories (HistoryDate, UserID, Description) VALUES " +
				"('2024-03-04 23:59:00', 'u', 'before'), ('2024-03-05 08:00:00', 'u', 'first'), " +
				"('2024-03-06 23:30:00', 'u', 'last'), ('2024-03-07 00:00:01', 'u', 'after')");
			// The range covers all of March 5 and 6: 08:00 on the 5th and 23:30 on the 6th are in,
			// 23:59 on the 4th and 00:01 on the 7th are out.
			DataTable table = data.TransactionLogger.GetByDate(new DateTime(2024, 3, 5, 12, 0, 0), new DateTime(2024, 3, 6, 1, 0, 0));
			Assert.Equal(new[] { "last", "first" }, table.Rows.Cast<DataRow>().Select(r => (string)r["Description"]));
		}

		[Fact]
		public void QueryExecutorAndReportHelperRunTextAndDateParameterCommands()
		{
			data.QueryExecutor.Execute("INSERT INTO Histories (HistoryDate, Description) VALUES ('2024-03-05 10:00:00', 'a'), ('2024-03-07 10:00:00', 'b')");
			// The count is converted to long because its type depends on the provider.
			Assert.Equal(2L, Convert.ToInt64(data.QueryExecutor.Execute("SELECT COUNT(*) FROM Histories").Rows[0][0]));
			Assert.Equal("b", data.ReportHelper.ExecuteQuery("SELECT Description FROM Histories ORDER BY HistoryDate DESC").Rows[0][0]);

			DbCommand command = data.ReportHelper.GetDbCommad();
			command.CommandText = "SELECT Description FROM Histories WHERE HistoryDate >= @from";
			// The parameter is bound to HistoryDate by source column and version, and its value is
			// set afterwards.
			data.ReportHelper.AddParameter(command, "@from", "HistoryDate", DataRowVersion.Current);
			command.Parameters[0].Value = new DateTime(2024, 3, 5, 10, 30, 0);
			// 10:30 on March 5 leaves out "a" at 10:00, so only "b" matches.
			Assert.Equal("b", data.ReportHelper.ExecuteQuery(command).Rows.Cast<DataRow>().Single()[0]);
		}

		[Fact]
		public void IDCheckerFindsPresentKeysAndSkipsAbsentOrExceptedRows()
		{
			data.QueryExecutor.Execute("INSERT INTO Employees VALUES ('E1', 'Ali', 1)");
			var check = data.IDChecker;
			Assert.True(check.StringKeyExists("EmployeeID", "Employees", "E1"));
			Assert.False(check.StringKeyExists("EmployeeID", "Employees", "E2"));
			// A missing table gives false rather than an exception.
			Assert.False(check.StringKeyExists("EmployeeID", "NoTable", "E1"));
			Assert.True(check.StringKeyExists("EmployeeID", "Name", "Employees", "E1", "Ali"));
			// The two-column form needs both values in the same row.
			Assert.False(check.StringKeyExists("EmployeeID", "Name", "Employees", "E1", "Veli"));
			// True when some row has Name "Ali" under an EmployeeID other than the excepted one;
			// excepting E1, its only owner, gives false.
			Assert.True(check.StringKeyExistsWithException("Name", "EmployeeID", "Employees", "Ali", "E9"));
			Assert.False(check.StringKeyExistsWithException("Name", "EmployeeID", "Employees", "Ali", "E1"));
			Assert.True(check.StringKeyExistsWithException("Name", "Role", "EmployeeID", "Employees", "Ali", 1, "E9"));
			Assert.False(check.StringKeyExistsWithException("Name", "Role", "EmployeeID", "Employees", "Ali", 1, "E1"));
			// The three-column form also needs Role to match, so Role 2 finds nothing.
			Assert.False(check.StringKeyExistsWithException("Name", "Role", "EmployeeID", "Employees", "Ali", 2, "E9"));
		}
	}
}
