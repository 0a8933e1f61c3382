/*
 * Serializable, mutable pair of strings, Name and Software, filled either by the two-argument
 * constructor or later through the setters; the parameterless constructor leaves both null.
 */
using System;

namespace Zaldaro.SurveyServicesModel
{
    [SerializableAttribute()]
    public class ApplicationInfo
    {
        private string nameField;
        
        private string swField;
        
        /// <summary>
        /// Leaves both fields null until callers fill them through the setters.
        /// </summary>
        public ApplicationInfo()
        {
        }

        public ApplicationInfo(string Name, string Software)
        {
            nameField = Name;
            swField = Software;
        }
        
        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        public string Software
        {
            get
            {
                return this.swField;
            }
            set
            {
                this.swField = value;
            }
        }
    }
}
