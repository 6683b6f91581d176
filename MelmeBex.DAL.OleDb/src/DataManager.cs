/*
 * Supplies the OleDb-side objects for each data-access area, including inventory, customers,
 * sales, purchases, utilities and logging, behind the abstract types that Base.DataManagerBase
 * declares. Every property follows the same pattern: the first read creates the concrete object,
 * stores it in the matching private field and returns it, and later reads on the same DataManager
 * return that stored object. The properties do not depend on one another, so they can be read in
 * any order, and no object is built until its area is first requested. Each DataManager holds its
 * own set of objects.
 */
using System.Data.OleDb;

namespace MelmeBex.DAL.OleDb
{
	public class DataManager : Base.DataManagerBase
	{
        /// <summary>
        /// Every field starts null and is assigned only by its matching property below. Null means
        /// that area has not been requested on this instance yet. Nothing in this class sets a
        /// field back to null, so a created object lasts as long as its DataManager.
        /// </summary>
        private Base.Inventory.InventoryItemsBase inventory = null;
        private Base.TransactionNumberGeneratorBase idGenerator = null;
        private Base.Utilities.IDCheckerBase idChecker = null;
        private Base.Customers.CustomersBase customers = null;
        private Base.Employees.EmployeesBase employees = null;
        private Base.Vendors.VendorsBase vendors = null;
        private Base.CompanyInfo.CompanyInformationBase companyInfo = null;
        private Base.Sales.SalesQuotesBase saleQuotes = null;
        private Base.Extra.ExtraBase extras = null;
        private Base.Reports.CommonHelperBase reportHelper = null;
        private Base.Sales.ReceiptsBase receipts = null;
        private Base.Users.UserUtilsBase users = null;
        private Base.Sales.SalesOrdersBase salesOrders = null;
        private Base.Utilities.QueryExecutorBase queryExecutor = null;
        private Base.Sales.SalesInvoicesBase salesInvoices = null;
        private Base.Sales.SalesCreditNotesBase salesCreditNotes = null;
        private Base.Purchases.PurchaseOrdersBase purchaseOrders = null;
        private Base.Purchases.PurchaseInvoicesBase purchaseInvoices = null;
        private Base.Purchases.PurchaseCreditNotesBase purchaseCreditNotes = null;
        private Base.Purchases.PaymentsBase payments = null;
        private Base.Utilities.PrintersBase printers = null;
        private Base.Logger.TransactionLoggerBase transactionLogger = null;

        #region Properties
        /// <summary>
        /// The property is typed as the base class. Callers program against
        /// TransactionNumberGeneratorBase, and this layer chooses the concrete
        /// TransactionNumberGenerator.
        /// </summary>
        public override Base.TransactionNumberGeneratorBase IDGenerator
        {
            get
            {
                // On the first read idGenerator is null, so a generator is constructed and kept.
                // Every later read skips the branch and returns that same generator.
                if (idGenerator == null)
                    idGenerator = new TransactionNumberGenerator();
                return idGenerator;
            }
        }
        public override Base.Utilities.IDCheckerBase IDChecker
        {
            get
            {
                if (idChecker == null)
                    idChecker = new Utilities.IDChecker();
                return idChecker;
            }
        }
        /// <summary>
        /// Example: the first read of Inventory finds the field null, builds an InventoryItems and
        /// caches it. A second read finds the field set and returns the identical object, so any
        /// state held inside it carries over between callers.
        /// </summary>
        public override Base.Inventory.InventoryItemsBase Inventory
        {
            get { 			
                if(inventory == null)
                    inventory = new Inventory.InventoryItems();
                return inventory; 			
            }
        }
        /// <summary>
        /// Customers, Employees and Vendors each return one cached object per DataManager, built
        /// only when first read.
        /// </summary>
        public override Base.Customers.CustomersBase Customers
        {
            get
            {
                if (customers == null)
                    customers = new Customers.Customers();
                return customers; 
            }
        }
        public override Base.Employees.EmployeesBase Employees
        {
            get
            {
                if (employees == null)
                    employees = new Employees.Employees();
                 return employees; 		
            }
        }
        public override Base.Vendors.VendorsBase Vendors
        {
            get
            {
                if (vendors == null)
                    vendors = new Vendors.Vendors();
                return vendors; 			
            }
        }
        /// <summary>
        /// The getter returns the cached CompanyInformation object after creating it once.
        /// </summary>
        public override Base.CompanyInfo.CompanyInformationBase CompanyInformation
        {
            get
            {
                if(companyInfo == null)
                    companyInfo = new CompanyInfo.CompanyInformation();
                return companyInfo; 			
            }
        }
        /// <summary>
        /// The backing field here is saleQuotes, without the "s". Keep the property and the field
        /// in step when editing.
        /// </summary>
        public override Base.Sales.SalesQuotesBase SalesQuotes
        {
            get
            {
                if (saleQuotes == null)
                    saleQuotes = new Sales.SalesQuotes();
                return saleQuotes;
            }
        }
        public override Base.Extra.ExtraBase Extras
        {
            get
            {
                if (extras == null)
                    extras = new Extra.Extra();
                return extras;
            }
        }
        /// <summary>
        /// The contract is CommonHelperBase and the concrete type is Reports.CommonHelper. Swapping
        /// the implementation means changing only this constructor call.
        /// </summary>
        public override Base.Reports.CommonHelperBase ReportHelper
        {
            get
            {
                if (reportHelper == null)
                    reportHelper = new Reports.CommonHelper();
                return reportHelper;
            }
        }
        public override Base.Sales.ReceiptsBase Receipts
        {
            get
            {
                if(receipts == null)
                    receipts = new Sales.Receipts();
                return receipts;
            }
        }
        /// <summary>
        /// The UserUtils object is created on first access and reused afterwards.
        /// </summary>
        public override Base.Users.UserUtilsBase Users
        {
            get
            {
                if (users == null)
                    users = new Users.UserUtils();
                return users;
            }
        }
        public override Base.Sales.SalesOrdersBase SalesOrders
        {
            get
            {
                if (salesOrders == null)
                    salesOrders = new Sales.SalesOrders();
                return salesOrders;
            }
        }
        /// <summary>
        /// Every caller of this DataManager shares the single QueryExecutor created here, rather
        /// than getting a fresh one per request.
        /// </summary>
        public override Base.Utilities.QueryExecutorBase QueryExecutor
        {
            get
            {
                if (queryExecutor == null)
                    queryExecutor = new Utilities.QueryExecutor();
                return queryExecutor;
            }
        }
        public override Base.Sales.SalesInvoicesBase SalesInvoices
        {
            get
            {
                if (salesInvoices == null)
                    salesInvoices = new Sales.SalesInvoices();
                return salesInvoices;
            }
        }
        /// <summary>
        /// The property is exposed as SaleCreditNotes, the name being overridden from the base,
        /// while its backing field is salesCreditNotes.
        /// </summary>
        public override Base.Sales.SalesCreditNotesBase SaleCreditNotes
        {
            get
            {
                if (salesCreditNotes == null)
                    salesCreditNotes = new Sales.SalesCreditNotes();
                return salesCreditNotes;
            }
        }
        /// <summary>
        /// The purchase-side properties (orders, invoices, credit notes, payments) use the same
        /// create-once-then-reuse pattern.
        /// </summary>
        public override Base.Purchases.PurchaseOrdersBase PurchaseOrders
        {
            get
            {
                if(purchaseOrders == null)
                    purchaseOrders = new Purchases.PurchaseOrders();
                return purchaseOrders;
            }
        }
        public override Base.Purchases.PurchaseInvoicesBase PurchaseInvoices
        {
            get
            {
                if (purchaseInvoices == null)
                    purchaseInvoices = new Purchases.PurchaseInvoices();
                return purchaseInvoices;	
            }
        }
        public override Base.Purchases.PurchaseCreditNotesBase PurchaseCreditNotes
        {
            get
            {
                if (purchaseCreditNotes == null)
                    purchaseCreditNotes = new Purchases.PurchaseCreditNotes();
                return purchaseCreditNotes; 			
            }
        }
        public override Base.Purchases.PaymentsBase Payments
        {
            get
            {
                if (payments == null)
                    payments = new Purchases.Payments();
                return payments; 			
            }
        }
        /// <summary>
        /// The Printers object is made on first access and then kept.
        /// </summary>
        public override Base.Utilities.PrintersBase Printers
        {
            get
            {
                if (printers == null)
                    printers = new Utilities.Printers();
                return printers;
            }
        }
        /// <summary>
        /// The TransactionLogger is created on first access like the others. Reading it forces
        /// construction even if no logging follows.
        /// </summary>
        public override Base.Logger.TransactionLoggerBase TransactionLogger
        {
            get
            {
                if(transactionLogger == null)
                    transactionLogger = new Logger.TransactionLogger();
                return transactionLogger;
            }
        }
        #endregion
    }
}
