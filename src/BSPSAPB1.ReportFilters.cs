/*
 * Builds the WHERE clause for an inventory report from two semicolon-separated settings, item
 * groups and warehouses or locations, and writes it in either SAP HANA or SQL Server syntax
 * depending on IsHanaDB. Before any name goes into the clause, FormatFilters looks it up in the
 * company database and keeps only the names that exist there. The field _sSearchMethod decides
 * whether the second setting is read as warehouse codes or as location names. The file also holds
 * small helpers: one cleans up blank filter entries, one checks a string for SQL punctuation, and
 * one lists business partner codes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Xml.Serialization;
using System.Xml.Linq;

using Obdalia.Int.Platform.BSPPlugin;
using Obdalia.Pub.Utils;

using SAPbobsCOM;
using System.Text.RegularExpressions;


namespace Obdalia.Int.Platform.BSPSAPB1
{
    public partial class BSPSAPB1 : BSPBasePlugin
    {
        /// <summary>
        /// Keeps only the names in filter that exist in the lookup table for filterType, comparing
        /// without regard to case. The values returned are the trimmed database spellings, in
        /// database row order. For example, filter {"tools"} against a table holding "Tools " gives
        /// {"Tools"}. Names with no match are dropped, so the result can be empty.
        /// </summary>
        private string[] FormatFilters(string[] filter,string filterType)
        {
            // The backend decides the quoting style. HANA names are wrapped in double quotes and
            // prefixed with the company schema, while SQL Server names use square brackets.
            bool isHanaDB = IsHanaDB();
            switch(filterType)
            {
                case "ItemGroups":
                    // Only the HANA query names the schema through _sCompanyCode. The SQL Server
                    // query relies on the database the connection already points at.
                    string command = isHanaDB
                        ? string.Format("SELECT \"{0}\".\"OITB\".\"ItmsGrpNam\""
                                + "FROM \"{0}\".\"OITB\"", _sCompanyCode)
                        : "SELECT [OITB].[ItmsGrpNam]"
                                + "FROM [OITB]";
                    // For each row, the filter is upper-cased again and the row value is kept if
                    // its upper-cased form is in that list. The value kept is the row value, not
                    // the caller's string.
                    return GetData(command, "ItemGroups", "ItemGroup", "GetItemGroups()").Elements()
                        .Select(e => e.Element("ItmsGrpNam").Value.ToString().Trim()).ToList<string>()
                        .Where(e => filter.Select(a => a.ToUpper()).ToList<string>().Contains(e.ToUpper()))
                        .Select(e => e).ToArray<string>();
                case "Locations":
                    command = isHanaDB
                        ? string.Format("SELECT \"{0}\".\"OLCT\".\"Location\""
                                + "FROM \"{0}\".\"OLCT\"", _sCompanyCode)
                        : "SELECT [OLCT].[Location]"
                                + "FROM [OLCT]";
                    return GetData(command, "Locations", "Location", "GeLocations()").Elements()
                        .Select(e => e.Element("Location").Value.ToString().Trim()).ToList<string>()
                        .Where(e => filter.Select(a => a.ToUpper()).ToList<string>().Contains(e.ToUpper()))
                        .Select(e => e).ToArray<string>();
                case "Warehouses":
                    // When the database version string starts with "88", no lookup is done and the
                    // caller's codes come back as given.
                    if(GetSapDbVersion().StartsWith("88"))
                    {
                        return filter;
                    }
                    // Only warehouses whose Inactive flag is not 'Y' can match, so a code for an
                    // inactive warehouse is dropped.
                    command = isHanaDB
                        ? string.Format("SELECT \"{0}\".\"OWHS\".\"WhsCode\""
                                + "FROM \"{0}\".\"OWHS\""
                                + "WHERE \"{0}\".\"OWHS\".\"Inactive\" <> 'Y'", _sCompanyCode)
                        : "SELECT [WhsCode]"
                                + "FROM [OWHS]"
                                + "WHERE [OWHS].[Inactive] <> 'Y'";
                    return GetData(command, "Warehouses", "Warehouse", "GetWarehouses()").Elements()
                        .Select(e => e.Element(BSP_FIELD_WHS_CODE).Value.ToString().Trim()).ToList<string>()
                        .Where(e => filter.Select(a => a.ToUpper()).ToList<string>().Contains(e.ToUpper()))
                        .Select(e => e).ToArray<string>();
                // Any other filterType passes through unchanged, with no database lookup.
                default:
                    return filter;

            }
            
        }

        /// <summary>
        /// Returns either an empty string, when no clause applies, or "WHERE " followed by the
        /// clauses joined with " AND ". For example, item groups "Tools;Parts" and warehouse "01"
        /// on SQL Server, all found in the database, give "WHERE ItemGroup IN ('Tools','Parts') AND
        /// WhsCode IN ('01')", assuming CheckNameforSQL leaves those names unchanged.
        /// </summary>
        private string GetInventoryReportFilter()
        {
            string strFilter = string.Empty;
            bool isHanaDB = IsHanaDB();
            // An empty or null setting becomes null here, which means that filter is skipped
            // entirely.
            string[] itemGroups = string.IsNullOrEmpty(_sItemGroups) ? null : _sItemGroups.Split(';');
            string[] warehouses = string.IsNullOrEmpty(_sWhsLctns) ? null : _sWhsLctns.Split(';');
            // apply the formating such as trim and making it case sensitive for the DB
            itemGroups = itemGroups == null ? null : FormatFilters(ClearEmptyFilter(itemGroups), "ItemGroups");
            // Warehouses are only trimmed at this point, because which table they are checked
            // against depends on the search method chosen below.
            warehouses = warehouses == null ? null : ClearEmptyFilter(warehouses);

            // The default is written back to the field itself, so later reads of _sSearchMethod
            // also see the by-warehouse method.
            _sSearchMethod = string.IsNullOrEmpty(_sSearchMethod) ? SEARCH_METHDO_BY_WAREHOUSE : _sSearchMethod;

            List<string> lstFilter = new List<string>();
            // If every configured item group was dropped by the lookup, the count is zero and no
            // item group clause is added.
            if (itemGroups != null && itemGroups.Count() >0)
            {
                string strItemGroup = string.Empty;
                if (itemGroups.Count() == 1)
                {
                    if (!string.IsNullOrEmpty(itemGroups[0].Trim()))
                    {
                        strItemGroup = string.Format(isHanaDB ? "\"ItemGroup\" IN ('{0}')" : "ItemGroup IN ('{0}')",
                                CheckNameforSQL(itemGroups[0], ""));
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(itemGroups[0].Trim()))
                    {
                        strItemGroup = string.Format(isHanaDB ? "\"ItemGroup\" IN ('{0}'" : "ItemGroup IN ('{0}'",
                                CheckNameforSQL(itemGroups[0].Trim(), ""));
                    }
                    // The first entry opens the IN list and each later entry appends ",'name'".
                    // The closing parenthesis is added once, after the loop.
                    for (int i = 1; i < itemGroups.Count(); i++)
                    {
                        if (!string.IsNullOrEmpty(itemGroups[i].Trim()))
                        {
                            strItemGroup += String.Format(",'{0}'",
                                CheckNameforSQL(itemGroups[i].Trim(), ""));
                        }
                    }
                    strItemGroup += ")";
                }
                // The clause is added to the list even if it is still an empty string.
                lstFilter.Add(strItemGroup);

            }
            switch (_sSearchMethod)
            {
                case SEARCH_METHDO_BY_LOACTION:
                    // In location mode, the entries are checked against OLCT location names
                    // instead of warehouse codes.
                    if (warehouses != null && warehouses.Count() > 0)
                    {
                        warehouses = FormatFilters(warehouses, "Locations");
                    }
                    if (warehouses != null && warehouses.Count() > 0)
                    {
                        string strItemLCTN = string.Empty;
                        if (warehouses.Count() == 1)
                        {
                            if (!string.IsNullOrEmpty(warehouses[0].Trim()))
                            {
                                strItemLCTN = string.Format(
                                    isHanaDB ? "\"DropShip\" <> 'Y' AND \"Location\" IN ('{0}')" 
                                    : "DropShip <> 'Y' AND Location IN ('{0}')",
                                   CheckNameforSQL(warehouses[0].Trim(), ""));
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(warehouses[0].Trim()))
                            {
                                strItemLCTN = string.Format(
                                    isHanaDB ? "\"DropShip\" <> 'Y' AND \"Location\" IN ('{0}'"
                                    : "DropShip <> 'Y' AND Location IN ('{0}'",
                                   CheckNameforSQL(warehouses[0].Trim(), ""));
                            }
                            for (int i = 1; i < warehouses.Count(); i++)
                            {
                                if (!string.IsNullOrEmpty(warehouses[i].Trim()))
                                {
                                    strItemLCTN += String.Format(",'{0}'",
                                        CheckNameforSQL(warehouses[i].Trim(), ""));
                                }
                            }
                            strItemLCTN += ")";

                        }

                        lstFilter.Add(strItemLCTN);
                    }
                    else
                    {
                        // Even with no usable locations, drop-ship rows are still excluded, so
                        // location mode always adds at least this clause.
                        string strItemLCTN = string.Empty;
                        strItemLCTN = isHanaDB ? "\"DropShip\" <> 'Y'" : "DropShip <> 'Y'";
                        lstFilter.Add(strItemLCTN);
                    }
                    break;
                case SEARCH_METHDO_BY_WAREHOUSE:
                default:
                    if (warehouses != null && warehouses.Count() > 0)
                    {
                        // In warehouse mode, the entries are kept only if they are active
                        // warehouse codes in OWHS, unless the version check returns them
                        // unchanged.
                        warehouses = FormatFilters(warehouses, "Warehouses");
                    }
                    // If none of the given codes survive the lookup, no warehouse clause is added
                    // and the result is not limited by warehouse.
                    if (warehouses != null && warehouses.Count() > 0)
                    {
                        string strItemWHS = string.Empty;
                        if (warehouses.Count() == 1)
                        {
                            if (!string.IsNullOrEmpty(warehouses[0].Trim()))
                            {
                                strItemWHS = string.Format(isHanaDB ? "\"WhsCode\" IN ('{0}')" : "WhsCode IN ('{0}')",
                                   CheckNameforSQL(warehouses[0].Trim(), ""));
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(warehouses[0].Trim()))
                            {
                                strItemWHS = string.Format(isHanaDB ? "\"WhsCode\" IN ('{0}'" : "WhsCode IN ('{0}'",
                                                   CheckNameforSQL(warehouses[0].Trim(), ""));
                            }
                            for (int i = 1; i < warehouses.Count(); i++)
                            {
                                if (!string.IsNullOrEmpty(warehouses[i].Trim()))
                                {
                                    strItemWHS += String.Format(",'{0}'",
                                        CheckNameforSQL(warehouses[i].Trim(), ""));
                                }
                            }
                            strItemWHS += ")";
                        }

                        lstFilter.Add(strItemWHS);
                    }
                    break;

            }

            // The first clause follows "WHERE" and each later clause is prefixed with " AND ".
            if (lstFilter != null && lstFilter.Count() > 0)
            {
                if (lstFilter.Count() == 1)
                {
                    strFilter = "WHERE " + lstFilter.FirstOrDefault();
                }
                else
                {
                    strFilter = "WHERE " + lstFilter.FirstOrDefault();
                    for (int i = 1; i < lstFilter.Count(); i++)
                    {
                        strFilter += " AND " + lstFilter[i];
                    }
                }
            }

            return strFilter;
        }
        /// <summary>
        /// Trims every entry and drops those that are empty or only whitespace. For example, {" A
        /// ", "", " "} becomes {"A"}.
        /// </summary>
        private string[] ClearEmptyFilter(string[] filters)
        {
            return filters.Where(e => !string.IsNullOrEmpty(e.Trim())).Select(e => e.Trim()).ToArray<string>();
        }

        /// <summary>
        /// Returns false if str contains any character in the class: hyphen, pipe, semicolon,
        /// comma, slash, parentheses, square or curly brackets, percent, at sign, asterisk,
        /// exclamation mark or single quote. Inside a character class the pipe is a literal
        /// character, not an alternation.
        /// </summary>
        private bool IsSafeSqlString(String str)
        {
            return !Regex.IsMatch(str, @"[-|;|,|\/|\(|\)|\[|\]|\}|\{|%|@|\*|!|\']");
        }

        /// <summary>
        /// Returns the CardCode of every OCRD row, or an empty list when the query yields no XML.
        /// </summary>
        private List<string> GetBPList()
        {
            List<string> lstBPS = new List<string>();
            // The query uses only SQL Server bracket syntax and has no HANA variant.
            string strCmd = "SELECT [CardCode] FROM [OCRD]";

            int recordSet;
            // The record count returned through the out parameter is not used afterwards.
            XElement xeCustomers = ExecuteGetXElement(strCmd, "OCRD",
                "GetBPList()", out recordSet);
            if (xeCustomers != null)
            {
                // Rows without a card code element are skipped, so a missing element never causes
                // a null dereference here.
                lstBPS = xeCustomers.Elements().Where(e => e.Element(BSP_FIELD_CARD_CODE) != null)
                    .Select(e => e.Element(BSP_FIELD_CARD_CODE).Value).ToList<string>();
            }

            return lstBPS;
        }

    }
}
