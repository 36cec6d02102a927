/// <summary>
/// Holds connection and identity settings in process-wide static fields and persists them to an XML
/// file at SettingsFilePath, one child element per setting. Each value is encrypted through
/// RijndaelHelper with a password and salt taken from ResourceLocator. SettingsFilePath has to be
/// set before Save or Load is called. Save builds the whole document and writes it at the end,
/// while Load fills the properties from the file, after which IsComplete tells whether every
/// setting got a value. ClearValues resets the settings but keeps the file path.
/// </summary>
internal static class SettingsStore
{
    private static string serverHost;
    private static string serverPort;
    private static string userName;
    private static string deviceName;
    private static string password;
    private static string storeId;
    private static string terminalId;
    private static string operatorId;
    private static string apiToken;
    private static string settingsFilePath;
    public static string ServerHost { get { return serverHost; } set { serverHost = value; } }
    public static string ServerPort { get { return serverPort; } set { serverPort = value; } }
    public static string UserName { get { return userName; } set { userName = value; } }
    public static string DeviceName { get { return deviceName; } set { deviceName = value; } }
    public static string Password { get { return password; } set { password = value; } }
    public static string StoreId { get { return storeId; } set { storeId = value; } }
    public static string TerminalId { get { return terminalId; } set { terminalId = value; } }
    public static string OperatorId { get { return operatorId; } set { operatorId = value; } }
    public static string ApiToken { get { return apiToken; } set { apiToken = value; } }
    public static string SettingsFilePath { get { return settingsFilePath; } set { settingsFilePath = value; } }
    /// <summary>
    /// These are read once when the class is initialised, and changing either makes previously
    /// saved values unreadable.
    /// </summary>
    private static string encryptionPassword = ResourceLocator.GetString(8309);
    private static string encryptionSalt = ResourceLocator.GetString(8210);

    /// <summary>
    /// 設定ファイルから設定が読み込まれていることを検査
    /// </summary>
    /// <returns>true:読み込み成功/false:読み込み失敗</returns>
    public static bool IsComplete()
    {
        // Only null counts as missing, so a value that failed to decrypt comes back as an empty
        // string and still passes.
        return ServerHost != null
            && ServerPort != null
            && UserName != null
            && DeviceName != null
            && Password != null
            && StoreId != null
            && TerminalId != null
            && OperatorId != null
            && ApiToken != null
            ;
    }
    /// <summary>
    /// 設定ファイルに設定を保存
    /// </summary>
    /// <returns>true:保存成功/false:保存失敗</returns>
    public static bool Save()
    {
        try
        {
            Configuration.CreateConfigFileFolder( SettingsFilePath );
            System.Xml.XmlDocument document = new System.Xml.XmlDocument();
            System.Xml.XmlElement root = document.CreateElement( ResourceLocator.GetString(8504) );
            // A null setting makes Encrypt throw inside WriteElement, and the catch below turns
            // that into false before the document is saved.
            WriteElement( document, root, ResourceLocator.GetString(8501), ServerHost );
            WriteElement( document, root, ResourceLocator.GetString(8490), ServerPort );
            WriteElement( document, root, ResourceLocator.GetString(8481), UserName );
            WriteElement( document, root, ResourceLocator.GetString(8659), DeviceName );
            WriteElement( document, root, ResourceLocator.GetString(8655), Password );
            WriteElement( document, root, ResourceLocator.GetString(8644), StoreId );
            WriteElement( document, root, ResourceLocator.GetString(8699), TerminalId );
            WriteElement( document, root, ResourceLocator.GetString(8684), OperatorId );
            WriteElement( document, root, ResourceLocator.GetString(8604), ApiToken );
            document.AppendChild( root );
            // The file is written only after every element has been added, so a failure while
            // building leaves any existing file untouched.
            document.Save( SettingsFilePath );
        }
        catch(System.Exception)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// 設定ファイルから設定を読み込み
    /// </summary>
    public static void Load()
    {
        // 設定ファイルが存在していなければ何もしない
        if (!System.IO.File.Exists( SettingsFilePath ))
        {
            // A missing file leaves the current property values as they are rather than clearing
            // them.
            return;
        }

        try
        {
            System.Xml.XmlDocument document = new System.Xml.XmlDocument();
            // With no resolver, external entities and DTD references in the file are not fetched.
            document.XmlResolver = null;
            document.Load( SettingsFilePath );
            // Properties are assigned one at a time, so an exception part-way through, swallowed
            // below, leaves the earlier ones loaded from the file and the later ones unchanged.
            ServerHost = ReadElement( document, ResourceLocator.GetString(8597) );
            ServerPort = ReadElement( document, ResourceLocator.GetString(8586) );
            UserName = ReadElement( document, ResourceLocator.GetString(8577) );
            DeviceName = ReadElement( document, ResourceLocator.GetString(8627) );
            Password = ReadElement( document, ResourceLocator.GetString(8623) );
            StoreId = ReadElement( document, ResourceLocator.GetString(8612) );
            TerminalId = ReadElement( document, ResourceLocator.GetString(8283) );
            OperatorId = ReadElement( document, ResourceLocator.GetString(8268) );
            ApiToken = ReadElement( document, ResourceLocator.GetString(8316) );
        }
        catch(System.Exception)
        {
        }
    }

    /// <summary>
    /// 設定を削除
    /// </summary>
    public static void ClearValues()
    {
        // SettingsFilePath is left as it is, so Save and Load still target the same file.
        ServerHost = null;
        ServerPort = null;
        UserName = null;
        DeviceName = null;
        Password = null;
        StoreId = null;
        TerminalId = null;
        OperatorId = null;
        ApiToken = null;
    }

    /// <summary>
    /// 設定ファイルのXMLに要素を追加
    /// </summary>
    /// <param name="document">xml</param>
    /// <param name="root">ルート要素</param>
    /// <param name="elementName">要素の名前</param>
    /// <param name="elementValue">要素の値</param>
    public static void WriteElement(System.Xml.XmlDocument document, System.Xml.XmlElement root, string elementName,
            string elementValue)
    {
        // Each value is encrypted on its own, so every element holds an independent Base64 string.
        elementValue = RijndaelHelper.Encrypt( elementValue, encryptionPassword, encryptionSalt );

        System.Xml.XmlElement element = document.CreateElement( elementName );
        element.InnerText = elementValue;

        root.AppendChild( element );
    }

    /// <summary>
    /// 設定ファイルのXMLから要素を取得
    /// </summary>
    /// <param name="document">xml</param>
    /// <param name="elementName">要素名</param>
    /// <returns>要素の値</returns>
    public static string ReadElement(System.Xml.XmlDocument document, string elementName)
    {
        string resultText = null;
        // The first child with a matching name wins; no match returns null, which IsComplete
        // treats as missing, while a match that fails to decrypt returns an empty string.
        foreach (System.Xml.XmlElement child in document.DocumentElement)
        {
            if (child.Name.Equals( elementName ))
            {
                resultText = RijndaelHelper.Decrypt( child.InnerText, encryptionPassword, encryptionSalt );
                break;
            }
        }
        return resultText;
    }
}
