// Stand-in for Star's printer-command library, written from TaldaVio's calls only.
// Every emulation gets the same plain ESC/POS command set: feed by dots (ESC J), alignment (ESC a),
// absolute horizontal position (ESC $) and raster images (GS v 0) of a bitmap's dark pixels.
// QR codes are drawn by the QRCoder package and printed as raster images.
using System;
using System.Collections.Generic;
using System.Drawing;
using QRCoder;

namespace MivaDex.StarIOExtension
{
    public enum Emulation { Standard, StarPRNT, StarPRNTL, StarGraphic, EscPos, EscPosMobile, StarDotImpact, ITLine }

    public enum CharacterCode { Japanese, WestEurope, Standard, Korean, China }

    public enum BitmapConverterRotation { Normal, Right90, Left90, Rotate180 }

    public enum AlignmentPosition { Left, Center }

    public enum QrCodeModel { No2 }

    public enum QrCodeLevel { L }

    public interface ICommandBuilder
    {
        byte[] Commands { get; }
        void AppendUnitFeed(int height);
        void AppendAlignment(AlignmentPosition position);
        void AppendBitmapWithAlignment(Bitmap image, bool diffusion, AlignmentPosition position);
        void AppendBitmapWithAbsolutePosition(Bitmap image, bool diffusion, int position);
        void AppendQrCode(byte[] data, QrCodeModel model, QrCodeLevel level, int cell);
        void AppendQrCodeWithAbsolutePosition(byte[] data, QrCodeModel model, QrCodeLevel level, int cell, int position);
    }

    public static class StarIoExt
    {
        public static ICommandBuilder CreateCommandBuilder(Emulation emulation)
        {
            return new EscPosCommandBuilder();
        }
    }

    public static class QrCodeBitmapGenerator
    {
        public static Bitmap GenerateBitmap(byte[] data, QrCodeModel model, QrCodeLevel level, int cellSize)
        {
            QRCodeGenerator.ECCLevel eccLevel = (QRCodeGenerator.ECCLevel)Enum.Parse(typeof(QRCodeGenerator.ECCLevel), level.ToString());
            using (QRCodeGenerator generator = new QRCodeGenerator())
            using (QRCode code = new QRCode(generator.CreateQrCode(data, eccLevel)))
            {
                return code.GetGraphic(cellSize);
            }
        }
    }

    internal class EscPosCommandBuilder : ICommandBuilder
    {
        private readonly List<byte> commands = new List<byte>();

        public byte[] Commands
        {
            get { return commands.ToArray(); }
        }

        public void AppendUnitFeed(int height)
        {
            for (; height > 0; height -= 255)
            {
                commands.AddRange(new byte[] { 0x1b, 0x4a, (byte)Math.Min(height, 255) });
            }
        }

        public void AppendAlignment(AlignmentPosition position)
        {
            commands.AddRange(new byte[] { 0x1b, 0x61, (byte)(position == AlignmentPosition.Center ? 1 : 0) });
        }

        public void AppendBitmapWithAlignment(Bitmap image, bool diffusion, AlignmentPosition position)
        {
            AppendAlignment(position);
            AppendRaster(image);
        }

        public void AppendBitmapWithAbsolutePosition(Bitmap image, bool diffusion, int position)
        {
            commands.AddRange(new byte[] { 0x1b, 0x24, (byte)(position & 0xff), (byte)(position >> 8) });
            AppendRaster(image);
        }

        public void AppendQrCode(byte[] data, QrCodeModel model, QrCodeLevel level, int cell)
        {
            AppendRaster(QrCodeBitmapGenerator.GenerateBitmap(data, model, level, cell));
        }

        public void AppendQrCodeWithAbsolutePosition(byte[] data, QrCodeModel model, QrCodeLevel level, int cell, int position)
        {
            AppendBitmapWithAbsolutePosition(QrCodeBitmapGenerator.GenerateBitmap(data, model, level, cell), false, position);
        }

        // GS v 0: one bit a dot, eight dots a byte, most significant bit on the left; a dot prints when it is dark.
        private void AppendRaster(Bitmap image)
        {
            int rowBytes = (image.Width + 7) / 8;
            commands.AddRange(new byte[] { 0x1d, 0x76, 0x30, 0x00,
                (byte)(rowBytes & 0xff), (byte)(rowBytes >> 8), (byte)(image.Height & 0xff), (byte)(image.Height >> 8) });
            for (int y = 0; y < image.Height; y++)
            {
                byte[] row = new byte[rowBytes];
                for (int x = 0; x < image.Width; x++)
                {
                    Color color = image.GetPixel(x, y);
                    if (color.A >= 128 && color.R + color.G + color.B < 384)
                    {
                        row[x / 8] |= (byte)(0x80 >> (x % 8));
                    }
                }
                commands.AddRange(row);
            }
        }
    }
}
