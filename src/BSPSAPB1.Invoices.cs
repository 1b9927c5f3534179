/*
 * Builds SAP Business One A/P and A/R invoice documents from an incoming XML request through the
 * DI API company object, with helpers for a customer lookup, splitting a shipment request by
 * customer, pruning XML nodes and mapping account IDs to GL codes. Both create methods read the
 * header and lines and load partner-level settings. They resolve base orders through
 * CheckOrderNumber and prune line fields by document type. They then fill one Documents object via
 * ProcessHeader, ProcessLines, ProcessLot and the expense helpers, and call Add. A GUID passed to
 * ProcessHeader is later used to find the new DocEntry in OPCH or OINV, after which DocNum is read
 * and an info status is recorded. Failures are logged and counted against shared server-error
 * retry fields. Each failure is recorded as an error status unless a retry is still allowed, then
 * rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Xml;
using SAPbobsCOM;
using Obdalia.Int.Platform.BSPPlugin;

namespace Obdalia.Int.Platform.BSPSAPB1
{
    /// <summary>
    /// BSPSAPB1 Integration Framework Plugin
    /// </summary>
    public partial class BSPSAPB1 : BSPBasePlugin
    {
        #region private methods

        /// <summary>
        /// Check Customer is exist
        /// </summary>
        /// <returns></returns>
        private bool CheckCustomerExist(string sCustName, string sPsw = null)
        {
            const string sMETHOD_NAME = "CheckCustomerExist()";
            LogMethodStarted(_sCLASS_NAME, sMETHOD_NAME);

            bool bHasRows = false;

            // The recordset is requested from the company object as a DI API business object and
            // filled by ExecuteRecordset.
            Recordset oRs = _oCompany.GetBusinessObject(BoObjectTypes.BoRecordset) as Recordset;

            // The password clause, and with it the {1} placeholder, is added only when a password
            // is supplied, so the argument count given to Format always matches the placeholders.
            string sQuery = "select [CardCode] from [OCRD] where [CardName] = '{0}'";
            if (!string.IsNullOrEmpty(sPsw))
            {
                sQuery += " and [Password] = '{1}'";
            }
            // Both values pass through CheckNameforSQL before they are placed inside the quoted
            // literals.
            sQuery = string.IsNullOrEmpty(sPsw) ? string.Format(sQuery, CheckNameforSQL(sCustName)) :
                                                  string.Format(sQuery, CheckNameforSQL(sCustName), CheckNameforSQL(sPsw));
            // When the query fails or returns no rows, the method returns false and leaves
            // _sCardCode as it was.
            if (ExecuteRecordset(ref oRs, sQuery, sMETHOD_NAME))
            {
                if (oRs.RecordCount != 0)
                {
                    // Only the first row's CardCode is kept, in the shared field _sCardCode, which
                    // callers read after a true result; if several partners share the name, the
                    // first returned row wins.
                    _sCardCode = oRs.Fields.Item(0).Value.ToString().Trim();
                    bHasRows = true;
                }
            }
            oRs = null;

            LogMethodEnded(_sCLASS_NAME, sMETHOD_NAME);

            return bHasRows;
        }

        /// <summary>
        /// Splits the shipment request into one request per customer.
        /// </summary>
        /// <param name="xmlRequest"></param>
        private XmlNode[] Spilt945ByCustomer(XmlNode xmlRequest)
        {
            // get all the cardcode
            var xmlnodes = from XmlNode p in xmlRequest.SelectNodes("//CardCode") select p.InnerXml;
            // Distinct card codes in document order; for orders with codes C1, C2, C1 this yields
            // ["C1", "C2"], so the request is split into two.
            string[] custs = xmlnodes.Distinct().ToArray<string>();
            XmlNode[] allXmlNodes = null;
            // we need to spilit soon.
            if (custs.Length > 1)
            {
                // Splitting happens only for two or more distinct codes; with one code, or none,
                // the method returns null, which callers must read as "no split needed".
                allXmlNodes = new XmlNode[custs.Length];
                // The template is a copy of the whole request with every Order removed, so each
                // per-customer copy starts with header data and no orders.
                XmlNode clonenode = xmlRequest.Clone();
                foreach (XmlNode node in clonenode.SelectNodes("//Order"))
                {
                    node.ParentNode.RemoveChild(node);
                }
                for (int i = 0; i < custs.Length; i++)
                {
                    // Each customer gets its own fresh clone of the template, so orders added for
                    // one customer never appear in another's copy.
                    XmlNode _node = clonenode.Clone();
                    // Orders are matched on their CardCode child, with the code inserted into the
                    // XPath as a single-quoted literal.
                    foreach (XmlNode node in xmlRequest.SelectNodes("//Order[CardCode  = '" + custs[i] + "']"))
                    {
                        // Matching orders are appended under the copy's Shipment element, so the
                        // copy's Shipment must exist for this to succeed.
                        _node.SelectSingleNode("//Shipment").AppendChild(node);
                    }
                    allXmlNodes[i] = _node;
                }
                return allXmlNodes;
            }
            return null;
        }

        /// <summary>
        /// Create an Account Payable Invoices document based on the XML file received.
        /// </summary>
        /// <param name="xmlRequest">Input XML document.</param>
        /// <param name="sTransactionType">Transaction type (810 or 880).</param>
        private void CreateAPInvoice(XmlNode xmlRequest, string sTransactionType)
        {
            const string sMETHOD_NAME = "CreateAPInvoice()";

            int iDocNumber = -1;
            int iDocEntry = -1;

            LogMethodStarted(_sCLASS_NAME, sMETHOD_NAME);

            try
            {

                // The header is the first matching element; lines are every XML_LINE element and
                // lots every Lot descendant anywhere in the request.
                XmlNode xmlHeader = xmlRequest.SelectSingleNode(string.Format("//{0}", XML_HEADER));
                List<XmlNode> xmlLines = xmlRequest.SelectNodes(string.Format("//{0}", XML_LINE)).Cast<XmlNode>().ToList();
                List<XmlNode> xmlLots = xmlRequest.SelectNodes("descendant::Lot").Cast<XmlNode>().ToList();
                // Partner-level settings for the header CardCode must be loaded before any config
                // read below, because those reads take bUsePartnerLevelSettings.
                GetPartnerLevelConfigSettings(xmlHeader[BSP_FIELD_CARD_CODE].InnerText, "Invoice");
                bool bUsePartnerLevelSettings = _oConfigSettings.GetBoolValue(FRAMEWORK_PARAM_PARTNER_LEVEL, false);
                // DocNum is optional; an absent or empty element leaves it blank, which means the
                // invoice is not tied to a purchase order by number.
                string sDocNum = "";
                if (xmlHeader.SelectSingleNode(BSP_FIELD_DOC_NUM) != null)
                {
                    sDocNum = xmlHeader.SelectSingleNode(BSP_FIELD_DOC_NUM).InnerXml;
                }
                bool isDocNumBlank = string.IsNullOrEmpty(sDocNum);
                string sOrderDocEntry = "";
                bool bIsPoGrpoInv = false;
                // Only an APflow value exactly equal to "PO/GRPO/Inv" selects the PO/GRPO/invoice
                // flow.
                bool bIsPOInvFlow = _oConfigSettings.GetValue("APflow", "", bUsePartnerLevelSettings).Equals("PO/GRPO/Inv");
                if (bIsPOInvFlow)
                {
                    // In that flow the purchase order is resolved first, updating sDocNum and
                    // sOrderDocEntry by reference; the item and GRPO checks then use the resolved
                    // values, and bIsPoGrpoInv stays false.
                    CheckOrderNumber(ref sDocNum, ref sOrderDocEntry, SAP_TABLE_PURCHASEORDER, true, null);
                    CheckAllItemsCode(xmlLines, "Invoice", sOrderDocEntry, bUsePartnerLevelSettings, null, null);
                    CheckItemGRPO(sDocNum, xmlLines);
                }
                else if (!isDocNumBlank)
                {
                    // Outside that flow a given DocNum is also looked up, and the lookup result
                    // sets bIsPoGrpoInv.
                    bIsPoGrpoInv = CheckOrderNumber(ref sDocNum, ref sOrderDocEntry, SAP_TABLE_PURCHASEORDER, true, null);
                }

                Documents oDocument = _oCompany.GetBusinessObject(BoObjectTypes.oPurchaseInvoices) as Documents;

                bool bDocTypeService = false;
                // Only a DocType text exactly equal to "Service" makes a service document;
                // anything else is an item document.
                if (xmlHeader.SelectSingleNode("DocType") != null && xmlHeader["DocType"].InnerText.Equals("Service"))
                {
                    bDocTypeService = true;
                    oDocument.DocType = BoDocumentTypes.dDocument_Service;

                    if (xmlRequest.SelectSingleNode("//Line/AccountCode") != null)
                    {
                        foreach (XmlNode node in xmlRequest.SelectNodes("//Line/AccountCode"))
                        {
                            // Dashes are stripped before the lookup, so "4000-10" is searched as
                            // ActId "400010" and the node is replaced with the AcctCode found; an
                            // unknown account aborts before Add.
                            string sGLAccT = QueryGLAccount(node.InnerText.Replace("-", ""));
                            if (string.IsNullOrEmpty(sGLAccT))
                            {
                                throw new Exception("AccountCode doesn't exsit!");
                            }
                            node.InnerText = sGLAccT;
                        }
                    }
                    // Service lines carry no ItemCode or Quantity, so those nodes are removed;
                    // item documents lose AccountCode instead.
                    RemoveChildrenNode(xmlRequest, "//Line/ItemCode");
                    RemoveChildrenNode(xmlRequest, "//Line/Quantity");
                }
                else
                {
                    RemoveChildrenNode(xmlRequest, "//Line/AccountCode");
                }
                if (!isDocNumBlank)
                {
                    // When a DocNum is given, UnitPrice nodes are removed so ProcessLines never
                    // receives prices from the XML.
                    RemoveChildrenNode(xmlRequest, "//Line/UnitPrice");
                }

                // The same GUID is handed to ProcessHeader and later to GetDocEntryByGUID, which
                // is how the new document's entry is found after Add.
                string sGuid = Guid.NewGuid().ToString();
                ProcessHeader(xmlHeader, oDocument, "Invoice", null, sGuid);
                if (bIsPoGrpoInv || isDocNumBlank)
                {
                    ProcessLines(xmlHeader, xmlLines, oDocument, "Invoice", bUsePartnerLevelSettings, sOrderDocEntry, "",
                             bDocTypeService, bIsPOInvFlow, isCreateSapAsn: false, isRecieptDocument: false, isInvoiceDocument: false, shipDetail: null);
                }
                else
                {
                    ProcessLines(xmlHeader, xmlLines, oDocument, "Invoice", bUsePartnerLevelSettings, sOrderDocEntry, "",
                             bDocTypeService, bIsPOInvFlow, isCreateSapAsn: false, isRecieptDocument: false, isInvoiceDocument: false, shipDetail: null);
                }
                // Lots and the additional-expense lines are processed only outside the PO/GRPO/Inv
                // flow, and expenses only when a purchase order entry was resolved.
                var isCreateLotBatchNumbers = true;
                if (!bIsPOInvFlow)
                {
                    ProcessLot(xmlRequest, xmlLots, oDocument, "Invoice", isCreateLotBatchNumbers, sOrderDocEntry);
                    //Processes Additional Expenses 

                    if (!string.IsNullOrEmpty(sOrderDocEntry))
                    {
                        ProcessExpensesLineInvoice(oDocument, sOrderDocEntry, "Invoice");
                    }
                }

                // Add returns non-zero on failure; the message from GetLastError becomes the
                // exception text handled by the catch block.
                if (oDocument.Add() != 0)
                {
                    int errorCode = 0;
                    string strError = string.Empty;
                    _oCompany.GetLastError(out errorCode, out strError);
                    string lastError = _oCompany.GetLastErrorDescription();
                    throw new Exception(strError);
                }

                // int.Parse throws if the GUID lookup does not return a number.
                iDocEntry = int.Parse(GetDocEntryByGUID(sGuid, "OPCH"));
                // The document is reloaded by key because DocNum, the number reported back,
                // differs from DocEntry.
                oDocument.GetByKey(iDocEntry);
                iDocNumber = oDocument.DocNum;
                oDocument = null;
                
                // Warnings and the OK status both carry the entry and the number of the new
                // document.
                WriteDocWarningMessage(_WarningMessageList, "Invoice", iDocEntry.ToString(), iDocNumber.ToString());

                _ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Info, STATUS_MESSAGE_OK, TransactionMode.Export,
                                                           "Invoice", iDocEntry.ToString(), iDocNumber.ToString()));

            }
            catch (Exception ex)
            {
                LogException(ex);

                // An error code 0x80010105 in the message or the inner message marks a server
                // error; the retry settings are reread on every such error and the shared counter
                // grows by one.
                if (ex.Message.Contains("0x80010105") || (ex.InnerException != null && ex.InnerException.Message.Contains("0x80010105")))
                {
                    _bEnableReprocessServerError = _oConfigSettings.GetBoolValue(FRAMEWORK_PARAM_ENABLE_SERVER_ERROR_RETRY, false, bDoNotThrowException: false);
                    string strRetryTimes = _oConfigSettings.GetValue(FRAMEWORK_PARAM_SERVER_ERROR_RETRY_TIMES, string.Empty, bDoNotThrowException: false);

                    if (!string.IsNullOrEmpty(strRetryTimes))
                    {
                        // If the configured value is not a number, TryParse sets
                        // _iDefaultRoundTimes to 0, which allows no retries.
                        int.TryParse(strRetryTimes, out _iDefaultRoundTimes);
                    }

                    _bServerError = true;
                    _iServerErrorTimes += 1;
                }
                else
                {
                    // Other errors clear the server-error flag but leave the counter unchanged.
                    _bServerError = false;
                }

                // While the count is within the limit the exception is rethrown without an error
                // status; with a limit of 3, the first three server errors rethrow directly and
                // the fourth is also recorded as an error.
                if (_bEnableReprocessServerError == true && _bServerError == true && _iServerErrorTimes > 0 && _iServerErrorTimes <= _iDefaultRoundTimes)
                {
                    throw ex;
                }

                // The inner exception's message is preferred for the status because it is usually
                // the more specific one.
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

            // Reached only on success, since every catch path rethrows.
            LogMethodEnded(_sCLASS_NAME, sMETHOD_NAME);
        }

        /// <summary>
        /// Create an A/R Invoices document based on the XML file received.
        /// </summary>
        /// <param name="xmlRequest">Input XML document.</param>
        /// <param name="sTransactionType">Transaction type (810 or 880).</param>
        private void CreateARInvoice(XmlNode xmlRequest, string sTransactionType)
        {
            const string sMETHOD_NAME = "CreateARInvoice()";

            int iDocNumber = -1;
            int iDocEntry = -1;

            LogMethodStarted(_sCLASS_NAME, sMETHOD_NAME);

            try
            {

                XmlNode xmlHeader = xmlRequest.SelectSingleNode(string.Format("//{0}", XML_HEADER));
                List<XmlNode> xmlLines = xmlRequest.SelectNodes(string.Format("//{0}", XML_LINE)).Cast<XmlNode>().ToList();

                // Lines are grouped by the DocEntry of their base sales order; the key "" means
                // lines with no base order.
                Dictionary<string, List<XmlNode>> xmlDocLines = new Dictionary<string, List<XmlNode>>();

                // Distinct BaseEntry and BaseRef values across all lines decide which of the three
                // grouping modes below is used.
                List<string> lstBaseEntries = xmlRequest.SelectNodes(string.Format("//{0}", BSP_FIELD_BASE_ENTRY)).Cast<XmlNode>()
                                                .Select(e => e.InnerText).Distinct().ToList();
                List<string> lstSapBaseRef = xmlRequest.SelectNodes(string.Format("//{0}", "BaseRef")).Cast<XmlNode>()
                                                .Select(e => e.InnerText).Distinct().ToList();

                string sRtnAsnType = string.Empty;
                // The ASN type comes from the U_TRC_ASNT header field, or empty when it is absent,
                // and CheckAsnType must accept it.
                string asnType = xmlHeader[BSP_FIELD_U_TRC_ASNT] != null ? xmlHeader[BSP_FIELD_U_TRC_ASNT].InnerText : string.Empty;
                bool isShippingReceipt = false;
                if (!CheckAsnType(asnType, ref sRtnAsnType))
                {
                    throw new Exception(string.Format(MESSAGE_INVALID_ASN_TYPE_EXPORT, asnType));
                }
                // The normalized type is written back as its last space-separated word, so a
                // result ending in "NoASN" becomes "No ASN".
                xmlHeader[BSP_FIELD_U_TRC_ASNT].InnerText = sRtnAsnType.Split(' ').Last() == "NoASN" ? "No ASN" : sRtnAsnType.Split(' ').Last();

                // Partner-level settings are loaded here, after ASN validation and before any
                // setting below is read.
                GetPartnerLevelConfigSettings(xmlHeader[BSP_FIELD_CARD_CODE].InnerText, DOCUMENTTYPE_AR_INVOICE);
                bool bUsePartnerLevelSettings = _oConfigSettings.GetBoolValue(FRAMEWORK_PARAM_PARTNER_LEVEL, false);

                // BaseEntry values take precedence over BaseRef values, and header DocNum is used
                // only when neither appears.
                if (lstBaseEntries != null && lstBaseEntries.Count > 0)
                {
                    // Once any line has a BaseEntry, every line must have one.
                    xmlLines.ForEach(e =>
                    {
                        XmlNode baseEntry = e.SelectSingleNode(BSP_FIELD_BASE_ENTRY);
                        if (baseEntry == null || string.IsNullOrEmpty(baseEntry.InnerText))
                        {
                            throw new Exception("BaseEntry is required for every line.");
                        }
                    });

                    // Each distinct entry is checked against sales orders; a copy of the value is
                    // passed by reference, so the list itself is not changed.
                    lstBaseEntries.ForEach(e =>
                    {
                        string sDocNum = string.Empty;
                        string sOrderDocEnty = e;
                        CheckOrderNumber(ref sDocNum, ref sOrderDocEnty, SAP_TABLE_SALESORDER, false, null);
                    });

                    // More than one distinct base order marks the invoice as a shipping receipt,
                    // which is passed on to ProcessExpensesARInvoice.
                    if (lstBaseEntries.Count > 1)
                    {
                        isShippingReceipt = true;
                    }

                    // Lines are grouped by BaseEntry text; lines with entries 10, 10 and 12 give
                    // {"10": [first, second], "12": [third]}.
                    xmlLines.ForEach(e =>
                    {
                        XmlNode baseEntry = e.SelectSingleNode(BSP_FIELD_BASE_ENTRY);
                        if (baseEntry != null && !string.IsNullOrEmpty(baseEntry.InnerText))
                        {
                            if (xmlDocLines.Keys.Contains(baseEntry.InnerText))
                            {
                                xmlDocLines[baseEntry.InnerText].Add(e);
                            }
                            else
                            {
                                xmlDocLines.Add(baseEntry.InnerText, new List<XmlNode>() { e });
                            }
                        }
                    });
                }
                else if (lstSapBaseRef != null && lstSapBaseRef.Count > 0)
                {
                    // Once any line has a BaseRef, every line must have one.
                    xmlLines.ForEach(e =>
                    {
                        XmlNode baseRef = e.SelectSingleNode("BaseRef");
                        if (baseRef == null || string.IsNullOrEmpty(baseRef.InnerText))
                        {
                            throw new Exception("BaseRef is required for every line.");
                        }
                    });

                    Dictionary<string, string> dicDocKeys = new Dictionary<string, string>();

                    // Each BaseRef is treated as an order number and resolved to its DocEntry;
                    // dicDocKeys keeps ref to entry, and non-empty resolved entries are added to
                    // lstBaseEntries without duplicates.
                    lstSapBaseRef.ForEach(e =>
                    {
                        string sDocNum = e;
                        string sOrderDocEnty = string.Empty;
                        CheckOrderNumber(ref sDocNum, ref sOrderDocEnty, SAP_TABLE_SALESORDER, false, null);
                        if (!dicDocKeys.Keys.Contains(e))
                        {
                            dicDocKeys.Add(e, sOrderDocEnty);
                        }

                        // To handle duplicate key exception
                        if (sOrderDocEnty != "" && !lstBaseEntries.Contains(sOrderDocEnty))
                        {
                            lstBaseEntries.Add(sOrderDocEnty);
                        }
                    });

                    // As with BaseEntry, more than one distinct reference marks a shipping
                    // receipt.
                    if (lstSapBaseRef.Count > 1)
                    {
                        isShippingReceipt = true;
                    }

                    // Lines are grouped by their resolved entry, and each line's BaseEntry is set
                    // or created with that entry so later processing sees order entries rather
                    // than references.
                    xmlLines.ForEach(e =>
                    {
                        XmlNode baseRef = e.SelectSingleNode("BaseRef");
                        XmlNode baseEntry = e.SelectSingleNode(BSP_FIELD_BASE_ENTRY);
                        if (baseRef != null && baseRef.InnerText != null)
                        {
                            if (xmlDocLines.Keys.Contains(dicDocKeys[baseRef.InnerText]))
                            {
                                xmlDocLines[dicDocKeys[baseRef.InnerText]].Add(e);
                            }
                            else
                            {
                                xmlDocLines.Add(dicDocKeys[baseRef.InnerText], new List<XmlNode>() { e });
                            }

                            if (baseEntry != null)
                            {
                                baseEntry.InnerText = dicDocKeys[baseRef.InnerText];
                            }
                            else
                            {
                                baseEntry = e.OwnerDocument.CreateNode(XmlNodeType.Element, BSP_FIELD_BASE_ENTRY, null);
                                baseEntry.InnerText = dicDocKeys[baseRef.InnerText];
                                e.AppendChild(baseEntry);
                            }
                        }
                    });
                }
                else
                {
                    // Header DocNum mode puts all lines under one key, the resolved entry, or ""
                    // when DocNum is blank.
                    string sDocNum = "";
                    if (xmlHeader.SelectSingleNode(BSP_FIELD_DOC_NUM) != null)
                    {
                        sDocNum = xmlHeader.SelectSingleNode(BSP_FIELD_DOC_NUM).InnerXml;
                    }
                    bool isDocNumBlank = string.IsNullOrEmpty(sDocNum);
                    string sOrderDocEntry = "";

                    if (!isDocNumBlank)
                    {
                        CheckOrderNumber(ref sDocNum, ref sOrderDocEntry, SAP_TABLE_SALESORDER, false, null);
                    }

                    xmlDocLines.Add(sOrderDocEntry, xmlLines);
                }

                // When every group has a base order, at least one Line/BaseLine must exist
                // somewhere in the request; the check does not require one on each line.
                if (!xmlDocLines.Keys.Contains(""))
                {
                    var xmllistforlineBse = xmlRequest.SelectNodes("descendant::Line/BaseLine").Cast<XmlNode>().ToList();
                    if (xmllistforlineBse == null || xmllistforlineBse.Count == 0)
                    {
                        throw new Exception("BaseLine Field is required in line level.");
                    }
                }


                Documents oDocument = _oCompany.GetBusinessObject(BoObjectTypes.oInvoices) as Documents;

                bool bDocTypeService = false;
                if (xmlHeader.SelectSingleNode("DocType") != null && xmlHeader["DocType"].InnerText.Equals("Service"))
                {
                    bDocTypeService = true;
                    oDocument.DocType = BoDocumentTypes.dDocument_Service;

                    if (xmlRequest.SelectSingleNode("//Line/AccountCode") != null)
                    {
                        foreach (XmlNode node in xmlRequest.SelectNodes("//Line/AccountCode"))
                        {
                            string sGLAccT = QueryGLAccount(node.InnerText.Replace("-", ""));
                            if (string.IsNullOrEmpty(sGLAccT))
                            {
                                throw new Exception("AccountCode doesn't exsit!");
                            }
                            node.InnerText = sGLAccT;
                        }
                    }
                    RemoveChildrenNode(xmlRequest, "//Line/ItemCode");
                    RemoveChildrenNode(xmlRequest, "//Line/Quantity");
                }
                else
                {
                    RemoveChildrenNode(xmlRequest, "//Line/AccountCode");
                }
                string sGuid = Guid.NewGuid().ToString();
                // Duplicate invoice numbers are handled against OINV before the header is copied
                // onto the document.
                ProcessDuplicateInvNum(xmlHeader, "OINV", bUsePartnerLevelSettings);
                ProcessHeader(xmlHeader, oDocument, DOCUMENTTYPE_AR_INVOICE, null, sGuid);

                // Every group is added to the same Documents object, so lines from several sales
                // orders end up on one invoice.
                foreach (string sOrderDocEntry in xmlDocLines.Keys)
                {
                    var lines = xmlDocLines[sOrderDocEntry];

                    ProcessLines(xmlHeader, lines, oDocument, DOCUMENTTYPE_AR_INVOICE, bUsePartnerLevelSettings, sOrderDocEntry, "",
                                 bDocTypeService, false, false, false, false, null);

                    // Lots and expenses are processed only for groups tied to a sales order.
                    if (sOrderDocEntry != "")
                    {
                        // Generate Batch Numbers for each line item in XML for A/R Invoice
                        var xmlLots = new List<XmlNode>();
                        // An empty lot list is passed with creation turned off.
                        ProcessLot(xmlHeader, xmlLots, oDocument, DOCUMENTTYPE_AR_INVOICE, false, sOrderDocEntry);

                        //Processes Additional Expenses 
                        if (xmlHeader.SelectSingleNode("DocType") == null || !xmlHeader["DocType"].InnerText.Equals("Service"))
                        {
                            ProcessExpensesARInvoice(oDocument, sOrderDocEntry, isShippingReceipt);
                            ProcessExpensesLineARInvoice(oDocument, sOrderDocEntry);
                        }
                    }
                }

                // Add returns non-zero on failure, and GetLastError's message is thrown for the
                // catch block.
                if (oDocument.Add() != 0)
                {
                    int errorCode = 0;
                    string strError = string.Empty;
                    _oCompany.GetLastError(out errorCode, out strError);
                    string lastError = _oCompany.GetLastErrorDescription();
                    throw new Exception(strError);
                }
                // The GUID finds the new entry in OINV; the reload then supplies DocNum.
                iDocEntry = int.Parse(GetDocEntryByGUID(sGuid, "OINV"));
                oDocument.GetByKey(iDocEntry);
                iDocNumber = oDocument.DocNum;
                oDocument = null;

                WriteDocWarningMessage(_WarningMessageList, TRANSACTION_AR_INVOICE, iDocEntry.ToString(), iDocNumber.ToString());

                _ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Info, STATUS_MESSAGE_OK, TransactionMode.Export,
                                                           TRANSACTION_AR_INVOICE, iDocEntry.ToString(), iDocNumber.ToString()));
            }
            catch (Exception ex)
            {
                LogException(ex);

                // Same server-error handling as the A/P method; both share the counter and flags,
                // so errors from either method count toward the same retry limit.
                if (ex.Message.Contains("0x80010105") || (ex.InnerException != null && ex.InnerException.Message.Contains("0x80010105")))
                {
                    _bEnableReprocessServerError = _oConfigSettings.GetBoolValue(FRAMEWORK_PARAM_ENABLE_SERVER_ERROR_RETRY, false, bDoNotThrowException: false);
                    string strRetryTimes = _oConfigSettings.GetValue(FRAMEWORK_PARAM_SERVER_ERROR_RETRY_TIMES, string.Empty, bDoNotThrowException: false);

                    if (!string.IsNullOrEmpty(strRetryTimes))
                    {
                        int.TryParse(strRetryTimes, out _iDefaultRoundTimes);
                    }

                    _bServerError = true;
                    _iServerErrorTimes += 1;
                }
                else
                {
                    _bServerError = false;
                }

                if (_bEnableReprocessServerError == true && _bServerError == true && _iServerErrorTimes > 0 && _iServerErrorTimes <= _iDefaultRoundTimes)
                {
                    throw ex;
                }

                // The inner message is preferred for the error status when present.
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

            LogMethodEnded(_sCLASS_NAME, sMETHOD_NAME);
        }



        /// <summary>
        /// Removes every node matched by the XPath in nodeName, such as "//Line/ItemCode", from its
        /// parent; no match leaves the XML unchanged.
        /// </summary>
        private void RemoveChildrenNode(XmlNode xml, string nodeName)
        {
            if (xml.SelectNodes(nodeName) != null)
            {
                foreach (XmlNode node in xml.SelectNodes(nodeName))
                {
                    node.ParentNode.RemoveChild(node);
                }
            }
        }


        /// <summary>
        /// Looks up the AcctCode whose ActId equals accID in OACT, with accID passed through
        /// CheckNameforSQL; callers treat an empty result as an unknown account.
        /// </summary>
        private string QueryGLAccount(string accID)
        {
            string sMETHOD_NAME = "QueryGLAccount()";
            LogMethodStarted(_sCLASS_NAME, sMETHOD_NAME);
            string sQuery = "select [AcctCode] from [OACT] where [ActId] = '{0}'";
            sQuery = string.Format(sQuery, CheckNameforSQL(accID));
            string sRtnRes = ExcuteGetValue(sQuery, sMETHOD_NAME);
            LogMethodEnded(_sCLASS_NAME, sMETHOD_NAME);
            return sRtnRes;
        }
        #endregion
    }
}
