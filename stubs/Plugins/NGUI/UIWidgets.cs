// Stand-in for the NGUI 2 toolkit's widgets: UIWidget, UILabel, UISprite, UITexture and UIFont.
// Nothing is drawn. Widgets keep their state; a widget's transform scale is its size in pixels,
// as the scripts assume. A label measures its text with a plain font model: one line is one font
// unit high (the label's y scale in pixels), a character is half a unit wide, a wide (CJK)
// character a whole unit.
using System.Text;
using UnityEngine;

public abstract class UIWidget : MonoBehaviour
{
	public enum Pivot
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight,
	}

	[SerializeField] Color mColor = Color.white;
	[SerializeField] Pivot mPivot = Pivot.Center;
	[SerializeField] int mDepth = 0;
	[SerializeField] Texture mTexture;

	public Color color
	{
		get { return mColor; }
		set { mColor = value; }
	}

	public Pivot pivot
	{
		get { return mPivot; }
		set { mPivot = value; }
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	public Transform cachedTransform
	{
		get { return transform; }
	}

	public virtual Texture mainTexture
	{
		set { mTexture = value; }
	}

	/// <summary>
	/// Size in units of the transform's scale: scale * relativeSize is the size in pixels.
	/// Sprites and textures are one unit; labels measure their text.
	/// </summary>
	public virtual Vector2 relativeSize
	{
		get { return Vector2.one; }
	}
}

public class UILabel : UIWidget
{
	public enum Effect
	{
		None,
		Shadow,
		Outline,
	}

	[SerializeField] UIFont mFont;
	[SerializeField] string mText = "";
	[SerializeField] int mMaxLineWidth = 0;
	[SerializeField] int mMaxLineHeight = 0;
	[SerializeField] int mMaxLineCount = 0;
	[SerializeField] Effect mEffectStyle = Effect.None;
	[SerializeField] Color mEffectColor = Color.black;
	[SerializeField] Vector2 mEffectDistance = Vector2.one;

	public UIFont font
	{
		get { return mFont; }
		set { mFont = value; }
	}

	/// <summary>
	/// Never null: null is stored as the empty string.
	/// </summary>
	public string text
	{
		get { return mText; }
		set { mText = value ?? ""; }
	}

	/// <summary>
	/// Maximum width of a line in pixels; longer lines wrap. 0 means no limit.
	/// </summary>
	public int lineWidth
	{
		get { return mMaxLineWidth; }
		set { mMaxLineWidth = value; }
	}

	/// <summary>
	/// Maximum height of the text in pixels; lines below it are cut. 0 means no limit.
	/// </summary>
	public int lineHeight
	{
		set { mMaxLineHeight = value; }
	}

	/// <summary>
	/// Maximum number of lines; the text after the last one is cut. 0 means no limit.
	/// </summary>
	public int maxLineCount
	{
		get { return mMaxLineCount; }
		set { mMaxLineCount = value; }
	}

	public Effect effectStyle
	{
		get { return mEffectStyle; }
		set { mEffectStyle = value; }
	}

	public Color effectColor
	{
		get { return mEffectColor; }
		set { mEffectColor = value; }
	}

	public Vector2 effectDistance
	{
		get { return mEffectDistance; }
		set { mEffectDistance = value; }
	}

	/// <summary>
	/// The text as printed: wrapped at lineWidth (a space at a break becomes the line break, a word
	/// longer than a line is broken) and cut after the last line allowed by maxLineCount and
	/// lineHeight.
	/// </summary>
	public string processedText
	{
		get
		{
			Vector3 scale = transform.localScale;
			float maxWidth = (mMaxLineWidth > 0 && scale.x > 0f) ? mMaxLineWidth / scale.x : 0f;
			int maxLines = mMaxLineCount;

			if (mMaxLineHeight > 0 && scale.y > 0f)
			{
				int byHeight = Mathf.Max(1, Mathf.FloorToInt(mMaxLineHeight / scale.y));
				if (maxLines <= 0 || byHeight < maxLines)
					maxLines = byHeight;
			}
			return Wrap(mText, maxWidth, maxLines);
		}
	}

	/// <summary>
	/// Printed size of processedText in font units: the widest line by the number of lines.
	/// </summary>
	public override Vector2 relativeSize
	{
		get
		{
			string printed = processedText;
			if (printed.Length == 0)
				return Vector2.zero;

			float width = 0f;
			float x = 0f;
			int lines = 1;

			foreach (char c in printed)
			{
				if (c == '\n')
				{
					++lines;
					x = 0f;
					continue;
				}
				x += Advance(c);
				if (x > width)
					width = x;
			}
			return new Vector2(width, lines);
		}
	}

	static float Advance(char c)
	{
		return c >= '\u1100' ? 1f : 0.5f;
	}

	static string Wrap(string text, float maxWidth, int maxLines)
	{
		StringBuilder sb = new StringBuilder(text.Length);
		int lines = 1;
		float x = 0f;
		int lastSpace = -1;

		foreach (char c in text)
		{
			if (c == '\n')
			{
				if (maxLines > 0 && lines >= maxLines)
					break;
				sb.Append(c);
				++lines;
				x = 0f;
				lastSpace = -1;
				continue;
			}

			float w = Advance(c);

			if (maxWidth > 0f && x > 0f && x + w > maxWidth)
			{
				if (maxLines > 0 && lines >= maxLines)
					break;
				++lines;

				if (c == ' ')
				{
					// The space at the break becomes the line break.
					sb.Append('\n');
					x = 0f;
					lastSpace = -1;
					continue;
				}

				if (lastSpace >= 0)
				{
					// The last space on the line becomes the line break; the word after it moves down.
					sb[lastSpace] = '\n';
					x = 0f;
					for (int i = lastSpace + 1; i < sb.Length; ++i)
						x += Advance(sb[i]);
					lastSpace = -1;
				}
				else
				{
					sb.Append('\n');
					x = 0f;
				}

				if (x > 0f && x + w > maxWidth)
				{
					// The word moved down is itself wider than a line: it is broken here.
					if (maxLines > 0 && lines >= maxLines)
						break;
					++lines;
					sb.Append('\n');
					x = 0f;
				}
			}

			sb.Append(c);
			if (c == ' ')
				lastSpace = sb.Length - 1;
			x += w;
		}
		return sb.ToString();
	}
}

public class UISprite : UIWidget
{
	[SerializeField] string mSpriteName = "";

	public string spriteName
	{
		set { mSpriteName = value ?? ""; }
	}

	public void SetSprite(string spriteName)
	{
		this.spriteName = spriteName;
	}

	/// <summary>
	/// Border of a sliced sprite in pixels (left, bottom, right, top). There is no atlas, so no
	/// sprite has borders.
	/// </summary>
	public Vector4 border
	{
		get { return Vector4.zero; }
	}

	/// <summary>
	/// The sprite's rectangle in its texture's UV space. There is no atlas, so a sprite covers
	/// its whole texture.
	/// </summary>
	public Rect outerUV
	{
		get { return new Rect(0f, 0f, 1f, 1f); }
	}
}

public class UITexture : UIWidget
{
}

public class UIFont : MonoBehaviour
{
	[SerializeField] Font mDynamicFont;
	[SerializeField] int mDynamicFontSize = 16;

	public Font dynamicFont
	{
		get { return mDynamicFont; }
	}

	/// <summary>
	/// Asks the dynamic font to put these characters in its texture.
	/// </summary>
	public void Request(string text)
	{
		if (mDynamicFont != null && !string.IsNullOrEmpty(text))
			mDynamicFont.RequestCharactersInTexture(text, mDynamicFontSize);
	}
}
