namespace LevelEditor
{
    partial class EditorForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.MenuStrip menuStrip;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.SplitContainer splitContainer;
        private System.Windows.Forms.ToolStrip toolStrip;
        private System.Windows.Forms.ToolStripMenuItem openLevelToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator saveSeparator;
        private System.Windows.Forms.ToolStripMenuItem saveToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveAsToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator exitSeparator;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
        private System.Windows.Forms.ToolStripButton grabButton;
        private System.Windows.Forms.ToolStripButton selectButton;
        private System.Windows.Forms.ToolStripButton navButton;
        private LevelEditorPanels.DrawPanel drawPanel;
        private System.Windows.Forms.ToolStripMenuItem newToolStripMenuItem;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage layerPage;
        private System.Windows.Forms.Label inactiveLayersLabel;
        private System.Windows.Forms.ComboBox inactiveLayerView;
        private System.Windows.Forms.Button renameLayerButton;
        private System.Windows.Forms.Button deleteLayerButton;
        private System.Windows.Forms.Button newLayerButton;
        private System.Windows.Forms.Button moveLayerUpButton;
        private System.Windows.Forms.Button moveLayerDownButton;
        private System.Windows.Forms.ListBox layerListBox;
        public System.Windows.Forms.TabPage brushPage;
        private LevelEditorPanels.DrawPanel brushPanel;
        private System.Windows.Forms.Label brushLabel;
        private System.Windows.Forms.ListBox brushBox;
        private System.Windows.Forms.Label brushTypeLabel;
        private System.Windows.Forms.ComboBox brushTypeBox;
        private System.Windows.Forms.TabPage entityPage;
        private LevelEditorPanels.DrawPanel entityPanel;
        private System.Windows.Forms.Label entityTypeLabel;
        private System.Windows.Forms.ListBox entityTypeBox;
        private System.Windows.Forms.Label entityClassLabel;
        private System.Windows.Forms.ComboBox entityClassBox;
        private System.Windows.Forms.Label parallaxLabel;
        private System.Windows.Forms.TrackBar parallaxSlider;
        private System.Windows.Forms.Label parallaxMidLabel;
        private System.Windows.Forms.Label parallaxMaxLabel;
        private System.Windows.Forms.Label parallaxMinLabel;
        private System.Windows.Forms.Button entityEditButton;
        private System.Windows.Forms.ToolStripMenuItem editToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem propertiesToolStripMenuItem;
        private System.Windows.Forms.CheckBox postProcessCheck;
        private System.Windows.Forms.ToolStripMenuItem copyToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pasteToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator propertiesSeparator;
        private System.Windows.Forms.ToolStripMenuItem cutToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem duplicateToolStripMenuItem;
        private System.Windows.Forms.Panel layerTintPanel;
        private System.Windows.Forms.Button layerTintButton;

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
            this.menuStrip = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.newToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openLevelToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveAsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pasteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.duplicateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.propertiesSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.propertiesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.splitContainer = new System.Windows.Forms.SplitContainer();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.layerPage = new System.Windows.Forms.TabPage();
            this.layerTintPanel = new System.Windows.Forms.Panel();
            this.postProcessCheck = new System.Windows.Forms.CheckBox();
            this.parallaxMidLabel = new System.Windows.Forms.Label();
            this.parallaxMaxLabel = new System.Windows.Forms.Label();
            this.parallaxMinLabel = new System.Windows.Forms.Label();
            this.parallaxLabel = new System.Windows.Forms.Label();
            this.parallaxSlider = new System.Windows.Forms.TrackBar();
            this.inactiveLayersLabel = new System.Windows.Forms.Label();
            this.inactiveLayerView = new System.Windows.Forms.ComboBox();
            this.renameLayerButton = new System.Windows.Forms.Button();
            this.deleteLayerButton = new System.Windows.Forms.Button();
            this.newLayerButton = new System.Windows.Forms.Button();
            this.moveLayerUpButton = new System.Windows.Forms.Button();
            this.moveLayerDownButton = new System.Windows.Forms.Button();
            this.layerListBox = new System.Windows.Forms.ListBox();
            this.brushPage = new System.Windows.Forms.TabPage();
            this.brushPanel = new LevelEditorPanels.DrawPanel();
            this.brushLabel = new System.Windows.Forms.Label();
            this.brushBox = new System.Windows.Forms.ListBox();
            this.brushTypeLabel = new System.Windows.Forms.Label();
            this.brushTypeBox = new System.Windows.Forms.ComboBox();
            this.entityPage = new System.Windows.Forms.TabPage();
            this.entityEditButton = new System.Windows.Forms.Button();
            this.entityTypeLabel = new System.Windows.Forms.Label();
            this.entityPanel = new LevelEditorPanels.DrawPanel();
            this.entityTypeBox = new System.Windows.Forms.ListBox();
            this.entityClassLabel = new System.Windows.Forms.Label();
            this.entityClassBox = new System.Windows.Forms.ComboBox();
            this.drawPanel = new LevelEditorPanels.DrawPanel();
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.navButton = new System.Windows.Forms.ToolStripButton();
            this.grabButton = new System.Windows.Forms.ToolStripButton();
            this.selectButton = new System.Windows.Forms.ToolStripButton();
            this.layerTintButton = new System.Windows.Forms.Button();
            this.menuStrip.SuspendLayout();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            this.tabControl.SuspendLayout();
            this.layerPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.parallaxSlider)).BeginInit();
            this.brushPage.SuspendLayout();
            this.entityPage.SuspendLayout();
            this.toolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip
            // 
            this.menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.editToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.menuStrip.Location = new System.Drawing.Point(0, 0);
            this.menuStrip.Name = "menuStrip";
            this.menuStrip.Size = new System.Drawing.Size(1013, 24);
            this.menuStrip.TabIndex = 0;
            this.menuStrip.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newToolStripMenuItem,
            this.openLevelToolStripMenuItem,
            this.saveSeparator,
            this.saveToolStripMenuItem,
            this.saveAsToolStripMenuItem,
            this.exitSeparator,
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            this.fileToolStripMenuItem.Text = "File";
            // 
            // newToolStripMenuItem
            // 
            this.newToolStripMenuItem.Name = "newToolStripMenuItem";
            this.newToolStripMenuItem.Size = new System.Drawing.Size(123, 22);
            this.newToolStripMenuItem.Text = "New";
            this.newToolStripMenuItem.Click += new System.EventHandler(this.newToolStripMenuItem_Click);
            // 
            // openLevelToolStripMenuItem
            // 
            this.openLevelToolStripMenuItem.Name = "openLevelToolStripMenuItem";
            this.openLevelToolStripMenuItem.Size = new System.Drawing.Size(123, 22);
            this.openLevelToolStripMenuItem.Text = "Open...";
            // 
            // saveSeparator
            // 
            this.saveSeparator.Name = "saveSeparator";
            this.saveSeparator.Size = new System.Drawing.Size(120, 6);
            // 
            // saveToolStripMenuItem
            // 
            this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            this.saveToolStripMenuItem.Size = new System.Drawing.Size(123, 22);
            this.saveToolStripMenuItem.Text = "Save";
            // 
            // saveAsToolStripMenuItem
            // 
            this.saveAsToolStripMenuItem.Name = "saveAsToolStripMenuItem";
            this.saveAsToolStripMenuItem.Size = new System.Drawing.Size(123, 22);
            this.saveAsToolStripMenuItem.Text = "Save As...";
            // 
            // exitSeparator
            // 
            this.exitSeparator.Name = "exitSeparator";
            this.exitSeparator.Size = new System.Drawing.Size(120, 6);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(123, 22);
            this.exitToolStripMenuItem.Text = "Exit";
            // 
            // editToolStripMenuItem
            // 
            this.editToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cutToolStripMenuItem,
            this.copyToolStripMenuItem,
            this.pasteToolStripMenuItem,
            this.duplicateToolStripMenuItem,
            this.propertiesSeparator,
            this.propertiesToolStripMenuItem});
            this.editToolStripMenuItem.Name = "editToolStripMenuItem";
            this.editToolStripMenuItem.Size = new System.Drawing.Size(39, 20);
            this.editToolStripMenuItem.Text = "Edit";
            // 
            // cutToolStripMenuItem
            // 
            this.cutToolStripMenuItem.Name = "cutToolStripMenuItem";
            this.cutToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.cutToolStripMenuItem.Text = "Cut            Ctrl-X";
            // 
            // copyToolStripMenuItem
            // 
            this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
            this.copyToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.copyToolStripMenuItem.Text = "Copy           Ctrl-C";
            // 
            // pasteToolStripMenuItem
            // 
            this.pasteToolStripMenuItem.Name = "pasteToolStripMenuItem";
            this.pasteToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.pasteToolStripMenuItem.Text = "Paste           Ctrl-V";
            // 
            // duplicateToolStripMenuItem
            // 
            this.duplicateToolStripMenuItem.Name = "duplicateToolStripMenuItem";
            this.duplicateToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.duplicateToolStripMenuItem.Text = "Duplicate     Ctrl-D";
            // 
            // propertiesSeparator
            // 
            this.propertiesSeparator.Name = "propertiesSeparator";
            this.propertiesSeparator.Size = new System.Drawing.Size(168, 6);
            // 
            // propertiesToolStripMenuItem
            // 
            this.propertiesToolStripMenuItem.Name = "propertiesToolStripMenuItem";
            this.propertiesToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.propertiesToolStripMenuItem.Text = "Properties...";
            this.propertiesToolStripMenuItem.Click += new System.EventHandler(this.propertiesToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.helpToolStripMenuItem.Text = "Help";
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(107, 22);
            this.aboutToolStripMenuItem.Text = "About";
            // 
            // splitContainer
            // 
            this.splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer.IsSplitterFixed = true;
            this.splitContainer.Location = new System.Drawing.Point(0, 24);
            this.splitContainer.Name = "splitContainer";
            // 
            // splitContainer.Panel1
            // 
            this.splitContainer.Panel1.Controls.Add(this.tabControl);
            // 
            // splitContainer.Panel2
            // 
            this.splitContainer.Panel2.Controls.Add(this.drawPanel);
            this.splitContainer.Panel2.Controls.Add(this.toolStrip);
            this.splitContainer.Size = new System.Drawing.Size(1013, 564);
            this.splitContainer.SplitterDistance = 300;
            this.splitContainer.TabIndex = 1;
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.layerPage);
            this.tabControl.Controls.Add(this.brushPage);
            this.tabControl.Controls.Add(this.entityPage);
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.ItemSize = new System.Drawing.Size(9, 22);
            this.tabControl.Location = new System.Drawing.Point(0, 0);
            this.tabControl.Multiline = true;
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(300, 564);
            this.tabControl.TabIndex = 0;
            // 
            // layerPage
            // 
            this.layerPage.BackColor = System.Drawing.Color.Transparent;
            this.layerPage.Controls.Add(this.layerTintButton);
            this.layerPage.Controls.Add(this.layerTintPanel);
            this.layerPage.Controls.Add(this.postProcessCheck);
            this.layerPage.Controls.Add(this.parallaxMidLabel);
            this.layerPage.Controls.Add(this.parallaxMaxLabel);
            this.layerPage.Controls.Add(this.parallaxMinLabel);
            this.layerPage.Controls.Add(this.parallaxLabel);
            this.layerPage.Controls.Add(this.parallaxSlider);
            this.layerPage.Controls.Add(this.inactiveLayersLabel);
            this.layerPage.Controls.Add(this.inactiveLayerView);
            this.layerPage.Controls.Add(this.renameLayerButton);
            this.layerPage.Controls.Add(this.deleteLayerButton);
            this.layerPage.Controls.Add(this.newLayerButton);
            this.layerPage.Controls.Add(this.moveLayerUpButton);
            this.layerPage.Controls.Add(this.moveLayerDownButton);
            this.layerPage.Controls.Add(this.layerListBox);
            this.layerPage.Location = new System.Drawing.Point(4, 26);
            this.layerPage.Name = "layerPage";
            this.layerPage.Padding = new System.Windows.Forms.Padding(3);
            this.layerPage.Size = new System.Drawing.Size(292, 534);
            this.layerPage.TabIndex = 0;
            this.layerPage.Text = "Layer";
            // 
            // layerTintPanel
            // 
            this.layerTintPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.layerTintPanel.Location = new System.Drawing.Point(11, 305);
            this.layerTintPanel.Name = "layerTintPanel";
            this.layerTintPanel.Size = new System.Drawing.Size(28, 28);
            this.layerTintPanel.TabIndex = 9;
            // 
            // postProcessCheck
            // 
            this.postProcessCheck.AutoSize = true;
            this.postProcessCheck.Location = new System.Drawing.Point(11, 275);
            this.postProcessCheck.Name = "postProcessCheck";
            this.postProcessCheck.Size = new System.Drawing.Size(130, 17);
            this.postProcessCheck.TabIndex = 14;
            this.postProcessCheck.Text = "Post Process Enabled";
            this.postProcessCheck.UseVisualStyleBackColor = true;
            this.postProcessCheck.CheckedChanged += new System.EventHandler(this.postProcessCheck_CheckedChanged);
            // 
            // parallaxMidLabel
            // 
            this.parallaxMidLabel.AutoSize = true;
            this.parallaxMidLabel.Location = new System.Drawing.Point(141, 249);
            this.parallaxMidLabel.Name = "parallaxMidLabel";
            this.parallaxMidLabel.Size = new System.Drawing.Size(13, 13);
            this.parallaxMidLabel.TabIndex = 13;
            this.parallaxMidLabel.Text = "1";
            // 
            // parallaxMaxLabel
            // 
            this.parallaxMaxLabel.AutoSize = true;
            this.parallaxMaxLabel.Location = new System.Drawing.Point(266, 249);
            this.parallaxMaxLabel.Name = "parallaxMaxLabel";
            this.parallaxMaxLabel.Size = new System.Drawing.Size(13, 13);
            this.parallaxMaxLabel.TabIndex = 12;
            this.parallaxMaxLabel.Text = "2";
            // 
            // parallaxMinLabel
            // 
            this.parallaxMinLabel.AutoSize = true;
            this.parallaxMinLabel.Location = new System.Drawing.Point(15, 249);
            this.parallaxMinLabel.Name = "parallaxMinLabel";
            this.parallaxMinLabel.Size = new System.Drawing.Size(13, 13);
            this.parallaxMinLabel.TabIndex = 11;
            this.parallaxMinLabel.Text = "0";
            // 
            // parallaxLabel
            // 
            this.parallaxLabel.AutoSize = true;
            this.parallaxLabel.Location = new System.Drawing.Point(8, 189);
            this.parallaxLabel.Name = "parallaxLabel";
            this.parallaxLabel.Size = new System.Drawing.Size(44, 13);
            this.parallaxLabel.TabIndex = 10;
            this.parallaxLabel.Text = "Parallax";
            // 
            // parallaxSlider
            // 
            this.parallaxSlider.BackColor = System.Drawing.Color.White;
            this.parallaxSlider.Location = new System.Drawing.Point(8, 205);
            this.parallaxSlider.Maximum = 20;
            this.parallaxSlider.Name = "parallaxSlider";
            this.parallaxSlider.Size = new System.Drawing.Size(278, 45);
            this.parallaxSlider.TabIndex = 9;
            this.parallaxSlider.TickFrequency = 10;
            this.parallaxSlider.Scroll += new System.EventHandler(this.parallaxSlider_Scroll);
            // 
            // inactiveLayersLabel
            // 
            this.inactiveLayersLabel.AutoSize = true;
            this.inactiveLayersLabel.Location = new System.Drawing.Point(15, 364);
            this.inactiveLayersLabel.Name = "inactiveLayersLabel";
            this.inactiveLayersLabel.Size = new System.Drawing.Size(79, 13);
            this.inactiveLayersLabel.TabIndex = 8;
            this.inactiveLayersLabel.Text = "Inactive Layers";
            // 
            // inactiveLayerView
            // 
            this.inactiveLayerView.FormattingEnabled = true;
            this.inactiveLayerView.Items.AddRange(new object[] {
            "Visible",
            "Hidden",
            "Transparent"});
            this.inactiveLayerView.Location = new System.Drawing.Point(18, 380);
            this.inactiveLayerView.Name = "inactiveLayerView";
            this.inactiveLayerView.Size = new System.Drawing.Size(121, 21);
            this.inactiveLayerView.TabIndex = 7;
            this.inactiveLayerView.Text = "Transparent";
            // 
            // renameLayerButton
            // 
            this.renameLayerButton.Location = new System.Drawing.Point(170, 151);
            this.renameLayerButton.Name = "renameLayerButton";
            this.renameLayerButton.Size = new System.Drawing.Size(75, 23);
            this.renameLayerButton.TabIndex = 6;
            this.renameLayerButton.Text = "Rename...";
            this.renameLayerButton.UseVisualStyleBackColor = true;
            this.renameLayerButton.Click += new System.EventHandler(this.renameLayerButton_Click);
            // 
            // deleteLayerButton
            // 
            this.deleteLayerButton.Location = new System.Drawing.Point(89, 8);
            this.deleteLayerButton.Name = "deleteLayerButton";
            this.deleteLayerButton.Size = new System.Drawing.Size(75, 23);
            this.deleteLayerButton.TabIndex = 5;
            this.deleteLayerButton.Text = "Delete...";
            this.deleteLayerButton.UseVisualStyleBackColor = true;
            this.deleteLayerButton.Click += new System.EventHandler(this.deleteLayerButton_Click);
            // 
            // newLayerButton
            // 
            this.newLayerButton.Location = new System.Drawing.Point(8, 8);
            this.newLayerButton.Name = "newLayerButton";
            this.newLayerButton.Size = new System.Drawing.Size(75, 23);
            this.newLayerButton.TabIndex = 4;
            this.newLayerButton.Text = "New Layer...";
            this.newLayerButton.UseVisualStyleBackColor = true;
            this.newLayerButton.Click += new System.EventHandler(this.newLayerButton_Click);
            // 
            // moveLayerUpButton
            // 
            this.moveLayerUpButton.Location = new System.Drawing.Point(8, 151);
            this.moveLayerUpButton.Name = "moveLayerUpButton";
            this.moveLayerUpButton.Size = new System.Drawing.Size(75, 23);
            this.moveLayerUpButton.TabIndex = 3;
            this.moveLayerUpButton.Text = "Move Up";
            this.moveLayerUpButton.UseVisualStyleBackColor = true;
            this.moveLayerUpButton.Click += new System.EventHandler(this.moveLayerUpButton_Click);
            // 
            // moveLayerDownButton
            // 
            this.moveLayerDownButton.Location = new System.Drawing.Point(89, 151);
            this.moveLayerDownButton.Name = "moveLayerDownButton";
            this.moveLayerDownButton.Size = new System.Drawing.Size(75, 23);
            this.moveLayerDownButton.TabIndex = 2;
            this.moveLayerDownButton.Text = "Move Down";
            this.moveLayerDownButton.UseVisualStyleBackColor = true;
            this.moveLayerDownButton.Click += new System.EventHandler(this.moveLayerDownButton_Click);
            // 
            // layerListBox
            // 
            this.layerListBox.FormattingEnabled = true;
            this.layerListBox.Location = new System.Drawing.Point(8, 37);
            this.layerListBox.Name = "layerListBox";
            this.layerListBox.ScrollAlwaysVisible = true;
            this.layerListBox.Size = new System.Drawing.Size(280, 108);
            this.layerListBox.TabIndex = 0;
            // 
            // brushPage
            // 
            this.brushPage.Controls.Add(this.brushPanel);
            this.brushPage.Controls.Add(this.brushLabel);
            this.brushPage.Controls.Add(this.brushBox);
            this.brushPage.Controls.Add(this.brushTypeLabel);
            this.brushPage.Controls.Add(this.brushTypeBox);
            this.brushPage.Location = new System.Drawing.Point(4, 26);
            this.brushPage.Name = "brushPage";
            this.brushPage.Padding = new System.Windows.Forms.Padding(3);
            this.brushPage.Size = new System.Drawing.Size(292, 534);
            this.brushPage.TabIndex = 1;
            this.brushPage.Text = "Brush";
            this.brushPage.UseVisualStyleBackColor = true;
            // 
            // brushPanel
            // 
            this.brushPanel.BackColor = System.Drawing.Color.Transparent;
            this.brushPanel.Location = new System.Drawing.Point(6, 209);
            this.brushPanel.Name = "brushPanel";
            this.brushPanel.Size = new System.Drawing.Size(275, 192);
            this.brushPanel.TabIndex = 4;
            // 
            // brushLabel
            // 
            this.brushLabel.AutoSize = true;
            this.brushLabel.Location = new System.Drawing.Point(8, 66);
            this.brushLabel.Name = "brushLabel";
            this.brushLabel.Size = new System.Drawing.Size(34, 13);
            this.brushLabel.TabIndex = 3;
            this.brushLabel.Text = "Brush";
            // 
            // brushBox
            // 
            this.brushBox.FormattingEnabled = true;
            this.brushBox.Location = new System.Drawing.Point(6, 82);
            this.brushBox.Name = "brushBox";
            this.brushBox.ScrollAlwaysVisible = true;
            this.brushBox.Size = new System.Drawing.Size(275, 121);
            this.brushBox.TabIndex = 2;
            // 
            // brushTypeLabel
            // 
            this.brushTypeLabel.AutoSize = true;
            this.brushTypeLabel.Location = new System.Drawing.Point(8, 11);
            this.brushTypeLabel.Name = "brushTypeLabel";
            this.brushTypeLabel.Size = new System.Drawing.Size(61, 13);
            this.brushTypeLabel.TabIndex = 1;
            this.brushTypeLabel.Text = "Brush Type";
            // 
            // brushTypeBox
            // 
            this.brushTypeBox.FormattingEnabled = true;
            this.brushTypeBox.Location = new System.Drawing.Point(11, 27);
            this.brushTypeBox.Name = "brushTypeBox";
            this.brushTypeBox.Size = new System.Drawing.Size(113, 21);
            this.brushTypeBox.TabIndex = 0;
            // 
            // entityPage
            // 
            this.entityPage.Controls.Add(this.entityEditButton);
            this.entityPage.Controls.Add(this.entityTypeLabel);
            this.entityPage.Controls.Add(this.entityPanel);
            this.entityPage.Controls.Add(this.entityTypeBox);
            this.entityPage.Controls.Add(this.entityClassLabel);
            this.entityPage.Controls.Add(this.entityClassBox);
            this.entityPage.Location = new System.Drawing.Point(4, 26);
            this.entityPage.Name = "entityPage";
            this.entityPage.Size = new System.Drawing.Size(292, 534);
            this.entityPage.TabIndex = 2;
            this.entityPage.Text = "Entity";
            this.entityPage.UseVisualStyleBackColor = true;
            // 
            // entityEditButton
            // 
            this.entityEditButton.Location = new System.Drawing.Point(75, 503);
            this.entityEditButton.Name = "entityEditButton";
            this.entityEditButton.Size = new System.Drawing.Size(127, 23);
            this.entityEditButton.TabIndex = 8;
            this.entityEditButton.Text = "Edit Selected Entity...";
            this.entityEditButton.UseVisualStyleBackColor = true;
            this.entityEditButton.Click += new System.EventHandler(this.entityEditButton_Click);
            // 
            // entityTypeLabel
            // 
            this.entityTypeLabel.AutoSize = true;
            this.entityTypeLabel.Location = new System.Drawing.Point(8, 66);
            this.entityTypeLabel.Name = "entityTypeLabel";
            this.entityTypeLabel.Size = new System.Drawing.Size(60, 13);
            this.entityTypeLabel.TabIndex = 6;
            this.entityTypeLabel.Text = "Entity Type";
            // 
            // entityPanel
            // 
            this.entityPanel.BackColor = System.Drawing.Color.RoyalBlue;
            this.entityPanel.Location = new System.Drawing.Point(6, 209);
            this.entityPanel.Name = "entityPanel";
            this.entityPanel.Size = new System.Drawing.Size(275, 192);
            this.entityPanel.TabIndex = 7;
            // 
            // entityTypeBox
            // 
            this.entityTypeBox.FormattingEnabled = true;
            this.entityTypeBox.Location = new System.Drawing.Point(6, 82);
            this.entityTypeBox.Name = "entityTypeBox";
            this.entityTypeBox.ScrollAlwaysVisible = true;
            this.entityTypeBox.Size = new System.Drawing.Size(275, 121);
            this.entityTypeBox.TabIndex = 5;
            // 
            // entityClassLabel
            // 
            this.entityClassLabel.AutoSize = true;
            this.entityClassLabel.Location = new System.Drawing.Point(8, 11);
            this.entityClassLabel.Name = "entityClassLabel";
            this.entityClassLabel.Size = new System.Drawing.Size(61, 13);
            this.entityClassLabel.TabIndex = 3;
            this.entityClassLabel.Text = "Entity Class";
            // 
            // entityClassBox
            // 
            this.entityClassBox.FormattingEnabled = true;
            this.entityClassBox.Location = new System.Drawing.Point(11, 27);
            this.entityClassBox.Name = "entityClassBox";
            this.entityClassBox.Size = new System.Drawing.Size(113, 21);
            this.entityClassBox.TabIndex = 2;
            // 
            // drawPanel
            // 
            this.drawPanel.BackColor = System.Drawing.Color.Teal;
            this.drawPanel.Cursor = System.Windows.Forms.Cursors.Cross;
            this.drawPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.drawPanel.Location = new System.Drawing.Point(0, 35);
            this.drawPanel.Name = "drawPanel";
            this.drawPanel.Size = new System.Drawing.Size(709, 529);
            this.drawPanel.TabIndex = 1;
            // 
            // toolStrip
            // 
            this.toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip.ImageScalingSize = new System.Drawing.Size(32, 27);
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.navButton,
            this.grabButton,
            this.selectButton});
            this.toolStrip.Location = new System.Drawing.Point(0, 0);
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.Size = new System.Drawing.Size(709, 35);
            this.toolStrip.TabIndex = 0;
            this.toolStrip.Text = "toolStrip1";
            // 
            // navButton
            // 
            this.navButton.AutoSize = false;
            this.navButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.None;
            this.navButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.navButton.Name = "navButton";
            this.navButton.Size = new System.Drawing.Size(32, 32);
            this.navButton.ToolTipText = "Navigate";
            // 
            // grabButton
            // 
            this.grabButton.AutoSize = false;
            this.grabButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.grabButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.grabButton.Name = "grabButton";
            this.grabButton.Size = new System.Drawing.Size(32, 32);
            this.grabButton.ToolTipText = "Grab";
            // 
            // selectButton
            // 
            this.selectButton.AutoSize = false;
            this.selectButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.None;
            this.selectButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.selectButton.Name = "selectButton";
            this.selectButton.Size = new System.Drawing.Size(32, 32);
            this.selectButton.ToolTipText = "Select";
            // 
            // layerTintButton
            // 
            this.layerTintButton.BackColor = System.Drawing.Color.Transparent;
            this.layerTintButton.Location = new System.Drawing.Point(46, 305);
            this.layerTintButton.Name = "layerTintButton";
            this.layerTintButton.Size = new System.Drawing.Size(93, 27);
            this.layerTintButton.TabIndex = 15;
            this.layerTintButton.Text = "Tint...";
            this.layerTintButton.UseVisualStyleBackColor = false;
            // 
            // EditorForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1013, 588);
            this.Controls.Add(this.splitContainer);
            this.Controls.Add(this.menuStrip);
            this.MainMenuStrip = this.menuStrip;
            this.MaximumSize = new System.Drawing.Size(1600, 1200);
            this.Name = "EditorForm";
            this.Text = TITLE;
            this.menuStrip.ResumeLayout(false);
            this.menuStrip.PerformLayout();
            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.Panel2.ResumeLayout(false);
            this.splitContainer.Panel2.PerformLayout();
            this.splitContainer.ResumeLayout(false);
            this.tabControl.ResumeLayout(false);
            this.layerPage.ResumeLayout(false);
            this.layerPage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.parallaxSlider)).EndInit();
            this.brushPage.ResumeLayout(false);
            this.brushPage.PerformLayout();
            this.entityPage.ResumeLayout(false);
            this.entityPage.PerformLayout();
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
