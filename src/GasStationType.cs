/*
 * Lists the three kinds of refuelling station: land vehicle, aircraft and boat.
 */
namespace VehicleDamageMod
{
    public enum GasStationType
    {
        LandVehicle,
        Aircraft,
        Boat
    }
}
