using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Obdalia.Int.Platform.BSPPlugin;
using SAPbobsCOM;

namespace Obdalia.Int.Platform.BSPSAPB1
{
    public partial class BSPSAPB1 : BSPBasePlugin
    {
        /// <summary>
        /// Checks that the item of every line exists in SAP and keeps the items' ItemCode and
        /// default vendor (CardCode) in _ItemInfoDataTable, which the drop-ship purchase order
        /// reads. A line without ItemCode gets it from its bar code (CodeBars or BarCode, OITM) or
        /// from the customer's catalog number (SubCatNum, OSCN for sCardCode); the special lines
        /// that follow such a line take the item code too. Every missing item is listed in one
        /// exception, e.g. "Error Parsing Purchase Order PO-1 Export XML... \nPurchase Order Item
        /// Line 2: X9 does not exist in SAP. \n".
        /// </summary>
        private void CheckAllItemsCode(List<XmlNode> xmlLines, string sDocumentType, string sBaseEntry, bool bParterSetting, string sCardCode = null, List<XmlNode> specialLines = null)
        {
            string sMethodName = "CheckAllItemsCode()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);

            List<XmlNode> lstNoItemCode = xmlLines.Where(l => string.IsNullOrEmpty(GetElementValue(l, BSP_FIELD_ITEM_CODE, string.Empty))).ToList();
            if (lstNoItemCode.Count > 0)
            {
                AssignItemCodes(lstNoItemCode, "BarCode", "[ItemCode],[CodeBars]", "[OITM]", string.Empty, specialLines);
                if (!string.IsNullOrEmpty(sCardCode))
                {
                    AssignItemCodes(lstNoItemCode, "SubCatNum", "[ItemCode],[Substitute]", "[OSCN]", BuildInClause(SQL_WHERE, "[CardCode]", new List<string> { sCardCode }) + " ", specialLines);
                }
                if (lstNoItemCode.Any(l => string.IsNullOrEmpty(GetElementValue(l, BSP_FIELD_ITEM_CODE, string.Empty))))
                {
                    throw new Exception(MESSAGE_SO_ITEM_CODE_CANNOT_BE_EMPTY);
                }
            }

            List<string> lstItemCodes = xmlLines.Select(l => l[BSP_FIELD_ITEM_CODE].InnerText).Distinct().ToList();
            string sSql = string.Format(SQL_SELECT_ITEM_STRING, "[ItemCode],[CardCode]", "[OITM]", BuildInClause(SQL_WHERE, "[ItemCode]", lstItemCodes));
            _ItemInfoDataTable = ExcuteDataTable(sSql, sMethodName);

            StringBuilder sbMissingItems = new StringBuilder();
            for (int iLine = 0; iLine < xmlLines.Count; iLine++)
            {
                string sItemCode = xmlLines[iLine][BSP_FIELD_ITEM_CODE].InnerText;
                if (!_ItemInfoDataTable.AsEnumerable().Any(item => item.Field<string>(BSP_FIELD_ITEM_CODE) == sItemCode))
                {
                    sbMissingItems.Append(string.Format(MESSAGE_ITEM_MISSING_ERROR, sDocumentType, iLine + 1, sItemCode));
                }
            }
            if (sbMissingItems.Length > 0)
            {
                throw new Exception(string.Format(MESSAGE_EXPORT_TXN_NUMBER_ERROR, sDocumentType, sBaseEntry) + sbMissingItems.ToString());
            }
            LogMethodEnded(_sCLASS_NAME, sMethodName);
        }

        /// <summary>
        /// Gives each line without ItemCode the item whose code column (the second one selected
        /// from sTable) equals the line's sElement value, and copies that item code onto the special
        /// lines that carry the same value in their sElement attribute. CodeBars is read as the bar
        /// code where BarCode is absent, as GetSpecialLines does.
        /// </summary>
        private void AssignItemCodes(List<XmlNode> xmlLines, string sElement, string sColumns, string sTable, string sCondition, List<XmlNode> specialLines)
        {
            string sMethodName = "AssignItemCodes()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);

            Func<XmlNode, string> getCode = l => sElement == "BarCode" ? GetElementValue(l, sElement, GetElementValue(l, BSP_FIELD_CODE_BARS, string.Empty)) : GetElementValue(l, sElement, string.Empty);
            List<string> lstCodes = xmlLines.Where(l => string.IsNullOrEmpty(GetElementValue(l, BSP_FIELD_ITEM_CODE, string.Empty))).Select(getCode).Where(c => !string.IsNullOrEmpty(c)).Distinct().ToList();
            if (lstCodes.Count > 0)
            {
                string sCodeColumn = sColumns.Split(',')[1];
                DataTable dtItems = ExcuteDataTable(string.Format(SQL_SELECT_ITEM_STRING, sColumns, sTable, (string.IsNullOrEmpty(sCondition) ? BuildInClause(SQL_WHERE, sCodeColumn, lstCodes) : sCondition + BuildInClause(SQL_AND, sCodeColumn, lstCodes))), sMethodName);
                foreach (DataRow drItem in dtItems.Rows)
                {
                    string sCode = drItem[1].ToString();
                    string sItemCode = drItem[0].ToString();
                    foreach (XmlNode xmlLine in xmlLines.Where(l => string.IsNullOrEmpty(GetElementValue(l, BSP_FIELD_ITEM_CODE, string.Empty)) && getCode(l) == sCode))
                    {
                        CreateChildNode(xmlLine, BSP_FIELD_ITEM_CODE, sItemCode);
                    }
                    foreach (XmlNode xmlSpecialLine in (specialLines ?? new List<XmlNode>()).Where(l => l.Attributes[sElement] != null && l.Attributes[sElement].Value == sCode
                        && (l.Attributes[BSP_FIELD_ITEM_CODE] == null || string.IsNullOrEmpty(l.Attributes[BSP_FIELD_ITEM_CODE].Value))))
                    {
                        xmlSpecialLine.Attributes.SetNamedItem(CreateAtt(xmlSpecialLine, BSP_FIELD_ITEM_CODE, sItemCode));
                    }
                }
            }
            LogMethodEnded(_sCLASS_NAME, sMethodName);
        }

        /// <summary>
        /// Checks the EDI UnitPrice of each line against the item's SAP price for the customer
        /// (GetPriceListBasic: the price in the customer's base price list, else in the item's
        /// first price list) as PRICEVERIFICATION says, through CheckDocumentUpdatePrice: keep it
        /// with a warning, replace it by the SAP price, or refuse the document. Lines without a
        /// UnitPrice, or whose item has no SAP price, keep what they have.
        /// </summary>
        private void ProcessUnitPrice(XmlNode xmlHeader, List<XmlNode> xmlLines, string sDocumentType, bool bParterSetting)
        {
            string sMethodName = "ProcessUnitPrice()";
            LogMethodStarted(_sCLASS_NAME, sMethodName);

            List<XmlNode> lstPricedLines = xmlLines.Where(l => !string.IsNullOrEmpty(GetElementValue(l, BSP_FIELD_UNIT_PRICE, string.Empty))).ToList();
            if (string.IsNullOrEmpty(_oConfigSettings.GetValue(FRAMEWORK_PARAM_PRICE_VERIFICATION, null)) || lstPricedLines.Count == 0)
            {
                LogMethodEnded(_sCLASS_NAME, sMethodName);
                return;
            }

            string[] arrItemCodes = lstPricedLines.Select(l => l[BSP_FIELD_ITEM_CODE].InnerText).Distinct().ToArray();
            XElement xPrices = GetPriceListBasic(arrItemCodes, GetElementValue(xmlHeader, BSP_FIELD_CARD_CODE, string.Empty));
            foreach (XmlNode xmlLine in lstPricedLines)
            {
                XElement xPrice = xPrices == null ? null : xPrices.Elements("row")
                    .Where(p => p.Element(BSP_FIELD_ITEM_CODE).Value == xmlLine[BSP_FIELD_ITEM_CODE].InnerText && !string.IsNullOrEmpty(p.Element("Price").Value))
                    .OrderBy(p => p.Element("OrderNum").Value).FirstOrDefault();
                if (xPrice != null)
                {
                    CheckDocumentUpdatePrice(xmlLine, decimal.Parse(xPrice.Element("Price").Value, NumberStyles.Float, CultureInfo.InvariantCulture));
                }
            }
            LogMethodEnded(_sCLASS_NAME, sMethodName);
        }
    }
}
