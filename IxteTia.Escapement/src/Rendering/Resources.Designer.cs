namespace IxteTia.Escapement
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("IxteTia.Escapement.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static byte[] BasicBatchEffect {
            get {
                object obj = ResourceManager.GetObject("BasicBatchEffect", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] BloomComposite {
            get {
                object obj = ResourceManager.GetObject("BloomComposite", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] BrightPass {
            get {
                object obj = ResourceManager.GetObject("BrightPass", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] GaussianBlur {
            get {
                object obj = ResourceManager.GetObject("GaussianBlur", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] Transition {
            get {
                object obj = ResourceManager.GetObject("Transition", resourceCulture);
                return ((byte[])(obj));
            }
        }
    }
}
