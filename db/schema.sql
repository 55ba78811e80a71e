-- The back end's database: the tables that the typed DataSets describe, and one function for each
-- DataSet table and row operation. CodingSystemsDAL calls <DataSet>[_<TABLE>]_<insert|update|delete>
-- with the row's columns in order, and <DataSet>_select for GetData. A business error is raised
-- with SQLSTATE MTnnn, nnn being an ExceptionType value; the DAL turns it into class 12, state nnn.
-- Loading this file again keeps the data and replaces the functions.
SET client_min_messages = warning;

CREATE TABLE IF NOT EXISTS map (
    map_name text PRIMARY KEY,
    source_code_system_id text,
    target_code_system_id text,
    source_code_system_version text,
    target_code_system_version text,
    description text);

CREATE TABLE IF NOT EXISTS map_entry (
    map_name text NOT NULL REFERENCES map ON UPDATE CASCADE,
    source_concept_code text NOT NULL,
    target_concept_code text NOT NULL,
    quality text,
    PRIMARY KEY (map_name, source_concept_code, target_concept_code));

CREATE TABLE IF NOT EXISTS code_system (
    code_system_id text PRIMARY KEY,
    code_system_name text,
    copyright text,
    represents_version text,
    full_name text,
    default_language text,
    description text);

CREATE TABLE IF NOT EXISTS attribute (
    code_system_id text NOT NULL REFERENCES code_system ON DELETE CASCADE,
    name text NOT NULL,
    code text NOT NULL,
    PRIMARY KEY (code_system_id, name, code));

CREATE TABLE IF NOT EXISTS association (
    association text NOT NULL,
    coding_scheme_id text NOT NULL,
    forward_name text,
    reverse_name text,
    is_symmetric boolean,
    is_transitive boolean,
    PRIMARY KEY (association, coding_scheme_id));

CREATE TABLE IF NOT EXISTS concept (
    coding_system_id text NOT NULL,
    concept_code text NOT NULL,
    concept_status text,
    PRIMARY KEY (coding_system_id, concept_code));

-- Properties and designations (property 'textualPresentation') of a concept.
CREATE TABLE IF NOT EXISTS concept_property (
    coding_system_id text NOT NULL,
    concept_code text NOT NULL,
    property text,
    property_value text,
    language text,
    presentation_format text,
    is_preferred boolean);

CREATE TABLE IF NOT EXISTS relation (
    multiattributes_key serial PRIMARY KEY,
    coding_scheme_id text NOT NULL,
    association text NOT NULL,
    first_version integer,
    last_version integer,
    source_concept_code text NOT NULL,
    source_cs_id text,
    target_concept_code text NOT NULL,
    target_cs_id text);

-- The qualifiers of a relation, under its key.
CREATE TABLE IF NOT EXISTS concept_associations_to_c_multi_attribute (
    multi_attributes_key integer NOT NULL REFERENCES relation ON DELETE CASCADE,
    coding_scheme_id text,
    attribute_name text,
    attribute_value text,
    data_type text,
    association_qualifier_value text);

CREATE TABLE IF NOT EXISTS value_set (
    value_set_id text PRIMARY KEY,
    value_set_name text,
    all_codes boolean,
    based_on_code_system_id text,
    defining_expression text,
    description text);

CREATE TABLE IF NOT EXISTS referenced_code (
    value_set_id text NOT NULL REFERENCES value_set ON DELETE CASCADE,
    referenced_code text NOT NULL,
    include_referenced_code boolean,
    relationship_code text,
    leaf_only boolean,
    filled_by_communication boolean,
    is_head_code boolean,
    PRIMARY KEY (value_set_id, referenced_code));

-- A value set including another.
CREATE TABLE IF NOT EXISTS value_set_constructor (
    value_set_id text NOT NULL REFERENCES value_set ON DELETE CASCADE,
    included_value_set_id text NOT NULL REFERENCES value_set ON DELETE CASCADE,
    include_head_code boolean,
    code_system_id text,
    code_system_version text,
    include_whole_code_system boolean,
    PRIMARY KEY (value_set_id, included_value_set_id));

-- The expansion of a value set: the codes it holds.
CREATE TABLE IF NOT EXISTS value_set_code (
    value_set_id text NOT NULL REFERENCES value_set ON DELETE CASCADE,
    concept_code text NOT NULL,
    PRIMARY KEY (value_set_id, concept_code));

CREATE TABLE IF NOT EXISTS vocabulary_domain (
    vocabulary_domain text PRIMARY KEY,
    restricts_domain text,
    description text);

CREATE TABLE IF NOT EXISTS vocabulary_domain_value_set (
    vocabulary_domain text NOT NULL REFERENCES vocabulary_domain ON DELETE CASCADE,
    value_set_id text NOT NULL REFERENCES value_set ON DELETE CASCADE,
    context text);

CREATE TABLE IF NOT EXISTS voc_nested_value_set (
    value_set_id text NOT NULL,
    concept_code text NOT NULL,
    PRIMARY KEY (value_set_id, concept_code));

-- Maps (DSMap, DSMapEntry)

CREATE OR REPLACE FUNCTION dsmap_insert(p_map_name text, p_source_cs text, p_target_cs text, p_source_version text,
    p_target_version text, p_description text, p_old_map_name text, p_delete_cascade boolean) RETURNS void LANGUAGE sql AS $$
    INSERT INTO map VALUES (p_map_name, p_source_cs, p_target_cs, p_source_version, p_target_version, p_description);
$$;

CREATE OR REPLACE FUNCTION dsmap_update(p_map_name text, p_source_cs text, p_target_cs text, p_source_version text,
    p_target_version text, p_description text, p_old_map_name text, p_delete_cascade boolean) RETURNS void LANGUAGE sql AS $$
    UPDATE map SET map_name = p_map_name, source_code_system_version = p_source_version,
        target_code_system_version = p_target_version, description = p_description
    WHERE map_name = p_old_map_name;
$$;

CREATE OR REPLACE FUNCTION dsmap_delete(p_map_name text, p_source_cs text, p_target_cs text, p_source_version text,
    p_target_version text, p_description text, p_old_map_name text, p_delete_cascade boolean) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
    IF NOT p_delete_cascade AND EXISTS (SELECT 1 FROM map_entry WHERE map_name = p_map_name) THEN
        RAISE EXCEPTION USING ERRCODE = 'MT013', MESSAGE = format('Map %s still has entries', p_map_name);
    END IF;
    DELETE FROM map_entry WHERE map_name = p_map_name;
    DELETE FROM map WHERE map_name = p_map_name;
END $$;

CREATE OR REPLACE FUNCTION dsmapentry_insert(p_map_name text, p_source text, p_target text, p_quality text)
    RETURNS void LANGUAGE sql AS $$
    INSERT INTO map_entry VALUES (p_map_name, p_source, p_target, p_quality);
$$;

CREATE OR REPLACE FUNCTION dsmapentry_update(p_map_name text, p_source text, p_target text, p_quality text)
    RETURNS void LANGUAGE sql AS $$
    UPDATE map_entry SET quality = p_quality
    WHERE map_name = p_map_name AND source_concept_code = p_source AND target_concept_code = p_target;
$$;

CREATE OR REPLACE FUNCTION dsmapentry_delete(p_map_name text, p_source text, p_target text, p_quality text)
    RETURNS void LANGUAGE sql AS $$
    DELETE FROM map_entry WHERE map_name = p_map_name AND source_concept_code = p_source AND target_concept_code = p_target;
$$;

-- Associations (Association)

CREATE OR REPLACE FUNCTION association_insert(p_association text, p_cs text, p_forward text, p_reverse text,
    p_symmetric boolean, p_transitive boolean) RETURNS void LANGUAGE sql AS $$
    INSERT INTO association VALUES (p_association, p_cs, p_forward, p_reverse, p_symmetric, p_transitive);
$$;

CREATE OR REPLACE FUNCTION association_update(p_association text, p_cs text, p_forward text, p_reverse text,
    p_symmetric boolean, p_transitive boolean) RETURNS void LANGUAGE sql AS $$
    UPDATE association SET forward_name = p_forward, reverse_name = p_reverse, is_symmetric = p_symmetric, is_transitive = p_transitive
    WHERE association = p_association AND coding_scheme_id = p_cs;
$$;

CREATE OR REPLACE FUNCTION association_delete(p_association text, p_cs text, p_forward text, p_reverse text,
    p_symmetric boolean, p_transitive boolean) RETURNS void LANGUAGE sql AS $$
    DELETE FROM association WHERE association = p_association AND coding_scheme_id = p_cs;
$$;

-- Concepts (Concept, ConceptNew, ConceptProperty, Relation, ConceptAssociationsToCMultiAttrib, VocNestedValueSet)

CREATE OR REPLACE FUNCTION concept_insert(p_cs text, p_code text, p_status text) RETURNS void LANGUAGE sql AS $$
    INSERT INTO concept VALUES (p_cs, p_code, p_status);
$$;

CREATE OR REPLACE FUNCTION concept_update(p_cs text, p_code text, p_status text) RETURNS void LANGUAGE sql AS $$
    UPDATE concept SET concept_status = p_status WHERE coding_system_id = p_cs AND concept_code = p_code;
$$;

-- Removes the concept with its properties, designations and relations.
CREATE OR REPLACE FUNCTION concept_delete(p_cs text, p_code text, p_status text) RETURNS void LANGUAGE sql AS $$
    DELETE FROM concept_property WHERE coding_system_id = p_cs AND concept_code = p_code;
    DELETE FROM relation WHERE (source_cs_id = p_cs AND source_concept_code = p_code)
                            OR (target_cs_id = p_cs AND target_concept_code = p_code);
    DELETE FROM concept WHERE coding_system_id = p_cs AND concept_code = p_code;
$$;

CREATE OR REPLACE FUNCTION conceptnew_delete(p_cs text, p_code text) RETURNS void LANGUAGE sql AS $$
    SELECT concept_delete(p_cs, p_code, NULL);
$$;

-- A row with IsINSERT false replaces the property or designation that its OLD_ columns name.
CREATE OR REPLACE FUNCTION conceptproperty_insert(p_cs text, p_code text, p_property text, p_value text, p_language text,
    p_format text, p_preferred boolean, p_is_insert boolean, p_old_language text, p_old_value text,
    p_old_preferred boolean, p_old_format text) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
    IF p_is_insert THEN
        INSERT INTO concept_property VALUES (p_cs, p_code, p_property, p_value, p_language, p_format, p_preferred);
    ELSIF p_property = 'textualPresentation' THEN
        UPDATE concept_property SET language = p_language, property_value = p_value, is_preferred = p_preferred
        WHERE coding_system_id = p_cs AND concept_code = p_code AND property = 'textualPresentation'
          AND language IS NOT DISTINCT FROM p_old_language AND property_value IS NOT DISTINCT FROM p_old_value
          AND is_preferred IS NOT DISTINCT FROM p_old_preferred;
    ELSE
        UPDATE concept_property SET property = p_property, property_value = p_value, language = p_language,
            presentation_format = p_format
        WHERE coding_system_id = p_cs AND concept_code = p_code AND property <> 'textualPresentation'
          AND language IS NOT DISTINCT FROM p_old_language AND property_value IS NOT DISTINCT FROM p_old_value
          AND presentation_format IS NOT DISTINCT FROM p_old_format;
    END IF;
END $$;

CREATE OR REPLACE FUNCTION conceptproperty_delete(p_cs text, p_code text, p_property text, p_value text, p_language text,
    p_format text, p_preferred boolean, p_is_insert boolean, p_old_language text, p_old_value text,
    p_old_preferred boolean, p_old_format text) RETURNS void LANGUAGE sql AS $$
    DELETE FROM concept_property
    WHERE coding_system_id = p_cs AND concept_code = p_code AND property = p_property
      AND property_value IS NOT DISTINCT FROM p_value AND language IS NOT DISTINCT FROM p_language
      AND presentation_format IS NOT DISTINCT FROM p_format AND (p_preferred IS NULL OR is_preferred = p_preferred);
$$;

-- Hands the generated key back to the DataRow.
CREATE OR REPLACE FUNCTION relation_insert(p_cs text, p_association text, p_first integer, p_last integer,
    p_source text, p_source_cs text, p_target text, p_target_cs text, p_old_source text, p_old_source_cs text,
    p_old_target text, p_old_target_cs text, p_key integer) RETURNS TABLE (multiattributes_key integer) LANGUAGE sql AS $$
    INSERT INTO relation (coding_scheme_id, association, first_version, last_version, source_concept_code, source_cs_id,
                          target_concept_code, target_cs_id)
    VALUES (p_cs, p_association, p_first, p_last, p_source, p_source_cs, p_target, p_target_cs)
    RETURNING multiattributes_key;
$$;

-- Moves the relation found by its old source and target to the new ones, drops its qualifiers
-- (the new ones follow under the returned key) and hands its key back.
CREATE OR REPLACE FUNCTION relation_update(p_cs text, p_association text, p_first integer, p_last integer,
    p_source text, p_source_cs text, p_target text, p_target_cs text, p_old_source text, p_old_source_cs text,
    p_old_target text, p_old_target_cs text, p_key integer) RETURNS TABLE (multiattributes_key integer) LANGUAGE sql AS $$
    DELETE FROM concept_associations_to_c_multi_attribute q USING relation r
    WHERE q.multi_attributes_key = r.multiattributes_key AND r.coding_scheme_id = p_cs AND r.association = p_association
      AND r.source_concept_code = p_old_source AND r.source_cs_id = p_old_source_cs
      AND r.target_concept_code = p_old_target AND r.target_cs_id = p_old_target_cs;
    UPDATE relation SET source_concept_code = p_source, source_cs_id = p_source_cs,
        target_concept_code = p_target, target_cs_id = p_target_cs
    WHERE coding_scheme_id = p_cs AND association = p_association
      AND source_concept_code = p_old_source AND source_cs_id = p_old_source_cs
      AND target_concept_code = p_old_target AND target_cs_id = p_old_target_cs
    RETURNING multiattributes_key;
$$;

CREATE OR REPLACE FUNCTION relation_delete(p_cs text, p_association text, p_first integer, p_last integer,
    p_source text, p_source_cs text, p_target text, p_target_cs text, p_old_source text, p_old_source_cs text,
    p_old_target text, p_old_target_cs text, p_key integer) RETURNS void LANGUAGE sql AS $$
    DELETE FROM relation
    WHERE coding_scheme_id = p_cs AND association = p_association AND source_concept_code = p_source
      AND source_cs_id = p_source_cs AND target_concept_code = p_target AND target_cs_id = p_target_cs;
$$;

CREATE OR REPLACE FUNCTION conceptassociationstocmultiattrib_insert(p_key text, p_cs text, p_name text, p_value text,
    p_data_type text, p_qualifier_value text) RETURNS void LANGUAGE sql AS $$
    INSERT INTO concept_associations_to_c_multi_attribute VALUES (p_key::integer, p_cs, p_name, p_value, p_data_type, p_qualifier_value);
$$;

-- The relation's update dropped its old qualifiers: the new ones are stored under its key.
CREATE OR REPLACE FUNCTION conceptassociationstocmultiattrib_update(p_key text, p_cs text, p_name text, p_value text,
    p_data_type text, p_qualifier_value text) RETURNS void LANGUAGE sql AS $$
    SELECT conceptassociationstocmultiattrib_insert(p_key, p_cs, p_name, p_value, p_data_type, p_qualifier_value);
$$;

CREATE OR REPLACE FUNCTION vocnestedvalueset_insert(p_value_set_id text, p_code text) RETURNS void LANGUAGE sql AS $$
    INSERT INTO voc_nested_value_set VALUES (p_value_set_id, p_code);
$$;

CREATE OR REPLACE FUNCTION vocnestedvalueset_delete(p_value_set_id text, p_code text) RETURNS void LANGUAGE sql AS $$
    DELETE FROM voc_nested_value_set WHERE value_set_id = p_value_set_id AND concept_code = p_code;
$$;

-- Code systems (CodingSystem)

CREATE OR REPLACE FUNCTION codingsystem_code_system_insert(p_id text, p_name text, p_copyright text, p_version text,
    p_full_name text, p_default_language text, p_description text) RETURNS void LANGUAGE sql AS $$
    INSERT INTO code_system VALUES (p_id, p_name, p_copyright, p_version, p_full_name, p_default_language, p_description);
$$;

CREATE OR REPLACE FUNCTION codingsystem_code_system_update(p_id text, p_name text, p_copyright text, p_version text,
    p_full_name text, p_default_language text, p_description text) RETURNS void LANGUAGE sql AS $$
    UPDATE code_system SET code_system_name = p_name, copyright = p_copyright, represents_version = p_version,
        full_name = p_full_name, description = p_description
    WHERE code_system_id = p_id;
$$;

CREATE OR REPLACE FUNCTION codingsystem_code_system_delete(p_id text, p_name text, p_copyright text, p_version text,
    p_full_name text, p_default_language text, p_description text) RETURNS void LANGUAGE sql AS $$
    DELETE FROM code_system WHERE code_system_id = p_id;
$$;

-- A row with OLD_CODE replaces the attribute whose code is OLD_CODE.
CREATE OR REPLACE FUNCTION codingsystem_attribute_insert(p_cs text, p_name text, p_code text, p_old_code text)
    RETURNS void LANGUAGE plpgsql AS $$
BEGIN
    IF p_old_code IS NULL THEN
        INSERT INTO attribute VALUES (p_cs, p_name, p_code);
    ELSE
        UPDATE attribute SET code = p_code WHERE code_system_id = p_cs AND name = p_name AND code = p_old_code;
    END IF;
END $$;

CREATE OR REPLACE FUNCTION codingsystem_attribute_delete(p_cs text, p_name text, p_code text, p_old_code text)
    RETURNS void LANGUAGE plpgsql AS $$
BEGIN
    DELETE FROM attribute WHERE code_system_id = p_cs AND name = p_name AND code = p_code;
    IF NOT FOUND THEN
        RAISE EXCEPTION USING ERRCODE = 'MT016',
            MESSAGE = format('Code system %s has no attribute %s %s', p_cs, p_name, p_code);
    END IF;
END $$;

-- Value sets (DTOValueSet, DTOReExpandValueSet, ValueSets, ValueSetsParam)

-- Rebuilds the expansion of a value set: each referenced code whose include flag is set; with a
-- relationship, every concept of the value set's code system whose relations of that association
-- lead to the referenced code, transitively (leaf only: those that no concept leads to); and the
-- same for the value sets it includes, recursively.
CREATE OR REPLACE FUNCTION expand_value_set(p_value_set_id text) RETURNS void LANGUAGE sql AS $$
    DELETE FROM value_set_code WHERE value_set_id = p_value_set_id;
    INSERT INTO value_set_code (value_set_id, concept_code)
    WITH RECURSIVE included (value_set_id) AS (
        SELECT p_value_set_id
        UNION
        SELECT c.included_value_set_id FROM value_set_constructor c JOIN included i ON c.value_set_id = i.value_set_id
    ), reference AS (
        SELECT r.referenced_code, r.include_referenced_code, r.relationship_code, r.leaf_only, v.based_on_code_system_id
        FROM referenced_code r JOIN included i ON i.value_set_id = r.value_set_id
        JOIN value_set v ON v.value_set_id = r.value_set_id
    ), reached (code_system_id, association, leaf_only, concept_code, is_head) AS (
        SELECT based_on_code_system_id, relationship_code, leaf_only, referenced_code, true
        FROM reference WHERE relationship_code IS NOT NULL
        UNION
        SELECT t.code_system_id, t.association, t.leaf_only, x.source_concept_code, false
        FROM reached t JOIN relation x ON x.coding_scheme_id = t.code_system_id AND x.association = t.association
                                      AND x.target_concept_code = t.concept_code
    )
    SELECT p_value_set_id, referenced_code FROM reference WHERE include_referenced_code
    UNION
    SELECT p_value_set_id, t.concept_code FROM reached t
    WHERE NOT t.is_head
      AND (NOT t.leaf_only OR NOT EXISTS (SELECT 1 FROM relation y WHERE y.coding_scheme_id = t.code_system_id
                                          AND y.association = t.association AND y.target_concept_code = t.concept_code));
$$;

CREATE OR REPLACE FUNCTION dtovalueset_value_set_insert(p_id text, p_name text, p_all_codes boolean, p_based_on text,
    p_expression text, p_description text) RETURNS void LANGUAGE sql AS $$
    INSERT INTO value_set VALUES (p_id, p_name, p_all_codes, p_based_on, p_expression, p_description);
$$;

CREATE OR REPLACE FUNCTION dtovalueset_value_set_update(p_id text, p_name text, p_all_codes boolean, p_based_on text,
    p_expression text, p_description text) RETURNS void LANGUAGE sql AS $$
    UPDATE value_set SET value_set_name = COALESCE(p_name, value_set_name), defining_expression = p_expression,
        description = p_description
    WHERE value_set_id = p_id;
$$;

CREATE OR REPLACE FUNCTION dtovalueset_value_set_delete(p_id text, p_name text, p_all_codes boolean, p_based_on text,
    p_expression text, p_description text) RETURNS void LANGUAGE sql AS $$
    DELETE FROM value_set WHERE value_set_id = p_id OR (p_id IS NULL AND value_set_name = p_name);
$$;

CREATE OR REPLACE FUNCTION dtovalueset_vocabulary_domain_value_set_insert(p_domain text, p_id text, p_name text,
    p_context text, p_old_id text, p_old_name text, p_old_context text) RETURNS void LANGUAGE sql AS $$
    INSERT INTO vocabulary_domain_value_set VALUES (p_domain, p_id, p_context);
$$;

CREATE OR REPLACE FUNCTION dtovalueset_vocabulary_domain_value_set_update(p_domain text, p_id text, p_name text,
    p_context text, p_old_id text, p_old_name text, p_old_context text) RETURNS void LANGUAGE sql AS $$
    UPDATE vocabulary_domain_value_set SET value_set_id = p_id, context = p_context
    WHERE vocabulary_domain = p_domain AND value_set_id = p_old_id AND context IS NOT DISTINCT FROM p_old_context;
$$;

CREATE OR REPLACE FUNCTION dtovalueset_vocabulary_domain_value_set_delete(p_domain text, p_id text, p_name text,
    p_context text, p_old_id text, p_old_name text, p_old_context text) RETURNS void LANGUAGE sql AS $$
    DELETE FROM vocabulary_domain_value_set
    WHERE vocabulary_domain = p_domain AND value_set_id = p_id AND context IS NOT DISTINCT FROM p_context;
$$;

-- With re-expand false the expansion is brought up to date here; with true the service
-- re-expands the value set once after all its rows.
CREATE OR REPLACE FUNCTION dtovalueset_referenced_code_insert(p_id text, p_name text, p_code text, p_include boolean,
    p_relationship text, p_leaf_only boolean, p_filled boolean, p_is_head boolean, p_re_expand boolean)
    RETURNS void LANGUAGE plpgsql AS $$
BEGIN
    INSERT INTO referenced_code VALUES (p_id, p_code, p_include, p_relationship, p_leaf_only, p_filled, p_is_head);
    IF NOT p_re_expand THEN
        PERFORM expand_value_set(p_id);
    END IF;
END $$;

CREATE OR REPLACE FUNCTION dtovalueset_referenced_code_update(p_id text, p_name text, p_code text, p_include boolean,
    p_relationship text, p_leaf_only boolean, p_filled boolean, p_is_head boolean, p_re_expand boolean)
    RETURNS void LANGUAGE plpgsql AS $$
BEGIN
    UPDATE referenced_code SET include_referenced_code = p_include, relationship_code = p_relationship,
        leaf_only = p_leaf_only, is_head_code = p_is_head
    WHERE value_set_id = p_id AND referenced_code = p_code;
    IF NOT p_re_expand THEN
        PERFORM expand_value_set(p_id);
    END IF;
END $$;

CREATE OR REPLACE FUNCTION dtovalueset_referenced_code_delete(p_id text, p_name text, p_code text, p_include boolean,
    p_relationship text, p_leaf_only boolean, p_filled boolean, p_is_head boolean, p_re_expand boolean)
    RETURNS void LANGUAGE plpgsql AS $$
BEGIN
    DELETE FROM referenced_code WHERE value_set_id = p_id AND referenced_code = p_code;
    IF NOT p_re_expand THEN
        PERFORM expand_value_set(p_id);
    END IF;
END $$;

-- An included value set may be named by its id or, failing that, by its name.
CREATE OR REPLACE FUNCTION dtovalueset_value_set_constructor_insert(p_id text, p_name text, p_included_id text,
    p_included_name text, p_include_head boolean, p_cs text, p_cs_version text, p_whole_cs boolean)
    RETURNS void LANGUAGE sql AS $$
    INSERT INTO value_set_constructor
    VALUES (p_id, COALESCE(p_included_id, (SELECT value_set_id FROM value_set WHERE value_set_name = p_included_name LIMIT 1)),
            p_include_head, p_cs, p_cs_version, p_whole_cs);
$$;

CREATE OR REPLACE FUNCTION dtovalueset_value_set_constructor_update(p_id text, p_name text, p_included_id text,
    p_included_name text, p_include_head boolean, p_cs text, p_cs_version text, p_whole_cs boolean)
    RETURNS void LANGUAGE sql AS $$
    UPDATE value_set_constructor SET include_head_code = p_include_head
    WHERE value_set_id = p_id AND included_value_set_id =
          COALESCE(p_included_id, (SELECT value_set_id FROM value_set WHERE value_set_name = p_included_name LIMIT 1));
$$;

CREATE OR REPLACE FUNCTION dtovalueset_value_set_constructor_delete(p_id text, p_name text, p_included_id text,
    p_included_name text, p_include_head boolean, p_cs text, p_cs_version text, p_whole_cs boolean)
    RETURNS void LANGUAGE sql AS $$
    DELETE FROM value_set_constructor
    WHERE value_set_id = p_id AND included_value_set_id =
          COALESCE(p_included_id, (SELECT value_set_id FROM value_set WHERE value_set_name = p_included_name LIMIT 1));
$$;

CREATE OR REPLACE FUNCTION dtoreexpandvalueset_update(p_id text) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
    IF NOT EXISTS (SELECT 1 FROM value_set WHERE value_set_id = p_id) THEN
        RAISE EXCEPTION USING ERRCODE = 'MT013', MESSAGE = format('Value set %s does not exist', p_id);
    END IF;
    PERFORM expand_value_set(p_id);
END $$;

-- The background re-expansion after a concept change: it waits until that change is committed.
CREATE OR REPLACE FUNCTION valuesets_update(p_id text) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
    LOCK TABLE concept, concept_property, relation IN SHARE MODE;
    IF EXISTS (SELECT 1 FROM value_set WHERE value_set_id = p_id) THEN
        PERFORM expand_value_set(p_id);
    END IF;
END $$;

-- The value sets whose referenced code is the given code (through the given relationship, when
-- one is given) in the given code system.
CREATE OR REPLACE FUNCTION valuesets_select(p_cs text, p_relation text, p_code text)
    RETURNS TABLE (valuesetid text) LANGUAGE sql AS $$
    SELECT DISTINCT r.value_set_id FROM referenced_code r JOIN value_set v ON v.value_set_id = r.value_set_id
    WHERE v.based_on_code_system_id = p_cs AND r.referenced_code = p_code
      AND (p_relation IS NULL OR r.relationship_code = p_relation);
$$;

-- Vocabulary domains (DTOVocabularyDomain)

CREATE OR REPLACE FUNCTION dtovocabularydomain_insert(p_domain text, p_restricts text, p_description text, p_position integer)
    RETURNS void LANGUAGE sql AS $$
    INSERT INTO vocabulary_domain VALUES (p_domain, p_restricts, p_description);
$$;

CREATE OR REPLACE FUNCTION dtovocabularydomain_update(p_domain text, p_restricts text, p_description text, p_position integer)
    RETURNS void LANGUAGE sql AS $$
    UPDATE vocabulary_domain SET restricts_domain = p_restricts, description = p_description WHERE vocabulary_domain = p_domain;
$$;

CREATE OR REPLACE FUNCTION dtovocabularydomain_delete(p_domain text, p_restricts text, p_description text, p_position integer)
    RETURNS void LANGUAGE sql AS $$
    DELETE FROM vocabulary_domain WHERE vocabulary_domain = p_domain;
$$;
