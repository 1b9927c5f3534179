/*
 * Builds SQL for an SAP Business One company and runs it through SAPbobsCOM recordsets, turning
 * the results into an XML string, an XElement, a DataTable or a single value. Every query helper
 * passes the SQL through CaseSensitive, logs it and runs it on a recordset taken from _oCompany.
 * The pick-list, purchase-order and user-field helpers build on those results. Other helpers write
 * object properties to an XmlWriter, work out a sales-order ship-date window, and set kit
 * attributes on request nodes. FixCommisssion fills in missing commission percentages; it must
 * read the company commission settings first, because those flags decide which customer, employee
 * or item lookup follows.
 */
namespace Obdalia.Int.Platform.BSPSAPB1
{
    using Obdalia.Int.Platform.BSPPlugin;
    using System.Collections.Generic;
    using System.Xml;
    using System.Data;
    using SAPbobsCOM;
    using System;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Xml.Linq;
    using System.IO;

    public partial class BSPSAPB1:BSPBasePlugin 
    {

        #region SQL_Handler

        /// <summary>
        /// Appends every user-defined field (column name starting with "U_") of tableName to
        /// sqlUDFBuilder as ", [table].[column]", ready to add to a SELECT list. Large text columns
        /// are converted so they can be read as ordinary strings. If the catalog query returns no
        /// rows, nothing is appended.
        /// </summary>
        private void AddandConvertUDF(string tableName, StringBuilder sqlUDFBuilder)
        {
            
            // The escape '\' makes the underscore literal, since '_' is a LIKE wildcard, so only
            // names that really start with "U_" match. On SQL Server, systypes lists sysname under
            // the same xtype as nvarchar, so without the sysname filter each nvarchar column would
            // come back twice.
            var sql = IsHanaDB() ?string.Format("SELECT DATA_TYPE_NAME, COLUMN_NAME\r\n                                FROM TABLE_COLUMNS \r\n                                WHERE SCHEMA_NAME =CURRENT_SCHEMA \r\n                                  AND TABLE_NAME = '{0}'\r\n                                  AND COLUMN_NAME LIKE 'U\\_%' escape '\\';\r\n                                ",EscapeCharacter(tableName))
                                 :string.Format("select t.name as type,c.name as col from sysobjects o,syscolumns c,systypes t\r\n                                    where o.id=c.id and c.xtype=t.xtype\r\n                                    and o.name = '{0}' and c.name  like 'U\\_%' escape '\\'\r\n                                    and t.name != 'sysname'",EscapeCharacter(tableName));



            // These names must match the XML the recordset produces on each database. tb is the
            // element under BOM/BO that ExcuteGetXElement returns, and col and UDFtype are the
            // child elements read in each row.
            string tb = IsHanaDB() ? "TABLE_COLUMNS": "sysobjects";
            string col = IsHanaDB() ? "COLUMN_NAME" : "col";
            string UDFtype = IsHanaDB() ? "DATA_TYPE_NAME" : "type";

            // Returns null when the table has no matching columns, which skips the loop below.
            XElement doctb = ExcuteGetXElement(sql, tb, "AddandConvertUDF");

            if (doctb != null)
            {
                foreach (XElement element in doctb.Elements("row"))
                {

                    //Just ignore UDF tables for generic method.
                    if (element.Element(UDFtype).Value.StartsWith("U_BOY")) //IT's a UDT.
                        continue;
                    // ntext (SQL Server) and NCLOB (HANA) are the large text types. For example,
                    // an ntext column U_Note on ORDR becomes ", cast( [ORDR].[U_Note] as
                    // nvarchar(4000) ) as [U_Note] ", which keeps the column name through its
                    // alias but cuts the text at 4000 characters.
                    if (!element.Element(UDFtype).Value.Equals("ntext") && !element.Element(UDFtype).Value.Equals("NCLOB"))
                        sqlUDFBuilder.Append(", [" + tableName + "].[" + element.Element(col).Value + "]");
                    else
                    {
                        if (IsHanaDB())
                        {
                            // HANA uses TO_NVARCHAR where SQL Server uses a cast, and both keep
                            // the original column name as the alias.
                            sqlUDFBuilder.Append(",  TO_NVARCHAR( [" + tableName + "].[" + element.Element(col).Value + "]) AS [" + element.Element(col).Value + "] ");
                        }
                        else
                            sqlUDFBuilder.Append(",  cast( [" + tableName + "].[" + element.Element(col).Value + "] as nvarchar(4000) ) as [" + element.Element(col).Value + "] ");
                    }

                }
            }
        }
       
        /// <summary>
        /// Get Detail Information from the input parameter
        /// </summary>
        /// <param name="lstPickId"></param>
        /// <returns></returns>
        private List<PickTicket> GetDocFromPickTicket(List<string> lstPickId)
        {
            // Returns one PickTicket per pick list and 3PL value, holding the sales-order entries
            // that belong together. Results come back in the order of lstPickId.
            string sMethodName = "GetDocFromPickTicket()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);

            // Pick-list lines (PKL1) are joined to their sales orders (ORDR) for U_TRC_3PL and to
            // the pick-list header (OPKL) for its status. The IN clause limits the rows to the
            // requested pick lists.
            string sSql = string.Format("SELECT DISTINCT [OrderEntry],[ORDR].[U_TRC_3PL],[PKL1].[AbsEntry],[OPKL].[Status] FROM [PKL1] LEFT JOIN [ORDR] ON [ORDR].[DocEntry] = [PKL1].[OrderEntry] INNER JOIN [OPKL] ON [OPKL].[AbsEntry] = [PKL1].[AbsEntry] ") + BuildInClause(SQL_WHERE, "[PKL1].[AbsEntry]", lstPickId);

            // The appended AND needs the WHERE from BuildInClause before it. Closed lines are
            // dropped while the pick list is still open, but every line is kept once the whole
            // list is closed. Ordering by U_TRC_3PL puts equal values next to each other, which
            // the grouping loop below relies on.
            sSql += "AND (([PKL1].[PickStatus] <> 'C' AND [OPKL].[Status] <>'C') OR [OPKL].[Status] ='C') ORDER BY [U_TRC_3PL]";
            List<PickTicket> lstPickTicket = new List<PickTicket>();
            // All values come back as strings because the DataTable is inferred from XML, which is
            // why Field<string> is used even for entry numbers.
            DataTable dt = ExcuteDataTable(sSql, sMethodName);
            foreach (var pId in lstPickId)
            {
                // Matching is a string comparison, so pick ids must be spelled exactly as they
                // appear in the XML result.
                var docIds = from doc in dt.AsEnumerable() where doc.Field<string>(SQL_FIELD_PICKTICKET) == pId select doc;
                string las = string.Empty;
                string status = string.Empty;
                List<string> OrderEntry = new List<string>();
                foreach (var d in docIds)
                {
                    // A new group starts only when the 3PL value changes from a non-empty one. For
                    // rows (O1,A),(O2,A),(O3,B), the tickets are (A,[O1,O2]) and then (B,[O3]).
                    // Rows with an empty value before the first non-empty one merge into the group
                    // that follows.
                    if (!string.IsNullOrEmpty(las) && las != d.Field<string>(BSP_FIELD_U_TRC_3PL))
                    {
                        lstPickTicket.Add(new PickTicket(pId, las, status, OrderEntry));
                        OrderEntry = new List<string>();
                    }
                    OrderEntry.Add(d.Field<string>("OrderEntry"));
                    las = d.Field<string>(BSP_FIELD_U_TRC_3PL);
                    // Status is taken from the last row of each group.
                    status = d.Field<string>(RESPONSE_STATUS_ATTRIBUTE);
                }
                // Runs even when no row matched, which adds a ticket with empty 3PL and status and
                // an empty order list.
                lstPickTicket.Add(new PickTicket(pId, las, status, OrderEntry));
            }
            return lstPickTicket;
        }
        /// <summary>
        /// Get the trasfernum and pno from the input parameter
        /// </summary>
        /// <param name="lstPickId"></param>
        /// <returns></returns>
        private List<PickTicket> GetInventoryTransferFromPickTicket(List<string> lstPickId)
        {
            // Works the same way as GetDocFromPickTicket, but for inventory transfer requests
            // (OWTQ), with no line-status filter and no grouping. Each pick id always gives
            // exactly one PickTicket.
            string sMethodName = "GetInventoryTransferFromPickTicket()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);

            string sSql = string.Format("SELECT DISTINCT [OrderEntry],[OWTQ].[U_TRC_3PL],[PKL1].[AbsEntry],[OPKL].[Status] FROM [PKL1] LEFT JOIN [OWTQ] ON [OWTQ].[DocEntry] = [PKL1].[OrderEntry] INNER JOIN [OPKL] ON [OPKL].[AbsEntry] = [PKL1].[AbsEntry] ") + BuildInClause(SQL_WHERE, "[PKL1].[AbsEntry]", lstPickId);

            // The ORDER BY makes the last row, which supplies pno and status below, the one with
            // the highest U_TRC_3PL.
            sSql += " ORDER BY [U_TRC_3PL]";
            List<PickTicket> lstPickTicket = new List<PickTicket>();
            DataTable dt = ExcuteDataTable(sSql, sMethodName);
            foreach (var pId in lstPickId)
            {
                var docIds = from doc in dt.AsEnumerable() where doc.Field<string>(SQL_FIELD_PICKTICKET) == pId select doc;
                string pno = string.Empty;
                string status = string.Empty;
                List<string> OrderEntry = new List<string>();
                // Every matching row adds its entry to the list, while pno and status are
                // overwritten each time. For rows (O1,A),(O2,B), the ticket is (B,[O1,O2]) with
                // O2's status.
                foreach (var d in docIds)
                {


                    OrderEntry.Add(d.Field<string>("OrderEntry"));
                    pno = d.Field<string>(BSP_FIELD_U_TRC_3PL);
                    status = d.Field<string>(RESPONSE_STATUS_ATTRIBUTE);
                }
                // A pick id with no rows still gets a ticket with empty pno and status and an
                // empty list.
                lstPickTicket.Add(new PickTicket(pId, pno, status, OrderEntry));
            }
            return lstPickTicket;
        }

        /// <summary>
        /// Returns the distinct VisOrder values, as strings, of the purchase order with the given
        /// DocEntry. The list is empty when the order has no lines.
        /// </summary>
        private List<string> GetPOLineNums(string sDocEntry)
        {
            string sMethodName = "GetDocFromPickTicket()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);

            int iDocEntry;
            // Text that is not a number leaves iDocEntry at 0, so the query then asks for DocEntry
            // 0. Formatting an int also keeps the statement free of quotes from the input.
            int.TryParse(sDocEntry, out iDocEntry);
            string sSql = string.Format("SELECT DISTINCT [VisOrder] FROM [POR1] WHERE [DocEntry] = {0}", iDocEntry);

            var lineNums = from lineNum in ExcuteDataTable(sSql, sMethodName).AsEnumerable() select lineNum.Field<string>("VisOrder");
            return lineNums.ToList();
        }

        #endregion

        #region Excute Data Method
        /// <summary>
        /// When escape or'后'questation marks sql will be error. Skip the escape.
        /// </summary>
        /// <param name="sValue"></param>
        /// <returns></returns>
        private string EscapeCharacter(string sValue)
        {
            // Null input gives null; any other value has each single quote doubled, so O'Brien
            // becomes O''Brien and can sit inside a '...' SQL literal.
            string sReturn = null;

            if (sValue != null)
            {
                //Replace any lone single-quote characters with a pair to escape them.
                sReturn = sValue.Replace("'", "''");
            }

            return sReturn;
        }

        /// <summary>
        /// SQL Escape Character for like string.
        /// The Char after \ can be allow 
        /// </summary>
        /// <param name="sValue"></param>
        /// <returns></returns>
        private string EscapeCharacterForLike(string sValue)
        {
            // Prefixes every character with a backslash so that, with escape '\', the LIKE treats
            // each one literally. Then single quotes are doubled for the literal. For example,
            // "a_b" becomes "\a\_\b". Input must not be null.
            char[] cArray = sValue.ToCharArray();
            string sNewValue = string.Empty;
            for (int i = 0; i < cArray.Count(); i++)
            {
                sNewValue += "\\" + cArray[i];
            }
            sNewValue = sNewValue.Replace("'", "''");
            sNewValue = sNewValue.Replace("\"", "\"");
            return sNewValue;
        }
        /// <summary>
        /// Writes &lt;sName&gt;sValue&lt;/sName&gt;; the writer escapes the text, and an empty
        /// value gives an empty element.
        /// </summary>
        private void WriteXmlElement(XmlWriter xmlWriter, string sName, string sValue)
        {
            xmlWriter.WriteStartElement(sName);
            xmlWriter.WriteString(sValue);
            xmlWriter.WriteEndElement();
        }

        private void WriteXmlElementCheckEmpty(XmlWriter xmlWriter, string sName, string sValue)
        {
            // Writes the trimmed value only when something is left after trimming, so
            // whitespace-only values produce no element.
            if (!string.IsNullOrEmpty(sValue.Trim()))
            {
                WriteXmlElement(xmlWriter, sName, sValue.Trim());
            }

        }
        /// <summary>
        /// Returns the inner text of the first child element of xmlRoot named sElement. When that
        /// element is missing, sDefault is returned, and a null sDefault makes the element
        /// mandatory by throwing. An empty-string default counts as given.
        /// </summary>
        private string GetElementValue(XmlNode xmlRoot, string sElement, string sDefault)
        {
            XmlNode xmlNode = xmlRoot[sElement];
            if (xmlNode == null)
            {
                if (sDefault != null)
                {
                    return sDefault;

                }
                else
                {
                    throw new Exception(string.Format("Element {0} does not exist.", sElement));
                }
            }

            return xmlNode.InnerText;
        }

        /// <summary>
        /// Writes each entry of the lot's property dictionary as an element, in dictionary order.
        /// The same filtering and empty-value rules as CreateXmlFromObject apply. A null lot or an
        /// empty dictionary writes nothing.
        /// </summary>
        internal void CreateXmlFromLot(Lot t, XmlWriter xmlWriter, List<string> LineNodeNames = null, bool bWriteNodeIfNull = true)
        {
            if (t == null)
            {
                return;
            }

            Dictionary<string, object> dicProperties = t.GetProperties();
            if (dicProperties.Count() == 0) return;
            int index = -1;
            foreach (var prop in dicProperties)
            {
                string name = prop.Key;
                //If LineNodeNames != null, only write specified element.
                //If no matched line node in LineNodeNames, don't write it.
                //Otherwise, write all properties
                if (LineNodeNames != null)
                {
                    // The match ignores case, and the element is then named with the spelling from
                    // LineNodeNames. For example, list ["ItemCode"] with property "ITEMCODE"
                    // writes <ItemCode>.
                    index = LineNodeNames.FindIndex(x => x.ToUpper().Equals(name.ToUpper()));
                    if (index < 0)
                        continue;
                }


                object value = prop.Value;
                //If bWriteNodeIfNull = true, all element will be write even if it's empty.
                //Otherwise, only non-empty element will be write
                if (bWriteNodeIfNull)
                {
                    WriteXmlElement(xmlWriter, LineNodeNames == null ? name : LineNodeNames[index], value.ToString().Trim());
                }
                else
                {
                    WriteXmlElementCheckEmpty(xmlWriter, LineNodeNames == null ? name : LineNodeNames[index], value.ToString().Trim());
                }

            }
        }


        /// <summary>
        /// Flat typed class object member into an xml element so the parameters can easily lines up for a stored procedure
        /// or SQL statement
        /// </summary>
        /// <typeparam name="T">Class type of any class. Output xml filter by member type (IsValueType). </typeparam>
        /// <param name="t">Class object to be output to xml string</param>
        /// <param name="xmlWriter">Xml writer stream</param>
        public  void CreateXmlFromObject<T>(T t, XmlWriter xmlWriter, List<string> LineNodeNames = null, bool bWriteNodeIfNull = true)
        {
            if (t == null)
            {
                return;
            }


            // Reflection does not promise any property order, so element order follows whatever
            // GetProperties returns, not the order of LineNodeNames.
            var propertyInfos = t.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            if (propertyInfos.Length == 0) return;
            int index = -1;
            foreach (PropertyInfo p in propertyInfos)
            {
                //Get name;
                string name = p.Name;
                //If LineNodeNames != null, only write specified element.
                //If no matched line node in LineNodeNames, don't write it.
                //Otherwise, write all properties
                if (LineNodeNames != null)
                {
                    // Matching ignores case, and the written element takes its name from the list
                    // entry at the found index.
                    index = LineNodeNames.FindIndex(x => x.ToUpper().Equals(name.ToUpper()));
                    if (index < 0)
                        continue;
                }
                //Get value
                object value = p.GetValue(t, null);
                //If Value type, output as xml element <name>value</name>
                if (p.PropertyType.IsValueType || p.PropertyType.Name.StartsWith("String"))
                {
                    if (bWriteNodeIfNull)
                    {
                        // Convert.ToString turns a null string into "", so null properties give
                        // empty elements here and no element in the other branch.
                        WriteXmlElement(xmlWriter, LineNodeNames == null ? name : LineNodeNames[index], Convert.ToString(value).Trim());
                    }
                    else
                    {
                        WriteXmlElementCheckEmpty(xmlWriter, LineNodeNames == null ? name : LineNodeNames[index], Convert.ToString(value).Trim());
                    }

                }
            }
        }


        /// <summary>
        /// Runs sSql on the caller's recordset and returns true when it has at least one row,
        /// leaving it positioned for the caller to read. The caller keeps ownership of recordSet.
        /// Errors are logged and rethrown.
        /// </summary>
        private bool ExecuteRecordset(ref Recordset recordSet, string sSql, string sMethodName)
        {
            sSql = CaseSensitive(sSql);
            LogTrace(string.Format(REQUEST_STRING, sMethodName, sSql));
            bool executed = false;
            Recordset recordSet2 = (Recordset)_oCompany.GetBusinessObject(BoObjectTypes.BoRecordset);

            try
            {
                recordSet.DoQuery(sSql);
                if (!recordSet.EoF)
                    executed = true;
            }
            catch (Exception ex)
            {
                LogException(ex);
                releaseCOMObj(recordSet2);
                throw ex;
            }
            recordSet2 = null;
            return executed;
        }
        /// <summary>
        /// Loads the recordset XML into a DataSet and returns its "row" table, one DataRow per
        /// record. Without a schema, every column is inferred as string. No rows gives a new
        /// DataTable with no columns, so callers that only enumerate rows still work.
        /// </summary>
        private DataTable ExcuteDataTable(string sSql, string sMethodName)
        {
            string result = ExcuteGetXmlString(sSql, sMethodName);
            if (!string.IsNullOrEmpty(result))
            {
                XmlReader valxmlReader = XmlReader.Create(new StringReader(result));
                DataSet ds = new DataSet();
                ds.ReadXml(valxmlReader);
                return ds.Tables["row"];
            }
            return new DataTable();
        }

        /// <summary>
        /// Parses the recordset XML and returns the BOM/BO child named sElementName, whose "row"
        /// children are the records. It returns null when the query has no rows.
        /// </summary>
        private XElement ExcuteGetXElement(string sSql, string sElementName, string sMethodName)
        {
            const string sMETHOD_NAME = "ExcuteGetXElement()";
            LogMethodStarted(_sCLASS_NAME, sMETHOD_NAME);

            string result = ExcuteGetXmlString(sSql, sMethodName);

            if (!string.IsNullOrEmpty(result))
            {
                XmlReader xmlRedader = XmlReader.Create(new StringReader(result));
                XDocument xdoc = XDocument.Load(xmlRedader);
                LogMethodEnded(_sCLASS_NAME, sMETHOD_NAME);

                return xdoc.Element("BOM").Element("BO").Element(sElementName);
            }
            LogMethodEnded(_sCLASS_NAME, sMETHOD_NAME);
            return null;
        }

        

        /// <summary>
        /// Works like ExcuteGetXElement but also returns the number of records, which is 0 when the
        /// result is empty.
        /// </summary>
        private XElement ExecuteGetXElement(string sSql, string sElementName, string sMethodName, out int iRecordCount)
        {
            iRecordCount = 0;
            const string sMETHOD_NAME = "ExcuteGetXElement()";
            LogMethodStarted(_sCLASS_NAME, sMETHOD_NAME);

            string result = ExcuteGetXmlString(sSql, sMethodName, out iRecordCount);

            if (!string.IsNullOrEmpty(result))
            {
                XmlReader xmlRedader = XmlReader.Create(new StringReader(result));
                XDocument xdoc = XDocument.Load(xmlRedader);
                LogMethodEnded(_sCLASS_NAME, sMETHOD_NAME);
                return xdoc.Element("BOM").Element("BO").Element(sElementName);
            }
            LogMethodEnded(_sCLASS_NAME, sMETHOD_NAME);
            return null;
        }

        /// <summary>
        /// Returns the first column of the first row as text, or null when there are no rows. The
        /// finally block releases the recordset on every path, including after return or throw.
        /// </summary>
        private string ExcuteGetValue(string sSql, string sMethodName)
        {
            sSql = CaseSensitive(sSql);
            LogTrace(string.Format(EXCUTE_SQL_STRING, sMethodName, sSql));
            Recordset recordSet = (Recordset)_oCompany.GetBusinessObject(BoObjectTypes.BoRecordset);

            try
            {
                recordSet.DoQuery(sSql);
                if (!recordSet.EoF)
                    return recordSet.Fields.Item(0).Value.ToString();
                else
                    return null;

            }
            catch (Exception ex)
            {
                LogException(ex);
                throw ex;
            }
            finally
            {
                releaseCOMObj(recordSet);
            }
        }

        /// <summary>
        /// Returns the whole result as GetAsXML text, or null when there are no rows; callers test
        /// for this with IsNullOrEmpty. The recordset is released in the finally block on every
        /// path.
        /// </summary>
        private string ExcuteGetXmlString(string sSql, string sMethodName)
        {
            sSql = CaseSensitive(sSql);
            LogTrace(string.Format(EXCUTE_SQL_STRING, sMethodName, sSql));
            Recordset recordSet = (Recordset)_oCompany.GetBusinessObject(BoObjectTypes.BoRecordset);

            try
            {
                recordSet.DoQuery(sSql);
                if (!recordSet.EoF)
                    return recordSet.GetAsXML();
                else
                    return null;
            }
            catch (Exception ex)
            {
                LogException(ex);
                throw ex;
            }
            finally
            {
                releaseCOMObj(recordSet);
            }
        }
        private string ExcuteGetXmlString(string sSql, string sMethodName, out int iRecordCount)
        {
            iRecordCount = 0;
            sSql = CaseSensitive(sSql);
            LogTrace(string.Format(EXCUTE_SQL_STRING, sMethodName, sSql));
            Recordset recordSet = (Recordset)_oCompany.GetBusinessObject(BoObjectTypes.BoRecordset);

            try
            {
                recordSet.DoQuery(sSql);
                if (!recordSet.EoF)
                {
                    // The count is read before the XML is built and stays 0 on the no-rows path.
                    iRecordCount = recordSet.RecordCount;
                    return recordSet.GetAsXML();
                }
                else
                    return null;
            }
            catch (Exception ex)
            {
                LogException(ex);
                throw ex;
            }
            finally
            {
                releaseCOMObj(recordSet);
            }
        }
        #endregion

        #region  Set Operation Header values
        /// <summary>
        /// Turns the configured range number and interval into a ship-date window set symmetrically
        /// around today. For example, number 3 with weeks gives today minus 21 days to today plus
        /// 21 days. A number that is 0 or not numeric, or an interval that matches no case, leaves
        /// the filter flag at not-used and both dates empty.
        /// </summary>
        private void CalculateSOFilterRange(out string sSaleOrderFilter, out string sSOReqShipDateStart, out string sSOReqShipDateEnd)
        {
            int iIntervalNumber = 0;
            sSaleOrderFilter = TRANSACTION_SEARCH_PERIOD_NOT_USESEARCHPRIOD;
            sSOReqShipDateStart = string.Empty;
            sSOReqShipDateEnd = string.Empty;

            int.TryParse(_sSOFilterRangeNumber, out iIntervalNumber);
            if (iIntervalNumber != 0)
            {
                string sTimeInterval = _sSOFilterRangeInterval;
                switch (sTimeInterval)
                {
                    case TRANSACTION_SEARCH_PERIOD_INTERVAL_DAYS:
                        sSaleOrderFilter = TRANSACTION_SEARCH_PERIOD_USESEARCHPRIOD;

                        // ToShortDateString follows the current culture, so the date text depends
                        // on the machine's settings. A negative number swaps the start and end.
                        sSOReqShipDateStart = DateTime.Now.Date.AddDays(iIntervalNumber * (-1)).ToShortDateString();
                        sSOReqShipDateEnd = DateTime.Now.Date.AddDays(iIntervalNumber).ToShortDateString();
                        break;

                    case TRANSACTION_SEARCH_PERIOD_INTERVAL_MONTHS:
                        sSaleOrderFilter = TRANSACTION_SEARCH_PERIOD_USESEARCHPRIOD;

                        sSOReqShipDateStart = DateTime.Now.Date.AddMonths(iIntervalNumber * (-1)).ToShortDateString();
                        sSOReqShipDateEnd = DateTime.Now.Date.AddMonths(iIntervalNumber).ToShortDateString();
                        break;
                    case TRANSACTION_SEARCH_PERIOD_INTERVAL_WEEKS:
                        sSaleOrderFilter = TRANSACTION_SEARCH_PERIOD_USESEARCHPRIOD;

                        sSOReqShipDateStart = DateTime.Now.Date.AddDays(iIntervalNumber * (-7)).ToShortDateString();
                        sSOReqShipDateEnd = DateTime.Now.Date.AddDays(iIntervalNumber * 7).ToShortDateString();
                        break;
                    default:
                        break;
                }
            }
            
        }

        #endregion

        #region Auxiliar functions for XML 
        /// <summary>
        /// Sets kit attributes on a request node. treeType is always set, and kitPath and
        /// directFather are always present, set to "" when not given. topFather is added only when
        /// non-empty, and the lot flags are added, as "true", only when set. SetNamedItem replaces
        /// an attribute of the same name.
        /// </summary>
        private void AddKitAtt(XmlNode xmlRequest, string treeType, string kitPath, string topFather, string directFather, Boolean markNoLot, Boolean markIgnoreLot)
        {


            xmlRequest.Attributes.SetNamedItem(CreateAtt(xmlRequest, "treeType", treeType));
            if (!string.IsNullOrEmpty(kitPath)) xmlRequest.Attributes.SetNamedItem(CreateAtt(xmlRequest, CONST_XMLATTR_KITPATH, kitPath));
            else
                xmlRequest.Attributes.SetNamedItem(CreateAtt(xmlRequest, CONST_XMLATTR_KITPATH, ""));
            if (!string.IsNullOrEmpty(topFather)) xmlRequest.Attributes.SetNamedItem(CreateAtt(xmlRequest, CONST_XMLATTR_TOPFATHER, topFather));
            if (!string.IsNullOrEmpty(directFather)) xmlRequest.Attributes.SetNamedItem(CreateAtt(xmlRequest, CONST_XMLATTR_DIRECTFATHER, directFather));
            else
                xmlRequest.Attributes.SetNamedItem(CreateAtt(xmlRequest, CONST_XMLATTR_DIRECTFATHER, ""));
            if (markNoLot) xmlRequest.Attributes.SetNamedItem(CreateAtt(xmlRequest, CONST_XMLATTR_NOLOT, "true"));
            if (markIgnoreLot) xmlRequest.Attributes.SetNamedItem(CreateAtt(xmlRequest, CONST_XMLATTR_IGNORELOT, "true"));

        }

        private void AddBaseEntry(XmlNode xmlRequest, string BaseEntry)
        {
            const string sMETHOD_NAME = "AddBaseEntry()";
            LogMethodStarted(_sCLASS_NAME, sMETHOD_NAME);
            xmlRequest.Attributes.SetNamedItem(CreateAtt(xmlRequest, BSP_FIELD_BASE_ENTRY, BaseEntry));
            LogMethodEnded(_sCLASS_NAME, sMETHOD_NAME);
        }

        /// <summary>
        /// Sets values of existing child elements, so both the kit-path and top-father children
        /// must already be present. The kit path is overwritten only when father is non-empty,
        /// while the top father is always replaced, even with an empty value.
        /// </summary>
        private void AddKitAtt(XElement lineItem, string father, string topFather)
        {
            if (!string.IsNullOrEmpty(father))
                lineItem.Element(CONST_XMLATTR_KITPATH).Value = father;
            lineItem.Element(CONST_XMLATTR_TOPFATHER).Value = topFather;
        }

        /// <summary>
        /// Creates an attribute with no namespace, owned by the request's document but not yet
        /// attached; callers attach it with SetNamedItem.
        /// </summary>
        private XmlNode CreateAtt(XmlNode xmlRequest, string attName, string value)
        {
            XmlNode temp = xmlRequest.OwnerDocument.CreateNode(XmlNodeType.Attribute, attName, null);
            temp.Value = value;
            return temp;
        }


        /// <summary>
        /// Maps a parent item's tree type to its one-letter code. forceChildI overrides this to
        /// "I", and any type not listed gives "N".
        /// </summary>
        private string GetTreeTypeforFather(BoItemTreeTypes type, Boolean forceChildI)
        {
            if (forceChildI) return "I";
            string output;
            switch (type)
            {
                case BoItemTreeTypes.iAssemblyTree:
                    output = "A";
                    break;
                case BoItemTreeTypes.iSalesTree:
                    output = "S";
                    break;
                case BoItemTreeTypes.iProductionTree:
                    output = "P";
                    break;
                case BoItemTreeTypes.iTemplateTree:
                    output = "T";
                    break;
                default:
                    output = "N";
                    break;
            }
            return output;
        }

        /// <summary>
        /// Components of assembly, sales and production trees are "I". A component of a template
        /// tree keeps its own tree letter, so a sales-tree child of a template gives "S". Any other
        /// parent type gives "N".
        /// </summary>
        private string GetTreeTypeforChild(BoItemTreeTypes fType, BoItemTreeTypes cType, Boolean forceChildI)
        {
            if (forceChildI) return "I";
            string output;

            switch (fType)
            {
                case BoItemTreeTypes.iAssemblyTree:
                case BoItemTreeTypes.iSalesTree:
                case BoItemTreeTypes.iProductionTree:
                    output = "I";
                    break;
                case BoItemTreeTypes.iTemplateTree:
                    output = GetTreeTypeforFather(cType, false);
                    break;
                default:
                    output = "N";
                    break;
            }
            return output;
        }
        #endregion


        #region Fix Commision
        /// <summary>
        /// Adds a CommisionPercent element to each document line that lacks one. The source is
        /// chosen in this order: the customer setting, then the employee setting, then the item
        /// setting, with "0.00" when none is enabled.
        /// </summary>
        private void FixCommisssion(XmlNode document)
        {
            const string sMETHOD_NAME = "FixCommisssion()";
            LogMethodStarted(_sCLASS_NAME, sMETHOD_NAME);
            CommissionFix cf = new CommissionFix();

            // Must run first, because the three flags it sets choose the branch below.
            QueryCommisstionSetting(cf);
            //Checking missing commission for Line
            XmlNodeList docLine = (document.SelectNodes("descendant::Line[not(CommisionPercent)] ")); //In Create, there's no "/", otherwise there will be some problem
            //Then we will need to check it is multiple Transfer response or Not.
            XmlNodeList docItem = (document.SelectNodes("descendant::Item[not(CommisionPercent)] "));
            // Lines named Line are used when any lack a percentage; otherwise Item elements are
            // used.
            XmlNodeList docLines = docLine.Count != 0 ? docLine : docItem;

            if (cf.useCustomerComm == true)
            {
                //Get CardCode;
                string CardCode = document.SelectSingleNode("//CardCode").InnerText;
                QueryCustomerCommPect(cf, CardCode);
                foreach (XmlNode line in docLines)
                {
                    XmlNode newNode = line.OwnerDocument.CreateElement("CommisionPercent");
                    newNode.InnerText = cf.CustomerCommPect.ToString();
                    line.AppendChild(newNode);
                }
            }
            else if (cf.useEmployeeComm == true)
            { 
                //It must be take the SlpCode
                //For PurchaseOrder, just take customer commission pect to replace the Employee Commission
                if (document.SelectSingleNode("//SLPCode") == null)
                {
                    // Without an SLPCode, the customer query still sets EmployeeCommPect from the
                    // sales employee assigned to that customer, through the OSLP join.
                    string CardCode = document.SelectSingleNode("//CardCode").InnerText;
                    QueryCustomerCommPect(cf, CardCode);
                }
                else
                {
                    // The SLPCode text is matched against the employee's name (SlpName), not a
                    // numeric code.
                    string EmployeeName = document.SelectSingleNode("//SLPCode").InnerText;
                    QueryEmployeeCommPect(cf, EmployeeName);
                }

                foreach (XmlNode line in docLines)
                {
                    XmlNode newNode = line.OwnerDocument.CreateElement("CommisionPercent");
                    newNode.InnerText = cf.EmployeeCommPect.ToString();
                    line.AppendChild(newNode);
                }
            }
            else if (cf.useItemComm == true)
            {//SO/DO convert from AR/AP Invoice was handle
                //Add an ItemCode List (DataTable)
                List<string> ItemCodeList = new List<string>();
                foreach (XmlNode line in docLines)
                {
                    // Each line must have an item-code child, or this throws.
                    ItemCodeList.Add(line.SelectSingleNode(BSP_FIELD_ITEM_CODE).InnerText);
                }
                // The loop below reads cf.ItemCommPectDic, keyed by item code.
                QueryItemCommPect(cf, ItemCodeList);
                //Then the Dictionary will contain all the value we need.
                foreach (XmlNode line in docLines)
                {
                    XmlNode newNode = line.OwnerDocument.CreateElement("CommisionPercent");
                    // A line whose item code has no entry gets no CommisionPercent element at all.
                    if (cf.ItemCommPectDic.ContainsKey(line.SelectSingleNode(BSP_FIELD_ITEM_CODE).InnerText))
                    {
                        newNode.InnerText = (cf.ItemCommPectDic[line.SelectSingleNode(BSP_FIELD_ITEM_CODE).InnerText]).ToString();

                        line.AppendChild(newNode);
                    }
                }

            }
            else
            {
                foreach (XmlNode line in docLines)
                {
                    XmlNode newNode = line.OwnerDocument.CreateElement("CommisionPercent");
                    newNode.InnerText = "0.00";
                    line.AppendChild(newNode);
                }
            }

            LogMethodEnded(_sCLASS_NAME, sMETHOD_NAME);

        }
        /// <summary>
        /// Reads the company-wide Y/N flags for customer, employee and item commission into cf.
        /// When the query returns no row, the flags keep whatever values CommissionFix starts with.
        /// </summary>
        private void QueryCommisstionSetting(CommissionFix cf)
        {
            #region Query Information
            string sMETHOD_NAME = "QueryCommisstionSetting";
            string sSql = "select top 1 [CrdCommUse],[SlpCommUse],[ItmCommUse] from [OADM]";

            Recordset recordSet = (Recordset)_oCompany.GetBusinessObject(BoObjectTypes.BoRecordset);

            if (ExecuteRecordset(ref recordSet, sSql, sMETHOD_NAME))
            {
                recordSet.MoveFirst();
                while (!recordSet.EoF)
                {

                    // "Y"/"N" become "True"/"False" so Convert.ToBoolean can parse them; any other
                    // text would throw.
                    cf.useCustomerComm = Convert.ToBoolean(recordSet.Fields.Item(0).Value.ToString().Replace("Y", "True").Replace("N", "False"));
                    cf.useEmployeeComm = Convert.ToBoolean(recordSet.Fields.Item(1).Value.ToString().Replace("Y", "True").Replace("N", "False"));
                    cf.useItemComm = Convert.ToBoolean(recordSet.Fields.Item(2).Value.ToString().Replace("Y", "True").Replace("N", "False"));


                    recordSet.MoveNext();
                }


            }
            recordSet = null;
            #endregion Query
        }

        /// <summary>
        /// Sets both the customer's commission and the commission of the customer's sales employee.
        /// A missing customer leaves both values unchanged. The values are cast straight to double,
        /// so the fields must come back as doubles.
        /// </summary>
        private void QueryCustomerCommPect(CommissionFix cf, string CustomerCode)
        {
            #region Query Information
            string sMETHOD_NAME = "QueryCustomerCommPect";

            Recordset recordSet = (Recordset)_oCompany.GetBusinessObject(BoObjectTypes.BoRecordset);

            string sSql = @"select [OCRD].[Commission] as [CustomerCommissionPect]
                                    ,[OSLP].[Commission] as [D_EmployeeCommissionPect]
                                     from [OCRD]
                                    left join [OSLP]
                                    on [OCRD].[SlpCode] = [OSLP].[SlpCode]
                                    where [CardCode] = '{0}'";

            if (ExecuteRecordset(ref recordSet, string.Format(sSql, CheckNameforSQL(CustomerCode,"")), sMETHOD_NAME))
            {
                recordSet.MoveFirst();
                while (!recordSet.EoF)
                {

                    cf.CustomerCommPect = (double)recordSet.Fields.Item(0).Value;
                    cf.EmployeeCommPect = (double)recordSet.Fields.Item(1).Value;
                    recordSet.MoveNext();
                }

            }
            recordSet = null;
            #endregion Query
        }

        /// <summary>
        /// Sets EmployeeCommPect from the sales employee with the given name. A name with no match
        /// leaves the value unchanged, and if several match, the last row wins.
        /// </summary>
        private void QueryEmployeeCommPect(CommissionFix cf, string EmployeeName)
        {
            #region Query Information
            string sMETHOD_NAME = "QueryCustomerCommPect";

            Recordset recordSet = (Recordset)_oCompany.GetBusinessObject(BoObjectTypes.BoRecordset);

            string sSql = @"select [Commission] from [OSLP] where [SlpName] = '{0}'";

            if (ExecuteRecordset(ref recordSet, string.Format(sSql, CheckNameforSQL(EmployeeName,"")), sMETHOD_NAME))
            {
                recordSet.MoveFirst();
                while (!recordSet.EoF)
                {

                    cf.EmployeeCommPect = (double)recordSet.Fields.Item(0).Value;
                    recordSet.MoveNext();
                }

            }
            recordSet = null;
            #endregion Query
        }
        #endregion


    }
}
