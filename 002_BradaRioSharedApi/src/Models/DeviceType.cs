/*
 * Device kinds numbered from 1, so the default value 0 names no member.
 */
namespace BradaRio.Shared.Api.Models
{
    public enum DeviceType
    {
        Sensor = 1,
        Router = 2,
        Coordinator = 3,
        PC = 4,
        SolarCharger = 5
    }
}
