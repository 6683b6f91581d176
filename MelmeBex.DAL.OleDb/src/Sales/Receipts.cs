using MelmeBex.DAL.Base.Sales;

namespace MelmeBex.DAL.OleDb.Sales
{
	/// <summary>
	/// The OLE DB handler DataManager hands out for this area; it overrides nothing yet, so the
	/// base class results stand.
	/// </summary>
	public class Receipts : ReceiptsBase
	{
	}
}
