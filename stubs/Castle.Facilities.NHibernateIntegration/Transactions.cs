// Stand-in for Castle.Services.Transaction (not served here), written for IXREMEX from its callers:
// the attributes the repositories carry. No interceptor reads them: SessionManager commits each
// repository method's work when its outermost session is disposed.
using System;

namespace Castle.Services.Transaction
{
    public enum TransactionMode
    {
        Unspecified,
        NotSupported,
        Requires,
        RequiresNew,
        Supported
    }

    public enum IsolationMode
    {
        Unspecified,
        Chaos,
        ReadCommitted,
        ReadUncommitted,
        RepeatableRead,
        Serializable
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionalAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode transactionMode)
        {
            TransactionMode = transactionMode;
        }

        public TransactionAttribute(TransactionMode transactionMode, IsolationMode isolationMode)
            : this(transactionMode)
        {
            IsolationMode = isolationMode;
        }

        public TransactionMode TransactionMode { get; }
        public IsolationMode IsolationMode { get; set; }
    }
}
