using System;

/*
 * Utility static class for use anywhere to retrieve an accurate time value.
 */
public static class SystemTime
{
    /*
     * Once this class is first accessed, _timeAtLaunch will be set to the current
     * system time.
     */
    static double _timeAtLaunch = time;

    /*
     * This is the real time of the system in seconds.
     */
    public static double time
    {
        get
        {
            long Ticks = DateTime.Now.Ticks;
            // 10,000,000 ticks make one second, so 25,000,000 ticks give 2.5 seconds.
            double Seconds = Ticks * 0.0000001; // 100 nanoseconds per tick
            return Seconds;
        }
    }

    public static double timeSinceLaunch
    {
        get
        {
            // Counts from the moment _timeAtLaunch was set.
            return time - _timeAtLaunch;
        }
    }
}
