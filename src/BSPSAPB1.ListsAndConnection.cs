/*
 * Handles the plugin's address, item, partner and transaction list requests, and opens the SAP
 * Business One DI API connection for the partial BSPSAPB1 class. The three simple list methods
 * pass the request, the shared response status list and a writer delegate to
 * WriteFrameworkResponseXml. The transaction list first resets its transaction fields, copies the
 * request's Parameters into instance fields and then picks a writer by processing mode. Those
 * instance fields are shared state, so ReadRequestParams must run before a writer reads them. The
 * connection code creates or reuses one Company object in _oCompany, logging in either with stored
 * credentials or through a running UI API session, and the version helpers read from that object.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using SAPbobsCOM;
using Obdalia.Int.Platform.BSPPlugin;
using Obdalia.Pub.Utils;

namespace Obdalia.Int.Platform.BSPSAPB1
{
    public partial class BSPSAPB1 : BSPBasePlugin
    {
        /// <summary>
        /// Recursively copies an XElement tree into the writer as start and end elements, writing
        /// element names and text only; attributes are not copied. A child with no elements becomes
        /// a simple element. A child whose only element is itself a leaf is also flattened, using
        /// the outer name and the concatenated descendant text, so
        /// &lt;A&gt;&lt;B&gt;x&lt;/B&gt;&lt;/A&gt; is written as &lt;A&gt;x&lt;/A&gt;. Any deeper
        /// or wider child is handled by recursion.
        /// </summary>
        private void ProccessChildNode(XmlTextWriter xmlWriter, XElement ChildElement)
        {
            xmlWriter.WriteStartElement(ChildElement.Name.ToString());
            foreach (XElement childElem in ChildElement.Elements())
            {
                // Count() walks the child sequence on each test, and the else-if may walk it again
                // up to three times per element, so these checks cost time proportional to the
                // number of children.
                if (childElem.Elements().Count() == 0)
                {
                    xmlWriter.WriteElementString(childElem.Name.ToString(), childElem.Value);
                }
                else if (childElem.Elements().Count() == 1 && !childElem.Elements().FirstOrDefault().HasElements)
                {
                    // Value here is the inner element's text, so the inner element's tag name is
                    // dropped from the output.
                    xmlWriter.WriteElementString(childElem.Name.ToString(), childElem.Value);
                }
                else
                {
                    // Reached when a child has two or more elements, or one element that has
                    // children of its own; the recursion opens and closes its own element.
                    ProccessChildNode(xmlWriter, childElem);
                }
            }
            xmlWriter.WriteEndElement();
        }
        
        /// <summary>
        /// Address, item and partner lists share one pattern: the writer delegate builds the body,
        /// and _ResponseStatusList gathers per-record statuses for the framework response. On an
        /// exception the error is logged and rethrown, so LogMethodEnded runs only on success.
        /// </summary>
        public override XmlNode GetAddressList( XmlNode xmlRequest )
        {
            string sMethodName = "GetAddressList()";
            this.LogMethodStarted(_sCLASS_NAME, sMethodName);

            XmlNode retXmlElem;

            try
            {
                // The Xml attribute string tells WriteFrameworkResponseXml how to label the
                // response payload, and WriteAddress produces the address records.
                retXmlElem = this.WriteFrameworkResponseXml(xmlRequest, XmlAttributeString.Xml.ToString(),
                    _ResponseStatusList, this.WriteAddress);
            }
            catch (Exception exc)
            {
                this.LogException(exc);
                throw exc;
            }
            this.LogMethodEnded(_sCLASS_NAME, sMethodName);
            return retXmlElem;
        }

        /// <summary>
        /// Same flow as GetAddressList, with WriteItem as the writer.
        /// </summary>
        public override XmlNode GetItemList(XmlNode xmlRequest)
        {
            string sMethodName = "GetItemList()";
            this.LogMethodStarted(_sCLASS_NAME, sMethodName);

            XmlNode retXmlElem;

            try
            {
                retXmlElem = this.WriteFrameworkResponseXml(xmlRequest, XmlAttributeString.Xml.ToString(),
                    _ResponseStatusList, this.WriteItem);
            }
            catch (Exception exc)
            {
                this.LogException(exc);
                throw exc;
            }
            this.LogMethodEnded(_sCLASS_NAME, sMethodName);
            return retXmlElem;
        }

        /// <summary>
        /// Same flow as GetAddressList, with WritePartner as the writer.
        /// </summary>
        public override XmlNode GetPartnerList( XmlNode xmlRequest )
        {
            string sMethodName = "GetPartnerList()";
            this.LogMethodStarted(_sCLASS_NAME, sMethodName);

            XmlNode retXmlElem;

            try
            {
                retXmlElem = this.WriteFrameworkResponseXml(xmlRequest, XmlAttributeString.Xml.ToString(),
                    _ResponseStatusList, this.WritePartner);
            }
            catch (Exception exc)
            {
                this.LogException(exc);
                throw exc;
            }
            this.LogMethodEnded(_sCLASS_NAME, sMethodName);
            return retXmlElem;
        }

        /// <summary>
        /// Unlike the other list methods, this one resets only the transaction fields and then
        /// reads the request parameters itself before writing, so the writer sees this request's
        /// document filters. Name search and other fields not reset here keep their earlier values
        /// unless this request sets them.
        /// </summary>
        public override XmlNode GetTransactionList( XmlNode xmlRequest )
        {
            string sMethodName = "GetTransactionList()";
            this.LogMethodStarted(_sCLASS_NAME, sMethodName);

            // initialize local variables
            InitializeTransactionVars();
            // fetch parameters
            ReadRequestParams(xmlRequest);

            // Stays null when ProcessingMode matches neither switch branch, and null is then
            // returned to the caller.
            XmlNode retXmlElem = null;
            //ProcessingMode variable is used to know the condition of fetching the process orders.
            ProcessingMode = base.GetProcessingMode(xmlRequest);
            
            try
            {
                // Production and Test share the transaction writer. InventoryReport uses a
                // separate writer. Both send the Native attribute string instead of Xml.
                switch (ProcessingMode)
                {
                    case ImportProcessingMode.Production:
                    case ImportProcessingMode.Test:
                    retXmlElem =  this.WriteFrameworkResponseXml(xmlRequest, XmlAttributeString.Native.ToString(),
                    _ResponseStatusList, this.WriteTransaction);
                        break;
                    case ImportProcessingMode.InventoryReport:
                        retXmlElem =  this.WriteFrameworkResponseXml(xmlRequest, XmlAttributeString.Native.ToString(),
                    _ResponseStatusList, this.WriteInventoryReport);
                        break;
                }
            }
            catch (Exception exc)
            {
                this.LogException(exc);
                throw exc;
            }
            this.LogMethodEnded(_sCLASS_NAME, sMethodName);

            return retXmlElem;
        }

        /// <summary>
        /// Checks only the server, company, primary user name and primary password. The database
        /// user and password and the secondary login are not checked, so an empty value there is
        /// left for the connection attempt itself to reject.
        /// </summary>
        private void CheckSAPConCredentials()
        {
            if (String.IsNullOrEmpty(_sDatabaseServer))
            {
                // The inserted word tells the user which group of integration settings is empty:
                // "SQL Server" when the database server is missing.
                throw new Exception(String.Format(MSG_SAP_INTEGRATION_SETTING_ENPTY, "SQL Server"));
            }
            if (String.IsNullOrEmpty(_sCompanyCode) || String.IsNullOrEmpty(_sUsername) || String.IsNullOrEmpty(_sPassword))
            {
                // Any one of company code, user name or password being empty gives this single
                // "SAP Database" message, without saying which field is missing.
                throw new Exception(String.Format(MSG_SAP_INTEGRATION_SETTING_ENPTY, "SAP Database"));
            }
        }

        /// <summary>
        /// Maps the configured SQL type string to the DI API server type enum value, comparing
        /// case-sensitively against the SQL_TYPE_ constants.
        /// </summary>
        private int GetDBSeverType(string sSqlType)
        {
            switch (sSqlType)
            {
                case SQL_TYPE_MSSQL:
                    return (int)BoDataServerTypes.dst_MSSQL;
                case SQL_TYPE_DB_2:
                    return (int)BoDataServerTypes.dst_DB_2;
                case SQL_TYPE_SYBASE:
                    return (int)BoDataServerTypes.dst_SYBASE;
                case SQL_TYPE_MSSQL2005:
                    return (int)BoDataServerTypes.dst_MSSQL2005;
                case SQL_TYPE_MAXDB:
                    return (int)BoDataServerTypes.dst_MAXDB;
                case SQL_TYPE_MSSQL2008:
                    return (int)BoDataServerTypes.dst_MSSQL2008;
                case SQL_TYPE_MSSQL2012:
                    return (int)BoDataServerTypes.dst_MSSQL2012;
                case SQL_TYPE_MSSQL2014:
                    return (int)BoDataServerTypes.dst_MSSQL2014;
                case SQL_TYPE_MSSQL2016:
                    return (int)BoDataServerTypes.dst_MSSQL2016;
                case SQL_TYPE_MSSQL2017:
                    return (int)BoDataServerTypes.dst_MSSQL2017;
                case SQL_TYPE_MSSQL2019:
                    return (int)BoDataServerTypes.dst_MSSQL2019;
                case SQL_TYPE_HANADB:
                    return (int)BoDataServerTypes.dst_HANADB;
                default:
                    // An unknown or empty type string gives 0, which OpenConnection casts to
                    // BoDataServerTypes without further checks.
                    return 0;
            }
        }

        #region Version & Compatibility
        /// <summary>
        /// Returns an empty string when no Company object exists yet; otherwise it converts the
        /// Company's Version to text without first checking the Connected flag.
        /// </summary>
        private string GetSapDbVersion()
        {
            if (_oCompany == null)
            {
                return string.Empty;
            }

            return _oCompany.Version.ToString();
        }

        /// <summary>
        /// The result is cached in _sAddonDBVersion, so the query runs only while that field is
        /// null or empty. A successful read is reused for the life of the instance.
        /// </summary>
        private string GetAddonDBVersion()
        {
            string sMethodName = "GetAddonDBVersion()";
            this.LogMethodStarted(_sCLASS_NAME, sMethodName);

            if (string.IsNullOrEmpty(_sAddonDBVersion))
            {
                // Reads the DBVersion row from the add-on's user-defined configuration table; the
                // bracketed identifiers are SQL Server syntax.
                string sQuery = "SELECT [U_PrmValue] FROM [@PRIVARA_CONFIGVALUES] WHERE [U_PrmName] = 'DBVersion'";
                DataTable resultTable = ExcuteDataTable(sQuery, sMethodName);
                // Collects the U_PrmValue column of every matching row; a row with a DB null
                // yields a null string here.
                List<string> versionList = resultTable.AsEnumerable().Select(lineNum => lineNum.Field<string>("U_PrmValue")).ToList();
                if (versionList != null && versionList.Count > 0)
                {
                    // When several rows match, only the first is used. When none match, the field
                    // keeps its previous value, which is returned below.
                    _sAddonDBVersion = Convert.ToString(versionList[0]);
                }
            }
            return _sAddonDBVersion;
        }

        /// <summary>
        /// Function to compare whether an installed version is lower (-1), same (0), or higher (1) than a given version
        /// </summary>
        /// <param name="versionA">Version number to be checked</param>
        /// <param name="versionB">Version number as the checker</param>
        /// <returns>int</returns>
        public static int CompareVersions(string versionA, string versionB)
        {
            var aSplit = versionA.Split('.');
            var bSplit = versionB.Split('.');

            // Only three- or four-part versions are accepted, so "1.2" or "1.2.3.4.5" throws. A
            // null argument fails earlier, in Split, with a NullReferenceException.
            if (aSplit.Count() != 3 && aSplit.Count() != 4) { throw new FormatException($"Invalid version format {versionA}"); }
            if (bSplit.Count() != 3 && bSplit.Count() != 4) { throw new FormatException($"Invalid version format {versionB}"); }

            for (int i = 0; i < 4; i++)
            {
                // Convert.ToInt32 throws FormatException for a non-numeric segment such as
                // "1.2.x", and it treats an empty segment from "1..3" as an error too.
                var aSegment = i >= aSplit.Count() ? 0 : Convert.ToInt32(aSplit[i]);
                var bSegment = i >= bSplit.Count() ? 0 : Convert.ToInt32(bSplit[i]);

                if (aSegment > bSegment)
                {
                    return 1;
                }
                else if (aSegment < bSegment)
                {
                    return -1;
                }
            }

            return 0;
        }
        #endregion

        /// <summary>
        /// Logs in through the DI API with the primary login, or with the secondary login when
        /// isRetry is true. A failed connect throws: on the first attempt with SAP's last error
        /// text, on the retry with a fixed message saying that both logins failed.
        /// </summary>
        private void OpenConnection( bool isRetry )
        {
            string sMethodName = "OpenConnection()";
            this.LogMethodStarted(_sCLASS_NAME, sMethodName);
            string sLogString = string.Empty;

            try
            {
                // Create Object for DI Company
                if( _oCompany == null )
                {
                    // The Company object is created once and reused on later calls, so the
                    // properties set below overwrite those from any earlier attempt.
                    _oCompany = new Company();
                }

                // check whether SAP connection credentials are empty
                CheckSAPConCredentials();
                // set SAP Connection credentials
                _oCompany.Server = _sDatabaseServer;
                // The company database name is always sent in upper case.
                _oCompany.CompanyDB = _sCompanyCode.ToUpper();
                // An unrecognised SQL type becomes enum value 0 here (see GetDBSeverType).
                _oCompany.DbServerType = (BoDataServerTypes)GetDBSeverType(_sSqlType);
                _oCompany.DbUserName = _sDatabaseUser;
                _oCompany.DbPassword = _sDatabasePassword;
                _oCompany.UseTrusted = false;
                // isRetry only changes which SAP user name and password are used; server, database
                // and license settings are the same on both attempts.
                if( !isRetry )
                {
                    _oCompany.UserName = _sUsername;
                    _oCompany.Password = _sPassword;
                }
                else
                {
                    _oCompany.UserName = _sUsernameSecondary;
                    _oCompany.Password = _sPasswordSecondary;
                }
                // The license server is assigned only when configured. Otherwise the reused
                // Company object keeps whatever value it already had.
                if( !string.IsNullOrEmpty( _sLicenseServer ) )
                {
                    _oCompany.LicenseServer = _sLicenseServer;
                }

                // The trace line records server, type, database user, company and the SAP user
                // chosen above, but no password.
                sLogString = string.Format("ServerName:{0},"
                    + "Server Type:{1},"
                    + "Server User Name:{2},"
                    + "SAP Company:{3},"
                    + "Company Name={4},"
                    + "License Server={5}",
                    new object[]{ _sDatabaseServer, _sSqlType, _sDatabaseUser,
                    _sCompanyCode, _oCompany.UserName, _sLicenseServer });
                LogTrace(sLogString);
                // Creates the connection
                
                if ( _oCompany.Connect() != 0 )
                {
                    // Connect returns a nonzero code on failure. GetLastError supplies the text
                    // for the first-attempt exception, so the caller can see SAP's reason and
                    // decide whether to retry with isRetry set.
                    if( !isRetry )
                    {
                        int iError;
                        string sError;

                        // Gets the last error in case the connection was failed
                        _oCompany.GetLastError(out iError, out sError);

                        throw new Exception(sError);
                    }
                    else
                    {
                        // On the retry, SAP's own error text is not read; this fixed message
                        // replaces it.
                        throw new Exception("After attempting to connect to SAP with both provided logins, a connection could not be made. Please select users that are not currently in use.");
                    }
                    
                }

            }
            catch ( Exception exc )
            {
                LogException(exc);
                // A failure whose message contains this COM error code is replaced by a fixed
                // message saying that the 32-bit DI API was not located. The original exception is
                // still logged first. Any other exception is rethrown unchanged.
                if (exc.Message.Contains("80040154"))
                {
                    throw new Exception("32 bit DI API Not Located.");
                }
                else
                {
                    throw exc;
                }
            }

            this.LogMethodEnded( _sCLASS_NAME, sMethodName );
        }

        /// <summary>
        /// Logs the DI API Company in by borrowing the login context of a running UI API session
        /// instead of stored credentials. The steps must run in this order: connect to the UI, get
        /// the application, exchange the Company's context cookie for a connection context, then
        /// set that context and connect.
        /// </summary>
        private void OpenConnectByUIAPI()
        {
            if (_oCompany == null)
            {
                _oCompany = new Company();
            }

            // The UI API connects with the fixed connection string below, and the two trace lines
            // bracket that call so a hang or failure in it shows up in the log.
            SAPbouiCOM.SboGuiApi oSboGuiApi = new SAPbouiCOM.SboGuiApi();
            string sConnectionString;
            sConnectionString = "0030002C0030002C00530041005000420044005F00440061007400650076002C0050004C006F006D0056004900490056";
            LogTrace("Begin connect by UI API");
            oSboGuiApi.Connect(sConnectionString);
            LogTrace("End connect by UI API");
            // -1 is passed to GetApplication as the application index; the returned Application
            // gives access to the UI-side Company used for the connection context.
            SAPbouiCOM.Application SBO_Application = oSboGuiApi.GetApplication(-1);
            LogTrace("Got application");
            // The cookie comes from the DI Company and is turned into a connection context by the
            // UI Company, which ties the two sessions together.
            string strContextCookie = _oCompany.GetContextCookie();
            String sCon = SBO_Application.Company.GetConnectionContext(strContextCookie);
            // An existing DI connection is closed before the new login context is applied, so the
            // Connect below runs with that context.
            if (_oCompany.Connected == true)
            {
                _oCompany.Disconnect();
            }
            // Connect is tried only when SetSboLoginContext returns 0. A nonzero code from either
            // call reaches the error branch, which throws SAP's last error text.
            int lRetCode = _oCompany.SetSboLoginContext(sCon);      
            if (lRetCode == 0)
            {
                // connect to the company database
                lRetCode = _oCompany.Connect();
            }

            if (lRetCode != 0)
            {
                int iError;
                string sError;

                // Gets the last error in case the connection was failed
                _oCompany.GetLastError(out iError, out sError);

                throw new Exception(sError);
            }
        }

        #region Initialize & Read Request Parameters

        /// <summary>
        /// method to intailise all the variables
        /// </summary>
        private void InitializeLocalVariables()
        {
            // Resets connection, name search and transaction fields and creates new response
            // status and warning lists, so results from an earlier request do not carry over.
            // Fields set only in ReadRequestParams, such as the item, 3PL and catalog settings,
            // are not reset here.
            string sMethodName = "InitializeLocalVariables()";
            this.LogMethodStarted(_sCLASS_NAME, sMethodName);

            InitializeConnectionVars();
            InitializeNameSearchFilterVars();
            InitializeTransactionVars();
            // The status list is new on each call, and the list methods pass this same instance to
            // WriteFrameworkResponseXml.
            _ResponseStatusList = new List<ResponseStatus>();
            _WarningMessageList = new List<string>();
            _bDropShip = false;

            this.LogMethodEnded(_sCLASS_NAME, sMethodName);
        }
        
        /// <summary>
        /// method to intailise all the variables
        /// </summary>
        private void InitializeConnectionVars()
        {
            string sMethodName = "InitializeConnectionVars()";
            this.LogMethodStarted(_sCLASS_NAME, sMethodName);

            // Sets the connection strings to empty; CheckSAPConCredentials will then reject a
            // connection until settings are loaded again. License server, SQL type and secondary
            // login are not cleared.
            _sDatabaseServer = string.Empty;
            _sCompanyCode = string.Empty;
            _sDatabaseUser = string.Empty;
            _sDatabasePassword = string.Empty;
            _sUsername = string.Empty;
            _sPassword = string.Empty;
            _sCompanyCode = string.Empty;

            this.LogMethodEnded(_sCLASS_NAME, sMethodName);

        }

        /// <summary>
        /// method to intailise name search filter variables
        /// </summary>
        private void InitializeNameSearchFilterVars()
        {
            string sMethodName = "InitializeNameSearchFilterVars()";

            this.LogMethodStarted(_sCLASS_NAME, sMethodName);

            // Each filter group (match, document number, four UDFs, exclude match and consolidated
            // BP) has a criteria, a search string and a from/to range. All are cleared so that a
            // group with no parameter in the request applies no filter.
            _MatchCriteria = MATCHCRITERIA_NONE;
            _sMatchSearchString = string.Empty;
            _sMatchRangeFromName = string.Empty;
            _sMatchRangeToName = string.Empty;
            _sDocumentCriteria = string.Empty;
            _sDocSearchString = string.Empty;
            _sDocRangeFromName = string.Empty;
            _sDocRangeToName = string.Empty;
            _sUDF1Criteria = string.Empty;
            _sUDF1SearchString = string.Empty;
            _sUDF1RangeFromName = string.Empty;
            _sUDF1RangeToName = string.Empty;
            _sUDF2Criteria = string.Empty;
            _sUDF2SearchString = string.Empty;
            _sUDF2RangeFromName = string.Empty;
            _sUDF2RangeToName = string.Empty;
            _sUDF3Criteria = string.Empty;
            _sUDF3SearchString = string.Empty;
            _sUDF3RangeFromName = string.Empty;
            _sUDF3RangeToName = string.Empty;
            _sUDF8Criteria = string.Empty;
            _sUDF8SearchString = string.Empty;
            _sUDF8RangeFromName = string.Empty;
            _sUDF8RangeToName = string.Empty;
            _ExMatchCriteria = MATCHCRITERIA_NONE;
            _sExMatchSearchString = string.Empty;
            _sExMatchRangeFromName = string.Empty;
            _sExMatchRangeToName = string.Empty;
            // The partner type defaults to customer and is changed only when the request supplies
            // a partner type parameter.
            _sPartnerType = PARTNERTYPE_CUSTOMER;

            _sConsoBPMatchCriteria = string.Empty;
            _sConsoBPMatchString = string.Empty;
            _sConsoBPMatchRangeFromName = string.Empty;
            _sConsoBPMatchRangeToName = string.Empty;

            this.LogMethodEnded(_sCLASS_NAME, sMethodName);
        }

        /// <summary>
        /// method to intailise document name search filter variables
        /// </summary>
        private void InitializeTransactionVars()
        {
            string sMethodName = "InitializeTransactionVars()";
            this.LogMethodStarted(_sCLASS_NAME, sMethodName);

            // The document type defaults to all types; every other transaction filter, including
            // the date and number ranges, starts empty.
            _sDocumentType = DOCUMENTTYPE_ALL;
            _sTransactionKeys = string.Empty;
            _sDocumentStatus = string.Empty;
            _sDocumentStartDate = string.Empty;
            _sDocumentEndDate = string.Empty;
            _sShipDateStartDate = string.Empty;
            _sShipDateEndDate = string.Empty;
            _sDocumentContains = string.Empty;
            _sDocumentStartNumber = string.Empty;
            _sDocumentEndNumber = string.Empty;

            this.LogMethodEnded(_sCLASS_NAME, sMethodName);
        }

        /// <summary>
        /// method to read framework parameters
        /// </summary>
        /// <param name="xmlRequest"></param>
        private void ReadRequestParams( XmlNode xmlRequest )
        {
            // Copies each recognised request parameter into its instance field, normalising the
            // value for its kind. Parameter names are matched after spaces are removed and letters
            // uppercased. Unknown names are ignored, and a repeated name keeps the last value.
            string sMethodName = "ReadRequestParams()";
            this.LogMethodStarted(_sCLASS_NAME, sMethodName);

            // Encrypt the password node from the xmlRequest so it is not shown in log files
            XmlNode copiedreq = EncryptPassword(xmlRequest);
            LogTrace(copiedreq.OuterXml);

            // The XPath search covers the whole document and takes only the first Parameters
            // element found; a request without one leaves all fields at their reset values.
            XmlNode xmlParams = xmlRequest.SelectSingleNode( "//Parameters" );

            if( xmlParams == null )
            {
                return;
            }

            // (7678) - if the first parameter is of type Configuration,
            // add the parameters to the configuration settings
            if(xmlParams.HasChildNodes && xmlParams.FirstChild.Attributes["Type"] != null && xmlParams.FirstChild.Attributes["Type"].Value == "Configuration")
            {
                // The whole Parameters element, not only the configuration entries, is passed to
                // the configuration settings. The loop below still processes every child as an
                // ordinary parameter.
                _oConfigSettings.Add(xmlParams.OuterXml, string.Empty, string.Empty);
            }

            // proceed with each parameter node in the list
            foreach( XmlNode xmlParam in xmlParams.ChildNodes )
            {
                // Every child node must have Type and Name attributes; reading Value from a
                // missing attribute throws a NullReferenceException and stops the whole read.
                string sType = xmlParam.Attributes["Type"].Value;
                string sName = xmlParam.Attributes["Name"].Value;
                string sValue = xmlParam.InnerText;

                // remove spaces in name tag
                sName = sName.Replace(" ", string.Empty).ToUpper();
                // The normalised name is matched against the constants, so "Document
                // Number.Criteria" in the request becomes "DOCUMENTNUMBER.CRITERIA" and matches
                // the literal case below.
                switch( sName )
                {
                    case FRAMEWORK_PARAM_SOFILTERRANGE_NUMBER:
                        _sSOFilterRangeNumber = sValue;
                        break;
                    case FRAMEWORK_PARAM_SOFILTERRANGE_INTERVAL:
                        // The interval is trimmed and uppercased, while the number beside it is
                        // kept exactly as given.
                        _sSOFilterRangeInterval = sValue.Trim().ToUpper();
                        break;
                    case FRAMEWORK_PARAM_PARTNERTYPE:
                        _sPartnerType = sValue;
                        break;
                    case FRAMEWORK_PARAM_CONSOBPMATCH_CRITERIA:
                        _sConsoBPMatchCriteria = sValue.Replace(" ", string.Empty).ToUpper();
                        break;
                    case FRAMEWORK_PARAM_CONSOBPMATCH_VALUE:
                        _sConsoBPMatchString = sValue;
                        break;
                    case FRAMEWORK_PARAM_CONSOBPMATCH_RANGE_FROMNAME:
                        // From and to range bounds pass through EscapeCharacter before use, while
                        // search strings and most other values are stored as sent.
                        _sConsoBPMatchRangeFromName = EscapeCharacter(sValue);
                        break;
                    case FRAMEWORK_PARAM_CONSOBPMATCH_RANGE_TONAME:
                        _sConsoBPMatchRangeToName = EscapeCharacter(sValue);
                        break;
                    case FRAMEWORK_PARAM_MATCHCRITERIA:
                        // Criteria values have spaces removed and are uppercased, so "Starts With"
                        // and "startswith" both become "STARTSWITH"; the same applies to every
                        // criteria field below.
                        _MatchCriteria = sValue.Replace(" ", string.Empty).ToUpper();
                        break;
                    case FRAMEWORK_PARAM_MATCH_SEARCHSTRING:
                        _sMatchSearchString = sValue;
                        break;
                    case FRAMEWORK_PARAM_MATCH_RANGE_FROMNAME:
                        _sMatchRangeFromName = EscapeCharacter(sValue);
                        break;
                    case FRAMEWORK_PARAM_MATCH_RANGE_TONAME:
                        _sMatchRangeToName = EscapeCharacter(sValue);
                        break;
                    // The document number keys are written as literals instead of constants, so
                    // they must match the normalised form exactly: no spaces and all upper case.
                    case "DOCUMENTNUMBER.CRITERIA":
                        _sDocumentCriteria = sValue.Replace(" ", string.Empty).ToUpper();
                        break;
                    case "DOCUMENTNUMBER.VALUE":
                        _sDocSearchString = sValue;
                        break;
                    case "DOCUMENTNUMBER.RANGEFROM":
                        _sDocRangeFromName = EscapeCharacter(sValue);
                        break;
                    case "DOCUMENTNUMBER.RANGETO":
                        _sDocRangeToName = EscapeCharacter(sValue);
                        break;
                    case FRAMEWORK_PARAM_EXMATCHCRITERIA:
                        _ExMatchCriteria = sValue.Replace(" ", string.Empty).ToUpper();
                        break;
                    case FRAMEWORK_PARAM_EXMATCH_SEARCHSTRING:
                        _sExMatchSearchString = sValue;
                        break;
                    case FRAMEWORK_PARAM_EXMATCH_RANGE_FROMNAME:
                        _sExMatchRangeFromName = EscapeCharacter(sValue);
                        break;
                    case FRAMEWORK_PARAM_EXMATCH_RANGE_TONAME:
                        _sExMatchRangeToName = EscapeCharacter(sValue);
                        break;
                    case FRAMEWORK_PARAM_DOCUMENT_TYPE:
                        // The document type has spaces removed but keeps its letter case, unlike
                        // the criteria fields.
                        _sDocumentType = sValue.Replace(" ", string.Empty);
                        break;
                    case FRAMEWORK_PARAM_DOCUMENT_STATUS:
                        _sDocumentStatus = sValue.Replace(" ", string.Empty).ToUpper();
                        break;
                    case FRAMEWORK_PARAM_DOCUMENT_STARTDATE:
                        _sDocumentStartDate = sValue;
                        break;
                    case FRAMEWORK_PARAM_DOCUMENT_ENDDATE:
                        _sDocumentEndDate = sValue;
                        break;
                    case FRAMEWORK_PARAM_SHIPDATE_STARTDATE:
                        _sShipDateStartDate = sValue;
                        break;
                    case FRAMEWORK_PARAM_SHIPDATE_ENDDATE:
                        _sShipDateEndDate = sValue;
                        break;
                    case FRAMEWORK_PARAM_TRANSACTIONKEY:
                        // The whole parameter element's markup is stored and parsed, not just its
                        // inner text, so ParseTransactionKeyValues receives the Parameter element
                        // itself.
                        _sTransactionKeys = xmlParam.OuterXml;
                        if( _sTransactionKeys != string.Empty )
                        {
                            ParseTransactionKeyValues( _sTransactionKeys );
                        }
                        break;
                        #region 4.8 upgrade
                    case FRAMEWORK_PARAM_DocumentNumbering:
                        _sDocumentNumbering = sValue;
                        break;
                    case FRAMEWORK_PARAM_ITEMTYPE:
                        _sItemType = sValue.Replace(" ", string.Empty).ToUpper();
                        break;
                    case FRAMEWORK_PARAM_ITEMGROUPTYPE:
                        // Item group type is only trimmed, keeping its internal spaces and case,
                        // whereas item type loses its spaces and is uppercased.
                        _sItemGroupType = sValue.Trim();
                        break;
                        
                    case FRAMEWORK_PARAM_ITEM_TYPES:
                        _sItemTypes = sValue;
                        break;
                    case FRAMEWORK_PARAM_ITEM_GROUPS:
                        _sItemGroups = sValue;
                        break;
                    case FRAMEWORK_PARAM_TRADING_PARTNERS:
                        _sTradingPartners = sValue;
                        break;
                    case FRAMEWORK_PARAM_WAREHOUSES_LOCATIONS:
                        _sWhsLctns = sValue;
                        break;
                    case FRAMEWORK_PARAM_SEARCH_METHOD:
                        _sSearchMethod = sValue;
                        break;
                    case FRAMEWORK_PARAM_PRICE_SOURCE:
                        _sPriceSource = sValue;
                        break;
                    case FRAMEWORK_PARAM_SUM_QTY:
                        _sSumQty = sValue;
                        break;
                    case FRAMEWORK_PARAM_OPTIMIZE_XML:
                        _sOptimizeXml = sValue;
                        break;
                    case FRAMEWORK_PARAM_UDF1_CRITERIA:
                        _sUDF1Criteria = sValue.Replace(" ",string.Empty).ToUpper();
                        break;
                    case FRAMEWORK_PARAM_UDF1_SEARCHSTRING:
                        _sUDF1SearchString = sValue;
                        break;
                    case FRAMEWORK_PARAM_UDF1_RANGE_FROMNAME:
                        _sUDF1RangeFromName = EscapeCharacter(sValue);
                        break;
                    case FRAMEWORK_PARAM_UDF1_RANGE_TONAME:
                        _sUDF1RangeToName = EscapeCharacter(sValue);
                        break;
                    case FRAMEWORK_PARAM_UDF2_CRITERIA:
                        _sUDF2Criteria = sValue.Replace(" ", string.Empty).ToUpper();
                        break;
                    case FRAMEWORK_PARAM_UDF2_SEARCHSTRING:
                        _sUDF2SearchString = sValue;
                        break;
                    case FRAMEWORK_PARAM_UDF2_RANGE_FROMNAME:
                        _sUDF2RangeFromName = EscapeCharacter(sValue);
                        break;
                    case FRAMEWORK_PARAM_UDF2_RANGE_TONAME:
                        _sUDF2RangeToName = EscapeCharacter(sValue);
                        break;
                    case FRAMEWORK_PARAM_UDF3_CRITERIA:
                        _sUDF3Criteria = sValue.Replace(" ", string.Empty).ToUpper();
                        break;
                    case FRAMEWORK_PARAM_UDF3_SEARCHSTRING:
                        _sUDF3SearchString = sValue;
                        break;
                    case FRAMEWORK_PARAM_UDF3_RANGE_FROMNAME:
                        _sUDF3RangeFromName = EscapeCharacter(sValue);
                        break;
                    case FRAMEWORK_PARAM_UDF3_RANGE_TONAME:
                        _sUDF3RangeToName = EscapeCharacter(sValue);
                        break;
                    case FRAMEWORK_PARAM_UDF8_CRITERIA:
                        _sUDF8Criteria = sValue.Replace(" ", string.Empty).ToUpper();
                        break;
                    case FRAMEWORK_PARAM_UDF8_SEARCHSTRING:
                        _sUDF8SearchString = sValue;
                        break;
                    case FRAMEWORK_PARAM_UDF8_RANGE_FROMNAME:
                        _sUDF8RangeFromName = EscapeCharacter(sValue);
                        break;
                    case FRAMEWORK_PARAM_UDF8_RANGE_TONAME:
                        _sUDF8RangeToName = EscapeCharacter(sValue);
                        break;

                    case FRAMEWORK_PARAM_SHIPADDR_CRITERIA:
                        _sShipAddrCriteria = sValue.Replace(" ", string.Empty).ToUpper();
                        break;
                    case FRAMEWORK_PARAM_SHIPADDR_VALUE:
                        // The ship address value is uppercased but keeps its spaces.
                        _sShipAddrValue = sValue.ToUpper();
                        break;
                    case FRAMEWORK_PARAM_SHIP_DATE_SELECTION:
                        _sShipDateSelection = sValue.Replace(" ", string.Empty).ToUpper();
                        break;

                    case FRAMEWORK_PARAM_SHIPDUEDATE_STARTDATE:
                        _sShipDueDateStartDate = sValue;
                        break;
                    case FRAMEWORK_PARAM_SHIPDUEDATE_ENDDATE:
                        _sShipDueDateEndDate = sValue;
                        break;
                    case FRAMEWORK_PARAM_SHIPTYPE:
                        _sShipType = sValue.ToUpper();
                        break;
                    case FRAMEWORK_PARAM_ACTIVE_INACTIVE:
                        _sActiveInactive = sValue.ToUpper();
                        break;
                    case FRAMEWORK_PARAM_INVENTORY_TYPE:
                        _sInventoryType = sValue;
                        break;
                    case FRAMEWORK_PARAM_CATALOG_AVAILABLE_FOR_PRIVARA:
                        // Boolean.Parse accepts only "true" or "false", ignoring case and
                        // surrounding white space. Any other text, including an empty value,
                        // throws FormatException; the same holds for the other Boolean parameters
                        // below.
                        _bAvailableForPrivara = Boolean.Parse( sValue );
                        break;
                    case FRAMEWORK_PARAM_CATALOG_INTERVAL:
                        // A value that is not an integer turns into an exception with a message
                        // naming the on-screen field, so the user sees which textbox to correct.
                        if (!Int32.TryParse(sValue, out _iInterval))
                            throw new Exception("Error: Please enter an integer in the 'Pull Items that have changed " +
                                                "within the last X day(s)' textbox!");
                        break;
                    case FRAMEWORK_PARAM_ADDITIONAL_ITEM_AND_PRICING_DATA:
                        _bAdditionalItemAndPricingData = Boolean.Parse(sValue);
                        break;
                    case FRAMEWORK_PARAM_INCLUDE_SPECIAL_PRICING:
                        _bPullSpecialPrice = Boolean.Parse(sValue);
                        break;
                    case FRAMEWORK_PARAM_SPECIAL_PRICING_BP:
                        _sSpecialPriceBP = sValue;
                        break;
                    case FRAMEWORK_PARAM_PRICE_LISTS:
                        _sPriceLists = sValue;
                        break;
                    case FRAMEWORK_PARAM_PROCESSRECORDEACHTIME:
                        // As with the catalog interval, a non-integer stops the read with a
                        // message naming the 'Process Record Each Time' textbox.
                        if (!Int32.TryParse(sValue, out _iProcessRecordEachTime))
                            throw new Exception("Error: Please enter an integer in the 'Process Record Each Time' " +
                                                 "textbox!");
                        break;
                    case FRAMEWORK_PARAM_3PL:
                        _s3PLValues = sValue;
                        break;
                        #endregion
                }
            }

            this.LogMethodEnded(_sCLASS_NAME, sMethodName);
        }
        #endregion

    }

    
}
