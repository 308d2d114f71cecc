/*
 * Drives the ship designer through text commands on a Player and reads the world directly, listing
 * HardModuleInstance objects as "Type@x" strings sorted by x and the placed nodes by x. Designer
 * opens the scene from the main menu; ThreeModuleShip then builds a bow, a middle and a stern by
 * clicking component buttons and moving the mouse onto node positions with At. At treats the view
 * as 10 units deep with a 30-degree vertical half-angle on a 1920×1080 screen, so it spans about
 * 10.26 world units each side of the centre and x = 1 becomes mouse x of about 1053.5. Saves and
 * loads go through ShipArchivePanel and the files under savefiles/ships, which some tests write,
 * move or delete and then restore in finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using Example;
using Ixmetro.ShipDesigner;
using TMPro;
using Xunit;

namespace Tests
{
    /// <summary>Scene 2, the ship designer, from the main menu's DesignerButton.</summary>
    public class DesignerTests
    {
        /// <summary>
        /// Command prefix for the buttons of the first component panel; Bow and Middle append its
        /// left and right button names.
        /// </summary>
        const string Hull = "click Canvas/ComponentsPanel/ComponentPanel(Clone)/";
        const string Bow = Hull + "ComponentLeftButton(Clone)", Middle = Hull + "ComponentRightButton(Clone)";
        /// <summary>
        /// The second side button shows the Engine category, whose panel holds the Stern button.
        /// </summary>
        const string EngineTab = "click Canvas/ComponentsPanel/ComponentSideButton(Clone)#2";
        const string Stern = "click Canvas/ComponentsPanel/ComponentPanel(Clone)#2/ComponentLeftButton(Clone)";
        /// <summary>
        /// Away moves the mouse off the ship's nodes, where a held module stays off the ship.
        /// </summary>
        const string Away = "mouse 500 200", Panel = "Canvas/ShipArchivePanel";
        /// <summary>
        /// File text of a saved bow, middle and stern ship: Category:Type pairs front to back, each
        /// followed by a comma.
        /// </summary>
        const string Explorer = "Hull:Bow,Hull:Middle,Engine:Stern,";

        /// <summary>Moves the mouse onto the world point (x, 0, 0) as the designer camera sees it.</summary>
        static string At(float x) => FormattableString.Invariant($"mouse {(x / (Math.Tan(Math.PI / 6) * 10 * 1920 / 1080) + 1) * 960} 540");

        /// <summary>
        /// Clicks DesignerButton on a fresh main menu; every designer test starts from here.
        /// </summary>
        static Player Designer()
        {
            var p = new Player();
            p.Do("click Canvas/DesignerButton");
            return p;
        }

        /// <summary>The modules in the world, front to back: "Type@x".</summary>
        static string Ship() => string.Join(" ", UnityEngine.Object.FindObjectsOfType<HardModuleInstance>()
            .OrderBy(m => m.transform.position.x).Select(m => FormattableString.Invariant($"{m.linkedHardModule.ModuleType}@{Math.Round(m.transform.position.x, 2)}")));

        /// <summary>The x of the ship's placed nodes (layer 6).</summary>
        static string Nodes() => string.Join(" ", UnityEngine.Object.FindObjectsOfType<NodeInstance>()
            .Where(n => n.gameObject.layer == 6).Select(n => Math.Round(n.transform.position.x, 2)).OrderBy(x => x));

        /// <summary>
        /// path and what are joined with no space, so what begins with a space unless it is empty,
        /// as for a panel that is open.
        /// </summary>
        static void Shows(Player p, string path, string what) => Assert.Equal(path + what, p.Show(path));

        /// <summary>
        /// Relative to the working directory: "Explorer" gives savefiles/ships/Explorer.ship.
        /// </summary>
        static string ShipFile(string name) => Path.Combine("savefiles", "ships", name + ".ship");

        /// <summary>Clicks the archive's ShipButton that shows NAME.</summary>
        static void Pick(Player p, string name)
        {
            var content = Game.Find(Panel + "/Content").transform;
            int n = 0;
            // ShipButtons are counted only among themselves, skipping other children such as
            // NewShipButton, so the nth one is clicked as ShipButton(Clone)#n.
            for (int i = 0; i < content.childCount; i++)
            {
                var child = content.GetChild(i);
                if (child.name != "ShipButton(Clone)") continue;
                n++;
                // Compares the shown text exactly, so a name must be given as the archive lists
                // it, e.g. My_Ship rather than " My Ship ".
                if (child.Find("Text (TMP)").GetComponent<TMP_Text>().text == name) { p.Do($"click {Panel}/Content/ShipButton(Clone)#{n}"); return; }
            }
            // Reached only when no button shows the name.
            Assert.Fail("no ship " + name);
        }

        static string Load(Player p, string name)
        {
            p.Do("click Canvas/ArchiveButton");
            Pick(p, name);
            // Returns only the log of the LoadButton click, where messages such as the
            // unknown-module warning appear.
            return p.Do($"click {Panel}/LoadButton");
        }

        /// <summary>
        /// Opens the save panel, types NAME into the new-ship entry and saves; the returned log
        /// covers the whole sequence.
        /// </summary>
        static string SaveNew(Player p, string name) =>
            p.Do("click Canvas/SaveButton", $"type {Panel}/Content/NewShipButton(Clone)/InputField (TMP) {name}", $"click {Panel}/SaveButton");

        static Player ThreeModuleShip()
        {
            var p = Designer();
            // Bow lands at the origin, Middle snaps to the node at 1 and Stern to the node at 3,
            // giving Bow@0 Middle@2 Stern@4.
            p.Do(Bow, At(1), Middle, At(3), EngineTab, Stern);
            return p;
        }

        [Fact]
        public void PanelsComeFromTheLoadedModules()
        {
            var p = Designer();
            const string C = "Canvas/ComponentsPanel/";
            // The side buttons carry the categories Hull and Engine, in that order.
            Shows(p, C + "ComponentSideButton(Clone)/Text (TMP)", " text \"Hull\"");
            Shows(p, C + "ComponentSideButton(Clone)#2/Text (TMP)", " text \"Engine\"");
            Shows(p, C + "ComponentPanel(Clone)/ComponentRightButton(Clone)", " interactable true");
            // Only the first category's panel is shown until another side button is clicked.
            Shows(p, C + "ComponentPanel(Clone)#2", " (inactive)");
            Shows(p, "Canvas/ModulesPanel/ModuleButton(Clone)#2", " interactable true");
            Assert.StartsWith("nothing at", p.Show("Canvas/ModulesPanel/ModuleButton(Clone)#3"));
            p.Do(EngineTab);
            Shows(p, C + "ComponentPanel(Clone)", " (inactive)");
            // The Engine panel has no right button, as it holds Stern alone.
            Assert.StartsWith("nothing at", p.Show(C + "ComponentPanel(Clone)#2/ComponentRightButton(Clone)"));
            // ModulesButton and ComponentsButton switch between the two panels, each hiding the
            // other.
            p.Do("click Canvas/ModulesButton");
            Shows(p, "Canvas/ComponentsPanel", " (inactive)");
            p.Do("click Canvas/ComponentsButton");
            Shows(p, "Canvas/ModulesPanel", " (inactive)");
        }

        [Fact]
        public void FirstModuleIsPlacedAtTheOriginWithItsNodes()
        {
            var p = Designer();
            p.Do(Bow);
            Assert.Equal("Bow@0", Ship());
            // The first module needs no node to snap to: it goes to x = 0, and the node it brings
            // sits at 1.
            Assert.Equal("1", Nodes());
        }

        [Fact]
        public void ModuleSnapsOntoAFreeNodeAndTabSwapsTheHeldNode()
        {
            var p = Designer();
            p.Do(Bow, Away, Middle);
            // The middle is held while the mouse is Away, so it is not yet on the ship.
            Assert.NotEqual("Bow@0 Middle@2", Ship());
            p.Do(At(1));
            // Over the free node at 1 the middle snaps to x = 2, and its node at 3 joins the list.
            Assert.Equal("Bow@0 Middle@2", Ship());
            Assert.Equal("1 3", Nodes());
            // held by its back node, the new middle goes in front of the free node at 3
            p.Do(Away, Middle, "key Tab", At(3));
            Assert.Equal("Bow@-2 Middle@0 Middle@2", Ship());
            Assert.Equal("-1 1 3", Nodes());
            // Clicking with the mouse away from any free node places nothing: the ship stays as it
            // was.
            p.Do(Away, Middle, "key Mouse0");
            Assert.Equal("Bow@-2 Middle@0 Middle@2", Ship());
        }

        [Fact]
        public void ModuleTakenOffClosesTheGapAndTheFirstAloneIsRemoved()
        {
            var p = ThreeModuleShip();
            Assert.Equal("Bow@0 Middle@2 Stern@4", Ship());
            p.Do(At(2), "key Mouse0", Away);
            // Clicking the middle at 2 takes it off; the stern moves up to 2 to close the gap,
            // while the held middle follows the mouse to -3.92.
            Assert.Equal("Middle@-3.92 Bow@0 Stern@2", Ship());
            // Bow at 0 and stern at 2 share the one remaining node, at 1.
            Assert.Equal("1", Nodes());
            // Clicking away with a module held discards it, since it no longer appears in Ship;
            // the stern goes the same way, leaving the bow.
            p.Do("key Mouse0", At(2), "key Mouse0", Away, "key Mouse0");
            Assert.Equal("Bow@0", Ship());
            // A module alone on the ship is removed when clicked, leaving no modules and no nodes.
            p.Do(At(0), "key Mouse0");
            Assert.Equal("", Ship());
            Assert.Equal("", Nodes());
        }

        [Fact]
        public void SaveWritesTheShipFrontToBackAndOverwritesAnEntry()
        {
            // As on a fresh install, there is no save folder yet.
            string folder = Path.GetDirectoryName(ShipFile("My_Ship"));
            // The real folder is kept aside here and put back in finally.
            Directory.Move(folder, "ships.kept");
            try
            {
                var p = ThreeModuleShip();
                p.Do("click Canvas/SaveButton");
                // With no folder, the first entry of the save panel is the one for a new ship.
                Assert.Equal("NewShipButton(Clone)", Game.Find(Panel + "/Content").transform.GetChild(0).name);
                // Saved as My_Ship: the outer spaces are trimmed and the inner one becomes an
                // underscore.
                SaveNew(p, " My Ship ");
                Assert.Equal(Explorer, File.ReadAllText(ShipFile("My_Ship")));
                Shows(p, Panel, " (inactive)");
                // The middle is taken off and discarded, then the existing entry is picked, so the
                // save goes over it with a warning in the log.
                p.Do(At(2), "key Mouse0", Away, "key Mouse0", "click Canvas/SaveButton");
                Pick(p, "My_Ship");
                Assert.Contains("will be overwritten", p.Do($"click {Panel}/SaveButton"));
                Assert.Equal("Hull:Bow,Engine:Stern,", File.ReadAllText(ShipFile("My_Ship")));
            }
            finally
            {
                // The save creates the folder again; it is deleted first because Directory.Move
                // throws when the target already exists.
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
                Directory.Move("ships.kept", folder);
            }
        }

        [Fact]
        public void LoadBuildsTheSavedShipAndAnUnknownModuleLeavesAnEmptyShip()
        {
            try
            {
                var p = Designer();
                // A module is left held before loading, and the ship afterwards must be exactly
                // the saved three.
                p.Do(Bow, Away, Middle);
                Load(p, "Explorer");
                Assert.Equal("Bow@0 Middle@2 Stern@4", Ship());
                Assert.Equal("1 3", Nodes());
                Shows(p, Panel, " (inactive)");
                // Wing is no loaded Hull module, so the whole load is refused with a message and
                // an empty ship.
                File.WriteAllText(ShipFile("Unknown"), "Hull:Wing,Engine:Stern,");
                string log = Load(p, "Unknown");
                Assert.Contains("no module loaded with the type 'Wing'", log);
                Assert.Contains("An empty ship will be created", log);
                Assert.Equal("", Ship());
                Assert.Equal("", Nodes());
                // CancelButton closes the archive without loading.
                p.Do("click Canvas/ArchiveButton", $"click {Panel}/CancelButton");
                Shows(p, Panel, " (inactive)");
            }
            finally { File.Delete(ShipFile("Unknown")); }
        }

        [Fact]
        public void CameraMovesAndTurnsWhileMouse1IsHeld()
        {
            var p = Designer();
            p.Do("mouse 1060 640");
            Shows(p, "CameraHolder", " at (0, 0, -10)");
            // The mouse starts 100 pixels right of and below the centre; moving another 100 each
            // way while Mouse1 is held moves the camera 2 along x and pitches it 10 degrees.
            p.Do("hold Mouse1", "mouse 1160 740", "release Mouse1");
            Shows(p, "CameraHolder", " at (2, 0, -10)");
            // Compared to three decimal places, since the angle comes back as a float.
            Assert.Equal(10, Game.Find("CameraHolder").transform.rotation.eulerAngles.x, 3);
        }

        [Fact]
        public void ExitGoesBackToTheMainMenu()
        {
            var p = Designer();
            p.Do("click Canvas/ExitButton");
            // After the exit the main menu's button is usable again and no ShipDesigner object
            // remains.
            Shows(p, "Canvas/DesignerButton", " interactable true");
            Assert.StartsWith("nothing at", p.Show("ShipDesigner"));
        }

        [Fact]
        public void ModulesJoinOnlyByMatchingNodesAndTheFrontOneLeadsTheShip()
        {
            var p = Designer();
            // The middle comes first and sits at the origin; the bow joins in front at the node -1
            // and lands at -2.
            p.Do(Middle, Away, Bow, At(-1));
            Assert.Equal("Bow@-2 Middle@0", Ship());
            // a stern has no back node for the joint between bow and middle, nor does tab swap its single node
            string log = p.Do(Away, EngineTab, Stern, "key Tab", At(-1));
            // The refused placement must not throw, and the nodes stay at -1 and 1.
            Assert.DoesNotContain("Exception", log);
            Assert.Equal("-1 1", Nodes());
            // The held stern is discarded, and a new one snaps behind the middle at the node at 1,
            // landing at 2.
            p.Do(Away, "key Mouse0", Stern, At(1));
            Assert.Equal("Bow@-2 Middle@0 Stern@2", Ship());
            try
            {
                SaveNew(p, "Joined");
                // Saved front to back, this ship gives the same text as Explorer.
                Assert.Equal(Explorer, File.ReadAllText(ShipFile("Joined")));
                // taking the bow off makes the middle the ship's first module
                p.Do(At(-2), "key Mouse0", Away, "key Mouse0");
                SaveNew(p, "Joined2");
                // With the bow gone, the file starts with the middle.
                Assert.Equal("Hull:Middle,Engine:Stern,", File.ReadAllText(ShipFile("Joined2")));
            }
            finally { File.Delete(ShipFile("Joined")); File.Delete(ShipFile("Joined2")); }
        }

        [Fact]
        public void ArchiveNeedsASelectionBlocksTheDesignerAndRefusesBadFiles()
        {
            var p = Designer();
            // Files are counted first, so a save with nothing selected can be shown to write none.
            int files = Directory.GetFiles("savefiles/ships").Length;
            // Saving with nothing selected keeps the panel open, and while it is open a Mouse1
            // drag leaves the camera at its start.
            p.Do("click Canvas/SaveButton", $"click {Panel}/SaveButton", "hold Mouse1", "mouse 1160 740", "release Mouse1");
            Shows(p, Panel, "");
            Assert.Equal(files, Directory.GetFiles("savefiles/ships").Length);
            Shows(p, "CameraHolder", " at (0, 0, -10)");
            try
            {
                p.Do($"type {Panel}/Content/NewShipButton(Clone)/InputField (TMP) Empty", $"click {Panel}/SaveButton");
                // This ship has no modules, so the file written is empty.
                Assert.Equal("", File.ReadAllText(ShipFile("Empty")));
                // Loading with no ship picked also keeps the panel open.
                p.Do("click Canvas/ArchiveButton", $"click {Panel}/LoadButton");
                Shows(p, Panel, "");
                p.Do($"click {Panel}/CancelButton");
                Assert.Contains("An empty ship will be created", Load(p, "Empty"));
                File.WriteAllText(ShipFile("Odd"), "Wings:Bow,");
                // Wings is no loaded category, so the load fails with its own message and builds
                // nothing.
                Assert.Contains("no modules loaded in the categorie 'Wings'", Load(p, "Odd"));
                Assert.Equal("", Ship());
            }
            finally { File.Delete(ShipFile("Empty")); File.Delete(ShipFile("Odd")); }
        }

        [Fact]
        public void ModuleNamesWrapToAAfterO()
        {
            var p = Designer();
            string log = "", names = "";
            for (int i = 0; i < 6; i++)
            {
                // Each load of Explorer makes three modules, so six loads give 18 names, each one
                // letter.
                log += Load(p, "Explorer");
                names += string.Concat(UnityEngine.Object.FindObjectsOfType<HardModuleInstance>().OrderBy(m => m.transform.position.x).Select(m => m.name));
            }
            Assert.DoesNotContain("Exception", log);
            const string letters = "ABCDEFGHIJKLMNO";
            Assert.Equal(18, names.Length);
            for (int i = 1; i < names.Length; i++)
                Assert.Equal((letters.IndexOf(names[i - 1]) + 1) % 15, letters.IndexOf(names[i]));
        }
    }
}
