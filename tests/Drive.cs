using System;
using System.IO;
using GTA;
using GTA.Math;
using VehicleDamageMod;
using Xunit;

// The stand-in host is one static world, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VehicleDamageMod.Tests
{
    /// <summary>
    /// Starts Main on a fresh stand-in host, as the game's host would, with the player in a
    /// running sedan whose engine sits at the front.
    /// </summary>
    static class Drive
    {
        public static Vehicle Car;

        public static Main Start(Action<VehicleDamageSettings> settings = null, Action<Vehicle> car = null)
        {
            Host.Reset();
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            File.Delete(SettingsIO.SettingsPath);
            Car = new Vehicle("Sultan") { Speed = 20f, FuelLevel = 50f, CurrentRPM = 0.5f, EngineTemperature = 90f };
            Car.Bones.Add("engine", new Vector3(0f, 1.5f, 0.3f));
            foreach (string part in new[] { "wheel_lf", "wheel_rf", "wheel_lr", "wheel_rr", "bumper_f", "bonnet", "bumper_r", "boot" })
                Car.Bones.Add(part, new Vector3());
            car?.Invoke(Car);
            Car.IsEngineRunning = true;
            Game.Player.Character.CurrentVehicle = Car;
            var main = new Main();
            settings?.Invoke(main.settings);
            Host.Tick();
            // The first 1.5 s window takes the snapshot that a crash is measured against.
            Host.Tick(1501);
            return main;
        }

        /// <summary>
        /// What the game itself does in a crash: the speed drops and health is lost.
        /// </summary>
        public static void Crash(float drop, float bodyLoss, float engineLoss)
        {
            Car.Speed -= drop;
            Car.BodyHealth -= bodyLoss;
            Car.EngineHealth -= engineLoss;
            Host.Tick(100);
        }
    }

    /// <summary>
    /// Gives every GET_RANDOM_INT_IN_RANGE the same value.
    /// </summary>
    class FixedRandom : Random
    {
        readonly int value;
        public FixedRandom(int value) { this.value = value; }
        public override int Next(int minValue, int maxValue) => value;
    }
}
