/*
 * Three async click handlers share one connection manager and the form's timer flags. The connect
 * and next buttons follow the same pattern: if their timer is running, the click cancels the
 * pending reconnect; otherwise it toggles the chat or channel connection. The close button either
 * signs in, or stops every timer, shuts down and resets the form.
 */
using System;
using System.Windows.Forms;

public partial class MainForm : Form
{
	private async void ConnectButton_Click(object sender, EventArgs e)
	{
		// Disabling first blocks a second click while the await runs; the toggle paths leave it
		// disabled.
		this.connectButton.Enabled = false;
		if (this.retryTimerRunning)
		{
			this.StopRetryTimer();
			this.connectionManager.CancelReconnect();
			this.connectButton.Text = Module.s<string>(-751999314);
			// After cancelling, the button is usable only while still signed in.
			this.connectButton.Enabled = this.connectionManager.IsSignedIn;
			return;
		}
		if (!this.connectionManager.IsChatConnected)
		{
			await this.connectionManager.ConnectAsync();
		}
		else
		{
			await this.connectionManager.DisconnectAsync(true);
		}
	}

	private async void NextButton_Click(object sender, EventArgs e)
	{
		this.nextButton.Enabled = false;
		if (this.pollTimerRunning)
		{
			this.StopPollTimer();
			this.connectionManager.CancelChannelReconnect();
			this.nextButton.Text = Module.s<string>(-751999314);
			this.nextButton.Enabled = this.connectionManager.IsSignedIn;
			return;
		}
		if (!this.connectionManager.IsChannelConnected)
		{
			await this.connectionManager.StartAsync();
		}
		else
		{
			await this.connectionManager.StopChannelAsync(true);
		}
	}

	private async void CloseButton_Click(object sender, EventArgs e)
	{
		// All four buttons stay disabled through either await.
		this.nextButton.Enabled = false;
		this.connectButton.Enabled = false;
		this.cancelButton2.Enabled = false;
		this.closeButton.Enabled = false;
		if (!this.connectionManager.IsSignedIn)
		{
			await this.connectionManager.SignInAsync(false);
		}
		else
		{
			// Timers stop before the shutdown await, so none runs during it.
			this.StopRefreshTimer();
			this.StopPollTimer();
			this.StopRetryTimer();
			await this.connectionManager.ShutdownAsync(true);
			this.closeButton.Text = Module.q<string>(-1433087054);
			// Only close and clear come back afterwards; next and connect stay disabled.
			this.closeButton.Enabled = true;
			this.clearButton.Enabled = true;
			this.previewBox.Image = LocalizedResources.ProfileImagePlaceholder;
			this.previewBox.Refresh();
			this.titleLabel.Text = Module.r<string>(-1472607881);
			this.statusLabel.Text = string.Empty;
		}
	}
}
