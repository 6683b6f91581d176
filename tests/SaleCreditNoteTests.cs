/*
 * Tests the sale credit note data class of a DataManager: saving, editing and deleting notes that
 * return goods either against lines of invoice INV1 or as lines on the note itself, plus the
 * lookups for notes, customer invoices and barcodes. Each test seeds rows with SQL and builds note
 * and line tables from getters called with an ID that has no rows. It then checks stock in Items,
 * Inventory, InventoryCost and InventoryTransactions, along with Returned counts and invoice
 * amounts. Dump turns seven tables into one string, so a test can show that a delete or a failed
 * save leaves every row as it was.
 */
using System;
using System.Data;
using System.Linq;
using MelmeBex.DAL.Base.Sales;
using MelmeBex.DAL.OleDb;
using Xunit;

namespace Tests
{
	public class SaleCreditNoteTests
	{
		/// <summary>
		/// xUnit creates a new instance for each test, so each test starts with only the rows it
		/// inserts itself.
		/// </summary>
		readonly DataManager data = Database.Create();
		SalesCreditNotesBase Notes { get { return data.SaleCreditNotes; } }

		DataTable Sql(string text) { return data.QueryExecutor.Execute(text); }
		object Value(string text) { return Sql(text).Rows[0][0]; }

		// Invoice INV1 of C1: 10 of item A (average cost 2.50) sold from batch B1 at 2.00, and 4 of
		// item L (lower unit cost) shipped against an order from batch B2 at 3.00.
		void Invoice()
		{
			// A has 20 in and 10 out in cost row 1 at cost 2. L has 10 in and 4 out in cost row 2
			// at cost 3. The sale transactions point at these rows through
			// ReferenceInventoryCostRecordID and carry negative quantities with type 2.
			Sql("INSERT INTO Items (ItemID, CostingMethod, AvgCost, LUC, QtyOnHand, QtyAvailable) VALUES ('A', 0, 2.5, 3, 5, 5), ('L', 1, 4, 3.5, 5, 5);" +
				"INSERT INTO SaleInvoices (TransactionID, CustomerID, PaymentStatus, AppliedCreditAmount, NetDueAmount) VALUES ('INV1', 'C1', 0, 0, 100);" +
				"INSERT INTO SaleInvoiceDetails (TransactionID, ItemID, Quantity, Returned) VALUES ('INV1', 'A', 10, 0);" +
				"INSERT INTO ApplyForSaleOrderDetails (TransactionID, ItemID, Shipped, Returned) VALUES ('INV1', 'L', 4, 0);" +
				"INSERT INTO InventoryCost (RecordID, BatchNo, ItemID, QtyIn, QtyOut, Cost) VALUES (1, 'B1', 'A', 20, 10, 2), (2, 'B2', 'L', 10, 4, 3);" +
				"INSERT INTO Inventory (BatchNo, Qty) VALUES ('B1', 10), ('B2', 6);" +
				"INSERT INTO InventoryTransactions (RecordID, BatchNo, ReferenceTransactionID, Qty, Cost, TransactionType, ItemID, ReferenceInventoryCostRecordID) " +
				"VALUES (1, 'B1', 'INV1', -10, 2, 2, 'A', 1), (2, 'B2', 'INV1', -4, 3, 2, 'L', 2)");
		}

		string Dump()
		{
			// Lists every row of each table as "Table: values", ordered by the first column, so
			// two equal strings mean the seven tables hold the same rows.
			return string.Join("\n", new[] { "Items", "Inventory", "InventoryCost", "InventoryTransactions", "SaleInvoices", "SaleInvoiceDetails", "ApplyForSaleOrderDetails" }
				.SelectMany(t => Sql("SELECT * FROM " + t + " ORDER BY 1").Rows.Cast<DataRow>().Select(r => t + ": " + string.Join("|", r.ItemArray))));
		}

		DataRow Note(string id, double amount, DateTime date)
		{
			// An ID with no note gives an empty table with the note columns. The new row is added
			// to it, and that table is later passed to Update as note.Table.
			DataTable table = Notes.GetByTransactionID("none");
			DataRow row = table.NewRow();
			row["TransactionID"] = id;
			row["SaleCreditNoteDate"] = date;
			row["CustomerID"] = "C1";
			row["SaleInvoiceTransactionID"] = "INV1";
			row["AppliedCreditAmount"] = amount;
			table.Rows.Add(row);
			return row;
		}

		// Lines of a note against INV1: item, returned quantity and FromSaleOrder, three values a line.
		DataTable InvoiceLines(string note, params object[] values)
		{
			DataTable table = Notes.GetApplyToInvoiceDetails("none");
			for (int i = 0; i < values.Length; i += 3)
				table.Rows.Add(null, note, values[i], values[i + 1], null, values[i + 2]);
			return table;
		}

		void Save(DataRow note, DataTable invoiceLines, DataTable saleLines, bool isNew)
		{
			// Update takes the note row and its table, both line tables (either of which the tests
			// pass as null), the user ID and whether the note is new.
			Assert.True(Notes.Update(note, note.Table, invoiceLines, saleLines, "u1", isNew));
		}

		void Delete(string id)
		{
			DataTable table = Notes.GetByTransactionID(id);
			table.Rows[0].Delete();
			// The row is marked deleted first and then handed to Notes.Delete with its table.
			Assert.True(Notes.Delete(table.Rows[0], table, "u1"));
		}

		[Fact]
		public void CreditForPartOfAnInvoiceLineStocksBackByCostingMethodAndDeleteLeavesAllAsBefore()
		{
			Invoice();
			string before = Dump();
			DataTable lines = InvoiceLines("CN1", "A", 3, 0, "L", 1, 1);
			// 3 of A come back against the invoice and 1 of L against the order, for a credit of
			// 30.
			Save(Note("CN1", 30, DateTime.Today), lines, null, true);

			// Average cost: a new cost row in the batch sold from, at the item's AvgCost.
			DataTable cost = Sql("SELECT BatchNo, QtyIn, QtyOut, Cost, SaleCreditNoteTransactionID FROM InventoryCost WHERE RecordID > 2");
			Assert.Equal("B1|3|0|2.5|CN1", string.Join("|", cost.Rows.Cast<DataRow>().Single().ItemArray));
			// Lowest unit cost: the cost row the goods left from takes them back.
			Assert.Equal(3, Value("SELECT QtyOut FROM InventoryCost WHERE RecordID = 2"));
			// B1 goes from 10 to 13 and B2 from 6 to 7.
			Assert.Equal("13|7", string.Join("|", Sql("SELECT Qty FROM Inventory ORDER BY BatchNo").Rows.Cast<DataRow>().Select(r => r[0])));
			DataTable moves = Sql("SELECT ItemID, Qty, Cost, TransactionType, RelatedRecordID, ReferenceInventoryCostRecordID, TabOrder FROM InventoryTransactions WHERE ReferenceTransactionID = 'CN1' ORDER BY ItemID");
			// Each return is type 3 and points through RelatedRecordID at the sale transaction it
			// reverses. Only L, which is taken back into cost row 2, records that row; A's new
			// cost row is not referenced.
			Assert.Equal(new[] { "A|3|2.5|3|1|0|0", "L|1|3|3|2|2|0" }, moves.Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)));
			// Line cost is quantity times unit cost: 3 × 2.5 = 7.5 for A and 1 × 3 = 3 for L.
			Assert.Equal(new object[] { 7.5, 3.0 }, Notes.GetApplyToInvoiceDetails("CN1").Rows.Cast<DataRow>().Select(r => r["Cost"]));

			Assert.Equal(3, Value("SELECT Returned FROM SaleInvoiceDetails"));
			Assert.Equal(1, Value("SELECT Returned FROM ApplyForSaleOrderDetails"));
			// Both items rise on hand and available: A from 5 to 8, and L from 5 to 6.
			Assert.Equal("8|8|6|6", string.Join("|", Sql("SELECT QtyOnHand, QtyAvailable FROM Items ORDER BY ItemID").Rows.Cast<DataRow>().SelectMany(r => r.ItemArray)));
			// The credit of 30 is applied to the invoice, and NetDueAmount drops from 100 to 70.
			Assert.Equal("30|70", string.Join("|", Sql("SELECT AppliedCreditAmount, NetDueAmount FROM SaleInvoices").Rows[0].ItemArray));

			Delete("CN1");
			Assert.Equal(before, Dump());
			Assert.Empty(Notes.GetByTransactionID("CN1").Rows);
		}

		[Fact]
		public void EditedNoteRebuildsTheStockOfBothKindsOfLinesAndAppliesOnlyTheChanges()
		{
			Invoice();
			DataRow note = Note("CN1", 30, DateTime.Today);
			DataTable saleLines = Notes.GetApplyToSalesDetails("none");
			// This is a line on the note itself, returning 2 of A without tying them to the
			// invoice.
			saleLines.Rows.Add(null, "CN1", "A", 2, null, 0, null);
			Save(note, InvoiceLines("CN1", "A", 3, 0, "L", 1, 1), saleLines, true);

			DataTable lines = Notes.GetApplyToInvoiceDetails("CN1");
			lines.Rows[0]["Returned"] = 5;
			lines.Rows[1].Delete();
			note["AppliedCreditAmount"] = 50;
			// The edit raises A's return from 3 to 5, drops the L line and raises the credit to
			// 50. The note's own lines are read back unchanged.
			Save(note, lines, Notes.GetApplyToSalesDetails("CN1"), false);

			DataTable cost = Sql("SELECT BatchNo, QtyIn, QtyOut FROM InventoryCost WHERE SaleCreditNoteTransactionID = 'CN1' ORDER BY BatchNo");
			// Only the changes apply: B1's credit cost row holds 5 rather than 3 + 5, and the note
			// line still holds 2 in A's default batch.
			Assert.Equal(new[] { "B1|5|0", "[Default]A|2|0" }, cost.Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)));
			// Removing the L line takes its unit back out of cost row 2, so QtyOut goes from 3
			// back to 4.
			Assert.Equal(4, Value("SELECT QtyOut FROM InventoryCost WHERE RecordID = 2"));
			Assert.Equal("15|6", string.Join("|", Sql("SELECT Qty FROM Inventory ORDER BY BatchNo").Rows.Cast<DataRow>().Select(r => r[0])));
			// Invoice returns carry TabOrder 0, and lines on the note itself carry TabOrder 1.
			Assert.Equal(new[] { "B1|5|0", "[Default]A|2|1" }, Sql("SELECT BatchNo, Qty, TabOrder FROM InventoryTransactions WHERE ReferenceTransactionID = 'CN1' ORDER BY BatchNo").Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)));
			Assert.Equal(5, Value("SELECT Returned FROM SaleInvoiceDetails"));
			Assert.Equal(0, Value("SELECT Returned FROM ApplyForSaleOrderDetails"));
			// A has 5 + 5 from the invoice + 2 from the note = 12, and L is back at 5.
			Assert.Equal("12|5", string.Join("|", Sql("SELECT QtyOnHand FROM Items ORDER BY ItemID").Rows.Cast<DataRow>().Select(r => r[0])));
			// The credit of 50 leaves 100 − 50 = 50 due.
			Assert.Equal("50|50", string.Join("|", Sql("SELECT AppliedCreditAmount, NetDueAmount FROM SaleInvoices").Rows[0].ItemArray));
			Assert.Equal(50.0, Notes.GetByTransactionID("CN1").Rows[0]["AppliedCreditAmount"]);
		}

		[Fact]
		public void InvoiceLineSavedWithoutFromSaleOrderIsReturnedToTheInvoiceOnDelete()
		{
			Invoice();
			string before = Dump();
			// A DBNull FromSaleOrder acts like 0, so the return goes to the invoice line.
			Save(Note("CN1", 30, DateTime.Today), InvoiceLines("CN1", "A", 3, DBNull.Value), null, true);
			Assert.Equal(3, Value("SELECT Returned FROM SaleInvoiceDetails"));

			Delete("CN1");
			Assert.Equal(before, Dump());
		}

		[Fact]
		public void LineOnTheNoteMovedToAnotherItemMovesItsReturnAndDeleteGivesItBack()
		{
			Invoice();
			string items = string.Join("|", Sql("SELECT QtyOnHand, QtyAvailable FROM Items ORDER BY ItemID").Rows.Cast<DataRow>().SelectMany(r => r.ItemArray));
			DataRow note = Note("CN1", 0, DateTime.Today);
			DataTable lines = Notes.GetApplyToSalesDetails("none");
			lines.Rows.Add(null, "CN1", "A", 1, null, 0, null);
			// With null invoice lines, this note has only its own lines.
			Save(note, null, lines, true);

			lines = Notes.GetApplyToSalesDetails("CN1");
			lines.Rows[0]["ItemID"] = "L";
			// Moving the line from A to L takes A's 1 back off and adds 1 to L, so A returns to 5
			// and L rises to 6.
			Save(note, null, lines, false);
			Assert.Equal("5|5|6|6", string.Join("|", Sql("SELECT QtyOnHand, QtyAvailable FROM Items ORDER BY ItemID").Rows.Cast<DataRow>().SelectMany(r => r.ItemArray)));

			Delete("CN1");
			Assert.Equal(items, string.Join("|", Sql("SELECT QtyOnHand, QtyAvailable FROM Items ORDER BY ItemID").Rows.Cast<DataRow>().SelectMany(r => r.ItemArray)));
		}

		[Fact]
		public void LinesOnTheNoteItselfStockIntoTheDefaultBatchAndDeleteTakesThemOut()
		{
			Invoice();
			// An Inventory row for A's default batch exists with 0, and the note's 2 units are
			// added to it.
			Sql("INSERT INTO Inventory (BatchNo, Qty) VALUES ('[Default]A', 0)");
			string before = Dump();
			DataTable lines = Notes.GetApplyToSalesDetails("none");
			lines.Rows.Add(null, "CN1", "A", 2, null, 0, null);
			// L's line has 1 in the sixth column and an expiry date, which ends up on its cost
			// row.
			lines.Rows.Add(null, "CN1", "L", 1, null, 1, new DateTime(2030, 1, 31));
			Save(Note("CN1", 0, DateTime.Today), null, lines, true);

			DataTable cost = Sql("SELECT BatchNo, QtyIn, Cost, ExpiryDate FROM InventoryCost WHERE SaleCreditNoteTransactionID = 'CN1' ORDER BY BatchNo");
			// New stock goes to each item's default batch. A goes in at its AvgCost of 2.5 with no
			// expiry. L, with CostingMethod 1, goes in at its LUC of 3.5 with the given date.
			Assert.Equal(new[] { "[Default]A|2|2.5|", "[Default]L|1|3.5|" + new DateTime(2030, 1, 31) }, cost.Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)));
			Assert.Equal(2, Value("SELECT Qty FROM Inventory WHERE BatchNo = '[Default]A'"));
			Assert.Equal(new object[] { 1, 1 }, Sql("SELECT TabOrder FROM InventoryTransactions WHERE ReferenceTransactionID = 'CN1' AND RelatedRecordID IS NULL").Rows.Cast<DataRow>().Select(r => r[0]));
			// Line costs are 2 × 2.5 = 5 and 1 × 3.5 = 3.5.
			Assert.Equal(new object[] { 5.0, 3.5 }, Notes.GetApplyToSalesDetails("CN1").Rows.Cast<DataRow>().Select(r => r["Cost"]));
			Assert.Equal("7|6", string.Join("|", Sql("SELECT QtyOnHand FROM Items ORDER BY ItemID").Rows.Cast<DataRow>().Select(r => r[0])));
			// None of these lines marks an invoice line as returned.
			Assert.Equal(0, Value("SELECT SUM(Returned) FROM SaleInvoiceDetails"));

			Delete("CN1");
			Assert.Equal(before, Dump());
		}

		[Fact]
		public void InvoiceReturnsTakeTheNewestSaleFirstAndStockTheRestIntoTheDefaultBatch()
		{
			// A (average) was sold twice on INV1, 2 from B1 and then 3 from B3. F (last unit cost)
			// was sold from a cost row the sale does not point at. E (expiry date) was not sold.
			Sql("INSERT INTO Items (ItemID, CostingMethod, AvgCost, LUC, QtyOnHand, QtyAvailable) VALUES ('A', 0, 2.5, 3, 0, 0), ('F', 2, 1, 6, 0, 0), ('E', 3, 1, 7, 0, 0);" +
				"INSERT INTO InventoryCost (RecordID, BatchNo, ItemID, QtyIn, QtyOut, Cost, SaleInvoiceTransactionID) VALUES (1, 'F1', 'F', 0, 4, 5, 'INV1');" +
				"INSERT INTO InventoryTransactions (RecordID, BatchNo, ReferenceTransactionID, Qty, Cost, TransactionType, ItemID, ReferenceInventoryCostRecordID) " +
				"VALUES (1, 'B1', 'INV1', -2, 2, 2, 'A', 0), (2, 'B3', 'INV1', -3, 2, 2, 'A', 0), (3, 'F1', 'INV1', -4, 5, 2, 'F', 0)");
			// A returns 7, F returns 1 and E returns 2, all against the invoice.
			Save(Note("CN1", 0, DateTime.Today), InvoiceLines("CN1", "A", 7, 0, "F", 1, 0, "E", 2, 0), null, true);

			DataTable moves = Sql("SELECT ItemID, BatchNo, Qty, Cost, RelatedRecordID FROM InventoryTransactions WHERE ReferenceTransactionID = 'CN1' ORDER BY RecordID");
			// A's 7 are matched to the newest sale first: 3 to B3, then 2 to B1, and the 2 left
			// over go to A's default batch, all at AvgCost 2.5. F goes back to F1 at that row's
			// cost of 5. E had no sale, so its 2 go to the default batch at LUC 7.
			Assert.Equal(new[] { "A|B3|3|2.5|2", "A|B1|2|2.5|1", "A|[Default]A|2|2.5|", "F|F1|1|5|3", "E|[Default]E|2|7|" },
				moves.Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)));
			// F's return is found through the cost row's SaleInvoiceTransactionID and lowers its
			// QtyOut from 4 to 3.
			Assert.Equal(3, Value("SELECT QtyOut FROM InventoryCost WHERE RecordID = 1"));
			// E's new default batch takes today's date as its ExpiryDate.
			Assert.Equal(DateTime.Today, ((DateTime)Value("SELECT ExpiryDate FROM InventoryCost WHERE BatchNo = '[Default]E'")).Date);
			// Line costs are 7 × 2.5 = 17.5, 1 × 5 = 5 and 2 × 7 = 14.
			Assert.Equal(new object[] { 17.5, 5.0, 14.0 }, Notes.GetApplyToInvoiceDetails("CN1").Rows.Cast<DataRow>().Select(r => r["Cost"]));
		}

		[Fact]
		public void FailedSaveLeavesNothingBehindAndTheSameNoteSavesOnceMended()
		{
			Invoice();
			string before = Dump();
			// The line on the note itself has an unknown item, so no stock moves for it, and its
			// missing Quantity fails the last step, after the note, the invoice lines and their
			// stock are written.
			DataTable lines = InvoiceLines("CN1", "A", 3, 0);
			DataTable saleLines = Notes.GetApplyToSalesDetails("none");
			saleLines.Rows.Add(null, "CN1", "X", DBNull.Value, null, 0, null);
			DataRow note = Note("CN1", 30, DateTime.Today);
			// Update is called directly here so the exception can be caught, instead of going
			// through Save, which asserts on the result.
			Assert.ThrowsAny<Exception>(() => Notes.Update(note, note.Table, lines, saleLines, "u1", true));
			Assert.Equal(before, Dump());
			Assert.Empty(Notes.GetByTransactionID("CN1").Rows);
			Assert.Empty(Notes.GetApplyToInvoiceDetails("CN1").Rows);

			// With Quantity set, the same note row and tables save as a new note.
			saleLines.Rows[0]["Quantity"] = 1;
			Save(note, lines, saleLines, true);
			Assert.Equal(30.0, Notes.GetByTransactionID("CN1").Rows[0]["AppliedCreditAmount"]);
			Assert.Equal("A", Notes.GetApplyToInvoiceDetails("CN1").Rows.Cast<DataRow>().Single()["ItemID"]);
			// The failed attempt left no credit on the invoice, so this one save gives 30 applied
			// and 70 due.
			Assert.Equal("30|70", string.Join("|", Sql("SELECT AppliedCreditAmount, NetDueAmount FROM SaleInvoices").Rows[0].ItemArray));
		}

		[Fact]
		public void GetByDateTakesWholeDaysNewestFirstAndGetByCustomerOrTransactionFindsTheNote()
		{
			Save(Note("CN1", 0, new DateTime(2024, 3, 1, 10, 0, 0)), null, null, true);
			Save(Note("CN2", 0, new DateTime(2024, 3, 3, 23, 30, 0)), null, null, true);
			Save(Note("CN3", 0, new DateTime(2024, 3, 5)), null, null, true);
			Save(Note("CN4", 0, new DateTime(2024, 3, 4)), null, null, true);

			// Times of day are dropped: 1 March 12:00 to 3 March 08:00 still takes CN1 at 10:00
			// and CN2 at 23:30, newest first, while CN3 and CN4 fall outside.
			DataTable found = Notes.GetByDate(new DateTime(2024, 3, 1, 12, 0, 0), new DateTime(2024, 3, 3, 8, 0, 0));
			Assert.Equal(new object[] { "CN2", "CN1" }, found.Rows.Cast<DataRow>().Select(r => r["TransactionID"]));
			Assert.Equal(4, Notes.GetByCustomerID("C1").Rows.Count);
			// A customer ID containing a quote finds nothing and does not throw.
			Assert.Empty(Notes.GetByCustomerID("O'Neil").Rows);
			Assert.Equal("C1", Notes.GetByTransactionID("CN3").Rows[0]["CustomerID"]);
		}

		[Fact]
		public void GetInvoicesForCustomerLeavesOutPaidAndFullyReturnedInvoicesOnlyWhenAsked()
		{
			// I1 is unpaid and partly returned, I2 has PaymentStatus 2, I3 is fully returned, I4
			// has only an order line with 1 of 3 returned, and I5 belongs to C2.
			Sql("INSERT INTO SaleInvoices (TransactionID, CustomerID, PaymentStatus) VALUES ('I1', 'C1', 0), ('I2', 'C1', 2), ('I3', 'C1', 1), ('I4', 'C1', 0), ('I5', 'C2', 0);" +
				"INSERT INTO SaleInvoiceDetails (TransactionID, ItemID, Quantity, Returned) VALUES ('I1', 'A', 5, 2), ('I2', 'A', 5, 0), ('I3', 'A', 5, 5), ('I5', 'A', 5, 0);" +
				"INSERT INTO ApplyForSaleOrderDetails (TransactionID, ItemID, Shipped, Returned) VALUES ('I1', 'L', 3, 0), ('I4', 'L', 3, 1)");

			// With the flag true, only I1 and I4 remain. The test sorts the IDs because the order
			// is not part of the check.
			Assert.Equal(new[] { "I1", "I4" }, Notes.GetInvoicesForCustomer("C1", true).Rows.Cast<DataRow>().Select(r => (string)r["TransactionID"]).OrderBy(s => s));
			// With the flag false, all four C1 invoices come back.
			Assert.Equal(4, Notes.GetInvoicesForCustomer("C1", false).Rows.Count);
		}

		[Fact]
		public void FindBarcodesGivesOneForABarcodeTwoForABoxAndNoneOtherwise()
		{
			// 111 and 112 share BOX1, and 113 has an empty BoxID.
			Sql("INSERT INTO StockInBarcodes (BarcodeID, BoxID) VALUES ('111', 'BOX1'), ('112', 'BOX1'), ('113', '')");
			DataTable codes = null;
			// A barcode finds its own row, and a box ID finds each barcode in that box.
			Assert.Equal(1, Notes.FindBarcodes("113", ref codes));
			Assert.Equal("113", codes.Rows.Cast<DataRow>().Single()["BarcodeID"]);
			Assert.Equal(2, Notes.FindBarcodes("BOX1", ref codes));
			Assert.Equal(2, codes.Rows.Count);
			DataTable kept = codes;
			// An empty or unknown code returns 0 and leaves the table passed by ref as it was.
			Assert.Equal(0, Notes.FindBarcodes("", ref codes));
			Assert.Equal(0, Notes.FindBarcodes("999", ref codes));
			Assert.Same(kept, codes);
		}

		[Fact]
		public void UpdateAssociatedBarcodesStoresWhatGetAssociatedBarcodesGivesBack()
		{
			// The table read for CN1 is empty here and serves as the shape for new rows.
			DataTable codes = Notes.GetAssociatedBarcodes("CN1");
			foreach (string id in new[] { "CN1", "CN2" })
			{
				DataRow row = codes.Rows.Add();
				row["BarcodeID"] = "11" + id;
				row["TransactionID"] = id;
			}
			// Rows for two notes are saved in one call, and reading CN1 back gives only its own
			// barcode.
			Assert.True(Notes.UpdateAssociatedBarcodes(codes));
			Assert.Equal("11CN1", Notes.GetAssociatedBarcodes("CN1").Rows.Cast<DataRow>().Single()["BarcodeID"]);
		}
	}
}
