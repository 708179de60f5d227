/*
 * Identifies the speech engine behind a voice; OneCore keeps its number but is marked obsolete, so
 * any use raises a compiler warning.
 */
using System;

namespace Speaker.Enums
{
    public enum VoiceType
    {
        SAPI5 = 0,
        [Obsolete("This engine is no longer available")]
        OneCore = 1,
        AmazonPolly = 2,
        Google = 3,
        Watson = 4,
        MicrosoftAzure = 5,
        WelderiaCloud = 6,
        CereVoiceCloud = 7,
        MideMex = 8,
        TtsMonster = 9,
    }
}
