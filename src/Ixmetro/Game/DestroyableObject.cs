/*
 * Keeps networked health and alive state for a scene object and removes the object once damage
 * brings its life points to zero or below. Awake seeds both network variables from the serialized
 * start value, and GetDamageServerRpc, running on the server, subtracts each hit and destroys the
 * game object when life is exhausted.
 */
using UnityEngine;
using MLAPI;
using MLAPI.NetworkVariable;
using MLAPI.Messaging;

namespace Ixmetro.Game
{
    public class DestroyableObject : NetworkBehaviour, IDamageable
    {
        [SerializeField]
        [Min(0)]
        private float _startLivePoints = 100;
        private NetworkVariableBool _isAlive = new NetworkVariableBool();
        private NetworkVariableFloat _lifePoints = new NetworkVariableFloat();
        public NetworkVariable<float>.OnValueChangedDelegate OnLifePointsChanged
        {
            get { return _lifePoints.OnValueChanged; }
            set { _lifePoints.OnValueChanged = value; }
        }
        public bool IsAlive { get { return _isAlive.Value; } }
        public float LifePoints { get { return _lifePoints.Value; } }
        public float StartLifePoints { get { return _startLivePoints; } }
        [ServerRpc]
        public void GetDamageServerRpc(float damageAmount)
        {
            // The negated comparison rejects NaN as well as negative amounts, because NaN >= 0 is
            // false; a negative value would otherwise heal.
            if (!(damageAmount >= 0))
                return;

            _lifePoints.Value -= damageAmount;
            if (_lifePoints.Value <= 0)
            {
                _isAlive.Value = false;
                Destroy(gameObject);
            }
        }

        private void Awake()
        {
            _isAlive.Value = true;
            _lifePoints.Value = _startLivePoints;
        }
    }
}
