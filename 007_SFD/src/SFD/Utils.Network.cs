using System.Windows.Forms;

namespace SFD
{
    public static partial class Utils
    {
        /// <summary>
        /// Hides the dedicated server's preview while the game window is minimized; returns true if it is hidden
        /// </summary>
        public static bool CheckHideDSPreview()
        {
            GameSFD game = GameSFD.Handle;
            if (game == null || !game.DSPreviewVisible)
            {
                return false;
            }
            // Control.FromHandle gives null when the window is not a WinForms control. The preview
            // is then left as it is and false is returned.
            Form form = Control.FromHandle(game.Window.Handle) as Form;
            if (form != null && form.WindowState == FormWindowState.Minimized)
            {
                game.DSTogglePreview(false);
                return true;
            }
            return false;
        }
    }
}
