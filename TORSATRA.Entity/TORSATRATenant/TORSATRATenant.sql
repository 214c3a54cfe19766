-- Tenant database (SQLite), one per company: master data, stock, bills, payments, cheques and road distribution.
-- Built by the start script and the tests; its tables, views and procedures follow TORSATRATenant.edmx.
PRAGMA foreign_keys = ON;

CREATE TABLE "BillHeader" (
    "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
    "BillStatusId" INTEGER NOT NULL,
    "BillNo" TEXT,
    "BillingDate" DATETIME NOT NULL,
    "CustomerId" INTEGER NOT NULL,
    "AreaId" INTEGER NOT NULL,
    "VehicleId" INTEGER NOT NULL,
    "Discount" NUMERIC(18,4) NOT NULL,
    "Deduction" NUMERIC(18,2) NOT NULL,
    "Amount" NUMERIC(18,2) NOT NULL,
    "Value" NUMERIC(18,2) NOT NULL,
    "PaidAmount" NUMERIC(18,2) NOT NULL,
    "DeliveryDate" DATETIME,
    "CreatedDateTime" DATETIME NOT NULL,
    "CreatedUserId" TEXT,
    "DeletedDateTime" DATETIME,
    "DeletedUserId" TEXT,
    "BarCode" TEXT,
    FOREIGN KEY ("AreaId") REFERENCES "Area" ("Id"),
    FOREIGN KEY ("BillStatusId") REFERENCES "BillStatus" ("Id"),
    FOREIGN KEY ("CustomerId") REFERENCES "Customer" ("Id"),
    FOREIGN KEY ("VehicleId") REFERENCES "Vehicle" ("Id")
);

CREATE TABLE "BillStatus" (
    "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
    "Name" TEXT,
    "Description" TEXT,
    "CreatedDateTime" DATETIME,
    "CreatedUserId" TEXT,
    "DeletedDateTime" DATETIME,
    "DeletedUserId" TEXT
);

CREATE TABLE "Area" (
    "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
    "ShortName" TEXT,
    "FullName" TEXT,
    "CreatedDateTime" DATETIME NOT NULL,
    "CreatedUserId" TEXT,
    "DeletedDateTime" DATETIME,
    "DeletedUserId" TEXT,
    "FromDate" DATETIME,
    "ThruDate" DATETIME
);

CREATE TABLE "Customer" (
    "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
    "AreaId" INTEGER NOT NULL,
    "ShortName" TEXT,
    "FullName" TEXT,
    "Phone" TEXT,
    "Mobile" TEXT,
    "Fax" TEXT,
    "Email" TEXT,
    "Address" TEXT,
    "CreatedDateTime" DATETIME NOT NULL,
    "CreatedUserId" TEXT,
    "DeletedDateTime" DATETIME,
    "DeletedUserId" TEXT,
    FOREIGN KEY ("AreaId") REFERENCES "Area" ("Id")
);

CREATE TABLE "DataChangeLog" (
    "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
    "Table" TEXT,
    "NatureOfAction" TEXT,
    "CreatedDateTime" DATETIME NOT NULL,
    "CreatedUserId" INTEGER NOT NULL
);

CREATE TABLE "UnitOfMeasure" (
    "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
    "ShortName" TEXT,
    "FullName" TEXT,
    "CreatedDateTime" DATETIME NOT NULL,
    "CreatedUserId" TEXT,
    "DeletedDateTime" DATETIME,
    "DeletedUserId" TEXT
);

CREATE TABLE "Brand" (
    "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
    "ShortName" TEXT,
    "FullName" TEXT,
    "CreatedDateTime" DATETIME NOT NULL,
    "CreatedUserId" TEXT,
    "DeletedDateTime" DATETIME,
    "DeletedUserId" TEXT
);

CREATE TABLE "Category" (
    "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
    "ShortName" TEXT,
    "FullName" TEXT,
    "CreatedDateTime" DATETIME NOT NULL,
    "CreatedUserId" TEXT,
    "DeletedDateTime" DATETIME,
    "DeletedUserId" TEXT
);

CREATE TABLE "Product" (
    "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
    "ShortName" TEXT,
    "FullName" TEXT,
    "CreatedDateTime" DATETIME NOT NULL,
    "CreatedUserId" TEXT,
    "DeletedDateTime" DATETIME,
    "DeletedUserId" TEXT
);

CREATE TABLE "BillPayment" (
    "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
    "BillHeaderId" INTEGER NOT NULL,
    "PaymentMethodId" INTEGER NOT NULL,
    "Amount" NUMERIC(18,2) NOT NULL,
    "PaymentDate" DATETIME NOT NULL,
    "CreatedDateTime" DATETIME NOT NULL,
    "CreatedUserId" TEXT,
    "DeletedDateTime" DATETIME,
    "DeletedUserId" TEXT,
    FOREIGN KEY ("BillHeaderId") REFERENCES "BillHeader" ("Id"),
    FOREIGN KEY ("PaymentMethodId") REFERENCES "PaymentMethod" ("Id")
);

CREATE TABLE "BillPaymentCheque" (
    "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
    "BillPaymentId" INTEGER NOT NULL,
    "ChequeId" INTEGER NOT NULL,
    "CreatedDateTime" DATETIME NOT NULL,
    "CreatedUserId" TEXT,
    "DeletedDateTime" DATETIME,
    "DeletedUserId" TEXT,
    FOREIGN KEY ("BillPaymentId") REFERENCES "BillPayment" ("Id"),
    FOREIGN KEY ("ChequeId") REFERENCES "Cheque" ("Id")
);

CREATE TABLE "Cheque" (
    "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
    "CustomerId" INTEGER NOT NULL,
    "Bank" TEXT,
    "Branch" TEXT,
    "Number" TEXT,
    "ChequeDate" DATETIME NOT NULL,
    "ChequeStatusId" INTEGER NOT NULL,
    "Amount" NUMERIC(18,2) NOT NULL,
    "UtilizedAmount" NUMERIC(18,2) NOT NULL,
    "CreatedDateTime" DATETIME NOT NULL,
    "CreatedUserId" TEXT,
    "DeletedDateTime" DATETIME,
    "DeletedUserId" TEXT,
    FOREIGN KEY ("CustomerId") REFERENCES "Customer" ("Id"),
    FOREIGN KEY ("ChequeStatusId") REFERENCES "ChequeStatus" ("Id")
);

CREATE TABLE "ChequeStatus" (
    "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
    "ShortName" TEXT,
    "FullName" TEXT,
    "CreatedDateTime" DATETIME NOT NULL,
    "CreatedUserId" TEXT,
    "DeletedDateTime" DATETIME,
    "DeletedUserId" TEXT
);

CREATE TABLE "PaymentMethod" (
    "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
    "ShortName" TEXT,
    "FullName" TEXT,
    "CreatedDateTime" DATETIME NOT NULL,
    "CreatedUserId" TEXT,
    "DeletedDateTime" DATETIME,
    "DeletedUserId" TEXT
);

CREATE TABLE "InvoiceHeader" (
    "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
    "InvoiceNo" TEXT,
    "Date" DATETIME NOT NULL,
    "Finalized" BIT NOT NULL,
    "FinalizedUserId" TEXT,
    "FinalizedDateTime" DATETIME,
    "CreatedDateTime" DATETIME NOT NULL,
    "CreatedUserId" TEXT,
    "DeletedDateTime" DATETIME,
    "DeletedUserId" TEXT
);

CREATE TABLE "Vehicle" (
    "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
    "No" TEXT,
    "Description" TEXT,
    "CreatedDateTime" DATETIME NOT NULL,
    "CreatedUserId" TEXT,
    "DeletedDateTime" DATETIME,
    "DeletedUserId" TEXT
);

CREATE TABLE "Lot" (
    "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
    "InvoiceLineId" INTEGER NOT NULL,
    "ItemId" INTEGER NOT NULL,
    "Case" INTEGER NOT NULL,
    "Piece" INTEGER NOT NULL,
    "Quantity" INTEGER NOT NULL,
    "FreeCase" INTEGER NOT NULL,
    "FreePiece" INTEGER NOT NULL,
    "FreeQuantity" INTEGER NOT NULL,
    "CreatedDateTime" DATETIME NOT NULL,
    "CreatedUserId" TEXT,
    "DeletedDateTime" DATETIME,
    "DeletedUserId" TEXT,
    FOREIGN KEY ("ItemId") REFERENCES "Item" ("Id"),
    FOREIGN KEY ("InvoiceLineId") REFERENCES "InvoiceLine" ("Id")
);

CREATE TABLE "ChequeBook" (
    "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
    "Date" DATETIME NOT NULL,
    "Amount" NUMERIC(18,2) NOT NULL,
    "AmountInWords" TEXT,
    "PayeeName" TEXT,
    "BankId" INTEGER NOT NULL,
    "BankName" TEXT,
    "BankCode" TEXT,
    "BranchId" INTEGER NOT NULL,
    "BranchName" TEXT,
    "BranchCode" TEXT,
    "CheckNo" TEXT,
    "PayeeOnly" BIT NOT NULL,
    "CreatedDateTime" DATETIME NOT NULL,
    "CreatedUserId" TEXT,
    "DeletedDateTime" DATETIME,
    "DeletedUserId" TEXT
);

CREATE TABLE "Item" (
    "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
    "BrandId" INTEGER NOT NULL,
    "ProductId" INTEGER NOT NULL,
    "CategoryId" INTEGER NOT NULL,
    "UOMId" INTEGER NOT NULL,
    "UOMValue" NUMERIC(18,3) NOT NULL,
    "UnitsPerCase" INTEGER NOT NULL,
    "FreePerUnits" INTEGER NOT NULL,
    "PurchasePrice" NUMERIC(18,2) NOT NULL,
    "SalesPrice" NUMERIC(18,2) NOT NULL,
    "WholesalePrice" NUMERIC(18,2) NOT NULL,
    "CreatedDateTime" DATETIME NOT NULL,
    "CreatedUserId" TEXT,
    "DeletedDateTime" DATETIME,
    "DeletedUserId" TEXT,
    "BarCode" TEXT,
    FOREIGN KEY ("BrandId") REFERENCES "Brand" ("Id"),
    FOREIGN KEY ("CategoryId") REFERENCES "Category" ("Id"),
    FOREIGN KEY ("ProductId") REFERENCES "Product" ("Id"),
    FOREIGN KEY ("UOMId") REFERENCES "UnitOfMeasure" ("Id")
);

CREATE TABLE "BillLine" (
    "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
    "BillHeaderId" INTEGER NOT NULL,
    "ItemId" INTEGER NOT NULL,
    "UnitPrice" NUMERIC(18,2) NOT NULL,
    "WholeSale" BIT NOT NULL,
    "Sale" INTEGER NOT NULL,
    "FreeIssue" INTEGER NOT NULL,
    "Damage" INTEGER NOT NULL,
    "Expire" INTEGER NOT NULL,
    "GoodReturn" INTEGER NOT NULL,
    "Discount" NUMERIC(18,4) NOT NULL,
    "Deduction" NUMERIC(18,2) NOT NULL,
    "Amount" NUMERIC(18,2) NOT NULL,
    "Value" NUMERIC(18,2) NOT NULL,
    "CreatedDateTime" DATETIME NOT NULL,
    "CreatedUserId" TEXT,
    "DeletedDateTime" DATETIME,
    "DeletedUserId" TEXT,
    "GoodReturnReferenceBillHeaderId" INTEGER,
    FOREIGN KEY ("BillHeaderId") REFERENCES "BillHeader" ("Id"),
    FOREIGN KEY ("ItemId") REFERENCES "Item" ("Id")
);

CREATE TABLE "RoadDistribution" (
    "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
    "Date" DATETIME NOT NULL,
    "VehicleId" INTEGER NOT NULL,
    "ItemId" INTEGER NOT NULL,
    "UnitsPerCase" INTEGER NOT NULL,
    "BalanceStockCase" INTEGER NOT NULL,
    "BalanceStockPiece" INTEGER NOT NULL,
    "BalanceStockQuantity" INTEGER NOT NULL,
    "LoadingCase" INTEGER NOT NULL,
    "LoadingPiece" INTEGER NOT NULL,
    "LoadingQuantity" INTEGER NOT NULL,
    "UnloadingCase" INTEGER NOT NULL,
    "UnloadingPiece" INTEGER NOT NULL,
    "UnloadingQuantity" INTEGER NOT NULL,
    "RoadDistributionCase" INTEGER NOT NULL,
    "RoadDistributionPiece" INTEGER NOT NULL,
    "RoadDistributionQuantity" INTEGER NOT NULL,
    "BillingQuantity" INTEGER NOT NULL,
    "BillingFreeQuantity" INTEGER NOT NULL,
    "Varience" INTEGER NOT NULL,
    "CreatedDateTime" DATETIME NOT NULL,
    "CreatedUserId" TEXT,
    "DeletedDateTime" DATETIME,
    "DeletedUserId" TEXT,
    "FinalizedDateTime" DATETIME,
    "FinalizedUserId" TEXT,
    "BarCode" TEXT,
    FOREIGN KEY ("ItemId") REFERENCES "Item" ("Id"),
    FOREIGN KEY ("VehicleId") REFERENCES "Vehicle" ("Id")
);

CREATE TABLE "InvoiceLine" (
    "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
    "InvoiceHeaderId" INTEGER NOT NULL,
    "ItemId" INTEGER NOT NULL,
    "Case" INTEGER NOT NULL,
    "Piece" INTEGER NOT NULL,
    "FreeCase" INTEGER NOT NULL,
    "FreePiese" INTEGER NOT NULL,
    "CreatedDateTime" DATETIME NOT NULL,
    "CreatedUserId" TEXT,
    "DeletedDateTime" DATETIME,
    "DeletedUserId" TEXT,
    "BarCode" TEXT,
    FOREIGN KEY ("InvoiceHeaderId") REFERENCES "InvoiceHeader" ("Id"),
    FOREIGN KEY ("ItemId") REFERENCES "Item" ("Id")
);

CREATE VIEW "v_BillHeaderView" AS
SELECT bh.Id, bh.BillStatusId, bh.BillNo, bh.BillingDate, bh.CustomerId, bh.AreaId, bh.VehicleId, bh.Discount, bh.Deduction, bh.Amount, bh.Value,
    bh.PaidAmount, bh.DeliveryDate, bh.CreatedDateTime, bh.CreatedUserId, bh.DeletedDateTime, bh.DeletedUserId,
    a.ShortName AS AreaShortName, a.FullName AS AreaFullName, v.No AS VehicleNo, v.Description AS VehicleDescription,
    c.ShortName AS CustomerShortName, c.FullName AS CustomerFullName,
    EXISTS (SELECT 1 FROM RoadDistribution rd WHERE rd.VehicleId = bh.VehicleId AND date(rd.Date) = date(bh.BillingDate)
        AND rd.FinalizedDateTime IS NOT NULL AND rd.DeletedDateTime IS NULL) AS Finalized
FROM BillHeader bh JOIN Area a ON a.Id = bh.AreaId JOIN Vehicle v ON v.Id = bh.VehicleId JOIN Customer c ON c.Id = bh.CustomerId
WHERE bh.DeletedDateTime IS NULL;

-- User names live in the master database; this database cannot join them, so UserName stays empty.
CREATE VIEW "BillHeaderView" AS
SELECT v.*, NULL AS UserName FROM v_BillHeaderView v;

CREATE VIEW "v_BillLinesWithGoodReturnBillHeader" AS
SELECT bl.Id, bl.BillHeaderId, bl.ItemId, bl.UnitPrice, bl.WholeSale, bl.Sale, bl.FreeIssue, bl.Damage, bl.Expire, bl.GoodReturn, bl.Discount,
    bl.Deduction, bl.Amount, bl.Value, bl.CreatedDateTime, bl.CreatedUserId, bl.DeletedDateTime, bl.DeletedUserId, bl.GoodReturnReferenceBillHeaderId,
    r.BillNo AS GoodReturnReferenceBillNo, r.BillingDate AS GoodReturnReferenceBillingDate, r.Amount AS GoodReturnReferenceBillAmount, NULL AS uid,
    b.ShortName || ' ' || p.ShortName || ' ' || c.ShortName || ' ' || printf('%.3f', i.UOMValue) || u.ShortName || ' '
        || printf('%.2f', i.SalesPrice) || '|' || printf('%.2f', i.WholesalePrice) AS ItemName
FROM BillLine bl LEFT JOIN BillHeader r ON r.Id = bl.GoodReturnReferenceBillHeaderId
    JOIN Item i ON i.Id = bl.ItemId JOIN Brand b ON b.Id = i.BrandId JOIN Product p ON p.Id = i.ProductId
    JOIN Category c ON c.Id = i.CategoryId JOIN UnitOfMeasure u ON u.Id = i.UOMId;

-- Seed: the ids the code uses (bill status 1, payment methods 1 = cash and 3 = cheque).
INSERT INTO "BillStatus" ("Id", "Name", "Description", "CreatedDateTime", "CreatedUserId") VALUES
    (1, 'Billed', 'Billed', '2020-01-01 00:00:00', 'seed'),
    (2, 'Delivered', 'Delivered', '2020-01-01 00:00:00', 'seed'),
    (3, 'Paid', 'Paid', '2020-01-01 00:00:00', 'seed'),
    (4, 'Credit', 'Credit', '2020-01-01 00:00:00', 'seed');

INSERT INTO "PaymentMethod" ("Id", "ShortName", "FullName", "CreatedDateTime", "CreatedUserId") VALUES
    (1, 'Cash', 'Cash', '2020-01-01 00:00:00', 'seed'),
    (2, 'Credit', 'Credit', '2020-01-01 00:00:00', 'seed'),
    (3, 'Cheque', 'Cheque', '2020-01-01 00:00:00', 'seed');

INSERT INTO "ChequeStatus" ("Id", "ShortName", "FullName", "CreatedDateTime", "CreatedUserId") VALUES
    (1, 'InHand', 'In hand', '2020-01-01 00:00:00', 'seed'),
    (2, 'Banked', 'Banked', '2020-01-01 00:00:00', 'seed'),
    (3, 'Cleared', 'Cleared', '2020-01-01 00:00:00', 'seed'),
    (4, 'Bounced', 'Bounced', '2020-01-01 00:00:00', 'seed');

-- Products: the item form picks from them, and no page or service of the program adds any.
INSERT INTO "Product" ("Id", "ShortName", "FullName", "CreatedDateTime", "CreatedUserId") VALUES
    (1, 'Cream', 'Cream crackers', '2020-01-01 00:00:00', 'seed'),
    (2, 'Marie', 'Marie biscuits', '2020-01-01 00:00:00', 'seed'),
    (3, 'Tea', 'Tea', '2020-01-01 00:00:00', 'seed');
