/*
 * Serializable, mutable description of a device as seven strings: Name, DeviceID, SN, DeviceModel,
 * DeviceType, FWVersion and HWRevision. Values come either from the seven-argument constructor or
 * from the setters; nothing is checked or derived, so each property returns exactly what was last
 * stored, null included.
 */
using System;

namespace Zaldaro.SurveyServicesModel
{
    [System.SerializableAttribute()]
    public class DeviceInfo 
    {
        /// <summary>
        /// Field names mix lower and upper camel case, but each backs exactly one property with the
        /// same root name.
        /// </summary>
        private string nameField;
        private string deviceIDField;
        private string snField;
        private string DeviceModelField;
        private string DeviceTypeField;
        private string FWVersionField;
        private string HWRevisionField;

        /// <summary>
        /// Leaves all seven fields null; used when the properties are filled one by one.
        /// </summary>
        public DeviceInfo()
        {
        }

        /// <summary>
        /// All seven parameters are strings, so swapped arguments still compile; the order is Name,
        /// DeviceID, SN, DeviceModel, DeviceType, FWVersion, HWRevision, matching the field order
        /// above.
        /// </summary>
        public DeviceInfo(string Name, string DeviceID, string SN, string DeviceModel, string DeviceType, string FWVersion, string HWRevision)
        {
            nameField = Name;
            deviceIDField = DeviceID;
            snField = SN;
            DeviceModelField = DeviceModel;
            DeviceTypeField = DeviceType;
            FWVersionField = FWVersion;
            HWRevisionField = HWRevision;
        }

        public string Name
        {
            get
            {
                return nameField;
            }
            set
            {
                nameField = value;
            }
        }

        public string DeviceID
        {
            get
            {
                return deviceIDField;
            }
            set
            {
                deviceIDField = value;
            }
        }

        public string SN
        {
            get
            {
                return snField;
            }
            set
            {
                snField = value;
            }
        }

        public string DeviceModel
        {
            get
            {
                return DeviceModelField;
            }
            set
            {
                DeviceModelField = value;
            }
        }

        public string DeviceType
        {
            get
            {
                return DeviceTypeField;
            }
            set
            {
                DeviceTypeField = value;
            }
        }

        public string FWVersion
        {
            get
            {
                return FWVersionField;
            }
            set
            {
                FWVersionField = value;
            }
        }
        
        public string HWRevision
        {
            get
            {
                return HWRevisionField;
            }
            set
            {
                HWRevisionField = value;
            }
        }
    }
}
