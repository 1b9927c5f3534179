/*
 * Resolves serial and batch numbers against warehouse stock and writes serial, batch, package and
 * series data onto SAP Business One sales documents built from imported XML. AllocateNewSnB
 * queries on-hand bin quantities and appends the matching rows to a list the caller owns. The
 * Check* helpers track which lot, serial or batch values are already taken, both per line and
 * across the document, so a duplicate either raises or is reported as used. SetBatchNumber and
 * SetSerialNumber write the current sub-row of a document line and then call Add, so each call
 * leaves a new empty row for the next one. ProcessPackage runs only for warehouse shipping advice
 * documents. It builds either one SAP package per XML package or one per pack element, and folds
 * kit component quantities gathered through RecursiveAllKit into the package items.
 */
namespace Obdalia.Int.Platform.BSPSAPB1
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;
    using SAPbobsCOM;
    using Obdalia.Int.Platform.BSPPlugin;
    using Obdalia.Pub.Utils;

    /// <summary>
    /// Logic for import sales order from file to BSP.
    /// </summary>
    public partial class BSPSAPB1 : BSPBasePlugin
    {
        /// <summary>
        /// Method to generate a new serial number.
        /// </summary>
        /// <param name="sItemCode">Item Code</param>
        /// <param name="sWhsCode">Warehouse Code</param>
        /// <param name="lstSnB">Serial Number</param>
        /// <param name="baseLine">Base Line Number</param>
        /// <param name="isSerial">Is allocate both serial and batch</param>
        /// <param name="mergedBinAlloc">Merged binAlloc</param>
        /// <param name="dicBatQty">Dictionary of batch qty</param>
        /// <param name="lstSnB">Lot NUmbers/Serial Numbers</param>
        private void AllocateNewSnB(string sItemCode, string sWhsCode, Dictionary<string, int> lstSnB, string baseLine, bool isSerial, ref List<XElement> mergedBinAlloc, BoUniqueSerialNumber uniqueSerialNo, Dictionary<string, double> dicBatQty = null)
        {
            const string sMETHOD_NAME = "AllocateNewSnB()";
            LogMethodStarted(BSPSAPB1._sCLASS_NAME, sMETHOD_NAME);
            // Keys are escaped and then joined with quote-comma-quote, so wrapping the result in
            // the IN ('{3}') of the queries gives a quoted list. For keys A and B the text is
            // A','B and the clause becomes IN ('A','B').
            var snList = string.Join("','", lstSnB.Keys.Select(k => EscapeCharacter(k)).ToList());

            // Serial items read OSBQ joined to OSRN and match on the serial number; batch items
            // read OBBQ joined to OBTN and match on the batch number. Both queries keep only rows
            // with positive OnHandQty, so a number with no stock is treated the same as an unknown
            // number.
            if (isSerial)
            {
                // Every serial row reports a fixed Quantity of 1 and echoes baseLine as
                // BaseLineNumber. The loop below finds rows by the element named after the aliased
                // serial number column.
                string sSQL = "SELECT [OSBQ].[ItemCode],[BinAbs] AS [BinAbsEntry], [OSBQ].[SnBMDAbs] AS [SnBAbsEntry], [OSRN].[DistNumber] AS [SerialNumber], [OSRN].[LotNumber], 1 as [Quantity], [OnHandQty], [WhsCode], '{0}' AS [BaseLineNumber]\r\nFROM [OSBQ],[OSRN]\r\nWHERE [OSBQ].[ItemCode] = '{1}' AND [WhsCode] = '{2}' AND [OnHandQty] > 0 AND [OSBQ].[SnBMDAbs] = [OSRN].[AbsEntry] AND\r\n[OSRN].[DistNumber] IN ('{3}')";

                // The loop treats each child element of the returned XElement as one query row and
                // searches those children once per requested key.
                XElement oResult = ExcuteGetXElement(string.Format(sSQL,
                    EscapeCharacter(baseLine),
                    EscapeCharacter(sItemCode),
                    EscapeCharacter(sWhsCode),
                    snList),
                    "OSBQOSRN", sMETHOD_NAME);

                // Keys are processed in dictionary order, so the first key without a stocked match
                // throws, while rows already appended for earlier keys stay in mergedBinAlloc.
                foreach (string sn in lstSnB.Keys)
                {
                    // Only the first matching row is taken, so if a serial appears in several bin
                    // rows the later ones are not allocated.
                    XElement onResultSn = isSerial ? oResult.Elements().Where(m => m.Element(BSP_FIELD_SN_NUMBER).Value == sn).Select(m => m).FirstOrDefault()
                             : oResult.Elements().Where(m => m.Element(BSP_FIELD_LOT_NUMBER).Value == sn).Select(m => m).FirstOrDefault();
                    if (onResultSn != null)
                    {
                        //Add additional remark comments to BinAlloc
                        onResultSn.Add(new XElement(BSP_FIELD_SNB_BASE_LINE) { Value = lstSnB[sn].ToString() });

                        // For items whose unique serial setting is sNO, a per-number amount from
                        // dicBatQty can replace the fixed quantity of 1, but it may not exceed
                        // that bin row's on-hand quantity.
                        if (uniqueSerialNo == BoUniqueSerialNumber.sNO)
                        {
                            double onHandQty = double.Parse(onResultSn.Element(BSP_FIELD_ON_HAND_QUANTITY).Value);
                            // A null dictionary or a missing key gives 0, which leaves the row
                            // with the quantity returned by the query.
                            double batchQty = dicBatQty != null && dicBatQty.Keys.Contains(sn) ? dicBatQty[sn] : 0;

                            if (batchQty > 0)
                            {
                                if (batchQty > onHandQty)
                                {
                                    throw new Exception("The allocated quantity for Batch '" + sn + "' exceeds the quantity on hand.");
                                }

                                // Example: with OnHandQty 10 and a requested 4, the row's Quantity
                                // becomes 4; a request of 12 raises the exception above instead.
                                onResultSn.Element("Quantity").Value = batchQty.ToString();
                                onResultSn.Add(new XElement(BSP_FIELD_SNB_BASE_LINE) { Value = lstSnB[sn].ToString() });
                            }
                        }

                        // The XElement row itself goes into the list, so any later change to it
                        // also shows through mergedBinAlloc.
                        mergedBinAlloc.Add(onResultSn);
                    }

                    else
                    {
                        // A number that is missing from the results stops the whole allocation,
                        // whether it is unknown, held in another warehouse, or out of stock.
                        throw new Exception("No inventory or invalid serial number for serial number '" + sn + "' in Warehouse '" + sWhsCode + "'.");
                    }
                }

            }
            else
            {
                // Batch rows have no Quantity column, so a Quantity element exists only when
                // dicBatQty supplies a positive amount further down.
                string sSQL = "SELECT [OBBQ].[ItemCode],[BinAbs] AS [BinAbsEntry], [OBBQ].[SnBMDAbs] AS [SnBAbsEntry], [OBTN].[DistNumber] AS [BatchNumber], [OnHandQty], [WhsCode], '{0}' AS [BaseLineNumber]\r\nFROM [OBBQ],[OBTN]\r\nWHERE [OBBQ].[ItemCode] = '{1}' AND [WhsCode] = '{2}' AND [OnHandQty] > 0 AND [OBBQ].[SnBMDAbs] = [OBTN].[AbsEntry] AND\r\n[OBTN].[DistNumber] IN ('{3}')";

                XElement oResult = ExcuteGetXElement(string.Format(sSQL,
                    EscapeCharacter(baseLine),
                    EscapeCharacter(sItemCode),
                    EscapeCharacter(sWhsCode),
                    snList),
                    "OBBQOBTN", sMETHOD_NAME);


                foreach (string sn in lstSnB.Keys)
                {
                    // Rows are matched on the batch number element, and only the first bin row for
                    // a batch is used.
                    XElement oResultSn = oResult.Elements().Where(m => m.Element(BSP_FIELD_BATCH_NUMBER).Value == sn).Select(m => m).FirstOrDefault();


                    //04202018 set batch quantity manually
                    //Get onHandQty for this batch
                    if (oResultSn != null)
                    {
                        double onHandQty = double.Parse(oResultSn.Element(BSP_FIELD_ON_HAND_QUANTITY).Value);
                        double batchQty = dicBatQty != null && dicBatQty.Keys.Contains(sn) ? dicBatQty[sn] : 0;

                        // With no positive requested amount, the row is added without a Quantity
                        // or base-line element, so code that reads mergedBinAlloc must handle rows
                        // that lack them.
                        if (batchQty > 0)
                        {
                            if (batchQty > onHandQty)
                            {
                                throw new Exception("The allocated quantity for Batch '" + sn + "' exceeds the quantity on hand.");
                            }

                            // Example: OnHandQty 20 and a requested 7 add Quantity 7, along with
                            // the base-line value that lstSnB holds for this batch.
                            oResultSn.Add(new XElement("Quantity") { Value = batchQty.ToString() });
                            oResultSn.Add(new XElement(BSP_FIELD_SNB_BASE_LINE) { Value = lstSnB[sn].ToString() });
                        }

                        mergedBinAlloc.Add(oResultSn);
                    }
                    else
                    {
                        throw new Exception("No inventory or invalid Batch number for serial number '" + sn + "' in Warehouse '" + sWhsCode + "'.");
                    }


                }
            }
            // The end log is reached only when every key matched, because any throw above skips
            // it.
            LogMethodEnded(BSPSAPB1._sCLASS_NAME, sMETHOD_NAME);
        }


        /// <summary>
        /// Get Num In Sale based on Item Code
        /// </summary>
        /// <param name="itemcode"></param>
        /// <returns>return numInSale</returns>
        private double GetNumInSale(string itemcode)
        {
            const string sMETHOD_NAME = "SetBatchNumber()";
            LogMethodStarted(BSPSAPB1._sCLASS_NAME, sMETHOD_NAME);

            string sSQL = string.Format("select [NumInSale],[ItemCode] from OITM where [ItemCode] = '{0}'", CheckNameforSQL(itemcode, ""));

            // The read value is parsed with double.Parse, so a read that returns no numeric text
            // throws instead of giving a default.
            double numInSale = double.Parse(ExcuteGetValue(sSQL, "GetNumInSale"));
            LogTrace("numinsale:" + numInSale);

            LogMethodEnded(BSPSAPB1._sCLASS_NAME, sMETHOD_NAME);
            return numInSale;
        }

        /// <summary>
        /// Loads the item code, line number, ordered Quantity and InvQty of every line of the given
        /// order from RDR1, but only for warehouse shipping advice. Any other document type returns
        /// null, which GetItemPerUoM treats as a factor of 1.
        /// </summary>
        private DataTable GetItemUOMQtyInfo(string sDocEntry, string sDocumentType)
        {
            const string sMETHOD_NAME = "GetItemUOMQtyInfo()";
            LogMethodStarted(BSPSAPB1._sCLASS_NAME, sMETHOD_NAME);

            string sSQL = string.Empty;

            DataTable dtItemsUoMInfo = null;

            if (sDocumentType == BSPSAPB1.DOCUMENTTYPE_WAREHOUSE_SHIPPING_ADVICE)
            {
                // The DocEntry is matched against order lines, so GetItemPerUoM can later pair
                // each row with a delivery line through its BaseLine.
                sSQL = string.Format("SELECT [ItemCode], [lineNum], [Quantity], [InvQty] FROM [RDR1] WHERE [DocEntry] = '{0}'", EscapeCharacter(sDocEntry));

                dtItemsUoMInfo = ExcuteDataTable(sSQL, sMETHOD_NAME);
            }

            LogMethodEnded(BSPSAPB1._sCLASS_NAME, sMETHOD_NAME);
            return dtItemsUoMInfo;
        }

        /// <summary>
        /// Gets the inventory units per sales unit for a line by dividing InvQty by Quantity on the
        /// base order row with the same item code and line number. Example: Quantity 2 and InvQty
        /// 24 give 12. No matching row, a null or empty table, or another document type gives 1.
        /// </summary>
        private double GetItemPerUoM(DataTable dtItemsUOM, SAPbobsCOM.Document_Lines oDocumentLines, string sDocumentType)
        {
            const string sMETHOD_NAME = "GetItemPerUoM()";
            LogMethodStarted(BSPSAPB1._sCLASS_NAME, sMETHOD_NAME);

            double qtyPerUoM = 1;
            if (dtItemsUOM != null && dtItemsUOM.Rows.Count > 0 && sDocumentType == BSPSAPB1.DOCUMENTTYPE_WAREHOUSE_SHIPPING_ADVICE)
            {
                // Columns are read as strings and compared with the line's BaseLine as text, so
                // the table's values must be strings for Field<string> to succeed.
                DataRow seldtrow = dtItemsUOM.AsEnumerable().Where(r => r.Field<string>(BSP_FIELD_ITEM_CODE) == oDocumentLines.ItemCode && r.Field<string>(BSP_FIELD_LINE_NUM) == oDocumentLines.BaseLine.ToString()).FirstOrDefault();

                if (seldtrow != null)
                {
                    // This is floating-point division, so a Quantity of 0 produces infinity or NaN
                    // instead of throwing.
                    qtyPerUoM = double.Parse(seldtrow.Field<string>("InvQty").ToString()) / double.Parse(seldtrow.Field<string>("Quantity").ToString());
                }
            }
            LogMethodEnded(BSPSAPB1._sCLASS_NAME, sMETHOD_NAME);
            return qtyPerUoM;
        }

        /// <summary>
        /// Set batch number to NON-BIN Managed delivery row
        /// </summary>
        /// <param name="BatchNumber">Batch Number</param>
        /// <param name="AllocQty">Batch Quantity</param>
        /// <param name="oDocumentLines">Sales Document Lines</param>
        private void SetBatchNumber(string BatchNumber, string AllocQty, SAPbobsCOM.Document_Lines oDocumentLines, double qtyPerUoM = 1)
        {
            const string sMETHOD_NAME = "SetBatchNumber()";
            LogMethodStarted(BSPSAPB1._sCLASS_NAME, sMETHOD_NAME);

            // Writes to the line's current batch sub-row; the Add that follows opens a new
            // sub-row, so each call records one batch entry.
            oDocumentLines.BatchNumbers.BatchNumber = BatchNumber;
            // The allocation is converted to inventory units, so AllocQty 3 with qtyPerUoM 12
            // gives a batch quantity of 36. AllocQty is parsed with the current culture.
            oDocumentLines.BatchNumbers.Quantity = double.Parse(AllocQty) * qtyPerUoM;
            LogTrace("set batch number: " + BatchNumber + ",quantity: " + (double.Parse(AllocQty) * qtyPerUoM).ToString());
            oDocumentLines.BatchNumbers.Add();
            LogMethodEnded(BSPSAPB1._sCLASS_NAME, sMETHOD_NAME);
        }

        /// <summary>
        /// check lot or serial number is assgined to line item.
        /// </summary>
        /// <param name="sLotNumber">string sLotNumber</param>
        /// <param name="sSerialNumber">string sSerialNumber</param>
        /// <param name="sItemCode">string sItemCode</param>
        /// <param name="LotSerialAssignedList">List serial numbers</param>
        private void CheckLotSerialNumberAssgined(string sLotNumber, string sSerialNumber, string sItemCode, List<LotSerialNumber> LotSerialAssignedList)
        {
            const string sMETHOD_NAME = "CheckLotSerialNumberAssgined()";
            LogMethodStarted(BSPSAPB1._sCLASS_NAME, sMETHOD_NAME);

            LotSerialNumber newLotSerial = new LotSerialNumber()
            {
                LotNumber = sLotNumber,
                SerialNumber = sSerialNumber
            };
            // Membership relies on List.Contains, and therefore on LotSerialNumber's equality,
            // with only the lot and serial set on the probe.
            if (LotSerialAssignedList.Contains(newLotSerial))
            {
                // The message names whichever value is present: the serial alone, the lot alone,
                // or both joined as lot/serial, for example L1/S9.
                if (String.IsNullOrEmpty(sLotNumber) && !string.IsNullOrEmpty(sSerialNumber))
                {
                    throw new Exception(String.Format(MESSAGE_LOTSN_EXISTED, sSerialNumber, sItemCode));
                }
                else if (String.IsNullOrEmpty(sLotNumber) == false && string.IsNullOrEmpty(sSerialNumber))
                {
                    throw new Exception(String.Format(MESSAGE_LOTSN_EXISTED, sLotNumber, sItemCode));
                }
                else
                {
                    throw new Exception(String.Format(MESSAGE_LOTSN_EXISTED, sLotNumber + "/" + sSerialNumber, sItemCode));
                }
            }
            LogMethodEnded(BSPSAPB1._sCLASS_NAME, sMETHOD_NAME);
        }

        /// <summary>
        /// Check Batch Number is assigned with Batch Number
        /// </summary>
        /// <param name="sBatchNumber">string sLotNumber</param>        
        /// <param name="sItemCode">string sItemCode</param>
        /// <param name="BatchAssignedList">List Batch Numbers</param>
        private void CheckBatchNumberAssgined(string sBatchNumber, string sItemCode, List<LotSerialNumber> BatchAssignedList)
        {
            const string sMETHOD_NAME = "CheckLotSerialNumberAssgined()";
            LogMethodStarted(BSPSAPB1._sCLASS_NAME, sMETHOD_NAME);
            LotSerialNumber newLotSerial = new LotSerialNumber()
            {
                BatchNumber = sBatchNumber
            };
            // A null or empty batch number does not raise, even when an equal entry is already in
            // the list.
            if (BatchAssignedList.Contains(newLotSerial) && !string.IsNullOrEmpty(sBatchNumber))
            {
                throw new Exception(String.Format(MESSAGE_LOTSN_EXISTED, sBatchNumber, sItemCode));
            }
            LogMethodEnded(BSPSAPB1._sCLASS_NAME, sMETHOD_NAME);
        }

        /// <summary>
        /// also modify xml file, remove it from list overitem/item for further process import into table sales order
        /// </summary>
        /// <param name="xLot">Define xlot parameter</param>
        /// <param name="xLots">Define xlots parameter</param>
        /// <param name="sLotNumber">Define sLotNumber parameter</param>        
        /// <param name="sSerialNumber">Define sSerialNumber parameter</param>
        /// <param name="LotSerialAssignedList">Define LotSerialassignedList parameter</param>
        /// <param name="LotSNOverallAssignedList">Define LotSNOverallAssignedList parameter</param>
        /// <param name="quantity">Define quantity parameter</param>
        /// <returns>Return an boolean result</returns>
        private bool CheckLotSerialNumberUsed(XmlNode xLot, List<XmlNode> xLots, string sLotNumber, string sSerialNumber, List<LotSerialNumber> LotSerialAssignedList, List<LotSerialNumber> LotSNOverallAssignedList, double quantity)
        {
            const string sMETHOD_NAME = "CheckLotSerialNumberUsed()";
            LogMethodStarted(BSPSAPB1._sCLASS_NAME, sMETHOD_NAME);
            // Check lot serial number used:
            LotSerialNumber newLotSerial = new LotSerialNumber()
            {
                LotNumber = sLotNumber,
                SerialNumber = sSerialNumber,
                Quantiy = quantity
            };
            // A pair already in the document-wide list returns false and leaves both lists and
            // xLots unchanged. Otherwise the pair goes into the per-line list and the
            // document-wide list, and the node is removed from xLots so later passes do not pick
            // it again.
            if (!LotSNOverallAssignedList.Contains(newLotSerial))
            {
                LotSerialAssignedList.Add(newLotSerial);
                LotSNOverallAssignedList.Add(newLotSerial);
                // xLots belongs to the caller, so a caller must not be enumerating that same list
                // when this removal happens.
                xLots.Remove(xLot);
                LogMethodEnded(BSPSAPB1._sCLASS_NAME, sMETHOD_NAME);
                return true;
            }
            LogMethodEnded(BSPSAPB1._sCLASS_NAME, sMETHOD_NAME);
            return false;
        }

        /// <summary>
        /// also modify xml file, remove it from list overitem/item for further process import into table sales order
        /// </summary>
        /// <param name="xLot">Define xlot parameter</param>
        /// <param name="xLots">Define xlots parameter</param>
        /// <param name="sBatchNumber">Batch Number</param>        
        /// <param name="BatchAssignedList">List of assigned batch numbers</param>
        /// <param name="BatchOverallAssignedList">Overall assigned Batch Numbers </param>
        /// <returns>Return an boolean result</returns>
        private bool CheckBatchNumberUsed(XmlNode xLot, List<XmlNode> xLots, string sBatchNumber, List<LotSerialNumber> BatchAssignedList, List<LotSerialNumber> BatchOverallAssignedList)
        {
            const string sMETHOD_NAME = "CheckLotSerialNumberUsed()";
            LogMethodStarted(BSPSAPB1._sCLASS_NAME, sMETHOD_NAME);
            // Check lot serial number used:
            LotSerialNumber newLotSerial = new LotSerialNumber()
            {
                BatchNumber = sBatchNumber                
            };
            // Unlike the lot/serial version, this leaves the XML list untouched. The first call
            // for a batch records it in both lists and returns true, and later calls for that
            // batch return false.
            if (!BatchOverallAssignedList.Contains(newLotSerial))
            {
                BatchAssignedList.Add(newLotSerial);
                BatchOverallAssignedList.Add(newLotSerial);
                LogMethodEnded(BSPSAPB1._sCLASS_NAME, sMETHOD_NAME);
                return true;
            }
            LogMethodEnded(BSPSAPB1._sCLASS_NAME, sMETHOD_NAME);
            return false;
        }

        /// <summary>
        /// set serila number to line
        /// </summary>
        /// <param name="LotNumber">Lot Number</param>
        /// <param name="SerialNumber">Serial Number</param>
        /// <param name="oDocumentLines">Document Lines</param>
        /// <param name="quantity">Quantity</param>
        /// <param name="uniqueSerialNo">SerialNo type</param>
        private void SetSerialNumber(string LotNumber, string SerialNumber, SAPbobsCOM.Document_Lines oDocumentLines, double quantity, BoUniqueSerialNumber uniqueSerialNo)
        {
            const string sMETHOD_NAME = "SetSerialNumber()";
            LogMethodStarted(BSPSAPB1._sCLASS_NAME, sMETHOD_NAME);

            // sYES items get the value as the manufacturer serial number, and all other settings
            // get it as the internal serial number.
            if (uniqueSerialNo.Equals(BoUniqueSerialNumber.sYES))
            {
                oDocumentLines.SerialNumbers.ManufacturerSerialNumber = SerialNumber;
                LogTrace("assign ManufacturerSerialNumber finish. ManufacturerSerialNumber:" + SerialNumber);
            }
            else
            {
                oDocumentLines.SerialNumbers.InternalSerialNumber = SerialNumber;
                LogTrace("assign InternalSerialNumber finish. InternalSerialNumber:" + SerialNumber);
            }

            // Only sNO items carry an explicit quantity; for other settings the serial row keeps
            // its default quantity.
            if (uniqueSerialNo.Equals(BoUniqueSerialNumber.sNO))
            {
                oDocumentLines.SerialNumbers.Quantity = quantity;
                LogTrace("assign Quantity finish. Quantity:" + quantity);
            }

            // The lot is written as BatchID even when it is empty, and then Add commits the
            // sub-row and opens the next one.
            oDocumentLines.SerialNumbers.BatchID = LotNumber;
            LogTrace("assign BatchID finish. BatchID:" + LotNumber);

            oDocumentLines.SerialNumbers.Add();
            LogMethodEnded(BSPSAPB1._sCLASS_NAME, sMETHOD_NAME);
        }

        /// <summary>
        /// Get all ASN packages
        /// </summary>
        /// <param name="xmlHeader">Asn Header</param>
        /// <param name="xmlList">Package List</param>
        /// <param name="oDocument">sales order</param>
        /// <param name="hasPallet">is has pallet id or not</param>
        private void ProcessPackage(XmlNode xmlHeader, List<XmlNode> xmlList, Documents oDocument, string sDocumentType, string TransactionType, bool hasPallet = false, bool bIncludeComponents = true)
        {
            const string sMETHOD_NAME = "ProcessPackage()";
            LogMethodStarted(BSPSAPB1._sCLASS_NAME, sMETHOD_NAME);

            // For any other document type the document's packages are left untouched.
            if (sDocumentType == BSPSAPB1.DOCUMENTTYPE_WAREHOUSE_SHIPPING_ADVICE)
            {
                DocumentPackages packs = oDocument.Packages;
                // Package numbers start at 1 and go up by one for each package added.
                int index = 1;

                ProductTrees pt = null;
                // The product-tree object is created only when components are excluded, because
                // only then do the kit helpers expand items through it; otherwise pt stays null.
                if (!bIncludeComponents)
                {
                    pt = (ProductTrees)this._oCompany.GetBusinessObject(BoObjectTypes.oProductTrees);
                }

                //Process Type for new methodology
                //SOPI - Sales Order Package Item
                //SOTPI - Sales Order Tare Package Item
                //SOIP - Sales Order Individual Package
                //SOITP - Sales Order Individual Tare Package
                if (TransactionType.EndsWith(BSPSAPB1.ASN_ADDON_SOPI) || TransactionType.EndsWith(BSPSAPB1.ASN_ADDON_SOTPI))
                {
                    foreach (XmlNode xList in xmlList)
                    {
                        // packs and PackItems point at the current row: fields are written to the
                        // current package and its items, and packs.Add near the end commits the
                        // package and moves on to a new row.
                        packs.Number = index;
                        DocumentPackageItems PackItems = packs.Items;
                        Dictionary<string, double> allComponent = new Dictionary<string, double>();
                        double totalPackQuantity = 0;
                        string xmlCartonCt = null;
                        //Set non-line-item ASN package properties (Package Ref, Package Length etc.)
                        foreach (XmlNode package in xList.ChildNodes)
                        {
                            // Every child that is not an item node is written as a package field
                            // by name, and the carton count is also kept so it can be checked
                            // against the item total.
                            if (!package.Name.Equals(BSPSAPB1.XML_ITEM_ASN))
                            {

                                SetValue(package.Name, package.InnerText, packs, typeof(IDocumentPackages));

                                if (package.Name.Equals(BSP_FIELD_U_TRC_CARTONCT))
                                {
                                    xmlCartonCt = package.InnerText;
                                }
                            }
                        }

                        //Set line-item ASN package properties
                        foreach (XmlNode packageItem in MergeLineItems(xList.SelectNodes(BSPSAPB1.XML_ITEM_ASN).Cast<XmlNode>().ToList(), true).Values)
                        {
                            //Skip items that already assigned lot or skip item with empty quantity
                            if (double.Parse(packageItem["Quantity"].InnerText) == 0 || packageItem.Attributes.GetNamedItem(BSPSAPB1.CONST_XMLATTR_NOLOT) != null ||
                                packageItem.Attributes.GetNamedItem(BSPSAPB1.CONST_XMLATTR_IGNORELOT) != null ||
                                packageItem.Attributes.GetNamedItem("SkipPack") != null)
                            {
                                // Items with zero quantity, or flagged as no lot, ignore lot or
                                // skip pack, add nothing to the package or the carton total.
                                continue;
                            }

                            bool hasQuantity = false;
                            // Each child element is written to the current package item by name,
                            // and Quantity values are added to the package total.
                            foreach (XmlNode item in packageItem.ChildNodes)
                            {
                                SetValue(item.Name, item.InnerText, PackItems, typeof(IDocumentPackageItems));

                                //Aggregate cartonCt
                                if (item.Name.Equals("Quantity"))
                                {
                                    hasQuantity = true;
                                    totalPackQuantity += double.Parse(item.InnerText);
                                }
                            }
                            //Set zero quantity if not specified in XML
                            if (!hasQuantity)
                            {
                                // An item without a Quantity child is written with 0 and adds
                                // nothing to the total.
                                SetValue("Quantity", "0", PackItems, typeof(IDocumentPackageItems));
                            }
                            // Add commits this item row. FindSalesComponent then only adds kit
                            // component quantities to allComponent, and those are written after
                            // all items are done.
                            PackItems.Add();

                            FindSalesComponent(packageItem, bIncludeComponents, PackItems, pt, allComponent);
                        }
                        if (hasPallet)
                        {
                            // AddPalletID writes a pallet id only when the package sits under a
                            // Tare element that has one.
                            AddPalletID(xList, packs);
                        }

                        // A carton count given in the XML must be an integer equal to the summed
                        // item quantities, so CartonCt 10 with items of 4 and 5 throws. This check
                        // runs before OverItem and component quantities are added to the total.
                        if (!String.IsNullOrEmpty(xmlCartonCt))
                        {
                            int totalPackQty = -1;
                            if (!int.TryParse(xmlCartonCt, out totalPackQty) || totalPackQty != totalPackQuantity)
                            {
                                throw new Exception(MESSAGE_INVALID_PACKAGE);
                            }
                        }

                        // OverItem nodes anywhere under the package that lack haveMerged are
                        // summed into allComponent by item code; for example, two OverItems of A
                        // with 2 and 3 give A a total of 5.
                        var itemsXml = xList.SelectNodes("descendant::OverItem[not(@haveMerged)]");

                        foreach (XmlNode itemXml in itemsXml)
                        {
                            if (allComponent.Keys.Contains(itemXml[BSP_FIELD_ITEM_CODE].InnerText))
                            {
                                allComponent[itemXml[BSP_FIELD_ITEM_CODE].InnerText] += double.Parse(itemXml["Quantity"].InnerText);
                            }
                            else
                            {
                                allComponent[itemXml[BSP_FIELD_ITEM_CODE].InnerText] = double.Parse(itemXml["Quantity"].InnerText);
                            }
                        }

                        // Each collected code either raises the quantity of an existing item row
                        // with the same code, or is written to the row at the last index and
                        // committed with Add.
                        foreach (string key in allComponent.Keys)
                        {
                            bool handled = false;
                            for (int i = 0; i < PackItems.Count; i++)
                            {
                                PackItems.SetCurrentLine(i);
                                if (PackItems.ItemCode.Equals(key))
                                {
                                    PackItems.Quantity += allComponent[key];
                                    // The carton total is added as a truncated int: a component
                                    // quantity of 2.5 raises the item row by 2.5 but the total by
                                    // only 2.
                                    totalPackQuantity += (int)allComponent[key];
                                    handled = true;
                                    break;
                                }
                            }

                            if (!handled)
                            {
                                PackItems.SetCurrentLine(PackItems.Count - 1);
                                PackItems.ItemCode = key;
                                PackItems.Quantity = allComponent[key];
                                totalPackQuantity += (int)allComponent[key];
                                PackItems.Add();
                            }
                        }

                        // The stored carton count is the final total, including OverItem and
                        // component quantities, and it replaces any value written from the XML.
                        SetValue(BSP_FIELD_U_TRC_CARTONCT, totalPackQuantity.ToString(), packs, typeof(IDocumentPackages));

                        // packs.Add commits the package, and index keeps the next Number in step
                        // with it.
                        packs.Add();

                        index++;
                    }
                }
                else
                {
                    //Insert new package for every ASN for handling SOIP and SOTIP
                    foreach (XmlNode xList in xmlList)
                    {
                        // Each XML node here is one ordered item; an item flagged no lot, ignore
                        // lot or skip pack creates no packages.
                        if (xList.Attributes.GetNamedItem(BSPSAPB1.CONST_XMLATTR_NOLOT) != null ||
                            xList.Attributes.GetNamedItem(BSPSAPB1.CONST_XMLATTR_IGNORELOT) != null ||
                            xList.Attributes.GetNamedItem("SkipPack") != null)
                        {
                            continue;
                        }

                        List<XmlNode> packList;
                        //Get pack size information
                        if (TransactionType.EndsWith(ASN_ADDON_SOIP))
                        {
                            // SOIP reads Pack children directly, while the other suffixes read
                            // Pack under Tare. The selection runs on a deep clone of the item
                            // node.
                            packList = xList.Clone().SelectNodes(XML_PACK).Cast<XmlNode>().ToList();
                        }
                        else
                        {
                            packList = xList.Clone().SelectNodes(XML_TARE + "/" + XML_PACK).Cast<XmlNode>().ToList();
                        }
                        // packCount holds the packs still to fill and is decreased as scale-based
                        // packs are filled, so the remaining shipping quantity is spread over the
                        // packs that are left.
                        int packCount = packList.Count;
                        // The item's Quantity is the total to ship across all of its packs.
                        double shippingQuantity = double.Parse(xList["Quantity"].InnerText);
                        double totalQuantityinPack = 0;

                        //Default processing scenario where package is one-to-one or set quantity to 0
                        foreach (XmlNode xPack in packList)
                        {
                            // Each pack element becomes its own SAP package, numbered from the
                            // shared index, which is advanced here.
                            packs.Number = index++;

                            DocumentPackageItems newPackageItem = packs.Items;

                            Dictionary<string, double> allComponent = new Dictionary<string, double>();


                            //Assume package information is provided and set the package item number
                            //Set other ASN package properties
                            foreach (XmlNode xmlPackElement in xPack)
                            {
                                // Pack children other than Quantity are written as package fields
                                // by name.
                                if (xmlPackElement.Name != "Quantity")
                                {
                                    SetValue(xmlPackElement.Name, xmlPackElement.InnerText, packs, typeof(IDocumentPackages));
                                }
                                else
                                {
                                    //Get all quantities for all packages
                                    List<XmlNode> allPackQty;
                                    if (TransactionType.EndsWith(ASN_ADDON_SOITP))
                                    {
                                        //Tare package ASN
                                        allPackQty = xList.Clone().SelectNodes(XML_TARE + "/" + XML_PACK + "/" + "Quantity").Cast<XmlNode>().ToList();
                                    }
                                    else
                                    {
                                        //Both SOPI and SAIP become Pack
                                        allPackQty = xList.Clone().SelectNodes(XML_PACK + "/" + "Quantity").Cast<XmlNode>().ToList();
                                    }

                                    //Add up all package pack quantities
                                    //and compare to fulfill quantity to determine if the pack/tare quantity is scale based or one-to-one
                                    double packQuantity = allPackQty.Sum(qtyNode => double.Parse(string.IsNullOrEmpty(qtyNode.InnerText) ? "0" : qtyNode.InnerText));

                                    //if sum of all package details is 0 or less than required fulfill quantity raise exception
                                    if (packQuantity == 0 || packQuantity < shippingQuantity)
                                    {
                                        // Example: shipping 10 with pack quantities 4 and 4 sums
                                        // to 8 and throws, while 6 and 4 passes. Empty quantity
                                        // text counts as 0, and the check runs again for every
                                        // pack that carries a Quantity.
                                        throw new Exception(MESSAGE_INVALID_PACKAGE);
                                    }

                                    //To support one-to-one package we will go ahead and assign also
                                    newPackageItem.Quantity = double.Parse(xmlPackElement.InnerText);

                                    //Set cartonCt property
                                    SetValue(BSP_FIELD_U_TRC_CARTONCT, xmlPackElement.InnerText, packs, typeof(IDocumentPackages));
                                }
                            }

                            //Handle Scale-based Pack/Tare where quantity is zero
                            if (xPack.Clone().SelectSingleNode("Quantity") == null)
                            {
                                //Calculate shipping quantity of the package based on shippingQuantity remainings
                                totalQuantityinPack = CalculateQuantityInPack(shippingQuantity, packCount--, totalQuantityinPack);
                                //Deduct the quantity as it will be added as next iteration
                                shippingQuantity -= totalQuantityinPack;

                                // CalculateQuantityInPack receives the remaining quantity, the
                                // number of packs left before the decrement, and the previous
                                // pack's amount. Its result becomes this pack's item quantity and
                                // carton count, and it is subtracted from what remains.
                                newPackageItem.Quantity = totalQuantityinPack;
                                SetValue(BSP_FIELD_U_TRC_CARTONCT, totalQuantityinPack.ToString(), packs, typeof(IDocumentPackages));
                            }

                            //Handle scenario where tare/pallet id is included
                            if (hasPallet)
                            {
                                // The pallet id is looked up from the pack's nearest Tare ancestor
                                // in the cloned tree.
                                AddPalletID(xPack, packs);
                            }

                            //Set ASN package item properties
                            foreach (XmlNode xmlPackageItemInfo in xList)
                            {
                                // Item fields other than Quantity are copied onto each pack's item
                                // row, while the row's quantity comes from the pack.
                                if (xmlPackageItemInfo.Name != "Quantity")
                                {
                                    SetValue(xmlPackageItemInfo.Name, xmlPackageItemInfo.InnerText, newPackageItem, typeof(IDocumentPackageItems));
                                }
                            }

                            // The quantity is read before Add, because Add moves the cursor to a
                            // new row; it then serves as the parent quantity for kit expansion.
                            double ASNQuantity = newPackageItem.Quantity;
                            newPackageItem.Add();

                            // Components are gathered into a fresh allComponent for each pack and
                            // merged into that pack's item rows as in the first branch, without
                            // changing the carton count.
                            AddComponentToPackageSOIP(xList, ASNQuantity, bIncludeComponents, newPackageItem, pt, allComponent);

                            foreach (string parentItemCode in allComponent.Keys)
                            {
                                bool handled = false;
                                for (int q = 0; q < newPackageItem.Count; q++)
                                {
                                    newPackageItem.SetCurrentLine(q);
                                    if (newPackageItem.ItemCode.Equals(parentItemCode))
                                    {
                                        newPackageItem.Quantity += allComponent[parentItemCode];
                                        handled = true;
                                        break;
                                    }
                                }

                                if (!handled)
                                {
                                    newPackageItem.SetCurrentLine(newPackageItem.Count - 1);
                                    newPackageItem.ItemCode = parentItemCode;
                                    newPackageItem.Quantity = allComponent[parentItemCode];
                                    newPackageItem.Add();
                                }
                            }

                            // packs.Add commits this pack; index was already advanced when Number
                            // was assigned.
                            packs.Add();
                        }
                    }
                }

                // Drops the reference to the product tree object once all packages are built.
                pt = null;
            }

            LogMethodEnded(BSPSAPB1._sCLASS_NAME, sMETHOD_NAME);
        }

        private void FindSalesComponent(XmlNode xmlItem, bool bIncludeComponents, DocumentPackageItems packItems, ProductTrees pt, Dictionary<string, double> allComponent)
        {
            // Items are expanded only when components are excluded and treeType is S; the kit
            // quantity is the item's Quantity element, read as an integer.
            string itemCode = xmlItem.SelectSingleNode(BSPSAPB1.BSP_FIELD_ITEM_CODE).InnerXml;
            // A missing treeType attribute becomes an empty string and is treated as not a sales
            // kit.
            string treeType = xmlItem.Attributes.GetNamedItem("treeType") != null ? xmlItem.Attributes.GetNamedItem("treeType").Value : "";

            if (!bIncludeComponents && treeType != null && treeType.Equals("S"))
            {
                RecursiveAllKit(itemCode, pt, allComponent, TryParseXmlToInt(xmlItem, "Quantity"), true);
            }
        }

        /// <summary>
        /// Upon new definition what we need to add will only be the SOLD parent item and not the packed item
        /// </summary>
        /// <param name="xmlItem"></param>
        /// <param name="bIncludeComponents"></param>
        /// <param name="packItems"></param>
        /// <param name="pt"></param>
        /// <param name="allComponent"></param>
        private void AddComponentToPackageSOIP(XmlNode xmlItem, double quantity, bool bIncludeComponents, DocumentPackageItems packItems, ProductTrees pt, Dictionary<string, double> allComponent)
        {
            // Uses the same selection as FindSalesComponent, but the kit quantity is the caller's
            // pack item quantity instead of the XML Quantity element.
            string itemCode = xmlItem.SelectSingleNode(BSPSAPB1.BSP_FIELD_ITEM_CODE).InnerXml;
            string treeType = xmlItem.Attributes.GetNamedItem("treeType") != null ? xmlItem.Attributes.GetNamedItem("treeType").Value : "";

            //If "not includecomponents" and it's an HS -- ONLY INCLUDE SOLD PARENT ITEM CODE IN PACKAGE
            if (!bIncludeComponents && treeType != null && treeType.Equals("S"))
            {
                RecursiveAllKit(itemCode, pt, allComponent, quantity, true);
            }
        }

        /// <summary>
        /// Add pallet id to pack
        /// </summary>
        /// <param name="package">Package XML</param>
        /// <param name="packs">SAP Package</param>
        private void AddPalletID(XmlNode package, DocumentPackages packs)
        {
            // Only the nearest Tare ancestor is checked; a package outside any Tare, or under a
            // Tare with no pallet id child, leaves the field unset.
            XmlNode parent = package.SelectSingleNode("ancestor::Tare");

            if (parent != null && parent[XML_PALLET_ID] != null)
            {
                string palletID = parent[XML_PALLET_ID].InnerText;

                SetValue(XML_PALLET_ID, palletID, packs, typeof(IDocumentPackages));
            }
        }

        /// <summary>
        /// Set Series
        /// </summary>
        /// <param name="oDocument">sales order</param>
        /// <param name="iObjectCode">Object Code</param>
        /// <param name="sSalesDocument">Sales Order Number</param>
        private void ProcessSeries(Documents oDocument, int iObjectCode, string sSalesDocument)
        {
            const string sMETHOD_NAME = "ProcessSeries()";
            LogMethodStarted(BSPSAPB1._sCLASS_NAME, sMETHOD_NAME);

            // A blank or missing series setting skips the lookup and keeps the document's current
            // series.
            string sSeriesName = _oConfigSettings.GetValue(BSPSAPB1.FRAMEWORK_PARAM_SO_SERIES, null);

            if (!string.IsNullOrEmpty(sSeriesName))
            {
                // The series is found by object code and series name in NNM1; iObjectCode is
                // formatted as a number and so is not escaped.
                string sSQL = string.Format("SELECT [Series] FROM [NNM1] WHERE [ObjectCode] = '{0}' AND [SeriesName] = '{1}'", iObjectCode, EscapeCharacter(sSeriesName));

                string sSeries = ExcuteGetValue(sSQL, sMETHOD_NAME);

                // A configured name that matches no series for this object type throws, naming
                // both the series and the sales document, instead of falling back to the default
                // series.
                if (!string.IsNullOrEmpty(sSeries))
                {
                    SetValue(BSP_FIELD_SERIES, sSeries, oDocument, typeof(IDocuments));
                }
                else
                {
                    throw new Exception(string.Format("Series: {0} does not exist in Sales Document: {1}.", sSeriesName, sSalesDocument));
                }

            }
            LogMethodEnded(BSPSAPB1._sCLASS_NAME, sMETHOD_NAME);
        }
    }
}
