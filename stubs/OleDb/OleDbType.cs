// Stand-in for System.Data.OleDb (Jet/Access is not on this machine): holds only the members
// MelmeBex.DAL.OleDb calls and hands the work on to SQLite through Mono.Data.Sqlite.
namespace System.Data.OleDb
{
	public enum OleDbType
	{
		VarChar,
		Integer,
		Double,
		Date
	}
}
