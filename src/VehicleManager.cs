/*
 * Keeps a list of TrackedVehicle wrappers, one for each vehicle the player has sat in while this
 * manager ran. Update ticks every wrapper, draws only the player's current vehicle, and starts
 * tracking that vehicle if no wrapper holds it yet. KeyDown forwards key presses to the current
 * vehicle's wrapper. The typing key opens a text prompt, and the word "repair" repairs the current
 * vehicle if it is broken. The string arrays are public pools of repair-success, repair-failure,
 * radiator-damage and fuel-leak messages.
 */
using GTA;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace VehicleDamageMod
{
    public class VehicleManager
    {
        /// <summary>
        /// Owning script; KeyDown reads the typing key from its settings.
        /// </summary>
        public Main script;
        /// <summary>
        /// Pending removal slot. Update takes it out of the list only after its foreach loop,
        /// because changing a List while enumerating it throws InvalidOperationException.
        /// </summary>
        public TrackedVehicle VehicleToRemove = null;
        public List<TrackedVehicle> TrackedVehicles = new List<TrackedVehicle>();

        public string[] funnytext = new string[] { "A mighty goldfish appeared from the fuel tank and fixed the car!", "You yelled at your car and it somehow started.", "You stopped the oil leak with chewing gum.", "You removed some rust from the spark plug and the car started.", "You kicked the engine and it magically came back to life.", "A mysterious force briefly possessed you. The car is fixed.", "You whispered something unspeakable to the engine. It complied.", "You threatened the car with abandonment. It decided to live.", "You hit the engine at just the right angle. Science cannot explain this.", "You stared at the engine until it got uncomfortable and started working.", "You aligned the engine’s vibes with the universe. It started.", "You yelled at the car in a language it understood.", "You convinced the engine it wasn’t broken. It believed you.", "You tightened a loose hose and the engine started running smoothly.", "You reconnected a loose wire and the engine came back to life.", "You adjusted a belt that had slipped out of place.", "You stopped a small leak and the engine started.", "You made a quick roadside repair and the car is drivable again.", "You managed to fix the problem well enough to keep going.", "You restored the engine to working condition." };
        public string[] repairfail = new string[]{ "You stared at the engine bay for a while and hoped it would fix itself. It didn’t.", "You tried to fix the car, but the car clearly disagreed.", "You yelled at the car again. This time it yelled back.", "You gave the engine an encouraging pat. It remained unmotivated.", "You attempted a repair, but quickly realized you have no idea what you’re doing.", "You opened the hood, sighed deeply, and closed it again.", "You successfully repaired absolutely nothing.", "You tried to stop the oil leak, but it leaked faster out of spite."};
        public string[] radiatorDamageMessages =
        {
            "Radiator damaged. Engine temperature rising.",
            "Coolant leaking from the engine bay.",
            "Coolant pressure dropping.",
            "The radiator took the hit. The engine won’t stay cool for long.",
            "Cooling system compromised. Overheating is imminent.",
            "Radiator cracked and coolant started leaking out.",
            "The radiator gave up. Now the engine is getting ideas about overheating.",
            "Your cooling system has decided it’s had enough.",
            "The radiator is damaged. Heat management is no longer optional.",
            "The radiator appears to have lost the argument with physics."
        };
        public string[] fuelLeakMessages =
        {
            "Fuel is leaking from the tank.",
            "The fuel tank has been damaged.",
            "You smell gasoline. That’s never a good sign.",
            "Fuel tank compromised. Consumption has increased.",
            "A steady stream of fuel is leaking from the vehicle.",
            "The impact ruptured the fuel tank.",
            "Gasoline is dripping out of the fuel tank.",
            "The fuel system has been damaged.",
            "The fuel tank is leaking. At least it’s not on fire.",
            "Your car has started marking its territory with gasoline.",
            "Fuel is leaking out at an alarming and very inefficient rate.",
            "The fuel tank cracked. Your range just became theoretical.",
            "Gasoline is escaping the vehicle with great enthusiasm."
        };
        public VehicleManager(Main script)
        {
            this.script = script;
        }
        /// <summary>
        /// Called once per tick. Every tracked vehicle is updated, even ones the player has left,
        /// so their state keeps advancing while unattended.
        /// </summary>
        public void Update()
        {
            bool foundVehicle = false;
            foreach (TrackedVehicle vehicle in TrackedVehicles)
            {
                vehicle.Update();
                // Only the wrapper of the vehicle the player is sitting in is drawn. The null
                // check keeps an on-foot player from matching anything.
                if (Game.Player.Character.CurrentVehicle != null && vehicle.Car == Game.Player.Character.CurrentVehicle)
                {
                    foundVehicle = true;
                    vehicle.Draw();
                }
            }

            if (VehicleToRemove != null)
            {
                TrackedVehicles.Remove(VehicleToRemove);
            }

            // A new wrapper is added after the loop rather than inside it. For example, when the
            // player enters an untracked car, this tick adds its wrapper. The next tick finds it
            // in the loop and draws it.
            if (!foundVehicle && Game.Player.Character.CurrentVehicle != null)
            {
                TrackedVehicles.Add(new TrackedVehicle(Game.Player.Character.CurrentVehicle, this));
            }
        }
        /// <summary>
        /// Key events are routed to the wrapper of the occupied vehicle before the repair command
        /// is checked.
        /// </summary>
        public void KeyDown(KeyEventArgs e)
        {
            foreach (TrackedVehicle vehicle in TrackedVehicles)
            {
                if (vehicle.Car == Game.Player.Character.CurrentVehicle)
                {
                    vehicle.KeyDown(e);
                }
            }

            if (e.KeyCode == script.settings.TypingKey)
            {
                int maxLength = 20;
                // Opens the game's text prompt with an empty default and a 20-character limit. The
                // comparison is case-sensitive, so "Repair" does nothing.
                if (Game.GetUserInput(WindowTitle.EnterMessage20, "", maxLength) == "repair")
                {
                    foreach (TrackedVehicle vehicle in TrackedVehicles)
                    {
                        // Only a broken wrapper for the occupied vehicle qualifies. Break stops
                        // after the first match, so one command triggers at most one Repair call.
                        if (vehicle.broken && Game.Player.Character.CurrentVehicle == vehicle.Car)
                        {
                            vehicle.Repair();
                            break;
                        }
                    }
                }
            }
        }
    }
}
