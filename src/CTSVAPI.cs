/*
 * Data contracts for the map, association, concept and code-system payloads of the edit services.
 * A map is described by MapInfo, and an entry by a MapEntryKey (map name, source code, target
 * code) plus a quality. A concept joins a ConceptId with its properties, designations and
 * relationships in both directions, and a code system carries its id, versions and lists of
 * supported values. The two list subclasses give named collection contracts for batch map-entry
 * calls, and CodeSystemAttribute names the attribute kinds that the attribute edit operations
 * take.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MinoTia.EVS.CTSVAPI
{
    [DataContract]
    public class MapInfo
    {
        [DataMember] public string MapName { get; set; }
        /// <summary>
        /// DataMember without a Name uses the property name on the wire, so renaming any property
        /// here changes the message format that clients see.
        /// </summary>
        [DataMember] public string SourceCodeSytemID { get; set; }
        [DataMember] public string TargetCodeSystemID { get; set; }
        [DataMember] public string SourceCodeSystemVersion { get; set; }
        [DataMember] public string TargetCodeSystemVersion { get; set; }
        [DataMember] public string Description { get; set; }
    }

    [DataContract]
    public class MapEntryKey
    {
        [DataMember] public string MapName { get; set; }
        [DataMember] public string SourceConceptCode { get; set; }
        [DataMember] public string TargetConceptCode { get; set; }
    }

    [DataContract]
    public class MapEntry
    {
        /// <summary>
        /// The key's three strings identify the entry; UpdateMapEntry can change only Quality, and
        /// DeleteMapEntry needs just the keys.
        /// </summary>
        [DataMember] public MapEntryKey Key { get; set; }
        [DataMember] public string Quality { get; set; }
    }

    /// <summary>
    /// CollectionDataContract serializes the subclass as a plain list of its items; it is the batch
    /// parameter of InsertMapEntry.
    /// </summary>
    [CollectionDataContract]
    public class ListOfMapEntry : List<MapEntry> { }

    [CollectionDataContract]
    public class ListOfmapEntryKey : List<MapEntryKey> { }

    [DataContract]
    public class AssociationAttributes
    {
        [DataMember] public bool IsSymetric { get; set; }
        [DataMember] public bool IsTransitive { get; set; }
        [DataMember] public string ReverseRelationShipCode { get; set; }
    }

    [DataContract]
    public class AssociationFullDescription
    {
        /// <summary>
        /// Pairs the Association key from the CTSEdit namespace with its attributes for insert and
        /// update, while DeleteAssociation takes the bare key.
        /// </summary>
        [DataMember] public CTSEdit.Association association { get; set; }
        [DataMember] public AssociationAttributes attributes { get; set; }
    }

    [DataContract]
    public class ConceptId
    {
        [DataMember] public string CodeSystem_id { get; set; }
        [DataMember] public string Concept_code { get; set; }
    }

    [DataContract]
    public class ConceptProperty
    {
        [DataMember] public string Property_code { get; set; }
        [DataMember] public string PropertyValue { get; set; }
        [DataMember] public string Language_code { get; set; }
        [DataMember] public string MimeType_code { get; set; }
    }

    [DataContract]
    public class ConceptDesignation
    {
        [DataMember] public string Designation { get; set; }
        [DataMember] public string Language_code { get; set; }
        [DataMember] public bool PreferredForLanguage { get; set; }
    }

    [DataContract]
    public class ConceptRelationship
    {
        [DataMember] public string Relationship_code { get; set; }
        [DataMember] public ConceptId SourceConcept_id { get; set; }
        [DataMember] public ConceptId TargetConcept_id { get; set; }
        /// <summary>
        /// DataContractSerializer runs no constructors, so a list left out of a message arrives as
        /// null, not as an empty list.
        /// </summary>
        [DataMember] public List<string> RelationQualifiers { get; set; }
    }

    [DataContract]
    public class CompleteCodedConceptDescription
    {
        [DataMember] public ConceptId Concept_id { get; set; }
        [DataMember] public string ConceptStatus_code { get; set; }
        [DataMember] public List<ConceptProperty> HasProperties { get; set; }
        [DataMember] public List<ConceptDesignation> DesignatedBy { get; set; }
        /// <summary>
        /// SourceFor and TargetOf use the same relationship type, and each relationship holds both
        /// the source ConceptId and the target ConceptId.
        /// </summary>
        [DataMember] public List<ConceptRelationship> SourceFor { get; set; }
        [DataMember] public List<ConceptRelationship> TargetOf { get; set; }
    }

    [DataContract]
    public class CodeSystemIdAndVersions
    {
        [DataMember] public string CodeSystem_id { get; set; }
        [DataMember] public string CodeSystem_name { get; set; }
        [DataMember] public string Copyright { get; set; }
        [DataMember] public List<string> CodeSystem_versions { get; set; }
    }

    [DataContract]
    public class CodeSystemInfo
    {
        [DataMember] public CodeSystemIdAndVersions CodeSystem { get; set; }
        [DataMember] public string FullName { get; set; }
        [DataMember] public List<string> SupportedLanguages { get; set; }
        [DataMember] public List<string> SupportedMimeTypes { get; set; }
        [DataMember] public List<string> SupportedProperties { get; set; }
        [DataMember] public List<string> SupportedRelationQualifiers { get; set; }
        [DataMember] public List<string> SupportedRelations { get; set; }
    }

    /// <summary>
    /// Callers pass these per code system, inside nested lists, to UpdateCodeSystemAttribute and
    /// DeleteCodeSystemAttribute.
    /// </summary>
    [DataContract]
    public enum CodeSystemAttribute
    {
        [EnumMember] SupportedLanguage,
        [EnumMember] SupportedMimetype,
        [EnumMember] SupportedProperty,
        [EnumMember] AssociationQualifiers,
        [EnumMember] SupportedAssociation
    }
}
