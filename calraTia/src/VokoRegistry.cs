using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;

namespace calraTia
{
    /// <summary>
    /// Třída pro práci se společným úložištěm součástí vokocom.
    /// </summary>
    class VokoRegistry : VokoRegistryBase
    {
        private string _RememCertInfo;
        /// <summary>
        /// Zapamatovat si informaci o certifiktám mezi službami.
        /// </summary>
        public string RememCertInfo
        {
            get
            {
                // Re-read from the registry on every get, so a value written by another instance
                // or service is seen; the backing field is only a cache of the last read or write.
                _RememCertInfo = @get("RememCertInfo");
                if (_RememCertInfo == null || _RememCertInfo.Trim() == "")
                {
                    // An empty or missing value is written back as "false" through the setter, so
                    // the first read also creates the registry value.
                    RememCertInfo = "false";
                }
                return _RememCertInfo;

            }
            set
            {
                _RememCertInfo = value;
                @set("RememCertInfo", value);
            }
        }

        /// <summary>
        /// Otisk vybraného certifikátu
        /// </summary>
        public string CertHash
        {
            get { return @get("certHash"); }
            set { @set("certHash", value); }
        }

        /// <summary>
        /// Subjekt vybraného vydavatele certifikátu
        /// </summary>
        public string TmpIdentity
        {
            get { return @get("tmpIdentity"); }
            set { @set("tmpIdentity", value); }
        }

        /// <summary>
        /// Neukazovat okno autentizace certifikátu před podepsáním
        /// </summary>
        public int DoNotShowBeforeSign
        {
            // A missing or non-numeric stored value reads as 0 instead of throwing.
            get { try { return int.Parse(@get("DoNotShowBeforeSign")); } catch { return 0; } }
            set { @set("DoNotShowBeforeSign", Convert.ToString(value)); }
        }

        /// <summary>
        /// Jméno a heslo pro server časových razítek
        /// </summary>
        public string TsLogin
        {
            get { return @get("tsLogin") ?? "login"; }
        }

        public string TsPassword
        {
            get { return @get("tsPassword") ?? "heslo"; }
        }

        /// <summary>
        /// Vrátí seznam identit jako VokoRegistryIdentity
        /// </summary>
        public List<VokoRegistryIdentity> GetIdentity(string systemId)
        {
            try
            {
                // Any missing key on this path (no Identity key, unknown systemId) ends in the
                // catch, so callers get null rather than an empty list.
                using (var identityRoot = mujklic.OpenSubKey("Identity"))
                using (var ident = identityRoot.OpenSubKey(systemId))
                {
                    // Each subkey name becomes one identity; an existing systemId key with no subkeys
                    // returns an empty list.
                    return ident.GetSubKeyNames().Select(keyName => new VokoRegistryIdentity(systemId, keyName)).ToList();
                }
            }
            catch
            {
                return null;
            }

        }
        /// <summary>
        /// Odstraní identitu z klíče identity daného systemID. 
        /// </summary>
        /// <param name="systemId">klíč systemID v HKCU</param>
        /// <param name="identity">klíč v podklíči systemID jehož subklíč se má odstranit</param>
        public void RemoveIdentity(string systemId, string identity)
        {
            using (RegistryKey regKey = classesRoot.CreateSubKey(registryPath + "\\Identity\\" + systemId))
            {
                // Deletes the identity key and everything under it.
                regKey.DeleteSubKeyTree(identity);
            }
        }
    }

    public class VokoRegistryIdentity : VokoRegistryBase
    {
        public VokoRegistryIdentity(string systemId, string identValue)
        {
            // CreateSubKey opens the key or creates it, so constructing an identity for a name
            // that does not exist leaves an empty key behind.
            registryPath = registryPath + "\\Identity\\" + systemId + "\\" + identValue;
            if (mujklic != null) mujklic.Close();
            mujklic = classesRoot.CreateSubKey(registryPath);
        }

        public string CertHash
        {
            get { return @get("certHash"); }
            set { @set("certHash", value); }
        }

        public string IdentValue
        {
            get { return @get("identValue"); }
            set { @set("identValue", value); }
        }


        public string IdentType
        {
            get { return @get("identType"); }
            set { @set("identType", value); }
        }


        public string AddressAD
        {
            get { return @get("addressAD"); }
            set { @set("addressAD", value); }
        }

        public string CertStore
        {
            get { return @get("certStore"); }
            set { @set("certStore", value); }
        }
    }
}
