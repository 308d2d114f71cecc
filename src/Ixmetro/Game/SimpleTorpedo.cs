/*
 * Homing torpedo that flies forward each frame, locks onto the nearest ship other than its
 * shooter, and explodes on contact or when its lifetime runs out. Update drives movement while
 * _isAlive is true. A collision or the SelfDestruct coroutine calls StartExplosion, which clears
 * _isAlive, plays effects, hides the model and schedules destruction of the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Ixmetro.Game
{
    public class SimpleTorpedo : MLAPI.NetworkBehaviour
    {
        public Ship firingShip;
        private GameObject _Target;
        [SerializeField] private float maxSearchDistance = 500f;
        [SerializeField] private float torpedoSpeed = 20f;
        [SerializeField] private float turnSpeed = 1f;

        [SerializeField] private float torpedoLifeTime = 6f;
        [SerializeField] private float collisionDelay = 0.1f;
        [SerializeField] private float damageAmount = 10f;
        /// <summary>
        /// Set true in Start and false once StartExplosion runs; it gates movement, collisions and
        /// the lifetime timeout so the explosion happens at most once.
        /// </summary>
        private bool _isAlive;

        [SerializeField] private GameObject modelHolder;
        [SerializeField] private ParticleSystem torpedoExplosion;
        [SerializeField] private ParticleSystem torpedoMovementBubbles;

        void Start()
        {
            _isAlive = true;
            this.StartCoroutine(this.SelfDestruct());
            firingShip.Equals(typeof(Player));
        }

        void Update()
        {
            if (!_isAlive) return;
            TorpedoMovement();
        }

        void OnCollisionEnter(Collision collision)
        {
            if (!_isAlive) return;
            var damageable = collision.gameObject.GetComponent<IDamageable>();
            if (damageable != null)
            {
                // Damage is requested through the target's server RPC; the torpedo explodes on any
                // collision, damageable or not.
                damageable.GetDamageServerRpc(damageAmount);
            }
            this.StartExplosion();
        }

        private void TorpedoMovement()
        {
            if (_Target != null)
            {
                // Turns at most turnSpeed * deltaTime radians per frame, e.g. 1 * 0.02 = 0.02
                // radians at 50 frames per second, so the torpedo curves toward the target rather
                // than snapping.
                transform.forward = Vector3.RotateTowards(transform.forward, _Target.transform.position - transform.position, turnSpeed * Time.deltaTime, 0.0f);
            }
            transform.position += transform.forward * torpedoSpeed * Time.deltaTime;

            // The search runs only while no target is locked: it picks the closest ship strictly
            // nearer than maxSearchDistance, skipping the shooter.
            if (_Target == null)
            {
                float minDistance = maxSearchDistance;

                foreach (Ship ship in TeamManager.ShipsList)
                {
                    if (ship == firingShip)
                    {
                        continue;
                    }
                    float dist = Vector3.Distance(ship.transform.position, transform.position);
                    if (dist < minDistance)
                    {
                        minDistance = dist;
                        _Target = ship.gameObject;
                    }
                }
            }
        }

        private void StartExplosion()
        {
            _isAlive = false;
            torpedoExplosion.Play();
            torpedoMovementBubbles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            this.setTorpedoInvisible();
            this.StartCoroutine(this.SelfDestructAfterEffectsDone());
        }

        private IEnumerator SelfDestruct()
        {
            yield return new WaitForSeconds(torpedoLifeTime);
            if (_isAlive)
            {
                this.StartExplosion();
            }
        }

        private IEnumerator SelfDestructAfterEffectsDone()
        {
            // Waits a fixed six seconds so the explosion and bubble particles can finish before
            // the object is removed.
            yield return new WaitForSeconds(6f);
            Destroy(this.gameObject);
        }

        private void setTorpedoInvisible()
        {
            modelHolder.SetActive(false);
        }
    }
}
