/*
 * Holds the damage amount and type that Health reads when a collision involves this object.
 */
using UnityEngine;

public class Projectile : MonoBehaviour
{
    public int damageAmount = 50;
    public int damageType;

    void Awake()
    {

    }

    void Start()
    {
    }

    void Update()
    {
        
    }

    void OnCollisionEnter(Collision col) 
    {
        
    }
}
