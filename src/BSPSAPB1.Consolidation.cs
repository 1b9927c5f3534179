/*
 * Groups transaction headers into consolidation sets, merges the matching XML header and line
 * elements and ASN shipments, and builds the SQL that loads document headers and lines for import.
 * GroupCustomerwithFatherCode forms customer groups, and ConsolidateDocHeaderPerCustomer stamps
 * each header's ConsolidatedDocEntry with the InitialEntry of the header that leads its run.
 * ConsolidateTxn (through ConsolidateXHeader and ConsolidateXLines) and ConsolidateAsn read only
 * the pairing of InitialEntry and ConsolidatedDocEntry, so that stamping must happen before they
 * run. The two SQL builders format column lists with positional placeholders for table names and
 * the document suffix, and pick columns by transaction type, database kind and company version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Text;
using Obdalia.Int.Platform.BSPPlugin;
using SAPbobsCOM;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Data;
using Obdalia.Pub.Utils;

namespace Obdalia.Int.Platform.BSPSAPB1
{
    public partial class BSPSAPB1 : BSPBasePlugin
    {
        /// <summary>
        /// Groups father code with it's boys(child).
        /// </summary>
        /// <param name="lstConsoHeaders">List of headers to be consoldiated</param>
        /// <returns>List of customer code groups</returns>
        private List<string[]> GroupCustomerwithFatherCode(List<TxnHeader> lstConsoHeaders)
        {
            string sMethod = "GroupCustomerwithFatherCode()";
            LogMethodStarted(_sCLASS_NAME, sMethod);

            // Each array is one group of customer codes. For example, headers for customers A (no
            // father), B and C (father A) and D (no father) give [A, B, C] and then [D].
            List<string[]> lstConsolGroupCustomers = new List<string[]>();

            // get all father code
            var lstFatherCode = lstConsoHeaders.Where(h => !string.IsNullOrEmpty(h.FatherCard)).Select(h => h.FatherCard).Distinct();

            // get all distinct customers
            List<string> lstCustomers = lstConsoHeaders.Select(h => h.CustomerNo).Distinct().ToList<string>();

            // Only non-empty father codes start a group, and one group is added per distinct
            // father code, in the order the fathers are first met.
            foreach (var father in lstFatherCode)
            {
                // get all header that belongs to father
                List<string> lstFCustomers = new List<string>();

                // A group holds the father itself, when it is also a header's customer, plus every
                // customer whose FatherCard names it. CustomerNo must be non-null here because
                // Equals is called on it.
                var lstBoys = lstConsoHeaders.Where(h => h.CustomerNo.Equals(father) || (h.FatherCard != null && h.FatherCard.Equals(father))).Select(h => h.CustomerNo).Distinct();

                foreach (var boy in lstBoys)
                {
                    lstFCustomers.Add(boy.ToString());
                    // Taking grouped customers out of lstCustomers leaves only the ungrouped ones
                    // for the final loop.
                    lstCustomers.Remove(boy);
                }

                lstConsolGroupCustomers.Add(lstFCustomers.ToArray());
            }

            // the customers not grouped under a father code are added as their own group
            foreach (var customer in lstCustomers)
            {
                // A customer with no father and no children becomes a group of one.
                lstConsolGroupCustomers.Add(new string[] { customer });
            }

            LogMethodEnded(_sCLASS_NAME, sMethod);
            return lstConsolGroupCustomers;
        }

        /// <summary>
        /// Assigns the consolidated doc entry to headers
        /// </summary>
        /// <param name="lstDocHeader">List of headers to be consoldiated</param>
        private void ConsolidateDocHeaderPerCustomer(List<TxnHeader> lstDocHeader)
        {
            string sMethod = "ConsolidateDocHeaderPerCustomer()";
            LogMethodStarted(_sCLASS_NAME, sMethod);

            // An empty list changes nothing and only logs start and end.
            if (lstDocHeader.Any())
            {
                // These hold the keys and InitialEntry of the header that leads the current run,
                // and they start empty.
                string sPONumber = String.Empty;
                string sConsoStoreNum = String.Empty;
                string sBOLNum = String.Empty;
                string sInitialDocEntry = String.Empty;

                // Headers are compared only with the leader of the current run, so they merge only
                // when headers sharing keys are adjacent, which means the list must already be
                // ordered by those keys.
                foreach (TxnHeader header in lstDocHeader)
                {
                    // Each ConsolidatedBy mode compares only its own keys: PO number alone, PO
                    // plus store, or BOL plus store.
                    if (header.ConsolidatedBy == CONSOLIDATED_BY_PO_NUM && header.PONum == sPONumber
                        ||
                        (header.ConsolidatedBy == CONSOLIDATED_BY_PO_STORE_NUM && header.PONum == sPONumber && header.ConsoStoreNum == sConsoStoreNum) ||
                         (header.ConsolidatedBy == CONSOLIDATED_BY_BOL_STORE_NUM && header.BOLNum == sBOLNum && header.ConsoStoreNum == sConsoStoreNum))
                    {
                        header.ConsolidatedDocEntry = sInitialDocEntry;
                        // In the PO-number mode the store number is not compared, so the header
                        // takes the leader's store number, which keeps the merged document on one
                        // store.
                        header.ConsoStoreNum = sConsoStoreNum;
                    }
                    else if (header.ConsolidatedBy == CONSOLIDATED_BY_STORE_NUM && header.ConsoStoreNum == sConsoStoreNum ||
                        (header.ConsolidatedBy == CONSOLIDATED_BY_BOL_NUM && header.BOLNum == sBOLNum))
                    {
                        // Store-only and BOL-only modes join the run without changing the header's
                        // store number.
                        header.ConsolidatedDocEntry = sInitialDocEntry;
                    }
                    else if (header.ConsolidatedBy == CONSOLIDATED_BY_BOL_STORE_NUM && header.ConsoStoreNum == sConsoStoreNum && header.ConsoStoreNum == sConsoStoreNum && header.BOLNum == sBOLNum)
                    {
                        header.ConsolidatedDocEntry = sInitialDocEntry;
                    }
                    else
                    {
                        // A header that matches no mode starts a new run and becomes its leader.
                        // Its own ConsolidatedDocEntry is not set here, so ConsolidateXHeader
                        // keeps it only if that value already equals its InitialEntry.
                        sPONumber = header.PONum;
                        sConsoStoreNum = header.ConsoStoreNum;
                        sBOLNum = header.BOLNum;
                        sInitialDocEntry = header.InitialEntry;
                    }
                }
            }

            LogMethodEnded(_sCLASS_NAME, sMethod);
        }

        /// <summary>
        /// Removes consolidated headers and merge line items
        /// </summary>
        /// <param name="lstConsolidatedHeaders">List of headers to be consoldiated</param>
        /// <param name="xHeader">Header xelement</param>
        /// <param name="xLines">Line xelement</param>
        private void ConsolidateTxn(List<TxnHeader> lstConsolidatedHeaders, ref XElement xHeader, ref XElement xLines)
        {
            string sMethod = "ConsolidateTxn()";
            LogMethodStarted(_sCLASS_NAME, sMethod);

            // Header removal and line moving act on separate elements, so neither step depends on
            // the other's result.
            if (lstConsolidatedHeaders.Any())
            {
                // remove duplicate headers
                ConsolidateXHeader(lstConsolidatedHeaders, ref xHeader);

                // move lines of duplicate headers to main header
                ConsolidateXLines(lstConsolidatedHeaders, ref xLines);
            }

            LogMethodEnded(_sCLASS_NAME, sMethod);
        }

        /// <summary>
        /// Removes consolidated headers
        /// </summary>
        /// <param name="lstConsolidatedHeaders">List of headers to be consoldiated</param>
        /// <param name="xHeader">Header xelement</param>
        private void ConsolidateXHeader(List<TxnHeader> lstConsolidatedHeaders, ref XElement xHeader)
        {
            string sMethod = "ConsolidateXHeader()";
            LogMethodStarted(_sCLASS_NAME, sMethod);

            // A header whose ConsolidatedDocEntry differs from its InitialEntry was merged into
            // another document, so its header element is dropped. Run leaders, whose two values
            // match, stay.
            var lstInitialDocEntry = lstConsolidatedHeaders.Where(hdr => hdr.ConsolidatedDocEntry != hdr.InitialEntry).Select(hdr => hdr.InitialEntry).ToList();

            foreach (string sDocEntry in lstInitialDocEntry)
            {
                // Every child element must have a DocEntry element, otherwise reading Value on the
                // missing element throws a NullReferenceException.
                xHeader.Elements().Where(hdr => hdr.Element(BSP_FIELD_DOC_ENTRY).Value == sDocEntry).Remove();
            }

            LogMethodEnded(_sCLASS_NAME, sMethod);
        }

        /// <summary>
        /// Move consolidated Line to non consolidated header
        /// </summary>
        /// <param name="lstConsolidatedHeaders"></param>
        /// <param name="xLines"></param>
        private void ConsolidateXLines(List<TxnHeader> lstConsolidatedHeaders, ref XElement xLines)
        {
            string sMethod = "ConsolidateXLines()";
            LogMethodStarted(_sCLASS_NAME, sMethod);

            // Maps each target document entry to all line elements that end up under it, including
            // the target's own lines.
            Dictionary<string, List<XElement>> xHeaderLines = new Dictionary<string, List<XElement>>();

            // break line per header
            foreach (TxnHeader hdr in lstConsolidatedHeaders)
            {
                // Lines are found by the header's original entry, before any DocEntry values are
                // rewritten below.
                List<XElement> lsthdrLine = xLines.Elements().Where(line => line.Element(BSP_FIELD_DOC_ENTRY).Value == hdr.InitialEntry).ToList();

                // Headers merged into the same document add to one shared list. A null
                // ConsolidatedDocEntry would make the dictionary throw.
                if (xHeaderLines.ContainsKey(hdr.ConsolidatedDocEntry))
                {
                    xHeaderLines[hdr.ConsolidatedDocEntry].AddRange(lsthdrLine);
                }
                else
                {
                    xHeaderLines.Add(hdr.ConsolidatedDocEntry, lsthdrLine);
                }
            }

            // move lines to non-consolidated header and check if item is same
            foreach (var dupLines in xHeaderLines)
            {
                // Tracks the first line seen for each item code within one target document, and
                // later lines with the same code fold into it.
                Dictionary<string, XElement> xLineItemPair = new Dictionary<string, XElement>();
                decimal iQty = new decimal();

                for (int i = 0; i < dupLines.Value.Count(); i++)
                {
                    XElement xLine = dupLines.Value[i];

                    // Every line in the bucket is re-keyed to the target document, so lines of
                    // merged headers now belong to the surviving header.
                    xLine.Element(BSP_FIELD_DOC_ENTRY).Value = dupLines.Key; // supply a new doc entry for this line

                    string sItemCode = xLine.Element(BSP_FIELD_ITEM_CODE).Value;

                    // Lines merge on item code alone, so differing prices or warehouses on the
                    // same item are folded together.
                    if (xLineItemPair.ContainsKey(sItemCode))
                    {
                        // Quantities are parsed with Convert.ToDecimal under the current culture
                        // and summed onto the first line. For example, 3 and 2 for one item leave
                        // 5 on the first line.
                        iQty = Convert.ToDecimal(xLineItemPair[sItemCode].Element("Quantity").Value) + Convert.ToDecimal(xLine.Element("Quantity").Value);
                        xLineItemPair[sItemCode].Element("Quantity").Value = iQty.ToString();
                        // The duplicate line is detached from xLines, so only the first line for
                        // each item remains in the output.
                        xLine.Remove();
                    }
                    else
                    {
                        xLineItemPair.Add(sItemCode, xLine);
                    }
                }
            }

            LogMethodEnded(_sCLASS_NAME, sMethod);
        }

        /// <summary>
        /// Consolidates shipments
        /// </summary>
        /// <param name="lstConsolidatedHeaders">List of headers to be consoldiated</param>
        /// <param name="lstShipments">List of shipments</param>
        private void ConsolidateAsn(List<TxnHeader> lstConsolidatedHeaders, List<Shipment> lstShipments)
        {
            string sMethod = "ConsolidateAsn()";
            LogMethodStarted(_sCLASS_NAME, sMethod);
            // With no headers there is nothing to merge, and the method logs its end before
            // returning early.
            if (!lstConsolidatedHeaders.Any())
            {
                LogMethodEnded(_sCLASS_NAME, sMethod);
                return;
            }

            // foreach condolidator: the documents that others were consolidated into
            List<string> lsDocEntry = lstConsolidatedHeaders.Where(x => x.ConsolidatedDocEntry != x.InitialEntry).Select(x => x.ConsolidatedDocEntry).Distinct().ToList();

            // Each distinct target document collects the ASN orders of every shipment merged into
            // it.
            foreach (string sDocEntry in lsDocEntry)
            {
                // SingleOrDefault throws if two shipments share this DocEntry. If none is found
                // the result is null, and the AddRange below fails on it.
                Shipment initialShipment = lstShipments.Where(x => x.DocEntry == sDocEntry).SingleOrDefault();

                // Source entries are the headers pointing at this target, excluding the target's
                // own header.
                var lstConsolOrder = lstConsolidatedHeaders.Where(x => x.ConsolidatedDocEntry == sDocEntry && x.InitialEntry != sDocEntry).Select(x => x.InitialEntry).ToList();

                foreach (string sConsolOrder in lstConsolOrder)
                {
                    // ToList copies the matches first, so removing shipments from lstShipments
                    // inside the inner loop does not disturb the enumeration.
                    var lstFoundShipment = lstShipments.Where(x => x.DocEntry == sConsolOrder).ToList();

                    foreach (var foundShipment in lstFoundShipment)
                    {
                        // The source's orders are appended to the target shipment, and the source
                        // shipment is then dropped so it is not sent on its own.
                        initialShipment.lstAsnOrder.AddRange(foundShipment.lstAsnOrder);
                        lstShipments.Remove(foundShipment);
                    }
                }
            }
            LogMethodEnded(_sCLASS_NAME, sMethod);
        }

        /// <summary>
        /// Builds import doc header query
        /// </summary>
        /// <param name="lstTxnIds">List of doc entries.</param>
        /// <param name="txnInfo">Transaction configuration </param>
        /// <param name="sPickStatus">Pick Status</param>
        /// <returns>Sql statement</returns>
        private string BuildImportDocsHeaderSql(List<string> lstTxnIds, ImportTxnInfo txnInfo, string sPickStatus = "")
        {
            string sMethod = "BuildImportDocsHeaderSql()";
            LogMethodStarted(_sCLASS_NAME, sMethod);

            // Stays empty unless a suffix is set, and is then passed to BuildInClause as an extra
            // condition.
            string sWhereClause = string.Empty;

            // {0} receives the suffix, so DocEntry and DocNum come back as text with the suffix
            // appended. HANA uses CONCAT and the other database uses the + operator. Any literal
            // brace added to this string before the Format call below must be doubled, or Format
            // throws.
            string sHeaderSelect = (IsHanaDB() ? "CONCAT(CAST([DocEntry] AS NVARCHAR(25)),'{0}') AS [DocEntry], CONCAT(CAST([DocNum] AS NVARCHAR(25)),'{0}') AS [DocNum], " : "CAST([DocEntry] AS NVARCHAR(25))+'{0}' AS [DocEntry], CAST([DocNum] AS NVARCHAR(25))+'{0}' AS [DocNum], ") +
                        "[DocType],[DocDate],[DocDueDate], \r\n" +
                        "                                           [CardCode],[NumAtCard],[VatPercent],[VatSum],[VatSumFC],[DiscPrcnt],[DiscSum],[DiscSumFC], \r\n" +
                        "                                           [DocCur],[DocRate],[DocTotalFC],[Ref1],[Ref2],[Comments],[GroupNum],[SlpCode], \r\n" +
                        "                                           [TrnspCode],[CntctCode],[CreateDate],[Confirmed],[TrackNo],[VatSumSy],[DiscSumSy], \r\n" +
                        "                                           [Volume],[VolUnit],[Weight],[WeightUnit],[TaxDate],[ReqDate],[CancelDate], \r\n" +
                        "                                           [TotalExpns],[TotalExpFC],[TotalExpSC],[ShipToCode],[PayToCode],[Address2],[Address],[CurSource],[DocTotal]";

            // Branch, branch name and VAT registration columns are requested for every transaction
            // type.
            sHeaderSelect += ",[BPLId],[BPLName],[VATRegNum]";

            // Purchase orders take Segment instead of CardName, and only the non-purchase types
            // get the pick and transfer columns.
            if (txnInfo.TransactionType == "Purchase Order")
            {
                sHeaderSelect += ",[Segment]";
            }
            else
            {
                sHeaderSelect += ",[CardName]";

                if (txnInfo.TransactionType == TRANSACTION_WAREHOUSE_SHIPPING_ORDER)
                {
                    sHeaderSelect += ",[Pick]";
                }

                if (txnInfo.TransactionType == TRANSACTION_INVENTORY_TRANSFER || txnInfo.TransactionType == TRANSACTION_INVENTORY_TRANSFER_PICK_TICKET)
                {
                    // Transfers rename their columns to warehouse and status names. {1} is filled
                    // with the header table to qualify PickRmrk, and that placeholder exists only
                    // for these two types.
                    sHeaderSelect += ",[Filler] AS [FromWarehouse], [ToWhsCode] AS [ToWarehouse], [DocStatus] AS [Status], [JrnlMemo] AS [JournalRemarks], [{1}].[PickRmrk] AS [PickAndPackRemark]";
                }
            }
            // User-defined field names are read from a sales order business object whatever the
            // transaction type, and each is added as a bracketed column.
            Fields oFields = ((Documents)_oCompany.GetBusinessObject((BoObjectTypes)OBJECT_TYPE_SALESORDER)).UserFields.Fields;
            StringBuilder sbUDF = new StringBuilder();
            foreach (SAPbobsCOM.Field oField in oFields)
            {
                sbUDF.Append(", [" + oField.Name + "]");
            }

            sHeaderSelect += sbUDF;

            // A suffix means the header table is shared, so rows are narrowed to the configured
            // ObjectType.
            if (!string.IsNullOrEmpty(txnInfo.Suffix))
            {
                sWhereClause = string.Format(" AND [ObjType] = {0}", txnInfo.ObjectType);
            }

            // Only the transfer types have a {1} in the column list, so only they pass the header
            // table as a second argument.
            string sHeaderString = (txnInfo.TransactionType == TRANSACTION_INVENTORY_TRANSFER || txnInfo.TransactionType == TRANSACTION_INVENTORY_TRANSFER_PICK_TICKET) ?
                           string.Format(sHeaderSelect, txnInfo.Suffix, txnInfo.HeaderTable) : string.Format(sHeaderSelect, txnInfo.Suffix);

            // The three parts are the column list, the header table and an IN condition on
            // DocEntry over lstTxnIds.
            string sHeaderSql = string.Format(SQL_SELECT_STRING,
                                    sHeaderString,
                                    txnInfo.HeaderTable,
                                    BuildInClause(SQL_WHERE, "[DocEntry]", lstTxnIds, sWhereClause));
            // Pick-ticket transfers never get the closed-status filter.
            if (txnInfo.TransactionType != TRANSACTION_INVENTORY_TRANSFER_PICK_TICKET)
            {
                // A pick status other than empty or "C" excludes closed documents. The condition
                // is appended with AND, so the statement must end in a condition.
                if (!string.IsNullOrEmpty(sPickStatus) && sPickStatus != "C")
                {
                    sHeaderSql += string.Format(" AND [{0}].[DocStatus] <> 'C'", txnInfo.HeaderTable);
                }
            }

            LogMethodEnded(_sCLASS_NAME, sMethod);
            return sHeaderSql;
        }

        /// <summary>
        /// Builds import doc Line query
        /// </summary>
        /// <param name="lstTxnIds">List of doc entries.</param>
        /// <param name="lstInclCompTxnIds">Additional list of doc entries</param>
        /// <param name="txnInfo">Transaction configuration </param>
        /// <param name="sPickTicket">Pick Ticket</param>
        /// <returns>Sql statement</returns>
        private string BuildImportDocsLinesSql(List<string> lstTxnIds, List<string> lstInclCompTxnIds, ImportTxnInfo txnInfo, string sPickTicket = "")
        {
            string sMethod = "BuildImportDocsLinesSql()";
            LogMethodStarted(_sCLASS_NAME, sMethod);

            // get sap version
            string sVersion = _oCompany.Version.ToString();

            // Fills placeholder {3} of the line select. It keeps its trailing comma because it
            // sits directly before the BackOrdr column.
            string sUOM = "[UomEntry],[UomEntry2],[UomCode],[UomCode2],";

            // {0} is the lines table, {1} the header table and {2} the lock hint added at the
            // final Format call. Item master and item-warehouse data are outer joins, so lines
            // without a matching item or warehouse row are kept.
            String sFromClause = " LEFT OUTER JOIN [OITM] {2} ON [OITM].[ItemCode] =[{0}].[ItemCode] INNER JOIN [{1}] {2} ON [{0}].[DocEntry]={1}.[DocEntry] "
                + "LEFT OUTER JOIN [OITW] {2} ON [OITW].[ItemCode] = [OITM].[ItemCode] AND [OITW].[WhsCode] =[{0}].[WhsCode] ";

            StringBuilder sbUDF;
            // Available is on hand plus on order minus committed, with missing values treated as
            // zero. For example, 10, 5 and 3 give 12. BackOrdr maps Y to 1 and N to 0, and
            // anything else yields NULL.
            string sLineSelect = (IsHanaDB() ? "CONCAT(CAST([{0}].[DocEntry] AS NVARCHAR(25)),'{2}') AS [DocEntry], " : "CAST([{0}].[DocEntry] AS NVARCHAR(25))+'{2}' AS [DocEntry], ") +
                        "[{1}].[CardCode] AS [CardCode], \r\n                                                        [LineNum],[{0}].[ItemCode] AS [ItemCode], \r\n                                                        [{0}].[BaseEntry], [{0}].[BaseType], [{0}].[BaseLine], \r\n                                                        [Dscription],[Quantity],[ShipDate],[OpenQty],[Price], [{0}].[Rate],[unitMsr],[{0}].[DiscPrcnt], \r\n                                                        [VendorNum],[{0}].[SerialNum],[TrnsCode],cast([{0}].[PickIdNo] AS varchar(10)) [PickIdNo],[{0}].[CodeBars],[VatPrcnt],[{0}].[WhsCode], \r\n                                                        [OITW].[OnHand] As [InStock],[OITW].[IsCommited] As [Committed],[OITW].[OnOrder] As [Ordered], \r\n                                                        ISNULL([OITW].[OnHand],0) + ISNULL([OITW].[OnOrder],0) - ISNULL([OITW].[IsCommited],0) As [Available], \r\n                                                        [Height1],[Hght1Unit],[Height2],[Hght2Unit],[Width1],[Wdth1Unit],[Width2],[Wdth2Unit],[Length1],[Len1Unit], \r\n                                                        [length2],[Len2Unit],[{0}].[Volume],[{0}].[VolUnit],[Weight1],[Wght1Unit],[Weight2],[Wght2Unit], \r\n                                                        [OITM].[SalPackUn],[OITM].[SalPackMsr],[OITM].[NumInSale],[OITM].[PurPackUn],[OITM].[PurPackMsr],[OITM].[NumInBuy],[OITM].[SuppCatNum],\r\n                                                        [PackQty],[{0}].[TreeType], NULL AS [Father], NULL AS [FatherType],[{0}].[ShipToCode],[ActDelDate], \r\n                                                        {3} \r\n                                                        (CASE [BackOrdr] WHEN 'Y' THEN 1 WHEN 'N' THEN 0 END ) AS [BackOrdr],\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t[OITM].[SVolume], [OITM].[SVolUnit], [OITM].[SalUnitMsr]";

            // TransactionType must be non-null, because Equals is called on it throughout this
            // method.
            if (txnInfo.TransactionType.Equals(TRANSACTION_ADVANCE_SHIP_NOTICE) ||
                txnInfo.TransactionType.Equals("Invoice") ||
                txnInfo.TransactionType.Equals("Purchase Order Acknowledgement") ||
                txnInfo.TransactionType.Equals(TRANSACTION_WAREHOUSE_SHIPPING_ORDER) ||
                txnInfo.TransactionType.Equals("Purchase Order"))
            {
                // Invoiced quantity is added only for acknowledgements, while the other three
                // columns go to all five types listed above.
                if (txnInfo.TransactionType.Equals("Purchase Order Acknowledgement"))
                {
                    sLineSelect += ", [InvQty]";
                }
                sLineSelect += ", [NumPerMsr]";
                sLineSelect += ", [SubCatNum]";
                sLineSelect += ", [LineTotal]";
            }

            // The branches are mutually exclusive, so each type gets at most one of the
            // type-specific column sets below.
            if (txnInfo.TransactionType.Equals(TRANSACTION_ADVANCE_SHIP_NOTICE))
            {
                sLineSelect += ",[BaseDocNum]";
            }
            else if (txnInfo.TransactionType.Equals("Purchase Order Acknowledgement"))
            {
                sLineSelect += ", [{0}].[LineStatus]";
                sLineSelect += ", [{0}].[DelivrdQty]";
                sLineSelect += ", [{0}].[TargetType]";
            }
            else if (txnInfo.TransactionType.Equals(TRANSACTION_WAREHOUSE_SHIPPING_ORDER))
            {
                sLineSelect += ", [PKL1].[RelQtty]";
                sLineSelect += ", [{0}].[DelivrdQty]";
                sLineSelect += ", [{0}].[TargetType]";
                sLineSelect += ", [{0}].[FreeTxt]";
                sLineSelect += ", [{0}].[BlockNum]";
                sLineSelect += ", [{0}].[OcrCode]";
                sLineSelect += ", [{0}].[OcrCode2]";
                sLineSelect += ", [{0}].[OcrCode3]";
                sLineSelect += ", [{0}].[OcrCode4]";
                sLineSelect += ", [{0}].[OcrCode5]";
                sLineSelect += ", [{0}].[CogsOcrCod]";
                sLineSelect += ", [{0}].[CogsOcrCo2]";
                sLineSelect += ", [{0}].[CogsOcrCo3]";
                sLineSelect += ", [{0}].[CogsOcrCo4]";
                sLineSelect += ", [{0}].[CogsOcrCo5]";
                sLineSelect += ", [{0}].[Project]";
                // Pick-list rows are joined on order entry and line. When no pick ticket is given,
                // the join is also tied to the pick id stored on the line.
                sFromClause += "LEFT OUTER JOIN [PKL1] WITH (NOLOCK)  ON [PKL1].[OrderEntry] =[{0}].[DocEntry] and [PKL1].[OrderLine] = [{0}].[LineNum] ";
                // With a pick ticket given, filtering on that ticket is left to the WHERE
                // additions near the end.
                if (string.IsNullOrEmpty(sPickTicket))
                {
                    sFromClause += " and [PKL1].[AbsEntry] = [{0}].[PickIdNo] ";
                }
                sLineSelect += ", [{0}].[SlpCode] as [SalesPersonCode]";
            }
            else if (txnInfo.TransactionType.Equals("Purchase Order"))
            {
                // get Comments
                sLineSelect += ", [POR10].[LineTextSub1], [POR10].[LineTextSub2], [POR10].[LineTextSub3], [POR10].[LineTextSub4] ";

                // Builds a subquery that joins each document's text rows per AftLineNum with
                // two-space separators and splits the result into four 200-character columns, so
                // text past 800 characters is not returned. HANA uses STRING_AGG, and the other
                // branch uses STUFF with FOR XML PATH, where STUFF strips the leading separator.
                string sTempTableLine = (IsHanaDB() ? " \r\n                     SELECT  [DocEntry],[AftLineNum],substring([LineText], 1, 200) as [LineTextSub1], \r\n                     SUBSTRING ([LineText], 201, 200) as [LineTextSub2],\r\n                     SUBSTRING ([LineText], 401, 200) as [LineTextSub3],\r\n\t                 SUBSTRING ([LineText], 601, 200) as [LineTextSub4]\r\n                     FROM\r\n                     (select [AftLineNum], STRING_AGG(cast([LineText] as varchar), '  ') AS [LineText],[DocEntry] \r\n                     from {1} \r\n                     where [DocEntry] in ({0}) and [ObjType] = 22\r\n                     GROUP BY [AftLineNum],[DocEntry]) as [POR10]" : "SELECT  [DocEntry],[AftLineNum],substring([LineText], 1, 200) as [LineTextSub1], \r\n                     SUBSTRING ([LineText], 201, 200) as [LineTextSub2],\r\n                     SUBSTRING ([LineText], 401, 200) as [LineTextSub3],\r\n\t                 SUBSTRING ([LineText], 601, 200) as [LineTextSub4]\r\n\t                  FROM\r\n                    (\r\n                    SELECT \r\n                      [DocEntry],[AftLineNum],\r\n                      STUFF((\r\n                        SELECT '  ' + CAST([LineText] AS VARCHAR(MAX)) \r\n                        FROM {1} \r\n                        WHERE ([AftLineNum] = Results.[AftLineNum] and [DocEntry] = Results.[DocEntry]) \r\n                        FOR XML PATH(''),TYPE).value('(./text())[1]','VARCHAR(MAX)')\r\n                      ,1,2,'') AS [LineText]\r\n                    FROM {1} Results\r\n                    WHERE [DocEntry] in ({0}) and [ObjType] = 22\r\n                    GROUP BY [DocEntry],[AftLineNum]\r\n                    ) as [POR10]\r\n                    ");

                // convert list to comma separated string of doc entry
                StringBuilder sb = new StringBuilder();
                // Produces a quoted, comma-separated list. For example, "12" and "15" become '12',
                // '15', with single quotes doubled inside each value.
                foreach (string docEntry in lstTxnIds)
                {
                    sb.Append(string.Format("'{0}'", docEntry == null ? null : docEntry.Replace("'", "''")));
                    if (docEntry != lstTxnIds.Last())
                        sb.Append(", ");
                }

                // Drafts read their text rows from DRF10 and other purchase orders from POR10.
                // Suffix must be non-null because Equals is called on it.
                sTempTableLine = string.Format(sTempTableLine, sb.ToString(), txnInfo.Suffix.Equals(SUFFIX_DRAFT) ? "[DRF10]" : "[POR10]");

                // Text is matched to a line by document entry and by AftLineNum equal to the
                // line's VisOrder.
                sFromClause += string.Format(" LEFT OUTER JOIN ({0}) as [POR10] on [POR10].[DocEntry]=[{2}].[DocEntry] and [{1}].[VisOrder] = [POR10].[AftLineNum] ", sTempTableLine, txnInfo.LinesTable, txnInfo.HeaderTable);

                // BaseCardCode is filled only when BaseType is '17' or '23', and is an empty
                // string otherwise.
                sLineSelect += string.Format(", [{0}].[BaseRef], "
                    + "CASE [{0}].[BaseType] WHEN '17' THEN ISNULL([{0}].[BaseCard],'') WHEN '23' THEN ISNULL([{0}].[BaseCard],'') ELSE ''  END AS [BaseCardCode]",
                        txnInfo.LinesTable);
            }
            else if (txnInfo.TransactionType.Equals("Invoice"))
            {
                // The trace records the select and from text built so far, before the invoice tax
                // columns are added.
                LogTrace(sLineSelect + " " + sFromClause);
                sLineSelect += ",[VatGroup],[TaxStatus],[PriceAfVAT],[{0}].[VatSum],[VatSumFrgn],[{0}].[VatSumSy],[DedVatSum],[DedVatSumF],[DedVatSumS]";
                // Tax amount is the tax code's rate as a percentage of price times quantity. For
                // example, rate 8, price 50 and quantity 3 give 12.
                sLineSelect += ", ([OSTC].[Rate] * [Price] * [Quantity]) * 0.01 AS [TaxAmountLC]";
                sFromClause += "LEFT OUTER JOIN [OSTC] ON [{0}].[TaxCode] =[OSTC].[Code]";
            }
            else if (txnInfo.TransactionType.Equals(TRANSACTION_INVENTORY_TRANSFER) || txnInfo.TransactionType.Equals(TRANSACTION_INVENTORY_TRANSFER_PICK_TICKET))
            {
                // Transfers expose OcrCode2 as ProductLine, together with the source warehouse.
                sLineSelect += ", [{0}].[OcrCode2] AS [ProductLine], [{0}].[FromWhsCod]";
            }

            // Advance ship notices skip user-defined columns of both the lines table and the item
            // master.
            sbUDF = null;
            if (!txnInfo.TransactionType.Equals(TRANSACTION_ADVANCE_SHIP_NOTICE))
            {
                sbUDF = new StringBuilder();
                AddandConvertUDF(txnInfo.LinesTable, sbUDF);
                AddandConvertUDF("OITM", sbUDF);
                sLineSelect += sbUDF;
            }

            // Factor and tax columns are added for every transaction type.
            sLineSelect += ", [{0}].[Factor1], [{0}].[Factor2], [{0}].[Factor3], [{0}].[Factor4]";
            sLineSelect += ", [{0}].[TaxStatus], [{0}].[TaxCode], [{0}].[TaxType], [{0}].[DeferrTax], [{0}].[TaxPerUnit], [{0}].[TotInclTax]";
            sLineSelect += ", [{0}].[TaxOnly], [{0}].[TaxDistSum], [{0}].[TaxDistSFC], [{0}].[TaxDistSSC], [{0}].[PostTax]";

            // Version strings starting with "88" drop the UOM columns, so {3} formats to nothing.
            if (sVersion.StartsWith("88"))
            {
                sUOM = string.Empty;
            }

            // ItmTaxType is added only for versions that start with none of "88", "90", "91" or
            // "92". TaxRelev below is excluded only for "88" and "90", so a version starting with
            // "91" gets TaxRelev but not ItmTaxType.
            if (!sVersion.StartsWith("90") && !sVersion.StartsWith("91") && !sVersion.StartsWith("88") && !sVersion.StartsWith("92"))
            {
                sLineSelect += ",[{0}].[ItmTaxType]";
            }

            if (!sVersion.StartsWith("90") && !sVersion.StartsWith("88"))
            {
                sLineSelect += ", [{0}].[TaxRelev]";
            }

            // The select is formatted with the lines table, header table, suffix and UOM text. The
            // from clause is the lines table with NOLOCK, followed by the joins formatted with the
            // same tables and the NOLOCK hint for {2}. The filter is an IN condition on the lines
            // table's DocEntry.
            string sLineSql = string.Format(SQL_SELECT_ITEM_STRING,
                                    string.Format(sLineSelect, txnInfo.LinesTable, txnInfo.HeaderTable, txnInfo.Suffix, sUOM),
                                    string.Format("[{0}] WITH (NOLOCK) {1}", txnInfo.LinesTable, string.Format(sFromClause, txnInfo.LinesTable, txnInfo.HeaderTable, "WITH (NOLOCK) ")),
                                    BuildInClause(SQL_WHERE, string.Format("[{0}].[DocEntry]", txnInfo.LinesTable), lstTxnIds, ""));


            if (txnInfo.TransactionType == TRANSACTION_WAREHOUSE_SHIPPING_ORDER)
            {
                // Keeps open lines of open documents and every line of a closed document.
                sLineSql += string.Format(" AND (([{0}].[LineStatus] <> 'C' AND [{1}].[DocStatus]<>'C') OR [{1}].[DocStatus] = 'C')", txnInfo.LinesTable, txnInfo.HeaderTable);
                if (!string.IsNullOrEmpty(sPickTicket))
                {
                    // The ticket is embedded as a literal, so single quotes are doubled first.
                    string sSafePickTicket = sPickTicket.Replace("'", "''");
                    bool bUsePartnerSettings = _oConfigSettings.GetBoolValue(FRAMEWORK_PARAM_PARTNER_LEVEL, false);
                    // Unless EnableCumulatingPT is true, lines are restricted to those whose own
                    // pick id equals the ticket. The partner-level flag is passed through to that
                    // lookup.
                    if (!_oConfigSettings.GetBoolValue("EnableCumulatingPT", false, bUsePartnerSettings))
                    {
                        sLineSql += string.Format(" AND [{0}].[PickIdNo] = '{1}' ", txnInfo.LinesTable, sSafePickTicket);
                    }

                    // Pick-list rows are always restricted to the given ticket, whatever
                    // EnableCumulatingPT is set to.
                    sLineSql += string.Format(" AND [PKL1].[AbsEntry] ='{0}'", sSafePickTicket);
                }
            }

            // Lines come back grouped by document and in their visible order, which the sorting
            // appended last guarantees.
            sLineSql += string.Format(" ORDER BY [{0}].[DocEntry], [{0}].[VisOrder]", txnInfo.LinesTable);

            LogMethodEnded(_sCLASS_NAME, sMethod);

            return sLineSql;
        }
    }
}
