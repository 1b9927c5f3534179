/*
 * Pulls data out of an SAP Business One company database, over either SQL Server or HANA, and
 * writes it as framework response XML. Connect opens the company connection and falls back to
 * secondary credentials on failure. ImportTransactions picks a writer from the processing mode and
 * the inventory type, and retries itself on one specific server error. Each writer builds a filter
 * clause from shared helpers and fetches rows in pages of _iPageSize. It stitches the pages
 * together with ContactResultXml and then hands them to a builder and an XML writer. Request
 * parameters read by ReadRequestParams, such as the company code, interval and item groups, are
 * kept in fields that the writers later use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Obdalia.Int.Platform.BSPPlugin;
using SAPbobsCOM;
using Obdalia.Pub.Utils;

namespace Obdalia.Int.Platform.BSPSAPB1
{
    public partial class BSPSAPB1 : BSPBasePlugin
    {
        #region private members
        /// <summary>
        /// Number of rows fetched per paged query. Every paging loop stops once a page comes back
        /// with fewer rows than this. For example, 45000 matching rows are read at offsets 0, 20000
        /// and 40000, and the third page returns 5000 rows, which ends the loop.
        /// </summary>
        private int _iPageSize = 20000;

        /// <summary>
        /// Upper limit on server-error retries in ImportTransactions. It can be overwritten from
        /// configuration, and if the configured text is not an integer, int.TryParse writes 0 here,
        /// so no retry passes the limit check.
        /// </summary>
        private int _iDefaultRoundTimes = 10;

        private List<XmlNode> _lstShipForRery = new List<XmlNode>();

        /// <summary>
        /// Chooses the ImportBatchByDate writer. The default constant selects an inventory report,
        /// "Catalog" selects the item catalog, and any other value leaves the response null.
        /// </summary>
        private string _sInventoryType = XML_INVENTORY_REPORT;

        private int _iProcessRecordEachTime = 500;

        private string[] _sCriteriaArr = new string[] { "First Name", "Last Name", "Email", "Phone" };
        #endregion

        /// <summary>
        /// Fixed at true, so every read of this property reports that batch import processing is
        /// supported.
        /// </summary>
        public override bool BatchImportProcessing
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returns the request node unchanged once a connection is open. A connection is made
        /// through the UI API when single sign-on is configured, and otherwise through
        /// OpenConnection(false). If any step throws and both secondary credentials are set, the
        /// method tries OpenConnection(true) once; otherwise the original exception is rethrown.
        /// </summary>
        public override XmlNode Connect(XmlNode xmlRequest)
        {
            string sMethodName = "Connect()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);
            XmlNode xmlResponse;
            bool bSecondAttemptToConnectAllowed = false;
            try
            {
                // The password-encrypted clone is used only for the trace log. The untouched
                // request is passed to ReadRequestParams so that the real credentials are read.
                XmlNode myxmlRequest = EncryptPassword(xmlRequest);
                LogTrace(string.Format(REQUEST_STRING, sMethodName, myxmlRequest.OuterXml));
                
                ReadRequestParams(xmlRequest);

                GetCommonConfigSettings();
                

                // Decided before any connect attempt so the catch block knows whether a fallback
                // is allowed. Both the secondary username and the secondary password must be
                // non-empty.
                if (!string.IsNullOrEmpty(_sUsernameSecondary) && !string.IsNullOrEmpty(_sPasswordSecondary))
                {
                    bSecondAttemptToConnectAllowed = true;
                }

                // Uses an exact, case-sensitive string match, so only the value "True" selects
                // single sign-on and "true" falls through to OpenConnection(false).
                if (_oConfigSettings.GetValue("UsingSingleSignOn") != null && _oConfigSettings.GetValue("UsingSingleSignOn").Equals("True"))
                {
                    OpenConnectByUIAPI();
                }
                else
                {
                    OpenConnection(false);
                }
                xmlResponse = xmlRequest;
            }
            catch (Exception oEx)
            {
                LogTrace("Connect method Exception: " + oEx.Message);

                LogException(oEx);
                // The fallback call is not wrapped in its own try, so an exception from it leaves
                // Connect directly and skips the version log and the method-end log.
                if (bSecondAttemptToConnectAllowed)
                {
                    OpenConnection(true);
                    xmlResponse = xmlRequest;
                }
                else
                    throw oEx;

            }
            // Reached after either the first or the fallback connection succeeds, and reads the
            // version from the connected _oCompany.
            LogTrace(string.Format(INTEGRATION_VERSION, System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(), _oCompany.Version.ToString()));
            LogMethodEnded(_sCLASS_NAME, sMethodName);
            return xmlResponse;
        }

        /// <summary>
        /// Disconnects only when the company reports itself connected, so calling this on an
        /// unconnected company does nothing.
        /// </summary>
        public override void Disconnect()
        {
            if (_oCompany.Connected)
            {
                _oCompany.Disconnect();
            }
        }

        /// <summary>
        /// Logs the method start and then always throws, so no response is ever returned and the
        /// method-end log is never written.
        /// </summary>
        public override XmlNode GetParameterValues(XmlNode xmlRequest)
        {
            var sMethodName = "GetParameterValues()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);
            throw new Exception("The method or operation is not implemented. for parameter values");
        }

        /// <summary>
        /// EncryptPassword: Encrypt password
        /// </summary>
        /// <param name="xmlRequest"></param>
        /// <returns></returns>
        private XmlNode EncryptPassword(XmlNode xmlRequest)
        {
            string sMethodName = "EncryptPassword()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);
            // Encrypts a deep copy, because XmlNode.Clone copies the whole subtree, so the
            // caller's request keeps its plain-text passwords.
            XmlNode myxmlRequest = xmlRequest.Clone();
            // The XPath union matches Parameter elements at any depth whose Name attribute is
            // either of the two password names.
            XmlNodeList oPasswordNodeList = myxmlRequest.SelectNodes("descendant::Parameter[@Name='SAPPassword']|descendant::Parameter[@Name='SQLServer.Password']");
            if (oPasswordNodeList != null)
            {
                foreach (XmlNode oNode in oPasswordNodeList)
                {
                    // Replaces each matched value in place within the clone, including empty
                    // values, which are also passed to Encrypt.
                    oNode.InnerText = EncryptDecrypt.Encrypt(oNode.InnerText);
                }
            }
            LogMethodEnded(_sCLASS_NAME, sMethodName);
            return myxmlRequest;
        }

        /// <summary>
        /// Logs the masked request and runs the export on the original request. It then writes a
        /// response built from _ResponseStatusList. The catch block writes the same kind of
        /// response, so an exception from DoExportTxns does not propagate and the caller receives
        /// whatever statuses were recorded.
        /// </summary>
        public override XmlNode ExportTransactions(XmlNode xmlRequest)
        {
            string sMethodName = "ExportTransactions()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);
            XmlNode xmlResponse;
            try
            {
                XmlNode myxmlRequest = EncryptPassword(xmlRequest);
                LogTrace(string.Format(REQUEST_STRING, sMethodName, myxmlRequest.OuterXml));
                DoExportTxns(xmlRequest);
                xmlResponse = WriteFrameworkResponseXml(xmlRequest, XmlAttributeString.Xml.ToString(), _ResponseStatusList);
            }
            catch (Exception e)
            {
                xmlResponse = WriteFrameworkResponseXml(xmlRequest, XmlAttributeString.Xml.ToString(), _ResponseStatusList);
            }
            LogMethodEnded(_sCLASS_NAME, sMethodName);
            return xmlResponse;
        }

        /// <summary>
        /// Emits a single element, SkipUpdateConfiguration, whose value XmlWriter.WriteValue(bool)
        /// renders as "true".
        /// </summary>
        private void WriteSkipUpdateConfigurationNode(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("SkipUpdateConfiguration");
            xmlWriter.WriteValue(true);
            xmlWriter.WriteEndElement();
        }

        public override XmlNode ImportTransactions(XmlNode xmlRequest)
        {
            string sMethodName = "ImportTransactions()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);
            // The clone is taken before ReadRequestParams or any writer runs, so a retry starts
            // again from the request exactly as it arrived.
            XmlNode xmlRequestClone = xmlRequest.Clone();
            ReadRequestParams(xmlRequest);
            XmlNode xmlResponse = null;
            // Stored in the ProcessingMode property, which the switch below reads; a retry sets it
            // again from the cloned request.
            ProcessingMode = base.GetProcessingMode(xmlRequest);
            try
            {
                switch (ProcessingMode)
                {
                    // Batch and full imports share one writer, WriteImportTransactionResponseData.
                    case ImportProcessingMode.ImportBatch:
                    case ImportProcessingMode.ImportAll:
                        {
                            xmlResponse = WriteFrameworkResponseXml(xmlRequest, XmlAttributeString.Xml.ToString(), _ResponseStatusList, WriteImportTransactionResponseData);
                            break;
                        }
                    case ImportProcessingMode.ImportBatchByDate:
                        {
                            // SQL types 2005 and 2008 go to the writer that pages SQL Server
                            // results with ROW_NUMBER and TOP, because the high-performance writer
                            // uses OFFSET ... FETCH, which SQL Server supports only from 2012. Any
                            // other configured SQL type takes the high-performance writer.
                            if (_sInventoryType == XML_INVENTORY_REPORT)
                            {
                                _sSqlType = _oConfigSettings.GetValue(FRAMEWORK_PARAM_SQLTYPE);
                                if (_sSqlType == SQL_TYPE_MSSQL2005 || _sSqlType == SQL_TYPE_MSSQL2008)
                                    xmlResponse = WriteFrameworkResponseXml(xmlRequest, XmlAttributeString.Xml.ToString(), _ResponseStatusList, WriteImportInventoryReport);
                                else
                                    xmlResponse = WriteFrameworkResponseXml(xmlRequest, XmlAttributeString.Xml.ToString(), _ResponseStatusList, WriteImportInventoryReportHighPerformance);
                            }
                            else if (_sInventoryType == "Catalog")
                            {
                                xmlResponse = WriteFrameworkResponseXml(xmlRequest, XmlAttributeString.Xml.ToString(), _ResponseStatusList, WriteImportItemCatalog);
                            }
                            // When the inventory type matches neither branch, or the processing
                            // mode matches no case, xmlResponse stays null and null is returned.
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                // Retries are considered only when the message of the exception, or of its direct
                // inner exception, contains this error code; any other error clears _bServerError.
                if (ex.Message.Contains("0x80010105") || (ex.InnerException != null && ex.InnerException.Message.Contains("0x80010105")))
                {
                    // Both the enable flag and the retry limit are read again from configuration
                    // on each failure, so a change in configuration takes effect on the next
                    // failure.
                    _bEnableReprocessServerError = _oConfigSettings.GetBoolValue(FRAMEWORK_PARAM_ENABLE_SERVER_ERROR_RETRY, false, false);
                    var iRetryTimesInConfig = _oConfigSettings.GetValue(FRAMEWORK_PARAM_SERVER_ERROR_RETRY_TIMES, string.Empty, false);
                    if (!string.IsNullOrEmpty(iRetryTimesInConfig))
                    {
                        int.TryParse(iRetryTimesInConfig, out _iDefaultRoundTimes);
                    }

                    _bServerError = true;
                    // _iServerErrorTimes is a field that this method only increments, so the count
                    // builds up across the nested retry calls. With a limit of 10, failures 1
                    // through 10 retry and the 11th is rethrown.
                    _iServerErrorTimes++;
                }
                else
                {
                    _bServerError = false;
                }

                //Reprocess server error
                if (_bEnableReprocessServerError && _bServerError && _iServerErrorTimes > 0 && _iServerErrorTimes <= _iDefaultRoundTimes)
                {
                    // Retries only when retrying is enabled, this failure was the matching server
                    // error, and the running count has not passed _iDefaultRoundTimes.
                    LogTrace("Server error occurred, start to retry the transaction:" + _iServerErrorTimes.ToString());
                    // Recurses with a fresh copy of the saved clone, so each attempt gets its own
                    // unmodified request, and the nested call's response becomes this call's
                    // response.
                    xmlResponse = ImportTransactions(xmlRequestClone.Clone());
                }
                else
                {
                    // A rethrow with "throw ex" starts the exception's stack trace at this line.
                    LogException(ex);
                    throw ex;
                }
            }
            LogMethodEnded(_sCLASS_NAME, sMethodName);
            return xmlResponse;
        }

        /// <summary>
        /// Returns a complete "where" clause on OITM.frozenFor, with HANA double quotes or SQL
        /// Server brackets. "ACTIVE" gives frozenFor = 'N', "INACTIVE" gives 'Y', and an empty
        /// value or any other value, including a different letter case, gives an empty string and
        /// so no filter.
        /// </summary>
        private string GetItemActiveFilter()
        {
            var sItemActiveFilter = string.Empty;
            if (!string.IsNullOrEmpty(_sActiveInactive))
            {
                if (_sActiveInactive == "ACTIVE")
                {
                    if (IsHanaDB())
                    {
                        sItemActiveFilter = "where \"OITM\".\"frozenFor\" = 'N'";
                    }
                    else
                    {
                        sItemActiveFilter = "where [OITM].[frozenFor] = 'N'";
                    }
                }
                else if (_sActiveInactive == "INACTIVE")
                {
                    if (IsHanaDB())
                    {
                        sItemActiveFilter = "where \"OITM\".\"frozenFor\" = 'Y'";
                    }
                    else
                    {
                        sItemActiveFilter = "where [OITM].[frozenFor] = 'Y'";
                    }
                }
            }
            return sItemActiveFilter;
        }

        private string EscapeSqlIdentifier(string sIdentifier)
        {
            // Doubles each double quote so the value can sit inside a double-quoted HANA
            // identifier. For example, ab"c becomes ab""c, and null or empty input is returned as
            // it is.
            return string.IsNullOrEmpty(sIdentifier) ? sIdentifier : sIdentifier.Replace("\"", "\"\"");
        }

        /// <summary>
        /// Reads a fixed set of OITM columns page by page, using every configured item filter. It
        /// merges all pages into one element and passes that element, together with the unpaged
        /// table and filter text, to BuildInventoryReportHighPerformance before writing the XML.
        /// </summary>
        private void WriteImportInventoryReportHighPerformance(XmlNode xmlRequest, XmlTextWriter xmlWriter)
        {
            var sMethodName = "WriteImportInventoryReportHighPerformance()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);
            int iRecords = 0;
            int iOffsetFrom = 0;
            string sSQL = string.Empty;
            XElement xeResultTmp = null;
            string sQuerySQLColumns = string.Empty;
            string sSQLColumns = "ItemCode,ItemName,LastPurPrc,LstEvlPric,InvntItem,BWght1Unit,frozenFor,ItmsGrpCod,InvntryUom";
            // Quotes each column for the target database and joins the columns with commas. On SQL
            // Server the result is "[ItemCode],[ItemName],...", and on HANA it is
            // "\"ItemCode\",\"ItemName\",...".
            sSQLColumns.Split(',').ToList().ForEach(column =>
            {
                if (!string.IsNullOrEmpty(sQuerySQLColumns))
                {
                    sQuerySQLColumns += ",";
                }
                sQuerySQLColumns += IsHanaDB() ? "\"" + column + "\"" : "[" + column + "]";
            });
            // Strips the word "where" so the condition can be merged with the others. For example,
            // "where [OITM].[frozenFor] = 'N'" becomes " [OITM].[frozenFor] = 'N'".
            var sQuerySQLFilter = GetItemActiveFilter().Replace("where", string.Empty);
            var sQueryWithNewItemFilter = string.Empty;
            var sQueryWithInterval = string.Empty;
            var sQueryWithItemGroup = string.Empty;
            var sQueryWithInventoryItemOnly = string.Empty;
            if (_iInterval > 0)
            {
                // Add SAP Query filter for the item catalog only extract item whose (Create time LastUpdate) - current time < Interval time
                sQueryWithNewItemFilter = GetItemCatalogIntervalFilter();
            }

            // Add SAP Query filter for the item catalog extract based on the interval. Target resources: (Available for Transfer, Create Mobile Route Node)
            sQueryWithInterval = GetItemCatalogAvailableForTrcFilter();

            // Add SAP Query filter for the item catalog extract based on the itemgroups
            if (!string.IsNullOrEmpty(_sItemGroups))
            {
                sQueryWithItemGroup = GetItemCatalogItemGroupFilter();
            }

            // Only extract inventory item
            sQueryWithInventoryItemOnly = GetOnlyInventoryItemFilter();
            // The filters are applied in this order, and empty entries are skipped below.
            var sQueryFilterList = new List<string> { sQuerySQLFilter, sQueryWithNewItemFilter, sQueryWithInterval, sQueryWithItemGroup, sQueryWithInventoryItemOnly };
            var sQuerySQLFilter1 = string.Empty;
            // The first non-empty filter gets " where ", later ones get " and ", and each is
            // wrapped in parentheses. With only the active filter and a group filter set, the
            // result is " where ( [OITM].[frozenFor] = 'N') and (<group filter>)".
            sQueryFilterList.ForEach(f =>
            {
                if (!string.IsNullOrEmpty(f))
                {
                    if (!sQuerySQLFilter1.Contains("where"))
                    {
                        sQuerySQLFilter1 += " where ";
                    }
                    else
                    {
                        sQuerySQLFilter1 += " and ";
                    }
                    sQuerySQLFilter1 += "(" + f + ")";
                }
            });
            var itemTableName = IsHanaDB() ? "\"OITM\"" : "[OITM]";
            do
            {
                if (IsHanaDB())
                {
                    // On HANA, the table is qualified with the escaped company schema and
                    // cross-joined with the one-row DUMMY table. This adds current_date to each
                    // row without changing the row count, and the result rows are read under the
                    // element name OITMdummy.
                    sSQL = "select current_date," + sQuerySQLColumns + " from \"" + EscapeSqlIdentifier(_sCompanyCode) + "\"." + itemTableName + ",dummy " + sQuerySQLFilter1;
                }
                else
                {
                    sSQL = "select " + sQuerySQLColumns + " from " + itemTableName + " " + sQuerySQLFilter1;
                }
                // On HANA, LIMIT/OFFSET is appended. On SQL Server, OFFSET ... FETCH requires an
                // ORDER BY, so the query is ordered by ItemCode, which keeps the pages from
                // overlapping.
                sSQL = IsHanaDB()
                    ? sSQL + string.Format(" LIMIT {0} OFFSET {1}", _iPageSize, iOffsetFrom)
                    : sSQL + string.Format(" order by [ItemCode] offset {0} rows fetch next {1} rows only", iOffsetFrom,_iPageSize);
                // iRecords receives the number of rows on this page and drives both the merge
                // below and the loop condition.
                XElement xeResultForEachTime = this.ExecuteGetXElement(sSQL, IsHanaDB() ? "OITMdummy" : "OITM", "SQL:QueryItemCatalog", out iRecords);

                // Empty pages are not merged, so when no rows match at all, xeResultTmp stays null
                // when it reaches the builder.
                if (iRecords != 0)
                {
                    this.ContactResultXml(xeResultForEachTime, ref xeResultTmp);
                }
                iOffsetFrom = iOffsetFrom + _iPageSize;

            } while (iRecords == _iPageSize);

            // Passes the table name and the combined filter without the paging clause, so the
            // builder sees the same filter that the pages used.
            XElement xeResult = BuildInventoryReportHighPerformance(xeResultTmp, " from " + itemTableName + sQuerySQLFilter1);
            this.WriteImportInventoryReportXml(xmlWriter, xeResult);
            LogMethodEnded(_sCLASS_NAME, sMethodName);
        }

        /// <summary>
        /// Produces one row per inventory item and warehouse. Item data comes from OITM, with its
        /// weight unit from OWGT and its group name from OITB, and is inner-joined to the warehouse
        /// stock in OITW, which carries the OWHS and OLCT location data. Pages are merged and then
        /// passed to BuildInventoryReport.
        /// </summary>
        private void WriteImportInventoryReport(XmlNode xmlRequest, XmlTextWriter xmlWriter)
        {
            string sMethodName = "WriteImportInventoryReport()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);
            string sSQLItems;
            int iRecords = 0;
            int iOffsetFrom = 0;
            // Starts from the active filter, which is either empty or already begins with "where",
            // so the checks below choose between "where (" and " and (".
            var sItemActiveFilter = this.GetItemActiveFilter();
            var sItemCatalogIntervalFilter = string.Empty;
            if (_iInterval > 0)
            {
                // Add SAP Query filter for the item catalog only extract item whose (Create time LastUpdate) - current time < Interval time
                sItemCatalogIntervalFilter = this.GetItemCatalogIntervalFilter();
            }
            var sItemCatalogAvailableForTrcFilter = this.GetItemCatalogAvailableForTrcFilter();

            // The interval filter and the AvailableForTrc filter are added in this order. If the
            // active filter is empty, the first of them opens the clause, for example "where
            // (<interval>) and (<trc>)".
            if (!string.IsNullOrEmpty(sItemCatalogIntervalFilter))
            {
                if (sItemActiveFilter.Contains("where"))
                {
                    sItemActiveFilter = sItemActiveFilter + " and (" + sItemCatalogIntervalFilter + ")";
                }
                else
                {
                    sItemActiveFilter = sItemActiveFilter + "where (" + sItemCatalogIntervalFilter + ")";
                }
            }
            if (!string.IsNullOrEmpty(sItemCatalogAvailableForTrcFilter))
            {
                if (sItemActiveFilter.Contains("where"))
                {
                    sItemActiveFilter = sItemActiveFilter + " and (" + sItemCatalogAvailableForTrcFilter + ")";
                }
                else
                {
                    sItemActiveFilter = sItemActiveFilter + "where (" + sItemCatalogAvailableForTrcFilter + ")";
                }
            }
            XElement xeResultTmp = null;
            do
            {
                // Database versions whose version string starts with this prefix use the query
                // without the warehouse Inactive column. The other branch also reads OWHS.Inactive
                // and drops warehouses marked 'Y'.
                if (this.GetSapDbVersion().StartsWith("88"))
                {
                    // On HANA, {0} is replaced by the escaped company schema, and {1} is replaced
                    // by the item filter, which is itself formatted with the schema. Any brace in
                    // the filter text must therefore be a valid format placeholder, or
                    // string.Format throws. Because OITW is inner-joined, items with no warehouse
                    // rows do not appear.
                    sSQLItems =
                        IsHanaDB()
                            ? string.Format("SELECT \"ITEMS\".\"ItemCode\",\"WHSINFO\".\"WhsCode\",\"ITEMS\".\"ItemName\",\"ITEMS\".\"ItemGroup\"," +
                              "\"ITEMS\".\"LastPurPrc\" AS \"LastPurchasePrice\",\"ITEMS\".\"LstEvlPric\" AS \"LastEvaluatedPrice\"," +
                              "\"ITEMS\".\"UnitDisply\" AS \"WeightUom\", \"ITEMS\".\"ItmsGrpCod\",\"WHSINFO\".\"OnHand\" AS \"InStock\"," +
                              "\"WHSINFO\".\"IsCommited\" AS \"Committed\",\"WHSINFO\".\"OnOrder\" AS \"Ordered\",\"WHSINFO\".\"Location\"," +
                              "\"WHSINFO\".\"DropShip\",\"ITEMS\".\"InvntItem\",\"ITEMS\".\"InvntryUom\" AS \"InventoryUom\",\"ITEMS\".\"frozenFor\"" +
                              "FROM(SELECT \"ITMWGT\".\"ItemCode\",\"ITMWGT\".\"ItemName\",\"ITMWGT\".\"LastPurPrc\"," +
                              "\"ITMWGT\".\"LstEvlPric\",\"ITMWGT\".\"InvntItem\",\"ITMWGT\".\"UnitDisply\",\"ITMWGT\".\"ItmsGrpCod\",\"ITMWGT\".\"frozenFor\"," +
                              "\"ITMWGT\".\"InvntryUom\",\"{0}\".\"OITB\".\"ItmsGrpNam\" AS \"ItemGroup\"" +
                              "FROM (SELECT \"{0}\".\"OITM\".\"ItemCode\",\"{0}\".\"OITM\".\"ItemName\",\"{0}\".\"OITM\".\"frozenFor\"," +
                              "\"{0}\".\"OITM\".\"LastPurPrc\",\"{0}\".\"OITM\".\"LstEvlPric\",\"{0}\".\"OITM\".\"frozenFor\"," +
                              "\"{0}\".\"OITM\".\"InvntItem\",\"{0}\".\"OITM\".\"BWght1Unit\"," +
                              "\"{0}\".\"OITM\".\"ItmsGrpCod\",\"{0}\".\"OITM\".\"InvntryUom\",\"{0}\".\"OWGT\".\"UnitDisply\"" +
                              "FROM \"{0}\".\"OITM\" LEFT JOIN \"{0}\".\"OWGT\" ON " +
                              "\"{0}\".\"OITM\".\"BWght1Unit\" = \"{0}\".\"OWGT\".\"UnitCode\" {1}) \"ITMWGT\" " +
                              "LEFT JOIN \"{0}\".\"OITB\" ON \"ITMWGT\".\"ItmsGrpCod\" = \"{0}\".\"OITB\".\"ItmsGrpCod\") " +
                              "\"ITEMS\" INNER JOIN (SELECT  \"{0}\".\"OITW\".\"ItemCode\",\"{0}\".\"OITW\".\"WhsCode\"," +
                              "\"{0}\".\"OITW\".\"OnHand\",\"{0}\".\"OITW\".\"IsCommited\",\"{0}\".\"OITW\".\"OnOrder\"," +
                              "\"WHS\".\"Location\",\"WHS\".\"DropShip\" FROM \"{0}\".\"OITW\" LEFT JOIN " +
                              "(SELECT \"{0}\".\"OWHS\".\"WhsCode\",\"{0}\".\"OWHS\".\"DropShip\",\"{0}\".\"OLCT\".\"Location\"" +
                              "FROM \"{0}\".\"OWHS\" LEFT JOIN \"{0}\".\"OLCT\" " +
                              "ON \"{0}\".\"OWHS\".\"Location\" = \"{0}\".\"OLCT\".\"Code\") \"WHS\" " +
                              "ON \"{0}\".\"OITW\".\"WhsCode\" = \"WHS\".\"WhsCode\") \"WHSINFO\" " +
                              "ON \"ITEMS\".\"ItemCode\" = \"WHSINFO\".\"ItemCode\" AND \"ITEMS\".\"InvntItem\" = 'Y' " +
                              GetInventoryReportFilter() + "ORDER BY \"ItemCode\",\"WhsCode\""
                        , EscapeSqlIdentifier(_sCompanyCode), string.Format(sItemActiveFilter, EscapeSqlIdentifier(_sCompanyCode))
                            )
                            : "SELECT ITEMS.[ItemCode],WHSINFO.[WhsCode],ITEMS.[ItemName],ITEMS.[ItemGroup]," +
                              "ITEMS.[LastPurPrc] AS [LastPurchasePrice],ITEMS.[LstEvlPric] AS [LastEvaluatedPrice]," +
                              "ITEMS.[UnitDisply] AS [WeightUom], ITEMS.[ItmsGrpCod],WHSINFO.[OnHand] AS [InStock]," +
                              "WHSINFO.[IsCommited] AS [Committed],WHSINFO.[OnOrder] AS [Ordered],WHSINFO.[Location]," +
                              "WHSINFO.[DropShip], ITEMS.[InvntItem],ITEMS.[InvntryUom] AS [InventoryUom],ITEMS.[frozenFor]" +
                              "FROM(SELECT ITMWGT.[ItemCode],ITMWGT.[ItemName],ITMWGT.[LastPurPrc]," +
                              "ITMWGT.[LstEvlPric],ITMWGT.[InvntItem],ITMWGT.[UnitDisply],ITMWGT.[ItmsGrpCod],ITMWGT.[frozenFor]," +
                              "ITMWGT.[InvntryUom],[OITB].[ItmsGrpNam] AS [ItemGroup]" +
                              "FROM (SELECT [OITM].[ItemCode],[OITM].[ItemName],[OITM].[LastPurPrc]," +
                              "[OITM].[LstEvlPric],[OITM].[InvntItem],[OITM].[BWght1Unit],[OITM].[frozenFor]," +
                              "[OITM].[ItmsGrpCod],[OITM].[InvntryUom],[OWGT].[UnitDisply]" +
                              "FROM [OITM] LEFT JOIN [OWGT] ON [OITM].[BWght1Unit] = [OWGT].[UnitCode] " + sItemActiveFilter + ") ITMWGT " +
                              "LEFT JOIN [OITB] ON ITMWGT.[ItmsGrpCod] = [OITB].[ItmsGrpCod]) ITEMS INNER JOIN " +
                              "(SELECT  [OITW].[ItemCode],[OITW].[WhsCode],[OITW].[OnHand],[OITW].[IsCommited]," +
                              "[OITW].[OnOrder],WHS.[Location],WHS.[DropShip] FROM [OITW] LEFT JOIN " +
                              "(SELECT [OWHS].[WhsCode],[OWHS].[DropShip],[OLCT].[Location]" +
                              "FROM [OWHS] LEFT JOIN [OLCT] ON [OWHS].[Location] = [OLCT].[Code]) WHS " +
                              "ON [OITW].[WhsCode] = WHS.[WhsCode]) WHSINFO ON ITEMS.[ItemCode] = WHSINFO.[ItemCode] " +
                              "AND ITEMS.[InvntItem] = 'Y' " + GetInventoryReportFilter();
                }
                else
                {
                    // This query matches the previous branch except that it joins the
                    // OWHS.Inactive column and keeps only warehouse rows whose Inactive value is
                    // not 'Y'.
                    sSQLItems =
                        IsHanaDB()
                            ? string.Format("SELECT \"ITEMS\".\"ItemCode\",\"WHSINFO\".\"WhsCode\",\"ITEMS\".\"ItemName\",\"ITEMS\".\"ItemGroup\"," +
                              "\"ITEMS\".\"LastPurPrc\" AS \"LastPurchasePrice\",\"ITEMS\".\"LstEvlPric\" AS \"LastEvaluatedPrice\"," +
                              "\"ITEMS\".\"UnitDisply\" AS \"WeightUom\", \"ITEMS\".\"ItmsGrpCod\",\"WHSINFO\".\"OnHand\" AS \"InStock\"," +
                              "\"WHSINFO\".\"IsCommited\" AS \"Committed\",\"WHSINFO\".\"OnOrder\" AS \"Ordered\",\"WHSINFO\".\"Location\"," +
                              "\"WHSINFO\".\"DropShip\",\"ITEMS\".\"InvntItem\",\"ITEMS\".\"InvntryUom\" AS \"InventoryUom\",\"ITEMS\".\"frozenFor\"" +
                              "FROM(SELECT \"ITMWGT\".\"ItemCode\",\"ITMWGT\".\"ItemName\",\"ITMWGT\".\"LastPurPrc\",\"ITMWGT\".\"frozenFor\"," +
                              "\"ITMWGT\".\"LstEvlPric\",\"ITMWGT\".\"InvntItem\",\"ITMWGT\".\"UnitDisply\",\"ITMWGT\".\"ItmsGrpCod\"," +
                              "\"ITMWGT\".\"InvntryUom\",\"{0}\".\"OITB\".\"ItmsGrpNam\" AS \"ItemGroup\"" +
                              "FROM (SELECT \"{0}\".\"OITM\".\"ItemCode\",\"{0}\".\"OITM\".\"ItemName\"," +
                              "\"{0}\".\"OITM\".\"LastPurPrc\",\"{0}\".\"OITM\".\"LstEvlPric\"," +
                              "\"{0}\".\"OITM\".\"InvntItem\",\"{0}\".\"OITM\".\"BWght1Unit\",\"{0}\".\"OITM\".\"frozenFor\"," +
                              "\"{0}\".\"OITM\".\"ItmsGrpCod\",\"{0}\".\"OITM\".\"InvntryUom\",\"{0}\".\"OWGT\".\"UnitDisply\"" +
                              "FROM \"{0}\".\"OITM\" LEFT JOIN \"{0}\".\"OWGT\" ON " +
                              "\"{0}\".\"OITM\".\"BWght1Unit\" = \"{0}\".\"OWGT\".\"UnitCode\" {1}) \"ITMWGT\" " +
                              "LEFT JOIN \"{0}\".\"OITB\" ON \"ITMWGT\".\"ItmsGrpCod\" = \"{0}\".\"OITB\".\"ItmsGrpCod\") " +
                              "\"ITEMS\" INNER JOIN (SELECT  \"{0}\".\"OITW\".\"ItemCode\",\"{0}\".\"OITW\".\"WhsCode\"," +
                              "\"{0}\".\"OITW\".\"OnHand\",\"{0}\".\"OITW\".\"IsCommited\",\"{0}\".\"OITW\".\"OnOrder\"," +
                              "\"WHS\".\"Location\",\"WHS\".\"DropShip\",\"WHS\".\"Inactive\" FROM \"{0}\".\"OITW\" LEFT JOIN " +
                              "(SELECT \"{0}\".\"OWHS\".\"WhsCode\",\"{0}\".\"OWHS\".\"DropShip\",\"{0}\".\"OWHS\".\"Inactive\",\"{0}\".\"OLCT\".\"Location\"" +
                              "FROM \"{0}\".\"OWHS\" LEFT JOIN \"{0}\".\"OLCT\" " +
                              "ON \"{0}\".\"OWHS\".\"Location\" = \"{0}\".\"OLCT\".\"Code\") \"WHS\" " +
                              "ON \"{0}\".\"OITW\".\"WhsCode\" = \"WHS\".\"WhsCode\") \"WHSINFO\" " +
                              "ON \"ITEMS\".\"ItemCode\" = \"WHSINFO\".\"ItemCode\" AND \"ITEMS\".\"InvntItem\" = 'Y' AND \"WHSINFO\".\"Inactive\" <> 'Y'" +
                              GetInventoryReportFilter() + "ORDER BY \"ItemCode\",\"WhsCode\""
                        , EscapeSqlIdentifier(_sCompanyCode), string.Format(sItemActiveFilter, EscapeSqlIdentifier(_sCompanyCode))
                            )
                            : "SELECT ITEMS.[ItemCode],WHSINFO.[WhsCode],ITEMS.[ItemName],ITEMS.[ItemGroup]," +
                              "ITEMS.[LastPurPrc] AS [LastPurchasePrice],ITEMS.[LstEvlPric] AS [LastEvaluatedPrice]," +
                              "ITEMS.[UnitDisply] AS [WeightUom], ITEMS.[ItmsGrpCod],WHSINFO.[OnHand] AS [InStock]," +
                              "WHSINFO.[IsCommited] AS [Committed],WHSINFO.[OnOrder] AS [Ordered],WHSINFO.[Location]," +
                              "WHSINFO.[DropShip], ITEMS.[InvntItem],ITEMS.[InvntryUom] AS [InventoryUom],ITEMS.[frozenFor]" +
                              "FROM(SELECT ITMWGT.[ItemCode],ITMWGT.[ItemName],ITMWGT.[LastPurPrc],ITMWGT.[frozenFor]," +
                              "ITMWGT.[LstEvlPric],ITMWGT.[InvntItem],ITMWGT.[UnitDisply],ITMWGT.[ItmsGrpCod]," +
                              "ITMWGT.[InvntryUom],[OITB].[ItmsGrpNam] AS [ItemGroup]" +
                              "FROM (SELECT [OITM].[ItemCode],[OITM].[ItemName],[OITM].[LastPurPrc]," +
                              "[OITM].[LstEvlPric],[OITM].[InvntItem],[OITM].[BWght1Unit],[OITM].[frozenFor]," +
                              "[OITM].[ItmsGrpCod],[OITM].[InvntryUom],[OWGT].[UnitDisply]" +
                              "FROM [OITM] LEFT JOIN [OWGT] ON [OITM].[BWght1Unit] = [OWGT].[UnitCode] " + sItemActiveFilter + ") ITMWGT " +
                              "LEFT JOIN [OITB] ON ITMWGT.[ItmsGrpCod] = [OITB].[ItmsGrpCod]) ITEMS INNER JOIN " +
                              "(SELECT  [OITW].[ItemCode],[OITW].[WhsCode],[OITW].[OnHand],[OITW].[IsCommited]," +
                              "[OITW].[OnOrder],WHS.[Location],WHS.[DropShip],WHS.[Inactive] FROM [OITW] LEFT JOIN " +
                              "(SELECT [OWHS].[WhsCode],[OWHS].[DropShip],[OWHS].[Inactive], [OLCT].[Location]" +
                              "FROM [OWHS] LEFT JOIN [OLCT] ON [OWHS].[Location] = [OLCT].[Code]) WHS " +
                              "ON [OITW].[WhsCode] = WHS.[WhsCode]) WHSINFO ON ITEMS.[ItemCode] = WHSINFO.[ItemCode] " +
                              "AND ITEMS.[InvntItem] = 'Y'  AND WHSINFO.[Inactive] <> 'Y' " + GetInventoryReportFilter();
                }

                // HANA pages with LIMIT/OFFSET on a query that is already ordered by ItemCode and
                // WhsCode. SQL Server numbers rows with ROW_NUMBER over the same keys and takes
                // the next page after the offset, so an offset of 20000 returns rows 20001 through
                // 40000.
                sSQLItems = IsHanaDB()
                    ? sSQLItems + string.Format(" LIMIT {0} OFFSET {1}", _iPageSize, iOffsetFrom)
                    : string.Format("SELECT TOP {0} * FROM(SELECT ROW_NUMBER() OVER (ORDER BY[ItemCode], [WhsCode]) AS ROWNUMBER, * FROM (", _iPageSize) + sSQLItems + string.Format(") TMP) TMP2 WHERE ROWNUMBER > {0} ORDER BY ROWNUMBER", iOffsetFrom);

                // Reads the rows under the element name Recordset, and iRecords receives the row
                // count for this page.
                XElement xeResultForEachTime = this.ExecuteGetXElement(sSQLItems, "Recordset", "GetInventoryReport()", out iRecords);
                if (iRecords != 0)
                {
                    this.ContactResultXml(xeResultForEachTime, ref xeResultTmp);
                }
                iOffsetFrom = iOffsetFrom + _iPageSize;

            } while (iRecords == _iPageSize);

            // Build the SAP response xmlnode for the inventory report
            XElement xeResult = BuildInventoryReport(xeResultTmp);
            this.WriteImportInventoryReportXml(xmlWriter, xeResult);
            LogMethodEnded(_sCLASS_NAME, sMethodName);
        }

        /// <summary>
        /// Selects all OITM columns page by page, using every configured item filter. It also keeps
        /// the unpaged query text so that its FROM/WHERE part can be handed to BuildItemCatalog
        /// together with the merged pages.
        /// </summary>
        private void WriteImportItemCatalog(XmlNode xmlRequest, XmlTextWriter xmlWriter)
        {
            string sMethodName = "WriteImportItemCatalog()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);
            string sSQL = string.Empty;
            int iRecords = 0;
            int iOffsetFrom = 0;
            XElement xeResultTmp = null;

            // As in the high-performance writer, the word "where" is removed so the active
            // condition can be combined with the other filters.
            var sQuerySQLFilter = GetItemActiveFilter().Replace("where", string.Empty);
            var sQueryWithNewItemFilter = string.Empty;
            var sQueryWithInterval = string.Empty;
            var sQueryWithItemGroup = string.Empty;
            var sQueryWithInventoryItemOnly = string.Empty;
            if (_iInterval > 0)
            {
                // Add SAP Query filter for the item catalog only extract item whose (Create time LastUpdate) - current time < Interval time
                sQueryWithNewItemFilter = GetItemCatalogIntervalFilter();
            }

            // Add SAP Query filter for the item catalog extract based on the interval. Target resources: (Available for Transfer, Create Mobile Route Node)
            sQueryWithInterval = GetItemCatalogAvailableForTrcFilter();

            // Add SAP Query filter for the item catalog extract based on the itemgroups
            if (!string.IsNullOrEmpty(_sItemGroups))
            {
                sQueryWithItemGroup = GetItemCatalogItemGroupFilter();
            }

            // Only extract inventory item
            sQueryWithInventoryItemOnly = GetOnlyInventoryItemFilter();

            #region Add all the Sap table name. Try to make the SQL fit 2005 2008
            string sSAPTable_Item = "OITM";
            string sSAPTable_Warehouse = SAP_TABLE_WAREHOUSE;
            string sSAPTable_MU = "OCBD";
            string sSAPTable_UOM = "OUOM";
            string sSAPTable_ItemWhse = "OITW";
            // Quotes each table name in the identifier style of the target database: double quotes
            // for HANA and brackets for SQL Server.
            if (IsHanaDB())
            {
                sSAPTable_Item = "\"" + sSAPTable_Item + "\"";
                sSAPTable_Warehouse = "\"" + sSAPTable_Warehouse + "\"";
                sSAPTable_MU = "\"" + sSAPTable_MU + "\"";
                sSAPTable_UOM = "\"" + sSAPTable_UOM + "\"";
                sSAPTable_ItemWhse = "\"" + sSAPTable_ItemWhse + "\"";
            }
            else
            {
                sSAPTable_Item = "[" + sSAPTable_Item + "]";
                sSAPTable_Warehouse = "[" + sSAPTable_Warehouse + "]";
                sSAPTable_MU = "[" + sSAPTable_MU + "]";
                sSAPTable_UOM = "[" + sSAPTable_UOM + "]";
                sSAPTable_ItemWhse = "[" + sSAPTable_ItemWhse + "]";
            }
            #endregion

            // Holds the filtered query before paging is added, so it can be split after the loop.
            string sTableValues = string.Empty;
            var sQueryFilterList = new List<string> { sQuerySQLFilter, sQueryWithNewItemFilter, sQueryWithInterval, sQueryWithItemGroup, sQueryWithInventoryItemOnly };
            do
            {
                if (IsHanaDB())
                {
                    // Cross-joins the schema-qualified OITM with HANA's one-row DUMMY table to add
                    // current_date to each row.
                    sSQL = "select current_date,* from \"" + EscapeSqlIdentifier(_sCompanyCode) + "\"." + sSAPTable_Item + ",dummy";
                }
                else
                {
                    sSQL = "select * from " + sSAPTable_Item;
                }

                // sSQL is rebuilt at the top of every pass, so the filters are added once per page
                // and do not pile up. The base query contains no "where", so the first non-empty
                // filter opens the clause.
                sQueryFilterList.ForEach(f =>
                {
                    if (!string.IsNullOrEmpty(f))
                    {
                        if (!sSQL.Contains("where"))
                        {
                            sSQL += " where ";
                        }
                        else
                        {
                            sSQL += " and ";
                        }
                        sSQL += "(" + f + ")";
                    }
                });
                sTableValues = sSQL;
                // SQL Server pages with ROW_NUMBER ordered by ItemCode and takes the page size
                // after the offset. HANA appends LIMIT/OFFSET.
                sSQL = IsHanaDB()
                    ? sSQL + string.Format(" LIMIT {0} OFFSET {1}", _iPageSize, iOffsetFrom)
                    : string.Format("SELECT TOP {0} * FROM(SELECT ROW_NUMBER() OVER (ORDER BY[ItemCode]) AS ROWNUMBER, * FROM (", _iPageSize) + sSQL + string.Format(") TMP) TMP2 WHERE ROWNUMBER > {0} ORDER BY ROWNUMBER", iOffsetFrom);

                // HANA rows are read under the element name OITMdummy and SQL Server rows under
                // Recordset, because the two databases return differently shaped results.
                XElement xeResultForEachTime = this.ExecuteGetXElement(sSQL, IsHanaDB() ? "OITMdummy" : "Recordset", "SQL:QueryItemCatalog", out iRecords);
                // Put correct value into the result xml
                if (iRecords != 0)
                {
                    this.ContactResultXml(xeResultForEachTime, ref xeResultTmp);
                }
                iOffsetFrom = iOffsetFrom + _iPageSize;
            } while (iRecords == _iPageSize);

            // Keeps the text that follows the first asterisk. For example, "select * from [OITM]
            // where (x)" becomes " from [OITM] where (x)", which is the table and filter part that
            // is passed to BuildItemCatalog.
            if (!string.IsNullOrEmpty(sTableValues))
            {
                sTableValues = sTableValues.Split('*')[1];
            }
            // xeResultTmp is null when no page returned rows; that null is passed to
            // BuildItemCatalog, whose result is written by WriteImportItemCatalogXml.
            XElement xeResult = BuildItemCatalog(xeResultTmp, sTableValues);
            this.WriteImportItemCatalogXml(xmlWriter, xeResult);
            LogMethodEnded(_sCLASS_NAME, sMethodName);
        }
    }
}
