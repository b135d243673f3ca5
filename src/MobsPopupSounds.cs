/*
 * Empty common base for the popup sound behaviours.
 */
using FrimaEngine;

public abstract class MobsPopupSounds : UnityBehaviour
{
}
