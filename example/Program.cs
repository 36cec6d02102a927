// A host program's part: choose the registration file, upload a receipt's data and image,
// report a print status and write the printer commands for the top of the receipt.
// Usage: Example.exe REGISTRATION_FILE RECEIPT_DATA_FILE IMAGE_FILE [COMMANDS_FILE]
using System;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using MivaDex.StarIOExtension;
using MivaDex.TaldaVio;

internal static class Program
{
    [STAThread]
    private static int Main(string[] args)
    {
        // WPF, and with it the registration view and the text under the QR code, runs on Windows only.
        bool isWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;

        if (!SMCloudServices.SetRegistrationConfigFilePath(args[0]))
        {
            Console.WriteLine("Not a usable registration file: " + args[0]);
            return 1;
        }
        bool isRegistered = SMCloudServices.IsRegistered();
        Console.WriteLine("Registered: " + isRegistered);
        if (!isRegistered && isWindows)
        {
            ShowRegistrationView();
        }

        CountdownEvent pending = new CountdownEvent(3);
        SMCSAllReceipts.UploadedDataResultEvent += (sender, e) => Report("Receipt data", e, pending);
        SMCSAllReceipts.UploadedBitmapResultEvent += (sender, e) => Report("Receipt image", e, pending);
        SMCSAllReceipts.UpdatedStatusResultEvent += (sender, e) => Report("Print status", e, pending);

        byte[] dataSignature = SMCSAllReceipts.UploadData(File.ReadAllBytes(args[1]), Emulation.StarPRNT, CharacterCode.Standard, 576);
        byte[] bitmapSignature = SMCSAllReceipts.UploadBitmap(new Bitmap(args[2]));
        SMCSAllReceipts.UpdateStatus("printed");
        pending.Wait(TimeSpan.FromSeconds(60));

        byte[] commands = SMCSAllReceipts.GenerateAllReceipts(Encoding.UTF8.GetBytes("https://www.cloud.example/"), Emulation.StarPRNT, true, isWindows, 576);
        File.WriteAllBytes(args.Length > 3 ? args[3] : "receipt-top.bin", commands);

        Console.WriteLine("Data signature: " + Encoding.UTF8.GetString(dataSignature));
        Console.WriteLine("Image signature: " + Encoding.UTF8.GetString(bitmapSignature));
        Console.WriteLine("Printer commands: " + commands.Length + " bytes");
        return 0;
    }

    // Kept apart so that Mono, which has no WPF, never compiles a call to the view.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void ShowRegistrationView()
    {
        SMCloudServices.ShowRegistrationView();
    }

    private static void Report(string upload, RequestResult result, CountdownEvent pending)
    {
        Console.WriteLine(upload + ": " + result.StatusCode + " " + result.ErrorMessage);
        pending.Signal();
    }
}
