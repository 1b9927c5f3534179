/*
 * Queries SAP Business One data through SQL and the company service, and turns it into per-item
 * catalog XML. QueryItemCatalogRelatedData builds a paged SELECT for SQL Server or HANA and
 * returns each related table (groups, prices, barcodes, warehouses, inventory) as one XElement.
 * ConcurrentProcessItemCatalogResultXML then spreads the item rows over worker tasks that share
 * one queue. Each worker calls ProcessItemCatalogResultXML, which joins an item row with those
 * related elements by ItemCode and appends the result to a shared, locked list. ValidateBPs and
 * GetItemPricesForBp check business-partner codes and fetch per-partner prices.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Obdalia.Int.Platform.BSPPlugin;
using Obdalia.Pub.Utils;
using SAPbobsCOM;

namespace Obdalia.Int.Platform.BSPSAPB1
{
    public partial class BSPSAPB1 : BSPBasePlugin
    {
        #region 商品目录主数据及其关联对象相关

        #region 验证是否存在指定的业务对象列表
        /// <summary>
        /// Returns true only when every code in lstBPs comes back from OCRD. It returns false when
        /// any code is missing or when the query yields no XML.
        /// </summary>
        private bool ValidateBPs(List<string> lstBPs)
        {
            bool bValidateBPResult = false;

            // Each code is passed through CheckNameforSQL before being joined into the IN list,
            // e.g. ["C1","C2"] becomes 'C1','C2'.
            List<string> lstBPCodes = lstBPs.Select(e => CheckNameforSQL(e, "")).ToList();
            string sBPCodes = string.Join("','", lstBPCodes);

            string sSQL = @"SELECT [CardCode] FROM [OCRD] WHERE [CardCode] IN ('{0}')";

            int iResult;
            XElement xml = ExecuteGetXElement(string.Format(sSQL, sBPCodes), "OCRD", "ValidateBPs()", out iResult);
            List<string> lstExisting = null;
            if (xml != null)
            {
                // Rows without a CardCode element are skipped, so lstExisting holds only the codes
                // actually returned.
                lstExisting = xml.Elements().Where(e => e.Element(BSP_FIELD_CARD_CODE) != null).Select(e => e.Element(BSP_FIELD_CARD_CODE).Value).ToList();
                // The check uses the codes as passed in, so a code matches only if the database
                // returns it character for character.
                foreach (string sBPCode in lstBPs)
                {
                    if (!lstExisting.Contains(sBPCode))
                    {
                        return bValidateBPResult;
                    }
                }
                bValidateBPResult = true;
            }
            return bValidateBPResult;
        }
        #endregion

        #region 获取指定业务对象的特价
        /// <summary>
        /// Adds one SpecialPrice element to xSpecialPrice for each item and partner pair,
        /// item-major: 2 items × 3 partners gives 6 elements.
        /// </summary>
        private void GetItemPricesForBp(List<string> lstItemIds, List<string> lstBPs, ref List<XElement> xSpecialPrice)
        {
            // The same oParams instance is reused for every pair, and only CardCode and ItemCode
            // are overwritten before each call.
            var oCompServ = _oCompany.GetCompanyService();
            var oParams = oCompServ.GetDataInterface(CompanyServiceDataInterfaces.csdiItemPriceParams) as ItemPriceParams;
            var oRetParams = oCompServ.GetDataInterface((CompanyServiceDataInterfaces)OBJECT_TYPE_INVOICE) as ItemPriceReturnParams;

            foreach (string sItemId in lstItemIds)
            {
                foreach (string sBPCode in lstBPs)
                {
                    oParams.CardCode = sBPCode;
                    oParams.ItemCode = sItemId;

                    // GetItemPrice resolves the price, currency and discount that apply to this
                    // partner for this item.
                    oRetParams = oCompServ.GetItemPrice(oParams);

                    XElement xSPrice = new XElement("SpecialPrice");
                    XElement xBPCode = new XElement(BSP_FIELD_CARD_CODE);
                    xBPCode.Value = sBPCode;
                    xSPrice.Add(xBPCode);

                    XElement xItemCode = new XElement(BSP_FIELD_ITEM_CODE);
                    xItemCode.Value = sItemId;
                    xSPrice.Add(xItemCode);

                    XElement xPrice = new XElement("Price");
                    xPrice.Value = oRetParams.Price.ToString();
                    xSPrice.Add(xPrice);

                    XElement xCurrency = new XElement("Currency");
                    xCurrency.Value = oRetParams.Currency;
                    xSPrice.Add(xCurrency);

                    XElement xDiscount = new XElement("Discount");
                    xDiscount.Value = oRetParams.Discount.ToString();
                    xSPrice.Add(xDiscount);

                    // DiscountedPrice is worked out from the text already written into Price and
                    // Discount, and Discount is treated as a percentage.
                    XElement xDiscountedPrice = new XElement("DiscountedPrice");
                    string sPrice = xPrice.Value;
                    string sDiscount = xDiscount.Value;
                    // If either text fails to parse, it counts as 0, so an unparsable price yields
                    // 0.00.
                    double iPrice = double.TryParse(sPrice, out iPrice) ? iPrice : 0;
                    double iDiscount = double.TryParse(sDiscount, out iDiscount) ? iDiscount : 0;
                    // Example: Price 200 and Discount 15 give 200 × (1 − 0.15) = 170.00, always
                    // formatted with two decimals.
                    xDiscountedPrice.Value = (iPrice * (1 - iDiscount / 100)).ToString("0.00");
                    xSPrice.Add(xDiscountedPrice);

                    xSpecialPrice.Add(xSPrice);
                }
            }
        }
        #endregion

        #region 并发处理商品目录主数据
        /// <summary>
        /// Runs ProcessItemCatalogResultXML once for every element in list, on worker tasks, and
        /// returns after all of them finish. Results land in lstItemCatalogResultXML.
        /// </summary>
        private void ConcurrentProcessItemCatalogResultXML(List<XElement> list, List<XElement> lstItemCatalogResultXML, List<string> lstItemFields, List<string> lstBarCodeFields, List<string> lstWarehouseFields, List<string> lstInventoryFields, List<string> lstWarehouseCodes, 
            string sPriceListName, string sPriceListNumber, XElement xItemGroups, XElement xPrices, XElement xBarCodes, XElement xWarehouses, XElement xInventory)
        {
            string sMethodNmae = "ConcurrentProcessItemCatalogResultXML()";
            LogMethodStarted(_sCLASS_NAME, sMethodNmae);
            try
            {
                int iCount = list.Count();
                // The task count is count / _iProcessRecordEachTime + 1. With 250 rows and a batch
                // size of 100, that is 3 tasks. Tasks do not take fixed slices, so this only caps
                // parallelism.
                int iTimes = iCount / _iProcessRecordEachTime + 1;

                // All tasks pull from this one thread-safe queue, so each row is dequeued and
                // processed exactly once.
                ConcurrentQueue<XElement> cqQueue = new ConcurrentQueue<XElement>(list);

                Task[] tasks = new Task[iTimes];
                for (int i = 0; i < iTimes; i++)
                {
                    // Each task keeps dequeuing until the queue is empty, so a fast task can end
                    // up handling most of the rows.
                    tasks[i] = Task.Run(() =>
                    {
                        XElement item = null;
                        // 如果从队列中取出了任务，则交给当前线程执行
                        while (cqQueue.TryDequeue(out item) && item != null)
                        {
                            ProcessItemCatalogResultXML(item, lstItemCatalogResultXML, lstItemFields, lstBarCodeFields, lstWarehouseFields, lstInventoryFields, lstWarehouseCodes, sPriceListName, sPriceListNumber, xItemGroups, xPrices, xBarCodes, xWarehouses, xInventory);
                        }
                    });
                }
                // The method waits here, so the shared result list is complete once it returns.
                Task.WaitAll(tasks);
            }
            catch (Exception e)
            {
                throw e;
            }
            // Reached only on success; an exception skips the end log.
            LogMethodEnded(_sCLASS_NAME, sMethodNmae);
        }
        #endregion

        #region 商品目录主数据处理
        /// <summary>
        /// Builds one catalog XML element from an item row and the shared related-data elements.
        /// All related lookups match on ItemCode, and the code must run safely from several tasks
        /// at once.
        /// </summary>
        private void ProcessItemCatalogResultXML(XElement item, List<XElement> lstItemCatalogResultXML, List<string> lstItemFields, List<string> lstBarCodeFields, List<string> lstWarehouseFields, List<string> lstInventoryFields, List<string> lstWarehouseCodes, 
            string sPriceListName, string sPriceListNumber, XElement xItemGroups, XElement xPrices, XElement xBarCodes, XElement xWarehouses, XElement xInventory)
        {
            // Only fields listed in lstItemFields, plus user fields whose names start with "U_",
            // are copied into the output.
            XElement xItem = new XElement(XML_ITEM_ASN);
            string sItemCode = item.Element(BSP_FIELD_ITEM_CODE)?.Value;
            string sItemName = item.Element("ItemName")?.Value;
            foreach (XElement xField in item.Elements())
            {
                if (lstItemFields.Contains(xField.Name.ToString()) || xField.Name.ToString().StartsWith("U_"))
                {
                    xItem.Add(new XElement(xField.Name.ToString(), xField.Value.ToString()));
                }
            }

            #region 商品分组名称添加
            // ItmsGrpNam is added only when the item carries ItmsGrpCod. Its value is looked up in
            // xItemGroups, so an unmatched group gives an empty name.
            XElement xItmsGrpCod = xItem.Element("ItmsGrpCod");
            if (xItmsGrpCod == null)
            {
            }
            else
            {
                //找到指定的 xml
                xItmsGrpCod.AddAfterSelf(new XElement("ItmsGrpNam", xItemGroups?.Elements()?.Where(g => g.Element("ItmsGrpCod").Value == xItem.Element("ItmsGrpCod").Value)?.FirstOrDefault()?.Element("ItmsGrpNam").Value));
            }
            #endregion

            #region 商品价格添加
            // The price comes from the item's own LastPurPrc or LstEvlPric fields for the two
            // special sources, and from the ITM1 rows in xPrices otherwise.
            if (sPriceListName == PRICE_SOURCE_LAST_PURCHASE)
            {
                // Each AddAfterSelf inserts directly after ItemName. The final order is therefore
                // ItemName, PriceList, PriceListNumber (price-list case only), Price. ItemName
                // must be among the copied fields for these calls to work.
                xItem.Element("ItemName").AddAfterSelf(new XElement("Price", xItem.Element("LastPurPrc")?.Value));
            }
            else if (sPriceListName == PRICE_SOURCE_LAST_EVALUATED)
            {
                xItem.Element("ItemName").AddAfterSelf(new XElement("Price", xItem.Element("LstEvlPric")?.Value));
            }
            else
            {
                // Takes the first xPrices row for this ItemCode; if none exists, Price is empty.
                xItem.Element("ItemName").AddAfterSelf(new XElement("Price", xPrices?.Elements()?.Where(p => p.Element(BSP_FIELD_ITEM_CODE).Value == sItemCode)?.FirstOrDefault()?.Element("Price").Value));
                xItem.Element("ItemName").AddAfterSelf(new XElement("PriceListNumber", sPriceListNumber));
            }

            // PriceList is inserted last, so it sits immediately after ItemName.
            xItem.Element("ItemName").AddAfterSelf(new XElement("PriceList", sPriceListName));

            // LastPurPrc and LstEvlPric are removed once the price is set, so they never appear as
            // separate output fields.
            xItem.Element("LastPurPrc")?.Remove();
            xItem.Element("LstEvlPric")?.Remove();
            #endregion

            #region 商品条码添加
            // BarCodes is always present, even when it ends up empty.
            XElement xBarCodesNode = new XElement("BarCodes");
            xItem.Add(xBarCodesNode);

            // Collects every barcode row for this item. Each one becomes a BarCode node holding
            // only the fields in lstBarCodeFields.
            List<XElement> lstBarCodes = xBarCodes?.Elements()?.Where(b => b.Element(BSP_FIELD_ITEM_CODE).Value == sItemCode)?.ToList();
            if (lstBarCodes != null && lstBarCodes.Count > 0)
            {
                foreach (XElement xBarCode in lstBarCodes)
                {
                    XElement xBarCodeNode = new XElement("BarCode");
                    foreach (var xField in xBarCode?.Elements())
                    {

                        if (lstBarCodeFields.Contains(xField.Name.ToString()))
                        {
                            // The field still belongs to the shared xBarCodes tree, so LINQ to XML
                            // adds a copy and the shared source is left unchanged.
                            xBarCodeNode.Add(xField);
                        }
                    }
                    xBarCodesNode.Add(xBarCodeNode);
                }
            }
            #endregion

            #region 商品库存添加
            // Warehouses is always added, but it is filled only when the item has at least one
            // inventory row.
            XElement xWarehousesNode = new XElement("Warehouses");
            xItem.Add(xWarehousesNode);

            List<XElement> lstWarehouses = xWarehouses?.Elements()?.ToList();
            List<XElement> lstItmWarehouses = xInventory?.Elements()?.Where(i => i.Element(BSP_FIELD_ITEM_CODE).Value == sItemCode)?.ToList();
            // When the item has inventory, one Warehouse node is emitted for each code in
            // lstWarehouseCodes, in that list's order.
            if (lstItmWarehouses != null && lstItmWarehouses?.Count > 0)
            {
                foreach (string warehouse in lstWarehouseCodes)
                {
                    XElement xWarehouseNode = new XElement("Warehouse");
                    XElement xInventoryNode = new XElement("Inventory");
                    // Warehouse fields come from the warehouse master, and inventory fields come
                    // from this item's row for the same WhsCode.
                    var xWarehouse = lstWarehouses?.Where(w => w.Element(BSP_FIELD_WHS_CODE).Value == warehouse)?.FirstOrDefault();
                    var xItmWarehouse = lstItmWarehouses?.Where(w => w.Element(BSP_FIELD_WHS_CODE).Value == warehouse)?.FirstOrDefault();
                    foreach (var field in xWarehouse?.Elements()?.ToList())
                    {
                        if (lstWarehouseFields.Contains(field.Name.ToString()))
                        {
                            xWarehouseNode.Add(new XElement(field.Name.ToString(), field.Value.ToString()));
                        }
                    }
                    // Inventory is added even when the item has no row for this warehouse, and in
                    // that case it stays empty.
                    xWarehouseNode.Add(xInventoryNode);
                    if (xItmWarehouse != null)
                    {
                        foreach (var field in xItmWarehouse?.Elements()?.ToList())
                        {
                            if (lstInventoryFields.Contains(field.Name.ToString()))
                            {
                                xInventoryNode.Add(new XElement(field.Name.ToString(), field.Value.ToString()));
                            }
                        }
                    }
                    xWarehousesNode.Add(xWarehouseNode);
                }
            }
            #endregion

            // Every worker task appends to this list, one at a time, so result order follows
            // completion order, not input order.
            lock (lstItemCatalogResultXML)
            {
                lstItemCatalogResultXML.Add(xItem);
            }
        }
        #endregion

        /// <summary>
        /// 通用处理商品目录主数据关联数据方法
        /// </summary>
        /// <param name="sTargetTable">源端数据表名</param>
        /// <param name="lstFilteringData">作为过滤条件的数据列表（如：itemIds）</param>
        /// <param name="sMatchField">与过滤条件关联的字段名（如：itemId）</param>
        /// <param name="lstSecondFilteringData">作为过滤条件的数据列表（如：itemIds）</param>
        /// <param name="sSecondFilterMatchField">与过滤条件关联的字段名（如：itemId）</param>
        /// <param name="lstFieldsInNeed">需要查询（返回）的字段</param>
        /// <param name="sHighLevelSQL">高优先级过滤条件；优先级仅次于“Key值”</param>
        /// <param name="sHighLevelSQLKeyField">待过滤数据的主键字段名；将根据它与高优先级SQL拼接关联关系</param>
        /// <param name="bIfUpperCaseFirstMatchField">是否将Where过滤条件转大写；origin: if filtering by itemID, and BSP_ItemID is customized field</param>
        /// <param name="bIfUpperCaseSecondMatchField">同上</param>
        /// <returns></returns>
        private XElement QueryItemCatalogRelatedData(string sTargetTable = SAP_TABLE_WAREHOUSE, List<string> lstFilteringData = null, string sMatchField = null, List<string> lstSecondFilteringData = null, string sSecondFilterMatchField = null, List<string> lstFieldsInNeed = null, string sHighLevelSQL = null, string sHighLevelSQLKeyField = null, bool bIfUpperCaseFirstMatchField = false, bool bIfUpperCaseSecondMatchField = false, string CalcPriceType = null)
        {
            // Returns rows from sTargetTable, fetched in pages, merged into one XElement. It
            // returns null when the first page is empty.
            string sMethodNmae = "QueryItemCatalogRelatedData(Table: " + sTargetTable + ")";
            LogMethodStarted(_sCLASS_NAME, sMethodNmae);

            XElement xResult = null;
            string sSQL = string.Empty;

            int iResult = 0;

            // iOffset advances by iLimit after every page and drives the OFFSET or ROWNUMBER
            // window.
            int iOffset = 0;

            int iLimit = 0;

            string sTempTargetTable = sTargetTable;

            //SQL Server中需要，HANA中不需要
            string sOderbyField = string.Empty;

            string sRelatedDataFilter = string.Empty;
            string sSecondRelatedDataFilter = string.Empty;

            #region 字段控制
            // Builds the column list quoted for the current database. For example, ["ItemCode", "
            // WhsCode "] gives [ItemCode],[WhsCode] on SQL Server.
            string sFieldsInNeed = string.Empty;

            if (lstFieldsInNeed != null && lstFieldsInNeed.Count() > 0)
            {
                sFieldsInNeed = string.Empty;

                // Entries are trimmed and blank ones dropped; if nothing remains, "*" is used.
                lstFieldsInNeed.ForEach(field =>
                {
                    field = field.Trim();

                    if (!string.IsNullOrEmpty(field))
                    {
                        sFieldsInNeed += (IsHanaDB() ? ("\"" + field + "\"") : ("[" + field + "]")) + ",";
                    }
                });
                sFieldsInNeed = sFieldsInNeed.TrimEnd(',');
            }

            if (string.IsNullOrEmpty(sFieldsInNeed))
            {
                sFieldsInNeed = "*";
            }

            #endregion

            #region HANA
            // Both branches build the same filters and differ only in identifier quoting: "col" on
            // HANA, [col] on SQL Server.
            if (IsHanaDB())
            {
                //表名
                if (lstFilteringData != null && lstFilteringData.Count() > 0 && sMatchField != null)
                {
                    // With upper-casing on, the column is wrapped in upper() and every value is
                    // upper-cased, so the match ignores case.
                    if (bIfUpperCaseFirstMatchField)
                    {
                        sRelatedDataFilter += " where upper(\"" + sMatchField + "\") in (";
                    }
                    else
                    {
                        sRelatedDataFilter += " where \"" + sMatchField + "\" in (";
                    }

                    lstFilteringData.ForEach(f =>
                    {
                        // Each value goes through EscapeCharacter and is single-quoted, giving
                        // e.g. where "ItemCode" in ('A1','B2').
                        sRelatedDataFilter += "'" + EscapeCharacter(bIfUpperCaseFirstMatchField ? f.ToUpper() : f) + "',";
                    });

                    sRelatedDataFilter = sRelatedDataFilter.TrimEnd(',') + ")";
                }
                // The second filter starts with "and", so it only makes sense after the first
                // filter's where clause.
                if (lstSecondFilteringData != null && lstSecondFilteringData.Count() > 0 && sSecondFilterMatchField != null)
                {
                    if (bIfUpperCaseSecondMatchField)
                    {
                        sSecondRelatedDataFilter += " and upper(\"" + sSecondFilterMatchField + "\") in (";
                    }
                    else
                    {
                        sSecondRelatedDataFilter += " and \"" + sSecondFilterMatchField + "\" in (";
                    }

                    lstSecondFilteringData.ForEach(f =>
                    {
                        sSecondRelatedDataFilter += "'" + EscapeCharacter(bIfUpperCaseSecondMatchField ? f.ToUpper() : f) + "',";
                    });

                    sSecondRelatedDataFilter = sSecondRelatedDataFilter.TrimEnd(',') + ")";
                }
                // On HANA the table is later prefixed with the quoted company schema.
                sTempTargetTable = "\"" + sTempTargetTable + "\"";//单表、多表
            }
            #endregion
            #region SQL Server
            else
            {
                //表名
                switch (sTempTargetTable)
                {
                    // The SQL Server paging wrapper orders by this value, so each table queried on
                    // SQL Server needs an entry. A stable key keeps pages from overlapping.
                    case SAP_TABLE_WAREHOUSE:
                        sOderbyField = "[WhsCode]";
                        break;
                    case "OITW"://Item warehouse info
                        sOderbyField = "[ItemCode],[WhsCode]";
                        break;
                    case "OBCD"://BarCodes
                        sOderbyField = "[BcdEntry]";
                        break;
                    case "OLCT"://维度
                        sOderbyField = "[Code]";
                        break;
                    case "OUOM"://商品主数据单位
                        sOderbyField = "[UomEntry]";
                        break;
                    case "OITB"://商品分组
                        sOderbyField = "[ItmsGrpCod]";
                        break;
                    case "ITM1"://商品价格
                        sOderbyField = "[ItemCode],[PriceList]";
                        break;
                    case "OPLN"://价格清单
                        sOderbyField = "[ListNum]";
                        break;
                    case "OSCN"://商品替代件
                        sOderbyField = "[ItemCode],[CardCode],[Substitute]";
                        break;
                    case "OITM"://商品交叉替代件
                        sOderbyField = "[ItemCode]";
                        break;
                    case "OWGT"://装卸货作业类型
                        sOderbyField = "[UnitCode]";
                        break;
                    case "OSPP"://BP特价
                        sOderbyField = "[ItemCode],[CardCode]";
                        break;
                    case "OINM"://商品最后采购/评估价格
                        sOderbyField = "[ItemCode],[CalcPrice]";
                        break;
                }

                if (lstFilteringData != null && lstFilteringData.Count() > 0 && sMatchField != null)
                {
                    if (bIfUpperCaseFirstMatchField)
                    {
                        sRelatedDataFilter += " where upper([" + sMatchField + "]) in (";
                    }
                    else
                    {
                        sRelatedDataFilter += " where [" + sMatchField + "] in (";
                    }
                    lstFilteringData.ForEach(f =>
                    {
                        //只针对单主键查询
                        sRelatedDataFilter += "'" + EscapeCharacter(bIfUpperCaseFirstMatchField ? f.ToUpper() : f) + "',";
                    });

                    sRelatedDataFilter = sRelatedDataFilter.TrimEnd(',') + ")";
                }
                if (lstSecondFilteringData != null && lstSecondFilteringData.Count() > 0 && sSecondFilterMatchField != null)
                {
                    if (bIfUpperCaseSecondMatchField)
                    {
                        sSecondRelatedDataFilter += " and upper([" + sSecondFilterMatchField + "]) in (";
                    }
                    else
                    {
                        sSecondRelatedDataFilter += " and [" + sSecondFilterMatchField + "] in (";
                    }

                    lstSecondFilteringData.ForEach(f =>
                    {
                        sSecondRelatedDataFilter += "'" + EscapeCharacter(bIfUpperCaseSecondMatchField ? f.ToUpper() : f) + "',";
                    });

                    sSecondRelatedDataFilter = sSecondRelatedDataFilter.TrimEnd(',') + ")";
                }
                sTempTargetTable = "[" + sTempTargetTable + "]";//单表、多表
            }
            #endregion

            // The page size is ten times _iPageSize; for example, a _iPageSize of 100 gives 1000
            // rows per query.
            iLimit = _iPageSize * 10;
            // The loop repeats while a page comes back full. With 2500 rows and a limit of 1000,
            // it fetches 1000, 1000 and 500, then stops.
            do
            {
                if (IsHanaDB())
                {
                    //SAP HANA  
                    if (sTempTargetTable == "\"OINM\"")
                    {
                        // For OINM the requested field list is ignored, and each item gets a
                        // single CalcPrice from either its earliest or its latest transaction.
                        if (CalcPriceType == "First")
                        {
                            // CalcPrice is OpenValue/OpenQty rounded to 2 decimals, then widened
                            // to 6. For example, 100/3 gives 33.33, stored as 33.330000.
                            sSQL = "select A.\"ItemCode\", CAST(CAST(\"OpenValue\"/\"OpenQty\" as decimal(21,2))as decimal(21, 6))as \"CalcPrice\" from \""
                            + _sCompanyCode + "\"." + sTempTargetTable + " A " +
                            "inner join (select \"ItemCode\", MIN(\"TransNum\") as \"TransNum\",MIN(\"DocDate\") as \"DocDate\" from \""
                            + _sCompanyCode + "\"." + sTempTargetTable;
                        }
                        else
                        {
                            sSQL = "select A.\"ItemCode\", CAST(CAST(\"OpenValue\"/\"OpenQty\" as decimal(21,2))as decimal(21, 6))as \"CalcPrice\" from \""
                            + _sCompanyCode + "\"." + sTempTargetTable + " A " +
                            "inner join (select \"ItemCode\", MAX(\"TransNum\") as \"TransNum\",MAX(\"DocDate\") as \"DocDate\" from \""
                            + _sCompanyCode + "\"." + sTempTargetTable;
                        }
                        
                    }
                    else
                    {
                        sSQL = "select " + sFieldsInNeed + " from \""
                        + _sCompanyCode + "\"." + sTempTargetTable;
                    }

                }
                else
                {
                    //SQL Server
                    if (sTempTargetTable == "[OINM]")
                    {
                        if (CalcPriceType == "First")
                        {
                            // row_number() ranks each item's rows by DocDate and TransNum,
                            // ascending for "First" and descending otherwise. The outer query
                            // later keeps num = 1.
                            sSQL = "select [ItemCode],CAST(CAST(OpenValue/OpenQty as numeric(19,2))as numeric(19, 6))as [CalcPrice] from " +
                                "(select row_number()over(partition by ItemCode order by DocDate,TransNum asc) as num, * from " + sTempTargetTable + " ";
                        }
                        else
                        {
                            sSQL = "select [ItemCode],CAST(CAST(OpenValue/OpenQty as numeric(19,2))as numeric(19, 6))as [CalcPrice] from " +
                                "(select row_number()over(partition by ItemCode order by DocDate desc,TransNum desc) as num, * from " + sTempTargetTable + " ";
                        }      
                    }
                    else
                    {
                        sSQL = "select " + sFieldsInNeed + " from " + sTempTargetTable;
                    }

                }

                // When a high-level subquery is given, it replaces both filter lists, and the key
                // is matched with IN (select key + sHighLevelSQL).
                if (!string.IsNullOrEmpty(sHighLevelSQL))
                {
                    if (IsHanaDB())
                    {
                        // sHighLevelSQL must supply the FROM and any WHERE part, because only the
                        // key column is written before it.
                        sSQL += " where \"" + sHighLevelSQLKeyField + "\" in (select \"" + sHighLevelSQLKeyField + "\" " + sHighLevelSQL + ")";
                    }
                    else
                    {
                        sSQL += "where [" + sHighLevelSQLKeyField + "] in (select [" + sHighLevelSQLKeyField + "] " + sHighLevelSQL + ")";//OINM表，特别耗时。
                    }
                }
                else if (lstFilteringData != null)
                {
                    // The second filter is added only when lstFilteringData is also non-null.
                    sSQL += sRelatedDataFilter;
                    if (lstSecondFilteringData != null)
                    {
                        sSQL += sSecondRelatedDataFilter;
                    }
                }

                //加上特殊的处理
                if(sTempTargetTable == "[OINM]" || sTempTargetTable == "\"OINM\"")
                {
                    // These OINM suffixes start with "and", so a where clause from the high-level
                    // SQL or the first filter must already be in place.
                    if (IsHanaDB())
                    {
                        // On HANA the subquery picks each item's MIN or MAX TransNum. The join
                        // back to A then keeps that transaction, and only when its OpenQty is
                        // nonzero and OpenValue positive.
                        sSQL += "and \"OpenQty\" <> 0 and \"OpenValue\" > 0 GROUP BY \"ItemCode\") B on A.\"ItemCode\" = B.\"ItemCode\" and A.\"TransNum\" = B.\"TransNum\" where \"OpenQty\" <> 0 and \"OpenValue\" > 0";
                    }
                    else
                    {
                        //外面嵌套一个SQL
                        sSQL += "and OpenQty <> 0 and OpenValue > 0 ) a where num = 1";
                    }
                }

                // HANA pages with LIMIT and OFFSET, while SQL Server wraps the query in ROW_NUMBER
                // and TOP.
                if (IsHanaDB())
                {
                    sSQL += string.Format(" LIMIT {0} OFFSET {1}", iLimit, iOffset);
                }
                else
                {
                    // For example, with an offset of 1000 and a limit of 1000, SQL Server returns
                    // rows numbered 1001 to 2000 in sOderbyField order.
                    sSQL = string.Format("SELECT TOP {0} * FROM(SELECT ROW_NUMBER() OVER (ORDER BY {1}) AS ROWNUMBER, * FROM (", iLimit, sOderbyField) + sSQL;
                    sSQL += string.Format(") TMP) TMP2 WHERE ROWNUMBER > {0} ORDER BY ROWNUMBER", iOffset);
                }

                // The XML root is named after the table on HANA and "Recordset" on SQL Server, and
                // iResult receives the row count.
                XElement xTempResult = ExecuteGetXElement(sSQL, string.Format(IsHanaDB() ? "{0}" : "Recordset", sTargetTable), "SQL:Query" + sTempTargetTable, out iResult);
                // Only non-empty pages are handed to ContactResultXml, which takes xResult by
                // reference.
                if (iResult != 0)
                {
                    ContactResultXml(xTempResult, ref xResult);
                }
                // The offset advances even after a short page, but the loop condition then ends
                // the paging.
                iOffset += iLimit;
            }
            while (iResult == iLimit);
            LogMethodEnded(_sCLASS_NAME, sMethodNmae);
            // Null means no page returned any rows.
            return xResult;
        }
        #endregion
    }
}
