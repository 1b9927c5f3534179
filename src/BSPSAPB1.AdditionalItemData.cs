/*
 * Gathers extra item data from the OSCN, OPLN, ITM1, OITM and OBCD tables and merges it into each
 * item's XML element. GetAdditionalItemAndPricingData runs the queries once per batch and hands
 * back item-code-sorted lists through ref parameters. ProcessAdditionalItemAndPricingDataXML then
 * appends the matching rows to a single item. ConcurrentProcessItemAdditionalDataXML spreads that
 * per-item step across tasks that share one queue, changing the caller's elements in place. The
 * shared _sInventoryType field decides whether user-defined fields and barcodes are included; the
 * remaining helpers reshape query results or write one catalog or inventory transaction to an XML
 * writer and record a success status.
 */
using Obdalia.Pub.Utils;
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Data;
using System.Collections.Generic;
using Obdalia.Int.Platform.BSPSAPB1;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using SAPbobsCOM;
using Obdalia.Int.Platform.BSPPlugin;

namespace Obdalia.Int.Platform.BSPSAPB1
{
    public partial class BSPSAPB1 : BSPPlugin.BSPBasePlugin
    {
        #region Private Methods 

        /// <summary>
        /// Every ref list is replaced with a new list before the try block. An early return for a
        /// null or childless xItems, or a thrown exception, therefore still leaves the caller
        /// holding empty lists rather than stale ones. The OSCN, ITM1 and OITM queries get
        /// sItemQuerySQL and the item-code field name, while OPLN and OBCD are queried without it.
        /// </summary>
        private void GetAdditionalItemAndPricingData(ref XElement xItems, ref List<XElement> lstAllPricingData, ref List<XElement> lstAllBPCatalogData, ref List<XElement> lstItemUDFData, ref List<XElement> lstAllBarcodeData, ref List<XElement> lstAllPriceListInfo, string sItemQuerySQL = null)
        {
            string sMethod = "GetAdditionalItemAndPricingData()";
            LogMethodStarted(_sCLASS_NAME, sMethod);

            XElement objXOSCN, objXOPLN, objXITM1, objXOITM, objXOBCD;
            List<string> lstItemIDs = new List<string>();
            List<string> lstPriceLists = new List<string>();
            List<string> lstPriceListsNumInNeed = new List<string>();
            List<XElement> lstXItems = new List<XElement>();
            lstAllBPCatalogData = new List<XElement>();
            lstAllPriceListInfo = new List<XElement>();
            lstAllPricingData = new List<XElement>();
            lstItemUDFData = new List<XElement>();
            lstAllBarcodeData = new List<XElement>();
            // Column lists requested per table; the item code column is what later joins rows back
            // to items.
            string[] sOSCNFields = "ItemCode,CardCode,Substitute".Split(',');
            string[] sOPLNFields = "ListNum,ListName".Split(',');
            string[] sITM1Fields = "ItemCode,PriceList,Price".Split(',');
            string[] sOBCDFields = "ItemCode,BcdCode,BcdName,BcdEntry".Split(',');

            try
            {
                List<string> lstOSCNFields = sOSCNFields.ToList<string>();
                List<string> lstOPLNFields = sOPLNFields.ToList<string>();
                List<string> lstITM1Fields = sITM1Fields.ToList<string>();
                List<string> lstOBCDFields = sOBCDFields.ToList<string>();

                if (xItems != null && xItems.Elements()?.Count() > 0)
                {
                    // A child without an item code element throws NullReferenceException here,
                    // which the first catch logs before rethrowing.
                    xItems.Elements().ToList().ForEach(i => lstItemIDs.Add(i.Element(BSP_FIELD_ITEM_CODE).Value));
                    lstItemIDs = lstItemIDs.Distinct().ToList();

                    // Sorting uses string ordering of the item code, the same key used for every
                    // result list below.
                    lstXItems = xItems.Elements().OrderBy(item => item.Element(BSP_FIELD_ITEM_CODE).Value).ToList();
                } else
                {
                    return;
                }
                
                LogTrace("Query on additional data start");

                if (!string.IsNullOrEmpty(_sPriceLists))
                {
                    // Entries are split on semicolons, trimmed, and blanks dropped, so "
                    // Base;;Retail " becomes ["Base", "Retail"]. They are matched against the OPLN
                    // ListName column in the next query.
                    lstPriceLists = _sPriceLists.Split(';').Where(e => !string.IsNullOrEmpty(e.Trim())).Select(e => e.Trim()).ToList();
                }

                objXOSCN = QueryItemCatalogRelatedData("OSCN", null, null, null, null, lstOSCNFields,sItemQuerySQL, BSP_FIELD_ITEM_CODE, false);
                objXOPLN = QueryItemCatalogRelatedData("OPLN", lstPriceLists, "ListName", null, null, lstOPLNFields, null, null, true);
                objXITM1 = QueryItemCatalogRelatedData("ITM1", null, null, null, null, new List<string>() { BSP_FIELD_ITEM_CODE, "PriceList", "Price" }, sItemQuerySQL, BSP_FIELD_ITEM_CODE, false);

                if (objXOSCN != null)
                {
                    lstAllBPCatalogData = objXOSCN?.Elements()?.OrderBy(b => b.Element(BSP_FIELD_ITEM_CODE)?.Value)?.ToList();
                }

                if (objXOPLN != null)
                {
                    // Ordering is by ListNum as a string, so "10" sorts before "2".
                    lstAllPriceListInfo = objXOPLN?.Elements()?.OrderBy(p => p.Element("ListNum")?.Value)?.ToList();
                    // These ListNum values decide which ITM1 price rows survive the filter below.
                    lstPriceListsNumInNeed = objXOPLN?.Elements()?.Select(p => p.Element("ListNum")?.Value)?.ToList();
                }

                if (objXITM1 != null)
                {
                    // Only prices on the selected lists are kept. With ListNum 1 and 3 returned,
                    // an ITM1 row with PriceList "2" is dropped. If OPLN returned nothing, the
                    // count check removes every price row.
                    lstAllPricingData = objXITM1?.Elements()?.Where(p => lstPriceListsNumInNeed.Count > 0 && lstPriceListsNumInNeed.Contains(p.Element("PriceList")?.Value))?.OrderBy(p => p.Element(BSP_FIELD_ITEM_CODE)?.Value)?.ToList();
                }

                // User-defined fields and barcodes are only fetched for inventory reports; for
                // other types lstItemUDFData and lstAllBarcodeData stay empty.
                if (_sInventoryType == XML_INVENTORY_REPORT)
                {
                    // The returned column names are extended with the item code so UDF rows can be
                    // matched to their items.
                    List<string> sOITMFields = CheckColumnExistingInDB("OITM", "U_");
                    sOITMFields.Add(BSP_FIELD_ITEM_CODE);

                    objXOITM = QueryItemCatalogRelatedData("OITM", null, null, null, null, sOITMFields,sItemQuerySQL, BSP_FIELD_ITEM_CODE, false);
                    // Unlike the OITM query, no item query text is passed for barcodes.
                    objXOBCD = QueryItemCatalogRelatedData("OBCD", null, null, null, null, lstOBCDFields, null, null, false);

                    if (objXOITM != null)
                    {
                        lstItemUDFData = objXOITM?.Elements()?.OrderBy(u => u.Element(BSP_FIELD_ITEM_CODE)?.Value)?.ToList();
                    }

                    if (objXOBCD != null)
                    {
                        lstAllBarcodeData = objXOBCD?.Elements()?.OrderBy(b => b.Element(BSP_FIELD_ITEM_CODE)?.Value)?.ToList();
                    }
                } 
                

                LogTrace("Query on additional data end");

                if (lstXItems != null && lstXItems != null && lstXItems.Count() > 0)
                {
                    LogTrace($"lstXItems's records count: {lstXItems?.Count()}");
                }
                

            }
            catch(NullReferenceException ex)
            {
                LogTrace($"Error: Cannot find some of data in the Database.");
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // Reached only after a successful run; the early return and both catch blocks skip
            // this end log.
            LogMethodEnded(_sCLASS_NAME, sMethod);
        }

        /// <summary>
        /// Appends child elements to the given item in place and returns that same instance. Each
        /// list is scanned in full per item by exact item-code string match, so the work grows with
        /// items times rows. UDFs and barcodes are added only for inventory reports. BPCatalogNums
        /// and PriceLists containers are always added, even when empty.
        /// </summary>
        private XElement ProcessAdditionalItemAndPricingDataXML(XElement item
                                                    , List<XElement> lstItemUDFData
                                                    , List<XElement> lstAllBarcodeData
                                                    , List<XElement> lstAllBPCatalogData
                                                    , List<XElement> lstAllPricingData
                                                    , List<XElement> lstAllPriceListInfo)
        {
            if (_sInventoryType == XML_INVENTORY_REPORT)
            {
                // Only the first UDF row for the item is used.
                XElement recordUDFs = lstItemUDFData?.Where(u => u.Element(BSP_FIELD_ITEM_CODE).Value == item.Element(BSP_FIELD_ITEM_CODE).Value)?.ToList()?.FirstOrDefault();

                if (recordUDFs != null && recordUDFs?.Elements().Count() > 0)
                {
                    recordUDFs?.Elements().ToList().ForEach(field =>
                    {
                        if (field.Name.ToString().StartsWith("U_"))
                        {
                            // The field already has a parent in the UDF row, so LINQ to XML adds a
                            // copy and the shared source row is left unchanged.
                            item.Add(field);
                        }
                    });
                }


                //create new xml for item Barcodes
                XElement xBarCodes = new XElement("BarCodes");
                // Added before the lookup, so an item with no barcodes still gets an empty
                // BarCodes element.
                item.Add(xBarCodes);

                List<XElement> items = lstAllBarcodeData?.Where(b => b.Element(BSP_FIELD_ITEM_CODE).Value == item.Element(BSP_FIELD_ITEM_CODE).Value)?.ToList();
                if (items != null && items != null && items.Count() > 0)
                {
                    items.ForEach(barcode =>
                    {
                        XElement xBarCode = new XElement("BarCode");
                        // BcdCode maps to Code and BcdName to FreeText; a missing source field
                        // yields an empty element.
                        xBarCode.Add(new XElement("Code", barcode.Element("BcdCode")?.Value));
                        xBarCode.Add(new XElement("FreeText", barcode.Element("BcdName")?.Value));

                        xBarCodes.Add(xBarCode);
                    });
                }

            }

            //create new xml for item BPCatalogNums
            XElement xCatalogNumbers = new XElement("BPCatalogNums");
            item.Add(xCatalogNumbers);
            
            List<XElement> xNumbers = lstAllBPCatalogData?.Where(b => b.Element(BSP_FIELD_ITEM_CODE).Value == item.Element(BSP_FIELD_ITEM_CODE).Value)?.ToList();
            if(xNumbers != null && xNumbers != null && xNumbers.Count() > 0)
            {
                xNumbers.ForEach(number =>
                {
                    XElement xNumber = new XElement("BPCatalogNum");
                    // The CardCode element is copied as is; if the row lacks it, Add receives null
                    // and nothing is added.
                    xNumber.Add(number.Element(BSP_FIELD_CARD_CODE));
                    xNumber.Add(new XElement("SubCatNum", number.Element("Substitute")?.Value));

                    xCatalogNumbers.Add(xNumber);
                });
            }

            //create new xml for item PriceLists
            XElement xPricingList = new XElement("PriceLists");
            item.Add(xPricingList);

            List<XElement> xPrices = lstAllPricingData?.Where(p => p.Element(BSP_FIELD_ITEM_CODE).Value == item.Element(BSP_FIELD_ITEM_CODE).Value)?.ToList();
            if(xPrices != null && xPrices != null && xPrices.Count() > 0)
            {
                xPrices.ForEach(pricing =>
                {
                    XElement xPrice = new XElement("PriceList");
                    // The price list name is looked up by ListNum. With no match, the
                    // null-conditional chain yields null and the name element is empty. For
                    // PriceList "3" and an info row with ListNum 3 and ListName "Retail", the
                    // output holds the name Retail, PriceListNo 3 and the price.
                    xPrice.Add(new XElement(FRAMEWORK_PARAM_PRICE_LIST_NAME, lstAllPriceListInfo?.Where(p => p.Element("ListNum").Value == pricing.Element("PriceList").Value)?.FirstOrDefault()?.Element("ListName").Value));
                    xPrice.Add(new XElement("PriceListNo", pricing.Element("PriceList").Value));
                    xPrice.Add(new XElement("Price", pricing.Element("Price")?.Value));

                    xPricingList.Add(xPrice);
                });
            }

            return item;
        }


        #region TaskConcurrent
        /// <summary>
        /// The five lists are passed positionally to the per-item step as UDF, barcode, catalog,
        /// pricing and price-list-info data. Worker count is list size divided by
        /// _iProcessRecordEachTime, plus one. With 250 items and 100 per batch that gives 3 tasks;
        /// an empty list still starts 1 task; a zero batch size throws DivideByZeroException.
        /// Results reach the caller through the mutated elements.
        /// </summary>
        private void ConcurrentProcessItemAdditionalDataXML(List<XElement> list
                                                    , List<XElement> objDefaultParam1 = null
                                                    , List<XElement> objDefaultParam2 = null
                                                    , List<XElement> objDefaultParam3 = null
                                                    , List<XElement> objDefaultParam4 = null
                                                    , List<XElement> objDefaultParam5 = null)
        {
            string sMethod = "ConcurrentProcessItemAdditionalDataXML";
            LogMethodStarted(_sCLASS_NAME, sMethod);

            List<XElement> resultList = new List<XElement>();
            try
            {
                int workerNum = list.Count() / _iProcessRecordEachTime + 1;

                // All tasks drain one concurrent queue, so each item is dequeued by exactly one
                // task. The batch size sets the task count but does not cap how many items one
                // task takes.
                var cqQueue = new ConcurrentQueue<XElement>(list);
                var tasks = new Task<List<XElement>>[workerNum];

                for (var i = 0; i < workerNum; i++)
                {
                    tasks[i] = Task.Run(() =>
                    {
                        List<XElement> taskList = new List<XElement>();
                        XElement item = null;

                        // A task stops when the queue is empty; a null entry also ends that task's
                        // loop.
                        while (cqQueue.TryDequeue(out item) && item != null)
                        {
                            taskList.Add(
                            ProcessAdditionalItemAndPricingDataXML(item, objDefaultParam1
                                    , objDefaultParam2
                                    , objDefaultParam3
                                    , objDefaultParam4
                                    , objDefaultParam5));

                        }
                        return taskList;
                    });
                }

                Task[] emableTasks = tasks;
                // If any task faulted, WaitAll throws an AggregateException, which the catch
                // rethrows.
                Task.WaitAll(emableTasks);

                for (int i = 0; i < workerNum; i++)
                {
                    // Results are gathered in task order, not in the order of the input list.
                    resultList.AddRange(tasks[i].Result);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            LogMethodEnded(_sCLASS_NAME, sMethod);
        }
        #endregion TaskConcurrent

        #endregion Private Methods

        #region Private legacy Methods
        /// <summary>
        /// Runs the SQL and rewraps each row's children under a new elementName element inside a
        /// rootName element. A null result gives an empty rootName element. Fields are copied
        /// because they still belong to the query result.
        /// </summary>
        private XElement GetData(string sqlString
                                , string rootName
                                , string elementName
                                , string methodName
                                )
        {
            XElement resultRoot = null;
            XElement lstXML = new XElement(rootName);
            resultRoot = ExcuteGetXElement(sqlString, "Recordset", methodName);

            if (resultRoot != null)
            {
                foreach (XElement element in resultRoot.Elements())
                {
                    XElement lstXMLElement = new XElement(elementName);
                    foreach (XElement field in element.Elements())
                    {
                        lstXMLElement.Add(field);
                    }
                    lstXML.Add(lstXMLElement);
                }
            }
            return lstXML;
        }

        /// <summary>
        /// Same reshaping as GetData, but elementName is also passed to ExcuteGetXElement in place
        /// of "Recordset".
        /// </summary>
        private XElement GetDataByElementName(string sqlString
                                , string rootName
                                , string elementName
                                , string methodName
                                )
        {
            XElement resultRoot = null;
            XElement lstXML = new XElement(rootName);
            resultRoot = ExcuteGetXElement(sqlString, elementName, methodName);

            if (resultRoot != null)
            {
                foreach (XElement element in resultRoot.Elements())
                {
                    XElement lstXMLElement = new XElement(elementName);
                    foreach (XElement field in element.Elements())
                    {
                        lstXMLElement.Add(field);
                    }
                    lstXML.Add(lstXMLElement);
                }
            }
            return lstXML;
        }

        /// <summary>
        /// Reshapes an already fetched result without querying, using the same row-rewrapping as
        /// GetData; a null result gives an empty root.
        /// </summary>
        private XElement GetPriceListData(XElement result
                        , string rootName
                        , string elementName)
        {
            XElement lstXML = new XElement(rootName);

            if (result != null)
            {
                foreach (XElement element in result.Elements())
                {
                    XElement lstXMLElement = new XElement(elementName); 
                    foreach ( XElement field in element.Elements())
                    {
                        lstXMLElement.Add(field);
                    }
                    lstXML.Add(lstXMLElement);
                }
            }
            return lstXML;
        }

        /// <summary>
        /// Writes one transaction element with key "0" (the empty record key adds nothing) and an
        /// empty ID around the catalog XML. It then adds an Info success status for "Catalog" to
        /// _ResponseStatusList, so each call adds one status.
        /// </summary>
        private void WriteImportItemCatalogXml(XmlTextWriter xmlWriter, XElement xCatalog)
        {
            string sMethod = "WriteImportItemCatalogXml()";
            LogMethodStarted(_sCLASS_NAME, sMethod);

            try
            {
                string sRecordKey = "";
                string TransactionKey = "0";

                xmlWriter.WriteStartElement(XML_TRANSACTION);
                xmlWriter.WriteAttributeString(XML_TRANSACTION_KEY, TransactionKey + sRecordKey);
                xmlWriter.WriteAttributeString(XML_TRANSACTION_ID, "");
                xCatalog.WriteTo(xmlWriter);
                xmlWriter.WriteEndElement();

                _ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Info, STATUS_MESSAGE_TRANSACTION_SUCCESSFUL
                                                              , TransactionMode.Import, "Catalog", TransactionKey, TransactionKey));
            }
            catch (Exception ex)
            {
                throw ex;
            }

            LogMethodEnded(_sCLASS_NAME, sMethod);
        }

        /// <summary>
        /// Writes the inventory report the same way as the catalog writer, with
        /// XML_INVENTORY_REPORT as the status entity. It has no try block, so writer exceptions
        /// reach the caller directly.
        /// </summary>
        private void WriteImportInventoryReportXml(XmlTextWriter xmlWriter, XElement xInventory)
        {
            string sMethod = "WriteImportInventoryReportXml()";
            LogMethodStarted(_sCLASS_NAME, sMethod);

            string sRecordKey = "";
            string TransactionKey = "0";
            List<XElement> itemXies = new List<XElement>();

            xmlWriter.WriteStartElement(XML_TRANSACTION);
            xmlWriter.WriteAttributeString(XML_TRANSACTION_KEY, TransactionKey + sRecordKey);
            xmlWriter.WriteAttributeString(XML_TRANSACTION_ID, "");

            xInventory.WriteTo(xmlWriter);
                xmlWriter.WriteEndElement();

                _ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Info, STATUS_MESSAGE_TRANSACTION_SUCCESSFUL
                                                              , TransactionMode.Import, XML_INVENTORY_REPORT, TransactionKey, TransactionKey));
            

            // Skipped if writing throws, since nothing here catches.
            LogMethodEnded(_sCLASS_NAME, sMethod);
        }
        #endregion Private legacy Methods
    }
}
