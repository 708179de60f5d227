/*
 * Static one-line wrappers over WinForms, resource, console, random and Serilog calls. Each passes
 * its arguments to a single constructor, property setter or method on the given object, and
 * returns the result where there is one. A layout is built with them in a fixed pattern: create
 * controls, suspend layout and begin initialization, set properties, add children to their
 * parents, then end initialization and resume layout. The wrappers do no checks and share no
 * state, so a null target throws when its member is used. The one stateful type is EventItem, a
 * tree node that carries an EventString.
 */
using Serilog.Events;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using TwitchSpeaker.Enums;
using Timer = System.Windows.Forms.Timer;

public partial class MainForm : System.Windows.Forms.Form
{
	/// <summary>
	/// Tag is user data that the timer itself never reads. GetTimerTag returns the same reference,
	/// and the caller must cast it back.
	/// </summary>
	internal static void SetTimerTag(Timer timer, object tag)
	{
		timer.Tag = tag;
	}

	/// <summary>
	/// A WinForms timer raises Tick on the UI thread's message loop every Interval. Starting an
	/// already running timer keeps it running.
	/// </summary>
	internal static void StartTimer(Timer timer)
	{
		timer.Start();
	}

	internal static void PrintLine(string text)
	{
		Console.WriteLine(text);
	}

	internal static object GetTimerTag(Timer timer)
	{
		return timer.Tag;
	}

	internal static void RunProcessor(AudioDeviceNotifier service)
	{
		service.RefreshDevices();
	}

	/// <summary>
	/// Removes only leading and trailing white space, so "  hi there " becomes "hi there", and an
	/// all-blank string becomes empty.
	/// </summary>
	internal static string TrimText(string text)
	{
		return text.Trim();
	}

	/// <summary>
	/// AddRange appends after any existing items, in array order. Each item is shown through its
	/// ToString unless a display member is set.
	/// </summary>
	internal static void AddListItems(ListBox.ObjectCollection items, object[] values)
	{
		items.AddRange(values);
	}

	/// <summary>
	/// Adding the same delegate twice makes it run twice on close. RemoveClosedHandler drops one
	/// subscription per call, and removing a handler that was never added does nothing.
	/// </summary>
	internal static void AddClosedHandler(Form form, EventHandler handler)
	{
		form.Closed += handler;
	}

	internal static void RemoveClosedHandler(Form form, EventHandler handler)
	{
		form.Closed -= handler;
	}

	/// <summary>
	/// A Container disposes every component added to it when it is itself disposed. The context
	/// menu and tooltip factories take such a container so that they share its lifetime.
	/// </summary>
	internal static System.ComponentModel.Container CreateContainer()
	{
		return new System.ComponentModel.Container();
	}

	/// <summary>
	/// Looks up resources embedded for the given type. GetResourceObject and GetResourceString read
	/// through the manager this returns.
	/// </summary>
	internal static ComponentResourceManager CreateResourceManager(Type type)
	{
		return new ComponentResourceManager(type);
	}

	/// <summary>
	/// The factories from here on return new, unparented objects. A control shows nothing until it
	/// is added to a parent through AddControl or AddTableControl.
	/// </summary>
	internal static ToolStrip CreateToolStrip()
	{
		return new ToolStrip();
	}

	internal static ToolStripDropDownButton CreateDropDownButton()
	{
		return new ToolStripDropDownButton();
	}

	internal static ToolStripMenuItem CreateMenuItem()
	{
		return new ToolStripMenuItem();
	}

	internal static ToolStripSeparator CreateSeparator()
	{
		return new ToolStripSeparator();
	}

	internal static ToolStripButton CreateToolButton()
	{
		return new ToolStripButton();
	}

	internal static ContextMenuStrip CreateContextMenuStrip(System.ComponentModel.IContainer container)
	{
		return new ContextMenuStrip(container);
	}

	internal static TabControl CreateTabControl()
	{
		return new TabControl();
	}

	internal static TabPage CreateTabPage()
	{
		return new TabPage();
	}

	internal static TreeView CreateTreeView()
	{
		return new TreeView();
	}

	internal static ListBox CreateListBox()
	{
		return new ListBox();
	}

	internal static GroupBox CreateGroupBox()
	{
		return new GroupBox();
	}

	internal static ListView CreateListView()
	{
		return new ListView();
	}

	internal static ColumnHeader CreateColumnHeader()
	{
		return new ColumnHeader();
	}

	internal static Label CreateLabel()
	{
		return new Label();
	}

	internal static ComboBox CreateComboBox()
	{
		return new ComboBox();
	}

	internal static CheckBox CreateCheckBox()
	{
		return new CheckBox();
	}

	internal static TextBox CreateTextBox()
	{
		return new TextBox();
	}

	internal static NumericUpDown CreateNumericUpDown()
	{
		return new NumericUpDown();
	}

	internal static Button CreateButton()
	{
		return new Button();
	}

	internal static TableLayoutPanel CreateTableLayoutPanel()
	{
		return new TableLayoutPanel();
	}

	internal static TrackBar CreateTrackBar()
	{
		return new TrackBar();
	}

	internal static Panel CreatePanel()
	{
		return new Panel();
	}

	internal static PictureBox CreatePictureBox()
	{
		return new PictureBox();
	}

	internal static OpenFileDialog CreateOpenFileDialog()
	{
		return new OpenFileDialog();
	}

	internal static FolderBrowserDialog CreateFolderBrowserDialog()
	{
		return new FolderBrowserDialog();
	}

	internal static ToolTip CreateToolTip(System.ComponentModel.IContainer container)
	{
		return new ToolTip(container);
	}

	/// <summary>
	/// SuspendLayout defers layout, and the suspensions nest. Each call needs a matching resume, or
	/// the control keeps deferring layout.
	/// </summary>
	internal static void SuspendControlLayout(Control control)
	{
		control.SuspendLayout();
	}

	/// <summary>
	/// Must be paired with EndInitialize. Between the two calls, NumericUpDown does not check Value
	/// against Maximum, so setting them in either order is accepted.
	/// </summary>
	internal static void BeginInitialize(ISupportInitialize component)
	{
		component.BeginInit();
	}

	/// <summary>
	/// Has the same effect as SuspendControlLayout and is paired the same way.
	/// </summary>
	internal static void SuspendControl(Control control)
	{
		control.SuspendLayout();
	}

	/// <summary>
	/// Item images are scaled to this size when an item's ImageScaling is SizeToFit, which is the
	/// default.
	/// </summary>
	internal static void SetImageScalingSize(ToolStrip toolStrip, Size size)
	{
		toolStrip.ImageScalingSize = size;
	}

	/// <summary>
	/// Items appear on the strip or drop-down in array order, after any already present.
	/// </summary>
	internal static void AddToolStripItems(ToolStripItemCollection items, ToolStripItem[] values)
	{
		items.AddRange(values);
	}

	internal static void SetLocation(Control control, Point location)
	{
		control.Location = location;
	}

	internal static void SetControlName(Control control, string name)
	{
		control.Name = name;
	}

	internal static void SetControlSize(Control control, Size size)
	{
		control.Size = size;
	}

	internal static void SetTabIndex(Control control, int index)
	{
		control.TabIndex = index;
	}

	internal static void SetAutoToolTip(ToolStripDropDownButton button, bool value)
	{
		button.AutoToolTip = value;
	}

	internal static void SetDisplayStyle(ToolStripItem item, ToolStripItemDisplayStyle style)
	{
		item.DisplayStyle = style;
	}

	/// <summary>
	/// Returns the live collection, so items added to it later appear in this item's drop-down.
	/// </summary>
	internal static ToolStripItemCollection GetDropDownItems(ToolStripDropDownItem item)
	{
		return item.DropDownItems;
	}

	internal static void SetItemImage(ToolStripItem item, Image image)
	{
		item.Image = image;
	}

	internal static void SetImageTransparentColor(ToolStripItem item, Color color)
	{
		item.ImageTransparentColor = color;
	}

	internal static void SetItemName(ToolStripItem item, string name)
	{
		item.Name = name;
	}

	internal static void SetItemSize(ToolStripItem item, Size size)
	{
		item.Size = size;
	}

	internal static void SetItemText(ToolStripItem item, string text)
	{
		item.Text = text;
	}

	internal static void SetItemAutoSize(ToolStripItem item, bool value)
	{
		item.AutoSize = value;
	}

	/// <summary>
	/// GetObject returns null when no resource has that name. A caller casting the result to Image
	/// then gets null rather than an exception.
	/// </summary>
	internal static object GetResourceObject(ResourceManager resources, string name)
	{
		return resources.GetObject(name);
	}

	/// <summary>
	/// Returns the live collection. Adding a control to it makes this control the parent, and a
	/// control that already has a parent is moved out of the old one.
	/// </summary>
	internal static Control.ControlCollection GetControls(Control control)
	{
		return control.Controls;
	}

	internal static void AddControl(Control.ControlCollection controls, Control control)
	{
		controls.Add(control);
	}

	internal static void SetDock(Control control, DockStyle dock)
	{
		control.Dock = dock;
	}

	internal static void SetMargin(Control control, Padding margin)
	{
		control.Margin = margin;
	}

	/// <summary>
	/// Chooses which of the already added pages is shown.
	/// </summary>
	internal static void SetSelectedIndex(TabControl tabControl, int index)
	{
		tabControl.SelectedIndex = index;
	}

	internal static void SetTabPageLocation(TabPage page, Point location)
	{
		page.Location = location;
	}

	internal static void SetPadding(Control control, Padding padding)
	{
		control.Padding = padding;
	}

	internal static void SetTabPageIndex(TabPage page, int index)
	{
		page.TabIndex = index;
	}

	internal static void SetFullRowSelect(TreeView treeView, bool value)
	{
		treeView.FullRowSelect = value;
	}

	internal static void SetShowLines(TreeView treeView, bool value)
	{
		treeView.ShowLines = value;
	}

	internal static void SetShowPlusMinus(TreeView treeView, bool value)
	{
		treeView.ShowPlusMinus = value;
	}

	internal static void SetShowRootLines(TreeView treeView, bool value)
	{
		treeView.ShowRootLines = value;
	}

	internal static void SetFormattingEnabled(ListControl listControl, bool value)
	{
		listControl.FormattingEnabled = value;
	}

	internal static void SetGroupTabStop(GroupBox groupBox, bool value)
	{
		groupBox.TabStop = value;
	}

	internal static ListView.ColumnHeaderCollection GetColumns(ListView listView)
	{
		return listView.Columns;
	}

	internal static void AddColumns(ListView.ColumnHeaderCollection columns, ColumnHeader[] values)
	{
		columns.AddRange(values);
	}

	internal static void SetListFullRowSelect(ListView listView, bool value)
	{
		listView.FullRowSelect = value;
	}

	internal static void SetHeaderStyle(ListView listView, ColumnHeaderStyle style)
	{
		listView.HeaderStyle = style;
	}

	internal static void SetHideSelection(ListView listView, bool value)
	{
		listView.HideSelection = value;
	}

	internal static void SetMultiSelect(ListView listView, bool value)
	{
		listView.MultiSelect = value;
	}

	internal static void SetShowGroups(ListView listView, bool value)
	{
		listView.ShowGroups = value;
	}

	internal static void SetCompatibleStateImageBehavior(ListView listView, bool value)
	{
		listView.UseCompatibleStateImageBehavior = value;
	}

	internal static void SetView(ListView listView, View view)
	{
		listView.View = view;
	}

	internal static void SetColumnText(ColumnHeader column, string text)
	{
		column.Text = text;
	}

	/// <summary>
	/// The width is in pixels. The values -1 and -2 ask the ListView to size the column to its
	/// longest item or to its header text.
	/// </summary>
	internal static void SetColumnWidth(ColumnHeader column, int width)
	{
		column.Width = width;
	}

	internal static void SetColumnTextAlign(ColumnHeader column, HorizontalAlignment alignment)
	{
		column.TextAlign = alignment;
	}

	internal static void SetAutoSize(Control control, bool value)
	{
		control.AutoSize = value;
	}

	internal static void SetAutoCompleteMode(ComboBox comboBox, AutoCompleteMode mode)
	{
		comboBox.AutoCompleteMode = mode;
	}

	internal static void SetAutoCompleteSource(ComboBox comboBox, AutoCompleteSource source)
	{
		comboBox.AutoCompleteSource = source;
	}

	internal static void SetUseVisualStyleBackColor(ButtonBase button, bool value)
	{
		button.UseVisualStyleBackColor = value;
	}

	internal static void SetTabStop(Control control, bool value)
	{
		control.TabStop = value;
	}

	internal static void SetReadOnly(TextBoxBase textBox, bool value)
	{
		textBox.ReadOnly = value;
	}

	internal static void SetCheckState(CheckBox checkBox, CheckState state)
	{
		checkBox.CheckState = state;
	}

	internal static void SetNumericMaximum(NumericUpDown numeric, decimal value)
	{
		numeric.Maximum = value;
	}

	internal static void SetTreeHideSelection(TreeView treeView, bool value)
	{
		treeView.HideSelection = value;
	}

	/// <summary>
	/// ColumnCount and the style list are separate. Each style added through AddColumnStyle applies
	/// to the column at its position in the list.
	/// </summary>
	internal static void SetColumnCount(TableLayoutPanel panel, int count)
	{
		panel.ColumnCount = count;
	}

	internal static TableLayoutColumnStyleCollection GetColumnStyles(TableLayoutPanel panel)
	{
		return panel.ColumnStyles;
	}

	/// <summary>
	/// Absolute widths are in pixels, and Percent widths are shares of the space left over. For
	/// example, two Percent 50F columns split the remaining width evenly.
	/// </summary>
	internal static ColumnStyle CreateColumnStyle(SizeType sizeType, float width)
	{
		return new ColumnStyle(sizeType, width);
	}

	internal static int AddColumnStyle(TableLayoutColumnStyleCollection styles, ColumnStyle style)
	{
		return styles.Add(style);
	}

	/// <summary>
	/// A ColumnStyle built with no arguments has SizeType AutoSize, so the column fits its
	/// contents.
	/// </summary>
	internal static ColumnStyle CreateDefaultColumnStyle()
	{
		return new ColumnStyle();
	}

	internal static TableLayoutControlCollection GetTableControls(TableLayoutPanel panel)
	{
		return panel.Controls;
	}

	/// <summary>
	/// Places the control in that cell. Passing -1 for column or row lets the panel use the next
	/// free cell.
	/// </summary>
	internal static void AddTableControl(TableLayoutControlCollection controls, Control control, int column, int row)
	{
		controls.Add(control, column, row);
	}

	internal static void SetRowCount(TableLayoutPanel panel, int count)
	{
		panel.RowCount = count;
	}

	internal static TableLayoutRowStyleCollection GetRowStyles(TableLayoutPanel panel)
	{
		return panel.RowStyles;
	}

	internal static RowStyle CreateRowStyle(SizeType sizeType, float height)
	{
		return new RowStyle(sizeType, height);
	}

	internal static int AddRowStyle(TableLayoutRowStyleCollection styles, RowStyle style)
	{
		return styles.Add(style);
	}

	/// <summary>
	/// Anchor and Dock exclude each other: setting one resets the other.
	/// </summary>
	internal static void SetAnchor(Control control, AnchorStyles anchor)
	{
		control.Anchor = anchor;
	}

	internal static void SetDropDownStyle(ComboBox comboBox, System.Windows.Forms.ComboBoxStyle style)
	{
		comboBox.DropDownStyle = style;
	}

	/// <summary>
	/// Follows the current Windows window-background color rather than a fixed value.
	/// </summary>
	internal static Color GetWindowColor()
	{
		return SystemColors.Window;
	}

	internal static void SetBackColor(Control control, Color color)
	{
		control.BackColor = color;
	}

	/// <summary>
	/// The caller owns the returned Font and must dispose it. An unknown family name falls back to
	/// a substitute family instead of throwing.
	/// </summary>
	internal static Font CreateFont(string familyName, float emSize, FontStyle style, GraphicsUnit unit, byte charSet)
	{
		return new Font(familyName, emSize, style, unit, charSet);
	}

	internal static void SetLargeChange(TrackBar trackBar, int value)
	{
		trackBar.LargeChange = value;
	}

	internal static void SetTrackMaximum(TrackBar trackBar, int value)
	{
		trackBar.Maximum = value;
	}

	/// <summary>
	/// Places one tick every N values. With the default Minimum of 0, Maximum 100 and frequency 10
	/// gives 11 ticks, at 0, 10 and so on up to 100.
	/// </summary>
	internal static void SetTickFrequency(TrackBar trackBar, int value)
	{
		trackBar.TickFrequency = value;
	}

	internal static void SetTickStyle(TrackBar trackBar, TickStyle style)
	{
		trackBar.TickStyle = style;
	}

	internal static void SetLabelTextAlign(Label label, ContentAlignment alignment)
	{
		label.TextAlign = alignment;
	}

	internal static void SetSizeMode(PictureBox pictureBox, PictureBoxSizeMode mode)
	{
		pictureBox.SizeMode = mode;
	}

	internal static void SetPictureTabIndex(PictureBox pictureBox, int index)
	{
		pictureBox.TabIndex = index;
	}

	internal static void SetPictureTabStop(PictureBox pictureBox, bool value)
	{
		pictureBox.TabStop = value;
	}

	internal static void SetBorderStyle(Label label, BorderStyle style)
	{
		label.BorderStyle = style;
	}

	/// <summary>
	/// When true, an ampersand underlines the next character and makes Alt plus that key activate
	/// the button. When false, the ampersand is shown as written.
	/// </summary>
	internal static void SetUseMnemonic(ButtonBase button, bool value)
	{
		button.UseMnemonic = value;
	}

	/// <summary>
	/// A ToolTip keeps one text per control, and a later call for the same control replaces it.
	/// </summary>
	internal static void SetToolTipText(ToolTip toolTip, Control control, string text)
	{
		toolTip.SetToolTip(control, text);
	}

	internal static void SetTabMultiline(TabControl tabControl, bool value)
	{
		tabControl.Multiline = value;
	}

	/// <summary>
	/// Returns null when the name is missing, and throws if the resource exists but is not a
	/// string.
	/// </summary>
	internal static string GetResourceString(ResourceManager resources, string name)
	{
		return resources.GetString(name);
	}

	/// <summary>
	/// Limits only what the user types or pastes, not text set from code. Zero removes the
	/// application limit.
	/// </summary>
	internal static void SetMaxLength(TextBoxBase textBox, int length)
	{
		textBox.MaxLength = length;
	}

	internal static void AddComboItems(ComboBox.ObjectCollection items, object[] values)
	{
		items.AddRange(values);
	}

	/// <summary>
	/// Outside a BeginInitialize/EndInitialize pair, a value above Maximum throws
	/// ArgumentOutOfRangeException, so set Maximum first.
	/// </summary>
	internal static void SetNumericValue(NumericUpDown numeric, decimal value)
	{
		numeric.Value = value;
	}

	internal static void SetForeColor(Control control, Color color)
	{
		control.ForeColor = color;
	}

	internal static void SetTextMultiline(TextBoxBase textBox, bool value)
	{
		textBox.Multiline = value;
	}

	/// <summary>
	/// Works with AutoScaleMode. At run time the stored dimensions are compared with the current
	/// ones, and sizes are scaled by the ratio: a stored 6x13 against a current 12x26 doubles every
	/// size.
	/// </summary>
	internal static void SetAutoScaleDimensions(ContainerControl control, SizeF dimensions)
	{
		control.AutoScaleDimensions = dimensions;
	}

	internal static void SetAutoScaleMode(ContainerControl control, AutoScaleMode mode)
	{
		control.AutoScaleMode = mode;
	}

	internal static void SetClientSize(Form form, Size size)
	{
		form.ClientSize = size;
	}

	internal static Control.ControlCollection GetFormControls(Control control)
	{
		return control.Controls;
	}

	internal static void SetFormBorderStyle(Form form, FormBorderStyle style)
	{
		form.FormBorderStyle = style;
	}

	internal static void SetFormMargin(Form form, Padding margin)
	{
		form.Margin = margin;
	}

	internal static void SetMaximizeBox(Form form, bool value)
	{
		form.MaximizeBox = value;
	}

	internal static void SetFormName(Control control, string name)
	{
		control.Name = name;
	}

	/// <summary>
	/// A handler can set Cancel on its event arguments to keep the form open.
	/// </summary>
	internal static void AddFormClosingHandler(Form form, FormClosingEventHandler handler)
	{
		form.FormClosing += handler;
	}

	/// <summary>
	/// Passing false lets pending layout wait for a later PerformLayout, while true lays out at
	/// once. The suspend/resume pairs must balance.
	/// </summary>
	internal static void ResumeControlLayout(Control control, bool performLayout)
	{
		control.ResumeLayout(performLayout);
	}

	internal static void PerformControlLayout(Control control)
	{
		control.PerformLayout();
	}

	internal static void EndInitialize(ISupportInitialize component)
	{
		component.EndInit();
	}

	/// <summary>
	/// Has the same effect as ResumeControlLayout, with no check on how often it runs.
	/// </summary>
	internal static void ResumeControlLayoutOnce(Control control, bool performLayout)
	{
		control.ResumeLayout(performLayout);
	}

	internal static void PerformControlLayoutOnce(Control control)
	{
		control.PerformLayout();
	}

	/// <summary>
	/// Within the same runtime, two instances created with the same seed yield the same sequence,
	/// for example two Random(42) objects.
	/// </summary>
	internal static Random CreateRandom(int seed)
	{
		return new Random(seed);
	}

	/// <summary>
	/// Loggers bound to this switch use the new level at once. Setting Warning drops Information,
	/// Debug and Verbose events.
	/// </summary>
	internal static void SetMinimumLevel(Serilog.Core.LoggingLevelSwitch levelSwitch, LogEventLevel level)
	{
		levelSwitch.MinimumLevel = level;
	}

	/// <summary>
	/// A tree node that carries an EventString. Its visible text is taken once, from the value's
	/// ToString at construction, so later changes to the value are not reflected in the text. Event
	/// returns the stored value.
	/// </summary>
	private class EventItem : TreeNode
	{
		private readonly EventString eventValue;

		public EventString Event => eventValue;

		public EventItem(EventString value)
		{
			eventValue = value;
			SetNodeText(this, value.ToString());
		}

		internal static void SetNodeText(TreeNode node, string text)
		{
			node.Text = text;
		}
	}
}
