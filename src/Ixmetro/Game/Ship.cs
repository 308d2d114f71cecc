/*
 * Runs a player ship on the network: movement from the rotation and movement values of its Actor
 * base, gun and torpedo firing shared through network booleans, networked health with server-side
 * damage, and a model assembled at runtime from a build string. Start asks the server to revive
 * the ship and, for remote ships only, attaches a health bar and a name label that Update turns
 * toward the camera. Shooting forwards mouse buttons to the server on plain clients or writes them
 * directly on a host, then every instance reads the shared flags to spawn torpedoes and set bullet
 * emission. BuildShipFromString chains parts from Factory.LoadedHardModules along their nodes and
 * moves the torpedo spawn point, bullet emitter and local camera behind the result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Ixmetro.Game.UI;
using Ixmetro.ShipDesigner;
using Ixmetro.ShipDesigner.ShipDatastructure;
using MLAPI;
using MLAPI.NetworkVariable;
using MLAPI.Messaging;

namespace Ixmetro.Game
{
    public class Ship : Actor, IDamageable
    {
        [SerializeField]
        float pitchRange = 45;
        [SerializeField]
        private ParticleSystem bulletParticleSystem;
        [SerializeField]
        private GameObject torpedoModel;
        [SerializeField]
        private GameObject _shipPartPrefab;


        /// <summary>
        /// Cached by InitParticleSystemEmission; Shooting writes its rateOverTime, so that call has
        /// to come before Shooting.
        /// </summary>
        private ParticleSystem.EmissionModule _em;

        /// <summary>
        /// Written by the server, either directly on a host or through the ServerRpcs below, and
        /// read by every instance in Shooting.
        /// </summary>
        private NetworkVariableBool _localPlayerIsFiringTorpedo = new NetworkVariableBool(false);
        private NetworkVariableBool _localPlayerIsShooting = new NetworkVariableBool(false);
        /// <summary>
        /// BuildShipFromString(old, new) matches the OnValueChanged delegate shape for this string.
        /// </summary>
        protected NetworkVariableString _shipBuildDataNetwork = new NetworkVariableString(new NetworkVariableSettings { WritePermission = NetworkVariablePermission.OwnerOnly }, "");

        /// <summary>
        /// Created in Start only for ships that are not the local player; Update uses it for
        /// exactly those ships.
        /// </summary>
        protected GameObject _nameSign;
        

        protected Rigidbody rb;
        
        [SerializeField]
        protected GameObject _modelHolder;

        [SerializeField]
        [Header("Health")]
        [Space(10)]
        [Space(2)]
        protected float _startLivePoints;


        [SerializeField]
        private GameObject _healthBarPrefab;

        [SerializeField]
        private Vector3 _healthBarOffset;

        /// <summary>
        /// Stays null on the local player's ship because Start only builds it for remote ships;
        /// ShowHealthBar checks for that.
        /// </summary>
        protected HealthBar _healthBar;
        #region Name

        [SerializeField]
        [Header("Name Display")]
        [Space(10)]
        [Space(2)]
        private Vector3 _nameOffset = new Vector3(0, 2, 0);


        [SerializeField]
        private NetworkVariableString displayName = new NetworkVariableString();

        public string DisplayName
        {
            get
            {
                return displayName.Value;
            }

            // Only setPlayerNameServerRpc assigns this. The direct TextMesh update covers the
            // instance running the RPC, and other instances follow through the OnValueChanged
            // handler added in Start.
            private set
            {
                displayName.Value = value;
                if (_nameSign != null)
                {
                    TextMesh textMesh = _nameSign.GetComponent<TextMesh>();
                    if (textMesh != null)
                        textMesh.text = value;
                }
            }
        }

        #endregion

        #region Torpedo

        [Space(10)]
        [Header("Torpedos")]
        [Space(2)]
        [SerializeField]
        private Vector3 _torpedoSpawnOffset = new Vector3(0, -0.2f, 3);

        [SerializeField]
        private float _torpedoShootingDelay = 1;

        /// <summary>
        /// Local cooldown flag that is not networked; each instance runs its own
        /// TorpedoShootingDelay to clear it.
        /// </summary>
        private bool _delayIsActive;
        #endregion
        #region Life
        protected NetworkVariableBool _isAlive = new NetworkVariableBool(new NetworkVariableSettings { WritePermission = NetworkVariablePermission.OwnerOnly }, true);

        /// <summary>
        /// The initial 100 is replaced by _startLivePoints when reviveServerRpc runs from Start.
        /// </summary>
        protected NetworkVariableFloat _lifePoints = new NetworkVariableFloat(100);
        public NetworkVariable<float>.OnValueChangedDelegate OnLifePointsChanged
        {
            get { return _lifePoints.OnValueChanged; }
            set { _lifePoints.OnValueChanged = value; }
        }

        public float StartLifePoints
        {
            get { return _startLivePoints; }
        }

        public bool IsAlive
        {
            get { return _isAlive.Value; }
        }
        public float LifePoints
        {
            get { return _lifePoints.Value; }
        }

        
        #endregion

        protected virtual void Update()
        {
            // Copies the main camera's rotation onto the label so it reads face-on; the local
            // player's ship has no label.
            if (!IsLocalPlayer)
                _nameSign.transform.rotation = Camera.main.transform.rotation;
        }
       
        protected virtual void Start()
        {
            rb = GetComponent<Rigidbody>();      
            // Resets life points to _startLivePoints and marks the ship alive on the server each
            // time the ship starts.
            reviveServerRpc();            

            if (!this.IsLocalPlayer)
            {
                GameObject healthBarobj = Instantiate(_healthBarPrefab);
                healthBarobj.transform.SetParent(gameObject.transform);
                healthBarobj.transform.localPosition = _healthBarOffset;
                _healthBar = healthBarobj.GetComponent<HealthBar>();
                _healthBar.Target = this;

                // Create the label in game and attach to the game object
                _nameSign = new GameObject("player_label");
                TextMesh tm = _nameSign.AddComponent<TextMesh>();
                tm.text = DisplayName;
                // The text set above is only a snapshot, so this handler keeps the label current
                // when the networked name changes later.
                displayName.OnValueChanged += (oldName, newName) => tm.text = newName;

                tm.color = new Color(0.8f, 0.8f, 0.8f);
                tm.fontStyle = FontStyle.Bold;
                tm.alignment = TextAlignment.Center;
                tm.anchor = TextAnchor.MiddleCenter;
                tm.characterSize = .065f;
                tm.fontSize = 60;

                // Parented to the ship so the label follows it at _nameOffset.
                _nameSign.transform.parent = gameObject.transform;

                _nameSign.transform.localPosition = _nameOffset;
            }
        }

        protected virtual void Awake()
        {
            // Paired with RemoveShip in OnDestroy, so the ship stays registered for its whole
            // lifetime, including when GetDamageServerRpc destroys it.
            TeamManager.AddShip(this);
        }

        protected virtual void OnDestroy()
        {
            TeamManager.RemoveShip(this);
        }

        public virtual void ShowModel(bool status)
        {
            _modelHolder.SetActive(status);
        }

        public virtual void ShowHealthBar(bool status)
        {
            if( _healthBar != null)
            {
                _healthBar.gameObject.SetActive(status);
            }
        }

        #region Networking

        /// <summary>
        /// Rotation runs first so that Thrust builds velocity from the updated forward, right and
        /// up axes.
        /// </summary>
        public void Movement()
        {
            RotationOfPlayer();
            Thrust();
        }


        [ServerRpc]
        public void reviveServerRpc()
        {
            _lifePoints.Value = _startLivePoints;
            _isAlive.Value = true;
        }

        public void Shooting()
        {
            if (IsLocalPlayer)
            {
                // Plain clients forward the button states (0 for the gun, 1 for torpedoes) by
                // ServerRpc, while a host or server writes the flags itself.
                if (!IsHost && !IsServer)
                {
                    setIsShootingServerRpc(Input.GetMouseButton(0));
                    setIsFiringTorpedoServerRpc(Input.GetMouseButton(1));
                }
                else
                {
                    _localPlayerIsShooting.Value = Input.GetMouseButton(0);
                    _localPlayerIsFiringTorpedo.Value = Input.GetMouseButton(1);
                }
            }

            // Runs on every instance that sees the flag, so each one instantiates its own torpedo
            // copy and runs its own cooldown; holding the button fires once per
            // _torpedoShootingDelay.
            if(_localPlayerIsFiringTorpedo.Value && !_delayIsActive)
            {
                _delayIsActive = true;

                StartCoroutine(TorpedoShootingDelay());
                // The reload animation is shown only in the owning player's UI.
                if (IsLocalPlayer)
                    IngameUIController.Instance.StartReloadTorpedoAnimation(_torpedoShootingDelay);

                GameObject go = Instantiate(torpedoModel, transform.TransformPoint(_torpedoSpawnOffset), transform.rotation);
                go.GetComponent<SimpleTorpedo>().firingShip = this;
            }
                

            // Emits 10 particles per second while the gun flag is set and none otherwise.
            _em.rateOverTime = _localPlayerIsShooting.Value ? 10.0f : 0.0f;
        }

        /// <summary>
        /// RequireOwnership is false, so any client may call this for the ship, unlike
        /// setIsFiringTorpedoServerRpc.
        /// </summary>
        [ServerRpc(RequireOwnership = false)]
        protected void setIsShootingServerRpc(bool value)
        {
            _localPlayerIsShooting.Value = value;
        }

        [ServerRpc]
        protected void setIsFiringTorpedoServerRpc(bool value)
        {
            _localPlayerIsFiringTorpedo.Value = value;
        }

        [ServerRpc]
        protected void setPlayerNameServerRpc(string name)
        {
            DisplayName = name;
        }


        public void InitParticleSystemEmission()
        {
            _em = bulletParticleSystem.emission;
        }

        [ServerRpc]
        public virtual void GetDamageServerRpc(float damageAmount)
        {
            // Rejects negative amounts and NaN, because the negated >= is true for both.
            if (!(damageAmount >= 0))
                return;

            _lifePoints.Value -= damageAmount;
            // Life points can drop below zero, so the check uses <= rather than equality. For
            // example, 30 life points minus 50 damage gives -20, which still marks the ship dead
            // and destroys it on the server.
            if (_lifePoints.Value <= 0)
            {
                _isAlive.Value = false;
                Destroy(gameObject);
            }
        }
        #endregion

        /// <summary>
        /// ShipRotation.y drives pitch (negated) and ShipRotation.x drives yaw, each scaled by
        /// frame time and RotationSpeed, then added to the current Euler angles; roll is always
        /// reset to 0.
        /// </summary>
        private void RotationOfPlayer()
        {
            //Calculate Rotation by Joystickinput
            float xRotation = -ShipRotation.y * Time.deltaTime * RotationSpeed;
            float yRotation = (ShipRotation.x) * Time.deltaTime * RotationSpeed;

            //Clamp the x-rotation so that the player cant turn up or down.
            xRotation += transform.rotation.eulerAngles.x;
            // eulerAngles.x lies in 0..360, so it is mapped into -180..180 before clamping. For
            // example, 350 becomes -10, and with pitchRange 45 a total of 60 is clamped to 45.
            if (xRotation > 180)
                xRotation -= 360;

            xRotation = Mathf.Clamp(xRotation, -pitchRange, pitchRange);

            //Create helper Variable for next operation
            yRotation += transform.rotation.eulerAngles.y;

            //Apply new Rotation to the objects transform.
            transform.rotation = Quaternion.Euler(xRotation, yRotation, 0);
        }

        private void Thrust()
        {
            // Velocity is replaced on every call rather than added to, so zero input stops the
            // ship at once. freezeRotation stops physics from turning the body and leaves rotation
            // to RotationOfPlayer.
            rb.velocity = ((transform.forward * ForwardMovement * ForwardOrBackwardSpeed(ForwardMovement)) + (transform.right * SidewardMovement * SidewardSpeed) + (transform.up * UpwardMovement * UpwardSpeed));
            rb.freezeRotation = true;
        }

        /// <summary>
        /// Zero counts as forward; because the result multiplies ForwardMovement, the choice only
        /// matters for negative input.
        /// </summary>
        private float ForwardOrBackwardSpeed(float forwardMovement)
        {
            if (forwardMovement >= 0)
                return Speed;
            else
                return BackwardSpeed;
        }

        /// <summary>
        /// Ignores the old value and rebuilds from the new one.
        /// </summary>
        protected void BuildShipFromString(string oldShipBuildData, string newShipBuildData)
        {
            Debug.Log("BuildShipFromString");
            BuildShipFromString(newShipBuildData);
        }

        protected void BuildShipFromString(string shipBuildData)
        {
            Debug.Log("called BuildShipFromString");
            if (string.IsNullOrEmpty(shipBuildData))
            {
                Debug.LogWarning($"The ship couldn't be loaded because it was empty: '{shipBuildData}'");
                return;
            }

            // gameObjects starts as the current model parts, which are destroyed at the end;
            // gameObjectsAdded collects the parts built in this pass.
            List<GameObject> gameObjects = new List<GameObject>();
            List<GameObject> gameObjectsAdded = new List<GameObject>();
            Vector3 position = Vector3.zero;
            Vector3 backPosition = Vector3.zero;


            //Remove the attached Model
            for (int i = 0; i < _modelHolder.transform.childCount; i++)
            {
                gameObjects.Add(_modelHolder.transform.GetChild(i).gameObject);
            }

            // Entries have the form category:type separated by commas.
            string[] components = shipBuildData.Split(',');
            
            for (int i = 0; i < components.Length; i++)
            {
                string entry = components[i];

                // A blank entry or a lone ':' stops parsing, so a trailing comma is harmless.
                if (string.IsNullOrWhiteSpace(entry) || entry == ":")
                    break;

                string categorie = entry.Split(':')[0];
                string type = entry.Split(':')[1];

                if (!Factory.LoadedHardModules.ContainsKey(categorie))
                {
                    Debug.LogWarning($"There are no modules loaded in the categorie '{categorie}'");
                    // For an unknown category or type, the parts added so far are queued for
                    // destruction instead of the old ones, so the previous model stays in place.
                    gameObjects = gameObjectsAdded;
                    break;
                }

                if (!Factory.LoadedHardModules[categorie].ContainsKey(type))
                {
                    Debug.LogWarning($"There are no module loaded with the type '{type}' in the categorie {categorie}'");
                    gameObjects = gameObjectsAdded;
                    break;
                }

                HardModule hardModuleToAdd = Factory.LoadedHardModules[categorie][type];

                

                // Each later part is shifted so that its front node meets the previous part's back
                // node. For example, a first back node at x=2 followed by a front node at x=-1
                // places the second part at x=3. The first part stays at the origin and only
                // records backPosition.
                if(i > 0)
                {
                    position -= hardModuleToAdd.PositionFrontNode;
                }
                else
                {
                    if(hardModuleToAdd.NodeTypeFront == null)
                    {
                        backPosition = hardModuleToAdd.PositionBackNode;
                    }
                    else
                    {
                        backPosition = hardModuleToAdd.PositionFrontNode * -1;
                    }

                }

                GameObject go = Instantiate(_shipPartPrefab);
                go.transform.SetParent(_modelHolder.transform);
                go.GetComponent<MeshFilter>().mesh = hardModuleToAdd.Mesh;
                go.GetComponent<MeshRenderer>().materials = hardModuleToAdd.Materials;
                go.GetComponent<MeshCollider>().sharedMesh = hardModuleToAdd.Mesh;
                go.GetComponent<MeshCollider>().convex = true;
                go.transform.localPosition = position;
                go.transform.localRotation = Quaternion.Euler(Vector3.zero);
                gameObjectsAdded.Add(go);

                // Without a back node the position does not advance, so the next part is placed by
                // its own front offset alone.
                if(hardModuleToAdd.NodeTypeBack != null)
                    position += hardModuleToAdd.PositionBackNode;



                // The scale of 100 is applied only to the part's own transform; the node offsets
                // above are used unscaled.
                go.transform.localScale = new Vector3(100, 100, 100);

            }

            // Recenters the holder: it moves down by half the accumulated y and shifts along z by
            // half the accumulated x.
            _modelHolder.transform.localPosition = new Vector3(0, (position.y / 2) * (-1), position.x / 2);

            foreach (var item in gameObjects)
            {
                Destroy(item);
            }

            // For example, a holder z of 1.5 and a backPosition.x of 2 give 3.6. The torpedo spawn
            // then sits at z 4.4, and the bullet emitter at z 3.6, one unit lower.
            float newBackOffset = _modelHolder.transform.localPosition.z + backPosition.x + 0.1f;

            _torpedoSpawnOffset = new Vector3(0, -0.5f, newBackOffset + 0.8f);
            bulletParticleSystem.transform.localPosition = new Vector3(0, -1, newBackOffset);

            // The camera is moved only for the local player's own ship.
            if (IsLocalPlayer)
                Camera.main.transform.localPosition = new Vector3(0, 0, newBackOffset);
        }

        IEnumerator TorpedoShootingDelay()
        {
            yield return new WaitForSeconds(_torpedoShootingDelay);
            // Clears the flag so that the next torpedo can fire once _torpedoShootingDelay seconds
            // have passed.
            _delayIsActive = false;
        }
    }
}
