using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Managers;
using UnityEngine;
using Xunit;

// Level.frameCount, ControllerMap and the stand-ins' scene and input are static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Level clicks Play and steps frame 1 into the lobby. pad1 presses at frame 2 and pad0 at frame 4.
/// The idle frames in between release the pads so that each press is new, and the level loads after
/// frame 5.
/// </summary>
public class GameTests
{
	// Menu, lobby (pad1 takes slot 1, pad0 slot 2), then the level until the intro text clears
	// and play unpauses, at frame 156.
	private const string Level = "click Play\n1\n1 pad1.Action1\n1\n1 pad0.Action1\n1\n151\n";

	private static List<string> Play(string commands)
	{
		StringWriter output = new StringWriter();
		// Every call starts a fresh run: devices, engine frame, scene and hover state are reset by
		// Run.
		Program.Run(new StringReader(commands), output);
		return output.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries).ToList();
	}

	// The looks printed for one path, with their frames.
	private static List<(int frame, string look)> Looks(List<string> lines, string path)
	{
		List<(int frame, string look)> looks = new List<(int frame, string look)>();
		foreach (string line in lines)
		{
			int space = line.IndexOf(' ');
			// Matching the path plus a trailing space keeps "Level/Player1" from matching lines
			// for Level/Player1/Sprite. For "157 Level/Player1/Sprite x=-590 …", the result is
			// (157, "x=-590 …").
			if (line.Substring(space + 1).StartsWith(path + " "))
			{
				looks.Add((int.Parse(line.Substring(0, space)), line.Substring(space + path.Length + 2)));
			}
		}
		return looks;
	}

	private static string Text(string look)
	{
		// Drops the six characters text=" and the closing quote, so text="RE" gives RE.
		return look.Substring(6, look.Length - 7);
	}

	private static int Value(string look, string name)
	{
		// Parses the integer after name=, so it works for x, y and scale but not for color.
		return int.Parse(look.Split(' ').First(word => word.StartsWith(name + "=")).Substring(name.Length + 1));
	}

	[Fact]
	public void PlayLoadsTheLobby()
	{
		// Play is clicked before any frame, but the lobby replaces the menu only when frame 1
		// ends.
		Assert.Equal("1 scene 1", Play("click Play\n1\n").Last());
	}

	[Fact]
	public void ExitQuits()
	{
		// Exit quits before any frame runs, so the 5 frames never run and no look is printed.
		Assert.Equal(new[] { "0 scene 0", "0 quit" }, Play("click Exit\n5\n"));
	}

	[Fact]
	public void HoveredOrSelectedButtonFlashesUntilLeft()
	{
		foreach (string command in new[] { "hover", "select" })
		{
			// Hovering the button runs frames 1 to 100; leaving it runs 101 to 160. The flash
			// alternates every 25 frames.
			List<(int frame, string look)> play = Looks(Play(command + " Play\n100\n" + command + "\n60\n"), "Play");
			Assert.Contains((25, "color=1.00,0.80,0.00,1.00"), play);
			Assert.Contains((50, "color=1.00,1.00,1.00,1.00"), play);
			Assert.Contains((75, "color=1.00,0.80,0.00,1.00"), play);
			// The last printed look being the default colour at frame 100 means nothing changed in
			// the 60 frames after the button was left.
			Assert.Equal((100, "color=1.00,1.00,1.00,1.00"), play.Last());
		}
	}

	[Fact]
	public void LobbyClaimsAndFreesSlots()
	{
		// pad1 claims slot 1 at frame 2 and frees it at frame 4. ControllerMap is static and
		// outlives the run, so it can be read afterwards; a freed slot reads as device 0.
		string claimAndFree = "click Play\n1\n1 pad1.Action1\n1\n1 pad1.Action2\n1\n";
		Assert.Equal("1 scene 1", Play(claimAndFree).Last());
		Assert.Equal(0, ControllerMap.GetDeviceNumber(1));

		// The freed slot 1 goes to pad0, the next pad to press, at frame 6. pad1 then takes slot 2
		// at frame 8, and the level loads after frame 9.
		List<string> lines = Play(claimAndFree + "1 pad0.Action1\n1\n1 pad1.Action1\n1\n");
		Assert.Equal("9 scene 2", lines.Last());
		Assert.Equal(0, ControllerMap.GetDeviceNumber(1));
		Assert.Equal(1, ControllerMap.GetDeviceNumber(2));
	}

	[Fact]
	public void RoundTextTypesReadyThenRecordedAndReplay()
	{
		// D is held from frame 157, the first unpaused frame.
		List<string> lines = Play(Level + "126 D\n200\n");
		List<(int frame, string look)> text = Looks(lines, "RoundText");
		Assert.Equal(new[] { "", "R", "RE", "REA", "READ", "READY", "START!", "", "R", "RE", "REC", "RECO", "RECOR",
			"RECORD", "RECORDE", "RECORDED", "RECORDED.", "RECORDED..", "RECORDED...", "REPLAY", "" },
			text.Select(entry => Text(entry.look)));
		// Cleared 3 s after the level loaded at frame 5, undimmed and unpaused.
		Assert.Equal(156, text[7].frame);
		Assert.Contains("156 ScreenDimmer x=0 y=0 scale=1 color=0.00,0.00,0.00,0.00", lines);
		// One walking step from -600 is 10 units.
		Assert.Contains("157 Level/Player1/Sprite x=-590 y=-200 scale=-1 color=1.00,1.00,1.00,1.00 clip=Walk", lines);
	}

	[Fact]
	public void KeysAndThePlayersPadDriveThePlayer()
	{
		// Player1 is on pad1, so the keys and pad1's controls must print identical runs. W is held
		// through frames 167–206, then tapped at 247–248. Space comes at 289 and E at 300.
		List<string> keys = Play(Level + "10 D\n40 W\n40\n2 W\n40\n1 Space\n10\n1 E\n30\n");
		List<string> pad = Play(Level + "10 pad1.Right\n40 pad1.Action1\n40\n2 pad1.Action1\n40\n1 pad1.Action2\n10\n" +
			"1 pad1.Action3\n30\n");
		Assert.Equal(keys, pad);

		List<(int frame, string look)> player = Looks(keys, "Level/Player1/Sprite");
		// Ten frames of walking, 157 to 166, at 10 units each from -600.
		Assert.Equal(-500, Value(player.First(entry => entry.frame == 166).look, "x"));
		int held = player.Where(entry => entry.frame < 246).Max(entry => Value(entry.look, "y"));
		int tapped = player.Where(entry => entry.frame > 246).Max(entry => Value(entry.look, "y"));
		Assert.True(held > tapped + 50, held + " against " + tapped);
		Assert.Contains(player, entry => entry.frame == 289 && entry.look.EndsWith("clip=Attack"));
		Assert.Contains(player, entry => entry.frame == 300 && entry.look.EndsWith("clip=Shoot"));
		// The bullet leaves when the 0.5 s Shoot clip ends and flies 15 units a frame.
		Assert.Equal(new[] { (324, -500), (325, -485), (326, -470) },
			Looks(keys, "Level/Bullet 0/Sprite").Skip(1).Take(3).Select(entry => (entry.frame, Value(entry.look, "x"))));
	}

	[Fact]
	public void GhostReplaysTheRecordedRunFrameForFrame()
	{
		// D is held for 126 frames, 157 to 282, with W added during frames 177 to 206.
		List<string> lines = Play(Level + "20 D\n30 D W\n76 D\n400\n");
		// The round text is blank at load, after START! at 156, and after REPLAY. Index 1
		// therefore starts the recorded round and index 2 the replay.
		List<int> unpaused = Looks(lines, "RoundText").Where(entry => entry.look == "text=\"\"").Select(entry => entry.frame).ToList();
		List<(int frame, string look)> player = Looks(lines, "Level/Player1/Sprite");
		// The live player's colour ends in alpha 1.00 and the ghost's in 0.50. Removing both
		// leaves only position, scale and clip to compare frame by frame.
		List<string> recorded = player.Where(entry => entry.frame > unpaused[1] && entry.frame <= unpaused[1] + 126)
			.Select(entry => entry.frame - unpaused[1] + " " + entry.look.Replace("1.00,1.00,1.00,1.00", "")).ToList();
		List<string> replayed = player.Where(entry => entry.frame > unpaused[2] && entry.frame <= unpaused[2] + 126)
			.Select(entry => entry.frame - unpaused[2] + " " + entry.look.Replace("1.00,1.00,1.00,0.50", "")).ToList();
		Assert.Equal(126, recorded.Count);
		Assert.Equal(recorded, replayed);
		// The run includes a jump, so the comparison covers movement off the ground too.
		Assert.Contains(replayed, entry => !entry.Contains("y=-200"));
	}

	[Fact]
	public void MeleeAndBulletsKillTheOtherPlayerOnly()
	{
		// D is held through frames 157–271, with Space at 272.
		List<string> lines = Play(Level + "115 D\n1 Space\n20\n");
		Assert.Contains("273 Level/Player2/Sprite x=600 y=-200 scale=1 color=0.00,0.00,0.00,1.00 clip=Death", lines);

		// E at frame 157, the first unpaused frame.
		lines = Play(Level + "1 E\n120\n");
		Assert.Contains("260 Level/Player2/Sprite x=600 y=-200 scale=1 color=0.00,0.00,0.00,1.00 clip=Death", lines);
		// The bullet leaves from its shooter's own box and flies on through the one it killed.
		Assert.DoesNotContain(Looks(lines, "Level/Player1/Sprite"), entry => entry.look.Contains("0.00,0.00,0.00"));
		Assert.Contains("266 Level/Bullet 0/Sprite x=675 y=-200 scale=-1 color=1.00,1.00,1.00,1.00", lines);
	}

	[Fact]
	public void GhostAtItsEdgeOrBothDeadScoresAndFivePointsEndTheGame()
	{
		// Each round walks for 127 frames and then idles. Five rounds give P1Score five points
		// while P2Score never changes.
		string rounds = string.Concat(Enumerable.Repeat("127 D\n160\n130\n160\n", 5));
		List<string> lines = Play(Level + rounds);
		Assert.Equal(new[] { "0", "1", "2", "3", "4", "5" }, Looks(lines, "P1Score").Select(entry => Text(entry.look)));
		Assert.Equal(new[] { "0" }, Looks(lines, "P2Score").Select(entry => Text(entry.look)));
		// Skip(1) passes over the first "0 scene 0", so this finds the return to the menu after
		// the fifth point.
		Assert.Contains(lines.Skip(1), line => line.EndsWith(" scene 0"));

		// Player1 shoots the idle ghost and reaches its edge; once the replay starts, the live
		// Player2 keeps shooting: the ghost dies short of its edge, its own bullet kills Player2,
		// and the point goes to Player1, who is replaying.
		lines = Play(Level + "1 E\n126 D\n160\n" + string.Concat(Enumerable.Repeat("1 E\n1\n", 60)));
		Assert.Contains("503 Level/Player1/Sprite x=70 y=-200 scale=-1 color=0.00,0.00,0.00,0.50 clip=Death", lines);
		Assert.Equal("text=\"1\"", Looks(lines, "P1Score").Last().look);
		Assert.Equal("text=\"0\"", Looks(lines, "P2Score").Last().look);
	}

	[Fact]
	public void ControllerMapRemapsAndReadsUnmappedAsDeviceZero()
	{
		ControllerMap.Map(7, 3);
		// Mapping the same player again replaces the earlier device.
		ControllerMap.Map(7, 4);
		Assert.Equal(4, ControllerMap.GetDeviceNumber(7));
		ControllerMap.UnMap(7);
		// Removed and never-mapped players both read as device 0.
		Assert.Equal(0, ControllerMap.GetDeviceNumber(7));
		Assert.Equal(0, ControllerMap.GetDeviceNumber(8));
	}

	[Fact]
	public void PoolChecksOnlyTheSlotUnderItsCursor()
	{
		GameObject prefab = new GameObject("Bullet");
		prefab.AddComponent<BulletController>();
		Pool<BulletController> pool = new Pool<BulletController>(3, "Bullet", prefab.transform, new GameObject("Pool").transform);
		// Three requests fill slots 0, 1 and 2, named Bullet 0 to Bullet 2.
		BulletController first = pool.RequestObject();
		BulletController second = pool.RequestObject();
		Assert.True(first.enabled && second.enabled && first != second);
		Assert.Equal("Bullet 1", second.name);
		Assert.NotNull(pool.RequestObject());
		// The ring is back at a busy slot: no search for a free one.
		second.enabled = false;
		Assert.Null(pool.RequestObject());
		// The failed request still moved the cursor on, so this one lands on slot 1, which was
		// freed.
		Assert.Same(second, pool.RequestObject());

		pool.ResetPool();
		Assert.False(first.enabled);
		Assert.Equal(-1000f, first.transform.position.x);
		// ResetPool disables and parks every copy at x = -1000 but does not move the cursor, which
		// still points at slot 2.
		Assert.Equal("Bullet 2", pool.RequestObject().name);
	}

	[Fact]
	public void BulletIsSpentPastEitherEdge()
	{
		foreach (bool left in new[] { false, true })
		{
			GameObject bullet = new GameObject("Bullet");
			BulletController controller = bullet.AddComponent<BulletController>();
			GameObject sprite = new GameObject("Sprite");
			sprite.AddComponent<tk2dSprite>();
			sprite.transform.parent = bullet.transform;
			bullet.transform.position = new Vector3(left ? -655f : 655f, 0f, 0f);
			controller.MoveLeft = left;
			controller.Owner = 2;
			// Replacing Roots makes Step run only this bullet. Both directions mirror each other
			// from ±655.
			Engine.Roots = new List<GameObject> { bullet };

			Engine.Step();
			Assert.True(controller.enabled);
			// One step of 15 units outward.
			Assert.Equal(left ? -670f : 670f, bullet.transform.position.x);
			Engine.Step();
			Engine.Step();
			Assert.False(controller.enabled);
			Assert.Equal(0, controller.Owner);
			Assert.Equal(left ? -670f : 670f, bullet.transform.position.x);
		}
	}
}
