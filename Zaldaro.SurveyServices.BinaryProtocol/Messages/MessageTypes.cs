namespace Zaldaro.SurveyServices.BinaryProtocol.Messages
{
    /// <summary>
    /// Survey message types. They share the one table of ZaldaroMessageObjectFactory and the one type byte
    /// of the encoder with BasicServiceMessages (1-29, 100-106), SurveyServiceMessageFactory.MessageType (30-46)
    /// and SetDeviceCurrentPosRequest (51): each value is unique among them and below 256.
    /// </summary>
    public enum MessageTypes : short
    {
        /// <summary>
        /// These numbers are written on the wire, so changing one breaks peers that still use the
        /// old value. The next free number is 76. Any new value must also be unused in the other
        /// tables named above and stay below 256.
        /// </summary>
        GetProjectsRequest                  = 52,
        CreateProjectResponse               = 53,
        OpenProjectRequest                  = 54,
        OpenProjectResponse                 = 55,
        GetProjectUsersRequest              = 56,
        GetProjectUsersResponse             = 57,
        GetProjectConnectionsResponse       = 58,
        ProjectCreatedNotificationMsg       = 59,
        ProjectDeletedNotificationMsg       = 60,
        UserAddedToProjectNotification      = 61,
        UserRemovedFromProjectNotification  = 62,
        AckRealTimeDataStart                = 63,
        AckRealTimeDataStop                 = 64,
        SendRealTimeData                    = 65,
        InitRelayServerSessionRequest       = 66,
        InitRelayServerSessionResponse      = 67,
        ActivateRelayServerSessionRequest   = 68,
        ActivateRelayServerSessionResponse  = 69,
        StartRelayServerSessionRequest      = 70,
        StartRelayServerSessionResponse     = 71,
        StartRelayClientSessionRequest      = 72,
        StartRelayClientSessionResponse     = 73,
        GetRelayStreamsRequest              = 74,
        StopRelayClientSessionRequest       = 75,
    }
}
