namespace PrintAction.Properties {
    
    
    /// <summary>
    ///   ローカライズされた文字列などを検索するための、型指定されたリソース クラスです。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスが ResGen
    // または Visual Studio のようなツールを使用して自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PrintAction.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、すべての検索リソースの
        ///   現在のスレッドの CurrentUICulture プロパティを上書きします。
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
        ///   印刷処理がキャンセルされた場合に、以下のメッセージが表示されます。
        /// </summary>
        internal static string Message_Error_Cancelled {
            get {
                return ResourceManager.GetString("Message_Error_Cancelled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   画像ファイルのファイル形式がアプリケーションで実行できないファイル形式であった場合に、以下のメッセージが表示されます。
        ///{0}
        /// </summary>
        internal static string Message_Error_CannotCreateImage {
            get {
                return ResourceManager.GetString("Message_Error_CannotCreateImage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   プリンター名が正常に取得できなかった場合に、以下のメッセージが表示されます。
        ///プリンターが正しく設定されていない可能性があります。
        ///設定を見直してください。
        /// </summary>
        internal static string Message_Error_CannotFindPrinter {
            get {
                return ResourceManager.GetString("Message_Error_CannotFindPrinter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   印刷が失敗した場合に、以下のメッセージが表示されます。
        ///{0}
        /// </summary>
        internal static string Message_Error_CannotPrint {
            get {
                return ResourceManager.GetString("Message_Error_CannotPrint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ファイルの印刷に失敗した場合に、以下のメッセージが表示されます。
        ///{0}
        /// </summary>
        internal static string Message_Error_CannotPrintFile {
            get {
                return ResourceManager.GetString("Message_Error_CannotPrintFile", resourceCulture);
            }
        }
    }
}
