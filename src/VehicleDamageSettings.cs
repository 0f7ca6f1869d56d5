using System.Windows.Forms;

namespace VehicleDamageMod
{
    /// <summary>
    /// Values that SettingsIO reads from and writes to the INI file. Each field starts at its
    /// default, which Load keeps when the file lacks the key.
    /// </summary>
    public class VehicleDamageSettings
    {
        public float BaseDamageMultiplier = 15f;
        public float BaseBodyDamageMultiplier = 7f;

        // Speed drops in m/s within one 1.5 s window.
        public float Stage1CollisionThreshold = 4f;
        public float Stage2CollisionThreshold = 7f;
        public float Stage3CollisionThreshold = 10f;
        // Percents, compared with a random value % 100.
        public int Stage3RadiatorDamageChance = 50;
        public int Stage3StallChance = 60;
        public int Stage2RadiatorDamageChance = 20;
        public int Stage2StallChance = 25;

        public bool CarsUseFuel = true;
        public float FuelConsumptionMultiplier = 1f;
        public bool MarkersAtGasStations = true;
        public bool EngineCanStall = true;
        public bool CanWheelsBreakOff = true;
        public bool CanRepairBurstTyres = true;
        public bool IndicatorsOnArrowKeys = true;

        public bool StandardHUD = true;
        public bool DetailedHUD = false;
        public bool Blips = true;

        public Keys EngineToggleKey = Keys.Y;
        public Keys SeatbeltKey = Keys.B;
        public Keys MenuKey = Keys.F7;
        public Keys TypingKey = Keys.T;
    }
}
