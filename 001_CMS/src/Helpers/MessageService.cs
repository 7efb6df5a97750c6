using System.ServiceModel;

namespace VMS.Helpers
{
    /// <summary>
    /// The WCF contract through which the programs that the CMS embeds (the big layouts, the event playback)
    /// talk to it on net.pipe://localhost: they send "Method=param,param..." messages, and the CMS answers
    /// through their callback in the same form.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IMessageServiceCallback))]
    public interface IMessageService
    {
        /// <summary>
        /// One-way: the sender does not wait for the CMS to handle the message.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void SendMessage(string message);
    }

    public interface IMessageServiceCallback
    {
        [OperationContract(IsOneWay = true)]
        void SendCallbackMessage(string message);
    }

    /// <summary>
    /// The one instance that a ServiceHost serves: raises OnMessageReceived for every message and keeps the
    /// callback of the program that sent the last one.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class MessageService : IMessageService
    {
        public delegate void MessageReceivedHandler(string message);
        public event MessageReceivedHandler OnMessageReceived;

        public IMessageServiceCallback Callback { get; private set; }

        public void SendMessage(string message)
        {
            // Replaced on every message, so replies always go to the program that sent last.
            // OperationContext.Current is only set inside an operation call.
            Callback = OperationContext.Current.GetCallbackChannel<IMessageServiceCallback>();
            if (OnMessageReceived != null)
                OnMessageReceived(message);
        }
    }
}
