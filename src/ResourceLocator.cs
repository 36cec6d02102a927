internal static class ResourceLocator
{
    private static readonly System.Collections.Generic.Dictionary<int, string> strings = new System.Collections.Generic.Dictionary<int, string>
    {
        // 設定ファイルの暗号化
        { 8309, "TaldaVio.Registration" },
        { 8210, "MivaDex.TaldaVio.Salt" },
        // 設定ファイルの要素名 (保存と読み込みで同じ名前)
        { 8504, "TaldaVioSettings" },
        { 8501, "ServerHost" }, { 8597, "ServerHost" },
        { 8490, "ServerPort" }, { 8586, "ServerPort" },
        { 8481, "UserName" }, { 8577, "UserName" },
        { 8659, "DeviceName" }, { 8627, "DeviceName" },
        { 8655, "Password" }, { 8623, "Password" },
        { 8644, "StoreId" }, { 8612, "StoreId" },
        { 8699, "TerminalId" }, { 8283, "TerminalId" },
        { 8684, "OperatorId" }, { 8268, "OperatorId" },
        { 8604, "ApiToken" }, { 8316, "ApiToken" },
        // Webページ
        { 10274, "dashboard/" },
        { 10458, "https://www.cloud.example/taldavio/version/" },
        // 言語リソース
        { 9059, "/TaldaVio;component/Resources/Resource." },
        { 8995, ".xaml" },
        // 改行
        { 8943, "\n" }, { 9710, "\n" }, { 9234, "\n" }, { 9268, "\n" },
        // リソースのキー
        { 8704, "DeviceRegistered" },
        { 8740, "DeviceRegistration" },
        { 8907, "RegistrationFailed" },
        { 8941, "TryAgain" },
        { 9303, "LoggedIn" },
        { 9648, "Login" },
        { 9666, "LoginFailed" },
        { 9708, "TryAgain" },
        { 9616, "ServerOrNetworkError" },
        { 9318, "SavedPasswordRefused" },
        { 9233, "EnterPasswordAgain" },
        { 9266, "PasswordKeptForNextLogins" },
    };

    /// <summary>
    /// IDから文字列を取得
    /// </summary>
    /// <param name="id">ID</param>
    /// <returns>文字列</returns>
    public static string GetString(int id)
    {
        return strings[id];
    }
}
