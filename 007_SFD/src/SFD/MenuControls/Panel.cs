/*
 * A screen-centered container owns a list of Elements, tracks which one is selected, and can hold
 * one sub-panel on top of itself. While a sub-panel is open, update, mouse and key calls go to it
 * instead of to the members, so input reaches only the topmost panel. Initialize must run before
 * drawing or SetHeading, because it creates the heading label, centers the panel and selects
 * member 0. Dispose tears down the sub-panel, every member and the references to the parent and
 * game.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace SFD.MenuControls
{
    /// <summary>
    /// Represents a graphical panel containing a number of elements
    /// </summary>
    public class Panel
    {
        private string heading = "";
        
        private Label lblHeading;
        /// <summary>
        /// Indexes in this list are the ids used by SelectMember, GetMember and the elements'
        /// Neighbor*Id fields.
        /// </summary>
        protected List<Element> members;
        protected int selectedMemberId;
        /// <summary>
        /// Only one sub-panel is referenced at a time.
        /// </summary>
        protected Panel subPanel;

        public Panel ParentPanel;

        public Vector2 Position { get; protected set; }
        public int Width { get; protected set; }
        public int Height { get; protected set; }
        public Rectangle Area { get { return new Rectangle((int)Position.X, (int)Position.Y, Width, Height); } }
        public Element SelectedMember
        {
            get
            {
                // This returns null only after Dispose has cleared the list; otherwise it indexes
                // selectedMemberId directly.
                if (members == null)
                {
                    return null;
                }
                return members[selectedMemberId];
            }
        }
        public bool ShowBorder = true;
        public bool HasSubPanelOpen { get { return subPanel != null; } }
        public GameSFD Game { get; protected set; }

        /// <summary>
        /// An empty heading takes no space and hides the heading lines in Draw; any other heading
        /// reserves 32 pixels.
        /// </summary>
        private int headingHeight { get { return (heading == "") ? 0 : 32; } }
        private bool showHeading { get { return headingHeight != 0; } }

        /// <summary>
        /// Creates a new panel element
        /// </summary>
        /// <param name="heading">The heading text of this panel</param>
        /// <param name="width">The panel width</param>
        /// <param name="height">The panel height</param>
        public Panel(string heading, int width, int height)
        {
            this.Width = width;
            this.Height = height;
            this.heading = heading;
            this.members = new List<Element>();
        }

        /// <summary>
        /// Creates a new panel element without heading
        /// </summary>
        /// <param name="width">The panel width</param>
        /// <param name="height">The panel height</param>
        public Panel(int width, int height)
            : this("", width, height)
        {
        }

        public virtual void Initialize(Panel parentPanel, GameSFD game)
        {
            this.ParentPanel = parentPanel;
            this.Game = game;

            this.lblHeading = new Label(heading.ToUpper());
            this.lblHeading.Width = this.Width;
            this.lblHeading.TextAlign = Align.Center;

            // The panel's position is set before the members initialize, so they already see the
            // final panel Position, which each element adds to its local offset.
            UpdatePosition();

            foreach (Element current in members)
            {
                current.Initialize();
            }
            // Selecting member 0 gives the first member Selected focus and raises its GotFocus; on
            // a panel with no members the call does nothing.
            this.SelectMember(0);
        }

        public Element GetMember(int memberID)
        {
            // Any id out of range, including the -1 default of the neighbor fields, returns null.
            if(memberID > -1 && memberID < this.members.Count)
            {
                return this.members[memberID];
            }
            return null;
        }

        public virtual void Update(float elapsed)
        {
            if (subPanel != null)
            {
                subPanel.Update(elapsed);
            }
        }

        public virtual void UpdatePosition()
        {
            // The panel is centered with integer halves, so odd sizes round down: a 481-wide panel
            // on a 1280-wide screen gets x = 640 - 240 = 400.
            Position = new Vector2((GameSFD.WIDTH / 2) - (Width / 2), (GameSFD.HEIGHT / 2) - (Height / 2));
            if (subPanel != null)
            {
                subPanel.UpdatePosition();
            }
        }

        public virtual void SelectMember(int id)
        {
            // The switch happens only for an id in range that either differs from the current one
            // or belongs to a member with no focus. Selecting a member that is already Selected
            // does nothing, so focus events fire only on real changes.
            if (id >= 0 && id < members.Count && (selectedMemberId != id || SelectedMember.Focus == Focus.None))
            {
                SelectedMember.SetFocus(Focus.None);
                selectedMemberId = id;                
                SelectedMember.SetFocus(Focus.Selected);
            }
        }

        public virtual void MouseMove(Rectangle currentSelection, Rectangle previousSelection)
        {
            if (subPanel != null)
            {
                subPanel.MouseMove(currentSelection, previousSelection);
            }
            else
            {
                // Every member under the cursor is selected in turn, so where areas overlap, the
                // last one in the list ends up selected.
                for(int i = 0; i < members.Count; i++)
                {
                    if (currentSelection.Intersects(members[i].Area))
                    {
                        SelectMember(i);
                        members[i].MouseMove(currentSelection, previousSelection);
                    }
                }
            }
        }

        public virtual void MouseScroll(Rectangle mouseSelection, int scrollValue)
        {
            if (subPanel != null)
            {
                subPanel.MouseScroll(mouseSelection, scrollValue);
            } 
            else
            {
                for (int i = 0; i < members.Count; i++)
                {
                    // Scroll goes to every member wherever the cursor is; each element decides
                    // whether the scroll applies to it.
                    members[i].MouseScroll(mouseSelection, scrollValue);
                }
            }
        }

        public virtual void MouseDown(Rectangle mouseSelection)
        {
            if (subPanel != null)
            {
                subPanel.MouseDown(mouseSelection);
            }
            else
            {
                for (int i = 0; i < members.Count; i++)
                {
                    if (mouseSelection.Intersects(members[i].Area))
                    {
                        members[i].MouseDown(mouseSelection);
                    }
                }
            }
        }

        public virtual void MouseClick(Rectangle mouseSelection)
        {
            if (subPanel != null)
            {
                subPanel.MouseClick(mouseSelection);
            }
            else
            {
                for (int i = 0; i < members.Count; i++)
                {
                    if (mouseSelection.Intersects(members[i].Area))
                    {
                        SelectMember(i);
                        members[i].MouseClick(mouseSelection);
                        // Unlike MouseMove and MouseDown, only the first member hit receives the
                        // click.
                        break;
                    }                    
                }
            }
        }

        public virtual void KeyPress(Keys key)
        {
            if (subPanel != null)
            {
                subPanel.KeyPress(key);
            }
            else
            {
                // Keys go only to the selected member.
                this.SelectedMember.KeyPress(key);
            }
        }

        public void OpenSubPanel(Panel subPanel)
        {
            // The sub-panel is initialized with this panel as its parent and shares its game
            // reference; from then on all input goes to it.
            this.subPanel = subPanel;
            this.subPanel.Initialize(this, this.Game);
        }

        public void CloseSubPanel()
        {
            if (subPanel != null)
            {
                // The sub-panel is disposed before the reference is dropped, and afterwards input
                // returns to this panel's members.
                subPanel.Dispose();
            }
            subPanel = null;
        }

        public virtual void Draw(SpriteBatch batch, float elapsed)
        {
            // Three nested rectangles form a frame reaching 10 pixels outside the area: a 2-pixel
            // black outer edge, a 2-pixel blue band, then black fill from 6 pixels outside inward.
            if (this.ShowBorder)
            {
                Rectangle rect = this.Area;
                rect.Inflate(10, 10);
                batch.Draw(Constants.WhitePixel, rect, new Color(0, 0, 0, 255));
                rect.Inflate(-2, -2);
                batch.Draw(Constants.WhitePixel, rect, Constants.COLORS.MENU_BLUE);
                rect.Inflate(-2, -2);
                batch.Draw(Constants.WhitePixel, rect, new Color(0, 0, 0, 255));
            }
            if (this.showHeading)
            {
                // Two 2-pixel lines run on each side of the heading, at y offsets 11 and 15. Each
                // line runs from the panel edge to 4 pixels short of the centered text.
                batch.Draw(Constants.WhitePixel, new Rectangle((int)this.Position.X, (int)this.Position.Y + 14 - 3, this.Width / 2 - lblHeading.GetTextLength() / 2 - 4, 2), new Color(255, 255, 255, 255));
                batch.Draw(Constants.WhitePixel, new Rectangle((int)this.Position.X, (int)this.Position.Y + 14 + 1, this.Width / 2 - lblHeading.GetTextLength() / 2 - 4, 2), new Color(255, 255, 255, 255));
                batch.Draw(Constants.WhitePixel, new Rectangle((int)this.Position.X + this.Width / 2 + lblHeading.GetTextLength() / 2 + 4, (int)this.Position.Y + 14 - 3, this.Width / 2 - lblHeading.GetTextLength() / 2 - 4, 2), new Color(255, 255, 255, 255));
                batch.Draw(Constants.WhitePixel, new Rectangle((int)this.Position.X + this.Width / 2 + lblHeading.GetTextLength() / 2 + 4, (int)this.Position.Y + 14 + 1, this.Width / 2 - lblHeading.GetTextLength() / 2 - 4, 2), new Color(255, 255, 255, 255));

                lblHeading.Draw(batch, elapsed, new Vector2(Position.X + Width / 2, Position.Y));                
            }

            for (int i = 0; i < members.Count; i++)
            {
                // The selected member is drawn last so it lies above the other members, and the
                // sub-panel is drawn after all of them so it covers them.
                if (i != selectedMemberId)
                {
                    members[i].Draw(batch, elapsed);
                }
            }
            if (members.Count > 0)
            {
                members[selectedMemberId].Draw(batch, elapsed);
            }
            
            if (subPanel != null)
            {
                subPanel.Draw(batch, elapsed);
            }
        }

        public void SetHeading(string heading)
        { 
            // Initialize must run first because it creates this label; the private heading string
            // that showHeading reads is not changed here.
            this.lblHeading.SetText(heading);
        }

        public virtual void Dispose()
        {            
            if (subPanel != null)
            {
                subPanel.Dispose();
                subPanel = null;
            }

            this.ParentPanel = null;
            this.Game = null;

            // Each member is disposed and then the list is dropped, so SelectedMember returns null
            // afterwards.
            for (int i = 0; i < members.Count; i++)
            {
                members[i].Dispose();
            }

            this.members = null;

            // A full garbage collection is forced right after the panel releases its references.
            GC.Collect();
        }
    }
}
