/*
 * Builds SQL WHERE fragments for address and due-date filters, and gathers per-partner import
 * settings onto transaction headers before they are consolidated. The filter builders take the
 * WHERE text by reference and either start it with "WHERE" or append " AND ..." to it, so several
 * filters can be chained into one clause. GetImportTxnsSettings turns each child element of the
 * header XML into a TxnHeader, then picks the ASN, warehouse shipping order or general path to
 * copy configuration values onto the headers. DeleteErrorTxn then drops headers flagged as errors,
 * and ConsolidateDocHeader groups what remains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Data;
using System.Xml.Schema;
using SAPbobsCOM;
using Obdalia.Int.Platform.BSPPlugin;

namespace Obdalia.Int.Platform.BSPSAPB1
{
    public partial class BSPSAPB1 : BSPBasePlugin
    {

        #region Business Methods
        /// <summary>
        /// Adds an address condition to sWhereSql that keeps rows whose sKey is among the DocEntry
        /// values of sAddressTable rows matching the search value. STARTSWITH, ENDSWITH and
        /// CONTAINS add a match on any of five upper-cased address columns. MATCHCRITERIA_NONE adds
        /// its own fixed subquery. Any other criteria value leaves sWhereSql unchanged.
        /// </summary>
        private void BuildAddressFilterSql(ref String sWhereSql, String sKey, String sAddressTable, String sAddrCriteria, String sAddrSearchValue)
        {
            // Each address column is qualified with the bracketed table name and wrapped in
            // UPPER(...), e.g. table "CRD1" gives "UPPER([CRD1].[StreetS])".
            String sStreetField = String.Format("[{0}].[StreetS]", sAddressTable);
            sStreetField = String.Format("UPPER({0})", sStreetField);

            String sAddress2Field = String.Format("[{0}].[Address2S]", sAddressTable);
            sAddress2Field = String.Format("UPPER({0})", sAddress2Field);

            String sAddress3Field = String.Format("[{0}].[Address3S]", sAddressTable);
            sAddress3Field = String.Format("UPPER({0})", sAddress3Field);

            String sAddress4Field = String.Format("[{0}].[StreetNoS]", sAddressTable);
            sAddress4Field = String.Format("UPPER({0})", sAddress4Field);

            String sAddress5Field = String.Format("[{0}].[BlockS]", sAddressTable);
            sAddress5Field = String.Format("UPPER({0})", sAddress5Field);

            String sDocEntryField = String.Format("[{0}].[DocEntry]", sAddressTable);
            String sTable = String.Format("[{0}]", sAddressTable);

            // The search value passes through CheckNameforSQL in its "LIKE" mode before it is
            // placed inside the quoted LIKE patterns built below.
            sAddrSearchValue = CheckNameforSQL(sAddrSearchValue, "LIKE");

            String sFilterSql = null;
            // The UNION subquery is built for every criteria other than MATCHCRITERIA_NONE, but it
            // is only used by the three wildcard criteria handled next.
            if (!sAddrCriteria.Equals(MATCHCRITERIA_NONE))
            {
                sFilterSql = BuildAddressFilterInSql(sAddrCriteria, sDocEntryField, sTable, sAddrSearchValue, sStreetField, sAddress2Field, sAddress3Field, sAddress4Field, sAddress5Field);
            }

            // Criteria are compared as literal strings here, and they must match the case labels
            // in BuildAddressFilterInSql for the wildcards to be applied.
            if (sAddrCriteria == "STARTSWITH" || sAddrCriteria == "ENDSWITH" || sAddrCriteria == "CONTAINS")
            {
                if (String.IsNullOrEmpty(sWhereSql))
                {
                    sWhereSql = String.Format("WHERE ({0} IN ({1}))", sKey, sFilterSql);
                }
                else
                {
                    // The existing clause comes first and the new condition is appended with AND.
                    // For example, "WHERE A=1" becomes " WHERE A=1 AND (key IN (...))".
                    sWhereSql = String.Format(" {2} AND ({0} IN ({1}))", sKey, sFilterSql, sWhereSql);
                }
            }
            else if (sAddrCriteria == MATCHCRITERIA_NONE)
            {
                if (String.IsNullOrEmpty(sWhereSql))
                {
                    sWhereSql = String.Format("WHERE ({0} IN (SELECT {2} FROM {1} WHERE {4} ='' and {4} <> '' ))", sKey, sTable, sDocEntryField, sAddrSearchValue, sStreetField, sAddress2Field, sAddress3Field);
                }
                else
                {
                    sWhereSql = String.Format(" {7} AND ({0} IN (SELECT {2} FROM {1} WHERE {4} = '' and {4}<>'' ))", sKey, sTable, sDocEntryField, sAddrSearchValue, sStreetField, sAddress2Field, sAddress3Field, sWhereSql);
                }
            }
        }

        /// <summary>
        /// Returns a UNION of five SELECTs, one per address column, each returning sDocEntry for
        /// rows whose column is LIKE the search value wrapped in the wildcards chosen for
        /// filterType. UNION also removes duplicate DocEntry values when several columns match.
        /// </summary>
        private String BuildAddressFilterInSql(String filterType, String sDocEntry, String sTable, String sAddrSearchValue, String sAddress1, String sAddress2, String sAddress3, String sAddress4, String sAddress5)
        {
            String sFilterSql;
            String leftString = "";
            String rightString = "";
            // An unrecognised filterType leaves both wildcards empty, so the LIKE compares against
            // the search value with no added wildcards.
            switch (filterType)
            {
                case "STARTSWITH":
                    leftString = "";
                    rightString = "%";
                    break;
                case "ENDSWITH":
                    leftString = "%";
                    rightString = "";
                    break;
                case "CONTAINS":
                    leftString = "%";
                    rightString = "%";
                    break;
            }
            // Format slots: 0 is the DocEntry column, 1 the table, 2 the search value, 3 to 7 the
            // five columns, 8 and 9 the wildcards. For example, CONTAINS with "MAIN" gives "...
            // WHERE UPPER([T].[StreetS]) LIKE '%MAIN%'" for each column.
            sFilterSql = String.Format("SELECT {0} FROM {1} WHERE {3} LIKE '{8}{2}{9}'\r\n                           UNION \r\n                           SELECT {0} FROM {1} WHERE {4} LIKE '{8}{2}{9}'\r\n                           UNION\r\n                           SELECT {0} FROM {1} WHERE {5} LIKE '{8}{2}{9}'\r\n                           UNION\r\n                           SELECT {0} FROM {1} WHERE {6} LIKE '{8}{2}{9}'\r\n                           UNION\r\n                           SELECT {0} FROM {1} WHERE {7} LIKE '{8}{2}{9}'", sDocEntry, sTable, sAddrSearchValue, sAddress1, sAddress2, sAddress3, sAddress4, sAddress5, leftString, rightString);
            return sFilterSql;
        }

        /// <summary>
        /// Appends a date condition on sKey chosen by the _sShipDateSelection field. The start and
        /// end date parameters are only read by the "RANGE" case. Dates are written as 'yyyy-MM-dd'
        /// strings. A selection that matches no case leaves sWhereSql unchanged.
        /// </summary>
        private void BuildDueDateFilterSql(ref String sWhereSql, String sKey, String sStartDate, String sEndDate)
        {
            String sFromToday, sFromDateTomorrow, sFromDateWeekStart, sToDateWeekEnd;
            sFromToday = DateTime.Today.ToString("yyyy-MM-dd");
            sFromDateTomorrow = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
            // DayOfWeek counts Sunday as 0, so the week here runs from Sunday to Saturday. On a
            // Wednesday (3), AddDays(-3) gives the Sunday and AddDays(6 - 3) gives the Saturday.
            sFromDateWeekStart = DateTime.Today.AddDays(0 - Convert.ToInt32(DateTime.Today.DayOfWeek)).ToString("yyyy-MM-dd");
            sToDateWeekEnd = DateTime.Today.AddDays(6 - Convert.ToInt32(DateTime.Today.DayOfWeek)).ToString("yyyy-MM-dd");

            switch (_sShipDateSelection)
            {
                case SHIPDUEDATE_TODAY:
                    if (String.IsNullOrEmpty(sWhereSql))
                    {
                        sWhereSql = String.Format("WHERE {0}='{1}'", sKey, sFromToday);
                    }
                    else
                    {
                        sWhereSql = String.Format("{0} AND {1}='{2}'", sWhereSql, sKey, sFromToday);
                    }
                    break;
                case SHIPDUEDATE_TOMORROW:
                    if (String.IsNullOrEmpty(sWhereSql))
                    {
                        sWhereSql = String.Format("WHERE {0}='{1}'", sKey, sFromDateTomorrow);
                    }
                    else
                    {
                        sWhereSql = String.Format("{0} AND {1}='{2}'", sWhereSql, sKey, sFromDateTomorrow);
                    }
                    break;
                // Built as two conditions, >= today and then <= tomorrow, so the range includes
                // both days. The second block always finds sWhereSql non-empty because the first
                // block has just set it.
                case SHIPDUEDATE_TODAYANDTOMORROW:
                    if (String.IsNullOrEmpty(sWhereSql))
                    {
                        sWhereSql = String.Format("WHERE {0}>='{1}'", sKey, sFromToday);
                    }
                    else
                    {
                        sWhereSql = String.Format("{0} AND {1}>='{2}'", sWhereSql, sKey, sFromToday);
                    }

                    if (String.IsNullOrEmpty(sWhereSql))
                    {
                        sWhereSql = String.Format("WHERE {0}<='{1}'", sKey, sFromDateTomorrow);
                    }
                    else
                    {
                        sWhereSql = String.Format("{0} AND {1}<='{2}'", sWhereSql, sKey, sFromDateTomorrow);
                    }
                    break;
                // Same two-step pattern as the case above, using the Sunday to Saturday bounds
                // worked out at the top of the method.
                case SHIPDUEDATE_THISWEEK:
                    if (String.IsNullOrEmpty(sWhereSql))
                    {
                        sWhereSql = String.Format("WHERE {0}>='{1}'", sKey, sFromDateWeekStart);
                    }
                    else
                    {
                        sWhereSql = String.Format("{0} AND {1}>='{2}'", sWhereSql, sKey, sFromDateWeekStart);
                    }
                    if (String.IsNullOrEmpty(sWhereSql))
                    {
                        sWhereSql = String.Format("WHERE {0}<='{1}'", sKey, sToDateWeekEnd);
                    }
                    else
                    {
                        sWhereSql = String.Format("{0} AND {1}<='{2}'", sWhereSql, sKey, sToDateWeekEnd);
                    }
                    break;

                case "RANGE":
                    // A range with neither end set is rejected with an exception. If only one end
                    // is given, the range is left open on the other side.
                    if (String.IsNullOrEmpty(sStartDate) && String.IsNullOrEmpty(sEndDate))
                        throw new Exception("Please populate the \"Delivery/Due Date Range\".");

                    if (!String.IsNullOrEmpty(sStartDate))
                    {
                        if (String.IsNullOrEmpty(sWhereSql))
                        {
                            // Caller-supplied dates have each single quote doubled before being
                            // placed inside the quoted SQL literal.
                            sWhereSql = String.Format("WHERE {0}>='{1}'", sKey, sStartDate.Replace("'", "''"));
                        }
                        else
                        {
                            sWhereSql = String.Format("{0} AND {1}>='{2}'", sWhereSql, sKey, sStartDate.Replace("'", "''"));
                        }
                    }
                    if (!String.IsNullOrEmpty(sEndDate))
                    {
                        if (String.IsNullOrEmpty(sWhereSql))
                        {
                            sWhereSql = String.Format("WHERE {0}<='{1}'", sKey, sEndDate.Replace("'", "''"));
                        }
                        else
                        {
                            sWhereSql = String.Format("{0} AND {1}<='{2}'", sWhereSql, sKey, sEndDate.Replace("'", "''"));
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// For each header, loads the configuration for its TPL and the transaction type, then
        /// copies the consolidation and component settings onto every header that shares that TPL.
        /// A TPL appearing on several headers is therefore loaded and applied once for each of
        /// them.
        /// </summary>
        private void GetImportWareHouseShippingOrderSettings(List<TxnHeader> lstHeadrs, ImportTxnInfo txnInfo)
        {
            String sMethodName = "GetImportWareHouseShippingOrderSettings()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);
            foreach (TxnHeader item in lstHeadrs)
            {
                // The reads below come after this call for the header's TPL, so they reflect
                // whatever it leaves in _oConfigSettings.
                GetPartnerLevelConfigSettings(item.TPL, txnInfo.TransactionType);
                // The partner-level flag defaults to true on this path. Its value then decides the
                // scope passed to each of the following reads.
                bool isPartnerLevel = _oConfigSettings.GetBoolValue(FRAMEWORK_PARAM_PARTNER_LEVEL, true);
                bool bConsolidatedByDraft = _oConfigSettings.GetBoolValue(FRAMEWORK_PARAM_INCLUDEDRAFTDOCCONSO, false, isPartnerLevel);
                bool IncludeComponents = _oConfigSettings.GetBoolValue(FRAMEWORK_PARAM_INCLUDE_COMPONENTS, false, isPartnerLevel);
                String ConsolidatedBy = _oConfigSettings.GetValue(FRAMEWORK_PARAM_CONSOLIDATEDBY, String.Empty, isPartnerLevel);
                bool bExcludeSales = _oConfigSettings.GetBoolValue("ExcludeSales", false, isPartnerLevel);
                bool bExcludeProduction = _oConfigSettings.GetBoolValue("ExcludeProduction", false, isPartnerLevel);
                bool bExcludeAssmebly = _oConfigSettings.GetBoolValue("ExcludeAssmebly", false, isPartnerLevel);
                bool bExcludeTemplate = _oConfigSettings.GetBoolValue("ExcludeTemplate", false, isPartnerLevel);
                String sComponentOptions = _oConfigSettings.GetValue("ComponentOptions", String.Empty, isPartnerLevel);
                // ToList takes a snapshot of the matching headers before the settings are assigned
                // to them.
                foreach (TxnHeader hdr in lstHeadrs.Where(orderbyFormat => (orderbyFormat.TPL == item.TPL)).ToList())
                {
                    hdr.ConsolidatedBy = ConsolidatedBy;
                    hdr.IncludeDraftConsolidation = bConsolidatedByDraft;
                    hdr.IncludeComponents = IncludeComponents;
                    hdr.bExcludeSales = bExcludeSales;
                    hdr.bExcludeProduction = bExcludeProduction;
                    hdr.bExcludeAssmebly = bExcludeAssmebly;
                    hdr.bExcludeTemplate = bExcludeTemplate;
                    hdr.sComponentOptions = sComponentOptions;
                }
            }
            lstHeadrs.ForEach(orderbyFormat => orderbyFormat.ConsolidatedBy = orderbyFormat.ConsolidatedBy);
        }

        /// <summary>
        /// Fills each header's ASN type from the non-partner-level default when it is empty, then
        /// validates the type with CheckAsnType. Headers that fail are marked with ErrorDoc and get
        /// no settings. Headers that pass have their ASN type replaced by the value CheckAsnType
        /// returns, and their per-customer settings are loaded. When isAlt is true, the settings
        /// are looked up under the type name with "-Alternate" appended.
        /// </summary>
        private void GetImportAsnSettings(List<TxnHeader> lstHeadrs, bool isAlt)
        {
            String sMethodName = "GetImportAsnType()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);

            String defaultAsNType = _oConfigSettings.GetValue(FRAMEWORK_PARAM_ASN_TYPE_ON_IMPORT, String.Empty, false);
            foreach (TxnHeader header in lstHeadrs)
            {
                String asnType = String.Empty;
                if (String.IsNullOrEmpty(header.AsnType))
                {
                    header.AsnType = defaultAsNType;
                }
                // ErrorDoc is the inverse of CheckAsnType's result. DeleteErrorTxn later removes
                // every header left with ErrorDoc true.
                header.ErrorDoc = !CheckAsnType(header.AsnType, ref asnType);
                if (!header.ErrorDoc)
                {
                    header.AsnType = asnType;
                    if (isAlt)
                    {
                        // The suffix is added only to the local variable used for the
                        // configuration lookup. header.AsnType was already set just above, so it
                        // keeps the value without the suffix.
                        asnType = asnType + "-Alternate";
                    }
                    GetPartnerLevelConfigSettings(header.CustomerNo, asnType);
                    // Unlike the other paths in this file, the partner-level flag defaults to
                    // false here.
                    bool isPartnerLevel = _oConfigSettings.GetBoolValue(FRAMEWORK_PARAM_PARTNER_LEVEL, false);
                    bool includeComponents = _oConfigSettings.GetBoolValue(FRAMEWORK_PARAM_INCLUDE_COMPONENTS, false, isPartnerLevel);
                    String consolidatedBy = _oConfigSettings.GetValue(FRAMEWORK_PARAM_CONSOLIDATEDBY, String.Empty, isPartnerLevel);
                    bool bConsolidatedByDraft = _oConfigSettings.GetBoolValue(FRAMEWORK_PARAM_INCLUDEDRAFTDOCCONSO, false, isPartnerLevel);
                    bool bExcludeSales = _oConfigSettings.GetBoolValue("ExcludeSales", false, isPartnerLevel);
                    bool bExcludeProduction = _oConfigSettings.GetBoolValue("ExcludeProduction", false, isPartnerLevel);
                    bool bExcludeAssmebly = _oConfigSettings.GetBoolValue("ExcludeAssmebly", false, isPartnerLevel);
                    bool bExcludeTemplate = _oConfigSettings.GetBoolValue("ExcludeTemplate", false, isPartnerLevel);
                    String sComponentOptions = _oConfigSettings.GetValue("ComponentOptions", String.Empty, isPartnerLevel);

                    bool bAddBOMPackagestoFather = _oConfigSettings.GetBoolValue("AddBOMPackagestoFather", false, isPartnerLevel);
                    bool bAddBOMPackagestoFatherForSalesKit = _oConfigSettings.GetBoolValue("AddBOMPackagestoFatherforSalesKit", false, isPartnerLevel);
                    bool bIncludeConsoBP = _oConfigSettings.GetBoolValue("IncludeConsolidatedBP", false, isPartnerLevel);
                    header.IncludeComponents = includeComponents;
                    header.ConsolidatedBy = consolidatedBy;
                    header.IncludeDraftConsolidation = bConsolidatedByDraft;
                    header.bExcludeSales = bExcludeSales;
                    header.bExcludeProduction = bExcludeProduction;
                    header.bExcludeAssmebly = bExcludeAssmebly;
                    header.bExcludeTemplate = bExcludeTemplate;
                    header.sComponentOptions = sComponentOptions;
                    header.bAddBOMPackagestoFather = bAddBOMPackagestoFather;
                    header.bAddBOMPackagestoFatherForSalesKit = bAddBOMPackagestoFatherForSalesKit;
                    header.bIncludeConsoBP = bIncludeConsoBP;
                    // The father card is queried only when consolidated business partners are
                    // enabled for this customer. Otherwise FatherCard keeps whatever TxnHeader was
                    // given.
                    if (bIncludeConsoBP)
                    {
                        header.FatherCard = GetFatherCard(header.CustomerNo);
                    }
                }
            }
            LogMethodEnded(_sCLASS_NAME, sMethodName);

        }

        /// <summary>
        /// Reads FatherCard from OCRD for one card code. The code passes through CheckNameforSQL
        /// before being quoted into the query. Returns an empty string when no row comes back. If
        /// several rows come back, the last one read wins.
        /// </summary>
        private String GetFatherCard(String cardCode)
        {
            String sMethodName = "GetFatherCard()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);
            String sSql = String.Format("select [FatherCard] from [OCRD] where [CardCode] = '{0}'", CheckNameforSQL(cardCode, ""));

            XElement previewData = ExcuteGetXElement(sSql, "OCRD", sMethodName);
            String sFather = "";

            foreach (XElement element in previewData.Elements("row"))
            {
                sFather = element.Element("FatherCard").Value;
            }
            LogMethodEnded(_sCLASS_NAME, sMethodName);
            return sFather;
        }

        /// <summary>
        /// Removes every header flagged ErrorDoc from lstHeadrs, from lstTxnIds and from the header
        /// XML, and records an invalid-ASN-type error status for each one. The XML element removed
        /// is the one whose doc-entry field equals the header's InitialEntry.
        /// </summary>
        private void DeleteErrorTxn(List<TxnHeader> lstHeadrs, ref XElement xHeader, List<string> lstTxnIds)
        {
            //handle an error status and invalid document
            String sMethodName = "DeleteErrorTxn()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);
            // ToList copies the flagged headers first, so the loop can remove items from lstHeadrs
            // without changing the collection it is enumerating.
            var query = lstHeadrs.Where(hdr => hdr.ErrorDoc == true).ToList();
            if (query.Any())
            {
                foreach (TxnHeader header in query)
                {
                    // The status is always reported under the ASN import transaction code, with
                    // the header's initial entry and ASN type filled into the message.
                    _ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Error, String.Format(MESSAGE_INVALID_ASN_TYPE, header.InitialEntry, header.AsnType), TransactionMode.Import, TRANSACTION_ADVANCE_SHIP_NOTICE_SOI, header.InitialEntry, header.DocNum));
                    lstTxnIds.Remove(header.DocEntry);
                    xHeader.Elements().Where(element => element.Element(BSP_FIELD_DOC_ENTRY).Value == header.InitialEntry).SingleOrDefault().Remove();
                    lstHeadrs.Remove(header);
                }
            }
            LogMethodEnded(_sCLASS_NAME, sMethodName);
        }

        /// <summary>
        /// Creates one TxnHeader per child element of xHeader and fills in settings according to
        /// the transaction type. ASN and alternate ASN go to GetImportAsnSettings, warehouse
        /// shipping orders go to GetImportWareHouseShippingOrderSettings, and all other types load
        /// settings once per distinct customer. txnInfo is passed by reference because the general
        /// path can set its bIncludeInvPackage flag.
        /// </summary>
        private List<TxnHeader> GetImportTxnsSettings(XElement xHeader, ref ImportTxnInfo txnInfo)
        {
            String sMethodName = "GetImportTxnsSettings()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);
            List<TxnHeader> lstHeadrs = xHeader.Elements().Select(hdr => new TxnHeader(hdr)).ToList();
            if (txnInfo.TransactionType == TRANSACTION_ADVANCE_SHIP_NOTICE || txnInfo.TransactionType == TRANSACTION_ADVANCE_SHIP_NOTICE_ALTERNATE)
            {
                bool isAlt = txnInfo.TransactionType == TRANSACTION_ADVANCE_SHIP_NOTICE_ALTERNATE;
                GetImportAsnSettings(lstHeadrs, isAlt);
            }
            else if (txnInfo.TransactionType == TRANSACTION_WAREHOUSE_SHIPPING_ORDER)
            {
                GetImportWareHouseShippingOrderSettings(lstHeadrs, txnInfo);

                lstHeadrs.ForEach(hdr => hdr.ErrorDoc = hdr.ErrorDoc);
            }
            else
            {
                // Distinct customers mean the configuration is loaded once per customer and then
                // applied to all of that customer's headers.
                foreach (String sCust in lstHeadrs.Select(hdr => hdr.CustomerNo).Distinct().ToList())
                {
                    GetPartnerLevelConfigSettings(sCust, txnInfo.TransactionType);
                    // The partner-level flag defaults to true here, as on the warehouse path.
                    bool isPartnerLevel = _oConfigSettings.GetBoolValue(FRAMEWORK_PARAM_PARTNER_LEVEL, true);
                    bool bConsolidatedByDraft = _oConfigSettings.GetBoolValue(FRAMEWORK_PARAM_INCLUDEDRAFTDOCCONSO, false, isPartnerLevel);
                    bool IncludeComponents = _oConfigSettings.GetBoolValue(FRAMEWORK_PARAM_INCLUDE_COMPONENTS, false, isPartnerLevel);
                    String ConsolidatedBy = _oConfigSettings.GetValue(FRAMEWORK_PARAM_CONSOLIDATEDBY, String.Empty, isPartnerLevel);
                    String PriceListName = _oConfigSettings.GetValue(FRAMEWORK_PARAM_PRICE_LIST_NAME, String.Empty, isPartnerLevel);
                    bool bExcludeSales = _oConfigSettings.GetBoolValue("ExcludeSales", false, isPartnerLevel);
                    bool bExcludeProduction = _oConfigSettings.GetBoolValue("ExcludeProduction", false, isPartnerLevel);
                    bool bExcludeAssmebly = _oConfigSettings.GetBoolValue("ExcludeAssmebly", false, isPartnerLevel);
                    bool bExcludeTemplate = _oConfigSettings.GetBoolValue("ExcludeTemplate", false, isPartnerLevel);
                    bool bIncludeInvPackage = _oConfigSettings.GetBoolValue("IncludeInvPackage", false, isPartnerLevel);
                    bool bSkipCalcBOMPrice = _oConfigSettings.GetBoolValue("SkipCalcBOMPrice", false, isPartnerLevel);
                    bool bCalcBOMTxDiscTtl = _oConfigSettings.GetBoolValue("CalcBOMTxDiscTtl", false, isPartnerLevel);

                    String sComponentOptions = _oConfigSettings.GetValue("ComponentOptions", String.Empty, isPartnerLevel);

                    foreach (TxnHeader hdr in lstHeadrs.Where(orderbyFormat => (orderbyFormat.CustomerNo == sCust)).ToList())
                    {
                        // When inventory packages are included, the header's ASN type must pass
                        // CheckAsnType. A header that fails is marked as an error and skips every
                        // setting below. When packages are not included, the ASN type is cleared
                        // instead.
                        if (bIncludeInvPackage)
                        {
                            String asnType = String.Empty;
                            hdr.ErrorDoc = !CheckAsnType(hdr.AsnType, ref asnType);
                            if (hdr.ErrorDoc)
                            {
                                continue;
                            }
                            else
                            {
                                hdr.AsnType = asnType;
                                // The flag on txnInfo is set only when at least one header passes
                                // validation with packages enabled. It is never reset to false
                                // here.
                                txnInfo.bIncludeInvPackage = bIncludeInvPackage;
                            }
                        }
                        else
                        {
                            hdr.AsnType = String.Empty;
                        }

                        hdr.ConsolidatedBy = ConsolidatedBy;
                        hdr.IncludeDraftConsolidation = bConsolidatedByDraft;
                        hdr.IncludeComponents = IncludeComponents;
                        hdr.PriceListName = PriceListName;
                        hdr.bExcludeSales = bExcludeSales;
                        hdr.bExcludeProduction = bExcludeProduction;
                        hdr.bExcludeAssmebly = bExcludeAssmebly;
                        hdr.bExcludeTemplate = bExcludeTemplate;
                        hdr.sComponentOptions = sComponentOptions;
                        hdr.bSkipCalcBOMPrice = bSkipCalcBOMPrice;
                        hdr.bCalcBOMTxDiscTtl = bCalcBOMTxDiscTtl;
                    }
                }
            }
            LogMethodEnded(_sCLASS_NAME, sMethodName);
            return lstHeadrs;
        }

        /// <summary>
        /// Groups headers per customer/father set and per ASN type, then applies each of the five
        /// consolidation rules. A header is included only when its ConsolidatedBy matches a rule
        /// and its key fields are non-empty, so any other header is dropped from the result. In mix
        /// mode, headers without draft consolidation are passed through unchanged first, and only
        /// the others go through the rules.
        /// </summary>
        private List<TxnHeader> ConsolidateDocHeader(List<TxnHeader> lstConsoHeaders, bool bMixConsolidation = false)
        {
            String sMethodName = "ConsolidateDocHeader()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);
            List<TxnHeader> lstConsoedHeaders = new List<TxnHeader>();
            List<string[]> lstCustomers = null;
            // In mix mode, headers without draft consolidation go straight into the result, and
            // both the customer grouping and the loops below use only the draft-consolidated
            // remainder.
            if (bMixConsolidation)
            {
                lstConsoedHeaders.AddRange(lstConsoHeaders.Where(hdr => hdr.IncludeDraftConsolidation == false).ToList());
                lstConsoHeaders = lstConsoHeaders.Where(hdr => hdr.IncludeDraftConsolidation).ToList();
                lstCustomers = GroupCustomerwithFatherCode(lstConsoHeaders);
            }
            else
            {
                lstCustomers = GroupCustomerwithFatherCode(lstConsoHeaders);
            }
            // Each entry is a set of customer codes returned by GroupCustomerwithFatherCode. A
            // header belongs to the group when its CustomerNo is in that set.
            foreach (String[] sCustFather in lstCustomers)
            {
                // Within a customer group, each distinct ASN type is handled separately, so
                // headers with different ASN types are never put in the same consolidation list.
                foreach (string sAsnType in lstConsoHeaders.Where(hdr => sCustFather.Contains(hdr.CustomerNo)).Select(hdr => hdr.AsnType).Distinct().ToList())
                {
                    #region By Po Number
                    // Sorting by the consolidation key puts headers with equal PO numbers next to
                    // each other before ConsolidateDocHeaderPerCustomer processes the list.
                    List<TxnHeader> byPO = lstConsoHeaders.Where(hdr => hdr.ConsolidatedBy == CONSOLIDATED_BY_PO_NUM && hdr.AsnType == sAsnType && !String.IsNullOrEmpty(hdr.PONum) && sCustFather.Contains(hdr.CustomerNo)).OrderByDescending(hdr => hdr.PONum).ToList();
                    ConsolidateDocHeaderPerCustomer(byPO);
                    lstConsoedHeaders.AddRange(byPO);
                    #endregion
                    #region By PO and Store Number
                    // The two-key rules sort by the first key and then by store number, so headers
                    // sharing both keys are adjacent.
                    List<TxnHeader> byPOStoreNumber = lstConsoHeaders.Where(hdr => hdr.ConsolidatedBy == CONSOLIDATED_BY_PO_STORE_NUM && sCustFather.Contains(hdr.CustomerNo) && hdr.AsnType == sAsnType && !String.IsNullOrEmpty(hdr.PONum) && !String.IsNullOrEmpty(hdr.ConsoStoreNum)).OrderByDescending(hdr => hdr.PONum).ThenByDescending(hdr => hdr.ConsoStoreNum).ToList();
                    ConsolidateDocHeaderPerCustomer(byPOStoreNumber);
                    lstConsoedHeaders.AddRange(byPOStoreNumber);
                    #endregion
                    #region By Consol Store Number
                    List<TxnHeader> bySN = lstConsoHeaders.Where(hdr => hdr.ConsolidatedBy == CONSOLIDATED_BY_STORE_NUM && sCustFather.Contains(hdr.CustomerNo) && hdr.AsnType == sAsnType && !String.IsNullOrEmpty(hdr.ConsoStoreNum)).OrderByDescending(hdr => hdr.ConsoStoreNum).ToList();
                    ConsolidateDocHeaderPerCustomer(bySN);
                    lstConsoedHeaders.AddRange(bySN);
                    #endregion
                    #region By Bill of Lading
                    // Headers with an empty BOL number are left out of this rule entirely, as
                    // empty keys are for every other rule in this loop.
                    List<TxnHeader> byBOLNumber = lstConsoHeaders.Where(hdr => hdr.ConsolidatedBy == CONSOLIDATED_BY_BOL_NUM && sCustFather.Contains(hdr.CustomerNo) && hdr.AsnType == sAsnType && !String.IsNullOrEmpty(hdr.BOLNum)).OrderByDescending(hdr => hdr.BOLNum).ToList();
                    ConsolidateDocHeaderPerCustomer(byBOLNumber);
                    lstConsoedHeaders.AddRange(byBOLNumber);
                    #endregion
                    #region By Bill of Lading No. and consol store no.
                    List<TxnHeader> byConsoStoreNumAndBOLNo = lstConsoHeaders.Where(hdr => hdr.ConsolidatedBy == CONSOLIDATED_BY_BOL_STORE_NUM && sCustFather.Contains(hdr.CustomerNo) && hdr.AsnType == sAsnType && !String.IsNullOrEmpty(hdr.BOLNum) && !String.IsNullOrEmpty(hdr.ConsoStoreNum)).OrderByDescending(hdr => hdr.BOLNum).ThenByDescending(hdr => hdr.ConsoStoreNum).ToList();
                    ConsolidateDocHeaderPerCustomer(byConsoStoreNumAndBOLNo);
                    lstConsoedHeaders.AddRange(byConsoStoreNumAndBOLNo);
                    #endregion
                }
            }
            LogMethodEnded(_sCLASS_NAME, sMethodName);
            // The result holds only headers picked up by one of the rules, plus the pass-through
            // headers added first in mix mode.
            return lstConsoedHeaders;
        }
        #endregion
    }
}
