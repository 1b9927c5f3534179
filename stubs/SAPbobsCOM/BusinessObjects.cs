// Stand-in for SAP Business One's DI API (SAPbobsCOM): the business objects other than Documents:
// BusinessPartners (with BPAddresses and ContactEmployees), StockTransfer (with StockTransfer_Lines
// and StockTransferLinesBinAllocations; also used for transfer requests), PickLists and
// PickLists_Lines, ProductTrees and ProductTrees_Lines, the BlanketAgreementsService with
// BlanketAgreement and its item lines. Values are held in memory (line collections as LineList)
// until Add or Update writes them. All of them read and write the company database through
// CompanyData (Documents.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SAPbobsCOM
{
    // A business partner: OCRD, its addresses in CRD1 and its contact persons in OCPR.
    public class BusinessPartners : IBusinessPartners
    {
        private const string ObjectCode = "2";

        private static readonly RowMap PartnerMap = new RowMap(typeof(BusinessPartners), new Dictionary<string, string>
        {
            { "EmailAddress", "E_Mail" },
        });

        private static readonly RowMap AddressMap = new RowMap(typeof(BPAddresses), new Dictionary<string, string>
        {
            { "AddressName", "Address" }, { "AddressType", "AdresType" }, { "AddressName2", "Address2" }, { "AddressName3", "Address3" },
        });

        private static readonly RowMap ContactMap = new RowMap(typeof(ContactEmployees), new Dictionary<string, string>
        {
            { "E_Mail", "E_MailL" }, { "Phone1", "Tel1" },
        });

        private readonly LineList values = new LineList();
        private readonly BPAddresses addresses = new BPAddresses();
        private readonly ContactEmployees contactEmployees = new ContactEmployees();
        // The partner's properties 1 to 64 (set_Properties), by number; stored in OCRD.QryGroup<n>.
        private readonly Dictionary<int, BoYesNoEnum> properties = new Dictionary<int, BoYesNoEnum>();
        // The OCRD row the partner was read from (GetByKey or Add), else null.
        private Dictionary<string, object> loaded;

        internal BusinessPartners(Company company)
        {
            Company = company;
        }

        internal Company Company { get; private set; }

        public BPAddresses Addresses { get { return addresses; } }
        public string CardCode { get { return values.Get<string>("CardCode"); } set { values.Set("CardCode", value); } }
        public string CardName { get { return values.Get<string>("CardName"); } set { values.Set("CardName", value); } }
        public ContactEmployees ContactEmployees { get { return contactEmployees; } }
        public string EmailAddress { get { return values.Get<string>("EmailAddress"); } set { values.Set("EmailAddress", value); } }
        public string Password { get { return values.Get<string>("Password"); } set { values.Set("Password", value); } }
        public string Phone1 { get { return values.Get<string>("Phone1"); } set { values.Set("Phone1", value); } }
        public int Series { get { return values.Get<int>("Series"); } set { values.Set("Series", value); } }

        // Adds the partner. A numbering series (Series, NNM1 object 2) that is not manual makes the
        // card code (BeginStr, NextNumber padded to NumSize, EndStr) and moves on; as in the DI API
        // the object keeps the values it was given.
        public int Add()
        {
            return Write(false, () =>
            {
                Dictionary<string, object> row = PartnerMap.ToRow(values.Rows[0]);
                if (Series > 0)
                {
                    Dictionary<string, object> series = CompanyData.Rows(Company, "SELECT * FROM NNM1 WHERE Series = @p0 AND ObjectCode = @p1", Series, ObjectCode).FirstOrDefault();
                    if (series == null)
                    {
                        throw new StandInError(StandInError.Invalid, "[OCRD.Series] Series " + Series + " does not exist for business partners.");
                    }
                    if (!"Y".Equals(series.ContainsKey("IsManual") ? series["IsManual"] : null))
                    {
                        int size;
                        int.TryParse(ColumnValues.Text(series, "NumSize"), out size);
                        row["CardCode"] = ColumnValues.Text(series["BeginStr"]) + ColumnValues.Text(series["NextNumber"]).PadLeft(size, '0') + ColumnValues.Text(series["EndStr"]);
                        CompanyData.Execute(Company, "UPDATE NNM1 SET NextNumber = NextNumber + 1 WHERE Series = @p0", Series);
                    }
                }
                string cardCode = ColumnValues.Text(row, "CardCode");
                if (cardCode.Length == 0)
                {
                    throw new StandInError(StandInError.Invalid, "[OCRD.CardCode] No code is set for the business partner.");
                }
                if (CompanyData.Rows(Company, "SELECT 1 FROM OCRD WHERE CardCode = @p0", cardCode).Count > 0)
                {
                    throw new StandInError(StandInError.Invalid, "[OCRD.CardCode] Business partner '" + cardCode + "' already exists.");
                }
                if (!row.ContainsKey("CardType"))
                {
                    row["CardType"] = "C";
                }
                PutProperties(row);
                CompanyData.Insert(Company, "OCRD", row);
                SaveAddressesAndContacts(cardCode, row);
                return cardCode;
            });
        }

        public bool GetByKey(string cardCode)
        {
            Dictionary<string, object> row = CompanyData.Rows(Company, "SELECT * FROM OCRD WHERE CardCode = @p0", cardCode ?? string.Empty).FirstOrDefault();
            if (row == null)
            {
                Company.SetLastError(StandInError.NotFound, "No matching records found: business partner '" + cardCode + "' does not exist.");
                return false;
            }
            loaded = row;
            values.Load(new List<Dictionary<string, object>> { PartnerMap.FromRow(row) });
            properties.Clear();
            for (int i = 1; i <= 64; i++)
            {
                if (row.ContainsKey("QryGroup" + i))
                {
                    properties[i] = "Y".Equals(row["QryGroup" + i]) ? BoYesNoEnum.tYES : BoYesNoEnum.tNO;
                }
            }
            addresses.Data.Load(CompanyData.Rows(Company, "SELECT * FROM CRD1 WHERE CardCode = @p0 ORDER BY rowid", cardCode).Select(AddressMap.FromRow).ToList());
            contactEmployees.Data.Load(CompanyData.Rows(Company, "SELECT * FROM OCPR WHERE CardCode = @p0 ORDER BY CntctCode", cardCode).Select(r => ContactMap.FromLoadedRow(r)).ToList());
            return true;
        }

        public void set_Properties(int index, BoYesNoEnum value)
        {
            properties[index] = value;
        }

        // Writes the changed partner values, its addresses and its contact persons.
        public int Update()
        {
            return Write(true, () =>
            {
                if (loaded == null)
                {
                    throw new StandInError(StandInError.Invalid, "The business partner has not been read (GetByKey) or added.");
                }
                string cardCode = ColumnValues.Text(loaded["CardCode"]);
                Dictionary<string, object> row = PartnerMap.ToRow(values.Rows[0]);
                row.Remove("CardCode");
                row.Remove("Series");
                PutProperties(row);
                CompanyData.Update(Company, "OCRD", row, new Dictionary<string, object> { { "CardCode", cardCode } });
                SaveAddressesAndContacts(cardCode, row);
                return cardCode;
            });
        }

        private void PutProperties(Dictionary<string, object> row)
        {
            foreach (KeyValuePair<int, BoYesNoEnum> property in properties)
            {
                row["QryGroup" + property.Key] = ColumnValues.ToColumn(property.Value);
            }
        }

        // Rewrites the partner's addresses (CRD1) and contact persons (OCPR; a contact keeps its
        // CntctCode, a new one gets the next). The first ship-to and bill-to addresses become the
        // partner's defaults, the first contact its contact person.
        private void SaveAddressesAndContacts(string cardCode, Dictionary<string, object> partnerRow)
        {
            Dictionary<string, object> defaults = new Dictionary<string, object>();
            CompanyData.Delete(Company, "CRD1", new Dictionary<string, object> { { "CardCode", cardCode } });
            int lineNum = 0;
            foreach (Dictionary<string, object> address in addresses.Data.Rows.Where(a => !LineList.IsEmpty(a)))
            {
                Dictionary<string, object> row = AddressMap.ToRow(address);
                if (ColumnValues.Text(row, "Address").Length == 0)
                {
                    throw new StandInError(StandInError.Invalid, "[CRD1.Address] An address of business partner '" + cardCode + "' has no name.");
                }
                row["CardCode"] = cardCode;
                row["LineNum"] = lineNum++;
                if (!row.ContainsKey("AdresType"))
                {
                    row["AdresType"] = ColumnValues.ToColumn(BoAddressType.bo_ShipTo);
                }
                string defaultColumn = "S".Equals(row["AdresType"]) ? "ShipToDef" : "BillToDef";
                if (!defaults.ContainsKey(defaultColumn) && (loaded == null || ColumnValues.Text(loaded, defaultColumn).Length == 0))
                {
                    defaults[defaultColumn] = row["Address"];
                }
                CompanyData.Insert(Company, "CRD1", row);
            }

            List<object> kept = new List<object>();
            foreach (Dictionary<string, object> contact in contactEmployees.Data.Rows.Where(c => !LineList.IsEmpty(c)))
            {
                Dictionary<string, object> row = ContactMap.ToRow(contact);
                row["CardCode"] = cardCode;
                object contactRow;
                if (contact.TryGetValue(Documents.LoadedRow, out contactRow))
                {
                    object code = ((Dictionary<string, object>)contactRow)["CntctCode"];
                    kept.Add(code);
                    CompanyData.Update(Company, "OCPR", row, new Dictionary<string, object> { { "CntctCode", code } });
                    continue;
                }
                if (ColumnValues.Text(row, "Name").Length == 0)
                {
                    throw new StandInError(StandInError.Invalid, "[OCPR.Name] A contact person of business partner '" + cardCode + "' has no name.");
                }
                row["CntctCode"] = CompanyData.NextNumber(Company, "OCPR", "CntctCode");
                kept.Add(row["CntctCode"]);
                CompanyData.Insert(Company, "OCPR", row);
                if (!defaults.ContainsKey("CntctPrsn") && (loaded == null || ColumnValues.Text(loaded, "CntctPrsn").Length == 0))
                {
                    defaults["CntctPrsn"] = row["Name"];
                }
            }
            foreach (Dictionary<string, object> gone in CompanyData.Rows(Company, "SELECT CntctCode FROM OCPR WHERE CardCode = @p0", cardCode).Where(r => !kept.Any(k => ColumnValues.Text(k) == ColumnValues.Text(r["CntctCode"]))))
            {
                CompanyData.Delete(Company, "OCPR", new Dictionary<string, object> { { "CntctCode", gone["CntctCode"] } });
            }
            CompanyData.Update(Company, "OCRD", defaults, new Dictionary<string, object> { { "CardCode", cardCode } });
        }

        // Runs one write in a transaction (then, with reload, reads the partner it leaves behind) and
        // turns a refusal into the DI API's return code and last error.
        private int Write(bool reload, Func<string> write)
        {
            string cardCode;
            try
            {
                cardCode = CompanyData.InTransaction(Company, write);
            }
            catch (StandInError e)
            {
                Company.SetLastError(e.Code, e.Message);
                return e.Code;
            }
            if (reload)
            {
                GetByKey(cardCode);
            }
            Company.SetLastError(0, string.Empty);
            return 0;
        }
    }

    public class BPAddresses : IBPAddresses
    {
        private readonly LineList lines = new LineList();

        internal BPAddresses()
        {
        }

        internal LineList Data
        {
            get { return lines; }
        }

        public string AddressName { get { return lines.Get<string>("AddressName"); } set { lines.Set("AddressName", value); } }
        public string AddressName2 { get { return lines.Get<string>("AddressName2"); } set { lines.Set("AddressName2", value); } }
        public string AddressName3 { get { return lines.Get<string>("AddressName3"); } set { lines.Set("AddressName3", value); } }
        public BoAddressType AddressType { get { return lines.Get<BoAddressType>("AddressType"); } set { lines.Set("AddressType", value); } }
        public string Block { get { return lines.Get<string>("Block"); } set { lines.Set("Block", value); } }
        public string Building { get { return lines.Get<string>("Building"); } set { lines.Set("Building", value); } }
        public string City { get { return lines.Get<string>("City"); } set { lines.Set("City", value); } }
        public int Count { get { return lines.Count; } }
        public string Country { get { return lines.Get<string>("Country"); } set { lines.Set("Country", value); } }
        public string County { get { return lines.Get<string>("County"); } set { lines.Set("County", value); } }
        public string State { get { return lines.Get<string>("State"); } set { lines.Set("State", value); } }
        public string Street { get { return lines.Get<string>("Street"); } set { lines.Set("Street", value); } }
        public string StreetNo { get { return lines.Get<string>("StreetNo"); } set { lines.Set("StreetNo", value); } }
        public string ZipCode { get { return lines.Get<string>("ZipCode"); } set { lines.Set("ZipCode", value); } }

        public void Add()
        {
            lines.Add();
        }

        public void SetCurrentLine(int lineNum)
        {
            lines.SetCurrentLine(lineNum);
        }
    }

    public class ContactEmployees : IContactEmployees
    {
        private readonly LineList lines = new LineList();

        internal ContactEmployees()
        {
        }

        internal LineList Data
        {
            get { return lines; }
        }

        public int Count { get { return lines.Count; } }
        public string E_Mail { get { return lines.Get<string>("E_Mail"); } set { lines.Set("E_Mail", value); } }
        public string FirstName { get { return lines.Get<string>("FirstName"); } set { lines.Set("FirstName", value); } }
        public string LastName { get { return lines.Get<string>("LastName"); } set { lines.Set("LastName", value); } }
        public string Name { get { return lines.Get<string>("Name"); } set { lines.Set("Name", value); } }
        public string Phone1 { get { return lines.Get<string>("Phone1"); } set { lines.Set("Phone1", value); } }

        public void Add()
        {
            lines.Add();
        }

        public void SetCurrentLine(int lineNum)
        {
            lines.SetCurrentLine(lineNum);
        }
    }

    // An inventory transfer (object type 67: OWTR, lines WTR1) or an inventory transfer request
    // (1250000001: OWTQ, WTQ1). Values are stored in the columns of their names or of SAP's names
    // (FromWarehouse in Filler, ToWarehouse in ToWhsCode, SalesPersonCode in SlpCode, ContactPerson
    // in CntctCode); user fields are the tables' U_ columns. A line's batches and serial numbers are
    // a serial/batch log entry of the document line (OITL with ITL1, the numbers in OBTN and OSRN by
    // DistNumber; the line's latest entry counts): a request's are allocations (StockEff 2,
    // AllocQty), which GetByKey reads and Update rewrites; a transfer's move stock (StockEff 1,
    // Quantity out of the from-warehouse and into the to-warehouse). Add (transfers only) checks the
    // items, warehouses, batches, serials and bins, moves the stock (OITW, and OIBQ by the bin
    // allocations) and lowers the open quantity of the request lines it is based on (BaseType
    // InventoryTransferRequest), closing a line and then the request when nothing is left open.
    public class StockTransfer : IStockTransfer
    {
        private const int TransferRequest = 1250000001;
        // The plug-in's InvBaseDocTypeEnum ordinal for a line based on a transfer request (BSPSAPB1.FieldValues.cs).
        private const int BaseTransferRequest = 5;
        // Where a line keeps its loaded batches and serial numbers, to see whether Update changes them.
        private const string LoadedLots = "\u0001Lots";

        private static readonly RowMap HeaderMap = new RowMap(typeof(StockTransfer), new Dictionary<string, string>
        {
            { "ContactPerson", "CntctCode" }, { "FromWarehouse", "Filler" }, { "ToWarehouse", "ToWhsCode" }, { "SalesPersonCode", "SlpCode" },
        });

        private static readonly RowMap LineMap = new RowMap(typeof(StockTransfer_Lines), new Dictionary<string, string>(), "BaseType");

        private readonly LineList header = new LineList();
        private readonly StockTransfer_Lines lines;
        private readonly string headerTable;
        private readonly string lineTable;
        private UserFields userFields;

        internal StockTransfer(Company company, BoObjectTypes objectType)
        {
            Company = company;
            ObjectType = objectType;
            headerTable = IsRequest ? "OWTQ" : "OWTR";
            lineTable = IsRequest ? "WTQ1" : "WTR1";
            lines = new StockTransfer_Lines(() => CompanyData.NewUserFields(Company, lineTable, null));
            userFields = CompanyData.NewUserFields(company, headerTable, null);
        }

        internal Company Company { get; private set; }
        internal BoObjectTypes ObjectType { get; private set; }

        private bool IsRequest
        {
            get { return (int)ObjectType == TransferRequest; }
        }

        public string Address { get { return header.Get<string>("Address"); } set { header.Set("Address", value); } }
        public string CardCode { get { return header.Get<string>("CardCode"); } set { header.Set("CardCode", value); } }
        public string CardName { get { return header.Get<string>("CardName"); } set { header.Set("CardName", value); } }
        public int ContactPerson { get { return header.Get<int>("ContactPerson"); } set { header.Set("ContactPerson", value); } }
        public int DocEntry { get { return header.Get<int>("DocEntry"); } }
        public int DocNum { get { return header.Get<int>("DocNum"); } set { header.Set("DocNum", value); } }
        public string FromWarehouse { get { return header.Get<string>("FromWarehouse"); } set { header.Set("FromWarehouse", value); } }
        public StockTransfer_Lines Lines { get { return lines; } }
        public int PriceList { get { return header.Get<int>("PriceList"); } set { header.Set("PriceList", value); } }
        public int SalesPersonCode { get { return header.Get<int>("SalesPersonCode"); } set { header.Set("SalesPersonCode", value); } }
        public string ToWarehouse { get { return header.Get<string>("ToWarehouse"); } set { header.Set("ToWarehouse", value); } }
        public UserFields UserFields { get { return userFields; } }

        // Adds the transfer; a set DocNum is not kept: the number comes from the default series of
        // object 67 (ONNM, NNM1), else one above the highest.
        public int Add()
        {
            if (IsRequest)
            {
                // Adding a transfer request throws here, unlike the DI API, where a StockTransfer
                // created for oInventoryTransferRequest can be added.
                throw new NotImplementedException("Adding a transfer request is not in the stand-in.");
            }
            return Write(() =>
            {
                string from = FromWarehouse;
                string to = ToWarehouse;
                Dictionary<string, object> fromWarehouse = RequireWarehouse(from, "Filler");
                Dictionary<string, object> toWarehouse = RequireWarehouse(to, "ToWhsCode");
                if (!lines.Data.Rows.Any(l => !LineList.IsEmpty(l)))
                {
                    throw new StandInError(StandInError.Invalid, "The transfer has no lines.");
                }
                int docEntry = CompanyData.NextNumber(Company, headerTable, "DocEntry");
                Dictionary<string, object> row = HeaderMap.ToRow(header.Rows[0]);
                CompanyData.PutUserFields(userFields.Fields, row);
                row["DocEntry"] = docEntry;
                row["ObjType"] = (int)ObjectType;
                row["DocNum"] = NextDocNum(row);
                if (CardCode.Length > 0)
                {
                    Dictionary<string, object> partner = CompanyData.Rows(Company, "SELECT CardName FROM OCRD WHERE CardCode = @p0", CardCode).FirstOrDefault();
                    if (partner == null)
                    {
                        throw new StandInError(StandInError.Invalid, "[OWTR.CardCode] Business partner '" + CardCode + "' does not exist.");
                    }
                    ColumnValues.SetDefault(row, "CardName", partner["CardName"]);
                }
                ColumnValues.SetDefault(row, "DocDate", ColumnValues.ToColumn(DateTime.Today));
                ColumnValues.SetDefault(row, "TaxDate", row["DocDate"]);
                CompanyData.Insert(Company, headerTable, row);

                List<int> requests = new List<int>();
                int lineNum = 0;
                foreach (Dictionary<string, object> line in lines.Data.Rows.Where(l => !LineList.IsEmpty(l)))
                {
                    string at = "[WTR1.ItemCode][line: " + (lineNum + 1) + "] ";
                    Dictionary<string, object> lineRow = LineMap.ToRow(line);
                    string itemCode = ColumnValues.Text(lineRow, "ItemCode");
                    Dictionary<string, object> item = CompanyData.Rows(Company, "SELECT ItemName, ManBtchNum, ManSerNum FROM OITM WHERE ItemCode = @p0", itemCode).FirstOrDefault();
                    if (item == null)
                    {
                        throw new StandInError(StandInError.Invalid, at + "Item '" + itemCode + "' does not exist.");
                    }
                    double quantity = line.ContainsKey("Quantity") ? (double)line["Quantity"] : 0;
                    if (quantity <= 0)
                    {
                        throw new StandInError(StandInError.Invalid, at + "The quantity of item '" + itemCode + "' must be above zero.");
                    }
                    lineRow["DocEntry"] = docEntry;
                    lineRow["LineNum"] = lineNum;
                    lineRow["VisOrder"] = lineNum;
                    lineRow["ObjType"] = (int)ObjectType;
                    lineRow["WhsCode"] = to;
                    lineRow["FromWhsCod"] = from;
                    lineRow["OpenQty"] = quantity;
                    ColumnValues.SetDefault(lineRow, "Dscription", item["ItemName"]);
                    if (line.ContainsKey("BaseType") && Convert.ToInt32(line["BaseType"], CultureInfo.InvariantCulture) == BaseTransferRequest)
                    {
                        lineRow["BaseType"] = TransferRequest;
                        requests.Add(ReceiveFromRequest(lineRow, itemCode, quantity, at));
                    }
                    CompanyData.Insert(Company, lineTable, lineRow);

                    List<Dictionary<string, object>> numbers = Numbers(line, itemCode, item, quantity, at);
                    if (numbers.Count > 0)
                    {
                        StockMoves.Log(Company, (int)ObjectType, itemCode, docEntry, row["DocNum"], lineNum, from, 1, -quantity, numbers.Select(n => Negated(n)).ToList());
                        StockMoves.Log(Company, (int)ObjectType, itemCode, docEntry, row["DocNum"], lineNum, to, 1, quantity, numbers);
                    }
                    MoveBinStock(line, itemCode, quantity, fromWarehouse, toWarehouse, at);
                    AddStock(itemCode, from, -quantity);
                    AddStock(itemCode, to, quantity);
                    lineNum++;
                }
                foreach (int request in requests.Distinct())
                {
                    CompanyData.Execute(Company, "UPDATE OWTQ SET DocStatus = @p0 WHERE DocEntry = @p1 AND NOT EXISTS (SELECT 1 FROM WTQ1 WHERE DocEntry = @p1 AND LineStatus = @p2)", "C", request, "O");
                }
                return docEntry;
            });
        }

        public bool GetByKey(int docEntry)
        {
            Dictionary<string, object> row = CompanyData.Rows(Company, "SELECT * FROM " + headerTable + " WHERE DocEntry = @p0", docEntry).FirstOrDefault();
            if (row == null)
            {
                Company.SetLastError(StandInError.NotFound, "No matching records found: " + headerTable + " has no document with DocEntry " + docEntry + ".");
                return false;
            }
            Dictionary<string, object> values = HeaderMap.FromLoadedRow(row);
            header.Load(new List<Dictionary<string, object>> { values });
            userFields = CompanyData.NewUserFields(Company, headerTable, row);

            // The numbers of the latest serial/batch log entry of each line.
            List<Dictionary<string, object>> lots = CompanyData.Rows(Company,
                "SELECT OITL.DocLine, OBTN.DistNumber AS Batch, OSRN.DistNumber AS Serial, OSRN.SysNumber AS SysNumber, "
                + "CASE WHEN OITL.StockEff = 2 THEN ITL1.AllocQty ELSE ITL1.Quantity END AS Qty "
                + "FROM OITL JOIN ITL1 ON ITL1.LogEntry = OITL.LogEntry JOIN OITM ON OITM.ItemCode = OITL.ItemCode "
                + "LEFT JOIN OBTN ON OITM.ManBtchNum = @p2 AND OBTN.ItemCode = ITL1.ItemCode AND OBTN.AbsEntry = ITL1.MdAbsEntry "
                + "LEFT JOIN OSRN ON OITM.ManSerNum = @p2 AND OSRN.ItemCode = ITL1.ItemCode AND OSRN.AbsEntry = ITL1.MdAbsEntry "
                + "WHERE OITL.LogEntry IN (SELECT MAX(LogEntry) FROM OITL WHERE DocType = @p0 AND DocEntry = @p1 GROUP BY DocLine) ORDER BY ITL1.MdAbsEntry",
                (int)ObjectType, docEntry, "Y");
            List<Dictionary<string, object>> lineValues = new List<Dictionary<string, object>>();
            foreach (Dictionary<string, object> lineRow in CompanyData.Rows(Company, "SELECT * FROM " + lineTable + " WHERE DocEntry = @p0 ORDER BY VisOrder, LineNum", docEntry))
            {
                Dictionary<string, object> line = LineMap.FromLoadedRow(lineRow, Company, lineTable);
                BatchNumbers batches = new BatchNumbers();
                SerialNumbers serials = new SerialNumbers();
                foreach (Dictionary<string, object> lot in lots.Where(l => ColumnValues.Text(l["DocLine"]) == ColumnValues.Text(lineRow["LineNum"])))
                {
                    double quantity = Convert.ToDouble(lot["Qty"], CultureInfo.InvariantCulture);
                    if (lot["Batch"] != null && quantity != 0)
                    {
                        if (batches.BatchNumber.Length > 0)
                        {
                            batches.Add();
                        }
                        batches.BatchNumber = ColumnValues.Text(lot["Batch"]);
                        batches.Quantity = quantity;
                    }
                    else if (lot["Serial"] != null && quantity != 0)
                    {
                        if (serials.InternalSerialNumber.Length > 0)
                        {
                            serials.Add();
                        }
                        serials.InternalSerialNumber = ColumnValues.Text(lot["Serial"]);
                        serials.SystemSerialNumber = Convert.ToInt32(lot["SysNumber"], CultureInfo.InvariantCulture);
                        serials.BaseLineNumber = Convert.ToInt32(lineRow["LineNum"], CultureInfo.InvariantCulture);
                        serials.Quantity = quantity;
                    }
                }
                line["BatchNumbers"] = batches;
                line["SerialNumbers"] = serials;
                line[LoadedLots] = LotsText(line);
                lineValues.Add(line);
            }
            lines.Data.Load(lineValues);
            return true;
        }

        // Writes the lines' changed batch and serial allocations (all the plug-in changes on a
        // request) as a new log entry per line.
        public int Update()
        {
            if (!IsRequest)
            {
                throw new NotImplementedException("Updating an inventory transfer is not in the stand-in.");
            }
            return Write(() =>
            {
                if (DocEntry <= 0)
                {
                    throw new StandInError(StandInError.Invalid, "The transfer request has not been read (GetByKey).");
                }
                // Only lines whose batches or serial numbers changed are written, and only those
                // allocations. Header values, line values and user fields set before Update are
                // not stored. The DI API's Update writes those changes too.
                foreach (Dictionary<string, object> line in lines.Data.Rows.Where(l => l.ContainsKey(Documents.LoadedRow) && !Equals(l[LoadedLots], LotsText(l))))
                {
                    Dictionary<string, object> lineRow = (Dictionary<string, object>)line[Documents.LoadedRow];
                    string itemCode = ColumnValues.Text(lineRow["ItemCode"]);
                    string at = "[WTQ1.ItemCode][line: " + (Convert.ToInt32(lineRow["LineNum"], CultureInfo.InvariantCulture) + 1) + "] ";
                    Dictionary<string, object> item = CompanyData.Rows(Company, "SELECT ManBtchNum, ManSerNum FROM OITM WHERE ItemCode = @p0", itemCode).FirstOrDefault();
                    List<Dictionary<string, object>> numbers = Numbers(line, itemCode, item, -1, at);
                    StockMoves.Log(Company, (int)ObjectType, itemCode, DocEntry, DocNum, lineRow["LineNum"], ColumnValues.Text(lineRow["FromWhsCod"]), 2, numbers.Sum(n => (double)n["Quantity"]), numbers);
                }
                return DocEntry;
            });
        }

        // The request line that a transfer line is based on (BaseEntry, BaseLine: its LineNum) loses
        // the quantity from its open quantity; returns the request's DocEntry.
        private int ReceiveFromRequest(Dictionary<string, object> lineRow, string itemCode, double quantity, string at)
        {
            int baseEntry = Convert.ToInt32(lineRow.ContainsKey("BaseEntry") ? lineRow["BaseEntry"] : 0, CultureInfo.InvariantCulture);
            int baseLine = Convert.ToInt32(lineRow.ContainsKey("BaseLine") ? lineRow["BaseLine"] : 0, CultureInfo.InvariantCulture);
            Dictionary<string, object> requestLine = CompanyData.Rows(Company, "SELECT WTQ1.ItemCode, WTQ1.OpenQty, WTQ1.LineStatus, OWTQ.DocNum FROM WTQ1 JOIN OWTQ ON OWTQ.DocEntry = WTQ1.DocEntry "
                + "WHERE WTQ1.DocEntry = @p0 AND WTQ1.LineNum = @p1", baseEntry, baseLine).FirstOrDefault();
            if (requestLine == null)
            {
                throw new StandInError(StandInError.Invalid, at + "Transfer request " + baseEntry + " has no line " + baseLine + ".");
            }
            if (ColumnValues.Text(requestLine["ItemCode"]) != itemCode || !"O".Equals(requestLine["LineStatus"]))
            {
                throw new StandInError(StandInError.Invalid, at + "Line " + baseLine + " of transfer request " + requestLine["DocNum"] + " is closed or is not for item '" + itemCode + "'.");
            }
            double open = Convert.ToDouble(requestLine["OpenQty"], CultureInfo.InvariantCulture);
            if (quantity > open + 1e-9)
            {
                throw new StandInError(StandInError.Invalid, at + "The quantity " + quantity + " is more than the open quantity " + open + " of line " + baseLine + " of transfer request " + requestLine["DocNum"] + ".");
            }
            CompanyData.Execute(Company, "UPDATE WTQ1 SET OpenQty = @p0, LineStatus = @p1 WHERE DocEntry = @p2 AND LineNum = @p3", open - quantity, open - quantity <= 1e-9 ? "C" : "O", baseEntry, baseLine);
            lineRow["BaseDocNum"] = requestLine["DocNum"];
            lineRow["BaseRef"] = ColumnValues.Text(requestLine["DocNum"]);
            return baseEntry;
        }

        // The line's batches or serial numbers as OBTN/OSRN rows (AbsEntry, SysNumber) with their
        // Quantity. For a batch-managed item the batches must add up to the line quantity, for a
        // serial-managed one there must be a serial number per unit (quantity -1: not checked).
        private List<Dictionary<string, object>> Numbers(Dictionary<string, object> line, string itemCode, Dictionary<string, object> item, double quantity, string at)
        {
            List<Dictionary<string, object>> numbers = new List<Dictionary<string, object>>();
            BatchNumbers batches = line.ContainsKey("BatchNumbers") ? (BatchNumbers)line["BatchNumbers"] : null;
            for (int i = 0; batches != null && i < batches.Count; i++)
            {
                batches.SetCurrentLine(i);
                if (batches.BatchNumber.Length > 0 && batches.Quantity != 0)
                {
                    Dictionary<string, object> batch = CompanyData.Rows(Company, "SELECT AbsEntry, SysNumber FROM OBTN WHERE ItemCode = @p0 AND DistNumber = @p1", itemCode, batches.BatchNumber).FirstOrDefault();
                    if (batch == null || !"Y".Equals(item["ManBtchNum"]))
                    {
                        throw new StandInError(StandInError.Invalid, at + "Batch '" + batches.BatchNumber + "' does not exist for item '" + itemCode + "'.");
                    }
                    batch["Quantity"] = batches.Quantity;
                    numbers.Add(batch);
                }
            }
            SerialNumbers serials = line.ContainsKey("SerialNumbers") ? (SerialNumbers)line["SerialNumbers"] : null;
            for (int i = 0; serials != null && i < serials.Count; i++)
            {
                serials.SetCurrentLine(i);
                if (serials.InternalSerialNumber.Length > 0 || serials.SystemSerialNumber > 0)
                {
                    Dictionary<string, object> serial = CompanyData.Rows(Company, "SELECT AbsEntry, SysNumber FROM OSRN WHERE ItemCode = @p0 AND (DistNumber = @p1 OR SysNumber = @p2)",
                        itemCode, serials.InternalSerialNumber, serials.SystemSerialNumber).FirstOrDefault();
                    if (serial == null || !"Y".Equals(item["ManSerNum"]))
                    {
                        throw new StandInError(StandInError.Invalid, at + "Serial number '" + serials.InternalSerialNumber + "' does not exist for item '" + itemCode + "'.");
                    }
                    serial["Quantity"] = 1.0;
                    numbers.Add(serial);
                }
            }
            double numbered = numbers.Sum(n => (double)n["Quantity"]);
            if (quantity >= 0 && ("Y".Equals(item["ManBtchNum"]) || "Y".Equals(item["ManSerNum"])) && Math.Abs(numbered - quantity) > 1e-9)
            {
                throw new StandInError(StandInError.Invalid, at + "Item '" + itemCode + "' has batches or serial numbers for " + numbered + " of its quantity " + quantity + ".");
            }
            return numbers;
        }

        private static Dictionary<string, object> Negated(Dictionary<string, object> number)
        {
            Dictionary<string, object> negated = new Dictionary<string, object>(number, StringComparer.OrdinalIgnoreCase);
            negated["Quantity"] = -(double)number["Quantity"];
            return negated;
        }

        // Moves the line's bin stock (OIBQ) by its bin allocations: each bin must be in the
        // warehouse of its action, and a warehouse with bins (BinActivat Y) needs allocations for
        // the whole quantity.
        private void MoveBinStock(Dictionary<string, object> line, string itemCode, double quantity, Dictionary<string, object> from, Dictionary<string, object> to, string at)
        {
            StockTransferLinesBinAllocations allocations = line.ContainsKey("BinAllocations") ? (StockTransferLinesBinAllocations)line["BinAllocations"] : null;
            Dictionary<BinActionTypeEnum, double> allocated = new Dictionary<BinActionTypeEnum, double> { { BinActionTypeEnum.batFromWarehouse, 0 }, { BinActionTypeEnum.batToWarehouse, 0 } };
            foreach (Dictionary<string, object> allocation in allocations == null ? new List<Dictionary<string, object>>() : allocations.Data.Rows.Where(a => !LineList.IsEmpty(a)).ToList())
            {
                BinActionTypeEnum action = allocation.ContainsKey("BinActionType") ? (BinActionTypeEnum)allocation["BinActionType"] : BinActionTypeEnum.batToWarehouse;
                Dictionary<string, object> warehouse = action == BinActionTypeEnum.batFromWarehouse ? from : to;
                object binAbsEntry = allocation.ContainsKey("BinAbsEntry") ? allocation["BinAbsEntry"] : 0;
                double binQuantity = allocation.ContainsKey("Quantity") ? (double)allocation["Quantity"] : 0;
                if (CompanyData.Rows(Company, "SELECT 1 FROM OBIN WHERE AbsEntry = @p0 AND WhsCode = @p1", binAbsEntry, warehouse["WhsCode"]).Count == 0)
                {
                    throw new StandInError(StandInError.Invalid, at + "Bin " + binAbsEntry + " is not a bin of warehouse '" + warehouse["WhsCode"] + "'.");
                }
                allocated[action] += binQuantity;
                StockMoves.AddToBin(Company, "OIBQ", itemCode, binAbsEntry, ColumnValues.Text(warehouse["WhsCode"]), action == BinActionTypeEnum.batFromWarehouse ? -binQuantity : binQuantity, null);
            }
            foreach (KeyValuePair<BinActionTypeEnum, double> side in allocated)
            {
                Dictionary<string, object> warehouse = side.Key == BinActionTypeEnum.batFromWarehouse ? from : to;
                if ("Y".Equals(warehouse["BinActivat"]) ? Math.Abs(side.Value - quantity) > 1e-9 : side.Value != 0)
                {
                    throw new StandInError(StandInError.Invalid, at + "Bins of warehouse '" + warehouse["WhsCode"] + "' are allocated for " + side.Value + " of the quantity " + quantity + ".");
                }
            }
        }

        // Adds quantity to the item's stock in the warehouse (OITW).
        private void AddStock(string itemCode, string warehouse, double quantity)
        {
            if (CompanyData.Execute(Company, "UPDATE OITW SET OnHand = OnHand + @p0 WHERE ItemCode = @p1 AND WhsCode = @p2", quantity, itemCode, warehouse) == 0)
            {
                CompanyData.Insert(Company, "OITW", new Dictionary<string, object> { { "ItemCode", itemCode }, { "WhsCode", warehouse }, { "OnHand", quantity } });
            }
        }

        private Dictionary<string, object> RequireWarehouse(string warehouse, string column)
        {
            Dictionary<string, object> row = CompanyData.Rows(Company, "SELECT WhsCode, BinActivat FROM OWHS WHERE WhsCode = @p0", warehouse).FirstOrDefault();
            if (row == null)
            {
                throw new StandInError(StandInError.Invalid, "[" + headerTable + "." + column + "] Warehouse '" + warehouse + "' does not exist.");
            }
            return row;
        }

        private int NextDocNum(Dictionary<string, object> row)
        {
            object series = CompanyData.Scalar(Company, "SELECT DfltSeries FROM ONNM WHERE ObjectCode = @p0", (int)ObjectType);
            Dictionary<string, object> seriesRow = series == null ? null
                : CompanyData.Rows(Company, "SELECT NextNumber, IsManual FROM NNM1 WHERE Series = @p0", series).FirstOrDefault();
            if (seriesRow != null && !"Y".Equals(seriesRow["IsManual"]) && seriesRow["NextNumber"] != null)
            {
                CompanyData.Execute(Company, "UPDATE NNM1 SET NextNumber = NextNumber + 1 WHERE Series = @p0", series);
                row["Series"] = series;
                return Convert.ToInt32(seriesRow["NextNumber"], CultureInfo.InvariantCulture);
            }
            return CompanyData.NextNumber(Company, headerTable, "DocNum");
        }

        // The line's batch and serial numbers with their quantities, as text.
        private static string LotsText(Dictionary<string, object> line)
        {
            List<string> lots = new List<string>();
            BatchNumbers batches = (BatchNumbers)line["BatchNumbers"];
            for (int i = 0; i < batches.Count; i++)
            {
                batches.SetCurrentLine(i);
                lots.Add("B" + batches.BatchNumber + "=" + batches.Quantity.ToString(CultureInfo.InvariantCulture));
            }
            SerialNumbers serials = (SerialNumbers)line["SerialNumbers"];
            for (int i = 0; i < serials.Count; i++)
            {
                serials.SetCurrentLine(i);
                lots.Add("S" + serials.InternalSerialNumber + "=" + serials.Quantity.ToString(CultureInfo.InvariantCulture));
            }
            return string.Join(";", lots.Where(l => !l.EndsWith("=0", StringComparison.Ordinal)));
        }

        // Runs one write in a transaction, reads back the document it leaves behind and turns a
        // refusal into the DI API's return code and last error.
        private int Write(Func<int> write)
        {
            return CompanyData.Write(Company, write, docEntry => GetByKey(docEntry));
        }
    }

    public class StockTransfer_Lines : IStockTransfer_Lines
    {
        private readonly LineList lines = new LineList();
        private readonly Func<UserFields> newUserFields;

        internal StockTransfer_Lines(Func<UserFields> newUserFields)
        {
            this.newUserFields = newUserFields;
        }

        internal LineList Data
        {
            get { return lines; }
        }

        public int BaseEntry { get { return lines.Get<int>("BaseEntry"); } set { lines.Set("BaseEntry", value); } }
        public int BaseLine { get { return lines.Get<int>("BaseLine"); } set { lines.Set("BaseLine", value); } }
        public InvBaseDocTypeEnum BaseType { get { return lines.Get<InvBaseDocTypeEnum>("BaseType"); } set { lines.Set("BaseType", value); } }
        public BatchNumbers BatchNumbers { get { return lines.Child("BatchNumbers", () => new BatchNumbers()); } }
        public StockTransferLinesBinAllocations BinAllocations { get { return lines.Child("BinAllocations", () => new StockTransferLinesBinAllocations()); } }
        public int Count { get { return lines.Count; } }
        public string ItemCode { get { return lines.Get<string>("ItemCode"); } set { lines.Set("ItemCode", value); } }
        public int LineNum { get { return lines.Get<int>("LineNum"); } }
        public double Quantity { get { return lines.Get<double>("Quantity"); } set { lines.Set("Quantity", value); } }
        public SerialNumbers SerialNumbers { get { return lines.Child("SerialNumbers", () => new SerialNumbers()); } }
        public UserFields UserFields { get { return lines.Child("UserFields", newUserFields); } }

        public void Add()
        {
            lines.Add();
        }

        public void SetCurrentLine(int lineNum)
        {
            lines.SetCurrentLine(lineNum);
        }
    }

    public class StockTransferLinesBinAllocations : IStockTransferLinesBinAllocations
    {
        private readonly LineList lines = new LineList();

        internal StockTransferLinesBinAllocations()
        {
        }

        internal LineList Data
        {
            get { return lines; }
        }

        public int BinAbsEntry { get { return lines.Get<int>("BinAbsEntry"); } set { lines.Set("BinAbsEntry", value); } }
        public BinActionTypeEnum BinActionType { get { return lines.Get<BinActionTypeEnum>("BinActionType"); } set { lines.Set("BinActionType", value); } }
        public double Quantity { get { return lines.Get<double>("Quantity"); } set { lines.Set("Quantity", value); } }
        public int SerialAndBatchNumbersBaseLine { get { return lines.Get<int>("SerialAndBatchNumbersBaseLine"); } set { lines.Set("SerialAndBatchNumbersBaseLine", value); } }

        public void Add()
        {
            lines.Add();
        }
    }

    // A pick list, read by GetByKey: OPKL, its lines from PKL1 (OrderEntry, OrderRowID: OrderLine,
    // PickedQuantity: PickQtty) and each line's bin allocations from PKL2 (BinAbsEntry: BinAbs,
    // Quantity: PickQtty).
    public class PickLists
    {
        private readonly PickLists_Lines lines = new PickLists_Lines();

        internal PickLists(Company company)
        {
            Company = company;
        }

        internal Company Company { get; private set; }

        public PickLists_Lines Lines
        {
            get { return lines; }
        }

        public bool GetByKey(int absoluteEntry)
        {
            if (CompanyData.Rows(Company, "SELECT 1 FROM OPKL WHERE AbsEntry = @p0", absoluteEntry).Count == 0)
            {
                Company.SetLastError(StandInError.NotFound, "No matching records found: pick list " + absoluteEntry + " does not exist.");
                return false;
            }
            List<Dictionary<string, object>> bins = CompanyData.Rows(Company, "SELECT PickEntry, BinAbs, PickQtty FROM PKL2 WHERE AbsEntry = @p0 AND BinAbs IS NOT NULL ORDER BY rowid", absoluteEntry);
            List<Dictionary<string, object>> pickLines = new List<Dictionary<string, object>>();
            foreach (Dictionary<string, object> row in CompanyData.Rows(Company, "SELECT PickEntry, OrderEntry, OrderLine, PickQtty FROM PKL1 WHERE AbsEntry = @p0 ORDER BY PickEntry", absoluteEntry))
            {
                DocumentLinesBinAllocations allocations = new DocumentLinesBinAllocations();
                int count = 0;
                foreach (Dictionary<string, object> bin in bins.Where(b => Equals(b["PickEntry"], row["PickEntry"])))
                {
                    if (count++ > 0)
                    {
                        allocations.Add();
                    }
                    allocations.BinAbsEntry = (int)ColumnValues.FromColumn(bin["BinAbs"], typeof(int));
                    allocations.Quantity = (double)ColumnValues.FromColumn(bin["PickQtty"], typeof(double));
                }
                pickLines.Add(new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
                {
                    { "OrderEntry", ColumnValues.FromColumn(row["OrderEntry"], typeof(int)) }, { "OrderRowID", ColumnValues.FromColumn(row["OrderLine"], typeof(int)) },
                    { "PickedQuantity", ColumnValues.FromColumn(row["PickQtty"], typeof(double)) }, { "BinAllocations", allocations },
                });
            }
            lines.Data.Load(pickLines);
            return true;
        }
    }

    public class PickLists_Lines
    {
        private readonly LineList lines = new LineList();

        internal PickLists_Lines()
        {
        }

        internal LineList Data
        {
            get { return lines; }
        }

        public DocumentLinesBinAllocations BinAllocations
        {
            get { return lines.Child("BinAllocations", () => new DocumentLinesBinAllocations()); }
        }

        public int Count
        {
            get { return lines.Count; }
        }

        public int OrderEntry
        {
            get { return lines.Get<int>("OrderEntry"); }
        }

        public int OrderRowID
        {
            get { return lines.Get<int>("OrderRowID"); }
        }

        public double PickedQuantity
        {
            get { return lines.Get<double>("PickedQuantity"); }
        }

        public void SetCurrentLine(int lineNum)
        {
            lines.SetCurrentLine(lineNum);
        }
    }

    // A bill of materials: OITT (Code, TreeType S/A/P/T, Qauntity: the quantity the tree makes)
    // with its components in ITT1 (Father, Code, Quantity), read by GetByKey.
    public class ProductTrees
    {
        private readonly ProductTrees_Lines items = new ProductTrees_Lines();

        internal ProductTrees(Company company)
        {
            Company = company;
            TreeCode = string.Empty;
        }

        internal Company Company { get; private set; }

        public ProductTrees_Lines Items
        {
            get { return items; }
        }

        public double Quantity { get; set; }
        public string TreeCode { get; set; }
        public BoItemTreeTypes TreeType { get; set; }

        public bool GetByKey(string treeCode)
        {
            Dictionary<string, object> tree = CompanyData.Exists(Company, "OITT")
                ? CompanyData.Rows(Company, "SELECT * FROM OITT WHERE Code = @p0", treeCode ?? string.Empty).FirstOrDefault() : null;
            if (tree == null)
            {
                Company.SetLastError(StandInError.NotFound, "No matching records found: item '" + treeCode + "' has no bill of materials.");
                return false;
            }
            TreeCode = ColumnValues.Text(tree["Code"]);
            TreeType = (BoItemTreeTypes)ColumnValues.FromColumn(tree["TreeType"], typeof(BoItemTreeTypes));
            Quantity = (double)ColumnValues.FromColumn(tree.ContainsKey("Qauntity") ? tree["Qauntity"] : 1.0, typeof(double));
            items.Data.Load(CompanyData.Rows(Company, "SELECT * FROM ITT1 WHERE Father = @p0 ORDER BY ChildNum", TreeCode)
                .Select(c => new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
                {
                    { "ItemCode", ColumnValues.Text(c["Code"]) }, { "Quantity", ColumnValues.FromColumn(c["Quantity"], typeof(double)) },
                }).ToList());
            return true;
        }
    }

    public class ProductTrees_Lines
    {
        private readonly LineList lines = new LineList();

        internal ProductTrees_Lines()
        {
        }

        internal LineList Data
        {
            get { return lines; }
        }

        public int Count
        {
            get { return lines.Count; }
        }

        public string ItemCode
        {
            get { return lines.Get<string>("ItemCode"); }
            set { lines.Set("ItemCode", value); }
        }

        public double Quantity
        {
            get { return lines.Get<double>("Quantity"); }
            set { lines.Set("Quantity", value); }
        }

        public void SetCurrentLine(int lineNum)
        {
            lines.SetCurrentLine(lineNum);
        }
    }

    // The blanket agreements service (CompanyService.GetBusinessService): GetDataInterface gives a
    // new, empty agreement, AddBlanketAgreement stores one in OOAT (BPCode in BpCode, SigningDate in
    // SignDate, Status A approved or D draft, user fields in the U_ columns) with its item lines in
    // OAT1 (ItemNo in ItemCode, PlannedQuantity in PlanQty, AgrLineNum from 0), numbered by AbsID.
    // As the DI API's services do, it throws when the partner or an item does not exist.
    public class BlanketAgreementsService
    {
        private static readonly RowMap HeaderMap = new RowMap(typeof(BlanketAgreement), new Dictionary<string, string>
        {
            { "BPCode", "BpCode" }, { "SigningDate", "SignDate" },
        });

        private static readonly RowMap LineMap = new RowMap(typeof(BlanketAgreements_ItemsLine), new Dictionary<string, string>
        {
            { "ItemNo", "ItemCode" }, { "PlannedQuantity", "PlanQty" },
        });

        private readonly Company company;

        internal BlanketAgreementsService(Company company)
        {
            this.company = company;
        }

        public object GetDataInterface(BlanketAgreementsServiceDataInterfaces dataInterface)
        {
            if (dataInterface == BlanketAgreementsServiceDataInterfaces.basBlanketAgreement)
            {
                return new BlanketAgreement(company);
            }
            // Any other data interface throws here, unlike the DI API, whose service also hands
            // out its params objects, such as the one for basBlanketAgreementParams.
            throw new NotImplementedException("Data interface " + dataInterface + " is not in the stand-in.");
        }

        public BlanketAgreementParams AddBlanketAgreement(BlanketAgreement agreement)
        {
            int absId = CompanyData.InTransaction(company, () =>
            {
                if (CompanyData.Rows(company, "SELECT 1 FROM OCRD WHERE CardCode = @p0", agreement.BPCode).Count == 0)
                {
                    throw new InvalidOperationException("[OOAT.BpCode] Business partner '" + agreement.BPCode + "' does not exist.");
                }
                int id = CompanyData.NextNumber(company, "OOAT", "AbsID");
                Dictionary<string, object> row = HeaderMap.ToRow(agreement.Values.Rows[0]);
                CompanyData.PutUserFields(agreement.UserFields, row);
                row["AbsID"] = id;
                CompanyData.Insert(company, "OOAT", row);
                int lineNum = 0;
                foreach (BlanketAgreements_ItemsLine line in agreement.BlanketAgreements_ItemsLines.Lines)
                {
                    if (CompanyData.Rows(company, "SELECT 1 FROM OITM WHERE ItemCode = @p0", line.ItemNo).Count == 0)
                    {
                        throw new InvalidOperationException("[OAT1.ItemCode][line: " + (lineNum + 1) + "] Item '" + line.ItemNo + "' does not exist.");
                    }
                    Dictionary<string, object> lineRow = LineMap.ToRow(line.Values.Rows[0]);
                    lineRow["AgrNo"] = id;
                    lineRow["AgrLineNum"] = lineNum++;
                    CompanyData.Insert(company, "OAT1", lineRow);
                }
                return id;
            });
            return new BlanketAgreementParams(absId);
        }
    }

    // The key of an added blanket agreement (OOAT.AbsID).
    public class BlanketAgreementParams
    {
        internal BlanketAgreementParams(int agreementNo)
        {
            AgreementNo = agreementNo;
        }

        public int AgreementNo { get; private set; }
    }

    // A blanket agreement (a general-service data object: its user fields are a Fields set).
    public class BlanketAgreement : IBlanketAgreement
    {
        private readonly LineList values = new LineList();
        private readonly BlanketAgreements_ItemsLines itemsLines;
        private readonly Fields userFields;

        internal BlanketAgreement(Company company)
        {
            itemsLines = new BlanketAgreements_ItemsLines(company);
            userFields = CompanyData.NewUserFields(company, "OOAT", null).Fields;
        }

        internal LineList Values
        {
            get { return values; }
        }

        public BlanketAgreements_ItemsLines BlanketAgreements_ItemsLines { get { return itemsLines; } }
        public string BPCode { get { return values.Get<string>("BPCode"); } set { values.Set("BPCode", value); } }
        public DateTime EndDate { get { return values.Get<DateTime>("EndDate"); } set { values.Set("EndDate", value); } }
        public DateTime SigningDate { get { return values.Get<DateTime>("SigningDate"); } set { values.Set("SigningDate", value); } }
        public DateTime StartDate { get { return values.Get<DateTime>("StartDate"); } set { values.Set("StartDate", value); } }
        public BlanketAgreementStatusEnum Status { get { return values.Get<BlanketAgreementStatusEnum>("Status"); } set { values.Set("Status", value); } }
        public Fields UserFields { get { return userFields; } }
    }

    // The item lines of a blanket agreement; Add() appends a new line and returns it.
    public class BlanketAgreements_ItemsLines
    {
        private readonly List<BlanketAgreements_ItemsLine> lines = new List<BlanketAgreements_ItemsLine>();
        private readonly Company company;

        internal BlanketAgreements_ItemsLines(Company company)
        {
            this.company = company;
        }

        internal List<BlanketAgreements_ItemsLine> Lines
        {
            get { return lines; }
        }

        public BlanketAgreements_ItemsLine Add()
        {
            BlanketAgreements_ItemsLine line = new BlanketAgreements_ItemsLine(CompanyData.NewUserFields(company, "OAT1", null).Fields);
            lines.Add(line);
            return line;
        }
    }

    public class BlanketAgreements_ItemsLine : IBlanketAgreements_ItemsLine
    {
        private readonly LineList values = new LineList();
        private readonly Fields userFields;

        internal BlanketAgreements_ItemsLine(Fields userFields)
        {
            this.userFields = userFields;
        }

        internal LineList Values
        {
            get { return values; }
        }

        public string ItemNo { get { return values.Get<string>("ItemNo"); } set { values.Set("ItemNo", value); } }
        public double PlannedQuantity { get { return values.Get<double>("PlannedQuantity"); } set { values.Set("PlannedQuantity", value); } }
        public double UnitPrice { get { return values.Get<double>("UnitPrice"); } set { values.Set("UnitPrice", value); } }
        public Fields UserFields { get { return userFields; } }
    }
}
