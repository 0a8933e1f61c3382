using System;using System.Collections.Generic;using System.Linq;using System.Text;using Zaldaro.BasicServicesModel;
namespace Zaldaro.BasicServices.Proxy
{
    /// <summary>
    /// Representa a base abstrata de uma notificação.
    /// </summary>
    public abstract class SessionNotification
    {
    }

    /// <summary>
    /// Representa uma notificação de status de sessão de usuários.
    /// </summary>
    public class UserStatusNotification : SessionNotification
    {
        /// <summary>
        /// Unset fields keep their defaults: Timestamp is DateTime.MinValue, SessionInformation is
        /// null and Online is false.
        /// </summary>
        private DateTime _Timestamp;
        private SessionInfo _SessionInformation;
        private bool _Online;
        private DateTime _UTCTimestamp;

        /// <summary>
        /// Horário em que ocorreu a modificação de status.
        /// </summary>
        public DateTime Timestamp
        {
            get { return _Timestamp; }
            set { _Timestamp = value; }
        }

        /// <summary>
        /// Horário UTC em que ocorreu a modificação de status.
        /// </summary>
        public DateTime UTCTimestamp
        {
            // Stored apart from Timestamp; neither setter converts between the two or checks
            // DateTimeKind.
            get { return _UTCTimestamp; }
            set { _UTCTimestamp = value; }
        }

        /// <summary>
        /// Informações do usuário.
        /// </summary>
        public SessionInfo SessionInformation
        {
            get { return _SessionInformation; }
            set { _SessionInformation = value; }
        }

        /// <summary>
        /// Fica ''true'' se a sessão estiver ativa e ''false'' caso contrário.
        /// </summary>
        public bool Online
        {
            // Because the default is false, an instance never assigned here reads as offline.
            get { return _Online; }
            set { _Online = value; }
        }
    }
}
