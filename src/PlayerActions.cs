/*
 * Controls one fighter, which is either live or replaying. Each physics step while CanMove and
 * IsAlive, it reads keyboard and InControl input and records each action into a queue keyed by
 * frame offset from _startTime. In replay mode it instead plays back queued entries whose offsets
 * have come due. Vertical motion, the ground clamp and animation follow. Animation-completed
 * callbacks end attacks, spawn bullets from the parent's BulletPool and mark death. StartReplay
 * and StopReplay switch modes, reset the player to startPosition and restart the frame clock, and
 * Level and PlayerCollision drive the public flags.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Managers;

public class PlayerActions : MonoBehaviour
{
	protected enum WalkState { STAND, WALK, JUMP, DEAD }
	protected enum AttackState { NONE, SHOOTING, ATTACKING }
	/// <summary>
	/// Replay only acts on Press for walking, and on Down and Release for jump, attack and shoot.
	/// </summary>
	public enum KeyState { Release = 0, Down = 1, Press = 2, None = 3 }
	public struct KeyInfo
	{
		public KeyCode code;
		public KeyState state;
		
		public KeyInfo(KeyCode kc, KeyState ks)
		{
			code = kc;
			state = ks;
		}
	}
	
	// Frame at which the current recording or replay started
	private int _startTime = 0;
	
	// Is this player replaying recorded input?
	public bool isReplay = false;

	// Sprite
	public GameObject playerSprite;
	protected tk2dSprite sprite;
	protected tk2dSpriteAnimator anim;
	
	// Controls the state of the player
	protected AttackState attackState;
	protected WalkState walkState;
	
	// Controls the speed of the player
	private float _speed = 500.0f;
	private float _yVelocity;
	private float _yAccel;
	/// <summary>
	/// Ground height: falling below it snaps the player back and ends a jump.
	/// </summary>
	private float _yCollisionPlane = -200.0f;
	private const float GRAVITY = -4000.0f;
	/// <summary>
	/// While jump is held the upward 650 decays at 1250/s², rising for about 0.52 s; releasing
	/// switches to 4000/s², which stops the same speed in about 0.16 s.
	/// </summary>
	private const float JUMP_VELOCITY = 650.0f;
	private const float JUMP_ACCEL = -1250.0f;
	
	// Animation delays
	private float _lastAtkTime;
	private float _atkStartTime;
	private const float ATK_DELAY = 0.5f;
	private const float ATK_LENGTH = 0.10f;
	private float lastShtTime;
	private float shtStartTime;
	private const float SHT_DELAY = 0.5f;
	private const float SHT_LENGTH = 0.50f;
	
	// Player color
	private Color _spriteColor;
	
	// Player location
	public Vector3 startPosition = Vector3.zero;
	
	// Input queue
	private Queue<KeyValuePair<int, KeyInfo>> _inputQueue;

	// Controller
	protected InControl.InputDevice controller;
	
	// Properties
	public InControl.InputDevice Controller { get { return controller; } set { controller = value; } }
	public bool IsAttacking { get { return attackState == AttackState.ATTACKING; } }
	public bool IsAlive { get; set; }
	public bool CanMove { get; set; }
	/// <summary>
	/// Level sets this when the round text clears, so recorded and replayed offsets count from the
	/// moment play starts.
	/// </summary>
	public int StartTime { set { _startTime = value; } }
	
	// Use this for initialization
	private void Start()
	{
		_startTime = Level.frameCount;
		transform.position = startPosition;
		
		_inputQueue = new Queue<KeyValuePair<int, KeyInfo>>();
		
		_yAccel = GRAVITY;
		
		sprite = playerSprite.GetComponent<tk2dSprite>();
		anim = playerSprite.GetComponent<tk2dSpriteAnimator>();
		_spriteColor = sprite.color;
		
		IsAlive = true;
		
		attackState = AttackState.NONE;
		walkState = WalkState.STAND;
		
		lastShtTime = 0f;
		shtStartTime = 0f;
	}
	
	// Called once per fixed timestep
	private void FixedUpdate()
	{
		if (CanMove)
		{
			if (IsAlive)
			{
				if (isReplay)
				{
					// As in PlayerInput: a frame with no recorded walk stands.
					if (walkState != WalkState.JUMP)
					{
						walkState = WalkState.STAND;
					}
					
					// Entries are in chronological order, so the loop stops at the first one not
					// yet due. For example, an entry recorded 30 frames into recording fires once
					// 30 frames have passed since replay began. A step that recorded both a walk
					// and a jump replays both here.
					while (_inputQueue.Count > 0 && Level.frameCount - _startTime >= _inputQueue.Peek().Key)
					{
						ReplayInput(_inputQueue.Dequeue().Value);
					}
				}
				else
				{
					PlayerInput();
				}
				
				HandleYVelocity();
			}
			else
			{
				// Dead players turn black but keep their alpha, so a replay stays half
				// transparent.
				_spriteColor = new Color(0f, 0f, 0f, _spriteColor.a);
				sprite.color = _spriteColor;
			}
			
			SetAnimation();
		}
	}

	protected void HandleYVelocity()
	{
		// Velocity is updated before position, and _yAccel stays at JUMP_ACCEL until the jump key
		// is released.
		_yVelocity += _yAccel * Time.fixedDeltaTime;
		transform.position = new Vector3(transform.position.x, transform.position.y + _yVelocity * Time.fixedDeltaTime, transform.position.z);
		
		if (transform.position.y <= _yCollisionPlane)
		{
			transform.position = new Vector3(transform.position.x, _yCollisionPlane, transform.position.z);
			
			_yVelocity = 0;
			
			if (walkState == WalkState.JUMP)
			{
				walkState = WalkState.STAND;
			}
		}
	}
	
	/// <summary>
	/// Attack and shoot clips override movement clips, and a death clip plays until FinishDeath
	/// sets DEAD, after which nothing is played. The completion callback is reassigned on every
	/// step the clip is requested.
	/// </summary>
	protected void SetAnimation()
	{
		if (walkState != WalkState.DEAD)
		{
			if (IsAlive)
			{
				if (attackState == AttackState.SHOOTING)
				{
					anim.Play("Shoot");
					anim.AnimationCompleted = this.FinishShoot;
				}
				
				else if (attackState == AttackState.ATTACKING)
				{
					if (walkState == WalkState.JUMP)
					{
						anim.Play("Jump Attack");
					}
					else
					{
						anim.Play("Attack");
					}
					
					anim.AnimationCompleted = this.FinishAttack;
				}
				
				else if (walkState == WalkState.JUMP)
				{
					anim.Play("Jump");
				}
				
				else if (walkState == WalkState.WALK)
				{
					anim.Play("Walk");
				}
				
				else
				{
					anim.Play("Stand");
				}
			}
			else
			{
				anim.Play("Death");
				anim.AnimationCompleted = this.FinishDeath;
			}
		}
	}
	
	protected void FinishAttack(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
	{
		if (walkState == WalkState.JUMP)
		{
			anim.Play("Jump");
		}
		else if (walkState == WalkState.WALK)
		{
			anim.Play("Walk");
		}
		else
		{
			anim.Play("Stand");
		}
		attackState = AttackState.NONE;
	}
	
	/// <summary>
	/// The bullet is spawned when the shoot clip finishes, not when the key is pressed.
	/// RequestObject can return null when the next pool slot is busy; then no bullet appears but
	/// the shot still ends.
	/// </summary>
	protected void FinishShoot(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
	{
		if (IsAlive)
		{
			// Request a GameObject from the pool
			BulletController newBullet = transform.parent.GetComponent<BulletPool>().RequestObject();
			
			if (newBullet != null)
			{
				// Adjust its start position
				newBullet.transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.z);
				// WalkRight makes scale.x negative and WalkLeft makes it positive, so a positive
				// scale means facing left.
				newBullet.MoveLeft = sprite.scale.x > 0;
				newBullet.enabled = true;
				
				// Owner comes from the GameObject's name; any other name leaves the bullet with
				// its previous Owner.
				if (transform.gameObject.name.Equals("Player1"))
				{
					newBullet.Owner = 1;
				}
				else if (transform.gameObject.name.Equals("Player2"))
				{
					newBullet.Owner = 2;
				}
			}
			
			if (walkState == WalkState.JUMP)
			{
				anim.Play("Jump");
			}
			else if (walkState == WalkState.WALK)
			{
				anim.Play("Walk");
			}
			else
			{
				anim.Play("Stand");
			}
			
			attackState = AttackState.NONE;
		}
	}
	
	/// <summary>
	/// Setting DEAD stops SetAnimation from restarting the death clip.
	/// </summary>
	protected void FinishDeath(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
	{
		walkState = WalkState.DEAD;
		attackState = AttackState.NONE;
	}
	
	private void PlayerInput()
	{
		if (walkState != WalkState.JUMP)
		{
			walkState = WalkState.STAND;
		}
		
		// Both keys held with no horizontal stick or D-pad input means stand. This test needs a
		// controller, so with none assigned, holding both keys falls through to the D branch and
		// walks right.
		if (Input.GetKey(KeyCode.D) && Input.GetKey(KeyCode.A) && controller != null && Mathf.Abs(controller.DPadVector.x) <= 0f && Mathf.Abs(controller.LeftStickVector.x) <= 0f)
		{
			// DO NOTHING HERE
			if (walkState != WalkState.JUMP)
			{
				walkState = WalkState.STAND;
			}
		}
		else if (Input.GetKey(KeyCode.D) || (controller != null && (controller.DPadVector.x > 0f || controller.LeftStickVector.x > 0f)))
		{
			WalkRight();
			// One Press entry is recorded for every step spent walking, so replay walks for the
			// same number of steps.
			_inputQueue.Enqueue(new KeyValuePair<int, KeyInfo>(Level.frameCount - _startTime, new KeyInfo(KeyCode.D, KeyState.Press)));
		}
		
		else if (Input.GetKey(KeyCode.A) || (controller != null && (controller.DPadVector.x < 0f || controller.LeftStickVector.x < 0f)))
		{
			WalkLeft();
			_inputQueue.Enqueue(new KeyValuePair<int, KeyInfo>(Level.frameCount - _startTime, new KeyInfo(KeyCode.A, KeyState.Press)));
		}
		
		if (Input.GetKeyDown(KeyCode.W) || (controller != null && controller.Action1.WasPressed))
		{
			Jump();
			_inputQueue.Enqueue(new KeyValuePair<int, KeyInfo>(Level.frameCount - _startTime, new KeyInfo(KeyCode.W, KeyState.Down)));
		}
		
		if (Input.GetKeyUp(KeyCode.W) || (controller != null && controller.Action1.WasReleased))
		{
			_yAccel = GRAVITY;
			_inputQueue.Enqueue(new KeyValuePair<int, KeyInfo>(Level.frameCount - _startTime, new KeyInfo(KeyCode.W, KeyState.Release)));
		}

		// If attack and shoot are pressed in the same step, Attack wins. The E entry is still
		// recorded, and on replay it is also ignored because attackState is no longer NONE.
		if (attackState == AttackState.NONE)
		{
			if (Input.GetKeyDown(KeyCode.Space) || (controller != null && controller.Action2.WasPressed))
			{
				Attack();
				_inputQueue.Enqueue(new KeyValuePair<int, KeyInfo>(Level.frameCount - _startTime, new KeyInfo(KeyCode.Space, KeyState.Down)));
			}
			
			if (Input.GetKeyDown(KeyCode.E) || (controller != null && controller.Action3.WasPressed))
			{
				Shoot();
				_inputQueue.Enqueue(new KeyValuePair<int, KeyInfo>(Level.frameCount - _startTime, new KeyInfo(KeyCode.E, KeyState.Down)));
			}
		}
	}
	
	private void ReplayInput(KeyInfo keyInfo)
	{
		if (keyInfo.code == KeyCode.D && keyInfo.state == KeyState.Press)
		{
			WalkRight();
		}
		else if (keyInfo.code == KeyCode.A && keyInfo.state == KeyState.Press)
		{
			WalkLeft();
		}
		
		if (keyInfo.code == KeyCode.W && keyInfo.state == KeyState.Down)
		{
			Jump();
		}
		
		if (keyInfo.code == KeyCode.W && keyInfo.state == KeyState.Release)
		{
			_yAccel = GRAVITY;
		}

		if (attackState == AttackState.NONE)
		{
			if (keyInfo.code == KeyCode.Space && keyInfo.state == KeyState.Down)
			{
				Attack();
			}
			
			if (keyInfo.code == KeyCode.E && keyInfo.state == KeyState.Down)
			{
				Shoot();
			}
		}
	}
	
	protected void WalkRight()
	{
		if (sprite.scale.x > 0)
		{
			sprite.scale = new Vector3(-sprite.scale.x, sprite.scale.y, sprite.scale.z);
		}
		transform.position = new Vector3(transform.position.x + (_speed * Time.fixedDeltaTime), transform.position.y, transform.position.z);
		
		if (walkState != WalkState.JUMP)
		{
			walkState = WalkState.WALK;
		}
	}
	
	protected void WalkLeft()
	{
		if (sprite.scale.x < 0)
		{
			sprite.scale = new Vector3(-sprite.scale.x, sprite.scale.y, sprite.scale.z);
		}
		transform.position = new Vector3(transform.position.x + (-_speed * Time.fixedDeltaTime), transform.position.y, transform.position.z);
		
		if (walkState != WalkState.JUMP)
		{
			walkState = WalkState.WALK;
		}
	}
	
	protected void Jump()
	{
		if (walkState != WalkState.JUMP)
		{
			_yVelocity = JUMP_VELOCITY;
			walkState = WalkState.JUMP;
			_yAccel = JUMP_ACCEL;
		}
	}
	
	protected void Attack()
	{
		if (attackState == AttackState.NONE)
		{
			attackState = AttackState.ATTACKING;
		}
	}
	
	protected void Shoot()
	{
		if (attackState == AttackState.NONE)
		{
			attackState = AttackState.SHOOTING;
		}
	}
	
	public void StartReplay()
	{
		KeyInfo info = new KeyInfo();
		info.code = KeyCode.Escape;
		info.state = KeyState.Press;
		// The offset uses the old _startTime, so this entry marks where the recording ended;
		// ReplayInput has no branch for Escape.
		_inputQueue.Enqueue(new KeyValuePair<int, KeyInfo>(Level.frameCount - _startTime, info));

		isReplay = true;
		transform.position = startPosition;
		_yVelocity = 0f;
		// Both mode switches start the player in JUMP at zero vertical speed, so it falls from
		// startPosition until it lands.
		walkState = WalkState.JUMP;
		attackState = AttackState.NONE;
		anim.Play("Jump");
		_startTime = Level.frameCount;
		IsAlive = true;
		// Replaying players are drawn at half alpha and live ones at full alpha.
		_spriteColor = new Color(1f, 1f, 1f, 0.5f);
		sprite.color = _spriteColor;
	}
	
	public void StopReplay()
	{
		walkState = WalkState.JUMP;
		attackState = AttackState.NONE;
		anim.Play("Jump");
		// Clearing lets the now-live player record a fresh queue for the next sub-round.
		_inputQueue.Clear();
		isReplay = false;
		transform.position = startPosition;
		_yVelocity = 0f;
		_startTime = Level.frameCount;
		IsAlive = true;
		_spriteColor = new Color(1f, 1f, 1f, 1f);
		sprite.color = _spriteColor;
	}
	
	public void ClearQueue()
	{
		_inputQueue.Clear();
	}
}
