// Stand-in for SAP Business One's UI API (SAPbouiCOM): the three types the plug-in's single-sign-on
// path uses (SboGuiApi, Application, Company). There is no SAP Business One client on this machine,
// so SboGuiApi.Connect fails with an exception that says so.
using System;

namespace SAPbouiCOM
{
    public class SboGuiApi
    {
        private const string NoClientMessage =
            "No SAP Business One client is running on this machine: single sign-on through the UI API needs a running client.";

        public SboGuiApi()
        {
        }

        public void Connect(string connectionString)
        {
            throw new InvalidOperationException(NoClientMessage);
        }

        public Application GetApplication(int index)
        {
            throw new InvalidOperationException(NoClientMessage);
        }
    }

    public class Application
    {
        internal Application()
        {
        }

        public Company Company { get; internal set; }
    }

    public class Company
    {
        internal Company()
        {
        }

        public string GetConnectionContext(string contextCookie)
        {
            throw new InvalidOperationException("No SAP Business One client is running on this machine.");
        }
    }
}
