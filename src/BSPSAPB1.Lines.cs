/*
 * Writes XML line nodes onto the Lines collection of an SAP Business One Documents object and
 * picks a separate path for each document type: quotations and sales orders, purchase orders, PO
 * acknowledgments, PO changes, warehouse shipping advice, advance ship notices and invoices. Each
 * path gets a Fields object for the line and builds cacheFieldDic from the first line, then reuses
 * it. It copies every child element through SetValue, applies additional expenses where that path
 * calls them, and then adds or moves to a line and releases the Fields. In the shipping paths,
 * DealNoBasedTemplate marks kit components with skipPL so that later passes of the same loop skip
 * them. CountAllComponentLine walks product trees recursively, and the two SetBaseLine overloads
 * link a line to a base sales order line chosen from an XElement snapshot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Obdalia.Pub.Utils;
using SAPbobsCOM;
using Obdalia.Int.Platform.BSPPlugin;
using System.Xml.Linq;

namespace Obdalia.Int.Platform.BSPSAPB1
{
    public partial class BSPSAPB1 : BSPBasePlugin
    {
		#region Sales Order & Quotation

		/// <summary>
		/// Only some flags matter to each path: specialLines is used only by the sales path,
		/// allowDelete and blockAdd only by the PO change path, bBaseOnPT only by warehouse
		/// shipping advice, and isService and bSkipCheck only by invoices. Wherever a line carries
		/// a BaseLine, sBaseEntry is passed to Int32.Parse, so it must then be a numeric string; an
		/// empty string throws FormatException.
		/// </summary>
		private void ProcessLines(XmlNode xmlHeader, List<XmlNode> xmlLines, Documents oDocument, string sDocumentType, Boolean bParterSetting, string sBaseEntry = "", string allowOvership = "", Boolean isService = false, Boolean bSkipCheck = false, bool allowDelete = false, bool blockAdd = false, bool bBaseOnPT = false, List<XmlNode> specialLines = null)
        {
            string sMethodName = "ProcessLines()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);

            // Built once, from the Fields of the first line processed, and then shared by every
            // later line of the same path. Every line is therefore expected to expose the same
            // field layout.
            Dictionary<string, int> cacheFieldDic = null;

            //1. Sales Order
            if (sDocumentType == DOCUMENTTYPE_QUOTATION || sDocumentType == DOCUMENTTYPE_SALES_ORDER || sDocumentType == DOCUMENTTYPE_DRAFT_SALES_ORDER)
            {
                string sPO2Number = GetElementValue(xmlHeader, "U_TRC_PONm", string.Empty);
                // The header must contain the card code element, because the XmlNode indexer
                // returns null for a missing child and reading InnerText would then throw.
                CheckAllItemsCode(xmlLines, "Purchase Order", sPO2Number, bParterSetting, xmlHeader[BSP_FIELD_CARD_CODE].InnerText, specialLines);
                ProcessUnitPrice(xmlHeader, xmlLines, sDocumentType, bParterSetting);
                //Lines
                foreach (XmlNode xmlLine in xmlLines)
                {
                    Fields lineFields = null;

                    // A new Fields object is fetched for each line and released at the end of that
                    // iteration by releaseCOMObj.
                    lineFields = GetOFields(oDocument.Lines, typeof(IDocument_Lines));
                    if (cacheFieldDic == null)
                    {
                        cacheFieldDic = CreateCaheFieldDic(lineFields);
                    }

                    foreach (XmlNode xmlField in xmlLine.ChildNodes)
                    {
                        SetValue(xmlField.Name, xmlField.InnerText, oDocument.Lines, typeof(IDocument_Lines), lineFields, cacheFieldDic);
                    }
					this.ProcessAdditionalExpenses(xmlLine, oDocument.Lines);

                    // Values are written to the current line first. Add() then appends a fresh
                    // line, which becomes current for the next XML line.
                    oDocument.Lines.Add();

                    releaseCOMObj(lineFields);
                }
            }

            //2. Purchase Order
            if (sDocumentType == "Purchase Order")
            {
                //Lines
                foreach (XmlNode xmlLine in xmlLines)
                {
                    Fields lineFields = GetOFields(oDocument.Lines, typeof(IDocument_Lines));
                    if (cacheFieldDic == null)
                    {
                        cacheFieldDic = CreateCaheFieldDic(lineFields);
                    }

                    foreach (XmlNode xmlField in xmlLine.ChildNodes)
                    {
                        // The unit price element is skipped here, so purchase order lines never
                        // take their price from the XML.
                        if (xmlField.Name != BSP_FIELD_UNIT_PRICE)
                        {
                            SetValue(xmlField.Name, xmlField.InnerText, oDocument.Lines, typeof(IDocument_Lines), lineFields, cacheFieldDic);
                        }
                    }

					this.ProcessAdditionalExpenses(xmlLine, oDocument.Lines);

                    oDocument.Lines.Add();

                    releaseCOMObj(lineFields);
                }
            }

            //3. Purchase Order Acknowledgment
            if (sDocumentType == DOCUMENTTYPE_PO_ACKNOWLEDGMENT)
            {
                // Unlike the sales and purchase paths, this path first moves to an existing line
                // or adds a new one, and only then writes the fields.
                int lineIndex = 0;
                foreach (XmlNode xmlLine in xmlLines)
                {
                    // LineNum is used as the line position to update. It must be a valid integer
                    // when the line already exists.
                    // The ISEXISTED attribute must be present on every line. Without it
                    // GetNamedItem returns null and the code throws.
                    if (Convert.ToBoolean(xmlLine.Attributes.GetNamedItem(CONST_XMLATTR_ISEXISTED).Value))
                    {
                        lineIndex = Convert.ToInt32(GetElementValue(xmlLine, BSP_FIELD_LINE_NUM, string.Empty));
                        oDocument.Lines.SetCurrentLine(lineIndex);
                    }
                    else
                    {
                        oDocument.Lines.Add();
                    }

                    Fields lineFields = GetOFields(oDocument.Lines, typeof(IDocument_Lines));
                    if (cacheFieldDic == null)
                    {
                        cacheFieldDic = CreateCaheFieldDic(lineFields);
                    }
                    foreach (XmlNode xmlField in xmlLine.ChildNodes)
                    {
                        SetValue(xmlField.Name, xmlField.InnerText, oDocument.Lines, typeof(IDocument_Lines), lineFields, cacheFieldDic);
                    }
					this.ProcessAdditionalExpenses(xmlLine, oDocument.Lines);
					releaseCOMObj(lineFields);
                }
            }

			//4. Purchase Order Change
			else if (sDocumentType.Equals(DOCUMENTTYPE_PO_CHANGE))
            {
                // Two values of CancelItem are compared below, "Close Line Item" and "Remove Line
                // Item". Any other value takes the VisOrder route and never adds a replacement
                // line while blockAdd is set.
                string sCancelItem = _oConfigSettings.GetValue("CancelItem");
                int lineIndex = 0;
                var lineIndexs = new List<int>();
                Dictionary<string, int> dicCompareItem = new Dictionary<string, int>();
                Dictionary<string, bool> dicItemDuplicate = new Dictionary<string, bool>();
                if (allowDelete)
                {
                    if (sCancelItem == "Close Line Item")
                    {
                        int additionalAdd = 0;
                        bool additionalFlag = false;
                        oDocument.Lines.SetCurrentLine(0);
                        for (int i = 0; i <= oDocument.Lines.UserFields.Fields.Count - 1; i++)
                        {
                            if (oDocument.Lines.UserFields.Fields.Item(i).Name == BSP_FIELD_U_TRC_LNUM)
                            {
                                additionalAdd = i;
                                additionalFlag = true;
                                break;
                            }
                        }
                        if (additionalFlag == false)
                            throw new System.Exception("Cannot find UDF 'U_TRC_LNum', please make sure AllaDex Addon is installed.");

                        // Marks each item code that occurs on more than one existing line. For
                        // example, lines A, B, A give A=true and B=false. Duplicated codes are
                        // later matched by their U_TRC_LNum value instead of by code alone.
                        List<string> itemCodes = new List<string>();
                        for (int i = 0; i <= oDocument.Lines.Count - 1; i++)
                        {
                            oDocument.Lines.SetCurrentLine(i);
                            string itemCode = oDocument.Lines.ItemCode;
                            if (!itemCodes.Contains(itemCode))
                            {
                                itemCodes.Add(itemCode);
                                if (!dicItemDuplicate.ContainsKey(itemCode))
                                    dicItemDuplicate.Add(itemCode, false);
                                else
                                    dicItemDuplicate[itemCode] = false;
                            }
                            else
                            {
                                if (!dicItemDuplicate.ContainsKey(itemCode))
                                    dicItemDuplicate.Add(itemCode, true);
                                else
                                    dicItemDuplicate[itemCode] = true;
                            }

                        }

                        for (int i = 0; i <= oDocument.Lines.Count - 1; i++)
                        {
                            string val;
                            oDocument.Lines.SetCurrentLine(i);
                            val = (oDocument.Lines.UserFields.Fields.Item(additionalAdd).Value).ToString();
                            string itemCode = oDocument.Lines.ItemCode;

                            // For a non-duplicated document line, every XML line is read through
                            // r[ItemCode].InnerText, so each XML line must carry an ItemCode
                            // element.
                            if (xmlLines.Where(r => (dicItemDuplicate.ContainsKey(itemCode) && dicItemDuplicate[itemCode] && r[BSP_FIELD_U_TRC_LNUM]?.InnerText == val)
                                                    ||( dicItemDuplicate.ContainsKey(itemCode) && !dicItemDuplicate[itemCode] && r[BSP_FIELD_ITEM_CODE].InnerText == itemCode))
                                                .Count() == 1)
                            {
                                string itemKey = dicItemDuplicate.ContainsKey(itemCode) && dicItemDuplicate[itemCode] ? $"{itemCode} - {val}" : itemCode;
                                // Dictionary.Add throws if two document lines yield the same key.
                                dicCompareItem.Add(itemKey, i);
                            }
                        }
                    }
                    else
                    {
                        // VisualOrder is read from each line in turn. The list is deleted from
                        // after the XML is applied.
                        for (int i = oDocument.Lines.Count - 1; i >= 0; i--)
                        {
                            oDocument.Lines.SetCurrentLine(i);
                            lineIndexs.Add(oDocument.Lines.VisualOrder);
                        }
                    }


                }

                // Each line must carry the ISEXISTED attribute. The CANBEREPLACED attribute is
                // read only when allowDelete is set, and must then be present too.
                foreach (XmlNode xmlLine in xmlLines)
                {
                    bool canBeReplaced = false;
                    bool isExisted = Convert.ToBoolean(xmlLine.Attributes.GetNamedItem(CONST_XMLATTR_ISEXISTED).Value);
                    if (allowDelete)
                    {
                        canBeReplaced = Convert.ToBoolean(xmlLine.Attributes.GetNamedItem(CONST_XMLATTR_CANBEREPLACED).Value);
                    }
                    if (isExisted || (canBeReplaced && sCancelItem == "Close Line Item"))
                    {
                        if (sCancelItem == "Close Line Item")
                        {
                            string itemCode = xmlLine[BSP_FIELD_ITEM_CODE]?.InnerText;
                            string val = xmlLine[BSP_FIELD_U_TRC_LNUM]?.InnerText;
                            // itemCode must not be null, because ContainsKey(null) throws. The
                            // resulting key must have been stored in dicCompareItem, which is
                            // filled only when allowDelete is set, or the indexer throws
                            // KeyNotFoundException.
                            string itemKey = dicItemDuplicate.ContainsKey(itemCode) && dicItemDuplicate[itemCode] ? $"{itemCode} - {val}" : itemCode;
                            lineIndex = dicCompareItem[itemKey];
                        }
                        else
                            lineIndex = Convert.ToInt32(GetElementValue(xmlLine, "VisOrder", string.Empty));
                        oDocument.Lines.SetCurrentLine(lineIndex);
                    }
                    else
                    {
                        // With blockAdd set, a new line is added only when it is a replacement in
                        // "Remove Line Item" mode. Every other new line is dropped.
                        if (blockAdd)
                        {
                            if (!(canBeReplaced && sCancelItem == "Remove Line Item"))
                            {
                                continue;
                            }
                        }
                        oDocument.Lines.Add();
                        // New lines get DiscountPercent 0 unless the XML supplies one. This runs
                        // before the XML fields are copied, so an XML value is never overwritten
                        // here.
                        if (xmlLine.SelectSingleNode("DiscountPercent") == null)
                        {
                            SetValue("DiscountPercent", "0", oDocument.Lines, typeof(IDocument_Lines), oDocument.Lines.UserFields.Fields, cacheFieldDic);
                        }
                    }

                    Fields lineFields = GetOFields(oDocument.Lines, typeof(IDocument_Lines));
                    if (cacheFieldDic == null)
                    {
                        cacheFieldDic = CreateCaheFieldDic(lineFields);
                    }
                    foreach (XmlNode xmlField in xmlLine.ChildNodes)
                    {
                        SetValue(xmlField.Name, xmlField.InnerText, oDocument.Lines, typeof(IDocument_Lines), lineFields, cacheFieldDic);
                    }
					this.ProcessAdditionalExpenses(xmlLine, oDocument.Lines);
					releaseCOMObj(lineFields);
                }

                if (allowDelete)
                {
                    // Descending order deletes higher positions first, so each Delete leaves the
                    // positions still to be deleted unchanged. Lines appended by Add during the
                    // loop come after the original ones. In Close mode lineIndexs is empty and
                    // nothing is deleted.
                    foreach (int item in lineIndexs.OrderByDescending(x => x))
                    {
                        oDocument.Lines.SetCurrentLine(item);
                        oDocument.Lines.Delete();
                    }
                }
            }
            else if (sDocumentType == DOCUMENTTYPE_WAREHOUSE_SHIPPING_ADVICE)
            {
                // The ShipmentID header value is passed as the reference for the item code check.
                CheckAllItemsCode(xmlLines, TRANSACTION_WAREHOUSE_SHIPPING_ADVICE, GetElementValue(xmlHeader, "ShipmentID", string.Empty), bParterSetting);
                Boolean bIsOverShipment = false;
                // 2. Lines
                foreach (XmlNode xmlLine in xmlLines)
                {
                    XmlNode treeType = xmlLine.Attributes.GetNamedItem("treeType");
                    XmlNode skip_plan = xmlLine.Attributes.GetNamedItem("skipPL");

                    string baseLine = xmlLine.SelectSingleNode(BSP_FIELD_BASE_LINE) == null ? string.Empty : xmlLine.SelectSingleNode(BSP_FIELD_BASE_LINE).InnerText;
                    string itemCode = xmlLine.SelectSingleNode(BSP_FIELD_ITEM_CODE) == null ? string.Empty : xmlLine.SelectSingleNode(BSP_FIELD_ITEM_CODE).InnerText;
                    // This check runs before the treeType and skipPL skips. With bBaseOnPT set,
                    // even lines that are skipped later must carry a BaseLine.
                    if (bBaseOnPT && String.IsNullOrEmpty(baseLine))
                    {
                        throw new System.Exception("BaseLine Field is required for item '" + itemCode + "'.");
                    }

                    // Lines with treeType "I" are never written here. Lines flagged skipPL="true"
                    // are also skipped; DealNoBasedTemplate sets that flag only during this same
                    // loop, so it affects only lines that come after their template.
                    if (treeType != null && treeType.Value.Equals("I"))
                    {
                        continue;
                    }
                    if (skip_plan != null && skip_plan.Value.Equals("true"))
                    {
                        continue;
                        
                    }

                    // Check if Overshipment 
                    if (!bIsOverShipment)
                    {
                        // After one line reports over-shipment, CheckOverShip is not called again
                        // for later lines.
                        bIsOverShipment = CheckOverShip(xmlLine, allowOvership, sBaseEntry, SAP_TABLE_SALESORDER_DETAIL, true);
                    }

                    // Normal or service items
                    bool hasQty = false;
                    Fields lineFields = GetOFields(oDocument.Lines, typeof(IDocument_Lines));
                    if (cacheFieldDic == null)
                    {
                        cacheFieldDic = CreateCaheFieldDic(lineFields);
                    }
                    foreach (XmlNode xmlField in xmlLine.ChildNodes)
                    {
                        if (xmlField.Name.Equals("Quantity"))
                        {
                            hasQty = true;
                        }
                        SetValue(xmlField.Name, xmlField.InnerText, oDocument.Lines, typeof(IDocument_Lines), lineFields, cacheFieldDic);
                    }
                    // to break the line with a cost account item without specifying the quantity of such item.
                    if (!hasQty)
                    {
                        // hasQty is reset for each line, so any line without a Quantity element
                        // gets 0. The null fields and cache arguments make SetValue run without
                        // the cached lookup.
                        SetValue("Quantity", "0", oDocument.Lines, typeof(IDocument_Lines), null, null);
                    }
                    if (xmlLine.SelectSingleNode(BSP_FIELD_BASE_LINE) != null && !String.IsNullOrEmpty(xmlLine.SelectSingleNode(BSP_FIELD_BASE_LINE).InnerXml))
                    {
                        // The base link is set only when BaseLine is present and non-empty, and it
                        // always points to a sales order using sBaseEntry.
                        oDocument.Lines.BaseEntry = Int32.Parse(sBaseEntry);
                        oDocument.Lines.BaseType = OBJECT_TYPE_SALESORDER;
                        LogTrace("Set BaseEnty:" + sBaseEntry + ",BaseType:" + OBJECT_TYPE_SALESORDER.ToString());
                    }
                    // "Kit Path" and "Parent Item Code" is required for bulk import.
                    if (treeType != null && treeType.Value.Equals("T") && oDocument.Lines.BaseEntry == 0)
                    {
                        DealNoBasedTemplate(xmlLines, xmlLine);
                    }
                    this.ProcessAdditionalExpenses(xmlLine, oDocument.Lines);

					oDocument.Lines.Add();
                    releaseCOMObj(lineFields);
                }
            }
			else if (sDocumentType == DOCUMENTTYPE_ADVANCE_SHIP_NOTICE)
			{
				CheckAllItemsCode(xmlLines, TRANSACTION_ADVANCE_SHIP_NOTICE, GetElementValue(xmlHeader, BSP_FIELD_DOC_ENTRY, string.Empty), bParterSetting);
				// This flag is passed to CheckOverShip, whereas the warehouse shipping advice path
				// always passes true.
				bool errorOnOverShipmentsIR = _oConfigSettings.GetBoolValue("ErroronOverShipmentsIR", false,true);
				// Declared outside the loop, so after any line has carried Quantity, later lines
				// without one are not set to 0. Unlike the warehouse path, this path calls no
				// ProcessAdditionalExpenses and does not require BaseLine.
				bool bIsQuantitySet = false;
				bool bIsOverShipment = false;
				// 2. Lines
				foreach (XmlNode xmlLine in xmlLines)
				{
					XmlNode treeType = xmlLine.Attributes.GetNamedItem("treeType");
					XmlNode skip_plan = xmlLine.Attributes.GetNamedItem("skipPL");
					if (treeType != null && treeType.Value.Equals("I"))
					{
						continue;
					}
					if (skip_plan != null && skip_plan.Value.Equals("true"))
					{
						continue;

					}

					// Check if Overshipment 
					if (!bIsOverShipment)
					{
						bIsOverShipment = CheckOverShip(xmlLine, allowOvership, sBaseEntry, SAP_TABLE_PURCHASEORDER_DETAIL, errorOnOverShipmentsIR);
					}

					// Normal or service items
					Fields lineFields = GetOFields(oDocument.Lines, typeof(IDocument_Lines));
					if (cacheFieldDic == null)
					{
						cacheFieldDic = CreateCaheFieldDic(lineFields);
					}
					foreach (XmlNode xmlField in xmlLine.ChildNodes)
					{
						if (xmlField.Name.Equals("Quantity"))
						{
							bIsQuantitySet = true;
						}
						SetValue(xmlField.Name, xmlField.InnerText, oDocument.Lines, typeof(IDocument_Lines), lineFields, cacheFieldDic);
					}
					// to break the line that does not include "Quantity" at all.  It happend when all items in the document are related service items.
					if (!bIsQuantitySet)
					{
						SetValue("Quantity", "0", oDocument.Lines, typeof(IDocument_Lines), null, null);
					}
					if (xmlLine.SelectSingleNode(BSP_FIELD_BASE_LINE) != null && !String.IsNullOrEmpty(xmlLine.SelectSingleNode(BSP_FIELD_BASE_LINE).InnerXml))
					{
						// Links the line to the purchase order given by sBaseEntry, which must
						// parse as an integer.
						oDocument.Lines.BaseEntry = Int32.Parse(sBaseEntry);
						oDocument.Lines.BaseType = OBJECT_TYPE_PURCHASEORDER;
					}
					// "Kit Path" and "Parent Item Code" is required for bulk import.
					if (treeType != null && treeType.Value.Equals("T") && oDocument.Lines.BaseEntry == 0)
					{
						DealNoBasedTemplate(xmlLines, xmlLine);
					}
					oDocument.Lines.Add();
					releaseCOMObj(lineFields);
				}
				if (bIsOverShipment)
				{
					// After all lines are written, an over-shipment adds a warning that includes
					// sBaseEntry, instead of stopping the run.
					_WarningMessageList.Add(String.Format(MESSAGE_ERRORONOVERSHIPMENT_WARNING,sBaseEntry));
				}
			}
			else if (sDocumentType == "Invoice" || sDocumentType == DOCUMENTTYPE_AR_INVOICE)
            {
                // Checking item code and others
                if (!isService)
                {
                    // isService skips both the item code check and ProcessUnitPrice; bSkipCheck
                    // skips only the item code check. The AR invoice check also passes the header
                    // card code, so that element must exist.
                    if (!bSkipCheck)
                    {
                        if (sDocumentType == "Invoice")
                        {
                            CheckAllItemsCode(xmlLines, "Invoice", sBaseEntry, bParterSetting);
                        }
                        else
                        {
                            CheckAllItemsCode(xmlLines, TRANSACTION_AR_INVOICE, sBaseEntry, bParterSetting, xmlHeader[BSP_FIELD_CARD_CODE].InnerText);
                        }
                    }
                    ProcessUnitPrice(xmlHeader, xmlLines, sDocumentType, bParterSetting);
                }
                // Normal or service items
                foreach (XmlNode xmlLine in xmlLines)
                {
                    Fields lineFields = GetOFields(oDocument.Lines, typeof(IDocument_Lines));
                    if (cacheFieldDic == null)
                    {
                        cacheFieldDic = CreateCaheFieldDic(lineFields);
                    }
                    foreach (XmlNode xmlField in xmlLine.ChildNodes)
                    {
						// BaseRef is never copied onto the line.
						if (xmlField.Name != "BaseRef")
						{
							SetValue(xmlField.Name, xmlField.InnerText, oDocument.Lines, typeof(IDocument_Lines), lineFields, cacheFieldDic);
						}
					}
                    // The line is linked automatically only when the XML gives no BaseType of its
                    // own, sBaseEntry is non-empty and BaseLine has content. "Invoice" links to a
                    // purchase order, and an AR invoice links to a sales order.
                    if (xmlLine["BaseType"] == null && sBaseEntry != "" && xmlLine[BSP_FIELD_BASE_LINE] != null && !String.IsNullOrEmpty(xmlLine[BSP_FIELD_BASE_LINE].InnerXml))
                    {
                        oDocument.Lines.BaseEntry = Int32.Parse(sBaseEntry);
                        oDocument.Lines.BaseType = sDocumentType == "Invoice" ? OBJECT_TYPE_PURCHASEORDER : OBJECT_TYPE_SALESORDER;
                    }
					this.ProcessAdditionalExpenses(xmlLine, oDocument.Lines);

					oDocument.Lines.Add();
                    releaseCOMObj(lineFields);
                }
            }
            LogMethodEnded(_sCLASS_NAME, sMethodName);
        }

        /// <summary>
        /// The template line must have both kit path and top father attributes and an ItemCode
        /// element, or the reads below throw. The treeType read here is not consulted afterwards.
        /// </summary>
        private void DealNoBasedTemplate(List<XmlNode> xmlLines, XmlNode template)
        {
            string sMethodName = "DealNoBasedTemplate()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);
            XmlNode treeType = template.Attributes.GetNamedItem("treeType");
            XmlNode kitPath = template.Attributes.GetNamedItem(CONST_XMLATTR_KITPATH);
            XmlNode topFather = template.Attributes.GetNamedItem(CONST_XMLATTR_TOPFATHER);
            string itemCode = template.SelectSingleNode(BSP_FIELD_ITEM_CODE).InnerText;
            List<XmlNode> kitComponentsXmlNodes;

            // If the template's kit path is empty, every line sharing its top father is flagged,
            // at any depth.
            if (string.IsNullOrEmpty(kitPath.Value))
            {
                kitComponentsXmlNodes = xmlLines.Where(lines => lines.Attributes.GetNamedItem(CONST_XMLATTR_TOPFATHER) != null
                                                && lines.Attributes.GetNamedItem(CONST_XMLATTR_TOPFATHER).Value.Equals(topFather.Value)).ToList();
            }
            else
            {
                // Otherwise only direct children are flagged: those whose kit path equals the
                // template's kit path plus "|" plus its item code. For example, kit path "K1" and
                // item "S2" select lines with kit path "K1|S2".
                kitComponentsXmlNodes = xmlLines.Where(lines =>
                                                        lines.Attributes.GetNamedItem(CONST_XMLATTR_TOPFATHER) != null
                                                        && lines.Attributes.GetNamedItem(CONST_XMLATTR_TOPFATHER).Value.Equals(topFather.Value)
                                                        && (lines.Attributes.GetNamedItem(CONST_XMLATTR_KITPATH) != null
                                                        && lines.Attributes.GetNamedItem(CONST_XMLATTR_KITPATH).Value.Equals(kitPath.Value + "|" + itemCode))).ToList();
            }
            foreach (XmlNode kitComponentXmlNode in kitComponentsXmlNodes)
            {
                // Adds or overwrites skipPL="true", which the shipping loops check at the start of
                // each later iteration.
                kitComponentXmlNode.Attributes.SetNamedItem(CreateAtt(kitComponentXmlNode, "skipPL", "true"));
            }
            LogMethodEnded(_sCLASS_NAME, sMethodName);
        }

        /// <summary>
        /// Adds one to count for every component line, recursing into sub-trees. tr is repositioned
        /// by GetByKey, so it is reloaded with itemCode after each component, before the outer
        /// loop's next SetCurrentLine(j).
        /// </summary>
        private void CountAllComponentLine(string itemCode, ProductTrees tr, ref int count, Boolean templateOnly)
        {
            string tmp;
            int j;
            int cnt_Line;

            // The count is read once. The recursion changes what tr holds, but tr is reloaded with
            // itemCode at the end of each iteration.
            cnt_Line = tr.Items.Count;
            for (j = 0; j < cnt_Line; j++)
            {
                tr.Items.SetCurrentLine(j);
                count = count + 1;
                tmp = tr.Items.ItemCode;
                // With templateOnly, the walk goes into a component only if its own tree type is
                // iIngredient. Otherwise it goes into any component tree except template and sales
                // trees. Example: parent P has components X and Y, and X is a tree with 2
                // components. With templateOnly false, count rises by 1 for X, 2 inside X and 1
                // for Y, a total of 4.
                if (templateOnly)
                {
                    if (tr.GetByKey(tmp))
                    {
                        if (tr.TreeType.Equals(BoItemTreeTypes.iIngredient))
                        {
                            // Counting the sub items of the subassembly
                            CountAllComponentLine(tmp, tr, ref count, templateOnly);
                        }
                    }
                }
                else
                {
                    if (tr.GetByKey(tmp))
                    {
                        if (!tr.TreeType.Equals(BoItemTreeTypes.iTemplateTree))
                        {
                            if (!tr.TreeType.Equals(BoItemTreeTypes.iSalesTree))
                            {
                                // Counting the sub items of the subassembly
                                CountAllComponentLine(tmp, tr, ref count, templateOnly);
                            }
                        }
                    }
                }
                tr.GetByKey(itemCode);
            }
        }

        private void SetBaseLine(XElement baseLineNum, Documents oDocument, XmlNode lineNode, string sBaseEntry)
        {
            string sItemCode = GetElementValue(lineNode, BSP_FIELD_ITEM_CODE, string.Empty);
            XmlNode treeType = lineNode.Attributes.GetNamedItem("treeType");
            XmlNode kitPath = lineNode.Attributes.GetNamedItem(CONST_XMLATTR_KITPATH);
            XmlNode topFather = lineNode.Attributes.GetNamedItem(CONST_XMLATTR_TOPFATHER);
            // kit should link to sales order which has the same kitpath and topfather.
			XElement preFound;
			// A line without a top father is matched only to a base line with the same item code,
			// an empty top father and a treeType other than "I".
			if (topFather == null)
			{
				preFound = (from baseLine in baseLineNum.Elements()
							where baseLine.Element(BSP_FIELD_ITEM_CODE).Value == sItemCode && baseLine.Element(CONST_XMLATTR_TOPFATHER).Value.Equals("") && baseLine.Element("treeType").Value != "I"
							select baseLine).SingleOrDefault();
			}
			else
			{
				// 1. kit main item, topFather = ""
				// 2. non-bom item, topFather = xxx, kitPath = ""
				// 3. bom item, topFather = xxx, kitPath = xxx
				 preFound = (from baseLine in baseLineNum.Elements()
											  where baseLine.Element(BSP_FIELD_ITEM_CODE).Value == sItemCode
											  && baseLine.Element("treeType").Value == treeType.Value
											  && baseLine.Element(CONST_XMLATTR_TOPFATHER).Value == topFather.Value
											  && baseLine.Element(CONST_XMLATTR_KITPATH).Value == kitPath.Value
											  select baseLine).SingleOrDefault();
			}
			// SingleOrDefault returns null when nothing matches and throws when more than one base
			// line matches. With no match, or with zero open quantity, the current line is left
			// unlinked.
			if (preFound == null)
			{
				return;
			}
			if (Convert.ToDecimal(preFound.Element("OpenQty").Value).Equals(Decimal.Zero)) return;
			SetValue(BSP_FIELD_BASE_LINE, preFound.Element(BSP_FIELD_LINE_NUM).Value, oDocument.Lines, typeof(IDocument_Lines), null, null);
            // BaseEntry and BaseType come from the line's own elements when present. Otherwise
            // they fall back to sBaseEntry and the sales order object type. All three values are
            // written to oDocument.Lines' current line.
            SetValue(BSP_FIELD_BASE_ENTRY, GetElementValue(lineNode, BSP_FIELD_BASE_ENTRY, sBaseEntry), oDocument.Lines, typeof(IDocument_Lines), null, null);
            SetValue("BaseType", GetElementValue(lineNode, "BaseType", OBJECT_TYPE_SALESORDER.ToString()), oDocument.Lines, typeof(IDocument_Lines), null, null);
        }
        /// <summary>
        /// This overload matches on item code alone and writes straight to the given line. BaseType
        /// is always set to the sales order type, and sBaseEntry must parse as an integer.
        /// </summary>
        private void SetBaseLine(XElement baseLineNum, Document_Lines lineNode, string sBaseEntry)
        {
            string sItemCode = lineNode.ItemCode;
            var preFound = (from baseLine in baseLineNum.Elements()
                            where baseLine.Element(BSP_FIELD_ITEM_CODE).Value == sItemCode
                            select baseLine).SingleOrDefault();
            if (preFound == null) return;
            if (Convert.ToDecimal(preFound.Element("OpenQty").Value).Equals(Decimal.Zero)) return;
            lineNode.BaseLine = Int32.Parse(preFound.Element(BSP_FIELD_LINE_NUM).Value);
            lineNode.BaseEntry = Int32.Parse(sBaseEntry);
            lineNode.BaseType = OBJECT_TYPE_SALESORDER;
        }
        #endregion
	}
}
