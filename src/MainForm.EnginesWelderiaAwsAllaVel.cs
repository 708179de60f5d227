/*
 * Lets the user enable one of three cloud speech services (Welderia, AWS and AllaVel) by entering
 * credentials, and starts a connection without blocking the caller. Each Save method checks the
 * in-memory enabledVoiceTypes list first, then checks that both text boxes are filled in. It
 * copies the two values into settings.textToSpeech and awaits the matching speechEngine
 * initializer. When the initializer returns true, the method records the voice type in both the
 * persisted settings and the in-memory list, disables that service's button and enables
 * speakButton2. The settings are then saved, whether or not the service accepted the credentials.
 */
using System.Windows.Forms;
using Serilog;
using Speaker.Enums;

public partial class MainForm : Form
{
    /// <summary>
    /// Because this is async void, the caller gets control back at the first incomplete await and
    /// cannot await or observe the connection.
    /// </summary>
    private async void ConnectInBackground()
    {
        // Passes true to ConnectAsync.
        await ConnectAsync(true);
    }

    /// <summary>
    /// Validates the two Welderia fields, stores them, asks the service to accept them and, on
    /// success, records Welderia as enabled; the other two Save methods follow the same steps.
    /// </summary>
    private async void SaveWelderiaCredentials()
    {
        // Returns early if this voice type is already enabled, so a second call cannot add it to
        // either list again.
        if (enabledVoiceTypes.Contains(VoiceType.WelderiaCloud))
        {
            return;
        }

        // The Welderia username is read from welderiaUsernameBox and the password from
        // welderiaPasswordBox; both must be non-empty before anything is stored.
        if (string.IsNullOrEmpty(welderiaUsernameBox.Text))
        {
            // Both empty-field branches show the same message and caption.
            MessageBox.Show(Module.p<string>(1581254099), Module.q<string>(-1519543713), MessageBoxButtons.OK,
                MessageBoxIcon.Hand);
            return;
        }

        if (string.IsNullOrEmpty(welderiaPasswordBox.Text))
        {
            MessageBox.Show(Module.p<string>(1581254099), Module.q<string>(-1519543713), MessageBoxButtons.OK,
                MessageBoxIcon.Hand);
            return;
        }

        // The values are stored before the service call and are not rolled back if it fails.
        settings.textToSpeech.WelderiaUsername = welderiaUsernameBox.Text;
        settings.textToSpeech.WelderiaPassword = welderiaPasswordBox.Text;

        try
        {
            // A false result shows nothing and enables nothing, so the button stays active for
            // another try.
            if (await speechEngine.InitializeWelderiaAsync())
            {
                // The persisted list and the in-memory list are updated together, which keeps the
                // guard above consistent with what is saved.
                settings.textToSpeech.EnabledVoiceTypes.Add(VoiceType.WelderiaCloud);
                welderiaEngineButton.Enabled = false;
                enabledVoiceTypes.Add(VoiceType.WelderiaCloud);
                speakButton2.Enabled = true;
            }
        }
        catch (ServiceException ex)
        {
            // Only ServiceException is caught here: it is shown to the user, then logged to the
            // form's log and to Serilog.
            MessageBox.Show(ex.Message, Module.s<string>(854394636), MessageBoxButtons.OK,
                MessageBoxIcon.Exclamation);
            AddLogEntry(Module.q<string>(1285788472), ex.Message, null);
            Log.Error(Module.s<string>(721064476), ex);
        }

        // Reached after success, after a false result or after a caught ServiceException, so the
        // entered credentials are written in every case.
        settings.Save();
    }

    private async void SaveAwsCredentials()
    {
        // Same repeat guard as the Welderia method, keyed on AmazonPolly.
        if (enabledVoiceTypes.Contains(VoiceType.AmazonPolly))
        {
            return;
        }

        // AWS keys come from awsAccessKeyBox and awsSecretKeyBox.
        if (string.IsNullOrEmpty(awsAccessKeyBox.Text))
        {
            MessageBox.Show(Module.r<string>(1352878787), Module.s<string>(-919664492), MessageBoxButtons.OK,
                MessageBoxIcon.Hand);
            return;
        }

        if (string.IsNullOrEmpty(awsSecretKeyBox.Text))
        {
            MessageBox.Show(Module.r<string>(1352878787), Module.s<string>(-919664492), MessageBoxButtons.OK,
                MessageBoxIcon.Hand);
            return;
        }

        // Both AWS keys are stored before InitializeAwsAsync is awaited.
        settings.textToSpeech.AwsAccessKeyId = awsAccessKeyBox.Text;
        settings.textToSpeech.AwsSecretAccessKey = awsSecretKeyBox.Text;

        try
        {
            if (await speechEngine.InitializeAwsAsync())
            {
                settings.textToSpeech.EnabledVoiceTypes.Add(VoiceType.AmazonPolly);
                amazonEngineButton.Enabled = false;
                enabledVoiceTypes.Add(VoiceType.AmazonPolly);
                speakButton2.Enabled = true;
            }
        }
        catch (ServiceException ex)
        {
            MessageBox.Show(ex.Message, Module.t<string>(-446466805), MessageBoxButtons.OK,
                MessageBoxIcon.Exclamation);
            AddLogEntry(Module.p<string>(775208168), ex.Message, null);
            Log.Error(Module.p<string>(-604404235), ex);
        }

        settings.Save();
    }

    private async void SaveAllaVelCredentials()
    {
        // AllaVel is tracked as VoiceType.CereVoiceCloud; the guard and the enable step below use
        // the same value.
        if (enabledVoiceTypes.Contains(VoiceType.CereVoiceCloud))
        {
            return;
        }

        // The AllaVel password comes from allaVelPasswordBox.
        if (string.IsNullOrEmpty(allaVelUsernameBox.Text))
        {
            MessageBox.Show(Module.s<string>(2090246117), Module.s<string>(-919664492), MessageBoxButtons.OK,
                MessageBoxIcon.Hand);
            return;
        }

        if (string.IsNullOrEmpty(allaVelPasswordBox.Text))
        {
            MessageBox.Show(Module.s<string>(2090246117), Module.s<string>(-919664492), MessageBoxButtons.OK,
                MessageBoxIcon.Hand);
            return;
        }

        settings.textToSpeech.AllaVelUsername = allaVelUsernameBox.Text;
        settings.textToSpeech.AllaVelPassword = allaVelPasswordBox.Text;

        try
        {
            if (await speechEngine.InitializeAllaVelAsync())
            {
                settings.textToSpeech.EnabledVoiceTypes.Add(VoiceType.CereVoiceCloud);
                allaVelEngineButton.Enabled = false;
                enabledVoiceTypes.Add(VoiceType.CereVoiceCloud);
                speakButton2.Enabled = true;
            }
        }
        catch (ServiceException ex)
        {
            MessageBox.Show(ex.Message, Module.t<string>(-1889735284), MessageBoxButtons.OK,
                MessageBoxIcon.Exclamation);
            AddLogEntry(Module.s<string>(-840426545), ex.Message, null);
            Log.Error(Module.q<string>(-2068266761), ex);
        }

        // As in the other two methods, the settings are saved regardless of the outcome.
        settings.Save();
    }
}
