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

                string retailerKey = SettingsStore.DeviceName;
                string deviceSession = SettingsStore.UserName;
                string retailerId = SettingsStore.StoreId;
                string deviceId = SettingsStore.ServerHost;
                string timestamp = DateTime.UtcNow.ToString("ddd, dd MMM yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + " GMT";

                Thread thread = new Thread(delegate()
                {
                    OnUploadedDataResultEvent(CloudRequests.UploadBinary(data, emulation, characterCode, width, retailerKey, deviceSession, retailerId, deviceId, timestamp).Result);
                });

                thread.Start();

                return CloudRequests.BuildSignature(retailerId, deviceId, timestamp);
            }

            public static byte[] UploadBitmap(Bitmap bitmap)
            {
                Configuration.Load();

                string retailerKey = SettingsStore.DeviceName;
                string deviceSession = SettingsStore.UserName;
                string retailerId = SettingsStore.StoreId;
                string deviceId = SettingsStore.ServerHost;

                string timestamp = DateTime.UtcNow.ToString("ddd, dd MMM yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + " GMT";

                Bitmap bitmapCopy = new Bitmap(bitmap);

                var thread = new Thread(delegate()
                {
                    OnUploadedBitmapResultEvent(CloudRequests.UploadImage(bitmapCopy, retailerKey, deviceSession, retailerId, deviceId, timestamp).Result);
                    bitmapCopy.Dispose();
                });

                thread.Start();

                return CloudRequests.BuildSignature(retailerId, deviceId, timestamp);
            }

            public static void UpdateStatus(string status)
            {
                Configuration.Load();

                string retailerId = SettingsStore.StoreId;
                string deviceId = SettingsStore.ServerHost;
                
                var thread = new Thread(delegate()
                {
                    OnUpdatedStatusResultEvent(CloudRequests.UploadText(status, retailerId, deviceId).Result);
                });

                thread.Start();
            }

            public static byte[] GenerateAllReceipts(byte[] url, Emulation emulation, Boolean info, Boolean qrCode)
            {
                Configuration.Load();
                string retailerName = SettingsStore.TerminalId;
                return CloudRequests.BuildReceiptCommands(url, emulation, info, qrCode, 0, retailerName);
            }

            public static byte[] GenerateAllReceipts(byte[] url, Emulation emulation, Boolean info, Boolean qrCode, int width)
            {
                Configuration.Load();
                string retailerName = SettingsStore.TerminalId;
                return CloudRequests.BuildReceiptCommands(url, emulation, info, qrCode, width, retailerName);
            }
        }
    }
}
