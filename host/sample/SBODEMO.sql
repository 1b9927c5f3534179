-- The sample company for host/: restored by the SAP stand-in on the first Connect, after schema.sql.
-- Today in the sample is 2026-12-14: two open sales orders, a closed order with its delivery, A/R invoice
-- and credit memo, an open purchase order, an open transfer request, two pick lists and a draft order.

-- Company, users, sales employees, branches
INSERT INTO OADM (Code, CompnyName, CompnyAddr, State, IntrntAdrs, PrintHeadr, Manager, AliasName, Phone1, Fax, E_Mail,
    GlblLocNum, EnbApprDI, CrdCommUse, SlpCommUse, ItmCommUse)
VALUES (1, 'Sample Company', '100 Harbor Drive, Portland, OR 97201', 'OR', 'www.sample-company.example', 'Sample Company',
    'Ellen Carter', 'Sample Co.', '503-555-0100', '503-555-0101', 'office@sample-company.example', '0614141000005', 'N',
    'N', 'N', 'N');
INSERT INTO ADM1 (Code, Street, StreetNo, Block, Building, City, ZipCode, County, Country)
VALUES (1, 'Harbor Drive', '100', 'Suite 300', 'Harbor Center', 'Portland', '97201', 'Multnomah', 'US');
INSERT INTO OUSR (USERID, USER_CODE, U_NAME, PASSWORD) VALUES (1, 'manager', 'Manager', 'sample'), (2, 'picker', 'Warehouse Picker', 'picker');
INSERT INTO OSLP (SlpCode, SlpName, Commission) VALUES (-1, '-No Sales Employee-', 0), (1, 'Jane Miller', 2.5),
    (2, 'Tom Becker', 3);
INSERT INTO OCRY (Code, Name) VALUES ('US', 'USA'), ('CA', 'Canada');
INSERT INTO OSHP (TrnspCode, TrnspName) VALUES (1, 'UPS Ground'), (2, 'FedEx Express'), (3, 'Will Call');
INSERT INTO OACT (AcctCode, AcctName, ActId) VALUES ('_SYS00000000001', 'Sales Revenue', '410000'),
    ('_SYS00000000002', 'Service Revenue', '420000');
INSERT INTO OSTC (Code, Name, Rate) VALUES ('EX', 'Exempt', 0), ('OR', 'Oregon', 0), ('WA', 'Washington', 6.5);

-- Numbering: one primary series per document object, one series for customers (object 2)
INSERT INTO NNM1 (Series, SeriesName, ObjectCode, SeriesType, InitialNum, NextNumber, LastNum, NumSize, BeginStr, EndStr,
    IsManual) VALUES
    (1, 'Primary', 17, 'D', 1001, 1004, NULL, 0, NULL, NULL, 'N'),
    (2, 'Primary', 23, 'D', 1501, 1501, NULL, 0, NULL, NULL, 'N'),
    (3, 'Primary', 15, 'D', 2001, 2002, NULL, 0, NULL, NULL, 'N'),
    (4, 'Primary', 13, 'D', 3001, 3002, NULL, 0, NULL, NULL, 'N'),
    (5, 'Primary', 14, 'D', 4001, 4002, NULL, 0, NULL, NULL, 'N'),
    (6, 'Primary', 22, 'D', 5001, 5002, NULL, 0, NULL, NULL, 'N'),
    (7, 'Primary', 20, 'D', 5501, 5501, NULL, 0, NULL, NULL, 'N'),
    (8, 'Primary', 18, 'D', 5801, 5801, NULL, 0, NULL, NULL, 'N'),
    (9, 'Primary', 1250000001, 'D', 6001, 6002, NULL, 0, NULL, NULL, 'N'),
    (10, 'Primary', 67, 'D', 6501, 6501, NULL, 0, NULL, NULL, 'N'),
    (11, 'Primary', 112, 'D', 1, 2, NULL, 0, NULL, NULL, 'N'),
    (12, 'Cust', 2, 'B', 50000, 50000, NULL, 6, 'C', NULL, 'N');
INSERT INTO ONNM (ObjectCode, DfltSeries) VALUES (17, 1), (23, 2), (15, 3), (13, 4), (14, 5), (22, 6), (20, 7), (18, 8),
    (1250000001, 9), (67, 10), (112, 11), (2, 12);
INSERT INTO NNM2 (ObjectCode, Series, UserSign) VALUES (2, 12, 1), (17, 1, 1);

-- Business partners: three customers (C40000 consolidates under C20000) and two vendors
INSERT INTO OCRD (CardCode, CardName, CardType, FatherCard, Series, Password, Phone1, Fax, E_Mail, CntctPrsn, ListNum,
    SlpCode, Commission, Address, StreetNo, Block, City, ZipCode, County, State1, Country, ShipToDef, MailAddres,
    MailStrNo, MailBlock, MailCity, MailZipCod, MailCounty, State2, MailCountr, BillToDef) VALUES
    ('C20000', 'Harbor Retail Inc.', 'C', NULL, 12, NULL, '206-555-0142', '206-555-0143', 'edi@harbor-retail.example',
     'Lisa Grant', 2, 1, 1.5, 'Pike Street', '1500', 'Floor 4', 'Seattle', '98101', 'King', 'WA', 'US', 'Store 42',
     'Pike Street', '1500', 'Floor 4', 'Seattle', '98101', 'King', 'WA', 'US', 'Head Office'),
    ('C30000', 'Summit Outdoor Supply', 'C', NULL, 12, NULL, '541-555-0177', NULL, 'orders@summit-outdoor.example',
     'Mark Ellis', 3, 2, 0, 'Main Street', '22', NULL, 'Bend', '97701', 'Deschutes', 'OR', 'US', 'Bend Store',
     'Main Street', '22', NULL, 'Bend', '97701', 'Deschutes', 'OR', 'US', 'Bend Store'),
    ('C40000', 'Harbor Retail Tacoma', 'C', 'C20000', 12, NULL, '253-555-0190', NULL, 'tacoma@harbor-retail.example',
     'Owen Park', 2, 1, 1.5, 'Pacific Avenue', '900', NULL, 'Tacoma', '98402', 'Pierce', 'WA', 'US', 'Store 57',
     'Pike Street', '1500', 'Floor 4', 'Seattle', '98101', 'King', 'WA', 'US', 'Head Office'),
    ('V10000', 'Acme Components Ltd.', 'S', NULL, NULL, NULL, '408-555-0110', NULL, 'sales@acme-components.example',
     'Rita Gomez', 1, -1, 0, 'Innovation Way', '75', NULL, 'San Jose', '95134', 'Santa Clara', 'CA', 'US', 'Plant',
     'Innovation Way', '75', NULL, 'San Jose', '95134', 'Santa Clara', 'CA', 'US', 'Plant'),
    ('V20000', 'Brightline Paints', 'S', NULL, NULL, NULL, '604-555-0133', NULL, 'orders@brightline.example',
     'Paul Tremblay', 1, -1, 0, 'Marine Drive', '410', NULL, 'Vancouver', 'V6P 5Z8', NULL, 'BC', 'CA', 'Mill',
     'Marine Drive', '410', NULL, 'Vancouver', 'V6P 5Z8', NULL, 'BC', 'CA', 'Mill');
INSERT INTO CRD1 (CardCode, Address, AdresType, LineNum, Street, StreetNo, Block, Building, City, ZipCode, County, State,
    Country, Address2, Address3, GlblLocNum) VALUES
    ('C20000', 'Head Office', 'B', 0, 'Pike Street', '1500', 'Floor 4', NULL, 'Seattle', '98101', 'King', 'WA', 'US',
     'Attn: Accounts Payable', NULL, '0614141000012'),
    ('C20000', 'Store 42', 'S', 1, 'Lake City Way', '12500', NULL, 'Northgate Mall', 'Seattle', '98125', 'King', 'WA', 'US',
     'Receiving Door 3', NULL, '0614141000029'),
    ('C20000', 'DC North', 'S', 2, 'Valley Highway', '8800', 'Dock 12', NULL, 'Kent', '98032', 'King', 'WA', 'US', NULL,
     NULL, '0614141000036'),
    ('C30000', 'Bend Store', 'B', 0, 'Main Street', '22', NULL, NULL, 'Bend', '97701', 'Deschutes', 'OR', 'US', NULL, NULL,
     NULL),
    ('C30000', 'Bend Store', 'S', 1, 'Main Street', '22', NULL, NULL, 'Bend', '97701', 'Deschutes', 'OR', 'US',
     'Back entrance', NULL, NULL),
    ('C40000', 'Head Office', 'B', 0, 'Pike Street', '1500', 'Floor 4', NULL, 'Seattle', '98101', 'King', 'WA', 'US',
     'Attn: Accounts Payable', NULL, NULL),
    ('C40000', 'Store 57', 'S', 1, 'Pacific Avenue', '900', NULL, NULL, 'Tacoma', '98402', 'Pierce', 'WA', 'US', NULL, NULL,
     NULL),
    ('V10000', 'Plant', 'B', 0, 'Innovation Way', '75', NULL, NULL, 'San Jose', '95134', 'Santa Clara', 'CA', 'US', NULL,
     NULL, NULL),
    ('V10000', 'Plant', 'S', 1, 'Innovation Way', '75', NULL, NULL, 'San Jose', '95134', 'Santa Clara', 'CA', 'US', NULL,
     NULL, NULL),
    ('V20000', 'Mill', 'B', 0, 'Marine Drive', '410', NULL, NULL, 'Vancouver', 'V6P 5Z8', NULL, 'BC', 'CA', NULL, NULL, NULL);
INSERT INTO OCPR (CntctCode, CardCode, Name, FirstName, LastName, E_MailL, Tel1) VALUES
    (1, 'C20000', 'Lisa Grant', 'Lisa', 'Grant', 'lisa.grant@harbor-retail.example', '206-555-0142'),
    (2, 'C20000', 'Dan Holt', 'Dan', 'Holt', 'dan.holt@harbor-retail.example', '206-555-0144'),
    (3, 'C30000', 'Mark Ellis', 'Mark', 'Ellis', 'mark@summit-outdoor.example', '541-555-0177'),
    (4, 'C40000', 'Owen Park', 'Owen', 'Park', 'owen.park@harbor-retail.example', '253-555-0190'),
    (5, 'V10000', 'Rita Gomez', 'Rita', 'Gomez', 'rita@acme-components.example', '408-555-0110'),
    (6, 'V20000', 'Paul Tremblay', 'Paul', 'Tremblay', 'paul@brightline.example', '604-555-0133');
INSERT INTO "@TRC_PARTNERCONFIG" (Code, Name, U_PrtnrNme, U_CardCode) VALUES ('1', 'Harbor Retail', 'HARBOR', 'C20000'),
    ('2', 'Harbor Retail Tacoma', 'HARBOR', 'C40000');
INSERT INTO "@TRC_PARTNERDATA" (Code, Name, U_PrtnrNme, U_PackType, U_AutoPackType) VALUES
    ('1', 'Harbor Retail', 'HARBOR', 'SOIP', 'N');
INSERT INTO OOAT (AbsID, BpCode, StartDate, EndDate, SignDate, Status, U_TRC_AgreementNo) VALUES
    (1, 'C20000', '2026-01-01', '2026-12-31', '2025-12-15', 'A', 'BA-2026-HR');
INSERT INTO OAT1 (AgrNo, AgrLineNum, ItemCode, PlanQty, UnitPrice) VALUES (1, 0, 'A1000', 500, 12), (1, 1, 'A1001', 200, 18);

-- Items: groups, weight units, units of measure
INSERT INTO OITB (ItmsGrpCod, ItmsGrpNam) VALUES (100, 'Items'), (101, 'Paints'), (102, 'Electronics'), (103, 'Kits'),
    (104, 'Services');
INSERT INTO OWGT (UnitCode, UnitName, UnitDisply) VALUES (1, 'gram', 'g'), (2, 'kilogram', 'kg'), (3, 'pound', 'lb');
INSERT INTO OUOM (UomEntry, UomCode, UomName) VALUES (-1, 'Manual', 'Manual'), (1, 'EA', 'Each'), (2, 'CS', 'Case');
-- A1000 and A1001 are plain stock items, B2000 batch-managed, S3000 serial-managed, K4000 a sales kit, L5000 labor
INSERT INTO OITM (ItemCode, ItemName, ItemType, ItmsGrpCod, CodeBars, InvntItem, SellItem, PrchseItem, ManBtchNum,
    ManSerNum, TreeType, frozenFor, DfltWH, CardCode, SuppCatNum, InvntryUom, SalUnitMsr, NumInSale, SalPackMsr, SalPackUn,
    NumInBuy, PurPackMsr, PurPackUn, LastPurPrc, LstEvlPric, CommisPcnt, BWght1Unit, SVolume, SVolUnit, CreateDate,
    CreateTS, UpdateDate, UpdateTS, U_TRC_ItemMasterUDF) VALUES
    ('A1000', 'Widget Standard', 'I', 100, '012345678905', 'Y', 'Y', 'Y', 'N', 'N', 'N', 'N', '01', 'V10000', 'ACM-W100', 'EA',
     'EA', 1, 'CS', 12, 1, 'CS', 24, 6, 6.1, 1, 2, 0.002, 4, '2026-03-02', 91500, '2026-12-08', 143000, 'Y'),
    ('A1001', 'Widget Deluxe', 'I', 100, '012345678912', 'Y', 'Y', 'Y', 'N', 'N', 'N', 'N', '01', 'V10000', 'ACM-W200', 'EA', 'EA',
     1, 'CS', 6, 1, 'CS', 12, 9, 9.25, 1, 2, 0.003, 4, '2026-03-02', 91600, '2026-12-12', 101500, 'Y'),
    ('B2000', 'Deck Paint Cedar 1 gal', 'I', 101, '012345678929', 'Y', 'Y', 'Y', 'Y', 'N', 'N', 'N', '01', 'V20000', 'BL-DP-CED',
     'EA', 'EA', 1, 'CS', 4, 1, 'CS', 4, 14.5, 14.8, 0, 2, 0.004, 4, '2026-05-11', 80000, NULL, NULL, 'Y'),
    ('S3000', 'Handheld Scanner', 'I', 102, '012345678936', 'Y', 'Y', 'Y', 'N', 'Y', 'N', 'N', '01', 'V10000', 'ACM-SC1', 'EA', 'EA',
     1, NULL, NULL, 1, NULL, NULL, 120, 121.5, 2, 2, 0.006, 4, '2026-06-20', 120000, '2026-11-30', 90000, 'Y'),
    ('K4000', 'Widget Starter Kit', 'I', 103, '012345678943', 'N', 'Y', 'N', 'N', 'N', 'S', 'N', '01', NULL, NULL, 'EA', 'EA', 1,
     NULL, NULL, 1, NULL, NULL, 0, 0, 0, 2, 0.008, 4, '2026-07-01', 100000, NULL, NULL, 'N'),
    ('L5000', 'Installation Labor (hour)', 'L', 104, NULL, 'N', 'Y', 'N', 'N', 'N', 'N', 'N', NULL, NULL, NULL, 'HR', 'HR', 1,
     NULL, NULL, 1, NULL, NULL, 0, 0, 0, NULL, NULL, NULL, '2026-07-01', 100500, NULL, NULL, 'N');
INSERT INTO OITT (Code, TreeType, Qauntity, ToWH, PriceList) VALUES ('K4000', 'S', 1, '01', 1);
INSERT INTO ITT1 (Father, ChildNum, VisOrder, Code, Quantity, Warehouse, Price, Currency, Type) VALUES
    ('K4000', 0, 0, 'A1000', 2, '01', 12.5, 'USD', 4),
    ('K4000', 1, 1, 'A1001', 1, '01', 18.5, 'USD', 4);

-- Price lists and prices (customers C20000/C40000 buy from list 2, C30000 from list 3)
INSERT INTO OPLN (ListNum, ListName, BASE_NUM, Factor) VALUES (1, 'Base Price', 1, 1), (2, 'Wholesale', 1, 0.9),
    (3, 'Retail', 1, 1.2);
INSERT INTO ITM1 (ItemCode, PriceList, Price, Currency) VALUES
    ('A1000', 1, 12.5, 'USD'), ('A1000', 2, 11.25, 'USD'), ('A1000', 3, 15, 'USD'),
    ('A1001', 1, 18.5, 'USD'), ('A1001', 2, 16.65, 'USD'), ('A1001', 3, 22.2, 'USD'),
    ('B2000', 1, 29.9, 'USD'), ('B2000', 2, 26.91, 'USD'), ('B2000', 3, 35.88, 'USD'),
    ('S3000', 1, 189, 'USD'), ('S3000', 2, 170.1, 'USD'), ('S3000', 3, 226.8, 'USD'),
    ('K4000', 1, 39.9, 'USD'), ('K4000', 2, 35.91, 'USD'), ('K4000', 3, 47.88, 'USD'),
    ('L5000', 1, 65, 'USD'), ('L5000', 2, 65, 'USD'), ('L5000', 3, 75, 'USD');
INSERT INTO ITM9 (ItemCode, PriceList, UomEntry, Price, Currency) VALUES ('A1000', 2, 2, 130, 'USD'),
    ('A1001', 2, 2, 96, 'USD');
INSERT INTO OSPP (ItemCode, CardCode, ListNum, Price, Currency, Discount) VALUES ('A1000', 'C20000', 2, 10.95, 'USD', 2.67);
INSERT INTO OBCD (BcdEntry, ItemCode, BcdCode, BcdName, UomEntry) VALUES
    (1, 'A1000', '012345678905', 'Each', 1), (2, 'A1000', '10012345678902', 'Case of 12', 2),
    (3, 'A1001', '012345678912', 'Each', 1), (4, 'B2000', '012345678929', 'Each', 1), (5, 'S3000', '012345678936', 'Each', 1),
    (6, 'K4000', '012345678943', 'Each', 1);
INSERT INTO OSCN (ItemCode, CardCode, Substitute) VALUES ('A1000', 'C20000', 'HR-100045'), ('A1001', 'C20000', 'HR-100046'),
    ('K4000', 'C20000', 'HR-KIT-7'), ('A1000', 'C30000', 'SUM-W-STD'), ('B2000', 'C30000', 'SUM-PAINT-CED');

-- Locations, warehouses and stock
INSERT INTO OLCT (Code, Location) VALUES (1, 'Portland'), (2, 'Seattle');
INSERT INTO OWHS (WhsCode, WhsName, Street, StreetNo, Block, Building, City, ZipCode, County, State, Country, Address2,
    Address3, Location, DropShip, Inactive, BinActivat) VALUES
    ('01', 'General Warehouse', 'Industrial Way', '2400', NULL, 'Building A', 'Portland', '97217', 'Multnomah', 'OR', 'US',
     'Dock 1', NULL, 1, 'N', 'N', 'N'),
    ('02', 'Seattle Warehouse', 'Airport Way S', '5600', NULL, NULL, 'Seattle', '98108', 'King', 'WA', 'US', NULL, NULL, 2,
     'N', 'N', 'N');
INSERT INTO OITW (ItemCode, WhsCode, OnHand, IsCommited, OnOrder) VALUES
    ('A1000', '01', 240, 14, 50), ('A1000', '02', 60, 0, 0),
    ('A1001', '01', 80, 2, 20), ('A1001', '02', 25, 0, 0),
    ('B2000', '01', 36, 4, 0), ('B2000', '02', 8, 0, 0),
    ('S3000', '01', 5, 2, 0), ('S3000', '02', 0, 0, 0),
    ('K4000', '01', 0, 0, 0), ('K4000', '02', 0, 0, 0);
INSERT INTO OINM (TransNum, ItemCode, DocDate, Warehouse, OpenQty, OpenValue) VALUES
    (1, 'A1000', '2026-03-10', '01', 100, 590), (2, 'A1000', '2026-11-20', '01', 200, 1200),
    (3, 'A1001', '2026-03-10', '01', 100, 900), (4, 'B2000', '2026-05-15', '01', 48, 696),
    (5, 'S3000', '2026-06-25', '01', 5, 600);

-- Serial numbers and batches; the transaction log allocates them to sales orders 1 and 2 and delivers a batch
INSERT INTO OSRN (AbsEntry, ItemCode, SysNumber, DistNumber, MnfSerial, LotNumber, ExpDate, InDate) VALUES
    (1, 'S3000', 1, 'SC-26-0001', 'MF-90001', 'LOT-A', NULL, '2026-06-25'),
    (2, 'S3000', 2, 'SC-26-0002', 'MF-90002', 'LOT-A', NULL, '2026-06-25'),
    (3, 'S3000', 3, 'SC-26-0003', 'MF-90003', 'LOT-A', NULL, '2026-06-25'),
    (4, 'S3000', 4, 'SC-26-0004', 'MF-90004', 'LOT-B', NULL, '2026-06-25'),
    (5, 'S3000', 5, 'SC-26-0005', 'MF-90005', 'LOT-B', NULL, '2026-06-25');
INSERT INTO OSRI (ItemCode, SysSerial, Status) VALUES ('S3000', 1, 0), ('S3000', 2, 0), ('S3000', 3, 0), ('S3000', 4, 0),
    ('S3000', 5, 0);
INSERT INTO OBTN (AbsEntry, ItemCode, SysNumber, DistNumber, MnfSerial, LotNumber, ExpDate, InDate) VALUES
    (1, 'B2000', 1, 'DP-2605-01', NULL, 'MILL-0511', '2028-05-11', '2026-05-15'),
    (2, 'B2000', 2, 'DP-2611-02', NULL, 'MILL-1103', '2028-11-03', '2026-11-20');
INSERT INTO OITL (LogEntry, ItemCode, DocEntry, DocLine, DocNum, DocType, ApplyEntry, ApplyLine, ApplyType, StockEff,
    LocCode, DocQty) VALUES
    (1, 'B2000', 1, 1, 1001, 17, 1, 1, 17, 2, '01', 4),
    (2, 'S3000', 2, 0, 1002, 17, 2, 0, 17, 2, '01', 2),
    (3, 'B2000', 1, 1, 2001, 15, 1, 1, 15, 1, '01', -2);
INSERT INTO ITL1 (LogEntry, ItemCode, MdAbsEntry, SysNumber, Quantity, AllocQty) VALUES
    (1, 'B2000', 1, 1, 0, 4),
    (2, 'S3000', 1, 1, 0, 1), (2, 'S3000', 2, 2, 0, 1),
    (3, 'B2000', 2, 2, -2, 0);

-- Package types
INSERT INTO OPKG (PkgCode, PkgType, Length1, Len1Unit, Width1, Wdth1Unit, Height1, Hght1Unit, Weight1, WghtUnit) VALUES
    (1, 'Carton', 40, 4, 30, 4, 30, 4, 0.4, 2), (2, 'Pallet', 120, 4, 100, 4, 15, 4, 20, 2);

-- Sales order 1001: open, partly picked on pick list 2, with an allocated batch
INSERT INTO ORDR (DocEntry, DocNum, Series, DocStatus, DocDate, DocDueDate, TaxDate, CreateDate, DocTime, CardCode,
    CardName, NumAtCard, CntctCode, SlpCode, GroupNum, TrnspCode, Address, Address2, ShipToCode, PayToCode, Comments,
    DocCur, DocRate, DocTotal, VatSum, U_TRC_PONm, U_TRC_ConsSt, U_TRC_StAb, U_TRC_ASNT, U_TRC_3PL, U_TRC_NOEDI,
    U_TRC_BOL, U_TRC_UDF1) VALUES
    (1, 1001, 1, 'O', '2026-12-10', '2026-12-15', '2026-12-10', '2026-12-10', 930, 'C20000', 'Harbor Retail Inc.',
     'PO-4711', 1, 1, 2, 1, 'Pike Street 1500' || char(13) || 'Floor 4' || char(13) || 'Seattle WA 98101',
     'Lake City Way 12500' || char(13) || 'Seattle WA 98125', 'Store 42', 'Head Office', 'EDI order PO-4711', 'USD', 1,
     328.06, 0, 'PO-4711', '0042', 'WA', 'SOIP', '3PLWEST', 'N', NULL, 'HOLIDAY');
INSERT INTO RDR1 (DocEntry, LineNum, VisOrder, LineStatus, TreeType, ItemCode, Dscription, Quantity, OpenQty, PackQty, InvQty,
    Price, PriceBefDi, LineTotal, WhsCode, ShipDate, ShipToCode, SlpCode, PickIdNo, unitMsr, NumPerMsr, UomEntry,
    UomCode, SubCatNum, CodeBars, TaxCode, U_TRC_LNum) VALUES
    (1, 0, 0, 'O', 'N', 'A1000', 'Widget Standard', 12, 12, 12, 12, 11.25, 11.25, 135, '01', '2026-12-15', 'Store 42', 1, 2,
     'EA', 1, 1, 'EA', 'HR-100045', '012345678905', 'EX', '1'),
    (1, 1, 1, 'O', 'N', 'B2000', 'Deck Paint Cedar 1 gal', 4, 4, 4, 4, 26.91, 26.91, 107.64, '01', '2026-12-15', 'Store 42', 1,
     2, 'EA', 1, 1, 'EA', NULL, '012345678929', 'EX', '2'),
    (1, 2, 2, 'O', 'N', 'A1001', 'Widget Deluxe', 1, 1, 1, 1, 16.65, 16.65, 16.65, '01', '2026-12-15', 'Store 42', 1, NULL,
     'EA', 1, 1, 'EA', 'HR-100046', '012345678912', 'EX', '3');
INSERT INTO RDR12 (DocEntry, StreetS, StreetNoS, BlockS, BuildingS, CityS, ZipCodeS, CountyS, StateS, CountryS,
    Address2S, GlbLocNumS, StreetB, StreetNoB, BlockB, CityB, ZipCodeB, CountyB, StateB, CountryB, Address2B, GlbLocNumB)
VALUES (1, 'Lake City Way', '12500', NULL, 'Northgate Mall', 'Seattle', '98125', 'King', 'WA', 'US', 'Receiving Door 3',
    '0614141000029', 'Pike Street', '1500', 'Floor 4', 'Seattle', '98101', 'King', 'WA', 'US', 'Attn: Accounts Payable',
    '0614141000012');
INSERT INTO RDR3 (DocEntry, LineNum, ExpnsCode, Comments, TaxCode, DistrbMthd, Status, LineTotal, TotalFrgn) VALUES
    (1, 0, 1, 'Freight', 'EX', 'Q', 'O', 18.77, 0);
INSERT INTO RDR10 (DocEntry, LineSeq, AftLineNum, LineType, LineText) VALUES (1, 0, 0, 'T', 'Deliver to receiving door 3');

-- Sales order 1002: open, a serial-managed scanner and the sales kit K4000 with its components
INSERT INTO ORDR (DocEntry, DocNum, Series, DocStatus, DocDate, DocDueDate, TaxDate, CreateDate, DocTime, CardCode,
    CardName, NumAtCard, CntctCode, SlpCode, GroupNum, TrnspCode, Address, Address2, ShipToCode, PayToCode, DocCur,
    DocRate, DocTotal, VatSum, U_TRC_PONm, U_TRC_ConsSt, U_TRC_ASNT, U_TRC_3PL) VALUES
    (2, 1002, 1, 'O', '2026-12-11', '2026-12-18', '2026-12-11', '2026-12-11', 1415, 'C30000', 'Summit Outdoor Supply',
     'SUM-88812', 3, 2, 2, 2, 'Main Street 22' || char(13) || 'Bend OR 97701', 'Main Street 22' || char(13) || 'Bend OR 97701',
     'Bend Store', 'Bend Store', 'USD', 1, 501.48, 0, 'SUM-88812', '0007', 'SOI', '3PLEAST');
INSERT INTO RDR1 (DocEntry, LineNum, VisOrder, LineStatus, TreeType, ItemCode, Dscription, Quantity, OpenQty, PackQty, InvQty,
    Price, PriceBefDi, LineTotal, WhsCode, ShipDate, ShipToCode, SlpCode, unitMsr, NumPerMsr, UomEntry, UomCode,
    CodeBars, TaxCode, U_TRC_LNum) VALUES
    (2, 0, 0, 'O', 'N', 'S3000', 'Handheld Scanner', 2, 2, 2, 2, 226.8, 226.8, 453.6, '01', '2026-12-18', 'Bend Store', 2, 'EA',
     1, 1, 'EA', '012345678936', 'OR', '1'),
    (2, 1, 1, 'O', 'S', 'K4000', 'Widget Starter Kit', 1, 1, 1, 1, 47.88, 47.88, 47.88, '01', '2026-12-18', 'Bend Store', 2,
     'EA', 1, 1, 'EA', '012345678943', 'OR', '2'),
    (2, 2, 2, 'O', 'I', 'A1000', 'Widget Standard', 2, 2, 2, 2, 0, 0, 0, '01', '2026-12-18', 'Bend Store', 2, 'EA', 1, 1, 'EA',
     '012345678905', 'OR', '3'),
    (2, 3, 3, 'O', 'I', 'A1001', 'Widget Deluxe', 1, 1, 1, 1, 0, 0, 0, '01', '2026-12-18', 'Bend Store', 2, 'EA', 1, 1, 'EA',
     '012345678912', 'OR', '4');
INSERT INTO RDR12 (DocEntry, StreetS, StreetNoS, CityS, ZipCodeS, CountyS, StateS, CountryS, Address2S, StreetB,
    StreetNoB, CityB, ZipCodeB, CountyB, StateB, CountryB) VALUES
    (2, 'Main Street', '22', 'Bend', '97701', 'Deschutes', 'OR', 'US', 'Back entrance', 'Main Street', '22', 'Bend', '97701',
     'Deschutes', 'OR', 'US');

-- Sales order 1003: closed, delivered by delivery 2001 and invoiced by A/R invoice 3001
INSERT INTO ORDR (DocEntry, DocNum, Series, DocStatus, DocDate, DocDueDate, TaxDate, CreateDate, CardCode, CardName,
    NumAtCard, SlpCode, TrnspCode, Address2, ShipToCode, PayToCode, DocCur, DocRate, DocTotal, U_TRC_PONm, U_TRC_ConsSt,
    U_TRC_ASNT, U_TRC_3PL) VALUES
    (3, 1003, 1, 'C', '2026-12-01', '2026-12-04', '2026-12-01', '2026-12-01', 'C40000', 'Harbor Retail Tacoma', 'PO-4650',
     1, 1, 'Pacific Avenue 900' || char(13) || 'Tacoma WA 98402', 'Store 57', 'Head Office', 'USD', 1, 110.07, 'PO-4650',
     '0057', 'SOIP', '3PLWEST');
INSERT INTO RDR1 (DocEntry, LineNum, VisOrder, LineStatus, ItemCode, Dscription, Quantity, OpenQty, Price, PriceBefDi,
    LineTotal, WhsCode, ShipDate, TargetType, unitMsr, NumPerMsr, UomEntry, UomCode, TaxCode, U_TRC_LNum) VALUES
    (3, 0, 0, 'C', 'A1000', 'Widget Standard', 5, 0, 11.25, 11.25, 56.25, '01', '2026-12-04', 15, 'EA', 1, 1, 'EA', 'WA', '1'),
    (3, 1, 1, 'C', 'B2000', 'Deck Paint Cedar 1 gal', 2, 0, 26.91, 26.91, 53.82, '01', '2026-12-04', 15, 'EA', 1, 1, 'EA',
     'WA', '2');
INSERT INTO RDR12 (DocEntry, StreetS, StreetNoS, CityS, ZipCodeS, CountyS, StateS, CountryS) VALUES
    (3, 'Pacific Avenue', '900', 'Tacoma', '98402', 'Pierce', 'WA', 'US');
INSERT INTO ODLN (DocEntry, DocNum, Series, DocStatus, DocDate, DocDueDate, TaxDate, CreateDate, DocTime, CardCode,
    CardName, NumAtCard, SlpCode, TrnspCode, TrackNo, Address2, ShipToCode, PayToCode, DocCur, DocRate, DocTotal, Weight,
    WeightUnit, U_TRC_DocLookupID, U_TRC_PONm, U_TRC_ConsSt, U_TRC_ASNT, U_TRC_3PL, U_TRC_BOL, U_TRC_SCAC) VALUES
    (1, 2001, 3, 'C', '2026-12-03', '2026-12-04', '2026-12-03', '2026-12-03', 1610, 'C40000', 'Harbor Retail Tacoma',
     'PO-4650', 1, 1, '1Z999AA10123456784', 'Pacific Avenue 900' || char(13) || 'Tacoma WA 98402', 'Store 57',
     'Head Office', 'USD', 1, 110.07, 4.2, 2, 'b3c1f0a2-5d7e-4c11-9a3e-2f1d0c9b8a01', 'PO-4650', '0057', 'SOIP', '3PLWEST',
     'BOL-77120', 'UPSN');
INSERT INTO DLN1 (DocEntry, LineNum, VisOrder, LineStatus, ItemCode, Dscription, Quantity, OpenQty, Price, PriceBefDi,
    LineTotal, WhsCode, ShipDate, BaseType, BaseEntry, BaseLine, BaseRef, BaseDocNum, BaseCard, TargetType, unitMsr,
    NumPerMsr, UomEntry, UomCode, TaxCode, U_TRC_LNum, U_TRC_TRACK_SOI) VALUES
    (1, 0, 0, 'C', 'A1000', 'Widget Standard', 5, 0, 11.25, 11.25, 56.25, '01', '2026-12-03', 17, 3, 0, '1003', 1003,
     'C40000', 13, 'EA', 1, 1, 'EA', 'WA', '1', NULL),
    (1, 1, 1, 'C', 'B2000', 'Deck Paint Cedar 1 gal', 2, 0, 26.91, 26.91, 53.82, '01', '2026-12-03', 17, 3, 1, '1003', 1003,
     'C40000', 13, 'EA', 1, 1, 'EA', 'WA', '2', NULL);
INSERT INTO DLN12 (DocEntry, StreetS, StreetNoS, CityS, ZipCodeS, CountyS, StateS, CountryS, StreetB, StreetNoB, BlockB,
    CityB, ZipCodeB, CountyB, StateB, CountryB) VALUES
    (1, 'Pacific Avenue', '900', 'Tacoma', '98402', 'Pierce', 'WA', 'US', 'Pike Street', '1500', 'Floor 4', 'Seattle', '98101',
     'King', 'WA', 'US');
INSERT INTO DLN7 (DocEntry, PackageNum, PackageTyp, Weight, WeightUnit, U_TRC_TRACK, U_TRC_UCC, U_TRC_CARTONCT) VALUES
    (1, 1, 'Carton', 4.2, 2, '1Z999AA10123456784', '00106141410000000019', '1');
INSERT INTO DLN8 (DocEntry, PackageNum, ItemCode, Quantity, UomEntry) VALUES (1, 1, 'A1000', 5, 1), (1, 1, 'B2000', 2, 1);
INSERT INTO OINV (DocEntry, DocNum, Series, DocStatus, DocType, DocDate, DocDueDate, TaxDate, CreateDate, CardCode,
    CardName, NumAtCard, SlpCode, GroupNum, TrnspCode, Address, Address2, ShipToCode, PayToCode, DocCur, DocRate,
    DocTotal, VatSum, U_TRC_DocLookupID, U_TRC_PONm, U_TRC_ConsSt, U_TRC_ASNT, U_TRC_3PL) VALUES
    (1, 3001, 4, 'O', 'I', '2026-12-05', '2027-01-04', '2026-12-05', '2026-12-05', 'C40000', 'Harbor Retail Tacoma',
     'PO-4650', 1, 2, 1, 'Pike Street 1500' || char(13) || 'Floor 4' || char(13) || 'Seattle WA 98101',
     'Pacific Avenue 900' || char(13) || 'Tacoma WA 98402', 'Store 57', 'Head Office', 'USD', 1, 117.22, 7.15,
     '6d0e2b44-1c9a-4f7b-8e55-0a3b2c1d4e02', 'PO-4650', '0057', 'SOIP', '3PLWEST');
INSERT INTO INV1 (DocEntry, LineNum, VisOrder, LineStatus, ItemCode, Dscription, Quantity, OpenQty, Price, PriceBefDi,
    PriceAfVAT, LineTotal, WhsCode, ShipDate, BaseType, BaseEntry, BaseLine, BaseRef, BaseDocNum, BaseCard, unitMsr,
    NumPerMsr, UomEntry, UomCode, VatPrcnt, VatGroup, VatSum, TaxCode, U_TRC_LNum) VALUES
    (1, 0, 0, 'O', 'A1000', 'Widget Standard', 5, 5, 11.25, 11.25, 11.98, 56.25, '01', '2026-12-03', 15, 1, 0, '2001', 2001,
     'C40000', 'EA', 1, 1, 'EA', 6.5, 'WA', 3.66, 'WA', '1'),
    (1, 1, 1, 'O', 'B2000', 'Deck Paint Cedar 1 gal', 2, 2, 26.91, 26.91, 28.66, 53.82, '01', '2026-12-03', 15, 1, 1, '2001',
     2001, 'C40000', 'EA', 1, 1, 'EA', 6.5, 'WA', 3.49, 'WA', '2');
INSERT INTO INV12 (DocEntry, StreetS, StreetNoS, CityS, ZipCodeS, StateS, CountryS, StreetB, StreetNoB, BlockB, CityB,
    ZipCodeB, StateB, CountryB) VALUES
    (1, 'Pacific Avenue', '900', 'Tacoma', '98402', 'WA', 'US', 'Pike Street', '1500', 'Floor 4', 'Seattle', '98101', 'WA', 'US');

-- A/R credit memo 4001: one widget returned from invoice 3001
INSERT INTO ORIN (DocEntry, DocNum, Series, DocStatus, DocDate, DocDueDate, TaxDate, CreateDate, CardCode, CardName,
    NumAtCard, SlpCode, ShipToCode, PayToCode, Comments, DocCur, DocRate, DocTotal, VatSum, U_TRC_PONm, U_TRC_ConsSt,
    U_TRC_ASNT) VALUES
    (1, 4001, 5, 'O', '2026-12-09', '2026-12-09', '2026-12-09', '2026-12-09', 'C40000', 'Harbor Retail Tacoma', 'RMA-311',
     1, 'Store 57', 'Head Office', 'Damaged in transit', 'USD', 1, 11.98, 0.73, 'PO-4650', '0057', 'SOIP');
INSERT INTO RIN1 (DocEntry, LineNum, VisOrder, LineStatus, ItemCode, Dscription, Quantity, OpenQty, Price, PriceBefDi,
    LineTotal, WhsCode, BaseType, BaseEntry, BaseLine, BaseRef, BaseDocNum, BaseCard, unitMsr, UomEntry, UomCode, VatPrcnt,
    VatGroup, VatSum, TaxCode) VALUES
    (1, 0, 0, 'O', 'A1000', 'Widget Standard', 1, 1, 11.25, 11.25, 11.25, '01', 13, 1, 0, '3001', 3001, 'C40000', 'EA', 1,
     'EA', 6.5, 'WA', 0.73, 'WA');
INSERT INTO RIN12 (DocEntry, StreetS, StreetNoS, CityS, ZipCodeS, StateS, CountryS) VALUES
    (1, 'Pacific Avenue', '900', 'Tacoma', '98402', 'WA', 'US');

-- Purchase order 5001: open, two widgets from Acme
INSERT INTO OPOR (DocEntry, DocNum, Series, DocStatus, DocDate, DocDueDate, TaxDate, CreateDate, CardCode, CardName,
    NumAtCard, CntctCode, Address, ShipToCode, Comments, DocCur, DocRate, DocTotal, U_TRC_PONm, U_TRC_ASNT) VALUES
    (1, 5001, 6, 'O', '2026-12-07', '2026-12-21', '2026-12-07', '2026-12-07', 'V10000', 'Acme Components Ltd.', 'AC-SO-7781',
     5, 'Innovation Way 75' || char(13) || 'San Jose CA 95134', 'General Warehouse', 'Restock before year end', 'USD', 1,
     480, '5001', 'SOIP');
INSERT INTO POR1 (DocEntry, LineNum, VisOrder, LineStatus, ItemCode, Dscription, Quantity, OpenQty, Price, PriceBefDi,
    LineTotal, WhsCode, ShipDate, unitMsr, NumPerMsr, UomEntry, UomCode, VendorNum, TaxCode) VALUES
    (1, 0, 0, 'O', 'A1000', 'Widget Standard', 50, 50, 6, 6, 300, '01', '2026-12-21', 'EA', 1, 1, 'EA', 'ACM-W100', 'EX'),
    (1, 1, 1, 'O', 'A1001', 'Widget Deluxe', 20, 20, 9, 9, 180, '01', '2026-12-21', 'EA', 1, 1, 'EA', 'ACM-W200', 'EX');
INSERT INTO POR12 (DocEntry, StreetS, StreetNoS, BuildingS, CityS, ZipCodeS, StateS, CountryS, StreetB, StreetNoB, CityB,
    ZipCodeB, StateB, CountryB) VALUES
    (1, 'Industrial Way', '2400', 'Building A', 'Portland', '97217', 'OR', 'US', 'Harbor Drive', '100', 'Portland', '97201',
     'OR', 'US');
INSERT INTO POR10 (DocEntry, LineSeq, AftLineNum, LineType, LineText) VALUES (1, 0, 1, 'T', 'Ship on one pallet');

-- Transfer request 6001: open, from warehouse 01 to 02, on pick list 1
INSERT INTO OWTQ (DocEntry, DocNum, Series, DocStatus, DocDate, DocDueDate, TaxDate, CreateDate, Filler, ToWhsCode,
    CardCode, CardName, Address, ShipToCode, CntctCode, SlpCode, JrnlMemo, PickRmrk, Comments, U_TRC_3PL) VALUES
    (1, 6001, 9, 'O', '2026-12-12', '2026-12-16', '2026-12-12', '2026-12-12', '01', '02', 'C20000', 'Harbor Retail Inc.',
     'Airport Way S 5600' || char(13) || 'Seattle WA 98108', 'DC North', 1, 1, 'Inventory Transfer Request',
     'Pick before noon', 'Restock Seattle', '3PLWEST');
INSERT INTO WTQ1 (DocEntry, LineNum, VisOrder, LineStatus, ItemCode, Dscription, Quantity, OpenQty, WhsCode, FromWhsCod,
    ShipDate, PickIdNo, unitMsr, UomEntry, UomCode, OcrCode2) VALUES
    (1, 0, 0, 'O', 'A1000', 'Widget Standard', 8, 8, '02', '01', '2026-12-16', 1, 'EA', 1, 'EA', 'RETAIL'),
    (1, 1, 1, 'O', 'B2000', 'Deck Paint Cedar 1 gal', 3, 3, '02', '01', '2026-12-16', 1, 'EA', 1, 'EA', 'RETAIL');
INSERT INTO WTQ12 (DocEntry, StreetS, StreetNoS, CityS, ZipCodeS, StateS, CountryS) VALUES
    (1, 'Airport Way S', '5600', 'Seattle', '98108', 'WA', 'US');

-- Pick list 1 for the transfer request, pick list 2 for sales order 1001 (released, not yet picked)
INSERT INTO OPKL (AbsEntry, Name, OwnerCode, OwnerName, PickDate, Remarks, Status, U_TRC_UDF1) VALUES
    (1, 'Transfer 6001', 2, 'Warehouse Picker', '2026-12-13', 'Transfer to Seattle', 'R', NULL),
    (2, 'Order 1001', 2, 'Warehouse Picker', '2026-12-14', 'Harbor Retail Store 42', 'R', 'HOLIDAY');
INSERT INTO PKL1 (AbsEntry, PickEntry, OrderEntry, OrderLine, BaseObject, RelQtty, PickQtty, PickStatus) VALUES
    (1, 0, 1, 0, 1250000001, 8, 0, 'R'), (1, 1, 1, 1, 1250000001, 3, 0, 'R'),
    (2, 0, 1, 0, 17, 12, 0, 'R'), (2, 1, 1, 1, 17, 4, 0, 'R');
INSERT INTO PKL2 (AbsEntry, PickEntry, ItemCode, SnBEntry, BinAbs, AllowNeg, RelQtty, PickQtty) VALUES
    (2, 1, 'B2000', 1, NULL, 'N', 4, 0);

-- Draft sales order 1: an EDI order waiting for approval
INSERT INTO ODRF (DocEntry, DocNum, ObjType, Series, DocStatus, Confirmed, DocDate, DocDueDate, TaxDate, CreateDate,
    CardCode, CardName, NumAtCard, SlpCode, ShipToCode, PayToCode, Comments, DocCur, DocRate, DocTotal, U_TRC_DocLookupID,
    U_TRC_PONm, U_TRC_ConsSt, U_TRC_ASNT, U_TRC_3PL) VALUES
    (1, 1, 17, 11, 'O', 'N', '2026-12-13', '2026-12-22', '2026-12-13', '2026-12-13', 'C20000', 'Harbor Retail Inc.', 'PO-4800',
     1, 'DC North', 'Head Office', 'Held for price check', 'USD', 1, 49.95, '0f5a7c3e-8b21-4d6a-b9e4-7c2d1e0f3a04', 'PO-4800',
     '0100', 'SOPI', '3PLWEST');
INSERT INTO DRF1 (DocEntry, LineNum, VisOrder, ObjType, LineStatus, ItemCode, Dscription, Quantity, OpenQty, Price,
    PriceBefDi, LineTotal, WhsCode, ShipDate, unitMsr, UomEntry, UomCode, TaxCode, U_TRC_LNum) VALUES
    (1, 0, 0, 17, 'O', 'A1001', 'Widget Deluxe', 3, 3, 16.65, 16.65, 49.95, '01', '2026-12-22', 'EA', 1, 'EA', 'EX', '1');
INSERT INTO DRF12 (DocEntry, ObjectType, StreetS, StreetNoS, BlockS, CityS, ZipCodeS, StateS, CountryS) VALUES
    (1, 17, 'Valley Highway', '8800', 'Dock 12', 'Kent', '98032', 'WA', 'US');

-- Washington sales tax (the invoice lines' tax code WA) and a bin in warehouse 01 that pick list 2 picks the widgets from
INSERT INTO OSTT (AbsId, Name) VALUES (1, 'State');
INSERT INTO OSTA (Code, Type, Name, Rate) VALUES ('WA', 1, 'Washington State', 6.5);
INSERT INTO STC1 (STCCode, STACode, STAType, EfctivRate) VALUES ('WA', 'WA', 1, 6.5);
INSERT INTO OBIN (AbsEntry, WhsCode, BinCode) VALUES (1, '01', '01-A-01');
INSERT INTO OIBQ (AbsEntry, ItemCode, BinAbs, WhsCode, OnHandQty, Freezed) VALUES (1, 'A1000', 1, '01', 240, 'N');
INSERT INTO PKL2 (AbsEntry, PickEntry, ItemCode, SnBEntry, BinAbs, AllowNeg, RelQtty, PickQtty) VALUES (2, 0, 'A1000', 0, 1, 'N', 12, 0);
