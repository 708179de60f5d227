/*
 * Three async handlers each switch on one speech engine: they check form input where needed, store
 * it in settings, then await the engine's initialization. On success, the voice type goes into
 * both the saved settings list and the form's enabledVoiceTypes, the engine's button is disabled
 * and speakButton2 enabled. A ServiceException is shown, logged in the form and sent to Serilog.
 * Settings are then saved in every case that reaches initialization.
 */
using System.Windows.Forms;
using Serilog;
using Speaker.Enums;

public partial class MainForm : Form
{
	private async void EnableGoogleVoices()
	{
		// An empty path stops here, before settings are changed or saved.
		if (string.IsNullOrEmpty(configPathTextBox.Text))
		{
			MessageBox.Show(Module.r<string>(347068480), Module.q<string>(-1519543713), MessageBoxButtons.OK, MessageBoxIcon.Hand);
			return;
		}
		// Stored before initializing, so the path is saved even if initialization returns false or
		// throws.
		settings.textToSpeech.GoogleJsonConfig = configPathTextBox.Text;
		try
		{
			// A false result leaves buttons and lists unchanged.
			if (await speechEngine.InitializeGoogleAsync())
			{
				settings.textToSpeech.EnabledVoiceTypes.Add(VoiceType.Google);
				googleEngineButton.Enabled = false;
				enabledVoiceTypes.Add(VoiceType.Google);
				speakButton2.Enabled = true;
			}
		}
		catch (ServiceException ex)
		{
			MessageBox.Show(ex.Message, Module.t<string>(365828233), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			AddLogEntry(Module.p<string>(775208168), ex.Message, null);
			Log.Error<ServiceException>(Module.p<string>(-604404235), ex);
		}
		settings.Save();
	}

	private async void EnableAzureVoices()
	{
		// Returning when Azure is already enabled keeps the type from being added again.
		if (enabledVoiceTypes.Contains(VoiceType.MicrosoftAzure))
		{
			return;
		}
		// Both key and region are required; if either is empty, nothing is stored or saved.
		if (string.IsNullOrEmpty(secretTextBox.Text) || string.IsNullOrEmpty(azureRegionBox.Text))
		{
			MessageBox.Show(Module.t<string>(-599907748), Module.p<string>(-1466174035), MessageBoxButtons.OK, MessageBoxIcon.Hand);
			return;
		}
		settings.textToSpeech.AzureSubscriptionKey = secretTextBox.Text;
		settings.textToSpeech.AzureServiceRegion = azureRegionBox.Text;
		try
		{
			if (await speechEngine.InitializeAzureAsync())
			{
				settings.textToSpeech.EnabledVoiceTypes.Add(VoiceType.MicrosoftAzure);
				azureEngineButton.Enabled = false;
				enabledVoiceTypes.Add(VoiceType.MicrosoftAzure);
				speakButton2.Enabled = true;
			}
		}
		catch (ServiceException ex)
		{
			MessageBox.Show(ex.Message, Module.s<string>(-1099944136), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			AddLogEntry(Module.r<string>(-1638714972), ex.Message, null);
			Log.Error<ServiceException>(Module.t<string>(940224047), ex);
		}
		settings.Save();
	}

	/// <summary>
	/// No form input is read for Windows voices, so there is no check first.
	/// </summary>
	private async void EnableWindowsVoices()
	{
		try
		{
			if (await speechEngine.InitializeWindowsVoicesAsync())
			{
				settings.textToSpeech.EnabledVoiceTypes.Add(VoiceType.SAPI5);
				windowsEngineButton.Enabled = false;
				enabledVoiceTypes.Add(VoiceType.SAPI5);
				speakButton2.Enabled = true;
			}
		}
		catch (ServiceException ex)
		{
			MessageBox.Show(ex.Message, Module.r<string>(-986380773), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			AddLogEntry(Module.s<string>(-840426545), ex.Message, null);
			Log.Error<ServiceException>(Module.p<string>(-604404235), ex);
		}
		settings.Save();
	}
}
