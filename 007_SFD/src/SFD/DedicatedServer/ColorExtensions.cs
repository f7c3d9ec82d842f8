namespace SFD.DedicatedServer
{
    /// <summary>
    /// Game colours in the dedicated server's WinForms lists
    /// </summary>
    public static class ColorExtensions
    {
        public static System.Drawing.Color ToWinDrawColor(this Microsoft.Xna.Framework.Color color)
        {
            // FromArgb takes alpha first, so the XNA channels are reordered here.
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
