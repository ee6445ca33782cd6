/*
 * Plays WAV audio on macOS by running the afplay command-line tool. PlayMemory writes the bytes to
 * a uniquely named temp file and hands it to PlayFile, which waits for afplay to exit, so both
 * calls block for the length of the sound. The latest temp path is kept so Stop can kill afplay
 * and delete that file. Each PlayMemory call also deletes its own file, either at once or after a
 * five-second background delay.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Versioning;
using System.Threading.Tasks;

namespace HookTimer.Audio;

/// <summary>
/// macOS (afplay) でのオーディオ再生実装
/// </summary>
[SupportedOSPlatform("macos")]
public class MacAudioPlayer : IAudioPlayer
{
    private string? _tempFilePath;

    /// <summary>
    /// WAVデータをメモリから再生
    /// afplayは標準入力からの再生をサポートしていないため一時ファイル経由
    /// </summary>
    public void PlayMemory(byte[] wavData, bool async = true)
    {
        // 一時ファイルに書き出してから再生
        var tempFilePath = _tempFilePath = Path.Combine(Path.GetTempPath(), $"hooktimer_{Guid.NewGuid()}.wav");
        File.WriteAllBytes(tempFilePath, wavData);
        
        // PlayFile returns only after afplay exits, so with async true the sound has already
        // finished and only the deletion is deferred.
        PlayFile(tempFilePath);
        
        // 再生完了後に一時ファイルを削除（async時はバックグラウンドで待つ）
        if (async)
        {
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
        try
        {
            var startInfo = new ProcessStartInfo
            {
                FileName = "afplay",
                UseShellExecute = false,
                RedirectStandardError = true,
                CreateNoWindow = true
            };
            // ArgumentList passes the path as a single argument, so spaces in the temp or user
            // path need no quoting.
            startInfo.ArgumentList.Add(filePath);

            using var process = Process.Start(startInfo);
            process?.WaitForExit();
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine($"[HookTimer] afplay failed: {ex.Message}");
        }
    }

    /// <summary>
    /// 再生を停止
    /// </summary>
    public void Stop()
    {
        try
        {
            var startInfo = new ProcessStartInfo
            {
                FileName = "pkill",
                Arguments = "-9 afplay",
                UseShellExecute = false,
                CreateNoWindow = true
            };

            using var process = Process.Start(startInfo);
            process?.WaitForExit();
        }
        catch
        {
            // afplayプロセスが存在しない場合はエラーを無視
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
            // The field is cleared only for the latest file, so a delayed cleanup of an older file
            // leaves a newer path in place for Stop.
            if (tempFilePath == _tempFilePath) _tempFilePath = null;
        }
    }
}
