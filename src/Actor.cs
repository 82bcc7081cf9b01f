/*
 * Tracks hit points for a physics-driven object: damage lowers health, a hit point pushes the body
 * away from the impact, and reaching zero runs OnDeath once before destroying the object. Negative
 * damage heals, capped at maxHealth.
 */
using UnityEngine;
[RequireComponent(typeof(Rigidbody))]

public class Actor : MonoBehaviour
{
    public float maxHealth = 10f;
    internal float health;
    public float hitKnockback = 2f;
    public Rigidbody rigid;
    private bool dead;

    // Start is called before the first frame update
    internal void Start()
    {
        health = maxHealth;
        rigid = GetComponent<Rigidbody>();

    }

    public virtual void TakeDamage(float dmg, Vector3 point)
    {
        health -= dmg;
        if (rigid != null)
        {

            // The push grows with distance from the point, so a point at the object's center adds
            // no force.
            rigid.AddForce((transform.position - point) * hitKnockback);
        }


        if(health <= 0)
        {
            // OnDeath sets dead, so repeated lethal hits before destruction skip death effects.
            if (!dead)
            {
                OnDeath();
                Destroy(gameObject);

            }

        }
        else if(health >= maxHealth)
        {
            health = maxHealth;
        }
    }
    public virtual void TakeDamage(float dmg)
    {
        health -= dmg;
        



        if (health <= 0)
        {
            if (!dead)
            {
                OnDeath();
                Destroy(gameObject);

            }

        }
        else if (health >= maxHealth)
        {
            health = maxHealth;
        }
    }

    public virtual void OnDeath()
    {
        dead = true;
    }


}
