/*
 * Event handlers for the main form that regenerate the instance identifier after a confirmation
 * dialog, pause or resume speech, start the event socket session once a stored token exists, and
 * either toggle the chat connection or cancel a pending reconnect countdown, all working through
 * the form's shared controls, settings and services.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Serilog;

public partial class MainForm : Form
{
    private async void RegenerateInstanceId()
    {
        var sb = new StringBuilder();
        sb.AppendLine("" + AppBootstrap.AppName + "");
        sb.AppendLine("");
        sb.AppendLine("");
        // Anything other than OK leaves the existing identifier untouched.
        if (new MessageBoxForm().ShowMessageDialog(this, "" + AppBootstrap.AppName + "", sb.ToString(), MessageBoxIcon.Question) != DialogResult.OK)
            return;

        this.settings.InstanceId = Guid.NewGuid();
        // The new identifier is persisted before it is announced and shown, so the notification
        // and status label match the stored value.
        this.settings.Save();
        this.notificationService.Notify(this.settings.InstanceId.ToString());
        this.statusLabel.Text = this.settings.InstanceId.ToString();
        this.Text = string.Format("", AppBootstrap.AppName, this.settings.InstanceName, AppBootstrap.CurrentVersion);
    }

    private async void ToggleSpeaking()
    {
        // Both buttons are disabled on the resume and pause paths alike, and neither path
        // re-enables them here.
        this.speakButton.Enabled = false;
        this.stopButton.Enabled = false;

        if (this.speechEngine.IsPaused)
        {
            Log.Information("");
            this.speechEngine.Resume();
            return;
        }

        this.speakButton.Text = "";
        Log.Information("");
        this.speechEngine.Pause();
    }

    private async void StartSession()
    {
        // A missing session or an empty access token stops the start before any control is locked.
        if (!this.tokenStore.TryGetToken(KnownGuids.StreamlabsKey, out TwitchSession session) || string.IsNullOrEmpty(session.AccessToken))
        {
            this.AddLogEntry("", "", null);
            return;
        }

        this.startButton.Enabled = false;
        this.textBoxToken.ReadOnly = true;

        // An already initialized client is re-enabled rather than initialized a second time.
        if (this.eventSocketClient.IsInitialized)
        {
            this.eventSocketClient.Enable(true);
            return;
        }

        this.startButton.Text = "";
        await this.eventSocketClient.InitializeAsync();
    }

    private async void ToggleConnection()
    {
        this.cancelButton2.Enabled = false;

        // When no countdown is running, the button toggles the connection; otherwise it stops
        // the countdown and cancels the reconnect without disconnecting.
        if (!this.refreshTimerRunning)
        {
            if (!this.connectionManager.IsChatConnected)
                await this.connectionManager.ConnectAsync();
            else
                await this.connectionManager.DisconnectAsync(true);
            return;
        }

        this.StopRefreshTimer();
        this.connectionManager.CancelReconnect();
        this.cancelButton2.Text = "";
        // The cancel button becomes usable again only while signed in.
        this.cancelButton2.Enabled = this.connectionManager.IsSignedIn;
    }
}
