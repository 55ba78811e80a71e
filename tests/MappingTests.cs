/*
 * Drives CTSEditCodeMapping in process against the test database and compares the map and
 * map_entry tables, read back as '|'-joined rows. Judging by the expected strings, a map row is
 * name|source|target|source version|target version|description and an entry row is map|source
 * code|target code|quality. Most tests start from one map "M" with two entries. The tests cover
 * renaming that reaches the entries, cascade and refused deletes, key-only entry updates, and the
 * fault each kind of bad input yields.
 */
using System.ServiceModel;
using MinoTia.EVS.CTSEdit;
using MinoTia.EVS.CTSService;
using MinoTia.EVS.CTSVAPI;
using Xunit;

namespace Backend.Tests
{
    /// <summary>Maps and map entries (CTSEditCodeMapping).</summary>
    public class MappingTests : TestDatabase
    {
        private readonly CTSEditCodeMapping service = new CTSEditCodeMapping();

        /// <summary>
        /// Every map built here uses the same code systems and versions, so two maps differ only by
        /// name. For example, Map("M1") is stored as "M1|SRC|TGT|1|2|d".
        /// </summary>
        private static MapInfo Map(string name)
        {
            return new MapInfo { MapName = name, SourceCodeSytemID = "SRC", TargetCodeSystemID = "TGT",
                                 SourceCodeSystemVersion = "1", TargetCodeSystemVersion = "2", Description = "d" };
        }

        /// <summary>
        /// Quality may be null. Calls that need only a key build a full entry and take its Key.
        /// </summary>
        private static MapEntry Entry(string map, string source, string target, string quality)
        {
            return new MapEntry { Key = new MapEntryKey { MapName = map, SourceConceptCode = source, TargetConceptCode = target }, Quality = quality };
        }

        /// <summary>
        /// Creates map M with entries a-&gt;x "good" and b-&gt;y "poor". Entries() sorts by source
        /// code, so they read back in that order.
        /// </summary>
        private void InsertMapWithEntries()
        {
            service.InsertMap(Map("M"));
            service.InsertMapEntry(new ListOfMapEntry { Entry("M", "a", "x", "good"), Entry("M", "b", "y", "poor") });
        }

        private static string[] Maps()
        {
            // Each row comes from TestDatabase.Query, with columns joined by '|' and sorted by map
            // name.
            return Query("SELECT * FROM map ORDER BY map_name").ToArray();
        }

        private static string[] Entries()
        {
            return Query("SELECT * FROM map_entry ORDER BY source_concept_code").ToArray();
        }

        [Fact]
        public void InsertMapStoresTheMap()
        {
            service.InsertMap(Map("M1"));
            service.InsertMap(Map("M2"));
            Assert.Equal(new[] { "M1|SRC|TGT|1|2|d", "M2|SRC|TGT|1|2|d" }, Maps());
        }

        [Fact]
        public void UpdateMapRenamesTheMapAndSetsVersionsAndDescription()
        {
            InsertMapWithEntries();
            // Renames M to N and sets the versions to 3 and 4 and the description to "new". The
            // expected entries also carry N, so the rename must reach the map_entry rows.
            service.UpdateMap("M", "N", "3", "4", "new");
            Assert.Equal(new[] { "N|SRC|TGT|3|4|new" }, Maps());
            Assert.Equal(new[] { "N|a|x|good", "N|b|y|poor" }, Entries());
        }

        [Fact]
        public void DeleteMapWithCascadeRemovesItsEntries()
        {
            InsertMapWithEntries();
            service.DeleteMap("M", true);
            Assert.Empty(Maps());
            Assert.Empty(Entries());
        }

        [Fact]
        public void DeleteMapWithoutCascadeIsRefusedWhileEntriesExist()
        {
            InsertMapWithEntries();
            // With entries present and no cascade, the call is refused with IM_ChangesNotCommitted
            // and a message that names the map. The map and both entries stay in place.
            var fault = Assert.Throws<FaultException<CustomException>>(() => service.DeleteMap("M", false));
            Assert.Equal(ExceptionType.IM_ChangesNotCommitted, fault.Detail.Type);
            Assert.Contains("M", fault.Detail.Message);
            Assert.Single(Maps());
            Assert.Equal(2, Entries().Length);

            // After both entries are removed by their keys, the same non-cascading delete
            // succeeds.
            service.DeleteMapEntry(new ListOfmapEntryKey { Entry("M", "a", "x", null).Key, Entry("M", "b", "y", null).Key });
            service.DeleteMap("M", false);
            Assert.Empty(Maps());
        }

        [Fact]
        public void InsertMapEntryStoresEachEntry()
        {
            InsertMapWithEntries();
            Assert.Equal(new[] { "M|a|x|good", "M|b|y|poor" }, Entries());
        }

        [Fact]
        public void UpdateMapEntryChangesOnlyThatEntrysQuality()
        {
            InsertMapWithEntries();
            // The entry is found by its key alone, so only b->y changes to "fair" and a->x keeps
            // "good".
            service.UpdateMapEntry(Entry("M", "b", "y", null).Key, "fair");
            Assert.Equal(new[] { "M|a|x|good", "M|b|y|fair" }, Entries());
        }

        [Fact]
        public void DeleteMapEntryRemovesTheGivenEntries()
        {
            InsertMapWithEntries();
            service.InsertMapEntry(new ListOfMapEntry { Entry("M", "c", "z", null) });
            service.DeleteMapEntry(new ListOfmapEntryKey { Entry("M", "a", "x", null).Key, Entry("M", "c", "z", null).Key });
            Assert.Equal(new[] { "M|b|y|poor" }, Entries());
        }

        [Fact]
        public void InsertMapChecksItsInput()
        {
            // A null map faults as UnexpectedError, but a map without a source code system id
            // faults as NullMethodeParameterOrNoValueStored. So does an update with a null old
            // name. No map is stored by any of these calls.
            Assert.Throws<FaultException<UnexpectedError>>(() => service.InsertMap(null));
            MapInfo noSource = Map("M");
            noSource.SourceCodeSytemID = null;
            Assert.Throws<FaultException<NullMethodeParameterOrNoValueStored>>(() => service.InsertMap(noSource));
            Assert.Throws<FaultException<NullMethodeParameterOrNoValueStored>>(() => service.UpdateMap(null, "N", null, null, null));
            Assert.Empty(Maps());
        }

        [Fact]
        public void MapEntriesWithAMissingKeyPartAreRefusedBeforeAnythingIsWritten()
        {
            service.InsertMap(Map("M"));
            // The valid first entry comes before the null one, yet the final
            // Assert.Empty(Entries()) shows it was not written. An empty map name also yields
            // MAPENTRY_ENTRY_NULL, while a null target code yields CODING_ENTRY_NULL.
            var nullEntry = Assert.Throws<FaultException<CustomException>>(
                () => service.InsertMapEntry(new ListOfMapEntry { Entry("M", "a", "x", "q"), null }));
            Assert.Equal(ExceptionType.MAPENTRY_ENTRY_NULL, nullEntry.Detail.Type);
            var noMapName = Assert.Throws<FaultException<CustomException>>(() => service.UpdateMapEntry(Entry("", "a", "x", null).Key, "q"));
            Assert.Equal(ExceptionType.MAPENTRY_ENTRY_NULL, noMapName.Detail.Type);
            var noTarget = Assert.Throws<FaultException<CustomException>>(
                () => service.DeleteMapEntry(new ListOfmapEntryKey { Entry("M", "a", null, null).Key }));
            Assert.Equal(ExceptionType.CODING_ENTRY_NULL, noTarget.Detail.Type);
            Assert.Empty(Entries());
        }

        [Fact]
        public void AnOtherDatabaseErrorBecomesUnexpectedError()
        {
            service.InsertMap(Map("M"));
            // Inserting the same map name a second time fails in the database. That failure
            // reaches the client as UnexpectedError.
            Assert.Throws<FaultException<UnexpectedError>>(() => service.InsertMap(Map("M")));
        }
    }
}
