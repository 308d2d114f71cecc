/*
 * Runs a player-controlled networked ship. Start wires up the health bar, the death handler and,
 * for the local player only, the camera, the name and ship-data uploads. Ship layout flows from
 * the local mothership UI through WriteShipBuildDataServerRpc into _shipBuildDataNetwork, and
 * every copy rebuilds itself from that variable's change event. Damage is applied on the server,
 * and the resulting _isAlive change triggers respawn on the owning client. Targeting keeps one
 * _target, set by cycling TeamManager.ShipsList or by a mouse raycast, and Update drops it once it
 * drifts out of range.
 */
using System.Collections.Generic;
using UnityEngine;
using Ixmetro.UI;
using Ixmetro.Game.UI;
using MLAPI.NetworkVariable;
using MLAPI.Messaging;
using UI.MainMenu;
namespace Ixmetro.Game
{
    public class Player : Ship
    {
        public static GameObject localPlayerInstance; // only relevant for local player, to get componenents easily and to check for exsistence

        // targeting
        private Camera mainCamera;
        /// <summary>
        /// One distance serves as the lock-on range, the line-of-sight ray length and, plus 50, the
        /// range at which Update drops the target.
        /// </summary>
        [SerializeField] private float _maxSearchDistance = 500f;
        /// <summary>
        /// Cursor into TeamManager.ShipsList, so each aimNextTarget call resumes after the last
        /// ship tried.
        /// </summary>
        private LinkedListNode<Ship> _targetNode; //Needed for the GetTargetList-functionality
        private Ship _target; //The actual target that's currently focused

        private RespawnController respawnScript;

        //  Camera
        [SerializeField] private Vector3 _cameraOffset;

        [SerializeField] private ParticleSystem _playerMovementBubbles;

        protected override void Awake()
        {
            base.Awake();
            // Only the owning client's object is published, so other code sees only its own ship
            // through localPlayerInstance.
            if (IsLocalPlayer)
            {
                localPlayerInstance = gameObject;
            }
            
        }

        protected override void Start()
        {
            base.Start();

            _healthBar = HealthBarController.Instance.addNewHealthBar(this);

            _isAlive.OnValueChanged += handleDeath;
            InitParticleSystemEmission();

            respawnScript = GetComponent<RespawnController>();

            if (IsLocalPlayer)
            {
                mainCamera = Camera.main;
                // Parenting the main camera makes it follow the ship with _cameraOffset kept in
                // local space.
                mainCamera.transform.parent = gameObject.transform;
                mainCamera.transform.localPosition = _cameraOffset;

                setPlayerNameServerRpc(PlayerPrefs.GetString(StartOrJoinServer.PlayerPrefsNameKey));

                //show missile count in UI
                IngameUIController.Instance.Target = this;

                // Each ship-data edit from the mothership UI is sent to the server rather than
                // applied locally.
                MotherShipUIController.Instance.OnShipDataChanged += (object sender, string newShipData) => { WriteShipBuildDataServerRpc(newShipData); };
                Debug.Log("finished Mothership delegate");
            }
            else
            {
                // Remote copies build from the value already synced, since no change event fires
                // for data set before they subscribed.
                BuildShipFromString(_shipBuildDataNetwork.Value);
                if(_healthBar != null)
                {
                    _healthBar.IsFriendly = true;
                }
            }
            // Subscribed for every copy, so the local player also rebuilds when its own uploaded
            // data returns from the server.
            _shipBuildDataNetwork.OnValueChanged += BuildShipFromString;
        }

        [ServerRpc]
        private void WriteShipBuildDataServerRpc(string data)
        {
            if (NetworkManager == null || NetworkManager.IsListening == false)
            {
                return;
            }
            _shipBuildDataNetwork.Value = data;
            //the delegate of this variable in the local version will take care of building the received data string.
        }

        private void FixedUpdate()
        {
            if (IsLocalPlayer)
            {
                ///Movement only on local player
                Movement();
            }
        }

        protected override void Update()
        {
            base.Update();
            Shooting();

            //Deaggro from far away enemies
            if (_target != null && Vector3.Distance(transform.position, _target.transform.position) > _maxSearchDistance + 50)
            {
                _target = null;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        #region ServerRpc
        /// <summary>
        /// Any client may call this, so the server validates input itself.
        /// </summary>
        [ServerRpc(RequireOwnership = false)]
        public override void GetDamageServerRpc(float damageAmount)
        {
            if (NetworkManager == null || NetworkManager.IsListening == false)
            {
                return;
            }
            // Written as a negated comparison so NaN, for which every comparison is false, is
            // rejected together with negative amounts.
            if (!(damageAmount >= 0))
                return;

            _lifePoints.Value -= damageAmount;
            // Example: 30 life points and a 40 hit leave -10, which marks the ship dead and stops
            // its bubbles.
            if (_lifePoints.Value <= 0)
            {
                _isAlive.Value = false;
                _playerMovementBubbles.Stop(true);
            }           
        }

        //handles ingame business of respawn like setting position/ rotation 
        private void handleDeath(bool oldValue, bool newValue)
        {
            // Respawn is run only by the owning client, once the alive flag turns false.
            if (IsLocalPlayer && newValue == false)
            {
                respawnScript.HandleRespawn(5f);
            }
        }
        #endregion

        #region Targeting functions
        //cycle through all ships on the enemy team
        private void aimNextTarget()
        {
            // Wraps to the first ship when nothing is selected yet or the cursor sits on the last
            // one.
            if (_targetNode == null || _targetNode == TeamManager.ShipsList.Last)
            {
                _targetNode = TeamManager.ShipsList.First;
            }
            else
            {
                _targetNode = _targetNode.Next;
            }

            RaycastHit hit;
            /// Player can only lock target in the enemy faction
            /// A player can only aim at an enemy he can see
            if (_targetNode.Value.GetComponent<EnemyShipOne>() && Vector3.Distance(transform.position, _targetNode.Value.transform.position) <= _maxSearchDistance
                && Physics.Raycast(transform.position, _targetNode.Value.transform.position - transform.position, out hit, _maxSearchDistance) && 
                hit.collider.GetComponent<Ship>() == _targetNode.Value)
            {
                _target = _targetNode.Value;
            }
        }

        private void setLocalCameraPosition(Vector3 localPosition)
        {
            mainCamera.transform.localPosition = localPosition;
        }

        /// Method aims the target nearest to the mouse
        private void aimMouseTarget()
        {
            Vector3 playerToMouse = Input.mousePosition;
            // A z of 1 makes ScreenToWorldPoint return a point one unit in front of the camera.
            playerToMouse.z = 1.0f;
            playerToMouse = Camera.main.ScreenToWorldPoint(playerToMouse);
            RaycastHit hit;

            if (Physics.Raycast(playerToMouse + (Vector3.back * 10), playerToMouse, out hit, _maxSearchDistance))
            {
                Ship mouseTarget = hit.collider.GetComponent<Ship>();
                // A miss or a collider without a Ship leaves the current target unchanged.
                if (mouseTarget != null)
                {
                    _target = mouseTarget;
                }
            }
        }
        #endregion 

    }


}
