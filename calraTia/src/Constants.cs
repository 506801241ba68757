/*
 * Collects fixed values shared across the program: send attempt and request limits, the config
 * root element name and namespaces, registry locations, default identifiers and file names, and a
 * list of candidate temporary directories.
 */
using System;
using System.Collections.Generic;

using System.Windows.Forms;

namespace calraTia
{
    class Constants
    {
        public const int SEND_MAX_ATTEMPTS = 3;
        public const int REQUEST_TIMEOUT = 300000;
        public const string CONFIG_XML_ROOT_ELEMENT = "Config";
        public const string CONFIG_NAMESPACE_V1 = "http://vOKOserver/vOKO/XSD/vOKO/v0100";
        public const string CONFIG_NAMESPACE_V2 = "http://www.pds.eu/vOKO/v0200";
        public const string CONFIG_NAMESPACE_PREFIX = "vOKO";
        /// <summary>
        /// Begins with a backslash so it can be appended directly to a directory path.
        /// </summary>
        public const string PDF_FILENAME = @"\Unsigned.pdf";
        public const string UIDPATH_REGISTRYMODE = "_RegistryMode_";
        public const string REGISTRY_PATH = "Software\\PDS\\vOKO";
        public const string DEFAULT_SYSTEM_ID = "vOKO";
        public const string EO_PDF_LICENCE = "YOUR_EO_PDF_LICENCE_KEY";

        /// <summary>
        /// Built once when the class is first used; an undefined environment variable is left
        /// unexpanded, so an entry can hold literal %TEMP% text.
        /// </summary>
        private static readonly List<string> _TempPaths = new List<string>() { 
            Environment.ExpandEnvironmentVariables(@"%TEMP%"), 
            Environment.ExpandEnvironmentVariables(@"%TMP%"), 
            Application.StartupPath,
            Environment.ExpandEnvironmentVariables(@"%USERPROFILE%") + @"\AppData\Local\Temp\Low",
            Environment.ExpandEnvironmentVariables(@"%USERPROFILE%")+@"\AppData\LocalLow",
            Environment.ExpandEnvironmentVariables(@"%USERPROFILE%") + @"\AppData\Local\Microsoft\Windows\Temporary Internet Files\Low" };

        /// <summary>
        /// Returns the same list instance on each call, so changes one caller makes are seen by all
        /// others.
        /// </summary>
        public static List<string> TEMP_PATHS { get { return _TempPaths; } }
    }
}
