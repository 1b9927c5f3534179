/*
 * Maps XML request nodes and string values onto SAP Business One DI API objects, and runs SQL
 * lookups and updates against the company database. ProcessAdditionalExpenses, ProcessAddress and
 * the two SetAddressValue overloads walk XML child nodes and pass each name and text to SetValue.
 * SetValue sets a matching public property by reflection, converting the enum types it knows, and
 * writes names starting with "U_" into user-defined fields. The price and unit-of-measure helpers
 * return query results as XElement. ProcessAddressFor945 and SetAddressValue share
 * _ManuallyUpadateFields and _bDropShip; the former resets the dictionary and, once the delivery
 * has a DocEntry, rewrites its address text with a direct SQL update.
 */
using SAPbobsCOM;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Linq;
using Obdalia.Int.Platform.BSPPlugin;

namespace Obdalia.Int.Platform.BSPSAPB1
{
    public partial class BSPSAPB1 : BSPBasePlugin
    {

        /// <summary>
        /// Add Additional Expenses
        /// </summary>
        /// <typeparam name="T">document type</typeparam>
        /// <param name="xmlRoot">xml root</param>
        /// <param name="oDocument">document</param>
        private void ProcessAdditionalExpenses<T>(XmlNode xmlRoot, T oDocument)
        {
            string _sMETHOD_NAME = "ProcessAdditionalExpenses()";
            LogMethodStarted(_sCLASS_NAME, _sMETHOD_NAME);

            // Every node matching XML_ADDITIONAL_EXPENSES is collected up front; if none match,
            // the loops below do nothing.
            var listAdditionalExpensesNode = xmlRoot.SelectNodes(XML_ADDITIONAL_EXPENSES).Cast<XmlNode>().ToList();

            // T is tested at run time because the two DI types expose different expense
            // interfaces; the detour through object is needed because a generic T can't be cast
            // straight to Documents. Any other T is ignored without error.
            if (typeof(T) == typeof(Documents))
            {
                foreach (var additionalExpensesNode in listAdditionalExpensesNode)
                {
                    foreach (XmlNode subNode in additionalExpensesNode.ChildNodes)
                    {
                        // Each child element name must equal a property of
                        // IDocumentsAdditionalExpenses; SetValue logs and skips names that don't
                        // match. Add is called only after every child of one node has been set, so
                        // each XML node fills one expense line.
                        SetValue(subNode.Name, subNode.InnerText, ((Documents)((object)oDocument)).Expenses, typeof(IDocumentsAdditionalExpenses));
                    }
                    (((Documents)((object)oDocument)).Expenses).Add();
                }
            }
            else if (typeof(T) == typeof(Document_Lines))
            {
                foreach (var additionalExpensesNode in listAdditionalExpensesNode)
                {
                    foreach (XmlNode subNode in additionalExpensesNode.ChildNodes)
                    {
                        // Same flow as the header branch, against the line-level
                        // IDocument_LinesAdditionalExpenses interface of one document line.
                        SetValue(subNode.Name, subNode.InnerText, ((Document_Lines)((object)oDocument)).Expenses, typeof(IDocument_LinesAdditionalExpenses));
                    }
                    (((Document_Lines)((object)oDocument)).Expenses).Add();
                }
            }
            LogMethodEnded(_sCLASS_NAME, _sMETHOD_NAME);
        }

        /// <summary>
        /// Looks up ITM9 prices for the given items and unit-of-measure names, limited to the price
        /// list that is assigned to business partner sCardCode.
        /// </summary>
        private XElement GetPriceUom(string[] itemCodeArr, string[] UomName, string sCardCode)
        {
            string _sMETHOD_NAME = "GetPriceUom()";
            LogMethodStarted(_sCLASS_NAME, _sMETHOD_NAME);
            // OCRD is joined on ListNum, so a price row is returned only when its price list is
            // the one set on the partner named in the where clause.
            string strSQL = "select [ITM9].[ItemCode],[ITM9].[PriceList], [OUOM].[UomName],[ITM9].[Price],[OCRD].[ListNum],[ITM9].[UomEntry] from [ITM9]\r\n"
                          + "left join [OUOM] on [ITM9].[UomEntry] = [OUOM].[UomEntry]\r\n"
                          + "left join [OCRD] on [ITM9].[PriceList] = [OCRD].[ListNum]\r\n"
                          + "where  [OUOM].[UomName] in ('{0}') and [ItemCode] in ('{1}') and [OCRD].[CardCode] ='{2}'";
            // Each value is escaped, then joined with "','" so the quotes in the template close
            // the IN list; items ["A","B"] give ('A','B'). An empty array gives IN (''), which
            // matches only empty values.
            strSQL = String.Format(strSQL, string.Join("','", UomName.Select(uom => EscapeCharacter(uom))), string.Join("','", itemCodeArr.Select(code => EscapeCharacter(code))), EscapeCharacter(sCardCode));
            var resultXElement = ExcuteGetXElement(strSQL, "ITM9", _sMETHOD_NAME);
            LogMethodEnded(_sCLASS_NAME, _sMETHOD_NAME);
            return resultXElement;
        }

        /// <summary>
        /// Returns the OUOM rows, entry number and name, whose UomName is in the given list; names
        /// that don't exist give no row.
        /// </summary>
        private XElement GetUomEntry(string[] UomName)
        {
            string _sMETHOD_NAME = "GetUomEntry()";
            LogMethodStarted(_sCLASS_NAME, _sMETHOD_NAME);
            string strSQL = "select [OUOM].[UomEntry],[OUOM].[UomName] from [OUOM]\r\n"
                          + "where  [OUOM].[UomName] in ('{0}')";
            strSQL = String.Format(strSQL, string.Join("','", UomName.Select(uom => EscapeCharacter(uom))));
            var resultXElement = ExcuteGetXElement(strSQL, "OUOM", _sMETHOD_NAME);
            LogMethodEnded(_sCLASS_NAME, _sMETHOD_NAME);
            return resultXElement;
        }
        /// <summary>
        /// Returns prices for the given items from two sources, told apart by OrderNum. Rows marked
        /// '1' come from the base price list (BASE_NUM) of the price list assigned to the partner
        /// whose CardCode equals custName. Rows marked '2' come from the lowest-numbered price list
        /// that holds the item.
        /// </summary>
        private XElement GetPriceListBasic(string[] itemCodeArr, string custName)
        {
            string _sMETHOD_NAME = "GetPriceListBasic()";
            LogMethodStarted(_sCLASS_NAME, _sMETHOD_NAME);
            // Both halves of the union use {0}, so the same item list fills both IN clauses. UNION
            // drops only identical rows, and OrderNum differs between the halves, so an item can
            // appear once in each.
            string strSQL = @"select '1' as [OrderNum],[ITM1].[ItemCode], [ITM1].[Price],[ITM1].[PriceList]
                                    from [ITM1] left join [OPLN] on [ITM1].[PriceList] = [OPLN].[ListNum]
                                    where [ItemCode] in ('{0}') and [OPLN].[ListNum] = 
                                    (select [BASE_NUM] from [OPLN] where [ListNum]  = 
                                    (select [ListNum] from [OCRD] where [CardCode] = '{1}')
                                    )
                                    union 
                                    select '2' as [OrderNum],ITMTMP1.[ItemCode], ITMTMP1.[Price],ITMTMP1.[PriceList]
                                    from [ITM1] as ITMTMP1 
                                    right join 
                                    (select [ItemCode],min([PriceList]) as [PriceList] from [ITM1]  group by [ItemCode]) as ITMTMP2
                                    on ITMTMP1.[ItemCode]= ITMTMP2.[ItemCode] and ITMTMP1.[PriceList]= ITMTMP2.[PriceList]
                                    where ITMTMP1.[ItemCode] in ('{0}')";
            string itemCode = String.Join("','", itemCodeArr.Select(code => EscapeCharacter(code)));
            // The item codes are passed through EscapeCharacter, but the partner value goes
            // through CheckNameforSQL instead.
            strSQL = String.Format(strSQL, itemCode, CheckNameforSQL(custName));
            var resultXElement = ExcuteGetXElement(strSQL, "ITM1", _sMETHOD_NAME);
            LogMethodEnded(_sCLASS_NAME, _sMETHOD_NAME);
            return resultXElement;
        }

        /// <summary>
        /// Reads the partner's pack type settings and appends them to the XML header as new child
        /// elements.
        /// </summary>
        private void ProcessDefaultAutoPack(XmlNode xmlHeader)
        {
            string _sMETHOD_NAME = "ProcessDefaultAutoPack()";
            LogMethodStarted(_sCLASS_NAME, _sMETHOD_NAME);

            string cardcode = xmlHeader[BSP_FIELD_CARD_CODE].InnerText;

            // The columns are aliased to "U_" names; SetValue routes any field starting with "U_"
            // to user-defined fields.
            string sSQLCommand = @"SELECT [U_PackType] AS [U_TRC_PkTy], [U_AutoPackType] AS [U_TRC_APkTp] FROM [@TRC_PARTNERDATA]  
                                    JOIN [@TRC_PARTNERCONFIG] ON [@TRC_PARTNERCONFIG].[U_PrtnrNme] =  [@TRC_PARTNERDATA].[U_PrtnrNme] 
                                    WHERE [@TRC_PARTNERCONFIG].[U_CardCode] = '{0}' ";
            // The partner is matched on the header's card code through @TRC_PARTNERCONFIG, whose
            // U_PrtnrNme links to @TRC_PARTNERDATA.
            XElement xeAutoPackType = ExcuteGetXElement(String.Format(sSQLCommand, EscapeCharacter(cardcode)), "TRC_PARTNERDATA", _sMETHOD_NAME);
            if (xeAutoPackType == null)
            {
                // return if no pack type settigns
                return;
            }
            // Only the first "row" element of the result is read; with several matching
            // configuration rows, the others are ignored.
            foreach (XElement element in xeAutoPackType.Element("row").Elements())
            {
                var node = xmlHeader.OwnerDocument.CreateElement(element.Name.ToString());
                // Empty columns produce no element, so an unset pack type leaves the header
                // without that field.
                if (!string.IsNullOrEmpty(element.Value))
                {
                    node.InnerText = element.Value;
                    xmlHeader.AppendChild(node);
                }
            }
            LogMethodEnded(_sCLASS_NAME, _sMETHOD_NAME);
        }

        /// <summary>
        /// Collects ship-to and bill-to fields into _ManuallyUpadateFields and then, using
        /// oDocument.DocEntry, rewrites the delivery's Address and Address2 text in ODLN with one
        /// SQL update.
        /// </summary>
        private void ProcessAddressFor945(XmlNode xmlHeader, Documents oDocument)
        {
            string _sMETHOD_NAME = "ProcessAddressFor945";
            LogMethodStarted(_sCLASS_NAME, _sMETHOD_NAME);

            // The leading "//" searches the whole owner document, not only below xmlHeader;
            // ProcessAddress uses a relative path instead.
            XmlNode shipToNode = xmlHeader.SelectSingleNode($"//{XML_SHIP_TO_ADDRESS}");
            // Only the exact text "EDIDROP" sets drop ship. The flag is never cleared here, so a
            // value set by an earlier call still applies.
            if (xmlHeader[BSP_FIELD_DROPSHIP_CODE] != null && xmlHeader[BSP_FIELD_DROPSHIP_CODE].InnerText == "EDIDROP")
            {
                _bDropShip = true;
            }

            // The dictionary is recreated on every call, so values collected for an earlier
            // document don't carry over.
            _ManuallyUpadateFields = new Dictionary<string, string>();
            XmlNode address = xmlHeader.SelectSingleNode("Address");
            XmlNode address2 = xmlHeader.SelectSingleNode("Address2");

            // A header "Address2" element alone forces the ship-to update, and "Address" alone
            // forces the bill-to update, even with no address node fields.
            bool needManuallyUpdateShipTo = address2 != null;
            bool needManuallyUpdateBillTo = address != null;

            // Eighteen known columns, each ending in B (bill-to) or S (ship-to). All are seeded
            // with "" so a later step can tell which sides received a value.
            string[] addressFileds = { "StreetB", "BlockB", "CityB", "StateB", "ZipCodeB", "CountryB", "Address2B", "Address2S", "Address3B", "Address3S", "GlbLocNumB", "GlbLocNumS", "StreetS", "BlockS", "CityS", "StateS", "ZipCodeS", "CountryS" };
            foreach (var serField in addressFileds)
            {
                if (_ManuallyUpadateFields.ContainsKey(serField))
                {
                    _ManuallyUpadateFields[serField] = "";
                }
                else
                {
                    _ManuallyUpadateFields.Add(serField, "");
                }
            }

            // Ship-to fields are collected only for drop ship or when the header gives no ship-to
            // code; a header ship-to code otherwise keeps the partner's stored address.
            if (_bDropShip || string.IsNullOrEmpty(GetElementValue(xmlHeader, BSP_FIELD_SHIP_TO_CODE, string.Empty)))
            {
                if (shipToNode != null)
                {
                    foreach (XmlNode subNode in shipToNode.ChildNodes)
                    {
                        if (!String.IsNullOrEmpty(subNode.InnerText))
                        {
                            // A node name gets an "S" suffix unless it already ends in S: "City"
                            // becomes "CityS" and "Address2S" stays. "CityB" becomes "CityBS",
                            // which is not in the list and is dropped.
                            string filedName = subNode.Name;
                            if (!subNode.Name.EndsWith("S"))
                            {
                                filedName = filedName + "S";
                            }
                            // Only non-empty nodes reach this point, so the ship-to flag is set
                            // only when a real value is stored.
                            if (addressFileds.Contains(filedName))
                            {
                                if (_ManuallyUpadateFields == null)
                                {
                                    _ManuallyUpadateFields = new Dictionary<string, string>();
                                }
                                var key = filedName;
                                needManuallyUpdateShipTo = true;
                                if (_ManuallyUpadateFields.ContainsKey(key))
                                {
                                    _ManuallyUpadateFields[key] = subNode.InnerText;
                                }
                                else
                                {
                                    _ManuallyUpadateFields.Add(key, subNode.InnerText);
                                }
                            }
                        }
                    }
                }
            }

            // Bill-to mirrors ship-to, with a "B" suffix and the pay-to code as the header field
            // that suppresses it.
            XmlNode billToNode = xmlHeader.SelectSingleNode($"//{XML_BILL_TO_ADDRESS}");
            if (_bDropShip || string.IsNullOrEmpty(GetElementValue(xmlHeader, BSP_FIELD_PAY_TO_CODE, string.Empty)))
            {
                if (billToNode != null)
                {
                    foreach (XmlNode subNode in billToNode.ChildNodes)
                    {
                        if (!String.IsNullOrEmpty(subNode.InnerText))
                        {
                            // Example: "ZipCode" becomes "ZipCodeB"; a name already ending in B
                            // such as "Address3B" is used as is.
                            string filedName = subNode.Name;
                            if (!subNode.Name.EndsWith("B"))
                            {
                                filedName = filedName + "B";
                            }
                            if (addressFileds.Contains(filedName))
                            {
                                if (_ManuallyUpadateFields == null)
                                {
                                    _ManuallyUpadateFields = new Dictionary<string, string>();
                                }
                                var key = filedName;
                                needManuallyUpdateBillTo = true;
                                if (_ManuallyUpadateFields.ContainsKey(key))
                                {
                                    _ManuallyUpadateFields[key] = subNode.InnerText;
                                }
                                else
                                {
                                    _ManuallyUpadateFields.Add(key, subNode.InnerText);
                                }
                            }
                        }
                    }
                }
            }



            // A side (S ship-to, B bill-to) that the request gives no address field for keeps its
            // address.
            foreach (string side in new[] { "S", "B" }.Where(side => !_ManuallyUpadateFields.Any(f => f.Key.EndsWith(side) && f.Value.Length > 0)).ToList())
            {
                // Every seeded key for that side is removed, not just the blank ones.
                addressFileds.Where(f => f.EndsWith(side)).ToList().ForEach(f => _ManuallyUpadateFields.Remove(f));
            }

            // Without an Address/Address2 header element or any collected field, no SQL runs at
            // all.
            if (needManuallyUpdateShipTo || needManuallyUpdateBillTo)
            {
                int Entry = oDocument.DocEntry;
                // This runs before the ODLN update, whose subqueries read the DLN12 address
                // columns of the same DocEntry.
                ManuallyUpadateFields(Entry.ToString(), "DLN12", OBJECT_TYPE_DELIVERY.ToString());
                string updateAddr1 = null, updateAddr2 = null, updateSqlFragment = "";
                if (needManuallyUpdateBillTo)
                {
                    // Without explicit header text, the bill-to text is built from DLN12's B
                    // columns and the country name from OCRY. HANA and SQL Server get different
                    // concatenation syntax, and an OCRY row must exist for CountryB or the join
                    // yields no row.
                    if (address == null)
                    {
                        if (IsHanaDB())
                        {
                            updateAddr1 = @"[Address] =                                      
                                    (select  CONCAT(CONCAT(CONCAT(CONCAT(CONCAT(CONCAT(CONCAT((CONCAT(CONCAT([StreetB],char(13)),[BlockB])),[CityB]),' '),[StateB]),' '),[ZipCodeB]),char(13))
                                    ,[OCRY].[Name])
                                    as [Address2] from [DLN12] join [OCRY] on [DLN12].[CountryB] = [OCRY].[Code]  where [DocEntry] = {0})";
                        }
                        else
                        {
                            updateAddr1 = @"  [Address] =  
                                    (select [StreetB] +char(13)+ [BlockB] +char(13) +[CityB]+' '+[StateB]+' ' +[ZipCodeB]  +char(13)+ OCRY.Name 
                                    as [Address2] from dln12 join OCRY on dln12.CountryB = ocry.Code where docEntry = {0}) ";
                        }

                    }
                    else
                    {
                        // Explicit header text is written as a quoted literal after
                        // EscapeCharacter.
                        updateAddr1 = "[Address] = '" + EscapeCharacter(address.InnerText) + "'";
                    }
                    // The pay-to code is blanked whenever the bill-to text is replaced.
                    updateAddr1 += ",[PayToCode] = ''";
                }
                if (needManuallyUpdateShipTo)
                {
                    // Ship-to follows the same pattern into [Address2] using DLN12's S columns and
                    // CountryS.
                    if (address2 == null)
                    {
                        if (IsHanaDB())
                        {
                            updateAddr2 = @"[Address2] =                                      
                                    (select  CONCAT(CONCAT(CONCAT(CONCAT(CONCAT(CONCAT(CONCAT((CONCAT(CONCAT([StreetS],char(13)),[BlockS])),[CityS]),' '),[StateS]),' '),[ZipCodeS]),char(13))
                                    ,[OCRY].[Name])
                                    as [Address2] from [DLN12] join [OCRY] on [DLN12].[CountryS] = [OCRY].[Code]  where [DocEntry] = {0})";
                        }
                        else
                        {
                            updateAddr2 = @"[Address2] =  
                                    (select [StreetS] +char(13)+ [BlockS] +char(13) +[CityS]+' '+[StateS]+' ' +[ZipCodeS]  +char(13)+ OCRY.Name 
                                    as [Address2] from dln12 join OCRY on dln12.CountryS = ocry.Code  where docEntry = {0}) ";
                        }

                    }
                    else
                    {
                        updateAddr2 = "[Address2] = '" + EscapeCharacter(address2.InnerText) + "'";
                    }
                    // The ship-to code is blanked whenever the ship-to text is replaced.
                    updateAddr2 += ",[ShipToCode] = ''";
                }

                List<string> updateFragmentList = new List<string>();
                if (updateAddr1 != null)
                {
                    updateFragmentList.Add(updateAddr1);
                }
                if (updateAddr2 != null)
                {
                    updateFragmentList.Add(updateAddr2);
                }
                string[] updateFragment = updateFragmentList.ToArray();
                // One or both fragments are joined by a comma into a single SET clause.
                updateSqlFragment = String.Join(",", updateFragment);

                string updateSql = "update ODLN set {0}  where  [DocEntry] = {1}";
                // The first Format keeps a literal "{0}" for the where clause, so the second
                // Format fills every {0}, including those inside the subquery fragments. DocEntry
                // 42 gives "update ODLN set [Address] = (… where docEntry = 42),[PayToCode] = ''
                // where [DocEntry] = 42".
                updateSql = String.Format(updateSql, updateSqlFragment, "{0}");
                updateSql = String.Format(updateSql, oDocument.DocEntry);

                try
                {
                    // Everything from here to the query runs inside the try, so any failure is
                    // turned into a warning.
                    updateSql = CaseSensitive(String.Format(updateSql, SAP_TABLE_DELIVERY));

                    Recordset oRecordset = (Recordset)this._oCompany.GetBusinessObject(BoObjectTypes.BoRecordset);
                    LogTrace("ProcessAddressFor945 SQL:" + updateSql);
                    // A failed update does not stop processing; the catch below records a Warning
                    // status that includes the SQL text.
                    oRecordset.DoQuery(updateSql);
                }
                catch (Exception)
                {
                    // Failed to execute
                    _ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Warning, "Failed to excute: " + updateSql, TransactionMode.Export));
                }
            }



            LogMethodEnded(_sCLASS_NAME, _sMETHOD_NAME);

        }


        /// <summary>
        /// Fills the document's AddressExtension from the XML ship-to and bill-to nodes. This
        /// happens only for drop ship or when the header has no ship-to or pay-to code.
        /// </summary>
        private void ProcessAddress(XmlNode xmlHeader, Documents oDocument)
        {
            string _sMETHOD_NAME = "ProcessAddress()";
            LogMethodStarted(_sCLASS_NAME, _sMETHOD_NAME);

            // Unlike ProcessAddressFor945, the path is relative to xmlHeader.
            XmlNode shipToNode = xmlHeader.SelectSingleNode(XML_SHIP_TO_ADDRESS);
            if (xmlHeader[BSP_FIELD_DROPSHIP_CODE] != null && xmlHeader[BSP_FIELD_DROPSHIP_CODE].InnerText == "EDIDROP")
            {
                _bDropShip = true;
            }

            if (_bDropShip || string.IsNullOrEmpty(GetElementValue(xmlHeader, BSP_FIELD_SHIP_TO_CODE, string.Empty)))
            {
                if (shipToNode != null)
                {
                    SetAddressValue(oDocument, "ShipTo", shipToNode);
                }
            }

            XmlNode billToNode = xmlHeader.SelectSingleNode(XML_BILL_TO_ADDRESS);
            if (_bDropShip || string.IsNullOrEmpty(GetElementValue(xmlHeader, BSP_FIELD_PAY_TO_CODE, string.Empty)))
            {
                if (billToNode != null)
                {
                    // The header's pay-to code is removed only when at least one bill-to field was
                    // actually set on the AddressExtension. Values diverted into
                    // _ManuallyUpadateFields don't count.
                    if (SetAddressValue(oDocument, "BillTo", billToNode))
                    {
                        if (xmlHeader[BSP_FIELD_PAY_TO_CODE] != null)
                        {
                            // clear this data
                            xmlHeader.RemoveChild(xmlHeader[BSP_FIELD_PAY_TO_CODE]);
                        }
                    }
                }
            }

            LogMethodEnded(_sCLASS_NAME, _sMETHOD_NAME);
        }

        /// <summary>
        /// Copies every IAddressExtension property whose name starts with sAddressType, such as
        /// "ShipTo", from another address extension onto this document.
        /// </summary>
        private void SetAddressValue(Documents oDocument, string sAddressType, IAddressExtension sourceAddress)
        {
            string _sMETHOD_NAME = "SetAddressValue()";
            LogMethodStarted(_sCLASS_NAME, _sMETHOD_NAME);

            Type addressType = typeof(IAddressExtension);
            PropertyInfo[] properityInfoArr = addressType.GetProperties();
            foreach (PropertyInfo properityInfo in properityInfoArr)
            {
                string sField = properityInfo.Name;
                // The prefix selects one side: "ShipTo" picks ShipToStreet, ShipToCity and the
                // rest, and leaves the BillTo properties alone.
                if (sField.StartsWith(sAddressType))
                {
                    // The value is passed on as text, so SetValue converts it back to the
                    // property's type.
                    string sValue = properityInfo.GetValue(sourceAddress, null).ToString();
                    SetValue(sField, sValue, ((Documents)((object)oDocument)).AddressExtension, addressType);
                }
            }

            LogMethodEnded(_sCLASS_NAME, _sMETHOD_NAME);
        }

        /// <summary>
        /// Sets AddressExtension properties named sAddressType plus each child node name, for
        /// example "BillTo" + "City" gives "BillToCity". Returns true if at least one property was
        /// set.
        /// </summary>
        private bool SetAddressValue(Documents oDocument, string sAddressType, XmlNode xmlAddress)
        {
            string _sMETHOD_NAME = "SetAddressValue()";
            LogMethodStarted(_sCLASS_NAME, _sMETHOD_NAME);

            Type addressType = typeof(IAddressExtension);
            bool blnSetSuccess = false;
            // These six names are kept in _ManuallyUpadateFields instead, but only while that
            // dictionary exists; when it is null they fall through to SetValue like any other
            // field.
            string[] needSaveSomeWhere = new string[] { "Address2B", "Address2S", "Address3B", "Address3S", "GlbLocNumS", "GlbLocNumB" };
            foreach (XmlNode subNode in xmlAddress.ChildNodes)
            {
                // Empty nodes are skipped, so they never overwrite a value or count toward the
                // result.
                if (!String.IsNullOrEmpty(subNode.InnerText))
                {
                    //Address2B and Address2S is not want to import into SAP B1 delivery department,so we'll update info manully
                    if (_ManuallyUpadateFields != null && needSaveSomeWhere.Contains(subNode.Name))
                    {
                        var key = subNode.Name;
                        if (_ManuallyUpadateFields.ContainsKey(key))
                        {
                            _ManuallyUpadateFields[key] = subNode.InnerText;
                        }
                        else
                        {
                            _ManuallyUpadateFields.Add(key, subNode.InnerText);
                        }
                    }
                    else
                    {
                        SetValue(sAddressType + subNode.Name, subNode.InnerText, ((Documents)((object)oDocument)).AddressExtension, addressType);
                        // True means SetValue was called, not that the property existed; an
                        // unknown name is logged by SetValue but still sets this flag.
                        blnSetSuccess = true;
                    }

                }
            }

            LogMethodEnded(_sCLASS_NAME, _sMETHOD_NAME);
            return blnSetSuccess;
        }
        /// <summary>
        /// Set value for object
        /// </summary>
        /// <param name="sField">field name</param>
        /// <param name="sValue">field value</param>
        /// <param name="oDocument">document object</param>
        /// <param name="documentType">document type</param>
        /// <param name="oFields">user defined fields of the document</param>
        /// <param name="cachedOFieldsDic">index of the user defined fields by name</param>
        private void SetValue(string sField, string sValue, object oDocument, Type documentType, Fields oFields = null, Dictionary<string, int> cachedOFieldsDic = null)
        {
            string _sMETHOD_NAME = "SetValue()";
            LogMethodStarted(_sCLASS_NAME, _sMETHOD_NAME);

            // Reflection lookup is case-sensitive and exact. Names with no public property, or
            // with a getter only, are logged as failures, yet still reach the user-defined field
            // step below.
            PropertyInfo documentProperty = documentType.GetProperty(sField);
            // An empty or null value never changes a property.
            if (documentProperty != null && !string.IsNullOrEmpty(sValue) && documentProperty.GetSetMethod() != null)
            {
                try
                {
                    // Yes/no values are parsed by enum member name, so the text must be a member
                    // name such as "tYES"; anything else throws and is logged below.
                    if (documentProperty.PropertyType == typeof(BoYesNoEnum))
                    {
                        var yesno = (BoYesNoEnum)Enum.Parse(typeof(BoYesNoEnum), sValue);
                        documentProperty.SetValue(oDocument, yesno, null);
                        
                    }
                    else if(documentProperty.PropertyType == typeof(BoAdEpnsDistribMethods))
                    {
                        // Distribution methods arrive as digit codes "1" to "5"; see
                        // GetBoAdEpnsDistribMethods.
                        documentProperty.SetValue(oDocument, GetBoAdEpnsDistribMethods(sValue), null);
                    }
                    else if (documentProperty.PropertyType == typeof(InvBaseDocTypeEnum))
                    {
                        documentProperty.SetValue(oDocument, GetInvBaseDocTypeMethods(sValue), null);
                    }
                    else if (documentProperty.PropertyType == typeof(BinActionTypeEnum))
                    {
                        // Only the exact text "batToWarehouse" selects to-warehouse; every other
                        // value, including a typo, becomes batFromWarehouse.
                        documentProperty.SetValue(oDocument, (sValue == "batToWarehouse" ? BinActionTypeEnum.batToWarehouse : BinActionTypeEnum.batFromWarehouse), null);
                        
                    }
                    else
                    {
                        // Other types use Convert.ChangeType with the current culture, so "12.5"
                        // converts to 12.5 for a double property only where "." is the decimal
                        // separator. A bad conversion throws and is caught.
                        documentProperty.SetValue(oDocument, Convert.ChangeType(sValue, documentProperty.PropertyType), null);
                    }
                    LogTrace(string.Format("{0} Document: {1}, Field: {2}, Value: {3}", _sMETHOD_NAME, documentType, sField, sValue));
                }
                catch (Exception e)
                {
                    // Conversion and COM errors are logged and swallowed, so one bad field does
                    // not stop the rest of the document.
                    LogTrace(string.Format("Failed to set value: {0} Document: {1}, Field: {2}, Value: {3}", _sMETHOD_NAME, documentType, sField, sValue));
                    LogTrace("Fail reason: " + e.Message);
                }
            }
            else
            {
                LogTrace(string.Format("Failed to set value: {0} Document: {1}, Field: {2}, Value: {3}", _sMETHOD_NAME, documentType, sField, sValue));
            }



            // This step runs whether or not the property step succeeded.
            if (sField.StartsWith("U_"))
            {
                //Set document user defined filed value
                if (cachedOFieldsDic != null && cachedOFieldsDic.Keys.Contains(sField))
                {
                    // The cached path needs oFields to be the same collection the index was built
                    // from (see CreateCaheFieldDic). It writes even an empty value, while the scan
                    // below skips empty ones.
                    oFields.Item(cachedOFieldsDic[sField]).Value = sValue;
                }
                else
                {
                    // Without a collection from the caller, one is taken from the object for only
                    // three interfaces; GetOFields handles stock transfers instead of packages.
                    if (oFields == null)
                    {
                        if (documentType == typeof(IDocuments))
                        {
                            oFields = ((Documents)oDocument).UserFields.Fields;
                        }
                        else if (documentType == typeof(IDocument_Lines))
                        {
                            oFields = ((Document_Lines)oDocument).UserFields.Fields;
                        }
                        else if (documentType == typeof(IDocumentPackages))
                        {
                            oFields = ((DocumentPackages)oDocument).UserFields.Fields;
                        }
                    }

                    if (oFields != null)
                    {
                        // The linear scan stops at the first field with an exact name match; a
                        // name that matches nothing is ignored without a log.
                        foreach (Field oField in oFields)
                        {
                            if (oField.Name == sField && !string.IsNullOrEmpty(sValue))
                            {
                                oField.Value = sValue;
                                LogTrace(string.Format("{0} UDF - Field: {1}, Value: {2}", _sMETHOD_NAME, sField, sValue));
                                break;
                            }
                        }
                    }
                }
            }
            LogMethodEnded(_sCLASS_NAME, _sMETHOD_NAME);
        }

        /// <summary>
        /// Maps five known names to fixed numeric values of InvBaseDocTypeEnum by cast; the match
        /// is case-sensitive.
        /// </summary>
        private InvBaseDocTypeEnum GetInvBaseDocTypeMethods(string value)
        {
            string _sMETHOD_NAME = "GetInvBaseDocTypeMethods()";
            LogMethodStarted(_sCLASS_NAME, _sMETHOD_NAME);
            InvBaseDocTypeEnum baseDocType;
            switch (value)
            {
                case "Empty":
                    baseDocType = (InvBaseDocTypeEnum)1;
                    break;
                case "PurchaseDeliveryNotes":
                    baseDocType = (InvBaseDocTypeEnum)2;
                    break;
                case "InventoryGeneralEntry":
                    baseDocType = (InvBaseDocTypeEnum)3;
                    break;
                case "WarehouseTransfers":
                    baseDocType = (InvBaseDocTypeEnum)4;
                    break;
                case "InventoryTransferRequest":
                    baseDocType = (InvBaseDocTypeEnum)5;
                    break;
                // Any other text, including null, falls to the default value 0.
                default:
                    baseDocType = (InvBaseDocTypeEnum)0;
                    break;
            }
            LogMethodEnded(_sCLASS_NAME, _sMETHOD_NAME);
            return baseDocType;
        }

        /// <summary>
        /// Maps the digit codes "1" to "5" to distribution methods, for example "3" gives
        /// aedm_Weight.
        /// </summary>
        private BoAdEpnsDistribMethods GetBoAdEpnsDistribMethods(string value)
        {
            string _sMETHOD_NAME = "GetBoAdEpnsDistribMethods()";
            LogMethodStarted(_sCLASS_NAME, _sMETHOD_NAME);
            BoAdEpnsDistribMethods distribMethod;
            switch (value)
            {
                case "1":
                    distribMethod = BoAdEpnsDistribMethods.aedm_Quantity;
                    break;
                case "2":
                    distribMethod = BoAdEpnsDistribMethods.aedm_Volume;
                    break;
                case "3":
                    distribMethod = BoAdEpnsDistribMethods.aedm_Weight;
                    break;
                case "4":
                    distribMethod = BoAdEpnsDistribMethods.aedm_Equally;
                    break;
                case "5":
                    distribMethod = BoAdEpnsDistribMethods.aedm_RowTotal;
                    break;
                // Unrecognised codes, including null or "0", give aedm_None instead of an error.
                default:
                    distribMethod = BoAdEpnsDistribMethods.aedm_None;
                    break;
            }
            LogMethodEnded(_sCLASS_NAME, _sMETHOD_NAME);
            return distribMethod;
        }

        /// <summary>
        /// Sets an agreement property by reflection, supporting BoYesNoEnum by member name and
        /// other types through Convert.ChangeType.
        /// </summary>
        private void SetValueBlanketAgreement(string sField, string sValue, object agreement, Type type, Dictionary<string, int> cachedOFieldsDic)
        {
            string _sMETHOD_NAME = "SetValueBlanketAgreement()";
            LogMethodStarted(_sCLASS_NAME, _sMETHOD_NAME);

            PropertyInfo agreementProperty = type.GetProperty(sField);
            // The same guards as SetValue apply: the property must exist and have a public setter,
            // and the value must be non-empty.
            if (agreementProperty != null && !string.IsNullOrEmpty(sValue) && agreementProperty.GetSetMethod() != null)
            {
                // No try/catch here, so a parse or conversion failure propagates to the caller.
                if (agreementProperty.PropertyType == typeof(BoYesNoEnum))
                {
                    var yesno = (BoYesNoEnum)Enum.Parse(typeof(BoYesNoEnum), sValue);
                    agreementProperty.SetValue(agreement, yesno, null);
                }
                else
                {
                    agreementProperty.SetValue(agreement, Convert.ChangeType(sValue, agreementProperty.PropertyType), null);
                }
                LogTrace(string.Format("{0} BlanketAgreement: {1}, Field: {2}, Value: {3}", _sMETHOD_NAME, agreement, sField, sValue));
            }
        }

        /// <summary>
        /// Releases the runtime wrapper of a COM object, such as a DI Recordset, so the COM object
        /// isn't held until garbage collection.
        /// </summary>
        private void releaseCOMObj(object obj)
        {
            // Null and plain .NET objects are skipped, so the helper can be called on any
            // reference. The wrapper must not be used after release.
            if (obj != null && Marshal.IsComObject(obj))
            {
                Marshal.ReleaseComObject(obj);
            }
        }

        #region Set Address

        /// <summary>
        /// Returns the user-defined field collection for four DI interfaces, or null for any other
        /// type.
        /// </summary>
        private Fields GetOFields(object oDocument, Type documentType)
        {
            Fields fields = null;
            if (documentType == typeof(IDocuments))
            {
                fields = ((Documents)oDocument).UserFields.Fields;
            }
            else if (documentType == typeof(IDocument_Lines))
            {
                fields = ((Document_Lines)oDocument).UserFields.Fields;
            }
            else if (documentType == typeof(IStockTransfer))
            {
                fields = ((StockTransfer)oDocument).UserFields.Fields;
            }
            else if (documentType == typeof(IStockTransfer_Lines))
            {
                fields = ((StockTransfer_Lines)oDocument).UserFields.Fields;
            }
            // The null result is safe to pass to CreateCaheFieldDic, which then returns an empty
            // dictionary.
            return fields;
        }

        /// <summary>
        /// Builds a name-to-position index in enumeration order. SetValue uses it with Fields.Item
        /// to skip a linear scan for every "U_" field.
        /// </summary>
        private Dictionary<string, int> CreateCaheFieldDic(Fields oFields)
        {
            Dictionary<String, int> caheFieldDic = new Dictionary<string, int>();
            if (oFields != null)
            {
                int iIndex = 0;
                foreach (Field oField in oFields)
                {
                    // Dictionary.Add throws ArgumentException if two fields share a name.
                    caheFieldDic.Add(oField.Name, iIndex);
                    iIndex++;
                }
            }
            return caheFieldDic;
        }
        #endregion Set Address

        /// <summary>
        /// Normalizes an ASN type code in place: the plain and addon spelling of a code both become
        /// the addon constant, and the no-ASN code becomes "No ASN".
        /// </summary>
        private bool CheckAsnType(ref string sType)
        {
            bool isValid = true;
            // Matching uses the upper-cased input, so case in the request doesn't matter; a null
            // sType throws NullReferenceException here.
            switch (sType.ToUpper())
            {
                case ASN_SOIP:
                case ASN_ADDON_SOIP:
                    sType = ASN_ADDON_SOIP;
                    break;
                case ASN_SOPI:
                case ASN_ADDON_SOPI:
                    sType = ASN_ADDON_SOPI;
                    break;
                case ASN_SOI:
                case ASN_ADDON_SOI:
                    sType = ASN_ADDON_SOI;
                    break;
                case ASN_SOITP:
                case ASN_ADDON_SOITP:
                    sType = ASN_ADDON_SOITP;
                    break;
                case ASN_SOTPI:
                case ASN_ADDON_SOTPI:
                    sType = ASN_ADDON_SOTPI;
                    break;
                case ASN_NOASN:
                    sType = "No ASN";
                    break;
                // An unknown code returns false and leaves sType unchanged.
                default:
                    isValid = false;
                    break;
            }
            return isValid;
        }

        /// <summary>
        /// Maps the same code groups as the overload above to a transaction type constant, without
        /// changing sType.
        /// </summary>
        private bool CheckAsnType(string sType, ref string sTransactionType)
        {
            bool isValid = true;
            switch (sType.ToUpper())
            {
                case ASN_SOIP:
                case ASN_ADDON_SOIP:
                    sTransactionType = TRANSACTION_ADVANCE_SHIP_NOTICE_SOIP;
                    break;
                case ASN_SOPI:
                case ASN_ADDON_SOPI:
                    sTransactionType = TRANSACTION_ADVANCE_SHIP_NOTICE_SOPI;
                    break;
                case ASN_SOI:
                case ASN_ADDON_SOI:
                    sTransactionType = TRANSACTION_ADVANCE_SHIP_NOTICE_SOI;
                    break;
                case ASN_SOITP:
                case ASN_ADDON_SOITP:
                    sTransactionType = TRANSACTION_ADVANCE_SHIP_NOTICE_SOITP;
                    break;
                case ASN_SOTPI:
                case ASN_ADDON_SOTPI:
                    sTransactionType = TRANSACTION_ADVANCE_SHIP_NOTICE_SOTPI;
                    break;
                case ASN_NOASN:
                    sTransactionType = TRANSACTION_ADVANCE_SHIP_NOTICE_NOASN;
                    break;
                // On an unknown code sTransactionType keeps whatever value the caller passed in.
                default:
                    isValid = false;
                    break;
            }
            return isValid;
        }

        private string EscapedCode(string code)
        {
            if (IsHanaDB()) {
                return code;
            }
            string sResult = string.Empty;
            for (int i = 0; i < code.Length; i++)
            {
                sResult += code[i] == '\'' ? code[i].ToString() : "\\" + code[i];
            }
            return sResult;
        }

    }
}
