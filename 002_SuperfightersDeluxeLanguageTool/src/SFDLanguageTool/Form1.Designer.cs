namespace SFDLanguageTool
{
    partial class Form1
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.newLanguageXMLToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.selectTargetToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.selectDefaultTextToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.saveTargetToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveAsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.markSelectedAsOKToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.markAllAsOKToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.clearSelectedToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.changeLanguageDisplayNameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.dumpToTextfileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.textBoxSource = new System.Windows.Forms.TextBox();
            this.dataGridView = new System.Windows.Forms.DataGridView();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.groupBoxSource = new System.Windows.Forms.GroupBox();
            this.buttonCopyQuick = new System.Windows.Forms.Button();
            this.groupBoxTarget = new System.Windows.Forms.GroupBox();
            this.buttonMarkTextAsOK = new System.Windows.Forms.Button();
            this.textBoxTarget = new System.Windows.Forms.TextBox();
            this.performCopyForAllEmptyTextsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.outOfDateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.missingTextToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.allOKToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.allOutOfDateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.allTextMissingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.clearToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.allOKToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.allOutOfDateToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.allTextMissingToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.allIdenticalTextsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.allEmptyTextsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.allEmptyTextsToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
            this.allEmptyTextsToolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
            this.everythingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator10 = new System.Windows.Forms.ToolStripSeparator();
            this.everythingToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator11 = new System.Windows.Forms.ToolStripSeparator();
            this.everythingToolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator12 = new System.Windows.Forms.ToolStripSeparator();
            this.allIdenticalTextsToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.groupBoxSource.SuspendLayout();
            this.groupBoxTarget.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.editToolStripMenuItem,
            this.exportToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(966, 24);
            this.menuStrip1.TabIndex = 0;
            this.menuStrip1.Text = "menuStrip1";
            this.menuStrip1.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.menuStrip1_ItemClicked);
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newLanguageXMLToolStripMenuItem,
            this.toolStripSeparator3,
            this.selectTargetToolStripMenuItem,
            this.toolStripSeparator4,
            this.selectDefaultTextToolStripMenuItem,
            this.toolStripSeparator1,
            this.saveTargetToolStripMenuItem,
            this.saveAsToolStripMenuItem,
            this.toolStripSeparator2,
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            this.fileToolStripMenuItem.Text = "File";
            // 
            // newLanguageXMLToolStripMenuItem
            // 
            this.newLanguageXMLToolStripMenuItem.Name = "newLanguageXMLToolStripMenuItem";
            this.newLanguageXMLToolStripMenuItem.Size = new System.Drawing.Size(228, 22);
            this.newLanguageXMLToolStripMenuItem.Text = "New";
            this.newLanguageXMLToolStripMenuItem.Click += new System.EventHandler(this.newLanguageXMLToolStripMenuItem_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(225, 6);
            // 
            // selectTargetToolStripMenuItem
            // 
            this.selectTargetToolStripMenuItem.Name = "selectTargetToolStripMenuItem";
            this.selectTargetToolStripMenuItem.Size = new System.Drawing.Size(228, 22);
            this.selectTargetToolStripMenuItem.Text = "Load";
            this.selectTargetToolStripMenuItem.Click += new System.EventHandler(this.selectTargetToolStripMenuItem_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(225, 6);
            // 
            // selectDefaultTextToolStripMenuItem
            // 
            this.selectDefaultTextToolStripMenuItem.Name = "selectDefaultTextToolStripMenuItem";
            this.selectDefaultTextToolStripMenuItem.Size = new System.Drawing.Size(228, 22);
            this.selectDefaultTextToolStripMenuItem.Text = "Select Default Language XML";
            this.selectDefaultTextToolStripMenuItem.Click += new System.EventHandler(this.selectDefaultTextToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(225, 6);
            // 
            // saveTargetToolStripMenuItem
            // 
            this.saveTargetToolStripMenuItem.Name = "saveTargetToolStripMenuItem";
            this.saveTargetToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)));
            this.saveTargetToolStripMenuItem.Size = new System.Drawing.Size(228, 22);
            this.saveTargetToolStripMenuItem.Text = "Save";
            this.saveTargetToolStripMenuItem.Click += new System.EventHandler(this.saveTargetToolStripMenuItem_Click);
            // 
            // saveAsToolStripMenuItem
            // 
            this.saveAsToolStripMenuItem.Name = "saveAsToolStripMenuItem";
            this.saveAsToolStripMenuItem.Size = new System.Drawing.Size(228, 22);
            this.saveAsToolStripMenuItem.Text = "Save As";
            this.saveAsToolStripMenuItem.Click += new System.EventHandler(this.saveAsLanguageXMLToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(225, 6);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(228, 22);
            this.exitToolStripMenuItem.Text = "Exit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // editToolStripMenuItem
            // 
            this.editToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.markSelectedAsOKToolStripMenuItem,
            this.clearSelectedToolStripMenuItem,
            this.toolStripSeparator6,
            this.markAllAsOKToolStripMenuItem,
            this.performCopyForAllEmptyTextsToolStripMenuItem,
            this.clearToolStripMenuItem,
            this.toolStripSeparator5,
            this.changeLanguageDisplayNameToolStripMenuItem});
            this.editToolStripMenuItem.Name = "editToolStripMenuItem";
            this.editToolStripMenuItem.Size = new System.Drawing.Size(39, 20);
            this.editToolStripMenuItem.Text = "Edit";
            // 
            // markSelectedAsOKToolStripMenuItem
            // 
            this.markSelectedAsOKToolStripMenuItem.Name = "markSelectedAsOKToolStripMenuItem";
            this.markSelectedAsOKToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.K)));
            this.markSelectedAsOKToolStripMenuItem.Size = new System.Drawing.Size(240, 22);
            this.markSelectedAsOKToolStripMenuItem.Text = "Mark selected as OK";
            this.markSelectedAsOKToolStripMenuItem.Click += new System.EventHandler(this.markSelectedAsOKToolStripMenuItem_Click);
            // 
            // markAllAsOKToolStripMenuItem
            // 
            this.markAllAsOKToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.outOfDateToolStripMenuItem,
            this.missingTextToolStripMenuItem,
            this.toolStripSeparator9,
            this.allEmptyTextsToolStripMenuItem2,
            this.allIdenticalTextsToolStripMenuItem1,
            this.toolStripSeparator12,
            this.everythingToolStripMenuItem2});
            this.markAllAsOKToolStripMenuItem.Name = "markAllAsOKToolStripMenuItem";
            this.markAllAsOKToolStripMenuItem.Size = new System.Drawing.Size(240, 22);
            this.markAllAsOKToolStripMenuItem.Text = "Mark as OK...";
            this.markAllAsOKToolStripMenuItem.Click += new System.EventHandler(this.markAllAsOKToolStripMenuItem_Click);
            // 
            // clearSelectedToolStripMenuItem
            // 
            this.clearSelectedToolStripMenuItem.Name = "clearSelectedToolStripMenuItem";
            this.clearSelectedToolStripMenuItem.Size = new System.Drawing.Size(240, 22);
            this.clearSelectedToolStripMenuItem.Text = "Clear selected";
            this.clearSelectedToolStripMenuItem.Click += new System.EventHandler(this.clearSelectedToolStripMenuItem_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(237, 6);
            // 
            // changeLanguageDisplayNameToolStripMenuItem
            // 
            this.changeLanguageDisplayNameToolStripMenuItem.Name = "changeLanguageDisplayNameToolStripMenuItem";
            this.changeLanguageDisplayNameToolStripMenuItem.Size = new System.Drawing.Size(240, 22);
            this.changeLanguageDisplayNameToolStripMenuItem.Text = "Change language display name";
            this.changeLanguageDisplayNameToolStripMenuItem.Click += new System.EventHandler(this.changeLanguageDisplayNameToolStripMenuItem_Click);
            // 
            // exportToolStripMenuItem
            // 
            this.exportToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.dumpToTextfileToolStripMenuItem});
            this.exportToolStripMenuItem.Name = "exportToolStripMenuItem";
            this.exportToolStripMenuItem.Size = new System.Drawing.Size(52, 20);
            this.exportToolStripMenuItem.Text = "Dump";
            this.exportToolStripMenuItem.Click += new System.EventHandler(this.exportToolStripMenuItem_Click);
            // 
            // dumpToTextfileToolStripMenuItem
            // 
            this.dumpToTextfileToolStripMenuItem.Name = "dumpToTextfileToolStripMenuItem";
            this.dumpToTextfileToolStripMenuItem.Size = new System.Drawing.Size(159, 22);
            this.dumpToTextfileToolStripMenuItem.Text = "Dump to textfile";
            this.dumpToTextfileToolStripMenuItem.ToolTipText = "Exports the current language information to a plain textfile or a CSV file for ea" +
    "sy copy-paste.";
            this.dumpToTextfileToolStripMenuItem.Click += new System.EventHandler(this.dumpToTextfileToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.helpToolStripMenuItem.Text = "Help";
            this.helpToolStripMenuItem.Click += new System.EventHandler(this.helpToolStripMenuItem_Click);
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(107, 22);
            this.aboutToolStripMenuItem.Text = "About";
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // textBoxSource
            // 
            this.textBoxSource.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxSource.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.textBoxSource.Location = new System.Drawing.Point(3, 16);
            this.textBoxSource.Multiline = true;
            this.textBoxSource.Name = "textBoxSource";
            this.textBoxSource.ReadOnly = true;
            this.textBoxSource.Size = new System.Drawing.Size(416, 56);
            this.textBoxSource.TabIndex = 3;
            // 
            // dataGridView
            // 
            this.dataGridView.AllowUserToAddRows = false;
            this.dataGridView.AllowUserToDeleteRows = false;
            this.dataGridView.AllowUserToResizeRows = false;
            this.dataGridView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView.Location = new System.Drawing.Point(0, 27);
            this.dataGridView.MultiSelect = false;
            this.dataGridView.Name = "dataGridView";
            this.dataGridView.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.dataGridView.Size = new System.Drawing.Size(966, 353);
            this.dataGridView.TabIndex = 1;
            this.dataGridView.RowHeadersWidthChanged += new System.EventHandler(this.dataGridSource_RowHeadersWidthChanged);
            this.dataGridView.CellBeginEdit += new System.Windows.Forms.DataGridViewCellCancelEventHandler(this.dataGridView_CellBeginEdit);
            this.dataGridView.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView_CellEndEdit);
            this.dataGridView.ColumnWidthChanged += new System.Windows.Forms.DataGridViewColumnEventHandler(this.dataGridSource_ColumnWidthChanged);
            this.dataGridView.SelectionChanged += new System.EventHandler(this.dataGridView_SelectionChanged);
            this.dataGridView.Resize += new System.EventHandler(this.dataGrid_Resize);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.splitContainer1.Location = new System.Drawing.Point(0, 398);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.groupBoxSource);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.groupBoxTarget);
            this.splitContainer1.Size = new System.Drawing.Size(966, 75);
            this.splitContainer1.SplitterDistance = 493;
            this.splitContainer1.TabIndex = 4;
            // 
            // groupBoxSource
            // 
            this.groupBoxSource.Controls.Add(this.buttonCopyQuick);
            this.groupBoxSource.Controls.Add(this.textBoxSource);
            this.groupBoxSource.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxSource.Location = new System.Drawing.Point(0, 0);
            this.groupBoxSource.Name = "groupBoxSource";
            this.groupBoxSource.Size = new System.Drawing.Size(493, 75);
            this.groupBoxSource.TabIndex = 5;
            this.groupBoxSource.TabStop = false;
            this.groupBoxSource.Text = "Text for ID: []";
            // 
            // buttonCopyQuick
            // 
            this.buttonCopyQuick.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCopyQuick.Location = new System.Drawing.Point(425, 16);
            this.buttonCopyQuick.Name = "buttonCopyQuick";
            this.buttonCopyQuick.Size = new System.Drawing.Size(61, 56);
            this.buttonCopyQuick.TabIndex = 4;
            this.buttonCopyQuick.Text = "Copy\r\n>>>";
            this.buttonCopyQuick.UseVisualStyleBackColor = true;
            this.buttonCopyQuick.Click += new System.EventHandler(this.buttonCopyQuick_Click);
            // 
            // groupBoxTarget
            // 
            this.groupBoxTarget.Controls.Add(this.buttonMarkTextAsOK);
            this.groupBoxTarget.Controls.Add(this.textBoxTarget);
            this.groupBoxTarget.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxTarget.Location = new System.Drawing.Point(0, 0);
            this.groupBoxTarget.Name = "groupBoxTarget";
            this.groupBoxTarget.Size = new System.Drawing.Size(469, 75);
            this.groupBoxTarget.TabIndex = 1;
            this.groupBoxTarget.TabStop = false;
            this.groupBoxTarget.Text = "Text for ID: []";
            // 
            // buttonMarkTextAsOK
            // 
            this.buttonMarkTextAsOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonMarkTextAsOK.Location = new System.Drawing.Point(402, 16);
            this.buttonMarkTextAsOK.Name = "buttonMarkTextAsOK";
            this.buttonMarkTextAsOK.Size = new System.Drawing.Size(61, 56);
            this.buttonMarkTextAsOK.TabIndex = 5;
            this.buttonMarkTextAsOK.Text = "Mark\r\nOK";
            this.buttonMarkTextAsOK.UseVisualStyleBackColor = true;
            this.buttonMarkTextAsOK.Click += new System.EventHandler(this.buttonMarkTextAsOK_Click);
            // 
            // textBoxTarget
            // 
            this.textBoxTarget.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxTarget.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.textBoxTarget.Location = new System.Drawing.Point(3, 16);
            this.textBoxTarget.Multiline = true;
            this.textBoxTarget.Name = "textBoxTarget";
            this.textBoxTarget.Size = new System.Drawing.Size(393, 56);
            this.textBoxTarget.TabIndex = 0;
            this.textBoxTarget.TextChanged += new System.EventHandler(this.textBoxTarget_TextChanged);
            // 
            // performCopyForAllEmptyTextsToolStripMenuItem
            // 
            this.performCopyForAllEmptyTextsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.allOKToolStripMenuItem,
            this.allOutOfDateToolStripMenuItem,
            this.allTextMissingToolStripMenuItem,
            this.toolStripSeparator8,
            this.allEmptyTextsToolStripMenuItem1,
            this.toolStripSeparator11,
            this.everythingToolStripMenuItem1});
            this.performCopyForAllEmptyTextsToolStripMenuItem.Name = "performCopyForAllEmptyTextsToolStripMenuItem";
            this.performCopyForAllEmptyTextsToolStripMenuItem.Size = new System.Drawing.Size(240, 22);
            this.performCopyForAllEmptyTextsToolStripMenuItem.Text = "Copy...";
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(237, 6);
            // 
            // outOfDateToolStripMenuItem
            // 
            this.outOfDateToolStripMenuItem.Name = "outOfDateToolStripMenuItem";
            this.outOfDateToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            this.outOfDateToolStripMenuItem.Text = "All \"Out of date\"";
            this.outOfDateToolStripMenuItem.Click += new System.EventHandler(this.outOfDateToolStripMenuItem_Click);
            // 
            // missingTextToolStripMenuItem
            // 
            this.missingTextToolStripMenuItem.Name = "missingTextToolStripMenuItem";
            this.missingTextToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            this.missingTextToolStripMenuItem.Text = "All \"Text missing\"";
            this.missingTextToolStripMenuItem.Click += new System.EventHandler(this.missingTextToolStripMenuItem_Click);
            // 
            // allOKToolStripMenuItem
            // 
            this.allOKToolStripMenuItem.Name = "allOKToolStripMenuItem";
            this.allOKToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            this.allOKToolStripMenuItem.Text = "All \"OK\"";
            this.allOKToolStripMenuItem.Click += new System.EventHandler(this.allOKToolStripMenuItem_Click);
            // 
            // allOutOfDateToolStripMenuItem
            // 
            this.allOutOfDateToolStripMenuItem.Name = "allOutOfDateToolStripMenuItem";
            this.allOutOfDateToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            this.allOutOfDateToolStripMenuItem.Text = "All \"Out of date\"";
            this.allOutOfDateToolStripMenuItem.Click += new System.EventHandler(this.allOutOfDateToolStripMenuItem_Click);
            // 
            // allTextMissingToolStripMenuItem
            // 
            this.allTextMissingToolStripMenuItem.Name = "allTextMissingToolStripMenuItem";
            this.allTextMissingToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            this.allTextMissingToolStripMenuItem.Text = "All \"Text missing\"";
            this.allTextMissingToolStripMenuItem.Click += new System.EventHandler(this.allTextMissingToolStripMenuItem_Click);
            // 
            // clearToolStripMenuItem
            // 
            this.clearToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.allOKToolStripMenuItem1,
            this.allOutOfDateToolStripMenuItem1,
            this.allTextMissingToolStripMenuItem1,
            this.toolStripSeparator7,
            this.allEmptyTextsToolStripMenuItem,
            this.allIdenticalTextsToolStripMenuItem,
            this.toolStripSeparator10,
            this.everythingToolStripMenuItem});
            this.clearToolStripMenuItem.Name = "clearToolStripMenuItem";
            this.clearToolStripMenuItem.Size = new System.Drawing.Size(240, 22);
            this.clearToolStripMenuItem.Text = "Clear...";
            // 
            // allOKToolStripMenuItem1
            // 
            this.allOKToolStripMenuItem1.Name = "allOKToolStripMenuItem1";
            this.allOKToolStripMenuItem1.Size = new System.Drawing.Size(167, 22);
            this.allOKToolStripMenuItem1.Text = "All \"OK\"";
            this.allOKToolStripMenuItem1.Click += new System.EventHandler(this.allOKToolStripMenuItem1_Click);
            // 
            // allOutOfDateToolStripMenuItem1
            // 
            this.allOutOfDateToolStripMenuItem1.Name = "allOutOfDateToolStripMenuItem1";
            this.allOutOfDateToolStripMenuItem1.Size = new System.Drawing.Size(167, 22);
            this.allOutOfDateToolStripMenuItem1.Text = "All \"Out of date\"";
            this.allOutOfDateToolStripMenuItem1.Click += new System.EventHandler(this.allOutOfDateToolStripMenuItem1_Click);
            // 
            // allTextMissingToolStripMenuItem1
            // 
            this.allTextMissingToolStripMenuItem1.Name = "allTextMissingToolStripMenuItem1";
            this.allTextMissingToolStripMenuItem1.Size = new System.Drawing.Size(167, 22);
            this.allTextMissingToolStripMenuItem1.Text = "All \"Text missing\"";
            this.allTextMissingToolStripMenuItem1.Click += new System.EventHandler(this.allTextMissingToolStripMenuItem1_Click);
            // 
            // allIdenticalTextsToolStripMenuItem
            // 
            this.allIdenticalTextsToolStripMenuItem.Name = "allIdenticalTextsToolStripMenuItem";
            this.allIdenticalTextsToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            this.allIdenticalTextsToolStripMenuItem.Text = "All identical texts";
            this.allIdenticalTextsToolStripMenuItem.Click += new System.EventHandler(this.allIdenticalTextsToolStripMenuItem_Click);
            // 
            // toolStripSeparator7
            // 
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            this.toolStripSeparator7.Size = new System.Drawing.Size(164, 6);
            // 
            // allEmptyTextsToolStripMenuItem
            // 
            this.allEmptyTextsToolStripMenuItem.Name = "allEmptyTextsToolStripMenuItem";
            this.allEmptyTextsToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            this.allEmptyTextsToolStripMenuItem.Text = "All empty texts";
            this.allEmptyTextsToolStripMenuItem.Click += new System.EventHandler(this.allEmptyTextsToolStripMenuItem_Click);
            // 
            // allEmptyTextsToolStripMenuItem1
            // 
            this.allEmptyTextsToolStripMenuItem1.Name = "allEmptyTextsToolStripMenuItem1";
            this.allEmptyTextsToolStripMenuItem1.Size = new System.Drawing.Size(167, 22);
            this.allEmptyTextsToolStripMenuItem1.Text = "All empty texts";
            this.allEmptyTextsToolStripMenuItem1.Click += new System.EventHandler(this.allEmptyTextsToolStripMenuItem1_Click);
            // 
            // toolStripSeparator8
            // 
            this.toolStripSeparator8.Name = "toolStripSeparator8";
            this.toolStripSeparator8.Size = new System.Drawing.Size(164, 6);
            // 
            // allEmptyTextsToolStripMenuItem2
            // 
            this.allEmptyTextsToolStripMenuItem2.Name = "allEmptyTextsToolStripMenuItem2";
            this.allEmptyTextsToolStripMenuItem2.Size = new System.Drawing.Size(167, 22);
            this.allEmptyTextsToolStripMenuItem2.Text = "All empty texts";
            this.allEmptyTextsToolStripMenuItem2.Click += new System.EventHandler(this.allEmptyTextsToolStripMenuItem2_Click);
            // 
            // toolStripSeparator9
            // 
            this.toolStripSeparator9.Name = "toolStripSeparator9";
            this.toolStripSeparator9.Size = new System.Drawing.Size(164, 6);
            // 
            // everythingToolStripMenuItem
            // 
            this.everythingToolStripMenuItem.Name = "everythingToolStripMenuItem";
            this.everythingToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            this.everythingToolStripMenuItem.Text = "Everything";
            this.everythingToolStripMenuItem.Click += new System.EventHandler(this.everythingToolStripMenuItem_Click);
            // 
            // toolStripSeparator10
            // 
            this.toolStripSeparator10.Name = "toolStripSeparator10";
            this.toolStripSeparator10.Size = new System.Drawing.Size(164, 6);
            // 
            // everythingToolStripMenuItem1
            // 
            this.everythingToolStripMenuItem1.Name = "everythingToolStripMenuItem1";
            this.everythingToolStripMenuItem1.Size = new System.Drawing.Size(167, 22);
            this.everythingToolStripMenuItem1.Text = "Everything";
            this.everythingToolStripMenuItem1.Click += new System.EventHandler(this.everythingToolStripMenuItem1_Click);
            // 
            // toolStripSeparator11
            // 
            this.toolStripSeparator11.Name = "toolStripSeparator11";
            this.toolStripSeparator11.Size = new System.Drawing.Size(164, 6);
            // 
            // everythingToolStripMenuItem2
            // 
            this.everythingToolStripMenuItem2.Name = "everythingToolStripMenuItem2";
            this.everythingToolStripMenuItem2.Size = new System.Drawing.Size(167, 22);
            this.everythingToolStripMenuItem2.Text = "Everything";
            this.everythingToolStripMenuItem2.Click += new System.EventHandler(this.everythingToolStripMenuItem2_Click);
            // 
            // toolStripSeparator12
            // 
            this.toolStripSeparator12.Name = "toolStripSeparator12";
            this.toolStripSeparator12.Size = new System.Drawing.Size(164, 6);
            // 
            // allIdenticalTextsToolStripMenuItem1
            // 
            this.allIdenticalTextsToolStripMenuItem1.Name = "allIdenticalTextsToolStripMenuItem1";
            this.allIdenticalTextsToolStripMenuItem1.Size = new System.Drawing.Size(167, 22);
            this.allIdenticalTextsToolStripMenuItem1.Text = "All identical texts";
            this.allIdenticalTextsToolStripMenuItem1.Click += new System.EventHandler(this.allIdenticalTextsToolStripMenuItem1_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(966, 474);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.menuStrip1);
            this.Controls.Add(this.dataGridView);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.MinimumSize = new System.Drawing.Size(760, 300);
            this.Name = "Form1";
            this.Text = "Superfighters Deluxe Language XML Editor";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.groupBoxSource.ResumeLayout(false);
            this.groupBoxSource.PerformLayout();
            this.groupBoxTarget.ResumeLayout(false);
            this.groupBoxTarget.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem selectTargetToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem saveTargetToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
        private System.Windows.Forms.DataGridView dataGridView;
        private System.Windows.Forms.TextBox textBoxSource;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.TextBox textBoxTarget;
        private System.Windows.Forms.GroupBox groupBoxSource;
        private System.Windows.Forms.GroupBox groupBoxTarget;
        private System.Windows.Forms.ToolStripMenuItem exportToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem dumpToTextfileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem newLanguageXMLToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem selectDefaultTextToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.Button buttonMarkTextAsOK;
        private System.Windows.Forms.ToolStripMenuItem editToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem markSelectedAsOKToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem clearSelectedToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveAsToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripMenuItem changeLanguageDisplayNameToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem markAllAsOKToolStripMenuItem;
        private System.Windows.Forms.Button buttonCopyQuick;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.ToolStripMenuItem outOfDateToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem missingTextToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem performCopyForAllEmptyTextsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem allOKToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem allOutOfDateToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem allTextMissingToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem clearToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem allOKToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem allOutOfDateToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem allTextMissingToolStripMenuItem1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
        private System.Windows.Forms.ToolStripMenuItem allIdenticalTextsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem allEmptyTextsToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator9;
        private System.Windows.Forms.ToolStripMenuItem allEmptyTextsToolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem allIdenticalTextsToolStripMenuItem1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator12;
        private System.Windows.Forms.ToolStripMenuItem everythingToolStripMenuItem2;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator8;
        private System.Windows.Forms.ToolStripMenuItem allEmptyTextsToolStripMenuItem1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator11;
        private System.Windows.Forms.ToolStripMenuItem everythingToolStripMenuItem1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator10;
        private System.Windows.Forms.ToolStripMenuItem everythingToolStripMenuItem;
    }
}
