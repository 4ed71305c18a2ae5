namespace RENLAVIA.CorePublic;

/// <summary>
/// Detects calls that recur too fast to be a user's, e.g. an expand/collapse that a feedback loop
/// between components toggles back and forth. Once detected, the loop is blocked for a cool-down.
/// </summary>
public class RecurringTimerHelper
{
    private readonly int coolDownMilliseconds;
    private readonly int maxRemembered;
    private readonly Queue<DateTime> calls = new Queue<DateTime>();
    private DateTime blockedUntil = DateTime.MinValue;

    public RecurringTimerHelper(int coolDownMilliseconds, int maxRemembered)
    {
        this.coolDownMilliseconds = coolDownMilliseconds;
        this.maxRemembered = maxRemembered;
    }

    /// <summary>
    /// Records a call; true when this call makes <paramref name="count"/> calls within
    /// <paramref name="withinMilliseconds"/>, or while the cool-down of a detected loop lasts.
    /// </summary>
    public bool IsInFlashingLoop(int withinMilliseconds, int count)
    {
        var now = DateTime.Now;
        // Calls made during the cool-down are not queued, so they cannot start a new detection.
        if (now < blockedUntil)
            return true;

        calls.Enqueue(now);
        // At least count timestamps are kept so the check below can look back count calls, even
        // when maxRemembered is smaller.
        while (calls.Count > Math.Max(maxRemembered, count))
            calls.Dequeue();

        // The window runs from the oldest of the last count calls to now. For example, with count
        // 3 and 500 ms, calls at 0, 200 and 400 ms span 400 ms, which counts as a loop.
        if (calls.Count >= count && (now - calls.ElementAt(calls.Count - count)).TotalMilliseconds <= withinMilliseconds)
        {
            blockedUntil = now.AddMilliseconds(coolDownMilliseconds);
            // After the cool-down, count fresh calls are needed before blocking again.
            calls.Clear();
            return true;
        }
        return false;
    }
}
