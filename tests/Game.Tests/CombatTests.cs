/*
 * Plays scripted game runs through CGameRun.Run and checks the text it returns for weapon ammo and
 * state, sounds, rumble, lights, dogs, player health and score. Most scripts start from
 * LevelTests.PlayDemoLevel1, and each "show" adds a dump of the current state to that text. Weapon
 * lines follow CWeapon.Describe, which prints the name, then clip/remaining, then the state, as in
 * "ShotGun 5/12 Reloading". A full weapon starts with ClipSize rounds loaded and ClipSize times
 * (Clips - 1) in reserve, so the starting 6/12 and 12/36 mean clips of 6 and 12.
 */
using Xunit;

namespace Monastery2.Tests
{
    public class CombatTests
    {
        // Walks towards the first dog's spawn point, looks down at it and waits for it.
        internal static readonly string[] MeetDog = { "Enter", "", "Enter", "[75] W", "[50] mouse.move=0,10", "[20]" };

        /// <summary>
        /// xUnit builds a new instance of the class for every fact, so this runs before each test.
        /// </summary>
        public CombatTests()
        {
            CGameRun.NewSaveFolder();
        }

        [Fact]
        public void AnAutomaticGunRepeatsWhileHeldAndASingleShotGunDoesNot()
        {
            // Holding the button for the same time on both guns should give different results. The
            // ShotGun fires once, leaving 5/12, because a single-shot weapon returns early from a
            // repeated Fire. The SubMachineGun fires ten times, leaving 12 - 10 = 2, and it plays
            // one Fire sound per shot.
            string screen = CGameRun.Run([.. LevelTests.PlayDemoLevel1, "[60] mouse.Left", "show", "PageUp", "[60] mouse.Left", "show"]);

            Assert.Contains("weapon ShotGun 5/12", screen);
            Assert.Contains("  Ammo: 5/12", screen);
            Assert.Contains("weapon SubMachineGun 2/36", screen);
            Assert.Contains("  Ammo: 2/36", screen);
            Assert.Equal(10, screen.Split("sound SubMachineGunFire").Length - 1);
        }

        [Fact]
        public void ReloadRefillsTheClipByHandOrByItselfWhenEmpty()
        {
            // The ShotGun's manual reload moves only the one missing round: 12 - 1 leaves 6/11.
            // With the button held, the SubMachineGun empties to 0/36 and then starts Reloading
            // with no R press. That needs mAutoReloading, and the reload refills all 12 rounds,
            // leaving 24 in reserve.
            string screen = CGameRun.Run([.. LevelTests.PlayDemoLevel1, "mouse.Left", "[60]", "R", "show", "[100]", "show", "PageUp", "[80] mouse.Left", "show", "[80]", "show"]);

            Assert.Contains("weapon ShotGun 5/12 Reloading", screen);
            Assert.Contains("weapon ShotGun 6/11 Idle", screen);
            Assert.Contains("weapon SubMachineGun 0/36 Reloading", screen);
            Assert.Contains("weapon SubMachineGun 12/24 Idle", screen);
        }

        [Fact]
        public void KeysShouldersAndTheWheelSwitchWeapons()
        {
            string screen = CGameRun.Run([.. LevelTests.PlayDemoLevel1, "PageUp", "show", "PageDown", "show", "pad.RightShoulder", "show", "pad.LeftShoulder", "show", "mouse.scroll=1", "show", "mouse.scroll=-1", "show"]);

            string[] ammo = System.Array.FindAll(screen.Split('\n'), line => line.StartsWith("  Ammo:"));
            // These lines are matched exactly, trailing padding included. Each input in the script
            // switches weapons, so the listed values alternate between the two guns.
            Assert.Equal(new string[] { "  Ammo: 12/36  ", "  Ammo: 6/12   ", "  Ammo: 12/36  ", "  Ammo: 6/12   ", "  Ammo: 12/36  ", "  Ammo: 6/12   " }, ammo);
        }

        [Fact]
        public void TheMuzzleLightShinesWhileFiringBlinksOnAnAutomaticGunAndFiringRumbles()
        {
            // The second "show" comes after the Firing state has ended, so LastLine must then
            // report the muzzle light as off.
            string single = CGameRun.Run([.. LevelTests.PlayDemoLevel1, "mouse.Left", "[20]", "show", "[40]", "show"]);
            // The automatic gun is checked two steps after its first shot. It is still Firing with
            // 11/36, but its last scene line already shows the light blinked off.
            string automatic = CGameRun.Run([.. LevelTests.PlayDemoLevel1, "PageUp", "mouse.Left", "show", "[2]", "show"]);

            Assert.Contains("rumble right 0.4 for 0.08s", single);
            Assert.Contains("weapon ShotGun 5/12 Firing", single);
            Assert.Contains("scene: FlashLight on, MuzzleLight on", single);
            Assert.Contains("scene: FlashLight on, MuzzleLight off", CGameRun.LastLine(single, "scene"));
            Assert.Contains("scene: FlashLight on, MuzzleLight on", automatic);
            Assert.Contains("weapon SubMachineGun 11/36 Firing", CGameRun.LastLine(automatic, "Player One"));
            Assert.Contains("scene: FlashLight on, MuzzleLight off", CGameRun.LastLine(automatic, "scene"));
        }

        [Fact]
        public void ADogAppearsNearItsSpawnPointChasesRoaringAndBites()
        {
            // MeetDog[4..] keeps only its last two entries, the look down and the wait. The walk
            // is replaced by "[70] W" and "[5] W", 75 in all like MeetDog's "[75] W", with a show
            // in between. One bite brings the player to 25/100 and 75% health, while Dog 2 stays
            // hidden at the origin.
            string screen = CGameRun.Run([.. LevelTests.PlayDemoLevel1, "[70] W", "show", "[5] W", "show", .. MeetDog[4..], "show", "[40]", "show"]);

            Assert.Contains("Dog 1: Playing at (0.00, 0.00, 0.00) damage 0/100 hidden", screen);
            Assert.Contains("sound DogChase", screen);
            Assert.Contains("Dog 1: Playing at (0.00, 0.00, 7.53) damage 0/100 visible, animation 4", screen);
            Assert.Contains("sound DogAttack", screen);
            Assert.Contains("Player One: Playing at (0.00, 0.00, 6.35) damage 25/100", screen);
            Assert.Contains("  Health: 75%", screen);
            Assert.Contains("open PlayerBlood", screen);
            Assert.Contains("rumble left 1 for 0.25s", screen);
            Assert.Contains("Dog 2: Playing at (0.00, 0.00, 0.00) damage 0/100 hidden", CGameRun.LastLine(screen, "Dog 2"));
        }

        [Fact]
        public void ShotDogsBleedAndDieAndEachKillScoresAHundred()
        {
            // The waits between clicks let each shot's Firing state end, since Fire does nothing
            // unless the weapon is Idle. Two hits raise Dog 1's damage from 0 to 50 to 100, and
            // three shots leave the ShotGun at 3/12.
            string screen = CGameRun.Run([.. LevelTests.PlayDemoLevel1, "[62] W", "[10] W mouse.move=0,10", "mouse.Left", "show", "[41]", "mouse.Left", "show", "[60]", "mouse.Left", "show", "[100] S", "[95] D", .. LevelTests.SeeResults]);

            Assert.Contains("Dog 1: Playing at (0.00, 0.00, 12.00) damage 50/100 visible, animation 6, blood 0.9", screen);
            Assert.Contains("sound DogHurt", screen);
            Assert.Contains("sound DemonFall", screen);
            Assert.Contains("Dog 1: Playing at (0.00, 0.00, 10.87) damage 100/100 visible, animation 7, blood 0.00", screen);
            Assert.Contains("weapon ShotGun 3/12", screen);
            Assert.Contains("Dog 1: Finished at (0.00, 0.00, 10.87)", CGameRun.LastLine(screen, "Dog 1"));
            Assert.Contains("  LevelScore:   Level score:    775", screen);
        }

        [Fact]
        public void BittenToDeathThePlayerFallsAndTheLevelIsLost()
        {
            // At 25 damage per bite, as in the dog test, four bites bring the player to 100/100.
            // The camera pattern then accepts a height of 1.00 to 1.49 and a roll of 10 to 59.
            string screen = CGameRun.Run([.. MeetDog, "[200]", "show", .. LevelTests.SeeResults]);

            Assert.Contains("  Health: 0%", screen);
            Assert.Contains("Player One: Finished at (0.00, 0.00, 6.34) damage 100/100 visible; weapon hidden", screen);
            Assert.Contains("FlashLightModel hidden", screen);
            Assert.Contains("  GameOver: Game over", screen);
            Assert.Contains("  LevelScore:   Level score:      0", screen);
            Assert.Matches("camera FirstPerson1 at \\(0.00, 1.[0-4][0-9], 6.34\\) yaw 0 pitch 25 roll [1-5][0-9]", CGameRun.LastLine(screen, "camera"));
        }
    }
}
