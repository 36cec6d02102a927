using System.Drawing;
using System.Linq;
using System.Text;
using MivaDex.StarIOExtension;
using MivaDex.TaldaVio;
using MivaDex.TaldaVio.Properties;
using Xunit;

public class PrinterCommandsTests
{
    private static readonly byte[] Url = Encoding.ASCII.GetBytes("https://www.cloud.example/r/1");

    // GS v 0 header of the logo's raster image
    private static byte[] LogoRaster()
    {
        Bitmap logo = Resources.logo_receipts;
        int rowBytes = (logo.Width + 7) / 8;
        return new byte[] { 0x1d, 0x76, 0x30, 0, (byte)rowBytes, (byte)(rowBytes >> 8), (byte)logo.Height, (byte)(logo.Height >> 8) };
    }

    private static int IndexOf(byte[] commands, byte[] part)
    {
        for (int i = 0; i + part.Length <= commands.Length; i++)
        {
            if (commands.Skip(i).Take(part.Length).SequenceEqual(part))
            {
                return i;
            }
        }
        return -1;
    }

    [Theory]
    [InlineData(Emulation.StarGraphic)]
    [InlineData(Emulation.EscPos)]
    public void LogoIsPrintedOnlyWhenAskedFor(Emulation emulation)
    {
        byte[] withLogo = SMCSAllReceipts.GenerateAllReceipts(Url, emulation, true, false);
        byte[] withoutLogo = SMCSAllReceipts.GenerateAllReceipts(Url, emulation, false, false);

        Assert.True(IndexOf(withLogo, LogoRaster()) > 0);
        Assert.Empty(withoutLogo);
    }

    [Fact]
    public void LogoIsCenteredOnTheStarGraphicWidth()
    {
        int width = Resources.logo_receipts.Width + 160;
        byte[] wide = SMCSAllReceipts.GenerateAllReceipts(Url, Emulation.StarGraphic, true, false, width);
        byte[] narrow = SMCSAllReceipts.GenerateAllReceipts(Url, Emulation.StarGraphic, true, false, 10);

        Assert.True(IndexOf(wide, new byte[] { 0x1b, 0x24, 80, 0 }.Concat(LogoRaster()).ToArray()) > 0);
        Assert.True(IndexOf(narrow, new byte[] { 0x1b, 0x24, 0, 0 }.Concat(LogoRaster()).ToArray()) > 0);
    }
}
