using System;
using System.Threading;
using System.Drawing;

using MivaDex.StarIOExtension;

namespace MivaDex
{
    namespace TaldaVio
    {
        public static class SMCSAllReceipts
        {
            public static event EventHandler<RequestResult> UpdatedStatusResultEvent;
            public static event EventHandler<RequestResult> UploadedBitmapResultEvent;
            public static event EventHandler<RequestResult> UploadedDataResultEvent;

            private static void OnUpdatedStatusResultEvent(RequestResult e)
            {
                var handler = UpdatedStatusResultEvent;

                if (handler != null)
                {
                    handler(null, e);
                }
            }

            private static void OnUploadedBitmapResultEvent(RequestResult e)
            {
                var handler = UploadedBitmapResultEvent;

                if (handler != null)
                {
                    handler(null, e);
                }
            }

            private static void OnUploadedDataResultEvent(RequestResult e)
            {
                var handler = UploadedDataResultEvent;

                if (handler != null)
                {
                    handler(null, e);
                }
            }

            public static byte[] UploadData(byte[] data, Emulation emulation, CharacterCode characterCode, int width)
            {
                Configuration.Load();

                string serverUrl = SettingsStore.DeviceName;
                string serverPath = SettingsStore.UserName;
                string resultUrl = SettingsStore.StoreId;
                string accessToken = SettingsStore.ServerHost;
                string timestamp = DateTime.UtcNow.ToString("ddd, dd MMM yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + " GMT";

                Thread thread = new Thread(delegate()
                {
                    OnUploadedDataResultEvent(CloudRequests.UploadBinary(data, emulation, characterCode, width, serverUrl, serverPath, resultUrl, accessToken, timestamp).Result);
                });

                thread.Start();

                return CloudRequests.BuildSignature(resultUrl, accessToken, timestamp);
            }

            public static byte[] UploadBitmap(Bitmap bitmap)
            {
                Configuration.Load();

                string serverUrl = SettingsStore.DeviceName;
                string serverPath = SettingsStore.UserName;
                string resultUrl = SettingsStore.StoreId;
                string accessToken = SettingsStore.ServerHost;

                string timestamp = DateTime.UtcNow.ToString("ddd, dd MMM yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + " GMT";

                Bitmap bitmapCopy = new Bitmap(bitmap);

                var thread = new Thread(delegate()
                {
                    OnUploadedBitmapResultEvent(CloudRequests.UploadImage(bitmapCopy, serverUrl, serverPath, resultUrl, accessToken, timestamp).Result);
                    bitmapCopy.Dispose();
                });

                thread.Start();

                return CloudRequests.BuildSignature(resultUrl, accessToken, timestamp);
            }

            public static void UpdateStatus(string status)
            {
                Configuration.Load();

                string serverUrl = SettingsStore.StoreId;
                string serverPath = SettingsStore.ServerHost;
                
                var thread = new Thread(delegate()
                {
                    OnUpdatedStatusResultEvent(CloudRequests.UploadText(status, serverUrl, serverPath).Result);
                });

                thread.Start();
            }

            public static byte[] GenerateAllReceipts(byte[] url, Emulation emulation, Boolean info, Boolean qrCode)
            {
                Configuration.Load();
                string terminalId = SettingsStore.TerminalId;
                return CloudRequests.BuildReceiptCommands(url, emulation, info, qrCode, 0, terminalId);
            }

            public static byte[] GenerateAllReceipts(byte[] url, Emulation emulation, Boolean info, Boolean qrCode, int width)
            {
                Configuration.Load();
                string terminalId = SettingsStore.TerminalId;
                return CloudRequests.BuildReceiptCommands(url, emulation, info, qrCode, width, terminalId);
            }
        }
    }
}
