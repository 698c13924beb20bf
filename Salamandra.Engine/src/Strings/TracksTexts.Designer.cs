namespace Salamandra.Engine.Strings {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class TracksTexts {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal TracksTexts() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Salamandra.Engine.Strings.TracksTexts", typeof(TracksTexts).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Seconds.
        /// </summary>
        public static string Misc_Seconds {
            get {
                return ResourceManager.GetString("Misc_Seconds", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to (Current) humidity announcement.
        /// </summary>
        public static string Track_HumidityAnnouncement {
            get {
                return ResourceManager.GetString("Track_HumidityAnnouncement", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Silence pause.
        /// </summary>
        public static string Track_SilencePause {
            get {
                return ResourceManager.GetString("Track_SilencePause", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Start playback.
        /// </summary>
        public static string Track_StartPlayback {
            get {
                return ResourceManager.GetString("Track_StartPlayback", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Stop playback.
        /// </summary>
        public static string Track_StopPlayback {
            get {
                return ResourceManager.GetString("Track_StopPlayback", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to (Current) temperature announcement.
        /// </summary>
        public static string Track_TemperatureAnnouncement {
            get {
                return ResourceManager.GetString("Track_TemperatureAnnouncement", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Time announcement.
        /// </summary>
        public static string Track_TimeAnnouncement {
            get {
                return ResourceManager.GetString("Track_TimeAnnouncement", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disable silence detection.
        /// </summary>
        public static string Track_ToggleSilenceDetector_Disable {
            get {
                return ResourceManager.GetString("Track_ToggleSilenceDetector_Disable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enable silence detection.
        /// </summary>
        public static string Track_ToggleSilenceDetector_Enable {
            get {
                return ResourceManager.GetString("Track_ToggleSilenceDetector_Enable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disable sweepers.
        /// </summary>
        public static string Track_ToggleSweepers_Disable {
            get {
                return ResourceManager.GetString("Track_ToggleSweepers_Disable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enable sweepers.
        /// </summary>
        public static string Track_ToggleSweepers_Enable {
            get {
                return ResourceManager.GetString("Track_ToggleSweepers_Enable", resourceCulture);
            }
        }
    }
}
