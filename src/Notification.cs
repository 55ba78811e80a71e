using System;
using MinoTia.EVS.CTSEventing;

namespace MinoTia.EVS.CTSEventing
{
    public enum OperationType
    {
        create,
        update,
        delete
    }
}

namespace MinoTia.EVS.CTSEdit.NotificationManager
{
    /// <summary>Tells subscribers (the host) of each change to a value set or a code system.</summary>
    public static class Notification
    {
        /// <summary>Raised with the kind ("ValueSet" or "CodeSystem"), its id, the time and the operation.</summary>
        public static event Action<string, string, DateTime, OperationType> Changed;

        public static void NotifyValueSet(string valueSetId, DateTime time, OperationType operation)
        {
            Changed?.Invoke("ValueSet", valueSetId, time, operation);
        }

        public static void NotifyCodeSystem(string codeSystemId, DateTime time, OperationType operation)
        {
            Changed?.Invoke("CodeSystem", codeSystemId, time, operation);
        }
    }
}
