using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using Xunit;

/// <summary>The viewers tab, the instance name and id of the general options, and the output device list.</summary>
[Collection("Core")]
public class MainWindowViewersTests
{
    static MainWindowViewersTests()
    {
        if (Environment.GetEnvironmentVariable("XDG_CONFIG_HOME") == null)
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "mainwindow-tests-" + Guid.NewGuid()));
    }

    private static TwitchUser Viewer(string login) =>
        new TwitchUser { UserId = Guid.NewGuid().ToString("N"), Login = login, DisplayName = login.ToUpperInvariant() };

    [Fact]
    public void TheViewerListShowsTheStoredViewersAndThoseTheCoreFetchesLater()
    {
        var stored = new List<TwitchUser> { Viewer("alice"), Viewer("bob") };
        MainWindowTestWindow.Run((form, services) =>
        {
            var cache = services.GetRequiredService<ViewerCache>();
            var list = MainWindowTestWindow.Find<ListBox>(form, "itemListBox");
            var known = cache.GetViewers().Count;
            Assert.Contains(cache.GetViewers(), v => v.Id == stored[0].UserId);
            Assert.Equal(known, list.Items.Count);

            // The core refreshes the viewers from its own thread: the stored ones are seen again,
            // a new one is added.
            var fetched = cache.GetViewers().Select(v => new TwitchUser { UserId = v.Id, Login = v.Name, DisplayName = v.Display }).ToList();
            fetched.Add(Viewer("carol"));
            var refresh = Task.Run(() => cache.RefreshViewers(fetched));
            Assert.True(SignInServer.Eventually(() => refresh.IsCompleted && list.Items.Count == known + 1));
            refresh.Wait();
            Application.DoEvents();
            Assert.Equal(known + 1, list.Items.Count);
        }, settings =>
        {
            // The viewers the core fetched in an earlier run, kept in the viewer file.
            var cache = new ViewerCache(settings, new ProfileRepository());
            cache.LoadCache();
            cache.MergeViewers(stored.Select(s => new Viewer(s)).ToList());
            cache.Save();
        });
    }

    [Fact]
    public void WhatWasSetForAViewerWhileTheWindowWasOpenIsKeptWhenItCloses()
    {
        var dora = Viewer("dora");
        MainWindowTestWindow.Run((form, services) =>
        {
            // As the chat commands set them.
            var cache = services.GetRequiredService<ViewerCache>();
            var viewer = cache.UpsertViewer(dora);
            cache.SetIgnored(viewer, true);
            cache.SetNickname(viewer, "Dee");
        });

        var reopened = new ViewerCache(BotSettings.ReadConfig(), new ProfileRepository());
        reopened.LoadCache();
        var kept = reopened.FindViewerById(dora.UserId);
        Assert.True(kept.Ignored);
        Assert.Equal("Dee", kept.Nickname);
    }

    [Fact]
    public void TheInstanceNameIsSavedFromItsBoxOnlyWhenChanged()
    {
        var name = "instance-" + Guid.NewGuid().ToString("N");
        MainWindowTestWindow.Run((form, services) =>
        {
            var box = MainWindowTestWindow.Find<TextBox>(form, "instanceNameTextBox");
            var save = MainWindowTestWindow.Find<Button>(form, "saveNameButton");
            Assert.False(save.Enabled);
            box.Text = "   ";
            Assert.False(save.Enabled);
            box.Text = name;
            Assert.False(save.Enabled);
            box.Text = name + " renamed";
            Assert.True(save.Enabled);
            save.PerformClick();
            Assert.False(save.Enabled);
            Assert.Equal(name + " renamed", BotSettings.ReadConfig().InstanceName);
        }, settings => settings.InstanceName = name);
    }

    [Fact]
    public void ANewInstanceIdIsMadeSavedAndShownOnlyWhenConfirmed()
    {
        MainWindowTestWindow.Run((form, services) =>
        {
            var old = BotSettings.ReadConfig().InstanceId;
            var label = MainWindowTestWindow.Find<Label>(form, "statusLabel");
            Assert.Equal(old.ToString(), label.Text);
            var button = MainWindowTestWindow.Find<Button>(form, "newInstanceIdButton");

            Answer("cancelButton", button.PerformClick);
            Assert.Equal(old, BotSettings.ReadConfig().InstanceId);

            Answer("okButton", button.PerformClick);
            var made = BotSettings.ReadConfig().InstanceId;
            Assert.NotEqual(old, made);
            Assert.NotEqual(Guid.Empty, made);
            Assert.Equal(made.ToString(), label.Text);
        });
    }

    /// <summary>Answers the confirmation box a click opens with one of its buttons.</summary>
    private static void Answer(string buttonName, Action click)
    {
        var answered = false;
        MainWindowTestWindow.WhenDialogShows(box =>
        {
            answered = true;
            ((Button)box.Controls.Find(buttonName, true).Single()).PerformClick();
        });
        click();
        Assert.True(answered);
    }

    [Fact]
    public void TheOutputDeviceListHoldsEachDeviceOnceAfterADeviceChange()
    {
        MainWindowTestWindow.Run((form, services) =>
        {
            var devices = services.GetRequiredService<AudioDeviceNotifier>();
            var combo = MainWindowTestWindow.Find<ComboBox>(form, "deviceComboBox");
            Assert.Equal(devices.Devices.Count, ((IList)combo.DataSource).Count);

            // Windows reports a speaker's state change to the device list.
            var speaker = new MMDeviceEnumerator().EnumerateAudioEndPoints(DataFlow.Render, DeviceState.All).First();
            ((IMMNotificationClient)devices).OnDeviceStateChanged(speaker.ID, DeviceState.Active);
            Application.DoEvents();

            var listed = ((IList)combo.DataSource).Cast<AudioDevice>().ToList();
            Assert.Equal(devices.Devices.Select(d => d.Identifier).OrderBy(id => id), listed.Select(d => d.Identifier).OrderBy(id => id));
        });
    }
}
