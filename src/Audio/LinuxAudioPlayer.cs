using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Versioning;
using System.Threading.Tasks;

namespace HookTimer.Audio;

/// <summary>
/// Linux (PulseAudio/ALSA) でのオーディオ再生実装
/// </summary>
[SupportedOSPlatform("linux")]
public class LinuxAudioPlayer : IAudioPlayer
{
    /// <summary>
    /// Tried in this order; the first one to exit with code 0 ends the search.
    /// </summary>
    private static readonly string[] AudioPlayers = ["paplay", "aplay"];
    /// <summary>
    /// Only one temp path is tracked, so a new PlayMemory overwrites it and the earlier file is no
    /// longer deleted by this instance.
    /// </summary>
    private string? _tempFilePath;

    /// <summary>
    /// WAVデータをメモリから再生
    /// paplay/aplayは標準入力からのパイプに対応しているが、
    /// より確実なファイル経由で再生する
    /// </summary>
    public void PlayMemory(byte[] wavData, bool async = true)
    {
        // 一時ファイルに書き出してから再生
        _tempFilePath = Path.Combine(Path.GetTempPath(), $"hooktimer_{Guid.NewGuid()}.wav");
        File.WriteAllBytes(_tempFilePath, wavData);
        
        // PlayFile waits for the player process to exit, so playback here is blocking even when
        // async is true.
        PlayFile(_tempFilePath);
        
        // 再生完了後に一時ファイルを削除（async時はバックグラウンドで待つ）
        if (async)
        {
            // The delayed cleanup removes whatever path is current after 5 seconds, which may
            // belong to a later call.
            Task.Run(async () =>
            {
                await Task.Delay(5000); // 最大5秒待機
                CleanupTempFile();
            });
        }
        else
        {
            CleanupTempFile();
        }
    }

    /// <summary>
    /// WAVファイルを再生
    /// </summary>
    public void PlayFile(string filePath)
    {
        foreach (var playerName in AudioPlayers)
        {
            try
            {
                var startInfo = new ProcessStartInfo
                {
                    FileName = playerName,
                    UseShellExecute = false,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                };
                startInfo.ArgumentList.Add(filePath);

                using var process = Process.Start(startInfo);
                if (process != null)
                {
                    // Waiting makes every sound block the caller, including the timer loop during
                    // an event.
                    process.WaitForExit();
                    if (process.ExitCode == 0)
                    {
                        return; // 成功したら終了
                    }
                }
            }
            catch
            {
                // 次のプレイヤーを試す
                continue;
            }
        }

        // どのプレイヤーも失敗した場合
        Console.Error.WriteLine("[HookTimer] No audio player available (tried paplay, aplay)");
    }

    /// <summary>
    /// 再生を停止
    /// </summary>
    public void Stop()
    {
        foreach (var playerName in AudioPlayers)
        {
            try
            {
                var startInfo = new ProcessStartInfo
                {
                    FileName = "pkill",
                    Arguments = $"-9 {playerName}",
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                using var process = Process.Start(startInfo);
                process?.WaitForExit();
            }
            catch
            {
                // 個別のプロセスが存在しない場合はエラーを無視
            }
        }

        CleanupTempFile();
    }

    private void CleanupTempFile()
    {
        if (_tempFilePath != null && File.Exists(_tempFilePath))
        {
            try
            {
                File.Delete(_tempFilePath);
            }
            catch
            {
                // 一時ファイルの削除に失敗しても無視
            }
            // Cleared only when the file existed, so a path whose file is already gone is kept
            // until the next PlayMemory.
            _tempFilePath = null;
        }
    }
}
