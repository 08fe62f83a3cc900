/*
 * Moves a bullet sideways at a fixed speed each physics step, flipping its sprite to face the way
 * it travels. Once it passes x = ±660 it disables itself and resets Owner to 0, which leaves it
 * free for the pool to hand out again.
 */
using UnityEngine;

public class BulletController : MonoBehaviour
{
	protected tk2dSprite sprite;
	protected float speed;

	public bool MoveLeft { get; set; }
	public int Owner { get; set; }

	// Use this for initialization
	private void Start()
	{
		speed = 750f;
		sprite = transform.FindChild("Sprite").GetComponent<tk2dSprite>();
	}
	
	// Called once per fixed timestep
	private void FixedUpdate()
	{
		CheckEnding();
		
		// CheckEnding may have disabled the bullet in this same step, so the move is skipped.
		if (enabled)
		{
			Move();
		}
	}
	
	protected void CheckEnding()
	{
		if (transform.position.x > 660f || transform.position.x < -660f)
		{
			enabled = false;
			Owner = 0;
		}
	}
	
	protected void Move()
	{
		float xVelocity = 0;
		if (MoveLeft)
		{
			if (sprite.scale.x < 0)
			{
				sprite.scale = new Vector3(-sprite.scale.x, sprite.scale.y, sprite.scale.z);
			}
			xVelocity = -speed;
		}
		
		else
		{
			if (sprite.scale.x > 0)
			{	
				sprite.scale = new Vector3(-sprite.scale.x, sprite.scale.y, sprite.scale.z);
			}
			xVelocity = speed;
		}
		
		transform.position = new Vector3(transform.position.x + (xVelocity * Time.fixedDeltaTime), transform.position.y, transform.position.z);
	}
}
