/*
 * Hides, moves and restores a networked ship. disableShip and the first half of RespawnCoroutine
 * turn off the behaviours in scripts, stop the rigidbody, and hide the model and health bar on
 * every client. activateShip and the coroutine's second half switch them back on and call the
 * ship's revive RPC. A host or server calls the client RPC itself, while a client sends the server
 * RPC, which relays the same flag to all clients.
 */
using MLAPI;
using MLAPI.Messaging;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Ixmetro.Game;

public class RespawnController : NetworkBehaviour
{
   //---------------------------------------------
   // variables
   //--------------------------------------------
   public static List<Vector3> spawnPositions = new List<Vector3> { new Vector3(1, 1, 1), new Vector3(2, 2, 2), new Vector3(50, 20, 10), new Vector3(10, 40, 50) };
   private Ship _ship;
   private Renderer[] renderers;
   public Behaviour[] scripts;
   private MeshCollider[] _colliders;
   private Rigidbody _rigidbody;
   //---------------------------------------------
   // functions
   //--------------------------------------------
    void Start()
    {
        // Start caches these components, so the other methods must not run before it.
        _ship = gameObject.GetComponent<Ship>();
        renderers = GetComponentsInChildren<Renderer>();
        _colliders = GetComponentsInChildren<MeshCollider>();
        _rigidbody = GetComponent<Rigidbody>();
    }
	
	    public void disableShip()
    {
        foreach (Behaviour c in scripts)
        {
            c.enabled = false;
        }
        _rigidbody.velocity = Vector3.zero;
        if (IsHost || IsServer) // deactivate for all clients
            showShipClientRpc(false);
        else // deactivate for all clients
            showShipServerRpc(false);
    }
	
	
	public void activateShip()
    {
        foreach (Behaviour c in scripts)
        {
            c.enabled = true;
        }
        _ship.reviveServerRpc();
        if (IsHost || IsServer)
            showShipClientRpc(true);
        else // activate for all clients
            showShipServerRpc(true);
    }

    public void HandleRespawn(float delay)
    {
        StartCoroutine(RespawnCoroutine(delay));
    }

    IEnumerator RespawnCoroutine(float delay)
    {
        foreach (Behaviour g in scripts)
        {
            g.enabled = false;
        }
        _rigidbody.velocity = Vector3.zero;
        if (IsHost || IsServer) // deactivate for all clients
        {
            showShipClientRpc(false);
        }
        else // deactivate for all clients
        {
            showShipServerRpc(false);
        }
        // Random.Range with ints excludes the top value, so with four points the index runs from 0
        // to 3.
        gameObject.transform.position = spawnPositions[Random.Range(0, spawnPositions.Count)];
        // The ship stays hidden and disabled for delay seconds before it is restored.
        yield return new WaitForSeconds(delay);
        foreach (Behaviour c in scripts)
        {
            c.enabled = true;
        }
        _ship.reviveServerRpc();
        if (IsHost || IsServer)
        {
            showShipClientRpc(true);
        }
        else // activate for all clients
        {
            showShipServerRpc(true);
        }
    }
	
	    [ServerRpc]
    private void showShipServerRpc(bool status)
    {
        showShipClientRpc(status);
    }
	
	    [ClientRpc]
    private void showShipClientRpc(bool status)
    {
        _ship.ShowModel(status);
        _ship.ShowHealthBar(status);
    }
}
