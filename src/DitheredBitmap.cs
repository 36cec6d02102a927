/// <summary>
/// Turns a bitmap into a grid of colours sized for a print width and, when asked, reduces it to
/// pure black and white by error diffusion. The constructor copies and rotates the input, scales it
/// to the print width, and copies every pixel into Pixels. It then sets Width and Height, and only
/// after that runs ApplyDither, which needs those sizes. ApplyDither walks the rows in alternating
/// directions: it reads GetBrightness of each original colour, overwrites Pixels with black or
/// white, and pushes leftover error into a shared int buffer. IsDark is the read side callers use
/// to decide whether a dot is printed.
/// </summary>
internal class DitheredBitmap
{
    /// <summary>
    /// Indexed [x, y] and larger than the image by 7 in each direction; the padding cells keep the
    /// default Color, whose alpha is 0, so IsDark reports them as not dark.
    /// </summary>
    public System.Drawing.Color[,] Pixels { get; private set; }
    public int Height { get; private set; }
    public int Width { get; private set; }

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="image">画像</param>
    /// <param name="isHalftone">ディザ化するか否か</param>
    /// <param name="printWidth">印字幅</param>
    /// <param name="isWidthFit">指定された印字幅に画像の横幅を合わせるか否か</param>
    /// <param name="rotationAngle">回転角</param>
    public DitheredBitmap(System.Drawing.Bitmap image, bool isHalftone, int printWidth,
            bool isWidthFit, MivaDex.StarIOExtension.BitmapConverterRotation rotationAngle)
    {
        // Working on a copy keeps RotateFlip from changing the caller's bitmap, and rotating
        // before scaling means printWidth applies to the rotated width.
        System.Drawing.Bitmap speicalizedImage = new System.Drawing.Bitmap( image );
        speicalizedImage.RotateFlip( ToRotateFlipType( rotationAngle ) );

        // A zero or negative print width means keeping the rotated image's own width.
        if (printWidth <= 0)
        {
            printWidth = speicalizedImage.Width;
        }

        int newImageHeight = speicalizedImage.Height;

        // Only the height depends on isWidthFit, because the width is always resized to
        // printWidth: a 400x300 image with printWidth 576 becomes 576x300 when this is false,
        // while the rate of 1.44 gives 576x432 when it is true.
        if (isWidthFit)
        {
            double rate = (double) printWidth / speicalizedImage.Width;
            // The cast truncates, so a very wide, short image can reach 0 here, and Resize then
            // throws when creating the bitmap.
            newImageHeight = (int) (newImageHeight * rate);
        }

        System.Drawing.Bitmap resizedImage = Resize( speicalizedImage, printWidth, newImageHeight );
        speicalizedImage.Dispose();
        speicalizedImage = resizedImage;

        this.Pixels = ToColorArray( speicalizedImage );
        speicalizedImage.Dispose();
        // ApplyDither bounds its loops by these two properties, so they must be assigned before
        // the call below.
        this.Height = newImageHeight;
        this.Width = printWidth;

        if (isHalftone)
        {
            ApplyDither();
        }
    }

    /// <summary>
    /// RotationAngleからRotateFlipTypeに変換
    /// </summary>
    /// <param name="rotationAngle">回転角</param>
    /// <returns>変換値</returns>
    private System.Drawing.RotateFlipType ToRotateFlipType(MivaDex.StarIOExtension.BitmapConverterRotation rotationAngle)
    {
        // Any value not matched below falls back to no rotation.
        System.Drawing.RotateFlipType result = System.Drawing.RotateFlipType.RotateNoneFlipNone;

        switch (rotationAngle)
        {
            case MivaDex.StarIOExtension.BitmapConverterRotation.Normal:
            {
                result = System.Drawing.RotateFlipType.RotateNoneFlipNone;
                break;
            }
            case MivaDex.StarIOExtension.BitmapConverterRotation.Right90:
            {
                // GDI+ rotates clockwise, so a right turn maps to 90 and a left turn to 270.
                result = System.Drawing.RotateFlipType.Rotate90FlipNone;
                break;
            }
            case MivaDex.StarIOExtension.BitmapConverterRotation.Left90:
            {
                result = System.Drawing.RotateFlipType.Rotate270FlipNone;
                break;
            }
            case MivaDex.StarIOExtension.BitmapConverterRotation.Rotate180:
            {
                result = System.Drawing.RotateFlipType.Rotate180FlipNone;
                break;
            }
            default:
                break;
        }

        return result;
    }

    /// <summary>
    /// リサイズ
    /// </summary>
    /// <param name="image">リサイズしたい画像</param>
    /// <param name="newWidth">変更後の横幅</param>
    /// <param name="newHeight">変更後の高さ</param>
    /// <returns>リサイズ後の画像</returns>
    public static System.Drawing.Bitmap Resize(System.Drawing.Bitmap image, int newWidth, int newHeight)
    {
        // The caller owns the returned bitmap and must dispose it, as the constructor does.
        System.Drawing.Bitmap result = new System.Drawing.Bitmap( newWidth, newHeight );
        System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage( result );

        // 画像の拡大を行うときに行う補間の種類
        // Bicubicは補間値が帰る可能性があるので使わない
        graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;

        // Drawing into the full target rectangle scales each axis independently, so the aspect
        // ratio is not kept.
        graphics.DrawImage( image, 0, 0, result.Width, result.Height );
        graphics.Dispose();

        return result;
    }

    /// <summary>
    /// 画像をColor配列に変換
    /// </summary>
    /// <param name="image">画像</param>
    private System.Drawing.Color[,] ToColorArray(System.Drawing.Bitmap image)
    {
        System.Drawing.Color[,] result = new System.Drawing.Color[image.Width + 7, image.Height + 7];

        for (int ySize = 0; ySize < image.Height; ySize++)
        {
            for (int xSize = 0; xSize < image.Width; xSize++)
            {
                // GetPixel is called once per pixel, so the time taken grows with width times
                // height.
                result[xSize, ySize] = image.GetPixel( xSize, ySize );
            }
        }

        return result;
    }

    /// <summary>
    /// 印字判定
    /// </summary>
    /// <param name="x">X座標</param>
    /// <param name="y">Y座標</param>
    /// <returns></returns>
    public bool IsDark(int x, int y)
    {
        System.Drawing.Color temp = this.Pixels[x, y];

        // Fully transparent pixels are never printed, whatever their RGB values.
        if (temp.A == 0)
        {
            return false;
        }

        // The integer average is compared against 127: (100, 120, 140) averages 120 and is dark,
        // while (127, 127, 127) is not. After dithering every pixel is pure black or white, so
        // this simply reads back the dither result.
        return (temp.R + temp.G + temp.B) / 3 < 127;
    }

    /// <summary>
    /// ディザ化
    /// </summary>
    private void ApplyDither()
    {
        // One accumulator per pixel starts at zero and carries undistributed darkness forward; the
        // helpers change it in place and return the same array.
        int[,] rawPixelData = new int[this.Width, this.Height];

        for (int ySize = 0; ySize < this.Height; ySize++)
        {
            // Even rows run left to right and odd rows right to left, so the spread error does not
            // drift in one direction.
            if ((ySize & 1) == 0)
            {
                rawPixelData = DitherLeftToRight( rawPixelData, ySize );
            }
            else
            {
                rawPixelData = DitherRightToLeft( rawPixelData, ySize );
            }
        }
    }

    /// <summary>
    /// 左→右へディザ化を行う
    /// </summary>
    /// <param name="pixelData">ピクセルデータ</param>
    /// <param name="y">Y座標</param>
    /// <returns></returns>
    private int[,] DitherLeftToRight(int[,] pixelData, int y)
    {
        for (int xSize = 0; xSize < this.Width; xSize++)
        {
            // Darkness is 255 minus brightness plus the error carried from neighbours already
            // visited. It never goes negative, because GetBrightness stays within 0..255 and 255
            // is subtracted only once the value has reached it.
            pixelData[xSize, y] += (255 - GetBrightness( xSize, y ));

            if (pixelData[xSize, y] >= 255)
            {
                this.Pixels[xSize, y] = System.Drawing.Color.Black;
                pixelData[xSize, y] -= 255;
            }
            else
            {
                this.Pixels[xSize, y] = System.Drawing.Color.White;
            }

            // The remaining error is split in sixteenths: 7 to the next pixel in the row, 5 below,
            // 3 below-behind and 1 below-ahead. Integer division drops the remainder, so a
            // residual of 200 gives quotient 12 and hands on 84, 60, 36 and 12, losing 8.
            int quotient = pixelData[xSize, y] / 16;

            if (xSize < this.Width - 1)
            {
                pixelData[xSize + 1, y] += quotient * 7;
            }

            // The last row passes nothing downward, and the edge checks keep every write within
            // Width and Height.
            if (y < this.Height - 1)
            {
                pixelData[xSize, y + 1] += quotient * 5;

                if (xSize > 0)
                {
                    pixelData[xSize - 1, y + 1] += quotient * 3;
                }

                if (xSize < this.Width - 1)
                {
                    pixelData[xSize + 1, y + 1] += quotient;
                }
            }
        }

        return pixelData;
    }

    /// <summary>
    /// 右→左へディザ化を行う
    /// </summary>
    /// <param name="pixelData">ピクセルデータ</param>
    /// <param name="y">Y座標</param>
    /// <returns></returns>
    private int[,] DitherRightToLeft(int[,] pixelData, int y)
    {
        // This mirrors DitherLeftToRight: the 7/16 share goes to x - 1, the pixel visited next,
        // and the two diagonal shares swap sides.
        for (int xSize = this.Width - 1; xSize >= 0; xSize--)
        {
            pixelData[xSize, y] += (255 - GetBrightness( xSize, y ));

            if (pixelData[xSize, y] >= 255)
            {
                this.Pixels[xSize, y] = System.Drawing.Color.Black;
                pixelData[xSize, y] -= 255;
            }
            else
            {
                this.Pixels[xSize, y] = System.Drawing.Color.White;
            }

            int quotient = pixelData[xSize, y] / 16;

            if (xSize > 0)
            {
                pixelData[xSize - 1, y] += quotient * 7;
            }

            if (y < this.Height - 1)
            {
                pixelData[xSize, y + 1] += quotient * 5;

                if (xSize < this.Width - 1)
                {
                    pixelData[xSize + 1, y + 1] += quotient * 3;
                }

                if (xSize > 0)
                {
                    pixelData[xSize - 1, y + 1] += quotient;
                }
            }
        }
        return pixelData;
    }

    /// <summary>
    /// ディザ化用にRGB要素を8bitに調整
    /// </summary>
    /// <param name="x">X座標</param>
    /// <param name="y">Y座標</param>
    /// <returns></returns>
    private int GetBrightness(int x, int y)
    {
        System.Drawing.Color temp = this.Pixels[x, y];

        // Transparent pixels count as full white, which adds no darkness.
        if (temp.A == 0)
        {
            return 255;
        }

        float spaceCoefficient = 1.5f;

        // The average is scaled by 1.5 and clamped to 255, which lightens the output: an average
        // of 100 becomes 150, and any average of 170 or more becomes 255, adding no darkness of
        // its own.
        int Y = (int) ((float) ((temp.R + temp.G + temp.B) / 3.0) * spaceCoefficient);

        if (Y <= 255)
        {
            return Y;
        }
        else
        {
            return 255;
        }
    }
}
