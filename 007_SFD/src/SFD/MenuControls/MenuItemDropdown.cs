/*
 * A menu row that shows a name on the left and one string from a fixed list on the right. Choosing
 * the row opens a DropdownPanel with one MenuItemDropdownButton per string. Each button reports
 * its index back to the owning dropdown. Highlighting a button raises SelectedChangedEvent through
 * SelectDropdownItem. Choosing a button calls SetValue, which updates the value label, closes the
 * sub panel and raises the value events. MenuItemProfile reuses the same list, also holds a Color,
 * and after any key press moves selection to a color picker member of the parent panel.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SFD.Input;
using SFD.MenuControls;

namespace SFD.MenuControls
{
    public class MenuItemDropdown : MenuItem
    {
        /// <summary>
        /// Index into values. With -1, Value returns an empty string. The default 0 shows the first
        /// string.
        /// </summary>
        public int ValueId { get; protected set; }
        private readonly string[] values;

        /// <summary>
        /// lblValue is created only in Initialize, so SetValue and ShowTempText must be called
        /// after Initialize has run.
        /// </summary>
        protected Label lblName, lblValue;

        public string Value
        {
            get
            {
                if (ValueId == -1)
                    return "";
                return this.values[ValueId];
            }
        }

        /// <summary>
        /// ValueChangedEvent fires only when SetValue receives a different index.
        /// ValueSelectedEvent fires on every SetValue call in this class, even when the same index
        /// is chosen again.
        /// </summary>
        public event MenuItemValueChangedEvent ValueChangedEvent;
        public event MenuItemValueChangedEvent ValueSelectedEvent;
        public event MenuItemValueIndexChangedEvent SelectedChangedEvent;
        public event MenuItemClosedEvent MenuItemClosedEvent;

        /// <summary>
        /// When false, both labels are drawn gray instead of white. Nothing else changes, and the
        /// row can still be chosen.
        /// </summary>
        public bool EnabledStyle = true;
        
        public MenuItemDropdown(string name, params string[] values)
        {
            this.values = values;
            this.ChooseEvent += new ControlEvents.ChooseEvent(dropDown);

            this.lblName = new Label(name);
        }

        public override void Initialize(Menu parentMenu)
        {
            base.Initialize(parentMenu);

            this.lblName.Width = parentMenu.Width / 2;

            // This reads values[ValueId], so a SetStartValue call made before Initialize decides
            // which string first appears. The two half-width labels split the menu width between
            // name and value.
            this.lblValue = new Label(this.values[this.ValueId]);
            this.lblValue.Width = parentMenu.Width / 2;
            this.lblValue.TextAlign = Align.Right;
            this.lblValue.PushOffsetText = true;
        }

        public override void Select()
        {
            base.Select();
            this.lblName.SetScrollingText(true);
            this.lblValue.SetScrollingText(true);
        }

        public override void Deselect()
        {
            base.Deselect();
            this.lblName.SetScrollingText(false);
            this.lblValue.SetScrollingText(false);
        }

        /// <summary>
        /// Each button gets its index i, so a choice maps straight back to values[i]. HardFocus
        /// keeps this row focused while the dropdown panel is open.
        /// </summary>
        private void dropDown(object sender)
        {
            //The drop down menu stuff
            MenuItem[] items = new MenuItem[this.values.Length];

            for (int i = 0; i < this.values.Length; i++)
                items[i] = new MenuItemDropdownButton(i, this.values[i], this);

            DropdownPanel dropdown = new DropdownPanel(this, items);
            this.ParentMenu.OpenSubPanel(dropdown);
            this.Focus = Focus.HardFocus;
        }

        public virtual void SetStartValue(int id)
        {
            this.ValueId = id;

            // Before Initialize the label does not exist yet. The index is still stored, and
            // Initialize shows the matching string.
            if (this.lblValue != null)
                this.lblValue.SetText(this.Value);
        }

        public virtual void SetValue(int id)
        {
            // Example: with ValueId 2, SetValue(2) raises only ValueSelectedEvent. SetValue(3)
            // raises ValueSelectedEvent and then ValueChangedEvent.
            bool changed = this.ValueId != id;

            this.ValueId = id;
            this.lblValue.SetText(this.Value);
            // The dropdown panel is closed before either event is raised.
            this.ParentMenu.CloseSubPanel();

            this.TriggerValueSelectedEvent();
            if (changed)
            {
                this.TriggerValueChangedEvent();
            }
        }

        /// <summary>
        /// Changes only the shown text. Value and ValueId stay as they are, and the next SetValue
        /// or SetStartValue replaces this text.
        /// </summary>
        public void ShowTempText(string text)
        {
            this.lblValue.SetText(text);
        }

        protected void TriggerValueSelectedEvent()
        {
            if (this.ValueSelectedEvent != null)
                this.ValueSelectedEvent.Invoke(this);
        }

        protected void TriggerValueChangedEvent()
        {
            if (this.ValueChangedEvent != null)
                this.ValueChangedEvent.Invoke(this);
        }

        /// <summary>
        /// Closes the sub panel through the base class, then clears this row's focus and raises
        /// MenuItemClosedEvent.
        /// </summary>
        public void CloseSubPanel()
        {
            base.CloseSubPanel();
            this.Focus = Focus.None;

            if (this.MenuItemClosedEvent != null)
                this.MenuItemClosedEvent.Invoke(this);
        }

        /// <summary>
        /// Called from a button's Select, so subscribers learn which entry is highlighted before
        /// anything is chosen. ValueId is not changed here.
        /// </summary>
        public virtual void SelectDropdownItem(int id)
        {
            if (this.SelectedChangedEvent != null)
                this.SelectedChangedEvent.Invoke(this, id);
        }

        public override void Draw(SpriteBatch batch, float elapsed)
        {
            // While the parent menu has no focus, scrolling is switched off on both labels every
            // frame.
            if (this.ParentMenu != null)
                if (this.ParentMenu.Focus == Focus.None)
                {
                    this.lblName.SetScrollingText(false);
                    this.lblValue.SetScrollingText(false);
                }

            this.lblName.Color = this.EnabledStyle ? Color.White : Color.Gray;
            this.lblValue.Color = this.EnabledStyle ? Color.White : Color.Gray;

            base.Draw(batch, elapsed);
            this.lblName.Draw(batch, elapsed, this.Position);
            // The value label is drawn from the menu's right edge (X plus menu width) and is
            // right-aligned.
            this.lblValue.Draw(batch, elapsed, new Vector2(this.Position.X + this.ParentMenu.Width, this.Position.Y));            
        }
    }

    /// <summary>
    /// One entry in the dropdown panel. It keeps its index in the list and the dropdown it reports
    /// to.
    /// </summary>
    public class MenuItemDropdownButton : MenuItem
    {
        private readonly int id;
        private readonly MenuItemDropdown parentItem;
        private Label lblName;

        public MenuItemDropdownButton(int id, string name, MenuItemDropdown parentItem)
        {
            this.id = id;
            this.parentItem = parentItem;
            this.lblName = new Label(name);
            this.ChooseEvent += new ControlEvents.ChooseEvent(choose);
        }

        public override void Initialize(Menu parentMenu)
        {
            base.Initialize(parentMenu);

            // The label is right-aligned, 12 pixels narrower than the panel's menu, and Draw
            // places it from the menu's right edge.
            this.lblName.Width = parentMenu.Width - 12;
            this.lblName.TextAlign = Align.Right;
            this.lblName.PushOffsetText = true;
        }
        
        private void choose(object sender)
        {
            // The parent is deselected first so its labels stop scrolling. SetValue then stores
            // the index and closes this panel.
            this.parentItem.Deselect();
            this.parentItem.SetValue(this.id);
        }

        public override void Select()
        {
            base.Select();
            this.lblName.SetScrollingText(true);

            // Reports the highlighted index to the parent without changing its value.
            this.parentItem.SelectDropdownItem(this.id);

        }

        public override void Deselect()
        {
            base.Deselect();
            this.lblName.SetScrollingText(false);
        }

        public override void Draw(SpriteBatch batch, float elapsed)
        {
            if (this.ParentMenu != null)
                if (this.ParentMenu.Focus == Focus.None)
                {
                    this.lblName.SetScrollingText(false);
                }

            base.Draw(batch, elapsed);
            this.lblName.Draw(batch, elapsed, new Vector2(this.Position.X + this.ParentMenu.Width, this.Position.Y));
   
        }
    }

    /// <summary>
    /// A dropdown that also stores a Color and the member id of a color picker in the parent panel.
    /// SetColor stores the color.
    /// </summary>
    public class MenuItemProfile : MenuItemDropdown
    {
        public int m_colorPickerID = -1;

        public MenuItemProfile(string name, int colorPickerID, params string[] values)
            : base(name, values)
        {
            m_colorPickerID = colorPickerID;
        }

        public Color Color
        {
            get;
            set;
        }
        public override void SetValue(int id)
        {
            // Negative ids are ignored, so the label, the open panel and the events are left
            // alone. Unlike the base, ValueSelectedEvent is never raised here, and
            // ValueChangedEvent is raised only for a new index.
            if (id < 0)
            {
                return;
            }
            bool changed = this.ValueId != id;

            this.ValueId = id;
            this.lblValue.SetText(this.Value);
            this.ParentMenu.CloseSubPanel();

            if (changed)
            {
                this.TriggerValueChangedEvent();
            }
        }

        /// <summary>
        /// Stores the color and closes whatever sub panel the parent menu has open.
        /// </summary>
        public void SetColor(Color color)
        {
            Color = color;
            this.ParentMenu.CloseSubPanel();
        }

        public override void KeyPress(Keys key)
        {
            base.KeyPress(key);

            // After the base handles any key, selection moves to the member whose id is
            // m_colorPickerID.
            this.ParentMenu.ParentPanel.SelectMember(m_colorPickerID);
        }

        public override void  MouseMove(Rectangle currentSelection, Rectangle previousSelection)
        {
            base.MouseMove(currentSelection, previousSelection);
        }
    }
}
