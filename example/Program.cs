// Plays the host's part on the stand-in host for a short drive: the player sits in a running car,
// the script starts as the host would start it, and what each frame showed is printed.
using System;
using System.Windows.Forms;
using GTA;
using GTA.Math;

static class Program
{
    static void Main()
    {
        Host.Reset();
        var car = new Vehicle("Sultan") { Speed = 20f, FuelLevel = 40f, CurrentRPM = 0.5f, EngineTemperature = 90f };
        car.Bones.Add("engine", new Vector3(0f, 1.6f, 0.4f));
        car.IsEngineRunning = true;
        Game.Player.Character.CurrentVehicle = car;

        var script = new VehicleDamageMod.Main();
        script.settings.DetailedHUD = true;
        Frame("The player drives off", 0);
        Frame("1.6 s later", 1600);

        Host.KeyDown(script.settings.SeatbeltKey);
        Frame("Seatbelt key pressed", 100);

        // The game's own damage from hitting a wall head-on at 20 m/s.
        car.Speed = 2f;
        car.BodyHealth -= 60f;
        car.EngineHealth -= 40f;
        Frame("Crash into a wall", 100);
        Console.WriteLine($"Engine health {car.EngineHealth:0}, body health {car.BodyHealth:0}");

        Host.UserInput = "repair";
        Host.KeyDown(script.settings.TypingKey);
        Frame("Roadside repair typed", 100);

        Host.KeyDown(script.settings.EngineToggleKey);
        Frame("Engine switched off", 100);
        Host.Abort();
    }

    static void Frame(string what, int ms)
    {
        Host.Tick(ms);
        Console.WriteLine($"--- {what} (game time {Game.GameTime} ms)");
        foreach (string line in Host.Shown)
            Console.WriteLine(line);
    }
}
