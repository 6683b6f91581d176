/*
 * Reports whether rows exist that match one or two string key columns, optionally excluding rows
 * where another column equals a given value. Each overload inserts column and table names as
 * given, converts values with Convert.ToString, doubles their quotes and runs a COUNT query on a
 * new command. The result is true only when the count is above zero, and any exception during
 * execution or the cast leaves it false.
 */
using System;
using System.Data.Common;
using MelmeBex.DAL.Base.Utilities;

namespace MelmeBex.DAL.OleDb.Utilities
{
    public class IDChecker : IDCheckerBase
    {
        public override bool StringKeyExists(string keyColName, string tableName, object keyValue)
        {
            bool integrity = false;
            DbConnection cn = ConnectionHelper.CreateConnection();
            DbCommand cmd = cn.CreateCommand();

            // COUNT on the key column skips nulls, but the equality filter already excludes them;
            // keyColName Code, tableName Items and keyValue A'B give SELECT COUNT(Code) FROM Items
            // WHERE Code = 'A''B'.
            cmd.CommandText = string.Format(
                "SELECT COUNT({0}) FROM {1} WHERE {0} = '{2}'",
                keyColName, tableName, Convert.ToString(keyValue).Replace("'", "''")
            );

            try
            {
                // The direct cast needs a boxed Int32 from the provider; any other result type is
                // caught below and reported as false.
                int rowCount = (int)cmd.ExecuteScalar();
                integrity = (rowCount > 0);
            }
            catch { }

            return integrity;
        }

        /// <summary>
        /// Both columns must match in the same row for the count to be above zero.
        /// </summary>
        public override bool StringKeyExists(string keyColName1, string keyColName2, string tableName, object keyValue1, object keyValue2)
        {
            bool integrity = false;
            DbConnection cn = ConnectionHelper.CreateConnection();
            DbCommand cmd = cn.CreateCommand();

            cmd.CommandText = string.Format(
                "SELECT COUNT(*) FROM {2} WHERE {0} = '{3}' AND {1} = '{4}'",
                keyColName1, keyColName2, tableName,
                Convert.ToString(keyValue1).Replace("'", "''"), Convert.ToString(keyValue2).Replace("'", "''")
            );

            try
            {
                int rowCount = (int)cmd.ExecuteScalar();
                integrity = (rowCount > 0);
            }
            catch { }

            return integrity;
        }
        
        public override bool StringKeyExistsWithException(string keyColName, string exceptColName, string tableName, object keyValue, object exceptValue)
        {
            bool integrity = false;
            DbConnection cn = ConnectionHelper.CreateConnection();
            DbCommand cmd = cn.CreateCommand();

            // keyValue X1 and exceptValue 7 give WHERE Code = 'X1' AND ID <> '7', so a row whose
            // ID is 7 is not counted.
            cmd.CommandText = string.Format(
                "SELECT COUNT(*) FROM {2} WHERE {0} = '{3}' AND {1} <> '{4}'",
                keyColName, exceptColName, tableName,
                Convert.ToString(keyValue).Replace("'", "''"), Convert.ToString(exceptValue).Replace("'", "''")
            );

            try
            {
                int rowCount = (int)cmd.ExecuteScalar();
                integrity = (rowCount > 0);
            }
            catch { }

            return integrity;
        }

        public override bool StringKeyExistsWithException(string keyColName1, string keyColName2, string exceptColName, string tableName, object keyValue1, object keyValue2, object exceptValue)
        {
            bool integrity = false;
            DbConnection cn = ConnectionHelper.CreateConnection();
            DbCommand cmd = cn.CreateCommand();

            // All three conditions apply to the same row: both keys equal and the excluded column
            // different.
            cmd.CommandText = string.Format(
                "SELECT COUNT(*) FROM {3} WHERE {0} = '{4}' AND {1} = '{5}' AND {2} <> '{6}'",
                keyColName1, keyColName2, exceptColName, tableName,
                Convert.ToString(keyValue1).Replace("'", "''"), Convert.ToString(keyValue2).Replace("'", "''"),
                Convert.ToString(exceptValue).Replace("'", "''")
            );

            try
            {
                int rowCount = (int)cmd.ExecuteScalar();
                integrity = (rowCount > 0);
            }
            catch { }

            return integrity;
        }
    }
}
