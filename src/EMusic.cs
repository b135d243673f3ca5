/// <summary>
/// The music items of the MainMusic sound bank.
/// </summary>
public enum EMusic
{
	SFX_GUI_Ambiance_Preloading,
	Track_1,
	Track_2,
	Track_3,
	Track_4,
	Track_5,
	Track_6
}
