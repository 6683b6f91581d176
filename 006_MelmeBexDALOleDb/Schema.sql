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
	UserID VARCHAR(50),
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

-- Purchase credit notes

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
	AppliedCreditAmount DOUBLE
);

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

CREATE TABLE PurchaseInvoices (
	TransactionID VARCHAR(50) NOT NULL PRIMARY KEY,
	Total DOUBLE,
	Paid DOUBLE,
	CreditNoteAmount DOUBLE,
	InvoiceStatus INT
);

CREATE TABLE PurchaseInvoiceDetails (
	RecordID INTEGER PRIMARY KEY,
	TransactionID VARCHAR(50),
	ItemID VARCHAR(30),
	Returned INT
);

CREATE TABLE Items (
	ItemID VARCHAR(30) NOT NULL PRIMARY KEY,
	QtyOnHand INT,
	QtyAvailable INT,
	CostingMethod INT,
	AvgCost DOUBLE,
	LUC DOUBLE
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
	RelatedRecordID INT,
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
	ItemID VARCHAR(30),
	ReferenceInventoryCostRecordID INT,
	RelatedRecordID INT,
	TabOrder INT,
	RecordOrder INT
);

CREATE TABLE StockInBarcodes (
	RecordID INTEGER PRIMARY KEY,
	BarcodeID VARCHAR(50),
	BoxID VARCHAR(50)
);

CREATE TABLE IMEIList (
	RecordID INTEGER PRIMARY KEY,
	TransactionID VARCHAR(50)
);
