using UnityEngine;

/// <summary>
/// A UIRoot whose manualHeight follows the screen aspect ratio.
/// </summary>
public class FixedWidthUIRoot : UIRoot
{
    // Constant computed with iPhone 3 and iPhone 5s resolution screen
    // targeting needed X to have 1480 * NewUIHeight = 640 (iPhone 3)
    // targeting needed X to have 2001 * NewUIHeight = 1136 (iPhone 5s)
    private const float FOV_CONST_A = -859.5f;
    private const float FOV_CONST_B = 2681.0f;
    
    public bool IsHeightBasedOnWidth = true;

    protected override void Awake()
    {
        if (IsHeightBasedOnWidth)
        {
            // Example: a 1.5 aspect ratio gives 1.5 * -859.5 + 2681 = 1391.75, and the int cast
            // truncates it to 1391.
            manualHeight = (int)(((float)Screen.width / (float)Screen.height) * FOV_CONST_A + FOV_CONST_B);
        }

        base.Awake();
    }

	protected override void Update()
    {
        base.Update();
        if (IsHeightBasedOnWidth)
        {
            // Recomputed every frame so a change in screen size or orientation takes effect.
            manualHeight = (int)(((float)Screen.width / (float)Screen.height) * FOV_CONST_A + FOV_CONST_B);
        }
    }
}
