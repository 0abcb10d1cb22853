/*
 * Each property read builds a new Bitmap from the embedded stream named "AldeRex.Resources." plus
 * the file name, so every access gives a fresh image.
 */
using System.Drawing;

namespace AldeRex.Properties
{
    /// <summary>
    /// The ribbon's icons, embedded from the Resources folder.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap ValdeFen2 { get { return loadBitmap("ValdeFen2.png"); } }

        internal static Bitmap ValdeFenSmall2 { get { return loadBitmap("ValdeFenSmall2.png"); } }

        private static Bitmap loadBitmap(string name)
        {
            return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("AldeRex.Resources." + name));
        }
    }
}
