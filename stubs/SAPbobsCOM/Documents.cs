// Stand-in for SAP Business One's DI API (SAPbobsCOM): the marketing document object (Documents:
// quotations, orders, purchase orders, drafts, deliveries, goods receipts, invoices, credit memos)
// and its collections: Document_Lines, the two additional expense collections,
// Document_SpecialLines, DocumentPackages and DocumentPackageItems, DocumentLinesBinAllocations,
// SerialNumbers, BatchNumbers and AddressExtension; and the company-database helpers that the
// stand-in's business objects store themselves with (CompanyData, ColumnValues, RowMap).
// A document lives in the company tables of its object type (DocumentTables): the header in
// O<xxx>, lines in <xxx>1, the address extension in <xxx>12, special lines in <xxx>10, expenses in
// <xxx>3 and line expenses in <xxx>2 (xxx = RDR for orders, POR for purchase orders, DRF for
// drafts ...). Values are held in memory until Add or Update writes them on the company's
// connection, so the plug-in's SQL sees them at once; GetByKey reads them back. Each property is
// stored in the column of its own name, or of the name its collection's RowMap gives where SAP's
// column is named otherwise; a value whose column the table lacks stays in memory only. User
// fields are the table's U_ columns, in column order. Add and Update check the card code, items,
// warehouses and series against the company tables and fail with GetLastError's message.
// Packages live in <xxx>7 with their items in <xxx>8. A line with BaseType, BaseEntry and BaseLine
// copies the base line's values that it does not set itself; adding a document (not a draft)
// takes its quantities off the base lines' OpenQty, closes the base lines it fully covers (and the
// base document when no line stays open) and closes the base freight rows it copies. A delivery,
// goods receipt or invoice that moves stock (one not based on a delivery or goods receipt) logs its
// lines' batch and serial numbers in OITL/ITL1 (new ones received into OBTN/OSRN/OSRI, serials
// shipped marked unavailable), moves the warehouse stock (OITW) and the stock of the bins its
// lines allocate (OIBQ, OBBQ, OSBQ). Drafts keep their batch and serial numbers and bin
// allocations in memory only, as long as the object lives.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Data.Sqlite;

namespace SAPbobsCOM
{
    public class Documents : IDocuments
    {
        private const int DraftObjectType = 112;
        // Where a line keeps the table row it was loaded from.
        internal const string LoadedRow = "\u0001Row";

        private static readonly RowMap HeaderMap = new RowMap(typeof(Documents), new Dictionary<string, string>
        {
            { "DocumentStatus", "DocStatus" }, { "Cancelled", "CANCELED" }, { "HandWritten", "Handwrtten" },
            { "SalesPersonCode", "SlpCode" }, { "BPL_IDAssignedToInvoice", "BPLId" },
        }, "DocObjectCode", "DocObjectCodeEx");

        private static readonly RowMap LineMap = new RowMap(typeof(Document_Lines), new Dictionary<string, string>
        {
            { "ItemDescription", "Dscription" }, { "UnitPrice", "PriceBefDi" }, { "DiscountPercent", "DiscPrcnt" },
            { "WarehouseCode", "WhsCode" }, { "VisualOrder", "VisOrder" }, { "CommisionPercent", "Commission" },
            { "SalesPersonCode", "SlpCode" }, { "AgreementNo", "AgrNo" }, { "AgreementRowNumber", "AgrLnNum" },
        });

        private static readonly RowMap PackageMap = new RowMap(typeof(DocumentPackages), new Dictionary<string, string> { { "Number", "PackageNum" } });
        private static readonly RowMap PackageItemMap = new RowMap(typeof(DocumentPackageItems), new Dictionary<string, string>());

        // The base line's columns that a line copied from it does not take over.
        private static readonly HashSet<string> NotFromBase = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "DocEntry", "LineNum", "VisOrder", "ObjType", "LineStatus", "Quantity", "OpenQty", "InvQty", "DelivrdQty", "PackQty", "Price",
            "LineTotal", "VatSum", "VatSumFrgn", "VatSumSy", "TotInclTax", "TargetType", "PickIdNo", "PoTrgEntry", "PoTrgNum", "PoLineNum", "PcDocType",
        };

        private static readonly RowMap SpecialLineMap = new RowMap(typeof(Document_SpecialLines), new Dictionary<string, string>
        {
            { "AfterLineNumber", "AftLineNum" },
        });

        private static readonly RowMap ExpenseMap = new RowMap(typeof(DocumentsAdditionalExpenses), new Dictionary<string, string>
        {
            { "ExpenseCode", "ExpnsCode" }, { "Remarks", "Comments" }, { "DistributionMethod", "DistrbMthd" },
            { "BaseDocEntry", "BaseAbsEnt" }, { "BaseDocLine", "BaseLnNum" }, { "BaseDocType", "BaseType" },
        });

        private static readonly RowMap LineExpenseMap = new RowMap(typeof(Document_LinesAdditionalExpenses), new Dictionary<string, string>
        {
            { "ExpenseCode", "ExpnsCode" },
        }, "LineNumber");

        // ShipToStreet -> StreetS, BillToCity -> CityB.
        private static readonly RowMap AddressMap = new RowMap(typeof(AddressExtension), name =>
            name.StartsWith("ShipTo", StringComparison.Ordinal) ? name.Substring(6) + "S"
            : name.StartsWith("BillTo", StringComparison.Ordinal) ? name.Substring(6) + "B" : name);

        // The columns of the partner's address (CRD1) that ShipToCode or PayToCode names, copied into
        // the address columns of the same name (GlbLocNum for GlblLocNum) with S or B after it.
        private static readonly string[] AddressColumns = { "Street", "StreetNo", "Block", "Building", "City", "ZipCode", "County", "State", "Country", "Address2", "Address3", "GlblLocNum" };

        private readonly LineList header = new LineList();
        private readonly AddressExtension addressExtension = new AddressExtension();
        private readonly DocumentsAdditionalExpenses expenses = new DocumentsAdditionalExpenses();
        private readonly Document_Lines lines;
        private readonly DocumentPackages packages;
        private readonly Document_SpecialLines specialLines = new Document_SpecialLines();
        private UserFields userFields;
        private DocumentTables tables;
        // The DocEntry that Add or Update is writing.
        private int entry;
        // The lines that the last Add or Update wrote, by LineNum, for the reload after it.
        private readonly Dictionary<int, Dictionary<string, object>> written = new Dictionary<int, Dictionary<string, object>>();

        internal Documents(Company company, BoObjectTypes objectType)
        {
            Company = company;
            ObjectType = objectType;
            tables = new DocumentTables((int)objectType, (int)objectType);
            lines = new Document_Lines(() => CompanyData.NewUserFields(Company, tables.Lines, null));
            packages = new DocumentPackages(() => CompanyData.NewUserFields(Company, tables.Packages, null));
            userFields = CompanyData.NewUserFields(company, tables.Header, null);
        }

        // The company the document belongs to and the object type it was made for.
        internal Company Company { get; private set; }
        internal BoObjectTypes ObjectType { get; private set; }

        public string Address { get { return header.Get<string>("Address"); } set { header.Set("Address", value); } }
        public string Address2 { get { return header.Get<string>("Address2"); } set { header.Set("Address2", value); } }
        public AddressExtension AddressExtension { get { return addressExtension; } }
        public int BPL_IDAssignedToInvoice { get { return header.Get<int>("BPL_IDAssignedToInvoice"); } set { header.Set("BPL_IDAssignedToInvoice", value); } }
        public BoYesNoEnum Cancelled { get { return header.Get<BoYesNoEnum>("Cancelled"); } }
        public string CardCode { get { return header.Get<string>("CardCode"); } set { header.Set("CardCode", value); } }
        public string CardName { get { return header.Get<string>("CardName"); } set { header.Set("CardName", value); } }
        public string Comments { get { return header.Get<string>("Comments"); } set { header.Set("Comments", value); } }
        public DateTime DocDate { get { return header.Get<DateTime>("DocDate"); } set { header.Set("DocDate", value); } }
        public DateTime DocDueDate { get { return header.Get<DateTime>("DocDueDate"); } set { header.Set("DocDueDate", value); } }
        public int DocEntry { get { return header.Get<int>("DocEntry"); } }
        public int DocNum { get { return header.Get<int>("DocNum"); } set { header.Set("DocNum", value); } }
        public BoObjectTypes DocObjectCode { get { return header.Get<BoObjectTypes>("DocObjectCode"); } set { header.Set("DocObjectCode", value); } }
        public string DocObjectCodeEx { get { return header.Get<string>("DocObjectCodeEx"); } set { header.Set("DocObjectCodeEx", value); } }
        public BoDocumentTypes DocType { get { return header.Get<BoDocumentTypes>("DocType"); } set { header.Set("DocType", value); } }
        public BoStatus DocumentStatus { get { return header.Get<BoStatus>("DocumentStatus"); } }
        public DocumentsAdditionalExpenses Expenses { get { return expenses; } }
        public BoYesNoEnum HandWritten { get { return header.Get<BoYesNoEnum>("HandWritten"); } set { header.Set("HandWritten", value); } }
        public Document_Lines Lines { get { return lines; } }
        public string NumAtCard { get { return header.Get<string>("NumAtCard"); } set { header.Set("NumAtCard", value); } }
        public DocumentPackages Packages { get { return packages; } }
        public string PayToCode { get { return header.Get<string>("PayToCode"); } set { header.Set("PayToCode", value); } }
        public int SalesPersonCode { get { return header.Get<int>("SalesPersonCode"); } set { header.Set("SalesPersonCode", value); } }
        public int Series { get { return header.Get<int>("Series"); } set { header.Set("Series", value); } }
        public string ShipToCode { get { return header.Get<string>("ShipToCode"); } set { header.Set("ShipToCode", value); } }
        public Document_SpecialLines SpecialLines { get { return specialLines; } }
        public DateTime TaxDate { get { return header.Get<DateTime>("TaxDate"); } set { header.Set("TaxDate", value); } }
        public UserFields UserFields { get { return userFields; } }

        // Adds the document. With approval procedures on (OADM.EnbApprDI = 'Y') it lands in the
        // drafts (ODRF) under its object type instead.
        public int Add()
        {
            return Run(() => Insert(true));
        }

        // Cancels the loaded document: it and its lines are closed and marked canceled.
        public int Cancel()
        {
            return Run(() =>
            {
                RequireLoaded();
                if (Cancelled == BoYesNoEnum.tYES || DocumentStatus == BoStatus.bost_Close)
                {
                    throw new StandInError(StandInError.Invalid, "Document " + DocNum + " is already closed or canceled.");
                }
                // Cancel in this stub only marks the header canceled and closed and closes its
                // lines. It does not reverse the stock, batch and serial logs or bin quantities
                // the document moved, and it does not give base lines back their open quantity.
                // SAP cancels a delivery or invoice by posting a cancellation document that
                // reverses those effects.
                CompanyData.Update(Company, tables.Header, new Dictionary<string, object> { { "CANCELED", "Y" }, { "DocStatus", "C" } }, Key(DocEntry));
                CompanyData.Update(Company, tables.Lines, new Dictionary<string, object> { { "LineStatus", "C" } }, Key(DocEntry));
                return DocEntry;
            });
        }

        public bool GetByKey(int docEntry)
        {
            if (!Load(docEntry))
            {
                Company.SetLastError(StandInError.NotFound, "No matching records found: " + tables.Header + " has no document with DocEntry " + docEntry + ".");
                return false;
            }
            return true;
        }

        // Deletes the loaded document with its lines and the rest of its rows.
        public int Remove()
        {
            return Run(() =>
            {
                RequireLoaded();
                // This stub deletes the rows of any document type, whatever its status, and undoes
                // none of its stock moves or base-line closures. SAP refuses Remove for posted
                // documents such as invoices.
                foreach (string table in new[] { tables.Header, tables.Lines, tables.Address, tables.SpecialLines, tables.Expenses, tables.LineExpenses, tables.Packages, tables.PackageItems })
                {
                    CompanyData.Delete(Company, table, Key(DocEntry));
                }
                return 0;
            });
        }

        // Adds the document that the loaded draft stands for (its ObjType); the draft stays.
        public int SaveDraftToDocument()
        {
            return Run(() =>
            {
                RequireLoaded();
                if ((int)ObjectType != DraftObjectType)
                {
                    throw new StandInError(StandInError.Invalid, "Only a draft can be saved to a document.");
                }
                Documents document = new Documents(Company, (BoObjectTypes)tables.Target);
                CopyValues(header.Rows[0], document.header.Rows[0], "DocEntry", "DocNum", "DocumentStatus", "Cancelled", "Series", "HandWritten", "DocObjectCode");
                CopyFields(userFields, document.userFields);
                CopyRows(lines.Data.Rows, document.lines.Data.Rows, tables.Lines, "VisualOrder", "LineStatus");
                CopyRows(specialLines.Data.Rows, document.specialLines.Data.Rows, tables.Lines);
                CopyRows(expenses.Data.Rows, document.expenses.Data.Rows, tables.Lines);
                CopyRows(packages.Data.Rows, document.packages.Data.Rows, tables.Packages);
                CopyValues(addressExtension.Values.Rows[0], document.addressExtension.Values.Rows[0]);
                document.Insert(false);
                return DocEntry;
            });
        }

        // Writes the changed header values, the changed, added and deleted lines, and the special
        // lines, expenses and address of the loaded document.
        public int Update()
        {
            return Run(() =>
            {
                RequireLoaded();
                entry = DocEntry;
                written.Clear();
                Dictionary<string, object> original = Original(header.Rows[0]);
                Dictionary<string, object> row = HeaderRow(Original(header.Rows[0]));
                foreach (string fixedColumn in new[] { "DocEntry", "DocNum", "ObjType", "Series", "Handwrtten" })
                {
                    row.Remove(fixedColumn);
                }
                if (!string.Equals(CardCode, ColumnValues.Text(original, "CardCode"), StringComparison.Ordinal))
                {
                    RequireBusinessPartner(CardCode);
                }
                CompanyData.Update(Company, tables.Header, Changed(row, original), Key(DocEntry));

                List<Dictionary<string, object>> kept = new List<Dictionary<string, object>>();
                int nextLineNum = CompanyData.Rows(Company, "SELECT MAX(LineNum) AS LineNum FROM " + CompanyData.Quote(tables.Lines) + " WHERE DocEntry = @p0", DocEntry)
                    .Select(r => r["LineNum"] == null ? -1 : Convert.ToInt32(r["LineNum"])).FirstOrDefault() + 1;
                int position = 0;
                foreach (Dictionary<string, object> line in lines.Data.Rows.Where(l => !LineList.IsEmpty(l)))
                {
                    Dictionary<string, object> loaded = Original(line);
                    if (loaded != null)
                    {
                        Dictionary<string, object> lineRow = LineRow(line, loaded, position++);
                        CompanyData.Update(Company, tables.Lines, Changed(lineRow, loaded), Key(DocEntry, loaded["LineNum"]));
                        kept.Add(loaded);
                        written[Convert.ToInt32(loaded["LineNum"], CultureInfo.InvariantCulture)] = line;
                        SaveLineExpenses(line, loaded["LineNum"]);
                    }
                    else
                    {
                        int lineNum = nextLineNum;
                        written[lineNum] = line;
                        foreach (Dictionary<string, object> added in NewLineRows(line, ref nextLineNum, ref position))
                        {
                            CompanyData.Insert(Company, tables.Lines, added);
                        }
                        SaveLineExpenses(line, lineNum);
                    }
                }
                foreach (Dictionary<string, object> loaded in lines.LoadedRows.Where(r => !kept.Contains(r)))
                {
                    CompanyData.Delete(Company, tables.Lines, Key(DocEntry, loaded["LineNum"]));
                    CompanyData.Delete(Company, tables.LineExpenses, Key(DocEntry, loaded["LineNum"]));
                }

                foreach (string table in new[] { tables.SpecialLines, tables.Expenses, tables.Packages, tables.PackageItems })
                {
                    CompanyData.Delete(Company, table, Key(DocEntry));
                }
                SaveSpecialLinesAndExpenses(DocEntry);
                Dictionary<string, object> address = AddressMap.ToRow(addressExtension.Values.Rows[0]);
                Dictionary<string, object> loadedAddress = Original(addressExtension.Values.Rows[0]);
                if (loadedAddress == null)
                {
                    address["DocEntry"] = DocEntry;
                    address["ObjectType"] = tables.Target.ToString(CultureInfo.InvariantCulture);
                    CompanyData.Insert(Company, tables.Address, address);
                }
                else
                {
                    CompanyData.Update(Company, tables.Address, Changed(address, loadedAddress), Key(DocEntry));
                }
                UpdateTotal(DocEntry);
                return DocEntry;
            });
        }

        // Runs one write in a transaction, reloads the document it leaves behind and turns a
        // refusal into the DI API's return code and last error.
        private int Run(Func<int> write)
        {
            return CompanyData.Write(Company, write, docEntry => { if (docEntry > 0) Load(docEntry); });
        }

        private int Insert(bool approval)
        {
            int objectType = (int)ObjectType;
            int target = objectType;
            if (objectType == DraftObjectType)
            {
                target = DraftTarget();
            }
            else if (approval && "Y".Equals(CompanyData.Scalar(Company, "SELECT EnbApprDI FROM OADM LIMIT 1")))
            {
                objectType = DraftObjectType;
            }
            DocumentTables into = new DocumentTables(objectType, target);
            DocumentTables before = tables;
            tables = into;
            try
            {
                return Insert(into);
            }
            catch
            {
                tables = before;
                throw;
            }
        }

        private int Insert(DocumentTables into)
        {
            Dictionary<string, object> partner = RequireBusinessPartner(CardCode);
            if (!lines.Data.Rows.Any(l => !LineList.IsEmpty(l)))
            {
                throw new StandInError(StandInError.Invalid, "The document has no lines.");
            }
            int docEntry = CompanyData.NextNumber(Company, into.Header, "DocEntry");
            entry = docEntry;
            Dictionary<string, object> row = HeaderRow(null);
            row["DocEntry"] = docEntry;
            row["ObjType"] = into.Target;
            AssignNumber(row, into);
            ColumnValues.SetDefault(row, "DocStatus", "O");
            ColumnValues.SetDefault(row, "CANCELED", "N");
            ColumnValues.SetDefault(row, "Handwrtten", "N");
            ColumnValues.SetDefault(row, "CardName", partner["CardName"]);
            // DocDueDate gets no default and is not required here, so a sales order without it is
            // added. SAP refuses a sales order that has no delivery date (DocDueDate).
            ColumnValues.SetDefault(row, "DocDate", ColumnValues.ToColumn(DateTime.Today));
            ColumnValues.SetDefault(row, "TaxDate", row["DocDate"]);
            ColumnValues.SetDefault(row, "ShipToCode", partner.ContainsKey("ShipToDef") ? partner["ShipToDef"] : null);
            ColumnValues.SetDefault(row, "PayToCode", partner.ContainsKey("BillToDef") ? partner["BillToDef"] : null);
            CompanyData.Insert(Company, into.Header, row);

            int lineNum = 0;
            int position = 0;
            written.Clear();
            foreach (Dictionary<string, object> line in lines.Data.Rows.Where(l => !LineList.IsEmpty(l)))
            {
                written[lineNum] = line;
                int firstLineNum = lineNum;
                List<Dictionary<string, object>> added = NewLineRows(line, ref lineNum, ref position);
                foreach (Dictionary<string, object> lineRow in added)
                {
                    CompanyData.Insert(Company, into.Lines, lineRow);
                }
                SaveLineExpenses(line, firstLineNum);
                if (!into.IsDraft)
                {
                    for (int i = 0; i < added.Count; i++)
                    {
                        CloseBaseLine(added[i]);
                        MoveStock(added[i], i == 0 ? line : new Dictionary<string, object>(), row["DocNum"]);
                    }
                }
            }
            SaveSpecialLinesAndExpenses(docEntry);

            Dictionary<string, object> address = AddressMap.ToRow(addressExtension.Values.Rows[0]);
            CopyPartnerAddress(address, ColumnValues.Text(row, "ShipToCode"), "S");
            CopyPartnerAddress(address, ColumnValues.Text(row, "PayToCode"), "B");
            address["DocEntry"] = docEntry;
            address["ObjectType"] = into.Target.ToString(CultureInfo.InvariantCulture);
            CompanyData.Insert(Company, into.Address, address);
            UpdateTotal(docEntry);
            return docEntry;
        }

        // The header's column values: its properties (ShipToCode checked against the partner's
        // ship-to addresses) and its user fields.
        private Dictionary<string, object> HeaderRow(Dictionary<string, object> original)
        {
            Dictionary<string, object> row = HeaderMap.ToRow(header.Rows[0]);
            string shipTo = ColumnValues.Text(row, "ShipToCode");
            if (shipTo.Length > 0 && shipTo != ColumnValues.Text(original, "ShipToCode") && CompanyData.Exists(Company, "CRD1")
                && CompanyData.Rows(Company, "SELECT 1 FROM CRD1 WHERE CardCode = @p0 AND AdresType = 'S' AND Address = @p1", CardCode, shipTo).Count == 0)
            {
                throw new StandInError(StandInError.Invalid, "[" + tables.Header + ".ShipToCode] Ship-to address '" + shipTo + "' does not exist for business partner '" + CardCode + "'.");
            }
            CompanyData.PutUserFields(userFields.Fields, row);
            return row;
        }

        // The rows of a line that is not yet in the table: the line itself and, for a sales or
        // template bill of materials (OITT), its components after it.
        private List<Dictionary<string, object>> NewLineRows(Dictionary<string, object> line, ref int lineNum, ref int position)
        {
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            Dictionary<string, object> row = LineRow(line, null, position++);
            row["LineNum"] = lineNum++;
            rows.Add(row);
            string itemCode = ColumnValues.Text(row, "ItemCode");
            Dictionary<string, object> tree = line.ContainsKey("TreeType") || !CompanyData.Exists(Company, "OITT") ? null
                : CompanyData.Rows(Company, "SELECT * FROM OITT WHERE Code = @p0", itemCode).FirstOrDefault();
            if (tree == null)
            {
                return rows;
            }
            row["TreeType"] = tree["TreeType"];
            if (!"S".Equals(tree["TreeType"]) && !"T".Equals(tree["TreeType"]))
            {
                return rows;
            }
            double perTree = tree.ContainsKey("Qauntity") && Number(tree, "Qauntity") != 0 ? Number(tree, "Qauntity") : 1;
            double quantity = Number(row, "Quantity");
            foreach (Dictionary<string, object> component in CompanyData.Rows(Company, "SELECT * FROM ITT1 WHERE Father = @p0 ORDER BY ChildNum", itemCode))
            {
                Dictionary<string, object> item = RequireItem(ColumnValues.Text(component, "Code"), position);
                double componentQuantity = quantity * Number(component, "Quantity") / perTree;
                Dictionary<string, object> componentRow = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
                {
                    { "DocEntry", row["DocEntry"] }, { "ObjType", row["ObjType"] }, { "LineNum", lineNum++ }, { "VisOrder", position++ },
                    { "ItemCode", component["Code"] }, { "Dscription", item["ItemName"] }, { "Quantity", componentQuantity },
                    { "OpenQty", componentQuantity }, { "InvQty", componentQuantity }, { "WhsCode", ColumnValues.Text(component, "Warehouse").Length > 0 ? component["Warehouse"] : ColumnValues.Text(row, "WhsCode") },
                    { "TreeType", "I" }, { "Price", 0.0 }, { "PriceBefDi", 0.0 }, { "LineTotal", 0.0 }, { "LineStatus", "O" },
                };
                if (row.ContainsKey("BaseRef"))
                {
                    // A kit copied from a base line takes the components that follow that line.
                    componentRow["BaseType"] = row["BaseType"];
                    componentRow["BaseEntry"] = row["BaseEntry"];
                    componentRow["BaseLine"] = Number(row, "BaseLine") + rows.Count;
                    BaseRow(componentRow, position - 1);
                }
                rows.Add(componentRow);
            }
            return rows;
        }

        // The column values of one line (loaded: the row it was loaded from, else null): its
        // properties and user fields, with the item checked, the values a new line does not set
        // taken from its base line, the description, warehouse and price from the item where the
        // line sets none, and the open and inventory quantities and the line total.
        private Dictionary<string, object> LineRow(Dictionary<string, object> line, Dictionary<string, object> loaded, int position)
        {
            Dictionary<string, object> row = LineMap.ToRow(line);
            Dictionary<string, object> baseRow = loaded == null ? BaseRow(row, position) : null;
            foreach (KeyValuePair<string, object> value in baseRow == null ? Enumerable.Empty<KeyValuePair<string, object>>() : baseRow.Where(v => !NotFromBase.Contains(v.Key)))
            {
                ColumnValues.SetDefault(row, value.Key, value.Value);
            }
            string itemCode = ColumnValues.Text(row, "ItemCode");
            if (loaded == null || itemCode != ColumnValues.Text(loaded, "ItemCode"))
            {
                Dictionary<string, object> item = RequireItem(itemCode, position);
                ColumnValues.SetDefault(row, "Dscription", item["ItemName"]);
                if (!row.ContainsKey("WhsCode") && item.ContainsKey("DfltWH"))
                {
                    row["WhsCode"] = item["DfltWH"];
                }
            }
            string warehouse = ColumnValues.Text(row, "WhsCode");
            if (warehouse.Length > 0 && warehouse != ColumnValues.Text(loaded, "WhsCode") && CompanyData.Exists(Company, "OWHS")
                && CompanyData.Rows(Company, "SELECT 1 FROM OWHS WHERE WhsCode = @p0", warehouse).Count == 0)
            {
                throw new StandInError(StandInError.Invalid, "[" + tables.Lines + ".WhsCode][line: " + (position + 1) + "] Warehouse '" + warehouse + "' does not exist.");
            }

            double quantity = Number(row, "Quantity");
            double discount = Number(row, "DiscPrcnt");
            if (!line.ContainsKey("UnitPrice") && baseRow == null)
            {
                row["PriceBefDi"] = line.ContainsKey("Price") ? Number(row, "Price") : ListPrice(itemCode);
            }
            double price = Number(row, "PriceBefDi") * (1 - discount / 100);
            row["Price"] = price;
            row["LineTotal"] = Math.Round(price * quantity, 2);
            row["OpenQty"] = loaded == null ? quantity : quantity - (Number(loaded, "Quantity") - Number(loaded, "OpenQty"));
            row["InvQty"] = quantity * (Number(row, "NumPerMsr") == 0 ? 1 : Number(row, "NumPerMsr"));
            row["VisOrder"] = position;
            row["DocEntry"] = entry;
            row["ObjType"] = tables.Target;
            ColumnValues.SetDefault(row, "LineStatus", "O");
            return row;
        }

        // The stock that a new line of a delivery, goods receipt or invoice moves (one not based on a
        // delivery or goods receipt, which moved it already): its batch and serial numbers, its
        // warehouse stock and its bins. line holds the line's batches, serials and bins.
        private void MoveStock(Dictionary<string, object> row, Dictionary<string, object> line, object docNum)
        {
            int direction;
            if (!StockMoves.Directions.TryGetValue(tables.Target, out direction) || Number(row, "BaseType") == 15 || Number(row, "BaseType") == 20)
            {
                return;
            }
            string where = "[" + tables.Lines + "][line: " + (Number(row, "VisOrder") + 1) + "] ";
            string itemCode = ColumnValues.Text(row, "ItemCode");
            string warehouse = ColumnValues.Text(row, "WhsCode");
            List<KeyValuePair<string, int>> numbers = StockMoves.LogNumbers(Company, tables.Target, entry, Convert.ToInt32(docNum, CultureInfo.InvariantCulture), Convert.ToInt32(row["LineNum"], CultureInfo.InvariantCulture),
                itemCode, warehouse, direction * Number(row, "InvQty"), line.ContainsKey("BatchNumbers") ? ((BatchNumbers)line["BatchNumbers"]).Data : null,
                line.ContainsKey("SerialNumbers") ? ((SerialNumbers)line["SerialNumbers"]).Data : null, where);
            if (numbers != null)
            {
                StockMoves.MoveBins(Company, itemCode, warehouse, direction, line.ContainsKey("BinAllocations") ? ((DocumentLinesBinAllocations)line["BinAllocations"]).Data : null, numbers, where);
            }
        }

        // The item's price in the partner's price list (ITM1 for OCRD.ListNum), 0 when there is none.
        private double ListPrice(string itemCode)
        {
            // A new line's default price here comes only from the partner's price list in ITM1.
            // Special prices (OSPP) are ignored even though CompanyService.GetItemPrice reads
            // them. SAP's price determination for a new line takes the partner's special prices
            // into account.
            if (!CompanyData.Exists(Company, "ITM1") || CompanyData.ColumnName(Company, "OCRD", "ListNum") == null)
            {
                return 0;
            }
            object price = CompanyData.Scalar(Company, "SELECT Price FROM ITM1 WHERE ItemCode = @p0 AND PriceList = (SELECT ListNum FROM OCRD WHERE CardCode = @p1)", itemCode, CardCode);
            return price == null ? 0 : Convert.ToDouble(price, CultureInfo.InvariantCulture);
        }

        private void SaveLineExpenses(Dictionary<string, object> line, object lineNum)
        {
            CompanyData.Delete(Company, tables.LineExpenses, Key(entry, lineNum));
            Document_LinesAdditionalExpenses lineExpenses = line.ContainsKey("Expenses") ? line["Expenses"] as Document_LinesAdditionalExpenses : null;
            if (lineExpenses == null)
            {
                return;
            }
            int group = 0;
            foreach (Dictionary<string, object> expense in lineExpenses.Data.Rows.Where(e => !LineList.IsEmpty(e)))
            {
                Dictionary<string, object> row = LineExpenseMap.ToRow(expense);
                row["DocEntry"] = entry;
                row["LineNum"] = lineNum;
                row["GroupNum"] = group++;
                row["ObjType"] = tables.Target;
                ColumnValues.SetDefault(row, "Status", "O");
                if (row.ContainsKey("BaseGroup") && line.ContainsKey("BaseType") && line.ContainsKey("BaseEntry"))
                {
                    row["BaseType"] = line["BaseType"];
                    row["BaseAbsEnt"] = line["BaseEntry"];
                    row["BaseLnNum"] = Number(line, "BaseLine");
                    CloseBaseExpense(row, true);
                }
                CompanyData.Insert(Company, tables.LineExpenses, row);
            }
        }

        private void SaveSpecialLinesAndExpenses(int docEntry)
        {
            int sequence = 0;
            foreach (Dictionary<string, object> line in specialLines.Data.Rows.Where(l => !LineList.IsEmpty(l)))
            {
                Dictionary<string, object> row = SpecialLineMap.ToRow(line);
                row["DocEntry"] = docEntry;
                row["LineSeq"] = sequence++;
                row["ObjType"] = tables.Target;
                CompanyData.Insert(Company, tables.SpecialLines, row);
            }
            int lineNum = 0;
            foreach (Dictionary<string, object> expense in expenses.Data.Rows.Where(e => !LineList.IsEmpty(e)))
            {
                Dictionary<string, object> row = ExpenseMap.ToRow(expense);
                row["DocEntry"] = docEntry;
                row["LineNum"] = lineNum++;
                row["ObjType"] = tables.Target;
                ColumnValues.SetDefault(row, "Status", "O");
                CloseBaseExpense(row, false);
                CompanyData.Insert(Company, tables.Expenses, row);
            }
            foreach (Dictionary<string, object> package in packages.Data.Rows.Where(p => !LineList.IsEmpty(p)))
            {
                Dictionary<string, object> row = PackageMap.ToRow(package);
                row["DocEntry"] = docEntry;
                row["ObjType"] = tables.Target;
                CompanyData.Insert(Company, tables.Packages, row);
                foreach (Dictionary<string, object> item in packages.ItemsOf(package).Data.Rows.Where(i => !LineList.IsEmpty(i)))
                {
                    Dictionary<string, object> itemRow = PackageItemMap.ToRow(item);
                    itemRow["DocEntry"] = docEntry;
                    itemRow["PackageNum"] = row["PackageNum"];
                    itemRow["ObjType"] = tables.Target;
                    CompanyData.Insert(Company, tables.PackageItems, itemRow);
                }
            }
        }

        // Closes the base document's freight row (header, or of a line: GroupNum BaseGroup) that a
        // freight row of a document (not a draft) was copied from.
        private void CloseBaseExpense(Dictionary<string, object> row, bool ofLine)
        {
            if (tables.IsDraft || Number(row, "BaseType") <= 0 || !row.ContainsKey("BaseAbsEnt"))
            {
                return;
            }
            DocumentTables from = new DocumentTables((int)Number(row, "BaseType"), (int)Number(row, "BaseType"));
            CompanyData.Execute(Company, "UPDATE " + CompanyData.Quote(ofLine ? from.LineExpenses : from.Expenses) + " SET Status = 'C' WHERE DocEntry = @p0 AND LineNum = @p1"
                + (ofLine ? " AND GroupNum = @p2" : ""), row["BaseAbsEnt"], row["BaseLnNum"], ofLine ? row["BaseGroup"] : null);
        }

        // Takes a line's quantity off the open quantity of the base line it names, closes the base
        // line when nothing stays open, and the base document when none of its lines does.
        private void CloseBaseLine(Dictionary<string, object> row)
        {
            if (Number(row, "BaseType") <= 0 || !row.ContainsKey("BaseEntry"))
            {
                return;
            }
            DocumentTables from = new DocumentTables((int)Number(row, "BaseType"), (int)Number(row, "BaseType"));
            CompanyData.Execute(Company, "UPDATE " + CompanyData.Quote(from.Lines) + " SET OpenQty = MAX(OpenQty - @p0, 0), TargetType = @p1, "
                + "LineStatus = CASE WHEN OpenQty - @p0 <= 0 THEN 'C' ELSE LineStatus END WHERE DocEntry = @p2 AND LineNum = @p3",
                Number(row, "Quantity"), tables.Target, row["BaseEntry"], Number(row, "BaseLine"));
            CompanyData.Execute(Company, "UPDATE " + CompanyData.Quote(from.Header) + " SET DocStatus = 'C' WHERE DocEntry = @p0 AND NOT EXISTS (SELECT 1 FROM "
                + CompanyData.Quote(from.Lines) + " WHERE DocEntry = @p0 AND LineStatus = 'O')", row["BaseEntry"]);
        }

        // The base line that a new line names (BaseType, BaseEntry, BaseLine), or null when it names
        // none. It must exist, be open, belong to the document's business partner and hold the
        // line's item. The line gets its base document's number and partner (BaseRef, BaseDocNum,
        // BaseCard).
        private Dictionary<string, object> BaseRow(Dictionary<string, object> row, int position)
        {
            if (Number(row, "BaseType") <= 0 || !row.ContainsKey("BaseEntry"))
            {
                return null;
            }
            DocumentTables from = new DocumentTables((int)Number(row, "BaseType"), (int)Number(row, "BaseType"));
            Dictionary<string, object> baseRow = CompanyData.Rows(Company, "SELECT l.*, h.DocNum AS BaseDocNum, h.CardCode AS BaseCard FROM " + CompanyData.Quote(from.Lines)
                + " l JOIN " + CompanyData.Quote(from.Header) + " h ON h.DocEntry = l.DocEntry WHERE l.DocEntry = @p0 AND l.LineNum = @p1", row["BaseEntry"], Number(row, "BaseLine")).FirstOrDefault();
            string where = "[" + tables.Lines + ".BaseLine][line: " + (position + 1) + "] ";
            if (baseRow == null)
            {
                throw new StandInError(StandInError.Invalid, where + "Line " + Number(row, "BaseLine") + " of " + from.Header + " " + ColumnValues.Text(row, "BaseEntry") + " does not exist.");
            }
            if (ColumnValues.Text(baseRow, "BaseCard") != CardCode)
            {
                throw new StandInError(StandInError.Invalid, where + "The base document belongs to business partner '" + ColumnValues.Text(baseRow, "BaseCard") + "', not '" + CardCode + "'.");
            }
            if (ColumnValues.Text(baseRow, "LineStatus") == "C")
            {
                throw new StandInError(StandInError.Invalid, where + "Line " + Number(row, "BaseLine") + " of " + from.Header + " " + ColumnValues.Text(row, "BaseEntry") + " is closed.");
            }
            if (ColumnValues.Text(row, "ItemCode").Length > 0 && ColumnValues.Text(row, "ItemCode") != ColumnValues.Text(baseRow, "ItemCode"))
            {
                throw new StandInError(StandInError.Invalid, where + "Item '" + ColumnValues.Text(row, "ItemCode") + "' is not the base line's item '" + ColumnValues.Text(baseRow, "ItemCode") + "'.");
            }
            row["BaseRef"] = ColumnValues.Text(baseRow, "BaseDocNum");
            row["BaseDocNum"] = baseRow["BaseDocNum"];
            row["BaseCard"] = baseRow["BaseCard"];
            return baseRow;
        }

        // The partner's address (CRD1) that addressCode names, copied into the address columns
        // ending in suffix (S ship-to, B bill-to) that the document does not set itself.
        private void CopyPartnerAddress(Dictionary<string, object> address, string addressCode, string suffix)
        {
            if (addressCode.Length == 0 || !CompanyData.Exists(Company, "CRD1"))
            {
                return;
            }
            Dictionary<string, object> partnerAddress = CompanyData.Rows(Company, "SELECT * FROM CRD1 WHERE CardCode = @p0 AND AdresType = @p1 AND Address = @p2", CardCode, suffix, addressCode).FirstOrDefault();
            if (partnerAddress == null)
            {
                return;
            }
            foreach (string column in AddressColumns.Where(partnerAddress.ContainsKey))
            {
                ColumnValues.SetDefault(address, column.Replace("GlblLocNum", "GlbLocNum") + suffix, partnerAddress[column]);
            }
        }

        // DocTotal: the line totals and the header and line expenses (no tax), to the cent.
        private void UpdateTotal(int docEntry)
        {
            // DocTotal here is the sum of the line totals and freight rows, rounded to the cent,
            // with no tax and no header discount. No VatSum is computed for lines or header. SAP's
            // DocTotal is the total after the document discount and including tax.
            if (CompanyData.ColumnName(Company, tables.Header, "DocTotal") != null && CompanyData.ColumnName(Company, tables.Lines, "LineTotal") != null)
            {
                string expenses = string.Concat(new[] { tables.Expenses, tables.LineExpenses }.Where(table => CompanyData.ColumnName(Company, table, "LineTotal") != null)
                    .Select(table => " + (SELECT IFNULL(SUM(LineTotal), 0) FROM " + CompanyData.Quote(table) + " WHERE DocEntry = @p0)"));
                CompanyData.Execute(Company, "UPDATE " + CompanyData.Quote(tables.Header) + " SET DocTotal = ROUND((SELECT IFNULL(SUM(LineTotal), 0) FROM "
                    + CompanyData.Quote(tables.Lines) + " WHERE DocEntry = @p0)" + expenses + ", 2) WHERE DocEntry = @p0", docEntry);
            }
        }

        // DocNum and Series of a new document: a hand-written number (HandWritten = tYES) as given,
        // else the next number of its series (Series, or the object type's default series in
        // ONNM) in NNM1, else one above the highest number of its kind (drafts: of their ObjType).
        private void AssignNumber(Dictionary<string, object> row, DocumentTables into)
        {
            string objectCode = into.Target.ToString(CultureInfo.InvariantCulture);
            int series = Series;
            bool handWritten = HandWritten == BoYesNoEnum.tYES;
            int docNum = handWritten ? DocNum : 0;
            if (series <= 0 && !handWritten && !into.IsDraft && CompanyData.Exists(Company, "ONNM"))
            {
                object defaultSeries = CompanyData.Scalar(Company, "SELECT DfltSeries FROM ONNM WHERE ObjectCode = @p0", objectCode);
                series = defaultSeries == null ? 0 : Convert.ToInt32(defaultSeries, CultureInfo.InvariantCulture);
            }
            if (series > 0)
            {
                Dictionary<string, object> seriesRow = CompanyData.Exists(Company, "NNM1")
                    ? CompanyData.Rows(Company, "SELECT * FROM NNM1 WHERE Series = @p0 AND ObjectCode = @p1", series, objectCode).FirstOrDefault() : null;
                if (seriesRow == null)
                {
                    throw new StandInError(StandInError.Invalid, "[" + into.Header + ".Series] Series " + series + " does not exist for object type " + objectCode + ".");
                }
                if (!handWritten && !"Y".Equals(seriesRow.ContainsKey("IsManual") ? seriesRow["IsManual"] : null))
                {
                    docNum = Convert.ToInt32(seriesRow["NextNumber"], CultureInfo.InvariantCulture);
                    CompanyData.Execute(Company, "UPDATE NNM1 SET NextNumber = NextNumber + 1 WHERE Series = @p0", series);
                }
                row["Series"] = series;
            }
            int sameKind = into.IsDraft ? into.Target : 0;
            if (docNum > 0 && handWritten && CompanyData.Rows(Company, "SELECT 1 FROM " + CompanyData.Quote(into.Header) + " WHERE DocNum = @p0 AND (@p1 = 0 OR ObjType = @p1)", docNum, sameKind).Count > 0)
            {
                throw new StandInError(StandInError.Invalid, "[" + into.Header + ".DocNum] Document number " + docNum + " already exists.");
            }
            if (docNum <= 0)
            {
                docNum = CompanyData.NextNumber(Company, into.Header, "DocNum", sameKind);
            }
            row["DocNum"] = docNum;
        }

        private int DraftTarget()
        {
            int target;
            if (int.TryParse(DocObjectCodeEx, NumberStyles.Integer, CultureInfo.InvariantCulture, out target) && target > 0)
            {
                return target;
            }
            if ((int)DocObjectCode > 0)
            {
                return (int)DocObjectCode;
            }
            throw new StandInError(StandInError.Invalid, "[ODRF.ObjType] The draft's document type (DocObjectCode) is not set.");
        }

        private Dictionary<string, object> RequireBusinessPartner(string cardCode)
        {
            if (string.IsNullOrEmpty(cardCode))
            {
                throw new StandInError(StandInError.Invalid, "[" + tables.Header + ".CardCode] No business partner is set on the document.");
            }
            Dictionary<string, object> partner = CompanyData.Rows(Company, "SELECT * FROM OCRD WHERE CardCode = @p0", cardCode).FirstOrDefault();
            if (partner == null)
            {
                throw new StandInError(StandInError.Invalid, "[" + tables.Header + ".CardCode] Business partner '" + cardCode + "' does not exist.");
            }
            return partner;
        }

        private Dictionary<string, object> RequireItem(string itemCode, int position)
        {
            Dictionary<string, object> item = string.IsNullOrEmpty(itemCode) ? null
                : CompanyData.Rows(Company, "SELECT * FROM OITM WHERE ItemCode = @p0", itemCode).FirstOrDefault();
            if (item == null)
            {
                throw new StandInError(StandInError.Invalid, "[" + tables.Lines + ".ItemCode][line: " + (position + 1) + "] Item '" + itemCode + "' does not exist.");
            }
            return item;
        }

        private void RequireLoaded()
        {
            if (DocEntry <= 0)
            {
                throw new StandInError(StandInError.Invalid, "The document has not been read (GetByKey) or added.");
            }
        }

        // Reads the document with its lines, user fields, special lines, expenses and address.
        private bool Load(int docEntry)
        {
            DocumentTables from = tables;
            if ((int)ObjectType == DraftObjectType)
            {
                from = new DocumentTables(DraftObjectType, 0);
            }
            Dictionary<string, object> row = CompanyData.Rows(Company, "SELECT * FROM " + CompanyData.Quote(from.Header) + " WHERE DocEntry = @p0", docEntry).FirstOrDefault();
            if (row == null)
            {
                return false;
            }
            if (from.IsDraft)
            {
                from = new DocumentTables(DraftObjectType, Convert.ToInt32(row["ObjType"], CultureInfo.InvariantCulture));
            }
            tables = from;

            Dictionary<string, object> values = HeaderMap.FromLoadedRow(row);
            if (from.IsDraft)
            {
                values["DocObjectCode"] = (BoObjectTypes)from.Target;
            }
            header.Load(new List<Dictionary<string, object>> { values });
            userFields = CompanyData.NewUserFields(Company, from.Header, row);

            List<Dictionary<string, object>> lineExpenses = CompanyData.Rows(Company, "SELECT * FROM " + CompanyData.Quote(from.LineExpenses) + " WHERE DocEntry = @p0 ORDER BY GroupNum", docEntry);
            List<Dictionary<string, object>> lineValues = new List<Dictionary<string, object>>();
            foreach (Dictionary<string, object> lineRow in CompanyData.Rows(Company, "SELECT * FROM " + CompanyData.Quote(from.Lines) + " WHERE DocEntry = @p0 ORDER BY VisOrder, LineNum", docEntry))
            {
                Dictionary<string, object> line = LineMap.FromLoadedRow(lineRow, Company, from.Lines);
                Document_LinesAdditionalExpenses expensesOfLine = new Document_LinesAdditionalExpenses();
                expensesOfLine.Data.Load(lineExpenses.Where(e => Equals(e["LineNum"], lineRow["LineNum"])).Select(LineExpenseMap.FromRow).ToList());
                line["Expenses"] = expensesOfLine;
                Dictionary<string, object> before;
                if (docEntry == entry && written.TryGetValue(Convert.ToInt32(lineRow["LineNum"], CultureInfo.InvariantCulture), out before))
                {
                    foreach (string kept in new[] { "BatchNumbers", "SerialNumbers", "BinAllocations" }.Where(before.ContainsKey))
                    {
                        line[kept] = before[kept];
                    }
                }
                lineValues.Add(line);
            }
            lines.Load(lineValues);
            specialLines.Data.Load(CompanyData.Rows(Company, "SELECT * FROM " + CompanyData.Quote(from.SpecialLines) + " WHERE DocEntry = @p0 ORDER BY LineSeq", docEntry).Select(SpecialLineMap.FromRow).ToList());
            expenses.Data.Load(CompanyData.Rows(Company, "SELECT * FROM " + CompanyData.Quote(from.Expenses) + " WHERE DocEntry = @p0 ORDER BY LineNum", docEntry).Select(ExpenseMap.FromRow).ToList());
            List<Dictionary<string, object>> packageItems = CompanyData.Rows(Company, "SELECT * FROM " + CompanyData.Quote(from.PackageItems) + " WHERE DocEntry = @p0", docEntry);
            packages.Data.Load(CompanyData.Rows(Company, "SELECT * FROM " + CompanyData.Quote(from.Packages) + " WHERE DocEntry = @p0 ORDER BY PackageNum", docEntry).Select(packageRow =>
            {
                Dictionary<string, object> package = PackageMap.FromRow(packageRow);
                package["UserFields"] = CompanyData.NewUserFields(Company, from.Packages, packageRow);
                packages.ItemsOf(package).Data.Load(packageItems.Where(i => Equals(i["PackageNum"], packageRow["PackageNum"])).Select(PackageItemMap.FromRow).ToList());
                return package;
            }).ToList());
            addressExtension.Values.Load(CompanyData.Rows(Company, "SELECT * FROM " + CompanyData.Quote(from.Address) + " WHERE DocEntry = @p0", docEntry).Take(1)
                .Select(r => AddressMap.FromLoadedRow(r)).ToList());
            return true;
        }

        private static Dictionary<string, object> Original(Dictionary<string, object> line)
        {
            object row;
            return line.TryGetValue(LoadedRow, out row) ? (Dictionary<string, object>)row : null;
        }

        // The values of row that differ from the loaded row.
        private static Dictionary<string, object> Changed(Dictionary<string, object> row, Dictionary<string, object> loaded)
        {
            return row.Where(c => !loaded.ContainsKey(c.Key) || ColumnValues.Text(loaded[c.Key]) != ColumnValues.Text(c.Value))
                .ToDictionary(c => c.Key, c => c.Value, StringComparer.OrdinalIgnoreCase);
        }

        private static Dictionary<string, object> Key(object docEntry, object lineNum = null)
        {
            Dictionary<string, object> key = new Dictionary<string, object> { { "DocEntry", docEntry } };
            if (lineNum != null)
            {
                key["LineNum"] = lineNum;
            }
            return key;
        }

        private static double Number(Dictionary<string, object> row, string column)
        {
            double number;
            return double.TryParse(ColumnValues.Text(row, column), NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? number : 0;
        }

        private static void CopyValues(Dictionary<string, object> from, Dictionary<string, object> to, params string[] except)
        {
            foreach (KeyValuePair<string, object> value in from.Where(v => LineList.IsValue(v.Value) && !except.Contains(v.Key)))
            {
                to[value.Key] = value.Value;
            }
        }

        // Copies the user fields that both sets have.
        private static void CopyFields(UserFields from, UserFields to)
        {
            foreach (Field field in to.Fields)
            {
                Field source = from.Fields.FirstOrDefault(f => string.Equals(f.Name, field.Name, StringComparison.OrdinalIgnoreCase));
                if (source != null)
                {
                    field.Value = source.Value;
                }
            }
        }

        // Copies the lines with their values, their user fields (those of userFieldsTable) and their
        // other child collections (expenses, batch and serial numbers, bins, package items).
        private void CopyRows(List<Dictionary<string, object>> from, List<Dictionary<string, object>> to, string userFieldsTable, params string[] except)
        {
            to.Clear();
            foreach (Dictionary<string, object> line in from.Where(l => !LineList.IsEmpty(l)))
            {
                Dictionary<string, object> copy = line.Where(v => !LineList.IsValue(v.Value) && !(v.Value is UserFields) && v.Key != LoadedRow)
                    .ToDictionary(v => v.Key, v => v.Value, StringComparer.OrdinalIgnoreCase);
                CopyValues(line, copy, except);
                UserFields lineFields = line.ContainsKey("UserFields") ? line["UserFields"] as UserFields : null;
                if (lineFields != null)
                {
                    UserFields copiedFields = CompanyData.NewUserFields(Company, userFieldsTable, null);
                    CopyFields(lineFields, copiedFields);
                    copy["UserFields"] = copiedFields;
                }
                to.Add(copy);
            }
            to.Add(new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase));
        }
    }

    // The tables of one kind of marketing document. Drafts (112) keep the type of the document
    // they stand for (Target) in ObjType; any other document's Target is its own type.
    internal sealed class DocumentTables
    {
        private static readonly Dictionary<int, string> Prefixes = new Dictionary<int, string>
        {
            { 13, "INV" }, { 14, "RIN" }, { 15, "DLN" }, { 17, "RDR" }, { 18, "PCH" }, { 20, "PDN" }, { 22, "POR" }, { 23, "QUT" }, { 112, "DRF" },
        };

        public DocumentTables(int objectType, int target)
        {
            string prefix;
            if (!Prefixes.TryGetValue(objectType, out prefix))
            {
                // Only the nine object types in Prefixes have tables here. Any other type, such as
                // returns or A/P credit memos, throws NotImplementedException, also when a line's
                // BaseType names it. SAP's Documents object serves those types too.
                throw new NotImplementedException("Documents of object type " + objectType + " are not in the stand-in.");
            }
            IsDraft = objectType == 112;
            Target = target;
            Header = "O" + prefix;
            Lines = prefix + "1";
            LineExpenses = prefix + "2";
            Expenses = prefix + "3";
            SpecialLines = prefix + "10";
            Address = prefix + "12";
            Packages = prefix + "7";
            PackageItems = prefix + "8";
        }

        public bool IsDraft { get; private set; }
        public int Target { get; private set; }
        public string Header { get; private set; }
        public string Lines { get; private set; }
        public string LineExpenses { get; private set; }
        public string Expenses { get; private set; }
        public string SpecialLines { get; private set; }
        public string Address { get; private set; }
        public string Packages { get; private set; }
        public string PackageItems { get; private set; }
    }

    // A refusal of the stand-in's business objects: its DI API return code and message.
    internal sealed class StandInError : Exception
    {
        /// <summary>
        /// Every refusal by this stub's business objects returns -10, and every SQLite error
        /// returns -20. SAP's DI API returns codes that vary with the kind of error. Only -2028,
        /// the code for a key that is not found, is one that SAP itself uses.
        /// </summary>
        public const int Invalid = -10;
        public const int Database = -20;
        public const int NotFound = -2028;

        public StandInError(int code, string message) : base(message)
        {
            Code = code;
        }

        public int Code { get; private set; }
    }

    // How the properties of one kind of line (or header) are stored: each simple-typed property
    // (text, number, date, enum) in the column of its name, or of the name the map gives.
    internal sealed class RowMap
    {
        private readonly Func<string, string> columnOf;
        private readonly HashSet<string> excluded;
        private readonly List<PropertyInfo> properties;

        public RowMap(Type type, Dictionary<string, string> renames, params string[] excluded)
            : this(type, name => renames.ContainsKey(name) ? renames[name] : name, excluded)
        {
        }

        public RowMap(Type type, Func<string, string> columnOf, params string[] excluded)
        {
            this.columnOf = columnOf;
            this.excluded = new HashSet<string>(excluded);
            properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.Name != "Count" && !this.excluded.Contains(p.Name) && ColumnValues.IsSimple(p.PropertyType)).ToList();
        }

        // The column values of a line: each value set on it under its property's column, and the
        // user fields that the line carries (a document, transfer or package line's UserFields).
        public Dictionary<string, object> ToRow(Dictionary<string, object> line)
        {
            Dictionary<string, object> row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, object> value in line)
            {
                if (LineList.IsValue(value.Value) && !excluded.Contains(value.Key))
                {
                    row[columnOf(value.Key)] = ColumnValues.ToColumn(value.Value);
                }
            }
            object userFields;
            if (line.TryGetValue("UserFields", out userFields) && userFields is UserFields)
            {
                CompanyData.PutUserFields(((UserFields)userFields).Fields, row);
            }
            return row;
        }

        // A line's values read from a table row, by property name.
        public Dictionary<string, object> FromRow(Dictionary<string, object> row)
        {
            Dictionary<string, object> line = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (PropertyInfo property in properties)
            {
                object value;
                if (row.TryGetValue(columnOf(property.Name), out value) && value != null)
                {
                    line[property.Name] = ColumnValues.FromColumn(value, property.PropertyType);
                }
            }
            return line;
        }

        // The values of a line read from a table row, with the row (LoadedRow) and, given
        // userFieldsTable, the line's user fields (that table's U_ columns).
        public Dictionary<string, object> FromLoadedRow(Dictionary<string, object> row, Company company = null, string userFieldsTable = null)
        {
            Dictionary<string, object> line = FromRow(row);
            line[Documents.LoadedRow] = row;
            if (userFieldsTable != null)
            {
                line["UserFields"] = CompanyData.NewUserFields(company, userFieldsTable, row);
            }
            return line;
        }
    }

    // How values are written to and read from columns: enums as SAP's one-letter codes where it
    // has them (Y/N, O/C, tree types S/I/A/P/T/N ...), other enums as numbers, dates as yyyy-MM-dd.
    internal static class ColumnValues
    {
        private static readonly Dictionary<Type, string[]> Codes = new Dictionary<Type, string[]>
        {
            { typeof(BoYesNoEnum), new[] { "N", "Y" } },
            { typeof(BoStatus), new[] { "O", "C" } },
            { typeof(BoItemTreeTypes), new[] { "N", "A", "S", "P", "T", "I" } },
            { typeof(BoAddressType), new[] { "S", "B" } },
            { typeof(BoDocSpecialLineType), new[] { "T", "S" } },
            { typeof(BoAdEpnsDistribMethods), new[] { "N", "Q", "V", "W", "E", "T" } },
            { typeof(BoDocumentTypes), new[] { "I", "S" } },
            { typeof(BlanketAgreementStatusEnum), new[] { "D", "A" } },
        };

        public static bool IsSimple(Type type)
        {
            return type == typeof(string) || type == typeof(int) || type == typeof(double) || type == typeof(DateTime) || type.IsEnum;
        }

        public static object ToColumn(object value)
        {
            if (value is Enum)
            {
                string[] codes;
                int number = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                return Codes.TryGetValue(value.GetType(), out codes) && number >= 0 && number < codes.Length ? codes[number] : (object)number;
            }
            if (value is DateTime)
            {
                return ((DateTime)value).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            }
            return value;
        }

        public static object FromColumn(object value, Type type)
        {
            if (type.IsEnum)
            {
                string[] codes;
                int index = Codes.TryGetValue(type, out codes) ? Array.IndexOf(codes, Text(value)) : -1;
                int code;
                return Enum.ToObject(type, index >= 0 ? index : codes == null && int.TryParse(Text(value), out code) ? code : 0);
            }
            double number;
            DateTime date;
            if (type == typeof(DateTime))
            {
                return DateTime.TryParse(Text(value), CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? date : default(DateTime);
            }
            if (type == typeof(string))
            {
                return Text(value);
            }
            double.TryParse(Text(value), NumberStyles.Float, CultureInfo.InvariantCulture, out number);
            return type == typeof(int) ? (object)(int)number : number;
        }

        public static string Text(object value)
        {
            return value == null || value is DBNull ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        // The text of the row's column; "" when the row or the column is missing.
        public static string Text(Dictionary<string, object> row, string column)
        {
            object value;
            return row != null && row.TryGetValue(column, out value) ? Text(value) : string.Empty;
        }

        // Sets the column to value (when not null) where the row leaves it unset or empty.
        public static void SetDefault(Dictionary<string, object> row, string column, object value)
        {
            if (value != null && Text(row, column).Length == 0)
            {
                row[column] = value;
            }
        }
    }

    // The company database as the business objects use it: table columns (PRAGMA table_info,
    // cached per connection), and reads and writes with every value passed as a parameter (@p0,
    // @p1 ... in the order given). Writes name only the columns the table has. InTransaction runs
    // one business object's writes in a transaction that the other calls here join.
    internal static class CompanyData
    {
        private static readonly ConditionalWeakTable<SqliteConnection, Dictionary<string, List<KeyValuePair<string, string>>>> Schemas =
            new ConditionalWeakTable<SqliteConnection, Dictionary<string, List<KeyValuePair<string, string>>>>();

        [ThreadStatic]
        private static SqliteTransaction transaction;

        public static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        // The table's columns (name and declared type) in column order; none when there is no such table.
        public static List<KeyValuePair<string, string>> Columns(Company company, string table)
        {
            Dictionary<string, List<KeyValuePair<string, string>>> tables = Schemas.GetValue(company.GetOpenConnection(),
                c => new Dictionary<string, List<KeyValuePair<string, string>>>(StringComparer.OrdinalIgnoreCase));
            List<KeyValuePair<string, string>> columns;
            if (!tables.TryGetValue(table, out columns))
            {
                columns = Rows(company, "SELECT name, type FROM pragma_table_info(@p0)", table)
                    .Select(r => new KeyValuePair<string, string>((string)r["name"], ColumnValues.Text(r["type"]))).ToList();
                tables[table] = columns;
            }
            return columns;
        }

        public static bool Exists(Company company, string table)
        {
            return Columns(company, table).Count > 0;
        }

        // The table's own spelling of a column name, or null.
        public static string ColumnName(Company company, string table, string column)
        {
            return Columns(company, table).Where(c => string.Equals(c.Key, column, StringComparison.OrdinalIgnoreCase)).Select(c => c.Key).FirstOrDefault();
        }

        public static List<Dictionary<string, object>> Rows(Company company, string sql, params object[] values)
        {
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            using (SqliteCommand command = Command(company, sql, values))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    Dictionary<string, object> row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                    }
                    rows.Add(row);
                }
            }
            return rows;
        }

        public static object Scalar(Company company, string sql, params object[] values)
        {
            using (SqliteCommand command = Command(company, sql, values))
            {
                object value = command.ExecuteScalar();
                return value is DBNull ? null : value;
            }
        }

        public static int Execute(Company company, string sql, params object[] values)
        {
            using (SqliteCommand command = Command(company, sql, values))
            {
                return command.ExecuteNonQuery();
            }
        }

        // One above the highest value of column in table (in rows of that ObjType, unless 0), 1 for the first.
        public static int NextNumber(Company company, string table, string column, int objectType = 0)
        {
            object highest = Scalar(company, "SELECT MAX(" + Quote(column) + ") FROM " + Quote(table) + (objectType == 0 ? "" : " WHERE ObjType = @p0"), objectType);
            return highest == null ? 1 : Convert.ToInt32(highest, CultureInfo.InvariantCulture) + 1;
        }

        public static void Insert(Company company, string table, Dictionary<string, object> values)
        {
            List<KeyValuePair<string, object>> known = Known(company, table, values);
            if (known.Count == 0)
            {
                return;
            }
            Execute(company, "INSERT INTO " + Quote(table) + " (" + string.Join(", ", known.Select(v => Quote(v.Key)))
                + ") VALUES (" + string.Join(", ", known.Select((v, i) => "@p" + i)) + ")", known.Select(v => v.Value).ToArray());
        }

        public static void Update(Company company, string table, Dictionary<string, object> values, Dictionary<string, object> key)
        {
            List<KeyValuePair<string, object>> known = Known(company, table, values).Where(v => !key.ContainsKey(v.Key)).ToList();
            if (known.Count == 0)
            {
                return;
            }
            List<object> parameters = known.Select(v => v.Value).Concat(key.Values).ToList();
            Execute(company, "UPDATE " + Quote(table) + " SET " + string.Join(", ", known.Select((v, i) => Quote(v.Key) + " = @p" + i))
                + " WHERE " + string.Join(" AND ", key.Keys.Select((k, i) => Quote(k) + " = @p" + (known.Count + i))), parameters.ToArray());
        }

        public static void Delete(Company company, string table, Dictionary<string, object> key)
        {
            if (Exists(company, table))
            {
                Execute(company, "DELETE FROM " + Quote(table) + " WHERE " + string.Join(" AND ", key.Keys.Select((k, i) => Quote(k) + " = @p" + i)), key.Values.ToArray());
            }
        }

        // Runs work in a transaction on the company's connection: committed when it returns,
        // rolled back when it throws.
        public static T InTransaction<T>(Company company, Func<T> work)
        {
            if (transaction != null)
            {
                return work();
            }
            transaction = company.GetOpenConnection().BeginTransaction();
            try
            {
                T result = work();
                transaction.Commit();
                return result;
            }
            catch
            {
                transaction.Rollback();
                throw;
            }
            finally
            {
                transaction.Dispose();
                transaction = null;
            }
        }

        // Runs one write of a business object in a transaction, then reload with the key it returns;
        // a refusal becomes the DI API's return code and the company's last error.
        public static int Write(Company company, Func<int> write, Action<int> reload)
        {
            int key;
            try
            {
                // Only StandInError and SqliteException become a return code and a last error. Any
                // other exception passes out of Add, Update, Cancel or Remove as an exception, for
                // example the NotImplementedException of an object type that DocumentTables lacks.
                // SAP's DI API reports such failures through the return code and GetLastError.
                key = InTransaction(company, write);
            }
            catch (StandInError e)
            {
                company.SetLastError(e.Code, e.Message);
                return e.Code;
            }
            catch (SqliteException e)
            {
                company.SetLastError(StandInError.Database, e.Message);
                return StandInError.Database;
            }
            reload(key);
            company.SetLastError(0, string.Empty);
            return 0;
        }

        // The table's user fields (its U_ columns, in column order) with their values in row, or
        // empty ("" for text, 0 for numbers) when row is null or holds NULL.
        public static UserFields NewUserFields(Company company, string table, Dictionary<string, object> row)
        {
            UserFields userFields = new UserFields();
            foreach (KeyValuePair<string, string> column in Columns(company, table).Where(c => c.Key.StartsWith("U_", StringComparison.OrdinalIgnoreCase)))
            {
                object value = row != null && row.ContainsKey(column.Key) ? row[column.Key] : null;
                userFields.Fields.Add(column.Key, value ?? EmptyValue(column.Value));
            }
            return userFields;
        }

        // Puts the user fields that hold a value into row.
        public static void PutUserFields(Fields userFields, Dictionary<string, object> row)
        {
            foreach (Field field in userFields)
            {
                if (field.Value != null && !"".Equals(field.Value))
                {
                    row[field.Name] = field.Value;
                }
            }
        }

        private static object EmptyValue(string declaredType)
        {
            string type = declaredType.ToUpperInvariant();
            if (type.Contains("INT"))
            {
                return 0;
            }
            if (type.Contains("REAL") || type.Contains("NUM") || type.Contains("DEC") || type.Contains("FLOA") || type.Contains("DOUB"))
            {
                return 0.0;
            }
            return string.Empty;
        }

        private static List<KeyValuePair<string, object>> Known(Company company, string table, Dictionary<string, object> values)
        {
            List<KeyValuePair<string, object>> known = new List<KeyValuePair<string, object>>();
            foreach (KeyValuePair<string, object> value in values)
            {
                string column = ColumnName(company, table, value.Key);
                if (column != null)
                {
                    known.Add(new KeyValuePair<string, object>(column, value.Value));
                }
            }
            return known;
        }

        private static SqliteCommand Command(Company company, string sql, object[] values)
        {
            SqliteCommand command = company.GetOpenConnection().CreateCommand();
            command.Transaction = transaction;
            command.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
            {
                command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            }
            return command;
        }
    }

    // The stock that the stand-in's documents move; Directions holds the object types that move it
    // (-1 out, 1 in). LogNumbers logs a line's batch and serial numbers in OITL (one entry,
    // StockEff 1) and ITL1 (a row a batch or serial, Quantity signed): a batch or serial received
    // is made (OBTN; OSRN with OSRI Status 0) where it does not exist, one shipped must exist (a
    // serial be available, OSRI Status 0, and it becomes unavailable, 1), and a batch- or
    // serial-managed item (OITM ManBtchNum, ManSerNum) needs them for its whole quantity; it moves
    // the warehouse stock (OITW.OnHand). MoveBins moves the stock of the bins that a line allocates
    // (OIBQ, and OBBQ or OSBQ for the batch or serial row that SerialAndBatchNumbersBaseLine
    // names); each bin must be in the line's warehouse.
    internal static class StockMoves
    {
        /// <summary>
        /// Only invoices and deliveries (out) and purchase invoices and goods receipts (in) move
        /// stock here. Credit notes (14) are stored but leave stock untouched, while by default an
        /// SAP A/R credit memo books its inventory items back into stock. Orders and purchase
        /// orders change no warehouse quantities here, where SAP raises the committed (IsCommited)
        /// and ordered (OnOrder) quantities.
        /// </summary>
        public static readonly Dictionary<int, int> Directions = new Dictionary<int, int> { { 13, -1 }, { 15, -1 }, { 18, 1 }, { 20, 1 } };

        // quantity: signed, in inventory units. Returns the bin table (OBBQ, OSBQ) and the OBTN or
        // OSRN AbsEntry of each batch row, then of each serial row; null for an item that is not
        // kept in stock.
        public static List<KeyValuePair<string, int>> LogNumbers(Company company, int objectType, int docEntry, int docNum, int lineNum, string itemCode,
            string warehouse, double quantity, LineList batches, LineList serials, string where)
        {
            Dictionary<string, object> item = CompanyData.Rows(company, "SELECT InvntItem, ManBtchNum, ManSerNum FROM OITM WHERE ItemCode = @p0", itemCode).FirstOrDefault();
            if (item == null || "N".Equals(item["InvntItem"]))
            {
                return null;
            }
            bool shipped = quantity < 0;
            List<KeyValuePair<string, int>> numbers = new List<KeyValuePair<string, int>>();
            List<KeyValuePair<Dictionary<string, object>, double>> moved = new List<KeyValuePair<Dictionary<string, object>, double>>();
            foreach (Dictionary<string, object> batch in NonEmpty(batches))
            {
                Dictionary<string, object> found = Find(company, "OBTN", "DistNumber", itemCode, ColumnValues.Text(batch, "BatchNumber"), shipped, where, "Batch", new Dictionary<string, object>
                {
                    { "DistNumber", ColumnValues.Text(batch, "BatchNumber") }, { "MnfSerial", ColumnValues.Text(batch, "ManufacturerSerialNumber") },
                    { "LotNumber", ColumnValues.Text(batch, "InternalSerialNumber") }, { "ExpDate", Date(batch, "ExpiryDate") },
                });
                moved.Add(new KeyValuePair<Dictionary<string, object>, double>(found, Amount(batch, "Quantity")));
                numbers.Add(new KeyValuePair<string, int>("OBBQ", Convert.ToInt32(found["AbsEntry"], CultureInfo.InvariantCulture)));
            }
            double batched = moved.Sum(m => m.Value);
            foreach (Dictionary<string, object> serial in NonEmpty(serials))
            {
                string number = ColumnValues.Text(serial, "InternalSerialNumber").Length > 0 ? ColumnValues.Text(serial, "InternalSerialNumber") : ColumnValues.Text(serial, "ManufacturerSerialNumber");
                Dictionary<string, object> found = Find(company, "OSRN", ColumnValues.Text(serial, "InternalSerialNumber").Length > 0 ? "DistNumber" : "MnfSerial", itemCode, number, shipped, where, "Serial number",
                    new Dictionary<string, object>
                    {
                        { "DistNumber", number }, { "MnfSerial", ColumnValues.Text(serial, "ManufacturerSerialNumber") }, { "LotNumber", ColumnValues.Text(serial, "BatchID") },
                        { "ExpDate", Date(serial, "ExpiryDate") },
                    });
                object status = CompanyData.Scalar(company, "SELECT Status FROM OSRI WHERE ItemCode = @p0 AND SysSerial = @p1", itemCode, found["SysNumber"]);
                if (shipped && !"0".Equals(ColumnValues.Text(status)))
                {
                    throw new StandInError(StandInError.Invalid, where + "Serial number '" + number + "' of item '" + itemCode + "' is not available.");
                }
                CompanyData.Execute(company, "DELETE FROM OSRI WHERE ItemCode = @p0 AND SysSerial = @p1", itemCode, found["SysNumber"]);
                CompanyData.Insert(company, "OSRI", new Dictionary<string, object> { { "ItemCode", itemCode }, { "SysSerial", found["SysNumber"] }, { "Status", shipped ? 1 : 0 } });
                moved.Add(new KeyValuePair<Dictionary<string, object>, double>(found, Amount(serial, "Quantity") > 0 ? Amount(serial, "Quantity") : 1));
                numbers.Add(new KeyValuePair<string, int>("OSBQ", Convert.ToInt32(found["AbsEntry"], CultureInfo.InvariantCulture)));
            }
            foreach (KeyValuePair<string, double> managed in new Dictionary<string, double> { { "ManBtchNum", batched }, { "ManSerNum", moved.Sum(m => m.Value) - batched } })
            {
                if ("Y".Equals(item[managed.Key]) && Math.Abs(managed.Value - Math.Abs(quantity)) > 1e-6)
                {
                    throw new StandInError(StandInError.Invalid, where + "Item '" + itemCode + "' is managed by " + (managed.Key == "ManBtchNum" ? "batches" : "serial numbers")
                        + ": they hold " + managed.Value + " of the line's " + Math.Abs(quantity) + ".");
                }
            }
            if (moved.Count > 0)
            {
                Log(company, objectType, itemCode, docEntry, docNum, lineNum, warehouse, 1, quantity, moved.GroupBy(m => m.Key["AbsEntry"])
                    .Select(n => new Dictionary<string, object> { { "AbsEntry", n.Key }, { "SysNumber", n.First().Key["SysNumber"] }, { "Quantity", Math.Sign(quantity) * n.Sum(m => m.Value) } }).ToList());
            }
            // Only OITW.OnHand moves. No warehouse journal (OINM) row, item valuation or
            // accounting journal entry is written, all of which SAP posts along with a
            // stock-moving document. When the item has no OITW row for the warehouse, nothing
            // changes.
            CompanyData.Execute(company, "UPDATE OITW SET OnHand = OnHand + @p0 WHERE ItemCode = @p1 AND WhsCode = @p2", quantity, itemCode, warehouse);
            return numbers;
        }

        // One serial/batch log entry of a document line (StockEff 1 stock moved, 2 allocated) with its
        // batch or serial rows (numbers: AbsEntry, SysNumber and Quantity of each).
        public static void Log(Company company, int objectType, string itemCode, int docEntry, object docNum, object lineNum, string warehouse, int stockEffect, double quantity,
            List<Dictionary<string, object>> numbers)
        {
            int logEntry = CompanyData.NextNumber(company, "OITL", "LogEntry");
            CompanyData.Insert(company, "OITL", new Dictionary<string, object>
            {
                { "LogEntry", logEntry }, { "ItemCode", itemCode }, { "DocEntry", docEntry }, { "DocLine", lineNum }, { "DocNum", docNum },
                { "DocType", objectType }, { "ApplyEntry", docEntry }, { "ApplyLine", lineNum }, { "ApplyType", objectType },
                { "StockEff", stockEffect }, { "LocCode", warehouse }, { "DocQty", quantity },
            });
            foreach (Dictionary<string, object> number in numbers)
            {
                CompanyData.Insert(company, "ITL1", new Dictionary<string, object>
                {
                    { "LogEntry", logEntry }, { "ItemCode", itemCode }, { "MdAbsEntry", number["AbsEntry"] }, { "SysNumber", number["SysNumber"] },
                    { "Quantity", stockEffect == 2 ? 0 : number["Quantity"] }, { "AllocQty", stockEffect == 2 ? number["Quantity"] : 0 },
                });
            }
        }

        public static void MoveBins(Company company, string itemCode, string warehouse, int direction, LineList bins, List<KeyValuePair<string, int>> numbers, string where)
        {
            // The allocated bin quantities are not checked against the line's quantity, so a line
            // may allocate less or more than it moves. SAP refuses a line in a bin-managed
            // warehouse whose bin allocations do not add up to its quantity.
            foreach (Dictionary<string, object> bin in NonEmpty(bins))
            {
                object binEntry = bin.ContainsKey("BinAbsEntry") ? bin["BinAbsEntry"] : null;
                if (CompanyData.Rows(company, "SELECT 1 FROM OBIN WHERE AbsEntry = @p0 AND WhsCode = @p1", binEntry, warehouse).Count == 0)
                {
                    throw new StandInError(StandInError.Invalid, where + "Bin " + ColumnValues.Text(binEntry) + " is not a bin of warehouse '" + warehouse + "'.");
                }
                double quantity = direction * Amount(bin, "Quantity");
                AddToBin(company, "OIBQ", itemCode, binEntry, warehouse, quantity, null);
                object index;
                if (bin.TryGetValue("SerialAndBatchNumbersBaseLine", out index) && (int)index >= 0 && (int)index < numbers.Count)
                {
                    AddToBin(company, numbers[(int)index].Key, itemCode, binEntry, warehouse, quantity, numbers[(int)index].Value);
                }
            }
        }

        // Adds quantity to the item's (batch's or serial's: number) stock in the bin.
        public static void AddToBin(Company company, string table, string itemCode, object bin, string warehouse, double quantity, object number)
        {
            if (CompanyData.Execute(company, "UPDATE " + table + " SET OnHandQty = OnHandQty + @p0 WHERE ItemCode = @p1 AND BinAbs = @p2"
                + (number == null ? "" : " AND SnBMDAbs = @p3"), quantity, itemCode, bin, number) == 0)
            {
                CompanyData.Insert(company, table, new Dictionary<string, object>
                {
                    { "AbsEntry", CompanyData.NextNumber(company, table, "AbsEntry") }, { "ItemCode", itemCode }, { "BinAbs", bin }, { "SnBMDAbs", number },
                    { "WhsCode", warehouse }, { "OnHandQty", quantity },
                });
            }
        }

        // The batch (OBTN) or serial number (OSRN) whose column holds number; one received that
        // does not exist is made from made.
        private static Dictionary<string, object> Find(Company company, string table, string column, string itemCode, string number, bool shipped, string where, string kind,
            Dictionary<string, object> made)
        {
            Dictionary<string, object> found = CompanyData.Rows(company, "SELECT AbsEntry, SysNumber FROM " + table + " WHERE ItemCode = @p0 AND " + column + " = @p1", itemCode, number).FirstOrDefault();
            if (found == null && shipped)
            {
                throw new StandInError(StandInError.Invalid, where + kind + " '" + number + "' of item '" + itemCode + "' does not exist.");
            }
            if (found == null)
            {
                found = made;
                made["AbsEntry"] = CompanyData.NextNumber(company, table, "AbsEntry");
                made["SysNumber"] = CompanyData.Scalar(company, "SELECT IFNULL(MAX(SysNumber), 0) + 1 FROM " + table + " WHERE ItemCode = @p0", itemCode);
                made["ItemCode"] = itemCode;
                made["InDate"] = ColumnValues.ToColumn(DateTime.Today);
                CompanyData.Insert(company, table, made);
            }
            return found;
        }

        private static IEnumerable<Dictionary<string, object>> NonEmpty(LineList rows)
        {
            return rows == null ? Enumerable.Empty<Dictionary<string, object>>() : rows.Rows.Where(r => !LineList.IsEmpty(r));
        }

        private static double Amount(Dictionary<string, object> row, string name)
        {
            object value;
            return row.TryGetValue(name, out value) ? Convert.ToDouble(value, CultureInfo.InvariantCulture) : 0;
        }

        private static object Date(Dictionary<string, object> row, string name)
        {
            object value;
            return row.TryGetValue(name, out value) ? ColumnValues.ToColumn(value) : null;
        }
    }

    public class Document_Lines : IDocument_Lines
    {
        private readonly LineList lines = new LineList();
        private readonly Func<UserFields> newUserFields;

        internal Document_Lines(Func<UserFields> newUserFields)
        {
            this.newUserFields = newUserFields;
        }

        internal LineList Data
        {
            get { return lines; }
        }

        // The table rows that the lines were read from (GetByKey), deleted lines included.
        internal List<Dictionary<string, object>> LoadedRows { get; private set; } = new List<Dictionary<string, object>>();

        public int AgreementNo { get { return lines.Get<int>("AgreementNo"); } set { lines.Set("AgreementNo", value); } }
        public int AgreementRowNumber { get { return lines.Get<int>("AgreementRowNumber"); } set { lines.Set("AgreementRowNumber", value); } }
        public int BaseEntry { get { return lines.Get<int>("BaseEntry"); } set { lines.Set("BaseEntry", value); } }
        public int BaseLine { get { return lines.Get<int>("BaseLine"); } set { lines.Set("BaseLine", value); } }
        public int BaseType { get { return lines.Get<int>("BaseType"); } set { lines.Set("BaseType", value); } }
        public BatchNumbers BatchNumbers { get { return lines.Child("BatchNumbers", () => new BatchNumbers()); } }
        public DocumentLinesBinAllocations BinAllocations { get { return lines.Child("BinAllocations", () => new DocumentLinesBinAllocations()); } }
        public double CommisionPercent { get { return lines.Get<double>("CommisionPercent"); } set { lines.Set("CommisionPercent", value); } }
        public int Count { get { return lines.Count; } }
        public double DiscountPercent { get { return lines.Get<double>("DiscountPercent"); } set { lines.Set("DiscountPercent", value); } }
        public Document_LinesAdditionalExpenses Expenses { get { return lines.Child("Expenses", () => new Document_LinesAdditionalExpenses()); } }
        public string ItemCode { get { return lines.Get<string>("ItemCode"); } set { lines.Set("ItemCode", value); } }
        public string ItemDescription { get { return lines.Get<string>("ItemDescription"); } set { lines.Set("ItemDescription", value); } }
        public BoStatus LineStatus { get { return lines.Get<BoStatus>("LineStatus"); } set { lines.Set("LineStatus", value); } }
        public double Price { get { return lines.Get<double>("Price"); } set { lines.Set("Price", value); } }
        public double Quantity { get { return lines.Get<double>("Quantity"); } set { lines.Set("Quantity", value); } }
        public int SalesPersonCode { get { return lines.Get<int>("SalesPersonCode"); } set { lines.Set("SalesPersonCode", value); } }
        public SerialNumbers SerialNumbers { get { return lines.Child("SerialNumbers", () => new SerialNumbers()); } }
        public DateTime ShipDate { get { return lines.Get<DateTime>("ShipDate"); } set { lines.Set("ShipDate", value); } }
        public BoItemTreeTypes TreeType { get { return lines.Get<BoItemTreeTypes>("TreeType"); } internal set { lines.Set("TreeType", value); } }
        public double UnitPrice { get { return lines.Get<double>("UnitPrice"); } set { lines.Set("UnitPrice", value); } }
        public UserFields UserFields { get { return lines.Child("UserFields", newUserFields); } }
        public int VisualOrder { get { return lines.Get<int>("VisualOrder"); } internal set { lines.Set("VisualOrder", value); } }
        public string WarehouseCode { get { return lines.Get<string>("WarehouseCode"); } set { lines.Set("WarehouseCode", value); } }

        public void Add()
        {
            lines.Add();
        }

        public void Delete()
        {
            lines.Delete();
        }

        public void SetCurrentLine(int lineNum)
        {
            lines.SetCurrentLine(lineNum);
        }

        internal void Load(List<Dictionary<string, object>> rows)
        {
            LoadedRows = rows.Select(r => (Dictionary<string, object>)r[Documents.LoadedRow]).ToList();
            lines.Load(rows);
        }
    }

    public class DocumentsAdditionalExpenses : IDocumentsAdditionalExpenses
    {
        private readonly LineList lines = new LineList();

        internal DocumentsAdditionalExpenses()
        {
        }

        internal LineList Data
        {
            get { return lines; }
        }

        public int BaseDocEntry { get { return lines.Get<int>("BaseDocEntry"); } set { lines.Set("BaseDocEntry", value); } }
        public int BaseDocLine { get { return lines.Get<int>("BaseDocLine"); } set { lines.Set("BaseDocLine", value); } }
        public int BaseDocType { get { return lines.Get<int>("BaseDocType"); } set { lines.Set("BaseDocType", value); } }
        public int Count { get { return lines.Count; } }
        public BoAdEpnsDistribMethods DistributionMethod { get { return lines.Get<BoAdEpnsDistribMethods>("DistributionMethod"); } set { lines.Set("DistributionMethod", value); } }
        public int ExpenseCode { get { return lines.Get<int>("ExpenseCode"); } set { lines.Set("ExpenseCode", value); } }
        public double LineTotal { get { return lines.Get<double>("LineTotal"); } set { lines.Set("LineTotal", value); } }
        public string Remarks { get { return lines.Get<string>("Remarks"); } set { lines.Set("Remarks", value); } }
        public string TaxCode { get { return lines.Get<string>("TaxCode"); } set { lines.Set("TaxCode", value); } }

        public void Add()
        {
            lines.Add();
        }

        public void SetCurrentLine(int lineNum)
        {
            lines.SetCurrentLine(lineNum);
        }
    }

    public class Document_LinesAdditionalExpenses : IDocument_LinesAdditionalExpenses
    {
        private readonly LineList lines = new LineList();

        internal Document_LinesAdditionalExpenses()
        {
        }

        internal LineList Data
        {
            get { return lines; }
        }

        public int BaseGroup { get { return lines.Get<int>("BaseGroup"); } set { lines.Set("BaseGroup", value); } }
        public int Count { get { return lines.Count; } }
        public int ExpenseCode { get { return lines.Get<int>("ExpenseCode"); } set { lines.Set("ExpenseCode", value); } }
        public double LineTotal { get { return lines.Get<double>("LineTotal"); } set { lines.Set("LineTotal", value); } }
        public int LineNumber { get { return lines.Get<int>("LineNumber"); } set { lines.Set("LineNumber", value); } }
        public string TaxCode { get { return lines.Get<string>("TaxCode"); } set { lines.Set("TaxCode", value); } }

        public void Add()
        {
            lines.Add();
        }

        public void SetCurrentLine(int lineNum)
        {
            lines.SetCurrentLine(lineNum);
        }
    }

    public class Document_SpecialLines : IDocument_SpecialLines
    {
        private readonly LineList lines = new LineList();

        internal Document_SpecialLines()
        {
        }

        internal LineList Data
        {
            get { return lines; }
        }

        public int AfterLineNumber { get { return lines.Get<int>("AfterLineNumber"); } set { lines.Set("AfterLineNumber", value); } }
        public string LineText { get { return lines.Get<string>("LineText"); } set { lines.Set("LineText", value); } }
        public BoDocSpecialLineType LineType { get { return lines.Get<BoDocSpecialLineType>("LineType"); } set { lines.Set("LineType", value); } }

        public void Add()
        {
            lines.Add();
        }
    }

    public class DocumentPackages : IDocumentPackages
    {
        private readonly LineList lines = new LineList();
        private readonly Func<UserFields> newUserFields;

        internal DocumentPackages(Func<UserFields> newUserFields)
        {
            this.newUserFields = newUserFields;
        }

        internal LineList Data
        {
            get { return lines; }
        }

        public DocumentPackageItems Items
        {
            get { return lines.Child("Items", () => new DocumentPackageItems()); }
        }

        public int Number
        {
            get { return lines.Get<int>("Number"); }
            set { lines.Set("Number", value); }
        }

        public UserFields UserFields
        {
            get { return lines.Child("UserFields", newUserFields); }
        }

        // The items and user fields of one of the packages.
        internal DocumentPackageItems ItemsOf(Dictionary<string, object> package)
        {
            if (!package.ContainsKey("Items"))
            {
                package["Items"] = new DocumentPackageItems();
            }
            return (DocumentPackageItems)package["Items"];
        }

        public void Add()
        {
            lines.Add();
        }
    }

    public class DocumentPackageItems : IDocumentPackageItems
    {
        private readonly LineList lines = new LineList();

        internal DocumentPackageItems()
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

        public void Add()
        {
            lines.Add();
        }

        public void SetCurrentLine(int lineNum)
        {
            lines.SetCurrentLine(lineNum);
        }
    }

    public class DocumentLinesBinAllocations : IDocumentLinesBinAllocations
    {
        private readonly LineList lines = new LineList();

        internal DocumentLinesBinAllocations()
        {
        }

        internal LineList Data
        {
            get { return lines; }
        }

        public int BaseLineNumber
        {
            get { return lines.Get<int>("BaseLineNumber"); }
            set { lines.Set("BaseLineNumber", value); }
        }

        public int SerialAndBatchNumbersBaseLine
        {
            get { return lines.Get<int>("SerialAndBatchNumbersBaseLine"); }
            set { lines.Set("SerialAndBatchNumbersBaseLine", value); }
        }

        public int BinAbsEntry
        {
            get { return lines.Get<int>("BinAbsEntry"); }
            set { lines.Set("BinAbsEntry", value); }
        }

        public int Count
        {
            get { return lines.Count; }
        }

        public double Quantity
        {
            get { return lines.Get<double>("Quantity"); }
            set { lines.Set("Quantity", value); }
        }

        public void Add()
        {
            lines.Add();
        }

        public void SetCurrentLine(int lineNum)
        {
            lines.SetCurrentLine(lineNum);
        }
    }

    public class SerialNumbers : ISerialNumbers
    {
        private readonly LineList lines = new LineList();

        internal SerialNumbers()
        {
        }

        internal LineList Data
        {
            get { return lines; }
        }

        public int BaseLineNumber
        {
            get { return lines.Get<int>("BaseLineNumber"); }
            set { lines.Set("BaseLineNumber", value); }
        }

        public string BatchID
        {
            get { return lines.Get<string>("BatchID"); }
            set { lines.Set("BatchID", value); }
        }

        public int Count
        {
            get { return lines.Count; }
        }

        public DateTime ExpiryDate
        {
            get { return lines.Get<DateTime>("ExpiryDate"); }
            set { lines.Set("ExpiryDate", value); }
        }

        public string InternalSerialNumber
        {
            get { return lines.Get<string>("InternalSerialNumber"); }
            set { lines.Set("InternalSerialNumber", value); }
        }

        public string Location
        {
            get { return lines.Get<string>("Location"); }
            set { lines.Set("Location", value); }
        }

        public DateTime ManufactureDate
        {
            get { return lines.Get<DateTime>("ManufactureDate"); }
            set { lines.Set("ManufactureDate", value); }
        }

        public string ManufacturerSerialNumber
        {
            get { return lines.Get<string>("ManufacturerSerialNumber"); }
            set { lines.Set("ManufacturerSerialNumber", value); }
        }

        public string Notes
        {
            get { return lines.Get<string>("Notes"); }
            set { lines.Set("Notes", value); }
        }

        public double Quantity
        {
            get { return lines.Get<double>("Quantity"); }
            set { lines.Set("Quantity", value); }
        }

        public DateTime ReceptionDate
        {
            get { return lines.Get<DateTime>("ReceptionDate"); }
            set { lines.Set("ReceptionDate", value); }
        }

        public int SystemSerialNumber
        {
            get { return lines.Get<int>("SystemSerialNumber"); }
            set { lines.Set("SystemSerialNumber", value); }
        }

        public void Add()
        {
            lines.Add();
        }

        public void SetCurrentLine(int lineNum)
        {
            lines.SetCurrentLine(lineNum);
        }
    }

    public class BatchNumbers : IBatchNumbers
    {
        private readonly LineList lines = new LineList();

        internal BatchNumbers()
        {
        }

        internal LineList Data
        {
            get { return lines; }
        }

        public int BaseLineNumber
        {
            get { return lines.Get<int>("BaseLineNumber"); }
            set { lines.Set("BaseLineNumber", value); }
        }

        public string BatchNumber
        {
            get { return lines.Get<string>("BatchNumber"); }
            set { lines.Set("BatchNumber", value); }
        }

        public int Count
        {
            get { return lines.Count; }
        }

        public DateTime ExpiryDate
        {
            get { return lines.Get<DateTime>("ExpiryDate"); }
            set { lines.Set("ExpiryDate", value); }
        }

        public string InternalSerialNumber
        {
            get { return lines.Get<string>("InternalSerialNumber"); }
            set { lines.Set("InternalSerialNumber", value); }
        }

        public string Location
        {
            get { return lines.Get<string>("Location"); }
            set { lines.Set("Location", value); }
        }

        public string ManufacturerSerialNumber
        {
            get { return lines.Get<string>("ManufacturerSerialNumber"); }
            set { lines.Set("ManufacturerSerialNumber", value); }
        }

        public DateTime ManufacturingDate
        {
            get { return lines.Get<DateTime>("ManufacturingDate"); }
            set { lines.Set("ManufacturingDate", value); }
        }

        public string Notes
        {
            get { return lines.Get<string>("Notes"); }
            set { lines.Set("Notes", value); }
        }

        public double Quantity
        {
            get { return lines.Get<double>("Quantity"); }
            set { lines.Set("Quantity", value); }
        }

        public void Add()
        {
            lines.Add();
        }

        public void SetCurrentLine(int lineNum)
        {
            lines.SetCurrentLine(lineNum);
        }
    }

    // The document's bill-to and ship-to address (the <xxx>12 row); the plug-in reaches its fields
    // by reflection, by name.
    public class AddressExtension : IAddressExtension
    {
        private readonly LineList values = new LineList();

        internal AddressExtension()
        {
        }

        internal LineList Values
        {
            get { return values; }
        }

        public string BillToBlock { get { return values.Get<string>("BillToBlock"); } set { values.Set("BillToBlock", value); } }
        public string BillToBuilding { get { return values.Get<string>("BillToBuilding"); } set { values.Set("BillToBuilding", value); } }
        public string BillToCity { get { return values.Get<string>("BillToCity"); } set { values.Set("BillToCity", value); } }
        public string BillToCountry { get { return values.Get<string>("BillToCountry"); } set { values.Set("BillToCountry", value); } }
        public string BillToCounty { get { return values.Get<string>("BillToCounty"); } set { values.Set("BillToCounty", value); } }
        public string BillToState { get { return values.Get<string>("BillToState"); } set { values.Set("BillToState", value); } }
        public string BillToStreet { get { return values.Get<string>("BillToStreet"); } set { values.Set("BillToStreet", value); } }
        public string BillToStreetNo { get { return values.Get<string>("BillToStreetNo"); } set { values.Set("BillToStreetNo", value); } }
        public string BillToZipCode { get { return values.Get<string>("BillToZipCode"); } set { values.Set("BillToZipCode", value); } }
        public string ShipToBlock { get { return values.Get<string>("ShipToBlock"); } set { values.Set("ShipToBlock", value); } }
        public string ShipToBuilding { get { return values.Get<string>("ShipToBuilding"); } set { values.Set("ShipToBuilding", value); } }
        public string ShipToCity { get { return values.Get<string>("ShipToCity"); } set { values.Set("ShipToCity", value); } }
        public string ShipToCountry { get { return values.Get<string>("ShipToCountry"); } set { values.Set("ShipToCountry", value); } }
        public string ShipToCounty { get { return values.Get<string>("ShipToCounty"); } set { values.Set("ShipToCounty", value); } }
        public string ShipToState { get { return values.Get<string>("ShipToState"); } set { values.Set("ShipToState", value); } }
        public string ShipToStreet { get { return values.Get<string>("ShipToStreet"); } set { values.Set("ShipToStreet", value); } }
        public string ShipToStreetNo { get { return values.Get<string>("ShipToStreetNo"); } set { values.Set("ShipToStreetNo", value); } }
        public string ShipToZipCode { get { return values.Get<string>("ShipToZipCode"); } set { values.Set("ShipToZipCode", value); } }
    }
}
