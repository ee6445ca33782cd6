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
    /// The latest temp path, deleted by Stop; each PlayMemory also deletes its own file.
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
        var tempFilePath = _tempFilePath = Path.Combine(Path.GetTempPath(), $"hooktimer_{Guid.NewGuid()}.wav");
        File.WriteAllBytes(tempFilePath, wavData);
        
        // PlayFile waits for the player process to exit, so playback here is blocking even when
        // async is true.
        PlayFile(tempFilePath);
        
        // 再生完了後に一時ファイルを削除（async時はバックグラウンドで待つ）
        if (async)
        {
            // The delayed cleanup removes this call's own file after 5 seconds, even if a later
            // call has started.
            Task.Run(async () =>
            {
                await Task.Delay(5000); // 最大5秒待機
                CleanupTempFile(tempFilePath);
            });
        }
        else
        {
            CleanupTempFile(tempFilePath);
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

        CleanupTempFile(_tempFilePath);
    }

    private void CleanupTempFile(string? tempFilePath)
    {
        if (tempFilePath != null && File.Exists(tempFilePath))
        {
            try
            {
                File.Delete(tempFilePath);
            }
            catch
            {
                // 一時ファイルの削除に失敗しても無視
            }
            // Cleared only when the file existed and is still the latest one, so a path whose file
            // is already gone is kept until the next PlayMemory.
            if (tempFilePath == _tempFilePath) _tempFilePath = null;
        }
    }
}
