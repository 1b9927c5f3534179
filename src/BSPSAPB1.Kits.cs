/*
 * Reshapes BSP request XML and SAP Business One document lines around bills of materials, using
 * one ProductTrees business object per routine and reloading it with GetByKey for each item code.
 * MarkKitItem walks the request items in document order and hands each item that has a tree to
 * MarkChildKitItem. MarkChildKitItem writes kit attributes on that item and either consumes the
 * lines that follow it as components or inserts new component lines, recursing for components that
 * have their own tree. The item index is passed by ref, so every line a recursion consumes is
 * skipped by the caller's loop; components must therefore directly follow their father.
 * AddSalesFather inserts father lines for items tagged with U_S_Father and U_S_Father_LineNo,
 * RemoveComponent strips component lines from the request, and AdjustAutoComponent reads a saved
 * draft's lines from SQL and sets quantities, warehouses or deletes those lines to match the
 * request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using Obdalia.Int.Platform.BSPPlugin;
using SAPbobsCOM;
using System.Xml.Linq;

namespace Obdalia.Int.Platform.BSPSAPB1
{
    public partial class BSPSAPB1 : BSPBasePlugin
    {
        /// <summary>
        /// Adds father items for component lines by Item/U_S_Father_LineNo and Item/U_S_Father.
        /// </summary>
        /// <param name="xmlRequest">XmlRequest</param>
        /// <param name="bAssignFatherToAllPack">Will add the father item for original line</param>
        /// <param name="sTransactionType">Transaction type which is dealing with.</param>
        private void AddSalesFather(XmlNode xmlRequest, bool bAssignFatherToAllPack, string sTransactionType)
        {
            // Keyed by U_S_Father_LineNo; each value holds the father code, the first component's
            // BaseLine, the group's marker number, the item code of the father tree's first line
            // and that line's quantity as text.
            Dictionary<string, string[]> FatherFamily = new Dictionary<string, string[]>();
            // Only Item elements that have both a U_S_Father and a U_S_Father_LineNo child are
            // selected, so the child lookups below find those two elements.
            XmlNodeList fatherItems = xmlRequest.SelectNodes("//Item[U_S_Father and U_S_Father_LineNo]");
            // Numbers the father groups 0, 1, 2… in the order their first component appears.
            int iMarkedLine = 0;
            ProductTrees pt = ((ProductTrees)_oCompany.GetBusinessObject(BoObjectTypes.oProductTrees));

            foreach (XmlNode fatherItem in fatherItems)
            {
                string sChildItemCode = fatherItem[BSP_FIELD_ITEM_CODE].InnerText;
                string sSystSrcLineNum = fatherItem["U_S_Father_LineNo"].InnerText;
                string sFatherItemCode = fatherItem["U_S_Father"].InnerText;
                string fatherItemUom = string.Empty;
                string balanceQty = string.Empty;

                // When the father has a tree, only its first line (index 0) is read; its item code
                // and quantity feed the ratio check in the SOPI/SOTPI branch. When the father has
                // no tree, both values stay empty.
                if (pt.GetByKey(sFatherItemCode))
                {
                    var family = pt.Items;
                    family.SetCurrentLine(0);
                    fatherItemUom = family.ItemCode;
                    double qty = family.Quantity;
                    balanceQty = qty.ToString();
                }


                // The element is guaranteed by the XPath, but its text can still be empty; such
                // items get no marker and join no group.
                if (!string.IsNullOrEmpty(fatherItem["U_S_Father_LineNo"].InnerText))
                {
                    // The first component seen for a father line number opens the group and gets
                    // AttCopyFrom; later components with the same number get AttCopyTo with the
                    // same marker. Example: line numbers 5, 5, 7 give AttCopyFrom 0, AttCopyTo 0,
                    // AttCopyFrom 1.
                    if (!FatherFamily.ContainsKey(sSystSrcLineNum))
                    {
                        // Reads the BaseLine child directly, so every grouped item must carry a
                        // BaseLine element.
                        FatherFamily.Add(sSystSrcLineNum, new string[] { fatherItem["U_S_Father"].InnerText, fatherItem["BaseLine"].InnerText, iMarkedLine.ToString(), fatherItemUom, balanceQty });
                        XmlNode xmlAtt = fatherItem.OwnerDocument.CreateElement("AttCopyFrom");
                        xmlAtt.InnerText = iMarkedLine.ToString();
                        fatherItem.AppendChild(xmlAtt);
                        iMarkedLine++;
                    }
                    else
                    {
                        string sApplyLine = FatherFamily[sSystSrcLineNum][2];
                        XmlNode xmlAtt = fatherItem.OwnerDocument.CreateElement("AttCopyTo");
                        xmlAtt.InnerText = sApplyLine;
                        fatherItem.AppendChild(xmlAtt);
                    }
                }
            }
            pt = null;
            // With no groups, only the AttCopy markers were added and no father line is inserted.
            if (FatherFamily.Count > 0)
            {
                if (bAssignFatherToAllPack)
                {
                    // This branch runs only when father assignment is requested and the
                    // transaction type ends with one of the two suffixes. It returns at the end
                    // and skips the one-father-per-group insertion below.
                    if (sTransactionType.EndsWith(ASN_ADDON_SOPI) || sTransactionType.EndsWith(ASN_ADDON_SOTPI))
                    {
                        foreach (XmlNode item in fatherItems)
                        {
                            string itemCode = item[BSP_FIELD_ITEM_CODE].InnerText;
                            string qty = item["Quantity"].InnerText;
                            string fatherCode = item["U_S_Father"].InnerText;
                            string FaterLineNum = item["U_S_Father_LineNo"].InnerText;

                            // Only items whose code equals the father tree's first-line item code
                            // get a father line. The father quantity is the item quantity divided
                            // by the tree quantity.
                            if (FatherFamily.Keys.Contains(FaterLineNum) && FatherFamily[FaterLineNum][3] == itemCode)
                            {
                                string ratio = FatherFamily[FaterLineNum][4];

                                // Both values are parsed with the current culture. An empty ratio,
                                // left when the father had no tree, cannot reach here, because
                                // then the code match above fails unless the item code is empty
                                // too.
                                double balanceQty = double.Parse(qty);
                                double childQty = double.Parse(ratio);

                                // Example: 12 against a tree quantity of 4 gives 3 fathers. 10
                                // against 4 leaves remainder 2 and throws, and 2 against 4 throws
                                // for being below the ratio. A tree quantity of 0 makes the
                                // remainder NaN, which also throws.
                                if (balanceQty < childQty || balanceQty % childQty != 0)
                                {
                                    throw new Exception(string.Format("Quantity for component item '{0}' doesn't match the ratio in father item '{1}'. Item quantity - '{2}', component quantity - '{3}'.",
                                        itemCode, fatherCode, balanceQty, childQty));
                                }

                                double addQty = balanceQty / childQty;

                                // The new father line gets the group's line number as both its
                                // BaseLine and its U_S_Father_LineNo.
                                XmlNode xmlItem = item.OwnerDocument.CreateElement(XML_ITEM_ASN);
                                XmlNode xmlItemNo = item.OwnerDocument.CreateElement(BSP_FIELD_ITEM_CODE);
                                XmlNode xmlBaseLine = item.OwnerDocument.CreateElement(BSP_FIELD_BASE_LINE);
                                XmlNode xmlQty = item.OwnerDocument.CreateElement("Quantity");
                                XmlNode xmlWarehouseCode = item.OwnerDocument.CreateElement(BSP_FIELD_WHSCODE);
                                XmlNode xmlUDFLinNum = item.OwnerDocument.CreateElement("U_S_Father_LineNo");

                                xmlItemNo.InnerText = fatherCode;
                                xmlBaseLine.InnerText = FaterLineNum;
                                xmlQty.InnerText = addQty.ToString();

                                xmlItem.AppendChild(xmlItemNo);
                                xmlItem.AppendChild(xmlBaseLine);
                                xmlItem.AppendChild(xmlQty);
                                // The warehouse is copied only when the component has a non-empty
                                // one; otherwise the father line carries no warehouse element.
                                if (item[BSP_FIELD_WHSCODE] != null && !string.IsNullOrEmpty(item[BSP_FIELD_WHSCODE].InnerText))
                                {
                                    xmlWarehouseCode.InnerText = item[BSP_FIELD_WHSCODE].InnerText;
                                    xmlItem.AppendChild(xmlWarehouseCode);
                                }

                                xmlUDFLinNum.InnerText = FaterLineNum;
                                xmlItem.AppendChild(xmlUDFLinNum);
                                // The father goes directly before its component. If several
                                // matching components share a father line number, each gets its
                                // own father line.
                                item.ParentNode.InsertBefore(xmlItem, item);
                            }
                        }
                        return;
                    }
                }

                // General path: one father line per group, placed before an existing item and
                // given the group key as both its BaseLine and its U_S_Father_LineNo.
                foreach (string key in FatherFamily.Keys)
                {
                    string[] val = FatherFamily[key];
                    string sFatherNo = val[0];
                    string sOriLine = val[1];

                    // Finds the first Item in document order whose BaseLine text equals the
                    // group's recorded BaseLine. This can be any item with that value, not
                    // necessarily the component, and the value is placed between quotes in the
                    // query. If no item matches, the result is null and the lines below throw.
                    XmlNode firstFather = xmlRequest.SelectSingleNode("//Item/BaseLine[text() = '" + sOriLine + "']/ancestor::Item");
                    XmlNode xmlItem = firstFather.OwnerDocument.CreateElement(XML_ITEM_ASN);
                    XmlNode xmlItemNo = firstFather.OwnerDocument.CreateElement(BSP_FIELD_ITEM_CODE);
                    XmlNode xmlBaseLine = firstFather.OwnerDocument.CreateElement(BSP_FIELD_BASE_LINE);
                    XmlNode xmlQty = firstFather.OwnerDocument.CreateElement("Quantity");
                    XmlNode xmlWarehouseCode = firstFather.OwnerDocument.CreateElement(BSP_FIELD_WHSCODE);
                    XmlNode xmlUDFLinNum = firstFather.OwnerDocument.CreateElement("U_S_Father_LineNo");

                    xmlItemNo.InnerText = sFatherNo;
                    xmlBaseLine.InnerText = key.ToString();
                    // The father quantity comes from U_S_Father_Quantity on the anchor item; when
                    // that is missing or empty the father line is written with quantity 0.
                    if(firstFather["U_S_Father_Quantity"] != null && !string.IsNullOrEmpty(firstFather["U_S_Father_Quantity"].InnerText))
                    {
                        xmlQty.InnerText = firstFather["U_S_Father_Quantity"].InnerText;
                    }
                    else
                    {
                        xmlQty.InnerText = "0";
                    }

                    xmlItem.AppendChild(xmlItemNo);
                    xmlItem.AppendChild(xmlBaseLine);
                    xmlItem.AppendChild(xmlQty);
                    if (firstFather[BSP_FIELD_WHSCODE] != null && !string.IsNullOrEmpty(firstFather[BSP_FIELD_WHSCODE].InnerText))
                    {
                        xmlWarehouseCode.InnerText = firstFather[BSP_FIELD_WHSCODE].InnerText;
                        xmlItem.AppendChild(xmlWarehouseCode);
                    }
                    xmlUDFLinNum.InnerText = key.ToString();
                    xmlItem.AppendChild(xmlUDFLinNum);

                    firstFather.ParentNode.InsertBefore(xmlItem, firstFather);
                }
            }
        }

        /// <summary>
        /// Returns the node's inner text, or throws with MESSAGE_NULL_OBJECT formatted with the
        /// given node name when the node is null. Callers use it to turn a missing required element
        /// into a readable error.
        /// </summary>
        private string CheckNullNode(XmlNode node, string nodeName)
        {
            if (node == null)
            {
                throw new Exception(string.Format(MESSAGE_NULL_OBJECT, nodeName));
            }

            return node.InnerText;
        }


        /// <summary>
        /// Enabled by sub level parameter to adjust item qty(ZeroQty) to 0.
        /// </summary>
        /// <param name="oDocument">Document object from SAP</param>
        /// <param name="tmItems">Item nodes from the BSP request</param>
        /// <param name="inculdeComponent">incudecomponent or not</param>
        /// <param name="draftTable">temp draft table for store BusinessObject</param>
        private void AdjustAutoComponent(Documents oDocument, List<XmlNode> tmItems, bool inculdeComponent, string draftTable)
        {
            string METHOD_NAME = "AdjustAutoComponent()";
            LogMethodStarted(_sCLASS_NAME, METHOD_NAME);

            // BaseEntry and BaseLine are cast to text, with nulls turned into empty strings, so
            // they compare directly with the request's strings. topFather and kitPath start as
            // empty columns so every row has the elements the matching below reads. The draft
            // table name and DocEntry are formatted straight into the SQL.
            XElement rowElements = ExcuteGetXElement(string.Format("Select [LineNum], [ItemCode], [OpenQty],[TreeType],ISNULL(Cast([BaseEntry] AS VARCHAR(10)), '') AS [BaseEntry],ISNULL(Cast([BaseLine] AS VARCHAR(10)), '') AS [BaseLine] ,[Quantity], '' as [topFather], '' as [kitPath] From [{0}] WHERE [DocEntry] = {1}", draftTable, oDocument.DocEntry), draftTable, "AdjustAutoComponent");
            // Marking runs before either branch, so the rows carry their kit marks before
            // quantities are derived or compared.
            MarkKitItemXElement(rowElements);
            if (!inculdeComponent)
            {
                // Without components, the quantities come from AdjustAutoSaleComponent, and each
                // returned row's LineNum selects the draft line to update.
                var ItemsByStock = AdjustAutoSaleComponent(rowElements);
                foreach (XElement row in ItemsByStock)
                {
                    oDocument.Lines.SetCurrentLine(int.Parse(row.Element(BSP_FIELD_LINE_NUM).Value));
                    oDocument.Lines.Quantity = double.Parse(row.Element("Quantity").Value);
                }
            }
            else
            {
                List<int> RemovingLineNum = new List<int>();
                foreach (XElement row in rowElements.Elements("row"))
                {
                    // A request item matches a draft row when item code, kit path, top father and
                    // BaseLine are all equal, with a missing attribute or BaseLine counted as an
                    // empty string. Items marked noLot or ignoreLot never match. The first match
                    // wins, and matched items are not removed, so one request item can feed
                    // several rows.
                    XmlNode xmlItem = tmItems.Select(tItem => new { tItem, baseLine = (tItem[BSP_FIELD_BASE_LINE] == null) ? "" : tItem[BSP_FIELD_BASE_LINE].InnerText })
                     .Select(lined => new { lined, kitPath = (lined.tItem.Attributes.GetNamedItem(CONST_XMLATTR_KITPATH) == null) ? "" : lined.tItem.Attributes.GetNamedItem(CONST_XMLATTR_KITPATH).Value })
                     .Select(pathed => new { pathed, topFather = (pathed.lined.tItem.Attributes.GetNamedItem(CONST_XMLATTR_TOPFATHER) == null) ? "" : pathed.lined.tItem.Attributes.GetNamedItem(CONST_XMLATTR_TOPFATHER).Value })
                     .Where(a => a.pathed.lined.tItem[BSP_FIELD_ITEM_CODE].InnerText.Equals(row.Element(BSP_FIELD_ITEM_CODE).Value) && a.pathed.kitPath.Equals(row.Element(CONST_XMLATTR_KITPATH).Value) && a.topFather.Equals(row.Element(CONST_XMLATTR_TOPFATHER).Value) && a.pathed.lined.baseLine.Equals(row.Element(BSP_FIELD_BASE_LINE).Value) && a.pathed.lined.tItem.Attributes.GetNamedItem(CONST_XMLATTR_NOLOT) == null && a.pathed.lined.tItem.Attributes.GetNamedItem(CONST_XMLATTR_IGNORELOT) == null)
                     .Select(a => a.pathed.lined.tItem)
                     .FirstOrDefault();

                    if (xmlItem != null)
                    {
                        oDocument.Lines.SetCurrentLine(int.Parse(row.Element(BSP_FIELD_LINE_NUM).Value));
                        oDocument.Lines.Quantity = double.Parse(xmlItem.SelectSingleNode("Quantity").InnerText);
                        LogTrace("Item:" + xmlItem[BSP_FIELD_ITEM_CODE]?.InnerText + ", Adjust Quatntiy to:" + xmlItem.SelectSingleNode("Quantity").InnerText);
                        // The warehouse is replaced only when the request item has a warehouse
                        // element; otherwise the draft keeps its own.
                        if (xmlItem.SelectSingleNode(BSP_FIELD_WHSCODE) != null)
                        {
                            oDocument.Lines.WarehouseCode = xmlItem.SelectSingleNode(BSP_FIELD_WHSCODE).InnerText;
                            LogTrace("Item:" + xmlItem[BSP_FIELD_ITEM_CODE]?.InnerText + ", Adjust WarehouseCode to:" + xmlItem.SelectSingleNode(BSP_FIELD_WHSCODE).InnerText);
                        }
                    }
                    else if (row.Element(BSP_FIELD_TREE_TYPE).Value.Equals("I"))
                    {
                        oDocument.Lines.SetCurrentLine(int.Parse(row.Element(BSP_FIELD_LINE_NUM).Value));
                        oDocument.Lines.Quantity = 0;
                        LogTrace("Item not matched :" + row.Element(BSP_FIELD_ITEM_CODE).Value + ", Adjust Quatntiy to: 0");
                    }
                    else
                    {
                        // Other unmatched rows are only collected here, so deleting does not
                        // disturb the row-by-row line selection above.
                        RemovingLineNum.Add(int.Parse(row.Element(BSP_FIELD_LINE_NUM).Value));
                        LogTrace("Item not matched :" + row.Element(BSP_FIELD_ITEM_CODE).Value + ", removed");
                    }

                }

                // Deleting from the highest line number down keeps each deletion from shifting the
                // lines still waiting to be handled. Lines that SAP reports as ingredients are set
                // to quantity 0 instead of being deleted.
                foreach (int item in RemovingLineNum.OrderByDescending(x => x))
                {
                    oDocument.Lines.SetCurrentLine(item);
                    if (oDocument.Lines.TreeType == BoItemTreeTypes.iIngredient)
                    {
                        oDocument.Lines.Quantity = 0;
                    }
                    else
                    {
                        oDocument.Lines.Delete();
                    }

                }
            }

            LogMethodEnded(_sCLASS_NAME, METHOD_NAME);
        }
        /// <summary>
        /// Throws on the first Item marked noLot="true" that still has a Lot child. For ASN
        /// requests it also throws on the first Item whose baseTreeType is S or A and that has a
        /// Lot child. The item code for each message is read relative to the Lot node found.
        /// </summary>
        private void CheckUnSupportKit(XmlNode xmlRequest, bool isASN = false)
        {
            string METHOD_NAME = "CheckUnSupportKit()";
            LogMethodStarted(_sCLASS_NAME, METHOD_NAME);
            XmlNode noLotLine = xmlRequest.SelectSingleNode("//Item[@noLot ='true']/Lot");
            if (noLotLine != null)
            {
                throw new Exception(string.Format(MESSAGE_ASSMBELY_WARNING, noLotLine.SelectSingleNode(BSP_FIELD_ITEM_CODE).InnerText));
            }

            if (isASN)
            {
                XmlNode notPurchaseLine = xmlRequest.SelectSingleNode("//Item[@baseTreeType='S' or @baseTreeType='A']/Lot");
                if (notPurchaseLine != null)
                {
                    throw new Exception(string.Format(MESSAGE_NOTPURCHASE_WARNING, notPurchaseLine.SelectSingleNode(BSP_FIELD_ITEM_CODE).InnerText));
                }
            }
            LogMethodEnded(_sCLASS_NAME, METHOD_NAME);
        }
        /// <summary>
        /// For each request item, RecursiveAllKit collects the lines to drop into RemoveLines, and
        /// RemoveCompentsFromXML removes them from the request. Template trees pass false as the
        /// last argument; other trees, and items without a tree, pass true. Returns true when any
        /// item collected at least one line.
        /// </summary>
        private bool RemoveComponent(List<XmlNode> xmlItems, XmlNode xmlRequest)
        {
            ProductTrees pt = ((ProductTrees)_oCompany.GetBusinessObject(BoObjectTypes.oProductTrees));
            Dictionary<string, double> RemoveLines = new Dictionary<string, double>();
            bool flag = false;
            // After each pass the list is rebuilt from every XML_ITEM_ASN element in the document
            // before i advances. Removed nodes therefore drop out, and i indexes the refreshed
            // list rather than the one passed in.
            for (int i = 0; i < xmlItems.Count; xmlItems = xmlRequest.SelectNodes(string.Format("//{0}", XML_ITEM_ASN)).Cast<XmlNode>().ToList(), i++)
            {
                XmlNode item = xmlItems[i];
                string itemCode = item.SelectSingleNode(BSP_FIELD_ITEM_CODE).InnerText;
                double iItemQty = TryParseXmlToInt(item, "Quantity");
                if (pt.GetByKey(itemCode))
                {
                    if (pt.TreeType.Equals(BoItemTreeTypes.iTemplateTree))
                    {
                        RecursiveAllKit(itemCode, pt, RemoveLines, iItemQty, false);
                    }
                    else
                    {
                        RecursiveAllKit(itemCode, pt, RemoveLines, iItemQty, true);
                    }
                }
                else
                {
                    RecursiveAllKit(itemCode, pt, RemoveLines, iItemQty, true);
                }
                RemoveCompentsFromXML(xmlRequest, RemoveLines);
                if (RemoveLines.Count > 0 && !flag)
                {
                    flag = true;
                }
                // Cleared so each item's removals are computed on their own.
                RemoveLines.Clear();
            }
            pt = null;
            return flag;
        }
        /// <summary>
        /// Returns Item elements with a treeType attribute from the whole document, because the
        /// XPath starts at the document root, whatever node is passed.
        /// </summary>
        private List<XmlNode> GetKitItem(XmlNode xml)
        {
            return xml.SelectNodes("//Item[@treeType]").Cast<XmlNode>().ToList();
        }


        /// <summary>
        /// Mark the kit relation attr to the items.
        /// </summary>
        /// <param name="xmlItems">Items</param>
        /// <param name="bIncludeComponents">Include component or not</param>
        /// <param name="baseEntry">Get the BaseEntry</param>
        private Dictionary<string, double> MarkKitItem(List<XmlNode> xmlItems, bool bIncludeComponents, string baseEntry, bool bPrtnSetting)
        {
            // The settings are read once, with bPrtnSetting passed to every lookup.
            string METHOD_NAME = "MarkKitItem()";
            LogMethodStarted(_sCLASS_NAME, METHOD_NAME);
            ProductTrees pt = ((ProductTrees)_oCompany.GetBusinessObject(BoObjectTypes.oProductTrees));
            int itemIndex = 0;
            Dictionary<string,double> fatherItems = new Dictionary<string, double>();

            bool bExcludeSales = _oConfigSettings.GetBoolValue("ExcludeSales", false, bPrtnSetting);
            bool bExcludeProduction = _oConfigSettings.GetBoolValue("ExcludeProduction", false, bPrtnSetting);
            bool bExcludeAssmebly = _oConfigSettings.GetBoolValue("ExcludeAssmebly", false, bPrtnSetting);
            bool bExcludeTemplate = _oConfigSettings.GetBoolValue("ExcludeTemplate", false, bPrtnSetting);
            // The "Include Only Component" option skips production and assembly fathers below,
            // like their Exclude settings. It is also passed on as isFixForHK, which stops the
            // expansion of such trees at child level.
            bool isOnly = _oConfigSettings.GetValue("ComponentOptions", string.Empty, bPrtnSetting).Equals("Include Only Component");

            for (; itemIndex < xmlItems.Count; itemIndex++)
            {
                XmlNode lineItem = xmlItems[itemIndex];
                string itemCode = CheckNullNode(lineItem.SelectSingleNode(BSP_FIELD_ITEM_CODE), BSP_FIELD_ITEM_CODE);
                // The base entry is added to every line, including lines without a tree and lines
                // skipped below.
                AddBaseEntry(lineItem, baseEntry);
                if (pt.GetByKey(itemCode))
                {
                    if (bExcludeSales)
                    {
                        if (pt.TreeType.Equals(BoItemTreeTypes.iSalesTree))
                        {
                            continue;
                        }
                    }
                    // The single | evaluates both flags, but for booleans the result is the same
                    // as ||.
                    if (bExcludeProduction | isOnly)
                    {
                        if (pt.TreeType.Equals(BoItemTreeTypes.iProductionTree))
                        {
                            continue;
                        }
                    }
                    if (bExcludeAssmebly | isOnly)
                    {
                        if (pt.TreeType.Equals(BoItemTreeTypes.iAssemblyTree))
                        {
                            continue;
                        }
                    }
                    // Generated template component lines are turned on only when ExcludeTemplate
                    // is set and this item's tree is a template.
                    bool addTemplateComp = bExcludeTemplate & pt.TreeType.Equals(BoItemTreeTypes.iTemplateTree);
                    // Top-level call: no path and no direct father, the item is its own top
                    // father, and no forced child or lot flags. MarkChildKitItem can advance
                    // itemIndex past the component lines it consumes, so the loop resumes after
                    // them.
                    MarkChildKitItem(xmlItems, lineItem, pt, itemCode, null, null, ref itemIndex, itemCode, false, bIncludeComponents, false, false, baseEntry, addTemplateComp, isOnly);
                }
            }
            pt = null;
            LogMethodEnded(_sCLASS_NAME, METHOD_NAME);
            return fatherItems;
        }


        /// <summary>
        /// Recursive mark the child items.
        /// </summary>
        /// <param name="xmlItems">XmlNodes</param>
        /// <param name="lineItem">Current proccessing item</param>
        /// <param name="pt">Product Tree</param>
        /// <param name="itemCode">ItemCode</param>
        /// <param name="path">Item Code path e.g 1|2|3</param>
        /// <param name="directFater">Direct Father</param>
        /// <param name="itemIndex">Item Index</param>
        /// <param name="topFather">Top Father</param>
        /// <param name="forceChildI">Mark current special level item as 'I' for it is fixed withe "Include Bundle Component"</param>
        /// <param name="bIncludeComponents">Include Component</param>
        /// <param name="markNoLot">Mark noLot</param>
        /// <param name="markIgnoreLot">Mark ignore lot</param>
        /// <param name="baseEntry">baseEntry</param>
        /// <param name="addTemplateComp">add template component</param>
        private void MarkChildKitItem(List<XmlNode> xmlItems, XmlNode lineItem, ProductTrees pt, string itemCode, string path, string directFater, ref int itemIndex, string topFather, bool forceChildI, bool bIncludeComponents, bool markNoLot, bool markIgnoreLot, string baseEntry, bool addTemplateComp, bool isFixForHK)
        {
            // GetTreeTypeforFather maps the tree type to a letter code. With forceChildI set it
            // can return "T", which forces the components to be handled even when
            // bIncludeComponents is false.
            string METHOD_NAME = "MarkChildKitItem()";
            LogMethodStarted(_sCLASS_NAME, METHOD_NAME);
            string type = GetTreeTypeforFather(pt.TreeType, forceChildI);
            bool bForceChild = type.Equals("T");
            // The same mapping without forcing gives the item's own tree letter. It is stored as
            // an attribute and later decides whether an overship quantity is recorded.
            string baseTreeType = GetTreeTypeforFather(pt.TreeType, false);
            lineItem.Attributes.SetNamedItem(CreateAtt(lineItem, CONST_XMLATTR_BASETREETYPE, baseTreeType));
            AddKitAtt(lineItem, type, path, topFather, directFater, markNoLot, markIgnoreLot);
            AddBaseEntry(lineItem, baseEntry);

            // Once an assembly tree is met, or the flag is inherited, every component below is
            // marked for no lot; production trees do the same for ignoring lots.
            bool ctlNotForLot = false;
            if (markNoLot || pt.TreeType == BoItemTreeTypes.iAssemblyTree)
            {
                ctlNotForLot = true;
            }

            bool ctlIgnoreLot = false;
            if (markIgnoreLot || pt.TreeType == BoItemTreeTypes.iProductionTree)
            {
                ctlIgnoreLot = true;
            }

            // A forced-child line that is not tied to a base line is flagged isOverShipT.
            if (type.Equals("T") && lineItem[BSP_FIELD_BASE_LINE] == null)
            {
                lineItem.Attributes.SetNamedItem(CreateAtt(lineItem, "isOverShipT", "True"));
            }

            // The father is marked, but the lines after it are not consumed; the caller's loop
            // visits them as ordinary lines.
            if (!bIncludeComponents && !bForceChild)
            {
                return;
            }

            // Captured before any recursion, because GetByKey on a component reloads pt with a
            // different tree.
            int posCount = pt.Items.Count;
            BoItemTreeTypes fatherTreeType = pt.TreeType;
            // Component code/quantity pairs from the tree, computed with the father line's
            // quantity.
            List<string[]> componentsQty = StoreComoponentsToArrayWithQuantity(pt, double.Parse(lineItem["Quantity"].InnerText));
            if (type.Equals("T") && addTemplateComp)
            {
                //Do not included the first node(father node)
                if (componentsQty.Count > 0)
                {
                    // Each generated line is inserted after the previous one, so the components
                    // keep tree order right after the father. The new nodes are not added to
                    // xmlItems, and itemIndex is not moved.
                    XmlNode previousNode = lineItem;
                    int originalLine = 0;
                    //Template Required a single lot, Move pack/tare to the next line
                    XmlNode lot = lineItem.SelectSingleNode(XML_TARE) != null ? lineItem.SelectSingleNode(XML_TARE) : lineItem.SelectSingleNode(XML_PACK);
                    foreach (string[] itemNoAndQty in componentsQty)
                    {
                        XmlNode nodeItem = lineItem.OwnerDocument.CreateElement(XML_ITEM_ASN);
                        XmlNode nodeItemNo = lineItem.OwnerDocument.CreateElement(BSP_FIELD_ITEM_CODE);
                        nodeItemNo.InnerText = itemNoAndQty[0];
                        XmlNode nodeItemQty = lineItem.OwnerDocument.CreateElement("Quantity");
                        nodeItemQty.InnerText = itemNoAndQty[1];
                        nodeItem.AppendChild(nodeItemNo);
                        nodeItem.AppendChild(nodeItemQty);
                        if (lineItem[BSP_FIELD_BASE_LINE] != null)
                        {
                            XmlNode nodebaseline = lineItem.OwnerDocument.CreateElement(BSP_FIELD_BASE_LINE);
                            // Generated lines number their BaseLine on from the father's. Example:
                            // a father with BaseLine 4 gives its components 5, 6, 7.
                            if (originalLine == 0)
                            {
                                originalLine = int.Parse(lineItem[BSP_FIELD_BASE_LINE].InnerText) + 1;
                            }
                            else
                            {
                                originalLine++;
                            }
                            nodebaseline.InnerText = originalLine.ToString();
                            nodeItem.AppendChild(nodebaseline);
                        }
                        if (lot != null)
                        {
                            // Every generated line receives its own copy of the father's Tare, or
                            // of its Pack when there is no Tare.
                            nodeItem.AppendChild(lot.Clone());
                        }
                        lineItem.ParentNode.InsertAfter(nodeItem, previousNode);
                        previousNode = nodeItem;
                        string linePath;
                        if (lineItem.Attributes.GetNamedItem(CONST_XMLATTR_KITPATH) != null && !string.IsNullOrEmpty(lineItem.Attributes.GetNamedItem(CONST_XMLATTR_KITPATH).Value))
                        {
                            // The path grows by the current item code. Example: if father B
                            // carries path "A", B's components get "A|B"; a father without a path
                            // gives just its own code.
                            linePath = lineItem.Attributes.GetNamedItem(CONST_XMLATTR_KITPATH).Value + "|" + itemCode;
                        }
                        else
                        {
                            linePath = itemCode;
                        }
                        AddKitAtt(nodeItem, GetTreeTypeforChild(pt.TreeType, BoItemTreeTypes.iNotATree, !bForceChild), linePath, topFather, itemCode, ctlNotForLot, ctlIgnoreLot);
                        AddBaseEntry(nodeItem, baseEntry);
                    }
                }
            }
            else
            {
                // Existing lines are consumed as components, at most one per tree line, starting
                // right after the current index.
                while (posCount > 0)
                {
                    if (itemIndex + 1 < xmlItems.Count)
                    {
                        XmlNode node = xmlItems[++itemIndex];
                        string tmpBaseCode = node.SelectSingleNode(BSP_FIELD_ITEM_CODE).InnerText;
                        // The next line must match a component code that is still open in
                        // componentsQty; the list is passed by ref to the lookup.
                        string[] findItem = FindComponentQtyByCode(ref componentsQty, tmpBaseCode);

                        if (findItem == null)
                        {
                            //BaseCode did not match.Not include this father item.
                            itemIndex = itemIndex - 1;
                            posCount = 0;
                        }
                        else
                        {
                            //Auto calculate the difference between father and child and treat it as an overship item
                            if (baseTreeType.Equals("P") || baseTreeType.Equals("A"))
                            {
                                // Example: the tree expects 6 of a component and the line has 8,
                                // so an overship entry of 2 is recorded under the father. Equal or
                                // smaller quantities record nothing.
                                double diffQty = double.Parse(node.SelectSingleNode("Quantity").InnerText) - double.Parse(findItem[1]);
                                if (diffQty > 0)
                                {
                                    AddOvershipItem(lineItem, tmpBaseCode, diffQty.ToString());
                                }
                            }

                            string linePath;
                            if (lineItem.Attributes.GetNamedItem(CONST_XMLATTR_KITPATH) != null && !string.IsNullOrEmpty(lineItem.Attributes.GetNamedItem(CONST_XMLATTR_KITPATH).Value))
                            {
                                linePath = lineItem.Attributes.GetNamedItem(CONST_XMLATTR_KITPATH).Value + "|" + itemCode;
                            }
                            else
                            {
                                linePath = itemCode;
                            }
                            //Production and assembly children are not expanded when only components are included
                            if (pt.GetByKey(tmpBaseCode) && !((pt.TreeType == BoItemTreeTypes.iProductionTree || pt.TreeType == BoItemTreeTypes.iAssemblyTree) & isFixForHK))
                            {
                                MarkChildKitItem(xmlItems, node, pt, tmpBaseCode, linePath, itemCode, ref itemIndex, topFather, !bForceChild, bIncludeComponents, ctlNotForLot, ctlIgnoreLot, baseEntry, addTemplateComp, isFixForHK);
                            }
                            else
                            {
                                // fatherTreeType is used here because the GetByKey call above may
                                // have reloaded pt with the component's tree.
                                AddKitAtt(node, GetTreeTypeforChild(fatherTreeType, BoItemTreeTypes.iNotATree, !bForceChild), linePath, topFather, itemCode, ctlNotForLot, ctlIgnoreLot);
                                AddBaseEntry(node, baseEntry);
                            }
                            posCount = posCount - 1;
                        }
                    }
                    else
                    {
                        //Noramlly not go here.
                        posCount = 0;
                    }
                }
            }

            LogMethodEnded(_sCLASS_NAME, METHOD_NAME);
        }


        /// <summary>
        /// Add Overshipe Item XML for generate UDF
        /// </summary>
        /// <param name="lineItem">Current Father Item</param>
        /// <param name="childItemCode">child Item code</param>
        /// <param name="qty">Quantity</param>
        private void AddOvershipItem(XmlNode lineItem, string childItemCode, string qty)
        {
            // One OvershipItem container per father, created on first use; each call appends one
            // OverItem holding the child code and quantity.
            if (lineItem["OvershipItem"] == null)
            {
                lineItem.AppendChild(lineItem.OwnerDocument.CreateElement("OvershipItem"));
            }
            XmlNode OverItem = lineItem["OvershipItem"].AppendChild(lineItem.OwnerDocument.CreateElement("OverItem"));
            OverItem.AppendChild(lineItem.OwnerDocument.CreateElement(BSP_FIELD_ITEM_CODE)).InnerText = childItemCode;
            OverItem.AppendChild(lineItem.OwnerDocument.CreateElement("Quantity")).InnerText = qty;

            // When the father has a Pack, a copy of it is attached to the entry with its Lot
            // elements and its first Quantity removed, so the pack data travels without lots or a
            // pack quantity.
            XmlNode xmlPack = lineItem.SelectSingleNode("descendant::Pack");
            if (xmlPack != null)
            {
                XmlNode clonedPack = xmlPack.Clone();
                XmlNodeList lots = clonedPack.SelectNodes("descendant::Lot");
                if (lots.Count > 0)
                {
                    foreach (XmlNode lot in lots)
                    {
                        clonedPack.RemoveChild(lot);
                    }
                }
                XmlNode packQty = clonedPack.SelectSingleNode("descendant::Quantity");
                if (packQty != null)
                {
                    clonedPack.RemoveChild(packQty);
                }
                OverItem.AppendChild(clonedPack);
            }
        }

        /// <summary>
        /// Mark the kit relation attr to the items in XElement.
        /// </summary>
        /// <param name="allItems">Rows of the document lines</param>
        private void MarkKitItemXElement(XElement allItems)
        {
            // Marks the draft rows the same way MarkKitItem marks request items, but with no
            // settings filters and no base entry. MarkChildKitItemXElement gets the index by ref
            // and can skip over the rows it consumes.
            string METHOD_NAME = "MarkKitItemXElement()";
            LogMethodStarted(_sCLASS_NAME, METHOD_NAME);

            ProductTrees pt = ((ProductTrees)_oCompany.GetBusinessObject(BoObjectTypes.oProductTrees));
            int itemIndex = 0;

            for (List<XElement> xmlItems = allItems.Elements().ToList(); itemIndex < xmlItems.Count; itemIndex++)
            {
                XElement lineItem = xmlItems[itemIndex];
                string itemCode = lineItem.Element(BSP_FIELD_ITEM_CODE).Value;
                if (pt.GetByKey(itemCode))
                {
                    MarkChildKitItemXElement(xmlItems, lineItem, pt, itemCode, null, ref itemIndex, itemCode);
                }
            }
            pt = null;
            LogMethodEnded(_sCLASS_NAME, METHOD_NAME);
        }
    }
}
