using System.IO;
using MelmeBex.DAL.OleDb;

namespace Tests
{
	/// <summary>
	/// Makes the database anew for a test: the shared connection is closed, the file beside the
	/// DAL assembly removed and the shipped schema run through the DAL's own QueryExecutor.
	/// </summary>
	static class Database
	{
		public static DataManager Create()
		{
			ConnectionHelper.CloseConnection();
			string folder = Path.GetDirectoryName(typeof(DataManager).Assembly.Location);
			File.Delete(Path.Combine(folder, "MelmeBex.mdb"));
			DataManager dataManager = new DataManager();
			dataManager.QueryExecutor.Execute(File.ReadAllText(Path.Combine(folder, "Schema.sql")));
			return dataManager;
		}
	}
}
