/*
 * Builds the bin allocations for each line of a B1 document from XML allocation entries for a pick
 * ticket, and writes them into each line's BinAllocations collection. For each line it keeps the
 * entries that match the line, merges entries that share a bin, and then reconciles them with the
 * line. Plain items have their quantities topped up from listed bins and then from FillGap's
 * database lookup, or trimmed. Serial, lot and batch items are instead matched against the line's
 * own number rows, and unmatched numbers go to AllocateNewSnB. Partial and over allocation are
 * only logged, once, after every line is done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Obdalia.Int.Platform.BSPPlugin;
using Obdalia.Pub.Utils;
using System.Data;
using System.Data.SqlClient;
using SAPbobsCOM;
using System.Globalization;

namespace Obdalia.Int.Platform.BSPSAPB1
{
    /*
     * This project is for SAP B1
     */
    public partial class BSPSAPB1 : BSPPlugin.BSPBasePlugin
    {
        /// <summary>
        /// Works line by line and mutates the XElements it is given: merged quantities, added
        /// base-line elements and rewritten base line numbers all land in xmlBinAllocation's
        /// entries. Any unparsable quantity, or a serial or batch line left with no allocation,
        /// throws and stops the whole document.
        /// </summary>
        private void ProcessBinAllocation(string sPickTicket, XElement xmlBinAllocation, Documents oDocument)
        {
            string sMETHOD_NAME = "ProcessBinAllocation()";
            LogMethodStarted(_sCLASS_NAME, sMETHOD_NAME);

            Document_Lines oDocumentLines = oDocument.Lines;
            int iDocumentLineCount = oDocumentLines.Count;
            bool hasPartialAllocated = false;
            bool hasOverAllocated = false;
            // Read once per document. It decides whether serial rows are matched by manufacturer
            // or internal serial number, and whether usNone copies each row's quantity into its
            // allocation.
            BoUniqueSerialNumber uniqueSerialType = _oCompany.GetCompanyService().GetAdminInfo().UniqueSerialNo;
            for (int iDocumentLineIndex = 0; iDocumentLineIndex < iDocumentLineCount; iDocumentLineIndex++)
            {
                // Lines is a cursor, so SetCurrentLine must run before Quantity, ItemCode,
                // BaseLine or the number collections are read for this line.
                oDocumentLines.SetCurrentLine(iDocumentLineIndex);
                double dQty = oDocumentLines.Quantity;
                List<XElement> curBinAlloc = new List<XElement>();
                // An entry is kept only when its item code, base line number and OrderEntry
                // elements all exist and their text equals the line's ItemCode, BaseLine and
                // BaseEntry. The comparison is plain string equality, so BaseLine 2 matches "2"
                // but not "02".
                List<XElement> xBinAlloc = xmlBinAllocation.Elements().Where(alloc =>
                {
                    if (alloc.Element(BSP_FIELD_ITEM_CODE) != null && alloc.Element(BSP_FIELD_ITEM_CODE).Value == oDocumentLines.ItemCode
                    && alloc.Element(BSP_FIELD_BASE_LINE_NUM) != null)
                    {
                        if (alloc.Element(BSP_FIELD_BASE_LINE_NUM).Value == oDocumentLines.BaseLine.ToString() &&
                            alloc.Element("OrderEntry") != null)
                        {
                            return alloc.Element("OrderEntry").Value == oDocumentLines.BaseEntry.ToString();
                        }
                    }
                    return false;
                }).ToList();
                // A line with no matching entries gets no bin allocation and is left unchanged.
                if (xBinAlloc != null && xBinAlloc.Count > 0)
                {
                    List<XElement> mergedBinAlloc = new List<XElement>();
                    bool isSN;
                    // Only the first entry is inspected. isSN is false only when its serial, lot
                    // and batch numbers are all empty, which sends the line down the
                    // plain-quantity path; any one of them being set selects a number-matching
                    // path.
                    if (string.IsNullOrEmpty(xBinAlloc.Select(e => e.Element(BSP_FIELD_SN_NUMBER).Value).FirstOrDefault()) &&
                        string.IsNullOrEmpty(xBinAlloc.Select(e => e.Element(BSP_FIELD_LOT_NUMBER).Value).FirstOrDefault()))
                    {
                        isSN = !string.IsNullOrEmpty(xBinAlloc.Select(e => e.Element(BSP_FIELD_BATCH_NUMBER).Value).FirstOrDefault());
                    }
                    else
                    {
                        isSN = true;
                    }
                    // Merging keeps the first entry seen per key and adds later quantities into
                    // it. An entry with a nonzero SNB entry merges only with one having the same
                    // SNB entry and bin. Any other entry merges with the first kept entry in the
                    // same bin, whatever its SNB entry. Example: bin "A" with 3 and bin "A" with 2
                    // leave one entry with 5.
                    xBinAlloc.ForEach(e =>
                    {
                        string sSnb = e.Element(BSP_FIELD_SNB_ENTRY) == null ? string.Empty : e.Element(BSP_FIELD_SNB_ENTRY).Value;
                        string sBin = e.Element(BSP_FIELD_BIN_CODE) == null ? string.Empty : e.Element(BSP_FIELD_BIN_CODE).Value;
                        XElement binAlloc = null;
                        if (!string.IsNullOrEmpty(sSnb) && sSnb != "0")
                        {
                            binAlloc = mergedBinAlloc.Where(alloc => alloc.Element(BSP_FIELD_SNB_ENTRY) != null && alloc.Element(BSP_FIELD_SNB_ENTRY).Value == sSnb
                                                                  && alloc.Element(BSP_FIELD_BIN_CODE) != null && alloc.Element(BSP_FIELD_BIN_CODE).Value == sBin).FirstOrDefault();
                        }
                        else
                        {
                            binAlloc = mergedBinAlloc.Where(alloc => alloc.Element(BSP_FIELD_BIN_CODE) != null && alloc.Element(BSP_FIELD_BIN_CODE).Value == sBin).FirstOrDefault();
                        }
                        if (binAlloc != null)
                        {
                            double binQty = 0, woQty = 0;
                            if (Double.TryParse(binAlloc.Element("Quantity").Value, out binQty) &&
                                Double.TryParse(e.Element("Quantity").Value, out woQty))
                            {
                                binAlloc.Element("Quantity").Value = (binQty + woQty).ToString();
                            }
                            else
                            {
                                // Thrown when either the kept or the incoming quantity does not
                                // parse as a double.
                                throw new Exception(string.Format("Invalid quantity in bin allocation for item {0}", e.Element(BSP_FIELD_ITEM_CODE).Value));
                            }
                        }
                        else
                        {
                            mergedBinAlloc.Add(e);
                        }
                    });
                    // The warehouse, item and base line passed to FillGap and AllocateNewSnB are
                    // taken from the first merged entry only.
                    string sWhsCode = mergedBinAlloc.Select(e => e.Element(BSP_FIELD_WHS_CODE).Value).FirstOrDefault();
                    string sItemCode = mergedBinAlloc.Select(e => e.Element(BSP_FIELD_ITEM_CODE).Value).FirstOrDefault();
                    string sBaseLine = mergedBinAlloc.Select(e => e.Element(BSP_FIELD_BASE_LINE_NUM).Value).FirstOrDefault();
                    double qtyInPT = 0;
                    mergedBinAlloc.ForEach(e => qtyInPT += Double.Parse(e.Element("Quantity").Value));

                    if (!isSN)
                    {
                        // Shortfall: each listed bin is raised toward its on-hand before new bins
                        // are sought. Example: dQty 10 with bins at qty 4 onHand 5 and qty 3
                        // onHand 3 gives gap 3. The first bin is raised to 5, leaving gap 2, and
                        // the second is already full. FillGap is then asked for 2.
                        if (qtyInPT < dQty) //if lesser then fill gap
                        {
                            hasPartialAllocated = true;
                            double gap = dQty - qtyInPT;
                            // The gap stays above zero only when the loop finished without
                            // breaking, so FillGap always receives every merged bin here and will
                            // not pick one of them again.
                            List<string> curBins = new List<string>();
                            //adjust Qty in current mergedBinAlloc
                            foreach (XElement binAlloc in mergedBinAlloc)
                            {
                                double onHand = Double.Parse(binAlloc.Element(BSP_FIELD_ON_HAND_QUANTITY).Value);
                                double qty = Double.Parse(binAlloc.Element("Quantity").Value);
                                curBins.Add(binAlloc.Element(BSP_FIELD_BIN_ABS_ENTRY).Value);
                                if (onHand - qty >= gap)
                                {
                                    binAlloc.Element("Quantity").Value = (qty + gap).ToString();
                                    gap = 0;
                                    break;
                                }
                                else
                                {
                                    binAlloc.Element("Quantity").Value = (onHand).ToString();
                                    gap = gap - (onHand - qty);
                                }
                            }
                            if (gap > 0)
                            {
                                //need more bin allocation
                                FillGap(sItemCode, sWhsCode, sBaseLine, gap, dQty, curBins, ref mergedBinAlloc);
                            }
                        }
                        // Surplus is removed from the front of the list. Example: qtyInPT 12, dQty
                        // 10 and bins of 1 and 11 give gap 2. The first bin (1 ≤ 2) is dropped,
                        // leaving gap 1, and the second is cut to 10. Both conditions compare the
                        // same values, so at most one of the two branches runs.
                        if (qtyInPT > dQty) //if overallocated, then shink gap
                        {
                            hasOverAllocated = true;
                            double gap = qtyInPT - dQty;
                            List<string> emptyBins = new List<string>();
                            foreach (XElement binAlloc in mergedBinAlloc)
                            {
                                if (gap <= 0)
                                {
                                    break;
                                }
                                double binQty = Double.Parse(binAlloc.Element("Quantity").Value);
                                if (binQty > gap)
                                {
                                    binAlloc.Element("Quantity").Value = (binQty - gap).ToString();
                                    gap = 0;
                                    break;
                                }
                                else
                                {
                                    emptyBins.Add(binAlloc.Element(BSP_FIELD_BIN_ABS_ENTRY).Value);
                                    gap -= binQty;
                                }
                            }
                            if (emptyBins.Count > 0)
                            {
                                emptyBins.ForEach(e =>
                                {
                                    // Removal is by bin abs entry and takes the first entry with
                                    // that value.
                                    XElement remove = mergedBinAlloc.Where(m => m.Element(BSP_FIELD_BIN_ABS_ENTRY).Value == e)
                                                                    .Select(m => m).FirstOrDefault();
                                    if (remove != null)
                                    {
                                        mergedBinAlloc.Remove(remove);
                                    }
                                });
                            }
                        }
                        curBinAlloc = mergedBinAlloc;
                    }
                    else if (string.IsNullOrEmpty(xBinAlloc.Select(e => e.Element(BSP_FIELD_BATCH_NUMBER).Value).FirstOrDefault()))
                    {
                        // When the first entry has a serial number, matching is by serial.
                        // Otherwise it is by lot number against each row's BatchID.
                        bool isSerialManaged = !string.IsNullOrEmpty(xBinAlloc.Select(e => e.Element(BSP_FIELD_SN_NUMBER).Value).FirstOrDefault());
                        int iSnNum = oDocumentLines.SerialNumbers.Count;
                        List<XElement> tmpSnBinAlloc = new List<XElement>();
                        // Here the flags only record the mismatch. Quantities are not rebalanced
                        // against dQty; each allocation instead follows the serial row it matches.
                        if (qtyInPT < dQty) //if lesser
                        {
                            hasPartialAllocated = true;
                        }
                        if (qtyInPT > dQty) //if overallocated
                        {
                            hasOverAllocated = true;
                        }
                        Dictionary<string, double> newSNs = new Dictionary<string, double>();
                        Dictionary<string, int> newSNLines = new Dictionary<string, int>();
                        // Each serial row that finds an entry tags that entry with the row index
                        // as its SNB base line. Rows that find none are collected by number, with
                        // their row index and quantity. A number repeated among the unmatched rows
                        // makes Dictionary.Add throw.
                        for (int idx = 0; idx < iSnNum; idx++)
                        {
                            oDocumentLines.SerialNumbers.SetCurrentLine(idx);
                            string sSerNo = uniqueSerialType == BoUniqueSerialNumber.usMfrSerialNo ? oDocumentLines.SerialNumbers.ManufacturerSerialNumber :
                                                                                                 oDocumentLines.SerialNumbers.InternalSerialNumber;
                            string sBatchNo = oDocumentLines.SerialNumbers.BatchID;
                            double dSerQty = oDocumentLines.SerialNumbers.Quantity;
                            if (isSerialManaged && string.IsNullOrEmpty(sSerNo))
                            {
                                continue;
                            }
                            if (!isSerialManaged && string.IsNullOrEmpty(sBatchNo))
                            {
                                continue;
                            }
                            // Only the first entry carrying this number is used.
                            XElement binAlloc = (isSerialManaged ? mergedBinAlloc.Where(e => e.Element(BSP_FIELD_SN_NUMBER).Value == sSerNo).Select(e => e).FirstOrDefault() :
                                                                         mergedBinAlloc.Where(e => e.Element(BSP_FIELD_LOT_NUMBER).Value == sBatchNo).Select(e => e).FirstOrDefault());
                            if (binAlloc != null)
                            {
                                binAlloc.Add(new XElement(BSP_FIELD_SNB_BASE_LINE) { Value = idx.ToString() });
                                if (uniqueSerialType == BoUniqueSerialNumber.usNone)
                                {
                                    binAlloc.Element("Quantity").Value = dSerQty.ToString();
                                }
                                tmpSnBinAlloc.Add(binAlloc);
                            }
                            else
                            {
                                newSNLines.Add(isSerialManaged ? sSerNo : sBatchNo, idx);
                                newSNs.Add(isSerialManaged ? sSerNo : sBatchNo, dSerQty);
                            }
                        }
                        // tmpSnBinAlloc is passed by ref so that allocations for the unmatched
                        // numbers can be added to it before the emptiness check below.
                        if (newSNLines.Count > 0)
                        {
                            //allocate new Snb
                            AllocateNewSnB(sItemCode, sWhsCode, newSNLines, sBaseLine, isSerialManaged, ref tmpSnBinAlloc, uniqueSerialType, newSNs);
                        }
                        // Reached when neither the matched rows nor AllocateNewSnB produced any
                        // allocation for this line.
                        if (tmpSnBinAlloc == null || tmpSnBinAlloc.Count == 0)
                        {
                            //not able to allocate then quit
                            throw new Exception("There's no Serial/Batch numbers allocated in line. Check if you assigned serial/lot in 945 or sales order.");
                        }
                        curBinAlloc = tmpSnBinAlloc;
                    }
                    else
                    {
                        // Same scheme over the line's BatchNumbers rows. The differences are that
                        // matching uses the batch number element, the row quantity is always
                        // copied into the allocation, and false is passed as the serial flag.
                        int iSnNum = oDocumentLines.BatchNumbers.Count;
                        List<XElement> tmpSnBinAlloc = new List<XElement>();
                        if (qtyInPT < dQty) //if lesser
                        {
                            hasPartialAllocated = true;
                        }
                        if (qtyInPT > dQty) //if overallocated
                        {
                            hasOverAllocated = true;
                        }
                        Dictionary<string, double> newSNs = new Dictionary<string, double>();
                        Dictionary<string, int> newSNLines = new Dictionary<string, int>();
                        for (int idx = 0; idx < iSnNum; idx++)
                        {
                            oDocumentLines.BatchNumbers.SetCurrentLine(idx);
                            string sBatchNo = oDocumentLines.BatchNumbers.BatchNumber;
                            double dSerQty = oDocumentLines.BatchNumbers.Quantity;
                            if (string.IsNullOrEmpty(sBatchNo))
                            {
                                continue;
                            }
                            XElement binAlloc = mergedBinAlloc.Where(e => e.Element(BSP_FIELD_BATCH_NUMBER).Value == sBatchNo).Select(e => e).FirstOrDefault();
                            if (binAlloc != null)
                            {
                                binAlloc.Add(new XElement(BSP_FIELD_SNB_BASE_LINE) { Value = idx.ToString() });
                                binAlloc.Element("Quantity").Value = dSerQty.ToString();
                                tmpSnBinAlloc.Add(binAlloc);
                            }
                            else
                            {
                                newSNLines.Add(sBatchNo, idx);
                                newSNs.Add(sBatchNo, dSerQty);
                            }
                        }
                        if (newSNLines.Count > 0)
                        {
                            //allocate new Snb
                            AllocateNewSnB(sItemCode, sWhsCode, newSNLines, sBaseLine, false, ref tmpSnBinAlloc, uniqueSerialType, newSNs);
                        }
                        if (tmpSnBinAlloc == null || tmpSnBinAlloc.Count == 0)
                        {
                            //not able to allocate then quit
                            throw new Exception("There's no Serial/Batch numbers allocated in line. Check if you assigned serial/lot in 945 or sales order.");
                        }
                        curBinAlloc = tmpSnBinAlloc;
                    }
                    // The entry's base line number is overwritten with this line's index in
                    // oDocument, replacing the source order's line number used earlier for
                    // matching.
                    foreach (XElement binAlloc in curBinAlloc)
                    {
                        XElement eBaseLineNum = binAlloc.Element(BSP_FIELD_BASE_LINE_NUM);
                        if (eBaseLineNum != null)
                        {
                            eBaseLineNum.Value = iDocumentLineIndex.ToString();
                        }
                        else
                        {
                            XElement eBaseLineNum2 = new XElement(BSP_FIELD_BASE_LINE_NUM);
                            eBaseLineNum2.Value = iDocumentLineIndex.ToString();
                        }
                        // Every child element is handed to SetValue with its element name as the
                        // property name, including ones added above such as the SNB base line.
                        foreach (XElement item in binAlloc.Elements())
                        {
                            SetValue(item.Name.ToString(), item.Value, oDocument.Lines.BinAllocations, typeof(IDocumentLinesBinAllocations));
                        }
                        //Add bin allocation for delivery
                        oDocument.Lines.BinAllocations.Add();
                    }
                }
            }
            // The flags accumulate over all lines, so each message is logged at most once per pick
            // ticket.
            if (hasOverAllocated)
            {
                LogMessage(string.Format(MESSAGE_OVER_ALLOCATION, sPickTicket));
            }
            if (hasPartialAllocated)
            {
                LogMessage(string.Format(MESSAGE_PARTIAL_ALLOCATION, sPickTicket));
            }
            LogMethodEnded(_sCLASS_NAME, sMETHOD_NAME);
        }


        /// <summary>
        /// Covers the gap with bins that are not in curBins, one bin per call, recursing until the
        /// gap is met. Each new row gets a Quantity of min(gap, on-hand) and is appended to
        /// mergedBinAlloc. Example: gap 5 and a bin with 3 on hand adds 3, leaves gap 2, records
        /// that bin in curBins and recurses.
        /// </summary>
        private void FillGap(string sItemCode, string sWhsCode, string baseLine, double gap, double shiQty, List<string> curBins, ref List<XElement> mergedBinAlloc, bool inventoryChecked = false)
        {
            string sMETHOD_NAME = "FillGap()";
            LogMethodStarted(_sCLASS_NAME, sMETHOD_NAME);
            // The first call checks that unfrozen on-hand across the whole warehouse covers
            // shiQty, the full line quantity rather than just the gap. Recursive calls pass true
            // to skip this check.
            if (!inventoryChecked)
            {
                string sqlSufficentInventory = @"SELECT [ItemCode]
FROM [OIBQ]
WHERE [Freezed] = 'N' AND [ItemCode] = '{0}' AND [WhsCode] = '{1}'
GROUP BY [ItemCode]
HAVING SUM([OnHandQty]) >= {2}";
                XElement eInventory = ExcuteGetXElement(string.Format(sqlSufficentInventory, EscapeSqlText(sItemCode), EscapeSqlText(sWhsCode), shiQty), "OIBQ", sMETHOD_NAME);
                inventoryChecked = eInventory != null && eInventory.Elements() != null && eInventory.Elements().Count() > 0;
            }
            //proceed if sufficent inventory
            if (inventoryChecked)
            {
                // Bin entries are normalised by ToSqlInteger before being placed in the NOT IN
                // list; a value that is not an integer becomes NULL.
                string binAbslist = string.Join(",", curBins.Select(bin => ToSqlInteger(bin)));
                // TOP 1 with no ORDER BY, so the server chooses which eligible bin comes back. The
                // row's columns become the new entry's child elements, which ProcessBinAllocation
                // later writes out by name.
                string sqlAvaliableBins = @"SELECT TOP 1 [ItemCode],[BinAbs] AS [BinAbsEntry], [OnHandQty], [WhsCode], {0} as [BaseLineNumber]
FROM [OIBQ]
WHERE [Freezed] = 'N' AND [ItemCode] = '{1}' AND [WhsCode] = '{2}' AND [OnHandQty] > 0 AND
[BinAbs] NOT IN ({3})";
                XElement bins = ExcuteGetXElement(string.Format(sqlAvaliableBins, ToSqlInteger(baseLine), EscapeSqlText(sItemCode), EscapeSqlText(sWhsCode), binAbslist), "OIBQ", sMETHOD_NAME);
                if (bins != null && bins.Elements() != null && bins.Elements().Count() > 0)
                {
                    XElement newBin = bins.Elements().FirstOrDefault();
                    double binOnHand = Double.Parse(newBin.Element(BSP_FIELD_ON_HAND_QUANTITY).Value);
                    // When this bin covers the rest, only the gap is taken and the recursion ends.
                    if (binOnHand >= gap)
                    {
                        newBin.Add(new XElement("Quantity") { Value = gap.ToString() });
                        mergedBinAlloc.Add(newBin);
                    }
                    else
                    {
                        newBin.Add(new XElement("Quantity") { Value = binOnHand.ToString() });
                        mergedBinAlloc.Add(newBin);
                        gap -= binOnHand;
                        curBins.Add(newBin.Element(BSP_FIELD_BIN_ABS_ENTRY).Value);
                        FillGap(sItemCode, sWhsCode, baseLine, gap, shiQty, curBins, ref mergedBinAlloc, inventoryChecked);
                    }
                }
                else
                {
                    // Thrown when the warehouse total passed the check but no further unlisted bin
                    // with stock remains.
                    throw new Exception("There's no enough inventory for item '" + sItemCode + "' in Warehouse '" + sWhsCode + "' for bin allocation.");
                }
            }
            else
            {
                // Thrown when unfrozen on-hand in the warehouse is below the full line quantity.
                throw new Exception("There's no enough inventory for item '" + sItemCode + "' in Warehouse '" + sWhsCode + "' for bin allocation.");
            }
            LogMethodEnded(_sCLASS_NAME, sMETHOD_NAME);
        }

        /// <summary>
        /// Doubling each single quote keeps the value inside the quoted SQL literal it is formatted
        /// into. Null is returned as is, and string.Format renders it as empty text.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Parses as a long with the invariant culture and returns its canonical digits, or the
        /// text NULL if parsing fails. Example: " 42 " gives "42" because Integer style allows
        /// surrounding whitespace, while "4a" gives NULL.
        /// </summary>
        private static string ToSqlInteger(string value)
        {
            long number;
            return long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) ? number.ToString(CultureInfo.InvariantCulture) : "NULL";
        }
    }
}
