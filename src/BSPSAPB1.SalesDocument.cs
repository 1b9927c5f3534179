/*
 * Validates and builds sales documents in the company database through the SAPbobsCOM DI API, and
 * checks order and duplicate data with direct SQL queries. CreateSalesDocument reads the header
 * and lines from the request XML and normalises the ASN type. It loads partner-level settings,
 * picks draft, quotation or sales order objects, fills header and lines, adds the document and
 * finds its key again by GUID. GetSpecialLines detaches text and subtotal lines from the request
 * and tags each with the values of the item line before it. InsertSpecialLines puts those lines
 * back into the saved document by matching the same values against its lines. Warnings and
 * response statuses go into the shared _WarningMessageList and _ResponseStatusList, and
 * server-error retry state lives in instance fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Data;
using SAPbobsCOM;

using Obdalia.Int.Platform.BSPPlugin;
using Obdalia.Pub.Utils;

using BSPObjs = Obdalia.Int.Platform.BSPPlugin;

namespace Obdalia.Int.Platform.BSPSAPB1
{
    public partial class BSPSAPB1 : Obdalia.Int.Platform.BSPPlugin.BSPBasePlugin
    {
        #region Helper Methods
        #region Check Duplicate
        /// <summary>
        /// Use Linq to query if Dupitem exists. PO line must have the same item code. 
        /// </summary>
        /// <param name="nodeList"></param>
        private bool hasDuplicatedItem(List<XmlNode> nodeList)
        {
            string methodName = "hasDuplicatedItem()";
            LogMethodStarted(_sCLASS_NAME, methodName);
            // Nodes are grouped by their exact inner text with the default ordinal, case-sensitive
            // comparer, and any group larger than one means a duplicate. For example, texts A, B,
            // A give a group A of size 2, so the result is true; an empty list gives false.
            if (nodeList.GroupBy(s => s.InnerText).Where(newGroup => newGroup.Count() > 1).ToList().Count > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// The method is to check if there is duplicate track number in table DLN7. A track number couldn't be used by more than one line number in purchase order. 
        /// </summary>
        /// <param name="xmlTrackNum"></param>
        /// <param name="isSOI"></param>
        /// <returns></returns>
        private bool hasDuplicatedTrackNum(List<XmlNode> xmlTrackNum, bool isSOI = false)
        {
            string methodName = "hasDuplicatedTrackNum()";
            LogMethodStarted(_sCLASS_NAME, methodName);
            // Each track number is escaped first and duplicates in the request are merged, then
            // the values are joined into a quoted IN list. For example, T1, T2, T1 becomes
            // 'T1','T2'.
            string[] trackNumArr = xmlTrackNum.Select(x => CheckNameforSQL(x.InnerText)).Distinct().ToArray<string>();
            string sTrackNumStr = "'" + string.Join("','", trackNumArr) + "'";
            string sSql;
            // Delivery tracking numbers are looked up in DLN7.U_TRC_TRACK, and sales-order-item
            // numbers (isSOI) in DLN1.U_TRC_TRACK_SOI.
            if (!isSOI)
            {
                sSql = "select count(1) from [DLN7] where [U_TRC_TRACK] in ({0})";
            }
            else
            {
                sSql = "select count(1) from [DLN1] where [U_TRC_TRACK_SOI] in ({0})";
            }
            string sSqlStr = string.Format(sSql, sTrackNumStr);
            // The count comes back as text, so int.Parse throws if the query returns nothing
            // numeric. Any count above zero means at least one number is already used.
            if (int.Parse(ExcuteGetValue(sSqlStr, methodName)) > 0)
            {
                return true;
            }
            return false;
        }

        #endregion
        #region CheckPartialShipment
        /// <summary>
        /// Use for check OPOR second lines status.
        /// </summary>
        private void CheckPartialShipment(string sBaseDocEntry, string tableName, string baseDocumentName)
        {
            string methodName = "CheckPartialShipment()";
            LogMethodStarted(_sCLASS_NAME, methodName);
            // Returns 1 when at least one line of the given document is still open (LineStatus
            // 'O'); an empty result means every line is closed.
            string select = "SELECT 1 from {0} WHERE [LineStatus] = 'O' and [DocEntry] = '{1}'";
            if (!string.IsNullOrEmpty(ExcuteGetValue(string.Format(select, tableName, CheckNameforSQL(sBaseDocEntry)), methodName)))
            {
                // Only sales orders get the sales wording; every other base document name gets the
                // purchase order partial-shipment message.
                if (baseDocumentName.Equals(TRANSACTION_SALES_ORDER))
                {
                    _WarningMessageList.Add(MESSAGE_PARTIAL_SHIPMENT);
                }
                else
                {
                    _WarningMessageList.Add(MESSAGE_PARTIAL_SHIPMENT_PurchaseOrder);
                }
            }
            LogMethodEnded(_sCLASS_NAME, methodName);
        }
        #endregion


        /// <summary>
        /// Check if sales order exist in database
        /// </summary>
        /// <param name="sDocNum"></param>
        /// <param name="sDocEntry"></param> 
        /// <param name="orderTable"></param>
        /// <param name="checkCancelOnly"></param> this is used by import ASN to avoid CardCode mismatch for Goods Issues and Order as there is no Card Code in InventoryDetailTransfer.
        /// <param name="xmlOrderNode"></param>
        /// <returns>Return true if the order is closed</returns>
        private bool CheckOrderNumber(ref string sDocNum, ref string sDocEntry, string orderTable, bool checkCancelOnly = false, XmlNode xmlOrderNode = null)
        {
            string methodName = "CheckSalesOrderNumber()";
            LogMethodStarted(_sCLASS_NAME, methodName);

            XElement xElOrder = null;
            string sDocStatus = null;
            string sCancelstatus = null;
            string sCardCode = null;

            // DocEntry wins over DocNum when both are supplied, because it is the unique key.
            string sField = string.IsNullOrEmpty(sDocEntry) ? "[DocNum] = '{0}'" : "[DocEntry] = '{0}'";
            string sKeyValue = string.IsNullOrEmpty(sDocEntry) ? sDocNum : sDocEntry;
            // With neither key supplied no query runs, xElOrder stays null and the missing-order
            // exception below is thrown.
            if (!string.IsNullOrEmpty(sDocEntry) || !string.IsNullOrEmpty(sDocNum))
            {
                xElOrder = ExcuteGetXElement(
                    string.Format(
                        "SELECT [DocEntry],[DocNum],[DocStatus],[CardCode],[CANCELED] FROM [" + orderTable + "] WHERE " + sField,
                        CheckNameforSQL(sKeyValue)),
                    orderTable,
                    methodName);
            }

            if (xElOrder != null)
            {
                // Only the first row is read. Writing DocEntry and DocNum back through the ref
                // parameters gives the caller both keys, even though it supplied only one.
                sDocEntry = xElOrder.Elements().First().Element(BSP_FIELD_DOC_ENTRY).Value;
                sDocNum = xElOrder.Elements().First().Element(BSP_FIELD_DOC_NUM).Value;
                sDocStatus = xElOrder.Elements().First().Element("DocStatus").Value;
                sCancelstatus = xElOrder.Elements().First().Element("CANCELED").Value;
                sCardCode = xElOrder.Elements().First().Element(BSP_FIELD_CARD_CODE).Value;
            }

            string orderName = "";

            // The name only fills the message templates; any other table leaves it empty.
            switch (orderTable)
            {
                case SAP_TABLE_SALESORDER:
                    orderName = "Sales";
                    break;
                case SAP_TABLE_PURCHASEORDER:
                    orderName = "Purchase";
                    break;
                case SAP_TABLE_GOODRECEIPTSPO:
                    orderName = "Invoice";
                    break;
                default:
                    break;
            }

            if (string.IsNullOrEmpty(sDocNum) || string.IsNullOrEmpty(sDocEntry))
            {
                // If default card code not found in the Order, Or Order not found in the system. throw exeception.    
                throw new Exception(
                    string.Format(MESSAGE_SALES_ORDER_DOESNOT_EXIST, orderName, sDocNum));
            }

            // With checkCancelOnly a closed order is accepted and only cancellation is rejected.
            // Otherwise a closed or cancelled order throws. So the method can return true only
            // when checkCancelOnly is set and DocStatus is "C".
            if (checkCancelOnly)
            {
                if (sCancelstatus == "Y")
                {
                    throw new Exception(
                        string.Format(MESSAGE_SALES_ORDER_CANCELED, orderName, sDocNum));
                }
            }
            else if (sDocStatus == "C" || sCancelstatus == "Y")
            {
                // throw if PO is closed.
                throw new Exception(
                    string.Format(MESSAGE_SALES_ORDER_CANCELED_CLOSED, orderName, sDocNum));
            }

            // The database card code is written into the request node, either replacing an
            // existing CardCode element or appending a new one. Later processing then uses the
            // order's business partner.
            if (xmlOrderNode != null && !string.IsNullOrEmpty(sCardCode))
            {
                // add Card Code if needed
                XmlNode xCardCode = xmlOrderNode.SelectSingleNode(BSP_FIELD_CARD_CODE);
                if (xCardCode == null)
                {
                    xCardCode = xmlOrderNode.OwnerDocument.CreateNode(XmlNodeType.Element, BSP_FIELD_CARD_CODE, null);
                    xCardCode.InnerText = sCardCode;
                    xmlOrderNode.AppendChild(xCardCode);
                }
                else
                {
                    xCardCode.InnerText = sCardCode;
                }
            }
            LogMethodEnded(_sCLASS_NAME, methodName);

            if (sDocStatus == "C")
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Create sales document base on xml content which include the import/export information.
        /// </summary>
        /// <param name="xmlRequest"></param>
        /// <param name="iSoKey">Key of the created sales document</param>
        /// <param name="iSoID">Number of the created sales document</param>
        /// <param name="bCreateSalesDocumentParterSetting"></param>
        /// <param name="specialLines"></param>
        private void CreateSalesDocument(XmlNode xmlRequest, ref int iSoKey, ref int iSoID, ref bool bCreateSalesDocumentParterSetting, List<XmlNode> specialLines)
        {
            string methodName = "CreateSalesDocument()";
            LogMethodStarted(_sCLASS_NAME, methodName);
            try
            {
                // A path starting with // searches from the document root, so the first header and
                // all lines anywhere in the owning document are taken, not only those under
                // xmlRequest.
                XmlNode xmlHeader = xmlRequest.SelectSingleNode(string.Format("//{0}", XML_HEADER));
                List<XmlNode> xmlLinesList = xmlRequest.SelectNodes(string.Format("//{0}", XML_LINE)).Cast<XmlNode>().ToList();

                //pre-process XML
                string sASNType = string.Empty;
                // A missing ASN element is passed as an empty string, and CheckAsnType decides
                // whether that is valid and writes the resolved type into sASNType.
                string sASNTypeInXML = xmlHeader[BSP_FIELD_U_TRC_ASNT] != null ? xmlHeader[BSP_FIELD_U_TRC_ASNT].InnerText : string.Empty;
                if (!CheckAsnType(sASNTypeInXML, ref sASNType))
                {
                    throw new Exception(
                        string.Format(MESSAGE_INVALID_ASN_TYPE_EXPORT, sASNTypeInXML));
                }

                int iLastDocNumber = 0;

                // Only the last space-separated word of the resolved type is stored. For example,
                // a resolved value ending in "NoASN" is stored as "No ASN".
                xmlHeader[BSP_FIELD_U_TRC_ASNT].InnerText = sASNType.Split(' ').Last() == "NoASN" ? "No ASN" : sASNType.Split(' ').Last();
                //partner level
                if (_sOldCardCode != null)
                {
                    // A remembered _sOldCardCode takes precedence over the header card code when
                    // loading partner settings, which are always loaded under the "Purchase Order"
                    // label.
                    GetPartnerLevelConfigSettings(_sOldCardCode, "Purchase Order");
                }
                else
                {
                    GetPartnerLevelConfigSettings(xmlHeader[BSP_FIELD_CARD_CODE].InnerText, "Purchase Order");
                }
                LogTrace("got partConfigSettings:");
                // This flag is also returned to the caller through the ref parameter, and it
                // decides whether later setting reads and draft numbering use partner-level
                // values.
                bCreateSalesDocumentParterSetting = _oConfigSettings.GetBoolValue(FRAMEWORK_PARAM_PARTNER_LEVEL, false);
                string sSalesDocument = _oConfigSettings.GetValue(FRAMEWORK_PARAM_CREATE_SALES_DOCUMENT, DOCUMENTTYPE_SALES_ORDER, bCreateSalesDocumentParterSetting);
                if (string.IsNullOrEmpty(sSalesDocument.Trim()))
                {
                    sSalesDocument = TRANSACTION_SALES_ORDER;
                }

                SAPbobsCOM.BoObjectTypes eSalesDocumentType;
                int iObjCode = 0;
                string tableTaxExtension = string.Empty;
                string tableLines = string.Empty;
                string tableBOM = string.Empty;

                LogTrace("sSalesDocument:" + sSalesDocument);
                // Spaces are removed and the text is upper-cased before matching, so spacing and
                // case in the setting do not matter; any unmatched value falls back to a sales
                // order. Drafts use the sales order object code with the draft tables, and only
                // quotations skip FixCommisssion.
                switch (sSalesDocument.Replace(" ", string.Empty).ToUpper())
                {
                    case DOCUMENTTYPE_DRAFT_SALES_ORDER:
                        eSalesDocumentType = SAPbobsCOM.BoObjectTypes.oDrafts;
                        tableBOM = SAP_TABLE_DRAFT;
                        iObjCode = OBJECT_TYPE_SALESORDER;
                        tableTaxExtension = SAP_TABLE_DRAFT_TAX_EXTENSION;
                        tableLines = SAP_TABLE_DRAFT_DETAIL;
                        FixCommisssion(xmlRequest);
                        break;

                    case DOCUMENTTYPE_QUOTATION:
                        eSalesDocumentType = SAPbobsCOM.BoObjectTypes.oQuotations;
                        tableBOM = SAP_TABLE_QUOTATION;
                        iObjCode = OBJECT_TYPE_QUOTATION;
                        tableTaxExtension = SAP_TABLE_QUOTATION_TAX_EXTENSION;
                        tableLines = SAP_TABLE_QUOTATION_DETAIL;
                        break;

                    case DOCUMENTTYPE_SALES_ORDER:
                    default:
                        eSalesDocumentType = SAPbobsCOM.BoObjectTypes.oOrders;
                        tableBOM = SAP_TABLE_SALESORDER;
                        iObjCode = OBJECT_TYPE_SALESORDER;
                        tableTaxExtension = SAP_TABLE_SALESORDER_TAX_EXTENSION;
                        FixCommisssion(xmlRequest);
                        tableLines = SAP_TABLE_SALESORDER_DETAIL;
                        break;
                }
                // Create SAP sales document object
                SAPbobsCOM.Documents oSalesDocument = (SAPbobsCOM.Documents)_oCompany.GetBusinessObject(eSalesDocumentType);

                //20170123 draft document use manual document number
                LogTrace("documenttype:" + eSalesDocumentType.ToString());
                LogTrace("bCreateSalesDocumentParterSetting:" + bCreateSalesDocumentParterSetting.ToString());
                // Manual numbering applies only to drafts under partner-level settings. Series -1
                // together with HandWritten lets a supplied DocNum stand, and DocNum is set only
                // when GetNextDraftDocNum returns a non-zero value.
                if (eSalesDocumentType == SAPbobsCOM.BoObjectTypes.oDrafts && bCreateSalesDocumentParterSetting)
                {
                    iLastDocNumber = GetNextDraftDocNum(bCreateSalesDocumentParterSetting);
                    LogTrace("lastDocNum:" + iLastDocNumber.ToString());
                    if (iLastDocNumber != 0)
                    {
                        oSalesDocument.DocNum = iLastDocNumber;
                    }
                    oSalesDocument.Series = -1;
                    oSalesDocument.HandWritten = SAPbobsCOM.BoYesNoEnum.tYES;
                }

                // for Document draft template programe need.
                oSalesDocument.DocObjectCodeEx = iObjCode.ToString();

                // Set GUID to the po in order to get po key.
                string sGUID = Guid.NewGuid().ToString();

                // GRPO has duplicate PONum/PurchaseNo for each line so need to check/clear on header 
                ProcessDuplicatePONum(xmlHeader, tableBOM, iObjCode, bCreateSalesDocumentParterSetting);

                // Process Series needs to be before ProcessHeader so new edition in header can be assigned.
                ProcessSeries(oSalesDocument, iObjCode, sSalesDocument);
                // The document type is passed in the same normalised form used by the switch
                // above.
                ProcessHeader(xmlHeader, oSalesDocument, sSalesDocument.Replace(" ", string.Empty).ToUpper(), null, sGUID);
                // Agreement references have to be attached to the line nodes before ProcessLines
                // reads those nodes.
                if (xmlHeader["TRC_AgreementNo"] != null)
                {
                    FindBaseAgrmtRowNum(xmlHeader["TRC_AgreementNo"].InnerText, xmlLinesList);
                }
                ProcessLines(xmlHeader, xmlLinesList, oSalesDocument, sSalesDocument.Replace(" ", string.Empty).ToUpper(), bCreateSalesDocumentParterSetting, "", "", false, false, false, false, false, specialLines);

                var hasApproved = false;
                // Save sales document
                if ((oSalesDocument.Add() != 0))
                {
                    int errorCode = 0;
                    string errorMessage = string.Empty;
                    _oCompany.GetLastError(out errorCode, out errorMessage);
                    throw new Exception(errorMessage);
                }
                else
                {
                    // Return saved document key
                    hasApproved = false;
                    // GetDocEntryByGUID also reports whether approval turned the document into a
                    // draft. int.Parse throws if no key is found.
                    iSoKey = int.Parse(GetDocEntryByGUID(sGUID, tableBOM, ref hasApproved));

                    // Reloading the saved document gives InsertSpecialLines the stored lines, with
                    // their tree types and user fields, and an object that can be updated.
                    oSalesDocument.GetByKey(iSoKey);

                    if (specialLines != null && specialLines.Count > 0)
                    {
                        // Special lines are inserted only after the first save, because they are
                        // placed by the indexes of the saved lines, including exploded BOM
                        // components.
                        InsertSpecialLines(specialLines, oSalesDocument);
                    }

                    // When approval produced a draft, the later field and BOM updates must target
                    // the draft tables with the sales order object code.
                    if (hasApproved)
                    {
                        tableLines = SAP_TABLE_DRAFT_DETAIL;
                        tableTaxExtension = SAP_TABLE_DRAFT_TAX_EXTENSION;
                        iObjCode = OBJECT_TYPE_SALESORDER;
                        _WarningMessageList.Add(string.Format("A Draft {0} is created by Approval Process", sSalesDocument));
                    }

                    ManuallyUpadateFields(iSoKey.ToString(), tableTaxExtension, iObjCode.ToString());
                    // DocNum is read before the document reference is dropped on the next line.
                    iSoID = oSalesDocument.DocNum;
                    oSalesDocument = null;

                    UpdateBOMInfo(iSoKey, tableLines, iObjCode.ToString(), bCreateSalesDocumentParterSetting, eSalesDocumentType);
                }

                // When approval produced a draft, the warning and its document label are prefixed
                // with "Draft".
                WriteDocWarningMessage(_WarningMessageList, hasApproved ? string.Format("Draft {0}", sSalesDocument) : sSalesDocument, iSoKey.ToString(), iSoID.ToString());

                _ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Info, STATUS_MESSAGE_OK, TransactionMode.Export, sSalesDocument, iSoKey.ToString(), iSoID.ToString()));

            }
            catch (Exception e)
            {
                LogException(e);
                // The COM error code, found in either the outer or the inner message, marks a
                // server error. Retry settings are re-read each time and the shared failure
                // counter is incremented. A non-numeric retry setting makes TryParse set the limit
                // to 0.
                if (e.Message.Contains("0x80010105") || (e.InnerException != null && e.InnerException.Message.Contains("0x80010105")))
                {
                    _bEnableReprocessServerError = _oConfigSettings.GetBoolValue(FRAMEWORK_PARAM_ENABLE_SERVER_ERROR_RETRY, false, false);
                    string _defaultRoundTimes1 = _oConfigSettings.GetValue(FRAMEWORK_PARAM_SERVER_ERROR_RETRY_TIMES, string.Empty, false);
                    if(!string.IsNullOrEmpty(_defaultRoundTimes1))
                    {
                        int.TryParse(_defaultRoundTimes1, out _iDefaultRoundTimes);
                    }
                    _bServerError = true;
                    _iServerErrorTimes++;
                }
                else
                {
                    _bServerError = false;
                }
                // While the counter is within the configured limit the exception is rethrown
                // without an error status, so the failure can be retried. For example, with a
                // limit of 3 the first three server errors rethrow silently and the fourth records
                // an error status. Other errors clear _bServerError but leave the counter
                // unchanged.
                if (_bEnableReprocessServerError && _bServerError && _iServerErrorTimes > 0 && _iServerErrorTimes <= _iDefaultRoundTimes)
                {
                    throw e;
                }
                // The inner exception message is preferred for the error status, because the DI
                // API message is often wrapped.
                if (e.InnerException != null)
                {
                    _ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Error, e.InnerException.Message, TransactionMode.Export));
                }
                else
                {
                    _ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Error, e.Message, TransactionMode.Export));
                }

                throw e;
            }
            // Reached only on success, because every failure path above rethrows.
            LogMethodEnded(_sCLASS_NAME, methodName);
        }


        private List<XmlNode> GetSpecialLines(XmlNode xmlRequest)
        {
            List<XmlNode> specialLines = new List<XmlNode>();
            // The lines are copied into a list, so removing nodes inside the loop does not disturb
            // the iteration.
            List<XmlNode> xmlLinesList = xmlRequest.SelectNodes(string.Format("//{0}", XML_LINE)).Cast<XmlNode>().ToList();

            string afterLineNumber = "-1";
            string sItemCode = "";
            string sBarCode = "";
            string sSubCatNum = "";
            string sRuleLineNumber = "";

            // Lines are walked in document order. Text and subtotal lines take the line number,
            // item code, barcode and sub-catalogue number of the last line that had no line type.
            // For example, item A with line number 1, then a text line, then item B gives the text
            // line A and 1. A special line before any item line gets empty values.
            foreach (var line in xmlLinesList)
            {
                XmlNode xmlLineType = line.SelectSingleNode(XML_LINE_TYPE);
                XmlNode xmlRuleLineNumber = line.SelectSingleNode(BSP_FIELD_U_TRC_LNUM);
                XmlNode xmlItemCode = line.SelectSingleNode(BSP_FIELD_ITEM_CODE);
                XmlNode xmlCodeBar1 = line.SelectSingleNode(BSP_FIELD_CODE_BARS);
                XmlNode xmlCodeBar2 = line.SelectSingleNode("BarCode");
                XmlNode xmlSubCatNum = line.SelectSingleNode("SubCatNum");

                if (xmlLineType != null && !string.IsNullOrEmpty(xmlLineType.InnerText))
                {
                    var sLineType = xmlLineType.InnerText.ToUpper();

                    // Six codes are accepted: short, long and enum-style names for text and
                    // subtotal lines. Any other non-empty type keeps the line in the request, but
                    // it does not update the remembered values.
                    if (sLineType == "T" || sLineType == "TEXT" || sLineType == "DSLT_TEXT" ||
                        sLineType == "S" || sLineType == "SUBTOTAL" || sLineType == "DSLT_SUBTOTAL")
                    {
                        // The deep clone stays in the same owner document, so attributes created
                        // from that document can be attached to it. AfterLine starts as "-1" and
                        // is corrected by InsertSpecialLines.
                        XmlNode specialLine = line.Clone();

                        // set after line number
                        XmlAttribute afterLine = specialLine.OwnerDocument.CreateAttribute("AfterLine");
                        afterLine.Value = afterLineNumber;
                        specialLine.Attributes.Append(afterLine);

                        XmlAttribute lineNumber = specialLine.OwnerDocument.CreateAttribute(BSP_FIELD_U_TRC_LNUM);
                        lineNumber.Value = sRuleLineNumber;
                        specialLine.Attributes.Append(lineNumber);

                        XmlAttribute itemCode = specialLine.OwnerDocument.CreateAttribute(BSP_FIELD_ITEM_CODE);
                        itemCode.Value = sItemCode;
                        specialLine.Attributes.Append(itemCode);

                        XmlAttribute barCode = specialLine.OwnerDocument.CreateAttribute("BarCode");
                        barCode.Value = sBarCode;
                        specialLine.Attributes.Append(barCode);

                        XmlAttribute subCatNum = specialLine.OwnerDocument.CreateAttribute("SubCatNum");
                        subCatNum.Value = sSubCatNum;
                        specialLine.Attributes.Append(subCatNum);

                        specialLines.Add(specialLine);

                        // The original is removed so that ProcessLines builds only item lines from
                        // the request.
                        line.ParentNode.RemoveChild(line);
                    }
                }
                else
                {
                    if (xmlRuleLineNumber != null)
                    {
                        sRuleLineNumber = xmlRuleLineNumber.InnerText;
                    }
                    else
                    {
                        sRuleLineNumber = "";
                    }
                    if (xmlItemCode != null)
                    {
                        sItemCode = xmlItemCode.InnerText;
                    }
                    else
                    {
                        sItemCode = "";
                    }

                    if (xmlCodeBar1 != null || xmlCodeBar2 != null)
                    {
                        // A BarCode element takes precedence over the code-bars field when both
                        // exist.
                        sBarCode = xmlCodeBar2 != null ? xmlCodeBar2.InnerText : xmlCodeBar1.InnerText;
                    }
                    else
                    {
                        sBarCode = "";
                    }

                    if (xmlSubCatNum != null)
                    {
                        sSubCatNum = xmlSubCatNum.InnerText;
                    }
                    else
                    {
                        sSubCatNum = "";
                    }
                }
            }

            return specialLines;
        }

        private void InsertSpecialLines(List<XmlNode> specialLines, SAPbobsCOM.Documents oDocument)
        {
            try
            {
                var oLines = oDocument.Lines;
                int iLineCount = oLines.Count;
                Dictionary<string, int> sFieldNamesSpecialLines = null;
                // Each saved line is checked to see which special lines belong after it. The
                // U_TRC_LNum user field is found by scanning field names, and the value stays
                // empty when the field does not exist.
                for (int i = 0; i < iLineCount; i++)
                {
                    oLines.SetCurrentLine(i);
                    string itemCode = oLines.ItemCode;
                    string linNum = "";
                    int uLinNumIndex= 0;
                    bool exist = false;
                    for (int j = 0; j <= oDocument.Lines.UserFields.Fields.Count - 1; j++)
                    {
                        if (oDocument.Lines.UserFields.Fields.Item(j).Name == "U_TRC_LNum")
                        {
                            uLinNumIndex = j;
                            exist = true;
                            break;
                        }
                    }
                    if (exist)
                    {
                        linNum = oLines.UserFields.Fields.Item(uLinNumIndex).Value.ToString();
                    }

                    // Ingredient lines of an exploded BOM are skipped, so a special line can only
                    // attach to a parent or to an ordinary item line.
                    if (oLines.TreeType != SAPbobsCOM.BoItemTreeTypes.iIngredient) //don't process explode item 
                    {
                        // A special line matches when both its item code and its line number
                        // attributes equal this line's values. If several saved lines match, the
                        // last one processed sets AfterLine, and special lines with no match keep
                        // "-1".
                        var specialLinesToInsert = specialLines.Where(e => (e.Attributes[BSP_FIELD_ITEM_CODE] != null ? e.Attributes[BSP_FIELD_ITEM_CODE].Value : null) == itemCode && (e.Attributes[BSP_FIELD_U_TRC_LNUM] != null ? e.Attributes[BSP_FIELD_U_TRC_LNUM].Value : null) == linNum).ToList();
                        if (specialLinesToInsert != null)
                        {
                            string afterLine = i.ToString();

                            // get the last sub item index
                            if (oLines.TreeType == SAPbobsCOM.BoItemTreeTypes.iSalesTree)
                            {
                                for (int j = i + 1; j < iLineCount; j++)
                                {
                                    oLines.SetCurrentLine(j);
                                    if (oLines.TreeType != SAPbobsCOM.BoItemTreeTypes.iIngredient)
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        afterLine = j.ToString();
                                    }
                                }
                            }

                            foreach (XmlNode line in specialLinesToInsert)
                            {
                                line.Attributes["AfterLine"].Value = afterLine;
                            }
                        }
                    }
                }

                // Special lines are added in numeric order of AfterLine. OrderBy is stable, so
                // lines with the same anchor keep their original request order.
                foreach (XmlNode line in specialLines.OrderBy(e => int.Parse(e.Attributes["AfterLine"].Value)))
                {
                    // The AfterLine attribute is copied into an AfterLineNumber child element, so
                    // the generic field loop below sets the insertion position like any other
                    // field.
                    XmlNode xmlAfterLineNumber = line.SelectSingleNode("AfterLineNumber");
                    if (xmlAfterLineNumber == null)
                    {
                        xmlAfterLineNumber = line.OwnerDocument.CreateNode(XmlNodeType.Element, "AfterLineNumber", null);
                        line.AppendChild(xmlAfterLineNumber);
                    }
                    xmlAfterLineNumber.InnerText = line.Attributes["AfterLine"].Value;

                    XmlNode xmlLineText = line.SelectSingleNode("LineText");
                    XmlNode xmlItemCode = line.SelectSingleNode(BSP_FIELD_ITEM_CODE);
                    if (xmlLineText == null)
                    {
                        xmlLineText = line.OwnerDocument.CreateNode(XmlNodeType.Element, "LineText", null);
                        line.AppendChild(xmlLineText);
                    }

                    // An empty text defaults to the special line's own ItemCode element, if it has
                    // one.
                    if (string.IsNullOrEmpty(xmlLineText.InnerText) && xmlItemCode != null && !string.IsNullOrEmpty(xmlItemCode.InnerText))
                    {
                        xmlLineText.InnerText = xmlItemCode.InnerText;
                    }

                    // This assumes every special line still has its line-type element, which
                    // GetSpecialLines guarantees for the lines it produces. A value outside the
                    // listed codes leaves the previous LineType in place.
                    switch (line.SelectSingleNode(XML_LINE_TYPE).InnerText.ToUpper())
                    {
                        case "S":
                        case "SUBTOTAL":
                        case "DSLT_SUBTOTAL":
                            oDocument.SpecialLines.LineType = SAPbobsCOM.BoDocSpecialLineType.dslSubtotal;
                            break;
                        case "T":
                        case "TEXT":
                        case "DSLT_TEXT":
                            oDocument.SpecialLines.LineType = SAPbobsCOM.BoDocSpecialLineType.dslText;
                            break;
                    }

                    SAPbobsCOM.Fields oFields = GetOFields(oDocument.SpecialLines, typeof(SAPbobsCOM.IDocument_SpecialLines));

                    // The field-name cache is built from the first special line and reused for the
                    // rest.
                    if (sFieldNamesSpecialLines == null)
                    {
                        sFieldNamesSpecialLines = CreateCaheFieldDic(oFields);
                    }

                    foreach (XmlNode oNode in line.ChildNodes)
                    {
                        // Every child except the line type is mapped by name onto the special-line
                        // fields, including the AfterLineNumber and LineText added above.
                        if (oNode.Name != XML_LINE_TYPE)
                        {
                            SetValue(oNode.Name, oNode.InnerText, oDocument.SpecialLines, typeof(SAPbobsCOM.IDocument_SpecialLines), oFields, sFieldNamesSpecialLines);
                        }
                    }

                    // Add commits the current special-line entry and starts a new one. Nothing
                    // reaches the database until Update below.
                    oDocument.SpecialLines.Add();
                    releaseCOMObj(oFields);

                }

                // All special lines are saved by one Update of the already added document; a
                // non-zero return throws the company's last error.
                if (oDocument.Update() != 0)
                {
                    int errorCode = 0;
                    string errorMessage = string.Empty;
                    _oCompany.GetLastError(out errorCode, out errorMessage);
                    throw new Exception(errorMessage);
                }

            }
            catch (Exception ex)
            {
                // Any failure, including the Update error, surfaces as a single exception whose
                // message starts with the insertion prefix.
                throw new Exception("Fail to insert speical lines: " + ex.Message);
            }
        }

        /// <summary>
        /// Use agreement number and database to fill out the agreement object reference number and row number.
        /// </summary>
        /// <param name="AgreementNo">Agreement No determine which agreement will be check</param>
        /// <param name="xmlLinesList">The lines that need to be add reference</param>
        private void FindBaseAgrmtRowNum(string AgreementNo, List<XmlNode> xmlLinesList)
        {
            string methodName = "FindBaseAgrmtRowNum";
            LogMethodStarted(_sCLASS_NAME, methodName);

            // The query joins agreement lines to their header and filters by the agreement number
            // user field. It returns item code, agreement line number and the agreement's absolute
            // ID, read below by column index 0, 1 and 2.
            string selectAgreement = "select [OAT1].[ItemCode],[OAT1].[AgrLineNum],[OOAT].[AbsID]  from [OAT1]\r\n" +
                                "left join [OOAT] on [OAT1].[AgrNo] = [OOAT].[AbsID]\r\n" +
                                "where [OOAT].[U_TRC_AgreementNo] = '{0}'";

            Recordset rs = (Recordset)_oCompany.GetBusinessObject(BoObjectTypes.BoRecordset);
            if (ExecuteRecordset(ref rs, string.Format(selectAgreement, CheckNameforSQL(AgreementNo)), methodName))
            {
                rs.MoveFirst();
                while (!rs.EoF)
                {
                    //use temp xml node to store those data. it will be remove in the mapping rule. 
                    XmlNode xmlParentNode = xmlLinesList.Where(l => l[BSP_FIELD_ITEM_CODE] != null && l[BSP_FIELD_ITEM_CODE].InnerText.Equals(rs.Fields.Item(0).Value.ToString())).FirstOrDefault();
                    if (xmlParentNode != null)
                    {
                        // The element named AgreementNo carries the agreement's absolute ID, not
                        // the text agreement number used in the query.
                        XmlNode xmlAbsID = xmlParentNode.OwnerDocument.CreateElement("AgreementNo");
                        xmlAbsID.InnerText = rs.Fields.Item(2).Value.ToString();
                        XmlNode XmlItemLineNo = xmlParentNode.OwnerDocument.CreateElement("AgreementRowNumber");
                        XmlItemLineNo.InnerText = rs.Fields.Item(1).Value.ToString();
                        xmlParentNode.AppendChild(xmlAbsID);
                        xmlParentNode.AppendChild(XmlItemLineNo);
                    }

                    rs.MoveNext();
                }
            }
            rs = null;
            LogMethodEnded(_sCLASS_NAME, methodName);
        }

        #endregion

    }
}
