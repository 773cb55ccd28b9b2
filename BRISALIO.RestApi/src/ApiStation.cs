/*
 * Carries one station between client and server. The single constructor sets every property except
 * IsHighlighted, which always starts false.
 */
namespace BRISALIO.RestApi
{
    /// <summary>
    /// Represents the API data transfer object for a station.
    /// </summary>
    public record ApiStation
    {
        public ApiStation(int id, string simrailID, string name, bool isControlled, double? latitude, double? longitude, PointType type, bool isEntryPoint)
        {
            ID = id;
            SimrailID = simrailID;
            Name = name;
            IsControlled = isControlled;
            Latitude = latitude;
            Longitude = longitude;
            PointType = type;
            IsEntryPoint = isEntryPoint;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // The text form is only the name, so two stations with the same name print the same.
            return Name;
        }

        public int ID { get; set; }
        public string SimrailID { get; set; }
        public string Name { get; set; }
        public bool IsControlled { get; set; }
        /// <summary>
        /// Both coordinates are nullable, so a station may have no position.
        /// </summary>
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        public bool IsHighlighted { get; set; } = false;
        /// <summary>
        /// These initializers never survive construction, because the only constructor overwrites
        /// PointType and IsEntryPoint.
        /// </summary>
        public PointType PointType { get; set; } = PointType.Other;
        public bool IsEntryPoint { get; set; } = false;
    }
}
