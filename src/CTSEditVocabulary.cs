using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using logger = MinoTia.Tracing.IWTrace;
using System.Threading;
namespace MinoTia.EVS.CTSService
{
    using System.Data;
    using System.Reflection;
    using System.ServiceModel;
    using System.Diagnostics;
    using MinoTia.EVS.CTSEdit.DTO;
    using MinoTia.EVS.CTSEdit.Utils;
    using MinoTia.EVS.CTSEdit;
    using MinoTia.EVS.CTSVAPI;
    using MinoTia.EVS.CTSEventing;
    using MinoTia.EVS.DAL;
    using MinoTia.EVS.CTSEdit.NotificationManager;
    using Association = MinoTia.EVS.CTSEdit.DTO.Association;
    using ConceptProperty = MinoTia.EVS.CTSEdit.DTO.ConceptProperty;

    /// <summary>
    /// One service instance is created per client session, and ConcurrencyMode.Multiple lets calls
    /// on that instance run at the same time. The class keeps no instance fields, so only the
    /// static locks are shared: between threads of one session and across all sessions in the
    /// process. IncludeExceptionDetailInFaults sends exception details to clients as well as the
    /// typed faults thrown below.
    /// </summary>
    [ServiceBehavior(IgnoreExtensionDataObject = true, InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    public class CTSEditVocabulary : ICTSEditVocabulary
    {
        /// <summary>
        /// A lock shared by every instance and session in the process.
        /// InsertConceptWithExpandMethod holds it around its VOC_NESTED_VALUE_SET write, so two
        /// such writes from this process never overlap. It is public, so code outside this class
        /// can take the same lock.
        /// </summary>
        public static readonly object _syncLock = new object();

        #region For trace
        /// <summary>
        /// Header written before each traced exception: the local time as day-month-year and
        /// 24-hour time, framed by asterisks. END_LINE closes the block, so one exception's lines
        /// can be found between the two markers in the trace output.
        /// </summary>
        const string START_LINE = "**************************** {0:dd-MM-yyyy HH:mm:ss} ***************************";
        const string END_LINE = "----------------------------------------------------------------------------";
        /// <summary>
        /// Guards the block of Trace.WriteLine calls in TraceException. Concurrent sessions each
        /// write their whole exception block in turn, so lines from two failures don't interleave.
        /// </summary>
        static object _treadSync = new Object();

        #endregion



        #region ICTSEditAssociation Members

        /// <summary>
        /// Stores new associations. Each item becomes one ASSOCIATION row in the Added state, and
        /// all rows go to the database in a single UpdateData call. Unlike the concept and
        /// code-system methods, it sends no notification afterwards. A null or empty list is
        /// rejected with NullMethodeParameterOrNoValueStored before any row is built.
        /// </summary>
        public void InsertAssociation(List<AssociationFullDescription> associationDescriptionList)
        {
            #region for trace
            // The same trace pattern opens every method here: the start time is taken in UTC,
            // Entry is logged only when entry tracing is on, and the finally block logs Exit with
            // the end and start times. The exit is therefore recorded even when the method throws
            // a fault.
            DateTime startTime = DateTime.UtcNow;
            if (logger.IsEntryEnabled)
            {
                logger.Entry(MethodInfo.GetCurrentMethod(), startTime);               
            }
            #endregion

            try
            {
                if (associationDescriptionList == null || associationDescriptionList.Count == 0)
                    throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("associationDescriptionList"));


                // All rows collect in one DataSet, and nothing is written until the loop ends. An
                // invalid item anywhere in the list therefore throws before any row reaches the
                // database: a list of five with a bad fourth item writes none of the five.
                Association dataSetAssociation = new Association();

                foreach (AssociationFullDescription associationDescription in associationDescriptionList)
                {
                    // Each item must carry a relationship code and a code system id. The
                    // attributes object is read without a check, so callers must always supply it.
                    if (associationDescription.association.RelationShipCode == null || associationDescription.association.CodeSystemID == null)
                        throw new FaultException<UnexpectedNumberOfParametersSupplied>(new UnexpectedNumberOfParametersSupplied());

                    Association.ASSOCIATIONRow association = dataSetAssociation.ASSOCIATION.NewASSOCIATIONRow();
                    association.ASSOCIATION = associationDescription.association.RelationShipCode;
                    association.CODING_SCHEME_ID = associationDescription.association.CodeSystemID;
                    // The forward name is stored as the relationship code itself, and only the
                    // reverse name comes from the attributes. Inserting relationship code "R"
                    // therefore gives ASSOCIATION = FORWARD_NAME = "R".
                    association.FORWARD_NAME = associationDescription.association.RelationShipCode;
                    association.IS_SYMMETRIC = associationDescription.attributes.IsSymetric;
                    association.IS_TRANSITIVE = associationDescription.attributes.IsTransitive;
                    association.REVERSE_NAME = associationDescription.attributes.ReverseRelationShipCode;
                    // The row stays in the Added state; UpdateAssociation builds the same row but
                    // changes its state.
                    dataSetAssociation.ASSOCIATION.AddASSOCIATIONRow(association);
                }

                try
                {
                    CodingSystemsDAL.UpdateData(dataSetAssociation);
                }
                catch (SqlException sqlEx)
                {
                    // A SqlException State above 9 is cast straight to ExceptionType, so State 14
                    // becomes CustomException((ExceptionType)14). States 0 to 9 end up as
                    // UnexpectedError. The ExceptionType values must stay in step with the State
                    // numbers the database raises.
                    if (sqlEx.State > 9)
                        throw new FaultException<CustomException>(new CustomException((ExceptionType)sqlEx.State));
                    throw new FaultException<UnexpectedError>(new UnexpectedError());
                }
                catch
                {
                    // This clause only sees exceptions thrown by UpdateData itself, not the faults
                    // thrown from the SqlException clause beside it. Any other error is replaced
                    // by UnexpectedError, and the original exception is not passed on.
                    throw new FaultException<UnexpectedError>(new UnexpectedError());
                }
            }
            finally
            {
                if ( logger.IsExitEnabled)
                {

                    logger.Exit( MethodInfo.GetCurrentMethod(),  DateTime.UtcNow, startTime );
                }
            }
        }

        /// <summary>
        /// Updates existing associations. It builds exactly the rows InsertAssociation builds, then
        /// moves each one to the Modified state so the write treats it as an update. The list rules
        /// and SQL error mapping match the insert.
        /// </summary>
        public void UpdateAssociation(List<AssociationFullDescription> associationList)
        {
            #region for trace
            DateTime startTime = DateTime.UtcNow;
            if (logger.IsEntryEnabled)
            {
                logger.Entry(MethodInfo.GetCurrentMethod(), startTime);
            }
            #endregion

            try
            {
                if (associationList == null || associationList.Count == 0)
                    throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("associationList"));

                Association dataSetAssociation = new Association();

                foreach (AssociationFullDescription associationDescription in associationList)
                {
                    if (associationDescription.association.RelationShipCode == null || associationDescription.association.CodeSystemID == null)
                        throw new FaultException<UnexpectedNumberOfParametersSupplied>(new UnexpectedNumberOfParametersSupplied());

                    Association.ASSOCIATIONRow association = dataSetAssociation.ASSOCIATION.NewASSOCIATIONRow();
                    association.ASSOCIATION = associationDescription.association.RelationShipCode;
                    association.CODING_SCHEME_ID = associationDescription.association.CodeSystemID;
                    association.FORWARD_NAME = associationDescription.association.RelationShipCode;
                    association.IS_SYMMETRIC = associationDescription.attributes.IsSymetric;
                    association.IS_TRANSITIVE = associationDescription.attributes.IsTransitive;
                    association.REVERSE_NAME = associationDescription.attributes.ReverseRelationShipCode;
                    dataSetAssociation.ASSOCIATION.AddASSOCIATIONRow(association);
                    
                    //This lines make the difference to Insert operation: mark every row for modifying in the db
                    association.AcceptChanges();
                    // AcceptChanges has made the row Unchanged, and assigning a column, even to
                    // its own value, moves it to Modified. Without this self-assignment the row
                    // would carry no pending change, and the write would have nothing to update.
                    association.CODING_SCHEME_ID = association.CODING_SCHEME_ID;
                }

                try
                {
                    CodingSystemsDAL.UpdateData(dataSetAssociation);
                }
                catch (SqlException sqlEx)
                {
                    if (sqlEx.State > 9)
                        throw new FaultException<CustomException>(new CustomException((ExceptionType)sqlEx.State));
                    throw new FaultException<UnexpectedError>(new UnexpectedError());
                }
                catch
                {
                    throw new FaultException<UnexpectedError>(new UnexpectedError());
                }
            }
            finally
            {
                if (logger.IsExitEnabled)
                {

                    logger.Exit(MethodInfo.GetCurrentMethod(), DateTime.UtcNow, startTime);
                }
            }
        }
        /// <summary>
        /// Deletes associations that are identified only by relationship code and code system id.
        /// No other columns are filled, so these two values are all the delete has to match on.
        /// </summary>
        public void DeleteAssociation(List<CTSEdit.Association> associationsList)
        {
            #region for trace
            DateTime startTime = DateTime.UtcNow;
            if (logger.IsEntryEnabled)
            {
                logger.Entry(MethodInfo.GetCurrentMethod(), startTime);                
            }
            #endregion

            try
            {

                if (associationsList == null || associationsList.Count == 0)
                    throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("associationList"));

                Association dataSetAssociation = new Association();


                foreach (CTSEdit.Association association in associationsList)
                {
                    if (association.RelationShipCode == null || association.CodeSystemID == null)
                        throw new FaultException<UnexpectedNumberOfParametersSupplied>(new UnexpectedNumberOfParametersSupplied());

                    Association.ASSOCIATIONRow associationRow = dataSetAssociation.ASSOCIATION.NewASSOCIATIONRow();
                    associationRow.ASSOCIATION = association.RelationShipCode;
                    associationRow.CODING_SCHEME_ID = association.CodeSystemID;
                    dataSetAssociation.ASSOCIATION.AddASSOCIATIONRow(associationRow);
                    // The row is first accepted (Added becomes Unchanged) and then deleted, which
                    // leaves it in the Deleted state. Calling Delete on a row still in the Added
                    // state would simply remove it from the table, and nothing would reach the
                    // database.
                    associationRow.AcceptChanges();
                    associationRow.Delete();
                }

                try
                {
                    CodingSystemsDAL.UpdateData(dataSetAssociation);
                }
                catch (SqlException sqlEx)
                {
                    if (sqlEx.State > 9)
                        throw new FaultException<CustomException>(new CustomException((ExceptionType)sqlEx.State));
                    throw new FaultException<UnexpectedError>(new UnexpectedError());
                }
                catch
                {
                    throw new FaultException<UnexpectedError>(new UnexpectedError());
                }
            }
            finally
            {
                if ( logger.IsExitEnabled)
                {

                    logger.Exit( MethodInfo.GetCurrentMethod(),  DateTime.UtcNow, startTime );
                }
            }

        }
        #endregion

        #region ICTSEditConcept Members
     

        /// <summary>
        /// Inserts new concepts and eventually properties and eventually associations
        /// </summary>
        /// <param name="concept">committed concept with all their attributes</param>
        /// <param name="isNew">list with true or false for each item in concept.
        /// true corresponds to the concept that will be inserted as new (when this concept contains attribute(s),
        /// they will be inserted in attribute table).
        /// false corresponds to the concept that will be inserted as new attribute(s), ie. in the table property or target/source
        /// </param>
        public void InsertConceptOrAttribute(List<CompleteCodedConceptDescription> concept, List<bool> isNew)
        {
            #region for trace
            DateTime startTime = DateTime.UtcNow;
            if (logger.IsEntryEnabled)
            {
                logger.Entry(MethodInfo.GetCurrentMethod(), startTime);               
            }
            #endregion

            try
            {
                // The real work runs in InsertConceptOrAttributeMethode, reached through
                // Worker.DoTransactionalWork with this instance, its type, the method name and the
                // two arguments. The target is named by a string rather than a delegate, so the
                // compiler won't catch a rename of that method or a change to its parameters.
                Worker.DoTransactionalWork(this, GetType(), "InsertConceptOrAttributeMethode", new object[] { concept, isNew });
            }
            finally
            {
                if (logger.IsExitEnabled)
                {

                    logger.Exit(MethodInfo.GetCurrentMethod(),  DateTime.UtcNow, startTime );
                }
            }
        }
        /// <summary>
        /// Inserts concepts and their attributes in two writes. The first writes concept rows (only
        /// for items flagged new), property and designation rows, and relation rows. The second
        /// writes relation qualifiers, keyed by MULTIATTRIBUTES_KEY values read from the relation
        /// rows after the first write. It then notifies each item's code system and, if value sets
        /// were found to depend on the concepts, queues their re-expansion.
        /// </summary>
        public void InsertConceptOrAttributeMethode(List<CompleteCodedConceptDescription> concept, List<bool> isNew)
        {
            #region for trace
            DateTime startTime = DateTime.UtcNow;
            if (logger.IsEntryEnabled)
            {
                logger.Entry(MethodInfo.GetCurrentMethod(), startTime);                
            }
            #endregion

            try
            {
                // Preconditions: concept is non-null and non-empty, isNew is non-null, and both
                // lists have the same length, so concept[i] pairs with isNew[i]. Three concepts
                // need exactly three flags; three concepts with two flags raise
                // UnexpectedNumberOfAttributes.
                if (concept == null)
                    throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("concept"));
                if (isNew == null)
                    throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("isNew"));
                if (concept.Count == 0)
                    throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("concept"));
                if (concept.Count != isNew.Count)
                    throw new FaultException<UnexpectedNumberOfAttributes>(new UnexpectedNumberOfAttributes());
                
                Concept dataSetConcept = new Concept();
                ConceptProperty dataSetConceptProperty = new ConceptProperty();
                Relation dataSetRelation = new Relation();
                List<string> valueSetsToBeModified = null;
                try
                {
                    // Value sets are looked up before anything is written, from the relations as
                    // the caller describes them. If the lookup throws, the list stays null and
                    // re-expansion is skipped, but the insert still goes ahead.
                    valueSetsToBeModified = GetValueSetsToBeModified(concept, isNew);
                }
                catch
                {
                }

                // i is declared outside the loop because the qualifier pass below reuses it.
                int i = 0;
                for (; i < concept.Count; i++)
                {
                    // An item with no id, or with an empty code system id or concept code, fails
                    // the whole call here, before anything is written.
                    if (IsConceptNull(concept[i]))
                        throw new FaultException<UnexpectedNumberOfParametersSupplied>(new UnexpectedNumberOfParametersSupplied());

                    // When the flag is false, no CONCEPT row is created. The properties,
                    // designations and relations below are then attached to a concept that must
                    // already exist under the same code system id and concept code.
                    if (isNew[i])
                    {
                        Concept.CONCEPTRow newConcept = dataSetConcept.CONCEPT.NewCONCEPTRow();
                        newConcept.CODING_SYSTEM_ID = concept[i].Concept_id.CodeSystem_id;
                        newConcept.CONCEPT_CODE = concept[i].Concept_id.Concept_code;
                        newConcept.CONCEPT_STATUS = concept[i].ConceptStatus_code;
                        dataSetConcept.CONCEPT.AddCONCEPTRow(newConcept);
                    }

                    //If there are some properties
                    if (concept[i].HasProperties != null && concept[i].HasProperties.Count != 0)
                    {
                        // Each property becomes one CONCEPT_PROPERTY row keyed by the owning
                        // concept's code system id and concept code. Language, MIME type, value
                        // and property code are copied as given.
                        foreach (CTSVAPI.ConceptProperty property in concept[i].HasProperties)
                        {
                            ConceptProperty.CONCEPT_PROPERTYRow newProperty = dataSetConceptProperty.CONCEPT_PROPERTY.NewCONCEPT_PROPERTYRow();
                            newProperty.CODING_SYSTEM_ID = concept[i].Concept_id.CodeSystem_id;
                            newProperty.CONCEPT_CODE = concept[i].Concept_id.Concept_code;
                           
                            newProperty.LANGUAGE = property.Language_code;
                            newProperty.PRESENTATION_FORMAT = property.MimeType_code;
                            newProperty.PROPERTY_VALUE = property.PropertyValue;
                            newProperty.PROPERTY = property.Property_code;
                            // Rows are in the Added state anyway; IsINSERT = true is the marker
                            // that UpdateConceptDesignation and UpdateConceptProperty set to false
                            // on rows meant to update stored values.
                            newProperty.IsINSERT = true;
                            dataSetConceptProperty.CONCEPT_PROPERTY.AddCONCEPT_PROPERTYRow(newProperty);
                        }
                    }

                    //If there are some designations
                    if (concept[i].DesignatedBy != null && concept[i].DesignatedBy.Count != 0)
                    {
                        foreach (ConceptDesignation designation in concept[i].DesignatedBy)
                        {
                            ConceptProperty.CONCEPT_PROPERTYRow newDesignation = dataSetConceptProperty.CONCEPT_PROPERTY.NewCONCEPT_PROPERTYRow();
                            newDesignation.CODING_SYSTEM_ID = concept[i].Concept_id.CodeSystem_id;
                            newDesignation.CONCEPT_CODE = concept[i].Concept_id.Concept_code;
                            // Designations share the CONCEPT_PROPERTY table with properties. They
                            // are told apart by the fixed property code "textualPresentation" and
                            // format "text/plain", and carry the preferred-for-language flag in
                            // IS_PREFERRED.
                            newDesignation.PROPERTY = "textualPresentation";
                            newDesignation.PRESENTATION_FORMAT = "text/plain";
                            newDesignation.LANGUAGE = designation.Language_code;
                            newDesignation.IS_PREFERRED = designation.PreferredForLanguage;
                            newDesignation.PROPERTY_VALUE = designation.Designation;
                            newDesignation.IsINSERT = true;
                            dataSetConceptProperty.CONCEPT_PROPERTY.AddCONCEPT_PROPERTYRow(newDesignation);
                        }

                    }

                    //if there are some association in witch this concept is in col source
                    if (concept[i].SourceFor != null && concept[i].SourceFor.Count != 0)
                    {
                        foreach (ConceptRelationship relationship in concept[i].SourceFor)
                        {
                            // A relationship in SourceFor may leave its source id null. When it is
                            // given, it must name this concept, compared case-insensitively by
                            // IdenticalConcept; the target id is always required, because its code
                            // and code system are read below.
                            if (relationship.SourceConcept_id != null && !IdenticalConcept(relationship.SourceConcept_id, concept[i].Concept_id))
                                throw new FaultException<UnexpectedCorrespondenceBetweenValue>(new UnexpectedCorrespondenceBetweenValue());

                            //create relation row
                            Relation.RELATIONRow newRelation = dataSetRelation.RELATION.NewRELATIONRow();
                            newRelation.CODING_SCHEME_ID = concept[i].Concept_id.CodeSystem_id;
                            newRelation.ASSOCIATION = relationship.Relationship_code;
                            // Every relation row built here is written with both version columns
                            // set to 0. CODING_SCHEME_ID is the owning concept's code system, even
                            // when the target lies in another code system.
                            newRelation.FIRST_VERSION = 0;
                            newRelation.LAST_VERSION = 0;
                            newRelation.SOURCE_CONCEPT_CODE = concept[i].Concept_id.Concept_code;
                            newRelation.SOURCE_CS_ID = concept[i].Concept_id.CodeSystem_id;
                            newRelation.TARGET_CONCEPT_CODE = relationship.TargetConcept_id.Concept_code;
                            newRelation.TARGET_CS_ID = relationship.TargetConcept_id.CodeSystem_id;
                            dataSetRelation.RELATION.AddRELATIONRow(newRelation);
                        }
                    }


                    //if there are some association in witch this concept is in col target
                    if (concept[i].TargetOf != null && concept[i].TargetOf.Count != 0)
                        if (concept[i].TargetOf != null)
                        {
                            foreach (ConceptRelationship relationship in concept[i].TargetOf)
                            {
                                // This mirrors the SourceFor case: the concept sits on the target
                                // side, so a target id, if present, must match it, and the source
                                // id must be supplied.
                                if (relationship.TargetConcept_id != null && !IdenticalConcept(relationship.TargetConcept_id, concept[i].Concept_id))
                                    throw new FaultException<UnexpectedCorrespondenceBetweenValue>(new UnexpectedCorrespondenceBetweenValue());

                                //create relation row
                                Relation.RELATIONRow newRelation = dataSetRelation.RELATION.NewRELATIONRow();
                                newRelation.CODING_SCHEME_ID = concept[i].Concept_id.CodeSystem_id;
                                newRelation.ASSOCIATION = relationship.Relationship_code;
                                newRelation.FIRST_VERSION = 0;
                                newRelation.LAST_VERSION = 0;
                                newRelation.SOURCE_CONCEPT_CODE = relationship.SourceConcept_id.Concept_code;
                                newRelation.SOURCE_CS_ID = relationship.SourceConcept_id.CodeSystem_id;
                                newRelation.TARGET_CONCEPT_CODE = concept[i].Concept_id.Concept_code;
                                newRelation.TARGET_CS_ID = concept[i].Concept_id.CodeSystem_id;
                                dataSetRelation.RELATION.AddRELATIONRow(newRelation);
                            }
                        }
                }

                //Insert in database
                //Starting insert in DB
                List<DataSet> concepts = new List<DataSet>();
                // The three DataSets go to a single UpdateData call in this order: concepts, then
                // properties and designations, then relations.
                concepts.Add(dataSetConcept);
                concepts.Add(dataSetConceptProperty);
                concepts.Add(dataSetRelation);
                try
                {
                    // The qualifier pass below reads MULTIATTRIBUTES_KEY from the relation rows,
                    // so it depends on this write having completed and on the key values found in
                    // those rows afterwards.
                    CodingSystemsDAL.UpdateData(concepts);
                }
                catch (SqlException sqlEx)
                {
                    // The numeric prefix in the trace label tells which of the method's writes
                    // failed.
                    Trace.WriteLine("1.InsertConceptOrAttributeMethode exception");
                    TraceException(sqlEx);
                    if (sqlEx.State > 9)
                        throw new FaultException<CustomException>(new CustomException((ExceptionType)sqlEx.State));
                    throw new FaultException<UnexpectedError>(new UnexpectedError());
                }

                ConceptAssociationsToCMultiAttrib dataSetConceptMultiAttr = new ConceptAssociationsToCMultiAttrib();
                // k walks the relation rows in the order they were added: for each concept, its
                // SourceFor relationships, then its TargetOf relationships. The second pass visits
                // the relationships in the same order, so relationship number k matches relation
                // row k.
                int k = 0;

                //insert qualifiers
                for (i = 0; i < concept.Count; i++)
                {
                    //if there are some association in witch this concept is in col source
                    if (concept[i].SourceFor != null && concept[i].SourceFor.Count != 0)
                    {
                        foreach (ConceptRelationship relationship in concept[i].SourceFor)
                        {
                            if (relationship.RelationQualifiers != null)
                            {
                                foreach (String qualifier in relationship.RelationQualifiers)
                                {
                                    ConceptAssociationsToCMultiAttrib.CONCEPT_ASSOCIATIONS_TO_C_MULTI_ATTRIBUTERow newBelongToAssociation = dataSetConceptMultiAttr.CONCEPT_ASSOCIATIONS_TO_C_MULTI_ATTRIBUTE.NewCONCEPT_ASSOCIATIONS_TO_C_MULTI_ATTRIBUTERow();
                                    newBelongToAssociation.ASSOCIATION_QUALIFIER_VALUE = null;
                                    newBelongToAssociation.ATTRIBUTE_NAME = "qualifiers";
                                    newBelongToAssociation.ATTRIBUTE_VALUE = qualifier;
                                    newBelongToAssociation.CODING_SCHEME_ID = concept[i].Concept_id.CodeSystem_id;
                                    newBelongToAssociation.DATA_TYPE = "text_plain";
                                    // The qualifier is tied to its relation through that row's
                                    // key. Example: concept 0 has two SourceFor entries and one
                                    // TargetOf entry, and concept 1 has one SourceFor entry. These
                                    // fill rows 0 and 1, then row 2, then row 3, and a qualifier
                                    // on concept 1's source relation reads Rows[3].
                                    newBelongToAssociation.MULTI_ATTRIBUTES_KEY = dataSetRelation.RELATION.Rows[k]["MULTIATTRIBUTES_KEY"].ToString();
                                    dataSetConceptMultiAttr.CONCEPT_ASSOCIATIONS_TO_C_MULTI_ATTRIBUTE.AddCONCEPT_ASSOCIATIONS_TO_C_MULTI_ATTRIBUTERow(newBelongToAssociation);
                                }
                            }
                            // k advances once per relationship, whether or not it has qualifiers,
                            // so that relationships without qualifiers still keep the count
                            // aligned with the rows.
                            k++;
                        }
                    }

                    //if there are some association in witch this concept is in col target
                    if (concept[i].TargetOf != null && concept[i].TargetOf.Count != 0)
                    {
                        foreach (ConceptRelationship relationship in concept[i].TargetOf)
                        {
                            if (relationship.RelationQualifiers != null)
                            {
                                foreach (String qualifier in relationship.RelationQualifiers)
                                {
                                    ConceptAssociationsToCMultiAttrib.CONCEPT_ASSOCIATIONS_TO_C_MULTI_ATTRIBUTERow newBelongToAssociation = dataSetConceptMultiAttr.CONCEPT_ASSOCIATIONS_TO_C_MULTI_ATTRIBUTE.NewCONCEPT_ASSOCIATIONS_TO_C_MULTI_ATTRIBUTERow();
                                    newBelongToAssociation.ASSOCIATION_QUALIFIER_VALUE = null;
                                    newBelongToAssociation.ATTRIBUTE_NAME = "qualifiers";
                                    newBelongToAssociation.ATTRIBUTE_VALUE = qualifier;
                                    newBelongToAssociation.CODING_SCHEME_ID = concept[i].Concept_id.CodeSystem_id;
                                    newBelongToAssociation.DATA_TYPE = "text_plain";
                                    newBelongToAssociation.MULTI_ATTRIBUTES_KEY = dataSetRelation.RELATION.Rows[k]["MULTIATTRIBUTES_KEY"].ToString();
                                    dataSetConceptMultiAttr.CONCEPT_ASSOCIATIONS_TO_C_MULTI_ATTRIBUTE.AddCONCEPT_ASSOCIATIONS_TO_C_MULTI_ATTRIBUTERow(newBelongToAssociation);
                                }
                            }
                            k++;
                        }
                    }
                }

                //Starting insert in DB
                try
                {
                    // The second write happens only when at least one qualifier row exists, so a
                    // concept list without qualifiers makes just one database call.
                    if (dataSetConceptMultiAttr.CONCEPT_ASSOCIATIONS_TO_C_MULTI_ATTRIBUTE != null && dataSetConceptMultiAttr.CONCEPT_ASSOCIATIONS_TO_C_MULTI_ATTRIBUTE.Rows != null && dataSetConceptMultiAttr.CONCEPT_ASSOCIATIONS_TO_C_MULTI_ATTRIBUTE.Rows.Count > 0)
                        CodingSystemsDAL.UpdateData(dataSetConceptMultiAttr);
                }
                catch (SqlException sqlEx)
                {
                    Trace.WriteLine("2.InsertConceptOrAttributeMethode exception");
                    TraceException(sqlEx);
                    if (sqlEx.State > 9)
                        throw new FaultException<CustomException>(new CustomException((ExceptionType)sqlEx.State));
                    throw new FaultException<UnexpectedError>(new UnexpectedError());
                }

                #region notify
                foreach (CompleteCodedConceptDescription part in concept)
                {
                    // One notification is sent per concept, not per distinct code system. Three
                    // concepts in the same code system produce three update notifications. These
                    // calls are not wrapped in a try, so a notification failure surfaces to the
                    // caller after the data is already written.
                    CTSEdit.NotificationManager.Notification.NotifyCodeSystem(part.Concept_id.CodeSystem_id, DateTime.Now, OperationType.update);
                }
                #endregion

                #region ReExpand
                if (valueSetsToBeModified != null && valueSetsToBeModified.Count > 0)
                {
                    try
                    {
                        // ReExpandValueSets runs later on a pool thread, possibly after this
                        // method and its caller have returned, and it receives the collected list
                        // as its state object. Failures in queueing are swallowed.
                        ThreadPool.QueueUserWorkItem(new WaitCallback(ReExpandValueSets), valueSetsToBeModified);
                    }
                    catch
                    {
                    }
                }
                #endregion
            }
            finally
            {
                if (logger.IsExitEnabled)
                {

                    logger.Exit(MethodInfo.GetCurrentMethod(),  DateTime.UtcNow, startTime );
                }
            }
        }
        /// <summary>
        /// Like InsertConceptOrAttribute, this only routes the call through
        /// Worker.DoTransactionalWork. The method name is given as a string, so
        /// InsertConceptWithExpandMethod must keep that exact name and signature.
        /// </summary>
        public void InsertConceptWithExpand(List<CompleteCodedConceptDescription> concept, List<bool> isNew)
        {
            #region for trace
            DateTime startTime = DateTime.UtcNow;
            if (logger.IsEntryEnabled)
            {
                logger.Entry(MethodInfo.GetCurrentMethod(), startTime);
            }
            #endregion

            try
            {
                Worker.DoTransactionalWork(this, GetType(), "InsertConceptWithExpandMethod", new object[] { concept, isNew });
            }
            finally
            {
                if (logger.IsExitEnabled)
                {

                    logger.Exit(MethodInfo.GetCurrentMethod(),  DateTime.UtcNow, startTime );
                }
            }
        }
        /// <summary>
        /// Performs the same concept, attribute, relation and qualifier inserts as
        /// InsertConceptOrAttributeMethode, with the same preconditions and the same k-based
        /// pairing of qualifiers to relation rows. It does not look up or re-expand dependent value
        /// sets. It then also records each concept flagged new in VOC_NESTED_VALUE_SET.
        /// </summary>
        public void InsertConceptWithExpandMethod(List<CompleteCodedConceptDescription> concept, List<bool> isNew)
        {
            #region for trace
            DateTime startTime = DateTime.UtcNow;
            if (logger.IsEntryEnabled)
            {
                logger.Entry(MethodInfo.GetCurrentMethod(), startTime);
            }
            #endregion

            try
            {
                if (concept == null)
                    throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("concept"));
                if (isNew == null)
                    throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("isNew"));
                if (concept.Count == 0)
                    throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("concept"));
                if (concept.Count != isNew.Count)
                    throw new FaultException<UnexpectedNumberOfAttributes>(new UnexpectedNumberOfAttributes());

                Concept dataSetConcept = new Concept();
                ConceptProperty dataSetConceptProperty = new ConceptProperty();
                Relation dataSetRelation = new Relation();

                for (int i = 0; i < concept.Count; i++)
                {
                    if (IsConceptNull(concept[i]))
                        throw new FaultException<UnexpectedNumberOfParametersSupplied>(new UnexpectedNumberOfParametersSupplied());

                    if (isNew[i])
                    {
                        Concept.CONCEPTRow newConcept = dataSetConcept.CONCEPT.NewCONCEPTRow();
                        newConcept.CODING_SYSTEM_ID = concept[i].Concept_id.CodeSystem_id;
                        newConcept.CONCEPT_CODE = concept[i].Concept_id.Concept_code;
                        newConcept.CONCEPT_STATUS = concept[i].ConceptStatus_code;
                        dataSetConcept.CONCEPT.AddCONCEPTRow(newConcept);
                    }

                    //If there are some properties
                    if (concept[i].HasProperties != null && concept[i].HasProperties.Count != 0)
                    {
                        foreach (CTSVAPI.ConceptProperty property in concept[i].HasProperties)
                        {
                            ConceptProperty.CONCEPT_PROPERTYRow newProperty = dataSetConceptProperty.CONCEPT_PROPERTY.NewCONCEPT_PROPERTYRow();
                            newProperty.CODING_SYSTEM_ID = concept[i].Concept_id.CodeSystem_id;
                            newProperty.CONCEPT_CODE = concept[i].Concept_id.Concept_code;

                            newProperty.LANGUAGE = property.Language_code;
                            newProperty.PRESENTATION_FORMAT = property.MimeType_code;
                            newProperty.PROPERTY_VALUE = property.PropertyValue;
                            newProperty.PROPERTY = property.Property_code;
                            newProperty.IsINSERT = true;
                            dataSetConceptProperty.CONCEPT_PROPERTY.AddCONCEPT_PROPERTYRow(newProperty);
                        }
                    }

                    //If there are some designations
                    if (concept[i].DesignatedBy != null && concept[i].DesignatedBy.Count != 0)
                    {
                        foreach (ConceptDesignation designation in concept[i].DesignatedBy)
                        {
                            ConceptProperty.CONCEPT_PROPERTYRow newDesignation = dataSetConceptProperty.CONCEPT_PROPERTY.NewCONCEPT_PROPERTYRow();
                            newDesignation.CODING_SYSTEM_ID = concept[i].Concept_id.CodeSystem_id;
                            newDesignation.CONCEPT_CODE = concept[i].Concept_id.Concept_code;
                            newDesignation.PROPERTY = "textualPresentation";
                            newDesignation.PRESENTATION_FORMAT = "text/plain";
                            newDesignation.LANGUAGE = designation.Language_code;
                            newDesignation.IS_PREFERRED = designation.PreferredForLanguage;
                            newDesignation.PROPERTY_VALUE = designation.Designation;
                            newDesignation.IsINSERT = true;
                            dataSetConceptProperty.CONCEPT_PROPERTY.AddCONCEPT_PROPERTYRow(newDesignation);
                        }

                    }

                    //if there are some association in witch this concept is in col source
                    if (concept[i].SourceFor != null && concept[i].SourceFor.Count != 0)
                    {
                        foreach (ConceptRelationship relationship in concept[i].SourceFor)
                        {
                            if (relationship.SourceConcept_id != null && !IdenticalConcept(relationship.SourceConcept_id, concept[i].Concept_id))
                                throw new FaultException<UnexpectedCorrespondenceBetweenValue>(new UnexpectedCorrespondenceBetweenValue());

                            //create relation row
                            Relation.RELATIONRow newRelation = dataSetRelation.RELATION.NewRELATIONRow();
                            newRelation.CODING_SCHEME_ID = concept[i].Concept_id.CodeSystem_id;
                            newRelation.ASSOCIATION = relationship.Relationship_code;
                            newRelation.FIRST_VERSION = 0;
                            newRelation.LAST_VERSION = 0;
                            newRelation.SOURCE_CONCEPT_CODE = concept[i].Concept_id.Concept_code;
                            newRelation.SOURCE_CS_ID = concept[i].Concept_id.CodeSystem_id;
                            newRelation.TARGET_CONCEPT_CODE = relationship.TargetConcept_id.Concept_code;
                            newRelation.TARGET_CS_ID = relationship.TargetConcept_id.CodeSystem_id;
                            dataSetRelation.RELATION.AddRELATIONRow(newRelation);
                        }
                    }


                    //if there are some association in witch this concept is in col target
                    if (concept[i].TargetOf != null && concept[i].TargetOf.Count != 0)
                        if (concept[i].TargetOf != null)
                        {
                            foreach (ConceptRelationship relationship in concept[i].TargetOf)
                            {
                                if (relationship.TargetConcept_id != null && !IdenticalConcept(relationship.TargetConcept_id, concept[i].Concept_id))
                                    throw new FaultException<UnexpectedCorrespondenceBetweenValue>(new UnexpectedCorrespondenceBetweenValue());

                                //create relation row
                                Relation.RELATIONRow newRelation = dataSetRelation.RELATION.NewRELATIONRow();
                                newRelation.CODING_SCHEME_ID = concept[i].Concept_id.CodeSystem_id;
                                newRelation.ASSOCIATION = relationship.Relationship_code;
                                newRelation.FIRST_VERSION = 0;
                                newRelation.LAST_VERSION = 0;
                                newRelation.SOURCE_CONCEPT_CODE = relationship.SourceConcept_id.Concept_code;
                                newRelation.SOURCE_CS_ID = relationship.SourceConcept_id.CodeSystem_id;
                                newRelation.TARGET_CONCEPT_CODE = concept[i].Concept_id.Concept_code;
                                newRelation.TARGET_CS_ID = concept[i].Concept_id.CodeSystem_id;
                                dataSetRelation.RELATION.AddRELATIONRow(newRelation);
                            }
                        }
                }

                //Insert in database
                //Starting insert in DB
                List<DataSet> concepts = new List<DataSet>();
                concepts.Add(dataSetConcept);
                concepts.Add(dataSetConceptProperty);
                concepts.Add(dataSetRelation);
                try
                {
                    // As in the other insert, relation keys are present only after this write, and
                    // the qualifier pass below reads them by position.
                    CodingSystemsDAL.UpdateData(concepts);
                }
                catch (SqlException sqlEx)
                {
                    Trace.WriteLine("1.InsertConceptWithExpandMethod exception");
                    TraceException(sqlEx);
                    if (sqlEx.State > 9)
                        throw new FaultException<CustomException>(new CustomException((ExceptionType)sqlEx.State));
                    throw new FaultException<UnexpectedError>(new UnexpectedError());
                }

                ConceptAssociationsToCMultiAttrib dataSetConceptMultiAttr = new ConceptAssociationsToCMultiAttrib();
                int k = 0;

                //insert qualifiers
                for (int i = 0; i < concept.Count; i++)
                {
                    //if there are some association in witch this concept is in col source
                    if (concept[i].SourceFor != null && concept[i].SourceFor.Count != 0)
                    {
                        foreach (ConceptRelationship relationship in concept[i].SourceFor)
                        {
                            if (relationship.RelationQualifiers != null)
                            {
                                foreach (String qualifier in relationship.RelationQualifiers)
                                {
                                    ConceptAssociationsToCMultiAttrib.CONCEPT_ASSOCIATIONS_TO_C_MULTI_ATTRIBUTERow newBelongToAssociation = dataSetConceptMultiAttr.CONCEPT_ASSOCIATIONS_TO_C_MULTI_ATTRIBUTE.NewCONCEPT_ASSOCIATIONS_TO_C_MULTI_ATTRIBUTERow();
                                    newBelongToAssociation.ASSOCIATION_QUALIFIER_VALUE = null;
                                    newBelongToAssociation.ATTRIBUTE_NAME = "qualifiers";
                                    newBelongToAssociation.ATTRIBUTE_VALUE = qualifier;
                                    newBelongToAssociation.CODING_SCHEME_ID = concept[i].Concept_id.CodeSystem_id;
                                    newBelongToAssociation.DATA_TYPE = "text_plain";
                                    // This relies on the same alignment as the other insert:
                                    // relation row k belongs to the k-th relationship visited,
                                    // counting SourceFor before TargetOf for each concept.
                                    newBelongToAssociation.MULTI_ATTRIBUTES_KEY = dataSetRelation.RELATION.Rows[k]["MULTIATTRIBUTES_KEY"].ToString();
                                    dataSetConceptMultiAttr.CONCEPT_ASSOCIATIONS_TO_C_MULTI_ATTRIBUTE.AddCONCEPT_ASSOCIATIONS_TO_C_MULTI_ATTRIBUTERow(newBelongToAssociation);
                                }
                            }
                            k++;
                        }
                    }

                    //if there are some association in witch this concept is in col target
                    if (concept[i].TargetOf != null && concept[i].TargetOf.Count != 0)
                    {
                        foreach (ConceptRelationship relationship in concept[i].TargetOf)
                        {
                            if (relationship.RelationQualifiers != null)
                            {
                                foreach (String qualifier in relationship.RelationQualifiers)
                                {
                                    ConceptAssociationsToCMultiAttrib.CONCEPT_ASSOCIATIONS_TO_C_MULTI_ATTRIBUTERow newBelongToAssociation = dataSetConceptMultiAttr.CONCEPT_ASSOCIATIONS_TO_C_MULTI_ATTRIBUTE.NewCONCEPT_ASSOCIATIONS_TO_C_MULTI_ATTRIBUTERow();
                                    newBelongToAssociation.ASSOCIATION_QUALIFIER_VALUE = null;
                                    newBelongToAssociation.ATTRIBUTE_NAME = "qualifiers";
                                    newBelongToAssociation.ATTRIBUTE_VALUE = qualifier;
                                    newBelongToAssociation.CODING_SCHEME_ID = concept[i].Concept_id.CodeSystem_id;
                                    newBelongToAssociation.DATA_TYPE = "text_plain";
                                    newBelongToAssociation.MULTI_ATTRIBUTES_KEY = dataSetRelation.RELATION.Rows[k]["MULTIATTRIBUTES_KEY"].ToString();
                                    dataSetConceptMultiAttr.CONCEPT_ASSOCIATIONS_TO_C_MULTI_ATTRIBUTE.AddCONCEPT_ASSOCIATIONS_TO_C_MULTI_ATTRIBUTERow(newBelongToAssociation);
                                }
                            }
                            k++;
                        }
                    }
                }

                //Starting insert in DB
                try
                {
                    if (dataSetConceptMultiAttr.CONCEPT_ASSOCIATIONS_TO_C_MULTI_ATTRIBUTE != null && dataSetConceptMultiAttr.CONCEPT_ASSOCIATIONS_TO_C_MULTI_ATTRIBUTE.Rows != null && dataSetConceptMultiAttr.CONCEPT_ASSOCIATIONS_TO_C_MULTI_ATTRIBUTE.Rows.Count > 0)
                        CodingSystemsDAL.UpdateData(dataSetConceptMultiAttr);
                }
                catch (SqlException sqlEx)
                {
                    Trace.WriteLine("2.InsertConceptWithExpandMethod exception");
                    TraceException(sqlEx);
                    if (sqlEx.State > 9)
                        throw new FaultException<CustomException>(new CustomException((ExceptionType)sqlEx.State));
                    throw new FaultException<UnexpectedError>(new UnexpectedError());
                }

                #region notify
                foreach (CompleteCodedConceptDescription part in concept)
                {
                    // Notification happens after the concept and qualifier writes but before the
                    // VOC_NESTED_VALUE_SET write. If that last write fails, listeners have already
                    // been told about the update.
                    CTSEdit.NotificationManager.Notification.NotifyCodeSystem(part.Concept_id.CodeSystem_id, DateTime.Now, OperationType.update);
                }
                #endregion

                //Expand for services in ValueSetResolver
                VocNestedValueSet dataSetValueSets = new VocNestedValueSet();
                // Items were already validated above, so this repeated IsConceptNull check passes
                // for every item that got this far.
                for (int i = 0; i < concept.Count; i++)
                {
                    //If the concepts is a value set - it will be added in Voc_Nested_Value_Set
                    if (IsConceptNull(concept[i]))
                        throw new FaultException<UnexpectedNumberOfParametersSupplied>(new UnexpectedNumberOfParametersSupplied());

                    if (isNew[i])
                    {
                        VocNestedValueSet.VOC_NESTED_VALUE_SETRow newValueSet = dataSetValueSets.VOC_NESTED_VALUE_SET.NewVOC_NESTED_VALUE_SETRow();
                        // The nested value set row takes the concept's code system id as
                        // VALUE_SET_ID and its concept code as CONCEPT_CODE, one row per concept
                        // flagged new. Concepts flagged false add no row.
                        newValueSet.VALUE_SET_ID = concept[i].Concept_id.CodeSystem_id;
                        newValueSet.CONCEPT_CODE = concept[i].Concept_id.Concept_code;
                        dataSetValueSets.VOC_NESTED_VALUE_SET.AddVOC_NESTED_VALUE_SETRow(newValueSet);
                    }
                }

                try
                {
                    // The write runs under the static _syncLock, so only one session in this
                    // process writes VOC_NESTED_VALUE_SET at a time; the other writes in this
                    // method are not locked.
                    lock (_syncLock)
                    {
                        CodingSystemsDAL.UpdateData(dataSetValueSets);
                    }
                }
                catch (SqlException sqlEx)
                {
                    Trace.WriteLine("3.InsertConceptWithExpandMethod exception");
                    TraceException(sqlEx);
                    if (sqlEx.State > 9)
                        throw new FaultException<CustomException>(new CustomException((ExceptionType)sqlEx.State));
                    throw new FaultException<UnexpectedError>(new UnexpectedError());
                }
            }
            finally
            {
                if (logger.IsExitEnabled)
                {

                    logger.Exit(MethodInfo.GetCurrentMethod(),  DateTime.UtcNow, startTime );
                }
            }
        }
        /// <summary>
        /// Returns true when the item can't be stored: the item is null, its id is null, or its
        /// code system id or concept code is null or empty. The || is evaluated left to right, so
        /// Concept_code is only read when the left side has shown that concept and Concept_id are
        /// non-null.
        /// </summary>
        private bool IsConceptNull(CompleteCodedConceptDescription concept)
        {
            #region for trace
            DateTime startTime = DateTime.UtcNow;
            if (logger.IsEntryEnabled)
            {
                logger.Entry(MethodInfo.GetCurrentMethod(), startTime);                
            }
            #endregion

            try
            {
                // Examples: an id of ("CS1", "") gives true because the concept code is empty,
                // ("", "C1") gives true because the code system id is empty, and ("CS1", "C1")
                // gives false.
                return !(concept != null && concept.Concept_id != null && !String.IsNullOrEmpty(concept.Concept_id.CodeSystem_id)) ||
                                String.IsNullOrEmpty(concept.Concept_id.Concept_code);
            }
            finally
            {
                if ( logger.IsExitEnabled)
                {

                    logger.Exit( MethodInfo.GetCurrentMethod(),  DateTime.UtcNow, startTime );
                }
            }
        }
        /// <summary>
        /// Changes the concept code and status of the given concepts. The code system id is set
        /// before AcceptChanges, so it is the only column in each row's original version. Concept
        /// code and status are then set as current values, which leaves the rows Modified for
        /// UpdateData.
        /// </summary>
        public void UpdateConcept(List<ConceptId> concept_id, List<String> conceptStatus_code)
        {
            #region for trace
            DateTime startTime = DateTime.UtcNow;
            if (logger.IsEntryEnabled)
            {
                logger.Entry(MethodInfo.GetCurrentMethod(), startTime);                
            }
            #endregion

            try
            {
                if (concept_id == null)
                    throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("concept_id"));
                if (concept_id.Count == 0)
                    throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("concept_id"));
                // conceptStatus_code must hold one status per id, in the same order; a length
                // mismatch raises UnexpectedNumberOfAttributes.
                if (concept_id.Count != conceptStatus_code.Count)
                    throw new FaultException<UnexpectedNumberOfAttributes>(new UnexpectedNumberOfAttributes());

               
                Concept dataSet = new Concept();
                for (int i = 0; i < concept_id.Count; i++)
                {
                    Concept.CONCEPTRow newConcept = dataSet.CONCEPT.NewCONCEPTRow();
                    newConcept.CODING_SYSTEM_ID = concept_id[i].CodeSystem_id;
                    dataSet.CONCEPT.AddCONCEPTRow(newConcept);
                }

                // Accepting here makes every row Unchanged, holding just its code system id. The
                // assignments below then move each row to Modified.
                dataSet.AcceptChanges();
                for (int i = 0; i < concept_id.Count; i++)
                {
                    // Rows[i] is the row built for concept_id[i], because rows were added in list
                    // order and none were removed.
                    Concept.CONCEPTRow row = (Concept.CONCEPTRow)dataSet.CONCEPT.Rows[i];
                    row.CONCEPT_CODE = concept_id[i].Concept_code;
                    row.CONCEPT_STATUS = conceptStatus_code[i];
                }

                try
                {
                    CodingSystemsDAL.UpdateData(dataSet);
                }
                catch (SqlException sqlEx)
                {
                    if (sqlEx.State > 9)
                        throw new FaultException<CustomException>(new CustomException((ExceptionType)sqlEx.State));
                    throw new FaultException<UnexpectedError>(new UnexpectedError());
                }

                #region notify
                foreach (ConceptId part in concept_id)
                {
                    // One update notification is sent per id, so a code system listed twice is
                    // notified twice.
                    CTSEdit.NotificationManager.Notification.NotifyCodeSystem(part.CodeSystem_id, DateTime.Now, OperationType.update);                   
                }
                #endregion
            }
            finally
            {
                if (logger.IsExitEnabled)
                {

                    logger.Exit(MethodInfo.GetCurrentMethod(),  DateTime.UtcNow, startTime );
                }
            }
        }
        /// <summary>
        /// Replaces designations in place. Each old designation pairs with the new one at the same
        /// position, and one row is built carrying the new language, value and preferred flag plus
        /// the old ones as OLD_ columns, so the stored designation can be found and changed.
        /// </summary>
        public void UpdateConceptDesignation(List<ConceptId> concept_id, List<List<ConceptDesignation>> designationsOld, List<List<ConceptDesignation>> designationsNew)
        {
            #region for trace
            DateTime startTime = DateTime.UtcNow;
            if (logger.IsEntryEnabled)
            {
                logger.Entry(MethodInfo.GetCurrentMethod(), startTime);
            }
            #endregion

            try
            {
                if (concept_id == null)
                    throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("concept_id"));
                if (concept_id.Count == 0)
                    throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("concept_id"));
                // All three outer lists must be present, non-empty and of equal length.
                if (designationsNew == null || designationsNew.Count==0 ||designationsOld==null || designationsOld.Count==0)
                    throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("designationOld or designationNew"));
                if (concept_id.Count != designationsOld.Count || designationsOld.Count != designationsNew.Count)
                    throw new FaultException<UnexpectedNumberOfAttributes>(new UnexpectedNumberOfAttributes());

             
                ConceptProperty dataSet = new ConceptProperty();
                for (int i = 0; i < concept_id.Count; i++)
                {
                    // A concept with no old designations is skipped. designationsNew[i] must then
                    // hold at least as many entries as designationsOld[i], because it is read at
                    // every index j of the old list.
                    if (designationsOld[i] == null || designationsOld[i].Count == 0)
                        continue;

                    for (int j = 0; j < designationsOld[i].Count; j++)
                    {
                        //if language null or designetaion null throw exception
                        if (designationsOld[i][j].Language_code == null ||
                            designationsOld[i][j].Designation == null)
                            throw new FaultException<UnexpectedNumberOfParametersSupplied>(new UnexpectedNumberOfParametersSupplied());
                        // Separate error codes report which new field is missing:
                        // MinoTiaException0003 for the language and MinoTiaException0004 for the
                        // designation text. A missing old field gives
                        // UnexpectedNumberOfParametersSupplied instead.
                        if (designationsNew[i][j].Language_code == null) //if languageNew is null
                            throw new FaultException<CustomException>(new CustomException(ExceptionType.MinoTiaException0003, null));
                        if (designationsNew[i][j].Designation == null) //if designationNew is null
                            throw new FaultException<CustomException>(new CustomException(ExceptionType.MinoTiaException0004, null));

                        ConceptProperty.CONCEPT_PROPERTYRow newDesignation = dataSet.CONCEPT_PROPERTY.NewCONCEPT_PROPERTYRow();
                        newDesignation.CODING_SYSTEM_ID = concept_id[i].CodeSystem_id;
                        newDesignation.CONCEPT_CODE = concept_id[i].Concept_code;
                        newDesignation.PROPERTY = "textualPresentation";
                        newDesignation.PRESENTATION_FORMAT = "text/plain";
                        newDesignation.LANGUAGE = designationsNew[i][j].Language_code;
                        newDesignation.IS_PREFERRED = designationsNew[i][j].PreferredForLanguage;
                        newDesignation.PROPERTY_VALUE = designationsNew[i][j].Designation;
                        // The row is in the Added state, so IsINSERT = false together with the
                        // OLD_ values is what marks it as a change to an existing designation
                        // rather than a new one.
                        newDesignation.IsINSERT = false;
                        newDesignation.OLD_LANGUAGE = designationsOld[i][j].Language_code;
                        newDesignation.OLD_PROPERTY_VALUE = designationsOld[i][j].Designation;
                        newDesignation.OLD_IS_PREFERRED = designationsOld[i][j].PreferredForLanguage;
                        dataSet.CONCEPT_PROPERTY.AddCONCEPT_PROPERTYRow(newDesignation);
                    }
                }

                try
                {
                    CodingSystemsDAL.UpdateData(dataSet);
                }
                catch (SqlException sqlEx)
                {
                    if (sqlEx.State > 9)
                        throw new FaultException<CustomException>(new CustomException((ExceptionType)sqlEx.State));
                    throw new FaultException<UnexpectedError>(new UnexpectedError());
                }

                #region notify
                foreach (ConceptId part in concept_id)
                {
                    CTSEdit.NotificationManager.Notification.NotifyCodeSystem(part.CodeSystem_id, DateTime.Now, OperationType.update);                   
                }
                #endregion
            }
            finally
            {
                if (logger.IsExitEnabled)
                {

                    logger.Exit(MethodInfo.GetCurrentMethod(),  DateTime.UtcNow, startTime );
                }
            }
        }
        /// <summary>
        /// Replaces concept properties by position. A first pass checks the counts and creates one
        /// placeholder row per old property; a second pass fills each placeholder with the new
        /// values and the old language, value and MIME type. The rows remain Added with IsINSERT =
        /// false.
        /// </summary>
        public void UpdateConceptProperty(List<ConceptId> concept_id, List<List<CTSVAPI.ConceptProperty>> propertiesOld, List<List<CTSVAPI.ConceptProperty>> propertiesNew)
        {
            #region for trace
            DateTime startTime = DateTime.UtcNow;
            if (logger.IsEntryEnabled)
            {
                logger.Entry(MethodInfo.GetCurrentMethod(), startTime);
            }
            #endregion

            try
            {
                if (concept_id == null)
                    throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("concept_id"));
                if (concept_id.Count == 0)
                    throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("concept_id"));
                if (propertiesNew == null || propertiesNew.Count==0)
                    throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("propertiesNew"));
                if (propertiesOld == null || propertiesOld.Count==0)
                    throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("propertiesOld"));
                if (concept_id.Count != propertiesOld.Count || propertiesOld.Count != propertiesNew.Count)
                    throw new FaultException<UnexpectedNumberOfAttributes>(new UnexpectedNumberOfAttributes());
                
                ConceptProperty dataSet = new ConceptProperty();
                for (int i = 0; i < concept_id.Count; i++)
                {                   
                    // For each concept the old and new property lists must be the same length, so
                    // that entry j of one always has a partner in the other.
                    if (propertiesNew[i].Count != propertiesOld[i].Count)
                        throw new FaultException<UnexpectedNumberOfAttributes>(new UnexpectedNumberOfAttributes());
                    for (int j = 0; j < propertiesOld[i].Count; j++)
                    {
                        // The old value is required because it becomes OLD_PROPERTY_VALUE, which,
                        // with the old language and format, describes the stored property being
                        // replaced.
                        if (propertiesOld[i][j].PropertyValue == null)
                            throw new FaultException<UnexpectedNumberOfParametersSupplied>(new UnexpectedNumberOfParametersSupplied());
                        ConceptProperty.CONCEPT_PROPERTYRow newProperty = dataSet.CONCEPT_PROPERTY.NewCONCEPT_PROPERTYRow();
                        newProperty.CODING_SYSTEM_ID = concept_id[i].CodeSystem_id;
                        newProperty.CONCEPT_CODE = concept_id[i].Concept_code;
                        newProperty.IsINSERT = false;
                        dataSet.CONCEPT_PROPERTY.AddCONCEPT_PROPERTYRow(newProperty);
                    }
                }

                // index advances across all rows in the order the first pass made them. Example:
                // concept 0 with two properties and concept 1 with one property fill rows 0, 1 and
                // 2, in that order.
                int index = 0;
                for (int i = 0; i < concept_id.Count; i++)
                {
                    if (propertiesOld[i] == null || propertiesOld[i].Count == 0)
                        continue;
                    for (int j = 0; j < propertiesOld[i].Count; j++)
                    {
                        ConceptProperty.CONCEPT_PROPERTYRow row = (ConceptProperty.CONCEPT_PROPERTYRow)dataSet.CONCEPT_PROPERTY.Rows[index++];
                        row.LANGUAGE = propertiesNew[i][j].Language_code;
                        row.PRESENTATION_FORMAT = propertiesNew[i][j].MimeType_code;
                        row.PROPERTY_VALUE = propertiesNew[i][j].PropertyValue;
                        row.PROPERTY = propertiesNew[i][j].Property_code;
                        row.OLD_LANGUAGE = propertiesOld[i][j].Language_code ;
                        row.OLD_PROPERTY_VALUE = propertiesOld[i][j].PropertyValue;
                        // Property rows carry no old or new preferred flag, unlike designation
                        // rows. The old property code is not stored either; only its language,
                        // value and format are.
                        row.OLD_PRESENTATIONAL_FORMAT = propertiesOld[i][j].MimeType_code ;
                    }
                }

                //Starting update in DB
                try
                {
                    CodingSystemsDAL.UpdateData(dataSet);
                }
                catch (SqlException sqlEx)
                {
                    // Unlike the other methods, the raw SqlException is wrapped as the fault
                    // detail; no State mapping or UnexpectedError is applied.
                    throw new FaultException<SqlException>(sqlEx);
                }

                #region notify
                foreach (ConceptId part in concept_id)
                {
                    CTSEdit.NotificationManager.Notification.NotifyCodeSystem(part.CodeSystem_id, DateTime.Now, OperationType.update);                   
                }
                #endregion
            }
            finally
            {
                if ( logger.IsExitEnabled)
                {

                    logger.Exit( MethodInfo.GetCurrentMethod(),  DateTime.UtcNow, startTime );
                }
            }
        }

        /// <summary>
        /// Deletes concepts that are identified by code system id and concept code. Each row goes
        /// through Added, then Unchanged, then Deleted, so the write sees a delete for it, and an
        /// update notification follows for each id.
        /// </summary>
        public void DeleteConcept(List<ConceptId> concept_id)
        {
            #region for trace
            DateTime startTime = DateTime.UtcNow;
            if (logger.IsEntryEnabled)
            {
                logger.Entry(MethodInfo.GetCurrentMethod(), startTime);
            }
            #endregion

            try
            {
               
                if (concept_id == null || concept_id.Count == 0)
                    throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("concept_id"));

                Concept dataSet = new Concept();
                for (int i = 0; i < concept_id.Count; i++)
                {
                    Concept.CONCEPTRow deleteConcept = dataSet.CONCEPT.NewCONCEPTRow();
                    deleteConcept.CODING_SYSTEM_ID = concept_id[i].CodeSystem_id;
                    deleteConcept.CONCEPT_CODE = concept_id[i].Concept_code;
                    dataSet.CONCEPT.AddCONCEPTRow(deleteConcept);
                    deleteConcept.AcceptChanges();
                    deleteConcept.Delete();
                }

                try
                {
                    CodingSystemsDAL.UpdateData(dataSet);
                }
                catch (SqlException sqlEx)
                {
                    if (sqlEx.State > 9)

                        throw new FaultException<CustomException>(new CustomException((ExceptionType)sqlEx.State));
                    throw new FaultException<UnexpectedError>(new UnexpectedError());
                }
                catch
                {
                    throw new FaultException<UnexpectedError>(new UnexpectedError());
                }

                #region notify
                foreach (ConceptId part in concept_id)
                {
                    CTSEdit.NotificationManager.Notification.NotifyCodeSystem(part.CodeSystem_id, DateTime.Now, OperationType.update);                   
                }
                #endregion
            }
            finally
            {
                if ( logger.IsExitEnabled)
                {

                    logger.Exit( MethodInfo.GetCurrentMethod(),  DateTime.UtcNow, startTime );
                }
            }
        }

        public void DeleteConceptWithExpand(List<ConceptId> concept_id)
        {
            #region for trace
            DateTime startTime = DateTime.UtcNow;
            if (logger.IsEntryEnabled)
            {
                logger.Entry(MethodInfo.GetCurrentMethod(), startTime);
            }
            #endregion

            try
            {
                if (concept_id == null || concept_id.Count == 0)
                    throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("concept_id"));

                #region Delete standard properties and concepts
                // This method uses the ConceptNew DataSet type, while DeleteConcept uses Concept.
                ConceptNew dataSetConcept = new ConceptNew();
                // Unlike the concept inserts, this method is not routed through
                // Worker.DoTransactionalWork. Its two writes are separate calls to UpdateData.
                foreach (ConceptId conceptId in concept_id)
                {
                    ConceptNew.CONCEPTRow deleteConcept = dataSetConcept.CONCEPT.NewCONCEPTRow();
                    deleteConcept.CODING_SYSTEM_ID = conceptId.CodeSystem_id;
                    deleteConcept.CONCEPT_CODE = conceptId.Concept_code;
                    dataSetConcept.CONCEPT.AddCONCEPTRow(deleteConcept);
                    deleteConcept.AcceptChanges();
                    deleteConcept.Delete();
                }

                try
                {
                    CodingSystemsDAL.UpdateData(dataSetConcept);
                }
                catch (SqlException sqlEx)
                {
                    Trace.WriteLine("1.DeleteConceptWithExpand exception");
                    TraceException(sqlEx);
                    if (sqlEx.State > 9)
                        throw new FaultException<CustomException>(new CustomException((ExceptionType)sqlEx.State));
                    throw new FaultException<UnexpectedError>(new UnexpectedError());
                }
                catch
                {
                    throw new FaultException<UnexpectedError>(new UnexpectedError());
                }

                #region notify
                // Notifications are sent after the concept write and before the value-set write.
                // If the value-set delete then fails, the concepts are already gone and listeners
                // have been told.
                foreach (ConceptId part in concept_id)
                {
                    CTSEdit.NotificationManager.Notification.NotifyCodeSystem(part.CodeSystem_id, DateTime.Now, OperationType.update);                   
                }
                #endregion
                #endregion

                #region Delete Voc_Nested_Value_Set
                VocNestedValueSet dataSetValueSets = new VocNestedValueSet();
                foreach (ConceptId conceptId in concept_id)
                {
                    VocNestedValueSet.VOC_NESTED_VALUE_SETRow deleteValueSets = dataSetValueSets.VOC_NESTED_VALUE_SET.NewVOC_NESTED_VALUE_SETRow();
                    // Rows are matched the same way InsertConceptWithExpandMethod created them:
                    // VALUE_SET_ID is the concept's code system id and CONCEPT_CODE is its code.
                    deleteValueSets.VALUE_SET_ID = conceptId.CodeSystem_id;
                    deleteValueSets.CONCEPT_CODE = conceptId.Concept_code;
                    dataSetValueSets.VOC_NESTED_VALUE_SET.AddVOC_NESTED_VALUE_SETRow(deleteValueSets);
                    deleteValueSets.AcceptChanges();
                    deleteValueSets.Delete();
                }

                try
                {
                    // This write has its own error mapping but no catch-all clause and no
                    // notification of its own.
                    CodingSystemsDAL.UpdateData(dataSetValueSets);
                }
                catch (SqlException sqlEx)
                {
                    Trace.WriteLine("2.DeleteConceptWithExpand exception");
                    TraceException(sqlEx);
                    if (sqlEx.State > 9)
                        throw new FaultException<CustomException>(new CustomException((ExceptionType)sqlEx.State));
                    throw new FaultException<UnexpectedError>(new UnexpectedError());
                }
                #endregion
            }
            finally
            {
                if (logger.IsExitEnabled)
                {

                    logger.Exit(MethodInfo.GetCurrentMethod(),  DateTime.UtcNow, startTime );
                }
            }
        }
        /// <summary>
        /// Deletes specific properties. Each property becomes a Deleted row holding the concept key
        /// plus property code, value, MIME type and language, so those columns describe the stored
        /// property to remove.
        /// </summary>
        public void DeleteConceptProperty(List<ConceptId> concept_id, List<List<CTSVAPI.ConceptProperty>> properties)
        {            
            #region for trace
            DateTime startTime = DateTime.UtcNow;
            if (logger.IsEntryEnabled)
            {
                logger.Entry(MethodInfo.GetCurrentMethod(), startTime);
            }
            #endregion

            try
            {
                if (concept_id == null || concept_id.Count == 0)
                    throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("concept_id"));
                if (properties == null || properties.Count == 0)
                    throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("properties"));
                if (concept_id.Count != properties.Count)
                    throw new FaultException<UnexpectedNumberOfAttributes>(new UnexpectedNumberOfAttributes());

                ConceptProperty dataSet = new ConceptProperty();
                for (int i = 0; i < concept_id.Count; i++)
                {
                    // A null or empty inner list simply contributes no rows. If every inner list
                    // is empty, UpdateData still runs with nothing to delete, and notifications
                    // are still sent.
                    if (properties[i] != null && properties[i].Count != 0)
                    {
                        foreach (CTSVAPI.ConceptProperty currentProperty in properties[i])
                        {
                            ConceptProperty.CONCEPT_PROPERTYRow deleteConceptProperty = dataSet.CONCEPT_PROPERTY.NewCONCEPT_PROPERTYRow();
                            deleteConceptProperty.CODING_SYSTEM_ID = concept_id[i].CodeSystem_id;
                            deleteConceptProperty.CONCEPT_CODE = concept_id[i].Concept_code;
                            deleteConceptProperty.PROPERTY = currentProperty.Property_code;
                            deleteConceptProperty.PROPERTY_VALUE = currentProperty.PropertyValue;
                            deleteConceptProperty.PRESENTATION_FORMAT = currentProperty.MimeType_code;
                            deleteConceptProperty.LANGUAGE = currentProperty.Language_code;
                            // Rows.Add here has the same effect as the typed
                            // AddCONCEPT_PROPERTYRow used elsewhere.
                            dataSet.CONCEPT_PROPERTY.Rows.Add(deleteConceptProperty);
                            deleteConceptProperty.AcceptChanges();
                            deleteConceptProperty.Delete();
                        }
                    }
                }

                #region Starting to delete from DB
                try
                {
                    CodingSystemsDAL.UpdateData(dataSet);
                }
                catch (SqlException sqlEx)
                {
                    if (sqlEx.State > 9)
                        throw new FaultException<CustomException>(new CustomException((ExceptionType)sqlEx.State));
                    throw new FaultException<UnexpectedError>(new UnexpectedError());
                }
                catch
                {
                    throw new FaultException<UnexpectedError>(new UnexpectedError());
                }
                #endregion

                #region notify
                foreach (ConceptId part in concept_id)
                {                   
                    // Every id in concept_id is notified, including concepts for which no property
                    // row was built.
                    CTSEdit.NotificationManager.Notification.NotifyCodeSystem(part.CodeSystem_id, DateTime.Now, OperationType.update);                   
                }
                #endregion
            }
            finally
            {
                if (logger.IsExitEnabled)
                {

                    logger.Exit(MethodInfo.GetCurrentMethod(),  DateTime.UtcNow, startTime );
                }
            }
        }
        /// <summary>
        /// Deletes designations, matched by value, language and preferred flag under the fixed
        /// "textualPresentation" and "text/plain" codes used when they were inserted.
        /// </summary>
        public void DeleteConceptDesignation(List<ConceptId> concept_id, List<List<ConceptDesignation>> designations)
        {            
            #region for trace
            DateTime startTime = DateTime.UtcNow;
            if (logger.IsEntryEnabled)
            {
                logger.Entry(MethodInfo.GetCurrentMethod(), startTime);
            }
            #endregion

            try
            {
                if (concept_id == null || concept_id.Count == 0)
                    throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("concept_id"));
                if (designations == null || designations.Count == 0)
                    throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("designations"));
                if (concept_id.Count != designations.Count)
                    throw new FaultException<UnexpectedNumberOfAttributes>(new UnexpectedNumberOfAttributes());

               
                ConceptProperty dataSet = new ConceptProperty();
                for (int i = 0; i < concept_id.Count; i++)
                {
                    //if a concept doesn't have designations, is not necesarry to put those in collection
                    if (designations[i] != null && designations[i].Count != 0)
                    {
                        foreach (ConceptDesignation designation in designations[i])
                        {
                            ConceptProperty.CONCEPT_PROPERTYRow deleteDesignation = dataSet.CONCEPT_PROPERTY.NewCONCEPT_PROPERTYRow();
                            deleteDesignation.CODING_SYSTEM_ID = concept_id[i].CodeSystem_id;
                            deleteDesignation.CONCEPT_CODE = concept_id[i].Concept_code;
                            deleteDesignation.PROPERTY_VALUE = designation.Designation;
                            deleteDesignation.LANGUAGE = designation.Language_code;
                            // IS_PREFERRED is among the matched columns, so the caller must pass
                            // the preferred flag as it was stored.
                            deleteDesignation.IS_PREFERRED = designation.PreferredForLanguage;
                            deleteDesignation.PROPERTY = "textualPresentation";
                            deleteDesignation.PRESENTATION_FORMAT = "text/plain";
                            dataSet.CONCEPT_PROPERTY.Rows.Add(deleteDesignation);
                            deleteDesignation.AcceptChanges();
                            deleteDesignation.Delete();
                        }
                    }
                }

                #region Starting to delete from DB
                try
                {
                    CodingSystemsDAL.UpdateData(dataSet);
                }
                catch (SqlException sqlEx)
                {
                    if (sqlEx.State > 9)
                        throw new FaultException<CustomException>(new CustomException((ExceptionType)sqlEx.State));
                    throw new FaultException<UnexpectedError>(new UnexpectedError());
                }
                catch
                {
                    throw new FaultException<UnexpectedError>(new UnexpectedError());
                }

                #endregion

                #region notify
                foreach (ConceptId part in concept_id)
                {
                    CTSEdit.NotificationManager.Notification.NotifyCodeSystem(part.CodeSystem_id, DateTime.Now, OperationType.update);                    
                }
                #endregion
            }
            finally
            {
                if (logger.IsExitEnabled)
                {

                    logger.Exit(MethodInfo.GetCurrentMethod(),  DateTime.UtcNow, startTime );
                }
            }
        }
        /// <summary>
        /// Deletes relations. CODING_SCHEME_ID comes from the owning concept, and source and target
        /// come from each relationship, so both ids are required on every entry. This matches how
        /// the concept inserts built relation rows, with both version columns set to 0.
        /// </summary>
        public void DeleteConceptAssociation(List<ConceptId> concept_id, List<List<ConceptRelationship>> relationships)
        {            
            #region for trace
            DateTime startTime = DateTime.UtcNow;
            if (logger.IsEntryEnabled)
            {
                logger.Entry(MethodInfo.GetCurrentMethod(), startTime);
            }
            #endregion

            try
            {
                if (concept_id == null)
                    throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("concept_id"));
                if (concept_id.Count == 0)
                    throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("concept_id"));
                if (relationships == null || relationships.Count == 0)
                    throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("relationships"));
                if (concept_id.Count != relationships.Count)
                    throw new FaultException<UnexpectedNumberOfAttributes>(new UnexpectedNumberOfAttributes());
                
                Relation dataSet = new Relation();
                for (int i = 0; i < concept_id.Count; i++)
                {
                    //if a concept doesn't have associations, is not necesarry to put those in collection
                    if (relationships[i] == null || relationships[i].Count == 0)
                        continue;
                    foreach (ConceptRelationship relationship_code in relationships[i])
                    {
                        Relation.RELATIONRow deleteAssociation = dataSet.RELATION.NewRELATIONRow();
                        deleteAssociation.CODING_SCHEME_ID = concept_id[i].CodeSystem_id;
                        deleteAssociation.ASSOCIATION = relationship_code.Relationship_code;
                        deleteAssociation.FIRST_VERSION = 0;
                        deleteAssociation.LAST_VERSION = 0;
                        deleteAssociation.SOURCE_CONCEPT_CODE = relationship_code.SourceConcept_id.Concept_code;
                        deleteAssociation.SOURCE_CS_ID = relationship_code.SourceConcept_id.CodeSystem_id;
                        deleteAssociation.TARGET_CONCEPT_CODE = relationship_code.TargetConcept_id.Concept_code;
                        deleteAssociation.TARGET_CS_ID = relationship_code.TargetConcept_id.CodeSystem_id;
                        dataSet.RELATION.AddRELATIONRow(deleteAssociation);
                        deleteAssociation.AcceptChanges();
                        deleteAssociation.Delete();
                    }
                }
                #region Starting to delete from DB
                try
                {
                    CodingSystemsDAL.UpdateData(dataSet);
                }
                catch (SqlException sqlEx)
                {
                    if (sqlEx.State > 9)
                        throw new FaultException<CustomException>(new CustomException((ExceptionType)sqlEx.State));

                    throw new FaultException<UnexpectedError>(new UnexpectedError());
                }
                catch
                {
                    throw new FaultException<UnexpectedError>(new UnexpectedError());
                }

                #endregion
                #region notify
                foreach (ConceptId part in concept_id)
                {                    
                    CTSEdit.NotificationManager.Notification.NotifyCodeSystem(part.CodeSystem_id, DateTime.Now, OperationType.update);                    
                }
                #endregion
            }
            finally
            {
                if (logger.IsExitEnabled)
                {

                    logger.Exit(MethodInfo.GetCurrentMethod(),  DateTime.UtcNow, startTime );
                }
            }
        }      

       #region verify if exist relation or attributes - not verified because procedure is an "update"

        /// <summary>
        /// Replaces the endpoints and qualifiers of existing relations. Each qualifying
        /// relationship gives one relation row, holding the new source and target plus the old ones
        /// as OLD_ columns, and one qualifier row per new qualifier value. Both tables are marked
        /// Modified, then the relations are written, and only after that are the keys copied to the
        /// qualifier rows and the qualifiers written.
        /// </summary>
        public void UpdateConceptAssociation(List<ConceptId> concept_id, List<List<ConceptRelationship>> relationshipsOld, List<List<ConceptRelationship>> relationshipsNew)
        {            
            #region for trace
            DateTime startTime = DateTime.UtcNow;
            if (logger.IsEntryEnabled)
            {
                logger.Entry(MethodInfo.GetCurrentMethod(), startTime);
            }
            #endregion

            try
            {
                if (concept_id == null)
                    throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("concept_id"));
                if (concept_id.Count == 0)
                    throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("concept_id"));
                if (relationshipsNew == null || relationshipsNew.Count == 0)
                    throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("relationshipsNew"));
                if (relationshipsOld == null || relationshipsOld.Count == 0)
                    throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("relationshipsOld"));
                if (concept_id.Count != relationshipsOld.Count || relationshipsOld.Count != relationshipsNew.Count)
                    throw new FaultException<UnexpectedNumberOfAttributes>(new UnexpectedNumberOfAttributes());
               
                Relation dataSetRelation = new Relation();
                ConceptAssociationsToCMultiAttrib dataSetConceptMultiAttr = new ConceptAssociationsToCMultiAttrib();
                // For each qualifier row, the position of its relation row: the relation row is
                // added right after its qualifiers, and its key is known only once it is written.
                List<int> relationIndex = new List<int>();

                for (int i = 0; i < concept_id.Count; i++)
                {
                    // A null or empty old list for a concept adds nothing. Otherwise
                    // relationshipsNew[i] is read at each index of the old list, so it must hold
                    // at least as many entries.
                    if (relationshipsOld[i] == null || relationshipsOld[i].Count == 0)
                        continue;
                    for (int j = 0; j < relationshipsOld[i].Count; j++)
                    {
                        // Only relationships whose old entry has both a source and a target id,
                        // and which has qualifiers, produce rows.
                        if (relationshipsOld[i][j].SourceConcept_id != null && relationshipsOld[i][j].TargetConcept_id != null)
                        {
                            //if exist Qualifier in relation to update
                            if (relationshipsOld[i][j].RelationQualifiers != null && relationshipsOld[i][j].RelationQualifiers.Count > 0)
                            {
                                // The new relationship must have a non-null qualifier list with
                                // exactly as many values as the old one. Only the new values are
                                // stored; the old qualifier values are not read.
                                if (relationshipsOld[i][j].RelationQualifiers.Count != relationshipsNew[i][j].RelationQualifiers.Count)
                                    throw new FaultException<UnexpectedNumberOfAttributes>(new UnexpectedNumberOfAttributes());
                                //pair RELATION and relationQualifiers pe ASOCIATION_NAME
                                for (int q = 0; q < relationshipsOld[i][j].RelationQualifiers.Count; q++)
                                {
                                    ConceptAssociationsToCMultiAttrib.CONCEPT_ASSOCIATIONS_TO_C_MULTI_ATTRIBUTERow newBelongToAssociation = dataSetConceptMultiAttr.CONCEPT_ASSOCIATIONS_TO_C_MULTI_ATTRIBUTE.NewCONCEPT_ASSOCIATIONS_TO_C_MULTI_ATTRIBUTERow();
                                    newBelongToAssociation.ASSOCIATION_QUALIFIER_VALUE = null;
                                    newBelongToAssociation.ATTRIBUTE_NAME = "qualifiers";
                                    newBelongToAssociation.ATTRIBUTE_VALUE = relationshipsNew[i][j].RelationQualifiers[q];
                                    newBelongToAssociation.CODING_SCHEME_ID = concept_id[i].CodeSystem_id;
                                    newBelongToAssociation.DATA_TYPE = "text_plain";

                                    // The current relation row count is the index that this
                                    // relationship's relation row will get once it is added below.
                                    // Example: a first relationship with two qualifiers records
                                    // [0, 0] and becomes row 0, and a second with one qualifier
                                    // appends 1, giving [0, 0, 1].
                                    relationIndex.Add(dataSetRelation.RELATION.Rows.Count);
                                    dataSetConceptMultiAttr.CONCEPT_ASSOCIATIONS_TO_C_MULTI_ATTRIBUTE.AddCONCEPT_ASSOCIATIONS_TO_C_MULTI_ATTRIBUTERow(newBelongToAssociation);
                                }

                                Relation.RELATIONRow newBelongsToAssociation = dataSetRelation.RELATION.NewRELATIONRow();
                                newBelongsToAssociation.CODING_SCHEME_ID = concept_id[i].CodeSystem_id;
                                // The relationship code is taken from the old entry, so an update
                                // can move a relation's endpoints but not change which association
                                // it belongs to.
                                newBelongsToAssociation.ASSOCIATION = relationshipsOld[i][j].Relationship_code;
                                newBelongsToAssociation.FIRST_VERSION = 0;
                                newBelongsToAssociation.LAST_VERSION = 0;
                                newBelongsToAssociation.SOURCE_CONCEPT_CODE = relationshipsNew[i][j].SourceConcept_id.Concept_code;
                                newBelongsToAssociation.SOURCE_CS_ID = relationshipsNew[i][j].SourceConcept_id.CodeSystem_id;
                                newBelongsToAssociation.TARGET_CONCEPT_CODE = relationshipsNew[i][j].TargetConcept_id.Concept_code;
                                newBelongsToAssociation.TARGET_CS_ID = relationshipsNew[i][j].TargetConcept_id.CodeSystem_id;
                                newBelongsToAssociation.OLD_SOURCE_CONCEPT_CODE = relationshipsOld[i][j].SourceConcept_id.Concept_code;
                                newBelongsToAssociation.OLD_SOURCE_CS_ID = relationshipsOld[i][j].SourceConcept_id.CodeSystem_id;
                                newBelongsToAssociation.OLD_TARGET_CONCEPT_CODE = relationshipsOld[i][j].TargetConcept_id.Concept_code;
                                newBelongsToAssociation.OLD_TARGET_CS_ID = relationshipsOld[i][j].TargetConcept_id.CodeSystem_id;
                                dataSetRelation.RELATION.AddRELATIONRow(newBelongsToAssociation);
                            }
                        }

                    }
                }

                // Both DataSets are accepted and then each row's column is assigned to itself,
                // which turns every row from Unchanged to Modified. Without this, the write would
                // see them as Added rows, and the qualifier rows would lack keys.
                dataSetConceptMultiAttr.AcceptChanges();
                dataSetRelation.AcceptChanges();

                foreach (Relation.RELATIONRow currentRow in dataSetRelation.RELATION)
                {
                    currentRow.CODING_SCHEME_ID = currentRow.CODING_SCHEME_ID;
                }

                foreach (ConceptAssociationsToCMultiAttrib.CONCEPT_ASSOCIATIONS_TO_C_MULTI_ATTRIBUTERow currentRow in dataSetConceptMultiAttr.CONCEPT_ASSOCIATIONS_TO_C_MULTI_ATTRIBUTE)
                {
                    currentRow.ATTRIBUTE_NAME = currentRow.ATTRIBUTE_NAME;
                }

                #region Starting to update in DB
                try
                {
                    // The relations are written first: the update hands each relation's
                    // MULTIATTRIBUTES_KEY back, and its new qualifiers are stored under that key.
                    CodingSystemsDAL.UpdateData(dataSetRelation);
                    // The qualifier rows are in the order they were added, so position q in the
                    // table matches relationIndex[q]. Example: with relationIndex [0, 0, 1],
                    // qualifiers 0 and 1 take the key of relation row 0 and qualifier 2 takes that
                    // of row 1.
                    for (int q = 0; q < relationIndex.Count; q++)
                        dataSetConceptMultiAttr.CONCEPT_ASSOCIATIONS_TO_C_MULTI_ATTRIBUTE[q].MULTI_ATTRIBUTES_KEY = dataSetRelation.RELATION.Rows[relationIndex[q]]["MULTIATTRIBUTES_KEY"].ToString();
                    CodingSystemsDAL.UpdateData(dataSetConceptMultiAttr);
                }
                catch (SqlException sqlEx)
                {
                    if (sqlEx.State > 9)
                        throw new FaultException<CustomException>(new CustomException((ExceptionType)sqlEx.State));

                    throw new FaultException<UnexpectedError>(new UnexpectedError());
                }
                catch
                {
                    throw new FaultException<UnexpectedError>(new UnexpectedError());
                }
                #endregion

                #region notify
                foreach (ConceptId part in concept_id)
                {
                    CTSEdit.NotificationManager.Notification.NotifyCodeSystem(part.CodeSystem_id, DateTime.Now, OperationType.update);
                }
                #endregion
            }
            finally
            {
                if (logger.IsExitEnabled)
                {

                    logger.Exit(MethodInfo.GetCurrentMethod(), DateTime.UtcNow, startTime);
                }
            }
        }
        #endregion

        #endregion

        #region CodeSystem members

        /// <summary>
        /// Inserts code systems and their attributes. Items flagged new get a CODE_SYSTEM row.
        /// Every item, new or not, gets one ATTRIBUTE row per supported language, MIME type,
        /// property, relation qualifier and relation. After a single write, each item is notified
        /// as created or updated according to its flag.
        /// </summary>
        public void InsertCodeSystemOrAttribute(List<CodeSystemInfo> codeSystem, List<bool> isNew)
        {
            #region for trace
            DateTime startTime = DateTime.UtcNow;
            if (logger.IsEntryEnabled)
            {
                logger.Entry(MethodInfo.GetCurrentMethod(), startTime);
            }
            #endregion

            try
            {
                if (codeSystem == null)
                    throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("codeSystem"));
                if (codeSystem.Count == 0)
                    throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("codeSystem"));

                CodingSystem dataSet = new CodingSystem();

                for (int i = 0; i < codeSystem.Count; i++)
                {
                    // isNew is indexed in step with codeSystem, so it must have an entry for every
                    // code system.
                    if (isNew[i])
                    {
                        // A new code system must list at least one supported language, because the
                        // first one becomes its default language.
                        if (codeSystem[i].SupportedLanguages == null || codeSystem[i].SupportedLanguages.Count == 0)
                            throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("supportedLanguage"));
                       
                        CodingSystem.CODE_SYSTEMRow newCodeSystem = dataSet.CODE_SYSTEM.NewCODE_SYSTEMRow();
                        newCodeSystem.CODE_SYSTEM_ID = codeSystem[i].CodeSystem.CodeSystem_id;
                        newCodeSystem.CODE_SYSTEM_NAME = codeSystem[i].CodeSystem.CodeSystem_name;
                        newCodeSystem.COPYRIGHT = codeSystem[i].CodeSystem.Copyright;
                        // Only the first listed version and the first supported language are
                        // stored on the code system row. A list such as ["2", "1"] stores version
                        // "2".
                        newCodeSystem.REPRESENTS_VERSION = codeSystem[i].CodeSystem.CodeSystem_versions[0];
                        newCodeSystem.FULL_NAME = codeSystem[i].FullName;
                        newCodeSystem.DEFAULT_LANGUAGE = codeSystem[i].SupportedLanguages[0];
                        dataSet.CODE_SYSTEM.AddCODE_SYSTEMRow(newCodeSystem);
                    }

                    // Attribute rows are added whether or not the code system is new, so an
                    // existing system gains the given languages, MIME types, properties,
                    // qualifiers and relations as extra attributes.
                    if (codeSystem[i].SupportedLanguages != null && codeSystem[i].SupportedLanguages.Count != 0)
                    {
                        foreach (String language in codeSystem[i].SupportedLanguages)
                        {
                            CodingSystem.ATTRIBUTERow newAttribute = dataSet.ATTRIBUTE.NewATTRIBUTERow();
                            newAttribute.CODE_SYSTEM_ID = codeSystem[i].CodeSystem.CodeSystem_id;
                            // The attribute kind is stored as the enum member's name, so renaming
                            // a CodeSystemAttribute member changes the NAME value written, and
                            // later lookups by NAME no longer find earlier rows.
                            newAttribute.NAME = CodeSystemAttribute.SupportedLanguage.ToString();
                            newAttribute.CODE = language;
                            dataSet.ATTRIBUTE.AddATTRIBUTERow(newAttribute);
                        }
                    }

                    if (codeSystem[i].SupportedMimeTypes != null && codeSystem[i].SupportedMimeTypes.Count != 0)
                    {
                        foreach (String mimetype in codeSystem[i].SupportedMimeTypes)
                        {
                            CodingSystem.ATTRIBUTERow newAttribute = dataSet.ATTRIBUTE.NewATTRIBUTERow();
                            newAttribute.CODE_SYSTEM_ID = codeSystem[i].CodeSystem.CodeSystem_id;
                            newAttribute.NAME = CodeSystemAttribute.SupportedMimetype.ToString();
                            newAttribute.CODE = mimetype;
                            dataSet.ATTRIBUTE.AddATTRIBUTERow(newAttribute);
                        }
                    }

                    if (codeSystem[i].SupportedProperties != null && codeSystem[i].SupportedProperties.Count != 0)
                    {
                        foreach (String property in codeSystem[i].SupportedProperties)
                        {
                            CodingSystem.ATTRIBUTERow newAttribute = dataSet.ATTRIBUTE.NewATTRIBUTERow();
                            newAttribute.CODE_SYSTEM_ID = codeSystem[i].CodeSystem.CodeSystem_id;
                            newAttribute.NAME = CodeSystemAttribute.SupportedProperty.ToString();
                            newAttribute.CODE = property;
                            dataSet.ATTRIBUTE.AddATTRIBUTERow(newAttribute);
                        }
                    }

                    if (codeSystem[i].SupportedRelationQualifiers != null && codeSystem[i].SupportedRelationQualifiers.Count != 0)
                    {
                        foreach (String qualifier in codeSystem[i].SupportedRelationQualifiers)
                        {
                            CodingSystem.ATTRIBUTERow newAttribute = dataSet.ATTRIBUTE.NewATTRIBUTERow();
                            newAttribute.CODE_SYSTEM_ID = codeSystem[i].CodeSystem.CodeSystem_id;
                            newAttribute.NAME = CodeSystemAttribute.AssociationQualifiers.ToString();
                            newAttribute.CODE = qualifier;
                            dataSet.ATTRIBUTE.AddATTRIBUTERow(newAttribute);
                        }
                    }

                    if (codeSystem[i].SupportedRelations != null && codeSystem[i].SupportedRelations.Count != 0)
                    {
                        foreach (String association in codeSystem[i].SupportedRelations)
                        {
                            CodingSystem.ATTRIBUTERow newAttribute = dataSet.ATTRIBUTE.NewATTRIBUTERow();
                            newAttribute.CODE_SYSTEM_ID = codeSystem[i].CodeSystem.CodeSystem_id;
                            newAttribute.NAME = CodeSystemAttribute.SupportedAssociation.ToString();
                            newAttribute.CODE = association;
                            dataSet.ATTRIBUTE.AddATTRIBUTERow(newAttribute);
                        }
                    }

                }

                try
                {
                    CodingSystemsDAL.UpdateData(dataSet);
                }
                catch (SqlException sqlEx)
                {
                    if (sqlEx.State > 9)
                        throw new FaultException<CustomException>(new CustomException((ExceptionType)sqlEx.State));
                    throw new FaultException<UnexpectedError>(new UnexpectedError());
                }
                catch
                {
                    throw new FaultException<UnexpectedError>(new UnexpectedError());
                }

                #region notify
                int i2 = 0;
                foreach (CodeSystemInfo part in codeSystem)
                {
                    try
                    {
                        // i2 keeps isNew aligned with the foreach over codeSystem. A failed
                        // notification is swallowed, so the remaining items are still notified and
                        // the call succeeds.
                        CTSEdit.NotificationManager.Notification.NotifyCodeSystem(part.CodeSystem.CodeSystem_id, DateTime.Now, isNew[i2] ? OperationType.create : OperationType.update);
                    }
                    catch
                    {
                    }

                    i2++;
                }
                #endregion
            }
            finally
            {
                if ( logger.IsExitEnabled)
                {

                    logger.Exit( MethodInfo.GetCurrentMethod(),  DateTime.UtcNow, startTime );
                }
            }
        }
        public void UpdateCodeSystem(List<CodeSystemIdAndVersions> codeSystem, List<string> codeSystemDescription, List<string> fullName)
        {
            #region for trace
            DateTime startTime = DateTime.UtcNow;
            if (logger.IsEntryEnabled)
            {
                logger.Entry(MethodInfo.GetCurrentMethod(), startTime);
            }
            #endregion

            try
            {
                if (codeSystem == null)
                    throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("codeSystem"));
                if (codeSystem.Count == 0)
                    throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("codeSystem"));
                // The descriptions and full names must each match codeSystem in length, pairing by
                // index.
                if (codeSystem.Count != codeSystemDescription.Count || codeSystemDescription.Count != fullName.Count)
                    throw new FaultException<UnexpectedNumberOfAttributes>(new UnexpectedNumberOfAttributes());
                

                CodingSystem dataSet = new CodingSystem();
                for (int i = 0; i < codeSystem.Count; i++)
                {
                    CodingSystem.CODE_SYSTEMRow newCodeSystem = dataSet.CODE_SYSTEM.NewCODE_SYSTEMRow();
                    newCodeSystem.CODE_SYSTEM_ID = codeSystem[i].CodeSystem_id;
                    dataSet.CODE_SYSTEM.AddCODE_SYSTEMRow(newCodeSystem);
                }

                dataSet.AcceptChanges();
                for (int i = 0; i < dataSet.CODE_SYSTEM.Rows.Count; i++)
                {
                    CodingSystem.CODE_SYSTEMRow row = (CodingSystem.CODE_SYSTEMRow)dataSet.CODE_SYSTEM.Rows[i];
                    row.CODE_SYSTEM_NAME = codeSystem[i].CodeSystem_name;
                    row.COPYRIGHT = codeSystem[i].Copyright;
                    // Only the first entry of CodeSystem_versions is written, so each item needs
                    // at least one version.
                    row.REPRESENTS_VERSION = codeSystem[i].CodeSystem_versions[0];
                    row.DESCRIPTION = codeSystemDescription[i];
                    row.FULL_NAME = fullName[i];
                }

                try
                {
                    CodingSystemsDAL.UpdateData(dataSet);
                }
                catch (SqlException sqlEx)
                {
                    if (sqlEx.State > 9)
                        throw new FaultException<CustomException>(new CustomException((ExceptionType)sqlEx.State));
                    throw new FaultException<UnexpectedError>(new UnexpectedError());
                }

                #region notify
                foreach (CodeSystemIdAndVersions part in codeSystem)
                {
                    try
                    {                       
                        // Here too each notification failure is swallowed, and the update counts
                        // as done.
                        CTSEdit.NotificationManager.Notification.NotifyCodeSystem(part.CodeSystem_id, DateTime.Now, OperationType.update);                   
                    }
                    catch
                    {
                    }
                }
                #endregion
            }
            finally
            {
                if (logger.IsExitEnabled)
                {

                    logger.Exit(MethodInfo.GetCurrentMethod(),  DateTime.UtcNow, startTime );
                }
            }
        }
        /// <summary>
        /// Changes code system attribute values by position. For attribute[i][j] the old value
        /// attributeOldValue[i][j] is replaced by attributeNewValue[i][j]; each row carries NAME,
        /// CODE (new) and OLD_CODE (old) and stays in the Added state.
        /// </summary>
        public void UpdateCodeSystemAttribute(List<string> codeSystemID, List<List<CodeSystemAttribute>> attribute, List<List<string>> attributeOldValue, List<List<string>> attributeNewValue)
        {
            #region for trace
            DateTime startTime = DateTime.UtcNow;
            if (logger.IsEntryEnabled)
            {
                logger.Entry(MethodInfo.GetCurrentMethod(), startTime);
            }
            #endregion

            try
            {
                if (codeSystemID == null)
                    throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("codeSystemID"));
                if (codeSystemID.Count == 0)
                    throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("codeSystemID"));
                if (codeSystemID.Count != attribute.Count || attribute.Count != attributeOldValue.Count || attributeOldValue.Count != attributeNewValue.Count)
                    throw new FaultException<UnexpectedNumberOfAttributes>(new UnexpectedNumberOfAttributes());
                

                CodingSystem dataSet = new CodingSystem();

                for (int i = 0; i < codeSystemID.Count; i++)
                {
                    for (int j = 0; j < attribute[i].Count; j++)
                    {
                        // This length check runs inside the inner loop, so it is made only for
                        // code systems with at least one attribute. It also doesn't check that the
                        // value lists are as long as attribute[i].
                        if (attributeNewValue[i].Count != attributeOldValue[i].Count)
                            throw new FaultException<UnexpectedNumberOfAttributes>(new UnexpectedNumberOfAttributes());
                        CodingSystem.ATTRIBUTERow newAttribute = dataSet.ATTRIBUTE.NewATTRIBUTERow();
                        newAttribute.CODE_SYSTEM_ID = codeSystemID[i];
                        newAttribute.NAME = attribute[i][j].ToString();
                        newAttribute.CODE = attributeNewValue[i][j];
                        newAttribute.OLD_CODE = attributeOldValue[i][j];
                        dataSet.ATTRIBUTE.AddATTRIBUTERow(newAttribute);
                    }
                }

                try
                {
                    CodingSystemsDAL.UpdateData(dataSet);
                }
                catch (SqlException sqlEx)
                {
                    if (sqlEx.State > 9)
                        throw new FaultException<CustomException>(new CustomException((ExceptionType)sqlEx.State));
                    throw new FaultException<UnexpectedError>(new UnexpectedError());
                }
                catch
                {
                    throw new FaultException<UnexpectedError>(new UnexpectedError());
                }

                #region notify
                foreach (string id in codeSystemID)
                {
                    try
                    {                       
                        CTSEdit.NotificationManager.Notification.NotifyCodeSystem(id, DateTime.Now, OperationType.update);                        
                    }
                    catch { }
                }
                #endregion
            }
            finally
            {
                if (logger.IsExitEnabled)
                {

                    logger.Exit(MethodInfo.GetCurrentMethod(), DateTime.UtcNow, startTime);
                }
            }
        }

        /// <summary>
        /// Delete from CODE_SYSTEM table the code system given for void parameterer 
        /// </summary>
        public void DeleteCodeSystem(List<string> codeSystemID)
        {            
            #region for trace
            DateTime startTime = DateTime.UtcNow;
            if (logger.IsEntryEnabled)
            {
                logger.Entry(MethodInfo.GetCurrentMethod(), startTime);
            }
            #endregion

            try
            {               

                if (codeSystemID == null)
                    throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("codeSystemID"));
                if (codeSystemID.Count == 0)
                    throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("codeSystemID"));

                // Each code system becomes a Deleted row carrying only its id. Notifications are
                // sent with the delete operation type, one per id, and failures among them are
                // swallowed.
                CodingSystem dataSet = new CodingSystem();
                for (int i = 0; i < codeSystemID.Count; i++)
                {
                    CodingSystem.CODE_SYSTEMRow deleteCodeSystem = dataSet.CODE_SYSTEM.NewCODE_SYSTEMRow();
                    deleteCodeSystem.CODE_SYSTEM_ID = codeSystemID[i];
                    dataSet.CODE_SYSTEM.AddCODE_SYSTEMRow(deleteCodeSystem);
                    deleteCodeSystem.AcceptChanges();
                    deleteCodeSystem.Delete();
                }

                try
                {
                    CodingSystemsDAL.UpdateData(dataSet);
                }
                catch (SqlException sqlEx)
                {
                    if (sqlEx.State > 9)
                        throw new FaultException<CustomException>(new CustomException((ExceptionType)sqlEx.State));
                    throw new FaultException<UnexpectedError>(new UnexpectedError());
                }
                catch
                {
                    throw new FaultException<UnexpectedError>(new UnexpectedError());
                }

                #region notify
                foreach (string id in codeSystemID)
                {
                    try
                    {                        
                        CTSEdit.NotificationManager.Notification.NotifyCodeSystem(id, DateTime.Now, OperationType.delete);                       
                    }
                    catch { }
                }
                #endregion
            }
            finally
            {
                if (logger.IsExitEnabled)
                {

                    logger.Exit(MethodInfo.GetCurrentMethod(),  DateTime.UtcNow, startTime );
                }
            }
        }

        /// <summary>
        /// Delete from ATTRIBUTE table the given attributes of the code systems
        /// </summary>
        public void DeleteCodeSystemAttribute(List<string> codeSystemID, List<List<CodeSystemAttribute>> attribute, List<List<string>> attributeValue)
        {            
            #region for trace
            DateTime startTime = DateTime.UtcNow;
            if (logger.IsEntryEnabled)
            {
                logger.Entry(MethodInfo.GetCurrentMethod(), startTime);
            }

            #endregion

            try
            {
                if (codeSystemID == null)
                    throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("codeSystemID"));
                if (codeSystemID.Count == 0)
                    throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("codeSystemID"));
                if (attribute == null || attribute.Count == 0)
                    throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("attribute"));
                if (attributeValue == null || attributeValue.Count == 0)
                    throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("attributeValue"));
                if (codeSystemID.Count != attribute.Count || attribute.Count != attributeValue.Count)
                    throw new FaultException<UnexpectedNumberOfAttributes>(new UnexpectedNumberOfAttributes());
               

                // Each (code system, attribute kind, value) triple becomes a Deleted ATTRIBUTE
                // row. NAME is the enum member's name, matching the form
                // InsertCodeSystemOrAttribute stores.
                CodingSystem dataSet = new CodingSystem();
                for (int i = 0; i < codeSystemID.Count; i++)
                {
                    for (int j = 0; j < attribute[i].Count; j++)
                    {
                        CodingSystem.ATTRIBUTERow deleteNewAttribute = dataSet.ATTRIBUTE.NewATTRIBUTERow();
                        deleteNewAttribute.CODE_SYSTEM_ID = codeSystemID[i];
                        deleteNewAttribute.NAME = attribute[i][j].ToString();
                        deleteNewAttribute.CODE = attributeValue[i][j];
                        dataSet.ATTRIBUTE.AddATTRIBUTERow(deleteNewAttribute);
                        deleteNewAttribute.AcceptChanges();
                        deleteNewAttribute.Delete();
                    }
                }

                try
                {
                    CodingSystemsDAL.UpdateData(dataSet);
                }
                catch (SqlException sqlEx)
                {
                    if (sqlEx.State > 9)
                    {
                        // For IM_CodeReferenceMismatch alone, the SQL message is passed into the
                        // fault along with the code; other mapped states send the code only.
                        if (sqlEx.State == (int)ExceptionType.IM_CodeReferenceMismatch)
                            throw new FaultException<CustomException>(new CustomException((ExceptionType)sqlEx.State, sqlEx.Message));
                        throw new FaultException<CustomException>(new CustomException((ExceptionType)sqlEx.State));
                    }
                    throw new FaultException<UnexpectedError>(new UnexpectedError());
                }
                catch
                {
                    throw new FaultException<UnexpectedError>(new UnexpectedError());
                }
                #region notify
                foreach (string id in codeSystemID)
                {
                    try
                    {                        
                        CTSEdit.NotificationManager.Notification.NotifyCodeSystem(id, DateTime.Now, OperationType.update);                        
                    }
                    catch { }
                }
                #endregion
            }
            finally
            {
                if (logger.IsExitEnabled)
                {

                    logger.Exit(MethodInfo.GetCurrentMethod(),  DateTime.UtcNow, startTime );
                }
            }
        }
        #endregion

        #region  Private methods

        /// <summary>
        /// Two ids are the same concept when they are the same reference, including both null.
        /// Otherwise both must be non-null, with equal code system ids and concept codes ignoring
        /// case.
        /// </summary>
        private bool IdenticalConcept(ConceptId c1, ConceptId c2)
        {
            #region for trace
            DateTime startTime = DateTime.UtcNow;
            if (logger.IsEntryEnabled)
            {
                logger.Entry(MethodInfo.GetCurrentMethod(), startTime);
            }
            #endregion

            try
            {
                if (c1 == c2)
                    return true;
                if (c1 == null || c2 == null)
                    return false;
                // String.Compare with ignoreCase uses the current culture, so "ABC" and "abc"
                // match. The result can depend on the culture the service runs under.
                if (String.Compare(c1.CodeSystem_id, c2.CodeSystem_id, true) != 0)
                    return false;
                if (String.Compare(c1.Concept_code, c2.Concept_code, true) != 0)
                    return false;

                return true;
            }
            finally
            {
                if ( logger.IsExitEnabled)
                {

                    logger.Exit( MethodInfo.GetCurrentMethod(),  DateTime.UtcNow, startTime );
                }
            }
        }

        /// <summary>
        /// Gets the list of value sets to be modified
        /// </summary>
        private List<string> GetValueSetsToBeModified(List<CompleteCodedConceptDescription> concept, List<bool> isNew)
        {
            #region for trace
            DateTime startTime = DateTime.UtcNow;
            if (logger.IsEntryEnabled)
            {
                logger.Entry(MethodInfo.GetCurrentMethod(), startTime);
            }
            #endregion

            try
            {
                // Finds value sets that may depend on the given concepts, by running one query per
                // relation and one per concept. A single parameter row is reused: it is added, the
                // query runs, and it is removed again, so the parameter table holds exactly one
                // row during each query.
                ValueSetsParam dsParameters = new ValueSetsParam();
                ValueSetsParam.ParametersRow paramRow = dsParameters.Parameters.NewParametersRow();
                List<string> result = new List<string>();

                try
                {
                    foreach (CompleteCodedConceptDescription c in concept)
                    {
                        paramRow.CodeSystemId = c.Concept_id.CodeSystem_id;
                        if (c.SourceFor != null && c.SourceFor.Count > 0)
                        {
                            foreach (ConceptRelationship relationship in c.SourceFor)
                            {
                                // SourceFor entries without a relationship code are skipped;
                                // TargetOf entries below are queried even then.
                                if (String.IsNullOrEmpty(relationship.Relationship_code))
                                    continue;

                                paramRow.RelationName = relationship.Relationship_code;
                                // For a relation where the concept is the source, the query names
                                // the relation and its target concept. For TargetOf it names the
                                // relation and its source concept, and the last query names the
                                // concept itself with no relation.
                                paramRow.ConceptCode = relationship.TargetConcept_id.Concept_code;

                                dsParameters.Parameters.AddParametersRow(paramRow);

                                //get relations
                                try
                                {
                                    ValueSets dsValueSets = CodingSystemsDAL.GetData<ValueSets, ValueSetsParam>(dsParameters);
                                    if (dsValueSets.ValueSet.Rows != null && dsValueSets.ValueSet.Rows.Count > 0)
                                    {
                                        foreach (ValueSets.ValueSetRow vsRow in dsValueSets.ValueSet.Rows)
                                        {
                                            result.Add(vsRow.ValueSetId);
                                        }
                                    }
                                }
                                catch { }
                                // Removing the row detaches it, so the same row object can be
                                // added again for the next query. Without the removal the next add
                                // would be rejected.
                                dsParameters.Parameters.RemoveParametersRow(paramRow);
                            }
                        }

                        //if there are some association in witch this concept is in col target
                        if (c.TargetOf != null && c.TargetOf.Count > 0)
                        {
                            foreach (ConceptRelationship relationship in c.TargetOf)
                            {
                                paramRow.RelationName = relationship.Relationship_code;
                                paramRow.ConceptCode = relationship.SourceConcept_id.Concept_code;
                                dsParameters.Parameters.AddParametersRow(paramRow);
                                try
                                {
                                    ValueSets dsValueSets = CodingSystemsDAL.GetData<ValueSets, ValueSetsParam>(dsParameters);
                                    if (dsValueSets.ValueSet.Rows != null && dsValueSets.ValueSet.Rows.Count > 0)
                                    {
                                        foreach (ValueSets.ValueSetRow vsRow in dsValueSets.ValueSet.Rows)
                                        {
                                            result.Add(vsRow.ValueSetId);
                                        }
                                    }
                                }
                                catch { }
                                dsParameters.Parameters.RemoveParametersRow(paramRow);
                            }
                        }


                        paramRow.ConceptCode = c.Concept_id.Concept_code;
                        paramRow.RelationName = null;
                        dsParameters.Parameters.AddParametersRow(paramRow);
                        try
                        {
                            // Each query's failure is swallowed on its own, so one failed lookup
                            // only leaves out that query's value sets.
                            ValueSets dsValueSets = CodingSystemsDAL.GetData<ValueSets, ValueSetsParam>(dsParameters);
                            if (dsValueSets.ValueSet.Rows != null && dsValueSets.ValueSet.Rows.Count > 0)
                            {
                                foreach (ValueSets.ValueSetRow vsRow in dsValueSets.ValueSet.Rows)
                                {
                                    result.Add(vsRow.ValueSetId);
                                }
                            }
                        }
                        catch { }
                        dsParameters.Parameters.RemoveParametersRow(paramRow);
                    }

                    // No match gives null rather than an empty list. The caller treats both the
                    // same, skipping re-expansion.
                    if (result.Count == 0)
                        return null;

                    // Duplicates are dropped, keeping first-seen order: ["VS2", "VS1", "VS2"]
                    // becomes ["VS2", "VS1"]. Contains scans the list for each entry, so the cost
                    // grows with the square of the number of matches.
                    List<string> distinct = new List<string>();
                    foreach (string vsID in result)
                        if (!distinct.Contains(vsID))
                            distinct.Add(vsID);

                    return distinct;
                }
                catch
                {
                    // Any failure outside the per-query handlers, such as a concept without an id,
                    // also yields null instead of an exception.
                    return null;
                }
            }
            finally
            {
                if ( logger.IsExitEnabled)
                {

                    logger.Exit( MethodInfo.GetCurrentMethod(),  DateTime.UtcNow, startTime );
                }
            }
        }
        /// <summary>
        /// Thread-pool callback. The state must be the List&lt;string&gt; of value set ids queued
        /// by InsertConceptOrAttributeMethode. Each id becomes a ValueSet row marked Modified, and
        /// one UpdateData call handles all of them.
        /// </summary>
        private void ReExpandValueSets(object state)
        {
            #region for trace
            DateTime startTime = DateTime.UtcNow;
            if (logger.IsEntryEnabled)
            {
                logger.Entry(MethodInfo.GetCurrentMethod(), startTime);
            }
            #endregion

            try
            {
                List<string> valueSetsToBeModified = (List<string>)state;
                ValueSets dsValueSet = new ValueSets();
                foreach (string valueSetId in valueSetsToBeModified)
                {
                    ValueSets.ValueSetRow row = dsValueSet.ValueSet.NewValueSetRow();
                    row.ValueSetId = valueSetId;
                    dsValueSet.ValueSet.AddValueSetRow(row);
                    row.AcceptChanges();
                    // AcceptChanges followed by SetModified turns the new row into a Modified row
                    // with no other change, so the write sees it as an update of that value set.
                    row.SetModified();
                }

                try
                {
                    // No caller waits for this work, so failures are swallowed. A failed
                    // re-expansion leaves no trace beyond the exit log.
                    CodingSystemsDAL.UpdateData(dsValueSet);
                }
                catch { }
            }
            finally
            {
                if ( logger.IsExitEnabled)
                {

                    logger.Exit( MethodInfo.GetCurrentMethod(),  DateTime.UtcNow, startTime );
                }
            }
        }
        /// <summary>
        /// Writes one exception as a framed block to the Trace listeners: the header, the message,
        /// either a fault's detail or the messages of the inner exceptions, then a stack trace and
        /// the closing line. Within this class it is called only with SqlExceptions from the
        /// concept insert and delete-with-expand methods.
        /// </summary>
        private static void TraceException(Exception exception)
        {
            #region for trace
            DateTime startTime = DateTime.UtcNow;
            if (logger.IsEntryEnabled)
            {
                logger.Entry(MethodInfo.GetCurrentMethod(), startTime);
            }
            #endregion

            try
            {
                // The whole block is written under the shared lock, so two failing sessions
                // produce consecutive blocks rather than mixed lines.
                lock (_treadSync)
                {
                    Trace.WriteLine(String.Format(START_LINE, DateTime.Now));
                    Trace.WriteLine(exception.Message);
                    Type type = exception.GetType();
                    bool retriveDetail = true;
                    // For a generic FaultException the Detail property is read by reflection; when
                    // it is non-null, its type name and ToString are printed and the inner
                    // exceptions are skipped.
                    if (type.IsGenericType && exception is FaultException)
                    {
                        PropertyInfo pi = type.GetProperties().FirstOrDefault(p => p.Name == "Detail");
                        if (pi != null)
                        {
                            var detail = pi.GetValue(exception, null);
                            if (detail != null)
                            {
                                retriveDetail = false;
                                Trace.WriteLine(detail.GetType().ToString() + ": " + detail.ToString());
                            }
                        }
                    }
                    // Otherwise the inner exceptions are followed to the end, printing each
                    // message. The variable then holds the innermost one, so the stack trace
                    // printed next is that exception's.
                    while (retriveDetail && (exception.InnerException != null))
                    {
                        exception = exception.InnerException;
                        Trace.WriteLine(exception.Message);
                    }
                    Trace.WriteLine(exception.StackTrace);
                    Trace.WriteLine(END_LINE);
                }
            }
            finally
            {
                if (logger.IsExitEnabled)
                {

                    logger.Exit(MethodInfo.GetCurrentMethod(),  DateTime.UtcNow, startTime );
                }
            }
        }
        #endregion
    }
}
