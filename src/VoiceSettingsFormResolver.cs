/*
 * Fetches a VoiceSettingsForm from the injected service provider on each call and casts it; an
 * unregistered form yields null.
 */
using System;
using Microsoft.Extensions.DependencyInjection;

public class VoiceSettingsFormResolver
{
    private readonly IServiceProvider provider;

    public VoiceSettingsFormResolver(IServiceProvider provider)
    {
        this.provider = provider;
    }

    public VoiceSettingsForm GetVoiceSettingsForm()
    {
        return (VoiceSettingsForm)provider.GetService(typeof(VoiceSettingsForm));
    }
}
