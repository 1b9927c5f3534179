/*
 * Prepares incoming document lines for SAP Business One using product-tree (bill of materials)
 * data, and runs related checks on them. Kit handling shares one ProductTrees object.
 * MarkChildKitItemXElement and AdjustAutoSaleComponent match the XML lines that follow a kit line
 * against its components. RecursiveAllKit totals component quantities, which RemoveCompentsFromXML
 * then subtracts from matching lines. Because GetByKey repositions that shared object, component
 * data is copied out before any nested lookup. MergeLineItems and MergeLineItemsByLineNum fold
 * duplicate lines by summing integer quantities, and the remaining methods check overshipment,
 * price differences and duplicate UCC or tracking values, mostly by throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using SAPbobsCOM;
using Obdalia.Int.Platform.BSPPlugin;
using Obdalia.Pub.Utils;

namespace Obdalia.Int.Platform.BSPSAPB1 {
    public partial class BSPSAPB1:BSPBasePlugin {
        /// <summary>
        /// Marks lineItem as a kit line, then consumes the items right after it that are components
        /// of pt's current tree. Each one is marked with its kit path, and components with a tree
        /// of their own are handled by recursing. itemIndex is passed by ref and ends on the last
        /// consumed item, so the caller resumes after the whole kit block. Example: with items [K,
        /// A, B, X], K's tree {A, B} and itemIndex 0, A and B are consumed and itemIndex comes back
        /// as 2.
        /// </summary>
        private void MarkChildKitItemXElement(List<XElement> xmlItems, XElement lineItem, ProductTrees pt, string itemCode, string Father
            , ref int itemIndex, string topFather)
        {
            string sFunc = "MarkKitItemXElement()";
            LogMethodStarted(_sCLASS_NAME, sFunc);
            GetTreeTypeforFather(pt.TreeType, false);
            AddKitAtt(lineItem, Father, topFather);
            // Captured before any nested GetByKey moves pt to another tree, so the loop still
            // stops after this parent's component count.
            int rowCount = pt.Items.Count;

            // Production and assembly trees stop after the line itself is marked, so their
            // component lines are neither consumed nor marked here.
            if (pt.TreeType.Equals(BoItemTreeTypes.iProductionTree) || pt.TreeType.Equals(BoItemTreeTypes.iAssemblyTree))
                return;

            // Copied now for the same reason; each match is removed from the array so it cannot
            // match a later line again.
            string[] cArray = StoreComoponentsToArray(pt);

            //need improve performance
            while (rowCount > 0)
            {
                // Running out of items ends the block without error, even if fewer components were
                // found than the tree lists.
                if ((itemIndex + 1) >= xmlItems.Count)
                    break;
                var childKit = xmlItems[++itemIndex];
                string subItemCode = childKit.Element(BSP_FIELD_ITEM_CODE).Value;
                // A non-component means the kit block has ended: itemIndex is stepped back so the
                // caller still sees that item, and rowCount 0 ends the loop. With [K, A, X],
                // itemIndex returns as 1.
                if (!FindComponentByCode(ref cArray, subItemCode))
                {
                    --itemIndex;
                    rowCount = 0;
                    continue;
                }
                string subFather;
                // Paths chain with "|": a parent path "K1" and itemCode "K2" give "K1|K2" for K2's
                // children, while a top-level kit's children get just its itemCode.
                if (lineItem.Element(CONST_XMLATTR_KITPATH) != null && !string.IsNullOrEmpty(lineItem.Element(CONST_XMLATTR_KITPATH).Value))
                {
                    subFather = lineItem.Element(CONST_XMLATTR_KITPATH).Value + "|" + itemCode;
                }
                else
                {
                    subFather = itemCode;
                }
                // GetByKey moves pt to the child's tree. A child with no tree, or with a
                // production or assembly tree, is marked as a plain component without recursing.
                if (pt.GetByKey(subItemCode) && !pt.TreeType.Equals(BoItemTreeTypes.iProductionTree) && !pt.TreeType.Equals(BoItemTreeTypes.iAssemblyTree))
                {
                    MarkChildKitItemXElement(xmlItems, childKit, pt, subItemCode, subFather, ref itemIndex, topFather);
                }
                else
                {
                    AddKitAtt(childKit, subFather, topFather);
                }
                rowCount--;
            }
            LogMethodEnded(_sCLASS_NAME, sFunc);
        }

        /// <summary>
        /// For each line whose item has a sales tree, sets the Quantity of the directly following
        /// component lines to component quantity times the line's quantity, and returns those
        /// rewritten elements. Example: a kit line with Quantity 3 whose tree lists A at 2 sets the
        /// next A line to "6". Matching stops at the first following sibling that is not a
        /// remaining component or is not an element.
        /// </summary>
        private List<XElement> AdjustAutoSaleComponent(XElement allItems) {
            SAPbobsCOM.ProductTrees pt = (SAPbobsCOM.ProductTrees)_oCompany.GetBusinessObject(BoObjectTypes.oProductTrees);

            List<XElement> removeComponent = new List<XElement>();
            // The element list is rebuilt on each pass; i is also advanced inside the loop for
            // each consumed component, so the outer loop skips those lines.
            for (int i = 0; i < allItems.Elements().ToList().Count; i++) {
                var item = allItems.Elements().ToList()[i];
                string itemCode = item.Element(BSP_FIELD_ITEM_CODE).Value;
                if (pt.GetByKey(itemCode)) {
                    if (pt.TreeType.Equals(BoItemTreeTypes.iSalesTree)) {
                        Boolean doLoop = true;
                        var next = item.NextNode as XElement;
                        // The father line must have a Quantity element; its text is parsed as a
                        // double.
                        List<string[]> cArray = StoreComoponentsToArrayWithQuantity(pt, double.Parse(item.Element("Quantity").Value));
                        while (doLoop) {
                            if (next == null) {
                                break;
                            }
                            // Takes the first remaining pair with this code; removing only that
                            // pair afterwards lets a tree that lists a code twice match two
                            // successive lines.
                            var p = cArray.Where(pValue => pValue[0].Equals(next.Element(BSP_FIELD_ITEM_CODE).Value)).FirstOrDefault();
                            if (p == null) {
                                break;
                            }
                            // Keeps i in step with next, which works because next is always the
                            // element directly after the one at i.
                            i++;
                            next.Element("Quantity").Value = p[1];//initial KIT compenent quantity = father quantity * itself quantity
                            //always add item to adjust list due already initial component Quantity= father quantity * itself quantity
                            removeComponent.Add(next);

                            cArray.Remove(p);
                            next = next.NextNode as XElement;
                            if (next == null) {
                                break;
                            }
                        }
                    }
                }
            }
            pt = null;
            return removeComponent;
        }

        /// <summary>
        /// Copies the component item codes of pt's current tree in line order. pt must already be
        /// positioned by GetByKey, and the line cursor is left on the last line.
        /// </summary>
        private string[] StoreComoponentsToArray(ProductTrees pt)
        {
            var cArray = new string[pt.Items.Count];
            for (int l = 0; l < pt.Items.Count; l++)
            {
                pt.Items.SetCurrentLine(l);
                cArray[l] = pt.Items.ItemCode;
            }
            return cArray;
        }

        /// <summary>
        /// Same walk, pairing each code with its quantity times fatherQty as text; for example,
        /// component quantity 2 and fatherQty 3 give {code, "6"}.
        /// </summary>
        private List<string[]> StoreComoponentsToArrayWithQuantity(ProductTrees pt, double fatherQty) {
            var cArray = new List<string[]>(pt.Items.Count);
            for (int l = 0; l < pt.Items.Count; l++)
            {
                pt.Items.SetCurrentLine(l);
                string[] arr = new string[] { pt.Items.ItemCode, (pt.Items.Quantity * fatherQty).ToString() };
                cArray.Add(arr);
            }
            return cArray;
        }

        /// <summary>
        /// Returns the first pair with itemCode, or null if there is none. cArray is replaced by a
        /// new list without any pair of that code, so one match drops every entry for that code.
        /// </summary>
        private string[] FindComponentQtyByCode(ref List<string[]> cArray, string itemCode) {
            var item = cArray.Where(c => c[0].Equals(itemCode)).FirstOrDefault();
            if (item != null) {
                cArray = cArray.Where(val => val[0] != item[0]).ToList();
            }
            return item;
        }

        /// <summary>
        /// Same rule for plain codes: a match returns true and replaces cArray with an array that
        /// lacks every copy of that code. An empty itemCode never counts as found.
        /// </summary>
        private bool FindComponentByCode(ref string[] cArray, string itemCode)
        {
            var baseResult = false;
            var item = cArray.Where(c => c.Equals(itemCode)).FirstOrDefault();
            if (!string.IsNullOrEmpty(item))
            {
                baseResult = true;
                cArray = cArray.Where(val => val != item).ToArray();
            }
            return baseResult;
        }

        /// <summary>
        /// Adds every component of lineItemCode's tree, at every depth, to removeItemDic with its
        /// quantity scaled by all the quantities above it, summing when a code recurs. The top item
        /// itself is not added, and template trees are skipped unless needLoopTemplate is true.
        /// Example: lineItemQty 2 and component A at 3, whose own tree holds B at 4, give A = 6 and
        /// B = 24.
        /// </summary>
        private void RecursiveAllKit(string lineItemCode, ProductTrees pt, Dictionary<string, double> removeItemDic, double lineItemQty, bool needLoopTemplate)
        {
            if (pt.GetByKey(lineItemCode))
            {
                if (!needLoopTemplate && pt.TreeType == BoItemTreeTypes.iTemplateTree)
                {
                    return;
                }
                // Lines are copied into a list first because the recursive call repositions the
                // shared pt; reading pt.Items after it would read the child's tree.
                ProductTrees_Lines ptLines = pt.Items;
                var lines = new List<KeyValuePair<string, double>>();
                for (int l = 0; l < pt.Items.Count; l++)
                {
                    ptLines.SetCurrentLine(l);
                    lines.Add(new KeyValuePair<string, double>(ptLines.ItemCode, ptLines.Quantity));
                }
                foreach (var line in lines)
                {
                    double lineQty = line.Value * lineItemQty;
                    if (removeItemDic.ContainsKey(line.Key))
                    {
                        removeItemDic[line.Key] += lineQty;
                    }
                    else
                    {
                        removeItemDic[line.Key] = lineQty;
                    }
                    RecursiveAllKit(line.Key, pt, removeItemDic, lineQty, needLoopTemplate);
                }
            }
        }

        /// <summary>
        /// For each code, subtracts the collected quantity from the Item elements whose ItemCode
        /// text equals it, in document order, and removes lines that are used up completely.
        /// Example: removing 5 across lines of 3 and 4 deletes the first line and sets the second
        /// to 2. Items with no Quantity child are skipped, and a line already at 0 is removed
        /// without reducing the amount.
        /// </summary>
        private void RemoveCompentsFromXML(XmlNode xmlRequest, Dictionary<string, double> removeItemDic)
        {
            foreach (string k in removeItemDic.Keys)
            {
                var toUpdateItems = xmlRequest.SelectNodes("//Item/ItemCode[text() = '" + k + "']/ancestor::Item").Cast<XmlNode>().ToList();
                var rmQty = removeItemDic[k];
                foreach (var curItemNode in toUpdateItems)
                {
                    if (rmQty == 0) { break; }
                    if (curItemNode.SelectSingleNode("Quantity") != null)
                    {
                        // Whole numbers only; a decimal Quantity text throws inside
                        // TryParseXmlToInt.
                        var quantity = TryParseXmlToInt(curItemNode, "Quantity");

                        // A partial cut on this line ends the amount still owed: rmQty is set
                        // to 0, so the later matches are left as they are.
                        if (quantity > rmQty)
                        {
                            var result = quantity - rmQty;
                            rmQty = 0;
                            curItemNode.SelectSingleNode("Quantity").InnerXml = result.ToString();
                        }
                        else
                        {
                            rmQty -= quantity;
                            quantity = 0;
                        }

                        if (quantity == 0)
                        {
                            curItemNode.ParentNode.RemoveChild(curItemNode);
                        }
                    }
                }
            }
        }

        

        /// <summary>
        /// Compares one line's Quantity with the open quantity of its base document line in
        /// tableName. Returns false when the line is within the open quantity or overshipping is
        /// allowed, and true when ValidOverShip tolerates an overshipment. A line with no base-line
        /// element returns true whenever overshipping is allowed. ValidOverShip throws instead when
        /// bErroronOverShipmentsIR is set.
        /// </summary>
        private bool CheckOverShip(XmlNode ItemNode, string allowOvership, string DocEntry, string tableName,
            bool bErroronOverShipmentsIR)
        {
            string sFunc = "CheckOverShip()";
            LogMethodStarted(_sCLASS_NAME,sFunc);
            var bResult = false;
            XElement item = null;

            string sqlWhere = "[DocEntry] = {0} AND [ItemCode] = '{1}'";
            string baseDocEntry = DocEntry;
            string sItemCode = ItemNode[BSP_FIELD_ITEM_CODE].InnerText;
            // Any value other than "N" allows overshipping.
            allowOvership = (string.IsNullOrEmpty(allowOvership) ? "N" : allowOvership);
            // Without a base line there is no document line to compare against, so disallowed
            // overshipping goes straight to ValidOverShip.
            if (ItemNode.SelectSingleNode(BSP_FIELD_BASE_LINE) == null)
            {//not found open SO/open PO or ASN for the corresponding item 
                if (allowOvership == "N")//don't allow overship
                { 
                    bResult = ValidOverShip(tableName,bErroronOverShipmentsIR,DocEntry);
                    return bResult;
                }
                else
                    return true;
            }

            int iBaseDocEntry;
            int iBaseLine;
            // item stays null when DocEntry or the base line text is not an integer, which is then
            // handled below as no open line.
            if (int.TryParse(baseDocEntry, out iBaseDocEntry) && int.TryParse(ItemNode.SelectSingleNode(BSP_FIELD_BASE_LINE).InnerXml, out iBaseLine))
            {//exists open SO/open PO or ASN for the corresponding item
                // The query filters on DocEntry, the item code after CheckNameforSQL, and LineNum.
                string strSQL = string.Format("SELECT [ItemCode],[OpenQty] FROM [" + tableName + "] WHERE " + sqlWhere, iBaseDocEntry, CheckNameforSQL(sItemCode, ""));
                strSQL += " and  [LineNum] = " + iBaseLine;

                item = ExcuteGetXElement(strSQL, tableName, sFunc);//get open SO 的行
            }
            
            if (item != null)
            {//exists open SO/open po or ASN
                var itemQuan = double.Parse(ItemNode["Quantity"].InnerText);//got current item shipping quantity
                // OpenQty is read from the first row of the result.
                var purchaseQuantity = double.Parse(item.Elements().First().Element("OpenQty").Value);//got SO or PO or ASN open quantity

                // The test is strict: shipping 10 of 10 open is not an overshipment, while 12 of
                // 10 is.
                if (itemQuan > purchaseQuantity && allowOvership == "N")//can't allow overship
                {
                     bResult = ValidOverShip(tableName, bErroronOverShipmentsIR, DocEntry);
                }
            }
            else//can't find open SO/PO and compare
            {
                if (allowOvership == "N")//can't allow overship
                {
                    bResult = ValidOverShip(tableName, bErroronOverShipmentsIR, DocEntry);
                }
        
            }
            LogMethodEnded(_sCLASS_NAME,sFunc);
            return bResult;
        }

        /// <summary>
        /// Never returns false. With bErroronOverShipmentsIR set it throws, naming DocEntry for the
        /// purchase order detail table and using a general message otherwise; without the flag it
        /// returns true.
        /// </summary>
        private bool ValidOverShip(string tableName, bool bErroronOverShipmentsIR, string DocEntry)
        {
            var bResult = false;
            if (bErroronOverShipmentsIR)
            {
                //PO,ASN doc. is 514, don't check for SO,SORA
                if (tableName.Equals(SAP_TABLE_PURCHASEORDER_DETAIL))
                {
                    throw new Exception(string.Format(MESSAGE_ERRORONOVERSHIPMENT_ERROR, DocEntry));
                }
                else
                {
                    throw new Exception(MESSAGE_OVERSHIP_ERROR);

                }

            }
            else
            {
                bResult = true;
            }
            return bResult;
        }

        /// <summary>
        /// calculate the quantity in normal pack
        /// </summary>
        /// <param name="totalQty">Total Quantity of line</param>
        /// <param name="PackCount">Pack Count</param>
        /// <param name="curQty">current Quantity of pack</param>
        /// <returns>quantity of pack</returns>
        private double CalculateQuantityInPack(double totalQty, int PackCount, double curQty)
        { 
            // The incoming curQty is ignored. Adding 0.49 before Convert.ToInt16, which rounds to
            // nearest, rounds most fractional shares up: 10 over 3 packs gives 3.33 + 0.49 = 3.82,
            // so 4. Called with the remainder each time, the packs get 4, 3 and 3, summing to 10.
            // A share outside the Int16 range, or a PackCount of 0, throws OverflowException.
            curQty = Convert.ToInt16((totalQty / PackCount) + 0.49);
            // The cap applies when rounding overshoots what is left; for example, 0.6 over 1 pack
            // rounds 1.09 to 1, which is then capped to 0.6.
            if (curQty > totalQty)
            {
                curQty = totalQty;
            }
            return curQty;
        }

        /// <summary>
        /// Sets the ASN type user field to the first constant that ASNType ends with, tested in the
        /// order shown, so if one constant is a suffix of another the earlier test wins. With no
        /// match the field is left unchanged.
        /// </summary>
        private void AddASNType(string ASNType, Documents oDocument)
        {
            if (ASNType.EndsWith(ASN_ADDON_SOI))
                oDocument.UserFields.Fields.Item(BSP_FIELD_U_TRC_ASNT).Value = ASN_ADDON_SOI;
            else if (ASNType.EndsWith(ASN_ADDON_SOPI))
                oDocument.UserFields.Fields.Item(BSP_FIELD_U_TRC_ASNT).Value = ASN_ADDON_SOPI;
            else if (ASNType.EndsWith(ASN_ADDON_SOIP))
                oDocument.UserFields.Fields.Item(BSP_FIELD_U_TRC_ASNT).Value = ASN_ADDON_SOIP;
            else if (ASNType.EndsWith(ASN_ADDON_SOTPI))
                oDocument.UserFields.Fields.Item(BSP_FIELD_U_TRC_ASNT).Value = ASN_ADDON_SOTPI;
            else if (ASNType.EndsWith(ASN_ADDON_SOITP))
                oDocument.UserFields.Fields.Item(BSP_FIELD_U_TRC_ASNT).Value = ASN_ADDON_SOITP;
        }

        private Dictionary<string, XmlNode> MergeLineItems(List<XmlNode> xmlItems, bool mergeAll = false)
        {
            String sFunc = "MergeLineItems()";
            LogMethodStarted(_sCLASS_NAME, sFunc);
            var dic = new Dictionary<string, XmlNode>();
            foreach (XmlNode item in xmlItems)
            {
                string itemCode = GetElementValue(item, BSP_FIELD_ITEM_CODE, null);
                // A missing Quantity is added as "0", so the summing and TryParseXmlToInt below
                // always find one.
                if (item.SelectNodes("Quantity").Count == 0)
                {
                    XmlNode quan = item.OwnerDocument.CreateElement("Quantity");
                    quan.InnerXml = "0";
                    item.AppendChild(quan);
                }
                if (!mergeAll)
                {
                    itemCode += "|" + item.Attributes.GetNamedItem(BSP_FIELD_BASE_ENTRY).Value;
                    if (item.SelectSingleNode(BSP_FIELD_BASE_LINE) != null && !string.IsNullOrEmpty(item.SelectSingleNode(BSP_FIELD_BASE_LINE).InnerXml))
                    {
                        itemCode += "|" + item.SelectSingleNode(BSP_FIELD_BASE_LINE).InnerXml;
                    }
                    if (item.Attributes.GetNamedItem(CONST_XMLATTR_KITPATH) != null && !string.IsNullOrEmpty(item.Attributes.GetNamedItem(CONST_XMLATTR_KITPATH).Value))
                    {
                        itemCode = item.Attributes.GetNamedItem(CONST_XMLATTR_KITPATH).Value + "|" + itemCode;
                    }
                }

                if (item.Attributes.GetNamedItem(CONST_XMLATTR_NOLOT) != null)
                {
                    itemCode += "|noLot";
                }

                if (item.Attributes.GetNamedItem(CONST_XMLATTR_IGNORELOT) != null)
                {
                    itemCode += "|ignoreLot";
                }

                // Also true when the item has no packs (0 of 0), in which case the ForEach does
                // nothing. Packs get quantities only when none of them has one; a mix of filled
                // and empty packs is left as it is.
                if (item.SelectNodes("descendant::Pack").Cast<XmlNode>().ToList().Where(pack => pack.SelectSingleNode("Quantity") == null).Count() ==
                    item.SelectNodes("descendant::Pack").Cast<XmlNode>().ToList().Count())
                {//For the case if no any pack quantity, calculate the quantity for pack and lot
                    
                    var iPackCount = item.SelectNodes("descendant::Pack").Cast<XmlNode>().ToList().Count();
                    double dSumQty = item.SelectSingleNode("Quantity") != null ? double.Parse(item.SelectSingleNode("Quantity").InnerText) : 0;
                    item.SelectNodes("descendant::Pack").Cast<XmlNode>().ToList().ForEach
                        (pack => {
                            double curQty = 0;
                            // Each pack gets a share of what is still unassigned, divided over the
                            // packs still left; the count is decremented after each use.
                            curQty = CalculateQuantityInPack(dSumQty, iPackCount--, curQty);//calulate quantity
                            dSumQty -= curQty;

                            var quantity = pack.OwnerDocument.CreateElement("Quantity");//add new node to item
                            quantity.InnerText = curQty.ToString();
                            
                            pack.AppendChild(quantity);
                        });
                     
                }
                // The first node for a key is stored as it is; later matches replace it with a
                // merged clone, which has no parent in the document.
                if (!dic.ContainsKey(itemCode))
                {
                    dic.Add(itemCode, item);
                }
                else
                {
                    XmlNode exsitedItem = dic[itemCode].Clone();
                    XmlNode newItem = item.Clone();
                    var acture = TryParseXmlToInt(exsitedItem, "Quantity");
                    var mergeResult = TryParseXmlToInt(newItem, "Quantity");
                    // Quantities are summed as integers, so 3 and 4 give "7".
                    exsitedItem.SelectNodes("Quantity").Item(0).InnerXml = (acture + mergeResult).ToString();
                    // Children matching XML_TARE are copied from the new item when it has any;
                    // otherwise those matching XML_PACK are copied.
                    if (item.SelectNodes(XML_TARE).Count > 0)
                    {
                        item.SelectNodes(XML_TARE).Cast<XmlNode>().ToList().ForEach(tare =>
                        {
                            exsitedItem.AppendChild(tare.Clone());
                        });
                    }
                    else if (item.SelectNodes(XML_PACK).Count > 0)
                    {
                        item.SelectNodes(XML_PACK).Cast<XmlNode>().ToList().ForEach(pack =>
                        {
                            exsitedItem.AppendChild(pack.Clone());
                        });
                    }
                    dic[itemCode] = exsitedItem;
                }
            }
            return dic;
        }

        /// <summary>
        /// Merges items by LineNum, keeping line numbers listed in lstExistedLineNum apart from new
        /// ones and tagging each item with the CONST_XMLATTR_ISEXISTED attribute. When
        /// bIncludeComponents is true, items with a direct-father attribute are left out of the
        /// result entirely. Existing lines come first in the result, and the two dictionaries never
        /// share a key because list membership decides where each number goes.
        /// </summary>
        private Dictionary<string, XmlNode> MergeLineItemsByLineNum(List<XmlNode> xmlItems, bool bIncludeComponents, List<string> lstExistedLineNum)
        {
            String sFunc = "MergeLineItemsByLineNum()";
            LogMethodStarted(_sCLASS_NAME, sFunc);
            var dicExisted = new Dictionary<string, XmlNode>();
            var dicNewLine = new Dictionary<string, XmlNode>();
            foreach (XmlNode item in xmlItems)
            {
                // Items without a LineNum all fall under "0", so they merge together, or throw if
                // their item codes differ.
                string lineNum = GetElementValue(item, BSP_FIELD_LINE_NUM, "0");
                string directFather = string.Empty;
                if (item.Attributes.GetNamedItem(CONST_XMLATTR_DIRECTFATHER) != null)
                {
                    directFather = item.Attributes.GetNamedItem(CONST_XMLATTR_DIRECTFATHER).Value;
                }
                if (item.SelectNodes("Quantity").Count == 0)
                {
                    XmlNode quan = item.OwnerDocument.CreateElement("Quantity");
                    quan.InnerXml = "0";
                    item.AppendChild(quan);
                }

                //did not merge the component and Template item, but merge all the lineNum=0 items
                if (!bIncludeComponents || string.IsNullOrEmpty(directFather))
                {
                    //将有inline的存至dicExisted，将newline item存至dicNewLine,再合并dicExisted和dicNewLine
                    if (lstExistedLineNum.Contains(lineNum))//existed line
                    {
                        item.Attributes.SetNamedItem(CreateAtt(item, CONST_XMLATTR_ISEXISTED, "True"));//isExisted="True"
                        MergeLineProcess(item, dicExisted, lineNum);
                    }
                    else {
                        item.Attributes.SetNamedItem(CreateAtt(item, CONST_XMLATTR_ISEXISTED, "False"));//isExisted="False"
                        MergeLineProcess(item, dicNewLine, lineNum);
                    }

                }

            }
            return dicExisted.Concat(dicNewLine).ToDictionary(k => k.Key, v => v.Value);
        }

        /// <summary>
        /// Compares the line's UnitPrice with dSAPPrice according to the price-verification
        /// setting. An empty setting skips the check; the EDI setting keeps the EDI price with a
        /// warning; the SAP setting writes the SAP price into the line with a warning; the validate
        /// setting throws; any other value does nothing. Decimal equality is used, so 10.0 and
        /// 10.00 count as equal.
        /// </summary>
        private void CheckDocumentUpdatePrice(XmlNode xmlLine, decimal dSAPPrice) {
            string sFunc = "CheckDocumentUpdatePrice";
            LogMethodStarted(_sCLASS_NAME, sFunc);
          
            //Check the Price whether is consistent
            string sPriceVerification = _oConfigSettings.GetValue(FRAMEWORK_PARAM_PRICE_VERIFICATION, null);
            LogTrace("sPriceVerification:" + sPriceVerification);
            if (string.IsNullOrEmpty(sPriceVerification)) //NONE: Don't verification
            {
                LogTrace("sPriceVerification is empty");
                return;
            }
            
            // Parsed only once the setting is known to be non-empty; a line without the unit price
            // element throws here.
            var dEDIPrice = decimal.Parse(xmlLine[BSP_FIELD_UNIT_PRICE].InnerText);//EDI Price
            var sItemCode = xmlLine[BSP_FIELD_ITEM_CODE].InnerText; //ItemCode
            LogTrace("Check 0 SAP Price finished!");
            LogTrace("dSAPPrice:" + dSAPPrice.ToString());
            LogTrace("dEDIPrice:" + dEDIPrice.ToString());

            if (dSAPPrice != dEDIPrice) //SAP price is not same as EDI price
            {
                if (sPriceVerification == PRICE_EDI_PRICE)//EDI
                {
                    _WarningMessageList.Add(String.Format(MESSAGE_PRICE_DIFFERENCE, sItemCode, dEDIPrice, dSAPPrice) + MESSAGE_ASSIGN_EDI_PRICE);
                   
                }
                else if (sPriceVerification == PRICE_SAP_PRICE)//SAP
                {
                    CreateChildNode(xmlLine, BSP_FIELD_UNIT_PRICE, dSAPPrice.ToString());
                    _WarningMessageList.Add(String.Format(MESSAGE_PRICE_DIFFERENCE, sItemCode, dEDIPrice,dSAPPrice) + MESSAGE_ASSIGN_SAP_PRICE);
                    
                }
                else if (sPriceVerification == PRICE_VALIDATE) {
                    throw new Exception(String.Format(MESSAGE_PRICE_DIFFERENCE, sItemCode, dEDIPrice, dSAPPrice));
                }
            }
            LogMethodEnded(_sCLASS_NAME, sFunc);
           
        }
        
        /// <summary>
        /// Stores the first item for a line number unchanged. A later item on the same number must
        /// have the same item code, and only its integer Quantity is added to a clone of the stored
        /// node; its other children are not copied. A different code throws, with the line shown
        /// one-based, so LineNum "0" is reported as 1.
        /// </summary>
        private void MergeLineProcess(XmlNode item, Dictionary<string, XmlNode> dic, string LineNum)
        {
            if (!dic.ContainsKey(LineNum))
            {
                dic.Add(LineNum, item);
            }
            else
            {
                XmlNode exsitedItem = dic[LineNum].Clone();
                XmlNode newItem = item.Clone();
                var InitialItemCode = GetElementValue(exsitedItem, BSP_FIELD_ITEM_CODE, null);
                var MergeItemCode = GetElementValue(newItem, BSP_FIELD_ITEM_CODE, null);
                //同一行号不同产品
                if(InitialItemCode == MergeItemCode)
                {
                    var acture = TryParseXmlToInt(exsitedItem, "Quantity");
                    var mergeResult = TryParseXmlToInt(newItem, "Quantity");
                    exsitedItem.SelectNodes("Quantity").Item(0).InnerXml = (acture + mergeResult).ToString();
                    dic[LineNum] = exsitedItem;
                }
                else
                {
                    throw new Exception(string.Format(MESSAGE_ITEMMISMATCHWITHLINENUMBER, MergeItemCode, (Convert.ToInt32(LineNum) + 1).ToString()));
                }
            }
        }

        /// <summary>
        /// avoid types char -> xml -> int : char relizced a xml node -> "int.parse(char)" is error 
        /// </summary>
        /// <param name="currentItem"></param>
        /// <param name="tagName"></param>
        /// <returns></returns>
        private int TryParseXmlToInt(XmlNode currentItem, string tagName)
        { 
            // The first tagName child must exist: callers here add or check Quantity first,
            // because Item(0) would otherwise be null and this line would throw. Empty text counts
            // as 0.
            string acturexml = currentItem.SelectNodes(tagName).Item(0).InnerXml;
            if (string.IsNullOrEmpty(acturexml))
            {
                return 0;
            }
            int resut;
            // Only whole numbers pass: "3" gives 3, while "3.0" or "2.5" throw
            // MESSAGE_PARSE_NUMBER naming tagName.
            bool isInt = int.TryParse(acturexml, out resut);
            if (isInt)
            {
                return resut;
            }
            else
            {
                throw new Exception(string.Format(MESSAGE_PARSE_NUMBER, tagName));
            }
        }

        /// <summary>
        /// When duplicates are not allowed, collects every UCC element and every tracking element
        /// anywhere in the request. It throws for the first kind reported as duplicated, testing
        /// UCC first. When duplicates are allowed, nothing is checked.
        /// </summary>
        private void validateDuplicateUCCandTracking(XmlNode xmlRequest, bool bAllowDuplicateTrack)
        {
            String sFunc = "validateDuplicateUCCandTracking()";
            LogMethodStarted(_sCLASS_NAME, sFunc);
            
            //check duplicated track number
            if (!bAllowDuplicateTrack)
            {
                var xmlRequestUCC = xmlRequest.SelectNodes(string.Format("//{0}", BSP_FIELD_U_TRC_UCC)).Cast<XmlNode>().ToList();
                var xmlRequestTrack = xmlRequest.SelectNodes(string.Format("//{0}", BSP_FIELD_U_TRC_TRACK)).Cast<XmlNode>().ToList();
                if (xmlRequestUCC.Count > 0 && hasDuplicatedItem(xmlRequestUCC)) {
                    throw new Exception(MESSAGE_INVALID_UCC);
                }
                if (xmlRequestTrack.Count > 0 && hasDuplicatedTrackNum(xmlRequestTrack, false))
                {
                    throw new Exception(MESSAGE_INVALID_TRACK);
                }
            }
        }

        //Kitpath and topfather 查重
        private void hasDuplicatedItemForIP(XmlNode xmlRequest)
        {
            // Items with non-empty kitPath and topFather attributes are set aside; an item lacking
            // either attribute fails this XPath test and stays in the check.
            var kitItems = xmlRequest.SelectNodes("//Item[@kitPath!='' and @topFather != '']").Cast<XmlNode>().ToList<XmlNode>();
            var allItems = xmlRequest.SelectNodes("//Item").Cast<XmlNode>().ToList<XmlNode>();
            foreach (var kitItem in kitItems)
            {
                allItems.Remove(kitItem);
            }
            // Only the first Pack/U_TRC_UCC of each remaining item is compared; an item without
            // one contributes null.
            var newItemCodeArray = allItems.Select(xmlItem => xmlItem.SelectSingleNode("Pack/U_TRC_UCC")).ToList<XmlNode>();
            if (hasDuplicatedItem(newItemCodeArray))
            {
                throw new Exception(MESSAGE_INVALID_UCC);
            }
        }

        /// <summary>
        /// Applies the same rule as the tracking part of validateDuplicateUCCandTracking to the SOI
        /// tracking element, passing true to hasDuplicatedTrackNum.
        /// </summary>
        private void validateDuplicateTrackingSOI(XmlNode xmlRequest, bool bAllowDuplicateTrack)
        {
            if (!bAllowDuplicateTrack) {
                //check duplicated track number
                var xmlRequestTrack = xmlRequest.SelectNodes(string.Format("//{0}", BSP_FIELD_U_TRC_TRACK_SOI)).Cast<XmlNode>().ToList();
                if (xmlRequestTrack != null && xmlRequestTrack.Count > 0 && hasDuplicatedTrackNum(xmlRequestTrack, true))
                {
                    throw new Exception(MESSAGE_INVALID_TRACK);
                }
            }
        }

    }
}
