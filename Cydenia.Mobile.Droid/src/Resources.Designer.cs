namespace Cydenia.Mobile.Droid {
    
    
    /// <summary>
    ///  Class containing all references to resources in Resources folder.
    /// </summary>
    public partial class Resource {
        
        /// <summary>
        ///  Class containing all resource ids in style resource folder
        /// </summary>
        public partial class Style {
            
            static Style() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Style() {
            }
        }
        
        /// <summary>
        ///  Class containing all resource ids in xml resource folder
        /// </summary>
        public class Xml {
            
            // aapt resource value: 0x7F070000
            public const int network_security_config = 2131165184;
            
            static Xml() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Xml() {
            }
        }
    }
}
#pragma warning restore 1591
