/*
 * Declares an empty ScriptableObject subclass that adds no fields or methods.
 */
using UnityEngine;


public class BaseCurveConfig : ScriptableObject
{
}
