namespace zenteVia
{
    /// <summary>
    /// Images of the login window, read from the assembly's embedded resources. The compass icon
    /// is a blank placeholder image until the real art is supplied.
    /// </summary>
    internal static class Resource1
    {
        internal static System.Drawing.Bitmap ds_compass
        {
            get
            {
                using (var stream = typeof(Resource1).Assembly.GetManifestResourceStream("zenteVia.Resources.ds_compass.png"))
                {
                    if (stream == null)
                        return null;
                    // GDI+ needs the stream for the bitmap's whole life, so a copy is returned.
                    using (var image = new System.Drawing.Bitmap(stream))
                        return new System.Drawing.Bitmap(image);
                }
            }
        }
    }
}
