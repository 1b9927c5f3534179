using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using Obdalia.Int.Platform.BSPPlugin;
using SAPbobsCOM;

namespace Obdalia.Int.Platform.BSPSAPB1
{
    public partial class BSPSAPB1 : BSPBasePlugin
    {
        private XElement BuildITEM_WHS_ItemRow(ref XElement xImport, XElement item, IEnumerable<XElement> item_inventory_group, XElement xWarehouse, ref XElement xItemGroup, ref XElement xWeightsUOM, IEnumerable<XElement> item_barcode_group, IEnumerable<XElement> item_pricing_group, IEnumerable<XElement> item_bpcatalog_group, IEnumerable<XElement> udf_group, IEnumerable<XElement> item_specialprice_group, ref XElement xBPLocation)
        {
            throw new NotImplementedException("BuildITEM_WHS_ItemRow");
        }

        private XElement BuildITEM_WHS_ItemRow_SingleWarehouse(ref XElement xImport, XElement item, IEnumerable<XElement> item_inventory_group, XElement xWarehouse, ref XElement xItemGroup, ref XElement xWeightsUOM, IEnumerable<XElement> item_barcode_group, IEnumerable<XElement> item_pricing_group, IEnumerable<XElement> item_bpcatalog_group, IEnumerable<XElement> udf_group, IEnumerable<XElement> item_specialprice_group, ref XElement xBPLocation)
        {
            throw new NotImplementedException("BuildITEM_WHS_ItemRow_SingleWarehouse");
        }

        private XElement CreateItem(XElement item, IEnumerable<XElement> item_inventory_group, IEnumerable<XElement> item_barcode_group, IEnumerable<XElement> item_bpcatalog_group, IEnumerable<XElement> item_pricing_group, IEnumerable<XElement> special_price_group, IEnumerable<XElement> CalcPrice_group, IEnumerable<XElement> LCalcPrice_group)
        {
            throw new NotImplementedException("CreateItem");
        }
    }
}
