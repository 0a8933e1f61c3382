namespace Zaldaro.SurveyServices.BinaryProtocol.Messages
{
    /// <summary>
    /// Holds the wire type numbers of the survey messages.
    /// </summary>
    public static class SurveyServiceMessageFactory
    {
        /// <summary>
        /// Types of the messages of SurveyServicesMessages.cs. They share the one table of ZaldaroMessageObjectFactory
        /// and the one type byte of the encoder with BasicServiceMessages (1-29, 100-106), MessageTypes (52-75)
        /// and SetDeviceCurrentPosRequest (51): each value is unique among them and below 256.
        /// </summary>
        public enum MessageType : short
        {
            /// <summary>
            /// Peers decode these numbers, so renumbering a member breaks exchange with any side
            /// built against the old value. A new member needs a number not used anywhere else in
            /// the shared table.
            /// </summary>
            StopRelayServerSession          = 30,
            GetProjectsResponse             = 31,
            SetSessionInfo                  = 32,
            StartRealTimeSession            = 33,
            StopRealTimeSession             = 34,
            GetRelayStreamsResponse         = 35,
            GetProjectConnections           = 36,
            AttachLocalizationDevice        = 37,
            DetachLocalizationDevice        = 38,
            CreateProject                   = 39,
            RelayServerSessionEndedNoti     = 40,
            RelayServerSessionStartedNoti   = 41,
            RealTimeStartRequestNoti        = 42,
            RealTimeStopRequestNoti         = 43,
            RealTimeDataNoti                = 44,
            RealTimeStatusNoti              = 45,
            DeviceStatusNoti                = 46,
        }
    }
}
