/*
 * Serializable, mutable record of three strings, MachineID, Type and SN, each backed by its own
 * private field with a plain getter and setter and no validation.
 */
using System;

namespace Zaldaro.SurveyServicesModel
{
    [System.SerializableAttribute()]
    public class ComputerInfo
    {
        private string machineIDField;
        
        private string typeField;

        private string snField;
        
        /// <summary>
        /// Leaves all three strings null until the setters are used.
        /// </summary>
        public ComputerInfo()
        {
        }

        /// <summary>
        /// Arguments map by position: new ComputerInfo("a", "b", "c") gives MachineID "a", Type "b"
        /// and SN "c"; null or empty values are stored as given.
        /// </summary>
        public ComputerInfo(string MachineID, string Type, string SN)
        {
            machineIDField = MachineID;
            typeField = Type;
            snField = SN;
        }
        
        public string MachineID
        {
            get
            {
                return this.machineIDField;
            }
            set
            {
                this.machineIDField = value;
            }
        }

        
        public string Type
        {
            get
            {
                return this.typeField;
            }
            set
            {
                this.typeField = value;
            }
        }

        public string SN
        {
            get
            {
                return this.snField;
            }
            set
            {
                this.snField = value;
            }
        }
    }
}
