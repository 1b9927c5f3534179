/*
 * Builds SQL WHERE fragments for the item catalog query on OITM, checks table columns through the
 * database's system catalog, resolves price list, sales person and contact person names and codes,
 * reads pick ticket rows, and validates the configured filters against lookup tables. Every SQL
 * text is built in one of two dialects, chosen by IsHanaDB(): double-quoted identifiers with
 * days_between for HANA, bracketed identifiers with DATEDIFF for SQL Server. The filter builders
 * read shared configuration fields such as _iInterval, _sItemGroups and _bAvailableForPrivara.
 * VerifyFilters reads _sSearchMethod, fills it in when empty, and throws on the first configured
 * value it cannot find.
 */
namespace Obdalia.Int.Platform.BSPSAPB1
{
    #region Using Directives
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using System.Data;
    using SAPbobsCOM;
    using Obdalia.Pub.Utils;
    using Obdalia.Int.Platform.BSPPlugin;
    #endregion
    public partial class BSPSAPB1 : BSPBasePlugin
    {
        #region Private methods for filters
        /// <summary>
        /// Returns a predicate that keeps items updated within the last _iInterval days, or never
        /// updated and created within that window. When both time stamp columns exist, the oldest
        /// day of the window is cut at the current time of day rather than at midnight. Example
        /// with _iInterval = 2 at 14:30:05: an item updated 0 or 1 days ago matches outright, while
        /// one updated 2 days ago matches only if UpdateTS &gt;= 143005.
        /// </summary>
        private string GetItemCatalogIntervalFilter()
        {
            string sIntervalFilter = string.Empty;


            // Both columns must exist for the time-of-day branch, because it reads UpdateTS for
            // updated rows and CreateTS for rows with no update date.
            bool bColumnCreateTsExist = CheckColumnExistingInDB("OITM", "CreateTS", false);
            bool bColumnUpdateTsExist = CheckColumnExistingInDB("OITM", "UpdateTS", false);

            // Check column
            if (bColumnCreateTsExist && bColumnUpdateTsExist)
            {
                // Time of day as HHmmss digits. The value is inserted unquoted, so the database
                // compares it as a number; "093000" is read as 93000.
                string sCurrentTime = System.DateTime.Now.ToString("HHmmss");

                // The HANA text uses unqualified quoted column names, while the SQL Server text
                // qualifies each column with [OITM].
                if (IsHanaDB())
                {
                    // The second OR range starts at interval-1, which the first term already
                    // covers, so only rows exactly _iInterval days old depend on the time stamp
                    // test. The same pattern repeats on CreateDate for rows whose UpdateDate is
                    // null.
                    sIntervalFilter = string.Format("((days_between(\"UpdateDate\", current_date) <= {0}) ", _iInterval - 1) +
                                                   string.Format("or (days_between(\"UpdateDate\", current_date) >= {0} and days_between(\"UpdateDate\", current_date) <= {1} and \"UpdateTS\" >= {2}) ", _iInterval - 1, _iInterval, sCurrentTime) +
                                                   string.Format("or (\"UpdateDate\" is null and days_between(\"CreateDate\", current_date) <= {0}) ", _iInterval - 1) +
                                                   string.Format("or (\"UpdateDate\" is null and days_between(\"CreateDate\", current_date) >= {0} and days_between(\"CreateDate\", current_date) <= {1} and \"CreateTS\" >= {2}))", _iInterval - 1, _iInterval, sCurrentTime);
                }
                else
                {

                    sIntervalFilter = string.Format("((DATEDIFF(DAY, [OITM].[UpdateDate], GETDATE()) <= {0}) ", _iInterval - 1) +
                                                   string.Format("or (DATEDIFF(DAY, [OITM].[UpdateDate], GETDATE()) >= {0} and DATEDIFF(DAY, [OITM].[UpdateDate], GETDATE()) <= {1} and [OITM].[UpdateTS] >= {2}) ", _iInterval - 1, _iInterval, sCurrentTime) +
                                                   string.Format("or ([OITM].[UpdateDate] is null and DATEDIFF(DAY, [OITM].[CreateDate], GETDATE()) <= {0}) ", _iInterval - 1) +
                                                   string.Format("or ([OITM].[UpdateDate] is null and DATEDIFF(DAY, [OITM].[CreateDate], GETDATE()) >= {0} and DATEDIFF(DAY, [OITM].[CreateDate], GETDATE()) <= {1} and [OITM].[CreateTs] >= {2}))", _iInterval - 1, _iInterval, sCurrentTime);
                }
            }
            else
            {
                // Without time stamp columns the window is whole days only, and _iInterval itself
                // is included. With _iInterval = 2, items updated 0, 1 or 2 days ago match.
                if (IsHanaDB())
                {
                    sIntervalFilter = string.Format("((days_between(\"UpdateDate\", current_date) <= {0}) ", _iInterval) +
                                                       string.Format("or (\"UpdateDate\" is null and days_between(\"CreateDate\", current_date) <= {0}))", _iInterval);
                }
                else
                {
                    sIntervalFilter = string.Format("((DATEDIFF(DAY, [OITM].[UpdateDate], GETDATE()) <= {0}) ", _iInterval) +
                                                       string.Format("or ([OITM].[UpdateDate] is null and DATEDIFF(DAY, [OITM].[CreateDate], GETDATE()) <= {0}))", _iInterval);
                }
            }
            return sIntervalFilter;
        }

        /// <summary>
        /// Yields the UDF = 'Y' condition only when the OITM column U_TRC_ItemMasterUDF exists and
        /// _bAvailableForPrivara is set; otherwise it returns an empty string.
        /// </summary>
        private string GetItemCatalogAvailableForTrcFilter()
        {
            string result = string.Empty;
            if (this.CheckColumnExistingInDB("OITM", "U_TRC_ItemMasterUDF", false) && _bAvailableForPrivara)
            {
                if (IsHanaDB())
                {
                    result = "(\"OITM\".\"U_TRC_ItemMasterUDF\"='Y')";
                }
                else
                {
                    result = "([OITM].[U_TRC_ItemMasterUDF]='Y')";
                }
            }
            return result;
        }

        /// <summary>
        /// Turns the configured item group names into an IN list of group codes looked up in OITB.
        /// It returns an empty string when no names are configured or none of them are found.
        /// </summary>
        private string GetItemCatalogItemGroupFilter()
        {
            string sFilter = string.Empty;
            // Splits on ';', trims each entry and drops blank ones. Example: "Food; ;Tools " gives
            // ["Food", "Tools"].
            var lstItemGroup = _sItemGroups.Split(';').ToList().Where(g => !string.IsNullOrEmpty(g.Trim())).Select(g => g.Trim()).ToList();
            if (lstItemGroup.Count > 0)
            {
                // The names are passed with the column ItmsGrpNam; each returned element is then
                // read for its ItmsGrpCod child.
                var lstResult = QueryItemCatalogRelatedData("OITB", lstItemGroup, "ItmsGrpNam", null, null, null, null, null, false, false, null);

                if (lstResult != null && lstResult.Elements()?.Count() > 0)
                {
                    var lstItemGroups = lstResult.Elements().Select(g => g.Element("ItmsGrpCod").Value.ToString()).ToList();
                    if (IsHanaDB())
                    {
                        if (lstItemGroups != null)
                        {
                            // Each code is wrapped in single quotes and followed by a comma, and
                            // the last comma is trimmed before the parentheses close. Codes 100
                            // and 101 give ("ItmsGrpCod" in ('100','101')).
                            sFilter += "(\"ItmsGrpCod\" in (";
                            lstItemGroups.ForEach(f =>
                            {
                                sFilter += ("'" + f + "',");
                            });
                            sFilter = sFilter.TrimEnd(',') + "))";
                        }
                    }
                    else
                    {
                        if (lstItemGroups != null)
                        {
                            sFilter += "([ItmsGrpCod] in (";
                            lstItemGroups.ForEach(f =>
                            {
                                sFilter += ("'" + f + "',");
                            });
                            sFilter = sFilter.TrimEnd(',') + "))";
                        }
                    }
                }
            }
            return sFilter;
        }
        #endregion
        /// <summary>
        /// Restricts the result to items whose InvntItem flag is 'Y', in the syntax of the current
        /// database.
        /// </summary>
        private string GetOnlyInventoryItemFilter()
        {
            string result = string.Empty;
            if (IsHanaDB())
            {
                result = "\"InvntItem\"='Y'";
            }
            else
            {
                result = "[InvntItem]='Y'";
            }
            return result;
        }
        /// <summary>
        /// Looks up the column in SYS.TABLE_COLUMNS on HANA, or in INFORMATION_SCHEMA.COLUMNS
        /// otherwise. Both names compare with = by default, or with LIKE when bIfFuzzySearch is
        /// set. The result is true whenever the helper returns an element; rows are not counted
        /// here.
        /// </summary>
        private bool CheckColumnExistingInDB(string sTableName, string sColumnName, bool bIfFuzzySearch = false)
        {
            bool bResult = false;
            string strSQL = string.Empty;
            string sSearchMethod = bIfFuzzySearch ? "like" : "=";
            if (IsHanaDB())
            {
                strSQL = "select \"COLUMN_NAME\",\"TABLE_NAME\" from \"SYS\".\"TABLE_COLUMNS\" where \"COLUMN_NAME\"" + sSearchMethod + "'" + sColumnName + "' and \"TABLE_NAME\"" + sSearchMethod + "'" + sTableName + "'";
            }
            else
            {
                strSQL = "select [COLUMN_NAME],[TABLE_NAME] from [INFORMATION_SCHEMA].[COLUMNS] where [COLUMN_NAME]" + sSearchMethod + "'" + sColumnName + "' and [TABLE_NAME]" + sSearchMethod + "'" + sTableName + "'";
            }

            XElement xExecuteResult = ExcuteGetXElement(
                    strSQL,
                    IsHanaDB() ? "TABLE_COLUMNS" : "COLUMNS",
                    "CheckColumnExistingInDB(): SQL:Query:[INFORMATION_SCHEMA] or \"TABLE_COLUMNS\"");

            if (xExecuteResult != null)
            {
                bResult = true;
            }

            return bResult;
        }

        /// <summary>
        /// Returns the names of columns in the table whose name contains sMatchingPattern as a
        /// literal substring, or an empty list when nothing matches.
        /// </summary>
        private List<string> CheckColumnExistingInDB(string sTableName, string sMatchingPattern)
        {
            List<string> lsColumNames = new List<string>();
            string strSQL = string.Empty;
            string sSearchMethod = " like ";
            // '_' and '%' are LIKE wildcards, so each one is prefixed with the escape character
            // '*'. Example: "TRC_" becomes "%TRC*_%" and matches a literal underscore.
            if (sMatchingPattern.Contains("_"))
            {
                sMatchingPattern = sMatchingPattern.Replace("_", "*_");
            }
            if (sMatchingPattern.Contains("%"))
            {
                sMatchingPattern = sMatchingPattern.Replace("%", "*%");
            }
            sMatchingPattern = "%" + sMatchingPattern + "%";
            if (IsHanaDB())
            {
                strSQL = "select \"COLUMN_NAME\",\"TABLE_NAME\" from \"SYS\".\"TABLE_COLUMNS\" where \"TABLE_NAME\"" + sSearchMethod + "'" + sTableName + "' and \"COLUMN_NAME\"" + sSearchMethod + "'" + sMatchingPattern + "'";
            }
            else
            {
                strSQL = "select [COLUMN_NAME],[TABLE_NAME] from [INFORMATION_SCHEMA].[COLUMNS] where [TABLE_NAME]" + sSearchMethod + "'" + sTableName + "' and [COLUMN_NAME]" + sSearchMethod + "'" + sMatchingPattern + "'";
            }
            // An ESCAPE clause binds to the LIKE directly before it. The column-name comparison is
            // therefore written last, so the '*' escapes apply to the pattern and not to the table
            // name.
            strSQL += "escape '*'";
            XElement xExecuteResult = ExcuteGetXElement(
                    strSQL,
                    IsHanaDB() ? "TABLE_COLUMNS" : "COLUMNS",
                    "CheckColumnExistingInDB(): SQL:Query:[INFORMATION_SCHEMA] or \"TABLE_COLUMNS\"");
            if (xExecuteResult != null && xExecuteResult?.Elements()?.Count() > 0)
            {
                lsColumNames = xExecuteResult.Elements()
                    .Select(c => c.Element("COLUMN_NAME").Value).ToList();
            }
            return lsColumNames;
        }

        /// <summary>
        /// Merges result into resultXml. On the first call, when resultXml is null, the caller's
        /// variable takes the result instance itself. Later calls append result's child elements.
        /// LINQ to XML copies an element that already has a parent, so result keeps its own
        /// children.
        /// </summary>
        private void ContactResultXml(XElement result, ref XElement resultXml)
        {
            if (resultXml == null)
            {
                resultXml = result;
            }
            else
            {
                if (result.Elements() != null || result.Elements()?.Count() != 0)
                {
                    foreach (XElement header in result.Elements())
                    {
                        resultXml.Add(header);
                    }
                }
            }
        }

        /// <summary>
        /// For each id, finds the first header whose keyNodeName child equals that id. It then
        /// overwrites the GroupNum, SlpCode and CntctCode values with names looked up from OPLN,
        /// OSLP and OCPR. A code with no match is replaced by an empty string.
        /// </summary>
        private void AddOtherInfoFor943(List<string> lstTxnIds, ref XElement xHeader, string keyNodeName)
        {
            foreach (string sDocEntry in lstTxnIds)
            {
                var xDocHeader = xHeader.Elements().FirstOrDefault(h => h.Element(keyNodeName).Value == sDocEntry);

                // GroupNum is looked up as a price list number (OPLN.ListNum), not as a payment
                // group.
                var xBP_PriceList = xDocHeader.Element("GroupNum");
                var xBP_SrcPerson = xDocHeader.Element("SlpCode");
                var xBP_Contact = xDocHeader.Element("CntctCode");

                string sBP_PriceList = GetPriceListNameOrCode("ListNum", "ListName", xBP_PriceList.Value);
                string sBP_SrcPerson = GetSalesPersonNameOrCode("SlpCode", "SlpName", xBP_SrcPerson.Value);
                string sBP_Contact = GetContactPersonNameOrCode("CntctCode", "Name", xBP_Contact.Value);

                xBP_PriceList.SetValue(sBP_PriceList);
                xBP_SrcPerson.SetValue(sBP_SrcPerson);
                xBP_Contact.SetValue(sBP_Contact);

            }
        }

        /// <summary>
        /// Reads one pick list header joined to its owner user in OUSR. The id is reparsed as an
        /// integer before it enters the SQL. Example: "12" becomes 12, while "abc" becomes NULL,
        /// and AbsEntry = NULL selects no rows.
        /// </summary>
        private XElement GetPickTicketHeader(string pickTicketId)
        {
            int iPickTicketId;
            string sPickTicketId = int.TryParse(pickTicketId, out iPickTicketId) ? iPickTicketId.ToString() : "NULL";
            string strSQL = IsHanaDB() ?
                "SELECT \"AbsEntry\",\"PickDate\",\"OwnerName\",\"OUSR\".\"U_NAME\",\"Name\",\"Status\",\"Remarks\" FROM \"OPKL\",\"OUSR\" " +
                "WHERE \"AbsEntry\" = " + sPickTicketId + " " +
                "AND \"OPKL\".\"OwnerCode\" = \"OUSR\".\"USERID\"" :
                "SELECT [OPKL].[AbsEntry],[OPKL].[PickDate],[OPKL].[OwnerName],[OUSR].[U_NAME],[OPKL].[Name],[OPKL].[Status],[OPKL].[Remarks] FROM [OPKL],[OUSR] " +
                "WHERE [OPKL].[AbsEntry] = " + sPickTicketId + " " +
                "AND [OPKL].[OwnerCode]= [OUSR].[USERID]";

            return GetDataByElementName(strSQL, "PickHeader", "OPKLOUSR", "GetPickTicketHeader()");
        }

        /// <summary>
        /// Reads all PKL1 rows of the pick list, one per released order line, using the same
        /// integer-or-NULL handling of the id.
        /// </summary>
        private XElement GetPickTicketLine(string pickTicketId)
        {
            int iPickTicketId;
            string sPickTicketId = int.TryParse(pickTicketId, out iPickTicketId) ? iPickTicketId.ToString() : "NULL";
            string strSQL = IsHanaDB() ?
                             "SELECT \"AbsEntry\",\"OrderEntry\",\"OrderLine\",\"RelQtty\",\"PickQtty\",\"PickStatus\" FROM \"PKL1\" " +
                             "WHERE \"AbsEntry\" = " + sPickTicketId :
                             "SELECT [PKL1].[AbsEntry],[PKL1].[OrderEntry],[PKL1].[OrderLine],[PKL1].[RelQtty],[PKL1].[PickQtty],[PKL1].[PickStatus] FROM [PKL1] " +
                             "WHERE [PKL1].[AbsEntry] = " + sPickTicketId;
            return GetDataByElementName(strSQL, "PickLine", "PKL1", "GetPickTicketLine()");
        }

        /// <summary>
        /// Method to get Price List Name of PriceList Code
        /// </summary>
        private string GetPriceListNameOrCode(string sField, string sReturnFeild, string priceList)
        {
            // Single quotes are doubled so the value stays inside the SQL string literal (O'Neil
            // becomes O'Neil with the quote doubled). sField is placed in the text as a column
            // name without escaping, so it must be a real OPLN column. Passing ("ListNum",
            // "ListName", code) returns a name, and swapping the two field names returns a number.
            string sPriceList = (priceList ?? string.Empty).Replace("'", "''");
            string strSQL = IsHanaDB() ? "select \"ListNum\", \"ListName\" from \"OPLN\" WHERE \"" + sField + "\" = '" + sPriceList + "'"
                                       : "select [OPLN].[ListNum], [OPLN].[ListName] from [OPLN] WHERE [OPLN].[" + sField + "] = '" + sPriceList + "'";

            // Each row's sReturnFeild child is read and trimmed, so that field must be one of the
            // two selected columns, ListNum or ListName.
            var lstPriceList = GetDataByElementName(strSQL, "ItemPrices", "OPLN", "GetPriceListNameFromCode()").Elements()?
                               .Select(e => e.Element(sReturnFeild).Value.ToString().Trim()).ToList();

            // No match gives an empty string; with several matches the first row is returned.
            if (!lstPriceList.Any())
                return string.Empty;

            return lstPriceList.FirstOrDefault();
        }

        /// <summary>
        /// Method to get SalesPerson Name of SalesPerson ID
        /// </summary>
        private string GetSalesPersonNameOrCode(string sField, string sReturnFeild, string salesPerson)
        {
            // Same lookup pattern against OSLP: quotes are doubled, sField selects the column to
            // compare, and sReturnFeild must be SlpCode or SlpName.
            string sSalesPerson = (salesPerson ?? string.Empty).Replace("'", "''");
            string strSQL = IsHanaDB() ? ("select \"SlpCode\", \"SlpName\" from \"OSLP\" where \"" + sField + "\" =  '" + sSalesPerson + "'")
                                       : ("select [OSLP].[SlpCode], [OSLP].[SlpName] from [OSLP] where [OSLP].[" + sField + "] =  '" + sSalesPerson + "'");

            var lstSalesPersonList = GetDataByElementName(strSQL, "SalesEmployee", "OSLP", "GetSalesPersonNameByID()").Elements()?
                               .Select(e => e.Element(sReturnFeild).Value.ToString().Trim()).ToList();

            if (!lstSalesPersonList.Any())
                return string.Empty;

            return lstSalesPersonList.FirstOrDefault();
        }

        /// <summary>
        /// Method to get Contact Person Name of Contact Code
        /// </summary>
        private string GetContactPersonNameOrCode(string sField, string sReturnFeild, string contactCode)
        {
            // Same lookup pattern against OCPR: sReturnFeild must be CntctCode or Name. No match
            // gives an empty string.
            string sContactCode = (contactCode ?? string.Empty).Replace("'", "''");
            string strSQL = IsHanaDB() ? ("select \"CntctCode\", \"Name\" from \"OCPR\" where \"" + sField + "\" =  '" + sContactCode + "'")
                                       : ("select [OCPR].[CntctCode], [OCPR].[Name] from [OCPR] where [OCPR].[" + sField + "] =  '" + sContactCode + "'");

            var lstContactPerson = GetDataByElementName(strSQL, "ContactPerson", "OCPR", "GetContactPersonNameByCode()").Elements()?
                               .Select(e => e.Element(sReturnFeild).Value.ToString().Trim()).ToList();

            if (!lstContactPerson.Any())
                return string.Empty;

            return lstContactPerson.FirstOrDefault();
        }

        /// <summary>
        /// Verify Config filters
        /// </summary>
        private void VerifyFilters()
        {
            bool bIsHANADB = IsHanaDB();

            // A null price source is treated as empty, which skips the price source check.
            string sPriceSource = string.IsNullOrEmpty(_sPriceSource) ? string.Empty : _sPriceSource;

            // Check Item Groups
            string[] lstItemGroups = string.IsNullOrEmpty(_sItemGroups) ? null :
                                                                      _sItemGroups.Split(';').Where(e => !string.IsNullOrEmpty(e.Trim())).Select(e => e).ToArray();

            // Check Warehouse
            string[] lstWarehousesOrLocations = string.IsNullOrEmpty(_sWhsLctns) ? null :
                                                                      _sWhsLctns.Split(';').Where(e => !string.IsNullOrEmpty(e.Trim())).Select(e => e).ToArray();
            // Item group and warehouse entries are split on ';' with blank entries removed, then
            // passed through ClearEmptyFilter. An unset setting stays null and skips its check.
            string[] itemGroups = lstItemGroups == null ? null : ClearEmptyFilter(lstItemGroups);
            string[] warehousesOrLocations = lstWarehousesOrLocations == null ? null : ClearEmptyFilter(lstWarehousesOrLocations);

            // An empty search method falls back to search by warehouse, and the field keeps that
            // value after this call.
            _sSearchMethod = string.IsNullOrEmpty(_sSearchMethod) ? SEARCH_METHDO_BY_WAREHOUSE : _sSearchMethod;

            if (_bPullSpecialPrice)
            {
                string sapDbVersion = GetSapDbVersion();
                // On versions starting with "93", the digits after the third character are
                // compared with 150. Example: "930120" gives 120, which adds a warning, while
                // "930180" gives 180 and goes on to validate the business partners.
                if (sapDbVersion.StartsWith("93") && int.Parse(sapDbVersion.Substring(3, sapDbVersion.Length - 3)) < 150)
                {
                    _WarningMessageList.Add("Current SAP version do not support to pull special pricing.");
                }

                else
                {
                    if (!string.IsNullOrEmpty(_sSpecialPriceBP))
                    {
                        // Entries are trimmed, and the whole list is checked in one ValidateBPs
                        // call.
                        var lst = _sSpecialPriceBP.Split(';').Select(e => e.Trim()).ToList();
                        if (!ValidateBPs(lst))
                        {
                            throw new Exception("There's invalid Business Partners in 'Special Pricing Business Patners'.");
                        }
                    }
                }
            }

            #region Verify "Price Source"
            if (!string.IsNullOrEmpty(sPriceSource))
            {
                // On HANA the table is qualified with the schema in _sCompanyCode.
                string strSQL = bIsHANADB ? string.Format(@"SELECT ""{0}"".""OPLN"".""ListName""" +
                                                           @"FROM ""{0}"".""OPLN""",
                    _sCompanyCode) :
                @"SELECT [OPLN].[ListName]" +
                 @"FROM [OPLN]";
                // Besides the OPLN list names, the two built-in price sources
                // PRICE_SOURCE_LAST_PURCHASE and PRICE_SOURCE_LAST_EVALUATED are accepted. The
                // comparison upper-cases both sides, so case does not matter.
                var lstPriceSource = GetData(strSQL, "ItemPrices", "ItemPrice", "GetItemPriceList()").Elements().Select(e => e.Element("ListName").Value.ToString().Trim()).ToList();
                // Add "Last Purchase Price"
                lstPriceSource.Add(PRICE_SOURCE_LAST_PURCHASE);
                lstPriceSource.Add(PRICE_SOURCE_LAST_EVALUATED);
                if (!lstPriceSource.Select(e => e.ToUpper()).ToList().Contains(sPriceSource.ToUpper()))
                {
                    throw new Exception(string.Format(MESSAGE_INVALID_PRICE_SOURCE_ERROR, sPriceSource));
                }
            }
            #endregion

            #region Verify "Item Groups"
            if (itemGroups != null)
            {
                string strSQL = bIsHANADB ? string.Format(@"SELECT ""{0}"".""OITB"".""ItmsGrpNam""" +
                                                           @"FROM ""{0}"".""OITB""",
                    _sCompanyCode) :
                                            @"SELECT [OITB].[ItmsGrpNam]" +
                                             @"FROM [OITB]";
                // Group names read from OITB are trimmed and compared with each configured group
                // without regard to case.
                var lstItemGroupsFormDB = GetData(strSQL, "ItemGroups", "ItemGroup", "GetItemGroups()").Elements().Select(e => e.Element("ItmsGrpNam").Value.ToString().Trim()).ToList();
                foreach (string itemGroup in itemGroups)
                {
                    if (!lstItemGroupsFormDB.Select(e => e.ToUpper()).ToList().Contains(itemGroup.ToUpper()))
                    {
                        throw new Exception(string.Format(MESSAGE_INVALID_ITEM_GROUP, itemGroup));
                    }
                }
            }
            #endregion

            #region Verify "Warehouse"
            // A search method other than by location falls through to the warehouse check via the
            // default case.
            switch (_sSearchMethod)
            {
                case SEARCH_METHDO_BY_LOACTION:
                    #region Search method: By Location
                    if (warehousesOrLocations != null)
                    {
                        string strSQL = bIsHANADB ? string.Format(@"SELECT ""{0}"".""OLCT"".""Location""" +
                                                                   @"FROM ""{0}"".""OLCT""",
                                                                   _sCompanyCode) :
                                                    @"SELECT [OLCT].[Location]" +
                                                     @"FROM [OLCT]";
                        // The configured entries are checked against OLCT location names, ignoring
                        // case.
                        var lstLcation = GetData(strSQL, "Locations", "Location", "GeLocations()").Elements().Select(e => e.Element("Location").Value.ToString().Trim()).ToList();
                        foreach (string sLocation in warehousesOrLocations)
                        {
                            if (!lstLcation.Select(e => e.ToUpper()).ToList().Contains(sLocation.ToUpper()))
                            {
                                throw new Exception(string.Format(MESSAGE_INVALID_LOCATION, sLocation));
                            }
                        }
                    }
                    #endregion
                    break;

                case SEARCH_METHDO_BY_WAREHOUSE:
                default:
                    #region Search method: By Warehouse
                    if (warehousesOrLocations != null)
                    {
                        // Versions starting with "88" read only WhsCode. Other versions also read
                        // the Inactive column, which the loop below uses.
                        string strSQL = GetSapDbVersion().StartsWith("88") ? (bIsHANADB ? string.Format(@"SELECT ""{0}"".""OWHS"".""WhsCode""" +
                                                                                                          @"FROM ""{0}"".""OWHS""",
                                                                                                          _sCompanyCode)
                                                                                                       :
                                                                                @"SELECT [WhsCode]" +
                                                                                 @"FROM [OWHS]"
                                                                            )
                                                                              :
                                                      (bIsHANADB ? string.Format(@"SELECT ""{0}"".""OWHS"".""WhsCode"",""{0}"".""OWHS"".""Inactive""" +
                                                                                  @"FROM ""{0}"".""OWHS""",
                                                                                  _sCompanyCode)
                                                                                 :
                                                                   @"SELECT [OWHS].[WhsCode],[OWHS].[Inactive]" +
                                                                    @"FROM [OWHS]");

                        var warehouses = GetData(strSQL, "Warehouses", "Warehouse", "GetWarehouses()");
                        // The warehouse code is read from the element named by BSP_FIELD_WHS_CODE,
                        // so that constant must match the selected WhsCode column.
                        var lstWarehouse = warehouses.Elements().Select(e => e.Element(BSP_FIELD_WHS_CODE).Value.ToString().Trim()).ToList();

                        foreach (string whs in warehousesOrLocations)
                        {
                            if (!lstWarehouse.Select(e => e.ToUpper()).ToList().Contains(whs.ToUpper()))
                            {
                                throw new Exception(string.Format(MESSAGE_INVALID_WAREHOUSE, whs));
                            }
                            else
                            {
                                if (!GetSapDbVersion().StartsWith("88"))
                                {
                                    // For an existing warehouse on versions other than "88", its
                                    // Inactive flag is read. A value of 'Y' rejects the
                                    // configuration even though the code exists.
                                    var lsWhsCode = warehouses.Elements().Where(e => e.Element(BSP_FIELD_WHS_CODE).Value.ToString().Trim() == whs).Select(e => e.Element("Inactive").Value.ToString().Trim()).FirstOrDefault();

                                    if (!string.IsNullOrEmpty(lsWhsCode) && lsWhsCode == "Y")
                                    {
                                        throw new Exception(string.Format(MESSAGE_INACTIVE_WAREHOUSE, whs));
                                    }
                                }
                            }
                        }
                    }
                    #endregion
                    break;
            }
            #endregion
            // Price lists are checked only when _bAdditionalItemAndPricingData is set. Configured
            // names are trimmed and blank entries dropped, then each name is compared, ignoring
            // case, with every ListName in OPLN.
            if (!string.IsNullOrEmpty(_sPriceLists) && this._bAdditionalItemAndPricingData)
            {
                List<string> lstPriceListsNamesFromConfig = _sPriceLists.Split(';').Where(e => !string.IsNullOrEmpty(e.Trim())).Select(e => e.Trim()).ToList();

                var qPriceListsNamesFromQuery = QueryItemCatalogRelatedData("OPLN", null, null, null, null,
                                                                            new List<string>() { "ListNum", "ListName" }, null, null, false, false, null).Elements();
                var lstPriceListsNamesFromQuery = qPriceListsNamesFromQuery.Select(p => p.Element("ListName").Value.ToUpper()).ToList();

                lstPriceListsNamesFromConfig.ForEach(price =>
                {
                    if (!lstPriceListsNamesFromQuery.Contains(price.ToUpper()))
                    {
                        throw new Exception(string.Format("Cannot find Price list name '{0}' in SAP", price));
                    }
                });
            }
        }
    }
}
