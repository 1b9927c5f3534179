/*
 * Parses transaction-key XML into per-type ID lists, loads common and partner-level settings, and
 * sends each export request to one document handler in the partial class, chosen by its
 * transaction type. DoExportTxns is the dispatcher; for a purchase order change it calls
 * UpdateDocument, which finds the matching sales order, validates the change, applies it through
 * SAPbobsCOM Documents objects and may then close order lines. The two methods share the
 * server-error retry fields. UpdateDocument counts errors whose message contains 0x80010105 and
 * rethrows them, and DoExportTxns reruns a cloned request while that count stays within the
 * configured limit. StringToXmlNode and RemoveSuffix support the key parsing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using Obdalia.Pub.Utils;
using Obdalia.Int.Platform.BSPPlugin;

namespace Obdalia.Int.Platform.BSPSAPB1
{
    public partial class BSPSAPB1 : Obdalia.Int.Platform.BSPPlugin.BSPBasePlugin
    {
        /// <summary>
        /// Each Value element's first attribute names the transaction type and its text holds the
        /// ID. Text containing SUFFIX_DRAFT sends the ID to the draft list of that type, and types
        /// missing from the switch are ignored. The keys must be non-empty: StringToXmlNode returns
        /// null for an empty string, the following SelectNodes then throws, and the handler logs
        /// and rethrows.
        /// </summary>
        private void ParseTransactionKeyValues(string sTransactionKeys)
        {
            string sMETHOD_NAME = "ParseTransactionKeyValues()";
            LogMethodStarted(_sCLASS_NAME, sMETHOD_NAME);
            // Every list is replaced rather than cleared, so IDs from an earlier call never carry
            // over, and references taken before this call keep their old contents.
            _InvoiceTxnIds = new List<string>();
            _InvoiceDraftTxnIds = new List<string>();
            _InvoiceAltTxnIds = new List<string>();
            _InvoiceAltDraftTxnIds = new List<string>();
            _CreditMemoTxnIds = new List<string>();
            _CreditMemoDraftTxnIds = new List<string>();
            _DeliveryTxnIds = new List<string>();
            _DeliveryDraftTxnIds = new List<string>();
            _DeliveryAltTxnIds = new List<string>();
            _DeliveryAltDraftTxnIds = new List<string>();
            _PurchaseOrderAcknowledgementIds = new List<string>();
            _PurchaseOrderAcknowledgementDraftIds = new List<string>();
            _WarehouseShippingOrderIds = new List<string>();
            _WarehouseShippingOrderDraftIds = new List<string>();
            _PickTicketIds = new List<string>();
            _PurchaseOrderIds = new List<string>();
            _PurchaseOrderDraftIds = new List<string>();
            _InventoryTransferRequestIds = new List<string>();
            _InventoryPickTicketIds = new List<string>();

            try
            {
                // Wrapping the raw keys in a Values root lets a fragment of several sibling Value
                // elements load as one document.
                XmlNode xmlNode = StringToXmlNode(sTransactionKeys, "Values");
                // The //Value path finds Value elements at any depth, not only direct children of
                // the root.
                XmlNodeList xmlValueNodeList = xmlNode.SelectNodes(string.Format("//{0}", "Value"));
                foreach (XmlNode xmlValueNode in xmlValueNodeList)
                {
                    // The type is read by attribute position, not by name, so it must be the first
                    // attribute on each Value. An element with no attributes makes this line
                    // throw.
                    switch (xmlValueNode.Attributes[0].Value)
                    {
                        case TRANSACTION_CREDIT_MEMO:
                            // The draft test reads InnerText, while the stored ID comes from
                            // InnerXml passed through RemoveSuffix, so '1234-abc' is stored as
                            // '1234'.
                            if (xmlValueNode.InnerText.Contains(SUFFIX_DRAFT))
                                _CreditMemoDraftTxnIds.Add(RemoveSuffix(xmlValueNode.InnerXml));
                            else
                                _CreditMemoTxnIds.Add(RemoveSuffix(xmlValueNode.InnerXml));
                            break;
                        case "Invoice":
                            if (xmlValueNode.InnerText.Contains(SUFFIX_DRAFT))
                                _InvoiceDraftTxnIds.Add(RemoveSuffix(xmlValueNode.InnerXml));
                            else
                                _InvoiceTxnIds.Add(RemoveSuffix(xmlValueNode.InnerXml));
                            break;
                        case TRANSACTION_INVOICE_ALTERNATE:
                            if (xmlValueNode.InnerText.Contains(SUFFIX_DRAFT))
                                _InvoiceAltDraftTxnIds.Add(RemoveSuffix(xmlValueNode.InnerXml));
                            else
                                _InvoiceAltTxnIds.Add(RemoveSuffix(xmlValueNode.InnerXml));
                            break;
                        case TRANSACTION_DELIVERY:
                            if (xmlValueNode.InnerText.Contains(SUFFIX_DRAFT))
                                _DeliveryDraftTxnIds.Add(RemoveSuffix(xmlValueNode.InnerXml));
                            else
                                _DeliveryTxnIds.Add(RemoveSuffix(xmlValueNode.InnerXml));
                            break;
                        case TRANSACTION_DELIVERY_ALTERNATE:
                            if (xmlValueNode.InnerText.Contains(SUFFIX_DRAFT))
                                _DeliveryAltDraftTxnIds.Add(RemoveSuffix(xmlValueNode.InnerXml));
                            else
                                _DeliveryAltTxnIds.Add(RemoveSuffix(xmlValueNode.InnerXml));
                            break;
                        // Sales orders and purchase order acknowledgements share one pair of
                        // lists, so IDs of both types end up together.
                        case TRANSACTION_SALES_ORDER:
                        case "Purchase Order Acknowledgement":
                            if (xmlValueNode.InnerText.Contains(SUFFIX_DRAFT))
                                _PurchaseOrderAcknowledgementDraftIds.Add(RemoveSuffix(xmlValueNode.InnerXml));
                            else
                                _PurchaseOrderAcknowledgementIds.Add(RemoveSuffix(xmlValueNode.InnerXml));
                            break;
                        case TRANSACTION_WAREHOUSE_SHIPPING_ORDER:
                            // A warehouse shipping order ID is kept only when its text contains
                            // SUFFIX_WSO, and any other value of this type is dropped. Among the
                            // kept ones, SUFFIX_DRAFT again picks the draft list.
                            if (xmlValueNode.InnerText.Contains(SUFFIX_WSO))
                            {
                                if (xmlValueNode.InnerText.Contains(SUFFIX_DRAFT))
                                    _WarehouseShippingOrderDraftIds.Add(RemoveSuffix(xmlValueNode.InnerXml));
                                else
                                    _WarehouseShippingOrderIds.Add(RemoveSuffix(xmlValueNode.InnerXml));
                            }
                            break;
                        case TRANSACTION_PICKTICKET:
                            // A raw value already present in the list, compared before suffix
                            // removal, is skipped; continue moves straight to the next Value.
                            if (_PickTicketIds.Contains(xmlValueNode.InnerXml))
                                continue;
                            _PickTicketIds.Add(RemoveSuffix(xmlValueNode.InnerXml));
                            break;
                        case "Purchase Order":
                            if (xmlValueNode.InnerText.Contains(SUFFIX_DRAFT))
                                _PurchaseOrderDraftIds.Add(RemoveSuffix(xmlValueNode.InnerXml));
                            else
                                _PurchaseOrderIds.Add(RemoveSuffix(xmlValueNode.InnerXml));
                            break;
                        // Inventory transfer requests and their pick tickets have no draft split,
                        // so every value is stored after suffix removal.
                        case TRANSACTION_INVENTORY_TRANSFER:
                            _InventoryTransferRequestIds.Add(RemoveSuffix(xmlValueNode.InnerXml));
                            break;
                        case TRANSACTION_INVENTORY_TRANSFER_PICK_TICKET:
                            _InventoryPickTicketIds.Add(RemoveSuffix(xmlValueNode.InnerXml));
                            break;
                    }
                }
            }
            catch (Exception exc)
            {
                LogException(exc);
                // Rethrowing after logging passes the parse failure to the caller, and the
                // method-ended log is then not written.
                throw exc;
            }

            LogMethodEnded(_sCLASS_NAME, sMETHOD_NAME);
        }

        /// <summary>
        /// Returns the trimmed text before the first '-', so ' 1234-5 ' becomes '1234'. An ID with
        /// no dash comes back trimmed and whole, one starting with '-' becomes an empty string, and
        /// a null argument throws.
        /// </summary>
        private string RemoveSuffix(string sId)
        {
            return sId.Split(new char[] { '-' })[0].Trim();
        }

        /// <summary>
        /// Writes the raw input, optionally inside an element named sRootElementName, to a memory
        /// stream and loads it back. It returns the document element, or null for an empty input.
        /// With an empty root name, the input must already be well-formed with a single root. If
        /// the input is malformed, Load throws, and the finally block still closes the writer.
        /// </summary>
        private XmlNode StringToXmlNode(string sInputString, string sRootElementName)
        {
            if (sInputString == string.Empty)
                return null;

            System.IO.MemoryStream sMemoryStream = new System.IO.MemoryStream();
            System.Xml.XmlTextWriter writer = new XmlTextWriter(sMemoryStream, System.Text.Encoding.UTF8);
            XmlDocument xmlDoc = null;
            try
            {
                writer.Formatting = Formatting.Indented;
                if (sRootElementName != string.Empty)
                {
                    writer.WriteStartElement(sRootElementName);
                }
                // WriteRaw copies the text unescaped, so markup in the input becomes real elements
                // rather than text content.
                writer.WriteRaw(sInputString);
                if (sRootElementName != string.Empty)
                {
                    writer.WriteEndElement();
                }
                // Flush pushes the writer's buffered output into the stream, and the position
                // reset rewinds it. Without both steps, Load would read from the end of the stream
                // or miss content.
                writer.Flush();
                sMemoryStream.Position = 0;
                xmlDoc = new XmlDocument();
                // With no resolver set, Load does not fetch external DTDs or entities referenced
                // by the input.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(sMemoryStream);
            }
            finally
            {
                if (writer != null)
                {
                    // Closing the XmlTextWriter also closes the memory stream beneath it, which
                    // happens only after Load has read it.
                    writer.Close();
                }
            }
            return xmlDoc.DocumentElement;
        }

        /// <summary>
        /// Copies the database connection, SQL type, company and login settings, including a
        /// secondary user and password, from the configuration into instance fields.
        /// </summary>
        private void GetCommonConfigSettings()
        {
            this._sDatabaseServer = _oConfigSettings.GetValue(FRAMEWORK_PARAM_SQLSERVER);
            this._sDatabaseUser = _oConfigSettings.GetValue(FRAMEWORK_PARAM_SQLUSER);
            this._sDatabasePassword = _oConfigSettings.GetValue(FRAMEWORK_PARAM_SQLPASSWORD);
            this._sSqlType = _oConfigSettings.GetValue(FRAMEWORK_PARAM_SQLTYPE);
            this._sCompanyCode = _oConfigSettings.GetValue(FRAMEWORK_PARAM_COMPANYCODE);
            this._sUsername = _oConfigSettings.GetValue(FRAMEWORK_PARAM_SAPUSERNAME);
            this._sPassword = _oConfigSettings.GetValue(FRAMEWORK_PARAM_SAPPASSWORD);
            this._sLicenseServer = _oConfigSettings.GetValue(FRAMEWORK_PARAM_LICENSESEVER);
            this._sUsernameSecondary = _oConfigSettings.GetValue(FRAMEWORK_PARAM_SAPUSERNAME_SECONDARY);
            this._sPasswordSecondary = _oConfigSettings.GetValue(FRAMEWORK_PARAM_SAPPASSWORD_SECONDARY);
        }

        /// <summary>
        /// Records the partner ID in _partnerId, requests the configuration for this partner and
        /// document type, traces it, and adds it to _oConfigSettings under both keys.
        /// UpdateDocument calls this before its own setting reads, so those reads run after the
        /// partner entries are added.
        /// </summary>
        private void GetPartnerLevelConfigSettings(string sAcctId, string sDocument)
        {
            string sMETHOD_NAME = "GetPartnerLevelConfigSettings()";
            LogMethodStarted(_sCLASS_NAME, sMETHOD_NAME);

            this._partnerId = sAcctId;
            string sPartnerConfigInfo = this.RequestTransactionConfiguration(sAcctId, sDocument);
            LogTrace("GetPartnerLevelConfigSettings(); " + sAcctId + ";" + sDocument + ";" + sPartnerConfigInfo);
            _oConfigSettings.Add(sPartnerConfigInfo, sAcctId, sDocument);

            LogMethodEnded(_sCLASS_NAME, sMETHOD_NAME);
        }

        /// <summary>
        /// Sends one export request to a single handler chosen by the Transaction element's type
        /// attribute; a type matching no branch does nothing. The tests run in order, so the
        /// earlier test wins when a type satisfies several.
        /// </summary>
        private void DoExportTxns(XmlNode xmlRequest)
        {
            string sMETHOD_NAME = "DoExportTxns()";
            LogMethodStarted(_sCLASS_NAME, sMETHOD_NAME);

            // The request is cloned before any handler runs, because CreateCustomer receives it by
            // ref and UpdateDocument writes a DocEntry into it. A retry therefore starts from the
            // request as it arrived.
            XmlNode xmlTempRequest = xmlRequest.Clone();

            try
            {
                // A missing Transaction element or type attribute throws here and goes to the
                // server-error handler below. The type is upper-cased for each comparison, so
                // letter case in the request does not matter.
                string sTransType = xmlRequest.SelectSingleNode(string.Format("//{0}", XML_TRANSACTION)).Attributes[XML_TRANSACTION_TYPE].Value;
                if (sTransType.ToUpper() == "Purchase Order".ToUpper())
                {
                    int iDocEntry = -1;
                    int iPriceListNum = -1;
                    // Only the exact text 'Y' sends the order to CreateBlanketAgreement. A missing
                    // CreateBlanketAgreement element, or any other value, creates a sales
                    // document.
                    XmlNode xmlCreateBlanketAgreement = xmlRequest.SelectSingleNode("//CreateBlanketAgreement");

                    // The customer step runs first and may replace xmlRequest through the ref, so
                    // the special lines are read from the request as it stands afterwards.
                    CreateCustomer(ref xmlRequest);
                    List<XmlNode> lstSpecialOrderNode = GetSpecialLines(xmlRequest);

                    if (xmlCreateBlanketAgreement == null || !xmlCreateBlanketAgreement.InnerText.Equals("Y"))
                    {
                        bool bHoldRelease = false;
                        CreateSalesDocument(xmlRequest, ref iDocEntry, ref iPriceListNum, ref bHoldRelease, lstSpecialOrderNode);
                        // The configured document type, defaulting to DOCUMENTTYPE_SALES_ORDER,
                        // has its spaces removed and is upper-cased before the comparison below.
                        // The bHoldRelease value filled by CreateSalesDocument through ref is
                        // passed to both setting lookups.
                        string sCreateSalesDocument = _oConfigSettings.GetValue(FRAMEWORK_PARAM_CREATE_SALES_DOCUMENT, DOCUMENTTYPE_SALES_ORDER, bHoldRelease).Replace(" ", String.Empty).ToUpper();
                        // A drop-ship purchase order is created only when all three hold:
                        // _bDropShip is set, the configured type equals the sales order type, and
                        // the drop-ship setting is true. It reuses the DocEntry and price list
                        // that CreateSalesDocument filled in.
                        if (_bDropShip && sCreateSalesDocument == DOCUMENTTYPE_SALES_ORDER && _oConfigSettings.GetBoolValue(FRAMEWORK_PARAM_CREATE_DROP_SHIP_PO, false, bHoldRelease))
                        {
                            CreateDropShipPurchaseOrder(xmlRequest, iDocEntry, iPriceListNum, bHoldRelease);
                        }
                    }
                    else
                    {
                        CreateBlanketAgreement(xmlRequest);
                    }
                }
                else if (sTransType.ToUpper() == "Purchase Order Acknowledgement".ToUpper())
                {
                    UpdatePurchaseOrder(xmlRequest);
                }
                else if (sTransType.ToUpper() == "Purchase Order Change".ToUpper())
                {
                    UpdateDocument(xmlRequest);
                }
                else if (sTransType.ToUpper().StartsWith(DOCUMENTTYPE_WAREHOUSE_SHIPPING_ADVICE))
                {
                    // The shipping advice is split by customer on a clone. A null result means no
                    // split, and the whole request becomes one shipment.
                    XmlNode[] arrNodes = Spilt945ByCustomer(xmlRequest.Clone());
                    List<int> lstDocEntries = new List<int>();
                    int iDoEntry = -1;
                    if (arrNodes != null)
                    {
                        foreach (XmlNode xmlNodes in arrNodes)
                        {
                            // Parts whose OuterXml is already in _lstShipForRery are skipped, and
                            // each newly shipped part is added to it. A rerun of the same request
                            // after a server error therefore does not ship again a part that
                            // already succeeded.
                            if (!_lstShipForRery.Any(n => n.OuterXml == xmlNodes.OuterXml))
                            {
                                iDoEntry = CreateShipment(xmlNodes, sTransType);
                                lstDocEntries.Add(iDoEntry);
                                _lstShipForRery.Add(xmlNodes);
                            }
                        }
                    }
                    else
                    {
                        iDoEntry = CreateShipment(xmlRequest, sTransType);
                        lstDocEntries.Add(iDoEntry);
                    }
                }
                else if (sTransType.ToUpper().StartsWith(DOCUMENTTYPE_ADVANCE_SHIP_NOTICE))
                {
                    int iPODocEntry = CreateASN(xmlRequest, sTransType);
                    // The DocEntry returned by CreateASN is reported as both identifiers of the
                    // goods receipt response.
                    this._ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Info, STATUS_MESSAGE_OK, TransactionMode.Export, "Goods Receipt PO", iPODocEntry.ToString(), iPODocEntry.ToString()));
                }
                else if (sTransType.ToUpper() == DOCUMENTTYPE_AR_INVOICE.ToUpper())
                {
                    // The exact AR invoice match is tested before the 'INVOICE' prefix test below,
                    // so a type satisfying both goes to CreateARInvoice.
                    CreateARInvoice(xmlRequest, sTransType);
                }
                else if (sTransType.ToUpper().StartsWith("Invoice".ToUpper()))
                {
                    // Reached only after the exact AR invoice test fails, so any remaining type
                    // starting with 'INVOICE' is created as an AP invoice.
                    CreateAPInvoice(xmlRequest, sTransType);
                }
                else if (sTransType.ToUpper().StartsWith("Sales Blanket Agreement".ToUpper()))
                {
                    CreateBlanketAgreement(xmlRequest);
                }
                else if (sTransType.ToUpper().StartsWith(DOCUMENTTYPE_WAREHOUSE_STOCK_TRANSFER_RECEIPT_ADVICE.ToUpper()))
                {
                    CreateInventoryTransfer(xmlRequest);
                }
            }
            catch (Exception exc)
            {
                // Only an error whose message, or whose inner exception's message, contains
                // 0x80010105 counts as a server error. For it, the retry switch and retry limit
                // are reloaded from the global settings each time.
                if (exc.Message.Contains("0x80010105") || (exc.InnerException != null && exc.InnerException.Message.Contains("0x80010105")))
                {
                    _bEnableReprocessServerError = _oConfigSettings.GetBoolValue(FRAMEWORK_PARAM_ENABLE_SERVER_ERROR_RETRY, false, false);
                    string sDefaultRoundTimes = _oConfigSettings.GetValue(FRAMEWORK_PARAM_SERVER_ERROR_RETRY_TIMES, string.Empty, false);
                    // An empty limit setting keeps the previous _iDefaultRoundTimes. A non-numeric
                    // one sets the limit to 0, because int.TryParse writes 0 when it fails, and
                    // that stops all retries.
                    if (!string.IsNullOrEmpty(sDefaultRoundTimes))
                        int.TryParse(sDefaultRoundTimes, out _iDefaultRoundTimes);
                    _bServerError = true;
                }
                else
                {
                    _bServerError = false;
                }

                // _iServerErrorTimes is not changed here; UpdateDocument's handler raises it. With
                // the count starting at 0 and a limit of 3, change failures one to three rerun the
                // request, and the fourth, at count 4, is logged and rethrown. Any other error, or
                // a count of 0, is logged and rethrown at once.
                if (_bEnableReprocessServerError && _bServerError && _iServerErrorTimes > 0 && _iServerErrorTimes <= _iDefaultRoundTimes)
                {
                    LogTrace("Server error occurred, start to retry the transaction:" + _iServerErrorTimes.ToString());
                    // Calls this method again with a fresh clone of the unchanged request. If that
                    // run succeeds, this call ends normally without rethrowing.
                    DoExportTxns(xmlTempRequest.Clone());
                }
                else
                {
                    LogException(exc);
                    throw exc;
                }
            }

            LogMethodEnded(_sCLASS_NAME, sMETHOD_NAME);
        }

        /// <summary>
        /// Applies a purchase order change to the open sales order found by buyer PO number and
        /// card code. It either cancels the whole order, or validates the header, ship-to and lines
        /// and updates the order through ProcessHeader and ProcessLines. When CancelItem is 'Close
        /// Line Item', it then closes uncovered order lines in a second update. Success adds an
        /// Info response carrying the DocNum.
        /// </summary>
        private void UpdateDocument(XmlNode xmlRequest)
        {
            string sMETHOD_NAME = "UpdateDocument()";
            LogMethodStarted(_sCLASS_NAME, sMETHOD_NAME);

            try
            {
                XmlNode xmlHeaderNode = xmlRequest.SelectSingleNode(string.Format("//{0}", XML_HEADER));
                List<XmlNode> xmlLineNodes = xmlRequest.SelectNodes(string.Format("//{0}", XML_LINE)).Cast<XmlNode>().ToList();

                // Partner settings are loaded first, so every setting read below sees this partner
                // and the change document type. A missing CardCode element throws here.
                GetPartnerLevelConfigSettings(xmlHeaderNode[BSP_FIELD_CARD_CODE].InnerText, "Purchase Order Change");
                bool bPartnerLevel = _oConfigSettings.GetBoolValue(FRAMEWORK_PARAM_PARTNER_LEVEL, false);

                // Any non-empty CancelItem value turns on item cancellation in validation and line
                // processing. The line-closing pass below runs only for the exact value 'Close
                // Line Item'.
                bool isCancelItem = !String.IsNullOrEmpty(_oConfigSettings.GetValue("CancelItem"));
                bool bBlockAdd = _oConfigSettings.GetBoolValue("blockAdd", false, bPartnerLevel);
                bool isProcess860ItemsOnly = _oConfigSettings.GetBoolValue("Process860ItemsOnly", false, bPartnerLevel);

                string sCancelItem = _oConfigSettings.GetValue("CancelItem");
                List<int> lstCloseLineItem = new List<int>();

                string sPO_Num = GetElementValue(xmlHeaderNode, BSP_FIELD_DOC_NUM, string.Empty);
                string sBuyerPONumber = xmlHeaderNode[BSP_FIELD_U_TRC_PONM] == null ? null : xmlHeaderNode[BSP_FIELD_U_TRC_PONM].InnerText;
                if (string.IsNullOrEmpty(sBuyerPONumber))
                    throw new Exception(MESSAGE_MISS_EDI_PO_NBR);

                // The DocEntry found here is written back into the header's DocEntry element when
                // one exists. It is later parsed with Int32.Parse, so a non-numeric result throws
                // into the handler.
                string sDocEntry = GetSONumByCriteria(xmlHeaderNode, sBuyerPONumber, xmlHeaderNode[BSP_FIELD_CARD_CODE].InnerText);

                XmlNode xmlDocEntry = xmlHeaderNode.SelectSingleNode(BSP_FIELD_DOC_ENTRY);
                if (xmlDocEntry != null)
                    xmlDocEntry.InnerText = sDocEntry;

                string sCancelOrder = GetElementValue(xmlHeaderNode, "CancelOrder", string.Empty);

                SAPbobsCOM.Documents oOrder = null;

                // A CancelOrder value of 'true', in any letter case, cancels the whole order
                // instead of applying line changes. Only an open order is cancelled, and the early
                // return skips every later step, including LogMethodEnded.
                if (sCancelOrder.ToUpper() == "TRUE")
                {
                    SAPbobsCOM.BoObjectTypes oBoSalesOrder = (SAPbobsCOM.BoObjectTypes)OBJECT_TYPE_SALESORDER;
                    oOrder = (SAPbobsCOM.Documents)_oCompany.GetBusinessObject(oBoSalesOrder);
                    if (oOrder.GetByKey(Int32.Parse(sDocEntry)))
                    {
                        if (oOrder.DocumentStatus == SAPbobsCOM.BoStatus.bost_Open)
                        {
                            oOrder.Cancel();
                            LogTrace(string.Format("Cancel Order : {0}", sDocEntry));
                            _WarningMessageList.Add(string.Format(MESSAGE_CANCEL_ORDER_IN_860, sPO_Num));
                            WriteDocWarningMessage(_WarningMessageList, "Purchase Order Change", oOrder.DocNum.ToString(), oOrder.DocNum.ToString());
                            this._ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Info, STATUS_MESSAGE_OK, TransactionMode.Export, "Purchase Order Change", oOrder.DocNum.ToString(), oOrder.DocNum.ToString()));
                            return;
                        }
                        else
                        {
                            throw new Exception(string.Format(MESSAGE_STATUS_ERROR, sBuyerPONumber));
                        }
                    }
                    else
                    {
                        throw new Exception(string.Format(MESSAGE_ORDER_DOESNOT_EXIST, sPO_Num));
                    }
                }
                if (xmlHeaderNode[BSP_FIELD_U_TRC_ASNT] != null)
                {
                    string sValidType = string.Empty;
                    String sBuyerAsnT = xmlHeaderNode[BSP_FIELD_U_TRC_ASNT].InnerText;
                    if (!CheckAsnType(sBuyerAsnT, ref sValidType))
                    {
                        throw new Exception(string.Format(MESSAGE_INVALID_ASN_TYPE_EXPORT, sBuyerAsnT));
                    }
                    // The stored ASN type is the last space-separated word of the validated type,
                    // so 'A B' becomes 'B'; the word 'NoASN' is written as 'No ASN'.
                    xmlHeaderNode[BSP_FIELD_U_TRC_ASNT].InnerText = sValidType.Split(' ').Last() == "NoASN" ? "No ASN" : sValidType.Split(' ').Last();
                }

                string sShipToCode = xmlHeaderNode[BSP_FIELD_SHIP_TO_CODE] == null ? null : xmlHeaderNode[BSP_FIELD_SHIP_TO_CODE].InnerText;
                // An empty or missing ship-to code skips validation.
                if (!String.IsNullOrEmpty(sShipToCode))
                    ValidateShipToCode(xmlHeaderNode[BSP_FIELD_CARD_CODE].InnerText, sShipToCode);

                // The existing order's line numbers feed both the line validation and the line
                // marking.
                DataTable dtLineNums = GetLineNums(sDocEntry);

                string sCardCode = (xmlHeaderNode[BSP_FIELD_CARD_CODE] != null) ? xmlHeaderNode[BSP_FIELD_CARD_CODE].InnerText : null;
                // Item codes are checked only when the change has lines.
                if (xmlLineNodes != null && xmlLineNodes.Count > 0)
                {
                    CheckAllItemsCode(xmlLineNodes, DOCUMENTTYPE_PO_CHANGE, sPO_Num, bPartnerLevel, sCardCode, null);
                }

                PurchaseOrderChangeLineValidation(xmlLineNodes, dtLineNums, isCancelItem);

                // The returned dictionary holds the change lines to apply. Its values are passed
                // to ProcessLines and are also what the closing pass counts matches against.
                Dictionary<string, XmlNode> lstLines = MarkPurchaseOrderLineStatus(xmlHeaderNode, xmlLineNodes, dtLineNums, "Purchase Order Change", bPartnerLevel, isCancelItem, bBlockAdd);

                SAPbobsCOM.BoObjectTypes oBoObjectType = (SAPbobsCOM.BoObjectTypes)OBJECT_TYPE_SALESORDER;
                oOrder = (SAPbobsCOM.Documents)_oCompany.GetBusinessObject(oBoObjectType);
                if (oOrder.GetByKey(Int32.Parse(sDocEntry)))
                {
                    // Changes apply only to an open order; any other status throws with the buyer
                    // PO number.
                    if (oOrder.DocumentStatus == SAPbobsCOM.BoStatus.bost_Open)
                    {
                        ProcessHeader(xmlHeaderNode, oOrder, DOCUMENTTYPE_PO_CHANGE);

                        if (sCancelItem == "Close Line Item")
                        {
                            int iItemIndex = 0;
                            bool bULNumExists = false;
                            oOrder.Lines.SetCurrentLine(0);
                            for (int i = 0; i <= oOrder.Lines.UserFields.Fields.Count - 1; i++)
                            {
                                if (oOrder.Lines.UserFields.Fields.Item(i).Name == BSP_FIELD_U_TRC_LNUM)
                                {
                                    iItemIndex = i;
                                    bULNumExists = true;
                                    break;
                                }
                            }

                            if (!bULNumExists)
                                throw new Exception("Cannot find UDF 'U_TRC_LNum', please make sure AllaDex Addon is installed.");

                            // An item code is marked as duplicated when it occurs on more than one
                            // order line: the first occurrence stores false and any later one
                            // stores true. For lines with items A, B, A, item A maps to true and B
                            // to false.
                            List<string> lstItem = new List<string>();
                            Dictionary<string, bool> dicItemDuplicate = new Dictionary<string, bool>();
                            for (int n = 0; n <= oOrder.Lines.Count - 1; n++)
                            {
                                oOrder.Lines.SetCurrentLine(n);
                                string sItemCode = oOrder.Lines.ItemCode;
                                if (!lstItem.Contains(sItemCode))
                                {
                                    lstItem.Add(sItemCode);
                                    if (!dicItemDuplicate.ContainsKey(sItemCode))
                                        dicItemDuplicate.Add(sItemCode, false);
                                    else
                                        dicItemDuplicate[sItemCode] = false;
                                }
                                else
                                {
                                    if (!dicItemDuplicate.ContainsKey(sItemCode))
                                        dicItemDuplicate.Add(sItemCode, true);
                                    else
                                        dicItemDuplicate[sItemCode] = true;
                                }
                            }

                            for (int l = 0; l <= oOrder.Lines.Count - 1; l++)
                            {
                                oOrder.Lines.SetCurrentLine(l);
                                string sULNum = oOrder.Lines.UserFields.Fields.Item(iItemIndex).Value.ToString();
                                string sItemCode = oOrder.Lines.ItemCode;

                                // Counts the marked change lines matching this order line: a
                                // duplicated item is matched by its U_TRC_LNum value, a unique
                                // item by item code alone. Any count other than exactly one,
                                // whether none or several, makes the line a closing candidate.
                                int iProcessCount =
                                    lstLines.Values.ToList().Where(
                                        r => (dicItemDuplicate.ContainsKey(sItemCode) && dicItemDuplicate[sItemCode] && r[BSP_FIELD_U_TRC_LNUM]?.InnerText == sULNum)
                                            || (dicItemDuplicate.ContainsKey(sItemCode) && !dicItemDuplicate[sItemCode] && r[BSP_FIELD_ITEM_CODE].InnerText == sItemCode)
                                        ).Count();
                                if (iProcessCount != 1)
                                {
                                    // Without Process860ItemsOnly, every candidate is closed. With
                                    // it, a candidate closes only if at least one incoming line
                                    // matches and their quantities add up to 0. A quantity that
                                    // fails to parse counts as 0, so quantities '0' and 'x' close
                                    // the line. A candidate with no matching incoming line stays
                                    // open.
                                    if (!isProcess860ItemsOnly)
                                    {
                                        lstCloseLineItem.Add(l);
                                    }
                                    else
                                    {
                                        List<XmlNode> lstItemNodes = xmlLineNodes.Where(
                                         r => (dicItemDuplicate.ContainsKey(sItemCode) && dicItemDuplicate[sItemCode] && r[BSP_FIELD_U_TRC_LNUM]?.InnerText == sULNum)
                                             || (dicItemDuplicate.ContainsKey(sItemCode) && !dicItemDuplicate[sItemCode] && r[BSP_FIELD_ITEM_CODE].InnerText == sItemCode)).ToList();
                                        if (lstItemNodes.Count > 0)
                                        {
                                            decimal dQuantity = 0;
                                            foreach (XmlNode xmlLineNode in lstItemNodes)
                                            {
                                                decimal dTemp;
                                                dQuantity += decimal.TryParse(xmlLineNode["Quantity"].InnerText, out dTemp) ? dTemp : 0;
                                            }
                                            if (dQuantity == 0)
                                            {
                                                lstCloseLineItem.Add(l);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Line changes are written onto the loaded order, and the single Update
                        // call below commits both header and lines.
                        ProcessLines(xmlHeaderNode, lstLines.Values.ToList(), oOrder, DOCUMENTTYPE_PO_CHANGE, bPartnerLevel, string.Empty, string.Empty, false, false, isCancelItem, bBlockAdd);
                        // A non-zero return from Update becomes an exception carrying the
                        // company's last error message.
                        if (oOrder.Update() != 0)
                        {
                            int liErrCode = 0;
                            string lsErrMessage = string.Empty;
                            _oCompany.GetLastError(out liErrCode, out lsErrMessage);
                            throw new Exception(lsErrMessage);
                        }
                        // Runs only after a successful update, for the sales order's tax extension
                        // table.
                        ManuallyUpadateFields(sDocEntry, SAP_TABLE_SALESORDER_TAX_EXTENSION, OBJECT_TYPE_SALESORDER.ToString());

                        if (sCancelItem == "Close Line Item")
                        {
                            // The order is reloaded after the first update. The indices recorded
                            // before ProcessLines are applied to it by position, and nothing is
                            // closed when no candidate was recorded.
                            if (lstCloseLineItem.Count > 0 && oOrder.GetByKey(int.Parse(sDocEntry)))
                            {
                                foreach (int iLoop in lstCloseLineItem)
                                {
                                    oOrder.Lines.SetCurrentLine(iLoop);
                                    oOrder.Lines.LineStatus = SAPbobsCOM.BoStatus.bost_Close;
                                }

                                if (oOrder.Update() != 0)
                                {
                                    int liErrCode = 0;
                                    string lsErrMessage = string.Empty;
                                    _oCompany.GetLastError(out liErrCode, out lsErrMessage);
                                    throw new Exception(lsErrMessage);
                                }
                            }
                        }

                        // Warnings gathered during processing are written under the order's
                        // DocNum. An Info response then reports the same DocNum as both
                        // identifiers.
                        WriteDocWarningMessage(_WarningMessageList, "Purchase Order Change", oOrder.DocNum.ToString(), oOrder.DocNum.ToString());
                        this._ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Info, STATUS_MESSAGE_OK, TransactionMode.Export, "Purchase Order Change", oOrder.DocNum.ToString(), oOrder.DocNum.ToString()));
                        oOrder = null;
                    }
                    else
                    {
                        throw new Exception(string.Format(MESSAGE_STATUS_ERROR, sBuyerPONumber));
                    }
                }
                else
                {
                    throw new Exception(string.Format(MESSAGE_ORDER_DOESNOT_EXIST, sPO_Num));
                }
            }
            catch (Exception exc)
            {
                LogException(exc);

                // Uses the same server-error test as DoExportTxns, but this handler also raises
                // _iServerErrorTimes by one for each such error.
                if (exc.Message.Contains("0x80010105") || (exc.InnerException != null && exc.InnerException.Message.Contains("0x80010105")))
                {
                    _bEnableReprocessServerError = _oConfigSettings.GetBoolValue(FRAMEWORK_PARAM_ENABLE_SERVER_ERROR_RETRY, false, false);
                    string sDefaultRoundTimes = _oConfigSettings.GetValue(FRAMEWORK_PARAM_SERVER_ERROR_RETRY_TIMES, string.Empty, false);
                    if (!string.IsNullOrEmpty(sDefaultRoundTimes))
                        int.TryParse(sDefaultRoundTimes, out _iDefaultRoundTimes);
                    _bServerError = true;
                    _iServerErrorTimes += 1;
                }
                else
                {
                    _bServerError = false;
                }

                // While the count is within the limit, the error is rethrown with no error
                // response, so DoExportTxns can rerun the request. Otherwise an Error response is
                // recorded, using the inner message when there is one, before rethrowing.
                if (_bEnableReprocessServerError && _bServerError && _iServerErrorTimes > 0 && _iServerErrorTimes <= _iDefaultRoundTimes)
                {
                    throw exc;
                }
                else
                {
                    if (exc.InnerException != null)
                        this._ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Error, exc.InnerException.Message, TransactionMode.Export));
                    else
                        this._ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Error, exc.Message, TransactionMode.Export));
                    throw exc;
                }
            }
            LogMethodEnded(_sCLASS_NAME, sMETHOD_NAME);
        }

        /// <summary>
        /// Requires exactly one ship-to address row in CRD1 with this card code and address name;
        /// zero rows and duplicate rows both throw. Null arguments count as empty strings, and
        /// single quotes are doubled before they enter the SQL text.
        /// </summary>
        private void ValidateShipToCode(string sCustomer, string sShipToCode)
        {
            string sCurrentMethodName = "ValidateShipToCode()";
            LogMethodStarted(_sCLASS_NAME, sCurrentMethodName);
            string sSQL = string.Format("SELECT [Address] FROM [CRD1] WHERE [CardCode] = '{0}' AND [AdresType] ='S' AND [Address] = '{1}' ", (sCustomer ?? string.Empty).Replace("'", "''"), (sShipToCode ?? string.Empty).Replace("'", "''"));

            if (ExcuteDataTable(sSQL, sCurrentMethodName).Rows.Count != 1)
                throw new Exception("Invalid value[ORDR.ShipToCode]");

            LogMethodEnded(_sCLASS_NAME, sCurrentMethodName);
        }
    }
}
