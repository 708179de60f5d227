/*
 * Checks the published releases for each update channel, shows whether the selected channel has a
 * newer release, then downloads, checks and installs it. CheckForUpdatesAsync must succeed before
 * the form is shown, because OnLoad reads the channel list and selected release that it fills. A
 * button click starts the download or install on a thread-pool task, and every control change from
 * those tasks is marshalled back to the UI thread. Installing backs up the base directory into a
 * zip and extracts the release into a staging folder. It then moves replaced files into a
 * per-version folder, moves the new files in, starts the executable again with a relaunch argument
 * and exits. The flags _isBusy, _isDownloading and _downloadCompleted tie the buttons, closing the
 * window and the background tasks together.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Markdig;
using Serilog;

public class UpdateForm : Form
{
    #region Windows Form Designer generated code
    /// <summary>
    /// InitializeComponent does not assign this container, so Dispose only frees it when something
    /// else has set it.
    /// </summary>
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.Label label15;
    private System.Windows.Forms.Label label14;
    private System.Windows.Forms.ProgressBar progressBar1;
    private System.Windows.Forms.Button cancelBtn;
    private System.Windows.Forms.Button updateRestartBtn;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.ComboBox updateChannelCombo;
    /// <summary>
    /// Starts hidden. OnLoad places it beside label2 and shows it, and a click opens the notes of
    /// _selectedRelease, the channel's latest release.
    /// </summary>
    private System.Windows.Forms.LinkLabel InstalledVersionLinky;

    /// <summary>
    /// Sets layout only. The constructor and OnLoad overwrite the text of label3, label14, label2
    /// and label15 before the user sees the form.
    /// </summary>
    private void InitializeComponent()
    {
        var resources = new System.ComponentModel.ComponentResourceManager(typeof(UpdateForm));
        this.label3 = new System.Windows.Forms.Label();
        this.label15 = new System.Windows.Forms.Label();
        this.label14 = new System.Windows.Forms.Label();
        this.progressBar1 = new System.Windows.Forms.ProgressBar();
        this.cancelBtn = new System.Windows.Forms.Button();
        this.updateRestartBtn = new System.Windows.Forms.Button();
        this.label2 = new System.Windows.Forms.Label();
        this.updateChannelCombo = new System.Windows.Forms.ComboBox();
        this.label4 = new System.Windows.Forms.Label();
        this.InstalledVersionLinky = new System.Windows.Forms.LinkLabel();
        this.SuspendLayout();
        // 
        // label3
        // 
        this.label3.AutoSize = true;
        this.label3.Location = new System.Drawing.Point(12, 44);
        this.label3.Name = "label3";
        this.label3.Size = new System.Drawing.Size(114, 13);
        this.label3.TabIndex = 0;
        this.label3.Text = "Installed Version";
        // 
        // label15
        // 
        this.label15.AutoSize = true;
        this.label15.Location = new System.Drawing.Point(12, 13);
        this.label15.Name = "label15";
        this.label15.Size = new System.Drawing.Size(59, 13);
        this.label15.TabIndex = 0;
        this.label15.Text = "Checking...";
        // 
        // label14
        // 
        this.label14.AutoSize = true;
        this.label14.Location = new System.Drawing.Point(13, 133);
        this.label14.Name = "label14";
        this.label14.Size = new System.Drawing.Size(109, 13);
        this.label14.TabIndex = 0;
        this.label14.Text = "Please wait...";
        // 
        // progressBar1
        // 
        this.progressBar1.Location = new System.Drawing.Point(15, 87);
        this.progressBar1.Name = "progressBar1";
        this.progressBar1.Size = new System.Drawing.Size(435, 23);
        this.progressBar1.TabIndex = 1;
        // 
        // cancelBtn
        // 
        this.cancelBtn.Location = new System.Drawing.Point(336, 125);
        this.cancelBtn.Name = "cancelBtn";
        this.cancelBtn.Size = new System.Drawing.Size(114, 28);
        this.cancelBtn.TabIndex = 2;
        this.cancelBtn.Text = "Cancel";
        this.cancelBtn.UseVisualStyleBackColor = true;
        // 
        // updateRestartBtn
        // 
        this.updateRestartBtn.Location = new System.Drawing.Point(216, 125);
        this.updateRestartBtn.Name = "updateRestartBtn";
        this.updateRestartBtn.Size = new System.Drawing.Size(114, 28);
        this.updateRestartBtn.TabIndex = 2;
        this.updateRestartBtn.Text = "Update + Restart";
        this.updateRestartBtn.UseVisualStyleBackColor = true;
        // 
        // label2
        // 
        this.label2.AutoSize = true;
        this.label2.Location = new System.Drawing.Point(13, 64);
        this.label2.Name = "label2";
        this.label2.Size = new System.Drawing.Size(109, 13);
        this.label2.TabIndex = 0;
        this.label2.Text = "Update Channels";
        // 
        // updateChannelCombo
        // 
        this.updateChannelCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.updateChannelCombo.FormattingEnabled = true;
        this.updateChannelCombo.Location = new System.Drawing.Point(363, 10);
        this.updateChannelCombo.Name = "updateChannelCombo";
        this.updateChannelCombo.Size = new System.Drawing.Size(87, 21);
        this.updateChannelCombo.TabIndex = 3;
        // 
        // label4
        // 
        this.label4.AutoSize = true;
        this.label4.Location = new System.Drawing.Point(273, 13);
        this.label4.Name = "label4";
        this.label4.Size = new System.Drawing.Size(84, 13);
        this.label4.TabIndex = 0;
        this.label4.Text = "Update Channel";
        // 
        // InstalledVersionLinky
        // 
        this.InstalledVersionLinky.AutoSize = true;
        this.InstalledVersionLinky.Location = new System.Drawing.Point(128, 64);
        this.InstalledVersionLinky.Name = "InstalledVersionLinky";
        this.InstalledVersionLinky.Size = new System.Drawing.Size(61, 13);
        this.InstalledVersionLinky.TabIndex = 4;
        this.InstalledVersionLinky.TabStop = true;
        this.InstalledVersionLinky.Text = "Release Log";
        this.InstalledVersionLinky.Visible = false;
        // 
        // UpdateForm
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(462, 165);
        this.Controls.Add(this.InstalledVersionLinky);
        this.Controls.Add(this.label4);
        this.Controls.Add(this.updateChannelCombo);
        this.Controls.Add(this.label2);
        this.Controls.Add(this.updateRestartBtn);
        this.Controls.Add(this.cancelBtn);
        this.Controls.Add(this.label14);
        this.Controls.Add(this.progressBar1);
        this.Controls.Add(this.label15);
        this.Controls.Add(this.label3);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
        this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "UpdateForm";
        this.ShowIcon = false;
        this.Text = "TwitchSpeaker Updater";
        this.ResumeLayout(false);
        this.PerformLayout();

    }
    #endregion

    /// <summary>
    /// Staging folder for extracted files. It is emptied before each extraction and deleted once
    /// every file has been moved out.
    /// </summary>
    string UpdateDirectory => Path.Combine(AppPaths.BaseDirectory, "updates");
    /// <summary>
    /// Folder that receives the files an install replaces, with the running version formatted into
    /// its name. It is emptied before each install.
    /// </summary>
    string PreviousVersionDirectory => Path.Combine(AppPaths.BaseDirectory, string.Format("previous_{0}", AppBootstrap.CurrentVersion));

    /// <summary>
    /// Set only after a download passes IsValidDownload. While it is true, the main button installs
    /// instead of downloading again.
    /// </summary>
    bool _downloadCompleted;
    /// <summary>
    /// While true, Cancel signals the download token instead of closing the form.
    /// </summary>
    bool _isDownloading;
    /// <summary>
    /// OnClosing refuses to close while this is true. ResetUpdateButton clears it, and so does the
    /// last step before the install closes the form.
    /// </summary>
    bool _isBusy;
    /// <summary>
    /// Releases keyed by channel name ("Stable", "Beta", "Alpha"), filled by CheckForUpdatesAsync.
    /// </summary>
    Dictionary<string, ReleaseInfo> _releases;
    ReleaseInfo _selectedRelease;
    private readonly BotSettings _settings;
    private readonly NotificationService _notificationService;
    private readonly TokenStore _tokenStore;
    /// <summary>
    /// A new source is made for each download, and the completed, failed and canceled handlers set
    /// it back to null.
    /// </summary>
    private CancellationTokenSource _cancellation;
    /// <summary>
    /// Combo contents: "Stable" always comes first, followed by "Beta" and "Alpha" only when
    /// _releases has those keys.
    /// </summary>
    private List<string> _channelNames = new List<string>();

    /// <summary>
    /// `new` hides Control.Update. Raised with the release name when a channel change finds a newer
    /// release, and with null when it does not.
    /// </summary>
    public new event EventHandler<string> Update;

    public UpdateForm(BotSettings settings, NotificationService notificationService, TokenStore tokenStore)
    {
        _settings = settings;
        _notificationService = notificationService;
        _tokenStore = tokenStore;

        InitializeComponent();

        StartPosition = FormStartPosition.CenterParent;
        // CenterParent centres the dialog over this owner when it is shown.
        Owner = AppBootstrap.MainForm;
        // A 0 to 100 range suits download percentages. The install steps later replace Maximum
        // with file or entry counts.
        progressBar1.Minimum = 0;
        progressBar1.Maximum = 100;
        progressBar1.Value = 0;
        cancelBtn.Click += CancelBtn_Click;
        updateRestartBtn.Click += UpdateRestartBtn_Click;
        label14.Text = string.Empty;
        updateChannelCombo.SelectionChangeCommitted += UpdateChannelCombo_SelectionChangeCommitted;
        label3.Text = $"Installed version: {AppBootstrap.CurrentVersion}";
        InstalledVersionLinky.LinkClicked += InstalledVersionLinky_LinkClicked;
    }

    void UpdateChannelCombo_SelectionChangeCommitted(object sender, EventArgs e)
    {
        // The DropDownList style means the selection is one of the channel names, and that name
        // must also be a key in _releases for the lookup to succeed.
        _settings.UpdateChannel = updateChannelCombo.SelectedItem.ToString();
        _selectedRelease = _releases[_settings.UpdateChannel];
        label2.Text = "Latest release: " + _selectedRelease.GetName() + " (" + _selectedRelease.GetVersionText() + ")";
        if (_selectedRelease.IsNewerThan(AppBootstrap.CurrentVersion))
        {
            label15.Text = "Update available!";
            Log.Information("Update available: " + _selectedRelease.GetName());
            updateRestartBtn.Enabled = true;
            Update?.Invoke(this, _selectedRelease.GetName());
        }
        else
        {
            label15.Text = "No update available";
            updateRestartBtn.Enabled = false;
            Update?.Invoke(this, null);
        }
    }

    /// <summary>
    /// Returns false only when GetReleasesAsync throws DownloadFailedException; any other exception
    /// reaches the caller. After ConfigureAwait(false) the rest may run off the UI thread, so it
    /// changes only fields and settings. The callback may also run off the UI thread.
    /// </summary>
    public async Task<bool> CheckForUpdatesAsync(Action<string> OnUpdateAvailableCallback = null)
    {
        try
        {
            _releases = await _notificationService.GetReleasesAsync().ConfigureAwait(false);
        }
        catch (DownloadFailedException)
        {
            return false;
        }

        // Stable is added without checking _releases, so the Stable fallback below relies on the
        // service returning that key.
        _channelNames.Add("Stable");

        if (_releases.Keys.Contains("Beta"))
        {
            _channelNames.Add("Beta");
        }

        if (_releases.Keys.Contains("Alpha"))
        {
            _channelNames.Add("Alpha");
        }

        // A saved channel that no longer exists, such as "Alpha" once no Alpha release is listed,
        // is replaced with "Stable" in the settings themselves.
        if (!_releases.Keys.Contains(_settings.UpdateChannel))
        {
            _settings.UpdateChannel = "Stable";
        }

        _selectedRelease = _releases[_settings.UpdateChannel];

        // The callback fires only when the release exists and is newer than the running version.
        if (OnUpdateAvailableCallback != null && _selectedRelease != null && _selectedRelease.IsNewerThan(AppBootstrap.CurrentVersion))
        {
            OnUpdateAvailableCallback(_selectedRelease.GetName());
        }

        return true;
    }

    /// <summary>
    /// Fills the combo from the list built by CheckForUpdatesAsync. Without a prior successful
    /// check, _selectedRelease is null and the label2 line throws.
    /// </summary>
    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        updateChannelCombo.Items.Clear();
        updateChannelCombo.Items.AddRange(_channelNames.ToArray<object>());
        if (_channelNames.Contains(_settings.UpdateChannel))
        {
            updateChannelCombo.SelectedItem = _settings.UpdateChannel;
        }
        else
        {
            // Index 0 is always "Stable" because it is added first.
            updateChannelCombo.SelectedIndex = 0;
            _settings.UpdateChannel = "Stable";
        }
        // With only Stable available there is nothing to choose, so the combo is disabled.
        if (updateChannelCombo.Items.Count == 1)
        {
            updateChannelCombo.Enabled = false;
        }
        label2.Text = "Latest release: " + _selectedRelease.GetName() + " (" + _selectedRelease.GetVersionText() + ")";
        // Runs after label2's text is set, so the link sits 6 pixels past the end of the new text.
        InstalledVersionLinky.Left = label2.Left + label2.Width + 6;
        InstalledVersionLinky.Visible = true;
        if (_selectedRelease.IsNewerThan(AppBootstrap.CurrentVersion))
        {
            label15.Text = "Update available!";
            Log.Information("Update available: " + _selectedRelease.GetName());
            updateRestartBtn.Enabled = true;
        }
        else
        {
            label15.Text = "You are up to date";
            updateRestartBtn.Enabled = false;
        }
    }

    /// <summary>
    /// This also blocks the title bar close button and Alt+F4 while a download or install is
    /// running.
    /// </summary>
    protected override void OnClosing(CancelEventArgs e)
    {
        base.OnClosing(e);
        if (_isBusy)
        {
            e.Cancel = true;
        }
    }

    /// <summary>
    /// During a download this only signals the token. The canceled path re-enables the buttons and
    /// the form stays open.
    /// </summary>
    void CancelBtn_Click(object sender, EventArgs e)
    {
        cancelBtn.Enabled = false;
        if (_isDownloading)
        {
            _cancellation.Cancel();
            return;
        }
        Close();
    }

    /// <summary>
    /// The same button has two modes chosen by _downloadCompleted. Both buttons are disabled first
    /// so a second click cannot start a parallel task.
    /// </summary>
    void UpdateRestartBtn_Click(object sender, EventArgs e)
    {
        updateRestartBtn.Enabled = false;
        cancelBtn.Enabled = false;
        if (_downloadCompleted)
        {
            updateRestartBtn.Text = "Installing...";
            // OnlyOnFaulted runs the continuation only when an exception escapes the task. The
            // continuation runs on the thread pool, and ResetUpdateButton marshals itself to the
            // UI thread.
            Task.Run(() => InstallUpdateAsync()).ContinueWith(t =>
            {
                Log.Error("Unable to install the update: {Exception}", t.Exception);
                ResetUpdateButton("Try again");
            }, TaskContinuationOptions.OnlyOnFaulted);
            return;
        }
        updateRestartBtn.Text = "Downloading...";
        _isDownloading = true;
        cancelBtn.Enabled = true;
        Task.Run(() => DownloadUpdateAsync()).ContinueWith(t =>
        {
            Log.Error("Unable to download the update: {Exception}", t.Exception);
            OnDownloadFailed();
        }, TaskContinuationOptions.OnlyOnFaulted);
    }

    void InstalledVersionLinky_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
        new ChangelogForm().ShowReleaseNotes(this, _selectedRelease);
    }

    /// <summary>
    /// Runs on a thread-pool thread. All four handlers are registered before StartDownloadAsync, so
    /// no outcome goes unreported.
    /// </summary>
    async Task DownloadUpdateAsync()
    {
        _isBusy = true;
        _cancellation = new CancellationTokenSource();
        // A leftover file from an earlier attempt is deleted, so the job writes into an empty
        // path.
        string downloadPath = AppPaths.GetDownloadPath(_selectedRelease.GetFileName());
        if (File.Exists(downloadPath))
        {
            File.Delete(downloadPath);
        }
        string downloadUrl = await _notificationService.GetDownloadUrlAsync(_selectedRelease.GetAssetId());
        using (var downloadJob = new DownloadJob(downloadUrl, downloadPath, null, _cancellation.Token))
        {
            // Invoke blocks until the UI thread has updated the label, because this code runs off
            // that thread.
            Invoke(new Action(() => label14.Text = "Downloading update..."));
            downloadJob.OnProgressChanged(OnDownloadProgressChanged);
            downloadJob.OnCompleted(OnDownloadCompleted);
            downloadJob.OnFailed(OnDownloadFailed);
            downloadJob.OnCanceled(OnDownloadCanceled);
            try
            {
                await downloadJob.StartDownloadAsync();
            }
            catch (TaskCanceledException)
            {
                Log.Information("Download was canceled");
                _isDownloading = false;
                ResetUpdateButton("Retry");
            }
        }
    }

    /// <summary>
    /// Each handler re-posts itself with BeginInvoke when called off the UI thread, then runs again
    /// there with InvokeRequired false.
    /// </summary>
    void OnDownloadCompleted()
    {
        if (InvokeRequired)
        {
            BeginInvoke(new Action(OnDownloadCompleted));
            return;
        }
        cancelBtn.Enabled = false;
        _isDownloading = false;
        _cancellation = null;
        // An invalid file restores the "Update + Restart" text and leaves _downloadCompleted
        // false, so the next click downloads again.
        if (!_selectedRelease.IsValidDownload(AppPaths.GetDownloadPath(_selectedRelease.GetFileName())))
        {
            label14.Text = "Downloaded file is invalid";
            MessageBox.Show("The downloaded update is damaged, please try again.", "Invalid download", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            progressBar1.Value = 0;
            ResetUpdateButton("Update + Restart");
            return;
        }
        // The button text is set before the flag, and both happen on the UI thread, so the next
        // click takes the install branch.
        ResetUpdateButton("Install + Restart");
        _downloadCompleted = true;
    }

    /// <summary>
    /// Unlike the canceled handler, this one shows a message box. Both leave _downloadCompleted
    /// false, so "Retry" downloads from scratch.
    /// </summary>
    void OnDownloadFailed()
    {
        if (InvokeRequired)
        {
            BeginInvoke(new Action(OnDownloadFailed));
            return;
        }
        cancelBtn.Enabled = false;
        _isDownloading = false;
        _cancellation = null;
        label14.Text = "Download failed";
        MessageBox.Show("The update could not be downloaded.", "Download failed", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        progressBar1.Value = 0;
        ResetUpdateButton("Retry");
    }

    void OnDownloadCanceled()
    {
        if (InvokeRequired)
        {
            BeginInvoke(new Action(OnDownloadCanceled));
            return;
        }
        cancelBtn.Enabled = false;
        _isDownloading = false;
        _cancellation = null;
        label14.Text = "Download canceled";
        progressBar1.Value = 0;
        ResetUpdateButton("Retry");
    }

    /// <summary>
    /// The nullable percentage goes to the object overload of Convert.ToInt32, so null becomes 0
    /// and a fraction rounds to the nearest whole number, for example 42.7 gives 43.
    /// </summary>
    void OnDownloadProgressChanged(long? totalFileSize, long totalBytesDownloaded, double? progressPercentage)
    {
        if (progressBar1.InvokeRequired)
        {
            BeginInvoke(new Action(() => OnDownloadProgressChanged(totalFileSize, totalBytesDownloaded, progressPercentage)));
            return;
        }
        progressBar1.Value = Convert.ToInt32(progressPercentage);
    }

    /// <summary>
    /// Every failure, cancel and success path of the download and install ends here. This is what
    /// makes the form closable and both buttons usable again.
    /// </summary>
    void ResetUpdateButton(string buttonText)
    {
        if (InvokeRequired)
        {
            BeginInvoke(new Action(() => ResetUpdateButton(buttonText)));
            return;
        }
        _isBusy = false;
        label14.Text = string.Empty;
        updateRestartBtn.Text = buttonText;
        updateRestartBtn.Enabled = true;
        cancelBtn.Enabled = true;
    }

    /// <summary>
    /// Runs on a thread-pool thread and works in four steps: backup, extraction into staging,
    /// swapping files into the base directory, then relaunching.
    /// </summary>
    async Task InstallUpdateAsync()
    {
        _isBusy = true;
        string fileName = _selectedRelease.GetFileName();
        Log.Information(string.Format("Updating from {0} to {1}", AppBootstrap.CurrentVersion, _selectedRelease.GetVersion()));
        Log.Information("Update file: " + fileName);

        if (!File.Exists(AppPaths.GetDownloadPath(fileName)))
        {
            Log.Error("Update aborted: {Reason}", "update file not found");
            MessageBox.Show("Unable to find the update file " + fileName + "." + Environment.NewLine + Environment.NewLine + "Please restart " + AppBootstrap.AppName + " and try again.", "Update file missing", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            // Ends the process at once, without closing the forms and without reaching any of the
            // later steps.
            Environment.Exit(0);
        }

        // The timestamp has one-second resolution. With FileMode.CreateNew, a name that already
        // exists throws, and the catch below then aborts the update.
        string backupFile = Path.Combine(AppPaths.ArchiveDirectory, string.Format("backup_{0}_{1:yyyyMMdd_HHmmss}.zip", AppBootstrap.CurrentVersion, DateTime.Now));
        // Only top-level files are read, so the updates and previous_ folders are not included,
        // and any file ending in .zip is skipped.
        var sourceFiles = Directory.GetFiles(AppPaths.BaseDirectory, "*.*").Where(f => !f.EndsWith(".zip")).ToList();
        Invoke(new Action(() =>
        {
            progressBar1.Value = 0;
            progressBar1.Maximum = sourceFiles.Count;
            label14.Text = "Backing up current files...";
        }));

        Log.Information(string.Format("Creating backup {0} of {1} {2} ({3} files)", Path.GetFileName(backupFile), AppBootstrap.AppName, AppBootstrap.CurrentVersion, sourceFiles.Count));

        try
        {
            // With no files, no backup archive is created and the install still goes on.
            if (sourceFiles.Count > 0)
            {
                using (var stream = new FileStream(backupFile, FileMode.CreateNew))
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Create))
                {
                    foreach (var file in sourceFiles.Select(f => new FileInfo(f)))
                    {
                        Log.Verbose("Backing up " + file.Name);
                        archive.CreateEntryFromFile(file.FullName, file.Name);
                        // Maximum was set to the same file count beforehand, so the posted
                        // increments end exactly at the maximum.
                        BeginInvoke(new Action(() => progressBar1.Value++));
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error("Unable to create a backup before updating: {Exception}", ex);
            MessageBox.Show("Aborting the update, we were unable to back up your files!", "Update failed", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            ResetUpdateButton("Try again");
            return;
        }

        Log.Information("Preparing update directory");
        // Only top-level files are deleted, which is all that extraction below ever writes.
        if (!Directory.Exists(UpdateDirectory))
        {
            Directory.CreateDirectory(UpdateDirectory);
        }
        else
        {
            foreach (string file in Directory.GetFiles(UpdateDirectory, "*").ToList())
            {
                File.Delete(file);
            }
        }

        Log.Information("Extracting update to " + UpdateDirectory);
        try
        {
            // Each entry is written under its bare Name, so folder paths inside the archive are
            // flattened. ExtractToFile throws if two entries share a name, and the update then
            // aborts.
            using (var archive = ZipFile.OpenRead(AppPaths.GetDownloadPath(fileName)))
            {
                int entryCount = archive.Entries.Count;
                Invoke(new Action(() =>
                {
                    progressBar1.Value = 0;
                    progressBar1.Maximum = entryCount;
                    label14.Text = "Extracting files";
                }));
                foreach (var entry in archive.Entries)
                {
                    Log.Verbose("Extracting " + entry.Name);
                    entry.ExtractToFile(Path.Combine(UpdateDirectory, entry.Name));
                    BeginInvoke(new Action(() => progressBar1.Value++));
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error("Unable to extract the update: {Exception}", ex);
            MessageBox.Show("Aborting the update, we were unable to extract the files.", "Update failed", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            ResetUpdateButton("Try again");
            return;
        }

        // The list is read back from disk, so it covers exactly what extraction produced.
        var entryNames = Directory.GetFiles(UpdateDirectory, "*").ToList();
        Log.Information(string.Format("Installing {0} files, replaced files are moved to {1}", entryNames.Count, PreviousVersionDirectory));
        // File.Move throws when the destination exists, so leftovers from an earlier install into
        // this folder are removed first.
        if (!Directory.Exists(PreviousVersionDirectory))
        {
            Directory.CreateDirectory(PreviousVersionDirectory);
        }
        else
        {
            var existingFiles = Directory.GetFiles(PreviousVersionDirectory, "*.*").ToList();
            Log.Verbose("Clearing " + PreviousVersionDirectory);
            foreach (string file in existingFiles)
            {
                File.Delete(file);
            }
        }

        Invoke(new Action(() =>
        {
            progressBar1.Value = 0;
            progressBar1.Maximum = entryNames.Count;
            label14.Text = "Update files..";
        }));

        // If this loop fails partway, the files already moved stay where they are.
        // _downloadCompleted is still true, so the button runs the whole install again, including
        // a new backup.
        try
        {
            foreach (string source in entryNames)
            {
                string target = Path.Combine(AppPaths.BaseDirectory, Path.GetFileName(source));
                if (File.Exists(target))
                {
                    Log.Verbose("Moving old file " + target);
                    // The old file is moved aside first so the move below finds its target free.
                    File.Move(target, Path.Combine(PreviousVersionDirectory, Path.GetFileName(source)));
                }
                Log.Verbose("Installing " + source);
                File.Move(source, target);
                BeginInvoke(new Action(() => progressBar1.Value++));
            }
        }
        catch (Exception ex)
        {
            Log.Error("Unable to copy the update files into place: {Exception}", ex);
            MessageBox.Show("Update failed, the files could not be copied into place.", "Update failed", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            ResetUpdateButton("Install + Restart");
            return;
        }

        Invoke(new Action(() => label14.Text = "Removing update files.."));
        Log.Information("Removing update directory");
        // The delete is not recursive. It works because the loop above moved every staged file
        // out.
        Directory.Delete(UpdateDirectory);
        Log.Information("Update installed");
        Log.Information("Restarting " + AppBootstrap.AppName + "...");
        Invoke(new Action(() => label14.Text = "Starting update, restarting Speaker if update was successful."));
        // Cleared before Close, because OnClosing cancels closing while _isBusy is true.
        _isBusy = false;
        // Closed first: under Mono an exit inside this dialog's own loop leaves the window's loop running.
        Invoke(new Action(Close));
        await Task.Delay(200);

        int pid = Process.GetCurrentProcess().Id;
        // Passes this process's id and the version being replaced, for example "--relaunch 4312 "
        // followed by the version.
        string arguments = string.Format("--relaunch {0} {1}", pid, AppBootstrap.CurrentVersion);
        Log.Information("Starting " + AppBootstrap.AppName);
        Process.Start(Application.ExecutablePath, arguments);
        // Ended from the window's own thread: closing the forms from this one deadlocks under Mono.
        AppBootstrap.MainForm.BeginInvoke(new Action(Application.Exit));
    }

    /// <summary>
    /// Frees the designer container, if one was set, before the base form releases its controls.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Modal viewer that turns a release's markdown body into HTML and shows it in a docked
    /// WebBrowser.
    /// </summary>
    class ChangelogForm : Form
    {
        WebBrowser web = new WebBrowser();
        public ChangelogForm()
        {
            this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            Width = 600;
            Height = 250;
            web.Dock = DockStyle.Fill;
            this.Controls.Add(web);
        }
        /// <summary>
        /// Centres on Owner by hand and clamps at zero. With the owner at X 100, width 480 and this
        /// form 600 wide: 240 − 300 + 100 = 40. At X 0 the result would be −60, which becomes 0.
        /// Owner must be set before ShowDialog, and ShowReleaseNotes sets it.
        /// </summary>
        protected override void OnLoad(System.EventArgs e)
        {
            int x, y;
            Point p;
            base.OnLoad(e);

            p = Owner.Location;

            x = Owner.Width / 2 - this.Width / 2 + p.X;
            y = Owner.Height / 2 - this.Height / 2 + p.Y;

            this.Location = new Point(Math.Max(0, x), Math.Max(0, y));
        }
        /// <summary>
        /// Sets the title and the document text first, then shows the dialog, which blocks until
        /// the user closes it.
        /// </summary>
        public void ShowReleaseNotes(Form owner, ReleaseInfo release)
        {
            Text = $"Release Changelog for {release.GetVersion()}";

            string style = "<style>" + LocalizedResources.ChangelogStyle + "</style>";
            var pipeline = new MarkdownPipelineBuilder().UseAdvancedExtensions().Build();
            // UseAdvancedExtensions turns on Markdig's table, task list and similar syntax, and
            // the resulting HTML is inserted into the body as it is.
            string changelog = Markdown.ToHtml(release.GetBody(), pipeline);

            var html = new StringBuilder();
            html.AppendLine("<html>");
            html.AppendLine("<head>");
            html.Append(style);
            html.AppendLine("</head>");
            html.AppendLine("<body>");
            html.AppendLine(string.Format("<h1>Version {0}</h1>", release.GetVersion()));
            html.Append(changelog);
            html.AppendLine("</body>");
            html.AppendLine("</html>");
            web.DocumentText = html.ToString();

            this.Owner = owner;
            this.ShowDialog(owner);
        }
    }
}
