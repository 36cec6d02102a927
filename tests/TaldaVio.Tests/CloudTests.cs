using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using MivaDex.StarIOExtension;
using MivaDex.TaldaVio;
using Xunit;

// Runs against the stand-in cloud server that tests/run starts, with the account and folder it exports.
public class CloudTests
{
    private static readonly string Email = Environment.GetEnvironmentVariable("CLOUD_SERVER_EMAIL");
    private static readonly string Password = Environment.GetEnvironmentVariable("CLOUD_SERVER_PASSWORD");
    private static readonly string Folder = Environment.GetEnvironmentVariable("CLOUD_SERVER_FOLDER");

    // Logs in, creates a device and saves them as RegistrationWindow does.
    private static void Register()
    {
        CloudRequests.LoginResult login = CloudRequests.Login(Email, Password);
        CloudRequests.CreateDeviceResult device = CloudRequests.CreateDevice(login.Key, login.RetailerSession);
        Assert.True(SMCloudServices.SetRegistrationConfigFilePath(SettingsTests.NewPath()));
        SettingsStore.ApiToken = Email;
        SettingsStore.Password = Password;
        SettingsStore.OperatorId = login.RetailerSession;
        SettingsStore.DeviceName = login.Key;
        SettingsStore.TerminalId = login.RetailerName;
        SettingsStore.StoreId = login.RetailerId;
        SettingsStore.ServerPort = device.DeviceName;
        SettingsStore.ServerHost = device.DeviceId;
        SettingsStore.UserName = device.DeviceSession;
        SettingsStore.Save();
        SettingsStore.ClearValues();
    }

    private static RequestResult Await(Action<EventHandler<RequestResult>> subscribe, Action<EventHandler<RequestResult>> unsubscribe, Action upload)
    {
        RequestResult result = null;
        ManualResetEventSlim raised = new ManualResetEventSlim();
        EventHandler<RequestResult> handler = (sender, e) => { result = e; raised.Set(); };
        subscribe(handler);
        try
        {
            upload();
            Assert.True(raised.Wait(30000));
        }
        finally
        {
            unsubscribe(handler);
        }
        return result;
    }

    private static void AssertSignature(byte[] signature)
    {
        string text = Encoding.UTF8.GetString(signature);
        Assert.StartsWith("SM-CLOUD", text);
        Assert.NotEmpty(Convert.FromBase64String(text.Substring("SM-CLOUD".Length)));
    }

    [Fact]
    public void LoginSucceedsOnlyWithTheAccountsPassword()
    {
        CloudRequests.LoginResult login = CloudRequests.Login(Email, Password);
        Assert.Equal(CloudRequests.ResponseStatus.Success, login.Status);
        Assert.NotEmpty(login.Key);
        Assert.NotEmpty(login.RetailerSession);
        Assert.NotEmpty(login.RetailerId);

        Assert.Equal(CloudRequests.ResponseStatus.UserAuthenticationFailure, CloudRequests.Login(Email, Password + "x").Status);
    }

    [Fact]
    public void CreatedDeviceConnectsWithANewSession()
    {
        CloudRequests.LoginResult login = CloudRequests.Login(Email, Password);
        CloudRequests.CreateDeviceResult created = CloudRequests.CreateDevice(login.Key, login.RetailerSession);
        Assert.True(created.Succeeded);
        Assert.NotEmpty(created.DeviceId);

        CloudRequests.ConnectResult connected = CloudRequests.ConnectDevice(login.Key, login.RetailerSession, created.DeviceId);
        Assert.True(connected.Succeeded);
        Assert.Equal(created.DeviceName, connected.DeviceName);
        Assert.NotEqual(created.DeviceSession, connected.DeviceSession);

        Assert.False(CloudRequests.ConnectDevice(login.Key, login.RetailerSession, "unknown").Succeeded);
        Assert.False(CloudRequests.CreateDevice("unknown", login.RetailerSession).Succeeded);
    }

    [Fact]
    public void RegisteredDeviceUploadsDataImageAndStatus()
    {
        Register();
        byte[] data = Encoding.ASCII.GetBytes("receipt " + Guid.NewGuid());
        byte[] dataSignature = null;
        RequestResult dataResult = Await(h => SMCSAllReceipts.UploadedDataResultEvent += h, h => SMCSAllReceipts.UploadedDataResultEvent -= h,
            () => dataSignature = SMCSAllReceipts.UploadData(data, Emulation.StarPRNT, CharacterCode.Standard, 576));
        Assert.Equal(200, dataResult.StatusCode);
        string dataFile = Path.GetFileName(Assert.Single(Directory.GetFiles(Folder), file => File.ReadAllBytes(file).SequenceEqual(data)));
        // named by retailer id, device id and the upload's time in GMT, as the stand-in writes it
        string prefix = SettingsStore.StoreId + SettingsStore.ServerHost;
        DateTime uploaded = DateTime.ParseExact(dataFile.Substring(prefix.Length), "ddd__dd_MMM_yyyy_HH_mm_ss_'GMT.bin'",
            CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
        Assert.InRange(DateTime.UtcNow - uploaded, TimeSpan.Zero, TimeSpan.FromMinutes(1));
        AssertSignature(dataSignature);

        string[] imagesBefore = Directory.GetFiles(Folder, "*.png");
        Bitmap gray = new Bitmap(16, 16);
        using (Graphics graphics = Graphics.FromImage(gray))
        {
            graphics.Clear(Color.FromArgb(128, 128, 128));
        }
        byte[] bitmapSignature = null;
        RequestResult bitmapResult = Await(h => SMCSAllReceipts.UploadedBitmapResultEvent += h, h => SMCSAllReceipts.UploadedBitmapResultEvent -= h,
            () => bitmapSignature = SMCSAllReceipts.UploadBitmap(gray));
        Assert.Equal(200, bitmapResult.StatusCode);
        AssertSignature(bitmapSignature);
        // the image arrives dithered: black and white dots only
        string image = Assert.Single(Directory.GetFiles(Folder, "*.png").Except(imagesBefore));
        using (Bitmap received = new Bitmap(image))
        {
            Color[] dots = Enumerable.Range(0, 16 * 16).Select(i => received.GetPixel(i % 16, i / 16)).ToArray();
            Assert.All(dots, dot => Assert.Contains(dot.ToArgb(), new[] { Color.Black.ToArgb(), Color.White.ToArgb() }));
            Assert.Contains(dots, dot => dot.ToArgb() == Color.Black.ToArgb());
            Assert.Contains(dots, dot => dot.ToArgb() == Color.White.ToArgb());
        }

        string status = "printed " + Guid.NewGuid();
        RequestResult statusResult = Await(h => SMCSAllReceipts.UpdatedStatusResultEvent += h, h => SMCSAllReceipts.UpdatedStatusResultEvent -= h,
            () => SMCSAllReceipts.UpdateStatus(status));
        Assert.Equal(200, statusResult.StatusCode);
        // retailer id, device id and the status
        Assert.Contains(SettingsStore.StoreId + " " + SettingsStore.ServerHost + " " + status, File.ReadAllText(Path.Combine(Folder, "status.txt")));
    }

    [Fact]
    public void UploadWithoutRegistrationIsRefused()
    {
        Assert.True(SMCloudServices.SetRegistrationConfigFilePath(SettingsTests.NewPath()));
        SettingsStore.ClearValues();

        RequestResult result = Await(h => SMCSAllReceipts.UploadedDataResultEvent += h, h => SMCSAllReceipts.UploadedDataResultEvent -= h,
            () => SMCSAllReceipts.UploadData(new byte[] { 1 }, Emulation.StarPRNT, CharacterCode.Standard, 576));
        Assert.Equal(400, result.StatusCode);
        Assert.NotEmpty(result.ErrorMessage);
    }
}
