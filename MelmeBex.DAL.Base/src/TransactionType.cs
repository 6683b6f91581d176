/*
 * Short code strings, all distinct, one for each kind of transaction. They are static readonly
 * fields rather than constants, so other assemblies read the value at run time instead of
 * compiling it into their own code.
 */
namespace MelmeBex.DAL.Base
{
	using System;
	
	public static class TransactionType {
		
		public static readonly string SALE_INVOICE = "SI";
		
		public static readonly string SALE_ORDER = "SO";
		
		public static readonly string SALE_QUOTE = "SQ";
		
		public static readonly string SALE_CREDIT_NOTE = "SCN";
		
		public static readonly string SALE_RECEIPT = "SR";
		
		public static readonly string PURCHASE_INVOICE = "PI";
		
		public static readonly string PURCHASE_ORDER = "PO";
		
		public static readonly string PURCHASE_CREDIT_NOTE = "PCN";
		
		public static readonly string PURCHASE_PAYMENT = "PP";
		
		public static readonly string BOX_BARCODE = "BC";
		
		public static readonly string INVENTORY_BATCH = "IB";
		
		public static readonly string INVENTORY_ADJUSTMENT = "ADJ";
		
		public static readonly string BUILD_UNBUILD_ITEM = "BU";
	}
}
