// Stand-in for 2D Toolkit (tk2d), which no registry serves: sprites, sprite animation and text
// meshes with blank art. A sprite is its scale and colour; a clip is its name and length.
using System;
using UnityEngine;

public class tk2dSprite : MonoBehaviour
{
	public Vector3 scale = new Vector3(1f, 1f, 1f);
	public Color color = new Color(1f, 1f, 1f, 1f);
}

public class tk2dTextMesh : MonoBehaviour
{
	public string text = string.Empty;
}

public class tk2dSpriteAnimationClip
{
	public string name;
	/// <summary>
	/// Seconds that a clip played once lasts.
	/// </summary>
	public float length;
	public bool loop;
}

public class tk2dSpriteAnimator : MonoBehaviour
{
	public tk2dSpriteAnimationClip[] clips;
	public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> AnimationCompleted;

	private bool _playing;
	private float _clipTime;

	public tk2dSpriteAnimationClip CurrentClip { get; private set; }

	/// <summary>
	/// Starts the named clip from its beginning, unless it is already playing.
	/// </summary>
	public void Play(string name)
	{
		if (_playing && CurrentClip.name == name)
		{
			return;
		}
		CurrentClip = Array.Find(clips, clip => clip.name == name);
		_clipTime = 0f;
		_playing = true;
	}

	private void LateUpdate()
	{
		if (_playing && !CurrentClip.loop)
		{
			_clipTime += Time.fixedDeltaTime;
			// Time is up on the step nearest the clip's length.
			if (_clipTime + Time.fixedDeltaTime / 2f >= CurrentClip.length)
			{
				_playing = false;
				if (AnimationCompleted != null)
				{
					AnimationCompleted(this, CurrentClip);
				}
			}
		}
	}
}
