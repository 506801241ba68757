/*
 * Holds the settings that XmlSerializer reads from and writes to an XML config document, mapping
 * each element onto public string fields and offering typed views over them. Enum and bool
 * settings are stored as text. The *AsString properties parse on write, fill defaults for empty
 * input and throw ResponseException with code XConf002 and the setting's name on bad values. The
 * nullable bool properties parse on read and yield null for missing or unparsable text. A
 * dictionary of additional parameters can be pushed in by field name through reflection, and
 * AddFiles holds embedded file lists read from a nested XML fragment in any of three namespaces.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Windows.Forms;
using calraTia.Gui;
using System.Reflection;

using Pds.Crypto;

namespace calraTia
{
    /// <summary>
    /// Serialized under the Constants.CONFIG_XML_ROOT_ELEMENT root with no namespace; fields marked
    /// XmlIgnore exist only at run time and are filled by code or by the typed properties below.
    /// </summary>
    [Serializable]
    [XmlRoot(Constants.CONFIG_XML_ROOT_ELEMENT)]
    public class CommunicateConfiguration : Configuration
    {
        #region XML configuration

        [XmlElement("srvURL")]
        public string SrvUrl;

        [XmlIgnore]
        public string SrvInput;

        /// <summary>
        /// Filled from the addFiles element through AddFilesAsString, which carries the serialized
        /// text.
        /// </summary>
        [XmlIgnore]
        public AddFiles AddFiles;

        [XmlElement("srvCert")]
        public string SrvCert;

        /// <summary>
        /// Backing value for ProcessTypeAsString; Envelope, AppendIAA, SecSign and UcsType below
        /// follow the same *AsString pattern.
        /// </summary>
        [XmlIgnore]
        public ProcessType? ProcessType;

        /// <summary>
        /// Written only when it has a value, as ShouldSerializeSrvAut decides.
        /// </summary>
        [XmlElement("srvAut")]
        public int? SrvAut;

        /// <summary>
        /// With no XmlElement attribute, it is serialized under its own field name, SrvLogin.
        /// </summary>
        public string SrvLogin;

        [XmlElement("srvPwd")]
        public string SrvPwd;

        [XmlElement("srvUcer")]
        public string SrvUcer;

        [XmlElement("uidPath")]
        public string UidPath;

        [XmlIgnore]
        public Envelope? Envelope;

        [XmlIgnore]
        public AppendIAA? AppendIAA;

        [XmlElement("systemID")]
        public string SystemID;

        [XmlIgnore]
        public SecSign? SecSign;

        [XmlElement("secCrypt")]
        public string SecCryptString;

        [XmlElement("regGUI")]
        public string RegGUIString;

        [XmlIgnore]
        public UcsType? UcsType;

        [XmlElement("LdapPassword")]
        public string LdapPassword;

        [XmlElement("LdapPasswordHash")]
        public string LdapPasswordHash;

        /// <summary>
        /// Run-time only; it is never written to or read from XML.
        /// </summary>
        [XmlIgnore]
        public IWin32Window Owner;

        [XmlElement("showBeforeSign")]
        public string ShowBeforeSignString;

        [XmlElement("xsltType")]
        public string XsltType;

        [XmlElement("xsltPath")]
        public string XsltPath;

        [XmlElement("SOAPAction")]
        public string SOAPAction;

        #region AdditionalParams

        /// <summary>
        /// Private, so XmlSerializer skips it; it is read and written through
        /// SignatureHashAlgorithmAsString.
        /// </summary>
        private string _SignatureHashAlgorithmStr;
      
        /// <summary>
        /// Serialized under its own name; it is also one of the AdditionalParams fields that
        /// AdditionalParamsAsDictionary can set.
        /// </summary>
        public string TimeStampUrl;

        [XmlElement("AppendTimeStamp")]
        public string AppendTimeStampString;

        /// <summary>
        /// Private backing text for TimeStampHashAlgorithmAsString.
        /// </summary>
        private string _TimeStampHashAlgorithmStr;

        [XmlElement("DoNotShowXmlTxt")]
        public string DoNotShowXmlTxtString;

        #endregion

        #endregion
        /// <summary>
        /// Runs once, before the first instance is created or any static member is used, so
        /// LibraryResolver.Initialize is called before this type is ever deserialized.
        /// </summary>
        static CommunicateConfiguration()
        {
            LibraryResolver.Initialize();
        }

        #region Pretypovane/doplnkove promenne/properties z configu

        [XmlElement("addFiles")]
        public string AddFilesAsString
        {
            set
            {
                // A null value leaves AddFiles as it was.
                if (value != null)
                {
                    // The fragment is parsed first only to learn its root namespace, which is then
                    // passed to the deserializer; malformed XML throws here.
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.LoadXml(value);
                    string ns = xDoc.DocumentElement.NamespaceURI;

                    Serializer<AddFiles> ser = new Serializer<AddFiles>();
                    AddFiles = ser.Deserialize(value, ns);
                }
            }
            get
            {
                if (AddFiles != null)
                {
                    // Each read serializes a fresh string, so edits to the returned text do not
                    // reach AddFiles.
                    return new Serializer<AddFiles>().Serialize(AddFiles);
                }
                return null;
            }
        }

        [XmlElement("processType")]
        public string ProcessTypeAsString
        {
            get
            {
                // A null ProcessType gives an empty string, which the setter reads back as XSL.
                return ProcessType.ToString();
            }
            set
            {
                // Missing or empty text defaults to XSL rather than leaving the value null.
                if (string.IsNullOrEmpty(value))
                {
                    ProcessType = calraTia.ProcessType.XSL;
                    return;
                }
                try
                {
                    // Enum.Parse matches member names case-sensitively here; any failure becomes
                    // XConf002 naming the setting.
                    ProcessType = (ProcessType)Enum.Parse(typeof(ProcessType), value);
                }
                catch {
                    throw new ResponseException("XConf002", "ProcessType");
                }
            }
        }

        /// <summary>
        /// XmlSerializer calls ShouldSerialize&lt;Member&gt; to decide whether to write that
        /// member, so srvAut is omitted while null.
        /// </summary>
        public bool ShouldSerializeSrvAut()
        {
            return SrvAut.HasValue;
        }

        /// <summary>
        /// Both the Envelope and envelopeType elements set this same value, so when both appear the
        /// one read last wins.
        /// </summary>
        [XmlElement("Envelope")]
        public string EnvelopeAsString
        {
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    // Empty text defaults to NO.
                    Envelope = calraTia.Envelope.NO;
                    return;
                }
                try
                {
                    Envelope = (Envelope)Enum.Parse(typeof(Envelope), value);
                }
                catch
                {
                    throw new ResponseException("XConf002", "Envelope");
                }
            }
            get
            {
                return Envelope.ToString();
            }
        }

        /// <summary>
        /// Alias element for Envelope; it is written whenever Envelope is, so output carries both
        /// names.
        /// </summary>
        [XmlElement("envelopeType")]
        public string EnvelopeTypeAsString
        {
            get { return EnvelopeAsString; }
            set { EnvelopeAsString = value; }
        }

        /// <summary>
        /// Keeps both envelope elements out of the output while Envelope is null.
        /// </summary>
        public bool ShouldSerializeEnvelopeAsString()
        {
            return Envelope != null;
        }

        public bool ShouldSerializeEnvelopeTypeAsString()
        {
            return ShouldSerializeEnvelopeAsString();
        }

        [XmlElement("appendIAA")]
        public string AppendIAAAsString
        {
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    AppendIAA = calraTia.AppendIAA.NONE;
                    return;
                }
                try
                {
                    // The text is upper-cased first, so "none" and "None" both parse to NONE.
                    AppendIAA = (AppendIAA)Enum.Parse(typeof(AppendIAA), value.ToUpper());
                }
                catch
                {
                    throw new ResponseException("XConf002", "AppendIAA");
                }
            }
            get
            {
                return AppendIAA.ToString();
            }
        }

        [XmlElement("secSign")]
        public string SecSignAsString
        {
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    // Unlike the other enum settings, empty text clears SecSign to null instead of
                    // choosing a default.
                    SecSign = null;
                    return;
                }
                try
                {
                    SecSign = (SecSign)Enum.Parse(typeof(SecSign), value.ToUpper());
                }
                catch {
                    throw new ResponseException("XConf002", "SecSign");
                }
            }
            get
            {
                // Null gives an empty string, which the setter maps back to null.
                return SecSign.ToString();
            }
        }

        [XmlIgnore]
        public bool? SecCrypt
        {
            set
            {
                // Null is stored as an empty string, which the getter reads back as null.
                SecCryptString = value.ToString();
            }
            get
            {
                // bool.Parse accepts "true" or "False" in any letter case; anything else,
                // including null text, yields null instead of throwing.
                try
                {
                    return bool.Parse(SecCryptString);
                }
                catch { }
                return null;
            }
        }

        /// <summary>
        /// Unlike the other bool settings this one is not nullable and defaults to true.
        /// </summary>
        [XmlIgnore]
        public bool RegGUI
        {
            set
            {
                RegGUIString = value.ToString();
            }
            get
            {
                try
                {
                    return bool.Parse(RegGUIString);
                }
                catch
                {
                    // A read with missing or invalid text rewrites the stored text to "true", so
                    // that default is what gets serialized afterwards.
                    RegGUIString = "true";
                }
                return true;
            }
        }
        [XmlElement("ucsType")]
        public string UcsTypeAsString
        {
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    // Empty text defaults to N.
                    UcsType = calraTia.UcsType.N;
                    return;
                }
                try
                {
                    UcsType = (UcsType)Enum.Parse(typeof(UcsType), value);
                }
                catch
                {
                    throw new ResponseException("XConf002", "UcsType");
                }
            }
            get
            {
                return UcsType.ToString();
            }
        }

        [XmlIgnore]
        public bool? ShowBeforeSign
        {
            set
            {
                ShowBeforeSignString = value.ToString();
            }
            get
            {
                try
                {
                    return bool.Parse(ShowBeforeSignString);
                }
                catch { }
                return null;
            }
        }

        #endregion

        #region AdditionalParams

        /// <summary>
        /// Builds a new snapshot from the current fields on every read; assigning to its fields
        /// does not change this configuration.
        /// </summary>
        [XmlIgnore]
        public AdditionalParams AdditionalParams { get { return new AdditionalParams(this); } }

        /// <summary>
        /// Sets settings by name. For each public field of AdditionalParams, any entry whose key
        /// matches the field name ignoring case is written as text into the configuration field of
        /// that name, or of that name plus String. For example, key "appendtimestamp" matches
        /// AdditionalParams.AppendTimeStamp, finds no field of that name here, and sets
        /// AppendTimeStampString. Keys that match no AdditionalParams field are ignored, and a null
        /// or empty dictionary changes nothing.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, string> AdditionalParamsAsDictionary
        {
            set {
                if (value != null && value.Count > 0)
                {
                    Type confType = this.GetType();
                    Type paramsType = typeof(AdditionalParams);
                    FieldInfo[] paramInfos = paramsType.GetFields();
                    foreach (FieldInfo p in paramInfos)
                    {
                        foreach (KeyValuePair<string, string> entry in value)
                        {
                            if (!string.Equals(entry.Key, p.Name, StringComparison.OrdinalIgnoreCase)) continue;
                            // bool? settings are kept as text in their *String fields and parsed by their properties
                            FieldInfo fieldInfo = confType.GetField(p.Name) ?? confType.GetField(p.Name + "String");
                            fieldInfo.SetValue(this, entry.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Typed view over the SignatureHashAlgorithm element; every read parses the stored text
        /// again.
        /// </summary>
        [XmlIgnore]
        public SigHashAlgorithm? SignatureHashAlgorithm
        {
            set
            {
                // Null becomes an empty string, which the getter turns back into null.
                _SignatureHashAlgorithmStr = value.ToString();
            }
            get
            {
                return ParseSigHashAlgorithm(_SignatureHashAlgorithmStr, "SignatureHashAlgorithm");
            }
        }

        [XmlElement("SignatureHashAlgorithm")]
        public string SignatureHashAlgorithmAsString
        {
            get
            {
                return _SignatureHashAlgorithmStr;
            }
            set
            {
                // Validated before storing, so invalid text throws XConf002 and leaves the
                // previous value in place.
                ParseSigHashAlgorithm(value, "SignatureHashAlgorithm");
                _SignatureHashAlgorithmStr = value;
            }
        }

        [XmlIgnore]
        public SigHashAlgorithm? TimeStampHashAlgorithm
        {
            set
            {
                _TimeStampHashAlgorithmStr = value.ToString();
            }
            get
            {
                return ParseSigHashAlgorithm(_TimeStampHashAlgorithmStr, "TimeStampHashAlgorithm");
            }
        }

        [XmlElement("TimeStampHashAlgorithm")]
        public string TimeStampHashAlgorithmAsString
        {
            get
            {
                return _TimeStampHashAlgorithmStr;
            }
            set
            {
                ParseSigHashAlgorithm(value, "TimeStampHashAlgorithm");
                _TimeStampHashAlgorithmStr = value;
            }
        }

        /// <summary>
        /// Returns null for null or empty text and the parsed value otherwise; text that is not a
        /// SigHashAlgorithm member throws ResponseException XConf002 naming propertyName.
        /// </summary>
        private SigHashAlgorithm? ParseSigHashAlgorithm(string str, string propertyName)
        {
            SigHashAlgorithm? algorithm;
            if (!string.IsNullOrEmpty(str))
            {
                try
                {
                    algorithm = (SigHashAlgorithm)Enum.Parse(typeof(SigHashAlgorithm), str);
                }
                catch
                {
                    throw new ResponseException("XConf002", propertyName);
                }
            }
            else
            {
                return null;
            }
            return algorithm;
        }

        /// <summary>
        /// Same text-backed pattern as SecCrypt: null is stored as an empty string, and unparsable
        /// text reads back as null.
        /// </summary>
        [XmlIgnore]
        public bool? AppendTimeStamp
        {
            set
            {
                AppendTimeStampString = value.ToString();
            }
            get
            {
                try
                {
                    return bool.Parse(AppendTimeStampString);
                }
                catch { }
                return null;
            }
        }

        [XmlIgnore]
        public bool? DoNotShowXmlTxt
        {
            set
            {
                DoNotShowXmlTxtString = value.ToString();
            }
            get
            {
                try
                {
                    return bool.Parse(DoNotShowXmlTxtString);
                }
                catch { }
                return null;
            }
        }

        #endregion
    }

    /// <summary>
    /// Snapshot of the settings that AdditionalParamsAsDictionary may set. That setter matches keys
    /// against these field names, so a new field here becomes settable only if
    /// CommunicateConfiguration has a field of the same name or of that name plus String.
    /// </summary>
    public class AdditionalParams
    {
        public string SOAPAction;
        public string TimeStampUrl;
        public bool? AppendTimeStamp;
        public bool? DoNotShowXmlTxt;

        public AdditionalParams()
        {
        }

        public AdditionalParams(CommunicateConfiguration conf)
        {
            SOAPAction = conf.SOAPAction;
            TimeStampUrl = conf.TimeStampUrl;
            AppendTimeStamp = conf.AppendTimeStamp;
            DoNotShowXmlTxt = conf.DoNotShowXmlTxt;
        }
    }

    /// <summary>
    /// The base class root has no namespace.
    /// </summary>
    [XmlRoot(Constants.CONFIG_XML_ROOT_ELEMENT, Namespace = Constants.CONFIG_NAMESPACE_V1)]
    public class CommunicateSConfiguration : CommunicateConfiguration
    {
        /// <summary>
        /// Extra settings carried only by this namespaced form of the configuration.
        /// </summary>
        [XmlElement("formType")]
        public string FormType;

        [XmlElement("szrIDXpath")]
        public string SzrIdXpath;

        [XmlElement("idPodaniXpath")]
        public string IdPodaniXpath;

        [XmlElement("ldapCNXpath")]
        public string LdapCnXpath;

        [XmlElement("mincalraTiaVersion")]
        public string MincalraTiaVersion;
    }

    #region AddFiles

    /// <summary>
    /// Collects the File elements of the addFiles fragment; each list picks up only the File
    /// elements in its own namespace.
    /// </summary>
    [Serializable]
    public class AddFiles
    {
        [XmlElement("File", Namespace = Constants.CONFIG_NAMESPACE_V1)]
        public List<AddFile> FilesVoko;

        [XmlElement("File", Namespace = Constants.CONFIG_NAMESPACE_V2)]
        public List<AddFile> FilesVoko2;

        [XmlElement("File", Namespace = "http://www.pds.eu/vOKO/v0200/eSPI")]
        public List<AddFile> FilesEspi;

        /// <summary>
        /// Holds the list last built by Files.
        /// </summary>
        [XmlIgnore]
        private List<AddFile> _Files;

        [XmlIgnore]
        public List<AddFile> Files
        {
            // Builds a new combined list on each read, in the order v0100, v0200, eSPI; null lists
            // are skipped, so the result is never null.
            get {
                _Files = new List<AddFile>();
                if (FilesVoko != null)
                {
                    _Files.AddRange(FilesVoko);
                }
                if (FilesVoko2 != null)
                {
                    _Files.AddRange(FilesVoko2);
                }
                if (FilesEspi != null)
                {
                    _Files.AddRange(FilesEspi);
                }
                return _Files;
            }
        }
    }

    /// <summary>
    /// One embedded file: attributes give its name, and the element text carries the content.
    /// </summary>
    [Serializable]
    public class AddFile
    {
        [XmlAttribute("name")]
        public string Name;

        [XmlAttribute("fileName")]
        public string FileName;

        [XmlAttribute("fileExtension")]
        public string FileExtension;

        [XmlText()]
        public string Content;

        [XmlIgnore]
        public string FullName
        {
            get
            {
                // Name takes precedence; otherwise FileName and FileExtension are joined with a
                // dot, so FileName "report" with FileExtension "pdf" gives "report.pdf".
                if (Name != null)
                {
                    return Name;
                }
                if (FileName != null)
                {
                    if (FileName + FileExtension == null)
                    {
                        return "";
                    }
                    return FileName + "." + FileExtension;
                }
                // With neither name set the result is an empty string, not null.
                return "";
            }
        }
    }
    #endregion
}
