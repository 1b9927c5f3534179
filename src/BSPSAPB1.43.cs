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
        private void CheckAllItemsCode(List<XmlNode> xmlLines, string sDocumentType, string sBaseEntry, bool bParterSetting, string sCardCode = null, List<XmlNode> specialLines = null)
        {
            throw new NotImplementedException("CheckAllItemsCode");
        }

        private void ProcessUnitPrice(XmlNode xmlHeader, List<XmlNode> xmlLines, string sDocumentType, bool bParterSetting)
        {
            throw new NotImplementedException("ProcessUnitPrice");
        }
    }
}
