/*
 * Checks the rules the mod's jobs rest on: which end of the car the engine bone marks, which speed
 * drop counts as a crash or a stall, and which colour band each HUD icon takes. Each test resets
 * the host or starts a drive first.
 */
using GTA;
using GTA.Math;
using Xunit;
using static VehicleDamageMod.Tests.Drive;

namespace VehicleDamageMod.Tests
{
    /// <summary>
    /// The rules that the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Each row sets the bone and the forward vector. With forward (-1, 0), a bone at x -1.5
        /// lies ahead, so it is Front, just as y 1.5 is with forward (0, 1).
        /// </summary>
        [Theory]
        [InlineData(0f, 1.5f, 0f, 1f, TrackedVehicle.Position.Front)]
        [InlineData(0f, -1.5f, 0f, 1f, TrackedVehicle.Position.Rear)]
        [InlineData(0f, 0.2f, 0f, 1f, TrackedVehicle.Position.Mid)]
        [InlineData(-1.5f, 0f, -1f, 0f, TrackedVehicle.Position.Front)]
        [InlineData(float.NaN, 0f, 0f, 1f, TrackedVehicle.Position.Unknown)]
        public void EnginePlaceFollowsTheEngineBoneAlongTheForwardAxis(float x, float y, float forwardX, float forwardY, TrackedVehicle.Position expected)
        {
            Host.Reset();
            var car = new Vehicle("Car") { Position = new Vector3(100f, 50f, 10f), ForwardVector = new Vector3(forwardX, forwardY, 0f) };
            // A NaN x row adds no engine bone, which must give Unknown.
            if (!float.IsNaN(x))
                car.Bones.Add("engine", new Vector3(x, y, 0.3f));
            Assert.Equal(expected, TrackedVehicle.GetEnginePosition(car));
        }

        // Thresholds 4, 7 and 10 m/s; a stage 2 engine hit always stalls, stage 1 and 3 never do.
        [Theory]
        [InlineData(4f, false, false)]
        [InlineData(5f, true, false)]
        [InlineData(7f, true, true)]
        [InlineData(10f, true, false)]
        public void SpeedDropPicksTheStage(float drop, bool crash, bool stall)
        {
            // The fixed chances leave the stage as the only cause of a stall. A drop of 4 equals
            // the lowest threshold and still makes no crash.
            Start(s => { s.Stage2StallChance = 100; s.Stage3StallChance = 0; s.Stage2RadiatorDamageChance = 0; s.Stage3RadiatorDamageChance = 0; });
            Crash(drop, 10f, 10f);
            Assert.Equal(crash, Car.BodyHealth < 990f);
            Assert.Equal(stall, Car.EngineHealth == 0f);
        }

        /// <summary>
        /// Pairs such as body 601 and 600, or temperature 141 and 140, pin each band edge. A value
        /// at or near zero shows gray.
        /// </summary>
        [Theory]
        [InlineData(601f, 33f, 141f, "wrench_green", "fuel_green", "temp_red")]
        [InlineData(600f, 32.5f, 140f, "wrench_yellow", "fuel_yellow", "temp_yellow")]
        [InlineData(400f, 13f, 110f, "wrench_red", "fuel_red", "temp_green")]
        [InlineData(0f, 0f, 0.5f, "wrench_gray", "fuel_gray", "temp_gray")]
        public void HudIconsTakeTheColourOfTheirBand(float body, float fuel, float temperature, string wrench, string fuelIcon, string temp)
        {
            Start(s => s.CarsUseFuel = false);
            Car.BodyHealth = body;
            Car.FuelLevel = fuel;
            Car.EngineTemperature = temperature;
            Host.Tick(1501);
            foreach (string icon in new[] { wrench, fuelIcon, temp })
                Assert.Contains($"sprite scripts/VehicleDamage/Textures/{icon}.png", Host.Shown);
        }
    }
}
