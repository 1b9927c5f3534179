/*
 * Builds an item catalog XML tree from a list of items. It first collects the item codes and works
 * out which warehouses apply: the configured locations, the configured warehouse codes, or every
 * active warehouse. It then queries inventory, barcodes, item groups, two transaction-price sets,
 * optional business-partner special prices and the chosen price list for those codes. The rows are
 * group-joined to the items by item code, and CreateItem turns each item and its groups into an
 * element. Several results go into class fields rather than CreateItem arguments, so they hold
 * whatever the latest call set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SAPbobsCOM;
using System.Data;
using Obdalia.Int.Platform.BSPPlugin;
using Obdalia.Pub.Utils;

namespace Obdalia.Int.Platform.BSPSAPB1 {
	public partial class BSPSAPB1 : BSPBasePlugin {

		/// <summary>
		/// compile an XElement collection which fits the item catalog schema. 
		/// </summary>
		/// <param name="xItems"> returned XML file by QueryItemIDList function</param>
		/// <param name="sItemQuerySql">a plugin parameter, specify filter expression </param>
		/// <returns>XElement Catalog with standard item catalog schema.</returns>
		private XElement BuildItemCatalog(XElement xItems, string sItemQuerySql) {
			// log action
			string method_name = "BuildItemCatalog";
			LogMethodStarted(_sCLASS_NAME, method_name);
			XElement xNewItems = new XElement("Catalog");

			#region variables defination
			List<XElement> xlsBarcodes = new List<XElement>(); // all XML data about OBCD
			List<XElement> xlsUPCIDs = new List<XElement>(); // all XML data about UPC IDs
			List<XElement> xlsBPCatalogs = new List<XElement>(); // all XML data about OSCN
			List<XElement> xlsPriceList = new List<XElement>(); // all XML data about ITM1 
			xPriceLists = new List<XElement>(); // all XML data about OPLN
			List<XElement> lstSpecialPrice = new List<XElement>(); // all XML data about OSPP
			XElement xWarehouseData = null; // all XML data about OLCT (locations), OWHS (warehouses)
			XElement xInventories = null; //return the returned XML file by QuerieInventory or QuerieInventoryByLocation function
			XElement xBarcodes = null; // all barcodes
			XElement xItemGroup = null; // all item group

			// Field names kept on the instance, not a local, so they remain set after the method
			// returns; the string is split on commas, one entry per column name.
			lstItemFields = @"ItemCode,ItemName,FrgnName,ItmsGrpCod,CstGrpCode,CodeBars,PrchseItem,SellItem,InvntItem,OnHand,IsCommited,OnOrder,DfltWH,CardCode,SuppCatNum,BuyUnitMsr,NumInBuy,ReorderQty,MinLevel,LstEvlDate,SalUnitMsr,NumInSale,PicturName,LastPurCur,LastPurDat,ManSerNum,SHeight1,SHght1Unit,SHeight2,SHght2Unit,SWidth1,SWdth1Unit,SWidth2,SWdth2Unit,SLength1,SLen1Unit,Slength2,SLen2Unit,SVolume,SVolUnit,SWeight1,SWght1Unit,SWeight2,SWght2Unit,BHeight1,BHght1Unit,BHeight2,BHght2Unit,BWidth1,BWdth1Unit,BWidth2,BWdth2Unit,BLength1,BLen1Unit,Blength2,BLen2Unit,BVolume,BVolUnit,BWeight1,BWght1Unit,BWeight2,BWght2Unit,SalFactor1,SalFactor2,SalFactor3,SalFactor4,PurFactor1,PurFactor2,PurFactor3,PurFactor4,CreateDate,CreateTS,UpdateDate,UpdateTS,AvgPrice,ShipType,ItemType,BaseUnit,CountryOrg,StockValue,PricingPrc,InvntryUom,OrdrMulti,MinOrdrQty,ItemClass,InventryNo,Location,CapDate,AcqDate,RetDate,IWeight1,IWght1Unit,IWeight2,IWght2Unit,PrdStdCst,PriceUnit,TaxCatCode,UserText".Split(',').ToList();

			#endregion
			try {
				#region 1.Get all item catalog related data		
				LogTrace("BuildItemCatalog(): get all item catalog related data start");

				//1.1.Get all item codes
				List<string> lstItemIds = new List<string>();
                // An input with no child elements ends the method here with an empty Catalog
                // element, so LogMethodEnded is not written on that path.
                if (xItems != null && xItems.Elements() != null && xItems.Elements().Count() > 0) {
                    xItems.Elements().ToList().ForEach(iItem => {
                        // Each child must carry an item-code element, or reading Value throws;
                        // duplicates are kept, so the same code can appear twice in the filter
                        // lists.
                        lstItemIds.Add(iItem.Element(BSP_FIELD_ITEM_CODE).Value);
                    });
                }
                else {
                    return xNewItems;
                }

				//1.2.QueryWarehouses or locations
				List<string> lstWarehouseCodes = new List<string>();
				// An empty search method falls back to the by-warehouse mode before either branch
				// below is tested.
				_sSearchMethod = string.IsNullOrEmpty(_sSearchMethod) ? SEARCH_METHDO_BY_WAREHOUSE : _sSearchMethod;
				if (!string.IsNullOrEmpty(_sWhsLctns)) {
					// if using location
					List<string> lstLocationNames = new List<string>();
					List<string> lstLocationCodes = new List<string>();
					// Location mode resolves in two steps: location names become location codes,
					// then warehouses are chosen by their Location field matching those codes; no
					// matching location leaves the code list empty.
					if (_sSearchMethod == SEARCH_METHDO_BY_LOACTION) {
						// Entries are split on semicolons, trimmed and blank ones dropped, e.g. "
						// Main; ;East" gives ["Main", "East"].
						lstLocationNames = _sWhsLctns.Split(';').Where(e => { return !string.IsNullOrEmpty(e.Trim()); }).Select(e => e.Trim()).ToList();
						QueryItemCatalogRelatedData("OLCT", lstLocationNames, "Location")?.Elements().ToList().ForEach(l => { lstLocationCodes.Add(l.Element("Code").Value); });

						xWarehouseData = QueryItemCatalogRelatedData(SAP_TABLE_WAREHOUSE, lstLocationCodes, "Location");
						xWarehouseData?.Elements().ToList().ForEach(w => {
							lstWarehouseCodes.Add(w.Element(BSP_FIELD_WHS_CODE).Value);
						}
						);
					}
					// if using warehouse
					if (_sSearchMethod == SEARCH_METHDO_BY_WAREHOUSE) {
						// Same splitting as the location list, but the trimmed entries are matched
						// directly against warehouse codes.
						xWarehouseData = QueryItemCatalogRelatedData(SAP_TABLE_WAREHOUSE, _sWhsLctns.Split(';').Where(e => { return !string.IsNullOrEmpty(e.Trim()); }).Select(e => e.Trim()).ToList(), BSP_FIELD_WHS_CODE);
						xWarehouseData?.Elements().ToList().ForEach(w => {
							lstWarehouseCodes.Add(w.Element(BSP_FIELD_WHS_CODE).Value);
						}
						);
					}


				}
				else {
					QueryItemCatalogRelatedData("OLCT");
					// With no configured warehouses or locations, every warehouse whose Inactive
					// flag is "N" is used.
					xWarehouseData = QueryItemCatalogRelatedData(SAP_TABLE_WAREHOUSE, new List<string> { "N" }, "Inactive");
					xWarehouseData.Elements().ToList().ForEach(w => {
						lstWarehouseCodes.Add(w.Element(BSP_FIELD_WHS_CODE).Value);
					}
					);
				}


				//1.3 Get in warehouse info
				xInventories = QueryItemCatalogRelatedData("OITW", lstItemIds, BSP_FIELD_ITEM_CODE, null, null, new List<string> { BSP_FIELD_ITEM_CODE, BSP_FIELD_WHS_CODE, "OnHand", "IsCommited", "OnOrder" }, sItemQuerySql, BSP_FIELD_ITEM_CODE);

				//1.4 query barcode list
				xBarcodes = QueryItemCatalogRelatedData("OBCD", lstItemIds, BSP_FIELD_ITEM_CODE, null, null, new List<string> { BSP_FIELD_ITEM_CODE, "BcdCode", "BcdName", "BcdEntry" }, sItemQuerySql, BSP_FIELD_ITEM_CODE);

                //1.5
				xItemGroup = QueryItemCatalogRelatedData("OITB");

				// 1.6 query last purchase price
				XElement xLastPurchasePrice = QueryItemCatalogRelatedData("OINM", lstItemIds, BSP_FIELD_ITEM_CODE, null, null, new List<string> { BSP_FIELD_ITEM_CODE, "CalcPrice" }, sItemQuerySql, BSP_FIELD_ITEM_CODE, false, false, "First");

				// 1.7 query last evaluated price
				XElement xLastEvaluatedPrice = QueryItemCatalogRelatedData("OINM", lstItemIds, BSP_FIELD_ITEM_CODE, null, null, new List<string> { BSP_FIELD_ITEM_CODE, "CalcPrice" }, sItemQuerySql, BSP_FIELD_ITEM_CODE, false, false, "Last");

				//1.8. get item price
				XElement xPrice = null;

				//1.10 special pricing
				if (_bPullSpecialPrice) {

					string dbVersion = GetSapDbVersion();
					// special pricing in sql 2008 r2 is haven't implemented.
					// hana db support from v8.82 sp6, sql db support from v8.82 sp7
					// possible version: "83SQL_0201", "83HANA_0021", "9.2.076.0", "1000150"
					if (dbVersion.StartsWith("93") && int.Parse(dbVersion.Substring(3, dbVersion.Length - 3)) < 150) {
						_WarningMessageList.Add("Current SAP version do not support to pull special pricing.");
					} else {
						List<string> query_bp = new List<string>();
						if (!string.IsNullOrEmpty(_sSpecialPriceBP)) {
							// Configured partners are split on semicolons and trimmed but blanks
							// are not removed, so "C1;" yields ["C1", ""] before validation; any
							// invalid entry aborts the whole build.
							query_bp = _sSpecialPriceBP.Split(';').Select(e => e.Trim()).ToList();
							if (!ValidateBPs(query_bp)) {
								throw new Exception("There's invalid Business Partners in 'Special Pricing Business Patners'.");
							}
						} else {
                            // With no partners configured, the list from GetBPList is used for
                            // special pricing.
                            query_bp = GetBPList();
                        }

						LogMessage($"BP count: {query_bp.Count}");

                        //1.11 query special pricing
                        GetItemPricesForBp(lstItemIds, query_bp, ref lstSpecialPrice);
					}
				}

				// A blank price source defaults to last purchase; the result is stored in a field,
				// as is the list number reset on the next line.
				sPriceListName = string.IsNullOrEmpty(_sPriceSource) ? PRICE_SOURCE_LAST_PURCHASE : _sPriceSource.Trim();
				sPriceListNumber = string.Empty;

				// Comparisons go through ToUpper, so "last purchase" in any case selects the
				// built-in source; the branches below rewrite the name to the constant's own
				// spelling.
				if (sPriceListName.ToUpper() != PRICE_SOURCE_LAST_PURCHASE.ToUpper() && sPriceListName.ToUpper() != PRICE_SOURCE_LAST_EVALUATED.ToUpper()) {
					// if exists, extract price;
					XElement xPriceList = QueryItemCatalogRelatedData("OPLN", new List<string> { sPriceListName }, "ListName");
					// An unknown price list name adds a warning and falls back to last purchase,
					// leaving xPrice null and the price data list empty.
					if (xPriceList?.Elements()?.FirstOrDefault() == null) {
						_WarningMessageList.Add(string.Format(MESSAGE_INVALID_PRICE_SOURCE, sPriceListName, PRICE_SOURCE_LAST_PURCHASE));
						sPriceListName = PRICE_SOURCE_LAST_PURCHASE;
					} else {
						// Number and name are both taken from the first matching price-list row,
						// so the stored name uses the database's spelling; the ITM1 query is then
						// limited to that list number.
						sPriceListNumber = xPriceList.Elements()?.FirstOrDefault()?.Element("ListNum")?.Value;
						sPriceListName = xPriceList.Elements()?.FirstOrDefault()?.Element("ListName")?.Value;
						xPrice = QueryItemCatalogRelatedData("ITM1", lstItemIds, BSP_FIELD_ITEM_CODE, new List<string> { sPriceListNumber }, "PriceList", new List<string> { BSP_FIELD_ITEM_CODE, "PriceList", "Price" }, sItemQuerySql, BSP_FIELD_ITEM_CODE);
					}
				} else if (sPriceListName.ToUpper() == PRICE_SOURCE_LAST_PURCHASE.ToUpper()) {
					sPriceListName = PRICE_SOURCE_LAST_PURCHASE;
				} else if (sPriceListName.ToUpper() == PRICE_SOURCE_LAST_EVALUATED.ToUpper()) {
					sPriceListName = PRICE_SOURCE_LAST_EVALUATED;
				}

				//1.9 GetAdditionalItem and pricing data
				if (_bAdditionalItemAndPricingData) {
					// The item element and all lists are passed by ref, so the call can fill the
					// lists and may replace xItems; that is why it is checked for null again
					// below.
					GetAdditionalItemAndPricingData(ref xItems, ref xlsPriceList, ref xlsBPCatalogs, ref xlsBarcodes, ref xlsUPCIDs, ref xPriceLists, sItemQuerySql);
				}

				LogTrace("BuildItemCatalog(): get all item catalog related data end");
				#endregion
				
				#region 2.Add item catalog related data
				if (xItems != null) {
					LogTrace(string.Format("BuildItemCatalog(): Generate XML, item records count: {0}", xItems.Elements().Count()));

					//2.2.1 Assgin all inventory data to XML, only add data for the current item catalog.
					List<XElement> lstItem = new List<XElement>();
					// These three lists are class fields, re-created on each call, and are not
					// passed to CreateItem as arguments.
					lstWarehouseData = new List<XElement>();
					List<XElement> lstInventory = new List<XElement>();
					lstPriceData = new List<XElement>();
					List<XElement> lstBarcode = new List<XElement>();
					lstItemGroupData = new List<XElement>();
					List<XElement> lstLastPurchasePrice = new List<XElement>();
					List<XElement> lstLastEvaluatedPrice = new List<XElement>();

					// Items are ordered by item code, so the catalog output follows that order
					// whatever order the query returned.
					lstItem.AddRange(xItems.Elements().OrderBy((i) => i.Element(BSP_FIELD_ITEM_CODE).Value).ToList());
                    lstWarehouseData.AddRange(xWarehouseData == null ? new List<XElement>() : xWarehouseData.Elements().ToList());
					// Each source list is filled only when its query returned rows; an empty list
					// simply produces empty groups in the joins.
					if (xInventories != null && xInventories.Elements().Count() > 0)
						lstInventory.AddRange(xInventories == null ? null : xInventories.Elements().ToList());
					if (xPrice != null && xPrice.Elements().Count() > 0)
						lstPriceData.AddRange(xPrice == null ? null : xPrice.Elements().ToList());
					if (xBarcodes != null && xBarcodes.Elements().Count() > 0)
						lstBarcode.AddRange(xBarcodes == null ? null : xBarcodes.Elements().ToList());
					if (xLastPurchasePrice != null) {
						lstLastPurchasePrice.AddRange(xLastPurchasePrice == null ? null : xLastPurchasePrice.Elements().ToList());
					}
					if (xLastEvaluatedPrice != null) {
						lstLastEvaluatedPrice.AddRange(xLastEvaluatedPrice == null ? null : xLastEvaluatedPrice.Elements().ToList());
					}
					if (xItemGroup != null && xItemGroup.Elements().Count() > 0) {
                        lstItemGroupData.AddRange(xItemGroup == null ? null : xItemGroup.Elements().ToList());
					}

					// Each join ... into is a group join: every item is kept once with the
					// collection of matching rows from each source, so an item with no barcodes
					// still appears with an empty barcode group.
					var oItems = 
						from item in lstItem
						join inventory in lstInventory
							on item.Element(BSP_FIELD_ITEM_CODE).Value equals inventory.Element(BSP_FIELD_ITEM_CODE).Value into item_inventory_group
						
						join barcode in lstBarcode
							on item.Element(BSP_FIELD_ITEM_CODE).Value equals barcode.Element(BSP_FIELD_ITEM_CODE).Value into item_barcode_group

						join bpcatalog in xlsBPCatalogs
							on item.Element(BSP_FIELD_ITEM_CODE).Value equals bpcatalog.Element(BSP_FIELD_ITEM_CODE).Value into item_bpcatalog_group

						join pricing in xlsPriceList
							on item.Element(BSP_FIELD_ITEM_CODE).Value equals pricing.Element(BSP_FIELD_ITEM_CODE).Value into item_pricing_group

						join specialprice in lstSpecialPrice
							on item.Element(BSP_FIELD_ITEM_CODE).Value equals specialprice.Element(BSP_FIELD_ITEM_CODE).Value into special_price_group

						join CalcPrice in lstLastPurchasePrice
							on item.Element(BSP_FIELD_ITEM_CODE).Value equals CalcPrice.Element(BSP_FIELD_ITEM_CODE).Value into CalcPrice_group
						join LCalcPrice in lstLastEvaluatedPrice
							on item.Element(BSP_FIELD_ITEM_CODE).Value equals LCalcPrice.Element(BSP_FIELD_ITEM_CODE).Value into LCalcPrice_group

						select new { item, item_inventory_group, item_barcode_group, item_bpcatalog_group, item_pricing_group, special_price_group, CalcPrice_group, LCalcPrice_group };
					// The query is lazy and runs while this element is built, so CreateItem is
					// called here once per item; the result nests a Catalog holding AccountID and
					// the items inside the outer Catalog.
					XElement xProducts = new XElement("Catalog", new XElement("AccountID", DOCUMENTTYPE_ALL), from i in oItems
         	           select CreateItem(i.item, i.item_inventory_group, i.item_barcode_group, i.item_bpcatalog_group, i.item_pricing_group, i.special_price_group, i.CalcPrice_group, i.LCalcPrice_group));

					xNewItems.Add(xProducts);
				}
				#endregion

			} catch (Exception e) {
				// Any exception from the steps above leaves this method without LogMethodEnded
				// being written.
				throw e;
			}

			LogMethodEnded(_sCLASS_NAME, method_name);
			return xNewItems;
		}
	}
}
