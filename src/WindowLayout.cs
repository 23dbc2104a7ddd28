using System;
using System.Collections.Generic;
using UnityEngine;

public class WindowLayout : MonoBehaviour
{
	[Serializable]
	public class GuiAsset
	{
		public string name = string.Empty;

		public List<Transform> list = new List<Transform>();
	}

	public enum Extrude
	{
		None = 0,
		Vertical = 1,
		Horizontal = 2,
		Both = 3
	};

	public WindowLayout.Extrude extrude;

	public bool moveClose;

	public bool closeAsHide;

	[SerializeField]
	private float m_x;

	[SerializeField]
	private float m_y;

	[SerializeField]
	private int m_width;

	[SerializeField]
	private int m_height;

	[SerializeField]
	private int m_property;

	[SerializeField]
	private bool m_hideScene;

	public DockType dock = DockType.Center;

	public WindowType type = WindowType.Normal;

	[SerializeField]
	private float m_ratio = 1f;

	[SerializeField]
	private float m_vertical = 1f;

	[SerializeField]
	private float m_horizontal = 1f;

	[SerializeField]
	private int m_extrude = 1;

	[SerializeField]
	private List<WindowLayout.GuiAsset> m_font = new List<WindowLayout.GuiAsset>();

	[SerializeField]
	private List<WindowLayout.GuiAsset> m_atlas = new List<WindowLayout.GuiAsset>();

	public int extrudeType
	{
		get
		{
			return this.m_extrude;
		}
	}

	public bool hideScene
	{
		get
		{
			return this.m_hideScene;
		}
	}

	public int property
	{
		get
		{
			return this.m_property;
		}
	}

	public float x
	{
		get
		{
			return this.m_x;
		}
		set
		{
			this.m_x = value;
		}
	}

	public float y
	{
		get
		{
			return this.m_y;
		}
		set
		{
			this.m_y = value;
		}
	}

	public int width
	{
		get
		{
			return this.m_width;
		}
	}

	public int height
	{
		get
		{
			return this.m_height;
		}
	}

	public float ratio
	{
		get
		{
			return this.m_ratio;
		}
	}

	public float vertical
	{
		get
		{
			return this.m_vertical;
		}
	}

	public float horizontal
	{
		get
		{
			return this.m_horizontal;
		}
	}

	public List<WindowLayout.GuiAsset> font
	{
		get
		{
			return this.m_font;
		}
	}

	public List<WindowLayout.GuiAsset> atlas
	{
		get
		{
			return this.m_atlas;
		}
	}

	private WindowLayout.GuiAsset FindAtlas(string name)
	{
		WindowLayout.GuiAsset result = null;
		List<WindowLayout.GuiAsset>.Enumerator enumerator = this.m_atlas.GetEnumerator();
		while (enumerator.MoveNext())
		{
			WindowLayout.GuiAsset current = enumerator.Current;
			if (current.name == name)
			{
				result = current;
				break;
			}
		}
		return result;
	}

	private WindowLayout.GuiAsset FindFont(string name)
	{
		WindowLayout.GuiAsset result = null;
		List<WindowLayout.GuiAsset>.Enumerator enumerator = this.m_font.GetEnumerator();
		while (enumerator.MoveNext())
		{
			WindowLayout.GuiAsset current = enumerator.Current;
			if (current.name == name)
			{
				result = current;
				break;
			}
		}
		return result;
	}

	private static WindowLayout.GuiAsset FindOwner(List<WindowLayout.GuiAsset> groups, Transform node)
	{
		WindowLayout.GuiAsset result = null;
		List<WindowLayout.GuiAsset>.Enumerator enumerator = groups.GetEnumerator();
		while (enumerator.MoveNext())
		{
			WindowLayout.GuiAsset current = enumerator.Current;
			if (current.list.Contains(node))
			{
				result = current;
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Rebuilds the font and atlas groups on each call. Stops before writing any
	/// layout values if WindowBackground or its BoxCollider is missing.
	/// </summary>
	public void Export()
	{
		// Sprites and labels detached by an earlier export are named by the group they were in.
		List<WindowLayout.GuiAsset> oldFont = new List<WindowLayout.GuiAsset>(this.m_font);
		List<WindowLayout.GuiAsset> oldAtlas = new List<WindowLayout.GuiAsset>(this.m_atlas);
		this.m_font.Clear();
		this.m_atlas.Clear();
		Transform background = base.transform.FindChild("WindowBackground");
		if (background == null)
		{
			Logger.Error("Can't find WindowBackground node\n");
			return;
		}
		BoxCollider boxCollider = background.gameObject.GetComponent<BoxCollider>();
		if (boxCollider == null)
		{
			Logger.Error("Can't find BoxCollide in WindowBackground node\n");
			return;
		}
		// The enum values are not the stored bits: Vertical sets bit 1 and Horizontal sets bit 4.
		// Each export stores only the bits of the current choice.
		if (this.extrude == WindowLayout.Extrude.None)
		{
			this.m_extrude = 0;
		}
		else if (this.extrude == WindowLayout.Extrude.Vertical)
		{
			this.m_extrude = 1;
		}
		else if (this.extrude == WindowLayout.Extrude.Horizontal)
		{
			this.m_extrude = 4;
		}
		else if (this.extrude == WindowLayout.Extrude.Both)
		{
			this.m_extrude = 1 | 4;
		}
		// Both property flags are set afresh on each export, so unticking one clears its bit.
		this.m_property &= ~3;
		if (this.moveClose)
		{
			this.m_property |= 1;
		}
		if (this.closeAsHide)
		{
			this.m_property |= 2;
		}
		// Position is stored as a fraction of the screen, e.g. x 480 on a 960-wide screen gives
		// 0.5.
		this.m_x = base.transform.position.x / Screen.width;
		this.m_y = base.transform.position.y / Screen.height;
		// Size comes from the collider and is truncated to whole units, so 300.9 becomes 300.
		this.m_width = (int)boxCollider.size.x;
		this.m_height = (int)boxCollider.size.y;
		this.m_vertical = (float)this.m_height / Screen.height;
		this.m_horizontal = (float)this.m_width / Screen.width;
		// A collider height under 1 gives m_height 0, which makes the ratio infinite or NaN.
		this.m_ratio = (float)this.m_width / this.m_height;
		// Passing true also collects sprites under inactive children.
		UISprite[] sprites = base.gameObject.GetComponentsInChildren<UISprite>(true);
		for (int i = 0; i < sprites.Length; i++)
		{
			UISprite sprite = sprites[i];
			UIAtlas atlas = sprite.atlas;
			// A sprite with no atlas that was in no earlier group fails here, as its name is read
			// without a null check.
			string atlasName = (atlas != null) ? atlas.name : WindowLayout.FindOwner(oldAtlas, sprite.transform).name;
			WindowLayout.GuiAsset guiAsset = this.FindAtlas(atlasName);
			if (guiAsset != null)
			{
				guiAsset.list.Add(sprite.transform);
			}
			else
			{
				guiAsset = new WindowLayout.GuiAsset();
				guiAsset.name = atlasName;
				guiAsset.list.Add(sprite.transform);
				this.m_atlas.Add(guiAsset);
			}
			// The atlas is detached after grouping; a second export finds its group again above.
			sprite.atlas = null;
		}
		UILabel[] labels = base.gameObject.GetComponentsInChildren<UILabel>(true);
		for (int j = 0; j < labels.Length; j++)
		{
			UILabel label = labels[j];
			UIFont font = label.font;
			string fontName = (font != null) ? font.name : WindowLayout.FindOwner(oldFont, label.transform).name;
			WindowLayout.GuiAsset guiAsset = this.FindFont(fontName);
			if (guiAsset != null)
			{
				guiAsset.list.Add(label.transform);
			}
			else
			{
				guiAsset = new WindowLayout.GuiAsset();
				guiAsset.name = fontName;
				guiAsset.list.Add(label.transform);
				this.m_font.Add(guiAsset);
			}
			// The font is detached and found again the same way as the atlas above, and a label with
			// no font and no earlier group fails at its name.
			label.font = null;
		}
	}
}
