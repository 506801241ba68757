using System;
using System.Xml.Serialization;

namespace calraTia
{
    /// <summary>
    /// Podoba obálky na vstupu vOKO
    /// </summary>
    [Serializable]
    public enum Envelope
    {
        /// <summary>
        /// No explicit values, so members number from 0 in the order listed; reordering changes
        /// stored or passed numbers.
        /// </summary>
        NO,
        SOA,
        SOB,
        ISVS,
        SOW,
        SOW3,
        PVS

    }
}
