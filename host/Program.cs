// The start: does the integration platform's part for one run. It creates the plug-in, connects it
// with the settings in a request file, runs one operation with a second request file, prints each
// response's XML and disconnects.
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using Obdalia.Int.Platform.BSPSAPB1;

internal static class Program
{
    /// <summary>
    /// The keys ignore case, so "Items" and "ITEMS" pick the same entry; each entry passes the
    /// loaded request root to one plug-in method and returns its response node.
    /// </summary>
    private static readonly Dictionary<string, Func<BSPSAPB1, XmlNode, XmlNode>> Operations =
        new Dictionary<string, Func<BSPSAPB1, XmlNode, XmlNode>>(StringComparer.OrdinalIgnoreCase)
        {
            { "export", (p, r) => p.ExportTransactions(r) },
            { "import", (p, r) => p.ImportTransactions(r) },
            { "transactions", (p, r) => p.GetTransactionList(r) },
            { "items", (p, r) => p.GetItemList(r) },
            { "partners", (p, r) => p.GetPartnerList(r) },
            { "addresses", (p, r) => p.GetAddressList(r) },
        };

    private static int Main(string[] args)
    {
        var positional = new List<string>();
        string partnerSettings = null;
        // "--partner-settings" takes the next argument as its file; as the last argument it has no
        // value and is kept as a positional argument instead.
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--partner-settings" && i + 1 < args.Length)
                partnerSettings = args[++i];
            else
                positional.Add(args[i]);
        }
        // && binds tighter than ||, so this rejects any count other than 1 or 3, and a count of 3
        // whose operation name is unknown; e.g. "host c.xml items r.xml" passes with positional
        // [c.xml, items, r.xml].
        if (positional.Count != 1 && positional.Count != 3 || positional.Count == 3 && !Operations.ContainsKey(positional[1]))
        {
            Console.Error.WriteLine("usage: host <connect-request.xml> [export|import|transactions|items|partners|addresses <request.xml>] [--partner-settings <file.xml>]");
            return 2;
        }

        var plugin = new BSPSAPB1();
        if (partnerSettings != null)
        {
            // <PartnerSettings><Partner AcctId=".." TransactionType=".."><Parameters>..</Parameters></Partner></PartnerSettings>
            foreach (XElement partner in XDocument.Load(partnerSettings).Root.Elements("Partner"))
                plugin.TransactionConfigurations[(string)partner.Attribute("AcctId") + "|" + (string)partner.Attribute("TransactionType")] =
                    partner.Element("Parameters").ToString(SaveOptions.DisableFormatting);
        }
        // Set only after Connect returns, so the finally block disconnects only a plug-in that
        // connected, on success and on failure alike.
        bool connected = false;
        try
        {
            Print("Connect", plugin.Connect(Load(positional[0])));
            connected = true;
            if (positional.Count == 3)
                Print(positional[1], Operations[positional[1]](plugin, Load(positional[2])));
            // Reached only when Connect and the operation did not throw, so a failed run leaves
            // the settings file as it was.
            if (partnerSettings != null)
                SavePartnerSettings(plugin, partnerSettings);
            return 0;
        }
        catch (Exception e)
        {
            // Only the message is printed; the exit code 1 sets a failure apart from the usage
            // error (2).
            Console.Error.WriteLine("error: " + e.Message);
            return 1;
        }
        finally
        {
            if (connected)
                plugin.Disconnect();
        }
    }

    // The platform keeps the partner-level settings that changed in the run (the document numbers
    // it handed out, what the plug-in updated) for the next one.
    private static void SavePartnerSettings(BSPSAPB1 plugin, string path)
    {
        XDocument settings = XDocument.Load(path);
        bool changed = false;
        // Each Partner's Parameters is replaced by the plug-in's current value for the same key;
        // XNode.DeepEquals compares the XML trees, so the file is written only when at least one
        // partner differs.
        foreach (XElement partner in settings.Root.Elements("Partner"))
        {
            XElement parameters = XElement.Parse(plugin.TransactionConfigurations[(string)partner.Attribute("AcctId") + "|" + (string)partner.Attribute("TransactionType")]);
            changed |= !XNode.DeepEquals(parameters, partner.Element("Parameters"));
            partner.Element("Parameters").ReplaceWith(parameters);
        }
        if (changed)
            settings.Save(path);
    }

    private static XmlNode Load(string path)
    {
        var document = new XmlDocument();
        document.Load(path);
        // The root element is returned; its owner document stays reachable through it.
        return document.DocumentElement;
    }

    private static void Print(string operation, XmlNode response)
    {
        Console.WriteLine("== " + operation);
        // The XML is parsed again so that the response prints indented.
        Console.WriteLine(response == null ? "(no response)" : XElement.Parse(response.OuterXml).ToString());
    }
}
