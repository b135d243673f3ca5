/*
 * ShouldWarn is true on the frame that carries level time past a multiple of two seconds. At 3.99
 * s with a 0.02 s delta, 1.99 + 0.02 >= 2.
 */
using FrimaEngine;
using UnityEngine;

public static class UiConfig
{
    public const float MAX_OPEN_TIME = 2.5f;
    private const float WARN_INTERVAL = 2f;

    public static bool ShouldWarn()
    {
        float mod = Time.timeSinceLevelLoad % WARN_INTERVAL;
        if (mod + Time.deltaTime >= WARN_INTERVAL)
        {
            return true;
        }
        return false;
    }
}
