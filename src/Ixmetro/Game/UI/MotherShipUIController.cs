/*
 * Mothership menu for picking a saved ship build and starting exploration. Opening the archive
 * rebuilds a list of buttons, one per file in savefiles/ships/. Clicking a button marks it as
 * selected, and the load button reads that file's text, passes it to OnShipDataChanged subscribers
 * and enables the exploration button. The exploration button activates the ship through the
 * RespawnController on the local client's player object.
 */
using System.Collections.Generic;
using System.IO;
using MLAPI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Ixmetro.Game.UI
{
public class MotherShipUIController : MonoBehaviour
{
    public static MotherShipUIController Instance;

    //archive selection
    [SerializeField] private Button _shipArchiveCancelButton;
    [SerializeField] private Button _shipArchiveLoadButton;
    [SerializeField] private Button _shipArchiveButton;

    //archive
    [SerializeField] private RectTransform _shipArchivePanel;
    [SerializeField] private GameObject _shipButtonPrefab;
    [SerializeField] private RectTransform _shipArchiveContent;

    //buildinfo
    [SerializeField] private GameObject _shipNotLoadedText;
    [SerializeField] private Button _shipStartExplorationButton;

    private Button _selectedShipButton;

    private bool _archiveIsOpen;
    /// <summary>
    /// Maps each list button to the file it stands for; rebuilt on every PopulateArchiv call.
    /// </summary>
    private Dictionary<Button, FileInfo> _shipButtons;

    public void HandleExplorationButton() {
        NetworkManager.Singleton.ConnectedClients[NetworkManager.Singleton.LocalClientId].PlayerObject.gameObject.GetComponent<RespawnController>().activateShip();
    }
    public void Awake()
    {
        if (Instance != null)
        {
            Destroy(this.gameObject);
        }
        else
        {
            Instance = this;
        }

        _shipButtons = new Dictionary<Button, FileInfo>();
    }

    public void Start()
    {
        _shipArchivePanel.gameObject.SetActive(false);

        _shipArchiveButton.onClick.AddListener(() =>
        {
            _shipArchivePanel.gameObject.SetActive(true);
            _archiveIsOpen = true;
            PopulateArchiv();
        });

        _shipArchiveCancelButton.onClick.AddListener(() =>
        {
            _shipArchivePanel.gameObject.SetActive(false);
            _archiveIsOpen = false;
        });


        _shipArchiveLoadButton.onClick.AddListener(() =>
        {
            Debug.Log("InDelegate");
            if (_selectedShipButton != null)
            {
                // Only acts when a button was selected since the archive was last populated.
                LoadShipFromFile(_shipButtons[_selectedShipButton]);

                _shipArchivePanel.gameObject.SetActive(false);
                _archiveIsOpen = false;
            }
        });
        // Exploration stays disabled until a ship file has been loaded.
        _shipNotLoadedText.SetActive(true);
        _shipStartExplorationButton.interactable = false;
    }

    public void PopulateArchiv()
    {
        //Destroy all Old Entries
        for (int i = 0; i < _shipArchiveContent.childCount; i++)
        {
            // Destroy is deferred to the end of the frame, so childCount does not shrink during
            // the loop and every old entry is reached.
            Destroy(_shipArchiveContent.GetChild(i).gameObject);
        }

        _shipButtons.Clear();
        // Selection is reset because the buttons it could point to are being destroyed.
        _selectedShipButton = null;

        DirectoryInfo directory = new DirectoryInfo("savefiles/ships/");
        if (directory.Exists)
        {
            var foundFiles = directory.GetFiles();
            for (int i = 0; i < foundFiles.Length; i++)
            {
                var buttonElemen = Instantiate(_shipButtonPrefab, _shipArchiveContent);

                var rectTransform = ((RectTransform)buttonElemen.transform);
                // Entries are stacked 90 units apart below a 10-unit top margin, e.g. the third
                // file (i = 2) sits at y = -190.
                rectTransform.anchoredPosition = new Vector2(0, -10 - 90 * i);

                buttonElemen.transform.Find("Text (TMP)").GetComponent<TMP_Text>().text =
                    Path.GetFileNameWithoutExtension(foundFiles[i].Name);
                Button shipButton = buttonElemen.GetComponent<Button>();
                _shipButtons.Add(shipButton, foundFiles[i]);
                shipButton.onClick.AddListener(() =>
                {
                    // Re-enables every button, then disables the clicked one so the current choice
                    // shows as non-interactable.
                    foreach (var button in _shipButtons)
                    {
                        button.Key.interactable = true;
                    }

                    shipButton.interactable = false;
                    _selectedShipButton = shipButton;
                    Debug.Log("shipButton selected");
                });
            }

            // Content height grows by 90 per file so the content area spans all entries.
            _shipArchiveContent.sizeDelta = new Vector2(0, 90 * foundFiles.Length);
        }
    }

    public delegate void ShipDataChangedHandler(object sender, string newShipBuildData);
    public ShipDataChangedHandler OnShipDataChanged;

    private void LoadShipFromFile(FileInfo file)
    {
        Debug.Log("Loading Ship from file: " + file.FullName);
        string shipDataJSON = File.ReadAllText(file.FullName);
        Debug.Log("Got text from file");
        this.OnShipDataChanged?.Invoke(this, shipDataJSON);

        _shipNotLoadedText.SetActive(false);
        _shipStartExplorationButton.interactable = true;
        
    }
}
}
