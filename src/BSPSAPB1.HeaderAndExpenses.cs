/*
 * Checks incoming headers for duplicate purchase-order or invoice numbers, copies header XML onto
 * an SAP Business One document, and links freight (additional expenses) back to the sales order it
 * came from. ProcessHeader picks the address and expense steps by document type, then writes every
 * header child through SetValue using a field cache built from the document's Fields.
 * ProcessHeaderDefaultUDF fills empty or missing header UDF elements from a stored document before
 * the header is applied. The GetDocEntryByGUID overloads find a document by the lookup UDF. The
 * three expense methods read open RDR3 (header) or RDR2 (line) freight rows and either relink
 * existing expense lines by ExpenseCode or add new ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Obdalia.Int.Platform.BSPPlugin;
using System.Xml.Linq;
using Obdalia.Pub.Utils;

namespace Obdalia.Int.Platform.BSPSAPB1
{
    public partial class BSPSAPB1 : BSPBasePlugin
    {
        #region Local variables


        const string BSP_FIELD_U_TRC_PONM = "U_TRC_PONm";
        const string BSP_FIELD_U_TRC_ConsSt = "U_TRC_ConsSt";
        const string BSP_FIELD_U_TRC_StAb = "U_TRC_StAb";
        /// <summary>
        /// The field that ProcessHeader writes the caller's GUID into, and that both
        /// GetDocEntryByGUID overloads search on.
        /// </summary>
        const string BSP_FIELD_U_TRC_GUID = "U_TRC_DocLookupID";
        #endregion


        /// <summary>
        /// Throws when an uncancelled document in sQueryTable already has this CardCode and PO
        /// value, plus the store value when one is present. Nothing is checked unless the
        /// duplicate-PO parameter is on; bDuplicatePOParterSetting is passed to the config lookup
        /// alongside the parameter name.
        /// </summary>
        private void ProcessDuplicatePONum(XmlNode xmlHeader, string sQueryTable, int iObjectCode, bool bDuplicatePOParterSetting)
        {
            string sMethodName = "ProcessDuplicatePONum()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);
            if (_oConfigSettings.GetBoolValue(FRAMEWORK_PARAM_DUPLICATE_PO, false, bDuplicatePOParterSetting))
            {
                // The mode text picks the column pair, and a missing setting becomes empty so the
                // Equals and StartsWith calls below cannot hit null. With an empty or unknown mode
                // the defaults stay: U_TRC_PONm plus ShipToCode.
                string sDuplicatePOCheck = _oConfigSettings.GetValue("DuplicatePOCheck") ?? string.Empty;
                string sDuplicatePOSql = "SELECT 1 FROM {0} WHERE [CardCode] = '{1}' AND [CANCELED] = 'N' ";
                string sDuplicatePOAdditonalSql = " AND [U_TRC_PONm] = '{0}'";
                string sDuplicatePOShipToAdditonalSql = @" AND [ShipToCode] = '{0}'";
                string sDuplicatePOObjTypeAdditonalSql = " AND [ObjType] = {0}";
                string sDuplicatePOErrorMessage = "Error: Duplicate PO #: {0}";
                string sDuplicatePOShipToErrorMessage = " and Store #: {0}";
                string po = xmlHeader[BSP_FIELD_U_TRC_PONM]?.InnerText;
                string store = xmlHeader[BSP_FIELD_SHIP_TO_CODE]?.InnerText;
                // With the three named modes, the store column switches from ShipToCode to
                // U_TRC_ConsSt. An "Abbreviation" mode switches it again to U_TRC_StAb. For
                // example, "Purchase Order Number and Store Abbreviation" ends up filtering on
                // U_TRC_PONm and U_TRC_StAb, and reads the store from the U_TRC_StAb header
                // element.
                if (sDuplicatePOCheck.Equals("Purchase Order Number and Store Number") ||
                    sDuplicatePOCheck.Equals("NumAtCard and Store Number") ||
                    sDuplicatePOCheck.Equals("Purchase Order Number and Store Abbreviation"))
                {
                    sDuplicatePOShipToAdditonalSql = @"AND [U_TRC_ConsSt] = '{0}'";
                    store = xmlHeader[BSP_FIELD_U_TRC_ConsSt]?.InnerText;
                    if (sDuplicatePOCheck.EndsWith("Abbreviation"))
                    {
                        sDuplicatePOShipToAdditonalSql = @"AND [U_TRC_StAb] = '{0}'";
                        store = xmlHeader[BSP_FIELD_U_TRC_StAb]?.InnerText;
                    }
                }
                else
                {
                    // In the default ShipToCode mode, the message labels the store with the
                    // ship-to field constant instead of "Store #".
                    sDuplicatePOShipToErrorMessage = sDuplicatePOShipToErrorMessage.Replace("Store #", BSP_FIELD_SHIP_TO_CODE);
                }

                // Applied after the store choice, so a mode starting with the NumAtCard constant
                // swaps only the PO column, PO value and message label, and keeps the store column
                // chosen above.
                if (sDuplicatePOCheck.StartsWith(BSP_FIELD_NUM_AT_CARD))
                {
                    sDuplicatePOAdditonalSql = sDuplicatePOAdditonalSql.Replace("[U_TRC_PONm]", "[NumAtCard]");
                    po = xmlHeader[BSP_FIELD_NUM_AT_CARD]?.InnerText;
                    sDuplicatePOErrorMessage = sDuplicatePOErrorMessage.Replace("PO #", BSP_FIELD_NUM_AT_CARD);
                }
                string sql = string.Empty;
                string msg = string.Empty;
                // With no PO value the check is skipped entirely. The store clause is added only
                // when the store element has text, so a header without a store is matched on PO
                // alone.
                if (!string.IsNullOrEmpty(po))
                {
                    sql = string.Format(sDuplicatePOSql, sQueryTable, EscapeCharacter(xmlHeader[BSP_FIELD_CARD_CODE].InnerText)) + string.Format(sDuplicatePOAdditonalSql, EscapeCharacter(po));
                    msg = string.Format(sDuplicatePOErrorMessage, po);
                    if (!string.IsNullOrEmpty(store))
                    {
                        sql += string.Format(sDuplicatePOShipToAdditonalSql, EscapeCharacter(store));
                        msg += string.Format(sDuplicatePOShipToErrorMessage, store);
                    }

                    // Only the drafts table gets the ObjType filter, taking iObjectCode as the
                    // type, so drafts of other document types are not reported as duplicates.
                    if (sQueryTable == SAP_TABLE_DRAFT)
                    {
                        sql += string.Format(sDuplicatePOObjTypeAdditonalSql, iObjectCode);
                    }

                    // A non-empty result from the SELECT 1 query counts as an existing duplicate
                    // and aborts processing with the built message.
                    if (!string.IsNullOrEmpty(ExcuteGetValue(sql, sMethodName)))
                    {
                        throw new Exception(string.Format(msg, po, store));
                    }
                }

            }
            LogMethodEnded(_sCLASS_NAME, sMethodName);
        }

        /// <summary>
        /// Throws when an uncancelled document in sQueryTable already has this CardCode and
        /// NumAtCard, and, in the default mode, the same U_TRC_ConsSt store. Runs only when the
        /// duplicate-invoice parameter is on for the partner setting.
        /// </summary>
        private void ProcessDuplicateInvNum(XmlNode xmlHeader, string sQueryTable, bool bPartnerSetting)
        {
            string sMethodName = "ProcessDuplicateInvNum()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);
            var sInvoiceNum = string.Empty;

            sInvoiceNum = xmlHeader.SelectSingleNode(BSP_FIELD_NUM_AT_CARD) == null ? string.Empty : xmlHeader.SelectSingleNode(BSP_FIELD_NUM_AT_CARD).InnerText;
            if (_oConfigSettings.GetBoolValue(FRAMEWORK_PARAM_DUPLICATE_INV, false, bPartnerSetting))
            {

                // Both a missing and an empty setting fall back to "Customer Ref. NO. and Store
                // Number". Any other text checks NumAtCard alone.
                string sDuplicateInvoiceCheck = _oConfigSettings.GetValue("DuplicateInvoiceCheck", "Customer Ref. NO. and Store Number", bPartnerSetting);
                sDuplicateInvoiceCheck = string.IsNullOrEmpty(sDuplicateInvoiceCheck) ? "Customer Ref. NO. and Store Number" : sDuplicateInvoiceCheck;

                var sDuplicateInvoiceSql = "SELECT 1 FROM {0} WHERE [CardCode] = '{1}' AND [CANCELED] = 'N' ";
                var sDuplicateInvoiceAdditonalSql = " AND [NumAtCard] = '{0}'";
                var sDuplicateInvoiceStoreAdditonalSql = " AND [U_TRC_ConsSt] = '{0}'";
                var sDuplicateInvoiceErrorMessage = "Error: Duplicate NumAtCard: {0}";
                var sDuplicateInvoiceStoreErrorMessage = " and Store #: {0}";
                string invoiceNum = sInvoiceNum;
                string store = xmlHeader[BSP_FIELD_U_TRC_ConsSt]?.InnerText;

                string sql = string.Empty;
                string msg = string.Empty;
                // An empty or absent NumAtCard skips the check. In store mode the store clause and
                // message are appended even when the store element has no text.
                if (!string.IsNullOrEmpty(invoiceNum))
                {
                    sql = string.Format(sDuplicateInvoiceSql, sQueryTable, EscapeCharacter(xmlHeader[BSP_FIELD_CARD_CODE].InnerText)) + string.Format(sDuplicateInvoiceAdditonalSql, EscapeCharacter(invoiceNum));
                    msg = string.Format(sDuplicateInvoiceErrorMessage, invoiceNum);
                    if (sDuplicateInvoiceCheck.Equals("Customer Ref. NO. and Store Number"))
                    {
                        sql += string.Format(sDuplicateInvoiceStoreAdditonalSql, EscapeCharacter(store));
                        msg += string.Format(sDuplicateInvoiceStoreErrorMessage, store);
                    }
                    if (!string.IsNullOrEmpty(ExcuteGetValue(sql, sMethodName)))
                    {
                        throw new Exception(string.Format(msg, invoiceNum, store));
                    }
                }
            }

            LogMethodEnded(_sCLASS_NAME, sMethodName);
        }

        /// <summary>
        /// Fills oDocument from the header XML, and the order of steps matters: the type-specific
        /// address and expense handling runs first, then every header child is written, then the
        /// GUID. Any type not listed below gets no address or expense step, only the generic field
        /// copy.
        /// </summary>
        private void ProcessHeader(XmlNode xmlHeader, SAPbobsCOM.Documents oDocument, string sDocumentType, SAPbobsCOM.AddressExtension sourceAddress = null, string GUID = "")
        {
            string sMethodName = "ProcessHeader()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);

            Type oType = typeof(SAPbobsCOM.IDocuments);
            // dCacheFields is built once from the document's Fields and handed to every SetValue
            // call below, so each field is looked up through this one map.
            SAPbobsCOM.Fields oFields = GetOFields(oDocument, oType);
            Dictionary<string, Int32> dCacheFields = CreateCaheFieldDic(oFields);
            if (sDocumentType == DOCUMENTTYPE_QUOTATION || sDocumentType == DOCUMENTTYPE_SALES_ORDER || sDocumentType == DOCUMENTTYPE_DRAFT_SALES_ORDER)
            {
                ProcessDefaultAutoPack(xmlHeader);
                // Sales-type documents with no DocDueDate get the current time written now; a due
                // date present in the header is still applied by the loop below.
                if (xmlHeader[BSP_FIELD_DOC_DUE_DATE] == null)
                {
                    SetValue(BSP_FIELD_DOC_DUE_DATE, DateTime.Now.ToString(), oDocument, oType, oFields, dCacheFields);
                }
                // A draft sales order is given the sales-order object code before any fields are
                // set.
                if(sDocumentType == DOCUMENTTYPE_DRAFT_SALES_ORDER) { 
                    oDocument.DocObjectCode = (SAPbobsCOM.BoObjectTypes)OBJECT_TYPE_SALESORDER;
                }
                // The shared _ManuallyUpadateFields is replaced with an empty dictionary before
                // ProcessAddress, so entries from an earlier document do not carry over. Only the
                // sales, PO acknowledgment and PO change branches reset it.
                _ManuallyUpadateFields = new Dictionary<string, string>();
                ProcessAddress(xmlHeader, oDocument);
                ProcessAdditionalExpenses(xmlHeader, oDocument);
            }
            else if (sDocumentType == "Purchase Order")
            {
                // The PayToCode element is taken out of the XML itself, so the generic loop below
                // never writes it. The ship-to address comes from sourceAddress instead of
                // ProcessAddress.
                if (xmlHeader[BSP_FIELD_PAY_TO_CODE] != null) {
                    xmlHeader.RemoveChild(xmlHeader[BSP_FIELD_PAY_TO_CODE]);
                }

                SetAddressValue(oDocument, "ShipTo", sourceAddress);
                ProcessAdditionalExpenses(xmlHeader, oDocument);
            }
            else if (sDocumentType == DOCUMENTTYPE_PO_ACKNOWLEDGMENT || sDocumentType == DOCUMENTTYPE_PO_CHANGE)
            {
                _ManuallyUpadateFields = new Dictionary<string, string>();
                ProcessAddress(xmlHeader, oDocument);
                ProcessAdditionalExpenses(xmlHeader, oDocument);
            }
            else if (sDocumentType == DOCUMENTTYPE_WAREHOUSE_SHIPPING_ADVICE || sDocumentType == DOCUMENTTYPE_ADVANCE_SHIP_NOTICE)
            {
                ProcessAddress(xmlHeader, oDocument);
                ProcessAdditionalExpenses(xmlHeader, oDocument);
            }
            else
            if (sDocumentType == "Invoice" || sDocumentType == DOCUMENTTYPE_AR_INVOICE)
            {
                ProcessAddress(xmlHeader, oDocument);
                ProcessAdditionalExpenses(xmlHeader, oDocument);
            }
            // DocType is never copied. BPL_IDAssignedToInvoice holds a value that QueryBranchID
            // turns into the value written; when that lookup comes back empty the field is left
            // unset instead of receiving the raw text.
            foreach (XmlNode item in xmlHeader.ChildNodes)
            {
                if (!item.Name.Equals("DocType"))
                {
                    if (!item.Name.Equals("BPL_IDAssignedToInvoice"))
                    {
                        SetValue(item.Name, item.InnerText, oDocument, oType, oFields, dCacheFields);
                    }
                    else
                    {
                        string sSetValue = QueryBranchID(item.InnerText);
                        if (!string.IsNullOrEmpty(sSetValue))
                        {
                            SetValue(item.Name, sSetValue, oDocument, oType, oFields, dCacheFields);
                        }
                    }
                }
            }

            // The GUID is written last, after the header loop, so it is the value that ends up in
            // the lookup UDF.
            if (!string.IsNullOrEmpty(GUID))
            {
                SetValue(BSP_FIELD_U_TRC_GUID, GUID, oDocument, oType, oFields, dCacheFields);
            }
            LogMethodEnded(_sCLASS_NAME, sMethodName);
        }

        /// <summary>
        /// Fills header UDF elements from the values stored on document sDocEntry of sTableName,
        /// for UDFs that have a default in CUFD. The XmlNode is changed in place through its
        /// children, so callers see the new and updated elements.
        /// </summary>
        private void ProcessHeaderDefaultUDF(ref XmlNode xmlHeader, string sTableName, string sDocEntry)
        {
            string sMethodName = "ProcessHeaderDefaultUDF()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);
            string sFindDefaultUDFSQL = "SELECT [AliasID] FROM [CUFD] WHERE [TableID] = '{0}' and [Dflt] IS NOT NULL";
            List<string> lstDefautUDF = new List<string>();

            sFindDefaultUDFSQL = string.Format(sFindDefaultUDFSQL, EscapeCharacter(sTableName));
            // Each returned row holds one AliasID. Aliases starting with "TRC_" are skipped, so
            // these UDFs are never filled from the stored document.
            var oxEle = ExcuteGetXElement(sFindDefaultUDFSQL, SAP_TABLE_CUSTOMER_FIELD, "ProcessHeaderDefaultUDF");
            if (oxEle != null)
            {
                foreach (var xEle in oxEle.Elements("row"))
                {
                    if (xEle.Value.StartsWith("TRC_")) continue; ;
                    lstDefautUDF.Add(xEle.Value.ToString());
                }

                if (lstDefautUDF.Count() > 0)
                {
                    string sUDFsSQL = string.Empty;
                    string sUDFSQL = string.Empty;
                    string sFindUDFsSQL = string.Empty;
                    string sXPath = string.Empty;
                    bool isUDFExisted = false;
                    int i = 0;
                    // Builds a comma-separated column list with a U_ prefix and no trailing comma.
                    // For example, aliases A and B give "[U_A],[U_B]".
                    foreach (var s in lstDefautUDF)
                    {
                        i++;
                        sUDFSQL = "[U_" + s;
                        if (i < lstDefautUDF.Count())
                        {
                            sUDFsSQL = sUDFsSQL + sUDFSQL + "],";
                        }
                        else
                        {
                            sUDFsSQL = sUDFsSQL + sUDFSQL + "]";
                        }
                    }

                    sFindUDFsSQL = "SELECT {0} FROM [{1}] WHERE [DocEntry] = '{2}'";
                    sFindUDFsSQL = string.Format(sFindUDFsSQL, sUDFsSQL, sTableName, EscapeCharacter(sDocEntry));
                    var defUDFEle = ExcuteGetXElement(sFindUDFsSQL, sTableName, "ProcessHeaderDefaultUDF");
                    var oRowEle = defUDFEle.Element("row");
                    // The row's child element names are the selected column names, for example
                    // U_A, and are compared with header element names as they are.
                    foreach (var UDFEle in oRowEle.Elements())
                    {
                        string sUDF = UDFEle.Name.ToString();
                        isUDFExisted = false;
                        foreach (XmlNode header in xmlHeader.ChildNodes)
                        {
                            // An existing element keeps its own text. Only an empty element is
                            // filled, and only when the stored value is non-empty.
                            if (header.Name == sUDF)
                            {
                                isUDFExisted = true;
                                if (!string.IsNullOrEmpty(header.InnerText))
                                {
                                    break;
                                }

                                if (string.IsNullOrEmpty(UDFEle.Value))
                                {
                                    break;
                                }
                                header.InnerText = UDFEle.Value;
                                break;
                            }
                        }
                        // A missing UDF is appended as a new element only when the stored value
                        // has text; otherwise the created element is discarded.
                        if (!isUDFExisted)
                        {
                            var oElement = xmlHeader.OwnerDocument.CreateElement(sUDF);
                            if (!string.IsNullOrEmpty(UDFEle.Value))
                            {
                                oElement.InnerText = UDFEle.Value;
                                xmlHeader.AppendChild(oElement);
                            }
                        }
                    }
                }
            }

            LogMethodEnded(_sCLASS_NAME, sMethodName);
        }

        /// <summary>
        /// Returns the DocEntry text of the record in tableName whose lookup UDF equals GUID, or an
        /// empty string. The draft fallback runs only when the first query result is null and
        /// OADM.EnbApprDI is "Y"; a draft hit sets bCreateDraft to true. bCreateDraft is never set
        /// to false here, so the caller's value is kept otherwise.
        /// </summary>
        private string GetDocEntryByGUID(string GUID, string tableName, ref bool bCreateDraft)
        {
            string sReadyDocEntry = "";

            string query = @"select [DocEntry] from [{0}] where [{2}] = '{1}'";

            query = string.Format(query, tableName, EscapeCharacter(GUID), BSP_FIELD_U_TRC_GUID);

            var x = ExcuteGetXElement(query, tableName, "GetDocEntryByGUID");


            if (x == null)
            {
                string queryDraft = "select [EnbApprDI] from [OADM]";
                var drafFlag = ExcuteGetValue(queryDraft, "GetDocEntryByGUID");
                if (drafFlag == "Y")
                {
                    query = @"select [DocEntry] from [ODRF] where [{1}] = '{0}'";
                    query = string.Format(query, EscapeCharacter(GUID), BSP_FIELD_U_TRC_GUID);
                    x = ExcuteGetXElement(query, SAP_TABLE_DRAFT, "GetDocEntryByGUID");
                    if (x != null)
                    {
                        bCreateDraft = true;
                    }
                }

            }
            // Reads the DocEntry from whichever query produced x; a null x or a result with no
            // DocEntry element yields "".
            var xEleDocEntry = x?.Descendants(BSP_FIELD_DOC_ENTRY).FirstOrDefault();
            if (xEleDocEntry != null)
            {
                sReadyDocEntry = x.Descendants(BSP_FIELD_DOC_ENTRY).First().Value;
            }

            return sReadyDocEntry;
        }


        /// <summary>
        /// Unlike the overload above, this does not fall back to drafts; no match gives an empty
        /// entry.
        /// </summary>
        private string GetDocEntryByGUID(string GUID, string tableName)
        {
            string query = @"select [DocEntry] from [{0}] where [{2}] = '{1}'";

            query = string.Format(query, tableName, EscapeCharacter(GUID), BSP_FIELD_U_TRC_GUID);

            var x = ExcuteGetXElement(query, tableName, "GetDocEntryByGUID");
            var sReadyDocEntry = "";
            if (x?.Descendants(BSP_FIELD_DOC_ENTRY).FirstOrDefault() != null)
            {
                sReadyDocEntry = x.Descendants(BSP_FIELD_DOC_ENTRY).First().Value;
            }

            return sReadyDocEntry;
        }

        /// <summary>
        /// Links this document's freight to the open header freight of sales order sDocEntry. When
        /// the document already has more than one expense line, each line whose ExpenseCode matches
        /// a row gets that order entry, the sales-order type and the row's LineNum as base.
        /// Otherwise every row is copied in as a new expense line.
        /// </summary>
        private void ProcessExpenses945(SAPbobsCOM.Documents oDocument, string sDocEntry)
        {
            string sMethodName = "ProcessExpenses945()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);

            XElement sExpensesInfo = null;
            // Column aliases are the names passed to SetValue when copying. DistrbMthd letters map
            // to numbers: Q 1, V 2, W 3, E 4, T 5, anything else 0. LineTotal is the foreign total
            // unless that is 0. Closed rows are excluded.
            string sql_1 = "SELECT [DocEntry] as [BaseDocEntry], [LineNum] as [BaseDocLine],[ExpnsCode] AS [ExpenseCode] " +
           " ,[Comments] AS [Remarks],[TaxCode],CASE [DistrbMthd] WHEN 'Q' THEN 1 WHEN 'V' THEN 2 WHEN 'W' THEN 3 WHEN 'E' THEN 4 WHEN 'T' THEN '5' ELSE '0' END AS [DistributionMethod] " +
           " ,[Status],CASE [TotalFrgn] WHEN 0 THEN [LineTotal] ELSE [TotalFrgn] END AS [LineTotal] FROM [RDR3] WHERE [DocEntry] = '{0}' and [Status] != 'C'";
            sExpensesInfo = ExcuteGetXElement(string.Format(sql_1, EscapeCharacter(sDocEntry)),"RDR3",sMethodName);


            if (oDocument.Expenses.Count > 1 && sExpensesInfo != null)
            {
                for(int i = 0; i < oDocument.Expenses.Count; i++)
                {
                    oDocument.Expenses.SetCurrentLine(i);
                    LogTrace("oDocument.Expenses.ExpenseCode:" + oDocument.Expenses.ExpenseCode.ToString() + ".");
                    // The first row with the same ExpenseCode wins; a line with no match keeps its
                    // current base values.
                    var matchExpense = sExpensesInfo.Elements().Where(baseExpen => baseExpen.Element("ExpenseCode").Value.Equals(oDocument.Expenses.ExpenseCode.ToString())).FirstOrDefault();
                    if(matchExpense != null)
                    {
                        // int.Parse throws if sDocEntry is not an integer.
                        oDocument.Expenses.BaseDocEntry = int.Parse(sDocEntry);
                        oDocument.Expenses.BaseDocType = OBJECT_TYPE_SALESORDER;
                        oDocument.Expenses.BaseDocLine = int.Parse(matchExpense.Element("BaseDocLine").Value);
                    }
                    else
                    {
                        LogTrace("find freight failed. a new freight");
                    }

                }
                return;
            }
            else
            {

                if (sExpensesInfo != null) {
                    // Each row's columns are set on the current expense line, and Add() then
                    // starts the next one, so one line is added per open freight row.
                    foreach (var gEle in sExpensesInfo.Elements())
                    {
                        foreach (var eEle in gEle.Elements())
                        {
                            SetValue(eEle.Name.ToString(), eEle.Value, oDocument.Expenses, typeof(SAPbobsCOM.IDocumentsAdditionalExpenses));
                        }
                        oDocument.Expenses.BaseDocType = OBJECT_TYPE_SALESORDER;
                        oDocument.Expenses.Add();
                    }
                }

            }


            LogMethodEnded(_sCLASS_NAME, sMethodName);
        }

        /// <summary>
        /// Same order-freight linking as ProcessExpenses945, extended for invoices that may cover
        /// several orders. Matched codes are collected in freightLsit, and every open order row
        /// whose code was not matched is then added as a new line, whichever branch ran first.
        /// </summary>
        private void ProcessExpensesARInvoice(SAPbobsCOM.Documents oDocument, string sDocEntry, bool bMultiSO)
        {
            string sMethodName = "ProcessExpensesARInvoice()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);

            XElement sExpensesInfo = null;
            List<string> freightLsit = new List<string>();
            string sql_1 = "SELECT [DocEntry] as [BaseDocEntry], [LineNum] as [BaseDocLine],[ExpnsCode] AS [ExpenseCode] " +
           " ,[Comments] AS [Remarks],[TaxCode],CASE [DistrbMthd] WHEN 'Q' THEN 1 WHEN 'V' THEN 2 WHEN 'W' THEN 3 WHEN 'E' THEN 4 WHEN 'T' THEN '5' ELSE '0' END AS [DistributionMethod] " +
           " ,[Status],CASE [TotalFrgn] WHEN 0 THEN [LineTotal] ELSE [TotalFrgn] END AS [LineTotal] FROM [RDR3] WHERE [DocEntry] = '{0}' and [Status] != 'C'";
            sExpensesInfo = ExcuteGetXElement(string.Format(sql_1, EscapeCharacter(sDocEntry)), "RDR3",sMethodName);
            if (oDocument.Expenses.Count > 1 && sExpensesInfo != null)
            {
                for (int i = 0; i < oDocument.Expenses.Count; i++)
                {
                    oDocument.Expenses.SetCurrentLine(i);
                    string SODocEntry = oDocument.Expenses.BaseDocEntry.ToString();
                    // With several orders on one invoice, only lines whose BaseDocEntry is unset (0)
                    // or equals this order are relinked, so freight already tied to another order
                    // is left alone.
                    if (!bMultiSO || oDocument.Expenses.BaseDocEntry == 0 || SODocEntry == sDocEntry)
                    {
                        LogTrace("oDocument.Expenses.ExpenseCode:" + oDocument.Expenses.ExpenseCode.ToString() + ".");
                        var matchExpense = sExpensesInfo.Elements().Where(baseExpen => baseExpen.Element("ExpenseCode").Value.Equals(oDocument.Expenses.ExpenseCode.ToString())).FirstOrDefault();
                        if (matchExpense != null)
                        {
                            freightLsit.Add(oDocument.Expenses.ExpenseCode.ToString());
                            oDocument.Expenses.BaseDocEntry = int.Parse(sDocEntry);
                            oDocument.Expenses.BaseDocType = OBJECT_TYPE_SALESORDER;
                            oDocument.Expenses.BaseDocLine = int.Parse(matchExpense.Element("BaseDocLine").Value);
                        }
                        else
                        {
                            LogTrace("find freight failed. a new freight");
                        }
                    }
                }
            }

            if (sExpensesInfo != null) {
                foreach (var gEle in sExpensesInfo.Elements())
                {
                    if (!freightLsit.Contains(gEle.Element("ExpenseCode").Value))
                    {
                        foreach (var eEle in gEle.Elements())
                        {
                            SetValue(eEle.Name.ToString(), eEle.Value, oDocument.Expenses, typeof(SAPbobsCOM.IDocumentsAdditionalExpenses));
                        }
                        oDocument.Expenses.BaseDocType = OBJECT_TYPE_SALESORDER;
                        oDocument.Expenses.Add();
                    }
                }
            }

            LogMethodEnded(_sCLASS_NAME, sMethodName);
        }

        /// <summary>
        /// Links line-level freight from the open RDR2 rows of order sDocEntry onto each document
        /// line. The lookup key is the line's BaseLine and BaseEntry, compared as strings with the
        /// rows' BaseDocLine and BaseDocEntry. Nothing happens when the order has no open line
        /// freight.
        /// </summary>
        private void ProcessExpensesLine945(SAPbobsCOM.Documents oDocument, string sDocEntry)
        {
            string sMethodName = "ProcessExpensesLine945()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);
            XElement sExpensesInfo = null;
            string sql_1 = "SELECT [DocEntry] as [BaseDocEntry], [LineNum] as [BaseDocLine],[ExpnsCode] AS [ExpenseCode]\r\n" +
 " ,[TaxCode],[Status],CASE [TotalFrgn] WHEN 0 THEN [LineTotal] ELSE [TotalFrgn] END AS [LineTotal] ,[GroupNum] as [BaseGroup] \r\n" +
 "FROM RDR2 WHERE [DocEntry] = '{0}' and [Status] != 'C'";
            sExpensesInfo = ExcuteGetXElement(string.Format(sql_1, EscapeCharacter(sDocEntry)),"RDR2",sMethodName);

            if (sExpensesInfo != null && sExpensesInfo.Elements().Count()>0) {
                LogTrace("sExpensesInfo:" + sExpensesInfo?.ToString());
                for (int i = 0; i < oDocument.Lines.Count; i++)
                {
                    oDocument.Lines.SetCurrentLine(i);
                    var baseLine = oDocument.Lines.BaseLine.ToString();
                    var baseEntry = oDocument.Lines.BaseEntry.ToString();

                    // A line already holding more than one expense line is updated in place by
                    // ExpenseCode match: the row's GroupNum becomes BaseGroup, its TaxCode is
                    // copied, and LineNumber is set to the document line index i.
                    if (oDocument.Lines.Expenses.Count > 1)
                    {
                        for (int j = 0; j < oDocument.Lines.Expenses.Count; j++)
                        {
                            oDocument.Lines.Expenses.SetCurrentLine(j);
                            LogTrace("oDocument.Lines.Expenses.ExpenseCode:" + oDocument.Lines.Expenses.ExpenseCode.ToString());
                            var matchLineExpense = sExpensesInfo.Elements().Where(baseExpen => baseExpen.Element("ExpenseCode").Value.Equals(oDocument.Lines.Expenses.ExpenseCode.ToString())).FirstOrDefault();
                            if (matchLineExpense != null)
                            {
                                LogTrace("matchLineExpense:" + matchLineExpense.ToString());
                                oDocument.Lines.Expenses.BaseGroup = int.Parse(matchLineExpense.Element("BaseGroup").Value);
                                oDocument.Lines.Expenses.TaxCode = matchLineExpense.Element("TaxCode").Value;
                                oDocument.Lines.Expenses.LineNumber = i;
                            }
                            else
                            {
                                LogTrace("no match found!");
                            }

                        }
                    }
                    else {
                        // The order's line freight rows of the line's base line are copied in.
                        foreach (var gEle in sExpensesInfo.Elements().Where(g => g.Element("BaseDocLine").Value.Equals(baseLine) && g.Element("BaseDocEntry").Value.Equals(baseEntry)).ToArray())
                        {
                            foreach (var eEle in gEle.Elements())
                            {
                                SetValue(eEle.Name.ToString(), eEle.Value, oDocument.Lines.Expenses, typeof(SAPbobsCOM.IDocument_LinesAdditionalExpenses));
                            }
                            oDocument.Lines.Expenses.LineNumber = i;
                            oDocument.Lines.Expenses.Add();
                        }
                    }
                }
            }

            LogMethodEnded(_sCLASS_NAME, sMethodName);
        }


    }
}
