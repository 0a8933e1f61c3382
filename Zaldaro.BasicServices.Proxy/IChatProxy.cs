using System;using System.Collections.Generic;using System.Linq;using System.Text;using Zaldaro.BasicServicesModel;
namespace Zaldaro.BasicServices.Proxy
{
    /// <summary>
    /// Facilita a comunicação de mensagens com o Zaldaro.
    /// </summary>
    public interface IChatProxy
    {
        /// <summary>
        /// Este evento dispara sempre que ocorrer um evento de chat.
        /// Utilize a variavél Notification para identificar o tipo do evento.
        /// Tipos de eventos possíveis:
        ///
        /// ChatCloseNotification
        /// O chat foi finalizado.
        ///
        /// ChatMessageNotification
        /// Foi recebida uma nova mensagem.
        ///
        /// UserChatStatusNotification
        /// O(s) usuário(s) entrou(aram) ou saiu(ram) do chat.
        /// </summary>
        event ChatNotificationDelegate OnChatNotification;

        /// <summary>
        /// Este método cria um novo chat entre os participantes informados na lista Attendants.
        /// </summary>
        /// <param name="SessionID">Sessão da pessoa que está criando o chat.</param>
        /// <param name="Attendants">Login do(s) participante(s) do chat.</param>
        /// <returns>ID do chat.</returns>
        ulong CreateChat(ulong SessionID, string[] Attendants);

        /// <summary>
        /// Este método envia uma mensagem para o chat identificado pelo ChatID.
        /// </summary>
        /// <param name="SessionID">Sessão da pessoa que está criando o chat.</param>
        /// <param name="ChatID">Identificador do chat.</param>
        /// <param name="Msg">Dados da mensagem.</param>
        /// <returns>ID único da mensagem.</returns>
        ulong Say(ulong SessionID, ulong ChatID, string Msg);

        /// <summary>
        /// Marca uma mensagem como lida deste modo o cliente de mensagens
        /// (Zaldaro.Controller) poderá marcar a mensagem como lida e as 
        /// notificações de não lidas no Zaldaro.Chat
        /// </summary>
        /// <param name="SessionID">Sessão da pessoa que está recebendo a mensagem.</param>
        /// <param name="MessageID">ID da mensagem recebida.</param>
        void MarkMsgAsRead(ulong SessionID, ulong MessageID);

        /// <summary>
        /// Obtém a quantidade de mensagens não lidas.
        /// </summary>
        /// <param name="SessionID">Sessão da pessoa que está recebendo a mensagem.</param>
        /// <returns>Quantidade de mensagens não lidas.</returns>
        uint GetUnreadChatMsgCount(ulong SessionID);

        /// <summary>
        /// Obtém as mensagens não lidas.
        /// </summary>
        /// <param name="SessionID">Sessão da pessoa que está recebendo a mensagem.</param>
        /// <returns>Lista de mensagens.</returns>
        ChatMessageNotification[] GetUnreadChatMessages(ulong SessionID);

        /// <summary>
        /// Este método remove o usuário do chat.
        /// </summary>
        /// <param name="SessionID">Sessão da pessoa que está deixando o chat.</param>
        /// <param name="ChatID">Identificador do chat.</param>
        void LeaveChat(ulong SessionID, ulong ChatID);
    }
}
