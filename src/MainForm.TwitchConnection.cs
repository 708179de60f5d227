/*
 * Connects the form to a ConnectionHandler: WireEvents subscribes form handlers to its connection,
 * chat, PubSub, reward and failure events and sets the starting UI state, and UnwireEvents removes
 * those same fifteen event subscriptions. Handlers can be raised off the UI thread, so most pass
 * their work to the UI thread through Invoke, often packing sender and arguments into a small
 * closure object first. Reward events add or remove RewardListItem entries in itemList. LoadAvatar
 * turns a downloaded picture into a round 48-pixel bitmap and falls back to the placeholder image.
 * OnCountdownTick counts retryCount down on the cancel button while refreshTimerRunning is set.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

public partial class MainForm : Form
{
	private bool refreshTimerRunning;

	private readonly ConnectionHandler connectionManager;

	private ListView itemList;

	private Label subtitleLabel;

	private Label titleLabel;

	private PictureBox previewBox;

	private Button connectButton;

	private Button nextButton;

	private Button cancelButton2;

	private Button clearButton;

	private Button closeButton;

	/// <summary>
	/// ChatDisconnected gets two handlers, OnValueChanged then OnConnectionElapsed, which run in
	/// that order on each raise. The cancel, next and connect buttons start disabled, and the
	/// preview starts with the placeholder image.
	/// </summary>
	private void WireEvents()
	{
		connectionManager.Failed += OnError;
		connectionManager.SignedIn += OnItemAdded;
		connectionManager.MessageLogged += LogPair;
		connectionManager.ChannelConnected += OnClosing;
		connectionManager.ChannelConnecting += OnItemsRefreshRequested;
		connectionManager.ChatConnected += OnStarted;
		connectionManager.PubSubReconnected += OnFlushed;
		connectionManager.Connected2 += OnStatusRefreshRequested;
		connectionManager.ChatDisconnected += OnValueChanged;
		connectionManager.ChatDisconnected += OnConnectionElapsed;
		connectionManager.RewardAdded += OnUserJoined;
		connectionManager.RewardRemoved += OnUserLeft;
		connectionManager.PubSubConnecting += OnRefreshed;
		connectionManager.PubSubDisconnected += OnLoaded;
		connectionManager.ChatConnecting += OnStopped;
		subtitleLabel.Font = new Font(DefaultFont.FontFamily, 8f);
		titleLabel.Font = new Font(DefaultFont.FontFamily, 12f, FontStyle.Bold);
		closeButton.Click += CloseButton_Click;
		clearButton.Click += OnResetConnection;
		cancelButton2.Click += CancelButton2_Click;
		cancelButton2.Enabled = false;
		nextButton.Click += NextButton_Click;
		nextButton.Enabled = false;
		connectButton.Click += ConnectButton_Click;
		connectButton.Enabled = false;
		previewBox.Image = LocalizedResources.ProfileImagePlaceholder;
		previewBox.Refresh();
	}

	/// <summary>
	/// Detaches every connectionManager subscription that WireEvents makes, including both
	/// ChatDisconnected handlers; the button Click handlers and the fonts stay in place.
	/// </summary>
	private void UnwireEvents()
	{
		connectionManager.SignedIn -= OnItemAdded;
		connectionManager.MessageLogged -= LogPair;
		connectionManager.ChatConnected -= OnStarted;
		connectionManager.PubSubReconnected -= OnFlushed;
		connectionManager.ChatDisconnected -= OnValueChanged;
		connectionManager.ChatDisconnected -= OnConnectionElapsed;
		connectionManager.RewardAdded -= OnUserJoined;
		connectionManager.RewardRemoved -= OnUserLeft;
		connectionManager.PubSubConnecting -= OnRefreshed;
		connectionManager.PubSubDisconnected -= OnLoaded;
		connectionManager.ChatConnecting -= OnStopped;
		connectionManager.ChannelConnected -= OnClosing;
		connectionManager.ChannelConnecting -= OnItemsRefreshRequested;
		connectionManager.Connected2 -= OnStatusRefreshRequested;
		connectionManager.Failed -= OnError;
	}

	/// <summary>
	/// Downloads the image at url and returns a new 48x48 32-bit ARGB bitmap; the whole source is
	/// stretched into that square, so a 96x64 picture becomes 48x48 without keeping its aspect
	/// ratio.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private Bitmap LoadAvatar(string url)
	{
		Image image = null;
		Bitmap bitmap = null;
		Bitmap result = null;
		int width = 48;
		int height = 48;
		try
		{
			using (WebResponse webResponse = WebRequest.Create(url).GetResponse())
			using (Stream stream = webResponse.GetResponseStream())
			{
				Rectangle destRect = new Rectangle(0, 0, width, height);
				image = Image.FromStream(stream);
				bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
				bitmap.SetResolution(image.HorizontalResolution, image.VerticalResolution);
				using (Graphics graphics = Graphics.FromImage(bitmap))
				using (GraphicsPath path = new GraphicsPath())
				using (ImageAttributes imageAttributes = new ImageAttributes())
				{
					graphics.SmoothingMode = SmoothingMode.HighQuality;
					graphics.CompositingQuality = CompositingQuality.HighQuality;
					graphics.InterpolationMode = InterpolationMode.HighQualityBilinear;
					graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
					path.AddEllipse(0, 0, width, height);
					// Pixels outside the ellipse are never drawn, so the corners of the new ARGB
					// bitmap stay transparent.
					graphics.SetClip(path, CombineMode.Replace);
					// Mirrored tiling makes interpolation at the image edges sample image pixels
					// rather than empty space, which avoids a faint border.
					imageAttributes.SetWrapMode(WrapMode.TileFlipXY);
					graphics.DrawImage(image, destRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, imageAttributes);
				}
				result = bitmap;
			}
		}
		catch (Exception)
		{
			// A failure in the request, decoding or drawing discards the partly built bitmap,
			// writes a log line and returns the placeholder image instead.
			bitmap?.Dispose();
			WriteLog(Strings.r<string>(1440516213));
			result = LocalizedResources.ProfileImagePlaceholder;
		}
		finally
		{
			// Only the drawn copy is kept, so the decoded source is released either way.
			image?.Dispose();
		}
		return result;
	}

	/// <summary>
	/// Off the UI thread, the sender and reward go through the closure to InvokeHandler on the UI
	/// thread, and this call waits for it; on the UI thread the reward is wrapped in a new
	/// RewardListItem and appended.
	/// </summary>
	private void OnUserJoined(object sender, ChannelPointReward e)
	{
		EventInvokeClosure closure = new EventInvokeClosure();
		closure.Owner = this;
		closure.Sender = sender;
		closure.Args = e;
		if (InvokeRequired)
		{
			Invoke(new Action(closure.InvokeHandler));
			return;
		}
		itemList.Items.Add(new RewardListItem(closure.Args));
	}

	private void OnUserLeft(object sender, ChannelPointReward e)
	{
		EventFinishClosure closure = new EventFinishClosure();
		closure.Owner = this;
		closure.Sender = sender;
		closure.Args = e;
		if (InvokeRequired)
		{
			Invoke(new Action(closure.InvokeFinish));
			return;
		}
		// Items are matched by the reward they carry, and only the first match is handled; a
		// reward that is not listed is ignored. Returning right after RemoveUserItem stops the
		// loop from stepping on after that call.
		foreach (RewardListItem item in itemList.Items)
		{
			if (item.Reward != closure.Args)
			{
				continue;
			}
			RemoveUserItem(item, true);
			return;
		}
	}

	/// <summary>
	/// Invoke runs LoadPicture on the UI thread and makes the thread that raised SignedIn wait
	/// until it finishes.
	/// </summary>
	private void OnItemAdded(object sender, TwitchAccount e)
	{
		ImageLoader loader = new ImageLoader();
		loader.Owner = this;
		loader.Item = e;
		Invoke(new Action(loader.LoadPicture));
	}

	/// <summary>
	/// Every notice is logged. Only fatal notices show an error box, and MessageBox.Show blocks the
	/// raising thread until the box is closed; after that, ResetCancelButton runs on the UI thread.
	/// </summary>
	private void OnError(object sender, NoticeArgs e)
	{
		WriteLog(e.Message);
		if (!e.IsFatal)
		{
			return;
		}
		MessageBox.Show(e.Message, e.Caption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
		Invoke(new Action(ResetCancelButton));
	}

	private void OnStarted(object sender, EventArgs e)
	{
		Invoke(new Action(SetConnected));
	}

	private void OnStopped(object sender, EventArgs e)
	{
		Invoke(new Action(SetDisconnected));
	}

	/// <summary>
	/// The reconnect arguments are stored in a SelectionContext, and its InitializeTimer runs on
	/// the UI thread.
	/// </summary>
	private void OnValueChanged(object sender, ConnectionHandler.ReconnectArgs e)
	{
		SelectionContext context = new SelectionContext();
		context.Owner = this;
		context.Options = e;
		Invoke(new Action(context.InitializeTimer));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnCountdownTick(object sender, EventArgs e)
	{
		// Ticks arriving while the countdown is not running leave the counter and button text unchanged.
		if (!refreshTimerRunning)
		{
			return;
		}
		// With retryCount at 3, three ticks show 2, 1 and 0 on the cancel button, and the tick
		// that reaches 0 also calls StopRefreshTimer.
		retryCount--;
		cancelButton2.Text = string.Format(Strings.r<string>(219548791), retryCount);
		if (retryCount <= 0)
		{
			StopRefreshTimer();
		}
	}

	/// <summary>
	/// PubSubReconnected runs DisableNext on the UI thread, while PubSubConnecting runs EnableNext
	/// through OnRefreshed below.
	/// </summary>
	private void OnFlushed(object sender, EventArgs e)
	{
		Invoke(new Action(DisableNext));
	}

	private void OnRefreshed(object sender, EventArgs e)
	{
		Invoke(new Action(EnableNext));
	}

	/// <summary>
	/// PubSubDisconnected follows the same pattern as OnValueChanged: its reconnect arguments go
	/// into a LoadedClosure, whose RunTimerSetup runs on the UI thread.
	/// </summary>
	private void OnLoaded(object sender, ConnectionHandler.ReconnectArgs e)
	{
		LoadedClosure closure = new LoadedClosure();
		closure.Host = this;
		closure.Options = e;
		Invoke(new Action(closure.RunTimerSetup));
	}
}
