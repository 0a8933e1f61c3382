using System;using System.Collections.Generic;using System.Linq;using System.Text;

namespace Zaldaro.BasicServices.Proxy
{
    /// <summary>
    /// Método relativo a notificação de chat. Esta notificação é invocada sempre que ocorrer um evento de chat
    /// como por exemplo, quando o usuario criar um chat ou quando o usuario adicionar alguém ao chat.
    /// </summary>
    public delegate void ChatNotificationDelegate(ChatNotification Notification);

    /// <summary>
    /// Método relativo a notificação de sessão. Esta notificação é invocada sempre que ocorrer algum evento de
    /// sessão. Por exemplo, quando um de seus contatos efetuar login ou logoff, você será notificado deste
    /// evento.
    /// </summary>
    public delegate void SessionNotificationDelegate(SessionNotification Notification);
}
