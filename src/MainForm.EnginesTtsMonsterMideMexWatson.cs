/*
 * Three click handlers each store a speech engine's user-entered settings and then ask the speech
 * engine to initialize that engine asynchronously. On success, each handler adds the voice type to
 * both the saved settings list and the form's enabledVoiceTypes, disables that engine's button and
 * enables the second speak button. A ServiceException is shown in a dialog, added to the form's
 * log and written to Serilog. Once input checks pass, settings are saved whether initialization
 * succeeded or not.
 */
using System;
using System.Windows.Forms;
using Serilog;
using Speaker.Enums;

public partial class MainForm : Form
{
	private async void ttsMonsterSaveButton_Click(object sender, EventArgs e)
	{
		// An already enabled engine returns at once, so a repeat click neither re-initializes it
		// nor adds the voice type twice.
		if (enabledVoiceTypes.Contains(VoiceType.TtsMonster))
		{
			return;
		}
		// Either field empty shows an error dialog and returns before anything is stored or saved.
		if (string.IsNullOrEmpty(ttsMonsterUserIdBox.Text) || string.IsNullOrEmpty(ttsMonsterApiKeyBox.Text))
		{
			MessageBox.Show(Module.s<string>(2067356105), Module.t<string>(-1697865401), MessageBoxButtons.OK, MessageBoxIcon.Hand);
			return;
		}
		// These values stay in settings and are saved below, even when initialization returns
		// false or throws a ServiceException.
		settings.textToSpeech.TtsMonsterUserId = ttsMonsterUserIdBox.Text;
		settings.textToSpeech.TtsMonsterApiKey = ttsMonsterApiKeyBox.Text;
		try
		{
			// A false result shows no message and leaves the enabled state unchanged.
			if (await speechEngine.InitializeTtsMonsterAsync())
			{
				settings.textToSpeech.EnabledVoiceTypes.Add(VoiceType.TtsMonster);
				ttsMonsterEngineButton.Enabled = false;
				enabledVoiceTypes.Add(VoiceType.TtsMonster);
				speakButton2.Enabled = true;
			}
		}
		catch (ServiceException ex)
		{
			// Only ServiceException is caught here; any other exception leaves the handler before
			// settings.Save runs.
			MessageBox.Show(ex.Message, Module.p<string>(759512266), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			AddLogEntry(Module.t<string>(-381717856), ex.Message, null);
			Log.Error(Module.r<string>(1783193017), ex);
		}
		settings.Save();
	}

	private async void mideMexSaveButton_Click(object sender, EventArgs e)
	{
		if (enabledVoiceTypes.Contains(VoiceType.MideMex))
		{
			return;
		}
		if (string.IsNullOrEmpty(mideMexClientIdBox.Text) || string.IsNullOrEmpty(mideMexSecretBox.Text))
		{
			MessageBox.Show(Module.r<string>(2011756447), Module.q<string>(-1519543713), MessageBoxButtons.OK, MessageBoxIcon.Hand);
			return;
		}
		settings.textToSpeech.MideMexClient = mideMexClientIdBox.Text;
		settings.textToSpeech.MideMexSecret = mideMexSecretBox.Text;
		// Non-numeric or empty quality text leaves the stored minimum quality as it was.
		if (int.TryParse(minimumQualityBox.Text, out var quality))
		{
			settings.textToSpeech.MideMexMinimumQuality = quality;
		}
		try
		{
			// Same success path as the TTS Monster handler, with the MideMex button and voice
			// type.
			if (await speechEngine.InitializeMideMexAsync())
			{
				settings.textToSpeech.EnabledVoiceTypes.Add(VoiceType.MideMex);
				mideMexEngineButton.Enabled = false;
				enabledVoiceTypes.Add(VoiceType.MideMex);
				speakButton2.Enabled = true;
			}
		}
		catch (ServiceException ex)
		{
			MessageBox.Show(ex.Message, Module.q<string>(-731288595), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			AddLogEntry(Module.r<string>(-1638714972), ex.Message, null);
			Log.Error(Module.r<string>(1783193017), ex);
		}
		settings.Save();
	}

	private async void serviceFileSaveButton_Click(object sender, EventArgs e)
	{
		if (string.IsNullOrEmpty(serviceFileBox.Text))
		{
			// An empty service file path stops here, before the path is stored.
			MessageBox.Show(Module.p<string>(-1262878076), Module.q<string>(-1519543713), MessageBoxButtons.OK, MessageBoxIcon.Hand);
			return;
		}
		settings.textToSpeech.WatsonServiceFile = serviceFileBox.Text;
		try
		{
			if (await speechEngine.InitializeWatsonAsync())
			{
				settings.textToSpeech.EnabledVoiceTypes.Add(VoiceType.Watson);
				watsonEngineButton.Enabled = false;
				enabledVoiceTypes.Add(VoiceType.Watson);
				speakButton2.Enabled = true;
			}
		}
		catch (ServiceException ex)
		{
			MessageBox.Show(ex.Message, Module.t<string>(1826429080), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			AddLogEntry(Module.s<string>(-840426545), ex.Message, null);
			Log.Error(Module.s<string>(721064476), ex);
		}
		settings.Save();
	}
}
