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
