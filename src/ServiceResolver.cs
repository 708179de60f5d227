using System;
using Microsoft.Extensions.DependencyInjection;

public class ServiceResolver
{
    private readonly IServiceProvider provider;

    public ServiceResolver(IServiceProvider provider)
    {
        this.provider = provider;
    }

    /// <summary>
    /// Returns null when no VoiceSettingsForm is registered; an object of another type throws
    /// InvalidCastException.
    /// </summary>
    public VoiceSettingsForm ResolveService()
    {
        return (VoiceSettingsForm)provider.GetService(typeof(VoiceSettingsForm));
    }
}
