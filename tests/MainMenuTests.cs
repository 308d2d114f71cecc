/*
 * Checks the main menu scene through a Player: the game list, the create and join forms, and what
 * they leave in NetworkManager.Singleton, its UNetTransport and PlayerPrefs. HostOn and JoinWith
 * type into a form, press its button and wait 0.1 s before the asserts read the result; both
 * return the game's log, in which the tests look for the hosting and joining lines. Tests that
 * need values saved earlier build a second Player with freshPrefs false.
 */
using System.Linq;
using System.Text;
using MLAPI;
using MLAPI.Transports.UNET;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Scene 0, the main menu: its jobs, the rules they rest on, and the mended faults of the game form.</summary>
    public class MainMenuTests
    {
        /// <summary>
        /// Row #1 is the create row; the sample games follow from #2.
        /// </summary>
        private const string CreateRow = "Canvas/GameList/GameRow(Clone)#1";
        private const string GameRow = "Canvas/GameList/GameRow(Clone)#2";

        /// <summary>
        /// The transport the forms set up; the tests read ConnectAddress, ConnectPort and
        /// ServerListenPort from it.
        /// </summary>
        private static UNetTransport Transport => NetworkManager.Singleton.GetComponent<UNetTransport>();

        /// <summary>
        /// Counts log lines that contain TEXT, so a message logged twice counts as two.
        /// </summary>
        private static int Count(string log, string text) => log.Split('\n').Count(l => l.Contains(text));

        /// <summary>Opens the create form, types the port, clicks StartGameButton; returns what the game logged.</summary>
        private static string HostOn(Player p, string port) =>
            p.Do("click " + CreateRow, "type Canvas/PortInput " + port, "click Canvas/StartGameButton", "wait 0.1");

        private static string JoinWith(Player p, string ip, string port) =>
            p.Do("type Canvas/JoinPanel/IpInput " + ip, "type Canvas/JoinPanel/PortInput " + port, "click Canvas/JoinPanel/JoinButton", "wait 0.1");

        [Fact]
        public void GameListShowsCreateRowAndSampleGames()
        {
            var p = new Player();
            Assert.Equal(CreateRow + "/GameName text \"+    Create Game\"", p.Show(CreateRow + "/GameName"));
            // Sample rows #2 to #4 carry values numbered by i, and no row #5 exists.
            for (int i = 1; i <= 3; i++)
            {
                string row = "Canvas/GameList/GameRow(Clone)#" + (i + 1);
                Assert.Equal($"{row}/GameName text \"GameName{i}\"", p.Show(row + "/GameName"));
                Assert.Equal($"{row}/Playtime text \"{i} h\"", p.Show(row + "/Playtime"));
                Assert.Equal($"{row}/Date text \"0{i}/05/2021\"", p.Show(row + "/Date"));
            }
            Assert.Equal("nothing at Canvas/GameList/GameRow(Clone)#5", p.Show("Canvas/GameList/GameRow(Clone)#5"));
        }

        [Fact]
        public void CreateGameHostsWithTypedNameAndPortAndLoadsTheGame()
        {
            var p = new Player();
            p.Do("click " + CreateRow);
            // The create form starts with port 7777 and the placeholder name.
            Assert.Equal("Canvas/PortInput input \"7777\"", p.Show("Canvas/PortInput"));
            Assert.Equal("Canvas/PlayerNameInput input \"name\"", p.Show("Canvas/PlayerNameInput"));
            string log = p.Do("type Canvas/GameNameInput My Game", "type Canvas/PlayerNameInput Bob", "type Canvas/PortInput 8123",
                "click Canvas/StartGameButton", "wait 0.1");
            // Port 8123 must reach both the connect and listen port of the transport, and Bob must
            // be stored under PlayerName.
            Assert.Contains("Hosting with port: 8123", log);
            Assert.Equal("Bob", PlayerPrefs.GetString("PlayerName"));
            Assert.Equal(8123, Transport.ConnectPort);
            Assert.Equal(8123, Transport.ServerListenPort);
            Assert.True(NetworkManager.Singleton.IsHost);
            Assert.Equal("MothershipCanvas", p.Show("MothershipCanvas"));
            // Hosting loads the mothership scene with the player at (0, 1, 0).
            Assert.Equal("Player(Clone) at (0, 1, 0)", p.Show("Player(Clone)"));

            // The saved name comes back in the form at the next start.
            var next = new Player(freshPrefs: false);
            // The second Player, with freshPrefs false, must find Bob in the form.
            next.Do("click " + CreateRow);
            Assert.Equal("Canvas/PlayerNameInput input \"Bob\"", next.Show("Canvas/PlayerNameInput"));
        }

        [Fact]
        public void ExistingGameShowsReadOnlyValuesAndHostsWithThem()
        {
            var p = new Player();
            // The typed port, name and address must be ignored for an existing game: the fields
            // keep the game's values, and hosting uses them.
            p.Do("click " + GameRow, "type Canvas/PortInput 1234", "type Canvas/PlayerNameInput Bob", "type Canvas/IpInput 10.0.0.9");
            Assert.Equal("Canvas/HeaderText text \"You are about to start \"Test\"\"", p.Show("Canvas/HeaderText"));
            Assert.Equal("Canvas/IpInput input \"127.0.0.1\"", p.Show("Canvas/IpInput"));
            Assert.Equal("Canvas/PortInput input \"7777\"", p.Show("Canvas/PortInput"));
            Assert.Equal("Canvas/PlayerNameInput input \"Player1\"", p.Show("Canvas/PlayerNameInput"));
            Assert.Equal("Canvas/GameNameInput (inactive)", p.Show("Canvas/GameNameInput"));
            Assert.Contains("Hosting with port: 7777", p.Do("click Canvas/StartGameButton", "wait 0.1"));
            Assert.Equal("Player1", PlayerPrefs.GetString("PlayerName"));
            Assert.Equal("MothershipCanvas", p.Show("MothershipCanvas"));
        }

        [Fact]
        public void CancelHidesTheForm()
        {
            var p = new Player();
            p.Do("click " + CreateRow, "click Canvas/CancelButton");
            // All eight form elements are hidden again, and the game list is shown.
            foreach (var name in new[] { "HeaderText", "GameNameInput", "PlayerNameInput", "IpInput", "PortInput", "CopyButton", "StartGameButton", "CancelButton" })
                Assert.Equal($"Canvas/{name} (inactive)", p.Show("Canvas/" + name));
            Assert.Equal("Canvas/GameList", p.Show("Canvas/GameList"));
        }

        [Fact]
        public void JoinSavesNameSetsTransportSendsPasswordAndSpawnsThePlayer()
        {
            var p = new Player();
            Assert.Equal("Canvas/JoinPanel/PlayerNameInput input \"name\"", p.Show("Canvas/JoinPanel/PlayerNameInput"));
            p.Do("type Canvas/JoinPanel/PlayerNameInput Alice");
            string log = JoinWith(p, "10.0.0.5", "9000");
            // The client must connect with the typed address and port, and the log shows the
            // connection was approved.
            Assert.Contains("Joining with ipadress: 10.0.0.5, port: 9000", log);
            Assert.Contains("Approval: True", log);
            Assert.Equal("10.0.0.5", Transport.ConnectAddress);
            Assert.Equal(9000, Transport.ConnectPort);
            // The connection data is read back as ASCII text.
            Assert.Equal("password", Encoding.ASCII.GetString(NetworkManager.Singleton.NetworkConfig.ConnectionData));
            // Joining makes a client, not a host, and the player still spawns.
            Assert.True(NetworkManager.Singleton.IsClient && !NetworkManager.Singleton.IsHost);
            Assert.Equal("Player(Clone) at (0, 1, 0)", p.Show("Player(Clone)"));

            var next = new Player(freshPrefs: false);
            Assert.Equal("Canvas/JoinPanel/PlayerNameInput input \"Alice\"", next.Show("Canvas/JoinPanel/PlayerNameInput"));
        }

        [Fact]
        public void PortInputsTakeDigitsOnly()
        {
            var p = new Player();
            // A letter typed into either port field is dropped, so 77a7 leaves 777.
            p.Do("type Canvas/JoinPanel/PortInput 77a7", "click " + CreateRow, "type Canvas/PortInput 77a7");
            Assert.Equal("Canvas/JoinPanel/PortInput input \"777\"", p.Show("Canvas/JoinPanel/PortInput"));
            Assert.Equal("Canvas/PortInput input \"777\"", p.Show("Canvas/PortInput"));
        }

        [Fact]
        public void DropdownSampleAsksForASelectionThenShowsBothValues()
        {
            var p = new Player();
            p.Do("click Canvas/DropdownSample/Button");
            // Clicking with nothing chosen shows the error text.
            Assert.Equal("Canvas/DropdownSample/Text text \"Error: Please make a selection\"", p.Show("Canvas/DropdownSample/Text"));
            string shown = p.Do("choose Canvas/DropdownSample/DropdownWithoutPlaceholder 2", "choose Canvas/DropdownSample/DropdownWithPlaceholder 1",
                "click Canvas/DropdownSample/Button", "show Canvas/DropdownSample/Text");
            // Trim and removing carriage returns let the check hold with either line ending.
            Assert.Equal("Canvas/DropdownSample/Text text \"Selected values:\n2 - 1\"", shown.Trim().Replace("\r", ""));
        }

        [Fact]
        public void ExitButtonEndsTheProgram()
        {
            var p = new Player();
            // Execute returns false for the exit click, the game stops, and a show afterwards
            // outputs nothing.
            Assert.False(p.Game.Execute("click Canvas/ExitButton"));
            Assert.True(p.Game.Stopped);
            Assert.Equal("", p.Do("show"));
        }

        [Fact]
        public void JoinFallsBackForShortAddressAndUnusablePort()
        {
            foreach (var (ip, port, wantIp, wantPort) in new[] { ("1.2.34", "1", "127.0.0.1", 7777), ("1.2.3.4", "2", "1.2.3.4", 2), ("10.0.0.5", "", "10.0.0.5", 7777) })
            {
                var p = new Player();
                JoinWith(p, ip, port);
                Assert.Equal(wantIp, Transport.ConnectAddress);
                Assert.Equal(wantPort, Transport.ConnectPort);
            }
        }

        [Fact]
        public void HostFallsBackToDefaultPortForOneOrLess()
        {
            // Port 1 gives the default 7777 while port 2 is kept.
            Assert.Contains("Hosting with port: 7777", HostOn(new Player(), "1"));
            Assert.Equal(7777, Transport.ServerListenPort);
            Assert.Contains("Hosting with port: 2", HostOn(new Player(), "2"));
            Assert.Equal(2, Transport.ServerListenPort);
        }

        [Fact]
        public void FormOpenedTwiceHostsOnceWithCurrentValues()
        {
            var p = new Player();
            // The form is opened for an existing game and cancelled first; hosting afterwards must
            // use the newly typed port and start only once.
            p.Do("click " + GameRow, "click Canvas/CancelButton");
            string log = HostOn(p, "8123");
            Assert.Equal(1, Count(log, "Hosting with port"));
            Assert.Contains("Hosting with port: 8123", log);
            // The whole scene shows a single player.
            Assert.Equal(1, Count(p.Do("show"), "Player(Clone) at"));
        }

        [Fact]
        public void EmptyPortHostsOnDefaultPort()
        {
            var p = new Player();
            // An empty port must not throw: it hosts on 7777 and loads the mothership.
            string log = HostOn(p, "");
            Assert.DoesNotContain("Exception", log);
            Assert.Contains("Hosting with port: 7777", log);
            Assert.Equal(7777, Transport.ConnectPort);
            Assert.Equal("MothershipCanvas", p.Show("MothershipCanvas"));
        }
    }
}
