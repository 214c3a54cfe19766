-- Master database (SQLite): users, roles, companies (Entity), the menu tree, permissions and banks.
-- Built by the start script and the tests; its tables follow TORSATRAMaster.edmx.
PRAGMA foreign_keys = ON;

CREATE TABLE "Company" (
    "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
    "EntityId" INTEGER NOT NULL,
    "Name" TEXT,
    FOREIGN KEY ("EntityId") REFERENCES "Entity" ("Id")
);

CREATE TABLE "Entity" (
    "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
    "OwnerUserId" TEXT,
    "Name" TEXT,
    "ConnectionString" TEXT,
    "DatabaseName" TEXT,
    "CreatedDateTime" DATETIME NOT NULL,
    "CreatedUserId" TEXT,
    "DeletedDateTime" DATETIME,
    "DeletedUserId" TEXT
);

CREATE TABLE "Role" (
    "Id" TEXT NOT NULL,
    "Name" TEXT,
    PRIMARY KEY ("Id")
);

CREATE TABLE "User" (
    "Id" TEXT NOT NULL,
    "Email" TEXT,
    "EmailConfirmed" BIT NOT NULL,
    "PasswordHash" TEXT,
    "SecurityStamp" TEXT,
    "PhoneNumber" TEXT,
    "PhoneNumberConfirmed" BIT NOT NULL,
    "TwoFactorEnabled" BIT NOT NULL,
    "LockoutEndDateUtc" DATETIME,
    "LockoutEnabled" BIT NOT NULL,
    "AccessFailedCount" INTEGER NOT NULL,
    "UserName" TEXT,
    PRIMARY KEY ("Id")
);

CREATE TABLE "UserClaim" (
    "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
    "UserId" TEXT,
    "ClaimType" TEXT,
    "ClaimValue" TEXT,
    FOREIGN KEY ("UserId") REFERENCES "User" ("Id")
);

CREATE TABLE "UserLogin" (
    "LoginProvider" TEXT NOT NULL,
    "ProviderKey" TEXT NOT NULL,
    "UserId" TEXT NOT NULL,
    PRIMARY KEY ("LoginProvider", "ProviderKey", "UserId"),
    FOREIGN KEY ("UserId") REFERENCES "User" ("Id")
);

CREATE TABLE "UserRole" (
    "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
    "UserId" TEXT,
    "RoleId" TEXT,
    "EntityId" INTEGER NOT NULL,
    FOREIGN KEY ("EntityId") REFERENCES "Entity" ("Id"),
    FOREIGN KEY ("RoleId") REFERENCES "Role" ("Id"),
    FOREIGN KEY ("UserId") REFERENCES "User" ("Id")
);

CREATE TABLE "Log" (
    "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
    "Date" DATETIME NOT NULL,
    "Thread" TEXT,
    "Level" TEXT,
    "Logger" TEXT,
    "Message" TEXT,
    "Exception" TEXT
);

CREATE TABLE "SideMenu" (
    "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
    "Name" TEXT
);

CREATE TABLE "ErrorMailLog" (
    "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
    "DateTime" DATETIME NOT NULL,
    "Message" TEXT
);

CREATE TABLE "Function" (
    "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
    "Name" TEXT,
    "ParentId" INTEGER,
    "Sequence" INTEGER NOT NULL,
    "CreatedDateTime" DATETIME NOT NULL,
    "CreatedUserId" TEXT,
    "DeletedDateTime" DATETIME,
    "DeletedUserId" TEXT,
    FOREIGN KEY ("ParentId") REFERENCES "Function" ("Id")
);

CREATE TABLE "Permission" (
    "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
    "Name" TEXT,
    "Description" TEXT,
    "fa_Class" TEXT,
    "CreatedDateTime" DATETIME NOT NULL,
    "CreatedUserId" TEXT,
    "DeletedDateTime" DATETIME,
    "DeletedUserId" TEXT
);

CREATE TABLE "RoleFunctionPermission" (
    "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
    "RoleId" TEXT,
    "FunctionId" INTEGER NOT NULL,
    "PermissionId" INTEGER NOT NULL,
    "CreatedDateTime" DATETIME NOT NULL,
    "CreatedUserId" TEXT,
    "DeletedDateTime" DATETIME,
    "DeletedUserId" TEXT,
    FOREIGN KEY ("FunctionId") REFERENCES "Function" ("Id"),
    FOREIGN KEY ("PermissionId") REFERENCES "Permission" ("Id"),
    FOREIGN KEY ("RoleId") REFERENCES "Role" ("Id")
);

CREATE TABLE "Bank" (
    "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
    "Name" TEXT,
    "BankCode" TEXT,
    "SWIFT" TEXT,
    "Note" TEXT
);

CREATE TABLE "BankBranch" (
    "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
    "BankId" INTEGER NOT NULL,
    "Name" TEXT,
    "BranchCode" TEXT,
    "Notes" TEXT,
    FOREIGN KEY ("BankId") REFERENCES "Bank" ("Id")
);

-- Seed: what the code takes for granted.
INSERT INTO "Permission" ("Id", "Name", "Description", "fa_Class", "CreatedDateTime", "CreatedUserId") VALUES
    (1, 'View', 'View', 'fa-eye', '2020-01-01 00:00:00', 'seed'),
    (2, 'Add', 'Add', 'fa-plus', '2020-01-01 00:00:00', 'seed'),
    (3, 'Edit', 'Edit', 'fa-pencil', '2020-01-01 00:00:00', 'seed'),
    (4, 'Delete', 'Delete', 'fa-trash', '2020-01-01 00:00:00', 'seed');

INSERT INTO "Role" ("Id", "Name") VALUES
    ('0f3b9a52-6c1e-4d8a-9b1f-5a2e7c4d0001', 'SAdmin'),
    ('0f3b9a52-6c1e-4d8a-9b1f-5a2e7c4d0002', 'Admin'),
    ('0f3b9a52-6c1e-4d8a-9b1f-5a2e7c4d0003', 'Accountant'),
    ('0f3b9a52-6c1e-4d8a-9b1f-5a2e7c4d0004', 'DataEntry');

-- The tenant database sits beside this one (|DataDirectory| is App_Data under the web server).
INSERT INTO "Entity" ("Id", "OwnerUserId", "Name", "ConnectionString", "DatabaseName", "CreatedDateTime", "CreatedUserId") VALUES
    (1, 'a1d5e8f0-0000-4000-8000-000000000001', 'TORSATRA Distributors', 'data source=|DataDirectory|TORSATRATenant.db', 'TORSATRATenant', '2020-01-01 00:00:00', 'seed');

-- Passwords "Admin@123", "Clerk@123", "Sales@123" and "Ems@123" (ASP.NET Identity 2 hashes); sales is
-- in no company; ems is the EMS default account of Kandy Depot (facility side).
INSERT INTO "User" ("Id", "Email", "EmailConfirmed", "PasswordHash", "SecurityStamp", "PhoneNumberConfirmed", "TwoFactorEnabled", "LockoutEnabled", "AccessFailedCount", "UserName") VALUES
    ('a1d5e8f0-0000-4000-8000-000000000001', 'admin@torsatra.local', 1, 'AK947GRmzU8fA8dM4OVIntkkspeSwp5yIc6dbGi05Y28dsKc6iSK3lw0hCH0E0chDA==', 'b3c1f7d2-seed', 0, 0, 0, 0, 'admin'),
    ('a1d5e8f0-0000-4000-8000-000000000002', 'clerk@torsatra.local', 1, 'AG35qMR8d3SQmHoxeOrzLPVV8C+2USwmn/yi8pg0Y97qE1H1iFHW56eNNGtgAukZPQ==', 'b3c1f7d2-seed', 0, 0, 0, 0, 'clerk'),
    ('a1d5e8f0-0000-4000-8000-000000000003', 'sales@torsatra.local', 1, 'AH/PlPSmHnX4EUO0yn1f+Rlb353VgRYKh9ksEVAVevHIoT2GgxKXjXoLOV9OEQ2cPQ==', 'b3c1f7d2-seed', 0, 0, 0, 0, 'sales'),
    ('a1d5e8f0-0000-4000-8000-000000000004', 'ems@torsatra.local', 1, 'ANfUwXobz4MtAQbuyDzucgXUFETP+Alq03Gyv7VRdy0yYOzgTNIYiLRJbJa47GVJEw==', 'b3c1f7d2-seed', 0, 0, 0, 0, 'ems');

INSERT INTO "UserRole" ("UserId", "RoleId", "EntityId") VALUES
    ('a1d5e8f0-0000-4000-8000-000000000001', '0f3b9a52-6c1e-4d8a-9b1f-5a2e7c4d0001', 1),
    ('a1d5e8f0-0000-4000-8000-000000000002', '0f3b9a52-6c1e-4d8a-9b1f-5a2e7c4d0004', 1);

INSERT INTO "Function" ("Id", "Name", "ParentId", "Sequence", "CreatedDateTime", "CreatedUserId") VALUES
    (1, 'Master Data', NULL, 1, '2020-01-01 00:00:00', 'seed'),
    (2, 'Areas', 1, 1, '2020-01-01 00:00:00', 'seed'),
    (3, 'Brands', 1, 2, '2020-01-01 00:00:00', 'seed'),
    (4, 'Categories', 1, 3, '2020-01-01 00:00:00', 'seed'),
    (5, 'Products', 1, 4, '2020-01-01 00:00:00', 'seed'),
    (6, 'Unit of Measures', 1, 5, '2020-01-01 00:00:00', 'seed'),
    (7, 'Items', 1, 6, '2020-01-01 00:00:00', 'seed'),
    (8, 'Customers', 1, 7, '2020-01-01 00:00:00', 'seed'),
    (9, 'Vehicles', 1, 8, '2020-01-01 00:00:00', 'seed'),
    (10, 'Payment Methods', 1, 9, '2020-01-01 00:00:00', 'seed'),
    (11, 'Inventory', NULL, 2, '2020-01-01 00:00:00', 'seed'),
    (12, 'Invoices', 11, 1, '2020-01-01 00:00:00', 'seed'),
    (13, 'Lots', 11, 2, '2020-01-01 00:00:00', 'seed'),
    (14, 'Road Distribution', 11, 3, '2020-01-01 00:00:00', 'seed'),
    (15, 'Billing', NULL, 3, '2020-01-01 00:00:00', 'seed'),
    (16, 'Bills', 15, 1, '2020-01-01 00:00:00', 'seed'),
    (17, 'Payments', 15, 2, '2020-01-01 00:00:00', 'seed'),
    (18, 'Cheques', 15, 3, '2020-01-01 00:00:00', 'seed'),
    (19, 'Cheque Book', 15, 4, '2020-01-01 00:00:00', 'seed'),
    (20, 'Super Admin', NULL, 4, '2020-01-01 00:00:00', 'seed'),
    (21, 'Company', 20, 1, '2020-01-01 00:00:00', 'seed'),
    (22, 'Users', 20, 2, '2020-01-01 00:00:00', 'seed'),
    (23, 'Roles', 20, 3, '2020-01-01 00:00:00', 'seed'),
    (24, 'Role Permission', 20, 4, '2020-01-01 00:00:00', 'seed');

INSERT INTO "Bank" ("Id", "Name", "BankCode", "SWIFT", "Note") VALUES
    (1, 'Bank of Ceylon', '7010', 'BCEYLKLX', NULL),
    (2, 'People''s Bank', '7135', 'PSBKLKLX', NULL);

INSERT INTO "BankBranch" ("Id", "BankId", "Name", "BranchCode", "Notes") VALUES
    (1, 1, 'Colombo Main', '001', NULL),
    (2, 1, 'Kandy', '002', NULL),
    (3, 2, 'Head Office', '001', NULL);
