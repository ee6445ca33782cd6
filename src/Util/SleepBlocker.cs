using System;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace HookTimer.Util;

/// <summary>
/// Windows API SetThreadExecutionState を使用してスリープを防止するクラス
/// </summary>
public static class SleepBlocker
{
    /// <summary>
    /// 実行状態フラグ
    /// </summary>
    [Flags]
    private enum ExecutionState : uint
    {
        /// <summary>
        /// ES_CONTINUOUS: 設定を継続的に保持する
        /// </summary>
        ES_CONTINUOUS = 0x80000000,

        /// <summary>
        /// ES_SYSTEM_REQUIRED: システムがスリープしないようにする
        /// </summary>
        ES_SYSTEM_REQUIRED = 0x00000001,

        /// <summary>
        /// ES_DISPLAY_REQUIRED: ディスプレイがオフにならないようにする
        /// </summary>
        ES_DISPLAY_REQUIRED = 0x00000002
    }

    /// <summary>
    /// SetThreadExecutionState API
    /// </summary>
    /// <param name="esFlags">実行状態フラグの組み合わせ</param>
    /// <returns>前回の実行状態、失敗時は0</returns>
    [DllImport("kernel32.dll", ExactSpelling = true)]
    [SupportedOSPlatform("windows")]
    private static extern uint SetThreadExecutionState(uint esFlags);

    /// <summary>
    /// スリープ防止を有効化
    /// </summary>
    /// <param name="debug">デバッグメッセージを出力</param>
    public static void Enable(bool debug = false)
    {
        // On other systems both methods do nothing, so callers need no platform check.
        if (!OperatingSystem.IsWindows())
        {
            return;
        }

        // ES_CONTINUOUS: 設定を継続的に保持
        // ES_SYSTEM_REQUIRED: システムのスリープを防止
        // 注: ES_DISPLAY_REQUIREDは指定しない（ディスプレイはオフにしてよい）
        SetThreadExecutionState((uint)(ExecutionState.ES_CONTINUOUS | ExecutionState.ES_SYSTEM_REQUIRED));

        if (debug)
        {
            Console.WriteLine("[HookTimer] Sleep prevention enabled.");
        }
    }

    /// <summary>
    /// スリープ防止を無効化
    /// </summary>
    /// <param name="debug">デバッグメッセージを出力</param>
    public static void Disable(bool debug = false)
    {
        // Passing only ES_CONTINUOUS clears the earlier system-required flag and returns control
        // to the normal power policy.
        if (!OperatingSystem.IsWindows())
        {
            return;
        }

        // ES_CONTINUOUSのみ指定でリセット（システムの既定動作に戻す）
        SetThreadExecutionState((uint)ExecutionState.ES_CONTINUOUS);

        if (debug)
        {
            Console.WriteLine("[HookTimer] Sleep prevention disabled.");
        }
    }
}
