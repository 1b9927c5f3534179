/*
 * Builds the XML list responses for partners, ship-to addresses, items and transactions from SAP
 * Business One tables, and writes grouped XML for consolidated transactions. The four
 * request-driven writers follow the same sequence. ReadRequestParams fills the shared filter
 * fields, a SQL string is assembled from them, and ExecuteRecordset runs it on a DI API Recordset.
 * The rows are then streamed into the XmlWriter as one element per record, the COM recordset is
 * released, and a success ResponseStatus is added to _ResponseStatusList. ReadRequestParams has to
 * run before any SQL is built, because every filter value comes from the fields it sets.
 * WriteCosolidatedTxnsXml touches no database and only regroups TxnHeader objects that are already
 * in memory.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Obdalia.Int.Platform.BSPPlugin;
using System.Runtime.InteropServices;
using System;
using SAPbobsCOM;

namespace Obdalia.Int.Platform.BSPSAPB1 {
   public partial class BSPSAPB1:BSPBasePlugin {

      /// <summary>
      /// Groups the headers by ConsolidatedDocEntry and writes one Transaction element for each
      /// group that has at least two members. Each member's InitialEntry and DocNum go into a
      /// ConsolidatedTransaction child. For example, headers with ConsolidatedDocEntry "10", "10"
      /// and "11" produce a single Transaction keyed "10" plus prefix, holding two children, and
      /// header "11" is dropped. A null prefix concatenates as an empty string, so the keys stay
      /// unchanged.
      /// </summary>
      private void WriteCosolidatedTxnsXml(XmlWriter xmlWriter, List<TxnHeader> lstSubConsolidatedHeaders, string prefix = null) {
         string sMETHOD = "WriteCosolidatedTxnsXml()";
         LogMethodStarted(_sCLASS_NAME, sMETHOD);
         // An empty list writes nothing at all, not even the wrapper. If every group has only one
         // member, the wrapper is written but left empty.
         if(lstSubConsolidatedHeaders.Count > 0) {
            xmlWriter.WriteStartElement("ConsolidatedTransactions");
            foreach(string sConsoKey in lstSubConsolidatedHeaders.Select(hdr1 => hdr1.ConsolidatedDocEntry).Distinct().ToList()) {
               // Scans the whole list again for each distinct key, so the cost grows with the
               // number of headers times the number of distinct keys.
               List<TxnHeader> lstConsolidatedHeaders = lstSubConsolidatedHeaders.Where(hdr2 => hdr2.ConsolidatedDocEntry == sConsoKey).ToList();
               //Only if we have subconsolidated headers then we need to add transaction tag.
               if(lstConsolidatedHeaders.Count >= 2) {
                  xmlWriter.WriteStartElement(XML_TRANSACTION);
                  // The group key carries the same prefix as the member keys written below, so a
                  // reader can match the group to its members.
                  xmlWriter.WriteAttributeString(XML_TRANSACTION_KEY, sConsoKey + prefix);
                  foreach(TxnHeader objConsolidatedHeader in lstConsolidatedHeaders) {
                     xmlWriter.WriteStartElement("ConsolidatedTransaction");
                     // The same prefix is appended to each member's InitialEntry, keeping member
                     // keys in the same key space as the group key.
                     xmlWriter.WriteElementString(XML_TRANSACTION_KEY, objConsolidatedHeader.InitialEntry + prefix);
                     xmlWriter.WriteElementString(XML_TRANSACTION_ID, objConsolidatedHeader.DocNum);
                     xmlWriter.WriteEndElement();
                  }
                  xmlWriter.WriteEndElement();
               }
            }
            xmlWriter.WriteEndElement();
         }
         LogMethodEnded(_sCLASS_NAME, sMETHOD);
      }

      /// <summary>
      /// Method to write address Xml
      /// </summary>
      /// <param name="xmlRequest">XMLNode</param>
      /// <param name="xmlWriter">XmlTextWriter</param>
      private void WriteAddress(XmlNode xmlRequest, XmlTextWriter xmlWriter) {
         // The SQL below yields ten columns, and the loop reads them back by index 0 to 9, so the
         // column order in the SELECT must not change.
         string sMETHOD = "WriteAddress()";
         LogMethodStarted(_sCLASS_NAME, sMETHOD);
         //Read Request for searching address 
         ReadRequestParams(xmlRequest);

         //Initialize the varibales for database operations
         Recordset oRecordSet = null;
         // The recordset is a COM object from the company connection. It is released through
         // releaseCOMObj once the rows have been written.
         oRecordSet = (Recordset)_oCompany.GetBusinessObject(BoObjectTypes.BoRecordset);
         // Selects only ship-to addresses (AdresType 'S'). A null Block is mapped to an empty
         // string, and Address3 is always an empty literal. The query already contains a WHERE
         // clause, so every filter appended later is joined with SQL_AND.
         string sRequestSql = "SELECT [CRD1].[CardCode],[OCRD].[CardType],[CRD1].[Address] AS [AddressCode],"
                                  + "[CRD1].[Street] AS [Address1],CASE WHEN [CRD1].[Block] IS NULL THEN '' ELSE [CRD1].[Block] END AS [Address2],"
                                  + "'' AS [Address3],[CRD1].[City],[CRD1].[State],[CRD1].[ZipCode],[CRD1].[Country] FROM [CRD1] RIGHT OUTER JOIN [OCRD] ON [CRD1].[CardCode]=[OCRD].[CardCode]"
                                  + " WHERE [CRD1].[AdresType]='S'";
         // The partner type is compared after upper-casing. A vendor request filters on CardType
         // 'S', and any other value, including an empty one, falls back to customers ('C').
         if(_sPartnerType.ToUpper() == PARTNERTYPE_VENDOR) {
            sRequestSql = string.Format("{0} AND [OCRD].[CardType]='S'", sRequestSql);
         } else {
            sRequestSql = string.Format("{0} AND [OCRD].[CardType]='C'", sRequestSql);
         }

         // Appends the requested card-code match or range to the query. The field values come from
         // ReadRequestParams.
         BuildSqlBasedOnMatchCriterial<string>(ref sRequestSql, _MatchCriteria, "[CRD1].[CardCode]",
                               _sMatchSearchString, _sMatchRangeFromName, _sMatchRangeToName, SQL_AND);
         // Applies the second, exclusion-style criteria set to the address code rather than the
         // card code.
         BuildSqlBasedOnMatchCriterial<string>(ref sRequestSql, _ExMatchCriteria, "[CRD1].[Address]",
                             _sExMatchSearchString, _sExMatchRangeFromName, _sExMatchRangeToName, SQL_AND);
         // Nothing is written when the query fails, so the response then has no partner wrapper
         // element.
         if(ExecuteRecordset(ref oRecordSet, sRequestSql, sMETHOD)) {
            oRecordSet.MoveFirst();//Set the record pointer to starting record
            // The outer wrapper uses the same element name as each row, so the output has Partner
            // elements nested inside a single Partner element.
            xmlWriter.WriteStartElement(XML_PARTNER);
            while(!oRecordSet.EoF) {
               xmlWriter.WriteStartElement(XML_PARTNER);
               xmlWriter.WriteElementString(XML_PARTNER_NUMBER, oRecordSet.Fields.Item(0).Value.ToString().Trim());
               // The display name repeats the card code from column 0, because the query selects
               // no partner name.
               xmlWriter.WriteElementString(XML_DISPLAY_NAME, oRecordSet.Fields.Item(0).Value.ToString().Trim());
               xmlWriter.WriteElementString(XML_ADDRESS_CODE, oRecordSet.Fields.Item(2).Value.ToString().Trim());
               xmlWriter.WriteElementString(XML_ADDRESS1, oRecordSet.Fields.Item(3).Value.ToString().Trim());
               xmlWriter.WriteElementString(XML_ADDRESS2, oRecordSet.Fields.Item(4).Value.ToString().Trim());
               xmlWriter.WriteElementString(XML_ADDRESS3, oRecordSet.Fields.Item(5).Value.ToString().Trim());
               xmlWriter.WriteElementString(XML_CITY, oRecordSet.Fields.Item(6).Value.ToString().Trim());
               xmlWriter.WriteElementString(XML_STATE, oRecordSet.Fields.Item(7).Value.ToString().Trim());
               xmlWriter.WriteElementString(XML_ZIP, oRecordSet.Fields.Item(8).Value.ToString().Trim());
               xmlWriter.WriteElementString(XML_COUNTRY, oRecordSet.Fields.Item(9).Value.ToString().Trim());
               xmlWriter.WriteEndElement();
               //Set the record pointer to next			   
               oRecordSet.MoveNext();
            }
            xmlWriter.WriteEndElement();
         }
         // Release happens whether or not the query succeeded.
         releaseCOMObj(oRecordSet);
         // The success status is added even when ExecuteRecordset returned false.
         _ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Successful, STATUS_MESSAGE_ADDRESS_SUCCESSFUL, TransactionMode.List));
         LogMethodEnded(_sCLASS_NAME, sMETHOD);
      }

      /// <summary>
      /// Method to write  partner
      /// </summary>
      /// <param name="xmlRequest">XMLNode</param>
      /// <param name="xmlWriter">XmlTextWriter</param>
      private void WritePartner(XmlNode xmlRequest, XmlTextWriter xmlWriter) {
         // Lists business partners of one card type, ordered by card code, with optional match
         // filters on the code and on the consolidation parent.
         string sMETHOD = "WritePartner()";
         LogMethodStarted(_sCLASS_NAME, sMETHOD);
         //Read Request for searching partners
         ReadRequestParams(xmlRequest);
         // Initialize the variables for database opreations 
         Recordset oRecordSet = (Recordset)_oCompany.GetBusinessObject(BoObjectTypes.BoRecordset);
         string sRequestSql = string.Empty;
         // The {0} placeholder is filled before any filter is appended. This keeps braces in later
         // fragments away from string.Format.
         sRequestSql = "SELECT [CardCode] AS [PARTNER_NUMBER],[CardName] AS [PARTNER_NAME] FROM [OCRD] " +
                       " WHERE [CardType]='{0}'";
         //Only true BP's should be considered from the OCRD table.
         if(_sPartnerType.ToUpper() == PARTNERTYPE_VENDOR) {
            // A vendor request maps to CardType 'S', and every other partner type maps to 'C'.
            sRequestSql = string.Format(sRequestSql, "S");
         } else {
            sRequestSql = string.Format(sRequestSql, "C");
         }
         // The base query already ends in a WHERE condition, so this filter is joined with
         // SQL_AND.
         BuildSqlBasedOnMatchCriterial<string>(ref sRequestSql, _MatchCriteria, "[CardCode]",
                               _sMatchSearchString, _sMatchRangeFromName, _sMatchRangeToName, SQL_AND);

         // Filters on FatherCard, the consolidation parent of the partner, using its own match
         // string and range fields.
         BuildSqlBasedOnMatchCriterial<string>(ref sRequestSql, _sConsoBPMatchCriteria, "[FatherCard]",
              _sConsoBPMatchString, _sConsoBPMatchRangeFromName, _sConsoBPMatchRangeToName, SQL_AND);

         // ORDER BY is appended after all filters so that it stays the last clause of the
         // statement.
         sRequestSql = string.Format("{0} ORDER BY [CardCode]", sRequestSql);

         LogTrace(string.Format(REQUEST_STRING, sMETHOD, sRequestSql));

         //Execute the SQL in DB & process the response
         if(ExecuteRecordset(ref oRecordSet, sRequestSql, sMETHOD)) {

            oRecordSet.MoveFirst();//Set the record pointer to starting record
            // As in WriteAddress, the wrapper and each row share the XML_PARTNER element name.
            xmlWriter.WriteStartElement(XML_PARTNER);
            while(!oRecordSet.EoF) {
               xmlWriter.WriteStartElement(XML_PARTNER);
               xmlWriter.WriteElementString(XML_PARTNER_NUMBER, oRecordSet.Fields.Item(0).Value.ToString().Trim());
               xmlWriter.WriteElementString(XML_PARTNER_NAME, oRecordSet.Fields.Item(1).Value.ToString().Trim());
               xmlWriter.WriteEndElement();
               //Set the record pointer to next			   
               oRecordSet.MoveNext();
            }
            xmlWriter.WriteEndElement();
         }
         releaseCOMObj(oRecordSet);
         // The status is recorded regardless of the query outcome.
         _ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Successful, STATUS_MESSAGE_PARTNER_SUCCESSFUL, TransactionMode.List));
         LogMethodEnded(_sCLASS_NAME, sMETHOD);
      }

      /// <summary> 
      /// Method to write item
      /// </summary>
      /// <param name="xmlRequest">XMLNode</param>
      /// <param name="xmlWriter">XmlTextWriter</param> 
      private void WriteItem(XmlNode xmlRequest, XmlTextWriter xmlWriter) {
         string sMETHOD = " WriteItem()";
         LogMethodStarted(_sCLASS_NAME, sMETHOD);
         List<string> colItemList = new List<string>();
         string sItemTypeValue = string.Empty;
         // Starts as SQL_WHERE because the base item query has no WHERE clause. It switches to
         // SQL_AND once the first condition has been added.
         string sWhereOption = SQL_WHERE;
         //Read Request for searching items
         ReadRequestParams(xmlRequest);

         //Initialize the variables for database operations
         Recordset oRecordSet = (Recordset)_oCompany.GetBusinessObject(BoObjectTypes.BoRecordset);
         // Column order is ItemCode, ItemName, ItemType, CodeBars, group name. The writer loop
         // reads these positions by index.
         string sRequestSql = "SELECT [OITM].[ItemCode],[OITM].[ItemName],[OITM].[ItemType],[OITM].[CodeBars],[OITB].[ItmsGrpNam] FROM [OITM] RIGHT OUTER JOIN [OITB] ON [OITM].[ItmsGrpCod]=[OITB].[ItmsGrpCod]";
         // When the type is DOCUMENTTYPE_ALL, sItemTypeValue stays empty and no type condition is
         // added. Labor maps to 'L' and travel to 'T'. Items and any unrecognised value map to
         // 'I'.
         if(_sItemType != DOCUMENTTYPE_ALL) {
            switch(_sItemType) {
               case ITEM_TYPE_LABOR:
                  sItemTypeValue = "L";
                  break;
               case ITEM_TYPE_TRAVEL:
                  sItemTypeValue = "T";
                  break;
               case ITEM_TYPE_ITEMS:
               default:
                  sItemTypeValue = "I";
                  break;
            }
         }
         if(!string.IsNullOrEmpty(sItemTypeValue)) {
            colItemList.Add(string.Format(("[OITM].[ItemType]='{0}'"), sItemTypeValue));
         }
         // The group name is passed through EscapeCharacter before it is placed inside the quoted
         // literal.
         if(!string.IsNullOrEmpty(_sItemGroupType)) {
            colItemList.Add(string.Format(("[OITB].[ItmsGrpNam] ='{0}'"), EscapeCharacter(_sItemGroupType)));
         }
         // The first collected condition takes WHERE and the rest take AND. For example, travel
         // type plus group X gives "... WHERE [OITM].[ItemType]='T' AND [OITB].[ItmsGrpNam] ='X'".
         if(colItemList.Count > 0) {
            sRequestSql = string.Format("{0} {1} {2}", sRequestSql, sWhereOption, colItemList[0]);
            sWhereOption = SQL_AND;
            colItemList.RemoveAt(0);
         }
         foreach(string sItem in colItemList) {
            sRequestSql = string.Format("{0} {1} {2}", sRequestSql, sWhereOption, sItem);
         }
         // sWhereOption is passed so that the match criteria use WHERE when no earlier condition
         // exists, and AND otherwise.
         BuildSqlBasedOnMatchCriterial<string>(ref sRequestSql, _MatchCriteria, "[OITM].[ItemCode]",
                               _sMatchSearchString, _sMatchRangeFromName, _sMatchRangeToName, sWhereOption);

         if(ExecuteRecordset(ref oRecordSet, sRequestSql, sMETHOD)) {
            oRecordSet.MoveFirst();//Set the record pointer to starting record
            xmlWriter.WriteStartElement(XML_ITEM_IMPORT);
            while(!oRecordSet.EoF) {
               xmlWriter.WriteStartElement(XML_ITEM);
               // Writes the raw one-letter ItemType code from column 2 rather than the request's
               // type name.
               xmlWriter.WriteElementString(XML_ITEM_TYPE, oRecordSet.Fields.Item(2).Value.ToString().Trim());
               xmlWriter.WriteElementString(XML_SAP_ITEM_NUMBER, oRecordSet.Fields.Item(0).Value.ToString().Trim());
               xmlWriter.WriteElementString(XML_DESCRIPTION, oRecordSet.Fields.Item(1).Value.ToString().Trim());
               xmlWriter.WriteElementString(XML_UPC, oRecordSet.Fields.Item(3).Value.ToString().Trim());
               xmlWriter.WriteEndElement();
               //Set the record pointer to next			   
               oRecordSet.MoveNext();
            }
            xmlWriter.WriteEndElement();
         }
         releaseCOMObj(oRecordSet);
         // The success status is added whether or not the query ran.
         _ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Successful, "Item Successful", TransactionMode.List));
         LogMethodEnded(_sCLASS_NAME, sMETHOD);
      }

      /// <summary> 
      /// Method to write transaction
      /// </summary>
      /// <param name="xmlRequest">XMLNode</param>
      /// <param name="xmlWriter">XmlTextWriter</param> 
      #region ListAllTransaction
      private void WriteTransaction(XmlNode xmlRequest, XmlTextWriter xmlWriter) {
         // Builds one SELECT per requested document kind, combines them with UNION, and writes one
         // row per document. Each row gets a batch key suffix that depends on the document type.
         string sMETHOD = "WriteTransaction()";
         LogMethodStarted(_sCLASS_NAME, sMETHOD);

         List<ImportTxnInfo> lstImportTxnInfoList = new List<ImportTxnInfo>();
         // Collects the individual SELECT statements that are later joined with UNION, so each one
         // must return the same six columns in the same order.
         List<string> sqlList = new List<string>();
         string sRequestSql = string.Empty;
         // Stays empty throughout and is passed unchanged to every search-string builder.
         string sTransactionType = string.Empty;
         string sPickTicketsSql = string.Empty;
         string sInvTransferPickTicketsSql = string.Empty;

         // Placeholders: {0} is the header table, {1} is the literal written into DocumentType,
         // {2} is appended to both DocNum and DocEntry, and {3} is the object code matched in
         // NNM1. HANA uses CONCAT and TO_VARCHAR. The other branch uses + and CONVERT style 126,
         // so both produce an ISO-style date text. The columns are number, date, total, card code,
         // type label and entry, read later by indexes 0 to 5.
         string sHeaderRequestSql = (IsHanaDB() ? "SELECT CONCAT(CAST([{0}].[DocNum] AS NVARCHAR(25)),'{2}'), " : "SELECT CAST([{0}].[DocNum] AS NVARCHAR(25))+'{2}', ")
                                     + (IsHanaDB() ? "TO_VARCHAR([{0}].[DocDate], 'YYYY-MM-DD\"T\"HH24:MI:SS\"') AS [DOCDATE]," : "CONVERT(NVARCHAR(19),[{0}].[DocDate],126) AS [DOCDATE],")
                                     + "[{0}].[DocTotal],[{0}].[CardCode],"
                                     + "'{1}' AS [DocumentType], "
                                     + (IsHanaDB() ? "CONCAT(CAST([{0}].[DocEntry] AS NVARCHAR(25)),'{2}') " : "CAST([{0}].[DocEntry] AS NVARCHAR(25))+'{2}' ")
                                     + "FROM [{0}] LEFT OUTER JOIN [NNM1] ON [NNM1].[Series]=[{0}].[Series]"
                                     + " AND [NNM1].[ObjectCode] = '{3}'";
         //For Pick Tickets
         string sPickHeaderRequestSql = "SELECT DISTINCT CAST([OPKL].[AbsEntry] AS NVARCHAR(25)), "
                                     + (IsHanaDB() ? "TO_VARCHAR([OPKL].[PickDate], 'YYYY-MM-DD\"T\"HH24:MI:SS\"') AS [DOCDATE]," : "CONVERT(NVARCHAR(19), [OPKL].[PickDate], 126) AS [DOCDATE], ")
                                     + "0 , [ORDR].[U_TRC_3PL],"
                                     + "'Pick Tickets' AS [DocumentType], "
                                     + "Cast([OPKL].[AbsEntry] AS NVARCHAR(25)) "
                                     + "FROM [OPKL] INNER JOIN [PKL1] ON [PKL1].[AbsEntry]=[OPKL].[AbsEntry] "
                                     + "LEFT JOIN [ORDR] ON [ORDR].[DocEntry] = [PKL1].[OrderEntry]";

         //For Inventory Transfer Request - Pick List
         string sInvTransfPkHeaderRequestSql = "SELECT DISTINCT CAST([OPKL].[AbsEntry] AS NVARCHAR(25)), "
                                       + (IsHanaDB() ? "TO_VARCHAR([OPKL].[PickDate], 'YYYY-MM-DD\"T\"HH24:MI:SS\"') AS [DOCDATE]," : "CONVERT(NVARCHAR(19), [OPKL].[PickDate], 126) AS [DOCDATE], ")
                                       + "0 , [WTQ1].[WhsCode] AS [CardCode], "
                                       + "'Warehouse Stock Transfer Shipment Advice-Pick List' AS [DocumentType], "
                                       + "Cast([OPKL].[AbsEntry] AS NVARCHAR(25)) "
                                       + "FROM [OPKL] INNER JOIN [PKL1] ON [PKL1].[AbsEntry]=[OPKL].[AbsEntry] "
                                       + "LEFT JOIN [OWTQ] ON [OWTQ].[DocEntry] = [PKL1].[OrderEntry]"
                                       + "LEFT JOIN [WTQ1] ON [WTQ1].[DocEntry] = [PKL1].[OrderEntry]";

         //For Inventory Transfer Request, with the destination warehouse as partner
         string sAddressRequestSql = (IsHanaDB() ? "SELECT CONCAT(CAST([{0}].[DocNum] AS NVARCHAR(25)),'{2}'), " : "SELECT CAST([{0}].[DocNum] AS NVARCHAR(25))+'{2}', ")
                                     + (IsHanaDB() ? "TO_VARCHAR([{0}].[DocDate], 'YYYY-MM-DD\"T\"HH24:MI:SS\"') AS [DOCDATE]," : "CONVERT(NVARCHAR(19),[{0}].[DocDate],126) AS [DOCDATE],")
                                     + "0 , [{0}].[ToWhsCode] AS [CardCode],"
                                     + "'{1}' AS [DocumentType], "
                                     + (IsHanaDB() ? "CONCAT(CAST([{0}].[DocEntry] AS NVARCHAR(25)),'{2}') " : "CAST([{0}].[DocEntry] AS NVARCHAR(25))+'{2}' ")
                                     + "FROM [{0}] LEFT OUTER JOIN [NNM1] ON [NNM1].[Series]=[{0}].[Series]"
                                     + " AND [NNM1].[ObjectCode] = '{3}'";
         //Read Request for document type
         ReadRequestParams(xmlRequest);
         // The document type is compared after upper-casing. Most cases queue an ImportTxnInfo
         // entry, while the two pick-ticket cases build their SQL directly instead.
         switch(_sDocumentType.ToUpper()) {
            case DOCUMENTTYPE_INVOICE:
               // The arguments are header table, detail table, object type, the label that lands
               // in the DocumentType column, and false.
               lstImportTxnInfoList.Add(new ImportTxnInfo("OINV", "INV1", OBJECT_TYPE_INVOICE, "Invoice", default(bool)));
               break;
            case DOCUMENTTYPE_INVOICE_ALTERNATE:
               lstImportTxnInfoList.Add(new ImportTxnInfo("OINV", "INV1", OBJECT_TYPE_INVOICE, TRANSACTION_INVOICE_ALTERNATE, default(bool)));
               break;
            case DOCUMENTTYPE_SALES_ORDER:
               lstImportTxnInfoList.Add(new ImportTxnInfo(SAP_TABLE_SALESORDER, SAP_TABLE_SALESORDER_DETAIL, OBJECT_TYPE_SALESORDER, TRANSACTION_WAREHOUSE_SHIPPING_ORDER, default(bool)));
               break;
            case DOCUMENTTYPE_PO_ACKNOWLEDGMENT:
               lstImportTxnInfoList.Add(new ImportTxnInfo(SAP_TABLE_SALESORDER, SAP_TABLE_SALESORDER_DETAIL, OBJECT_TYPE_SALESORDER, "Purchase Order Acknowledgement", default(bool)));
               break;
            case DOCUMENTTYPE_ASN:
               lstImportTxnInfoList.Add(new ImportTxnInfo(SAP_TABLE_DELIVERY, SAP_TABLE_DELIVERY_DETAIL, OBJECT_TYPE_DELIVERY, TRANSACTION_DELIVERY, default(bool)));
               break;
            case DOCUMENTTYPE_ASN_ALTERNATE:
               lstImportTxnInfoList.Add(new ImportTxnInfo(SAP_TABLE_DELIVERY, SAP_TABLE_DELIVERY_DETAIL, OBJECT_TYPE_DELIVERY, TRANSACTION_DELIVERY_ALTERNATE, default(bool)));
               break;
            case DOCUMENTTYPE_CREDIT_MEMO:
               lstImportTxnInfoList.Add(new ImportTxnInfo(SAP_TABLE_CREDITMEMO, SAP_TABLE_CREDITMEMO_DETAIL, OBJECT_TYPE_CREDITMEMO, TRANSACTION_CREDIT_MEMO, default(bool)));
               break;
            case DOCUMENTTYPE_PICK_TICKET:
               // The pick-ticket query keeps the six-column shape but puts 0 in the total and the
               // sales order's U_TRC_3PL in the customer column. DISTINCT collapses the per-line
               // PKL1 rows to one per pick list.
               sPickTicketsSql = BuildPickTicketsSearchString(sPickHeaderRequestSql, sTransactionType, _sDocumentStatus);
               break;
            case DOCUMENTTYPE_INVENTORY_TRANSFER_PICK_TICKET:
               // The inventory transfer pick list uses the transfer request line's warehouse code
               // as the customer column and also puts 0 in the total.
               sInvTransferPickTicketsSql = BuildInventoryTransferPickTicketsSearchString(sInvTransfPkHeaderRequestSql, sTransactionType, _sDocumentStatus);
               break;
            case DOCUMENTTYPE_PURCHASE_ORDER_IMPORT:
               lstImportTxnInfoList.Add(new ImportTxnInfo(SAP_TABLE_PURCHASEORDER, SAP_TABLE_PURCHASEORDER_DETAIL, OBJECT_TYPE_PURCHASEORDER, "Purchase Order", default(bool)));
               break;
            case DOCUMENTTYPE_INVOICEFORITEM:
               lstImportTxnInfoList.Add(new ImportTxnInfo("OINV", "INV1", OBJECT_TYPE_INVOICE, TRANSACTION_INVOICE_ITEM, default(bool)));
               break;
            case DOCUMENTTYPE_INVOICEFORSERVICE:
               lstImportTxnInfoList.Add(new ImportTxnInfo("OINV", "INV1", OBJECT_TYPE_INVOICE, TRANSACTION_INVOICE_SERVICE, default(bool)));
               break;
            case DOCUMENTTYPE_INVENTORY_TRANSFER_REQUEST:
               lstImportTxnInfoList.Add(new ImportTxnInfo(SAP_TABLE_INVENTORY_TRANSFER, SAP_TABLE_INVENTORY_TRANSFER_DETAIL, OBJECT_TYPE_INVENTORY_TRANSFER_REQUEST, TRANSACTION_INVENTORY_TRANSFER, default(bool)));
               break;
            // DOCUMENTTYPE_ALL and any unrecognised type queue the listed document kinds and both
            // pick-ticket queries.
            case DOCUMENTTYPE_ALL:
            default:
               lstImportTxnInfoList.Add(new ImportTxnInfo("OINV", "INV1", OBJECT_TYPE_INVOICE, "Invoice", default(bool)));
               lstImportTxnInfoList.Add(new ImportTxnInfo("OINV", "INV1", OBJECT_TYPE_INVOICE, TRANSACTION_INVOICE_ALTERNATE, default(bool)));
               lstImportTxnInfoList.Add(new ImportTxnInfo(SAP_TABLE_SALESORDER, SAP_TABLE_SALESORDER_DETAIL, OBJECT_TYPE_SALESORDER, "Purchase Order Acknowledgement", default(bool)));
               lstImportTxnInfoList.Add(new ImportTxnInfo(SAP_TABLE_SALESORDER, SAP_TABLE_SALESORDER_DETAIL, OBJECT_TYPE_SALESORDER, TRANSACTION_WAREHOUSE_SHIPPING_ORDER, default(bool)));
               lstImportTxnInfoList.Add(new ImportTxnInfo(SAP_TABLE_DELIVERY, SAP_TABLE_DELIVERY_DETAIL, OBJECT_TYPE_DELIVERY, TRANSACTION_DELIVERY, default(bool)));
               lstImportTxnInfoList.Add(new ImportTxnInfo(SAP_TABLE_DELIVERY, SAP_TABLE_DELIVERY_DETAIL, OBJECT_TYPE_DELIVERY, TRANSACTION_DELIVERY_ALTERNATE, default(bool)));
               lstImportTxnInfoList.Add(new ImportTxnInfo(SAP_TABLE_CREDITMEMO, SAP_TABLE_CREDITMEMO_DETAIL, OBJECT_TYPE_CREDITMEMO, TRANSACTION_CREDIT_MEMO, default(bool)));
               lstImportTxnInfoList.Add(new ImportTxnInfo(SAP_TABLE_PURCHASEORDER, SAP_TABLE_PURCHASEORDER_DETAIL, OBJECT_TYPE_PURCHASEORDER, "Purchase Order", default(bool)));
               sPickTicketsSql = BuildPickTicketsSearchString(sPickHeaderRequestSql, sTransactionType, _sDocumentStatus);

               //Inventory Transfer 
               lstImportTxnInfoList.Add(new ImportTxnInfo(SAP_TABLE_INVENTORY_TRANSFER, SAP_TABLE_INVENTORY_TRANSFER_DETAIL, OBJECT_TYPE_INVENTORY_TRANSFER_REQUEST, TRANSACTION_INVENTORY_TRANSFER, default(bool)));
               sInvTransferPickTicketsSql = BuildInventoryTransferPickTicketsSearchString(sInvTransfPkHeaderRequestSql, sTransactionType, _sDocumentStatus);
               break;
         }

         // With no status filter, each non-transfer entry gets two queries: the regular one and
         // the variant built with true, which carries a Suffix. With a status filter, each entry
         // gets one query.
         foreach(ImportTxnInfo importTxnInfo in lstImportTxnInfoList) {
            ImportTxnInfo importTxnInfoCopy = importTxnInfo;
            ImportTxnInfo importDraftTxnInfo = new ImportTxnInfo(importTxnInfo, true);
            if(string.IsNullOrEmpty(_sDocumentStatus)) {
               // Inventory transfers use sAddressRequestSql, which reports ToWhsCode as the
               // customer and 0 as the total, and they never get the suffixed variant.
               if(importTxnInfo.TransactionType == TRANSACTION_INVENTORY_TRANSFER) {
                  //Inventory Transfer doesn't support Pick List, this special handle is created to query store shipment advice based on document status		      
                  sqlList.Add(BuildInventoryTransferSearchString(sAddressRequestSql,
                                           importTxnInfo.HeaderTable, importTxnInfo.AddressTable, importTxnInfo.ObjectType,
                                           sTransactionType, _sDocumentStatus, importTxnInfo.TransactionType, ""));
               } else {
                  sqlList.Add(BuildTransactionSearchString(sHeaderRequestSql,
                                          importTxnInfo.HeaderTable, importTxnInfo.AddressTable, importTxnInfo.ObjectType,
                                          sTransactionType, _sDocumentStatus, importTxnInfo.TransactionType, ""));
                  sqlList.Add(BuildTransactionSearchString(sHeaderRequestSql,
                         importDraftTxnInfo.HeaderTable, importDraftTxnInfo.AddressTable, importDraftTxnInfo.ObjectType,
                         sTransactionType, _sDocumentStatus, importDraftTxnInfo.TransactionType, importDraftTxnInfo.Suffix));
               }
            } else {
               if(importTxnInfo.TransactionType == TRANSACTION_INVENTORY_TRANSFER) {
                  //Inventory Transfer doesn't support Pick List, this special handle is created to query store shipment advice based on document status		      
                  sqlList.Add(BuildInventoryTransferSearchString(sAddressRequestSql,
                                           importTxnInfoCopy.HeaderTable, importTxnInfoCopy.AddressTable, importTxnInfoCopy.ObjectType,
                                           sTransactionType, _sDocumentStatus, importTxnInfoCopy.TransactionType, ""));
               } else {
                  // Only an exact DOCUMENTSTATUS_DRAFT status switches to the suffixed variant.
                  // Any other status keeps the regular entry and its Suffix.
                  if(_sDocumentStatus == DOCUMENTSTATUS_DRAFT) {
                     importTxnInfoCopy = importDraftTxnInfo;
                  }
                  sqlList.Add(BuildTransactionSearchString(sHeaderRequestSql,
                                                   importTxnInfoCopy.HeaderTable,
                                                   importTxnInfoCopy.AddressTable, importTxnInfoCopy.ObjectType,
                                                   sTransactionType, _sDocumentStatus, importTxnInfoCopy.TransactionType, importTxnInfoCopy.Suffix));
               }
            }
         }
         // Pick-ticket queries are added after all document queries, so they come last in the
         // UNION.
         if(!string.IsNullOrEmpty(sPickTicketsSql)) {
            sqlList.Add(sPickTicketsSql);
         }
         if(!string.IsNullOrEmpty(sInvTransferPickTicketsSql)) {
            sqlList.Add(sInvTransferPickTicketsSql);
         }

         // Each query is prefixed with " UNION ", and the first six characters are then removed.
         // For example, queries A and B give " UNION A UNION B", which becomes " A UNION B". UNION
         // also drops rows that are identical across queries.
         if(sqlList.Count > 1) {
            sqlList.ForEach(sql => {
               sRequestSql = sRequestSql + " UNION " + sql;
            });
            sRequestSql = sRequestSql.Remove(0, 6);
         } else {
            // A single query is used as it is, with no UNION.
            sRequestSql = sqlList.First();
         }

         //Initialize the variables for database operations
         Recordset oRecordSet = (Recordset)_oCompany.GetBusinessObject(BoObjectTypes.BoRecordset);

         //Execute the SQL in DB & process the response
         if(ExecuteRecordset(ref oRecordSet, sRequestSql, sMETHOD)) {
            oRecordSet.MoveFirst();//Set the record pointer to starting record
            // The wrapper and each row share the XML_TRANSACTIONS element name.
            xmlWriter.WriteStartElement(XML_TRANSACTIONS);
            while(!oRecordSet.EoF) {
               // Column 5 is the entry, including any {2} suffix from the query. A type-specific
               // suffix is appended to it, so a delivery with entry 57 gets key "57" followed by
               // SUFFIX_ASN. Types that match no branch keep the bare entry.
               string sBatchId = oRecordSet.Fields.Item(5).Value.ToString().Trim();
               string sTranTyp = oRecordSet.Fields.Item(4).Value.ToString().Trim();
               if(sTranTyp == TRANSACTION_WAREHOUSE_SHIPPING_ORDER) {
                  sBatchId += SUFFIX_WSO;
               } else if(sTranTyp == TRANSACTION_PICKTICKET) {
                  sBatchId += "-PT-WSO";
               } else if(sTranTyp == TRANSACTION_DELIVERY) {
                  sBatchId += SUFFIX_ASN;
               } else if(sTranTyp == TRANSACTION_DELIVERY_ALTERNATE) {
                  sBatchId += SUFFIX_ASN_ALT;
               } else if(sTranTyp == TRANSACTION_CREDIT_MEMO) {
                  sBatchId += SUFFIX_CM;
               } else if(sTranTyp == "Invoice" || sTranTyp == TRANSACTION_INVOICE_ITEM || sTranTyp == TRANSACTION_INVOICE_SERVICE) {
                  sBatchId += SUFFIX_INV;
               } else if(sTranTyp == TRANSACTION_INVOICE_ALTERNATE) {
                  sBatchId += SUFFIX_INV_ALT;
               } else if(sTranTyp == "Purchase Order") {
                  sBatchId += SUFFIX_PO;
               } else if(sTranTyp == "Purchase Order Acknowledgement") {
                  sBatchId += SUFFIX_POA;
               } else if(sTranTyp == TRANSACTION_INVENTORY_TRANSFER) {
                  sBatchId += SUFFIX_ITR;
               } else if(sTranTyp == TRANSACTION_INVENTORY_TRANSFER_PICK_TICKET) {
                  sBatchId += "-TR-PT";
               }
               xmlWriter.WriteStartElement(XML_TRANSACTIONS);
               //Invoices for items or services are reported as "Invoice"
               if(sTranTyp == TRANSACTION_INVOICE_ITEM || sTranTyp == TRANSACTION_INVOICE_SERVICE) {
                  xmlWriter.WriteElementString(XML_TRANSACTION_TYPE, "Invoice");
               } else {
                  xmlWriter.WriteElementString(XML_TRANSACTION_TYPE, sTranTyp);
               }
               // Transfers and transfer pick tickets always report "0". Other types use the
               // DocTotal text from column 2.
               string sAmount = (sTranTyp == TRANSACTION_INVENTORY_TRANSFER || sTranTyp == TRANSACTION_INVENTORY_TRANSFER_PICK_TICKET) ? "0" : oRecordSet.Fields.Item(2).Value.ToString().Trim();
               // Column 3 holds the card code, the 3PL field or a warehouse code, depending on
               // which query produced the row.
               string sCustomerName = oRecordSet.Fields.Item(3).Value.ToString().Trim();
               xmlWriter.WriteElementString(XML_TRANSACTION_KEY, sBatchId);
               // The ID is the document number from column 0, including any suffix added by the
               // query.
               xmlWriter.WriteElementString(XML_TRANSACTION_ID, oRecordSet.Fields.Item(0).Value.ToString().Trim());
               // The date is already a formatted string from the SQL, so it is written without
               // conversion.
               xmlWriter.WriteElementString(XML_TRANSACTION_DATE, oRecordSet.Fields.Item(1).Value.ToString().Trim());
               xmlWriter.WriteElementString(XML_TRANSACTION_AMOUNT, sAmount);
               xmlWriter.WriteElementString(XML_CUSTOMER_NAME, sCustomerName);
               xmlWriter.WriteEndElement();
               //Set the record pointer to next			   
               oRecordSet.MoveNext();
            }
            //Add the message to the response
            _ResponseStatusList.Add(new ResponseStatus(StatusSeverity.Successful, STATUS_MESSAGE_TRANSACTION_SUCCESSFUL, TransactionMode.List));
            // Unlike the other writers, this one adds its success status only when the query
            // executed.
            xmlWriter.WriteEndElement();
         }
         // The recordset is released on both paths.
         releaseCOMObj(oRecordSet);
         LogMethodEnded(_sCLASS_NAME, sMETHOD);
      }
      #endregion
   }
}
