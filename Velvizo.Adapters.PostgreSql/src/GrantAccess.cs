/*
 * Grants a user access to this connection's database. The constructor captures the user, password
 * and database, and Execute validates them, throwing ArgumentException with the first failing
 * message. Only after validation does it build the statement through GrantAccessBuilder and run it
 * on the connection's open Npgsql connection, inside whatever transaction that connection holds.
 */
using System;
using Npgsql;
using System.Text;

namespace Velvizo.Adapters.PostgreSql
{
	// http://www.postgresql.org/docs/9.3/static/sql-grant.html

	internal sealed class GrantAccess
	{
		private readonly string _user;
		private readonly string _password;
		private readonly string _database;
		private readonly bool _integrated;

        public GrantAccess(string user, string password, string database)
		{
            _user = user;
            _password = password;
            _database = database;
			// A null or empty password sets integrated mode, which Validate rejects, so Execute
			// never runs without a password.
			_integrated = string.IsNullOrEmpty(_password);
		}

		public void Execute(PostgresConnection cnx)
		{
			string error;

			if (!Validate(out error))
			{
				throw new ArgumentException(error);
			}

			ExecuteValidated(cnx);
		}

		/// @brief Checks if the access conditions are valid
		/// @param error An instance to receive the error is there is a problem
		/// @returns True if there is no problem, false otherwise
		internal bool Validate(out string error)
		{
			// Checks run in order and stop at the first failure, so error carries one message;
			// e.g. user "bob" with an empty password fails at the integrated check before any
			// character test.
			if (string.IsNullOrEmpty(_user))
			{
				error = "The user name is required";
				return false;
			}

			if (_integrated)
			{
				error = "The integrated user is not currently supported on Posgres";
				return false;
			}

			// Single quotes are refused in both user and password before any SQL text is built
			// from them.
			if (_user.Contains("'"))
			{
				error = "The user name cannot contain '";
				return false;
			}

			if (!_integrated && _password.Contains("'"))
			{
				error = "The password cannot contain ' character";
				return false;
			}

			if (!ValidUserCharacters(_user))
			{
				error = "Invalid character in the user selected";
				return false;
			}

            error = "";
			return true;
		}

		private bool ValidUserCharacters(string user)
		{
			for (int i = 0; i < user.Length; i++)
			{
				if (!ValidUserCharacter(user[i]))
				{
					return false;
				}
			}

			return true;
		}

		private bool ValidUserCharacter(char c)
		{
			// Only ASCII letters, digits, space and backslash pass; e.g. "app_user" fails on the
			// underscore while "App User1" passes.
			return ((c >= 'a') && (c <= 'z')) || ((c >= 'A') && (c <= 'Z')) || ((c >= '0') && (c <= '9')) || c == ' ' || c == '\\';
		}

		private void ExecuteValidated(PostgresConnection cnx)
		{
            StringBuilder builder = new StringBuilder();
            // The builder appends the statement into builder, which then runs as one command under
            // the connection's current transaction, or none when that is null.
            GrantAccessBuilder cb = new GrantAccessBuilder(
                _user, _password, _database, builder);
            cb.Build();

            using (NpgsqlCommand cmd = new NpgsqlCommand(builder.ToString(),
                cnx.GetConnection(), cnx.GetSQLTransaction()))
            {
                PostgresDebug.ExecuteNonQuery(cmd);
            }
		}
	}
}
