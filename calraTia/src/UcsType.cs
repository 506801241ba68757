using System;
using System.Xml.Serialization;

namespace calraTia
{
    /// <summary>
    /// Použitý typ UCS. N je nefunkční
    /// </summary>
    [Serializable]
    public enum UcsType
    {
        /// <summary>
        /// Implicit values, so UCS is 0 and N is 1.
        /// </summary>
        UCS,
        N
    }
}
