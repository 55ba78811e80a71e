using System.Runtime.Serialization;

namespace MinoTia.EVS.CTSEdit
{
    /// <summary>
    /// Business error codes. A database function raises a business error with class 12 and one of
    /// these values as its state, and the services cast the state back to this type.
    /// </summary>
    [DataContract]
    public enum ExceptionType
    {
        [EnumMember] MAPENTRY_ENTRY_NULL = 10,
        [EnumMember] CODING_ENTRY_NULL = 11,
        [EnumMember] IM_ValueSetIDMismatch = 12,
        [EnumMember] IM_ChangesNotCommitted = 13,
        [EnumMember] IM_VocabularyDomain_AlreadyExists = 14,
        [EnumMember] MinoTiaException0003 = 15,
        [EnumMember] IM_CodeReferenceMismatch = 16,
        [EnumMember] MinoTiaException0004 = 17
    }

    [DataContract]
    public class CustomException
    {
        public CustomException(ExceptionType type) { Type = type; }
        public CustomException(ExceptionType type, string message) { Type = type; Message = message; }

        [DataMember] public ExceptionType Type { get; set; }
        [DataMember] public string Message { get; set; }
    }

    [DataContract]
    public class UnexpectedError
    {
        public UnexpectedError() { }
        public UnexpectedError(string message) { Message = message; }

        [DataMember] public string Message { get; set; }
    }

    [DataContract]
    public class NullMethodeParameterOrNoValueStored
    {
        public NullMethodeParameterOrNoValueStored(string parameterName) { ParameterName = parameterName; }

        [DataMember] public string ParameterName { get; set; }
    }

    [DataContract]
    public class UnexpectedNumberOfAttributes { }

    [DataContract]
    public class UnexpectedNumberOfParametersSupplied { }

    [DataContract]
    public class UnexpectedCorrespondenceBetweenValue { }

    /// <summary>Identifies an association of a code system.</summary>
    [DataContract]
    public class Association
    {
        [DataMember] public string RelationShipCode { get; set; }
        [DataMember] public string CodeSystemID { get; set; }
    }
}
