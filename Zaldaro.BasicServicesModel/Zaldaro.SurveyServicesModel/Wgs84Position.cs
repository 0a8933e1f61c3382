/*
 * Serializable, mutable latitude and longitude pair of doubles with no range checks; the
 * parameterless constructor leaves both at 0.0, and the setters accept any double, NaN included.
 */
using System;

namespace Zaldaro.SurveyServicesModel
{   
    [System.SerializableAttribute()]
    public class Wgs84Position
    {
        private double _Latitude;
        private double _Longitude;

        public Wgs84Position()
        {
        }

        public Wgs84Position(double latitude, double longitude)
        {
            _Latitude = latitude;
            _Longitude = longitude;
        }

        public double Latitude
        {
            get { return _Latitude; }
            set { _Latitude = value; }
        }

        public double Longitude
        {
            get { return _Longitude; }
            set { _Longitude = value; }
        }

    }
}
