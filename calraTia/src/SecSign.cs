using System;
using System.Xml.Serialization;

namespace calraTia
{
    /// <summary>
    /// Bezpečnostní profil podpisu XML podání
    /// </summary>
    [Serializable]
    public enum SecSign
    {
        /// <summary>
        /// Values are implicit from 0; insert new members only at the end.
        /// </summary>
        NO,
        VOKO,
        VOKO512,
        ARES,
        CEDR,
        PKCS7,
        SHA512HASH,        
        PDF
    }
}
