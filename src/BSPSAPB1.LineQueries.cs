/*
 * Builds the SQL that reads document lines and bill-of-materials component rows, expands kit lines
 * into hidden component lines inside an XML line list, and loads serial and batch lot data for a
 * set of documents. BuildDocumentLineSQL returns one line query whose columns depend on
 * transaction type and company version. FindChildrenItems walks each father line recursively and
 * takes component rows either from the caller's XML or from BuildComponentSQL. It then inserts
 * clones made by createChildElement and CloneElement, or reuses existing lines, using a shared ref
 * insertion point. QueryDocLots unions serial and batch rows into one element and, when
 * configured, appends user-defined columns whose names QueryUDFColumnName reads from the database
 * schema.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Linq;
using System.Xml.Linq;
using SAPbobsCOM;
using Obdalia.Int.Platform.BSPPlugin;

namespace Obdalia.Int.Platform.BSPSAPB1
{
    /// <summary>
    /// This class is the BSP plug-in for the SAP Business One ERP DMS.
    /// </summary>
    public partial class BSPSAPB1 : BSPBasePlugin
    {
        /// <summary>
        /// Returns component rows from ITT1 with per-warehouse stock from OITW and item data from
        /// OITM. Quantity is selected a second time as OpenQty so every component row has both
        /// columns that createChildElement scales. Available treats missing stock values as zero,
        /// e.g. OnHand 10, OnOrder 5, IsCommited 3 gives 12.
        /// </summary>
        private string BuildComponentSQL(string fatherCode = null)
        {
            string sSource = "BuildComponentSQL";
            LogMethodStarted(_sCLASS_NAME, sSource);

            StringBuilder objsb = new StringBuilder();
            objsb.Append("SELECT [Father],   [Code] as [ItemCode] ,[Quantity], [ITT1].[Type], [ITT1].[Price], [ITT1].[Warehouse] As [WhsCode],[Quantity]AS [OpenQty], [OITM].[ItemName] as [Dscription], " +
                                "[OITW].[OnHand] As [InStock],[OITW].[IsCommited] As [Committed],[OITW].[OnOrder] As [Ordered]" +
                                ",ISNULL([OITW].[OnHand],0) + ISNULL([OITW].[OnOrder],0) - ISNULL([OITW].[IsCommited],0) As [Available]" +
                                ",[OITM].[SVolume], [OITM].[SVolUnit], [OITM].[SalUnitMsr]");

            // The item master's user-defined columns are appended at this point, so they end the
            // column list before the FROM clause is written.
            AddandConvertUDF("OITM", objsb);

            // Because OITM is also matched on OITW.ItemCode, a component whose warehouse has no
            // OITW row still returns a row, but its OITW and OITM columns are null.
            objsb.Append(" FROM [ITT1]" +
                                        " left join [OITW] on [ITT1].[Code] = [OITW].[ItemCode] and [ITT1].[Warehouse] = [OITW].[WhsCode] " +
                                        " left join [OITM] on [ITT1].[Code] = [OITM].[ItemCode] and [OITM].[ItemCode] = [OITW].[ItemCode] ");

            // With a father code only that father's components are returned; without one, every
            // BOM row is returned grouped by father.
            if (!string.IsNullOrEmpty(fatherCode))
            {
                // Ordering by ChildNum keeps components in the BOM's own sequence, which
                // FindChildrenItems relies on when it compares each child in turn with the next
                // existing line.
                objsb.Append(" WHERE [Father] ='" + CheckNameforSQL(fatherCode) + "' ORDER BY [ITT1].[ChildNum]");
            }
            else
            {
                objsb.Append(" ORDER BY [ITT1].[Father], [ITT1].[ChildNum] ");
            }

            LogMethodEnded(_sCLASS_NAME, sSource);
            return objsb.ToString();
        }

        /// <summary>
        /// Builds a template with {0} for the lines table, {1} for the header table, {2} for the
        /// suffix and {3} for the UoM columns, and fills it at the final Format call. DocEntry is
        /// returned as text with the suffix appended, e.g. DocEntry 120 with suffix "S" becomes
        /// "120S".
        /// </summary>
        private string BuildDocumentLineSQL(List<string> lstTxnIds, ImportTxnInfo txnInfo)
        {
            string sDI_Version = this._oCompany.Version.ToString();//90:SAP B1 9.0 //91:SAP B1 9.1// 52:SAP B1 8.8
            // Fills placeholder {3}; it is emptied below for versions starting with "88", which
            // drops these four columns.
            string uomPro = "[UomEntry],[UomEntry2],[UomCode],[UomCode2],";
            // Placeholder {2} receives "WITH (NOLOCK) " so every joined table gets the same hint.
            // OITW is matched on both item and the line's own warehouse, so stock columns describe
            // that warehouse.
            string sJoinPart = " LEFT OUTER JOIN [OITM] {2} ON [OITM].[ItemCode] =[{0}].[ItemCode] " +
                       "INNER JOIN [{1}] {2} ON [{0}].[DocEntry]={1}.[DocEntry] " +
                       "LEFT OUTER JOIN [OITW] {2} " +
                       "ON [OITW].[ItemCode] = [OITM].[ItemCode] AND [OITW].[WhsCode] =[{0}].[WhsCode] ";

            // Only the DocEntry concatenation differs between HANA and SQL Server here. Father and
            // FatherType are selected as NULL so every line row carries those columns.
            string sSQL = (IsHanaDB()
                ? "CONCAT(CAST([{0}].[DocEntry] AS NVARCHAR(25)),'{2}') AS [DocEntry], "
                : "CAST([{0}].[DocEntry] AS NVARCHAR(25))+'{2}' AS [DocEntry], ") +
                              "[{1}].[CardCode] AS [CardCode], " +
                              "[LineNum],[{0}].[ItemCode] AS [ItemCode], " +
                              "[BaseEntry], [BaseType], [BaseLine], " +
                              "[Dscription],[Quantity],[ShipDate],[OpenQty],[Price],[{0}].[Rate],[unitMsr],[{0}].[DiscPrcnt], " +
                              "[VendorNum],[{0}].[SerialNum],[TrnsCode],cast([{0}].[PickIdNo] AS varchar(10)) [PickIdNo],[{0}].[CodeBars],[VatPrcnt],[{0}].[WhsCode], " +
                              "[OITW].[OnHand] As [InStock],[OITW].[IsCommited] As [Committed],[OITW].[OnOrder] As [Ordered], " +
                              "ISNULL([OITW].[OnHand],0) + ISNULL([OITW].[OnOrder],0) - ISNULL([OITW].[IsCommited],0) As [Available], " +
                              "[Height1],[Hght1Unit],[Height2],[Hght2Unit],[Width1],[Wdth1Unit],[Width2],[Wdth2Unit],[Length1],[Len1Unit], " +
                              "[length2],[Len2Unit],[{0}].[Volume],[{0}].[VolUnit],[Weight1],[Wght1Unit],[Weight2],[Wght2Unit], " +
                              "[PackQty],[{0}].[TreeType], NULL AS [Father], NULL AS [FatherType],[{0}].[ShipToCode],[ActDelDate], " +
                              "{3}" +
                              "(CASE [BackOrdr] WHEN 'Y' THEN 1 WHEN 'N' THEN 0 END ) AS [BackOrdr]," +
							  "[OITM].[SVolume], [OITM].[SVolUnit], [OITM].[SalUnitMsr]";


            // These appends happen before the final Format, so their {0} placeholders also resolve
            // to the lines table.
            if (txnInfo.TransactionType.Equals(TRANSACTION_ADVANCE_SHIP_NOTICE) || txnInfo.TransactionType.Equals("Invoice"))
            {
                sSQL = sSQL + ", [NumPerMsr]";
                sSQL = sSQL + ", [SubCatNum]";
            }

            if (txnInfo.TransactionType.Equals(TRANSACTION_ADVANCE_SHIP_NOTICE))
            {
                sSQL = sSQL + ",[BaseDocNum]";
            }

            if (txnInfo.TransactionType.Equals("Purchase Order Acknowledgement"))
            {
                sSQL = sSQL + ", [{0}].[LineStatus]";
            }

            StringBuilder udfPath = null;

            // Advance ship notices get no user-defined columns; every other type gets those of its
            // lines table followed by those of OITM.
            if (!txnInfo.TransactionType.Equals(TRANSACTION_ADVANCE_SHIP_NOTICE))
            {
                udfPath = new StringBuilder();
                AddandConvertUDF(txnInfo.LinesTable, udfPath);
                AddandConvertUDF("OITM", udfPath);
                sSQL += udfPath?.ToString();
            }
            // Factor and tax columns are added for every transaction type and version.
            sSQL = sSQL + ", [{0}].[Factor1], [{0}].[Factor2], [{0}].[Factor3], [{0}].[Factor4]";

            sSQL = sSQL + ", [{0}].[TaxStatus], [{0}].[TaxCode], [{0}].[TaxType], [{0}].[DeferrTax], [{0}].[TaxPerUnit], [{0}].[TotInclTax]";

            sSQL = sSQL + ", [{0}].[TaxOnly], [{0}].[TaxDistSum], [{0}].[TaxDistSFC], [{0}].[TaxDistSSC], [{0}].[PostTax]";

            // The version is matched by prefix only.
            LogTrace("sSAPDBVersion:" + sDI_Version);
            // E.g. a version starting "91" gets TaxRelev but not ItmTaxType, one starting "93"
            // gets both, and one starting "90" or "88" gets neither.
            if (!sDI_Version.StartsWith("90") && !sDI_Version.StartsWith("91") && !sDI_Version.StartsWith("88") && !sDI_Version.StartsWith("92"))
            {
                sSQL = sSQL + ",[{0}].[ItmTaxType]";
            }

            if (!sDI_Version.StartsWith("90") && !sDI_Version.StartsWith("88"))
            {
                sSQL = sSQL + ", [{0}].[TaxRelev]";
            }

            if (sDI_Version.StartsWith("88"))
            {
                uomPro = string.Empty;
            }

            // The inner Format fills the column template, the FROM part is the lines table
            // followed by the join text, and the WHERE part is an IN clause on the lines table's
            // DocEntry over lstTxnIds with no trailing text.
            string sLineQry = string.Format(SQL_SELECT_ITEM_STRING, string.Format(sSQL,
                txnInfo.LinesTable, txnInfo.HeaderTable, txnInfo.Suffix, uomPro),
                string.Format("[{0}] WITH (NOLOCK) {1}", txnInfo.LinesTable,
                    string.Format(sJoinPart, txnInfo.LinesTable, txnInfo.HeaderTable, "WITH (NOLOCK) ")),

                BuildInClause(SQL_WHERE,
                    string.Format("[{0}].[DocEntry]", txnInfo.LinesTable), lstTxnIds, ""));

            // Appended with AND to the WHERE clause. Lines are kept when both line and header are
            // open, or when the header is closed; an open header with a closed line is dropped.
            if (txnInfo.TransactionType.Equals(TRANSACTION_WAREHOUSE_SHIPPING_ORDER))
            {
                sLineQry +=
                    $" AND (([{txnInfo.LinesTable}].[LineStatus] <> 'C' AND [{txnInfo.HeaderTable}].[DocStatus]<>'C') OR [{txnInfo.HeaderTable}].[DocStatus] = 'C')";
            }

            return sLineQry;
        }

        /// <summary>
        /// Expands one line whose item is a BOM father and recurses into its components. Components
        /// are inserted as new hidden lines or matched against lines already following the father,
        /// and lastBrother is passed by ref so the insertion point carries across recursion and
        /// back to the caller. Returns true when the father has at least one component row.
        /// </summary>
        private bool FindChildrenItems(XElement xFahters, XElement xChildren, XElement processItem, bool needAdd, ref XElement lastBrother, double qtyFather, string fatherTop, string fatherDirect, int kitDeepLevel, string isComponent, string topFatherTreeType, string directFatherTreeType, bool fixForHK, string[] xSaleFathers, string DocType, string DocNum)
        {
            string sSource = "FindChildrenItems";
            LogMethodStarted(_sCLASS_NAME, sSource);

            bool rslt = false;

            // These attributes are written on every call, including calls for items that turn out
            // not to be fathers.
            processItem.SetAttributeValue("fatherTop", fatherTop);
            processItem.SetAttributeValue("fatherDirect", fatherDirect);
            processItem.SetAttributeValue("kitDeepLevel", kitDeepLevel);
            processItem.SetAttributeValue("isComponent", isComponent);
            processItem.SetAttributeValue("topFatherTreeType", topFatherTreeType);
            processItem.SetAttributeValue("directFatherTreeType", directFatherTreeType);

            XElement fahterItem = null;
            // The father definition is found by matching its Code to this line's item code;
            // without a match only the processed flag is set and false is returned.
            if (xFahters != null)
            {                
                fahterItem =
                (from l in xFahters.Elements()
                 where l.Element("Code").Value.Equals(processItem.Element(BSP_FIELD_ITEM_CODE).Value)
                 select l).FirstOrDefault();
            }

            if (fahterItem != null)
            {
                LogTrace("has children");
                // The line takes its tree type from the father definition, overwriting what the
                // query returned.
                processItem.Element(BSP_FIELD_TREE_TYPE).Value = fahterItem.Element(BSP_FIELD_TREE_TYPE).Value;

                // Quantities compound down the tree, e.g. a definition quantity of 2 on a line
                // quantity of 3 gives 6, and a component quantity of 4 below it gives 24.
                double qtyItem = double.Parse(fahterItem.Element("Qauntity").Value) * qtyFather;

                string fatherTreeTypeNow = fahterItem.Element(BSP_FIELD_TREE_TYPE).Value;
                string fatherDirectNow = fahterItem.Element("Code").Value;

                // Only the outermost call arrives with both types empty; it seeds both from this
                // father, and deeper calls receive this father's type as their direct type.
                if (string.IsNullOrEmpty(topFatherTreeType) && string.IsNullOrEmpty(directFatherTreeType))
                {
                    topFatherTreeType = fatherTreeTypeNow;
                    directFatherTreeType = fatherTreeTypeNow;

                    processItem.SetAttributeValue("topFatherTreeType", topFatherTreeType);
                    processItem.SetAttributeValue("directFatherTreeType", directFatherTreeType);
                }

                List<XElement> xChildrenList;

                // Preloaded component rows are filtered by their Father value.
                if (xChildren != null)
                {
                    xChildrenList =
                        (from c in xChildren.Elements() where c.Element(BSP_FIELD_FATHER).Value.Equals(fahterItem.Element("Code").Value) select c).ToList();
                }
                else
                {
                    // Otherwise the components are queried for this one father. The two lists
                    // split the same rows by Type, so the exception fires only when the query
                    // returned no rows at all. Only rows of the SalesItem type go on to be
                    // iterated.
                    XElement xChildrenFromDB = ExcuteGetXElement(BuildComponentSQL(fahterItem.Element("Code").Value),
                        "ITT1", sSource);

                    var tempChildrenList = (from xItm in xChildrenFromDB.Elements()
                        where !xItm.Element("Type").Value.Equals(((int)KitComponentType.SalesItem).ToString())
                        select xItm)?.ToList();

                    var tempSFatherList = (from xItm in xChildrenFromDB.Elements()
                        where xItm.Element("Type").Value.Equals(((int)KitComponentType.SalesItem).ToString())
                        select xItm)?.ToList();

                    if ((tempChildrenList == null || !tempChildrenList.Any()) && (tempSFatherList == null || !tempSFatherList.Any()))
                        throw new Exception("Error found in " + DocType + " " + DocNum + ", Component(s) of BOM Item:" + fahterItem.Element("Code").Value + " defined the Warehouse Code which not existed in the Item Master. Please check it!");

                    xChildrenList = tempSFatherList;
                }

                if (xChildrenList != null && xChildrenList.Count > 0)
                {
                    rslt = true;
                }

                // Raised once before the loop, so every child of this father sees the same level
                // and passes it into its own recursion.
                kitDeepLevel++;

                foreach (XElement xchild in xChildrenList)
                {
                    if (xchild.Element("Quantity") == null)
                    {
                        LogTrace("Quantityis empty!");
                    }

                    // Component quantity times this father's compounded quantity.
                    double qtyChild = double.Parse(xchild.Element("Quantity").Value) * qtyItem;

                    if (xchild.Element(BSP_FIELD_ITEM_CODE) == null)
                    {
                        LogTrace("ItemCodeis empty!");
                    }

                    string itemCodeChild = xchild.Element(BSP_FIELD_ITEM_CODE).Value;

                    if (processItem.Element(BSP_FIELD_DOC_ENTRY) == null)
                    {
                        LogTrace("line 6832 docEntry is null!");
                    }

                    string docEntryNmber = processItem.Element(BSP_FIELD_DOC_ENTRY).Value;

                    if (fahterItem.Element(BSP_FIELD_TREE_TYPE) == null)
                    {
                        LogTrace("line 6835 TreeType is null!");
                    }

                    // A father of type P or A switches needAdd on for this child and every later
                    // one, and the flag is passed down the recursion.
                    if (fahterItem.Element(BSP_FIELD_TREE_TYPE).Value.Equals("P")
                        || fahterItem.Element(BSP_FIELD_TREE_TYPE).Value.Equals("A"))
                    {
                        needAdd = true;
                    }

                    XElement nextNode = null;
                    bool sfatherItem = false;
                    // A child counts as a sales father only below the top level, under a direct
                    // father of type S, and when listed in xSaleFathers.
                    if (kitDeepLevel > 1 && directFatherTreeType.Equals("S") && xSaleFathers.Contains(itemCodeChild))
                    {
                        sfatherItem = true;
                    }

                    // Children are skipped entirely only when needAdd and fixForHK are both set
                    // and the child is not a sales father.
                    if (!(!sfatherItem && needAdd && fixForHK))
                    {
                        if (needAdd || sfatherItem)
                        {
                            // The new line goes right after lastBrother, which then moves to it so
                            // the next sibling and this child's own components follow it in order.
                            XElement xNew = createChildElement(itemCodeChild, qtyChild, processItem, xchild, sfatherItem);
                            lastBrother.AddAfterSelf(xNew);
                            lastBrother = xNew;
                            nextNode = xNew;
                        }
                        else
                        {
                            // Without insertion, lastBrother always moves one sibling forward, but
                            // the existing line is reused and recursed into only when its item
                            // code equals this child's, so existing lines must appear in component
                            // order.
                            XElement xTempNextNode = lastBrother.ElementsAfterSelf().FirstOrDefault();
                            if (xTempNextNode == null)
                            {
                                LogTrace("nextNodeis empty!");
                            }

                            if (xTempNextNode != null)
                            {
                                lastBrother = xTempNextNode;
                                LogTrace("nextNode:" + xTempNextNode.Element(BSP_FIELD_ITEM_CODE).Value);
                                LogTrace("child:" + itemCodeChild);
                                if (xTempNextNode.Element(BSP_FIELD_ITEM_CODE).Value.Equals(itemCodeChild))
                                {
                                    nextNode = xTempNextNode;
                                }
                            }
                            else
                            {
                                LogTrace("hit the bottom. No more item!");
                            }
                        }

                        // Recursion keeps the top father, makes this father the direct one, and
                        // marks the child as a component.
                        if (nextNode != null)
                        {
                            //next node not nuller get the next one and re-run this function
                            FindChildrenItems(xFahters, xChildren, nextNode, needAdd,
                                ref lastBrother, qtyChild, fatherTop, fatherDirectNow, kitDeepLevel, "true", topFatherTreeType, fatherTreeTypeNow,fixForHK, xSaleFathers, DocType, DocNum);
                            //processed all components
                            if (processItem.Attribute("fatherTop").Value.Equals(processItem.Element(BSP_FIELD_ITEM_CODE).Value))
                            {
                                // Checked after each recursed child: a line that is its own top
                                // father with tree type S or T is flagged as top father.
                                if (processItem.Element(BSP_FIELD_TREE_TYPE).Value.Equals("S")
                                    || processItem.Element(BSP_FIELD_TREE_TYPE).Value.Equals("T"))
                                {
                                    processItem.SetAttributeValue("isTopFather", "true");
                                }
                            }
                        }
                    }
                }
            }

            // Set on every normal return, whether or not the item was a father.
            processItem.SetAttributeValue("processed", "true");

            LogMethodEnded(_sCLASS_NAME, sSource);
            return rslt;
        }

        /// <summary>
        /// Deep-copies the father line, marks the copy as tree type "I", and overlays every
        /// component column. Component Quantity and OpenQty are first multiplied by the father
        /// line's values, and that product is written back into the component element. Because the
        /// copy already has a Quantity element, the component's product replaces the quantiy
        /// argument, e.g. component 4 under a line of 3 gives 12.
        /// </summary>
        private XElement createChildElement(string ItemCode, double quantiy, XElement fahterItem, XElement componentItem, bool needAddSFather)
        {
            string _sSourceMethod = "createChildElement";
            LogMethodStarted(_sCLASS_NAME, _sSourceMethod);

            XElement newChildNode = this.CloneElement(fahterItem);

            newChildNode.Element(BSP_FIELD_ITEM_CODE).Value = ItemCode;
            newChildNode.Element("Quantity").Value = quantiy.ToString();
            newChildNode.Element(BSP_FIELD_TREE_TYPE).Value = "I";

            //copy component's price, uom, etc.,

            componentItem.Elements().ToList().ForEach(x =>
            {
                if (x.Name.LocalName.Equals("Quantity"))
                {
                    x.Value = (double.Parse(x.Value) * double.Parse(fahterItem.Element("Quantity").Value)).ToString();
                }
                else if (x.Name.LocalName.Equals("OpenQty"))
                {
                    x.Value = (double.Parse(x.Value) * double.Parse(fahterItem.Element("OpenQty").Value)).ToString();
                }

                // Columns the line already has are overwritten; new ones are added, and since x
                // still has a parent, LINQ to XML adds a copy of it.
                if (newChildNode.Element(x.Name.LocalName) != null)
                {
                    newChildNode.Element(x.Name.LocalName).Value = x.Value;
                }
                else
                {
                    newChildNode.Add(x);
                }                
            });

            //add a element to indicate which nodes are hidden
            newChildNode.SetAttributeValue("hiddenItem", "true");

            // Only components inserted as sales fathers get this extra marker.
            if (needAddSFather)
            {
                newChildNode.SetAttributeValue("hiddenSaleFather", "true");
            }

            return newChildNode;
        }

        /// <summary>Clones the XElement node</summary>
        /// <param name="element"></param>
        /// <returns></returns>
        private XElement CloneElement(XElement element)
        {
            // Only the name and child nodes are copied, recursively, so attributes of the source
            // line are not carried over. Non-element nodes are passed as they are, and LINQ to XML
            // copies any that already have a parent.
            return new XElement(element.Name,
                element.Nodes().Select(n =>
                {
                    if (n is XElement e)
                        return CloneElement(e);
                    return n;
                }));
        }

        /// <summary>Returns a list of the column names of the UDF user table</summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        private List<string> QueryUDFColumnName(string tableName)
        {
            string sSource = "QueryUDFColumnName()";

            // The underscore is escaped so the pattern matches only names beginning with U
            // followed by a literal underscore, not U plus any character. The table name is
            // inserted into the text as given.
            string query = IsHanaDB()
                ? $"select \"COLUMN_NAME\" from \"SYS\".\"TABLE_COLUMNS\" where \"TABLE_NAME\" = '{tableName}' and \"COLUMN_NAME\" like 'U\\_%' escape '\\'"
                : $"select COLUMN_NAME from information_schema.COLUMNS where table_name = '{tableName}' and COLUMN_NAME like 'u\\_%' escape '\\'";

            DataTable result = ExcuteDataTable(query, sSource);
            // Names come back in row order; no matching columns gives an empty list.
            return result.AsEnumerable()
                  .Select(lineNum => lineNum.Field<string>("COLUMN_NAME")).ToList();
        }

        /// <summary>
        /// Replaces xItemLot with the serial and batch rows of the given documents; with an empty
        /// id list it returns at once and leaves xItemLot unchanged. When the
        /// pull-serial-number-UDF setting is on, user-defined columns are then appended to the
        /// matching lot rows.
        /// </summary>
        private void QueryDocLots(List<string> lstTxnIds, ref XElement xItemLot)
        {
            string sSource = "QueryDocLots()";
            LogMethodStarted(_sCLASS_NAME, sSource);

            if (!lstTxnIds.Any())
            {
                LogMethodEnded(_sCLASS_NAME, sSource);
                return;
            }

            // Read before the setting is checked, so this query runs even when the UDF pull is
            // off.
            List<string> itemLotUserDefinedFields = QueryUDFColumnName(SAP_TABLE_ITEM_LOT);

            // SUM(1) counts the grouped rows, so each serial's LotQuantity is the number of
            // matching log rows, e.g. 2 when it appears twice. Batch columns are filled with empty
            // strings so both union parts have the same shape.
            string StrLotFields = "[OITL].[DocEntry], [{0}].[ItemCode], [DistNumber] as [SerialNumber],[OSRN].[MnfSerial] as [ManufactureSerialNumber],[LotNumber], '' as [BatchNumber], SUM(1) AS [LotQuantity], [OSRN].[ExpDate] AS [ExpirationDate],[OSRN].[InDate] AS [AdmissionDate]";
            string LotTableName = SAP_TABLE_ITEM_LOT;
            // The FROM part lists tables separated by commas, so these conditions do the joining;
            // they follow the IN clause as trailing text, and the serial part ends with its GROUP
            // BY.
            string SNRJoionParts = " AND [OITL].[ItemCode] = [ITL1].[ItemCode]\r\n" +
                                      "AND [OSRN].[ItemCode] = [OITL].[ItemCode]\r\n" +
                                      "AND [OSRN].[AbsEntry] = [ITL1].[MdAbsEntry]\r\n" +
                                      "AND [OSRN].[SysNumber] = [ITL1].[SysNumber]\r\n" +
                                      "AND [OITL].[LogEntry] = [ITL1].[LogEntry]\r\n" +
                                      "AND [OITL].[StockEff] = 1\r\n" +
                                      "AND [OITL].[DocType] = 15\r\n" +
                                      "GROUP BY [OSRN].[ItemCode],[OSRN].[DistNumber],[OSRN].[MnfSerial],[OSRN].[LotNumber],[OSRN].[ExpDate],[OSRN].[InDate],[OITL].[DocEntry]";


            string serialQry = string.Format(SQL_SELECT_STRING, string.Format(StrLotFields, LotTableName),
            string.Format("[{0}], [OITL], [ITL1]", LotTableName),

                   BuildInClause(SQL_WHERE,
                    string.Format("[OITL].[{0}]", BSP_FIELD_DOC_ENTRY), lstTxnIds, SNRJoionParts));

            // The batch part has no grouping, so each ITL1 row gives its own row with its quantity
            // cast to int; serial columns are left empty.
            string StrBatchFields = "[OITL].[DocEntry], [{0}].[ItemCode], '' as [SerialNumber], '' as [ManufactureSerialNumber], [LotNumber], [DistNumber] as [BatchNumber], CAST([ITL1].[Quantity] AS int) AS [LotQuantity], [OBTN].[ExpDate] AS [ExpirationDate],[OBTN].[InDate] AS [AdmissionDate]";
            string BackTableName = SAP_TABLE_ITEM_BATCH;

            string batchJionParts = " AND [OITL].[ItemCode] = [ITL1].[ItemCode]\r\n" +
                                        "AND [OBTN].[ItemCode] = [OITL].[ItemCode]\r\n" +
                                        "AND [OBTN].[AbsEntry] = [ITL1].[MdAbsEntry]\r\n" +
                                        "AND [OBTN].[SysNumber] = [ITL1].[SysNumber]\r\n" +
                                        "AND [OITL].[LogEntry] = [ITL1].[LogEntry]\r\n" +
                                        "AND [OITL].[StockEff] = 1\r\n" +
                                        "AND [OITL].[DocType] = 15";

            string batchQry = string.Format(SQL_SELECT_STRING, string.Format(StrBatchFields, BackTableName),
            string.Format("[{0}], [OITL], [ITL1]", BackTableName),

                   BuildInClause(SQL_WHERE,
                    string.Format("[OITL].[{0}]", BSP_FIELD_DOC_ENTRY), lstTxnIds, batchJionParts));

            // UNION ALL keeps every row of the serial part and the batch part. Both parts
            // must keep the same column count and order.
            string sUnionQuery = string.Format("{0} UNION ALL {1}", serialQry, batchQry);

            // The root element of the result is named after the lot table.
            xItemLot = ExcuteGetXElement(sUnionQuery, LotTableName, sSource);

            // The partner-level flag is read first and passed into the UDF setting lookup, which
            // defaults to false.
            bool pullPartnerLevelSetting = _oConfigSettings.GetBoolValue(FRAMEWORK_PARAM_PARTNER_LEVEL);
            var pullSerialNumberUDF = _oConfigSettings.GetBoolValue(FRAMEWORK_PARAM_PULL_SERIAL_NUMBER_UDF, false, pullPartnerLevelSetting);
            if (pullSerialNumberUDF)
            {
                // Key columns first, then every U_ column of the lot table, so rows can be matched
                // back to the lot list.
                string StrSerialFieldsUDF = "[OITL].[DocEntry], [OSRN].[ItemCode],[DistNumber] as [SerialNumber]";

                foreach (var udnName in itemLotUserDefinedFields)
                {
                    StrSerialFieldsUDF += $", [{SAP_TABLE_ITEM_LOT}].[{udnName}] ";
                }

                string snrJoionParts = " AND [OITL].[ItemCode] = [ITL1].[ItemCode]\r\n" +
                                       "AND [OSRN].[ItemCode] = [OITL].[ItemCode]\r\n" +
                                       "AND [OSRN].[AbsEntry] = [ITL1].[MdAbsEntry]\r\n" +
                                       "AND [OSRN].[SysNumber] = [ITL1].[SysNumber]\r\n" +
                                       "AND [OITL].[LogEntry] = [ITL1].[LogEntry]\r\n" +
                                       "AND [OITL].[StockEff] = 1\r\n" +
                                       "AND [OITL].[DocType] = 15";

                string serialQryUDF = string.Format(SQL_SELECT_STRING, string.Format(StrSerialFieldsUDF, LotTableName),
                    string.Format("[{0}], [OITL], [ITL1]", LotTableName),
                    BuildInClause(SQL_WHERE,
                    string.Format("[OITL].[{0}]", BSP_FIELD_DOC_ENTRY), lstTxnIds, snrJoionParts));

                XElement xItemLotUserFields = ExcuteGetXElement(serialQryUDF, LotTableName, sSource);

                //Combile the UDF with Item Lot
                if (xItemLotUserFields != null)
                {
                    foreach (var ele in xItemLotUserFields.Elements())
                    {
                        // Rows are matched on DocEntry, item code and serial number. Adding the
                        // UDF row's elements also adds a second DocEntry to the lot row, so the
                        // count check stops a row from being merged twice.
                        var lotLines = from e in xItemLot.Elements()
                                       where
                                       e.Element(BSP_FIELD_DOC_ENTRY).Value.ToString() == ele.Element(BSP_FIELD_DOC_ENTRY).Value.ToString()
                                       && e.Element(BSP_FIELD_ITEM_CODE).Value.ToString() == ele.Element(BSP_FIELD_ITEM_CODE).Value.ToString()
                                       && e.Element(BSP_FIELD_SN_NUMBER).Value.ToString() == ele.Element(BSP_FIELD_SN_NUMBER).Value.ToString()
                                       && e.Elements(BSP_FIELD_DOC_ENTRY).Count() == 1

                                       select e;
                        if (lotLines.Any())
                        {
                            foreach (var ln in lotLines)
                            {
                                ln.Add(ele.Elements());
                            }
                        }
                    }
                }



                // The batch table's user-defined column names are queried here separately from the
                // lot table's.
                string StrBatchFieldsUDF = "[OITL].[DocEntry], [OBTN].[ItemCode],[DistNumber] as [BatchNumber]";
                foreach (var udnName in QueryUDFColumnName(SAP_TABLE_ITEM_BATCH))
                {
                    StrBatchFieldsUDF += $", [{SAP_TABLE_ITEM_BATCH}].[{udnName}] ";
                }

                string batchJionPartsUDF = "  AND [OITL].[ItemCode] = [ITL1].[ItemCode]\r\n" +
                                        "AND [OBTN].[ItemCode] = [OITL].[ItemCode]\r\n" +
                                        "AND [OBTN].[AbsEntry] = [ITL1].[MdAbsEntry]\r\n" +
                                        "AND [OBTN].[SysNumber] = [ITL1].[SysNumber]\r\n" +
                                        "AND [OITL].[LogEntry] = [ITL1].[LogEntry]\r\n" +
                                        "AND [OITL].[StockEff] = 1\r\n" +
                                        "AND [OITL].[DocType] = 15";

                string batchQryUDF = string.Format(SQL_SELECT_STRING, string.Format(StrBatchFieldsUDF, BackTableName),
                    string.Format("[{0}], [OITL], [ITL1]", BackTableName),
                    BuildInClause(SQL_WHERE,
                    string.Format("[OITL].[{0}]", BSP_FIELD_DOC_ENTRY), lstTxnIds, batchJionPartsUDF));

                XElement xItemBatchUserFields = ExcuteGetXElement(batchQryUDF, BackTableName, sSource);

                //Combile the UDF with Item Lot
                if (xItemBatchUserFields != null)
                {
                    foreach (var ele in xItemBatchUserFields.Elements())
                    {
                        // Matched on batch number instead; rows already merged in the serial pass
                        // now have two DocEntry elements and are excluded here too.
                        var batchLines = from e in xItemLot.Elements()
                                         where
                                         e.Element(BSP_FIELD_DOC_ENTRY).Value.ToString() == ele.Element(BSP_FIELD_DOC_ENTRY).Value.ToString()
                                         && e.Element(BSP_FIELD_ITEM_CODE).Value.ToString() == ele.Element(BSP_FIELD_ITEM_CODE).Value.ToString()
                                         && e.Element(BSP_FIELD_BATCH_NUMBER).Value.ToString() == ele.Element(BSP_FIELD_BATCH_NUMBER).Value.ToString()
                                         && e.Elements(BSP_FIELD_DOC_ENTRY).Count() == 1

                                         select e;

                        if (batchLines.Any())
                        {
                            foreach (var ln in batchLines)
                            {
                                ln.Add(ele.Elements());
                            }
                        }
                    }
                }
            }

            LogMethodEnded(_sCLASS_NAME, sSource);
        }
    }
}
