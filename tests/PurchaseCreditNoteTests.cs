/*
 * Tests the purchase credit note data layer against a database made anew for each test. Seed loads
 * items, invoice PI1, its batches, cost rows and stock-in transactions. Stock snapshots item
 * quantities, inventory, cost rows and transactions as text, so a save followed by
 * UpdateAfterDelete can be compared exactly with the state before. Master, Table and SaveNote
 * build the DataTables that the Update overloads take. Passing "none" to the getters yields empty
 * tables with the right columns.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using MelmeBex.DAL.Base.Purchases;
using MelmeBex.DAL.OleDb;
using Xunit;

namespace Tests
{
	public class PurchaseCreditNoteTests
	{
		readonly DataManager data = Database.Create();
		PurchaseCreditNotesBase Notes { get { return data.PurchaseCreditNotes; } }

		// Invoice PI1: line A (batch B1, cost 4.5), PO-applied line D (batch B2, cost 7.5) and lines
		// of B that other notes returned from. A costs by AvgCost (method 0), B and D by LUC (1, 2).
		const string Seed =
			"INSERT INTO Items (ItemID,QtyOnHand,QtyAvailable,CostingMethod,AvgCost,LUC) VALUES ('A',10,10,0,4,5),('B',10,10,1,4,6),('D',10,10,2,7,8);" +
			"INSERT INTO PurchaseInvoices (TransactionID,Total,Paid,CreditNoteAmount,InvoiceStatus) VALUES ('PI1',100,0,0,0);" +
			"INSERT INTO PurchaseInvoiceDetails (TransactionID,ItemID,Returned) VALUES ('PI1','A',0),('PI1','B',2);" +
			"INSERT INTO ApplyForPurchaseOrderDetails (TransactionID,ItemID,Received,Returned) VALUES ('PI1','D',10,0),('PI1','B',4,1);" +
			"INSERT INTO Inventory (BatchNo,Qty) VALUES ('B1',10),('B2',10),('[Default]A',10),('[Default]B',10);" +
			"INSERT INTO InventoryCost (BatchNo,ItemID,QtyIn,QtyOut,Cost,PurchaseInvoiceTransactionID) VALUES " +
			"('B1','A',10,0,4.5,'PI1'),('B2','D',10,0,7.5,'PI1'),('[Default]A','A',10,0,4,NULL),('[Default]B','B',10,0,6,NULL);" +
			"INSERT INTO InventoryTransactions (BatchNo,ReferenceTransactionID,Qty,Cost,TransactionType,ItemID) VALUES " +
			"('B1','PI1',10,4.5,0,'A'),('B2','PI1',10,7.5,0,'D');";

		/// <summary>All rows of the query, columns joined by "|" and rows by ";".</summary>
		string All(string sql)
		{
			// Invariant formatting prints 4.5 the same in every culture. DBNull prints as an empty
			// string, which is where the "||" in expected values comes from.
			return string.Join(";", data.QueryExecutor.Execute(sql).Rows.Cast<DataRow>()
				.Select(r => string.Join("|", r.ItemArray.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)))));
		}

		string Stock()
		{
			// Joins the four snapshots with "/". The cost and transaction queries have no ORDER
			// BY, so equality relies on the order the database returns.
			return All("SELECT ItemID, QtyOnHand, QtyAvailable FROM Items ORDER BY ItemID") + "/" + All("SELECT * FROM Inventory ORDER BY BatchNo") +
				"/" + All("SELECT * FROM InventoryCost") + "/" + All("SELECT * FROM InventoryTransactions");
		}

		DataTable Master(string transactionID, double total)
		{
			DataTable master = Notes.GetByTransactionID("none");
			// Values are given by column position; the total sits in the eleventh column.
			master.Rows.Add(null, transactionID, new DateTime(2024, 3, 7, 10, 0, 0), "V1", "PI1", null, null, null, 0, 0, total, 0);
			return master;
		}

		DataTable Table(params string[] columns)
		{
			// Untyped string columns accept any value, such as "paid" in the failing-save test.
			DataTable table = new DataTable();
			foreach (string column in columns)
				table.Columns.Add(column);
			return table;
		}

		/// <summary>PCN1 returns 3 of A and 1 of D against PI1 and credits 2 of A and 2 of B directly.</summary>
		void SaveNote(DataTable master, DataTable invoice)
		{
			DataTable pi = Notes.GetTableApplyForPurchaseInvoiceDetails("none");
			pi.Rows.Add(null, "PCN1", "A", "B1", 3, 0);
			// D's line sits on batch B2. This and A's line on B1 are the note's lines against the
			// invoice.
			pi.Rows.Add(null, "PCN1", "D", "B2", 1, 1);
			DataTable details = Notes.GetDetails("none");
			details.Rows.Add(null, "PCN1", "A", 2);
			details.Rows.Add(null, "PCN1", "B", 2);
			// A line with no item is dropped on save, which is why details hold 2 rows afterwards.
			details.Rows.Add(null, "PCN1", null, 9);
			DataTable apply = Table("TransactionID", "ItemID", "Returned");
			// apply sets Returned on the purchase-order line D, and direct sets it on the invoice
			// line A.
			apply.Rows.Add("PI1", "D", 1);
			DataTable direct = Table("TransactionID", "ItemID", "Returned");
			direct.Rows.Add("PI1", "A", 3);
			// The arguments are the master, direct lines, invoice lines, invoice status, the two
			// Returned tables, note ID, new flag, user and master row.
			Assert.True(Notes.Update(master, details, pi, invoice, apply, direct, "PCN1", true, "u1", master.Rows[0]));
			Assert.Equal(2, details.Rows.Count);
		}

		[Fact]
		public void NoteAgainstInvoiceLineSavedThenReversedByUpdateAfterDeleteLeavesStockCostsAndQuantitiesAsTheyWere()
		{
			data.QueryExecutor.Execute(Seed);
			string before = Stock();
			// This sets PI1's status to 1 and its credit amount to 50 as part of the save.
			DataTable invoice = Table("TransactionID", "InvoiceStatus", "CreditNoteAmount");
			invoice.Rows.Add("PI1", 1, 50);
			SaveNote(Master("PCN1", 50), invoice);

			// Returned and direct quantities leave QtyOnHand and QtyAvailable.
			Assert.Equal("A|5|5;B|8|8;D|9|9", All("SELECT ItemID, QtyOnHand, QtyAvailable FROM Items ORDER BY ItemID"));
			// Invoice lines leave their batch at the batch cost; direct lines leave "[Default]" batches
			// at AvgCost (method 0, RelatedRecordID 0) or at LUC (methods 1 to 3, no RelatedRecordID).
			Assert.Equal("B1|7;B2|9;[Default]A|8;[Default]B|8", All("SELECT * FROM Inventory ORDER BY BatchNo"));
			// Invoice batches lower their QtyIn by the quantity returned, for example B1 10 - 3 =
			// 7. Direct lines append new rows with QtyOut 2 tagged PCN1.
			Assert.Equal("B1|7|0|4.5||;B2|9|0|7.5||;[Default]A|10|0|4||;[Default]B|10|0|6||;[Default]A|0|2|4|0|PCN1;[Default]B|0|2|6||PCN1",
				All("SELECT BatchNo, QtyIn, QtyOut, Cost, RelatedRecordID, PurchaseCreditNoteTransactionID FROM InventoryCost"));
			// Each line adds a negative type-1 transaction. TabOrder is 0 for invoice lines and 1
			// for direct lines, and RecordOrder counts from 0 within each tab.
			Assert.Equal("B1|PCN1|-3|4.5|1|A|1|0|0;B2|PCN1|-1|7.5|1|D|2|0|1;[Default]A|PCN1|-2|4|1|A||1|0;[Default]B|PCN1|-2|6|1|B||1|1",
				All("SELECT BatchNo, ReferenceTransactionID, Qty, Cost, TransactionType, ItemID, RelatedRecordID, TabOrder, RecordOrder FROM InventoryTransactions WHERE TransactionType = 1"));
			// The lines take the items' last unit cost.
			Assert.Equal("A|5;D|8", All("SELECT ItemID, LUC FROM ApplyForPurchaseInvoiceDetails"));
			Assert.Equal("A|5;B|6", All("SELECT ItemID, LUC FROM PurchaseCreditNoteDetails"));
			Assert.Equal("100|0|50|1", All("SELECT Total, Paid, CreditNoteAmount, InvoiceStatus FROM PurchaseInvoices"));
			// A's Returned on the invoice goes from 0 to 3 and D's on the purchase order from 0 to
			// 1. The B lines keep 2 and 1.
			Assert.Equal("3;2/1;1", All("SELECT Returned FROM PurchaseInvoiceDetails") + "/" + All("SELECT Returned FROM ApplyForPurchaseOrderDetails"));

			DataRow masterRow = Notes.GetByTransactionID("PCN1").Rows[0];
			Assert.True(Notes.UpdateAfterDelete(data, masterRow.Table, "PCN1", "PI1", 50, "u1", masterRow));

			// Exact equality means every quantity, batch, cost row and transaction is restored and
			// every added row is gone.
			Assert.Equal(before, Stock());
			Assert.Equal("100|0|0|0", All("SELECT Total, Paid, CreditNoteAmount, InvoiceStatus FROM PurchaseInvoices"));
			Assert.Equal("0;2/0;1", All("SELECT Returned FROM PurchaseInvoiceDetails") + "/" + All("SELECT Returned FROM ApplyForPurchaseOrderDetails"));
			Assert.Empty(Notes.GetByTransactionID("PCN1").Rows);
		}

		[Fact]
		public void EditStocksBackChangedAndDeletedLinesAndStocksOutTheirNewQuantities()
		{
			data.QueryExecutor.Execute(Seed);
			string before = Stock();
			SaveNote(Master("PCN1", 50), null);
			DataTable master = Notes.GetByTransactionID("PCN1");
			DataTable pi = Notes.GetTableApplyForPurchaseInvoiceDetails("PCN1");
			DataTable details = Notes.GetDetails("PCN1");
			// A's invoice line goes from 3 to 1, the direct A line from 2 to 1, and the direct B
			// line is deleted.
			pi.Rows[0]["Returned"] = 1;
			details.Rows[0]["Quantity"] = 1;
			details.Rows[1].Delete();
			Assert.True(Notes.Update(master, details, pi, null, null, null, "PCN1", false, "u1", master.Rows[0]));

			// A is 10 - 1 - 1 = 8, B gets its 2 back, and D's unchanged line keeps 9.
			Assert.Equal("A|8|8;B|10|10;D|9|9", All("SELECT ItemID, QtyOnHand, QtyAvailable FROM Items ORDER BY ItemID"));
			Assert.Equal("B1|9;B2|9;[Default]A|9;[Default]B|10", All("SELECT * FROM Inventory ORDER BY BatchNo"));
			// Only the direct A line keeps a cost row, now with QtyOut 1. The deleted B line's row
			// is gone.
			Assert.Equal("[Default]A|1|4|0", All("SELECT BatchNo, QtyOut, Cost, RelatedRecordID FROM InventoryCost WHERE PurchaseCreditNoteTransactionID = 'PCN1'"));
			// D's untouched transaction stays first. The rewritten B1 and [Default]A rows follow
			// with the new quantities.
			Assert.Equal("B2|-1|0|1;B1|-1|0|0;[Default]A|-1|1|0", All("SELECT BatchNo, Qty, TabOrder, RecordOrder FROM InventoryTransactions WHERE TransactionType = 1"));

			// The edited note still reverses to the stock before it.
			Assert.True(Notes.UpdateAfterDelete(data, master, "PCN1", "PI1", 50, "u1", master.Rows[0]));
			Assert.Equal(before, Stock());
		}

		/// <summary>Saves PCN1 with direct lines only through the ten-argument Update.</summary>
		void SaveDirectLines(DataTable master, DataTable details, bool isNew)
		{
			// For an edit, the saved invoice lines are passed back unchanged, so only the direct
			// lines change.
			DataTable invoiceLines = Notes.GetTableApplyForPurchaseInvoiceDetails(isNew ? "none" : "PCN1");
			Assert.True(Notes.Update(master, details, invoiceLines, null, null, null, "PCN1", isNew, "u1", master.Rows[0]));
		}

		[Fact]
		public void LinesAfterARemovedLineAreStillReversedWhenTheNoteIsDeleted()
		{
			data.QueryExecutor.Execute(Seed);
			string before = Stock();
			DataTable master = Master("PCN1", 20);
			DataTable details = Notes.GetDetails("none");
			details.Rows.Add(null, "PCN1", "A", 1);
			details.Rows.Add(null, "PCN1", "B", 2);
			SaveDirectLines(master, details, true);

			master = Notes.GetByTransactionID("PCN1");
			details = Notes.GetDetails("PCN1");
			details.Rows[0].Delete();
			SaveDirectLines(master, details, false);
			// After A's line is removed, B's transaction moves from RecordOrder 1 to 0.
			Assert.Equal("[Default]B|-2|1|0", All("SELECT BatchNo, Qty, TabOrder, RecordOrder FROM InventoryTransactions WHERE TransactionType = 1"));

			// B's line is still reversed even though its position changed.
			Assert.True(Notes.UpdateAfterDelete(data, master, "PCN1", "PI1", 20, "u1", master.Rows[0]));
			Assert.Equal(before, Stock());
		}

		[Fact]
		public void DirectLineMovedToAnotherItemMovesItsStockOutAndQuantities()
		{
			data.QueryExecutor.Execute(Seed);
			string before = Stock();
			DataTable master = Master("PCN1", 20);
			DataTable details = Notes.GetDetails("none");
			details.Rows.Add(null, "PCN1", "B", 2);
			SaveDirectLines(master, details, true);

			master = Notes.GetByTransactionID("PCN1");
			details = Notes.GetDetails("PCN1");
			details.Rows[0]["ItemID"] = "D";
			SaveDirectLines(master, details, false);
			// B's 2 return and D loses 2 instead.
			Assert.Equal("A|10|10;B|10|10;D|8|8", All("SELECT ItemID, QtyOnHand, QtyAvailable FROM Items ORDER BY ItemID"));
			// The [Default]B batch is back at 10, and the only transaction is a stock-out from
			// [Default]D.
			Assert.Equal("10/[Default]D|-2", All("SELECT Qty FROM Inventory WHERE BatchNo = '[Default]B'") + "/" + All("SELECT BatchNo, Qty FROM InventoryTransactions WHERE TransactionType = 1"));

			Assert.True(Notes.UpdateAfterDelete(data, master, "PCN1", "PI1", 20, "u1", master.Rows[0]));
			Assert.Equal(before, Stock());
		}

		[Fact]
		public void FailedSaveRollsEverythingBackAndKeepsTheNoteToSaveAgain()
		{
			data.QueryExecutor.Execute(Seed);
			string before = Stock();
			DataTable master = Master("PCN1", 50);
			DataTable invoice = Table("TransactionID", "InvoiceStatus", "CreditNoteAmount");
			invoice.Rows.Add("PI1", "paid", 50);
			// "paid" cannot be read as a number, so the save throws after earlier steps may
			// already have run.
			Assert.Throws<FormatException>(() => SaveNote(master, invoice));

			// Every change rolls back: stock, the note and its lines, the invoice's credit and
			// status, and Returned.
			Assert.Equal(before, Stock());
			Assert.Empty(Notes.GetByTransactionID("PCN1").Rows);
			Assert.Equal("", All("SELECT * FROM ApplyForPurchaseInvoiceDetails") + All("SELECT * FROM PurchaseCreditNoteDetails"));
			Assert.Equal("0|0/0;2", All("SELECT CreditNoteAmount, InvoiceStatus FROM PurchaseInvoices") + "/" + All("SELECT Returned FROM PurchaseInvoiceDetails"));

			// The master row stays Added, so fixing the status and saving again inserts the note.
			Assert.Equal(DataRowState.Added, master.Rows[0].RowState);
			invoice.Rows[0]["InvoiceStatus"] = 1;
			SaveNote(master, invoice);
			Assert.Single(Notes.GetByTransactionID("PCN1").Rows);
		}

		[Fact]
		public void UpdateAfterDeleteLeavesInvoiceAloneWithoutInvoiceIdAndSetsStatusFromPaidAlone()
		{
			// PI1 starts part-paid, with Paid 40, credit 50 and status 2.
			data.QueryExecutor.Execute(Seed + "UPDATE PurchaseInvoices SET Paid = 40, CreditNoteAmount = 50, InvoiceStatus = 2;");
			string before = Stock();
			DataTable master = Master("PCN1", 50);
			SaveNote(master, null);
			// With an empty invoice ID, stock is reversed but PI1's amounts, status and Returned
			// stay as they were.
			Assert.True(Notes.UpdateAfterDelete(data, master, "PCN1", "", 50, "u1", master.Rows[0]));
			Assert.Equal(before, Stock());
			Assert.Equal("100|40|50|2/3;2", All("SELECT Total, Paid, CreditNoteAmount, InvoiceStatus FROM PurchaseInvoices") + "/" + All("SELECT Returned FROM PurchaseInvoiceDetails"));

			// The note's lines are left for the caller; with them gone the note is saved anew.
			data.QueryExecutor.Execute("DELETE FROM ApplyForPurchaseInvoiceDetails; DELETE FROM PurchaseCreditNoteDetails;");
			master = Master("PCN1", 50);
			SaveNote(master, null);
			// With PI1 given, the credit drops by 50 to 0 and the status becomes 1, with Paid 40
			// of Total 100.
			Assert.True(Notes.UpdateAfterDelete(data, master, "PCN1", "PI1", 50, "u1", master.Rows[0]));
			Assert.Equal("100|40|0|1/3;2", All("SELECT Total, Paid, CreditNoteAmount, InvoiceStatus FROM PurchaseInvoices") + "/" + All("SELECT Returned FROM PurchaseInvoiceDetails"));
		}

		[Fact]
		public void UpdateWithInvoiceTablesMovesItemsByTheChangedQuantitiesAndAddsToTheInvoiceCredit()
		{
			data.QueryExecutor.Execute(Seed + "UPDATE PurchaseInvoices SET CreditNoteAmount = 10;");
			DataTable master = Master("N1", 40);
			DataTable pi = Notes.GetTableApplyForPurchaseInvoiceDetails("none");
			pi.Rows.Add(null, "N1", "A", "B1", 3, 0);
			DataTable details = Notes.GetDetails("none");
			details.Rows.Add(null, "N1", "B", 2);
			details.Rows.Add(null, "N1", "D", 4);
			DataTable po = data.QueryExecutor.Execute("SELECT * FROM ApplyForPurchaseOrderDetails");
			DataTable direct = data.QueryExecutor.Execute("SELECT * FROM PurchaseInvoiceDetails");
			direct.Rows[0]["Returned"] = 3;
			// This six-argument overload takes the PO and invoice detail tables and a new flag,
			// with no note ID or user.
			Assert.True(Notes.Update(master, details, pi, po, direct, true));
			Assert.Equal("A|7|7;B|8|8;D|6|6", All("SELECT ItemID, QtyOnHand, QtyAvailable FROM Items ORDER BY ItemID"));
			// The credit goes from 10 to 50 by adding the note's total of 40.
			Assert.Equal("50/3;2/A|3/B|2;D|4", All("SELECT CreditNoteAmount FROM PurchaseInvoices") + "/" + All("SELECT Returned FROM PurchaseInvoiceDetails") +
				"/" + All("SELECT ItemID, Returned FROM ApplyForPurchaseInvoiceDetails") + "/" + All("SELECT ItemID, Quantity FROM PurchaseCreditNoteDetails"));

			// Returned 3 to 1 puts 2 back; Quantity 2 to 5 takes 3 more off and 4 to 1 puts 3 back.
			data.QueryExecutor.Execute("UPDATE PurchaseInvoices SET CreditNoteAmount = 100");
			// The credit was reset to 100 just before, so the change in total, 55 - 40 = 15,
			// brings it to 115.
			master = Notes.GetByTransactionID("N1");
			master.Rows[0]["Total"] = 55;
			pi = Notes.GetTableApplyForPurchaseInvoiceDetails("N1");
			pi.Rows[0]["Returned"] = 1;
			details = Notes.GetDetails("N1");
			details.Rows[0]["Quantity"] = 5;
			details.Rows[1]["Quantity"] = 1;
			Assert.True(Notes.Update(master, details, pi, po, direct, false));
			// A is 7 + 2 = 9, B is 8 - 3 = 5, and D is 6 + 3 = 9.
			Assert.Equal("A|9|9;B|5|5;D|9|9", All("SELECT ItemID, QtyOnHand, QtyAvailable FROM Items ORDER BY ItemID"));
			Assert.Equal("115/55/A|1/B|5;D|1", All("SELECT CreditNoteAmount FROM PurchaseInvoices") + "/" + All("SELECT Total FROM PurchaseCreditNotes") +
				"/" + All("SELECT ItemID, Returned FROM ApplyForPurchaseInvoiceDetails") + "/" + All("SELECT ItemID, Quantity FROM PurchaseCreditNoteDetails"));

			// Lines added in an edit take their whole quantity off, removed lines put theirs back,
			// and a line moved to another item with its quantity kept moves that quantity.
			master = Notes.GetByTransactionID("N1");
			pi = Notes.GetTableApplyForPurchaseInvoiceDetails("N1");
			pi.Rows[0].Delete();
			pi.Rows.Add(null, "N1", "B", "B1", 2, 0);
			details = Notes.GetDetails("N1");
			details.Rows[0]["ItemID"] = "D";
			details.Rows[1].Delete();
			details.Rows.Add(null, "N1", "A", 4);
			Assert.True(Notes.Update(master, details, pi, po, direct, false));
			// A is 9 + 1 - 4 = 6 and B is 5 - 2 + 5 = 8. D is 9 + 1 - 5 = 5, because the moved
			// line brings its 5 and the deleted D line returns 1.
			Assert.Equal("A|6|6;B|8|8;D|5|5", All("SELECT ItemID, QtyOnHand, QtyAvailable FROM Items ORDER BY ItemID"));
			// The total is unchanged, so the credit stays at 115.
			Assert.Equal("115/B|2/D|5;A|4", All("SELECT CreditNoteAmount FROM PurchaseInvoices") +
				"/" + All("SELECT ItemID, Returned FROM ApplyForPurchaseInvoiceDetails") + "/" + All("SELECT ItemID, Quantity FROM PurchaseCreditNoteDetails"));
		}

		static string Ids(DataTable table)
		{
			// IDs are joined in the order the query returned them, so the asserts check ordering
			// too.
			return string.Join(",", table.Rows.Cast<DataRow>().Select(r => r["TransactionID"]));
		}

		[Fact]
		public void GettersFindNotesByDateVendorIdsAndInvoiceAndTheirLines()
		{
			DataTable master = Notes.GetByTransactionID("none");
			// The times test the date filter: N1 at 23:30 on 7 March must fall inside the range,
			// while N2 at 00:00 and N4 at 00:01 on 8 March fall outside.
			master.Rows.Add(null, "N1", new DateTime(2024, 3, 7, 23, 30, 0), "ACME", "PI1");
			master.Rows.Add(null, "N2", new DateTime(2024, 3, 8), "O'Neil", "PI2");
			master.Rows.Add(null, "N3", new DateTime(2024, 3, 4, 12, 0, 0), "ACME2", "PI1");
			master.Rows.Add(null, "N4", new DateTime(2024, 3, 8, 0, 1, 0), "ACME", "PI2");
			DataTable details = Notes.GetDetails("none");
			details.Rows.Add(null, "N1", "A", 2);
			Assert.True(Notes.Update(master, details));
			// The invoice line is inserted directly because the two-argument Update saves only the
			// note and its direct lines.
			data.QueryExecutor.Execute("INSERT INTO ApplyForPurchaseInvoiceDetails (TransactionID, ItemID, Returned) VALUES ('N1', 'A', 3)");

			// 5 to 7 March runs up to 8 March 00:00, that midnight left out.
			Assert.Equal("N1", Ids(Notes.GetByDate(new DateTime(2024, 3, 5, 10, 0, 0), new DateTime(2024, 3, 7, 9, 0, 0))));
			// "CME" matches anywhere in the vendor ID, so ACME2 is found too. The ACME notes come
			// first, with N4 ahead of the earlier N1.
			Assert.Equal("N4,N1,N3", Ids(Notes.GetByVendorID("CME")));
			Assert.Equal("N2", Ids(Notes.GetByVendorID("O'N")));
			// An empty search matches every note, with O'Neil's N2 last.
			Assert.Equal("N4,N1,N3,N2", Ids(Notes.GetByVendorIDForSearch("")));
			Assert.Equal("N2", Ids(Notes.GetByTransactionID("N2")));
			// Reads the generated key of N3 so the lookup by ID can be checked.
			int id = Convert.ToInt32(Notes.GetByTransactionID("N3").Rows[0]["PurchaseCreditNoteID"]);
			Assert.Equal("N3", Ids(Notes.GetByCreditNoteID(id)));
			Assert.Equal("N1,N3", Ids(Notes.GetCreditNoteByPurchaseInvoice("PI1")));
			Assert.Equal(2, Notes.GetDetails("N1").Rows[0]["Quantity"]);
			Assert.Equal(3, Notes.GetTableApplyForPurchaseInvoiceDetails("N1").Rows[0]["Returned"]);
			Assert.Empty(Notes.GetDetails("N2").Rows);
		}

		[Fact]
		public void UpdateSavesNoteAndLinesWithTheirChangesAndDeletions()
		{
			DataTable master = Master("N1", 10);
			DataTable details = Notes.GetDetails("none");
			details.Rows.Add(null, "N1", "A", 2);
			details.Rows.Add(null, "N1", "B", 4);
			Assert.True(Notes.Update(master, details));
			// No pending changes remain after a successful save.
			Assert.Null(master.GetChanges());

			master = Notes.GetByTransactionID("N1");
			master.Rows[0]["Total"] = 20;
			details = Notes.GetDetails("N1");
			details.Rows[0]["Quantity"] = 5;
			details.Rows[1].Delete();
			Assert.True(Notes.Update(master, details));
			Assert.Equal("N1|20/A|5", All("SELECT TransactionID, Total FROM PurchaseCreditNotes") + "/" + All("SELECT ItemID, Quantity FROM PurchaseCreditNoteDetails"));
			// Saving again with nothing changed returns false.
			Assert.False(Notes.Update(master, details));
		}

		[Fact]
		public void FindBarcodesGivesOneForASingleBarcodeTwoForABoxAndZeroOtherwise()
		{
			// BOX1 holds two barcodes, and 333 appears twice without a box.
			data.QueryExecutor.Execute("INSERT INTO StockInBarcodes (BarcodeID, BoxID) VALUES ('111', 'BOX1'), ('222', 'BOX1'), ('333', ''), ('333', '')");
			DataTable found = null;
			Assert.Equal(1, Notes.FindBarcodes("111", ref found));
			Assert.Equal("111", found.Rows.Cast<DataRow>().Single()["BarcodeID"]);
			Assert.Equal(2, Notes.FindBarcodes("BOX1", ref found));
			Assert.Equal(2, found.Rows.Count);
			// A barcode found twice gives 0, as does an empty code.
			Assert.Equal(0, Notes.FindBarcodes("333", ref found));
			Assert.Equal(0, Notes.FindBarcodes("", ref found));
			// When nothing is found, the ref table keeps the rows from the BOX1 search.
			Assert.Equal(2, found.Rows.Count);
		}

		[Fact]
		public void AssociatedBarcodesAreSavedAndFoundByExactTransactionId()
		{
			DataTable codes = Notes.GetAssociatedBarcodes("none");
			codes.Rows.Add("111", "PCN1");
			codes.Rows.Add("222", "PCN1");
			codes.Rows.Add("333", "PCN10");
			Assert.True(Notes.UpdateAssociatedBarcodes(codes));
			// A second save with no changes returns false.
			Assert.False(Notes.UpdateAssociatedBarcodes(codes));

			codes = Notes.GetAssociatedBarcodes("PCN1");
			// The lookup matches IDs exactly, so PCN10's barcode is left out of PCN1's.
			Assert.Equal(2, codes.Rows.Count);
			codes.Rows[0].Delete();
			Assert.True(Notes.UpdateAssociatedBarcodes(codes));
			Assert.Single(Notes.GetAssociatedBarcodes("PCN1").Rows);
			// "PCN" matches no note, because only exact IDs match.
			Assert.Empty(Notes.GetAssociatedBarcodes("PCN").Rows);
		}
	}
}
