/*
 * Runs the countdown: it waits for ENTER, then polls a Stopwatch every 50 ms, redraws the
 * remaining time on one console line and fires each scheduled event once its trigger time has
 * passed. The audio player and both built-in clips are created once in the constructor and reused
 * for every round. Sleep blocking is on only during the countdown. With repeat set, Run loops
 * indefinitely and asks for ENTER again before each round.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using HookTimer.Audio;
using HookTimer.Util;

namespace HookTimer.Timer;

/// <summary>
/// Stopwatchベースの高精度タイマーサービス
/// </summary>
public class TimerService
{
    private readonly TimeSpan _duration;
    private readonly List<ScheduledEvent> _events;
    private readonly bool _repeat;
    private readonly string? _completionSound;
    private readonly bool _debug;

    private readonly IAudioPlayer _audioPlayer;
    private readonly byte[] _beep3Sound;
    private readonly byte[] _warmupSound;

    public TimerService(
        TimeSpan duration,
        List<ScheduledEvent> events,
        bool repeat = false,
        string? completionSound = null,
        bool debug = false)
    {
        _duration = duration;
        _events = events;
        _repeat = repeat;
        _completionSound = completionSound;
        _debug = debug;

        _audioPlayer = AudioPlayerFactory.Create();
        _beep3Sound = WaveGenerator.GenerateBeep3();
        _warmupSound = WaveGenerator.GenerateWarmupSilence();
    }

    /// <summary>
    /// タイマーを実行
    /// </summary>
    public void Run()
    {
        do
        {
            RunOnce();

            if (_repeat)
            {
                Console.WriteLine("[HookTimer] Repeating in 3 seconds...");
                Thread.Sleep(3000);
            }
        } while (_repeat);
    }

    /// <summary>
    /// OrderBy is a stable sort, so events with equal trigger times fire in the order given on the
    /// command line; the sorted list is rebuilt each round from the same event objects.
    /// </summary>
    private void RunOnce()
    {
        // イベントをソートしたリストを作成（元のリストを変更しないためコピーを使用）
        var sortedEvents = _events.OrderBy(e => e.TriggerTime).ToList();

        Console.WriteLine("[HookTimer] Ready. Press ENTER to start...");
        Console.ReadLine();

        PlayWarmupSound();

        Console.WriteLine("[HookTimer] ▶ Timer started!");
        Console.WriteLine($"[HookTimer] Timer set for {TimeParser.Format(_duration)}");

        SleepBlocker.Enable(_debug);
        // Disable sits in finally so the sleep block is lifted even if an event or the completion
        // sound throws.
        try
        {
            var stopwatch = Stopwatch.StartNew();
            int eventIndex = 0;

            while (true)
            {
                var elapsed = stopwatch.Elapsed;
                var remaining = _duration - elapsed;

                if (remaining < TimeSpan.Zero)
                    remaining = TimeSpan.Zero;

                // 残り時間を表示（1行上書き）
                Console.Write($"\rRemaining: {TimeParser.Format(remaining)}  ");

                // トリガー時刻を超えたイベントを実行
                while (eventIndex < sortedEvents.Count &&
                       elapsed >= sortedEvents[eventIndex].TriggerTime)
                {
                    var evt = sortedEvents[eventIndex];
                    if (_debug)
                    {
                        Console.WriteLine($"\n[HookTimer] Executing: {evt.Label}");
                    }
                    ExecuteEvent(evt);
                    eventIndex++;
                }

                // Events are checked before this break, so one set to exactly the duration still
                // fires in the final poll; events set later than the duration never fire.
                if (remaining <= TimeSpan.Zero)
                    break;

                Thread.Sleep(50);
            }

            Console.WriteLine("\n[HookTimer] Time's up!");
            PlayCompletionSound();
        }
        finally
        {
            SleepBlocker.Disable(_debug);
        }
    }

    private void ExecuteEvent(ScheduledEvent evt)
    {
        switch (evt.Type)
        {
            case EventType.Command:
                // Command and SoundPath are set by their ScheduledEvent factories for these types,
                // hence the null-forgiving operators.
                ExecuteCommand(evt.Command!);
                break;
            case EventType.Alert:
                PlayAlertSound();
                break;
            case EventType.Sound:
                PlaySoundFile(evt.SoundPath!);
                break;
            case EventType.Warmup:
                PlayWarmupSound();
                break;
        }
    }

    private void ExecuteCommand(string command)
    {
        try
        {
            ProcessStartInfo psi;

            if (OperatingSystem.IsWindows())
            {
                psi = new ProcessStartInfo
                {
                    FileName = "cmd.exe",
                    Arguments = $"/c {command}",
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
            }
            else
            {
                psi = new ProcessStartInfo
                {
                    FileName = "/bin/sh",
                    Arguments = $"-c \"{command}\"",
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
            }

            // The process is started but not waited on, so the timer keeps counting while the
            // command runs; the using only releases the Process object.
            using var process = Process.Start(psi);
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine($"\n[HookTimer] Command execution failed: {ex.Message}");
        }
    }

    private void PlayAlertSound()
    {
        if (_debug)
        {
            Console.WriteLine("[HookTimer] Playing alert beep...");
        }
        // With the macOS and Linux players this call still waits for the player process, so the
        // countdown display pauses for the 1.22 s beep.
        _audioPlayer.PlayMemory(_beep3Sound, async: true);
    }

    private void PlaySoundFile(string filePath)
    {
        // Relative paths resolve against the current directory; a missing file is reported and
        // skipped, and the countdown keeps going.
        string fullPath = Path.GetFullPath(filePath);

        if (!File.Exists(fullPath))
        {
            Console.Error.WriteLine($"\n[HookTimer] Sound file not found: {fullPath}");
            return;
        }

        if (_debug)
        {
            Console.WriteLine($"[HookTimer] Playing sound: {fullPath}");
        }
        _audioPlayer.PlayFile(fullPath);
    }

    private void PlayWarmupSound()
    {
        if (_debug)
        {
            Console.WriteLine("[HookTimer] Audio warmup (0.2s silence)...");
        }
        // Stop, play, Stop: on Windows the second Stop purges the short silent clip and unpins its
        // buffer, so no memory play is still running when the countdown starts.
        _audioPlayer.Stop();
        _audioPlayer.PlayMemory(_warmupSound, async: true);
        _audioPlayer.Stop();
    }

    private void PlayCompletionSound()
    {
        if (!string.IsNullOrEmpty(_completionSound))
        {
            string fullPath = Path.GetFullPath(_completionSound);
            if (File.Exists(fullPath))
            {
                if (_debug)
                {
                    Console.WriteLine($"[HookTimer] Playing completion sound: {fullPath}");
                }
                // カスタムファイルをメモリにロードして再生
                byte[] wavData = File.ReadAllBytes(fullPath);
                // Played synchronously, so the method returns only after the completion sound is
                // done and before sleep blocking is lifted.
                _audioPlayer.PlayMemory(wavData, async: false);
                return;
            }
            else
            {
                Console.Error.WriteLine($"[HookTimer] Completion sound file not found: {fullPath}");
                PlayBuiltInSound();
            }
        }
        else
        {
            PlayBuiltInSound();
        }
    }

    private void PlayBuiltInSound()
    {
        if (_debug)
        {
            Console.WriteLine("[HookTimer] Playing built-in sound...");
        }
        // The Stop calls around the synchronous beep clear any earlier playback first and reset
        // the player state afterwards.
        _audioPlayer.Stop();
        _audioPlayer.PlayMemory(_beep3Sound, async: false);
        _audioPlayer.Stop();
    }
}
