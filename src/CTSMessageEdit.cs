/*
 * Implements a WCF service that edits value sets, vocabulary domains, the links between them, code
 * references and value-set inclusions by writing typed DataSets through
 * DAL.CodingSystemsDAL.UpdateData. Each edit method follows the same path. It validates its list
 * arguments and adds one row per entry to a fresh DataSet. For updates and deletes it first calls
 * AcceptChanges and then SetModified or Delete, so the row state tells the write what to do. It
 * then makes a single UpdateData call and turns SqlException and other exceptions into typed
 * FaultExceptions. The value-set methods then notify NotificationManager of the change, and
 * code-reference inserts or updates of more than ten codes also call ReExpandValueSet once the
 * write succeeds. The class keeps no instance state; the only shared state is the static lock that
 * TraceException uses to keep its logged blocks whole.
 */
using System;
using System.Diagnostics;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Collections.Generic;

using MinoTia.Tracing;
using System.Data;
using MinoTia.EVS.CTSEdit.DTO;
using MinoTia.EVS.CTSEdit;
using MinoTia.EVS.CTSEventing;
using NotificationManager = MinoTia.EVS.CTSEdit.NotificationManager;


namespace MinoTia.EVS.CTSService
{
    /// <summary>
    /// One instance per session with Multiple concurrency means calls in a session may run at once;
    /// since the class has no instance fields, those calls share only the static lock and constants
    /// below.
    /// </summary>
    [ServiceBehavior(IgnoreExtensionDataObject = true
                     , InstanceContextMode = InstanceContextMode.PerSession
                     , ConcurrencyMode = ConcurrencyMode.Multiple
                     , IncludeExceptionDetailInFaults = true
                     )]

    public class CTSMessageEdit : IMessageEdit, IEditValueSet, IEditVocabularyDomain
    {

        //Tracing variables
        private static object _treadSync = new object();
        /// <summary>
        /// Header written before each traced exception; string.Format fills {0} with DateTime.Now
        /// in day-month-year, 24-hour form.
        /// </summary>
        const string START_LINE = "**************************** {0:dd-MM-yyyy HH:mm:ss} ***************************";
        /// <summary>
        /// Footer that closes each block TraceException writes, so one exception's lines can be
        /// told apart in the log.
        /// </summary>
        const string END_LINE = "----------------------------------------------------------------------------";
        /// <summary>
        /// Inserts the new ValueSet into the Database
        /// </summary>
        /// <param name="valueSet"></param>
        /// <param name="basedOnCodeSystem_ID"></param>
        /// <param name="allCodes"></param>
        /// <param name="definingExpression"></param>
        /// <param name="description"></param>
        /// <exception cref="">When the declaration of a ValueSet is wrong</exception>
        public void InsertValueSet(
            List<MinoTia.EVS.CTSMAPI.ValueSetDescriptor> valueSet,
            List<string> basedOnCodeSystem_ID,
            List<bool> allCodes,
            List<string> definingExpression,
            List<string> description)
        {
            // The scope returned by IWTrace.Entry is disposed when the method leaves, whether it
            // returns normally or throws a fault.
            using (IWTrace.Entry())
            {
                // definingExpression is not checked, so it may be null and its rows then get a
                // null expression.
                if (valueSet == null) { throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("valueSet")); }
                // A missing code-system list is reported as UnexpectedError rather than as the
                // named null-parameter fault the other lists use.
                if (basedOnCodeSystem_ID == null) { throw new FaultException<UnexpectedError>(new UnexpectedError()); }
                if (allCodes == null) { throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("allCodes")); }
                if (description == null) { throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("description")); }

                // Only basedOnCodeSystem_ID and allCodes must match valueSet in length; a shorter
                // definingExpression or description makes the indexing in the loop throw, which
                // becomes UnexpectedError.
                if (valueSet.Count != basedOnCodeSystem_ID.Count) { throw new FaultException<UnexpectedNumberOfAttributes>(new UnexpectedNumberOfAttributes()); }
                if (valueSet.Count != allCodes.Count) { throw new FaultException<UnexpectedNumberOfAttributes>(new UnexpectedNumberOfAttributes()); }

                // A fresh DataSet per call, so the rows written are exactly those built from this
                // call's lists.
                DTOValueSet dto = new DTOValueSet();
                // Rows added to this table stay in the Added state, so the write treats them as
                // new value sets.
                DTOValueSet.VALUE_SETDataTable dt = dto.VALUE_SET;

                #region Adding Rows into DTO
                //If Successfull, add rows to dataTable
                try
                {
                    // Position i pairs entries across the parallel lists; with two value sets and
                    // allCodes [true, false], the first row gets true and the second false.
                    for (int i = 0; i < valueSet.Count; i++)            //create data table rows
                    {
                        // Only ValueSet_id.V, ValueSet_name.text and the matching list entries are
                        // read from each descriptor.
                        var tmpValueSet = valueSet[i];
                        try
                        {
                            // ValueSet_id is read without a null check, so a descriptor without an
                            // id throws here and the catch below turns it into UnexpectedError; a
                            // missing name becomes a null column.
                            dt.AddVALUE_SETRow(tmpValueSet.ValueSet_id.V,
                                               tmpValueSet.ValueSet_name == null ? null : tmpValueSet.ValueSet_name.text,
                                               allCodes[i],
                                               basedOnCodeSystem_ID[i],
                                               definingExpression == null ? null : definingExpression[i],
                                               description == null ? null : description[i]
                                               );
                        }
                        catch (Exception)
                        {
                            // Nothing has reached the database yet when this throws, because
                            // UpdateData runs only after every row has been added.
                            throw new FaultException<UnexpectedError>(new UnexpectedError());
                        }
                    }
                }
                catch (FaultException) //needed because maybe there already FaultExceptions thrown from DTO Objects, thought CodingSystemsDAL does not throw FaultExceptions, Row still should not be inserted into DataTable
                {
                    // Faults already built are passed on unchanged, so the catch below does not
                    // wrap them in a second UnexpectedError.
                    throw;
                }
                catch (Exception)
                {
                    // Any other failure while filling the table is reported without its message.
                    throw new FaultException<UnexpectedError>(new UnexpectedError());
                }
                #endregion


                #region Update the DTO
                //Update Dataset and catch SQL Exceptions seriously right.
                try
                {
                    // All rows go to the database in this one call; if it throws, no notification
                    // below is sent.
                    DAL.CodingSystemsDAL.UpdateData<DTOValueSet>(dto);
                }
                catch (SqlException exception)
                {
                    // Only SQL errors with severity (Class) 12 and a state above 9 carry a
                    // caller-facing code; for example state 15 at severity 12 becomes
                    // CustomException with (ExceptionType)15, while state 5, or any state at
                    // severity 16, becomes UnexpectedError.
                    if (exception.State > 9 && exception.Class == 12)
                    {
                        // The state number is cast straight to ExceptionType, and only the first
                        // error's message in the collection is passed along.
                        throw new FaultException<CustomException>(new CustomException((ExceptionType)exception.State, exception.Errors[0].Message));
                    }
                    else
                    { throw new FaultException<UnexpectedError>(new UnexpectedError()); }
                }

                #endregion
                // Notifications come only after a successful write, one per value set, in list
                // order.
                foreach (var tmpVS in valueSet)
                {
                    // Each value set is announced as created, stamped with the server's local
                    // time.
                    NotificationManager.Notification.NotifyValueSet(tmpVS.ValueSet_id.V, DateTime.Now, MinoTia.EVS.CTSEventing.OperationType.create);
                }

            }
        }

        /// <summary>
        /// Updates a chosen ValueSet in the Database
        /// </summary>
        /// <param name="valueSet"></param>
        /// <param name="definingExpression"></param>
        /// <param name="description"></param>
        /// <exception cref="">When no Valueset is found, and in general</exception>
        public void UpdateValueSet(
            List<MinoTia.EVS.CTSMAPI.ValueSetDescriptor> valueSet,
            List<string> definingExpression,
            List<string> description)
        {
            // Same entry scope as the other edit methods.
            using (IWTrace.Entry())
            {
                // All three lists are required here, unlike the insert, where definingExpression
                // may be null.
                if (valueSet == null) { throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("valueSet")); }
                if (definingExpression == null) { throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("definigExpression")); }
                if (description == null) { throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("description")); }

                // Both parallel lists must match valueSet exactly, so each index has an expression
                // and a description.
                if (valueSet.Count != definingExpression.Count) { throw new FaultException<UnexpectedNumberOfAttributes>(new UnexpectedNumberOfAttributes()); }
                if (valueSet.Count != description.Count) { throw new FaultException<UnexpectedNumberOfAttributes>(new UnexpectedNumberOfAttributes()); }

                // A fresh DataSet holds only the rows to update.
                DTOValueSet dto = new DTOValueSet();
                DTOValueSet.VALUE_SETDataTable dt = dto.VALUE_SET;

                #region Adding Rows into ValueSet DTO
                //If Successfull, add rows to dataTable
                try
                {
                    // Index i pairs each descriptor with its expression and description.
                    for (int i = 0; i < valueSet.Count; i++)            //create data table rows
                    {
                        // The descriptor supplies the id and, if present, the name of the value
                        // set.
                        var tmpValueSet = valueSet[i];
                        try
                        {
                            // The caller gives no allCodes or code-system value on update, so
                            // false and an empty string fill those columns.
                            DataRow row = dt.AddVALUE_SETRow(tmpValueSet.ValueSet_id.V,
                                                             tmpValueSet.ValueSet_name == null ? null : tmpValueSet.ValueSet_name.text,
                                                             false,
                                                             "",
                                                             definingExpression[i],
                                                             description[i]);
                            // AcceptChanges turns the new Added row into Unchanged; SetModified
                            // accepts only an Unchanged row, so without this step the next call
                            // would throw.
                            row.AcceptChanges();
                            // Marked Modified, the row reaches UpdateData as an update of an
                            // existing value set instead of an insert.
                            row.SetModified();
                        }
                        catch (Exception)
                        {
                            // A null id or a failure of the row calls ends here as
                            // UnexpectedError, before any write.
                            throw new FaultException<UnexpectedError>(new UnexpectedError());
                        }
                    }
                }
                catch (FaultException)               //needed because maybe there already FaultExceptions thrown from DTO Objects, thought CodingSystemsDAL does not throw FaultExceptions, Row still should not be inserted into DataTable
                {
                    // Faults from the loop pass through unchanged.
                    throw;
                }
                catch (Exception)
                {
                    // Other failures are reported without detail.
                    throw new FaultException<UnexpectedError>(new UnexpectedError());
                }
                #endregion

                #region Update the Whole Dataset
                // The write happens once, after every row has been marked.
                try
                {
                    // All modified rows are written in a single call.
                    DAL.CodingSystemsDAL.UpdateData<DTOValueSet>(dto);
                }
                catch (SqlException exception)
                {
                    // Same mapping as on insert: severity 12 with state above 9 becomes
                    // CustomException carrying the state as ExceptionType and the first SQL
                    // message.
                    if (exception.State > 9 && exception.Class == 12)
                    {
                        throw new FaultException<CustomException>(new CustomException((ExceptionType)exception.State, exception.Errors[0].Message));
                    }
                    else
                    { throw new FaultException<UnexpectedError>(new UnexpectedError()); }
                }
                #endregion
                // Reached only when the write succeeded; one notification per value set.
                foreach (var tmpVS in valueSet)
                {
                    // Each value set is announced as updated.
                    NotificationManager.Notification.NotifyValueSet(tmpVS.ValueSet_id.V, DateTime.Now, MinoTia.EVS.CTSEventing.OperationType.update);
                }
            }
        }

        /// <summary>
        /// Attention: Changes IMPOSSIBLE! 
        /// [Reason]: !ANY! Entry into the VOCABULARY_DOMAIN_VALUE_SET Table is a Key-entry, so if we drop one, we drop it in the VALUE_SET itself, so it is the same implementation in C# and SQL [Update],[Delete] are therefore useless and the request displays the single entity [Insert] working on
        /// Deletes a ValueSet, or a list of Valuesets that are refered by a pair of BasedOnCodeSystem_ID and valueSets
        /// </summary>
        /// <param name="valueSetID"></param>
        /// <exception cref="">When a compilation error is made</exception>
        public void DeleteValueSet(List<MinoTia.EVS.CTSMAPI.ValueSetDescriptor> valueSetID)
        {
            // Validation, row building and the write all sit inside the try below, so every
            // failure leaves as a FaultException.
            using (IWTrace.Entry())
            {
                // The catches at the end pass faults on and wrap everything else as
                // UnexpectedError.
                try
                {
                    #region Default
                    // A null list is reported as IM_ChangesNotCommitted with an empty message, not
                    // as the null-parameter fault the other methods use.
                    if (valueSetID == null) { throw new FaultException<CustomException>(new CustomException(ExceptionType.IM_ChangesNotCommitted, "")); }
                    #endregion
                    // A fresh DataSet holds only the rows to delete.
                    DTOValueSet dto = new DTOValueSet();
                    // The VALUE_SET table is the only one filled here.
                    DTOValueSet.VALUE_SETDataTable dt = dto.VALUE_SET;
                    // An empty list adds no rows, so UpdateData is still called with nothing to
                    // delete.
                    for (int i = 0; i < valueSetID.Count; i++)
                    {
                        // Null entries are skipped instead of failing the whole call.
                        if (valueSetID[i] == null) { continue; }
                        // The id and the name are both read null-safe, since either one alone is
                        // enough to build the row.
                        var id = valueSetID[i].ValueSet_id == null ? null : valueSetID[i].ValueSet_id.V;
                        var name = valueSetID[i].ValueSet_name == null ? null : valueSetID[i].ValueSet_name.text;
                        // An entry with neither an id nor a name is skipped; one with only a name
                        // still yields a row whose id is null.
                        if (id == null && name == null)
                        {
                            continue;
                        }
                        try
                        {
                            // Only the id and the name matter for a delete; false and empty
                            // strings fill the remaining columns.
                            DataRow row = dt.AddVALUE_SETRow(id, name, false, "", "", "");
                            // Calling Delete on an Added row would just drop it from the table, so
                            // it is first made Unchanged.
                            row.AcceptChanges();
                            // The row is now in the Deleted state, which tells the write to remove
                            // the value set.
                            row.Delete();
                        }
                        catch (Exception)
                        {
                            // A failing row call stops the whole batch before anything is written.
                            throw new FaultException<UnexpectedError>(new UnexpectedError());
                        }
                    }

                    // The deletes are sent together in one call.
                    try
                    {
                        // All rows marked Deleted are written in this call.
                        DAL.CodingSystemsDAL.UpdateData<DTOValueSet>(dto);
                    }
                    catch (SqlException exception)
                    {
                        // Same severity-12, state-above-9 rule as the other methods decides
                        // between CustomException and UnexpectedError.
                        if (exception.State > 9 && exception.Class == 12)
                        {
                            throw new FaultException<CustomException>(new CustomException((ExceptionType)exception.State, exception.Errors[0].Message));
                        }
                        else
                        { throw new FaultException<UnexpectedError>(new UnexpectedError()); }
                    }
                }
                catch (FaultException)
                {
                    // Faults from validation, rows or SQL mapping leave as they are.
                    throw;
                }
                catch (Exception)
                { throw new FaultException<UnexpectedError>(new UnexpectedError()); }

                // Reached only after a successful write; the loop walks the original list again.
                foreach (var tmpVS in valueSetID)
                {
                    // Entries skipped above, and those named only by name, have no id to notify.
                    if (tmpVS == null || tmpVS.ValueSet_id == null) { continue; }
                    // Each remaining id is announced as deleted.
                    NotificationManager.Notification.NotifyValueSet(tmpVS.ValueSet_id.V, DateTime.Now, MinoTia.EVS.CTSEventing.OperationType.delete);
                }
                
            }

        }

        /// <summary>
        /// [MAPI Command]:
        /// Terminates a deletion of the VALUE_SET_CODE entries. and restores it after it by reinsertion of the code_referece entrys.
        /// Will only be executed, if the amount of codes is greater then 1000, for performance issue we will delete all values in the VALUE_SET_CODE and reinsert them 
        /// into the VALUE_SET_Code, also should be executed, after any update or delete of a enormous amount of codereferences.
        /// </summary>
        /// <param name="valueSetId"></param>
        public void ReExpandValueSet(string valueSetId)
        {
            // Also called by the code-reference insert and update once they have written more than
            // ten codes.
            using (IWTrace.Entry())
            {
                #region Exceptions
                // Both null and empty ids are rejected before the DataSet is built.
                if (string.IsNullOrEmpty(valueSetId)) { throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("valueSetId")); } 
                #endregion
                #region Premises
                // This DataSet type is separate from DTOValueSet, so the write for it is its own
                // UpdateData call.
                DTOReExpandValueSet dto = new DTOReExpandValueSet();
                // NewVALUE_SETRow makes a detached row; only the id is set, and the other columns
                // keep their defaults.
                var vs = dto.VALUE_SET.NewVALUE_SETRow();
                vs.VALUE_SET_ID = valueSetId;
                // Adding the row attaches it to the table in the Added state.
                dto.VALUE_SET.AddVALUE_SETRow(vs);
                // Accepting the whole DataSet turns the row into Unchanged, which SetModified
                // requires.
                dto.AcceptChanges();
                // As a Modified row, the single id reaches UpdateData as an update, not an insert.
                vs.SetModified();
                #endregion
                #region Trying to handle re-expansion
                try
                {
                    // Success gives no return value; any failure is mapped below.
                    DAL.CodingSystemsDAL.UpdateData<DTOReExpandValueSet>(dto);
                    //No NotificationManager Notification necessary, since the changes in the referenc Code Service have been committed, we do not re-expand anything here, here we only have feedback if the changes have been committed or if there was an exception.
                } 
                catch (SqlException sqlException)
                {
                    // Unlike the other methods, SQL failures here are traced before being mapped.
                    Trace.WriteLine("ReExpandValueSet SqlException");
                    // Writes the message, the inner chain and the stack under the shared lock.
                    TraceException(sqlException);
                    // Only the state is tested here, not the severity: state 13 gives
                    // IM_ChangesNotCommitted with no message, while state 10 gives UnexpectedError
                    // carrying the SQL message.
                    if (sqlException.State > 12)
                    {
                        // This fault carries no text, only the exception type.
                        throw new FaultException<CustomException>(new CustomException(ExceptionType.IM_ChangesNotCommitted));
                    }
                    else
                    {
                        // The SQL message is passed to the caller inside UnexpectedError.
                        throw new FaultException<UnexpectedError>(new UnexpectedError(sqlException.Message));
                    }
                }
                catch (Exception exception)
                {
                    // Any other exception is traced the same way.
                    Trace.WriteLine("ReExpandValueSet Exception");
                    TraceException(exception);
                    // The original message is kept in the fault, unlike most catches in this
                    // class.
                    throw new FaultException<UnexpectedError>(new UnexpectedError(exception.Message));
                }
                #endregion
            }

        }

        #region Profiling and Debug Tracing
        /// <summary>
        /// Gives use the possibility to have the full stack and inner exceptions in our logging file
        /// </summary>
        /// <param name="exception"></param>
        private static void TraceException(Exception exception)
        {
            // Entry scope as in the public methods.
            using (IWTrace.Entry())
            {
                // The static lock keeps concurrent calls, from this session or others, from
                // interleaving the lines of one block.
                lock (_treadSync)
                {
                    // Opens the block with the current local time.
                    Trace.WriteLine(string.Format(START_LINE, DateTime.Now));
                    // The outermost message comes first.
                    Trace.WriteLine(exception.Message);

                    // The runtime type is needed to tell whether this is a generic FaultException.
                    Type exceptionType = exception.GetType();

                    // The inner chain is walked unless a fault detail is found below.
                    bool unwindException = true;

                    // Only FaultException<T> has a typed Detail; because T varies, the property is
                    // found by reflection rather than by a cast.
                    if (exceptionType.IsGenericType && exception is FaultException)
                    {
                        // Looks up the public property named Detail on the closed generic type.
                        PropertyInfo detailPropertyInfo = exceptionType.GetProperties().FirstOrDefault(pi => pi.Name == "Detail");
                        // With no such property, the exception is unwound as usual.
                        if (detailPropertyInfo != null)
                        {
                            // Reads the detail object from the exception itself.
                            object detail = detailPropertyInfo.GetValue(exception, null);
                            // A null detail also falls back to unwinding the inner exceptions.
                            if (detail != null)
                            {
                                // When a detail is logged, the inner exceptions are not written.
                                unwindException = false;
                                // Writes the detail's type name and its ToString text.
                                Trace.WriteLine(detail.GetType() + ": " + detail.ToString());
                            }
                        }
                    }

                    // Follows InnerException to the innermost one, writing each message on the
                    // way.
                    while (unwindException && exception.InnerException != null)
                    {
                        // The local variable is moved down the chain, so after the loop it refers
                        // to the innermost exception.
                        exception = exception.InnerException;
                        Trace.WriteLine(exception.Message);
                    }

                    // The stack trace written is the innermost exception's, or the outer one's
                    // when a detail stopped the unwinding.
                    Trace.WriteLine(exception.StackTrace);
                    // Closes the block before the lock is released.
                    Trace.WriteLine(END_LINE);
                }
            } 
        }
        #endregion


        /// <summary>
        /// Inserts a new Attribute into Vocabulary Domain - ValueSet 
        /// </summary>
        /// <param name="valueSet"></param>
        /// <param name="vocabularyDomain"></param>
        /// <param name="context"></param>
        /// <exception cref="">Wrong DTD/XSD-Message reachning Exception</exception>
        //Da valueSet und vocabulary_domain bereits OIDs sind muss ich nichts mapen um uniqe key-relation zu haben.
        public void InsertVocabularyDomain_ValueSet(
            List<MinoTia.EVS.CTSMAPI.ValueSetDescriptor> valueSet, 
            List<string> vocabularyDomain,
            List<string> context)
        {
            // Entry scope as in the other edit methods.
            using (IWTrace.Entry())
            {
                // All failures below leave as FaultExceptions.
                try
                {
                    // context is optional, but valueSet and vocabularyDomain are both required,
                    // and both are reported with an empty parameter name.
                    if (valueSet == null || vocabularyDomain == null) { throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("")); }

                    // The link rows go into the VOCABULARY_DOMAIN_VALUE_SET table of a fresh
                    // DTOValueSet.
                    DTOValueSet dto = new DTOValueSet();
                    // Rows added here stay Added, so they are written as new links.
                    DTOValueSet.VOCABULARY_DOMAIN_VALUE_SETDataTable dt = dto.VOCABULARY_DOMAIN_VALUE_SET;

                    // The loop runs over valueSet; a shorter vocabularyDomain throws on indexing
                    // and ends as UnexpectedError, while a shorter context gives null for the
                    // missing entries.
                    for (int i = 0; i < valueSet.Count; i++)
                    {
                        // The last three arguments are the old-value columns, which an insert
                        // leaves null. ValueSet_id is read without a null check here, and a
                        // missing name becomes null.
                        dt.AddVOCABULARY_DOMAIN_VALUE_SETRow(vocabularyDomain[i], valueSet[i].ValueSet_id.V, GetValueSetName(valueSet[i]), context != null && context.Count > i ? context[i] : null, null, null, null);
                    }
                    // The links are written together, after every row is built.
                    try
                    {
                        // No notification follows this write.
                        DAL.CodingSystemsDAL.UpdateData<DTOValueSet>(dto);
                    }
                    catch (SqlException exception)
                    {
                        // Same severity-12, state-above-9 mapping as elsewhere.
                        if (exception.State > 9 && exception.Class == 12)
                        {
                            throw new FaultException<CustomException>(new CustomException((ExceptionType)exception.State, exception.Errors[0].Message));
                        }
                        else
                        { throw new FaultException<UnexpectedError>(new UnexpectedError()); }
                    }
                }
                catch (FaultException)
                {
                    // Faults, including the null-argument fault above, are passed on.
                    throw;
                }
                catch (Exception)
                {
                    // Any other failure, such as a descriptor without an id, becomes
                    // UnexpectedError.
                    throw new FaultException<UnexpectedError>(new UnexpectedError());
                }
            }
        }

        /// <summary>
        /// Updates the Domain-ValueSet Mapping
        /// </summary>
        /// <param name="valueSet"></param>
        /// <param name="vocabularyDomain"></param>
        /// <param name="context"></param>
        /// <param name="valueSetOld"></param>
        /// <param name="contextOld"></param>
        /// <exception cref="">Wrong DTD/XSD-Message reachning Exception</exception>
        public void UpdateVocabularyDomain_ValueSet(
            List<MinoTia.EVS.CTSMAPI.ValueSetDescriptor> valueSet,
            List<string> vocabularyDomain,
            List<string> context,
            List<MinoTia.EVS.CTSMAPI.ValueSetDescriptor> valueSetOld,
            List<string> contextOld)
        {
            // Entry scope as in the other edit methods.
            using (IWTrace.Entry())
            {
                // All failures below leave as FaultExceptions.
                try
                {
                    // The old descriptors are required; context and contextOld are optional and
                    // padded with null.
                    if (valueSet == null || vocabularyDomain == null || valueSetOld == null) { throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("")); }
                    // A fresh DataSet holds only the links being changed.
                    DTOValueSet dto = new DTOValueSet();
                    // Rows go into the same link table the insert uses.
                    DTOValueSet.VOCABULARY_DOMAIN_VALUE_SETDataTable dt = dto.VOCABULARY_DOMAIN_VALUE_SET;
                    // The loop runs over valueSet, so valueSetOld and vocabularyDomain must be at
                    // least as long or indexing fails into UnexpectedError.
                    for (int i = 0; i < valueSet.Count; i++)
                    {
                        // Both the new and the old descriptor need a non-empty id; otherwise the
                        // whole call fails with IM_ValueSetIDMismatch before anything is written.
                        if (IsValueSetNullOrEmpty(valueSet[i]) || IsValueSetNullOrEmpty(valueSetOld[i])) { throw new FaultException<CustomException>(new CustomException(ExceptionType.IM_ValueSetIDMismatch)); }
                        // The new descriptor supplies the first set of columns.
                        var vs = valueSet[i];
                        // The row carries the new id, name and context followed by the old id,
                        // name and context for the same domain.
                        DataRow dr = dt.AddVOCABULARY_DOMAIN_VALUE_SETRow(vocabularyDomain[i],
                                                                          vs.ValueSet_id.V,
                                                                          GetValueSetName(vs),
                                                                          context != null && context.Count > i ? context[i] : null,
                                                                          valueSetOld[i].ValueSet_id.V,
                                                                          GetValueSetName(valueSetOld[i]),
                                                                          contextOld != null && contextOld.Count > i ? contextOld[i] : null
                                                                          );
                        // Accepted first so that SetModified, which needs an Unchanged row, can be
                        // called.
                        dr.AcceptChanges();
                        // As Modified, each link reaches the write as an update.
                        dr.SetModified();
                    }
                    // The inner try also catches non-SQL failures of the write and reports them as
                    // UnexpectedError.
                    try
                    {
                        // All modified links are written in one call.
                        DAL.CodingSystemsDAL.UpdateData<DTOValueSet>(dto);
                    }
                    catch (SqlException exception)
                    {
                        // Same severity and state test as elsewhere.
                        if (exception.State > 9 && exception.Class == 12)
                        {
                            throw new FaultException<CustomException>(new CustomException((ExceptionType)exception.State, exception.Errors[0].Message));
                        }
                        else
                        { throw new FaultException<UnexpectedError>(new UnexpectedError()); }
                    }
                    catch (Exception)
                    { throw new FaultException<UnexpectedError>(new UnexpectedError()); }
                }
                catch (FaultException)
                {
                    // The ID-mismatch and null-argument faults pass through unchanged.
                    throw;
                }
                catch (Exception)
                {
                    // Other failures are reported without detail.
                    throw new FaultException<UnexpectedError>(new UnexpectedError());
                }
            }
        }
        /// <summary>
        /// Deletes the Domain-ValueSet Mapping
        /// </summary>
        /// <param name="valueSet"></param>
        /// <param name="vocabularyDomain"></param>
        /// <param name="context"></param>
        public void DeleteVocabularyDomain_ValueSet(
            List<MinoTia.EVS.CTSMAPI.ValueSetDescriptor> valueSet, 
            List<string> vocabularyDomain,
            List<string> context)
        {
            // Entry scope as in the other edit methods.
            using (IWTrace.Entry())
            {
                // All failures below leave as FaultExceptions.
                try
                {
                    // All three lists are required, and a missing one is reported as
                    // UnexpectedError; context is indexed directly, so it must be as long as
                    // valueSet.
                    if (valueSet == null || vocabularyDomain == null || context == null) { throw new FaultException<UnexpectedError>(new UnexpectedError()); }
                    // A fresh DataSet holds only the links to remove.
                    DTOValueSet dto = new DTOValueSet();
                    // Same link table as the insert and update.
                    DTOValueSet.VOCABULARY_DOMAIN_VALUE_SETDataTable dt = dto.VOCABULARY_DOMAIN_VALUE_SET;
                    // One row per value set, paired by index with its domain and context.
                    for (int i = 0; i < valueSet.Count; i++)
                    {
                        // A descriptor without an id stops the whole call with
                        // IM_ValueSetIDMismatch.
                        if (IsValueSetNullOrEmpty(valueSet[i])) { throw new FaultException<CustomException>(new CustomException(ExceptionType.IM_ValueSetIDMismatch)); }
                        // The descriptor gives the id and the name of the linked value set.
                        var vs = valueSet[i];
                        // The old-value columns are left null, as on insert.
                        var row = dt.AddVOCABULARY_DOMAIN_VALUE_SETRow(vocabularyDomain[i],
                                                                       vs.ValueSet_id.V,
                                                                       GetValueSetName(vs),
                                                                       context[i],
                                                                       null,
                                                                       null,
                                                                       null);
                        // An Added row would vanish on Delete, so it is made Unchanged first.
                        row.AcceptChanges();
                        // Now in the Deleted state, so the write removes the link.
                        row.Delete();
                    }
                    // The deletes are sent together.
                    try
                    {
                        // No notification follows this write.
                        DAL.CodingSystemsDAL.UpdateData<DTOValueSet>(dto);
                    }
                    catch (SqlException exception)
                    {
                        // Same severity-12, state-above-9 rule.
                        if (exception.State > 9 && exception.Class == 12)
                        {
                            throw new FaultException<CustomException>(new CustomException((ExceptionType)exception.State, exception.Errors[0].Message));
                        }
                        else
                        { throw new FaultException<UnexpectedError>(new UnexpectedError()); }
                    }
                }
                catch (FaultException)
                {
                    // Faults pass through unchanged.
                    throw;
                }
                catch (Exception)
                {
                    // Other failures are reported without detail.
                    throw new FaultException<UnexpectedError>(new UnexpectedError());
                }
            }
        }

        #region ValueSetDescriptorReferences
        /// <summary>
        /// This is just a lazy way for not starting to expand the ValueSet immidiatly after the first reference an the second
        /// would only include 10 or less codes. therefore I keep breaking if there was a Codereference before and reexpand the
        /// valueSetcause the only time saveing thing would be if there are only 10 references in my complete codesystem which i dont believe.
        /// </summary>
        /// <param name="valueSet"></param>
        /// <param name="codes"></param>
        /// <param name="isHeadCode"></param>
        public void InsertValueSet_CodeReferece(
            MinoTia.EVS.CTSMAPI.ValueSetDescriptor valueSet,
            List<MinoTia.EVS.CTSMAPI.ValueSetCodeReference> codes,
            List<bool> isHeadCode)
        {
            // Entry scope as in the other edit methods.
            using (IWTrace.Entry())
            {
                // All failures below leave as FaultExceptions.
                try
                {
                    // isHeadCode may be null; it then counts as false for every code.
                    if (valueSet == null || codes == null) { throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("")); }
                    // The value set needs a non-empty id, because it keys every row and the
                    // re-expansion.
                    if (IsValueSetNullOrEmpty(valueSet)) { throw new FaultException<CustomException>(new CustomException(ExceptionType.IM_ValueSetIDMismatch)); }

                    // Flags whether the value set is re-expanded after the write.
                    bool ReExpand = false;
                    // More than ten codes turn re-expansion on: 11 codes set it, 10 do not, and
                    // the flag is stored in each row as well.
                    if (codes.Count > 10) ReExpand = true;
                    //LazyExpansion over
                    DTOValueSet dto = new DTOValueSet();
                    // Rows go into the REFERENCED_CODE table and stay Added, so they are inserted.
                    DTOValueSet.REFERENCED_CODEDataTable dt = dto.REFERENCED_CODE;
                    // The catch of this try also catches the mismatch fault thrown in the loop.
                    try
                    {
                        #region premises
                        // One row per code, with the value set repeated in each.
                        for (int i = 0; i < codes.Count; i++)
                        {
                            // Missing parts get defaults in the row: IncludeReferencedCode counts
                            // as true, LeafOnly as false, Relationship_code as null, and a missing
                            // isHeadCode entry as false.
                            var code = codes[i];
                            // A null code or code text throws IM_CodeReferenceMismatch, but the
                            // catch below turns it into UnexpectedError carrying that fault's
                            // message.
                            if (code == null || code.Referenced_code == null || code.Referenced_code.text == null) { throw new FaultException<CustomException>(new CustomException(ExceptionType.IM_CodeReferenceMismatch)); } //This should never happen due the ValueSet Service since every delete with null values are already checked                    
                            //if bundeled execution is done you can not just take the <<Command.>>[i] since it will then be a LIST<NULL> Exception
                            dt.AddREFERENCED_CODERow(valueSet.ValueSet_id.V,
                                                          valueSet.ValueSet_name == null ? null : valueSet.ValueSet_name.text,
                                                          code.Referenced_code.text,
                                                          code.IncludeReferencedCode == null ? true : code.IncludeReferencedCode.value,
                                                          code.Relationship_code == null ? null : code.Relationship_code.text,
                                                          code.LeafOnly == null ? false : code.LeafOnly.value,
                                                          false,//This is something has to be filled later in the communication part.
                                                          isHeadCode != null && isHeadCode.Count > i ? isHeadCode[i] : false,
                                                          ReExpand);
                        }
                    }
                    catch (Exception exception)
                    {
                        // Any failure while building rows, including the mismatch fault, leaves as
                        // UnexpectedError with the original message.
                        throw new FaultException<UnexpectedError>(new UnexpectedError(exception.Message));
                    }
                    #endregion
                    // The write and the re-expansion share one try.
                    try
                    {
                        // The new code rows are written in a single call.
                        DAL.CodingSystemsDAL.UpdateData<DTOValueSet>(dto);
                        // Re-expansion runs only after the rows are written; its own faults are
                        // FaultExceptions, so the SqlException catch skips them and the outer
                        // catch passes them on.
                        if (ReExpand) ReExpandValueSet(valueSet.ValueSet_id.V);
                    }
                    catch (SqlException exception)
                    {
                        // Same severity-12, state-above-9 rule; here UnexpectedError keeps the SQL
                        // message.
                        if (exception.State > 9 && exception.Class == 12)
                        {
                            throw new FaultException<CustomException>(new CustomException((ExceptionType)exception.State, exception.Errors[0].Message));
                        }
                        else
                        { throw new FaultException<UnexpectedError>(new UnexpectedError(exception.Message)); }
                    }
                }
                catch (FaultException)
                { throw; }
                catch (Exception)
                { throw new FaultException<UnexpectedError>(new UnexpectedError()); }
                // Reached only after success; the value set is announced as updated, not created.
                NotificationManager.Notification.NotifyValueSet(valueSet.ValueSet_id.V, DateTime.Now, MinoTia.EVS.CTSEventing.OperationType.update);
            }

        }

        /// <summary>
        /// This basically is just updating a Code-Reference to only a few parameters
        /// </summary>
        /// <param name="valueSet"></param>
        /// <param name="codes"></param>
        /// <param name="isHeadCode"></param>
        public void UpdateValueSet_CodeReference(
            MinoTia.EVS.CTSMAPI.ValueSetDescriptor valueSet,
            List<MinoTia.EVS.CTSMAPI.ValueSetCodeReference> codes,
            List<bool> isHeadCode)
        {
            // Entry scope as in the other edit methods.
            using (IWTrace.Entry())
            {
                // All failures below leave as FaultExceptions.
                try
                {
                    // Unlike the insert, isHeadCode is required here and is indexed directly, so
                    // it must be as long as codes.
                    if (valueSet == null || codes == null || isHeadCode == null) { throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("")); }
                    // The value set needs a non-empty id for the rows and the re-expansion.
                    if (IsValueSetNullOrEmpty(valueSet)) { throw new FaultException<CustomException>(new CustomException(ExceptionType.IM_ValueSetIDMismatch)); }
                    // Same lazy-expansion flag as the insert.
                    bool ReExpand = false;
                    // More than ten codes mark the rows for re-expansion and trigger
                    // ReExpandValueSet after the write.
                    if (codes.Count > 10) ReExpand = true;
                    //LazyExpansion over
                    DTOValueSet dto = new DTOValueSet();
                    // Rows go into the REFERENCED_CODE table.
                    DTOValueSet.REFERENCED_CODEDataTable dt = dto.REFERENCED_CODE;
                    // The catch of this try turns every failure in the loop, mismatch faults
                    // included, into UnexpectedError.
                    try
                    {
                        // One row per code.
                        for (int i = 0; i < codes.Count; i++)
                        {
                            // Each code is checked before its row is built.
                            var code = codes[i];
                            // A null code throws IM_CodeReferenceMismatch, which the catch below
                            // replaces with UnexpectedError without a message.
                            if (code == null) { throw new FaultException<CustomException>(new CustomException(ExceptionType.IM_CodeReferenceMismatch)); } //This should never happen due the ValueSet Service since every delete with null values are already checked
                            // A code without text is treated the same way.
                            if (code.Referenced_code == null || code.Referenced_code.text == null) { throw new FaultException<CustomException>(new CustomException(ExceptionType.IM_CodeReferenceMismatch)); } //This should never happen due the ValueSet Service since every delete with null values are already checked                    
                            //if bundeled execution is done you can not just take the <<Command.>>[i] since it will then be a LIST<NULL> Exception
                            var row = dt.AddREFERENCED_CODERow(valueSet.ValueSet_id == null ? null : valueSet.ValueSet_id.V,
                                                               valueSet.ValueSet_name == null ? null : valueSet.ValueSet_name.text,
                                                               code.Referenced_code.text,
                                                               code.IncludeReferencedCode == null ? true : code.IncludeReferencedCode.value,
                                                               code.Relationship_code == null ? null : code.Relationship_code.text,
                                                               code.LeafOnly == null ? false : code.LeafOnly.value,
                                                               false,//This is something has to be filled later in the communication part.
                                                               isHeadCode[i],
                                                               ReExpand
                                                               );
                            // Made Unchanged first so that SetModified does not throw.
                            row.AcceptChanges();
                            // As Modified rows, the code references are written as updates.
                            row.SetModified();
                        }
                    }
                    catch (Exception)
                    {//This should never be executed from Client-Side.
                        // The caller sees only UnexpectedError, without the cause.
                        throw new FaultException<UnexpectedError>(new UnexpectedError());
                    }
                    // The write and the optional re-expansion share one try.
                    try
                    {
                        // All modified code rows are written in one call.
                        DAL.CodingSystemsDAL.UpdateData<DTOValueSet>(dto);
                        // Runs only after a successful write; its faults pass through the outer
                        // catch.
                        if (ReExpand) ReExpandValueSet(valueSet.ValueSet_id.V);
                    }
                    catch (SqlException exception)
                    {
                        // Same severity and state test as elsewhere.
                        if (exception.State > 9 && exception.Class == 12)
                        {
                            throw new FaultException<CustomException>(new CustomException((ExceptionType)exception.State, exception.Errors[0].Message));
                        }
                        else
                        { throw new FaultException<UnexpectedError>(new UnexpectedError()); }
                    }
                }
                catch (FaultException)
                { throw; }
                catch (Exception)
                { throw new FaultException<UnexpectedError>(new UnexpectedError()); }
                // The value set is announced as updated after success.
                NotificationManager.Notification.NotifyValueSet(valueSet.ValueSet_id.V, DateTime.Now, MinoTia.EVS.CTSEventing.OperationType.update);
            }
        }

        /// <summary>
        /// This deletes the foreign key in the VALUE_SET_CODE (VALUE_SET_ID: REFERENCED_CODE),
        /// only the reference_code is necessary since this is the only foreign Key more than once given.
        /// </summary>
        /// <param name="valueSet"></param>
        /// <param name="codes"></param>
        public void DeleteValueSet_CodeReference(
            MinoTia.EVS.CTSMAPI.ValueSetDescriptor valueSet,
            List<string> codes)
        {
            // Entry scope as in the other edit methods.
            using (IWTrace.Entry())
            {
                // All failures below leave as FaultExceptions.
                try
                {
                    // Both the descriptor and the code list are required.
                    if (valueSet == null || codes == null) { throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("")); }
                    // The value set needs a non-empty id to build the rows.
                    if (IsValueSetNullOrEmpty(valueSet)) { throw new FaultException<CustomException>(new CustomException(ExceptionType.IM_ValueSetIDMismatch)); }
                    // A fresh DataSet holds only the code rows to delete.
                    DTOValueSet dto = new DTOValueSet();
                    // Same REFERENCED_CODE table as the insert and update.
                    DTOValueSet.REFERENCED_CODEDataTable dt = dto.REFERENCED_CODE;
                    // A failing row call ends as UnexpectedError below.
                    try
                    {
                        // One delete row per code text.
                        for (int i = 0; i < codes.Count; i++)
                        {
                            // Null codes are skipped; an empty list still leads to a write and a
                            // notification.
                            if (codes[i] == null) { continue; } //This should never happen due the ValueSet Service since every delete with null values are already checked
                            // Only the value set and code identify the row, and the remaining
                            // columns are filler.
                            DataRow row = dt.AddREFERENCED_CODERow(valueSet.ValueSet_id.V,
                                                                      valueSet.ValueSet_name == null ? null : valueSet.ValueSet_name.text,
                                                                      codes[i],
                                                                      false,
                                                                      null,
                                                                      false,
                                                                      false,
                                                                      false,
                                                                      false);
                            // An Added row would just be removed from the table by Delete, so it
                            // is accepted first.
                            row.AcceptChanges();
                            // Marked Deleted, the row tells the write to remove that code
                            // reference.
                            row.Delete();
                            //if bundeled execution is done you can not just take the <<Command.>>[i] since it will then be a LIST<NULL> Exception
                        }
                    }
                    catch (Exception)
                    {
                        // Failures while building rows are reported without detail.
                        throw new FaultException<UnexpectedError>(new UnexpectedError());
                    }
                    // The deletes are sent together.
                    try
                    {
                        // All rows marked Deleted are written in one call.
                        DAL.CodingSystemsDAL.UpdateData<DTOValueSet>(dto);
                    }
                    catch (SqlException exception)
                    {
                        // Same severity-12, state-above-9 rule.
                        if (exception.State > 9 && exception.Class == 12)
                        {
                            throw new FaultException<CustomException>(new CustomException((ExceptionType)exception.State, exception.Errors[0].Message));
                        }
                        else
                        { throw new FaultException<UnexpectedError>(new UnexpectedError()); }
                    }
                }
                catch (FaultException)
                { throw; }
                catch (Exception)
                { throw new FaultException<UnexpectedError>(new UnexpectedError()); }
                // A delete of code references is announced as an update of the value set.
                NotificationManager.Notification.NotifyValueSet(valueSet.ValueSet_id.V, DateTime.Now, MinoTia.EVS.CTSEventing.OperationType.update);
            }
        }

        /// <summary>
        /// Inserts References from one valueSet to an other ValueSet
        /// </summary>
        /// <param name="valueSet"></param>
        /// <param name="valueSetReference"></param>
        public void InsertValueSet_ValueSetReferece(
            MinoTia.EVS.CTSMAPI.ValueSetDescriptor valueSet,
            List<MinoTia.EVS.CTSMAPI.ValueSetConstructor> valueSetReference)
        {
            // Entry scope as in the other edit methods.
            using (IWTrace.Entry())
            {
                // The DataSet is built before the try, but nothing can fail in its construction
                // that the catches would need to see.
                DTOValueSet dto = new DTOValueSet();
                // Rows go into the VALUE_SET_CONSTRUCTOR table and stay Added, so they are
                // inserted.
                DTOValueSet.VALUE_SET_CONSTRUCTORDataTable dt = dto.VALUE_SET_CONSTRUCTOR;

                // All failures below leave as FaultExceptions.
                try
                {
                    // Both the including value set and the list of inclusions are required.
                    if (valueSet == null || valueSetReference == null) { throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("")); }
                    // The including value set needs a non-empty id, since it keys every row.
                    if (IsValueSetNullOrEmpty(valueSet)) { throw new FaultException<CustomException>(new CustomException(ExceptionType.IM_ValueSetIDMismatch)); }
                    // An empty list adds no rows, yet the write and the notification still run.
                    foreach (var vsr in valueSetReference)
                    {
                        #region Premisses
                        // IncludedValueSet is read without a null check, so a missing one throws
                        // and ends as UnexpectedError.
                        var vs_id = vsr.IncludedValueSet.ValueSet_id == null ? null : vsr.IncludedValueSet.ValueSet_id.V;
                        // The included value set may be given by id, by name or both.
                        var vs_name = vsr.IncludedValueSet.ValueSet_name == null ? null : vsr.IncludedValueSet.ValueSet_name.text;
                        //IncludeReferencedWholeCodingScheme is by default false in database
                        if (vs_id == null && vs_name == null)
                        { //still the id and name are given as null, but since they have been made null in the communicaionpart before, these are Valueble values in the Dto
                            //because of that we assume that if they are nulled a client-sided error occured
                            throw new FaultException<CustomException>(new CustomException(ExceptionType.IM_ValueSetIDMismatch));
                        }
                        #endregion
                        #region Premisses Filled
                        // A missing IncludeHeadCode counts as false; the two nulls and the final
                        // false fill the remaining columns.
                        var row = dt.AddVALUE_SET_CONSTRUCTORRow(valueSet.ValueSet_id.V,
                            (valueSet.ValueSet_name != null) ? valueSet.ValueSet_name.text : null,
                            vs_id,
                            vs_name,
                            vsr.IncludeHeadCode != null && vsr.IncludeHeadCode.value,
                            null,
                            null,
                            false //should be false if inserted
                            );
                    }
                    // The inclusions are written together, after every row is built.
                    try
                    {
                        // All new inclusion rows go in one call.
                        DAL.CodingSystemsDAL.UpdateData<DTOValueSet>(dto);
                    }
                    catch (SqlException exception)
                    {
                        // Same severity-12, state-above-9 rule.
                        if (exception.State > 9 && exception.Class == 12)
                        {
                            throw new FaultException<CustomException>(new CustomException((ExceptionType)exception.State, exception.Errors[0].Message));
                        }
                        else
                        { throw new FaultException<UnexpectedError>(new UnexpectedError()); }
                    }
                    #endregion

                }
                catch (FaultException)
                { throw; }
                catch (Exception)
                { throw new FaultException<UnexpectedError>(new UnexpectedError()); }
                // The including value set is announced as updated after success.
                NotificationManager.Notification.NotifyValueSet(valueSet.ValueSet_id.V, DateTime.Now, MinoTia.EVS.CTSEventing.OperationType.update);
            }
        }

        /// <summary>
        /// Updates references from one ValueSet to an other ValueSet
        /// </summary>
        /// <param name="valueSet"></param>
        /// <param name="valueSetReference"></param>
        public void UpdateValueSet_ValueSetReference(
            MinoTia.EVS.CTSMAPI.ValueSetDescriptor valueSet,
            List<MinoTia.EVS.CTSMAPI.ValueSetConstructor> valueSetReference)
        {
            // Entry scope as in the other edit methods.
            using (IWTrace.Entry())
            {
                // All failures below leave as FaultExceptions.
                try
                {
                    // Both arguments are required.
                    if (valueSet == null || valueSetReference == null) { throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("")); }
                    // The including value set needs a non-empty id.
                    if (IsValueSetNullOrEmpty(valueSet)) { throw new FaultException<CustomException>(new CustomException(ExceptionType.IM_ValueSetIDMismatch)); }
                    // A fresh DataSet holds only the inclusions being changed.
                    DTOValueSet dto = new DTOValueSet();
                    // Same VALUE_SET_CONSTRUCTOR table as the insert.
                    DTOValueSet.VALUE_SET_CONSTRUCTORDataTable dt = dto.VALUE_SET_CONSTRUCTOR;
                    // One row per inclusion.
                    for (var i = 0; i < valueSetReference.Count; i++)
                    {
                        // Each entry supplies the included value set and the head-code flag.
                        var vsr = valueSetReference[i];
                        // IncludedValueSet is read unchecked, as on insert.
                        var vs_id = vsr.IncludedValueSet.ValueSet_id == null ? null : vsr.IncludedValueSet.ValueSet_id.V;
                        // The name is read null-safe, like the id.
                        var vs_name = vsr.IncludedValueSet.ValueSet_name == null ? null : vsr.IncludedValueSet.ValueSet_name.text;
                        // Here an inclusion with neither id nor name gives UnexpectedError, where
                        // the insert gives IM_ValueSetIDMismatch.
                        if (vs_id == null && vs_name == null)
                        { //still the id and name are given as null, but since they have been made null in the communicaionpart before, these are Valueble values in the Dto
                            //because of that we assume that if they are nulled a client-sided error occured
                            throw new FaultException<UnexpectedError>(new UnexpectedError()); //This can not happen because it should only get to the precondition reection in the communicationpart before
                        }
                        #region Premisses Filled
                        // Same column layout as the insert, with a missing IncludeHeadCode
                        // counting as false.
                        var row = dt.AddVALUE_SET_CONSTRUCTORRow(valueSet.ValueSet_id.V,
                            valueSet.ValueSet_name != null ? valueSet.ValueSet_name.text : null,
                            vs_id,
                            vs_name,
                            vsr.IncludeHeadCode != null && vsr.IncludeHeadCode.value,
                            null,
                            null,
                            false //should be false if inserted
                            );
                        // Accepted first so that SetModified is allowed.
                        row.AcceptChanges();
                        // As Modified, each inclusion is written as an update.
                        row.SetModified();
                    }
                    // The updates are sent together.
                    try
                    {
                        // All modified inclusion rows go in one call.
                        DAL.CodingSystemsDAL.UpdateData<DTOValueSet>(dto);
                    }
                    catch (SqlException exception)
                    {
                        // Same severity-12, state-above-9 rule.
                        if (exception.State > 9 && exception.Class == 12)
                        {
                            throw new FaultException<CustomException>(new CustomException((ExceptionType)exception.State, exception.Errors[0].Message));
                        }
                        else
                        { throw new FaultException<UnexpectedError>(new UnexpectedError()); }
                    }
                    #endregion

                }
                catch (FaultException)
                { throw; }
                catch (Exception)
                { throw new FaultException<UnexpectedError>(new UnexpectedError()); }
                // The including value set is announced as updated after success.
                NotificationManager.Notification.NotifyValueSet(valueSet.ValueSet_id.V, DateTime.Now, MinoTia.EVS.CTSEventing.OperationType.update);
            }
        }

        /// <summary>
        /// Deletes an inclusion of an ValueSet to annother ValueSet
        /// </summary>
        /// <param name="valueSet"></param>
        /// <param name="valueSetReference"></param>
        public void DeleteValueSet_ValueSetReference(
            MinoTia.EVS.CTSMAPI.ValueSetDescriptor valueSet,
            List<MinoTia.EVS.CTSMAPI.ValueSetConstructor> valueSetReference)
        {
            // Entry scope as in the other edit methods.
            using (IWTrace.Entry())
            {
                // All failures below leave as FaultExceptions.
                try
                {
                    #region Premisses
                    //ValueSet is needed anyway.
                    if (valueSet == null || valueSetReference == null) { throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("")); }
                    // The including value set needs a non-empty id.
                    if (IsValueSetNullOrEmpty(valueSet)) { throw new FaultException<CustomException>(new CustomException(ExceptionType.IM_ValueSetIDMismatch)); }
                    #endregion
                    // A fresh DataSet holds only the inclusions to remove.
                    DTOValueSet dto = new DTOValueSet();
                    // Same VALUE_SET_CONSTRUCTOR table as the insert and update.
                    DTOValueSet.VALUE_SET_CONSTRUCTORDataTable dt = dto.VALUE_SET_CONSTRUCTOR;
                    // One delete row per inclusion.
                    foreach (var vsr in valueSetReference)
                    {
                        #region Premisses
                        // IncludedValueSet is read unchecked; a missing one ends as
                        // UnexpectedError.
                        var vs_id = vsr.IncludedValueSet.ValueSet_id == null ? null : vsr.IncludedValueSet.ValueSet_id.V;
                        // The name is read null-safe.
                        var vs_name = vsr.IncludedValueSet.ValueSet_name == null ? null : vsr.IncludedValueSet.ValueSet_name.text;
                        #region Domain Logics
                        // An inclusion with neither id nor name stops the call before any write.
                        if (vs_id == null && vs_name == null)
                        {
                            // Reported as UnexpectedError, as in the update.
                            throw new FaultException<UnexpectedError>(new UnexpectedError()); //This can not happen because it should only get to the precondition reection in the communicationpart before
                        }
                        #endregion
                        #endregion
                        #region Premisses Filled
                        // A missing IncludeHeadCode counts as false, as on insert and update.
                        var row = dt.AddVALUE_SET_CONSTRUCTORRow(valueSet.ValueSet_id.V,
                            valueSet.ValueSet_name != null ? valueSet.ValueSet_name.text : null,
                            vs_id,
                            vs_name,
                            vsr.IncludeHeadCode != null && vsr.IncludeHeadCode.value,
                            null,
                            null,
                            false //should be false if inserted
                            );
                        // The row is accepted first, because Delete on an Added row would only
                        // drop it from the table.
                        row.AcceptChanges();
                        // The row is now Deleted, so the write removes the inclusion.
                        row.Delete();
                    }
                    // The deletes are sent together.
                    try
                    {
                        // All rows marked Deleted go in one call.
                        DAL.CodingSystemsDAL.UpdateData<DTOValueSet>(dto);
                    }
                    catch (SqlException exception)
                    {
                        // Same severity-12, state-above-9 rule.
                        if (exception.State > 9 && exception.Class == 12)
                        {
                            throw new FaultException<CustomException>(new CustomException((ExceptionType)exception.State, exception.Errors[0].Message));
                        }
                        else
                        { throw new FaultException<UnexpectedError>(new UnexpectedError()); }
                    }
                    #endregion

                }
                catch (FaultException)
                { throw; }
                catch (Exception)
                { throw new FaultException<UnexpectedError>(new UnexpectedError()); }
                // Removing an inclusion is announced as an update of the including value set.
                NotificationManager.Notification.NotifyValueSet(valueSet.ValueSet_id.V, DateTime.Now, MinoTia.EVS.CTSEventing.OperationType.update);
            }

        }
        #endregion

        #region Useful little helper methods
        /// <summary>
        /// Gets the valueSet_Name out of the ValueSetDescriptor
        /// </summary>
        /// <param name="vs"></param>
        /// <returns></returns>
        private static string GetValueSetName(MinoTia.EVS.CTSMAPI.ValueSetDescriptor vs)
        {
            // Entry scope, as in the public methods.
            using (IWTrace.Entry())
            {
                // A null descriptor or a missing name both give null, which the link rows store as
                // is.
                if (vs == null || vs.ValueSet_name == null) return null;
                // Otherwise the name's text is returned unchanged.
                return vs.ValueSet_name.text;
            }
        }

        /// <summary>
        /// Checks if a ValueSet consits of at least its name or its id, if not return true - named null;
        /// </summary>
        /// <param name="vsd"></param>
        /// <returns></returns>
        private bool IsValueSetNullOrEmpty(MinoTia.EVS.CTSMAPI.ValueSetDescriptor vsd)
        {
            // Entry scope, as in the public methods.
            using (IWTrace.Entry())
            {
                // Only the id is tested: a descriptor with a name but a null or empty id counts as
                // empty, and one with an id but no name does not.
                return (vsd == null || vsd.ValueSet_id == null || string.IsNullOrEmpty(vsd.ValueSet_id.V)) ? true : false;
            }
        }
        #endregion


        #region VocabularyDomain
        public void Insert(
            List<string> vocabularyDomain,
            List<string> description,
            List<string> restrictsDomain)
        {
            // Entry scope as in the other edit methods.
            using (IWTrace.Entry())
            {
                // All failures below leave as FaultExceptions.
                try
                {
                    // Both lists are required; restrictsDomain may be null.
                    if (vocabularyDomain == null || description == null) { throw new FaultException<NullMethodeParameterOrNoValueStored>(new NullMethodeParameterOrNoValueStored("")); }
                    // description may be shorter but not longer: three domains with two
                    // descriptions are accepted, and the third gets null.
                    if (vocabularyDomain.Count < description.Count) { throw new FaultException<UnexpectedNumberOfAttributes>(new UnexpectedNumberOfAttributes()); }

                    // Rows go into the VOCABLARY_DOMAIN table of a fresh DTOVocabularyDomain and
                    // stay Added.
                    DTOVocabularyDomain dto = new DTOVocabularyDomain();
                    // Only this table is filled.
                    DTOVocabularyDomain.VOCABLARY_DOMAINDataTable dt = dto.VOCABLARY_DOMAIN;
                    // One row per domain.
                    for (var i = 0; i < vocabularyDomain.Count; i++)
                    {
                        // Missing descriptions become null.
                        var desc = description != null && description.Count > i ? description[i] : null;
                        // restrictsDomain is optional and padded with null in the same way.
                        var restDom = restrictsDomain != null && restrictsDomain.Count > i ? restrictsDomain[i] : null;
                        // The fourth column gets 0 for every inserted row.
                        dt.AddVOCABLARY_DOMAINRow(vocabularyDomain[i], restDom, desc, 0);
                    }
                    // Every exception of the write is caught here, not only SqlException.
                    try
                    {
                        // All new domains are written in one call, and no notification follows.
                        DAL.CodingSystemsDAL.UpdateData<DTOVocabularyDomain>(dto);
                    }
                    catch (Exception)
                    {
                        // Any write failure is reported as IM_VocabularyDomain_AlreadyExists,
                        // whatever its cause.
                        throw new FaultException<CustomException>(new CustomException(ExceptionType.IM_VocabularyDomain_AlreadyExists));
                    }

                }
                catch (FaultException)
                {
                    // Faults pass through unchanged.
                    throw;
                }
                catch (Exception)
                {
                    // Other failures are reported without detail.
                    throw new FaultException<UnexpectedError>(new UnexpectedError());
                }
            }
        }


        public void Udate(
            List<string> vocabularyDomain,
            List<string> description,
            List<string> restrictsDomain)
        {
            // Entry scope as in the other edit methods.
            using (IWTrace.Entry())
            {
                // All failures below leave as FaultExceptions.
                try
                {
                    // A null list returns without error and without writing anything.
                    if (vocabularyDomain == null) return;
                    // A description list longer than the domain list is rejected; a shorter one is
                    // padded with null.
                    if (description != null) if (vocabularyDomain.Count < description.Count) { throw new FaultException<UnexpectedNumberOfAttributes>(new UnexpectedNumberOfAttributes()); }
                    // The same length rule applies to restrictsDomain.
                    if (restrictsDomain != null) if (vocabularyDomain.Count < restrictsDomain.Count) { throw new FaultException<UnexpectedNumberOfAttributes>(new UnexpectedNumberOfAttributes()); }
                    // A fresh DataSet holds only the domains being changed.
                    DTOVocabularyDomain dto = new DTOVocabularyDomain();
                    // Same VOCABLARY_DOMAIN table as the insert.
                    DTOVocabularyDomain.VOCABLARY_DOMAINDataTable dt = dto.VOCABLARY_DOMAIN;
                    // One row per domain.
                    for (var i = 0; i < vocabularyDomain.Count; i++)
                    {
                        // Missing descriptions become null.
                        var desc = description != null && description.Count > i ? description[i] : null;
                        // Missing restrictions become null.
                        var restDom = restrictsDomain != null && restrictsDomain.Count > i ? restrictsDomain[i] : null;
                        // Here the fourth column gets the list index, so the second domain gets 1,
                        // where insert and delete pass 0.
                        var row = dt.AddVOCABLARY_DOMAINRow(vocabularyDomain[i], restDom, desc, i);
                        // Accepted first so that SetModified is allowed.
                        row.AcceptChanges();
                        // As Modified rows, the domains are written as updates.
                        row.SetModified();
                    }
                    try
                    {
                        // All modified domains go in one call.
                        DAL.CodingSystemsDAL.UpdateData<DTOVocabularyDomain>(dto);
                    }
                    catch (SqlException exception)
                    {
                        // Same severity-12, state-above-9 rule as the value-set methods.
                        if (exception.State > 9 && exception.Class == 12)
                        {
                            throw new FaultException<CustomException>(new CustomException((ExceptionType)exception.State, exception.Errors[0].Message));
                        }
                        else
                        { throw new FaultException<UnexpectedError>(new UnexpectedError()); }
                    }
                }
                catch (FaultException)
                {
                    // Faults pass through unchanged.
                    throw;
                }
                catch (Exception)
                {
                    // Other failures are reported without detail.
                    throw new FaultException<UnexpectedError>(new UnexpectedError());
                }
            }
        }


        public void Delete(List<string> vocabularyDomain)
        {
            // Entry scope as in the other edit methods.
            using (IWTrace.Entry())
            {
                // All failures below leave as FaultExceptions.
                try
                {
                    // A null or empty list returns at once, so no empty write is made.
                    if (vocabularyDomain == null || vocabularyDomain.Count == 0) return;
                    // A fresh DataSet holds only the domains to delete.
                    DTOVocabularyDomain dto = new DTOVocabularyDomain();
                    // Same VOCABLARY_DOMAIN table as the insert.
                    DTOVocabularyDomain.VOCABLARY_DOMAINDataTable dt = dto.VOCABLARY_DOMAIN;
                    // One delete row per domain name.
                    for (var i = 0; i < vocabularyDomain.Count; i++)
                    {
                        // Only the domain name is set; the other columns are null or 0.
                        var row = dt.AddVOCABLARY_DOMAINRow(vocabularyDomain[i], null, null, 0);
                        // Accepted first, because Delete on an Added row would only remove it from
                        // the table.
                        row.AcceptChanges();
                        // As Deleted rows, the domains are removed by the write.
                        row.Delete();
                    }
                    try
                    {
                        // All deletions go in one call.
                        DAL.CodingSystemsDAL.UpdateData<DTOVocabularyDomain>(dto);
                    }
                    catch (SqlException exception)
                    {
                        if (exception.State > 9 && exception.Class == 12)
                        {
                            // Unlike the other methods, this fault carries only the exception
                            // type, without the SQL message.
                            throw new FaultException<CustomException>(new CustomException((ExceptionType)exception.State));
                        }
                        else
                        { throw new FaultException<UnexpectedError>(new UnexpectedError()); }
                    }
                }
                catch (FaultException)
                {
                    // Faults pass through unchanged.
                    throw;
                }
                catch (Exception)
                {
                    // Other failures are reported without detail.
                    throw new FaultException<UnexpectedError>(new UnexpectedError());
                }
            }

        }
        #endregion

    }
}
