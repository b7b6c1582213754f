/*
 * Appends to a StringBuilder owned by the caller a PostgreSQL script that creates a login user
 * with a password, grants it privileges on one database, and grants it usage and SELECT rights on
 * the public schema. The user and database names are written as quoted identifiers and the
 * password as a string literal. Each is escaped before it is placed in the script.
 */
using System;
using System.Text;

namespace Velvizo.Adapters.PostgreSql
{
    internal sealed class GrantAccessBuilder
    {
        private readonly string _user;
        private readonly string _password;
        private readonly string _database;
        private readonly StringBuilder _builder;

        public GrantAccessBuilder(string user, string password, string database, StringBuilder builder)
        {
            _user = user;
            _password = password;
            _database = database;
            _builder = builder;
        }

        /// <summary>
        /// Placeholder {0} is the user, {1} the password and {2} the database. The script contains
        /// no other braces, so string.Format leaves the rest of the text unchanged.
        /// </summary>
        public void Build()
        {
            string command = string.Join(Environment.NewLine, new string[]
            {
                "/*",
                "",
                "NOTE!!!",
                "Before you do this you should start this as Super.",
                "*/",
                "",
                "CREATE USER \"{0}\" WITH PASSWORD '{1}';",
                "",
                "GRANT ALL PRIVILEGES ON DATABASE \"{2}\" to \"{0}\";",
                "",
                "-- Connect to the database",
                "GRANT CONNECT ON DATABASE \"{2}\" to \"{0}\";",
                "GRANT USAGE ON SCHEMA public TO \"{0}\";",
                "GRANT SELECT ON ALL TABLES IN SCHEMA public TO \"{0}\";",
                ""
            });
            _builder.Append(string.Format(command, EscapeIdentifier(_user), EscapeLiteral(_password), EscapeIdentifier(_database)));
        }

        /// <summary>
        /// Doubles each double quote so the value stays inside the quoted identifier. A null value
        /// becomes an empty name.
        /// </summary>
        private static string EscapeIdentifier(string value)
        {
            return (value ?? "").Replace("\"", "\"\"");
        }

        /// <summary>
        /// Doubles each single quote so that a password such as it's becomes it''s inside the
        /// literal.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return (value ?? "").Replace("'", "''");
        }
    }
}
