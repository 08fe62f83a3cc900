/*
 * Runs one match between two players. Each physics step it polls input, assigns controllers,
 * advances the round-start text and locks or unlocks movement. It then checks how rounds end. A
 * player who crosses the far edge either scores, if it was the replaying player, or triggers
 * NextRound, which makes that run a replay for the other player to face. If both players are dead,
 * the replaying side scores. Restart and NextRound re-arm the text sequence and pause play, and
 * ReadyStartText unpauses once its text clears. The first side to reach 5 points sends play back
 * to scene 0.
 */
using UnityEngine;
using Managers;

public class Level : MonoBehaviour
{
	/// <summary>
	/// Counts physics steps; static so PlayerActions can stamp recorded inputs and replay them on
	/// the same clock. Nothing here resets it, so players work with offsets from their own start
	/// frame.
	/// </summary>
	public static int frameCount = 0;
	private const int WINNING_SCORE = 5;

	public GameObject p1;
	public GameObject p2;
	public GameObject p1ScoreObj;
	public GameObject p2ScoreObj;
	public GameObject roundStartTextObj;
	public GameObject screenDimmer;
	
	private PlayerActions _p1Script;
	private PlayerActions _p2Script;
	
	private tk2dTextMesh _p1ScoreText;
	private tk2dTextMesh _p2ScoreText;
	private tk2dTextMesh _roundStartText;
	
	private tk2dSprite _screenDimmerSprite;
	
	private int _p1Score;
	private int _p2Score;
	
	// Controls the text at the start/end of a round
	private int _readyTextIndex;
	/// <summary>
	/// READY types one letter per 0.25 s. For example, letters land at about 0.25, 0.5, 0.75, 1.0
	/// and 1.25 s, then START! appears at about 2.25 s and clears at the 3.0 s total.
	/// </summary>
	private float _readyTextDelay = 0.25f;
	private char[] _readyText = { 'R', 'E', 'A', 'D', 'Y' };
	/// <summary>
	/// RECORDED... types one character per 0.1 s, so its 11 characters take about 1.1 s. REPLAY
	/// follows about 1.0 s later and clears at the 3.0 s total.
	/// </summary>
	private float _subRoundTextDelay = 0.10f;
	private char[] _recText = { 'R', 'E', 'C', 'O', 'R', 'D', 'E', 'D', '.', '.', '.' };
	private float _tweenDelay = 1.0f;
	private float _tweenDelaySubRound = 1.0f;
	private float _totalTextDelay = 3.0f;
	private float _totalTextDelaySubRound = 3.0f;
	private float textStartTime;
	/// <summary>
	/// Seconds already spent in the current text sequence before textStartTime, so adding Time.time
	/// - textStartTime gives the total elapsed time.
	/// </summary>
	private float _totalTime;

	private bool _beginningOfRound = true;
	private bool _isReadyText = true;
	private bool _isSubRoundText = false;
	private bool _clearText = false;

	// Controls when the round starts
	private bool _paused = true;
	
	// Use this for initialization
	private void Start ()
	{
		InControl.InputManager.Setup();
		
		_p1Script = p1.GetComponent<PlayerActions>();
		_p2Script = p2.GetComponent<PlayerActions>();
		
		_p1ScoreText = p1ScoreObj.GetComponent<tk2dTextMesh>();
		_p2ScoreText = p2ScoreObj.GetComponent<tk2dTextMesh>();
		_roundStartText = roundStartTextObj.GetComponent<tk2dTextMesh>();
		
		_screenDimmerSprite = screenDimmer.GetComponent<tk2dSprite>();
		// The dimmer sits at 40% opacity while play is paused and drops to 0 when ReadyStartText
		// releases the round.
		_screenDimmerSprite.color = new Color(_screenDimmerSprite.color.r, _screenDimmerSprite.color.g, _screenDimmerSprite.color.b, 0.4f);
		
		_roundStartText.text = string.Empty;

		textStartTime = Time.time;
	}
	
	// Called once per fixed timestep
	private void FixedUpdate ()
	{
		InControl.InputManager.Update();
		// Any exception from the device lookup, such as an index past the connected devices, is
		// swallowed and the previous controllers stay assigned.
		try
		{
			// GetDeviceNumber returns 0 for an unmapped player, so an unmapped player gets the
			// first device.
			_p1Script.Controller = InControl.InputManager.Devices[ControllerMap.GetDeviceNumber(1)];
			_p2Script.Controller = InControl.InputManager.Devices[ControllerMap.GetDeviceNumber(2)];
		}
		catch {}

		ReadyStartText();
		
		// Only run if the new round has begun
		if (!_paused)
		{
			// Movement is forced on every step while unpaused and forced off every step while
			// paused, overriding whatever the players set.
			if (!_p1Script.CanMove)
			{
				_p1Script.CanMove = true;
			}
			
			if (!_p2Script.CanMove)
			{
				_p2Script.CanMove = true;
			}
			
			// Player 1 wins the round
			if (p1.transform.position.x >= 660f)
			{
				// The crossing player's role decides the outcome: a replay that reaches the edge
				// scores and resets both players, while a live player reaching it starts the next
				// sub-round.
				if (_p1Script.isReplay)
				{
					_p1Score++;
					Restart(true);					
				}
				else
				{
					NextRound();
				}
			}
			
			// Player 2 wins the round
			if (p2.transform.position.x <= -660f)
			{
				if (_p2Script.isReplay)
				{
					_p2Score++;
					Restart(false);					
				}
				else
				{
					NextRound();
				}
			}
		}
		
		else
		{
			if (_p1Script.CanMove)
			{
				_p1Script.CanMove = false;
			}
			
			if (_p2Script.CanMove)
			{
				_p2Script.CanMove = false;
			}
		}
		
		// When both players are dead, the point goes to whichever side is replaying: player 1 if
		// it is the replay, otherwise player 2.
		if (!_p1Script.IsAlive && !_p2Script.IsAlive)
		{
			if (_p1Script.isReplay)
			{
				_p1Score++;
				Restart(true);
			}
			else
			{
				_p2Score++;
				Restart(false);
			}
		}
		
		// Update the text
		_p1ScoreText.text = _p1Score.ToString();
		_p2ScoreText.text = _p2Score.ToString();
		
		if (_p1Score >= WINNING_SCORE || _p2Score >= WINNING_SCORE)
		{
			// Scene 0 is loaded once either score reaches 5; the scores are only fields here, so
			// the reloaded scene starts from its own state.
			Application.LoadLevel(0);
		}
	
		frameCount++;
	}

	/// <summary>
	/// Swaps roles. The player who was replaying stops and goes live, and the other starts
	/// replaying its recorded queue. _beginningOfRound is left false so ReadyStartText takes the
	/// RECORDED.../REPLAY branch.
	/// </summary>
	private void NextRound()
	{
		if (_p1Script.isReplay)
		{
			_p1Script.StopReplay();
			_p2Script.StartReplay();
		}
		else
		{
			_p2Script.StopReplay();
			_p1Script.StartReplay();
		}
		_clearText = false;
		_isSubRoundText = true;
		_paused = true;
		textStartTime = Time.time;
		
		_screenDimmerSprite.color = new Color(_screenDimmerSprite.color.r, _screenDimmerSprite.color.g, _screenDimmerSprite.color.b, 0.4f);
		GetComponent<BulletPool>().ResetBullets();
	}

	/// <summary>
	/// Ends a scored round. Both players return to their start positions and both replays stop, and
	/// only the loser (player 2 when p1Win is true) starts replaying. _beginningOfRound is set true
	/// so READY/START! plays again.
	/// </summary>
	private void Restart(bool p1Win)
	{
		p1.transform.position = _p1Script.startPosition;
		p2.transform.position = _p2Script.startPosition;
		
		if (p1Win)
		{
			_p1Script.StopReplay();
			_p2Script.StopReplay();
			_p2Script.StartReplay();
		}
		else
		{
			_p2Script.StopReplay();
			_p1Script.StopReplay();
			_p1Script.StartReplay();
		}
		
		_clearText = false;
		_beginningOfRound = true;
		_paused = true;
		textStartTime = Time.time;
		
		_screenDimmerSprite.color = new Color(_screenDimmerSprite.color.r, _screenDimmerSprite.color.g, _screenDimmerSprite.color.b, 0.4f);
		GetComponent<BulletPool>().ResetBullets();
	}

	/// <summary>
	/// Drives the text sequence with Time.time rather than step counts. After the READY/START!
	/// branch sets _clearText, the next step falls into the else branch. There the clear block runs
	/// once, because it needs non-empty text, and it resets the index and time counters and stamps
	/// each player's StartTime with the current frame.
	/// </summary>
	private void ReadyStartText()
	{
		if (_beginningOfRound)
		{
			if (_isReadyText)
			{
				if (Time.time - textStartTime >= _readyTextDelay)
				{
					if (_readyTextIndex < _readyText.Length)
					{
						_roundStartText.text += _readyText[_readyTextIndex];
						_readyTextIndex++;

						_totalTime += Time.time - textStartTime;
						textStartTime = Time.time;
					}
					
					else if (Time.time - textStartTime >= _tweenDelay)
					{
						_isReadyText = false;

						_totalTime += Time.time - textStartTime;
						textStartTime = Time.time;
					}
				}	
			}
			
			else
			{
				_roundStartText.text = "START!";
			}
			
			// The sum is the time since the sequence began, because textStartTime is moved forward
			// each time its span is added to _totalTime.
			if (_totalTime + (Time.time - textStartTime) >= _totalTextDelay)
			{
				_beginningOfRound = false;
				_clearText = true;
			}
		}
		
		else
		{	
			if (_isSubRoundText)
			{
				if (Time.time - textStartTime >= _subRoundTextDelay)
				{
					if (_readyTextIndex < _recText.Length)
					{
						_roundStartText.text += _recText[_readyTextIndex];
						_readyTextIndex++;

						_totalTime += Time.time - textStartTime;
						textStartTime = Time.time;
					}
					
					else if (Time.time - textStartTime >= _tweenDelaySubRound)
					{
						_isSubRoundText = false;

						_totalTime += Time.time - textStartTime;
						textStartTime = Time.time;
					}
				}	
			}
			
			else if (!_clearText)
			{
				_roundStartText.text = "REPLAY";
			}
		
			// Guarded by !_clearText so the elapsed check stops once clearing has been requested.
			if (!_clearText && _totalTime + (Time.time - textStartTime) >= _totalTextDelaySubRound)
			{
				_clearText = true;
			}
			
			// Emptying the text makes this block run only once per sequence.
			if (_clearText && !_roundStartText.text.Equals(string.Empty))
			{
				_roundStartText.text = string.Empty;
				
				_p1Script.CanMove = true;
				_p2Script.CanMove = true;
				
				_isReadyText = true;
				_paused = false;
				_readyTextIndex = 0;
				_totalTime = 0;
				
				_p1Script.StartTime = frameCount;
				_p2Script.StartTime = frameCount;
				
				_screenDimmerSprite.color = new Color(_screenDimmerSprite.color.r, _screenDimmerSprite.color.g, _screenDimmerSprite.color.b, 0f);
			}		
		}
	}
}
