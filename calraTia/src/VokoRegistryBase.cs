/*
 * Reads and writes string values under the configured key in the current user's registry. Success
 * reports whether the last get or set worked, and callers check it because failures are not
 * thrown.
 */
using Microsoft.Win32;
using System;

namespace calraTia
{
    public abstract class VokoRegistryBase
    {
        public bool Success = false;

        protected String registryPath = Constants.REGISTRY_PATH;

        protected RegistryKey classesRoot = Registry.CurrentUser;
        /// <summary>
        /// Opened once, read-only, at construction. If the key is missing at that point, it is null
        /// and every get fails.
        /// </summary>
        protected RegistryKey mujklic = Registry.CurrentUser.OpenSubKey(Constants.REGISTRY_PATH);

        protected string get(string key)
        {
            try
            {
                this.Success = true;
                // A missing value also throws here and is reported as failure with null.
                return mujklic.GetValue(key).ToString();
            }
            catch
            {
                this.Success = false;
                return null;
            }
        }

        protected void set(string key, string value)
        {
            try
            {
                RegistryKey register = classesRoot.CreateSubKey(registryPath);

                if (value != null)
                {
                    register.SetValue(key, value);
                    this.Success = true;
                }
                else
                {
                    // A null value deletes the entry. Deleting an entry that is absent fails and
                    // sets Success to false.
                    register.DeleteValue(key);
                    this.Success = true;
                }
            }
            catch
            {
                this.Success = false;
            }
        }
    }

}
