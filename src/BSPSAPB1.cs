/*
 * Declares what the SAP Business One integration plugin class needs before any work starts: the
 * string keys that name its framework and catalog settings, the literal values that settings and
 * documents are compared against, SAP table and field names, XML element and attribute names,
 * message templates with placeholders, and the per-instance state. Almost everything is a
 * compile-time constant. The mutable fields keep their C# defaults (null, false or 0) until
 * something assigns them. The constructor runs the base constructor, writes a version line to the
 * trace, creates a new ConfigSettings, and only then calls InitializeLocalVariables, so that
 * object already exists when that method runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Obdalia.Int.Platform.BSPPlugin;
using SAPbobsCOM;
using BspAddon;
using Obdalia.Int.Platform.BSPSAPB1.Properties;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

namespace Obdalia.Int.Platform.BSPSAPB1
{
    public partial class BSPSAPB1 : BSPBasePlugin
    {
        /// <summary>
        /// Format string with two placeholders, filled in the constructor from
        /// Resources.BSPSAPB1_VERSION for {0} and Resources.SAPIntegration_Version for {1}. With
        /// the values A and B it traces "SAP Integration version: A, built for SAP Business One B".
        /// </summary>
        private const string INTEGRATION_VERSION = "SAP Integration version: {0}, built for SAP Business One {1}";
        #region Framework setting key
        //Company Setting
        private const string FRAMEWORK_PARAM_SQLSERVER                  = "SQLSERVER.SERVERNAME";
        /// <summary>
        /// Company connection keys. The SQL server keys share the dotted prefix SQLSERVER., while
        /// the SQL type, company database, SAP login and license server keys are bare words. The
        /// Fields region declares a string for each of them, from _sDatabaseServer through
        /// _sPasswordSecondary.
        /// </summary>
        private const string FRAMEWORK_PARAM_SQLUSER                    = "SQLSERVER.USERNAME";
        private const string FRAMEWORK_PARAM_SQLPASSWORD                = "SQLSERVER.PASSWORD";
        /// <summary>
        /// The expected values of this key appear to be the SQL_TYPE_ strings further down. These
        /// run from MSSQL through MSSQL2019, plus DB_2, SYBASE, MAXDB and HANADB.
        /// </summary>
        private const string FRAMEWORK_PARAM_SQLTYPE                    = "SQLTYPE";
        private const string FRAMEWORK_PARAM_COMPANYCODE                = "SAPDATABASE";
        private const string FRAMEWORK_PARAM_SAPUSERNAME                = "SAPUSERNAME";
        private const string FRAMEWORK_PARAM_SAPPASSWORD                = "SAPPASSWORD";
        private const string FRAMEWORK_PARAM_LICENSESEVER               = "LICENSESERVER";
        /// <summary>
        /// The secondary login keys are the primary key text with SEC appended. SAPUSERNAME is
        /// therefore a prefix of SAPUSERNAMESEC, so a StartsWith or Contains test on the shorter
        /// key also matches the longer one. Only an exact comparison keeps the primary and
        /// secondary logins apart.
        /// </summary>
        private const string FRAMEWORK_PARAM_SAPUSERNAME_SECONDARY      = "SAPUSERNAMESEC";
        private const string FRAMEWORK_PARAM_SAPPASSWORD_SECONDARY      = "SAPPASSWORDSEC";
        //Framework Setting
        private const string FRAMEWORK_PARAM_SOFILTERRANGE_NUMBER       = "SOFILTERRANGE.TXNSEARCHPERIODNUMBER";
        /// <summary>
        /// A count and a unit stored under one SOFILTERRANGE. prefix. The unit words DAY(S),
        /// WEEK(S) and MONTH(S) are declared as TRANSACTION_SEARCH_PERIOD_INTERVAL_ constants near
        /// the end. _sSOFilterRangeNumber and _sSOFilterRangeInterval are the fields that match
        /// this pair.
        /// </summary>
        private const string FRAMEWORK_PARAM_SOFILTERRANGE_INTERVAL     = "SOFILTERRANGE.TXNSEARCHPERIODINTERVAL";
        /// <summary>
        /// The key is singular, but the field that matches it, _sTransactionKeys, is plural.
        /// </summary>
        private const string FRAMEWORK_PARAM_TRANSACTIONKEY             = "TRANSACTIONKEY";
        private const string FRAMEWORK_PARAM_DOCUMENT_TYPE              = "DOCUMENTTYPE";
        private const string FRAMEWORK_PARAM_DOCUMENT_STATUS            = "DOCUMENTSTATUS";
        /// <summary>
        /// Several filters share one four-key shape under a common dotted prefix: .CRITERIA,
        /// .VALUE, .RANGEFROM and .RANGETO. MATCHNAME, EXMATCHNAME, DOCUMENTNUMBER,
        /// CONSOLIDATEDBPSYNC, UDF1, UDF2, UDF3 and UDF8 all follow it. The MATCHCRITERIA_
        /// constants hold the words NONE, STARTSWITH, CONTAINS, ENDSWITH and RANGE.
        /// </summary>
        private const string FRAMEWORK_PARAM_MATCHCRITERIA              = "MATCHNAME.CRITERIA";
        /// <summary>
        /// The ship-address filter has only CRITERIA and VALUE keys, with no range pair. Its
        /// SHIPADDR value words cover STARTSWITH, ENDSWITH and CONTAINS, with no NONE or RANGE.
        /// </summary>
        private const string FRAMEWORK_PARAM_SHIPADDR_CRITERIA          = "SHIPADDR.CRITERIA";
        private const string FRAMEWORK_PARAM_SHIPADDR_VALUE             = "SHIPADDR.VALUE";
        private const string FRAMEWORK_PARAM_SHIPTYPE                   = "SHIPTYPE";
        /// <summary>
        /// SHIPDATESELECTION sits beside a SHIPDUEDATE start and end key pair. The SHIPDUEDATE_
        /// words TODAY, TOMORROW, TODAYANDTOMORROW, THISWEEK and RANGE are declared later. TODAY is
        /// a prefix of TODAYANDTOMORROW, so only exact comparison tells those two apart.
        /// </summary>
        private const string FRAMEWORK_PARAM_SHIP_DATE_SELECTION        = "SHIPDATESELECTION";
        private const string FRAMEWORK_PARAM_SHIPDUEDATE_STARTDATE      = "SHIPDUEDATE.STARTDATE";
        private const string FRAMEWORK_PARAM_SHIPDUEDATE_ENDDATE        = "SHIPDUEDATE.ENDDATE";
        private const string FRAMEWORK_PARAM_ACTIVE_INACTIVE            = "ACTIVEINACTIVE";
        /// <summary>
        /// This key text, DOCUMENTNUMBER.CRITERIA, is declared again below as
        /// FRAMEWORK_PARAM_DOCUMENT_CRITERIA. Both names therefore address the same setting.
        /// </summary>
        private const string FRAMEWORK_PARAM_DOCCRITERIA                = "DOCUMENTNUMBER.CRITERIA";
        private const string FRAMEWORK_PARAM_EXMATCHCRITERIA            = "EXMATCHNAME.CRITERIA";
        private const string FRAMEWORK_PARAM_PARTNERTYPE                = "PARTNERTYPE";
        private const string FRAMEWORK_PARAM_CONSOBPMATCH_CRITERIA      = "CONSOLIDATEDBPSYNC.CRITERIA";
        private const string FRAMEWORK_PARAM_CONSOBPMATCH_VALUE         = "CONSOLIDATEDBPSYNC.VALUE";
        private const string FRAMEWORK_PARAM_CONSOBPMATCH_RANGE_FROMNAME= "CONSOLIDATEDBPSYNC.RANGEFROM";
        private const string FRAMEWORK_PARAM_CONSOBPMATCH_RANGE_TONAME  = "CONSOLIDATEDBPSYNC.RANGETO";
        /// <summary>
        /// From DocumentNumbering down to ExplodePickTicket, many keys are mixed case, while most
        /// others are upper case. String equality in .NET is case-sensitive by default, so wherever
        /// these keys are compared with == or Equals the exact casing has to match the stored name.
        /// </summary>
        private const string FRAMEWORK_PARAM_DocumentNumbering          = "DocumentNumbering";
        private const string FRAMEWORK_PARAM_ITEMTYPE                   = "ITEMTYPE";
        /// <summary>
        /// Singular ITEMTYPE and ITEMGRPTYPENAM are separate keys from the plural ITEMTYPES and
        /// ITEMGROUPS declared further down. _sItemType/_sItemGroupType and
        /// _sItemTypes/_sItemGroups mirror the two pairs.
        /// </summary>
        private const string FRAMEWORK_PARAM_ITEMGROUPTYPE              = "ITEMGRPTYPENAM";
        private const string FRAMEWORK_PARAM_MATCH_SEARCHSTRING         = "MATCHNAME.VALUE";
        private const string FRAMEWORK_PARAM_MATCH_RANGE_FROMNAME       = "MATCHNAME.RANGEFROM";
        private const string FRAMEWORK_PARAM_MATCH_RANGE_TONAME         = "MATCHNAME.RANGETO";
        /// <summary>
        /// DOCUMENTNUMBER.VALUE, .RANGEFROM and .RANGETO each appear twice in this block.
        /// FRAMEWORK_PARAM_DOCUMENT_VALUE, _STARTNUMBER and _ENDNUMBER repeat these three strings.
        /// Changing the text of one constant without its twin would make the two names point at
        /// different settings.
        /// </summary>
        private const string FRAMEWORK_PARAM_DOC_SEARCHSTRING           = "DOCUMENTNUMBER.VALUE";
        private const string FRAMEWORK_PARAM_DOC_RANGE_FROMNAME         = "DOCUMENTNUMBER.RANGEFROM";
        private const string FRAMEWORK_PARAM_DOC_RANGE_TONAME           = "DOCUMENTNUMBER.RANGETO";
        private const string FRAMEWORK_PARAM_EXMATCH_SEARCHSTRING       = "EXMATCHNAME.VALUE";
        private const string FRAMEWORK_PARAM_EXMATCH_RANGE_FROMNAME     = "EXMATCHNAME.RANGEFROM";
        private const string FRAMEWORK_PARAM_EXMATCH_RANGE_TONAME       = "EXMATCHNAME.RANGETO";
        private const string FRAMEWORK_PARAM_BUYERID_SEARCHSTRING       = "BUYERID.VALUE";
        /// <summary>
        /// Date filters come as start/end pairs only, with no criteria key. DOCUMENTDATE and
        /// SHIPDATE each get one pair here, and SHIPDUEDATE has its own pair above.
        /// </summary>
        private const string FRAMEWORK_PARAM_DOCUMENT_STARTDATE         = "DOCUMENTDATE.STARTDATE";
        private const string FRAMEWORK_PARAM_DOCUMENT_ENDDATE           = "DOCUMENTDATE.ENDDATE";
        private const string FRAMEWORK_PARAM_SHIPDATE_STARTDATE         = "SHIPDATE.STARTDATE";
        private const string FRAMEWORK_PARAM_SHIPDATE_ENDDATE           = "SHIPDATE.ENDDATE";
        /// <summary>
        /// Same key strings as DOC_RANGE_FROMNAME, DOC_RANGE_TONAME, DOC_SEARCHSTRING and
        /// DOCCRITERIA above. Reading through either set of names returns the same configured
        /// value.
        /// </summary>
        private const string FRAMEWORK_PARAM_DOCUMENT_STARTNUMBER       = "DOCUMENTNUMBER.RANGEFROM";
        private const string FRAMEWORK_PARAM_DOCUMENT_ENDNUMBER         = "DOCUMENTNUMBER.RANGETO";
        private const string FRAMEWORK_PARAM_DOCUMENT_VALUE             = "DOCUMENTNUMBER.VALUE";
        private const string FRAMEWORK_PARAM_DOCUMENT_CRITERIA          = "DOCUMENTNUMBER.CRITERIA";
        /// <summary>
        /// The option labels PRICE_SAP_PRICE, PRICE_EDI_PRICE and PRICE_VALIDATE, declared in the
        /// message region, share this PRICE theme. Their bracketed words, such as "(Warning)", are
        /// part of the literal text.
        /// </summary>
        private const string FRAMEWORK_PARAM_PRICE_VERIFICATION         = "PRICEVERIFICATION";
        private const string FRAMEWORK_PARAM_DUPLICATE_PO               = "DuplicatePO";
        private const string FRAMEWORK_PARAM_DUPLICATE_INV              = "DuplicateInvoice";
        private const string FRAMEWORK_PARAM_CREATE_SALES_DOCUMENT      = "CreatePOas";
        private const string FRAMEWORK_PARAM_SO_SERIES                  = "SOSeries";
        private const string FRAMEWORK_PARAM_PARTNER_LEVEL              = "UsePartnerLevelSettings";
        private const string FRAMEWORK_PARAM_CREATE_DROP_SHIP_PO        = "CreateDropShipPO";
        /// <summary>
        /// The values of ConsolidatedBy appear to be the five CONSOLIDATED_BY_ phrases further
        /// down. Those phrases include spaces and punctuation such as "No." and "NO.", so they must
        /// be matched character for character.
        /// </summary>
        private const string FRAMEWORK_PARAM_CONSOLIDATEDBY             = "ConsolidatedBy";
        private const string FRAMEWORK_PARAM_INCLUDEDRAFTDOCCONSO       = "IncludeDraftDocConso";
        private const string FRAMEWORK_PARAM_INCLUDE_COMPONENTS         = "IncludeComponents";
        private const string FRAMEWORK_PARAM_ASN_TYPE_ON_IMPORT         = "ASNTypeOnImport";
        /// <summary>
        /// Shares the prefix OverrideLotsAllocatedOn with the catalog key
        /// OverrideLotsAllocatedOnTransferRequest. The two keys differ only in their final word.
        /// </summary>
        private const string FRAMEWORK_PARAM_LOTOVERRIDE                = "OverrideLotsAllocatedOnSalesOrder";
        private const string FRAMEWORK_PARAM_ALLOW_DUPLICATE_TRACK      = "AllowDuplicateTrack";
        /// <summary>
        /// Unlike the keys around it, this constant holds the single letter "N" rather than a
        /// setting name.
        /// </summary>
        private const string FRAMEWORK_PARAM_NOTALLOWOVERSHIP           = "N";
        /// <summary>
        /// Customer creation keys. The Fields region declares _sCustomerCriteria, _sCustSeries,
        /// _bEnableCustomerCreation and _bAssignNextSAPCustomerNum, which match these names.
        /// </summary>
        private const string FRAMEWORK_PARAM_CUSTOMER_CRITERIA          = "CUSTOMERVERIFICATIONONEXPORT";
        private const string FRAMEWORK_PARAM_CUSTOMER_SERIES            = "CUSTOMERSERIES";
        private const string FRAMEWORK_PARAM_ENABLE_CUSTOMER_CREATION   = "ENABLECUSTOMERCREATIONONEXPORT";
        private const string FRAMEWORK_PARAM_ASSIGN_NEXT_BUSSINESS_PARTNER = "ASSIGNNEXTSAPBUSSINESSPARTNER";
        private const string FRAMEWORK_PARAM_PULL_SERIAL_NUMBER_UDF     = "PullSerialNumberUDF";
        /// <summary>
        /// These plural keys are mirrored by single string fields (_sItemTypes, _sItemGroups,
        /// _sTradingPartners, _sWhsLctns). Whatever list each one holds is therefore kept as one
        /// string.
        /// </summary>
        private const string FRAMEWORK_PARAM_ITEM_TYPES                 = "ITEMTYPES";
        private const string FRAMEWORK_PARAM_ITEM_GROUPS                = "ITEMGROUPS";
        private const string FRAMEWORK_PARAM_TRADING_PARTNERS           = "TRADINGPARTNERS";
        private const string FRAMEWORK_PARAM_WAREHOUSES_LOCATIONS       = "WAREHOUSESORLOCATIONS";
        /// <summary>
        /// SEARCHMETHOD appears to take the two spaced, mixed-case values "By Location" and "By
        /// Warehouse", declared as SEARCH_METHDO_ constants near the end.
        /// </summary>
        private const string FRAMEWORK_PARAM_SEARCH_METHOD              = "SEARCHMETHOD";
        /// <summary>
        /// PRICESOURCE pairs with the PRICE_SOURCE_ values "Last Purchase Price" and "Last
        /// Evaluated Price". MESSAGE_INVALID_PRICE_SOURCE reports a selected source that SAP does
        /// not have.
        /// </summary>
        private const string FRAMEWORK_PARAM_PRICE_SOURCE               = "PRICESOURCE";
        private const string FRAMEWORK_PARAM_SUM_QTY                    = "SUMQTY";
        private const string FRAMEWORK_PARAM_OPTIMIZE_XML               = "OPTIMIZEXML";

        /// <summary>
        /// UDF filter keys follow the same four-suffix shape as MATCHNAME. The Fields region has a
        /// SearchString, RangeFromName, RangeToName and Criteria string for each of UDF1, UDF2,
        /// UDF3 and UDF8.
        /// </summary>
        private const string FRAMEWORK_PARAM_UDF1_CRITERIA              = "UDF1.CRITERIA";
        private const string FRAMEWORK_PARAM_UDF1_SEARCHSTRING          = "UDF1.VALUE";
        private const string FRAMEWORK_PARAM_UDF1_RANGE_FROMNAME        = "UDF1.RANGEFROM";
        private const string FRAMEWORK_PARAM_UDF1_RANGE_TONAME          = "UDF1.RANGETO";
        private const string FRAMEWORK_PARAM_UDF2_CRITERIA              = "UDF2.CRITERIA";
        private const string FRAMEWORK_PARAM_UDF2_SEARCHSTRING          = "UDF2.VALUE";
        private const string FRAMEWORK_PARAM_UDF2_RANGE_FROMNAME        = "UDF2.RANGEFROM";
        private const string FRAMEWORK_PARAM_UDF2_RANGE_TONAME          = "UDF2.RANGETO";
        private const string FRAMEWORK_PARAM_UDF3_CRITERIA              = "UDF3.CRITERIA";
        private const string FRAMEWORK_PARAM_UDF3_SEARCHSTRING          = "UDF3.VALUE";
        private const string FRAMEWORK_PARAM_UDF3_RANGE_FROMNAME        = "UDF3.RANGEFROM";
        private const string FRAMEWORK_PARAM_UDF3_RANGE_TONAME          = "UDF3.RANGETO";
        /// <summary>
        /// The UDF8 keys are public, so code outside this class can reference them. The UDF1 to
        /// UDF3 keys are private.
        /// </summary>
        public const string FRAMEWORK_PARAM_UDF8_CRITERIA               = "UDF8.CRITERIA";
        public const string FRAMEWORK_PARAM_UDF8_SEARCHSTRING           = "UDF8.VALUE";
        public const string FRAMEWORK_PARAM_UDF8_RANGE_FROMNAME         = "UDF8.RANGEFROM";
        public const string FRAMEWORK_PARAM_UDF8_RANGE_TONAME           = "UDF8.RANGETO";
        /// <summary>
        /// A key that starts with a digit. _s3PLValues is its matching field.
        /// </summary>
        private const string FRAMEWORK_PARAM_3PL                        = "3PL";
        /// <summary>
        /// A flag and a count for retrying after server errors. They pair with
        /// _bEnableReprocessServerError and _iServerErrorTimes, and the count is an int that is 0
        /// until it is assigned.
        /// </summary>
        private const string FRAMEWORK_PARAM_ENABLE_SERVER_ERROR_RETRY  = "EnableServerErrorRetry";
        private const string FRAMEWORK_PARAM_SERVER_ERROR_RETRY_TIMES   = "ServerErrorRetryTimes";
        private const string FRAMEWORK_PARAM_DISABLESUPPCATNUM          = "DisableSuppCatNum";
        private const string FRAMEWORK_PARAM_EXPLODE_PICK_TICKET        = "ExplodePickTicket";
        /// <summary>
        /// The SOUpdateOptions values are given by SO_UPDATE_OPTION_REPLACE_ALL and
        /// SO_UPDATE_OPTION_UPDATE_CHANGED, "Replace All" and "Update Changed", both with spaces.
        /// </summary>
        private const string FRAMEWORK_SO_UPDATE_OPTION                 = "SOUpdateOptions";
        #endregion
        
        #region Catalog Setting Key

        /// <summary>
        /// Catalog keys are bare words with no dotted prefix. INTERVAL stands alone and is mirrored
        /// by the int field _iInterval.
        /// </summary>
        private const string FRAMEWORK_PARAM_INVENTORY_TYPE                     = "INVENTORYTYPE";
        private const string FRAMEWORK_PARAM_CATALOG_INTERVAL                   = "INTERVAL";
        /// <summary>
        /// The constant's name and its text differ. When tracing stored settings, search for the
        /// text AVAILABLEFORTRC; the field _bAvailableForPrivara is a bool.
        /// </summary>
        private const string FRAMEWORK_PARAM_CATALOG_AVAILABLE_FOR_PRIVARA          = "AVAILABLEFORTRC";
        private const string FRAMEWORK_PARAM_ADDITIONAL_ITEM_AND_PRICING_DATA   = "ADDITIONALITEMANDPRICINGDATA";
        private const string FRAMEWORK_PARAM_INCLUDE_SPECIAL_PRICING            = "INCLUDESPECIALPRICING";
        /// <summary>
        /// SPECIALPRICINGBP and PRICELISTS pair with _sSpecialPriceBP and _sPriceLists, and
        /// INCLUDESPECIALPRICING pairs with the bool _bPullSpecialPrice.
        /// </summary>
        private const string FRAMEWORK_PARAM_SPECIAL_PRICING_BP                 = "SPECIALPRICINGBP";
        private const string FRAMEWORK_PARAM_PRICE_LISTS                        = "PRICELISTS";
        private const string FRAMEWORK_PARAM_PROCESSRECORDEACHTIME              = "PROCESSRECORDEACHTIME";
        private const string FRAMEWORK_PARAM_LOTOVERWRITE                       = "OverrideLotsAllocatedOnTransferRequest";

        #endregion

        #region Paramerter value
        //sql type key
        private const string SQL_TYPE_MSSQL                                 = "MSSQL";
        private const string SQL_TYPE_DB_2                                  = "DB_2";
        private const string SQL_TYPE_SYBASE                                = "SYBASE";
        /// <summary>
        /// MSSQL is a prefix of every MSSQL20xx value. A StartsWith or Contains test on
        /// SQL_TYPE_MSSQL therefore matches all seven versioned values as well as plain MSSQL; only
        /// exact equality tells them apart.
        /// </summary>
        private const string SQL_TYPE_MSSQL2005                             = "MSSQL2005";
        private const string SQL_TYPE_MAXDB                                 = "MAXDB";
        private const string SQL_TYPE_MSSQL2008                             = "MSSQL2008";
        private const string SQL_TYPE_MSSQL2012                             = "MSSQL2012";
        private const string SQL_TYPE_MSSQL2014                             = "MSSQL2014";
        private const string SQL_TYPE_MSSQL2016                             = "MSSQL2016";
        private const string SQL_TYPE_MSSQL2017                             = "MSSQL2017";
        private const string SQL_TYPE_MSSQL2019                             = "MSSQL2019";
        private const string SQL_TYPE_HANADB                                = "HANADB";

        //Release 4

        private const string PARTNERTYPE_CUSTOMER                           = "CUSTOMER";
        /// <summary>
        /// The two partner kinds for the PARTNERTYPE key. _sPartnerType holds the matching setting.
        /// </summary>
        private const string PARTNERTYPE_VENDOR                             = "VENDOR";
        /// <summary>
        /// Document type values mix two styles. Some are upper-case tokens with no spaces, such as
        /// SALESORDER and PURCHASEORDER; others are spaced mixed-case phrases, such as "AR Invoice"
        /// and "Purchase Order". A value must be compared in the style it was declared in.
        /// </summary>
        private const string DOCUMENTTYPE_ALL                               = "ALL";
        private const string DOCUMENTTYPE_INVOICE                           = "INVOICE";
        /// <summary>
        /// INVOICE is a prefix of INVOICE-ALTERNATE, INVOICE(ITEMINVOICESONLY) and
        /// INVOICE(SERVICEINVOICESONLY). In the same way ADVANCESHIPNOTICE is a prefix of its
        /// -ALTERNATE form, so only exact comparison separates these.
        /// </summary>
        private const string DOCUMENTTYPE_INVOICE_ALTERNATE                 = "INVOICE-ALTERNATE";
        private const string DOCUMENTTYPE_SALES_ORDER                       = "SALESORDER";
        private const string DOCUMENTTYPE_DRAFT_SALES_ORDER                 = "DRAFTSALESORDER";
        private const string DOCUMENTTYPE_QUOTATION                         = "QUOTATION";
        private const string DOCUMENTTYPE_AR_INVOICE                        = "AR Invoice";
        private const string DOCUMENTTYPE_PO_ACKNOWLEDGMENT                 = "PURCHASEORDERACKNOWLEDGEMENT";
        private const string DOCUMENTTYPE_PO_CHANGE                         = "PURCHASEORDERCHANGE";
        private const string DOCUMENTTYPE_ASN                               = "ADVANCESHIPNOTICE";
        private const string DOCUMENTTYPE_ASN_ALTERNATE                     = "ADVANCESHIPNOTICE-ALTERNATE";
        /// <summary>
        /// Several document type strings equal transaction strings declared below. "Purchase
        /// Order", "Purchase Order Acknowledgement" and "Purchase Order Change" each appear under
        /// both prefixes, and DOCUMENTTYPE_AP_INVOICE has the same text "Invoice" as
        /// TRANSACTION_INVOICE_DEBIT.
        /// </summary>
        private const string DOCUMENTTYPE_PURCHASE_ORDER                    = "Purchase Order";
        private const string DOCUMENTTYPE_PURCHASE_ORDER_IMPORT             = "PURCHASEORDER";
        private const string DOCUMENTTYPE_CREDIT_MEMO                       = "CREDITMEMO";
        private const string DOCUMENTTYPE_WAREHOUSE_SHIPPING_ORDER          = "WAREHOUSESHIPPINGORDER";
        private const string DOCUMENTTYPE_WAREHOUSE_SHIPPING_ADVICE         = "WAREHOUSE SHIPPING ADVICE";
        private const string DOCUMENTTYPE_PICK_TICKET                       = "PICKTICKET";
        private const string DOCUMENTTYPE_PURCHASE_ORDER_ACKNOWLEDGEMENT    = "Purchase Order Acknowledgement";
        private const string DOCUMENTTYPE_PURCHASE_ORDER_CHANGE             = "Purchase Order Change"; 
        private const string DOCUMENTTYPE_ADVANCE_SHIP_NOTICE               = "ADVANCE SHIP NOTICE";
        private const string DOCUMENTTYPE_AP_INVOICE                        = "Invoice";
        private const string DOCUMENTTYPE_INVOICEFORITEM                    = "INVOICE(ITEMINVOICESONLY)";
        private const string DOCUMENTTYPE_INVOICEFORSERVICE                 = "INVOICE(SERVICEINVOICESONLY)";

        #region Inventory Transfer
        //Inventory Transfer
        private const string DOCUMENTTYPE_WAREHOUSE_STOCK_TRANSFER_RECEIPT_ADVICE = "Warehouse Stock Transfer Receipt Advice";
        /// <summary>
        /// The pick-list type is this value plus "-PICKLIST", so a StartsWith test on the
        /// shipment-advice type also matches the pick-list type.
        /// </summary>
        private const string DOCUMENTTYPE_INVENTORY_TRANSFER_REQUEST = "WAREHOUSESTOCKTRANSFERSHIPMENTADVICE";
        private const string DOCUMENTTYPE_INVENTORY_TRANSFER_PICK_TICKET = "WAREHOUSESTOCKTRANSFERSHIPMENTADVICE-PICKLIST";
        #endregion

        /// <summary>
        /// Transaction names are display-style phrases. Several are prefixes of others, such as
        /// "Invoice" of "Invoice-Alternate" and "Invoice Item", and "Delivery" of
        /// "Delivery-Alternate".
        /// </summary>
        private const string TRANSACTION_SALES_ORDER                        = "Sales Order";
        private const string TRANSACTION_CREDIT_MEMO                        = "Credit Memo";
        private const string TRANSACTION_INVOICE_DEBIT                      = "Invoice";
        private const string TRANSACTION_AR_INVOICE                         = "A/R Invoice";
        private const string TRANSACTION_INVOICE_ALTERNATE                  = "Invoice-Alternate";
        private const string TRANSACTION_DELIVERY                           = "Delivery";
        private const string TRANSACTION_DELIVERY_ALTERNATE                 = "Delivery-Alternate";
        private const string TRANSACTION_DRAFT_DELIVERY                     = "Draft Delivery";
        private const string TRANSACTION_PURCHASE_ORDER                     = "Purchase Order";
        private const string TRANSACTION_ADVANCE_SHIP_NOTICE                = "Advance Ship Notice";
        /// <summary>
        /// Each ASN variant is "Advance Ship Notice" plus a suffix, so all eight ASN transaction
        /// strings start with TRANSACTION_ADVANCE_SHIP_NOTICE. "Advance Ship Notice SOI" is also a
        /// prefix of the SOIP and SOITP variants, so a StartsWith test for SOI matches three of
        /// them.
        /// </summary>
        private const string TRANSACTION_ADVANCE_SHIP_NOTICE_SOI            = "Advance Ship Notice SOI";
        private const string TRANSACTION_ADVANCE_SHIP_NOTICE_SOPI           = "Advance Ship Notice SOPI";
        private const string TRANSACTION_ADVANCE_SHIP_NOTICE_SOIP           = "Advance Ship Notice SOIP";
        private const string TRANSACTION_ADVANCE_SHIP_NOTICE_SOTPI          = "Advance Ship Notice SOTPI";
        private const string TRANSACTION_ADVANCE_SHIP_NOTICE_SOITP          = "Advance Ship Notice SOITP";
        private const string TRANSACTION_ADVANCE_SHIP_NOTICE_ALTERNATE      = "Advance Ship Notice-Alternate";
        private const string TRANSACTION_ADVANCE_SHIP_NOTICE_NOASN          = "Advance Ship Notice NoASN";
        private const string TRANSACTION_PURCHASE_ORDER_ACKNOWLEDGEMENT     = "Purchase Order Acknowledgement";
        private const string TRANSACTION_PURCHASE_ORDER_CHANGE              = "Purchase Order Change";
        private const string TRANSACTION_WAREHOUSE_SHIPPING_ORDER           = "Warehouse Shipping Order";
        private const string TRANSACTION_WAREHOUSE_SHIPPING_ADVICE          = "Warehouse Shipping Advice";
        private const string TRANSACTION_PICKTICKET                         = "Pick Tickets";
        private const string TRANSACTION_INVOICE_ITEM                       = "Invoice Item";
        private const string TRANSACTION_INVOICE_SERVICE                    = "Invoice Service";
        private const string TRANSACTION_CUSTOMER                           = "Customer";
        private const string TRANSACTION_INVENTORY_REPORT                   = "InventoryReport";
        /// <summary>
        /// The pick-list transaction is this phrase plus "-Pick List", the same prefix overlap as
        /// in the document type pair above.
        /// </summary>
        private const string TRANSACTION_INVENTORY_TRANSFER                 = "Warehouse Stock Transfer Shipment Advice";
        private const string TRANSACTION_INVENTORY_TRANSFER_PICK_TICKET     = "Warehouse Stock Transfer Shipment Advice-Pick List";
        /// <summary>
        /// Ship due date choices. RANGE has the same text as MATCHCRITERIA_RANGE, and TODAY is a
        /// prefix of TODAYANDTOMORROW.
        /// </summary>
        private const string SHIPDUEDATE_TODAY                              = "TODAY";
        private const string SHIPDUEDATE_TOMORROW                           = "TOMORROW";
        private const string SHIPDUEDATE_TODAYANDTOMORROW                   = "TODAYANDTOMORROW";
        private const string SHIPDUEDATE_THISWEEK                           = "THISWEEK";
        private const string SHIPDUEDATE_RANGE                              = "RANGE";
        /// <summary>
        /// These three address-match words have the same text as MATCHCRITERIA_STARTSWITH,
        /// _ENDSWITH and _CONTAINS.
        /// </summary>
        private const string SHIPADDRSTARTSWITH                             = "STARTSWITH";
        private const string SHIPADDRENDSWITH                               = "ENDSWITH";
        private const string SHIPADDRCONTAINS                               = "CONTAINS";
        /// <summary>
        /// Each descriptive ASN label matches, through its name suffix, an ASN_ADDON_ code and a
        /// TRANSACTION_ADVANCE_SHIP_NOTICE_ variant. For example, ASN_SOTPI "PALLET PICK AND PACK"
        /// goes with ASN_ADDON_SOTPI "SOTPI" and "Advance Ship Notice SOTPI". ASN_NOASN has no
        /// add-on code counterpart.
        /// </summary>
        private const string ASN_SOI                                        = "NO PACK";
        private const string ASN_SOPI                                       = "PICK AND PACK";
        private const string ASN_SOIP                                       = "STANDARD";
        private const string ASN_SOTPI                                      = "PALLET PICK AND PACK";
        private const string ASN_SOITP                                      = "PALLET STANDARD";
        private const string ASN_NOASN                                      = "NO ASN";
        /// <summary>
        /// "SOI" is a substring of "SOIP" and "SOITP". A Contains test on ASN_ADDON_SOI therefore
        /// matches three codes, while exact equality matches one.
        /// </summary>
        private const string ASN_ADDON_SOI                                  = "SOI";
        private const string ASN_ADDON_SOPI                                 = "SOPI";
        private const string ASN_ADDON_SOIP                                 = "SOIP";
        private const string ASN_ADDON_SOTPI                                = "SOTPI";
        private const string ASN_ADDON_SOITP                                = "SOITP";

        // DocumentStatus
        private const string DOCUMENTSTATUS_OPEN                            = "OPEN";
        private const string DOCUMENTSTATUS_OPEN_PRINTED                    = "OPEN-PRINTED";
        private const string DOCUMENTSTATUS_CANCELLED                       = "CANCELLED";
        private const string DOCUMENTSTATUS_CLOSED                          = "CLOSED";
        private const string DOCUMENTSTATUS_DRAFT                           = "DRAFT";
        private const string DOCUMENTSTATUS_UNAPPROVED                      = "UNAPPROVED";
        /// <summary>
        /// Every pick ticket status is "PICKTICKET-" plus a state. Its first part is the same text
        /// as DOCUMENTTYPE_PICK_TICKET, so all five start with that document type string.
        /// </summary>
        private const string PICKTICKETSTATUS_RELEASED                      = "PICKTICKET-RELEASED";
        private const string PICKTICKETSTATUS_PICKED                        = "PICKTICKET-PICKED";
        private const string PICKTICKETSTATUS_CLOSED                        = "PICKTICKET-CLOSED";
        private const string PICKTICKETSTATUS_PARTIALLYPICKED               = "PICKTICKET-PARTIALLYPICKED";
        private const string PICKTICKETSTATUS_PARTIALLYDELIVERY             = "PICKTICKET-PARTIALLYDELIVERY";
        //Release 6
        /// <summary>
        /// SAP Object Type
        /// </summary>
        private const int OBJECT_TYPE_INVOICE = 13;
        /// <summary>
        /// Integer codes, unlike the string constants around them. The name beside each one gives
        /// the document kind it stands for, and the inventory transfer request code declared below
        /// is far larger than the rest.
        /// </summary>
        private const int OBJECT_TYPE_CREDITMEMO = 14;
        private const int OBJECT_TYPE_DELIVERY = 15;
        private const int OBJECT_TYPE_SALESORDER = 17;
        private const int OBJECT_TYPE_GOODRCPPO = 20;
        private const int OBJECT_TYPE_PURCHASEORDER = 22;
        private const int OBJECT_TYPE_QUOTATION = 23;
        //Release 7
        //Inventory Transfer
        private const int OBJECT_TYPE_INVENTORY_TRANSFER_REQUEST = 1250000001;

        /// <summary>
        /// Item Types
        /// </summary>
        private const string ITEM_TYPE_ITEMS = "ITEMS";
        /// <summary>
        /// Item type words. Together with ITEMS they form the three values in this group, all upper
        /// case.
        /// </summary>
        private const string ITEM_TYPE_LABOR = "LABOR";
        private const string ITEM_TYPE_TRAVEL = "TRAVEL";

        #endregion Paramerter value

        #region sap table
        /// <summary>
        /// Table names follow a visible pattern. A header table starts with O and its line table
        /// drops the O and adds 1, as in ORDR/RDR1, ODLN/DLN1, OQUT/QUT1, ORIN/RIN1, OPOR/POR1,
        /// ODRF/DRF1 and OWTQ/WTQ1. OINV/INV1 follows the same shape.
        /// </summary>
        private const string SAP_TABLE_DRAFT                                = "ODRF";
        private const string SAP_TABLE_DRAFT_DETAIL                         = "DRF1";
        private const string SAP_TABLE_INVOICE                              = "OINV";
        private const string SAP_TABLE_INVOICE_DETAIL                       = "INV1";
        private const string SAP_TABLE_SALESORDER                           = "ORDR";
        private const string SAP_TABLE_SALESORDER_DETAIL                    = "RDR1";
        private const string SAP_TABLE_DELIVERY                             = "ODLN";
        private const string SAP_TABLE_DELIVERY_DETAIL                      = "DLN1";
        /// <summary>
        /// OITL and ITL1 are named here as the serial head and detail pair. ITL1 carries the 1
        /// suffix like the line tables above.
        /// </summary>
        private const string SAP_TABLE_SERIAL_HEAD                          = "OITL";
        private const string SAP_TABLE_SERIAL_DETAIL                        = "ITL1";
        private const string SAP_TABLE_QUOTATION                            = "OQUT";
        private const string SAP_TABLE_QUOTATION_DETAIL                     = "QUT1";
        //Release 4
        private const string SAP_TABLE_ARINVOICE                            = "OINV";
        /// <summary>
        /// SAP_TABLE_ARINVOICE and its detail repeat OINV and INV1 from SAP_TABLE_INVOICE, so both
        /// constant names point at the same tables.
        /// </summary>
        private const string SAP_TABLE_ARINVOICE_DETAIL                     = "INV1";
        private const string SAP_TABLE_CREDITMEMO                           = "ORIN";
        private const string SAP_TABLE_CREDITMEMO_DETAIL                    = "RIN1";
        private const string SAP_TABLE_PURCHASEORDER                        = "OPOR";
        /// <summary>
        /// The goods receipt header OPDN has no detail constant declared alongside it, unlike the
        /// other headers in this group.
        /// </summary>
        private const string SAP_TABLE_GOODRECEIPTSPO                       = "OPDN";
        private const string SAP_TABLE_PURCHASEORDER_DETAIL                 = "POR1";
        /// <summary>
        /// OCRD is declared again as SAP_TABLE_CUSTOMER. CRD1 follows the header/line pattern as
        /// its address table.
        /// </summary>
        private const string SAP_TABLE_BUSINESSPARTNER                      = "OCRD";
        private const string SAP_TABLE_WAREHOUSE                            = "OWHS";

        #region Inventory Transfer
        //Inventory Transfer
        private const string SAP_TABLE_INVENTORY_TRANSFER                   = "OWTQ";
        private const string SAP_TABLE_INVENTORY_TRANSFER_DETAIL            = "WTQ1";
        #endregion

        private const string SAP_TABLE_BP_ADDRESS                           = "CRD1";
        /// <summary>
        /// The package tables use the 7 and 8 suffixes on the delivery root DLN instead of 1. DLN7
        /// is the package table and DLN8 holds the package items.
        /// </summary>
        private const string SAP_TABLE_PACKAGE                              = "DLN7";
        private const string SAP_TABLE_PACKAGE_ITEM                         = "DLN8";
        private const string SAP_TABLE_ITEM_LOT                             = "OSRN";
        private const string SAP_TABLE_ITEM_BATCH                           = "OBTN";
        /// <summary>
        /// Tax extension tables use the suffix 12 on five document roots: POR, DRF, RDR, QUT and
        /// INV.
        /// </summary>
        private const string SAP_TABLE_PURCHASEORDER_TAX_EXTENSION          = "POR12";
        private const string SAP_TABLE_DRAFT_TAX_EXTENSION                  = "DRF12";
        private const string SAP_TABLE_SALESORDER_TAX_EXTENSION             = "RDR12";
        private const string SAP_TABLE_QUOTATION_TAX_EXTENSION              = "QUT12";
        private const string SAP_TABLE_ARINVOICE_TAX_EXTENSION              = "INV12";
        private const string SAP_TABLE_CUSTOMER                             = "OCRD";
        private const string SAP_TABLE_CUSTOMER_FIELD                       = "CUFD";

        #endregion

        #region Suffix
        /// <summary>
        /// Hyphen-led tags, one per document kind. "-ASN" is a prefix of "-ASN-ALT" and "-INV" of
        /// "-INV-ALT", so a StartsWith or Contains test on the short form also matches the
        /// alternate. EndsWith on the short form does not.
        /// </summary>
        private const string SUFFIX_DRAFT                                   = "-Draft";
        private const string SUFFIX_WSO                                     = "-WSO";
        private const string SUFFIX_PT                                      = "-PT";
        private const string SUFFIX_ASN                                     = "-ASN";
        private const string SUFFIX_ASN_ALT                                 = "-ASN-ALT";
        private const string SUFFIX_PO                                      = "-PO";
        private const string SUFFIX_POA                                     = "-POA";
        private const string SUFFIX_CM                                      = "-CM";
        private const string SUFFIX_INV                                     = "-INV";
        private const string SUFFIX_INV_ALT                                 = "-INV-ALT";
        private const string SUFFIX_SO                                      = "-SO";
        /// <summary>
        /// The only public suffix in this group, so code outside this class can reference it.
        /// </summary>
        public const string SUFFIX_ITR                                      = "-TR";
        #endregion

        #region Match Criteria

        /// <summary>
        /// Match criteria words used under the .CRITERIA keys. RANGE is the word that goes with the
        /// .RANGEFROM/.RANGETO keys, and NONE is the only one that does not name a string test.
        /// </summary>
        private const string MATCHCRITERIA_NONE                             = "NONE";
        private const string MATCHCRITERIA_STARTSWITH                       = "STARTSWITH";
        private const string MATCHCRITERIA_CONTAINS                         = "CONTAINS";
        private const string MATCHCRITERIA_ENDSWITH                         = "ENDSWITH";
        private const string MATCHCRITERIA_RANGE                            = "RANGE";

        #endregion

        #region Framework Response

        /// <summary>
        /// Names for the framework response XML. Constants ending in _NODE or DATA_NODE name
        /// elements and those ending in _ATTRIBUTE name attributes: Status on the root, Mode on
        /// ResponseData, and StatusCode, StatusSeverity and StatusMessage on ResponseStatus.
        /// </summary>
        private const string FRAMEWORK_RESPONSE_NODE                        = "TcBspFrameworkResponse";
        private const string RESPONSE_STATUS_ATTRIBUTE                      = "Status";
        private const string RESPONSE_DATA_NODE                             = "ResponseData";
        private const string RESPONSE_DATA_MODE_ATTRIBUTE                   = "Mode";
        private const string RESPONSE_STATUS_NODE                           = "ResponseStatus";
        private const string STATUSCODE_ATTRIBUTE                           = "StatusCode";
        private const string STATUSSEVERITY_ATTRIBUTE                       = "StatusSeverity";
        private const string STATUSMESSAGE_ATTRIBUTE                        = "StatusMessage";

        #endregion Framework Response

        #region Consolidated By

        /// <summary>
        /// Consolidation choices. The last two both mention the bill of lading but differ in
        /// abbreviation and capitalisation ("No." versus "NO."), so they must be matched exactly.
        /// </summary>
        private const string CONSOLIDATED_BY_PO_NUM                         = "Purchase Order Number";
        private const string CONSOLIDATED_BY_PO_STORE_NUM                   = "PO Number and Consol Store Number";
        private const string CONSOLIDATED_BY_STORE_NUM                      = "Consol Store Number";
        private const string CONSOLIDATED_BY_BOL_NUM                        = "Bill of Lading number";
        private const string CONSOLIDATED_BY_BOL_STORE_NUM                  = "Bill of Lading No. and Consol Store NO.";

        #endregion Consolidated By

        /// <summary>
        /// Verbatim literal equal to this class's namespace plus its name. Renaming the class or
        /// the namespace does not update it.
        /// </summary>
        private const string _sCLASS_NAME = @"Obdalia.Int.Platform.BSPSAPB1.BSPSAPB1";
        /// <summary>
        /// One placeholder for the setting key. string.Format with FRAMEWORK_PARAM_SQLSERVER gives
        /// "SAP integration setting SQLSERVER.SERVERNAME is empty."
        /// </summary>
        private const string MSG_SAP_INTEGRATION_SETTING_ENPTY              = "SAP integration setting {0} is empty.";


        #region XML
        /// <summary>
        /// XML names are case-sensitive under the XML standard. "Line" and "Lines" are different
        /// elements, as are "Header" and "Shipment". The spelling here has to match the documents
        /// exactly.
        /// </summary>
        private const string XML_HEADER                                     = "Header";
        private const string XML_LINE                                       = "Line";
        private const string XML_LINES                                      = "Lines";
        private const string XML_LINE_TYPE                                  = "LineType";
        private const string XML_SHIPMENT                                   = "Shipment";
        private const string XML_ORDER                                      = "Order";
        /// <summary>
        /// XML_ITEM_ASN is "Item", while XML_ITEM below is "ITEM". They differ only in case, so in
        /// XML they name two different elements.
        /// </summary>
        private const string XML_ITEM_ASN                                   = "Item";
        private const string XML_PACK                                       = "Pack";
        private const string XML_TARE                                       = "Tare";
        private const string XML_LOT                                        = "Lot";
        private const string XML_BIN_ALLOCATION                             = "BinAllocation";
        private const string XML_CONTACT                                    = "Contact";
        private const string XML_QUANTITY                                   = "Quantity";
        /// <summary>
        /// Same text as BSP_FIELD_ALLOW_OVERSHIP, "AllowOvership". The XML name and the field name
        /// stay aligned only while both strings are kept equal.
        /// </summary>
        private const string XML_ALLOWOVERSHIP                              = "AllowOvership";
        private const string XML_SHIP_TO_ADDRESS                            = "ShipToAddress";
        private const string XML_BILL_TO_ADDRESS                            = "BillToAddress";
        private const string XML_SHIP_FROM_ADDRESS                          = "ShipFromAddress";
        private const string XML_ADDITIONAL_EXPENSES                        = "AdditionalExpenses";
        //Release6
        private const string XML_INVENTORY_REPORT                           = "Inventory Report";

        //Item Import
        private const string XML_ITEM_IMPORT                                = "ITEM_IMPORT";
        /// <summary>
        /// Item import names are upper case with underscores, unlike the PascalCase names in the
        /// transaction block. ITEM is distinct from "Item" used for ASN items.
        /// </summary>
        private const string XML_ITEM                                       = "ITEM";
        private const string XML_ITEM_TYPE                                  = "ITEM_TYPE";
        private const string XML_SAP_ITEM_NUMBER                            = "SAP_ITEM_NUMBER";
        private const string XML_DESCRIPTION                                = "DESCRIPTION";
        private const string XML_UPC                                        = "UPC";

        //partner
        private const string XML_PARTNER                                    = "Partner";
        /// <summary>
        /// Partner and address element names are short upper-case codes. Both the partner number
        /// and the partner name begin with CUST.
        /// </summary>
        private const string XML_PARTNER_NUMBER                             = "CUSTNMBR";
        private const string XML_PARTNER_NAME                               = "CUSTNAME";
        private const string XML_DISPLAY_NAME                               = "DISPLAYNAME";

        //address
        private const string XML_ADDRESS_CODE                               = "ADRSCODE";
        /// <summary>
        /// The address lines are numbered ADDRESS1 to ADDRESS3. Each element name is upper case, as
        /// in the partner block.
        /// </summary>
        private const string XML_ADDRESS1                                   = "ADDRESS1";
        private const string XML_ADDRESS2                                   = "ADDRESS2";
        private const string XML_ADDRESS3                                   = "ADDRESS3";
        private const string XML_CITY                                       = "CITY";
        private const string XML_STATE                                      = "STATE";
        private const string XML_ZIP                                        = "ZIP";
        private const string XML_COUNTRY                                    = "COUNTRY";

        //transaction
        private const string XML_TRANSACTIONS                               = "Transactions";
        /// <summary>
        /// "Transactions" is the plural of "Transaction". Each of the remaining names here begins
        /// with "Transaction" except CustomerName.
        /// </summary>
        private const string XML_TRANSACTION                                = "Transaction";
        private const string XML_TRANSACTION_TYPE                           = "TransactionType";
        private const string XML_TRANSACTION_KEY                            = "TransactionKey";
        private const string XML_TRANSACTION_ID                             = "TransactionID";
        private const string XML_TRANSACTION_DATE                           = "TransactionDate";
        private const string XML_TRANSACTION_AMOUNT                         = "TransactionAmount";
        private const string XML_CUSTOMER_NAME                              = "CustomerName";
        /// <summary>
        /// Uses the U_ prefix that SAP Business One gives user-defined fields. The same prefix
        /// appears on the BSP_FIELD_U_PRIVARA_ and BSP_FIELD_U_TRC_ names below.
        /// </summary>
        private const string XML_PALLET_ID                                  = "U_PRIVARA_PalletID";

        #endregion

        #region status message
        /// <summary>
        /// Fixed status texts with no placeholders, so they can be used without string.Format.
        /// </summary>
        private const string STATUS_MESSAGE_CONNECTION_SUCCESSFUL           = "Connection Successful";
        private const string STATUS_MESSAGE_ADDRESS_SUCCESSFUL              = "Address Successful";
        private const string STATUS_MESSAGE_PARTNER_SUCCESSFUL              = "Parnter Successful";
        private const string STATUS_MESSAGE_ITEM_SUCCESSFUL                 = "Item Successful";
        private const string STATUS_MESSAGE_TRANSACTION_SUCCESSFUL          = "Transaction Successful";
        private const string STATUS_MESSAGE_FAILURE                         = "Transaction Failed";
        private const string STATUS_MESSAGE_OK                              = "Status OK";
        #endregion

        #region log type
        /// <summary>
        /// Trace formats with a label in {0} and the payload in {1}. With "GetItems" and a query
        /// text, EXCUTE_SQL_STRING gives "GetItems Excute SQL : " followed by that query.
        /// </summary>
        private const string REQUEST_STRING                                 = "{0} xmlRequest : {1}";
        private const string RESPONSE_STRING                                = "{0} xmlResponse : {1}";
        private const string EXCUTE_SQL_STRING                              = "{0} Excute SQL : {1}";
        private const string EXCUTE_SP_STRING                               = "{0} Excute Stored Procedure : {1}";
        private const string SQL_RESULT_STRING                              = "{0} SQL result : {1}";
        #endregion
        
        #region sql
        /// <summary>
        /// Three placeholders: columns, table, and a trailing clause.
        /// string.Format(SQL_SELECT_STRING, "CardCode", "OCRD", "WHERE CardCode = 'C1'") gives
        /// "SELECT CardCode FROM OCRD WITH (NOLOCK) WHERE CardCode = 'C1'". WITH (NOLOCK) is SQL
        /// Server table-hint syntax, and SQL_SELECT_ITEM_STRING is the same shape without the hint.
        /// </summary>
        private const string SQL_SELECT_STRING                              = "SELECT {0} FROM {1} WITH (NOLOCK) {2}";
        private const string SQL_SELECT_ITEM_STRING                         = "SELECT {0} FROM {1} {2}";
        #endregion
        
        #region sql
        /// <summary>
        /// Bare keywords with no surrounding spaces. Code that joins them into {2} of the select
        /// formats has to add the spaces itself, for example "WHERE" + " " + condition.
        /// </summary>
        private const string SQL_WHERE                                      = "WHERE";
        private const string SQL_AND                                        = "AND";
        #endregion

        #region sap table
        /// <summary>
        /// Field name strings. Several pair up, such as DocEntry with DocNum and BaseEntry with
        /// BaseLine. WhsCode and WarehouseCode are two different strings, so one cannot stand in
        /// for the other in a lookup.
        /// </summary>
        private const string BSP_FIELD_CARD_CODE                            = "CardCode";
        private const string BSP_FIELD_ITEM_CODE                            = "ItemCode";
        private const string BSP_FIELD_CODE_BARS                            = "CodeBars";
        private const string BSP_FIELD_IN_STOCK                             = "InStock";
        private const string BSP_FIELD_COMMITTED                            = "Committed";
        private const string BSP_FIELD_ORDERED                              = "Ordered";
        private const string BSP_FIELD_LINE_NUM                             = "LineNum";
        /// <summary>
        /// SuppCatNum matches the tail of the DisableSuppCatNum framework key.
        /// </summary>
        private const string BSP_FIELD_SUPPCATNUM                           = "SuppCatNum";
        private const string BSP_FIELD_UNIT_PRICE                           = "UnitPrice";
        //Release 4
        private const string BSP_FIELD_DOC_DATE                             = "DocDate";
        private const string BSP_FIELD_SHIP_TO_CODE                         = "ShipToCode";
        private const string BSP_FIELD_PAY_TO_CODE                          = "PayToCode";
        private const string BSP_FIELD_QUANTITY                             = "Quantity";
        private const string BSP_FIELD_ON_HAND_QUANTITY                     = "OnHandQty";
        private const string BSP_FIELD_ORDERED_QUANTITY                     = "OrderedQuantity";
        /// <summary>
        /// Names beginning with U_ follow the user-defined field prefix. The U_PRIVARA_ and U_TRC_
        /// groups differ only in the word after U_.
        /// </summary>
        private const string BSP_FIELD_U_PRIVARA_PONM                           = "U_PRIVARA_PONm";
        private const string BSP_FIELD_DOC_DUE_DATE                         = "DocDueDate";
        private const string BSP_FIELD_SERIES                               = "Series";
        private const string BSP_FIELD_NUM_AT_CARD                          = "NumAtCard";
        private const string BSP_FIELD_DROPSHIP_CODE                        = "DropShipCode";
        private const string BSP_FIELD_DOC_ENTRY                            = "DocEntry";
        private const string BSP_FIELD_ORDER_ENTRY                          = "OrderEntry";
        private const string BSP_FIELD_INITIAL_ENTRY                        = "InitialEntry";
        private const string BSP_FIELD_DOC_NUM                              = "DocNum";
        private const string BSP_FIELD_LOT_NUMBER                           = "LotNumber";
        private const string BSP_FIELD_LOT_QUANTITY                         = "LotQuantity";
        private const string BSP_FIELD_U_PRIVARA_ConsSt                         = "U_PRIVARA_ConsSt";
        private const string BSP_FIELD_U_PRIVARA_StAb                           = "U_PRIVARA_StAb";
        private const string BSP_FIELD_U_TRC_ASNT                               = "U_TRC_ASNT";
        private const string BSP_FIELD_U_TRC_3PL                                = "U_TRC_3PL";
        private const string BSP_FIELD_ALLOW_OVERSHIP                       = "AllowOvership";
        private const string BSP_FIELD_U_TRC_UCC                                = "U_TRC_UCC";
        /// <summary>
        /// U_TRC_TRACK is a prefix of U_TRC_TRACK_SOI, so only an exact comparison tells the two
        /// tracking fields apart.
        /// </summary>
        private const string BSP_FIELD_U_TRC_TRACK                              = "U_TRC_TRACK";
        private const string BSP_FIELD_U_TRC_TRACK_SOI                          = "U_TRC_TRACK_SOI";
        private const string BSP_FIELD_U_TRC_CARTONCT                           = "U_TRC_CARTONCT";
        private const string BSP_FIELD_TREE_TYPE                            = "TreeType";
        private const string BSP_FIELD_INVENTORY_ITEM                       = "InvntItem";
        /// <summary>
        /// Begins with a lower-case letter, unlike the other field names. Case-sensitive lookups
        /// must keep it as frozenFor.
        /// </summary>
        private const string BSP_FIELD_FREEZE_FLAG                          = "frozenFor";
        /// <summary>
        /// Same text as BSP_FIELD_ITEM_CODE, "ItemCode", so both constants name the same field.
        /// </summary>
        private const string BSP_FIELD_ITEM_BRCD_CODE                       = "ItemCode";
        private const string BSP_FIELD_ITEM_PICKING_BIN                     = "Location";
        private const string SAP_TREETYPE_PARENT                            = "S";
        private const string SAP_TREETYPE_SALESCHILD                        = "I";
        private const string SAP_TREETYPE_ONLYCHILD                         = "N";
        private const string BSP_FIELD_PACKAGE_NUM                          = "PackageNum";

        private const string BSP_FIELD_SN_NUMBER                            = "SerialNumber";
        private const string BSP_FIELD_BATCH_NUMBER                         = "BatchNumber";

        /// <summary>
        /// BaseLine and BaseLineNumber are different strings, and SerialAndBatchNumbersBaseLine
        /// further down is a third. Each has to be used where its exact name is expected.
        /// </summary>
        private const string BSP_FIELD_BASE_ENTRY                           = "BaseEntry";
        private const string BSP_FIELD_BASE_LINE                            = "BaseLine";
        private const string BSP_FIELD_BASE_LINE_NUM                        = "BaseLineNumber";
        // For 3Pl Inbound
        private const string BSP_FIELD_BIN_ABS_ENTRY = "BinAbsEntry";
        private const string BSP_FIELD_BIN_CODE = "BinCode";

        private const string BSP_FIELD_WHS_CODE                             = "WhsCode";
        private const string BSP_FIELD_ALLOW_NEG                            = "AllowNegtiveQuantity";
        private const string BSP_FIELD_REL_QTY                              = "RelQtty";
        /// <summary>
        /// SnBEntry pairs with SerialAndBatchNumbersBaseLine as the serial/batch entry and line
        /// names.
        /// </summary>
        private const string BSP_FIELD_SNB_ENTRY                            = "SnBEntry";
        private const string BSP_FIELD_SNB_BASE_LINE                        = "SerialAndBatchNumbersBaseLine";
        private const string BSP_FIELD_FATHER                               = "Father";
        private const string BSP_FIELD_WHSCODE                              = "WarehouseCode";
        /// <summary>
        /// PickIdNo names a pick list number field. SQL_FIELD_PICKTICKET declared later holds
        /// "AbsEntry" for the pick ticket key column.
        /// </summary>
        private const string BSP_FIELD_PICK_ID_NO                           = "PickIdNo";
        /// <summary>
        /// The constant name ends in GUID, but the text is U_PRIVARA_DocLookupID. Search for the
        /// text when tracing it in data.
        /// </summary>
        private const string BSP_FIELD_U_PRIVARA_GUID                           = "U_PRIVARA_DocLookupID";
        private const string BSP_FIELD_U_TRC_LNUM                               = "U_TRC_LNum";
        #endregion

        /// <summary>
        /// A two-level dotted key whose parent segment is NextDraftDocNo.
        /// UseNextDraftDocumentNumber is the separate flag key beside it.
        /// </summary>
        private const string FRAMEWORK_PARAM_NEXT_DRAFT_DOC_NUM             = "NextDraftDocNo.NextDocumentNumber";
        private const string FRAMEWORK_PARAM_USE_NEXT_DRAFT_DOC_NO          = "UseNextDraftDocumentNumber";

        //SAP sub-setting keys
        private const string FRAMEWORK_PARAM_PRICE_LIST_NAME                = "PriceListName";

        // Release 5
        // Price Source
        private const string PRICE_SOURCE_LAST_PURCHASE                     = "Last Purchase Price";
        /// <summary>
        /// The two price source names. MESSAGE_INVALID_PRICE_SOURCE names both the selected source
        /// and the default source that was used.
        /// </summary>
        private const string PRICE_SOURCE_LAST_EVALUATED                    = "Last Evaluated Price";
        #region Attribute of XML string
        /// <summary>
        /// Attribute names in XML are case-sensitive. The kit and lot names are camelCase, while
        /// IsExisted and CanBeReplaced are PascalCase, so each must be written exactly as declared.
        /// </summary>
        private const string CONST_XMLATTR_KITPATH                          = "kitPath";
        private const string CONST_XMLATTR_TOPFATHER                        = "topFather";
        private const string CONST_XMLATTR_BASETREETYPE                     = "baseTreeType";
        private const string CONST_XMLATTR_DIRECTFATHER                     = "directFather";
        private const string CONST_XMLATTR_NOLOT                            = "noLot";
        private const string CONST_XMLATTR_IGNORELOT                        = "ignoreLot";
        private const string CONST_XMLATTR_ISEXISTED                        = "IsExisted";
        private const string CONST_XMLATTR_CANBEREPLACED                    = "CanBeReplaced";
        #endregion
        /// <summary>
        /// Values for the SOUpdateOptions key. Both contain a space and capitalised words.
        /// </summary>
        private const string SO_UPDATE_OPTION_REPLACE_ALL                   = "Replace All";
        private const string SO_UPDATE_OPTION_UPDATE_CHANGED                = "Update Changed";

        #region message
        /// <summary>
        /// Option labels whose text includes bracketed notes such as "(Warning)" and "(Error if
        /// Different)". The whole label, brackets included, is the value to compare.
        /// </summary>
        private const string PRICE_SAP_PRICE                                = "Assign the SAP Unit Price";
        private const string PRICE_EDI_PRICE                                = "Assign the EDI Unit Price (Warning)";
        private const string PRICE_VALIDATE                                 = "Validate EDI/SAP Price (Error if Different)";
        /// <summary>
        /// Placeholders in order: item, EDI price, SAP price. With "A100", 5 and 4.5 it gives
        /// "Price Difference for Item: A100 EDI price: 5 SAP price: 4.5. ", and the trailing space
        /// separates it from any text appended after it.
        /// </summary>
        private const string MESSAGE_PRICE_DIFFERENCE                       = "Price Difference for Item: {0} EDI price: {1} SAP price: {2}. ";
        /// <summary>
        /// {0} is the selected source and {1} the default source actually used.
        /// </summary>
        private const string MESSAGE_INVALID_PRICE_SOURCE                   = "Selected price source '{0}' doesn't exist in SAP, already used default price source '{1}' instead. If you want to change it please select valid price source in company level intergration configuration";
        private const string MESSAGE_ASSIGN_SAP_PRICE                       = "SAP price has been assigned.";
        private const string MESSAGE_ASSIGN_EDI_PRICE                       = "EDI price has been assigned.";
        private const string MESSAGE_ITEM_SYNC_SUCCESSFUL                   = "Item Successful";

        /// <summary>
        /// The first form takes one value in angle brackets. The second takes the PO in {0} and the
        /// store in {1}.
        /// </summary>
        private const string MESSAGE_DUPLICATE_ORDER_ERROR                  = "Duplicate order found - <{0}>.";
        private const string MESSAGE_DUPLICATE_ORDER_ERROR_FIXED            = "<Error: Duplicate PO <{0}> Store <{1}>";
        /// <summary>
        /// Ends with a newline, as do MESSAGE_ITEM_MISSING_ERROR and MESSAGE_WAREHOUSE_ERROR, so
        /// several of them joined together fall on separate lines.
        /// </summary>
        private const string MESSAGE_EXPORT_TXN_NUMBER_ERROR                = "Error Parsing {0} {1} Export XML... \n";
        /// <summary>
        /// {0} is the lot or serial number and {1} the item, in that order.
        /// </summary>
        private const string MESSAGE_LOT_NUMBER_ERROR                       = "The Lot/Serial Number {0} for Item {1} does not exist, Please check and imput an existing Lot/Serial Number.";
        private const string MESSAGE_SOLOT_NUMBER_ERROR                     = "There are items not be assigned within Sales order, please check.";
        private const string MESSAGE_ITEM_MISSING_ERROR                     = "{0} Item Line {1}: {2} does not exist in SAP. \n";
        private const string MESSAGE_WAREHOUSE_ERROR                        = "Error dropship transaction {0}… \n";
        private const string MESSAGE_SETUP_WAREHOUSE_ERROR                  = "Please setup a dropship warehouse for {0} either in Transaction Manager or SAP Business One.";
        private const string MESSAGE_NOT_DROPSHIP_WAREHOUSE_ERROR           = "Warehouse for item {0} is not a dropship warehouse.";
        /// <summary>
        /// {0} is the sales order and {1} the item that lacked a default vendor.
        /// </summary>
        private const string MESSAGE_MISSING_VENDOR_ERROR                   = "Sales Order {0}: {1} did not have a default vendor set up. The dropship purchase order for this item was not created. ";
        private const string MESSAGE_DROPSHIP_FAIL                         = "Unable to create DropShip PO: {0}";
        private const string MESSAGE_DROPSHIP_SUCCESS                       = "Created Drop Ship PO based on SO #{0}";
        /// <summary>
        /// {0} is the delivery and {1} the ASN type, shown in quotes. The export form takes only
        /// the type.
        /// </summary>
        private const string MESSAGE_INVALID_ASN_TYPE                       = "Delivery {0} can not be imported, invalid ASN Type: '{1}'";
        private const string MESSAGE_INVALID_ASN_TYPE_EXPORT                = "Invalid ASN Type: '{0}'";
        private const string MESSAGE_EMPTY_SALES_ORDER_EXISTS               = "Empty sales order number exists.";
        /// <summary>
        /// {0} is the order kind and {1} its number. With "Sales" and "1001" it gives "Sales order
        /// 1001 does not exist."
        /// </summary>
        private const string MESSAGE_SALES_ORDER_DOESNOT_EXIST              = "{0} order {1} does not exist.";
        private const string MESSAGE_SALES_ORDER_CANCELED_CLOSED            = "{0} order {1} has been closed or cancelled.";
        private const string MESSAGE_SALES_ORDER_CANCELED                   = "{0} order {1} has been  cancelled.";
        private const string MESSAGE_PARTIAL_SHIPMENT                       = "Partial Delivery/Shipment: There may be items and/or quantities from the Sales Order that are unfulfilled.";
        private const string MESSAGE_PARTIAL_SHIPMENT_PurchaseOrder         = "Partial Goods Receipt PO: There may be items and/or quantities from the Purchase Order that are unfulfilled.";
        /// <summary>
        /// {0} is the pick ticket, shown in quotes. The over-allocation message below takes the
        /// same single argument.
        /// </summary>
        private const string MESSAGE_PARTIAL_ALLOCATION                     = "There may be quantities partially fulfilled to the pick ticket '{0}'.";
        private const string MESSAGE_OVER_ALLOCATION                        = "There may be quantities over fulfilled to the pick ticket '{0}'.";
        private const string MESSAGE_INVALID_PACKAGE                        = "Invalid package.";
        /// <summary>
        /// A fixed text ending with a space. The per-item overship message below takes the item in
        /// {0}.
        /// </summary>
        private const string MESSAGE_OVERSHIP_ERROR                         = "Quantity shipped exceeds the remaining quantity. To override this you must enable overship. ";
        private const string MESSAGE_ITEM_OVERSHIP_ERROR                    = "The item {0} does not exist on the corresponding sales order. To override this you must enable overship.";
        private const string MESSAGE_INVALID_UCC                            = "UCC number should be unique.";
        private const string MESSAGE_INVALID_TRACK                          = "Tracking number has exsited.";
        private const string MESSAGE_PARSE_NUMBER                           = "Invalid value {0}";
        private const string MESSAGE_NOT_ASSIGN_LOTNUMBER                   = "You didn't assign Serial Number or lot Number.";
        /// <summary>
        /// The lot/serial mismatch and batch mismatch messages differ only in naming "serial/lot"
        /// or "batch" in the first sentence, and both take the item in {0}.
        /// </summary>
        private const string MESSAGE_LOT_MORE_LESS                          = "Quantity mismatch for Item {0} between item quantity and serial/lot quantity. Please ensure item quantity is equal to the lot/serial quantity.";
        
        private const string MESSAGE_BATCH_MORE_LESS                        = "Quantity mismatch for Item {0} between item quantity and batch quantity. Please ensure item quantity is equal to the lot/serial quantity.";
        
        /// <summary>
        /// {0} is the lot or serial number and {1} the item.
        /// </summary>
        private const string MESSAGE_LOTSN_EXISTED                          = "Lot/Serial number {0} already exists for item {1}.";
        private const string MESSAGE_ASSMBELY_WARNING                       = "{0} cannot be overwritten by the Warehouse Shipping Advice due to limitations.";
        private const string MESSAGE_PURCHASE_ORDER_DOESNOT_EXIST           = "Cannot find Purchase Order number {0}.";
        private const string MESSAGE_PURCHASE_ORDER_CANNOT_UPDATE           = "Purchase order {0} is closed and cannot be updated.";
        private const string MESSAGE_SALES_ORDER_CANNOT_UPDATE              = "Sales order {0} is closed and cannot be updated.";
        private const string MESSAGE_NOTPURCHASE_WARNING                    = "{0} cannot be export for it is not a purchase item.";
        /// <summary>
        /// The error and warning forms differ only in their leading "Error:" or "Warning:". Each
        /// takes the goods receipt number in {0}.
        /// </summary>
        private const string MESSAGE_ERRORONOVERSHIPMENT_ERROR              = "Error: Goods Receipt PO {0} has received more quantity than what was ordered.";
        private const string MESSAGE_ERRORONOVERSHIPMENT_WARNING            = "Warning: Goods Receipt PO {0} has received more quantity than what was ordered.";
        /// <summary>
        /// {0} is the item and {1} the line number.
        /// </summary>
        private const string MESSAGE_ITEMMISMATCHWITHLINENUMBER             = "Item {0} does not match the Line Number {1} in SAP";

        /// <summary>
        /// Releas 5
        /// </summary>
        private const string MESSAGE_NULL_OBJECT = "{0} cannot be null.";
        /// <summary>
        /// {0} is the setting or field name reported as blank.
        /// </summary>
        private const string MESSAGE_ERROR_BSP_NODE_BLANK = "Framework Setting or Field '{0}' is blank or lost in BSP.";

        #region ConfigurationAddOn customer creation warning message

        /// <summary>
        /// Formatting this with XML_ELEMENT_CUSTOMER_EMAIL gives "Please provide Email for customer
        /// creation."
        /// </summary>
        private const string MESSAGE_ERROR_CUSTOMER_INFO_BLANK = "Please provide {0} for customer creation.";
        private const string MESSAGE_WARNING_CUSTOMER_CREATED = "Customer Creation Warning: '{0}' has been created in SAP Business One.";
        /// <summary>
        /// {0} is the label of the checked value and {1} the rejected text, shown in quotes.
        /// </summary>
        private const string MESSAGE_ERROR_ILLEGAL_SQL_STRING = "There's illegal sql string in provided {0} string - '{1}'";
        #endregion

        private const string MESSAGE_INVALID_PRICE_SOURCE_ERROR             = "Cannot find Price source name '{0}' in SAP";
        private const string MESSAGE_INVALID_ITEM_GROUP                     = "Cannot find item group name '{0}' in SAP";
        private const string MESSAGE_INVALID_WAREHOUSE                      = "Cannot find warehouse '{0}' in SAP";
        private const string MESSAGE_INACTIVE_WAREHOUSE                     = "Warehouse '{0}' is Inactive in SAP";
        private const string MESSAGE_INVALID_LOCATION                       = "Cannot find location '{0}' in SAP";
        private const string MESSAGE_ERROR_ASSIGN_CUSTOMER_NUMBER           = "Unable to assign customer number.  SAP default business partner settings are not enabled.";
        /// <summary>
        /// The same {0} appears twice, and string.Format fills both with one argument. With "Sales
        /// Order" it gives "Unable to get next Sales Order number.  SAP Sales Order default
        /// Document Numbering are not enabled."
        /// </summary>
        private const string MESSAGE_ERROR_GET_NEXT_DOCUMENT_NUMBER         = "Unable to get next {0} number.  SAP {0} default Document Numbering are not enabled.";
        /// <summary>
        /// Each of the series messages puts the series value in {0}, shown in quotes.
        /// </summary>
        private const string MESSAGE_ERROR_SERIES_NOT_FOUND                 = "Fail to create customer. Series '{0}' cannot be found in SAP.";
        private const string MESSAGE_ERROR_INVALID_BP_SERIES                = "Fail to create customer. Series '{0}' is not a Bussiness Partner Series.";
        private const string MESSAGE_ERROR_EMPTY_SERIES                     = "Fail to create customer. Series '{0}' is not confiured correctly to generate a valid card code number.";
        private const string MESSAGE_ERROR_INVALID_SERIES_NUMBER            = "'{0}' is not a valid numeric value. Please assign a valid Series ID";
        #endregion
        
        #region SO Import Message
        private const string MESSAGE_SO_ITEM_EXIST_TWO_LINES_WITH_NONUM_ERROR = "Error: Multiple Item {0} is found. Please fill the line number.";
        /// <summary>
        /// The sales order and purchase order forms of the empty item code message have the same
        /// text.
        /// </summary>
        private const string MESSAGE_SO_ITEM_CODE_CANNOT_BE_EMPTY = "Error:Item Code cannot be empty!";
        private const string MESSAGE_SO_MULTIPLE_ITEM_FOUND_ON_PO = "Error: Order {0} Multiple Item {1} is found on the order. Please fill the line Number.";
        private const string MESSAGE_PO_ITEM_CODE_CANNOT_BE_EMPTY = "Error:Item Code cannot be empty!";
        private const string MESSAGE_PO_PLEASE_ENTER_ITEM_QUANTITY = "Error: Please enter quantity for item {0}.";
        private const string MESSAGE_PO_UNIT_COST_ERROR_MESSAGE = "Error: Please assign the unit cost for Item {0}.";


        /// <summary>
        /// {0} is the PO number, and the two-argument form adds the store number in {1}.
        /// </summary>
        private const string MESSAGE_SO_PO_NOT_FOUND_MESSAGE                = "Error: Could not find Sales Order which PO Number is {0} in SAP.";
        private const string MESSAGE_SO_PO_AND_STORE_NOT_FOUND_MESSAGE      = "Error: Could not find Sales Order which PO Number is {0} and Store number is {1} in SAP.";
        private const string MESSAGE_MISS_EDI_PO_NBR                        = "PO Number is needed to find matching Sales Order.";
        private const string MESSAGE_MISS_EDI_STORE_NBR                     = "EDI Store Number is needed to find matching Sales Order.";

        //Release5
        private const string MESSAGE_STATUS_ERROR                           = "PO Change Request # '{0}' could not be exported successfully due to the status of the Sales Order is not Open.";
        private const string MESSAGE_ORDER_DOESNOT_EXIST                    = "Cannot find Sales Order number {0}.";

        //Release 6
        //Duplicated SO found
        private const string MESSAGE_DUP_PO_EDI_NBR = "Purchase Order Number '{0}' and EDI Store number '{1}' was used multiple times in more than 1 Sales Orders.";
        /// <summary>
        /// The two-argument duplicate form puts the PO in {0} and the EDI store number in {1}; this
        /// one-argument form takes the PO only.
        /// </summary>
        private const string MESSAGE_DUP_PO_NBR                             = "Purchase Order Number '{0}' was used multiple times in more than 1 Sales Orders.";
        private const string MESSAGE_SO_CUSTOMER_MISMATCH                   = "Error: Customer in 860 is mismatch with the Customer in the sales order.";

        /// <summary>
        /// {0} is the item and {1} the line number.
        /// </summary>
        private const string MESSAGE_ORDER_ITEM_NOTFOUND_WITHLINENUM        = "Error: Cannot find Item {0} with LineNum {1} in the Sales Order.";
        private const string MESSAGE_ORDER_ITEM_ZERO_ERROR                  = "Error: Item {0} Qty should greater than 0 when Item is not cancel Item.";
        private const string MESSAGE_REMOVE_CANCELITEM = "Item {0} is removed from Sales Order. ";
        private const string MESSAGE_BLOCK_ADDITEM                          = "Item {0} is not added into Sales Order. ";
        /// <summary>
        /// The first duplicate message points to the sales order and the second to the incoming
        /// transaction. Both take the item in {0}.
        /// </summary>
        private const string MESSAGE_ORDER_ITEM_DUPLICATE_ERROR             = "Error: Duplicate Item {0} exists in the Sales Order, please pass the PO LineNum for the item.";
        private const string MESSAGE_ORDER_ITEM_DUPLICATE_IN_860_ERROR      = "Error: Duplicate Item {0} exists in the transaction, please pass the PO Line Num for the item.";

        //cancel order
        private const string MESSAGE_CANCEL_ORDER_IN_860                    = "The sales order {0} has been successfully cancelled.";
        #endregion

        #region Inventory Transfer
        //Inventory Transfer Message
        private const string MESSAGE_ITR_NOT_FOUND_ERROR                = "Error: Cannot find Inventory Transfer Request {0} in SAP.";
        /// <summary>
        /// {0} is the pick list. The inventory transfer messages nearby take the transfer request
        /// number in {0}.
        /// </summary>
        private const string MESSAGE_PT_NOT_FOUND_ERROR                 = "Error: Cannot find Pick List {0} in SAP.";
        private const string MESSAGE_ITR_NOT_OPEN_ERROR                 = "Error: Inventory Transfer Request {0} is not in Open status in SAP.";
        private const string MESSAGE_PT_NOT_PICKED_ERROR                = "Error: Pick List {0} is not in Picked or Partially picked or Partially Delivered status in SAP.";
        private const string MESSAGE_IT_PARTIAL_WARNING                 = "Warning: Inventory Transfer Request '{0}' is partially received.";
        private const string MESSAGE_IT_LINE_NO_MISSING_ERROR           = "Error: BaseLine field is required for Item '{0}'!";
        /// <summary>
        /// {0} is the inventory transfer request and {1} the pick list.
        /// </summary>
        private const string MESSAGE_IT_LINE_ENTRY_MISMATCH_ERROR       = "Error: Inventory Transfer Request {0} doesn't exist in Pick List {1}.";
        private const string MESSAGE_IT_ITEM_CODE_MISSING_ERROR         = "Error:ItemCode is required!";
        private const string MESSAGE_IT_QTY_MISSING_ERROR               = "Error: Quantity is required for item {0}!";
        private const string MESSAGE_IT_BATCH_NO_MISSING_ERROR          = "Error:BatchNumber is required!";
        private const string MESSAGE_IT_SERIAL_NO_MISSING_ERROR         = "Error:InternalSerialNumber is required!";
        private const string MESSAGE_IT_SNB_NO_MISSING_ERROR            = "Error: InternalSerialNumber or BatchNumber is required!";
        private const string MESSAGE_IT_LINE_NOT_FOUND_ERROR            = "Error: Unable to create Inventory Transfer. Inventory Transfer Request {0} does not contain Line {1}.";
        private const string MESSAGE_IT_ITEM_NOT_FOUND_ERROR            = "Error: Unable to create Inventory Transfer. Inventory Transfer Request {0} does not contain {1} or BaseLine mismatched.";
        /// <summary>
        /// {0} is the item and {1} its BaseLine.
        /// </summary>
        private const string MESSAGE_IT_OVER_RECEIVE_ERROR              = "Error: Unable to create Inventory Transfer. Quantity for Item {0}|BaseLine {1} is over received.";
        private const string MESSAGE_IT_LOT_SERIAL_NOT_MATCH_ERROR      = "Error: The Batch/Serial numbers allocated in the EDI don't match the Batch/Serial numbers allocated in Inventory Transfer Request {0}!";
        private const string MESSAGE_IT_LOT_SERIAL_FAIL_UPDATE_ERROR    = "Error: Unable to Override Inventory Transfer Request Batch/Serial numbers for Line {0} due to the allocated quantity doesn't match.";
        private const string MESSAGE_IT_SERIAL_NOT_FOUND_ERROR          = "Error: Unable to create Inventory Transfer. SerialNumber is required for item {0} Bin Allocation!";
        private const string MESSAGE_IT_BATCH_NOT_FOUND_ERROR           = "Error: Unable to create Inventory Transfer. BatchNumber is required for item {0} Bin Allocation!";
        private const string MESSAGE_IT_SNB_NOT_MATCH_ERROR             = "Error: Unable to create Inventory Transfer. Cannot find matching BatchNumber or InternalSerialNumber in 944 Lots for item {0} Bin Allocation!";
        private const string MESSAGE_IT_BIN_NOT_FOUND_ERROR             = "Error: Unable to create Inventory Transfer. BinCode is required for item {0} Bin Allocation!";
        private const string MESSAGE_IT_BIN_QTY_NOT_FOUND_ERROR         = "Error: Unable to create Inventory Transfer. Quantity is required for item {0} Bin Allocation!";
        private const string MESSAGE_IT_BIN_TYPE_NOT_FOUND_ERROR        = "Error: Unable to create Inventory Transfer. BinActionType is required for item {0} Bin Allocation!";
        /// <summary>
        /// {0} is the rejected action type and {1} the item. With "batNone" and "A100" it reads
        /// "BinActionType 'batNone' is invalid for item A100 Bin Allocation!", and the message
        /// lists the two accepted words.
        /// </summary>
        private const string MESSAGE_IT_BIN_TYPE_NOT_VALID_ERROR        = "Error: Unable to create Inventory Transfer. BinActionType '{0}' is invalid for item {1} Bin Allocation! Please use 'batFromWarehouse' or 'batToWarehouse' as value.";
        private const string MESSAGE_IT_FROM_BIN_NO_PT_ERROR            = "Error: Unable to create Inventory Transfer. Do not support from bin allocation for item '{0}' in 944 not based on Pick Ticket.";
        private const string MESSAGE_IT_NO_TO_BIN_ERROR                 = "Error: Unable to create Inventory Transfer. Bin allocation is required for item '{0}' in To Warehouse.";
        private const string MESSAGE_ITR_NOT_FOUND_PICID_ERROR          = "Error: Cannot find Inventory Transfer Request by Pick List {0} in SAP.";
        #endregion


        /// <summary>
        /// Interval units include the parentheses, so "DAY(S)" must be compared with them.
        /// USESEARCHPRIOD is a substring of NOT_USESEARCHPRIOD, so a Contains or EndsWith test on
        /// the first also matches the second.
        /// </summary>
        private const string TRANSACTION_SEARCH_PERIOD_INTERVAL_DAYS        = "DAY(S)";
        private const string TRANSACTION_SEARCH_PERIOD_INTERVAL_MONTHS      = "MONTH(S)";
        private const string TRANSACTION_SEARCH_PERIOD_INTERVAL_WEEKS       = "WEEK(S)";
        private const string TRANSACTION_SEARCH_PERIOD_USESEARCHPRIOD       = "USESEARCHPRIOD";
        private const string TRANSACTION_SEARCH_PERIOD_NOT_USESEARCHPRIOD   = "NOT_USESEARCHPRIOD";


        #region enum of BSP message
        //Pick Ticket OITG. AbsEntry
        private const string     SQL_FIELD_PICKTICKET                                       = "AbsEntry";
        //Sales Order ORDR. DocEntry
        private const string     SQL_FIELD_ORDER                                            = "OrderEntry";
        //BOM TREE Line Type
        private const string     TREE_TYPE_CHILDITEM                                     = "I";
        /// <summary>
        /// Single-letter tree type codes. TREE_TYPE_CHILDITEM, TREE_TYPE_SALES and
        /// TREE_TYPE_TEMPLATECHILDITEM have the same letters I, S and N as the SAP_TREETYPE_
        /// constants above.
        /// </summary>
        private const string     TREE_TYPE_ASSEMBLY                                      = "A";
        private const string     TREE_TYPE_PRODUCTION                                    = "P";
        private const string     TREE_TYPE_TEMPLATE                                      = "T";
        private const string     TREE_TYPE_SALES                                         = "S";
        private const string     TREE_TYPE_TEMPLATECHILDITEM                             = "N";

        /// <summary>
        /// A one-letter status code, different in form from DOCUMENTSTATUS_CLOSED, which is the
        /// whole word "CLOSED".
        /// </summary>
        private const string DOC_STATUS_CLOSED = "C";
        #endregion

        #region 942 Customer Creation - xml element


        //Customer Informaition elements
        private const string XML_ELEMENT_CUSTOMER_FIRSTNAME                         = "First Name";
        /// <summary>
        /// Customer detail names. Two of them contain a space, so they must be matched with that
        /// space included.
        /// </summary>
        private const string XML_ELEMENT_CUSTOMER_LASTNAME                          = "Last Name";
        private const string XML_ELEMENT_CUSTOMER_EMAIL                             = "Email";
        private const string XML_ELEMENT_CUSTOMER_PHONE                             = "Phone";
        #endregion

        //Release 7
        #region Catalog Setting value

        private const string SEARCH_METHDO_BY_LOACTION = "By Location";
        /// <summary>
        /// Both search method values contain a space and capital letters. They must match the
        /// SEARCHMETHOD setting text exactly.
        /// </summary>
        private const string SEARCH_METHDO_BY_WAREHOUSE = "By Warehouse";

        #endregion

        #region Fields
        /// <summary>
        /// Connection state, null until assigned. The constructor sets none of these directly; it
        /// calls InitializeLocalVariables after creating _oConfigSettings.
        /// </summary>
        private string _sDatabaseServer;
        private string _sDatabaseUser;
        private string _sDatabasePassword;
        private string _sSqlType;
        private string _sCompanyCode;
        private string _sUsername;
        private string _sPassword;
        private string _sLicenseServer;
        private string _sUsernameSecondary;
        private string _sPasswordSecondary;

        /// <summary>
        /// Filter state for the document search, mirroring the SOFILTERRANGE and DOCUMENTTYPE keys
        /// above.
        /// </summary>
        private string _sSOFilterRangeNumber;
        private string _sSOFilterRangeInterval;
        private string _sDocumentType;
        //Document Number Match Value
        private string _sDocSearchString;
        //Document Number Range From
        private string _sDocRangeFromName;
        //Document Number  Range To
        private string _sDocRangeToName;
        /// <summary>
        /// The document criteria, date range and number range fields sit alongside the Doc search
        /// string and range fields declared just above.
        /// </summary>
        private string _sDocumentCriteria;
        private string _sDocumentStartDate;
        private string _sDocumentEndDate;
        private string _sShipDateStartDate;
        private string _sShipDateEndDate;
        private string _sDocumentStartNumber;
        private string _sDocumentEndNumber;
        private string _sDocumentContains;
        private string _sDocumentStatus;
        private string _sTransactionKeys;

        /// <summary>
        /// One group of four strings per UDF filter. Each group mirrors the .VALUE, .RANGEFROM,
        /// .RANGETO and .CRITERIA keys of that UDF.
        /// </summary>
        private string _sUDF1SearchString;
        private string _sUDF1RangeFromName;
        private string _sUDF1RangeToName;
        private string _sUDF1Criteria;
        private string _sUDF2SearchString;
        private string _sUDF2RangeFromName;
        private string _sUDF2RangeToName;
        private string _sUDF2Criteria;
        private string _sUDF3SearchString;
        private string _sUDF3RangeFromName;
        private string _sUDF3RangeToName;
        private string _sUDF3Criteria;
        private string _sUDF8SearchString;
        private string _sUDF8RangeFromName;
        private string _sUDF8RangeToName;
        private string _sUDF8Criteria;
        private string _s3PLValues;

        /// <summary>
        /// Ship address and ship date state, mirroring the SHIPADDR, SHIPTYPE, SHIPDATESELECTION
        /// and SHIPDUEDATE keys.
        /// </summary>
        private string _sShipAddrCriteria;
        private string _sShipAddrValue;
        private string _sShipType;
        private string _sShipDateSelection;
        private string _sShipDueDateStartDate;
        private string _sShipDueDateEndDate;

        /// <summary>
        /// Consolidated business partner match state, one field for each of the four
        /// CONSOLIDATEDBPSYNC keys.
        /// </summary>
        private string _sConsoBPMatchCriteria;
        private string _sConsoBPMatchString;
        private string _sConsoBPMatchRangeFromName;
        private string _sConsoBPMatchRangeToName;
        /// <summary>
        /// _partnerId, _MatchCriteria and _ExMatchCriteria do not use the _s prefix of the string
        /// fields around them.
        /// </summary>
        private string _partnerId;
        private string _sPartnerType;
        private string _sMatchSearchString;
        private string _sMatchRangeFromName;
        private string _sMatchRangeToName;
        private string _MatchCriteria;
        private string _sExMatchSearchString;
        private string _sExMatchRangeFromName;
        private string _sExMatchRangeToName;
        private string _ExMatchCriteria;

        //Release 5
        private string _sOldCardCode;
        /// <summary>
        /// _sDocumentNumbering is the field that matches the DocumentNumbering key.
        /// </summary>
        private string _sDocumentNumbering;
        
        private string _sItemType;
        private string _sItemGroupType;
        private string _sItemTypes;
        private string _sItemGroups;

        /// <summary>
        /// Filter lists and options held as single strings, together with _sActiveInactive for the
        /// ACTIVEINACTIVE key.
        /// </summary>
        private string _sTradingPartners;
        private string _sWhsLctns;
        private string _sSearchMethod;
        private string _sPriceSource;
        private string _sSumQty;
        private string _sOptimizeXml;
        private string _sActiveInactive;

        //Release 6
        //Enable Server Error Retry: When there's Server error, we can enable the sever error retry.
        private bool  _bEnableReprocessServerError;
        /// <summary>
        /// The retry count is 0 until assigned.
        /// </summary>
        private int   _iServerErrorTimes;
        //check where the error happen because of server error.
        private bool  _bServerError;

        //Release 7
        private bool _bAvailableForPrivara;
        /// <summary>
        /// Catalog state. The List fields stay null until something creates them, so code that
        /// reads them before they are assigned would get null.
        /// </summary>
        private int _iInterval;
        private bool _bAdditionalItemAndPricingData;
        private bool _bPullSpecialPrice;
        private string _sSpecialPriceBP;
        private string _sPriceLists;
        private List<string> lstItemFields;
        private List<XElement> xPriceLists;
        private List<XElement> lstWarehouseData;
        private List<XElement> lstItemGroupData;
        private List<XElement> lstPriceData;
        private string sPriceListName;
        private string sPriceListNumber;

        #endregion

        #region Property
        /// <summary>
        /// The only field the constructor assigns directly.
        /// </summary>
        private ConfigSettings _oConfigSettings;
        private bool _bDropShip;
        /// <summary>
        /// SAP Business One DI object
        /// </summary>
        private SAPbobsCOM.Company _oCompany;


        /// <summary>
        /// Response status list
        /// </summary>
        private List<ResponseStatus> _ResponseStatusList;


        /// <summary>
        /// Warning message list - does not stop the import export flow
        /// </summary>
        private List<string> _WarningMessageList;

        /// <summary>
        /// Caching the existing item information
        /// </summary>
        private DataTable _ItemInfoDataTable;

        /// <summary>
        /// Customer creation state, made up of flags, the customer series, name, card code and
        /// current customer id.
        /// </summary>
        private bool _bPrtnSetting;
        private bool _bEnableCustomerCreation;
        //Release 5, assign new SAP customer number, instead of using fromKEY field.
        private bool _bAssignNextSAPCustomerNum;
        private bool _bSeriesAssigned;
        private string _sCustSeries;
        private string _sCustomerCriteria;
        private string _sCustName;
        private string _sPsw;
        private string _sCardCode;
        private string _sCurCustId;
        private string _sAddonDBVersion;
        private bool _bCustNodeExist;
        private bool _bCustExist;

        //Release 6
        //Change to Lits for LIKE query.
        private List<string> _InvoiceTxnIds;
        /// <summary>
        /// Transaction id lists, one per document kind and most with a Draft partner. Invoice,
        /// invoice alternate, credit memo, delivery, delivery alternate, PO acknowledgement,
        /// warehouse shipping order and purchase order each have a plain list and a Draft list,
        /// while _PickTicketIds has no draft partner.
        /// </summary>
        private List<string> _InvoiceDraftTxnIds;
        private List<string> _InvoiceAltTxnIds;
        private List<string> _InvoiceAltDraftTxnIds;
        private List<string> _CreditMemoTxnIds;
        private List<string> _CreditMemoDraftTxnIds;
        private List<string> _DeliveryTxnIds;
        private List<string> _DeliveryDraftTxnIds;
        private List<string> _DeliveryAltTxnIds;
        private List<string> _DeliveryAltDraftTxnIds;
        private List<string> _PurchaseOrderAcknowledgementIds;
        private List<string> _PurchaseOrderAcknowledgementDraftIds;
        private List<string> _WarehouseShippingOrderIds;
        private List<string> _WarehouseShippingOrderDraftIds;
        private List<string> _PurchaseOrderIds;
        private List<string> _PurchaseOrderDraftIds;
        private List<string> _PickTicketIds;


        //Inventory transfer
        private List<string> _InventoryTransferRequestIds;
        /// <summary>
        /// _InventoryTransferRequestIds and _InventoryPickTicketIds are the inventory transfer id
        /// lists, kept separate from the sales and purchase lists above.
        /// </summary>
        private List<string> _InventoryPickTicketIds;

        //Framework_Parm
        private Dictionary<string, string> _ManuallyUpadateFields;

        /// <summary>
        /// Maps a string key to the ITRSerialBatch entries of that key. The update and rollback
        /// dictionaries have the same shape, so an entry can be read from one and placed in the
        /// other.
        /// </summary>
        private Dictionary<string, List<ITRSerialBatch>> _dicITRLotsUpdate;

        private Dictionary<string, List<ITRSerialBatch>> _dicITRLotsRollBack;

        #endregion


        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public BSPSAPB1()
            : base()
        {
            // Runs before any field is set and uses only constants and Resources, so this trace
            // line is written even if the initialisation that follows fails.
            BSPTrace.TextTrace( string.Format( INTEGRATION_VERSION, Resources.BSPSAPB1_VERSION, Resources.SAPIntegration_Version ), ( int )MsgLvl.MSG_INFORM );
            this._oConfigSettings = new ConfigSettings();
            // Called after _oConfigSettings exists, so the new ConfigSettings is already in place
            // when this method runs.
            this.InitializeLocalVariables();
        }

        #endregion
    }
}
