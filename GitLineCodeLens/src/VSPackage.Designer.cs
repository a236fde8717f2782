namespace GitLineCodeLens {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class VSPackage {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal VSPackage() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("GitLineCodeLens.VSPackage", typeof(VSPackage).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string Annotate {
            get {
                return ResourceManager.GetString("Annotate", resourceCulture);
            }
        }
        
        public static string Author {
            get {
                return ResourceManager.GetString("Author", resourceCulture);
            }
        }
        
        public static string AvatarOpacity {
            get {
                return ResourceManager.GetString("AvatarOpacity", resourceCulture);
            }
        }
        
        public static string BeforeContent {
            get {
                return ResourceManager.GetString("BeforeContent", resourceCulture);
            }
        }
        
        public static string Blame_margin {
            get {
                return ResourceManager.GetString("Blame margin", resourceCulture);
            }
        }
        
        public static string BMED {
            get {
                return ResourceManager.GetString("BMED", resourceCulture);
            }
        }
        
        public static string CustomAvatarSource {
            get {
                return ResourceManager.GetString("CustomAvatarSource", resourceCulture);
            }
        }
        
        public static string CustomAvatarSourceDescription {
            get {
                return ResourceManager.GetString("CustomAvatarSourceDescription", resourceCulture);
            }
        }
        
        public static string Date {
            get {
                return ResourceManager.GetString("Date", resourceCulture);
            }
        }
        
        public static string Diff {
            get {
                return ResourceManager.GetString("Diff", resourceCulture);
            }
        }
        
        public static string Enable {
            get {
                return ResourceManager.GetString("Enable", resourceCulture);
            }
        }
        
        public static string Enable_animation {
            get {
                return ResourceManager.GetString("Enable animation", resourceCulture);
            }
        }
        
        public static string FED {
            get {
                return ResourceManager.GetString("FED", resourceCulture);
            }
        }
        
        public static string Floating {
            get {
                return ResourceManager.GetString("Floating", resourceCulture);
            }
        }
        
        public static string Format {
            get {
                return ResourceManager.GetString("Format", resourceCulture);
            }
        }
        
        public static string General {
            get {
                return ResourceManager.GetString("General", resourceCulture);
            }
        }
        
        public static string GloballyGitDescription {
            get {
                return ResourceManager.GetString("GloballyGitDescription", resourceCulture);
            }
        }
        
        public static string HunkDetailHelp {
            get {
                return ResourceManager.GetString("HunkDetailHelp", resourceCulture);
            }
        }
        
        public static string Id {
            get {
                return ResourceManager.GetString("Id", resourceCulture);
            }
        }
        
        public static string IgnoreTrimWhiteSpace {
            get {
                return ResourceManager.GetString("IgnoreTrimWhiteSpace", resourceCulture);
            }
        }
        
        public static string IgnoreTrimWhiteSpaceDescription {
            get {
                return ResourceManager.GetString("IgnoreTrimWhiteSpaceDescription", resourceCulture);
            }
        }
        
        public static string Long_Ago {
            get {
                return ResourceManager.GetString("Long Ago", resourceCulture);
            }
        }
        
        public static string Message {
            get {
                return ResourceManager.GetString("Message", resourceCulture);
            }
        }
        
        public static string NDayAgo {
            get {
                return ResourceManager.GetString("NDayAgo", resourceCulture);
            }
        }
        
        public static string NHoursAgo {
            get {
                return ResourceManager.GetString("NHoursAgo", resourceCulture);
            }
        }
        
        public static string NMinutesAgo {
            get {
                return ResourceManager.GetString("NMinutesAgo", resourceCulture);
            }
        }
        
        public static string NMonthAgo {
            get {
                return ResourceManager.GetString("NMonthAgo", resourceCulture);
            }
        }
        
        public static string NSecondsAgo {
            get {
                return ResourceManager.GetString("NSecondsAgo", resourceCulture);
            }
        }
        
        public static string NYearAgo {
            get {
                return ResourceManager.GetString("NYearAgo", resourceCulture);
            }
        }
        
        public static string Other {
            get {
                return ResourceManager.GetString("Other", resourceCulture);
            }
        }
        
        public static string PersonalAccessTokens {
            get {
                return ResourceManager.GetString("PersonalAccessTokens", resourceCulture);
            }
        }
        
        public static string PersonalAccessTokensDescription {
            get {
                return ResourceManager.GetString("PersonalAccessTokensDescription", resourceCulture);
            }
        }
        
        public static string Recordlogs {
            get {
                return ResourceManager.GetString("Recordlogs", resourceCulture);
            }
        }
        
        public static string Replicated {
            get {
                return ResourceManager.GetString("Replicated", resourceCulture);
            }
        }
        
        public static string RLD {
            get {
                return ResourceManager.GetString("RLD", resourceCulture);
            }
        }
        
        public static string SearchRatelimit {
            get {
                return ResourceManager.GetString("SearchRatelimit", resourceCulture);
            }
        }
        
        public static string ShowAvatar {
            get {
                return ResourceManager.GetString("ShowAvatar", resourceCulture);
            }
        }
        
        public static string ShowAvatarDescription {
            get {
                return ResourceManager.GetString("ShowAvatarDescription", resourceCulture);
            }
        }
        
        public static string StringDifferenceType {
            get {
                return ResourceManager.GetString("StringDifferenceType", resourceCulture);
            }
        }
        
        public static string StringDifferenceTypeDescription {
            get {
                return ResourceManager.GetString("StringDifferenceTypeDescription", resourceCulture);
            }
        }
        
        public static string Text_opacity {
            get {
                return ResourceManager.GetString("Text opacity", resourceCulture);
            }
        }
        
        public static string TextColor {
            get {
                return ResourceManager.GetString("TextColor", resourceCulture);
            }
        }
        
        public static string TextColorDescription {
            get {
                return ResourceManager.GetString("TextColorDescription", resourceCulture);
            }
        }
        
        public static string TMD {
            get {
                return ResourceManager.GetString("TMD", resourceCulture);
            }
        }
        
        public static string TOD {
            get {
                return ResourceManager.GetString("TOD", resourceCulture);
            }
        }
        
        public static string Today {
            get {
                return ResourceManager.GetString("Today", resourceCulture);
            }
        }
        
        public static string TriggerMode {
            get {
                return ResourceManager.GetString("TriggerMode", resourceCulture);
            }
        }
        
        public static string UncommitHide {
            get {
                return ResourceManager.GetString("UncommitHide", resourceCulture);
            }
        }
        
        public static string UncommitHideDesc {
            get {
                return ResourceManager.GetString("UncommitHideDesc", resourceCulture);
            }
        }
        
        public static string Uncommitted {
            get {
                return ResourceManager.GetString("Uncommitted", resourceCulture);
            }
        }
        
        public static string Uncommitted_changes {
            get {
                return ResourceManager.GetString("Uncommitted changes", resourceCulture);
            }
        }
        
        public static string ViewCommit {
            get {
                return ResourceManager.GetString("ViewCommit", resourceCulture);
            }
        }
        
        public static string ViewDiff {
            get {
                return ResourceManager.GetString("ViewDiff", resourceCulture);
            }
        }
        
        public static string ViewHistory {
            get {
                return ResourceManager.GetString("ViewHistory", resourceCulture);
            }
        }
        
        public static string VS {
            get {
                return ResourceManager.GetString("VS", resourceCulture);
            }
        }
        
        public static string WithinNday {
            get {
                return ResourceManager.GetString("WithinNday", resourceCulture);
            }
        }
        
        public static string Yesterday {
            get {
                return ResourceManager.GetString("Yesterday", resourceCulture);
            }
        }
        
        public static string You {
            get {
                return ResourceManager.GetString("You", resourceCulture);
            }
        }
    }
}
