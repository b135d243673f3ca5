/*
 * Declares an interactive object that adds nothing to what it inherits.
 */
using FrimaEngine;
using UnityEngine;

public class Spikes : InterractiveObject
{

}
