using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Obdalia.Int.Platform.BSPPlugin;
using SAPbobsCOM;

namespace Obdalia.Int.Platform.BSPSAPB1
{
    public partial class BSPSAPB1 : BSPBasePlugin
    {
        /// <summary>
        /// An item row of the high-performance inventory report. The plain report passes one stock row and
        /// its warehouse: CreateItemSub's record of the item in that warehouse. With OPTIMIZEXML the item's
        /// stock rows come together: CreateItemNE's record of the item over them, with one Warehouse child
        /// per row. Prices, price list and selected warehouses are the ones BuildInventoryReportHighPerformance
        /// left in sPriceListName, sPriceListNumber, lstPriceData and lstWarehouseData.
        /// </summary>
        private XElement BuildITEM_WHS_ItemRow(ref XElement xImport, XElement item, IEnumerable<XElement> item_inventory_group, XElement xWarehouse, ref XElement xItemGroup, ref XElement xWeightsUOM, IEnumerable<XElement> item_barcode_group, IEnumerable<XElement> item_pricing_group, IEnumerable<XElement> item_bpcatalog_group, IEnumerable<XElement> udf_group, IEnumerable<XElement> item_specialprice_group, ref XElement xBPLocation)
        {
            List<XElement> lstLocationData = ResultRows(xBPLocation);
            if (_sOptimizeXml.Trim().ToUpper() == "TRUE")
            {
                return CreateItemOverWarehouses(item, item_inventory_group, item_barcode_group, item_bpcatalog_group, udf_group, item_pricing_group, item_specialprice_group,
                                                ResultRows(xItemGroup), ResultRows(xWeightsUOM), lstLocationData, true, false);
            }

            XElement inventory = item_inventory_group.First();
            dynamic record = CreateItemSub(item, WithLocation(inventory, xWarehouse, lstLocationData), xWarehouse, item_barcode_group, item_bpcatalog_group, udf_group, item_pricing_group, item_specialprice_group,
                                           ResultRows(xItemGroup), ResultRows(xWeightsUOM), lstPriceData, lstLocationData, sPriceListName, sPriceListNumber);
            return ItemRecordXml((object)record, (string)record.dropship_indicator, WarehouseFields((string)record.whsCode, string.Join(",", (IEnumerable<string>)record.location_code)));
        }

        /// <summary>
        /// The item row of the high-performance inventory report with SUMQTY: CreateItemNE's record of the item
        /// over its stock rows, in one warehouse part whose WhsCode and Location list the item's warehouses and
        /// their locations (a Warehouse child with OPTIMIZEXML).
        /// </summary>
        private XElement BuildITEM_WHS_ItemRow_SingleWarehouse(ref XElement xImport, XElement item, IEnumerable<XElement> item_inventory_group, XElement xWarehouse, ref XElement xItemGroup, ref XElement xWeightsUOM, IEnumerable<XElement> item_barcode_group, IEnumerable<XElement> item_pricing_group, IEnumerable<XElement> item_bpcatalog_group, IEnumerable<XElement> udf_group, IEnumerable<XElement> item_specialprice_group, ref XElement xBPLocation)
        {
            return CreateItemOverWarehouses(item, item_inventory_group, item_barcode_group, item_bpcatalog_group, udf_group, item_pricing_group, item_specialprice_group,
                                            ResultRows(xItemGroup), ResultRows(xWeightsUOM), ResultRows(xBPLocation), _sOptimizeXml.Trim().ToUpper() == "TRUE", true);
        }

        /// <summary>
        /// An item of the catalog: CreateItemNE's record of the item over its stock in the catalog's warehouses
        /// (lstWarehouseData), with one Warehouse child per warehouse. Where the inventory audit has a receipt
        /// cost for the item, the first (CalcPrice_group) and the last (LCalcPrice_group) are its last purchase
        /// and last evaluated price.
        /// </summary>
        private XElement CreateItem(XElement item, IEnumerable<XElement> item_inventory_group, IEnumerable<XElement> item_barcode_group, IEnumerable<XElement> item_bpcatalog_group, IEnumerable<XElement> item_pricing_group, IEnumerable<XElement> special_price_group, IEnumerable<XElement> CalcPrice_group, IEnumerable<XElement> LCalcPrice_group)
        {
            XElement item_row = new XElement(item);
            item_row.SetElementValue("LastPurPrc", CalcPrice_group.Select(p => p.Element("CalcPrice").Value).DefaultIfEmpty(item.Element("LastPurPrc").Value).First());
            item_row.SetElementValue("LstEvlPric", LCalcPrice_group.Select(p => p.Element("CalcPrice").Value).DefaultIfEmpty(item.Element("LstEvlPric").Value).First());

            return CreateItemOverWarehouses(item_row, item_inventory_group.Where(inventory => lstWarehouseData.Any(w => w.Element(BSP_FIELD_WHS_CODE).Value == inventory.Element(BSP_FIELD_WHS_CODE).Value)),
                                            item_barcode_group, item_bpcatalog_group, null, item_pricing_group, special_price_group,
                                            lstItemGroupData, new List<XElement>(), new List<XElement>(), true, false);
        }

        /// <summary>
        /// CreateItemNE's record of the item over the given stock rows (their warehouses, the locations of those
        /// warehouses) as an Item. Summed, the warehouse part is the WhsCode and Location lists, in a Warehouse
        /// child when bWarehouseChild; otherwise it is one Warehouse child per stock row (CreateItemSub).
        /// </summary>
        private XElement CreateItemOverWarehouses(XElement item, IEnumerable<XElement> item_inventory_group, IEnumerable<XElement> item_barcode_group, IEnumerable<XElement> item_bpcatalog_group, IEnumerable<XElement> udf_group, IEnumerable<XElement> item_pricing_group, IEnumerable<XElement> item_specialprice_group,
                                                  List<XElement> lstItemGroupData, List<XElement> lstWeightUomData, List<XElement> lstLocationData, bool bWarehouseChild, bool bSumQty)
        {
            List<XElement> lstStock = item_inventory_group.ToList();
            List<string> lstWarehouseCodes = lstStock.Select(inventory => inventory.Element(BSP_FIELD_WHS_CODE).Value).ToList();
            List<XElement> lstItemWarehouses = lstWarehouseData.Where(w => lstWarehouseCodes.Contains(w.Element(BSP_FIELD_WHS_CODE).Value)).ToList();
            List<XElement> lstItemLocations = lstLocationData.Where(l => lstItemWarehouses.Any(w => w.Element("Location").Value == l.Element("Code").Value)).ToList();

            dynamic record = CreateItemNE(item, lstStock, item_barcode_group, item_bpcatalog_group, udf_group, item_pricing_group, item_specialprice_group, lstWarehouseCodes,
                                          lstItemWarehouses, lstItemGroupData, lstWeightUomData, lstPriceData, lstItemLocations, sPriceListName, sPriceListNumber);
            string sDropShip = string.Join(",", (List<string>)record.dropship_indicator);

            if (bSumQty)
            {
                XElement[] xWarehouse = WarehouseFields((string)record.warehouse_codes, (string)record.location_codes);
                return ItemRecordXml((object)record, sDropShip, bWarehouseChild ? new XElement("Warehouse", xWarehouse, WarehouseStock((object)record)) : (object)xWarehouse);
            }

            return ItemRecordXml((object)record, sDropShip, lstStock.Select(inventory =>
            {
                XElement warehouse = lstItemWarehouses.First(w => w.Element(BSP_FIELD_WHS_CODE).Value == inventory.Element(BSP_FIELD_WHS_CODE).Value);
                dynamic stock = CreateItemSub(item, WithLocation(inventory, warehouse, lstLocationData), warehouse, null, null, null, null, null,
                                              lstItemGroupData, lstWeightUomData, lstPriceData, lstLocationData, sPriceListName, sPriceListNumber);
                return new XElement("Warehouse", WarehouseFields((string)stock.whsCode, string.Join(",", (IEnumerable<string>)stock.location_code)), WarehouseStock((object)stock));
            }).ToList());
        }

        /// <summary>
        /// Writes an item record of CreateItemNE or CreateItemSub as an Item with the names of BuildInventoryReport's
        /// rows: the item's own fields, its group, prices and units, the stock as whole numbers with Available = in
        /// stock - committed + ordered, ItemPrice from the price source and Total = ItemPrice x in stock, the
        /// warehouse part, then its U_ fields, barcodes, BP catalog numbers, price lists and special prices.
        /// </summary>
        private XElement ItemRecordXml(object record, string sDropShip, object xWarehouse)
        {
            dynamic item = record;
            decimal dOnHand = item.OnHand;
            decimal dPrice = Math.Round((decimal)item.amount, 2, MidpointRounding.AwayFromZero);
            IEnumerable<XElement> udfs = item.udf_group;
            IEnumerable<KeyValuePair<XElement, XElement>> barcodes = item.barcodes;
            IEnumerable<KeyValuePair<string, string>> bpCatalog = item.bpCatalog;
            IEnumerable<Tuple<string, string, IEnumerable<string>>> pricing = item.pricing;
            IEnumerable<Tuple<string, string, string, string, string>> specialpriced = item.specialpriced;

            return new XElement(XML_ITEM_ASN,
                (IEnumerable<XElement>)item.item,
                new XElement("ItemGroup", string.Join(",", (IEnumerable<string>)item.item_group)),
                new XElement("LastPurchasePrice", (string)item.last_purch_price),
                new XElement("LastEvaluatedPrice", (string)item.lstevlpric),
                new XElement("WeightUom", string.Join(",", (IEnumerable<string>)item.weight_unit)),
                new XElement("InventoryUom", (string)item.invntryUom),
                new XElement("DropShip", sDropShip),
                WarehouseStock(record),
                new XElement("ItemPrice", dPrice.ToString("0.00")),
                new XElement("Total", (dPrice * dOnHand).ToString("0.00")),
                xWarehouse,
                udfs?.Elements().Where(field => field.Name.ToString().StartsWith("U_")),
                barcodes != null || _bAdditionalItemAndPricingData
                    ? new XElement("BarCodes", barcodes?.Select(barcode => new XElement("BarCode", new XElement(barcode.Key), new XElement(barcode.Value))))
                    : null,
                _bAdditionalItemAndPricingData
                    ? new XElement("BPCatalogNums", bpCatalog?.Select(bpcatalog => new XElement("BPCatalogNum",
                        new XElement(BSP_FIELD_CARD_CODE, bpcatalog.Key),
                        new XElement("SubCatNum", bpcatalog.Value))))
                    : null,
                _bAdditionalItemAndPricingData
                    ? new XElement("PriceLists", pricing?.Select(pricing_set => new XElement("PriceList",
                        new XElement("PriceListNo", pricing_set.Item2),
                        new XElement(FRAMEWORK_PARAM_PRICE_LIST_NAME, pricing_set.Item3),
                        new XElement("Price", pricing_set.Item1))))
                    : null,
                specialpriced != null
                    ? new XElement("SpecialPrices", specialpriced.Select(specialprice => new XElement("SpecialPrice",
                        new XElement(BSP_FIELD_CARD_CODE, specialprice.Item1),
                        new XElement("Price", specialprice.Item2),
                        new XElement("Currency", specialprice.Item3),
                        new XElement("Discount", specialprice.Item4),
                        new XElement("DiscountedPrice", specialprice.Item5))))
                    : null);
        }

        private XElement[] WarehouseFields(string sWhsCode, string sLocation)
        {
            return new[] { new XElement(BSP_FIELD_WHS_CODE, sWhsCode), new XElement("Location", sLocation) };
        }

        /// <summary>The stock of a record as whole numbers, with Available = in stock - committed + ordered.</summary>
        private XElement[] WarehouseStock(object record)
        {
            dynamic item = record;
            decimal dOnHand = item.OnHand, dCommited = item.Commited, dOnOrder = item.OnOrder;
            return new[]
            {
                new XElement(BSP_FIELD_IN_STOCK, dOnHand.ToString("0")),
                new XElement(BSP_FIELD_COMMITTED, dCommited.ToString("0")),
                new XElement(BSP_FIELD_ORDERED, dOnOrder.ToString("0")),
                new XElement("Available", (dOnHand - dCommited + dOnOrder).ToString("0"))
            };
        }

        /// <summary>The stock row with the name of its warehouse's location, which CreateItemSub reads as the row's Location.</summary>
        private XElement WithLocation(XElement inventory, XElement warehouse, List<XElement> lstLocationData)
        {
            XElement row = new XElement(inventory);
            row.Add(new XElement(BSP_FIELD_ITEM_PICKING_BIN,
                lstLocationData.Where(l => l.Element("Code").Value == warehouse?.Element("Location")?.Value).Select(l => l.Element("Location").Value).FirstOrDefault()));
            return row;
        }
    }
}
