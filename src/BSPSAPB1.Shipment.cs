/*
 * Creates an SAP Business One delivery, or a delivery draft, from a shipment XML request that
 * references a sales order. CreateShipment first reads configuration and reshapes the order XML:
 * it sorts lines, copies salesperson codes and attributes, marks kits and merges lines. It then
 * fills the header, lines, packages, lots and expenses of one Documents object and adds it. When
 * kits or the Create945Draft setting apply, it adds a draft first, reloads it by a GUID to attach
 * packages and lots, and then keeps it or turns it into a delivery. The smaller methods are the
 * helpers it calls, and results and errors are recorded in _ResponseStatusList.
 */
#define TRACE

using System.Globalization;
using Obdalia.Int.Platform.BSPPlugin;
using Obdalia.Pub.Utils;
using SAPbobsCOM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Linq;
namespace Obdalia.Int.Platform.BSPSAPB1 {
    public partial class BSPSAPB1 : BSPBasePlugin {
        #region Input Operations
        /// <summary>
        /// Returns the DocNum of the created delivery or draft. It throws
        /// MESSAGE_EMPTY_SALES_ORDER_EXISTS when the request has no Order element. Any failure is
        /// logged and rethrown, and an Error status is added unless the server-error retry rule in
        /// the catch block applies.
        /// </summary>
        private int CreateShipment(XmlNode xmlRequest, string sTransactionType) {
            const string SMETHOD_NAME = "CreateShipment()";
            LogMethodStarted(_sCLASS_NAME, SMETHOD_NAME);

            try {
                // Both lookups start with //, so they match the first Shipment and the first Order
                // element anywhere in the request document.
                XmlNode xmlShipment = xmlRequest.SelectSingleNode(string.Format("//{0}", XML_SHIPMENT));
                XmlNode xmlOrder = xmlRequest.SelectSingleNode(string.Format("//{0}", XML_ORDER));
                // This list is only a placeholder, because it is rebuilt from the XML at several
                // later steps once the order has been reshaped.
                List<XmlNode> itemList = xmlOrder == null ? null : xmlOrder.SelectNodes("descendant::Item").Cast<XmlNode>().ToList();
                string sPickTicketNumber = xmlShipment.SelectSingleNode(BSP_FIELD_PICK_ID_NO) == null ? string.Empty :
                         xmlShipment.SelectSingleNode(BSP_FIELD_PICK_ID_NO).InnerText;
                // remove invalid U_TRC_ASNT
                string asnType = xmlShipment.SelectSingleNode(BSP_FIELD_U_TRC_ASNT) == null ? string.Empty :
                         xmlShipment.SelectSingleNode(BSP_FIELD_U_TRC_ASNT).InnerText;
                // CheckAsnType can rewrite asnType through the ref parameter, and its result
                // decides whether the request's own ASN type is kept.
                bool isAsnTypetValidate = CheckAsnType(ref asnType);
                // When the ASN type is not accepted, the element is removed from the shipment so
                // that it is not copied into the header later, and AddASNType sets the type at the
                // end of line processing instead.
                if (!isAsnTypetValidate && xmlShipment.SelectSingleNode(BSP_FIELD_U_TRC_ASNT) != null)
                {
                    xmlShipment.RemoveChild(xmlShipment.SelectSingleNode(BSP_FIELD_U_TRC_ASNT));
                }
                else if (isAsnTypetValidate)
                {
                    // Writes back the value that CheckAsnType may have rewritten, so the header
                    // copy at the next step picks up that form.
                    xmlShipment.SelectSingleNode(BSP_FIELD_U_TRC_ASNT).InnerText = asnType;
                }

                // Despite its name, this is true when a pick ticket number was supplied. It is
                // passed as the last ProcessLines argument in every branch.
                bool isPickNumberEmpty = !string.IsNullOrEmpty(sPickTicketNumber);
                if (xmlOrder != null) {
                    // Loads partner-level settings keyed by the customer CardCode before any of
                    // the settings below are read.
                    GetPartnerLevelConfigSettings(CheckNullNode(xmlRequest.SelectSingleNode("descendant::CardCode"), "Customer CardCode"), sTransactionType);

                    // When this setting is on, the settings are loaded a second time using the
                    // first item WarehouseCode found under a Pack. Because that call runs after
                    // the CardCode call, its values are the ones read below.
                    if (_oConfigSettings.GetBoolValue("GetPartnerSettingByWhscode", false)) {
                        XmlNode whs = xmlRequest.SelectSingleNode("descendant-or-self::Shipment//Order//Pack/Item//WarehouseCode");
                        if (whs != null) {
                            LogTrace("Get Partner Setting by WarehouseCode");
                            GetPartnerLevelConfigSettings(whs.InnerText, sTransactionType);
                        }
                    }

                    // Only the settings that receive bUsePartnerLevel as their third argument are
                    // read at partner level, and the others use the plain lookup.
                    bool bUsePartnerLevel = _oConfigSettings.GetBoolValue(FRAMEWORK_PARAM_PARTNER_LEVEL, false);

                    // Create load for 945 
                    bool bIncludeComp = _oConfigSettings.GetBoolValue(FRAMEWORK_PARAM_INCLUDE_COMPONENTS, false, bUsePartnerLevel);
                    bool isCreateDraft = _oConfigSettings.GetBoolValue("Create945Draft", false, bUsePartnerLevel);
                    bool isLotOverride = _oConfigSettings.GetBoolValue(FRAMEWORK_PARAM_LOTOVERRIDE, false);
                    bool isAllowDuplicateTrack = _oConfigSettings.GetBoolValue(FRAMEWORK_PARAM_ALLOW_DUPLICATE_TRACK, false);
                    bool isCopySlp = _oConfigSettings.GetBoolValue("CopySlp", false);
                    bool bEnableBinAllocation = _oConfigSettings.GetBoolValue("EnableBinAllocation", false);
                    //EnableBinAllocation

                    var bAssignFatherToAllPack = _oConfigSettings.GetBoolValue("AssignFatherToAllPack", false);
                    //CopyDefaultUDFFromBaseDocument
                    var copyDefaultUDF = _oConfigSettings.GetBoolValue("CopyDefaultUDFFromBaseDocument", false, bUsePartnerLevel);

                    var sSoEntry = GetElementValue(xmlOrder, BSP_FIELD_DOC_ENTRY, string.Empty);
                    var sSoNum = GetElementValue(xmlOrder, BSP_FIELD_DOC_NUM, string.Empty);
                    // Resolves the order number and DocEntry from each other through the ref
                    // parameters. sSoEntry is then used by every later lookup against the sales
                    // order.
                    CheckOrderNumber(ref sSoNum, ref sSoEntry, SAP_TABLE_SALESORDER, false, xmlOrder);

                    // AddSalesFather can change the item nodes, so the item list is read again
                    // straight after it.
                    AddSalesFather(xmlRequest, bAssignFatherToAllPack, sTransactionType);
                    itemList = xmlOrder.SelectNodes("descendant::Item").Cast<XmlNode>().ToList();
                    bool bSortSoItems = _oConfigSettings.GetBoolValue("SortBaseLine", false);
                    // For SOPI and SOTPI, items are ordered first by the index of their Pack and
                    // then by BaseLine, both compared as strings. An item without either value
                    // uses "-1" as its sort key.
                    if (bSortSoItems && (sTransactionType.EndsWith(ASN_ADDON_SOPI) || sTransactionType.EndsWith(ASN_ADDON_SOTPI))) {
                        //To get pack item list with correct single item exploding sorting
                        AddSortPackNum(xmlOrder);
                        // For example, items in the first Pack get sortPackNum "0" and items in
                        // the second get "1". All items of Pack 0 therefore come before those of
                        // Pack 1, and within each pack they are ordered by BaseLine.
                        itemList = itemList.OrderBy(x => x.SelectSingleNode("sortPackNum") == null ? "-1" : x.SelectSingleNode("sortPackNum").InnerText).ThenBy(x => x.SelectSingleNode(BSP_FIELD_BASE_LINE) == null ? "-1" : x.SelectSingleNode(BSP_FIELD_BASE_LINE).InnerText).ToList();
                    }
                    else if (xmlRequest.SelectSingleNode("descendant::U_S_Father_LineNo") != null |
                        bSortSoItems) {
                        // Add Sort before Exploding
                        itemList = itemList.OrderBy(x => x.SelectSingleNode(BSP_FIELD_BASE_LINE) == null ? "-1" : x.SelectSingleNode(BSP_FIELD_BASE_LINE).InnerText).ToList();
                    }

                    // Adds a SalesPersonCode to each item from the matching sales order line.
                    if (isCopySlp) {
                        CopySlpCode(itemList, sSoEntry);
                    }

                    MarkKitItem(itemList, bIncludeComp, sSoEntry, bUsePartnerLevel);

                    // Must run after MarkKitItem and on the same sorted list, because it copies
                    // attributes between items in that list.
                    CopyAttbySaleFather(itemList);

                    CheckUnSupportKit(xmlOrder);
                    bool bHasKit = false;
                    // Any kit in the request forces the draft path, because packages and lots are
                    // only attached after the draft has been added.
                    bHasKit = GetKitItem(xmlRequest).Count > 0;
                    var sFieldName = SAP_TABLE_DELIVERY;
                    // new delivery
                    // Step 1. Create Delivery
                    Documents oDelNote = null;

                    // A draft with DocObjectCodeEx set to the delivery type becomes a delivery
                    // draft. sFieldName is switched to the draft table so that the GUID lookup
                    // after Add searches drafts.
                    if (bHasKit || isCreateDraft) {
                        oDelNote = (Documents)_oCompany.GetBusinessObject(BoObjectTypes.oDrafts);
                        oDelNote.DocObjectCodeEx = OBJECT_TYPE_DELIVERY.ToString(CultureInfo.InvariantCulture);
                        sFieldName = SAP_TABLE_DRAFT;
                    }
                    else {
                        oDelNote = (Documents)_oCompany.GetBusinessObject(BoObjectTypes.oDeliveryNotes);
                    }

                    Dictionary<string, XmlNode>

                    mergeItemsMap = null;
                    // The clone is taken before AddOverShipPA and line merging. The draft path
                    // later reads packs and SOITP over-items from this unmerged copy.
                    XmlNode newXmlOrder = xmlOrder.Clone();

                    AddOverShipPA(xmlOrder, sSoEntry);
                    itemList = xmlOrder.SelectNodes("descendant::Item").Cast<XmlNode>().ToList();

                    // The map is kept because AdjustAutoComponent needs the merged items again
                    // after the draft is added.
                    mergeItemsMap = MergeLineItems(itemList, false);
                    itemList = mergeItemsMap.Values.ToList<XmlNode>();

                    // Lots and packs are captured after the over-ship and merge steps, for use by
                    // the direct path.
                    var lotList = xmlOrder.SelectNodes("descendant::Lot").Cast<XmlNode>().ToList();
                    var packList = xmlOrder.SelectNodes("descendant::Pack").Cast<XmlNode>().ToList();

                    // Builds a standalone Order element that holds the shipment's own child
                    // elements followed by the order's content, so that the header and the address
                    // can read both levels from one node.
                    XmlDocument doc = new XmlDocument();
                    XmlNode xmlNodeOrder = doc.CreateElement(XML_ORDER);
                    XmlNode xmlNodeShip = doc.CreateElement(XML_SHIPMENT);
                    xmlNodeShip.InnerXml = xmlShipment.InnerXml;
                    // Removes the nested Order copied in with the shipment's InnerXml, because the
                    // order content is appended separately on the next line and would otherwise
                    // appear twice.
                    xmlNodeShip.RemoveChild(xmlNodeShip[XML_ORDER]);
                    xmlNodeOrder.InnerXml = xmlNodeShip.InnerXml + xmlOrder.InnerXml;
                    FixCommisssion(xmlRequest);

                    // The GUID is passed into the header and later used by GetDocEntryByGUID to
                    // find the DocEntry of the document that Add created.
                    var caseguid = Guid.NewGuid().ToString();
                    if (copyDefaultUDF) {
                        ProcessHeaderDefaultUDF(ref xmlNodeOrder, SAP_TABLE_SALESORDER, sSoEntry);
                    }
                    ProcessHeader(xmlNodeOrder, oDelNote, DOCUMENTTYPE_WAREHOUSE_SHIPPING_ADVICE, null, caseguid);
                    ProcessExpenses945(oDelNote, sSoEntry);

                    // An empty string is passed when the shipment has no AllowOvership element.
                    string sAllowOvership = GetElementValue(xmlShipment, "AllowOvership", string.Empty);

                    // The suffixes are tested in this order and only the first match runs. On the
                    // direct path, packages are attached here only when there is no kit and no
                    // draft setting.
                    if (sTransactionType.EndsWith(ASN_ADDON_SOI)) {
                        validateDuplicateTrackingSOI(xmlRequest, isAllowDuplicateTrack);
                        ProcessLines(xmlOrder, itemList, oDelNote, DOCUMENTTYPE_WAREHOUSE_SHIPPING_ADVICE,
                            bUsePartnerLevel, sSoEntry, sAllowOvership, false, false, false, false,
                            isPickNumberEmpty);
                    }
                    else if (sTransactionType.EndsWith(ASN_ADDON_SOPI)) {
                        // SOPI builds packages from the Pack nodes, while SOIP and SOITP build
                        // them from the item list. The sixth ProcessPackage argument is true only
                        // for SOTPI and SOITP.
                        validateDuplicateUCCandTracking(xmlRequest, isAllowDuplicateTrack);
                        ProcessLines(xmlOrder, itemList, oDelNote, DOCUMENTTYPE_WAREHOUSE_SHIPPING_ADVICE,
                            bUsePartnerLevel, sSoEntry, sAllowOvership, false,
                            false, false, false, isPickNumberEmpty);
                        if (!bHasKit && !isCreateDraft)
                            ProcessPackage(xmlOrder, packList, oDelNote, DOCUMENTTYPE_WAREHOUSE_SHIPPING_ADVICE, sTransactionType, false, true);
                    }
                    else if (sTransactionType.EndsWith(ASN_ADDON_SOIP)) {
                        validateDuplicateUCCandTracking(xmlRequest, isAllowDuplicateTrack);
                        ProcessLines(xmlOrder, itemList, oDelNote, DOCUMENTTYPE_WAREHOUSE_SHIPPING_ADVICE,
                            bUsePartnerLevel, sSoEntry, sAllowOvership, false,
                            false, false, false, isPickNumberEmpty);
                        if (!bHasKit && !isCreateDraft)
                            ProcessPackage(xmlOrder, itemList, oDelNote, DOCUMENTTYPE_WAREHOUSE_SHIPPING_ADVICE, sTransactionType, false, true);
                    }
                    else if (sTransactionType.EndsWith(ASN_ADDON_SOTPI)) {
                        //ASNTYPE = SOTPI:  BaseLine = Pack/Tracking,Item=OverageItem
                        validateDuplicateUCCandTracking(xmlRequest, isAllowDuplicateTrack);
                        ProcessLines(xmlOrder, itemList, oDelNote, DOCUMENTTYPE_WAREHOUSE_SHIPPING_ADVICE,
                            bUsePartnerLevel, sSoEntry, sAllowOvership, false,
                            false, false, false, isPickNumberEmpty);
                        if (!bHasKit && !isCreateDraft)
                            ProcessPackage(xmlOrder, packList, oDelNote, DOCUMENTTYPE_WAREHOUSE_SHIPPING_ADVICE, sTransactionType, true, true);
                    }
                    else if (sTransactionType.EndsWith(ASN_ADDON_SOITP)) {
                        //ASNTYPE = SOITP:  BaseLine = SOLine,Item=OverageItem
                        validateDuplicateUCCandTracking(xmlRequest, isAllowDuplicateTrack);
                        ProcessLines(xmlOrder, itemList, oDelNote, DOCUMENTTYPE_WAREHOUSE_SHIPPING_ADVICE,
                            bUsePartnerLevel, sSoEntry, sAllowOvership, false,
                            false, false, false, isPickNumberEmpty);
                        if (!bHasKit && !isCreateDraft)
                            ProcessPackage(xmlOrder, itemList, oDelNote, DOCUMENTTYPE_WAREHOUSE_SHIPPING_ADVICE, sTransactionType, true, true);
                    }

                    // The document receives an ASN type derived from the transaction type only
                    // when the request did not supply a valid one.
                    if (!isAsnTypetValidate) {
                        AddASNType(sTransactionType, oDelNote);
                    }

                    // Lots and expense lines go onto the document before Add only on the direct
                    // path. The draft path applies them after the draft has been reloaded.
                    if (!bHasKit && !isCreateDraft) {
                        ProcessLot(xmlOrder, lotList, oDelNote, DOCUMENTTYPE_WAREHOUSE_SHIPPING_ADVICE, isLotOverride, sSoEntry);
                        ProcessExpensesLine945(oDelNote, sSoEntry);
                    }

                    // Bin allocations are looked up by pick ticket number, so without one this
                    // step is only logged.
                    if (bEnableBinAllocation) {
                        if (!string.IsNullOrEmpty(sPickTicketNumber)) {
                            XElement emエbinAllocations = null;
                            QueryBinAllocations(sPickTicketNumber, ref emエbinAllocations);
                            ProcessBinAllocation(sPickTicketNumber, emエbinAllocations, oDelNote);
                        }
                        else {
                            LogMessage("Pick ticket number is not provided, bin allocation will not be processed.");
                        }
                    }

                    #region complete the delivery
                    // Add returns 0 on success. Any other value is turned into an exception that
                    // carries the company's last error message, and that exception reaches the
                    // outer catch.
                    int trans = oDelNote.Add();

                    LogTrace("Obj:Delivery Add(), Result: " + trans);
                    if (trans != 0) {
                        int iOut = 0;
                        string soErrMsg = string.Empty;
                        _oCompany.GetLastError(out iOut, out soErrMsg);
                        throw new Exception(soErrMsg);
                    }

                    bool isApproveStatus = false;
                    int newDocEntry = 0;
                    // In the draft path, the new draft is found by its GUID in the draft table and
                    // reloaded, so that packages, lots and components can be attached to its
                    // actual lines.
                    if (bHasKit || isCreateDraft) {
                        newDocEntry = int.Parse(GetDocEntryByGUID(caseguid, sFieldName));
                        oDelNote.GetByKey(newDocEntry);
                        try {
                            // These XPath expressions start with //, so they search the whole
                            // owning document and not only the order node. Packs are read from the
                            // unmerged clone.
                            itemList = xmlOrder.SelectNodes(string.Format("//{0}", XML_ITEM_ASN)).Cast<XmlNode>().ToList();
                            lotList = xmlOrder.SelectNodes("//Lot").Cast<XmlNode>().ToList();
                            packList = newXmlOrder.SelectNodes(string.Format("//{0}", XML_PACK)).Cast<XmlNode>().ToList();
                            AdjustAutoComponent(oDelNote, mergeItemsMap.Values.ToList<XmlNode>(), bIncludeComp, SAP_TABLE_DRAFT_DETAIL);
                            // The last ProcessPackage argument is also switched on by
                            // ExcludeSales. On the direct path the same argument is always true.
                            bIncludeComp = bIncludeComp || _oConfigSettings.GetBoolValue("ExcludeSales", false, bUsePartnerLevel);

                            // Uses the last space-separated word of the transaction type, so "ABC
                            // DEF" is matched as "DEF". A type whose last word matches no case
                            // attaches no packages here.
                            switch (sTransactionType.Split(' ').Last()) {
                                case ASN_ADDON_SOTPI:
                                    ProcessPackage(xmlRequest, packList, oDelNote, DOCUMENTTYPE_WAREHOUSE_SHIPPING_ADVICE, sTransactionType, true, bIncludeComp);
                                    break;
                                case ASN_ADDON_SOITP:
                                    // Over-items that do not yet carry a haveMerged attribute are
                                    // added to the package source. SOITP reads them from the clone
                                    // and SOIP reads them from the reshaped order.
                                    var overList = newXmlOrder.SelectNodes("descendant::OverItem[not(@haveMerged)]").Cast<XmlNode>().ToList();
                                    itemList.AddRange(overList);
                                    ProcessPackage(xmlRequest, itemList, oDelNote, DOCUMENTTYPE_WAREHOUSE_SHIPPING_ADVICE, sTransactionType, true, bIncludeComp);
                                    break;
                                case ASN_ADDON_SOPI:
                                    ProcessPackage(xmlRequest, packList, oDelNote, DOCUMENTTYPE_WAREHOUSE_SHIPPING_ADVICE, sTransactionType, false, bIncludeComp);
                                    break;
                                case ASN_ADDON_SOIP:
                                    var overList2 = xmlOrder.SelectNodes("descendant::OverItem[not(@haveMerged)]").Cast<XmlNode>().ToList();
                                    itemList.AddRange(overList2);
                                    ProcessPackage(xmlRequest, itemList, oDelNote, DOCUMENTTYPE_WAREHOUSE_SHIPPING_ADVICE, sTransactionType, false, bIncludeComp);
                                    break;
                            }
                            ProcessLot(xmlRequest, lotList, oDelNote, DOCUMENTTYPE_WAREHOUSE_SHIPPING_ADVICE, isLotOverride, sSoEntry);
                            ProcessExpensesLine945(oDelNote, sSoEntry);
                            // Saves the packages, lots and expense lines onto the draft, and a
                            // failure is thrown into the local catch below.
                            trans = oDelNote.Update();
                            if (trans != 0) {
                                int iOut = 0;
                                string iErrMsg = string.Empty;
                                _oCompany.GetLastError(out iOut, out iErrMsg);
                                throw new Exception(iErrMsg);
                            }
                            // With Create945Draft on, the draft is kept and reloaded. Otherwise it
                            // is converted into a real delivery.
                            if (isCreateDraft) {
                                oDelNote.GetByKey(newDocEntry);
                            }
                            else {
                                trans = oDelNote.SaveDraftToDocument();
                                if (trans != 0) {
                                    int iOut = 0;
                                    string iErrMsg = string.Empty;
                                    _oCompany.GetLastError(out iOut, out iErrMsg);
                                    throw new Exception(iErrMsg);
                                }
                                // The delivery produced from the draft carries the same GUID, so
                                // it can be found in the delivery table in the same way.
                                int oldDocEntry = int.Parse(GetDocEntryByGUID(caseguid, SAP_TABLE_DELIVERY));

                                // The draft is removed after conversion, and oDelNote is switched
                                // to the new delivery so that DocNum is read from the delivery.
                                oDelNote.GetByKey(newDocEntry);
                                oDelNote.Remove();
                                oDelNote = (Documents)_oCompany.GetBusinessObject(BoObjectTypes.oDeliveryNotes);
                                oDelNote.GetByKey(oldDocEntry);
                                // The status and the address copy name the delivery, not the removed draft.
                                newDocEntry = oldDocEntry;
                            }
                        }
                        catch (Exception) {
                            // Any failure after the draft was added removes that draft before
                            // rethrowing, so no half-built draft is left behind.
                            oDelNote.GetByKey(newDocEntry);
                            oDelNote.Remove();
                            throw;
                        }
                    }
                    else {
                        // On the direct path, the lookup also reports through isApproveStatus
                        // whether an approval process stored the document as a draft instead.
                        newDocEntry = int.Parse(GetDocEntryByGUID(caseguid, sFieldName, ref isApproveStatus));
                        if (isApproveStatus) {
                            oDelNote = (Documents)(_oCompany.GetBusinessObject(BoObjectTypes.oDrafts));
                            oDelNote.GetByKey(newDocEntry);
                            // The approval case is reported only as a warning, and the response
                            // status later names it as a draft delivery.
                            _WarningMessageList.Add(string.Format("A Draft Delivery is created by Approval Process"));
                        }
                        else {
                            oDelNote = (Documents)(_oCompany.GetBusinessObject(BoObjectTypes.oDeliveryNotes));
                            oDelNote.GetByKey(newDocEntry);
                        }
                    }
                    #endregion

                    #region Log messages
                    // DocNum is read from whichever object was loaded last, which is the delivery
                    // or the kept draft.
                    int newDocNum = oDelNote.DocNum;
                    if (newDocNum > -1) {
                        bool miscCom = _oConfigSettings.GetBoolValue("CopyAddCom", false);
                        // Only a real delivery gets the address copy into the sales order's
                        // address table, the partial-shipment check and a delivery status. Drafts
                        // get a draft-delivery status and copy into the draft tables.
                        if (!isCreateDraft && !isApproveStatus) {
                            ProcessAddressFor945(xmlNodeOrder, oDelNote);
                            CheckPartialShipment(sSoEntry, SAP_TABLE_SALESORDER_DETAIL, TRANSACTION_SALES_ORDER);
                            _ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Info, STATUS_MESSAGE_OK,
                                TransactionMode.Export,
                                TRANSACTION_DELIVERY,
                                newDocEntry.ToString(),
                                newDocNum.ToString()));
                            if (miscCom) {
                                CopyAddressCom(sSoEntry, newDocEntry.ToString(), "DLN12", SAP_TABLE_DELIVERY);
                            }
                        }
                        else {
                            _ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Info,
                                STATUS_MESSAGE_OK,
                                TransactionMode.Export,
                                TRANSACTION_DRAFT_DELIVERY,
                                newDocEntry.ToString(),
                                newDocNum.ToString()));
                            if (miscCom) {
                                CopyAddressCom(sSoEntry, newDocEntry.ToString(), SAP_TABLE_DRAFT_TAX_EXTENSION, SAP_TABLE_DRAFT);
                            }
                        }
                    }

                    // Releases the reference to the business object before the warnings are
                    // written.
                    oDelNote = null;
                    if (!isCreateDraft && !isApproveStatus) {
                        // Warnings collected during the run are written against the same document
                        // type that the response status used.
                        WriteDocWarningMessage(_WarningMessageList, TRANSACTION_DELIVERY, newDocEntry.ToString(), newDocNum.ToString());
                    }
                    else {
                        WriteDocWarningMessage(_WarningMessageList, TRANSACTION_DRAFT_DELIVERY, newDocEntry.ToString(), newDocNum.ToString());
                    }

                    #endregion

                    LogMethodEnded(_sCLASS_NAME, SMETHOD_NAME);
                    return newDocNum;
                }
                throw new Exception(MESSAGE_EMPTY_SALES_ORDER_EXISTS);
            }
            catch (Exception exp) {
                this.LogException(exp);

                // The server-error code is looked for in the message and in the inner exception's
                // message, and each hit increments _iServerErrorTimes.
                if (exp.Message.Contains("0x80010105") || (exp.InnerException != null && exp.InnerException.Message.Contains("0x80010105"))) {
                    _bEnableReprocessServerError = _oConfigSettings.GetBoolValue(FRAMEWORK_PARAM_ENABLE_SERVER_ERROR_RETRY, false, false);
                    var tmpServerErrorRetryTimes = _oConfigSettings.GetValue(FRAMEWORK_PARAM_SERVER_ERROR_RETRY_TIMES, string.Empty, false);
                    if (!string.IsNullOrEmpty(tmpServerErrorRetryTimes)) {
                        // If the retry count setting does not parse, TryParse sets
                        // _iDefaultRoundTimes to 0, so no retry is allowed.
                        int.TryParse(tmpServerErrorRetryTimes, out _iDefaultRoundTimes);
                    }
                    _bServerError = true;
                    _iServerErrorTimes++;
                }
                else {
                    _bServerError = false;
                }

                // With retries enabled and a limit of 3, the first three server errors are
                // rethrown without an error status. From the fourth onward, the error status is
                // also added.
                if (_bEnableReprocessServerError && _bServerError && _iServerErrorTimes > 0 &&
                        _iServerErrorTimes <= _iDefaultRoundTimes) {

                    throw exp;
                }

                // The inner exception's message is preferred for the status because it usually
                // carries the underlying error text.
                if (exp.InnerException != null) {
                    _ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Error, exp.InnerException.Message, TransactionMode.Export));
                }
                else {
                    _ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Error, exp.Message, TransactionMode.Export));
                }
                throw exp;
            }
        }

        /// <summary>
        /// Copies address fields from the sales order into the new document. The header Address and
        /// Address2 go into dlTab, and the address-extension fields from RDR12 go into dlTabCom.
        /// </summary>
        private void CopyAddressCom(string soEntry, string dlEntry, string dlTabCom, string dlTab) {
            const string SMETHOD_NAME = "CopyAddressCom()";
            LogMethodStarted(_sCLASS_NAME, SMETHOD_NAME);
            int iSoEntry;
            int iDlEntry;
            // Both entries must parse as integers. Otherwise nothing is updated, and only the
            // parsed integers are formatted into the SQL.
            if (!int.TryParse(soEntry, out iSoEntry) || !int.TryParse(dlEntry, out iDlEntry)) {
                LogMethodEnded(_sCLASS_NAME, SMETHOD_NAME);
                return;
            }
            // On HANA with a database version starting with "1", the target table is also named in
            // the FROM list.
            string sqlForAddress = @"UPDATE {0} SET [{0}].[Address2] = [ORDR].[Address2], [{0}].[Address] = [ORDR].[Address] FROM [ORDR]" + ((IsHanaDB() && GetSapDbVersion().StartsWith("1")) ? ", [{0}] " : "") + " WHERE [{0}].[DocEntry] = {1} AND [ORDR].[DocEntry] = {2}";
            ExcuteGetValue(string.Format(sqlForAddress, dlTab, iDlEntry, iSoEntry), SMETHOD_NAME);
            //DLN12
            string sqlForAddressCom = @"UPDATE {0}
SET
 [{0}].[StreetS] =[RDR12].[StreetS]
,[{0}].[StreetNoS] =[RDR12].[StreetNoS]
,[{0}].[BlockS] =[RDR12].[BlockS]
,[{0}].[CityS] =[RDR12].[CityS]
,[{0}].[ZipCodeS] =[RDR12].[ZipCodeS]
,[{0}].[CountyS] =[RDR12].[CountyS]
,[{0}].[StateS] =[RDR12].[StateS]
,[{0}].[CountryS] =[RDR12].[CountryS]
,[{0}].[BuildingS] =[RDR12].[BuildingS]
,[{0}].[Address2S] =[RDR12].[Address2S]
,[{0}].[Address3S] =[RDR12].[Address3S]
,[{0}].[StreetB] =[RDR12].[StreetB]
,[{0}].[StreetNoB] =[RDR12].[StreetNoB]
,[{0}].[BlockB] =[RDR12].[BlockB]
,[{0}].[CityB] =[RDR12].[CityB]
,[{0}].[ZipCodeB] =[RDR12].[ZipCodeB]
,[{0}].[CountyB] =[RDR12].[CountyB]
,[{0}].[StateB] =[RDR12].[StateB]
,[{0}].[CountryB] =[RDR12].[CountryB]
,[{0}].[BuildingB] =[RDR12].[BuildingB]
,[{0}].[Address2B] =[RDR12].[Address2B]
,[{0}].[Address3B] =[RDR12].[Address3B]
,[{0}].[GlbLocNumS] =[RDR12].[GlbLocNumS]
,[{0}].[GlbLocNumB] =[RDR12].[GlbLocNumB]
FROM [RDR12]" + ((IsHanaDB() && GetSapDbVersion().StartsWith("1")) ? ", [{0}] " : "") + @"WHERE [{0}].[DocEntry] ={1}
AND [RDR12].[DocEntry] ={2}";
            // The second statement copies the ship-to (S) and bill-to (B) street, city, state,
            // country, building and global location fields from RDR12.
            ExcuteGetValue(string.Format(sqlForAddressCom, dlTabCom, iDlEntry, iSoEntry), SMETHOD_NAME);
            LogMethodEnded(_sCLASS_NAME, SMETHOD_NAME);
        }

        /// <summary>
        /// Copy SlpCode
        /// </summary>
        /// <param name="xmlItems"></param>
        /// <param name="sDocEntry"></param>
        private void CopySlpCode(List<XmlNode> xmlItems, string sDocEntry) {
            // Reads LineNum and SlpCode for every line of the sales order and gives each item with
            // a BaseLine the SalesPersonCode of the line whose LineNum text equals that BaseLine.
            const string SMETHOD_NAME = "CopySlpCode()";
            LogMethodStarted(_sCLASS_NAME, SMETHOD_NAME);
            int iDocEntry;
            // A DocEntry that is not an integer leaves the items unchanged.
            if (!int.TryParse(sDocEntry, out iDocEntry)) {
                LogMethodEnded(_sCLASS_NAME, SMETHOD_NAME);
                return;
            }
            string sqlForSoLine = @"select [LineNum],[SlpCode]
                                from [RDR1]
                                where [DocEntry] = {0}";
            XElement slpList = ExcuteGetXElement(string.Format(sqlForSoLine, iDocEntry), SAP_TABLE_SALESORDER_DETAIL, "CopySlpCode");
            xmlItems.Where(x => x[BSP_FIELD_BASE_LINE] != null).ToList().ForEach(x => {
                // The match is an exact string comparison, so a BaseLine of "05" does not match
                // LineNum "5". When no line matches, or its SlpCode is empty, no SalesPersonCode
                // is added.
                var slp = slpList.Elements().Where(s => s.Element(BSP_FIELD_LINE_NUM).Value.Equals(x[BSP_FIELD_BASE_LINE].InnerText)).Select(s => s.Element(("SlpCode")).Value).FirstOrDefault();
                if (!string.IsNullOrEmpty(slp)) {
                    CreateChildNode(x, "SalesPersonCode", slp);
                }
            });
            LogMethodEnded(_sCLASS_NAME, SMETHOD_NAME);
        }

        private void AddSortPackNum(XmlNode order) {
            const string SMETHOD_NAME = "AddSortPackNum()";
            LogMethodStarted(_sCLASS_NAME, SMETHOD_NAME);
            // Numbers the Pack nodes in document order from 0 and writes that number into every
            // Item below each pack.
            List<XmlNode> pList = order.SelectNodes("descendant::Pack").Cast<XmlNode>().ToList();
            int packNum = 0;
            foreach (XmlNode p in pList) {
                p.SelectNodes("descendant::Item").Cast<XmlNode>().ToList().ForEach(x => {
                    // CreateChildNode reuses an existing element, so an item found under more than
                    // one Pack keeps the number of the last pack visited.
                    CreateChildNode(x, "sortPackNum", packNum.ToString());
                });
                packNum++;
            }
            LogMethodEnded(_sCLASS_NAME, SMETHOD_NAME);
        }

        /// <summary>
        /// Sets the text of the named child, creating the element only when it is missing, and
        /// returns that child.
        /// </summary>
        private XmlNode CreateChildNode(XmlNode node, string name, string value) {
            const string SMETHOD_NAME = "CreateChildNode()";
            LogMethodStarted(_sCLASS_NAME, SMETHOD_NAME);
            XmlNode childNode = node[name];
            if (childNode == null) {
                childNode = node.OwnerDocument.CreateElement(name);
            }

            childNode.InnerText = value;
            // When the child already exists, AppendChild moves it to the end of the node's
            // children rather than duplicating it.
            node.AppendChild(childNode);
            LogMethodEnded(_sCLASS_NAME, SMETHOD_NAME);
            return childNode;
        }

        /// <summary>
        /// Gives each item that has an AttCopyTo element the XML attributes of the first item whose
        /// AttCopyFrom equals that value. For example, an item with AttCopyTo "A" takes the
        /// attributes of the item with AttCopyFrom "A".
        /// </summary>
        private void CopyAttbySaleFather(List<XmlNode> xmlItems) {
            foreach (XmlNode item in xmlItems.Where(i => i["AttCopyTo"] != null).ToArray()) {
                string CopyTo = item["AttCopyTo"].InnerText;
                XmlNode father = xmlItems.Where(i => i["AttCopyFrom"] != null && i["AttCopyFrom"].InnerXml.Equals(CopyTo)).FirstOrDefault();
                if (father != null) {
                    // The item's own attributes are cleared first, so the result is exactly the
                    // father's attribute set. When no father matches, the item is left unchanged.
                    item.Attributes.RemoveAll();
                    XmlAttribute[] appendAtt = new XmlAttribute[father.Attributes.Count];
                    father.Attributes.CopyTo(appendAtt, 0);
                    foreach (XmlAttribute att in appendAtt) {
                        // Each attribute is cloned because an XmlAttribute can belong to only one
                        // element at a time.
                        item.Attributes.Append((XmlAttribute)att.Clone());
                    }
                }
            }
        }

        #endregion

    }
}
