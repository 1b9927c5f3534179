-- Stand-in for SAP Business One's DI API: the company database schema (SQLite).
-- Company.Connect runs this file, then the company's backup script (<CompanyDB>.sql, the data),
-- when it restores a company database. Only CREATE TABLE statements belong here.

-- OADM: the company's administration data (one row).
CREATE TABLE OADM (
    Code INTEGER,
    CompnyName NVARCHAR(100),
    CompnyAddr NVARCHAR(254),
    State NVARCHAR(3),
    IntrntAdrs NVARCHAR(50),
    PrintHeadr NVARCHAR(100),
    Manager NVARCHAR(100),
    AliasName NVARCHAR(254),
    Phone1 NVARCHAR(20),
    Phone2 NVARCHAR(20),
    Fax NVARCHAR(20),
    E_Mail NVARCHAR(100),
    GlblLocNum NVARCHAR(50),
    EnbApprDI CHAR(1) DEFAULT 'N',
    CrdCommUse CHAR(1) DEFAULT 'N',
    SlpCommUse CHAR(1) DEFAULT 'N',
    ItmCommUse CHAR(1) DEFAULT 'N'
);
