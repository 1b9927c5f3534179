// Stand-in for SAP Business One's DI API (SAPbobsCOM): the business objects other than Documents:
// BusinessPartners (with BPAddresses and ContactEmployees), StockTransfer (with StockTransfer_Lines
// and StockTransferLinesBinAllocations; also used for transfer requests), PickLists and
// PickLists_Lines, ProductTrees and ProductTrees_Lines, BlanketAgreement and its item lines.
// For now this is the surface the plug-in uses: values are held in memory, line collections behave
// as in-memory line lists (see LineList), and the methods that read or write the company database
// (Add, Update, GetByKey) are not yet in the stand-in.
using System;
using System.Collections.Generic;

namespace SAPbobsCOM
{
    public class BusinessPartners : IBusinessPartners
    {
        private readonly BPAddresses addresses = new BPAddresses();
        private readonly ContactEmployees contactEmployees = new ContactEmployees();
        // The partner's properties 1 to 64 (set_Properties), by number.
        private readonly Dictionary<int, BoYesNoEnum> properties = new Dictionary<int, BoYesNoEnum>();

        internal BusinessPartners(Company company)
        {
            Company = company;
            CardCode = string.Empty;
        }

        internal Company Company { get; private set; }

        public BPAddresses Addresses
        {
            get { return addresses; }
        }

        public string CardCode { get; set; }

        public ContactEmployees ContactEmployees
        {
            get { return contactEmployees; }
        }

        public int Add()
        {
            throw new NotImplementedException("BusinessPartners.Add is not yet in the stand-in.");
        }

        public bool GetByKey(string cardCode)
        {
            throw new NotImplementedException("BusinessPartners.GetByKey is not yet in the stand-in.");
        }

        public void set_Properties(int index, BoYesNoEnum value)
        {
            properties[index] = value;
        }

        public int Update()
        {
            throw new NotImplementedException("BusinessPartners.Update is not yet in the stand-in.");
        }
    }

    public class BPAddresses : IBPAddresses
    {
        private readonly LineList lines = new LineList();

        internal BPAddresses()
        {
        }

        public string AddressName
        {
            get { return lines.Get<string>("AddressName"); }
            set { lines.Set("AddressName", value); }
        }

        public BoAddressType AddressType
        {
            get { return lines.Get<BoAddressType>("AddressType"); }
            set { lines.Set("AddressType", value); }
        }

        public int Count
        {
            get { return lines.Count; }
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

    public class ContactEmployees : IContactEmployees
    {
        private readonly LineList lines = new LineList();

        internal ContactEmployees()
        {
        }

        public int Count
        {
            get { return lines.Count; }
        }

        public string Name
        {
            get { return lines.Get<string>("Name"); }
            set { lines.Set("Name", value); }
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

    // An inventory transfer (object type 67) or an inventory transfer request (1250000001).
    public class StockTransfer : IStockTransfer
    {
        private readonly StockTransfer_Lines lines = new StockTransfer_Lines();
        private readonly UserFields userFields = new UserFields();

        internal StockTransfer(Company company, BoObjectTypes objectType)
        {
            Company = company;
            ObjectType = objectType;
            Address = string.Empty;
            CardCode = string.Empty;
            CardName = string.Empty;
            FromWarehouse = string.Empty;
            ToWarehouse = string.Empty;
        }

        internal Company Company { get; private set; }
        internal BoObjectTypes ObjectType { get; private set; }

        public string Address { get; set; }
        public string CardCode { get; set; }
        public string CardName { get; set; }
        public int ContactPerson { get; set; }
        public int DocEntry { get; internal set; }
        public int DocNum { get; set; }
        public string FromWarehouse { get; set; }

        public StockTransfer_Lines Lines
        {
            get { return lines; }
        }

        public int PriceList { get; set; }
        public int SalesPersonCode { get; set; }
        public string ToWarehouse { get; set; }

        public UserFields UserFields
        {
            get { return userFields; }
        }

        public int Add()
        {
            throw new NotImplementedException("StockTransfer.Add is not yet in the stand-in.");
        }

        public bool GetByKey(int docEntry)
        {
            throw new NotImplementedException("StockTransfer.GetByKey is not yet in the stand-in.");
        }

        public int Update()
        {
            throw new NotImplementedException("StockTransfer.Update is not yet in the stand-in.");
        }
    }

    public class StockTransfer_Lines : IStockTransfer_Lines
    {
        private readonly LineList lines = new LineList();

        internal StockTransfer_Lines()
        {
        }

        public BatchNumbers BatchNumbers
        {
            get { return lines.Child("BatchNumbers", () => new BatchNumbers()); }
        }

        public StockTransferLinesBinAllocations BinAllocations
        {
            get { return lines.Child("BinAllocations", () => new StockTransferLinesBinAllocations()); }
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

        public int LineNum
        {
            get { return lines.Get<int>("LineNum"); }
            internal set { lines.Set("LineNum", value); }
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

        public UserFields UserFields
        {
            get { return lines.Child("UserFields", () => new UserFields()); }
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

    public class StockTransferLinesBinAllocations : IStockTransferLinesBinAllocations
    {
        private readonly LineList lines = new LineList();

        internal StockTransferLinesBinAllocations()
        {
        }

        public void Add()
        {
            lines.Add();
        }
    }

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
            throw new NotImplementedException("PickLists.GetByKey is not yet in the stand-in.");
        }
    }

    public class PickLists_Lines
    {
        private readonly LineList lines = new LineList();

        internal PickLists_Lines()
        {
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
            set { lines.Set("OrderEntry", value); }
        }

        public int OrderRowID
        {
            get { return lines.Get<int>("OrderRowID"); }
            set { lines.Set("OrderRowID", value); }
        }

        public double PickedQuantity
        {
            get { return lines.Get<double>("PickedQuantity"); }
            set { lines.Set("PickedQuantity", value); }
        }

        public void SetCurrentLine(int lineNum)
        {
            lines.SetCurrentLine(lineNum);
        }
    }

    // A bill of materials (OITT with its components in ITT1).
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
            throw new NotImplementedException("ProductTrees.GetByKey is not yet in the stand-in.");
        }
    }

    public class ProductTrees_Lines
    {
        private readonly LineList lines = new LineList();

        internal ProductTrees_Lines()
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

        public void SetCurrentLine(int lineNum)
        {
            lines.SetCurrentLine(lineNum);
        }
    }

    // A blanket agreement (a general-service data object: its user fields are a Fields set).
    public class BlanketAgreement : IBlanketAgreement
    {
        private readonly BlanketAgreements_ItemsLines itemsLines = new BlanketAgreements_ItemsLines();
        private readonly Fields userFields = new Fields();

        internal BlanketAgreement()
        {
            BPCode = string.Empty;
        }

        public BlanketAgreements_ItemsLines BlanketAgreements_ItemsLines
        {
            get { return itemsLines; }
        }

        public string BPCode { get; set; }
        public DateTime EndDate { get; set; }
        public DateTime SigningDate { get; set; }
        public DateTime StartDate { get; set; }
        public BlanketAgreementStatusEnum Status { get; set; }

        public Fields UserFields
        {
            get { return userFields; }
        }
    }

    // The item lines of a blanket agreement; Add() appends a new line and returns it.
    public class BlanketAgreements_ItemsLines
    {
        private readonly List<BlanketAgreements_ItemsLine> lines = new List<BlanketAgreements_ItemsLine>();

        internal BlanketAgreements_ItemsLines()
        {
        }

        public BlanketAgreements_ItemsLine Add()
        {
            BlanketAgreements_ItemsLine line = new BlanketAgreements_ItemsLine();
            lines.Add(line);
            return line;
        }
    }

    public class BlanketAgreements_ItemsLine : IBlanketAgreements_ItemsLine
    {
        private readonly Fields userFields = new Fields();

        internal BlanketAgreements_ItemsLine()
        {
        }

        public Fields UserFields
        {
            get { return userFields; }
        }
    }
}
