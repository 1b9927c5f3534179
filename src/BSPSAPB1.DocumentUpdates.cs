/*
 * Writes SAP Business One documents back from export-side XML and lot data, through the DI API
 * company object `_oCompany`. `UpdateITRLots` rewrites batch or serial rows on a stock transfer
 * from the shared update or rollback dictionaries and saves it. `UpdatePurchaseOrder` resolves a
 * purchase order by DocNum, merges and marks lines, updates the order, then runs direct SQL for
 * fields held in `_ManuallyUpadateFields`; server-busy failures feed shared retry counters. The
 * blanket agreement helpers copy XML elements onto header and item lines through `SetValue`. The
 * draft number helpers read, request and store the next draft number in `_oConfigSettings` and
 * persist changed configuration entries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using SAPbobsCOM;
using Obdalia.Int.Platform.BSPPlugin;

namespace Obdalia.Int.Platform.BSPSAPB1
{
    public partial class BSPSAPB1 : BSPBasePlugin
    {
        #region "Export"

        /// <summary>
        /// Overwrites the batch or serial rows of each transfer line that has an entry in the
        /// chosen dictionary, then saves the document. When `isRollBack` is false it uses
        /// `_dicITRLotsUpdate`, otherwise `_dicITRLotsRollBack`. Both dictionaries are keyed by the
        /// line's LineNum as a string. Rows are matched by position, so list entry i always lands
        /// on row i. A failed save logs which mode failed and throws with the company's last error
        /// message.
        /// </summary>
        private void UpdateITRLots(StockTransfer oITRDocument, bool isRollBack = false)
        {
            const string sMETHOD = "UpdateITRLots()";
            LogMethodStarted(_sCLASS_NAME, sMETHOD);
            Dictionary<string, List<ITRSerialBatch>> dicITRLots;
            if (!isRollBack)
            {
                dicITRLots = _dicITRLotsUpdate;
            }
            else
            {
                dicITRLots = _dicITRLotsRollBack;
            }

            // now update serials.batchs here instread of before updated
            for (int iDocLineIndex = 0; iDocLineIndex < oITRDocument.Lines.Count; iDocLineIndex++)
            {
                oITRDocument.Lines.SetCurrentLine(iDocLineIndex);
                // Dictionary keys are strings, so the numeric LineNum is turned into text to look
                // the line up.
                string lineNum = (oITRDocument.Lines.LineNum).ToString();

                if (dicITRLots.Keys.Contains(lineNum))
                {
                    
                    // The first lot entry alone decides whether the whole line is handled as
                    // batches or as serials.
                    if (dicITRLots[lineNum].FirstOrDefault().IsBatch)
                    {
                        // The row count is taken before any rows are added, so the append loop
                        // below knows where new rows start.
                        int batchLineCount = oITRDocument.Lines.BatchNumbers.Count;
                        for (int iDocbatchIndex = 0; iDocbatchIndex < oITRDocument.Lines.BatchNumbers.Count; iDocbatchIndex++)
                        {
                            oITRDocument.Lines.BatchNumbers.SetCurrentLine(iDocbatchIndex);
                            // Existing rows beyond the list length are blanked. For example, 3
                            // batch rows against 2 entries sets rows 0 and 1 and clears row 2 to
                            // an empty number with quantity 0.
                            if (iDocbatchIndex < dicITRLots[lineNum].Count)
                            {
                                if(dicITRLots[lineNum][iDocbatchIndex].SerialBatchNumber != oITRDocument.Lines.BatchNumbers.BatchNumber)
                                {
                                    oITRDocument.Lines.BatchNumbers.BatchNumber = dicITRLots[lineNum][iDocbatchIndex].SerialBatchNumber;
                                }
                                oITRDocument.Lines.BatchNumbers.Quantity = dicITRLots[lineNum][iDocbatchIndex].Qty;
                            }
                            else
                            {
                                oITRDocument.Lines.BatchNumbers.BatchNumber = string.Empty;
                                oITRDocument.Lines.BatchNumbers.Quantity = 0;
                            }
                        }
                        // When the list is longer than the existing rows, the extra entries are
                        // appended. For example, 1 row against 3 entries overwrites row 0, then
                        // Add runs twice, and each new row is filled as the current row.
                        if(batchLineCount < dicITRLots[lineNum].Count)
                        {
                            for (int iDocbatchLineIndex = batchLineCount; iDocbatchLineIndex < dicITRLots[lineNum].Count; iDocbatchLineIndex++)
                            {
                                oITRDocument.Lines.BatchNumbers.Add();
                                oITRDocument.Lines.BatchNumbers.BatchNumber = dicITRLots[lineNum][iDocbatchLineIndex].SerialBatchNumber;
                                oITRDocument.Lines.BatchNumbers.Quantity = dicITRLots[lineNum][iDocbatchLineIndex].Qty;
                            }
                        }
                        
                    }

                    else
                    {
                        // The serial branch follows the same positional overwrite, blank and
                        // append scheme as the batch branch, keyed on InternalSerialNumber.
                        int serialLineCount = oITRDocument.Lines.SerialNumbers.Count;
                        for (int iDocserialIndex = 0; iDocserialIndex < oITRDocument.Lines.SerialNumbers.Count; iDocserialIndex++)
                        {
                            oITRDocument.Lines.SerialNumbers.SetCurrentLine(iDocserialIndex);
                            if (iDocserialIndex < dicITRLots[lineNum].Count)
                            {
                                if (dicITRLots[lineNum][iDocserialIndex].SerialBatchNumber != oITRDocument.Lines.SerialNumbers.InternalSerialNumber)
                                {
                                    oITRDocument.Lines.SerialNumbers.InternalSerialNumber = dicITRLots[lineNum][iDocserialIndex].SerialBatchNumber;
                                }
                                // Overwritten serial rows get SystemSerialNumber -1 and the
                                // transfer line number as their base line. Appended rows only set
                                // the internal number and quantity.
                                oITRDocument.Lines.SerialNumbers.SystemSerialNumber = -1;
                                oITRDocument.Lines.SerialNumbers.BaseLineNumber = int.Parse(lineNum);
                            }
                            else
                            {
                                oITRDocument.Lines.SerialNumbers.InternalSerialNumber = string.Empty;
                                oITRDocument.Lines.SerialNumbers.SystemSerialNumber = -1;
                                oITRDocument.Lines.SerialNumbers.Quantity = 0;
                            }
                        }
                        if (serialLineCount < dicITRLots[lineNum].Count)
                        {
                            for (int iDocserialLineIndex = serialLineCount; iDocserialLineIndex < dicITRLots[lineNum].Count; iDocserialLineIndex++)
                            {
                                oITRDocument.Lines.SerialNumbers.Add();
                                oITRDocument.Lines.SerialNumbers.InternalSerialNumber = dicITRLots[lineNum][iDocserialLineIndex].SerialBatchNumber;
                                oITRDocument.Lines.SerialNumbers.Quantity = dicITRLots[lineNum][iDocserialLineIndex].Qty;
                            }
                        }
                        
                    }
                }
            }
            // A single Update saves every line touched above. A non-zero return code means the DI
            // API rejected the document.
            if (oITRDocument.Update() != 0)
            {
                if (isRollBack)
                {
                    LogMessage("RollBack failed");
                }
                else
                {
                    LogMessage("Update Serials/Batchs fail on Inventory Transfer Request");
                }
                int errorCode = 0;
                string errorMessage = string.Empty;
                _oCompany.GetLastError(out errorCode, out errorMessage);
                throw new Exception(errorMessage);
            }

            LogMethodEnded(_sCLASS_NAME, sMETHOD);
        }

        /// <summary>
        /// Loads a stock transfer by DocEntry into the caller's reference and reports whether the
        /// key was found. `oDocument` is replaced with a new business object even when the lookup
        /// fails. `sDocEntry` must be an integer string, because `int.Parse` throws otherwise.
        /// </summary>
        private bool CheckInventoryTransferRequest(ref StockTransfer oDocument, string sDocEntry, bool bUseDOcEntry = false)
        {
            const string sMETHOD = "CheckInventoryTransferRequest()";
            LogMethodStarted(_sCLASS_NAME, sMETHOD);
            bool flag = false;

            SAPbobsCOM.BoObjectTypes objectType = (SAPbobsCOM.BoObjectTypes)OBJECT_TYPE_INVENTORY_TRANSFER_REQUEST;
            oDocument = _oCompany.GetBusinessObject(objectType) as StockTransfer;
            if (oDocument.GetByKey(int.Parse(sDocEntry)))
            {
                flag = true;
            }

            LogMethodEnded(_sCLASS_NAME, sMETHOD);
            return flag;
        }

        /// <summary>
        /// Loads a pick list by its id and returns whether it exists. As a side effect it appends
        /// each distinct OrderEntry of its lines, as text, to the caller's `lstITREntries`. Values
        /// already in the list, including ones added before this call, are not added again.
        /// </summary>
        private bool CheckPickTicket(ref PickLists oDocument, string pickIdNo, List<string> lstITREntries)
        {
            const string sMETHOD = "CheckPickTicket()";
            LogMethodStarted(_sCLASS_NAME, sMETHOD);
            bool flag = false;

            SAPbobsCOM.BoObjectTypes objectType = (SAPbobsCOM.BoObjectTypes)BoObjectTypes.oPickLists;
            oDocument = (PickLists)_oCompany.GetBusinessObject(objectType);
            if (oDocument.GetByKey(int.Parse(pickIdNo)))
            {
                flag = true;
                for (int index = 0; index < oDocument.Lines.Count; index++)
                {
                    oDocument.Lines.SetCurrentLine(index);
                    if (!lstITREntries.Contains(oDocument.Lines.OrderEntry.ToString()))
                    {
                        lstITREntries.Add(oDocument.Lines.OrderEntry.ToString());
                    }
                }
            }

            LogMethodEnded(_sCLASS_NAME, sMETHOD);
            return flag;
        }

        //Issues with TK02 when BlanketAgreement type Item Balance , need to add updated fields
        private void ProcessHeaderBlanketAgreement(XmlNode xmlHeader, BlanketAgreement oBlanketAgreement)
        {
            // The card code is assigned directly, before the generic loop below runs.
            oBlanketAgreement.BPCode = xmlHeader[BSP_FIELD_CARD_CODE].InnerText;

            // Each of the three dates defaults to the current time only when its element is
            // absent. When present, the element is applied by the `SetValue` loop under its own
            // name.
            if (xmlHeader["StartDate"] == null)
            {
                oBlanketAgreement.StartDate = DateTime.Now;
            }
            if (xmlHeader["SigningDate"] == null)
            {
                oBlanketAgreement.SigningDate = DateTime.Now;
            }
            if (xmlHeader["EndDate"] == null)
            {
                oBlanketAgreement.EndDate = DateTime.Now;
            }

            SAPbobsCOM.Fields oFields = oBlanketAgreement.UserFields;
            // The user-field cache is built once per object and shared by every `SetValue` call
            // for it.
            Dictionary<string, int> cacheFieldDic = CreateCaheFieldDic(oFields);
            foreach (XmlNode xmlHeaderField in xmlHeader.ChildNodes)
            {
                // Every header child except DocType and BPL_IDAssignedToInvoice is applied,
                // including the card code element already assigned above.
                if (!xmlHeaderField.Name.Equals("DocType") && !xmlHeaderField.Name.Equals("BPL_IDAssignedToInvoice"))
                {
                    SetValue(xmlHeaderField.Name, xmlHeaderField.InnerText, oBlanketAgreement, typeof(IBlanketAgreement), oFields, cacheFieldDic);
                }
            }
            // Status is set after the loop, so approved wins over any Status element in the XML.
            oBlanketAgreement.Status = BlanketAgreementStatusEnum.asApproved;
        }

        //Issues with TK02 when BlanketAgreement type Item Balance , need to add updated fields
        private void ProcessLineBlanketAgreement(List<XmlNode> xmlLinesList, BlanketAgreement oBlanketAgreement)
        {
            // Each XML line adds a new item line to the agreement, so lines are always appended,
            // never matched to existing ones. The user-field cache is rebuilt for every new line.
            foreach (XmlNode xmlLine in xmlLinesList)
            {
                BlanketAgreements_ItemsLine oItemsLines = oBlanketAgreement.BlanketAgreements_ItemsLines.Add();
                SAPbobsCOM.Fields oFields = oItemsLines.UserFields;
                Dictionary<string, int> cacheFieldDic = CreateCaheFieldDic(oFields);
                
                foreach (XmlNode xmlField in xmlLine.ChildNodes)
                {
                    if (!xmlField.Name.Equals("DocType") && !xmlField.Name.Equals("BPL_IDAssignedToInvoice"))
                    {
                        SetValue(xmlField.Name, xmlField.InnerText, oItemsLines, typeof(IBlanketAgreements_ItemsLine), oFields, cacheFieldDic);
                    }
                }
            }
        }

        /// <summary>
        /// Updates an existing purchase order from an acknowledgement request. It maps DocNum to
        /// DocEntry by SQL, normalises the ASN type and merges kit lines with partner-level
        /// settings. It then applies header and lines and saves, unless the order is closed.
        /// Success adds a warning summary and an Info status; failures are logged and rethrown.
        /// </summary>
        private void UpdatePurchaseOrder(XmlNode xmlRequest)
        {
            const string sMETHOD = "UpdatePurchaseOrder()";
            LogMethodStarted(_sCLASS_NAME, sMETHOD);
            try
            {
                // Get header node
                XmlNode xmlHeader = xmlRequest.SelectSingleNode(string.Format("//{0}", XML_HEADER));

                // Get line node list
                List<XmlNode> xmlLinesList = xmlRequest.SelectNodes(string.Format("//{0}", XML_LINE)).Cast<XmlNode>().ToList();

                // Get DocNum
                string sDocNum = GetElementValue(xmlHeader, BSP_FIELD_DOC_NUM, string.Empty);
                string sql = @"SELECT [DocEntry] FROM [OPOR] WHERE [DocNum] = {0}";
                int iDocNum;
                // A non-numeric DocNum becomes the literal NULL, so `DocNum = NULL` matches no
                // row. This also keeps raw text out of the query; "1052" gives `... WHERE [DocNum]
                // = 1052`.
                string sDocNumValue = int.TryParse(sDocNum, out iDocNum) ? iDocNum.ToString() : "NULL";
                string sDocEntry = ExcuteGetValue(string.Format(sql, sDocNumValue), sMETHOD);
                XmlNode xmlDocEntry = xmlHeader.SelectSingleNode(BSP_FIELD_DOC_ENTRY);
                if (xmlDocEntry != null)
                {
                    // The request's DocEntry element, if present, is overwritten with the resolved
                    // key before `ProcessHeader` reads it.
                    xmlDocEntry.InnerText = sDocEntry;
                }

                // Mark PO kit item lines
                if (xmlHeader[BSP_FIELD_U_TRC_ASNT] != null)
                {
                    string asnTypeToImport = string.Empty;
                    string asnTypeFromExport = xmlHeader[BSP_FIELD_U_TRC_ASNT].InnerText;
                    if (!CheckAsnType(asnTypeFromExport, ref asnTypeToImport))
                    {
                        throw new Exception(string.Format(MESSAGE_INVALID_ASN_TYPE_EXPORT, asnTypeFromExport));
                    }
                    // Only the last space-separated word of the mapped ASN type is kept. A mapped
                    // value "A B" yields "B", and a last word of "NoASN" is written as "No ASN".
                    xmlHeader[BSP_FIELD_U_TRC_ASNT].InnerText = (asnTypeToImport.Split(' ').Last() == "NoASN" ? "No ASN" : asnTypeToImport.Split(' ').Last()); 
                }

                // Partner-level settings must be loaded for the card code before the two flags are
                // read. The flags then decide kit marking and line merging.
                GetPartnerLevelConfigSettings(xmlHeader[BSP_FIELD_CARD_CODE].InnerText, "Purchase Order Acknowledgement");
                bool bPrtnSetting = _oConfigSettings.GetBoolValue(FRAMEWORK_PARAM_PARTNER_LEVEL, false);
                bool bIncludeComponents = _oConfigSettings.GetBoolValue(FRAMEWORK_PARAM_INCLUDE_COMPONENTS, false, bPrtnSetting);
                List<string> lstPOLineNums = GetPOLineNums(sDocEntry);
                MarkKitItem(xmlLinesList, bIncludeComponents, string.Empty, bPrtnSetting);
                Dictionary<string, XmlNode> dicMergeItems = MergeLineItemsByLineNum(xmlLinesList, bIncludeComponents, lstPOLineNums);

                // Read PO
                SAPbobsCOM.BoObjectTypes objectType = (SAPbobsCOM.BoObjectTypes)OBJECT_TYPE_PURCHASEORDER;
                Documents oDocument = (Documents)_oCompany.GetBusinessObject(objectType);
                // A null DocEntry becomes 0 for the lookup.
                if (oDocument.GetByKey(int.Parse(sDocEntry ?? "0")))
                {
                    // bost_Open bost_Close bost_Paid
                    if(oDocument.DocumentStatus != BoStatus.bost_Close)
                    {
                        ProcessHeader(xmlHeader, oDocument, DOCUMENTTYPE_PO_ACKNOWLEDGMENT);
                        ProcessLines(xmlHeader, dicMergeItems.Values.ToList(), oDocument, DOCUMENTTYPE_PO_ACKNOWLEDGMENT, bPrtnSetting);

                        // Update
                        if (oDocument.Update() != 0)
                        {
                            int errorCode = 0;
                            string errorMessage = string.Empty;
                            _oCompany.GetLastError(out errorCode, out errorMessage);
                            throw new Exception(errorMessage);
                        }
                        //Update Manually Fields
                        ManuallyUpadateFields(sDocEntry, SAP_TABLE_PURCHASEORDER_TAX_EXTENSION, OBJECT_TYPE_PURCHASEORDER.ToString());
                        // Deal with non fatal error
                        WriteDocWarningMessage(_WarningMessageList, "Purchase Order Acknowledgement", sDocNum, oDocument.DocNum.ToString());
                        // Add advisory
                        _ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Info, STATUS_MESSAGE_OK, TransactionMode.Export, "Purchase Order Acknowledgement", sDocNum, oDocument.DocNum.ToString()));
                        oDocument = null;
                    }
                    else
                    {
                        throw new Exception(string.Format(MESSAGE_PURCHASE_ORDER_CANNOT_UPDATE,sDocNum));
                    }
                }
                else
                {
                    throw new Exception(string.Format(MESSAGE_PURCHASE_ORDER_DOESNOT_EXIST, sDocNum));
                }
            }
            catch (Exception ex)
            {
                LogException(ex);
                // 0x80010105	Application-defined or object-defined error.	Server busy, Please add "[interface name].Timeout: 480000" to[domain]_integration.properties override this, unit is millisecond
                if (ex.Message.Contains("0x80010105") || (ex.InnerException != null && ex.InnerException.Message.Contains("0x80010105")))
                {
                    _bEnableReprocessServerError = _oConfigSettings.GetBoolValue(FRAMEWORK_PARAM_ENABLE_SERVER_ERROR_RETRY, false, false);
                    var sDefaultServerErrorRetryTimes = _oConfigSettings.GetValue(FRAMEWORK_PARAM_SERVER_ERROR_RETRY_TIMES, string.Empty, false);
                    if (!string.IsNullOrEmpty(sDefaultServerErrorRetryTimes))
                    {
                        // A non-numeric retry setting leaves the limit at 0 through TryParse's out
                        // value, which disables the silent rethrow below.
                        int.TryParse(sDefaultServerErrorRetryTimes, out _iDefaultRoundTimes);
                    }

                    _bServerError = true;
                    _iServerErrorTimes++;
                }
                else
                {
                    _bServerError = false;
                }
                   

                // Within the retry limit the exception is rethrown without an Error status. With a
                // limit of 3, failures 1 to 3 rethrow silently, and the 4th also records an Error.
                // The inner message is preferred when present.
                if (_bEnableReprocessServerError && _bServerError && _iServerErrorTimes > 0 && _iServerErrorTimes <= _iDefaultRoundTimes)
                {
                    throw ex;
                } 
                else
                {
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
            LogMethodEnded(_sCLASS_NAME, sMETHOD);
        }

        /// <summary>
        /// Builds one UPDATE statement from the name/value pairs in `_ManuallyUpadateFields` and
        /// runs it against `sTable` for one document and object type. It does nothing when the
        /// dictionary is empty. Names are bracket-escaped and values quote-doubled, so {U_A: "x'y"}
        /// yields `SET [U_A] = 'x''y'`. The table placeholder {0} is filled only after the trace,
        /// so the log shows it unfilled. A failed query adds a Warning status and processing
        /// continues. The dictionary is cleared to null afterwards.
        /// </summary>
        private void ManuallyUpadateFields(string sKey, string sTable, string sObjectCode)
        {
            const string sMETHOD = "ManuallyUpadateFields()";
            if(_ManuallyUpadateFields.Keys.Count > 0)
            {
                string sql = @"UPDATE [{0}] SET ";
                bool bIsFirstField = true;
                foreach (string item in _ManuallyUpadateFields.Keys)
                {
                    if(!bIsFirstField)
                    {
                        sql += " , ";
                    }
                    sql += "[" + item.Replace("]", "]]") + "] = '" + _ManuallyUpadateFields[item].Replace("'", "''") + "'";
                    if(bIsFirstField)
                    {
                        bIsFirstField = false;
                    }
                }
                sql += " WHERE [DocEntry] = " + sKey + " AND [ObjectType] = " + sObjectCode;
                LogTrace(string.Format(EXCUTE_SQL_STRING, sMETHOD, sql));
                Recordset oRecordset = (Recordset)_oCompany.GetBusinessObject(BoObjectTypes.BoRecordset);
                try
                {
                    sql = string.Format(sql, sTable);
                    sql = CaseSensitive(sql);
                    oRecordset.DoQuery(sql);
                }
                catch (Exception)
                {
                    _ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Warning, "Failed to excute: " + sql, TransactionMode.Export));
                    // in design, no action required here, just skip
                }
                oRecordset = null;
                _ManuallyUpadateFields = null;
            }
        }

        /// <summary>
        /// Returns the highest draft DocNum for the given object type, or 0 when there is none.
        /// </summary>
        private int GetLatestDraftDocNum(string docType)
        {
            const string sMETHOD = "GetLatestDraftDocNum()";
            LogMethodStarted(_sCLASS_NAME, sMETHOD);
            int latestDocNum = 0;
            // The type is quote-doubled because it is concatenated into the SQL text. A null type
            // becomes an empty string.
            string sqlGetAllDraftDocNum = " select max(DocNum) as DocNum from ODRF where objtype =  '" + (docType ?? string.Empty).Replace("'", "''") + "'";
            Recordset oRecordSet = (Recordset)_oCompany.GetBusinessObject(BoObjectTypes.BoRecordset);
            oRecordSet.DoQuery(string.Format(sqlGetAllDraftDocNum, SAP_TABLE_DRAFT));
            if (!oRecordSet.EoF)
            {
                // MAX over no rows still returns one row, holding DBNull. Its ToString is empty,
                // and int.TryParse yields 0 for that.
                int.TryParse(oRecordSet.Fields.Item(0).Value.ToString(), out latestDocNum);
            }

            oRecordSet = null;
            LogMethodEnded(_sCLASS_NAME, sMETHOD);
            return latestDocNum;
        }

        /// <summary>
        /// Returns 0 when next-draft numbering is off. Otherwise it returns the configured number
        /// cast to int, which truncates, so 1500.9 becomes 1500.
        /// </summary>
        private int GetNextDraftDocNumOLD()
        {
            const string sMETHOD = "GetNextDraftDocNum()";
            LogMethodStarted(_sCLASS_NAME, sMETHOD);

            //Check use need to get next number not as part of doc search.
            bool bUseNextDocNo = _oConfigSettings.GetBoolValue(FRAMEWORK_PARAM_USE_NEXT_DRAFT_DOC_NO,false, true);

            LogTrace("bUseNextDocNo:" + bUseNextDocNo.ToString());
            if (!bUseNextDocNo)
            {
                return 0;
            }

            double dNextDocumentNumber = _oConfigSettings.GetDoubleValue(FRAMEWORK_PARAM_NEXT_DRAFT_DOC_NUM, 0.0, bUseNextDocNo);
            LogTrace("dNextDocumentNumber:" + dNextDocumentNumber.ToString());

            LogMethodEnded(_sCLASS_NAME, sMETHOD);

            return (int)dNextDocumentNumber;
        }

        /// <summary>
        /// Returns 0 when next-draft numbering is off. Otherwise it requests the next number for
        /// `_partnerId` and stores it back into the configuration. `Convert.ToInt32` throws when
        /// the returned text is not numeric.
        /// </summary>
        private int GetNextDraftDocNum(bool _bPrtnSetting)
        {
            const string sMETHOD = "GetNextDraftDocNum()";
            LogMethodStarted(_sCLASS_NAME, sMETHOD);

            //Check use need to get next number not as part of doc search.
            bool bUseNextDocNo = _oConfigSettings.GetBoolValue(FRAMEWORK_PARAM_USE_NEXT_DRAFT_DOC_NO, false, true);

            LogTrace("bUseNextDocNo:" + bUseNextDocNo.ToString());
            if (!bUseNextDocNo)
            {
                return 0;
            }

            string sNextDocumentNumber = RequestNextDocumentNumber(_partnerId, _bPrtnSetting, FRAMEWORK_PARAM_NEXT_DRAFT_DOC_NUM );
            _oConfigSettings.SetValue(FRAMEWORK_PARAM_NEXT_DRAFT_DOC_NUM, sNextDocumentNumber, bUseNextDocNo);

            return Convert.ToInt32(sNextDocumentNumber);
        }

        /// <summary>
        /// Stores `latestDocNum` as the next draft number and pushes every configuration entry
        /// marked updated, from index 1 upward, through `UpdateTransactionConfiguration`. It
        /// returns early, writing nothing, when the feature is off.
        /// </summary>
        private void SetNextDraftDocNum(int latestDocNum)
        {
            const string sMETHOD = "SetNextDraftDocNum()";
            LogMethodStarted(_sCLASS_NAME, sMETHOD);

            //Check use need to get next number not as part of doc search.
            bool bUseNextDocNo = _oConfigSettings.GetBoolValue(FRAMEWORK_PARAM_USE_NEXT_DRAFT_DOC_NO, false, true);
            if (!bUseNextDocNo)
            {
                return;
            }

            // Update framework paramter table "NextDraftDocNo.NextDocumentNumber"
            _oConfigSettings.SetValue(FRAMEWORK_PARAM_NEXT_DRAFT_DOC_NUM, latestDocNum.ToString(), bUseNextDocNo);

            // Update parameter table if need
            for (int index = 1; index < _oConfigSettings.Count; index++)
            {
                // Only entries flagged as updated are written back, each as its account id,
                // transaction type and full XML.
                if (_oConfigSettings.IsUpdated(index))
                {
                    LogTrace(@"DoExportTxns(): UpdateTransactionConfiguration; " + _oConfigSettings.GetAcctId(index) + @";" + _oConfigSettings.GetTxnType(index) + @";" + _oConfigSettings.GetXml(index).OuterXml);
                    UpdateTransactionConfiguration(_oConfigSettings.GetAcctId(index), _oConfigSettings.GetTxnType(index), _oConfigSettings.GetXml(index).OuterXml);
                }
            }

            LogMethodEnded(_sCLASS_NAME, sMETHOD);
        }
        #endregion

    }
}
