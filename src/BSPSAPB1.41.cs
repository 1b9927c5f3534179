using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using Obdalia.Int.Platform.BSPPlugin;
using SAPbobsCOM;

namespace Obdalia.Int.Platform.BSPSAPB1
{
    public partial class BSPSAPB1 : BSPBasePlugin
    {
        private void WriteImportTxnsResponseData(XmlTextWriter xmlWriter, List<string> lstTxnIds, List<string> lstDraftTxnIds, ImportTxnInfo importTxnInfo, string sPickId = null, string sStatus = null)
        {
            throw new NotImplementedException("WriteImportTxnsResponseData");
        }

        private XElement BuildITEM_WHS_ItemRow(ref XElement xImport, XElement item, IEnumerable<XElement> item_inventory_group, XElement xWarehouse, ref XElement xItemGroup, ref XElement xWeightsUOM, IEnumerable<XElement> item_barcode_group, IEnumerable<XElement> item_pricing_group, IEnumerable<XElement> item_bpcatalog_group, IEnumerable<XElement> udf_group, IEnumerable<XElement> item_specialprice_group, ref XElement xBPLocation)
        {
            throw new NotImplementedException("BuildITEM_WHS_ItemRow");
        }

        private XElement BuildITEM_WHS_ItemRow_SingleWarehouse(ref XElement xImport, XElement item, IEnumerable<XElement> item_inventory_group, XElement xWarehouse, ref XElement xItemGroup, ref XElement xWeightsUOM, IEnumerable<XElement> item_barcode_group, IEnumerable<XElement> item_pricing_group, IEnumerable<XElement> item_bpcatalog_group, IEnumerable<XElement> udf_group, IEnumerable<XElement> item_specialprice_group, ref XElement xBPLocation)
        {
            throw new NotImplementedException("BuildITEM_WHS_ItemRow_SingleWarehouse");
        }

        private XElement CreateItem(XElement item, IEnumerable<XElement> item_inventory_group, IEnumerable<XElement> item_barcode_group, IEnumerable<XElement> item_bpcatalog_group, IEnumerable<XElement> item_pricing_group, IEnumerable<XElement> special_price_group, IEnumerable<XElement> CalcPrice_group, IEnumerable<XElement> LCalcPrice_group)
        {
            throw new NotImplementedException("CreateItem");
        }

        private void CreateAddressXml(XElement xAddressInfo, XElement xAddress, string sAddressType)
        {
            throw new NotImplementedException("CreateAddressXml");
        }

        private void AppendAddressXNode(XElement xAddressInfo, XElement xAddress, XElement xHeaderElement, string sDocEntry, string sCardCode, string sAddressCode, string sAddressType)
        {
            throw new NotImplementedException("AppendAddressXNode");
        }

        private void CheckAllItemsCode(List<XmlNode> xmlLines, string sDocumentType, string sBaseEntry, bool bParterSetting, string sCardCode = null, List<XmlNode> specialLines = null)
        {
            throw new NotImplementedException("CheckAllItemsCode");
        }

        private void ProcessUnitPrice(XmlNode xmlHeader, List<XmlNode> xmlLines, string sDocumentType, bool bParterSetting)
        {
            throw new NotImplementedException("ProcessUnitPrice");
        }

        private void CreateBlanketAgreement(XmlNode xmlRequest)
        {
            throw new NotImplementedException("CreateBlanketAgreement");
        }

        private void ProcessLines(XmlNode xmlHeader, List<XmlNode> xmlLines, Documents oDocument, string sDocumentType, bool bParterSetting, string sBaseEntry, string allowOvership, bool isService, bool bIsPOInvFlow, bool isCreateSapAsn, bool isRecieptDocument, bool isInvoiceDocument, object shipDetail)
        {
            throw new NotImplementedException("ProcessLines");
        }
    }
}
