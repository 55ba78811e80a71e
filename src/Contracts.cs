/*
 * WCF service contracts for editing terminology data, split into five interfaces: code maps and
 * their entries; associations, concepts and code systems; value sets with their code and value-set
 * references; vocabulary domains; and links from domains to value sets. Many operations take a
 * batch as several lists side by side, where position i of each list belongs to the same item, and
 * nested lists carry several values per item. Every operation returns void and declares its typed
 * faults: CustomException carries a business ExceptionType, and the others carry a message, a
 * parameter name or nothing.
 */
using System.Collections.Generic;
using System.ServiceModel;
using MinoTia.EVS.CTSMAPI;
using MinoTia.EVS.CTSVAPI;

namespace MinoTia.EVS.CTSEdit
{
    /// <summary>Maps and map entries (CTSEditCodeMapping).</summary>
    [ServiceContract]
    public interface ICTSMapping
    {
        /// <summary>
        /// A void operation without IsOneWay is still request-reply, so the client waits for the
        /// call to finish and can receive the faults declared on it.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(UnexpectedError))]
        [FaultContract(typeof(NullMethodeParameterOrNoValueStored))]
        [FaultContract(typeof(CustomException))]
        void InsertMap(MapInfo map);

        /// <summary>
        /// oldMapName selects the map and mapName is its name afterwards; the code system ids have
        /// no parameter here, so only the name, the two versions and the description are supplied.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(UnexpectedError))]
        [FaultContract(typeof(NullMethodeParameterOrNoValueStored))]
        [FaultContract(typeof(CustomException))]
        void UpdateMap(string oldMapName, string mapName, string sourceCsVersion, string targetCSVersion, string Description);

        [OperationContract]
        [FaultContract(typeof(UnexpectedError))]
        [FaultContract(typeof(NullMethodeParameterOrNoValueStored))]
        [FaultContract(typeof(CustomException))]
        void DeleteMap(string mapName, bool cascade);

        /// <summary>
        /// The entry operations name only UnexpectedError and CustomException; a client gets a
        /// typed FaultException&lt;T&gt; only for a T listed on that operation, so none of these
        /// three yields a typed NullMethodeParameterOrNoValueStored.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(UnexpectedError))]
        [FaultContract(typeof(CustomException))]
        void InsertMapEntry(ListOfMapEntry mapEntryList);

        /// <summary>
        /// The key's three fields select the entry and newQuality replaces its Quality; the
        /// signature takes no new key values.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(UnexpectedError))]
        [FaultContract(typeof(CustomException))]
        void UpdateMapEntry(MapEntryKey entryKey, string newQuality);

        /// <summary>
        /// Takes keys only, in the ListOfmapEntryKey collection contract, so entries from one or
        /// more maps can go in one call.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(UnexpectedError))]
        [FaultContract(typeof(CustomException))]
        void DeleteMapEntry(ListOfmapEntryKey entryKey);
    }

    /// <summary>Associations, concepts and code systems (CTSEditVocabulary).</summary>
    [ServiceContract]
    public interface ICTSEditVocabulary
    {
        /// <summary>
        /// Each element pairs an Association key with its symmetry flag, its transitivity flag and
        /// its reverse relationship code.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(NullMethodeParameterOrNoValueStored))]
        [FaultContract(typeof(UnexpectedNumberOfParametersSupplied))]
        [FaultContract(typeof(CustomException))]
        [FaultContract(typeof(UnexpectedError))]
        void InsertAssociation(List<AssociationFullDescription> associationDescriptionList);

        /// <summary>
        /// Takes the same full descriptions as InsertAssociation.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(NullMethodeParameterOrNoValueStored))]
        [FaultContract(typeof(UnexpectedNumberOfParametersSupplied))]
        [FaultContract(typeof(CustomException))]
        [FaultContract(typeof(UnexpectedError))]
        void UpdateAssociation(List<AssociationFullDescription> associationList);

        /// <summary>
        /// Deletion takes bare Association keys (relationship code and code system id) rather than
        /// full descriptions.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(NullMethodeParameterOrNoValueStored))]
        [FaultContract(typeof(UnexpectedNumberOfParametersSupplied))]
        [FaultContract(typeof(CustomException))]
        [FaultContract(typeof(UnexpectedError))]
        void DeleteAssociation(List<Association> associationsList);

        /// <summary>
        /// isNew is a list of flags beside concept, one per description. Only this operation and
        /// InsertConceptWithExpand declare UnexpectedCorrespondenceBetweenValue.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(NullMethodeParameterOrNoValueStored))]
        [FaultContract(typeof(UnexpectedNumberOfAttributes))]
        [FaultContract(typeof(UnexpectedNumberOfParametersSupplied))]
        [FaultContract(typeof(UnexpectedCorrespondenceBetweenValue))]
        [FaultContract(typeof(CustomException))]
        [FaultContract(typeof(UnexpectedError))]
        void InsertConceptOrAttribute(List<CompleteCodedConceptDescription> concept, List<bool> isNew);

        /// <summary>
        /// Takes the same parameters and declares the same faults as InsertConceptOrAttribute.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(NullMethodeParameterOrNoValueStored))]
        [FaultContract(typeof(UnexpectedNumberOfAttributes))]
        [FaultContract(typeof(UnexpectedNumberOfParametersSupplied))]
        [FaultContract(typeof(UnexpectedCorrespondenceBetweenValue))]
        [FaultContract(typeof(CustomException))]
        [FaultContract(typeof(UnexpectedError))]
        void InsertConceptWithExpand(List<CompleteCodedConceptDescription> concept, List<bool> isNew);

        /// <summary>
        /// Pairs each ConceptId with the status code at the same position in conceptStatus_code.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(NullMethodeParameterOrNoValueStored))]
        [FaultContract(typeof(UnexpectedNumberOfAttributes))]
        [FaultContract(typeof(CustomException))]
        [FaultContract(typeof(UnexpectedError))]
        void UpdateConcept(List<ConceptId> concept_id, List<string> conceptStatus_code);

        /// <summary>
        /// The outer lists run by concept, and each inner list holds that concept's designations:
        /// the old ones in designationsOld, the new ones in designationsNew.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(NullMethodeParameterOrNoValueStored))]
        [FaultContract(typeof(UnexpectedNumberOfAttributes))]
        [FaultContract(typeof(UnexpectedNumberOfParametersSupplied))]
        [FaultContract(typeof(CustomException))]
        [FaultContract(typeof(UnexpectedError))]
        void UpdateConceptDesignation(List<ConceptId> concept_id, List<List<ConceptDesignation>> designationsOld, List<List<ConceptDesignation>> designationsNew);

        /// <summary>
        /// Unlike the operations around it, this one declares neither CustomException nor
        /// UnexpectedError, so only the three listed faults reach clients as typed faults.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(NullMethodeParameterOrNoValueStored))]
        [FaultContract(typeof(UnexpectedNumberOfAttributes))]
        [FaultContract(typeof(UnexpectedNumberOfParametersSupplied))]
        void UpdateConceptProperty(List<ConceptId> concept_id, List<List<ConceptProperty>> propertiesOld, List<List<ConceptProperty>> propertiesNew);

        /// <summary>
        /// Deletes by id list; DeleteConceptWithExpand takes the same list and declares the same
        /// faults.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(NullMethodeParameterOrNoValueStored))]
        [FaultContract(typeof(CustomException))]
        [FaultContract(typeof(UnexpectedError))]
        void DeleteConcept(List<ConceptId> concept_id);

        [OperationContract]
        [FaultContract(typeof(NullMethodeParameterOrNoValueStored))]
        [FaultContract(typeof(CustomException))]
        [FaultContract(typeof(UnexpectedError))]
        void DeleteConceptWithExpand(List<ConceptId> concept_id);

        /// <summary>
        /// properties[i] holds the ConceptProperty values for concept_id[i].
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(NullMethodeParameterOrNoValueStored))]
        [FaultContract(typeof(UnexpectedNumberOfAttributes))]
        [FaultContract(typeof(CustomException))]
        [FaultContract(typeof(UnexpectedError))]
        void DeleteConceptProperty(List<ConceptId> concept_id, List<List<ConceptProperty>> properties);

        [OperationContract]
        [FaultContract(typeof(NullMethodeParameterOrNoValueStored))]
        [FaultContract(typeof(UnexpectedNumberOfAttributes))]
        [FaultContract(typeof(CustomException))]
        [FaultContract(typeof(UnexpectedError))]
        void DeleteConceptDesignation(List<ConceptId> concept_id, List<List<ConceptDesignation>> designations);

        /// <summary>
        /// relationships[i] lists ConceptRelationship values for concept_id[i], and each
        /// relationship also carries its own source and target ids.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(NullMethodeParameterOrNoValueStored))]
        [FaultContract(typeof(UnexpectedNumberOfAttributes))]
        [FaultContract(typeof(CustomException))]
        [FaultContract(typeof(UnexpectedError))]
        void DeleteConceptAssociation(List<ConceptId> concept_id, List<List<ConceptRelationship>> relationships);

        /// <summary>
        /// Uses the old and new nested-list shape of UpdateConceptDesignation, here for
        /// relationships.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(NullMethodeParameterOrNoValueStored))]
        [FaultContract(typeof(UnexpectedNumberOfAttributes))]
        [FaultContract(typeof(CustomException))]
        [FaultContract(typeof(UnexpectedError))]
        void UpdateConceptAssociation(List<ConceptId> concept_id, List<List<ConceptRelationship>> relationshipsOld, List<List<ConceptRelationship>> relationshipsNew);

        /// <summary>
        /// isNew is a list of flags beside codeSystem, one per CodeSystemInfo.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(NullMethodeParameterOrNoValueStored))]
        [FaultContract(typeof(CustomException))]
        [FaultContract(typeof(UnexpectedError))]
        void InsertCodeSystemOrAttribute(List<CodeSystemInfo> codeSystem, List<bool> isNew);

        /// <summary>
        /// Three lists side by side: the id and versions, a description and a full name for each
        /// code system.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(NullMethodeParameterOrNoValueStored))]
        [FaultContract(typeof(UnexpectedNumberOfAttributes))]
        [FaultContract(typeof(CustomException))]
        [FaultContract(typeof(UnexpectedError))]
        void UpdateCodeSystem(List<CodeSystemIdAndVersions> codeSystem, List<string> codeSystemDescription, List<string> fullName);

        /// <summary>
        /// Two levels of nesting: for each code system id, a list of attribute kinds together with
        /// matching lists of old and new string values.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(NullMethodeParameterOrNoValueStored))]
        [FaultContract(typeof(UnexpectedNumberOfAttributes))]
        [FaultContract(typeof(CustomException))]
        [FaultContract(typeof(UnexpectedError))]
        void UpdateCodeSystemAttribute(List<string> codeSystemID, List<List<CodeSystemAttribute>> attribute, List<List<string>> attributeOldValue, List<List<string>> attributeNewValue);

        [OperationContract]
        [FaultContract(typeof(NullMethodeParameterOrNoValueStored))]
        [FaultContract(typeof(CustomException))]
        [FaultContract(typeof(UnexpectedError))]
        void DeleteCodeSystem(List<string> codeSystemID);

        /// <summary>
        /// Same shape as UpdateCodeSystemAttribute, without the new values.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(NullMethodeParameterOrNoValueStored))]
        [FaultContract(typeof(UnexpectedNumberOfAttributes))]
        [FaultContract(typeof(CustomException))]
        [FaultContract(typeof(UnexpectedError))]
        void DeleteCodeSystemAttribute(List<string> codeSystemID, List<List<CodeSystemAttribute>> attribute, List<List<string>> attributeValue);
    }

    /// <summary>Value sets, their code references and value-set references (CTSMessageEdit).</summary>
    [ServiceContract]
    public interface IEditValueSet
    {
        /// <summary>
        /// Five lists side by side, one entry per value set: its descriptor, the id of its base
        /// code system, an all-codes flag, a defining expression and a description.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(NullMethodeParameterOrNoValueStored))]
        [FaultContract(typeof(UnexpectedNumberOfAttributes))]
        [FaultContract(typeof(CustomException))]
        [FaultContract(typeof(UnexpectedError))]
        void InsertValueSet(List<ValueSetDescriptor> valueSet, List<string> basedOnCodeSystem_ID, List<bool> allCodes, List<string> definingExpression, List<string> description);

        [OperationContract]
        [FaultContract(typeof(NullMethodeParameterOrNoValueStored))]
        [FaultContract(typeof(UnexpectedNumberOfAttributes))]
        [FaultContract(typeof(CustomException))]
        [FaultContract(typeof(UnexpectedError))]
        void UpdateValueSet(List<ValueSetDescriptor> valueSet, List<string> definingExpression, List<string> description);

        /// <summary>
        /// Declares no NullMethodeParameterOrNoValueStored fault, unlike every other IEditValueSet
        /// operation.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomException))]
        [FaultContract(typeof(UnexpectedError))]
        void DeleteValueSet(List<ValueSetDescriptor> valueSetID);

        /// <summary>
        /// Takes a single value set id as a plain string, not a ValueSetDescriptor.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(NullMethodeParameterOrNoValueStored))]
        [FaultContract(typeof(CustomException))]
        [FaultContract(typeof(UnexpectedError))]
        void ReExpandValueSet(string valueSetId);

        /// <summary>
        /// Edits the code references of one value set; isHeadCode holds one flag beside each
        /// ValueSetCodeReference.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(NullMethodeParameterOrNoValueStored))]
        [FaultContract(typeof(CustomException))]
        [FaultContract(typeof(UnexpectedError))]
        void InsertValueSet_CodeReferece(ValueSetDescriptor valueSet, List<ValueSetCodeReference> codes, List<bool> isHeadCode);

        [OperationContract]
        [FaultContract(typeof(NullMethodeParameterOrNoValueStored))]
        [FaultContract(typeof(CustomException))]
        [FaultContract(typeof(UnexpectedError))]
        void UpdateValueSet_CodeReference(ValueSetDescriptor valueSet, List<ValueSetCodeReference> codes, List<bool> isHeadCode);

        /// <summary>
        /// Removes references by code string alone, without the flags that insert and update carry.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(NullMethodeParameterOrNoValueStored))]
        [FaultContract(typeof(CustomException))]
        [FaultContract(typeof(UnexpectedError))]
        void DeleteValueSet_CodeReference(ValueSetDescriptor valueSet, List<string> codes);

        /// <summary>
        /// Value-set references use ValueSetConstructor, which pairs a nested descriptor with an
        /// IncludeHeadCode flag.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(NullMethodeParameterOrNoValueStored))]
        [FaultContract(typeof(CustomException))]
        [FaultContract(typeof(UnexpectedError))]
        void InsertValueSet_ValueSetReferece(ValueSetDescriptor valueSet, List<ValueSetConstructor> valueSetReference);

        [OperationContract]
        [FaultContract(typeof(NullMethodeParameterOrNoValueStored))]
        [FaultContract(typeof(CustomException))]
        [FaultContract(typeof(UnexpectedError))]
        void UpdateValueSet_ValueSetReference(ValueSetDescriptor valueSet, List<ValueSetConstructor> valueSetReference);

        /// <summary>
        /// Delete takes full constructors, not just descriptors, while DeleteValueSet_CodeReference
        /// takes only code strings.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(NullMethodeParameterOrNoValueStored))]
        [FaultContract(typeof(CustomException))]
        [FaultContract(typeof(UnexpectedError))]
        void DeleteValueSet_ValueSetReference(ValueSetDescriptor valueSet, List<ValueSetConstructor> valueSetReference);
    }

    /// <summary>Vocabulary domains (CTSMessageEdit).</summary>
    [ServiceContract]
    public interface IEditVocabularyDomain
    {
        /// <summary>
        /// Lists side by side of domain name, description and restricting domain.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(NullMethodeParameterOrNoValueStored))]
        [FaultContract(typeof(UnexpectedNumberOfAttributes))]
        [FaultContract(typeof(CustomException))]
        [FaultContract(typeof(UnexpectedError))]
        void Insert(List<string> vocabularyDomain, List<string> description, List<string> restrictsDomain);

        /// <summary>
        /// Udate declares no NullMethodeParameterOrNoValueStored fault, unlike Insert.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(UnexpectedNumberOfAttributes))]
        [FaultContract(typeof(CustomException))]
        [FaultContract(typeof(UnexpectedError))]
        void Udate(List<string> vocabularyDomain, List<string> description, List<string> restrictsDomain);

        /// <summary>
        /// Deletes by domain name only.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomException))]
        [FaultContract(typeof(UnexpectedError))]
        void Delete(List<string> vocabularyDomain);
    }

    /// <summary>Links between vocabulary domains and value sets (CTSMessageEdit).</summary>
    [ServiceContract]
    public interface IMessageEdit
    {
        [OperationContract]
        [FaultContract(typeof(NullMethodeParameterOrNoValueStored))]
        [FaultContract(typeof(CustomException))]
        [FaultContract(typeof(UnexpectedError))]
        void InsertVocabularyDomain_ValueSet(List<ValueSetDescriptor> valueSet, List<string> vocabularyDomain, List<string> context);

        /// <summary>
        /// valueSetOld and contextOld describe the existing link, while valueSet, vocabularyDomain
        /// and context give its new values.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(NullMethodeParameterOrNoValueStored))]
        [FaultContract(typeof(CustomException))]
        [FaultContract(typeof(UnexpectedError))]
        void UpdateVocabularyDomain_ValueSet(List<ValueSetDescriptor> valueSet, List<string> vocabularyDomain, List<string> context, List<ValueSetDescriptor> valueSetOld, List<string> contextOld);

        /// <summary>
        /// Takes the same three lists as the insert operation.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomException))]
        [FaultContract(typeof(UnexpectedError))]
        void DeleteVocabularyDomain_ValueSet(List<ValueSetDescriptor> valueSet, List<string> vocabularyDomain, List<string> context);
    }
}
