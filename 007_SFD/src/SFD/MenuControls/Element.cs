using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace SFD.MenuControls
{
    /// <summary>
    /// Represents a base graphical element that can be interacted with
    /// </summary>
    public class Element
    {
        /// <summary>
        /// Called whenever this element gains input focus
        /// </summary>
        public delegate void GotFocusEvent();        
        /// <summary>
        /// Called whenever this element loses input focus
        /// </summary>
        public delegate void LostFocusEvent();

        /// <summary>
        /// The position on the current panel
        /// </summary>
        public Vector2 LocalPosition
        {
            get;
            set;
        }
        /// <summary>
        /// The absolute position of the element
        /// </summary>
        public Vector2 Position
        {
            get
            {
                if (this.ParentPanel != null)
                {
                    // This depends on ParentPanel.Position, which is only set once the panel's
                    // Initialize or UpdatePosition has run.
                    return this.ParentPanel.Position + LocalPosition;
                }
                else
                {
                    return LocalPosition;
                }
            }
        }

        public int Width { get; protected set; }
        public int Height { get; protected set; }
        public int BorderMargin { get; set; }
        public bool ShowBorder;
        public Panel ParentPanel;

        /// <summary>
        /// The auto-focus down-id (down on controller/keyboard)
        /// </summary>
        public int NeighborDownId = -1;
        /// <summary>
        /// The auto-focus left-id (left on controller/keyboard)
        /// </summary>
        public int NeighborLeftId = -1;
        /// <summary>
        /// The auto-focus up-id (up on controller/keyboard)
        /// </summary>
        public int NeighborUpId = -1;
        /// <summary>
        /// The auto-focus right-id (right on controller/keyboard)
        /// </summary>
        public int NeighborRightId = -1;

        public virtual Rectangle Area 
        {
            get
            {
                return new Rectangle((int)this.Position.X, (int)this.Position.Y, this.Width, this.Height);
            }
        }
        public virtual Rectangle BorderArea
        {
            get
            {
                // The margin is added on every side. For example, Area (10, 10, 100, 20) with
                // BorderMargin 2 gives (8, 8, 104, 24).
                return new Rectangle(this.Area.X - this.BorderMargin, this.Area.Y - this.BorderMargin, this.Area.Width + this.BorderMargin * 2, this.Area.Height + this.BorderMargin * 2);
            }
        }

        protected Focus m_focus;
        public Focus Focus
        {
            get
            {
                return m_focus;
            }
        }

        public event GotFocusEvent GotFocus;
        public event LostFocusEvent LostFocus;

        /// <summary>
        /// Creates a new panel element
        /// </summary>
        /// <param name="localPosition">The position relative to the panel</param>
        /// <param name="width">The width of this element</param>
        /// <param name="height">The height of this element</param>
        /// <param name="parentPanel">The element's parent panel reference</param>
        public Element(Vector2 localPosition, int width, int height, Panel parentPanel)
        {
            this.LocalPosition = localPosition;
            this.Width = width;
            this.Height = height;
            this.ParentPanel = parentPanel;

            this.BorderMargin = 0;

            // No GotFocus or LostFocus handlers can be attached yet, so this only sets the
            // starting state and raises no event.
            this.SetFocus(Focus.None);
        }

        public virtual void Initialize()
        { 
        }

        /// <summary>
        /// If clicked with the mouse then mouseSelection is an absolute rectangle
        /// around the cursor as it's currently displayed on the user-screen.
        /// </summary>
        /// <param name="mouseSelection">An absolute rectangle around the cursor.</param>
        public virtual void MouseDown(Rectangle mouseSelection)
        {
        }
        public virtual void MouseMove(Rectangle currentSelection, Rectangle previousSelection) 
        {
        }
        public virtual void MouseScroll(Rectangle mouseSelection, int scrollValue)
        {
        }
        public virtual void MouseClick(Rectangle mouseSelection)
        {
        }
        /// <summary>
        /// The base element ignores every key. Subclasses override this to react to navigation or
        /// confirm keys.
        /// </summary>
        public virtual void KeyPress(Keys key)
        {
            switch (key)
            {
                case Keys.Enter:
                    break;
                case Keys.Escape:
                    break;
                case Keys.Left:
                    break;
                case Keys.Up:
                    break;
                case Keys.Right:
                    break;
                case Keys.Down:
                    break;
            }
        }

        public virtual void Draw(SpriteBatch batch, float elapsed)
        {
            if (ShowBorder)
            {
                Color color = Constants.COLORS.MENU_BLUE;
                // Selected and HardFocus both draw a white frame. Only an unfocused element uses
                // the menu blue.
                switch (this.Focus)
                {
                    case Focus.None:
                        color = Constants.COLORS.MENU_BLUE;
                        break;
                    case Focus.Selected:
                        color = new Color(255, 255, 255, 255);
                        break;
                    case Focus.HardFocus:
                        color = new Color(255, 255, 255, 255);
                        break;
                }

                Rectangle rect = this.BorderArea;
                // The frame straddles BorderArea. For BorderArea (0, 0, 10, 10), the coloured fill
                // is (-1, -1, 12, 12) and the black fill is (1, 1, 8, 8), leaving a 2-pixel frame.
                // The black fill covers the interior, so subclasses must draw their content after
                // calling base.Draw.
                rect.Inflate(1, 1);

                batch.Draw(Constants.WhitePixel, rect, color);
                rect.Inflate(-2, -2);
                batch.Draw(Constants.WhitePixel, rect, new Color(0, 0, 0, 255));
            }
        }

        public virtual void Dispose()
        {
        }

        public void SetFocus(Focus focus)
        {
            // Events fire only on None to Selected (GotFocus) and Selected to None (LostFocus).
            // Changes to or from HardFocus, and setting the same state again, raise nothing.
            if (this.Focus == Focus.None && focus == Focus.Selected)
            {
                if (GotFocus != null)
                {
                    GotFocus();
                }
            }
            else if (this.Focus == Focus.Selected && focus == Focus.None)
            {
                if (LostFocus != null)
                {
                    LostFocus();
                }
            }

            this.m_focus = focus;
        }
    }
}
