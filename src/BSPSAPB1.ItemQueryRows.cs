/*
 * Converts one dynamic item record from an item query into an XML element named by XML_ITEM_ASN,
 * in two variants: one for holding-style rows whose unit-of-weight, drop-ship, warehouse and
 * location values arrive as sequences or aggregates, and one for regular rows that carry single
 * values. Both variants copy the row's prepared field elements, add computed Available and Total
 * values, keep only user-defined fields whose names start with "U_", and append optional sections.
 * The instance flags _bAdditionalItemAndPricingData and _bPullSpecialPrice control those sections,
 * so both methods depend on the flags being set before rows are processed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;

using SAPbobsCOM;

using Obdalia.Int.Platform.BSPPlugin;

namespace Obdalia.Int.Platform.BSPSAPB1
{
    public partial class BSPSAPB1 : BSPBasePlugin
    {
        #region ItemQuery functions

        /// <summary>
        /// Builds the holding variant from a dynamic row. WeightUom and DropShip take only the
        /// first value of their string sequences, and an empty sequence gives an empty element.
        /// Joining the one-value array returns that value, or an empty string when it is null.
        /// Warehouse and location come from the plural members warehouseCodes and locationNames.
        /// Available is inStock + ordered - commited, so inStock 10, ordered 5 and commited 3 give
        /// "12". Total is inStock * price, so 10 at 2.5 gives "25.00". Because members are bound at
        /// run time, a missing member fails only when this runs.
        /// </summary>
        private XElement ProcessItemQueryRow_Holding(dynamic item)
        {
            // The child order in this array is the order of the XML output. Null entries are
            // skipped by XElement, so a disabled flag or missing udfs leaves that part out
            // entirely. When a flag is on but its list is null, an empty wrapper element such as
            // BarCodes or SpecialPrices is still written. The "0" format rounds the stock counts
            // to whole numbers.
            return new XElement(XML_ITEM_ASN, new object[]{
                from @field in (IEnumerable<XElement>)item.fields
                select @field,
                new XElement("LastPurchasePrice", item.lastPurchasePrice),
                new XElement("LastEvaluatedPrice", item.lastEvaluatedPrice),
                new XElement("ItemPrice", item.price.ToString("0.00")),
                new XElement("WeightUom", ((IEnumerable<string>)item.weightUom).FirstOrDefault()),
                new XElement("InventoryUom", item.inventoryUom),
                new XElement(BSP_FIELD_IN_STOCK, item.inStock.ToString("0")),
                new XElement(BSP_FIELD_COMMITTED, item.commited.ToString("0")),
                new XElement(BSP_FIELD_ORDERED, item.ordered.ToString("0")),
                new XElement("Available", (item.inStock + item.ordered - item.commited).ToString("0")),
                new XElement("Total", (item.inStock * item.price).ToString("0.00")),
                new XElement("ItemGroup", item.groupName),
                new XElement("DropShip", String.Join(",", new string[]{((IEnumerable<string>)item.dropship).FirstOrDefault()})),
                new XElement(BSP_FIELD_WHS_CODE, item.warehouseCodes),
                new XElement("Location", item.locationNames),
                (item.udfs == null) ? null : ((IEnumerable<XElement>)item.udfs).Elements().Where(field => field.Name.ToString().StartsWith("U_")),
                (_bAdditionalItemAndPricingData) ? new XElement("BarCodes", (item.barcodes == null ) ? null : 
                    from barcode in (IEnumerable<dynamic>)item.barcodes select
                        new XElement("BarCode", new object[]{
                            new XElement(barcode.code),
                            new XElement(barcode.name)
                        }
                    )
                ) : null,
                (_bAdditionalItemAndPricingData) ? new XElement("BPCatalogNums", (item.bpcatalogs == null ) ? null : 
                    from bpcatalog in (IEnumerable<dynamic>)item.bpcatalogs select
                        new XElement("BPCatalogNum", new object[]{
                            new XElement(BSP_FIELD_CARD_CODE, bpcatalog.cardcode),
                            new XElement("SubCatNum", bpcatalog.number)
                        }
                    )
                ) : null,
                (_bAdditionalItemAndPricingData) ? new XElement("PriceLists", (item.pricing_sets == null ) ? null : 
                    from pricing_set in (IEnumerable<dynamic>)item.pricing_sets select
                        new XElement("PriceList", new object[]{
                            new XElement("PriceListNo", pricing_set.price_list_number),
                            new XElement(FRAMEWORK_PARAM_PRICE_LIST_NAME, pricing_set.price_list_name),
                            new XElement("Price", pricing_set.price)
                        }
                    )
                ) : null,
                (_bPullSpecialPrice) ? new XElement("SpecialPrices", (item.specialprice_sets == null ) ? null : 
                    from specialprice_set in (IEnumerable<dynamic>)item.specialprice_sets select
                        new XElement("SpecialPrice", new object[]{
                            new XElement(BSP_FIELD_CARD_CODE, specialprice_set.cardcode),
                            new XElement("Price", specialprice_set.price),
                            new XElement("Currency", specialprice_set.currency),
                            new XElement("Discount", specialprice_set.discount),
                            new XElement("DiscountedPrice", specialprice_set.discountedprice)
                        }
                    )
                ) : null
            });
        }

        /// <summary>
        /// Builds the regular variant from a dynamic row. WeightUom, DropShip, warehouseCode and
        /// locationName are written as they are, without taking a first element or joining.
        /// Available and Total use the same arithmetic as the holding variant, so price 1.999 with
        /// inStock 3 gives ItemPrice "2.00" and Total "6.00" (from 5.997). The optional barcode,
        /// catalog-number, price-list and special-price sections are built the same way in both
        /// variants and read the same flags.
        /// </summary>
        private XElement ProcessItemQueryRow_Regular(dynamic item)
        {
            // The output order differs from the holding variant: ItemGroup comes right after the
            // last-price elements, and the warehouse code comes before the stock counts. Consumers
            // that depend on element order see different sequences from the two methods. The UDF
            // filter takes the child elements of each udfs element, so only nested elements named
            // "U_..." are copied.
            return new XElement(XML_ITEM_ASN, new object[]{
                from @field in (IEnumerable<XElement>)item.fields
                select @field,
                new XElement("LastPurchasePrice", item.lastPurchasePrice),
                new XElement("LastEvaluatedPrice", item.lastEvaluatedPrice),
                new XElement("ItemGroup", item.groupName),
                new XElement("InventoryUom", item.inventoryUom),
                new XElement("ItemPrice", item.price.ToString("0.00")),
                new XElement("WeightUom", item.weightUom),
                new XElement(BSP_FIELD_WHS_CODE, item.warehouseCode),
                new XElement(BSP_FIELD_IN_STOCK, item.inStock.ToString("0")),
                new XElement(BSP_FIELD_COMMITTED, item.commited.ToString("0")),
                new XElement(BSP_FIELD_ORDERED, item.ordered.ToString("0")),
                new XElement("Available", (item.inStock + item.ordered - item.commited).ToString("0")),
                new XElement("Total", (item.inStock * item.price).ToString("0.00")),
                new XElement("DropShip", item.dropship),
                new XElement("Location", item.locationName),
                (item.udfs == null) ? null : ((IEnumerable<XElement>)item.udfs).Elements().Where(field => field.Name.ToString().StartsWith("U_")),
                (_bAdditionalItemAndPricingData) ? new XElement("BarCodes", (item.barcodes == null ) ? null : 
                    from barcode in (IEnumerable<dynamic>)item.barcodes select
                        new XElement("BarCode", new object[]{
                            new XElement(barcode.code),
                            new XElement(barcode.name)
                        }
                    )
                ) : null,
                (_bAdditionalItemAndPricingData) ? new XElement("BPCatalogNums", (item.bpcatalogs == null ) ? null : 
                    from bpcatalog in (IEnumerable<dynamic>)item.bpcatalogs select
                        new XElement("BPCatalogNum", new object[]{
                            new XElement(BSP_FIELD_CARD_CODE, bpcatalog.cardcode),
                            new XElement("SubCatNum", bpcatalog.number)
                        }
                    )
                ) : null,
                (_bAdditionalItemAndPricingData) ? new XElement("PriceLists", (item.pricing_sets == null ) ? null : 
                    from pricing_set in (IEnumerable<dynamic>)item.pricing_sets select
                        new XElement("PriceList", new object[]{
                            new XElement("PriceListNo", pricing_set.price_list_number),
                            new XElement(FRAMEWORK_PARAM_PRICE_LIST_NAME, pricing_set.price_list_name),
                            new XElement("Price", pricing_set.price)
                        }
                    )
                ) : null,
                (_bPullSpecialPrice) ? new XElement("SpecialPrices", (item.specialprice_sets == null ) ? null : 
                    from specialprice_set in (IEnumerable<dynamic>)item.specialprice_sets select
                        new XElement("SpecialPrice", new object[]{
                            new XElement(BSP_FIELD_CARD_CODE, specialprice_set.cardcode),
                            new XElement("Price", specialprice_set.price),
                            new XElement("Currency", specialprice_set.currency),
                            new XElement("Discount", specialprice_set.discount),
                            new XElement("DiscountedPrice", specialprice_set.discountedprice)
                        }
                    )
                ) : null
            });
        }

        #endregion
    }
}
