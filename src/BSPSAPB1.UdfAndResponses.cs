/*
 * Gathers extra data for documents being edited and builds the XML response of an import
 * transaction. QueryBOM and UpdatePriceByPriceListName read bill-of-materials rows and fill zero
 * line prices from a named price list. QueryUDF, AddTargetingTableUDF and QueryPickTicketUDF
 * select the user-defined columns that AddandConvertUDF lists and merge them into XML, each query
 * going through ExcuteGetXElement. WriteFrameworkResponseXml opens the root node and has
 * WriteResponseDataXml run an optional callback for the data part;
 * WriteImportTransactionResponseData has the matching signature. WriteResponseStatusXml then
 * writes and clears the status list and the shared warning list, and a skip-update node closes the
 * response.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Obdalia.Int.Platform.BSPPlugin;

namespace Obdalia.Int.Platform.BSPSAPB1
{
    public partial class BSPSAPB1 : Obdalia.Int.Platform.BSPPlugin.BSPBasePlugin
    {
        #region Edit query

        /// <summary>
        /// QueryBOM: reads the BOM structure of the lines whose items are production or template BOMs.
        /// </summary>
        private void QueryBOM(List<TxnHeader> lstHeaders, XElement xLines, ref XElement xBom)
        {
            string method = "QueryBOM()";
            LogMethodStarted(method, _sCLASS_NAME);
            // The check covers all headers together: if at least one header has IncludeComponents
            // false or bExcludeTemplate true, BOM rows are read for the lines of every header;
            // otherwise xBom is left as the caller passed it.
            if (!lstHeaders.Where(inv1 => !inv1.IncludeComponents || inv1.bExcludeTemplate).Select(inv1 => inv1.DocEntry).ToList().Any())
            {
                LogMethodEnded(_sCLASS_NAME, method);
                return;
            }
            // Every line element must carry tree type and item code children, because .Value is
            // read without a null check. Distinct keeps each item code once, so two lines of item
            // X give one X in the IN list.
            List<string> docwithBomList = xLines.Elements().Where(line => line.Element(BSP_FIELD_TREE_TYPE).Value.Equals(("S"))).Select(line => line.Element(BSP_FIELD_ITEM_CODE).Value).ToList().Distinct().ToList();
            List<string> docwithBomOptionList = xLines.Elements().Where(line => line.Element(BSP_FIELD_TREE_TYPE).Value.Equals(("T"))).Select(line => line.Element(BSP_FIELD_ITEM_CODE).Value).ToList().Distinct().ToList();

            // Neither production ("S") nor template ("T") lines exist, so nothing is queried and
            // xBom keeps its incoming value.
            if (!docwithBomList.Any() && !docwithBomOptionList.Any())
            {
                LogMethodEnded(_sCLASS_NAME, method);
                return;
            }

            XElement xBOMStruct = null;
            //2.Production item's bom structure
            if (docwithBomList.Any())
            {
                string tableName = "ITT1";
                // The extra condition joins each ITT1 component row to its OITT parent and keeps
                // only parents of type "S". The query selects every column of both tables.
                string whereclause = "AND [OITT].[Code] = [ITT1].[Father] AND [OITT].[TreeType] = 'S'";

                string structSql = String.Format(SQL_SELECT_STRING, "*", "["+ tableName + "], [OITT]", BuildInClause(SQL_WHERE, "[Father]", docwithBomList, whereclause));
                xBOMStruct = this.ExcuteGetXElement(structSql, tableName, method);
            }

            XElement xBOMOptionStruct = null;
            //3.Option item's bom structure
            if (docwithBomOptionList.Any())
            {
                string tableName = "ITT1";
                // Same query as the production case, but only parents of tree type "T" are kept.
                string whereclause = "AND [OITT].[Code] = [ITT1].[Father] AND [OITT].[TreeType] = 'T'";

                string structSql = String.Format(SQL_SELECT_STRING, "*", "[" + tableName + "], [OITT]", BuildInClause(SQL_WHERE, "[Father]", docwithBomOptionList, whereclause));
                xBOMOptionStruct = this.ExcuteGetXElement(structSql, tableName, method);
            }
            // Merge rule: production rows replace xBom, and template rows are appended to whatever
            // xBom then holds. If both queries return null, the caller's xBom survives unchanged.
            // If only the template query returns rows, they are appended to a non-null caller
            // value rather than replacing it.
            if (xBOMStruct != null)
            {
                xBom = xBOMStruct;
            }
            if (xBOMOptionStruct != null)
            {
                if (xBom == null)
                {
                    xBom = xBOMOptionStruct;
                }
                else
                {
                    xBom.Add(xBOMOptionStruct.Elements());
                }
            }

            LogMethodEnded(_sCLASS_NAME, method);
        }

        /// <summary>
        /// UpdatePriceByPriceListName: fills zero prices of BOM lines from the header's price list.
        /// </summary>
        private void UpdatePriceByPriceListName(ref XElement xLines, List<TxnHeader> xheader)
        {
            string method = "UpdatePriceByPriceListName()";
            LogMethodStarted(method, _sCLASS_NAME);

            // Each header is handled separately, so the same item code can receive different
            // prices in different documents, depending on each header's price list.
            foreach (var item in xheader)
            {
                var docentry = item.DocEntry;
                var pricelistname = item.PriceListName;

                // Collects the quoted, escaped, distinct item codes of this document's lines with
                // tree type S, T, A or P. For example, lines with item codes A1, A1 and B2 yield
                // 'A1' and 'B2'.
                string[] arrItemCode = xLines.Elements().Where(line => line.Element(BSP_FIELD_DOC_ENTRY).Value == docentry && 
                                                                                            (line.Element(BSP_FIELD_TREE_TYPE).Value ==  "S" ||
                                                                                             line.Element(BSP_FIELD_TREE_TYPE).Value ==  "T" ||
                                                                                             line.Element(BSP_FIELD_TREE_TYPE).Value ==  "A" ||
                                                                                             line.Element(BSP_FIELD_TREE_TYPE).Value ==  "P"))
                                                                               .Select(line => "\'" + EscapeCharacter(line.Element(BSP_FIELD_ITEM_CODE).Value) + "\'").ToList().Distinct().ToArray();

                string sItemCodes = string.Join(",", arrItemCode);

                // A document with no such lines gives an empty string here and is skipped, so no
                // query is built with an empty IN list.
                if (string.IsNullOrEmpty(sItemCodes))
                {
                    LogTrace("No BOM existed. No need to update price.");
                    continue;
                }

                // The ListName condition in the WHERE clause drops rows whose price list has
                // another name, so only prices of the header's named list come back.
                string sSql = @"select [ITM1].[ItemCode], [ITM1].[Price]
                                    from [ITM1] left join [OPLN] on [ITM1].[PriceList] = [OPLN].[ListNum]
                                    where [ItemCode] in ({0}) and [OPLN].[ListName] = '{1}'";

                // A null price list name becomes an empty string, and single quotes are doubled so
                // the name stays inside the SQL literal.
                sSql = string.Format(sSql, sItemCodes, (pricelistname ?? string.Empty).Replace("'", "''"));
                XElement xPriceResult = ExcuteGetXElement(sSql, "ITM1", method);


                // A null result is treated as no price found for this document, and processing
                // moves on to the next header.
                if (xPriceResult == null)
                {
                    LogTrace("No mentioned pricelist name exsited.");
                    continue;
                }

                foreach (var price in xPriceResult.Elements())
                {
                    // Only lines of this document with the same item code whose Price parses to
                    // zero are overwritten; non-zero prices stay. This matches any line of that
                    // item, not just the S/T/A/P lines queried. For example, a line with Price "0"
                    // and an ITM1 price "12.5" becomes "12.5", while a line with "3" is kept.
                    // decimal.Parse uses the current culture and throws on a non-numeric Price.
                    xLines.Elements().Where(x => x.Element(BSP_FIELD_ITEM_CODE).Value.Equals(price.Element(BSP_FIELD_ITEM_CODE).Value) && x.Element(BSP_FIELD_DOC_ENTRY).Value.Equals(docentry) && decimal.Parse(x.Element("Price").Value) == decimal.Zero).ToList().ForEach(x =>
                    {
                        x.Element("Price").Value = price.Element("Price").Value;
                    });
                }
            }
            LogMethodEnded(_sCLASS_NAME, method);
        }

        /// <summary>
        /// QueryUDF: reads the user-defined fields of the lines, header and package tables.
        /// </summary>
        /// <param name="lstTxnIds"></param>
        /// <param name="txnInfo"></param>
        /// <param name="xHeaderUDF"></param>
        /// <param name="xLineUDF"></param>
        /// <param name="xPackageUDF"></param>
        private void QueryUDF(List<string> lstTxnIds, ImportTxnInfo txnInfo, ref XElement xHeaderUDF, ref XElement xLineUDF, ref XElement xPackageUDF)
        {
            string method = "QueryUDF()";
            LogMethodStarted(method, _sCLASS_NAME);
            // With no transaction ids, all three ref outputs keep their incoming values.
            if (!lstTxnIds.Any())
            {
                LogMethodEnded(_sCLASS_NAME, method);
                return;
            }
            string strSelect = string.Empty;
            StringBuilder strUserDefinedColumns = new StringBuilder();

            // Items and Lines tables
            AddandConvertUDF(txnInfo.LinesTable, strUserDefinedColumns);
            // The columns of the lines table and of OITM go into one builder, so a single query
            // returns both the line fields and the item fields.
            AddandConvertUDF("OITM", strUserDefinedColumns);
            // Substring(1) drops the first character of the built column list before the key
            // columns are appended. With no user-defined columns, only DocEntry and ItemCode are
            // selected.
            strSelect = (strUserDefinedColumns.Length > 0 ? strUserDefinedColumns.ToString().Substring(1) + "," : string.Empty) + "[" + txnInfo.LinesTable + "].[DocEntry],[" + txnInfo.LinesTable + "].[ItemCode]";
            // DocEntry and ItemCode are returned with the values so each UDF row can be matched
            // back to its document line. Lines join OITM on ItemCode, read with NOLOCK, and are
            // filtered to the given DocEntry ids.
            string strSql = string.Format(SQL_SELECT_ITEM_STRING, strSelect, "[" + txnInfo.LinesTable + "] WITH (NOLOCK)  join [OITM] WITH (NOLOCK) on [OITM].[ItemCode] = [" + txnInfo.LinesTable + "].[ItemCode]", BuildInClause(SQL_WHERE, string.Format("[" + txnInfo.LinesTable + "].[DocEntry]", txnInfo.LinesTable), lstTxnIds, ""));
            xLineUDF = this.ExcuteGetXElement(strSql, txnInfo.LinesTable, method);

            // Header Table
            strUserDefinedColumns = new StringBuilder();
            AddandConvertUDF(txnInfo.HeaderTable, strUserDefinedColumns);
            // The header rows carry DocEntry as their key.
            strSelect = (strUserDefinedColumns.Length > 0 ? strUserDefinedColumns.ToString().Substring(1) + "," : string.Empty) + "[DocEntry] ";
            strSql = string.Format(SQL_SELECT_STRING, strSelect, "[" + txnInfo.HeaderTable + "]", BuildInClause(SQL_WHERE, string.Format("[DocEntry]", txnInfo.LinesTable), lstTxnIds, ""));
            xHeaderUDF = this.ExcuteGetXElement(strSql, txnInfo.HeaderTable, method);

            // Packages Table
            strUserDefinedColumns = new StringBuilder();
            AddandConvertUDF(txnInfo.PkgHeaderTable, strUserDefinedColumns);
            // Package rows are keyed by DocEntry plus PackageNum, since one document can have
            // several packages.
            strSelect = (strUserDefinedColumns.Length > 0 ? strUserDefinedColumns.ToString().Substring(1) + "," : string.Empty) + "[DocEntry], [PackageNum]";
            strSql = string.Format(SQL_SELECT_STRING, strSelect, "[" + txnInfo.PkgHeaderTable + "]", BuildInClause(SQL_WHERE, string.Format("[DocEntry]", txnInfo.PkgHeaderTable), lstTxnIds, ""));
            xPackageUDF = this.ExcuteGetXElement(strSql, txnInfo.PkgHeaderTable, method);

            LogMethodEnded(_sCLASS_NAME, method);
        }

        /// <summary>
        /// AddTargetingTableUDF 
        /// </summary>
        /// <param name="xHeader"></param>
        /// <param name="sTargetTable"></param>
        /// <param name="sRelatedFieldName"></param>
        private void AddTargetingTableUDF(ref XElement xHeader, string sTargetTable, string sRelatedFieldName)
        {
            string method = "AddTargetingTableUDF()";
            LogMethodStarted(method, _sCLASS_NAME);

            StringBuilder strUserDefinedColumns = new StringBuilder();
            AddandConvertUDF(sTargetTable, strUserDefinedColumns);
            // When the target table has no user-defined columns, xHeader is left untouched and no
            // query runs.
            if (strUserDefinedColumns.Length > 0)
            {
                IEnumerable<XElement> xRelatedElements = xHeader.Descendants(sRelatedFieldName);
                if (xRelatedElements.Count() > 0)
                {
                    // One query runs for each descendant named sRelatedFieldName with a non-empty
                    // value, so repeated references to the same key are queried again.
                    foreach (XElement xElement in xRelatedElements)
                    {
                        // Ignore Vendor Table in Ship From Address section
                        if (sTargetTable == "OCRD" && xElement.Parent.Name == XML_SHIP_FROM_ADDRESS)
                        {
                            continue;
                        }

                        // QueryXML
                        string strSelect = strUserDefinedColumns.ToString().Substring(1);
                        List<string> lstValue = new List<string>();
                        string strValue = xElement.Value.ToString();
                        if (!string.IsNullOrEmpty(strValue))
                        {
                            lstValue.Add(strValue);

                            string strSql = string.Format(SQL_SELECT_STRING, (strSelect), "[" + sTargetTable + "]", BuildInClause(SQL_WHERE, string.Format("[" + sRelatedFieldName + "]", sTargetTable), lstValue, ""));
                            XElement xTargeting = this.ExcuteGetXElement(strSql, sTargetTable, method);

                            // A null result means no UDF values are added for this element.
                            if (xTargeting != null)
                            {
                                // Only the first "row" of the result is used. Each column is
                                // inserted directly after the key element, so later columns land
                                // in front of earlier ones: columns U_A and U_B end up as key,
                                // U_B, U_A.
                                foreach (XElement xTarget in xTargeting.Element("row").Elements())
                                {
                                    xElement.AddAfterSelf(new XElement(xTarget.Name, xTarget.Value));
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// QueryPickTicketUDF 
        /// </summary>
        /// <param name="xLine"></param>
        /// <param name="sPickTicket"></param>
        private void QueryPickTicketUDF(ref XElement xLine, string sPickTicket)
        {
            string method = "QueryPickTicketUDF()";
            LogMethodStarted(method, _sCLASS_NAME);

            string tableName = "OPKL";
            StringBuilder strUserDefinedColumns = new StringBuilder();
            AddandConvertUDF(tableName, strUserDefinedColumns);
            // When OPKL has no user-defined columns, xLine is left unchanged.
            if (strUserDefinedColumns.Length > 0)
            {
                string strSelect = strUserDefinedColumns.ToString().Substring(1);
                // The pick ticket key is quoted with its single quotes doubled; a null key becomes
                // an empty string.
                string strSql = string.Format(SQL_SELECT_STRING, (strSelect), "[" + tableName + "]", string.Format("WHERE[AbsEntry] = '{0}'", (sPickTicket ?? string.Empty).Replace("'", "''")));
                XElement xHeader = this.ExcuteGetXElement(strSql, tableName, method);

                if (xHeader != null)
                {
                    // Only the first result row is copied, as children of a new OPKL_UDF element.
                    IEnumerable<XElement> element = xHeader.Element("row").Elements();
                    XElement header = new XElement("OPKL_UDF");

                    foreach (XElement targetTable in element)
                    {
                        header.Add(new XElement(targetTable.Name, targetTable.Value));
                    }
                    // The same OPKL_UDF element goes after the last child of every node in xLine.
                    // LINQ to XML copies an element that already has a parent, so each node gets
                    // its own copy. Last() throws if a node has no child elements.
                    foreach (XElement node in xLine.Elements())
                    {
                        // Add behind Detail node.
                        node.Elements().Last().AddAfterSelf(header);
                    }
                }
            }
        }
        #endregion

        #region Reponse for Import Transaction

        /// <summary>
        /// Writes the framework response of the import transaction function.
        /// </summary>
        /// <returns>Reponse of Import Transaction.</returns>
        private XmlNode WriteFrameworkResponseXml(XmlNode xmlRequest, string sXmlAttr, List<ResponseStatus> lstResponseStatus, Action<XmlNode, XmlTextWriter> operation = null)
        {
            string method = "WriteFrameworkResponseXml()";
            LogMethodStarted(method, _sCLASS_NAME);

            // The copy with the password encrypted is used only for the request log; the
            // unmodified xmlRequest is passed on to the writers.
            XmlNode _xmlReqRes = EncryptPassword(xmlRequest);

            LogTrace(String.Format(REQUEST_STRING, method, _xmlReqRes.OuterXml));

            XmlDocument xmlDoc = new XmlDocument();
            MemoryStream memStream = new MemoryStream();
            // The response is written into memory and then loaded into an XmlDocument, so the
            // method can return a node rather than text.
            XmlTextWriter xmlWriter = new XmlTextWriter(memStream, Encoding.UTF8);
            try
            {
                LogTrace(FRAMEWORK_RESPONSE_NODE);
                // The write order gives the response its layout: data node, then status node, then
                // skip-update node, all inside the framework response root.
                xmlWriter.WriteStartElement(FRAMEWORK_RESPONSE_NODE);

                WriteResponseDataXml(xmlRequest, xmlWriter, sXmlAttr, operation);

                WriteResponseStatusXml(xmlRequest, xmlWriter, lstResponseStatus);

                WriteSkipUpdateConfigurationNode(xmlWriter);

                xmlWriter.WriteEndElement();
                xmlWriter.Flush();
                // The stream must be rewound after Flush, or Load would start reading at the end
                // of the written data.
                memStream.Position = 0;
                xmlDoc.Load(memStream);

                LogTrace(string.Format(RESPONSE_STRING, method, xmlDoc.DocumentElement.OuterXml));

                LogMethodEnded(_sCLASS_NAME, method);

                return xmlDoc.DocumentElement;
            }
            catch (Exception ex)
            {
                // Any failure while writing or loading is logged and then rethrown to the caller;
                // no partial response is returned.
                LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Writes the "ResponseData" node and lets the operation fill its children.
        /// </summary>
        /// <param name="xmlRequest"></param>
        /// <param name="xmlWriter"></param>
        /// <param name="sAttribute"></param>
        private void WriteResponseDataXml(XmlNode xmlRequest, XmlTextWriter xmlWriter, string sAttribute, Action<XmlNode, XmlTextWriter> operation = null)
        {
            string method = "WriteResponseDataXml()";
            LogMethodStarted(_sCLASS_NAME, method);

            // The data node is always written with its mode attribute. It stays empty when no
            // operation is given.
            xmlWriter.WriteStartElement(RESPONSE_DATA_NODE);
            xmlWriter.WriteAttributeString(RESPONSE_DATA_MODE_ATTRIBUTE, sAttribute);

            // Write child node with ResponseData node.
            if (operation != null) operation(xmlRequest, xmlWriter);

            xmlWriter.WriteEndElement();

            LogMethodEnded(_sCLASS_NAME, method);
        }

        /// <summary>
        /// Writes the response statuses in "ResponseStatus".
        /// </summary>
        /// <param name="xmlRequest"></param>
        /// <param name="xmlWriter"></param>
        /// <param name="ResponseStatusList"></param>
        private void WriteResponseStatusXml(XmlNode xmlRequest, XmlTextWriter xmlWriter, List<ResponseStatus> ResponseStatusList)
        {
            string method = "WriteResponseStatusXml()";
            LogMethodStarted(_sCLASS_NAME, method);

            xmlWriter.WriteStartElement(RESPONSE_STATUS_NODE);
            foreach (ResponseStatus response in ResponseStatusList)
            {
                xmlWriter.WriteStartElement(RESPONSE_STATUS_ATTRIBUTE);
                // List mode writes status code "1" with severity and message. Export, Import and
                // Reject write code "0" plus transaction type, key and id. Any other mode leaves
                // an empty status element.
                switch (response.TransactionStatusMode)
                {
                    case TransactionMode.List:
                        // Outbound
                        xmlWriter.WriteAttributeString(STATUSCODE_ATTRIBUTE, "1");
                        xmlWriter.WriteAttributeString(STATUSSEVERITY_ATTRIBUTE, response.Severity.ToString());
                        xmlWriter.WriteAttributeString(STATUSMESSAGE_ATTRIBUTE, response.Message);
                        break;
                    case TransactionMode.Export:
                    case TransactionMode.Import:
                    case TransactionMode.Reject:
                        // Inbound
                        xmlWriter.WriteAttributeString(STATUSCODE_ATTRIBUTE, "0");
                        xmlWriter.WriteAttributeString(STATUSSEVERITY_ATTRIBUTE, response.Severity.ToString());
                        xmlWriter.WriteAttributeString(STATUSMESSAGE_ATTRIBUTE, response.Message);
                        xmlWriter.WriteAttributeString(XML_TRANSACTION_TYPE, response.TransactionType);
                        xmlWriter.WriteAttributeString(XML_TRANSACTION_KEY, response.TransactionKey);
                        xmlWriter.WriteAttributeString(XML_TRANSACTION_ID, response.TransactionID);
                        break;
                    default:
                        break;
                }
                xmlWriter.WriteEndElement();
            }
            xmlWriter.WriteEndElement();

            // The caller's status list and the shared warning list are emptied after writing, so
            // each status appears in only one response and later calls start clean.
            ResponseStatusList.Clear();
            _WarningMessageList.Clear();

            LogMethodEnded(_sCLASS_NAME, method);
        }

        /// <summary>
        /// Write Response Data when import transaction success.
        /// </summary>
        /// <param name="xmlRequest"></param>
        /// <param name="xmlWriter"></param>
        private void WriteImportTransactionResponseData(XmlNode xmlRequest, XmlTextWriter xmlWriter)
        {
            string method = "WriteImportTransactionResponseData()";
            LogMethodStarted(_sCLASS_NAME, method);

            // The id lists are made when a request first brings TransactionKey values; before that there is nothing to write.
            if (this._InvoiceTxnIds == null)
            {
                LogMethodEnded(_sCLASS_NAME, method);
                return;
            }
            // Invoice
            if (this._InvoiceTxnIds.Any() || this._InvoiceDraftTxnIds.Any())
            {
                // Each block pairs a header table, a lines table and an object type with a
                // transaction name, and passes both the committed and the draft id lists. A block
                // is written when either list is non-empty. The blocks run in a fixed order, which
                // is the order of the data in the response.
                ImportTxnInfo importTxnInfo = new ImportTxnInfo("OINV", "INV1", OBJECT_TYPE_INVOICE, "Invoice");
                this.WriteImportTxnsResponseData(xmlWriter, this._InvoiceTxnIds, this._InvoiceDraftTxnIds, importTxnInfo);
            }
            // Invoice-Alternate
            if (this._InvoiceAltTxnIds.Any() || this._InvoiceAltDraftTxnIds.Any())
            {
                // The alternate invoice uses the same tables and object type as the invoice and
                // differs only in the transaction name.
                ImportTxnInfo importTxnInfo = new ImportTxnInfo("OINV", "INV1", OBJECT_TYPE_INVOICE, TRANSACTION_INVOICE_ALTERNATE);
                this.WriteImportTxnsResponseData(xmlWriter, this._InvoiceAltTxnIds, this._InvoiceAltDraftTxnIds, importTxnInfo);
            }
            // CreditMemo
            if (this._CreditMemoTxnIds.Any() || this._CreditMemoDraftTxnIds.Any())
            {
                ImportTxnInfo importTxnInfo = new ImportTxnInfo(SAP_TABLE_CREDITMEMO, SAP_TABLE_CREDITMEMO_DETAIL, OBJECT_TYPE_CREDITMEMO, TRANSACTION_CREDIT_MEMO);
                this.WriteImportTxnsResponseData(xmlWriter, this._CreditMemoTxnIds, this._CreditMemoDraftTxnIds, importTxnInfo);
            }
            //Delivery
            if (this._DeliveryTxnIds.Any() || this._DeliveryDraftTxnIds.Any())
            {
                ImportTxnInfo importTxnInfo = new ImportTxnInfo(SAP_TABLE_DELIVERY, SAP_TABLE_DELIVERY_DETAIL, OBJECT_TYPE_DELIVERY, TRANSACTION_ADVANCE_SHIP_NOTICE);
                this.WriteImportTxnsResponseData(xmlWriter, this._DeliveryTxnIds, this._DeliveryDraftTxnIds, importTxnInfo);
            }
            if (this._DeliveryAltTxnIds.Any() || this._DeliveryAltDraftTxnIds.Any())
            {
                // Same tables and object type as the delivery block above; only the transaction
                // name and the id lists differ.
                ImportTxnInfo importTxnInfo = new ImportTxnInfo(SAP_TABLE_DELIVERY, SAP_TABLE_DELIVERY_DETAIL, OBJECT_TYPE_DELIVERY, TRANSACTION_ADVANCE_SHIP_NOTICE_ALTERNATE);
                this.WriteImportTxnsResponseData(xmlWriter, this._DeliveryAltTxnIds, this._DeliveryAltDraftTxnIds, importTxnInfo);
            }
            // Purchase Order Acknowledgement (Sales Order)
            if (this._PurchaseOrderAcknowledgementIds.Any() || this._PurchaseOrderAcknowledgementDraftIds.Any())
            {
                // Purchase order acknowledgements and warehouse shipping orders both read the
                // sales order tables and are told apart by transaction name and id lists.
                ImportTxnInfo importTxnInfo = new ImportTxnInfo(SAP_TABLE_SALESORDER, SAP_TABLE_SALESORDER_DETAIL, OBJECT_TYPE_SALESORDER, "Purchase Order Acknowledgement");
                this.WriteImportTxnsResponseData(xmlWriter, this._PurchaseOrderAcknowledgementIds, this._PurchaseOrderAcknowledgementDraftIds, importTxnInfo);
            }
            // Warehouse Shipping Order
            if (this._WarehouseShippingOrderIds.Any() || this._WarehouseShippingOrderDraftIds.Any())
            {
                ImportTxnInfo importTxnInfo = new ImportTxnInfo(SAP_TABLE_SALESORDER, SAP_TABLE_SALESORDER_DETAIL, OBJECT_TYPE_SALESORDER, TRANSACTION_WAREHOUSE_SHIPPING_ORDER);
                this.WriteImportTxnsResponseData(xmlWriter, this._WarehouseShippingOrderIds, this._WarehouseShippingOrderDraftIds, importTxnInfo);
            }
            // Inventory Transfer Request
            if (this._InventoryTransferRequestIds.Any())
            {
                ImportTxnInfo importTxnInfo = new ImportTxnInfo(SAP_TABLE_INVENTORY_TRANSFER, SAP_TABLE_INVENTORY_TRANSFER_DETAIL, OBJECT_TYPE_INVENTORY_TRANSFER_REQUEST, TRANSACTION_INVENTORY_TRANSFER);
                // Inventory transfer requests have no draft list, so an empty list is passed.
                this.WriteImportTxnsResponseData(xmlWriter, this._InventoryTransferRequestIds, new List<string>(), importTxnInfo);
            }
            // Pick ticket
            if (this._PickTicketIds.Any())
            {
                ImportTxnInfo importTxnInfo = new ImportTxnInfo(SAP_TABLE_SALESORDER, SAP_TABLE_SALESORDER_DETAIL, OBJECT_TYPE_SALESORDER, TRANSACTION_WAREHOUSE_SHIPPING_ORDER);
                // Pick ticket ids are first resolved to their sales documents, and one write runs
                // per pick ticket with its pick id and status. It uses the same transaction name
                // as warehouse shipping orders.
                List<PickTicket> lstPickTicket = this.GetDocFromPickTicket(_PickTicketIds);
                foreach (var pt in lstPickTicket)
                {
                    this.WriteImportTxnsResponseData(xmlWriter, pt.lstDocs, new List<string>(), importTxnInfo, pt.sPickId, pt.sStatus);
                }
            }
            // Inventory Transfer Request - Pick Ticket
            if (this._InventoryPickTicketIds.Any())
            {
                ImportTxnInfo importTxnInfo = new ImportTxnInfo(SAP_TABLE_INVENTORY_TRANSFER, SAP_TABLE_INVENTORY_TRANSFER_DETAIL, OBJECT_TYPE_INVENTORY_TRANSFER_REQUEST, TRANSACTION_INVENTORY_TRANSFER_PICK_TICKET);
                // Same pattern as the sales pick tickets, but the ids resolve to inventory
                // transfer documents.
                List<PickTicket> lstPickTicket = this.GetInventoryTransferFromPickTicket(_InventoryPickTicketIds);
                foreach (var pt in lstPickTicket)
                {
                    this.WriteImportTxnsResponseData(xmlWriter, pt.lstDocs, new List<string>(), importTxnInfo, pt.sPickId, pt.sStatus);
                }
            }
            // Purchase Order
            if (this._PurchaseOrderIds.Any() || this._PurchaseOrderDraftIds.Any())
            {
                // Purchase orders are written last, using their committed and draft id lists like
                // the sales blocks.
                ImportTxnInfo importTxnInfo = new ImportTxnInfo(SAP_TABLE_PURCHASEORDER, SAP_TABLE_PURCHASEORDER_DETAIL, OBJECT_TYPE_PURCHASEORDER, "Purchase Order");
                this.WriteImportTxnsResponseData(xmlWriter, this._PurchaseOrderIds, this._PurchaseOrderDraftIds, importTxnInfo);
            }

            LogMethodEnded(_sCLASS_NAME, method);
        }

        #endregion
    }
}
