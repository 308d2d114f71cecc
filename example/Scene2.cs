using UnityEngine;
using static Example.Build;

namespace Example
{
    /// <summary>Scene 2, the ship designer, as the editor would hold it.</summary>
    public static class Scene2
    {
        public static void Build(Prefabs prefabs)
        {
            var cameraHolder = Obj("CameraHolder", null, new Vector3(0, 0, -10));
            var camera = Obj("Main Camera", cameraHolder.transform);
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();

            var canvas = UIObject("Canvas");
            canvas.AddComponent<Canvas>();
            var componentsButton = Button("ComponentsButton", canvas.transform);
            var modulesButton = Button("ModulesButton", canvas.transform);
            var saveButton = Button("SaveButton", canvas.transform);
            var archiveButton = Button("ArchiveButton", canvas.transform);
            var exitButton = Button("ExitButton", canvas.transform);
            var componentsPanel = UIObject("ComponentsPanel", canvas.transform);
            var modulesPanel = UIObject("ModulesPanel", canvas.transform);
            var archivePanel = UIObject("ShipArchivePanel", canvas.transform);
            var content = UIObject("Content", archivePanel.transform);
            var archiveSave = Button("SaveButton", archivePanel.transform);
            var archiveLoad = Button("LoadButton", archivePanel.transform);
            var archiveCancel = Button("CancelButton", archivePanel.transform);

            Add<Ixmetro.ShipDesigner.ShipDesigner>(Obj("ShipDesigner"),
                ("cameraholder", cameraHolder.transform), ("cameraMoveSpeed", 10f), ("cameraRotateSpeed", 50f),
                ("ComponentsPanel", componentsPanel.transform), ("ModulesPanel", modulesPanel.transform),
                ("ComponentsButton", componentsButton), ("ModulesButton", modulesButton), ("SaveButton", saveButton),
                ("ArchiveButton", archiveButton), ("ExitButton", exitButton), ("ShipArchiveSaveButton", archiveSave),
                ("ShipArchiveCancelButton", archiveCancel), ("ShipArchiveLoadButton", archiveLoad),
                ("ShipArchivePanel", archivePanel.transform), ("ShipArchiveContent", content.transform),
                ("PrefabComponentPanel", prefabs.ComponentPanel), ("PrefabComponentLeftButton", prefabs.ComponentLeftButton),
                ("PrefabComponentRightButton", prefabs.ComponentRightButton), ("PrefabComponentSideButton", prefabs.ComponentSideButton),
                ("PrefabModuleButton", prefabs.ModuleButton), ("ShipButtonPrefab", prefabs.ShipButton),
                ("NewShipButtonPrefab", prefabs.NewShipButton), ("PrefabHardModuleGameObject", prefabs.HardModule),
                ("PrefabNodeGameObject", prefabs.Node));
        }
    }
}
