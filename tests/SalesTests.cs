/*
 * Tests the sales quote and order layer end to end. The constructor seeds two items, helpers save
 * quotes and orders through the data layer, and each test reads rows and stock counters back. The
 * Item helper returns stock as on hand/available/on sales orders, so a value such as "12/15/8"
 * holds three counters. The quote and order header amounts are fixed at 70 by SaveQuote, and
 * conversion and stock expectations are traced from these seeded numbers.
 */
using System;
using System.Data;
using MelmeBex.DAL.OleDb;
using Xunit;

namespace Tests
{
	public class SalesTests
	{
		/// <summary>
		/// Field initializers run before the constructor, so the seed insert goes through this
		/// instance's DataManager.
		/// </summary>
		readonly DataManager data = Database.Create();

		// Item A has 12 on hand, 20 available and 3 on sales orders, as in the comments' examples.
		public SalesTests()
		{
			// Item B starts at 10/10/0, so any change to it comes only from the test that touches
			// it.
			Sql("INSERT INTO Items (ItemID, QtyOnHand, QtyAvailable, QtyOnSO) VALUES ('A', 12, 20, 3), ('B', 10, 10, 0)");
		}

		/// <summary>
		/// Used for both statements and queries; the result table is ignored for statements.
		/// </summary>
		DataTable Sql(string sql) { return data.QueryExecutor.Execute(sql); }

		/// <summary>
		/// Rows[0] throws on an empty result, so a missing row fails the test instead of reading as
		/// zero.
		/// </summary>
		object Value(string sql) { return Sql(sql).Rows[0][0]; }

		// On hand / available / on sales orders.
		string Item(string itemID)
		{
			// An unknown item makes Rows[0] throw rather than return an empty string.
			DataRow row = Sql("SELECT * FROM Items WHERE ItemID = '" + itemID + "'").Rows[0];
			return row["QtyOnHand"] + "/" + row["QtyAvailable"] + "/" + row["QtyOnSO"];
		}

		// Saves a quote through SalesQuotes.Update with one line per (item, quantity) pair.
		DataTable SaveQuote(string id, string customerID, DateTime date, params object[] lines)
		{
			// Looking up customer "none" gives a table with the right schema and, when no such
			// customer exists, no rows to carry into the save.
			DataTable quotes = data.SalesQuotes.GetByCustomerID("none");
			DataRow quote = quotes.NewRow();
			quote["TransactionID"] = id;
			quote["SaleQuoteDate"] = date;
			quote["CustomerID"] = customerID;
			// Amount is fixed at 70 whatever the lines hold; the conversion tests expect this same
			// 70 on the new order and invoice.
			quote["Amount"] = 70.0;
			// ConvertedID 0 marks an unconverted quote; the conversion tests expect 1 after
			// ConvertToOrder and 2 after ConvertToInvoice.
			quote["ConvertedID"] = 0;
			quotes.Rows.Add(quote);
			DataTable details = data.SalesQuotes.GetDetails("none");
			// Lines come as flat (item, quantity) pairs, so the loop steps by two and an odd count
			// throws. Each row is positional: null for the generated key, the quote ID, item,
			// text, quantity, two fixed prices, then 10 times the quantity, e.g. 50 for a quantity
			// of 5. The (int) cast needs quantities passed as ints.
			for (int i = 0; i < lines.Length; i += 2)
				details.Rows.Add(null, id, lines[i], "Line", lines[i + 1], 10.0, 6.0, 10.0 * (int)lines[i + 1], "");
			// The quotes table is returned so a test can edit or delete rows and save it again.
			Assert.True(data.SalesQuotes.Update(quotes, details));
			return quotes;
		}

		// Saves order O1 of customer C1 with one line per (item, quantity, shipped) triple.
		DataTable SaveOrder(params object[] lines)
		{
			DataTable orders = data.SalesOrders.GetByCustomerID("none");
			DataRow order = orders.NewRow();
			order["TransactionID"] = "O1";
			// The fixed time of 10:00 on May 3 is what the GetByDate test checks against.
			order["SaleOrderDate"] = new DateTime(2024, 5, 3, 10, 0, 0);
			order["CustomerID"] = "C1";
			order["CloseSO"] = 0;
			order["HasInvoices"] = 0;
			orders.Rows.Add(order);
			DataTable details = data.SalesOrders.GetDetails("none");
			// Lines come as (item, quantity, shipped) triples, so the loop steps by three.
			for (int i = 0; i < lines.Length; i += 3)
				details.Rows.Add(null, "O1", lines[i], "Line", lines[i + 1], lines[i + 2], 10.0, 6.0, 10.0, "");
			// This overload takes the header row apart from its table plus a user ID; later tests
			// use the three-argument form.
			Assert.True(data.SalesOrders.Update(order, orders, details, "U1"));
			return orders;
		}

		[Fact]
		public void QuotesGetByDateTakesWholeDaysNewestFirst()
		{
			SaveQuote("Q1", "C1", new DateTime(2024, 5, 3, 8, 0, 0));
			SaveQuote("Q2", "C1", new DateTime(2024, 5, 5, 23, 30, 0));
			SaveQuote("Q3", "C1", new DateTime(2024, 5, 6, 8, 0, 0));
			SaveQuote("Q4", "C1", new DateTime(2024, 5, 2, 23, 0, 0));

			// The bounds are at 14:30 and 09:00, yet Q1 at 08:00 and Q2 at 23:30 are found and Q4
			// and Q3 are not, so only the dates of the bounds count.
			DataTable found = data.SalesQuotes.GetByDate(new DateTime(2024, 5, 3, 14, 30, 0), new DateTime(2024, 5, 5, 9, 0, 0));
			Assert.Equal(2, found.Rows.Count);
			// Newest first: Q2 on May 5 comes before Q1 on May 3.
			Assert.Equal("Q2", found.Rows[0]["TransactionID"]);
			Assert.Equal("Q1", found.Rows[1]["TransactionID"]);
		}

		[Fact]
		public void QuotesUpdateSavesChangesAndDeletesHeaderAndLinesFoundByCustomerIdAndDetails()
		{
			// The apostrophe in the customer ID checks that lookups and saves quote the value.
			DataTable quotes = SaveQuote("Q1", "O'Hara", new DateTime(2024, 5, 3), "A", 5, "B", 2);
			DataTable found = data.SalesQuotes.GetByCustomerID("O'Hara");
			Assert.Equal("Q1", found.Rows[0]["TransactionID"]);
			// SaleQuoteID is generated on save and read back here.
			int quoteID = (int)found.Rows[0]["SaleQuoteID"];
			Assert.Equal("O'Hara", data.SalesQuotes.GetByQuoteID(quoteID).Rows[0]["CustomerID"]);
			DataTable details = data.SalesQuotes.GetDetails("Q1");
			Assert.Equal(2, details.Rows.Count);

			// A header edit and a line delete go through a single Update call.
			quotes.Rows[0]["Amount"] = 50.0;
			details.Rows[1].Delete();
			Assert.True(data.SalesQuotes.Update(quotes, details));
			Assert.Equal(50.0, data.SalesQuotes.GetByQuoteID(quoteID).Rows[0]["Amount"]);
			Assert.Equal("A", data.SalesQuotes.GetDetails("Q1").Rows[0]["ItemID"]);
			Assert.Single(data.SalesQuotes.GetDetails("Q1").Rows);

			// Deleting the header and its last line together removes both.
			quotes.Rows[0].Delete();
			details.Rows[0].Delete();
			Assert.True(data.SalesQuotes.Update(quotes, details));
			Assert.Empty(data.SalesQuotes.GetByCustomerID("O'Hara").Rows);
			Assert.Empty(data.SalesQuotes.GetDetails("Q1").Rows);
		}

		[Fact]
		public void QuotesUpdateThatFailsOnTheLinesKeepsNoHeaderAndLeavesTheChangesPending()
		{
			DataTable quotes = data.SalesQuotes.GetByCustomerID("none");
			// Only the leading columns are set by position; the rest stay null.
			quotes.Rows.Add(null, "Q1", DateTime.Today);
			DataTable details = data.SalesQuotes.GetDetails("none");
			details.Rows.Add(null, "Q1", "A", "Line", 5);
			// Dropping the line table makes the save fail after the header insert.
			Sql("DROP TABLE SaleQuoteDetails");
			// The failure surfaces as an exception, not as a false result.
			Assert.ThrowsAny<Exception>(() => data.SalesQuotes.Update(quotes, details));
			// No header row remains, so the header insert was undone with the failed lines.
			Assert.Empty(Sql("SELECT * FROM SaleQuotes").Rows);
			// The row is still Added, so the same table can be saved again.
			Assert.Equal(DataRowState.Added, quotes.Rows[0].RowState);
		}

		[Fact]
		public void ConvertToOrderCopiesQuoteAndLinesUnderNewNumberAndReservesStock()
		{
			SaveQuote("Q1", "C1", new DateTime(2024, 5, 3), "A", 5, "B", 2);

			// The new order number SO000001 is taken from TransactNumbers.
			Assert.True(data.SalesQuotes.ConvertToOrder("Q1"));

			DataTable orders = data.SalesOrders.GetByCustomerID("C1");
			Assert.Equal("SO000001", orders.Rows[0]["TransactionID"]);
			Assert.Equal(70.0, orders.Rows[0]["Amount"]);
			DataTable lines = data.SalesOrders.GetDetails("SO000001");
			Assert.Equal(2, lines.Rows.Count);
			Assert.Equal("A", lines.Rows[0]["ItemID"]);
			Assert.Equal(5, lines.Rows[0]["Quantity"]);
			Assert.Equal("B", lines.Rows[1]["ItemID"]);
			Assert.Equal(2, lines.Rows[1]["Quantity"]);
			Assert.Equal(1, data.SalesQuotes.GetByCustomerID("C1").Rows[0]["ConvertedID"]);
			// Reserving 5 of A moves it from 12/20/3 to 12/15/8: available falls by 5, on sales
			// orders rises by 5, and on hand is unchanged.
			Assert.Equal("12/15/8", Item("A"));
			Assert.Equal("10/8/2", Item("B"));
			// The number used by a successful conversion has status 2; a failed one leaves it at
			// 0.
			Assert.Equal(2, Value("SELECT Status FROM TransactNumbers WHERE TransactNo = 'SO000001'"));
		}

		[Fact]
		public void OrderMadeFromAQuoteStaysOpenWhenOnlyOneLineIsShipped()
		{
			// Item A appears on two lines, 5 and 1, with B in between.
			SaveQuote("Q1", "C1", new DateTime(2024, 5, 3), "A", 5, "B", 2, "A", 1);
			Assert.True(data.SalesQuotes.ConvertToOrder("Q1"));

			DataTable orders = data.SalesOrders.GetByCustomerID("C1");
			DataTable details = data.SalesOrders.GetDetails("SO000001");
			// Only the first line is shipped, so two lines stay open.
			details.Rows[0]["ShippedQty"] = 5;
			Assert.True(data.SalesOrders.Update(orders.Rows[0], orders, details));
			// CloseSO stays 0 while any line is not fully shipped.
			Assert.Equal(0, data.SalesOrders.GetByCustomerID("C1").Rows[0]["CloseSO"]);
		}

		[Fact]
		public void ConvertToInvoiceCopiesQuoteAndLinesUnderNewNumberAndTakesStockOff()
		{
			SaveQuote("Q1", "C1", new DateTime(2024, 5, 3), "A", 5, "B", 2);

			// The invoice takes number SI000001.
			Assert.True(data.SalesQuotes.ConvertToInvoice("Q1"));

			DataRow invoice = Sql("SELECT * FROM SaleInvoices").Rows[0];
			Assert.Equal("SI000001", invoice["TransactionID"]);
			Assert.Equal("C1", invoice["CustomerID"]);
			// GrandTotal and NetDueAmount both copy the quote's 70, with nothing applied from
			// credit.
			Assert.Equal(70.0, invoice["GrandTotal"]);
			Assert.Equal(70.0, invoice["NetDueAmount"]);
			Assert.Equal(0.0, invoice["AppliedCreditAmount"]);
			Assert.Equal(0, Convert.ToInt32(Value("SELECT SUM(Returned) FROM SaleInvoiceDetails")));
			Assert.Equal(2L, Convert.ToInt64(Value("SELECT COUNT(*) FROM SaleInvoiceDetails WHERE TransactionID = 'SI000001'")));
			Assert.Equal(2, data.SalesQuotes.GetByCustomerID("C1").Rows[0]["ConvertedID"]);
			// Invoicing takes stock off: A goes from 12/20/3 to 7/15/3, cutting on hand and
			// available by 5 and leaving on sales orders alone.
			Assert.Equal("7/15/3", Item("A"));
			Assert.Equal("8/8/0", Item("B"));
		}

		[Fact]
		public void ConversionThatFailsGivesItsNumberBackAndKeepsNothingAndAMissingQuoteGivesFalse()
		{
			SaveQuote("Q1", "C1", new DateTime(2024, 5, 3), "A", 5);
			// A quote that does not exist gives false and creates no order.
			Assert.False(data.SalesQuotes.ConvertToOrder("none"));
			Assert.Empty(data.SalesOrders.GetByCustomerID("C1").Rows);

			// With Items gone, both conversions fail when they update stock.
			Sql("DROP TABLE Items");
			Assert.ThrowsAny<Exception>(() => data.SalesQuotes.ConvertToOrder("Q1"));
			Assert.ThrowsAny<Exception>(() => data.SalesQuotes.ConvertToInvoice("Q1"));

			// The numbers stay in TransactNumbers with status 0, ready to be used again.
			Assert.Equal(0, Value("SELECT Status FROM TransactNumbers WHERE TransactNo = 'SO000001'"));
			Assert.Equal(0, Value("SELECT Status FROM TransactNumbers WHERE TransactNo = 'SI000001'"));
			Assert.Empty(data.SalesOrders.GetByCustomerID("C1").Rows);
			Assert.Empty(data.SalesOrders.GetDetails("SO000001").Rows);
			Assert.Empty(Sql("SELECT * FROM SaleInvoices").Rows);
			// ConvertedID stays 0 because the quote update is undone as well.
			Assert.Equal(0, data.SalesQuotes.GetByCustomerID("C1").Rows[0]["ConvertedID"]);
		}

		[Fact]
		public void OrdersGetByDateCustomerOrderIdAndDetails()
		{
			DataTable orders = SaveOrder("A", 5, 0);
			// O2 is added with only its ID and date, and saved with null details.
			orders.Rows.Add(null, "O2", new DateTime(2024, 5, 4));
			Assert.True(data.SalesOrders.Update(orders.Rows[1], orders, null));

			// The bounds run backward within May 3 and still find O1 at 10:00, since only the date
			// counts.
			DataTable found = data.SalesOrders.GetByDate(new DateTime(2024, 5, 3, 14, 0, 0), new DateTime(2024, 5, 3, 9, 0, 0));
			Assert.Equal("O1", ((DataRow)Assert.Single(found.Rows))["TransactionID"]);
			found = data.SalesOrders.GetByDate(new DateTime(2024, 5, 4), new DateTime(2024, 5, 9));
			Assert.Equal("O2", ((DataRow)Assert.Single(found.Rows))["TransactionID"]);
			int orderID = (int)data.SalesOrders.GetByCustomerID("C1").Rows[0]["SaleOrderID"];
			Assert.Equal("O1", data.SalesOrders.GetByOrderID(orderID).Rows[0]["TransactionID"]);
			Assert.Equal("A", data.SalesOrders.GetDetails("O1").Rows[0]["ItemID"]);
		}

		[Fact]
		public void OrdersUpdateMovesStockByChangedLinesAndSetsCloseSO()
		{
			DataTable orders = SaveOrder("A", 5, 0, "B", 2, 0);
			Assert.Equal("12/15/8", Item("A"));
			Assert.Equal("10/8/2", Item("B"));
			Assert.Equal(0, data.SalesOrders.GetByCustomerID("C1").Rows[0]["CloseSO"]);

			// Quantity 5 to 8 on A, line B moved to item A with quantity 1, then shipped in full.
			DataTable details = data.SalesOrders.GetDetails("O1");
			details.Rows[0]["Quantity"] = 8;
			details.Rows[0]["ShippedQty"] = 8;
			details.Rows[1]["ItemID"] = "A";
			details.Rows[1]["Quantity"] = 1;
			details.Rows[1]["ShippedQty"] = 1;
			Assert.True(data.SalesOrders.Update(orders.Rows[0], orders, details));
			// For A, available is 20 − 8 − 1 = 11 and on sales orders is 3 + 8 + 1 = 12; on hand
			// stays 12, so shipping here changes no stock. Moving B's line to A gives B back its
			// 2.
			Assert.Equal("12/11/12", Item("A"));
			Assert.Equal("10/10/0", Item("B"));
			// Every line shipped in full sets CloseSO to 1.
			Assert.Equal(1, data.SalesOrders.GetByCustomerID("C1").Rows[0]["CloseSO"]);

			// Deleting every line gives the stock back and opens the order again.
			details.Rows[0].Delete();
			details.Rows[1].Delete();
			Assert.True(data.SalesOrders.Update(orders.Rows[0], orders, details));
			// With no lines, A returns to its seeded 12/20/3.
			Assert.Equal("12/20/3", Item("A"));
			Assert.Equal(0, data.SalesOrders.GetByCustomerID("C1").Rows[0]["CloseSO"]);
		}

		[Fact]
		public void OrdersUpdateThatFailsKeepsNothingAndLeavesTheChangesPending()
		{
			// Without Items the stock update fails after the header and lines are written.
			Sql("DROP TABLE Items");
			DataTable orders = data.SalesOrders.GetByCustomerID("none");
			orders.Rows.Add(null, "O1", DateTime.Today);
			DataTable details = data.SalesOrders.GetDetails("none");
			details.Rows.Add(null, "O1", "A", "Line", 5, 0);
			Assert.ThrowsAny<Exception>(() => data.SalesOrders.Update(orders.Rows[0], orders, details));
			Assert.Empty(Sql("SELECT * FROM SaleOrders").Rows);
			Assert.Empty(data.SalesOrders.GetDetails("O1").Rows);
			// Both tables keep their rows as Added, so nothing was accepted.
			Assert.Equal(DataRowState.Added, details.Rows[0].RowState);
			Assert.Equal(DataRowState.Added, orders.Rows[0].RowState);
		}

		[Fact]
		public void DeleteOrderRemovesTheOrderAndGivesItsStockBack()
		{
			DataTable orders = SaveOrder("A", 5, 0, "B", 2, 0);

			Assert.True(data.SalesOrders.DeleteOrder("O1", orders));

			Assert.Empty(data.SalesOrders.GetByCustomerID("C1").Rows);
			// Both reservations are released, back to the seeded counts.
			Assert.Equal("12/20/3", Item("A"));
			Assert.Equal("10/10/0", Item("B"));
		}
	}
}
