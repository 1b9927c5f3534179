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
        private void CreateBlanketAgreement(XmlNode xmlRequest)
        {
            throw new NotImplementedException("CreateBlanketAgreement");
        }
    }
}
