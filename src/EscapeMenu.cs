/*
 * Lets the Escape key toggle a pause panel, and keeps the local player's Player component switched
 * off while that panel or the mothership canvas is showing. Update polls both every frame and uses
 * allowControlls so that controls are turned back on just once after both close. GoToMothership
 * disables the local ship through its RespawnController, opens the mothership canvas and blocks
 * the start-exploration button for five seconds with the Wait coroutine.
 */
using MLAPI;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Ixmetro.Game;
public class EscapeMenu : MonoBehaviour
{
    //UI elements
    [SerializeField] private Canvas _mothershipCanvas;
    [SerializeField] private Button _startExplorationButton;
    [SerializeField] private GameObject _panel;

    /// <summary>
    /// False while this script holds the player's controls off; it lets the re-enable branch run
    /// only once.
    /// </summary>
    bool allowControlls = true;

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
            _panel.SetActive(!_panel.activeSelf);

        // Skips the player lookup until the local client appears among the connected clients.
        if (NetworkManager.Singleton.ConnectedClients.ContainsKey(NetworkManager.Singleton.LocalClientId))
        {
            if (_panel.activeSelf || _mothershipCanvas.isActiveAndEnabled)
            {
                NetworkManager.Singleton.ConnectedClients[NetworkManager.Singleton.LocalClientId].PlayerObject.gameObject.GetComponent<Player>().enabled = false;
                allowControlls = false;
            }
            else if (!allowControlls)
            {
                NetworkManager.Singleton.ConnectedClients[NetworkManager.Singleton.LocalClientId].PlayerObject.gameObject.GetComponent<Player>().enabled = true;
                allowControlls = true;
            }
        }
    }

    //activate start mission button with time delay
    public void GoToMothership()
    {
        //fly back to mothership
        NetworkManager.Singleton.ConnectedClients[NetworkManager.Singleton.LocalClientId].PlayerObject.gameObject.GetComponent<RespawnController>().disableShip();
        _mothershipCanvas.gameObject.SetActive(true);
        //disable start mission button for time
        _startExplorationButton.enabled = false;
        StartCoroutine(Wait());
        
    }

    IEnumerator Wait()
    {
        yield return new WaitForSeconds(5f);
        _startExplorationButton.enabled = true;
    }
}
