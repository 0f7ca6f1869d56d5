/*
 * Places a gas station in the world as a blip plus pumps, each pump paired with a spot where a
 * vehicle must park. Each frame, Update shows help text when the player stands within 1 unit of a
 * pump and draws pump markers. On the E key, KeyDown repeats the same checks and opens or closes
 * the parent script's gas menu for the vehicle parked at that pump.
 */
using System.Collections.Generic;
using GTA;
using GTA.Math;
using GTA.UI;
using System;
using LemonUI;
using LemonUI.Menus;
using System.Windows.Forms;
using Screen = GTA.UI.Screen;

namespace VehicleDamageMod
{
    public class GasStation
    {
        /// <summary>
        /// Keys are where the player stands; values are where the vehicle to refuel is looked for.
        /// </summary>
        public Dictionary<Vector3, Vector3> PumpPositions;
        Main script;
        public Vector3 mainPos;
        Blip b;
        /// <summary>
        /// Search radius around a pump's vehicle spot; the constructor widens it to 10 for aircraft
        /// stations.
        /// </summary>
        public float carRadius = 1.5f;
        GasStationType Type;
        Ped character => Game.Player.Character;

        //This is a gasstation with multiple pumps
        public GasStation(Vector3 BlipPos, Dictionary<Vector3, Vector3> pump_pos_with_car_pos,Main parent, GasStationType type = GasStationType.LandVehicle)
        {
            PumpPositions = pump_pos_with_car_pos;
            script = parent;
            mainPos = BlipPos;
            Type = type;

            if (Type == GasStationType.Aircraft)
            {
                carRadius = 10;
            }


            // The blip is only created when the Blips setting is on; otherwise b stays null.
            if (parent.settings.Blips)
            {
                b = World.CreateBlip(mainPos);
                b.Sprite = BlipSprite.GasStation;
                b.Name = "Gas Station";
                if (Type == GasStationType.Aircraft)
                {
                    b.Color = BlipColor.Helicopter;
                    b.Name = "Aircraft Gas Station";
                }
                else if (Type == GasStationType.Boat)
                {
                    b.Color = BlipColor.Boat;
                    b.Name = "Boat Gas Station";
                }
                else
                    b.Color = BlipColor.Red;
                    
                

                b.IsShortRange = true;

                // The blip is also kept in the parent's blips list.
                script.blips.Add(b);

            }
        }

        public void Update()
        {
            // A squared distance below 800 is about 28.3 units, a cheap gate before checking each
            // pump.
            if (character.Position.DistanceToSquared(mainPos) < 800)
            {
                foreach (var p in PumpPositions.Keys)
                {
                    if (character.Position.DistanceTo(p) < 1)
                    {
                        // The vehicle is searched for at the paired parking spot, not at the pump
                        // itself.
                        Vehicle v = World.GetClosestVehicle(PumpPositions[p], carRadius);
                        if (v != null)
                        {
                            Screen.ShowHelpTextThisFrame("Press ~INPUT_CONTEXT~ to refuel the ~b~" + v.LocalizedName);
                        }
                        else
                        {
                            Screen.ShowHelpTextThisFrame("You need to park a vehicle next to the pump to refuel.");
                        }
                    }

                    // Markers are drawn for every pump while in range, even if the player is at
                    // none.
                    if (script.settings.MarkersAtGasStations)
                        Main.DrawYellowMarker(p);
                }

            }

        }

        public void KeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.E)
            {
                // The same range and pump checks as Update, so E only acts where the help text
                // appeared.
                if (character.Position.DistanceToSquared(mainPos) < 800)
                {
                    //handle key
                    foreach (var p in PumpPositions.Keys)
                    {
                        if (character.Position.DistanceTo(p) < 1)
                        {
                            Vehicle v = World.GetClosestVehicle(PumpPositions[p], carRadius);
                            if (v != null)
                            {
                                // At least 1 unit of free capacity is needed: a tank of 65 holding
                                // 64.5 has 0.5 free and counts as full.
                                if ((v.PetrolTankVolume - v.FuelLevel) >= 1)
                                {
                                    // Pressing E while the menu is open closes it; otherwise the
                                    // menu is rebuilt for this vehicle before it is shown.
                                    if (script.Gasmenu != null && script.Gasmenu.Visible)
                                        script.Gasmenu.Visible = false;
                                    else
                                    {
                                        script.BuildGasStationMenu(v);
                                        script.Gasmenu.Visible = true;
                                    }
                                }
                                else
                                    Notification.PostTicker("This vehicle is already full", true);


                            }

                        }
                    }

                }
            }

        }
    }
}
