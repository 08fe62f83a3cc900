/*
 * Keeps a player-number to device-index table, created lazily on first Map or lookup. Level reads
 * it each step to pick each player's InControl device.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Managers
{
	public static class ControllerMap
	{
		private static Dictionary<int, int> playerToController;
		
		public static void Map(int playerNum, int controllerNum)
		{
			if (playerToController == null)
			{
				playerToController = new Dictionary<int, int>();
			}
			
			// Removing first lets Add replace an existing mapping instead of throwing on a
			// duplicate key.
			if (playerToController.ContainsKey(playerNum))
			{
				playerToController.Remove(playerNum);
			}
			
			playerToController.Add(playerNum, controllerNum);
		}
		
		public static void UnMap(int playerNum)
		{
			if (playerToController.ContainsKey(playerNum))
			{
				playerToController.Remove(playerNum);
			}
		}
		
		public static int GetDeviceNumber(int playerNum)
		{
			if (playerToController == null)
			{
				playerToController = new Dictionary<int, int>();
			}
			
			int controllerNum;
			// TryGetValue leaves controllerNum at 0 when the player has no entry, so unmapped
			// players resolve to device 0.
			playerToController.TryGetValue(playerNum, out controllerNum);
			
			return controllerNum;
		}
	}
}
