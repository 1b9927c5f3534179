// Stand-in for SAP Business One's DI API (SAPbobsCOM): the marketing document object (Documents:
// orders, deliveries, invoices, drafts ...) and its collections: Document_Lines, the two additional
// expense collections, Document_SpecialLines, DocumentPackages and DocumentPackageItems,
// DocumentLinesBinAllocations, SerialNumbers, BatchNumbers and AddressExtension.
// For now this is the surface the plug-in uses: values are held in memory, line collections behave
// as in-memory line lists (see LineList), and the methods that read or write the company database
// (Add, Update, GetByKey, Cancel, Remove, SaveDraftToDocument) are not yet in the stand-in.
using System;

namespace SAPbobsCOM
{
    public class Documents : IDocuments
    {
        private readonly AddressExtension addressExtension = new AddressExtension();
        private readonly DocumentsAdditionalExpenses expenses = new DocumentsAdditionalExpenses();
        private readonly Document_Lines lines = new Document_Lines();
        private readonly DocumentPackages packages = new DocumentPackages();
        private readonly Document_SpecialLines specialLines = new Document_SpecialLines();
        private readonly UserFields userFields = new UserFields();

        internal Documents(Company company, BoObjectTypes objectType)
        {
            Company = company;
            ObjectType = objectType;
        }

        // The company the document belongs to and the object type it was made for.
        internal Company Company { get; private set; }
        internal BoObjectTypes ObjectType { get; private set; }

        public AddressExtension AddressExtension
        {
            get { return addressExtension; }
        }

        public int DocEntry { get; internal set; }
        public int DocNum { get; set; }
        public BoObjectTypes DocObjectCode { get; set; }
        public string DocObjectCodeEx { get; set; }
        public BoDocumentTypes DocType { get; set; }
        public BoStatus DocumentStatus { get; internal set; }

        public DocumentsAdditionalExpenses Expenses
        {
            get { return expenses; }
        }

        public BoYesNoEnum HandWritten { get; set; }

        public Document_Lines Lines
        {
            get { return lines; }
        }

        public DocumentPackages Packages
        {
            get { return packages; }
        }

        public int Series { get; set; }

        public Document_SpecialLines SpecialLines
        {
            get { return specialLines; }
        }

        public UserFields UserFields
        {
            get { return userFields; }
        }

        public int Add()
        {
            throw new NotImplementedException("Documents.Add is not yet in the stand-in.");
        }

        public int Cancel()
        {
            throw new NotImplementedException("Documents.Cancel is not yet in the stand-in.");
        }

        public bool GetByKey(int docEntry)
        {
            throw new NotImplementedException("Documents.GetByKey is not yet in the stand-in.");
        }

        public int Remove()
        {
            throw new NotImplementedException("Documents.Remove is not yet in the stand-in.");
        }

        public int SaveDraftToDocument()
        {
            throw new NotImplementedException("Documents.SaveDraftToDocument is not yet in the stand-in.");
        }

        public int Update()
        {
            throw new NotImplementedException("Documents.Update is not yet in the stand-in.");
        }
    }

    public class Document_Lines : IDocument_Lines
    {
        private readonly LineList lines = new LineList();

        internal Document_Lines()
        {
        }

        public int BaseEntry
        {
            get { return lines.Get<int>("BaseEntry"); }
            set { lines.Set("BaseEntry", value); }
        }

        public int BaseLine
        {
            get { return lines.Get<int>("BaseLine"); }
            set { lines.Set("BaseLine", value); }
        }

        public int BaseType
        {
            get { return lines.Get<int>("BaseType"); }
            set { lines.Set("BaseType", value); }
        }

        public BatchNumbers BatchNumbers
        {
            get { return lines.Child("BatchNumbers", () => new BatchNumbers()); }
        }

        public DocumentLinesBinAllocations BinAllocations
        {
            get { return lines.Child("BinAllocations", () => new DocumentLinesBinAllocations()); }
        }

        public int Count
        {
            get { return lines.Count; }
        }

        public Document_LinesAdditionalExpenses Expenses
        {
            get { return lines.Child("Expenses", () => new Document_LinesAdditionalExpenses()); }
        }

        public string ItemCode
        {
            get { return lines.Get<string>("ItemCode"); }
            set { lines.Set("ItemCode", value); }
        }

        public BoStatus LineStatus
        {
            get { return lines.Get<BoStatus>("LineStatus"); }
            set { lines.Set("LineStatus", value); }
        }

        public double Quantity
        {
            get { return lines.Get<double>("Quantity"); }
            set { lines.Set("Quantity", value); }
        }

        public SerialNumbers SerialNumbers
        {
            get { return lines.Child("SerialNumbers", () => new SerialNumbers()); }
        }

        public BoItemTreeTypes TreeType
        {
            get { return lines.Get<BoItemTreeTypes>("TreeType"); }
            internal set { lines.Set("TreeType", value); }
        }

        public UserFields UserFields
        {
            get { return lines.Child("UserFields", () => new UserFields()); }
        }

        public int VisualOrder
        {
            get { return lines.Get<int>("VisualOrder"); }
            internal set { lines.Set("VisualOrder", value); }
        }

        public string WarehouseCode
        {
            get { return lines.Get<string>("WarehouseCode"); }
            set { lines.Set("WarehouseCode", value); }
        }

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
    }

    public class DocumentsAdditionalExpenses : IDocumentsAdditionalExpenses
    {
        private readonly LineList lines = new LineList();

        internal DocumentsAdditionalExpenses()
        {
        }

        public int BaseDocEntry
        {
            get { return lines.Get<int>("BaseDocEntry"); }
            set { lines.Set("BaseDocEntry", value); }
        }

        public int BaseDocLine
        {
            get { return lines.Get<int>("BaseDocLine"); }
            set { lines.Set("BaseDocLine", value); }
        }

        public int BaseDocType
        {
            get { return lines.Get<int>("BaseDocType"); }
            set { lines.Set("BaseDocType", value); }
        }

        public int Count
        {
            get { return lines.Count; }
        }

        public int ExpenseCode
        {
            get { return lines.Get<int>("ExpenseCode"); }
            set { lines.Set("ExpenseCode", value); }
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

    public class Document_LinesAdditionalExpenses : IDocument_LinesAdditionalExpenses
    {
        private readonly LineList lines = new LineList();

        internal Document_LinesAdditionalExpenses()
        {
        }

        public int BaseGroup
        {
            get { return lines.Get<int>("BaseGroup"); }
            set { lines.Set("BaseGroup", value); }
        }

        public int Count
        {
            get { return lines.Count; }
        }

        public int ExpenseCode
        {
            get { return lines.Get<int>("ExpenseCode"); }
            set { lines.Set("ExpenseCode", value); }
        }

        public int LineNumber
        {
            get { return lines.Get<int>("LineNumber"); }
            set { lines.Set("LineNumber", value); }
        }

        public string TaxCode
        {
            get { return lines.Get<string>("TaxCode"); }
            set { lines.Set("TaxCode", value); }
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

    public class Document_SpecialLines : IDocument_SpecialLines
    {
        private readonly LineList lines = new LineList();

        internal Document_SpecialLines()
        {
        }

        public BoDocSpecialLineType LineType
        {
            get { return lines.Get<BoDocSpecialLineType>("LineType"); }
            set { lines.Set("LineType", value); }
        }

        public void Add()
        {
            lines.Add();
        }
    }

    public class DocumentPackages : IDocumentPackages
    {
        private readonly LineList lines = new LineList();

        internal DocumentPackages()
        {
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
            get { return lines.Child("UserFields", () => new UserFields()); }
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

    // The document's bill-to and ship-to address; the plug-in reaches its fields only by reflection.
    public class AddressExtension : IAddressExtension
    {
        internal AddressExtension()
        {
        }
    }
}
