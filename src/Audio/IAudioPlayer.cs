namespace HookTimer.Audio;

/// <summary>
/// プラットフォーム間のオーディオ再生を抽象化するインターフェース
/// </summary>
public interface IAudioPlayer
{
    /// <summary>
    /// WAVデータをメモリから再生
    /// </summary>
    /// <param name="wavData">WAV形式のバイナリデータ</param>
    /// <param name="async">非同期再生するか</param>
    void PlayMemory(byte[] wavData, bool async = true);

    /// <summary>
    /// WAVファイルを再生
    /// </summary>
    /// <param name="filePath">ファイルパス</param>
    void PlayFile(string filePath);

    /// <summary>
    /// 再生を停止
    /// </summary>
    void Stop();
}
