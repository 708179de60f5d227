using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

public partial class MainForm : Form
{
	private BindingList<object> stringBindings;

	private BindingList<AudioDevice> voiceBindings;

	private readonly BotSettings settings;

	private readonly ViewerCache deviceCatalog;

	private readonly SpeechEngine changeNotifier;

	private readonly DownloadService reloadSource;

	private ListView languageList;

	private ContextMenuStrip contextMenu;

	private ToolStripMenuItem menuItemSetDefault;

	private ToolStripMenuItem menuItemClearSelection;

	private ListView deviceList;

	private Button okButton;

	private Button cancelButton3;

	private ComboBox languageComboBox;

	private Button clearListButton;

	private ToolStripMenuItem defaultVoiceMenuItem;

	private ToolStripMenuItem menuItemEdit;

	private Button addButton;

	private TextBox searchTextBox;

	private Button addButton5;

	private ComboBox voiceComboBox;

	private TrackBar levelTrackBar;

	/// <summary>
	/// Both combo boxes start with a placeholder row at index 0, "(none)" for voice options and a
	/// "(default)" device with a null Id, so selecting the first entry means no explicit choice.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void InitializeControls()
	{
		pendingActions.Add("(none)");
		stringBindings = new BindingList<object>(pendingActions);
		languageComboBox.DataSource = stringBindings;
		AudioDevice defaultDevice = new AudioDevice();
		defaultDevice.Prefix = "(default)";
		defaultDevice.Identifier = null;
		defaultDevice.IsSuffixed = true;
		userBuffer.Add(defaultDevice);
		// Sorting keys are applied in order, so the device name only breaks ties after the three
		// flag keys; false sorts before true for each flag.
		userBuffer.AddRange(reloadSource.GetVoices()
			.OrderBy(DelegateCache.Instance.IsVoiceAbsent)
			.ThenBy(DelegateCache.Instance.HasVoiceValue)
			.ThenBy(DelegateCache.Instance.IsNotEnabled)
			.ThenBy(DelegateCache.Instance.GetNameOf));
		voiceBindings = new BindingList<AudioDevice>(userBuffer);
		_Rr1y2lVAaNff61O19IAskRerkQO.DataSource = voiceBindings;
		_Rr1y2lVAaNff61O19IAskRerkQO.DropDown += AdjustDropDownWidth;
		_Rr1y2lVAaNff61O19IAskRerkQO.SelectedIndexChanged += OnProfileDeviceChanged;
		reloadSource.VoicesChanged += ReloadDevices;
		languageList.MouseUp += OnVoiceListMouseUp;
		languageList.SelectedIndexChanged += RefreshVoiceTree;
		searchTextBox.TextChanged += OnSearchTextChanged;
		deviceList.MouseUp += OnVoiceListMouseUp2;
		deviceList.MouseDoubleClick += ShowSelectedVoice;
		deviceList.KeyDown += HandleDeleteKey2;
		menuItemSetDefault.Click += OnLanguageSelectionChanged;
		menuItemClearSelection.Click += PopulateVoices;
		menuItemEdit.Click += DeleteSelectedDevice;
		defaultVoiceMenuItem.Click += OnDeleteClicked;
		clearListButton.Click += SaveProfile;
		addButton.Click += OnRenameClicked;
		addButton.Enabled = false;
		addButton5.Click += OnAddVoiceClicked;
		addButton5.Enabled = false;
		// Runs once before subscribing so the list is filled even if VoiceOptionsChanged never
		// fires.
		RefreshVoiceList(null, EventArgs.Empty);
		changeNotifier.VoiceOptionsChanged += RefreshVoiceList;
		cancelButton3.Click += ResetFormFields;
		okButton.Click += UpdateSelectedProfile;
		okButton.Enabled = false;
		levelTrackBar.ValueChanged += UpdateValueLabel;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void ReloadDevices(object sender, EventArgs e)
	{
		// Rebuilds the same list that voiceBindings wraps, keeping the "(default)" row first, and
		// resets the binding list so the combo box shows the new list; the reset does not choose a
		// device for the selected profile, which then gets its own device selected again.
		userBuffer.Clear();
		AudioDevice defaultDevice = new AudioDevice();
		defaultDevice.Prefix = "(default)";
		defaultDevice.Identifier = null;
		defaultDevice.IsSuffixed = true;
		userBuffer.Add(defaultDevice);
		userBuffer.AddRange(reloadSource.GetVoices()
			.OrderBy(DelegateCache.Instance.IsVoiceMissing)
			.ThenBy(DelegateCache.Instance.HasVoiceSet)
			.ThenBy(DelegateCache.Instance.IsNotActive)
			.ThenBy(DelegateCache.Instance.GetLabelOf));
		_Rr1y2lVAaNff61O19IAskRerkQO.SelectedIndexChanged -= OnProfileDeviceChanged;
		voiceBindings.ResetBindings();
		_Rr1y2lVAaNff61O19IAskRerkQO.SelectedIndexChanged += OnProfileDeviceChanged;
		RefreshVoiceTree(sender, e);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void RefreshVoiceList(object sender, EventArgs e)
	{
		// The "(none)" row is re-added first so index 0 keeps meaning no option after every
		// refresh.
		pendingActions.Clear();
		pendingActions.Add("(none)");
		pendingActions.AddRange(changeNotifier.VoiceOptions.ToArray());
		stringBindings.ResetBindings();
		// Enabled only when at least one real option exists beyond the "(none)" placeholder.
		clearListButton.Enabled = pendingActions.Count > 1;
	}

	private void OnVoiceListMouseUp(object sender, MouseEventArgs e)
	{
		VoiceProfileListItem item = default(VoiceProfileListItem);
		if (e.Button != MouseButtons.Right)
		{
			return;
		}
		// A click on empty space shows no menu.
		item = languageList.GetItemAt(e.X, e.Y) as VoiceProfileListItem;
		if (item == null)
		{
			return;
		}
		// The menu handlers read the clicked item back from this Tag.
		contextMenu.Tag = item;
		// A voice still in use cannot be removed, so this item is disabled whenever MatchesVoice
		// finds a reference to the profile.
		menuItemSetDefault.Enabled = !MatchesVoice(item.Profile);
		menuItemClearSelection.Enabled = true;
		contextMenu.Show(Cursor.Position);
	}

	/// <summary>
	/// True when the profile's Id is still the default, highlight or event voice, or is used by any
	/// custom command, channel-point reward or cached viewer; the first match short-circuits the
	/// rest, so the viewer lookup runs only when nothing else uses it.
	/// </summary>
	private bool MatchesVoice(VoiceProfile profile)
	{
		VoiceMatcher matcher = new VoiceMatcher();
		matcher.Record = profile;
		if (settings.DefaultVoice == matcher.Record.Id)
		{
			return true;
		}
		if (settings.HighlightVoice == matcher.Record.Id)
		{
			return true;
		}
		if (settings.events.Voice == matcher.Record.Id)
		{
			return true;
		}
		if (settings.customCommands.Commands.Any(matcher.MatchesSession))
		{
			return true;
		}
		if (settings.channelPoints.Rewards.Any(matcher.MatchesChannel))
		{
			return true;
		}
		if (deviceCatalog.GetViewers().Any(matcher.MatchesParticipant))
		{
			return true;
		}
		return false;
	}
}
