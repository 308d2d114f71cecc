/*
 * Stores a networked actor's tuning speeds and its current movement inputs. The speeds are
 * serialized fields so they can be set in the inspector, and they are protected so derived classes
 * can read them directly. The inputs are plain values that other components write each frame: a 2D
 * rotation direction plus forward, sideward and upward amounts. Every property passes values
 * straight through without clamping.
 */
using UnityEngine;
using MLAPI;
using MLAPI.Messaging;

namespace Ixmetro.Game
{
    public class Actor : NetworkBehaviour
    {
        // Start is called before the first frame update
        private void Start()
        {

        }

        // Update is called once per frame
        private void Update()
        {
        }

        [SerializeField]
        protected float _forwardSpeed = 0.1f;

        [SerializeField]
        protected float _backwardSpeed = 0.01f;

        [SerializeField]
        protected float _sidewardSpeed = 0.05f;

        [SerializeField]
        protected float _upwardSpeed = 0.05f;

        [SerializeField]
        protected float _rotationSpeed = 10f;

        /// <summary>
        /// Speed is another name for the forward speed; there is no separate field behind it.
        /// </summary>
        public float Speed { get => _forwardSpeed; set => _forwardSpeed = value; }


        public float SidewardSpeed { get => _sidewardSpeed; set => _sidewardSpeed = value; }

        /// <summary>
        /// Shown writers use two kinds of values: EnemyShipOne sets a unit direction (up, down,
        /// left, right) or zero, and InputController sets a cursor offset with each axis strictly
        /// between -1 and 1.
        /// </summary>
        private Vector2 _shipRotation;
        public Vector2 ShipRotation { get => _shipRotation; set => _shipRotation = value; }

        private float _forwardMovement;

        public float ForwardMovement { get => _forwardMovement; set => _forwardMovement = value; }

        private float _sidewardMovement;

        public float SidewardMovement { get => _sidewardMovement; set => _sidewardMovement = value; }

        private float _upwardMovement;

        public float UpwardMovement { get => _upwardMovement; set => _upwardMovement = value; }

        public float BackwardSpeed { get => _backwardSpeed; set => _backwardSpeed = value; }

        public float UpwardSpeed { get => _upwardSpeed; set => _upwardSpeed = value; }

        public float RotationSpeed { get => _rotationSpeed; set => _rotationSpeed = value; }
    }
}
