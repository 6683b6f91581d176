using System;
using System.Data;
using System.Data.OleDb;
using System.Configuration;
using System.Data.Common;
using System.Reflection;
using System.IO;
using System.Linq;

namespace MelmeBex.DAL.OleDb
{
    /// <summary>
    /// Holds one shared static connection, built from configuration, for the whole process.
    /// </summary>
    public class ConnectionHelper
    {
        private static String CONNECTION_STR = "ActiveConnectionString";
        private static String DB_DWP = "<database-password>";
        private static ConnectionStringSettings settings = null;
        private static DbProviderFactory factory = null;
        private static OleDbConnectionStringBuilder builder;
        private static DbConnection instance = null;

        private ConnectionHelper()
        {
        }
        /// <summary>
        /// loads connection from configSetting made. 
        /// </summary>
        static ConnectionHelper()
        {

            // The AppSettings entry names which connection string to use. If either entry is
            // missing, settings is null and the type fails to initialise.
            settings = ConfigurationManager.ConnectionStrings[ConfigurationManager.AppSettings[CONNECTION_STR]];
            // The database password is appended here, so the configured connection string must not
            // already end with a semicolon or set its own password.
            builder = new OleDbConnectionStringBuilder(settings.ConnectionString + ";Jet OLEDB:Database Password=" + DB_DWP);

            Assembly thisAssem = Assembly.GetExecutingAssembly();
            
            // If the DataSource is a full path, don't try to expand it
            if ((!builder.DataSource.StartsWith(@"\\")) && (!builder.DataSource.Contains(@"\")) && (!builder.DataSource.Contains(@"/")))
            {
                builder.DataSource = Path.GetDirectoryName(thisAssem.Location) + Path.DirectorySeparatorChar + builder.DataSource;
            }
           
            // The provider factory comes from the configured provider name, so every connection,
            // command and adapter made here uses that provider.
            factory = DbProviderFactories.GetFactory(settings.ProviderName);
        }

        /// <summary>
        /// returns a database connection. 
        /// Creates a new connection if none is opened.
        /// </summary>
        /// <returns>Database Connection</returns>
        public static DbConnection CreateConnection()
        {
            //NOTE: Singleton Pattern is applied ...
            if (instance == null)
            {
                // The connection is stored before Open, so if Open fails, the next call finds a
                // closed instance and tries again.
                DbConnection temp = factory.CreateConnection();
                temp.ConnectionString = builder.ConnectionString;
                instance = temp;
                try
                {
                    instance.Open();
                }
                catch
                {
                    throw;
                }
            }
            // Restores the connection string as well, because some providers clear it after Close,
            // and reopens the connection.
            if ((instance.State == ConnectionState.Closed) || (instance.ConnectionString == ""))
            {
                instance.ConnectionString = builder.ConnectionString;
                if (instance.State == ConnectionState.Closed)
                    instance.Open();
            }
            return instance;
        }

        /// <summary>
        /// Closes the connection but keeps the instance, so a later CreateConnection reopens the
        /// same object.
        /// </summary>
        public static void CloseConnection()
        {
            // closes db connection
            if (instance != null && instance.State == ConnectionState.Open)
            {
                instance.Close();
            }
        }

        /// <summary>
        /// Retrives a dataAdapter specific to the database being used.
        /// </summary>
        /// <returns>DataAdapter</returns>
        public static DbDataAdapter CreateDataAdapter()
        {
            return factory.CreateDataAdapter();
        }

        /// <summary>
        /// Retrives Command specific to the database being used.
        /// </summary>
        /// <returns>DataCommand</returns>
        public static DbCommand CreateCommand()
        {
            return factory.CreateCommand();
        }

        /// <summary>
        /// Retrives CommandBuilder specific to the database being used.
        /// </summary>
        /// <returns>DataCommand</returns>
        public static DbCommandBuilder CreateCommandBuilder()
        {
            return factory.CreateCommandBuilder();
        }

        /// <summary>
        /// Retrives Parameter specific to the database being used.
        /// </summary>
        /// <returns>DataCommand</returns>
        public static DbParameter CreateParameter()
        {
            return factory.CreateParameter();
        }
    }
}
