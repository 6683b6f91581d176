/*
 * Looks up vendors by substring match on ID or name, and saves an edited vendor table through
 * QueryHelper.
 */
using System;
using System.Data;

namespace MelmeBex.DAL.OleDb.Vendors
{
    public class Vendors : MelmeBex.DAL.Base.Vendors.VendorsBase
    {
        public override DataTable GetByID(String idLike)
        {
            // Both lookups search VendorID and VendorName with the same pattern, so GetByID and
            // GetByName return the same rows for the same input.
            string escaped = EscapeLiteral(idLike);
            string sqlSelect =
                "SELECT * FROM Vendors WHERE VendorID LIKE '%" + escaped + "%'" +
                    " OR VendorName LIKE '%" + escaped + "%'";
            return QueryHelper.ExecuteQuery(sqlSelect, "Vendors");
        }

        public override DataTable GetByName(String nameLike)
        {
            string escaped = EscapeLiteral(nameLike);
            string sqlSelect =
                "SELECT * FROM Vendors WHERE VendorID LIKE '%" + escaped + "%'" +
                    " OR VendorName LIKE '%" + escaped + "%'";
            return QueryHelper.ExecuteQuery(sqlSelect, "Vendors");
        }

        public override bool Update(DataTable dataTable)
        {
            return QueryHelper.UpdateTable(dataTable, "Vendors");
        }

        private static string EscapeLiteral(string value)
        {
            // Null becomes an empty string, giving the pattern '%%', which matches every row with
            // a non-null ID or name.
            return (value ?? string.Empty).Replace("'", "''");
        }
    }
}
