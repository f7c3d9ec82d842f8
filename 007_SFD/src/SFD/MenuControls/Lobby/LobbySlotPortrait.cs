/*
 * A slot cell that draws a client-owned Player as a preview figure. The player starts with a null
 * profile applied and an idle animation. It is drawn only once GetProfile returns a profile, and
 * it is disposed together with the cell.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SFD.MenuControls
{
    /// <summary>
    /// The portrait cell of a slot: the player in the slot drawn with its profile
    /// </summary>
    public class LobbySlotPortrait : LobbySlot
    {
        public Player PlayerPreview { get; private set; }

        public LobbySlotPortrait(Vector2 localPosition, int width, Panel parentPanel)
            : base(localPosition, width, parentPanel)
        {
            this.PlayerPreview = new Player(GameSFD.Handle, null, null, GameOwnerEnum.Client);
            this.PlayerPreview.ApplyProfile(null, true);
            this.PlayerPreview.SetAnimation(Animation.Idle, PlayerAction.Idle);
        }

        public override void Draw(SpriteBatch spriteBatch, float elapsed)
        {
            base.Draw(spriteBatch, elapsed);
            if (this.PlayerPreview.GetProfile() != null)
            {
                Rectangle area = this.Area;
                // Placed at the cell's horizontal centre, 6 pixels above its bottom, tinted gray
                // when enabled and dark gray when disabled.
                this.PlayerPreview.DrawOnScreen(spriteBatch, new Vector2(area.Center.X, area.Bottom - 6), 0, 2, this.Enabled ? Color.Gray : Color.DarkGray);
            }
        }

        public override void Dispose()
        {
            if (this.PlayerPreview != null)
            {
                this.PlayerPreview.Dispose();
                this.PlayerPreview = null;
            }
            base.Dispose();
        }
    }
}
