/*
 * Copies a VehicleDamageSettings object to and from an INI file through ScriptSettings, under
 * Damage, Stages, Gameplay, HUD and Keys sections. Load reads every setting and uses each field's
 * current value as its fallback, so an absent entry leaves that field unchanged. Save writes every
 * section except Keys. It calls SaveKeys for the Keys section only when the settings file did not
 * exist before it ran. Float values pass through ReadFloat and WriteFloat, which use the invariant
 * culture.
 */
using GTA;
using GTA.Native;
using LemonUI;
using LemonUI.Menus;
using System.IO;
using System.Windows.Forms;

namespace VehicleDamageMod
{
    public static class SettingsIO
    {
        /// <summary>
        /// The invariant culture keeps the decimal separator a dot whatever the system locale, so a
        /// value written on one machine parses the same on another; under a comma-decimal locale
        /// 1.5 would otherwise be written as 1,5.
        /// </summary>
        static readonly System.Globalization.CultureInfo CI =
            System.Globalization.CultureInfo.InvariantCulture;

        /// <summary>
        /// Save checks this path, not its path argument, when deciding whether to write the keys.
        /// </summary>
        public static readonly string SettingsPath = "scripts/V8DamageMod.ini";

        public static void Load(string path, VehicleDamageSettings s)
        {
            var ini = ScriptSettings.Load(path);
            s.BaseDamageMultiplier = ReadFloat(ini, "Damage", "BaseDamageMultiplier", s.BaseDamageMultiplier);
            s.BaseBodyDamageMultiplier = ReadFloat(ini, "Damage", "BaseBodyDamageMultiplier", s.BaseBodyDamageMultiplier);

            s.Stage1CollisionThreshold = ReadFloat(ini, "Stages", "Stage1CollisionThreshold", s.Stage1CollisionThreshold);
            s.Stage2CollisionThreshold = ReadFloat(ini, "Stages", "Stage2CollisionThreshold", s.Stage2CollisionThreshold);
            s.Stage3CollisionThreshold = ReadFloat(ini, "Stages", "Stage3CollisionThreshold", s.Stage3CollisionThreshold);
            s.Stage3RadiatorDamageChance = ini.GetValue("Stages", "Stage3RadiatorDamageChance", s.Stage3RadiatorDamageChance);
            s.Stage3StallChance = ini.GetValue("Stages", "Stage3StallChance", s.Stage3StallChance);
            s.Stage2RadiatorDamageChance = ini.GetValue("Stages", "Stage2RadiatorDamageChance", s.Stage2RadiatorDamageChance);
            s.Stage2StallChance = ini.GetValue("Stages", "Stage2StallChance", s.Stage2StallChance);

            s.CarsUseFuel = ini.GetValue("Gameplay", "CarsUseFuel", s.CarsUseFuel);
            s.FuelConsumptionMultiplier = ReadFloat(ini, "Gameplay", "FuelConsumptionMultiplier", s.FuelConsumptionMultiplier);
            s.MarkersAtGasStations = ini.GetValue("Gameplay", "MarkersAtGasStations", s.MarkersAtGasStations);
            s.EngineCanStall = ini.GetValue("Gameplay", "EngineCanStall", s.EngineCanStall);
            s.CanWheelsBreakOff = ini.GetValue("Gameplay", "CanWheelsBreakOff", s.CanWheelsBreakOff);
            s.CanRepairBurstTyres = ini.GetValue("Gameplay", "CanRepairBurstTyres", s.CanRepairBurstTyres);
            s.IndicatorsOnArrowKeys = ini.GetValue("Gameplay", "IndicatorsOnArrowKeys", s.IndicatorsOnArrowKeys);

            s.StandardHUD = ini.GetValue("HUD", "StandardHUD", s.StandardHUD);
            s.DetailedHUD = ini.GetValue("HUD", "DetailedHUD", s.DetailedHUD);
            s.Blips = ini.GetValue("HUD", "Blips", s.Blips);

            // Keys are read on every load, even though Save leaves them alone once the file
            // exists.
            s.EngineToggleKey = ini.GetValue("Keys", "EngineToggleKey", s.EngineToggleKey);
            s.SeatbeltKey = ini.GetValue("Keys", "SeatbeltKey", s.SeatbeltKey);
            s.MenuKey = ini.GetValue("Keys", "MenuKey", s.MenuKey);
            s.TypingKey = ini.GetValue("Keys", "TypingKey", s.TypingKey);
        }

        public static void Save(string path, VehicleDamageSettings s)
        {
            // This check must come before ini.Save below, which writes the file; checked
            // afterwards, the file would already exist and the keys would not be seeded.
            bool firstRun = !File.Exists(SettingsPath);
            var ini = ScriptSettings.Load(path);
            WriteFloat(ini, "Damage", "BaseDamageMultiplier", s.BaseDamageMultiplier);
            WriteFloat(ini, "Damage", "BaseBodyDamageMultiplier", s.BaseBodyDamageMultiplier);

            WriteFloat(ini, "Stages", "Stage1CollisionThreshold", s.Stage1CollisionThreshold);
            WriteFloat(ini, "Stages", "Stage2CollisionThreshold", s.Stage2CollisionThreshold);
            WriteFloat(ini, "Stages", "Stage3CollisionThreshold", s.Stage3CollisionThreshold);
            WriteFloat(ini, "Stages", "Stage3RadiatorDamageChance", s.Stage3RadiatorDamageChance);
            ini.SetValue("Stages", "Stage3StallChance", s.Stage3StallChance);
            ini.SetValue("Stages", "Stage2RadiatorDamageChance", s.Stage2RadiatorDamageChance);
            ini.SetValue("Stages", "Stage2StallChance", s.Stage2StallChance);

            ini.SetValue("Gameplay", "CarsUseFuel", s.CarsUseFuel);
            WriteFloat(ini, "Gameplay", "FuelConsumptionMultiplier", s.FuelConsumptionMultiplier);
            ini.SetValue("Gameplay", "MarkersAtGasStations", s.MarkersAtGasStations);
            ini.SetValue("Gameplay", "EngineCanStall", s.EngineCanStall);
            ini.SetValue("Gameplay", "CanWheelsBreakOff", s.CanWheelsBreakOff);
            ini.SetValue("Gameplay", "CanRepairBurstTyres", s.CanRepairBurstTyres);
            ini.SetValue("Gameplay", "IndicatorsOnArrowKeys", s.IndicatorsOnArrowKeys);

            ini.SetValue("HUD", "StandardHUD", s.StandardHUD);
            ini.SetValue("HUD", "DetailedHUD", s.DetailedHUD);
            ini.SetValue("HUD", "Blips", s.Blips);

            ini.Save();
            // SaveKeys loads the file again from disk, so running it after ini.Save means it
            // starts from the sections just written.
            if (firstRun) SaveKeys(SettingsPath, s);
        }

        /// <summary>
        /// This method writes only the Keys section, because Save skips key bindings once the file
        /// exists.
        /// </summary>
        public static void SaveKeys(string path, VehicleDamageSettings s)
        {
            var ini = ScriptSettings.Load(path);
            ini.SetValue("Keys", "EngineToggleKey", s.EngineToggleKey);
            ini.SetValue("Keys", "SeatbeltKey", s.SeatbeltKey);
            ini.SetValue("Keys", "MenuKey", s.MenuKey);
            ini.SetValue("Keys", "TypingKey", s.TypingKey);
            ini.Save();
        }

        static float ReadFloat(ScriptSettings ini, string sec, string key, float def)
        {
            // The default is passed in as invariant text, so a missing key returns text that
            // parses back to the current value.
            string raw = ini.GetValue(sec, key, def.ToString(CI));
            // NumberStyles.Float accepts surrounding spaces, a sign, a decimal point and an
            // exponent, so " 2.5e1 " reads as 25; text such as "abc" or "1,5" fails to parse and
            // def is returned.
            return float.TryParse(raw, System.Globalization.NumberStyles.Float, CI, out float v) ? v : def;
        }

        static void WriteFloat(ScriptSettings ini, string sec, string key, float value)
        {
            // This uses the same culture as ReadFloat, so a saved 0.75 is written as "0.75" and
            // reads back as 0.75.
            ini.SetValue(sec, key, value.ToString(CI));
        }
    }
}
