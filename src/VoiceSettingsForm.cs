/*
 * Runs a modal dialog for editing a viewer's voice: the user picks a voice from the speech
 * engine's list, sets pitch, rate and volume, and can play a test phrase. On OK, the current
 * settings are saved as a new profile, and that profile's id is assigned to the viewer. The
 * constructor subscribes to three engine events and binds the combo box to a list that is rebuilt
 * whenever the voice options change; Dispose removes those subscriptions. Test requests carry a
 * DeviceRequest as metadata, so only those are added to the history list once played, and a
 * double-click on a history entry refills the fields from it.
 */
using System;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

public partial class VoiceSettingsForm : Form
{
	/// <summary>
	/// Holds the placeholder string at index 0 followed by the engine's voice options, which is why
	/// the element type is object. The placeholder is not a VoiceDescriptor, so selecting it gives
	/// an empty voice name.
	/// </summary>
	private readonly List<object> _voices = new List<object>();
	[MethodImpl(MethodImplOptions.NoInlining)]
	public VoiceSettingsForm(SpeechEngine speechEngine, BotSettings botSettings, ProfileRepository profileRepository)
	{
		_voices.Add("Default device");
		InitializeComponent();
		_speechEngine = speechEngine;
		_botSettings = botSettings;
		_profileRepository = profileRepository;
		_speechEngine.VoiceOptionsChanged += OnVoicesChanged;
		_speechEngine.SpeechPlayed += OnSpeechPlayed;
		_speechEngine.SpeechStarted += OnSpeechStarted;
		// BindingList wraps _voices rather than copying it, so edits to _voices reach the combo
		// box only after ResetBindings.
		_voiceBinding = new BindingList<object>(_voices);
		comboBoxDevice.DataSource = _voiceBinding;
		// Must run after _voiceBinding is assigned, because OnVoicesChanged calls ResetBindings on
		// it.
		OnVoicesChanged(null, EventArgs.Empty);
		trackBarVolume.ValueChanged += OnVolumeChanged;
	}
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnVolumeChanged(object sender, EventArgs e)
	{
		// The slider range of 0–200 maps to 0.0–2.0; for example, 150 is shown as "1.5x".
		float volume = trackBarVolume.Value / 100f;
		labelVolumeValue.Text = string.Format("{0:0.0}x", volume);
	}

	public VoiceSettings CurrentSettings
	{
		[MethodImpl(MethodImplOptions.NoInlining)] get
		{
			VoiceDescriptor voice = default(VoiceDescriptor);
			VoiceSettings settings = new VoiceSettings()
			{
				Pitch = DoubleParsingExtensions.ParseDouble(textBoxPitch.Text),
				Rate = DoubleParsingExtensions.ParseDouble(textBoxRate.Text),
				Volume = trackBarVolume.Value / 100f
			};

			// When the placeholder is selected the cast yields null, so Name becomes empty.
			voice = comboBoxDevice.SelectedItem as VoiceDescriptor;

			settings.Name = voice == null ?"" : voice.DisplayName;

			return settings;
		}
	}
	
	[MethodImpl(MethodImplOptions.NoInlining)]
	public bool EditViewer(Form owner, Viewer viewer)
	{
		VoiceProfile profile = default(VoiceProfile);
		Owner = owner;
		StartPosition = FormStartPosition.CenterParent;
		_viewer = viewer;
		Text = "Modify \"" + viewer.Display + "\"";
		buttonSave.Text = "Modify \"" + viewer.Display + "\"";
		// Cancel, or closing the window, returns false and saves nothing.
		if (this.ShowDialog(owner) != DialogResult.OK)
		{
			return false;
		}

		if (CurrentSettings == null)
			return false;

		// CurrentSettings rebuilds a new object from the controls on each read.
		profile = _profileRepository.AddProfile("SpeakSetting:" + viewer.Name);
		_profileRepository.AddVoice(profile, CurrentSettings);

		viewer.Voice = profile.Id;
		return true;
	}
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnVoicesChanged(object sender, System.EventArgs e)
	{
		_voices.Clear();
		_voices.Add("Default device");
		_voices.AddRange(_speechEngine.VoiceOptions.ToArray());
		_voiceBinding.ResetBindings();
		// Testing is allowed only when at least one real voice exists besides the placeholder.
		buttonTest.Enabled=(_voices.Count > 1);
	}

	private void OnSpeechPlayed(object sender, SpeechRequest e)
	{
		// BeginInvoke throws without a window handle, so events that arrive before the form is
		// shown or after it is disposed are dropped.
		if(!IsHandleCreated|| IsDisposed)return;

		BeginInvoke(new Action(()=>
		{
			labelStatus.Text="Received resume confirmation from device ";
			// Only speech started from this dialog's test button carries DeviceRequest metadata.
			if (e.Metadata is DeviceRequest)
				listBoxHistory.Items.Add(e);
		}));
	}

	private void OnSpeechStarted(object sender, SpeechRequest e)
	{
		if(!IsHandleCreated|| IsDisposed)return;

		BeginInvoke(new Action(()=>
			labelStatus.Text=string.Format("Paused speech from {0}", e)));
	}

	private void OnHistoryDoubleClick(object sender, MouseEventArgs e)
	{
		SpeechRequest item = listBoxHistory.SelectedItem as SpeechRequest;
		if (item == null) return;

		textBoxMessage.Text = item.Text.Trim();
		textBoxPitch.Text = item.Pitch.ToString();
		textBoxRate.Text = item.SpeakingRate.ToString();
		// FindString returns the first item beginning with the name, or -1, which clears the
		// selection.
		comboBoxDevice.SelectedIndex = comboBoxDevice.FindString(item.VoiceName);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnResetClick(object sender, EventArgs e)
	{
		textBoxMessage.Text = "";
		textBoxPitch.Text = "";
		trackBarVolume.Value = 100;
		textBoxRate.Text = "";
		// Index 0 is the placeholder entry.
		comboBoxDevice.SelectedIndex = 0;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnTestClick(object sender, EventArgs e)
	{
		VoiceSettings settings = new VoiceSettings()
		{
			Pitch = DoubleParsingExtensions.ParseDouble(textBoxPitch.Text),
			Rate = DoubleParsingExtensions.ParseDouble(textBoxRate.Text),
			Volume = trackBarVolume.Value / 100f
		};

		VoiceDescriptor voice = comboBoxDevice.SelectedItem as VoiceDescriptor;

		settings.Name = voice == null ? "" : voice.DisplayName;

		// Passed as metadata so OnSpeechPlayed can recognise this request and add it to history.
		DeviceRequest request = new DeviceRequest()
		{
			Settings = settings,
			Text = textBoxMessage.Text
		};
		_speechEngine.SpeakText(textBoxMessage.Text, settings, _botSettings.textToSpeech.DeviceGuid, request);
	}

	protected override void Dispose(bool disposing)
	{
	    if (disposing)
	    {
	        // Detaching stops the engine from calling handlers on a disposed form and from keeping
	        // the form reachable.
	        _speechEngine.VoiceOptionsChanged -= OnVoicesChanged;
	        _speechEngine.SpeechPlayed -= OnSpeechPlayed;
	        _speechEngine.SpeechStarted -= OnSpeechStarted;
	        components?.Dispose();
	    }
	    base.Dispose(disposing);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void InitializeComponent()
	{
		groupBoxTest = new GroupBox();
		trackBarVolume = new TrackBar();
		labelVolume = new Label();
		labelVolumeValue = new Label();
		buttonReset = new Button();
		textBoxRate = new TextBox();
		labelRate = new Label();
		textBoxPitch = new TextBox();
		labelPitch = new Label();
		labelDevice = new Label();
		comboBoxDevice = new ComboBox();
		textBoxMessage = new TextBox();
		buttonTest = new Button();
		groupBoxHistory = new GroupBox();
		listBoxHistory = new ListBox();
		labelStatus = new Label();
		buttonCancel = new Button();
		buttonSave = new Button();
		groupBoxTest.SuspendLayout();
		((ISupportInitialize)trackBarVolume).BeginInit();
		groupBoxHistory.SuspendLayout();
		SuspendLayout();
		// 
		// groupBoxTest
		// 
		groupBoxTest.Controls.Add(labelVolumeValue);
		groupBoxTest.Controls.Add(labelVolume);
		groupBoxTest.Controls.Add(trackBarVolume);
		groupBoxTest.Controls.Add(buttonReset);
		groupBoxTest.Controls.Add(textBoxRate);
		groupBoxTest.Controls.Add(labelRate);
		groupBoxTest.Controls.Add(textBoxPitch);
		groupBoxTest.Controls.Add(labelPitch);
		groupBoxTest.Controls.Add(labelDevice);
		groupBoxTest.Controls.Add(comboBoxDevice);
		groupBoxTest.Controls.Add(textBoxMessage);
		groupBoxTest.Controls.Add(buttonTest);
		groupBoxTest.Location = new Point(11, 300);
		groupBoxTest.Margin = new Padding(2);
		groupBoxTest.Name = "groupBoxTest";
		groupBoxTest.Padding = new Padding(2);
		groupBoxTest.Size = new Size(622, 102);
		groupBoxTest.TabIndex = 23;
		groupBoxTest.TabStop = false;
		groupBoxTest.Text = "";
		// 
		// labelVolumeValue
		// 
		labelVolumeValue.AutoSize = true;
		labelVolumeValue.Font = new Font("", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
		labelVolumeValue.Location = new Point(267, 73);
		labelVolumeValue.Margin = new Padding(2, 0, 2, 0);
		labelVolumeValue.Name = "labelVolumeValue";
		labelVolumeValue.Size = new Size(37, 13);
		labelVolumeValue.TabIndex = 96;
		labelVolumeValue.Text = "";
		// 
		// trackBarVolume
		// 
		trackBarVolume.LargeChange = 10;
		trackBarVolume.Location = new Point(305, 43);
		trackBarVolume.Maximum = 200;
		trackBarVolume.Name = "trackBarVolume";
		trackBarVolume.Size = new Size(241, 45);
		trackBarVolume.TabIndex = 95;
		trackBarVolume.TickFrequency = 10;
		trackBarVolume.TickStyle = TickStyle.Both;
		trackBarVolume.Value = 100;
		// 
		// labelVolume
		// 
		labelVolume.AutoSize = true;
		labelVolume.Location = new Point(227, 73);
		labelVolume.Margin = new Padding(2, 0, 2, 0);
		labelVolume.Name = "labelVolume";
		labelVolume.Size = new Size(42, 13);
		labelVolume.TabIndex = 94;
		labelVolume.Text = "";
		// 
		// buttonReset
		// 
		buttonReset.Location = new Point(551, 72);
		buttonReset.Margin = new Padding(2);
		buttonReset.Name = "buttonReset";
		buttonReset.Size = new Size(66, 26);
		buttonReset.TabIndex = 10;
		buttonReset.Text = "";
		buttonReset.UseVisualStyleBackColor = true;
		buttonReset.Click += OnResetClick;
		// 
		// textBoxRate
		// 
		textBoxRate.Location = new Point(113, 76);
		textBoxRate.Margin = new Padding(2);
		textBoxRate.Name = "textBoxRate";
		textBoxRate.Size = new Size(36, 20);
		textBoxRate.TabIndex = 9;
		textBoxRate.Text = "";
		// 
		// labelRate
		// 
		labelRate.AutoSize = true;
		labelRate.Location = new Point(79, 79);
		labelRate.Margin = new Padding(2, 0, 2, 0);
		labelRate.Name = "labelRate";
		labelRate.Size = new Size(30, 13);
		labelRate.TabIndex = 8;
		labelRate.Text = "";
		// 
		// textBoxPitch
		// 
		textBoxPitch.Location = new Point(39, 76);
		textBoxPitch.Margin = new Padding(2);
		textBoxPitch.Name = "textBoxPitch";
		textBoxPitch.Size = new Size(36, 20);
		textBoxPitch.TabIndex = 5;
		textBoxPitch.Text = "";
		// 
		// labelPitch
		// 
		labelPitch.AutoSize = true;
		labelPitch.Location = new Point(4, 79);
		labelPitch.Margin = new Padding(2, 0, 2, 0);
		labelPitch.Name = "labelPitch";
		labelPitch.Size = new Size(31, 13);
		labelPitch.TabIndex = 4;
		labelPitch.Text = "";
		// 
		// labelDevice
		// 
		labelDevice.AutoSize = true;
		labelDevice.Location = new Point(4, 20);
		labelDevice.Margin = new Padding(2, 0, 2, 0);
		labelDevice.Name = "labelDevice";
		labelDevice.Size = new Size(34, 13);
		labelDevice.TabIndex = 3;
		labelDevice.Text = "";
		// 
		// comboBoxDevice
		// 
		comboBoxDevice.DropDownStyle = ComboBoxStyle.DropDownList;
		comboBoxDevice.DropDownWidth = 500;
		comboBoxDevice.FormattingEnabled = true;
		comboBoxDevice.Location = new Point(42, 17);
		comboBoxDevice.Margin = new Padding(2);
		comboBoxDevice.Name = "comboBoxDevice";
		comboBoxDevice.Size = new Size(576, 21);
		comboBoxDevice.TabIndex = 2;
		// 
		// textBoxMessage
		// 
		textBoxMessage.Location = new Point(4, 46);
		textBoxMessage.Margin = new Padding(2);
		textBoxMessage.Name = "textBoxMessage";
		textBoxMessage.Size = new Size(300, 20);
		textBoxMessage.TabIndex = 1;
		textBoxMessage.Text = "";
		// 
		// buttonTest
		// 
		buttonTest.Location = new Point(551, 42);
		buttonTest.Margin = new Padding(2);
		buttonTest.Name = "buttonTest";
		buttonTest.Size = new Size(66, 26);
		buttonTest.TabIndex = 0;
		buttonTest.Text = "";
		buttonTest.UseVisualStyleBackColor = true;
		buttonTest.Click += OnTestClick;
		// 
		// groupBoxHistory
		// 
		groupBoxHistory.Controls.Add(listBoxHistory);
		groupBoxHistory.Location = new Point(11, 11);
		groupBoxHistory.Margin = new Padding(2);
		groupBoxHistory.Name = "groupBoxHistory";
		groupBoxHistory.Padding = new Padding(5);
		groupBoxHistory.Size = new Size(622, 272);
		groupBoxHistory.TabIndex = 24;
		groupBoxHistory.TabStop = false;
		groupBoxHistory.Text = "";
		// 
		// listBoxHistory
		// 
		listBoxHistory.Dock = DockStyle.Fill;
		listBoxHistory.FormattingEnabled = true;
		listBoxHistory.Location = new Point(5, 18);
		listBoxHistory.Margin = new Padding(2);
		listBoxHistory.Name = "listBoxHistory";
		listBoxHistory.Size = new Size(612, 249);
		listBoxHistory.TabIndex = 1;
		listBoxHistory.MouseDoubleClick += OnHistoryDoubleClick;
		// 
		// labelStatus
		// 
		labelStatus.AutoSize = true;
		labelStatus.Location = new Point(11, 285);
		labelStatus.Margin = new Padding(2, 0, 2, 0);
		labelStatus.Name = "labelStatus";
		labelStatus.Size = new Size(52, 13);
		labelStatus.TabIndex = 25;
		labelStatus.Text = "";
		// 
		// buttonCancel
		// 
		buttonCancel.DialogResult = DialogResult.Cancel;
		buttonCancel.Location = new Point(496, 406);
		buttonCancel.Margin = new Padding(2);
		buttonCancel.Name = "buttonCancel";
		buttonCancel.Size = new Size(137, 26);
		buttonCancel.TabIndex = 26;
		buttonCancel.Text = "";
		buttonCancel.UseVisualStyleBackColor = true;
		// 
		// buttonSave
		// 
		buttonSave.DialogResult = DialogResult.OK;
		buttonSave.Location = new Point(11, 406);
		buttonSave.Margin = new Padding(2);
		buttonSave.Name = "buttonSave";
		buttonSave.Size = new Size(481, 26);
		buttonSave.TabIndex = 27;
		buttonSave.Text = "";
		buttonSave.UseVisualStyleBackColor = true;
		// 
		// VoiceSettingsForm
		// 
		AcceptButton = buttonSave;
		AutoScaleDimensions = new SizeF(6f, 13f);
		AutoScaleMode = AutoScaleMode.Font;
		CancelButton = buttonCancel;
		ClientSize = new Size(644, 443);
		Controls.Add(groupBoxTest);
		Controls.Add(groupBoxHistory);
		Controls.Add(buttonSave);
		Controls.Add(buttonCancel);
		Controls.Add(labelStatus);
		FormBorderStyle = FormBorderStyle.FixedToolWindow;
		Margin = new Padding(2);
		Name = "VoiceSettingsForm";
		Text = "";
		groupBoxTest.ResumeLayout(false);
		groupBoxTest.PerformLayout();
		((ISupportInitialize)trackBarVolume).EndInit();
		groupBoxHistory.ResumeLayout(false);
		ResumeLayout(false);
		PerformLayout();
	}
}
