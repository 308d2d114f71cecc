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
            NetworkManager.Singleton.DisconnectClient(NetworkManager.Singleton.LocalClientId);
            SceneManager.LoadScene(sceneID);
        }
    }
}
