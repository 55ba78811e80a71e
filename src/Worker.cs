using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Transactions;

namespace MinoTia.EVS.CTSEdit.Utils
{
    public static class Worker
    {
        /// <summary>
        /// Calls the named method of target in one transaction: everything it writes is committed
        /// when it returns and rolled back when it throws. Its exception is passed on unwrapped.
        /// </summary>
        public static void DoTransactionalWork(object target, Type type, string methodName, object[] parameters)
        {
            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required,
                new TransactionOptions { IsolationLevel = IsolationLevel.ReadCommitted }))
            {
                try
                {
                    type.GetMethod(methodName).Invoke(target, parameters);
                }
                catch (TargetInvocationException ex)
                {
                    ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                }
                scope.Complete();
            }
        }
    }
}
