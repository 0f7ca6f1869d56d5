// Stand-in for the script host's API (ScriptHookVDotNet v3), not the library itself: the world's
// entities and blips as plain state that the stand-in host sets and the script reads and changes.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GTA.Math;

namespace GTA
{
    public enum VehicleClass
    {
        Compacts, Sedans, SUVs, Coupes, Muscle, SportsClassics, Sports, Super, Motorcycles, OffRoad,
        Industrial, Utility, Vans, Cycles, Boats, Helicopters, Planes, Service, Emergency, Military,
        Commercial, Trains, OpenWheel
    }

    public enum VehicleType
    {
        Automobile,
        Boat,
        Plane
    }

    public enum BlipSprite
    {
        GasStation
    }

    public enum BlipColor
    {
        Red,
        Helicopter,
        Boat
    }

    public enum MarkerType
    {
        VerticalCylinder
    }

    public abstract class Entity
    {
        bool exists = true;
        public Vector3 Position;
        public Vector3 ForwardVector = new Vector3(0, 1, 0);
        public float Speed;

        public bool Exists() => exists;
        public void Delete() => exists = false;
    }

    public class Ped : Entity
    {
        /// <summary>
        /// The vehicle the ped sits in; the stand-in host seats the ped by setting it.
        /// </summary>
        public Vehicle CurrentVehicle;
        public bool CanBeDraggedOutOfVehicle = true;
        public bool CanFlyThroughWindscreen = true;

        public bool IsInVehicle(Vehicle vehicle) => vehicle != null && CurrentVehicle == vehicle;
    }

    public class HandlingData
    {
        public float PetrolConsumptionRate = 0.5f;
        public float PetrolTankVolume = 65f;
    }

    public class EntityBone
    {
        public string Name;
        /// <summary>
        /// Where the bone sits, from the vehicle's position.
        /// </summary>
        public Vector3 Offset;
        public int FragmentGroupIndex = -1;
    }

    public class EntityBoneCollection
    {
        readonly List<EntityBone> bones = new List<EntityBone>();

        /// <summary>
        /// A missing bone (index -1) belongs to no fragment group.
        /// </summary>
        public EntityBone this[int index] => index >= 0 && index < bones.Count ? bones[index] : new EntityBone();

        public void Add(string name, Vector3 offset) =>
            bones.Add(new EntityBone { Name = name, Offset = offset, FragmentGroupIndex = bones.Count });

        public int IndexOf(string name) => bones.FindIndex(b => b.Name == name);
    }

    public class Vehicle : Entity
    {
        float engineHealth = 1000f;
        bool engineRunning;

        public string LocalizedName;
        public VehicleClass ClassType;
        public VehicleType Type;
        public HandlingData HandlingData = new HandlingData();
        public readonly EntityBoneCollection Bones = new EntityBoneCollection();
        public float BodyHealth = 1000f;
        public float PetrolTankHealth = 1000f;
        public float FuelLevel;
        public float CurrentRPM;
        public float EngineTemperature;
        public float EngineTorqueMultiplier = 1f;
        public bool IsDriveable = true;
        public bool KeepsDamageFlagsOnCleanupMissionState;
        public bool IsMissionEntity;
        public bool IsLeftIndicatorLightOn;
        public bool IsRightIndicatorLightOn;
        public readonly HashSet<int> BurstTyres = new HashSet<int>();
        /// <summary>
        /// Names of the bones whose fragment groups came off.
        /// </summary>
        public readonly List<string> DetachedParts = new List<string>();

        public Vehicle(string localizedName, VehicleClass classType = VehicleClass.Sedans, VehicleType type = VehicleType.Automobile)
        {
            LocalizedName = localizedName;
            ClassType = classType;
            Type = type;
            // Here a name is all it takes, and the vehicle is at once in the list
            // GetClosestVehicle searches. In ScriptHookVDotNet a new vehicle is spawned with
            // World.CreateVehicle from a model.
            World.Vehicles.Add(this);
        }

        public float PetrolTankVolume => HandlingData.PetrolTankVolume;

        /// <summary>
        /// An engine at or below 0 health stops and won't start.
        /// </summary>
        public float EngineHealth
        {
            get => engineHealth;
            set
            {
                engineHealth = value;
                if (value <= 0)
                    engineRunning = false;
            }
        }

        public bool IsEngineRunning
        {
            get => engineRunning;
            set => engineRunning = value && engineHealth > 0;
        }

        public void MarkAsMissionEntity(bool grabFromScript) => IsMissionEntity = true;

        public void DetachFragmentPart(int fragmentGroupIndex)
        {
            var bone = Bones[fragmentGroupIndex];
            if (bone.Name != null)
                DetachedParts.Add(bone.Name);
        }
    }

    public class Blip
    {
        bool exists = true;
        public Vector3 Position;
        public BlipSprite Sprite;
        public string Name;
        public BlipColor Color;
        public bool IsShortRange;

        public bool Exists() => exists;
        public void Delete() => exists = false;
    }

    public static class World
    {
        internal static readonly List<Vehicle> Vehicles = new List<Vehicle>();

        public static Vehicle GetClosestVehicle(Vector3 position, float radius) =>
            Vehicles.Where(v => v.Exists() && v.Position.DistanceTo(position) <= radius)
                .OrderBy(v => v.Position.DistanceTo(position)).FirstOrDefault();

        /// <summary>
        /// The blip here is only an object and nothing appears on a map, unlike in the game.
        /// </summary>
        public static Blip CreateBlip(Vector3 position) => new Blip { Position = position };

        public static void DrawMarker(MarkerType type, Vector3 position, Vector3 direction, Vector3 rotation, Vector3 scale, Color color) =>
            Host.Drawing.Add($"marker {type} {position} {color.Name}");
    }
}
