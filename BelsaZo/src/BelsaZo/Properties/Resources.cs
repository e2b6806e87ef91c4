/*
 * Exposes the ribbon icons as bitmaps read from the PNG files embedded in this assembly.
 */
using System.Drawing;

namespace BelsaZo.Properties
{
    /// <summary>
    /// The ribbon's images, embedded as BelsaZo.Resources.&lt;name&gt;.png.
    /// </summary>
    internal class Resources
    {
        internal static Bitmap ralbetecportalicon32x32 => GetBitmap("ralbetecportalicon32x32");
        internal static Bitmap menu_launch_32x32 => GetBitmap("menu_launch_32x32");
        internal static Bitmap menu_register32x32 => GetBitmap("menu_register32x32");
        internal static Bitmap menu_online32x32 => GetBitmap("menu_online32x32");
        internal static Bitmap composeADD256 => GetBitmap("composeADD256");
        internal static Bitmap composemen_Manage_32x32 => GetBitmap("composemen_Manage_32x32");

        private static Bitmap GetBitmap(string name)
        {
            // Each access builds a new Bitmap from a fresh stream. The resource name must match
            // exactly. When no resource matches, GetManifestResourceStream returns null and the
            // Bitmap constructor throws.
            return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("BelsaZo.Resources." + name + ".png"));
        }
    }
}
