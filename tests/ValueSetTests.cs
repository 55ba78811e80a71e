/*
 * Tests CTSMessageEdit in process: value sets, their code references and included value sets,
 * their expansion into value_set_code, and vocabulary domains with their links to value sets.
 * InsertValueSets writes value sets on code system CS and adds four relation rows directly in SQL,
 * and the expansion tests trace those rows. Rows are compared as '|'-joined strings, and
 * notifications as "ValueSet id operation". Each group of operations also has a test that records
 * which fault class or ExceptionType bad input yields.
 */
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using MinoTia.EVS.CTSEdit;
using MinoTia.EVS.CTSMAPI;
using MinoTia.EVS.CTSService;
using Xunit;

namespace Backend.Tests
{
    /// <summary>Value sets, their references and vocabulary domains (CTSMessageEdit).</summary>
    public class ValueSetTests : TestDatabase
    {
        private readonly CTSMessageEdit service = new CTSMessageEdit();

        /// <summary>
        /// With a null id the descriptor has no ValueSet_id, so a call can name the value set by
        /// its name only. DeleteValueSet with Set(null, "V2 name") relies on this.
        /// </summary>
        private static ValueSetDescriptor Set(string id, string name = null)
        {
            return new ValueSetDescriptor { ValueSet_id = id == null ? null : new Identifier { V = id }, ValueSet_name = name == null ? null : new Text { text = name } };
        }

        /// <summary>
        /// By default the code itself is included, has no relationship and is not limited to
        /// leaves.
        /// </summary>
        private static ValueSetCodeReference Code(string code, string relationship = null, bool include = true, bool leafOnly = false)
        {
            return new ValueSetCodeReference { Referenced_code = new Text { text = code }, Relationship_code = relationship == null ? null : new Text { text = relationship },
                                               IncludeReferencedCode = new Flag { value = include }, LeafOnly = new Flag { value = leafOnly } };
        }

        private static ValueSetConstructor Includes(string id)
        {
            // Includes the named value set with IncludeHeadCode set. The constructor row then
            // reads "...|True".
            return new ValueSetConstructor { IncludedValueSet = Set(id), IncludeHeadCode = new Flag { value = true } };
        }

        /// <summary>Value sets on code system CS, whose is_a relations are b -> a, c -> b, d -> a.</summary>
        private void InsertValueSets(params string[] ids)
        {
            // All five lists have one element per id: code system "CS", flag false, expression
            // "expr" and description "desc". The relation rows make b and d children of a and c a
            // child of b. The part_of row e->a should never show up in an is_a expansion.
            // Notifications are cleared so each test sees only its own calls.
            service.InsertValueSet(ids.Select(id => Set(id, id + " name")).ToList(), ids.Select(id => "CS").ToList(),
                                   ids.Select(id => false).ToList(), ids.Select(id => "expr").ToList(), ids.Select(id => "desc").ToList());
            Execute("INSERT INTO relation (coding_scheme_id, association, source_concept_code, source_cs_id, target_concept_code, target_cs_id) "
                  + "VALUES ('CS', 'is_a', 'b', 'CS', 'a', 'CS'), ('CS', 'is_a', 'c', 'CS', 'b', 'CS'), ('CS', 'is_a', 'd', 'CS', 'a', 'CS'), "
                  + "('CS', 'part_of', 'e', 'CS', 'a', 'CS')");
            Notifications.Clear();
        }

        private static List<string> Expansion(string id)
        {
            // Reads the sorted codes of one value set's expansion, passing the id as @p0.
            return Query("SELECT concept_code FROM value_set_code WHERE value_set_id = @p0 ORDER BY 1", id);
        }

        [Fact]
        public void InsertValueSetStoresEachValueSet()
        {
            InsertValueSets("V1", "V2");
            // The expected strings give the value_set column order: id|name|flag|code
            // system|defining expression|description.
            Assert.Equal(new[] { "V1|V1 name|False|CS|expr|desc", "V2|V2 name|False|CS|expr|desc" }, Query("SELECT * FROM value_set ORDER BY 1"));
            // A null expression list is accepted. The call records a single "ValueSet V3 create"
            // notification.
            service.InsertValueSet(new List<ValueSetDescriptor> { Set("V3") }, new List<string> { "CS" }, new List<bool> { true }, null, new List<string> { "d" });
            Assert.Equal(new[] { "ValueSet V3 create" }, Notifications);
        }

        [Fact]
        public void UpdateValueSetSetsNameDefiningExpressionAndDescription()
        {
            InsertValueSets("V1", "V2");
            // V2 is sent without a name and keeps "V2 name". Its null expression is stored as null
            // and reads back as an empty field. Each value set in the list raises its own update
            // notification.
            service.UpdateValueSet(new List<ValueSetDescriptor> { Set("V1", "new"), Set("V2") }, new List<string> { "e1", null }, new List<string> { "d1", "d2" });
            Assert.Equal(new[] { "V1|new|False|CS|e1|d1", "V2|V2 name|False|CS||d2" }, Query("SELECT * FROM value_set ORDER BY 1"));
            Assert.Equal(new[] { "ValueSet V1 update", "ValueSet V2 update" }, Notifications);
        }

        [Fact]
        public void DeleteValueSetRemovesTheValueSets()
        {
            InsertValueSets("V1", "V2", "V3");
            service.DeleteValueSet(new List<ValueSetDescriptor> { Set("V1"), Set("V3") });
            Assert.Equal(new[] { "V2" }, Query("SELECT value_set_id FROM value_set"));
            Assert.Equal(new[] { "ValueSet V1 delete", "ValueSet V3 delete" }, Notifications);
            // The null entry is passed over without a fault, and V2 is found by name alone and
            // deleted.
            service.DeleteValueSet(new List<ValueSetDescriptor> { null, Set(null, "V2 name") });
            Assert.Empty(Query("SELECT value_set_id FROM value_set"));
        }

        [Fact]
        public void ValueSetInputIsChecked()
        {
            // Null lists give NullMethodeParameterOrNoValueStored. One descriptor with zero code
            // systems gives UnexpectedNumberOfAttributes. A null delete list gives
            // IM_ChangesNotCommitted, and an empty id for ReExpand gives the null-parameter fault.
            Assert.Throws<FaultException<NullMethodeParameterOrNoValueStored>>(() => service.InsertValueSet(null, null, null, null, null));
            Assert.Throws<FaultException<UnexpectedNumberOfAttributes>>(
                () => service.InsertValueSet(new List<ValueSetDescriptor> { Set("V1") }, new List<string>(), new List<bool> { true }, null, new List<string>()));
            Assert.Equal(ExceptionType.IM_ChangesNotCommitted, Assert.Throws<FaultException<CustomException>>(() => service.DeleteValueSet(null)).Detail.Type);
            Assert.Throws<FaultException<NullMethodeParameterOrNoValueStored>>(() => service.ReExpandValueSet(""));
            InsertValueSets("V1");
            // By this point V1 already exists, so inserting it again fails in the database and
            // comes back as UnexpectedError.
            Assert.Throws<FaultException<UnexpectedError>>(
                () => service.InsertValueSet(new List<ValueSetDescriptor> { Set("V1") }, new List<string> { "CS" }, new List<bool> { true }, null, new List<string> { null }));
        }

        [Fact]
        public void ReExpandValueSetFollowsRelationshipsLeafOnlyAndIncludedValueSets()
        {
            InsertValueSets("V1", "V2", "V3");
            // V1 follows is_a from a without including a, which yields b and d (direct children)
            // and c (through b). V2 includes a with leaf-only, which yields a, c and d, because b
            // has child c and is no leaf, and it adds the plain code x. V3 has only y of its own.
            Execute("INSERT INTO referenced_code (value_set_id, referenced_code, include_referenced_code, relationship_code, leaf_only) "
                  + "VALUES ('V1', 'a', false, 'is_a', false), ('V2', 'a', true, 'is_a', true), ('V2', 'x', true, NULL, false), ('V3', 'y', true, NULL, false)");
            // V3 includes V2 and V2 includes V1. V3's expansion, a b c d x y, shows that inclusion
            // is followed through both levels.
            Execute("INSERT INTO value_set_constructor (value_set_id, included_value_set_id) VALUES ('V3', 'V2'), ('V2', 'V1')");

            service.ReExpandValueSet("V1");
            service.ReExpandValueSet("V3");

            Assert.Equal(new[] { "b", "c", "d" }, Expansion("V1"));
            Assert.Equal(new[] { "a", "b", "c", "d", "x", "y" }, Expansion("V3"));
            // With the constructors removed, V2 re-expands to its own references only: a, c, d and
            // x.
            Execute("DELETE FROM value_set_constructor");
            service.ReExpandValueSet("V2");
            Assert.Equal(new[] { "a", "c", "d", "x" }, Expansion("V2"));
        }

        [Fact]
        public void ReExpandValueSetOfAnUnknownValueSetIsNotCommitted()
        {
            // An id with no value set is reported as a CustomException with IM_ChangesNotCommitted
            // rather than as an empty expansion.
            var fault = Assert.Throws<FaultException<CustomException>>(() => service.ReExpandValueSet("nope"));
            Assert.Equal(ExceptionType.IM_ChangesNotCommitted, fault.Detail.Type);
        }

        [Fact]
        public void InsertValueSetCodeReferenceStoresCodesAndExpandsThem()
        {
            InsertValueSets("V1");
            // a is referenced through is_a and excluded, giving b, c and d, and z is plain. The
            // flag list has one element for two codes, and the last column reads True for a and
            // False for z. The value set gets one update notification.
            service.InsertValueSet_CodeReferece(Set("V1"), new List<ValueSetCodeReference> { Code("a", "is_a", false), Code("z") }, new List<bool> { true });
            Assert.Equal(new[] { "V1|a|False|is_a|False|False|True", "V1|z|True||False|False|False" }, Query("SELECT * FROM referenced_code ORDER BY 2"));
            Assert.Equal(new[] { "b", "c", "d", "z" }, Expansion("V1"));
            Assert.Equal(new[] { "ValueSet V1 update" }, Notifications);
        }

        [Fact]
        public void MoreThanTenCodesAreExpandedByReExpandingTheValueSet()
        {
            InsertValueSets("V1");
            // Range(10, 11) yields k10 through k20, eleven codes. Because all are two-digit,
            // string order matches numeric order, so the list compares equal to the sorted
            // expansion.
            List<string> codes = Enumerable.Range(10, 11).Select(i => "k" + i).ToList();
            service.InsertValueSet_CodeReferece(Set("V1"), codes.Select(code => Code(code)).ToList(), null);
            Assert.Equal(codes, Expansion("V1"));
            // Each code is updated to not be included and has no relationship, so nothing of V1
            // remains in the expansion.
            service.UpdateValueSet_CodeReference(Set("V1"), codes.Select(code => Code(code, null, false)).ToList(), codes.Select(code => false).ToList());
            Assert.Empty(Expansion("V1"));
        }

        [Fact]
        public void UpdateValueSetCodeReferenceChangesTheCodesAndTheExpansion()
        {
            InsertValueSets("V1");
            service.InsertValueSet_CodeReferece(Set("V1"), new List<ValueSetCodeReference> { Code("a"), Code("z") }, null);
            Notifications.Clear();
            // a becomes is_a, excluded and leaf-only. The leaves under a are c and d, since b has
            // child c, and z stays.
            service.UpdateValueSet_CodeReference(Set("V1"), new List<ValueSetCodeReference> { Code("a", "is_a", false, true) }, new List<bool> { true });
            Assert.Equal(new[] { "c", "d", "z" }, Expansion("V1"));
            Assert.Equal(new[] { "ValueSet V1 update" }, Notifications);
            // A reference with only the code set, together with a false flag, brings the expansion
            // back to a and z.
            service.UpdateValueSet_CodeReference(Set("V1"), new List<ValueSetCodeReference> { new ValueSetCodeReference { Referenced_code = new Text { text = "a" } } }, new List<bool> { false });
            Assert.Equal(new[] { "a", "z" }, Expansion("V1"));
        }

        [Fact]
        public void DeleteValueSetCodeReferenceRemovesTheCodesFromTheExpansion()
        {
            InsertValueSets("V1");
            // a is referenced through part_of, so its expansion brings in e. The assertion after
            // the delete shows that removing a also removes e from the expansion, leaving only z.
            service.InsertValueSet_CodeReferece(Set("V1"), new List<ValueSetCodeReference> { Code("a", "part_of"), Code("z"), Code("w") }, null);
            Notifications.Clear();
            service.DeleteValueSet_CodeReference(Set("V1"), new List<string> { "a", "w" });
            Assert.Equal(new[] { "ValueSet V1 update" }, Notifications);
            Assert.Equal(new[] { "z" }, Query("SELECT referenced_code FROM referenced_code"));
            Assert.Equal(new[] { "z" }, Expansion("V1"));
        }

        [Fact]
        public void CodeReferenceInputIsChecked()
        {
            // A null reference list is a NullMethodeParameterOrNoValueStored. A descriptor with
            // only a name, in an update, gives IM_ValueSetIDMismatch. A null reference inside the
            // list gives UnexpectedError.
            Assert.Throws<FaultException<NullMethodeParameterOrNoValueStored>>(() => service.InsertValueSet_CodeReferece(Set("V1"), null, null));
            Assert.Equal(ExceptionType.IM_ValueSetIDMismatch, Assert.Throws<FaultException<CustomException>>(
                () => service.UpdateValueSet_CodeReference(Set(null, "n"), new List<ValueSetCodeReference>(), new List<bool>())).Detail.Type);
            Assert.Throws<FaultException<UnexpectedError>>(() => service.InsertValueSet_CodeReferece(Set("V1"), new List<ValueSetCodeReference> { null }, null));
        }

        [Fact]
        public void ValueSetReferencesAreInsertedUpdatedAndDeleted()
        {
            InsertValueSets("V1", "V2", "V3");
            // The second constructor names V3 by name only and has no head-code flag. It is stored
            // under V3's id with include_head_code False.
            service.InsertValueSet_ValueSetReferece(Set("V1"), new List<ValueSetConstructor> { Includes("V2"), new ValueSetConstructor { IncludedValueSet = Set(null, "V3 name") } });
            Assert.Equal(new[] { "V1|V2|True", "V1|V3|False" }, Query("SELECT value_set_id, included_value_set_id, include_head_code FROM value_set_constructor ORDER BY 2"));

            // The update leaves out the flag, so V2's head code goes from True to False, while
            // V3's row is untouched.
            service.UpdateValueSet_ValueSetReference(Set("V1"), new List<ValueSetConstructor> { new ValueSetConstructor { IncludedValueSet = Set("V2") } });
            Assert.Equal(new[] { "V1|V2|False", "V1|V3|False" }, Query("SELECT value_set_id, included_value_set_id, include_head_code FROM value_set_constructor ORDER BY 2"));

            service.DeleteValueSet_ValueSetReference(Set("V1"), new List<ValueSetConstructor> { new ValueSetConstructor { IncludedValueSet = Set("V3") } });
            Assert.Equal(new[] { "V1|V2" }, Query("SELECT value_set_id, included_value_set_id FROM value_set_constructor"));
            // Insert, update and delete of references each notify one update of V1, three in all.
            Assert.Equal(new[] { "ValueSet V1 update", "ValueSet V1 update", "ValueSet V1 update" }, Notifications);

            // An included value set with neither id nor name cannot be matched and gives
            // IM_ValueSetIDMismatch.
            Assert.Equal(ExceptionType.IM_ValueSetIDMismatch, Assert.Throws<FaultException<CustomException>>(
                () => service.InsertValueSet_ValueSetReferece(Set("V1"), new List<ValueSetConstructor> { new ValueSetConstructor { IncludedValueSet = Set(null) } })).Detail.Type);
        }

        [Fact]
        public void VocabularyDomainValueSetLinksAreInsertedUpdatedAndDeleted()
        {
            InsertValueSets("V1", "V2");
            // Creates domain D with an empty description list and no third list.
            service.Insert(new List<string> { "D" }, new List<string>(), null);
            // There are two descriptors but only one code, so V2's link gets a null third column
            // and reads "D|V2|".
            service.InsertVocabularyDomain_ValueSet(new List<ValueSetDescriptor> { Set("V1", "n"), Set("V2") }, new List<string> { "D", "D" }, new List<string> { "c1" });
            Assert.Equal(new[] { "D|V1|c1", "D|V2|" }, Query("SELECT * FROM vocabulary_domain_value_set ORDER BY 2"));

            // The old link (V1, c1) is replaced by the new one (V2, c2). Ordered by the third
            // column, PostgreSQL puts the null last, so "D|V2|c2" comes before "D|V2|".
            service.UpdateVocabularyDomain_ValueSet(new List<ValueSetDescriptor> { Set("V2") }, new List<string> { "D" }, new List<string> { "c2" },
                                                    new List<ValueSetDescriptor> { Set("V1") }, new List<string> { "c1" });
            Assert.Equal(new[] { "D|V2|c2", "D|V2|" }, Query("SELECT * FROM vocabulary_domain_value_set ORDER BY 3"));

            // Only the link whose value set, domain and code all match is removed. The link with a
            // null code stays.
            service.DeleteVocabularyDomain_ValueSet(new List<ValueSetDescriptor> { Set("V2") }, new List<string> { "D" }, new List<string> { "c2" });
            Assert.Equal(new[] { "D|V2|" }, Query("SELECT * FROM vocabulary_domain_value_set"));

            // An empty descriptor list with null lists is a NullMethodeParameterOrNoValueStored. A
            // descriptor without id or name gives IM_ValueSetIDMismatch.
            Assert.Throws<FaultException<NullMethodeParameterOrNoValueStored>>(() => service.InsertVocabularyDomain_ValueSet(new List<ValueSetDescriptor>(), null, null));
            Assert.Equal(ExceptionType.IM_ValueSetIDMismatch, Assert.Throws<FaultException<CustomException>>(
                () => service.DeleteVocabularyDomain_ValueSet(new List<ValueSetDescriptor> { Set(null) }, new List<string> { "D" }, new List<string> { null })).Detail.Type);
        }

        [Fact]
        public void InsertVocabularyDomainStoresDomainsAndRefusesAnExistingOne()
        {
            // The lists are matched by position and may be shorter than the domain list. Judging
            // by the rows, D1 gets description "first" and restricted domain "R", D2 gets nulls,
            // and the columns read domain|restricted|description.
            service.Insert(new List<string> { "D1", "D2" }, new List<string> { "first" }, new List<string> { "R" });
            Assert.Equal(new[] { "D1|R|first", "D2||" }, Query("SELECT * FROM vocabulary_domain ORDER BY 1"));
            // Inserting D1 again is refused with IM_VocabularyDomain_AlreadyExists. A description
            // without a domain gives UnexpectedNumberOfAttributes.
            var fault = Assert.Throws<FaultException<CustomException>>(() => service.Insert(new List<string> { "D1" }, new List<string>(), null));
            Assert.Equal(ExceptionType.IM_VocabularyDomain_AlreadyExists, fault.Detail.Type);
            Assert.Throws<FaultException<UnexpectedNumberOfAttributes>>(() => service.Insert(new List<string>(), new List<string> { "d" }, null));
        }

        [Fact]
        public void UdateChangesRestrictedDomainAndDescription()
        {
            service.Insert(new List<string> { "D1", "D2" }, new List<string> { "first", "second" }, null);
            // Only one description is given for two domains, so D2's "second" becomes null. Both
            // restricted domains are set.
            service.Udate(new List<string> { "D1", "D2" }, new List<string> { "one" }, new List<string> { "R", "S" });
            Assert.Equal(new[] { "D1|R|one", "D2|S|" }, Query("SELECT * FROM vocabulary_domain ORDER BY 1"));
            Assert.Throws<FaultException<UnexpectedNumberOfAttributes>>(() => service.Udate(new List<string>(), new List<string> { "d" }, null));
        }

        [Fact]
        public void DeleteVocabularyDomainRemovesTheDomains()
        {
            service.Insert(new List<string> { "D1", "D2", "D3" }, new List<string>(), null);
            // Only the listed domains are removed, and D2 remains.
            service.Delete(new List<string> { "D1", "D3" });
            Assert.Equal(new[] { "D2" }, Query("SELECT vocabulary_domain FROM vocabulary_domain"));
        }
    }
}
