/*
 * Turns per-warehouse item stock rows into an item import XML document. Prices come from each
 * row's last purchase or last evaluated price or, for any other configured source, from a named
 * price list read page by page from the database. Each row gains ItemPrice, Available and Total
 * elements. The OptimizeXml setting and the sum-quantity setting decide whether rows for the same
 * item code stay separate, merge into one item with summed figures, or group under nested
 * Warehouse elements. When additional item data is enabled, fetched UDF, barcode, catalogue number
 * and price list details are attached to each item before the result is wrapped and returned.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using SAPbobsCOM;
using Obdalia.Int.Platform.BSPPlugin;

// Create

// Logging

using System.Xml;
using System.Xml.Linq;
using System.Data.SqlClient;
using Obdalia.Pub.Utils;

namespace Obdalia.Int.Platform.BSPSAPB1
{
    public partial class BSPSAPB1 : BSPBasePlugin
    {
        /// <summary>
        /// Returns a root element holding one nested import element, which carries an AccountID and
        /// one item element per entry of the final item list. A null result skips pricing and
        /// aggregation and leaves the item list empty before the optional enrichment step.
        /// </summary>
        private XElement BuildInventoryReport(XElement result)
        {
            // Collects one enriched item element per input row. Both grouping modes read from it,
            // and it is the output when neither mode is on.
            XElement stock_availability_original = new XElement("Items");
            XElement root = new XElement(XML_ITEM_IMPORT);
            XElement itemsRoot = new XElement("Items");


            if (result != null)
            {
                #region Price Source
                List<XElement> itemPriceList = new List<XElement>();
                XElement itemPriceRoot = null;
                int itemPricingCount = 0;

                // Price rows are fetched in pages ten times the configured page size, so a page
                // size of 100 reads 1000 rows per query.
                int pageSize = _iPageSize * 10;
                int currentPricingPage = 0;

                // An unset source is treated as empty. Like any name other than the two built-in
                // sources, it takes the price list branch below.
                string priceSource = (string.IsNullOrEmpty(_sPriceSource)) ? string.Empty : _sPriceSource;

                // Only named price lists need the extra query, because the two built-in sources
                // read their value straight from each input row.
                if (priceSource != PRICE_SOURCE_LAST_PURCHASE && priceSource != PRICE_SOURCE_LAST_EVALUATED)
                {
                    // Doubling embedded double quotes keeps the company code usable inside the
                    // quoted HANA schema identifier.
                    string schemaName = (_sCompanyCode ?? string.Empty).Replace("\"", "\"\"");

                    do
                    {
                        // Selects every price of every price list, with the list name, for
                        // inventory items (InvntItem = 'Y'). The left join leaves nulls for other
                        // items, and the WHERE clause drops those rows. The HANA form qualifies
                        // each table with the schema, while the SQL Server form uses unqualified
                        // table names.
                        string enrichQuery = IsHanaDB() ? string.Format("SELECT \"NEWTABLE\".\"ItemCode\",\"NEWTABLE\".\"PriceList\",\"NEWTABLE\".\"ListName\",\"NEWTABLE\".\"Price\"" +
                                              "FROM \"{0}\".\"OITM\" LEFT JOIN(" +
                                              "SELECT \"{0}\".\"ITM1\".\"ItemCode\",\"{0}\".\"ITM1\".\"PriceList\",\"{0}\".\"OPLN\".\"ListName\",\"{0}\".\"ITM1\".\"Price\"" +
                                              "FROM \"{0}\".\"ITM1\" INNER JOIN \"{0}\".\"OPLN\" ON \"{0}\".\"ITM1\".\"PriceList\" = \"{0}\".\"OPLN\".\"ListNum\"" +
                                              ") \"NEWTABLE\" ON \"{0}\".\"OITM\".\"ItemCode\" = \"NEWTABLE\".\"ItemCode\" AND \"{0}\".\"OITM\".\"InvntItem\" = 'Y' " +
                                              "WHERE \"NEWTABLE\".\"ItemCode\" IS NOT NULL " +

                                              "ORDER BY \"ItemCode\",\"PriceList\"", schemaName) :

                                              "SELECT NEWTABLE.[ItemCode],NEWTABLE.[PriceList],NEWTABLE.[ListName],NEWTABLE.[Price]" +
                                              "FROM [OITM] left join(" +
                                              "SELECT [ITM1].[ItemCode],[ITM1].[PriceList],[OPLN].[ListName],[ITM1].[Price] " +
                                              "FROM [ITM1] inner join[OPLN] ON [ITM1].[PriceList] = [OPLN].[ListNum] " +
                                              ") NEWTABLE on [OITM].[ItemCode] = NEWTABLE.[ItemCode] and [OITM].[InvntItem] = 'Y' " +
                                              "WHERE NEWTABLE.[ItemCode] IS NOT NULL";

                        // HANA appends LIMIT/OFFSET to the already ordered query. SQL Server
                        // numbers the rows by ItemCode and PriceList and takes the next pageSize
                        // rows after the offset. With pageSize 1000, the second pass reads rows
                        // 1001 to 2000 on either database.
                        enrichQuery = (IsHanaDB()) ? enrichQuery + string.Format(" LIMIT {0} OFFSET {1}", (pageSize), currentPricingPage) :
                                                    string.Format("SELECT TOP {0} * FROM(SELECT ROW_NUMBER() OVER (ORDER BY[ItemCode], [PriceList]) AS ROWNUMBER, * FROM (", pageSize) + enrichQuery + string.Format(") TMP) TMP2 WHERE ROWNUMBER > {0} ORDER BY ROWNUMBER", currentPricingPage);


                        // itemPricingCount receives the number of rows on this page and drives the
                        // loop condition.
                        XElement itemPriceResult = ExecuteGetXElement(enrichQuery, "Recordset", "GetPriceList()", out itemPricingCount);

                        // Appends this page's rows to the accumulated itemPriceRoot, which starts
                        // as null.
                        ContactResultXml(itemPriceResult, ref itemPriceRoot);

                        // The offset advances by whole pages, and a short page ends the loop. When
                        // the total is an exact multiple of pageSize, one extra query returns zero
                        // rows and ends it, so 2000 rows with pageSize 1000 take three queries.
                        currentPricingPage += pageSize;
                    } while (itemPricingCount == pageSize);

                    itemPriceRoot = GetPriceListData(itemPriceRoot, "PriceList", "ItemPrice");

                    // Collects the distinct trimmed list names, which are used to validate the
                    // configured source.
                    var priceLists = itemPriceRoot.Elements().Select(e => e.Element("ListName").Value.ToString().Trim()).Distinct().ToList();

                    // The match ignores case. An unknown name records a warning and falls back to
                    // the last purchase price, which the per-row switch then handles.
                    if (!priceLists.Select(e => e.ToUpper()).ToList().Contains(priceSource.ToUpper()))
                    {
                        _WarningMessageList.Add(string.Format(MESSAGE_INVALID_PRICE_SOURCE, priceSource, PRICE_SOURCE_LAST_PURCHASE));
                        priceSource = PRICE_SOURCE_LAST_PURCHASE;
                    }
                    else
                    {
                        // Adopts the list's stored casing so the exact comparisons below succeed,
                        // then keeps only that list's rows for the per-item lookup.
                        priceSource = priceLists.Where(e => e.ToUpper() == priceSource.ToUpper()).Select(e => e).FirstOrDefault();
                        itemPriceList = itemPriceRoot.Elements().Where(e => e.Element("ListName").Value.ToString().Trim() == priceSource).Select(e => e).ToList();
                    }
                }

                #endregion

                #region Xml

                // Each input row becomes one item element. The quantity and price fields must be
                // empty or numeric, because Double.Parse throws on anything else.
                foreach (XElement eItem in result.Elements())
                {
                    XElement xmlItemASN = new XElement(XML_ITEM_ASN);
                    XElement elePricelist = new XElement("ItemPrice");
                    XElement elAvailable = new XElement("Available");
                    XElement total = new XElement("Total");
                    double stock = (string.IsNullOrEmpty(eItem.Element(BSP_FIELD_IN_STOCK).Value.ToString().Trim())) ? 0 : Double.Parse(eItem.Element(BSP_FIELD_IN_STOCK).Value.ToString().Trim());
                    double committed = (string.IsNullOrEmpty(eItem.Element(BSP_FIELD_COMMITTED).Value.ToString().Trim())) ? 0 : Double.Parse(eItem.Element(BSP_FIELD_COMMITTED).Value.ToString().Trim());
                    double ordered = (string.IsNullOrEmpty(eItem.Element(BSP_FIELD_ORDERED).Value.ToString().Trim())) ? 0 : Double.Parse(eItem.Element(BSP_FIELD_ORDERED).Value.ToString().Trim());
                    // Empty quantities count as 0, and Available is rounded to a whole number. For
                    // example, stock 10, committed 3 and ordered 5 give 12.
                    elAvailable.Value = ((stock - committed + ordered)).ToString("0");

                    // Picks the unit price by source. The default branch looks the item up in the
                    // rows kept for the validated list.
                    switch (priceSource)
                    {
                        case PRICE_SOURCE_LAST_PURCHASE:
                            elePricelist.Value = (!string.IsNullOrEmpty(eItem.Element("LastPurchasePrice").Value.ToString().Trim()) ? double.Parse(eItem.Element("LastPurchasePrice").Value.ToString().Trim()) : 0).ToString("0.00"); break;
                        case PRICE_SOURCE_LAST_EVALUATED:
                            elePricelist.Value = (!string.IsNullOrEmpty(eItem.Element("LastEvaluatedPrice").Value.ToString().Trim()) ? double.Parse(eItem.Element("LastEvaluatedPrice").Value.ToString().Trim()) : 0).ToString("0.00"); break;
                        default:
                            // Matches on the trimmed item code and the list name. An item missing
                            // from the list gets 0.00.
                            string itemPriceValue = itemPriceList.Where(p => p.Element(BSP_FIELD_ITEM_CODE).Value.ToString().Trim() == eItem.Element(BSP_FIELD_ITEM_CODE).Value.ToString().Trim() && p.Element("ListName").Value.ToString().Trim() == priceSource).Select(p => p.Element("Price").Value.ToString().Trim()).FirstOrDefault();
                            elePricelist.Value = (string.IsNullOrEmpty(itemPriceValue)) ? 0.ToString("0.00") : double.Parse(itemPriceValue).ToString("0.00");
                            break;
                    }

                    // Total is the price times on-hand stock, not Available, so a price of 2.50
                    // with stock 10 gives 25.00.
                    total.Value = ((double.Parse(elePricelist.Value == "" ? "0" : elePricelist.Value)) * (stock)).ToString("0.00");

                    // Copies the row's fields into the item, skipping a ROWNUMBER column in any
                    // casing.
                    foreach (XElement el in eItem.Elements())
                    {
                        if (el.Name.ToString().ToUpper() != "ROWNUMBER")
                        {
                            string value = string.Empty;

                            // Quantity fields are rounded to whole numbers in place, so the input
                            // row and its copy both carry the rounded text.
                            if (el.Name == BSP_FIELD_IN_STOCK || el.Name == BSP_FIELD_COMMITTED || el.Name == BSP_FIELD_ORDERED)
                            {
                                value = el.Value;
                                el.Value = (string.IsNullOrEmpty(value.ToString().Trim()) ? 0 : Double.Parse(value.ToString().Trim())).ToString("0");

                            }
                            // el still belongs to eItem, so XContainer.Add stores a copy and the
                            // input row keeps its children.
                            xmlItemASN.Add(el);
                        }
                    }

                   
                    xmlItemASN.Add(elePricelist);
                    xmlItemASN.Add(elAvailable);
                    xmlItemASN.Add(total);
                    stock_availability_original.Add(xmlItemASN);
                }

                itemsRoot = stock_availability_original;

                #endregion

                #region Optimized

                // Fills in defaults for missing settings. Both flags are later compared with TRUE,
                // ignoring case and surrounding spaces.
                _sSearchMethod = string.IsNullOrEmpty(_sSearchMethod) ? SEARCH_METHDO_BY_WAREHOUSE : _sSearchMethod;
                _sSumQty = string.IsNullOrEmpty(_sSumQty) ? "False" : _sSumQty;
                // OptimizeXml is re-read from configuration on each call and defaults to False.
                _sOptimizeXml = _oConfigSettings.GetValue(FRAMEWORK_PARAM_OPTIMIZE_XML, "False", false);
                LogTrace("OptimizeXml - " + _sOptimizeXml);
                _sOptimizeXml = string.IsNullOrEmpty(_sOptimizeXml) ? "False" : _sOptimizeXml;

                //optimizes xml
                if (_sOptimizeXml.Trim().ToUpper() == "TRUE")
                {
                    // The grouped layout builds one item per item code, with summed quantities at
                    // item level and per-warehouse details in Warehouse children. Item codes are
                    // compared exactly, without trimming.
                    XElement optimized = new XElement("Items");

                    foreach (XElement eItem in stock_availability_original.Elements())
                    {
                        XElement xItem = optimized.Elements().Where(e => e.Element(BSP_FIELD_ITEM_CODE).Value.ToString() == eItem.Element(BSP_FIELD_ITEM_CODE).Value.ToString())
                                                            .Select(e => e).FirstOrDefault();

                        if (xItem != null)
                        {
                            // Adds this row into the item's totals, with Total kept to two
                            // decimals. ItemPrice and the other fields keep the values from the
                            // first row for the code.
                            xItem.Element(BSP_FIELD_IN_STOCK).Value = ((Double.Parse(xItem.Element(BSP_FIELD_IN_STOCK).Value.ToString()) + Double.Parse(eItem.Element(BSP_FIELD_IN_STOCK).Value.ToString()))).ToString("0");
                            xItem.Element(BSP_FIELD_COMMITTED).Value = ((Double.Parse(xItem.Element(BSP_FIELD_COMMITTED).Value.ToString()) + Double.Parse(eItem.Element(BSP_FIELD_COMMITTED).Value.ToString()))).ToString("0");
                            xItem.Element(BSP_FIELD_ORDERED).Value = ((Double.Parse(xItem.Element(BSP_FIELD_ORDERED).Value.ToString()) + Double.Parse(eItem.Element(BSP_FIELD_ORDERED).Value.ToString()))).ToString("0");
                            xItem.Element("Available").Value = ((Double.Parse(xItem.Element("Available").Value.ToString()) + Double.Parse(eItem.Element("Available").Value.ToString()))).ToString("0");
                            xItem.Element("Total").Value = ((Double.Parse(xItem.Element("Total").Value.ToString()) + Double.Parse(eItem.Element("Total").Value.ToString()))).ToString("0.00");

                            // When quantities are summed, the item keeps a single Warehouse whose
                            // codes and locations are joined with ", " and whose figures mirror
                            // the item totals. Rows W1 with stock 5 and W2 with stock 7 give
                            // WhsCode "W1, W2" and InStock 12.
                            if (_sSumQty.Trim().ToUpper() == "TRUE")
                            {
                                XElement xWarehouse = xItem.Element("Warehouse").Element(BSP_FIELD_WHS_CODE);
                                xWarehouse.Value = xWarehouse.Value + ", " + eItem.Element(BSP_FIELD_WHS_CODE).Value;

                                // An empty location adds nothing, and the first non-empty location
                                // replaces an empty value instead of being appended.
                                if (!string.IsNullOrEmpty(eItem.Element("Location").Value))
                                {
                                    if (!string.IsNullOrEmpty(xItem.Element("Warehouse").Element("Location").Value))
                                    {
                                        XElement xLocation = xItem.Element("Warehouse").Element("Location");
                                        xLocation.Value = xLocation.Value + ", " + eItem.Element("Location").Value;
                                    }
                                    else
                                    {
                                        xItem.Element("Warehouse").Element("Location").Value = eItem.Element("Location").Value;
                                    }
                                }

                                // Overwrites the Warehouse figures with the item-level sums just
                                // computed, not with this row's own values.
                                xItem.Element("Warehouse").Element(BSP_FIELD_IN_STOCK).Value = double.Parse(xItem.Element(BSP_FIELD_IN_STOCK).Value.ToString()).ToString("0");
                                xItem.Element("Warehouse").Element(BSP_FIELD_COMMITTED).Value = double.Parse(xItem.Element(BSP_FIELD_COMMITTED).Value.ToString()).ToString("0");
                                xItem.Element("Warehouse").Element(BSP_FIELD_ORDERED).Value = double.Parse(xItem.Element(BSP_FIELD_ORDERED).Value.ToString()).ToString("0");
                                xItem.Element("Warehouse").Element("Available").Value = double.Parse(xItem.Element("Available").Value.ToString()).ToString("0");
                            }
                            else
                            {
                                // Without summing, each further row adds its own Warehouse child,
                                // so the same example gives two Warehouse elements with InStock 5
                                // and 7.
                                XElement xWarehouse = new XElement("Warehouse");
                                xWarehouse.Add(eItem.Element(BSP_FIELD_WHS_CODE));
                                xWarehouse.Add(eItem.Element("Location"));
                                xWarehouse.Add(eItem.Element(BSP_FIELD_IN_STOCK));
                                xWarehouse.Add(eItem.Element(BSP_FIELD_COMMITTED));
                                xWarehouse.Add(eItem.Element(BSP_FIELD_ORDERED));
                                xWarehouse.Add(eItem.Element("Available"));
                                xItem.Add(xWarehouse);
                            }

                        }
                        else
                        {
                            // For the first row of an item code, the warehouse code and location
                            // go only into Warehouse, and the four quantities go into both
                            // Warehouse and the item. Every other field, including ItemPrice and
                            // Total, goes only into the item. Adding a parented field copies it,
                            // which lets the same field appear in both places.
                            XElement temp = new XElement(XML_ITEM_ASN);
                            XElement xWarehouse = new XElement("Warehouse");
                            foreach (XElement field in eItem.Elements())
                            {
                                switch (field.Name.ToString())
                                {
                                    case BSP_FIELD_WHS_CODE:
                                    case "Location":
                                        xWarehouse.Add(field);
                                        break;
                                    case BSP_FIELD_IN_STOCK:
                                    case BSP_FIELD_COMMITTED:
                                    case BSP_FIELD_ORDERED:
                                    case "Available":
                                        xWarehouse.Add(field);
                                        temp.Add(field);
                                        break;
                                    default:
                                        temp.Add(field);
                                        break;
                                }
                            }

                            temp.Add(xWarehouse);
                            optimized.Add(temp);
                        }
                    }

                    itemsRoot = optimized;
                }
                else if (_sSumQty.Trim().ToUpper() == "TRUE")
                {
                    // The flat merge builds one item per code from the first row's fields. Later
                    // rows add their quantities, Available and Total, and their warehouse codes
                    // are joined with a comma and no space.
                    XElement merge = new XElement("Items");

                    foreach (XElement eItem in stock_availability_original.Elements())
                    {

                        XElement xItem = merge.Elements().Where(e => e.Element(BSP_FIELD_ITEM_CODE).Value.ToString() == eItem.Element(BSP_FIELD_ITEM_CODE).Value.ToString()).Select(e => e).FirstOrDefault();

                        if (xItem != null)
                        {
                            xItem.Element(BSP_FIELD_WHS_CODE).Value = xItem.Element(BSP_FIELD_WHS_CODE).Value.ToString() + "," + eItem.Element(BSP_FIELD_WHS_CODE).Value.ToString();

                            if (!string.IsNullOrEmpty(eItem.Element("Location").Value))
                            {
                                // Locations are deduplicated by a substring search on the trimmed
                                // new value. A location already contained in the merged text, such
                                // as A1 within A10, is not added again.
                                if (!string.IsNullOrEmpty(xItem.Element("Location").Value) && xItem.Element("Location").Value.ToString().IndexOf(eItem.Element("Location").Value.ToString().Trim()) == -1)
                                    xItem.Element("Location").Value = xItem.Element("Location").Value.ToString() + "," + eItem.Element("Location").Value.ToString();
                                else
                                {
                                    // This branch is reached when the merged location is empty or
                                    // already contains the new one. An empty merged value has no
                                    // match, so it takes the new location.
                                    if (xItem.Element("Location").Value.ToString().IndexOf(eItem.Element("Location").Value.ToString().Trim()) == -1)
                                        xItem.Element("Location").Value = eItem.Element("Location").Value.ToString();
                                }
                            }
                            xItem.Element(BSP_FIELD_IN_STOCK).Value = ((Double.Parse(xItem.Element(BSP_FIELD_IN_STOCK).Value.ToString()) + Double.Parse(eItem.Element(BSP_FIELD_IN_STOCK).Value.ToString()))).ToString("0");
                            xItem.Element(BSP_FIELD_COMMITTED).Value = ((Double.Parse(xItem.Element(BSP_FIELD_COMMITTED).Value.ToString()) + Double.Parse(eItem.Element(BSP_FIELD_COMMITTED).Value.ToString()))).ToString("0");
                            xItem.Element(BSP_FIELD_ORDERED).Value = ((Double.Parse(xItem.Element(BSP_FIELD_ORDERED).Value.ToString()) + Double.Parse(eItem.Element(BSP_FIELD_ORDERED).Value.ToString()))).ToString("0");
                            xItem.Element("Available").Value = ((Double.Parse(xItem.Element("Available").Value.ToString()) + Double.Parse(eItem.Element("Available").Value.ToString()))).ToString("0");
                            xItem.Element("Total").Value = ((Double.Parse(xItem.Element("Total").Value.ToString()) + Double.Parse(eItem.Element("Total").Value.ToString()))).ToString("0.00");
                        }
                        else
                        {
                            // eItem still belongs to the source list, so Add stores a copy, and
                            // later merges change only that copy.
                            merge.Add(eItem);
                        }
                    }

                    itemsRoot = merge;
                }
                #endregion

            }

            // These lists are filled only by the enrichment call below and otherwise stay null.
            List<XElement> xItemPricings = null;
            List<XElement> xBPCatalogNumbers = null;
            List<XElement> xItemUDFs = null;
            List<XElement> xItemBarCodes = null;
            List<XElement> xPriceLists = null;

            if (_bAdditionalItemAndPricingData)
            {
                // Passed by ref so the call can fill the lists and also replace itemsRoot. It runs
                // on whichever item list the aggregation section chose.
                GetAdditionalItemAndPricingData(ref itemsRoot, ref xItemPricings, ref xBPCatalogNumbers, ref xItemUDFs, ref xItemBarCodes, ref xPriceLists, null);
            }

            // Pairs each item with its enrichment rows by item code; a null or empty barcode,
            // catalogue or pricing list yields null. The queries are deferred and run while
            // itemImport is built. Each price list name is the first ListName whose ListNum equals
            // the pricing row's PriceList, and it becomes empty text when none matches.
            var items = itemsRoot.Elements().Select(item => new
            {
                item = item,
                udfs = xItemUDFs != null ? xItemUDFs.Where(udf => udf.Element(BSP_FIELD_ITEM_CODE).Value == item.Element(BSP_FIELD_ITEM_CODE).Value) : null,
                barcodes = (xItemBarCodes != null && xItemBarCodes.Count() > 0)
                    ? xItemBarCodes.Where(barcode => barcode.Element(BSP_FIELD_ITEM_CODE)?.Value == item.Element(BSP_FIELD_ITEM_CODE)?.Value)
                                   .Select(barcode => new { code = barcode.Element("BcdCode"), name = barcode.Element("BcdName") })
                    : null,
                bpcatalogs = (xBPCatalogNumbers?.Count() > 0)
                    ? xBPCatalogNumbers.Where(bpcatalog => bpcatalog.Element(BSP_FIELD_ITEM_CODE).Value == item.Element(BSP_FIELD_ITEM_CODE).Value)
                                       .Select(bpcatalog => new { cardcode = bpcatalog.Element(BSP_FIELD_CARD_CODE).Value, number = bpcatalog.Element("Substitute").Value })
                    : null,
                pricing_sets = (xItemPricings?.Count() > 0)
                    ? xItemPricings.Where(pricing_set => pricing_set.Element(BSP_FIELD_ITEM_CODE).Value == item.Element(BSP_FIELD_ITEM_CODE).Value)
                                   .Select(pricing_set => new
                                   {
                                       price = pricing_set.Element("Price").Value,
                                       price_list_number = pricing_set.Element("PriceList").Value,
                                       price_list_name = xPriceLists.Where(price_list => price_list.Element("ListNum").Value == pricing_set.Element("PriceList").Value)
                                                                    .Select(price_list => price_list.Element("ListName").Value)
                                                                    .Take(1)
                                   })
                    : null
            });

            // The XElement constructor ignores null content. With additional data off, the
            // BarCodes, BPCatalogNums and PriceLists containers are left out, and with it on they
            // appear even when empty. Only UDF fields whose names start with U_ are added, after
            // the item's own fields.
            XElement itemImport = new XElement(XML_ITEM_IMPORT,
                new XElement("AccountID", DOCUMENTTYPE_ALL),
                items.Select(item => new XElement(XML_ITEM_ASN,
                    item.item.Elements() != null ? item.item.Elements().Select(field => field) : null,
                    item.udfs?.Elements() != null ? item.udfs.Elements().Where(field => field.Name.ToString().StartsWith("U_")) : null,
                    _bAdditionalItemAndPricingData
                        ? new XElement("BarCodes", item.barcodes != null
                            ? item.barcodes.Select(barcode => new XElement("BarCode", new XElement(barcode.code), new XElement(barcode.name)))
                            : null)
                        : null,
                    _bAdditionalItemAndPricingData
                        ? new XElement("BPCatalogNums", item.bpcatalogs != null
                            ? item.bpcatalogs.Select(bpcatalog => new XElement("BPCatalogNum",
                                new XElement(BSP_FIELD_CARD_CODE, bpcatalog.cardcode),
                                new XElement("SubCatNum", bpcatalog.number)))
                            : null)
                        : null,
                    _bAdditionalItemAndPricingData
                        ? new XElement("PriceLists", item.pricing_sets != null
                            ? item.pricing_sets.Select(pricing_set => new XElement("PriceList",
                                new XElement("PriceListNo", pricing_set.price_list_number),
                                new XElement(FRAMEWORK_PARAM_PRICE_LIST_NAME, pricing_set.price_list_name),
                                new XElement("Price", pricing_set.price)))
                            : null)
                        : null)));

            // The import element is nested inside a root of the same name, and that root is what
            // the method returns.
            root.Add(itemImport);

            return root;
        }
    }
}
