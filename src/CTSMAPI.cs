/*
 * Data contracts that wrap single values (a string identifier, a text string, a boolean) and build
 * value-set descriptors, code references and value-set constructors from them, so the edit service
 * operations can take them as parameters.
 */
using System.Runtime.Serialization;

namespace MinoTia.EVS.CTSMAPI
{
    /// <summary>An identifier value.</summary>
    [DataContract]
    public class Identifier
    {
        [DataMember] public string V { get; set; }
    }

    /// <summary>A text value.</summary>
    [DataContract]
    public class Text
    {
        [DataMember] public string text { get; set; }
    }

    /// <summary>A boolean value.</summary>
    [DataContract]
    public class Flag
    {
        [DataMember] public bool value { get; set; }
    }

    [DataContract]
    public class ValueSetDescriptor
    {
        [DataMember] public Identifier ValueSet_id { get; set; }
        [DataMember] public Text ValueSet_name { get; set; }
    }

    [DataContract]
    public class ValueSetCodeReference
    {
        [DataMember] public Text Referenced_code { get; set; }
        [DataMember] public Text Relationship_code { get; set; }
        /// <summary>
        /// Each flag is a wrapped object, so a sender can leave it null, which is distinct from
        /// false.
        /// </summary>
        [DataMember] public Flag IncludeReferencedCode { get; set; }
        [DataMember] public Flag LeafOnly { get; set; }
    }

    [DataContract]
    public class ValueSetConstructor
    {
        [DataMember] public ValueSetDescriptor IncludedValueSet { get; set; }
        [DataMember] public Flag IncludeHeadCode { get; set; }
    }
}
