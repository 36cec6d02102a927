internal static class Configuration
{
    /// <summary>
    /// 設定ファイルのパスが未設定ならば既定のパスを使う
    /// </summary>
    public static void InitCheck()
    {
        if (string.IsNullOrEmpty( SettingsStore.SettingsFilePath ))
        {
            SettingsStore.SettingsFilePath = System.IO.Path.Combine(
                System.Environment.GetFolderPath( System.Environment.SpecialFolder.LocalApplicationData ),
                "MivaDex", "TaldaVio", "Registration.xml" );
        }
    }

    /// <summary>
    /// 設定ファイルのパスとして使えるかを検査
    /// </summary>
    /// <param name="path">パス</param>
    /// <returns>true:使える/false:使えない</returns>
    public static bool CheckConfigFilePath(string path)
    {
        try
        {
            return !string.IsNullOrWhiteSpace( System.IO.Path.GetFileName( System.IO.Path.GetFullPath( path ) ) )
                && path.IndexOfAny( System.IO.Path.GetInvalidPathChars() ) < 0
                && !System.IO.Directory.Exists( path );
        }
        catch (System.Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// 設定ファイルから設定を読み込み
    /// </summary>
    public static void Load()
    {
        InitCheck();
        SettingsStore.Load();
    }

    /// <summary>
    /// 設定ファイルのフォルダを作成
    /// </summary>
    /// <param name="path">設定ファイルのパス</param>
    public static void CreateConfigFileFolder(string path)
    {
        System.IO.Directory.CreateDirectory( System.IO.Path.GetDirectoryName( System.IO.Path.GetFullPath( path ) ) );
    }
}
