// Stand-in for SAP Business One's DI API (SAPbobsCOM): the I... interfaces the plug-in names. It sets
// values by reflection on them (typeof(IDocuments).GetProperty(name).SetValue(object, value),
// BSPSAPB1.FieldValues.cs) and casts to some of them, so each is a real interface that the business
// object class of the same name implements. Each declares the members the plug-in uses on that object.
using System;

namespace SAPbobsCOM
{
    public interface IDocuments
    {
        string Address { get; set; }
        string Address2 { get; set; }
        AddressExtension AddressExtension { get; }
        int BPL_IDAssignedToInvoice { get; set; }
        BoYesNoEnum Cancelled { get; }
        string CardCode { get; set; }
        string CardName { get; set; }
        string Comments { get; set; }
        DateTime DocDate { get; set; }
        DateTime DocDueDate { get; set; }
        int DocEntry { get; }
        int DocNum { get; set; }
        BoObjectTypes DocObjectCode { get; set; }
        string DocObjectCodeEx { get; set; }
        BoDocumentTypes DocType { get; set; }
        BoStatus DocumentStatus { get; }
        DocumentsAdditionalExpenses Expenses { get; }
        BoYesNoEnum HandWritten { get; set; }
        Document_Lines Lines { get; }
        string NumAtCard { get; set; }
        DocumentPackages Packages { get; }
        string PayToCode { get; set; }
        int SalesPersonCode { get; set; }
        int Series { get; set; }
        string ShipToCode { get; set; }
        Document_SpecialLines SpecialLines { get; }
        DateTime TaxDate { get; set; }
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
        int AgreementNo { get; set; }
        int AgreementRowNumber { get; set; }
        int BaseEntry { get; set; }
        int BaseLine { get; set; }
        int BaseType { get; set; }
        BatchNumbers BatchNumbers { get; }
        DocumentLinesBinAllocations BinAllocations { get; }
        double CommisionPercent { get; set; }
        int Count { get; }
        double DiscountPercent { get; set; }
        Document_LinesAdditionalExpenses Expenses { get; }
        string ItemCode { get; set; }
        string ItemDescription { get; set; }
        BoStatus LineStatus { get; set; }
        double Price { get; set; }
        double Quantity { get; set; }
        int SalesPersonCode { get; set; }
        SerialNumbers SerialNumbers { get; }
        DateTime ShipDate { get; set; }
        BoItemTreeTypes TreeType { get; }
        double UnitPrice { get; set; }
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
        BoAdEpnsDistribMethods DistributionMethod { get; set; }
        int ExpenseCode { get; set; }
        double LineTotal { get; set; }
        string Remarks { get; set; }
        string TaxCode { get; set; }
        void Add();
        void SetCurrentLine(int lineNum);
    }

    public interface IDocument_LinesAdditionalExpenses
    {
        int BaseGroup { get; set; }
        int Count { get; }
        int ExpenseCode { get; set; }
        double LineTotal { get; set; }
        int LineNumber { get; set; }
        string TaxCode { get; set; }
        void Add();
        void SetCurrentLine(int lineNum);
    }

    /// <summary>
    /// Unlike the DI API's Document_SpecialLines, this stub interface has no Count or
    /// SetCurrentLine, so an earlier special line cannot be selected again through it.
    /// </summary>
    public interface IDocument_SpecialLines
    {
        int AfterLineNumber { get; set; }
        string LineText { get; set; }
        BoDocSpecialLineType LineType { get; set; }
        void Add();
    }

    /// <summary>
    /// Unlike the DI API's DocumentPackages, this stub interface has no Count or SetCurrentLine, so
    /// an earlier package cannot be selected again through it.
    /// </summary>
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
        int BaseLineNumber { get; set; }
        int BinAbsEntry { get; set; }
        int Count { get; }
        double Quantity { get; set; }
        int SerialAndBatchNumbersBaseLine { get; set; }
        void Add();
        void SetCurrentLine(int lineNum);
    }

    // The plug-in reads and sets address fields only by reflection, by name.
    public interface IAddressExtension
    {
        string BillToBlock { get; set; }
        string BillToBuilding { get; set; }
        string BillToCity { get; set; }
        string BillToCountry { get; set; }
        string BillToCounty { get; set; }
        string BillToState { get; set; }
        string BillToStreet { get; set; }
        string BillToStreetNo { get; set; }
        string BillToZipCode { get; set; }
        string ShipToBlock { get; set; }
        string ShipToBuilding { get; set; }
        string ShipToCity { get; set; }
        string ShipToCountry { get; set; }
        string ShipToCounty { get; set; }
        string ShipToState { get; set; }
        string ShipToStreet { get; set; }
        string ShipToStreetNo { get; set; }
        string ShipToZipCode { get; set; }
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
        string CardName { get; set; }
        ContactEmployees ContactEmployees { get; }
        string EmailAddress { get; set; }
        string Password { get; set; }
        string Phone1 { get; set; }
        int Series { get; set; }
        int Add();
        bool GetByKey(string cardCode);
        void set_Properties(int index, BoYesNoEnum value);
        int Update();
    }

    public interface IBPAddresses
    {
        string AddressName { get; set; }
        string AddressName2 { get; set; }
        string AddressName3 { get; set; }
        BoAddressType AddressType { get; set; }
        string Block { get; set; }
        string Building { get; set; }
        string City { get; set; }
        int Count { get; }
        string Country { get; set; }
        string County { get; set; }
        string State { get; set; }
        string Street { get; set; }
        string StreetNo { get; set; }
        string ZipCode { get; set; }
        void Add();
        void SetCurrentLine(int lineNum);
    }

    public interface IContactEmployees
    {
        int Count { get; }
        string E_Mail { get; set; }
        string FirstName { get; set; }
        string LastName { get; set; }
        string Name { get; set; }
        string Phone1 { get; set; }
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
        int BaseEntry { get; set; }
        int BaseLine { get; set; }
        InvBaseDocTypeEnum BaseType { get; set; }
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

    /// <summary>
    /// Unlike the DI API's StockTransferLinesBinAllocations, this stub interface has no Count or
    /// SetCurrentLine, so an earlier allocation cannot be selected again through it.
    /// </summary>
    public interface IStockTransferLinesBinAllocations
    {
        int BinAbsEntry { get; set; }
        BinActionTypeEnum BinActionType { get; set; }
        double Quantity { get; set; }
        int SerialAndBatchNumbersBaseLine { get; set; }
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
        string ItemNo { get; set; }
        double PlannedQuantity { get; set; }
        double UnitPrice { get; set; }
        Fields UserFields { get; }
    }
}
