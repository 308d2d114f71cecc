using Ixmetro;
using Ixmetro.Game;
using MLAPI;
using MLAPI.Transports.UNET;
using TMPro;
using UI.MainMenu;
using UnityEngine;
using UnityEngine.UI;
using static Example.Build;

namespace Example
{
    /// <summary>Scene 0, the main menu, as the editor would hold it.</summary>
    public static class Scene0
    {
        public static void Build(Prefabs prefabs)
        {
            Obj("Startup").AddComponent<Startup>();
            var networkManagerObject = Obj("NetworkManager");
            var networkManager = networkManagerObject.AddComponent<NetworkManager>();
            networkManager.NetworkConfig.PlayerPrefab = prefabs.Player;
            networkManagerObject.AddComponent<UNetTransport>();
            Add<StartOrJoinServer>(Obj("StartOrJoinServer"), ("playerPrefab", prefabs.Player));

            var canvas = UIObject("Canvas");
            canvas.AddComponent<Canvas>();
            var digits = ScriptableObject.CreateInstance<TMP_DigitValidator>();

            var gameRow = Prefab(() =>
            {
                var row = Button("GameRow", null);
                Text("GameName", row.transform);
                Text("Playtime", row.transform);
                Text("Date", row.transform);
                return row.gameObject;
            });

            var gameList = UIObject("GameList", canvas.transform);
            var header = Text("HeaderText", canvas.transform);
            var gameNameText = Text("GameNameText", canvas.transform, "Game name");
            var gameNameInput = Input("GameNameInput", canvas.transform);
            var playerNameText = Text("PlayerNameText", canvas.transform, "Player name");
            var playerNameInput = Input("PlayerNameInput", canvas.transform);
            var ipText = Text("IpText", canvas.transform, "IP");
            var ipInput = Input("IpInput", canvas.transform);
            var portText = Text("PortText", canvas.transform, "Port");
            var portInput = Input("PortInput", canvas.transform, digits);
            var copyButton = Button("CopyButton", canvas.transform);
            var startGameButton = Button("StartGameButton", canvas.transform);
            var cancelButton = Button("CancelButton", canvas.transform);
            foreach (var c in new Component[] { header, gameNameText, gameNameInput, playerNameText, playerNameInput, ipText, ipInput, portText, portInput, copyButton, startGameButton, cancelButton })
                c.gameObject.SetActive(false);
            Add<PopulateVerticalView>(gameList,
                ("prefab", gameRow), ("GameNameInputField", gameNameInput), ("PlayerNameInputField", playerNameInput),
                ("IPAdressInputField", ipInput), ("PortInputField", portInput), ("GameNameText", gameNameText),
                ("PlayerNameText", playerNameText), ("IpAdressText", ipText), ("PortText", portText),
                ("CopyButton", copyButton), ("StartGameButton", startGameButton), ("CancelButton", cancelButton),
                ("HeaderText", header), ("numberToCreate", 3));

            var joinPanel = UIObject("JoinPanel", canvas.transform);
            var joinIp = Input("IpInput", joinPanel.transform);
            var joinPort = Input("PortInput", joinPanel.transform, digits);
            var joinName = Input("PlayerNameInput", joinPanel.transform);
            var joinServer = Add<JoinServer>(joinPanel, ("_ipInput", joinIp), ("_portInput", joinPort), ("_playerName", joinName));
            Button("JoinButton", joinPanel.transform, joinServer.Join);

            var designerButton = Button("DesignerButton", canvas.transform);
            var sceneChanger = designerButton.gameObject.AddComponent<SceneChanger>();
            designerButton.onClick.AddListener(() => sceneChanger.ChangeScene(2));
            var exitButton = Button("ExitButton", canvas.transform);
            exitButton.onClick.AddListener(exitButton.gameObject.AddComponent<ExitGameScript>().ExitGame);

            var dropdownSample = UIObject("DropdownSample", canvas.transform);
            var text = Text("Text", dropdownSample.transform);
            var withoutPlaceholder = UIObject("DropdownWithoutPlaceholder", dropdownSample.transform).AddComponent<TMP_Dropdown>();
            var withPlaceholder = UIObject("DropdownWithPlaceholder", dropdownSample.transform).AddComponent<TMP_Dropdown>();
            withPlaceholder.value = -1;
            var sample = Add<DropdownSample>(dropdownSample, ("text", text), ("dropdownWithoutPlaceholder", withoutPlaceholder), ("dropdownWithPlaceholder", withPlaceholder));
            Button("Button", dropdownSample.transform, sample.OnButtonClick);
        }
    }
}
