/*
 * Declares the data-access surface for purchase payments: queries returning a DataTable by date
 * range, transaction ID, payment ID or vendor ID, plus update, delete and stock-in operations that
 * report success as a bool. Every member is virtual and here returns only null or false, so a
 * caller gets real data or a true result only from a subclass that overrides that member.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace MelmeBex.DAL.Base.Purchases
{

    #region PaymentsBase

    public class PaymentsBase
    {

        public virtual DataTable GetByDate(DateTime fromDate, DateTime toDate)
        {
            return null;
        }

        /// <summary>
        /// The IsNew, IsDelete and IsPrepayment flags arrive alongside the master, detail and
        /// expense-detail tables, but this version ignores all of its arguments and returns false.
        /// </summary>
        public virtual bool Update(System.Data.DataTable masterDataTable, System.Data.DataTable detailsDataTable, System.Data.DataTable expenseDetailsDataTable, 
            bool IsNew, bool IsDelete, string transactionID, bool IsPrepayment, string userID)
        {
            return false;
        }

        public virtual bool Update(DataTable masterDataTable, DataTable detailsDataTable)
        {
            return false;
        }

        public virtual DataTable GetByTransactionID(string transactionID)
        {
            return null;
        }

        public virtual DataTable GetByPaymentID(int paymentID)
        {
            return null;
        }

        public virtual DataTable GetByVendorID(string vendorID)
        {
            return null;
        }

        public virtual DataTable GetByVendorIDForSearch(string vendorID)
        {
            return null;
        }

        public virtual bool DeleteOrder(string transactionID)
        {
            return false;
        }

        public virtual DataTable GetDetails(string transactionID)
        {
            return null;
        }

        public virtual DataTable GetExpenseDetails(string transactionID)
        {
            return null;
        }
        
        public virtual bool UpdateAfterDelete(DataTable masterDataTable, DataTable detailsDataTable, string transactionID)
        {
            return false;
        }

        /// <summary>
        /// Takes a connection and transaction supplied by the caller; this version returns false
        /// without using either.
        /// </summary>
        public virtual bool DoStockIn(DbConnection conn, DbTransaction tx, DataTable dataTable, string userID, bool IsNewRecord, bool IsDeleted)
        {
            return false;
        }    
        
    }

    #endregion

}
