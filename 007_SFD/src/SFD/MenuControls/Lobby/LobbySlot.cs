/*
 * Base for one cell of a lobby row: a bordered element HEIGHT pixels tall with an int Value and an
 * Enabled flag. Enter or a mouse click calls the virtual Choose, which is empty here, but only
 * when the cell is enabled. Arrow keys move selection to the neighbour IDs through the parent
 * panel whatever the Enabled state. Subclasses call OpenDropdown to open a sub-panel of buttons.
 * Picking a button closes the sub-panel and passes the button's index to ChooseValue, which raises
 * LobbySlotValueChanged only when the value changes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace SFD.MenuControls
{
    /// <summary>
    /// Represents one cell of a lobby or scoreboard row
    /// </summary>
    public class LobbySlot : Element
    {
        public const int HEIGHT = 50;

        /// <summary>
        /// A custom object tag (the slot index)
        /// </summary>
        public object Tag { get; set; }
        public int Value { get; protected set; }
        public bool Enabled { get; protected set; }

        public event LobbySlotValueChanged LobbySlotValueChanged;

        public LobbySlot(Vector2 localPosition, int width, Panel parentPanel)
            : base(localPosition, width, HEIGHT, parentPanel)
        {
            this.ShowBorder = true;
            this.Enabled = true;
        }

        public virtual void Enable()
        {
            this.Enabled = true;
        }

        public virtual void Disable()
        {
            this.Enabled = false;
        }

        /// <summary>
        /// Sets the value chosen by the user and tells the listeners
        /// </summary>
        protected void ChooseValue(int value)
        {
            // Choosing the current value again raises no event. Subclass SetValue methods write
            // Value directly and raise no event either.
            if (this.Value != value)
            {
                this.Value = value;
                if (LobbySlotValueChanged != null)
                {
                    LobbySlotValueChanged(this, value);
                }
            }
        }

        /// <summary>
        /// Opens a dropdown below the slot, the menu items choose the value by their index
        /// </summary>
        protected void OpenDropdown(params string[] names)
        {
            // Each button's Tag is its index. For example, names (Closed, Open, CPU) mean picking
            // CPU gives value 2.
            MenuItemButton[] items = new MenuItemButton[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                items[i] = new MenuItemButton(names[i], new ControlEvents.ChooseEvent(this.dropdownChoose));
                items[i].Tag = i;
            }
            this.ParentPanel.OpenSubPanel(new LobbySlotDropdownPanel(this, items));
        }

        private void dropdownChoose(object sender)
        {
            // The sub-panel is closed before the value is applied, so listeners run with the
            // dropdown already gone.
            this.ParentPanel.CloseSubPanel();
            this.ChooseValue((int)((MenuItem)sender).Tag);
        }

        protected virtual void Choose()
        {
        }

        public override void MouseClick(Rectangle mouseSelection)
        {
            if (this.Enabled)
            {
                this.Choose();
            }
        }

        public override void KeyPress(Keys key)
        {
            switch (key)
            {
                case Keys.Enter:
                    if (this.Enabled)
                    {
                        this.Choose();
                    }
                    break;
                case Keys.Left:
                    this.ParentPanel.SelectMember(this.NeighborLeftId);
                    break;
                case Keys.Up:
                    this.ParentPanel.SelectMember(this.NeighborUpId);
                    break;
                case Keys.Right:
                    this.ParentPanel.SelectMember(this.NeighborRightId);
                    break;
                case Keys.Down:
                    this.ParentPanel.SelectMember(this.NeighborDownId);
                    break;
            }
        }

        public override void Draw(SpriteBatch spriteBatch, float elapsed)
        {
            base.Draw(spriteBatch, elapsed);
        }

        public override void Dispose()
        {
            // Drops every handler so this cell keeps no listeners referenced after disposal.
            LobbySlotValueChanged = null;
            base.Dispose();
        }
    }
}
