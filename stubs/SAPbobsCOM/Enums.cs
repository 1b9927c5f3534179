// Stand-in for SAP Business One's DI API (SAPbobsCOM): the enums the plug-in uses, with the members
// it names. BoObjectTypes carries SAP's object type codes because the plug-in casts them from ints;
// every other enum uses plain values.
namespace SAPbobsCOM
{
    public enum BoObjectTypes
    {
        oBusinessPartners = 2,
        oInvoices = 13,
        oDeliveryNotes = 15,
        oOrders = 17,
        oPurchaseInvoices = 18,
        oPurchaseDeliveryNotes = 20,
        oQuotations = 23,
        oProductTrees = 66,
        oStockTransfer = 67,
        oDrafts = 112,
        oPickLists = 156,
        BoRecordset = 300
    }

    public enum BoDataServerTypes
    {
        dst_MSSQL = 1,
        dst_DB_2 = 2,
        dst_SYBASE = 3,
        dst_MSSQL2005 = 4,
        dst_MAXDB = 5,
        dst_MSSQL2008 = 6,
        dst_MSSQL2012 = 7,
        dst_MSSQL2014 = 8,
        dst_HANADB = 9,
        dst_MSSQL2016 = 10,
        dst_MSSQL2017 = 11,
        dst_MSSQL2019 = 12
    }

    public enum BoItemTreeTypes
    {
        iNotATree = 0,
        iAssemblyTree = 1,
        iSalesTree = 2,
        iProductionTree = 3,
        iTemplateTree = 4,
        iIngredient = 5
    }

    // The plug-in's names for the company's serial number setting (AdminInfo.UniqueSerialNo). Its
    // files name the same two settings in two ways: serial numbers not unique, a serial row may
    // carry a quantity (usNone, sNO), or unique by manufacturer serial number (usMfrSerialNo, sYES).
    public enum BoUniqueSerialNumber
    {
        usNone = 0,
        usMfrSerialNo = 1,
        sNO = usNone,
        sYES = usMfrSerialNo
    }

    public enum BoYesNoEnum
    {
        tNO = 0,
        tYES = 1
    }

    public enum BoStatus
    {
        bost_Open = 0,
        bost_Close = 1
    }

    public enum BoAddressType
    {
        bo_ShipTo = 0,
        bo_BillTo = 1
    }

    public enum BoDocSpecialLineType
    {
        dslText = 0,
        dslSubtotal = 1
    }

    public enum BoDocumentTypes
    {
        dDocument_Service = 1
    }

    public enum BoAdEpnsDistribMethods
    {
        aedm_None = 0,
        aedm_Quantity = 1,
        aedm_Volume = 2,
        aedm_Weight = 3,
        aedm_Equally = 4,
        aedm_RowTotal = 5
    }

    public enum BinActionTypeEnum
    {
        batToWarehouse = 1,
        batFromWarehouse = 2
    }

    public enum BlanketAgreementStatusEnum
    {
        asApproved = 1
    }

    public enum CompanyServiceDataInterfaces
    {
        csdiItemPriceParams = 1
    }

    public enum ServiceTypes
    {
        BlanketAgreementsService = 1
    }

    public enum BlanketAgreementsServiceDataInterfaces
    {
        basBlanketAgreement = 1
    }

    // The plug-in names no member: it casts the ordinals 0 to 5 (BSPSAPB1.FieldValues.cs).
    public enum InvBaseDocTypeEnum
    {
    }
}
