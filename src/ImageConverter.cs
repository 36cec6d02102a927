/*
 * Converts System.Drawing bitmaps into frozen WPF bitmap sources, dithers a bitmap for printing
 * and saves a bitmap as a PNG file in the application's base directory. ToBitmapSource encodes the
 * image to an in-memory PNG and hands that stream to CreateBitmapSource. Dither runs the source
 * through DitheredBitmap and rebuilds a Bitmap from its colour grid with ToBitmap.
 */
using System.Linq;

internal static class ImageConverter
{
    /// <summary>
    /// bitmapSourceを作る
    /// </summary>
    /// <param name="source">画像ファイル</param>
    /// <returns>bitmapSource</returns>
    public static System.Windows.Media.Imaging.BitmapSource ToBitmapSource(System.Drawing.Bitmap source)
    {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
            source.Save( stream, System.Drawing.Imaging.ImageFormat.Png );
            // Rewind after Save so the decoder reads the PNG from its first byte.
            stream.Seek( 0, System.IO.SeekOrigin.Begin );
            return CreateBitmapSource( stream );
        }
    }

    /// <summary>
    /// bitmapSourceを作る
    /// </summary>
    /// <param name="stream">画像パス</param>
    /// <returns>bitmapSource</returns>
    private static System.Windows.Media.Imaging.BitmapSource CreateBitmapSource(System.IO.Stream stream)
    {
        // OnLoad caching reads every pixel before the using block in ToBitmapSource disposes the
        // stream, and Single throws unless the decoded image has exactly one frame.
        System.Windows.Media.Imaging.WriteableBitmap wBitmap =
            new System.Windows.Media.Imaging.WriteableBitmap(
                System.Windows.Media.Imaging.BitmapDecoder.Create( stream,
                    System.Windows.Media.Imaging.BitmapCreateOptions.PreservePixelFormat,
                    System.Windows.Media.Imaging.BitmapCacheOption.OnLoad ).Frames.Single() );
        // Freezing makes the bitmap read-only, so it can be shared across threads.
        wBitmap.Freeze();

        return wBitmap;
    }

    /// <summary>
    /// 印字用の画像に変換
    /// </summary>
    /// <param name="source">画像ファイル</param>
    /// <returns>変換後画像</returns>
    public static System.Drawing.Bitmap Dither(System.Drawing.Bitmap source)
    {
        DitheredBitmap converter =
            new DitheredBitmap( source, true, source.Width, false,
                MivaDex.StarIOExtension.BitmapConverterRotation.Normal );

        // The returned bitmap's size comes from the dimensions of converter.Pixels, not directly
        // from source.
        return ToBitmap( converter.Pixels );
    }

    /// <summary>
    /// bitmap形式で保存
    /// </summary>
    /// <param name="source">bitmapファイル</param>
    /// <returns>パス</returns>
    public static string SaveTemporaryPng(System.Drawing.Bitmap source)
    {
        // システムの日付を取得
        System.DateTime nowDateTime = System.DateTime.Now;
        // The name is the current local time down to the second, with "hh" giving a 12-hour clock.
        string savePath = GetAbsolutePath(nowDateTime.ToString( "yyyy-MM-dd-hh-mm-ss" ) + ".png");
        source.Save( savePath, System.Drawing.Imaging.ImageFormat.Png );

        return savePath;
    }

    private static string GetAbsolutePath(string filename)
    {
        return System.AppDomain.CurrentDomain.BaseDirectory + filename;
    }

    /// <summary>
    /// Color配列をBitmap形式に変換
    /// </summary>
    /// <param name="image">変換したいColor配列</param>
    /// <returns>変換後のBitMap</returns>
    private static System.Drawing.Bitmap ToBitmap(System.Drawing.Color[,] image)
    {
        // The first array dimension is taken as width and the second as height, so image[x, y] is
        // column x, row y.
        System.Drawing.Bitmap result = new System.Drawing.Bitmap( image.GetLength( 0 ), image.GetLength( 1 ) );

        for (int ySize = 0; ySize < result.Height; ySize++)
        {
            for (int xSize = 0; xSize < result.Width; xSize++)
            {
                result.SetPixel( xSize, ySize, image[xSize, ySize] );
            }
        }

        return result;
    }
}
