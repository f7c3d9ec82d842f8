namespace SFD
{
    public partial class GameSFD
    {
        /// <summary>
        /// Gets whether the dedicated server shows the game as a preview
        /// </summary>
        public bool DSPreviewVisible { get; private set; } = true;

        /// <summary>
        /// Shows or hides the dedicated server's preview of the game
        /// </summary>
        public void DSTogglePreview(bool show)
        {
            this.DSPreviewVisible = show;
            new DSInfoNotification.PreviewToggled(show).Notify();
        }
    }
}
