/*
 * Defines four HUD states: inactive, plus three severity levels from good to critical.
 */
namespace VehicleDamageMod
{
    public enum HudStatus
    {
        Inactive,
        Good,
        Warning,
        Critical
    }
}
