/*
 * Plays WAV audio on Windows through the winmm PlaySoundW call. One overload takes an in-memory
 * buffer and the other takes a file name or null. Every play first calls Stop, which purges
 * current playback and releases any buffer still pinned from an earlier asynchronous memory play.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace HookTimer.Audio;

/// <summary>
/// Windows WinAPI PlaySound を使用したオーディオ再生実装
/// </summary>
[SupportedOSPlatform("windows")]
public class WindowsAudioPlayer : IAudioPlayer
{
    [DllImport("winmm.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern bool PlaySoundW([In] byte[]? pszSound, IntPtr hmod, uint fdwSound);

    [DllImport("winmm.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern bool PlaySoundW(string? pszSound, IntPtr hmod, uint fdwSound);

    private const uint SND_SYNC = 0x0000;
    private const uint SND_ASYNC = 0x0001;
    private const uint SND_MEMORY = 0x0004;
    private const uint SND_FILENAME = 0x00020000;
    private const uint SND_PURGE = 0x0040;

    private byte[]? _currentWav;
    private GCHandle _pinnedHandle;

    public void PlayMemory(byte[] wavData, bool async = true)
    {
        // 既存のサウンドを停止してから再生（連打時の競合回避）
        Stop();
        
        _currentWav = wavData;
        // The buffer is pinned because, with SND_ASYNC, PlaySoundW keeps reading it after
        // returning; it stays pinned until the next Stop or play call.
        _pinnedHandle = GCHandle.Alloc(_currentWav, GCHandleType.Pinned);
        uint flags = SND_MEMORY | (async ? SND_ASYNC : SND_SYNC);

        if (!PlaySoundW(_currentWav, IntPtr.Zero, flags))
        {
            int error = Marshal.GetLastWin32Error();
            Console.Error.WriteLine($"[HookTimer] ERROR: PlaySoundW(SND_MEMORY) failed. Win32Error={error}");
        }

        // A synchronous play has already finished by this point, so the pin can be released at
        // once.
        if (!async && _pinnedHandle.IsAllocated)
        {
            _pinnedHandle.Free();
            _currentWav = null;
        }
    }

    public void PlayFile(string filePath)
    {
        // 既存のサウンドを停止してから再生
        Stop();
        
        string fullPath = Path.GetFullPath(filePath);
        uint flags = SND_FILENAME | SND_ASYNC; // ファイル再生は常に非同期

        if (!PlaySoundW(fullPath, IntPtr.Zero, flags))
        {
            int error = Marshal.GetLastWin32Error();
            Console.Error.WriteLine($"[HookTimer] ERROR: PlaySoundW(filename) failed. Path={fullPath}, Win32Error={error}");
        }
    }

    public void Stop()
    {
        // SND_PURGEで再生中のメモリバッファからの再生を停止
        PlaySoundW((string?)null, IntPtr.Zero, SND_PURGE);
        
        // Freeing here, before any new Alloc, keeps at most one pinned handle alive at a time.
        if (_pinnedHandle.IsAllocated)
        {
            _pinnedHandle.Free();
        }
        
        _currentWav = null;
    }
}
