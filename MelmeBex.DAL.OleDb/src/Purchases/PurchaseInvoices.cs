using MelmeBex.DAL.Base.Purchases;

namespace MelmeBex.DAL.OleDb.Purchases
{
	/// <summary>
	/// The OLE DB handler DataManager hands out for this area; it overrides nothing yet, so the
	/// base class results stand.
	/// </summary>
	public class PurchaseInvoices : PurchaseInvoicesBase
	{
	}
}
