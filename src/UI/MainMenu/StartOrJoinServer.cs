using MLAPI;
using MLAPI.Transports.UNET;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UI.MainMenu
{
    public class StartOrJoinServer : NetworkBehaviour
    {
        [SerializeField] private GameObject playerPrefab;
        public static StartOrJoinServer Singleton { get; private set; }

        public const string PlayerPrefsNameKey = "PlayerName";

        private void Start()
        {
            if (Singleton == null)
            {
                Singleton = this;
            }
            else
            {
                // Only the first instance becomes Singleton; later ones remove this component.
                Destroy(this);
                return;
            }

            //add approvalcheck from networkmanager class as Networkmanager.approvalcheck delegate.
            // The check outlives the menu (the host starts once scene 1 is loaded), so a returning
            // menu replaces it rather than adding a second one.
            NetworkManager.Singleton.ConnectionApprovalCallback -= ApprovalCheck;
            NetworkManager.Singleton.ConnectionApprovalCallback += ApprovalCheck;
        }

        public void Host(int port, string playerName)
        {
            PlayerPrefs.SetString(PlayerPrefsNameKey, playerName);

            //check if port is a usable port, if not go to default port 7777
            if (port <= 1)
            {
                // Zero and negative ports also fall back.
                port = 7777;
            }

            Debug.Log($"Hosting with port: {port}");

            NetworkManager.Singleton.GetComponent<UNetTransport>().ConnectPort = port;
            NetworkManager.Singleton.GetComponent<UNetTransport>().ServerListenPort = port;

            // The host starts only after scene 1 has finished loading.
            SceneManager.LoadSceneAsync(1).completed += (operation) => NetworkManager.Singleton.StartHost();
        }

        public void Join(string ipAdress, int port, string playerName)
        {
            PlayerPrefs.SetString(PlayerPrefsNameKey, playerName);

            //check if port is a usable port, if not go to default port 7777
            if (port <= 1)
            {
                port = 7777;
            }
 
            //check if entered ip is long enough to be an ip, if not, go back to default ip
            if(ipAdress.Length <= 6)
            {
                ipAdress = "127.0.0.1";
            }
 
            Debug.Log($"Joining with ipadress: {ipAdress}, port: {port}");

            NetworkManager.Singleton.GetComponent<UNetTransport>().ConnectPort = port;
            NetworkManager.Singleton.GetComponent<UNetTransport>().ConnectAddress = ipAdress;
            // Must match the string ApprovalCheck compares against, or the host rejects this
            // client.
            NetworkManager.Singleton.NetworkConfig.ConnectionData = Encoding.ASCII.GetBytes("password");

            SceneManager.LoadSceneAsync(1).completed += (operation) => NetworkManager.Singleton.StartClient();
        }

        //approval check that checks the given password with the local chosen password, as bytes
        private static void ApprovalCheck(byte[] connectionData, ulong clientID, NetworkManager.ConnectionApprovedDelegate callback)
        {
            // Joining clients must send exactly this ASCII string, as Join does, or they are
            // refused.
            bool isApproved = "password" == Encoding.ASCII.GetString(connectionData);
            Debug.Log($"Approval: {isApproved}");

            // A player object is always requested; the null prefab hash selects the default player
            // prefab, spawned at (0, 1, 0) with no rotation.
            callback(true, null, isApproved, new Vector3(0, 1, 0), Quaternion.identity);
        }
    }
}
