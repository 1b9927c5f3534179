/*
 * Turns the XML rows read for one item into anonymous objects that carry its fields, stock,
 * prices, barcodes, catalog entries and user fields. CreateItemNE gives one object per item,
 * summing stock over all the item's inventory rows and joining its warehouse and location codes.
 * CreateItemSub gives one object per item and warehouse, built from a single inventory row. Both
 * look up names in the passed group, weight-unit and price data and in the class's xPriceLists,
 * and choose the item's amount by the same price-source rule. Many parts are returned as deferred
 * LINQ queries that run only when the result is read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Xml.Linq;
using SAPbobsCOM;
using Obdalia.Int.Platform.BSPPlugin;
using Obdalia.Pub.Utils;
using File = System.IO.File;

namespace Obdalia.Int.Platform.BSPSAPB1
{
    public partial class BSPSAPB1 : BSPBasePlugin
    {
        /// <summary>
        /// Builds the item-level object, with stock totals over every row of item_inventory_group.
        /// The inventory, warehouse, location and special-price rows are taken as given for this
        /// item. Only the price, UDF, barcode, catalog and pricing rows are matched on the item
        /// code here.
        /// </summary>
        private object CreateItemNE(
            XElement item_row, IEnumerable<XElement> item_inventory_group,
            IEnumerable<XElement> item_barcode_group, IEnumerable<XElement> item_bpcatalog_group,
            IEnumerable<XElement> udf_data, IEnumerable<XElement> item_pricing_group,
            IEnumerable<XElement> special_price_group, List<string> lstWarehouseCodes,
            List<XElement> lstWarehouseData, List<XElement> lstItemGroupData, List<XElement> lstWeightUomData,
            List<XElement> lstPriceData, List<XElement> lstLocationData, string sPriceListName,
            string sPriceListNumber)
        {
            // Keeps only the child elements whose names are listed in lstItemFields, as a deferred
            // query. The result is null when the row has no children, so readers must handle both
            // null and an empty sequence.
            var item = item_row.Elements() != null && item_row.Elements().Count() > 0 ? item_row.Elements().Where(field => { return this.lstItemFields.Contains(field.Name.ToString()); }).AsEnumerable() : null;

            // Empty price strings become "0" only in these returned strings; the amount branches
            // below parse the raw element values.
            var last_purch_price = !string.IsNullOrEmpty(item_row.Element("LastPurPrc").Value) ? item_row.Element("LastPurPrc").Value : "0";
            var lstevlpric = !string.IsNullOrEmpty(item_row.Element("LstEvlPric").Value) ? item_row.Element("LstEvlPric").Value : "0";
            var invntryUom = !string.IsNullOrEmpty(item_row.Element("InvntryUom").Value) ? item_row.Element("InvntryUom").Value : string.Empty;
            // Example: codes "01" and "02" give "01,02", and an empty list gives an empty string.
            var warehouse_codes = string.Join(",", lstWarehouseCodes);
            var location_codes = string.Join(",", lstLocationData.Select(lc => lc.Element("Location").Value).ToList());
            // Distinct DropShip flags of all warehouse rows. Flags Y, N, Y give [Y, N], and no
            // warehouse rows give [N].
            var dropship_indicator = lstWarehouseData.Select(warehouse => { return warehouse.Element("DropShip").Value; }).DefaultIfEmpty("N").Distinct().ToList();

            // Group name for the item's group code, as a deferred query over lstItemGroupData.
            // With no match, the sequence holds one empty string rather than being empty.
            var item_group = lstItemGroupData.Where(groupSet =>
            {
                return groupSet.Element("ItmsGrpCod").Value ==
                       item_row.Element("ItmsGrpCod").Value;
            }).Select(groupSet =>
            {
                return groupSet.Element("ItmsGrpNam").Value;
            }).DefaultIfEmpty(string.Empty);

            // Display text of the unit whose code equals the item's BWght1Unit, with the same
            // single-empty-string fallback as the group name.
            var weight_unit = lstWeightUomData.Where(unit =>
            {
                return unit.Element("UnitCode").Value ==
                       item_row.Element("BWght1Unit").Value;
            }).Select(unit =>
            {
                return unit.Element("UnitDisply").Value;
            }).DefaultIfEmpty(string.Empty);

            // Sum runs the query at once. Inventory rows with OnHand 5 and 3.5 give 8.5, and no
            // rows give 0 through DefaultIfEmpty. decimal.Parse uses the current culture, so each
            // value must be a number in that format.
            var OnHand = item_inventory_group.Select(inventory =>
            {
                return decimal.Parse(inventory.Element("OnHand").Value);
            }).DefaultIfEmpty(Decimal.Zero).Sum();

            // Committed quantities are summed by the same rule as OnHand.
            var Commited = item_inventory_group.Select(inventory =>
            {
                return decimal.Parse(inventory.Element("IsCommited").Value);
            }).DefaultIfEmpty(Decimal.Zero).Sum();

            // Ordered quantities are summed by the same rule as OnHand.
            var OnOrder = item_inventory_group.Select(inventory =>
            {
                return decimal.Parse(inventory.Element("OnOrder").Value);
            }).DefaultIfEmpty(Decimal.Zero).Sum();

            decimal amount;
            // The price-list name selects the price source. The two constants take the item's own
            // last purchase or last evaluated price, and any other name is looked up by
            // sPriceListNumber in lstPriceData.
            if (sPriceListName == PRICE_SOURCE_LAST_PURCHASE)
            {
                amount =
                    decimal.Parse(item_row.Element("LastPurPrc")
                        .Value);
            }
            else if (sPriceListName == PRICE_SOURCE_LAST_EVALUATED)
            {
                amount =
                    decimal.Parse(item_row.Element("LstEvlPric")
                        .Value);
            }
            else
            {
                // With no price data at all, the amount is zero and sPriceListNumber is not used.
                if (lstPriceData == null || lstPriceData.Count() <= 0)
                {
                    amount = 0;
                }
                else
                {
                    // The price of the first row for both the item code and sPriceListNumber; an
                    // item with no price in the list is priced at zero.
                    amount = decimal.Parse(
                       lstPriceData.Where(price =>
                       {
                           // Example: rows for this item with list 1 at 10 and list 2 at 12, and
                           // sPriceListNumber 2, give an amount of 12.
                           return price.Element(BSP_FIELD_ITEM_CODE).Value ==
                                       item_row
                                           .Element(BSP_FIELD_ITEM_CODE)?.Value &&
                                       price.Element("PriceList").Value ==
                                       sPriceListNumber;
                       }).Select(price => { return price.Element("Price").Value; }).FirstOrDefault() ?? "0");
                }
            }

            // Deferred filter of the user-field rows to this item's code. The result is null, not
            // empty, when no UDF data was passed.
            var udf_group = udf_data != null
                ? udf_data.Where(udf =>
                {
                    return udf.Element(BSP_FIELD_ITEM_CODE).Value ==
                           item_row.Element(BSP_FIELD_ITEM_CODE).Value;
                })
                : null;

            IEnumerable<KeyValuePair<XElement, XElement>> barcodes;
            // A null or empty barcode group gives null. Count() walks the group once here, and the
            // filter below walks it again each time the result is read.
            if (item_barcode_group == null ||
                item_barcode_group.Count() <= 0)
            {
                barcodes = null;
            }
            else
            {
                barcodes = item_barcode_group.Where(barcode =>
                {
                    // Barcode rows carry the item code under BSP_FIELD_ITEM_BRCD_CODE, not
                    // BSP_FIELD_ITEM_CODE.
                    return barcode.Element(BSP_FIELD_ITEM_BRCD_CODE).Value ==
                           item_row.Element(BSP_FIELD_ITEM_CODE).Value;
                }).Select(barcode =>
                {
                    // The pairs hold the BcdCode and BcdName elements themselves, which are null
                    // where a row lacks them.
                    return new KeyValuePair<XElement, XElement>(barcode.Element("BcdCode"),
                        barcode.Element("BcdName"));
                });
            }

            IEnumerable<KeyValuePair<string, string>> bpCatalog;
            // Null when there are no catalog rows. Otherwise each matching row becomes a pair of
            // its card code and its Substitute value.
            if (item_bpcatalog_group == null ||
                item_bpcatalog_group.Count() <= 0)
            {
                bpCatalog = null;
            }
            else
            {
                bpCatalog = item_bpcatalog_group.Where(bpcatalog =>
                {
                    // The catalog rows are matched to the item on the item code.
                    return bpcatalog.Element(BSP_FIELD_ITEM_CODE).Value ==
                           item_row.Element(BSP_FIELD_ITEM_CODE).Value;
                }).Select(bpcatalog =>
                {
                    return new KeyValuePair<string, string>(
                        bpcatalog.Element(BSP_FIELD_CARD_CODE).Value,
                        bpcatalog.Element("Substitute").Value);
                });
            }

            IEnumerable<Tuple<string, string, IEnumerable<string>>> pricing;
            // Each matching pricing row becomes (price, price list number, list name). The name is
            // at most one ListName from xPriceLists with the same ListNum, and it is empty when no
            // list matches. Example: a row with Price 9.5 and PriceList 3 gives (9.5, 3, [name of
            // list 3]).
            if (item_pricing_group == null || item_pricing_group.Count() <= 0)
            {
                pricing = null;
            }
            else
            {
                pricing = item_pricing_group.Where(pricing_set => pricing_set.Element(BSP_FIELD_ITEM_CODE).Value ==
                                                                       item_row.Element(
                                                                               BSP_FIELD_ITEM_CODE)
                                                                           ?.Value)
                    .Select(pricing_set =>
                        new Tuple<string, string, IEnumerable<string>>(
                        pricing_set.Element("Price").Value,
                        pricing_set.Element("PriceList").Value,
                        (from price_list in xPriceLists
                        where price_list.Element("ListNum").Value == pricing_set.Element("PriceList").Value
                        select price_list.Element("ListName").Value).Take(1)));
            }
            IEnumerable<Tuple<string, string, string, string, string>> specialpriced;

            // Every special-price row is taken with no item-code match, as (card code, price,
            // currency, discount, discounted price).
            if (special_price_group == null || special_price_group.Count() <= 0)
            {
                specialpriced = null;
            } else
            {
                specialpriced = special_price_group
                    .Select(specialprice_set =>
                        new Tuple<string,
                            string, string, string, string>(specialprice_set.Element(BSP_FIELD_CARD_CODE).Value,
                            specialprice_set.Element("Price").Value,
                            specialprice_set.Element("Currency").Value,
                            specialprice_set.Element("Discount").Value,
                            specialprice_set.Element("DiscountedPrice").Value));
            }

            // The property names of this anonymous object come from the local variable names, so
            // renaming a local renames the output field. Because the declared return type is
            // object, callers read the values through reflection, dynamic binding or a serializer.
            return new
            {
                item, last_purch_price,
                lstevlpric,
                invntryUom,
                warehouse_codes,
                location_codes,
                dropship_indicator, item_group, weight_unit,
                OnHand,
                Commited,
                OnOrder, amount, udf_group, barcodes,
                bpCatalog,
                pricing, specialpriced
            };
        }

        /// <summary>
        /// Builds the object for one item in one warehouse. The inventory row gives that
        /// warehouse's code and quantities, the warehouse row gives its DropShip flag, and the
        /// inventory's picking bin chooses its location. Name lookups, the amount and the barcode,
        /// catalog, pricing and special-price parts follow the same rules as in CreateItemNE.
        /// </summary>
        private object CreateItemSub(XElement item_row, XElement inventory, XElement warehouse,
            IEnumerable<XElement> item_barcode_group, IEnumerable<XElement> item_bpcatalog_group,
            IEnumerable<XElement> udf_data, IEnumerable<XElement> item_pricing_group,
            IEnumerable<XElement> special_price_group,
            List<XElement> lstItemGroupData, List<XElement> lstWeightUomData,
            List<XElement> lstPriceData, List<XElement> lstLocationData,
            string sPriceListName, string sPriceListNumber)
        {
            // The item code is read without a null check, so item_row must have that element.
            var itemCode =
                item_row.Element(BSP_FIELD_ITEM_CODE).Value;
                
            // Unlike in CreateItemNE, an item row with no children gives an empty sequence, not
            // null.
            var item = item_row.Elements().Where(field => { return this.lstItemFields.Contains(field.Name.ToString()); }).AsEnumerable();

            var whsCode = inventory.Element(BSP_FIELD_WHS_CODE).Value;

            // Empty quantities count as zero: OnHand "" gives 0 and "4" gives 4.
            var OnHand = !string.IsNullOrEmpty(inventory.Element("OnHand").Value) ? decimal.Parse(inventory.Element("OnHand").Value) : Decimal.Zero;
            var Commited = !string.IsNullOrEmpty(inventory.Element("IsCommited").Value) ? decimal.Parse(inventory.Element("IsCommited").Value) : Decimal.Zero;
            var OnOrder = !string.IsNullOrEmpty(inventory.Element("OnOrder").Value) ? decimal.Parse(inventory.Element("OnOrder").Value) : Decimal.Zero;

            var last_purch_price = !string.IsNullOrEmpty(item_row.Element("LastPurPrc").Value) ? item_row.Element("LastPurPrc").Value : "0";
            var lstevlpric = !string.IsNullOrEmpty(item_row.Element("LstEvlPric").Value) ? item_row.Element("LstEvlPric").Value : "0";
            var invntryUom = !string.IsNullOrEmpty(item_row.Element("InvntryUom").Value) ? item_row.Element("InvntryUom").Value : string.Empty;

            var item_group = lstItemGroupData.Where(groupSet =>
            {
                return groupSet.Element("ItmsGrpCod").Value ==
                       item_row.Element("ItmsGrpCod").Value;
            }).Select(groupSet =>
            {
                return groupSet.Element("ItmsGrpNam").Value;
            }).DefaultIfEmpty(string.Empty);

            var weight_unit = lstWeightUomData.Where(unit =>
            {
                return unit.Element("UnitCode").Value ==
                       item_row.Element("BWght1Unit").Value;
            }).Select(unit =>
            {
                return unit.Element("UnitDisply").Value;
            }).DefaultIfEmpty(string.Empty);

            decimal amount;
            // The price source is chosen as in CreateItemNE. The raw LastPurPrc or LstEvlPric
            // value is parsed, not the "0"-defaulted string above.
            if (sPriceListName == PRICE_SOURCE_LAST_PURCHASE)
            {
                amount =
                    decimal.Parse(item_row.Element("LastPurPrc")
                        .Value);
            }
            else if (sPriceListName == PRICE_SOURCE_LAST_EVALUATED)
            {
                amount =
                    decimal.Parse(item_row.Element("LstEvlPric")
                        .Value);
            }
            else
            {
                if (lstPriceData == null || lstPriceData.Count() <= 0)
                {
                    amount = 0;
                }
                else
                {
                    // As in CreateItemNE, an item with no price in the list is priced at zero.
                    amount = decimal.Parse(
                       lstPriceData.Where(price =>
                       {
                           return price.Element(BSP_FIELD_ITEM_CODE).Value ==
                                       item_row
                                           .Element(BSP_FIELD_ITEM_CODE)?.Value &&
                                       price.Element("PriceList").Value ==
                                       sPriceListNumber;
                       }).Select(price => { return price.Element("Price").Value; }).FirstOrDefault() ?? "0");
                }

            }
            // Matches the inventory row's picking bin to a Location value and yields that same
            // value. A bin absent from lstLocationData, or a missing bin element, gives one empty
            // string.
            var location_code = lstLocationData.Where(location =>
            {
                return location.Element("Location").Value == inventory.Element(BSP_FIELD_ITEM_PICKING_BIN)?.Value;
            }).Select(location =>
            {
                return location.Element("Location").Value;
            }).DefaultIfEmpty(string.Empty);

            var udf_group = udf_data != null
                ? udf_data.Where(udf =>
                {
                    return udf.Element(BSP_FIELD_ITEM_CODE).Value ==
                           item_row.Element(BSP_FIELD_ITEM_CODE).Value;
                })
                : null;

            // This is a single flag from this warehouse row, not the distinct list that
            // CreateItemNE returns.
            var dropship_indicator = warehouse.Element("DropShip").Value;
            
            // Barcodes are matched on BSP_FIELD_ITEM_BRCD_CODE and are null for a null or empty
            // group, as in CreateItemNE.
            IEnumerable<KeyValuePair<XElement, XElement>> barcodes;
            if (item_barcode_group == null ||
                item_barcode_group.Count() <= 0)
            {
                barcodes = null;
            }
            else
            {
                barcodes = item_barcode_group.Where(barcode =>
                {
                    return barcode.Element(BSP_FIELD_ITEM_BRCD_CODE).Value ==
                           item_row.Element(BSP_FIELD_ITEM_CODE).Value;
                }).Select(barcode =>
                {
                    return new KeyValuePair<XElement, XElement>(barcode.Element("BcdCode"),
                        barcode.Element("BcdName"));
                });
            }

            IEnumerable<KeyValuePair<string, string>> bpCatalog;
            if (item_bpcatalog_group == null ||
                item_bpcatalog_group.Count() <= 0)
            {
                bpCatalog = null;
            }
            else
            {
                bpCatalog = item_bpcatalog_group.Where(bpcatalog =>
                {
                    return bpcatalog.Element(BSP_FIELD_ITEM_CODE).Value ==
                           item_row.Element(BSP_FIELD_ITEM_CODE).Value;
                }).Select(bpcatalog =>
                {
                    return new KeyValuePair<string, string>(
                        bpcatalog.Element(BSP_FIELD_CARD_CODE).Value,
                        bpcatalog.Element("Substitute").Value);
                });
            }

            IEnumerable<Tuple<string, string, IEnumerable<string>>> pricing;
            // Each pricing tuple carries its price, its list number and at most one matching list
            // name from xPriceLists.
            if (item_pricing_group == null || item_pricing_group.Count() <= 0)
            {
                pricing = null;
            }
            else
            {
                pricing = item_pricing_group.Where(pricing_set => pricing_set.Element(BSP_FIELD_ITEM_CODE).Value ==
                                                                       item_row.Element(
                                                                               BSP_FIELD_ITEM_CODE)
                                                                           ?.Value)
                    .Select(pricing_set =>
                        new Tuple<string, string, IEnumerable<string>>(
                        pricing_set.Element("Price").Value,
                        pricing_set.Element("PriceList").Value,
                        (from price_list in xPriceLists
                        where price_list.Element("ListNum").Value == pricing_set.Element("PriceList").Value
                        select price_list.Element("ListName").Value).Take(1)));
            }

            IEnumerable<Tuple<string, string, string, string, string>> specialpriced;

            // As in CreateItemNE, special-price rows are not matched on the item code.
            if (special_price_group == null || special_price_group.Count() <= 0)
            {
                specialpriced = null;
            }
            else
            {
                specialpriced = special_price_group
                    .Select(specialprice_set =>
                        new Tuple<string,
                            string, string, string, string>(specialprice_set.Element(BSP_FIELD_CARD_CODE).Value,
                            specialprice_set.Element("Price").Value,
                            specialprice_set.Element("Currency").Value,
                            specialprice_set.Element("Discount").Value,
                            specialprice_set.Element("DiscountedPrice").Value));
            }
            // The same projection rule as in CreateItemNE applies. This object adds itemCode and
            // whsCode, and has location_code where the item-level object has location_codes and
            // warehouse_codes.
            return new
            {
                itemCode, item,
                whsCode, OnHand, Commited, OnOrder,
                last_purch_price, lstevlpric, invntryUom, item_group, weight_unit, amount, dropship_indicator, location_code, udf_group, barcodes,
                bpCatalog,
                pricing,
                specialpriced
            };
        }
    }
}
