/*
 * Simulates crash damage, engine stalls, overheating, fuel use and a seatbelt for vehicles wrapped
 * in TrackedVehicle, draws a dashboard for them, and hosts the script that wires settings, menus
 * and gas stations into the game loop. Main's constructor loads and re-saves the settings, builds
 * a checkbox menu from their bool fields, creates the VehicleManager and a fixed list of gas
 * stations, then hooks Tick, KeyDown and Aborted. Each tick it processes the menus and forwards to
 * the manager and every station, and key presses go the same way. TrackedVehicle.Update compares
 * per-tick readings of speed, body and engine health with snapshots taken every 1500 ms, and
 * scores a large speed drop that comes with lost health as a stage 1, 2 or 3 crash. Draw renders a
 * text panel, the icon strip built by VehicleHud, or both.
 */
using GTA;
using GTA.Native;
using GTA.UI;
using GTA.Math;
using System;
using LemonUI;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using Menu = LemonUI.Menus.NativeMenu;
using MenuItem = LemonUI.Menus.NativeItem;
using MenuCheckBox = LemonUI.Menus.NativeCheckboxItem;

namespace VehicleDamageMod
{
    /// <summary>
    /// Wraps one Vehicle with the state the damage model keeps between ticks. It reads settings and
    /// message arrays through manager and manager.script, and flags itself for removal through
    /// manager.VehicleToRemove once Car no longer exists.
    /// </summary>
    public class TrackedVehicle
    {
        /// <summary>
        /// Where a part sits along the vehicle's length; Unknown is returned when the model has no
        /// engine bone.
        /// </summary>
        public enum Position
        {
            Front,
            Rear,
            Mid,
            Unknown
        }
        public Vehicle Car;
        /// <summary>
        /// vehSpeed holds this tick's speed of the player's character, not of Car, and vehSpeed2
        /// the speed at the last snapshot. A positive vehSpeed2 - vehSpeed is the sudden slowdown
        /// that both triggers and sizes every collision.
        /// </summary>
        private float vehSpeed = 0;
        private float vehSpeed2 = 0;
        /// <summary>
        /// The 1 values are read every tick and the 2 values only at a snapshot. So 1 &lt; 2 means
        /// health was lost since the snapshot, and 1 &gt; 2 on both body and engine is read as a
        /// repair.
        /// </summary>
        private float bodyHealth1;
        private float bodyHealth2;
        private float engineHealth1;
        private float engineHealth2;
        /// <summary>
        /// Time after which the next snapshot is taken. It is pushed 1500 ms ahead at each snapshot
        /// and again after a scored collision.
        /// </summary>
        public int GameTimeRef = Game.GameTime + 1500;
        /// <summary>
        /// Own temperature figure: copied from the game while the radiator is intact and the engine
        /// runs, otherwise driven by Update's own heating and cooling steps.
        /// </summary>
        private float EngineTemp = 0;
        /// <summary>
        /// broken blocks new collision scoring and marks a stalled or blown engine. canRepair
        /// decides whether Repair restores the engine or only posts a failure message.
        /// </summary>
        public bool broken = false;
        public bool isRadiatorBroken = false;
        /// <summary>
        /// Engine health saved by StallEngine, already reduced by the crash damage; Repair writes
        /// it back.
        /// </summary>
        private float health;
        public bool canRepair = true;
        /// <summary>
        /// Defaults only. The constructor replaces both base multipliers with settings values, and
        /// a class missing from its switch keeps the class multipliers at 1.
        /// </summary>
        private float base_damage_mult = 15f;
        private float base_body_damage_mult = 7f;
        private float class_damage_mult = 1f;
        private float class_body_damage_mult = 1f;
        /// <summary>
        /// Fuel taken per snapshot per unit of average RPM. The constructor replaces it with the
        /// handling data's rate or, for boats, a fixed value.
        /// </summary>
        float fuel_consumption = 0.5f;
        /// <summary>
        /// RPM is sampled every 100 ms into rpm_sum and data_points, then averaged at each snapshot
        /// to scale fuel use.
        /// </summary>
        private float rpm_sum = 0;
        private float current_avg_rpm = 0;
        private int data_points = 0;
        private int RPMavgTime = Game.GameTime + 1500;
        /// <summary>
        /// Set when the toggle key turns the engine off. Update then forces the engine off every
        /// tick until the throttle check in KeyDown clears it.
        /// </summary>
        private bool isEngineSwitchedOff = false;
        private bool SeatbeltAttatched = false;
        private Ped player => Game.Player.Character;
        private Position enginePosition;
        private Position fuelTankPosition;
        private VehicleManager manager;
        /// <summary>
        /// Fragment bone names torn off on the impacted end when a stage 3 crash leaves body health
        /// under 100.
        /// </summary>
        private List<string> front_parts = new List<string> { "bumper_f", "wing_rf", "wing_lf", "bonnet", "headlight_l", "headlight_r" };
        private List<string> rear_parts = new List<string> { "bumper_r", "door_dside_r", "door_pside_r", "boot", "taillight_l", "taillight_r", "spoiler" };

        /// <summary>
        /// Captures the starting health, works out where the engine and fuel tank are and picks
        /// multipliers for the vehicle class. manager must already expose script.settings, since
        /// the base multipliers and the boat check read from it here.
        /// </summary>
        public TrackedVehicle(Vehicle car, VehicleManager parent)
        {
            Car = car;
            Car.KeepsDamageFlagsOnCleanupMissionState = true;
            Car.MarkAsMissionEntity(false);
            manager = parent;
            health = Function.Call<float>(Hash.GET_VEHICLE_ENGINE_HEALTH, Car);
            GameTimeRef = Game.GameTime + 1500;
            bodyHealth1 = Function.Call<float>(Hash.GET_VEHICLE_BODY_HEALTH, Car);
            bodyHealth2 = Function.Call<float>(Hash.GET_VEHICLE_BODY_HEALTH, Car);
            enginePosition = GetEnginePosition(Car);
            // The tank is assumed to sit opposite the engine: a rear engine puts it at the front,
            // while a Front, Mid or Unknown engine puts it at the rear.
            fuelTankPosition = enginePosition == Position.Rear ? Position.Front : Position.Rear;
            // Set the multiplier based on the class of the vehicle
            switch (Car.ClassType)
            {
                case VehicleClass.Commercial:
                    class_damage_mult = 0.7f;
                    class_body_damage_mult = 0.7f;
                    break;
                case VehicleClass.Compacts:
                    class_damage_mult = 1.6f;
                    class_body_damage_mult = 1.6f;
                    break;
                case VehicleClass.Coupes:
                    class_damage_mult = 1f;
                    class_body_damage_mult = 1f;
                    break;
                case VehicleClass.Emergency:
                    class_damage_mult = 0.75f;
                    class_body_damage_mult = 0.75f;
                    break;
                case VehicleClass.Industrial:
                    class_damage_mult = 0.25f;
                    class_body_damage_mult = 0.25f;
                    break;
                case VehicleClass.Military:
                    class_damage_mult = 0.75f;
                    class_body_damage_mult = 0.75f;
                    break;
                case VehicleClass.Motorcycles:
                    class_damage_mult = 0.25f;
                    class_body_damage_mult = 0.25f;
                    break;
                case VehicleClass.Muscle:
                    class_damage_mult = 0.85f;
                    class_body_damage_mult = 0.85f;
                    break;
                case VehicleClass.OffRoad:
                    class_damage_mult = 0.7f;
                    class_body_damage_mult = 0.7f;
                    break;
                case VehicleClass.OpenWheel:
                    class_damage_mult = 3f;
                    class_body_damage_mult = 3f;
                    break;
                case VehicleClass.Sedans:
                    class_damage_mult = 1f;
                    class_body_damage_mult = 1f;
                    break;
                case VehicleClass.Service:
                    class_damage_mult = 0.7f;
                    class_body_damage_mult = 0.7f;
                    break;
                case VehicleClass.Sports:
                    class_damage_mult = 1.2f;
                    class_body_damage_mult = 1.2f;
                    break;
                case VehicleClass.SportsClassics:
                    class_damage_mult = 1.4f;
                    class_body_damage_mult = 1.4f;
                    break;
                case VehicleClass.Super:
                    class_damage_mult = 1.6f;
                    class_body_damage_mult = 1.6f;
                    break;
                case VehicleClass.SUVs:
                    class_damage_mult = 0.8f;
                    class_body_damage_mult = 0.8f;
                    break;
                case VehicleClass.Utility:
                    class_damage_mult = 0.7f;
                    class_body_damage_mult = 0.7f;
                    break;
                case VehicleClass.Vans:
                    class_damage_mult = 0.75f;
                    class_body_damage_mult = 0.75f;
                    break;
            }
            // Every vehicle takes the handling data's rate first; boats then override it below.
            fuel_consumption = Car.HandlingData.PetrolConsumptionRate;
            base_damage_mult = manager.script.settings.BaseDamageMultiplier;
            base_body_damage_mult = manager.script.settings.BaseBodyDamageMultiplier;

            if(car.Type == VehicleType.Boat)
            {
                // Boats use a fixed fuel consumption rate depending on tank size
                if(car.PetrolTankVolume < 10f)
                {
                    fuel_consumption = 0.014f;
                }
                else
                {
                    fuel_consumption = 0.07f;
                }
            }
        }
        /// <summary>
        /// Roadside fix for a stalled engine. It restores the health saved by StallEngine, restarts
        /// the engine and clears broken, or only posts a failure line when canRepair is false. Both
        /// branches pick a message with a random number from 0 to 9999 modulo the array length, so
        /// the arrays cannot be empty.
        /// </summary>
        public void Repair()
        {
            if (canRepair)
            {
                int i = Function.Call<int>(Hash.GET_RANDOM_INT_IN_RANGE, 0, 10000) % manager.funnytext.Length;
                Notification.PostTicker("~g~"+manager.funnytext[i]+" ~y~Get to a mechanic now!", true, true);
                Car.EngineHealth = health;
                Function.Call(Hash.SET_VEHICLE_ENGINE_ON, Car, true, false);
                broken = false;
                // Tyres 0-5 are every wheel a car, bike or six-wheeler has.
                if (manager.script.settings.CanRepairBurstTyres)
                    for (int tyre = 0; tyre < 6; tyre++)
                        Function.Call(Hash.SET_VEHICLE_TYRE_FIXED, Car, tyre);
            }
            else
            {
                int i = Function.Call<int>(Hash.GET_RANDOM_INT_IN_RANGE, 0, 10000) % manager.repairfail.Length;
                Notification.PostTicker($"~r~{manager.repairfail[i]}", true, true);
            }
        }
        /// <summary>
        /// Kills the engine and decides whether Repair can bring it back. The current health minus
        /// health_to_remove is kept only if it stays above 100. From 800 with 300 removed, 500 is
        /// saved and canRepair is true; from 350 with 300 removed, 50 fails the test and canRepair
        /// becomes false.
        /// </summary>
        public void StallEngine(float health_to_remove)
        {
            broken = true;
            health = Function.Call<float>(Hash.GET_VEHICLE_ENGINE_HEALTH, Car);
            Function.Call(Hash.SET_VEHICLE_ENGINE_ON, Car, false,true);
            Car.EngineHealth = 0;
            if (health - health_to_remove > 100)
            {
                health -= health_to_remove;
                canRepair = true;
            }
            else
            {
                canRepair = false;
            }
        }
        /// <summary>
        /// Per-tick damage model. Cheap readings happen every tick. A snapshot block runs once per
        /// 1500 ms and handles removal, repair detection, temperature and fuel. Collision scoring
        /// then compares this tick's readings with the snapshot.
        /// </summary>
        public void Update()
        {
            // Keeps a stalled but repairable engine dead every tick until Repair or a detected
            // repair clears broken. Once body and engine health have both risen since the last
            // snapshot, it is left alone so the repair check below can see the repair.
            if (broken && canRepair && !(Function.Call<float>(Hash.GET_VEHICLE_BODY_HEALTH, Car) > bodyHealth2 && Car.EngineHealth > engineHealth2))
                Car.EngineHealth = 0;
            if (isEngineSwitchedOff)
            {
                //If the engine was switched off with the toggle key, keep it off
                Car.IsEngineRunning = false;
            }
            // While buckled, the exit control is disabled each frame. Once the player is out of
            // Car, the belt is undone and the ped flags set in KeyDown are put back.
            if (SeatbeltAttatched)
            {
                Game.DisableControlThisFrame(GTA.Control.VehicleExit);
                if (!Game.Player.Character.IsInVehicle(Car))
                {
                    SeatbeltAttatched = false;
                    Game.Player.Character.CanBeDraggedOutOfVehicle = true;
                    Game.Player.Character.CanFlyThroughWindscreen = true;
                }
            }

            // Readings for this tick, compared below against the snapshot values.
            vehSpeed = Function.Call<float>(Hash.GET_ENTITY_SPEED, player);
            bodyHealth1 = Function.Call<float>(Hash.GET_VEHICLE_BODY_HEALTH, Car);
            engineHealth1 = Car.EngineHealth;
            //RPM and Fuel Usage
            if(manager.script.settings.CarsUseFuel && Game.GameTime > RPMavgTime)
            {
                // One sample per 100 ms; data_points counts them so the snapshot block can take
                // the average.
                data_points++;
                rpm_sum += Car.CurrentRPM;
                RPMavgTime = Game.GameTime + 100;
            }
            if(Game.GameTime > GameTimeRef)
            {
                // This only flags the object through the manager; the rest of the block still runs
                // this tick.
                if (Car == null || !Car.Exists())
                    manager.VehicleToRemove = this;
                // Body and engine health both rising since the last snapshot is taken as a repair,
                // which clears broken and the radiator fault.
                if (bodyHealth1 > bodyHealth2 && engineHealth1 > engineHealth2)
                {
                    broken = false;
                    isRadiatorBroken = false;
                }
                // New snapshot. From here the next 1500 ms of readings are measured against these
                // values.
                vehSpeed2 = Function.Call<float>(Hash.GET_ENTITY_SPEED, player);
                bodyHealth2 = Function.Call<float>(Hash.GET_VEHICLE_BODY_HEALTH, Car);
                engineHealth2 = Car.EngineHealth;
                GameTimeRef = Game.GameTime + 1500;
                //Temperature Affects
                if (isRadiatorBroken && Car.IsEngineRunning)
                {
                    // Heats by 2 degrees per snapshot, so from 120 it takes 31 snapshots, about 46
                    // seconds, to pass 180.
                    EngineTemp += 2;
                    // Past 180 the engine blows: health goes to -1, broken is set and canRepair is
                    // cleared, so Repair only reports failure.
                    if (EngineTemp > 180 && !broken)
                    {
                        //blow up engine
                        Car.EngineHealth = -1;
                        broken = true;
                        canRepair = false;
                    }
                    else if (EngineTemp > 120)
                    {
                        // Above 120, power fades linearly: at 150 the multiplier is 50/180, about
                        // 0.28, and at 180 it is 20/180.
                        Car.EngineTorqueMultiplier = (200 - EngineTemp) / 180;
                    }
                }
                else
                {
                    // The game's temperature is copied only when the radiator is intact and the
                    // car exists, is driveable and is running.
                    if (!isRadiatorBroken && Car.Exists() && Car.IsDriveable && Car.IsEngineRunning)
                    {
                        EngineTemp = Car.EngineTemperature;
                    }
                }
                // With the radiator broken and the engine off, it cools by 1 per snapshot, half
                // the heating rate.
                if (!Car.IsEngineRunning && isRadiatorBroken)
                    EngineTemp--;
                //Fuel Usage Update
                if (Car.IsEngineRunning && manager.script.settings.CarsUseFuel)
                {
                    // Fuel drops by rate × average RPM × the settings multiplier; for example 0.5
                    // × 0.6 × 1 takes 0.3 per 1500 ms. The sum and count are then reset for the
                    // next window.
                    current_avg_rpm = rpm_sum / data_points;
                    Car.FuelLevel -= fuel_consumption * current_avg_rpm * manager.script.settings.FuelConsumptionMultiplier;
                    rpm_sum = 0;
                    data_points = 0;
                }
            }
            //Now for damage stages
            if (vehSpeed2 - vehSpeed > manager.script.settings.Stage1CollisionThreshold && !broken)
            {
                // The drop must come with lost body health, or lost engine health on a body
                // already at 0, so slowing down without damage is not scored.
                if (bodyHealth1 < bodyHealth2 || (engineHealth1 < engineHealth2 && bodyHealth2 == 0))
                {
                    //get engine position, doesnt matter weather impact hit engine or not
                    bool doesHitEngine = engineHealth1 < engineHealth2;
                    string impactSide = "";
                    // An engine health loss means the hit landed on the engine's end; otherwise
                    // the opposite end is taken. Mid and Unknown engines count as front here, so a
                    // hit that misses such an engine is read as rear.
                    if (doesHitEngine)
                    {
                        if (enginePosition == Position.Rear)
                            impactSide = "rear";
                        else
                            impactSide = "front";
                    }
                    else
                    {
                        if (enginePosition == Position.Rear)
                            impactSide = "front";
                        else
                            impactSide = "rear";
                    }
                    //Okay stage 1 is complete, we got hit and engine damage is major
                    health = Function.Call<float>(Hash.GET_VEHICLE_ENGINE_HEALTH, Car);
                    // On an engine hit, the engine either stalls (a random number modulo 100 below
                    // Stage3StallChance) or loses drop × base × class health. For example, a drop
                    // of 20 with base 15 on a Compacts car (1.6) removes 480. Body always loses
                    // drop × body base × class, 20 × 7 × 1.6 = 224.
                    if (vehSpeed2 - vehSpeed >= manager.script.settings.Stage3CollisionThreshold)
                    {
                        //Stage 3
                        if (doesHitEngine)
                        {
                            if (manager.script.settings.EngineCanStall && Function.Call<int>(Hash.GET_RANDOM_INT_IN_RANGE, 0, 9999999) % 100 < manager.script.settings.Stage3StallChance)
                            {
                                StallEngine((vehSpeed2 - vehSpeed) * base_damage_mult * class_damage_mult);
                            }
                            else
                                Car.EngineHealth -= (vehSpeed2 - vehSpeed) * base_damage_mult * class_damage_mult;
                            // The radiator roll happens only on engine hits and only while the
                            // radiator is intact, so each fault posts one message.
                            if (!isRadiatorBroken && Function.Call<int>(Hash.GET_RANDOM_INT_IN_RANGE, 0, 9999999) % 100 < manager.script.settings.Stage3RadiatorDamageChance)
                            {
                                int ind = Function.Call<int>(Hash.GET_RANDOM_INT_IN_RANGE, 0, 10000) % manager.radiatorDamageMessages.Length;
                                Notification.PostTicker($"~o~{manager.radiatorDamageMessages[ind]}", true, true);
                                isRadiatorBroken = true;
                            }
                        }
                        Car.BodyHealth -= (vehSpeed2 - vehSpeed) * base_body_damage_mult * class_body_damage_mult;
                        // A body under 100 tears off both wheels and every listed panel on the
                        // impacted end.
                        if (Car.BodyHealth < 100 && manager.script.settings.CanWheelsBreakOff)
                        {
                            if (impactSide == "rear")
                            {
                                int boneIndex = Function.Call<int>(Hash.GET_ENTITY_BONE_INDEX_BY_NAME, Car, "wheel_rr");
                                Car.DetachFragmentPart(Car.Bones[boneIndex].FragmentGroupIndex);
                                boneIndex = Function.Call<int>(Hash.GET_ENTITY_BONE_INDEX_BY_NAME, Car, "wheel_lr");
                                Car.DetachFragmentPart(Car.Bones[boneIndex].FragmentGroupIndex);
                                foreach(var part in rear_parts)
                                {
                                    boneIndex = Function.Call<int>(Hash.GET_ENTITY_BONE_INDEX_BY_NAME, Car, part);
                                    Car.DetachFragmentPart(Car.Bones[boneIndex].FragmentGroupIndex);
                                }
                            }
                            if (impactSide == "front")
                            {
                                int boneIndex = Function.Call<int>(Hash.GET_ENTITY_BONE_INDEX_BY_NAME, Car, "wheel_rf");
                                Car.DetachFragmentPart(Car.Bones[boneIndex].FragmentGroupIndex);
                                boneIndex = Function.Call<int>(Hash.GET_ENTITY_BONE_INDEX_BY_NAME, Car, "wheel_lf");
                                Car.DetachFragmentPart(Car.Bones[boneIndex].FragmentGroupIndex);
                                foreach (var part in front_parts)
                                {
                                    boneIndex = Function.Call<int>(Hash.GET_ENTITY_BONE_INDEX_BY_NAME, Car, part);
                                    Car.DetachFragmentPart(Car.Bones[boneIndex].FragmentGroupIndex);
                                }
                            }
                        }
                    }
                    else if (vehSpeed2 - vehSpeed >= manager.script.settings.Stage2CollisionThreshold)
                    {
                        //Stage 2
                        if (doesHitEngine)
                        {
                            if (manager.script.settings.EngineCanStall && Function.Call<int>(Hash.GET_RANDOM_INT_IN_RANGE, 0, 9999999) % 100 < manager.script.settings.Stage2StallChance)
                            {
                                StallEngine((vehSpeed2 - vehSpeed) * base_damage_mult * class_damage_mult);
                                Car.BodyHealth -= (vehSpeed2 - vehSpeed) * base_body_damage_mult * class_body_damage_mult;
                            }
                            else
                            {
                                Car.EngineHealth -= (vehSpeed2 - vehSpeed) * base_damage_mult * class_damage_mult;
                                Car.BodyHealth -= (vehSpeed2 - vehSpeed) * base_body_damage_mult * class_body_damage_mult;
                            }
                            if (!isRadiatorBroken && Function.Call<int>(Hash.GET_RANDOM_INT_IN_RANGE, 0, 9999999) % 100 < manager.script.settings.Stage2RadiatorDamageChance)
                            {
                                int ind = Function.Call<int>(Hash.GET_RANDOM_INT_IN_RANGE, 0, 10000) % manager.radiatorDamageMessages.Length;
                                Notification.PostTicker($"~o~{manager.radiatorDamageMessages[ind]}", true, true);
                                isRadiatorBroken = true;
                            }
                        }
                        else
                        {
                            Car.BodyHealth -= (vehSpeed2 - vehSpeed) * base_body_damage_mult * class_body_damage_mult;
                        }
                    }
                    else
                    {
                        //stage 1
                        if (doesHitEngine)
                        {
                            // Stage 1 has no stall or radiator roll: engine health falls only on
                            // an engine hit, and body health falls always.
                            Car.EngineHealth -= (vehSpeed2 - vehSpeed) * base_damage_mult * class_damage_mult;
                        }
                            Car.BodyHealth -= (vehSpeed2 - vehSpeed) * base_body_damage_mult * class_body_damage_mult;
                    }
                    // Refreshes the speed and body snapshots and restarts the 1500 ms window, so
                    // the next tick does not score the same drop again.
                    vehSpeed2 = Function.Call<float>(Hash.GET_ENTITY_SPEED, player);
                    bodyHealth2 = Function.Call<float>(Hash.GET_VEHICLE_BODY_HEALTH, Car);
                    GameTimeRef = Game.GameTime + 1500;
                    //Damage that occurs regardless of stage
                    if (Car.BodyHealth < 200 && Car.PetrolTankHealth > 500 && Function.Call<int>(Hash.GET_RANDOM_INT_IN_RANGE,0,99999) % 4 == 1)
                    {
                        if (impactSide == "rear" && fuelTankPosition == Position.Rear)
                        {
                            Car.PetrolTankHealth = 500;
                            int ind = Function.Call<int>(Hash.GET_RANDOM_INT_IN_RANGE, 0, 10000) % manager.fuelLeakMessages.Length;
                            Notification.PostTicker($"~o~{manager.fuelLeakMessages[ind]}", true, true);
                            //Fuel due to loss of integrity
                        }
                        if (impactSide == "front" && fuelTankPosition != Position.Rear)
                        {
                            Car.PetrolTankHealth = 500;
                            int ind = Function.Call<int>(Hash.GET_RANDOM_INT_IN_RANGE, 0, 10000) % manager.fuelLeakMessages.Length;
                            Notification.PostTicker($"~o~{manager.fuelLeakMessages[ind]}", true, true);
                            //Fuel due to loss of integrity
                        }
                    }
                    // A body under 350 and a separate 1-in-4 roll detach one randomly chosen wheel
                    // on the impacted end, at any stage.
                    if (Car.BodyHealth < 350 && Function.Call<int>(Hash.GET_RANDOM_INT_IN_RANGE, 0, 99999) % 4 == 1 && manager.script.settings.CanWheelsBreakOff)
                    {
                        //break off one of the wheels if possible
                        if (impactSide == "rear")
                        {
                            List<string> rear_wheels = new List<string> { "wheel_rr", "wheel_lr" };
                            int wheelIndex = Function.Call<int>(Hash.GET_RANDOM_INT_IN_RANGE, 0, 99999) % 2;

                            int boneIndex = Function.Call<int>(Hash.GET_ENTITY_BONE_INDEX_BY_NAME, Car, rear_wheels[wheelIndex]);
                            Car.DetachFragmentPart(Car.Bones[boneIndex].FragmentGroupIndex);
                            
                        }
                        if (impactSide == "front")
                        {
                            List<string> front_wheels = new List<string> { "wheel_rf", "wheel_lf" };
                            int wheelIndex = Function.Call<int>(Hash.GET_RANDOM_INT_IN_RANGE, 0, 99999) % 2;

                            int boneIndex = Function.Call<int>(Hash.GET_ENTITY_BONE_INDEX_BY_NAME, Car, front_wheels[wheelIndex]);
                            Car.DetachFragmentPart(Car.Bones[boneIndex].FragmentGroupIndex);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Draws one white HUD text line at scale 0.35, left aligned at x, y.
        /// </summary>
        private static void DrawLine(string text, float x, float y)
        {
            new TextElement(text, new PointF(x, y), 0.35f, System.Drawing.Color.White, GTA.UI.Font.ChaletLondon, GTA.UI.Alignment.Left).Draw();
        }

        /// <summary>
        /// Locates the engine along the vehicle's length by projecting the engine bone's offset
        /// from the vehicle origin onto the unit forward vector. A positive result means ahead and
        /// a negative one behind. Within ±0.3 counts as Mid, and a bone index of -1 gives Unknown.
        /// For example, a dot of 1.2 is Front and -0.1 is Mid.
        /// </summary>
        public static Position GetEnginePosition(Vehicle vehicle)
        {
            int engineBone = Function.Call<int>(Hash.GET_ENTITY_BONE_INDEX_BY_NAME, vehicle, "engine");
            if (engineBone == -1)
                return Position.Unknown;

            Vector3 enginePos = Function.Call<Vector3>(Hash.GET_WORLD_POSITION_OF_ENTITY_BONE, vehicle, engineBone);
            Vector3 vehiclePos = vehicle.Position;
            Vector3 forward = vehicle.ForwardVector;

            // Dot product to check if engine is in front or back
            float dot = Vector3.Dot(enginePos - vehiclePos, forward);

            if (dot > 0.3f)
                return Position.Front;
            else if (dot < -0.3f)
                return Position.Rear;
            else
                return Position.Mid;
        }

        /// <summary>
        /// Draws either HUD, or both, depending on DetailedHUD and StandardHUD.
        /// </summary>
        public void Draw()
        {
            if (manager.script.settings.DetailedHUD)
            {
                float x = 19.199999f;
                float y = 410.4f;
                const float lineHeight = 18 * 1.2f; // Extra spacing for better readability

                // Each line sits lineHeight (21.6) below the last, starting at y 410.4.
                DrawLine($"Engine: {(Car.IsEngineRunning ? "~g~RUNNING" : "~r~OFF")}", x, y); y += lineHeight;
                DrawLine($"Engine Health: {Car.EngineHealth:0}", x, y); y += lineHeight;
                DrawLine($"Body Health: {Car.BodyHealth:0}", x, y); y += lineHeight;
                DrawLine($"Fuel: {Car.FuelLevel:0.0}L", x, y); y += lineHeight;
                DrawLine($"Temp: {EngineTemp:0}°C {(isRadiatorBroken ? "~r~OVERHEATING" : "")}", x, y); y += lineHeight;
                // Speed in m/s becomes mph through the 2.23694 factor, and CurrentRPM is shown
                // multiplied by 10000.
                DrawLine($"Speed: {Car.Speed * 2.23694f:0} mph", x, y); y += lineHeight;
                DrawLine($"RPM: {Car.CurrentRPM * 10000:0} rpm", x, y); y += lineHeight;
                DrawLine($"Seatbelt: ~y~{(SeatbeltAttatched ? "ON" : "OFF")}", x, y);
            }

            if (manager.script.settings.StandardHUD)
            {
                // Bars are fractions: engine and body health out of 1000, temperature out of 180
                // (the blow-up point in Update) and fuel out of tank volume. DrawBar clamps each
                // one to 0–1.
                float engine_percent = Car.EngineHealth / 1000f;
                float temp_percent = EngineTemp / 180f;
                float body_percent = Car.BodyHealth / 1000f;
                float fuel_percent = Car.FuelLevel / Car.HandlingData.PetrolTankVolume;

                VehicleHud.DrawBackgroundForAll(5);
                // With the engine off, every gauge is gray and empty. The seatbelt icon still
                // shows the belt state and never has a bar.
                if (Car.IsEngineRunning)
                {
                    VehicleHud.DrawIconWithBar(0, "engine", GetStatus(engine_percent), engine_percent);
                    VehicleHud.DrawIconWithBar(1, "temp", GetTempStatus(EngineTemp), temp_percent);
                    VehicleHud.DrawIconWithBar(2, "wrench", GetStatus(body_percent), body_percent);
                    VehicleHud.DrawIconWithBar(3, "fuel", GetFuelStatus(fuel_percent), fuel_percent);
                    VehicleHud.DrawIconWithBar(4, "seatbelt", SeatbeltAttatched ? HudStatus.Good : HudStatus.Inactive, 0f, false);
                }
                else
                {
                    VehicleHud.DrawIconWithBar(0, "engine", HudStatus.Inactive, 0f);
                    VehicleHud.DrawIconWithBar(1, "temp", HudStatus.Inactive, 0f);
                    VehicleHud.DrawIconWithBar(2, "wrench", HudStatus.Inactive, 0f);
                    VehicleHud.DrawIconWithBar(3, "fuel", HudStatus.Inactive, 0f);
                    VehicleHud.DrawIconWithBar(4, "seatbelt", SeatbeltAttatched ? HudStatus.Good : HudStatus.Inactive, 0f, false);
                }
            }
        }

        /// <summary>
        /// Maps a fraction to an icon status: above 0.6 Good, above 0.4 Warning, above 0 Critical,
        /// else Inactive. For example, 0.5 is Warning.
        /// </summary>
        private HudStatus GetStatus(float percent)
        {
            if (percent <= 0f) return HudStatus.Inactive;
            if (percent > 0.6f) return HudStatus.Good;
            if (percent > 0.4f) return HudStatus.Warning;
            return HudStatus.Critical;
        }

        /// <summary>
        /// Fuel bands: above half Good, above a fifth Warning, else Critical, and empty is
        /// Inactive.
        /// </summary>
        private HudStatus GetFuelStatus(float percent)
        {
            if (percent <= 0f) return HudStatus.Inactive;
            if (percent > 0.5f) return HudStatus.Good;
            if (percent > 0.2f) return HudStatus.Warning;
            return HudStatus.Critical;
        }

        /// <summary>
        /// Works on degrees, not a fraction: over 140 Critical, over 110 Warning, from 1 up Good,
        /// below 1 Inactive.
        /// </summary>
        private HudStatus GetTempStatus(float temp)
        {
            if (temp > 140f) return HudStatus.Critical;
            if (temp > 110f) return HudStatus.Warning;
            if (temp >= 1f) return HudStatus.Good;
            return HudStatus.Inactive;
        }

    /// <summary>
    /// Handles this vehicle's keys: engine toggle, seatbelt, throttle restart and, when enabled,
    /// arrow-key indicators.
    /// </summary>
    public void KeyDown(KeyEventArgs e)
    {
        //first check if it is engine toggle key
        if(e.KeyCode == manager.script.settings.EngineToggleKey && Car != null)
        {
            Car.IsEngineRunning = !Car.IsEngineRunning;
            // Remembers a manual switch-off so Update keeps the engine off every tick.
            isEngineSwitchedOff = !Car.IsEngineRunning;
        }
        if(e.KeyCode == manager.script.settings.SeatbeltKey)
        {
            // Buckling stops the player being dragged out or thrown through the windscreen.
            // Unbuckling restores both, as Update also does when the player leaves the car.
            SeatbeltAttatched = !SeatbeltAttatched;
            if(SeatbeltAttatched)
            {
                Game.Player.Character.CanBeDraggedOutOfVehicle = false;
                Game.Player.Character.CanFlyThroughWindscreen = false;
            }
            else
            {
                Game.Player.Character.CanBeDraggedOutOfVehicle = true;
                Game.Player.Character.CanFlyThroughWindscreen = true;
            }
        }
        // This check sits inside the key handler, so it only runs when some key event arrives.
        if (isEngineSwitchedOff && Game.IsControlJustPressed(GTA.Control.VehicleAccelerate))
        {
            //With the throttle the engine will turn back on.
            isEngineSwitchedOff = false;
            Car.IsEngineRunning = true;
        }
        if (manager.script.settings.IndicatorsOnArrowKeys)
        {
            if (e.KeyCode == Keys.Left)
                Car.IsLeftIndicatorLightOn = !Car.IsLeftIndicatorLightOn;
            if (e.KeyCode == Keys.Right)
                Car.IsRightIndicatorLightOn = !Car.IsRightIndicatorLightOn;
        }
    }
    }

    /// <summary>
    /// Red, green and blue components, each in the 0–255 range that DRAW_RECT takes in DrawBar.
    /// </summary>
    public class RGBColor
{
    public int Red, Green, Blue;
    public RGBColor(int r, int g, int b)
    {
        Red = r;
        Green = g;
        Blue = b;
    }
}
/// <summary>
/// Draws the icon strip in the top-left corner. Positions are screen fractions from 0 to 1, as
/// DRAW_RECT uses, with each rectangle given by its centre. Icons are converted to 1280×720 pixel
/// units for CustomSprite.
/// </summary>
public static class VehicleHud
{
    private static readonly float startXOffset = 0.02f;
    private static readonly float startX = 0f;
    private static readonly float startY = 0f;
    private static readonly float iconSizeX = 0.025f;
    private static readonly float iconSizeY = 0.044444446f;
    private static readonly float iconSizePX = 32f;
    private static readonly float spacing = 0.03f;
    private static readonly float barWidth = 0.025f;
    private static readonly float barHeight = 0.006f;
    private static readonly float barOffsetY = 0.052f;

    /// <summary>
    /// The slot index sets the spacing: x = 0.02 + index × 0.03, so slot 4 sits at 0.14. The bar is
    /// drawn 0.052 below the icon.
    /// </summary>
    public static void DrawIconWithBar(int index, string iconBaseName, HudStatus status, float percent, bool showBar = true)
    {
        float x = startX + startXOffset + (index * spacing);
        float y = startY;

        DrawIcon(iconBaseName, status, x, y);
        if (showBar) DrawBar(x, y + barOffsetY, percent, iconBaseName);
    }

    private static void DrawBackground(float x, float y)
    {
        Function.Call(Hash.DRAW_RECT, x, y + barOffsetY / 2,
                      iconSizeX, iconSizeY + barHeight + 0.01f,
                      0, 0, 0, 220);
    }

    public static void DrawBackgroundForAll(int icons)
    {
        // The width covers the icons and the gaps, and the rectangle is centred at w/2 so it
        // starts at the left edge. For 5 icons, w = 0.125 + 0.06 - 0.02 = 0.165 and h ≈ 0.0604.
        float w = iconSizeX * icons + (spacing / 2 * (icons - 1)) - startXOffset;
        float h = iconSizeY + barHeight + 0.01f;

        Function.Call(Hash.DRAW_RECT,
            startX + w / 2, startY + h / 2,
            w, h,
            16, 16, 16, 255);
    }

    /// <summary>
    /// Picks a coloured texture by status suffix; any status not listed, Inactive included, falls
    /// to _gray.
    /// </summary>
    private static void DrawIcon(string baseName, HudStatus status, float x, float y)
    {
        string colorSuffix = "";
        switch (status)
        {
            case HudStatus.Good: colorSuffix = "_green"; break;
            case HudStatus.Warning: colorSuffix = "_yellow"; break;
            case HudStatus.Critical: colorSuffix = "_red"; break;
            default: colorSuffix = "_gray"; break;
        }
        // The file path is built from the base name and suffix. The fractional x, y are scaled to
        // 1280×720 units, and x is shifted left by half the 32 px size so the icon is centred on
        // the slot.
        new CustomSprite(
            $"scripts/VehicleDamage/Textures/{baseName}{colorSuffix}.png", 
            new System.Drawing.SizeF(iconSizePX, iconSizePX),
            new System.Drawing.PointF(x * 1280 - iconSizePX/2, y * 720)).Draw();
    }
    /// <summary>
    /// Thresholds are fractions of 180, matching the temperature bar, so 0.78 is about 140 degrees
    /// and 0.61 about 110.
    /// </summary>
    private static RGBColor GetRGBForTemp(float percent)
    {
        if(percent >= 0.78f) // 140-180°C, red
            return new RGBColor(255,0,0);
        else if (percent >= 0.61f) // 110-139°C, yellow
            return new RGBColor(255, 200, 0);
        else // 0-109°C, white
            return new RGBColor(200, 200, 200);
    }

    private static RGBColor GetRGBForFuel(float percent)
    {
        if(percent >= 0.5f) // >=50% white
            return new RGBColor(200, 200, 200);
        else if (percent >= 0.20f) // 20-50% yellow
            return new RGBColor(255, 200, 0);
        return new RGBColor(255, 0, 0);
    }

    private static RGBColor GetRGBForPercent(float percent)
    {
        if(percent >= 0.6f)
            return new RGBColor(200,200,200);
        else if(percent >= 0.4f)
            return new RGBColor(255, 200, 0);
        return new RGBColor(255, 0, 0);
    }
    /// <summary>
    /// Draws a grey track and a coloured fill of width barWidth × percent. The fill's centre moves
    /// left by barWidth × (1 - percent) / 2 so its left edge lines up with the track's. At 0.5 the
    /// fill is 0.0125 wide and centred 0.00625 left of x.
    /// </summary>
    private static void DrawBar(float x, float y, float percent, string name)
    {
        if (percent < 0f) percent = 0f;
        if (percent > 1f) percent = 1f;
        RGBColor rgbColor = GetRGBForPercent(percent);
        // Temperature and fuel bars swap in their own colour bands; every other bar uses the
        // 0.6/0.4 bands.
        switch(name)
        {
            case "temp":
                rgbColor = GetRGBForTemp(percent);
            break;
            case "fuel":
                rgbColor = GetRGBForFuel(percent);
            break;
        }

        // Background
        Function.Call(Hash.DRAW_RECT, x, y, barWidth, barHeight, 90, 90, 90, 200);

        // Fill
        Function.Call(Hash.DRAW_RECT, x - (barWidth * (1 - percent) / 2), y,
                      barWidth * percent, barHeight,
                      rgbColor.Red, rgbColor.Green, rgbColor.Blue, 230);
    }
}

    /// <summary>
    /// The script the host starts. It loads the settings, places the gas stations and hands each
    /// tick and key press to the vehicle manager and the stations.
    /// </summary>
    public class Main : Script
    {
        /// <summary>
        /// Shared with the manager and vehicles through the script reference; the settings menu
        /// edits its bool fields in place.
        /// </summary>
        public VehicleDamageSettings settings = new VehicleDamageSettings();
        /// <summary>
        /// Blips in this list are deleted when the script is aborted.
        /// </summary>
        public List<Blip> blips = new List<Blip>();
        public Menu Gasmenu = new Menu("Gas Station", "Refuel");
        public Menu Settingsmenu = new Menu("Vehicle Damage", "Settings");
        /// <summary>
        /// Holds both menus; Process in OnTick draws them and takes their input.
        /// </summary>
        private ObjectPool pool = new ObjectPool();
        private VehicleManager manager;
        private List<GasStation> gasStations;

        public Main()
        {
            // Saving right after loading writes the whole file on a first start; later starts
            // keep the player's values, and Save leaves the player's keys alone.
            SettingsIO.Load(SettingsIO.SettingsPath, settings);
            SettingsIO.Save(SettingsIO.SettingsPath, settings);
            pool.Add(Gasmenu);
            // One checkbox per on/off setting; numbers and keys are edited in the file.
            foreach (var field in typeof(VehicleDamageSettings).GetFields())
            {
                if (field.FieldType != typeof(bool))
                    continue;
                // Each checkbox starts from the loaded value. Its handler writes the new value to
                // the same field by reflection and saves at once. field and box are fresh on each
                // pass of the loop, so each handler updates its own setting.
                MenuCheckBox box = new MenuCheckBox(field.Name, (bool)field.GetValue(settings));
                box.CheckboxChanged += (sender, e) =>
                {
                    field.SetValue(settings, box.Checked);
                    SettingsIO.Save(SettingsIO.SettingsPath, settings);
                };
                Settingsmenu.Add(box);
            }
            pool.Add(Settingsmenu);
            // Created once the settings are loaded, since tracked vehicles read their multipliers
            // from them.
            manager = new VehicleManager(this);

            // Each pump's spot maps to where a vehicle parks to be refuelled there.
            gasStations = new List<GasStation>
            {
                // Davis, Grove Street
                new GasStation(new Vector3(-48.5f, -1757.5f, 29.4f), new Dictionary<Vector3, Vector3>
                {
                    { new Vector3(-72.4f, -1765.1f, 29.5f), new Vector3(-69.9f, -1762.6f, 29.2f) },
                    { new Vector3(-63.6f, -1767.9f, 29.2f), new Vector3(-61.1f, -1765.4f, 29.0f) }
                }, this),
                // Mirror Park
                new GasStation(new Vector3(1181.4f, -330.8f, 69.3f), new Dictionary<Vector3, Vector3>
                {
                    { new Vector3(1186.4f, -338.2f, 69.4f), new Vector3(1183.9f, -336.6f, 69.2f) },
                    { new Vector3(1178.0f, -339.6f, 69.4f), new Vector3(1175.5f, -338.0f, 69.2f) }
                }, this),
                // Sandy Shores
                new GasStation(new Vector3(2005.0f, 3773.9f, 32.4f), new Dictionary<Vector3, Vector3>
                {
                    { new Vector3(2009.2f, 3776.8f, 32.4f), new Vector3(2006.9f, 3778.7f, 32.2f) }
                }, this),
                // Sandy Shores airfield
                new GasStation(new Vector3(1770.0f, 3240.0f, 42.1f), new Dictionary<Vector3, Vector3>
                {
                    { new Vector3(1766.5f, 3236.0f, 42.1f), new Vector3(1758.0f, 3242.0f, 42.1f) }
                }, this, GasStationType.Aircraft),
                // Puerto Del Sol marina
                new GasStation(new Vector3(-790.0f, -1500.0f, 1.6f), new Dictionary<Vector3, Vector3>
                {
                    { new Vector3(-794.6f, -1505.3f, 1.6f), new Vector3(-797.5f, -1503.2f, 0.3f) }
                }, this, GasStationType.Boat)
            };

            Tick += OnTick;
            KeyDown += OnKeyDown;
            Aborted += OnAborted;
        }

        private void OnTick(object sender, EventArgs e)
        {
            // Each tick runs the menus first, then the manager, then every station.
            pool.Process();
            manager.Update();
            foreach (GasStation station in gasStations)
                station.Update();
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // The menu key toggles the settings menu and is still passed on to the manager and
            // stations.
            if (e.KeyCode == settings.MenuKey)
                Settingsmenu.Visible = !Settingsmenu.Visible;
            manager.KeyDown(e);
            foreach (GasStation station in gasStations)
                station.KeyDown(e);
        }

        private void OnAborted(object sender, EventArgs e)
        {
            // Removes the map blips collected in blips when the script stops.
            foreach (Blip b in blips)
                b.Delete();
        }

        /// <summary>
        /// Rebuilds the gas menu for v: one item that fills its tank and closes the menu.
        /// </summary>
        public void BuildGasStationMenu(Vehicle v)
        {
            // Clearing first keeps a single item however often the menu is rebuilt. The label
            // shows the litres missing, so 65 of 80 reads Fill up: 15.0L. The handler captures v
            // and always fills that vehicle.
            Gasmenu.Clear();
            MenuItem fill = new MenuItem($"Fill up: {v.PetrolTankVolume - v.FuelLevel:0.0}L");
            fill.Activated += (sender, e) =>
            {
                v.FuelLevel = v.PetrolTankVolume;
                Gasmenu.Visible = false;
            };
            Gasmenu.Add(fill);
        }

        public static void DrawYellowMarker(Vector3 p)
        {
            // Yellow vertical cylinder scaled 1 × 1 × 0.5, drawn for one frame, so it has to be
            // called every tick to stay visible.
            World.DrawMarker(MarkerType.VerticalCylinder, p, Vector3.Zero, Vector3.Zero, new Vector3(1f, 1f, 0.5f), Color.Yellow);
        }
    }
}
