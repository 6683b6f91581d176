/*
 * Reads, searches and saves the PaymentMethods and ShippingMethods tables, and keeps the
 * RegisteredUser table holding a user ID with its key. The New methods return a table with a
 * lookup's columns; callers can add rows to it and pass it to the matching Update method, whose
 * command builder writes the new rows. The static RegisteredUser methods run single statements
 * through QueryHelper, each on a fresh connection.
 */
using System;
using System.Data;
using MelmeBex.DAL.Base.Extra;

namespace MelmeBex.DAL.OleDb.Extra
{
	public class Extra : ExtraBase
	{
		public override DataTable GetAllPaymentMethods ()
		{
			DataTable dataTable = null;
			string commandText = "SELECT * FROM PaymentMethods";
			dataTable = QueryHelper.ExecuteQuery(commandText, "PaymentMethods");
			return dataTable;
		}

		public override DataTable GetPaymentMethodsByName(string nameLike)
		{
			DataTable dataTable= null;
			string commandText = "SELECT * FROM PaymentMethods WHERE " + 
				"PaymentMethodName LIKE @nameLike";
			dataTable = QueryHelper.ExecuteParamQuery(commandText, "PaymentMethods",
				QueryHelper.CreateInputValueParam("@nameLike", "%" + nameLike + "%"));
			return dataTable;
		}

		public override bool UpdatePaymentMethods(DataTable dataTable)
		{		
			return QueryHelper.UpdateTable(dataTable, "PaymentMethods");
		}

		public override DataTable NewPaymentMethod()
		{
			DataTable dataTable = null;
			// Filtering on a fixed literal ID returns the PaymentMethods columns, holding only
			// rows whose ID equals that literal. This gives callers a shaped table to add rows to
			// before calling UpdatePaymentMethods.
			string commandText = "SELECT * FROM PaymentMethods WHERE PaymentMethodID = '#$$@##@#@$#$@$#@$#@$#$'";
			dataTable = QueryHelper.ExecuteQuery(commandText, "PaymentMethods");
			return dataTable;
		}

		public override DataTable GetAllShippingMethods ()
		{
			DataTable dataTable = null;
			string commandText = "SELECT * FROM ShippingMethods";
			dataTable = QueryHelper.ExecuteQuery(commandText, "ShippingMethods");
			return dataTable;
		}

		public override bool UpdateShippingMethods(DataTable dataTable)
		{			
			return QueryHelper.UpdateTable(dataTable, "ShippingMethods");
		}

		public override DataTable NewShippingMethod()
		{
			DataTable dataTable = null;
			string commandText = "SELECT * FROM ShippingMethods WHERE ShippingMethodID = '#$$@##@#@$#$@$#@$#@$#$'";
			dataTable = QueryHelper.ExecuteQuery(commandText, "ShippingMethods");
			return dataTable;
		}

		public override DataTable GetShippingMethodsByName(string nameLike)
		{
			DataTable dataTable = null;
			string commandText = "SELECT * FROM ShippingMethods WHERE " + 
				"ShippingMethodName LIKE @nameLike";
			dataTable = QueryHelper.ExecuteParamQuery(commandText, "ShippingMethods",
				QueryHelper.CreateInputValueParam("@nameLike", "%" + nameLike + "%"));
			return dataTable;
		}

	
		public static DataTable UpdateRegisteredUser(string userid, string enckey)
		{	
			string query = "";
			query = "SELECT COUNT(*) FROM RegisteredUser";
			int i = Convert.ToInt32(QueryHelper.ExecuteScalar(query).ToString());
			// The table is emptied before the insert, so after a successful call it holds just
			// this user and key, which GetEncKey and GetLicenseName then read.
			if(i > 0)
			{
				query = "DELETE FROM RegisteredUser";
				QueryHelper.ExecuteQuery(query, "RegisteredUser");
			}
			query = "INSERT INTO RegisteredUser VALUES (@userid, @enckey)";	
			// The INSERT names no columns, so values go in table column order; a null userid or
			// enckey is stored as an empty string by CreateInputValueParam.
			return QueryHelper.ExecuteParamQuery(query, "RegisteredUser",
				QueryHelper.CreateInputValueParam("@userid", userid),
				QueryHelper.CreateInputValueParam("@enckey", enckey));		
		}
		
		public static string GetEncKey()
		{			
			string query = "SELECT Count(*) FROM RegisteredUser";
			int iExists = Convert.ToInt32(QueryHelper.ExecuteScalar(query).ToString());
			// Counting first avoids calling ToString on a null scalar. With no rows, an empty
			// string is returned; otherwise the first row's EncKey is returned, and a null EncKey
			// also becomes an empty string through DBNull's ToString.
			if(iExists > 0)
			{
				query = string.Format("SELECT EncKey FROM RegisteredUser");
				return QueryHelper.ExecuteScalar(query).ToString();			
			}
			return string.Empty;			
		}

		public static string GetLicenseName()
		{
			string query = "SELECT UserID FROM RegisteredUser";
			return QueryHelper.ExecuteScalar(query).ToString();				
		}

		public static string IsUserRegistered(string userid)
		{
			// Returns the match count as text, such as "0" when the user is absent.
			string query = "SELECT Count(UserID) FROM RegisteredUser WHERE UserID = @userid";
			return QueryHelper.ExecuteParamScalar(query,
				QueryHelper.CreateInputValueParam("@userid", userid)).ToString();
		}
	}
}
