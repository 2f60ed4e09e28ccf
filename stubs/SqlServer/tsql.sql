/*
 * Part of the SQL Server stand-in: the T-SQL rules that the service's given SQL uses, loaded
 * into PostgreSQL beside the database. '+' between strings concatenates, and a string compared
 * with an integer is converted to an integer first, as SQL Server does. sys.columns, OBJECT_ID,
 * OBJECT_SCHEMA_NAME, OBJECT_NAME, QUOTENAME and PARSENAME read PostgreSQL's catalog; object
 * and column names compare without regard to case, as under SQL Server's default collation.
 */
CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat);

CREATE FUNCTION tsql_text_eq_int(text, integer) RETURNS boolean AS $$
    SELECT $1::integer = $2;
$$ LANGUAGE sql IMMUTABLE;

CREATE OPERATOR = (LEFTARG = text, RIGHTARG = integer, FUNCTION = tsql_text_eq_int);

CREATE COLLATION tsql_ci (PROVIDER = icu, LOCALE = 'und-u-ks-level2', DETERMINISTIC = false);

CREATE SCHEMA sys;

CREATE VIEW sys.columns AS
    SELECT attname::text COLLATE tsql_ci AS name, attrelid::integer AS object_id
    FROM pg_attribute WHERE attnum > 0 AND NOT attisdropped;

CREATE FUNCTION PARSENAME(text, integer) RETURNS text AS $$
    SELECT replace(regexp_replace(parts[cardinality(parts) + 1 - $2], '^\[(.*)\]$', '\1'), ']]', ']')
    FROM string_to_array($1, '.') AS parts;
$$ LANGUAGE sql IMMUTABLE;

CREATE FUNCTION QUOTENAME(text) RETURNS text AS $$
    SELECT '[' || replace($1 COLLATE "C", ']', ']]') || ']';
$$ LANGUAGE sql IMMUTABLE;

CREATE FUNCTION OBJECT_ID(text) RETURNS integer AS $$
    SELECT c.oid::integer FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace
    WHERE c.relname::text COLLATE tsql_ci = PARSENAME($1, 1)
        AND n.nspname::text COLLATE tsql_ci = coalesce(PARSENAME($1, 2), current_schema());
$$ LANGUAGE sql STABLE;

CREATE FUNCTION OBJECT_SCHEMA_NAME(integer) RETURNS text AS $$
    SELECT n.nspname::text FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace WHERE c.oid = $1;
$$ LANGUAGE sql STABLE;

CREATE FUNCTION OBJECT_NAME(integer) RETURNS text AS $$
    SELECT relname::text FROM pg_class WHERE oid = $1;
$$ LANGUAGE sql STABLE;
