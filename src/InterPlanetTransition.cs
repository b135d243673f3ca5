/*
 * Freezes the active camera's view into a still image, shows it on a UITexture, and later fades it
 * out and frees it. Show renders the camera once and copies the pixels. SlowHide fades the panel
 * alpha to zero and then calls Hide, which clears the texture and destroys both textures.
 */
using UnityEngine;

public class InterPlanetTransition : UIScreen
{
    private Texture2D m_Screenshot;
    private RenderTexture m_RenderTexture;
    public UITexture m_Texture;

    public void Show()
    {
        Camera camera = MonoSingleton<CameraManager>.Instance.ActiveCamera.GetComponent<Camera>();

        m_RenderTexture = new RenderTexture( Screen.width, Screen.height, 24);
        // Redirects the camera so Render draws into the texture instead of the screen; the target
        // is reset to null after the copy.
        camera.targetTexture = m_RenderTexture;

        m_Screenshot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);

        //Render the camera's view
        camera.Render();

        // ReadPixels copies from the active render texture, so that texture must be set first;
        // Apply uploads the copied pixels.
        RenderTexture.active = m_RenderTexture;
        m_Screenshot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        m_Screenshot.Apply();

        camera.targetTexture = null;
        
        m_Texture.ChangeTexture(m_Screenshot);
        
        gameObject.SetActive(true);
        RenderTexture.active = null;
        m_Texture.Panel.alpha = 1;
    }

    public void SlowHide(float aDelay = 1f)
    {
        StartCoroutine(HideCoroutine(aDelay));
    }

    private System.Collections.IEnumerator HideCoroutine(float aDelay)
    {
        System.TimeSpan delay = System.TimeSpan.Zero;
        System.TimeSpan animLength = System.TimeSpan.FromSeconds(aDelay);

        while (delay < animLength)
        {
            delay += System.TimeSpan.FromSeconds(Time.deltaTime);
            // Alpha follows the fraction of aDelay that has elapsed: with aDelay 2 and 0.5 s
            // passed, alpha is 0.75. If aDelay is 0 the loop never runs and Hide follows at once.
            m_Texture.Panel.alpha = Mathf.Lerp(1, 0, (float)delay.TotalSeconds/aDelay);
            yield return null;
        }

        Hide();
    }

    public void Hide()
    {
        m_Texture.ChangeTexture(null);
        gameObject.SetActive(false);
        
        // Destroyed explicitly and nulled, so a second Hide skips them.
        if (m_RenderTexture)
        {
            Destroy(m_RenderTexture);
            m_RenderTexture = null;
        }

        if (m_Screenshot)
        {
            Destroy(m_Screenshot);
            m_Screenshot = null;
        }
    }

    public bool IsActive()
    {
        return gameObject.activeInHierarchy; 
    }
}
