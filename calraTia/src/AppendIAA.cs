using System;
using System.Xml.Serialization;

namespace calraTia
{
    /// <summary>
    /// Příznak textu autentizační doložky k výstupu.
    /// </summary>
    [Serializable]
    public enum AppendIAA
    {
        /// <summary>
        /// The XmlEnum names make the serialized value the number, e.g. EXTENDED is written as "2".
        /// </summary>
        [XmlEnum("0")]
        NONE = 0,
        [XmlEnum("1")]
        SIMPLE = 1,
        [XmlEnum("2")]
        EXTENDED = 2
    }
}
