// Stand-in for the integration platform's plug-in base: the configuration settings store
// (ConfigSettings) that the plug-in fills from requests and from the host's partner-level
// configuration, reads through GetValue/GetBoolValue/GetDoubleValue, changes through SetValue, and
// whose changed partner-level sets it hands back to the host (UpdateTransactionConfiguration).

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Obdalia.Int.Platform.BSPPlugin
{
    /// <summary>
    /// Settings come as Parameters XML:
    /// <code>
    /// &lt;Parameters&gt;
    ///   &lt;Parameter Type="Configuration" Name="SQLSERVER.SERVERNAME"&gt;dbhost&lt;/Parameter&gt;
    ///   ...
    /// &lt;/Parameters&gt;
    /// </code>
    /// Only Parameters of Type "Configuration" are settings; names are matched ignoring case.
    /// The store holds numbered sets: set 0 is the company level (everything added with an empty
    /// acctId, merged), sets 1.. are partner-level sets, one per acctId and transaction type, in the
    /// order they were first added. Count counts all sets, so the partner-level sets are 1..Count-1
    /// (the plug-in walks them so, SetNextDraftDocNum). The partner-level set added last is the
    /// current one: partner-level reads and writes go to it.
    /// A missing key is never an error: GetValue returns the given default (null when none is given).
    /// bDoNotThrowException only matters when a value is present but cannot be read as the asked type
    /// (GetBoolValue): then it returns the default instead of throwing FormatException.
    /// </summary>
    public class ConfigSettings
    {
        private const string ParametersElement = "Parameters";
        private const string ParameterElement = "Parameter";
        private const string TypeAttribute = "Type";
        private const string NameAttribute = "Name";
        private const string ConfigurationType = "Configuration";

        private static readonly string[] TrueWords = { "True", "Y", "Yes", "1" };
        private static readonly string[] FalseWords = { "False", "N", "No", "0" };

        private sealed class SettingSet
        {
            public string AcctId;
            public string TxnType;
            public XmlDocument Document;
            public bool Updated;
        }

        private readonly List<SettingSet> _sets = new List<SettingSet>();
        private SettingSet _currentPartnerSet;

        public ConfigSettings()
        {
            _sets.Add(new SettingSet { AcctId = string.Empty, TxnType = string.Empty, Document = Parse(null) });
        }

        /// <summary>Number of sets, the company-level set 0 included.</summary>
        public int Count
        {
            get { return _sets.Count; }
        }

        /// <summary>
        /// Adds settings. With an empty acctId they are merged into the company level (a name already
        /// there takes the new value). Otherwise they become the partner-level set of acctId and
        /// txnType, replacing an earlier set of the same pair, and that set becomes the current one.
        /// Empty or null XML is an empty set.
        /// </summary>
        public void Add(string parametersXml, string acctId, string txnType)
        {
            XmlDocument parsed = Parse(parametersXml);

            if (string.IsNullOrEmpty(acctId))
            {
                SettingSet company = _sets[0];
                foreach (XmlElement parameter in ConfigurationParameters(parsed))
                    Write(company, parameter.GetAttribute(NameAttribute), parameter.InnerText, false);
                return;
            }

            SettingSet set = _sets.Find(s => s != _sets[0]
                && string.Equals(s.AcctId, acctId, StringComparison.OrdinalIgnoreCase)
                && string.Equals(s.TxnType, txnType ?? string.Empty, StringComparison.OrdinalIgnoreCase));
            if (set == null)
            {
                set = new SettingSet { AcctId = acctId, TxnType = txnType ?? string.Empty };
                _sets.Add(set);
            }
            set.Document = parsed;
            set.Updated = false;
            _currentPartnerSet = set;
        }

        /// <summary>
        /// The value of a setting. With partnerSetting the current partner-level set is asked first and
        /// the company level second; without it only the company level. A missing key gives defaultValue.
        /// </summary>
        public string GetValue(string key, string defaultValue = null, bool partnerSetting = false, bool bDoNotThrowException = false)
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));

            XmlElement parameter = null;
            if (partnerSetting && _currentPartnerSet != null)
                parameter = Find(_currentPartnerSet, key);
            if (parameter == null)
                parameter = Find(_sets[0], key);

            return parameter != null ? parameter.InnerText : defaultValue;
        }

        /// <summary>
        /// A yes/no setting: "True", "Y", "Yes", "1" are true and "False", "N", "No", "0" false (case
        /// ignored). Missing or empty gives defaultValue; any other text throws FormatException, or
        /// gives defaultValue with bDoNotThrowException.
        /// </summary>
        public bool GetBoolValue(string key, bool defaultValue = false, bool partnerSetting = false, bool bDoNotThrowException = false)
        {
            string value = GetValue(key, null, partnerSetting);
            if (string.IsNullOrWhiteSpace(value))
                return defaultValue;

            value = value.Trim();
            if (Array.Exists(TrueWords, w => string.Equals(w, value, StringComparison.OrdinalIgnoreCase)))
                return true;
            if (Array.Exists(FalseWords, w => string.Equals(w, value, StringComparison.OrdinalIgnoreCase)))
                return false;
            if (bDoNotThrowException)
                return defaultValue;
            throw new FormatException(string.Format("Configuration setting {0} has the value '{1}', which is not a yes/no value.", key, value));
        }

        /// <summary>A number setting (invariant culture). Missing or empty gives defaultValue; other text throws FormatException.</summary>
        public double GetDoubleValue(string key, double defaultValue, bool partnerSetting)
        {
            string value = GetValue(key, null, partnerSetting);
            if (string.IsNullOrWhiteSpace(value))
                return defaultValue;

            double result;
            if (double.TryParse(value.Trim(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result))
                return result;
            throw new FormatException(string.Format("Configuration setting {0} has the value '{1}', which is not a number.", key, value));
        }

        /// <summary>
        /// Sets a value in the current partner-level set (partnerSetting, when one has been added) or
        /// else in the company level, adding the Parameter when the set lacks it. A set whose value
        /// changes is marked updated.
        /// </summary>
        public void SetValue(string key, string value, bool partnerSetting)
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));

            SettingSet target = partnerSetting && _currentPartnerSet != null ? _currentPartnerSet : _sets[0];
            Write(target, key, value ?? string.Empty, true);
        }

        public string GetAcctId(int index)
        {
            return _sets[index].AcctId;
        }

        public string GetTxnType(int index)
        {
            return _sets[index].TxnType;
        }

        /// <summary>The set's Parameters element, with the changes SetValue made.</summary>
        public XmlNode GetXml(int index)
        {
            return _sets[index].Document.DocumentElement;
        }

        /// <summary>True once SetValue has changed the set since it was added.</summary>
        public bool IsUpdated(int index)
        {
            return _sets[index].Updated;
        }

        private static void Write(SettingSet set, string key, string value, bool markUpdated)
        {
            XmlElement parameter = Find(set, key);
            if (parameter == null)
            {
                parameter = set.Document.CreateElement(ParameterElement);
                parameter.SetAttribute(TypeAttribute, ConfigurationType);
                parameter.SetAttribute(NameAttribute, key);
                parameter.InnerText = value;
                set.Document.DocumentElement.AppendChild(parameter);
                set.Updated |= markUpdated;
            }
            else if (parameter.InnerText != value)
            {
                parameter.InnerText = value;
                set.Updated |= markUpdated;
            }
        }

        private static XmlElement Find(SettingSet set, string key)
        {
            foreach (XmlElement parameter in ConfigurationParameters(set.Document))
            {
                if (string.Equals(parameter.GetAttribute(NameAttribute), key, StringComparison.OrdinalIgnoreCase))
                    return parameter;
            }
            return null;
        }

        private static IEnumerable<XmlElement> ConfigurationParameters(XmlDocument document)
        {
            foreach (XmlNode node in document.DocumentElement.ChildNodes)
            {
                XmlElement parameter = node as XmlElement;
                if (parameter != null && parameter.Name == ParameterElement
                    && string.Equals(parameter.GetAttribute(TypeAttribute), ConfigurationType, StringComparison.OrdinalIgnoreCase))
                    yield return parameter;
            }
        }

        /// <summary>
        /// Parses Parameters XML into a document of its own whose root is the Parameters element (the
        /// root itself, or the first Parameters element inside it). Null or blank text gives an empty
        /// Parameters element; XML without a Parameters element throws FormatException.
        /// </summary>
        private static XmlDocument Parse(string parametersXml)
        {
            XmlDocument document = new XmlDocument();
            if (string.IsNullOrWhiteSpace(parametersXml))
            {
                document.AppendChild(document.CreateElement(ParametersElement));
                return document;
            }

            XmlDocument source = new XmlDocument();
            source.LoadXml(parametersXml);
            XmlNode parameters = source.DocumentElement.Name == ParametersElement
                ? source.DocumentElement
                : source.DocumentElement.SelectSingleNode(".//" + ParametersElement);
            if (parameters == null)
                throw new FormatException("The configuration XML has no <Parameters> element.");

            document.AppendChild(document.ImportNode(parameters, true));
            return document;
        }
    }
}
