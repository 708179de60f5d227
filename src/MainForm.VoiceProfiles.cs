/*
 * Sets up the voice-profile page of the main form. It fills the voice-name and output-device combo
 * boxes from the speech engine and the device notifier, wires the control events, and decides
 * whether a profile may be deleted. InitializeControls creates the binding lists over
 * voiceNameOptions and profileDevices, and it must run before ReloadDevices or RefreshVoiceList,
 * which refill those same lists and call ResetBindings on them. The Delete menu item is disabled
 * when MatchesVoice finds the profile referenced in settings or in the cached viewers.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

public partial class MainForm : Form
{
	/// <summary>
	/// Wraps voiceNameOptions itself, so refilling that list and calling ResetBindings updates the
	/// voice combo box without rebinding.
	/// </summary>
	private BindingList<object> voiceNameBindings;

	/// <summary>
	/// Wraps profileDevices, the list ReloadDevices clears and refills in place.
	/// </summary>
	private BindingList<AudioDevice> profileDeviceBindings;

	private readonly BotSettings settings;

	private readonly ViewerCache viewerCache;

	private readonly SpeechEngine speechEngine;

	private readonly AudioDeviceNotifier deviceNotifier;

	private ListView profileList;

	private ContextMenuStrip contextMenu;

	private ToolStripMenuItem deleteProfileMenuItem;

	private ToolStripMenuItem duplicateProfileMenuItem;

	private ListView profileVoiceList;

	private Button addVoiceButton;

	private Button resetVoiceButton;

	private ComboBox voiceNameComboBox;

	private Button testVoiceButton;

	private ToolStripMenuItem removeVoiceMenuItem;

	private ToolStripMenuItem clearVoicesMenuItem;

	private Button renameProfileButton;

	private TextBox profileNameTextBox;

	private Button addProfileButton;

	private ComboBox voiceComboBox;

	private TrackBar levelTrackBar;

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void InitializeControls()
	{
		// "(none)" is always index 0, so a real voice is present only when the list holds more
		// than one entry.
		voiceNameOptions.Add("(none)");
		voiceNameBindings = new BindingList<object>(voiceNameOptions);
		voiceNameComboBox.DataSource = voiceNameBindings;
		// A device with a null Identifier is added as the "(default)" row, ahead of every sorted
		// render device.
		AudioDevice defaultDevice = new AudioDevice();
		defaultDevice.Name = "(default)";
		defaultDevice.Identifier = null;
		defaultDevice.IsActive = true;
		profileDevices.Add(defaultDevice);
		// Sorting by bool keys puts false before true at each stage; the final key sorts devices
		// alphabetically within each group.
		profileDevices.AddRange(deviceNotifier.GetRenderDevices()
			.OrderBy(DelegateCache.Instance.IsVoiceAbsent)
			.ThenBy(DelegateCache.Instance.HasVoiceValue)
			.ThenBy(DelegateCache.Instance.IsNotEnabled)
			.ThenBy(DelegateCache.Instance.GetNameOf));
		profileDeviceBindings = new BindingList<AudioDevice>(profileDevices);
		profileDeviceComboBox.DataSource = profileDeviceBindings;
		profileDeviceComboBox.DropDown += AdjustDropDownWidth;
		profileDeviceComboBox.SelectedIndexChanged += OnProfileDeviceChanged;
		deviceNotifier.RenderDevicesChanged += ReloadDevices;
		profileList.MouseUp += OnProfileListMouseUp;
		profileList.SelectedIndexChanged += RefreshVoiceTree;
		profileNameTextBox.TextChanged += OnProfileNameTextChanged;
		profileVoiceList.MouseUp += OnProfileVoiceListMouseUp;
		profileVoiceList.MouseDoubleClick += ShowSelectedVoice;
		profileVoiceList.KeyDown += HandleDeleteKey2;
		deleteProfileMenuItem.Click += OnDeleteProfileClick;
		duplicateProfileMenuItem.Click += OnDuplicateProfileClick;
		clearVoicesMenuItem.Click += OnClearVoicesClick;
		removeVoiceMenuItem.Click += OnRemoveVoiceMenuClick;
		testVoiceButton.Click += OnTestVoiceClick;
		renameProfileButton.Click += OnRenameClicked;
		renameProfileButton.Enabled = false;
		addProfileButton.Click += OnAddProfileClick;
		addProfileButton.Enabled = false;
		// The list is filled once here, before subscribing to VoiceOptionsChanged, so the combo
		// box starts with the engine's current options.
		RefreshVoiceList(null, EventArgs.Empty);
		speechEngine.VoiceOptionsChanged += RefreshVoiceList;
		resetVoiceButton.Click += ResetFormFields;
		addVoiceButton.Click += OnAddVoiceClick;
		addVoiceButton.Enabled = false;
		levelTrackBar.ValueChanged += UpdateValueLabel;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void ReloadDevices(object sender, EventArgs e)
	{
		// Rebuilds the same list that profileDeviceBindings wraps, keeping the "(default)" row first, and
		// resets the binding list so the combo box shows the new list; the reset does not choose a
		// device for the selected profile, which then gets its own device selected again.
		profileDevices.Clear();
		AudioDevice defaultDevice = new AudioDevice();
		defaultDevice.Name = "(default)";
		defaultDevice.Identifier = null;
		defaultDevice.IsActive = true;
		profileDevices.Add(defaultDevice);
		profileDevices.AddRange(deviceNotifier.GetRenderDevices()
			.OrderBy(DelegateCache.Instance.IsVoiceMissing)
			.ThenBy(DelegateCache.Instance.HasVoiceSet)
			.ThenBy(DelegateCache.Instance.IsNotActive)
			.ThenBy(DelegateCache.Instance.GetLabelOf));
		// The handler is detached so that selection changes raised by ResetBindings don't reach
		// OnProfileDeviceChanged.
		profileDeviceComboBox.SelectedIndexChanged -= OnProfileDeviceChanged;
		profileDeviceBindings.ResetBindings();
		profileDeviceComboBox.SelectedIndexChanged += OnProfileDeviceChanged;
		RefreshVoiceTree(sender, e);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void RefreshVoiceList(object sender, EventArgs e)
	{
		voiceNameOptions.Clear();
		voiceNameOptions.Add("(none)");
		voiceNameOptions.AddRange(speechEngine.VoiceOptions.ToArray());
		voiceNameBindings.ResetBindings();
		// For example, an engine with no voices leaves only "(none)", a count of 1, which disables
		// Test.
		testVoiceButton.Enabled = voiceNameOptions.Count > 1;
	}

	private void OnProfileListMouseUp(object sender, MouseEventArgs e)
	{
		VoiceProfileListItem item = default(VoiceProfileListItem);
		if (e.Button != MouseButtons.Right)
		{
			return;
		}
		// A click on empty space shows no menu.
		item = profileList.GetItemAt(e.X, e.Y) as VoiceProfileListItem;
		if (item == null)
		{
			return;
		}
		// The clicked item travels in the menu's Tag so that the Delete and Duplicate click
		// handlers know which profile they act on.
		contextMenu.Tag = item;
		// A profile still in use can't be deleted, but it can always be duplicated.
		deleteProfileMenuItem.Enabled = !MatchesVoice(item.Profile);
		duplicateProfileMenuItem.Enabled = true;
		contextMenu.Show(Cursor.Position);
	}

	/// <summary>
	/// Returns true at the first place that uses the profile's Id: first the default voice, then
	/// the highlight voice, then the event voice, and after these the commands, the rewards and the
	/// cached viewers.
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
		// Each predicate compares one entry against matcher.Record; Any stops at the first hit and
		// returns false for an empty collection.
		if (settings.customCommands.Commands.Any(matcher.MatchesSession))
		{
			return true;
		}
		if (settings.channelPoints.Rewards.Any(matcher.MatchesChannel))
		{
			return true;
		}
		if (viewerCache.GetViewers().Any(matcher.MatchesParticipant))
		{
			return true;
		}
		return false;
	}
}
