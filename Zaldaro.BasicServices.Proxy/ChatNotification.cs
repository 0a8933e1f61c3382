using System;using System.Collections.Generic;using System.Linq;using System.Text;using Zaldaro.BasicServicesModel;
namespace Zaldaro.BasicServices.Proxy
{
    /// <summary>
    /// Representa a base abstrata de uma notificação.
    /// </summary>
    public abstract class ChatNotification
    {
    }

    /// <summary>
    /// Representa uma notificação de mensagem de chat.
    /// </summary>
    public class ChatMessageNotification : ChatNotification
    {
        /// <summary>
        /// Identificador do chat. Indica a chamada de ChatProxy.CreateChat
        /// que criou este chat.
        /// </summary>
        public ulong ChatID;

        /// <summary>
        /// Identificador da mensagem. Indica a chamada de ChatProxy.Say
        /// que criou esta mensagem.
        /// </summary>
        public ulong MsgID;

        /// <summary>
        /// Logins dos participantes do chat.
        /// </summary>
        public string[] Attendants; // Contém o username dos participantes do chat.

        /// <summary>
        /// Mensagem.
        /// </summary>
        public TextMessage Msg;

        /// <summary>
        /// Horário local da entrega da mensagem.
        /// </summary>
        public DateTime Timestamp;

        /// <summary>
        /// Horário UTC da entrega da mensagem.
        /// </summary>
        public DateTime UTCTimestamp;

    }

    /// <summary>
    /// Representa uma notificação de finalização de chat.
    /// </summary>
    public class ChatCloseNotification : ChatNotification
    {
        /// <summary>
        /// Identificador do chat. Indica a chamada de ChatProxy.CreateChat
        /// que criou este chat.
        /// </summary>
        public ulong ChatID;

        /// <summary>
        /// Horário local da finalização do chat.
        /// </summary>
        public DateTime Timestamp;

        /// <summary>
        /// Horário UTC da finalização do chat.
        /// </summary>
        public DateTime UTCTimestamp;

    }

    /// <summary>
    /// Notification that one or more users joined or left the chat, raised through
    /// OnChatNotification; handlers tell it apart from the other ChatNotification types by its
    /// runtime type. The single Joined flag applies to every login in UserLogin, so joins and
    /// leaves cannot be mixed in one notification. Nothing here stops UserLogin from being null or
    /// empty.
    /// </summary>
    public class UserChatStatusNotification : ChatNotification
    {
        /// <summary>
        /// Identificador do chat.
        /// </summary>
        public ulong ChatID;

        /// <summary>
        /// Horário local em que ocorreu a entrada/saída do usuário no chat.
        /// </summary>
        public DateTime Timestamp;

        /// <summary>
        /// Horário UTC em que ocorreu a entrada/saída do usuário no chat.
        /// </summary>
        public DateTime UTCTimestamp;

        /// <summary>
        /// Login dos usuários cujo status no chat foi modificado.
        /// </summary>
        public string[] UserLogin;

        /// <summary>
        /// O(s) usuário(s) acima entraram ou saíram do chat?
        /// </summary>
        public bool Joined;
    }
}
