/*
 * Reads a file from disk and returns its bytes as a Base64 string, through a COM-visible object
 * with a fixed class id and prog id; failures are shown in a message box and yield null. Its
 * IObjectSafety methods report no supported safety options, and they refuse any request that
 * enables an option.
 */
using System;
using System.IO;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Pds.Crypto;
using System.Windows.Forms;

namespace calraTia
{
    [ComVisible(true), ClassInterface(ClassInterfaceType.None), ComDefaultInterface(typeof(IHelperClass)), GuidAttribute("b7913ba1-fa6d-4525-848b-c263af107f3d"), ProgId("calraTia.HelperClass")]
    public class HelperClass : IHelperClass, IObjectSafety
    {
        public HelperClass()
        {
        }

        public enum ObjectSafetyOptions
        {
            INTERFACESAFE_FOR_UNTRUSTED_CALLER = 0x00000001,
            INTERFACESAFE_FOR_UNTRUSTED_DATA = 0x00000002,
            INTERFACE_USES_DISPEX = 0x00000004,
            INTERFACE_USES_SECURITY_MANAGER = 0x00000008,
        }

        public int SetInterfaceSafetyOptions(ref Guid riid, int dwOptionSetMask, int dwEnabledOptions)
        {
            // The call fails only when an option is both in the mask and enabled. For example,
            // mask 0x3 with enabled 0x1 gives 0x1, which is E_FAIL, while mask 0x3 with enabled 0
            // gives 0 and succeeds.
            return (dwOptionSetMask & dwEnabledOptions) == 0 ? 0 : unchecked((int)0x80004005); // S_OK, or E_FAIL: no option is supported
        }

        public int GetInterfaceSafetyOptions(ref Guid riid, out int pdwSupportedOptions, out int pdwEnabledOptions)
        {
            // Returns the contents of any file it is given, so it is safe for no untrusted caller or data.
            pdwSupportedOptions = 0;
            pdwEnabledOptions = 0;
            return 0; // S_OK
        }
        
  

        #region NACTI SOUBOR A ZAKODUJ HO DO BASE64 A VRATI
        /// <summary>
        /// Nacte pdf soubor a zakoduje ho do base64
        /// </summary>
        /// <param name="filePath"> string - cesta k souboru + nazev souboru</param>
        /// <returns>zakodovany  soubor</returns>
     
        public string b64encode(string filePath)
        {
            try
            {
                string _Ret = null;
                byte[] bsPdf;
                // FileMode.Open throws when the file is missing, and the outer catch shows that
                // error with the generic prefix. Read and encode errors get the Czech message from
                // the inner catch instead.
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    try
                    {
                        // The whole file is held in one array, and its length is cast to int for
                        // Read.
                        bsPdf = new byte[fs.Length];
                        fs.Read(bsPdf, 0, (int)fs.Length);
                        fs.Close();
                        _Ret = Convert.ToBase64String(bsPdf, 0, bsPdf.Length);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Nepodařilo se načíst soubor, chyba:" + ex.Message);
                        return null;
                    }
                }
        
                return _Ret;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message);
            }
            return null;
        }
        #endregion

    }
}
