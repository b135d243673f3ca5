/*
 * Writes a fill value to the "_Fill" shader float on the texture's material and on its draw call's
 * dynamic material when each exists. The value is cached so OnEnable can apply it again.
 */
using FrimaEngine;
using UnityEngine;

public class DynamicProgressBar : UnityBehaviour
{
    public UITexture m_UiTexture;
    private float m_LastValue;

    void Awake()
    {
    }

    private void OnEnable()
    {
        SetValue(m_LastValue);
    }

    public void SetValue(float value)
    {
        m_LastValue = value;
        if(m_UiTexture.material)
            m_UiTexture.material.SetFloat("_Fill", value);
        if(m_UiTexture.drawCall && m_UiTexture.drawCall.dynamicMaterial)
            m_UiTexture.drawCall.dynamicMaterial.SetFloat("_Fill", value);
    }
}
