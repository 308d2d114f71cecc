/*
 * Deals damage and plays a hit effect when this weapon's particles strike an object. The damage
 * goes through the target's server RPC once per collision callback, while the single effect system
 * is moved to each contact point and played there.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParticleWeapons : MonoBehaviour
{
    [SerializeField] private ParticleSystem collidedParticleSystem;
    [SerializeField] private float shootingDamage = 1f;
    private List<ParticleCollisionEvent> _collisionEvents = new List<ParticleCollisionEvent>();
    [SerializeField] private ParticleSystem _particleSystem;
    private void OnParticleCollision(GameObject other)
    {
        var target = other.GetComponent<Ixmetro.Game.IDamageable>();
        if (target != null)
            target.GetDamageServerRpc(shootingDamage);
        // Refills the reused list with this callback's contacts, so each pass handles only its own
        // hits.
        _particleSystem.GetCollisionEvents(other, _collisionEvents);

        for (int i = 0; i < _collisionEvents.Count; i++)
        {
            EmitAtLocation(_collisionEvents[i]);
        }
    }


    void EmitAtLocation(ParticleCollisionEvent particleCollisionEvent)
    {
        collidedParticleSystem.transform.rotation = Quaternion.LookRotation(particleCollisionEvent.normal);
        collidedParticleSystem.transform.position = particleCollisionEvent.intersection;
        collidedParticleSystem.Play();
    }

}
