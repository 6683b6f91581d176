/*
 * Hands out document numbers per transaction type from a pool of pre-generated rows in the
 * TransactNumbers table, where Status 0 means available, 1 means handed out and 2 means committed.
 * GetNextNo refills an empty pool through ReinitializeIDPool, which calls InsertNo once per slot
 * inside one transaction, and then reserves the available number with the lowest TransactID.
 * Callers then confirm the number with CommitedNo or return it with CancelNo, and CommitedNo also
 * releases reservations older than two hours. InsertNo builds each number from the prefix,
 * starting number and LastSavedCounter kept in TransactSettings, and purges committed rows before
 * adding new ones.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.Common;
using MelmeBex.DAL.Base;

namespace MelmeBex.DAL.OleDb
{
    public class TransactionNumberGenerator : TransactionNumberGeneratorBase
    {
        /// <summary>
        /// Number of rows ReinitializeIDPool is asked to create when GetNextNo finds no available
        /// number for a type; GetPoolSize returns the same value.
        /// </summary>
        const int POOL_SIZE = 50;

        /// <summary>
        /// return the POOL_SIZE variable
        /// </summary>
        public override int GetPoolSize()
        {
            return POOL_SIZE;
        }
        /// <summary>
        /// retrieve the next document no. 
        /// </summary>
        public override string GetNextNo(string transactType)
        {
            // Works in two passes on separate connections. The first counts available rows for the
            // type and refills the pool if there are none. The second reads the first available
            // number and marks it reserved. The result is null if no available row was found.
            string nextNumber = string.Empty;
           
            DbConnection conn = ConnectionHelper.CreateConnection();

            DbCommand cmdCheckPool = conn.CreateCommand();
            using (cmdCheckPool)
            {
                // test pool
                cmdCheckPool.CommandText =
                    "SELECT COUNT(TransactNo) FROM TransactNumbers " +
                    "WHERE TransactType = @txtype " +
                    "AND (Status = 0)";
                cmdCheckPool.Parameters.Add(
                    QueryHelper.CreateInputStringParam("@txtype", "TransactType", 10, DataRowVersion.Current));
                // A null type is stored as an empty string, so null and "" share one pool. OleDb
                // binds parameters by position rather than by name, so the order of Parameters.Add
                // calls must match the order of placeholders in the SQL.
                cmdCheckPool.Parameters[0].Value = transactType ?? string.Empty;

                object result = cmdCheckPool.ExecuteScalar();
                // COUNT yields a number even when no rows match, so the refill runs when the
                // result is 0. The DBNull check only skips the conversion if the provider returns
                // a null.
                if (result != DBNull.Value)
                {
                    int count = Convert.ToInt32(result);
                    if (count == 0)
                    {
                        // Reinitialize pool
                        ReinitializeIDPool(transactType, POOL_SIZE);
                    }
                }

            }


            // get the transaction no from the pool
            conn = ConnectionHelper.CreateConnection();
            DbCommand cmd = conn.CreateCommand();
            using (cmd)
            {
                // ExecuteScalar returns only the first column of the first row, so the ORDER BY
                // decides which number is handed out. Example: among available TransactIDs 7, 3
                // and 12, the number in row 3 is chosen.
                cmd.CommandText =
                    "SELECT TransactNo " +
                    "FROM TransactNumbers " +
                    "WHERE TransactType = @txtype " +
                    "AND (Status = 0) " +
                    "ORDER BY TransactID";
                cmd.Parameters.Add(
                    QueryHelper.CreateInputStringParam("@txtype", "TransactType", 10, DataRowVersion.Current));
                cmd.Parameters[0].Value = transactType ?? string.Empty;
                // most of the time it will return a non null result
                nextNumber = cmd.ExecuteScalar() as string;
                // mark the ID as used
                if (nextNumber != null)
                {
                    // Parameters are cleared because the UPDATE uses different placeholders.
                    // @lastupdated is added before @no to match their order in the SQL, which is
                    // why index 0 gets the time and index 1 the number.
                    cmd.Parameters.Clear();
                    cmd.CommandText =
                        "UPDATE TransactNumbers " +
                        "SET Status = 1  , LastUpdated = @lastupdated " +
                          "WHERE TransactNo = @no";
                    OleDbParameter lastUpdatedParam =
                        new OleDbParameter("@lastupdated", OleDbType.Date, 8, "LastUpdated");
                    cmd.Parameters.Add(lastUpdatedParam);
                    cmd.Parameters.Add(
                        QueryHelper.CreateInputStringParam("@no", "TransactNo", 30, DataRowVersion.Current));
                    // CleanupOldUnCommmitedNumbers compares against this timestamp to decide
                    // whether a reservation has gone stale.
                    cmd.Parameters[0].Value = DateTime.Now;
                    cmd.Parameters[1].Value = nextNumber;
                    cmd.ExecuteNonQuery();
                }
            }

            return nextNumber;
        }

        /// <summary>
        /// Puts reserved rows (Status 1) whose LastUpdated is two hours or more in the past back to
        /// Status 0, issuing one UPDATE per row while the reader is still open. Rows with a null
        /// LastUpdated are left as they are. Example: a row reserved at 09:00 and checked at 11:30
        /// is 2.5 hours old, so it becomes available again; checked at 10:30 it stays reserved.
        /// </summary>
        void CleanupOldUnCommmitedNumbers(DbConnection conn, DbTransaction tx)
        {
            DbCommand cmd = conn.CreateCommand();
            DbCommand cmdInner = conn.CreateCommand();
            using (cmd)
            using (cmdInner)
            {
                cmdInner.CommandText =
                    "UPDATE TransactNumbers " +
                     "SET Status = 0 " +
                       "WHERE TransactID = @tid";
                cmdInner.Parameters.Add(
                    QueryHelper.CreateInputInt32Param("@tid", "TransactID", DataRowVersion.Current));
                // cmdInner is built once with its single @tid parameter and reused for each stale
                // row the reader finds.
                cmdInner.Prepare();

                //loop through the entities find those that are not committed for more than 1 hour.
                cmd.CommandText =
                    "SELECT TransactID, LastUpdated " +
                    "FROM TransactNumbers " +
                    "WHERE Status = 1";
                using (DbDataReader reader = cmd.ExecuteReader())
                while (reader.Read())
                {
                    object lastUpdatedObj = reader[1];
                    if (lastUpdatedObj != DBNull.Value)
                    {
                        DateTime lastUpdated = Convert.ToDateTime(lastUpdatedObj);
                        if ((DateTime.Now - lastUpdated).TotalHours >= 2)
                        {
                            // cancel it!
                            int id = (int)reader[0];
                            cmdInner.Prepare();
                            cmdInner.Parameters[0].Value = id;
                            cmdInner.ExecuteNonQuery();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a reserved number to the pool and clears its timestamp. Because of the Status =
        /// 1 condition, a number that is still available, already committed, or of another type is
        /// not changed.
        /// </summary>
        public override void CancelNo(string transactType, string transactNo)
        {
            DbConnection conn = ConnectionHelper.CreateConnection();
            DbCommand cmd = conn.CreateCommand();
            using (cmd)
            {
                cmd.CommandText =
                    "UPDATE TransactNumbers " +
                      "SET Status = 0, " +
                          "LastUpdated = null " +
                    "WHERE (TransactNo = @no)" +
                      "AND (TransactType = @txtype) " +
                      "AND (Status = 1)";
                cmd.Parameters.Add(
                    QueryHelper.CreateInputStringParam("@no", "TransactNo", 30, DataRowVersion.Current));
                cmd.Parameters.Add(
                    QueryHelper.CreateInputStringParam("@txtype", "TransactType", 10, DataRowVersion.Current));
                cmd.Parameters[0].Value = transactNo ?? string.Empty;
                cmd.Parameters[1].Value = transactType ?? string.Empty;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Marks the number as committed whatever its current status and reports whether any row
        /// matched, so false means no row has that number and type. Afterwards it runs the
        /// stale-reservation cleanup on the same connection without a transaction.
        /// </summary>
        public override bool CommitedNo(string transactType, string transactNo)
        {
            int affected = 0;
            DbConnection conn = ConnectionHelper.CreateConnection();
            DbCommand cmd = conn.CreateCommand();
            using (cmd)
            {
                cmd.CommandText =
                    "UPDATE TransactNumbers " +
                      "SET Status = 2 " +
                    "WHERE (TransactNo = @no)" +
                      "AND (TransactType = @txtype)";
                cmd.Parameters.Add(
                    QueryHelper.CreateInputStringParam("@no", "TransactNo", 30, DataRowVersion.Current));
                cmd.Parameters.Add(
                    QueryHelper.CreateInputStringParam("@txtype", "TransactType", 10, DataRowVersion.Current));
                cmd.Parameters[0].Value = transactNo ?? string.Empty;
                cmd.Parameters[1].Value = transactType ?? string.Empty;
                affected = cmd.ExecuteNonQuery();
            }

            // perform cleanup
            this.CleanupOldUnCommmitedNumbers(conn, null);

            return affected > 0;
        }

        /// <summary>
        /// Adds one available row for the type. Every statement runs in the caller's transaction,
        /// because tx is set on the single command that is reused throughout. Committed rows of
        /// every type are deleted first, so Status 2 rows only survive until the next refill.
        /// </summary>
        void InsertNo(DbConnection conn, string transactType, DbTransaction tx)
        {
            DbCommand cmd = conn.CreateCommand();
            using (cmd)
            {
                cmd.Transaction = tx;
                // clean right this time around
                cmd.CommandText = "DELETE FROM TransactNumbers WHERE (Status = 2) ";
                cmd.ExecuteNonQuery();

                cmd.Parameters.Add(
                    QueryHelper.CreateInputStringParam("@txtype", "TransactType", 10, DataRowVersion.Current));
                // This one @txtype parameter serves all three TransactSettings queries that
                // follow.
                cmd.Parameters[0].Value = transactType ?? string.Empty;

                // get the document prefix and suffix from the settings table
                // to be used later on
                cmd.CommandText =
                    "SELECT NoPrefix " +
                    "FROM TransactSettings " +
                    "WHERE TransactType = @txtype";
                string docPrefix = cmd.ExecuteScalar() as string;
                // A missing settings row or a non-string prefix falls back to "#".
                if(docPrefix == null) docPrefix = "#";

                cmd.CommandText =
                    "SELECT StartingNumber " +
                    "FROM TransactSettings " +
                    "WHERE TransactType = @txtype";
                int startingnumber = 0;
                // The cast throws when the query returns null or DBNull, for example when there is
                // no settings row. Any such failure, and any negative value, gives a starting
                // number of 0.
                try
                {
                    startingnumber = (int)cmd.ExecuteScalar();
                    if (startingnumber < 0) startingnumber = 0;
                }
                catch
                {
                    startingnumber = 0;
                }

                // get the current counter value which would be used
                // to build the transaction number for this transacton type
                cmd.CommandText =
                    "SELECT LastSavedCounter " +
                    "FROM TransactSettings " +
                    "WHERE TransactType = @txtype";
                // Convert.ToInt32 turns a null result (no settings row) into 0, so the first
                // counter is 1. A DBNull value in the column would throw and abort the whole pool
                // refill.
                int nextUsefulCounterVal = Convert.ToInt32(cmd.ExecuteScalar());
                nextUsefulCounterVal++;

                cmd.Parameters.Clear();

                // The new row's ID is the highest existing TransactID plus one, or 1 when the
                // table is empty and MAX yields DBNull.
                cmd.CommandText =
                    "SELECT MAX(TransactID) FROM TransactNumbers";
                int nextID = 0;
                object result = cmd.ExecuteScalar();
                if (result != DBNull.Value)
                    nextID = Convert.ToInt32(result);
                nextID++;


                cmd.CommandText = "INSERT INTO TransactNumbers " +
                    "(TransactID,TransactNO,TransactType, Status) " +
                    "VALUES" +
                    "(@nextID, @txno, @txtype, 0)";
                cmd.Parameters.Add(
                    QueryHelper.CreateInputInt32Param("@nextID", "TransactID", DataRowVersion.Current));
                cmd.Parameters.Add(
                    QueryHelper.CreateInputStringParam("@txno", "TransactNo", 30, DataRowVersion.Current));
                cmd.Parameters.Add(
                    QueryHelper.CreateInputStringParam("@txtype", "TransactType", 10, DataRowVersion.Current));

                // The starting number offsets the counter so that the first counter value lands on
                // it. Example: prefix "INV", StartingNumber 1000 and LastSavedCounter 4 give
                // counter 5, No = 5 + 999 = 1004, and txno "INV001004". With StartingNumber 0 the
                // number equals the counter. "D6" pads to six digits but does not cut longer
                // values.
                int No = nextUsefulCounterVal + ((startingnumber > 0) ? startingnumber -1 : 0);
                // build the transaction no
                string txno = string.Format("{0}{1}", docPrefix,
                                No.ToString("D6"));
                        
                cmd.Parameters[0].Value = nextID;
                cmd.Parameters[1].Value = txno;
                cmd.Parameters[2].Value = transactType;

                cmd.ExecuteNonQuery();

                cmd.Parameters.Clear();

                // The counter is written back so the next InsertNo call, even within the same
                // refill transaction, reads the incremented value and produces the following
                // number.
                cmd.CommandText =
                    "UPDATE TransactSettings " +
                    "SET LastSavedCounter = " + nextUsefulCounterVal.ToString() +
                    " WHERE TransactType = @txtype";
                cmd.Parameters.Add(
                    QueryHelper.CreateInputStringParam("@txtype", "TransactType", 10, DataRowVersion.Current));
                cmd.Parameters[0].Value = transactType ?? string.Empty;
                cmd.ExecuteNonQuery();

            }
            
        }


        /// <summary>
        /// Runs all poolSize inserts in one transaction, so a refill either adds every row and
        /// advances the counter, or rolls back and rethrows on any exception. A poolSize of zero or
        /// less commits an empty transaction.
        /// </summary>
        public override void ReinitializeIDPool(string transactType, int poolSize)
        {
            DbConnection conn = ConnectionHelper.CreateConnection();
            DbTransaction tx = conn.BeginTransaction();
            try
            {
                // Only reinintialize X amount of ID. This is an expensive process
                for (int i = 0; i < poolSize; i++)
                {
                    InsertNo(conn, transactType, tx);
                }
                tx.Commit();
            }
            catch
            {
                tx.Rollback();
                throw;
            }
        }
        /// <summary>
        /// Deletes rows by matching the argument against the TransactNo column. Single quotes are
        /// doubled so the value stays inside the SQL string literal. The result is true whenever
        /// ExecuteQuery returns without throwing, however many rows were removed.
        /// </summary>
        public override bool DeleteTransactionNumberByTransactionID(string transactID)
        {
            bool result = false;
            string sqlStatement = "DELETE FROM TransactNumbers WHERE TransactNo = '" +
                (transactID ?? string.Empty).Replace("'", "''") + "'";
            QueryHelper.ExecuteQuery(sqlStatement, "TransactNumbers");
            result = true;
            return result;

        }
    }
}
