using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using Obdalia.Int.Platform.BSPPlugin;
using SAPbobsCOM;

namespace Obdalia.Int.Platform.BSPSAPB1
{
    public partial class BSPSAPB1 : BSPBasePlugin
    {
        private void WriteImportTxnsResponseData(XmlTextWriter xmlWriter, List<string> lstTxnIds, List<string> lstDraftTxnIds, ImportTxnInfo importTxnInfo, string sPickId = null, string sStatus = null)
        {
            throw new NotImplementedException("WriteImportTxnsResponseData");
        }

        private void CreateAddressXml(XElement xAddressInfo, XElement xAddress, string sAddressType)
        {
            throw new NotImplementedException("CreateAddressXml");
        }

        private void AppendAddressXNode(XElement xAddressInfo, XElement xAddress, XElement xHeaderElement, string sDocEntry, string sCardCode, string sAddressCode, string sAddressType)
        {
            throw new NotImplementedException("AppendAddressXNode");
        }
    }
}
