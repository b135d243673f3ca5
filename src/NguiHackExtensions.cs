using System.Collections;
using UnityEngine;

/// <summary>
///     Be careful when using those extensions. They will not remove texture or atlas from memory before calling.
/// </summary>
public static class NguiHackExtensions
{
    /// <summary>
    ///     Be careful when using those extensions. It not removes previous texture or atlas from memory before change it.
    /// </summary>
    public static void ChangeTexture(this UITexture aUiTexture, Texture aTexture)
    {
        if (aUiTexture != null)
        {
            aUiTexture.mainTexture = aTexture;
        }
    }

    /// <summary>
    ///     Be careful when using those extensions. It not removes previous texture or atlas from memory before change it.
    ///     Sets a new atlas and sprite.
    ///     Caled as coroutine to avoid issue in Flash version.
    /// </summary>
    public static IEnumerator ChangeAtlasAndSprite(this UISprite aSprite, string aAtlasName, string aSpriteName)
    {
        if (aSprite == null)
        {
            // A null sprite ends the coroutine at once and nothing is changed.
            yield break;
        }

        // ChangeAtlas is called only when the name differs, so a sprite already on the requested
        // atlas keeps it.
        if (aAtlasName != aSprite.m_RdataAtlas.name)
        {
            aSprite.ChangeAtlas(aAtlasName);
        }

        // Set after any atlas change, so the name is applied to the new atlas.
        aSprite.spriteName = aSpriteName;
    }
}
