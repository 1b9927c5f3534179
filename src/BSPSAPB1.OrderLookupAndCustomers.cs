/*
 * Reconciles incoming purchase-order change lines against the lines already on an SAP Business One
 * sales order, finds the open sales order for a PO number, copies a kit parent's warehouse to its
 * component lines, and creates or updates the customer named in an order request.
 * PurchaseOrderChangeLineValidation and MarkPurchaseOrderLineStatus compare incoming items against
 * a table with the columns GetLineNums selects, matching on item code and, when present, the
 * U_TRC_LNum line reference. CreateCustomer reads partner-level settings into shared fields, which
 * ValidateCustomerByCriteria, GenerateCustomerNameByCriteria and CreateOrUpdateCustomer read, then
 * rewrites the request's CardCode values with the resulting customer code. Failures are raised as
 * exceptions; CreateCustomer and CreateSAPCustomer also log them and add an error ResponseStatus
 * before rethrowing.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using SAPbobsCOM;
using Obdalia.Int.Platform.BSPPlugin;

#endregion Using Directives

namespace Obdalia.Int.Platform.BSPSAPB1
{
    public partial class BSPSAPB1 : BSPBasePlugin
    {
        #region Outbound

        #region PO Order

        /// <summary>
        /// Sorts the incoming items into keep, insert and delete groups against the existing order
        /// lines and marks each item with the CONST_XMLATTR_ISEXISTED attribute and, in delete
        /// mode, CONST_XMLATTR_CANBEREPLACED. Insert and delete keys are the item code, or "code -
        /// line ref" when U_TRC_LNum is set (A100 with ref 3 gives "A100 - 3"); keep keys are the
        /// SAP LineNum of the matched line. Only keep and insert are returned; the delete group
        /// only feeds unit-price processing.
        /// </summary>
        private Dictionary<string, XmlNode> MarkPurchaseOrderLineStatus(XmlNode xmlHeader, List<XmlNode> xmlItems, DataTable dtExistedLines,
            string sDocumentType, Boolean bPriceVerificationParterSetting, Boolean bAllowDelete, Boolean bBlockAdd)
        {
            string sCallSource = "MarkPurchaseOrderLineStatus()";
            LogMethodStarted(_sCLASS_NAME, sCallSource);
            // Keep holds items matched to an SAP line in standard mode, insert holds items to add
            // (and in delete mode every replaceable item), delete holds positive-quantity items
            // with no exact SAP match in delete mode.
            Dictionary<string, XmlNode> dictionaryInsert = new Dictionary<string, XmlNode>();
            Dictionary<string, XmlNode> dictionaryKeep = new Dictionary<string, XmlNode>();
            Dictionary<string, XmlNode> dictionaryDelete = new Dictionary<string, XmlNode>();

            foreach (XmlNode item in xmlItems)
            {
                string sItemCode = CheckNullNode(item.SelectSingleNode(BSP_FIELD_ITEM_CODE), BSP_FIELD_ITEM_CODE);
                string sItemQty = CheckNullNode(item.SelectSingleNode("Quantity"), "Quantity");
                // Empty when the item carries no line reference; that decides whether lookups and
                // keys use the item code alone or the code plus the reference.
                string tri = GetElementValue(item, BSP_FIELD_U_TRC_LNUM, "");
                // Checked for presence only; the price value is not read here.
                CheckNullNode(item.SelectSingleNode(BSP_FIELD_UNIT_PRICE), BSP_FIELD_UNIT_PRICE);

                // Delete mode: only items with a positive quantity are grouped; zero or negative
                // quantities join no dictionary and only reach the Quantity check at the end of
                // the loop.
                if (bAllowDelete)
                {
                    if (Decimal.Parse(sItemQty) > 0)       // The quantity is not zero, the item is not deleted
                    {
                        item.Attributes.SetNamedItem(CreateAtt(item, CONST_XMLATTR_ISEXISTED, "False"));
                        // This test ignores U_TRC_LNum, so any SAP line with the same code makes
                        // the item replaceable. Example: SAP has A100 ref 1, incoming A100 ref 2
                        // qty 5 gives insert "A100 - 2", and since the exact lookup below finds
                        // nothing, also delete "A100 - 2".
                        if (dtExistedLines.AsEnumerable().Where(l => l.Field<String>(BSP_FIELD_ITEM_CODE) == item[BSP_FIELD_ITEM_CODE].InnerText).Count() >= 1)
                        {
                            item.Attributes.SetNamedItem(CreateAtt(item, CONST_XMLATTR_CANBEREPLACED, "True"));
                            if (!string.IsNullOrEmpty(tri))
                            {
                                MergeLineProcess(item, dictionaryInsert, item[BSP_FIELD_ITEM_CODE].InnerText + " - " + item[BSP_FIELD_U_TRC_LNUM].InnerText);
                            }
                            else
                            {
                                MergeLineProcess(item, dictionaryInsert, item[BSP_FIELD_ITEM_CODE].InnerText);
                            }
                        }
                        else
                        {
                            item.Attributes.SetNamedItem(CreateAtt(item, CONST_XMLATTR_CANBEREPLACED, "False"));
                            // With bBlockAdd set, an item whose code is not on the order joins no
                            // insert entry here, though it still lands in dictionaryDelete below
                            // because no SAP line matches it.
                            if (!bBlockAdd)
                            {
                                if (!string.IsNullOrEmpty(tri))
                                {
                                    MergeLineProcess(item, dictionaryInsert, item[BSP_FIELD_ITEM_CODE].InnerText+ " - " + item[BSP_FIELD_U_TRC_LNUM].InnerText);
                                }
                                else
                                {
                                    MergeLineProcess(item, dictionaryInsert, item[BSP_FIELD_ITEM_CODE].InnerText);
                                }
                            }
                        }
                        DataRow drExistedLine = null;
                        if (!string.IsNullOrEmpty(tri))
                        {
                            drExistedLine = dtExistedLines.AsEnumerable().Where(l => l.Field<String>(BSP_FIELD_ITEM_CODE) == item[BSP_FIELD_ITEM_CODE].InnerText && l.Field<String>(BSP_FIELD_U_TRC_LNUM) == item[BSP_FIELD_U_TRC_LNUM].InnerText).FirstOrDefault();
                        }
                        else
                        {
                            drExistedLine = dtExistedLines.AsEnumerable().Where(l => l.Field<String>(BSP_FIELD_ITEM_CODE) == item[BSP_FIELD_ITEM_CODE].InnerText).FirstOrDefault();
                        }
                        // An item with no exact SAP match goes to dictionaryDelete under the same
                        // key form used for dictionaryInsert.
                        if (drExistedLine != null)
                        {
                            CheckDocumentUpdatePrice(item, Convert.ToDecimal(drExistedLine.Field<String>("PriceBefDi")));
                        }
                        else // If SAP doesn't have this item, and the qty is larger than zero, put this item to dictionaryDelete
                        {
                            if (!string.IsNullOrEmpty(tri))
                            {
                                MergeLineProcess(item, dictionaryDelete, item[BSP_FIELD_ITEM_CODE].InnerText + " - " + item[BSP_FIELD_U_TRC_LNUM].InnerText);
                            }
                            else
                            {
                                MergeLineProcess(item, dictionaryDelete, item[BSP_FIELD_ITEM_CODE].InnerText);
                            }
                        }
                    }
                }   // Standard
                else
                {
                    // Standard mode: the item is looked up by code plus reference when it has one,
                    // else by code alone, taking the first matching SAP line.
                    DataRow drExistedLine = null;
                    if (!string.IsNullOrEmpty(tri))
                    {
                        drExistedLine = dtExistedLines.AsEnumerable().Where(l => l.Field<String>(BSP_FIELD_ITEM_CODE) == item[BSP_FIELD_ITEM_CODE].InnerText && l.Field<String>(BSP_FIELD_U_TRC_LNUM) == item[BSP_FIELD_U_TRC_LNUM].InnerText).FirstOrDefault();
                    }
                    else
                    {
                        drExistedLine = dtExistedLines.AsEnumerable().Where(l => l.Field<String>(BSP_FIELD_ITEM_CODE) == item[BSP_FIELD_ITEM_CODE].InnerText).FirstOrDefault();
                    }
                    if (drExistedLine != null)
                    {
                        // Zero-quantity matched items skip the price check; under bBlockAdd they
                        // also add a removal warning, yet they are still marked existing and kept
                        // below.
                        if (Convert.ToDecimal(sItemQty) != 0)
                        {
                            CheckDocumentUpdatePrice(item, Convert.ToDecimal(drExistedLine.Field<String>("PriceBefDi")));
                        }
                        else if (bBlockAdd && Convert.ToDecimal(sItemQty) == 0)
                        {
                            _WarningMessageList.Add(string.Format(MESSAGE_REMOVE_CANCELITEM, sItemCode));
                        }
                        item.Attributes.SetNamedItem(CreateAtt(item, CONST_XMLATTR_ISEXISTED, "True"));

                        // Store the VisOrder of SAP in the XML message
                        XmlNode orderNode = item.OwnerDocument.CreateElement("VisOrder");
                        orderNode.InnerXml = drExistedLine.Field<String>("VisOrder");
                        item.AppendChild(orderNode);
                        // Keyed by the SAP LineNum, so two incoming items that match the same SAP
                        // line reach MergeLineProcess with the same key.
                        MergeLineProcess(item, dictionaryKeep, drExistedLine.Field<String>(BSP_FIELD_LINE_NUM));
                    }
                    else
                    {
                        item.Attributes.SetNamedItem(CreateAtt(item, CONST_XMLATTR_ISEXISTED, "False"));
                        if (!string.IsNullOrEmpty(tri))
                        {
                            MergeLineProcess(item, dictionaryInsert, item[BSP_FIELD_ITEM_CODE].InnerText + " - " + item[BSP_FIELD_U_TRC_LNUM].InnerText);
                        }
                        else
                        {
                            MergeLineProcess(item, dictionaryInsert, item[BSP_FIELD_ITEM_CODE].InnerText);
                        }
                    }
                }

                if (item.SelectNodes("Quantity").Count == 0)
                {
                    // Store Qty = 0 if the item has no quantity
                    XmlNode orderNode = item.OwnerDocument.CreateElement("Quantity");
                    orderNode.InnerXml = "0";
                    item.AppendChild(orderNode);
                }
            }   // foreach

            // Delete mode prices only the dictionaryDelete items, and nothing under bBlockAdd;
            // standard mode prices the new items, or under bBlockAdd warns about each one instead.
            if (bAllowDelete)
            {
                if (!bBlockAdd)
                {
                    ProcessUnitPrice(xmlHeader, dictionaryDelete.Values.ToList(), sDocumentType, bPriceVerificationParterSetting);
                }
            }
            else
            {
                if (!bBlockAdd)
                {
                    ProcessUnitPrice(xmlHeader, dictionaryInsert.Values.ToList(), sDocumentType, bPriceVerificationParterSetting);
                }
                else
                {
                    // Blocked items are only warned about; they stay in dictionaryInsert and are
                    // still returned.
                    foreach (XmlNode item in dictionaryInsert.Values.ToList())
                    {
                        _WarningMessageList.Add(string.Format(MESSAGE_BLOCK_ADDITEM, item[BSP_FIELD_ITEM_CODE].InnerText));
                    }
                }
            }
            // Keep entries come first, then inserts; ToDictionary throws ArgumentException if a
            // LineNum key equals an insert key.
            return dictionaryKeep.Concat(dictionaryInsert).ToDictionary(k => k.Key, v => v.Value);
        }

        /// <summary>
        /// Throws on the first rule broken: a zero quantity is an error unless deletes are allowed,
        /// and an item without U_TRC_LNum must match at most one SAP line and appear only once
        /// among the incoming items. Items carrying a line reference skip both duplicate checks, as
        /// they are matched on code plus reference.
        /// </summary>
        private void PurchaseOrderChangeLineValidation(List<XmlNode> xmlItems, DataTable dtExistedLines, Boolean bAllowDelete)
        {
            string sCallSource = "PurchaseOrderChangeLineValidation()";
            LogMethodStarted(_sCLASS_NAME, sCallSource);

            foreach (XmlNode item in xmlItems)
            {
                string tri = GetElementValue(item, BSP_FIELD_U_TRC_LNUM, "");
                string sItemCode = CheckNullNode(item.SelectSingleNode(BSP_FIELD_ITEM_CODE), BSP_FIELD_ITEM_CODE);
                string sItemQty = CheckNullNode(item.SelectSingleNode("Quantity"), "Quantity");
                string sUnitPrice = CheckNullNode(item.SelectSingleNode(BSP_FIELD_UNIT_PRICE), BSP_FIELD_UNIT_PRICE);
                if (Convert.ToDecimal(sItemQty) == 0 && !bAllowDelete)
                {
                    throw new Exception(string.Format(MESSAGE_ORDER_ITEM_ZERO_ERROR, sItemCode));
                }
                if (string.IsNullOrEmpty(tri))
                {
                    if (dtExistedLines.AsEnumerable().Where(l => l.Field<String>(BSP_FIELD_ITEM_CODE) == item[BSP_FIELD_ITEM_CODE].InnerText).Count() > 1)
                    {
                        throw new Exception(string.Format(MESSAGE_ORDER_ITEM_DUPLICATE_ERROR, sItemCode));
                    }                   

                    // Counts every incoming item with this code, including ones that carry a line
                    // reference, so A100 without a reference plus A100 with reference 2 still
                    // counts as a duplicate.
                    if (xmlItems.Where(r => r.SelectSingleNode(BSP_FIELD_ITEM_CODE).InnerText == sItemCode).Count() > 1)
                    {
                        throw new Exception(string.Format(MESSAGE_ORDER_ITEM_DUPLICATE_IN_860_ERROR, sItemCode));
                    } 
                }
            }

            LogMethodEnded(_sCLASS_NAME, sCallSource);
        }

        /// <summary>
        /// Reads the rows of RDR1, SAP's sales order lines table, for one DocEntry, with the
        /// columns the line methods above use: ItemCode and U_TRC_LNum for matching, LineNum as the
        /// keep key, VisOrder, and PriceBefDi for the price check.
        /// </summary>
        private DataTable GetLineNums(string sDocEntry)
        {
            string sCallSource = "GetLineNums()";
            LogMethodStarted(_sCLASS_NAME, sCallSource);
            string sSelect = string.Format("SELECT DISTINCT [LineNum], [ItemCode],[VisOrder],[Price],[PriceBefDi],[U_TRC_LNum] FROM [RDR1] WHERE [DocEntry] = {0}", sDocEntry);

            return ExcuteDataTable(sSelect, sCallSource);
        }

        /// <summary>
        /// Finds the single open sales order (DocStatus not 'C') whose U_TRC_PONm equals the PO
        /// number and returns its DocEntry after checking it belongs to sCustomer. No match,
        /// several matches and a CardCode mismatch all throw, with messages naming the store number
        /// when store matching is in force.
        /// </summary>
        private string GetSONumByCriteria(XmlNode xmlRequest, string poNum, string sCustomer)
        {
            string sCallSource = "GetSONumByCriteria()";
            string sSelect = "SELECT [DocEntry],[DocNum],[CardCode] FROM [{0}] WHERE [DocStatus] != 'C' and [U_TRC_PONm] = '{1}'";
            // Single quotes are doubled so a PO like AB'12 becomes AB''12 inside the SQL literal;
            // a null PO formats as an empty string.
            string sPoNumSql = poNum?.Replace("'", "''");

            // An empty or missing setting counts as matching on PO plus store number.
            var config = this._oConfigSettings.GetValue("MatchBaseOn") ?? string.Empty;
            var key = string.Empty;
            // Any other non-empty MatchBaseOn value matches on the PO number alone; the comparison
            // is exact and case-sensitive.
            if(config.Equals("Purchase Order Number and Store Number") || string.IsNullOrEmpty(config))
            {
                key = xmlRequest[BSP_FIELD_U_TRC_ConsSt]?.InnerText;
                if (string.IsNullOrEmpty(key))
                {
                    throw new Exception(MESSAGE_MISS_EDI_STORE_NBR);
                }
                // The store clause is appended before string.Format fills {0} with the table and
                // {1} with the PO number.
                sSelect += $" and [U_TRC_ConsSt]= '{key.Replace("'", "''")}'";
            }            

            string sSoDocEntry = ExcuteGetValue(string.Format(sSelect, SAP_TABLE_SALESORDER, sPoNumSql), sCallSource);

            var result = ExcuteDataTable(string.Format(sSelect, SAP_TABLE_SALESORDER, sPoNumSql), sCallSource);
            // Exactly one open order must match; more than one means the PO, or PO plus store, is
            // ambiguous.
            if (result.Rows.Count > 1)
            {
                if (config.Equals("Purchase Order Number and Store Number") || string.IsNullOrEmpty(config))
                {
                    throw new Exception(string.Format(MESSAGE_DUP_PO_EDI_NBR, poNum, key));
                }
                throw new Exception(string.Format(MESSAGE_DUP_PO_NBR, poNum));
            }
            if (result.Rows.Count == 0)
            {
                if (config.Equals("Purchase Order Number and Store Number") || string.IsNullOrEmpty(config))
                {
                    throw new Exception(string.Format(MESSAGE_SO_PO_AND_STORE_NOT_FOUND_MESSAGE, poNum, key));
                }
                throw new Exception(string.Format(MESSAGE_SO_PO_NOT_FOUND_MESSAGE, poNum));
            }
            else
            {
                sSoDocEntry = result.Rows[0][BSP_FIELD_DOC_ENTRY].ToString();
            }

            // string.Equals is exact and case-sensitive, so C001 and c001 count as different
            // customers.
            if (!sCustomer.Equals(result.Rows[0][BSP_FIELD_CARD_CODE].ToString()))
            {
                throw new Exception(MESSAGE_SO_CUSTOMER_MISMATCH);
            }
            return sSoDocEntry;
        }

        #endregion PO Order

        #region SPS Sales Order

        /// <summary>
        /// Copies each kit parent line's warehouse to its component lines on an existing document
        /// and saves it with one Update. Does nothing unless the CascadeWhsCode setting is on, with
        /// bPrtnSetting passed through to the settings lookup.
        /// </summary>
        private void UpdateBOMInfo(int iSoKey, string tabName, string objType, Boolean bPrtnSetting, BoObjectTypes documentType)
        {
            string sCallSource = "UpdateBOMInfo()";
            if (!_oConfigSettings.GetBoolValue("CascadeWhsCode", false, bPrtnSetting))
            {
                return;
            }

            LogMethodStarted(_sCLASS_NAME, sCallSource);

            Documents oDoc = (Documents)_oCompany.GetBusinessObject(documentType);
            oDoc.GetByKey(iSoKey);

            SAPbobsCOM.Document_Lines oDocLines = oDoc.Lines;
            // topFather and kitPath come back empty from SQL and are read only after
            // MarkKitItemXElement has run on the result; BaseEntry and BaseLine are cast to text
            // with NULL turned into ''.
            string sSQL = string.Format("Select [LineNum], [ItemCode], [OpenQty],[TreeType],ISNULL(Cast([BaseEntry] AS VARCHAR(10)), '') AS [BaseEntry]\r\n" +
                "                ,ISNULL(Cast([BaseLine] AS VARCHAR(10)), '') \r\n                AS [BaseLine] ,[Quantity], [WhsCode] , '' as [topFather], '' as [kitPath] From [{0}] WHERE [DocEntry] = {1} and [ObjType] = {2}", tabName, iSoKey, objType);
            XElement Docs = ExcuteGetXElement(sSQL, tabName, "AdjustAutoComponent");

            MarkKitItemXElement(Docs);

            // Parents are matched to children by item code, so if two parent lines share an item
            // code, the later parent's warehouse is what stays on the shared children.
            foreach (var item in Docs.Elements().Where(o=> o.Element(BSP_FIELD_TREE_TYPE).Value == SAP_TREETYPE_PARENT))
            {
                string itemCode = item.Element(BSP_FIELD_ITEM_CODE).Value;
                string whsCode = item.Element(BSP_FIELD_WHS_CODE).Value;
                // A line counts as a component when its tree type is one of the two child types
                // and its topFather is the parent's item code, or when it has the parent's own
                // item code and a kitPath equal to that code.
                foreach (var docLine in Docs.Elements().Where(o =>
                    ((o.Element(BSP_FIELD_TREE_TYPE).Value == SAP_TREETYPE_ONLYCHILD || o.Element(BSP_FIELD_TREE_TYPE).Value == SAP_TREETYPE_SALESCHILD) && o.Element("topFather").Value == itemCode)
                    || o.Element(BSP_FIELD_ITEM_CODE).Value == itemCode && o.Element("kitPath").Value == itemCode))
                {
                    string lineNum = docLine.Element(BSP_FIELD_LINE_NUM).Value;
                    string childItemCode = docLine.Element(BSP_FIELD_ITEM_CODE).Value;
                    oDocLines.SetCurrentLine(Int32.Parse(lineNum));
                    oDocLines.WarehouseCode = whsCode;
                    LogTrace("Set Warehouse Code: " + whsCode + " to Line: " + lineNum + ", Item Code: " + childItemCode);
                }
            }
            // Only this Update writes the changes; a non-zero return becomes an exception carrying
            // the DI API's last error message.
            int lRetCode = oDoc.Update();
            oDoc = null;
            if (lRetCode != 0)
            {
                int lErrCode = 0;
                string sErrMsg = string.Empty;
                _oCompany.GetLastError(out lErrCode, out sErrMsg);
                throw new Exception(sErrMsg);
            }
            LogMethodEnded(_sCLASS_NAME, sCallSource);
        }

        /// <summary>
        /// Takes the customer and address nodes from a copy of the request, but the header and the
        /// final CardCode rewrite from the original. Loads partner-level settings for the header
        /// CardCode into fields the other customer methods read. Nothing is created unless customer
        /// creation is enabled; errors are logged, added to the response status list (the inner
        /// exception's message when there is one) and rethrown.
        /// </summary>
        private void CreateCustomer(ref XmlNode xmlRequest)
        {
            XmlDocument xdoc = new XmlDocument();
            xdoc.LoadXml(xmlRequest.OuterXml);
            XmlNode CustomerNode = xdoc.SelectSingleNode("//Customer");
            XmlNode shipToAddressNode = xdoc.SelectSingleNode("//Customer/ShipToAddress");
            XmlNode billToAddressNode = xdoc.SelectSingleNode("//Customer/BillToAddress");
            XmlNode headerNode = xmlRequest.SelectSingleNode(string.Format("//{0}", XML_HEADER));

            // Saved before any CardCode in the request is overwritten below.
            _sOldCardCode = headerNode[BSP_FIELD_CARD_CODE].InnerText;

            GetPartnerLevelConfigSettings(headerNode[BSP_FIELD_CARD_CODE].InnerText, "Purchase Order");
            _bPrtnSetting = _oConfigSettings.GetBoolValue(FRAMEWORK_PARAM_PARTNER_LEVEL, false);
            _sCustomerCriteria = _oConfigSettings.GetValue(FRAMEWORK_PARAM_CUSTOMER_CRITERIA, DOCUMENTTYPE_SALES_ORDER, _bPrtnSetting);
            _bEnableCustomerCreation = _oConfigSettings.GetBoolValue(FRAMEWORK_PARAM_ENABLE_CUSTOMER_CREATION, false, _bPrtnSetting);
            _bAssignNextSAPCustomerNum = _oConfigSettings.GetBoolValue(FRAMEWORK_PARAM_ASSIGN_NEXT_BUSSINESS_PARTNER, false, _bPrtnSetting);
            _sCustSeries = _oConfigSettings.GetValue(FRAMEWORK_PARAM_CUSTOMER_SERIES, "", _bPrtnSetting);

            string sSapCustomerNum = string.Empty;
            try
            {
                if (_bEnableCustomerCreation)
                {
                    if (string.IsNullOrEmpty(_sCustomerCriteria))
                    {
                        throw new Exception("Please select a value for customer criteria.");
                    }
                    // Name-based criteria skip field validation and name generation and go
                    // straight to CreateOrUpdateCustomer.
                    if (_sCustomerCriteria.Equals("Customer Name")
                        || _sCustomerCriteria.Equals("Customer Name And Password"))
                    {
                        sSapCustomerNum = CreateOrUpdateCustomer(CustomerNode, shipToAddressNode, billToAddressNode);
                    }
                    else
                    {
                        // An empty criteria setting was already rejected above, and missing fields
                        // make this call throw, so whenever it returns this branch proceeds.
                        if (ValidateCustomerByCriteria(ref CustomerNode))
                        {
                            // By ref: CustomerNode is replaced with a node from a new document
                            // carrying the generated CardName and Contact Name.
                            GenerateCustomerNameByCriteria(ref CustomerNode);
                            sSapCustomerNum = CreateOrUpdateCustomer(CustomerNode, shipToAddressNode, billToAddressNode);
                        }
                    }
                    if (!String.IsNullOrEmpty(sSapCustomerNum))
                    {
                        // //CardCode selects every CardCode element anywhere in the document that
                        // owns xmlRequest, and each gets the new or updated customer code.
                        foreach (XmlNode cardCodeNode in xmlRequest.SelectNodes("//CardCode"))
                        {
                            cardCodeNode.InnerText = sSapCustomerNum;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogTrace("ts error" + ex.ToString());
                LogException(ex);
                if (ex.InnerException != null)
                {
                    _ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Error, ex.InnerException.Message, TransactionMode.Export));
                }
                else
                {
                    _ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Error, ex.Message, TransactionMode.Export));
                }
                throw ex;

            }

        }

        /// <summary>
        /// Builds the customer name into _sCustName: a non-empty CardName wins; otherwise the
        /// Contact fields named by the criteria are joined with spaces in _sCriteriaArr order, only
        /// the first part trimmed, so FirstName "Ann" then LastName "Lee" give "Ann Lee".
        /// _bCustNodeExist records which source was used, and RelocateCustName writes the name
        /// back.
        /// </summary>
        private void GenerateCustomerNameByCriteria(ref XmlNode CustomerNode)
        {
            if (!String.IsNullOrEmpty(_sCustName))
            {
                _sCustName = string.Empty;
            }
            // _sCustName was just cleared, so an empty criteria setting leaves it empty and
            // CustomerNode unchanged.
            if (String.IsNullOrEmpty(_sCustomerCriteria))
            {
                LogTrace(String.Format(MESSAGE_ERROR_BSP_NODE_BLANK, "Customer Criteria"));
                return;
            }
            XmlNode CustomerName = CustomerNode.SelectSingleNode("CardName");
            if (CustomerName == null || string.IsNullOrEmpty(CustomerName.InnerText))
            {
                _bCustNodeExist = false;
                foreach (string criteria in _sCriteriaArr)
                {
                    // A substring test: each _sCriteriaArr entry that occurs anywhere in the
                    // criteria text is used.
                    if (_sCustomerCriteria.IndexOf(criteria) != -1)
                    {
                        var ContactElement = CustomerNode.SelectSingleNode("Contact/" + getSAPNode(criteria));
                        if ((ContactElement != null && !String.IsNullOrEmpty(ContactElement.InnerText)))
                        {
                            if (String.IsNullOrEmpty(_sCustName))
                            {
                                _sCustName = ContactElement.InnerText.Trim();
                            }
                            else
                            {
                                _sCustName = _sCustName + " " + ContactElement.InnerText;
                            }
                        }
                    }
                }
            }
            else
            {
                _bCustNodeExist = true;
                _sCustName = CustomerName.InnerText;
            }

            RelocateCustName(CustomerNode.OuterXml, ref CustomerNode, _sCustName);
        }

        /// <summary>
        /// Maps a criteria constant to the Contact child element holding its value; any other value
        /// gives an empty name, which callers append to "Contact/".
        /// </summary>
        private string getSAPNode(string sCriteria)
        {
            string sSAPNode = String.Empty;
            switch (sCriteria)
            {
                case XML_ELEMENT_CUSTOMER_FIRSTNAME:
                    sSAPNode = "FirstName";
                    break;
                case XML_ELEMENT_CUSTOMER_LASTNAME:
                    sSAPNode = "LastName";
                    break;
                case XML_ELEMENT_CUSTOMER_EMAIL:
                    sSAPNode = "E_Mail";
                    break;
                case XML_ELEMENT_CUSTOMER_PHONE:
                    sSAPNode = "Phone1";
                    break;
                default:
                    sSAPNode = string.Empty; ;
                    break;
            }
            return sSAPNode;
        }

        /// <summary>
        /// Reparses sCustomerNode into a new document, sets or creates Customer/CardName and the
        /// first Contact/Name found, then points CustomerNode at the customer node of that new
        /// document. The returned node no longer belongs to the request's document, so later edits
        /// to it do not reach xmlRequest.
        /// </summary>
        private void RelocateCustName(string sCustomerNode, ref XmlNode CustomerNode, string sCustName)
        {
            XmlDocument xdoc = new XmlDocument();
            xdoc.LoadXml(sCustomerNode);
            if (xdoc != null)
            {
                XmlNode cardNameNode = xdoc.SelectSingleNode("Customer/CardName");
                // //Contact/Name searches the whole new document, so only the first Contact's Name
                // is changed.
                XmlNode nameNode = xdoc.SelectSingleNode("//Contact/Name");
                if (cardNameNode != null)
                {
                    cardNameNode.InnerText = sCustName;
                }
                else
                {
                    XmlNode newCardNameNode = xdoc.CreateElement("CardName");
                    newCardNameNode.InnerText = sCustName;
                    xdoc.SelectSingleNode(TRANSACTION_CUSTOMER).AppendChild(newCardNameNode);
                }

                if (nameNode != null)
                {
                    nameNode.InnerText = sCustName;
                }
                else
                {
                    XmlNode newNameNode = xdoc.CreateElement("Name");
                    newNameNode.InnerText = sCustName;
                    xdoc.SelectSingleNode("//Contact").AppendChild(newNameNode);
                }
            }
            CustomerNode = xdoc.SelectSingleNode(TRANSACTION_CUSTOMER);
        }

        /// <summary>
        /// Checks that every Contact field named by the customer criteria is filled. Blanks are
        /// gathered into one quoted, comma-separated list, so blanks for criteria X and Y give
        /// "'X', 'Y'", and raised as a single exception; false is returned only when the criteria
        /// setting is empty.
        /// </summary>
        private bool ValidateCustomerByCriteria(ref XmlNode CustomerNode)
        {
            bool bResult = true;
            if (String.IsNullOrEmpty(_sCustomerCriteria))
            {
                LogTrace(String.Format(MESSAGE_ERROR_BSP_NODE_BLANK, "Customer Criteria"));
                bResult = false;
            }
            else
            {
                string emptyField = string.Empty;

                foreach (string criteria in _sCriteriaArr)
                {
                    if (_sCustomerCriteria.IndexOf(criteria) != -1)
                    {
                        var ContactElement = CustomerNode.SelectSingleNode("Contact/" + getSAPNode(criteria));
                        if (ContactElement == null || string.IsNullOrEmpty(ContactElement.InnerText))
                        {
                            {
                                if (emptyField == string.Empty)
                                {
                                    emptyField = emptyField + "'" + criteria + "'";
                                }
                                else
                                {
                                    emptyField = emptyField + ", " + "'" + criteria + "'";
                                }
                            }
                        }
                    }
                }
                if (!String.IsNullOrEmpty(emptyField))
                {
                    LogTrace(String.Format(MESSAGE_ERROR_CUSTOMER_INFO_BLANK, emptyField));
                    bResult = false;
                    throw new System.Exception(String.Format(MESSAGE_ERROR_CUSTOMER_INFO_BLANK, emptyField));
                }
            }
            return bResult;
        }

        /// <summary>
        /// Chooses how to find an existing customer from _sCustomerCriteria, then updates a found
        /// one or creates a new one, returning the customer code from whichever call ran. CardName
        /// must exist as an element, though its text may be empty.
        /// </summary>
        private string CreateOrUpdateCustomer(XmlNode CustomerNode, XmlNode ShipToAddressNode, XmlNode BillToAddressNode)
        {
            string sResult = string.Empty;
            //varify if customer name exists
            XmlNode CustomerName = CustomerNode.SelectSingleNode("CardName");
            if (CustomerName == null)
            {
                throw new Exception(string.Format(MESSAGE_ERROR_CUSTOMER_INFO_BLANK, "Customer Name"));
            }

            XmlNode Series = CustomerNode.SelectSingleNode(BSP_FIELD_SERIES);
            // True when the node carries a non-empty Series or a customer series is configured;
            // either one sends creation through CreateCustomerByAssignNextCustomerNum.
            _bSeriesAssigned = (Series != null && !string.IsNullOrEmpty(Series.InnerText)) || !string.IsNullOrEmpty(_sCustSeries);

            if (_sCustomerCriteria.Equals("Customer Name"))
            {
                _sCustName = CustomerName.InnerText;
                _bCustExist = CheckCustomerExist(_sCustName, null);
            }
            else if (_sCustomerCriteria.Equals("Customer Name And Password"))
            {
                // Password must exist as an element, but like CardName its text may be empty.
                XmlNode Password = CustomerNode.SelectSingleNode("Password");
                if (Password == null)
                {
                    throw new Exception(string.Format(MESSAGE_ERROR_CUSTOMER_INFO_BLANK, "Password"));
                }
                _sCustName = CustomerName.InnerText;
                _sPsw = Password.InnerText;
                _bCustExist = CheckCustomerExist(_sCustName, _sPsw);
            }
            else
            {
                _bCustExist = CheckCustomerExistByCriteria(CustomerNode);
            }

            if (_bCustExist)
            {
                sResult = UpdateSAPCustomer(CustomerNode, ShipToAddressNode, BillToAddressNode);
            }
            else
            {
                // Plain creation only when neither automatic numbering nor a series applies.
                if (!_bAssignNextSAPCustomerNum && !_bSeriesAssigned)
                {
                    sResult = CreateSAPCustomer(CustomerNode, ShipToAddressNode, BillToAddressNode);
                }
                else
                {
                    sResult = CreateCustomerByAssignNextCustomerNum(CustomerNode, ShipToAddressNode, BillToAddressNode);
                }
            }

            return sResult;
        }

        /// <summary>
        /// Adds a new business partner through the DI API from the customer node and both address
        /// nodes, and returns the CardCode the object holds after Add, recording a customer-created
        /// warning. A failed Add raises the DI API's last error message; any exception is logged,
        /// added to the response status list and rethrown, so the method-ended log line is written
        /// only on success.
        /// </summary>
        private string CreateSAPCustomer(XmlNode customerNode, XmlNode ShipToAddressNode, XmlNode BillToAddressNode)
        {
            string sCallSource = "CreateSAPCustomer()";
            LogMethodStarted(_sCLASS_NAME, sCallSource);
            string sCustomerNum = String.Empty;
            try
            {
                BusinessPartners oBuzPartners = null;
                BoObjectTypes objType = BoObjectTypes.oBusinessPartners;
                oBuzPartners = (BusinessPartners)_oCompany.GetBusinessObject(objType);

                ProcessCustomerNode(customerNode, oBuzPartners);
                // Bill-to is filled before ship-to, both into the same Addresses collection of the
                // new partner.
                ProcessCustomerBillToAddressNode(BillToAddressNode, oBuzPartners.Addresses);
                ProcessCustomerShipToAddressNode(ShipToAddressNode, oBuzPartners.Addresses);

                int lRetCode = oBuzPartners.Add();
                if (lRetCode != 0)
                {
                    int lErrCode = 0;
                    string sErrMsg = string.Empty;
                    _oCompany.GetLastError(out lErrCode, out sErrMsg);
                    throw new Exception(sErrMsg);
                }
                else
                {
                    sCustomerNum = oBuzPartners.CardCode;
                    oBuzPartners = null;
                    _WarningMessageList.Add(string.Format(MESSAGE_WARNING_CUSTOMER_CREATED, sCustomerNum));

                }
            }
            catch (Exception ex)
            {
                LogException(ex);
                if (ex.InnerException != null)
                {
                    _ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Error, ex.InnerException.Message, TransactionMode.Export));
                }
                else
                {
                    _ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Error, ex.Message, TransactionMode.Export));
                }
                throw ex;
            }
            LogMethodEnded(_sCLASS_NAME, sCallSource);
            return sCustomerNum;
        }

        #endregion SPS Sales Order

        #endregion
    }
}
