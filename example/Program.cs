/*
 * Plays the engine's part for a text-driven run of the game. Run empties the static pad list,
 * attaches two pads, points Engine at BuildScene and loads scene 0, then runs one command per
 * input line. A leading number steps that many frames with the listed keys and pad controls held.
 * hover and select send focus messages, and click sends Interaction. After each frame, Print
 * writes "frame path look" for every text mesh, sprite or label whose look changed. A scene switch
 * at the end of a frame prints "frame scene n" and empties that cache, so the new scene prints in
 * full.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using InControl;
using UI;
using UnityEngine;

/// <summary>
/// The start: plays Unity's part. Builds the scenes that the scripts load by index, attaches two
/// gamepads, runs frames on typed commands and prints what is shown.
/// </summary>
public static class Program
{
	/// <summary>
	/// The last look printed for each component. A component is printed again only when its look
	/// string differs from this entry.
	/// </summary>
	private static readonly Dictionary<Component, string> _shown = new Dictionary<Component, string>();
	/// <summary>
	/// The objects that hold hover and selection now, so that the next hover or select command can
	/// send false to them before moving on.
	/// </summary>
	private static GameObject _hovered;
	private static GameObject _selected;

	public static void Main()
	{
		Run(Console.In, Console.Out);
	}

	/// <summary>
	/// Reads commands one a line until the input or the program ends.
	/// </summary>
	public static void Run(TextReader input, TextWriter output)
	{
		// Devices is static and outlives a run, so it is emptied first. The two pads then get
		// indices 0 and 1, which the pad0 and pad1 control words refer to.
		InputManager.Devices.Clear();
		InputManager.AttachDevice(new InputDevice());
		InputManager.AttachDevice(new InputDevice());
		_hovered = null;
		_selected = null;
		// Must be set before Begin, because Begin loads its scene through SceneBuilder at once.
		Engine.SceneBuilder = BuildScene;
		Engine.Begin(0);
		// Prints "0 scene 0" as the first line of every run.
		Loaded(output);

		string line;
		// QuitRequested is checked before each read. Once a script quits, the lines still waiting
		// are never read: "click Exit" followed by "5" runs no frames.
		while (!Application.QuitRequested && (line = input.ReadLine()) != null)
		{
			Execute(line.Trim(), output);
		}
	}

	private static void Execute(string line, TextWriter output)
	{
		// Runs of spaces give no empty words, so "10  D" holds D for 10 frames.
		string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		int frames;
		// Blank lines and lines that start with # do nothing and print nothing.
		if (words.Length == 0 || line.StartsWith("#"))
		{
			return;
		}
		else if (int.TryParse(words[0], out frames))
		{
			// Any integer first word counts as a frame count. A count of zero or less still sets
			// the held controls but steps no frame.
			RunFrames(frames, words, output);
		}
		else if (words[0] == "hover")
		{
			// "hover" with no name, or with a name that is not found, leaves the current object
			// and hovers nothing.
			_hovered = Move(_hovered, words, "OnHover");
		}
		else if (words[0] == "select")
		{
			_selected = Move(_selected, words, "OnSelect");
		}
		else if (words[0] == "click" && words.Length == 2 && Find(words[1]) != null)
		{
			// A click needs exactly one name that is found in the scene. Anything else falls
			// through to the unknown-command line below.
			Engine.Send(Find(words[1]), "Interaction");
		}
		else
		{
			output.WriteLine("unknown command: " + line);
		}

		// Checked after every command, so a quit that happens during RunFrames prints the frame it
		// stopped on.
		if (Application.QuitRequested)
		{
			output.WriteLine(Engine.Frame + " quit");
		}
	}

	/// <summary>
	/// Holds the listed keys and pad controls through N frames, printing after each.
	/// </summary>
	private static void RunFrames(int frames, string[] words, TextWriter output)
	{
		List<KeyCode> keys = new List<KeyCode>();
		foreach (InputDevice device in InputManager.Devices)
		{
			// Pads are cleared on every frame command, so a control is held only for the frames of
			// the command that names it. A bare "40" releases everything.
			device.DPadVector = new Vector2(0f, 0f);
			device.Action1.IsPressed = device.Action2.IsPressed = device.Action3.IsPressed = false;
		}
		for (int i = 1; i < words.Length; i++)
		{
			// The first unknown word ends the command before any frame runs and before Input.Hold,
			// so the keys held by the previous command stay as they were.
			if (!Hold(words[i], keys))
			{
				output.WriteLine("unknown control: " + words[i]);
				return;
			}
		}
		// Input.Hold only replaces the held set. Each Engine.Step turns it into downs and ups:
		// after "1 D" and then "1", GetKeyDown(D) is true on the first frame and GetKeyUp(D) on
		// the second.
		Input.Hold(keys);

		for (int i = 0; i < frames && !Application.QuitRequested; i++)
		{
			// Order matters: the frame runs, its looks are printed, and only then does a requested
			// scene replace the current one. "click Play" followed by "1" therefore ends with "1
			// scene 1".
			Engine.Step();
			Print(output);
			if (Engine.EndFrame())
			{
				Loaded(output);
			}
		}
	}

	/// <summary>
	/// A key by its KeyCode name, or padK.NAME for a control of pad K.
	/// </summary>
	private static bool Hold(string control, List<KeyCode> keys)
	{
		// Enum.TryParse is case-sensitive here and also takes digits, so "3" holds the key whose
		// enum value is 3.
		string[] parts = control.Split('.');
		KeyCode key;
		int pad;
		if (parts.Length == 1 && Enum.TryParse(parts[0], out key))
		{
			keys.Add(key);
			return true;
		}
		// For "pad1.Action1", parts[0].Substring(3) is "1". With two pads attached, only pad0 and
		// pad1 pass. "pad" alone fails because the empty string does not parse.
		if (parts.Length != 2 || !parts[0].StartsWith("pad") || !int.TryParse(parts[0].Substring(3), out pad) ||
			pad < 0 || pad >= InputManager.Devices.Count)
		{
			return false;
		}
		InputDevice device = InputManager.Devices[pad];
		// Left and Right overwrite DPadVector, so the last of them on a line wins. Any other
		// control name returns false.
		switch (parts[1])
		{
			case "Action1": device.Action1.IsPressed = true; return true;
			case "Action2": device.Action2.IsPressed = true; return true;
			case "Action3": device.Action3.IsPressed = true; return true;
			case "Left": device.DPadVector = new Vector2(-1f, 0f); return true;
			case "Right": device.DPadVector = new Vector2(1f, 0f); return true;
		}
		return false;
	}

	/// <summary>
	/// What NGUI's camera does when the pointer or focus moves: false to the object it leaves,
	/// true to the one it reaches.
	/// </summary>
	private static GameObject Move(GameObject current, string[] words, string message)
	{
		// The object being left gets false before the new one gets true. Naming the same object
		// again sends it false and then true.
		if (current != null)
		{
			Engine.Send(current, message, false);
		}
		GameObject next = words.Length > 1 ? Find(words[1]) : null;
		if (next != null)
		{
			Engine.Send(next, message, true);
		}
		return next;
	}

	private static GameObject Find(string name)
	{
		// Names such as Sprite repeat, so the first match in parent-before-children order wins.
		return Engine.Objects().Find(gameObject => gameObject.name == name);
	}

	private static void Loaded(TextWriter output)
	{
		// Emptied on every load, so each object of the new scene prints on the next frame even if
		// its look matches one printed before.
		_shown.Clear();
		output.WriteLine(Engine.Frame + " scene " + Engine.Scene);
	}

	/// <summary>
	/// One line for each shown thing whose look changed since it was last printed.
	/// </summary>
	private static void Print(TextWriter output)
	{
		// Objects() lists parents before children, which keeps the order of lines within a frame
		// stable.
		foreach (GameObject gameObject in Engine.Objects())
		{
			// An object with more than one of these components prints one line for each.
			foreach (Component component in new Component[] { gameObject.GetComponent<tk2dTextMesh>(), gameObject.GetComponent<tk2dSprite>(), gameObject.GetComponent<UILabel>() })
			{
				string look;
				if (component == null || (_shown.TryGetValue(component, out look) && look == Look(component)))
				{
					continue;
				}
				_shown[component] = Look(component);
				string path = gameObject.name;
				// Prefixes each ancestor's name, giving paths such as Level/Player1/Sprite, which
				// the tests match on.
				for (Transform parent = gameObject.transform.parent; parent != null; parent = parent.parent)
				{
					path = parent.name + "/" + path;
				}
				output.WriteLine(Engine.Frame + " " + path + " " + _shown[component]);
			}
		}
	}

	private static string Look(Component component)
	{
		if (component is tk2dTextMesh textMesh)
		{
			return "text=\"" + textMesh.text + "\"";
		}
		if (component is UILabel label)
		{
			return "color=" + Channels(label.color);
		}
		// Only the three kinds passed by Print reach this method, so anything that is not a text
		// mesh or a label is a sprite.
		tk2dSprite sprite = (tk2dSprite)component;
		Vector3 position = sprite.transform.position;
		tk2dSpriteAnimator animator = sprite.GetComponent<tk2dSpriteAnimator>();
		// Coordinates are rounded to whole units and scale is reduced to the sign of x. A sprite
		// with no animator prints no clip field; one that has played nothing prints "clip="
		// followed by nothing.
		return string.Format(CultureInfo.InvariantCulture, "x={0} y={1} scale={2} color={3}", Math.Round(position.x),
			Math.Round(position.y), sprite.scale.x < 0 ? -1 : 1, Channels(sprite.color)) +
			(animator == null ? "" : " clip=" + animator.CurrentClip?.name);
	}

	private static string Channels(Color color)
	{
		// Invariant culture fixes the decimal point: (1, 0.8, 0, 1) prints as 1.00,0.80,0.00,1.00
		// whatever the machine's locale.
		return string.Format(CultureInfo.InvariantCulture, "{0:0.00},{1:0.00},{2:0.00},{3:0.00}", color.r, color.g, color.b, color.a);
	}

	/// <summary>
	/// Scene 0 is the menu, 1 the lobby, 2 the level, built from the names, components and public
	/// fields that the scripts look up. Art is blank.
	/// </summary>
	private static List<GameObject> BuildScene(int scene)
	{
		if (scene == 0)
		{
			GameObject play = Button("Play");
			play.AddComponent<PlayButton>();
			GameObject exit = Button("Exit");
			exit.AddComponent<ExitButton>();
			return new List<GameObject> { play, exit };
		}
		if (scene == 1)
		{
			GameObject lobby = new GameObject("Lobby");
			lobby.AddComponent<PlayerListener>();
			Child(lobby, "Player1Selector").AddComponent<PlayerSelector>();
			Child(lobby, "Player2Selector").AddComponent<PlayerSelector>();
			return new List<GameObject> { lobby };
		}

		// Every index other than 0 and 1 builds the level.
		GameObject level = new GameObject("Level");
		Level script = level.AddComponent<Level>();
		// The bullet prefab is not in the scene; the pool's copies are.
		GameObject bullet = new GameObject("Bullet");
		// The prefab is not among the returned roots, so the engine neither steps nor prints it.
		// Copy carries its -1000 position over to the pool's copies.
		bullet.AddComponent<BulletController>();
		GameObject bulletSprite = Child(bullet, "Sprite");
		bulletSprite.AddComponent<tk2dSprite>();
		bulletSprite.AddComponent<Collider2D>().size = new Vector2(20f, 10f);
		bullet.transform.position = new Vector3(-1000f, 0f, 0f);
		level.AddComponent<BulletPool>().bulletPrefab = bullet.transform;

		// Both players are children of Level, so their paths begin with Level/. Player1 faces -1
		// at x = -600, and Player2 faces 1 at x = 600.
		script.p1 = Player(level, "Player1", -600f, -1f);
		script.p2 = Player(level, "Player2", 600f, 1f);
		script.p2.GetComponent<PlayerActions>().isReplay = true;
		// These four are roots of their own, which is why their printed paths are plain names such
		// as RoundText.
		script.p1ScoreObj = new GameObject("P1Score");
		script.p2ScoreObj = new GameObject("P2Score");
		script.roundStartTextObj = new GameObject("RoundText");
		script.screenDimmer = new GameObject("ScreenDimmer");
		script.p1ScoreObj.AddComponent<tk2dTextMesh>();
		script.p2ScoreObj.AddComponent<tk2dTextMesh>();
		script.roundStartTextObj.AddComponent<tk2dTextMesh>();
		// The dimmer starts opaque black. The tests see it reach 0,0,0,0 at frame 156.
		script.screenDimmer.AddComponent<tk2dSprite>().color = new Color(0f, 0f, 0f, 1f);
		return new List<GameObject> { level, script.p1ScoreObj, script.p2ScoreObj, script.roundStartTextObj, script.screenDimmer };
	}

	private static GameObject Button(string name)
	{
		GameObject button = new GameObject(name);
		button.AddComponent<UILabel>().color = new Color(1f, 1f, 1f, 1f);
		UIButton uiButton = button.AddComponent<UIButton>();
		uiButton.defaultColor = new Color(1f, 1f, 1f, 1f);
		// The colour the flashing test sees at frames 25 and 75 while the button is hovered.
		uiButton.hover = new Color(1f, 0.8f, 0f, 1f);
		button.AddComponent<FlashingButton>();
		return button;
	}

	private static GameObject Player(GameObject level, string name, float x, float facing)
	{
		GameObject player = Child(level, name);
		PlayerActions actions = player.AddComponent<PlayerActions>();
		actions.startPosition = new Vector3(x, -200f, 0f);
		actions.playerSprite = Child(player, "Sprite");
		actions.playerSprite.AddComponent<tk2dSprite>().scale = new Vector3(facing, 1f, 1f);
		// At 0.02 s a frame, a 0.10 s clip ends after 5 steps and a 0.50 s clip after 25. The
		// animator never times looping clips, so their zero length goes unused.
		actions.playerSprite.AddComponent<tk2dSpriteAnimator>().clips = new tk2dSpriteAnimationClip[]
		{
			Clip("Stand", 0f, true), Clip("Walk", 0f, true), Clip("Jump", 0f, true), Clip("Attack", 0.10f, false),
			Clip("Jump Attack", 0.10f, false), Clip("Shoot", 0.50f, false), Clip("Death", 0.50f, false)
		};
		GameObject hitbox = Child(player, "Hitbox");
		hitbox.AddComponent<Collider2D>().size = new Vector2(60f, 120f);
		hitbox.AddComponent<PlayerCollision>();
		return player;
	}

	private static tk2dSpriteAnimationClip Clip(string name, float length, bool loop)
	{
		return new tk2dSpriteAnimationClip { name = name, length = length, loop = loop };
	}

	/// <summary>
	/// Every child is attached while all objects are still at the origin. Because parent keeps the
	/// world position, the child's offset is zero and it moves with its parent.
	/// </summary>
	private static GameObject Child(GameObject parent, string name)
	{
		GameObject child = new GameObject(name);
		child.transform.parent = parent.transform;
		return child;
	}
}
