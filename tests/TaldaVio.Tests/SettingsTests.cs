using System.IO;
using System.Xml;
using MivaDex.TaldaVio;
using Xunit;

// SettingsStore and the events are static: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SettingsTests
{
    internal static string NewPath()
    {
        return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "registration.xml");
    }

    private static string[] Values()
    {
        return new[] { SettingsStore.ServerHost, SettingsStore.ServerPort, SettingsStore.UserName,
            SettingsStore.DeviceName, SettingsStore.Password, SettingsStore.StoreId,
            SettingsStore.TerminalId, SettingsStore.OperatorId, SettingsStore.ApiToken };
    }

    private static string[] SaveRegistration(string path)
    {
        Assert.True(SMCloudServices.SetRegistrationConfigFilePath(path));
        SettingsStore.ServerHost = "D1";
        SettingsStore.ServerPort = "Counter 1";
        SettingsStore.UserName = "device-session";
        SettingsStore.DeviceName = "retailer-key";
        SettingsStore.Password = "secret";
        SettingsStore.StoreId = "R1";
        SettingsStore.TerminalId = "Corner shop";
        SettingsStore.OperatorId = "retailer-session";
        SettingsStore.ApiToken = "user@example.com";
        Assert.True(SettingsStore.Save());
        string[] saved = Values();
        SettingsStore.ClearValues();
        return saved;
    }

    [Fact]
    public void SavedRegistrationReadsBackEncryptedFromTheChosenPath()
    {
        string path = NewPath();
        string[] saved = SaveRegistration(path);

        Assert.Equal(path, SMCloudServices.GetRegistrationConfigFilePath());
        Assert.True(SMCloudServices.IsRegistered());
        Assert.Equal(saved, Values());
        Assert.DoesNotContain("secret", File.ReadAllText(path));
    }

    [Fact]
    public void FileLackingOneElementIsNotRegistered()
    {
        string path = NewPath();
        SaveRegistration(path);
        XmlDocument document = new XmlDocument();
        document.Load(path);
        document.DocumentElement.RemoveChild(document.DocumentElement.LastChild);
        document.Save(path);

        Assert.False(SMCloudServices.IsRegistered());
    }

    [Fact]
    public void SaveWithAValueMissingFailsAndKeepsTheSavedRegistration()
    {
        string path = NewPath();
        string[] saved = SaveRegistration(path);
        Assert.True(SMCloudServices.IsRegistered());
        SettingsStore.TerminalId = null;

        Assert.False(SettingsStore.Save());
        SettingsStore.ClearValues();
        Assert.True(SMCloudServices.IsRegistered());
        Assert.Equal(saved, Values());
    }

    [Fact]
    public void UnusablePathsAreRefusedAndTheDefaultServesWhenNoneIsSet()
    {
        SettingsStore.SettingsFilePath = null;
        string defaultPath = SMCloudServices.GetRegistrationConfigFilePath();
        Assert.EndsWith(".xml", defaultPath);

        string path = NewPath();
        Assert.True(SMCloudServices.SetRegistrationConfigFilePath(path));
        Assert.False(SMCloudServices.SetRegistrationConfigFilePath(""));
        Assert.False(SMCloudServices.SetRegistrationConfigFilePath(null));
        Assert.False(SMCloudServices.SetRegistrationConfigFilePath(Path.GetTempPath()));
        Assert.Equal(path, SMCloudServices.GetRegistrationConfigFilePath());
    }

    [Fact]
    public void VersionIsTheAssemblysFileVersion()
    {
        Assert.Equal("1.0.0", SMCloudServices.GetSMCloudServicesVersion());
    }
}
