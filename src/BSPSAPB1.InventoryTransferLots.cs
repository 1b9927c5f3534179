/*
 * Gathers and reconciles serial and batch lot data and bin allocations between a StockTransfer
 * document (the ITR side) and the XML lines of a transfer being built (the IT side). GetLots
 * records each ITR line's serial or batch entries, keyed by LineNum, into the caller's dictionary
 * and into the shared _dicITRLotsRollBack field. CheckITLots and ProcessUpdatedLots compare one
 * XML line's XML_LOT nodes against those recorded entries; ProcessUpdatedLots stores the per-line
 * difference in the shared _dicITRLotsUpdate field. GetBins and GetBinLocations gather pick list
 * bin allocations by order row and map bin codes to AbsEntry values from OBIN.
 * ProcessITBinAllocations then replaces an XML line's bin child nodes with generated bin
 * allocation nodes, using SortLots to tie each to-bin allocation to its lot's position.
 */
using SAPbobsCOM;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Obdalia.Int.Platform.BSPPlugin;


namespace Obdalia.Int.Platform.BSPSAPB1
{
    public partial class BSPSAPB1 : BSPBasePlugin
    {
        /// <summary>
        /// For every line of the document, collects serial entries with a non-empty
        /// InternalSerialNumber and batch entries with a non-empty BatchNumber. Each kept entry is
        /// stored twice: as a LotSerialBatchNumber in dicITRLotSerials for later comparison, and as
        /// an ITRSerialBatch (flag false for serial, true for batch, plus code and quantity) in
        /// _dicITRLotsRollBack. Both dictionaries are keyed by the line's LineNum text. Existing
        /// keys are appended to, so reading the same document twice doubles its entries.
        /// </summary>
        private void GetLots(StockTransfer oITRDocument, ref Dictionary<string, List<LotSerialBatchNumber>> dicITRLotSerials)
        {
            string strScriptName = "GetLots()";
            LogMethodStarted(_sCLASS_NAME, strScriptName);

            for (int i = 0; i < oITRDocument.Lines.Count; i++)
            {
                // Moves the Lines cursor; LineNum and the SerialNumbers and BatchNumbers
                // collections read below all refer to the current line, so this must run first.
                oITRDocument.Lines.SetCurrentLine(i);
                // The key is the document's LineNum, not the loop position i; ProcessUpdatedLots
                // looks entries up by the XML line's BSP_FIELD_BASE_LINE text, so that text must
                // equal this string.
                string baseLine = oITRDocument.Lines.LineNum.ToString();

                // A non-zero count does not guarantee stored entries, because rows with an empty
                // InternalSerialNumber are skipped below.
                if (oITRDocument.Lines.SerialNumbers.Count > 0)
                {
                    List<LotSerialBatchNumber> snails = new List<LotSerialBatchNumber>();
                    List<ITRSerialBatch> itrSnails = new List<ITRSerialBatch>();

                    for (int j = 0; j < oITRDocument.Lines.SerialNumbers.Count; j++)
                    {
                        // The LotSerialBatchNumber constructor receives the collection object
                        // itself, so it must be positioned on row j before it is passed.
                        oITRDocument.Lines.SerialNumbers.SetCurrentLine(j);
                        if (!string.IsNullOrEmpty(oITRDocument.Lines.SerialNumbers.InternalSerialNumber))
                        {
                            snails.Add(new LotSerialBatchNumber(oITRDocument.Lines.SerialNumbers));
                            itrSnails.Add(new ITRSerialBatch(false, oITRDocument.Lines.SerialNumbers.InternalSerialNumber, oITRDocument.Lines.SerialNumbers.Quantity));
                        }
                    }

                    // Only non-empty lists are stored, so a line with no usable serials or batches
                    // gets no key; ProcessUpdatedLots indexes dicITRLotSerials by base line
                    // directly and throws KeyNotFoundException for such a line.
                    if (snails.Count > 0)
                    {
                        // A line holding both serials and batches appends both kinds under the
                        // same key, so the list for that key can mix the two.
                        if (dicITRLotSerials.Keys.Contains(baseLine))
                        {
                            dicITRLotSerials[baseLine].AddRange(snails);
                        }
                        else
                        {
                            dicITRLotSerials.Add(baseLine, snails);
                        }

                        // _dicITRLotsRollBack is class-level state that is not cleared here, so
                        // entries from earlier calls for the same line key remain and are appended
                        // to.
                        if (_dicITRLotsRollBack.Keys.Contains(baseLine))
                        {
                            _dicITRLotsRollBack[baseLine].AddRange(itrSnails);
                        }
                        else
                        {
                            _dicITRLotsRollBack.Add(baseLine, itrSnails);
                        }
                    }
                }

                // Same collection and storage as the serial block above, but for batch rows, with
                // the ITRSerialBatch flag set to true.
                if (oITRDocument.Lines.BatchNumbers.Count > 0)
                {
                    List<LotSerialBatchNumber> batchNumbers = new List<LotSerialBatchNumber>();
                    List<ITRSerialBatch> itrBatchNumbers = new List<ITRSerialBatch>();
                    for (int k = 0; k < oITRDocument.Lines.BatchNumbers.Count; k++)
                    {
                        oITRDocument.Lines.BatchNumbers.SetCurrentLine(k);
                        if (!string.IsNullOrEmpty(oITRDocument.Lines.BatchNumbers.BatchNumber))
                        {
                            batchNumbers.Add(new LotSerialBatchNumber(oITRDocument.Lines.BatchNumbers));
                            itrBatchNumbers.Add(new ITRSerialBatch(true, oITRDocument.Lines.BatchNumbers.BatchNumber, oITRDocument.Lines.BatchNumbers.Quantity));
                        }
                    }

                    if (batchNumbers.Count > 0)
                    {
                        if (dicITRLotSerials.Keys.Contains(baseLine))
                        {
                            dicITRLotSerials[baseLine].AddRange(batchNumbers);
                        }
                        else
                        {
                            dicITRLotSerials.Add(baseLine, batchNumbers);
                        }

                        if (_dicITRLotsRollBack.Keys.Contains(baseLine))
                        {
                            _dicITRLotsRollBack[baseLine].AddRange(itrBatchNumbers);
                        }
                        else
                        {
                            _dicITRLotsRollBack.Add(baseLine, itrBatchNumbers);
                        }
                    }
                }
            }

            LogMethodEnded(_sCLASS_NAME, strScriptName);
        }
        /// <summary>
        /// For each pick list line whose OrderEntry text equals sOrderEntry, stores that line's
        /// BinAllocations under its OrderRowID text. ProcessITBinAllocations later looks these up
        /// by the XML line's base line. Dictionary.Add throws ArgumentException if two matching
        /// lines share an OrderRowID or the key is already in dicPTBins.
        /// </summary>
        private void GetBins(PickLists oPTDocuments,
            ref Dictionary<string, DocumentLinesBinAllocations> dicPTBins, string sOrderEntry)
        {
            string strScriptName = "GetBins()";
            LogMethodStarted(_sCLASS_NAME, strScriptName);

            for (int i = 0; i < oPTDocuments.Lines.Count; i++)
            {
                oPTDocuments.Lines.SetCurrentLine(i);
                // The comparison is on text, so sOrderEntry must be the plain decimal form of the
                // entry number, e.g. "42".
                if (oPTDocuments.Lines.OrderEntry.ToString() == sOrderEntry)
                {
                    string orderRowID = oPTDocuments.Lines.OrderRowID.ToString();
                    dicPTBins.Add(orderRowID, oPTDocuments.Lines.BinAllocations);
                }
            }
            LogMethodEnded(_sCLASS_NAME, strScriptName);
        }

        /// <summary>
        /// Runs one IN query for all codes and returns a map from bin code to AbsEntry text. Codes
        /// not found in OBIN are simply absent from the result, and if a code comes back more than
        /// once the first row wins.
        /// </summary>
        private Dictionary<string, string> GetBinLocations(List<string> binCodes)
        {
            string strScriptName = "GetBinLocations()";
            LogMethodStarted(_sCLASS_NAME, strScriptName);

            Dictionary<string, string> dicBinLocations = new Dictionary<string, string>();
            // Each single quote is doubled so every code sits inside its own quoted literal, e.g.
            // codes A'1 and B give IN ('A''1','B'). A null element becomes an empty string through
            // string.Join, and an empty list yields IN ('').
            string strQuery = "SELECT [AbsEntry],[BinCode] FROM [OBIN] WHERE [BinCode] IN ('" + string.Join("','", binCodes.Select(e => e == null ? null : e.Replace("'", "''"))) + "')";
            XElement qResults = ExcuteGetXElement(strQuery, "OBIN", "GetBinLocations");
            // A null result from the query helper leaves the dictionary empty instead of throwing.
            if (qResults != null)
            {
                foreach (XElement xelement in qResults.Elements())
                {

                    // Each row element must contain both child elements; XElement.Element returns
                    // null for a missing child, and reading Value on that throws.
                    string binCode = xelement.Element(BSP_FIELD_BIN_CODE).Value;
                    string absEntry = xelement.Element(SQL_FIELD_PICKTICKET).Value;

                    if (!dicBinLocations.Keys.Contains(binCode))
                    {
                        dicBinLocations.Add(binCode, absEntry);
                    }
                }
            }

            LogMethodEnded(_sCLASS_NAME, strScriptName);

            return dicBinLocations;
        }

        /// <summary>
        /// Checks that every XML lot names a lot present in the ITR list. Only membership is
        /// tested, not quantities or counts. For example, ITR batches B1 and B2 with an XML lot B3
        /// throw MESSAGE_IT_LOT_SERIAL_NOT_MATCH_ERROR formatted with docNum.
        /// </summary>
        private void CheckITLots(List<XmlNode> xLots, List<LotSerialBatchNumber> itrLots, string docNum)
        {
            string strScriptName = "CheckITLots()";
            LogMethodStarted(_sCLASS_NAME, strScriptName);

            // Serial or batch mode is decided from the first ITR lot alone, so itrLots must be
            // non-empty.
            LotSerialBatchNumber sampleLot = itrLots.FirstOrDefault();
            bool isBatch = sampleLot.BatchNum != null && !string.IsNullOrEmpty(sampleLot.BatchNum);

            List<string> itrLotNumbers = itrLots.Select(e => isBatch ? e.BatchNum : e.InternalSerialNumber).ToList();
            foreach (XmlNode xLot in xLots)
            {
                // The generic missing-number error comes first, for a lot that carries neither a
                // batch nor a serial number.
                if (xLot.SelectSingleNode(BSP_FIELD_BATCH_NUMBER) == null || string.IsNullOrEmpty(xLot.SelectSingleNode(BSP_FIELD_BATCH_NUMBER).InnerText))
                {
                    if (xLot.SelectSingleNode("InternalSerialNumber") == null || string.IsNullOrEmpty(xLot.SelectSingleNode("InternalSerialNumber").InnerText))
                    {
                        throw new Exception(MESSAGE_IT_SNB_NO_MISSING_ERROR);
                    }
                }
                // After that the kind-specific check applies; in batch mode, a lot carrying only a
                // serial number fails here with the batch error.
                if (isBatch)
                {
                    if (xLot.SelectSingleNode(BSP_FIELD_BATCH_NUMBER) == null || string.IsNullOrEmpty(xLot.SelectSingleNode(BSP_FIELD_BATCH_NUMBER).InnerText))
                    {
                        throw new Exception(MESSAGE_IT_BATCH_NO_MISSING_ERROR);
                    }
                }
                else
                {
                    if (xLot.SelectSingleNode("InternalSerialNumber") == null || string.IsNullOrEmpty(xLot.SelectSingleNode("InternalSerialNumber").InnerText))
                    {
                        throw new Exception(MESSAGE_IT_SERIAL_NO_MISSING_ERROR);
                    }
                }

                // By this point the chosen field is known to exist and be non-empty, so InnerText
                // can be read directly.
                string eLotNumber = xLot.SelectSingleNode(isBatch ? BSP_FIELD_BATCH_NUMBER : "InternalSerialNumber").InnerText;

                if (!itrLotNumbers.Contains(eLotNumber))
                {
                    throw new Exception(string.Format(MESSAGE_IT_LOT_SERIAL_NOT_MATCH_ERROR, docNum));
                }
            }


            LogMethodEnded(_sCLASS_NAME, strScriptName);
        }

        /// <summary>
        /// Compares one XML line's lots with the ITR lots recorded by GetLots under the same base
        /// line. It decides whether the allocation changed, and if so, works out which ITR lot
        /// quantities are taken up by lots the ITR lacks and what is left over. The resulting
        /// ITRSerialBatch list goes into _dicITRLotsUpdate under the base line. Calling it twice
        /// for the same base line makes Dictionary.Add throw.
        /// </summary>
        private void ProcessUpdatedLots(XmlNode xLine, bool isBatch, Dictionary<string, List<LotSerialBatchNumber>> dicITRLotSerials)
        {
            string strScriptName = "ProcessUpdatedLots()";
            LogMethodStarted(_sCLASS_NAME, strScriptName);

            string baseLine = xLine.SelectSingleNode(BSP_FIELD_BASE_LINE).InnerText;
            bool allocationChanged = false;
            List<XmlNode> xLots = xLine.SelectNodes(XML_LOT).Cast<XmlNode>().ToList();

            string lotFiled = isBatch ? BSP_FIELD_BATCH_NUMBER : "InternalSerialNumber";

            // Every lot must carry a batch or serial number, whatever the mode; otherwise the
            // generic missing-number error is thrown before any comparison.
            xLots.ForEach(xLot =>
            {
                if (xLot.SelectSingleNode(BSP_FIELD_BATCH_NUMBER) == null || string.IsNullOrEmpty(xLot.SelectSingleNode(BSP_FIELD_BATCH_NUMBER).InnerText))
                {
                    if (xLot.SelectSingleNode("InternalSerialNumber") == null || string.IsNullOrEmpty(xLot.SelectSingleNode("InternalSerialNumber").InnerText))
                    {
                        throw new Exception(MESSAGE_IT_SNB_NO_MISSING_ERROR);
                    }
                }
            });

            // Lot numbers in document order, duplicates kept; used for membership tests in the
            // change checks and the final step.
            List<string> Lots = xLots.Select(e => e.SelectSingleNode(lotFiled).InnerText).ToList();

            // Maps each ITR lot to how much of it has been handed to IT lots that are missing
            // from, or exceed, the ITR. It is local to this call, so any earlier partial
            // assignment comes from an earlier lot node of this same line.
            Dictionary<string, double> itrLotsAssigned = new Dictionary<string, double>();
            // dicITRLots and dicITLots sum quantities per lot number, so repeated lot numbers are
            // merged into one total.
            Dictionary<string, double> dicITRLots = new Dictionary<string, double>();
            Dictionary<string, double> dicITLots = new Dictionary<string, double>();
            List<ITRSerialBatch> ITRSerialBatch = new List<ITRSerialBatch>();

            // IT Lots to IT Lot<Lot No, Lot Qty>           
            foreach (XmlNode xLot in xLots)
            {
                string lotNo = xLot.SelectSingleNode(lotFiled).InnerText; // Key use
                double eQuantity;
                // A quantity that cannot be parsed as a number is counted as 0 rather than
                // rejected.
                eQuantity = double.TryParse(xLot.SelectSingleNode("Quantity").InnerText, out eQuantity) ? eQuantity : 0;

                if (dicITLots.Keys.Contains(lotNo))
                {
                    dicITLots[lotNo] += eQuantity;
                }
                else
                {
                    dicITLots.Add(lotNo, eQuantity);
                }
            }

            // ITR Lots to ITR Lots<Lot No, Lot Qty>
            foreach (LotSerialBatchNumber lotSerial in dicITRLotSerials[baseLine])
            {
                string lotNo = isBatch ? lotSerial.BatchNum : lotSerial.InternalSerialNumber; // Key use
                double qty = lotSerial.Quantity;
                if (dicITRLots.Keys.Contains(lotNo))
                {
                    dicITRLots[lotNo] += qty;
                }
                else
                {
                    dicITRLots.Add(lotNo, qty);
                }
            }

            // Check whether allocations changed.
            // Case 1: If IT lot numbers missing from ITR
            foreach (string itLot in Lots)
            {
                if (!dicITRLots.Keys.Contains(itLot))
                {
                    allocationChanged = true; // Extra lot or lots was allocated. Undo allocations to set all lots.
                    break;
                }
            }


            // Case 2: If any ITR lot number quantities are different. 
            if (isBatch) // For only BatchNo as SerialNo it's not possible to check quantity.
            {
                foreach (string itrLot in dicITRLots.Keys)
                {
                    if (Lots.Contains(itrLot))
                    {
                        if (dicITLots[itrLot] > dicITRLots[itrLot])
                        {
                            allocationChanged = true; // Extra lot or lots was allocated. Undo allocations to set all lots.
                            break;
                        }
                    }
                    else
                    {
                        // if ITR contains a lot that is not in IT then set true so that SL of that lot can be set as 0.
                        allocationChanged = true;
                        break;
                    }
                }
            }

            if (allocationChanged)
            {

                // lostLots are IT lots missing from the ITR, fixLots are ITR lots missing from the
                // IT, and commonLots are in both. Example: ITR B1=5, B2=5 and IT B1=3, B3=4 give
                // lost [B3], fix [B2], common [B1].
                List<string> lostLots = dicITLots.Keys.Where(e => !dicITRLots.Keys.Contains(e)).ToList();
                List<string> fixLots = dicITRLots.Keys.Where(e => !dicITLots.Keys.Contains(e)).ToList();
                List<string> commonLots = dicITRLots.Keys.Where(e => dicITLots.Keys.Contains(e)).ToList();


                foreach (XmlNode xLot in xLots)
                {
                    string xLotNo = xLot.SelectSingleNode(lotFiled).InnerText; // Key use
                    int itemQty;
                    itemQty = int.TryParse(xLot.SelectSingleNode("Quantity").InnerText, out itemQty) ? itemQty : 0;

                    if (isBatch)
                    {
                        // A lost batch draws its IT total first from unassigned or partly assigned
                        // fix lots, in order, then from the surplus (ITR minus IT quantity) of
                        // common lots. In the example, B3 needs 4; B2 offers 5, which is not below
                        // 4, so B2 is assigned 4.
                        if (lostLots.Contains(xLotNo))
                        {
                            double itemTotalQty = dicITLots[xLotNo];
                            double alocatedQty = 0;

                            // The loop does not stop once the lost lot is covered; later
                            // unassigned fix lots are added with 0, which leaves their whole
                            // quantity for the rollback step at the end.
                            foreach (string fixLotNo in fixLots)
                            {
                                if (!itrLotsAssigned.Keys.Contains(fixLotNo))
                                {
                                    if (dicITRLots[fixLotNo] < itemTotalQty - alocatedQty)
                                    {
                                        itrLotsAssigned.Add(fixLotNo, dicITRLots[fixLotNo]);
                                        alocatedQty += dicITRLots[fixLotNo];
                                    }
                                    else
                                    {
                                        itrLotsAssigned.Add(fixLotNo, itemTotalQty - alocatedQty);
                                        alocatedQty = itemTotalQty;
                                    }
                                }
                                // Case 2 : Same situation in another line
                                else if (itrLotsAssigned[fixLotNo] < dicITRLots[fixLotNo])
                                {
                                    if (dicITRLots[fixLotNo] - itrLotsAssigned[fixLotNo] < itemTotalQty - alocatedQty)
                                    {
                                        alocatedQty += dicITRLots[fixLotNo] - itrLotsAssigned[fixLotNo];
                                        itrLotsAssigned[fixLotNo] = dicITRLots[fixLotNo];
                                    }
                                    else
                                    {
                                        itrLotsAssigned[fixLotNo] += itemTotalQty - alocatedQty;
                                        alocatedQty = itemTotalQty;
                                    }
                                }
                            }


                            // Common lots contribute only when the IT uses less of them than the
                            // ITR holds. For example, ITR 5 and IT 3 leave a surplus of 2 to hand
                            // over.
                            if (alocatedQty < itemTotalQty)
                            {
                                foreach (string commonLotNo in commonLots)
                                {
                                    double eAllocatedQty = dicITLots[commonLotNo];
                                    double itrAllocatedQty = dicITRLots[commonLotNo];

                                    if (eAllocatedQty < itrAllocatedQty)
                                    {
                                        if (!itrLotsAssigned.Keys.Contains(commonLotNo))
                                        {
                                            if (itrAllocatedQty - eAllocatedQty < itemTotalQty - alocatedQty)
                                            {
                                                itrLotsAssigned.Add(commonLotNo, itrAllocatedQty - eAllocatedQty);
                                                alocatedQty += itrAllocatedQty - eAllocatedQty;
                                            }
                                            else
                                            {
                                                itrLotsAssigned.Add(commonLotNo, itemTotalQty - alocatedQty);
                                                alocatedQty = itemTotalQty;
                                            }
                                        }
                                        // Case 2 : Same situation in another line
                                        else if (itrAllocatedQty - eAllocatedQty - itrLotsAssigned[commonLotNo] < itemTotalQty - alocatedQty)
                                        {
                                            alocatedQty += (itrAllocatedQty - eAllocatedQty - itrLotsAssigned[commonLotNo]);
                                            itrLotsAssigned[commonLotNo] = itrAllocatedQty - eAllocatedQty;
                                        }
                                        else
                                        {
                                            itrLotsAssigned[commonLotNo] += (itemTotalQty - alocatedQty);
                                            alocatedQty = itemTotalQty;
                                        }

                                    }
                                }
                            }
                        }
                        else
                        {
                            // A lot present on both sides; only an IT quantity above the ITR
                            // quantity needs covering, and that excess is taken from fix lots not
                            // yet assigned.
                            double itemTotalQty = dicITLots[xLotNo];
                            double itrItemTotalQty = dicITRLots[xLotNo];

                            if (itemTotalQty > itrItemTotalQty)
                            {
                                double lostAllocatedQty = itemTotalQty - itrItemTotalQty;

                                foreach (string fixLotNo in fixLots)
                                {
                                    if (lostAllocatedQty > 0)
                                    {
                                        // We use ! as the only situation which append above is Case 1 which means not in the list.
                                        if (!itrLotsAssigned.Keys.Contains(fixLotNo))
                                        {
                                            // A fix lot large enough absorbs the whole remaining
                                            // excess; otherwise it is used up completely and the
                                            // rest moves on to the next fix lot.
                                            if (lostAllocatedQty <= dicITRLots[fixLotNo])
                                            {
                                                itrLotsAssigned.Add(fixLotNo, lostAllocatedQty);
                                                lostAllocatedQty = 0;
                                            }
                                            else
                                            {
                                                lostAllocatedQty -= dicITRLots[fixLotNo];
                                                itrLotsAssigned.Add(fixLotNo, dicITRLots[fixLotNo]);
                                            }
                                        }
                                    }
                                }
                                if (lostAllocatedQty < 0)
                                {
                                    throw new Exception("The quantity of Batch '" + xLotNo + "' has exceeds the quantity in Inventory Transfer Request.");
                                }
                            }
                        }
                    }
                    else
                    {
                        // A serial takes one unassigned request serial per lost transfer line lot,
                        // quantity 1. Serial quantities are not compared.
                        if (lostLots.Contains(xLotNo))
                        {
                            foreach (string fixLotNo in fixLots)
                            {
                                if (!itrLotsAssigned.Keys.Contains(fixLotNo))
                                {
                                    itrLotsAssigned.Add(fixLotNo, 1);
                                    break;
                                }
                            }
                        }
                    }
                }


                // Above just assign lots but to empty, rest of the qty assign to ITR.
                foreach (string delLot in lostLots)
                {
                    if (Lots.Contains(delLot))
                    {
                        ITRSerialBatch.Add(new ITRSerialBatch(isBatch, delLot, dicITLots[delLot]));
                    }
                }

                // Last check is to update the ITR Lots.
                foreach (string fixLot in dicITRLots.Keys)
                {
                    if (!itrLotsAssigned.Keys.Contains(fixLot))
                    {
                        ITRSerialBatch.Add(new ITRSerialBatch(isBatch, fixLot, dicITRLots[fixLot]));
                    }
                    else
                    {
                        double rollBackQty = dicITRLots[fixLot] - itrLotsAssigned[fixLot];
                        if (rollBackQty > 0)
                        {
                            ITRSerialBatch.Add(new ITRSerialBatch(isBatch, fixLot, rollBackQty));
                        }
                    }
                }
            }

            // Nothing is stored when the allocation is unchanged, so a missing key in
            // _dicITRLotsUpdate means this line needs no lot update.
            if (ITRSerialBatch.Count > 0)
            {
                _dicITRLotsUpdate.Add(baseLine, ITRSerialBatch);
            }
            LogMethodEnded(_sCLASS_NAME, strScriptName);
        }

        /// <summary>
        /// Returns the lot numbers in XML node order without reordering them.
        /// ProcessITBinAllocations uses the index of each number as the SNB base line.
        /// </summary>
        private string[] SortLots(List<XmlNode> xLots, bool isBatch)
        {
            string strScriptName = "SortLots()";
            LogMethodStarted(_sCLASS_NAME, strScriptName);

            string[] orderedLots = xLots.Select(e => e.SelectSingleNode(isBatch ? BSP_FIELD_BATCH_NUMBER : "InternalSerialNumber").InnerText).ToArray();

            LogMethodEnded(_sCLASS_NAME, strScriptName);
            return orderedLots;
        }

        /// <summary>
        /// Builds XML_BIN_ALLOCATION nodes on xLine. From-bin nodes come from the pick list bins,
        /// and only when the line has no lots. To-bin nodes come from xLineBins, with AbsEntry
        /// resolved through dicBinLocations. The original xLineBins nodes are then removed, so they
        /// must be children of xLine, or XmlNode.RemoveChild throws.
        /// </summary>
        private void ProcessITBinAllocations(XmlNode xLine, List<XmlNode> xLineBins,
            Dictionary<string, DocumentLinesBinAllocations> dicPTBins, Dictionary<string, string> dicBinLocations,
            bool bFromBin, bool bToBin)
        {
            string strScriptName = "ProcessITBinAllocations()";
            LogMethodStarted(_sCLASS_NAME, strScriptName);

            List<XmlNode> xLotsAll = xLine.SelectNodes(XML_LOT).Cast<XmlNode>().ToList();

            bool bLots = (xLotsAll != null && xLotsAll.Count > 0);
            // Batch or serial mode is decided from the first lot node only.
            bool bBatch = bLots && xLotsAll.FirstOrDefault().SelectSingleNode("BatchNumber") != null
                && !string.IsNullOrEmpty(xLotsAll.FirstOrDefault().SelectSingleNode("BatchNumber").InnerText);
            string strBaseLine = xLine.SelectSingleNode(BSP_FIELD_BASE_LINE).InnerText;
            double xLineQty;
            // An unparsable line quantity becomes 0; the first pick list bin then gets a quantity
            // of 0 and the loop stops.
            xLineQty = double.TryParse(xLine.SelectSingleNode("Quantity").InnerText, out xLineQty) ? xLineQty : 0;

            string[] orderedLotNumbers = null;
            if (bLots)
            {
                orderedLotNumbers = SortLots(xLotsAll, bBatch);
            }

            // dicPTBins is keyed by pick list OrderRowID, so this lookup only succeeds when the
            // line's base line text equals that row ID.
            if (bFromBin && !bLots && dicPTBins.Keys.Contains(strBaseLine))
            {
                double dBinQuantity = 0;
                for (int i = 0; i < dicPTBins[strBaseLine].Count; i++)
                {
                    dicPTBins[strBaseLine].SetCurrentLine(i);
                    bool bBinFull = false; ;
                    double xLineBinQty = dicPTBins[strBaseLine].Quantity;


                    XmlNode xBinAllocation = xLine.OwnerDocument.CreateNode(XmlNodeType.Element, XML_BIN_ALLOCATION, null);

                    XmlNode xBinAbsEntry = xLine.OwnerDocument.CreateNode(XmlNodeType.Element, BSP_FIELD_BIN_ABS_ENTRY, null);

                    XmlNode xBinQuantity = xLine.OwnerDocument.CreateNode(XmlNodeType.Element, "Quantity", null);

                    XmlNode xBinAcitonType = xLine.OwnerDocument.CreateNode(XmlNodeType.Element, "BinActionType", null);

                    XmlNode xBinSNBBaseline = xLine.OwnerDocument.CreateNode(XmlNodeType.Element, BSP_FIELD_SNB_BASE_LINE, null);

                    xBinAbsEntry.InnerText = dicPTBins[strBaseLine].BinAbsEntry.ToString();

                    xBinAllocation.AppendChild(xBinAbsEntry);

                    // Bins are filled greedily in pick list order. Example: a line of 10 with bins
                    // of 4, 4 and 5 gives 4, then 4, then 2, and stops. With bins of 4 and 6, the
                    // second bin reaches exactly 10, takes 6 and stops. If the bins sum to less
                    // than the line, each one is emitted at its own quantity.
                    if (dBinQuantity + xLineBinQty < xLineQty)
                    {
                        xBinQuantity.InnerText = dicPTBins[strBaseLine].Quantity.ToString();
                        dBinQuantity += xLineBinQty;
                    }
                    else
                    {
                        xBinQuantity.InnerText = (xLineQty - dBinQuantity).ToString();
                        dBinQuantity = xLineQty;
                        bBinFull = true;
                    }

                    xBinAllocation.AppendChild(xBinQuantity);

                    xBinAcitonType.InnerText = "batFromWarehouse"; // Only for Inventory transfer
                    xBinAllocation.AppendChild(xBinAcitonType);

                    xBinSNBBaseline.InnerText = "-1";

                    xLine.AppendChild(xBinAllocation);

                    if (bBinFull)
                    {
                        break;
                    }
                }
            }

            if (bToBin)
            {
                // To-bin allocations are built only when bToBin is set and xLineBins has entries;
                // each bin node produces exactly one allocation.
                if (xLineBins != null && xLineBins.Count > 0)
                {
                    foreach (XmlNode xLineBin in xLineBins)
                    {
                        string strBinCode = xLineBin.SelectSingleNode(BSP_FIELD_BIN_CODE).InnerText;
                        string strQuantity = xLineBin.SelectSingleNode("Quantity").InnerText;

                        XmlNode xLineBinSerialNo = xLineBin.SelectSingleNode(BSP_FIELD_SN_NUMBER);
                        XmlNode xLineBinBatchNo = xLineBin.SelectSingleNode(BSP_FIELD_BATCH_NUMBER);

                        XmlNode xBinAllocation = xLine.OwnerDocument.CreateNode(XmlNodeType.Element, XML_BIN_ALLOCATION, null);

                        XmlNode xBinAbsEntry = xLine.OwnerDocument.CreateNode(XmlNodeType.Element, BSP_FIELD_BIN_ABS_ENTRY, null);

                        XmlNode xBinQuantity = xLine.OwnerDocument.CreateNode(XmlNodeType.Element, "Quantity", null);

                        XmlNode xBinAcitonType = xLine.OwnerDocument.CreateNode(XmlNodeType.Element, "BinActionType", null);

                        XmlNode xBinSNBBaseline = xLine.OwnerDocument.CreateNode(XmlNodeType.Element, BSP_FIELD_SNB_BASE_LINE, null);

                        // A bin code not found by GetBinLocations produces an empty AbsEntry text
                        // instead of an error.
                        xBinAbsEntry.InnerText = dicBinLocations.Keys.Contains(strBinCode) ? dicBinLocations[strBinCode] : string.Empty;
                        xBinAllocation.AppendChild(xBinAbsEntry);

                        xBinQuantity.InnerText = strQuantity;
                        xBinAllocation.AppendChild(xBinQuantity);

                        xBinAcitonType.InnerText = "batToWarehouse";
                        xBinAllocation.AppendChild(xBinAcitonType);

                        if (bLots)
                        {
                            // In lot mode each bin node must carry the batch or serial element
                            // matching the mode, since its InnerText is read without a null check.
                            string eLotNo = bBatch ? xLineBinBatchNo.InnerText : xLineBinSerialNo.InnerText; // Key use

                            // The SNB base line is the first position of the bin's lot among the
                            // XML_LOT nodes. For example, lots [B7, B9] with a bin for B9 give
                            // "1". If the lot is not among them, the element is appended with
                            // empty text.
                            if (orderedLotNumbers != null && orderedLotNumbers.Contains(eLotNo))
                            {
                                for (int i = 0; i < orderedLotNumbers.Length; i++)
                                {
                                    if (orderedLotNumbers[i] == eLotNo)
                                    {
                                        // We change this to First base line.
                                        xBinSNBBaseline.InnerText = i.ToString(); break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // "-1" marks an allocation that is not tied to any lot.
                            xBinSNBBaseline.InnerText = "-1";
                        }

                        // Dummy BSP Node For ITR
                        xBinAllocation.AppendChild(xBinSNBBaseline);
                        xLine.AppendChild(xBinAllocation);
                    }
                }
            }

            // The source bin nodes are removed even when bToBin is false, so after this call only
            // generated allocation nodes remain on the line.
            if (xLineBins != null && xLineBins.Count > 0)
            {
                foreach (XmlNode xLineBin in xLineBins)
                {
                    xLine.RemoveChild(xLineBin);
                }
            }

            LogMethodEnded(_sCLASS_NAME, strScriptName);
        }
    }
}
