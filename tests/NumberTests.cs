/*
 * Tests the transaction number generator and its settings, each test on a database made anew by
 * Database.Create. Numbers live in TransactNumbers with a Status that these tests show as 0 free,
 * 1 reserved and 2 committed. Each type's row in TransactSettings supplies the prefix, starting
 * number, visibility and LastSavedCounter. GetNextNo refills a pool of 50 when no free number
 * remains. Value and Status read single cells, and Row with SetSettings edit a type's settings
 * through the settings class's own Update.
 */
using System;
using System.Data;
using System.Linq;
using MelmeBex.DAL.Base;
using MelmeBex.DAL.OleDb;
using MelmeBex.DAL.OleDb.Generator;
using Xunit;

namespace Tests
{
	public class NumberTests
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so this initializer recreates the database
		/// before every test.
		/// </summary>
		readonly DataManager data = Database.Create();
		readonly TransactionNumberGeneratorSettings settings = new TransactionNumberGeneratorSettings();

		TransactionNumberGeneratorBase Gen { get { return data.IDGenerator; } }

		object Value(string sql)
		{
			// Returns the first column of the first row and throws if the query returns no rows.
			return data.QueryExecutor.Execute(sql).Rows[0][0];
		}

		int Status(string no)
		{
			// The number is pasted into the SQL, so callers pass only numbers without quotes.
			return (int)Value("SELECT Status FROM TransactNumbers WHERE TransactNo = '" + no + "'");
		}

		static DataRow Row(DataTable table, string type)
		{
			// Finds the type's settings row or appends a new one with the type in its first
			// column. Rows.Add returns the row it added.
			return table.Rows.Cast<DataRow>().FirstOrDefault(r => (string)r["TransactType"] == type) ?? table.Rows.Add(type);
		}

		void SetSettings(string type, string prefix, int start, bool visible)
		{
			DataTable table = settings.GetAll();
			// Writes columns by position: type, prefix, starting number, 0, and the visible flag.
			Row(table, type).ItemArray = new object[] { type, prefix, start, 0, visible };
			settings.Update(table);
		}

		[Fact]
		public void EveryTypeNumbersFromItsCodeOnANewDatabaseAndSalesOrdersTakeTwoDistinctNumbers()
		{
			// Each public field of TransactionType holds a type code. On a new database every code
			// starts at its code followed by 000001.
			foreach (var field in typeof(TransactionType).GetFields())
			{
				string code = (string)field.GetValue(null);
				Assert.Equal(code + "000001", Gen.GetNextNo(code));
			}
			// SALE_ORDER already took SO000001 in the loop, so the next two calls give 000002 and
			// 000003.
			Assert.Equal("SO000002", Gen.GetNextNo(TransactionType.SALE_ORDER));
			Assert.Equal("SO000003", Gen.GetNextNo(TransactionType.SALE_ORDER));
		}

		[Fact]
		public void GetNextNoRefillsFiftyReservesAndHandsOutOldestFreeFirst()
		{
			Assert.Equal(50, Gen.GetPoolSize());
			string no = Gen.GetNextNo("SO");
			// Taking one number writes the whole pool of 50 rows and sets LastSavedCounter to 50.
			// The taken number is marked 1 and stamped with LastUpdated.
			Assert.Equal(50, (int)Value("SELECT COUNT(*) FROM TransactNumbers WHERE TransactType = 'SO'"));
			Assert.Equal(50, (int)Value("SELECT LastSavedCounter FROM TransactSettings WHERE TransactType = 'SO'"));
			Assert.Equal(1, Status(no));
			Assert.IsType<DateTime>(Value("SELECT LastUpdated FROM TransactNumbers WHERE TransactNo = 'SO000001'"));

			// Giving SO000002 a TransactID of 99 moves it behind the rest, so SO000003 comes out
			// next. This shows the order follows TransactID.
			data.QueryExecutor.Execute("UPDATE TransactNumbers SET TransactID = 99 WHERE TransactNo = 'SO000002'");
			Assert.Equal("SO000003", Gen.GetNextNo("SO"));

			// With every number reserved, the next call adds 50 more starting at 51, giving 100
			// rows in all.
			data.QueryExecutor.Execute("UPDATE TransactNumbers SET Status = 1");
			Assert.Equal("SO000051", Gen.GetNextNo("SO"));
			Assert.Equal(100, (int)Value("SELECT COUNT(*) FROM TransactNumbers"));
		}

		[Fact]
		public void NumbersTakeHashWithoutSettingsRowAndOffsetByStartingNumber()
		{
			// A type with no settings row gets the prefix "#".
			Assert.Equal("#000001", Gen.GetNextNo("XX"));
			SetSettings("SI", "INV", 1000, true);
			// A starting number of 1000 offsets the counter, and the number is padded to six
			// digits after the prefix "INV".
			Assert.Equal("INV001000", Gen.GetNextNo("SI"));
			Assert.Equal("INV001001", Gen.GetNextNo("SI"));
		}

		[Fact]
		public void CommitedNoMarksCommittedAndTellsWhetherARowChanged()
		{
			string no = Gen.GetNextNo("SO");
			Assert.True(Gen.CommitedNo("SO", no));
			Assert.Equal(2, Status(no));
			// CommitedNo returns false when no row matches both type and number, whether the type
			// or the number is wrong.
			Assert.False(Gen.CommitedNo("SI", no));
			Assert.False(Gen.CommitedNo("SO", "nothing"));
		}

		[Fact]
		public void CancelNoFreesAReservedNumberOfThatTypeOnly()
		{
			string no = Gen.GetNextNo("SO");
			// Cancelling under another type leaves the reservation at 1. The right type returns it
			// to 0 and clears LastUpdated.
			Gen.CancelNo("SI", no);
			Assert.Equal(1, Status(no));
			Gen.CancelNo("SO", no);
			Assert.Equal(0, Status(no));
			Assert.Equal(DBNull.Value, Value("SELECT LastUpdated FROM TransactNumbers WHERE TransactNo = '" + no + "'"));

			no = Gen.GetNextNo("SO");
			Gen.CommitedNo("SO", no);
			// A committed number stays at 2 when cancelled.
			Gen.CancelNo("SO", no);
			Assert.Equal(2, Status(no));
		}

		[Fact]
		public void CommitReturnsReservationsHeldTwoHoursOrMoreToThePool()
		{
			string old = Gen.GetNextNo("SO"), recent = Gen.GetNextNo("SO"), kept = Gen.GetNextNo("SO");
			string format = "yyyy-MM-dd HH:mm:ss";
			// LastUpdated is backdated as text: three hours for old and one hour for recent.
			data.QueryExecutor.Execute("UPDATE TransactNumbers SET LastUpdated = '" + DateTime.Now.AddHours(-3).ToString(format) + "' WHERE TransactNo = '" + old + "'");
			data.QueryExecutor.Execute("UPDATE TransactNumbers SET LastUpdated = '" + DateTime.Now.AddHours(-1).ToString(format) + "' WHERE TransactNo = '" + recent + "'");
			// Committing any number also releases older reservations. The three-hour-old one
			// returns to 0 and the one-hour-old one stays at 1.
			Gen.CommitedNo("SO", kept);
			Assert.Equal(0, Status(old));
			Assert.Equal(1, Status(recent));
			// The released number is handed out again ahead of later free numbers.
			Assert.Equal(old, Gen.GetNextNo("SO"));
		}

		[Fact]
		public void ReinitializeIDPoolAddsTheCountInOneTransaction()
		{
			Gen.ReinitializeIDPool("PO", 3);
			Assert.Equal("PO000003", Value("SELECT MAX(TransactNo) FROM TransactNumbers WHERE TransactType = 'PO'"));
			Assert.Equal(3, (int)Value("SELECT COUNT(*) FROM TransactNumbers"));

			// The trigger aborts the insert of TransactID 6, the third of the five new rows. The
			// whole call must then leave both the rows and LastSavedCounter at 3.
			data.QueryExecutor.Execute("CREATE TRIGGER Fail BEFORE INSERT ON TransactNumbers WHEN NEW.TransactID = 6 BEGIN SELECT RAISE(ABORT, 'full'); END");
			Assert.ThrowsAny<Exception>(() => Gen.ReinitializeIDPool("PO", 5));
			Assert.Equal(3, (int)Value("SELECT COUNT(*) FROM TransactNumbers"));
			Assert.Equal(3, (int)Value("SELECT LastSavedCounter FROM TransactSettings WHERE TransactType = 'PO'"));
		}

		[Fact]
		public void DeleteTransactionNumberByTransactionIDRemovesTheNumber()
		{
			Gen.ReinitializeIDPool("SO", 2);
			// The argument given is a TransactNo; it removes that one row and leaves the other.
			Assert.True(Gen.DeleteTransactionNumberByTransactionID("SO000001"));
			Assert.Equal("SO000002", Value("SELECT TransactNo FROM TransactNumbers"));
			Assert.Equal(1, data.QueryExecutor.Execute("SELECT * FROM TransactNumbers").Rows.Count);
		}

		[Fact]
		public void GetAllAndGetAllVisibleReadTheSettings()
		{
			SetSettings("BC", "BX", 0, false);
			// With BC added and hidden, GetAll returns 13 rows and GetAllVisible returns the other
			// 12.
			Assert.Equal(13, settings.GetAll().Rows.Count);
			var visible = settings.GetAllVisible().Rows.Cast<DataRow>().Select(r => r["TransactType"]).ToList();
			Assert.Equal(12, visible.Count);
			Assert.DoesNotContain("BC", visible);
		}

		[Fact]
		public void GetTransactionNumberPrefixReadsThePrefixAndThrowsWithoutRow()
		{
			// A type containing a quote checks that the lookup handles quotes.
			SetSettings("O'K", "OK", 0, true);
			Assert.Equal("OK", settings.GetTransactionNumberPrefix("O'K"));
			// A type with no row ends in a NullReferenceException rather than an empty prefix.
			Assert.Throws<NullReferenceException>(() => settings.GetTransactionNumberPrefix("XX"));
		}

		[Fact]
		public void TransactionNumberPrefixCheckFindsPrefixFollowedBySixCharacters()
		{
			data.QueryExecutor.Execute("INSERT INTO SaleOrders (TransactionID) VALUES ('SO000123')");
			data.QueryExecutor.Execute("INSERT INTO SaleOrders (TransactionID) VALUES ('AB12345')");
			// SO000123 is "SO" followed by six characters. AB12345 has only five after "AB", and
			// "S" would need a seven-character value, so both checks fail.
			Assert.True(settings.TransactionNumberPrefixCheck("SO", "SaleOrders"));
			Assert.False(settings.TransactionNumberPrefixCheck("AB", "SaleOrders"));
			Assert.False(settings.TransactionNumberPrefixCheck("S", "SaleOrders"));
		}

		[Fact]
		public void BoxBarcodePrefixCheckFindsBoxIDsWithThePrefix()
		{
			data.QueryExecutor.Execute("INSERT INTO StockInBarcodes (BarcodeID, BoxID) VALUES ('B1', 'BX000001')");
			// The check matches BoxIDs that start with the prefix, so BX finds BX000001 and BC
			// finds nothing.
			Assert.True(settings.BoxBarcodePrefixCheck("BX"));
			Assert.False(settings.BoxBarcodePrefixCheck("BC"));
		}

		[Fact]
		public void UpdateResetsCounterAndDeletesUnusedNumbersOfChangedTypesOnly()
		{
			// SO ends up with one reserved and one committed number, and SI with one reserved
			// number, before the settings change.
			string reserved = Gen.GetNextNo("SO");
			Gen.CommitedNo("SO", Gen.GetNextNo("SO"));
			Gen.GetNextNo("SI");

			DataTable table = settings.GetAll();
			// Only SO's starting number and SI's visibility change.
			Row(table, "SO")["StartingNumber"] = 500;
			Row(table, "SI")["Visible"] = false;
			settings.Update(table);

			// SO is left with a single row, the reserved number still at 1. SI's 50 rows and its
			// counter stay as they were.
			Assert.Equal(1, (int)Value("SELECT COUNT(*) FROM TransactNumbers WHERE TransactType = 'SO'"));
			Assert.Equal(1, Status(reserved));
			Assert.Equal(50, (int)Value("SELECT COUNT(*) FROM TransactNumbers WHERE TransactType = 'SI'"));
			Assert.Equal(50, (int)Value("SELECT LastSavedCounter FROM TransactSettings WHERE TransactType = 'SI'"));
			// SO's counter restarts from 500, while SI keeps counting from 2.
			Assert.Equal("SO000500", Gen.GetNextNo("SO"));
			Assert.Equal("SI000002", Gen.GetNextNo("SI"));
		}
	}
}
