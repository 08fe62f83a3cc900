// Stand-in for InControl, which no registry serves: gamepads attached by the start program, whose
// held controls InputManager.Update turns into this frame's presses and releases.
using System.Collections.Generic;
using UnityEngine;

namespace InControl
{
	public static class InputManager
	{
		/// <summary>
		/// The attached devices, in the order they were attached, across scenes.
		/// </summary>
		public static readonly List<InputDevice> Devices = new List<InputDevice>();

		public static void Setup()
		{
			// The attached devices stay as they are, so their indices do not change.
		}

		public static void AttachDevice(InputDevice device)
		{
			Devices.Add(device);
		}

		public static void Update()
		{
			foreach (InputDevice device in Devices)
			{
				device.Action1.Update();
				device.Action2.Update();
				device.Action3.Update();
			}
		}
	}

	public class InputDevice
	{
		public Vector2 DPadVector;
		public Vector2 LeftStickVector;
		public readonly InputControl Action1 = new InputControl();
		public readonly InputControl Action2 = new InputControl();
		public readonly InputControl Action3 = new InputControl();
	}

	public class InputControl
	{
		private bool _wasHeld;

		public bool IsPressed { get; set; }
		public bool WasPressed { get; private set; }
		public bool WasReleased { get; private set; }

		internal void Update()
		{
			WasPressed = IsPressed && !_wasHeld;
			WasReleased = !IsPressed && _wasHeld;
			_wasHeld = IsPressed;
		}
	}
}
