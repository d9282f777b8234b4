/*
 * Runs a window that keeps a list of rules, each with a process name, a user, a CPU threshold and
 * a priority, and applies them in a background loop. The grid rows and the option menu checks are
 * written to and read from setting.xml beside the executable through saveSetting and loadSetting.
 * Load reads them first, and each option toggle writes them back. The Start button's text is the
 * shared run state: startProcessCheck flips it, locks or unlocks the grid, and starts or cancels
 * the worker, which RunWorkerCompleted restarts if Start was pressed again while it was ending.
 * Each step, the worker measures every matching process's CPU share and then sets its priority or
 * ends it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace ProcessLimiter {
    public partial class FormMain : Form {
		/// <summary>
		/// Builds all controls and wires their events; the saved settings are applied later, in
		/// FormMain_Load, not here.
		/// </summary>
		public FormMain() {
			InitializeComponent();
		}

		/// <summary>
		/// Disposes the designer container, which owns both context menus and the tray icon, only
		/// on explicit disposal; base.Dispose runs in every case, even if the container throws.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if( disposing ) {
				try {
					if( components != null )
						components.Dispose();
				} finally {
					base.Dispose(disposing);
				}
			} else {
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Windows フォーム デザイナで必要です。
		/// </summary>
		private System.ComponentModel.IContainer components;

		#region Windows フォーム デザイナで生成されたコード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。
		/// このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
			this.mainStatusStrip = new System.Windows.Forms.StatusStrip();
			this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
			this.mainMenuStrip = new System.Windows.Forms.MenuStrip();
			this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.reloadSettingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.saveSettingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.fileToolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
			this.closeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.listToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.addListToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.removeListToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.optionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.startupToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.minimizedToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.locationSizeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.useTasktrayToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.documentToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.helpToolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
			this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.dataContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.dataAddListToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.dataRemoveListToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.mainDataGridView = new System.Windows.Forms.DataGridView();
			this.ColumnCheck = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.ColumnProcess = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ColumnUser = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ColumnCPU = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ColumnPriority = new System.Windows.Forms.DataGridViewComboBoxColumn();
			this.startButton = new System.Windows.Forms.Button();
			this.mainThreadBackgroundWorker = new System.ComponentModel.BackgroundWorker();
			this.tasktrayNotifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
			this.tasktrayContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.tasktrayHideToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.tasktrayShowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.tasktrayToolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
			this.tasktrayCloseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.stepLabel = new System.Windows.Forms.Label();
			this.secondNumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.mainStatusStrip.SuspendLayout();
			this.mainMenuStrip.SuspendLayout();
			this.dataContextMenuStrip.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.mainDataGridView)).BeginInit();
			this.tasktrayContextMenuStrip.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.secondNumericUpDown)).BeginInit();
			this.SuspendLayout();
			// 
			// mainStatusStrip
			// 
			this.mainStatusStrip.AutoSize = false;
			this.mainStatusStrip.GripMargin = new System.Windows.Forms.Padding(0);
			this.mainStatusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1});
			this.mainStatusStrip.Location = new System.Drawing.Point(0, 165);
			this.mainStatusStrip.Name = "mainStatusStrip";
			this.mainStatusStrip.Size = new System.Drawing.Size(392, 18);
			this.mainStatusStrip.TabIndex = 12;
			this.mainStatusStrip.Text = "statusStrip1";
			// 
			// toolStripStatusLabel1
			// 
			this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
			this.toolStripStatusLabel1.Size = new System.Drawing.Size(76, 13);
			this.toolStripStatusLabel1.Text = "Now Loading...";
			// 
			// mainMenuStrip
			// 
			this.mainMenuStrip.AutoSize = false;
			this.mainMenuStrip.GripMargin = new System.Windows.Forms.Padding(0);
			this.mainMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.listToolStripMenuItem,
            this.optionToolStripMenuItem,
            this.helpToolStripMenuItem});
			this.mainMenuStrip.Location = new System.Drawing.Point(0, 0);
			this.mainMenuStrip.Name = "mainMenuStrip";
			this.mainMenuStrip.Padding = new System.Windows.Forms.Padding(0);
			this.mainMenuStrip.Size = new System.Drawing.Size(392, 18);
			this.mainMenuStrip.TabIndex = 11;
			this.mainMenuStrip.Text = "menuStrip1";
			// 
			// fileToolStripMenuItem
			// 
			this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.reloadSettingToolStripMenuItem,
            this.saveSettingToolStripMenuItem,
            this.fileToolStripSeparator,
            this.closeToolStripMenuItem});
			this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
			this.fileToolStripMenuItem.Size = new System.Drawing.Size(36, 18);
			this.fileToolStripMenuItem.Text = "File";
			// 
			// reloadSettingToolStripMenuItem
			// 
			this.reloadSettingToolStripMenuItem.Name = "reloadSettingToolStripMenuItem";
			this.reloadSettingToolStripMenuItem.Padding = new System.Windows.Forms.Padding(0);
			this.reloadSettingToolStripMenuItem.Size = new System.Drawing.Size(145, 20);
			this.reloadSettingToolStripMenuItem.Text = "Reload Setting";
			this.reloadSettingToolStripMenuItem.Click += new System.EventHandler(this.reloadSettingToolStripMenuItem_Click);
			// 
			// saveSettingToolStripMenuItem
			// 
			this.saveSettingToolStripMenuItem.Name = "saveSettingToolStripMenuItem";
			this.saveSettingToolStripMenuItem.Padding = new System.Windows.Forms.Padding(0);
			this.saveSettingToolStripMenuItem.Size = new System.Drawing.Size(145, 20);
			this.saveSettingToolStripMenuItem.Text = "Save Setting";
			this.saveSettingToolStripMenuItem.Click += new System.EventHandler(this.saveSettingToolStripMenuItem_Click);
			// 
			// fileToolStripSeparator
			// 
			this.fileToolStripSeparator.Name = "fileToolStripSeparator";
			this.fileToolStripSeparator.Size = new System.Drawing.Size(142, 6);
			// 
			// closeToolStripMenuItem
			// 
			this.closeToolStripMenuItem.Name = "closeToolStripMenuItem";
			this.closeToolStripMenuItem.Padding = new System.Windows.Forms.Padding(0);
			this.closeToolStripMenuItem.Size = new System.Drawing.Size(145, 20);
			this.closeToolStripMenuItem.Text = "Close";
			this.closeToolStripMenuItem.Click += new System.EventHandler(this.closeToolStripMenuItem_Click);
			// 
			// listToolStripMenuItem
			// 
			this.listToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addListToolStripMenuItem,
            this.removeListToolStripMenuItem});
			this.listToolStripMenuItem.Name = "listToolStripMenuItem";
			this.listToolStripMenuItem.Size = new System.Drawing.Size(36, 18);
			this.listToolStripMenuItem.Text = "List";
			// 
			// addListToolStripMenuItem
			// 
			this.addListToolStripMenuItem.Enabled = false;
			this.addListToolStripMenuItem.Name = "addListToolStripMenuItem";
			this.addListToolStripMenuItem.Padding = new System.Windows.Forms.Padding(0);
			this.addListToolStripMenuItem.Size = new System.Drawing.Size(134, 20);
			this.addListToolStripMenuItem.Text = "Add List";
			this.addListToolStripMenuItem.Click += new System.EventHandler(this.addListToolStripMenuItem_Click);
			// 
			// removeListToolStripMenuItem
			// 
			this.removeListToolStripMenuItem.Enabled = false;
			this.removeListToolStripMenuItem.Name = "removeListToolStripMenuItem";
			this.removeListToolStripMenuItem.Padding = new System.Windows.Forms.Padding(0);
			this.removeListToolStripMenuItem.Size = new System.Drawing.Size(134, 20);
			this.removeListToolStripMenuItem.Text = "Remove List";
			this.removeListToolStripMenuItem.Click += new System.EventHandler(this.removeListToolStripMenuItem_Click);
			// 
			// optionToolStripMenuItem
			// 
			this.optionToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.startupToolStripMenuItem,
            this.minimizedToolStripMenuItem,
            this.locationSizeToolStripMenuItem,
            this.useTasktrayToolStripMenuItem});
			this.optionToolStripMenuItem.Name = "optionToolStripMenuItem";
			this.optionToolStripMenuItem.Size = new System.Drawing.Size(50, 18);
			this.optionToolStripMenuItem.Text = "Option";
			// 
			// startupToolStripMenuItem
			// 
			this.startupToolStripMenuItem.Name = "startupToolStripMenuItem";
			this.startupToolStripMenuItem.Size = new System.Drawing.Size(213, 22);
			this.startupToolStripMenuItem.Text = "起動時に実行";
			this.startupToolStripMenuItem.Click += new System.EventHandler(this.startupToolStripMenuItem_Click);
			// 
			// minimizedToolStripMenuItem
			// 
			this.minimizedToolStripMenuItem.Name = "minimizedToolStripMenuItem";
			this.minimizedToolStripMenuItem.Size = new System.Drawing.Size(213, 22);
			this.minimizedToolStripMenuItem.Text = "起動時に最小化";
			this.minimizedToolStripMenuItem.Click += new System.EventHandler(this.minimizedToolStripMenuItem_Click);
			// 
			// locationSizeToolStripMenuItem
			// 
			this.locationSizeToolStripMenuItem.Name = "locationSizeToolStripMenuItem";
			this.locationSizeToolStripMenuItem.Size = new System.Drawing.Size(213, 22);
			this.locationSizeToolStripMenuItem.Text = "起動時に位置＆サイズを復元";
			this.locationSizeToolStripMenuItem.Click += new System.EventHandler(this.locationSizeToolStripMenuItem_Click);
			// 
			// useTasktrayToolStripMenuItem
			// 
			this.useTasktrayToolStripMenuItem.Name = "useTasktrayToolStripMenuItem";
			this.useTasktrayToolStripMenuItem.Size = new System.Drawing.Size(213, 22);
			this.useTasktrayToolStripMenuItem.Text = "タスクトレイを使用";
			this.useTasktrayToolStripMenuItem.Click += new System.EventHandler(this.useTasktrayToolStripMenuItem_Click);
			// 
			// helpToolStripMenuItem
			// 
			this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.documentToolStripMenuItem,
            this.helpToolStripSeparator,
            this.aboutToolStripMenuItem});
			this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
			this.helpToolStripMenuItem.Size = new System.Drawing.Size(40, 18);
			this.helpToolStripMenuItem.Text = "Help";
			// 
			// documentToolStripMenuItem
			// 
			this.documentToolStripMenuItem.Name = "documentToolStripMenuItem";
			this.documentToolStripMenuItem.Padding = new System.Windows.Forms.Padding(0);
			this.documentToolStripMenuItem.Size = new System.Drawing.Size(121, 20);
			this.documentToolStripMenuItem.Text = "Document";
			this.documentToolStripMenuItem.Click += new System.EventHandler(this.documentToolStripMenuItem_Click);
			// 
			// helpToolStripSeparator
			// 
			this.helpToolStripSeparator.Name = "helpToolStripSeparator";
			this.helpToolStripSeparator.Size = new System.Drawing.Size(118, 6);
			// 
			// aboutToolStripMenuItem
			// 
			this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
			this.aboutToolStripMenuItem.Padding = new System.Windows.Forms.Padding(0);
			this.aboutToolStripMenuItem.Size = new System.Drawing.Size(121, 20);
			this.aboutToolStripMenuItem.Text = "About";
			this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
			// 
			// dataContextMenuStrip
			// 
			this.dataContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.dataAddListToolStripMenuItem,
            this.dataRemoveListToolStripMenuItem});
			this.dataContextMenuStrip.Name = "dataContextMenuStrip";
			this.dataContextMenuStrip.Size = new System.Drawing.Size(135, 48);
			// 
			// dataAddListToolStripMenuItem
			// 
			this.dataAddListToolStripMenuItem.Enabled = false;
			this.dataAddListToolStripMenuItem.Name = "dataAddListToolStripMenuItem";
			this.dataAddListToolStripMenuItem.Size = new System.Drawing.Size(134, 22);
			this.dataAddListToolStripMenuItem.Text = "Add List";
			this.dataAddListToolStripMenuItem.Click += new System.EventHandler(this.addListToolStripMenuItem_Click);
			// 
			// dataRemoveListToolStripMenuItem
			// 
			this.dataRemoveListToolStripMenuItem.Enabled = false;
			this.dataRemoveListToolStripMenuItem.Name = "dataRemoveListToolStripMenuItem";
			this.dataRemoveListToolStripMenuItem.Size = new System.Drawing.Size(134, 22);
			this.dataRemoveListToolStripMenuItem.Text = "Remove List";
			this.dataRemoveListToolStripMenuItem.Click += new System.EventHandler(this.removeListToolStripMenuItem_Click);
			// 
			// mainDataGridView
			// 
			this.mainDataGridView.AllowUserToAddRows = false;
			this.mainDataGridView.AllowUserToDeleteRows = false;
			this.mainDataGridView.AllowUserToResizeRows = false;
			this.mainDataGridView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.mainDataGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
			this.mainDataGridView.BackgroundColor = System.Drawing.SystemColors.Window;
			dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
			dataGridViewCellStyle1.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
			dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
			this.mainDataGridView.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
			this.mainDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.mainDataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ColumnCheck,
            this.ColumnProcess,
            this.ColumnUser,
            this.ColumnCPU,
            this.ColumnPriority});
			this.mainDataGridView.ContextMenuStrip = this.dataContextMenuStrip;
			dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
			dataGridViewCellStyle2.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
			dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
			this.mainDataGridView.DefaultCellStyle = dataGridViewCellStyle2;
			this.mainDataGridView.Location = new System.Drawing.Point(0, 20);
			this.mainDataGridView.Margin = new System.Windows.Forms.Padding(2);
			this.mainDataGridView.MultiSelect = false;
			this.mainDataGridView.Name = "mainDataGridView";
			dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Control;
			dataGridViewCellStyle3.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.WindowText;
			dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
			this.mainDataGridView.RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
			this.mainDataGridView.RowHeadersVisible = false;
			this.mainDataGridView.RowTemplate.Height = 21;
			this.mainDataGridView.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.mainDataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.mainDataGridView.Size = new System.Drawing.Size(392, 121);
			this.mainDataGridView.TabIndex = 101;
			this.mainDataGridView.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.mainDataGridView_CellContentClick);
			// 
			// ColumnCheck
			// 
			this.ColumnCheck.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
			this.ColumnCheck.HeaderText = "on/off";
			this.ColumnCheck.MinimumWidth = 48;
			this.ColumnCheck.Name = "ColumnCheck";
			this.ColumnCheck.Width = 48;
			// 
			// ColumnProcess
			// 
			this.ColumnProcess.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.ColumnProcess.HeaderText = "Process";
			this.ColumnProcess.Name = "ColumnProcess";
			// 
			// ColumnUser
			// 
			this.ColumnUser.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
			this.ColumnUser.HeaderText = "User";
			this.ColumnUser.MinimumWidth = 60;
			this.ColumnUser.Name = "ColumnUser";
			this.ColumnUser.Width = 80;
			// 
			// ColumnCPU
			// 
			this.ColumnCPU.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
			this.ColumnCPU.HeaderText = "CPU";
			this.ColumnCPU.MinimumWidth = 50;
			this.ColumnCPU.Name = "ColumnCPU";
			this.ColumnCPU.Width = 50;
			// 
			// ColumnPriority
			// 
			this.ColumnPriority.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
			this.ColumnPriority.HeaderText = "Priority";
			this.ColumnPriority.Items.AddRange(new object[] {
            "Idle",
            "Below Normal",
            "Normal",
            "Above Normal",
            "High",
            "RealTime",
            "Exit",
            "Non"});
			this.ColumnPriority.MinimumWidth = 100;
			this.ColumnPriority.Name = "ColumnPriority";
			// 
			// startButton
			// 
			this.startButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.startButton.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.startButton.ForeColor = System.Drawing.SystemColors.ControlText;
			this.startButton.Location = new System.Drawing.Point(317, 143);
			this.startButton.Margin = new System.Windows.Forms.Padding(2);
			this.startButton.Name = "startButton";
			this.startButton.Size = new System.Drawing.Size(75, 20);
			this.startButton.TabIndex = 104;
			this.startButton.Text = "Start";
			this.startButton.UseVisualStyleBackColor = true;
			this.startButton.Click += new System.EventHandler(this.startButton_Click);
			// 
			// mainThreadBackgroundWorker
			// 
			this.mainThreadBackgroundWorker.WorkerReportsProgress = true;
			this.mainThreadBackgroundWorker.WorkerSupportsCancellation = true;
			this.mainThreadBackgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.mainThreadBackgroundWorker_DoWork);
			this.mainThreadBackgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.mainThreadBackgroundWorker_RunWorkerCompleted);
			// 
			// tasktrayNotifyIcon
			// 
			this.tasktrayNotifyIcon.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
			this.tasktrayNotifyIcon.ContextMenuStrip = this.tasktrayContextMenuStrip;
			this.tasktrayNotifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("tasktrayNotifyIcon.Icon")));
			this.tasktrayNotifyIcon.Text = "Process Limiter";
			this.tasktrayNotifyIcon.Visible = true;
			this.tasktrayNotifyIcon.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.tasktrayNotifyIcon_MouseDoubleClick);
			// 
			// tasktrayContextMenuStrip
			// 
			this.tasktrayContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tasktrayHideToolStripMenuItem,
            this.tasktrayShowToolStripMenuItem,
            this.tasktrayToolStripSeparator,
            this.tasktrayCloseToolStripMenuItem});
			this.tasktrayContextMenuStrip.Name = "tasktrayContextMenuStrip";
			this.tasktrayContextMenuStrip.Size = new System.Drawing.Size(100, 70);
			// 
			// tasktrayHideToolStripMenuItem
			// 
			this.tasktrayHideToolStripMenuItem.Name = "tasktrayHideToolStripMenuItem";
			this.tasktrayHideToolStripMenuItem.Padding = new System.Windows.Forms.Padding(0);
			this.tasktrayHideToolStripMenuItem.Size = new System.Drawing.Size(99, 20);
			this.tasktrayHideToolStripMenuItem.Text = "Hide";
			this.tasktrayHideToolStripMenuItem.Click += new System.EventHandler(this.tasktrayHideToolStripMenuItem_Click);
			// 
			// tasktrayShowToolStripMenuItem
			// 
			this.tasktrayShowToolStripMenuItem.Name = "tasktrayShowToolStripMenuItem";
			this.tasktrayShowToolStripMenuItem.Padding = new System.Windows.Forms.Padding(0);
			this.tasktrayShowToolStripMenuItem.Size = new System.Drawing.Size(99, 20);
			this.tasktrayShowToolStripMenuItem.Text = "Open";
			this.tasktrayShowToolStripMenuItem.Click += new System.EventHandler(this.tasktrayShowToolStripMenuItem_Click);
			// 
			// tasktrayToolStripSeparator
			// 
			this.tasktrayToolStripSeparator.Name = "tasktrayToolStripSeparator";
			this.tasktrayToolStripSeparator.Size = new System.Drawing.Size(96, 6);
			// 
			// tasktrayCloseToolStripMenuItem
			// 
			this.tasktrayCloseToolStripMenuItem.Name = "tasktrayCloseToolStripMenuItem";
			this.tasktrayCloseToolStripMenuItem.Padding = new System.Windows.Forms.Padding(0);
			this.tasktrayCloseToolStripMenuItem.Size = new System.Drawing.Size(99, 20);
			this.tasktrayCloseToolStripMenuItem.Text = "Close";
			this.tasktrayCloseToolStripMenuItem.Click += new System.EventHandler(this.closeToolStripMenuItem_Click);
			// 
			// stepLabel
			// 
			this.stepLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.stepLabel.AutoSize = true;
			this.stepLabel.Location = new System.Drawing.Point(194, 147);
			this.stepLabel.Margin = new System.Windows.Forms.Padding(2);
			this.stepLabel.Name = "stepLabel";
			this.stepLabel.Size = new System.Drawing.Size(73, 12);
			this.stepLabel.TabIndex = 102;
			this.stepLabel.Text = "Step(Second)";
			// 
			// secondNumericUpDown
			// 
			this.secondNumericUpDown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.secondNumericUpDown.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.secondNumericUpDown.Location = new System.Drawing.Point(271, 144);
			this.secondNumericUpDown.Margin = new System.Windows.Forms.Padding(2);
			this.secondNumericUpDown.Maximum = new decimal(new int[] {
            600,
            0,
            0,
            0});
			this.secondNumericUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.secondNumericUpDown.Name = "secondNumericUpDown";
			this.secondNumericUpDown.Size = new System.Drawing.Size(42, 19);
			this.secondNumericUpDown.TabIndex = 103;
			this.secondNumericUpDown.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
			// 
			// FormMain
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(392, 183);
			this.Controls.Add(this.mainMenuStrip);
			this.Controls.Add(this.mainStatusStrip);
			this.Controls.Add(this.mainDataGridView);
			this.Controls.Add(this.startButton);
			this.Controls.Add(this.secondNumericUpDown);
			this.Controls.Add(this.stepLabel);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Location = new System.Drawing.Point(10, 10);
			this.MinimumSize = new System.Drawing.Size(280, 128);
			this.Name = "FormMain";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Process Limiter";
			this.Load += new System.EventHandler(this.FormMain_Load);
			this.SizeChanged += new System.EventHandler(this.FormMain_SizeChanged);
			this.mainStatusStrip.ResumeLayout(false);
			this.mainStatusStrip.PerformLayout();
			this.mainMenuStrip.ResumeLayout(false);
			this.mainMenuStrip.PerformLayout();
			this.dataContextMenuStrip.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.mainDataGridView)).EndInit();
			this.tasktrayContextMenuStrip.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.secondNumericUpDown)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
		public StatusStrip mainStatusStrip;
		private ToolStripStatusLabel toolStripStatusLabel1;
		private MenuStrip mainMenuStrip;
		private DataGridView mainDataGridView;
		private Button startButton;
		private ToolStripMenuItem fileToolStripMenuItem;
		private ToolStripMenuItem reloadSettingToolStripMenuItem;
		private ToolStripMenuItem saveSettingToolStripMenuItem;
		private ToolStripMenuItem closeToolStripMenuItem;
		private ToolStripSeparator helpToolStripSeparator;
		private ToolStripMenuItem listToolStripMenuItem;
		private ToolStripMenuItem addListToolStripMenuItem;
		private ToolStripMenuItem removeListToolStripMenuItem;
		private ToolStripMenuItem optionToolStripMenuItem;
		private ToolStripMenuItem startupToolStripMenuItem;
		private ToolStripMenuItem locationSizeToolStripMenuItem;
		private ToolStripMenuItem useTasktrayToolStripMenuItem;
		private ToolStripMenuItem helpToolStripMenuItem;
		private ToolStripMenuItem documentToolStripMenuItem;
		private ToolStripMenuItem aboutToolStripMenuItem;
		private ToolStripSeparator fileToolStripSeparator;
		private ContextMenuStrip dataContextMenuStrip;
		private ToolStripMenuItem dataAddListToolStripMenuItem;
		private ToolStripMenuItem dataRemoveListToolStripMenuItem;
		private ContextMenuStrip tasktrayContextMenuStrip;
		private ToolStripMenuItem tasktrayShowToolStripMenuItem;
		private ToolStripMenuItem tasktrayHideToolStripMenuItem;
		private ToolStripMenuItem tasktrayCloseToolStripMenuItem;
		private ToolStripSeparator tasktrayToolStripSeparator;
		private BackgroundWorker mainThreadBackgroundWorker;
		private System.Windows.Forms.NotifyIcon tasktrayNotifyIcon;
		private Label stepLabel;
		private NumericUpDown secondNumericUpDown;
		private DataGridViewCheckBoxColumn ColumnCheck;
		private DataGridViewTextBoxColumn ColumnProcess;
		private DataGridViewTextBoxColumn ColumnUser;
		private DataGridViewTextBoxColumn ColumnCPU;
		/// <summary>
		/// The Priority combo items are the strings the worker acts on: Exit kills the process, Non
		/// leaves it alone, and the others are parsed as ProcessPriorityClass names after their
		/// spaces are removed.
		/// </summary>
		private DataGridViewComboBoxColumn ColumnPriority;
		private ToolStripMenuItem minimizedToolStripMenuItem;

		/// <summary>
		/// Unlocks the grid and the reload, add and remove items, both in the menu bar and in the
		/// grid's context menu; called on Load and when monitoring stops.
		/// </summary>
		private void mainDataGridView_active() {
			mainDataGridView.ReadOnly = false;
			mainDataGridView.AllowUserToDeleteRows = true;

			reloadSettingToolStripMenuItem.Enabled = true;
			addListToolStripMenuItem.Enabled = true;
			removeListToolStripMenuItem.Enabled = true;
			dataAddListToolStripMenuItem.Enabled = true;
			dataRemoveListToolStripMenuItem.Enabled = true;
		}

		/// <summary>
		/// Reverses mainDataGridView_active while monitoring; reload is blocked too, because
		/// loadSetting clears and refills the rows the worker iterates.
		/// </summary>
		private void mainDataGridView_inactive() {
			mainDataGridView.ReadOnly = true;
			mainDataGridView.AllowUserToDeleteRows = false;

			reloadSettingToolStripMenuItem.Enabled = false;
			addListToolStripMenuItem.Enabled = false;
			removeListToolStripMenuItem.Enabled = false;
			dataAddListToolStripMenuItem.Enabled = false;
			dataRemoveListToolStripMenuItem.Enabled = false;
		}

        /// <summary>
        /// Toggles monitoring based on the button's text, which is the run state read by the
        /// worker's completion handler and by CellContentClick, so the literals "Start" and "Stop"
        /// must stay the same in all those places.
        /// </summary>
        private void startProcessCheck() {
			if( startButton.Text == "Start" ) {
				mainDataGridView_inactive();

				startButton.Text = "Stop";
				startButton.ForeColor = Color.DarkRed;

				// CancelAsync only sets a cancellation request on the worker and returns without
				// waiting for it to finish; a run still ending starts the new one when it completes.
				if( mainThreadBackgroundWorker.IsBusy ) {
					mainThreadBackgroundWorker.CancelAsync();
				} else {
					mainThreadBackgroundWorker.RunWorkerAsync();
				}
			} else {
				mainDataGridView_active();

				startButton.Text = "Start";
				startButton.ForeColor = SystemColors.ControlText;
				// Only requests cancellation; the loop sees it within about 100 ms, at its next
				// check of CancellationPending.
				mainThreadBackgroundWorker.CancelAsync();
			}
        }

		/// <summary>
		/// Writes the options, the window bounds and every grid row to filename in the executable's
		/// folder; returns 1 on success, or 0 after showing the exception message.
		/// </summary>
		private int saveSetting(string filename) {
			string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			path = path +"\\"+ filename;

			XmlTextWriter writer = null ;

			// write
			try {
				// xml
				// written to memory first, so that a failed save leaves the file as it was
				MemoryStream stream = new MemoryStream();
				writer = new XmlTextWriter(stream, System.Text.Encoding.GetEncoding("utf-8"));
				writer.Formatting = Formatting.Indented;
				writer.WriteStartDocument();

				// setting
				writer.WriteStartElement("Setting");

				// -- option
				writer.WriteStartElement("Option");
				writer.WriteElementString("Startup", Convert.ToString(startupToolStripMenuItem.Checked));
				writer.WriteElementString("Minimized", Convert.ToString(minimizedToolStripMenuItem.Checked));
				writer.WriteElementString("Tasktray", Convert.ToString(useTasktrayToolStripMenuItem.Checked));
				// LocationSize is written before the bounds on purpose, because loadSetting tests
				// that flag child by child and needs it set before it reaches them.
				writer.WriteElementString("LocationSize", Convert.ToString(locationSizeToolStripMenuItem.Checked));
				// Bounds are saved whatever LocationSize is; loadSetting applies them only when it
				// is checked.
				writer.WriteElementString("WindowLocationX", Convert.ToString(this.Left));
				writer.WriteElementString("WindowLocationY", Convert.ToString(this.Top));
				// The key spellings WIndowWidth and WIndowHeight must match loadSetting exactly,
				// or the values are ignored on load.
				writer.WriteElementString("WIndowWidth", Convert.ToString(this.Width));
				writer.WriteElementString("WIndowHeight", Convert.ToString(this.Height));
				writer.WriteEndElement() ;

				// -- list
				int rowCount = mainDataGridView.RowCount;
				// Columns 0 to 4 are ColumnCheck to ColumnPriority in the order the designer adds
				// them, so reordering columns changes the saved fields.
				for(int index=0; index<rowCount; ++index) {
					writer.WriteStartElement("List");
					// A cell with no value throws here; the catch then reports the error and
					// returns 0 before the file is touched.
					writer.WriteElementString("Check", mainDataGridView[0, index].Value.ToString());
					writer.WriteElementString("Process", mainDataGridView[1, index].Value.ToString());
					writer.WriteElementString("User", mainDataGridView[2, index].Value.ToString());
					writer.WriteElementString("CPU", mainDataGridView[3, index].Value.ToString());
					writer.WriteElementString("Priority", mainDataGridView[4, index].Value.ToString());
					writer.WriteEndElement() ;
				}
				writer.WriteEndElement() ;

				writer.WriteEndDocument();
				writer.Flush();
				// The file is replaced only here, after the whole document has been built without
				// error.
				File.WriteAllBytes(path, stream.ToArray());
			} catch( Exception e ) {
				MessageBox.Show(e.Message, "Error");
				return 0 ;
			} finally{
				// close the writer.
				if( writer != null ) {
					// The writer is closed on both the success and failure paths, so its stream
					// is never left open.
					writer.Close();
				}
			}

			return 1;
		}

		/// <summary>
		/// Clears the grid, then refills it and the option checks from filename; returns 0 if the
		/// file does not exist, leaving the grid empty, and 1 otherwise.
		/// </summary>
		private int loadSetting(string filename) {
			string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			path = path +"\\"+ filename;

			// dataGridView clear
			mainDataGridView.Rows.Clear();

			// check exists file
			if( File.Exists(path) ) {
				// read.
				XmlDocument xmldoc = new XmlDocument();
				// With no resolver, external references such as a DTD are not fetched while the
				// file loads.
				xmldoc.XmlResolver = null;
				xmldoc.Load(path);

				// parse
				foreach( XmlElement element in xmldoc.DocumentElement.ChildNodes ) {
					// -- option
					if( "Option" == element.Name ) {
						// The foreach casts every child to XmlElement, so a comment or text node
						// inside Option or List throws InvalidCastException.
						foreach( XmlElement child in element.ChildNodes ) {
							string key = child.Name;
							if( key == "Startup" ) {
								startupToolStripMenuItem.Checked = Convert.ToBoolean(child.InnerText);
							}
							if( key == "Minimized" ) {
								minimizedToolStripMenuItem.Checked = Convert.ToBoolean(child.InnerText);
							}
							if( key == "Tasktray" ) {
								useTasktrayToolStripMenuItem.Checked = Convert.ToBoolean(child.InnerText);
							}
							if( key == "LocationSize" ) {
								locationSizeToolStripMenuItem.Checked = Convert.ToBoolean(child.InnerText);
							}

							// The flag is tested per child, so bounds apply only if LocationSize
							// came earlier in the same Option element, as saveSetting writes it,
							// or was already checked.
							if( CheckState.Checked == locationSizeToolStripMenuItem.CheckState ) {
								if( key == "WindowLocationX" ) {
									// Mono centres a CenterScreen window after Load; the saved place wins.
									this.StartPosition = FormStartPosition.Manual;
									this.Left = Convert.ToInt32(child.InnerText);
								}
								if( key == "WindowLocationY" ) {
									this.Top = Convert.ToInt32(child.InnerText);
								}
								if( key == "WIndowWidth" ) {
									this.Width = Convert.ToInt32(child.InnerText);
								}
								if( key == "WIndowHeight" ) {
									this.Height = Convert.ToInt32(child.InnerText);
								}
							}
						}
					}

					// -- list
					if( "List" == element.Name ) {
						// Missing child elements keep these defaults, the same values
						// addListToolStripMenuItem uses; unknown elements are ignored.
						string[] buff = new string[5];
						buff[0] = "True"; buff[1] = "notepad"; buff[2] = "ALL"; buff[3] = "0"; buff[4] = "Non";
						foreach( XmlElement child in element.ChildNodes ) {
							string key = child.Name;
							if( key == "Check" ) { buff[0] = child.InnerText; }
							if( key == "Process" ) { buff[1] = child.InnerText; }
							if( key == "User" ) { buff[2] = child.InnerText; }
							if( key == "CPU" ) { buff[3] = child.InnerText; }
							if( key == "Priority" ) { buff[4] = child.InnerText; }
						}
						// Rows.Add with a string array fills the cells in column order, so the
						// five fields must match the five columns.
						mainDataGridView.Rows.Add(buff);
					}
				}
			} else {
				return 0;
			}

			return 1;
		}

		/// <summary>
		/// Applies setting.xml to the form first, then the tray, minimize and auto-start options in
		/// that order, so each option reads the checks that were just loaded.
		/// </summary>
		private void FormMain_Load(object sender, EventArgs e) {
            const bool ACTIVE = true;

			// Mono raises Load again whenever the handle is recreated, as a change of
			// ShowInTaskbar does; this runs once, as on .NET.
			this.Load -= new System.EventHandler(this.FormMain_Load);

			mainDataGridView_active();

			// When the file is missing, the options stay unchecked, the grid stays empty, and the
			// status keeps its designer text.
			if( loadSetting("setting.xml") != 0 ) {
				string buff = string.Format("{0} : [log]Load Setting.", Module1.GetDateTime());
				toolStripStatusLabel1.Text = buff;
			}

			// タスクトレイを使用する
			if( ACTIVE == useTasktrayToolStripMenuItem.Checked ) {
				ShowInTaskbar = false;
				tasktrayNotifyIcon.Visible = true;
			} else {
				ShowInTaskbar = true;
				tasktrayNotifyIcon.Visible = false;
			}

			// 起動時に最小化
			if( ACTIVE == minimizedToolStripMenuItem.Checked ) {
				WindowState = FormWindowState.Minimized;
			}

			// 起動時に処理を開始する
			if( ACTIVE == startupToolStripMenuItem.Checked ) {
				string buff = string.Format("{0} : [log]Start Monitoring.", Module1.GetDateTime());
				toolStripStatusLabel1.Text = buff;
				// The button still reads "Start" here, so startProcessCheck locks the grid and
				// starts the worker.
				startProcessCheck();
			}
		}

		/// <summary>
		/// With the tray option on, minimizing hides the window so only the tray icon remains; the
		/// tray's double-click or its Open item shows it again.
		/// </summary>
		private void FormMain_SizeChanged(object sender, EventArgs e) {
            const bool ACTIVE = true;

            if (WindowState == FormWindowState.Minimized) {
				if( ACTIVE == useTasktrayToolStripMenuItem.Checked ) {
					Visible = false;
				}
				WindowState = FormWindowState.Minimized;
            }
        }

		/// <summary>
		/// Double-click toggles the window: a minimized one is shown, restored and focused, and a
		/// normal or maximized one is hidden and minimized.
		/// </summary>
		private void tasktrayNotifyIcon_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e) {
			if( WindowState==FormWindowState.Minimized ) {
				Visible = true;
				WindowState = FormWindowState.Normal;
				Activate();
			} else if( FormWindowState.Normal==WindowState ) {
				Visible = false;
				WindowState = FormWindowState.Minimized;
			} else if( FormWindowState.Maximized==WindowState ) {
				Visible = false;
				WindowState = FormWindowState.Minimized;
			}
		}

		private void tasktrayShowToolStripMenuItem_Click(object sender, EventArgs e) {
            Visible = true;
            WindowState = FormWindowState.Normal;
			Activate();
		}

		private void tasktrayHideToolStripMenuItem_Click(object sender, EventArgs e) {
			Visible = false;
            WindowState = FormWindowState.Minimized;
		}

		/// <summary>
		/// Only warns; the grid is already read-only while running, so the click edits nothing.
		/// </summary>
		private void mainDataGridView_CellContentClick(object sender, DataGridViewCellEventArgs e) {
			if( startButton.Text == "Stop" ) {
				MessageBox.Show("Running can not be edited.");
			}
		}

		/// <summary>
		/// Reloads from disk and discards unsaved grid edits, because loadSetting clears the rows
		/// first.
		/// </summary>
		private void reloadSettingToolStripMenuItem_Click(object sender, EventArgs e) {
			string buff = null;
			if( loadSetting("setting.xml") != 0 ) {
				buff = string.Format("{0} : [log]Load Setting.", Module1.GetDateTime());
			} else {
				buff = string.Format("{0} : [error]Failed to save the setting.", Module1.GetDateTime());
			}
			toolStripStatusLabel1.Text = buff;
		}

		private void saveSettingToolStripMenuItem_Click(object sender, EventArgs e) {
			string buff = null;
			if( saveSetting("setting.xml") != 0 ) {
				buff = string.Format("{0} : [log]Save Setting.", Module1.GetDateTime());
			} else {
				buff = string.Format("{0} : [error]Failed to save the setting.", Module1.GetDateTime());
			}
			toolStripStatusLabel1.Text = buff;
		}

		private void closeToolStripMenuItem_Click(object sender, EventArgs e) {
			Close();
		}

		/// <summary>
		/// Appends a row with the defaults loadSetting uses for missing fields; with Non as its
		/// priority, the row changes nothing until it is edited.
		/// </summary>
		private void addListToolStripMenuItem_Click(object sender, EventArgs e) {
			string[] buff = new string[5];
			buff[0] = "True"; buff[1] = "notepad"; buff[2] = "ALL"; buff[3] = "0"; buff[4] = "Non";
			mainDataGridView.Rows.Add(buff);

			string log = string.Format("{0} : [log]Add Iist.", Module1.GetDateTime());
			toolStripStatusLabel1.Text = log;
		}

		/// <summary>
		/// MultiSelect is off, so at most one row is selected and removed.
		/// </summary>
		private void removeListToolStripMenuItem_Click(object sender, EventArgs e) {
			foreach(DataGridViewRow rowBuff in mainDataGridView.SelectedRows ) {
				mainDataGridView.Rows.Remove(rowBuff);
			}
		}

		/// <summary>
		/// Each option toggle flips its check and saves the whole setting at once, including the
		/// grid rows and the current window bounds.
		/// </summary>
		private void startupToolStripMenuItem_Click(object sender, EventArgs e) {
            const bool ACTIVE = true;

			if( ACTIVE == startupToolStripMenuItem.Checked ) {
				startupToolStripMenuItem.Checked = false;
			} else {
				startupToolStripMenuItem.Checked = true;
			}

			saveSetting("setting.xml");
			string log = string.Format("{0} : [log]Save Setting.", Module1.GetDateTime());
			toolStripStatusLabel1.Text = log;
		}

		private void locationSizeToolStripMenuItem_Click(object sender, EventArgs e) {
            const bool ACTIVE = true;

			if( ACTIVE == locationSizeToolStripMenuItem.Checked ) {
				locationSizeToolStripMenuItem.Checked = false;
			} else {
				locationSizeToolStripMenuItem.Checked = true;
			}

			saveSetting("setting.xml");
			string log = string.Format("{0} : [log]Save Setting.", Module1.GetDateTime());
			toolStripStatusLabel1.Text = log;
		}

		/// <summary>
		/// Also switches between tray icon and taskbar button immediately, as FormMain_Load does at
		/// start.
		/// </summary>
		private void useTasktrayToolStripMenuItem_Click(object sender, EventArgs e) {
            const bool ACTIVE = true;

			if( ACTIVE == useTasktrayToolStripMenuItem.Checked ) {
				useTasktrayToolStripMenuItem.Checked = false;

				tasktrayNotifyIcon.Visible = false;
				ShowInTaskbar = true;
			} else {
				useTasktrayToolStripMenuItem.Checked = true;

				tasktrayNotifyIcon.Visible = true;
				ShowInTaskbar = false;
			}

			saveSetting("setting.xml");
			string log = string.Format("{0} : [log]Save Setting.", Module1.GetDateTime());
			toolStripStatusLabel1.Text = log;
		}

		private void documentToolStripMenuItem_Click(object sender, EventArgs e) {
			System.Diagnostics.Process.Start("http://docs.example/index.php/document/processlimiter");
		}

		private void aboutToolStripMenuItem_Click(object sender, EventArgs e) {
			About aboutDialog = new About();
			aboutDialog.ShowDialog(this);
		}

		/// <summary>
		/// The log line is chosen before startProcessCheck flips the text, so it names the action
		/// being taken.
		/// </summary>
		private void startButton_Click(object sender, EventArgs e) {
			string log = null;
			if( startButton.Text == "Start" ) {
				log = string.Format("{0} : [log]Start Monitoring.", Module1.GetDateTime());
			} else {
				log = string.Format("{0} : [log]Stop Monitoring.", Module1.GetDateTime());
			}
			toolStripStatusLabel1.Text = log;

			startProcessCheck();
		}

		/// <summary>
		/// Runs until Stop. Once a step, each checked row's processes whose CPU use over the step
		/// is at or above the row's CPU get the row's priority, or are ended by Exit.
		/// </summary>
		private void mainThreadBackgroundWorker_DoWork(object sender, DoWorkEventArgs e) {
			BackgroundWorker worker = (BackgroundWorker)sender;
			// Maps each process id to the CPU time seen at the previous step; an id absent from it
			// gets usage 0 this step, so only rows with CPU 0 act on newly seen processes.
			Dictionary<int, TimeSpan> lastTimes = new Dictionary<int, TimeSpan>();
			DateTime lastCheck = DateTime.Now;

			while( !worker.CancellationPending ) {
				// CPU use as a share of all processors since the last check
				DateTime now = DateTime.Now;
				// Example: a 5 s step on 4 processors gives elapsed 20000, and a process that used
				// 2000 ms of CPU time meanwhile scores 2000 * 100 / 20000 = 10.
				double elapsed = (now - lastCheck).TotalMilliseconds * Environment.ProcessorCount;
				// Holds only the processes seen this step, so the ids of ended processes drop out
				// when it replaces lastTimes.
				Dictionary<int, TimeSpan> times = new Dictionary<int, TimeSpan>();
				// the grid is read-only while this runs
				foreach( DataGridViewRow gridRow in mainDataGridView.Rows ) {
					string[] row = new string[5];
					for( int index=0; index<5; ++index ) {
						row[index] = Convert.ToString(gridRow.Cells[index].Value);
					}
					bool check;
					int cpu;
					// Skips rows whose check is unparsable or false, or whose CPU is not an
					// integer; row[1] is the name given to GetProcessesByName, which takes it
					// without an extension.
					if( !bool.TryParse(row[0], out check) || !check || !int.TryParse(row[3], out cpu) ) {
						continue;
					}
					foreach( Process process in Process.GetProcessesByName(row[1]) ) {
						// a process that ends or refuses access meanwhile is passed over
						try {
							TimeSpan time = process.TotalProcessorTime;
							TimeSpan lastTime;
							double usage = 0;
							if( lastTimes.TryGetValue(process.Id, out lastTime) ) {
								usage = (time - lastTime).TotalMilliseconds * 100 / elapsed;
							}
							// Stored before the filters, so a process skipped for low usage or for
							// another user still gets a baseline for the next step.
							times[process.Id] = time;

							if( usage < cpu ) {
								continue;
							}
							// ALL matches every user; otherwise the text must equal the string
							// Module1.GetProcessUser returns for this id.
							if( row[2] != "ALL" && row[2] != Module1.GetProcessUser(process.Id) ) {
								continue;
							}
							if( row[4] == "Exit" ) {
								process.Kill();
							} else if( row[4] != "Non" ) {
								// Combo texts map to enum names once their spaces are removed,
								// e.g. "Below Normal" becomes BelowNormal; a text that names no
								// member throws, and the catch swallows it.
								process.PriorityClass = (ProcessPriorityClass)Enum.Parse(typeof(ProcessPriorityClass), row[4].Replace(" ", ""));
							}
						} catch( Exception ) {
						}
					}
				}
				// Swapped in after all rows, so two rows naming the same process both compare
				// against the previous step's time.
				lastTimes = times;
				lastCheck = now;

				// wait for the next step in short slices, so that Stop takes effect at once
				DateTime next = now.AddSeconds((double)secondNumericUpDown.Value);
				while( DateTime.Now < next && !worker.CancellationPending ) {
					System.Threading.Thread.Sleep(100);
				}
			}
		}

		/// <summary>
		/// Stop sets the text back to Start before cancelling, so a normal stop does not restart; a
		/// run that ended with an exception is not restarted either.
		/// </summary>
		private void mainThreadBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
			// Start was pressed again while the stopped run was ending
			if( e.Error == null && startButton.Text == "Stop" ) {
				mainThreadBackgroundWorker.RunWorkerAsync();
			}
		}

		/// <summary>
		/// Same pattern as the other option toggles; the new check takes effect at the next start.
		/// </summary>
		private void minimizedToolStripMenuItem_Click(object sender, EventArgs e) {
			const bool ACTIVE = true;

			if( ACTIVE == minimizedToolStripMenuItem.Checked ) {
				minimizedToolStripMenuItem.Checked = false;
			} else {
				minimizedToolStripMenuItem.Checked = true;
			}

			saveSetting("setting.xml");
			string log = string.Format("{0} : [log]Save Setting.", Module1.GetDateTime());
			this.toolStripStatusLabel1.Text = log;
		}
	}
}
