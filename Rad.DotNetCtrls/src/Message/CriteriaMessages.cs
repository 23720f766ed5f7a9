/*
 * Wraps MvvmLight's default Messenger in three message kinds. Each kind pairs a payload type with
 * a MessageType token. Only recipients that registered with the same type and the same token
 * receive a message, so the default-criteria flag and the two criteria messages never cross. Send
 * delivers on the caller's thread to recipients already registered, and nothing is queued for
 * handlers registered later. SendAsync runs that same Send on a thread-pool thread.
 */
using Rad.DotNetCtrls.ViewModel;
using System;
using System.Threading;

namespace Rad.DotNetCtrls.Message {
  public static class DefaultCriteriaMessage {
    public static void Send( bool data) {
      GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<bool>(data, MessageType.DefaultCriteria);
    }

    /// <summary>
    /// The handlers then run on a worker thread, so any handler that touches UI elements must
    /// marshal the work back to the dispatcher itself.
    /// </summary>
    public static void SendAsync(bool data) {
      ThreadPool.QueueUserWorkItem((obj) => {
        Send(data);
      });
    }

    /// <summary>
    /// The recipient together with the DefaultCriteria token selects which Send calls reach this
    /// action.
    /// </summary>
    public static void Register(object recipient, Action<bool> action) {
      GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<bool>(recipient, MessageType.DefaultCriteria, action);
    }
  }
  public static class SelectedCriteriaMessage {
    public static void Send(QueryCriteriaViewModel data) {
      GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<QueryCriteriaViewModel>(data, MessageType.SelectedCriteria);
    }

    public static void SendAsync(QueryCriteriaViewModel data) {
      ThreadPool.QueueUserWorkItem((obj) => {
        Send(data);
      });
    }

    public static void Register(object recipient, Action<QueryCriteriaViewModel> action) {
      GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<QueryCriteriaViewModel>(recipient, MessageType.SelectedCriteria, action);
    }
  }
  public static class RemoveCriteriaMessage {
    public static void Send(QueryCriteriaViewModel data) {
      GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<QueryCriteriaViewModel>(data, MessageType.RemoveCriteria);
    }

    public static void SendAsync(QueryCriteriaViewModel data) {
      ThreadPool.QueueUserWorkItem((obj) => {
        Send(data);
      });
    }

    public static void Register(object recipient, Action<QueryCriteriaViewModel> action) {
      GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<QueryCriteriaViewModel>(recipient, MessageType.RemoveCriteria, action);
    }
  }
}
