/*
 * Handles player sign-up on the lobby screen. Each frame it scans every InControl device:
 * releasing Action1 takes the first free player slot and releasing Action2 frees the slot that
 * device holds. When both slots are filled it loads scene 2 once.
 */
using InControl;
using UnityEngine;

namespace UI
{
	public class PlayerListener : MonoBehaviour
	{
		protected PlayerSelector player1;
		protected PlayerSelector player2;
		
		protected InputDevice device1;
		protected InputDevice device2;
		
		private bool done;
		
		// Use this for initialization
		private void Start()
		{
			InputManager.Setup();
			
			player1 = transform.FindChild("Player1Selector").GetComponent<PlayerSelector>();
			player2 = transform.FindChild("Player2Selector").GetComponent<PlayerSelector>();
			
			done = false;
		}
		
		// Update is called once per frame
		private void Update()
		{
			InputManager.Update();
			if (!done)
			{
				for (int lcv = 0; lcv < InputManager.Devices.Count; lcv++)
				{
					InputDevice device = InputManager.Devices[lcv];
					
					// Player registration
					if (device.Action1.WasReleased)
					{
						// The Equals checks stop one device from taking both slots; a release with
						// both slots full does nothing.
						if (device1 == null && !device.Equals(device2))
						{
							device1 = device;
							player1.Register(1, lcv, device);
						}
						
						else if (device2 == null && !device.Equals(device1))
						{
							device2 = device;
							player2.Register(2, lcv, device);
						}
					}
					
					// Player unregistration
					if (device.Action2.WasReleased)
					{
						if (device1 != null && device.Equals(device1))
						{
							device1 = null;
							player1.Unregister();
						}
						
						else if (device2 != null && device.Equals(device2))
						{
							device2 = null;
							player2.Unregister();
						}
					}
				}
				
				// Start the game!
				if (device1 != null && device2 != null)
				{
					done = true;
					// done stops further scanning, so the level load is requested only once.
					Application.LoadLevel(2);
				}
			}
		}
	}
}
