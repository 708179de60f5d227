/*
 * A modeless Windows Forms dialog for choosing a voice from the speech engine, setting pitch, rate
 * and volume, and speaking the description text. The constructor seeds the voice list, builds the
 * controls, subscribes to three engine events and binds the voice combo box. Engine events are
 * marshalled onto the UI thread to update the playing label and list. Double-clicking a listed
 * request copies its values back into the inputs. Dispose removes the engine subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

public class DeviceForm : Form
{
	/// <summary>
	/// InitializeComponent must run before RefreshVoices is called, because RefreshVoices sets
	/// saveButton.Enabled and rebinds soundComboBox.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public DeviceForm(SpeechEngine speechEngine, BotSettings botSettings, ProfileRepository profileRepository)
	{
		this.speechEngine = speechEngine;
		this.botSettings = botSettings;
		this.profileRepository = profileRepository;
		// The "(None)" placeholder must be at index 0 before binding, because DefaultButton_Click
		// selects index 0 to mean no voice.
		this.voiceItems.Add("(None)");
		this.voiceBinding = new BindingList<object>(this.voiceItems);
		this.InitializeComponent();
		this.speechEngine.SpeechStarted += this.OnSpeechStarted;
		this.speechEngine.SpeechPlayed += this.OnSpeechPlayed;
		this.speechEngine.VoiceOptionsChanged += this.RefreshVoices;
		this.soundComboBox.DataSource = this.voiceBinding;
		// Fills the list once at startup, since VoicesChanged only fires on later changes.
		this.RefreshVoices(null, EventArgs.Empty);
		// Subscribed after InitializeComponent sets Value to 100, so the startup "100%" text comes
		// from the designer rather than from this handler.
		this.volumeTrackBar.ValueChanged += this.VolumeTrackBar_ValueChanged;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void VolumeTrackBar_ValueChanged(object sender, EventArgs e)
	{
		// The track bar runs 0 to 200, so volume is 0.0 to 2.0; a value of 150 gives 1.5, shown as
		// "150 %".
		float volume = this.volumeTrackBar.Value / 100f;
		this.volumeValueLabel.Text = string.Format("{0:P0}", volume);
	}

	/// <summary>
	/// Reads the controls each time it is accessed and returns a new VoiceSettings. Pitch and Rate
	/// come from parsing the two text boxes, and Volume is the track bar value divided by 100.
	/// </summary>
	public VoiceSettings CurrentSettings
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			// SelectedItem is a VoiceDescriptor only for engine voices; the leading "(None)" string
			// fails the cast, so Name falls back to "(None)".
			VoiceDescriptor voice = this.soundComboBox.SelectedItem as VoiceDescriptor;
			return new VoiceSettings
			{
				Pitch = DoubleParsingExtensions.ParseDouble(this.startTextBox.Text),
				Rate = DoubleParsingExtensions.ParseDouble(this.stopTextBox.Text),
				Name = ((voice != null) ? voice.DisplayName : "(None)"),
				Volume = this.volumeTrackBar.Value / 100f
			};
		}
	}

	/// <summary>
	/// Uses Show rather than ShowDialog, so the owner stays usable. Setting Owner keeps this window
	/// above its owner.
	/// </summary>
	public void ShowAsChildOf(Form owner)
	{
		this.Owner = owner;
		this.StartPosition = FormStartPosition.CenterParent;
		this.Show();
		this.Focus();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void RefreshVoices(object sender, EventArgs e)
	{
		// Clearing and re-adding "(None)" keeps the placeholder at index 0 after every refresh.
		this.voiceItems.Clear();
		this.voiceItems.Add("(None)");
		this.voiceItems.AddRange(this.speechEngine.VoiceOptions.ToArray());
		// ResetBindings makes the combo box reread voiceItems, which was changed directly rather
		// than through the BindingList.
		this.voiceBinding.ResetBindings();
		// Saving needs a real voice, so the button is enabled only when the engine offers at least
		// one beyond the "(None)" placeholder.
		this.saveButton.Enabled = (this.voiceItems.Count > 1);
	}

	private void OnSpeechPlayed(object sender, SpeechRequest e)
	{
		// Engine events may arrive off the UI thread; BeginInvoke marshals them, and the handle
		// check avoids invoking before the window exists or after disposal.
		if (this.IsHandleCreated && !this.IsDisposed)
		{
			base.BeginInvoke(new Action(delegate()
			{
				this.playingLabel.Text = "-";
				// Only requests saved from this dialog carry a DeviceRequest payload, so only
				// those are listed for reloading by double-click.
				if (e.Metadata is DeviceRequest)
				{
					this.playingListBox.Items.Add(e);
				}
			}));
		}
	}

	/// <summary>
	/// The label shows the request through its own string form.
	/// </summary>
	private void OnSpeechStarted(object sender, SpeechRequest e)
	{
		if (this.IsHandleCreated && !this.IsDisposed)
		{
			base.BeginInvoke(new Action(delegate()
			{
				this.playingLabel.Text = string.Format("Playing: {0}", e);
			}));
		}
	}

	private void PlayingListBox_MouseDoubleClick(object sender, MouseEventArgs e)
	{
		// SelectedItem is null when nothing is selected, so a double-click then changes nothing.
		SpeechRequest request = this.playingListBox.SelectedItem as SpeechRequest;
		if (request == null)
		{
			return;
		}
		this.descriptionTextBox.Text = request.Text.Trim();
		this.startTextBox.Text = request.Pitch.ToString();
		this.stopTextBox.Text = request.SpeakingRate.ToString();
		// FindString returns -1 when no item starts with the id, which clears the selection rather
		// than throwing.
		this.soundComboBox.SelectedIndex = this.soundComboBox.FindString(request.VoiceName);
	}

	/// <summary>
	/// Setting Value to 100 raises ValueChanged only if the value differs, which is enough to
	/// refresh the percentage label.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void DefaultButton_Click(object sender, EventArgs e)
	{
		this.descriptionTextBox.Text = "(Description)";
		this.startTextBox.Text = "00:00:00";
		this.stopTextBox.Text = "00:00:00";
		this.soundComboBox.SelectedIndex = 0;
		this.volumeTrackBar.Value = 100;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void SaveButton_Click(object sender, EventArgs e)
	{
		// Builds settings the same way as CurrentSettings, so a change to one should be made to
		// the other.
		VoiceDescriptor voice = this.soundComboBox.SelectedItem as VoiceDescriptor;
		VoiceSettings item = new VoiceSettings
		{
			Pitch = DoubleParsingExtensions.ParseDouble(this.startTextBox.Text),
			Rate = DoubleParsingExtensions.ParseDouble(this.stopTextBox.Text),
			Name = ((voice != null) ? voice.DisplayName : "(None)"),
			Volume = this.volumeTrackBar.Value / 100f
		};
		// The same VoiceSettings instance goes to the engine and into the request, so it is what a
		// later double-click reloads.
		this.speechEngine.SpeakText(this.descriptionTextBox.Text, item, this.botSettings.textToSpeech.DeviceGuid, new DeviceRequest
		{
			Settings = item,
			Text = this.descriptionTextBox.Text
		});
	}

	/// <summary>
	/// The engine holds delegates to this form, so without these removals it would keep the
	/// disposed form reachable and keep calling its handlers.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			this.speechEngine.SpeechStarted -= this.OnSpeechStarted;
			this.speechEngine.SpeechPlayed -= this.OnSpeechPlayed;
			this.speechEngine.VoiceOptionsChanged -= this.RefreshVoices;
			IContainer container = this.components;
			if (container != null)
			{
				container.Dispose();
			}
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// The suspend and BeginInit calls are paired with the resume and EndInit calls at the end, so
	/// layout runs once after every property is set.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void InitializeComponent()
	{
		this.soundGroupBox = new GroupBox();
		this.startLabel = new Label();
		this.soundLabel = new Label();
		this.soundComboBox = new ComboBox();
		this.startTextBox = new TextBox();
		this.stopTextBox = new TextBox();
		this.stopLabel = new Label();
		this.descriptionTextBox = new TextBox();
		this.defaultButton = new Button();
		this.volumeValueLabel = new Label();
		this.volumeTrackBar = new TrackBar();
		this.saveButton = new Button();
		this.playingGroupBox = new GroupBox();
		this.playingListBox = new ListBox();
		this.playingLabel = new Label();
		this.volumeLabel = new Label();
		this.descriptionLabel = new Label();
		this.soundGroupBox.SuspendLayout();
		this.volumeTrackBar.BeginInit();
		this.playingGroupBox.SuspendLayout();
		base.SuspendLayout();
		this.soundGroupBox.Controls.Add(this.volumeValueLabel);
		this.soundGroupBox.Controls.Add(this.volumeTrackBar);
		this.soundGroupBox.Controls.Add(this.volumeLabel);
		this.soundGroupBox.Controls.Add(this.defaultButton);
		this.soundGroupBox.Controls.Add(this.stopTextBox);
		this.soundGroupBox.Controls.Add(this.stopLabel);
		this.soundGroupBox.Controls.Add(this.startTextBox);
		this.soundGroupBox.Controls.Add(this.startLabel);
		this.soundGroupBox.Controls.Add(this.soundLabel);
		this.soundGroupBox.Controls.Add(this.soundComboBox);
		this.soundGroupBox.Location = new Point(11, 11);
		this.soundGroupBox.Margin = new Padding(2);
		this.soundGroupBox.Name = "soundGroupBox";
		this.soundGroupBox.Padding = new Padding(2);
		this.soundGroupBox.Size = new Size(622, 89);
		this.soundGroupBox.TabIndex = 23;
		this.soundGroupBox.TabStop = false;
		this.soundGroupBox.Text = "Selected Sound";
		this.soundComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
		this.soundComboBox.DropDownWidth = 500;
		this.soundComboBox.FormattingEnabled = true;
		this.soundComboBox.Location = new Point(42, 17);
		this.soundComboBox.Margin = new Padding(2);
		this.soundComboBox.Name = "soundComboBox";
		this.soundComboBox.Size = new Size(576, 21);
		this.soundComboBox.TabIndex = 2;
		this.startLabel.AutoSize = true;
		this.startLabel.Location = new Point(7, 56);
		this.startLabel.Margin = new Padding(2, 0, 2, 0);
		this.startLabel.Name = "startLabel";
		this.startLabel.Size = new Size(31, 13);
		this.startLabel.TabIndex = 4;
		this.startLabel.Text = "Start";
		this.soundLabel.AutoSize = true;
		this.soundLabel.Location = new Point(4, 20);
		this.soundLabel.Margin = new Padding(2, 0, 2, 0);
		this.soundLabel.Name = "soundLabel";
		this.soundLabel.Size = new Size(34, 13);
		this.soundLabel.TabIndex = 3;
		this.soundLabel.Text = "Sound";
		this.startTextBox.Location = new Point(42, 53);
		this.startTextBox.Margin = new Padding(2);
		this.startTextBox.Name = "startTextBox";
		this.startTextBox.Size = new Size(36, 20);
		this.startTextBox.TabIndex = 5;
		this.startTextBox.Text = "00:00:00";
		this.stopTextBox.Location = new Point(116, 53);
		this.stopTextBox.Margin = new Padding(2);
		this.stopTextBox.Name = "stopTextBox";
		this.stopTextBox.Size = new Size(36, 20);
		this.stopTextBox.TabIndex = 9;
		this.stopTextBox.Text = "00:00:00";
		this.stopLabel.AutoSize = true;
		this.stopLabel.Location = new Point(82, 56);
		this.stopLabel.Margin = new Padding(2, 0, 2, 0);
		this.stopLabel.Name = "stopLabel";
		this.stopLabel.Size = new Size(30, 13);
		this.stopLabel.TabIndex = 8;
		this.stopLabel.Text = "Stop";
		this.descriptionTextBox.Location = new Point(14, 121);
		this.descriptionTextBox.Margin = new Padding(2);
		this.descriptionTextBox.Multiline = true;
		this.descriptionTextBox.Name = "descriptionTextBox";
		this.descriptionTextBox.Size = new Size(619, 110);
		this.descriptionTextBox.TabIndex = 1;
		this.descriptionTextBox.Text = "(Description)";
		this.defaultButton.Location = new Point(552, 49);
		this.defaultButton.Margin = new Padding(2);
		this.defaultButton.Name = "defaultButton";
		this.defaultButton.Size = new Size(66, 26);
		this.defaultButton.TabIndex = 10;
		this.defaultButton.Text = "Default";
		this.defaultButton.UseVisualStyleBackColor = true;
		this.defaultButton.Click += this.DefaultButton_Click;
		this.volumeValueLabel.AutoSize = true;
		this.volumeValueLabel.Font = new Font("Tahoma", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
		this.volumeValueLabel.Location = new Point(267, 56);
		this.volumeValueLabel.Margin = new Padding(2, 0, 2, 0);
		this.volumeValueLabel.Name = "volumeValueLabel";
		this.volumeValueLabel.Size = new Size(37, 13);
		this.volumeValueLabel.TabIndex = 96;
		this.volumeValueLabel.Text = "100%";
		this.volumeTrackBar.LargeChange = 10;
		this.volumeTrackBar.Location = new Point(305, 43);
		this.volumeTrackBar.Maximum = 200;
		this.volumeTrackBar.Name = "volumeTrackBar";
		this.volumeTrackBar.Size = new Size(241, 45);
		this.volumeTrackBar.TabIndex = 95;
		this.volumeTrackBar.TickFrequency = 10;
		this.volumeTrackBar.TickStyle = TickStyle.Both;
		this.volumeTrackBar.Value = 100;
		this.saveButton.Location = new Point(11, 235);
		this.saveButton.Margin = new Padding(2);
		this.saveButton.Name = "saveButton";
		this.saveButton.Size = new Size(622, 26);
		this.saveButton.TabIndex = 0;
		this.saveButton.Text = "Save into Sound Group";
		this.saveButton.UseVisualStyleBackColor = true;
		this.saveButton.Click += this.SaveButton_Click;
		this.playingGroupBox.Controls.Add(this.playingListBox);
		this.playingGroupBox.Location = new Point(11, 294);
		this.playingGroupBox.Margin = new Padding(2);
		this.playingGroupBox.Name = "playingGroupBox";
		this.playingGroupBox.Padding = new Padding(5);
		this.playingGroupBox.Size = new Size(622, 138);
		this.playingGroupBox.TabIndex = 24;
		this.playingGroupBox.TabStop = false;
		this.playingGroupBox.Text = "Currently Playing";
		this.playingListBox.Dock = DockStyle.Fill;
		this.playingListBox.FormattingEnabled = true;
		this.playingListBox.Location = new Point(5, 18);
		this.playingListBox.Margin = new Padding(2);
		this.playingListBox.Name = "playingListBox";
		this.playingListBox.Size = new Size(612, 115);
		this.playingListBox.TabIndex = 1;
		this.playingListBox.MouseDoubleClick += this.PlayingListBox_MouseDoubleClick;
		this.playingLabel.AutoSize = true;
		this.playingLabel.Location = new Point(11, 275);
		this.playingLabel.Margin = new Padding(2, 0, 2, 0);
		this.playingLabel.Name = "playingLabel";
		this.playingLabel.Size = new Size(52, 13);
		this.playingLabel.TabIndex = 25;
		this.playingLabel.Text = "Playing: -";
		this.volumeLabel.AutoSize = true;
		this.volumeLabel.Location = new Point(227, 56);
		this.volumeLabel.Margin = new Padding(2, 0, 2, 0);
		this.volumeLabel.Name = "volumeLabel";
		this.volumeLabel.Size = new Size(42, 13);
		this.volumeLabel.TabIndex = 94;
		this.volumeLabel.Text = "Volume";
		this.descriptionLabel.AutoSize = true;
		this.descriptionLabel.Location = new Point(11, 106);
		this.descriptionLabel.Name = "descriptionLabel";
		this.descriptionLabel.Size = new Size(74, 13);
		this.descriptionLabel.TabIndex = 26;
		this.descriptionLabel.Text = "Description:";
		base.AutoScaleDimensions = new SizeF(6f, 13f);
		base.AutoScaleMode = AutoScaleMode.Font;
		base.ClientSize = new Size(644, 443);
		base.Controls.Add(this.descriptionLabel);
		base.Controls.Add(this.playingLabel);
		base.Controls.Add(this.playingGroupBox);
		base.Controls.Add(this.descriptionTextBox);
		base.Controls.Add(this.saveButton);
		base.Controls.Add(this.soundGroupBox);
		base.FormBorderStyle = FormBorderStyle.FixedToolWindow;
		base.Margin = new Padding(2);
		base.Name = "DeviceForm";
		this.Text = "Modify Sound";
		this.soundGroupBox.ResumeLayout(false);
		this.soundGroupBox.PerformLayout();
		this.volumeTrackBar.EndInit();
		this.playingGroupBox.ResumeLayout(false);
		base.ResumeLayout(false);
		base.PerformLayout();
	}

	private readonly SpeechEngine speechEngine;

	private readonly ProfileRepository profileRepository;

	private readonly BotSettings botSettings;

	/// <summary>
	/// Holds the "(None)" string followed by engine VoiceDescriptor objects. The element type is
	/// object because the list mixes both kinds.
	/// </summary>
	private readonly List<object> voiceItems = new List<object>();

	/// <summary>
	/// Wraps voiceItems rather than copying it, so direct edits to voiceItems appear after
	/// ResetBindings.
	/// </summary>
	private readonly BindingList<object> voiceBinding;

	private IContainer components;

	private GroupBox soundGroupBox;

	private Label startLabel;

	private Label soundLabel;

	private ComboBox soundComboBox;

	private TextBox startTextBox;

	private Label stopLabel;

	private TextBox stopTextBox;

	private TextBox descriptionTextBox;

	private Button defaultButton;

	private Label volumeValueLabel;

	private TrackBar volumeTrackBar;

	private Label volumeLabel;

	private Button saveButton;

	private GroupBox playingGroupBox;

	private ListBox playingListBox;

	private Label playingLabel;

	private Label descriptionLabel;
}
