/*
 * Builds an item-import XML document that pairs each requested item with its stock, warehouse,
 * item group, weight unit and pricing data. It takes the item codes from the incoming item list
 * and resolves which warehouses and bin locations apply from the configured search method and
 * warehouse/location string. It then loads on-hand stock, item groups, weight units, optional
 * per-business-partner prices, an optional named price list and optional additional data, mostly
 * through QueryItemCatalogRelatedData. It group-joins all of it by item code and hands each item
 * to one of the row builders. Several instance fields are set along the way, before any row
 * builder runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Obdalia.Int.Platform.BSPPlugin;
using SAPbobsCOM;
using System.Data;

namespace Obdalia.Int.Platform.BSPSAPB1
{
    public partial class BSPSAPB1 : BSPBasePlugin
    {
        #region BuildInventoryReportHighPerformance
        /// <summary>
        /// xItems must hold one child element per item, each with an item-code child. sItemQuerySql
        /// is passed to the on-hand and price-list queries and to GetAdditionalItemAndPricingData.
        /// The returned root wraps one inner element of the same name that holds AccountID and the
        /// built item rows.
        /// </summary>
        private XElement BuildInventoryReportHighPerformance(XElement xItems, string sItemQuerySql)
        {
            string _sMethodName = "BuildInventoryReportHighPerformance()";
            this.LogMethodStarted(_sCLASS_NAME, _sMethodName);

            // The root is created before the input checks so that the early returns below can hand
            // back an empty import element rather than null.
            XElement xImport = new XElement(XML_ITEM_IMPORT);

            XElement xBPWarehouse = null;
            XElement xOnHand;
            XElement xItemGroup;
            XElement xWeightsUOM = null;
            XElement xBPLocation = null;
            XElement xPrice = null;

            List<XElement> xSpecialPrices = new List<XElement>();
            List<XElement> xBPCatalog = new List<XElement>();
            List<XElement> xUDFS = new List<XElement>();
            List<XElement> xBarCodes = new List<XElement>();
            // xPriceLists is an instance field, so it is reset on every call. Only
            // GetAdditionalItemAndPricingData fills it, and only when additional data is enabled.
            xPriceLists = new List<XElement>();
            // Receives per-business-partner special prices through GetItemPricesForBp. It stays
            // empty when special pricing is off or the database version check fails, and the joins
            // then produce empty special-price groups.
            List<XElement> xEPriceLists = new List<XElement>();

            string sItemFields = @"ItemCode,ItemName,ItmsGrpCod,InvntItem,frozenFor";
            string sWarehouseFields = @"WhsCode,WhsName";
            string sOnHandFields = @"ItemCode,WhsCode,OnHand";
            string sBarCodeFields = @"BcdCode,BcdName";

            // lstItemFields is an instance field, so the item column list set here stays on the
            // instance after the call. The other split lists are locals.
            lstItemFields = sItemFields.Split(',').ToList();
            List<string> lstWarehouseFields = sWarehouseFields.Split(',').ToList();
            List<string> listOnHandFields = sOnHandFields.Split(',').ToList();
            List<string> lstBarCodeFields = sBarCodeFields.Split(',').ToList();
            
            try
            {
                List<string> lstItemIds = new List<string>();                
                if (xItems != null)
                {
                    IEnumerable<XElement> items = xItems.Elements();
                    if (items != null && items.Count() > 0)
                    {
                        // Every child must have an item-code element. A child without one makes
                        // .Value throw a NullReferenceException, which is rethrown from the catch
                        // below.
                        xItems.Elements().ToList().ForEach(i => lstItemIds.Add(i.Element(BSP_FIELD_ITEM_CODE).Value));
                    }
                    else
                    {
                        // Both early returns leave with the empty root and skip LogMethodEnded, so
                        // only the start of the method is logged.
                        return xImport;
                    }
                }
                else
                {
                    return xImport;
                }

                List<string> lstWarehouseCodes = new List<string>();

                // When no search method is configured, the warehouse search is used. The chosen
                // value is written back to the field, so later calls see it too.
                _sSearchMethod = string.IsNullOrEmpty(_sSearchMethod) ? SEARCH_METHDO_BY_WAREHOUSE : _sSearchMethod;
                List<string> lstLocationDesp = new List<string>();

                List<string> lstLocationCodes = new List<string>();

                // _sWhsLctns is a semicolon list. Blanks are dropped and the rest trimmed, so "
                // W1; ;W2 " becomes ["W1","W2"]. In location mode the entries are bin-location
                // descriptions; in warehouse mode they are warehouse codes.
                if (!string.IsNullOrEmpty(_sWhsLctns))
                {
                    if (_sSearchMethod == SEARCH_METHDO_BY_LOACTION)
                    {
                        // extract warehouse and bin location code from configuration file 
                        lstLocationDesp = _sWhsLctns.Split(';').Where(e => !string.IsNullOrEmpty(e.Trim())).Select(e => e.Trim()).ToList();                        

                        // Location search runs in two steps. It finds the OLCT rows whose Location
                        // column matches the configured descriptions and collects their Code
                        // values. It then finds the warehouses whose Location column holds one of
                        // those codes.
                        xBPLocation = this.QueryItemCatalogRelatedData("OLCT", lstLocationDesp, "Location", null, null, null, null, null, false, false, null);
                        if (xBPLocation != null)
                        {
                            xBPLocation.Elements().ToList().ForEach(lc => lstLocationCodes.Add(lc.Element("Code").Value));
                        }

                        // If the location query returned nothing, lstLocationCodes is empty here,
                        // and the warehouse query is filtered by an empty list.
                        xBPWarehouse = this.QueryItemCatalogRelatedData(SAP_TABLE_WAREHOUSE, lstLocationCodes, "Location", null, null, null, null, null, false, false, null);
                        xBPWarehouse?.Elements().ToList().ForEach(e => lstWarehouseCodes.Add(e.Element("WhsCode").Value));
                    }
                    else if (_sSearchMethod == SEARCH_METHDO_BY_WAREHOUSE)
                    {
                        // Warehouse search matches the configured entries directly against the
                        // warehouse-code column. Only codes that the database returns are kept in
                        // lstWarehouseCodes.
                        xBPWarehouse = this.QueryItemCatalogRelatedData(SAP_TABLE_WAREHOUSE, _sWhsLctns.Split(';').Where(e => !string.IsNullOrEmpty(e.Trim())).Select(e => e.Trim()).ToList(),
                                                                        BSP_FIELD_WHS_CODE, null, null, null, null, null, false, false, null);
                        xBPWarehouse?.Elements().ToList().ForEach(e => lstWarehouseCodes.Add(e.Element(BSP_FIELD_WHS_CODE).Value));

                        // Query bin location code
                        xBPLocation = this.QueryItemCatalogRelatedData("OLCT", lstLocationCodes, "Code", null, null, null, null, null, false, false, null);
                        if (xBPLocation != null)
                        {
                            // Replaces the description list with the Location values of whatever
                            // OLCT rows the query returned.
                            lstLocationDesp = xBPLocation.Elements().Select(lc => lc.Element("Location").Value).ToList();
                        }
                    }
                }
                else
                {
                    // Query all active warehouse
                    xBPWarehouse = this.QueryItemCatalogRelatedData(SAP_TABLE_WAREHOUSE, new List<string>() { "N" }, "Inactive", null, null, null, null, null, false, false, null);
                    xBPWarehouse.Elements().ToList().ForEach(e => lstWarehouseCodes.Add(e.Element(BSP_FIELD_WHS_CODE).Value));

                    // Query bin location code
                    xBPLocation = this.QueryItemCatalogRelatedData("OLCT", lstLocationCodes, "Code", null, null, null, null, null, false, false, null);
                    if (xBPLocation != null)
                    {
                        lstLocationDesp = xBPLocation.Elements().Select(lc => lc.Element("Location").Value).ToList();
                    }
                }

                // Query inventory
                xOnHand = this.QueryItemCatalogRelatedData("OITW", lstItemIds, BSP_FIELD_ITEM_CODE, lstWarehouseCodes, BSP_FIELD_WHS_CODE,
                                                           new List<string>() { BSP_FIELD_ITEM_CODE, BSP_FIELD_WHS_CODE, "OnHand", "IsCommited", "OnOrder" },
                                                           sItemQuerySql,
                                                           BSP_FIELD_ITEM_CODE, false, false, null);

                // Query Item Group master data e.g. Stair, Tread, etc...
                xItemGroup = this.QueryItemCatalogRelatedData("OITB", null, null, null, null,
                                                              new List<string>() { "ItmsGrpCod", "ItmsGrpNam" },
                                                              null, null, false, false, null);

                // Query Weights UOM & e.q. kG, LB, Ton, etc...
                xWeightsUOM = this.QueryItemCatalogRelatedData("OWGT", null, null, null, null,
                                                               new List<string>() { "UnitCode", "UnitDisply" },
                                                               null, null, false, false, null);

                // Query special inventory price special customer
                if (_bPullSpecialPrice)
                {
                    // query product special customer price into xEPriceLists
                    // get SAP vesion
                    string sSAPVersion = GetSapDbVersion();
                    // Any version string not starting with "93" passes the check. One starting
                    // with "93" needs the digits after its first three characters to parse to at
                    // least 150: for example "930160" gives Substring(3) = "160", and 160 >= 150
                    // passes. A non-numeric remainder makes int.Parse throw.
                    if (!sSAPVersion.StartsWith("93") || (sSAPVersion.StartsWith("93") && int.Parse(sSAPVersion.Substring(3, sSAPVersion.Length - 3)) >= 150))
                    {
                        List<string> lstBPs = new List<string>();

                        if (!string.IsNullOrEmpty(_sSpecialPriceBP))
                        {
                            // Partner codes are split on ';' and trimmed. Unlike the warehouse
                            // list, empty entries are not removed before validation.
                            lstBPs = _sSpecialPriceBP.Split(';').Select(e => e.Trim()).ToList();

                            if (!ValidateBPs(lstBPs))
                            {
                                // Stops the whole report when any configured partner fails
                                // ValidateBPs. The exception passes through the catch below to the
                                // caller.
                                throw new Exception("There's invalid Business Partners in 'Special Pricing Business Patners'.");
                            }
                        }
                        else
                        {
                            // With no partners configured, the list comes from GetBPList instead.
                            // Its count is logged before prices are fetched.
                            lstBPs = GetBPList();
                        }

                        LogMessage(new object[] { string.Format("BP count: {0}", lstBPs.Count) });

                        GetItemPricesForBp(lstItemIds, lstBPs, ref xEPriceLists);
                    }
                    else
                    {
                        // When the version check fails, the report still builds without special
                        // prices, and the reason goes onto the warning list.
                        _WarningMessageList.Add("Current SAP version do not support to pull special pricing.");
                    }
                }

                // An empty price source defaults to last-purchase pricing. The result is stored in
                // instance fields, and sPriceListNumber is cleared so a value from an earlier call
                // cannot leak in.
                sPriceListName = string.IsNullOrEmpty(_sPriceSource) ? PRICE_SOURCE_LAST_PURCHASE : _sPriceSource.Trim();
                sPriceListNumber = string.Empty;

                // Query item's special price based on Price list
                if (sPriceListName.ToUpper() != PRICE_SOURCE_LAST_PURCHASE.ToUpper() && sPriceListName.ToUpper() != PRICE_SOURCE_LAST_EVALUATED.ToUpper())
                {
                    XElement priceList = this.QueryItemCatalogRelatedData("OPLN", new List<string>() { sPriceListName },
                                                                "ListName", null, null, null, null, null, false, false, null);

                    // An unknown price list name is reported as a warning and falls back to
                    // last-purchase pricing. xPrice then stays null.
                    if (priceList?.Elements().FirstOrDefault() == null)
                    {
                        _WarningMessageList.Add(string.Format(MESSAGE_INVALID_PRICE_SOURCE, sPriceListName, PRICE_SOURCE_LAST_PURCHASE));
                        sPriceListName = PRICE_SOURCE_LAST_PURCHASE;
                    }
                    else
                    {
                        // The number and name are taken from the first matching OPLN row. For
                        // example, "Wholesale" matching a row with ListNum 3 sets sPriceListNumber
                        // to "3", and ITM1 is then filtered to PriceList 3 for the requested
                        // items.
                        sPriceListNumber = priceList.Elements().FirstOrDefault()?.Element("ListNum")?.Value;
                        sPriceListName = priceList.Elements().FirstOrDefault()?.Element("ListName")?.Value;

                        xPrice = this.QueryItemCatalogRelatedData("ITM1", lstItemIds, BSP_FIELD_ITEM_CODE, 
                                                        new List<string>() { sPriceListNumber }, "PriceList",
                                                        new List<string>() { BSP_FIELD_ITEM_CODE, "PriceList", "Price" },
                                                        sItemQuerySql, BSP_FIELD_ITEM_CODE, false, false, null);
                    }
                }
                else if (sPriceListName.ToUpper() == PRICE_SOURCE_LAST_PURCHASE.ToUpper())
                {
                    // Normalises the spelling to the constant, so " last purchase " style input
                    // ends up stored as the exact constant value.
                    sPriceListName = PRICE_SOURCE_LAST_PURCHASE;
                }
                else if (sPriceListName.ToUpper() == PRICE_SOURCE_LAST_EVALUATED.ToUpper())
                {
                    sPriceListName = PRICE_SOURCE_LAST_EVALUATED;
                }
                // lstPriceData is null whenever no named price list was queried, which covers both
                // built-in sources and the unknown-name fallback.
                lstPriceData = xPrice?.Elements().ToList();

                if (_bAdditionalItemAndPricingData)
                {
                    // Query & build special price item
                    GetAdditionalItemAndPricingData(ref xItems, ref xSpecialPrices, ref xBPCatalog, ref xUDFS, ref xBarCodes, ref xPriceLists, sItemQuerySql);
                }

                // Rechecked because xItems may have been replaced through the ref call above.
                if (xItems != null)
                {
                    // Items are sorted ascending by item code with the default string comparer, so
                    // the output rows follow that order.
                    List<XElement> lstItems = xItems.Elements()?.OrderBy(i => i.Element(BSP_FIELD_ITEM_CODE).Value)?.ToList();
                    // Keeps only warehouse rows whose code was resolved above. If no warehouse
                    // query ran, this falls back to an empty list.
                    lstWarehouseData = xBPWarehouse?.Elements()?.Where(e => lstWarehouseCodes.Contains(e.Element(BSP_FIELD_WHS_CODE).Value))?.ToList() ?? new List<XElement>();
                    // Filters stock rows again by both item codes and warehouse codes. This keeps
                    // the joins limited to the resolved scope even if the query returned more.
                    List<XElement> lstOnHandData = xOnHand?.Elements()?.Where(i => lstItemIds.Contains(i.Element(BSP_FIELD_ITEM_CODE).Value) && lstWarehouseCodes.Contains(i.Element(BSP_FIELD_WHS_CODE).Value))?.ToList();

                    // A missing sum-quantity setting is treated as "False". The optimise-XML flag
                    // is re-read from configuration on every call, defaulting to "False".
                    _sSumQty = string.IsNullOrEmpty(_sSumQty) ? "False" : _sSumQty;
                    _sOptimizeXml = _oConfigSettings.GetValue(FRAMEWORK_PARAM_OPTIMIZE_XML, "False", false);
                    _sOptimizeXml = string.IsNullOrEmpty(_sOptimizeXml) ? "False" : _sOptimizeXml;

                    // Both flags are compared after Trim and ToUpper, so " true " counts as TRUE.
                    // When both are true, and also when only the sum flag is true, the
                    // single-warehouse builder is used. Without summing, the optimised path groups
                    // each item's stock into one call, and the non-optimised path makes one call
                    // per stock row.
                    if (_sOptimizeXml.Trim().ToUpper() == "TRUE")
                    {
                        if (_sSumQty.Trim().ToUpper() == "TRUE")
                        {
                            // The group joins keep every sorted item, even one with no stock,
                            // barcode, catalog, UDF or price rows, and give it empty groups
                            // instead. The query is deferred, so the row builders run only when
                            // the XElement constructor enumerates JoinResult.
                            var JoinResult = from item in lstItems
                                             join inventory in lstOnHandData
                                                on item.Element(BSP_FIELD_ITEM_CODE).Value equals inventory.Element(BSP_FIELD_ITEM_CODE).Value into item_inventory_group
                                             join barcode in xBarCodes
                                                on item.Element(BSP_FIELD_ITEM_CODE).Value equals barcode.Element(BSP_FIELD_ITEM_CODE).Value into item_barcode_group
                                             join bpcatalog in xBPCatalog
                                                on item.Element(BSP_FIELD_ITEM_CODE).Value equals bpcatalog.Element(BSP_FIELD_ITEM_CODE).Value into item_bpcatalog_group
                                             join udfs in xUDFS
                                                on item.Element(BSP_FIELD_ITEM_CODE).Value equals udfs.Element(BSP_FIELD_ITEM_CODE).Value into udf_group
                                             join price_lists in xSpecialPrices
                                                on item.Element(BSP_FIELD_ITEM_CODE).Value equals price_lists.Element(BSP_FIELD_ITEM_CODE).Value into item_pricing_group
                                             join specialprice in xEPriceLists
                                                on item.Element(BSP_FIELD_ITEM_CODE).Value equals specialprice.Element(BSP_FIELD_ITEM_CODE).Value into item_specialprice_group
                                             select new
                                             {
                                                 new_item = item,
                                                 sInvntItem = item.Element(BSP_FIELD_INVENTORY_ITEM).Value,
                                                 sfrozenFor = item.Element(BSP_FIELD_FREEZE_FLAG).Value,
                                                 s_inventory_group = item_inventory_group,
                                                 s_barcode_group = item_barcode_group,
                                                 s_bpcatalog_group = item_bpcatalog_group,
                                                 s_udf_group = udf_group,
                                                 s_item_pricing_group = item_pricing_group,
                                                 s_specialprice = item_specialprice_group,

                                                 new_itemWhs = this.BuildITEM_WHS_ItemRow_SingleWarehouse(ref xImport,
                                                                         item,
                                                                         item_inventory_group,
                                                                         lstWarehouseData.FirstOrDefault(w => w.Element(BSP_FIELD_WHS_CODE).Value == item_inventory_group.Select(x => x.Element(BSP_FIELD_WHS_CODE).Value).FirstOrDefault()),
                                                                         ref xItemGroup,
                                                                         ref xWeightsUOM,
                                                                         item_barcode_group,
                                                                         item_pricing_group,
                                                                         item_bpcatalog_group,
                                                                         udf_group,
                                                                         item_specialprice_group,
                                                                         ref xBPLocation)
                                             };

                            // The output takes new_itemWhs from each joined element. The item rows
                            // sit inside an inner element of the same name as the root, after an
                            // AccountID element.
                            xImport.Add(new XElement(XML_ITEM_IMPORT,
                                            new XElement("AccountID", DOCUMENTTYPE_ALL),
                                            JoinResult.Select(i => i.new_itemWhs)));
                        }
                        else
                        {
                            // Same group joins as the summed branch, but each item's full stock
                            // group goes to BuildITEM_WHS_ItemRow. An item with stock in several
                            // warehouses is therefore built in one call, and the warehouse passed
                            // still comes from its first stock row.
                            var JoinResult = from item in lstItems
                                             join inventory in lstOnHandData
                                                on item.Element(BSP_FIELD_ITEM_CODE).Value equals inventory.Element(BSP_FIELD_ITEM_CODE).Value into item_inventory_group
                                             join barcode in xBarCodes
                                                on item.Element(BSP_FIELD_ITEM_CODE).Value equals barcode.Element(BSP_FIELD_ITEM_CODE).Value into item_barcode_group
                                             join bpcatalog in xBPCatalog
                                                on item.Element(BSP_FIELD_ITEM_CODE).Value equals bpcatalog.Element(BSP_FIELD_ITEM_CODE).Value into item_bpcatalog_group
                                             join udfs in xUDFS
                                                on item.Element(BSP_FIELD_ITEM_CODE).Value equals udfs.Element(BSP_FIELD_ITEM_CODE).Value into udf_group
                                             join price_lists in xSpecialPrices
                                                on item.Element(BSP_FIELD_ITEM_CODE).Value equals price_lists.Element(BSP_FIELD_ITEM_CODE).Value into item_pricing_group
                                             join specialprice in xEPriceLists
                                                on item.Element(BSP_FIELD_ITEM_CODE).Value equals specialprice.Element(BSP_FIELD_ITEM_CODE).Value into item_specialprice_group
                                             select new
                                             {
                                                 new_item = item,
                                                 sInvntItem = item.Element(BSP_FIELD_INVENTORY_ITEM).Value,
                                                 sfrozenFor = item.Element(BSP_FIELD_FREEZE_FLAG).Value,
                                                 s_inventory_group = item_inventory_group,
                                                 s_barcode_group = item_barcode_group,
                                                 s_bpcatalog_group = item_bpcatalog_group,
                                                 s_udf_group = udf_group,
                                                 s_item_pricing_group = item_pricing_group,
                                                 s_specialprice = item_specialprice_group,

                                                 new_itemWhs = this.BuildITEM_WHS_ItemRow(ref xImport, 
                                                                         item, 
                                                                         item_inventory_group, 
                                                                         lstWarehouseData.FirstOrDefault(w => w.Element(BSP_FIELD_WHS_CODE).Value == item_inventory_group.Select(x => x.Element(BSP_FIELD_WHS_CODE).Value).FirstOrDefault()),
                                                                         ref xItemGroup, 
                                                                         ref xWeightsUOM, 
                                                                         item_barcode_group, 
                                                                         item_pricing_group, 
                                                                         item_bpcatalog_group, 
                                                                         udf_group, 
                                                                         item_specialprice_group,
                                                                         ref xBPLocation)
                                             };

                            xImport.Add(new XElement(XML_ITEM_IMPORT,
                                            new XElement("AccountID", DOCUMENTTYPE_ALL),
                                            JoinResult.Select(i => i.new_itemWhs)));
                        }
                    }
                    else if (_sSumQty.Trim().ToUpper() == "TRUE")
                    {
                        // Non-optimised summing uses the same joins and builder as the optimised
                        // summing branch above.
                        var JoinResult = from item in lstItems
                                         join inventory in lstOnHandData
                                            on item.Element(BSP_FIELD_ITEM_CODE).Value equals inventory.Element(BSP_FIELD_ITEM_CODE).Value into item_inventory_group
                                         join barcode in xBarCodes
                                            on item.Element(BSP_FIELD_ITEM_CODE).Value equals barcode.Element(BSP_FIELD_ITEM_CODE).Value into item_barcode_group
                                         join bpcatalog in xBPCatalog
                                            on item.Element(BSP_FIELD_ITEM_CODE).Value equals bpcatalog.Element(BSP_FIELD_ITEM_CODE).Value into item_bpcatalog_group
                                         join udfs in xUDFS
                                            on item.Element(BSP_FIELD_ITEM_CODE).Value equals udfs.Element(BSP_FIELD_ITEM_CODE).Value into udf_group
                                         join price_lists in xSpecialPrices
                                                on item.Element(BSP_FIELD_ITEM_CODE).Value equals price_lists.Element(BSP_FIELD_ITEM_CODE).Value into item_pricing_group
                                         join specialprice in xEPriceLists
                                                on item.Element(BSP_FIELD_ITEM_CODE).Value equals specialprice.Element(BSP_FIELD_ITEM_CODE).Value into item_specialprice_group
                                         select new
                                         {
                                             new_item = item,
                                             sInvntItem = item.Element(BSP_FIELD_INVENTORY_ITEM).Value,
                                             sfrozenFor = item.Element(BSP_FIELD_FREEZE_FLAG).Value,
                                             s_inventory_group = item_inventory_group,
                                             s_barcode_group = item_barcode_group,
                                             s_bpcatalog_group = item_bpcatalog_group,
                                             s_udf_group = udf_group,
                                             s_item_pricing_group = item_pricing_group,
                                             s_specialprice = item_specialprice_group,

                                             new_itemWhs = this.BuildITEM_WHS_ItemRow_SingleWarehouse(ref xImport,
                                                                     item,
                                                                     item_inventory_group,
                                                                     lstWarehouseData.FirstOrDefault(w => w.Element(BSP_FIELD_WHS_CODE).Value == item_inventory_group.Select(x => x.Element(BSP_FIELD_WHS_CODE).Value).FirstOrDefault()),
                                                                     ref xItemGroup,
                                                                     ref xWeightsUOM,
                                                                     item_barcode_group,
                                                                     item_pricing_group,
                                                                     item_bpcatalog_group,
                                                                     udf_group,
                                                                     item_specialprice_group,
                                                                     ref xBPLocation)
                                         };

                        xImport.Add(new XElement(XML_ITEM_IMPORT,
                                        new XElement("AccountID", DOCUMENTTYPE_ALL),
                                        JoinResult.Select(i => i.new_itemWhs)));
                    }
                    else
                    {
                        // Inventory and warehouse use plain inner joins, so each item yields one
                        // builder call per stock row whose warehouse is in lstWarehouseData. For
                        // example, item A stocked in W1 and W2 gives two rows, and item B with no
                        // stock rows gives none.
                        var JoinResult = from item in lstItems
                                         join inventory in lstOnHandData
                                            on item.Element(BSP_FIELD_ITEM_CODE).Value equals inventory.Element(BSP_FIELD_ITEM_CODE).Value
                                         join warehouse in lstWarehouseData
                                            on inventory.Element(BSP_FIELD_WHS_CODE).Value equals warehouse.Element(BSP_FIELD_WHS_CODE).Value
                                         join barcode in xBarCodes
                                            on item.Element(BSP_FIELD_ITEM_CODE).Value equals barcode.Element(BSP_FIELD_ITEM_CODE).Value into item_barcode_group
                                         join bpcatalog in xBPCatalog
                                            on item.Element(BSP_FIELD_ITEM_CODE).Value equals bpcatalog.Element(BSP_FIELD_ITEM_CODE).Value into item_bpcatalog_group
                                         join udfs in xUDFS
                                            on item.Element(BSP_FIELD_ITEM_CODE).Value equals udfs.Element(BSP_FIELD_ITEM_CODE).Value into udf_group
                                         join price_lists in xSpecialPrices
                                            on item.Element(BSP_FIELD_ITEM_CODE).Value equals price_lists.Element(BSP_FIELD_ITEM_CODE).Value into item_pricing_group
                                         join specialprice in xEPriceLists
                                            on item.Element(BSP_FIELD_ITEM_CODE).Value equals specialprice.Element(BSP_FIELD_ITEM_CODE).Value into item_specialprice_group
                                         select new
                                         {
                                             new_item = item,
                                             s_inventory = inventory,
                                             s_warehouse = warehouse,

                                             new_itemWhs = this.BuildITEM_WHS_ItemRow(ref xImport,
                                                                     item,
                                                                     new List<XElement>() { inventory },
                                                                     warehouse,
                                                                     ref xItemGroup,
                                                                     ref xWeightsUOM,
                                                                     item_barcode_group,
                                                                     item_pricing_group,
                                                                     item_bpcatalog_group,
                                                                     udf_group,
                                                                     item_specialprice_group,
                                                                     ref xBPLocation)
                                         };

                        xImport.Add(new XElement(XML_ITEM_IMPORT,
                                        new XElement("AccountID", DOCUMENTTYPE_ALL),
                                        JoinResult.Select(i => i.new_itemWhs)));
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure from the queries, the version parse, partner validation or the row
                // builders ends here and is thrown on to the caller.
                throw ex;
            }

            // Reached only when the input had items. The early returns above skip this log line.
            LogMethodEnded(_sCLASS_NAME, _sMethodName);

            // Returns the root with its single nested import element. When xItems became null
            // after the additional-data call, the root is returned empty.
            return xImport;
        }
        #endregion
    }
}
