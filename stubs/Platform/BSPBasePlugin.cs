// Stand-in for the integration platform's plug-in base (assembly Obdalia.Int.Platform.BSPPlugin).
// The real platform is not available here. This file covers what the SAP plug-in calls: the abstract
// base class BSPBasePlugin (the operations the plug-in overrides, the processing mode read from the
// request, the log calls, and the partner-level configuration and document-number services that the
// host provides), and the platform enums the plug-in uses.

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using BspAddon;

namespace Obdalia.Int.Platform.BSPPlugin
{
    /// <summary>What the platform asks an import or list call to do. The request names it (see GetProcessingMode).</summary>
    public enum ImportProcessingMode
    {
        ImportAll,
        ImportBatch,
        ImportBatchByDate,
        InventoryReport,
        Production,
        Test
    }

    /// <summary>Value of the Mode attribute of a response's ResponseData element (used as .ToString()).</summary>
    public enum XmlAttributeString
    {
        Xml,
        Native
    }

    /// <summary>Severity of one status entry in a response.</summary>
    public enum StatusSeverity
    {
        Error,
        Info,
        Successful,
        Warning
    }

    /// <summary>Which kind of operation a status entry belongs to.</summary>
    public enum TransactionMode
    {
        Export,
        Import,
        List,
        Reject
    }

    /// <summary>
    /// Component type of a bill-of-materials line (SAP's ITT1.Type). A sales item component carries
    /// SAP's item object type code, 4.
    /// </summary>
    public enum KitComponentType
    {
        SalesItem = 4
    }

    /// <summary>
    /// Base class of every plug-in. The platform creates the plug-in, calls Connect with the request
    /// carrying the settings, then the operations, each with request XML, and reads the XML they return.
    /// </summary>
    public abstract class BSPBasePlugin
    {
        /// <summary>Name of the request attribute that carries the processing mode.</summary>
        public const string ProcessingModeAttribute = "ProcessingMode";

        /// <summary>
        /// Partner-level configuration the host holds, one Parameters XML per partner and transaction
        /// type, keyed by acctId + "|" + txnType (case ignored). The host program fills it;
        /// RequestTransactionConfiguration reads it and UpdateTransactionConfiguration writes it.
        /// </summary>
        public Dictionary<string, string> TransactionConfigurations { get; } =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The last document number handed out per counter (see RequestNextDocumentNumber). The host
        /// may seed a counter; an unseeded counter starts at 0, so its first number is 1.
        /// </summary>
        public Dictionary<string, long> DocumentNumbers { get; } =
            new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);

        private readonly object _numberLock = new object();

        public BSPBasePlugin()
        {
        }

        #region Operations the plug-in overrides

        public virtual bool BatchImportProcessing
        {
            get { return false; }
        }

        public virtual XmlNode Connect(XmlNode xmlRequest)
        {
            throw new NotSupportedException("This plug-in does not implement Connect.");
        }

        public virtual void Disconnect()
        {
            throw new NotSupportedException("This plug-in does not implement Disconnect.");
        }

        public virtual XmlNode ExportTransactions(XmlNode xmlRequest)
        {
            throw new NotSupportedException("This plug-in does not implement ExportTransactions.");
        }

        public virtual XmlNode GetAddressList(XmlNode xmlRequest)
        {
            throw new NotSupportedException("This plug-in does not implement GetAddressList.");
        }

        public virtual XmlNode GetItemList(XmlNode xmlRequest)
        {
            throw new NotSupportedException("This plug-in does not implement GetItemList.");
        }

        public virtual XmlNode GetParameterValues(XmlNode xmlRequest)
        {
            throw new NotSupportedException("This plug-in does not implement GetParameterValues.");
        }

        public virtual XmlNode GetPartnerList(XmlNode xmlRequest)
        {
            throw new NotSupportedException("This plug-in does not implement GetPartnerList.");
        }

        public virtual XmlNode GetTransactionList(XmlNode xmlRequest)
        {
            throw new NotSupportedException("This plug-in does not implement GetTransactionList.");
        }

        public virtual XmlNode ImportTransactions(XmlNode xmlRequest)
        {
            throw new NotSupportedException("This plug-in does not implement ImportTransactions.");
        }

        #endregion

        #region Processing mode

        /// <summary>The mode of the current import or list call; the plug-in sets it from GetProcessingMode.</summary>
        protected ImportProcessingMode ProcessingMode { get; set; }

        /// <summary>
        /// Reads the processing mode from the request. The mode is the ProcessingMode attribute of the
        /// request's root element, one of the ImportProcessingMode names (case ignored):
        /// <code>
        /// &lt;Request ProcessingMode="ImportBatch"&gt;
        ///   &lt;Parameters&gt;
        ///     &lt;Parameter Type="Filter" Name="TransactionKey"&gt;...&lt;/Parameter&gt;
        ///   &lt;/Parameters&gt;
        /// &lt;/Request&gt;
        /// </code>
        /// It is an attribute and not a Parameter because the plug-in hands the whole Parameters list
        /// to its settings only when the first Parameter is of Type "Configuration" (ReadRequestParams).
        /// A missing or unknown mode throws ArgumentException.
        /// </summary>
        protected ImportProcessingMode GetProcessingMode(XmlNode request)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            XmlElement root = request as XmlElement ?? (request as XmlDocument)?.DocumentElement;
            string value = root?.GetAttribute(ProcessingModeAttribute);
            if (string.IsNullOrWhiteSpace(value))
                throw new ArgumentException(string.Format(
                    "The request has no {0} attribute on its root element; expected one of: {1}.",
                    ProcessingModeAttribute, string.Join(", ", Enum.GetNames(typeof(ImportProcessingMode)))),
                    nameof(request));

            string name = Enum.GetNames(typeof(ImportProcessingMode))
                .FirstOrDefault(n => string.Equals(n, value.Trim(), StringComparison.OrdinalIgnoreCase));
            if (name == null)
                throw new ArgumentException(string.Format(
                    "The request's {0} '{1}' is not one of: {2}.",
                    ProcessingModeAttribute, value, string.Join(", ", Enum.GetNames(typeof(ImportProcessingMode)))),
                    nameof(request));

            return (ImportProcessingMode)Enum.Parse(typeof(ImportProcessingMode), name);
        }

        #endregion

        #region Logging

        protected void LogMethodStarted(string className, string methodName, params object[] args)
        {
            BSPTrace.TextTrace(className + "." + methodName + " started" + FormatArgs(args), (int)MsgLvl.MSG_VERBOSE);
        }

        protected void LogMessageEnded(string className, string methodName, params object[] args)
        {
            BSPTrace.TextTrace(className + "." + methodName + " ended" + FormatArgs(args), (int)MsgLvl.MSG_VERBOSE);
        }

        protected void LogMessage(params object[] parts)
        {
            string message = parts == null ? string.Empty : string.Join(" ", parts.Select(p => p?.ToString() ?? string.Empty));
            BSPTrace.TextTrace(message, (int)MsgLvl.MSG_INFORM);
        }

        protected void LogException(Exception exception)
        {
            BSPTrace.TextTrace("Exception: " + (exception?.ToString() ?? "(null)"), (int)MsgLvl.MSG_ERROR);
        }

        private static string FormatArgs(object[] args)
        {
            if (args == null || args.Length == 0)
                return string.Empty;
            return " (" + string.Join(", ", args.Select(a => a?.ToString() ?? "null")) + ")";
        }

        #endregion

        #region Services of the host

        /// <summary>
        /// Returns the partner-level configuration (a Parameters XML) that the host holds for the
        /// partner and transaction type, or an empty string when it holds none.
        /// </summary>
        protected string RequestTransactionConfiguration(string acctId, string txnType)
        {
            string xml;
            return TransactionConfigurations.TryGetValue(ConfigurationKey(acctId, txnType), out xml) && xml != null
                ? xml
                : string.Empty;
        }

        /// <summary>Stores the partner-level configuration, so a later RequestTransactionConfiguration returns it.</summary>
        protected void UpdateTransactionConfiguration(string acctId, string txnType, string xml)
        {
            TransactionConfigurations[ConfigurationKey(acctId, txnType)] = xml ?? string.Empty;
        }

        /// <summary>
        /// Hands out the next number of a document-number counter and returns it as text. The counter
        /// is the setting named parameterName, holding the last number handed out: with partnerSetting
        /// it is that setting in the partner's configuration as the host holds it (the first of the
        /// partner's transaction types that has it), which takes the new number. A partner without the
        /// setting, or a call without partnerSetting, counts in DocumentNumbers (key acctId + "|" +
        /// parameterName with partnerSetting, else parameterName).
        /// </summary>
        protected string RequestNextDocumentNumber(string acctId, bool partnerSetting, string parameterName)
        {
            string key = partnerSetting ? (acctId ?? string.Empty) + "|" + parameterName : parameterName ?? string.Empty;
            lock (_numberLock)
            {
                foreach (string configurationKey in TransactionConfigurations.Keys.Where(k => partnerSetting && k.StartsWith((acctId ?? string.Empty) + "|", StringComparison.OrdinalIgnoreCase)).ToList())
                {
                    XmlDocument configuration = new XmlDocument();
                    configuration.LoadXml(TransactionConfigurations[configurationKey]);
                    XmlElement setting = configuration.DocumentElement.ChildNodes.OfType<XmlElement>()
                        .FirstOrDefault(p => string.Equals(p.GetAttribute("Name"), parameterName, StringComparison.OrdinalIgnoreCase));
                    if (setting != null)
                    {
                        setting.InnerText = (long.Parse(setting.InnerText.Trim(), System.Globalization.CultureInfo.InvariantCulture) + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
                        TransactionConfigurations[configurationKey] = configuration.OuterXml;
                        return setting.InnerText;
                    }
                }
                long last;
                DocumentNumbers.TryGetValue(key, out last);
                long next = last + 1;
                DocumentNumbers[key] = next;
                return next.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        private static string ConfigurationKey(string acctId, string txnType)
        {
            return (acctId ?? string.Empty) + "|" + (txnType ?? string.Empty);
        }

        #endregion
    }
}
