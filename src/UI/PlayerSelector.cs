using InControl;
using Managers;
using UnityEngine;

namespace UI
{
	/// <summary>
	/// Lobby slot for one player: registration maps the player to the claiming device's index in
	/// ControllerMap, which Level reads in scene 2.
	/// </summary>
	public class PlayerSelector : MonoBehaviour
	{
		protected int playerNum;
		
		public void Register(int playerNum, int deviceIndex, InputDevice device)
		{
			this.playerNum = playerNum;
			ControllerMap.Map(playerNum, deviceIndex);
		}
		
		public void Unregister()
		{
			ControllerMap.UnMap(playerNum);
		}
	}
}
