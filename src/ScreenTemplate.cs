using UnityEngine;
using FrimaEngine;

public class ScreenTemplate : UIScreen 
{

	// Use this for initialization
	void Start () 
	{
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		
	}

    /// <summary>
    /// Opens the options screen through ScreenManagerMobs.
    /// </summary>
    public void OnClickChangeScreen()
    {
        MonoSingleton<ScreenManagerMobs>.Instance.ShowOptions();
    }
}
