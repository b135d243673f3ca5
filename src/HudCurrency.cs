/*
 * UIScreen subclass whose Start and Update hooks are empty, so it adds no behaviour of its own.
 */
using UnityEngine;

public class HudCurrency : UIScreen
{
	void Start ()
	{	
	}
	
	void Update ()
	{	
	}
}
