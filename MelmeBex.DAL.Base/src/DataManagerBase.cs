/*
 * Gathers one overridable accessor per data area into a single object, so callers reach every area
 * through one manager. Each accessor returns a base type whose members a derived class can
 * replace. In this class every getter returns null. A chained call through a base instance, such
 * as manager.Customers.GetByName("a"), therefore throws NullReferenceException at the second
 * member access. The properties share no state and need no particular call order.
 */
namespace MelmeBex.DAL.Base
{
	using System;
	
	public class DataManagerBase : System.Object {
		
		public virtual MelmeBex.DAL.Base.CompanyInfo.CompanyInformationBase CompanyInformation {
			get {
				return default(MelmeBex.DAL.Base.CompanyInfo.CompanyInformationBase);
			}
		}
		
		/// <summary>
		/// TransactionNumberGeneratorBase has no namespace prefix here, so it resolves from
		/// MelmeBex.DAL.Base, one of its parent namespaces or System. It is not the
		/// TransactionNumberGeneratorSettingsBase type in the Generator namespace.
		/// </summary>
		public virtual TransactionNumberGeneratorBase IDGenerator {
			get {
				return default(TransactionNumberGeneratorBase);
			}
		}
		
		/// <summary>
		/// IDChecker, QueryExecutor and Printers all use types from the Utilities namespace. Like
		/// every other accessor here, each one returns null.
		/// </summary>
		public virtual MelmeBex.DAL.Base.Utilities.IDCheckerBase IDChecker {
			get {
				return default(MelmeBex.DAL.Base.Utilities.IDCheckerBase);
			}
		}
		
		public virtual MelmeBex.DAL.Base.Inventory.InventoryItemsBase Inventory {
			get {
				return default(MelmeBex.DAL.Base.Inventory.InventoryItemsBase);
			}
		}
		
		public virtual MelmeBex.DAL.Base.Customers.CustomersBase Customers {
			get {
				return default(MelmeBex.DAL.Base.Customers.CustomersBase);
			}
		}
		
		public virtual MelmeBex.DAL.Base.Vendors.VendorsBase Vendors {
			get {
				return default(MelmeBex.DAL.Base.Vendors.VendorsBase);
			}
		}
		
		public virtual MelmeBex.DAL.Base.Employees.EmployeesBase Employees {
			get {
				return default(MelmeBex.DAL.Base.Employees.EmployeesBase);
			}
		}
		
		public virtual MelmeBex.DAL.Base.Sales.SalesQuotesBase SalesQuotes {
			get {
				return default(MelmeBex.DAL.Base.Sales.SalesQuotesBase);
			}
		}
		
		public virtual MelmeBex.DAL.Base.Extra.ExtraBase Extras {
			get {
				return default(MelmeBex.DAL.Base.Extra.ExtraBase);
			}
		}
		
		/// <summary>
		/// ReportHelper hands out a CommonHelperBase, whose members accept raw command text and
		/// DbCommand objects rather than typed tables.
		/// </summary>
		public virtual MelmeBex.DAL.Base.Reports.CommonHelperBase ReportHelper {
			get {
				return default(MelmeBex.DAL.Base.Reports.CommonHelperBase);
			}
		}
		
		public virtual MelmeBex.DAL.Base.Sales.ReceiptsBase Receipts {
			get {
				return default(MelmeBex.DAL.Base.Sales.ReceiptsBase);
			}
		}
		
		public virtual MelmeBex.DAL.Base.Users.UserUtilsBase Users {
			get {
				return default(MelmeBex.DAL.Base.Users.UserUtilsBase);
			}
		}
		
		public virtual MelmeBex.DAL.Base.Sales.SalesOrdersBase SalesOrders {
			get {
				return default(MelmeBex.DAL.Base.Sales.SalesOrdersBase);
			}
		}
		
		public virtual MelmeBex.DAL.Base.Utilities.QueryExecutorBase QueryExecutor {
			get {
				return default(MelmeBex.DAL.Base.Utilities.QueryExecutorBase);
			}
		}
		
		public virtual MelmeBex.DAL.Base.Sales.SalesInvoicesBase SalesInvoices {
			get {
				return default(MelmeBex.DAL.Base.Sales.SalesInvoicesBase);
			}
		}
		
		/// <summary>
		/// The property is spelled SaleCreditNotes although its type is SalesCreditNotesBase, and
		/// callers must use this exact name.
		/// </summary>
		public virtual MelmeBex.DAL.Base.Sales.SalesCreditNotesBase SaleCreditNotes {
			get {
				return default(MelmeBex.DAL.Base.Sales.SalesCreditNotesBase);
			}
		}
		
		public virtual MelmeBex.DAL.Base.Purchases.PurchaseOrdersBase PurchaseOrders {
			get {
				return default(MelmeBex.DAL.Base.Purchases.PurchaseOrdersBase);
			}
		}
		
		public virtual MelmeBex.DAL.Base.Purchases.PurchaseInvoicesBase PurchaseInvoices {
			get {
				return default(MelmeBex.DAL.Base.Purchases.PurchaseInvoicesBase);
			}
		}
		
		public virtual MelmeBex.DAL.Base.Purchases.PurchaseCreditNotesBase PurchaseCreditNotes {
			get {
				return default(MelmeBex.DAL.Base.Purchases.PurchaseCreditNotesBase);
			}
		}
		
		public virtual MelmeBex.DAL.Base.Purchases.PaymentsBase Payments {
			get {
				return default(MelmeBex.DAL.Base.Purchases.PaymentsBase);
			}
		}
		
		public virtual MelmeBex.DAL.Base.Utilities.PrintersBase Printers {
			get {
				return default(MelmeBex.DAL.Base.Utilities.PrintersBase);
			}
		}
		
		/// <summary>
		/// Any logging reached through a base manager stops here: the getter returns null before a
		/// logger method can run.
		/// </summary>
		public virtual MelmeBex.DAL.Base.Logger.TransactionLoggerBase TransactionLogger {
			get {
				return default(MelmeBex.DAL.Base.Logger.TransactionLoggerBase);
			}
		}
	}
}
