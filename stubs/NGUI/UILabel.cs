// Stand-in for NGUI's UILabel: a widget that keeps its text, font size and outline or shadow effect;
// characters are laid out in a fixed-width grid so their bounds can be asked for.
using UnityEngine;

public class UILabel : UIWidget
{
	public enum Effect
	{
		None,
		Shadow,
		Outline,
		Outline8
	}

	[SerializeField] private string m_Text = string.Empty;
	public int fontSize = 16;
	public bool supportEncoding = true;
	public Effect effectStyle = Effect.None;
	public Color effectColor = Color.black;
	public Vector2 effectDistance = Vector2.one;

	public string text
	{
		get { return m_Text; }
		set { m_Text = value ?? string.Empty; }
	}

	// Finds the local bounds of the character at aIndex of the text. Each printed character is half
	// the font size wide and one font size high, lines start at the widget's top-left corner and wrap
	// at its width; encoding tags ([b], [ff0000], [-]...) take no room when supportEncoding is on.
	public void GetCharLocalBoundsAtIndex(int aIndex, out Vector2 aLowerLeft, out Vector2 aUpperRight)
	{
		float advance = fontSize * 0.5f;
		float left = -m_Width * 0.5f;
		float x = left;
		float top = m_Height * 0.5f;
		for (int i = 0; i < aIndex && i < m_Text.Length; ++i)
		{
			char c = m_Text[i];
			if (c == '\n')
			{
				x = left;
				top -= fontSize;
				continue;
			}
			if (supportEncoding && c == '[')
			{
				int end = m_Text.IndexOf(']', i);
				if (end > i)
				{
					i = end;
					continue;
				}
			}
			if (x + advance > left + m_Width)
			{
				x = left;
				top -= fontSize;
			}
			x += advance;
		}
		aLowerLeft = new Vector2(x, top - fontSize);
		aUpperRight = new Vector2(x + advance, top);
	}
}
