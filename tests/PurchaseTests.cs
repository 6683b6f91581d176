/*
 * Exercises the purchase-order and payment data classes of a DataManager against a database seeded
 * with one stocked item and two unpaid purchase invoices. Builder helpers get empty tables from
 * getters called with an ID that has no rows, fill the rows by column position and pass them to
 * Update. Snapshot helpers turn Items, Inventory, InventoryCost, InventoryTransactions and
 * PurchaseInvoices into strings, so a whole before-and-after state is compared in one assertion.
 * The tests cover quantities on order, invoice paid amounts and statuses, credit note and
 * prepayment use, stock booked from payment expense lines, date and vendor lookups, and rollback
 * when a save throws.
 */
using System;
using System.Data;
using MelmeBex.DAL.OleDb;
using Xunit;

namespace Tests
{
	public class PurchaseTests
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so the constructor below seeds this
		/// DataManager again before every test and each expected string starts from 10 units at
		/// AvgCost 4.
		/// </summary>
		readonly DataManager data = Database.Create();

		public PurchaseTests()
		{
			// Item I1 (AvgCost 4, LUC 6) with 10 in stock in its default batch; two unpaid invoices.
			Exec("INSERT INTO Items (ItemID, QtyOnHand, QtyAvailable, QtyOnPO, LUC, AvgCost, CostingMethod) VALUES ('I1', 10, 10, 0, 6, 4, 0)");
			Exec("INSERT INTO InventoryCost (BatchNo, ItemID, QtyIn, QtyOut, Cost, PaymentTransactionID) VALUES ('[Default]I1', 'I1', 10, 0, 4, 'OLD')");
			Exec("INSERT INTO Inventory (BatchNo, Qty) VALUES ('[Default]I1', 10)");
			Exec("INSERT INTO PurchaseInvoices (TransactionID, Total, Paid, IsPaid, CreditNoteAmount, InvoiceStatus) VALUES ('PI1', 100, 0, 0, 0, 0)");
			Exec("INSERT INTO PurchaseInvoices (TransactionID, Total, Paid, IsPaid, CreditNoteAmount, InvoiceStatus) VALUES ('PI2', 200, 0, 0, 0, 0)");
		}

		void Exec(string sql) { data.QueryExecutor.Execute(sql); }

		/// <summary>
		/// Reads only the first cell, which suits the COUNT and single-row queries used here.
		/// </summary>
		object Value(string sql) { return data.QueryExecutor.Execute(sql).Rows[0][0]; }

		string Row(string sql)
		{
			// Joins the first row's values with spaces, so QtyOnHand 10, QtyAvailable 15, QtyOnPO
			// 5 and AvgCost 4 read as "10 15 5 4". Later rows are ignored, which is why the
			// per-item checks add a WHERE.
			return string.Join(" ", data.QueryExecutor.Execute(sql).Rows[0].ItemArray);
		}

		string Stock()
		{
			// Snapshot in the form "QtyOnHand QtyAvailable QtyOnPO AvgCost | batch Qty | cost rows
			// transactions". Right after seeding it reads "10 10 0 4 | 10 | 1 0".
			return Row("SELECT QtyOnHand, QtyAvailable, QtyOnPO, AvgCost FROM Items") + " | " +
				Row("SELECT Qty FROM Inventory") + " | " + Value("SELECT COUNT(*) FROM InventoryCost") + " " +
				Value("SELECT COUNT(*) FROM InventoryTransactions");
		}

		string Invoices()
		{
			// Gives one string for all invoices, with "Paid,IsPaid,InvoiceStatus" for each invoice
			// joined by semicolons, so PI1 and PI2 are checked together.
			return Row("SELECT group_concat(Paid || ',' || IsPaid || ',' || InvoiceStatus, ';') FROM PurchaseInvoices");
		}

		DataTable Order(string id, DateTime date, string vendor, int closed)
		{
			// An ID with no order gives an empty table that has the order columns, and it is used
			// here as the shape for a new header row.
			DataTable master = data.PurchaseOrders.GetByTransactionID("none");
			DataRow row = master.NewRow();
			row["TransactionID"] = id;
			row["PurchaseDate"] = date;
			row["VendorID"] = vendor;
			row["ClosePO"] = closed;
			row["Total"] = 50.0;
			master.Rows.Add(row);
			return master;
		}

		DataTable OrderLines(string id, params int[] quantities)
		{
			DataTable details = data.PurchaseOrders.GetDetails("none");
			foreach (int quantity in quantities)
				details.Rows.Add(null, id, "I1", quantity);
			return details;
		}

		[Fact]
		public void PurchaseOrderUpdateSavesHeaderAndLinesAndMovesItemQuantities()
		{
			// Lines of 3 and 2 leave QtyOnHand at 10 and raise QtyAvailable and QtyOnPO by 5 each,
			// from 10 to 15 and from 0 to 5.
			Assert.True(data.PurchaseOrders.Update(Order("PO1", new DateTime(2024, 3, 5, 9, 0, 0), "V1", 0), OrderLines("PO1", 3, 2), true));
			Assert.Equal("V1", data.PurchaseOrders.GetByTransactionID("PO1").Rows[0]["VendorID"]);
			Assert.Equal("10 15 5 4", Row("SELECT QtyOnHand, QtyAvailable, QtyOnPO, AvgCost FROM Items"));

			// An edited line moves the item by the change only: 3 to 7 adds 4.
			DataTable lines = data.PurchaseOrders.GetDetails("PO1");
			Assert.Equal(2, lines.Rows.Count);
			lines.Rows[0]["Quantity"] = 7;
			DataTable master = data.PurchaseOrders.GetByTransactionID("PO1");
			master.Rows[0]["PurchaseMemo"] = "rush";
			Assert.True(data.PurchaseOrders.Update(master, lines, false));
			// From 15 and 5, the extra 4 gives 19 available and 9 on order.
			Assert.Equal("19 9", Row("SELECT QtyAvailable, QtyOnPO FROM Items"));
			// The header was read back after the first save, so it carries the stored
			// PurchaseOrderID used for the lookup by order ID.
			int id = (int)master.Rows[0]["PurchaseOrderID"];
			Assert.Equal("rush", data.PurchaseOrders.GetByOrderID(id).Rows[0]["PurchaseMemo"]);

			// A line moved to another item: the old item loses its 2, the new item gains its 5.
			Exec("INSERT INTO Items (ItemID, QtyOnHand, QtyAvailable, QtyOnPO) VALUES ('I2', 0, 7, 0)");
			lines.Rows[1]["ItemID"] = "I2";
			lines.Rows[1]["Quantity"] = 5;
			Assert.True(data.PurchaseOrders.Update(master, lines, false));
			// I1 drops from 19 and 9 by the moved line's old 2, to 17 and 7. I2 rises from 7 and 0
			// by the new 5, to 12 and 5.
			Assert.Equal("17 7", Row("SELECT QtyAvailable, QtyOnPO FROM Items WHERE ItemID = 'I1'"));
			Assert.Equal("12 5", Row("SELECT QtyAvailable, QtyOnPO FROM Items WHERE ItemID = 'I2'"));
		}

		[Fact]
		public void PurchaseOrderGettersCoverWholeDaysAndOpenOrdersOfMatchingVendors()
		{
			// Null lines save a header only. PO2 has ClosePO 1 and PO3 has a vendor ID without
			// "VEN", and the vendor lookups below tell these apart.
			data.PurchaseOrders.Update(Order("PO1", new DateTime(2024, 3, 5, 23, 30, 0), "VEN1", 0), null, true);
			data.PurchaseOrders.Update(Order("PO2", new DateTime(2024, 3, 6, 0, 0, 0), "VEN2", 1), null, true);
			data.PurchaseOrders.Update(Order("PO3", new DateTime(2024, 3, 4, 12, 0, 0), "OTHER", 0), null, true);

			// The whole of 5 March, up to the next midnight left out.
			DataTable found = data.PurchaseOrders.GetByDate(new DateTime(2024, 3, 5, 15, 0, 0), new DateTime(2024, 3, 5, 8, 0, 0));
			// The from time of 15:00 is later than the to time of 08:00, yet PO1 at 23:30 is
			// found, so both bounds act as whole days. PO2 at midnight on 6 March is the first
			// instant past the range.
			Assert.Equal("PO1", found.Rows[0]["TransactionID"]);
			Assert.Single(found.Rows);

			// The vendor lookup matches part of the ID, taking VEN1 and VEN2 but not OTHER, and it
			// leaves out PO2 because that order is closed.
			Assert.Equal("PO1", data.PurchaseOrders.GetByVendorID("VEN").Rows[0]["TransactionID"]);
			Assert.Single(data.PurchaseOrders.GetByVendorID("VEN").Rows);
			// The search variant keeps closed orders and gives PO1 and PO2 in that order.
			found = data.PurchaseOrders.GetByVendorIDForSearch("VEN");
			Assert.Equal("PO1 PO2", found.Rows[0]["TransactionID"] + " " + found.Rows[1]["TransactionID"]);
		}

		[Fact]
		public void PurchaseOrderUpdateAfterDeleteRemovesOrderAndGivesQuantitiesBack()
		{
			data.PurchaseOrders.Update(Order("PO1", DateTime.Today, "V1", 0), OrderLines("PO1", 3, 2), true);
			DataTable master = data.PurchaseOrders.GetByTransactionID("PO1");
			// Deleting with the rows read back gives the 3 and 2 back, which returns QtyAvailable
			// to 10 and QtyOnPO to 0, and it removes the header.
			Assert.True(data.PurchaseOrders.UpdateAfterDelete(master, data.PurchaseOrders.GetDetails("PO1"), "PO1"));
			Assert.Empty(data.PurchaseOrders.GetByTransactionID("PO1").Rows);
			Assert.Equal("10 10 0", Row("SELECT QtyOnHand, QtyAvailable, QtyOnPO FROM Items"));

			// The userID overload and DeleteOrder hand on to the base, which saves nothing.
			Assert.False(data.PurchaseOrders.Update(Order("PO2", DateTime.Today, "V1", 0), OrderLines("PO2", 1), "U1"));
			Assert.False(data.PurchaseOrders.DeleteOrder("PO2"));
			Assert.Empty(data.PurchaseOrders.GetByTransactionID("PO2").Rows);
		}

		[Fact]
		public void PurchaseOrderUpdateThatFailsRollsBackHeaderLinesAndStockAndCanBeRetried()
		{
			DataTable master = Order("PO1", DateTime.Today, "V1", 0);
			DataTable lines = OrderLines("PO1", 3);
			// Two added lines carry the same ID 5. The save is expected to throw, and no part of
			// the attempt may remain.
			lines.Rows.Add(5, "PO1", "I1", 2);
			lines.Rows.Add(5, "PO1", "I1", 4);
			Assert.ThrowsAny<Exception>(() => data.PurchaseOrders.Update(master, lines, true));
			Assert.Empty(data.PurchaseOrders.GetByTransactionID("PO1").Rows);
			Assert.Empty(data.PurchaseOrders.GetDetails("PO1").Rows);
			Assert.Equal("10 10 0", Row("SELECT QtyOnHand, QtyAvailable, QtyOnPO FROM Items"));

			// The row states are left for a retry, which saves the header too.
			lines.Rows.RemoveAt(2);
			// Only the lines of 3 and 2 remain, so the retry raises available and on-order
			// quantities by 5, just as a first save would.
			Assert.True(data.PurchaseOrders.Update(master, lines, true));
			Assert.Single(data.PurchaseOrders.GetByTransactionID("PO1").Rows);
			Assert.Equal("10 15 5", Row("SELECT QtyOnHand, QtyAvailable, QtyOnPO FROM Items"));
		}

		DataTable Payment(string id, double amount, int isPrepayment)
		{
			// PaymentID 0 matches no payment, so this returns an empty table with the payment
			// columns to build a new header in.
			DataTable master = data.Payments.GetByPaymentID(0);
			DataRow row = master.NewRow();
			row["TransactionID"] = id;
			row["PaymentDate"] = new DateTime(2024, 3, 5, 10, 0, 0);
			row["VendorID"] = "V1";
			row["PaymentAmount"] = amount;
			row["IsPrepayment"] = isPrepayment;
			row["PrepaymentUsed"] = 0.0;
			master.Rows.Add(row);
			return master;
		}

		// Lines marked paid, given as triples: applied transaction, kind (1 invoice, 0 credit note,
		// 2 prepayment), amount.
		DataTable Lines(string id, params object[] lines)
		{
			DataTable details = data.Payments.GetDetails("none");
			for (int i = 0; i < lines.Length; i += 3)
			{
				int kind = (int)lines[i + 1];
				// Row layout by position is: null ID, payment ID, applied transaction, invoice
				// flag, prepayment flag, paid flag set to 1, then amount. A credit note has both
				// flags at 0. The tests pass credit note and prepayment amounts as negative
				// numbers.
				details.Rows.Add(null, id, lines[i], kind == 1 ? 1 : 0, kind == 2 ? 1 : 0, 1, lines[i + 2]);
			}
			return details;
		}

		DataTable Expenses(string id, int quantity)
		{
			DataTable expenses = data.Payments.GetExpenseDetails("none");
			// The first row brings quantity units of I1 in. The second row is all null and is not
			// stored, as the single expense row read back for P1 in the getter test shows.
			expenses.Rows.Add(null, id, "I1", quantity, null, 0, null);
			expenses.Rows.Add(null, id, null, null, null, null, null);
			return expenses;
		}

		bool Save(string id, DataTable master, DataTable lines, DataTable expenses, bool isNew, bool isPrepayment = false)
		{
			// The fifth argument is false for a save and true in Delete below. The last argument
			// is the user ID.
			return data.Payments.Update(master, lines, expenses, isNew, false, id, isPrepayment, "U1");
		}

		bool Delete(string id)
		{
			// An empty vendor string lists every payment. The matching row is marked deleted, and
			// Update with the delete flag true then reverses what the payment applied.
			DataTable master = data.Payments.GetByVendorIDForSearch("");
			foreach (DataRow row in master.Select("TransactionID = '" + id + "'"))
				row.Delete();
			return data.Payments.Update(master, data.Payments.GetDetails(id), data.Payments.GetExpenseDetails(id),
				false, true, id, false, "U1");
		}

		[Fact]
		public void PaymentOfTwoInvoicesWithAnExpenseSavedThenDeletedLeavesInvoicesItemsAndStockAsTheyWere()
		{
			string invoices = Invoices(), stock = Stock();
			// 250 covers PI1's full total of 100 and 150 of PI2's 200. The expense line brings 5
			// units of I1 into stock.
			Assert.True(Save("P1", Payment("P1", 250, 0), Lines("P1", "PI1", 1, 100.0, "PI2", 1, 150.0), Expenses("P1", 5), true));

			// Paid and credit notes covering the total give status 2, a part payment 1.
			Assert.Equal("100.0,1,2;150.0,1,1", Invoices());
			// On hand and available go from 10 to 15 and the default batch goes to 15. One cost
			// row and one inventory transaction are added, and AvgCost stays at 4.
			Assert.Equal("15 15 0 4 | 15 | 2 1", Stock());
			// With CostingMethod 0, the 5 units are booked at the item's AvgCost of 4, as type 7,
			// with the payment as reference, in the default batch.
			Assert.Equal("P1 5 4 7 I1 [Default]I1", Row("SELECT ReferenceTransactionID, Qty, Cost, TransactionType, ItemID, BatchNo FROM InventoryTransactions"));
			Assert.Equal("6", Row("SELECT LUC FROM Expenses"));

			Assert.True(Delete("P1"));
			Assert.Equal(invoices, Invoices());
			Assert.Equal(stock, Stock());
			Assert.Empty(data.Payments.GetByVendorID("V1").Rows);
		}

		[Fact]
		public void PaymentGettersFindSavedPaymentsAndUpdateAfterDeleteDoesNothing()
		{
			Save("P1", Payment("P1", 100, 0), Lines("P1", "PI1", 1, 100.0), Expenses("P1", 1), true);
			DataTable other = Payment("P2", 20, 0);
			other.Rows[0]["VendorID"] = "X9";
			other.Rows[0]["PaymentDate"] = new DateTime(2024, 3, 7);
			// Null expenses are accepted. P2 is dated 7 March and belongs to vendor X9.
			Save("P2", other, Lines("P2"), null, true);

			// The time of day is ignored and the end runs to the midnight after toDate.
			DataTable found = data.Payments.GetByDate(new DateTime(2024, 3, 7, 18, 0, 0), new DateTime(2024, 3, 7, 1, 0, 0));
			// Same-day bounds given in reverse time order still return the whole of 7 March.
			Assert.Equal("P2", found.Rows[0]["TransactionID"]);
			Assert.Single(found.Rows);
			found = data.Payments.GetByDate(new DateTime(2024, 3, 5, 18, 0, 0), new DateTime(2024, 3, 7));
			// Results come newest first, so P2 on 7 March comes before P1 on 5 March.
			Assert.Equal("P2 P1", found.Rows[0]["TransactionID"] + " " + found.Rows[1]["TransactionID"]);
			// Part of the vendor ID, "9", is enough to find X9.
			Assert.Equal("P2", data.Payments.GetByVendorID("9").Rows[0]["TransactionID"]);
			found = data.Payments.GetByVendorIDForSearch("");
			Assert.Equal("P1 P2", found.Rows[0]["TransactionID"] + " " + found.Rows[1]["TransactionID"]);
			// The second search row is P2, and its PaymentID finds it again.
			Assert.Equal("P2", data.Payments.GetByPaymentID((int)found.Rows[1]["PaymentID"]).Rows[0]["TransactionID"]);
			Assert.Equal("PI1", data.Payments.GetDetails("P1").Rows[0]["PurchaseInvoiceTransactionID"]);
			Assert.Equal("I1", data.Payments.GetExpenseDetails("P1").Rows[0]["ItemID"]);
			Assert.Single(data.Payments.GetExpenseDetails("P1").Rows);

			// UpdateAfterDelete returns false and removes nothing, so both payments are still
			// listed.
			Assert.False(data.Payments.UpdateAfterDelete(found, data.Payments.GetDetails("P1"), "P1"));
			Assert.Equal(2, data.Payments.GetByVendorIDForSearch("").Rows.Count);
		}

		[Fact]
		public void PaymentEditMovesPaidByTheChangeAndRebooksStock()
		{
			Exec("UPDATE PurchaseInvoices SET CreditNoteAmount = 160 WHERE TransactionID = 'PI2'");
			Save("P1", Payment("P1", 100, 0), Lines("P1", "PI1", 1, 60.0, "PI2", 1, 40.0), Expenses("P1", 5), true);
			// PI1 has 60 of 100, which gives status 1. PI2 has 40 plus credit notes of 160, which
			// reaches its total of 200 and gives status 2.
			Assert.Equal("60.0,1,1;40.0,1,2", Invoices());
			// Items costed by last unit cost are booked at LUC.
			Exec("UPDATE Items SET CostingMethod = 1");
			DataTable master = data.Payments.GetByVendorIDForSearch("");
			DataTable lines = data.Payments.GetDetails("P1");
			DataTable expenses = data.Payments.GetExpenseDetails("P1");
			lines.Rows[0]["RealAmountPaid"] = 100.0;
			lines.Rows[1]["RealAmountPaid"] = 0.0;
			expenses.Rows[0]["Quantity"] = 2;
			// The edit moves 40 more onto PI1, takes PI2's 40 off, and cuts the expense from 5
			// units to 2.
			Assert.True(Save("P1", master, lines, expenses, false));

			// A Paid of 0 keeps status 0 even with credit notes covering the total.
			Assert.Equal("100.0,1,2;0.0,0,0", Invoices());
			// Stock is rebooked, not added to: 10 + 2 gives 12 on hand and in the batch, with
			// still two cost rows and one transaction.
			Assert.Equal("12 12 0 4 | 12 | 2 1", Stock());
			Assert.Equal("2 6", Row("SELECT Qty, Cost FROM InventoryTransactions"));
		}

		[Fact]
		public void PaymentEditRemovingLinesTakesTheirAmountsBackOffInvoiceCreditNoteAndPrepayment()
		{
			Exec("INSERT INTO PurchaseCreditNotes (TransactionID, AmountUsed, IsPaid) VALUES ('CN1', 0, 0)");
			// The prepayment is saved first, with no lines and an empty expense table, so that P1
			// can draw on it.
			Save("PP1", Payment("PP1", 100, 1), Lines("PP1"), data.Payments.GetExpenseDetails("none"), true, true);
			Save("P1", Payment("P1", 60, 0), Lines("P1", "PI1", 1, 60.0, "PI2", 1, 40.0, "CN1", 0, -50.0, "PP1", 2, -40.0), null, true);
			DataTable master = data.Payments.GetByVendorIDForSearch("");
			DataTable lines = data.Payments.GetDetails("P1");
			// Rows 3, 2 and 1 are marked deleted, which leaves only the PI1 line.
			for (int i = 3; i > 0; i--)
				lines.Rows[i].Delete();
			Assert.True(Save("P1", master, lines, null, false));

			// PI1 keeps its 60 and its status 1, while PI2 goes back to nothing paid.
			Assert.Equal("60.0,1,1;0.0,0,0", Invoices());
			Assert.Equal("0 0", Row("SELECT AmountUsed, IsPaid FROM PurchaseCreditNotes"));
			Assert.Equal("0", Row("SELECT PrepaymentUsed FROM Payments WHERE TransactionID = 'PP1'"));
			Assert.Equal("PI1", Row("SELECT group_concat(PurchaseInvoiceTransactionID) FROM PaymentApplyForInvoiceDetails"));
		}

		[Fact]
		public void PaymentDeleteKeepsALayerOfLUCCostedStockTakenOutWithQtyInZero()
		{
			Exec("UPDATE Items SET CostingMethod = 1");
			Save("P1", Payment("P1", 100, 0), Lines("P1", "PI1", 1, 100.0), Expenses("P1", 5), true);
			// Two of the payment's five units are marked as already taken out of its cost layer.
			Exec("UPDATE InventoryCost SET QtyOut = 2 WHERE PaymentTransactionID = 'P1'");
			Assert.True(Delete("P1"));
			// The layer is kept rather than deleted. QtyIn is set to 0, while the 2 taken out are
			// still recorded at cost 6.
			Assert.Equal("0 2 6", Row("SELECT QtyIn, QtyOut, Cost FROM InventoryCost WHERE PaymentTransactionID = 'P1'"));
			// Items return to 10, the count of cost rows stays at 2, and the inventory transaction
			// is gone.
			Assert.Equal("10 10 0 4 | 8 | 2 0", Stock());
		}

		[Fact]
		public void PaymentUsingCreditNoteAndPrepaymentMovesTheirAmountsAndDeleteGivesThemBack()
		{
			Exec("INSERT INTO PurchaseCreditNotes (TransactionID, AmountUsed, IsPaid) VALUES ('CN1', 0, 0)");
			// A prepayment books no stock and saves its expense rows under its own ID without item.
			Assert.True(Save("PP1", Payment("PP1", 100, 1), Lines("PP1"), Expenses("OTHER", 5), true, true));
			// A prepayment leaves the seeded stock snapshot unchanged.
			Assert.Equal("10 10 0 4 | 10 | 1 0", Stock());
			Assert.Equal("PP1 ", Row("SELECT TransactionID, ItemID FROM Expenses"));

			Assert.True(Save("P1", Payment("P1", 60, 0), Lines("P1", "PI2", 1, 150.0, "CN1", 0, -50.0, "PP1", 2, -40.0), null, true));
			// Applying -50 of CN1 sets its AmountUsed to 50 and marks it paid. The -40 of PP1
			// becomes a PrepaymentUsed of 40.
			Assert.Equal("50 1", Row("SELECT AmountUsed, IsPaid FROM PurchaseCreditNotes"));
			Assert.Equal("40", Row("SELECT PrepaymentUsed FROM Payments WHERE TransactionID = 'PP1'"));
			// PI2 gets 150 of its 200, which gives status 1. PI1 is untouched.
			Assert.Equal("0.0,0,0;150.0,1,1", Invoices());

			// Only invoice lines marked paid are taken back off their invoice.
			Exec("UPDATE PaymentApplyForInvoiceDetails SET IsPaid = 0 WHERE PurchaseInvoiceTransactionID = 'PI2'");
			// With PI2's line no longer marked paid, the delete leaves PI2's 150 in place but
			// still returns the credit note and prepayment amounts.
			Assert.True(Delete("P1"));
			Assert.Equal("0 0", Row("SELECT AmountUsed, IsPaid FROM PurchaseCreditNotes"));
			Assert.Equal("0", Row("SELECT PrepaymentUsed FROM Payments WHERE TransactionID = 'PP1'"));
			Assert.Equal("0.0,0,0;150.0,1,1", Invoices());
		}

		[Fact]
		public void PaymentUpdateThatFailsRollsBackPaymentAndStock()
		{
			string stock = Stock();
			DataTable master = Payment("P1", 100, 0);
			DataTable lines = Lines("P1", "PI1", 1, 100.0);
			// A null invoice flag makes the save throw.
			lines.Rows[0]["IsInvoice"] = DBNull.Value;
			Assert.ThrowsAny<Exception>(() => Save("P1", master, lines, Expenses("P1", 5), true));
			Assert.Equal(stock, Stock());
			Assert.Empty(data.Payments.GetByVendorID("V1").Rows);
			Assert.Empty(data.Payments.GetExpenseDetails("P1").Rows);
			// The header row stays Added after the failure, so the same table could be saved
			// again.
			Assert.Equal(DataRowState.Added, master.Rows[0].RowState);
		}
	}
}
