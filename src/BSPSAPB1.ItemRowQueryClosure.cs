/*
 * Builds one item's output record from XML rows. It reads the item element and its inventory rows
 * out of the nested `item` argument and matches them by item code, group code, weight unit and
 * warehouse code against lookup lists that are read by name from outside the method. It returns
 * seventeen values in one positional tuple. Many of the returned sequences are deferred LINQ
 * queries. They run only when the caller enumerates them, and then they read the lookup lists as
 * they stand at that moment.
 */
using System;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;

using Obdalia.Pub.Utils;
using SAPbobsCOM;
using Obdalia.Int.Platform.BSPPlugin;

namespace Obdalia.Int.Platform.BSPSAPB1 {
  public partial class BSPSAPB1 : BSPBasePlugin {
    private sealed partial class cj {
      /// <summary>
      /// The constructor of the returned tuple is positional, so callers read each value by its
      /// slot. Reordering the locals in the return statement silently changes what every consumer
      /// receives.
      /// </summary>
      internal aa<
        IEnumerable<XElement>,
        string,
        string,
        string,
        List<string>,
        IEnumerable<string>,
        IEnumerable<string>,
        decimal,
        decimal,
        decimal,
        decimal,
        IEnumerable<ah<string, IEnumerable<decimal>, IEnumerable<decimal>, IEnumerable<decimal>, IEnumerable<string>>>,
        IEnumerable<XElement>,
        IEnumerable<ac<XElement, XElement>>,
        IEnumerable<ad<string, string>>,
        IEnumerable<ae<string, string, IEnumerable<string>>>,
        IEnumerable<af<string, string, string, string, string>>
      > SelectItemData(z<y<q<o<j<XElement, IEnumerable<XElement>>, IEnumerable<XElement>>, IEnumerable<XElement>>, IEnumerable<XElement>>, IEnumerable<XElement>> item, IEnumerable<XElement> special_price_group) {
        //lamda.item.activity.Entry

        IEnumerable<XElement> item_field_group = item.jd().ja().ix().iu().item.Elements() is IEnumerable<XElement> && item.jd().ja().ix().iu().item.Elements().Count() > 0 ? item.jd().ja().ix().iu().item.Elements().Where((field) => awr.awi.lstItemFields.Contains(field.Name.ToString())) : null;
        // This checks the element text rather than parsing it, so an empty LastPurPrc becomes the
        // string "0". The element's text is copied as it is, without being parsed.
        string last_purchase_price = string.IsNullOrEmpty(item.jd().ja().ix().iu().item.Element("LastPurPrc").Value) == false ? item.jd().ja().ix().iu().item.Element("LastPurPrc").Value : "0";
        // Same rule as the line above: an empty LstEvlPric becomes "0".
        string last_evaluated_price = string.IsNullOrEmpty(item.jd().ja().ix().iu().item.Element("LstEvlPric").Value) == false ? item.jd().ja().ix().iu().item.Element("LstEvlPric").Value : "0";
        // An empty inventory unit stays empty instead of falling back to "0".
        string invntry_uom = string.IsNullOrEmpty(item.jd().ja().ix().iu().item.Element("InvntryUom").Value) == false ? item.jd().ja().ix().iu().item.Element("InvntryUom").Value : string.Empty;
        // This scans every warehouse row, not only those tied to this item. Two warehouses flagged
        // "N" and one flagged "Y" give ["N", "Y"]. With no warehouse rows at all, the result is
        // the single value "N".
        List<string> drop_ship_set = lstWarehouseData.Select((warehouse) => warehouse.Element("DropShip").Value).Distinct().DefaultIfEmpty("N").ToList();
        // This yields every group name whose group code equals the item's. When nothing matches,
        // the sequence holds one empty string rather than being empty.
        IEnumerable<string> item_group_set = lstItemGroupData.Where((group) => string.Equals(group.Element(BSP_FIELD_ITEM_GROUP_CODE).Value, item.jd().ja().ix().iu().item.Element(BSP_FIELD_ITEM_GROUP_CODE).Value)).Select((groupSet) => groupSet.Element("ItmsGrpNam").Value).DefaultIfEmpty(string.Empty);
        // Maps the item's weight unit code to its display text, with the same single-empty-string
        // fallback as the group lookup.
        IEnumerable<string> weight_uom_set = lstWeightUomData.Where((unit) => string.Equals(unit.Element(BSP_FIELD_WEIGHT_UNIT).Value, item.jd().ja().ix().iu().item.Element(BSP_FIELD_WEIGHT_UNIT).Value)).Select((unit) => unit.Element("UnitDisply").Value).DefaultIfEmpty(string.Empty);
        // Sums OnHand over all of the item's inventory rows. For example, rows of "5" and "3.5"
        // give 8.5. With no rows, the result is zero.
        decimal non_serialized_stock_on_hand = item.jd().ja().ix().iu().item_inventory_group.Select((inventory) => decimal.Parse(inventory.Element("OnHand").Value)).DefaultIfEmpty(decimal.Zero).Sum();
        // Committed quantity is totalled the same way, from IsCommited.
        decimal non_serialized_committed_quantity = item.jd().ja().ix().iu().item_inventory_group.Select((inventory) => decimal.Parse(inventory.Element("IsCommited").Value)).DefaultIfEmpty(decimal.Zero).Sum();
        // Ordered quantity is totalled the same way, from OnOrder.
        decimal non_serialized_ordered_quantity = item.jd().ja().ix().iu().item_inventory_group.Select((inventory) => decimal.Parse(inventory.Element("OnOrder").Value)).DefaultIfEmpty(decimal.Zero).Sum();
        // The price source is chosen in this order: the raw LastPurPrc text, then the raw
        // LstEvlPric text, then the Price of the first price row with this item code, and finally
        // zero when the price list is null or empty. The first two parse the element text
        // directly, not the "0"-defaulted strings built above.
        decimal item_price = awr.sPriceListName == PRICE_SOURCE_LAST_PURCHASE ? decimal.Parse(item.jd().ja().ix().iu().item.Element("LastPurPrc").Value) : awr.sPriceListName == PRICE_SOURCE_LAST_EVALUATED ? decimal.Parse(item.jd().ja().ix().iu().item.Element("LstEvlPric").Value) : lstPriceData is IEnumerable<XElement> && lstPriceData.Count() > 0 ? decimal.Parse(lstPriceData.Where((price) => string.Equals(price.Element(BSP_FIELD_ITEM_CODE).Value, item.jd().ja().ix().iu().item.Element(BSP_FIELD_ITEM_CODE).Value)).Select((price) => price.Element("Price").Value).FirstOrDefault()) : decimal.Zero;
        // Works like a left outer join. Every warehouse appears, paired with this item's inventory
        // rows that have the same warehouse code, then with location rows whose Code equals the
        // warehouse's Location. A warehouse with no stock rows yields single-zero quantity
        // sequences and a single empty location name.
        IEnumerable<ah<string, IEnumerable<decimal>, IEnumerable<decimal>, IEnumerable<decimal>, IEnumerable<string>>> warehouse_inventory_set =
          lstWarehouseData.GroupJoin(
            item.jd().ja().ix().iu().item_inventory_group,
            (warehouse) => warehouse.Element(BSP_FIELD_WHS_CODE).Value,
            (inventory) => inventory.Element(BSP_FIELD_WHS_CODE).Value,
            (warehouse, warehouse_inventory_group) => new ag<XElement, IEnumerable<XElement>>(warehouse, warehouse_inventory_group)
          ).GroupJoin(
            lstLocationData,
            (g) => g.warehouse.Element("Location").Value,
            (location) => location.Element("Code").Value,
            (h, warehouse_location_group) => new ah<string, IEnumerable<decimal>, IEnumerable<decimal>, IEnumerable<decimal>, IEnumerable<string>>(h.warehouse.Element(BSP_FIELD_WHS_CODE).Value, h.warehouse_inventory_group.Select((inventory) => decimal.Parse(inventory.Element("OnHand").Value)).DefaultIfEmpty(decimal.Zero), h.warehouse_inventory_group.Select((inventory) => decimal.Parse(inventory.Element("IsCommited").Value)).DefaultIfEmpty(decimal.Zero), h.warehouse_inventory_group.Select((inventory) => decimal.Parse(inventory.Element("OnOrder").Value)).DefaultIfEmpty(decimal.Zero), warehouse_location_group.Select((location) => location.Element("Location").Value).DefaultIfEmpty(string.Empty))
        );
        // Keeps user-defined field rows whose itemcode attribute equals the item code. The result
        // is null when no such group was supplied.
        IEnumerable<XElement> item_udf_group = item.jd().udf_group != null ? item.jd().udf_group.Where((udf) => string.Equals(udf.Attribute("itemcode").Value, item.jd().ja().ix().iu().item.Element(BSP_FIELD_ITEM_CODE).Value)) : null;
        // Pairs the BcdCode and BcdName elements of each barcode row for this item. The result is
        // null when the group is null or empty. Count() walks the whole source sequence once
        // before filtering.
        IEnumerable<ac<XElement, XElement>> item_barcode_set = item.jd().ja().ix().item_barcode_group != null && item.jd().ja().ix().item_barcode_group.Count() > 0 ? item.jd().ja().ix().item_barcode_group.Where((barcode) => string.Equals(barcode.Element(BSP_FIELD_ITEM_CODE).Value, item.jd().ja().ix().iu().item.Element(BSP_FIELD_ITEM_CODE).Value)).Select((barcode) => new ac<XElement, XElement>(barcode.Element("BcdCode"), barcode.Element("BcdName"))) : null;
        // The type test doubles as a null check. Each catalog row for this item becomes a
        // (CardCode, Substitute) pair, and the result is null when the group is null or empty.
        IEnumerable<ad<string, string>> item_bpcatalog_set = item.jd().ja().item_bpcatalog_group is IEnumerable<XElement> && item.jd().ja().item_bpcatalog_group.Count() > 0 ? item.jd().ja().item_bpcatalog_group.Where((bpcatalog) => string.Equals(bpcatalog.Element(BSP_FIELD_ITEM_CODE).Value, item.jd().ja().ix().iu().item.Element(BSP_FIELD_ITEM_CODE).Value)).Select((bpcatalog) => new ad<string, string>(bpcatalog.Element(BSP_FIELD_CARD_CODE).Value, bpcatalog.Element("Substitute").Value)) : null;
        // For each pricing row of this item, this carries the price, the list number, and the name
        // of the list with the same ListNum. Take(1) keeps at most one name, and there is none
        // when no list matches.
        IEnumerable<ae<string, string, IEnumerable<string>>> item_pricing_set = item.item_pricing_group != null && item.item_pricing_group.Count() > 0 ? item.item_pricing_group.Where((pricing_set) => string.Equals(pricing_set.Element(BSP_FIELD_ITEM_CODE).Value, item.jd().ja().ix().iu().item.Element(BSP_FIELD_ITEM_CODE).Value)).Select((pricing_set) => new ae<string, string, IEnumerable<string>>(pricing_set.Element("Price").Value, pricing_set.Element("PriceList").Value, this.awr.awi.xPriceLists.Where((price_list) => string.Equals(price_list.Element("ListNum").Value, pricing_set.Element("PriceList").Value)).Select((price_list) => price_list.Element("ListName").Value).Take(1))) : null;
        // Unlike the other groups, these rows are not filtered by item code; every row passed in
        // is used. Each row becomes five strings: card code, price, currency, discount and
        // discounted price.
        IEnumerable<af<string, string, string, string, string>> item_specialprice_set = special_price_group is IEnumerable<XElement> && special_price_group.Count() > 0 ? special_price_group.Select((specialprice_set) => new af<string, string, string, string, string>(specialprice_set.Element(BSP_FIELD_CARD_CODE).Value, specialprice_set.Element("Price").Value, specialprice_set.Element("Currency").Value, specialprice_set.Element("Discount").Value, specialprice_set.Element("DiscountedPrice").Value)) : null;

        //lamda.item.activity.Success
        return new aa<
          IEnumerable<XElement>,
          string,
          string,
          string,
          List<string>,
          IEnumerable<string>,
          IEnumerable<string>,
          decimal,
          decimal,
          decimal,
          decimal,
          IEnumerable<ah<string, IEnumerable<decimal>, IEnumerable<decimal>, IEnumerable<decimal>, IEnumerable<string>>>,
          IEnumerable<XElement>,
          IEnumerable<ac<XElement, XElement>>,
          IEnumerable<ad<string, string>>,
          IEnumerable<ae<string, string, IEnumerable<string>>>,
          IEnumerable<af<string, string, string, string, string>>
        >(
          item_field_group,
          last_purchase_price,
          last_evaluated_price,
          invntry_uom,
          drop_ship_set,
          item_group_set,
          weight_uom_set,
          non_serialized_stock_on_hand,
          non_serialized_committed_quantity,
          non_serialized_ordered_quantity,
          item_price,
          warehouse_inventory_set,
          item_udf_group,
          item_barcode_set,
          item_bpcatalog_set,
          item_pricing_set,
          item_specialprice_set
        );
      }
    }
  }
}
