namespace calraTia.Resources {
    /// <summary>
    ///   Třída zprostředkovávající textové hlášky pro vyvolané výjimky.
    /// </summary>
    // Tato třída byla generována automaticky třídou StronglyTypedResourceBuilder
    // pomocí nástroje, například ResGen nebo Visual Studia.
    // Chcete-li přidat nebo odebrat člena, upravte soubor .ResX a spusťte sestavení znovu,
    // nebo spusťte program ResGen s parametrem /str.
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Errors {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Errors() {
        }
        
        /// <summary>
        ///   Vrací v mezipaměti uloženou instanci ResourceManager třídy.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("calraTia.Resources.Errors", typeof(Errors).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Přepíše vlastnost CurrentUICulture aktuálního vlákna pro všechna
        ///   vyhledání prostředků pomocí této třídy prostředků.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string X000001 {
            get {
                return ResourceManager.GetString("X000001", resourceCulture);
            }
        }
        
        internal static string X000002 {
            get {
                return ResourceManager.GetString("X000002", resourceCulture);
            }
        }
        
        internal static string X000003 {
            get {
                return ResourceManager.GetString("X000003", resourceCulture);
            }
        }
        
        internal static string X10000076 {
            get {
                return ResourceManager.GetString("X10000076", resourceCulture);
            }
        }
        
        internal static string X100001 {
            get {
                return ResourceManager.GetString("X100001", resourceCulture);
            }
        }
        
        internal static string X100007_2 {
            get {
                return ResourceManager.GetString("X100007_2", resourceCulture);
            }
        }
        
        internal static string X100007A {
            get {
                return ResourceManager.GetString("X100007A", resourceCulture);
            }
        }
        
        internal static string X100007B {
            get {
                return ResourceManager.GetString("X100007B", resourceCulture);
            }
        }
        
        internal static string X100007D {
            get {
                return ResourceManager.GetString("X100007D", resourceCulture);
            }
        }
        
        internal static string X100007E {
            get {
                return ResourceManager.GetString("X100007E", resourceCulture);
            }
        }
        
        internal static string X100007F {
            get {
                return ResourceManager.GetString("X100007F", resourceCulture);
            }
        }
        
        internal static string X100009 {
            get {
                return ResourceManager.GetString("X100009", resourceCulture);
            }
        }
        
        internal static string X100009a {
            get {
                return ResourceManager.GetString("X100009a", resourceCulture);
            }
        }
        
        internal static string X100010 {
            get {
                return ResourceManager.GetString("X100010", resourceCulture);
            }
        }
        
        internal static string X100015 {
            get {
                return ResourceManager.GetString("X100015", resourceCulture);
            }
        }
        
        internal static string X100016 {
            get {
                return ResourceManager.GetString("X100016", resourceCulture);
            }
        }
        
        internal static string X100098 {
            get {
                return ResourceManager.GetString("X100098", resourceCulture);
            }
        }
        
        internal static string X100142 {
            get {
                return ResourceManager.GetString("X100142", resourceCulture);
            }
        }
        
        internal static string X100143 {
            get {
                return ResourceManager.GetString("X100143", resourceCulture);
            }
        }
        
        internal static string X111111 {
            get {
                return ResourceManager.GetString("X111111", resourceCulture);
            }
        }
        
        internal static string X111112 {
            get {
                return ResourceManager.GetString("X111112", resourceCulture);
            }
        }
        
        internal static string X111113 {
            get {
                return ResourceManager.GetString("X111113", resourceCulture);
            }
        }
        
        internal static string X130003 {
            get {
                return ResourceManager.GetString("X130003", resourceCulture);
            }
        }
        
        internal static string X19001092 {
            get {
                return ResourceManager.GetString("X19001092", resourceCulture);
            }
        }
        
        internal static string X8000001 {
            get {
                return ResourceManager.GetString("X8000001", resourceCulture);
            }
        }
        
        internal static string X900001 {
            get {
                return ResourceManager.GetString("X900001", resourceCulture);
            }
        }
        
        internal static string X9000010 {
            get {
                return ResourceManager.GetString("X9000010", resourceCulture);
            }
        }
        
        internal static string X900002 {
            get {
                return ResourceManager.GetString("X900002", resourceCulture);
            }
        }
        
        internal static string X900010 {
            get {
                return ResourceManager.GetString("X900010", resourceCulture);
            }
        }
        
        internal static string X900099 {
            get {
                return ResourceManager.GetString("X900099", resourceCulture);
            }
        }
        
        internal static string X910098 {
            get {
                return ResourceManager.GetString("X910098", resourceCulture);
            }
        }
        
        internal static string X920001 {
            get {
                return ResourceManager.GetString("X920001", resourceCulture);
            }
        }
        
        internal static string X920002 {
            get {
                return ResourceManager.GetString("X920002", resourceCulture);
            }
        }
        
        internal static string X990001 {
            get {
                return ResourceManager.GetString("X990001", resourceCulture);
            }
        }
        
        internal static string XConf001 {
            get {
                return ResourceManager.GetString("XConf001", resourceCulture);
            }
        }
        
        internal static string XConf002 {
            get {
                return ResourceManager.GetString("XConf002", resourceCulture);
            }
        }
        
        internal static string XConf003 {
            get {
                return ResourceManager.GetString("XConf003", resourceCulture);
            }
        }
        
        internal static string XResourc001 {
            get {
                return ResourceManager.GetString("XResourc001", resourceCulture);
            }
        }
        
        internal static string XVersion001 {
            get {
                return ResourceManager.GetString("XVersion001", resourceCulture);
            }
        }
        
        internal static string XVersion002 {
            get {
                return ResourceManager.GetString("XVersion002", resourceCulture);
            }
        }
        
        internal static string XXP0001 {
            get {
                return ResourceManager.GetString("XXP0001", resourceCulture);
            }
        }
    }
}
