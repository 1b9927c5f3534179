/*
 * Assigns lot, serial and batch numbers from XML rows to the lines of an SAP Business One
 * document. ProcessLot splits the rows into lot or serial rows and batch-only rows, merges batch
 * rows for shipping advice documents, and writes the resulting set back into the caller's list. It
 * then walks each document line and consumes either those XML rows, when the override flag is set,
 * or the allocation entries that QueryLotBySalesOrder returns for the base entry. Batch quantities
 * and allocation entries are reduced as they are used, so earlier lines take them first and later
 * lines see only what remains. Quantity mismatches are raised as exceptions.
 */
using System;
using System.Data;
using System.Xml;
using SAPbobsCOM;
using Obdalia.Int.Platform.BSPPlugin;
using System.Xml.Linq;
using System.Linq;
using System.Collections.Generic;

namespace Obdalia.Int.Platform.BSPSAPB1
{
    public partial class BSPSAPB1 : BSPBasePlugin
    {
        #region Private Members

        /// <summary>
        /// Reads the rows in xmlLots and replaces that list's contents, so the caller sees the
        /// rebuilt list afterwards.
        /// </summary>
        private void ProcessLot(XmlNode xmlHeader, List<XmlNode> xmlLots, SAPbobsCOM.Documents oDocument, string sDocumentType, bool bLotOverride, string sBaseEntry = "")
        {
            string _sMETHOD_NAME = "ProcessLot()";

            LogMethodStarted(_sCLASS_NAME, _sMETHOD_NAME);

            // For any other document type the method only logs its start and end.
            if (sDocumentType == DOCUMENTTYPE_WAREHOUSE_SHIPPING_ADVICE
                || sDocumentType == DOCUMENTTYPE_ADVANCE_SHIP_NOTICE
                || sDocumentType == "Invoice"
                || sDocumentType == DOCUMENTTYPE_AR_INVOICE)
            {
                XElement oSO = null;

                List<LotSerialNumber> selectedLotSerial;
                List<LotSerialNumber> assignedLotSerial = new List<LotSerialNumber>();
                List<LotSerialNumber> selectedBatch;
                string sLotNumber;
                string sDistNumber;
                string sBatchNumber;
                string sQuantity;

                // The company's serial number uniqueness setting is read once and passed to every
                // SetSerialNumber call below.
                BoUniqueSerialNumber ServiceOption = this._oCompany.GetCompanyService().GetAdminInfo().UniqueSerialNo; //Use UniqueSerialNo defined in the SBO Admin info

                // A row counts as lot or serial only when it has no batch field, and as batch only
                // when it has neither lot nor serial field. A row carrying a batch field together
                // with a lot or serial field falls in neither group and is dropped when xmlLots is
                // rebuilt.
                List<string> itemWithLotSN = (from slot in xmlLots where slot[BSP_FIELD_BATCH_NUMBER] == null && (slot[BSP_FIELD_LOT_NUMBER] != null || slot[BSP_FIELD_SN_NUMBER] != null) select slot[BSP_FIELD_ITEM_CODE].InnerText).Distinct().ToList();
                List<XmlNode> xmlLotsWithLot = (from slot in xmlLots where slot[BSP_FIELD_BATCH_NUMBER] == null && (slot[BSP_FIELD_LOT_NUMBER] != null || slot[BSP_FIELD_SN_NUMBER] != null) select slot).ToList();
                List<XmlNode> xmlBatches = (from slot in xmlLots where slot[BSP_FIELD_BATCH_NUMBER] != null && slot[BSP_FIELD_LOT_NUMBER] == null && slot[BSP_FIELD_SN_NUMBER] == null select slot).ToList();
                List<string> itemWithBatch = (from sBat in xmlBatches select sBat[BSP_FIELD_ITEM_CODE].InnerText).Distinct().ToList();
                // Merged batch rows for shipping advice documents, keyed by optional kit path,
                // batch number, base entry and optional base line.
                Dictionary<string, XmlNode> XmlSumBatches = new Dictionary<string, XmlNode>();
                foreach (XmlNode xNode in xmlLots)
                {
                    // The enclosing Item element supplies the base entry, base line and kit path
                    // used in the merge key.
                    XmlNode itemNode = xNode.SelectSingleNode("ancestor::Item");
                    string sKey = "";
                    if (sDocumentType == DOCUMENTTYPE_WAREHOUSE_SHIPPING_ADVICE || sDocumentType == DOCUMENTTYPE_ADVANCE_SHIP_NOTICE)
                    {
                        if (xNode[BSP_FIELD_LOT_NUMBER] == null && xNode[BSP_FIELD_SN_NUMBER] == null && xNode[BSP_FIELD_BATCH_NUMBER] != null)
                        {
                            sKey = xNode[BSP_FIELD_BATCH_NUMBER].InnerText;
                            sKey = sKey + "|" + itemNode.Attributes.GetNamedItem(BSP_FIELD_BASE_ENTRY).Value;
                            if (itemNode.SelectSingleNode(BSP_FIELD_BASE_LINE) != null && !String.IsNullOrEmpty(itemNode.SelectSingleNode(BSP_FIELD_BASE_LINE).InnerXml))
                            {
                                // The item's base line is copied onto the row as an attribute, so
                                // the row keeps it after merging.
                                xNode.Attributes.SetNamedItem(CreateAtt(xNode, BSP_FIELD_BASE_LINE, itemNode.SelectSingleNode(BSP_FIELD_BASE_LINE).InnerXml));
                                sKey = sKey + "|" + itemNode.SelectSingleNode(BSP_FIELD_BASE_LINE).InnerXml;
                            }
                            if (itemNode.Attributes.GetNamedItem(CONST_XMLATTR_KITPATH) != null && !string.IsNullOrEmpty(itemNode.Attributes.GetNamedItem(CONST_XMLATTR_KITPATH).Value))
                            {
                                sKey = itemNode.Attributes.GetNamedItem(CONST_XMLATTR_KITPATH).Value + "|" + sKey;
                            }
                            if (!XmlSumBatches.ContainsKey(sKey))
                            {
                                // The first row for a key is stored as the original node, not a
                                // copy. Later quantity reductions during assignment then change
                                // that source row directly.
                                XmlSumBatches.Add(sKey, xNode);
                            }
                            else
                            {
                                // The stored node is cloned before its quantity is changed, so the
                                // first source row keeps its own value.
                                XmlNode xTemp = XmlSumBatches[sKey].Clone();
                                XmlNode xNew = xNode.Clone();
                                double dTemp = double.Parse(xTemp["Quantity"].InnerText);
                                double dCurLineQty = double.Parse(xNew["Quantity"].InnerText);
                                // For example, rows of 4 and 6 for the same key leave one stored
                                // node with quantity 10.
                                xTemp.SelectNodes("Quantity")[0].InnerXml = (dTemp + dCurLineQty).ToString();
                                XmlSumBatches[sKey] = xTemp;
                            }
                        }
                    }
                }

                // The list is rebuilt with lot and serial rows first, then batch rows. For
                // shipping advice documents these are the merged nodes, and for "Invoice" the
                // unmerged batch rows. For AR invoices no batch rows are added back.
                xmlLots.Clear();
                xmlLots.AddRange(xmlLotsWithLot);
                if (sDocumentType == DOCUMENTTYPE_WAREHOUSE_SHIPPING_ADVICE || sDocumentType == DOCUMENTTYPE_ADVANCE_SHIP_NOTICE)
                {
                    xmlLots.AddRange(XmlSumBatches.Values.ToList());
                }
                else if (sDocumentType == "Invoice")
                {
                    xmlLots.AddRange(xmlBatches);
                }

                if (!bLotOverride)
                {
                    // Allocations are looked up only without override. With override, oSO stays
                    // null and every line uses the XML rows instead.
                    oSO = this.QueryLotBySalesOrder(sBaseEntry);
                }

                SAPbobsCOM.Document_Lines oDocLines = oDocument.Lines;
                int nCounts = oDocLines.Count;
                // Per-UoM quantity information for the base document, used by GetItemPerUoM to
                // scale batch quantities.
                DataTable UoMQtyInfo = this.GetItemUOMQtyInfo(sBaseEntry, sDocumentType);
                for (int i = 0; i < nCounts; i++)
                {
                    oDocLines.SetCurrentLine(i);
                    // Without override every line is handled. With override, only lines with an
                    // item code that appears in the XML lot, serial or batch rows are handled.
                    if (!bLotOverride || (!oDocLines.ItemCode.Equals("") && (itemWithBatch.Contains(oDocLines.ItemCode) || itemWithLotSN.Contains(oDocLines.ItemCode))))
                    {
                        selectedLotSerial = new List<LotSerialNumber>();
                        selectedBatch = new List<LotSerialNumber>();
                        // The required quantity is counted down as rows are assigned. For lot and
                        // serial rows it is compared with the count of selected entries instead.
                        double dDocLineQuantity = oDocLines.Quantity;
                        if (itemWithBatch.Contains(oDocLines.ItemCode))
                        {
                            // Batch quantities are compared in the units of the XML rows, so the
                            // line quantity is multiplied by GetNumInSale. For example, a line of
                            // 2 with a factor of 12 requires 24.
                            dDocLineQuantity = GetNumInSale(oDocLines.ItemCode) * dDocLineQuantity;
                            LogTrace("required batch qty: " + dDocLineQuantity.ToString());
                        }
                        if (bLotOverride && xmlLots != null)
                        {
                            int index = 0;
                            while (index < xmlLots.Count)
                            {
                                XmlNode lot = xmlLots[index];
                                // The row is cloned so that the "//" searches below run inside the
                                // detached copy and not across the row's whole owning document.
                                XmlNode lot2 = lot.Clone();
                                XmlNode snNode = lot2.SelectSingleNode(string.Format("//{0}", BSP_FIELD_SN_NUMBER));
                                XmlNode lotNode = lot2.SelectSingleNode(string.Format("//{0}", BSP_FIELD_LOT_NUMBER));
                                XmlNode batchNode = lot2.SelectSingleNode(string.Format("//{0}", BSP_FIELD_BATCH_NUMBER));
                                sLotNumber = (lotNode == null) ? "" : lotNode.InnerText;
                                sDistNumber = (snNode == null) ? "" : snNode.InnerText;
                                sBatchNumber = (batchNode == null) ? "" : batchNode.InnerText;
                                if (!string.IsNullOrEmpty(sLotNumber) || !string.IsNullOrEmpty(sDistNumber))
                                {
                                    // A row is assigned only while fewer entries have been
                                    // selected than the line requires.
                                    if (lot[BSP_FIELD_ITEM_CODE].InnerText == oDocLines.ItemCode && selectedLotSerial.Count < dDocLineQuantity)
                                    {
                                        this.CheckLotSerialNumberAssgined(sLotNumber, sDistNumber, oDocLines.ItemCode, selectedLotSerial);
                                        double dDocLineItemUOMQty = 1;
                                        if (lot["Quantity"] != null)
                                        {
                                            //Xml assumes that Quantity is containing number in SAP based UOM.
                                            dDocLineItemUOMQty = double.Parse(lot["Quantity"].InnerText);
                                        }
                                        // CheckLotSerialNumberUsed decides whether this number may
                                        // still be assigned. If it may not, the whole method stops
                                        // with an exception.
                                        if (this.CheckLotSerialNumberUsed(lot, xmlLots, sLotNumber, sDistNumber, selectedLotSerial, assignedLotSerial, dDocLineItemUOMQty))
                                        {
                                            this.SetSerialNumber(sLotNumber, sDistNumber, oDocument.Lines, dDocLineItemUOMQty, ServiceOption);
                                        }
                                        else
                                        {
                                            throw new Exception(string.Format(MESSAGE_LOTSN_EXISTED, string.Join("/", sLotNumber, sDistNumber), oDocLines.ItemCode));
                                        }
                                    }
                                    // The scan stops as soon as the number of selected entries
                                    // equals the line quantity, leaving later rows for later
                                    // lines.
                                    if (selectedLotSerial.Count == dDocLineQuantity)
                                    {
                                        break;
                                    }
                                    else if (lot[BSP_FIELD_ITEM_CODE].InnerText != oDocLines.ItemCode)
                                    {
                                        index++;
                                        continue;
                                    }
                                }
                                else
                                {
                                    LogTrace("ipoint" + index.ToString());
                                    // Batch rows already consumed by earlier lines have quantity 0
                                    // and are skipped.
                                    if (double.Parse(lot["Quantity"].InnerText) <= 0)
                                    {
                                        index++;
                                        continue;
                                    }

                                    if (lot[BSP_FIELD_ITEM_CODE].InnerText == oDocLines.ItemCode)
                                    {
                                        CheckBatchNumberAssgined(sBatchNumber, oDocLines.ItemCode, selectedBatch);
                                        string sQty;
                                        // Each batch row covers at most what is still required.
                                        // For example, with 10 required and a row of 6, the row
                                        // assigns 6 and 4 remain for the next row.
                                        // The row keeps what it has left for later lines.
                                        if (dDocLineQuantity <= double.Parse(lot["Quantity"].InnerText))
                                        {
                                            sQty = dDocLineQuantity.ToString();
                                            // The reduction is written to the row in xmlLots
                                            // itself, so the next document line sees only what is
                                            // left.
                                            lot["Quantity"].InnerText = (double.Parse(lot["Quantity"].InnerText) - dDocLineQuantity).ToString();
                                            dDocLineQuantity = 0;
                                        }
                                        else
                                        {
                                            sQty = lot["Quantity"].InnerText;
                                            dDocLineQuantity = dDocLineQuantity - double.Parse(sQty);

                                            lot["Quantity"].InnerText = "0";
                                        }
                                        // The per-UoM factor is passed with the quantity to
                                        // SetBatchNumber.
                                        double dItemQty = GetItemPerUoM(UoMQtyInfo, oDocLines, sDocumentType);
                                        this.SetBatchNumber(sBatchNumber, sQty, oDocument.Lines, dItemQty);
                                        
                                    }
                                    // Once the line's requirement reaches zero, the scan stops
                                    // without advancing, so the same row can serve the next line.
                                    if (dDocLineQuantity == 0)
                                    {
                                        break;
                                    }
                                    index++;
                                    continue;
                                }
                            }
                            // Total quantity of the entries selected for this line.
                            double quantityInAll = selectedLotSerial.Select(l => l.Quantiy).Sum();
                            LogTrace("quantityInAll:" + quantityInAll.ToString());
                            LogTrace("remain batch qty:" + dDocLineQuantity.ToString());
                            // For lot or serial items the selected total must equal the line
                            // quantity exactly. For example, a line of 5 with entries totalling 4
                            // raises MESSAGE_LOT_MORE_LESS.
                            if (oDocLines.Quantity != quantityInAll && itemWithLotSN.Contains(oDocLines.ItemCode))
                            {
                                throw new Exception(string.Format(MESSAGE_LOT_MORE_LESS, oDocLines.ItemCode));
                            }

                            // For batch items, any required quantity left after all rows are
                            // scanned raises MESSAGE_BATCH_MORE_LESS.
                            if (itemWithBatch.Contains(oDocLines.ItemCode) && dDocLineQuantity != 0)
                            {
                                throw new Exception(string.Format(MESSAGE_BATCH_MORE_LESS, oDocLines.ItemCode));
                            }
                        }
                        else if (oSO != null)
                        {
                            // Allocation entries must match the item code, base entry and base
                            // line of the current document line.
                            IEnumerable<XElement> itemSNs = oSO.Elements().Where(itemSN => itemSN.Element(BSP_FIELD_ITEM_CODE).Value == oDocLines.ItemCode
                                && itemSN.Element(BSP_FIELD_DOC_ENTRY).Value == oDocLines.BaseEntry.ToString()
                                && itemSN.Element(BSP_FIELD_LINE_NUM).Value == oDocLines.BaseLine.ToString());
                            double dLineQuantity = oDocLines.Quantity;
                            // At most as many allocation entries as the line quantity, rounded up,
                            // are used.
                            foreach (XElement itemSN in itemSNs.Take((int)Math.Ceiling(dLineQuantity)).ToList())
                            {
                                if (itemSN.Element("ManageBy").Value == BSP_FIELD_SN_NUMBER)
                                {
                                    sLotNumber = itemSN.Element(BSP_FIELD_LOT_NUMBER).Value;
                                    sDistNumber = itemSN.Element("DistNumber").Value;
                                    double dSetQuantity = 1;
                                    if (itemSN.Element("Quantity") != null)
                                    {
                                        dSetQuantity = double.Parse(itemSN.Element("Quantity").Value);
                                    }
                                    this.SetSerialNumber(sLotNumber, sDistNumber, oDocument.Lines, dSetQuantity, ServiceOption);
                                    // A used serial entry is removed from oSO so that no later
                                    // line can take it again.
                                    itemSN.Remove();
                                }
                                else
                                {
                                    double dItemQty = GetItemPerUoM(UoMQtyInfo, oDocLines, sDocumentType);
                                    sBatchNumber = itemSN.Element("DistNumber").Value;
                                    // AllocQty is in inventory units, so it is divided by the
                                    // per-UoM factor to compare it with what the line still needs.
                                    // For example, with a line of 3, a factor of 12 and an
                                    // allocation of 48, 36 is assigned and 12 remains.
                                    if (dLineQuantity <= double.Parse(itemSN.Element("AllocQty").Value) / dItemQty)
                                    {
                                        sQuantity = (dLineQuantity * dItemQty).ToString();
                                    }
                                    else
                                    {
                                        sQuantity = itemSN.Element("AllocQty").Value;
                                    }
                                    // The remaining line quantity is reduced in line units. For
                                    // example, 48 taken with a factor of 12 removes 4 from the
                                    // line.
                                    dLineQuantity = dLineQuantity - double.Parse(sQuantity) / dItemQty;
                                    // The allocation is reduced by what was taken from it.
                                    itemSN.Element("AllocQty").Value = (double.Parse(itemSN.Element("AllocQty").Value) - double.Parse(sQuantity)).ToString();
                                    // sQuantity is already in inventory units here, so a factor of
                                    // 1 is passed to SetBatchNumber.
                                    this.SetBatchNumber(sBatchNumber, sQuantity, oDocument.Lines, 1);

                                    if (double.Parse(itemSN.Element("AllocQty").Value) <= 0)
                                    {
                                        // An exhausted allocation is removed from oSO. A partly
                                        // used one stays with its reduced AllocQty for later
                                        // lines.
                                        itemSN.Remove();
                                    }
                                    // The line is covered, so no further allocation is taken.
                                    if (dLineQuantity <= 0)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The end is logged only when no exception was thrown above.
            LogMethodEnded(_sCLASS_NAME, _sMETHOD_NAME);
        }
        #endregion
    }
}
