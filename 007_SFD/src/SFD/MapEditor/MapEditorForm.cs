/*
 * Hosts the map editor window and passes its input on to the editor state and the game world.
 * Menus, buttons and mouse events on the draw surface call StateEditor or, through WorldAction,
 * the current GameWorld. The internal methods UpdateEditor, ShowProperties, LayerRefresh and
 * LayerSelect refresh the panels from outside. While the form fills its own controls,
 * m_updatingControls is set so that the change events raised then are not sent back as user edits.
 * World actions, layer lists and layer edits do nothing until SetGameWorld has supplied a world.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SFD.States;
using SFD.Tiles;

namespace SFD.MapEditor
{
    /// <summary>
    /// The map editor window: the draw surface the game presents its frame into, the tile list, the layers,
    /// the selected objects' properties and the menus that reach the game world's editor code.
    /// </summary>
    public class MapEditorForm : Form
    {
        private StateEditor m_stateEditor;
        /// <summary>
        /// Null until SetGameWorld; the handlers that call the world check it first.
        /// </summary>
        private GameWorld m_gameWorld;

        /// <summary>
        /// Copies of the lists last passed to ShowProperties. The whole property list goes to
        /// SetPropertyValue, but the view shows only the first entry.
        /// </summary>
        private List<ObjectProperties> m_shownProperties = new List<ObjectProperties>();
        private List<ObjectData> m_shownObjects = new List<ObjectData>();
        /// <summary>
        /// True while the form itself sets checks, layer rows or colour lists, so the change
        /// handlers return early instead of pushing the change back.
        /// </summary>
        private bool m_updatingControls = false;
        /// <summary>
        /// Last cursor applied, so the draw surface's cursor is only reassigned when it changes.
        /// </summary>
        private EditorCurors m_editCursor = EditorCurors.None;
        /// <summary>
        /// Reset to null by SetGameWorld, so the next UpdateEditor with a non-null name rewrites
        /// the title.
        /// </summary>
        private string m_worldName = null;
        /// <summary>
        /// Created by the first ShowHelp, and again once the window has been disposed.
        /// </summary>
        private MapEditorHelpForm m_helpForm;

        /// <summary>
        /// Whether the window may close (else closing it leaves the editor)
        /// </summary>
        internal bool AllowClose { get; set; }

        #region Controls
        private MenuStrip menuStrip;
        private ToolStripMenuItem menuSnapToGrid;
        private ToolStripMenuItem menuDrawGrid;
        private ToolStripMenuItem menuDrawCenter;
        private ToolStripMenuItem menuDrawWorldZones;
        private ToolStripMenuItem menuPhysicsRunning;
        /// <summary>
        /// The panel the game renders into through DrawSurfaceHandle; its mouse events drive the
        /// editor.
        /// </summary>
        private Panel drawSurface;
        private TreeView treeViewTiles;
        private ComboBox comboBoxLayerCategory;
        private ListView listViewLayers;
        private ListView listViewProperties;
        private Label labelPropertyDescription;
        private ComboBox comboBoxPropertyValue;
        private Button buttonPropertySet;
        private Button buttonPropertyTarget;
        /// <summary>
        /// One combo per palette level, ColorPalette.LEVELS in all.
        /// </summary>
        private ComboBox[] comboBoxColors;
        private StatusStrip statusStrip;
        private ToolStripStatusLabel statusAction;
        private ToolStripStatusLabel statusGroup;
        private ToolStripStatusLabel statusPosition;
        #endregion

        public MapEditorForm(StateEditor stateEditor)
        {
            m_stateEditor = stateEditor;
            InitializeComponent();
            // The tile tree is filled once, from the tile database as it stands when the form is
            // built.
            FillTileList();
        }

        /// <summary>
        /// Handle of the surface the game presents the editor's view into
        /// </summary>
        public IntPtr DrawSurfaceHandle
        {
            // Reading Handle creates the panel's native window if it does not exist yet.
            get { return drawSurface.Handle; }
        }

        #region InitializeComponent
        /// <summary>
        /// Builds a menu item wired to its click handler and adds it to the parent; Keys.None
        /// leaves the item without a shortcut.
        /// </summary>
        private ToolStripMenuItem AddMenuItem(ToolStripMenuItem parent, string text, Keys shortcut, EventHandler click)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(text, null, click);
            if (shortcut != Keys.None)
            {
                item.ShortcutKeys = shortcut;
            }
            parent.DropDownItems.Add(item);
            return item;
        }

        /// <summary>
        /// Every check item shares menuEditOption_Click, which sends all five View options at once.
        /// </summary>
        private ToolStripMenuItem AddCheckMenuItem(ToolStripMenuItem parent, string text)
        {
            ToolStripMenuItem item = AddMenuItem(parent, text, Keys.None, new EventHandler(this.menuEditOption_Click));
            item.CheckOnClick = true;
            return item;
        }

        private Button AddButton(Control parent, string text, EventHandler click)
        {
            Button button = new Button();
            button.Text = text;
            button.AutoSize = true;
            button.Click += click;
            parent.Controls.Add(button);
            return button;
        }

        /// <summary>
        /// Builds every control in code. The layer buttons pass action codes 0 to 7 to LayerAction,
        /// and each colour combo captures its own copy of the loop level. Docked controls are added
        /// with the fill-docked draw surface first and the menu strip last, and WinForms docks the
        /// last-added control first. So the menu takes the top, the status strip the bottom, the
        /// tile tree and right panel the sides, and the draw surface the rest. In the right panel
        /// the same order puts the layers group above the properties group, which fills the
        /// remainder.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.Text = "Map Editor";
            this.Size = new Size(1280, 800);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.KeyPreview = true;

            #region Menu
            this.menuStrip = new MenuStrip();
            ToolStripMenuItem menuFile = new ToolStripMenuItem("File");
            AddMenuItem(menuFile, "New", Keys.Control | Keys.N, delegate { m_stateEditor.NewMap(); });
            AddMenuItem(menuFile, "Open...", Keys.Control | Keys.O, delegate { m_stateEditor.OpenMap(); });
            AddMenuItem(menuFile, "Save", Keys.Control | Keys.S, delegate { m_stateEditor.SaveMap(false); });
            AddMenuItem(menuFile, "Save As...", Keys.Control | Keys.Shift | Keys.S, delegate { m_stateEditor.SaveMap(true); });
            menuFile.DropDownItems.Add(new ToolStripSeparator());
            AddMenuItem(menuFile, "Test Run", Keys.F5, delegate { m_stateEditor.TestRun(); });
            menuFile.DropDownItems.Add(new ToolStripSeparator());
            AddMenuItem(menuFile, "Exit to Main Menu", Keys.None, delegate { m_stateEditor.Leave(); });

            ToolStripMenuItem menuEdit = new ToolStripMenuItem("Edit");
            AddMenuItem(menuEdit, "Undo", Keys.Control | Keys.Z, delegate { m_stateEditor.Undo(); });
            AddMenuItem(menuEdit, "Redo", Keys.Control | Keys.Y, delegate { m_stateEditor.Redo(); });
            menuEdit.DropDownItems.Add(new ToolStripSeparator());
            AddMenuItem(menuEdit, LanguageHelper.GetText("mapEditor.contextmenu.cut"), Keys.Control | Keys.X, delegate { WorldAction(w => w.EditCutSelectedObjects()); });
            AddMenuItem(menuEdit, LanguageHelper.GetText("mapEditor.contextmenu.copy"), Keys.Control | Keys.C, delegate { WorldAction(w => w.EditCopySelectedObjects()); });
            AddMenuItem(menuEdit, LanguageHelper.GetText("mapEditor.contextmenu.paste"), Keys.Control | Keys.V, delegate { WorldAction(w => w.EditPasteCopiedObjects()); });
            AddMenuItem(menuEdit, LanguageHelper.GetText("mapEditor.contextmenu.duplicate"), Keys.Control | Keys.D, delegate { WorldAction(w => w.EditDuplicateSelectedObjects()); });
            AddMenuItem(menuEdit, LanguageHelper.GetText("mapEditor.contextmenu.delete"), Keys.Delete, delegate { WorldAction(w => w.EditRemoveSelectedObjects()); });
            menuEdit.DropDownItems.Add(new ToolStripSeparator());
            AddMenuItem(menuEdit, LanguageHelper.GetText("mapEditor.contextmenu.group"), Keys.Control | Keys.G, delegate { WorldAction(w => w.EditGroupSelectedObjects()); });
            AddMenuItem(menuEdit, LanguageHelper.GetText("mapEditor.contextmenu.ungroup"), Keys.Control | Keys.Shift | Keys.G, delegate { WorldAction(w => w.EditUngroupSelectedObjects()); });
            menuEdit.DropDownItems.Add(new ToolStripSeparator());
            AddMenuItem(menuEdit, LanguageHelper.GetText("mapEditor.contextmenu.rotate90CW"), Keys.None, delegate { WorldAction(w => w.EditRotateCW90SelectedObject()); });
            AddMenuItem(menuEdit, LanguageHelper.GetText("mapEditor.contextmenu.rotate90CCW"), Keys.None, delegate { WorldAction(w => w.EditRotateCCW90SelectedObject()); });
            AddMenuItem(menuEdit, LanguageHelper.GetText("mapEditor.contextmenu.rotate180"), Keys.None, delegate { WorldAction(w => w.EditRotateCW180SelectedObject()); });
            AddMenuItem(menuEdit, LanguageHelper.GetText("mapEditor.contextmenu.fliphorizontally"), Keys.None, delegate { WorldAction(w => w.EditFlipSelectedObjectsH()); });
            AddMenuItem(menuEdit, LanguageHelper.GetText("mapEditor.contextmenu.flipvertically"), Keys.None, delegate { WorldAction(w => w.EditFlipSelectedObjectsV()); });
            menuEdit.DropDownItems.Add(new ToolStripSeparator());
            AddMenuItem(menuEdit, LanguageHelper.GetText("mapEditor.contextmenu.tofront"), Keys.None, delegate { WorldAction(w => w.EditShiftOrderSelectedObjects(EditShiftOrder.Top)); });
            AddMenuItem(menuEdit, LanguageHelper.GetText("mapEditor.contextmenu.forward"), Keys.None, delegate { WorldAction(w => w.EditShiftOrderSelectedObjects(EditShiftOrder.Up)); });
            AddMenuItem(menuEdit, LanguageHelper.GetText("mapEditor.contextmenu.backward"), Keys.None, delegate { WorldAction(w => w.EditShiftOrderSelectedObjects(EditShiftOrder.Down)); });
            AddMenuItem(menuEdit, LanguageHelper.GetText("mapEditor.contextmenu.toback"), Keys.None, delegate { WorldAction(w => w.EditShiftOrderSelectedObjects(EditShiftOrder.Bottom)); });

            ToolStripMenuItem menuView = new ToolStripMenuItem("View");
            this.menuSnapToGrid = AddCheckMenuItem(menuView, "Snap to Grid");
            this.menuDrawGrid = AddCheckMenuItem(menuView, "Draw Grid");
            this.menuDrawCenter = AddCheckMenuItem(menuView, "Draw World Center");
            this.menuDrawWorldZones = AddCheckMenuItem(menuView, "Draw World Zones");
            this.menuPhysicsRunning = AddCheckMenuItem(menuView, "Run Physics");

            ToolStripMenuItem menuHelp = new ToolStripMenuItem("Help");
            AddMenuItem(menuHelp, "Map Editor Help", Keys.F1, delegate { ShowHelp(); });

            this.menuStrip.Items.AddRange(new ToolStripItem[] { menuFile, menuEdit, menuView, menuHelp });
            #endregion

            #region Tile list
            this.treeViewTiles = new TreeView();
            this.treeViewTiles.Dock = DockStyle.Left;
            this.treeViewTiles.Width = 220;
            this.treeViewTiles.HideSelection = false;
            this.treeViewTiles.NodeMouseClick += new TreeNodeMouseClickEventHandler(this.treeViewTiles_NodeMouseClick);
            #endregion

            #region Layers and properties
            Panel panelRight = new Panel();
            panelRight.Dock = DockStyle.Right;
            panelRight.Width = 320;

            GroupBox groupLayers = new GroupBox();
            groupLayers.Text = "Layers";
            groupLayers.Dock = DockStyle.Top;
            groupLayers.Height = 260;

            this.comboBoxLayerCategory = new ComboBox();
            this.comboBoxLayerCategory.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxLayerCategory.Dock = DockStyle.Top;
            foreach (string name in Enum.GetNames(typeof(Category.TYPE)))
            {
                this.comboBoxLayerCategory.Items.Add(name);
            }
            this.comboBoxLayerCategory.SelectedIndexChanged += delegate { LayerRefresh(this.comboBoxLayerCategory.SelectedIndex); };

            this.listViewLayers = new ListView();
            this.listViewLayers.View = View.Details;
            this.listViewLayers.FullRowSelect = true;
            this.listViewLayers.HideSelection = false;
            this.listViewLayers.MultiSelect = false;
            this.listViewLayers.LabelEdit = true;
            this.listViewLayers.Dock = DockStyle.Fill;
            this.listViewLayers.Columns.Add("Layer", 150);
            this.listViewLayers.Columns.Add("Visible", 55);
            this.listViewLayers.Columns.Add("Locked", 55);
            this.listViewLayers.SelectedIndexChanged += new EventHandler(this.listViewLayers_SelectedIndexChanged);
            this.listViewLayers.AfterLabelEdit += new LabelEditEventHandler(this.listViewLayers_AfterLabelEdit);

            FlowLayoutPanel layerButtons = new FlowLayoutPanel();
            layerButtons.Dock = DockStyle.Bottom;
            layerButtons.Height = 64;
            AddButton(layerButtons, "Add", delegate { LayerAction(0); });
            AddButton(layerButtons, "Remove", delegate { LayerAction(1); });
            AddButton(layerButtons, "Copy", delegate { LayerAction(2); });
            AddButton(layerButtons, "Up", delegate { LayerAction(3); });
            AddButton(layerButtons, "Down", delegate { LayerAction(4); });
            AddButton(layerButtons, "Show/Hide", delegate { LayerAction(5); });
            AddButton(layerButtons, "Lock/Unlock", delegate { LayerAction(6); });
            AddButton(layerButtons, "Select Objects", delegate { LayerAction(7); });

            groupLayers.Controls.Add(this.listViewLayers);
            groupLayers.Controls.Add(layerButtons);
            groupLayers.Controls.Add(this.comboBoxLayerCategory);

            GroupBox groupProperties = new GroupBox();
            groupProperties.Text = "Properties";
            groupProperties.Dock = DockStyle.Fill;

            this.listViewProperties = new ListView();
            this.listViewProperties.View = View.Details;
            this.listViewProperties.FullRowSelect = true;
            this.listViewProperties.HideSelection = false;
            this.listViewProperties.MultiSelect = false;
            this.listViewProperties.Dock = DockStyle.Fill;
            this.listViewProperties.Columns.Add("Property", 130);
            this.listViewProperties.Columns.Add("Value", 160);
            this.listViewProperties.SelectedIndexChanged += new EventHandler(this.listViewProperties_SelectedIndexChanged);

            Panel panelPropertyEdit = new Panel();
            panelPropertyEdit.Dock = DockStyle.Bottom;
            panelPropertyEdit.Height = 150;

            this.labelPropertyDescription = new Label();
            this.labelPropertyDescription.Dock = DockStyle.Top;
            this.labelPropertyDescription.Height = 32;

            this.comboBoxPropertyValue = new ComboBox();
            this.comboBoxPropertyValue.Dock = DockStyle.Top;
            this.comboBoxPropertyValue.KeyDown += new KeyEventHandler(this.comboBoxPropertyValue_KeyDown);

            FlowLayoutPanel propertyButtons = new FlowLayoutPanel();
            propertyButtons.Dock = DockStyle.Top;
            propertyButtons.Height = 32;
            this.buttonPropertySet = AddButton(propertyButtons, "Set", delegate { SetSelectedPropertyValue(); });
            this.buttonPropertyTarget = AddButton(propertyButtons, "Pick Target", delegate { TargetSelectedProperty(); });

            FlowLayoutPanel colorPanel = new FlowLayoutPanel();
            colorPanel.Dock = DockStyle.Top;
            colorPanel.Height = 30;
            this.comboBoxColors = new ComboBox[ColorPalette.LEVELS];
            for (int i = 0; i < this.comboBoxColors.Length; i++)
            {
                int level = i;
                ComboBox comboBoxColor = new ComboBox();
                comboBoxColor.DropDownStyle = ComboBoxStyle.DropDownList;
                comboBoxColor.Width = 95;
                comboBoxColor.SelectedIndexChanged += delegate { SetSelectedColor(level); };
                this.comboBoxColors[i] = comboBoxColor;
                colorPanel.Controls.Add(comboBoxColor);
            }

            panelPropertyEdit.Controls.Add(colorPanel);
            panelPropertyEdit.Controls.Add(propertyButtons);
            panelPropertyEdit.Controls.Add(this.comboBoxPropertyValue);
            panelPropertyEdit.Controls.Add(this.labelPropertyDescription);

            groupProperties.Controls.Add(this.listViewProperties);
            groupProperties.Controls.Add(panelPropertyEdit);

            panelRight.Controls.Add(groupProperties);
            panelRight.Controls.Add(groupLayers);
            #endregion

            #region Draw surface
            this.drawSurface = new Panel();
            this.drawSurface.Dock = DockStyle.Fill;
            this.drawSurface.BackColor = Color.Black;
            this.drawSurface.MouseDown += new MouseEventHandler(this.drawSurface_MouseDown);
            this.drawSurface.MouseMove += new MouseEventHandler(this.drawSurface_MouseMove);
            this.drawSurface.MouseUp += new MouseEventHandler(this.drawSurface_MouseUp);
            this.drawSurface.MouseDoubleClick += new MouseEventHandler(this.drawSurface_MouseDoubleClick);
            this.drawSurface.MouseWheel += new MouseEventHandler(this.drawSurface_MouseWheel);
            this.drawSurface.MouseLeave += delegate { m_stateEditor.SurfaceMouseLeave(); };
            this.drawSurface.MouseEnter += delegate { this.drawSurface.Focus(); };
            #endregion

            #region Status
            this.statusStrip = new StatusStrip();
            this.statusAction = new ToolStripStatusLabel();
            this.statusAction.Spring = true;
            this.statusAction.TextAlign = ContentAlignment.MiddleLeft;
            this.statusGroup = new ToolStripStatusLabel();
            this.statusPosition = new ToolStripStatusLabel();
            this.statusStrip.Items.AddRange(new ToolStripItem[] { this.statusAction, this.statusGroup, this.statusPosition });
            #endregion

            this.Controls.Add(this.drawSurface);
            this.Controls.Add(panelRight);
            this.Controls.Add(this.treeViewTiles);
            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.menuStrip);
            this.MainMenuStrip = this.menuStrip;
            this.FormClosing += new FormClosingEventHandler(this.MapEditorForm_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        #region World
        /// <summary>
        /// Shows a new or opened world
        /// </summary>
        internal void SetGameWorld(GameWorld world)
        {
            m_gameWorld = world;
            // Clearing the name makes the next UpdateEditor rewrite the title, even when the new
            // world has the same name as the previous one.
            m_worldName = null;
            // Syncs the View checks with the world's own options; UpdateGUIButtons sets them under
            // m_updatingControls.
            UpdateGUIButtons(world.EditSnapToGrid, world.EditDrawGrid, world.EditDrawCenter, world.EditDrawWorldZones, world.EditPhysicsRunning);
            UpdateActionText("");
            UpdateGroupEditLabel(false, "");
            // With no category chosen yet, selecting Static raises SelectedIndexChanged, which
            // runs LayerRefresh; otherwise the index does not change, so the refresh is called
            // directly.
            if (this.comboBoxLayerCategory.SelectedIndex < 0)
            {
                this.comboBoxLayerCategory.SelectedIndex = (int)Category.TYPE.STATIC;
            }
            else
            {
                LayerRefresh(this.comboBoxLayerCategory.SelectedIndex);
            }
            // Runs after the panels are reset for the new world.
            world.EditSetMapEditorPropertiesWindow();
        }

        /// <summary>
        /// Runs a menu command on the current world and ignores it when no world has been set.
        /// </summary>
        private void WorldAction(Action<GameWorld> action)
        {
            if (m_gameWorld != null)
            {
                action(m_gameWorld);
            }
        }

        /// <summary>
        /// Updates the cursor, the title and the mouse position every update
        /// </summary>
        internal void UpdateEditor(EditorCurors editCursor, string worldName, Microsoft.Xna.Framework.Vector2 mouseWorldPosition)
        {
            // Assigning the cursor only on change avoids resetting it on every update.
            if (editCursor != m_editCursor)
            {
                m_editCursor = editCursor;
                this.drawSurface.Cursor = ToCursor(editCursor);
            }
            if (worldName != m_worldName)
            {
                UpdateWorldName(worldName);
            }
            // Shows world coordinates rounded to whole units, e.g. 12.6 and -3.2 become "13, -3".
            this.statusPosition.Text = string.Format("{0:0}, {1:0}", mouseWorldPosition.X, mouseWorldPosition.Y);
        }

        /// <summary>
        /// Rotate and DragDrop both map to the hand cursor; None and any unlisted value fall back
        /// to the default arrow.
        /// </summary>
        private static Cursor ToCursor(EditorCurors editCursor)
        {
            switch (editCursor)
            {
                case EditorCurors.Cross: return Cursors.Cross;
                case EditorCurors.Move: return Cursors.SizeAll;
                case EditorCurors.Rotate: return Cursors.Hand;
                case EditorCurors.DragDrop: return Cursors.Hand;
                case EditorCurors.Loading: return Cursors.WaitCursor;
                case EditorCurors.SizeWE: return Cursors.SizeWE;
                case EditorCurors.SizeNS: return Cursors.SizeNS;
                case EditorCurors.SizeNESW: return Cursors.SizeNESW;
                case EditorCurors.SizeNWSE: return Cursors.SizeNWSE;
                default: return Cursors.Default;
            }
        }

        internal void ShowContextMenu(System.Windows.Forms.ContextMenu contextMenu, Point position)
        {
            // The position is in draw-surface client coordinates.
            contextMenu.Show(this.drawSurface, position);
        }
        #endregion

        #region GUI commands
        internal void UpdateWorldName(string worldName)
        {
            m_worldName = worldName;
            this.Text = string.Format("Map Editor - {0}", worldName);
        }

        internal void UpdateActionText(string text)
        {
            this.statusAction.Text = text;
        }

        internal void UpdateGroupEditLabel(bool inGroupEdit, string groupLabel)
        {
            // The label is empty outside group editing.
            this.statusGroup.Text = inGroupEdit ? string.Format("Editing group: {0}", groupLabel) : "";
        }

        /// <summary>
        /// Sets the five View checks to the world's options without treating them as user clicks.
        /// </summary>
        internal void UpdateGUIButtons(bool snapToGrid, bool drawGrid, bool drawCenter, bool drawWorldZones, bool physicsRunning)
        {
            m_updatingControls = true;
            this.menuSnapToGrid.Checked = snapToGrid;
            this.menuDrawGrid.Checked = drawGrid;
            this.menuDrawCenter.Checked = drawCenter;
            this.menuDrawWorldZones.Checked = drawWorldZones;
            this.menuPhysicsRunning.Checked = physicsRunning;
            m_updatingControls = false;
        }

        private void menuEditOption_Click(object sender, EventArgs e)
        {
            // Ignores clicks raised while UpdateGUIButtons sets the checks.
            if (m_updatingControls)
            {
                return;
            }
            // All five options are sent together, read from the current check states.
            m_stateEditor.SetEditOptions(this.menuSnapToGrid.Checked, this.menuDrawGrid.Checked, this.menuDrawCenter.Checked, this.menuDrawWorldZones.Checked, this.menuPhysicsRunning.Checked);
        }
        #endregion

        #region Tile list
        /// <summary>
        /// Groups editor-enabled tiles under one node per draw category. Tiles are sorted by key,
        /// ignoring case, before grouping, so each category lists its tiles in that order. Each
        /// tile node's Tag holds its key, which the click handler uses to tell tiles apart from
        /// category nodes.
        /// </summary>
        private void FillTileList()
        {
            // BeginUpdate and EndUpdate keep the tree from repainting for every added node.
            this.treeViewTiles.BeginUpdate();
            this.treeViewTiles.Nodes.Clear();
            Dictionary<int, TreeNode> categoryNodes = new Dictionary<int, TreeNode>();
            List<Tile> tiles = new List<Tile>(TileDatabase.Tiles.Values);
            tiles.Sort((a, b) => string.Compare(a.Key, b.Key, StringComparison.OrdinalIgnoreCase));
            foreach (Tile tile in tiles)
            {
                if (!tile.EditorEnabled)
                {
                    continue;
                }
                TreeNode categoryNode;
                if (!categoryNodes.TryGetValue(tile.DrawCategory, out categoryNode))
                {
                    categoryNode = new TreeNode(Category.ToName(tile.DrawCategory));
                    categoryNodes.Add(tile.DrawCategory, categoryNode);
                }
                TreeNode tileNode = new TreeNode(tile.Key);
                tileNode.Tag = tile.Key;
                categoryNode.Nodes.Add(tileNode);
            }
            List<int> categories = new List<int>(categoryNodes.Keys);
            // Sorting adds the categories in ascending category number instead of dictionary
            // order.
            categories.Sort();
            foreach (int category in categories)
            {
                this.treeViewTiles.Nodes.Add(categoryNodes[category]);
            }
            this.treeViewTiles.EndUpdate();
        }

        private void treeViewTiles_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // Category nodes carry no Tag, so only left-clicks on tile nodes place a tile.
            if (e.Button == MouseButtons.Left && e.Node.Tag is string)
            {
                m_stateEditor.PlaceTile((string)e.Node.Tag);
                ShowHelpEntry((string)e.Node.Tag);
                // Focus goes back to the draw surface so ProcessCmdKey hands its keys to the
                // editor.
                this.drawSurface.Focus();
            }
        }
        #endregion

        #region Layers
        private string SelectedCategory
        {
            // Null when no category is chosen, else the name Category.ToName gives for the combo
            // index; the combo holds the Category.TYPE names in enum order.
            get { return this.comboBoxLayerCategory.SelectedIndex >= 0 ? Category.ToName(this.comboBoxLayerCategory.SelectedIndex) : null; }
        }

        private int SelectedLayerIndex
        {
            // -1 when no row is selected.
            get { return this.listViewLayers.SelectedIndices.Count > 0 ? this.listViewLayers.SelectedIndices[0] : -1; }
        }

        /// <summary>
        /// Shows the layers of a category again
        /// </summary>
        internal void LayerRefresh(int categoryIndex)
        {
            // Ignores refreshes before a world is set and any for a category other than the one
            // shown.
            if (m_gameWorld == null || categoryIndex < 0 || categoryIndex != this.comboBoxLayerCategory.SelectedIndex)
            {
                return;
            }
            // Remembers the selected row before clearing, so the same index can be reselected if
            // it still exists.
            int selected = this.SelectedLayerIndex;
            // Clearing and reselecting raise SelectedIndexChanged; the flag keeps those events
            // from reaching the world.
            m_updatingControls = true;
            this.listViewLayers.BeginUpdate();
            this.listViewLayers.Items.Clear();
            Layers<ObjectData> layers = m_gameWorld.RenderCategories[categoryIndex];
            for (int i = 0; i < layers.TotalLayers; i++)
            {
                Layer<ObjectData> layer = layers.GetLayer(i);
                ListViewItem item = new ListViewItem(layer.Name);
                item.SubItems.Add(layer.IsVisible ? "Yes" : "No");
                item.SubItems.Add(layer.IsLocked ? "Yes" : "No");
                this.listViewLayers.Items.Add(item);
            }
            if (this.listViewLayers.Items.Count > 0)
            {
                // Keeps the previous row if it is still in range, else asks the world for the
                // category's last selected layer. E.g. with row 4 selected before and now 3
                // layers, the world's value is used, and only if it lies in 0 to 2.
                int toSelect = selected >= 0 && selected < this.listViewLayers.Items.Count ? selected : m_gameWorld.EditGetLastSelectedLayer(categoryIndex);
                if (toSelect >= 0 && toSelect < this.listViewLayers.Items.Count)
                {
                    this.listViewLayers.Items[toSelect].Selected = true;
                }
            }
            this.listViewLayers.EndUpdate();
            m_updatingControls = false;
        }

        /// <summary>
        /// Shows the layer of the selection
        /// </summary>
        internal void LayerSelect(int categoryIndex, int layerIndex)
        {
            // A negative category or layer leaves the panel as it is.
            if (categoryIndex < 0 || layerIndex < 0)
            {
                return;
            }
            // Changing the category raises SelectedIndexChanged and so LayerRefresh; an unchanged
            // category needs an explicit refresh.
            if (this.comboBoxLayerCategory.SelectedIndex != categoryIndex)
            {
                this.comboBoxLayerCategory.SelectedIndex = categoryIndex;
            }
            else
            {
                LayerRefresh(categoryIndex);
            }
            if (layerIndex < this.listViewLayers.Items.Count)
            {
                // This runs outside m_updatingControls, so if the row was not selected already,
                // the change handler passes it on to the world's EditSelectLayer.
                this.listViewLayers.Items[layerIndex].Selected = true;
            }
        }

        private void listViewLayers_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Skips changes made by the form itself and deselection events, which leave no row
            // selected.
            if (m_updatingControls || m_gameWorld == null || this.SelectedCategory == null || this.SelectedLayerIndex < 0)
            {
                return;
            }
            m_gameWorld.EditSelectLayer(this.SelectedCategory, this.SelectedLayerIndex);
        }

        private void listViewLayers_AfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            // A cancelled edit (null label) or an empty name is rejected, and the old name stays.
            if (m_gameWorld == null || this.SelectedCategory == null || string.IsNullOrEmpty(e.Label))
            {
                e.CancelEdit = true;
                return;
            }
            // e.Item is the edited row's index, used as the layer index.
            m_gameWorld.EditChangeLayerName(this.SelectedCategory, e.Item, e.Label, true);
        }

        /// <summary>
        /// Runs one layer button: 0 add, 1 remove, 2 copy, 3 up, 4 down, 5 toggle visibility, 6
        /// toggle lock, 7 select the layer's objects. Every action except add needs a selected row.
        /// Afterwards it clears the selection quietly, refreshes the list and selects newSelection.
        /// If that row is not selected already, this raises the change handler, which makes it the
        /// world's selected layer.
        /// </summary>
        private void LayerAction(int action)
        {
            string category = this.SelectedCategory;
            int layerIndex = this.SelectedLayerIndex;
            if (m_gameWorld == null || category == null)
            {
                return;
            }
            int categoryIndex = Category.ToIndex(category);
            // Counted before the action; the name and selection arithmetic below rely on this
            // count.
            int totalLayers = m_gameWorld.RenderCategories[categoryIndex].TotalLayers;
            if (action != 0 && layerIndex < 0)
            {
                return;
            }
            int newSelection = layerIndex;
            switch (action)
            {
                case 0:
                    // Adding with nothing selected gives -1 + 1 = 0, inserting at index 0. The
                    // name counts the existing layers, e.g. 3 layers gives "Layer 4".
                    newSelection = layerIndex + 1;
                    m_gameWorld.EditAddLayer(category, newSelection, string.Format("Layer {0}", totalLayers + 1), true);
                    break;
                case 1:
                    // The last remaining layer is never removed.
                    if (totalLayers <= 1 || !m_gameWorld.EditRemoveLayerPossible(category, layerIndex))
                    {
                        return;
                    }
                    m_gameWorld.EditRemoveLayer(category, layerIndex, GameWorld.EditRemoveLayerSource.User);
                    // Selects the layer now at the same index, or the new last one: removing index
                    // 2 of 3 leaves 2 layers and selects min(2, 1) = 1.
                    newSelection = Math.Min(layerIndex, totalLayers - 2);
                    break;
                case 2:
                    if (!m_gameWorld.EditCopyLayerPossible(category, layerIndex))
                    {
                        return;
                    }
                    m_gameWorld.EditCopyLayer(category, layerIndex, GameWorld.EditCopyLayerSource.User);
                    // Selects the row after the copied one.
                    newSelection = layerIndex + 1;
                    break;
                case 3:
                    // The first layer cannot move up.
                    if (layerIndex <= 0)
                    {
                        return;
                    }
                    m_gameWorld.EditChangeLayers(category, layerIndex, layerIndex - 1, true);
                    newSelection = layerIndex - 1;
                    break;
                case 4:
                    // The last layer cannot move down.
                    if (layerIndex >= totalLayers - 1)
                    {
                        return;
                    }
                    m_gameWorld.EditChangeLayers(category, layerIndex, layerIndex + 1, true);
                    newSelection = layerIndex + 1;
                    break;
                case 5:
                    Layer<ObjectData> layerToShow = m_gameWorld.RenderCategories[categoryIndex].GetLayer(layerIndex);
                    // Toggled on the layer object itself rather than through a GameWorld Edit
                    // method.
                    layerToShow.IsVisible = !layerToShow.IsVisible;
                    break;
                case 6:
                    Layer<ObjectData> layerToLock = m_gameWorld.RenderCategories[categoryIndex].GetLayer(layerIndex);
                    layerToLock.IsLocked = !layerToLock.IsLocked;
                    break;
                case 7:
                    m_gameWorld.EditSelectObjectsInLayer(category, layerIndex);
                    break;
            }
            m_updatingControls = true;
            // Clearing without notifying the world makes the refresh fall back to the world's last
            // selected layer; the selection below then goes through the handler.
            this.listViewLayers.SelectedIndices.Clear();
            m_updatingControls = false;
            LayerRefresh(categoryIndex);
            if (newSelection >= 0 && newSelection < this.listViewLayers.Items.Count)
            {
                this.listViewLayers.Items[newSelection].Selected = true;
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Shows the properties of the selected objects (of the world if nothing is selected)
        /// </summary>
        internal void ShowProperties(List<ObjectProperties> properties, List<ObjectData> objects)
        {
            // Copies are kept, so later changes to the caller's lists do not alter what the Set
            // button edits.
            m_shownProperties = new List<ObjectProperties>(properties);
            m_shownObjects = new List<ObjectData>(objects);
            // Remembers the selected property's ID, taken from the row Tag, so the same property
            // stays selected after the rebuild.
            int selectedPropertyID = this.listViewProperties.SelectedItems.Count > 0 ? (int)this.listViewProperties.SelectedItems[0].Tag : -1;

            this.listViewProperties.BeginUpdate();
            this.listViewProperties.Items.Clear();
            if (m_shownProperties.Count > 0)
            {
                // Only the first property set is listed; with several objects shown, the rows
                // carry its values.
                foreach (ObjectPropertyInstance instance in m_shownProperties[0].Items)
                {
                    ListViewItem item = new ListViewItem(instance.Base.Name);
                    item.SubItems.Add(GetValueText(instance));
                    item.Tag = instance.Base.PropertyID;
                    this.listViewProperties.Items.Add(item);
                    if (instance.Base.PropertyID == selectedPropertyID)
                    {
                        item.Selected = true;
                    }
                }
            }
            this.listViewProperties.EndUpdate();
            // With no row selected, the value editor is cleared and disabled.
            if (this.listViewProperties.SelectedItems.Count == 0)
            {
                ShowPropertyEditor(null);
            }
            ShowColors();
            // Opens the help entry for the first shown object's tile.
            if (m_shownObjects.Count > 0 && m_shownObjects[0].Tile != null)
            {
                ShowHelpEntry(m_shownObjects[0].Tile.Key);
            }
        }

        /// <summary>
        /// Shows the name of the allowed value that equals the current value, else the value's
        /// ToString, and an empty string for null.
        /// </summary>
        private static string GetValueText(ObjectPropertyInstance instance)
        {
            if (instance.Base.AllowedValues != null)
            {
                foreach (ObjectPropertyValue allowedValue in instance.Base.AllowedValues)
                {
                    if (object.Equals(allowedValue.Value, instance.Value))
                    {
                        return allowedValue.Name;
                    }
                }
            }
            return instance.Value != null ? instance.Value.ToString() : "";
        }

        /// <summary>
        /// Looks up the selected row's property ID in the first shown property set; null when no
        /// properties are shown or no row is selected.
        /// </summary>
        private ObjectPropertyInstance SelectedProperty
        {
            get
            {
                if (m_shownProperties.Count == 0 || this.listViewProperties.SelectedItems.Count == 0)
                {
                    return null;
                }
                return m_shownProperties[0].Get((int)this.listViewProperties.SelectedItems[0].Tag);
            }
        }

        private void listViewProperties_SelectedIndexChanged(object sender, EventArgs e)
        {
            ShowPropertyEditor(this.SelectedProperty);
        }

        /// <summary>
        /// With null, it clears and disables the editor. Target picking is offered only for
        /// object-target properties and only while objects are shown. Choices come from the allowed
        /// values, or True and False for bool properties; other types get free text only.
        /// </summary>
        private void ShowPropertyEditor(ObjectPropertyInstance instance)
        {
            this.comboBoxPropertyValue.Items.Clear();
            this.comboBoxPropertyValue.Text = "";
            this.comboBoxPropertyValue.Enabled = instance != null;
            this.buttonPropertySet.Enabled = instance != null;
            this.buttonPropertyTarget.Enabled = instance != null && m_shownObjects.Count > 0 &&
                (instance.Base.PropertyClass == ObjectPropertyClass.TargetObjectData || instance.Base.PropertyClass == ObjectPropertyClass.TargetObjectDataMultiple);
            this.labelPropertyDescription.Text = instance != null ? instance.Base.Description : "";
            if (instance == null)
            {
                return;
            }
            if (instance.Base.AllowedValues != null && instance.Base.AllowedValues.Count > 0)
            {
                foreach (ObjectPropertyValue allowedValue in instance.Base.AllowedValues)
                {
                    this.comboBoxPropertyValue.Items.Add(allowedValue);
                }
            }
            else if (instance.Base.ValueType == typeof(bool))
            {
                this.comboBoxPropertyValue.Items.Add(bool.TrueString);
                this.comboBoxPropertyValue.Items.Add(bool.FalseString);
            }
            // Sets the text after the items are filled.
            this.comboBoxPropertyValue.Text = GetValueText(instance);
        }

        private void comboBoxPropertyValue_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter applies the value like the Set button; SuppressKeyPress keeps the key from
            // reaching the combo box.
            if (e.KeyCode == Keys.Enter)
            {
                SetSelectedPropertyValue();
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
        }

        /// <summary>
        /// Sends the typed text, or the underlying value when an allowed value was picked from the
        /// list, to StateEditor for every shown property set; a false result shows a warning. The
        /// list is rebuilt afterwards either way to show the values now held.
        /// </summary>
        private void SetSelectedPropertyValue()
        {
            ObjectPropertyInstance instance = this.SelectedProperty;
            if (instance == null)
            {
                return;
            }
            object value = this.comboBoxPropertyValue.Text;
            // SelectedItem is an ObjectPropertyValue only for allowed-value lists; True and False
            // are plain strings and are sent as text.
            if (this.comboBoxPropertyValue.SelectedItem is ObjectPropertyValue)
            {
                value = ((ObjectPropertyValue)this.comboBoxPropertyValue.SelectedItem).Value;
            }
            if (!m_stateEditor.SetPropertyValue(m_shownProperties, instance.Base.PropertyID, value))
            {
                MessageBox.Show(this, string.Format("'{0}' is not a valid value for {1}.", this.comboBoxPropertyValue.Text, instance.Base.Name), "Map Editor", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            ShowProperties(m_shownProperties, m_shownObjects);
        }

        private void TargetSelectedProperty()
        {
            ObjectPropertyInstance instance = this.SelectedProperty;
            if (instance != null && m_gameWorld != null)
            {
                // Hands the property to the world's target picking, then focuses the draw surface
                // so its input reaches the editor.
                m_gameWorld.EditTargetObjectData(instance);
                this.drawSurface.Focus();
            }
        }

        /// <summary>
        /// Fills one combo per colour level from the first shown object's tile palette and selects
        /// that object's colour; levels without colours stay empty and disabled. It runs under
        /// m_updatingControls, so selecting the current colour is not sent back.
        /// </summary>
        private void ShowColors()
        {
            m_updatingControls = true;
            ObjectData od = m_shownObjects.Count > 0 ? m_shownObjects[0] : null;
            for (int level = 0; level < this.comboBoxColors.Length; level++)
            {
                ComboBox comboBoxColor = this.comboBoxColors[level];
                comboBoxColor.Items.Clear();
                comboBoxColor.Enabled = false;
                if (od == null || od.Tile == null || od.Tile.ColorPalette == null)
                {
                    continue;
                }
                List<string> colorNames = od.Tile.ColorPalette.GetColorNamesFromLevel(level);
                if (colorNames == null || colorNames.Count == 0)
                {
                    continue;
                }
                foreach (string colorName in colorNames)
                {
                    comboBoxColor.Items.Add(colorName);
                }
                comboBoxColor.Enabled = true;
                comboBoxColor.SelectedItem = od.Colors[level];
            }
            m_updatingControls = false;
        }

        private void SetSelectedColor(int level)
        {
            // Ignores selections made by ShowColors and empty selections.
            if (m_updatingControls || m_gameWorld == null || this.comboBoxColors[level].SelectedItem == null)
            {
                return;
            }
            m_gameWorld.EditSetSelectedColor(level, (string)this.comboBoxColors[level].SelectedItem);
        }
        #endregion

        #region Help
        private void ShowHelp()
        {
            // Reuses the help window unless it was closed and disposed, and shows it owned by this
            // form.
            if (m_helpForm == null || m_helpForm.IsDisposed)
            {
                m_helpForm = new MapEditorHelpForm();
            }
            if (!m_helpForm.Visible)
            {
                m_helpForm.Show(this);
            }
            m_helpForm.BringToFront();
        }

        /// <summary>
        /// Shows the help of a tile if the help window is open
        /// </summary>
        private void ShowHelpEntry(string tileKey)
        {
            // Only follows the selection when auto-show is enabled and the help window is open and
            // visible.
            if (!Constants.EDITOR.AUTO_SHOW_HELP_WHEN_VISIBLE || m_helpForm == null || m_helpForm.IsDisposed || !m_helpForm.Visible)
            {
                return;
            }
            Tile tile = TileDatabase.Get(tileKey);
            // Falls back to the tile key when the tile is unknown or has no help entry.
            string entryName = tile != null && !string.IsNullOrEmpty(tile.HelpEntry) ? tile.HelpEntry : tileKey;
            m_helpForm.ShowEntry(entryName);
        }
        #endregion

        #region Input
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // While the draw surface has focus, the editor gets first chance at every key, and a
            // handled key stops here.
            if (this.drawSurface.Focused && m_stateEditor.EditorKeyDown(keyData))
            {
                return true;
            }
            // A layer rename happens in an edit box inside the list, so focus inside the list on a
            // window other than the list itself means text is being edited.
            bool editingText = this.comboBoxPropertyValue.ContainsFocus || (this.listViewLayers.ContainsFocus && msg.HWnd != this.listViewLayers.Handle);
            // While text is edited, Delete and cut, copy and paste are returned unhandled, so the
            // menu shortcuts do not take them and the text box processes them.
            if (editingText && (keyData == Keys.Delete || keyData == (Keys.Control | Keys.X) || keyData == (Keys.Control | Keys.C) || keyData == (Keys.Control | Keys.V)))
            {
                return false;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        private void drawSurface_MouseDown(object sender, MouseEventArgs e)
        {
            // Focusing first makes ProcessCmdKey send later keys to the editor.
            this.drawSurface.Focus();
            // The mouse handlers pass the position in client pixels together with the surface's
            // client size.
            m_stateEditor.SurfaceMouseDown(e.Button, e.Location, this.drawSurface.ClientSize);
        }

        private void drawSurface_MouseMove(object sender, MouseEventArgs e)
        {
            m_stateEditor.SurfaceMouseMove(e.Location, this.drawSurface.ClientSize);
        }

        private void drawSurface_MouseUp(object sender, MouseEventArgs e)
        {
            m_stateEditor.SurfaceMouseUp(e.Button, e.Location, this.drawSurface.ClientSize);
        }

        private void drawSurface_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            m_stateEditor.SurfaceMouseDoubleClick(e.Button, e.Location, this.drawSurface.ClientSize);
        }

        private void drawSurface_MouseWheel(object sender, MouseEventArgs e)
        {
            // Only the wheel delta is passed on.
            m_stateEditor.SurfaceMouseWheel(e.Delta);
        }

        private void MapEditorForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Unless AllowClose is set, a user close is cancelled and turned into leaving the
            // editor; closes for other reasons go ahead.
            if (this.AllowClose || e.CloseReason != CloseReason.UserClosing)
            {
                return;
            }
            e.Cancel = true;
            m_stateEditor.Leave();
        }
        #endregion
    }
}
