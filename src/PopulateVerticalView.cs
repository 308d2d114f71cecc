/*
 * Fills a list with a "Create Game" row followed by numberToCreate placeholder game rows, and
 * drives a form that opens in two modes. A game row fills the form with fixed, read-only values
 * for starting that game. The create row shows the game-name field and makes the fields editable,
 * with a default port and the saved player name. In both modes the Start button hosts through
 * StartOrJoinServer with the port and player name, and onCancel hides every form element again.
 */
using System;
using UI.MainMenu;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;


public class PopulateVerticalView : MonoBehaviour
{
    public GameObject prefab;
    public TMP_InputField GameNameInputField;
    public TMP_InputField PlayerNameInputField;
    public TMP_InputField IPAdressInputField;
    public TMP_InputField PortInputField;
    public TMP_Text GameNameText;
    public TMP_Text PlayerNameText;
    public TMP_Text IpAdressText;
    public TMP_Text PortText;
    public Button CopyButton;
    public Button StartGameButton;
    public Button CancelButton;
    public TMP_Text HeaderText;

    /// <summary>
    /// Number of placeholder rows added after the create row; zero or less gives only the create
    /// row.
    /// </summary>
    public int numberToCreate;

    // Start is called before the first frame update
    void Start()
    {
        Populate();
    }

    private void Populate()
    {
        // add create button row
        int counter = 0;
        // Each row is a copy of prefab, which must have a Button and children named GameName,
        // Playtime and Date, or the lookups throw.
        GameObject _createGame = Instantiate(prefab, transform);
        _createGame.GetComponent<Button>().onClick.AddListener(()=>onClickCreate());
        _createGame.transform.Find("GameName").GetComponent<TMP_Text>().text = "+    Create Game";
        _createGame.transform.Find("Playtime").GetComponent<TMP_Text>().text = "";
        _createGame.transform.Find("Date").GetComponent<TMP_Text>().text = "";
        // counter runs one ahead of i, so the first row reads GameName1 and 1 h.
        for (int i = 0; i < numberToCreate; i++)
        {
            counter++;
            GameObject newRow = Instantiate(prefab, transform);
            // Every row passes the same fixed arguments, so all rows open the form with identical
            // values.
            newRow.GetComponent<Button>().onClick.AddListener(()=>onClickNormal("Test", "7777", "Player1"));
            newRow.transform.Find("GameName").GetComponent<TMP_Text>().text = "GameName" + counter.ToString();
            newRow.transform.Find("Playtime").GetComponent<TMP_Text>().text = counter.ToString() + " h";
            
            newRow.transform.Find("Date").GetComponent<TMP_Text>().text = "0" + counter.ToString() + "/05/2021";
            

        }
    }

    /// <summary>
    /// Opens the form for an existing game: the game-name input is hidden, the header names the
    /// game, and the address, port and player fields are filled and locked.
    /// </summary>
    void onClickNormal(string gameName, string port, string playerName)
    {
        // change text and input fields appearance
        HeaderText.gameObject.SetActive(true);
        GameNameText.gameObject.SetActive(false);
        GameNameInputField.gameObject.SetActive(false);
        PlayerNameText.gameObject.SetActive(true);
        PlayerNameInputField.gameObject.SetActive(true);
        IpAdressText.gameObject.SetActive(true);
        IPAdressInputField.gameObject.SetActive(true);
        PortText.gameObject.SetActive(true);
        PortInputField.gameObject.SetActive(true);
        CopyButton.gameObject.SetActive(true);
        StartGameButton.gameObject.SetActive(true);
        CancelButton.gameObject.SetActive(true);

        // The game name is wrapped in quotes, so Test gives: You are about to start "Test".
        HeaderText.text = "You are about to start \"" + gameName + "\"";
        // The address field always gets a fixed local address, whichever row was clicked.
        IPAdressInputField.text = "127.0.0.1";
        IPAdressInputField.readOnly = true;
        PortInputField.text = port;
        PortInputField.readOnly = true;
        PlayerNameInputField.text = playerName;
        PlayerNameInputField.readOnly = true;

        // add onClick events for cancel and startGame button, replacing those of an earlier opening
        CancelButton.onClick.RemoveAllListeners();
        CancelButton.onClick.AddListener(()=>onCancel());
        StartGameButton.onClick.RemoveAllListeners();
        // A non-numeric port leaves 0, which Host replaces with its default port.
        StartGameButton.onClick.AddListener(()=>StartOrJoinServer.Singleton.Host(int.TryParse(PortInputField.text, out int port) ? port : 0, PlayerNameInputField.text));
    }

    /// <summary>
    /// Opens the form for a new game, with the name input shown and the address, port and player
    /// fields editable.
    /// </summary>
    void onClickCreate()
    {
        // change text and input fields appearance
        HeaderText.gameObject.SetActive(false);
        GameNameText.gameObject.SetActive(true);
        GameNameInputField.gameObject.SetActive(true);
        PlayerNameText.gameObject.SetActive(true);
        PlayerNameInputField.gameObject.SetActive(true);
        IpAdressText.gameObject.SetActive(true);
        IPAdressInputField.gameObject.SetActive(true);
        PortText.gameObject.SetActive(true);
        PortInputField.gameObject.SetActive(true);
        CopyButton.gameObject.SetActive(true);
        StartGameButton.gameObject.SetActive(true);
        CancelButton.gameObject.SetActive(true);

        // default values
        IPAdressInputField.readOnly = false;
        IPAdressInputField.readOnly = false;
        PortInputField.readOnly = false;
        PlayerNameInputField.readOnly = false;
        PortInputField.text = "7777";
        // Reads the same saved-name key as JoinServer, falling back to "name".
        PlayerNameInputField.text = (PlayerPrefs.HasKey(StartOrJoinServer.PlayerPrefsNameKey)) ? PlayerPrefs.GetString(StartOrJoinServer.PlayerPrefsNameKey) : "name";

        // add onClick events for cancel and startGame button, replacing those of an earlier opening
        CancelButton.onClick.RemoveAllListeners();
        CancelButton.onClick.AddListener(()=>onCancel());
        StartGameButton.onClick.RemoveAllListeners();
        // Only the port and player name reach Host; the game name and address entered here are not
        // passed.
        StartGameButton.onClick.AddListener(()=>StartOrJoinServer.Singleton.Host(int.TryParse(PortInputField.text, out int port) ? port : 0, PlayerNameInputField.text));
    }

    /// <summary>
    /// Only hides the form; the next opening replaces the listeners of Cancel and Start.
    /// </summary>
    void onCancel()
    {
        // change text and input fields appearance
        HeaderText.gameObject.SetActive(false);
        GameNameText.gameObject.SetActive(false);
        GameNameInputField.gameObject.SetActive(false);
        PlayerNameText.gameObject.SetActive(false);
        PlayerNameInputField.gameObject.SetActive(false);
        IpAdressText.gameObject.SetActive(false);
        IPAdressInputField.gameObject.SetActive(false);
        PortText.gameObject.SetActive(false);
        PortInputField.gameObject.SetActive(false);
        CopyButton.gameObject.SetActive(false);
        StartGameButton.gameObject.SetActive(false);
        CancelButton.gameObject.SetActive(false);
    }
    private void HostGame()
    {
    }
}
