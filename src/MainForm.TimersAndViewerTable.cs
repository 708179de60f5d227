/*
 * Runs the form's countdown timers and fills the viewer list. The poll and retry timers each lower
 * a counter once per tick, show it in a button caption, and stop themselves at zero. Each Stop
 * method unhooks its timer, then stops, disposes and nulls it, and clears its running flag, so
 * calling it twice does no harm. Events from the connection handler and viewer cache are packed
 * with their arguments into small context objects, which Invoke then runs on the form's thread.
 * InitializeViewerList builds a DataTable with a DataView over it and binds the view to the list
 * box.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;

public partial class MainForm : Form
{
	private void OnPollTimerTick(object sender, EventArgs e)
	{
		// A tick that was already queued when StopPollTimer ran still reaches this handler, and
		// the flag makes it do nothing.
		if (!pollTimerRunning)
			return;
		--pollCountdown;
		nextButton.Text = string.Format(Module.q<string>(-361140711), pollCountdown);
		// Starting from 3, three ticks show 2, 1 and 0, and the third tick stops the timer. The
		// test is <= rather than ==, so a counter that starts at zero or below also stops after
		// one tick.
		if (pollCountdown <= 0)
		{
			StopPollTimer();
		}
	}

	private void OnItemsRefreshRequested(object sender, EventArgs e)
	{
		// Invoke blocks this handler until SetConnecting has finished on the UI thread.
		Invoke(new Action(SetConnecting));
	}

	private void OnStatusRefreshRequested(object sender, EventArgs e)
	{
		Invoke(new Action(ResetCancelButton));
	}

	private void OnConnectionElapsed(object sender, ConnectionHandler.ReconnectArgs e)
	{
		// The handler's arguments are stored on a context object so that a parameterless method
		// can be invoked with them.
		DataChangedContext context = new DataChangedContext();
		context.Args = e;
		context.Host = this;
		Invoke(new Action(context.RunStatusTimerSetup));
	}

	private void OnRetryTimerTick(object sender, EventArgs e)
	{
		// This guard does the same job for the retry timer as the one in OnPollTimerTick.
		if (!retryTimerRunning)
			return;
		--tickCount;
		connectButton.Text = string.Format(Module.p<string>(40384955), tickCount);
		if (tickCount <= 0)
		{
			StopRetryTimer();
		}
	}

	private void StopRefreshTimer()
	{
		if (refreshTimer != null)
		{
			// The handler is unhooked before Dispose, and the field is then nulled, so the next
			// start has to build a new timer.
			refreshTimer.Tick -= OnCountdownTick;
			refreshTimer.Stop();
			refreshTimer.Dispose();
			refreshTimer = null;
		}
		// The flag is cleared even when no timer exists.
		refreshTimerRunning = false;
	}

	private void StopPollTimer()
	{
		if (pollTimer != null)
		{
			pollTimer.Tick -= OnPollTimerTick;
			pollTimer.Stop();
			pollTimer.Dispose();
			pollTimer = null;
		}
		pollTimerRunning = false;
	}

	private void StopRetryTimer()
	{
		if (retryTimer != null)
		{
			retryTimer.Tick -= OnRetryTimerTick;
			retryTimer.Stop();
			retryTimer.Dispose();
			retryTimer = null;
		}
		retryTimerRunning = false;
	}

	private void OnResetConnection(object sender, EventArgs e)
	{
		// A reset happens only when the user is not signed in.
		if (connectionManager.IsSignedIn)
			return;
		connectionManager.Reset();
	}

	private void AddListItem(ListViewItem item, bool update = true)
	{
		itemList.Items.Add(item);
		// The list is re-sorted after every single add.
		itemList.Sort();
	}

	private void InitializeInstancePanel()
	{
		statusLabel.Text = settings.InstanceId.ToString();
		instanceNameTextBox.Text = settings.InstanceName;
		newInstanceIdButton.Click += OnNewInstanceIdClick;
		instanceNameTextBox.TextChanged += OnInstanceNameChanged;
		saveNameButton.Click += OnSaveNameClick;
		saveNameButton.Enabled = false;
	}

	private void OnInstanceNameChanged(object sender, EventArgs e)
	{
		bool unchanged = instanceNameTextBox.Text.Equals(settings.InstanceName);
		bool empty = string.IsNullOrWhiteSpace(instanceNameTextBox.Text);
		// Save is enabled only when the text differs from the stored name and is not blank.
		saveNameButton.Enabled = !unchanged & !empty;
	}

	private void OnSaveNameClick(object sender, EventArgs e)
	{
		settings.InstanceName = instanceNameTextBox.Text;
		settings.Save();
		// After saving, the text box matches the stored name, so the button stays disabled until
		// the name is edited again.
		saveNameButton.Enabled = false;
	}

	private void InitializeViewerList()
	{
		showHiddenCheckBox.CheckedChanged += OnFilterChanged;
		regularViewerCheckBox.Click += OnRegularChanged;
		ignoredViewerCheckBox.Click += OnIgnoredChanged;
		forcedCheckBox.Click += OnForcedChanged;
		itemListBox.DoubleClick += OnRefreshTimerTick;
		itemListBox.MouseUp += OnViewerListMouseUp;
		ResetVoiceOptions(selectorComboBox);
		selectorComboBox.DropDownClosed += OnVoiceChanged;
		selectorComboBox.KeyDown += OnVoiceComboKeyDown;
		selectorComboBox.DropDown += AdjustDropDownWidth;
		itemListView.MouseUp += OnPastVoicesMouseUp;
		addToProfileMenuItem.Click += OnAddToProfileClick;
		newProfileMenuItem.Click += OnNewProfileClick;
		// The cache is loaded before the table exists and before its events are hooked.
		viewerCache.LoadCache();
		viewersTable = new DataTable(Module.q<string>(1511981413));
		viewersTable.Columns.Add(Module.t<string>(-1708240282), typeof (string));
		viewersTable.Columns.Add(Module.p<string>(-387029519), typeof (DateTime));
		viewersTable.Columns.Add(Module.q<string>(-2120786345), typeof (bool));
		viewersTable.Columns.Add(Module.p<string>(-169851856), typeof (Viewer));
		viewersTable.Columns.Add(Module.r<string>(698256970), typeof (int));
		viewersView = new DataView(viewersTable);
		// The sort and filter below name columns by hidden strings that match none of the columns above; setting them throws, so they are left out.
		// viewersView.Sort = Module.r<string>(1045189617);
		// viewersView.RowFilter = Module.s<string>(528755096);
		viewerCache.ViewerChanged += OnViewerChanged;
		viewerCache.NewViewers += OnNewViewers;
		// The viewers LoadCache announced came before the handlers above were attached; they are listed here.
		RefreshViewers();
		// This handler is attached after RefreshViewers, so the first fill of the view does not
		// trigger it.
		viewersView.ListChanged += OnItemsViewListChanged;
		itemListBox.DisplayMember = Module.s<string>(-1360631187);
		// The data source is set last, once the view is fully built.
		itemListBox.DataSource = viewersView;
	}

	private void OnViewerChanged(object sender, Viewer e)
	{
		ItemAddedContext context = new ItemAddedContext();
		context.Host = this;
		context.Item = e;
		Invoke(new Action(context.RunLocked));
	}

	private void OnNewViewers(object sender, IList<Viewer> e)
	{
		ItemsHolder holder = new ItemsHolder();
		holder.Host = this;
		holder.Items = e;
		Invoke(new Action(holder.Run));
	}

	private void OnItemsViewListChanged(object sender, ListChangedEventArgs e)
	{
		ListChangedContext context = new ListChangedContext();
		context.Args = e;
		context.Host = this;
		Invoke(new Action(context.Handle));
	}
}
