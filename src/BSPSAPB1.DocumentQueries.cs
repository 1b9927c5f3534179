/*
 * Builds SQL text for document-import queries against the SAP Business One database and turns the
 * results into XML for document headers, lines, lots, bin allocations, addresses, additional
 * expenses and packages. Each query method builds SELECT, FROM and WHERE fragments, mostly through
 * SQL_SELECT_STRING and BuildInClause, and runs them with ExcuteGetXElement, which returns the
 * rows as child elements. Results go back as return values or ref parameters, or are added as
 * children to header and line elements the caller already holds, so those elements must be loaded
 * before the address and additional-expense methods run. Single numeric keys are passed through
 * ToSqlIntegerList before they are placed in the SQL text, and on HANA the suffixed keys are built
 * with CONCAT instead of +.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml.Linq;
using System.Collections;
using System.Linq;
using Obdalia.Int.Platform.BSPPlugin;
using Obdalia.Pub.Utils;
namespace Obdalia.Int.Platform.BSPSAPB1
{
    public partial class BSPSAPB1 : BSPBasePlugin
    {
        #region QueryMethods
        /// <summary>
        /// Parses each value as a long and joins the results with commas, turning any value that
        /// fails to parse into the SQL literal NULL; for example {"12", "abc", "007"} gives
        /// "12,NULL,7". An empty input gives an empty string.
        /// </summary>
        private static string ToSqlIntegerList(IEnumerable<string> values)
        {
            return String.Join(",", values.Select(v =>
            {
                long number;
                // A NULL entry keeps the list syntactically valid, but under SQL comparison rules
                // it matches no row in an = or IN test.
                return long.TryParse(v, out number) ? number.ToString() : "NULL";
            }));
        }

        /// <summary>
        /// Returns the serial-number and batch allocations of the single document given by
        /// DocEntry, as one XML result from two SELECTs joined by UNION. Only rows of document type
        /// 17 count, and only from the most recent inventory log entry of each document line. A
        /// DocEntry that is not a number turns into NULL and yields no rows.
        /// </summary>
        private XElement QueryLotBySalesOrder(string DocEntry)
        {
            XElement additionalInfo;
            const string methodName = "QueryLotBySalesOrder()";
            LogMethodStarted(_sCLASS_NAME, methodName);

            // The serial branch tags its rows 'SerialNumber' in ManageBy and sums the allocated
            // quantity per document line, item and number.
            var sSELECT = @" [OITL].[DocEntry],[OITL].[DocLine] as [LineNum],[OSRN].[ItemCode], [DistNumber], [LotNumber],'SerialNumber' AS [ManageBy] , SUM([ITL1].[AllocQty]) AS [AllocQty] ";
            var sFROM = SAP_TABLE_ITEM_LOT;
            // {0} appears twice: once in the outer filter and once in the subquery, which keeps
            // only the highest LogEntry per DocEntry and DocLine. OSRI must also have Status 0 for
            // the serial number. HAVING drops numbers whose allocations net to zero.
            var sWHERE = @" WHERE [OITL].[DocEntry] = {0} 
                                        AND [OITL].[ItemCode] = [ITL1].[ItemCode]
                                        AND [OSRN].[ItemCode] = [OITL].[ItemCode]
                                        AND [OSRN].[AbsEntry] = [ITL1].[MdAbsEntry]
                                        AND [OSRN].[SysNumber] = [ITL1].[SysNumber]
                                        AND [OITL].[LogEntry] = [ITL1].[LogEntry]
                                        AND [OSRN].[ItemCode] = [OSRI].[ItemCode]
                                        AND [OSRN].[SysNumber] = [OSRI].[SysSerial]
                                        AND [OSRI].[Status] = 0
                                        AND [OITL].[DocType] = 17
                                        AND [OITL].[LogEntry] IN (SELECT MAX([LogEntry]) FROM [OITL] WHERE [ApplyType] = 17 AND [DocEntry] IN ({0}) GROUP BY [DocEntry],[DocLine])
                                        GROUP BY [OITL].[DocEntry],[OITL].[DocLine],[OSRN].[ItemCode], [DistNumber], [LotNumber]
                                        HAVING SUM([ITL1].[AllocQty]) <> 0";
            // The tables are listed comma-separated in FROM, and all join conditions sit in the
            // WHERE text.
            var sBaseQueryForSerial = String.Format(SQL_SELECT_STRING, sSELECT, String.Format("[{0}] , [OSRI], [OITL], [ITL1]", sFROM), String.Format(sWHERE, ToSqlIntegerList(new List<string> { DocEntry })));

            // The batch branch must return the same columns in the same order as the serial branch
            // for the UNION to be valid, so it uses the literal 'Batch' in ManageBy.
            var sSELECTBatch = @" [OITL].[DocEntry],[OITL].[DocLine] as [LineNum],[OBTN].[ItemCode], [DistNumber], [LotNumber], 'Batch' AS [ManageBy], SUM([ITL1].[AllocQty]) AS [AllocQty] ";
            var sFROMBatch = SAP_TABLE_ITEM_BATCH;
            var sWHEREBatch = @" WHERE [OITL].[DocEntry] = {0} 
                                          AND [OITL].[ItemCode] = [ITL1].[ItemCode]
                                          AND [OBTN].[ItemCode] = [OITL].[ItemCode]
                                          AND [OBTN].[AbsEntry] = [ITL1].[MdAbsEntry]
                                          AND [OBTN].[SysNumber] = [ITL1].[SysNumber]
                                          AND [OITL].[LogEntry] = [ITL1].[LogEntry]
                                          AND [OITL].[DocType] = 17
                                          AND [OITL].[LogEntry] IN (SELECT MAX([LogEntry]) FROM [OITL] WHERE [ApplyType] = 17 AND [DocEntry] IN ({0}) GROUP BY [DocEntry],[DocLine])
                                          GROUP BY [OITL].[DocEntry],[OITL].[DocLine],[OBTN].[ItemCode], [DistNumber], [LotNumber]
                                          HAVING SUM([ITL1].[AllocQty]) <> 0";

            var sBaseQueryForBatch = String.Format(SQL_SELECT_STRING, sSELECTBatch, String.Format("[{0}] , [OITL], [ITL1]", sFROMBatch), String.Format(sWHEREBatch, ToSqlIntegerList(new List<string> { DocEntry })));
            // UNION, not UNION ALL, so a row that is identical in both branches appears only once.
            var sSQL = String.Format("{0} UNION {1}", sBaseQueryForSerial, sBaseQueryForBatch);

            // The serial table's name is passed as the table argument even though the result also
            // holds batch rows.
            additionalInfo = ExcuteGetXElement(sSQL, sFROM, methodName);


            LogMethodEnded(_sCLASS_NAME, methodName);
            return additionalInfo;
        }

        /// <summary>
        /// Loads document-level and line-level additional expense rows for the listed documents.
        /// Each row is nested as an XML_ADDITIONAL_EXPENSES child under the header or line element
        /// whose DocEntry matches. The SQL appends txnInfo.Suffix to DocEntry so that the key has
        /// the same suffixed form as the one already in the header and line XML. For example,
        /// DocEntry 125 with suffix S is compared as "125S".
        /// </summary>
        private void QueryAdditionalExpenses(List<string> lstTxnIds, ImportTxnInfo txnInfo, ref XElement xHeader,
            ref XElement xLines)
        {
            const string methodName = "QueryAdditionalExpenses()";
            LogMethodStarted(_sCLASS_NAME, methodName);

            // An empty id list returns at once, so no IN clause is built from nothing, and xHeader
            // and xLines are left untouched.
            if (!lstTxnIds.Any())
            {
                LogMethodEnded(_sCLASS_NAME, methodName);
                return;

            }

            // HANA needs CONCAT where SQL Server uses +. {0} is filled with the transaction suffix
            // at the String.Format below.
            var sSELECT = (IsHanaDB()
                ? "CONCAT(CAST([DocEntry] AS NVARCHAR(25)),'{0}') AS [DocEntry]," + "*"
                : "CAST([DocEntry] AS NVARCHAR(25))+'{0}' AS [DocEntry]," + "*");
            var sFROM = String.Concat("[", txnInfo.AdditionalExpensesTable, "]");
            var sWHERE = BuildInClause(SQL_WHERE, "[DocEntry]", lstTxnIds);

            var sSQL = String.Format(SQL_SELECT_STRING, String.Format(sSELECT, txnInfo.Suffix), sFROM, sWHERE);

            var xAdditionalExpenses = ExcuteGetXElement(sSQL, txnInfo.AdditionalExpensesTable, methodName);

            // add addtional expenses to sales order header xml
            if (xAdditionalExpenses != null)
            {
                // Every header element and every expense row must have a DocEntry element, because
                // .Value is read without a null check. A header may receive several expense
                // children, or none.
                foreach (var headerElement in xHeader.Elements())
                {
                    foreach (
                        var additionalExpenses in
                            xAdditionalExpenses.Elements()
                                .Where(a =>
                                    a.Element(BSP_FIELD_DOC_ENTRY).Value == headerElement.Element("DocEntry").Value).ToList())
                    {
                        headerElement.Add(new XElement(XML_ADDITIONAL_EXPENSES, additionalExpenses.Elements()));
                    }
                }
            }

            // Repeats the same suffixed select for the line-level expense table, so line rows
            // match on the same key form.
            sSELECT = (IsHanaDB()
                ? "CONCAT(CAST([DocEntry] AS NVARCHAR(25)),'{0}') AS [DocEntry]," + "*"
                : "CAST([DocEntry] AS NVARCHAR(25))+'{0}' AS [DocEntry]," + "*");
            sFROM = String.Concat("[", txnInfo.AdditionalExpensesLineTable, "]");
            sWHERE = BuildInClause(SQL_WHERE, "[DocEntry]", lstTxnIds);

            sSQL = String.Format(SQL_SELECT_STRING, String.Format(sSELECT, txnInfo.Suffix), sFROM, sWHERE);

            var xAdditionalExpensesLine = ExcuteGetXElement(sSQL, txnInfo.AdditionalExpensesLineTable, methodName);
            if (xAdditionalExpensesLine != null)
            {
                foreach (var linesElement in xLines.Elements())
                {
                    var cardcode = linesElement.Element(BSP_FIELD_DOC_ENTRY).Value;

                    // The match compares DocEntry only, not the line number, so every line of a
                    // document receives every line-level expense row of that document.
                    foreach (
                        var additionalExpensesLine in
                            xAdditionalExpensesLine.Elements()
                                .Where(
                                    a =>
                                        a.Element(BSP_FIELD_DOC_ENTRY).Value ==
                                        linesElement.Element(BSP_FIELD_DOC_ENTRY).Value))
                    {
                        linesElement.Add(new XElement(XML_ADDITIONAL_EXPENSES, additionalExpensesLine.Elements()));
                    }
                }
            }
            LogMethodEnded(_sCLASS_NAME, methodName);
        }

        /// <summary>
        /// Replaces xItemLot with the serial and batch lot rows of all listed documents for the
        /// given object type, which defaults to "17". Serial rows count one unit per serial number
        /// with sum(1). Batch rows sum AllocQty cast to int. An empty id list leaves xItemLot
        /// unchanged.
        /// </summary>
        private void QueryDocLotsSO(List<string> lstTxnIds, ref XElement xItemLot, string sObjectType = "17")
        {
            const string methodName = "QueryDocLotsSO()";
            LogMethodStarted(_sCLASS_NAME, methodName);

            if (!lstTxnIds.Any())
            {
                LogMethodEnded(_sCLASS_NAME, methodName);
                return;
            }

            // {0} is replaced with the serial table name to qualify ItemCode and ExpDate.
            // BatchNumber is an empty string so the columns line up with the batch branch.
            const string sSELECTSerial =
                @"[OITL].[DocEntry],[OITL].[DocLine] as [LineNum],[{0}].[ItemCode],[DistNumber] as [SerialNumber],[OSRN].[MnfSerial] as [ManufactureSerialNumber],[LotNumber],'' as [BatchNumber],sum(1) as [LotQuantity], [{0}].[ExpDate] AS [ExpirationDate] ";
            var sFROMSerial = SAP_TABLE_ITEM_LOT;
            // {0} takes the document list and {1} the object type. HAVING > 0 keeps only serial
            // numbers whose net allocation on the latest log entry is positive.
            var sWHEREInnerSerial = @"AND [OITL].[ItemCode] = [ITL1].[ItemCode]
                                     AND [OSRN].[ItemCode] = [OITL].[ItemCode]
                                     AND [OSRN].[AbsEntry] = [ITL1].[MdAbsEntry]
                                     AND [OSRN].[SysNumber] = [ITL1].[SysNumber]
                                     AND [OITL].[LogEntry] = [ITL1].[LogEntry]
                                     AND [OITL].[ApplyType] = {1}
                                     AND [OITL].[LogEntry] IN (SELECT MAX([LogEntry]) FROM [OITL] WHERE [ApplyType] = {1} AND [DocEntry] IN ({0}) GROUP BY [DocEntry],[DocLine])
                                     GROUP BY [OITL].[DocEntry] ,[OSRN].[ItemCode],[OSRN].[DistNumber],[OSRN].[MnfSerial],[LotNumber],[OSRN].[ExpDate],[OITL].[DocLine]
                                     HAVING SUM([ITL1].[AllocQty]) > 0";

            // The object type goes through ToSqlIntegerList as well, so a non-numeric type becomes
            // NULL and matches nothing.
            sWHEREInnerSerial = String.Format(sWHEREInnerSerial, ToSqlIntegerList(lstTxnIds), ToSqlIntegerList(new List<string> { sObjectType }));
            var sFROMSerialInner = " [OSRN], [ITL1], [OITL]";
            // The inner conditions are passed to BuildInClause along with the DocEntry list on
            // [OITL], so they follow that IN filter in the serial WHERE text.
            var sWHERESerial = BuildInClause(SQL_WHERE, String.Format("[OITL].[{0}]", BSP_FIELD_DOC_ENTRY), lstTxnIds, sWHEREInnerSerial);
            // The serial SELECT template has "WITH (NOLOCK)" removed, while the batch query below
            // keeps the template unchanged.
            var sbSelectSerial = String.Format(SQL_SELECT_STRING.Replace("WITH (NOLOCK)", ""),
                String.Format(sSELECTSerial, sFROMSerial), sFROMSerialInner, sWHERESerial);

            // Mirrors the serial column list: empty serial fields, and DistNumber exposed as
            // BatchNumber.
            var sSELECTBatch =
                @"[OITL].[DocEntry],[OITL].[DocLine] as [LineNum],[OBTN].[ItemCode], '' as [SerialNumber], '' as [ManufactureSerialNumber], [LotNumber], [DistNumber] as [BatchNumber],SUM(CAST([ITL1].[AllocQty] AS int)) as [LotQuantity], [OBTN].[ExpDate] AS [ExpirationDate] ";
            var sFROMBatch = SAP_TABLE_ITEM_BATCH;
            // The batch branch filters on DocType, while the serial branch filters on ApplyType.
            // GROUP BY includes [ITL1].[AllocQty], so allocations with different quantities stay
            // as separate rows rather than one total per batch.
            var sWHEREBatch = @" WHERE [OITL].[DocEntry] in ({0})
                                          AND [OITL].[ItemCode] = [ITL1].[ItemCode]
                                          AND [OBTN].[ItemCode] = [OITL].[ItemCode]
                                          AND [OBTN].[AbsEntry] = [ITL1].[MdAbsEntry]
                                          AND [OBTN].[SysNumber] = [ITL1].[SysNumber]
                                          AND [OITL].[LogEntry] = [ITL1].[LogEntry]
                                          AND [OITL].[DocType] = {1}
                                          AND [OITL].[LogEntry] IN (SELECT MAX([LogEntry]) FROM [OITL] WHERE [ApplyType] = {1} AND [DocEntry] IN ({0}) GROUP BY [DocEntry],[DocLine])
                                          GROUP BY [OITL].[DocEntry] ,[OBTN].[ItemCode],[LotNumber], [DistNumber],[OBTN].[ExpDate],[OITL].[DocLine],[ITL1].[AllocQty]
                                          HAVING SUM([ITL1].[AllocQty]) <> 0";

            var sbSelectbatch = String.Format(SQL_SELECT_STRING, sSELECTBatch, String.Format("[{0}] , [OITL], [ITL1]", sFROMBatch),
                string.Format(sWHEREBatch, ToSqlIntegerList(lstTxnIds), ToSqlIntegerList(new List<string> { sObjectType })));

            // The lowercase union also removes duplicate rows across both branches.
            var sbSQL = String.Concat(sbSelectSerial, " union ", sbSelectbatch);

            xItemLot = ExcuteGetXElement(sbSQL, sFROMSerial, methodName);
            LogMethodEnded(_sCLASS_NAME, methodName);
        }

        /// <summary>
        /// For a non-empty pick ticket, reads the pick-list bin allocations with bin code,
        /// warehouse and on-hand quantity. Three SELECTs are joined by UNION: rows without a serial
        /// or batch entry (SnBEntry 0), serial rows joined to OSRN, and batch rows joined to OBTN.
        /// Each branch pads the number columns it lacks with NULL so the three column lists line
        /// up. A null or empty ticket leaves xBinAllocation unchanged.
        /// </summary>
        private void QueryBinAllocations(string sPickTicket, ref XElement xBinAllocation)
        {
            const string methodName = "GetBinAllocations()";
            LogMethodStarted(_sCLASS_NAME, methodName);

            if (!String.IsNullOrEmpty(sPickTicket))
            {
                var xAllocations = new XElement("BinAllocations");

                var sSELECT = @"SELECT [PKL2].[AbsEntry],[PKL2].[ItemCode],[PKL2].[SnBEntry],
[PKL2].[BinAbs] AS [BinAbsEntry],[OBIN].[WhsCode],[OBIN].[BinCode],
[PKL2].[AllowNeg] AS [AllowNegtiveQuantity],[PKL2].[RelQtty] AS [Quantity],
[PKL2].[PickQtty] AS [PickQuantity],[PKL1].[OrderEntry],
[PKL1].[OrderLine] AS [BaseLineNumber], [OIBQ].[OnHandQty], [OIBQ].[Freezed]";
                var sFROM = @" FROM [PKL2] INNER JOIN [PKL1] ON [PKL2].[AbsEntry] = [PKL1].[AbsEntry] AND [PKL2].[PickEntry] = [PKL1].[PickEntry]
INNER JOIN [OBIN] ON [PKL2].[BinAbs] = [OBIN].[AbsEntry]
INNER JOIN [OIBQ] ON [OIBQ].[ItemCode] = [PKL2].[ItemCode] AND [OIBQ].[BinAbs] = [PKL2].[BinAbs]";
                // The ticket is parsed as an integer, so a non-numeric ticket becomes "= NULL" and
                // returns no rows.
                var sWHERE = @" WHERE [PKL1].[AbsEntry] = " + ToSqlIntegerList(new List<string> { sPickTicket });
                var sSERIAL_INNER = @",NULL AS [SerialNumber], NULL AS [LotNumber], NULL AS [BatchNumber]";
                var sSERIAL_WHERE = @" AND [PKL2].[SnBEntry] = 0";

                var sLOT_INNER = @",[OSRN].[DistNumber] AS [SerialNumber], [OSRN].[LotNumber],NULL AS [BatchNumber]";
                var sLOT_FROM = @",[OSRN]";
                var sLOT_WHERE = @" AND [PKL2].[SnBEntry] = [OSRN].[AbsEntry] AND [PKL2].[ItemCode] = [OSRN].[ItemCode]";

                var sBATCH_INNER = @",NULL AS [SerialNumber], NULL AS [LotNumber],[OBTN].[DistNumber] AS [BatchNumber]";
                var sBATCH_FROM = @",[OBTN]";
                var sBATCH_WHERE = @" AND [PKL2].[SnBEntry] = [OBTN].[AbsEntry] AND [PKL2].[ItemCode] = [OBTN].[ItemCode]";

                // The parts are concatenated in this order: base columns, branch columns, the
                // INNER JOIN chain, an optional comma-joined table, the ticket filter, and then
                // the branch's own join condition.
                var sbSERIAL = sSELECT + sSERIAL_INNER + sFROM + sWHERE + sSERIAL_WHERE;
                var sbLOT = sSELECT + sLOT_INNER + sFROM + sLOT_FROM + sWHERE + sLOT_WHERE;
                var sbBATCH = sSELECT + sBATCH_INNER + sFROM + sBATCH_FROM + sWHERE + sBATCH_WHERE;

                var sbSQL = String.Format("{0} UNION {1} UNION {2}", sbSERIAL, sbLOT, sbBATCH);

                // get allocations
                xAllocations = ExcuteGetXElement(sbSQL, "PKL2", methodName);

                xBinAllocation = xAllocations;
            }
            LogMethodEnded(_sCLASS_NAME, methodName);
        }

        /// <summary>
        /// Adds address XML to every header, but only when at least one customer is given. It first
        /// reads the document address table into ship-to and bill-to data, then the CRD1 and OCRD
        /// rows of the customers, the warehouses used by the lines, and the company address. It
        /// then walks the headers, appending ship-to, bill-to, ship-from and company address to
        /// each one. With no customers, nothing is queried or added.
        /// </summary>
        private void QueryDocAddress(XElement xHeader, List<string> lstTxnIds, List<string> lstCustomers,
            ImportTxnInfo txnInfo, XElement xLines)
        {
            XElement xAddress;
            const string methodName = "QueryDocAddress()";
            LogMethodStarted(_sCLASS_NAME, methodName);

            if (lstCustomers.Any())
            {
                // *****query for document XML *****
                var sSELECT = (IsHanaDB()
                    ? "CONCAT(CAST([DocEntry] AS NVARCHAR(25)),'{0}') AS [DocEntry]," + "*"
                    : "CAST([DocEntry] AS NVARCHAR(25))+'{0}' AS [DocEntry]," + "*");
                var sFROM = String.Concat("[", txnInfo.AddressTable, "]");
                var sWHERE = BuildInClause(SQL_WHERE, "[DocEntry]", lstTxnIds);
                var sSQL = String.Format(SQL_SELECT_STRING, String.Format(sSELECT, txnInfo.Suffix), sFROM, sWHERE);
                var xAPC = ExcuteGetXElement(sSQL, txnInfo.AddressTable, methodName);

                // create file info address in the xml
                var xAddressInfo = new XElement("Address");
                // Both address types are built from the same document address rows into one shared
                // xAddressInfo element, differing only in the type passed.
                CreateAddressXml(xAddressInfo, xAPC, XML_SHIP_TO_ADDRESS);
                CreateAddressXml(xAddressInfo, xAPC, XML_BILL_TO_ADDRESS);

                // query for crd1
                sFROM = SAP_TABLE_BP_ADDRESS;
                sWHERE = BuildInClause(SQL_WHERE, "[CardCode]", lstCustomers);
                sSQL = String.Format(SQL_SELECT_STRING, "*", String.Concat("[", sFROM, "]"), sWHERE);

                // get business partner address xml
                var xAddress1 = ExcuteGetXElement(sSQL, sFROM, methodName);

                // query for OCRD
                sFROM = "OCRD";
                // Selects both the ship address fields and the mail (Mail…) address fields of the
                // business partner from OCRD.
                const string sQUERY_OCRD =
                    @"[CardCode],[CardName],[Phone1],[Phone2],[Fax],[CntctPrsn],[AddID],
                                         [Address],[ZipCode],[City],[County],[State1],[Country],[Block],[Building],[StreetNo],[ShipToDef],[AddrType], 
                                         [MailAddres],[MailZipCod],[MailCity],[MailCounty],[State2],[MailCountr],[MailBlock],[MailBuildi],[MailStrNo],[BillToDef],[MailAddrTy] ";
                sSQL = String.Format(SQL_SELECT_STRING, sQUERY_OCRD, String.Concat("[", sFROM, "]"),
                    BuildInClause(SQL_WHERE, "[CardCode]", lstCustomers));

                // get customer contact address
                var xAddress2 = ExcuteGetXElement(sSQL, sFROM, methodName);

                // Queried once. Because the same element is later added under every header, and
                // LINQ to XML clones content that already has a parent, each header gets its own
                // copy.
                var xCompanyXML = CreateComAddrXML();

                // new 8.11.0.17: logic to include warehouse details in XML files returned from the plugin service
                var lstWarehouses = new List<string> { String.Empty };
                LogTrace(xLines.ToString());

                // The warehouses of all lines are looked up at once (the empty code keeps the IN
                // list from being empty); each header then takes the warehouse of the last of its
                // own lines that has one.
                foreach (var xLine in xLines.Elements())
                {
                    // Lines without a warehouse code add nothing to the list.
                    if (xLine.Element(BSP_FIELD_WHS_CODE) != null)
                        lstWarehouses.Add(xLine.Element(BSP_FIELD_WHS_CODE).Value);
                }

                // query for OWHS
                sFROM = SAP_TABLE_WAREHOUSE;
                var sCOLUMNS =
                    "[WhsCode],[WhsName],[Street],[Block],[ZipCode],[City],[County],[Country],[State],[Location],[DropShip],[Building],[StreetNo]";

                // A version string starting with "93" or "1" gets the two extra columns, while one
                // starting with "92" does not.
                if (GetSapDbVersion().StartsWith("93") || GetSapDbVersion().StartsWith("1"))
                {
                    // SAP Business One 9.3 PL01 or later

                    // [Address2] and [Address3] was introduced since 9.3 PL01
                    sCOLUMNS += ",[Address2],[Address3]";
                }
                // Distinct removes repeated warehouse codes. The empty code stays in the list and
                // simply matches no warehouse.
                sSQL = String.Format(SQL_SELECT_STRING, sCOLUMNS, String.Concat("[", sFROM, "]"), BuildInClause(SQL_WHERE, "[WhsCode]", lstWarehouses.Distinct().ToList()));

                // get warehouse item is ordered from
                var xAddress3 = ExcuteGetXElement(sSQL, sFROM, methodName);

                foreach (var xHeaderElement in xHeader.Elements())
                {
                    var sDocEntry = xHeaderElement.Element(BSP_FIELD_DOC_ENTRY).Value;
                    var sCardCode = xHeaderElement.Element(BSP_FIELD_CARD_CODE).Value;
                    // A missing ship-to or pay-to code is passed on as an empty string rather than
                    // null.
                    var sShipToCode = xHeaderElement.Element(BSP_FIELD_SHIP_TO_CODE) == null
                        ? String.Empty
                        : xHeaderElement.Element(BSP_FIELD_SHIP_TO_CODE).Value;
                    var sPayToCode = xHeaderElement.Element(BSP_FIELD_PAY_TO_CODE) == null
                        ? String.Empty
                        : xHeaderElement.Element(BSP_FIELD_PAY_TO_CODE).Value;

                    AppendAddressXNode(xAddressInfo, xAddress1, xHeaderElement, sDocEntry, sCardCode, sShipToCode, XML_SHIP_TO_ADDRESS);
                    AppendAddressXNode(xAddressInfo, xAddress1, xHeaderElement, sDocEntry, sCardCode, sPayToCode, XML_BILL_TO_ADDRESS);

                    // UseWarehouse
                    if (_oConfigSettings.GetBoolValue("UseWarehouse", false) && xAddress3 != null)
                    {
                        var sWarehouse = xLines.Elements().LastOrDefault(xLine => xLine.Element(BSP_FIELD_DOC_ENTRY)?.Value == sDocEntry && xLine.Element(BSP_FIELD_WHS_CODE) != null)?.Element(BSP_FIELD_WHS_CODE).Value;
                        xHeaderElement.Add(new XElement(XML_SHIP_FROM_ADDRESS,
                            (from address in xAddress3.Elements() where address.Element(BSP_FIELD_WHS_CODE).Value == sWarehouse select address
                            ).SingleOrDefault()?.Elements())); // (SAP Warehouse/whsCode for item)
                    }
                    else
                    {

                        // Otherwise the ship-from address is the customer's OCRD row. Exactly one
                        // row per card code is needed: none leaves SingleOrDefault null, so
                        // Elements() throws, and more than one throws InvalidOperationException.
                        xHeaderElement.Add(new XElement(XML_SHIP_FROM_ADDRESS,
                            (from address in xAddress2.Elements()
                            where address.Element(BSP_FIELD_CARD_CODE).Value == sCardCode
                            select address).SingleOrDefault().Elements()));
                    }

                    xHeaderElement.Add(xCompanyXML);
                }
            }
            LogMethodEnded(_sCLASS_NAME, methodName);
        }

        /// <summary>
        /// Reads the company details from OADM joined with ADM1 and returns the first row, renamed
        /// CompanyAddress. Any company version not starting with "88" also selects GlblLocNum.
        /// </summary>
        private XElement CreateComAddrXML()
        {
            const string methodName = "CreateComAddrXML()";
            LogMethodStarted(_sCLASS_NAME, methodName);

            var sSELECT =
                @"select [CompnyName],[CompnyAddr],[Street],[StreetNo],[Block],[Building],[City],[ZipCode],[ADM1].[County],[OADM].[State]
                                    ,[ADM1].[Country],[IntrntAdrs],[PrintHeadr],[Manager]
                                    ,[AliasName],[Phone1],[Phone2],[Fax],[E_Mail]";

            var version = _oCompany.Version.ToString();
            LogTrace("sSAPDBVersion:" + version);
            if (!version.StartsWith("88"))
            {
                //add GlblLocationNumber
                //SAP B1 88 PL02 contains this field
                // fixes EP-651
                sSELECT += ",[GlblLocNum] ";
            }

            // The company name is escaped before it is quoted into the SQL. Because the name test
            // sits in the LEFT JOIN's ON clause, it limits which ADM1 rows join but does not
            // filter OADM rows.
            var sFROM =
                String.Format(
                    @" from [OADM] left join [ADM1] on [OADM].[Code] = [ADM1].[Code] and [OADM].[CompnyName] = '{0}' ",
                    EscapeCharacter(_oCompany.CompanyName));

            var sSQL = sSELECT + sFROM;
            var xCompContact = ExcuteGetXElement(sSQL, "OADM", "CreateComAddrXML");

            // With no rows returned, FirstOrDefault gives null and the rename throws. The element
            // is renamed in place and stays attached to xCompContact.
            var xCompanyXmlWithReplaceTag = xCompContact.Descendants("row").FirstOrDefault();
            xCompanyXmlWithReplaceTag.Name = "CompanyAddress";
            LogMethodEnded(_sCLASS_NAME, methodName);
            return xCompanyXmlWithReplaceTag;
        }

        /// <summary>
        /// Adds an OrderedQuantity element to every line, taken from the Quantity of the
        /// sales-order line it is based on. Only lines whose BaseType equals the sales-order object
        /// type can find a value. Other lines, and lines whose base line is not found, get an empty
        /// element. Every line needs BaseType and BaseEntry elements, since their values are read
        /// directly.
        /// </summary>
        private void QueryBaseDocs(ref XElement xLines)
        {
            const string methodName = "QueryBaseDocs()";
            LogMethodStarted(_sCLASS_NAME, methodName);

            if (xLines != null)
            {
                // Collects the distinct base sales-order entries, so each base document is queried
                // once.
                var lstSalesOrderDocEntries =
                    xLines.Elements()
                        .Where(line => line.Element("BaseType").Value == OBJECT_TYPE_SALESORDER.ToString())
                        .Select(line => line.Element(BSP_FIELD_BASE_ENTRY).Value)
                        .ToList().Distinct()
                        .ToList();

                if (lstSalesOrderDocEntries.Any())
                {
                    // Builds a sales-order ImportTxnInfo on the spot, because the base documents
                    // may be of a different type than the lines being imported.
                    var txnInfo = new ImportTxnInfo(SAP_TABLE_SALESORDER, SAP_TABLE_SALESORDER_DETAIL, OBJECT_TYPE_SALESORDER, TRANSACTION_SALES_ORDER, false);
                    var sSQL = BuildImportDocsLinesSql(lstSalesOrderDocEntries, null, txnInfo);
                    var xBaseSO = ExcuteGetXElement(sSQL, txnInfo.LinesTable, methodName);

                    // copy ordered_quantity from base document to this one
                    foreach (var line in xLines.Elements())
                    {
                        // Base rows carry the suffixed DocEntry, so RemoveSuffix strips it before
                        // comparing with BaseEntry. BaseLine is matched against LineNum, and the
                        // first match wins.
                        var sOrderedQuantity =
                            xBaseSO.Elements()
                                .Where(
                                    baseLine =>
                                        line.Element("BaseType").Value == OBJECT_TYPE_SALESORDER.ToString() &&
                                        line.Element(BSP_FIELD_BASE_ENTRY).Value ==
                                        RemoveSuffix(baseLine.Element(BSP_FIELD_DOC_ENTRY).Value) &&
                                        line.Element(BSP_FIELD_BASE_LINE).Value ==
                                        baseLine.Element(BSP_FIELD_LINE_NUM).Value)
                                .Select(baseLine => baseLine.Element("Quantity").Value)
                                .FirstOrDefault();

                        line.Add(new XElement(BSP_FIELD_ORDERED_QUANTITY, sOrderedQuantity));
                    }
                }

            }
            LogMethodEnded(_sCLASS_NAME, methodName);
        }
        /// <summary>
        /// Replaces xHeader with the header rows built by BuildImportDocsHeaderSql, passing
        /// sPickStatus through to it. An empty id list leaves xHeader unchanged.
        /// </summary>
        private void QueryDocHeader(List<string> lstTxnIds, ImportTxnInfo txnInfo, ref XElement xHeader,
            string sPickStatus = "")
        {
            const string methodName = "QueryDocHeader()";
            LogMethodStarted(_sCLASS_NAME, methodName);

            if (lstTxnIds.Any())
            {
                var sSQL = BuildImportDocsHeaderSql(lstTxnIds, txnInfo, sPickStatus);
                // get sales order header
                xHeader = ExcuteGetXElement(sSQL, txnInfo.HeaderTable, methodName);
            }

            LogMethodEnded(_sCLASS_NAME, methodName);
        }
        /// <summary>
        /// Fills the package header and package detail results for the listed documents. Both
        /// queries expose the suffixed DocEntry as InitialEntry alongside all columns. An empty id
        /// list leaves both ref parameters untouched.
        /// </summary>
        private void QueryDocPackages(List<string> lstTxnIds, ImportTxnInfo txnInfo, List<TxnHeader> lstHeaders, ref XElement xPackageHeader, ref XElement xPackageDetail)
        {
            const string methodName = "QueryDocPackages()";
            LogMethodStarted(_sCLASS_NAME, methodName);

            if (!lstTxnIds.Any())
            {
                LogMethodEnded(_sCLASS_NAME, methodName);
                return;
            }

            // query for package header
            var sSELECT = IsHanaDB()
                ? "CONCAT(CAST([DocEntry] AS NVARCHAR(25)),'{0}') AS [InitialEntry], * "
                : "CAST([DocEntry] AS NVARCHAR(25))+'{0}' AS [InitialEntry], * ";
            var sFROM = String.Concat("[", txnInfo.PkgHeaderTable, "]");
            // The LEFT JOIN text is placed in front of SQL_WHERE so that it lands between FROM and
            // WHERE. Packages without a matching OPKG type are still returned.
            var sInnerWhere = String.Format("LEFT JOIN [OPKG] ON [{0}].[PackageTyp] = [OPKG].[PkgType] ", txnInfo.PkgHeaderTable);
            var sWHERE = BuildInClause(sInnerWhere + SQL_WHERE, "[DocEntry]", lstTxnIds);
            var sSQL = String.Format(SQL_SELECT_STRING, String.Format(sSELECT, txnInfo.Suffix), sFROM, sWHERE);
            xPackageHeader = ExcuteGetXElement(sSQL, txnInfo.PkgHeaderTable, methodName);

            // query for package detail
            sFROM = String.Concat("[", txnInfo.PkgDetailTable, "]");
            // The detail query has no OPKG join but reuses the same InitialEntry select, so header
            // and detail rows share the same key form.
            sWHERE = BuildInClause(SQL_WHERE, "[DocEntry]", lstTxnIds);

            sSQL = String.Format(SQL_SELECT_STRING, String.Format(sSELECT, txnInfo.Suffix), sFROM, sWHERE);
            xPackageDetail = ExcuteGetXElement(sSQL, txnInfo.PkgDetailTable, methodName);
            LogMethodEnded(_sCLASS_NAME, methodName);

        }

        #endregion
    }
}
