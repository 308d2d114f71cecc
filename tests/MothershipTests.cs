/*
 * Drives the game as a player would, through clicks, key presses and waits sent by the Player
 * helper, and checks hosting, joining, connection approval, loading saved ships from the archive
 * panel, starting exploration and the escape menu. Most tests call Host and then LoadShip to get a
 * player with a ship on the mothership canvas before exercising the part under test. Assertions
 * read the text Player.Do returns, the first line of a show command, or components reached through
 * Example.Game.Find. Several tests compare the archive's rows with the files in savefiles/ships,
 * so any file a test adds there must be removed again.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using MLAPI;
using UnityEngine.UI;
using Xunit;
using GamePlayer = Ixmetro.Game.Player;

namespace Tests
{
    public class MothershipTests
    {
        /// <summary>
        /// Ends in a slash so that child names can be appended directly to build panel paths.
        /// </summary>
        private const string Archive = "MothershipCanvas/ArchivePanel/";

        /// <summary>
        /// The optional argument lets a test host again with the same Player, and so the same game,
        /// after going back to the main menu; the Player is returned for chaining.
        /// </summary>
        private static Player Host(Player p = null)
        {
            p ??= new Player();
            p.Do("click Canvas/GameList/GameRow(Clone)", "click Canvas/StartGameButton");
            return p;
        }

        private static T Get<T>(string path) => Example.Game.Find(path).GetComponent<T>();

        /// <summary>
        /// Gives -1 when Find returns null, so a missing object fails an assertion with a count
        /// rather than throwing; Get dereferences Find's result without such a check.
        /// </summary>
        private static int Count(string path) => Example.Game.Find(path)?.transform.childCount ?? -1;

        /// <summary>Opens the archive, chooses the saved ship of that name and loads it.</summary>
        private static string LoadShip(Player p, string name = "Explorer")
        {
            // Opens the panel in a separate Do, so the returned text covers only the choice and
            // the load.
            p.Do("click MothershipCanvas/ArchiveButton");
            var content = Example.Game.Find(Archive + "Content").transform;
            // Finds the zero-based row whose label equals the name and adds one, because a path's
            // #n suffix counts from one: a ship in the third row gives i = 2 and clicks
            // ShipButton(Clone)#3. First throws if no row carries the name.
            int n = Enumerable.Range(0, content.childCount)
                .First(i => content.GetChild(i).Find("Text (TMP)").GetComponent<TMPro.TMP_Text>().text == name) + 1;
            return p.Do($"click {Archive}Content/ShipButton(Clone)#{n}", $"click {Archive}LoadButton");
        }

        /// <summary>
        /// Reads the enabled flag of the game's Player component, which the canvas and escape panel
        /// switch off.
        /// </summary>
        private static bool PlayerEnabled => Get<GamePlayer>("Player(Clone)").enabled;

        [Fact]
        public void HostSpawnsTheLocalPlayerWithCameraHudAndHealthBar()
        {
            var p = new Player();
            Assert.Contains("Approval:", p.Do("click Canvas/GameList/GameRow(Clone)", "click Canvas/StartGameButton"));
            Assert.Equal("Player(Clone) at (0, 1, 0)", p.Show("Player(Clone)"));
            // Asking for a second instance shows that hosting spawned exactly one player.
            Assert.Equal("nothing at Player(Clone)#2", p.Show("Player(Clone)#2"));
            Assert.True(Get<GamePlayer>("Player(Clone)").IsLocalPlayer);
            Assert.Equal("Player(Clone)/Main Camera at (0, 3, -8)", p.Show("Player(Clone)/Main Camera"));
            Assert.Equal("IngameUI/HealthText text \"100 HP\"", p.Show("IngameUI/HealthText"));
            Assert.Same(Get<HealthBar>("HealthBars/HealthBar(Clone)").Target, Get<GamePlayer>("Player(Clone)"));
        }

        [Fact]
        public void JoinSpawnsTheClientsLocalPlayer()
        {
            var p = new Player();
            // The short wait lets the connection and approval complete before anything is checked.
            string log = p.Do("type Canvas/JoinPanel/IpInput 10.0.0.5", "click Canvas/JoinPanel/JoinButton", "wait 0.1");
            Assert.Contains("Approval: True", log);
            Assert.Equal("Player(Clone) at (0, 1, 0)", p.Show("Player(Clone)"));
            Assert.True(Get<GamePlayer>("Player(Clone)").IsLocalPlayer);
            var net = NetworkManager.Singleton;
            // A pure client: listening, but neither server nor host.
            Assert.True(net.IsClient && net.IsListening && !net.IsServer && !net.IsHost);
            Assert.Equal("IngameUI/HealthText text \"100 HP\"", p.Show("IngameUI/HealthText"));
        }

        [Fact]
        public void JoinWithConnectionDataTheHostRefusesGivesNoPlayer()
        {
            var p = new Player();
            // No menu path sends other data than Join's "password": a client altered after Join's click stands for it.
            Get<Button>("Canvas/JoinPanel/JoinButton").onClick.AddListener(() =>
                NetworkManager.Singleton.NetworkConfig.ConnectionData = Encoding.ASCII.GetBytes("guess"));
            string log = p.Do("click Canvas/JoinPanel/JoinButton", "key Escape", "wait 0.2");
            Assert.Contains("Approval: False", log);
            Assert.Contains("refused", log);
            Assert.DoesNotContain("Exception", log);
            Assert.Equal("nothing at Player(Clone)", p.Show("Player(Clone)"));
            // After the refusal the client is no longer listening and no player was spawned.
            Assert.False(NetworkManager.Singleton.IsListening);
        }

        [Fact]
        public void ArchiveLoadsASavedShipOntoThePlayer()
        {
            var p = Host();
            p.Do("click MothershipCanvas/ArchiveButton");
            // The archive lists one row for each file in the save folder.
            Assert.Equal(Directory.GetFiles("savefiles/ships").Length, Count(Archive + "Content"));
            string log = LoadShip(p);
            Assert.Contains("called BuildShipFromString", log);
            // The saved ship builds three parts under the model.
            Assert.Equal(3, Count("Player(Clone)/Model"));
            Assert.Equal("Player(Clone)/Model/ShipPart(Clone)#3 at (0, 1, -2)", p.Show("Player(Clone)/Model/ShipPart(Clone)#3"));
            Assert.Equal("MothershipCanvas/ShipNotLoadedText (inactive)", p.Show("MothershipCanvas/ShipNotLoadedText"));
            Assert.Equal("MothershipCanvas/StartExplorationButton interactable true", p.Show("MothershipCanvas/StartExplorationButton"));
            // Reopening and then cancelling leaves the panel inactive.
            p.Do("click MothershipCanvas/ArchiveButton", $"click {Archive}CancelButton");
            Assert.Equal("MothershipCanvas/ArchivePanel (inactive)", p.Show("MothershipCanvas/ArchivePanel"));
        }

        [Fact]
        public void StartExplorationActivatesTheShipAndClosesTheCanvas()
        {
            var p = Host();
            LoadShip(p);
            // A loaded ship alone does not enable the player while the mothership canvas is open.
            Assert.False(PlayerEnabled);
            p.Do("click MothershipCanvas/StartExplorationButton");
            Assert.Equal("MothershipCanvas (inactive)", p.Show("MothershipCanvas"));
            Assert.True(PlayerEnabled);
            Assert.True(Get<Ixmetro.Game.InputController>("Player(Clone)").enabled);
            Assert.Equal("IngameUI/HealthText text \"100 HP\"", p.Show("IngameUI/HealthText"));
            // Escape during exploration disables the player and a second press re-enables it.
            p.Do("key Escape");
            Assert.False(PlayerEnabled);
            p.Do("key Escape");
            Assert.True(PlayerEnabled);
        }

        [Fact]
        public void EscapeMenuTogglesGoesToMothershipMainMenuAndExit()
        {
            var p = Host();
            LoadShip(p);
            p.Do("click MothershipCanvas/StartExplorationButton", "key Escape");
            Assert.Equal("EscapeMenu/Panel", p.Show("EscapeMenu/Panel"));
            p.Do("key Escape");
            Assert.Equal("EscapeMenu/Panel (inactive)", p.Show("EscapeMenu/Panel"));

            p.Do("key Escape", "click EscapeMenu/Panel/MothershipButton");
            Assert.Equal("EscapeMenu/Panel (inactive)", p.Show("EscapeMenu/Panel"));
            Assert.Equal("Player(Clone)/Model (inactive)", p.Show("Player(Clone)/Model"));
            Assert.Equal("MothershipCanvas", p.Show("MothershipCanvas"));
            // The two waits bracket five seconds: at 4.9 s the start button is still locked, and
            // by 5.1 s it is interactable again.
            p.Do("wait 4.9");
            Assert.Equal("MothershipCanvas/StartExplorationButton interactable false", p.Show("MothershipCanvas/StartExplorationButton"));
            p.Do("wait 0.2");
            Assert.Equal("MothershipCanvas/StartExplorationButton interactable true", p.Show("MothershipCanvas/StartExplorationButton"));

            p.Do("key Escape", "click EscapeMenu/Panel/MainMenuButton", "wait 0.1");
            Assert.False(NetworkManager.Singleton.IsListening);
            Assert.Equal("nothing at Player(Clone)", p.Show("Player(Clone)"));
            // Hosting again from the same game must spawn a fresh player at the start position.
            Host(p);
            Assert.Equal("Player(Clone) at (0, 1, 0)", p.Show("Player(Clone)"));
            p.Do("key Escape", "click EscapeMenu/Panel/ExitButton");
            // The exit button stops the whole game.
            Assert.True(p.Game.Stopped);
        }

        [Fact]
        public void HostingAgainAfterMainMenuKeepsTheHudOnTheNewPlayer()
        {
            var p = Host();
            p.Do("key Escape", "click EscapeMenu/Panel/MainMenuButton");
            // The returning menu's approval check is the only one.
            Assert.Single(Regex.Matches(p.Do("click Canvas/GameList/GameRow(Clone)", "click Canvas/StartGameButton"), "Approval:"));
            Assert.Equal("IngameUI/HealthText text \"100 HP\"", p.Show("IngameUI/HealthText"));
            // The HUD's target must be the newly spawned player, not the one destroyed on leaving.
            Assert.Same(Ixmetro.Game.UI.IngameUIController.Instance.Target, Get<GamePlayer>("Player(Clone)"));
        }

        [Fact]
        public void ArchiveLoadNeedsAChoiceListsEachShipOnceAndKeepsTheShipOnABadFile()
        {
            var p = Host();
            // Load with no ship chosen keeps the panel open and does not unlock exploration.
            p.Do("click MothershipCanvas/ArchiveButton", $"click {Archive}LoadButton");
            Assert.Equal("MothershipCanvas/ArchivePanel", p.Show("MothershipCanvas/ArchivePanel"));
            Assert.Equal("MothershipCanvas/StartExplorationButton interactable false", p.Show("MothershipCanvas/StartExplorationButton"));
            p.Do($"click {Archive}CancelButton", "click MothershipCanvas/ArchiveButton");
            Assert.Equal(Directory.GetFiles("savefiles/ships").Length, Count(Archive + "Content"));

            LoadShip(p);
            // Loading twice still gives three parts, so a load replaces the model instead of
            // adding to it.
            LoadShip(p);
            Assert.Equal(3, Count("Player(Clone)/Model"));
            // A file naming an unknown part type; the finally block deletes it so that the file
            // count checked in other tests stays correct.
            File.WriteAllText("savefiles/ships/Broken.ship", "Hull:Bow,Hull:Keel,");
            try
            {
                Assert.Contains("no module loaded with the type 'Keel'", LoadShip(p, "Broken"));
                // The failed load leaves the previously loaded three parts in place.
                Assert.Equal(3, Count("Player(Clone)/Model"));
            }
            finally { File.Delete("savefiles/ships/Broken.ship"); }
        }

        [Fact]
        public void PlayerStaysDisabledUntilCanvasAndPanelAreBothClosed()
        {
            var p = Host();
            LoadShip(p);
            // Escape pressed while the canvas is open does not enable the player, whatever the
            // escape panel's state.
            p.Do("key Escape", "key Escape");
            Assert.False(PlayerEnabled);
            p.Do("click MothershipCanvas/StartExplorationButton");
            Assert.True(PlayerEnabled);
            // Going back to the mothership and waiting out the five-second lock disables the
            // player until exploration is started again.
            p.Do("key Escape", "click EscapeMenu/Panel/MothershipButton", "wait 5.1");
            Assert.False(PlayerEnabled);
            p.Do("click MothershipCanvas/StartExplorationButton");
            Assert.True(PlayerEnabled);
        }

        [Fact]
        public void ClientShipIsLoadedShownAndHiddenThroughTheServer()
        {
            var p = new Player();
            p.Do("click Canvas/JoinPanel/JoinButton");
            LoadShip(p);
            Assert.Equal(3, Count("Player(Clone)/Model"));
            p.Do("click MothershipCanvas/StartExplorationButton");
            // On a client the ship becomes visible only when exploration starts, and hides again
            // on returning to the mothership.
            Assert.Equal("Player(Clone)/Model at (0, 1, 2)", p.Show("Player(Clone)/Model"));
            p.Do("key Escape", "click EscapeMenu/Panel/MothershipButton");
            Assert.Equal("Player(Clone)/Model (inactive)", p.Show("Player(Clone)/Model"));
            p.Do("key Escape", "click EscapeMenu/Panel/MainMenuButton", "wait 0.1");
            Assert.False(NetworkManager.Singleton.IsListening);
            // Leaving the session returns to the main menu, whose designer button is usable again.
            Assert.Equal("Canvas/DesignerButton interactable true", p.Show("Canvas/DesignerButton"));
        }
    }
}
