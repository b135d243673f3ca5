/*
 * Registers two extra object pool types; both park pooled objects at (-1000, -1000, -1000) and
 * hold 10 each.
 */
using FrimaEngine;

public static class EPoolTypeProject
{
    public static EPoolType NO_DEACTIVATE_POOL = new EPoolType("NO_DEACTIVATE_POOL", new BasicPoolOption(typeof(BasicPool), false, 10, new UnityEngine.Vector3(-1000, -1000, -1000)));
    public static EPoolType DEBUG_POOL = new EPoolType("DEBUG_POOL", new BasicPoolOption(typeof(DebugPool), true, 10, new UnityEngine.Vector3(-1000, -1000, -1000)));
}
