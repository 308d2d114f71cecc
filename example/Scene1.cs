using Ixmetro.Game;
using Ixmetro.Game.UI;
using Ixmetro.UI;
using UnityEngine;
using UnityEngine.UI;
using static Example.Build;

namespace Example
{
    /// <summary>Scene 1, the game, as the editor would hold it.</summary>
    public static class Scene1
    {
        public static void Build(Prefabs prefabs)
        {
            var camera = Obj("Main Camera", null, new Vector3(0, 3, -10));
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();

            var ingameUI = UIObject("IngameUI");
            ingameUI.AddComponent<Canvas>();
            Add<IngameUIController>(ingameUI,
                ("_healthBar", Image("HealthBar", ingameUI.transform)), ("_healthBarText", Text("HealthText", ingameUI.transform)),
                ("_compass", Image("Compass", ingameUI.transform)), ("_compassTargetInstance", prefabs.CompassPoint), ("_compassDistance", 100f),
                ("_torpedoBar", Image("TorpedoBar", ingameUI.transform)), ("_torpedoBarTextCurrent", Text("TorpedoCurrent", ingameUI.transform, "1")),
                ("_torpedoBarTextMaximum", Text("TorpedoMaximum", ingameUI.transform, "1")),
                ("_gunBar", Image("GunBar", ingameUI.transform)), ("_gunBarTextCurrent", Text("GunCurrent", ingameUI.transform, "100")),
                ("_gunBarTextMaximum", Text("GunMaximum", ingameUI.transform, "100")));

            Add<HealthBarController>(Obj("HealthBars"), ("_healthBarPrefab", prefabs.HealthBar));

            var mothershipCanvas = UIObject("MothershipCanvas");
            var canvas = mothershipCanvas.AddComponent<Canvas>();
            var archiveButton = Button("ArchiveButton", mothershipCanvas.transform);
            var archivePanel = UIObject("ArchivePanel", mothershipCanvas.transform);
            var content = UIObject("Content", archivePanel.transform);
            var loadButton = Button("LoadButton", archivePanel.transform);
            var cancelButton = Button("CancelButton", archivePanel.transform);
            var shipNotLoadedText = Text("ShipNotLoadedText", mothershipCanvas.transform, "No ship loaded");
            var startExplorationButton = Button("StartExplorationButton", mothershipCanvas.transform);
            var mothership = Add<MotherShipUIController>(mothershipCanvas,
                ("_shipArchiveCancelButton", cancelButton), ("_shipArchiveLoadButton", loadButton), ("_shipArchiveButton", archiveButton),
                ("_shipArchivePanel", archivePanel.transform), ("_shipButtonPrefab", prefabs.ShipButton), ("_shipArchiveContent", content.transform),
                ("_shipNotLoadedText", shipNotLoadedText.gameObject), ("_shipStartExplorationButton", startExplorationButton));
            startExplorationButton.onClick.AddListener(mothership.HandleExplorationButton);
            startExplorationButton.onClick.AddListener(() => mothershipCanvas.SetActive(false));

            var escapeMenu = UIObject("EscapeMenu");
            var panel = UIObject("Panel", escapeMenu.transform);
            var escape = Add<EscapeMenu>(escapeMenu, ("_mothershipCanvas", canvas), ("_startExplorationButton", startExplorationButton), ("_panel", panel));
            var mothershipButton = Button("MothershipButton", panel.transform, escape.GoToMothership);
            mothershipButton.onClick.AddListener(() => panel.SetActive(false));
            var mainMenuButton = Button("MainMenuButton", panel.transform);
            var sceneChanger = mainMenuButton.gameObject.AddComponent<SceneChanger>();
            mainMenuButton.onClick.AddListener(() => sceneChanger.ChangeSceneWithDisconnect(0));
            var exitButton = Button("ExitButton", panel.transform);
            exitButton.onClick.AddListener(exitButton.gameObject.AddComponent<ExitGameScript>().ExitGame);
            panel.SetActive(false);

            var waypoints = new[] { Obj("WaypointA", null, new Vector3(-20, 1, 80)), Obj("WaypointB", null, new Vector3(20, 1, 80)) };
            var enemy = Object.Instantiate(prefabs.Enemy, new Vector3(0, 1, 80), Quaternion.identity);
            enemy.name = "Enemy";
            Set(enemy.GetComponent<EnemyShipOne>(), "wayPoints", waypoints);

            var spawnArea = Obj("SpawnArea", null, new Vector3(0, 1, 25));
            Add<BoxCollider>(spawnArea, ("size", new Vector3(10, 10, 2))).isTrigger = true;
            Add<SpownArea>(spawnArea, ("objectArray", new[] { prefabs.Enemy }),
                ("spawnPosisitons", new[] { new Vector3(-6, 0, 12), new Vector3(6, 0, 12) }));

            var rock = Obj("Rock", null, new Vector3(0, 1, 12));
            Add<BoxCollider>(rock, ("size", new Vector3(4, 3, 1)));
            Add<DestroyableObject>(rock, ("_startLivePoints", 3f));
        }
    }
}
