/*
 * Drives the exploration scene end to end. Every test builds a fresh Player and runs Explore, then
 * feeds it timed text commands such as move, mouse, hold and wait, and asserts on the strings that
 * Show and Do return. The helpers turn those strings back into numbers: At parses the trailing
 * position, Guns subtracts the ship's position from its Guns child to give the heading, Fill reads
 * an image's fill amount and CompassPoints counts compass markers. The expected positions and
 * times follow from the scene's speeds and spawn points, so changing one of those means changing
 * the asserted values.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>Scene 1 once exploring: flying, guns, torpedoes, enemies, spawn area, death and respawn, HUD.</summary>
    public class CombatTests
    {
        private static Player Explore()
        {
            var p = new Player();
            // Picks the first game row, starts the game, loads the first ship in the archive and
            // starts exploration, so every test begins from the same ship in the same place.
            p.Do("click Canvas/GameList/GameRow(Clone)", "click Canvas/StartGameButton", "click MothershipCanvas/ArchiveButton",
                "click MothershipCanvas/ArchivePanel/Content/ShipButton(Clone)", "click MothershipCanvas/ArchivePanel/LoadButton",
                "click MothershipCanvas/StartExplorationButton");
            return p;
        }

        /// <summary>Where `show PATH` says the object is.</summary>
        private static float[] At(Player p, string path)
        {
            // The pattern is anchored to the end of the Show line, so "Rock at (0, 1, 12)" gives
            // 0, 1 and 12; a line of another form, such as "nothing at Rock", fails the assert
            // with the path as its message.
            var m = Regex.Match(p.Show(path), @"at \((\S+), (\S+), (\S+)\)$");
            Assert.True(m.Success, path);
            // Invariant culture, so the dot in values such as 5.1 parses on any machine culture.
            return new[] { 1, 2, 3 }.Select(i => float.Parse(m.Groups[i].Value, CultureInfo.InvariantCulture)).ToArray();
        }

        /// <summary>Where the player's guns are, from the player: it shows which way the ship points.</summary>
        private static float[] Guns(Player p)
        {
            float[] ship = At(p, "Player(Clone)"), guns = At(p, "Player(Clone)/Guns");
            // The offset is in world axes, so a ship turned 90 degrees to the right has a large x
            // part and a z part near zero, which the first test checks.
            return new[] { guns[0] - ship[0], guns[1] - ship[1], guns[2] - ship[2] };
        }

        /// <summary>
        /// Takes the value after "fill" at the end of the line, e.g. 0.5 from
        /// "Enemy/HealthBar(Clone)/BarRed fill 0.5"; a line without it leaves the group empty and
        /// float.Parse throws.
        /// </summary>
        private static float Fill(Player p, string path) =>
            float.Parse(Regex.Match(p.Show(path), @"fill (\S+)$").Groups[1].Value, CultureInfo.InvariantCulture);

        /// <summary>
        /// Counts the lines of the show output that name CompassPoint(Clone), one per marker under
        /// the compass.
        /// </summary>
        private static int CompassPoints(Player p) => p.Do("show IngameUI/Compass").Split('\n').Count(l => l.Contains("CompassPoint(Clone)"));

        [Fact]
        public void FlyingMovesTheShipAndTheMouseTurnsIt()
        {
            var p = Explore();
            // Each axis is held for 1 s and released before the next, so the asserted position is
            // the sum of three separate moves at the ship's speeds.
            p.Do("move 0 1", "wait 1", "move 1 0", "wait 1", "move 0 0", "updown 1", "wait 1", "updown 0");
            Assert.Equal("Player(Clone) at (5.1, 6.1, 10.2)", p.Show("Player(Clone)"));
            p.Do("mouse 980 550", "wait 1");
            Assert.Equal("Player(Clone)/Guns at (5.1, 5.1, 13.3)", p.Show("Player(Clone)/Guns"));
            // To the right it turns about 90 degrees in 1.5 s; up, the nose stops at 45 degrees.
            p.Do("mouse 1900 540", "wait 1.5", "mouse 960 1070", "wait 3", "mouse 960 540");
            var guns = Guns(p);
            // The ranges bracket the heading after the turns: about 2.9 to the side and 1.5 up,
            // with the forward part near zero.
            Assert.InRange(guns[0], 2.85f, 2.95f);
            Assert.InRange(guns[1], 1.46f, 1.51f);
            Assert.InRange(guns[2], -0.1f, 0.1f);
        }

        [Fact]
        public void GunsDestroyTheRockAndDamageTheEnemy()
        {
            var p = Explore();
            // Calls the damage method directly with -50; the health text must still read 100 HP,
            // so negative damage may not raise the shown health above it.
            Example.Game.Find("Player(Clone)").GetComponent<Ixmetro.Game.Player>().GetDamageServerRpc(-50);
            Assert.Equal("IngameUI/HealthText text \"100 HP\"", p.Show("IngameUI/HealthText"));
            p.Do("hold Mouse0", "wait 0.3");
            // After 0.3 s of fire the rock still stands and after 0.7 s in total it is gone, which
            // bounds how long the guns need to destroy it.
            Assert.Equal("Rock at (0, 1, 12)", p.Show("Rock"));
            p.Do("wait 0.4", "release Mouse0");
            Assert.Equal("nothing at Rock", p.Show("Rock"));
            // Level with the enemy's patrol, beyond its detection distance, shooting where it turns at WaypointA.
            p.Do("updown 1", "wait 0.18", "updown 0", "move -1 1", "wait 3.6", "move 0 0", "hold Mouse0", "wait 3");
            // A fill between 0.1 and 0.9 means the enemy took hits but was not destroyed.
            Assert.InRange(Fill(p, "Enemy/HealthBar(Clone)/BarRed"), 0.1f, 0.9f);
        }

        [Fact]
        public void TorpedoesReloadHomeDamageExplodeAndGo()
        {
            var p = Explore();
            // Holding Mouse1 starts the reload shown on TorpedoBar, from 0 and about half full
            // after 0.5 s.
            p.Do("move 1 0", "wait 1", "move 0 0", "hold Mouse1");
            Assert.Equal("IngameUI/TorpedoBar fill 0", p.Show("IngameUI/TorpedoBar"));
            Assert.Equal("IngameUI/TorpedoCurrent text \"0\"", p.Show("IngameUI/TorpedoCurrent"));
            p.Do("wait 0.5");
            Assert.InRange(Fill(p, "IngameUI/TorpedoBar"), 0.3f, 0.7f);
            // Released after 1.1 s of holding: no third Torpedo(Clone) exists, and 1.4 s later the
            // bar is full and TorpedoCurrent shows 1.
            p.Do("wait 0.6", "release Mouse1", "wait 1.4");
            Assert.Equal("nothing at Torpedo(Clone)#3", p.Show("Torpedo(Clone)#3"));
            Assert.Equal("IngameUI/TorpedoBar fill 1", p.Show("IngameUI/TorpedoBar"));
            Assert.Equal("IngameUI/TorpedoCurrent text \"1\"", p.Show("IngameUI/TorpedoCurrent"));
            // Fired beside the rock, they turn after the enemy patrolling to the left; two hits of 10 destroy it.
            Assert.True(At(p, "Torpedo(Clone)")[0] < 3);
            p.Do("wait 4");
            Assert.Equal("nothing at Enemy", p.Show("Enemy"));
            // The torpedo's Model goes inactive when it explodes, while the torpedo object stays
            // until it is gone 6 s later.
            Assert.Equal("Torpedo(Clone)/Model (inactive)", p.Show("Torpedo(Clone)/Model"));
            p.Do("wait 6");
            Assert.Equal("nothing at Torpedo(Clone)", p.Show("Torpedo(Clone)"));
            // With no ship left to follow one flies straight on and explodes after its 6 s.
            p.Do("key Mouse1", "wait 5.8");
            // Only the first word is compared, so the check holds whatever Show adds after the
            // path of an active model; active at 5.8 s and inactive at 6.1 s puts the lifetime
            // within 0.3 s.
            Assert.Equal("Torpedo(Clone)/Model", p.Show("Torpedo(Clone)/Model").Split(' ')[0]);
            p.Do("wait 0.3");
            Assert.Equal("Torpedo(Clone)/Model (inactive)", p.Show("Torpedo(Clone)/Model"));
            p.Do("wait 6");
            Assert.Equal("nothing at Torpedo(Clone)", p.Show("Torpedo(Clone)"));
        }

        [Fact]
        public void EnemyPatrolsThenChasesAndShootsThePlayer()
        {
            var p = Explore();
            p.Do("wait 2");
            var enemy = At(p, "Enemy");
            // After 2 s the enemy has moved left past x = -3 while staying near z = 80 on its
            // patrol line.
            Assert.True(enemy[0] < -3 && Math.Abs(enemy[2] - 80) < 2, "heads for WaypointA");
            p.Do("wait 6");
            // Still right of x = -17 after 8 s means it reversed before going further left.
            Assert.True(At(p, "Enemy")[0] > -17, "turned back at WaypointA");
            // Within 30 and in sight, beside the spawn area: it comes for the player and shoots.
            p.Do("move -0.7 1", "wait 3.6", "move 0 1", "wait 2", "move 0 0", "wait 4");
            // z under 75 means it left its patrol line near 80 toward the player, and the changed
            // health text shows it hit.
            Assert.True(At(p, "Enemy")[2] < 75);
            Assert.NotEqual("IngameUI/HealthText text \"100 HP\"", p.Show("IngameUI/HealthText"));
            // Dead, the player is no target: the enemy, set close beside it, patrols and holds its fire.
            var player = Example.Game.Find("Player(Clone)").transform;
            // 1000 damage kills the player at once; the short wait lets the death take effect
            // before the enemy is moved.
            player.GetComponent<Ixmetro.Game.Player>().GetDamageServerRpc(1000);
            p.Do("wait 0.1");
            var enemyShip = Example.Game.Find("Enemy").transform;
            // Placed 10 units along x and turned to face the player, so only the player's dead
            // state can keep it from firing.
            enemyShip.position = player.position + new UnityEngine.Vector3(10, 0, 0);
            enemyShip.LookAt(player.position, UnityEngine.Vector3.up);
            p.Do("wait 0.3");
            // An emission rate of 0 on the Guns particle system means the guns are not firing.
            Assert.Equal(0f, enemyShip.Find("Guns").GetComponent<UnityEngine.ParticleSystem>().emission.rateOverTime.constant);
        }

        [Fact]
        public void SpawnAreaSpawnsOneEnemyPerOffsetWithItsValues()
        {
            var p = Explore();
            // Flying forward 3 s takes the ship into the spawn area; one enemy per offset appears,
            // at x = -6 and x = 6, and no third.
            p.Do("move 0 1", "wait 3", "move 0 0");
            Assert.Equal("Enemy(Clone) at (-6, 1, 37)", p.Show("Enemy(Clone)"));
            Assert.Equal("Enemy(Clone)#2 at (6, 1, 37)", p.Show("Enemy(Clone)#2"));
            Assert.Equal("nothing at Enemy(Clone)#3", p.Show("Enemy(Clone)#3"));
            // The area's forward speed (0.01) in place of the prefab's 3, though the player is in reach.
            p.Do("wait 2");
            // At the area's speed of 0.01 per second the enemy moves about 0.02 in 2 s, so z stays
            // between 37 and 37.1; at 3 per second it would move about 6.
            Assert.InRange(At(p, "Enemy(Clone)")[2], 37f, 37.1f);
        }

        [Fact]
        public void DeadPlayerIsHiddenMovedAndBackWithFullLifeAfter5Seconds()
        {
            var p = Explore();
            // The forward flight ends in the player's death; the loop then polls in 0.1 s steps,
            // at most 100 of them, until the Model is inactive.
            p.Do("move 0 1", "wait 4.5", "move 0 0");
            for (int i = 0; i < 100 && p.Show("Player(Clone)/Model") != "Player(Clone)/Model (inactive)"; i++) p.Do("wait 0.1");
            // The dead ship is moved to one of four fixed points, and any of them passes.
            Assert.Contains(p.Show("Player(Clone)"), new[] { "(1, 1, 1)", "(2, 2, 2)", "(50, 20, 10)", "(10, 40, 50)" }.Select(s => "Player(Clone) at " + s));
            // While the player is dead, its health bar in the world is hidden and the HUD bar is
            // empty.
            Assert.Equal("HealthBars/HealthBar(Clone) (inactive)", p.Show("HealthBars/HealthBar(Clone)"));
            Assert.Equal("IngameUI/HealthBar fill 0", p.Show("IngameUI/HealthBar"));
            // Still hidden 4.7 s after the poll saw the death and back with full health at 5 s, so
            // the delay is checked to within 0.3 s.
            p.Do("wait 4.7");
            Assert.Equal("Player(Clone)/Model (inactive)", p.Show("Player(Clone)/Model"));
            p.Do("wait 0.3");
            Assert.Equal("IngameUI/HealthText text \"100 HP\"", p.Show("IngameUI/HealthText"));
            Assert.DoesNotContain("inactive", p.Show("Player(Clone)/Model"));
        }

        [Fact]
        public void CompassAndEnemyHealthBarFollowTheShips()
        {
            var p = Explore();
            // One compass point for the one enemy at the start; the enemy's blue bar is hidden and
            // its red bar full.
            Assert.Equal(1, CompassPoints(p));
            Assert.Equal("Enemy/HealthBar(Clone)/BarBlue (inactive)", p.Show("Enemy/HealthBar(Clone)/BarBlue"));
            Assert.Equal("Enemy/HealthBar(Clone)/BarRed fill 1", p.Show("Enemy/HealthBar(Clone)/BarRed"));
            // The point disappears as the ship flies away and returns when it flies back.
            p.Do("move 1 -1", "wait 4.5");
            Assert.Equal(0, CompassPoints(p));
            p.Do("move 0 1", "wait 4.5", "move 0 0");
            Assert.Equal(1, CompassPoints(p));
            // One torpedo halves the red bar; the second destroys the enemy, and its compass point
            // goes with it.
            p.Do("key Mouse1", "wait 4");
            Assert.Equal("Enemy/HealthBar(Clone)/BarRed fill 0.5", p.Show("Enemy/HealthBar(Clone)/BarRed"));
            p.Do("key Mouse1", "wait 4");
            Assert.Equal(0, CompassPoints(p));
        }

        [Fact]
        public void FlightRules()
        {
            var p = Explore();
            // Backing up for 1 s from the start at (0, 1, 0) moves the ship 5.1 along -z.
            p.Do("move 0 -1", "wait 1", "move 0 0");
            Assert.Equal("Player(Clone) at (0, 1, -5.1)", p.Show("Player(Clone)"));
            // At the screen's edge the mouse is outside the game view and turns nothing.
            p.Do("mouse 1920 540", "wait 1", "mouse 1900 1080", "wait 1");
            Assert.Equal("Player(Clone)/Guns at (0, 0, -2)", p.Show("Player(Clone)/Guns"));
            // x inside the dead zone, y outside: only the pitch changes.
            p.Do("mouse 970 1000", "wait 0.5", "mouse 960 540");
            var guns = Guns(p);
            // An x offset under 0.001 shows the yaw stayed unchanged while the mouse was below the
            // centre.
            Assert.True(Math.Abs(guns[0]) < 0.001f && guns[1] > -0.5f);
        }

        [Fact]
        public void SpawnAreaRules()
        {
            var p = Explore();
            // A torpedo through the area spawns nothing; only a player does, at every entry.
            p.Do("hold Mouse0", "wait 0.7", "release Mouse0", "key Mouse1", "wait 2");
            Assert.Equal("nothing at Enemy(Clone)", p.Show("Enemy(Clone)"));
            // Forward 3 s and then back 0.5 s; exactly four enemies, two per entry, means the
            // backing move counts as a second entry.
            p.Do("move 0 1", "wait 3", "move 0 -1", "wait 0.5", "move 0 0");
            Assert.Equal("Enemy(Clone)#4 at (6, 1, 37)", p.Show("Enemy(Clone)#4"));
            Assert.Equal("nothing at Enemy(Clone)#5", p.Show("Enemy(Clone)#5"));
        }

        [Fact]
        public void AnExplodedTorpedoHarmsNobody()
        {
            var p = Explore();
            // A torpedo is fired and the ship flies forward after it; once its model is inactive,
            // the health text must still read 100 HP.
            p.Do("key Mouse1", "wait 0.5", "move 0 1", "wait 1", "move 0 0");
            Assert.Equal("Torpedo(Clone)/Model (inactive)", p.Show("Torpedo(Clone)/Model"));
            Assert.Equal("IngameUI/HealthText text \"100 HP\"", p.Show("IngameUI/HealthText"));
        }
    }
}
