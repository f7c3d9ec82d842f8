/*
 * Adds a checked flag to a menu item, set and cleared by Check and Uncheck, which MenuCheckable
 * calls so that only one of its items holds the flag at a time. When the item is checked, it draws
 * its normal content first and then fills its whole area with gray on top.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SFD.MenuControls
{
    //  ##  ##  #####     ##   ##  ######   ######   ######          ######   ####### 
    //  ##  ##  ##  ##    ###  ##    ##       ##       ##  ##         ##  ##   ##   # 
    //  ##  ##  ##  ##    #### ##    ##       ##       ##  ##         ##  ##   ## #   
    //  ######  #####     ## ####    ##       ##       ##  ##         #####    ####   
    //  ##  ##  ##  ##    ##  ###    ##       ##       ##  ##         ## ##    ## #   
    //  ##  ##  ##  ##    ##   ##    ##       ##       ##  ##   ##    ##  ##   ##   # 
    //  ##  ##  #####     ##   ##    ##      ######   ######    ## ## ##  ##  ####### 
    //  
    //  #####     ##      ##    ##   #####   ######   ######  ####### 
    //  ##  ##   ####     ###   ##  ##   ##  ##  ##   ##  ##   ##   # 
    //  ##  ##  ##  ##    ####  ##  ##         ##      ##      ## #   
    //  #####   ##  ##    ## ## ##  ##         ##      ##      ####   
    //  ##      ##  ##    ##  ####  ##         ##      ##      ## #   
    //  ##      ####  ## ##   ###  ##   ##  ##  ##  ##  ##  ##  ##   # 
    //  ##       ####   ##    ##    #####     ####     ####   ####### 
    /// <summary>
    /// Represents a single member of MenuCheckable.
    /// </summary>
    public class MenuCheckableItem : MenuItem
    {
        #region Class members & properties

        /// <summary>
        /// Gets whether or not this instance is checked.
        /// </summary>
        public bool Checked;
        #endregion
        #region Class methods

        /// <summary>
        /// Checks this instance of the item.
        /// </summary>
        public void Check()
        {
            // Setting the flag does nothing else; the gray fill only shows up on the next Draw.
            this.Checked = true;
        }
        /// <summary>
        /// Unchecks this instance of the item.
        /// </summary>
        public void Uncheck()
        {
            this.Checked = false;
        }

        /// <summary>
        /// Draws this instance of MenuCheckableItem.
        /// </summary>
        public override void Draw(SpriteBatch batch, float elapsed)
        {
            // The base content is drawn first, so the gray fill covers it rather than sitting
            // behind it.
            base.Draw(batch, elapsed);
            if (this.Checked)
            {
                batch.Draw(Constants.WhitePixel, this.Area, Color.Gray);
            }
        }
        #endregion
        protected MenuCheckable parentMenu;
    }
}
