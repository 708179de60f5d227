using System.ComponentModel;
using System.Windows.Forms;

public partial class VoiceSettingsForm : Form
{
	private readonly SpeechEngine _speechEngine;

	private readonly BotSettings _botSettings;

	private readonly ProfileRepository _profileRepository;

	/// <summary>
	/// Wraps _voices, whose first entry is always the "Default device" string; OnVoicesChanged
	/// refills the list in place and calls ResetBindings so the combo box sees the new items.
	/// </summary>
	private readonly BindingList<object> _voiceBinding;

	/// <summary>
	/// Set by EditViewer before the dialog is shown.
	/// </summary>
	private Viewer _viewer;

	private IContainer components;

	private GroupBox groupBoxTest;

	private Button buttonReset;

	private TextBox textBoxRate;

	private Label labelRate;

	private TextBox textBoxPitch;

	private Label labelPitch;

	private Label labelDevice;

	private ComboBox comboBoxDevice;

	private TextBox textBoxMessage;

	private Button buttonTest;

	private GroupBox groupBoxHistory;

	private ListBox listBoxHistory;

	private Label labelStatus;

	private Label labelVolumeValue;

	private TrackBar trackBarVolume;

	private Label labelVolume;

	private Button buttonCancel;

	private Button buttonSave;
}
