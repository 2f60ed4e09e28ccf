/*
 * Part of the SQL Server stand-in: two T-SQL expression rules that the service's given SELECTs
 * use, loaded into PostgreSQL beside the database. '+' between strings concatenates, and a
 * string compared with an integer is converted to an integer first, as SQL Server does.
 */
CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat);

CREATE FUNCTION tsql_text_eq_int(text, integer) RETURNS boolean AS $$
    SELECT $1::integer = $2;
$$ LANGUAGE sql IMMUTABLE;

CREATE OPERATOR = (LEFTARG = text, RIGHTARG = integer, FUNCTION = tsql_text_eq_int);
