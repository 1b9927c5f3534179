using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using sapbobs = global::SAPbobsCOM;
using managed = global::SAPbobsCOM;
using System.Xml.Linq;
using Obdalia.Int.Platform.BSPPlugin;

namespace Obdalia.Int.Platform.BSPSAPB1
{
    public partial class BSPSAPB1 : Obdalia.Int.Platform.BSPPlugin.BSPBasePlugin
    {
        /// <summary>
        /// Recursive method to add nested kit components to the packages
        /// </summary>
        /// <param name="lstItems">Global item collection</param>
        /// <param name="lstLines">Details about item from PEN</param>
        /// <param name="xEachPkgDetail">Package details from PEN</param>
        /// <param name="sFatherItem"> Father xml node</param>
        /// <param name="dRatio">Calculated quantity</param>
        private void AddNestedComponentsToPackage(List<ItemDetail> lstItems, List<XElement> lstLines,
           XElement xEachPkgDetail, XElement sFatherItem, decimal dRatio)
        {
            // Get all the details of the nested components for the father item
            List<XElement> lstFatherQueryResults = lstLines.Where(component => component.Attribute("fatherTop").Value.Equals(sFatherItem.Attribute("fatherTop").Value ) &&
                component.Attribute("fatherDirect").Value.Equals(sFatherItem.Element(BSP_FIELD_ITEM_CODE).Value) &&
                int.Parse(component.Attribute("kitDeepLevel").Value) == (int.Parse(sFatherItem.Attribute("kitDeepLevel").Value) + 1)).ToList();

            // Add the component details to Package Detail
            if (lstFatherQueryResults.Any())
            {
                decimal Qty = Convert.ToDecimal(xEachPkgDetail.Element("Quantity").Value);
                foreach (XElement xEachFatherLine in lstFatherQueryResults)
                {
                    // The shared package element's item code is overwritten with each component's
                    // code before the row is built, so the new ItemDetail carries the component
                    // code; after the loop the element keeps the code of the last component
                    // visited.
                    xEachPkgDetail.Element(BSP_FIELD_ITEM_CODE).Value = xEachFatherLine.Element(BSP_FIELD_ITEM_CODE).Value;
                    ItemDetail itemDetail = new ItemDetail(xEachPkgDetail, xEachFatherLine);
                    // The component quantity is the line quantity scaled by the father's packed
                    // share, e.g. ratio 0.4 and component quantity 5 give 2, rounded to six
                    // decimals.
                    decimal checkQty = dRatio * Convert.ToDecimal(xEachFatherLine.Element("Quantity").Value);
                    itemDetail.Quantity = Math.Round(checkQty, 6).ToString();
                    lstItems.Add(itemDetail);
                    // Recursion goes only into components whose tree type is neither "I" nor "N";
                    // the next call looks for lines one kitDeepLevel deeper with the same
                    // fatherTop and fatherDirect equal to this component's code, so it stops when
                    // no deeper lines exist. The same ratio is passed down unchanged.
                    if (!xEachFatherLine.Element(BSP_FIELD_TREE_TYPE).Value.Equals("I") && !xEachFatherLine.Element(BSP_FIELD_TREE_TYPE).Value.Equals("N"))
                    {
                        AddNestedComponentsToPackage(lstItems, lstLines, xEachPkgDetail, xEachFatherLine, dRatio);
                    }
                }
            }
        }

        /// <summary>
        /// Method to get the Item Details list
        /// </summary>
        /// <param name="lstLines">Details about item from PEN</param>
        /// <param name="lstPackageDetail">Package details from PEN</param>
        /// <param name="xBom">Bill of Materials from PEN</param>
        /// <param name="txnHeader">Transaction Header Details</param>
        /// <returns>List of ItemDetail objects matched between product tree and package detail</returns>
        private List<ItemDetail> GetItemDetailList(List<XElement> lstLines, List<XElement> lstPackageDetail, XElement xBom, TxnHeader txnHeader)
        {
            string sMethodName = "GetItemDetailList()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);
            List<ItemDetail> lstItems = new List<ItemDetail>();
            List<ComponentPackDetial> lstComponentpackDetail = null;

            // lstComponentpackDetail becomes non-null only when a father flag is set, components
            // are excluded, the ASN type is SOIP or SOPI and father lines were found; being
            // non-null is what makes the removal step record ComponentPackDetial entries and what
            // enables the father copies at the end.
            if (txnHeader.bAddBOMPackagestoFather || txnHeader.bAddBOMPackagestoFatherForSalesKit)
            {
                if (!txnHeader.IncludeComponents)
                {
                    if (txnHeader.AsnType.Equals(TRANSACTION_ADVANCE_SHIP_NOTICE_SOIP) ||
                        txnHeader.AsnType.Equals(TRANSACTION_ADVANCE_SHIP_NOTICE_SOPI))
                    {
                        // This runs before the component removal so that the "UnPacked" rows it
                        // adds for fathers are in lstPackageDetail when
                        // DeleteComponentsFromPackageDetial reads father quantities from it.
                        if (AddUnPackedTemplateFatherDetail(lstLines, lstPackageDetail, txnHeader))
                        {
                            lstComponentpackDetail = new List<ComponentPackDetial>();
                        }
                    }
                }
            }

            if (!txnHeader.IncludeComponents)
            {
                //Find related package details that are linked to the bill of material with component ischeckmark
                if (xBom != null)
                {
                    // Component quantities covered by a father are taken out of the package
                    // details here, so the matching loop below does not also place them as
                    // stand-alone rows.
                    DeleteComponentsFromPackageDetial(xBom, lstPackageDetail, lstComponentpackDetail);
                }
            }

            // Use Quantity and Pkg details when Package Details are available
            if (lstPackageDetail.Any() && txnHeader.AsnType != TRANSACTION_ADVANCE_SHIP_NOTICE_SOI)
            {
                // Each package row draws its quantity from matching lines in list order, and lines
                // are reduced or removed as they are used, so later package rows only see what
                // earlier ones left.
                foreach (XElement xEachPkgDetail in lstPackageDetail)
                {
                    string sItemCode = xEachPkgDetail.Element(BSP_FIELD_ITEM_CODE).Value;
                    string sPkgNum = xEachPkgDetail.Element(BSP_FIELD_PACKAGE_NUM).Value;

                    decimal dPkgQuantityToAdd = decimal.Parse(xEachPkgDetail.Element("Quantity").Value);

                    // Candidate lines share the item code, have FatherType neither "P" nor "A" and
                    // carry no hiddenItem attribute; components under a "P" or "A" father are
                    // therefore never matched here and reach packages only through
                    // AddNestedComponentsToPackage.
                    XElement[] matchingItems = lstLines.Where(line => line.Element(BSP_FIELD_ITEM_CODE).Value == sItemCode && line.Element("FatherType").Value != "P" 
                    && line.Element("FatherType").Value != "A" && line.Attribute("hiddenItem") == null).ToArray();

                    if (matchingItems.Count() != 0)
                    {
                        foreach (XElement xEachLine in matchingItems)
                        {
                            // The package's quantity is fully placed, so no further lines are
                            // consumed for it.
                            if (dPkgQuantityToAdd == decimal.Zero)
                                break;

                            ItemDetail itemDetail = new ItemDetail(xEachPkgDetail, xEachLine);
                            lstItems.Add(itemDetail);
                            decimal dQuantityToAdd = 0;
                            string sQuantityOfLine = xEachLine.Element("Quantity").Value;
                            // OrigalQty keeps the line's quantity from before any package used it,
                            // so every later package computes its ratio against the full line
                            // quantity rather than the remainder.
                            if (xEachLine.Attribute("OrigalQty") == null)
                            {
                                xEachLine.SetAttributeValue("OrigalQty", sQuantityOfLine);
                            }
                            decimal lineQuantity = Decimal.Parse(sQuantityOfLine);
                            // For example, a line of 10 and a package of 4 leave the line at 6 and
                            // the package done; a line of 3 and a package of 4 use up the line and
                            // carry 1 to the next matching line.
                            if (lineQuantity >= dPkgQuantityToAdd)
                            {
                                lineQuantity = lineQuantity - dPkgQuantityToAdd;
                                dQuantityToAdd = dPkgQuantityToAdd;
                                dPkgQuantityToAdd = decimal.Zero;
                            }
                            else
                            {
                                dQuantityToAdd = lineQuantity;
                                lineQuantity = decimal.Zero;
                                dPkgQuantityToAdd = dPkgQuantityToAdd - dQuantityToAdd;
                            }

                            if (lineQuantity == decimal.Zero)
                            {
                                // matchingItems is an array built before this loop, so removing
                                // from lstLines does not disturb it; later package rows simply no
                                // longer find the used-up line.
                                lstLines.Remove(xEachLine);
                            }
                            else
                            {
                                xEachLine.Element("Quantity").Value = lineQuantity.ToString();
                            }
                            itemDetail.Quantity = dQuantityToAdd.ToString();
                            // The share of the original line placed in this package, e.g. 4 of an
                            // OrigalQty of 10 gives 0.4, used to scale nested component
                            // quantities.
                            decimal checkforQuntiyRatio = dQuantityToAdd / decimal.Parse(xEachLine.Attribute("OrigalQty").Value);

                            //Add components to the package when the check mark is true
                            if (txnHeader.IncludeComponents)
                            {
                                if (itemDetail.TreeType == "P" || itemDetail.TreeType == "A")
                                {
                                    AddNestedComponentsToPackage(lstItems, lstLines, xEachPkgDetail, xEachLine, checkforQuntiyRatio);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Without package rows, or for the SOI type, every remaining line becomes one row
                // with no package element.
                foreach (XElement xEachLine in lstLines)
                {
                    ItemDetail itemDetail = new ItemDetail(null, xEachLine);
                    lstItems.Add(itemDetail);
                }
            }


            // Entries exist only if the removal step recorded component quantities into the list
            // created above.
            if (lstComponentpackDetail != null && lstComponentpackDetail.Count > 0)
            {
               
                AssignLineNumForCompPackDetail(lstItems, lstComponentpackDetail, xBom, txnHeader.AsnType.Equals(TRANSACTION_ADVANCE_SHIP_NOTICE_SOPI), lstPackageDetail,txnHeader.bAddBOMPackagestoFatherForSalesKit);
            }

            LogMethodEnded(_sCLASS_NAME, sMethodName);
            // OrderBy is stable, so father copies appended at the end stay after the rows that
            // share their LineNum.
            return lstItems.OrderBy(x => x.LineNum).ToList();
        }
        /// <summary>
        /// Method to Add the detail:UnPacked when father does not contain packase detials
        /// </summary>
        /// <param name="lstLines">Details about item from PEN</param>
        /// <param name="lstPackageDetail">Package details from PEN</param>
        /// <param name="txnHeader">Transaction Header Details</param>
        /// <returns>True when father lines of the selected tree types were found</returns>
        private bool AddUnPackedTemplateFatherDetail(List<XElement> lstLines, List<XElement> lstPackageDetail, TxnHeader txnHeader)
        {
            string sMethodName = "AddUnPackedTemplateFatherDetail()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);
            bool bAddBOMPackagesForFather = false;
            IEnumerable<XElement> lstItemNotInPackageDetail;
            // Only "T" fathers when just the template flag is set, only "S" fathers when just the
            // sales-kit flag is set, and both types otherwise.
            if (txnHeader.bAddBOMPackagestoFather == true && txnHeader.bAddBOMPackagestoFatherForSalesKit == false)
            {                
                 lstItemNotInPackageDetail = lstLines.Where(
                                line => line.Element(BSP_FIELD_TREE_TYPE).Value.Equals("T"));
            }
            else if (txnHeader.bAddBOMPackagestoFather == false && txnHeader.bAddBOMPackagestoFatherForSalesKit == true)
            {
                
               lstItemNotInPackageDetail = lstLines.Where(
                              line => line.Element(BSP_FIELD_TREE_TYPE).Value.Equals("S"));
            }
            else
            {
                lstItemNotInPackageDetail = lstLines.Where(
                            line => line.Element(BSP_FIELD_TREE_TYPE).Value.Equals("T")|| line.Element(BSP_FIELD_TREE_TYPE).Value.Equals("S"));
            }

            // The result is true whenever a father line of the chosen types exists, even if every
            // one of them already has package rows.
            if (lstItemNotInPackageDetail.Count() > 0)
                bAddBOMPackagesForFather = true;

            foreach (var item in lstItemNotInPackageDetail)
            {
                // Fathers already present in the package details by item code get no extra row.
                var itemExists = lstPackageDetail.Where(pd => pd.Element(BSP_FIELD_ITEM_CODE).Value.Equals(item.Element(BSP_FIELD_ITEM_CODE).Value)).FirstOrDefault();
                if (itemExists == null)
                {
                    // The new row has the same element names as a package-detail row, with package
                    // number "UnPacked" and the father line's whole quantity, and is added to the
                    // caller's list.
                    XElement xPackageDetail = new XElement("row");
                    xPackageDetail.Add(new XElement(BSP_FIELD_DOC_ENTRY, item.Element(BSP_FIELD_DOC_ENTRY)));
                    xPackageDetail.Add(new XElement(BSP_FIELD_PACKAGE_NUM, "UnPacked"));
                    xPackageDetail.Add(new XElement(BSP_FIELD_ITEM_CODE, item.Element(BSP_FIELD_ITEM_CODE).Value));
                    xPackageDetail.Add(new XElement("Quantity", item.Element("Quantity").Value));
                    lstPackageDetail.Add(xPackageDetail);
                }

            }
            LogMethodEnded(_sCLASS_NAME, sMethodName);
            return bAddBOMPackagesForFather;

        }

        /// <summary>
        /// Method to Delete Components From Package Detial
        /// </summary>
        /// <param name="xBom">Product Tree Details</param>
        /// <param name="lstPackageDetail">Package Details</param>
        /// <returns>void</returns>
        private void DeleteComponentsFromPackageDetial(XElement xBom, List<XElement> lstPackageDetail, List<ComponentPackDetial> lstCompPackDetail)
        {
            string sMethodName = "DeleteComponentsFromPackageDetial()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);

            if (xBom != null)
            {
                foreach (XElement Component in xBom.Elements())
                {
                    {
                        string sFather = Component.Element(BSP_FIELD_FATHER).Value;
                        string strTreeType = Component.Element(BSP_FIELD_TREE_TYPE).Value;
                        // BOM rows with an empty father are skipped; for the rest, the father
                        // quantity comes from the first package row with the father's code, and is
                        // zero if there is none.
                        if (!string.IsNullOrEmpty(sFather))
                        {
                            //check father exists..Get Quantity of Father from Package Details
                            decimal quantity = lstPackageDetail.Where(item => item.Element(BSP_FIELD_ITEM_CODE).Value == sFather).Select(item => decimal.Parse(item.Element("Quantity").Value)).FirstOrDefault();
                            // fcomp is the component-per-father ratio taken from two quantity
                            // elements of the BOM row; a zero divisor throws. For example, 2 per 1
                            // with a father quantity of 3 gives 6 to remove.
                            decimal fcomp = Convert.ToDecimal(Component.Element("Quantity").Value) / Convert.ToDecimal(Component.Element("Qauntity").Value);
                            decimal iRemainder = quantity * fcomp;

                            // ToList takes a copy, so removing rows from lstPackageDetail inside
                            // the loop does not break the enumeration.
                            foreach (XElement pkgDetail in lstPackageDetail.Where(x => x.Element(BSP_FIELD_ITEM_CODE).Value.Equals(Component.Element("Code").Value)).ToList())
                            {
                                if (iRemainder == decimal.Zero)
                                    break;
                                decimal pqty = Convert.ToDecimal(pkgDetail.Element("Quantity").Value);
                                decimal pqty1 = 0;
                                // For example, 6 to remove against package rows of 4 then 5: the
                                // first row is removed leaving 2 to remove, the second is reduced
                                // to 3 and the remainder becomes zero.
                                if (pqty >= iRemainder)
                                {
                                    pqty1 = pqty - iRemainder;
                                    iRemainder = 0;
                                }
                                else
                                {
                                    iRemainder = iRemainder - pqty;
                                    pqty1 = 0;
                                }
                                if (pqty1 > 0)
                                {
                                    pkgDetail.Element("Quantity").Value = Math.Round(pqty1, 6).ToString();
                                }
                                else
                                {
                                    // The removed element is still read below for its package
                                    // number; removing it from the list leaves the element itself
                                    // intact.
                                    lstPackageDetail.Remove(pkgDetail);
                                }

                                if (lstCompPackDetail != null)
                                { 
                                    ComponentPackDetial compPackDetail = new ComponentPackDetial();
                                    compPackDetail.fatherCode = sFather;
                                    compPackDetail.dComponentRatio = fcomp;
                                    // pqty - pqty1 is the amount taken from this package, 4 then 2
                                    // in the example above.
                                    compPackDetail.dcomponentQty = pqty - pqty1;
                                    compPackDetail.fatherTreeType = strTreeType;
                                    compPackDetail.packNum = pkgDetail.Element(BSP_FIELD_PACKAGE_NUM).Value;
                                    compPackDetail.componentCode = pkgDetail.Element(BSP_FIELD_ITEM_CODE).Value;
                                    lstCompPackDetail.Add(compPackDetail);
                                }
                            }
                        }
                    }
                }
            }
            LogMethodEnded(_sCLASS_NAME, sMethodName);
        }

        /// <summary>
        /// Method to Assign LineNum For Comp Pack Detail
        /// </summary>
        /// <param name="lstItems">Item Details List</param>
        /// <param name="lstCompPackDetail">Component Package Details</param>
        /// <param name="xBom">Product Tree Details</param>
        /// <param name="isSOPI">Transaction Type</param>
        /// <param name="lstPackageDetail">Package Details</param>
        /// <returns>void</returns> 
        private void AssignLineNumForCompPackDetail(List<ItemDetail> lstItems, List<ComponentPackDetial> lstCompPackDetail, XElement xBom,
            bool isSOPI, List<XElement> lstPackageDetail,bool bAddBOMPackagestoFatherForSalesKit)
        {
            string sMethodName = "AssignLineNumForCompPackDetail()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);
            if (xBom != null)
            {
                List<ItemDetail> lstComponentItems = new List<ItemDetail>();

                // Father copies are gathered in a separate list and appended after the loop, since
                // lstItems cannot be changed while it is being enumerated.
                foreach (ItemDetail fitem in lstItems)
                {
                    if (fitem.TreeType.Equals("T") || fitem.TreeType.Equals("S"))
                    {
                        IEnumerable<XElement> components = xBom.Elements().Where(c => c.Element(BSP_FIELD_FATHER).Value.Equals(fitem.ItemCode));
                        List<string> lstExistingPackageNum = new List<string>();
                        foreach (XElement component in components)
                        {
                            string cc = component.Element("Code").Value;
                            // The needed component quantity is the BOM quantity times the father
                            // row's quantity, e.g. 2 × 3 = 6.
                            decimal dcomponentQty = decimal.Parse(component.Element("Quantity").Value) * decimal.Parse(fitem.Quantity);
                            
                            // Pack details of this component are consumed in list order; each one
                            // still non-zero when visited records its package while quantity is
                            // still needed.
                            foreach (ComponentPackDetial comppackDetail in lstCompPackDetail)
                            {
                                if (comppackDetail.dcomponentQty != decimal.Zero && dcomponentQty != decimal.Zero && comppackDetail.componentCode == cc)
                                {
                                    // dcomponentQty on each ComponentPackDetial is reduced as it
                                    // is used, so when several fathers share a component, later
                                    // fathers only get what earlier ones left.
                                    if (comppackDetail.dcomponentQty >= dcomponentQty)
                                    {
                                        comppackDetail.dcomponentQty = comppackDetail.dcomponentQty - dcomponentQty;
                                        dcomponentQty = 0;
                                    }
                                    else
                                    {
                                        dcomponentQty = dcomponentQty - comppackDetail.dcomponentQty;
                                        comppackDetail.dcomponentQty = decimal.Zero;
                                    }
                                    // The package is recorded even when it covers only part of the
                                    // need.
                                    lstExistingPackageNum.Add(comppackDetail.packNum);
                                }

                            }                        
                        }

                        // One father copy is made per distinct package its components were drawn
                        // from.
                        foreach (string packNum in lstExistingPackageNum.Distinct())
                        {
                            bool bAllreadyExists = false;
                            ItemDetail copyfItem = fitem.Clone();
                            copyfItem.PackageNum = packNum;
                            // Checks whether the package details already list this father in that
                            // package.
                            List<XElement> lstXelementres = lstPackageDetail.Where(e => e.Element(BSP_FIELD_PACKAGE_NUM) != null && e.Element(BSP_FIELD_PACKAGE_NUM).Value == packNum).ToList();
                            if(lstXelementres!=null)
                            foreach( XElement xElement in lstXelementres)
                            {
                                if (xElement.Element(BSP_FIELD_ITEM_CODE).Value== fitem.ItemCode)
                                {
                                    bAllreadyExists = true;
                                    break;
                                }
                            }

                            // For SOPI the copy keeps the father's quantity; for other types it
                            // carries "0".
                            if (isSOPI)
                            {
                                copyfItem.Quantity = fitem.Quantity;

                            }
                            else
                            {
                                copyfItem.Quantity = "0";
                            }

                            // With the sales-kit flag the copy is added only when the father is
                            // not already listed in that package; without the flag it is always
                            // added.
                            if ((bAddBOMPackagestoFatherForSalesKit == true && bAllreadyExists == false) 
                                || bAddBOMPackagestoFatherForSalesKit == false)
                            lstComponentItems.Add(copyfItem);
                        }

                    }

                }

                //Adding the extra father details at the end of the lstItems
                lstItems.AddRange(lstComponentItems);

            }
            LogMethodEnded(_sCLASS_NAME, sMethodName);
        }
        /// <summary>
        /// Method to format the Standard packages
        /// </summary>
        /// <param name="asnOrder">ASN order whose packages are formatted</param>
        /// <param name="bIncludeComponents">CheckMark status-TreeTypes-Sales-Kit</param>
        /// <returns>void</returns>
        private void  FormatStandardpackages(ASNOrder asnOrder, bool bIncludeComponents)
        {
            string sMethodName = "FormatStandardpackages()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);
            // The codes are taken before any merging, so removing rows below does not change which
            // codes are visited.
            List<string> lstItemCodes = asnOrder.lstItemDetails.Select(item => item.ItemCode).Distinct().ToList();

            //check the father does not contains package detail
            CheckKitItemStructure(asnOrder.lstItemDetails, bIncludeComponents);
            foreach (string Code in lstItemCodes)
            {
                ItemDetail itemDetail = null;
                // ToList takes a copy so merged rows can be removed from lstItemDetails inside
                // this loop. For example, rows of item X with 2 in P1 and 3 in P2 become one row
                // holding both packages.
                foreach (ItemDetail asnDetail in asnOrder.lstItemDetails.Where(item => item.ItemCode == Code).ToList())
                {

                    // Only the first package of each row is used.
                    if (asnDetail.lstPackages.Any())
                    {
                        // A copy, so that setting its quantity leaves the package that the other
                        // items packed in it share untouched.
                        Package package = new Package(asnDetail.lstPackages[0]);
                        package.Quantity = asnDetail.Quantity;
                        // The first row with packages for this item code is kept; later rows are
                        // merged into it by the branch below.
                        if (itemDetail == null)
                        {
                            itemDetail = asnDetail;
                            // The kept row's packages are cleared after its own first package was
                            // copied above, so that copy is added back at the end of this block.
                            itemDetail.lstPackages.Clear();
                        }
                        else
                        {
                            // Merged rows leave the order; their package copy and their lots move
                            // onto the kept row.
                            asnOrder.lstItemDetails.Remove(asnDetail);
                            if (asnDetail.lstLots.Any())
                            {
                                itemDetail.lstLots.AddRange(asnDetail.lstLots);
                            }
                        }
                        itemDetail.lstPackages.Add(package);
                    }
                    if (itemDetail != null)
                    {
                        // Once a kept row exists it is recalculated after each row for this code
                        // and loses its single package number, since it may now span several
                        // packages.
                        itemDetail.CalculateTotalQty();
                        itemDetail.PackageNum = String.Empty;
                    }
                }

            }
            LogMethodEnded(_sCLASS_NAME, sMethodName);
        }
        /// <summary>
        /// Method to Check Kit Item Structure
        /// </summary>
        /// <param name="lstItems">Transaction Items Details List</param>
        /// <param name="includeComponents">Check mark flag</param>
        /// <returns>void</returns>
        private void CheckKitItemStructure(List<ItemDetail> lstItems, bool includeComponents)
        {
            managed::ProductTrees checkingPt = null;
            checkingPt = (managed::ProductTrees)_oCompany.GetBusinessObject(sapbobs.BoObjectTypes.oProductTrees);

            //Getting ProductTree TreeTypes object
            List<ItemDetail> lstKits = new List<ItemDetail>();
            // GetByKey loads each item's tree into checkingPt as a side effect, and TreeType is
            // read from that loaded tree; only items with a sales or template tree are kept.
            List<ItemDetail> lstkitsupdated = lstItems.Where(item => checkingPt.GetByKey(item.ItemCode)
                    && (checkingPt.TreeType == sapbobs.BoItemTreeTypes.iSalesTree
                    || checkingPt.TreeType == sapbobs.BoItemTreeTypes.iTemplateTree)).ToList();

            if (lstkitsupdated.Count() > 0)
            {
                foreach (ItemDetail titem in lstkitsupdated)
                {
                    // The tree is loaded again for each kit because the query above left
                    // checkingPt on whichever item it checked last, and
                    // PopulateFartherForComponent reads the tree currently loaded.
                    bool selected = checkingPt.GetByKey(titem.ItemCode);
                    // The whole item list is passed, so any row whose code is a component of this
                    // tree can get this father.
                    PopulateFartherForComponent(checkingPt, lstItems, includeComponents);
                   
                }
            }
            checkingPt = null;
        }

        /// <summary>
        /// Method to display PopulateFartherForComponent
        /// </summary>
        /// <param name="checkingPt">Product Tree Object</param>
        /// <param name="lstItems">Transaction Items Detail List</param>
        /// <returns>void</returns>
        private void PopulateFartherForComponent(managed::ProductTrees checkingPt, List<ItemDetail> lstItems, bool includeComponents)
        {

            // Each tree line is selected with SetCurrentLine before its ItemCode and Quantity are
            // read.
            managed::ProductTrees_Lines pTreeLines1 = checkingPt.Items; //The lines collection of the product tree
            for (int i = 0; i < pTreeLines1.Count; i++)
            {
                pTreeLines1.SetCurrentLine(i);
                if ((checkingPt.TreeType == sapbobs.BoItemTreeTypes.iSalesTree) || (checkingPt.TreeType == sapbobs.BoItemTreeTypes.iTemplateTree))
                {
                    // Template trees are always processed; sales trees only when components are
                    // included.
                    if (checkingPt.TreeType != sapbobs.BoItemTreeTypes.iSalesTree || includeComponents == true)
                    {
                        float iSumComponentQty = 0.0f;
                        foreach (ItemDetail pitem in lstItems)
                        {
                            if (pitem.ItemCode == pTreeLines1.ItemCode)
                            {
                                iSumComponentQty += float.Parse(pitem.Quantity);
                                // A running sum over all rows with the component code decides the
                                // father: with tree line quantity 2 and tree quantity 1, rows of
                                // 1, 1 and 1 give sums 1, 2 and 3, so only the first two get this
                                // father; with non-negative quantities no row after the limit is
                                // assigned.
                                if (iSumComponentQty <= (pTreeLines1.Quantity * checkingPt.Quantity))
                                {
                                    pitem.Father = checkingPt.TreeCode;
                                    pitem.FatherType = GetTreeTypeforFather(checkingPt.TreeType, false);
                                }
                            }
                        }

                    }

                }
            }
        }

        /// <summary>
        /// For each first-loop object, collects the second-loop objects whose package-number
        /// property has the same string value and sets that list on the property named sProperty;
        /// then sets the order's property sAsnProperty to the first list. Missing properties or
        /// null values throw.
        /// </summary>
        private void BuildLoopNode<T1,T2>(string sProperty,string sAsnProperty, ASNOrder asnOrder,List<T1> lstFirstLoop,List<T2> lstSecondLoop = null)
        {
            // With no second list, only the order property is set.
            if (lstSecondLoop != null)
            {
                foreach (T1 firstLoop in lstFirstLoop)
                {
                    PropertyInfo property = firstLoop.GetType().GetProperty(sProperty);
                    string sPackNum = firstLoop.GetType().GetProperty(BSP_FIELD_PACKAGE_NUM).GetValue(firstLoop,null).ToString();
                    List<T2> lstSecondLoopRes = new List<T2>();
                    foreach (T2 SecondLoop in lstSecondLoop)
                    {
                        PropertyInfo propertySecond = SecondLoop.GetType().GetProperty(BSP_FIELD_PACKAGE_NUM);
                        if (sPackNum == propertySecond.GetValue(SecondLoop, null).ToString())
                        {
                            lstSecondLoopRes.Add(SecondLoop);
                        }
                    }
                    property.SetValue(firstLoop,lstSecondLoopRes, null);
                }
            }

            asnOrder.GetType().GetProperty(sAsnProperty).SetValue(asnOrder, lstFirstLoop, null);
        }

        private void BuildImportAsnItemLot(ItemDetail itemDetail, List<XElement> lstItemLot)
        {
            // Rows whose father type is "P" get no lots.
            if (itemDetail.FatherType == "P")
            {
                return;
            }

            int iItemLotQuantity;
            //this will regulate Lot.Quantity and assign all Lot.Quantity to sum(itemDetail.Quantity)
            int quantityGap = (int)Convert.ToDecimal(itemDetail.Quantity);
            int nResult = 0;
            //iterate over all records
            foreach (XElement xItemLot in lstItemLot)
            {
                // Each lot copies every child element of its XML row through ManuallySetMember and
                // is added to the item before its quantity is settled.
                Lot lot = new Lot();                

                //copy properties value
                foreach (XElement column in xItemLot.Elements())
                { 
                    string Name = column.Name.ToString();                    
                    lot.ManuallySetMember(column.Name.ToString(), column.Value.ToString(), true);
                }

                //collect this element and index item is middleware only                        
                itemDetail.lstLots.Add(lot);

                //execute the hard work                
                iItemLotQuantity = Math.Abs(Convert.ToInt32(xItemLot.Element(BSP_FIELD_LOT_QUANTITY).Value));

                // For example, item quantity 5 and lots of 3 and 4: the first lot gets 3 and its
                // XML quantity is set to 0, leaving 2; the second gets 2, its XML quantity becomes
                // 2 and processing stops.
                nResult = quantityGap - iItemLotQuantity;

                //1st case: gap > 0
                if (nResult > 0)
                {
                    // Remaining quantity exceeds this lot, so the lot is used up in full and its
                    // XML quantity is zeroed, so a later call with the same list sees only what is
                    // left.
                    lot.Quantity = iItemLotQuantity.ToString();
                    lot.ManuallySetMember(BSP_FIELD_LOT_QUANTITY, iItemLotQuantity.ToString(), false);
                    quantityGap = quantityGap - iItemLotQuantity;
                    //zero this Lot Quantity because all number now is collected
                    xItemLot.Element(BSP_FIELD_LOT_QUANTITY).Value = "0";
                }
                else//2nd case: gap <= 0
                {
                    // The lot covers the rest, including an exact match; its XML quantity keeps
                    // the unused part and no further lots are added.
                    lot.Quantity = quantityGap.ToString();
                    lot.ManuallySetMember(BSP_FIELD_LOT_QUANTITY, quantityGap.ToString(), false);
                    xItemLot.Element(BSP_FIELD_LOT_QUANTITY).Value = (-nResult).ToString();

                    //stop processing the remaining lots
                    return;
                }
            }
        }

        private void WriteDocWarningMessage(List<string> WarningMessageList, string sTransactionType, string sTransactionKey, string sTransactionID)
        {
            string sMethodName = "WriteDocWarningMessage()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);
            if (WarningMessageList.Count > 0)
            {
                foreach (string sWarningMessage in WarningMessageList)
                {
                    // Each message becomes a Warning status in export mode tied to the given
                    // transaction type, key and ID.
                    _ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Warning, sWarningMessage, TransactionMode.Export, sTransactionType, sTransactionKey, sTransactionID));
                }
                // The caller's list is emptied so the same messages are not written again on a
                // later call.
                WarningMessageList.Clear();
            }
            LogMethodEnded(_sCLASS_NAME, sMethodName);
        }

      

    }
}
