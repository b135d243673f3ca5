/*
 * Declares a serializable FTUEBaseStep subclass that adds no members.
 */
using UnityEngine;

[System.Serializable]
public class FTUEIdleStep : FTUEBaseStep
{

}
