/*
 * Sits on a child collider of a player and kills on contact. If this player is attacking, an
 * overlapping living player dies. An overlapping bullet kills this player unless the bullet's
 * Owner matches this player's name. Each kill sets IsAlive false and clears the victim's input
 * queue.
 */
using UnityEngine;

public class PlayerCollision : MonoBehaviour
{
	private BulletController bullet;
	
	// Use this for initialization
	private void Start()
	{
	}
	
	// Update is called once per frame
	private void Update()
	{
	}
	
	/// <summary>
	/// Runs on every physics step of overlap. The PlayerActions and BulletController lookups go
	/// through each collider's parent, so the collider must sit one level below the object that
	/// holds them.
	/// </summary>
	private void OnTriggerStay2D(Collider2D collision)
	{
		// On melee... kill them!
		if (transform.parent.gameObject.GetComponent<PlayerActions>().IsAttacking &&
		    collision.transform.parent.gameObject.GetComponent<PlayerActions>() != null &&
		    collision.transform.parent.gameObject.GetComponent<PlayerActions>().IsAlive)
		{
			collision.transform.parent.gameObject.GetComponent<PlayerActions>().IsAlive = false;
			collision.transform.parent.gameObject.GetComponent<PlayerActions>().ClearQueue();
		}
		
		// On projectile collision...
		if (collision.transform.parent.gameObject.GetComponent<BulletController>() != null)
		{
			bullet = collision.transform.parent.gameObject.GetComponent<BulletController>();
			
			// Owner 0, set on bullets that leave the screen, matches neither branch and harms no
			// one.
			if (bullet.Owner == 1 && !transform.parent.gameObject.name.Equals("Player1"))
			{
				if (transform.parent.gameObject.GetComponent<PlayerActions>().IsAlive)
				{
					transform.parent.gameObject.GetComponent<PlayerActions>().IsAlive = false;
					transform.parent.gameObject.GetComponent<PlayerActions>().ClearQueue();
				}
			}
			else if (bullet.Owner == 2 && !transform.parent.gameObject.name.Equals("Player2"))
			{
				if (transform.parent.gameObject.GetComponent<PlayerActions>().IsAlive)
				{
					transform.parent.gameObject.GetComponent<PlayerActions>().IsAlive = false;
					transform.parent.gameObject.GetComponent<PlayerActions>().ClearQueue();
				}
			}
		}
	}
}
