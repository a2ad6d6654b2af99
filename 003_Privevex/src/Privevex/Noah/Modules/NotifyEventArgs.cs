using System;

namespace Privevex.Noah.Modules
{
   /// <summary>
   /// Propiedades de un evento.
   /// </summary>
   public class NotifyEventArgs : EventArgs
   {
      /// <summary>
      /// Each property has an internal setter, so only this library fills the arguments before
      /// raising the event. Handlers see them as read-only.
      /// </summary>
      private NotificationType _notification;
      private int _actionId;
      private int _sessionId;
      private int _moduleId;
      private int _manufacturerId;

      /// <summary>
      /// Tipo de evento.
      /// </summary>
      public NotificationType Notification
      {
         get { return _notification; }
         internal set { _notification = value; }
      }

      /// <summary>
      /// Solicitud que provocó la notificación, si procede.
      /// </summary>
      public int ActionId
      {
         // Fields left unset keep the int default of 0, for example when no request caused the
         // notification.
         get { return _actionId; }
         internal set { _actionId = value; }
      }

      /// <summary>
      /// Sesión en la que se produjo el evento.
      /// </summary>
      public int SessionId
      {
         get { return _sessionId; }
         internal set { _sessionId = value; }
      }

      /// <summary>
      /// Módulo origen del evento.
      /// </summary>
      public int ModuleId
      {
         get { return _moduleId; }
         internal set { _moduleId = value; }
      }

      /// <summary>
      /// Manufacturer al que pertenece el módulo origen del evento.
      /// </summary>
      public int ManufacturerId
      {
         get { return _manufacturerId; }
         internal set { _manufacturerId = value; }
      }
   }
}
