/*
 * Creates stock transfer documents in SAP Business One from an XML request, each based on an open
 * inventory transfer request (OWTQ). The request names its base either by a pick ID, which can
 * cover several transfer requests that the lines select through their DocEntry, or by a header
 * DocNum that resolves to one request. For each base request, CopyDocHeader fills a cloned header
 * with defaults from the request and CheckInventoryTransferLines validates the lines. Header
 * fields, lines, batches, serials and bin allocations are then set on a new StockTransfer, which
 * is added and found again through a GUID. Results go to _ResponseStatusList, and some COM errors
 * can be rethrown for retry, depending on configuration.
 */
namespace Obdalia.Int.Platform.BSPSAPB1
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Xml;
    using System.Xml.Linq;
    using SAPbobsCOM;
    using Obdalia.Int.Platform.BSPPlugin;
    public partial class BSPSAPB1 : BSPBasePlugin
    {
        #region Create Inventory Transfer
        /// <summary>
        /// Checks the request, collects the base entries in lBaseEntry, then adds one stock
        /// transfer per base entry. Any failure ends in the catch block, which always rethrows.
        /// Documents added in earlier iterations are not removed by this method when a later
        /// iteration fails.
        /// </summary>
        private void CreateInventoryTransfer(XmlNode xmlRequest)
        {
            string METHOD_NAME = "CreateInventoryTransfer()";
            LogMethodStarted(_sCLASS_NAME, METHOD_NAME);
            // Overwritten on every iteration, so after the loop they hold only the last created
            // document.
            int iDocEntry = -1;
            int iDocumentNo = -1;
            try
            {
                // XmlNode definitions
                XmlNode xHeader = xmlRequest.SelectSingleNode("//Header");
                XmlNode xToWhs = xmlRequest.SelectSingleNode("//Header/ToWarehouse");
                XmlNode xDocNum = xmlRequest.SelectSingleNode("//Header/DocNum");
                // Collects XML_LINE nodes from anywhere below the request, not only those under
                // Header.
                List<XmlNode> xLines = xmlRequest.SelectNodes("descendant::" + XML_LINE).Cast<XmlNode>().ToList();
                string sToWhsCode = xToWhs == null ? string.Empty : xToWhs.InnerText;
                string sDocNum = xDocNum == null ? string.Empty : xDocNum.InnerText;
                // Header must be present: xHeader is dereferenced here without a null check, so a
                // request without one ends in the catch block.
                string sPickID = xHeader.SelectSingleNode(BSP_FIELD_PICK_ID_NO) == null ? string.Empty : xHeader.SelectSingleNode(BSP_FIELD_PICK_ID_NO).InnerText;
                // A non-empty pick ID switches the whole method to pick mode; otherwise DocNum
                // selects a single request.
                bool isByPickID = !string.IsNullOrEmpty(sPickID);
                List<string> lBaseEntry = new List<string>();
                // addition logic for by Pick ID
                if (string.IsNullOrEmpty(sToWhsCode)) { throw new Exception("ToWarehouse field cannot be empty!"); }
                // DocNum is required only when no pick ID is given.
                if (!isByPickID && string.IsNullOrEmpty(sDocNum)) { throw new Exception("DocNum field cannot be empty!"); }
                // check Pick List first for Pick list logic
                PickLists pt = null;
                if (isByPickID)
                {
                    // In pick mode every line needs a non-empty DocEntry, because lines are later
                    // grouped by it and matched against the pick list's base entries.
                    if (xLines.Where(n => n.SelectSingleNode(BSP_FIELD_DOC_ENTRY) == null || string.IsNullOrEmpty(n.SelectSingleNode(BSP_FIELD_DOC_ENTRY).InnerText)).Count() > 0) { throw new Exception("DocEntry field cannot be empty in each lines!"); }
                    // CheckPickTicket loads the pick list into pt and fills lBaseEntry; pt is used
                    // below for the picked-quantity scan and line checks.
                    if (!CheckPickTicket(ref pt, sPickID, lBaseEntry)) { throw new Exception(string.Format(MESSAGE_PT_NOT_FOUND_ERROR, sPickID)); }
                    if (lBaseEntry.Count == 0) { throw new Exception(string.Format(MESSAGE_ITR_NOT_FOUND_PICID_ERROR, sPickID)); }

                    // Only the status codes Y, P and D pass. An empty status falls back to the
                    // lines of pt, where one line with PickedQuantity above zero is enough.
                    string sPickStatus = GetPickListStatus(sPickID);//ability to create partial Inventory Transfer if partial picked.
                    if (string.IsNullOrEmpty(sPickStatus))
                    {
                        bool bPicked = false;
                        for (int i = 0; i < pt.Lines.Count; i++)
                        {
                            pt.Lines.SetCurrentLine(i);
                            if (pt.Lines.PickedQuantity > 0)
                            {
                                bPicked = true;
                                break;
                            }
                        }
                        if (!bPicked) { throw new Exception(string.Format(MESSAGE_PT_NOT_PICKED_ERROR, sPickID)); }
                    }
                    else if (sPickStatus != "Y" && sPickStatus != "P" && sPickStatus != "D") { throw new Exception(string.Format(MESSAGE_PT_NOT_PICKED_ERROR, sPickID)); }

                    // check Pick List lines and Inventory Transfer Request 
                    List<string> lUniqueDocEntry = xLines.Select(e => { return e.SelectSingleNode(BSP_FIELD_DOC_ENTRY).InnerText; }).Distinct().ToList();
                    List<string> lDataEntryCheck = new List<string>();
                    foreach (string entry in lUniqueDocEntry) { if (!lBaseEntry.Contains(entry)) { lDataEntryCheck.Add(entry); } }
                    if (lDataEntryCheck.Count > 0) { throw new Exception(string.Format(MESSAGE_IT_LINE_ENTRY_MISMATCH_ERROR, string.Join(",", lDataEntryCheck), sPickID)); }
                }
                else
                {// find the Inventory Transfer Request by DocNum
                    // DocNum is parsed as an integer before it is formatted into the query, so a
                    // non-numeric DocNum never reaches SQL and gives the not-found error.
                    string sQuery = "SELECT [DocEntry] FROM [OWTQ] WHERE [DocNum] = {0}";
                    int iQueryDocNum;
                    string sFoundEntry = Int32.TryParse(sDocNum, out iQueryDocNum) ? ExcuteGetValue(string.Format(sQuery, iQueryDocNum), METHOD_NAME) : string.Empty;
                    if (!string.IsNullOrEmpty(sFoundEntry)) { lBaseEntry.Add(sFoundEntry); }
                    else { throw new Exception(string.Format(MESSAGE_ITR_NOT_FOUND_ERROR, sDocNum)); }
                }

                // In DocNum mode this runs once; in pick mode it runs once per base entry from the
                // pick list.
                foreach (string sBaseEntry in lBaseEntry)
                {// by Inventory Transfer Request for PickID or not
                 // var definitions
                    StockTransfer ITDocument = null;
                    StockTransfer cITDocument = null;
                    bool bPartnerLevelConfig = false;
                    bool bLotOverwrite = false;

                    bool bFromBin = false;
                    bool bToBin = false;
                    // Loads the base request into ITDocument; header defaults and line checks read
                    // from it.
                    if (!CheckInventoryTransferRequest(ref ITDocument, sBaseEntry, false))
                    { throw new Exception(string.Format(MESSAGE_ITR_NOT_FOUND_ERROR, sBaseEntry)); }
                    // Added logic for by Pick ID
                    List<XmlNode> lLines = xLines;
                    if (isByPickID)
                    {
                        // Only the lines whose DocEntry equals this base entry. A base entry with
                        // no matching lines is skipped without creating a document.
                        lLines = xLines.Where(n => n.SelectSingleNode(BSP_FIELD_DOC_ENTRY).InnerText == sBaseEntry).ToList();
                        if (lLines.Count() == 0) { continue; }
                    }

                    // First() throws when DocStatus or ShipToCode is absent from the response, so
                    // a missing request fails here.
                    XElement dIntransitInfo = GetITRInfo(sBaseEntry);
                    string sIntransitStatus = dIntransitInfo.Descendants("DocStatus").First().Value;
                    string sShipToCode = dIntransitInfo.Descendants(BSP_FIELD_SHIP_TO_CODE).First().Value;

                    // Only requests with status O are transferred.
                    if (sIntransitStatus != "O")
                    { throw new Exception(string.Format(MESSAGE_ITR_NOT_OPEN_ERROR, ITDocument.DocNum)); }
                    // Configuration is chosen by the ToWarehouse from the request XML, not by the
                    // warehouse that CopyDocHeader copies from the base request.
                    GetPartnerLevelConfigSettings(xToWhs.InnerText, DOCUMENTTYPE_WAREHOUSE_STOCK_TRANSFER_RECEIPT_ADVICE);
                    bPartnerLevelConfig = _oConfigSettings.GetBoolValue(FRAMEWORK_PARAM_PARTNER_LEVEL, false);
                    bLotOverwrite = _oConfigSettings.GetBoolValue(FRAMEWORK_PARAM_LOTOVERWRITE, false);
                    bool bEnableBinAllocation = _oConfigSettings.GetBoolValue("EnableBinAllocation", false);

                    #region Create document
                    // Written into the BSP_FIELD_U_TRC_GUID field so the new document can be found
                    // after Add, which does not return its key.
                    string ssDEKey = System.Guid.NewGuid().ToString();
                    BoObjectTypes oObjType = BoObjectTypes.oStockTransfer;
                    cITDocument = (StockTransfer)_oCompany.GetBusinessObject(oObjType);

                    // The header is cloned because CopyDocHeader edits it: it removes the pick ID
                    // and overwrites the warehouses. The original xHeader must stay unchanged for
                    // the next base entry.
                    XmlNode xReqHeader = xHeader.CloneNode(true);
                    CopyDocHeader(ITDocument, xReqHeader, sShipToCode);
                    LogMessage("Start Process Header");
                    Fields dictObj = this.GetOFields(cITDocument, typeof(IStockTransfer));
                    Dictionary<string, int> oCacheFieldDic = CreateCaheFieldDic(dictObj);
                    foreach (XmlNode child in xReqHeader.ChildNodes)
                    {
                        // The XML name SalesPerson is mapped to the SalesPersonCode field; every
                        // other header child is set under its own name.
                        SetValue(child.Name == "SalesPerson" ? "SalesPersonCode" : child.Name, child.InnerText, cITDocument, typeof(IStockTransfer), dictObj, oCacheFieldDic);
                    }
                    SetValue(BSP_FIELD_U_TRC_GUID, ssDEKey, cITDocument, typeof(IStockTransfer), dictObj, oCacheFieldDic);
                    LogMessage("End ProcessHeader");

                    // Reads the warehouses from the cloned header, which CopyDocHeader has already
                    // set to the base request's values, so bin flags follow the base request.
                    CheckWHS(xReqHeader.SelectSingleNode("FromWarehouse").InnerText, xReqHeader.SelectSingleNode("ToWarehouse").InnerText, ref bFromBin, ref bToBin);
                    // Validation runs before any line is written to cITDocument.
                    CheckInventoryTransferLines(ITDocument, lLines, bLotOverwrite, isByPickID, pt, bFromBin, bToBin);
                    LogMessage("Start Process Line");
                    foreach (XmlNode xLine in lLines)
                    {
                        // SetValue, batches, serials and bins all write to the current line;
                        // Lines.Add then appends the next line, so this order must be kept.
                        Fields oLineFields = this.GetOFields(cITDocument.Lines, typeof(IStockTransfer_Lines));
                        if (oCacheFieldDic == null)
                        {
                            oCacheFieldDic = CreateCaheFieldDic(dictObj);
                        }
                        foreach (XmlNode child in xLine.ChildNodes)
                        {
                            SetValue(child.Name, child.InnerText, cITDocument.Lines, typeof(IStockTransfer_Lines), oLineFields, oCacheFieldDic);
                        }
                        ProcessBatchSerials(xLine, cITDocument);
                        ProcessLineBinAllocation(xLine, cITDocument);
                        cITDocument.Lines.Add();
                        releaseCOMObj(dictObj);
                    }
                    LogMessage("End Process Line");

                    bool bLotUpdateFlag = false;
                    // When _dicITRLotsUpdate has entries, UpdateITRLots is called with false
                    // before Add. If Add fails, it is called again with true before the error is
                    // thrown.
                    if (_dicITRLotsUpdate != null && _dicITRLotsUpdate.Keys.Count > 0)
                    {
                        UpdateITRLots(ITDocument, false);
                        bLotUpdateFlag = true;
                    }
                    // Add returns nonzero on failure; the company's last error message becomes the
                    // exception text.
                    if (cITDocument.Add() != 0)
                    {
                        int iLastError = 0;
                        string sMessage = string.Empty;
                        _oCompany.GetLastError(out iLastError, out sMessage);
                        if (bLotUpdateFlag)
                        {
                            UpdateITRLots(ITDocument, true);
                        }
                        ITDocument = null;
                        cITDocument = null;
                        throw new Exception(sMessage);
                    }
                    ITDocument = null;// for partial Pick
                    #endregion // End Create Document

                    #region Generate Document Number
                    // Finds the new DocEntry in OWTR by the GUID, then reloads the document to
                    // read its DocNum.
                    iDocEntry = Int32.Parse(GetDocEntryByGUID(ssDEKey, "OWTR"));
                    cITDocument.GetByKey(iDocEntry);
                    iDocumentNo = cITDocument.DocNum;
                    cITDocument = null;
                    WriteDocWarningMessage(_WarningMessageList, DOCUMENTTYPE_WAREHOUSE_STOCK_TRANSFER_RECEIPT_ADVICE, iDocEntry.ToString(), iDocumentNo.ToString());
                    // One Info status is added for each created document.
                    _ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Info, STATUS_MESSAGE_OK, TransactionMode.Export, DOCUMENTTYPE_WAREHOUSE_STOCK_TRANSFER_RECEIPT_ADVICE, iDocEntry.ToString(), iDocumentNo.ToString()));
                    #endregion
                }
                pt = null;
            }
            catch (Exception ex)
            {
                // Exceptions whose message, or inner message, contains this code increment the
                // persistent _iServerErrorTimes counter and set _bServerError; any other exception
                // clears the flag.
                LogException(ex);
                // capture the error response
                if (ex.Message.Contains("0x80010105") 
                    || (ex.InnerException != null && ex.InnerException.Message.Contains("0x80010105")) )
                {
                    _bEnableReprocessServerError = _oConfigSettings.GetBoolValue(FRAMEWORK_PARAM_ENABLE_SERVER_ERROR_RETRY, false, false);

                    string sServerErrorRetryTimes = _oConfigSettings.GetValue(FRAMEWORK_PARAM_SERVER_ERROR_RETRY_TIMES, string.Empty, false);

                    if (!string.IsNullOrEmpty(sServerErrorRetryTimes))
                        Int32.TryParse(sServerErrorRetryTimes, out _iDefaultRoundTimes);

                    ++_iServerErrorTimes;
                    _bServerError = true;                    
                }
                else
                {
                    _bServerError = false;
                }
                
                // Retry path: the exception is rethrown without adding an error status. With retry
                // times 3, occurrences 1 to 3 are rethrown bare, and the 4th also records an error
                // status.
                if (_bEnableReprocessServerError && _bServerError && _iServerErrorTimes > 0 && _iServerErrorTimes <= _iDefaultRoundTimes)
                {
                    throw ex;
                }                               

                // The inner exception's message is preferred for the error status when one exists.
                if (ex.InnerException != null)
                    _ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Error, ex.InnerException.Message, TransactionMode.Export));
                else
                    _ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Error, ex.Message, TransactionMode.Export));
                throw ex;
            }
            LogMethodEnded(_sCLASS_NAME, METHOD_NAME);
        }
        /// <summary>
        /// Fills the cloned header from the base request. Partner fields are copied only when
        /// CardCode is missing or empty, and then only into nodes that are missing or empty.
        /// FromWarehouse is always set to the request's value, created if absent; ToWarehouse is
        /// overwritten only when the node exists. SalesPerson, PriceList and ContactPerson pass an
        /// existing value through a lookup, keep a non-empty result and otherwise use the request's
        /// value. When the node is absent, it is created with the request's value.
        /// </summary>
        private void CopyDocHeader(StockTransfer ITRDocument, XmlNode xHeader, string sShipToCode)
        {
            string METHOD_NAME = "CopyDocHeader()";
            LogMethodStarted(_sCLASS_NAME, METHOD_NAME);
            List<string> fields = new List<string>();
            fields.Add("FromWarehouse");
            fields.Add("ToWarehouse");
            fields.Add("SalesPerson");
            fields.Add("PriceList");
            fields.Add("ContactPerson");

            XmlNode xCardCode = xHeader.SelectSingleNode(BSP_FIELD_CARD_CODE);
            XmlNode xPickIDNo = xHeader.SelectSingleNode(BSP_FIELD_PICK_ID_NO);
            // copy values only when xml node is missing or empty
            if (xCardCode == null || string.IsNullOrEmpty(xCardCode.InnerText))
            {
                CopyValue(ITRDocument.CardCode, xHeader, BSP_FIELD_CARD_CODE);
                CopyValue(ITRDocument.CardName, xHeader, "CardName");
                CopyValue(ITRDocument.Address, xHeader, "Address");
                // When ContactPerson is created here, the loop below also runs it through the
                // contact lookup, because the node then exists.
                CopyValue(ITRDocument.ContactPerson.ToString(), xHeader, "ContactPerson");
                CopyValue(sShipToCode, xHeader, BSP_FIELD_SHIP_TO_CODE);
            }
            // Every header child is later passed to SetValue, so the pick ID is removed to keep it
            // off the document.
            if (xPickIDNo != null) { xHeader.RemoveChild(xPickIDNo); }

            foreach (string field in fields)
            {
                XmlNode node = xHeader.SelectSingleNode(field);
                if (field == "ToWarehouse" && node != null)
                {
                    node.InnerText = ITRDocument.ToWarehouse;
                }
                else if (field == "FromWarehouse")
                {
                    if (node != null) { node.InnerText = ITRDocument.FromWarehouse; }
                    else
                    {
                        XmlNode newNode = xHeader.OwnerDocument.CreateNode(XmlNodeType.Element, field, null);
                        newNode.InnerText = ITRDocument.FromWarehouse;
                        xHeader.AppendChild(newNode);
                    }
                }
                else if (field == "SalesPerson")
                {// convert SlpCode to SlpName
                    if (node != null)
                    {
                        // An empty lookup result falls back to the base request's SalesPersonCode.
                        string sSlpCode = GetSalesPersonNameOrCode("SlpName", "SlpCode", node.InnerText);
                        node.InnerText = !string.IsNullOrEmpty(sSlpCode) ? sSlpCode : ITRDocument.SalesPersonCode.ToString();
                    }
                    else
                    {
                        XmlNode newNode = xHeader.OwnerDocument.CreateNode(XmlNodeType.Element, field, null);
                        newNode.InnerText = ITRDocument.SalesPersonCode.ToString();
                        xHeader.AppendChild(newNode);
                    }
                }
                else if (field == "PriceList")
                {// convert ListNum to ListName
                    if (node != null)
                    {
                        // An empty lookup result falls back to the base request's PriceList.
                        string sListNum = GetPriceListNameOrCode("ListName", "ListNum", node.InnerText);
                        node.InnerText = !string.IsNullOrEmpty(sListNum) ? sListNum : ITRDocument.PriceList.ToString();
                    }
                    else
                    {
                        XmlNode newNode = xHeader.OwnerDocument.CreateNode(XmlNodeType.Element, field, null);
                        newNode.InnerText = ITRDocument.PriceList.ToString();
                        xHeader.AppendChild(newNode);
                    }
                }
                else if (field == "ContactPerson")
                {// convert CntctCode to Name
                    if (node != null)
                    {
                        // An empty lookup result falls back to the base request's ContactPerson.
                        string sCntctCode = GetContactPersonNameOrCode("Name", "CntctCode", node.InnerText);
                        node.InnerText = !string.IsNullOrEmpty(sCntctCode) ? sCntctCode : ITRDocument.ContactPerson.ToString();
                    }
                    else
                    {
                        XmlNode newNode = xHeader.OwnerDocument.CreateNode(XmlNodeType.Element, field, null);
                        newNode.InnerText = ITRDocument.ContactPerson.ToString();
                        xHeader.AppendChild(newNode);
                    }
                }
            }
            LogMethodEnded(_sCLASS_NAME, METHOD_NAME);
        }
        /// <summary>
        /// Writes sValue only when the node is missing or has empty text, and only when sValue is
        /// non-empty. For example, an existing &lt;Address/&gt; with an address of "X" becomes
        /// &lt;Address&gt;X&lt;/Address&gt;, while a non-empty Address is left as it is.
        /// </summary>
        private void CopyValue(string sValue, XmlNode xHeader, string fieldName)
        {
            string METHOD_NAME = "CopyValue()";
            LogMethodStarted(_sCLASS_NAME, METHOD_NAME);
            XmlNode node = xHeader.SelectSingleNode(fieldName);
            if (node == null || string.IsNullOrEmpty(node.InnerText))
            {
                if (!string.IsNullOrEmpty(sValue))
                {
                    if (node != null)
                    {
                        node.InnerText = sValue;
                    }
                    else
                    {
                        XmlNode newNode = xHeader.OwnerDocument.CreateNode(XmlNodeType.Element, fieldName, null);
                        newNode.InnerText = sValue;
                        xHeader.AppendChild(newNode);
                    }
                }
            }
            LogMethodEnded(_sCLASS_NAME, METHOD_NAME);
        }
        /// <summary>
        /// Returns the pick list's Status, or an empty string when the response has no
        /// RESPONSE_STATUS_ATTRIBUTE element. The caller treats empty as a cue to inspect picked
        /// quantities.
        /// </summary>
        private string GetPickListStatus(string sPickID)
        {
            string METHOD_NAME = "GetPickListStatus()";
            LogMethodStarted(_sCLASS_NAME, METHOD_NAME);
            string status = string.Empty;
            // Single quotes in the ID are doubled so the value stays inside the SQL string
            // literal.
            string query = "select [Status] from [OPKL] where [AbsEntry] = '" + (sPickID ?? string.Empty).Replace("'", "''") + "'";
            XElement response = ExcuteGetXElement(query, "OPKL", "GetPickListStatus");
            if (response != null && response.Descendants(RESPONSE_STATUS_ATTRIBUTE).FirstOrDefault() != null)
            {
                status = response.Descendants(RESPONSE_STATUS_ATTRIBUTE).First().Value;
            }
            LogMethodEnded(_sCLASS_NAME, METHOD_NAME);
            return status;
        }
        /// <summary>
        /// Returns the DocStatus and ShipToCode of a transfer request as an XElement. The caller
        /// reads both with First(), so both must be present.
        /// </summary>
        private XElement GetITRInfo(string sDocEntry)
        {
            string METHOD_NAME = "GetShipToCodeFromITR()";
            LogMethodStarted(_sCLASS_NAME, METHOD_NAME);
            string query = "select [DocStatus], [ShipToCode] from [OWTQ] where [DocEntry] = '" + (sDocEntry ?? string.Empty).Replace("'", "''") + "'";
            XElement response = ExcuteGetXElement(query, SAP_TABLE_INVENTORY_TRANSFER, "GetITRInfo");
            LogMethodEnded(_sCLASS_NAME, METHOD_NAME);
            return response;
        }
        #endregion //Create Inventory Transfer
        /// <summary>
        /// Each XML_BIN_ALLOCATION node becomes one bin allocation on the current line of
        /// oITDocument. Its children are set as fields, then Add appends the allocation. It must
        /// run before Lines.Add moves to the next line.
        /// </summary>
        private void ProcessLineBinAllocation(XmlNode xLine, StockTransfer oITDocument)
        {
            string METHOD_NAME = "ProcessLineBinAllocation()";
            LogMethodStarted(_sCLASS_NAME, METHOD_NAME);
            List<XmlNode> binAllocations = xLine.SelectNodes(XML_BIN_ALLOCATION).Cast<XmlNode>().ToList();
            foreach (XmlNode binAllocation in binAllocations)
            {
                foreach (XmlNode child in binAllocation.ChildNodes)
                {
                    SetValue(child.Name, child.InnerText, oITDocument.Lines.BinAllocations, typeof(IStockTransferLinesBinAllocations));
                }
                oITDocument.Lines.BinAllocations.Add();
            }
            LogMethodEnded(_sCLASS_NAME, METHOD_NAME);
        }
        /// <summary>
        /// A lot node counts as a batch when it has a BSP_FIELD_BATCH_NUMBER child; otherwise all
        /// its children are set on a serial number entry. Each lot node ends with one Add on the
        /// matching collection of the current line.
        /// </summary>
        private void ProcessBatchSerials(XmlNode xLine, StockTransfer oITDocument)
        {
            string METHOD_NAME = "ProcessBatchSerials()";
            LogMethodStarted(_sCLASS_NAME, METHOD_NAME);
            List<XmlNode> lotNumbers = xLine.SelectNodes(XML_LOT).Cast<XmlNode>().ToList();
            foreach (XmlNode lotNumber in lotNumbers)
            {
                bool isBatch = false;
                if (lotNumber.SelectSingleNode(BSP_FIELD_BATCH_NUMBER) != null)
                    isBatch = true;
                foreach (XmlNode child in lotNumber.ChildNodes)
                {
                    if (isBatch)
                    {
                        SetValue(child.Name, child.InnerText, oITDocument.Lines.BatchNumbers, typeof(IBatchNumbers));
                    }
                    else
                    {
                        SetValue(child.Name, child.InnerText, oITDocument.Lines.SerialNumbers, typeof(ISerialNumbers));
                    }
                }

                if (isBatch)
                {
                    oITDocument.Lines.BatchNumbers.Add();
                }
                else
                {
                    oITDocument.Lines.SerialNumbers.Add();
                }
            }
            LogMethodEnded(_sCLASS_NAME, METHOD_NAME);
        }
        /// <summary>
        /// Loads every warehouse with its BinActivat flag, then looks up the two codes. A flag is
        /// set only when a non-empty value is found, so an unknown code leaves the caller's value,
        /// which is false in CreateInventoryTransfer. For example, a value of N gives false and Y
        /// gives true.
        /// </summary>
        private void CheckWHS(string fromCode, string toCode, ref bool bFromBin, ref bool bToBin)
        {
            string METHOD_NAME = "CheckWHS()";
            LogMethodStarted(_sCLASS_NAME, METHOD_NAME);
            string query = string.Format(SQL_SELECT_STRING, "[WhsCode], [BinActivat]", "[OWHS]", string.Empty);
            DataTable dtWHS = ExcuteDataTable(query, METHOD_NAME);
            // SingleOrDefault throws if the same code appears twice in the result and returns null
            // when none matches.
            string sBinActive = dtWHS.AsEnumerable().Where(WH => WH.Field<string>(BSP_FIELD_WHS_CODE) == fromCode).Select(WH => WH.Field<string>("BinActivat")).SingleOrDefault();
            if (!string.IsNullOrEmpty(sBinActive))
            {
                bFromBin = sBinActive == "Y" ? true : false;
            }
            sBinActive = dtWHS.AsEnumerable().Where(WH => WH.Field<string>(BSP_FIELD_WHS_CODE) == toCode).Select(WH => WH.Field<string>("BinActivat")).SingleOrDefault();
            if (!string.IsNullOrEmpty(sBinActive))
            {
                bToBin = sBinActive == "Y" ? true : false;
            }
            LogMethodEnded(_sCLASS_NAME, METHOD_NAME);
        }
    }
}
