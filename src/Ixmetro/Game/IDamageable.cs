/*
 * Contract for networked objects with life points: alive state, current and starting life, a
 * change callback and a server-side damage request.
 */
using MLAPI;
using MLAPI.Messaging;
using MLAPI.NetworkVariable;
using UnityEngine;

namespace Ixmetro.Game
{
public interface IDamageable
{
    bool IsAlive { get; }
    
    float LifePoints { get; }
    float StartLifePoints { get; }

    NetworkVariable<float>.OnValueChangedDelegate OnLifePointsChanged { get; set; }
    
    [ServerRpc]
    void GetDamageServerRpc(float damageAmount);
}
}
