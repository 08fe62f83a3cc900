// Stand-in for NGUI, which no registry serves: a label's colour, a button's two colours and a
// colour tween on the label.
using UnityEngine;

public class UILabel : MonoBehaviour
{
	public Color color = new Color(1f, 1f, 1f, 1f);
}

public class UIButton : MonoBehaviour
{
	public Color defaultColor;
	public Color hover;
}

public class TweenColor : MonoBehaviour
{
	private UILabel _label;
	private Color _from;
	private Color _to;
	private float _duration;
	private float _elapsed;

	/// <summary>
	/// Moves the object's label colour to the target over the duration.
	/// </summary>
	public static TweenColor Begin(GameObject go, float duration, Color color)
	{
		TweenColor tween = go.GetComponent<TweenColor>() ?? go.AddComponent<TweenColor>();
		tween._label = go.GetComponent<UILabel>();
		tween._from = tween._label.color;
		tween._to = color;
		tween._duration = duration;
		tween._elapsed = 0f;
		tween.enabled = true;
		return tween;
	}

	private void LateUpdate()
	{
		_elapsed += Time.fixedDeltaTime;
		// Ends exactly on the target, on the step nearest the duration.
		if (_elapsed + Time.fixedDeltaTime / 2f >= _duration)
		{
			_label.color = _to;
			enabled = false;
			return;
		}
		float t = _elapsed / _duration;
		_label.color = new Color(_from.r + (_to.r - _from.r) * t, _from.g + (_to.g - _from.g) * t,
			_from.b + (_to.b - _from.b) * t, _from.a + (_to.a - _from.a) * t);
	}
}
