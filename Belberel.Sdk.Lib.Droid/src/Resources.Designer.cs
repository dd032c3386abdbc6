namespace Belberel.Sdk.Lib.Droid {
    
    
    /// <summary>
    ///  Class containing all references to resources in Resources folder.
    /// </summary>
    public partial class Resource {
        
        /// <summary>
        ///  Class containing all resource ids in layout resource folder
        /// </summary>
        public partial class Layout {
            
            // aapt resource value: 0x7F0B0000
            public const int belberel_exo_player_view = 2131427328;
            
            static Layout() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Layout() {
            }
        }
    }
}
