using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Speaker.Enums;

/// <summary>
/// Speech engines (BotSettings.textToSpeech): which are enabled, their credentials, and the output
/// device used when a voice profile names none. A credential counts as configured when present.
/// </summary>
public class TextToSpeechSettings : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    private Guid? _deviceGuid;

    public Guid? DeviceGuid { get => _deviceGuid; set => this.Set(ref _deviceGuid, value, PropertyChanged); }
    public ObservableCollection<VoiceType> EnabledVoiceTypes { get; set; } = new ObservableCollection<VoiceType> { VoiceType.SAPI5 };

    public string AwsAccessKeyId { get; set; }
    public string AwsSecretAccessKey { get; set; }
    public string AzureSubscriptionKey { get; set; }
    public string AzureServiceRegion { get; set; }
    public string GoogleJsonConfig { get; set; }
    public string WatsonServiceFile { get; set; }
    public string WelderiaUsername { get; set; }
    public string WelderiaPassword { get; set; }
    public string AllaVelUsername { get; set; }
    public string AllaVelPassword { get; set; }
    public string MideMexClient { get; set; }
    public string MideMexSecret { get; set; }
    public int MideMexMinimumQuality { get; set; }
    public string TtsMonsterUserId { get; set; }
    public string TtsMonsterApiKey { get; set; }

    public bool IsAwsConfigured => !string.IsNullOrEmpty(AwsAccessKeyId) && !string.IsNullOrEmpty(AwsSecretAccessKey);
    public bool IsAzureConfigured => !string.IsNullOrEmpty(AzureSubscriptionKey) && !string.IsNullOrEmpty(AzureServiceRegion);
    public bool IsGoogleConfigured => !string.IsNullOrEmpty(GoogleJsonConfig);
    public bool IsWatsonConfigured => !string.IsNullOrEmpty(WatsonServiceFile);
    public bool IsWelderiaConfigured => !string.IsNullOrEmpty(WelderiaUsername) && !string.IsNullOrEmpty(WelderiaPassword);
    public bool IsAllaVelConfigured => !string.IsNullOrEmpty(AllaVelUsername) && !string.IsNullOrEmpty(AllaVelPassword);
    public bool IsMideMexConfigured => !string.IsNullOrEmpty(MideMexClient) && !string.IsNullOrEmpty(MideMexSecret);
    public bool IsTtsMonsterConfigured => !string.IsNullOrEmpty(TtsMonsterUserId) && !string.IsNullOrEmpty(TtsMonsterApiKey);
}
