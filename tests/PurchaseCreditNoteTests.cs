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

		// Invoice PI1: line A (batch B1, cost 4.5) and PO-applied line D (batch B2, cost 7.5);
		// items A by average cost, B by LUC, D by LUC (costing method 2).
		const string Seed =
			"INSERT INTO Items VALUES ('A',10,10,0,4,5),('B',10,10,1,4,6),('D',10,10,2,7,8);" +
			"INSERT INTO PurchaseInvoices VALUES ('PI1',100,0,0,0);" +
			"INSERT INTO PurchaseInvoiceDetails (TransactionID,ItemID,Returned) VALUES ('PI1','A',0);" +
			"INSERT INTO ApplyForPurchaseOrderDetails (TransactionID,ItemID,Received,Returned) VALUES ('PI1','D',10,0);" +
			"INSERT INTO Inventory VALUES ('B1',10),('B2',10),('[Default]A',10),('[Default]B',10);" +
			"INSERT INTO InventoryCost (BatchNo,ItemID,QtyIn,QtyOut,Cost,PurchaseInvoiceTransactionID) VALUES " +
			"('B1','A',10,0,4.5,'PI1'),('B2','D',10,0,7.5,'PI1'),('[Default]A','A',10,0,4,NULL),('[Default]B','B',10,0,6,NULL);" +
			"INSERT INTO InventoryTransactions (BatchNo,ReferenceTransactionID,Qty,Cost,TransactionType,ItemID) VALUES " +
			"('B1','PI1',10,4.5,0,'A'),('B2','PI1',10,7.5,0,'D');";

		/// <summary>All rows of the query, columns joined by "|" and rows by ";".</summary>
		string All(string sql)
		{
			return string.Join(";", data.QueryExecutor.Execute(sql).Rows.Cast<DataRow>()
				.Select(r => string.Join("|", r.ItemArray.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)))));
		}

		string Stock()
		{
			return All("SELECT ItemID, QtyOnHand, QtyAvailable FROM Items ORDER BY ItemID") + "/" + All("SELECT * FROM Inventory ORDER BY BatchNo") +
				"/" + All("SELECT * FROM InventoryCost") + "/" + All("SELECT * FROM InventoryTransactions");
		}

		DataTable Master(string transactionID, double total)
		{
			DataTable master = Notes.GetByTransactionID("none");
			master.Rows.Add(null, transactionID, new DateTime(2024, 3, 7, 10, 0, 0), "V1", "PI1", null, null, null, 0, 0, total, 0);
			return master;
		}

		DataTable Table(params string[] columns)
		{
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
			pi.Rows.Add(null, "PCN1", "D", "B2", 1, 1);
			DataTable details = Notes.GetDetails("none");
			details.Rows.Add(null, "PCN1", "A", 2);
			details.Rows.Add(null, "PCN1", "B", 2);
			details.Rows.Add(null, "PCN1", null, 9);
			DataTable apply = Table("TransactionID", "ItemID", "Returned");
			apply.Rows.Add("PI1", "D", 1);
			DataTable direct = Table("TransactionID", "ItemID", "Returned");
			direct.Rows.Add("PI1", "A", 3);
			Assert.True(Notes.Update(master, details, pi, invoice, apply, direct, "PCN1", true, "u1", master.Rows[0]));
			Assert.Equal(2, details.Rows.Count);
		}

		[Fact]
		public void NoteAgainstInvoiceLineSavedThenReversedByUpdateAfterDeleteLeavesStockCostsAndQuantitiesAsTheyWere()
		{
			data.QueryExecutor.Execute(Seed);
			string before = Stock();
			DataTable invoice = Table("TransactionID", "InvoiceStatus", "CreditNoteAmount");
			invoice.Rows.Add("PI1", 1, 50);
			SaveNote(Master("PCN1", 50), invoice);

			// Returned and direct quantities leave QtyOnHand and QtyAvailable.
			Assert.Equal("A|5|5;B|8|8;D|9|9", All("SELECT ItemID, QtyOnHand, QtyAvailable FROM Items ORDER BY ItemID"));
			// Invoice lines leave their batch at the batch cost; direct lines leave "[Default]" batches
			// at AvgCost (method 0, RelatedRecordID 0) or at LUC (methods 1 to 3, no RelatedRecordID).
			Assert.Equal("B1|7;B2|9;[Default]A|8;[Default]B|8", All("SELECT * FROM Inventory ORDER BY BatchNo"));
			Assert.Equal("B1|7|0|4.5||;B2|9|0|7.5||;[Default]A|10|0|4||;[Default]B|10|0|6||;[Default]A|0|2|4|0|PCN1;[Default]B|0|2|6||PCN1",
				All("SELECT BatchNo, QtyIn, QtyOut, Cost, RelatedRecordID, PurchaseCreditNoteTransactionID FROM InventoryCost"));
			Assert.Equal("B1|PCN1|-3|4.5|1|A|1|0|0;B2|PCN1|-1|7.5|1|D|2|0|1;[Default]A|PCN1|-2|4|1|A||1|0;[Default]B|PCN1|-2|6|1|B||1|1",
				All("SELECT BatchNo, ReferenceTransactionID, Qty, Cost, TransactionType, ItemID, RelatedRecordID, TabOrder, RecordOrder FROM InventoryTransactions WHERE TransactionType = 1"));
			// The lines take the items' last unit cost.
			Assert.Equal("A|5;D|8", All("SELECT ItemID, LUC FROM ApplyForPurchaseInvoiceDetails"));
			Assert.Equal("A|5;B|6", All("SELECT ItemID, LUC FROM PurchaseCreditNoteDetails"));
			Assert.Equal("100|0|50|1", All("SELECT Total, Paid, CreditNoteAmount, InvoiceStatus FROM PurchaseInvoices"));
			Assert.Equal("3/1", All("SELECT Returned FROM PurchaseInvoiceDetails") + "/" + All("SELECT Returned FROM ApplyForPurchaseOrderDetails"));

			DataRow masterRow = Notes.GetByTransactionID("PCN1").Rows[0];
			Assert.True(Notes.UpdateAfterDelete(data, masterRow.Table, "PCN1", "PI1", 50, "u1", masterRow));

			Assert.Equal(before, Stock());
			Assert.Equal("100|0|0|0", All("SELECT Total, Paid, CreditNoteAmount, InvoiceStatus FROM PurchaseInvoices"));
			Assert.Equal("0/0", All("SELECT Returned FROM PurchaseInvoiceDetails") + "/" + All("SELECT Returned FROM ApplyForPurchaseOrderDetails"));
			Assert.Empty(Notes.GetByTransactionID("PCN1").Rows);
		}
	}
}
