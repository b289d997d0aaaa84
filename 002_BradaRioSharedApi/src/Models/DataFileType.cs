/*
 * Kinds of data file, with fixed numeric values 0 to 7.
 */
namespace BradaRio.Shared.Api.Models
{
    public enum DataFileType
    {
        Measurements = 0,
        DeviceEvents = 1,
        CowData = 2,
        EventData = 3,
        LactationProductionData = 4,
        DayProductionData = 5,
        AnalysisData = 6,
        SegmentedMeasurements = 7
    }
}
