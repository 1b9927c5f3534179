/*
 * Creates and updates SAP Business One business partners from XML customer, contact and address
 * nodes through the SAPbobsCOM DI API. For a new customer, CreateCustomerByAssignNextCustomerNum
 * picks a numbering series and writes Series and a padded CardCode onto a new BusinessPartners
 * object. It then fills the object through ProcessCustomerNode (which handles the contact first,
 * via ProcessContact) and the bill-to and ship-to address processors, and finally calls Add.
 * UpdateSAPCustomer loads the partner whose code is in _sCardCode, runs the same processors and
 * calls Update. CheckCustomerExistByCriteria decides whether the customer exists, either from
 * contact fields or by calling CheckCustomerExist with the customer name, and it sets _sCardCode
 * on a contact match. The shared flags _bCustExist, _bAssignNextSAPCustomerNum and
 * _bSeriesAssigned decide whether lines are matched or added and whether a CardCode is generated
 * from the customer name.
 */
using System;
using System.Linq;
using System.Xml;

using Obdalia.Int.Platform.BSPPlugin;

using SAPbobsCOM;

namespace Obdalia.Int.Platform.BSPSAPB1
{
    /// <summary>
    /// BSP type 1 plugin Customer Export Imp
    /// </summary>
    public partial class BSPSAPB1 : BSPBasePlugin
    {
        #region "Get next document number to assign next BP Number"

        /// <summary>
        /// Get next SAP document number from next SAP series
        /// </summary>
        /// <param name="sDocumentName">SAP Document Name</param>
        /// <param name="ObjectCode">The ObjectCode of SAP Document</param>
        /// <param name="sSeriesNo">Series ID No.</param>
        /// <returns>Next SAP document number in UDF [Next Series Code][Next Number][Next Series End Code]</returns>
        private string GetNextSAPDocNumber(string sDocumentName, int ObjectCode, string sSeriesNo = "")
        {
            string sCLASS_METHOD = "GetNextSAPDocNumber()";
            LogMethodStarted(_sCLASS_NAME, sCLASS_METHOD);

            /* 
             * SAP UDF to assign next number
             * User's next document number = Series Code + Next Number + Series End Code
            */
            string sResult = String.Empty;
            // These hold the parts of the returned number: sResult takes BeginStr, sNextNumber
            // takes NextNumber and sEndCode takes EndStr. The three are joined at the end of the
            // method.
            string sNextNumber = String.Empty;
            string sEndCode = String.Empty;
            
            // This is set to false only on the no-series path, when the user's series is manual or
            // when the default-series query fails. It is checked after the recordset reference is
            // dropped, and a false value turns into an exception naming sDocumentName.
            bool isSuccess = true;

            SAPbobsCOM.Recordset _oRecordset = null;

            // One recordset is created here and passed by ref to whichever query runs, so only the
            // first row of that query is read.
            _oRecordset = (SAPbobsCOM.Recordset)_oCompany.GetBusinessObject(SAPbobsCOM.BoObjectTypes.BoRecordset);

            string sCommand = string.Empty;
            string sNextSerieSql = string.Empty;

            // When no series is given, the series linked to the current user for ObjectCode is
            // tried first. Only if that query fails does the code fall back to the object's
            // default series that is not manual.
            if (string.IsNullOrEmpty(sSeriesNo))
            {
                // Columns are read by position: 0 Series, 1 NextNumber, 2 NumSize, 3 BeginStr, 4
                // EndStr, 5 IsManual. Placeholder {0} is the user code and {1} is the object code,
                // which matches the argument order in the Format call below.
                sCommand = "SELECT [NNM1].[Series],[NNM1].[NextNumber],[NNM1].[NumSize],[NNM1].[BeginStr],[NNM1].[EndStr],[NNM1].[IsManual] FROM [NNM1] INNER JOIN [NNM2] ON [NNM2].[ObjectCode]=[NNM1].[ObjectCode] AND [NNM2].[Series] = [NNM1].[Series]\r\n                            INNER JOIN[OUSR] on[OUSR].[USERID] = [NNM2].[UserSign]\r\n                            WHERE[NNM1].[ObjectCode] = {1} AND [OUSR].[USER_CODE] = '{0}' ";
                if (ExecuteRecordset(ref _oRecordset, string.Format(sCommand, CheckNameforSQL(_sUsername), ObjectCode.ToString()), sCLASS_METHOD))
                {
                    // A user series whose IsManual value is not "N" fails the whole call. It does
                    // not fall through to the default series.
                    if (_oRecordset.Fields.Item(5).Value.ToString().Trim() == "N")
                    {
                        sResult = _oRecordset.Fields.Item(3).Value.ToString().Trim();
                        sNextNumber = _oRecordset.Fields.Item(1).Value.ToString().Trim();
                        sEndCode = _oRecordset.Fields.Item(4).Value.ToString().Trim();
                    }
                    else
                    {
                        isSuccess = false;
                    }
                }
                else
                {
                    // This fallback filters IsManual = 'N' in SQL, so it selects no sixth column
                    // and makes no manual check in code.
                    sCommand = "SELECT [NNM1].[Series],[NNM1].[NextNumber],[NNM1].[NumSize],[NNM1].[BeginStr],[NNM1].[EndStr] FROM [NNM1] INNER JOIN [ONNM] ON [ONNM].[ObjectCode]=[NNM1].[ObjectCode] AND [ONNM].[DfltSeries] = [NNM1].[Series] WHERE [NNM1].[ObjectCode] = {0} AND [NNM1].[IsManual] = 'N' ";
                    if (ExecuteRecordset(ref _oRecordset, string.Format(sCommand, ObjectCode.ToString()), sCLASS_METHOD))
                    {
                        sResult = _oRecordset.Fields.Item(3).Value.ToString().Trim();
                        sNextNumber = _oRecordset.Fields.Item(1).Value.ToString().Trim();
                        sEndCode = _oRecordset.Fields.Item(4).Value.ToString().Trim();
                    }
                    else
                    {
                        isSuccess = false;
                    }
                }
            }
            else
            {
                int iSeriesNo;
                // An explicit series must parse as an integer, or the invalid-series exception is
                // thrown. This path also skips both the manual check and the object-code check,
                // because it looks up the series number alone.
                if (int.TryParse(sSeriesNo, out iSeriesNo))
                {
                    sCommand = string.Format("SELECT [NNM1].[Series],[NNM1].[NextNumber],[NNM1].[NumSize],[NNM1].[BeginStr],[NNM1].[EndStr] FROM [NNM1] WHERE [NNM1].[Series] = {0}", iSeriesNo);
                    if (ExecuteRecordset(ref _oRecordset, sCommand, sCLASS_METHOD))
                    {
                        sResult = _oRecordset.Fields.Item(3).Value.ToString().Trim();
                        sNextNumber = _oRecordset.Fields.Item(1).Value.ToString().Trim();
                        sEndCode = _oRecordset.Fields.Item(4).Value.ToString().Trim();
                    }
                    else
                    {
                        // A failed lookup of an explicit series throws at once. The isSuccess
                        // check further down is never reached on this path.
                        throw new Exception(string.Format(MESSAGE_ERROR_SERIES_NOT_FOUND, iSeriesNo));
                    }
                }
                else
                {
                    throw new Exception(string.Format(MESSAGE_ERROR_INVALID_SERIES_NUMBER, sSeriesNo));
                }
            }

            _oRecordset = null;

            if (!isSuccess)
            {
                throw new Exception(string.Format(MESSAGE_ERROR_GET_NEXT_DOCUMENT_NUMBER, sDocumentName));
            }

            // NextNumber is joined as stored and is not padded to NumSize. For example, BeginStr
            // "C", NextNumber "42" and EndStr "" give "C42".
            sNextNumber = sResult + sNextNumber + sEndCode;

            LogMethodEnded(_sCLASS_NAME, sCLASS_METHOD);
            return sNextNumber;
        }
        #endregion

        #region "Rebuild customer node"

        /// <summary>
        /// Create the customer with the next number of the assigned series
        /// </summary>
        private string CreateCustomerByAssignNextCustomerNum(XmlNode customerNode, XmlNode ShipToAddressNode, XmlNode BillToAddressNode)
        {
            string sCLASS_METHOD = " CreateCustomerByAssignNextCustomerNum()";
            LogMethodStarted(_sCLASS_NAME, sCLASS_METHOD);
            string rt = string.Empty;
            
            // Customer Number to be created
            string sSeriesNumber = string.Empty;
            // These are filled from the chosen series row. numSize later becomes the left-pad
            // width of the CardCode.
            string nextNumber = string.Empty;
            string endCode = string.Empty;
            int numSize = 0;
            string beginCode = string.Empty;

            bool isSuccess = true;

            // The series source is chosen in this order: the node's own series child, then
            // _sCustSeries, then the user's series, then the object's default series.
            XmlNode _nodeSeriesData = customerNode.SelectSingleNode(BSP_FIELD_SERIES);

            SAPbobsCOM.Recordset _oRecordset = (SAPbobsCOM.Recordset)_oCompany.GetBusinessObject(SAPbobsCOM.BoObjectTypes.BoRecordset);

            string sCommand = string.Empty;

            // The default-series path is taken only when neither the node nor the configured
            // _sCustSeries supplies a series.
            if (_nodeSeriesData == null && string.IsNullOrEmpty(_sCustSeries))
            {
                //use default series of the user
                sCommand = "SELECT [NNM1].[Series],[NNM1].[NextNumber],[NNM1].[NumSize],[NNM1].[BeginStr],[NNM1].[EndStr],[NNM1].[IsManual] FROM [NNM1] INNER JOIN [NNM2] ON [NNM2].[ObjectCode]=[NNM1].[ObjectCode] AND [NNM2].[Series] = [NNM1].[Series]\r\n                            INNER JOIN[OUSR] on[OUSR].[USERID] = [NNM2].[UserSign]\r\n                            WHERE[NNM1].[ObjectCode] = 2 AND [OUSR].[USER_CODE] = '{0}' ";
                if (ExecuteRecordset(ref _oRecordset, string.Format(sCommand, CheckNameforSQL(_sUsername)), sCLASS_METHOD))
                {
                    if (_oRecordset.Fields.Item(5).Value.ToString().Trim() == "N")
                    {
                        sSeriesNumber = _oRecordset.Fields.Item(0).Value.ToString().Trim();
                        nextNumber = _oRecordset.Fields.Item(1).Value.ToString().Trim();
                        // Here int.Parse throws if NumSize is not numeric. The explicit-series
                        // path below uses TryParse instead and falls back to 0.
                        numSize = int.Parse(_oRecordset.Fields.Item(2).Value.ToString().Trim());
                        beginCode = _oRecordset.Fields.Item(3).Value.ToString().Trim();
                        endCode = _oRecordset.Fields.Item(4).Value.ToString().Trim();
                    }
                    else
                    {
                        isSuccess = false;
                    }
                }
                else
                {
                    //when O/P account don't have the series assigned to user
                    sCommand = "SELECT [NNM1].[Series],[NNM1].[NextNumber],[NNM1].[NumSize],[NNM1].[BeginStr],[NNM1].[EndStr] FROM [NNM1] INNER JOIN [ONNM] ON [ONNM].[ObjectCode]=[NNM1].[ObjectCode] AND [ONNM].[DfltSeries] = [NNM1].[Series] WHERE [NNM1].[ObjectCode] = 2 AND [NNM1].[IsManual] = 'N' ";
                    // This fallback covers a user with no series linked to object code 2. It takes
                    // the default series for that code, restricted to non-manual series in SQL.
                    if (ExecuteRecordset(ref _oRecordset, sCommand, sCLASS_METHOD))
                    {
                        sSeriesNumber = _oRecordset.Fields.Item(0).Value.ToString().Trim();
                        nextNumber = _oRecordset.Fields.Item(1).Value.ToString().Trim();
                        numSize = int.Parse(_oRecordset.Fields.Item(2).Value.ToString().Trim());
                        beginCode = _oRecordset.Fields.Item(3).Value.ToString().Trim();
                        endCode = _oRecordset.Fields.Item(4).Value.ToString().Trim();
                    }
                    else
                    {
                        isSuccess = false;
                    }
                }

            }
            else
            {
                int iSeriesNo;
                // A series child on the node wins over the configured _sCustSeries.
                string sSeriesNo = _nodeSeriesData == null ? _sCustSeries : _nodeSeriesData.InnerText;
                if (int.TryParse(sSeriesNo, out iSeriesNo))
                {
                    sCommand = string.Format("SELECT [NNM1].[Series],[NNM1].[NextNumber],[NNM1].[NumSize],[NNM1].[BeginStr],[NNM1].[EndStr],[NNM1].[SeriesType] FROM [NNM1] WHERE [NNM1].[Series] = {0}", iSeriesNo);
                    if (ExecuteRecordset(ref _oRecordset, sCommand, sCLASS_METHOD))
                    {
                        // An explicit series is accepted only when its SeriesType is "B", compared
                        // without regard to case. Any other type throws the invalid BP series
                        // error.
                        if (_oRecordset.Fields.Item(5).Value.ToString().Trim().ToUpper() == "B")
                        {
                            sSeriesNumber = _oRecordset.Fields.Item(0).Value.ToString().Trim();
                            nextNumber = _oRecordset.Fields.Item(1).Value.ToString().Trim();
                            // TryParse writes into numSize itself, and a failed parse yields 0.
                            // PadLeft(0) then leaves the number unpadded.
                            numSize = int.TryParse(_oRecordset.Fields.Item(2).Value.ToString().Trim(), out numSize) ? numSize : 0;
                            beginCode = _oRecordset.Fields.Item(3).Value.ToString().Trim();
                            endCode = _oRecordset.Fields.Item(4).Value.ToString().Trim();

                            // The padded value is used only for this check. For example,
                            // NextNumber "7" with NumSize 5 gives "00007" and passes, while an
                            // empty NextNumber with NumSize 0 gives "" and throws the empty-series
                            // error.
                            string sNextNumber = nextNumber.PadLeft(numSize, '0');
                            if (string.IsNullOrEmpty(sNextNumber) || sNextNumber == "0")
                            {
                                throw new Exception(string.Format(MESSAGE_ERROR_EMPTY_SERIES, iSeriesNo));
                            }
                        }
                        else
                        {
                            throw new Exception(string.Format(MESSAGE_ERROR_INVALID_BP_SERIES, iSeriesNo));
                        }
                    }
                    else
                    {
                        throw new Exception(string.Format(MESSAGE_ERROR_SERIES_NOT_FOUND, iSeriesNo));
                    }
                }
                else
                {
                    throw new Exception(string.Format(MESSAGE_ERROR_INVALID_SERIES_NUMBER, sSeriesNo));
                }

            }
            // Only the default-series paths can reach this with isSuccess false. The
            // explicit-series path throws its own errors earlier.
            if (!isSuccess)
            {
                throw new Exception(MESSAGE_ERROR_ASSIGN_CUSTOMER_NUMBER);
            }

            #region "Create User Defined Field"

            const SAPbobsCOM.BoObjectTypes _oBoObject = SAPbobsCOM.BoObjectTypes.oBusinessPartners;
            // A fresh business partner object is created here. Series and CardCode are written
            // before the node is processed, so any node child with the same field name is passed
            // to SetValue afterwards.
            SAPbobsCOM.BusinessPartners _oBusinessPartner = (SAPbobsCOM.BusinessPartners)_oCompany.GetBusinessObject(_oBoObject);
            //Update the Card Code when the series is found & assigned
            SetValue(BSP_FIELD_SERIES, sSeriesNumber, _oBusinessPartner, typeof(IBusinessPartners));
            // The CardCode is the next number left-padded with zeros to NumSize and carries no
            // BeginStr or EndStr. For example, "123" with NumSize 6 becomes "000123".
            SetValue(BSP_FIELD_CARD_CODE, nextNumber.PadLeft(numSize, '0'), _oBusinessPartner, typeof(IBusinessPartners));

            #endregion


            // ProcessCustomerNode also runs ProcessContact. Under this method's flags it may
            // rebuild a copy of the node, and that copy stays local to the callee.
            ProcessCustomerNode(customerNode, _oBusinessPartner);

            // Bill-to runs before ship-to, and both write to the same Addresses collection of this
            // partner.
            ProcessCustomerBillToAddressNode(BillToAddressNode, _oBusinessPartner.Addresses);

            ProcessCustomerShipToAddressNode(ShipToAddressNode, _oBusinessPartner.Addresses);

            // Add returns a nonzero code on failure. The error code from GetLastError is
            // discarded, and only its message is thrown.
            if (_oBusinessPartner.Add() != 0)
            {
                int lErrCode = 0;
                string sErrMsg = string.Empty;
                _oCompany.GetLastError(out lErrCode, out sErrMsg);
                throw new Exception(sErrMsg);
            }

            // If the customer is created => get the customer number
            rt = beginCode + _oBusinessPartner.CardCode + endCode;

            _oBusinessPartner = null;

            // The returned id and the warning both wrap the saved CardCode in BeginStr and EndStr.
            // For example, begin "C", CardCode "000123" and end "" give "C000123".
            _WarningMessageList.Add(string.Format(MESSAGE_WARNING_CUSTOMER_CREATED, rt));
            LogMethodEnded(_sCLASS_NAME, sCLASS_METHOD);
            return rt;
        }

        #endregion

        #region "Process customer nodes"

        /// <summary>
        /// Process the bill to address node of customer
        /// <param name="billToAddressNode">Bill to address node</param>
        /// <param name="oBPAddresses">The addresses of business partner</param>
        /// </summary>
        private void ProcessCustomerBillToAddressNode(XmlNode billToAddressNode, BPAddresses oBPAddresses)
        {
            string sCLASS_METHOD = "ProcessCustomerBillToAddressNode()";

            bool exist = false;

            LogMethodStarted(_sCLASS_NAME, sCLASS_METHOD);
            if (billToAddressNode != null)
            {
                Type objectType = typeof(IBPAddresses);

                // Matching happens only for an existing customer, and it needs both the bill-to
                // type and an AddressName equal to the node's AddressName child. If that child is
                // absent, the indexer returns null and reading its InnerText throws.
                if (_bCustExist)
                {
                    for (int i = 0; i < oBPAddresses.Count; i++)
                    {
                        // After a match and break, the matching line stays current, so the writes
                        // below overwrite it.
                        oBPAddresses.SetCurrentLine(i);
                        if (oBPAddresses.AddressType == BoAddressType.bo_BillTo && oBPAddresses.AddressName == billToAddressNode["AddressName"].InnerText)
                        {
                            exist = true;
                            break;
                        }
                    }
                }

                // Values are written to the current line. For an existing customer whose address
                // matched, this overwrites that line in place. For an existing customer without a
                // match, a new line is added and selected first.
                if (_bCustExist && !exist)
                {
                    oBPAddresses.Add();
                    oBPAddresses.SetCurrentLine(oBPAddresses.Count - 1);
                }
                // Each child except DocType is written to the current address line. The child's
                // element name is used as the field name.
                foreach (XmlNode n in billToAddressNode.ChildNodes)
                {
                    if (!n.Name.Equals("DocType"))
                    {
                        SetValue(n.Name, n.InnerText, oBPAddresses, objectType);
                    }

                }

                //If the cust is need to be create or update the cust.
                if (!_bCustExist || (!exist && _bCustExist))
                {
                    // Only a line written for a new customer or newly added for an existing one
                    // gets its type set. A matched line keeps its type. For a new customer, Add()
                    // comes after the values are written, the reverse of the existing-customer
                    // path, where Add() comes first.
                    oBPAddresses.AddressType = BoAddressType.bo_BillTo;
                    if (!_bCustExist)
                        oBPAddresses.Add();
                }
            }

            LogMethodEnded(_sCLASS_NAME, sCLASS_METHOD);
        }


        /// <summary>
        /// Process the shipTo address node of customer
        /// </summary>
        /// <param name="shipToAddressNode">Shipto Address Node</param>
        /// <param name="oBPAddresses">The addresses of business partner</param>
        private void ProcessCustomerShipToAddressNode(XmlNode shipToAddressNode, BPAddresses oBPAddresses)
        {
            string sCLASS_METHOD = "ProcessCustomerShipToAddressNode()";

            bool exist = false;

            LogMethodStarted(_sCLASS_NAME, sCLASS_METHOD);
            if (shipToAddressNode != null)
            {
                Type objectType = typeof(IBPAddresses);

                if (_bCustExist)
                {
                    for (int i = 0; i < oBPAddresses.Count; i++)
                    {
                        oBPAddresses.SetCurrentLine(i);
                        // This mirrors the bill-to matching but looks for a ship-to line with the
                        // same AddressName. The node must therefore have an AddressName child when
                        // the customer exists.
                        if (oBPAddresses.AddressType == BoAddressType.bo_ShipTo && oBPAddresses.AddressName == shipToAddressNode["AddressName"].InnerText)
                        {
                            exist = true;
                            break;
                        }
                    }
                }

                // For an existing customer without a matching ship-to line, a line is appended and
                // selected before the writes below.
                if (_bCustExist && !exist)
                {
                    oBPAddresses.Add();
                    oBPAddresses.SetCurrentLine(oBPAddresses.Count - 1);
                }
                foreach (XmlNode n in shipToAddressNode.ChildNodes)
                {
                    if (!n.Name.Equals("DocType"))
                    {
                        SetValue(n.Name, n.InnerText, oBPAddresses, objectType);
                    }

                }

                // As for bill-to, the ship-to type is set only on new or appended lines. Add()
                // follows the writes only for a new customer.
                if (!_bCustExist || (_bCustExist && !exist))
                {
                    oBPAddresses.AddressType = BoAddressType.bo_ShipTo;
                    if (!_bCustExist)
                        oBPAddresses.Add();
                }
            }

            LogMethodEnded(_sCLASS_NAME, sCLASS_METHOD);
        }

        /// <summary>
        /// Process the customer node
        /// </summary>
        /// <param name="customerNode">Customer Node</param>
        /// <param name="oBusinessPartner">SAP BusinessPartner</param>
        private void ProcessCustomerNode(XmlNode customerNode, BusinessPartners oBusinessPartner)
        {
            string sCLASS_METHOD = "ProcessCustomerNode()";
            LogMethodStarted(_sCLASS_NAME, sCLASS_METHOD);

            Type objectType = typeof(IBusinessPartners);

            /* In this state all the user details will be inserting to SAP,
               So if user doesn't passed any series or card code, then we need have the code to assign a card code               
              */
            if (!_bAssignNextSAPCustomerNum && !_bSeriesAssigned && !_bCustExist)
            {
                //Regenerate custno
                RebuildCustomerNode(ref customerNode);
            }

            // The contact is processed before any partner field. It receives customerNode, which
            // at this point may be the rebuilt copy carrying a generated CardCode child.
            ProcessContact(customerNode, oBusinessPartner.ContactEmployees);

            foreach (XmlNode n in customerNode.ChildNodes)
            {
                // On update, the Series child is skipped, so an existing partner's series is not
                // rewritten.
                if (_bCustExist && (n.Name == BSP_FIELD_SERIES)) continue;

                int index;
                BoYesNoEnum val;
                // Children named Property<n> with a valid value go to set_Properties by index.
                // Other children, apart from DocType, go to SetValue, and this includes Property
                // children that failed to parse.
                if (!IsPropertyNode(n, out index, out val))
                {
                    if (!n.Name.Equals("DocType"))
                    {
                        SetValue(n.Name, n.InnerText, oBusinessPartner, objectType);
                    }
                }
                else
                {
                    //ActivityCode and ...                
                    oBusinessPartner.set_Properties(index, val);
                }
            }

            LogMethodEnded(_sCLASS_NAME, sCLASS_METHOD);
        }


        /// <summary>
        /// To check whether the node is property for customer
        /// </summary>

        private bool IsPropertyNode(XmlNode node, out int index, out BoYesNoEnum val)
        {
            string sCLASS_METHOD = "IsPropertyNode()";
            LogMethodStarted(_sCLASS_NAME, sCLASS_METHOD);
            string fieldName = node.Name;

            index = -1;
            val = BoYesNoEnum.tNO;

            // The suffix after "Property" is the index. For example, "Property12" holding "tYES"
            // gives index 12, val tYES and true.
            if (node.Name.StartsWith("Property"))
            {
                // Substring takes everything after the eight-character prefix. A bare "Property"
                // therefore yields an empty suffix, which fails TryParse.
                string strNodeIndex = node.Name.Substring("Property".Length, node.Name.Length - "Property".Length);
                string sVal = node.InnerText;
                if (!string.IsNullOrEmpty(sVal))
                {
                    if (int.TryParse(strNodeIndex, out index))
                    {
                        // Enum.Parse expects a BoYesNoEnum member name or a numeric string,
                        // matched with case. Any other text throws rather than returning false.
                        val = (BoYesNoEnum)Enum.Parse(typeof(BoYesNoEnum), sVal);
                        LogMethodEnded(_sCLASS_NAME, sCLASS_METHOD);
                        return true;
                    }
                    else
                    {
                        // A non-numeric suffix, or an empty value in the branch below, is only
                        // traced. The method returns false, and the caller then hands the node to
                        // SetValue.
                        LogTrace(String.Format("Failed to set value: {0} Document: {1}, Field: {2}, Value: {3}", sCLASS_METHOD, "SAPbobsCOM.IBusinessPartners", fieldName, sVal));
                    }
                }
                else
                {
                    LogTrace(String.Format("Failed to set value: {0} Document: {1}, Field: {2}, Value: {3}", sCLASS_METHOD, "SAPbobsCOM.IBusinessPartners", fieldName, sVal));
                }
            }
            LogMethodEnded(_sCLASS_NAME, sCLASS_METHOD);
            return false;
        }
        #endregion
        #region "Rebuild customer node"

        /// <summary>
        /// ReBuild Customer Node
        /// </summary>
        /// <param name="customerNode">Customer Node</param>
        private void RebuildCustomerNode(ref XmlNode customerNode)
        {
            //Create Result XML Data
            XmlDocument xmlDoc = new XmlDocument();
            // The CardCode lookup uses the original node, but all changes are made to the copy
            // loaded on the next line. The caller's XML document is therefore left unchanged.
            XmlNode _nodeSeriesData = customerNode.SelectSingleNode(BSP_FIELD_CARD_CODE);
            xmlDoc.LoadXml(customerNode.OuterXml);

            //if no customer number send from BSP
            _sCurCustId = GetNextCustomerId(_sCustName);
            // GetNextCustomerId has already run a query and set _sCurCustId even when a CardCode
            // child exists. Only when that child is missing is it appended with the generated id.
            if (_nodeSeriesData == null)
            {
                _nodeSeriesData = xmlDoc.CreateElement(BSP_FIELD_CARD_CODE);
                _nodeSeriesData.InnerText = _sCurCustId;
                xmlDoc.SelectSingleNode(TRANSACTION_CUSTOMER).AppendChild(_nodeSeriesData);
            }

            // The returned node comes from the copy, and TRANSACTION_CUSTOMER is selected from its
            // root. The customer element must therefore match that path, or null is returned.
            customerNode = xmlDoc.SelectSingleNode(TRANSACTION_CUSTOMER);
        }

        /// <summary>
        /// Rebuild Contact
        /// </summary>
        /// <param name="customerNode">Customer Node</param>
        private void RebuildContact(ref XmlNode customerNode)
        {
            string sCLASS_METHOD = "RebuildContact()";
            LogMethodStarted(_sCLASS_NAME, sCLASS_METHOD);
            XmlDocument xmlDoc = new XmlDocument();
            // This works on a copy of the customer node. The caller's reference is replaced by the
            // copy's customer node at the end.
            xmlDoc.LoadXml(customerNode.OuterXml);
            //Card Holder should default to company name if blank

            XmlNode _nodeSeriesData = xmlDoc.SelectSingleNode("//Contact/Name");
            // If Name is missing, it is created from _sCustName under the XML_CONTACT element.
            // That element must exist, or AppendChild is called on null.
            if (_nodeSeriesData == null)
            {
                _nodeSeriesData = xmlDoc.CreateElement("Name");
                _nodeSeriesData.InnerText = _sCustName;
                xmlDoc.SelectSingleNode(string.Format("//{0}", XML_CONTACT)).AppendChild(_nodeSeriesData);
            }
            //If the contact name in the contacte is empty, pass the customer name to it.
            else if (string.IsNullOrEmpty(_nodeSeriesData.InnerText))
            {
                _nodeSeriesData.InnerText = _sCustName;
            }

            //Remove all the space and trim the name string
            string _strName = _nodeSeriesData.InnerText;
            // Names over 50 characters first lose their spaces and are cut to 50 only if still too
            // long. For example, 60 characters with 12 spaces become 48 and are kept whole, while
            // 60 with 5 spaces become 55 and are cut to the first 50.
            if (_strName.Length > 50)
            {
                _strName = _strName.Replace(" ", "");
                if (_strName.Length > 50)
                {
                    _strName = _strName.Substring(0, 50);
                }

            }
            _nodeSeriesData.InnerText = _strName;

            customerNode = xmlDoc.SelectSingleNode(TRANSACTION_CUSTOMER);
            LogMethodEnded(_sCLASS_NAME, sCLASS_METHOD);
        }

        /// <summary>
        ///  Get the next customer id
        /// </summary>
        /// <param name="sCustomerName">Customer name</param>
        /// <returns>Card Code</returns>
        private string GetNextCustomerId(string sCustomerName)
        {
            string sId = string.Empty;
            // All spaces are removed before the prefix is taken. For example, "Acme Corp" becomes
            // "AcmeCorp", which is padded to "AcmeCorp00".
            string sCustNameTemp = sCustomerName.Replace(" ", string.Empty);

            // The name part of the card code is always 10 characters, followed by a 5 digit sequence.
            if (sCustNameTemp.Length >= 10)
            {
                sCustNameTemp = sCustNameTemp.Substring(0, 10);
            }
            else
            {
                sCustNameTemp = sCustNameTemp.PadRight(10, '0');
            }
            // This returns the highest existing CardCode whose first 10 characters equal the
            // prefix in upper case. An empty string means none was found or the query failed.
            string strCustIdTemp = CheckCustNameExist(sCustNameTemp);
            

            if (!string.IsNullOrEmpty(strCustIdTemp))
            {
                // Characters 10 to 14 of the highest code are read as the sequence and increased
                // by one. For example, "ACMECORP0000007" gives "ACMECORP0000008". The highest code
                // must be at least 15 characters long with digits there, and 99999 plus one gives
                // six digits.
                string _sCardcodeSeq = (int.Parse(strCustIdTemp.Substring(10, 5)) + 1).ToString().PadLeft(5, '0');
                sId = sCustNameTemp.Trim().ToUpper() + _sCardcodeSeq;
            }
            else
            {
                // With no existing code for the prefix, the sequence starts at 00001. The prefix
                // is upper-cased, so "AcmeCorp00" becomes "ACMECORP0000001".
                sId = sCustNameTemp.Trim().ToUpper() + "00001";
            }

            return sId;

        }

        /// <summary>
        /// Check if the cust name is existed
        /// </summary>
        /// <param name="sCustName">Customer Name</param>
        /// <returns>Card Code</returns>
        private string CheckCustNameExist(string sCustName)
        {
            string sCLASS_METHOD = "CheckCustNameExist()";
            LogMethodStarted(_sCLASS_NAME, sCLASS_METHOD);
            string sCustId = String.Empty;

            SAPbobsCOM.Recordset _oRecordset = (SAPbobsCOM.Recordset)_oCompany.GetBusinessObject(SAPbobsCOM.BoObjectTypes.BoRecordset);

            // Find the maximum card code by its first 10 characters
            string sCommand = "select MAX([CardCode]) from [OCRD] where SUBSTRING([CardCode],1,10) = UPPER('{0}')";

            // The name goes through CheckNameforSQL before it is placed inside the quoted literal.
            // The SQL side upper-cases it for the comparison.
            sCommand = string.Format(sCommand, CheckNameforSQL(sCustName));

            bool isSuccess = ExecuteRecordset(ref _oRecordset, sCommand, sCLASS_METHOD);
            LogTrace(string.Format("SQL Execution Result: {0}", isSuccess));
            if (isSuccess)
            {
                // Only the first column of the first row is read, which is the MAX result. On
                // query failure sCustId stays empty, and the caller then starts the sequence at
                // 00001.
                sCustId = _oRecordset.Fields.Item(0).Value.ToString().Trim();
                LogTrace(string.Format("MaximumCustomerID = '{0}'", sCustId));
            }
            _oRecordset = null;

            LogMethodEnded(_sCLASS_NAME, sCLASS_METHOD);
            return sCustId;
        }

        /// <summary>
        /// Process the contact
        /// </summary>
        /// <param name="customerNode">Customer node</param>
        /// <param name="oContactEmployees">Contact employees</param>
        private void ProcessContact(XmlNode customerNode, ContactEmployees oContactEmployees)
        {
            string sCLASS_METHOD = "ProcessContact()";
            LogMethodStarted(_sCLASS_NAME, sCLASS_METHOD);
            //To check whether need to update the contact or add new contact to the customer
            int index = 0;

            Type type = typeof(IContactEmployees);

            // After this call, customerNode refers to the rebuilt copy, whose contact Name is
            // filled and at most 50 characters. The lookup below therefore uses the normalized
            // name.
            RebuildContact(ref customerNode);

            XmlNode contactNode = customerNode.SelectSingleNode(string.Format("//{0}", XML_CONTACT));

            //For new customer, that always need to add a new contact
            //otherwise, loop through the customer, try to find the contact which is need to be update
            if (!_bCustExist)
            {
                //First customer always to call add() for making one blank
                //http://answers.sap.com/thread/141466
                oContactEmployees.Add();
                oContactEmployees.SetCurrentLine(0);
            }
            else
            {
                index = 0;
                // Contacts are matched by Name against the contact node's Name child. If the loop
                // finishes without a break, index equals Count.
                for (; index < oContactEmployees.Count; index++)
                {
                    oContactEmployees.SetCurrentLine(index);
                    if (oContactEmployees.Name == contactNode.SelectSingleNode("Name").InnerText)
                    {
                        break;
                    }
                }
                if (index == oContactEmployees.Count)
                {
                    oContactEmployees.Add();
                    // The new line sits at the old Count, which is the value index holds after the
                    // loop without a match.
                    oContactEmployees.SetCurrentLine(index);
                }
            }

            //Loop through all the attribute/node in the contact node
            foreach (XmlNode n in contactNode.ChildNodes)
            {
                // Every contact child except DocType is written to the selected contact line. The
                // child's element name is used as the field.
                if (!n.Name.Equals("DocType"))
                {
                    SetValue(n.Name, n.InnerText, oContactEmployees, type);
                }
            }




            if (!_bCustExist && !_bAssignNextSAPCustomerNum && !_bSeriesAssigned)
            {
                //Only for generating ContactCode which will generate a blank one in the list and the actual one.
                oContactEmployees.SetCurrentLine(1);
                oContactEmployees.Name = "Blank";
            }

            LogMethodEnded(_sCLASS_NAME, sCLASS_METHOD);

        }

        #endregion

        #region "Update SAP Customer"

        /// <summary>
        /// Update the customer in SAP
        /// </summary>
        /// <param name="CustomerNode">Customer Node</param>
        /// <param name="ShipToAddressNode">ShipTo Address Node</param>
        /// <param name="BillToAddressNode">BillTo Address Node</param>
        /// <returns>Customer Id</returns>
        private string UpdateSAPCustomer(XmlNode CustomerNode, XmlNode ShipToAddressNode, XmlNode BillToAddressNode)
        {
            string sCLASS_METHOD = "UpdateSAPCustomer()";
            LogMethodStarted(_sCLASS_NAME, sCLASS_METHOD);

            string sCustomerId = string.Empty;

            try
            {
                string custTypeVal = string.Empty;
                int lRetCode = 0;
                const SAPbobsCOM.BoObjectTypes _oBoObject = SAPbobsCOM.BoObjectTypes.oBusinessPartners;
                SAPbobsCOM.BusinessPartners _oBusinessPartner = null;

                _oBusinessPartner = (SAPbobsCOM.BusinessPartners)_oCompany.GetBusinessObject(_oBoObject);
                // The partner is loaded by _sCardCode. If no partner has that code, no node is
                // processed, lRetCode stays 0 and the method goes on to read CardCode from the
                // unloaded object.
                if (_oBusinessPartner.GetByKey(_sCardCode))
                {
                    // This uses the same processors as creation. Because the customer exists here,
                    // address and contact lines are matched by name before new ones are appended.
                    ProcessCustomerNode(CustomerNode, _oBusinessPartner);

                    ProcessCustomerBillToAddressNode(BillToAddressNode, _oBusinessPartner.Addresses);

                    ProcessCustomerShipToAddressNode(ShipToAddressNode, _oBusinessPartner.Addresses);

                    // Update returns nonzero on failure. The message from GetLastError is then
                    // thrown and handled by the catch below.
                    lRetCode = _oBusinessPartner.Update();
                }

                if (lRetCode != 0)
                {
                    int lErrCode = 0;
                    string sErrMsg = string.Empty;
                    _oCompany.GetLastError(out lErrCode, out sErrMsg);
                    throw new Exception(sErrMsg);
                }

                sCustomerId = _oBusinessPartner.CardCode;
                _oBusinessPartner = null;

            }

            catch (Exception ex)
            {
                // The failure is logged and added to the response status list, preferring the
                // inner exception's message when there is one. It is then rethrown so the caller
                // also stops.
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

            LogMethodEnded(_sCLASS_NAME, sCLASS_METHOD);
            return sCustomerId;
        }
        #endregion


        #region "Check Cust existence via criteria"
        /// <summary>
        /// Determine whether the customer exists already
        /// The rules: 
        ///  1. According the customer criteria to determine whether the cust existed (default is cust name)
        ///  2. IF the criteria is cust name just call the CheckCustomerExist() method
        ///  3. IF the criteria comprithe with other items, it will join to the Contact(OCPR) table.
        ///     For the items(Criteria), has First Name, Last Name, EMail and Phone.
        /// </summary>
        private bool CheckCustomerExistByCriteria(XmlNode CustomerNode)
        {
            string sCLASS_METHOD = "CheckCustomerExistByCriteria()";
            LogMethodStarted(_sCLASS_NAME, sCLASS_METHOD);
            bool isExited = false;

            // The inner join to contacts means only partners with at least one contact can match
            // the criteria.
            string sCommand = "select [OCRD].[CardCode] from [OCRD] join [OCPR] on([OCRD].[CardCode]=[OCPR].[CardCode]) ";

            string sCondition = string.Empty;
            string sCriteriaNode = string.Empty;
            string sCriteriaValue = string.Empty;
            string sNode = string.Empty;

            // Blank criteria are only traced. The method returns false without running any query
            // or name check.
            if (string.IsNullOrEmpty(_sCustomerCriteria))
            {
                LogTrace(string.Format(MESSAGE_ERROR_BSP_NODE_BLANK, "Customer Criteria"));
            }
            else if(!_bCustNodeExist)    
            {

                // split criteria from the customer node
                foreach (string _ctr in _sCriteriaArr)
                {
                    // Criteria contains xml tag => get the value from XML
                    if (_sCustomerCriteria.IndexOf(_ctr) != -1)
                    {
                        // A criterion counts when its text occurs anywhere in _sCustomerCriteria.
                        // Its value is read from the Contact child named by getSAPNode, and that
                        // child must exist or InnerText throws.
                        XmlNode _node = CustomerNode.SelectSingleNode("Contact/" + getSAPNode(_ctr));

                        // Spaces are stripped and the text upper-cased, so "First Name" matches
                        // FIRSTNAME. Each recognised criterion adds an equality test, joined with
                        // "and". For example, first name plus email gives "where
                        // [OCPR].[FirstName]='...' and [OCPR].[E_MailL]='...'".
                        switch (_ctr.Replace(" ", string.Empty).ToUpper())
                        {
                            case "FIRSTNAME":
                                if (sCondition == string.Empty)
                                    sCondition = sCondition + "where [OCPR].[FirstName]='" + CheckNameforSQL(_node.InnerText.Trim()) + "'";
                                else
                                    sCondition = sCondition + " and [OCPR].[FirstName]='" + CheckNameforSQL(_node.InnerText.Trim()) + "'";
                                break;

                            case "LASTNAME":
                                if (sCondition == string.Empty)
                                    sCondition = sCondition + "where [OCPR].[LastName]='" + CheckNameforSQL(_node.InnerText.Trim()) + "'";
                                else
                                    sCondition = sCondition + " and [OCPR].[LastName]='" + CheckNameforSQL(_node.InnerText.Trim()) + "'";
                                break;

                            case "EMAIL":
                                if (sCondition == string.Empty)
                                    sCondition = sCondition + "where [OCPR].[E_MailL]='" + CheckNameforSQL(_node.InnerText.Trim()) + "'";
                                else
                                    sCondition = sCondition + " and [OCPR].[E_MailL]='" + CheckNameforSQL(_node.InnerText.Trim()) + "'";
                                break;

                            case "PHONE":
                                if (sCondition == string.Empty)
                                    sCondition = sCondition + "where [OCPR].[Tel1]='" + CheckNameforSQL(_node.InnerText.Trim()) + "'";
                                else
                                    sCondition = sCondition + " and [OCPR].[Tel1]='" + CheckNameforSQL(_node.InnerText.Trim()) + "'";
                                break;
                            // Criteria with other names add no condition.
                            default:
                                break;
                        }
                    }
                }

                SAPbobsCOM.Recordset _oRecordset = (SAPbobsCOM.Recordset)_oCompany.GetBusinessObject(SAPbobsCOM.BoObjectTypes.BoRecordset);

                sCommand += sCondition;
                sCommand = string.Format(sCommand);

                // When several partners match, the first row returned sets _sCardCode. With no
                // criteria matched, no query is run and the customer is reported as not existing.
                if (sCondition != string.Empty && ExecuteRecordset(ref _oRecordset, sCommand, sCLASS_METHOD) && _oRecordset.RecordCount != 0)
                {
                    _sCardCode = _oRecordset.Fields.Item(0).Value.ToString().Trim();
                    isExited = true;
                }

                _oRecordset = null;
            }
            else
            {
                // When _bCustNodeExist is set, existence is decided by CheckCustomerExist with the
                // customer name, and _sCardCode is not set here.
                isExited = CheckCustomerExist(_sCustName);
            }
            LogMethodEnded(_sCLASS_NAME, sCLASS_METHOD);
            return isExited;

        }
        #endregion
    }
}
