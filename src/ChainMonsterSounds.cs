/*
 * Exposes a public PlayAttackSound hook whose body is empty.
 */
using FrimaEngine;
using UnityEngine;

public class ChainMonsterSounds : UnityBehaviour
{
    public void PlayAttackSound() { }
} 
