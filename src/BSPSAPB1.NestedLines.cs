/*
 * Expands bill-of-materials parents on imported SAP document lines and fills the parents' missing
 * values from their components. QueryDocNestedLines reads item tree types from OITT and loads the
 * document lines through QueryAllIteminDocument. Each unprocessed line goes through MergeLineText
 * and then FindChildrenItems. Lines tagged with fatherTop and isComponent are then summed into the
 * parent's Price and tax fields, in part through CalculateBOMField. FixForPriraTo then reshapes
 * "Include Only Component" documents, component lines are dropped for documents without
 * IncludeComponents, and the result goes out through xLines. GetInvoiceLineTaxInfo separately
 * attaches tax-rate rows to each line, running one query per line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using SAPbobsCOM;
using System.Globalization;

namespace Obdalia.Int.Platform.BSPSAPB1
{
    public partial class BSPSAPB1 : Obdalia.Int.Platform.BSPPlugin.BSPBasePlugin
    {
        #region Query Document

        /// <summary>
        /// Query the BOM info from SAP and binding BOM components to document and set the temporary BOM properties ["parent","Component"] to identify the lines need to be manipulated
        /// </summary>
        /// <param name="lstTxnIds"></param>
        /// <param name="txnInfo"></param>
        /// <param name="xLines"></param>
        /// <param name="lstHeaders"></param>
        /// <param name="sPickTicket"></param>
        private void QueryDocNestedLines(List<string> lstTxnIds, ImportTxnInfo txnInfo, ref XElement xLines, List <TxnHeader> lstHeaders, string sPickTicket = "", bool isDraft = false)
        {
            string sMethodSignature = "QueryDocNestedLines";
            LogMethodStarted(_sCLASS_NAME, sMethodSignature);
            // Each row returned from OITT carries the item Code and its TreeType, which are later
            // split into the two code arrays.
            string sItemSQL = @"SELECT [Code],[TreeType],[Qauntity] FROM OITT";

            // Convert the bundled item information tree into an XML document.
            var xItemsInfor = ExcuteGetXElement(sItemSQL, "OITT", sMethodSignature);

            // Relation of inventory and components
            XElement xComponents = null;

            bool boolIsSKOrder = false;

            if (boolIsSKOrder)
            {
                string sComponentSQL = BuildComponentSQL(null);
                xComponents = ExcuteGetXElement(sComponentSQL, "ITT1", sMethodSignature);
            }
            string[] sSaleTreeArr = null;
            string[] sProductTreeArr = null;


            // When the OITT query returns null, both arrays stay null.
            if (xItemsInfor != null)
            {
                // Codes with TreeType "S" and "T" are kept apart. Both lists decide, further down,
                // whether a line's item is a tree parent that gets tax back-fill, and the "S" list
                // is also passed to FindChildrenItems.
                sSaleTreeArr = xItemsInfor.Elements().Where(f => f.Element(BSP_FIELD_TREE_TYPE).Value.Equals("S")).Select(f => f.Element("Code").Value).ToArray();
                sProductTreeArr = xItemsInfor.Elements().Where(f => f.Element(BSP_FIELD_TREE_TYPE).Value.Equals("T")).Select(f => f.Element("Code").Value).ToArray();
            }
            // Documents with IncludeComponents keep their component lines. Documents with the
            // "Include Only Component" option are handled separately by FixForPriraTo.
            var lstInclCompTxnIds = lstHeaders.Where(inv1 => inv1.IncludeComponents).Select(inv1 => inv1.DocEntry).ToList();
            var lstNestbomTxnIds = lstHeaders.Where(inv1 => inv1.sComponentOptions.Equals("Include Only Component")).Select(inv1 => inv1.DocEntry).ToList();

            // These two lookups hold the per-document flags. Each DocEntry must appear only once
            // in lstHeaders, because Dictionary.Add throws on a duplicate key.
            Dictionary<string, bool> dicSkipCalcBOMPrice = new Dictionary<string, bool>();
            lstHeaders.ForEach(e => dicSkipCalcBOMPrice.Add(e.DocEntry, e.bSkipCalcBOMPrice));
            Dictionary<string, bool> dicDocEntryBomTdtCalc = new Dictionary<string, bool>();
            lstHeaders.ForEach(e => dicDocEntryBomTdtCalc.Add(e.DocEntry, e.bCalcBOMTxDiscTtl));

            // A null result means the documents have no lines, and the else branch below then
            // returns an empty lines element.
            XElement xDocumentLines = QueryAllIteminDocument(lstTxnIds, lstInclCompTxnIds, txnInfo, sPickTicket);

            if (xDocumentLines != null)
            {
                // Inventory transfers and their pick tickets skip BOM expansion and cleanup, so
                // their lines are returned exactly as queried.
                if (txnInfo.TransactionType != TRANSACTION_INVENTORY_TRANSFER && txnInfo.TransactionType != TRANSACTION_INVENTORY_TRANSFER_PICK_TICKET)
                {
                    LogTrace("after QueryAllIteminDocument:" + xDocumentLines.ToString());
                    bool boolIsShUpComponent = false;
                    //Add BOM information, configure attributes for classified products
                    foreach (XElement xEleInLine in xDocumentLines.Elements().ToList())
                    {

                        // Because the loop runs over a ToList snapshot, any line added during
                        // expansion is not visited by this loop. A line whose processed attribute
                        // is "true" is not expanded again.
                        MergeLineText(xEleInLine);
				        if (xEleInLine.Attribute ("processed") == null || !xEleInLine.Attribute ("processed").Value.Equals ("true")) {
                            //Query each row of the documents, deal with them one by one
					        double dQty = double.Parse (xEleInLine.Element ("Quantity").Value);

					        string sItemCode = xEleInLine.Element (BSP_FIELD_ITEM_CODE).Value;
					        string sSON = xEleInLine.Element (BSP_FIELD_DOC_ENTRY).Value;
					        int DeepLevel = 1;

					        // The index is recomputed on each pass because expansion can insert
					        // lines and shift positions. xTerminalEle is the current line itself,
					        // and it is passed by ref so FindChildrenItems can reassign it.
					        int inx = xDocumentLines.Elements ().ToList().IndexOf (xEleInLine);

					        // A flag falls back to false when the line's DocEntry has no header
					        // entry.
					        bool bSkipCalcBOMPrice = dicSkipCalcBOMPrice != null ? (dicSkipCalcBOMPrice.Keys.Contains (sSON) ? dicSkipCalcBOMPrice [sSON] : false) : false;
					        bool bCalcBOMTxDiscTtl = dicDocEntryBomTdtCalc != null ? (dicDocEntryBomTdtCalc.Keys.Contains (sSON) ? dicDocEntryBomTdtCalc [sSON] : false) : false;

					        XElement xTerminalEle = xDocumentLines.Elements ().ToList().ElementAt (inx);
					        // The flag is recomputed on every line so a value from a previous
					        // document does not carry over.
					        if (lstNestbomTxnIds.Contains (sSON)) {
						        boolIsShUpComponent = true;
					        } else {
						        boolIsShUpComponent = false;
					        }
					        // This is the DocNum of the header that owns the line, or null when no
					        // header matches.
					        string sDraftDocNum = lstHeaders.Where (inv1 => inv1.DocEntry.Equals (xEleInLine.Element (BSP_FIELD_DOC_ENTRY).Value)).Select (inv1 => inv1.DocNum).FirstOrDefault ();
					        //Recursively calculate components
					        FindChildrenItems (xItemsInfor, xComponents, xEleInLine, false, ref xTerminalEle, dQty, sItemCode, sItemCode, DeepLevel,
						        "false", "", "", boolIsShUpComponent, sSaleTreeArr, txnInfo.TransactionType, sDraftDocNum);
					        //If it Split disassembly down the price dimension into material
					        if (!bSkipCalcBOMPrice) {
						        // Price is back-filled only when it is missing or zero. The value
						        // is the quantity-weighted sum of matching component prices,
						        // divided by the parent quantity. Example: a parent with quantity
						        // 2 and components priced 5 × 4 and 3 × 2 gives 20/2 + 6/2 = 13.
						        if (xEleInLine.Element ("Price") == null || 0.0 == double.Parse (xEleInLine.Element ("Price").Value)) {
							        //Sum all components prices and set them to be parent's price
							        double dPrice = xDocumentLines.Elements ().Where (l =>
							        l.Attribute ("fatherTop") != null && l.Attribute ("fatherTop").Value.Equals (sItemCode) &&
							        l.Element ("Price") != null && l.Attribute ("isComponent") != null && l.Attribute ("isComponent").Value.Equals ("true") &&
							        l.Element (BSP_FIELD_DOC_ENTRY).Value.Equals (sSON) && double.Parse (xEleInLine.Element ("Quantity").Value, System.Globalization.NumberStyles.Float) != 0
						        ).Select (l => (Convert.ToDouble (l.Element ("Price").Value) * double.Parse (l.Element ("Quantity").Value, System.Globalization.NumberStyles.Float)) / double.Parse (xEleInLine.Element ("Quantity").Value, System.Globalization.NumberStyles.Float)).Sum ();

							        // A zero sum, which also results when the parent quantity is 0
							        // and every component is filtered out, leaves the existing
							        // price untouched.
							        if (dPrice > 0) {
								        xEleInLine.SetElementValue (("Price"), Math.Round (dPrice, 6));
							        }
						        }
					        }
					        //Determine if you need to calculate BOM tax-related information.
					        if (bCalcBOMTxDiscTtl && !lstInclCompTxnIds.Contains (sSON)) {
						        if (sSaleTreeArr.Contains (sItemCode) || sProductTreeArr.Contains (sItemCode)) {
							        // Each of the seven amount fields below follows the same rule.
							        // If the field is missing or zero, it becomes the plain
							        // unweighted sum of the same field across this parent's
							        // components in the same document, and it is written only when
							        // the sum is positive.
							        if (xEleInLine.Element ("VatSum") == null || 0.0 == double.Parse (xEleInLine.Element ("VatSum").Value)) {
								        double d = CalculateBOMField ("VatSum", sItemCode, sSON, xDocumentLines);
								        if (d > 0)
									        xEleInLine.SetElementValue (("VatSum"), Math.Round (d, 6));
							        }
							        if (xEleInLine.Element ("VatSumFrgn") == null || 0.0 == double.Parse (xEleInLine.Element ("VatSumFrgn").Value)) {
								        double d = CalculateBOMField ("VatSumFrgn", sItemCode, sSON, xDocumentLines);
								        if (d > 0)
									        xEleInLine.SetElementValue (("VatSumFrgn"), Math.Round (d, 6));
							        }
							        if (xEleInLine.Element ("VatSumSy") == null || 0.0 == double.Parse (xEleInLine.Element ("VatSumSy").Value)) {
								        double d = CalculateBOMField ("VatSumSy", sItemCode, sSON, xDocumentLines);
								        if (d > 0)
									        xEleInLine.SetElementValue (("VatSumSy"), Math.Round (d, 6));
							        }
							        // Deductible VAT fields use the same missing-or-zero test and
							        // component sum as the VAT fields above.
							        if (xEleInLine.Element ("DedVatSum") == null || 0.0 == double.Parse (xEleInLine.Element ("DedVatSum").Value)) {
								        double d = CalculateBOMField ("DedVatSum", sItemCode, sSON, xDocumentLines);
								        if (d > 0)
									        xEleInLine.SetElementValue (("DedVatSum"), Math.Round (d, 6));
							        }
							        if (xEleInLine.Element ("DedVatSumF") == null || 0.0 == double.Parse (xEleInLine.Element ("DedVatSumF").Value)) {
								        double d = CalculateBOMField ("DedVatSumF", sItemCode, sSON, xDocumentLines);
								        if (d > 0)
									        xEleInLine.SetElementValue (("DedVatSumF"), Math.Round (d, 6));
							        }
							        if (xEleInLine.Element ("DedVatSumS") == null || 0.0 == double.Parse (xEleInLine.Element ("DedVatSumS").Value)) {
								        double d = CalculateBOMField ("DedVatSumS", sItemCode, sSON, xDocumentLines);
								        if (d > 0)
									        xEleInLine.SetElementValue (("DedVatSumS"), Math.Round (d, 6));
							        }
							        // TaxAmountLC is back-filled with the same missing-or-zero
							        // rule.
							        if (xEleInLine.Element ("TaxAmountLC") == null || 0.0 == double.Parse (xEleInLine.Element ("TaxAmountLC").Value)) {
								        double d = CalculateBOMField ("TaxAmountLC", sItemCode, sSON, xDocumentLines);
								        if (d > 0)
									        xEleInLine.SetElementValue (("TaxAmountLC"), Math.Round (d, 6));
							        }
							        // The first matching component's TaxCode is copied to the
							        // parent. When no component matches, sTaxCode is null, and
							        // SetElementValue with null removes the TaxCode element
							        // instead of writing an empty one.
							        if (xEleInLine.Element ("TaxCode") == null || string.IsNullOrEmpty (xEleInLine.Element ("TaxCode").Value)) {
								        string sTaxCode = xDocumentLines.Elements ().Where (xTempLineEle => xTempLineEle.Attribute ("fatherTop") != null && xTempLineEle.Attribute ("fatherTop").Value == sItemCode && xTempLineEle.Element ("TaxCode") != null && xTempLineEle.Attribute ("isComponent") != null && xTempLineEle.Attribute ("isComponent").Value == "true" && xTempLineEle.Element (BSP_FIELD_DOC_ENTRY).Value == sSON).Select (xTempLineEle => xTempLineEle.Element ("TaxCode").Value).FirstOrDefault ();
								        xEleInLine.SetElementValue (("TaxCode"), sTaxCode);
							        }
						        }
					        }
				        }
                    }
                    LogTrace("Before removement for Contoso Foods:" + xDocumentLines.ToString());
                    // FixForPriraTo must run before the component cleanup that follows, because it
                    // matches parents to components through the fatherDirect and kitDeepLevel
                    // attributes on component lines.
                    if (lstNestbomTxnIds.Count > 0)
                    {
				        // is940 is true only for warehouse shipping orders. It selects between
				        // moving the parents' identity onto their children and simply deleting the
				        // parents.
				        bool is940 = txnInfo.TransactionType.Equals (TRANSACTION_WAREHOUSE_SHIPPING_ORDER);
				        FixForPriraTo (xDocumentLines, lstInclCompTxnIds, lstNestbomTxnIds,is940);
                    }
                    //Delete extra BOM in the order components, the characteristics of the lines
                    xDocumentLines.Elements().Where(l => l.Attribute("isComponent").Value.Equals("true") && !lstInclCompTxnIds.Contains(l.Element(BSP_FIELD_DOC_ENTRY).Value.Replace(SUFFIX_DRAFT, ""))).ToList().ForEach(x => x.Remove());
                }
                // By this point the component lines of documents not in lstInclCompTxnIds have
                // been removed, with SUFFIX_DRAFT stripped from DocEntry before the comparison.
                // The caller receives the same element that was modified in place.
                xLines = xDocumentLines;
            }
            else
            {
                LogTrace("No lines in the transacton");
                // An empty lines element, rather than null, is returned when the query yields
                // nothing.
                xLines = new XElement(XML_LINES);
            }

            LogMethodEnded(_sCLASS_NAME, sMethodSignature);
        }

        private double CalculateBOMField(string fieldName, string sItemCode, string sDocEntry, XElement xTempLinesEle)
        {
            return xTempLinesEle.Elements().Where(
                            l => l.Attribute("fatherTop") != null && l.Attribute("fatherTop").Value == sItemCode && l.Element(fieldName) != null
                            && l.Attribute("isComponent") != null && l.Attribute("isComponent").Value == "true"
                            && l.Element(BSP_FIELD_DOC_ENTRY).Value == sDocEntry
                            ).Select(xTempLineEle => Convert.ToDouble(xTempLineEle.Element(fieldName).Value == string.Empty ? "0" : xTempLineEle.Element(fieldName).Value)).Sum();
        }

        /// <summary>
        /// Avoid nested BOM parent lines being overridden for documents that include only components
        /// </summary>
        /// <param name="xDocumentLine"></param>
        /// <param name="lstInclCompTxnIds"></param>
        /// <param name="lstNestbomTxnIds"></param>
        /// <param name="is940"></param>
        private void FixForPriraTo(XElement xDocumentLine, List<string> lstInclCompTxnIds, List<string> lstNestbomTxnIds,bool is940)
        {
	        string sMethodSignature = "FixForPriraTo";
	        LogMethodStarted(_sCLASS_NAME, sMethodSignature);
	        // These are the top-father lines of documents that appear in both the
	        // include-components list and the include-only-component list, comparing DocEntry with
	        // the draft suffix removed.
	        var NestlstInclCompSaleOrders = xDocumentLine.Elements().Where(l => l.Attribute("isTopFather") != null && l.Attribute("isTopFather").Value.Equals("true") && lstInclCompTxnIds.Contains(l.Element(BSP_FIELD_DOC_ENTRY).Value.Replace(SUFFIX_DRAFT, "")) && lstNestbomTxnIds.Contains(l.Element(BSP_FIELD_DOC_ENTRY).Value.Replace(SUFFIX_DRAFT, ""))).ToList();
            // Hidden sale-father lines from those same documents are handled together with the top
            // fathers.
            var HiddenSaleFathers =  xDocumentLine.Elements().Where(l => l.Attribute("hiddenSaleFather") != null && l.Attribute("hiddenSaleFather").Value.Equals("true") && lstInclCompTxnIds.Contains(l.Element(BSP_FIELD_DOC_ENTRY).Value.Replace(SUFFIX_DRAFT, "")) && lstNestbomTxnIds.Contains(l.Element(BSP_FIELD_DOC_ENTRY).Value.Replace(SUFFIX_DRAFT, ""))).ToList();
	        // For warehouse shipping orders, each parent passes its item code, line number and
	        // quantity to its direct children before the parent is removed.
	        if (is940) {
				var NestIncludeComps = NestlstInclCompSaleOrders.Concat (HiddenSaleFathers);
				foreach (var LstIncludeComp in NestIncludeComps) {
					string ItemCode = LstIncludeComp.Element (BSP_FIELD_ITEM_CODE).Value;
					string LineNo = LstIncludeComp.Element (BSP_FIELD_LINE_NUM).Value;
					string Qty = LstIncludeComp.Element ("Quantity").Value;
					string DocEntry = LstIncludeComp.Element (BSP_FIELD_DOC_ENTRY).Value;
					// Direct children sit one level deeper. A parent with kitDeepLevel 1 matches
					// children at level 2.
					string childrenDeeplevel = (int.Parse (LstIncludeComp.Attribute ("kitDeepLevel").Value) + 1).ToString ();
					// Every line in the set must carry fatherDirect and kitDeepLevel attributes,
					// otherwise reading .Value throws.
					var lstComponent = xDocumentLine.Elements ().Where (l => l.Attribute ("fatherDirect").Value.Equals (ItemCode) && l.Attribute ("kitDeepLevel").Value.Equals (childrenDeeplevel) && l.Element (BSP_FIELD_DOC_ENTRY).Value.Replace (SUFFIX_DRAFT, "").Equals (DocEntry)).ToList ();
					XElement UFather = new XElement ("U_S_Father", ItemCode);
					XElement UFatherLnum = new XElement ("U_S_Father_LineNo", LineNo);
					XElement UFatherQty = new XElement ("U_S_Father_Quantity", Qty);
					// The same three XElement instances are added to each child. LINQ to XML
					// clones an element that already has a parent when it is added, so each child
					// gets its own copy.
					lstComponent.ForEach (x => {
						x.Add (UFather);
						x.Add (UFatherLnum);
						x.Add (UFatherQty);
					});
					// The parent is removed only after its children have been tagged, because the
					// tag values are read from the parent.
					LstIncludeComp.Remove ();
				}
			}else{              
				// Outside warehouse shipping orders the parents are just deleted, and their
				// component lines remain as the document's content.
				NestlstInclCompSaleOrders.ForEach (x => x.Remove ());
				HiddenSaleFathers.ForEach (x => x.Remove ());
			}
			LogTrace("After removement for Contoso Foods:" + xDocumentLine.ToString());
            LogMethodEnded(_sCLASS_NAME, sMethodSignature);
        }

        /// <summary>
        /// Consolidate LineText
        /// </summary>
        /// <param name="row"></param>
        private void MergeLineText(XElement row)
        {
            string sMethodSignature = "MergeLineText";
            LogMethodStarted(_sCLASS_NAME, sMethodSignature);

            // Merging happens only when LineTextSub1 exists, and then LineTextSub1 through
            // LineTextSub4 must all be present, or sub.Value throws. Example: "ab", "cd", "", "e"
            // become a single LineText "abcde", and the four sub elements are removed.
            if (row.Element("LineTextSub1") != null)
            {
                int nCountSub = 4;
                StringBuilder sb = new StringBuilder();
                for (int i = 1; i < 1 + nCountSub; i++)
                {
                    var sub = row.Element("LineTextSub" + i.ToString());
                    sb.Append(sub.Value);
                    sub.Remove();
                }
                row.Add(new XElement("LineText", sb.ToString()));
            }

            LogMethodEnded(_sCLASS_NAME, sMethodSignature);
        }


        /// <summary>
        /// Query document lines
        /// </summary>
        /// <param name="lstTxnIds"></param>
        /// <param name="lstInclCompTxnIds"></param>
        /// <param name="txnInfo"></param>
        /// <param name="sPickTicket"></param>
        /// <returns></returns>
        private XElement QueryAllIteminDocument(List<string> lstTxnIds, List<string> lstInclCompTxnIds, ImportTxnInfo txnInfo, string sPickTicket = "")
        {
            string sMethodSignature = "QueryAllIteminDocument";
            LogMethodStarted(_sCLASS_NAME, sMethodSignature);
            // The statement is built from the transaction ids, type and pick ticket. Each returned
            // row is named after txnInfo.LinesTable, and a null result is passed straight back to
            // the caller.
            string sSQL = BuildImportDocsLinesSql(lstTxnIds, null, txnInfo, sPickTicket);

            var aDocumentLines = ExcuteGetXElement(sSQL, txnInfo.LinesTable, sMethodSignature);

            LogMethodEnded(_sCLASS_NAME, sMethodSignature);
            return aDocumentLines;
        }

        /// <summary>
        /// Calculate the sales tax settings
        /// </summary>
        /// <param name="xDocumentLines"></param>
        /// <param name="xHeader"></param>
        private void GetInvoiceLineTaxInfo(ref XElement xDocumentLines, ref XElement xHeader)
        {
	        // For each header document, every line of that document gets a TaxDetails element
	        // holding the tax rows found for it. The query uses HANA or SQL Server syntax
	        // depending on IsHanaDB.
	        string sMethodSignature ="GetInvoiceLineTaxInfo()";
	        LogMethodStarted (_sCLASS_NAME, sMethodSignature);
	        string sSQL = string.Empty;
            XElement xBaseTaxLines = null;
            try
            {
                if (xHeader != null && xHeader.Elements() != null && xHeader.Elements().Count() > 0)
                {
                    foreach (var xDoc in xHeader.Elements())
                    {
                        var docEntry = xDoc.Element(BSP_FIELD_DOC_ENTRY).Value;
                        if (xDocumentLines != null && xDocumentLines.Elements() != null && xDocumentLines.Elements().ToList().Count() > 0)
                        {
                            var xLines = xDocumentLines.Elements().Where(l => l.Element(BSP_FIELD_DOC_ENTRY).Value.Equals(docEntry)).ToList();
                            foreach (var xeLine in xLines)
                            {
                                var lineNum = xeLine.Element(BSP_FIELD_LINE_NUM).Value;
                                // Single quotes are doubled so the DocEntry can sit inside a
                                // quoted SQL string literal.
                                var docEnty = xDoc.Element(BSP_FIELD_DOC_ENTRY).Value.Replace("'", "''");
                                int nLineNum;
                                // A line whose LineNum is not an integer is skipped, because the
                                // number is inserted into the SQL text.
                                if (!int.TryParse(lineNum, out nLineNum))
                                    continue;
                                // Every line must have a TaxCode element. An empty TaxCode sends
                                // the lookup to the VatGroup column and the OVTG table, and any
                                // other value goes to the sales-tax tables.
                                string sTaxCol = String.IsNullOrEmpty(xeLine.Element("TaxCode").Value) ? "VatGroup" : "TaxCode";
                                if (sTaxCol == "VatGroup")
                                {
                                    // On HANA the tables are qualified with _sCompanyCode as the
                                    // schema. The subquery reads the line's tax column from INV1
                                    // by DocEntry and LineNum.
                                    sSQL = IsHanaDB() ? "select \"Code\",\"Name\",\"Rate\",\"Category\",\"TaxRegion\",\"TaxType\",\"TaxCtgr\" from " +
                                            "\"" + _sCompanyCode + "\".\"OVTG\" where \"Code\" in " +
                                            "(select \"" + sTaxCol + "\" from \"" + _sCompanyCode + "\".\"INV1\" where \"DocEntry\"='" + docEnty + "' and \"LineNum\"=" + lineNum + ")" :
                                            "SELECT [Code],[Name],[Rate],[Category],[TaxRegion],[TaxType],[TaxCtgr] FROM [OVTG] WHERE [Code] IN " +
                                            "(SELECT [" + sTaxCol + "] FROM [INV1] WHERE [DocEntry]='" + docEnty + "' AND [LineNum]='" + lineNum + "')";
                                    xBaseTaxLines = ExcuteGetXElement(sSQL, "OVTG", "GetInvoiceLineTaxInfo()");
                                }
                                else
                                {
                                    // Sales-tax codes are resolved by joining OSTA with STC1 and
                                    // OSTT, which yields each component's name, type, rate and
                                    // effective rate.
                                    sSQL = IsHanaDB() ? "select \"Code\",\"OSTA\".\"Name\",\"OSTT\".\"Name\" as \"Type\",\"Rate\",\"STC1\".\"EfctivRate\" as \"EffectiveRate\" from " +
                                            "\"" + _sCompanyCode + "\".\"OSTA\" " +
                                            "join \"" + _sCompanyCode + "\".\"STC1\" on \"OSTA\".\"Code\"=\"STC1\".\"STACode\" and \"OSTA\".\"Type\"=\"STC1\".\"STAType\" " +
                                            "join \"" + _sCompanyCode + "\".\"OSTT\" on \"OSTA\".\"Type\"=\"OSTT\".\"AbsId\" " +
                                            "where \"STCCode\" in (select \"" + sTaxCol + "\" from \"" + _sCompanyCode + "\".\"INV1\" where \"DocEntry\"='" + docEnty + "' and \"LineNum\"=" + lineNum + ")" :
                                            "SELECT [Code],[OSTA].[Name],[OSTT].[Name] AS 'Type',[Rate],[STC1].[EfctivRate] AS 'EffectiveRate' FROM [OSTA] " +
                                            "JOIN [STC1] ON [OSTA].[Code]=[STC1].[STACode] AND [OSTA].[Type]=[STC1].[STAType] " +
                                            "JOIN [OSTT] ON [OSTA].[Type]=[OSTT].[AbsId]" +
                                            "WHERE [STCCode] IN (SELECT [" + sTaxCol + "] FROM [INV1] WHERE [DocEntry]='" + docEnty + "' and [LineNum]=" + lineNum + ")";
                                    xBaseTaxLines = ExcuteGetXElement(sSQL, "OSTA", "GetInvoiceLineTaxInfo()");
                                }

                                // xBaseTaxLines is reassigned on every line, so only the current
                                // line's result is attached. A line with no matching tax rows gets
                                // no TaxDetails element.
                                if (xBaseTaxLines != null && xBaseTaxLines.Elements() != null && xBaseTaxLines.Elements().Count() > 0)
                                {
                                    // Each returned row is wrapped in its own TaxDetail. A row
                                    // that already has a parent is cloned into the wrapper.
                                    xeLine.Add(new XElement("TaxDetails", xBaseTaxLines.Elements().Select(x => new XElement("TaxDetail", x))));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                throw exp;
            }
		    LogMethodEnded(_sCLASS_NAME, sMethodSignature);
        }
        #endregion
    }
}
