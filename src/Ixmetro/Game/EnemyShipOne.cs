/*
 * Drives a hostile ship each frame. It picks the nearest living Player and chases it when that
 * player is within detection range and the first thing a ray toward it hits is a Player; otherwise
 * it loops through a list of waypoints. Chasing and patrolling both go through MyPathfinding,
 * which either steers around obstacles found by four forward rays or hands off to MoveToTarget.
 * Steering sets ShipRotation and ForwardMovement, MoveToTarget also turns the transform itself,
 * and firing is switched through a server RPC. The chosen target and the waypoint index carry over
 * from frame to frame.
 */
using MLAPI.Messaging;
using UnityEngine;
using UnityEngine.Serialization;

namespace Ixmetro.Game
{
    public class EnemyShipOne : Ship
    {
        /// <summary>
        /// Visited in array order and wrapped back to the first entry; patrolling needs at least
        /// two entries, otherwise the ship stops.
        /// </summary>
        [SerializeField]
        [Tooltip("empty gameobject that determen the way the enemy controlls")]
        [Header("Waypoints")]
        private GameObject[] wayPoints;
        /// <summary>
        /// Advances when the ship is within wayPointToleranz of the current waypoint, and wraps to
        /// 0 after the last one.
        /// </summary>
        private int wayPointIndex;

        /// <summary>
        /// FormerlySerializedAs keeps inspector values saved under the old name. This distance
        /// limits chasing and is also the length of the line-of-sight ray.
        /// </summary>
        [FormerlySerializedAs("detectionDistance"), SerializeField]
        private float _detectionDistance = 30;

        /// <summary>
        /// Radius inside which MoveToTarget fires at a player, and the length of all four obstacle
        /// rays in MyPathfinding.
        /// </summary>
        [FormerlySerializedAs("shootingDistance"), SerializeField]
        private float _shootingDistance = 20;

        /// <summary>
        /// Closer than this to a player, the ship stops moving forward but keeps turning and
        /// firing.
        /// </summary>
        [SerializeField, FormerlySerializedAs("stopDistance")]
        private float _stopDistance = 1;

        /// <summary>
        /// A waypoint counts as reached once the distance to it is at most this value, for example
        /// 2 units.
        /// </summary>
        [SerializeField]
        private float wayPointToleranz = 2;

        public float DetectionDistance { get => _detectionDistance; set => _detectionDistance = value; }
        public float ShootingDistance { get => _shootingDistance; set => _shootingDistance = value; }
        public float StopDistance { get => _stopDistance; set => _stopDistance = value; }

        /// <summary>
        /// The GameObject of the chosen Player. It is kept between frames, cleared when that player
        /// dies, and replaced when a living player is strictly nearer.
        /// </summary>
        private GameObject target;
        private Player[] currentPlayers;

        /// <summary>
        /// Sideways and vertical offset of the four parallel obstacle rays from the ship's centre.
        /// </summary>
        private float rayCastOffset = 2;
        private float angleTolerance = 20;
        protected override void Start()
        {
            // Marks the health bar as hostile and tints the name sign red, then sends an initial
            // "not shooting" flag so the ship does not start out firing.
            base.Start();
            _healthBar.IsFriendly = false;
            _nameSign.GetComponent<TextMesh>().color = Color.red;
            InitParticleSystemEmission();
            Fire(false);
            RotationSpeed = _rotationSpeed;
            Speed = _forwardSpeed;
        }

        // Update is called once per frame
        protected override void Update()
        {
            // FindEnemyOfThisEnemy runs first so that the target, firing flag and movement values
            // it sets are already current when Shooting and Movement are called in the same frame.
            base.Update();
            FindEnemyOfThisEnemy();
            Shooting();
            Movement();
        }
        private void OnDrawGizmosSelected()
        {
            //
            // Hier werden die Reichweite-Gizmos gezeichnet
            //
            Gizmos.color = Color.red;
            // Only the detection radius is drawn, and only while the object is selected in the
            // editor.
            Gizmos.DrawWireSphere(this.transform.position, _detectionDistance);
        }
        /// <summary>
        /// These four helpers and StopMoving only set ShipRotation and ForwardMovement; they never
        /// move the transform themselves.
        /// </summary>
        private void MoveDown()
        {
            ShipRotation = Vector2.down;
            ForwardMovement = 1;
        }

        private void MoveLeft()
        {
            ShipRotation = Vector2.left;
            ForwardMovement = 1;
        }

        private void MoveRight()
        {
            ShipRotation = Vector2.right;
            ForwardMovement = 1;
        }

        private void MoveUp()
        {
            ShipRotation = Vector2.up;
            ForwardMovement = 1;
        }

        private void StopMoving()
        {
            ForwardMovement = 0;
            ShipRotation = Vector2.zero;
        }

        private void MoveVorwordAndFire()
        {
            ForwardMovement = 1;

            ShipRotation = Vector2.zero;

            Fire(true);
        }

        private void Fire(bool status)
        {
            // Each call sends the flag to the server again. MoveToTarget calls this on every frame
            // it runs, so the flag is resent every frame.
            setIsShootingServerRpc(status);
        }

        private void FindEnemyOfThisEnemy()
        {
            // The scene is searched on every frame. With no players present nothing below runs, so
            // the ship keeps whatever movement values it had before and does not patrol.
            currentPlayers = FindObjectsOfType<Player>();

            if (currentPlayers.Length >= 1)
            {
                // A dead target is dropped first so that the loop can pick a living one.
                if (target != null && !target.GetComponent<Player>().IsAlive)
                {
                    target = null;
                }

                // The first living player fills an empty target, and after that a living player
                // replaces it only if strictly nearer. Example: a target at 15 units with players
                // at 10 then 12 ends up at 10, because 12 is not nearer than 10.
                for (int i = 0; i < currentPlayers.Length; i++)
                {
                    if (target == null && currentPlayers[i].GetComponent<Player>().IsAlive)
                    {
                        target = currentPlayers[i].gameObject;
                    }

                    else if (target != null
                        && Vector3.Distance(this.transform.position, currentPlayers[i].transform.position) < Vector3.Distance(this.transform.position, target.transform.position)
                        && currentPlayers[i].GetComponent<Player>().IsAlive)
                    {
                        target = currentPlayers[i].gameObject;
                    }

                }

                // Chase only when within detection range and the ray toward the target first hits
                // something with a Player component, which may be a different player. Example: a
                // target 25 away with a wall at 10 and a range of 30 leads to patrolling.
                if (target != null && Vector3.Distance(this.transform.position, target.transform.position) <= _detectionDistance)
                {
                    RaycastHit hit;

                    if (Physics.Raycast(this.transform.position, target.transform.position - this.transform.position, out hit, _detectionDistance))
                    {
                        if (hit.transform.GetComponent<Player>())
                        {
                            MyPathfinding(target.transform);
                        }
                        else
                        {
                            Patroll();
                        }
                    }
                    else
                    {
                        Patroll();
                    }
                }
                else
                {
                    Patroll();
                }
            }
        }

        private void Patroll()
        {
            // The index is advanced before pathfinding, so the ship heads for the next waypoint as
            // soon as the current one is within tolerance. With 3 waypoints, reaching index 2
            // sends it back to 0.
            if (wayPoints.Length > 1)
            {

                if (Vector3.Distance(this.transform.position, wayPoints[wayPointIndex].transform.position) <= wayPointToleranz)
                {
                    if (wayPointIndex < wayPoints.Length - 1)
                    {
                        wayPointIndex++;

                    }
                    else
                    {
                        wayPointIndex = 0;
                    }
                }
                MyPathfinding(wayPoints[wayPointIndex].transform);

            }
            else
            {
                StopMoving();
            }
        }

        /// <summary>
        /// Casts four rays forward, parallel to each other, starting below, left, right and above
        /// the centre, each _shootingDistance long. They are checked in that fixed order and the
        /// first hit decides: a non-Player obstacle makes the ship steer the opposite way, while a
        /// Player hit, or no hit at all, goes to MoveToTarget. The parameter hides the target
        /// field.
        /// </summary>
        private void MyPathfinding(Transform target)
        {
            RaycastHit hit, hit2, hit3, hit4;
            Vector3 leftRaycastPosition = transform.position - transform.right * rayCastOffset;
            Vector3 rightRaycastPosition = transform.position + transform.right * rayCastOffset;
            Vector3 upRaycastPosition = transform.position + transform.up * rayCastOffset;

            if (Physics.Raycast(transform.position - transform.up * rayCastOffset, transform.forward, out hit4, _shootingDistance))
            {
                if (hit4.transform.gameObject.GetComponent<Player>() == null)
                {
                    MoveUp();
                    return;
                }
                else
                {
                    MoveToTarget(target);
                    return;
                }
            }

            if (Physics.Raycast(leftRaycastPosition, transform.forward, out hit, _shootingDistance))
            {
                if (hit.transform.gameObject.GetComponent<Player>() == null)
                {
                    MoveRight();
                    return;
                }
                else
                {
                    MoveToTarget(target);
                    return;
                }
            }
            if (Physics.Raycast(rightRaycastPosition, transform.forward, out hit2, _shootingDistance))
            {
                if (hit2.transform.gameObject.GetComponent<Player>() == null)
                {
                    MoveLeft();
                    return;
                }
                else
                {
                    MoveToTarget(target);
                    return;
                }
            }
            if (Physics.Raycast(upRaycastPosition, transform.forward, out hit3, _shootingDistance))
            {
                if (hit3.transform.gameObject.GetComponent<Player>() == null)
                {
                    MoveDown();
                    return;
                }
                else
                {
                    MoveToTarget(target);
                    return;
                }
            }
            else
            {
                MoveToTarget(target);
            }

        }

        /// <summary>
        /// Turns the transform toward the target by at most 1/RotationSpeed radians per call; with
        /// RotationSpeed 10 that is 0.1 rad, about 5.7°. Only Player targets are stopped at or
        /// fired on, so a waypoint always falls into the last branch. With stop distance 1 and
        /// shooting distance 20, a player at 0.5 gives stop and fire, at 12 gives move and fire,
        /// and at 25 gives move without firing. ShipRotation is left as it was.
        /// </summary>
        private void MoveToTarget(Transform target)
        {
            Vector3 directionToTarget = target.position - this.transform.position;
            Vector3 baseForward = this.transform.forward;
            Vector3 newBaseDirection;
            Vector3 newDirectionToTarget;

            if (Vector3.Distance(this.transform.position, target.position) < _stopDistance && target.GetComponent<Player>())
            {

                newBaseDirection = Vector3.RotateTowards(this.transform.forward, directionToTarget, (1 / RotationSpeed), 0.0f);
                this.transform.rotation = Quaternion.LookRotation(newBaseDirection);
                ForwardMovement = 0;
                Fire(true);
            }
            else if (Vector3.Distance(this.transform.position, target.position) <= _shootingDistance && target.GetComponent<Player>())
            {

                newBaseDirection = Vector3.RotateTowards(this.transform.forward, directionToTarget, (1 / RotationSpeed), 0.0f);
                this.transform.rotation = Quaternion.LookRotation(newBaseDirection);
                ForwardMovement = 1;
                Fire(true);
            }
            else
            {
                newDirectionToTarget = Vector3.RotateTowards(this.transform.forward, directionToTarget, (1 / RotationSpeed), 0.0f);
                this.transform.rotation = Quaternion.LookRotation(newDirectionToTarget);
                ForwardMovement = 1;
                Fire(false);
            }
        }
    }
}
