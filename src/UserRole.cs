using System;

/// <summary>
/// Roles allowed to speak or run commands (BotSettings.Permissions, CustomCommandSettings.Permissions).
/// </summary>
[Flags]
public enum UserRole
{
    Viewer = 1,
    Broadcaster = 2,
    Moderator = 4,
    Subscriber = 8,
    Vip = 16,
    Regular = 32
}
