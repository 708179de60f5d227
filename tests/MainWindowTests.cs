using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

/// <summary>Runs with the core's tests, one at a time: the window's core listens on the one companion port.</summary>
[Collection("Core")]
public class MainWindowTests
{
    static MainWindowTests()
    {
        // The program's data folder is built from the application-data folder, which Mono reads
        // from XDG_CONFIG_HOME: the window's settings and databases land in a temporary folder.
        if (Environment.GetEnvironmentVariable("XDG_CONFIG_HOME") == null)
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "mainwindow-tests-" + Guid.NewGuid()));
    }

    [Fact]
    public void TheMainWindowOpensWithTheSettingsAndSavesThemWhenClosed()
    {
        var instanceName = "window-" + Guid.NewGuid().ToString("N");
        MainWindowTestWindow.Run((form, services) =>
        {
            var tabs = form.Controls.OfType<TabControl>().Single();
            Assert.Equal(13, tabs.TabPages.Count);
            Assert.Equal(instanceName, form.Controls.Find("instanceNameTextBox", true).Single().Text);

            // The tray menu shows the voice tester, and its close item closes the window,
            // which keeps a change made in it.
            MainWindowTestWindow.Field<ToolStripMenuItem>(form, "trayShowMenuItem").PerformClick();
            Application.DoEvents();
            Assert.Contains(Application.OpenForms.Cast<Form>(), f => f is DeviceForm && f.Visible);
            MainWindowTestWindow.Find<TrackBar>(form, "volumeSlider").Value = 35;
            MainWindowTestWindow.Field<ToolStripMenuItem>(form, "closeMenuItem").PerformClick();
            Application.DoEvents();
            Assert.True(form.IsDisposed);
        }, settings => settings.InstanceName = instanceName);

        var saved = BotSettings.ReadConfig();
        Assert.Equal(instanceName, saved.InstanceName);
        Assert.Equal(0.35f, saved.Volume);
    }

    [Fact]
    public void TheSpokenHistoryShowsWhoSaidWhatAndADoubleClickSpeaksAnEntryAgain()
    {
        var profile = MainWindowAlertsSpeech.Profile("English_(America)");
        MainWindowTestWindow.Run((form, services) =>
        {
            var spoken = MainWindowAlertsSpeech.Listen(services);
            foreach (var text in new[] { "first words", "second words" })
            {
                CoreTests.Send(1711905599, (-1400746950, "Ann"), (1966988985, profile.Name), (1456654994, text));
                Assert.True(SignInServer.Eventually(() => spoken.Count(s => s.Text == text) == 1));
            }
            var history = MainWindowTestWindow.Find<ListBox>(form, "spokenHistoryListBox");
            Assert.Equal(new[] { "Ann: first words", "Ann: second words" }, history.Items.Cast<object>().Select(history.GetItemText));

            history.SelectedIndex = 0;
            MainWindowTestWindow.Raise(history, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 5, 5, 0));
            Assert.True(SignInServer.Eventually(() => spoken.Count(s => s.Text == "first words") == 2));
        });
    }

    [Fact]
    public void TheLauncherStartsTheProgramWithItsArguments()
    {
        var bin = Path.Combine(MainWindowTestPaths.RepositoryRoot(), "bin", "Debug");
        var marker = Guid.NewGuid().ToString("N");
        var start = new ProcessStartInfo("mono", "TwitchSpeaker.exe --launched-by-test " + marker)
        {
            WorkingDirectory = bin,
            UseShellExecute = false
        };
        start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(Path.GetTempPath(), "mainwindow-launcher-" + marker);
        start.EnvironmentVariables["AUDIO_OUT_DIR"] = Path.Combine(Path.GetTempPath(), "mainwindow-launcher-" + marker);
        using (var launcher = Process.Start(start))
        {
            launcher.WaitForExit(20000);
        }

        // The launcher exits at once; the program it started is found by its command line.
        string[] found = null;
        int pid = 0;
        for (var i = 0; i < 400 && found == null; i++)
        {
            foreach (var dir in Directory.GetDirectories("/proc").Where(d => int.TryParse(Path.GetFileName(d), out _)))
            {
                string[] args;
                try { args = File.ReadAllText(Path.Combine(dir, "cmdline")).Split('\0'); }
                catch (IOException) { continue; }
                catch (UnauthorizedAccessException) { continue; }
                if (args.Contains(marker) && args.Any(a => a.EndsWith("Speaker.bot.exe")))
                {
                    found = args;
                    pid = int.Parse(Path.GetFileName(dir));
                }
            }
            if (found == null)
                Thread.Sleep(50);
        }
        if (found != null)
        {
            try
            {
                var program = Process.GetProcessById(pid);
                program.Kill();
                program.WaitForExit(10000);
            }
            catch (ArgumentException) { }
        }

        Assert.NotNull(found);
        var exe = Array.FindIndex(found, a => a.EndsWith("Speaker.bot.exe"));
        Assert.Equal(new[] { "--launched-by-test", marker }, found.Skip(exe + 1).Where(a => a.Length > 0));
    }
}

/// <summary>
/// The main window as Program.Main builds it (its settings read from the data folder, the
/// program's own services), opened on a thread of its own, with a job run on it as a person would.
/// </summary>
static class MainWindowTestWindow
{
    public static void Run(Action<MainForm, ServiceProvider> job, Action<BotSettings> setUp = null)
    {
        // The window checks for updates as it loads; with no feed set, the check finds none and
        // shows no dialog.
        var updateUrl = Environment.GetEnvironmentVariable("UPDATE_URL");
        Environment.SetEnvironmentVariable("UPDATE_URL", null);
        // No Twitch account is signed in as the window opens (the other tests share the data
        // folder), or the window would sign in with its token as it loads.
        using (var kept = AppBootstrap.CreateServices(new BotSettings()))
            kept.GetRequiredService<TokenStore>().DeleteToken(KnownGuids.BotKey);
        Exception failure = null;
        var thread = new Thread(() =>
        {
            try
            {
                PostToThisWindow();
                var settings = BotSettings.ReadConfig();
                setUp?.Invoke(settings);
                using (var services = AppBootstrap.CreateServices(settings))
                {
                    AppBootstrap.Services = services;
                    var form = services.GetRequiredService<MainForm>();
                    AppBootstrap.MainForm = form;
                    try
                    {
                        form.Show();
                        Application.DoEvents();
                        job(form, services);
                    }
                    finally
                    {
                        // Closing shuts the core down, so the companion port is free for the next test.
                        if (!form.IsDisposed)
                            form.Close();
                    }
                }
            }
            catch (Exception e)
            {
                failure = e;
            }
        });
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        thread.Join();
        Environment.SetEnvironmentVariable("UPDATE_URL", updateUrl);
        Assert.Null(failure);
    }

    /// <summary>
    /// Mono's Windows Forms runs what an async handler does after an await on one control, made on
    /// the first thread of the process that showed a window. Each window here has a thread of its
    /// own, so that control is made anew on it.
    /// </summary>
    private static void PostToThisWindow()
    {
        var control = new Control();
        control.CreateControl();
        typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, control);
    }

    /// <summary>The control of that name, with its tab shown so it can be used.</summary>
    public static T Find<T>(MainForm form, string name) where T : Control
    {
        var control = form.Controls.Find(name, true).Single();
        for (Control page = control; page != null; page = page.Parent)
            if (page is TabPage tab && tab.Parent is TabControl tabs)
                tabs.SelectedTab = tab;
        Application.DoEvents();
        return (T)control;
    }

    /// <summary>A part of the window that is no control (a menu item, a dialog), by its field name.</summary>
    public static T Field<T>(MainForm form, string name)
    {
        return (T)typeof(MainForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
    }

    /// <summary>What a person does with the mouse or keyboard that no public member of the control does ("OnClick", "OnKeyDown"...).</summary>
    public static void Raise(Control control, string handler, EventArgs e)
    {
        control.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { e.GetType() }, null).Invoke(control, new object[] { e });
        Application.DoEvents();
    }

    /// <summary>Answers the next modal dialog once it shows.</summary>
    public static void WhenDialogShows(Action<Form> answer)
    {
        var timer = new System.Windows.Forms.Timer { Interval = 50 };
        timer.Tick += (s, e) =>
        {
            var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible);
            if (dialog == null)
                return;
            timer.Dispose();
            answer(dialog);
        };
        timer.Start();
    }
}

static class MainWindowTestPaths
{
    public static string RepositoryRoot()
    {
        var dir = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "TwitchSpeaker.slnx")))
            dir = Path.GetDirectoryName(dir);
        return dir;
    }
}
