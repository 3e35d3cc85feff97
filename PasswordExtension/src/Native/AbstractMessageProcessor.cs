using System;
using PasswordExtension.IPC;
using System.Diagnostics.Contracts;
using PasswordExtension.Native.Messages;
using Newtonsoft.Json;
using Utilizr.Logging;


namespace PasswordExtension.Native
{
    /// <summary>
    /// Abstract base class that handles the received message from the filter and 
    /// callbacks required by browser plugins.
    /// 
    /// Therefore, there are actually two registration calls:
    /// 
    /// 1. From the filter, aking to announcing at which id messages arrive.
    /// 2. From the user to get the callbacks.
    ///
    /// </summary>
    public abstract class AbstractMessageProcessor
    {
        /// <summary>
        /// Set once in the constructor. Derived classes can read or replace it through this
        /// protected field.
        /// </summary>
        protected string[] _allowedPublishers;

        /// <summary>
        /// Check if caller is authenticated.
        /// </summary>
        /// <returns>True if the caller is authenticated, otherwise false.</returns>
        public abstract bool IsAuthenticatedCaller();

        /// <summary>
        /// Within this class it is raised only for an unrecognized msgType. Exceptions from parsing
        /// or service calls in ReadJson are logged instead.
        /// </summary>
        public event EventHandler<ExceptionEventArgs> FatalError;

        public AbstractMessageProcessor()
        {
           _allowedPublishers = new string[] { "proxy_client_v4.exe", "1Password.exe", "1passwordhelper.exe"};
        }
        /// <summary>
        /// Main entry point for handling the received message
        /// 
        /// Usually, this method is overridden by actual implementation in the native filter and
        /// has the following general pseudo code:
        /// 
        ///     class ActualMessageProcessor : AbstractMessageProcessor
        ///     {
        /// 
        ///         ... //The rest of the class
        /// 
        ///         public override void HandleReceivedMessage<TMessage, TMessageReponse>(string rawJson, Action<IPwdExtService, TMessage> serviceWork)
        ///         {
        ///             //Deserialize the data from rawJson into TMessage data using JSON.Net or similar 
        ///             //json library. After this call, wrappedRequest.RequestData won't be null.
        ///             TMessage wrappedRequest = JsonConvert.DeserializeObject<TMessage>(rawJson); 
        ///             
        ///             //Call the filter IPC service and pas in the parsed request
        ///             serviceWork(PwdExtServiceExtensions.Wrapper(_childService), wrappedRequest);
        ///         }
        ///         
        ///         ... //the rest of the class
        ///     }
        /// 
        /// </summary>
        /// <typeparam name="TMessage">Specific message type for the request, for instance DomainListMessage or CreateEntryMessage.</typeparam>
        /// <typeparam name="TMessageReponse">Specific message type for the response, for instance DomainListMessageResponse or CreateEntryMessageResponse.</typeparam>
        /// <param name="rawJson">The raw JSON as unparsed string</param>
        /// <param name="serviceWork">Lambda that takes one the IPC service instance and send the parsed message to the service</param>
        public abstract void HandleReceivedMessage<TMessage, TMessageReponse>(string rawJson, Action<IPwdExtService, TMessage> serviceWork) where TMessageReponse : BaseMessageResponse, new() where TMessage : BaseMessage;

        /// <summary>
        /// Register a callback so method gets called whenever a 
        /// message with the corresponding context type is received.
        /// </summary>
        /// <param name="callbacks"></param>
        public void Register(IPwdExtServiceCallbackEventRaiser callbacks)
        {
            // Error events go through HandleError so a subclass can treat them apart from normal
            // replies. In this class both paths send the result unchanged.
            callbacks.CriticalError += HandleError<CriticalErrorMessageResponse>;
            callbacks.LoginNeeded += HandleError<LoginMessageResponse>;
            callbacks.CrcNeeded += HandleError<CrcMessageResponse>;

            callbacks.MatchedDomains += HandleResponseMessage<DomainListMessageResponse>;
            callbacks.Password += HandleResponseMessage<PasswordMessageResponse>;
            callbacks.LockStateCheck += HandleResponseMessage<LockStateCheckMessageResponse>;
            callbacks.UnlockRequired += HandleResponseMessage<UnlockRequiredMessageResponse>;
            callbacks.UnlockAttempted += HandleResponseMessage<UnlockAttemptMessageResponse>;
            callbacks.CreatedEntry += HandleResponseMessage<CreateEntryMessageResponse>;
            callbacks.HasEntry += HandleResponseMessage<HasEntryMessageResponse>;
            callbacks.SaveDiscoveredEntry += HandleResponseMessage<SaveDiscoveredEntryMessageResponse>;
            callbacks.UpdateDicoveredEntry += HandleResponseMessage<UpdateDiscoveredEntryMessageResponse>;
        }

        /// <summary>
        /// With no subscribers the exception is dropped without any log entry.
        /// </summary>
        protected virtual void OnFatalError(Exception ex)
        {
            FatalError?.Invoke(this, new ExceptionEventArgs(ex));
        }

        /// <summary>
        /// Common method to handle the response messages.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void HandleResponseMessage<T>(object sender, ServiceResultEventArgs<T> e) where T : BaseMessageResponse
        {
            this.SendJson(e.Result);
        }


        /// <summary>
        /// Generic method to handle errors.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void HandleError<T>(object sender, ServiceResultEventArgs<T> e) where T : BaseMessageResponse
        {
            SendJson(e.Result);
        }


        public abstract void SendJson(BaseMessageResponse responseObj);

        /// <summary>
        /// Main entry point to the message processor. Reads and parses the JSON from 
        /// browsers to overall BaseMessage so that we can handle the concrete message for 
        /// the actual operation.
        /// </summary>
        /// <param name="json">Raw JSON to parse</param>
        /// <param name="baseMsgCallback">Needed in MVP to decide when to fatal in certain conditions. (i.e. after handling critical error since it's for a different message type)</param>
        public void ReadJson(string json,Action<string,string,int> baseMsgCallback=null )           
        {
            // Stays null when parsing fails, so the log line then shows empty fields. If the JSON
            // text is "null", parsing succeeds with null and the next line throws, which is logged
            // the same way.
            BaseMessage baseMsg = null;
            try
            {
                // Only the envelope is read here to choose a handler. The raw text is passed on
                // because HandleReceivedMessage parses it again as the concrete message type.
                baseMsg = JsonConvert.DeserializeObject<BaseMessage>(json);
                baseMsgCallback?.Invoke(baseMsg.MsgType,baseMsg.Browser,baseMsg.TabID);
                ProcessReceivedMessage(baseMsg,json);
            }
            catch(Exception ex){
                Log.Exception(ex, $"Exception thrown ({baseMsg?.MsgType}, {baseMsg?.Browser}, {baseMsg?.TabID}) from ReadJson." );
            }
        }
        protected void ProcessReceivedMessage(BaseMessage baseMsg, string message)
        {
            // msgType is compared case-insensitively, so "DomainList" and "domainlist" dispatch
            // alike.
            if (MessageIDs.DomainList.Equals(baseMsg.MsgType, StringComparison.OrdinalIgnoreCase))
            {
                this.HandleReceivedMessage<DomainListMessage,
                                           DomainListMessageResponse>(message, (service, modelObj) => 
                                                                               service.Wrapper().GetMatchedDomains(modelObj));
            }
            else if (MessageIDs.Password.Equals(baseMsg.MsgType, StringComparison.OrdinalIgnoreCase))
            {
                this.HandleReceivedMessage<PasswordMessage,
                                           PasswordMessageResponse>(message, (service, modelObj) => 
                                                                             service.Wrapper().GetPassword(modelObj));       
            }
            else if (MessageIDs.UnlockAttempt.Equals(baseMsg.MsgType, StringComparison.OrdinalIgnoreCase))
            {
                this.HandleReceivedMessage<UnlockAttemptMessage,
                                           UnlockAttemptMessageResponse>(message, (service, modelObj) => 
                                                                                  service.Wrapper().AttemptPasswordVaultUnlock(modelObj));          
            }
            else if (MessageIDs.CreateEntry.Equals(baseMsg.MsgType, StringComparison.OrdinalIgnoreCase))
            {
                this.HandleReceivedMessage<CreateEntryMessage,
                                           CreateEntryMessageResponse>(message, (service, modelObj) => 
                                                                                service.Wrapper().CreateEntry(modelObj));          
            }
            else if (MessageIDs.LockStateCheck.Equals(baseMsg.MsgType, StringComparison.OrdinalIgnoreCase))
            {
                // The parsed message is ignored here, and the service always receives null for the
                // lock check.
                this.HandleReceivedMessage<LockStateCheckMessage,
                                           LockStateCheckMessageResponse>(message, (service, modelObj) => 
                                                                                   service.Wrapper().PasswordVaultLockCheck(null));           
            }
            else if (MessageIDs.HasEntry.Equals(baseMsg.MsgType, StringComparison.OrdinalIgnoreCase))
            {
                this.HandleReceivedMessage<HasEntryMessage,
                                           HasEntryMessageResponse>(message, (service, modelObj) => 
                                                                             service.Wrapper().HasEntry(modelObj));            
            }
            else if (MessageIDs.SaveDiscoveredEntry.Equals(baseMsg.MsgType, StringComparison.OrdinalIgnoreCase))
            {
                this.HandleReceivedMessage<SaveDiscoveredEntryMessage,
                                           SaveDiscoveredEntryMessageResponse>(message, (service, modelObj) => 
                                                                                        service.Wrapper().SaveDiscoveredEntry(modelObj));
            }
            else if (MessageIDs.UpdateDiscoveredEntry.Equals(baseMsg.MsgType, StringComparison.OrdinalIgnoreCase))
            {
                this.HandleReceivedMessage<UpdateDiscoveredEntryMessage,
                                           UpdateDiscoveredEntryMessageResponse>(message, (service, modelObj) => 
                                                                                          service.Wrapper().UpdateDiscoveredEntries(modelObj));
            }
            else 
            {
                // This neither throws nor logs, so an unknown type never reaches the catch in
                // ReadJson. It is reported only to FatalError subscribers.
                OnFatalError(new InvalidProgramException("ProcessReceivedMessage: Unrecognized message type or incorrect message format: " + baseMsg?.MsgType + ". "));
            }
        }

    }
}
