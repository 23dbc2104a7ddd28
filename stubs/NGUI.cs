// Stand-in for NGUI 2: only the members that the scripts in src/ and the tests call. Nothing is drawn.
using UnityEngine;

public class UIFont : MonoBehaviour
{
}

public class UIAtlas : MonoBehaviour
{
}

public class UILabel : MonoBehaviour
{
	public string text = string.Empty;
	public UIFont font;
}

public class UISprite : MonoBehaviour
{
	public UIAtlas atlas;
}

public class UISlider : MonoBehaviour
{
	public float sliderValue;
}

public class UIRoot : MonoBehaviour
{
	public enum Scaling
	{
		PixelPerfect,
	}

	public Scaling scalingStyle = Scaling.PixelPerfect;
	public int minimumHeight = 320;
	public int maximumHeight = 1536;
	public int manualHeight = 720;
}

public class UICamera : MonoBehaviour
{
	public int eventReceiverMask = -1;
	public bool allowMultiTouch = true;
}

public class UIButton : MonoBehaviour
{
}

/// <summary>Hands a click on to onClick from OnClick, the message that NGUI sends.</summary>
public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);

	public VoidDelegate onClick;

	void OnClick()
	{
		if (onClick != null)
			onClick(gameObject);
	}
}

public static class NGUITools
{
	/// <summary>A new child object of parent holding a new T.</summary>
	public static T AddChild<T>(GameObject parent) where T : Component, new()
	{
		GameObject go = new GameObject(typeof(T).Name);
		go.transform.parent = parent.transform;
		return go.AddComponent<T>();
	}
}
