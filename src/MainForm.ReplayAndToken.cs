/*
 * Toggles the channel connection from a button, resetting the button, image and status when
 * stopping, and saves a text box's value as a token after an awaited check returns false.
 */
using System;
using System.Windows.Forms;

public partial class MainForm : Form
{
	private async void OnReplayButtonClick(object sender, EventArgs e)
	{
		// Disabled first so that clicks are ignored while the await runs.
		replayButton.Enabled = false;
		if (connectionManager.IsChannelConnected)
		{
			await connectionManager.StopChannelAsync(true);
			replayButton.Text = Module.p<string>(-1457931978);
			replayButton.Enabled = true;
			secondaryButton.Enabled = true;
			statusPictureBox.Image = LocalizedResources.ProfileImagePlaceholder;
			statusPictureBox.Refresh();
			statusLabel.Text = Module.s<string>(-415499498);
		}
		else
		{
			await connectionManager.StartAsync();
		}
	}

	private async void OnTokenTextChanged(object sender, EventArgs e)
	{
		InputWatcher context = new InputWatcher();
		context.InputBox = sender as TextBox;
		if (context.InputBox == null || string.IsNullOrEmpty(context.InputBox.Text))
		{
			lastInputText = null;
		}
		if (!await context.CheckTextChangedAsync())
		{
			// Skips saving unchanged text. An emptied box first resets lastInputText to null, so
			// "" differs from it and is saved.
			if (context.InputBox.Text != lastInputText)
			{
				lastInputText = context.InputBox.Text;
				tokenStore.SaveTokens(KnownGuids.StreamlabsKey, lastInputText, null, 0);
			}
		}
	}
}
