using MelmeBex.DAL.Base.Inventory;

namespace MelmeBex.DAL.OleDb.Inventory
{
	/// <summary>
	/// The OLE DB handler DataManager hands out for this area; it overrides nothing yet, so the
	/// base class results stand.
	/// </summary>
	public class InventoryItems : InventoryItemsBase
	{
	}
}
