/*
 * Serializable, mutable holder of five unsigned numbers and one string describing an operating
 * system version. The parameterless constructor zeroes the numbers and sets szCSDVersion to the
 * text "NOT SET", so an unfilled instance can be told apart from one holding an empty string; the
 * six-argument constructor copies its arguments unchanged.
 */
using System;

namespace Zaldaro.SurveyServicesModel
{
    [System.SerializableAttribute()]
    public class OSVersionInfo 
    {
        /// <summary>
        /// All numeric fields are uint, so they range from 0 to 4294967295 and cannot hold
        /// negatives.
        /// </summary>
        private uint dwOSVersionInfoSizeField;

        private uint dwMajorVersionField;

        private uint dwMinorVersionField;

        private uint dwBuildNumberField;

        private uint dwPlatformIdField;

        private string szCSDVersionField;

        public OSVersionInfo()
        {
            dwBuildNumberField = 0;
            dwMajorVersionField = 0;
            dwMinorVersionField = 0;
            dwOSVersionInfoSizeField = 0;
            dwPlatformIdField = 0;
            szCSDVersionField = "NOT SET";
        }

        /// <summary>
        /// Parameter order differs from the declaration order of the properties, with the build
        /// number first: new OSVersionInfo(1, 2, 3, 4, 5, "x") yields dwBuildNumber 1,
        /// dwMajorVersion 2, dwMinorVersion 3, dwOSVersionInfoSize 4, dwPlatformId 5 and
        /// szCSDVersion "x".
        /// </summary>
        public OSVersionInfo(uint dwBuildNumber, uint dwMajorVersion, uint dwMinorVersion, uint dwOSVersionInfoSize, uint dwPlatformId, string szCSDVersion)
        {
            dwBuildNumberField = dwBuildNumber;
            dwMajorVersionField = dwMajorVersion;
            dwMinorVersionField = dwMinorVersion;
            dwOSVersionInfoSizeField = dwOSVersionInfoSize;
            dwPlatformIdField = dwPlatformId;
            // A null argument is stored as null, replacing the "NOT SET" marker used by the
            // parameterless constructor.
            szCSDVersionField = szCSDVersion;
        }

        public uint dwOSVersionInfoSize
        {
            get
            {
                return this.dwOSVersionInfoSizeField;
            }
            set
            {
                this.dwOSVersionInfoSizeField = value;
            }
        }

        public uint dwMajorVersion
        {
            get
            {
                return this.dwMajorVersionField;
            }
            set
            {
                this.dwMajorVersionField = value;
            }
        }

        public uint dwMinorVersion
        {
            get
            {
                return this.dwMinorVersionField;
            }
            set
            {
                this.dwMinorVersionField = value;
            }
        }

        public uint dwBuildNumber
        {
            get
            {
                return this.dwBuildNumberField;
            }
            set
            {
                this.dwBuildNumberField = value;
            }
        }

        public uint dwPlatformId
        {
            get
            {
                return this.dwPlatformIdField;
            }
            set
            {
                this.dwPlatformIdField = value;
            }
        }

        public string szCSDVersion
        {
            get
            {
                return this.szCSDVersionField;
            }
            set
            {
                this.szCSDVersionField = value;
            }
        }
    }
}
