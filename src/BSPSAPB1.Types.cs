/*
 * Holds the data types this plugin builds from transaction XML, plus a few helpers for SQL and
 * logging. Most constructors call FillObjectFromXElement, which matches each public property to
 * the child element with the same name. A Shipment holds a list of ASNOrder, and orders and
 * packages refer to ItemDetail lines; each ItemDetail carries Lot entries and may carry Package
 * lists. The SQL helpers read the shared _oCompany connection: QueryItemCommPect fills a
 * CommissionFix from OITM, and CaseSensitive rewrites bracketed SQL when the server is HANA.
 * Callers must assign ItemDetail.lstPackages before calling CalculateTotalQty, because no
 * constructor sets it.
 */
using System;
using System.Data;
using System.Xml;
using SAPbobsCOM;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Reflection;
using Obdalia.Int.Platform.BSPPlugin;
using Obdalia.Pub.Utils;

namespace Obdalia.Int.Platform.BSPSAPB1
{

    public partial class BSPSAPB1 : BSPBasePlugin
    {
        /// <summary>
        /// Header of one transaction, read from an XElement. The constructor sets only the
        /// identifiers and a few text fields, so every other flag stays false until the caller
        /// assigns it.
        /// </summary>
        internal class TxnHeader
        {
            #region Properites

            public string ConsolidatedDocEntry { get; set; }

            public string DocEntry { get; set; }

            public string DocNum { get; set; }

            public string InitialEntry { get; set; }

            public string PONum { get; set; }

            public string ConsoStoreNum { get; set; }

            public string CustomerNo { get; set; }

            public string FatherCard { get; set; }

            public string AsnType { get; set; }

            public string TPL { get; set; }

            public string ConsolidatedBy { get; set; }

            public string PriceListName { get; set; }

            public string BOLNum { get; set; }

            public bool IncludeDraftConsolidation { get; set; }

            public bool IncludeComponents { get; set; }

            public bool ErrorDoc { get; set; }

            public bool bPrtnSetting { get; set; }

            public bool bExcludeSales { get; set; }

            public bool bExcludeProduction { get; set; }

            public bool bExcludeAssmebly { get; set; }

            public bool bExcludeTemplate { get; set; }

            public string sComponentOptions { get; set; }

            public bool bAddBOMPackagestoFather { get; set; }

            public bool bAddBOMPackagestoFatherForSalesKit { get; set; }

            public bool bIncludeInvPackage { get; set; }

            public bool bIncludeConsoBP { get; set; }
            public bool bSkipCalcBOMPrice { get; set; }

            public bool bCalcBOMTxDiscTtl { get; set; }

            #endregion Properites

            /// <summary>
            /// The doc entry, card code, PO number, doc number, consolidated store and ASN type
            /// elements are read through .Value with no check, so if one is missing this throws a
            /// NullReferenceException. Only the 3PL, price list name and "U_TRC_BOL" elements fall
            /// back to "" when absent.
            /// </summary>
            public TxnHeader(XElement ele)
            {
                // DocEntry keeps only the text before the first hyphen, while InitialEntry and
                // ConsolidatedDocEntry keep the raw value. For example, a raw "1045-2" gives
                // DocEntry "1045", and both of the other fields get "1045-2".
                var docEntry = ParseDraftId(ele.Element(BSP_FIELD_DOC_ENTRY).Value);
                DocEntry = docEntry;
                InitialEntry = ele.Element(BSP_FIELD_DOC_ENTRY).Value;
                ConsolidatedDocEntry = ele.Element(BSP_FIELD_DOC_ENTRY).Value;
                CustomerNo = ele.Element(BSP_FIELD_CARD_CODE).Value;
                PONum = ele.Element(BSP_FIELD_U_TRC_PONM).Value;
                DocNum = ele.Element(BSP_FIELD_DOC_NUM).Value;
                ConsoStoreNum = ele.Element(BSP_FIELD_U_TRC_ConsSt).Value;
                AsnType = ele.Element(BSP_FIELD_U_TRC_ASNT).Value;
                TPL = ele.Element(BSP_FIELD_U_TRC_3PL) == null ? "" : ele.Element(BSP_FIELD_U_TRC_3PL).Value;
                PriceListName = ele.Element(FRAMEWORK_PARAM_PRICE_LIST_NAME) == null ? "" : ele.Element(FRAMEWORK_PARAM_PRICE_LIST_NAME).Value;
                BOLNum = ele.Element("U_TRC_BOL") == null ? "" : ele.Element("U_TRC_BOL").Value;
                // These two assignments repeat the bool defaults. The other flags, such as
                // IncludeComponents and bExcludeSales, are also false here.
                bAddBOMPackagestoFather = false;
                ErrorDoc = false;
            }

            /// <summary>
            /// The result is trimmed only when there is a hyphen: " 77 -1" gives "77", but " 77"
            /// comes back with its spaces. Split keeps only the first segment, so "1-2-3" gives
            /// "1".
            /// </summary>
            private string ParseDraftId(string sId)
            {
                if (sId.Contains('-'))
                    return sId.Split('-')[0].Trim();
                else
                    return sId;
            }
        }

        /// <summary>
        /// Shipment-level values read from an order element. A string property whose same-named
        /// child element is absent becomes "" rather than null.
        /// </summary>
        internal class Shipment
        {
            public string U_TRC_SCAC { get; set; }

            public string U_TRC_CrPr { get; set; }

            public string U_TRC_BOL { get; set; }

            public string U_TRC_EDDt { get; set; }

            public string U_TRC_Rtng { get; set; }

            public string U_TRC_STTp { get; set; }

            public string U_TRC_PkTy { get; set; }

            public string U_TRC_GWGU { get; set; }

            public string U_TRC_CrTr { get; set; }

            public string U_TRC_TrIn { get; set; }

            public string U_TRC_VdrN { get; set; }

            public string U_TRC_TrMt { get; set; }

            public string U_TRC_PrGp { get; set; }

            public string ShipToCode { get; set; }

            public string U_TRC_Stat { get; set; }

            public string U_TRC_TmSh { get; set; }

            public string U_TRC_ASNT { get; set; }

            public string DocEntry { get; set; }

            /// <summary>
            /// FillObjectFromXElement sets only string values from the XML, so this flag stays
            /// false unless a caller sets it.
            /// </summary>
            public bool isInvoice { get; set; }

            public List<ASNOrder> lstAsnOrder { get; set; }

            public Shipment(XElement xOrder)
            {
                // lstAsnOrder is assigned after the fill, so each Shipment starts with an empty
                // order list that callers then add to.
                FillObjectFromXElement(this, xOrder);

                lstAsnOrder = new List<ASNOrder>();
            }
        }

        /// <summary>
        /// One order inside an ASN. It keeps its scalar fields as strings and collects its address
        /// and custom-field elements as raw XElements.
        /// </summary>
        internal class ASNOrder
        {
            #region Properties

            public string DocEntry { get; set; }

            public string DocNum { get; set; }

            public string DocType { get; set; }

            public string DocDate { get; set; }

            public string DocDueDate { get; set; }

            public string CardCode { get; set; }

            public string NumAtCard { get; set; }

            public string VatPercent { get; set; }

            public string VatSum { get; set; }

            public string VatSumFC { get; set; }

            public string DiscPrcnt { get; set; }

            public string DiscSum { get; set; }

            public string DiscSumFC { get; set; }

            public string DocCur { get; set; }

            public string DocRate { get; set; }

            public string DocTotalFC { get; set; }

            public string Ref1 { get; set; }

            public string Ref2 { get; set; }

            public string Comments { get; set; }

            public string DocTime { get; set; }

            public string GroupNum { get; set; }

            public string SlpCode { get; set; }

            public string TrnspCode { get; set; }

            public string TrnspName { get; set; }

            public string CntctCode { get; set; }

            public string Confirmed { get; set; }

            public string TrackNo { get; set; }

            public string VatSumSy { get; set; }

            public string DiscSumSy { get; set; }

            public string CreateDate { get; set; }

            public string Volume { get; set; }

            public string VolUnit { get; set; }

            public string Weight { get; set; }

            public string WeightUnit { get; set; }

            public string TaxDate { get; set; }

            public string ReqDate { get; set; }

            public string CancelDate { get; set; }

            public string TotalExpns { get; set; }

            public string TotalExpFC { get; set; }

            public string TotalExpSC { get; set; }

            public string ShipToCode { get; set; }

            public string PayToCode { get; set; }

            public string Address2 { get; set; }

            public string Address { get; set; }

            public string BPLId { get; set; }

            public string BPLName { get; set; }

            public string VATRegNum { get; set; }

            public List<XElement> lstAddresses { get; set; }

            public List<XElement> lstCustomUDFs { get; set; }

            public List<Package> lstPackages { get; set; }

            public List<ItemDetail> lstItemDetails { get; set; }

            #endregion Properties

            /// <summary>
            /// The constructor fills only the strings, the address list and the UDF list.
            /// lstPackages and lstItemDetails are left for callers to assign.
            /// </summary>
            public ASNOrder(XElement xOrder)
            {
                FillObjectFromXElement(this, xOrder);

                lstAddresses = new List<XElement>();

                lstCustomUDFs = new List<XElement>();

                // Addresses go in a fixed order: ship-to, bill-to, ship-from. XElement.Element
                // returns null for a missing child, so any of these three slots can hold null
                // while the positions stay the same.
                lstAddresses.Add(xOrder.Element(XML_SHIP_TO_ADDRESS));

                lstAddresses.Add(xOrder.Element(XML_BILL_TO_ADDRESS));

                lstAddresses.Add(xOrder.Element(XML_SHIP_FROM_ADDRESS));

                // Only custom fields are kept, meaning names starting with "U_" but not "U_TRC".
                // For example, "U_Color" is kept, while "U_TRC_BOL" and "DocDate" are not.
                lstCustomUDFs.AddRange(xOrder.Elements().Where(e => e.Name.ToString().StartsWith("U_") &&
                                                                                  !e.Name.ToString().StartsWith("U_TRC")).ToList());

                // The company address becomes a fourth entry only when the element exists, so the
                // list holds three or four items.
                if (xOrder.Element("CompanyAddress") != null)
                    lstAddresses.Add(xOrder.Element("CompanyAddress"));
            }
        }

        /// <summary>
        /// One package from the pack header XML, with dimensions and weights kept as strings.
        /// </summary>
        internal class Package
        {
            #region properties

            public string InitialEntry { get; set; }

            public string DocEntry { get; set; }

            public string PackageNum { get; set; }

            public string PackageTyp { get; set; }

            public string Weight { get; set; }

            public string WeightUnit { get; set; }

            public string ObjType { get; set; }

            public string U_TRC_PalletID { get; set; }

            public string PkgCode { get; set; }

            public string Length1 { get; set; }

            public string Len1Unit { get; set; }

            public string length2 { get; set; }

            public string Len2Unit { get; set; }

            public string Width1 { get; set; }

            public string Wdth1Unit { get; set; }

            public string Width2 { get; set; }

            public string Wdth2Unit { get; set; }

            public string Height1 { get; set; }

            public string Hght1Unit { get; set; }

            public string Height2 { get; set; }

            public string Hght2Unit { get; set; }

            public string Volume { get; set; }

            public string VolUnit { get; set; }

            public string Weight1 { get; set; }

            public string WghtUnit { get; set; }

            public string Weight2 { get; set; }

            public string Wght2Unit { get; set; }

            public string Quantity { get; set; }

            public List<ItemDetail> lstItemDetails { get; set; }

            #endregion properties

            public Package(XElement xPackHeader)
            {
                FillObjectFromXElement(this, xPackHeader);
            }

            /// <summary>
            /// This copy constructor sets every public property from the source through reflection.
            /// The copy is shallow: lstItemDetails ends up referring to the same list as the
            /// source. A null source leaves every property at its default of null.
            /// </summary>
            public Package(Package pack)
            {
                if (pack == null)
                    return;

                PropertyInfo[] properties = pack.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);

                if (properties.Length <= 0)
                    return;

                foreach (PropertyInfo property in properties)
                {
                    property.SetValue(this, property.GetValue(pack, null), null);
                }
            }
        }

        /// <summary>
        /// One shipped line. It can be built from a line element alone, or from a pack detail
        /// merged with its order line.
        /// </summary>
        internal class ItemDetail
        {
            #region Properties

            public string InitialEntry { get; set; }

            public string DocEntry { get; set; }

            public string PackageNum { get; set; }

            public string ItemCode { get; set; }

            public string Quantity { get; set; }

            public string ObjType { get; set; }

            public string UomEntry { get; set; }

            public string unitMsr { get; set; }

            public string NumPerMsr { get; set; }

            public string LineNum { get; set; }

            public string BaseEntry { get; set; }

            public string BaseType { get; set; }

            public string BaseLine { get; set; }

            public string BaseDocNum { get; set; }

            public string Dscription { get; set; }

            public string ShipDate { get; set; }

            public string OpenQty { get; set; }

            public string Price { get; set; }

            public string Rate { get; set; }

            public string DiscPrcnt { get; set; }

            public string VendorNum { get; set; }

            public string SerialNum { get; set; }

            public string TrnsCode { get; set; }

            public string WhsCode { get; set; }

            public string CodeBars { get; set; }

            public string VatPrcnt { get; set; }

            public string Length1 { get; set; }

            public string Len1Unit { get; set; }

            public string length2 { get; set; }

            public string Len2Unit { get; set; }

            public string Width1 { get; set; }

            public string Wdth1Unit { get; set; }

            public string Width2 { get; set; }

            public string Wdth2Unit { get; set; }

            public string Height1 { get; set; }

            public string Hght1Unit { get; set; }

            public string Height2 { get; set; }

            public string Hght2Unit { get; set; }

            public string Weight1 { get; set; }

            public string Wght1Unit { get; set; }

            public string Weight2 { get; set; }

            public string Wght2Unit { get; set; }

            public string PackQty { get; set; }

            public string ShipToCode { get; set; }

            public string ActDelDate { get; set; }

            public string TreeType { get; set; }

            public string Father { get; set; }

            public string FatherType { get; set; }

            public string SVolume { get; set; }

            public string SVolUnit { get; set; }

            public string SalUnitMsr { get; set; }

            public string OrderedQuantity { get; set; }

            public string UomEntry2 { get; set; }

            public string UomCode { get; set; }

            public string UomCode2 { get; set; }

            public string PickIdNo { get; set; }

            public string TaxAmountLC { get; set; }

            public string U_TRC_PkSz { get; set; }

            public string U_TRC_PUOM { get; set; }

            public string U_TRC_InPk { get; set; }

            public string SubCatNum { get; set; }

            public string Factor1 { get; set; }

            public string Factor2 { get; set; }

            public string Factor3 { get; set; }

            public string Factor4 { get; set; }

            public string TaxStatus { get; set; }
            public string TaxCode { get; set; }

            public string TaxType { get; set; }

            public string DeferrTax { get; set; }

            public string TaxPerUnit { get; set; }

            public string TotInclTax { get; set; }

            public string TaxOnly { get; set; }

            public string TaxDistSum { get; set; }

            public string TaxDistSFC { get; set; }

            public string TaxDistSSC { get; set; }

            public string PostTax { get; set; }

            public string TaxRelev { get; set; }

            public string ItmTaxType { get; set; }

            public string SalPackUn { get; set; }

            public string SalPackMsr { get; set; }

            public string NumInSale { get; set; }

            public string PurPackUn { get; set; }

            public string PurPackMsr { get; set; }

            public string NumInBuy { get; set; }

            public string SlpCode { get; set; }

            public List<Package> lstPackages { get; set; }

            public List<Lot> lstLots { get; set; }

            #endregion Properties

            /// <summary>
            /// When a pack detail is given, it is merged with the order line into one element
            /// before the properties are filled, so a single object carries both package and line
            /// fields.
            /// </summary>
            public ItemDetail(XElement xPackDetail, XElement xLine)
            {
                XElement element = null;

                if (xPackDetail != null)
                {
                    // Copying the pack detail keeps the caller's element unchanged when the line
                    // children are added. Element(name) returns the first match, so pack-detail
                    // values win over line values with the same name. For example, pack Quantity 4
                    // and line Quantity 10 give Quantity "4".
                    element = new XElement(xPackDetail);

                    element.Add(xLine.Elements());
                }
                else
                    element = xLine;

                FillObjectFromXElement(this, element);

                // This keeps the two entries in step. An empty InitialEntry is set to DocEntry;
                // otherwise DocEntry is overwritten. For example, InitialEntry "88" with DocEntry
                // "90" leaves both as "88".
                if (String.IsNullOrEmpty(InitialEntry))
                    InitialEntry = DocEntry;
                else
                    DocEntry = InitialEntry;

                // lstLots always starts empty. lstPackages stays null here and must be assigned
                // before CalculateTotalQty.
                lstLots = new List<Lot>();
            }

            /// <summary>
            /// Lets Clone create an instance without needing any XML.
            /// </summary>
            private ItemDetail()
            {
            }

            /// <summary>
            /// Replaces Quantity with the sum of the package quantities, but only when lstPackages
            /// has entries. With an empty list, Quantity is left as it was.
            /// </summary>
            public void CalculateTotalQty()
            {
                if (lstPackages.Any())
                {
                    decimal totalQty = 0;

                    // Convert.ToDecimal parses with the current culture. A null Quantity counts as
                    // 0, but an empty string throws a FormatException.
                    lstPackages.ForEach(pack => totalQty += Convert.ToDecimal(pack.Quantity));

                    // For example, packages "2.5" and "1.25" give Quantity "3.75". Rounding keeps
                    // at most six decimal places.
                    Quantity = Math.Round(totalQty, 6).ToString();
                }
            }

            /// <summary>
            /// Copies every public property by name into a new instance. The copy is shallow, so
            /// lstPackages and lstLots are the same list objects as in the original.
            /// </summary>
            public ItemDetail Clone()
            {
                ItemDetail detail = new ItemDetail();
                foreach (PropertyInfo prop in detail.GetType().GetProperties())
                {
                    prop.SetValue(detail, GetType().GetProperty(prop.Name).GetValue(this, null), null);
                }

                return detail;
            }
        }

        /// <summary>
        /// One lot, serial or batch entry for an item. It keeps the three typed fields and also a
        /// dictionary of any values set by key.
        /// </summary>
        internal class Lot
        {
            public string ItemCode { get; set; }

            public string LotNumber { get; set; }

            public string SerialNumber { get; set; }

            public string BatchNumber { get; set; }

            public string ExpirationDate { get; set; }

            public string Quantity { get; set; }

            /// <summary>
            /// Every value passed to ManuallySetMember is stored here, whether or not it is also
            /// copied to a typed property.
            /// </summary>
            private Dictionary<string, object> Properties = new Dictionary<string, object>();

            /// <summary>
            /// The key is added or replaced, so setting the same key twice keeps the later value.
            /// </summary>
            public void ManuallySetMember(string key, object value, bool isUpdateObj)
            {
                if (Properties.ContainsKey(key))
                    Properties[key] = value;
                else
                    Properties.Add(key, value);

                // Only the item code, serial number and batch number keys are copied to the typed
                // properties. A null value with isUpdateObj true throws on ToString for those
                // three keys.
                if (isUpdateObj)
                    switch (key)
                    {
                        case BSP_FIELD_ITEM_CODE:
                            ItemCode = value.ToString();
                            break;

                        case BSP_FIELD_SN_NUMBER:
                            SerialNumber = value.ToString();
                            break;

                        case BSP_FIELD_BATCH_NUMBER:
                            BatchNumber = value.ToString();
                            break;
                    }
            }

            /// <summary>
            /// Returns the live dictionary, not a copy, so changes made by callers affect this Lot.
            /// </summary>
            public Dictionary<string, object> GetProperties()
            {
                return Properties;
            }
        }

        /// <summary>
        /// Identity of a lot, serial or batch number, so that equal entries can be found or merged
        /// in hashed collections.
        /// </summary>
        internal class LotSerialNumber : IEquatable<LotSerialNumber>
        {
            public string LotNumber { get; set; }

            public string SerialNumber { get; set; }

            public string BatchNumber { get; set; }

            /// <summary>
            /// Quantiy is not used by Equals or GetHashCode, so two entries that differ only in
            /// quantity count as equal.
            /// </summary>
            public double Quantiy { get; set; }

            public override bool Equals(object obj)
            {
                if (obj == null)
                    return false;

                LotSerialNumber lot = obj as LotSerialNumber;

                if (lot == null)
                    return false;
                else
                    return Equals(lot);
            }

            /// <summary>
            /// Null and empty are treated the same, which keeps the hash in line with Equals. For
            /// example, Serial null, Lot "L1", Batch "" gives the hash of "|L1|", the same as
            /// Serial "", Lot "L1", Batch null.
            /// </summary>
            public override int GetHashCode()
            {
                return ((string.IsNullOrEmpty(SerialNumber) ? "" : SerialNumber) + "|"
                    + (string.IsNullOrEmpty(LotNumber) ? "" : LotNumber) + "|"
                    + (string.IsNullOrEmpty(BatchNumber) ? "" : BatchNumber)).GetHashCode();
            }

            public bool Equals(LotSerialNumber other)
            {
                if (other == null)
                    return false;

                // string.Equals compares ordinally and is case-sensitive, so batch "abc" and "ABC"
                // are different.
                return (string.IsNullOrEmpty(SerialNumber) ? "" : SerialNumber).Equals(string.IsNullOrEmpty(other.SerialNumber) ? "" : other.SerialNumber)
                    && (string.IsNullOrEmpty(LotNumber) ? "" : LotNumber).Equals(string.IsNullOrEmpty(other.LotNumber) ? "" : other.LotNumber)
                    && (string.IsNullOrEmpty(BatchNumber) ? "" : BatchNumber).Equals(string.IsNullOrEmpty(other.BatchNumber) ? "" : other.BatchNumber);
            }
        }

        /// <summary>
        /// A plain holder that links a component to its father line and package. The two decimals
        /// start at 0.
        /// </summary>
        internal class ComponentPackDetial
        {
            public string fatherCode { get; set; }

            public string fatherLineNo { get; set; }

            public string packNum { get; set; }

            public string componentCode { get; set; }

            public string fatherTreeType { get; set; }

            public decimal dcomponentQty { get; set; }

            public decimal dComponentRatio { get; set; }

            public ComponentPackDetial()
            { }
        }

        /// <summary>
        /// Copies the fields of a DI API serial or batch entry into plain properties, so the values
        /// stay available without the COM object.
        /// </summary>
        internal class LotSerialBatchNumber
        {
            public string BatchNum { get; set; }

            public int BaseLineNumber { get; set; }

            public DateTime ExpiryDate { get; set; }

            public string InternalSerialNumber { get; set; }

            public string Location { get; set; }

            public DateTime ManufactureDate { get; set; }

            public string ManufacturerSerialNumber { get; set; }

            public string Notes { get; set; }

            public double Quantity { get; set; }

            public DateTime ReceptionDate { get; set; }

            public int SystemSerialNumber { get; set; }

            public LotSerialBatchNumber(SerialNumbers ser)
            {
                // For a serial, the BatchID is stored in BatchNum.
                BatchNum = ser.BatchID;
                BaseLineNumber = ser.BaseLineNumber;
                ExpiryDate = ser.ExpiryDate;
                InternalSerialNumber = ser.InternalSerialNumber;
                Location = ser.Location;
                ManufactureDate = ser.ManufactureDate;
                ManufacturerSerialNumber = ser.ManufacturerSerialNumber;
                Notes = ser.Notes;
                Quantity = ser.Quantity;
                ReceptionDate = ser.ReceptionDate;
                SystemSerialNumber = ser.SystemSerialNumber;
            }

            /// <summary>
            /// The batch constructor does not set ReceptionDate or SystemSerialNumber, so they stay
            /// at DateTime.MinValue and 0.
            /// </summary>
            public LotSerialBatchNumber(BatchNumbers batch)
            {
                BatchNum = batch.BatchNumber;
                BaseLineNumber = batch.BaseLineNumber;
                ExpiryDate = batch.ExpiryDate;
                InternalSerialNumber = batch.InternalSerialNumber;
                Location = batch.Location;
                ManufactureDate = batch.ManufacturingDate;
                ManufacturerSerialNumber = batch.ManufacturerSerialNumber;
                Notes = batch.Notes;
                Quantity = batch.Quantity;
            }
        }

        /// <summary>
        /// One serial or batch number with its quantity. IsBatch tells which kind SerialBatchNumber
        /// holds.
        /// </summary>
        internal class ITRSerialBatch
        {
            public bool IsBatch { get; set; }

            public string SerialBatchNumber { get; set; }

            public double Qty { get; set; }

            public ITRSerialBatch(bool isBatch, string num, double qty)
            {
                IsBatch = isBatch;

                SerialBatchNumber = num;

                Qty = qty;
            }
        }

        /// <summary>
        /// Says which commission sources apply, with their percentages. Per-item rates are kept by
        /// item code.
        /// </summary>
        internal class CommissionFix
        {
            public CommissionFix()
            {
                useCustomerComm = false;
                useEmployeeComm = false;
                useItemComm = false;
                CustomerCommPect = 0;
                EmployeeCommPect = 0;
                ItemCommPectDic = new Dictionary<string, double>();
            }
            public bool useCustomerComm { get; set; }
            public bool useEmployeeComm { get; set; }
            public bool useItemComm { get; set; }
            public double CustomerCommPect { get; set; }
            public double EmployeeCommPect { get; set; }
            public Dictionary<string, double> ItemCommPectDic { get; set; }
        }

        /// <summary>
        /// Adds each listed item's OITM commission percentage to cf.ItemCommPectDic, keyed by item
        /// code. Rows are read only when ExecuteRecordset returns true; otherwise the dictionary is
        /// not changed.
        /// </summary>
        private void QueryItemCommPect(CommissionFix cf, List<string> ItemList)
        {
            string MethodName = "QueryCustomerCommPect";
            Recordset rs = (Recordset)_oCompany.GetBusinessObject(BoObjectTypes.BoRecordset);
            string SQLStmtTemplate = "select [ItemCode],[CommisPcnt] from [OITM] where [ItemCode] in ('{0}')";
            // Each code goes through CheckNameforSQL and repeats are removed. Without this, a code
            // listed twice would come back twice and make Add throw.
            var l = ItemList.Select(e => { return CheckNameforSQL(e, ""); }).Distinct().ToList();
            // Joining with "','" inside the template's quotes builds the IN list. For example,
            // ["A","B","A"] becomes in ('A','B').
            string SQLStmt = string.Join("','", l.ToArray());
            if (ExecuteRecordset(ref rs, string.Format(SQLStmtTemplate, SQLStmt), MethodName))
            {
                rs.MoveFirst();
                while (!rs.EoF)
                {
                    // Dictionary.Add throws an ArgumentException if the key is already there, for
                    // example when the same CommissionFix is passed again with an overlapping item
                    // list.
                    cf.ItemCommPectDic.Add((string)rs.Fields.Item("ItemCode").Value, (double)rs.Fields.Item("CommisPcnt").Value);
                    rs.MoveNext();
                }
            }
            rs = null;
        }


        /// <summary>
        /// Prefix that LogTrace puts in front of every message.
        /// </summary>
        private const string _AdapterName = "Obdalia.Int.Platform.BSPSAPB1.BSPSAPB1: ";

        #region private methods

        /// <summary>
        /// On HANA, adapts SQL written in SQL Server style. It removes "WITH (NOLOCK)", changes
        /// ISNULL( to IFNULL(, and turns square brackets into double quotes. Other servers get the
        /// text back unchanged.
        /// </summary>
        private string CaseSensitive(string sql)
        {
            if (IsHanaDB())
            {
                sql = sql.Replace("WITH (NOLOCK)", " ");
                sql = sql.Replace("ISNULL(", "IFNULL(");

                bool blFlag = true;
                char[] chars = sql.ToCharArray();

                for (int i = 0; i < chars.Count(); i++)
                {
                    // Each single quote flips blFlag, so brackets inside string literals are kept.
                    // An escaped '' flips it twice and leaves it as it was.
                    if (sql[i] == '\'')
                    {
                        blFlag = !blFlag;
                    }
                    else if (sql[i] == '[' || sql[i] == ']')
                    {
                        // For example, select [ItemCode] from [OITM] where [ItemCode]='[x]'
                        // becomes select "ItemCode" from "OITM" where "ItemCode"='[x]'.
                        if (blFlag)
                        {
                            chars[i] = '\"';
                        }
                    }
                }

                sql = new string(chars);
            }

            return sql;
        }

        private bool IsHanaDB()
        {
            // Compares the connection's server type with the value GetDBSeverType gives for the
            // HANA type constant.
            if (_oCompany.DbServerType == (BoDataServerTypes)GetDBSeverType(SQL_TYPE_HANADB))
                return true;
            return false;
        }

        /// <summary>
        /// Logs a trace message.
        /// </summary>
        /// <param name="sMessage">Message to log.</param>
        private void LogTrace(string sMessage)
        {
            // The adapter prefix lets these messages be told apart from other log output.
            LogMessage(_AdapterName + sMessage);
        }

        /// <summary>
        /// Logs the begin of a method.
        /// </summary>
        /// <param name="sFullClassName"></param>
        /// <param name="sMethodName"></param>
        private void LogMethodStarted(String sFullClassName, String sMethodName, params object[] args)
        {
            base.LogMethodStarted(sFullClassName, sMethodName, args);
        }

        /// <summary>
        /// Logs the end of a method.
        /// </summary>
        /// <param name="sFullClassName"></param>
        /// <param name="sMethodName"></param>
        private void LogMethodEnded(String sFullClassName, String sMethodName, params object[] args)
        {
            // Passes the call to the base class's LogMessageEnded.
            base.LogMessageEnded(sFullClassName, sMethodName, args);
        }

        /// <summary>
        /// Sets each public instance property from the child element of the same name. A string
        /// property with no matching element is set to "" instead of staying null, while any other
        /// property with no match is left unchanged.
        /// </summary>
        private static void FillObjectFromXElement<T>(T t, XElement element)
        {
            if (t == null)
                return;

            PropertyInfo[] properties = t.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);

            if (properties.Length <= 0)
                return;

            foreach (PropertyInfo property in properties)
            {
                // Element returns the first child with that name, and its Value is the element's
                // full text content.
                if (element.Element(property.Name) != null)
                {
                    property.SetValue(t, element.Element(property.Name).Value, null);
                }
                else if (property.PropertyType == typeof(string))
                {
                    // set string type to empty rather than null
                    property.SetValue(t, string.Empty, null);
                }
            }
        }

        /// <summary>
        /// Reads the item code from an XmlNode line and passes it through CheckNameforSQL.
        /// SelectSingleNode returns null when there is no such child, so a line without an item
        /// code throws a NullReferenceException.
        /// </summary>
        private string GetItemCodeForSQL(XmlNode line)
        {
            return CheckNameforSQL(line.SelectSingleNode(BSP_FIELD_ITEM_CODE).InnerText, "");
        }
        #endregion private methods
    }
}
