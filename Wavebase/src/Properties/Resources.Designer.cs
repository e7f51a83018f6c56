namespace Wavebase.Properties {
    using System.Drawing;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        /// <summary>
        ///   Gets the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Wavebase.Properties.Resources", typeof(Resources).Assembly);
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
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static Bitmap blueAdd {
            get {
                object obj = ResourceManager.GetObject("blueAdd", resourceCulture);
                return ((Bitmap)(obj));
            }
        }
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static Bitmap blueBuild {
            get {
                object obj = ResourceManager.GetObject("blueBuild", resourceCulture);
                return ((Bitmap)(obj));
            }
        }
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static Bitmap blueBuild_small {
            get {
                object obj = ResourceManager.GetObject("blueBuild_small", resourceCulture);
                return ((Bitmap)(obj));
            }
        }
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static Bitmap blueConnect {
            get {
                object obj = ResourceManager.GetObject("blueConnect", resourceCulture);
                return ((Bitmap)(obj));
            }
        }
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static Bitmap blueDB {
            get {
                object obj = ResourceManager.GetObject("blueDB", resourceCulture);
                return ((Bitmap)(obj));
            }
        }
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static Bitmap blueDB_small {
            get {
                object obj = ResourceManager.GetObject("blueDB_small", resourceCulture);
                return ((Bitmap)(obj));
            }
        }
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static Bitmap blueFile {
            get {
                object obj = ResourceManager.GetObject("blueFile", resourceCulture);
                return ((Bitmap)(obj));
            }
        }
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static Bitmap blueFile_small {
            get {
                object obj = ResourceManager.GetObject("blueFile_small", resourceCulture);
                return ((Bitmap)(obj));
            }
        }
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static Bitmap blueFolder {
            get {
                object obj = ResourceManager.GetObject("blueFolder", resourceCulture);
                return ((Bitmap)(obj));
            }
        }
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static Bitmap blueHome {
            get {
                object obj = ResourceManager.GetObject("blueHome", resourceCulture);
                return ((Bitmap)(obj));
            }
        }
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static Bitmap blueSQL {
            get {
                object obj = ResourceManager.GetObject("blueSQL", resourceCulture);
                return ((Bitmap)(obj));
            }
        }
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static Bitmap blueSubtract {
            get {
                object obj = ResourceManager.GetObject("blueSubtract", resourceCulture);
                return ((Bitmap)(obj));
            }
        }
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static Bitmap blueTable {
            get {
                object obj = ResourceManager.GetObject("blueTable", resourceCulture);
                return ((Bitmap)(obj));
            }
        }
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static Bitmap blueWindows {
            get {
                object obj = ResourceManager.GetObject("blueWindows", resourceCulture);
                return ((Bitmap)(obj));
            }
        }
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static Bitmap cccFolderGrey {
            get {
                object obj = ResourceManager.GetObject("cccFolderGrey", resourceCulture);
                return ((Bitmap)(obj));
            }
        }
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static Bitmap greyAdd {
            get {
                object obj = ResourceManager.GetObject("greyAdd", resourceCulture);
                return ((Bitmap)(obj));
            }
        }
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static Bitmap greyBuild {
            get {
                object obj = ResourceManager.GetObject("greyBuild", resourceCulture);
                return ((Bitmap)(obj));
            }
        }
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static Bitmap greyBuild_small {
            get {
                object obj = ResourceManager.GetObject("greyBuild_small", resourceCulture);
                return ((Bitmap)(obj));
            }
        }
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static Bitmap greyConnect {
            get {
                object obj = ResourceManager.GetObject("greyConnect", resourceCulture);
                return ((Bitmap)(obj));
            }
        }
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static Bitmap greyDB {
            get {
                object obj = ResourceManager.GetObject("greyDB", resourceCulture);
                return ((Bitmap)(obj));
            }
        }
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static Bitmap greyDB_smal {
            get {
                object obj = ResourceManager.GetObject("greyDB_smal", resourceCulture);
                return ((Bitmap)(obj));
            }
        }
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static Bitmap greyFile {
            get {
                object obj = ResourceManager.GetObject("greyFile", resourceCulture);
                return ((Bitmap)(obj));
            }
        }
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static Bitmap greyFile_small {
            get {
                object obj = ResourceManager.GetObject("greyFile_small", resourceCulture);
                return ((Bitmap)(obj));
            }
        }
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static Bitmap greyHome {
            get {
                object obj = ResourceManager.GetObject("greyHome", resourceCulture);
                return ((Bitmap)(obj));
            }
        }
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static Bitmap greySQL {
            get {
                object obj = ResourceManager.GetObject("greySQL", resourceCulture);
                return ((Bitmap)(obj));
            }
        }
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static Bitmap greySubtract {
            get {
                object obj = ResourceManager.GetObject("greySubtract", resourceCulture);
                return ((Bitmap)(obj));
            }
        }
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static Bitmap greyTable {
            get {
                object obj = ResourceManager.GetObject("greyTable", resourceCulture);
                return ((Bitmap)(obj));
            }
        }
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static Bitmap greyWindows {
            get {
                object obj = ResourceManager.GetObject("greyWindows", resourceCulture);
                return ((Bitmap)(obj));
            }
        }
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static Bitmap WavebaseLogo2 {
            get {
                object obj = ResourceManager.GetObject("WavebaseLogo2", resourceCulture);
                return ((Bitmap)(obj));
            }
        }
    }
}
