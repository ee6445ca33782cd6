/*
 * Picks the audio player for the operating system the process runs on, checking Windows, then
 * macOS, then Linux, and throws PlatformNotSupportedException on any other system.
 */
using System;

namespace HookTimer.Audio;

/// <summary>
/// プラットフォームに応じたIAudioPlayerを作成するファクトリ
/// </summary>
public static class AudioPlayerFactory
{
    public static IAudioPlayer Create()
    {
        if (OperatingSystem.IsWindows())
        {
            return new WindowsAudioPlayer();
        }
        
        if (OperatingSystem.IsMacOS())
        {
            return new MacAudioPlayer();
        }

        if (OperatingSystem.IsLinux())
        {
            return new LinuxAudioPlayer();
        }

        throw new PlatformNotSupportedException("Unsupported operating system for audio playback");
    }
}
