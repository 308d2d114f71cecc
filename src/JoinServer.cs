/*
 * Reads address, port and player name from input fields and asks StartOrJoinServer to join; the
 * name field starts with the saved name or "name".
 */
using UnityEngine;
using TMPro;
using UI.MainMenu;

public class JoinServer : MonoBehaviour
{
    [SerializeField] private TMP_InputField _ipInput;
    [SerializeField] private TMP_InputField _portInput;
    [SerializeField] private TMP_InputField _playerName;

    public void Join()
    {
        int port;
        // A non-numeric port leaves port at 0, and that 0 is passed on to Join.
        int.TryParse(_portInput.text, out port);
        StartOrJoinServer.Singleton.Join(_ipInput.text,
                                            port,
                                            _playerName.text);        
    }
    private void Start() {
        _playerName.text = (PlayerPrefs.HasKey(StartOrJoinServer.PlayerPrefsNameKey)) ? PlayerPrefs.GetString(StartOrJoinServer.PlayerPrefsNameKey) : "name";
        
    }
}
