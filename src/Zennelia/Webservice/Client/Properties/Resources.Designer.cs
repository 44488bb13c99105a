namespace Zennelia.Webservice.Client.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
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
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Zennelia.Webservice.Client.Properties.Resources", typeof(Resources).Assembly);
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
        
        internal static System.Drawing.Bitmap AllAnnotations_RedWarning_48x48 {
            get {
                object obj = ResourceManager.GetObject("AllAnnotations_RedWarning_48x48", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string Changes_not_saved_yet {
            get {
                return ResourceManager.GetString("Changes_not_saved_yet", resourceCulture);
            }
        }
        
        internal static string CheckInstallation {
            get {
                return ResourceManager.GetString("CheckInstallation", resourceCulture);
            }
        }
        
        internal static string CheckInstallationTitle {
            get {
                return ResourceManager.GetString("CheckInstallationTitle", resourceCulture);
            }
        }
        
        internal static string Close {
            get {
                return ResourceManager.GetString("Close", resourceCulture);
            }
        }
        
        internal static string Continue {
            get {
                return ResourceManager.GetString("Continue", resourceCulture);
            }
        }
        
        internal static string Document_not_modified {
            get {
                return ResourceManager.GetString("Document_not_modified", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap DoubleArrowDown_16x16 {
            get {
                object obj = ResourceManager.GetObject("DoubleArrowDown_16x16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string HasBeenSent {
            get {
                return ResourceManager.GetString("HasBeenSent", resourceCulture);
            }
        }
        
        internal static string Next {
            get {
                return ResourceManager.GetString("Next", resourceCulture);
            }
        }
        
        internal static string Okay {
            get {
                return ResourceManager.GetString("Okay", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap Phone_16x16 {
            get {
                object obj = ResourceManager.GetObject("Phone_16x16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string PleaseContactZennelia {
            get {
                return ResourceManager.GetString("PleaseContactZennelia", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap ReportServer {
            get {
                object obj = ResourceManager.GetObject("ReportServer", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string Saving_data_failed {
            get {
                return ResourceManager.GetString("Saving_data_failed", resourceCulture);
            }
        }
        
        internal static string Sending_error_report {
            get {
                return ResourceManager.GetString("Sending_error_report", resourceCulture);
            }
        }
        
        internal static string SendingFailed {
            get {
                return ResourceManager.GetString("SendingFailed", resourceCulture);
            }
        }
        
        internal static string ThankYou {
            get {
                return ResourceManager.GetString("ThankYou", resourceCulture);
            }
        }
        
        internal static string Your_data_has_been_saved {
            get {
                return ResourceManager.GetString("Your_data_has_been_saved", resourceCulture);
            }
        }
    }
}
