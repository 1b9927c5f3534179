-- Stand-in for SAP Business One's DI API: the company database schema (SQLite).
-- Company.Connect runs this file, then the company's backup script (<CompanyDB>.sql, the data),
-- when it restores a company database. Only CREATE TABLE statements belong here.
-- It holds the tables and columns that the plug-in's SQL and the stand-in's business objects use, with
-- the plug-in's user fields (U_TRC_...). Amounts and quantities are REAL, keys and codes INTEGER where the SQL
-- compares them as numbers, Y/N flags NOT NULL with SAP's default, dates are stored as text 'YYYY-MM-DD'
-- (the list filters compare DocDueDate with such a text for equality). Every document family has the same
-- columns, so one document reader or writer serves them all.

-- ===== Company and administration =====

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
    ItmCommUse CHAR(1) DEFAULT 'N',
    UniqSerNum CHAR(1) NOT NULL DEFAULT 'N' -- serial numbers unique: 'N' not, 'M' by manufacturer serial number
);

-- ADM1: the company's address (joined to OADM on Code)
CREATE TABLE ADM1 (
    Code INTEGER PRIMARY KEY, Street NVARCHAR(100), StreetNo NVARCHAR(100), Block NVARCHAR(100),
    Building NVARCHAR(254), City NVARCHAR(100), ZipCode NVARCHAR(20), County NVARCHAR(100), Country NVARCHAR(3)
);

-- OUSR: users
CREATE TABLE OUSR (
    USERID INTEGER PRIMARY KEY, USER_CODE NVARCHAR(25), U_NAME NVARCHAR(155), PASSWORD NVARCHAR(254)
);

-- OSLP: sales employees
CREATE TABLE OSLP (
    SlpCode INTEGER PRIMARY KEY, SlpName NVARCHAR(155), Commission REAL
);

-- NNM1: numbering series (SeriesType 'B' for business partners, 'D' for documents)
CREATE TABLE NNM1 (
    Series INTEGER PRIMARY KEY, SeriesName NVARCHAR(8), ObjectCode INTEGER NOT NULL, SeriesType NVARCHAR(1),
    InitialNum INTEGER, NextNumber INTEGER, LastNum INTEGER, NumSize INTEGER, BeginStr NVARCHAR(20),
    EndStr NVARCHAR(20), IsManual CHAR(1) NOT NULL DEFAULT 'N'
);

-- NNM2: each user's default series per object
CREATE TABLE NNM2 (
    ObjectCode INTEGER NOT NULL, Series INTEGER, UserSign INTEGER NOT NULL, PRIMARY KEY (ObjectCode, UserSign)
);

-- ONNM: the default series per object
CREATE TABLE ONNM (
    ObjectCode INTEGER PRIMARY KEY, DfltSeries INTEGER
);

-- OBPL: branches
CREATE TABLE OBPL (
    BPLId INTEGER PRIMARY KEY, BPLName NVARCHAR(100)
);

-- OACT: G/L accounts (ActId is the account's number without separators)
CREATE TABLE OACT (
    AcctCode NVARCHAR(15) PRIMARY KEY, AcctName NVARCHAR(100), ActId NVARCHAR(15)
);

-- OCRY: countries
CREATE TABLE OCRY (
    Code NVARCHAR(3) PRIMARY KEY, Name NVARCHAR(100)
);

-- OSHP: shipping types
CREATE TABLE OSHP (
    TrnspCode INTEGER PRIMARY KEY, TrnspName NVARCHAR(40)
);

-- CUFD: user-defined fields (AliasID without the U_ prefix, Dflt the default value)
CREATE TABLE CUFD (
    TableID NVARCHAR(20) NOT NULL, FieldID INTEGER NOT NULL, AliasID NVARCHAR(50), Descr NVARCHAR(30),
    Dflt NVARCHAR(254), PRIMARY KEY (TableID, FieldID)
);

-- OSTC: tax codes
CREATE TABLE OSTC (
    Code NVARCHAR(8) PRIMARY KEY, Name NVARCHAR(30), Rate REAL
);

-- OVTG: tax groups
CREATE TABLE OVTG (
    Code NVARCHAR(8) PRIMARY KEY, Name NVARCHAR(30), Rate REAL, Category NVARCHAR(1), TaxRegion NVARCHAR(8),
    TaxType NVARCHAR(8), TaxCtgr NVARCHAR(8)
);

-- OSTA: sales tax authorities
CREATE TABLE OSTA (
    Code NVARCHAR(8) NOT NULL, Type INTEGER NOT NULL, Name NVARCHAR(30), Rate REAL, PRIMARY KEY (Code, Type)
);

-- OSTT: sales tax authority types
CREATE TABLE OSTT (
    AbsId INTEGER PRIMARY KEY, Name NVARCHAR(50)
);

-- STC1: the authorities that make up a tax code
CREATE TABLE STC1 (
    STCCode NVARCHAR(8) NOT NULL, STACode NVARCHAR(8) NOT NULL, STAType INTEGER NOT NULL, EfctivRate REAL,
    PRIMARY KEY (STCCode, STACode, STAType)
);

-- ===== Business partners =====

-- OCRD: business partners (CardType 'C' customer, 'S' vendor; FatherCard the consolidator; QryGroup<n> property n)
CREATE TABLE OCRD (
    CardCode NVARCHAR(15) PRIMARY KEY, CardName NVARCHAR(100), CardType CHAR(1) NOT NULL DEFAULT 'C',
    FatherCard NVARCHAR(15), Series INTEGER, Password NVARCHAR(32), Phone1 NVARCHAR(20), Phone2 NVARCHAR(20),
    Fax NVARCHAR(20), E_Mail NVARCHAR(100), CntctPrsn NVARCHAR(90), AddID NVARCHAR(64), ListNum INTEGER,
    SlpCode INTEGER, Commission REAL, frozenFor CHAR(1) NOT NULL DEFAULT 'N', Address NVARCHAR(100),
    StreetNo NVARCHAR(100), Block NVARCHAR(100), Building NVARCHAR(254), City NVARCHAR(100), ZipCode NVARCHAR(20),
    County NVARCHAR(100), State1 NVARCHAR(3), Country NVARCHAR(3), ShipToDef NVARCHAR(50), AddrType NVARCHAR(100),
    MailAddres NVARCHAR(100), MailStrNo NVARCHAR(100), MailBlock NVARCHAR(100), MailBuildi NVARCHAR(254),
    MailCity NVARCHAR(100), MailZipCod NVARCHAR(20), MailCounty NVARCHAR(100), State2 NVARCHAR(3),
    MailCountr NVARCHAR(3), BillToDef NVARCHAR(50), MailAddrTy NVARCHAR(100), QryGroup1 CHAR(1) DEFAULT 'N',
    QryGroup2 CHAR(1) DEFAULT 'N', QryGroup3 CHAR(1) DEFAULT 'N', QryGroup4 CHAR(1) DEFAULT 'N',
    QryGroup5 CHAR(1) DEFAULT 'N', QryGroup6 CHAR(1) DEFAULT 'N', QryGroup7 CHAR(1) DEFAULT 'N',
    QryGroup8 CHAR(1) DEFAULT 'N', QryGroup9 CHAR(1) DEFAULT 'N', QryGroup10 CHAR(1) DEFAULT 'N',
    QryGroup11 CHAR(1) DEFAULT 'N', QryGroup12 CHAR(1) DEFAULT 'N', QryGroup13 CHAR(1) DEFAULT 'N',
    QryGroup14 CHAR(1) DEFAULT 'N', QryGroup15 CHAR(1) DEFAULT 'N', QryGroup16 CHAR(1) DEFAULT 'N',
    QryGroup17 CHAR(1) DEFAULT 'N', QryGroup18 CHAR(1) DEFAULT 'N', QryGroup19 CHAR(1) DEFAULT 'N',
    QryGroup20 CHAR(1) DEFAULT 'N', QryGroup21 CHAR(1) DEFAULT 'N', QryGroup22 CHAR(1) DEFAULT 'N',
    QryGroup23 CHAR(1) DEFAULT 'N', QryGroup24 CHAR(1) DEFAULT 'N', QryGroup25 CHAR(1) DEFAULT 'N',
    QryGroup26 CHAR(1) DEFAULT 'N', QryGroup27 CHAR(1) DEFAULT 'N', QryGroup28 CHAR(1) DEFAULT 'N',
    QryGroup29 CHAR(1) DEFAULT 'N', QryGroup30 CHAR(1) DEFAULT 'N', QryGroup31 CHAR(1) DEFAULT 'N',
    QryGroup32 CHAR(1) DEFAULT 'N', QryGroup33 CHAR(1) DEFAULT 'N', QryGroup34 CHAR(1) DEFAULT 'N',
    QryGroup35 CHAR(1) DEFAULT 'N', QryGroup36 CHAR(1) DEFAULT 'N', QryGroup37 CHAR(1) DEFAULT 'N',
    QryGroup38 CHAR(1) DEFAULT 'N', QryGroup39 CHAR(1) DEFAULT 'N', QryGroup40 CHAR(1) DEFAULT 'N',
    QryGroup41 CHAR(1) DEFAULT 'N', QryGroup42 CHAR(1) DEFAULT 'N', QryGroup43 CHAR(1) DEFAULT 'N',
    QryGroup44 CHAR(1) DEFAULT 'N', QryGroup45 CHAR(1) DEFAULT 'N', QryGroup46 CHAR(1) DEFAULT 'N',
    QryGroup47 CHAR(1) DEFAULT 'N', QryGroup48 CHAR(1) DEFAULT 'N', QryGroup49 CHAR(1) DEFAULT 'N',
    QryGroup50 CHAR(1) DEFAULT 'N', QryGroup51 CHAR(1) DEFAULT 'N', QryGroup52 CHAR(1) DEFAULT 'N',
    QryGroup53 CHAR(1) DEFAULT 'N', QryGroup54 CHAR(1) DEFAULT 'N', QryGroup55 CHAR(1) DEFAULT 'N',
    QryGroup56 CHAR(1) DEFAULT 'N', QryGroup57 CHAR(1) DEFAULT 'N', QryGroup58 CHAR(1) DEFAULT 'N',
    QryGroup59 CHAR(1) DEFAULT 'N', QryGroup60 CHAR(1) DEFAULT 'N', QryGroup61 CHAR(1) DEFAULT 'N',
    QryGroup62 CHAR(1) DEFAULT 'N', QryGroup63 CHAR(1) DEFAULT 'N', QryGroup64 CHAR(1) DEFAULT 'N'
);

-- CRD1: business partner addresses (AdresType 'B' bill-to, 'S' ship-to; Address is the address name)
CREATE TABLE CRD1 (
    CardCode NVARCHAR(15) NOT NULL, Address NVARCHAR(50) NOT NULL, AdresType NVARCHAR(1) NOT NULL, LineNum INTEGER,
    Street NVARCHAR(100), StreetNo NVARCHAR(100), Block NVARCHAR(100), Building NVARCHAR(254), City NVARCHAR(100),
    ZipCode NVARCHAR(20), County NVARCHAR(100), State NVARCHAR(3), Country NVARCHAR(3), Address2 NVARCHAR(50),
    Address3 NVARCHAR(50), GlblLocNum NVARCHAR(50), PRIMARY KEY (CardCode, Address, AdresType)
);

-- OCPR: business partner contact persons
CREATE TABLE OCPR (
    CntctCode INTEGER PRIMARY KEY, CardCode NVARCHAR(15) NOT NULL, Name NVARCHAR(50), FirstName NVARCHAR(50),
    LastName NVARCHAR(50), E_MailL NVARCHAR(100), Tel1 NVARCHAR(20)
);

-- OOAT: blanket agreements
CREATE TABLE OOAT (
    AbsID INTEGER PRIMARY KEY, BpCode NVARCHAR(15), StartDate DATETIME COLLATE SAPDATE, EndDate DATETIME COLLATE SAPDATE, SignDate DATETIME COLLATE SAPDATE,
    Status CHAR(1) NOT NULL DEFAULT 'A', U_TRC_AgreementNo NVARCHAR(50)
);

-- OAT1: blanket agreement item lines
CREATE TABLE OAT1 (
    AgrNo INTEGER NOT NULL, AgrLineNum INTEGER NOT NULL, ItemCode NVARCHAR(50), PlanQty REAL, UnitPrice REAL,
    PRIMARY KEY (AgrNo, AgrLineNum)
);

-- @TRC_PARTNERCONFIG: user table: the trading partner name of each customer
CREATE TABLE "@TRC_PARTNERCONFIG" (
    Code NVARCHAR(50) PRIMARY KEY, Name NVARCHAR(100), U_PrtnrNme NVARCHAR(100), U_CardCode NVARCHAR(15)
);

-- @TRC_PARTNERDATA: user table: packing types per trading partner
CREATE TABLE "@TRC_PARTNERDATA" (
    Code NVARCHAR(50) PRIMARY KEY, Name NVARCHAR(100), U_PrtnrNme NVARCHAR(100), U_PackType NVARCHAR(30),
    U_AutoPackType NVARCHAR(30)
);

-- @PRIVARA_CONFIGVALUES: user table: the add-on's settings (U_PrmName 'DBVersion')
CREATE TABLE "@PRIVARA_CONFIGVALUES" (
    Code NVARCHAR(50) PRIMARY KEY, Name NVARCHAR(100), U_PrmName NVARCHAR(50), U_PrmValue NVARCHAR(254)
);

-- ===== Items, prices and stock =====

-- OITM: items (ItemType 'I' item, 'L' labor, 'T' travel; CardCode the preferred vendor; UpdateTS/CreateTS as HHMMSS)
CREATE TABLE OITM (
    ItemCode NVARCHAR(50) PRIMARY KEY, ItemName NVARCHAR(100), ItemType CHAR(1) NOT NULL DEFAULT 'I',
    ItmsGrpCod INTEGER, CodeBars NVARCHAR(254), InvntItem CHAR(1) NOT NULL DEFAULT 'Y',
    SellItem CHAR(1) NOT NULL DEFAULT 'Y', PrchseItem CHAR(1) NOT NULL DEFAULT 'Y',
    ManBtchNum CHAR(1) NOT NULL DEFAULT 'N', ManSerNum CHAR(1) NOT NULL DEFAULT 'N',
    TreeType CHAR(1) NOT NULL DEFAULT 'N', frozenFor CHAR(1) NOT NULL DEFAULT 'N', DfltWH NVARCHAR(8),
    CardCode NVARCHAR(15), SuppCatNum NVARCHAR(50), InvntryUom NVARCHAR(100), SalUnitMsr NVARCHAR(100),
    NumInSale REAL NOT NULL DEFAULT 1, SalPackMsr NVARCHAR(100), SalPackUn REAL, NumInBuy REAL NOT NULL DEFAULT 1,
    PurPackMsr NVARCHAR(100), PurPackUn REAL, LastPurPrc REAL, LstEvlPric REAL, CommisPcnt REAL, BWght1Unit INTEGER,
    SVolume REAL, SVolUnit INTEGER, CreateDate DATETIME COLLATE SAPDATE, CreateTS INTEGER, UpdateDate DATETIME COLLATE SAPDATE, UpdateTS INTEGER,
    U_TRC_ItemMasterUDF NVARCHAR(1)
);

-- OITB: item groups
CREATE TABLE OITB (
    ItmsGrpCod INTEGER PRIMARY KEY, ItmsGrpNam NVARCHAR(20)
);

-- OWGT: weight units
CREATE TABLE OWGT (
    UnitCode INTEGER PRIMARY KEY, UnitName NVARCHAR(20), UnitDisply NVARCHAR(20)
);

-- OUOM: units of measure
CREATE TABLE OUOM (
    UomEntry INTEGER PRIMARY KEY, UomCode NVARCHAR(20), UomName NVARCHAR(100)
);

-- OPLN: price lists (BASE_NUM the list it is based on)
CREATE TABLE OPLN (
    ListNum INTEGER PRIMARY KEY, ListName NVARCHAR(32), BASE_NUM INTEGER, Factor REAL NOT NULL DEFAULT 1
);

-- ITM1: item prices per price list
CREATE TABLE ITM1 (
    ItemCode NVARCHAR(50) NOT NULL, PriceList INTEGER NOT NULL, Price REAL, Currency NVARCHAR(3),
    PRIMARY KEY (ItemCode, PriceList)
);

-- ITM9: item prices per price list and unit of measure
CREATE TABLE ITM9 (
    ItemCode NVARCHAR(50) NOT NULL, PriceList INTEGER NOT NULL, UomEntry INTEGER NOT NULL, Price REAL,
    Currency NVARCHAR(3), PRIMARY KEY (ItemCode, PriceList, UomEntry)
);

-- OSPP: special prices for business partners
CREATE TABLE OSPP (
    ItemCode NVARCHAR(50) NOT NULL, CardCode NVARCHAR(15) NOT NULL, ListNum INTEGER, Price REAL,
    Currency NVARCHAR(3), Discount REAL, PRIMARY KEY (ItemCode, CardCode)
);

-- OBCD: item barcodes
CREATE TABLE OBCD (
    BcdEntry INTEGER PRIMARY KEY, ItemCode NVARCHAR(50) NOT NULL, BcdCode NVARCHAR(254), BcdName NVARCHAR(254),
    UomEntry INTEGER
);

-- OSCN: business partner catalog numbers (Substitute is the partner's number for the item)
CREATE TABLE OSCN (
    ItemCode NVARCHAR(50) NOT NULL, CardCode NVARCHAR(15) NOT NULL, Substitute NVARCHAR(50),
    PRIMARY KEY (ItemCode, CardCode)
);

-- OITT: bills of materials (TreeType 'S' sales, 'P' production, 'A' assembly, 'T' template)
CREATE TABLE OITT (
    Code NVARCHAR(50) PRIMARY KEY, TreeType CHAR(1) NOT NULL DEFAULT 'S', Qauntity REAL NOT NULL DEFAULT 1,
    ToWH NVARCHAR(8), PriceList INTEGER
);

-- ITT1: bill of materials components (Type 4 item)
CREATE TABLE ITT1 (
    Father NVARCHAR(50) NOT NULL, ChildNum INTEGER NOT NULL, VisOrder INTEGER, Code NVARCHAR(50), Quantity REAL,
    Warehouse NVARCHAR(8), Price REAL, Currency NVARCHAR(3), Type INTEGER NOT NULL DEFAULT 4,
    PRIMARY KEY (Father, ChildNum)
);

-- OLCT: locations
CREATE TABLE OLCT (
    Code INTEGER PRIMARY KEY, Location NVARCHAR(100)
);

-- OWHS: warehouses (Location is an OLCT code)
CREATE TABLE OWHS (
    WhsCode NVARCHAR(8) PRIMARY KEY, WhsName NVARCHAR(100), Street NVARCHAR(100), StreetNo NVARCHAR(100),
    Block NVARCHAR(100), Building NVARCHAR(254), City NVARCHAR(100), ZipCode NVARCHAR(20), County NVARCHAR(100),
    State NVARCHAR(3), Country NVARCHAR(3), Address2 NVARCHAR(50), Address3 NVARCHAR(50), Location INTEGER,
    DropShip CHAR(1) NOT NULL DEFAULT 'N', Inactive CHAR(1) NOT NULL DEFAULT 'N',
    BinActivat CHAR(1) NOT NULL DEFAULT 'N'
);

-- OITW: item stock per warehouse
CREATE TABLE OITW (
    ItemCode NVARCHAR(50) NOT NULL, WhsCode NVARCHAR(8) NOT NULL, OnHand REAL NOT NULL DEFAULT 0,
    IsCommited REAL NOT NULL DEFAULT 0, OnOrder REAL NOT NULL DEFAULT 0, PRIMARY KEY (ItemCode, WhsCode)
);

-- OINM: inventory postings (the catalog's last purchase and last evaluated prices)
CREATE TABLE OINM (
    TransNum INTEGER PRIMARY KEY, ItemCode NVARCHAR(50) NOT NULL, DocDate DATETIME COLLATE SAPDATE, Warehouse NVARCHAR(8),
    OpenQty REAL, OpenValue REAL
);

-- ===== Serial numbers, batches and bins =====

-- OSRN: serial numbers (AbsEntry, or ItemCode and SysNumber, identify one)
CREATE TABLE OSRN (
    AbsEntry INTEGER PRIMARY KEY, ItemCode NVARCHAR(50) NOT NULL, SysNumber INTEGER NOT NULL,
    DistNumber NVARCHAR(36), MnfSerial NVARCHAR(36), LotNumber NVARCHAR(36), ExpDate DATETIME COLLATE SAPDATE, InDate DATETIME COLLATE SAPDATE
);

-- OSRI: serial number status (Status 0 available)
CREATE TABLE OSRI (
    ItemCode NVARCHAR(50) NOT NULL, SysSerial INTEGER NOT NULL, Status INTEGER NOT NULL DEFAULT 0,
    PRIMARY KEY (ItemCode, SysSerial)
);

-- OBTN: batches
CREATE TABLE OBTN (
    AbsEntry INTEGER PRIMARY KEY, ItemCode NVARCHAR(50) NOT NULL, SysNumber INTEGER NOT NULL,
    DistNumber NVARCHAR(36), MnfSerial NVARCHAR(36), LotNumber NVARCHAR(36), ExpDate DATETIME COLLATE SAPDATE, InDate DATETIME COLLATE SAPDATE
);

-- OITL: serial and batch transaction log (DocType/ApplyType the document's object type; StockEff 1 stock, 2 allocation)
CREATE TABLE OITL (
    LogEntry INTEGER PRIMARY KEY, ItemCode NVARCHAR(50) NOT NULL, DocEntry INTEGER, DocLine INTEGER, DocNum INTEGER,
    DocType INTEGER, ApplyEntry INTEGER, ApplyLine INTEGER, ApplyType INTEGER, StockEff INTEGER, LocCode NVARCHAR(8),
    DocQty REAL
);

-- ITL1: the serial numbers and batches of each log entry (MdAbsEntry is OSRN/OBTN AbsEntry)
CREATE TABLE ITL1 (
    LogEntry INTEGER NOT NULL, ItemCode NVARCHAR(50) NOT NULL, MdAbsEntry INTEGER NOT NULL, SysNumber INTEGER,
    Quantity REAL NOT NULL DEFAULT 0, AllocQty REAL NOT NULL DEFAULT 0, PRIMARY KEY (LogEntry, MdAbsEntry)
);

-- OBIN: bin locations
CREATE TABLE OBIN (
    AbsEntry INTEGER PRIMARY KEY, WhsCode NVARCHAR(8) NOT NULL, BinCode NVARCHAR(228)
);

-- OIBQ: item stock per bin
CREATE TABLE OIBQ (
    AbsEntry INTEGER PRIMARY KEY, ItemCode NVARCHAR(50) NOT NULL, BinAbs INTEGER NOT NULL, WhsCode NVARCHAR(8),
    OnHandQty REAL NOT NULL DEFAULT 0, Freezed CHAR(1) NOT NULL DEFAULT 'N'
);

-- OSBQ: serial number stock per bin
CREATE TABLE OSBQ (
    AbsEntry INTEGER PRIMARY KEY, ItemCode NVARCHAR(50) NOT NULL, BinAbs INTEGER NOT NULL, SnBMDAbs INTEGER NOT NULL,
    WhsCode NVARCHAR(8), OnHandQty REAL NOT NULL DEFAULT 0
);

-- OBBQ: batch stock per bin
CREATE TABLE OBBQ (
    AbsEntry INTEGER PRIMARY KEY, ItemCode NVARCHAR(50) NOT NULL, BinAbs INTEGER NOT NULL, SnBMDAbs INTEGER NOT NULL,
    WhsCode NVARCHAR(8), OnHandQty REAL NOT NULL DEFAULT 0
);

-- ===== Pick lists =====

-- OPKL: pick lists (Status 'R' released, 'Y' picked, 'P' partially picked, 'D' partially delivered, 'C' closed)
CREATE TABLE OPKL (
    AbsEntry INTEGER PRIMARY KEY, ObjType INTEGER NOT NULL DEFAULT 156, Name NVARCHAR(155), OwnerCode INTEGER,
    OwnerName NVARCHAR(155), PickDate DATETIME COLLATE SAPDATE, Remarks NVARCHAR(254), Status CHAR(1) NOT NULL DEFAULT 'R',
    U_TRC_UDF1 NVARCHAR(100), U_TRC_UDF2 NVARCHAR(100), U_TRC_UDF3 NVARCHAR(100), U_TRC_UDF8 NVARCHAR(100)
);

-- PKL1: pick list lines (BaseObject 17 sales order, 1250000001 transfer request; OrderLine the base LineNum)
CREATE TABLE PKL1 (
    AbsEntry INTEGER NOT NULL, PickEntry INTEGER NOT NULL, OrderEntry INTEGER, OrderLine INTEGER,
    BaseObject INTEGER NOT NULL DEFAULT 17, RelQtty REAL, PickQtty REAL, PickStatus CHAR(1) NOT NULL DEFAULT 'R',
    PRIMARY KEY (AbsEntry, PickEntry)
);

-- PKL2: pick list bin and serial/batch allocations (SnBEntry 0 for plain items)
CREATE TABLE PKL2 (
    AbsEntry INTEGER NOT NULL, PickEntry INTEGER NOT NULL, ItemCode NVARCHAR(50),
    SnBEntry INTEGER NOT NULL DEFAULT 0, BinAbs INTEGER, AllowNeg CHAR(1) NOT NULL DEFAULT 'N', RelQtty REAL,
    PickQtty REAL
);

-- ===== Documents =====
-- Each family: header, lines (1), address extension (12), header expenses (3), line expenses (2),
-- packages (7), package items (8) and special lines (10). ObjType defaults to the family's object type.

-- ORDR: sales orders
CREATE TABLE ORDR (
    DocEntry INTEGER PRIMARY KEY, DocNum INTEGER, ObjType INTEGER NOT NULL DEFAULT 17, Series INTEGER,
    Handwrtten CHAR(1) NOT NULL DEFAULT 'N', DocType CHAR(1) NOT NULL DEFAULT 'I',
    DocStatus CHAR(1) NOT NULL DEFAULT 'O', CANCELED CHAR(1) NOT NULL DEFAULT 'N',
    Printed CHAR(1) NOT NULL DEFAULT 'N', Confirmed CHAR(1) NOT NULL DEFAULT 'Y', DocDate DATETIME COLLATE SAPDATE,
    DocDueDate DATETIME COLLATE SAPDATE, TaxDate DATETIME COLLATE SAPDATE, ReqDate DATETIME COLLATE SAPDATE, CancelDate DATETIME COLLATE SAPDATE, CreateDate DATETIME COLLATE SAPDATE,
    DocTime INTEGER, CardCode NVARCHAR(15), CardName NVARCHAR(100), NumAtCard NVARCHAR(100), CntctCode INTEGER,
    SlpCode INTEGER, GroupNum INTEGER, TrnspCode INTEGER, TrackNo NVARCHAR(30), Address NVARCHAR(254),
    Address2 NVARCHAR(254), ShipToCode NVARCHAR(50), PayToCode NVARCHAR(50), Comments NVARCHAR(254),
    JrnlMemo NVARCHAR(50), Ref1 NVARCHAR(11), Ref2 NVARCHAR(11), Filler NVARCHAR(8), ToWhsCode NVARCHAR(8),
    Pick CHAR(1) NOT NULL DEFAULT 'N', PickRmrk NVARCHAR(254), OriginType CHAR(1) NOT NULL DEFAULT 'M',
    Segment INTEGER, DocCur NVARCHAR(3), DocRate REAL, CurSource NVARCHAR(1), DocTotal REAL, DocTotalFC REAL,
    VatPercent REAL, VatSum REAL, VatSumFC REAL, VatSumSy REAL, DiscPrcnt REAL, DiscSum REAL, DiscSumFC REAL,
    DiscSumSy REAL, TotalExpns REAL, TotalExpFC REAL, TotalExpSC REAL, Volume REAL, VolUnit INTEGER, Weight REAL,
    WeightUnit INTEGER, BPLId INTEGER, BPLName NVARCHAR(100), VATRegNum NVARCHAR(32), U_TRC_DocLookupID NVARCHAR(50),
    U_TRC_PONm NVARCHAR(50), U_TRC_ConsSt NVARCHAR(50), U_TRC_StAb NVARCHAR(50), U_TRC_ASNT NVARCHAR(30),
    U_TRC_3PL NVARCHAR(50), U_TRC_NOEDI NVARCHAR(1), U_TRC_BOL NVARCHAR(50), U_TRC_PkTy NVARCHAR(30),
    U_TRC_APkTp NVARCHAR(30), U_TRC_SCAC NVARCHAR(30), U_TRC_CrPr NVARCHAR(50), U_TRC_EDDt NVARCHAR(30),
    U_TRC_Rtng NVARCHAR(100), U_TRC_STTp NVARCHAR(30), U_TRC_GWGU NVARCHAR(30), U_TRC_CrTr NVARCHAR(30),
    U_TRC_TrIn NVARCHAR(100), U_TRC_VdrN NVARCHAR(50), U_TRC_TrMt NVARCHAR(30), U_TRC_PrGp NVARCHAR(30),
    U_TRC_Stat NVARCHAR(30), U_TRC_TmSh NVARCHAR(30), U_TRC_UDF1 NVARCHAR(100), U_TRC_UDF2 NVARCHAR(100),
    U_TRC_UDF3 NVARCHAR(100), U_TRC_UDF8 NVARCHAR(100)
);

-- RDR1: lines of ORDR
CREATE TABLE RDR1 (
    DocEntry INTEGER NOT NULL, LineNum INTEGER NOT NULL, VisOrder INTEGER, ObjType INTEGER NOT NULL DEFAULT 17,
    LineStatus CHAR(1) NOT NULL DEFAULT 'O', TreeType CHAR(1) NOT NULL DEFAULT 'N', ItemCode NVARCHAR(50),
    Dscription NVARCHAR(100), Quantity REAL, OpenQty REAL, InvQty REAL, DelivrdQty REAL, PackQty REAL, Price REAL,
    PriceBefDi REAL, PriceAfVAT REAL, Rate REAL, DiscPrcnt REAL, LineTotal REAL, Commission REAL,
    WhsCode NVARCHAR(8), FromWhsCod NVARCHAR(8), ShipDate DATETIME COLLATE SAPDATE, ActDelDate DATETIME COLLATE SAPDATE, ShipToCode NVARCHAR(50),
    TrnsCode INTEGER, SlpCode INTEGER, BaseType INTEGER, BaseEntry INTEGER, BaseLine INTEGER, BaseRef NVARCHAR(16),
    BaseDocNum INTEGER, BaseCard NVARCHAR(15), TargetType INTEGER, PickIdNo INTEGER, PoTrgEntry INTEGER,
    PoTrgNum INTEGER, PoLineNum INTEGER, PcDocType INTEGER, AgrNo INTEGER, AgrLnNum INTEGER, unitMsr NVARCHAR(100),
    NumPerMsr REAL, UomEntry INTEGER, UomEntry2 INTEGER, UomCode NVARCHAR(20), UomCode2 NVARCHAR(20),
    SubCatNum NVARCHAR(50), VendorNum NVARCHAR(50), SerialNum NVARCHAR(17), CodeBars NVARCHAR(254),
    FreeTxt NVARCHAR(100), BlockNum NVARCHAR(100), BackOrdr CHAR(1) NOT NULL DEFAULT 'Y', OcrCode NVARCHAR(8),
    OcrCode2 NVARCHAR(8), OcrCode3 NVARCHAR(8), OcrCode4 NVARCHAR(8), OcrCode5 NVARCHAR(8), CogsOcrCod NVARCHAR(8),
    CogsOcrCo2 NVARCHAR(8), CogsOcrCo3 NVARCHAR(8), CogsOcrCo4 NVARCHAR(8), CogsOcrCo5 NVARCHAR(8),
    Project NVARCHAR(20), VatPrcnt REAL, VatGroup NVARCHAR(8), VatSum REAL, VatSumFrgn REAL, VatSumSy REAL,
    DedVatSum REAL, DedVatSumF REAL, DedVatSumS REAL, TaxCode NVARCHAR(8), TaxStatus CHAR(1) NOT NULL DEFAULT 'Y',
    TaxType CHAR(1) NOT NULL DEFAULT 'Y', DeferrTax CHAR(1) NOT NULL DEFAULT 'N',
    TaxOnly CHAR(1) NOT NULL DEFAULT 'N', PostTax CHAR(1) NOT NULL DEFAULT 'Y',
    TaxRelev CHAR(1) NOT NULL DEFAULT 'Y', ItmTaxType NVARCHAR(8), TaxPerUnit REAL, TotInclTax REAL, TaxDistSum REAL,
    TaxDistSFC REAL, TaxDistSSC REAL, Factor1 REAL, Factor2 REAL, Factor3 REAL, Factor4 REAL, Height1 REAL,
    Hght1Unit INTEGER, Height2 REAL, Hght2Unit INTEGER, Width1 REAL, Wdth1Unit INTEGER, Width2 REAL,
    Wdth2Unit INTEGER, Length1 REAL, Len1Unit INTEGER, length2 REAL, Len2Unit INTEGER, Volume REAL, VolUnit INTEGER,
    Weight1 REAL, Wght1Unit INTEGER, Weight2 REAL, Wght2Unit INTEGER, U_TRC_LNum NVARCHAR(20),
    U_TRC_TRACK_SOI NVARCHAR(100), U_TRC_PkSz NVARCHAR(30), U_TRC_PUOM NVARCHAR(30), U_TRC_InPk NVARCHAR(30),
    PRIMARY KEY (DocEntry, LineNum)
);

-- RDR12: ship-to (S) and bill-to (B) address of ORDR
CREATE TABLE RDR12 (
    DocEntry INTEGER PRIMARY KEY, ObjectType INTEGER NOT NULL DEFAULT 17, StreetS NVARCHAR(100),
    StreetNoS NVARCHAR(100), BlockS NVARCHAR(100), BuildingS NVARCHAR(254), CityS NVARCHAR(100),
    ZipCodeS NVARCHAR(20), CountyS NVARCHAR(100), StateS NVARCHAR(3), CountryS NVARCHAR(3), Address2S NVARCHAR(50),
    Address3S NVARCHAR(50), GlbLocNumS NVARCHAR(50), StreetB NVARCHAR(100), StreetNoB NVARCHAR(100),
    BlockB NVARCHAR(100), BuildingB NVARCHAR(254), CityB NVARCHAR(100), ZipCodeB NVARCHAR(20), CountyB NVARCHAR(100),
    StateB NVARCHAR(3), CountryB NVARCHAR(3), Address2B NVARCHAR(50), Address3B NVARCHAR(50),
    GlbLocNumB NVARCHAR(50)
);

-- RDR3: header freight and expenses of ORDR
CREATE TABLE RDR3 (
    DocEntry INTEGER NOT NULL, LineNum INTEGER NOT NULL, ObjType INTEGER NOT NULL DEFAULT 17, ExpnsCode INTEGER,
    Comments NVARCHAR(254), TaxCode NVARCHAR(8), DistrbMthd CHAR(1) NOT NULL DEFAULT 'N',
    Status CHAR(1) NOT NULL DEFAULT 'O', LineTotal REAL, TotalFrgn REAL NOT NULL DEFAULT 0, BaseType INTEGER, BaseAbsEnt INTEGER,
    BaseLnNum INTEGER, PRIMARY KEY (DocEntry, LineNum)
);

-- RDR2: line expenses of ORDR (LineNum the document line, GroupNum the expense row)
CREATE TABLE RDR2 (
    DocEntry INTEGER NOT NULL, LineNum INTEGER NOT NULL, GroupNum INTEGER NOT NULL,
    ObjType INTEGER NOT NULL DEFAULT 17, ExpnsCode INTEGER, TaxCode NVARCHAR(8), Status CHAR(1) NOT NULL DEFAULT 'O',
    LineTotal REAL, TotalFrgn REAL NOT NULL DEFAULT 0, BaseType INTEGER, BaseAbsEnt INTEGER, BaseLnNum INTEGER, BaseGroup INTEGER,
    PRIMARY KEY (DocEntry, LineNum, GroupNum)
);

-- RDR7: packages of ORDR
CREATE TABLE RDR7 (
    DocEntry INTEGER NOT NULL, PackageNum INTEGER NOT NULL, ObjType INTEGER NOT NULL DEFAULT 17,
    PackageTyp NVARCHAR(30), Weight REAL, WeightUnit INTEGER, U_TRC_TRACK NVARCHAR(100), U_TRC_UCC NVARCHAR(50),
    U_TRC_CARTONCT NVARCHAR(20), U_TRC_PalletID NVARCHAR(50), U_PRIVARA_PalletID NVARCHAR(50),
    PRIMARY KEY (DocEntry, PackageNum)
);

-- RDR8: items in the packages of ORDR
CREATE TABLE RDR8 (
    DocEntry INTEGER NOT NULL, PackageNum INTEGER NOT NULL, ObjType INTEGER NOT NULL DEFAULT 17,
    ItemCode NVARCHAR(50), Quantity REAL, UomEntry INTEGER
);

-- RDR10: text and subtotal lines of ORDR (AftLineNum the VisOrder they follow)
CREATE TABLE RDR10 (
    DocEntry INTEGER NOT NULL, LineSeq INTEGER NOT NULL, ObjType INTEGER NOT NULL DEFAULT 17, AftLineNum INTEGER,
    LineType CHAR(1) NOT NULL DEFAULT 'T', LineText NVARCHAR(4000), PRIMARY KEY (DocEntry, LineSeq)
);

-- OQUT: sales quotations
CREATE TABLE OQUT (
    DocEntry INTEGER PRIMARY KEY, DocNum INTEGER, ObjType INTEGER NOT NULL DEFAULT 23, Series INTEGER,
    Handwrtten CHAR(1) NOT NULL DEFAULT 'N', DocType CHAR(1) NOT NULL DEFAULT 'I',
    DocStatus CHAR(1) NOT NULL DEFAULT 'O', CANCELED CHAR(1) NOT NULL DEFAULT 'N',
    Printed CHAR(1) NOT NULL DEFAULT 'N', Confirmed CHAR(1) NOT NULL DEFAULT 'Y', DocDate DATETIME COLLATE SAPDATE,
    DocDueDate DATETIME COLLATE SAPDATE, TaxDate DATETIME COLLATE SAPDATE, ReqDate DATETIME COLLATE SAPDATE, CancelDate DATETIME COLLATE SAPDATE, CreateDate DATETIME COLLATE SAPDATE,
    DocTime INTEGER, CardCode NVARCHAR(15), CardName NVARCHAR(100), NumAtCard NVARCHAR(100), CntctCode INTEGER,
    SlpCode INTEGER, GroupNum INTEGER, TrnspCode INTEGER, TrackNo NVARCHAR(30), Address NVARCHAR(254),
    Address2 NVARCHAR(254), ShipToCode NVARCHAR(50), PayToCode NVARCHAR(50), Comments NVARCHAR(254),
    JrnlMemo NVARCHAR(50), Ref1 NVARCHAR(11), Ref2 NVARCHAR(11), Filler NVARCHAR(8), ToWhsCode NVARCHAR(8),
    Pick CHAR(1) NOT NULL DEFAULT 'N', PickRmrk NVARCHAR(254), OriginType CHAR(1) NOT NULL DEFAULT 'M',
    Segment INTEGER, DocCur NVARCHAR(3), DocRate REAL, CurSource NVARCHAR(1), DocTotal REAL, DocTotalFC REAL,
    VatPercent REAL, VatSum REAL, VatSumFC REAL, VatSumSy REAL, DiscPrcnt REAL, DiscSum REAL, DiscSumFC REAL,
    DiscSumSy REAL, TotalExpns REAL, TotalExpFC REAL, TotalExpSC REAL, Volume REAL, VolUnit INTEGER, Weight REAL,
    WeightUnit INTEGER, BPLId INTEGER, BPLName NVARCHAR(100), VATRegNum NVARCHAR(32), U_TRC_DocLookupID NVARCHAR(50),
    U_TRC_PONm NVARCHAR(50), U_TRC_ConsSt NVARCHAR(50), U_TRC_StAb NVARCHAR(50), U_TRC_ASNT NVARCHAR(30),
    U_TRC_3PL NVARCHAR(50), U_TRC_NOEDI NVARCHAR(1), U_TRC_BOL NVARCHAR(50), U_TRC_PkTy NVARCHAR(30),
    U_TRC_APkTp NVARCHAR(30), U_TRC_SCAC NVARCHAR(30), U_TRC_CrPr NVARCHAR(50), U_TRC_EDDt NVARCHAR(30),
    U_TRC_Rtng NVARCHAR(100), U_TRC_STTp NVARCHAR(30), U_TRC_GWGU NVARCHAR(30), U_TRC_CrTr NVARCHAR(30),
    U_TRC_TrIn NVARCHAR(100), U_TRC_VdrN NVARCHAR(50), U_TRC_TrMt NVARCHAR(30), U_TRC_PrGp NVARCHAR(30),
    U_TRC_Stat NVARCHAR(30), U_TRC_TmSh NVARCHAR(30), U_TRC_UDF1 NVARCHAR(100), U_TRC_UDF2 NVARCHAR(100),
    U_TRC_UDF3 NVARCHAR(100), U_TRC_UDF8 NVARCHAR(100)
);

-- QUT1: lines of OQUT
CREATE TABLE QUT1 (
    DocEntry INTEGER NOT NULL, LineNum INTEGER NOT NULL, VisOrder INTEGER, ObjType INTEGER NOT NULL DEFAULT 23,
    LineStatus CHAR(1) NOT NULL DEFAULT 'O', TreeType CHAR(1) NOT NULL DEFAULT 'N', ItemCode NVARCHAR(50),
    Dscription NVARCHAR(100), Quantity REAL, OpenQty REAL, InvQty REAL, DelivrdQty REAL, PackQty REAL, Price REAL,
    PriceBefDi REAL, PriceAfVAT REAL, Rate REAL, DiscPrcnt REAL, LineTotal REAL, Commission REAL,
    WhsCode NVARCHAR(8), FromWhsCod NVARCHAR(8), ShipDate DATETIME COLLATE SAPDATE, ActDelDate DATETIME COLLATE SAPDATE, ShipToCode NVARCHAR(50),
    TrnsCode INTEGER, SlpCode INTEGER, BaseType INTEGER, BaseEntry INTEGER, BaseLine INTEGER, BaseRef NVARCHAR(16),
    BaseDocNum INTEGER, BaseCard NVARCHAR(15), TargetType INTEGER, PickIdNo INTEGER, PoTrgEntry INTEGER,
    PoTrgNum INTEGER, PoLineNum INTEGER, PcDocType INTEGER, AgrNo INTEGER, AgrLnNum INTEGER, unitMsr NVARCHAR(100),
    NumPerMsr REAL, UomEntry INTEGER, UomEntry2 INTEGER, UomCode NVARCHAR(20), UomCode2 NVARCHAR(20),
    SubCatNum NVARCHAR(50), VendorNum NVARCHAR(50), SerialNum NVARCHAR(17), CodeBars NVARCHAR(254),
    FreeTxt NVARCHAR(100), BlockNum NVARCHAR(100), BackOrdr CHAR(1) NOT NULL DEFAULT 'Y', OcrCode NVARCHAR(8),
    OcrCode2 NVARCHAR(8), OcrCode3 NVARCHAR(8), OcrCode4 NVARCHAR(8), OcrCode5 NVARCHAR(8), CogsOcrCod NVARCHAR(8),
    CogsOcrCo2 NVARCHAR(8), CogsOcrCo3 NVARCHAR(8), CogsOcrCo4 NVARCHAR(8), CogsOcrCo5 NVARCHAR(8),
    Project NVARCHAR(20), VatPrcnt REAL, VatGroup NVARCHAR(8), VatSum REAL, VatSumFrgn REAL, VatSumSy REAL,
    DedVatSum REAL, DedVatSumF REAL, DedVatSumS REAL, TaxCode NVARCHAR(8), TaxStatus CHAR(1) NOT NULL DEFAULT 'Y',
    TaxType CHAR(1) NOT NULL DEFAULT 'Y', DeferrTax CHAR(1) NOT NULL DEFAULT 'N',
    TaxOnly CHAR(1) NOT NULL DEFAULT 'N', PostTax CHAR(1) NOT NULL DEFAULT 'Y',
    TaxRelev CHAR(1) NOT NULL DEFAULT 'Y', ItmTaxType NVARCHAR(8), TaxPerUnit REAL, TotInclTax REAL, TaxDistSum REAL,
    TaxDistSFC REAL, TaxDistSSC REAL, Factor1 REAL, Factor2 REAL, Factor3 REAL, Factor4 REAL, Height1 REAL,
    Hght1Unit INTEGER, Height2 REAL, Hght2Unit INTEGER, Width1 REAL, Wdth1Unit INTEGER, Width2 REAL,
    Wdth2Unit INTEGER, Length1 REAL, Len1Unit INTEGER, length2 REAL, Len2Unit INTEGER, Volume REAL, VolUnit INTEGER,
    Weight1 REAL, Wght1Unit INTEGER, Weight2 REAL, Wght2Unit INTEGER, U_TRC_LNum NVARCHAR(20),
    U_TRC_TRACK_SOI NVARCHAR(100), U_TRC_PkSz NVARCHAR(30), U_TRC_PUOM NVARCHAR(30), U_TRC_InPk NVARCHAR(30),
    PRIMARY KEY (DocEntry, LineNum)
);

-- QUT12: ship-to (S) and bill-to (B) address of OQUT
CREATE TABLE QUT12 (
    DocEntry INTEGER PRIMARY KEY, ObjectType INTEGER NOT NULL DEFAULT 23, StreetS NVARCHAR(100),
    StreetNoS NVARCHAR(100), BlockS NVARCHAR(100), BuildingS NVARCHAR(254), CityS NVARCHAR(100),
    ZipCodeS NVARCHAR(20), CountyS NVARCHAR(100), StateS NVARCHAR(3), CountryS NVARCHAR(3), Address2S NVARCHAR(50),
    Address3S NVARCHAR(50), GlbLocNumS NVARCHAR(50), StreetB NVARCHAR(100), StreetNoB NVARCHAR(100),
    BlockB NVARCHAR(100), BuildingB NVARCHAR(254), CityB NVARCHAR(100), ZipCodeB NVARCHAR(20), CountyB NVARCHAR(100),
    StateB NVARCHAR(3), CountryB NVARCHAR(3), Address2B NVARCHAR(50), Address3B NVARCHAR(50),
    GlbLocNumB NVARCHAR(50)
);

-- QUT3: header freight and expenses of OQUT
CREATE TABLE QUT3 (
    DocEntry INTEGER NOT NULL, LineNum INTEGER NOT NULL, ObjType INTEGER NOT NULL DEFAULT 23, ExpnsCode INTEGER,
    Comments NVARCHAR(254), TaxCode NVARCHAR(8), DistrbMthd CHAR(1) NOT NULL DEFAULT 'N',
    Status CHAR(1) NOT NULL DEFAULT 'O', LineTotal REAL, TotalFrgn REAL NOT NULL DEFAULT 0, BaseType INTEGER, BaseAbsEnt INTEGER,
    BaseLnNum INTEGER, PRIMARY KEY (DocEntry, LineNum)
);

-- QUT2: line expenses of OQUT (LineNum the document line, GroupNum the expense row)
CREATE TABLE QUT2 (
    DocEntry INTEGER NOT NULL, LineNum INTEGER NOT NULL, GroupNum INTEGER NOT NULL,
    ObjType INTEGER NOT NULL DEFAULT 23, ExpnsCode INTEGER, TaxCode NVARCHAR(8), Status CHAR(1) NOT NULL DEFAULT 'O',
    LineTotal REAL, TotalFrgn REAL NOT NULL DEFAULT 0, BaseType INTEGER, BaseAbsEnt INTEGER, BaseLnNum INTEGER, BaseGroup INTEGER,
    PRIMARY KEY (DocEntry, LineNum, GroupNum)
);

-- QUT7: packages of OQUT
CREATE TABLE QUT7 (
    DocEntry INTEGER NOT NULL, PackageNum INTEGER NOT NULL, ObjType INTEGER NOT NULL DEFAULT 23,
    PackageTyp NVARCHAR(30), Weight REAL, WeightUnit INTEGER, U_TRC_TRACK NVARCHAR(100), U_TRC_UCC NVARCHAR(50),
    U_TRC_CARTONCT NVARCHAR(20), U_TRC_PalletID NVARCHAR(50), U_PRIVARA_PalletID NVARCHAR(50),
    PRIMARY KEY (DocEntry, PackageNum)
);

-- QUT8: items in the packages of OQUT
CREATE TABLE QUT8 (
    DocEntry INTEGER NOT NULL, PackageNum INTEGER NOT NULL, ObjType INTEGER NOT NULL DEFAULT 23,
    ItemCode NVARCHAR(50), Quantity REAL, UomEntry INTEGER
);

-- QUT10: text and subtotal lines of OQUT (AftLineNum the VisOrder they follow)
CREATE TABLE QUT10 (
    DocEntry INTEGER NOT NULL, LineSeq INTEGER NOT NULL, ObjType INTEGER NOT NULL DEFAULT 23, AftLineNum INTEGER,
    LineType CHAR(1) NOT NULL DEFAULT 'T', LineText NVARCHAR(4000), PRIMARY KEY (DocEntry, LineSeq)
);

-- ODLN: deliveries
CREATE TABLE ODLN (
    DocEntry INTEGER PRIMARY KEY, DocNum INTEGER, ObjType INTEGER NOT NULL DEFAULT 15, Series INTEGER,
    Handwrtten CHAR(1) NOT NULL DEFAULT 'N', DocType CHAR(1) NOT NULL DEFAULT 'I',
    DocStatus CHAR(1) NOT NULL DEFAULT 'O', CANCELED CHAR(1) NOT NULL DEFAULT 'N',
    Printed CHAR(1) NOT NULL DEFAULT 'N', Confirmed CHAR(1) NOT NULL DEFAULT 'Y', DocDate DATETIME COLLATE SAPDATE,
    DocDueDate DATETIME COLLATE SAPDATE, TaxDate DATETIME COLLATE SAPDATE, ReqDate DATETIME COLLATE SAPDATE, CancelDate DATETIME COLLATE SAPDATE, CreateDate DATETIME COLLATE SAPDATE,
    DocTime INTEGER, CardCode NVARCHAR(15), CardName NVARCHAR(100), NumAtCard NVARCHAR(100), CntctCode INTEGER,
    SlpCode INTEGER, GroupNum INTEGER, TrnspCode INTEGER, TrackNo NVARCHAR(30), Address NVARCHAR(254),
    Address2 NVARCHAR(254), ShipToCode NVARCHAR(50), PayToCode NVARCHAR(50), Comments NVARCHAR(254),
    JrnlMemo NVARCHAR(50), Ref1 NVARCHAR(11), Ref2 NVARCHAR(11), Filler NVARCHAR(8), ToWhsCode NVARCHAR(8),
    Pick CHAR(1) NOT NULL DEFAULT 'N', PickRmrk NVARCHAR(254), OriginType CHAR(1) NOT NULL DEFAULT 'M',
    Segment INTEGER, DocCur NVARCHAR(3), DocRate REAL, CurSource NVARCHAR(1), DocTotal REAL, DocTotalFC REAL,
    VatPercent REAL, VatSum REAL, VatSumFC REAL, VatSumSy REAL, DiscPrcnt REAL, DiscSum REAL, DiscSumFC REAL,
    DiscSumSy REAL, TotalExpns REAL, TotalExpFC REAL, TotalExpSC REAL, Volume REAL, VolUnit INTEGER, Weight REAL,
    WeightUnit INTEGER, BPLId INTEGER, BPLName NVARCHAR(100), VATRegNum NVARCHAR(32), U_TRC_DocLookupID NVARCHAR(50),
    U_TRC_PONm NVARCHAR(50), U_TRC_ConsSt NVARCHAR(50), U_TRC_StAb NVARCHAR(50), U_TRC_ASNT NVARCHAR(30),
    U_TRC_3PL NVARCHAR(50), U_TRC_NOEDI NVARCHAR(1), U_TRC_BOL NVARCHAR(50), U_TRC_PkTy NVARCHAR(30),
    U_TRC_APkTp NVARCHAR(30), U_TRC_SCAC NVARCHAR(30), U_TRC_CrPr NVARCHAR(50), U_TRC_EDDt NVARCHAR(30),
    U_TRC_Rtng NVARCHAR(100), U_TRC_STTp NVARCHAR(30), U_TRC_GWGU NVARCHAR(30), U_TRC_CrTr NVARCHAR(30),
    U_TRC_TrIn NVARCHAR(100), U_TRC_VdrN NVARCHAR(50), U_TRC_TrMt NVARCHAR(30), U_TRC_PrGp NVARCHAR(30),
    U_TRC_Stat NVARCHAR(30), U_TRC_TmSh NVARCHAR(30), U_TRC_UDF1 NVARCHAR(100), U_TRC_UDF2 NVARCHAR(100),
    U_TRC_UDF3 NVARCHAR(100), U_TRC_UDF8 NVARCHAR(100)
);

-- DLN1: lines of ODLN
CREATE TABLE DLN1 (
    DocEntry INTEGER NOT NULL, LineNum INTEGER NOT NULL, VisOrder INTEGER, ObjType INTEGER NOT NULL DEFAULT 15,
    LineStatus CHAR(1) NOT NULL DEFAULT 'O', TreeType CHAR(1) NOT NULL DEFAULT 'N', ItemCode NVARCHAR(50),
    Dscription NVARCHAR(100), Quantity REAL, OpenQty REAL, InvQty REAL, DelivrdQty REAL, PackQty REAL, Price REAL,
    PriceBefDi REAL, PriceAfVAT REAL, Rate REAL, DiscPrcnt REAL, LineTotal REAL, Commission REAL,
    WhsCode NVARCHAR(8), FromWhsCod NVARCHAR(8), ShipDate DATETIME COLLATE SAPDATE, ActDelDate DATETIME COLLATE SAPDATE, ShipToCode NVARCHAR(50),
    TrnsCode INTEGER, SlpCode INTEGER, BaseType INTEGER, BaseEntry INTEGER, BaseLine INTEGER, BaseRef NVARCHAR(16),
    BaseDocNum INTEGER, BaseCard NVARCHAR(15), TargetType INTEGER, PickIdNo INTEGER, PoTrgEntry INTEGER,
    PoTrgNum INTEGER, PoLineNum INTEGER, PcDocType INTEGER, AgrNo INTEGER, AgrLnNum INTEGER, unitMsr NVARCHAR(100),
    NumPerMsr REAL, UomEntry INTEGER, UomEntry2 INTEGER, UomCode NVARCHAR(20), UomCode2 NVARCHAR(20),
    SubCatNum NVARCHAR(50), VendorNum NVARCHAR(50), SerialNum NVARCHAR(17), CodeBars NVARCHAR(254),
    FreeTxt NVARCHAR(100), BlockNum NVARCHAR(100), BackOrdr CHAR(1) NOT NULL DEFAULT 'Y', OcrCode NVARCHAR(8),
    OcrCode2 NVARCHAR(8), OcrCode3 NVARCHAR(8), OcrCode4 NVARCHAR(8), OcrCode5 NVARCHAR(8), CogsOcrCod NVARCHAR(8),
    CogsOcrCo2 NVARCHAR(8), CogsOcrCo3 NVARCHAR(8), CogsOcrCo4 NVARCHAR(8), CogsOcrCo5 NVARCHAR(8),
    Project NVARCHAR(20), VatPrcnt REAL, VatGroup NVARCHAR(8), VatSum REAL, VatSumFrgn REAL, VatSumSy REAL,
    DedVatSum REAL, DedVatSumF REAL, DedVatSumS REAL, TaxCode NVARCHAR(8), TaxStatus CHAR(1) NOT NULL DEFAULT 'Y',
    TaxType CHAR(1) NOT NULL DEFAULT 'Y', DeferrTax CHAR(1) NOT NULL DEFAULT 'N',
    TaxOnly CHAR(1) NOT NULL DEFAULT 'N', PostTax CHAR(1) NOT NULL DEFAULT 'Y',
    TaxRelev CHAR(1) NOT NULL DEFAULT 'Y', ItmTaxType NVARCHAR(8), TaxPerUnit REAL, TotInclTax REAL, TaxDistSum REAL,
    TaxDistSFC REAL, TaxDistSSC REAL, Factor1 REAL, Factor2 REAL, Factor3 REAL, Factor4 REAL, Height1 REAL,
    Hght1Unit INTEGER, Height2 REAL, Hght2Unit INTEGER, Width1 REAL, Wdth1Unit INTEGER, Width2 REAL,
    Wdth2Unit INTEGER, Length1 REAL, Len1Unit INTEGER, length2 REAL, Len2Unit INTEGER, Volume REAL, VolUnit INTEGER,
    Weight1 REAL, Wght1Unit INTEGER, Weight2 REAL, Wght2Unit INTEGER, U_TRC_LNum NVARCHAR(20),
    U_TRC_TRACK_SOI NVARCHAR(100), U_TRC_PkSz NVARCHAR(30), U_TRC_PUOM NVARCHAR(30), U_TRC_InPk NVARCHAR(30),
    PRIMARY KEY (DocEntry, LineNum)
);

-- DLN12: ship-to (S) and bill-to (B) address of ODLN
CREATE TABLE DLN12 (
    DocEntry INTEGER PRIMARY KEY, ObjectType INTEGER NOT NULL DEFAULT 15, StreetS NVARCHAR(100),
    StreetNoS NVARCHAR(100), BlockS NVARCHAR(100), BuildingS NVARCHAR(254), CityS NVARCHAR(100),
    ZipCodeS NVARCHAR(20), CountyS NVARCHAR(100), StateS NVARCHAR(3), CountryS NVARCHAR(3), Address2S NVARCHAR(50),
    Address3S NVARCHAR(50), GlbLocNumS NVARCHAR(50), StreetB NVARCHAR(100), StreetNoB NVARCHAR(100),
    BlockB NVARCHAR(100), BuildingB NVARCHAR(254), CityB NVARCHAR(100), ZipCodeB NVARCHAR(20), CountyB NVARCHAR(100),
    StateB NVARCHAR(3), CountryB NVARCHAR(3), Address2B NVARCHAR(50), Address3B NVARCHAR(50),
    GlbLocNumB NVARCHAR(50)
);

-- DLN3: header freight and expenses of ODLN
CREATE TABLE DLN3 (
    DocEntry INTEGER NOT NULL, LineNum INTEGER NOT NULL, ObjType INTEGER NOT NULL DEFAULT 15, ExpnsCode INTEGER,
    Comments NVARCHAR(254), TaxCode NVARCHAR(8), DistrbMthd CHAR(1) NOT NULL DEFAULT 'N',
    Status CHAR(1) NOT NULL DEFAULT 'O', LineTotal REAL, TotalFrgn REAL NOT NULL DEFAULT 0, BaseType INTEGER, BaseAbsEnt INTEGER,
    BaseLnNum INTEGER, PRIMARY KEY (DocEntry, LineNum)
);

-- DLN2: line expenses of ODLN (LineNum the document line, GroupNum the expense row)
CREATE TABLE DLN2 (
    DocEntry INTEGER NOT NULL, LineNum INTEGER NOT NULL, GroupNum INTEGER NOT NULL,
    ObjType INTEGER NOT NULL DEFAULT 15, ExpnsCode INTEGER, TaxCode NVARCHAR(8), Status CHAR(1) NOT NULL DEFAULT 'O',
    LineTotal REAL, TotalFrgn REAL NOT NULL DEFAULT 0, BaseType INTEGER, BaseAbsEnt INTEGER, BaseLnNum INTEGER, BaseGroup INTEGER,
    PRIMARY KEY (DocEntry, LineNum, GroupNum)
);

-- DLN7: packages of ODLN
CREATE TABLE DLN7 (
    DocEntry INTEGER NOT NULL, PackageNum INTEGER NOT NULL, ObjType INTEGER NOT NULL DEFAULT 15,
    PackageTyp NVARCHAR(30), Weight REAL, WeightUnit INTEGER, U_TRC_TRACK NVARCHAR(100), U_TRC_UCC NVARCHAR(50),
    U_TRC_CARTONCT NVARCHAR(20), U_TRC_PalletID NVARCHAR(50), U_PRIVARA_PalletID NVARCHAR(50),
    PRIMARY KEY (DocEntry, PackageNum)
);

-- DLN8: items in the packages of ODLN
CREATE TABLE DLN8 (
    DocEntry INTEGER NOT NULL, PackageNum INTEGER NOT NULL, ObjType INTEGER NOT NULL DEFAULT 15,
    ItemCode NVARCHAR(50), Quantity REAL, UomEntry INTEGER
);

-- DLN10: text and subtotal lines of ODLN (AftLineNum the VisOrder they follow)
CREATE TABLE DLN10 (
    DocEntry INTEGER NOT NULL, LineSeq INTEGER NOT NULL, ObjType INTEGER NOT NULL DEFAULT 15, AftLineNum INTEGER,
    LineType CHAR(1) NOT NULL DEFAULT 'T', LineText NVARCHAR(4000), PRIMARY KEY (DocEntry, LineSeq)
);

-- OINV: A/R invoices
CREATE TABLE OINV (
    DocEntry INTEGER PRIMARY KEY, DocNum INTEGER, ObjType INTEGER NOT NULL DEFAULT 13, Series INTEGER,
    Handwrtten CHAR(1) NOT NULL DEFAULT 'N', DocType CHAR(1) NOT NULL DEFAULT 'I',
    DocStatus CHAR(1) NOT NULL DEFAULT 'O', CANCELED CHAR(1) NOT NULL DEFAULT 'N',
    Printed CHAR(1) NOT NULL DEFAULT 'N', Confirmed CHAR(1) NOT NULL DEFAULT 'Y', DocDate DATETIME COLLATE SAPDATE,
    DocDueDate DATETIME COLLATE SAPDATE, TaxDate DATETIME COLLATE SAPDATE, ReqDate DATETIME COLLATE SAPDATE, CancelDate DATETIME COLLATE SAPDATE, CreateDate DATETIME COLLATE SAPDATE,
    DocTime INTEGER, CardCode NVARCHAR(15), CardName NVARCHAR(100), NumAtCard NVARCHAR(100), CntctCode INTEGER,
    SlpCode INTEGER, GroupNum INTEGER, TrnspCode INTEGER, TrackNo NVARCHAR(30), Address NVARCHAR(254),
    Address2 NVARCHAR(254), ShipToCode NVARCHAR(50), PayToCode NVARCHAR(50), Comments NVARCHAR(254),
    JrnlMemo NVARCHAR(50), Ref1 NVARCHAR(11), Ref2 NVARCHAR(11), Filler NVARCHAR(8), ToWhsCode NVARCHAR(8),
    Pick CHAR(1) NOT NULL DEFAULT 'N', PickRmrk NVARCHAR(254), OriginType CHAR(1) NOT NULL DEFAULT 'M',
    Segment INTEGER, DocCur NVARCHAR(3), DocRate REAL, CurSource NVARCHAR(1), DocTotal REAL, DocTotalFC REAL,
    VatPercent REAL, VatSum REAL, VatSumFC REAL, VatSumSy REAL, DiscPrcnt REAL, DiscSum REAL, DiscSumFC REAL,
    DiscSumSy REAL, TotalExpns REAL, TotalExpFC REAL, TotalExpSC REAL, Volume REAL, VolUnit INTEGER, Weight REAL,
    WeightUnit INTEGER, BPLId INTEGER, BPLName NVARCHAR(100), VATRegNum NVARCHAR(32), U_TRC_DocLookupID NVARCHAR(50),
    U_TRC_PONm NVARCHAR(50), U_TRC_ConsSt NVARCHAR(50), U_TRC_StAb NVARCHAR(50), U_TRC_ASNT NVARCHAR(30),
    U_TRC_3PL NVARCHAR(50), U_TRC_NOEDI NVARCHAR(1), U_TRC_BOL NVARCHAR(50), U_TRC_PkTy NVARCHAR(30),
    U_TRC_APkTp NVARCHAR(30), U_TRC_SCAC NVARCHAR(30), U_TRC_CrPr NVARCHAR(50), U_TRC_EDDt NVARCHAR(30),
    U_TRC_Rtng NVARCHAR(100), U_TRC_STTp NVARCHAR(30), U_TRC_GWGU NVARCHAR(30), U_TRC_CrTr NVARCHAR(30),
    U_TRC_TrIn NVARCHAR(100), U_TRC_VdrN NVARCHAR(50), U_TRC_TrMt NVARCHAR(30), U_TRC_PrGp NVARCHAR(30),
    U_TRC_Stat NVARCHAR(30), U_TRC_TmSh NVARCHAR(30), U_TRC_UDF1 NVARCHAR(100), U_TRC_UDF2 NVARCHAR(100),
    U_TRC_UDF3 NVARCHAR(100), U_TRC_UDF8 NVARCHAR(100)
);

-- INV1: lines of OINV
CREATE TABLE INV1 (
    DocEntry INTEGER NOT NULL, LineNum INTEGER NOT NULL, VisOrder INTEGER, ObjType INTEGER NOT NULL DEFAULT 13,
    LineStatus CHAR(1) NOT NULL DEFAULT 'O', TreeType CHAR(1) NOT NULL DEFAULT 'N', ItemCode NVARCHAR(50),
    Dscription NVARCHAR(100), Quantity REAL, OpenQty REAL, InvQty REAL, DelivrdQty REAL, PackQty REAL, Price REAL,
    PriceBefDi REAL, PriceAfVAT REAL, Rate REAL, DiscPrcnt REAL, LineTotal REAL, Commission REAL,
    WhsCode NVARCHAR(8), FromWhsCod NVARCHAR(8), ShipDate DATETIME COLLATE SAPDATE, ActDelDate DATETIME COLLATE SAPDATE, ShipToCode NVARCHAR(50),
    TrnsCode INTEGER, SlpCode INTEGER, BaseType INTEGER, BaseEntry INTEGER, BaseLine INTEGER, BaseRef NVARCHAR(16),
    BaseDocNum INTEGER, BaseCard NVARCHAR(15), TargetType INTEGER, PickIdNo INTEGER, PoTrgEntry INTEGER,
    PoTrgNum INTEGER, PoLineNum INTEGER, PcDocType INTEGER, AgrNo INTEGER, AgrLnNum INTEGER, unitMsr NVARCHAR(100),
    NumPerMsr REAL, UomEntry INTEGER, UomEntry2 INTEGER, UomCode NVARCHAR(20), UomCode2 NVARCHAR(20),
    SubCatNum NVARCHAR(50), VendorNum NVARCHAR(50), SerialNum NVARCHAR(17), CodeBars NVARCHAR(254),
    FreeTxt NVARCHAR(100), BlockNum NVARCHAR(100), BackOrdr CHAR(1) NOT NULL DEFAULT 'Y', OcrCode NVARCHAR(8),
    OcrCode2 NVARCHAR(8), OcrCode3 NVARCHAR(8), OcrCode4 NVARCHAR(8), OcrCode5 NVARCHAR(8), CogsOcrCod NVARCHAR(8),
    CogsOcrCo2 NVARCHAR(8), CogsOcrCo3 NVARCHAR(8), CogsOcrCo4 NVARCHAR(8), CogsOcrCo5 NVARCHAR(8),
    Project NVARCHAR(20), VatPrcnt REAL, VatGroup NVARCHAR(8), VatSum REAL, VatSumFrgn REAL, VatSumSy REAL,
    DedVatSum REAL, DedVatSumF REAL, DedVatSumS REAL, TaxCode NVARCHAR(8), TaxStatus CHAR(1) NOT NULL DEFAULT 'Y',
    TaxType CHAR(1) NOT NULL DEFAULT 'Y', DeferrTax CHAR(1) NOT NULL DEFAULT 'N',
    TaxOnly CHAR(1) NOT NULL DEFAULT 'N', PostTax CHAR(1) NOT NULL DEFAULT 'Y',
    TaxRelev CHAR(1) NOT NULL DEFAULT 'Y', ItmTaxType NVARCHAR(8), TaxPerUnit REAL, TotInclTax REAL, TaxDistSum REAL,
    TaxDistSFC REAL, TaxDistSSC REAL, Factor1 REAL, Factor2 REAL, Factor3 REAL, Factor4 REAL, Height1 REAL,
    Hght1Unit INTEGER, Height2 REAL, Hght2Unit INTEGER, Width1 REAL, Wdth1Unit INTEGER, Width2 REAL,
    Wdth2Unit INTEGER, Length1 REAL, Len1Unit INTEGER, length2 REAL, Len2Unit INTEGER, Volume REAL, VolUnit INTEGER,
    Weight1 REAL, Wght1Unit INTEGER, Weight2 REAL, Wght2Unit INTEGER, U_TRC_LNum NVARCHAR(20),
    U_TRC_TRACK_SOI NVARCHAR(100), U_TRC_PkSz NVARCHAR(30), U_TRC_PUOM NVARCHAR(30), U_TRC_InPk NVARCHAR(30),
    PRIMARY KEY (DocEntry, LineNum)
);

-- INV12: ship-to (S) and bill-to (B) address of OINV
CREATE TABLE INV12 (
    DocEntry INTEGER PRIMARY KEY, ObjectType INTEGER NOT NULL DEFAULT 13, StreetS NVARCHAR(100),
    StreetNoS NVARCHAR(100), BlockS NVARCHAR(100), BuildingS NVARCHAR(254), CityS NVARCHAR(100),
    ZipCodeS NVARCHAR(20), CountyS NVARCHAR(100), StateS NVARCHAR(3), CountryS NVARCHAR(3), Address2S NVARCHAR(50),
    Address3S NVARCHAR(50), GlbLocNumS NVARCHAR(50), StreetB NVARCHAR(100), StreetNoB NVARCHAR(100),
    BlockB NVARCHAR(100), BuildingB NVARCHAR(254), CityB NVARCHAR(100), ZipCodeB NVARCHAR(20), CountyB NVARCHAR(100),
    StateB NVARCHAR(3), CountryB NVARCHAR(3), Address2B NVARCHAR(50), Address3B NVARCHAR(50),
    GlbLocNumB NVARCHAR(50)
);

-- INV3: header freight and expenses of OINV
CREATE TABLE INV3 (
    DocEntry INTEGER NOT NULL, LineNum INTEGER NOT NULL, ObjType INTEGER NOT NULL DEFAULT 13, ExpnsCode INTEGER,
    Comments NVARCHAR(254), TaxCode NVARCHAR(8), DistrbMthd CHAR(1) NOT NULL DEFAULT 'N',
    Status CHAR(1) NOT NULL DEFAULT 'O', LineTotal REAL, TotalFrgn REAL NOT NULL DEFAULT 0, BaseType INTEGER, BaseAbsEnt INTEGER,
    BaseLnNum INTEGER, PRIMARY KEY (DocEntry, LineNum)
);

-- INV2: line expenses of OINV (LineNum the document line, GroupNum the expense row)
CREATE TABLE INV2 (
    DocEntry INTEGER NOT NULL, LineNum INTEGER NOT NULL, GroupNum INTEGER NOT NULL,
    ObjType INTEGER NOT NULL DEFAULT 13, ExpnsCode INTEGER, TaxCode NVARCHAR(8), Status CHAR(1) NOT NULL DEFAULT 'O',
    LineTotal REAL, TotalFrgn REAL NOT NULL DEFAULT 0, BaseType INTEGER, BaseAbsEnt INTEGER, BaseLnNum INTEGER, BaseGroup INTEGER,
    PRIMARY KEY (DocEntry, LineNum, GroupNum)
);

-- INV7: packages of OINV
CREATE TABLE INV7 (
    DocEntry INTEGER NOT NULL, PackageNum INTEGER NOT NULL, ObjType INTEGER NOT NULL DEFAULT 13,
    PackageTyp NVARCHAR(30), Weight REAL, WeightUnit INTEGER, U_TRC_TRACK NVARCHAR(100), U_TRC_UCC NVARCHAR(50),
    U_TRC_CARTONCT NVARCHAR(20), U_TRC_PalletID NVARCHAR(50), U_PRIVARA_PalletID NVARCHAR(50),
    PRIMARY KEY (DocEntry, PackageNum)
);

-- INV8: items in the packages of OINV
CREATE TABLE INV8 (
    DocEntry INTEGER NOT NULL, PackageNum INTEGER NOT NULL, ObjType INTEGER NOT NULL DEFAULT 13,
    ItemCode NVARCHAR(50), Quantity REAL, UomEntry INTEGER
);

-- INV10: text and subtotal lines of OINV (AftLineNum the VisOrder they follow)
CREATE TABLE INV10 (
    DocEntry INTEGER NOT NULL, LineSeq INTEGER NOT NULL, ObjType INTEGER NOT NULL DEFAULT 13, AftLineNum INTEGER,
    LineType CHAR(1) NOT NULL DEFAULT 'T', LineText NVARCHAR(4000), PRIMARY KEY (DocEntry, LineSeq)
);

-- ORIN: A/R credit memos
CREATE TABLE ORIN (
    DocEntry INTEGER PRIMARY KEY, DocNum INTEGER, ObjType INTEGER NOT NULL DEFAULT 14, Series INTEGER,
    Handwrtten CHAR(1) NOT NULL DEFAULT 'N', DocType CHAR(1) NOT NULL DEFAULT 'I',
    DocStatus CHAR(1) NOT NULL DEFAULT 'O', CANCELED CHAR(1) NOT NULL DEFAULT 'N',
    Printed CHAR(1) NOT NULL DEFAULT 'N', Confirmed CHAR(1) NOT NULL DEFAULT 'Y', DocDate DATETIME COLLATE SAPDATE,
    DocDueDate DATETIME COLLATE SAPDATE, TaxDate DATETIME COLLATE SAPDATE, ReqDate DATETIME COLLATE SAPDATE, CancelDate DATETIME COLLATE SAPDATE, CreateDate DATETIME COLLATE SAPDATE,
    DocTime INTEGER, CardCode NVARCHAR(15), CardName NVARCHAR(100), NumAtCard NVARCHAR(100), CntctCode INTEGER,
    SlpCode INTEGER, GroupNum INTEGER, TrnspCode INTEGER, TrackNo NVARCHAR(30), Address NVARCHAR(254),
    Address2 NVARCHAR(254), ShipToCode NVARCHAR(50), PayToCode NVARCHAR(50), Comments NVARCHAR(254),
    JrnlMemo NVARCHAR(50), Ref1 NVARCHAR(11), Ref2 NVARCHAR(11), Filler NVARCHAR(8), ToWhsCode NVARCHAR(8),
    Pick CHAR(1) NOT NULL DEFAULT 'N', PickRmrk NVARCHAR(254), OriginType CHAR(1) NOT NULL DEFAULT 'M',
    Segment INTEGER, DocCur NVARCHAR(3), DocRate REAL, CurSource NVARCHAR(1), DocTotal REAL, DocTotalFC REAL,
    VatPercent REAL, VatSum REAL, VatSumFC REAL, VatSumSy REAL, DiscPrcnt REAL, DiscSum REAL, DiscSumFC REAL,
    DiscSumSy REAL, TotalExpns REAL, TotalExpFC REAL, TotalExpSC REAL, Volume REAL, VolUnit INTEGER, Weight REAL,
    WeightUnit INTEGER, BPLId INTEGER, BPLName NVARCHAR(100), VATRegNum NVARCHAR(32), U_TRC_DocLookupID NVARCHAR(50),
    U_TRC_PONm NVARCHAR(50), U_TRC_ConsSt NVARCHAR(50), U_TRC_StAb NVARCHAR(50), U_TRC_ASNT NVARCHAR(30),
    U_TRC_3PL NVARCHAR(50), U_TRC_NOEDI NVARCHAR(1), U_TRC_BOL NVARCHAR(50), U_TRC_PkTy NVARCHAR(30),
    U_TRC_APkTp NVARCHAR(30), U_TRC_SCAC NVARCHAR(30), U_TRC_CrPr NVARCHAR(50), U_TRC_EDDt NVARCHAR(30),
    U_TRC_Rtng NVARCHAR(100), U_TRC_STTp NVARCHAR(30), U_TRC_GWGU NVARCHAR(30), U_TRC_CrTr NVARCHAR(30),
    U_TRC_TrIn NVARCHAR(100), U_TRC_VdrN NVARCHAR(50), U_TRC_TrMt NVARCHAR(30), U_TRC_PrGp NVARCHAR(30),
    U_TRC_Stat NVARCHAR(30), U_TRC_TmSh NVARCHAR(30), U_TRC_UDF1 NVARCHAR(100), U_TRC_UDF2 NVARCHAR(100),
    U_TRC_UDF3 NVARCHAR(100), U_TRC_UDF8 NVARCHAR(100)
);

-- RIN1: lines of ORIN
CREATE TABLE RIN1 (
    DocEntry INTEGER NOT NULL, LineNum INTEGER NOT NULL, VisOrder INTEGER, ObjType INTEGER NOT NULL DEFAULT 14,
    LineStatus CHAR(1) NOT NULL DEFAULT 'O', TreeType CHAR(1) NOT NULL DEFAULT 'N', ItemCode NVARCHAR(50),
    Dscription NVARCHAR(100), Quantity REAL, OpenQty REAL, InvQty REAL, DelivrdQty REAL, PackQty REAL, Price REAL,
    PriceBefDi REAL, PriceAfVAT REAL, Rate REAL, DiscPrcnt REAL, LineTotal REAL, Commission REAL,
    WhsCode NVARCHAR(8), FromWhsCod NVARCHAR(8), ShipDate DATETIME COLLATE SAPDATE, ActDelDate DATETIME COLLATE SAPDATE, ShipToCode NVARCHAR(50),
    TrnsCode INTEGER, SlpCode INTEGER, BaseType INTEGER, BaseEntry INTEGER, BaseLine INTEGER, BaseRef NVARCHAR(16),
    BaseDocNum INTEGER, BaseCard NVARCHAR(15), TargetType INTEGER, PickIdNo INTEGER, PoTrgEntry INTEGER,
    PoTrgNum INTEGER, PoLineNum INTEGER, PcDocType INTEGER, AgrNo INTEGER, AgrLnNum INTEGER, unitMsr NVARCHAR(100),
    NumPerMsr REAL, UomEntry INTEGER, UomEntry2 INTEGER, UomCode NVARCHAR(20), UomCode2 NVARCHAR(20),
    SubCatNum NVARCHAR(50), VendorNum NVARCHAR(50), SerialNum NVARCHAR(17), CodeBars NVARCHAR(254),
    FreeTxt NVARCHAR(100), BlockNum NVARCHAR(100), BackOrdr CHAR(1) NOT NULL DEFAULT 'Y', OcrCode NVARCHAR(8),
    OcrCode2 NVARCHAR(8), OcrCode3 NVARCHAR(8), OcrCode4 NVARCHAR(8), OcrCode5 NVARCHAR(8), CogsOcrCod NVARCHAR(8),
    CogsOcrCo2 NVARCHAR(8), CogsOcrCo3 NVARCHAR(8), CogsOcrCo4 NVARCHAR(8), CogsOcrCo5 NVARCHAR(8),
    Project NVARCHAR(20), VatPrcnt REAL, VatGroup NVARCHAR(8), VatSum REAL, VatSumFrgn REAL, VatSumSy REAL,
    DedVatSum REAL, DedVatSumF REAL, DedVatSumS REAL, TaxCode NVARCHAR(8), TaxStatus CHAR(1) NOT NULL DEFAULT 'Y',
    TaxType CHAR(1) NOT NULL DEFAULT 'Y', DeferrTax CHAR(1) NOT NULL DEFAULT 'N',
    TaxOnly CHAR(1) NOT NULL DEFAULT 'N', PostTax CHAR(1) NOT NULL DEFAULT 'Y',
    TaxRelev CHAR(1) NOT NULL DEFAULT 'Y', ItmTaxType NVARCHAR(8), TaxPerUnit REAL, TotInclTax REAL, TaxDistSum REAL,
    TaxDistSFC REAL, TaxDistSSC REAL, Factor1 REAL, Factor2 REAL, Factor3 REAL, Factor4 REAL, Height1 REAL,
    Hght1Unit INTEGER, Height2 REAL, Hght2Unit INTEGER, Width1 REAL, Wdth1Unit INTEGER, Width2 REAL,
    Wdth2Unit INTEGER, Length1 REAL, Len1Unit INTEGER, length2 REAL, Len2Unit INTEGER, Volume REAL, VolUnit INTEGER,
    Weight1 REAL, Wght1Unit INTEGER, Weight2 REAL, Wght2Unit INTEGER, U_TRC_LNum NVARCHAR(20),
    U_TRC_TRACK_SOI NVARCHAR(100), U_TRC_PkSz NVARCHAR(30), U_TRC_PUOM NVARCHAR(30), U_TRC_InPk NVARCHAR(30),
    PRIMARY KEY (DocEntry, LineNum)
);

-- RIN12: ship-to (S) and bill-to (B) address of ORIN
CREATE TABLE RIN12 (
    DocEntry INTEGER PRIMARY KEY, ObjectType INTEGER NOT NULL DEFAULT 14, StreetS NVARCHAR(100),
    StreetNoS NVARCHAR(100), BlockS NVARCHAR(100), BuildingS NVARCHAR(254), CityS NVARCHAR(100),
    ZipCodeS NVARCHAR(20), CountyS NVARCHAR(100), StateS NVARCHAR(3), CountryS NVARCHAR(3), Address2S NVARCHAR(50),
    Address3S NVARCHAR(50), GlbLocNumS NVARCHAR(50), StreetB NVARCHAR(100), StreetNoB NVARCHAR(100),
    BlockB NVARCHAR(100), BuildingB NVARCHAR(254), CityB NVARCHAR(100), ZipCodeB NVARCHAR(20), CountyB NVARCHAR(100),
    StateB NVARCHAR(3), CountryB NVARCHAR(3), Address2B NVARCHAR(50), Address3B NVARCHAR(50),
    GlbLocNumB NVARCHAR(50)
);

-- RIN3: header freight and expenses of ORIN
CREATE TABLE RIN3 (
    DocEntry INTEGER NOT NULL, LineNum INTEGER NOT NULL, ObjType INTEGER NOT NULL DEFAULT 14, ExpnsCode INTEGER,
    Comments NVARCHAR(254), TaxCode NVARCHAR(8), DistrbMthd CHAR(1) NOT NULL DEFAULT 'N',
    Status CHAR(1) NOT NULL DEFAULT 'O', LineTotal REAL, TotalFrgn REAL NOT NULL DEFAULT 0, BaseType INTEGER, BaseAbsEnt INTEGER,
    BaseLnNum INTEGER, PRIMARY KEY (DocEntry, LineNum)
);

-- RIN2: line expenses of ORIN (LineNum the document line, GroupNum the expense row)
CREATE TABLE RIN2 (
    DocEntry INTEGER NOT NULL, LineNum INTEGER NOT NULL, GroupNum INTEGER NOT NULL,
    ObjType INTEGER NOT NULL DEFAULT 14, ExpnsCode INTEGER, TaxCode NVARCHAR(8), Status CHAR(1) NOT NULL DEFAULT 'O',
    LineTotal REAL, TotalFrgn REAL NOT NULL DEFAULT 0, BaseType INTEGER, BaseAbsEnt INTEGER, BaseLnNum INTEGER, BaseGroup INTEGER,
    PRIMARY KEY (DocEntry, LineNum, GroupNum)
);

-- RIN7: packages of ORIN
CREATE TABLE RIN7 (
    DocEntry INTEGER NOT NULL, PackageNum INTEGER NOT NULL, ObjType INTEGER NOT NULL DEFAULT 14,
    PackageTyp NVARCHAR(30), Weight REAL, WeightUnit INTEGER, U_TRC_TRACK NVARCHAR(100), U_TRC_UCC NVARCHAR(50),
    U_TRC_CARTONCT NVARCHAR(20), U_TRC_PalletID NVARCHAR(50), U_PRIVARA_PalletID NVARCHAR(50),
    PRIMARY KEY (DocEntry, PackageNum)
);

-- RIN8: items in the packages of ORIN
CREATE TABLE RIN8 (
    DocEntry INTEGER NOT NULL, PackageNum INTEGER NOT NULL, ObjType INTEGER NOT NULL DEFAULT 14,
    ItemCode NVARCHAR(50), Quantity REAL, UomEntry INTEGER
);

-- RIN10: text and subtotal lines of ORIN (AftLineNum the VisOrder they follow)
CREATE TABLE RIN10 (
    DocEntry INTEGER NOT NULL, LineSeq INTEGER NOT NULL, ObjType INTEGER NOT NULL DEFAULT 14, AftLineNum INTEGER,
    LineType CHAR(1) NOT NULL DEFAULT 'T', LineText NVARCHAR(4000), PRIMARY KEY (DocEntry, LineSeq)
);

-- OPOR: purchase orders
CREATE TABLE OPOR (
    DocEntry INTEGER PRIMARY KEY, DocNum INTEGER, ObjType INTEGER NOT NULL DEFAULT 22, Series INTEGER,
    Handwrtten CHAR(1) NOT NULL DEFAULT 'N', DocType CHAR(1) NOT NULL DEFAULT 'I',
    DocStatus CHAR(1) NOT NULL DEFAULT 'O', CANCELED CHAR(1) NOT NULL DEFAULT 'N',
    Printed CHAR(1) NOT NULL DEFAULT 'N', Confirmed CHAR(1) NOT NULL DEFAULT 'Y', DocDate DATETIME COLLATE SAPDATE,
    DocDueDate DATETIME COLLATE SAPDATE, TaxDate DATETIME COLLATE SAPDATE, ReqDate DATETIME COLLATE SAPDATE, CancelDate DATETIME COLLATE SAPDATE, CreateDate DATETIME COLLATE SAPDATE,
    DocTime INTEGER, CardCode NVARCHAR(15), CardName NVARCHAR(100), NumAtCard NVARCHAR(100), CntctCode INTEGER,
    SlpCode INTEGER, GroupNum INTEGER, TrnspCode INTEGER, TrackNo NVARCHAR(30), Address NVARCHAR(254),
    Address2 NVARCHAR(254), ShipToCode NVARCHAR(50), PayToCode NVARCHAR(50), Comments NVARCHAR(254),
    JrnlMemo NVARCHAR(50), Ref1 NVARCHAR(11), Ref2 NVARCHAR(11), Filler NVARCHAR(8), ToWhsCode NVARCHAR(8),
    Pick CHAR(1) NOT NULL DEFAULT 'N', PickRmrk NVARCHAR(254), OriginType CHAR(1) NOT NULL DEFAULT 'M',
    Segment INTEGER, DocCur NVARCHAR(3), DocRate REAL, CurSource NVARCHAR(1), DocTotal REAL, DocTotalFC REAL,
    VatPercent REAL, VatSum REAL, VatSumFC REAL, VatSumSy REAL, DiscPrcnt REAL, DiscSum REAL, DiscSumFC REAL,
    DiscSumSy REAL, TotalExpns REAL, TotalExpFC REAL, TotalExpSC REAL, Volume REAL, VolUnit INTEGER, Weight REAL,
    WeightUnit INTEGER, BPLId INTEGER, BPLName NVARCHAR(100), VATRegNum NVARCHAR(32), U_TRC_DocLookupID NVARCHAR(50),
    U_TRC_PONm NVARCHAR(50), U_TRC_ConsSt NVARCHAR(50), U_TRC_StAb NVARCHAR(50), U_TRC_ASNT NVARCHAR(30),
    U_TRC_3PL NVARCHAR(50), U_TRC_NOEDI NVARCHAR(1), U_TRC_BOL NVARCHAR(50), U_TRC_PkTy NVARCHAR(30),
    U_TRC_APkTp NVARCHAR(30), U_TRC_SCAC NVARCHAR(30), U_TRC_CrPr NVARCHAR(50), U_TRC_EDDt NVARCHAR(30),
    U_TRC_Rtng NVARCHAR(100), U_TRC_STTp NVARCHAR(30), U_TRC_GWGU NVARCHAR(30), U_TRC_CrTr NVARCHAR(30),
    U_TRC_TrIn NVARCHAR(100), U_TRC_VdrN NVARCHAR(50), U_TRC_TrMt NVARCHAR(30), U_TRC_PrGp NVARCHAR(30),
    U_TRC_Stat NVARCHAR(30), U_TRC_TmSh NVARCHAR(30), U_TRC_UDF1 NVARCHAR(100), U_TRC_UDF2 NVARCHAR(100),
    U_TRC_UDF3 NVARCHAR(100), U_TRC_UDF8 NVARCHAR(100)
);

-- POR1: lines of OPOR
CREATE TABLE POR1 (
    DocEntry INTEGER NOT NULL, LineNum INTEGER NOT NULL, VisOrder INTEGER, ObjType INTEGER NOT NULL DEFAULT 22,
    LineStatus CHAR(1) NOT NULL DEFAULT 'O', TreeType CHAR(1) NOT NULL DEFAULT 'N', ItemCode NVARCHAR(50),
    Dscription NVARCHAR(100), Quantity REAL, OpenQty REAL, InvQty REAL, DelivrdQty REAL, PackQty REAL, Price REAL,
    PriceBefDi REAL, PriceAfVAT REAL, Rate REAL, DiscPrcnt REAL, LineTotal REAL, Commission REAL,
    WhsCode NVARCHAR(8), FromWhsCod NVARCHAR(8), ShipDate DATETIME COLLATE SAPDATE, ActDelDate DATETIME COLLATE SAPDATE, ShipToCode NVARCHAR(50),
    TrnsCode INTEGER, SlpCode INTEGER, BaseType INTEGER, BaseEntry INTEGER, BaseLine INTEGER, BaseRef NVARCHAR(16),
    BaseDocNum INTEGER, BaseCard NVARCHAR(15), TargetType INTEGER, PickIdNo INTEGER, PoTrgEntry INTEGER,
    PoTrgNum INTEGER, PoLineNum INTEGER, PcDocType INTEGER, AgrNo INTEGER, AgrLnNum INTEGER, unitMsr NVARCHAR(100),
    NumPerMsr REAL, UomEntry INTEGER, UomEntry2 INTEGER, UomCode NVARCHAR(20), UomCode2 NVARCHAR(20),
    SubCatNum NVARCHAR(50), VendorNum NVARCHAR(50), SerialNum NVARCHAR(17), CodeBars NVARCHAR(254),
    FreeTxt NVARCHAR(100), BlockNum NVARCHAR(100), BackOrdr CHAR(1) NOT NULL DEFAULT 'Y', OcrCode NVARCHAR(8),
    OcrCode2 NVARCHAR(8), OcrCode3 NVARCHAR(8), OcrCode4 NVARCHAR(8), OcrCode5 NVARCHAR(8), CogsOcrCod NVARCHAR(8),
    CogsOcrCo2 NVARCHAR(8), CogsOcrCo3 NVARCHAR(8), CogsOcrCo4 NVARCHAR(8), CogsOcrCo5 NVARCHAR(8),
    Project NVARCHAR(20), VatPrcnt REAL, VatGroup NVARCHAR(8), VatSum REAL, VatSumFrgn REAL, VatSumSy REAL,
    DedVatSum REAL, DedVatSumF REAL, DedVatSumS REAL, TaxCode NVARCHAR(8), TaxStatus CHAR(1) NOT NULL DEFAULT 'Y',
    TaxType CHAR(1) NOT NULL DEFAULT 'Y', DeferrTax CHAR(1) NOT NULL DEFAULT 'N',
    TaxOnly CHAR(1) NOT NULL DEFAULT 'N', PostTax CHAR(1) NOT NULL DEFAULT 'Y',
    TaxRelev CHAR(1) NOT NULL DEFAULT 'Y', ItmTaxType NVARCHAR(8), TaxPerUnit REAL, TotInclTax REAL, TaxDistSum REAL,
    TaxDistSFC REAL, TaxDistSSC REAL, Factor1 REAL, Factor2 REAL, Factor3 REAL, Factor4 REAL, Height1 REAL,
    Hght1Unit INTEGER, Height2 REAL, Hght2Unit INTEGER, Width1 REAL, Wdth1Unit INTEGER, Width2 REAL,
    Wdth2Unit INTEGER, Length1 REAL, Len1Unit INTEGER, length2 REAL, Len2Unit INTEGER, Volume REAL, VolUnit INTEGER,
    Weight1 REAL, Wght1Unit INTEGER, Weight2 REAL, Wght2Unit INTEGER, U_TRC_LNum NVARCHAR(20),
    U_TRC_TRACK_SOI NVARCHAR(100), U_TRC_PkSz NVARCHAR(30), U_TRC_PUOM NVARCHAR(30), U_TRC_InPk NVARCHAR(30),
    PRIMARY KEY (DocEntry, LineNum)
);

-- POR12: ship-to (S) and bill-to (B) address of OPOR
CREATE TABLE POR12 (
    DocEntry INTEGER PRIMARY KEY, ObjectType INTEGER NOT NULL DEFAULT 22, StreetS NVARCHAR(100),
    StreetNoS NVARCHAR(100), BlockS NVARCHAR(100), BuildingS NVARCHAR(254), CityS NVARCHAR(100),
    ZipCodeS NVARCHAR(20), CountyS NVARCHAR(100), StateS NVARCHAR(3), CountryS NVARCHAR(3), Address2S NVARCHAR(50),
    Address3S NVARCHAR(50), GlbLocNumS NVARCHAR(50), StreetB NVARCHAR(100), StreetNoB NVARCHAR(100),
    BlockB NVARCHAR(100), BuildingB NVARCHAR(254), CityB NVARCHAR(100), ZipCodeB NVARCHAR(20), CountyB NVARCHAR(100),
    StateB NVARCHAR(3), CountryB NVARCHAR(3), Address2B NVARCHAR(50), Address3B NVARCHAR(50),
    GlbLocNumB NVARCHAR(50)
);

-- POR3: header freight and expenses of OPOR
CREATE TABLE POR3 (
    DocEntry INTEGER NOT NULL, LineNum INTEGER NOT NULL, ObjType INTEGER NOT NULL DEFAULT 22, ExpnsCode INTEGER,
    Comments NVARCHAR(254), TaxCode NVARCHAR(8), DistrbMthd CHAR(1) NOT NULL DEFAULT 'N',
    Status CHAR(1) NOT NULL DEFAULT 'O', LineTotal REAL, TotalFrgn REAL NOT NULL DEFAULT 0, BaseType INTEGER, BaseAbsEnt INTEGER,
    BaseLnNum INTEGER, PRIMARY KEY (DocEntry, LineNum)
);

-- POR2: line expenses of OPOR (LineNum the document line, GroupNum the expense row)
CREATE TABLE POR2 (
    DocEntry INTEGER NOT NULL, LineNum INTEGER NOT NULL, GroupNum INTEGER NOT NULL,
    ObjType INTEGER NOT NULL DEFAULT 22, ExpnsCode INTEGER, TaxCode NVARCHAR(8), Status CHAR(1) NOT NULL DEFAULT 'O',
    LineTotal REAL, TotalFrgn REAL NOT NULL DEFAULT 0, BaseType INTEGER, BaseAbsEnt INTEGER, BaseLnNum INTEGER, BaseGroup INTEGER,
    PRIMARY KEY (DocEntry, LineNum, GroupNum)
);

-- POR7: packages of OPOR
CREATE TABLE POR7 (
    DocEntry INTEGER NOT NULL, PackageNum INTEGER NOT NULL, ObjType INTEGER NOT NULL DEFAULT 22,
    PackageTyp NVARCHAR(30), Weight REAL, WeightUnit INTEGER, U_TRC_TRACK NVARCHAR(100), U_TRC_UCC NVARCHAR(50),
    U_TRC_CARTONCT NVARCHAR(20), U_TRC_PalletID NVARCHAR(50), U_PRIVARA_PalletID NVARCHAR(50),
    PRIMARY KEY (DocEntry, PackageNum)
);

-- POR8: items in the packages of OPOR
CREATE TABLE POR8 (
    DocEntry INTEGER NOT NULL, PackageNum INTEGER NOT NULL, ObjType INTEGER NOT NULL DEFAULT 22,
    ItemCode NVARCHAR(50), Quantity REAL, UomEntry INTEGER
);

-- POR10: text and subtotal lines of OPOR (AftLineNum the VisOrder they follow)
CREATE TABLE POR10 (
    DocEntry INTEGER NOT NULL, LineSeq INTEGER NOT NULL, ObjType INTEGER NOT NULL DEFAULT 22, AftLineNum INTEGER,
    LineType CHAR(1) NOT NULL DEFAULT 'T', LineText NVARCHAR(4000), PRIMARY KEY (DocEntry, LineSeq)
);

-- OPDN: goods receipt POs
CREATE TABLE OPDN (
    DocEntry INTEGER PRIMARY KEY, DocNum INTEGER, ObjType INTEGER NOT NULL DEFAULT 20, Series INTEGER,
    Handwrtten CHAR(1) NOT NULL DEFAULT 'N', DocType CHAR(1) NOT NULL DEFAULT 'I',
    DocStatus CHAR(1) NOT NULL DEFAULT 'O', CANCELED CHAR(1) NOT NULL DEFAULT 'N',
    Printed CHAR(1) NOT NULL DEFAULT 'N', Confirmed CHAR(1) NOT NULL DEFAULT 'Y', DocDate DATETIME COLLATE SAPDATE,
    DocDueDate DATETIME COLLATE SAPDATE, TaxDate DATETIME COLLATE SAPDATE, ReqDate DATETIME COLLATE SAPDATE, CancelDate DATETIME COLLATE SAPDATE, CreateDate DATETIME COLLATE SAPDATE,
    DocTime INTEGER, CardCode NVARCHAR(15), CardName NVARCHAR(100), NumAtCard NVARCHAR(100), CntctCode INTEGER,
    SlpCode INTEGER, GroupNum INTEGER, TrnspCode INTEGER, TrackNo NVARCHAR(30), Address NVARCHAR(254),
    Address2 NVARCHAR(254), ShipToCode NVARCHAR(50), PayToCode NVARCHAR(50), Comments NVARCHAR(254),
    JrnlMemo NVARCHAR(50), Ref1 NVARCHAR(11), Ref2 NVARCHAR(11), Filler NVARCHAR(8), ToWhsCode NVARCHAR(8),
    Pick CHAR(1) NOT NULL DEFAULT 'N', PickRmrk NVARCHAR(254), OriginType CHAR(1) NOT NULL DEFAULT 'M',
    Segment INTEGER, DocCur NVARCHAR(3), DocRate REAL, CurSource NVARCHAR(1), DocTotal REAL, DocTotalFC REAL,
    VatPercent REAL, VatSum REAL, VatSumFC REAL, VatSumSy REAL, DiscPrcnt REAL, DiscSum REAL, DiscSumFC REAL,
    DiscSumSy REAL, TotalExpns REAL, TotalExpFC REAL, TotalExpSC REAL, Volume REAL, VolUnit INTEGER, Weight REAL,
    WeightUnit INTEGER, BPLId INTEGER, BPLName NVARCHAR(100), VATRegNum NVARCHAR(32), U_TRC_DocLookupID NVARCHAR(50),
    U_TRC_PONm NVARCHAR(50), U_TRC_ConsSt NVARCHAR(50), U_TRC_StAb NVARCHAR(50), U_TRC_ASNT NVARCHAR(30),
    U_TRC_3PL NVARCHAR(50), U_TRC_NOEDI NVARCHAR(1), U_TRC_BOL NVARCHAR(50), U_TRC_PkTy NVARCHAR(30),
    U_TRC_APkTp NVARCHAR(30), U_TRC_SCAC NVARCHAR(30), U_TRC_CrPr NVARCHAR(50), U_TRC_EDDt NVARCHAR(30),
    U_TRC_Rtng NVARCHAR(100), U_TRC_STTp NVARCHAR(30), U_TRC_GWGU NVARCHAR(30), U_TRC_CrTr NVARCHAR(30),
    U_TRC_TrIn NVARCHAR(100), U_TRC_VdrN NVARCHAR(50), U_TRC_TrMt NVARCHAR(30), U_TRC_PrGp NVARCHAR(30),
    U_TRC_Stat NVARCHAR(30), U_TRC_TmSh NVARCHAR(30), U_TRC_UDF1 NVARCHAR(100), U_TRC_UDF2 NVARCHAR(100),
    U_TRC_UDF3 NVARCHAR(100), U_TRC_UDF8 NVARCHAR(100)
);

-- PDN1: lines of OPDN
CREATE TABLE PDN1 (
    DocEntry INTEGER NOT NULL, LineNum INTEGER NOT NULL, VisOrder INTEGER, ObjType INTEGER NOT NULL DEFAULT 20,
    LineStatus CHAR(1) NOT NULL DEFAULT 'O', TreeType CHAR(1) NOT NULL DEFAULT 'N', ItemCode NVARCHAR(50),
    Dscription NVARCHAR(100), Quantity REAL, OpenQty REAL, InvQty REAL, DelivrdQty REAL, PackQty REAL, Price REAL,
    PriceBefDi REAL, PriceAfVAT REAL, Rate REAL, DiscPrcnt REAL, LineTotal REAL, Commission REAL,
    WhsCode NVARCHAR(8), FromWhsCod NVARCHAR(8), ShipDate DATETIME COLLATE SAPDATE, ActDelDate DATETIME COLLATE SAPDATE, ShipToCode NVARCHAR(50),
    TrnsCode INTEGER, SlpCode INTEGER, BaseType INTEGER, BaseEntry INTEGER, BaseLine INTEGER, BaseRef NVARCHAR(16),
    BaseDocNum INTEGER, BaseCard NVARCHAR(15), TargetType INTEGER, PickIdNo INTEGER, PoTrgEntry INTEGER,
    PoTrgNum INTEGER, PoLineNum INTEGER, PcDocType INTEGER, AgrNo INTEGER, AgrLnNum INTEGER, unitMsr NVARCHAR(100),
    NumPerMsr REAL, UomEntry INTEGER, UomEntry2 INTEGER, UomCode NVARCHAR(20), UomCode2 NVARCHAR(20),
    SubCatNum NVARCHAR(50), VendorNum NVARCHAR(50), SerialNum NVARCHAR(17), CodeBars NVARCHAR(254),
    FreeTxt NVARCHAR(100), BlockNum NVARCHAR(100), BackOrdr CHAR(1) NOT NULL DEFAULT 'Y', OcrCode NVARCHAR(8),
    OcrCode2 NVARCHAR(8), OcrCode3 NVARCHAR(8), OcrCode4 NVARCHAR(8), OcrCode5 NVARCHAR(8), CogsOcrCod NVARCHAR(8),
    CogsOcrCo2 NVARCHAR(8), CogsOcrCo3 NVARCHAR(8), CogsOcrCo4 NVARCHAR(8), CogsOcrCo5 NVARCHAR(8),
    Project NVARCHAR(20), VatPrcnt REAL, VatGroup NVARCHAR(8), VatSum REAL, VatSumFrgn REAL, VatSumSy REAL,
    DedVatSum REAL, DedVatSumF REAL, DedVatSumS REAL, TaxCode NVARCHAR(8), TaxStatus CHAR(1) NOT NULL DEFAULT 'Y',
    TaxType CHAR(1) NOT NULL DEFAULT 'Y', DeferrTax CHAR(1) NOT NULL DEFAULT 'N',
    TaxOnly CHAR(1) NOT NULL DEFAULT 'N', PostTax CHAR(1) NOT NULL DEFAULT 'Y',
    TaxRelev CHAR(1) NOT NULL DEFAULT 'Y', ItmTaxType NVARCHAR(8), TaxPerUnit REAL, TotInclTax REAL, TaxDistSum REAL,
    TaxDistSFC REAL, TaxDistSSC REAL, Factor1 REAL, Factor2 REAL, Factor3 REAL, Factor4 REAL, Height1 REAL,
    Hght1Unit INTEGER, Height2 REAL, Hght2Unit INTEGER, Width1 REAL, Wdth1Unit INTEGER, Width2 REAL,
    Wdth2Unit INTEGER, Length1 REAL, Len1Unit INTEGER, length2 REAL, Len2Unit INTEGER, Volume REAL, VolUnit INTEGER,
    Weight1 REAL, Wght1Unit INTEGER, Weight2 REAL, Wght2Unit INTEGER, U_TRC_LNum NVARCHAR(20),
    U_TRC_TRACK_SOI NVARCHAR(100), U_TRC_PkSz NVARCHAR(30), U_TRC_PUOM NVARCHAR(30), U_TRC_InPk NVARCHAR(30),
    PRIMARY KEY (DocEntry, LineNum)
);

-- PDN12: ship-to (S) and bill-to (B) address of OPDN
CREATE TABLE PDN12 (
    DocEntry INTEGER PRIMARY KEY, ObjectType INTEGER NOT NULL DEFAULT 20, StreetS NVARCHAR(100),
    StreetNoS NVARCHAR(100), BlockS NVARCHAR(100), BuildingS NVARCHAR(254), CityS NVARCHAR(100),
    ZipCodeS NVARCHAR(20), CountyS NVARCHAR(100), StateS NVARCHAR(3), CountryS NVARCHAR(3), Address2S NVARCHAR(50),
    Address3S NVARCHAR(50), GlbLocNumS NVARCHAR(50), StreetB NVARCHAR(100), StreetNoB NVARCHAR(100),
    BlockB NVARCHAR(100), BuildingB NVARCHAR(254), CityB NVARCHAR(100), ZipCodeB NVARCHAR(20), CountyB NVARCHAR(100),
    StateB NVARCHAR(3), CountryB NVARCHAR(3), Address2B NVARCHAR(50), Address3B NVARCHAR(50),
    GlbLocNumB NVARCHAR(50)
);

-- PDN3: header freight and expenses of OPDN
CREATE TABLE PDN3 (
    DocEntry INTEGER NOT NULL, LineNum INTEGER NOT NULL, ObjType INTEGER NOT NULL DEFAULT 20, ExpnsCode INTEGER,
    Comments NVARCHAR(254), TaxCode NVARCHAR(8), DistrbMthd CHAR(1) NOT NULL DEFAULT 'N',
    Status CHAR(1) NOT NULL DEFAULT 'O', LineTotal REAL, TotalFrgn REAL NOT NULL DEFAULT 0, BaseType INTEGER, BaseAbsEnt INTEGER,
    BaseLnNum INTEGER, PRIMARY KEY (DocEntry, LineNum)
);

-- PDN2: line expenses of OPDN (LineNum the document line, GroupNum the expense row)
CREATE TABLE PDN2 (
    DocEntry INTEGER NOT NULL, LineNum INTEGER NOT NULL, GroupNum INTEGER NOT NULL,
    ObjType INTEGER NOT NULL DEFAULT 20, ExpnsCode INTEGER, TaxCode NVARCHAR(8), Status CHAR(1) NOT NULL DEFAULT 'O',
    LineTotal REAL, TotalFrgn REAL NOT NULL DEFAULT 0, BaseType INTEGER, BaseAbsEnt INTEGER, BaseLnNum INTEGER, BaseGroup INTEGER,
    PRIMARY KEY (DocEntry, LineNum, GroupNum)
);

-- PDN7: packages of OPDN
CREATE TABLE PDN7 (
    DocEntry INTEGER NOT NULL, PackageNum INTEGER NOT NULL, ObjType INTEGER NOT NULL DEFAULT 20,
    PackageTyp NVARCHAR(30), Weight REAL, WeightUnit INTEGER, U_TRC_TRACK NVARCHAR(100), U_TRC_UCC NVARCHAR(50),
    U_TRC_CARTONCT NVARCHAR(20), U_TRC_PalletID NVARCHAR(50), U_PRIVARA_PalletID NVARCHAR(50),
    PRIMARY KEY (DocEntry, PackageNum)
);

-- PDN8: items in the packages of OPDN
CREATE TABLE PDN8 (
    DocEntry INTEGER NOT NULL, PackageNum INTEGER NOT NULL, ObjType INTEGER NOT NULL DEFAULT 20,
    ItemCode NVARCHAR(50), Quantity REAL, UomEntry INTEGER
);

-- PDN10: text and subtotal lines of OPDN (AftLineNum the VisOrder they follow)
CREATE TABLE PDN10 (
    DocEntry INTEGER NOT NULL, LineSeq INTEGER NOT NULL, ObjType INTEGER NOT NULL DEFAULT 20, AftLineNum INTEGER,
    LineType CHAR(1) NOT NULL DEFAULT 'T', LineText NVARCHAR(4000), PRIMARY KEY (DocEntry, LineSeq)
);

-- OPCH: A/P invoices
CREATE TABLE OPCH (
    DocEntry INTEGER PRIMARY KEY, DocNum INTEGER, ObjType INTEGER NOT NULL DEFAULT 18, Series INTEGER,
    Handwrtten CHAR(1) NOT NULL DEFAULT 'N', DocType CHAR(1) NOT NULL DEFAULT 'I',
    DocStatus CHAR(1) NOT NULL DEFAULT 'O', CANCELED CHAR(1) NOT NULL DEFAULT 'N',
    Printed CHAR(1) NOT NULL DEFAULT 'N', Confirmed CHAR(1) NOT NULL DEFAULT 'Y', DocDate DATETIME COLLATE SAPDATE,
    DocDueDate DATETIME COLLATE SAPDATE, TaxDate DATETIME COLLATE SAPDATE, ReqDate DATETIME COLLATE SAPDATE, CancelDate DATETIME COLLATE SAPDATE, CreateDate DATETIME COLLATE SAPDATE,
    DocTime INTEGER, CardCode NVARCHAR(15), CardName NVARCHAR(100), NumAtCard NVARCHAR(100), CntctCode INTEGER,
    SlpCode INTEGER, GroupNum INTEGER, TrnspCode INTEGER, TrackNo NVARCHAR(30), Address NVARCHAR(254),
    Address2 NVARCHAR(254), ShipToCode NVARCHAR(50), PayToCode NVARCHAR(50), Comments NVARCHAR(254),
    JrnlMemo NVARCHAR(50), Ref1 NVARCHAR(11), Ref2 NVARCHAR(11), Filler NVARCHAR(8), ToWhsCode NVARCHAR(8),
    Pick CHAR(1) NOT NULL DEFAULT 'N', PickRmrk NVARCHAR(254), OriginType CHAR(1) NOT NULL DEFAULT 'M',
    Segment INTEGER, DocCur NVARCHAR(3), DocRate REAL, CurSource NVARCHAR(1), DocTotal REAL, DocTotalFC REAL,
    VatPercent REAL, VatSum REAL, VatSumFC REAL, VatSumSy REAL, DiscPrcnt REAL, DiscSum REAL, DiscSumFC REAL,
    DiscSumSy REAL, TotalExpns REAL, TotalExpFC REAL, TotalExpSC REAL, Volume REAL, VolUnit INTEGER, Weight REAL,
    WeightUnit INTEGER, BPLId INTEGER, BPLName NVARCHAR(100), VATRegNum NVARCHAR(32), U_TRC_DocLookupID NVARCHAR(50),
    U_TRC_PONm NVARCHAR(50), U_TRC_ConsSt NVARCHAR(50), U_TRC_StAb NVARCHAR(50), U_TRC_ASNT NVARCHAR(30),
    U_TRC_3PL NVARCHAR(50), U_TRC_NOEDI NVARCHAR(1), U_TRC_BOL NVARCHAR(50), U_TRC_PkTy NVARCHAR(30),
    U_TRC_APkTp NVARCHAR(30), U_TRC_SCAC NVARCHAR(30), U_TRC_CrPr NVARCHAR(50), U_TRC_EDDt NVARCHAR(30),
    U_TRC_Rtng NVARCHAR(100), U_TRC_STTp NVARCHAR(30), U_TRC_GWGU NVARCHAR(30), U_TRC_CrTr NVARCHAR(30),
    U_TRC_TrIn NVARCHAR(100), U_TRC_VdrN NVARCHAR(50), U_TRC_TrMt NVARCHAR(30), U_TRC_PrGp NVARCHAR(30),
    U_TRC_Stat NVARCHAR(30), U_TRC_TmSh NVARCHAR(30), U_TRC_UDF1 NVARCHAR(100), U_TRC_UDF2 NVARCHAR(100),
    U_TRC_UDF3 NVARCHAR(100), U_TRC_UDF8 NVARCHAR(100)
);

-- PCH1: lines of OPCH
CREATE TABLE PCH1 (
    DocEntry INTEGER NOT NULL, LineNum INTEGER NOT NULL, VisOrder INTEGER, ObjType INTEGER NOT NULL DEFAULT 18,
    LineStatus CHAR(1) NOT NULL DEFAULT 'O', TreeType CHAR(1) NOT NULL DEFAULT 'N', ItemCode NVARCHAR(50),
    Dscription NVARCHAR(100), Quantity REAL, OpenQty REAL, InvQty REAL, DelivrdQty REAL, PackQty REAL, Price REAL,
    PriceBefDi REAL, PriceAfVAT REAL, Rate REAL, DiscPrcnt REAL, LineTotal REAL, Commission REAL,
    WhsCode NVARCHAR(8), FromWhsCod NVARCHAR(8), ShipDate DATETIME COLLATE SAPDATE, ActDelDate DATETIME COLLATE SAPDATE, ShipToCode NVARCHAR(50),
    TrnsCode INTEGER, SlpCode INTEGER, BaseType INTEGER, BaseEntry INTEGER, BaseLine INTEGER, BaseRef NVARCHAR(16),
    BaseDocNum INTEGER, BaseCard NVARCHAR(15), TargetType INTEGER, PickIdNo INTEGER, PoTrgEntry INTEGER,
    PoTrgNum INTEGER, PoLineNum INTEGER, PcDocType INTEGER, AgrNo INTEGER, AgrLnNum INTEGER, unitMsr NVARCHAR(100),
    NumPerMsr REAL, UomEntry INTEGER, UomEntry2 INTEGER, UomCode NVARCHAR(20), UomCode2 NVARCHAR(20),
    SubCatNum NVARCHAR(50), VendorNum NVARCHAR(50), SerialNum NVARCHAR(17), CodeBars NVARCHAR(254),
    FreeTxt NVARCHAR(100), BlockNum NVARCHAR(100), BackOrdr CHAR(1) NOT NULL DEFAULT 'Y', OcrCode NVARCHAR(8),
    OcrCode2 NVARCHAR(8), OcrCode3 NVARCHAR(8), OcrCode4 NVARCHAR(8), OcrCode5 NVARCHAR(8), CogsOcrCod NVARCHAR(8),
    CogsOcrCo2 NVARCHAR(8), CogsOcrCo3 NVARCHAR(8), CogsOcrCo4 NVARCHAR(8), CogsOcrCo5 NVARCHAR(8),
    Project NVARCHAR(20), VatPrcnt REAL, VatGroup NVARCHAR(8), VatSum REAL, VatSumFrgn REAL, VatSumSy REAL,
    DedVatSum REAL, DedVatSumF REAL, DedVatSumS REAL, TaxCode NVARCHAR(8), TaxStatus CHAR(1) NOT NULL DEFAULT 'Y',
    TaxType CHAR(1) NOT NULL DEFAULT 'Y', DeferrTax CHAR(1) NOT NULL DEFAULT 'N',
    TaxOnly CHAR(1) NOT NULL DEFAULT 'N', PostTax CHAR(1) NOT NULL DEFAULT 'Y',
    TaxRelev CHAR(1) NOT NULL DEFAULT 'Y', ItmTaxType NVARCHAR(8), TaxPerUnit REAL, TotInclTax REAL, TaxDistSum REAL,
    TaxDistSFC REAL, TaxDistSSC REAL, Factor1 REAL, Factor2 REAL, Factor3 REAL, Factor4 REAL, Height1 REAL,
    Hght1Unit INTEGER, Height2 REAL, Hght2Unit INTEGER, Width1 REAL, Wdth1Unit INTEGER, Width2 REAL,
    Wdth2Unit INTEGER, Length1 REAL, Len1Unit INTEGER, length2 REAL, Len2Unit INTEGER, Volume REAL, VolUnit INTEGER,
    Weight1 REAL, Wght1Unit INTEGER, Weight2 REAL, Wght2Unit INTEGER, U_TRC_LNum NVARCHAR(20),
    U_TRC_TRACK_SOI NVARCHAR(100), U_TRC_PkSz NVARCHAR(30), U_TRC_PUOM NVARCHAR(30), U_TRC_InPk NVARCHAR(30),
    PRIMARY KEY (DocEntry, LineNum)
);

-- PCH12: ship-to (S) and bill-to (B) address of OPCH
CREATE TABLE PCH12 (
    DocEntry INTEGER PRIMARY KEY, ObjectType INTEGER NOT NULL DEFAULT 18, StreetS NVARCHAR(100),
    StreetNoS NVARCHAR(100), BlockS NVARCHAR(100), BuildingS NVARCHAR(254), CityS NVARCHAR(100),
    ZipCodeS NVARCHAR(20), CountyS NVARCHAR(100), StateS NVARCHAR(3), CountryS NVARCHAR(3), Address2S NVARCHAR(50),
    Address3S NVARCHAR(50), GlbLocNumS NVARCHAR(50), StreetB NVARCHAR(100), StreetNoB NVARCHAR(100),
    BlockB NVARCHAR(100), BuildingB NVARCHAR(254), CityB NVARCHAR(100), ZipCodeB NVARCHAR(20), CountyB NVARCHAR(100),
    StateB NVARCHAR(3), CountryB NVARCHAR(3), Address2B NVARCHAR(50), Address3B NVARCHAR(50),
    GlbLocNumB NVARCHAR(50)
);

-- PCH3: header freight and expenses of OPCH
CREATE TABLE PCH3 (
    DocEntry INTEGER NOT NULL, LineNum INTEGER NOT NULL, ObjType INTEGER NOT NULL DEFAULT 18, ExpnsCode INTEGER,
    Comments NVARCHAR(254), TaxCode NVARCHAR(8), DistrbMthd CHAR(1) NOT NULL DEFAULT 'N',
    Status CHAR(1) NOT NULL DEFAULT 'O', LineTotal REAL, TotalFrgn REAL NOT NULL DEFAULT 0, BaseType INTEGER, BaseAbsEnt INTEGER,
    BaseLnNum INTEGER, PRIMARY KEY (DocEntry, LineNum)
);

-- PCH2: line expenses of OPCH (LineNum the document line, GroupNum the expense row)
CREATE TABLE PCH2 (
    DocEntry INTEGER NOT NULL, LineNum INTEGER NOT NULL, GroupNum INTEGER NOT NULL,
    ObjType INTEGER NOT NULL DEFAULT 18, ExpnsCode INTEGER, TaxCode NVARCHAR(8), Status CHAR(1) NOT NULL DEFAULT 'O',
    LineTotal REAL, TotalFrgn REAL NOT NULL DEFAULT 0, BaseType INTEGER, BaseAbsEnt INTEGER, BaseLnNum INTEGER, BaseGroup INTEGER,
    PRIMARY KEY (DocEntry, LineNum, GroupNum)
);

-- PCH7: packages of OPCH
CREATE TABLE PCH7 (
    DocEntry INTEGER NOT NULL, PackageNum INTEGER NOT NULL, ObjType INTEGER NOT NULL DEFAULT 18,
    PackageTyp NVARCHAR(30), Weight REAL, WeightUnit INTEGER, U_TRC_TRACK NVARCHAR(100), U_TRC_UCC NVARCHAR(50),
    U_TRC_CARTONCT NVARCHAR(20), U_TRC_PalletID NVARCHAR(50), U_PRIVARA_PalletID NVARCHAR(50),
    PRIMARY KEY (DocEntry, PackageNum)
);

-- PCH8: items in the packages of OPCH
CREATE TABLE PCH8 (
    DocEntry INTEGER NOT NULL, PackageNum INTEGER NOT NULL, ObjType INTEGER NOT NULL DEFAULT 18,
    ItemCode NVARCHAR(50), Quantity REAL, UomEntry INTEGER
);

-- PCH10: text and subtotal lines of OPCH (AftLineNum the VisOrder they follow)
CREATE TABLE PCH10 (
    DocEntry INTEGER NOT NULL, LineSeq INTEGER NOT NULL, ObjType INTEGER NOT NULL DEFAULT 18, AftLineNum INTEGER,
    LineType CHAR(1) NOT NULL DEFAULT 'T', LineText NVARCHAR(4000), PRIMARY KEY (DocEntry, LineSeq)
);

-- ODRF: drafts of every document type (ObjType holds the target type)
CREATE TABLE ODRF (
    DocEntry INTEGER PRIMARY KEY, DocNum INTEGER, ObjType INTEGER, Series INTEGER,
    Handwrtten CHAR(1) NOT NULL DEFAULT 'N', DocType CHAR(1) NOT NULL DEFAULT 'I',
    DocStatus CHAR(1) NOT NULL DEFAULT 'O', CANCELED CHAR(1) NOT NULL DEFAULT 'N',
    Printed CHAR(1) NOT NULL DEFAULT 'N', Confirmed CHAR(1) NOT NULL DEFAULT 'Y', DocDate DATETIME COLLATE SAPDATE,
    DocDueDate DATETIME COLLATE SAPDATE, TaxDate DATETIME COLLATE SAPDATE, ReqDate DATETIME COLLATE SAPDATE, CancelDate DATETIME COLLATE SAPDATE, CreateDate DATETIME COLLATE SAPDATE,
    DocTime INTEGER, CardCode NVARCHAR(15), CardName NVARCHAR(100), NumAtCard NVARCHAR(100), CntctCode INTEGER,
    SlpCode INTEGER, GroupNum INTEGER, TrnspCode INTEGER, TrackNo NVARCHAR(30), Address NVARCHAR(254),
    Address2 NVARCHAR(254), ShipToCode NVARCHAR(50), PayToCode NVARCHAR(50), Comments NVARCHAR(254),
    JrnlMemo NVARCHAR(50), Ref1 NVARCHAR(11), Ref2 NVARCHAR(11), Filler NVARCHAR(8), ToWhsCode NVARCHAR(8),
    Pick CHAR(1) NOT NULL DEFAULT 'N', PickRmrk NVARCHAR(254), OriginType CHAR(1) NOT NULL DEFAULT 'M',
    Segment INTEGER, DocCur NVARCHAR(3), DocRate REAL, CurSource NVARCHAR(1), DocTotal REAL, DocTotalFC REAL,
    VatPercent REAL, VatSum REAL, VatSumFC REAL, VatSumSy REAL, DiscPrcnt REAL, DiscSum REAL, DiscSumFC REAL,
    DiscSumSy REAL, TotalExpns REAL, TotalExpFC REAL, TotalExpSC REAL, Volume REAL, VolUnit INTEGER, Weight REAL,
    WeightUnit INTEGER, BPLId INTEGER, BPLName NVARCHAR(100), VATRegNum NVARCHAR(32), U_TRC_DocLookupID NVARCHAR(50),
    U_TRC_PONm NVARCHAR(50), U_TRC_ConsSt NVARCHAR(50), U_TRC_StAb NVARCHAR(50), U_TRC_ASNT NVARCHAR(30),
    U_TRC_3PL NVARCHAR(50), U_TRC_NOEDI NVARCHAR(1), U_TRC_BOL NVARCHAR(50), U_TRC_PkTy NVARCHAR(30),
    U_TRC_APkTp NVARCHAR(30), U_TRC_SCAC NVARCHAR(30), U_TRC_CrPr NVARCHAR(50), U_TRC_EDDt NVARCHAR(30),
    U_TRC_Rtng NVARCHAR(100), U_TRC_STTp NVARCHAR(30), U_TRC_GWGU NVARCHAR(30), U_TRC_CrTr NVARCHAR(30),
    U_TRC_TrIn NVARCHAR(100), U_TRC_VdrN NVARCHAR(50), U_TRC_TrMt NVARCHAR(30), U_TRC_PrGp NVARCHAR(30),
    U_TRC_Stat NVARCHAR(30), U_TRC_TmSh NVARCHAR(30), U_TRC_UDF1 NVARCHAR(100), U_TRC_UDF2 NVARCHAR(100),
    U_TRC_UDF3 NVARCHAR(100), U_TRC_UDF8 NVARCHAR(100)
);

-- DRF1: lines of ODRF
CREATE TABLE DRF1 (
    DocEntry INTEGER NOT NULL, LineNum INTEGER NOT NULL, VisOrder INTEGER, ObjType INTEGER,
    LineStatus CHAR(1) NOT NULL DEFAULT 'O', TreeType CHAR(1) NOT NULL DEFAULT 'N', ItemCode NVARCHAR(50),
    Dscription NVARCHAR(100), Quantity REAL, OpenQty REAL, InvQty REAL, DelivrdQty REAL, PackQty REAL, Price REAL,
    PriceBefDi REAL, PriceAfVAT REAL, Rate REAL, DiscPrcnt REAL, LineTotal REAL, Commission REAL,
    WhsCode NVARCHAR(8), FromWhsCod NVARCHAR(8), ShipDate DATETIME COLLATE SAPDATE, ActDelDate DATETIME COLLATE SAPDATE, ShipToCode NVARCHAR(50),
    TrnsCode INTEGER, SlpCode INTEGER, BaseType INTEGER, BaseEntry INTEGER, BaseLine INTEGER, BaseRef NVARCHAR(16),
    BaseDocNum INTEGER, BaseCard NVARCHAR(15), TargetType INTEGER, PickIdNo INTEGER, PoTrgEntry INTEGER,
    PoTrgNum INTEGER, PoLineNum INTEGER, PcDocType INTEGER, AgrNo INTEGER, AgrLnNum INTEGER, unitMsr NVARCHAR(100),
    NumPerMsr REAL, UomEntry INTEGER, UomEntry2 INTEGER, UomCode NVARCHAR(20), UomCode2 NVARCHAR(20),
    SubCatNum NVARCHAR(50), VendorNum NVARCHAR(50), SerialNum NVARCHAR(17), CodeBars NVARCHAR(254),
    FreeTxt NVARCHAR(100), BlockNum NVARCHAR(100), BackOrdr CHAR(1) NOT NULL DEFAULT 'Y', OcrCode NVARCHAR(8),
    OcrCode2 NVARCHAR(8), OcrCode3 NVARCHAR(8), OcrCode4 NVARCHAR(8), OcrCode5 NVARCHAR(8), CogsOcrCod NVARCHAR(8),
    CogsOcrCo2 NVARCHAR(8), CogsOcrCo3 NVARCHAR(8), CogsOcrCo4 NVARCHAR(8), CogsOcrCo5 NVARCHAR(8),
    Project NVARCHAR(20), VatPrcnt REAL, VatGroup NVARCHAR(8), VatSum REAL, VatSumFrgn REAL, VatSumSy REAL,
    DedVatSum REAL, DedVatSumF REAL, DedVatSumS REAL, TaxCode NVARCHAR(8), TaxStatus CHAR(1) NOT NULL DEFAULT 'Y',
    TaxType CHAR(1) NOT NULL DEFAULT 'Y', DeferrTax CHAR(1) NOT NULL DEFAULT 'N',
    TaxOnly CHAR(1) NOT NULL DEFAULT 'N', PostTax CHAR(1) NOT NULL DEFAULT 'Y',
    TaxRelev CHAR(1) NOT NULL DEFAULT 'Y', ItmTaxType NVARCHAR(8), TaxPerUnit REAL, TotInclTax REAL, TaxDistSum REAL,
    TaxDistSFC REAL, TaxDistSSC REAL, Factor1 REAL, Factor2 REAL, Factor3 REAL, Factor4 REAL, Height1 REAL,
    Hght1Unit INTEGER, Height2 REAL, Hght2Unit INTEGER, Width1 REAL, Wdth1Unit INTEGER, Width2 REAL,
    Wdth2Unit INTEGER, Length1 REAL, Len1Unit INTEGER, length2 REAL, Len2Unit INTEGER, Volume REAL, VolUnit INTEGER,
    Weight1 REAL, Wght1Unit INTEGER, Weight2 REAL, Wght2Unit INTEGER, U_TRC_LNum NVARCHAR(20),
    U_TRC_TRACK_SOI NVARCHAR(100), U_TRC_PkSz NVARCHAR(30), U_TRC_PUOM NVARCHAR(30), U_TRC_InPk NVARCHAR(30),
    PRIMARY KEY (DocEntry, LineNum)
);

-- DRF12: ship-to (S) and bill-to (B) address of ODRF
CREATE TABLE DRF12 (
    DocEntry INTEGER PRIMARY KEY, ObjectType INTEGER, StreetS NVARCHAR(100), StreetNoS NVARCHAR(100),
    BlockS NVARCHAR(100), BuildingS NVARCHAR(254), CityS NVARCHAR(100), ZipCodeS NVARCHAR(20), CountyS NVARCHAR(100),
    StateS NVARCHAR(3), CountryS NVARCHAR(3), Address2S NVARCHAR(50), Address3S NVARCHAR(50),
    GlbLocNumS NVARCHAR(50), StreetB NVARCHAR(100), StreetNoB NVARCHAR(100), BlockB NVARCHAR(100),
    BuildingB NVARCHAR(254), CityB NVARCHAR(100), ZipCodeB NVARCHAR(20), CountyB NVARCHAR(100), StateB NVARCHAR(3),
    CountryB NVARCHAR(3), Address2B NVARCHAR(50), Address3B NVARCHAR(50), GlbLocNumB NVARCHAR(50)
);

-- DRF3: header freight and expenses of ODRF
CREATE TABLE DRF3 (
    DocEntry INTEGER NOT NULL, LineNum INTEGER NOT NULL, ObjType INTEGER, ExpnsCode INTEGER, Comments NVARCHAR(254),
    TaxCode NVARCHAR(8), DistrbMthd CHAR(1) NOT NULL DEFAULT 'N', Status CHAR(1) NOT NULL DEFAULT 'O',
    LineTotal REAL, TotalFrgn REAL NOT NULL DEFAULT 0, BaseType INTEGER, BaseAbsEnt INTEGER, BaseLnNum INTEGER,
    PRIMARY KEY (DocEntry, LineNum)
);

-- DRF2: line expenses of ODRF (LineNum the document line, GroupNum the expense row)
CREATE TABLE DRF2 (
    DocEntry INTEGER NOT NULL, LineNum INTEGER NOT NULL, GroupNum INTEGER NOT NULL, ObjType INTEGER,
    ExpnsCode INTEGER, TaxCode NVARCHAR(8), Status CHAR(1) NOT NULL DEFAULT 'O', LineTotal REAL, TotalFrgn REAL NOT NULL DEFAULT 0,
    BaseType INTEGER, BaseAbsEnt INTEGER, BaseLnNum INTEGER, BaseGroup INTEGER,
    PRIMARY KEY (DocEntry, LineNum, GroupNum)
);

-- DRF7: packages of ODRF
CREATE TABLE DRF7 (
    DocEntry INTEGER NOT NULL, PackageNum INTEGER NOT NULL, ObjType INTEGER, PackageTyp NVARCHAR(30), Weight REAL,
    WeightUnit INTEGER, U_TRC_TRACK NVARCHAR(100), U_TRC_UCC NVARCHAR(50), U_TRC_CARTONCT NVARCHAR(20),
    U_TRC_PalletID NVARCHAR(50), U_PRIVARA_PalletID NVARCHAR(50), PRIMARY KEY (DocEntry, PackageNum)
);

-- DRF8: items in the packages of ODRF
CREATE TABLE DRF8 (
    DocEntry INTEGER NOT NULL, PackageNum INTEGER NOT NULL, ObjType INTEGER, ItemCode NVARCHAR(50), Quantity REAL,
    UomEntry INTEGER
);

-- DRF10: text and subtotal lines of ODRF (AftLineNum the VisOrder they follow)
CREATE TABLE DRF10 (
    DocEntry INTEGER NOT NULL, LineSeq INTEGER NOT NULL, ObjType INTEGER, AftLineNum INTEGER,
    LineType CHAR(1) NOT NULL DEFAULT 'T', LineText NVARCHAR(4000), PRIMARY KEY (DocEntry, LineSeq)
);

-- OWTQ: inventory transfer requests
CREATE TABLE OWTQ (
    DocEntry INTEGER PRIMARY KEY, DocNum INTEGER, ObjType INTEGER NOT NULL DEFAULT 1250000001, Series INTEGER,
    Handwrtten CHAR(1) NOT NULL DEFAULT 'N', DocType CHAR(1) NOT NULL DEFAULT 'I',
    DocStatus CHAR(1) NOT NULL DEFAULT 'O', CANCELED CHAR(1) NOT NULL DEFAULT 'N',
    Printed CHAR(1) NOT NULL DEFAULT 'N', Confirmed CHAR(1) NOT NULL DEFAULT 'Y', DocDate DATETIME COLLATE SAPDATE,
    DocDueDate DATETIME COLLATE SAPDATE, TaxDate DATETIME COLLATE SAPDATE, ReqDate DATETIME COLLATE SAPDATE, CancelDate DATETIME COLLATE SAPDATE, CreateDate DATETIME COLLATE SAPDATE,
    DocTime INTEGER, CardCode NVARCHAR(15), CardName NVARCHAR(100), NumAtCard NVARCHAR(100), CntctCode INTEGER,
    SlpCode INTEGER, GroupNum INTEGER, TrnspCode INTEGER, TrackNo NVARCHAR(30), Address NVARCHAR(254),
    Address2 NVARCHAR(254), ShipToCode NVARCHAR(50), PayToCode NVARCHAR(50), Comments NVARCHAR(254),
    JrnlMemo NVARCHAR(50), Ref1 NVARCHAR(11), Ref2 NVARCHAR(11), Filler NVARCHAR(8), ToWhsCode NVARCHAR(8),
    Pick CHAR(1) NOT NULL DEFAULT 'N', PickRmrk NVARCHAR(254), OriginType CHAR(1) NOT NULL DEFAULT 'M',
    Segment INTEGER, DocCur NVARCHAR(3), DocRate REAL, CurSource NVARCHAR(1), DocTotal REAL, DocTotalFC REAL,
    VatPercent REAL, VatSum REAL, VatSumFC REAL, VatSumSy REAL, DiscPrcnt REAL, DiscSum REAL, DiscSumFC REAL,
    DiscSumSy REAL, TotalExpns REAL, TotalExpFC REAL, TotalExpSC REAL, Volume REAL, VolUnit INTEGER, Weight REAL,
    WeightUnit INTEGER, BPLId INTEGER, BPLName NVARCHAR(100), VATRegNum NVARCHAR(32), U_TRC_DocLookupID NVARCHAR(50),
    U_TRC_PONm NVARCHAR(50), U_TRC_ConsSt NVARCHAR(50), U_TRC_StAb NVARCHAR(50), U_TRC_ASNT NVARCHAR(30),
    U_TRC_3PL NVARCHAR(50), U_TRC_NOEDI NVARCHAR(1), U_TRC_BOL NVARCHAR(50), U_TRC_PkTy NVARCHAR(30),
    U_TRC_APkTp NVARCHAR(30), U_TRC_SCAC NVARCHAR(30), U_TRC_CrPr NVARCHAR(50), U_TRC_EDDt NVARCHAR(30),
    U_TRC_Rtng NVARCHAR(100), U_TRC_STTp NVARCHAR(30), U_TRC_GWGU NVARCHAR(30), U_TRC_CrTr NVARCHAR(30),
    U_TRC_TrIn NVARCHAR(100), U_TRC_VdrN NVARCHAR(50), U_TRC_TrMt NVARCHAR(30), U_TRC_PrGp NVARCHAR(30),
    U_TRC_Stat NVARCHAR(30), U_TRC_TmSh NVARCHAR(30), U_TRC_UDF1 NVARCHAR(100), U_TRC_UDF2 NVARCHAR(100),
    U_TRC_UDF3 NVARCHAR(100), U_TRC_UDF8 NVARCHAR(100)
);

-- WTQ1: lines of OWTQ
CREATE TABLE WTQ1 (
    DocEntry INTEGER NOT NULL, LineNum INTEGER NOT NULL, VisOrder INTEGER,
    ObjType INTEGER NOT NULL DEFAULT 1250000001, LineStatus CHAR(1) NOT NULL DEFAULT 'O',
    TreeType CHAR(1) NOT NULL DEFAULT 'N', ItemCode NVARCHAR(50), Dscription NVARCHAR(100), Quantity REAL,
    OpenQty REAL, InvQty REAL, DelivrdQty REAL, PackQty REAL, Price REAL, PriceBefDi REAL, PriceAfVAT REAL,
    Rate REAL, DiscPrcnt REAL, LineTotal REAL, Commission REAL, WhsCode NVARCHAR(8), FromWhsCod NVARCHAR(8),
    ShipDate DATETIME COLLATE SAPDATE, ActDelDate DATETIME COLLATE SAPDATE, ShipToCode NVARCHAR(50), TrnsCode INTEGER, SlpCode INTEGER,
    BaseType INTEGER, BaseEntry INTEGER, BaseLine INTEGER, BaseRef NVARCHAR(16), BaseDocNum INTEGER,
    BaseCard NVARCHAR(15), TargetType INTEGER, PickIdNo INTEGER, PoTrgEntry INTEGER, PoTrgNum INTEGER,
    PoLineNum INTEGER, PcDocType INTEGER, AgrNo INTEGER, AgrLnNum INTEGER, unitMsr NVARCHAR(100), NumPerMsr REAL,
    UomEntry INTEGER, UomEntry2 INTEGER, UomCode NVARCHAR(20), UomCode2 NVARCHAR(20), SubCatNum NVARCHAR(50),
    VendorNum NVARCHAR(50), SerialNum NVARCHAR(17), CodeBars NVARCHAR(254), FreeTxt NVARCHAR(100),
    BlockNum NVARCHAR(100), BackOrdr CHAR(1) NOT NULL DEFAULT 'Y', OcrCode NVARCHAR(8), OcrCode2 NVARCHAR(8),
    OcrCode3 NVARCHAR(8), OcrCode4 NVARCHAR(8), OcrCode5 NVARCHAR(8), CogsOcrCod NVARCHAR(8), CogsOcrCo2 NVARCHAR(8),
    CogsOcrCo3 NVARCHAR(8), CogsOcrCo4 NVARCHAR(8), CogsOcrCo5 NVARCHAR(8), Project NVARCHAR(20), VatPrcnt REAL,
    VatGroup NVARCHAR(8), VatSum REAL, VatSumFrgn REAL, VatSumSy REAL, DedVatSum REAL, DedVatSumF REAL,
    DedVatSumS REAL, TaxCode NVARCHAR(8), TaxStatus CHAR(1) NOT NULL DEFAULT 'Y',
    TaxType CHAR(1) NOT NULL DEFAULT 'Y', DeferrTax CHAR(1) NOT NULL DEFAULT 'N',
    TaxOnly CHAR(1) NOT NULL DEFAULT 'N', PostTax CHAR(1) NOT NULL DEFAULT 'Y',
    TaxRelev CHAR(1) NOT NULL DEFAULT 'Y', ItmTaxType NVARCHAR(8), TaxPerUnit REAL, TotInclTax REAL, TaxDistSum REAL,
    TaxDistSFC REAL, TaxDistSSC REAL, Factor1 REAL, Factor2 REAL, Factor3 REAL, Factor4 REAL, Height1 REAL,
    Hght1Unit INTEGER, Height2 REAL, Hght2Unit INTEGER, Width1 REAL, Wdth1Unit INTEGER, Width2 REAL,
    Wdth2Unit INTEGER, Length1 REAL, Len1Unit INTEGER, length2 REAL, Len2Unit INTEGER, Volume REAL, VolUnit INTEGER,
    Weight1 REAL, Wght1Unit INTEGER, Weight2 REAL, Wght2Unit INTEGER, U_TRC_LNum NVARCHAR(20),
    U_TRC_TRACK_SOI NVARCHAR(100), U_TRC_PkSz NVARCHAR(30), U_TRC_PUOM NVARCHAR(30), U_TRC_InPk NVARCHAR(30),
    PRIMARY KEY (DocEntry, LineNum)
);

-- WTQ12: ship-to (S) and bill-to (B) address of OWTQ
CREATE TABLE WTQ12 (
    DocEntry INTEGER PRIMARY KEY, ObjectType INTEGER NOT NULL DEFAULT 1250000001, StreetS NVARCHAR(100),
    StreetNoS NVARCHAR(100), BlockS NVARCHAR(100), BuildingS NVARCHAR(254), CityS NVARCHAR(100),
    ZipCodeS NVARCHAR(20), CountyS NVARCHAR(100), StateS NVARCHAR(3), CountryS NVARCHAR(3), Address2S NVARCHAR(50),
    Address3S NVARCHAR(50), GlbLocNumS NVARCHAR(50), StreetB NVARCHAR(100), StreetNoB NVARCHAR(100),
    BlockB NVARCHAR(100), BuildingB NVARCHAR(254), CityB NVARCHAR(100), ZipCodeB NVARCHAR(20), CountyB NVARCHAR(100),
    StateB NVARCHAR(3), CountryB NVARCHAR(3), Address2B NVARCHAR(50), Address3B NVARCHAR(50),
    GlbLocNumB NVARCHAR(50)
);

-- WTQ3: header freight and expenses of OWTQ
CREATE TABLE WTQ3 (
    DocEntry INTEGER NOT NULL, LineNum INTEGER NOT NULL, ObjType INTEGER NOT NULL DEFAULT 1250000001,
    ExpnsCode INTEGER, Comments NVARCHAR(254), TaxCode NVARCHAR(8), DistrbMthd CHAR(1) NOT NULL DEFAULT 'N',
    Status CHAR(1) NOT NULL DEFAULT 'O', LineTotal REAL, TotalFrgn REAL NOT NULL DEFAULT 0, BaseType INTEGER, BaseAbsEnt INTEGER,
    BaseLnNum INTEGER, PRIMARY KEY (DocEntry, LineNum)
);

-- WTQ2: line expenses of OWTQ (LineNum the document line, GroupNum the expense row)
CREATE TABLE WTQ2 (
    DocEntry INTEGER NOT NULL, LineNum INTEGER NOT NULL, GroupNum INTEGER NOT NULL,
    ObjType INTEGER NOT NULL DEFAULT 1250000001, ExpnsCode INTEGER, TaxCode NVARCHAR(8),
    Status CHAR(1) NOT NULL DEFAULT 'O', LineTotal REAL, TotalFrgn REAL NOT NULL DEFAULT 0, BaseType INTEGER, BaseAbsEnt INTEGER,
    BaseLnNum INTEGER, BaseGroup INTEGER, PRIMARY KEY (DocEntry, LineNum, GroupNum)
);

-- WTQ7: packages of OWTQ
CREATE TABLE WTQ7 (
    DocEntry INTEGER NOT NULL, PackageNum INTEGER NOT NULL, ObjType INTEGER NOT NULL DEFAULT 1250000001,
    PackageTyp NVARCHAR(30), Weight REAL, WeightUnit INTEGER, U_TRC_TRACK NVARCHAR(100), U_TRC_UCC NVARCHAR(50),
    U_TRC_CARTONCT NVARCHAR(20), U_TRC_PalletID NVARCHAR(50), U_PRIVARA_PalletID NVARCHAR(50),
    PRIMARY KEY (DocEntry, PackageNum)
);

-- WTQ8: items in the packages of OWTQ
CREATE TABLE WTQ8 (
    DocEntry INTEGER NOT NULL, PackageNum INTEGER NOT NULL, ObjType INTEGER NOT NULL DEFAULT 1250000001,
    ItemCode NVARCHAR(50), Quantity REAL, UomEntry INTEGER
);

-- WTQ10: text and subtotal lines of OWTQ (AftLineNum the VisOrder they follow)
CREATE TABLE WTQ10 (
    DocEntry INTEGER NOT NULL, LineSeq INTEGER NOT NULL, ObjType INTEGER NOT NULL DEFAULT 1250000001,
    AftLineNum INTEGER, LineType CHAR(1) NOT NULL DEFAULT 'T', LineText NVARCHAR(4000),
    PRIMARY KEY (DocEntry, LineSeq)
);

-- OWTR: inventory transfers
CREATE TABLE OWTR (
    DocEntry INTEGER PRIMARY KEY, DocNum INTEGER, ObjType INTEGER NOT NULL DEFAULT 67, Series INTEGER,
    Handwrtten CHAR(1) NOT NULL DEFAULT 'N', DocType CHAR(1) NOT NULL DEFAULT 'I',
    DocStatus CHAR(1) NOT NULL DEFAULT 'O', CANCELED CHAR(1) NOT NULL DEFAULT 'N',
    Printed CHAR(1) NOT NULL DEFAULT 'N', Confirmed CHAR(1) NOT NULL DEFAULT 'Y', DocDate DATETIME COLLATE SAPDATE,
    DocDueDate DATETIME COLLATE SAPDATE, TaxDate DATETIME COLLATE SAPDATE, ReqDate DATETIME COLLATE SAPDATE, CancelDate DATETIME COLLATE SAPDATE, CreateDate DATETIME COLLATE SAPDATE,
    DocTime INTEGER, CardCode NVARCHAR(15), CardName NVARCHAR(100), NumAtCard NVARCHAR(100), CntctCode INTEGER,
    SlpCode INTEGER, GroupNum INTEGER, TrnspCode INTEGER, TrackNo NVARCHAR(30), Address NVARCHAR(254),
    Address2 NVARCHAR(254), ShipToCode NVARCHAR(50), PayToCode NVARCHAR(50), Comments NVARCHAR(254),
    JrnlMemo NVARCHAR(50), Ref1 NVARCHAR(11), Ref2 NVARCHAR(11), Filler NVARCHAR(8), ToWhsCode NVARCHAR(8),
    Pick CHAR(1) NOT NULL DEFAULT 'N', PickRmrk NVARCHAR(254), OriginType CHAR(1) NOT NULL DEFAULT 'M',
    Segment INTEGER, DocCur NVARCHAR(3), DocRate REAL, CurSource NVARCHAR(1), DocTotal REAL, DocTotalFC REAL,
    VatPercent REAL, VatSum REAL, VatSumFC REAL, VatSumSy REAL, DiscPrcnt REAL, DiscSum REAL, DiscSumFC REAL,
    DiscSumSy REAL, TotalExpns REAL, TotalExpFC REAL, TotalExpSC REAL, Volume REAL, VolUnit INTEGER, Weight REAL,
    WeightUnit INTEGER, BPLId INTEGER, BPLName NVARCHAR(100), VATRegNum NVARCHAR(32), U_TRC_DocLookupID NVARCHAR(50),
    U_TRC_PONm NVARCHAR(50), U_TRC_ConsSt NVARCHAR(50), U_TRC_StAb NVARCHAR(50), U_TRC_ASNT NVARCHAR(30),
    U_TRC_3PL NVARCHAR(50), U_TRC_NOEDI NVARCHAR(1), U_TRC_BOL NVARCHAR(50), U_TRC_PkTy NVARCHAR(30),
    U_TRC_APkTp NVARCHAR(30), U_TRC_SCAC NVARCHAR(30), U_TRC_CrPr NVARCHAR(50), U_TRC_EDDt NVARCHAR(30),
    U_TRC_Rtng NVARCHAR(100), U_TRC_STTp NVARCHAR(30), U_TRC_GWGU NVARCHAR(30), U_TRC_CrTr NVARCHAR(30),
    U_TRC_TrIn NVARCHAR(100), U_TRC_VdrN NVARCHAR(50), U_TRC_TrMt NVARCHAR(30), U_TRC_PrGp NVARCHAR(30),
    U_TRC_Stat NVARCHAR(30), U_TRC_TmSh NVARCHAR(30), U_TRC_UDF1 NVARCHAR(100), U_TRC_UDF2 NVARCHAR(100),
    U_TRC_UDF3 NVARCHAR(100), U_TRC_UDF8 NVARCHAR(100)
);

-- WTR1: lines of OWTR
CREATE TABLE WTR1 (
    DocEntry INTEGER NOT NULL, LineNum INTEGER NOT NULL, VisOrder INTEGER, ObjType INTEGER NOT NULL DEFAULT 67,
    LineStatus CHAR(1) NOT NULL DEFAULT 'O', TreeType CHAR(1) NOT NULL DEFAULT 'N', ItemCode NVARCHAR(50),
    Dscription NVARCHAR(100), Quantity REAL, OpenQty REAL, InvQty REAL, DelivrdQty REAL, PackQty REAL, Price REAL,
    PriceBefDi REAL, PriceAfVAT REAL, Rate REAL, DiscPrcnt REAL, LineTotal REAL, Commission REAL,
    WhsCode NVARCHAR(8), FromWhsCod NVARCHAR(8), ShipDate DATETIME COLLATE SAPDATE, ActDelDate DATETIME COLLATE SAPDATE, ShipToCode NVARCHAR(50),
    TrnsCode INTEGER, SlpCode INTEGER, BaseType INTEGER, BaseEntry INTEGER, BaseLine INTEGER, BaseRef NVARCHAR(16),
    BaseDocNum INTEGER, BaseCard NVARCHAR(15), TargetType INTEGER, PickIdNo INTEGER, PoTrgEntry INTEGER,
    PoTrgNum INTEGER, PoLineNum INTEGER, PcDocType INTEGER, AgrNo INTEGER, AgrLnNum INTEGER, unitMsr NVARCHAR(100),
    NumPerMsr REAL, UomEntry INTEGER, UomEntry2 INTEGER, UomCode NVARCHAR(20), UomCode2 NVARCHAR(20),
    SubCatNum NVARCHAR(50), VendorNum NVARCHAR(50), SerialNum NVARCHAR(17), CodeBars NVARCHAR(254),
    FreeTxt NVARCHAR(100), BlockNum NVARCHAR(100), BackOrdr CHAR(1) NOT NULL DEFAULT 'Y', OcrCode NVARCHAR(8),
    OcrCode2 NVARCHAR(8), OcrCode3 NVARCHAR(8), OcrCode4 NVARCHAR(8), OcrCode5 NVARCHAR(8), CogsOcrCod NVARCHAR(8),
    CogsOcrCo2 NVARCHAR(8), CogsOcrCo3 NVARCHAR(8), CogsOcrCo4 NVARCHAR(8), CogsOcrCo5 NVARCHAR(8),
    Project NVARCHAR(20), VatPrcnt REAL, VatGroup NVARCHAR(8), VatSum REAL, VatSumFrgn REAL, VatSumSy REAL,
    DedVatSum REAL, DedVatSumF REAL, DedVatSumS REAL, TaxCode NVARCHAR(8), TaxStatus CHAR(1) NOT NULL DEFAULT 'Y',
    TaxType CHAR(1) NOT NULL DEFAULT 'Y', DeferrTax CHAR(1) NOT NULL DEFAULT 'N',
    TaxOnly CHAR(1) NOT NULL DEFAULT 'N', PostTax CHAR(1) NOT NULL DEFAULT 'Y',
    TaxRelev CHAR(1) NOT NULL DEFAULT 'Y', ItmTaxType NVARCHAR(8), TaxPerUnit REAL, TotInclTax REAL, TaxDistSum REAL,
    TaxDistSFC REAL, TaxDistSSC REAL, Factor1 REAL, Factor2 REAL, Factor3 REAL, Factor4 REAL, Height1 REAL,
    Hght1Unit INTEGER, Height2 REAL, Hght2Unit INTEGER, Width1 REAL, Wdth1Unit INTEGER, Width2 REAL,
    Wdth2Unit INTEGER, Length1 REAL, Len1Unit INTEGER, length2 REAL, Len2Unit INTEGER, Volume REAL, VolUnit INTEGER,
    Weight1 REAL, Wght1Unit INTEGER, Weight2 REAL, Wght2Unit INTEGER, U_TRC_LNum NVARCHAR(20),
    U_TRC_TRACK_SOI NVARCHAR(100), U_TRC_PkSz NVARCHAR(30), U_TRC_PUOM NVARCHAR(30), U_TRC_InPk NVARCHAR(30),
    PRIMARY KEY (DocEntry, LineNum)
);

-- WTR12: ship-to (S) and bill-to (B) address of OWTR
CREATE TABLE WTR12 (
    DocEntry INTEGER PRIMARY KEY, ObjectType INTEGER NOT NULL DEFAULT 67, StreetS NVARCHAR(100),
    StreetNoS NVARCHAR(100), BlockS NVARCHAR(100), BuildingS NVARCHAR(254), CityS NVARCHAR(100),
    ZipCodeS NVARCHAR(20), CountyS NVARCHAR(100), StateS NVARCHAR(3), CountryS NVARCHAR(3), Address2S NVARCHAR(50),
    Address3S NVARCHAR(50), GlbLocNumS NVARCHAR(50), StreetB NVARCHAR(100), StreetNoB NVARCHAR(100),
    BlockB NVARCHAR(100), BuildingB NVARCHAR(254), CityB NVARCHAR(100), ZipCodeB NVARCHAR(20), CountyB NVARCHAR(100),
    StateB NVARCHAR(3), CountryB NVARCHAR(3), Address2B NVARCHAR(50), Address3B NVARCHAR(50),
    GlbLocNumB NVARCHAR(50)
);

-- WTR3: header freight and expenses of OWTR
CREATE TABLE WTR3 (
    DocEntry INTEGER NOT NULL, LineNum INTEGER NOT NULL, ObjType INTEGER NOT NULL DEFAULT 67, ExpnsCode INTEGER,
    Comments NVARCHAR(254), TaxCode NVARCHAR(8), DistrbMthd CHAR(1) NOT NULL DEFAULT 'N',
    Status CHAR(1) NOT NULL DEFAULT 'O', LineTotal REAL, TotalFrgn REAL NOT NULL DEFAULT 0, BaseType INTEGER, BaseAbsEnt INTEGER,
    BaseLnNum INTEGER, PRIMARY KEY (DocEntry, LineNum)
);

-- WTR2: line expenses of OWTR (LineNum the document line, GroupNum the expense row)
CREATE TABLE WTR2 (
    DocEntry INTEGER NOT NULL, LineNum INTEGER NOT NULL, GroupNum INTEGER NOT NULL,
    ObjType INTEGER NOT NULL DEFAULT 67, ExpnsCode INTEGER, TaxCode NVARCHAR(8), Status CHAR(1) NOT NULL DEFAULT 'O',
    LineTotal REAL, TotalFrgn REAL NOT NULL DEFAULT 0, BaseType INTEGER, BaseAbsEnt INTEGER, BaseLnNum INTEGER, BaseGroup INTEGER,
    PRIMARY KEY (DocEntry, LineNum, GroupNum)
);

-- WTR7: packages of OWTR
CREATE TABLE WTR7 (
    DocEntry INTEGER NOT NULL, PackageNum INTEGER NOT NULL, ObjType INTEGER NOT NULL DEFAULT 67,
    PackageTyp NVARCHAR(30), Weight REAL, WeightUnit INTEGER, U_TRC_TRACK NVARCHAR(100), U_TRC_UCC NVARCHAR(50),
    U_TRC_CARTONCT NVARCHAR(20), U_TRC_PalletID NVARCHAR(50), U_PRIVARA_PalletID NVARCHAR(50),
    PRIMARY KEY (DocEntry, PackageNum)
);

-- WTR8: items in the packages of OWTR
CREATE TABLE WTR8 (
    DocEntry INTEGER NOT NULL, PackageNum INTEGER NOT NULL, ObjType INTEGER NOT NULL DEFAULT 67,
    ItemCode NVARCHAR(50), Quantity REAL, UomEntry INTEGER
);

-- WTR10: text and subtotal lines of OWTR (AftLineNum the VisOrder they follow)
CREATE TABLE WTR10 (
    DocEntry INTEGER NOT NULL, LineSeq INTEGER NOT NULL, ObjType INTEGER NOT NULL DEFAULT 67, AftLineNum INTEGER,
    LineType CHAR(1) NOT NULL DEFAULT 'T', LineText NVARCHAR(4000), PRIMARY KEY (DocEntry, LineSeq)
);

-- OPKG: package types (joined to *7.PackageTyp on PkgType)
CREATE TABLE OPKG (
    PkgCode INTEGER PRIMARY KEY, PkgType NVARCHAR(30), Length1 REAL, Len1Unit INTEGER, length2 REAL,
    Len2Unit INTEGER, Width1 REAL, Wdth1Unit INTEGER, Width2 REAL, Wdth2Unit INTEGER, Height1 REAL,
    Hght1Unit INTEGER, Height2 REAL, Hght2Unit INTEGER, Volume REAL, VolUnit INTEGER, Weight1 REAL, WghtUnit INTEGER,
    Weight2 REAL, Wght2Unit INTEGER
);
