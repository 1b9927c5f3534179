/*
 * Posts purchase-side documents in SAP Business One through the DI API from request XML: CreateASN
 * turns an advance ship notice into a Goods Receipt PO against a purchase order, and
 * CreateDropShipPurchaseOrder splits sales order lines by vendor into drop-ship purchase orders.
 * Both give each new document a fresh GUID through ProcessHeader, call Add, and then find the new
 * DocEntry by searching a table for that GUID. When kit items are present, the receipt is first
 * added as a draft, adjusted, converted with SaveDraftToDocument, and the draft removed. Both
 * methods share the server-error fields, counting failures that carry error code 0x80010105 and
 * rethrowing them without a response status while the count is within the configured limit.
 * UpdateDocumentsColumns then writes the base and target links between a sales order and its
 * drop-ship purchase order directly in SQL.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Data;
using System.Xml;
using System.Xml.Linq;
using SAPbobsCOM;
using Obdalia.Int.Platform.BSPPlugin;
using Obdalia.Pub.Utils;

namespace Obdalia.Int.Platform.BSPSAPB1
{
    public partial class BSPSAPB1 : BSPBasePlugin
    {
        #region Method


        #region Var AD method
        /// <summary>
        /// auto order ASN operation
        /// </summary>
        /// <param name="xmlRequest">ASN XML</param>
        /// <param name="sTransactionType">ADVANCE SHIP NOTICE</param>
        private int CreateASN(XmlNode xmlRequest, string sTransactionType)
        {
            // Returns the DocNum of the posted Goods Receipt PO. The request must hold the header,
            // order and shipment nodes and a CardCode. Partner-level settings are loaded for that
            // CardCode before any flag is read, because the include-components flag takes the
            // partner flag as its third argument.
            string sMethodName = "CreateASN()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);

            XmlNode xmlHeader = xmlRequest.SelectSingleNode(string.Format("//{0}", XML_HEADER));
            XmlNode xmlOrder = xmlRequest.SelectSingleNode(string.Format("//{0}", XML_ORDER));
            XmlNode xmlShipment = xmlRequest.SelectSingleNode(string.Format("//{0}", XML_SHIPMENT));

            GetPartnerLevelConfigSettings(CheckNullNode(xmlRequest.SelectSingleNode("//CardCode"), "Customer CardCode"), sTransactionType);
            bool bPOPrtnSetting = _oConfigSettings.GetBoolValue(FRAMEWORK_PARAM_PARTNER_LEVEL, false);
            bool bIncludeComponent = _oConfigSettings.GetBoolValue(FRAMEWORK_PARAM_INCLUDE_COMPONENTS, false, bPOPrtnSetting);
            string sAllowOverShip = GetElementValue(xmlShipment, "AllowOvership", string.Empty);

            // A missing DocEntry or DocNum node yields an empty string. CheckOrderNumber receives
            // both by ref and may fill or replace them before they are used as the PO key below.
            string sDocEntry = (xmlOrder.SelectSingleNode(BSP_FIELD_DOC_ENTRY) == null) ? "" : xmlOrder.SelectSingleNode(BSP_FIELD_DOC_ENTRY).InnerXml;
            string sDocNum = (xmlOrder.SelectSingleNode(BSP_FIELD_DOC_NUM) == null) ? "" : xmlOrder.SelectSingleNode(BSP_FIELD_DOC_NUM).InnerXml;
            Documents oDocument = null;
            int iDocNum;
            try
            {
                //Check Order Number
                CheckOrderNumber(ref sDocNum, ref sDocEntry, SAP_TABLE_PURCHASEORDER, false);

                //1. Check if exist non-auto component
                List<XmlNode> xmlItems = xmlOrder.SelectNodes(string.Format("//{0}", XML_ITEM_ASN)).Cast<XmlNode>().ToList();
                MarkKitItem(xmlItems, bIncludeComponent, sDocEntry, bPOPrtnSetting);

                //2 Re-allocated over ship and over receiving items
                AddOverShipPA(xmlOrder, sDocEntry);
                // Items are selected again because AddOverShipPA can append new item nodes for
                // over-shipped codes that had no matching line, and the earlier list would miss
                // them.
                xmlItems = xmlOrder.SelectNodes(string.Format("//{0}", XML_ITEM_ASN)).Cast<XmlNode>().ToList();

                CheckUnSupportKit(xmlOrder, true);

                List<XmlNode> xmlPacks = xmlOrder.SelectNodes("descendant::Pack").Cast<XmlNode>().ToList();
                List<XmlNode> xmlLots = xmlOrder.SelectNodes("//Lot").Cast<XmlNode>().ToList();
                // bHaveAutoItem is only evaluated when a kit exists and stays false otherwise, so
                // AdjustAutoComponent can only run on the draft path.
                bool bExistKit = (GetKitItem(xmlOrder).Count > 0);
                bool bHaveAutoItem = false;
                if (bExistKit)
                {
                    bHaveAutoItem = HaveAutoItem(xmlOrder);
                }
                // tableName records where the GUID lookup after Add must search. For kits, this is
                // the draft table: the draft carries DocObjectCodeEx for purchase delivery notes
                // so it later converts into a Goods Receipt PO. Without kits, the receipt is added
                // directly and looked up in the receipt table.
                string tableName = SAP_TABLE_GOODRECEIPTSPO;
                if (bExistKit)
                {
                    oDocument = (Documents)_oCompany.GetBusinessObject(BoObjectTypes.oDrafts);
                    oDocument.DocObjectCodeEx = ((int)BoObjectTypes.oPurchaseDeliveryNotes).ToString();

                    tableName = SAP_TABLE_DRAFT;
                }
                else
                {
                    oDocument = (Documents)_oCompany.GetBusinessObject((BoObjectTypes)OBJECT_TYPE_GOODRCPPO);
                }

                //HeaderInformation
                string doc_guid = Guid.NewGuid().ToString();
                // The GUID is the only handle used to find the added document afterwards.
                // ProcessHeader receives it, and GetDocEntryByGUID searches tableName for it after
                // Add.
                ProcessHeader(xmlOrder, oDocument, DOCUMENTTYPE_ASN, null, doc_guid); 

                //Lines
                Dictionary<string, XmlNode> dicLineItemASN = new Dictionary<string, XmlNode>();
                // The dictionary is declared outside this branch so the kit path later passes the
                // same merged nodes to AdjustAutoComponent. For other transaction types it stays
                // empty and the raw item list is used in both places.
                if (sTransactionType.EndsWith(ASN_ADDON_SOPI))
                {// Merge same line item
                    dicLineItemASN = MergeLineItems(xmlItems);
                    ProcessLines(xmlOrder, dicLineItemASN.Values.ToList(), oDocument, DOCUMENTTYPE_ADVANCE_SHIP_NOTICE, bPOPrtnSetting, sDocEntry, sAllowOverShip);
                }
                else
                {
                    ProcessLines(xmlOrder, xmlItems, oDocument, DOCUMENTTYPE_ADVANCE_SHIP_NOTICE, bPOPrtnSetting, sDocEntry, sAllowOverShip);
                }

                //Lots               
                if (!bExistKit)
                {
                    // Lots are applied before Add only for direct receipts. On the kit path they
                    // are applied after the draft exists.
                    ProcessLot(xmlOrder, xmlLots, oDocument, DOCUMENTTYPE_ADVANCE_SHIP_NOTICE, true, sDocNum);
                }

                //Create GRPO document
                if (oDocument.Add() != 0)
                {
                    // A nonzero Add result becomes an exception carrying the DI API's last error
                    // text, which the outer catch logs and records.
                    int iError = 0; string sError = string.Empty;
				    _oCompany.GetLastError(out iError, out sError);
                    throw new Exception(sError);
			    }
                //return purchase delivery document entry
                int iDocEntry = int.Parse(GetDocEntryByGUID(doc_guid, tableName));
                // Reloading by the key found through the GUID positions the object on the saved
                // record, so the later Update, SaveDraftToDocument and Remove act on it. int.Parse
                // throws if the lookup returns no number.
                oDocument.GetByKey(iDocEntry);

                if (bExistKit)
                {
                    try
                    {
                        // Items and lots are queried again here. The lot query, like the earlier
                        // one, starts with // and so matches Lot elements anywhere in the owning
                        // document.
                        xmlItems = xmlOrder.SelectNodes(string.Format("//{0}", XML_ITEM_ASN)).Cast<XmlNode>().ToList();
                        xmlLots = xmlOrder.SelectNodes("//Lot").Cast<XmlNode>().ToList();

                        if (bHaveAutoItem)
                        {// If auto item, then remove proportion.
                            if (sTransactionType.EndsWith(ASN_ADDON_SOPI))
                            {
                                AdjustAutoComponent(oDocument, dicLineItemASN.Values.ToList(), bIncludeComponent, SAP_TABLE_DRAFT_DETAIL);
                            }
                            else
                            {
                                AdjustAutoComponent(oDocument, xmlItems, bIncludeComponent, SAP_TABLE_DRAFT_DETAIL);
                            }
                        }
                        // Because excute HandleSerial and PA will cause GRPO draft create a new record again.
                        ProcessLot(xmlRequest, xmlLots, oDocument, DOCUMENTTYPE_ADVANCE_SHIP_NOTICE, true, sDocEntry);

                        // Update persists the auto-component and lot changes on the draft before
                        // conversion. If this step, SaveDraftToDocument or the receipt lookup
                        // fails, the inner catch removes the draft and rethrows to the outer
                        // handler.
                        if (oDocument.Update() != 0)
                        {
                            int iError = 0; string sError = string.Empty;
					        _oCompany.GetLastError(out iError, out sError);
                            throw new Exception(sError);
			            }
                        int iRetVal = oDocument.SaveDraftToDocument();
                        if (iRetVal != 0)
                        {
                            int iError = 0; string sError = string.Empty;
					        _oCompany.GetLastError(out iError, out sError);
                            throw new Exception(sError);
				        }
           			    // The same GUID is looked up in the goods receipt table to find the
           			    // document that SaveDraftToDocument posted.
           			    int iRealDocEntry = int.Parse(GetDocEntryByGUID(doc_guid, SAP_TABLE_GOODRECEIPTSPO));

                        //Remove draft document
                        oDocument.GetByKey(iDocEntry);
                        // The draft is reloaded by its own key and removed once the real receipt
                        // exists. oDocument is then replaced by a Goods Receipt PO object loaded
                        // by iRealDocEntry, so DocNum below comes from the posted document, not
                        // the draft.
                        oDocument.Remove();

                        //Get real document
                        oDocument = (Documents)_oCompany.GetBusinessObject((BoObjectTypes)OBJECT_TYPE_GOODRCPPO);
                        oDocument.GetByKey(iRealDocEntry);                        
                    }
                    catch (Exception)
                    {
                        // On any failure on the kit path after Add, the draft is deleted so it is
                        // not left behind. The exception then continues to the outer catch.
                        oDocument.GetByKey(iDocEntry);
                        oDocument.Remove();
                        oDocument = null;
                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex);

                // Only error code 0x80010105, in the message or the inner message, counts as a
                // server error; any other exception clears the flag. The retry switch and limit
                // are re-read from settings each time. If the limit text does not parse,
                // int.TryParse sets the limit to 0.
                if (ex.Message.Contains("0x80010105") || (ex.InnerException != null && ex.InnerException.Message.Contains("0x80010105")))
                {
                    _bEnableReprocessServerError = _oConfigSettings.GetBoolValue(FRAMEWORK_PARAM_ENABLE_SERVER_ERROR_RETRY, false, false);
                    var sReError = _oConfigSettings.GetValue(FRAMEWORK_PARAM_SERVER_ERROR_RETRY_TIMES, string.Empty, false);
                    if (!string.IsNullOrEmpty(sReError)) { int.TryParse(sReError, out _iDefaultRoundTimes); }
                    _bServerError = true;
                    _iServerErrorTimes = _iServerErrorTimes + 1;
                }
                else
                {
                    _bServerError = false;
                }

                // While the shared count stays within the limit, the exception is rethrown without
                // a response status. Example: with retry enabled and limit "2", the first and
                // second failures (count 1 and 2) rethrow directly. The third (count 3) records an
                // Error status first and then rethrows. The count is only ever increased in this
                // file.
                if (_bEnableReprocessServerError && _bServerError && _iServerErrorTimes > 0 && _iServerErrorTimes <= _iDefaultRoundTimes)
                {
                    throw ex;
                }

                // When an inner exception exists, its message, not the outer one, becomes the
                // Error status text.
                if (ex.InnerException != null)
                {
                    _ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Error, ex.InnerException.Message, TransactionMode.Export));
                }
                else
                {
                    _ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Error, ex.Message, TransactionMode.Export));
                }

                throw ex;
            }

            //return GRPO no.
            iDocNum = oDocument.DocNum;
            oDocument = null;

            // Reached only on success. After the receipt is posted, the source PO lines are
            // checked for partial shipment. Collected warnings are then written with the receipt
            // number passed as both reference values.
            CheckPartialShipment(sDocEntry, SAP_TABLE_PURCHASEORDER_DETAIL, "Purchase Order");
            WriteDocWarningMessage(_WarningMessageList, "Goods Receipt PO", iDocNum.ToString(), iDocNum.ToString());

            return iDocNum;
        }

        /// <summary>
        /// Check GRPO is exist
        /// </summary>
        /// <param name="sDocNum"></param>
        /// <param name="xmlItems"></param>
        private void CheckItemGRPO(string sDocNum, List<XmlNode> xmlItems)
        {
            // Rebases ASN items from the purchase order onto an open Goods Receipt PO created from
            // it. The query returns open receipt lines whose base document is the PO with DocNum
            // sDocNum. For each item with a BaseLine, the first row with the same ItemCode and
            // BaseLine text is used. The item's BaseLine becomes that receipt line's LineNum, and
            // BaseType and BaseEntry are set to the receipt object type and DocEntry.
            var sMethodName = "CheckItemGRPO()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);

            // An empty DocNum fails early. The number goes into the SQL only after passing through
            // CheckNameforSQL.
            if (String.IsNullOrEmpty(sDocNum)) { throw new Exception("Couldn't find PO Number. Please check it."); }

            string sl = string.Format(@"SELECT [PDN1].[DocEntry],[PDN1].[BaseLine],[PDN1].[ItemCode],[PDN1].[LineNum],[PDN1].[Quantity]
                                          FROM [PDN1] left join [OPOR] on [PDN1].[BaseEntry] = [OPOR].[DocEntry]
                                          WHERE [OPOR].[DocNum] = '{0}' and [PDN1].[LineStatus] = 'O'", CheckNameforSQL(sDocNum, ""));

            XElement xe = ExcuteGetXElement(sl, "PDN1", "CheckItemGRPO");
            // Items without a BaseLine child are skipped and left unchanged. If the query returns
            // nothing, xe is null and the first remaining item throws. Example: item X with
            // BaseLine 2, against an open receipt line for X with BaseLine 2 and LineNum 0, ends
            // with BaseLine 0 and that receipt's DocEntry.
            foreach (XmlNode xmlItem in xmlItems.Where(i => i[BSP_FIELD_BASE_LINE] != null).ToList())
            {
                string sItemCode = xmlItem[BSP_FIELD_ITEM_CODE].InnerText;
                string sPOBaseLine = xmlItem[BSP_FIELD_BASE_LINE].InnerText;
                // dOrderQty is only used in the error text. A non-numeric Quantity still throws
                // here, before any matching.
                decimal dOrderQty = decimal.Parse(xmlItem["Quantity"].InnerText);
                XElement xeFirstLine = null;
                if (xe != null)
                {
                    // Matching compares text exactly, so BaseLine "2" and "02" do not match. When
                    // several open receipts hold the same item and base line, the first row
                    // returned is taken.
                    xeFirstLine = xe.Elements().Where(ele => ele.Element(BSP_FIELD_ITEM_CODE).Value.Equals(sItemCode)
                        && ele.Element("BaseLine").Value.ToString().Equals(sPOBaseLine)
                        ).FirstOrDefault();
                }

                if (xeFirstLine != null)
                {
                    xmlItem[BSP_FIELD_BASE_LINE].InnerText = xeFirstLine.Element(BSP_FIELD_LINE_NUM).Value;
                    AddorModifyNode(xmlItem, "BaseType", OBJECT_TYPE_GOODRCPPO.ToString());
                    AddorModifyNode(xmlItem, BSP_FIELD_BASE_ENTRY, xeFirstLine.Element(BSP_FIELD_DOC_ENTRY).Value);
                }
                else
                {
                    throw new Exception(string.Format("Couldn't find Open Item {0}, Qty {1}, PO BaseLine {2} in any Good Receipt PO. Please check it.", sItemCode, dOrderQty, sPOBaseLine));
                }
            }

            LogMethodEnded(_sCLASS_NAME, sMethodName);
        }

        /// <summary>
        /// Adds node to xml node
        /// </summary>
        /// <param name="node"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        private void AddorModifyNode(XmlNode node, string key, string value)
        {
            // The indexer finds the first direct child element named key. If it exists, only its
            // text is replaced; otherwise a new element from the same owner document is appended.
            // Calling twice with one key therefore never creates a duplicate child.
            if (node[key] != null)
            {
                node[key].InnerText = value;
            }
            else
            {
                XmlElement child = node.OwnerDocument.CreateElement(key);
                child.InnerText = value;
                node.AppendChild(child);
            }
        }

        /// <summary>
        /// Reverse PO creats OverShip PA and ETO Item
        /// </summary>
        /// <param name="xmlOrders">Original PO request XML</param>
        /// <param name="sDocEntry">system PO number</param>
        private void AddOverShipPA(XmlNode xmlOrders, string sDocEntry)
        {
            // Folds over-shipped quantities into the ASN items. The // query matches OverItem
            // elements anywhere in the owning document, not only under xmlOrders. For each one,
            // the first Item without a kitPath attribute and with the same ItemCode gets the over
            // quantity added to its Quantity and to its first descendant Pack/Quantity. The
            // OverItem is then marked haveMerged. Example: Item 10, Pack 10, OverItem 2 gives 12
            // and 12.
            XmlNodeList nodes = xmlOrders.SelectNodes("//OverItem");
            if (nodes.Count > 0)
            {
                foreach (XmlNode overI in nodes)
                {
                    //OverShip item process
                    List<XmlNode> nodeItems = xmlOrders.SelectNodes("//Item[not(@kitPath)]").Cast<XmlNode>().ToList();
                    XmlNode oldItem = null;
                    if (nodeItems.Count > 0)
                    {
                        oldItem = nodeItems.Where(i => i[BSP_FIELD_ITEM_CODE].InnerText.Equals(overI[BSP_FIELD_ITEM_CODE].InnerText)).FirstOrDefault();
                    }

                    if (oldItem != null)
                    {
                        double dOverQty = double.Parse(overI["Quantity"].InnerText);
                        oldItem["Quantity"].InnerText = (double.Parse(oldItem["Quantity"].InnerText) + dOverQty).ToString();

                        XmlNode weightNode = oldItem.SelectSingleNode("descendant::Pack/Quantity");
                        if (weightNode != null)
                        {
                            weightNode.InnerText = (double.Parse(weightNode.InnerText) + dOverQty).ToString();
                        }

                        overI.Attributes.SetNamedItem(CreateAtt(overI, "haveMerged", "true"));
                    }
                    else
                    {
                        // When no item matches, a new item node is appended to xmlOrders holding
                        // only ItemCode, the over quantity and a SkipPack attribute. AddBaseEntry
                        // then ties it to the PO DocEntry.
                        XmlNode newItem = xmlOrders.AppendChild(xmlOrders.OwnerDocument.CreateElement(XML_ITEM_ASN));

                        newItem.AppendChild(xmlOrders.OwnerDocument.CreateElement(BSP_FIELD_ITEM_CODE)).InnerText = overI[BSP_FIELD_ITEM_CODE].InnerText;
                        // Will use the quantity include over shipment and over receiving.
                        newItem.AppendChild(xmlOrders.OwnerDocument.CreateElement("Quantity")).InnerText = overI["Quantity"].InnerText;

                        newItem.Attributes.SetNamedItem(CreateAtt(newItem, "SkipPack", "true"));

                        AddBaseEntry(newItem, sDocEntry);

                        xmlOrders.AppendChild(newItem);
                    }
                }
            }
        }

        /// <summary>
        /// If exist auto components that have kit parent, return true, else return false.
        /// </summary>
        /// <param name="xmlOrders"></param>
        private bool HaveAutoItem(XmlNode xmlOrders)
        {
            // True when any descendant Item has treeType T and no BaseLine child, or has treeType
            // S. Items with treeType T that do have a BaseLine do not count.
            bool bFlag = false;
            if (xmlOrders.SelectSingleNode("descendant::Item[(@treeType='T' and not(BaseLine)) or @treeType='S']") != null)
            {
                bFlag = true;
            }
            return bFlag;
        }

        /// <summary>
        /// Create drop ship purchase order
        /// </summary>
        /// <param name="xmlRequest"></param>
        /// <param name="iSoKey"></param>
        /// <param name="iSoID"></param>
        /// <param name="bPOPrtnSetting"></param>
        private void CreateDropShipPurchaseOrder(XmlNode xmlRequest, int iSoKey, int iSoID, bool bPOPrtnSetting)
        {
            string sMethodName = "CreateDropShipPurchaseOrder()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);
            XmlNode xmlHeader = xmlRequest.SelectSingleNode(string.Format("//{0}", XML_HEADER));
            List<XmlNode> xmlLines = xmlRequest.SelectNodes(string.Format("//{0}", XML_LINE)).Cast<XmlNode>().ToList();

            // Lines are grouped by vendor: the line's own VendorCode, else the CardCode of the
            // first _ItemInfoDataTable row with the same item code, else empty. Example: A with
            // V1, B without a vendor but listed under V2, and C found nowhere give groups V1 and
            // V2 plus an empty group for C, so two purchase orders result.
            Dictionary<string, List<XmlNode>> dicXmlNode = new Dictionary<string, List<XmlNode>>();
            foreach (XmlNode xmlLine in xmlLines)
            {
                string sItemCode = xmlLine[BSP_FIELD_ITEM_CODE].InnerText;
                string sVendorCode = (xmlLine["VendorCode"] == null) ? string.Empty : xmlLine["VendorCode"].InnerText;

                if (string.IsNullOrEmpty(sVendorCode))
                {
                    sVendorCode = _ItemInfoDataTable.AsEnumerable()
                        .Where(item => item.Field<string>(BSP_FIELD_ITEM_CODE) == sItemCode)
                        .Select(item => item.Field<string>(BSP_FIELD_CARD_CODE)).FirstOrDefault() ?? string.Empty;
                }
                if (!dicXmlNode.ContainsKey(sVendorCode))
                {
                    dicXmlNode.Add(sVendorCode, new List<XmlNode>());
                }

                dicXmlNode[sVendorCode].Add(xmlLine);
            }

            // Lines with no vendor produce one Warning per distinct item code, not per line. The
            // empty group is then removed so no order is attempted for them.
            if (dicXmlNode.ContainsKey(String.Empty))
            {
                List<XmlNode> xmlLineWithoutVendor = dicXmlNode[String.Empty];
                List<string> sMissedVendor = new List<string>();

                foreach (XmlNode xmlLine in xmlLineWithoutVendor)
                {
                    string sItemCode = xmlLine[BSP_FIELD_ITEM_CODE].InnerText;
                    if (!sMissedVendor.Contains(sItemCode))
                    {
                        sMissedVendor.Add(sItemCode);
                        _ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Warning,
                                string.Format(MESSAGE_MISSING_VENDOR_ERROR, iSoKey, sItemCode), TransactionMode.Export, "Purchase Order", string.Empty, string.Empty));
                    }
                }

                dicXmlNode.Remove(String.Empty);
            }

            // The sales order is loaded once, and its AddressExtension is handed to ProcessHeader
            // for every vendor order.
            Documents oDocument = (Documents)_oCompany.GetBusinessObject((BoObjectTypes)OBJECT_TYPE_SALESORDER);

            oDocument.GetByKey(iSoKey);
            AddressExtension oBillToExtension = oDocument.AddressExtension;

            // Each vendor group becomes one purchase order. Errors are caught per vendor, so a
            // failure adds a Warning and the loop moves to the next vendor. The exception is the
            // server-error rule, which rethrows and ends the loop with earlier orders already
            // added.
            foreach (KeyValuePair<string, List<XmlNode>> pair in dicXmlNode)
            {
                try
                {
                    Documents oPODocument = (Documents)_oCompany.GetBusinessObject((BoObjectTypes)OBJECT_TYPE_PURCHASEORDER);

                    //Header
                    xmlHeader[BSP_FIELD_CARD_CODE].InnerText = pair.Key;
                    // The vendor was just written into the shared request header node, so each
                    // pass overwrites the previous vendor and the request keeps the last one
                    // afterwards.
                    string doc_guid = Guid.NewGuid().ToString();
                    ProcessHeader(xmlHeader, oPODocument, "Purchase Order", oBillToExtension, doc_guid);

                    //lines
                    ProcessLines(xmlHeader, pair.Value, oPODocument, "Purchase Order", bPOPrtnSetting, "", "");

                    //Create Dropship purchase order

                    if (oPODocument.Add() != 0)
                    {
                        int iError = 0; string sError = string.Empty;
                        _oCompany.GetLastError(out iError, out sError);
                        throw new Exception(sError);
                    }

                    //return purchase order doc entry based on casting guid
                    int iPoKey = int.Parse(GetDocEntryByGUID(doc_guid, SAP_TABLE_PURCHASEORDER));
                    //Add reference info to so doc and po doc
                    UpdateDocumentsColumns(iSoKey, iPoKey);

                    // UpdateDocumentsColumns must run after Add, because its SQL addresses the new
                    // order by DocEntry. The order is then reloaded so the DocNum in the success
                    // status is read from the updated record.
                    oPODocument.GetByKey(iPoKey);

                    // Update the information.
                    UpdateBOMInfo(iPoKey, SAP_TABLE_PURCHASEORDER_DETAIL, OBJECT_TYPE_PURCHASEORDER.ToString(), bPOPrtnSetting, (BoObjectTypes)OBJECT_TYPE_PURCHASEORDER);

                    _ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Warning, string.Format(MESSAGE_DROPSHIP_SUCCESS, iSoID),
                                TransactionMode.Export, "Purchase Order", iPoKey.ToString(), oPODocument.DocNum.ToString()));

                    oPODocument = null;
                }
                catch (Exception ex)
                {
                    LogException(ex);

                    if (ex.Message.Contains("0x80010105") || (ex.InnerException != null && ex.InnerException.Message.Contains("0x80010105")))
                    {
                        _bEnableReprocessServerError = _oConfigSettings.GetBoolValue(FRAMEWORK_PARAM_ENABLE_SERVER_ERROR_RETRY, false, false);
                        var sReError = _oConfigSettings.GetValue(FRAMEWORK_PARAM_SERVER_ERROR_RETRY_TIMES, string.Empty, false);
                        if (!string.IsNullOrEmpty(sReError)) { int.TryParse(sReError, out _iDefaultRoundTimes); }
                        _bServerError = true;
                        _iServerErrorTimes = _iServerErrorTimes + 1;
                    }
                    else
                    {
                        _bServerError = false;
                    }

                    if (_bEnableReprocessServerError && _bServerError && _iServerErrorTimes > 0 && _iServerErrorTimes <= _iDefaultRoundTimes)
                    {
                        throw ex;
                    }

                    if (ex.InnerException != null)
                    {
                        _ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Warning,
                            string.Format(MESSAGE_DROPSHIP_FAIL, ex.InnerException.Message), TransactionMode.Export, "Purchase Order", string.Empty, string.Empty));
                    }
                    else
                    {
                        _ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Warning,
                            string.Format(MESSAGE_DROPSHIP_FAIL, ex.Message), TransactionMode.Export, "Purchase Order", string.Empty, string.Empty));
                    }
                }
            }

            oBillToExtension = null;
            LogMethodEnded(_sCLASS_NAME, sMethodName);
        }


        private void UpdateDocumentsColumns(int iSoKey, int iPoKey)
        {
            // Links a drop-ship purchase order and its sales order with three direct SQL updates.
            // The line update copies base fields from each sales order line to the PO line with
            // the same ItemCode and Quantity. The header update writes the comment and, unless the
            // database version starts with 88, OriginType. The sales line update writes the PO
            // line, entry and number back. PO lines with no item-and-quantity match get no base
            // fields, so they are not linked back.
            string sMethodName = "UpdateDocumentsColumns()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);

            //update PO document to add fields data
            string sl = @"UPDATE [POR1] SET [POR1].[BaseLine] = [RDR1].[LineNum] 
                                           ,[POR1].[BaseEntry] = [RDR1].[DocEntry]
                                           ,[POR1].[BaseRef] = [ORDR].[DocNum] 
                                           ,[POR1].[BaseType] = [ORDR].[ObjType]
                                           ,[POR1].[BaseDocNum] = [ORDR].[DocNum] 
                                           FROM [RDR1] 
                                           JOIN [ORDR] ON [RDR1].[DocEntry] = [ORDR].[DocEntry] {0}WHERE [POR1].[DocEntry] = {1} 
                                           AND [RDR1].[ItemCode] = [POR1].[ItemCode] 
                                           AND [RDR1].[Quantity] = [POR1].[Quantity] 
                                           AND [ORDR].[DocEntry] = {2} ";
            // On HANA with a version starting with 1, the updated table is repeated in the FROM
            // list; otherwise the placeholder before WHERE stays empty. The same rule is applied
            // to the other two statements.
            sl = string.Format(sl, (IsHanaDB() && GetSapDbVersion().StartsWith("1")) ? ", [POR1] " : "", iPoKey, iSoKey);

            //Update PO header
            string sAddFieldStatement = (IsHanaDB()) ? "[OPOR].[Comments] = CONCAT(CONCAT('Based On Sales Orders ', CAST([ORDR].[DocNum] AS NVARCHAR(25))), '.') "
                : "[OPOR].[Comments] = 'Based On Sales Orders '+CAST([ORDR].[DocNum] AS NVARCHAR(25))+'.' ";
            // HANA gets CONCAT and SQL Server gets string +, both yielding text such as "Based On
            // Sales Orders 1005." for sales order DocNum 1005.
            string sl2 = @"UPDATE [OPOR] SET " + sAddFieldStatement + @"{0} 
                                          FROM [ORDR] {3}WHERE [OPOR].[DocEntry] = {1} 
                                          AND [ORDR].[DocEntry] = {2}";

            sl2 = string.Format(sl2, (GetSapDbVersion().StartsWith("88")) ? string.Empty : ", [OPOR].[OriginType] = 'S'",
                iPoKey, iSoKey, (IsHanaDB() && GetSapDbVersion().StartsWith("1")) ? ", [OPOR] " : "");

            //Update SO document
            string sl4 = @"UPDATE [RDR1] 
                                            SET [RDR1].[PoLineNum] = [POR1].[LineNum] 
                                           ,[RDR1].[PoTrgEntry] = [POR1].[DocEntry]
                                           ,[RDR1].[PoTrgNum] = [OPOR].[DocNum]
                                           ,[RDR1].[PcDocType] = 22 
                                           FROM [POR1] 
                                           JOIN [OPOR] ON [OPOR].[DocEntry] = [POR1].[DocEntry] {2}WHERE [POR1].[BaseEntry] = [RDR1].[DocEntry] 
                                           AND [POR1].[BaseLine] = [RDR1].[LineNum] 
                                           AND [RDR1].[DocEntry] = {0}  
                                           AND [POR1].[DocEntry] = {1} ";
            sl4 = string.Format(sl4, iSoKey, iPoKey, (IsHanaDB() && GetSapDbVersion().StartsWith("1")) ? ", [RDR1] " : "");

            // Order matters: the sales line update joins on POR1.BaseEntry and BaseLine, which
            // only the line update sets, so it must run after it. The header update does not
            // depend on the others.
            ExcuteGetValue(sl2, sMethodName);
            ExcuteGetValue(sl, sMethodName);
            ExcuteGetValue(sl4, sMethodName);

            LogMethodEnded(_sCLASS_NAME, sMethodName);
        }
        #endregion

   #endregion
    }
}
