// Stand-in for the Daikon Forge GUI library: the controls, tweens and event arguments the scripts use.
using UnityEngine;

public class dfControl : MonoBehaviour
{
	private bool isVisible = true;
	private bool isEnabled = true;
	private float opacity = 1f;
	private Vector2 position;
	private Vector2 size;
	private RectOffset padding = new RectOffset();
	private Color color = new Color(1f, 1f, 1f, 1f);

	public bool IsVisible
	{
		get { return isVisible; }
		set { isVisible = value; }
	}

	public bool IsEnabled
	{
		get { return isEnabled; }
		set { isEnabled = value; }
	}

	// Kept between 0 and 1, so fade loops that step past either end still stop.
	public float Opacity
	{
		get { return opacity; }
		set { opacity = Mathf.Clamp(value, 0f, 1f); }
	}

	// Relative to the parent control.
	public Vector2 Position
	{
		get { return position; }
		set { position = value; }
	}

	public Vector2 Size
	{
		get { return size; }
		set { size = value; }
	}

	public float Width
	{
		get { return size.x; }
		set { size = new Vector2(value, size.y); }
	}

	// Never null, so Padding.left can be set directly.
	public RectOffset Padding
	{
		get { return padding; }
		set { padding = value ?? new RectOffset(); }
	}

	public Color Color
	{
		get { return color; }
		set { color = value; }
	}

	public void Enable()
	{
		isEnabled = true;
	}

	public void Disable()
	{
		isEnabled = false;
	}
}

public class dfSprite : dfControl
{
	private float fillAmount = 1f;

	public float FillAmount
	{
		get { return fillAmount; }
		set { fillAmount = Mathf.Clamp(value, 0f, 1f); }
	}
}

public class dfWebSprite : dfSprite
{
	public Texture2D Texture;
}

public class dfLabel : dfControl
{
	public string Text = "";
}

public class dfButton : dfControl
{
	public string Text = "";
}

public class dfProgressBar : dfControl
{
	private float value;

	public float Value
	{
		get { return value; }
		set { this.value = Mathf.Clamp(value, 0f, 1f); }
	}
}

// Scrolling the coverflow to an item sets selectedIndex.
public class dfCoverflow : dfControl
{
	public int selectedIndex;
}

// Keeps this object at the position of the attached object.
public class dfFollowObject : MonoBehaviour
{
	public GameObject attach;

	public void SetObject()
	{
		Follow();
	}

	void LateUpdate()
	{
		Follow();
	}

	private void Follow()
	{
		if (attach != null)
			transform.position = attach.transform.position;
	}
}

public class dfFontBase : MonoBehaviour
{
}

public delegate void TweenNotification(object sender);

// Plays over Length seconds of frame time, then raises TweenCompleted. Nothing reads the value in
// between, so none is animated.
public abstract class dfTweenComponent<T> : MonoBehaviour
{
	public T StartValue;
	public T EndValue;
	public float Length = 1f;

	public event TweenNotification TweenCompleted;

	private bool isPlaying;
	private float elapsed;

	public void Play()
	{
		elapsed = 0f;
		isPlaying = true;
	}

	// Protected, not private, so the engine finds it on the derived tweens.
	protected void Update()
	{
		if (!isPlaying)
			return;

		elapsed += Time.deltaTime;
		if (elapsed >= Length)
		{
			isPlaying = false;
			if (TweenCompleted != null)
				TweenCompleted(this);
		}
	}
}

public class dfTweenFloat : dfTweenComponent<float>
{
}

public class dfTweenVector2 : dfTweenComponent<Vector2>
{
}

public class dfControlEventArgs
{
	public dfControl Source;

	private bool used;

	public dfControlEventArgs(dfControl source)
	{
		Source = source;
	}

	public bool Used
	{
		get { return used; }
	}

	public void Use()
	{
		used = true;
	}
}

public class dfMouseEventArgs : dfControlEventArgs
{
	public Vector2 Position;
	public Vector2 MoveDelta;

	public dfMouseEventArgs(dfControl source) : base(source)
	{
	}
}

public class dfTouchEventArgs : dfMouseEventArgs
{
	public dfTouchEventArgs(dfControl source) : base(source)
	{
	}
}

public class dfDragEventArgs : dfControlEventArgs
{
	public dfDragEventArgs(dfControl source) : base(source)
	{
	}
}
