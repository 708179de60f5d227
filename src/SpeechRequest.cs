/*
 * Describes one text-to-speech job and the voice it is spoken with. SpeechRequest holds the text,
 * SSML, prosody values, optional device id and, once produced, the audio bytes with their NAudio
 * WaveFormat. Its voice name, provider and source object are read through a VoiceDescriptor kept
 * in a readonly field. VoiceDescriptor has one constructor per provider voice type; each builds a
 * display name, locale and provider tag from that voice object and keeps the object itself as
 * Source. One-line static helpers at the bottom do the reading and joining for those constructors.
 */
using System;
using Speaker.Enums;
using NAudio.Wave;
using System.Runtime.CompilerServices;
using System.Speech.Synthesis;
using System.Runtime.Serialization.Json;

	/// <summary>
	/// Most settings stay public and writable after construction; only CreatedUtc, RequestId and
	/// the voice are fixed once the constructor has run.
	/// </summary>
	public class SpeechRequest {
		/// <summary>
		/// The private setter fixes the creation time once the request exists.
		/// </summary>
		public DateTime CreatedUtc { get; private set; } = DateTime.UtcNow;
		public Guid RequestId { get; private set; } = Guid.NewGuid();

		/// <summary>
		/// Null when no device is given, which is the constructor's default.
		/// </summary>
		public Guid? DeviceId { get; set; }
		public string Text { get; set; }
		public string Ssml { get; set; }
		/// <summary>
		/// VoiceName, Provider and SourceVoice read through the descriptor with no null check, so a
		/// request built with a null voice throws NullReferenceException when any of them is read.
		/// </summary>
		public string VoiceName => _voice.DisplayName;
		public VoiceType Provider => _voice.Provider;
		internal object SourceVoice => _voice.Source;
		public double SpeakingRate { get; set; }
		public float Volume { get; set; }
		public double Pitch { get; set; }
		public bool IsRandomVoice { get; set; }
		public string ErrorMessage { get; set; }
		public object Metadata { get; set; }
		/// <summary>
		/// The constructor sets neither count, so both stay 0 until a caller assigns them.
		/// </summary>
		public int CharacterCount { get; set; }
		public int SsmlCharacterCount { get; set; }
		private readonly VoiceDescriptor _voice;
		/// <summary>
		/// Internal, so only this assembly can mark or read a request as skipped; it starts false.
		/// </summary>
		internal bool IsSkipped { get; set; }
		/// <summary>
		/// OutputFormat and AudioData stay null after construction until the produced audio is
		/// stored.
		/// </summary>
		public WaveFormat OutputFormat { get; set; }
		public byte[] AudioData { get; set; }

		/// <summary>
		/// Rate, volume and pitch default to 1, which leaves the voice at its own settings.
		/// CreatedUtc and RequestId come from their initializers, so each request gets a fresh id
		/// and creation time even when a device id is shared.
		/// </summary>
		public SpeechRequest(string text, bool isRandomVoice, VoiceDescriptor voice, double speakingRate = 1.0, float volume = 1f, double pitch = 1.0, Guid? deviceId = null, object metadata = null) =>
		(DeviceId, Text, IsRandomVoice, _voice, SpeakingRate, Volume, Pitch, Metadata) = (deviceId, text, isRandomVoice, voice, speakingRate, volume, pitch, metadata);

		/// <summary>
		/// Fills a seven-slot format: slot 0 gets a marker only when ErrorMessage is non-empty,
		/// slots 1 to 5 get the voice name, the provider enum name, rate, volume and pitch, and
		/// slot 6 gets a marker only when IsRandomVoice is true; when their condition fails, slots
		/// 0 and 6 get "".
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public override string ToString() =>
			string.Format(Module.o<string>(1132429717), new object[] { !string.IsNullOrEmpty(ErrorMessage) ? Module.q<string>(1053705816) : "", VoiceName, Provider.ToString(), SpeakingRate, Volume, Pitch, IsRandomVoice ? Module.q<string>(1960096509) : "" });

		/// <summary>
		/// True for null and for "", but false for whitespace-only text such as " ".
		/// </summary>
		internal static bool IsBlank(string value) =>
			string.IsNullOrEmpty(value);

		/// <summary>
		/// Passes straight to string.Format, which throws FormatException when the format names an
		/// index beyond the array, such as {2} with two arguments.
		/// </summary>
		internal static string FormatText(string format, object[] args) =>
			string.Format(format, args);
	}
	/// <summary>
	/// Each constructor sets DisplayName, Provider, Source and Locale from one provider's voice
	/// type. IsIgnored is never set here, so a new descriptor starts out false.
	/// </summary>
	public class VoiceDescriptor {
		public string DisplayName { get; set; }
		public VoiceType Provider { get; set; }
		public object Source { get; set; }
		public string Locale { get; set; }
		public bool IsIgnored { get; set; }

		/// <summary>
		/// Locale is the culture's Name, so a SAPI voice whose culture is US English gives "en-US".
		/// </summary>
		public VoiceDescriptor(System.Speech.Synthesis.VoiceInfo voice) {
			DisplayName = GetSapiName(voice);
			Provider = Speaker.Enums.VoiceType.SAPI5;
			Source = voice;
			Locale = GetCultureName(GetSapiCulture(voice));
		}
		/// <summary>
		/// The Polly voice and engine come from preference.SelectedVoice and SelectedEngine, but
		/// Source keeps the whole preference, so code reading Source gets a VoicePreference rather
		/// than a Polly Voice. Locale is the Value string of the voice's language code constant.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public VoiceDescriptor(VoicePreference preference) {
			DisplayName = JoinStrings(new string[]{Module.r<string>(-984969619), GetPollyLanguageName(preference.SelectedVoice), Module.r<string>(-1113779820), GetPollyVoiceName(preference.SelectedVoice), Module.r<string>(552683018), GetConstantValue(preference.SelectedEngine), Module.q<string>(-2077539448)});
			Provider = Speaker.Enums.VoiceType.AmazonPolly;
			Source = preference;
			Locale = GetConstantValue(GetPollyLanguageCode(preference.SelectedVoice));
		}
		/// <summary>
		/// Locale takes only the first entry of the voice's language codes, so a voice with an
		/// empty LanguageCodes list throws at the indexer. The gender part is the SsmlVoiceGender
		/// enum name from ToString, such as Female.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public VoiceDescriptor(Google.Cloud.TextToSpeech.V1.Voice voice) {
			string prefix = Module.s<string>(-1163083048);
			string voiceName = GetGoogleVoiceName(voice);
			string separator = Module.p<string>(103574032);
			Google.Cloud.TextToSpeech.V1.SsmlVoiceGender gender = GetGoogleGender(voice);
			DisplayName = ConcatParts(prefix, voiceName, separator, gender.ToString());
			Provider = Speaker.Enums.VoiceType.Google;
			Source = voice;
			Locale = GetGoogleLanguageCodes(voice)[0];
		}
		/// <summary>
		/// Watson's name, gender and language are plain strings on the model and go into the
		/// descriptor unchanged.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public VoiceDescriptor(IBM.Watson.TextToSpeech.v1.Model.Voice voice) {
			DisplayName = ConcatParts(Module.s<string>(1947030316), GetWatsonName(voice), Module.s<string>(1947543146), GetWatsonGender(voice));
			Provider = Speaker.Enums.VoiceType.Watson;
			Source = voice;
			Locale = GetWatsonLanguage(voice);
		}
		/// <summary>
		/// The voice Name has a substring replaced before joining; AppendText puts its first
		/// argument first, so the fixed string leads and the altered name follows it.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public VoiceDescriptor(Microsoft.CognitiveServices.Speech.VoiceInfo voice) {
			DisplayName = AppendText(Module.p<string>(-1410991014), ReplaceText(GetAzureName(voice), Module.o<string>(-266110543), Module.r<string>(-1878571251)));
			Provider = Speaker.Enums.VoiceType.MicrosoftAzure;
			Source = voice;
			Locale = GetAzureLocale(voice);
		}
		/// <summary>
		/// Locale is read straight from voice.Locale rather than through one of the helpers below.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public VoiceDescriptor(WelderiaVoice voice) {
			DisplayName = ConcatParts(Module.p<string>(-680111696), GetWelderiaName(voice), Module.p<string>(103574032), GetWelderiaLanguage(voice));
			Provider = Speaker.Enums.VoiceType.WelderiaCloud;
			Source = voice;
			Locale = voice.Locale;
		}
		/// <summary>
		/// The name, language and gender come from the voice's own methods and are concatenated
		/// with three other strings before and between them.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public VoiceDescriptor(CereVoice voice) {
			DisplayName = JoinStrings(new string[]{Module.p<string>(1369411236), GetCereName(voice), Module.p<string>(103574032), GetCereLanguage(voice), Module.o<string>(642940626), GetCereGender(voice)});
			Provider = Speaker.Enums.VoiceType.CereVoiceCloud;
			Source = voice;
			Locale = GetCereLocale(voice);
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public VoiceDescriptor(MideMexVoice voice) {
			DisplayName = JoinStrings(new string[]{Module.s<string>(911180578), GetMideMexName(voice), Module.s<string>(1947543146), GetMideMexLanguage(voice), Module.p<string>(103574032), GetMideMexGender(voice)});
			Provider = Speaker.Enums.VoiceType.MideMex;
			Source = voice;
			Locale = GetMideMexLocale(voice);
		}
		/// <summary>
		/// Locale comes from a fixed value rather than from the voice, so every voice of this type
		/// gets the same locale.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public VoiceDescriptor(TtsMonsterVoice voice) {
			DisplayName = AppendText(Module.o<string>(1301703246), GetTtsMonsterName(voice));
			Provider = Speaker.Enums.VoiceType.TtsMonster;
			Source = voice;
			Locale = Module.o<string>(1791192337);
		}
		/// <summary>
		/// DisplayName and the provider enum name are joined with two other strings; a null
		/// DisplayName is treated as empty by the + operator.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public override string ToString() =>
			ConcatParts(DisplayName, Module.p<string>(603973556), Provider.ToString(), Module.o<string>(597841140));

		/// <summary>
		/// These getters each read one member and add no checks, so a null voice throws
		/// NullReferenceException at the call.
		/// </summary>
		internal static string GetSapiName(System.Speech.Synthesis.VoiceInfo voice) =>
			voice.Name;

		internal static System.Globalization.CultureInfo GetSapiCulture(System.Speech.Synthesis.VoiceInfo voice) =>
			voice.Culture;

		internal static string GetCultureName(System.Globalization.CultureInfo culture) =>
			culture.Name;

		internal static string GetPollyLanguageName(Amazon.Polly.Model.Voice voice) =>
			voice.LanguageName;

		internal static string GetPollyVoiceName(Amazon.Polly.Model.Voice voice) =>
			voice.Name;

		/// <summary>
		/// Returns the string wrapped by an AWS SDK constant; the language code for US English, for
		/// example, gives "en-US".
		/// </summary>
		internal static string GetConstantValue(Amazon.Runtime.ConstantClass constant) =>
			constant.Value;

		/// <summary>
		/// string.Concat treats null array elements as empty strings, so a missing part drops out
		/// of the display name instead of throwing.
		/// </summary>
		internal static string JoinStrings(string[] parts) =>
			string.Concat(parts);

		internal static Amazon.Polly.LanguageCode GetPollyLanguageCode(Amazon.Polly.Model.Voice voice) =>
			voice.LanguageCode;

		internal static string GetGoogleVoiceName(Google.Cloud.TextToSpeech.V1.Voice voice) =>
			voice.Name;

		internal static Google.Cloud.TextToSpeech.V1.SsmlVoiceGender GetGoogleGender(Google.Cloud.TextToSpeech.V1.Voice voice) =>
			voice.SsmlGender;

		/// <summary>
		/// The + operator also treats null as empty, so ConcatParts(null, "a", null, "b") gives
		/// "ab".
		/// </summary>
		internal static string ConcatParts(string first, string second, string third, string fourth) =>
			first + second + third + fourth;

		internal static Google.Protobuf.Collections.RepeatedField<string> GetGoogleLanguageCodes(Google.Cloud.TextToSpeech.V1.Voice voice) =>
			voice.LanguageCodes;

		internal static string GetWatsonName(IBM.Watson.TextToSpeech.v1.Model.Voice voice) =>
			voice.Name;

		internal static string GetWatsonGender(IBM.Watson.TextToSpeech.v1.Model.Voice voice) =>
			voice.Gender;

		internal static string GetWatsonLanguage(IBM.Watson.TextToSpeech.v1.Model.Voice voice) =>
			voice.Language;

		internal static string GetAzureName(Microsoft.CognitiveServices.Speech.VoiceInfo voice) =>
			voice.Name;

		/// <summary>
		/// string.Replace changes every occurrence, not only the first, and throws
		/// NullReferenceException when text itself is null.
		/// </summary>
		internal static string ReplaceText(string text, string oldValue, string newValue) =>
			text.Replace(oldValue, newValue);

		/// <summary>
		/// Order matters: text comes first, so AppendText("x", "y") gives "xy".
		/// </summary>
		internal static string AppendText(string text, string suffix) =>
			text + suffix;

		internal static string GetAzureLocale(Microsoft.CognitiveServices.Speech.VoiceInfo voice) =>
			voice.Locale;

		internal static string GetWelderiaName(WelderiaVoice voice) =>
			voice.GetName();

		internal static string GetWelderiaLanguage(WelderiaVoice voice) =>
			voice.GetLanguage();

		internal static string GetWelderiaGender(WelderiaVoice voice) =>
			voice.GetGender();

		/// <summary>
		/// The CereVoice and MideMexVoice getters below each forward to the voice's own method of
		/// the same kind, with no null check.
		/// </summary>
		internal static string GetCereName(CereVoice voice) =>
			voice.GetName();

		internal static string GetCereLanguage(CereVoice voice) =>
			voice.GetLanguage();

		internal static string GetCereGender(CereVoice voice) =>
			voice.GetGender();

		internal static string GetCereLocale(CereVoice voice) =>
			voice.GetLocale();

		internal static string GetMideMexName(MideMexVoice voice) =>
			voice.GetName();

		internal static string GetMideMexLanguage(MideMexVoice voice) =>
			voice.GetLanguage();

		internal static string GetMideMexGender(MideMexVoice voice) =>
			voice.GetGender();

		internal static string GetMideMexLocale(MideMexVoice voice) =>
			voice.GetLocale();

		internal static string GetTtsMonsterName(TtsMonsterVoice voice) =>
			voice.GetName();
	}
