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
        private void ProcessLines(XmlNode xmlHeader, List<XmlNode> xmlLines, Documents oDocument, string sDocumentType, bool bParterSetting, string sBaseEntry, string allowOvership, bool isService, bool bIsPOInvFlow, bool isCreateSapAsn, bool isRecieptDocument, bool isInvoiceDocument, object shipDetail)
        {
            throw new NotImplementedException("ProcessLines");
        }
    }
}
