/*
 * Carries a LoadBalancedTransactionState for an event, plus either a reference field and request
 * type or an underlying exception, depending on the constructor used. Fields not passed to the
 * chosen constructor stay null, and every property can be set afterwards.
 */
using System;

namespace Telrino.Events
{
    public class LoadBalancedTransactionEventArgs : EventArgs
    {
        public LoadBalancedTransactionEventArgs(LoadBalancedTransactionState eventState)
        {
            EventState = eventState;
        }

        public LoadBalancedTransactionEventArgs(LoadBalancedTransactionState eventState, String referenceField, String requestType)
        {
            EventState = eventState;
            this.ReferenceFieldData = referenceField;
            this.RequestType = requestType;
        }

        public LoadBalancedTransactionEventArgs(LoadBalancedTransactionState eventState, Exception ex)
        {
            EventState = eventState;
            UnderlyingException = ex;
        }

        public LoadBalancedTransactionState EventState { get; set; }

        public String ReferenceFieldData { get; set; }

        public Exception UnderlyingException { get; set; }

        public String RequestType { get; set; }
    }
}
