/*
 * Drives Main through Host's Tick, KeyDown, Press and UserInput, then checks the car, the player's
 * ped, the settings file and the lines in Host.Shown. Each test begins with Drive.Start, which
 * leaves the game time at 1501 ms after one 1.5 s window, so a Crash is measured against that
 * window's snapshot. Tick(1501) moves on one window, while a bare Tick() runs a frame without
 * moving the clock. KeyDown handlers run at once, outside any frame, but a Press counts only
 * during the next Tick. Host.Shown holds only the last frame's lines, so assertions on it come
 * after a Tick.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using Xunit;
using static VehicleDamageMod.Tests.Drive;

namespace VehicleDamageMod.Tests
{
    /// <summary>
    /// Each job of the script, run through Main as the host drives it.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Gives null when the last frame drew no such text, so an assertion on the result then
        /// fails instead of matching.
        /// </summary>
        static string HudText(string start) => Host.Shown.FirstOrDefault(l => l.StartsWith("text " + start));

        [Fact]
        public void CrashDamageScalesWithTheDropTheMultipliersAndTheClass()
        {
            // Stalling and the radiator roll are switched off so that only health changes follow
            // from the crash. The Compacts class brings in the 1.6 factor used below.
            Start(s => { s.BaseDamageMultiplier = 10f; s.EngineCanStall = false; s.Stage3RadiatorDamageChance = 0; },
                c => c.ClassType = VehicleClass.Compacts);
            // A hard brake with no damage is no crash.
            Crash(15f, 0f, 0f);
            // The drop from 20 to 5 m/s passes the stage 3 threshold of 10, yet the game lost no
            // health, so the script adds nothing.
            Assert.Equal(1000f, Car.EngineHealth);
            Assert.Equal(1000f, Car.BodyHealth);

            // The speed stays at 5 m/s, so the 15 below is still the drop from the 20 m/s
            // snapshot, not from the last frame. Both crashes fall at 1601 and 1701 ms, within 1.5
            // s of the 1501 ms tick.
            Crash(0f, 10f, 10f);
            // A 15 m/s drop: engine 15 × 10 × 1.6 = 240, body 15 × 7 × 1.6 = 168.
            Assert.Equal(990f - 240f, Car.EngineHealth, 2);
            Assert.Equal(990f - 168f, Car.BodyHealth, 2);
        }

        [Fact]
        public void StalledEngineStaysDeadUntilRepairIsTyped()
        {
            // A stall chance of 100 makes this 12 m/s drop, above the stage 3 threshold of 10,
            // stall the engine; the radiator roll is turned off.
            var main = Start(s => { s.Stage3StallChance = 100; s.Stage3RadiatorDamageChance = 0; });
            Crash(12f, 10f, 100f);
            // Each pass revives the engine from outside the script. One window later it is stopped
            // again, and the checks below find its health back at 0.
            for (int i = 0; i < 3; i++)
            {
                Car.EngineHealth = 500f;
                Car.IsEngineRunning = true;
                Host.Tick(1501);
                Assert.False(Car.IsEngineRunning);
            }
            // Wrong text, an empty answer and a cancelled box all leave the stall in place;
            // GetUserInput turns the cancelled box's null into "".
            foreach (string text in new[] { "fix", "", null })
            {
                Host.UserInput = text;
                Host.KeyDown(main.settings.TypingKey);
                Assert.Equal(0f, Car.EngineHealth);
            }
            Host.UserInput = "repair";
            Host.KeyDown(main.settings.TypingKey);
            // The tick moves the ticker posted by the key handler into Shown. The restored 720
            // comes from the 900 left by the game's hit, not from the 500 the loop wrote.
            Host.Tick();
            // 900 left after the hit, less 12 × 15 = 180.
            Assert.Equal(720f, Car.EngineHealth);
            Assert.True(Car.IsEngineRunning);
            Assert.Contains(Host.Shown, l => l.StartsWith("ticker ~g~"));
        }

        [Fact]
        public void StalledEngineKeepsAMechanicsRepair()
        {
            // Same stall as above. After a window, both healths are set to 1000, as a repair made
            // outside the script would set them.
            Start(s => { s.Stage3StallChance = 100; s.Stage3RadiatorDamageChance = 0; });
            Crash(12f, 10f, 100f);
            Host.Tick(1501);
            Car.BodyHealth = Car.EngineHealth = 1000f;
            Host.Tick(100);
            Host.Tick(1501);
            Host.Tick(100);
            // Unlike the 500 in the test above, full health is not forced back to 0 by the
            // following window and frames.
            Assert.Equal(1000f, Car.EngineHealth);
        }

        [Fact]
        public void RepairFailsWhenTheHitLeftTooLittle()
        {
            var main = Start(s => { s.Stage3StallChance = 100; s.Stage3RadiatorDamageChance = 0; });
            // The game's hit takes 750 and leaves 250 of engine health. That is too little for the
            // typed repair: the engine stays at 0, stopped, and the ticker is red.
            Crash(12f, 10f, 750f);
            Host.UserInput = "repair";
            Host.KeyDown(main.settings.TypingKey);
            Host.Tick();
            Assert.Equal(0f, Car.EngineHealth);
            Assert.False(Car.IsEngineRunning);
            Assert.Contains(Host.Shown, l => l.StartsWith("ticker ~r~"));
        }

        [Fact]
        public void BrokenRadiatorHeatsCutsTorqueBlowsTheEngineAndCoolsWhileOff()
        {
            // A drop of 8 lies between stage 2's threshold of 7 and stage 3's 10, so stage 2's
            // chances apply. The radiator breaks and the engine does not stall.
            Start(s => { s.Stage2StallChance = 0; s.Stage2RadiatorDamageChance = 100; s.DetailedHUD = true; });
            Crash(8f, 10f, 10f);
            Assert.Contains(Host.Shown, l => l.StartsWith("ticker ~o~"));
            // From 90, 2 a window: 122 after 16 windows.
            for (int i = 0; i < 16; i++)
                Host.Tick(1501);
            // (200 − 122) / 180 = 0.4333, the torque multiplier at 122 °C, checked to 4 places.
            Assert.Equal((200f - 122f) / 180f, Car.EngineTorqueMultiplier, 4);
            for (int i = 0; i < 30; i++)
                Host.Tick(1501);
            // After 30 more windows the engine has blown, at −1 health, which in Vehicle also
            // stops it.
            Assert.Equal(-1f, Car.EngineHealth);
            Assert.False(Car.IsEngineRunning);
            // With the engine off, two more windows leave the HUD at 179 °C, so the temperature
            // falls while the engine is off.
            Host.Tick(1501);
            Host.Tick(1501);
            Assert.StartsWith("text Temp: 179", HudText("Temp"));
        }

        [Theory]
        [InlineData(true, true, new[] { "wheel_rf", "wheel_lf", "bumper_f", "bonnet", "wheel_lf" }, 1000f)]
        [InlineData(false, true, new[] { "wheel_rr", "wheel_lr", "bumper_r", "boot", "wheel_lr" }, 500f)]
        [InlineData(false, false, new string[0], 500f)]
        public void TankLeaksAndPartsComeOffOnTheSideThatWasHit(bool hitEngine, bool wheelsBreakOff, string[] detached, float tankHealth)
        {
            // Stall and radiator rolls are off. The 850 of body health lost with a 12 m/s drop
            // makes a heavy hit, and its side decides what breaks.
            Start(s => { s.EngineCanStall = false; s.Stage3RadiatorDamageChance = 0; s.CanWheelsBreakOff = wheelsBreakOff; });
            // Every roll from here on gives 1, so the parts that come off are fixed for the
            // assertions.
            Host.Random = new FixedRandom(1);
            // An engine loss of 10 stands for a front hit and no engine loss for a rear hit.
            Crash(12f, 850f, hitEngine ? 10f : 0f);
            // DetachedParts records each detach call, so wheel_lf appears twice when it is
            // detached twice. With CanWheelsBreakOff off, nothing comes off at all, bumpers,
            // bonnet and boot included.
            Assert.Equal(detached, Car.DetachedParts);
            // Only the rear hit halves the tank's health, to 500, and only then is an orange
            // ticker posted.
            Assert.Equal(tankHealth, Car.PetrolTankHealth);
            Assert.Equal(tankHealth < 1000f, Host.Shown.Any(l => l.StartsWith("ticker ~o~")));
        }

        [Theory]
        [InlineData(VehicleType.Automobile, 65f, true, 0.5f)]
        [InlineData(VehicleType.Boat, 5f, true, 0.014f)]
        [InlineData(VehicleType.Boat, 20f, true, 0.07f)]
        [InlineData(VehicleType.Automobile, 65f, false, 0f)]
        public void FuelFallsByRateTimesRpmTimesMultiplierWhileTheEngineRuns(VehicleType type, float tank, bool carsUseFuel, float rate)
        {
            // RPM 0.5 and a multiplier of 2 make the expected drop per window rate × 0.5 × 2. The
            // car's rate of 0.5 gives 0.5 L, and the two boat rows show the rate changing with the
            // tank size.
            Start(s => { s.CarsUseFuel = carsUseFuel; s.FuelConsumptionMultiplier = 2f; },
                c => { c.Type = type; c.HandlingData.PetrolTankVolume = tank; c.FuelLevel = 4f; });
            // The baseline is read here because Start's own window may already have used fuel.
            float fuel = Car.FuelLevel;
            Host.Tick(1501);
            Assert.Equal(fuel - rate * 0.5f * 2f, Car.FuelLevel, 4);
            // With the engine off, the next window leaves the fuel level unchanged.
            Car.IsEngineRunning = false;
            Host.Tick(1501);
            Assert.Equal(fuel - rate * 0.5f * 2f, Car.FuelLevel, 4);
        }

        [Fact]
        public void RefuellingAtAPumpThroughTheMenu()
        {
            Start();
            // The player stands on foot at a pump. The car is about 3.5 m away: 2.5 m along both X
            // and Y and 0.3 m lower.
            var pump = new Vector3(-72.4f, -1765.1f, 29.5f);
            Game.Player.Character.CurrentVehicle = null;
            Game.Player.Character.Position = pump;
            Car.Position = new Vector3(-69.9f, -1762.6f, 29.2f);
            Car.FuelLevel = 20f;
            Host.Tick();
            Assert.Contains("help Press ~INPUT_CONTEXT~ to refuel the ~b~Sultan", Host.Shown);
            Assert.Equal(2, Host.Shown.Count(l => l.StartsWith("marker")));

            // Keys.E, not a key from the settings, opens the refuel menu on the next tick. Its
            // item offers 65 − 20 = 45 L.
            Host.KeyDown(Keys.E);
            Host.Tick();
            Assert.Contains("> Fill up: 45.0L", Host.Shown);
            // A second E closes the menu again.
            Host.KeyDown(Keys.E);
            Host.Tick();
            Assert.DoesNotContain("> Fill up: 45.0L", Host.Shown);

            // E and FrontendAccept before the same tick open the menu and pick Fill up in one
            // frame, filling to the 65 L tank volume.
            Host.KeyDown(Keys.E);
            Host.Press(GTA.Control.FrontendAccept);
            Host.Tick();
            Assert.Equal(65f, Car.FuelLevel);
            // The menu is gone in the frame after filling.
            Host.Tick();
            Assert.DoesNotContain(Host.Shown, l => l.StartsWith("menu"));
            // With a full tank, E only posts a ticker.
            Host.KeyDown(Keys.E);
            Host.Tick();
            Assert.Contains("ticker This vehicle is already full", Host.Shown);

            // Moving the car to the origin takes it far from the pump.
            Car.Position = new Vector3();
            Host.Tick();
            Assert.Contains("help You need to park a vehicle next to the pump to refuel.", Host.Shown);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void BlipsAndMarkersFollowTheirSettingsAndBlipsGoWhenAborted(bool on)
        {
            Start();
            // Start is used only to set the directory and delete the old settings file. The INI
            // written here turns blips and markers on or off, and the Main built after Reset picks
            // it up; bool's True and False read back as bools.
            File.WriteAllText(SettingsIO.SettingsPath, $"[HUD]\nBlips={on}\n[Gameplay]\nMarkersAtGasStations={on}\n");
            Host.Reset();
            var main = new Main();
            // The player is placed on foot at the same pump as in the refuel test.
            Game.Player.Character.Position = new Vector3(-72.4f, -1765.1f, 29.5f);
            Host.Tick();
            Assert.Equal(on ? 2 : 0, Host.Shown.Count(l => l.StartsWith("marker")));
            // Five blips in this order: three named Gas Station, then one aircraft station and one
            // boat station.
            var names = on ? new[] { "Gas Station", "Gas Station", "Gas Station", "Aircraft Gas Station", "Boat Gas Station" } : new string[0];
            Assert.Equal(names, main.blips.Select(b => b.Name));
            // Abort raises Aborted, after which no blip the script made may still exist.
            Host.Abort();
            Assert.DoesNotContain(main.blips, b => b.Exists());
        }

        [Fact]
        public void EngineSwitchKeepsTheEngineOffUntilTheThrottle()
        {
            var main = Start();
            // The key handler runs at once, so the engine is off without a tick.
            Host.KeyDown(main.settings.EngineToggleKey);
            Assert.False(Car.IsEngineRunning);
            // Restarting the engine from outside does not last past the next frame.
            Car.IsEngineRunning = true;
            Host.Tick();
            Assert.False(Car.IsEngineRunning);
            // The throttle is fed both as the VehicleAccelerate control and as a W key press.
            // After that frame the engine runs again.
            Host.Press(GTA.Control.VehicleAccelerate);
            Host.KeyDown(Keys.W);
            Host.Tick();
            Assert.True(Car.IsEngineRunning);
        }

        [Fact]
        public void SeatbeltHoldsThePlayerUntilUnbuckledOrOutOfTheVehicle()
        {
            var main = Start();
            var ped = Game.Player.Character;
            Host.KeyDown(main.settings.SeatbeltKey);
            Host.Tick();
            // Disabled is cleared at the start of each tick, so this shows that the exit control
            // was disabled during this frame.
            Assert.Contains(GTA.Control.VehicleExit, Host.Disabled);
            Assert.False(ped.CanBeDraggedOutOfVehicle || ped.CanFlyThroughWindscreen);
            Host.KeyDown(main.settings.SeatbeltKey);
            Host.Tick();
            // Unbuckled, the next frame disables nothing and both ped flags are true again.
            Assert.Empty(Host.Disabled);
            Assert.True(ped.CanBeDraggedOutOfVehicle && ped.CanFlyThroughWindscreen);

            Host.KeyDown(main.settings.SeatbeltKey);
            // Buckled again, then the player leaves the vehicle. After two frames nothing is
            // disabled and the flags are restored.
            ped.CurrentVehicle = null;
            Host.Tick();
            Host.Tick();
            Assert.Empty(Host.Disabled);
            Assert.True(ped.CanBeDraggedOutOfVehicle && ped.CanFlyThroughWindscreen);
        }

        [Fact]
        public void HudShowsTheDrivenVehicleInTextAndIcons()
        {
            Start(s => s.DetailedHUD = true);
            // 20 m/s is 44.7 mph, shown as 45, and RPM 0.5 shows as 5000. The 49.8 L matches 50
            // less one window's 0.5 × 0.5 × 1 = 0.25 L.
            Host.Tick();
            foreach (string line in new[] { "Engine: ~g~RUNNING", "Engine Health: 1000", "Body Health: 1000", "Fuel: 49.8L", "Temp: 90°C", "Speed: 45 mph", "RPM: 5000 rpm", "Seatbelt: ~y~OFF" })
                Assert.Contains(Host.Shown, l => l.StartsWith("text " + line));
            // DRAW_RECT takes a centre, a size and a colour. A 0.165 × 0.0604 panel centred at
            // half those values sits in the top-left corner, in dark grey 16, 16, 16.
            Assert.Contains("rect 0.0825 0.03022222 0.165 0.06044444 16 16 16 255", Host.Shown);
            foreach (string icon in new[] { "engine_green", "temp_green", "wrench_green", "fuel_green", "seatbelt_gray" })
                Assert.Contains($"sprite scripts/VehicleDamage/Textures/{icon}.png", Host.Shown);
            // The fuel bar, 49.8 of 65 L, filled in white.
            Assert.Contains(Host.Shown, l => l.StartsWith("rect 0.1") && l.EndsWith("200 200 200 230"));

            // With the engine off, all five icons turn gray.
            Car.IsEngineRunning = false;
            Host.Tick();
            Assert.Equal(5, Host.Shown.Count(l => l.EndsWith("_gray.png")));

            // The player moves to another vehicle with 500 engine health. After two frames the HUD
            // shows only that vehicle's health, once, with still five icons.
            Game.Player.Character.CurrentVehicle = new Vehicle("Other") { EngineHealth = 500f };
            Host.Tick();
            Host.Tick();
            Assert.Equal(new[] { "text Engine Health: 500" }, Host.Shown.Where(l => l.StartsWith("text Engine Health")));
            Assert.Equal(5, Host.Shown.Count(l => l.StartsWith("sprite")));
        }

        [Fact]
        public void MenuKeyOpensTheSettingsMenuWhoseCheckboxesChangeAndSaveSettings()
        {
            var main = Start();
            // The menu key opens the settings menu with its first checkbox selected.
            Host.KeyDown(main.settings.MenuKey);
            Host.Tick();
            Assert.Contains("> CarsUseFuel [x]", Host.Shown);
            // Down and Accept are each pressed before their own frame. Down moves to the second
            // item and Accept unticks it.
            Host.Press(GTA.Control.FrontendDown);
            Host.Tick();
            Host.Press(GTA.Control.FrontendAccept);
            Host.Tick();
            Assert.Contains("> MarkersAtGasStations [ ]", Host.Shown);
            Assert.False(main.settings.MarkersAtGasStations);
            // The change reaches both the settings object and the INI file.
            Assert.Contains("MarkersAtGasStations=False", File.ReadAllText(SettingsIO.SettingsPath));
            // The same key closes the menu.
            Host.KeyDown(main.settings.MenuKey);
            Host.Tick();
            Assert.DoesNotContain(Host.Shown, l => l.StartsWith("menu"));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ArrowKeysWorkTheIndicatorsOnlyWhenSetTo(bool on)
        {
            Start(s => s.IndicatorsOnArrowKeys = on);
            // No tick is needed: the key handler switches the indicator straight away, and only
            // when the setting is on.
            Host.KeyDown(Keys.Left);
            Assert.Equal(on, Car.IsLeftIndicatorLightOn);
            Assert.False(Car.IsRightIndicatorLightOn);
            Host.KeyDown(Keys.Right);
            Assert.Equal(on, Car.IsRightIndicatorLightOn);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void RoadsideRepairFixesBurstTyresOnlyWhenSetTo(bool on)
        {
            var main = Start(s => { s.CanRepairBurstTyres = on; s.Stage3StallChance = 100; s.Stage3RadiatorDamageChance = 0; });
            // Tyres 0 and 5 are burst before the stalling crash.
            Car.BurstTyres.UnionWith(new[] { 0, 5 });
            Crash(12f, 10f, 100f);
            Host.UserInput = "repair";
            Host.KeyDown(main.settings.TypingKey);
            // No tick follows the typed repair, so the key handler itself restarts the engine. The
            // burst tyres are fixed with it only when CanRepairBurstTyres is on.
            Assert.True(Car.IsEngineRunning);
            Assert.Equal(on ? 0 : 2, Car.BurstTyres.Count);
        }
    }
}
