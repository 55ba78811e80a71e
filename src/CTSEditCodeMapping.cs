using System;
using System.Reflection;
using System.Data;
using System.ServiceModel;
using System.Data.SqlClient;

namespace MinoTia.EVS.CTSService
{
    public class CTSEditCodeMapping : MinoTia.EVS.CTSEdit.ICTSMapping
    {
        /// <summary>
        /// Selects which row state is given to each dataset row before it is handed to the data
        /// layer.
        /// </summary>
        private enum OperationType
        {
            INSERT,
            UPDATE,
            DELETE
        }

        public CTSEditCodeMapping() { }

        /// <summary>Inserts a new Map.</summary>
        /// <param name="map">Map data for the new Map.</param>
        public void InsertMap(MinoTia.EVS.CTSVAPI.MapInfo map)
        {
            //Logging the first log of the Exposed method Execution
            DateTime startTime = System.DateTime.UtcNow;
            // The start time is taken even when tracing is off, because the exit trace in finally
            // uses it to time the call.
            if (MinoTia.Tracing.IWTrace.IsEntryEnabled)
            {
                MinoTia.Tracing.IWTrace.Entry(MethodInfo.GetCurrentMethod(), startTime);
            }

            try
            {
                // A null map gets UnexpectedError, not the null-parameter fault that missing
                // fields get below.
                if (map == null)
                    throw new FaultException<MinoTia.EVS.CTSEdit.UnexpectedError>(new MinoTia.EVS.CTSEdit.UnexpectedError("null parameter"));

                bool valid = true;
                valid = valid && map.MapName != null && map.SourceCodeSytemID != null && map.TargetCodeSystemID != null;

                if (!valid)
                    throw new FaultException<MinoTia.EVS.CTSEdit.NullMethodeParameterOrNoValueStored>(
                        new MinoTia.EVS.CTSEdit.NullMethodeParameterOrNoValueStored(""));


                DoMapModifications(map, null, false, OperationType.INSERT);
            }
            catch (FaultException)
            {
                throw;
            }
            catch (Exception)
            {
                throw new FaultException<MinoTia.EVS.CTSEdit.UnexpectedError>(new MinoTia.EVS.CTSEdit.UnexpectedError());
            }
            finally
            {
                //Logging the last message of the exposed method execution
                //Has to be within the finally because it has to be called in all ways out of the exposed method
                if (MinoTia.Tracing.IWTrace.IsExitEnabled)
                    MinoTia.Tracing.IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, startTime);
            }
        }
        /// <summary>Updates Map information.</summary>
        /// <param name="mapName">The name of the updated map
        /* A requirement uses this argument to determine the updated Map information
         * All the other parameters hold the new information for the Map
        */
        /// </param>
        public void UpdateMap(string oldMapName,
                              string mapName,
                              string sourceCsVersion,
                              string targetCSVersion,
                              string Description)
        {
            //Logging the first log of the Exposed method Execution
            DateTime startTime = System.DateTime.UtcNow;
            if (MinoTia.Tracing.IWTrace.IsEntryEnabled)
            {
                MinoTia.Tracing.IWTrace.Entry(MethodBase.GetCurrentMethod(), startTime);
            }
                        
            try
            {
                // Only the old name is required, because it identifies the row. All the other
                // values are taken as given, including null.
                if (oldMapName == null)
                    throw new FaultException<MinoTia.EVS.CTSEdit.NullMethodeParameterOrNoValueStored>(
                        new MinoTia.EVS.CTSEdit.NullMethodeParameterOrNoValueStored(""));


                // Only the name, versions and description are set here, so only these fields are
                // sent for the update.
                CTSVAPI.MapInfo mapInfoData = new CTSVAPI.MapInfo();
                mapInfoData.Description = Description;
                mapInfoData.MapName = mapName;
                mapInfoData.SourceCodeSystemVersion = sourceCsVersion;
                mapInfoData.TargetCodeSystemVersion = targetCSVersion;
            
                DoMapModifications(mapInfoData, oldMapName, false, OperationType.UPDATE);
            }
            catch (FaultException)
            {
                throw;
            }
            catch (Exception)
            {
                throw new FaultException<MinoTia.EVS.CTSEdit.UnexpectedError>(new MinoTia.EVS.CTSEdit.UnexpectedError());
            }
            finally
            {
                //Logging the last message of the exposed method execution
                //Has to be within the finally because it has to be called in all ways out of the exposed method
                if (MinoTia.Tracing.IWTrace.IsExitEnabled)
                    MinoTia.Tracing.IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, startTime);
            }
        }
        /// <summary>Deletes the Map with the specified Name.</summary>
        /// <param name="mapName">The name of the Map to be deleted.</param>
        /// <param name="cascade">
        /** If set to true, the Map Entries of the Map will be deleted as well.
         * Otherwise only the Map will be deleted. <br />
         * In this case though, in order the transaction to success
         * it is important that the specified Map has not any Map Entries
        */
        /// </param>

        public void DeleteMap(string mapName, bool cascade)
        {
            //Logging the first log of the Exposed method Execution
            DateTime startTime = System.DateTime.UtcNow;
            if (MinoTia.Tracing.IWTrace.IsEntryEnabled)
            {
                MinoTia.Tracing.IWTrace.Entry(MethodBase.GetCurrentMethod(), startTime);
            }

            try
            {
                // Only a null name is rejected here. An empty name is passed on to the database.
                if (mapName == null)
                    throw new FaultException<MinoTia.EVS.CTSEdit.NullMethodeParameterOrNoValueStored>(
                        new MinoTia.EVS.CTSEdit.NullMethodeParameterOrNoValueStored(""));


                // Whether entries block the delete when cascade is false is decided by the
                // database, and that comes back as a business fault.
                DoMapModifications(null, mapName, cascade, OperationType.DELETE);
            }
            catch (FaultException)
            {
                throw;
            }
            catch (Exception)
            {
                throw new FaultException<MinoTia.EVS.CTSEdit.UnexpectedError>(new MinoTia.EVS.CTSEdit.UnexpectedError());
            }
            finally
            {
                //Logging the last message of the exposed method execution
                //Has to be within the finally because it has to be called in all ways out of the exposed method
                if (MinoTia.Tracing.IWTrace.IsExitEnabled)
                    MinoTia.Tracing.IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, startTime);
            }
        }

        /// <summary>
        /// Builds a one-row MAP dataset, gives the row the state that matches the operation, and
        /// lets the data layer write it. This method has no catch of its own, so non-SQL exceptions
        /// reach the public caller, which wraps them.
        /// </summary>
        private static void DoMapModifications(MinoTia.EVS.CTSVAPI.MapInfo map, string oldMapName,
                                               bool deleteCascade, OperationType opType)
        {
            //Logging the first log of the Exposed method Execution
            DateTime startTime = System.DateTime.UtcNow;
            if (MinoTia.Tracing.IWTrace.IsEntryEnabled)
            {
                MinoTia.Tracing.IWTrace.Entry(MethodBase.GetCurrentMethod(), startTime);
            }

            try
            {
                EVS.CTSEdit.DTO.DSMap mapRows = new EVS.CTSEdit.DTO.DSMap();
                // With no map, this is a delete. The old name is the only key, and only the
                // cascade flag goes along with it.
                if (map == null)
                    mapRows.MAP.AddMAPRow(oldMapName, null, null, null, null, null, null, deleteCascade);
                else
                    mapRows.MAP.AddMAPRow(map.MapName, map.SourceCodeSytemID, map.TargetCodeSystemID,
                        map.SourceCodeSystemVersion, map.TargetCodeSystemVersion, map.Description, oldMapName, deleteCascade);

                mapRows.AcceptChanges();

                // AddMAPRow leaves the row Added, and SetAdded and SetModified only work on an
                // Unchanged row, so the AcceptChanges above must come first. It also makes Delete
                // mark the row Deleted instead of removing it outright, as it would for an Added
                // row, which would leave nothing for UpdateData to send.
                switch (opType)
                {
                    case OperationType.UPDATE:
                        // The dataset holds exactly one row, so index 0 is always that row.
                        mapRows.MAP[0].SetModified();
                        break;
                    case OperationType.INSERT:
                        mapRows.MAP[0].SetAdded();
                        break;
                    case OperationType.DELETE:
                        mapRows.MAP[0].Delete();
                        break;
                }

                try
                {
                    EVS.DAL.CodingSystemsDAL.UpdateData(mapRows);
                }
                catch (SqlException ex)
                {
                    //If a business exception is thrown the business exception wil be nested in db exception
                    //because of we threw it from an sql method
                    //CATCH BUSINESS EXCEPTION
                    if (ex.State > 9 && ex.Class == 12)
                        throw new FaultException<MinoTia.EVS.CTSEdit.CustomException>(
                            new MinoTia.EVS.CTSEdit.CustomException(
                                (MinoTia.EVS.CTSEdit.ExceptionType)ex.State, ex.Errors[0].Message));
                    //CATCH GENERAL DB EXCEPTION	
                    else
                        throw new FaultException<MinoTia.EVS.CTSEdit.UnexpectedError>(new MinoTia.EVS.CTSEdit.UnexpectedError());
                }
            }
            finally
            {
                //Logging the last message of the exposed method execution
                //Has to be within the finally because it has to be called in all ways out of the exposed method
                if (MinoTia.Tracing.IWTrace.IsExitEnabled)
                    MinoTia.Tracing.IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, startTime);
            }
        }
        /// <summary>Inserts a new Map Entry.</summary>
        /// <param name="mapEntryList">Contains one or more Map Entries.</param>
        public void InsertMapEntry(MinoTia.EVS.CTSVAPI.ListOfMapEntry mapEntryList)
        {
            //Logging the first log of the Exposed method Execution
            DateTime startTime = System.DateTime.UtcNow;
            if (MinoTia.Tracing.IWTrace.IsEntryEnabled)
            {
                MinoTia.Tracing.IWTrace.Entry(MethodBase.GetCurrentMethod(), startTime);
            }

            try
            {
                // Every entry in the list is written as an insert, all in one batch.
                DoMapEntryModifications(mapEntryList, null, OperationType.INSERT);
            }
            catch (FaultException)
            {
                throw;
            }
            catch (Exception)
            {
                throw new FaultException<MinoTia.EVS.CTSEdit.UnexpectedError>(new MinoTia.EVS.CTSEdit.UnexpectedError());
            }
            finally
            {
                //Logging the last message of the exposed method execution
                //Has to be within the finally because it has to be called in all ways out of the exposed method
                if (MinoTia.Tracing.IWTrace.IsExitEnabled)
                    MinoTia.Tracing.IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, startTime);
            }
        }

        /// <summary>
        /// Sets the row state that tells the data layer which statement to run for this row.
        /// </summary>
        private static void SetDataRowState(OperationType opType, DataRow dr)
        {
            //Logging the first log of the Exposed method Execution
            DateTime startTime = System.DateTime.UtcNow;
            if (MinoTia.Tracing.IWTrace.IsEntryEnabled)
            {
                MinoTia.Tracing.IWTrace.Entry(MethodBase.GetCurrentMethod(), startTime);
            }

            try
            {
                // Same reason as in DoMapModifications: the row arrives Added from
                // AddMAP_ENTRYRow, so it must be made Unchanged before SetAdded or SetModified can
                // be called, and before Delete will keep it as a Deleted row for the update.
                dr.AcceptChanges();
                switch (opType)
                {
                    case OperationType.DELETE:
                        dr.Delete();
                        break;
                    case OperationType.INSERT:
                        dr.SetAdded();
                        break;
                    case OperationType.UPDATE:
                        dr.SetModified();
                        break;
                }
            }
            finally
            {
                //Logging the last message of the exposed method execution
                //Has to be within the finally because it has to be called in all ways out of the exposed method
                if (MinoTia.Tracing.IWTrace.IsExitEnabled)
                    MinoTia.Tracing.IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, startTime);
            }

        }

        /// <summary>
        /// Throws a typed fault on the first missing part of the key: the key itself, the map name,
        /// the source code or the target code. Empty strings count as missing, the same as null.
        /// </summary>
        private static void ValidateMapEntryKey(MinoTia.EVS.CTSVAPI.MapEntryKey entry)
        {
            //Logging the first log of the Exposed method Execution
            DateTime startTime = System.DateTime.UtcNow;
            if (MinoTia.Tracing.IWTrace.IsEntryEnabled)
            {
                MinoTia.Tracing.IWTrace.Entry(MethodBase.GetCurrentMethod(), startTime);
            }

            try
            {
                if (entry == null)
                    throw new FaultException<MinoTia.EVS.CTSEdit.CustomException>(
                        new MinoTia.EVS.CTSEdit.CustomException(MinoTia.EVS.CTSEdit.ExceptionType.MAPENTRY_ENTRY_NULL, null));

                if (string.IsNullOrEmpty(entry.MapName))
                    throw new FaultException<MinoTia.EVS.CTSEdit.CustomException>(
                        new MinoTia.EVS.CTSEdit.CustomException(MinoTia.EVS.CTSEdit.ExceptionType.MAPENTRY_ENTRY_NULL, entry.MapName));

                if (string.IsNullOrEmpty(entry.SourceConceptCode))
                    throw new FaultException<MinoTia.EVS.CTSEdit.CustomException>(
                        new MinoTia.EVS.CTSEdit.CustomException(MinoTia.EVS.CTSEdit.ExceptionType.CODING_ENTRY_NULL, entry.SourceConceptCode));

                if (string.IsNullOrEmpty(entry.TargetConceptCode))
                    throw new FaultException<MinoTia.EVS.CTSEdit.CustomException>(
                        new MinoTia.EVS.CTSEdit.CustomException(MinoTia.EVS.CTSEdit.ExceptionType.CODING_ENTRY_NULL, entry.TargetConceptCode));
            }
            finally
            {
                //Logging the last message of the exposed method execution
                //Has to be within the finally because it has to be called in all ways out of the exposed method
                if (MinoTia.Tracing.IWTrace.IsExitEnabled)
                    MinoTia.Tracing.IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, startTime);
            }

        }
        /// <summary>
        /// All entries go into one dataset and are written with a single UpdateData call. If any
        /// entry fails validation, the method throws before anything is written. If both lists are
        /// null, an empty dataset is passed on.
        /// </summary>
        private static void DoMapEntryModifications(MinoTia.EVS.CTSVAPI.ListOfMapEntry mapEntryList,
                            MinoTia.EVS.CTSVAPI.ListOfmapEntryKey keys, OperationType opType)
        {
            //Logging the first log of the Exposed method Execution
            DateTime startTime = System.DateTime.UtcNow;
            if (MinoTia.Tracing.IWTrace.IsEntryEnabled)
            {
                MinoTia.Tracing.IWTrace.Entry(MethodBase.GetCurrentMethod(), startTime);
            }

            try
            {
                EVS.CTSEdit.DTO.DSMapEntry mapRows = new EVS.CTSEdit.DTO.DSMapEntry();
                if (mapEntryList != null)
                {
                    // A null list is skipped, but a null element stops the whole batch.
                    foreach (MinoTia.EVS.CTSVAPI.MapEntry entry in mapEntryList)
                    {
                        if (entry == null)
                            throw new FaultException<MinoTia.EVS.CTSEdit.CustomException>(
                                new MinoTia.EVS.CTSEdit.CustomException(MinoTia.EVS.CTSEdit.ExceptionType.MAPENTRY_ENTRY_NULL, null));

                        // The key must be checked before it is read on the next line, because a
                        // null key would otherwise give a NullReferenceException in place of a
                        // typed fault.
                        ValidateMapEntryKey(entry.Key);

                        DataRow dr = mapRows.MAP_ENTRY.AddMAP_ENTRYRow(entry.Key.MapName, entry.Key.SourceConceptCode, entry.Key.TargetConceptCode, entry.Quality);
                        SetDataRowState(opType, dr);
                    }
                }
                if (keys != null)
                {
                    foreach (MinoTia.EVS.CTSVAPI.MapEntryKey key in keys)
                    {
                        ValidateMapEntryKey(key);

                        // Rows built from keys alone carry no quality, so this path is meant for
                        // deletes, where only the key columns matter.
                        DataRow dr = mapRows.MAP_ENTRY.AddMAP_ENTRYRow(key.MapName, key.SourceConceptCode, key.TargetConceptCode, null);
                        SetDataRowState(opType, dr);
                    }
                }
                try
                {
                    EVS.DAL.CodingSystemsDAL.UpdateData(mapRows);
                }
                catch (SqlException ex)
                {
                    //If a business exception is thrown the business exception wil be nested in db exception
                    //because of we threw it from an sql method
                    //CATCH BUSINESS EXCEPTION
                    if (ex.State > 9 && ex.Class == 12)
                        throw new FaultException<MinoTia.EVS.CTSEdit.CustomException>(
                            new MinoTia.EVS.CTSEdit.CustomException(
                                (MinoTia.EVS.CTSEdit.ExceptionType)ex.State, ex.Errors[0].Message));
                    //CATCH GENERAL DB EXCEPTION
                    else
                        throw new FaultException<MinoTia.EVS.CTSEdit.UnexpectedError>(new MinoTia.EVS.CTSEdit.UnexpectedError());
                }
            }
            finally
            {
                //Logging the last message of the exposed method execution
                //Has to be within the finally because it has to be called in all ways out of the exposed method
                if (MinoTia.Tracing.IWTrace.IsExitEnabled)
                    MinoTia.Tracing.IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, startTime);
            }
        }
        /// <summary>Updates the specified Map Entry.</summary>
        /// <param name="entryKey">Unique identifier of the Map Entry to be updated.</param>
        /// <param name="newQuality">The new quality for the Map Entry.</param>
        public void UpdateMapEntry(MinoTia.EVS.CTSVAPI.MapEntryKey entryKey, string newQuality)
        {
            //Logging the first log of the Exposed method Execution
            DateTime startTime = System.DateTime.UtcNow;
            if (MinoTia.Tracing.IWTrace.IsEntryEnabled)
            {
                MinoTia.Tracing.IWTrace.Entry(MethodBase.GetCurrentMethod(), startTime);
            }

            try
            {
                // The key is validated before it is read below, so a bad key gives a typed fault
                // rather than a NullReferenceException.
                ValidateMapEntryKey(entryKey);


                // Only the quality column is new. The three key columns pick out which existing
                // entry to change.
                CTSEdit.DTO.DSMapEntry mapRow = new CTSEdit.DTO.DSMapEntry();
                mapRow.MAP_ENTRY.AddMAP_ENTRYRow(entryKey.MapName, entryKey.SourceConceptCode,
                                                               entryKey.TargetConceptCode, newQuality);

                mapRow.AcceptChanges();
                // The row is made Unchanged first, because SetModified only works on an Unchanged
                // row.
                mapRow.MAP_ENTRY[0].SetModified();

                try
                {
                    EVS.DAL.CodingSystemsDAL.UpdateData(mapRow);
                }
                catch (SqlException ex)
                {
                    //If a business exception is thrown the business exception wil be nested in db exception
                    //because of we threw it from an sql method
                    //CATCH BUSINESS EXCEPTION
                    if (ex.State > 9 && ex.Class == 12)
                        throw new FaultException<MinoTia.EVS.CTSEdit.CustomException>(
                            new MinoTia.EVS.CTSEdit.CustomException(
                                (MinoTia.EVS.CTSEdit.ExceptionType)ex.State, ex.Errors[0].Message));
                    //CATCH GENERAL DB EXCEPTION
                    else
                        throw new FaultException<MinoTia.EVS.CTSEdit.UnexpectedError>(new MinoTia.EVS.CTSEdit.UnexpectedError());
                }
            }
            catch (FaultException)
            {
                throw;
            }
            catch (Exception)
            {
                throw new FaultException<MinoTia.EVS.CTSEdit.UnexpectedError>(new MinoTia.EVS.CTSEdit.UnexpectedError());
            }
            finally
            {
                //Logging the last message of the exposed method execution
                //Has to be within the finally because it has to be called in all ways out of the exposed method
                if (MinoTia.Tracing.IWTrace.IsExitEnabled)
                    MinoTia.Tracing.IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, startTime);
            }
        }
        /// <summary>Deletes Map Entries with the specified Map Name.</summary>
        /// <param name="entryKey">Unique identifiers of the Map Entries to be deleted.</param>
        public void DeleteMapEntry(MinoTia.EVS.CTSVAPI.ListOfmapEntryKey entryKey)
        {
            //Logging the first log of the Exposed method Execution
            DateTime startTime = System.DateTime.UtcNow;
            if (MinoTia.Tracing.IWTrace.IsEntryEnabled)
            {
                MinoTia.Tracing.IWTrace.Entry(MethodBase.GetCurrentMethod(), startTime);
            }

            try
            {
                // The keys alone are enough to delete, so no entry data is passed.
                DoMapEntryModifications(null, entryKey, OperationType.DELETE);
            }
            catch (FaultException)
            {
                throw;
            }
            catch (Exception)
            {
                throw new FaultException<MinoTia.EVS.CTSEdit.UnexpectedError>(new MinoTia.EVS.CTSEdit.UnexpectedError());
            }
            finally
            {
                //Logging the last message of the exposed method execution
                //Has to be within the finally because it has to be called in all ways out of the exposed method
                if (MinoTia.Tracing.IWTrace.IsExitEnabled)
                    MinoTia.Tracing.IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, startTime);
            }
        }
    }
}
