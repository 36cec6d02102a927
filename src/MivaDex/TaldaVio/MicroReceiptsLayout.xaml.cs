using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;

namespace MivaDex.TaldaVio
{
    internal partial class MicroReceiptsLayout : Window
    {
        #region Constructors

        public MicroReceiptsLayout()
        {
            InitializeComponent();
        }

        #endregion

        #region Method

        /// <summary>
        /// Renders the panel at 96 DPI, so one layout unit becomes one pixel. The fractional part
        /// of the size is dropped, so a panel 300.7 units wide gives a 300-pixel bitmap.
        /// </summary>
        public System.Drawing.Bitmap CaptureToBitmap()
        {
            // The popup is opened and closed because it can't be correctly rendered when it's closed
            this.PanelPopup.IsOpen = true;

            // Create a render target with the size of the panel
            RenderTargetBitmap newRenderTarget = new RenderTargetBitmap((int)(this.MicroReceiptsPanel.ActualWidth), (int)(this.MicroReceiptsPanel.ActualHeight), 96, 96, PixelFormats.Pbgra32);

            // Render the panel to the memory
            newRenderTarget.Render(this.MicroReceiptsPanel);

            // Encode the rendered target as a bitmap into memory
            MemoryStream ms = new MemoryStream();
            // Encoded as BMP so that System.Drawing.Bitmap can read the stream. The stream is not
            // disposed because a GDI+ bitmap built from a stream needs that stream for its whole
            // lifetime.
            BmpBitmapEncoder enc = new BmpBitmapEncoder();
            enc.Frames.Add(BitmapFrame.Create(newRenderTarget));
            enc.Save(ms);

            // Close the popup
            this.PanelPopup.IsOpen = false;

            // Return Bitmap for printing
            return (new System.Drawing.Bitmap(ms));
        }

        #endregion

        #region Property

        public string Message
        {
            set { this.MessageTextBlock.Text = value; }
        }

        public string Date
        {
            set { this.CurrentDateTextBlock.Text = value; }
        }

        /// <summary>
        /// The same alignment goes to both text blocks so the message and the date always line up.
        /// </summary>
        public TextAlignment TextBlockAlignment
        {
            set
            {
                this.MessageTextBlock.TextAlignment = value;
                this.CurrentDateTextBlock.TextAlignment = value;
            }
        }

        public int PanelWidth
        {
            set { this.MicroReceiptsPanel.Width = value; }
        }

        public int TextFontSize
        {
            set
            {
                this.MessageTextBlock.FontSize = value;
                this.CurrentDateTextBlock.FontSize = value;
            }
        }

        #endregion
    }
}
