/// <summary>
/// Yielded by a sequence to wait the given seconds on the sequence's own clock.
/// </summary>
public class WaitTimer
{
    internal float seconds;

    public static WaitTimer Wait(float seconds)
    {
        WaitTimer timer = new WaitTimer();
        timer.seconds = seconds;
        return timer;
    }
}
