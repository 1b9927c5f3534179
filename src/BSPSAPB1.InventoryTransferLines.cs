/*
 * Checks inventory transfer lines sent as XML against the inventory transfer request they copy
 * from, and prepares them for posting. CheckInventoryTransferLines first has MergeDuplicateLines
 * validate each line and fold repeated lines together, and has GetExistingITLines read the
 * quantities already transferred from the same request. It then rewrites each line's base fields,
 * passes lots and bin allocations to helper methods, and compares new plus earlier quantity with
 * the requested quantity. Over-receiving throws, while a receipt short of the full request only
 * adds a warning to _WarningMessageList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SAPbobsCOM;
using Obdalia.Int.Platform.BSPPlugin;
using System.Xml.Linq;

namespace Obdalia.Int.Platform.BSPSAPB1
{
    public partial class BSPSAPB1 : BSPBasePlugin
    {
        #region CheckIT 

        /// <summary>
        /// Works on the request's own Lines cursor and edits the XML nodes in place.
        /// bOverrideLotSerial and bBaseOnPT choose how lots are handled, oPTDocument is read only
        /// when bBaseOnPT is set, and bFromBin/bToBin are passed through to the merge and bin
        /// helpers.
        /// </summary>
        private void CheckInventoryTransferLines(StockTransfer oITRDocument, List<XmlNode> xLines, bool bOverrideLotSerial, bool bBaseOnPT, PickLists oPTDocument, bool bFromBin, bool bToBin)
        {
            var sMETHOD_NAME = "CheckInventoryTransferLines()";
            LogMethodStarted(_sCLASS_NAME, sMETHOD_NAME);
            var sDocNum = oITRDocument.DocNum.ToString();
            var sBaseEntry = oITRDocument.DocEntry.ToString();
            var isPartial = false;
            // Child elements with these names are stripped from every incoming line before it goes
            // on.
            List<string> lstInInv = new List<string> { "LineStatus", "InventoryQuantity", "RemainingOpenQuantity", "RemainingOpenInventoryQuantity" };
            List<string> itLines = new List<string>();


            // Lot data from the request, keyed by line number text, so it can be looked up with
            // the incoming BaseLine value.
            Dictionary<string, List<LotSerialBatchNumber>> lines_913_Lots = new Dictionary<string, List<LotSerialBatchNumber>>();
            //For PT type 977
            Dictionary<string, DocumentLinesBinAllocations> dicLines_914_Bins = new Dictionary<string, DocumentLinesBinAllocations>();
            // Total quantity already transferred for each request line, keyed by base line text.
            Dictionary<string, double> dicProcessedQty = new Dictionary<string, double>();
            // Reset on every call, so rollback data from an earlier document never carries over.
            _dicITRLotsRollBack = new Dictionary<string, List<ITRSerialBatch>>();

            // Earlier transfer rows that point at this request; a null result skips the
            // over-receive totals.
            XElement itrLines = GetExistingITLines(sBaseEntry);

            // Must run before the quantity checks, because duplicates are summed here. It also
            // throws on a missing item code, base line or quantity, on an out-of-range line and on
            // an item mismatch.
            xLines = MergeDuplicateLines(oITRDocument, xLines, bBaseOnPT, bFromBin, bToBin);

            // Reset on every call like the rollback data; only the override scenario fills it
            // (ProcessUpdatedLots).
            _dicITRLotsUpdate = new Dictionary<string, List<ITRSerialBatch>>();

          //Get Lots

            GetLots(oITRDocument, ref lines_913_Lots);

            //Get Bins
            if (bBaseOnPT)
            {
                // Pick list bin allocations are only loaded when the transfer is based on a pick
                // list; otherwise the dictionary stays empty.
                GetBins(oPTDocument, ref dicLines_914_Bins, sBaseEntry);
            }

            //Create Bin Location List and check batch
            List<string> binCodes = new List<string>();
            List<string> sers = new List<string>();
            List<string> bats = new List<string>();

            // Gathers distinct bin codes from every line so they can be resolved with a single
            // lookup.
            xLines.ForEach(e =>
            {
                //To make bin location list
                if (e.SelectNodes(XML_BIN_ALLOCATION) != null)
                    foreach (XmlNode bin in e.SelectNodes(XML_BIN_ALLOCATION))
                    {
                        XmlNode xBin = bin.SelectSingleNode(BSP_FIELD_BIN_CODE);

                        if (xBin != null && !(binCodes.Contains(xBin.InnerText)))
                        {
                            binCodes.Add(xBin.InnerText);
                        }
                    }

                if (e.SelectNodes(XML_LOT) != null)
                {
                    foreach (XmlNode lot in e.SelectNodes(XML_LOT))
                    {
                        XmlNode xSer = lot.SelectSingleNode("InternalSerialNumber");
                        XmlNode xBat = lot.SelectSingleNode("BatchNumber");

                        if (xSer != null && !(sers.Contains(xSer.InnerText)))
                        {
                            sers.Add(xSer.InnerText);
                        }

                        if (xBat != null && !(bats.Contains(xBat.InnerText)))
                        {
                            bats.Add(xBat.InnerText);
                        }
                    }
                }
            });

            //Get Bin Code ID from BinLocation table
            Dictionary<string, string> binLocInfo = null;
            // Looked up only when at least one bin code was sent; otherwise binLocInfo stays null
            // when passed to ProcessITBinAllocations.
            if (binCodes.Count > 0)
                binLocInfo = GetBinLocations(binCodes);

            //Check Over Receive
            if (itrLines != null)
            {
                foreach (XElement y in itrLines.Elements())
                {
                    if (y.Element(BSP_FIELD_BASE_LINE) != null)
                    {
                        var iQuantity = double.TryParse(y.Element("Quantity").Value, out double _quan) ? _quan : 0;
                        var sBL = y.Element(BSP_FIELD_BASE_LINE).Value;

                        if (dicProcessedQty.Keys.Contains(sBL))
                            dicProcessedQty[sBL] += iQuantity;
                        else
                            dicProcessedQty.Add(sBL, iQuantity);
                    }
                }
            }

            foreach (XmlNode xITRLine in xLines)
            {
                XmlNode xBaseLine = xITRLine.SelectSingleNode(BSP_FIELD_BASE_LINE);
                XmlNode xItCode = xITRLine.SelectSingleNode(BSP_FIELD_ITEM_CODE);
                XmlNode xQuantity = xITRLine.SelectSingleNode("Quantity");
                XmlNode xBaseType = xITRLine.SelectSingleNode("BaseType");
                XmlNode xBaseEntry = xITRLine.SelectSingleNode(BSP_FIELD_BASE_ENTRY);

                // MergeDuplicateLines has already made sure this element exists and is non-empty.
                string sBaseLine = xBaseLine.InnerText;
                // Recorded so the completeness check below knows which request lines were sent.
                itLines.Add(sBaseLine);

                // The base line number is used as a position in the request's lines;
                // MergeDuplicateLines already checked that it is below Lines.Count. After this
                // call, Lines.Quantity is the requested quantity for the line.
                oITRDocument.Lines.SetCurrentLine(int.Parse(sBaseLine));
                var iNewlineQuantity = double.TryParse(xQuantity.InnerText, out double _newquan) ? _newquan : 0;
                var iOrgQuantity = dicProcessedQty.Keys.Contains(sBaseLine) ? dicProcessedQty[sBaseLine] : 0;
                var dQuantity = oITRDocument.Lines.Quantity;

                // Bin allocation nodes are taken into a list before the line is edited and are
                // handed to ProcessITBinAllocations.
                List<XmlNode> xBinAllocation = xITRLine.SelectNodes(XML_BIN_ALLOCATION).Cast<XmlNode>().ToList();

                //Remove Inventory Transfer invisible fiels
                foreach (XmlNode x in xITRLine.ChildNodes.Cast<XmlNode>().ToList())
                {
                    // The list is copied before this loop, so removing children here does not
                    // disturb the enumeration.
                    if (lstInInv.Contains(x.Name.ToString()))
                    {
                        xITRLine.RemoveChild(x);
                    }
                }

                //Create BaseEntry
                if (xBaseEntry == null)
                {
                    // BaseEntry always ends up as the request's DocEntry, whether it was missing
                    // or sent with another value.
                    XmlNode baseEntry = xITRLine.OwnerDocument.CreateNode(XmlNodeType.Element, BSP_FIELD_BASE_ENTRY, null);
                    baseEntry.InnerText = sBaseEntry;
                    xITRLine.AppendChild(baseEntry);
                }
                else
                    xBaseEntry.InnerText = sBaseEntry;

                // BaseType is likewise forced to the request type on every line.
                if (xBaseType == null)
                {
                    XmlNode baseType = xITRLine.OwnerDocument.CreateNode(XmlNodeType.Element, "BaseType", null);
                    baseType.InnerText = "InventoryTransferRequest";
                    xITRLine.AppendChild(baseType);
                }
                else
                    xBaseType.InnerText = "InventoryTransferRequest";


                //Set Lots and Bins Allocation
                if (!bOverrideLotSerial || bBaseOnPT)
                {
                    // Without the override, or when based on a pick list, the sent lots are
                    // checked against the request's lots. Lines that have no lots on the request
                    // skip lot handling entirely.
                    if (lines_913_Lots.Keys.Contains(sBaseLine))
                    {
                        CheckITLots(xITRLine.SelectNodes(XML_LOT).Cast<XmlNode>().ToList(), lines_913_Lots[sBaseLine], sDocNum);
                    }
                }
                else
                {
                    if (lines_913_Lots.Keys.Contains(sBaseLine))
                    {
                        // The first request lot decides the item kind: a non-empty BatchNum marks
                        // batch handling, and an empty one marks serial handling.
                        var firstLot = lines_913_Lots[sBaseLine].FirstOrDefault();
                        // Added to determine item is a B item in override lot serial scenario
                        bool isItemNumInBatchWithSerial = !string.IsNullOrEmpty(firstLot.BatchNum)? true : false;
                        ProcessUpdatedLots(xITRLine, isItemNumInBatchWithSerial, lines_913_Lots);                       
                    }
                }
                
                // Bins are processed for every line, whichever lot branch ran above.
                ProcessITBinAllocations(xITRLine, xBinAllocation, dicLines_914_Bins, binLocInfo, bFromBin, bToBin
                );                              

                // Example: requested 10 with 4 already transferred. A new quantity of 7 gives 11
                // and throws, 5 gives 9 and marks the receipt partial, and 6 matches exactly and
                // changes nothing.
                if (iNewlineQuantity + iOrgQuantity > dQuantity)
                {
                    //ERROR Over recieve
                    throw new Exception(string.Format(MESSAGE_IT_OVER_RECEIVE_ERROR, xItCode.InnerText, sBaseLine));
                }
                else if (iNewlineQuantity + iOrgQuantity < dQuantity)
                    isPartial = true;
            }

            // Even when every sent line is complete, a request line that was not sent makes the
            // receipt partial, unless earlier transfers already cover its quantity.
            if (!isPartial)
            {
                //Check all lines in Inventory Transfer Request are send to DI api (Full Receive or Partial Receive)
                for (int i = 0; i < oITRDocument.Lines.Count; i++)
                {
                    oITRDocument.Lines.SetCurrentLine(i);
                    if (!itLines.Contains(oITRDocument.Lines.LineNum.ToString()))
                    {
                        if (dicProcessedQty.Keys.Contains(oITRDocument.Lines.LineNum.ToString()) && dicProcessedQty.Keys.Contains(oITRDocument.Lines.LineNum.ToString()))
                        {
                            // Example: a request line of 8 with 8 already transferred is treated
                            // as complete and skipped.
                            if (dicProcessedQty[oITRDocument.Lines.LineNum.ToString()] >= oITRDocument.Lines.Quantity)
                                continue;
                        }

                        isPartial = true;
                        break;
                    }
                }
            }

            // A partial receipt is only a warning; processing continues.
            if (isPartial)
            {
                //Partial Received
                _WarningMessageList.Add(string.Format(MESSAGE_IT_PARTIAL_WARNING, sDocNum));

            }
            LogMethodEnded(_sCLASS_NAME, sMETHOD_NAME);

        }

        /// <summary>
        /// Reads the earlier transfer lines whose base entry is the given request entry, as an
        /// XElement of WTR1 rows, or whatever ExcuteGetXElement returns when nothing is found.
        /// </summary>
        private XElement GetExistingITLines(string sBaseEntry)
        {
            var sMETHOD_NAME = "GetExistingITLines()";
            LogMethodStarted(_sCLASS_NAME, sMETHOD_NAME);

            // If the text does not parse, iBaseEntry stays 0. Only the parsed integer goes into
            // the SQL text.
            int.TryParse(sBaseEntry, out int iBaseEntry);
            XElement retlines = ExcuteGetXElement(string.Format(@"SELECT [DocEntry],[LineNum],[BaseLine],[Quantity] FROM [WTR1] WHERE [BaseEntry] = {0} AND [BaseType] = 1250000001 ", iBaseEntry), "WTR1", sMETHOD_NAME);

            LogMethodEnded(_sCLASS_NAME, sMETHOD_NAME);
            return retlines;
        }

        /// <summary>
        /// Validates each incoming line against the request, checks its bin allocations against its
        /// own lots, and folds any line matching an earlier one into that earlier node. It returns
        /// the kept lines in order of first appearance and also removes the merged duplicates from
        /// the caller's xLines list.
        /// </summary>
        private List<XmlNode> MergeDuplicateLines(StockTransfer oITRDocument, List<XmlNode> xLines, bool bBaseOnPT, bool bFromBin, bool bToBin)
        {
            var sMETHOD_NAME = "MergeDuplicateLines()";
            LogMethodStarted(_sCLASS_NAME, sMETHOD_NAME);

            List<XmlNode> retLine = new List<XmlNode>();
            var sDocNum = oITRDocument.DocNum.ToString();

            // Iterates over a copy, because merged duplicates are removed from xLines inside the
            // loop.
            foreach (XmlNode xn in xLines.ToList())
            {
                XmlNode xBaseLine = xn.SelectSingleNode(BSP_FIELD_BASE_LINE);
                XmlNode xItemCode = xn.SelectSingleNode(BSP_FIELD_ITEM_CODE);
                XmlNode xQuantity = xn.SelectSingleNode("Quantity");

                List<XmlNode> Lots = xn.SelectNodes(XML_LOT).Cast<XmlNode>().ToList();
                List<XmlNode> Bins = xn.SelectNodes(XML_BIN_ALLOCATION).Cast<XmlNode>().ToList();
                // A line counts as lot-tracked when it carries any lot node.
                bool isSnB = Lots != null && Lots.Count > 0;

                // A lot-tracked line is handled as batch when its first lot has a non-empty batch
                // number; otherwise it is handled as serial.
                bool isItemNumInBatchWithSerial = isSnB && Lots.FirstOrDefault().SelectSingleNode(BSP_FIELD_BATCH_NUMBER) != null && !string.IsNullOrEmpty(Lots.FirstOrDefault().SelectSingleNode(BSP_FIELD_BATCH_NUMBER).InnerText) ? true : false;

                if (xItemCode == null || string.IsNullOrEmpty(xItemCode.InnerText))
                    throw new Exception(MESSAGE_IT_ITEM_CODE_MISSING_ERROR);

                if (xBaseLine == null || string.IsNullOrEmpty(xBaseLine.InnerText))
                    throw new Exception(string.Format(MESSAGE_IT_LINE_NO_MISSING_ERROR, xItemCode.InnerText));

                var sItCode = xItemCode.InnerText;

                if (xQuantity == null || string.IsNullOrEmpty(xQuantity.InnerText))
                    throw new Exception(string.Format(MESSAGE_IT_QTY_MISSING_ERROR, sItCode));

                XmlNode xbci = retLine.Where(x => x.SelectSingleNode(BSP_FIELD_BASE_LINE).InnerText == xBaseLine.InnerText && x.SelectSingleNode(BSP_FIELD_ITEM_CODE).InnerText == xItemCode.InnerText && x.SelectSingleNode("Quantity").InnerText == xQuantity.InnerText).FirstOrDefault();

                var iBaseline = int.Parse(xBaseLine.InnerText);

                // The base line is a position in the request's lines, so it must be below the line
                // count before SetCurrentLine is called.
                if (iBaseline >= oITRDocument.Lines.Count)
                    throw new Exception(string.Format(MESSAGE_IT_LINE_NOT_FOUND_ERROR, sDocNum, iBaseline.ToString()));

                oITRDocument.Lines.SetCurrentLine(iBaseline);

                // The sent item code must equal the item on the request line at that position.
                if (xItemCode.InnerText != oITRDocument.Lines.ItemCode)
                    throw new Exception(string.Format(MESSAGE_IT_ITEM_NOT_FOUND_ERROR, sDocNum, xItemCode.InnerText));


                // Check Bin Allocation
                if (Bins != null)
                {
                    foreach (XmlNode xBinAllocation in Bins)
                    {
                        //check Bins qty
                        XmlNode xBinLoc = xBinAllocation.SelectSingleNode(BSP_FIELD_BIN_CODE);
                        XmlNode xQuan = xBinAllocation.SelectSingleNode("Quantity");
                        XmlNode xSerNo = xBinAllocation.SelectSingleNode(BSP_FIELD_SN_NUMBER);
                        XmlNode xBatNo = xBinAllocation.SelectSingleNode(BSP_FIELD_BATCH_NUMBER);

                        // Bin allocations without a bin code are dropped from the line instead of
                        // failing.
                        if (xBinLoc == null || string.IsNullOrEmpty(xBinLoc.InnerText))
                        {
                            //clean useless Bin Allocation
                            xn.RemoveChild(xBinAllocation);
                            continue;
                        }
                        else
                        {
                            if (xQuan == null || string.IsNullOrEmpty(xQuan.InnerText))
                                throw new Exception(string.Format(MESSAGE_IT_BIN_QTY_NOT_FOUND_ERROR, xItemCode.InnerText));

                            // Serial lines need a serial number on each bin allocation, and batch
                            // lines need a batch number. Either value must also appear among the
                            // line's own lot nodes.
                            if (isSnB && !isItemNumInBatchWithSerial)
                                if (xSerNo == null || string.IsNullOrEmpty(xSerNo.InnerText))
                                    throw new Exception(string.Format(MESSAGE_IT_SERIAL_NOT_FOUND_ERROR, xItemCode.InnerText));

                            if (isItemNumInBatchWithSerial)
                                if (xBatNo == null || string.IsNullOrEmpty(xBatNo.InnerText))
                                    throw new Exception(string.Format(MESSAGE_IT_BATCH_NOT_FOUND_ERROR, xItemCode.InnerText));

                            if (isItemNumInBatchWithSerial)
                                if (!Lots.Select(lot => lot.SelectSingleNode(BSP_FIELD_BATCH_NUMBER)?.InnerText).ToList().Contains(xBatNo.InnerText))
                                    throw new Exception(string.Format(MESSAGE_IT_SNB_NOT_MATCH_ERROR, xItemCode.InnerText));

                            if (isSnB && !isItemNumInBatchWithSerial)
                                if (!Lots.Select(lot => lot.SelectSingleNode(BSP_FIELD_SN_NUMBER)?.InnerText).ToList().Contains(xSerNo.InnerText))
                                    throw new Exception(string.Format(MESSAGE_IT_SNB_NOT_MATCH_ERROR, xItemCode.InnerText));
                        }

                    }
                }

                if (xbci != null)
                {

                    XmlNode xibq = xbci.SelectSingleNode("Quantity");
                    List<XmlNode> ici = xbci.SelectNodes(XML_LOT).Cast<XmlNode>().ToList();
                    List<XmlNode> ibai = xbci.SelectNodes(XML_BIN_ALLOCATION).Cast<XmlNode>().ToList();

                    List<string> matchlot = new List<string>();
                    List<string[]> matchbin = new List<string[]>();

                    // Quantities that do not parse count as zero in the sum.
                    decimal QuanOld = decimal.TryParse(xibq.InnerText, out decimal dOld) ? dOld : decimal.Zero;
                    decimal QuanInput = decimal.TryParse(xQuantity.InnerText, out decimal dInput) ? dInput : decimal.Zero;

                    QuanOld = QuanOld + QuanInput;
                    // The summed quantity is written back with two decimals; for example, 3 + 2.5
                    // is written as 5.50.
                    xibq.InnerText = int.TryParse(QuanOld.ToString("0.00"), out int iQuan) ? iQuan.ToString() : QuanOld.ToString("0.00");
                    //change quantity

                    //Get all Lots Info
                    foreach (XmlNode dicssn in ici)
                    {
                        XmlNode xQuanC = dicssn.SelectSingleNode("Quantity");
                        // Only batch lines match lots, by batch number. Serial lots never match,
                        // so all of them are appended below.
                        XmlNode xMatch = isItemNumInBatchWithSerial ? Lots.Where(x => x.SelectSingleNode(BSP_FIELD_BATCH_NUMBER)?.InnerText == dicssn.SelectSingleNode(BSP_FIELD_BATCH_NUMBER)?.InnerText).FirstOrDefault() : null;

                        decimal dictemp = decimal.TryParse(xQuanC.InnerText, out decimal dLot) ? dLot : decimal.Zero;

                        if (xMatch != null)
                        {
                            decimal QuanRtn = decimal.TryParse(xMatch.SelectSingleNode("Quantity").InnerText, out decimal dMatch) ? dMatch : decimal.Zero;
                            dictemp = dictemp + QuanRtn;
                            // Adds the duplicate's batch quantity to the kept lot with the same
                            // batch number.
                            xQuanC.InnerText = int.TryParse(dictemp.ToString("0.00"), out int iLot) ? iLot.ToString() : dictemp.ToString("0.00");

                            matchlot.Add(xMatch.SelectSingleNode(BSP_FIELD_BATCH_NUMBER).InnerText);
                        }
                    }

                    // Add unmatch lots to Lot Node
                    foreach (XmlNode xlot in Lots)
                    {
                        // AppendChild moves each unmatched lot node from the duplicate into the
                        // kept line.
                        if (matchlot.Count > 0)
                        {
                            if (!matchlot.Contains(xlot.SelectSingleNode(BSP_FIELD_BATCH_NUMBER).InnerText))
                            {
                                xbci.AppendChild(xlot);
                            }
                        }
                        else
                        {
                            xbci.AppendChild(xlot);
                        }
                    }


                    //Get all Bins Info and change Quantity
                    foreach (XmlNode xba in ibai)
                    {
                        XmlNode xbl = xba.SelectSingleNode(BSP_FIELD_BIN_CODE);
                        XmlNode xBq = xba.SelectSingleNode("Quantity");
                        XmlNode xBatNo = xba.SelectSingleNode(BSP_FIELD_BATCH_NUMBER);

                        XmlNode xBinMatch = null;
                        // Bin matching depends on the item kind: batch lines match on bin code and
                        // batch, serial lines never match, and lines without lots match on bin
                        // code alone.
                        if (isSnB)
                        {
                            if (isItemNumInBatchWithSerial)
                            {
                                xBinMatch = Bins.Where(x => x.SelectSingleNode(BSP_FIELD_BIN_CODE).InnerText == xbl.InnerText && x.SelectSingleNode(BSP_FIELD_BATCH_NUMBER).InnerText == xBatNo.InnerText).FirstOrDefault();
                            }
                        }
                        else
                        {
                            xBinMatch = Bins.Where(x => x.SelectSingleNode(BSP_FIELD_BIN_CODE).InnerText == xbl.InnerText).FirstOrDefault();
                        }

                        decimal BssQuan = decimal.TryParse(xBq.InnerText, out decimal dBin) ? dBin : decimal.Zero;

                        if (xBinMatch != null)
                        {
                            decimal QuanRtn = decimal.TryParse(xBinMatch.SelectSingleNode("Quantity").InnerText, out decimal dBinMatch) ? dBinMatch : decimal.Zero;
                            BssQuan = BssQuan + QuanRtn;
                            xBq.InnerText = int.TryParse(BssQuan.ToString("0.00"), out int iBin) ? iBin.ToString() : BssQuan.ToString("0.00");

                            // Records the matched bin code with its batch number, or an empty
                            // string when there is none, so that bin is not appended again below.
                            matchbin.Add(new string[] { xBinMatch.SelectSingleNode(BSP_FIELD_BIN_CODE).InnerText, xBinMatch.SelectSingleNode(BSP_FIELD_BATCH_NUMBER) != null ? xBinMatch.SelectSingleNode(BSP_FIELD_BATCH_NUMBER).InnerText : string.Empty });
                        }
                    }

                    //Add unmatch Bins to node
                    foreach (XmlNode xRxBallocation in Bins)
                    {
                        XmlNode xBinLocation = xRxBallocation.SelectSingleNode(BSP_FIELD_BIN_CODE);
                        XmlNode xBatchNo = xRxBallocation.SelectSingleNode(BSP_FIELD_BATCH_NUMBER);

                        if (matchbin.Count > 0)
                        {
                            // An incoming bin counts as already merged when its bin code matches
                            // and, for lot-tracked lines, its batch matches too. Otherwise it is
                            // moved into the kept line.
                            if (matchbin.Where(x => x[0] == xBinLocation.InnerText && (isSnB ? x[1] == xBatchNo.InnerText : true)).FirstOrDefault() == null)
                            {
                                xbci.AppendChild(xRxBallocation);
                            }
                        }
                        else
                        {
                            xbci.AppendChild(xRxBallocation);
                        }
                    }

                    // The duplicate's quantity, lots and bins now live on the kept line, so the
                    // duplicate is dropped from the caller's list.
                    xLines.Remove(xn);
                }
                else
                {
                    // The first line with a given base line, item and quantity is kept, and later
                    // duplicates merge into it.
                    retLine.Add(xn);
                }
            }

            LogMethodEnded(_sCLASS_NAME, sMETHOD_NAME);
            // Only kept lines are returned; CheckInventoryTransferLines replaces its list with
            // this one.
            return retLine;
        }

        #endregion CheckIT
    }
}
