using System;
using System.Xml.Serialization;

namespace calraTia
{
    /// <summary>
    /// Typ stránky
    /// </summary>
    [Serializable]
    public enum ProcessType { 
      /// <summary>
      /// These explicit numbers are what a caller passes as processType.
      /// </summary>
      XSL=0,
      PDF=1
    }

}
