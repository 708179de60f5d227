/*
 * Keeps the form's buttons and settings in step with speech, start, connection and log-level
 * state. Each Set/Enable method follows the same pattern: it may write an entry through
 * AddLogEntry, then sets one button's caption and enabled flag, and sometimes a second control or
 * the refresh timer. The checkbox and log-level handlers copy the control's value into the shared
 * settings object. The refresh timer, its refreshTimerRunning flag and refreshLock are state
 * shared with the rest of the class.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Serilog;
using LogEventLevel = Serilog.Events.LogEventLevel;

public partial class MainForm : Form {
    static MainForm() {
        // Seeds the shared Random with the millisecond part of the current UTC time, so the seed
        // is always between 0 and 999.
        defaultBackColor = Color.FromArgb(232, 232, 232);
        random = new Random(DateTime.UtcNow.Millisecond);
    }

    /// <summary>
    /// Only clears the refreshTimerRunning flag and disables the cancel button; unlike
    /// SetDisconnected it leaves refreshTimer running and undisposed.
    /// </summary>
    private void ResetCancelButton() {
        refreshTimerRunning = false;
        cancelButton2.Text = Module.p<string>(-1997701289);
        cancelButton2.Enabled = false;
    }

    private void OnSpeakCheckedChanged(Object sender, EventArgs e) {
        settings.events.Speak = speakCheckBox.Checked;
    }

    private void OnEnabledCheckedChanged(Object sender, EventArgs e) {
        settings.Enabled = enabledCheckBox3.Checked;
    }

    private void OnStickyCheckedChanged(Object sender, EventArgs e) {
        settings.StickyRandomVoice = stickyCheckBox.Checked;
    }

    private void ShowSpeakFailed() {
        AddLogEntry(Module.q<string>(-1792175926), Module.s<string>(-2109151219), null);
        // MessageBox.Show blocks until the user clicks OK, so the speak button is re-enabled only
        // after the dialog closes; stopButton is left as it was.
        MessageBox.Show(Module.p<string>(2121733456), Module.r<string>(-2054647419), MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
        speakButton.Text = Module.p<string>(-1521700851);
        speakButton.Enabled = true;
    }

    private void SetSpeakStopped() {
        AddLogEntry(Module.t<string>(-2105895022), Module.t<string>(88163535), null);
        speakButton.Text = Module.p<string>(201838749);
        speakButton.Enabled = true;
        stopButton.Enabled = false;
    }

    private void SetSpeakReady() {
        AddLogEntry(Module.p<string>(2114082558), Module.s<string>(786016965), null);
        speakButton.Text = Module.p<string>(-1521700851);
        speakButton.Enabled = true;
        stopButton.Enabled = true;
    }

    /// <summary>
    /// Disables both speak and stop, whereas SetSpeakStopped enables only speak and Ready, Speaking
    /// and Paused enable both.
    /// </summary>
    private void SetSpeakBusy() {
        AddLogEntry(Module.q<string>(-1792175926), Module.r<string>(2121950660), null);
        speakButton.Text = Module.p<string>(-477457648);
        speakButton.Enabled = false;
        stopButton.Enabled = false;
    }

    private void SetSpeaking() {
        AddLogEntry(Module.q<string>(-1792175926), Module.s<string>(1408349566), null);
        speakButton.Text = Module.q<string>(296080127);
        speakButton.Enabled = true;
        stopButton.Enabled = true;
    }

    private void SetSpeakPaused() {
        AddLogEntry(Module.r<string>(369305874), Module.p<string>(1028904289), null);
        speakButton.Text = Module.r<string>(-666916831);
        speakButton.Enabled = true;
        stopButton.Enabled = true;
    }

    private void EnableReplay() {
        replayButton.Text = Module.p<string>(-1457931978);
        replayButton.Enabled = true;
    }

    private void SetStartReady() {
        AddLogEntry(Module.r<string>(1576866981), Module.q<string>(-404198254), null);
        startButton.Text = Module.s<string>(-1669353984);
        startButton.Enabled = true;
    }

    private void SetStartBusy() {
        AddLogEntry(Module.s<string>(1890794008), Module.t<string>(-1841971893), null);
        startButton.Text = Module.t<string>(-2095346736);
        startButton.Enabled = false;
    }

    private void SetStartRunning() {
        AddLogEntry(Module.p<string>(628543177), Module.t<string>(1394803224), null);
        startButton.Text = Module.r<string>(1393097732);
        startButton.Enabled = true;
        // The monitor text box is disabled here, and SetStartReady and SetStartBusy do not enable
        // it again.
        textBoxMonitor.Enabled = false;
    }

    private void EnableClose() {
        closeButton.Text = Module.t<string>(291224618);
        closeButton.Enabled = true;
    }

    private void SetDisconnected() {
        AddLogEntry(Module.p<string>(1162081682), Module.q<string>(-1500884311), null);
        // Clears the session before re-enabling the cancel button and tearing down the timer.
        ResetSession();
        cancelButton2.Text = Module.r<string>(-903655265);
        cancelButton2.Enabled = true;
        refreshTimerRunning = false;
        // Setting the field to null after Dispose makes a repeated call skip this block rather
        // than stop a disposed timer again.
        if (null != refreshTimer) {
            refreshTimer.Stop();
            refreshTimer.Dispose();
            refreshTimer = null;
        }
    }

    private void DisableNext() {
        nextButton.Text = Module.r<string>(484075323);
        nextButton.Enabled = false;
    }

    private void EnableNext() {
        AddLogEntry(Module.t<string>(-1944456162), Module.r<string>(88748727), null);
        // If LoadNextEntry throws, the exception skips the lines below, so the next button keeps
        // its previous caption and enabled state.
        LoadNextEntry();
        nextButton.Text = Module.q<string>(-2049607359);
        nextButton.Enabled = true;
    }

    private void SetConnecting() {
        connectButton.Text = Module.s<string>(491579626);
        connectButton.Enabled = false;
    }

    private void SetConnected() {
        AddLogEntry(Module.p<string>(1162081682), Module.t<string>(-736536538), null);
        // The refresh timer is started before the connect button becomes clickable again.
        StartRefreshTimer();
        connectButton.Text = Module.t<string>(-1158827943);
        connectButton.Enabled = true;
    }

    private void OnLogLevelChanged(Object sender, EventArgs e) {
        // Unboxing cast: SelectedItem must be a LogEventLevel, or this throws
        // InvalidCastException, or NullReferenceException when nothing is selected.
        LogEventLevel level = (LogEventLevel)logLevelComboBox.SelectedItem;
        // Logged before the switches change, so it is filtered by the old levels; going from
        // Warning to Debug, this Information entry is dropped.
        Log.Information(Module.r<string>(-820273682), level);

        AppBootstrap.FileLevelSwitch.MinimumLevel = level;
        // Console output never goes below Debug: a selected Verbose level is shown as Debug there,
        // while the file switch takes the selected level as it is.
        AppBootstrap.ConsoleLevelSwitch.MinimumLevel =
            level == LogEventLevel.Verbose
                ? LogEventLevel.Debug
                : level;
        settings.LogLevel = level;
    }

    private bool IsSelectedDevice(AudioDevice device) {
        return settings.textToSpeech.DeviceGuid == device.Identifier;
    }

    private void RefreshViewers() {
        // The lock is held for the whole loop, so other code that locks refreshLock waits until
        // every viewer row is bound.
        lock (refreshLock) {
            foreach (var viewer in viewerCache.GetViewers()) {
                BindViewerRow(viewer);
            }
        }
    }

    /// <summary>
    /// Calls the click handler directly, so it runs even when startButton is disabled.
    /// </summary>
    private void PerformStart() {
        OnStartClick(startButton, EventArgs.Empty);
    }

    private void PerformSpeak() {
        OnSpeakClick(speakButton, EventArgs.Empty);
    }

    private bool IsIgnoredVoicesProfile(IgnoreProfileItem choice) {
        return settings.IgnoredVoicesProfile == choice.Id;
    }
}
