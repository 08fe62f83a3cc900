using UnityEngine;

/// <summary>
/// Holds 12 bullets shared by both players; Level resets the pool between rounds.
/// </summary>
public class BulletPool : MonoBehaviour
{
	public Transform bulletPrefab;
	protected Pool<BulletController> pool;

	// Use this for initialization
	private void Start ()
	{
		pool = new Pool<BulletController>(12, "Bullet", bulletPrefab, transform);
	}
	
	// Update is called once per frame
	private void Update ()
	{
	}
	
	public BulletController RequestObject()
	{
		return pool.RequestObject();
	}
	
	public void ResetBullets()
	{
		pool.ResetPool();
	}
}
