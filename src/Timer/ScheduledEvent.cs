using System;

namespace HookTimer.Timer;

/// <summary>
/// イベントの種類
/// </summary>
public enum EventType
{
    Command,
    Alert,
    Sound,
    /// <summary>
    /// Not created by the argument parser; TimerService plays a warmup directly before each start.
    /// </summary>
    Warmup
}

/// <summary>
/// 開始からの経過時刻でトリガーされるイベント
/// </summary>
public class ScheduledEvent
{
    /// <summary>
    /// タイマー開始からのトリガー時刻
    /// </summary>
    public TimeSpan TriggerTime { get; set; }

    /// <summary>
    /// イベントの種類
    /// </summary>
    public EventType Type { get; set; }

    /// <summary>
    /// 表示用ラベル
    /// </summary>
    public string Label { get; set; } = string.Empty;

    /// <summary>
    /// コマンド実行用
    /// </summary>
    public string? Command { get; set; }

    /// <summary>
    /// サウンドファイルパス用
    /// </summary>
    public string? SoundPath { get; set; }

    /// <summary>
    /// コマンド実行イベントを作成
    /// </summary>
    public static ScheduledEvent CreateCommand(TimeSpan triggerTime, string command) =>
        new() { TriggerTime = triggerTime, Type = EventType.Command, Label = command, Command = command };

    /// <summary>
    /// アラートイベントを作成
    /// </summary>
    public static ScheduledEvent CreateAlert(TimeSpan triggerTime) =>
        new() { TriggerTime = triggerTime, Type = EventType.Alert, Label = "Alert beep" };

    /// <summary>
    /// サウンドファイル再生イベントを作成
    /// </summary>
    public static ScheduledEvent CreateSound(TimeSpan triggerTime, string soundPath) =>
        new() { TriggerTime = triggerTime, Type = EventType.Sound, Label = $"Sound: {soundPath}", SoundPath = soundPath };

    /// <summary>
    /// オーディオウォームアップイベントを作成
    /// </summary>
    public static ScheduledEvent CreateWarmup(TimeSpan triggerTime) =>
        new() { TriggerTime = triggerTime, Type = EventType.Warmup, Label = "Audio warmup" };
}
