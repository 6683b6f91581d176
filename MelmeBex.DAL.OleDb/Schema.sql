-- The database schema of the OLE DB stores: every table and column they read and write, with
-- the column types Access gave them (TEXT as VARCHAR, Long as INT, AutoNumber as INTEGER
-- PRIMARY KEY, Yes/No as BIT, OLE Object as BLOB). Run once on an empty database file.

CREATE TABLE Customers (
	CustomerID VARCHAR(20) NOT NULL PRIMARY KEY,
	Name VARCHAR(100)
);

CREATE TABLE Vendors (
	VendorID VARCHAR(20) NOT NULL PRIMARY KEY,
	VendorName VARCHAR(100)
);

CREATE TABLE Employees (
	EmployeeID VARCHAR(20) NOT NULL PRIMARY KEY,
	Name VARCHAR(100),
	Role INT
);

CREATE TABLE CompanyInformation (
	CompanyID INTEGER PRIMARY KEY,
	CompanyName VARCHAR(100),
	CompanyLogoLength INT,
	CompanyLogo BLOB
);

CREATE TABLE PaymentMethods (
	PaymentMethodID VARCHAR(20) NOT NULL PRIMARY KEY,
	PaymentMethodName VARCHAR(50)
);

CREATE TABLE ShippingMethods (
	ShippingMethodID VARCHAR(20) NOT NULL PRIMARY KEY,
	ShippingMethodName VARCHAR(50)
);

CREATE TABLE RegisteredUser (
	UserID VARCHAR(50) NOT NULL PRIMARY KEY,
	EncKey MEMO
);

CREATE TABLE UserList (
	UserID VARCHAR(20) NOT NULL PRIMARY KEY,
	UserName VARCHAR(50),
	UserPassword VARCHAR(50)
);

CREATE TABLE ModuleList (
	ModuleName VARCHAR(50) NOT NULL PRIMARY KEY,
	Description VARCHAR(100)
);

CREATE TABLE UserPermissions (
	UserID VARCHAR(20) NOT NULL,
	ModuleName VARCHAR(50) NOT NULL,
	PRIMARY KEY (UserID, ModuleName)
);

CREATE TABLE PrinterConfiguration (
	ModuleName VARCHAR(50) NOT NULL PRIMARY KEY,
	PrinterName VARCHAR(200)
);

CREATE TABLE Histories (
	HistoryID INTEGER PRIMARY KEY,
	HistoryDate DATETIME,
	UserID VARCHAR(20),
	Description VARCHAR(255)
);

-- Transaction numbers

CREATE TABLE TransactNumbers (
	TransactID INT NOT NULL PRIMARY KEY,
	TransactNo VARCHAR(30),
	TransactType VARCHAR(10),
	Status INT,
	LastUpdated DATETIME
);

CREATE TABLE TransactSettings (
	TransactType VARCHAR(10) NOT NULL PRIMARY KEY,
	NoPrefix VARCHAR(20),
	StartingNumber INT,
	LastSavedCounter INT,
	Visible BIT
);

-- One row per TransactionType code, its prefix the code itself: StartingNumber 1 and counter 0
-- make the first number <code>000001.
INSERT INTO TransactSettings (TransactType, NoPrefix, StartingNumber, LastSavedCounter, Visible) VALUES
	('SI', 'SI', 1, 0, 1),
	('SO', 'SO', 1, 0, 1),
	('SQ', 'SQ', 1, 0, 1),
	('SCN', 'SCN', 1, 0, 1),
	('SR', 'SR', 1, 0, 1),
	('PI', 'PI', 1, 0, 1),
	('PO', 'PO', 1, 0, 1),
	('PCN', 'PCN', 1, 0, 1),
	('PP', 'PP', 1, 0, 1),
	('BC', 'BC', 1, 0, 1),
	('IB', 'IB', 1, 0, 1),
	('ADJ', 'ADJ', 1, 0, 1),
	('BU', 'BU', 1, 0, 1);

CREATE TABLE StockInBarcodes (
	RecordID INTEGER PRIMARY KEY,
	BarcodeID VARCHAR(50),
	BoxID VARCHAR(50)
);

-- Sales quotes and orders

CREATE TABLE SaleQuotes (
	SaleQuoteID INTEGER PRIMARY KEY,
	TransactionID VARCHAR(50),
	SaleQuoteDate DATETIME,
	CustomerPO INT,
	ShipVia VARCHAR(30),
	Terms VARCHAR(50),
	SalesRepID VARCHAR(50),
	SalesTax DOUBLE,
	Freight DOUBLE,
	BillingAddress VARCHAR(200),
	ShippingAddress VARCHAR(200),
	DeliveryDate DATETIME,
	CustomerID VARCHAR(50),
	SaleMemo VARCHAR(50),
	ShippingMethodID VARCHAR(50),
	ShipDate DATETIME,
	Amount DOUBLE,
	ConvertedID INT
);

CREATE TABLE SaleQuoteDetails (
	SaleQuoteDetailID INTEGER PRIMARY KEY,
	TransactionID VARCHAR(50),
	ItemID VARCHAR(50),
	Description VARCHAR(50),
	Quantity INT,
	UnitPrice DOUBLE,
	LUC DOUBLE,
	Amount DOUBLE,
	Remark VARCHAR(50)
);

CREATE TABLE SaleOrders (
	SaleOrderID INTEGER PRIMARY KEY,
	TransactionID VARCHAR(50),
	SaleOrderDate DATETIME,
	CustomerPO INT,
	ShipVia VARCHAR(30),
	Terms VARCHAR(50),
	SalesRepID VARCHAR(50),
	SalesTax DOUBLE,
	Freight DOUBLE,
	BillingAddress VARCHAR(200),
	ShippingAddress VARCHAR(200),
	DeliveryDate DATETIME,
	CustomerID VARCHAR(50),
	SaleMemo VARCHAR(50),
	ShippingMethodID VARCHAR(50),
	ShipDate DATETIME,
	Amount DOUBLE,
	SaleQuoteNo INT,
	CloseSO INT,
	HasInvoices INT
);

CREATE TABLE SaleOrderDetails (
	SaleOrderDetailID INTEGER PRIMARY KEY,
	TransactionID VARCHAR(50),
	ItemID VARCHAR(50),
	Description VARCHAR(50),
	Quantity INT,
	ShippedQty INT DEFAULT 0,
	UnitPrice DOUBLE,
	LUC DOUBLE,
	Amount DOUBLE,
	Remark VARCHAR(50)
);

CREATE TABLE SaleInvoices (
	SaleInvoiceID INTEGER PRIMARY KEY,
	TransactionID VARCHAR(50),
	SaleInvoiceDate DATETIME,
	CustomerPO INT,
	ShipVia VARCHAR(30),
	Terms VARCHAR(50),
	SalesRepID VARCHAR(50),
	SalesTax DOUBLE,
	Freight DOUBLE,
	BillingAddress VARCHAR(200),
	ShippingAddress VARCHAR(200),
	DeliveryDate DATETIME,
	CustomerID VARCHAR(50),
	SaleMemo VARCHAR(50),
	ShippingMethodID VARCHAR(50),
	GrandTotal DOUBLE,
	NetDueAmount DOUBLE,
	SaleQuoteTransactionID VARCHAR(50),
	IsFromQuote BIT,
	SaleOrderTransactionID VARCHAR(50),
	AmountPaid DOUBLE,
	ShipDate DATETIME,
	RealAmountPaid DOUBLE,
	CreditAmount DOUBLE,
	PaymentStatus INT,
	AppliedCreditAmount DOUBLE DEFAULT 0
);

CREATE TABLE SaleInvoiceDetails (
	SaleInvoiceDetailID INTEGER PRIMARY KEY,
	TransactionID VARCHAR(50),
	ItemID VARCHAR(50),
	Description VARCHAR(50),
	Quantity INT,
	UnitPrice DOUBLE,
	LUC DOUBLE,
	Amount DOUBLE,
	Remark VARCHAR(50),
	Returned INT DEFAULT 0
);

CREATE TABLE Items (
	ItemID VARCHAR(50) NOT NULL PRIMARY KEY,
	QtyOnHand INT,
	QtyAvailable INT,
	QtyOnSO INT,
	QtyOnPO INT,
	LUC DOUBLE,
	AvgCost DOUBLE,
	CostingMethod INT
);

-- Purchase orders and payments

CREATE TABLE PurchaseOrders (
	PurchaseOrderID INTEGER PRIMARY KEY,
	TransactionID VARCHAR(50),
	PurchaseDate DATETIME,
	ShipDate DATETIME,
	ShipTo VARCHAR(200),
	SupplierInvNo VARCHAR(50),
	VendorID VARCHAR(30),
	PurchaseMemo VARCHAR(50),
	Freight DOUBLE,
	Tax DOUBLE,
	ShippingMethodID VARCHAR(30),
	ClosePO INT,
	RemitTo VARCHAR(200),
	Total DOUBLE
);

CREATE TABLE PurchaseOrderDetails (
	PurchaseOrderDetailID INTEGER PRIMARY KEY,
	TransactionID VARCHAR(50),
	ItemID VARCHAR(50),
	Quantity INT
);

CREATE TABLE Payments (
	PaymentID INTEGER PRIMARY KEY,
	TransactionID VARCHAR(50),
	PaymentDate DATETIME,
	VendorID VARCHAR(30),
	PaymentAmount DOUBLE,
	Reference VARCHAR(200),
	FullAddress VARCHAR(200),
	PaymentMemo VARCHAR(200),
	PaymentMethodID VARCHAR(30),
	IsPrepayment INT,
	PrepaymentUsed DOUBLE
);

CREATE TABLE PaymentApplyForInvoiceDetails (
	RecordID INTEGER PRIMARY KEY,
	TransactionID VARCHAR(50),
	PurchaseInvoiceTransactionID VARCHAR(50),
	IsInvoice INT,
	IsPrepayment INT,
	IsPaid INT,
	RealAmountPaid DOUBLE
);

CREATE TABLE Expenses (
	ExpenseID INTEGER PRIMARY KEY,
	TransactionID VARCHAR(50),
	ItemID VARCHAR(50),
	Quantity INT,
	LUC DOUBLE,
	IsExpiryUsed INT,
	ExpiryDate DATETIME
);

CREATE TABLE PurchaseInvoices (
	PurchaseInvoiceID INTEGER PRIMARY KEY,
	TransactionID VARCHAR(50),
	Total DOUBLE,
	Paid DOUBLE,
	IsPaid INT,
	CreditNoteAmount DOUBLE,
	InvoiceStatus INT
);

CREATE TABLE PurchaseCreditNotes (
	PurchaseCreditNoteID INTEGER PRIMARY KEY,
	TransactionID VARCHAR(50),
	CreditNoteDate DATETIME,
	VendorID VARCHAR(30),
	PurchaseInvoiceTransactionID VARCHAR(50),
	PurchaseMemo VARCHAR(200),
	RemitTo VARCHAR(200),
	ShippingMethodID VARCHAR(30),
	Freight DOUBLE,
	Tax DOUBLE,
	Total DOUBLE,
	AppliedCreditAmount DOUBLE,
	AmountUsed DOUBLE,
	IsPaid INT
);

CREATE TABLE Inventory (
	BatchNo VARCHAR(50) NOT NULL PRIMARY KEY,
	Qty INT
);

CREATE TABLE InventoryCost (
	RecordID INTEGER PRIMARY KEY,
	BatchNo VARCHAR(50),
	ItemID VARCHAR(50),
	QtyIn INT,
	QtyOut INT,
	Cost DOUBLE,
	AdjustmentNo VARCHAR(50),
	ExpiryDate DATETIME,
	CreatedDate DATETIME,
	CreatedBy VARCHAR(50),
	PaymentTransactionID VARCHAR(50),
	RelatedRecordID INT,
	SaleCreditNoteTransactionID VARCHAR(50),
	SaleInvoiceTransactionID VARCHAR(50),
	PurchaseInvoiceTransactionID VARCHAR(50),
	PurchaseCreditNoteTransactionID VARCHAR(50)
);

CREATE TABLE InventoryTransactions (
	RecordID INTEGER PRIMARY KEY,
	BatchNo VARCHAR(50),
	ReferenceTransactionID VARCHAR(50),
	Qty INT,
	Cost DOUBLE,
	CreatedDate DATETIME,
	CreatedBy VARCHAR(50),
	TransactionType INT,
	ItemID VARCHAR(50),
	ReferenceInventoryCostRecordID INT,
	RelatedRecordID INT,
	TabOrder INT,
	RecordOrder INT
);

-- Sale credit notes

CREATE TABLE SaleCreditNotes (
	TransactionID VARCHAR(50) NOT NULL PRIMARY KEY,
	SaleCreditNoteDate DATETIME,
	CustomerPO INT,
	ShipVia VARCHAR(30),
	Terms VARCHAR(50),
	SalesRepID VARCHAR(50),
	SalesTax DOUBLE,
	Freight DOUBLE,
	BillingAddress VARCHAR(200),
	CustomerID VARCHAR(50),
	CreditMemo VARCHAR(100),
	ShippingMethodID VARCHAR(50),
	SaleInvoiceTransactionID VARCHAR(50),
	GrandTotal DOUBLE,
	AmountPaid DOUBLE,
	AppliedCreditAmount DOUBLE
);

CREATE TABLE SaleCreditNoteDetails (
	SaleCreditNoteDetailID INTEGER PRIMARY KEY,
	TransactionID VARCHAR(50),
	ItemID VARCHAR(50),
	Quantity INT,
	Cost DOUBLE,
	IsExpiryUsed INT,
	ExpiryDate DATETIME
);

CREATE TABLE ApplyForSaleInvoiceDetails (
	ApplyForSaleInvoiceDetailID INTEGER PRIMARY KEY,
	TransactionID VARCHAR(50),
	ItemID VARCHAR(50),
	Returned INT,
	Cost DOUBLE,
	FromSaleOrder INT
);

CREATE TABLE ApplyForSaleOrderDetails (
	ApplyForSaleOrderDetailID INTEGER PRIMARY KEY,
	TransactionID VARCHAR(50),
	ItemID VARCHAR(50),
	Shipped INT,
	Returned INT
);

CREATE TABLE IMEIList (
	BarcodeID VARCHAR(50) NOT NULL,
	TransactionID VARCHAR(50) NOT NULL,
	PRIMARY KEY (BarcodeID, TransactionID)
);

-- Purchase credit notes

CREATE TABLE PurchaseCreditNoteDetails (
	RecordID INTEGER PRIMARY KEY,
	TransactionID VARCHAR(50),
	ItemID VARCHAR(30),
	Quantity INT,
	LUC DOUBLE
);

CREATE TABLE ApplyForPurchaseInvoiceDetails (
	RecordID INTEGER PRIMARY KEY,
	TransactionID VARCHAR(50),
	ItemID VARCHAR(30),
	BatchNo VARCHAR(50),
	Returned INT,
	IsInvoice INT,
	LUC DOUBLE
);

CREATE TABLE ApplyForPurchaseOrderDetails (
	RecordID INTEGER PRIMARY KEY,
	TransactionID VARCHAR(50),
	ItemID VARCHAR(30),
	Received INT,
	Returned INT
);

CREATE TABLE PurchaseInvoiceDetails (
	RecordID INTEGER PRIMARY KEY,
	TransactionID VARCHAR(50),
	ItemID VARCHAR(30),
	Returned INT
);
