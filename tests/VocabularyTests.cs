/*
 * Exercises CTSEditVocabulary in process: associations, concepts with their properties,
 * designations, relations and relation qualifiers, and code systems with their attribute rows.
 * Most concept tests start from Tree, three concepts in code system CS linked by is_a relations.
 * Parallel lists are matched by position. The tests check the stored rows, the "CodeSystem CS
 * operation" notifications and the fault class or ExceptionType each wrong input yields. One test
 * also expects value set expansions to catch up, after the call returns, with concepts that were
 * just inserted.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using MinoTia.EVS.CTSEdit;
using MinoTia.EVS.CTSMAPI;
using MinoTia.EVS.CTSService;
using MinoTia.EVS.CTSVAPI;
using Xunit;

namespace Backend.Tests
{
    /// <summary>Associations, concepts and code systems (CTSEditVocabulary).</summary>
    public class VocabularyTests : TestDatabase
    {
        private readonly CTSEditVocabulary service = new CTSEditVocabulary();

        /// <summary>
        /// Every concept here belongs to code system CS, so concepts differ only by code.
        /// </summary>
        private static ConceptId Id(string code)
        {
            return new ConceptId { CodeSystem_id = "CS", Concept_code = code };
        }

        /// <summary>
        /// Builds one ConceptId per code, in the same order as the codes.
        /// </summary>
        private static List<ConceptId> Ids(params string[] codes)
        {
            return codes.Select(Id).ToList();
        }

        private static ConceptRelationship IsA(string source, string target, params string[] qualifiers)
        {
            // A null end is left null. Tree relies on this: a relation in SourceFor gives no
            // source, and one in TargetOf gives no target, and Relations() shows the describing
            // concept filling that end. The qualifiers become rows in
            // concept_associations_to_c_multi_attribute.
            return new ConceptRelationship { Relationship_code = "is_a", SourceConcept_id = source == null ? null : Id(source), TargetConcept_id = target == null ? null : Id(target), RelationQualifiers = qualifiers.ToList() };
        }

        private static ConceptProperty Property(string value)
        {
            // Every property is "color" in English plain text, so properties differ only by value,
            // for example "root|color|red|en|text/plain|".
            return new ConceptProperty { Property_code = "color", PropertyValue = value, Language_code = "en", MimeType_code = "text/plain" };
        }

        private static ConceptDesignation Designation(string text, string language, bool preferred)
        {
            // A designation is stored as a concept_property row. Its property is
            // "textualPresentation", and its text, language and preferred flag appear in the row.
            return new ConceptDesignation { Designation = text, Language_code = language, PreferredForLanguage = preferred };
        }

        /// <summary>root (a property and a designation) &lt;- child &lt;- grandchild, all new.</summary>
        private static List<CompleteCodedConceptDescription> Tree()
        {
            // Expected result: root gets one property and one designation, child->root carries
            // qualifier q1, and grandchild->child carries q2 and q3. The grandchild status is
            // "draft", so status updates can be seen.
            return new List<CompleteCodedConceptDescription>
            {
                new CompleteCodedConceptDescription { Concept_id = Id("root"), ConceptStatus_code = "active",
                    HasProperties = new List<ConceptProperty> { Property("red") },
                    DesignatedBy = new List<ConceptDesignation> { Designation("Root", "en", true) } },
                new CompleteCodedConceptDescription { Concept_id = Id("child"), ConceptStatus_code = "active",
                    SourceFor = new List<ConceptRelationship> { IsA(null, "root", "q1") },
                    TargetOf = new List<ConceptRelationship> { IsA("grandchild", null, "q2", "q3") } },
                new CompleteCodedConceptDescription { Concept_id = Id("grandchild"), ConceptStatus_code = "draft" }
            };
        }

        /// <summary>
        /// Inserts the tree with every concept flagged new and then clears the three notifications
        /// this raises.
        /// </summary>
        private void InsertTree()
        {
            service.InsertConceptOrAttribute(Tree(), AllNew(3));
            Notifications.Clear();
        }

        private static List<bool> AllNew(int count)
        {
            return Enumerable.Repeat(true, count).ToList();
        }

        private static List<string> Relations()
        {
            // Uses a LEFT JOIN, so a relation without qualifiers still appears once with an empty
            // third column, as in "grandchild|root|". One with two qualifiers appears twice.
            return Query("SELECT r.source_concept_code, r.target_concept_code, q.attribute_value FROM relation r "
                       + "LEFT JOIN concept_associations_to_c_multi_attribute q ON q.multi_attributes_key = r.multiattributes_key ORDER BY 1, 2, 3");
        }

        private static List<string> Properties()
        {
            // is_preferred is empty for plain properties and True or False for designations.
            return Query("SELECT concept_code, property, property_value, language, presentation_format, is_preferred FROM concept_property ORDER BY 1, 2, 3");
        }

        private static AssociationFullDescription Association(string code, string reverse, bool symmetric)
        {
            // Every association is transitive in code system CS. Only the code, the reverse code
            // and the symmetric flag vary.
            return new AssociationFullDescription
            {
                association = new Association { RelationShipCode = code, CodeSystemID = "CS" },
                attributes = new AssociationAttributes { IsSymetric = symmetric, IsTransitive = true, ReverseRelationShipCode = reverse }
            };
        }

        [Fact]
        public void InsertAssociationStoresEachAssociation()
        {
            service.InsertAssociation(new List<AssociationFullDescription> { Association("is_a", "has_subtype", false), Association("sibling", "sibling", true) });
            // The expected strings give the association columns: code|code
            // system|code|reverse|symmetric|transitive, so the code appears twice.
            Assert.Equal(new[] { "is_a|CS|is_a|has_subtype|False|True", "sibling|CS|sibling|sibling|True|True" },
                         Query("SELECT * FROM association ORDER BY 1"));
        }

        [Fact]
        public void UpdateAssociationChangesReverseNameAndFlags()
        {
            service.InsertAssociation(new List<AssociationFullDescription> { Association("is_a", "has_subtype", false), Association("part_of", "has_part", false) });
            // The update is matched by code and code system: is_a gets reverse "parent_of" and
            // becomes symmetric, while part_of is unchanged.
            service.UpdateAssociation(new List<AssociationFullDescription> { Association("is_a", "parent_of", true) });
            Assert.Equal(new[] { "is_a|CS|is_a|parent_of|True|True", "part_of|CS|part_of|has_part|False|True" },
                         Query("SELECT * FROM association ORDER BY 1"));
        }

        [Fact]
        public void DeleteAssociationRemovesTheGivenAssociations()
        {
            service.InsertAssociation(new List<AssociationFullDescription> { Association("is_a", "x", false), Association("part_of", "y", false) });
            // An association is identified by relationship code and code system. Only is_a is
            // removed.
            service.DeleteAssociation(new List<Association> { new Association { RelationShipCode = "is_a", CodeSystemID = "CS" } });
            Assert.Equal(new[] { "part_of" }, Query("SELECT association FROM association"));
        }

        [Fact]
        public void AssociationsAreChecked()
        {
            // An empty list gives NullMethodeParameterOrNoValueStored. An association without a
            // code system gives UnexpectedNumberOfParametersSupplied. A second insert of is_a
            // fails in the database and comes back as UnexpectedError.
            Assert.Throws<FaultException<NullMethodeParameterOrNoValueStored>>(() => service.InsertAssociation(new List<AssociationFullDescription>()));
            Assert.Throws<FaultException<UnexpectedNumberOfParametersSupplied>>(
                () => service.DeleteAssociation(new List<Association> { new Association { RelationShipCode = "is_a" } }));
            service.InsertAssociation(new List<AssociationFullDescription> { Association("is_a", "x", false) });
            Assert.Throws<FaultException<UnexpectedError>>(() => service.InsertAssociation(new List<AssociationFullDescription> { Association("is_a", "x", false) }));
        }

        [Fact]
        public void InsertConceptOrAttributeStoresConceptsAttributesRelationsAndQualifiersAndReExpandsValueSets()
        {
            CTSMessageEdit valueSets = new CTSMessageEdit();
            // Builds value set VS on CS, which includes root and follows is_a from it. Before any
            // concepts exist, its expansion holds only root.
            valueSets.InsertValueSet(new List<ValueSetDescriptor> { new ValueSetDescriptor { ValueSet_id = new Identifier { V = "VS" } } },
                                     new List<string> { "CS" }, new List<bool> { false }, new List<string> { null }, new List<string> { null });
            valueSets.InsertValueSet_CodeReferece(new ValueSetDescriptor { ValueSet_id = new Identifier { V = "VS" } },
                new List<ValueSetCodeReference> { new ValueSetCodeReference { Referenced_code = new Text { text = "root" },
                    Relationship_code = new Text { text = "is_a" }, IncludeReferencedCode = new Flag { value = true } } }, null);
            Assert.Equal(new[] { "root" }, Query("SELECT concept_code FROM value_set_code"));
            Notifications.Clear();

            // Inserting the tree raises one "CodeSystem CS update" per concept, three in all.
            service.InsertConceptOrAttribute(Tree(), AllNew(3));

            Assert.Equal(new[] { "child|active", "grandchild|draft", "root|active" }, Query("SELECT concept_code, concept_status FROM concept ORDER BY 1"));
            // Root's designation shows up as the textualPresentation row with preferred True. The
            // color property has no preferred value.
            Assert.Equal(new[] { "root|color|red|en|text/plain|", "root|textualPresentation|Root|en|text/plain|True" }, Properties());
            Assert.Equal(new[] { "child|root|q1", "grandchild|child|q2", "grandchild|child|q3" }, Relations());
            Assert.Equal(new[] { "CodeSystem CS update", "CodeSystem CS update", "CodeSystem CS update" }, Notifications);

            // The value set is expanded again only after InsertConceptOrAttribute has returned, so
            // the test polls for up to 10 s. The result should be root, child (is_a root) and
            // grandchild (is_a child).
            Stopwatch waited = Stopwatch.StartNew();
            while (Query("SELECT concept_code FROM value_set_code").Count < 3 && waited.ElapsedMilliseconds < 10000)
                Thread.Sleep(100);
            Assert.Equal(new[] { "child", "grandchild", "root" }, Query("SELECT concept_code FROM value_set_code ORDER BY 1"));
        }

        [Fact]
        public void InsertConceptOrAttributeChecksItsInputAndWritesNothingOnAFault()
        {
            // A null concept list gives the null-parameter fault. Two flags for three concepts
            // give UnexpectedNumberOfAttributes.
            Assert.Throws<FaultException<NullMethodeParameterOrNoValueStored>>(() => service.InsertConceptOrAttribute(null, new List<bool>()));
            Assert.Throws<FaultException<UnexpectedNumberOfAttributes>>(() => service.InsertConceptOrAttribute(Tree(), AllNew(2)));
            List<CompleteCodedConceptDescription> concepts = Tree();
            // child's SourceFor relation now names root as its source, which does not match child
            // as the describing concept. This gives UnexpectedCorrespondenceBetweenValue.
            concepts[1].SourceFor[0].SourceConcept_id = Id("root");
            Assert.Throws<FaultException<UnexpectedCorrespondenceBetweenValue>>(() => service.InsertConceptOrAttribute(concepts, AllNew(3)));
            concepts = Tree();
            // An empty concept code gives UnexpectedNumberOfParametersSupplied. None of the four
            // faulting calls leaves a concept or a notification behind.
            concepts[2].Concept_id.Concept_code = "";
            Assert.Throws<FaultException<UnexpectedNumberOfParametersSupplied>>(() => service.InsertConceptOrAttribute(concepts, AllNew(3)));
            Assert.Empty(Query("SELECT * FROM concept"));
            Assert.Empty(Notifications);
        }

        [Fact]
        public void InsertConceptOrAttributeWithExistingConceptsAddsOnlyTheirAttributes()
        {
            service.InsertConceptOrAttribute(Tree(), AllNew(3));
            var more = new List<CompleteCodedConceptDescription> { new CompleteCodedConceptDescription { Concept_id = Id("grandchild"),
                HasProperties = new List<ConceptProperty> { Property("blue") }, SourceFor = new List<ConceptRelationship> { IsA(null, "root") } } };
            // The flag false marks grandchild as existing. The concept count stays 3, while the
            // new property and the qualifier-less relation grandchild->root are added.
            service.InsertConceptOrAttribute(more, new List<bool> { false });
            Assert.Equal(3, Query("SELECT * FROM concept").Count);
            Assert.Contains("grandchild|color|blue|en|text/plain|", Properties());
            Assert.Contains("grandchild|root|", Relations());
        }

        [Fact]
        public void InsertConceptWithExpandAddsANestedValueSetRowPerNewConcept()
        {
            List<CompleteCodedConceptDescription> concepts = Tree();
            // Only the first two concepts are flagged new. Nested value set rows appear for root
            // and child but not for grandchild. All three concepts' relations are still stored and
            // each concept is notified.
            service.InsertConceptWithExpand(concepts, new List<bool> { true, true, false });
            Assert.Equal(new[] { "CS|child", "CS|root" }, Query("SELECT * FROM voc_nested_value_set ORDER BY 2"));
            Assert.Equal(new[] { "child|root|q1", "grandchild|child|q2", "grandchild|child|q3" }, Relations());
            Assert.Equal(3, Notifications.Count);
        }

        [Fact]
        public void WorkerRollsBackEarlierWritesWhenALaterOneFails()
        {
            // A row for grandchild already exists, so the nested insert for the third concept
            // fails. The expected state shows that the earlier concept, property and relation
            // writes of the same call are all undone, while the row added beforehand stays.
            Execute("INSERT INTO voc_nested_value_set VALUES ('CS', 'grandchild')");
            Assert.Throws<FaultException<UnexpectedError>>(() => service.InsertConceptWithExpand(Tree(), AllNew(3)));
            Assert.Empty(Query("SELECT * FROM concept"));
            Assert.Empty(Query("SELECT * FROM concept_property"));
            Assert.Empty(Query("SELECT * FROM relation"));
            Assert.Equal(new[] { "CS|grandchild" }, Query("SELECT * FROM voc_nested_value_set"));
        }

        [Fact]
        public void UpdateConceptSetsEachStatus()
        {
            InsertTree();
            // Statuses are matched to concepts by position. Each listed concept raises one
            // notification, and child is unchanged.
            service.UpdateConcept(Ids("root", "grandchild"), new List<string> { "retired", "active" });
            Assert.Equal(new[] { "child|active", "grandchild|active", "root|retired" }, Query("SELECT concept_code, concept_status FROM concept ORDER BY 1"));
            Assert.Equal(new[] { "CodeSystem CS update", "CodeSystem CS update" }, Notifications);
            // One concept with no status gives UnexpectedNumberOfAttributes.
            Assert.Throws<FaultException<UnexpectedNumberOfAttributes>>(() => service.UpdateConcept(Ids("root"), new List<string>()));
        }

        [Fact]
        public void UpdateConceptDesignationReplacesTheMatchingDesignation()
        {
            InsertTree();
            // The old and new lists are matched per concept. Root's English "Root" is replaced by
            // German "Wurzel", which is not preferred. child's null pair changes nothing, yet both
            // concepts raise a notification.
            service.UpdateConceptDesignation(Ids("root", "child"),
                new List<List<ConceptDesignation>> { new List<ConceptDesignation> { Designation("Root", "en", true) }, null },
                new List<List<ConceptDesignation>> { new List<ConceptDesignation> { Designation("Wurzel", "de", false) }, null });
            Assert.Equal(new[] { "root|color|red|en|text/plain|", "root|textualPresentation|Wurzel|de|text/plain|False" }, Properties());
            Assert.Equal(Enumerable.Repeat("CodeSystem CS update", 2), Notifications);
        }

        [Fact]
        public void UpdateConceptDesignationRefusesAMissingNewLanguageOrText()
        {
            // No tree is inserted here, so these checks on the new designation fault even though
            // the concept does not exist. A missing language gives MinoTiaException0003, and
            // missing text gives MinoTiaException0004.
            var old = new List<List<ConceptDesignation>> { new List<ConceptDesignation> { Designation("Root", "en", true) } };
            var noLanguage = Assert.Throws<FaultException<CustomException>>(() => service.UpdateConceptDesignation(Ids("root"), old,
                new List<List<ConceptDesignation>> { new List<ConceptDesignation> { Designation("Wurzel", null, true) } }));
            Assert.Equal(ExceptionType.MinoTiaException0003, noLanguage.Detail.Type);
            var noText = Assert.Throws<FaultException<CustomException>>(() => service.UpdateConceptDesignation(Ids("root"), old,
                new List<List<ConceptDesignation>> { new List<ConceptDesignation> { Designation(null, "de", true) } }));
            Assert.Equal(ExceptionType.MinoTiaException0004, noText.Detail.Type);
        }

        [Fact]
        public void UpdateConceptPropertyReplacesTheMatchingProperty()
        {
            InsertTree();
            // The old property is matched by its value "red". The new one replaces code, value,
            // language and mime type all at once.
            ConceptProperty size = new ConceptProperty { Property_code = "size", PropertyValue = "big", Language_code = "de", MimeType_code = "text/html" };
            service.UpdateConceptProperty(Ids("root"), new List<List<ConceptProperty>> { new List<ConceptProperty> { Property("red") } },
                                          new List<List<ConceptProperty>> { new List<ConceptProperty> { size } });
            Assert.Equal(new[] { "root|size|big|de|text/html|", "root|textualPresentation|Root|en|text/plain|True" }, Properties());
            Assert.Equal(Enumerable.Repeat("CodeSystem CS update", 1), Notifications);
        }

        [Fact]
        public void DeleteConceptRemovesConceptsWithTheirAttributesAndRelations()
        {
            InsertTree();
            // Every tree relation touches root or grandchild, so both relations and all three
            // qualifier rows go. Root's property and designation rows go too, leaving only child.
            service.DeleteConcept(Ids("root", "grandchild"));
            Assert.Equal(new[] { "child" }, Query("SELECT concept_code FROM concept"));
            Assert.Empty(Properties());
            Assert.Empty(Relations());
            Assert.Empty(Query("SELECT * FROM concept_associations_to_c_multi_attribute"));
            Assert.Equal(Enumerable.Repeat("CodeSystem CS update", 2), Notifications);
        }

        [Fact]
        public void DeleteConceptWithExpandAlsoRemovesNestedValueSetRows()
        {
            // Every concept is flagged new here, so all three get nested value set rows before the
            // delete.
            service.InsertConceptWithExpand(Tree(), AllNew(3));
            Notifications.Clear();
            // Removing child and grandchild removes their nested rows and both relations, and
            // leaves root with its nested row "CS|root".
            service.DeleteConceptWithExpand(Ids("child", "grandchild"));
            Assert.Equal(Enumerable.Repeat("CodeSystem CS update", 2), Notifications);
            Assert.Equal(new[] { "root" }, Query("SELECT concept_code FROM concept"));
            Assert.Equal(new[] { "CS|root" }, Query("SELECT * FROM voc_nested_value_set"));
            Assert.Empty(Relations());
        }

        [Fact]
        public void DeleteConceptPropertyRemovesTheMatchingProperty()
        {
            InsertTree();
            // child's null list removes nothing but still counts as one notification. Root loses
            // the red color property but keeps its designation.
            service.DeleteConceptProperty(Ids("child", "root"), new List<List<ConceptProperty>> { null, new List<ConceptProperty> { Property("red") } });
            Assert.Equal(new[] { "root|textualPresentation|Root|en|text/plain|True" }, Properties());
            Assert.Equal(Enumerable.Repeat("CodeSystem CS update", 2), Notifications);
        }

        [Fact]
        public void DeleteConceptDesignationRemovesTheMatchingDesignation()
        {
            InsertTree();
            // The designation is matched by text, language and preferred flag and then removed
            // from the property table. Only the color row is left.
            service.DeleteConceptDesignation(Ids("root"), new List<List<ConceptDesignation>> { new List<ConceptDesignation> { Designation("Root", "en", true) } });
            Assert.Equal(new[] { "root|color|red|en|text/plain|" }, Properties());
            Assert.Equal(Enumerable.Repeat("CodeSystem CS update", 1), Notifications);
        }

        [Fact]
        public void DeleteConceptAssociationRemovesTheRelationWithItsQualifiers()
        {
            InsertTree();
            // The relation grandchild->child is given without qualifiers, yet it is removed
            // together with its q2 and q3 rows. q1 of child->root is left.
            service.DeleteConceptAssociation(Ids("child"), new List<List<ConceptRelationship>> { new List<ConceptRelationship> { IsA("grandchild", "child") } });
            Assert.Equal(new[] { "child|root|q1" }, Relations());
            Assert.Single(Query("SELECT * FROM concept_associations_to_c_multi_attribute"));
            Assert.Equal(Enumerable.Repeat("CodeSystem CS update", 1), Notifications);
        }

        [Fact]
        public void UpdateConceptAssociationMovesEachRelationAndReplacesItsQualifiers()
        {
            InsertTree();
            // Each old relation is matched with its qualifiers, and the new one at the same
            // position replaces both ends and the qualifiers. q1, q2 and q3 disappear, and n2 and
            // n3 both attach to grandchild->root.
            service.UpdateConceptAssociation(Ids("child", "grandchild"),
                new List<List<ConceptRelationship>> { new List<ConceptRelationship> { IsA("child", "root", "q1") },
                                                      new List<ConceptRelationship> { IsA("grandchild", "child", "q2", "q3") } },
                new List<List<ConceptRelationship>> { new List<ConceptRelationship> { IsA("child", "grandchild", "n1") },
                                                      new List<ConceptRelationship> { IsA("grandchild", "root", "n2", "n3") } });
            Assert.Equal(new[] { "child|grandchild|n1", "grandchild|root|n2", "grandchild|root|n3" }, Relations());
            Assert.Equal(new[] { "CodeSystem CS update", "CodeSystem CS update" }, Notifications);
            // Replacing child->grandchild, which has one qualifier, with child->root, which has
            // none, gives UnexpectedNumberOfAttributes.
            Assert.Throws<FaultException<UnexpectedNumberOfAttributes>>(() => service.UpdateConceptAssociation(Ids("child"),
                new List<List<ConceptRelationship>> { new List<ConceptRelationship> { IsA("child", "grandchild", "n1") } },
                new List<List<ConceptRelationship>> { new List<ConceptRelationship> { IsA("child", "root") } }));
        }

        private static CodeSystemInfo CodeSystem(string id)
        {
            // The code system has two versions and two languages. The expected code_system row
            // keeps only the first of each ("v1", "en") and an empty description, while the
            // attribute rows list every supported value.
            return new CodeSystemInfo
            {
                CodeSystem = new CodeSystemIdAndVersions { CodeSystem_id = id, CodeSystem_name = id + " name", Copyright = "c", CodeSystem_versions = new List<string> { "v1", "v2" } },
                FullName = id + " full",
                SupportedLanguages = new List<string> { "en", "de" },
                SupportedMimeTypes = new List<string> { "text/plain" },
                SupportedProperties = new List<string> { "color" },
                SupportedRelationQualifiers = new List<string> { "q" },
                SupportedRelations = new List<string> { "is_a" }
            };
        }

        private static List<string> Attributes()
        {
            // The attribute rows read code system|kind|value and are sorted in that order.
            return Query("SELECT * FROM attribute ORDER BY 1, 2, 3");
        }

        [Fact]
        public void InsertCodeSystemOrAttributeStoresCodeSystemsAndTheirAttributes()
        {
            // The second entry is flagged false and names code system A again. It adds only the
            // language "fr" to A's attributes, and the notification changes from create to update.
            CodeSystemInfo attributesOnly = new CodeSystemInfo { CodeSystem = new CodeSystemIdAndVersions { CodeSystem_id = "A" }, SupportedLanguages = new List<string> { "fr" } };
            service.InsertCodeSystemOrAttribute(new List<CodeSystemInfo> { CodeSystem("A"), attributesOnly }, new List<bool> { true, false });
            Assert.Equal(new[] { "A|A name|c|v1|A full|en|" }, Query("SELECT * FROM code_system"));
            // Seven rows: one qualifier, one association, three languages (en and de from the full
            // entry, fr from the second), one mime type and one property.
            Assert.Equal(new[] { "A|AssociationQualifiers|q", "A|SupportedAssociation|is_a", "A|SupportedLanguage|de", "A|SupportedLanguage|en",
                                 "A|SupportedLanguage|fr", "A|SupportedMimetype|text/plain", "A|SupportedProperty|color" }, Attributes());
            Assert.Equal(new[] { "CodeSystem A create", "CodeSystem A update" }, Notifications);
        }

        [Fact]
        public void UpdateCodeSystemSetsNameCopyrightVersionDescriptionAndFullName()
        {
            service.InsertCodeSystemOrAttribute(new List<CodeSystemInfo> { CodeSystem("A"), CodeSystem("B") }, new List<bool> { true, true });
            Notifications.Clear();
            service.UpdateCodeSystem(new List<CodeSystemIdAndVersions> { new CodeSystemIdAndVersions { CodeSystem_id = "B", CodeSystem_name = "n", Copyright = "c2", CodeSystem_versions = new List<string> { "v9" } } },
                                     new List<string> { "about" }, new List<string> { "full" });
            Assert.Equal(new[] { "CodeSystem B update" }, Notifications);
            Assert.Equal(new[] { "A|A name|c|v1|A full|en|", "B|n|c2|v9|full|en|about" }, Query("SELECT * FROM code_system ORDER BY 1"));
        }

        [Fact]
        public void UpdateCodeSystemAttributeReplacesTheOldCode()
        {
            service.InsertCodeSystemOrAttribute(new List<CodeSystemInfo> { CodeSystem("A") }, new List<bool> { true });
            Notifications.Clear();
            // The kind, old value and new value lists line up by position for code system A:
            // language de becomes it and property color becomes size.
            service.UpdateCodeSystemAttribute(new List<string> { "A" },
                new List<List<CodeSystemAttribute>> { new List<CodeSystemAttribute> { CodeSystemAttribute.SupportedLanguage, CodeSystemAttribute.SupportedProperty } },
                new List<List<string>> { new List<string> { "de", "color" } }, new List<List<string>> { new List<string> { "it", "size" } });
            Assert.Equal(new[] { "CodeSystem A update" }, Notifications);
            Assert.Equal(new[] { "A|AssociationQualifiers|q", "A|SupportedAssociation|is_a", "A|SupportedLanguage|en", "A|SupportedLanguage|it",
                                 "A|SupportedMimetype|text/plain", "A|SupportedProperty|size" }, Attributes());
        }

        [Fact]
        public void DeleteCodeSystemRemovesTheCodeSystemsAndNotifiesDelete()
        {
            service.InsertCodeSystemOrAttribute(new List<CodeSystemInfo> { CodeSystem("A"), CodeSystem("B"), CodeSystem("C") }, new List<bool> { true, true, true });
            Notifications.Clear();
            // The attribute rows of A and C go with their code systems, and each raises its own
            // delete notification. B's rows remain.
            service.DeleteCodeSystem(new List<string> { "A", "C" });
            Assert.Equal(new[] { "B" }, Query("SELECT code_system_id FROM code_system"));
            Assert.DoesNotContain(Attributes(), row => !row.StartsWith("B|"));
            Assert.Equal(new[] { "CodeSystem A delete", "CodeSystem C delete" }, Notifications);
        }

        [Fact]
        public void DeleteCodeSystemAttributeRemovesAttributesAndNamesOneThatIsNotThere()
        {
            service.InsertCodeSystemOrAttribute(new List<CodeSystemInfo> { CodeSystem("A") }, new List<bool> { true });
            Notifications.Clear();
            // A starts with six attribute rows. Removing the "de" language and the "is_a"
            // association leaves 4, with one update notification.
            service.DeleteCodeSystemAttribute(new List<string> { "A" },
                new List<List<CodeSystemAttribute>> { new List<CodeSystemAttribute> { CodeSystemAttribute.SupportedLanguage, CodeSystemAttribute.SupportedAssociation } },
                new List<List<string>> { new List<string> { "de", "is_a" } });
            Assert.Equal(new[] { "CodeSystem A update" }, Notifications);
            Assert.Equal(4, Attributes().Count);

            // "en" exists but the property "weight" does not. The call faults with
            // IM_CodeReferenceMismatch, names "weight", and the count is still 4, so "en" was not
            // removed either.
            var fault = Assert.Throws<FaultException<CustomException>>(() => service.DeleteCodeSystemAttribute(new List<string> { "A" },
                new List<List<CodeSystemAttribute>> { new List<CodeSystemAttribute> { CodeSystemAttribute.SupportedLanguage, CodeSystemAttribute.SupportedProperty } },
                new List<List<string>> { new List<string> { "en", "weight" } }));
            Assert.Equal(ExceptionType.IM_CodeReferenceMismatch, fault.Detail.Type);
            Assert.Contains("weight", fault.Detail.Message);
            Assert.Equal(4, Attributes().Count);
        }

        [Fact]
        public void CodeSystemInputIsChecked()
        {
            CodeSystemInfo noLanguage = CodeSystem("A");
            noLanguage.SupportedLanguages = null;
            // A code system without a language list gives NullMethodeParameterOrNoValueStored.
            Assert.Throws<FaultException<NullMethodeParameterOrNoValueStored>>(() => service.InsertCodeSystemOrAttribute(new List<CodeSystemInfo> { noLanguage }, new List<bool> { true }));
            // Two ids with one kind list give UnexpectedNumberOfAttributes. One id with no kind
            // list gives NullMethodeParameterOrNoValueStored.
            Assert.Throws<FaultException<UnexpectedNumberOfAttributes>>(() => service.DeleteCodeSystemAttribute(new List<string> { "A", "B" },
                new List<List<CodeSystemAttribute>> { new List<CodeSystemAttribute>() }, new List<List<string>> { new List<string>() }));
            Assert.Throws<FaultException<NullMethodeParameterOrNoValueStored>>(() => service.DeleteCodeSystemAttribute(new List<string> { "A" },
                new List<List<CodeSystemAttribute>>(), new List<List<string>> { new List<string>() }));
        }
    }
}
