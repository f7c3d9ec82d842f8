/*
 * A Menu whose constructor accepts only GameBrowserMenuItem entries and hands them unchanged to
 * the base Menu.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Lidgren.Network;

namespace SFD.MenuControls
{    
    public class GameBrowserMenu : Menu
    {
        public GameBrowserMenu(Vector2 localPosition, int width, int height, Panel parentPanel, params GameBrowserMenuItem[] items)
            : base(localPosition, width, height, parentPanel, items)
        {
        }
    }
}
