// Stand-in for SAP Business One's DI API (SAPbobsCOM): the I... interfaces the plug-in names. It sets
// values by reflection on them (typeof(IDocuments).GetProperty(name).SetValue(object, value),
// BSPSAPB1.28.cs) and casts to some of them, so each is a real interface that the business object
// class of the same name implements. Each declares the members the plug-in uses on that object.
using System;

namespace SAPbobsCOM
{
    public interface IDocuments
    {
        AddressExtension AddressExtension { get; }
        int DocEntry { get; }
        int DocNum { get; set; }
        BoObjectTypes DocObjectCode { get; set; }
        string DocObjectCodeEx { get; set; }
        BoDocumentTypes DocType { get; set; }
        BoStatus DocumentStatus { get; }
        DocumentsAdditionalExpenses Expenses { get; }
        BoYesNoEnum HandWritten { get; set; }
        Document_Lines Lines { get; }
        DocumentPackages Packages { get; }
        int Series { get; set; }
        Document_SpecialLines SpecialLines { get; }
        UserFields UserFields { get; }
        int Add();
        int Cancel();
        bool GetByKey(int docEntry);
        int Remove();
        int SaveDraftToDocument();
        int Update();
    }

    public interface IDocument_Lines
    {
        int BaseEntry { get; set; }
        int BaseLine { get; set; }
        int BaseType { get; set; }
        BatchNumbers BatchNumbers { get; }
        DocumentLinesBinAllocations BinAllocations { get; }
        int Count { get; }
        Document_LinesAdditionalExpenses Expenses { get; }
        string ItemCode { get; set; }
        BoStatus LineStatus { get; set; }
        double Quantity { get; set; }
        SerialNumbers SerialNumbers { get; }
        BoItemTreeTypes TreeType { get; }
        UserFields UserFields { get; }
        int VisualOrder { get; }
        string WarehouseCode { get; set; }
        void Add();
        void Delete();
        void SetCurrentLine(int lineNum);
    }

    public interface IDocumentsAdditionalExpenses
    {
        int BaseDocEntry { get; set; }
        int BaseDocLine { get; set; }
        int BaseDocType { get; set; }
        int Count { get; }
        int ExpenseCode { get; set; }
        void Add();
        void SetCurrentLine(int lineNum);
    }

    public interface IDocument_LinesAdditionalExpenses
    {
        int BaseGroup { get; set; }
        int Count { get; }
        int ExpenseCode { get; set; }
        int LineNumber { get; set; }
        string TaxCode { get; set; }
        void Add();
        void SetCurrentLine(int lineNum);
    }

    public interface IDocument_SpecialLines
    {
        BoDocSpecialLineType LineType { get; set; }
        void Add();
    }

    public interface IDocumentPackages
    {
        DocumentPackageItems Items { get; }
        int Number { get; set; }
        UserFields UserFields { get; }
        void Add();
    }

    public interface IDocumentPackageItems
    {
        int Count { get; }
        string ItemCode { get; set; }
        double Quantity { get; set; }
        void Add();
        void SetCurrentLine(int lineNum);
    }

    public interface IDocumentLinesBinAllocations
    {
        int BinAbsEntry { get; set; }
        int Count { get; }
        double Quantity { get; set; }
        void Add();
        void SetCurrentLine(int lineNum);
    }

    // The plug-in reads and sets address fields only by reflection, by name.
    public interface IAddressExtension
    {
    }

    public interface ISerialNumbers
    {
        int BaseLineNumber { get; set; }
        string BatchID { get; set; }
        int Count { get; }
        DateTime ExpiryDate { get; set; }
        string InternalSerialNumber { get; set; }
        string Location { get; set; }
        DateTime ManufactureDate { get; set; }
        string ManufacturerSerialNumber { get; set; }
        string Notes { get; set; }
        double Quantity { get; set; }
        DateTime ReceptionDate { get; set; }
        int SystemSerialNumber { get; set; }
        void Add();
        void SetCurrentLine(int lineNum);
    }

    public interface IBatchNumbers
    {
        int BaseLineNumber { get; set; }
        string BatchNumber { get; set; }
        int Count { get; }
        DateTime ExpiryDate { get; set; }
        string InternalSerialNumber { get; set; }
        string Location { get; set; }
        string ManufacturerSerialNumber { get; set; }
        DateTime ManufacturingDate { get; set; }
        string Notes { get; set; }
        double Quantity { get; set; }
        void Add();
        void SetCurrentLine(int lineNum);
    }

    public interface IBusinessPartners
    {
        BPAddresses Addresses { get; }
        string CardCode { get; set; }
        ContactEmployees ContactEmployees { get; }
        int Add();
        bool GetByKey(string cardCode);
        void set_Properties(int index, BoYesNoEnum value);
        int Update();
    }

    public interface IBPAddresses
    {
        string AddressName { get; set; }
        BoAddressType AddressType { get; set; }
        int Count { get; }
        void Add();
        void SetCurrentLine(int lineNum);
    }

    public interface IContactEmployees
    {
        int Count { get; }
        string Name { get; set; }
        void Add();
        void SetCurrentLine(int lineNum);
    }

    public interface IStockTransfer
    {
        string Address { get; set; }
        string CardCode { get; set; }
        string CardName { get; set; }
        int ContactPerson { get; set; }
        int DocEntry { get; }
        int DocNum { get; set; }
        string FromWarehouse { get; set; }
        StockTransfer_Lines Lines { get; }
        int PriceList { get; set; }
        int SalesPersonCode { get; set; }
        string ToWarehouse { get; set; }
        UserFields UserFields { get; }
        int Add();
        bool GetByKey(int docEntry);
        int Update();
    }

    public interface IStockTransfer_Lines
    {
        BatchNumbers BatchNumbers { get; }
        StockTransferLinesBinAllocations BinAllocations { get; }
        int Count { get; }
        string ItemCode { get; set; }
        int LineNum { get; }
        double Quantity { get; set; }
        SerialNumbers SerialNumbers { get; }
        UserFields UserFields { get; }
        void Add();
        void SetCurrentLine(int lineNum);
    }

    public interface IStockTransferLinesBinAllocations
    {
        void Add();
    }

    public interface IBlanketAgreement
    {
        BlanketAgreements_ItemsLines BlanketAgreements_ItemsLines { get; }
        string BPCode { get; set; }
        DateTime EndDate { get; set; }
        DateTime SigningDate { get; set; }
        DateTime StartDate { get; set; }
        BlanketAgreementStatusEnum Status { get; set; }
        Fields UserFields { get; }
    }

    public interface IBlanketAgreements_ItemsLine
    {
        Fields UserFields { get; }
    }
}
