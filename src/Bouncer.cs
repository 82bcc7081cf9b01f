using UnityEngine;
using Gallanix;
public class Bouncer : Enemy
{
    public float bounceForce = 500f;
    public float damage = 1f;
	// Start is called before the first frame update
	void Start()
	{
		// Required, because Enemy.Start and Actor.Start assign rigid and health, and the AddForce
		// below needs rigid.
		base.Start();
		//Launch the enemy in a random direction
		rigid.AddForce(Nyx.OnUnitSphere * bounceForce);
	}

    private void OnCollisionEnter(Collision collision)
    {
        // Clears velocity first so every bounce leaves at the same speed in a new random
        // direction, not as a reflection of the incoming one.
        rigid.velocity = Vector3.zero;
        rigid.AddForce(Nyx.OnUnitSphere * bounceForce);
        if(collision.gameObject.CompareTag("Player"))
        {
            // Damages the global player on every contact with a Player-tagged object.
            Player.player.TakeDamage(damage);
        }
    }


}
