namespace MivaDex.TaldaVio.Properties
{
    /// <summary>
    /// The library's own images.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// The logo printed at the top of a receipt.
        /// </summary>
        internal static System.Drawing.Bitmap logo_receipts
        {
            get { return new System.Drawing.Bitmap( typeof( Resources ).Assembly.GetManifestResourceStream( "logo_receipts.png" ) ); }
        }
    }
}
