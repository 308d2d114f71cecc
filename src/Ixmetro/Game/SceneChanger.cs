/*
 * Scene switching for UI buttons: one loads a scene directly, the other first leaves the network
 * session, disconnecting the local client as host or stopping the client.
 */
using MLAPI;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Ixmetro.Game
{
    public class SceneChanger : MonoBehaviour
    {
        public void ChangeScene(int sceneID)
        {
            SceneManager.LoadScene(sceneID);
        }

        public void ChangeSceneWithDisconnect(int sceneID)
        {
            if (NetworkManager.Singleton.IsServer)
                NetworkManager.Singleton.DisconnectClient(NetworkManager.Singleton.LocalClientId);
            else
                NetworkManager.Singleton.StopClient();
            SceneManager.LoadScene(sceneID);
        }
    }
}
