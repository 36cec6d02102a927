/*
 * Talks to a cloud receipt service over HTTP and builds printer command bytes for receipts. Login,
 * ConnectDevice and CreateDevice post form fields with WebClient, deserialize the JSON reply
 * through the nested DataContract classes, and turn every outcome, exceptions included, into a
 * result struct whose strings default to empty. The upload methods build either a JSON body or a
 * hand-assembled form string, and all of them route through PostHttpRequest, which reports only
 * success plus an HTTP status or error message. BuildReceiptCommands picks between two StarIO
 * command-builder paths and renders the message text as a bitmap on a separate STA thread. The key
 * and session strings that Login returns match the key and session parameters taken by the device
 * and upload requests.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using System.Web.Security;
using MivaDex.StarIOExtension;
using System.Windows;
using System.Diagnostics;
using MivaDex.TaldaVio;
using MivaDex.TaldaVio.Properties;

/// <summary>
/// The class holds no mutable state: its static fields are read-only settings, and each call
/// creates its own WebClient, serializer and buffers.
/// </summary>
internal static class CloudRequests
{
    // ResponseStatus
    public enum ResponseStatus
    {
        /// <summary>
        /// Login starts from Unknown and overwrites it. Unknown is also what it reports when the
        /// server returns an error code outside 400–499, or an HTTP error status outside 4xx.
        /// </summary>
        Unknown = 0,
        UserAuthenticationFailure = 1,
        ServerConnectionError = 2,
        Success = 3
    }

    #region communication constant value

    // サーバーのURL (ホストプログラムの設定 appSettings で変更可能)
    private static readonly string mServerUrl = System.Configuration.ConfigurationManager.AppSettings["TaldaVio.ServerUrl"] ?? "https://api.cloud.example/";

    /// <summary>
    /// This cell size is passed to every QR code call. In the StarGraphic path, the QR bitmap
    /// measured for centering therefore matches the QR code actually printed.
    /// </summary>
    private static readonly int mQrCodeCellSize = 4;

    /// <summary>
    /// Assigned to the layout's PanelWidth before the text is captured as a bitmap. The StarGraphic
    /// path then centers that capture against the printer width it receives.
    /// </summary>
    private static readonly int mPrintMaxWidth = 320;
    /// <summary>
    /// Assigned to the layout's TextFontSize in both receipt builders.
    /// </summary>
    private static readonly int mTextFontSize = 20;

    #endregion

    #region struct

    // LoginResult
    public struct LoginResult
    {
        /// <summary>
        /// These strings hold server data only when Status is Success. On every other status, Login
        /// leaves them as the empty strings it started with.
        /// </summary>
        public ResponseStatus Status { get; set; }
        public string RetailerSession { get; set; }
        public string Key { get; set; }
        public string RetailerName { get; set; }
        public string RetailerId { get; set; }

        // constructor
        public LoginResult(ResponseStatus status, string retailerSession, string key, string retailerName, string retailerID)
            : this()
        {
            // The constructor chains to this() so all auto-property backing fields are assigned
            // before the setters run, which struct rules require for this form.
            Status = status;
            RetailerSession = retailerSession;
            Key = key;
            RetailerName = retailerName;
            RetailerId = retailerID;
        }
    }

    // ConnectResult
    public struct ConnectResult
    {
        /// <summary>
        /// Succeeded is true only after the reply is deserialized and both device fields are
        /// copied. Otherwise DeviceName and DeviceSession stay empty.
        /// </summary>
        public bool Succeeded { get; set; }
        public string DeviceName { get; set; }
        public string DeviceSession { get; set; }

        // constructor
        public ConnectResult(bool succeeded, string deviceName, string deviceSession)
            : this()
        {
            Succeeded = succeeded;
            DeviceName = deviceName;
            DeviceSession = deviceSession;
        }
    }

    // CreateDeviceResult
    public struct CreateDeviceResult
    {
        /// <summary>
        /// CreateDevice sets Succeeded only after all three device fields are copied, so a true
        /// value means they came from the server reply.
        /// </summary>
        public bool Succeeded { get; set; }
        public string DeviceName { get; set; }
        public string DeviceId { get; set; }
        public string DeviceSession { get; set; }

        // constructor
        public CreateDeviceResult(bool succeeded, string deviceName, string deviceID, string deviceSession)
            : this()
        {
            Succeeded = succeeded;
            DeviceName = deviceName;
            DeviceId = deviceID;
            DeviceSession = deviceSession;
        }
    }

    // UploadOutcome
    public struct UploadOutcome
    {
        /// <summary>
        /// Success reflects whether the POST completed without an exception. Result carries the
        /// status code and error message that PostHttpRequest fills in.
        /// </summary>
        public bool Success;
        public RequestResult Result;

        // constructor
        public UploadOutcome(bool success, RequestResult result)
        {
            // This struct uses public fields rather than auto-properties, so the constructor can
            // assign them directly without chaining to this().
            Success = success;
            Result = result;
        }
    }

    #endregion

    #region Request Method

    // Login
    public static LoginResult Login(string mailAddress, string password)
    {
        // Starting from Unknown with empty strings means every failure path returns a complete
        // struct with no null strings.
        LoginResult result = new LoginResult(ResponseStatus.Unknown, "", "", "", "");

        try
        {
            // The check runs before any WebClient is created. When no interface is up, the thrown
            // exception reaches the final catch and is reported as ServerConnectionError.
            bool isNetworkAvailable = NetworkInterface.GetIsNetworkAvailable();
            if (isNetworkAvailable == false)
            {
                throw new Exception("ネットワークが遮断されています。");
            }

            // WebClient 準備
            using (WebClient web = new WebClient())
            {
                // Only Login sets this User-Agent; the other requests use WebClient's defaults.
                web.Headers[HttpRequestHeader.UserAgent] = "TaldaVio for .NET";

                // 送信データの作成
                NameValueCollection postData = new NameValueCollection();
                // UploadValues posts these as form fields and returns the whole reply body as a
                // byte array.
                postData.Add("email_address", mailAddress);
                postData.Add("password", password);

                // 結果読み取り
                byte[] responseFromServer = web.UploadValues(mServerUrl + "mobile/", postData);

                //---------------------
                //  リザルト
                //---------------------

                // ResultJson IsSerializable
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(LoginResponse));
                // バイト配列からストリームへ
                using (MemoryStream ms = new MemoryStream(responseFromServer))
                {
                    // Json->Object（デシリアライズ）
                    LoginResponse response = (LoginResponse)ser.ReadObject(ms);

                    // Success
                    if (response.Result != null)
                    {
                        // A non-null result means the server accepted the credentials. ResultBody
                        // marks all four members required, so a result missing any of them fails
                        // deserialization and ends in the general catch as ServerConnectionError.
                        result.RetailerSession = response.Result.RetailerSession;
                        result.Key = response.Result.Key;
                        result.RetailerName = response.Result.RetailerName;
                        result.RetailerId = response.Result.RetailerID;
                        result.Status = ResponseStatus.Success;
                    }
                    // Error
                    else
                    {
                        // The -1 remains if the code text is not a number; that keeps it outside
                        // 400–499, so the result is Unknown.
                        int statusCode = -1;
                        try
                        {
                            // If the reply has neither result nor error, ErrorResult is null and
                            // this line throws. A null or out-of-range code string throws
                            // something other than FormatException. All of these bypass the inner
                            // catch and reach the outer one, which reports ServerConnectionError.
                            statusCode = Int32.Parse(response.ErrorResult.ErrorCode);
                        }
                        catch (FormatException)
                        {
                            // Do nothing.
                        }

                        // Example: an error code "401" parses to 401 and becomes
                        // UserAuthenticationFailure, while "500" gives Unknown.
                        if ((400 <= statusCode) && (statusCode <= 499))
                        {
                            result.Status = ResponseStatus.UserAuthenticationFailure;
                        }
                        else
                        {
                            result.Status = ResponseStatus.Unknown;
                        }
                    }
                }
            }
        }
        // Exception - Protocol Error
        catch (WebException webExc)
        {
            // Set first so that a WebException with no HTTP response, such as a timeout or a
            // name-resolution failure, reports ServerConnectionError.
            result.Status = ResponseStatus.ServerConnectionError;
            if (webExc.Status == WebExceptionStatus.ProtocolError)
            {
                // ProtocolError means the server answered with an error status, so Response is an
                // HttpWebResponse. Its code decides between authentication failure (4xx) and
                // Unknown.
                int statusCode = (int)((HttpWebResponse)webExc.Response).StatusCode;
                if ((400 <= statusCode) && (statusCode <= 499))
                {
                    result.Status = ResponseStatus.UserAuthenticationFailure;
                }
                else
                {
                    result.Status = ResponseStatus.Unknown;
                }
            }
        }
        // Exception - something is wrong
        catch (Exception)
        {
            // Any other failure, including the offline check and malformed or incomplete JSON, is
            // reported as ServerConnectionError.
            result.Status = ResponseStatus.ServerConnectionError;
        }

        return result;
    }

    // ConnectDevice
    public static ConnectResult ConnectDevice(string retailerkey, string retailerSession, string deviceID)
    {
        // Every exception, from the network check through deserialization, leaves Succeeded false
        // with an empty device name and session.
        ConnectResult result = new ConnectResult(false, "", "");

        try
        {
            bool isNetworkAvailable = NetworkInterface.GetIsNetworkAvailable();
            if (isNetworkAvailable == false)
            {
                throw new Exception("ネットワークが遮断されています。");
            }

            // WebClient 準備
            using (WebClient web = new WebClient())
            {
                // 送信データの作成
                NameValueCollection postData = new NameValueCollection();
                // Posts the retailer key and session together with the device identifier to the
                // connect endpoint. No User-Agent header is set here.
                postData.Add("key", retailerkey);
                postData.Add("session", retailerSession);
                postData.Add("device_id", deviceID);

                // 結果読み取り
                byte[] responseFromServer = web.UploadValues(mServerUrl + "mobile/connect", postData);

                //---------------------
                //  リザルト
                //---------------------

                // ResultJson IsSerializable
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(ConnectResponse));
                // バイト配列からストリームへ
                using (MemoryStream ms = new MemoryStream(responseFromServer))
                {
                    // Json->Object（デシリアライズ）
                    ConnectResponse response = (ConnectResponse)ser.ReadObject(ms);

                    // Result is marked required in ConnectResponse, so a reply without it makes
                    // ReadObject throw. A null result value throws here instead. Both cases end in
                    // the catch below.
                    result.DeviceName = response.Result.DeviceName;
                    result.DeviceSession = response.Result.DeviceSession;
                }
            }
            // Reached only after both fields are copied, so a true flag means the device name and
            // session came from the reply.
            result.Succeeded = true;
        }
        // Exception - something is wrong
        catch (Exception)
        {
            result.Succeeded = false;
        }

        return result;
    }

    // CreateDevice
    public static CreateDeviceResult CreateDevice(string retailerkey, string retailerSession)
    {
        // Follows the same pattern as ConnectDevice, except the catch leaves Succeeded at its
        // initial false and the reply also supplies a device ID.
        CreateDeviceResult result = new CreateDeviceResult(false, "", "", "");

        try
        {
            bool isNetworkAvailable = NetworkInterface.GetIsNetworkAvailable();
            if (isNetworkAvailable == false)
            {
                throw new Exception("ネットワークが遮断されています。");
            }

            // WebClient 準備
            using (WebClient web = new WebClient())
            {
                // 送信データの作成
                NameValueCollection postData = new NameValueCollection();
                postData.Add("key", retailerkey);
                postData.Add("session", retailerSession);

                // 結果読み取り
                byte[] responseFromServer = web.UploadValues(mServerUrl + "mobile/add", postData);

                //---------------------
                //  リザルト
                //---------------------

                // ResultJson IsSerializable
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(CreateResponse));
                // バイト配列からストリームへ
                using (MemoryStream ms = new MemoryStream(responseFromServer))
                {
                    // Json->Object（デシリアライズ）
                    CreateResponse response = (CreateResponse)ser.ReadObject(ms);

                    // The three copies depend on Result being present. CreateResponse marks it
                    // required, so a reply without it throws during ReadObject, before any field
                    // is set.
                    result.DeviceName = response.Result.DeviceName;
                    result.DeviceId = response.Result.DeviceID;
                    result.DeviceSession = response.Result.DeviceSession;
                }
                // Set inside the using block after the fields are copied, so any earlier exception
                // skips it.
                result.Succeeded = true;
            }
        }
        // Exception - something is wrong
        catch (Exception)
        {
            // Do nothing.
        }

        return result;
    }

    // UploadBinary
    public static UploadOutcome UploadBinary(byte[] layoutdata, Emulation emulation, CharacterCode characterCode, int width, string retailerKey,
                                             string retailerSession, string retailerID, string deviceID, string receiptNo)
    {
        // Request String Text
        string requestText = mServerUrl + "receipts";

        // The whole request is one JSON document. Its member names come from the
        // UploadBinParameter property names, because those DataMember attributes give no Name.
        DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(UploadBinParameter));

        UploadBinParameter parameter = new UploadBinParameter();

        // Enums are mapped to the integer codes listed on the PrinterConfigurationClass fields.
        // Unlisted values fall back to 0 in both helpers.
        parameter.PrinterConfiguration.Emulation = EmulationToInt(emulation);
        parameter.PrinterConfiguration.CharacterCode = CharacterCodeToInt(characterCode);
        parameter.PrinterConfiguration.Width = width;
        // The file name is a plain concatenation with no separator. For example, retailer "12",
        // device "34" and receipt "5" give "12345".
        parameter.SourceConfiguration.FileName = retailerID + deviceID + receiptNo;
        // The layout bytes travel inside the JSON as base64 text.
        parameter.SourceConfiguration.Base64String = Convert.ToBase64String(layoutdata);
        parameter.AllReceiptsConfiguration.Key = retailerKey;
        parameter.AllReceiptsConfiguration.Session = retailerSession;
        parameter.AllReceiptsConfiguration.RetailerID = retailerID;
        parameter.AllReceiptsConfiguration.DeviceID = deviceID;

        // ToArray returns all written bytes regardless of the stream position, so the buffer needs
        // no rewind before being decoded as UTF-8.
        MemoryStream buffer = new MemoryStream();
        ser.WriteObject(buffer, parameter);

        // Json String Text
        string requestJsonString = Encoding.UTF8.GetString(buffer.ToArray());

        // HTTP Post
        return PostHttpRequest(requestText, requestJsonString);
    }

    // UploadImage
    public static UploadOutcome UploadImage(Bitmap bmp, string retailerKey, string retailerSession,
                                            string retailerID, string deviceID, string displayName)
    {
        // This initial failure value is replaced by whatever PostHttpRequest returns once the
        // temporary file has been read.
        UploadOutcome result = new UploadOutcome(false, new RequestResult());

        // Request String Text
        string requestText = mServerUrl + "prints";

        // ディザリングしたビットマップをTempファイルに保存
        Bitmap ditheredBitmap = ImageConverter.Dither(bmp);
        // The dithered bitmap is written to a temporary PNG and then disposed at once, because
        // only the file is used afterward.
        string tempFilePath = ImageConverter.SaveTemporaryPng(ditheredBitmap);
        ditheredBitmap.Dispose();
        // エンコードして送る
        using (FileStream fileStream = File.OpenRead(tempFilePath))
        {
            // エンコード用バッファ
            byte[] buffer = new byte[fileStream.Length];
            // The buffer is sized to the stream length, and the file is read into it before base64
            // encoding.
            fileStream.Read(buffer, 0, buffer.Length);

            // リクエストの作成
            string data = "key=" + retailerKey;
            // Only the base64 value is URL-encoded. Key, session, IDs and path are concatenated as
            // they are.
            data += "&session=" + retailerSession;
            data += "&device_id=" + deviceID;
            data += "&retailer_id=" + retailerID;
            // URL encoding is needed here because base64 text can contain '+', '/' and '=', and
            // form decoding would otherwise change them.
            data += "&base64=" + WebUtility.UrlEncode(Convert.ToBase64String(buffer));
            // The path joins retailer ID, device ID and display name without separators and adds
            // ".png". For example, "12", "34" and "receipt" give "1234receipt.png".
            data += @"&path=" + retailerID + deviceID + displayName + ".png";
            data += @"&encoding=base64";

            // Http POST
            result = PostHttpRequest(requestText, data);
        }
        // Deletion happens after the using block has closed the stream that held the file open.
        File.Delete(tempFilePath);

        return result;
    }

    // UploadText
    public static UploadOutcome UploadText(string reciptID, string retailerID, string deviceID)
    {
        // Request String Text
        string requestText = mServerUrl + "prints/act";

        // リクエストの作成
        string data = "retailer_id=" + retailerID;
        // The receipt identifier is sent as receipt_id. This request carries no key or session.
        data += "&device_id=" + deviceID;
        data += "&receipt_id=" + reciptID;

        // Http POST
        return PostHttpRequest(requestText, data);
    }

    #endregion

    #region Private Method

    // Webページを開く
    public static void OpenUrl(string page)
    {
        // Base address for the service's web pages. OpenDefaultPage passes an empty page, so this
        // address is opened unchanged.
        string uri = "https://www.cloud.example/";
        if (!page.Equals(""))
        {
            // A non-empty page is appended after a string looked up from ResourceLocator, with no
            // separator added between them.
            uri = uri + ResourceLocator.GetString(10274) + page;
        }
        // デフォルトブラウザでページが開く
        Process.Start(uri);
    }

    // デフォルトブラウザでWebページを開く
    public static void OpenDefaultPage()
    {
        // Delegates to OpenUrl with an empty page, so only the base address is opened.
        OpenUrl("");
    }

    // 現在のバージョンのWebページを開く
    public static void OpenVersionPage()
    {
        // The address is a resource string with the current SMCloudServices version appended
        // directly.
        Process.Start(ResourceLocator.GetString(10458) + SMCloudServices.GetSMCloudServicesVersion());
    }

    // 認証データの取得
    public static byte[] BuildSignature(string mail, string password, string device)
    {
        // ハッシュ値
        string hash = FormsAuthentication.HashPasswordForStoringInConfigFile(mail + password + device, "MD5").ToLower();

        // The text joins mail, password and the lower-case hex MD5 hash of mail, password and
        // device. "%24" is the percent-encoded form of '$', so the parts are joined by an
        // already-encoded separator.
        string key = mail + "%24" + password + "%24" + hash;

        // The joined text is encrypted by RijndaelHelper using fixed literal arguments for the key
        // and IV.
        string base64 = RijndaelHelper.EncryptWithFixedIv(key, "MivaDexTaldaVio1", "SmCloudSignIv016");

        // A literal prefix is placed before the encrypted text, and the whole value is returned as
        // UTF-8 bytes.
        string authorization = "SM-CLOUD" + base64;

        return Encoding.UTF8.GetBytes(authorization);
    }

    // プリンターへ送るバイトデータを戻す
    public static byte[] BuildReceiptCommands(byte[] qrCodeData, Emulation emulation, bool isLogo, bool isQRCode, int width, string messageText)
    {
        // A fixed ja-JP culture is used because '/' in a custom format is replaced by the
        // culture's date separator. This keeps the output to slashes and a 24-hour time whatever
        // the machine's culture is.
        CultureInfo culture = new CultureInfo("ja-JP");
        string createTime = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", culture);

        // StarGraphic has its own path because it places images at offsets computed from width.
        // Every other emulation uses alignment commands and does not use width.
        if (emulation == Emulation.StarGraphic)
        {
            return PrinterDataCreator4StarGraphic(qrCodeData, isLogo, isQRCode, width, messageText, createTime);
        }
        else
        {
            return PrinterDataCreator4RoughlyEmulation(qrCodeData, emulation, isLogo, isQRCode, messageText, createTime);
        }
    }

    // 指定したEmulationのバイトデータを作成
    private static byte[] PrinterDataCreator4RoughlyEmulation(byte[] qrCodeData, Emulation emulation, bool isLogo, bool isQRCode, string messageText, string createTime)
    {
        // Create command
        ICommandBuilder builder = StarIoExt.CreateCommandBuilder(emulation);

        // One leading feed is added when anything will be printed. With both flags false, the
        // builder returns its commands with nothing appended here.
        if (isLogo || isQRCode)
        {
            builder.AppendUnitFeed(32);
        }

        if (isLogo == true)
        {
            Bitmap logoBitmap = Resources.logo_receipts;

            // The logo is centered with an alignment flag rather than an offset, so this path
            // needs no printer width.
            builder.AppendBitmapWithAlignment(logoBitmap, false, AlignmentPosition.Center);

            builder.AppendUnitFeed(32);
        }

        if (isQRCode == true)
        {
            // Alignment is set to center only around the QR code and then restored to left. The
            // message bitmap later relies on its own centered append.
            builder.AppendAlignment(AlignmentPosition.Center);

            // Uses QR model 2 at error-correction level L with the shared cell size; the
            // StarGraphic path uses the same three settings.
            builder.AppendQrCode(qrCodeData, QrCodeModel.No2, QrCodeLevel.L, mQrCodeCellSize);

            builder.AppendAlignment(AlignmentPosition.Left);

            // わざわざスレッドを切っているのは、
            // BitmapをWPF側で生成しているため、STAスレッドから生成する必要があるため。
            Bitmap bitMap = null;
            // The lambda writes to bitMap, which is captured from the enclosing method. Join below
            // ensures the assignment has finished before the bitmap is appended.
            ThreadStart layoutThreadProc = () => {
                MicroReceiptsLayout textMicroReceiptsLayout = new MicroReceiptsLayout();

                textMicroReceiptsLayout.Message = messageText;
                textMicroReceiptsLayout.Date = createTime;
                textMicroReceiptsLayout.PanelWidth = mPrintMaxWidth;
                textMicroReceiptsLayout.TextFontSize = mTextFontSize;
                // Only EscPosMobile switches the text block to left alignment; other emulations
                // keep the layout's own setting.
                if (emulation == Emulation.EscPosMobile)
                {
                    textMicroReceiptsLayout.TextBlockAlignment = TextAlignment.Left;
                }

                bitMap = textMicroReceiptsLayout.CaptureToBitmap();
            };

            // The calling thread blocks on Join until the layout is captured, so the method stays
            // synchronous despite the extra thread.
            Thread myThread = new Thread(layoutThreadProc);
            // SetApartmentState must be called before Start; calling it on a thread that has
            // already started throws.
            myThread.SetApartmentState(ApartmentState.STA);
            myThread.Start();

            // スレッドが終わるまで待つ
            myThread.Join();

            // The full feed order is: 32 before, logo, 32, QR code, 16, message bitmap, 32.
            builder.AppendUnitFeed(16);

            builder.AppendBitmapWithAlignment(bitMap, false, AlignmentPosition.Center);

            builder.AppendUnitFeed(32);
        }

        return builder.Commands;
    }

    // StarGraphicを使ったバイトデータを作成
    private static byte[] PrinterDataCreator4StarGraphic(byte[] qrCodeData, bool isLogo, bool isQRCode, int width, string messageText, string createTime)
    {
        // Follows the same sequence as the alignment-based builder, but each image is placed at a
        // computed horizontal offset.
        ICommandBuilder builder = StarIoExt.CreateCommandBuilder(Emulation.StarGraphic);

        if (isLogo || isQRCode)
        {
            builder.AppendUnitFeed(32);
        }

        if (isLogo == true)
        {
            Bitmap logoBitmap = Resources.logo_receipts;

            // Centering offset example: with width 576 and a logo 200 wide, the offset is
            // (576-200)/2 = 188. Integer division drops any half unit.
            int logoPosition = (width - logoBitmap.Width) / 2;
            // A logo wider than the given width would produce a negative offset, so the offset is
            // floored at 0 and the logo prints from the left edge.
            if (logoPosition < 0)
            {
                logoPosition = 0;
            }

            // Logo and QR code are placed by absolute offset, so this path issues no alignment
            // commands.
            builder.AppendBitmapWithAbsolutePosition(logoBitmap, false, logoPosition);

            builder.AppendUnitFeed(32);
        }

        if (isQRCode == true)
        {
            // This bitmap is generated only to measure the QR code width for centering. The
            // printer receives the QR code command itself, built from the same data, model, level
            // and cell size.
            Bitmap bitmap = QrCodeBitmapGenerator.GenerateBitmap(qrCodeData, QrCodeModel.No2, QrCodeLevel.L, mQrCodeCellSize);

            // Uses the same centering formula and zero floor as the logo. For example, width 576
            // and a QR bitmap 116 wide give 230.
            int qrCodePosition = (width - bitmap.Width) / 2;

            if (qrCodePosition < 0)
            {
                qrCodePosition = 0;
            }

            builder.AppendQrCodeWithAbsolutePosition(qrCodeData, QrCodeModel.No2, QrCodeLevel.L, mQrCodeCellSize, qrCodePosition);

            // わざわざスレッドを切っているのは、
            // BitmapをWPF側で生成しているため、STAスレッドから生成する必要があるため。
            Bitmap sendBitmap = null;
            // Performs the same STA layout capture as the other builder, without the EscPosMobile
            // alignment switch.
            ThreadStart layoutThreadProc = () => {
                MicroReceiptsLayout textMicroReceiptsLayout = new MicroReceiptsLayout();

                textMicroReceiptsLayout.Message = messageText;
                textMicroReceiptsLayout.Date = createTime;
                textMicroReceiptsLayout.PanelWidth = mPrintMaxWidth;
                textMicroReceiptsLayout.TextFontSize = mTextFontSize;

                sendBitmap = textMicroReceiptsLayout.CaptureToBitmap();
            };

            Thread myThread = new Thread(layoutThreadProc);
            myThread.SetApartmentState(ApartmentState.STA);
            myThread.Start();

            // スレッドが終わるまで待つ
            myThread.Join();

            // Example: with width 576 and a capture 320 wide, the message starts at (576-320)/2 =
            // 128.
            int messagePosition = (width - sendBitmap.Width) / 2;

            builder.AppendUnitFeed(16);

            builder.AppendBitmapWithAbsolutePosition(sendBitmap, false, messagePosition);

            builder.AppendUnitFeed(32);
        }

        return builder.Commands;
    }

    // Http Postをする
    private static UploadOutcome PostHttpRequest(string requestText, string dataText)
    {
        // Returns Success true with StatusCode 200 after any POST that completes without an
        // exception. The response body is read by UploadString but not kept.
        UploadOutcome result = new UploadOutcome(false, new RequestResult());

        try
        {
            // Every upload passes through this check before a WebClient is created.
            bool isNetworkAvailable = NetworkInterface.GetIsNetworkAvailable();
            if (isNetworkAvailable == false)
            {
                throw new Exception("ネットワークが遮断されています。");
            }

            // The same form content-type header is sent with every body this method receives.
            using (WebClient web = new WebClient())
            {
                // ヘッダ設定
                web.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";

                // HTTP POST
                web.UploadString(requestText, dataText);
            }
            result.Success = true;
            // 200 is written as a fixed value on success rather than read from the response.
            result.Result.StatusCode = 200;
        }
        // Exception - Protocol Error
        catch (WebException webExc)
        {
            // Only a protocol error carries an HTTP response. Other WebException statuses leave
            // StatusCode untouched and fill in only the message.
            if (webExc.Status == WebExceptionStatus.ProtocolError)
            {
                HttpWebResponse response = (HttpWebResponse)webExc.Response;
                result.Result.StatusCode = (int)response.StatusCode;
            }
            // The message is filled in for protocol errors too, so callers get both the status
            // code and its text.
            result.Result.ErrorMessage = webExc.Message;
        }
        // Exception - something is wrong
        catch (Exception exc)
        {
            // This includes the offline check, whose message is the one thrown above; Success
            // stays false.
            result.Result.ErrorMessage = exc.Message;
        }

        return result;
    }

    // upload結果をUploadResultBodyへ変換
    private static UploadResultBody Convert2UploadResult(string result)
    {
        // Decoding happens in two stages. The outer JSON holds a "Result" string whose text is
        // itself JSON, and that text is parsed into UploadResultBody.
        UploadResultBody body = new UploadResultBody();

        DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(UploadResponse));
        // Encoding.ASCII replaces each non-ASCII character with '?', so such characters do not
        // survive this conversion.
        using (MemoryStream ms = new MemoryStream(Encoding.ASCII.GetBytes(result)))
        {
            UploadResponse response = (UploadResponse)ser.ReadObject(ms);

            DataContractJsonSerializer innerSer = new DataContractJsonSerializer(typeof(UploadResultBody));
            using (MemoryStream innerMs = new MemoryStream(Encoding.ASCII.GetBytes(response.Result)))
            {
                body = (UploadResultBody)innerSer.ReadObject(innerMs);
            }
        }

        return body;
    }

    #endregion

    #region private sub method

    //--------------------------------------------
    // 目的　：PrinterConfigurationのEmulation変換
    // 　　　：Emulation→int
    // 引数　：enum Emulation
    //--------------------------------------------
    private static int EmulationToInt(Emulation emulation)
    {
        // Standard and any unlisted value return 0.
        switch (emulation)
        {
            // Eth/StarLine
            case Emulation.Standard:
            default:
                return 0;
            // StarPRNT
            case Emulation.StarPRNT:
                return 1;
            // StarPRNTL
            case Emulation.StarPRNTL:
                return 2;
            // StarGraphic
            case Emulation.StarGraphic:
                return 3;
            // EscPos
            case Emulation.EscPos:
                return 4;
            // EscPosMobile
            case Emulation.EscPosMobile:
                return 5;
            // StarDotImpact
            case Emulation.StarDotImpact:
                return 6;
            // IteLine
            case Emulation.ITLine:
                // ITLine shares code 1 with StarPRNT.
                return 1;
        }
    }

    //--------------------------------------------
    // 目的　：PrinterConfigurationのCharacterCode変換
    // 　　　：CharacterCode→int
    // 引数　：enum CharacterCode
    //--------------------------------------------
    private static int CharacterCodeToInt(CharacterCode characterCode)
    {
        // Japanese and any unlisted value return 0.
        switch (characterCode)
        {
            // Japanese
            case CharacterCode.Japanese:
            default:
                return 0;
            // WestEurope
            case CharacterCode.WestEurope:
                return 1;
            // Standard
            case CharacterCode.Standard:
                return 2;
            // Korean
            case CharacterCode.Korean:
                return 3;
            // China
            case CharacterCode.China:
                return 4;
        }
    }

    #endregion

    // LoginResponse IsSerializable
    [DataContract]
    public class LoginResponse
    {
        /// <summary>
        /// Both members are optional, so a reply may carry result, error or neither. Login checks
        /// result first and falls back to error.
        /// </summary>
        ResultBody _result;
        ErrorResultBody _error;

        // result プロパティの宣言
        [DataMember(Name = "result", IsRequired = false)]
        public ResultBody Result
        {
            // result フィールドの値を返す
            get { return _result; }
            // result フィールドに値を代入
            set { _result = value; }
        }

        // error プロパティの宣言
        [DataMember(Name = "error", IsRequired = false)]
        public ErrorResultBody ErrorResult
        {
            // error フィールドの値を返す
            get { return _error; }
            // error フィールドに値を代入
            set { _error = value; }
        }

        // ResultBody
        [DataContract]
        public class ResultBody
        {
            /// <summary>
            /// All four members are required, so if any is missing, deserialization of the whole
            /// reply throws.
            /// </summary>
            string _session;            // セッション値
            string _key;                // API Key
            string _name;               // retailer名
            string _retailerID;         // retailer_id

            // session プロパティの宣言
            [DataMember(Name = "session", IsRequired = true)]
            public string RetailerSession
            {
                // sessionフィールドの値を返す
                get { return _session; }
                // sessionフィールドに値を代入
                set { _session = value; }
            }

            // key プロパティの宣言
            [DataMember(Name = "key", IsRequired = true)]
            public string Key
            {
                // keyフィールドの値を返す
                get { return _key; }
                // keyフィールドに値を代入
                set { _key = value; }
            }

            // name プロパティの宣言
            [DataMember(Name = "name", IsRequired = true)]
            public string RetailerName
            {
                // nameフィールドの値を返す
                get { return _name; }
                // nameフィールドに値を代入
                set { _name = value; }
            }

            // retailerID プロパティの宣言
            [DataMember(Name = "retailer_id", IsRequired = true)]
            public string RetailerID
            {
                // retailer_idフィールドの値を返す
                get { return _retailerID; }
                // retailer_idフィールドに値を代入
                set { _retailerID = value; }
            }
        }

        // ErrorResultBody
        [DataContract]
        public class ErrorResultBody
        {
            /// <summary>
            /// Both members are required. The code arrives as a string, and Login parses it as a
            /// number to pick between authentication failure and Unknown.
            /// </summary>
            string _message;
            string _code;

            // message プロパティの宣言
            [DataMember(Name = "message", IsRequired = true)]
            public string ErrorMessage
            {
                // messageフィールドの値を返す
                get { return _message; }
                // messageフィールドに値を代入
                set { _message = value; }
            }

            // code プロパティの宣言
            [DataMember(Name = "code", IsRequired = true)]
            public string ErrorCode
            {
                // codeフィールドの値を返す
                get { return _code; }
                // codeフィールドに値を代入
                set { _code = value; }
            }
        }
    }

    // ConnectResponse IsSerializable
    [DataContract]
    private class ConnectResponse
    {
        /// <summary>
        /// Result is required, so a reply with no result member makes ReadObject throw and
        /// ConnectDevice report failure.
        /// </summary>
        ResultBody _result;

        // result プロパティの宣言
        [DataMember(Name = "result", IsRequired = true)]
        public ResultBody Result
        {
            // result フィールドの値を返す
            get { return _result; }
            // result フィールドに値を代入
            set { _result = value; }
        }

        // ResultBody
        [DataContract]
        public class ResultBody
        {
            string _name;               // デバイス名
            string _session;            // セッション値

            // name プロパティの宣言
            [DataMember(Name = "name", IsRequired = true)]
            public string DeviceName
            {
                // nameフィールドの値を返す
                get { return _name; }
                // nameフィールドに値を代入
                set { _name = value; }
            }

            // session プロパティの宣言
            [DataMember(Name = "session", IsRequired = true)]
            public string DeviceSession
            {
                // sessionフィールドの値を返す
                get { return _session; }
                // sessionフィールドに値を代入
                set { _session = value; }
            }
        }
    }

    // CreateResponse IsSerializable
    [DataContract]
    public class CreateResponse
    {
        /// <summary>
        /// Has the same shape as ConnectResponse, plus a required device_id member that
        /// CreateDevice copies into DeviceId.
        /// </summary>
        ResultBody _result;

        // result プロパティの宣言
        [DataMember(Name = "result", IsRequired = true)]
        public ResultBody Result
        {
            // result フィールドの値を返す
            get { return _result; }
            // result フィールドに値を代入
            set { _result = value; }
        }

        // ResultBody
        [DataContract]
        public class ResultBody
        {
            string _name;               // デバイス名
            string _dId;                // device Id
            string _session;            // セッション値

            // name プロパティの宣言
            [DataMember(Name = "name", IsRequired = true)]
            public string DeviceName
            {
                // nameフィールドの値を返す
                get { return _name; }
                // nameフィールドに値を代入
                set { _name = value; }
            }

            // device_id プロパティの宣言
            [DataMember(Name = "device_id", IsRequired = true)]
            public string DeviceID
            {
                // device_idフィールドの値を返す
                get { return _dId; }
                // device_idフィールドに値を代入
                set { _dId = value; }
            }

            // session プロパティの宣言
            [DataMember(Name = "session", IsRequired = true)]
            public string DeviceSession
            {
                // sessionフィールドの値を返す
                get { return _session; }
                // sessionフィールドに値を代入
                set { _session = value; }
            }
        }
    }

    // UploadResponse IsSerializable
    [DataContract]
    public class UploadResponse
    {
        /// <summary>
        /// The member name is "Result" with a capital R, unlike the lower-case "result" in the
        /// other replies. Its value is a string holding a second JSON document.
        /// </summary>
        string _result;

        // Result プロパティの宣言
        [DataMember(Name = "Result", IsRequired = true)]
        public string Result
        {
            // Resultフィールドの値を返す
            get { return _result; }
            // Resultフィールドに値を代入
            set { _result = value; }
        }
    }

    // UploadResultBody IsSerializable
    [DataContract]
    public class UploadResultBody
    {
        /// <summary>
        /// The lower-case "result" wraps the Body that describes the uploaded receipt.
        /// </summary>
        Body _result;

        // Result プロパティの宣言
        [DataMember(Name = "result", IsRequired = true)]
        public Body Result
        {
            // Resultフィールドの値を返す
            get { return _result; }
            // Resultフィールドに値を代入
            set { _result = value; }
        }

        [DataContract]
        public class Body
        {
            /// <summary>
            /// Every Body member is required, and each is read as a string, including the upload
            /// date.
            /// </summary>
            string _receiptID;
            string _retailerID;
            string _deviceID;

            string _url;                        // url
            string _uploadedDate;               // アップロード日時

            // ReceiptID プロパティの宣言
            [DataMember(Name = "receipt_id", IsRequired = true)]
            public string ReceiptID
            {
                // ReceiptIDフィールドの値を返す
                get { return _receiptID; }
                // ReceiptIDフィールドに値を代入
                set { _receiptID = value; }
            }

            // RetailerID プロパティの宣言
            [DataMember(Name = "retailer_id", IsRequired = true)]
            public string RetailerID
            {
                // RetailerIDフィールドの値を返す
                get { return _retailerID; }
                // RetailerIDフィールドに値を代入
                set { _retailerID = value; }
            }

            // DeviceID プロパティの宣言
            [DataMember(Name = "device_id", IsRequired = true)]
            public string DeviceID
            {
                // device_idフィールドの値を返す
                get { return _deviceID; }
                // device_idフィールドに値を代入
                set { _deviceID = value; }
            }

            // url プロパティの宣言
            [DataMember(Name = "url", IsRequired = true)]
            public string Url
            {
                // urlフィールドの値を返す
                get { return _url; }
                // urlフィールドに値を代入
                set { _url = value; }
            }

            // UploadedDate プロパティの宣言
            [DataMember(Name = "uploaded", IsRequired = true)]
            public string UploadedDate
            {
                // uploadedフィールドの値を返す
                get { return _uploadedDate; }
                // uploadedフィールドに値を代入
                set { _uploadedDate = value; }
            }
        }
    }

    // UploadBinParameter IsSerializable
    [DataContract]
    private class UploadBinParameter
    {
        /// <summary>
        /// Each part serializes as a nested JSON object named after its property.
        /// </summary>
        PrinterConfigurationClass _printerConfiguration;        // emulation情報
        SourceConfigurationClass _sourceConfiguration;          // base64文字列ファイル
        AllReceiptsConfigurationClass _allReceiptsConfiguration;     // ReceiptsAPIパラメーター

        // PrinterConfiguration プロパティの宣言
        [DataMember]
        public PrinterConfigurationClass PrinterConfiguration
        {
            // PrinterConfigurationフィールドの値を返す
            get { return _printerConfiguration; }
            // PrinterConfigurationフィールドに値を代入
            set { _printerConfiguration = value; }
        }

        // SourceConfiguration プロパティの宣言
        [DataMember]
        public SourceConfigurationClass SourceConfiguration
        {
            // SourceConfigurationフィールドの値を返す
            get { return _sourceConfiguration; }
            // SourceConfigurationフィールドに値を代入
            set { _sourceConfiguration = value; }
        }

        // AllReceiptsConfiguration プロパティの宣言
        [DataMember]
        public AllReceiptsConfigurationClass AllReceiptsConfiguration
        {
            // AllReceiptsConfigurationフィールドの値を返す
            get { return _allReceiptsConfiguration; }
            // AllReceiptsConfigurationフィールドに値を代入
            set { _allReceiptsConfiguration = value; }
        }

        /// <summary>
        /// The constructor creates all three nested objects, so UploadBinary can set their
        /// properties directly without null checks.
        /// </summary>
        public UploadBinParameter()
        {
            PrinterConfiguration = new PrinterConfigurationClass();
            SourceConfiguration = new SourceConfigurationClass();
            AllReceiptsConfiguration = new AllReceiptsConfigurationClass();
        }

        /// <summary>
        /// Holds the integer codes produced by EmulationToInt and CharacterCodeToInt, plus the
        /// width passed to UploadBinary unchanged.
        /// </summary>
        [DataContract]
        public class PrinterConfigurationClass
        {
            int _emulation;                 // 0=>標準(Ethernet/Line), 1=>StarPRNT, 2=>StarPRNTL, 3=>StarGraphic, 4=>Esc/Pos, 5=>Esc/Pos Mobile, 6=>StarDotImpact
            int _characterCode;             // 0=>日本語(Shift-JIS), 1=>Westおよび北欧, 2=>標準, 3=>韓国語, 4=>中国語
            int _width;                     // 印字幅

            // Emulation プロパティの宣言
            [DataMember]
            public int Emulation
            {
                // Emulationフィールドの値を返す
                get { return _emulation; }
                // Emulationフィールドに値を代入
                set { _emulation = value; }
            }
            // CharacterCode プロパティの宣言
            [DataMember]
            public int CharacterCode
            {
                // CharacterCodeフィールドの値を返す
                get { return _characterCode; }
                // CharacterCodeフィールドに値を代入
                set { _characterCode = value; }
            }

            // Width プロパティの宣言
            [DataMember]
            public int Width
            {
                // Widthフィールドの値を返す
                get { return _width; }
                // Widthフィールドに値を代入
                set { _width = value; }
            }
        }

        /// <summary>
        /// Carries the concatenated ID file name and the base64 layout bytes built in UploadBinary.
        /// </summary>
        [DataContract]
        public class SourceConfigurationClass
        {
            string _fileName;               // 保存ファイル名
            string _base64String;           // Base64文字列

            // FileName プロパティの宣言
            [DataMember]
            public string FileName
            {
                // FileNameフィールドの値を返す
                get { return _fileName; }
                // FileNameフィールドに値を代入
                set { _fileName = value; }
            }

            // Base64String プロパティの宣言
            [DataMember]
            public string Base64String
            {
                // Base64Stringフィールドの値を返す
                get { return _base64String; }
                // Base64Stringフィールドに値を代入
                set { _base64String = value; }
            }
        }

        /// <summary>
        /// The serialized member names are the property names Key, Session, RetailerID and
        /// DeviceID, not the field names.
        /// </summary>
        [DataContract]
        public class AllReceiptsConfigurationClass
        {
            private string _retailerKey;                   // api_key
            private string _retailerSession;                 // session
            private string _retailerID;                 // retailer_id
            private string _deviceID;                   // device_id

            // RetailerKey プロパティの宣言
            [DataMember]
            public string Key
            {
                // Keyフィールドの値を返す
                get { return _retailerKey; }
                // Keyフィールドに値を代入
                set { _retailerKey = value; }
            }

            // RetailerSession プロパティの宣言
            [DataMember]
            public string Session
            {
                // Sessionフィールドの値を返す
                get { return _retailerSession; }
                // Sessionフィールドに値を代入
                set { _retailerSession = value; }
            }

            // RetailerID プロパティの宣言
            [DataMember]
            public string RetailerID
            {
                // RetailerIDフィールドの値を返す
                get { return _retailerID; }
                // RetailerIDフィールドに値を代入
                set { _retailerID = value; }
            }

            // DeviceID プロパティの宣言
            [DataMember]
            public string DeviceID
            {
                // DeviceIDフィールドの値を返す
                get { return _deviceID; }
                // DeviceIDフィールドに値を代入
                set { _deviceID = value; }
            }
        }
    }
}
