/*
 * Builds SQL search statements over SAP Business One tables for sales documents, inventory
 * transfers and pick tickets, and writes a single placeholder inventory-report transaction. Each
 * Build*SearchString method formats a caller-supplied query template, starts a fresh WHERE clause
 * with fixed conditions, and then passes that clause by ref through helper methods that each
 * append "AND ..." fragments drawn from the plugin's shared filter fields. Quoting goes through
 * CheckNameforSQL and, for LIKE patterns on SQL Server, EscapeCharacterForLike. UDF filters are
 * added only after a schema query confirms that the columns exist. Some builders write defaults
 * back into shared filter fields (document range bounds, ship-address criteria), so later calls on
 * the same instance see the changed values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Text;

using SAPbobsCOM;

namespace Obdalia.Int.Platform.BSPSAPB1
{
    public partial class BSPSAPB1 : BSPPlugin.BSPBasePlugin
    {
        /// <summary>
        /// Does not read any documents. After VerifyFilters it emits one placeholder transaction
        /// built from fixed values plus _sInventoryType and DOCUMENTTYPE_ALL, and records a
        /// successful List-mode status in _ResponseStatusList.
        /// </summary>
        private void WriteInventoryReport(XmlNode xmlRequest, XmlTextWriter xmlWriter)
        {
            VerifyFilters();

            // Two elements with the same name are opened, so the transaction fields sit two levels
            // deep. Both WriteEndElement calls below are needed to close them in the right order.
            xmlWriter.WriteStartElement(XML_TRANSACTIONS);
            xmlWriter.WriteStartElement(XML_TRANSACTIONS);
            xmlWriter.WriteElementString(XML_TRANSACTION_TYPE, _sInventoryType);
            xmlWriter.WriteElementString(XML_TRANSACTION_KEY, "0");
            xmlWriter.WriteElementString(XML_TRANSACTION_ID, "");
            // The date is the local server date formatted as year-month-day. Nothing from
            // xmlRequest is used for it.
            xmlWriter.WriteElementString(XML_TRANSACTION_DATE, DateTime.Now.ToString("yyyy-MM-dd"));
            xmlWriter.WriteElementString(XML_TRANSACTION_AMOUNT, "0");
            xmlWriter.WriteElementString(XML_CUSTOMER_NAME, DOCUMENTTYPE_ALL);
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();

            _ResponseStatusList.Add(new ResponseStatus(Obdalia.Int.Platform.BSPPlugin.StatusSeverity.Successful,
                            STATUS_MESSAGE_TRANSACTION_SUCCESSFUL, Obdalia.Int.Platform.BSPPlugin.TransactionMode.List));
        }

        #region buildString

        /// <summary>
        /// Produces "&lt;operator&gt; &lt;field&gt; IN ('a', 'b')" followed by sExtension. For
        /// example, ("AND", "[T].[DocEntry]", ["1","2"], "") gives "AND [T].[DocEntry] IN ('1',
        /// '2')". An empty list yields "AND [T].[DocEntry] IN ()".
        /// </summary>
        private string BuildInClause(string sLogicalOperator, string sFieldName, List<string> transactions, string sExtension = "")
        {
            string sMethodName = "BuildInClause()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);

            StringBuilder sInClause = new StringBuilder();
            sInClause.Append(string.Format("{0} {1} IN (", sLogicalOperator, sFieldName));
            for (int iIndex = 0; iIndex < transactions.Count; iIndex++)
            {
                string transactionId = transactions[iIndex];
                // Each value is wrapped in single quotes after CheckNameforSQL doubles any
                // embedded quote, so ab'c becomes 'ab''c'.
                sInClause.Append(string.Format("'{0}'", CheckNameforSQL(transactionId)));
                // A separator is added only between items, so the last value has no trailing
                // comma.
                if (iIndex < transactions.Count - 1)
                {
                    sInClause.Append(", ");
                }
            }
            sInClause.Append(")");
            // sExtension is appended directly after the closing parenthesis with no space, so any
            // separator it needs must be part of the string itself.
            sInClause.Append(sExtension);
            LogMethodEnded(_sCLASS_NAME, sMethodName);
            return sInClause.ToString();
        }

        /// <summary>
        /// Produces the full search SQL for a document table. The template is formatted with the
        /// table name, doc type, suffix and object code as {0} to {3}. A WHERE clause is then built
        /// in a fixed order: base conditions, customer match, status, dates, ship address, shipping
        /// type, document number, UDFs, search period, invoice DocType and 3PL list. That clause is
        /// appended to the formatted template.
        /// </summary>
        private string BuildTransactionSearchString(string sQuery, string sTableName, string sAdrrTableName, int iObjectCode, string sWhereSql, string sDocStatus, string sDocType, string sSuffix = "")
        {
            string sMethodName = " BuildTransactionSearchString()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);

            string tranSearchString = string.Copy(sQuery);
            // Because the template goes through string.Format, any literal braces in sQuery must
            // be doubled ({{ and }}), or the call throws a FormatException.
            tranSearchString = string.Format(tranSearchString, sTableName, sDocType, sSuffix, iObjectCode);

            // This starts the WHERE clause fresh for the object type. It drops documents whose
            // U_TRC_NOEDI is 'Y'; the ISNULL wrapper makes rows with NULL count as not 'Y', so
            // they are kept.
            sWhereSql = string.Format(" WHERE [{0}].[ObjType] = {1} AND ISNULL([{0}].[U_TRC_NOEDI],'') <> 'Y'", sTableName, iObjectCode);

            if (sDocType == TRANSACTION_DELIVERY)
            {
                // Deliveries additionally exclude rows whose U_TRC_ASNT is exactly 'No ASN'.
                // Again, NULL values pass through ISNULL and are kept.
                sWhereSql = string.Format("{0} AND ISNULL([{1}].[U_TRC_ASNT],'') <> 'No ASN'", sWhereSql, sTableName);

            }

            // The customer-code filter is driven by _MatchCriteria. If the criterion is none of
            // STARTSWITH, CONTAINS, ENDSWITH or RANGE, BuildSqlBasedOnMatchCriterial appends
            // nothing.
            BuildSqlBasedOnMatchCriterial(ref sWhereSql, _MatchCriteria, string.Format("[{0}].[CardCode]", sTableName), _sMatchSearchString, _sMatchRangeFromName, _sMatchRangeToName, SQL_AND);

            BuildStatusSql(ref sWhereSql, sDocType, sDocStatus, sTableName);

            // Document-date bounds are added independently, and an empty bound adds no condition.
            BuildDateFilterSql(ref sWhereSql, string.Format("[{0}].[DocDate]", sTableName), _sDocumentStartDate, _sDocumentEndDate);

            // The ship-date range is applied as a plain DocDueDate filter only when no ship-date
            // selection is set. BuildDueDateFilterSql on the next step receives the same range in
            // every case.
            if (string.IsNullOrEmpty(_sShipDateSelection))
            {
                BuildDateFilterSql(ref sWhereSql, string.Format("[{0}].[DocDueDate]", sTableName), _sShipDateStartDate, _sShipDateEndDate);
            }

            BuildDueDateFilterSql(ref sWhereSql, string.Format("[{0}].[DocDueDate]", sTableName), _sShipDateStartDate, _sShipDateEndDate);

            // The ship-address filter is added only when a value was supplied. Which branch runs
            // depends on whether an address table name was passed.
            if (!string.IsNullOrEmpty(_sShipAddrValue))
            {
                if (!string.IsNullOrEmpty(sAdrrTableName))
                {
                    BuildAddressFilterSql(ref sWhereSql, string.Format("[{0}].[DocEntry]", sTableName), sAdrrTableName, _sShipAddrCriteria, _sShipAddrValue);
                }
                else
                {
                    // The assignment inside the argument list writes MATCHCRITERIA_NONE into the
                    // _sShipAddrCriteria field itself. That value then persists for later builds
                    // on this instance, not just for this call.
                    BuildAddressFilterSql(ref sWhereSql, string.Format("[{0}].[DocEntry]", sTableName), sAdrrTableName, _sShipAddrCriteria = MATCHCRITERIA_NONE, _sShipAddrValue);
                }
            }

            // The shipping-type value is resolved to TrnspCode values through a subquery on OSHP
            // (see BuildAddressTypeFilterSql).
            BuildAddressTypeFilterSql(ref sWhereSql, string.Format("[{0}].[TrnspCode]", sTableName), _sShipType);

            int iFromDocNum = -1;
            int iToDocNum = -1;
            // For a RANGE criterion, empty bounds are written back into the shared fields as "0".
            // Both bounds then parse as integers, and an upper bound of 0 yields an open-ended
            // filter: from "100" with an empty upper bound gives DocNum >= 100.
            if (_sDocumentCriteria == "RANGE")
            {
                if (string.IsNullOrEmpty(_sDocRangeFromName))
                    _sDocRangeFromName = "0";

                if (string.IsNullOrEmpty(_sDocRangeToName))
                    _sDocRangeToName = "0";

            }
            // Both bounds must parse as int for the numeric overload to be used. If either fails,
            // for example "A1", the string overload quotes both bounds and compares them as text.
            // For criteria other than RANGE the bounds are ignored and only _sDocSearchString
            // matters.
            if (int.TryParse(_sDocRangeFromName, out iFromDocNum) && int.TryParse(_sDocRangeToName, out iToDocNum))
            {
                // DocNum is cast to NVARCHAR so that STARTSWITH, CONTAINS and ENDSWITH can apply
                // LIKE to its digits.
                BuildSqlBasedOnMatchCriterial(ref sWhereSql, _sDocumentCriteria, string.Format("CAST([{0}].[DocNum] AS NVARCHAR(25))", sTableName), _sDocSearchString,
                       iFromDocNum, iToDocNum, SQL_AND);
            }
            else
            {
                BuildSqlBasedOnMatchCriterial(ref sWhereSql, _sDocumentCriteria, string.Format("CAST([{0}].[DocNum] AS NVARCHAR(25))", sTableName), _sDocSearchString,
                    _sDocRangeFromName, _sDocRangeToName, SQL_AND);
            }

            // UDF1 to UDF3 filters are added only when all three columns exist on the table. Each
            // existence check runs a schema query against the company database.
            if (CheckUDFFieldExist(sTableName))
            {
                BuildUDFFilterSql(ref sWhereSql, _sUDF1Criteria, string.Format("[{0}].[U_TRC_UDF1]", sTableName), _sUDF1SearchString, _sUDF1RangeFromName, _sUDF1RangeToName);
                BuildUDFFilterSql(ref sWhereSql, _sUDF2Criteria, string.Format("[{0}].[U_TRC_UDF2]", sTableName), _sUDF2SearchString, _sUDF2RangeFromName, _sUDF2RangeToName);
                BuildUDFFilterSql(ref sWhereSql, _sUDF3Criteria, string.Format("[{0}].[U_TRC_UDF3]", sTableName), _sUDF3SearchString, _sUDF3RangeFromName, _sUDF3RangeToName);
            }

            // UDF8 is checked separately, so it can be filtered even on tables that lack UDF1 to
            // UDF3.
            if (CheckUDF8FieldExist(sTableName))
            {
                BuildUDFFilterSql(ref sWhereSql, _sUDF8Criteria, string.Format("[{0}].[U_TRC_UDF8]", sTableName), _sUDF8SearchString, _sUDF8RangeFromName, _sUDF8RangeToName);
            }

            string sStartDate = string.Empty;
            string sEndDate = string.Empty;
            // The search-period flag defaults to "not used". It changes only when
            // CalculateSOFilterRange runs, which happens when a filter interval is configured.
            string sUseSearchPeriod = TRANSACTION_SEARCH_PERIOD_NOT_USESEARCHPRIOD;
            if (!string.IsNullOrEmpty(_sSOFilterRangeInterval))
            {
                CalculateSOFilterRange(out sUseSearchPeriod, out sStartDate, out sEndDate);
            }
            if (sUseSearchPeriod.Equals(TRANSACTION_SEARCH_PERIOD_USESEARCHPRIOD))
            {
                // The start and end dates are concatenated into the text before string.Format
                // fills in {0}. With table T this yields " AND [T].[DocDueDate] BETWEEN CAST(
                // 'start' AS [datetime]) AND CAST('end'AS [datetime])".
                var sDueDateStatement = string.Format(" AND [{0}].[DocDueDate] BETWEEN CAST( '" + sStartDate + "' AS [datetime]) AND CAST('" + sEndDate + "'AS [datetime])", sTableName);
                sWhereSql += sDueDateStatement;
            }

            // Item and service invoice types narrow DocType to 'I' or 'S'. Every other document
            // type gets no DocType condition.
            if (sDocType.Equals(TRANSACTION_INVOICE_ITEM))
            {
                sWhereSql += string.Format(" AND [{0}].[DocType] = 'I' ", sTableName);
            }
            else if (sDocType.Equals(TRANSACTION_INVOICE_SERVICE))
            {
                sWhereSql += string.Format(" AND [{0}].[DocType] = 'S' ", sTableName);
            }

            #region Filter for 3PLs
            // For warehouse shipping orders, the semicolon-separated _s3PLValues become a
            // case-insensitive IN list. " a ; ;b" becomes upper([T].[U_TRC_3PL]) in ('A','B').
            if (sDocType.Equals(TRANSACTION_WAREHOUSE_SHIPPING_ORDER))
            {
                if (!string.IsNullOrEmpty(_s3PLValues))
                {
                    // Blank entries are removed after trimming, so consecutive or trailing
                    // semicolons add nothing to the list.
                    var s3PLValuesList = _s3PLValues.Split(';')
                                    .Where(i => !string.IsNullOrEmpty(i.Trim()))
                                    .Select(i => i.Trim()).ToList();
                    if (s3PLValuesList != null && s3PLValuesList.Count() > 0)
                    {
                        string s3PLValueWhereKeys = string.Empty;
                        s3PLValuesList.ForEach(i =>
                        {
                            if (!string.IsNullOrEmpty(s3PLValueWhereKeys)) s3PLValueWhereKeys += ",";
                            // Values are upper-cased before escaping, which matches the upper()
                            // applied to the column. A leading comma is added only when the key
                            // string is already non-empty.
                            s3PLValueWhereKeys = s3PLValueWhereKeys + "'" + EscapeCharacter(i.ToUpper()) + "'";
                        });
                        string sWhere3PL = "upper([" + sTableName + "].[U_TRC_3PL]) in (" + s3PLValueWhereKeys + ")";
                        sWhereSql = sWhereSql + " AND " + sWhere3PL + " ";
                    }

                }
            }
            #endregion

            // The WHERE clause is appended directly to the formatted template. The template must
            // therefore end at a point where a WHERE clause is valid SQL.
            tranSearchString = string.Format("{0}{1}", tranSearchString, sWhereSql);
            LogTrace(string.Format("Transaction Search String:{0}", tranSearchString));

            LogMethodEnded(_sCLASS_NAME, sMethodName);
            return tranSearchString;
        }

        /// <summary>
        /// This is a reduced version of BuildTransactionSearchString for inventory transfers. It
        /// applies only the base conditions, status, document date and document-number filters;
        /// there are no customer, address, UDF, search-period or 3PL conditions.
        /// </summary>
        private string BuildInventoryTransferSearchString(string sQuery, string sTableName, string sAdrrTableName, int iObjectCode, string sWhereSql, string sDocStatus, string sDocType, string sSuffix = "")
        {
            string sMethodName = " BuildInventoryTransferSearchString()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);

            string tranSearchString = string.Copy(sQuery);
            tranSearchString = string.Format(tranSearchString, sTableName, sDocType, sSuffix, iObjectCode);

            // The base conditions are the same as for other documents: the object type, and
            // U_TRC_NOEDI not equal to 'Y'.
            sWhereSql = string.Format(" WHERE [{0}].[ObjType] = {1} AND ISNULL([{0}].[U_TRC_NOEDI],'') <> 'Y'", sTableName, iObjectCode);

            // When sDocType is TRANSACTION_INVENTORY_TRANSFER, BuildStatusSql takes its reduced
            // inventory-transfer branch.
            BuildStatusSql(ref sWhereSql, sDocType, sDocStatus, sTableName);

            int iFromDocNum = -1;
            int iToDocNum = -1;
            BuildDateFilterSql(ref sWhereSql, string.Format("[{0}].[DocDate]", sTableName), _sDocumentStartDate, _sDocumentEndDate);

            // The same range defaulting applies here and writes "0" into the shared range fields
            // when they are empty.
            if (_sDocumentCriteria == "RANGE")
            {
                if (string.IsNullOrEmpty(_sDocRangeFromName))
                    _sDocRangeFromName = "0";

                if (string.IsNullOrEmpty(_sDocRangeToName))
                    _sDocRangeToName = "0";

            }
            if (int.TryParse(_sDocRangeFromName, out iFromDocNum) && int.TryParse(_sDocRangeToName, out iToDocNum))
            {
                BuildSqlBasedOnMatchCriterial(ref sWhereSql, _sDocumentCriteria, string.Format("CAST([{0}].[DocNum] AS NVARCHAR(25))", sTableName), _sDocSearchString,
                    iFromDocNum, iToDocNum, SQL_AND);
            }
            else
            {
                BuildSqlBasedOnMatchCriterial(ref sWhereSql, _sDocumentCriteria, string.Format("CAST([{0}].[DocNum] AS NVARCHAR(25))", sTableName), _sDocSearchString,
                    _sDocRangeFromName, _sDocRangeToName, SQL_AND);
            }

            tranSearchString = string.Format("{0}{1}", tranSearchString, sWhereSql);
            LogTrace(string.Format("Transaction Search String:{0}", tranSearchString));

            LogMethodEnded(_sCLASS_NAME, sMethodName);
            return tranSearchString;
        }

        /// <summary>
        /// Appends a DocStatus-based condition for the requested status. An empty status, or an
        /// unrecognised status that does not start with DOCUMENTTYPE_PICK_TICKET, leaves sWhereSql
        /// unchanged.
        /// </summary>
        private void BuildStatusSql(ref string sWhereSql, string sDocType, string sDocStatus, string sTableName)
        {
            #region Inventory Transfer

            // Inventory transfers recognise only open, open-printed and closed. Cancelled and
            // unapproved fall through to the default case.
            if (sDocType == TRANSACTION_INVENTORY_TRANSFER)
            {
                switch (sDocStatus)
                {
                    case DOCUMENTSTATUS_OPEN:
                        // "Open" excludes printed documents and documents whose Confirmed flag is
                        // 'N'; those belong to open-printed and unapproved respectively.
                        sWhereSql = string.Format("{0} AND [{1}].[DocStatus]='O' AND [{1}].[Printed]<>'Y' AND [{1}].[Confirmed]<>'N'", sWhereSql, sTableName);
                        break;
                    case DOCUMENTSTATUS_OPEN_PRINTED:
                        sWhereSql = string.Format("{0} AND [{1}].[DocStatus]='O' AND [{1}].[Printed]='Y'", sWhereSql, sTableName);
                        break;
                    case DOCUMENTSTATUS_CLOSED:
                        sWhereSql = string.Format("{0} AND [{1}].[DocStatus]='C' AND [{1}].[CANCELED]<>'Y'", sWhereSql, sTableName);
                        break;
                    default:
                        // A status that starts with the pick-ticket constant adds DocStatus IS
                        // NULL.
                        if (!string.IsNullOrEmpty(sDocStatus) && sDocStatus.StartsWith(DOCUMENTTYPE_PICK_TICKET))
                        {
                            sWhereSql = string.Format("{0} AND [{1}].[DocStatus] IS NULL", sWhereSql, sTableName);
                        }

                        break;
                }
                // The early return keeps the general switch below from appending a second status
                // condition for inventory transfers.
                return;
            }
            #endregion

            switch (sDocStatus)
            {
                case DOCUMENTSTATUS_OPEN:
                    sWhereSql = string.Format("{0} AND [{1}].[DocStatus]='O' AND [{1}].[Printed]<>'Y' AND [{1}].[Confirmed]<>'N'", sWhereSql, sTableName);
                    break;

                case DOCUMENTSTATUS_OPEN_PRINTED:
                    sWhereSql = string.Format("{0} AND [{1}].[DocStatus]='O' AND [{1}].[Printed]='Y'", sWhereSql, sTableName);
                    break;
                // Cancelled and closed share DocStatus 'C' and are told apart only by the CANCELED
                // flag.
                case DOCUMENTSTATUS_CANCELLED:
                    sWhereSql = string.Format("{0} AND [{1}].[DocStatus]='C' AND [{1}].[CANCELED]='Y'", sWhereSql, sTableName);
                    break;
                case DOCUMENTSTATUS_CLOSED:
                    sWhereSql = string.Format("{0} AND [{1}].[DocStatus]='C' AND [{1}].[CANCELED]<>'Y'", sWhereSql, sTableName);
                    break;
                case DOCUMENTSTATUS_UNAPPROVED:
                    // Unapproved filters only on Confirmed = 'N', regardless of DocStatus.
                    sWhereSql = string.Format("{0} AND [{1}].[Confirmed]='N'", sWhereSql, sTableName);
                    break;
                default:
                    if (!string.IsNullOrEmpty(sDocStatus) && sDocStatus.StartsWith(DOCUMENTTYPE_PICK_TICKET))
                    {
                        sWhereSql = string.Format("{0} AND [{1}].[DocStatus] IS NULL", sWhereSql, sTableName);
                    }
                    break;
            }
        }


        /// <summary>
        /// Returns true only when the schema query finds exactly three rows, which means all of
        /// U_TRC_UDF1, U_TRC_UDF2 and U_TRC_UDF3 exist. A table that has UDF1 and UDF2 but not UDF3
        /// yields 2 rows, returns false, and none of the three filters is applied.
        /// </summary>
        private bool CheckUDFFieldExist(string sTableName)
        {
            string sMethodName = " CheckUDFFieldExist()";

            string sQueryStmt = null;
            // SQL Server is queried through INFORMATION_SCHEMA.COLUMNS and HANA through
            // PUBLIC.TABLE_COLUMNS. Both are limited to the company database, used as the catalog
            // or schema name.
            if (!IsHanaDB())
            {
                sQueryStmt = @"SELECT * FROM INFORMATION_SCHEMA.COLUMNS 
                                        WHERE [TABLE_NAME] = '{0}' and [TABLE_CATALOG] = '{1}'
                                        AND([COLUMN_NAME] = 'U_TRC_UDF1' or [COLUMN_NAME] = 'U_TRC_UDF2' or [COLUMN_NAME] = 'U_TRC_UDF3')";
            }
            else
            {
                sQueryStmt = "SELECT SCHEMA_NAME, TABLE_NAME, COLUMN_NAME FROM PUBLIC.TABLE_COLUMNS where TABLE_NAME = '{0}' and SCHEMA_NAME ='{1}' and COLUMN_NAME IN ('U_TRC_UDF1', \r\n                                     'U_TRC_UDF2','U_TRC_UDF3')";
            }
            bool blnUDFFieldExist = false;

            // The table name fills {0} and _oCompany.CompanyDB fills {1} in whichever statement
            // was chosen.
            sQueryStmt = string.Format(sQueryStmt, sTableName, _oCompany.CompanyDB);

            if (ExcuteDataTable(sQueryStmt, sMethodName).Rows.Count == 3)
            {
                blnUDFFieldExist = true;
                LogTrace("UDF 123 exsited");
            }

            return blnUDFFieldExist;
        }

        /// <summary>
        /// This is the single-column counterpart of CheckUDFFieldExist. Exactly one row means
        /// U_TRC_UDF8 exists on the table.
        /// </summary>
        private bool CheckUDF8FieldExist(string sTableName)
        {
            string sMethodName = " CheckUDFFieldExist()";

            string sQueryStmt = null;
            if (!IsHanaDB())
            {
                sQueryStmt = @"SELECT * FROM INFORMATION_SCHEMA.COLUMNS 
                                        WHERE [TABLE_NAME] = '{0}' and [TABLE_CATALOG] = '{1}'
                                        AND [COLUMN_NAME] = 'U_TRC_UDF8'";
            }
            else
            {
                sQueryStmt = "SELECT SCHEMA_NAME, TABLE_NAME, COLUMN_NAME FROM PUBLIC.TABLE_COLUMNS where TABLE_NAME = '{0}' and SCHEMA_NAME ='{1}' and COLUMN_NAME = 'U_TRC_UDF8'";
            }
            bool blnUDFFieldExist = false;

            sQueryStmt = string.Format(sQueryStmt, sTableName, _oCompany.CompanyDB);

            if (ExcuteDataTable(sQueryStmt, sMethodName).Rows.Count == 1)
            {
                blnUDFFieldExist = true;
                LogTrace("UDF 8 exsited");
            }
            return blnUDFFieldExist;
        }

        /// <summary>
        /// Builds the search SQL for sales pick tickets. The appended clause references [OPKL],
        /// [PKL1] and [ORDR], so the template in sQuery must provide those tables. The filters
        /// cover the match criterion, pick status, pick date, AbsEntry range or pattern, UDFs and
        /// 3PL values.
        /// </summary>
        private string BuildPickTicketsSearchString(string sQuery, string sWhereSql, string sDocStatus)
        {
            string sMethodName = " BuildPickTicketsSearchString()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);

            string PickTicketsSearchString = string.Copy(sQuery);

            // These fixed object-type and base-object conditions start the clause and replace
            // whatever sWhereSql held.
            sWhereSql = " WHERE [OPKL].[ObjType] = 156 AND [PKL1].[BaseObject] = 17";

            // Here the match criterion applies to the order's U_TRC_3PL column, not to a customer
            // code.
            BuildSqlBasedOnMatchCriterial(ref sWhereSql, _MatchCriteria, "[ORDR].[U_TRC_3PL]", _sMatchSearchString, _sMatchRangeFromName, _sMatchRangeToName, SQL_AND);

            // Each pick-ticket status constant maps to a single letter in [OPKL].[Status].
            switch (sDocStatus)
            {
                case PICKTICKETSTATUS_RELEASED:
                    sWhereSql = string.Format("{0} AND [OPKL].[Status]='R'", sWhereSql);
                    break;
                case PICKTICKETSTATUS_PICKED:
                    sWhereSql = string.Format("{0} AND [OPKL].[Status]='Y'", sWhereSql);
                    break;
                case PICKTICKETSTATUS_CLOSED:
                    sWhereSql = string.Format("{0} AND [OPKL].[Status]='C'", sWhereSql);
                    break;
                case PICKTICKETSTATUS_PARTIALLYPICKED:
                    sWhereSql = string.Format("{0} AND [OPKL].[Status]='P'", sWhereSql);
                    break;
                case PICKTICKETSTATUS_PARTIALLYDELIVERY:
                    sWhereSql = string.Format("{0} AND [OPKL].[Status]='D'", sWhereSql);
                    break;
                default:
                    // An unrecognised non-empty status adds Status IS NULL, while an empty status
                    // adds no status filter at all.
                    if (!string.IsNullOrEmpty(sDocStatus))
                    {
                        sWhereSql = string.Format("{0} AND [OPKL].[Status] IS NULL ", sWhereSql);
                    }
                    break;
            }

            BuildDateFilterSql(ref sWhereSql, "[OPKL].[PickDate]", _sDocumentStartDate, _sDocumentEndDate);

            int iFromDocNum = -1;
            int iToDocNum = -1;
            if (_sDocumentCriteria == "RANGE")
            {
                if (string.IsNullOrEmpty(_sDocRangeFromName))
                    _sDocRangeFromName = "0";

                if (string.IsNullOrEmpty(_sDocRangeToName))
                    _sDocRangeToName = "0";

            }

            if (int.TryParse(_sDocRangeFromName, out iFromDocNum) && int.TryParse(_sDocRangeToName, out iToDocNum))
            {
                // The ticket's AbsEntry plays the role of the document number for range and
                // pattern matching.
                BuildSqlBasedOnMatchCriterial(ref sWhereSql, _sDocumentCriteria, "CAST([OPKL].[AbsEntry] AS NVARCHAR(25))", _sDocSearchString,
                    iFromDocNum, iToDocNum, SQL_AND);
            }
            else
            {
                BuildSqlBasedOnMatchCriterial(ref sWhereSql, _sDocumentCriteria, "CAST([OPKL].[AbsEntry] AS NVARCHAR(25))", _sDocSearchString,
                _sDocRangeFromName, _sDocRangeToName, SQL_AND);
            }

            // UDF existence is checked on OPKL itself, so the UDF filters come from the pick-list
            // header columns.
            if (CheckUDFFieldExist("OPKL"))
            {
                BuildUDFFilterSql(ref sWhereSql, _sUDF1Criteria, string.Format("[OPKL].[U_TRC_UDF1]"), _sUDF1SearchString, _sUDF1RangeFromName, _sUDF1RangeToName);
                BuildUDFFilterSql(ref sWhereSql, _sUDF2Criteria, string.Format("[OPKL].[U_TRC_UDF2]"), _sUDF2SearchString, _sUDF2RangeFromName, _sUDF2RangeToName);
                BuildUDFFilterSql(ref sWhereSql, _sUDF3Criteria, string.Format("[OPKL].[U_TRC_UDF3]"), _sUDF3SearchString, _sUDF3RangeFromName, _sUDF3RangeToName);
            }
            if (CheckUDF8FieldExist("OPKL"))
            {
                BuildUDFFilterSql(ref sWhereSql, _sUDF8Criteria, string.Format("[OPKL].[U_TRC_UDF8]"), _sUDF8SearchString, _sUDF8RangeFromName, _sUDF8RangeToName);
            }

            #region Filter for 3PLs
            // The 3PL list is applied only when _sDocumentType, upper-cased, equals
            // DOCUMENTTYPE_PICK_TICKET. The list is built the same way as in
            // BuildTransactionSearchString, but against [ORDR].
            if (_sDocumentType.ToUpper() == DOCUMENTTYPE_PICK_TICKET)
            {
                if (!string.IsNullOrEmpty(_s3PLValues))
                {
                    var s3PLValuesList = new List<string>(_s3PLValues.Split(';')
                                    .Where(i => !string.IsNullOrEmpty(i.Trim()))
                                    .Select(i => i.Trim()).ToList());
                    if (s3PLValuesList != null && s3PLValuesList.Count() > 0)
                    {
                        string s3PLValueWhereKeys = string.Empty;
                        s3PLValuesList.ForEach(i =>
                        {
                            if (!string.IsNullOrEmpty(s3PLValueWhereKeys)) s3PLValueWhereKeys += ",";
                            s3PLValueWhereKeys = s3PLValueWhereKeys + "'" + EscapeCharacter(i.ToUpper()) + "'";
                        });
                        string sWhere3PL = "upper([ORDR].[U_TRC_3PL]) in (" + s3PLValueWhereKeys + ")";
                        sWhereSql = sWhereSql + " AND " + sWhere3PL + " ";
                    }

                }
            }
            #endregion

            PickTicketsSearchString = string.Format("{0}{1}", PickTicketsSearchString, sWhereSql);
            LogTrace(string.Format("Transaction Search String:{0}", PickTicketsSearchString));

            LogMethodEnded(_sCLASS_NAME, sMethodName);
            return PickTicketsSearchString;
        }

        /// <summary>
        /// Builds the search SQL for pick tickets based on inventory transfer requests. The clause
        /// references [OPKL], [PKL1] and [OWTQ], so the template must provide all three. Unlike the
        /// sales pick-ticket builder, it has no match-criterion, UDF or 3PL filters, but it does
        /// add a due-date filter on [OWTQ].[DocDueDate].
        /// </summary>
        private string BuildInventoryTransferPickTicketsSearchString(string sQuery, string sWhereSql, string sDocStatus)
        {
            string sMethodName = " BuildInventoryTransferPickTicketsSearchString()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);

            string PickTicketsSearchString = string.Copy(sQuery);

            // The BaseObject value here differs from the sales pick-ticket builder, and that value
            // is what separates the two result sets.
            sWhereSql = " WHERE [OPKL].[ObjType] = 156 AND [PKL1].[BaseObject] = 1250000001";

            switch (sDocStatus)
            {
                case PICKTICKETSTATUS_RELEASED:
                    sWhereSql = string.Format("{0} AND [OPKL].[Status]='R'", sWhereSql);
                    break;
                case PICKTICKETSTATUS_PICKED:
                    sWhereSql = string.Format("{0} AND [OPKL].[Status]='Y'", sWhereSql);
                    break;
                case PICKTICKETSTATUS_CLOSED:
                    sWhereSql = string.Format("{0} AND [OPKL].[Status]='C'", sWhereSql);
                    break;
                case PICKTICKETSTATUS_PARTIALLYPICKED:
                    sWhereSql = string.Format("{0} AND [OPKL].[Status]='P'", sWhereSql);
                    break;
                case PICKTICKETSTATUS_PARTIALLYDELIVERY:
                    sWhereSql = string.Format("{0} AND [OPKL].[Status]='D'", sWhereSql);
                    break;
                default:
                    if (!string.IsNullOrEmpty(sDocStatus))
                    {
                        sWhereSql = string.Format("{0} AND [OPKL].[Status] IS NULL ", sWhereSql);
                    }
                    break;
            }

            BuildDateFilterSql(ref sWhereSql, "[OPKL].[PickDate]", _sDocumentStartDate, _sDocumentEndDate);
            // Ship-date bounds are applied to the transfer request's due date, not to the pick
            // date.
            BuildDueDateFilterSql(ref sWhereSql, "[OWTQ].[DocDueDate]", _sShipDateStartDate, _sShipDateEndDate);

            int iFromDocNum = -1;
            int iToDocNum = -1;
            if (_sDocumentCriteria == "RANGE")
            {
                if (string.IsNullOrEmpty(_sDocRangeFromName))
                    _sDocRangeFromName = "0";

                if (string.IsNullOrEmpty(_sDocRangeToName))
                    _sDocRangeToName = "0";

            }
            if (int.TryParse(_sDocRangeFromName, out iFromDocNum) && int.TryParse(_sDocRangeToName, out iToDocNum))
            {
                BuildSqlBasedOnMatchCriterial(ref sWhereSql, _sDocumentCriteria, "CAST([OPKL].[AbsEntry] AS NVARCHAR(25))", _sDocSearchString,
                    iFromDocNum, iToDocNum, SQL_AND);
            }
            else
            {
                BuildSqlBasedOnMatchCriterial(ref sWhereSql, _sDocumentCriteria, "CAST([OPKL].[AbsEntry] AS NVARCHAR(25))", _sDocSearchString,
                _sDocRangeFromName, _sDocRangeToName, SQL_AND);
            }

            PickTicketsSearchString = string.Format("{0}{1}", PickTicketsSearchString, sWhereSql);
            LogTrace(string.Format("Transaction Search String:{0}", PickTicketsSearchString));

            LogMethodEnded(_sCLASS_NAME, sMethodName);
            return PickTicketsSearchString;
        }

        /// <summary>
        /// Appends a UDF filter only when there is something to filter on, so unset UDF criteria
        /// add no condition.
        /// </summary>
        private void BuildUDFFilterSql(ref string sWhereSql, string sMatchCriterial, string skey, string sSearchString, string sMatchRangeFrom, string sMatchRangeTo)
        {
            if (sMatchCriterial == "RANGE")
            {
                // A RANGE criterion with neither bound set adds nothing.
                if (string.IsNullOrEmpty(sMatchRangeFrom) && string.IsNullOrEmpty(sMatchRangeTo))
                    return;
                // A null bound becomes an empty string, so the RANGE text path below formats ''
                // rather than receiving null. For example, a null lower bound and "M" give BETWEEN
                // '' AND 'M'.
                if (string.IsNullOrEmpty(sMatchRangeFrom))
                    sMatchRangeFrom = "";
                if (string.IsNullOrEmpty(sMatchRangeTo))
                    sMatchRangeTo = "";
            }
            else if (sMatchCriterial == "STARTSWITH" || sMatchCriterial == "CONTAINS" || sMatchCriterial == "ENDSWITH")
            {
                // The LIKE criteria return early on an empty search string, so no LIKE '%%'
                // pattern is emitted.
                if (string.IsNullOrEmpty(sSearchString))
                    return;
            }

            // Any other criterion is passed through unchanged, and BuildSqlBasedOnMatchCriterial
            // appends nothing for values it does not recognise.
            BuildSqlBasedOnMatchCriterial(ref sWhereSql, sMatchCriterial, skey, sSearchString, sMatchRangeFrom, sMatchRangeTo, SQL_AND);
        }

        /// <summary>
        /// Appends one "&lt;conjoin&gt; &lt;key&gt; ..." condition according to the criterion. The
        /// type T decides between a numeric range and a quoted text range. Unrecognised criteria
        /// leave sSql untouched.
        /// </summary>
        private void BuildSqlBasedOnMatchCriterial<T>(ref string sSql, string sMatchCriterial, string sKey, string sSearchString, T sMatchRangeFrom, T sMatchRangeTo, string sConjoinKey = "AND")
        {
            // SQL Server search strings go through EscapeCharacterForLike, while HANA strings only
            // have their single quotes doubled. Every LIKE below declares a backslash as its
            // escape character.
            if (!IsHanaDB())
            {
                sSearchString = EscapeCharacterForLike(sSearchString);
            }
            else
            {
                sSearchString = CheckNameforSQL(sSearchString);
            }

            if (sMatchCriterial == "STARTSWITH")
            {
                // STARTSWITH "AB" on key K with AND gives " AND K LIKE 'AB%' ESCAPE '\'".
                sSql = string.Format("{0} {1} {2} LIKE '{3}%' ESCAPE '\\'", sSql, sConjoinKey, sKey, sSearchString);
                return;
            }
            if (sMatchCriterial == "CONTAINS")
            {
                sSql = string.Format("{0} {1} {2} LIKE '%{3}%' ESCAPE '\\'", sSql, sConjoinKey, sKey, sSearchString);
                return;
            }
            if (sMatchCriterial == "ENDSWITH")
            {
                sSql = string.Format("{0} {1} {2} LIKE '%{3}' ESCAPE '\\'", sSql, sConjoinKey, sKey, sSearchString);
                return;
            }
            if (sMatchCriterial == "RANGE")
            {
                // The numeric branch is taken only when the runtime type of the lower bound is
                // int, which is what the int.TryParse callers pass.
                if (sMatchRangeFrom.GetType() == typeof(int))
                {
                    // An upper bound of 0 means open-ended: from 100 and to 0 gives "K >= 100",
                    // while from 100 and to 200 gives "K BETWEEN 100 AND 200".
                    if (Convert.ToInt32(sMatchRangeTo) == 0)
                    {
                        sSql = string.Format("{0} {1} {2} >= {3}", sSql, sConjoinKey, sKey, sMatchRangeFrom);
                        return;
                    }
                    sSql = string.Format("{0} {1} {2} BETWEEN {3} AND {4}", sSql, sConjoinKey, sKey, sMatchRangeFrom, sMatchRangeTo);
                    return;
                }
                else
                {
                    // Text bounds are quote-doubled and compared as strings. With string ordering,
                    // '9' sorts after '10', so BETWEEN '10' AND '9' matches by text order, not by
                    // number.
                    sSql = string.Format("{0} {1} {2} BETWEEN '{3}' AND '{4}'", sSql, sConjoinKey, sKey,
                        CheckNameforSQL(Convert.ToString(sMatchRangeFrom)), CheckNameforSQL(Convert.ToString(sMatchRangeTo)));
                    return;
                }

            }
        }

        /// <summary>
        /// Adds a lower and an upper bound independently, and skips any bound that is empty. If
        /// sWhereSql is empty, the first condition starts with "WHERE"; otherwise it is joined with
        /// AND. Dates are inserted as quoted text without parsing.
        /// </summary>
        private void BuildDateFilterSql(ref string sWhereSql, string sKey, string sStartDate, string sEndDate)
        {
            if (!string.IsNullOrEmpty(sStartDate))
            {
                if (string.IsNullOrEmpty(sWhereSql))
                    sWhereSql = string.Format("WHERE {0}>='{1}'", sKey, CheckNameforSQL(sStartDate));
                else
                    sWhereSql = string.Format("{0} AND {1}>='{2}'", sWhereSql, sKey, CheckNameforSQL(sStartDate));
            }
            if (!string.IsNullOrEmpty(sEndDate))
            {
                if (string.IsNullOrEmpty(sWhereSql))
                    sWhereSql = string.Format("WHERE {0}<='{1}'", sKey, CheckNameforSQL(sEndDate));
                else
                    sWhereSql = string.Format("{0} AND {1}<='{2}'", sWhereSql, sKey, CheckNameforSQL(sEndDate));
            }
        }

        /// <summary>
        /// Prepares a value for a quoted SQL literal. Because the branches form an else-if chain,
        /// only one kind of change happens per call: a value containing a quote has its quotes
        /// doubled and its underscores and percent signs left alone. Every call in this code omits
        /// sqlType, so only the quote doubling takes effect here.
        /// </summary>
        private string CheckNameforSQL(string inputString, string sqlType = "")
        {
            if (!string.IsNullOrEmpty(inputString))
            {
                if (inputString.Contains("'"))
                {
                    inputString = inputString.Replace("'", "''");
                }
                else if (inputString.Contains("_") && sqlType.ToUpper() == "LIKE")
                {
                    // In LIKE mode, underscores and percent signs are prefixed with "/".
                    inputString = inputString.Replace("_", "/_");
                }
                else if (inputString.Contains("%") && sqlType.ToUpper() == "LIKE")
                {
                    inputString = inputString.Replace("%", "/%");
                }
                return inputString;
            }
            else
            {
                // Null and empty input is returned unchanged.
                return inputString;
            }
        }

        /// <summary>
        /// Restricts TrnspCode to the codes in OSHP whose upper-cased TrnspName equals the given
        /// value. The value is only quote-doubled, not upper-cased, so it is compared exactly as
        /// supplied. For example, "AIR" gives AND ([T].[TrnspCode] IN (SELECT [TrnspCode] FROM
        /// [OSHP] WHERE UPPER([OSHP].[TrnspName])='AIR')).
        /// </summary>
        private void BuildAddressTypeFilterSql(ref string sWhereSql, string sKey, string sAddressTypeValue)
        {
            var sTableName = "[OSHP]";
            string sReadAddress = "[OSHP].[TrnspName]";

            sReadAddress = "UPPER(" + sReadAddress + ")";
            sAddressTypeValue = CheckNameforSQL(sAddressTypeValue);
            // A null, empty or whitespace-only value adds no condition.
            if (!string.IsNullOrWhiteSpace(sAddressTypeValue))
            {
                // The two format strings use different argument positions for the same pieces, so
                // any edit must keep each placeholder index matched to its own argument list.
                if (string.IsNullOrEmpty(sWhereSql))
                    sWhereSql = string.Format("where{0} IN (SELECT {4} FROM {1} WHERE {3}='{2}')", sKey, sTableName, sAddressTypeValue, sReadAddress, "[TrnspCode]");
                else
                    sWhereSql = string.Format("{0} AND ({1} IN (SELECT {5} FROM {2} WHERE {3}='{4}'))", sWhereSql, sKey, sTableName, sReadAddress, sAddressTypeValue, "[TrnspCode]");
            }
        }


        #endregion buildString
    }
}
