/*
 * Builds and runs one T-SQL batch that makes sure a server login and a database user exist for the
 * given name, then adds that user to roles. A null or empty password selects a Windows login; any
 * other password creates or updates a SQL login with it. Execute first validates through
 * CanExecute, which asks the server whether SQL authentication is allowed only when a password was
 * given. It then appends the login, user and role statements to one StringBuilder in that order.
 * The batch is sent as a single command on the parent's connection and transaction.
 */
using System;
using System.Data.SqlClient;
using System.Text;

namespace Velvizo.Adapters.SqlServer
  {
  internal sealed class GrantAccess
    {
    /// <summary>
    /// Supplies the connection and transaction that both the authentication query and the final
    /// batch run on.
    /// </summary>
    private readonly SQLServerConnection _parent;
    private readonly string _user;
    private readonly string _password;
    private readonly bool _integrated;
    private StringBuilder _builder;

    public GrantAccess(SQLServerConnection parent, string user, string password)
      {
      _parent = parent;
      _user = user;
      _password = password;
      // An empty or null password means a Windows login, so no password is ever written into the
      // batch.
      _integrated = string.IsNullOrEmpty(password);
      }

    public bool CanExecute(out string error)
      {
      // When the login is integrated, the || short-circuits and the server is not queried.
      bool isAccessEnabled = _integrated || SqlAuthenticationEnabled();
      return CanExecute(isAccessEnabled, out error);
      }

    /// <summary>
    /// Checks run in order, and the first failure sets the error. For example, "a]b" is reported
    /// for its bracket rather than for its characters. The flag is passed in, so this overload
    /// never touches the server.
    /// </summary>
    internal bool CanExecute(bool sqlAuthenticationEnabled, out string error)
      {
      if (string.IsNullOrEmpty(_user))
        {
        error = "User name cannot be empty";
        return false;
        }

      // The user name is placed inside [ ] in the generated statements, so a closing bracket is
      // refused here.
      if (_user.Contains("]"))
        {
        error = "The \"user\" name cannot contain the character \"]\"";
        return false;
        }

      if (!_integrated && _password.Contains("]"))
        {
        error = "The \"password\" cannot contain the character \"]\"";
        return false;
        }

      // A backslash is accepted, so DOMAIN\name accounts pass; CreateLogin treats those as Windows
      // logins.
      if (!ValidUserCharacters(_user))
        {
        error = "The \"user\" name can contain only letters, numbers, period or space";
        return false;
        }

      // Only a SQL login (non-empty password) needs the server to allow SQL authentication.
      if (!_integrated && !sqlAuthenticationEnabled)
        {
        error = "SQL Server authentication is not supported in the current configuration";
        return false;
        }

      error = "";
      return true;
      }

    /// <summary>
    /// The first row comes from the SELECT. A value of 1 means the server accepts only Windows
    /// authentication, so the method returns false; 0 gives true.
    /// </summary>
    internal bool SqlAuthenticationEnabled()
      {
      string[] vs = new[]
        {
        "SELECT SERVERPROPERTY(N'IsIntegratedSecurityOnly');",
        "IF 1 = @@ERROR",
        "RETURN 1;",
        "RETURN 0;",
        };
      string statement = string.Join("\n", vs);

      using (SqlCommand cmd = new SqlCommand(statement, _parent.GetConnection(), _parent.GetSQLTransaction()))
        using (SqlDataReader rdr = cmd.ExecuteReader())
        {
        rdr.Read();
        return rdr.GetInt32(0) != 1;
        }
      }

    private bool ValidUserCharacters(string user)
      {
      for (int k = 0; k < user.Length; k++)
        if (!ValidUserCharacter(user[k]))
          return false;

      return true;
      }

    /// <summary>
    /// Only ASCII ranges count, so a non-ASCII letter such as 'é' fails the check.
    /// </summary>
    private bool ValidUserCharacter(char c)
      {
      return (c >= 'a' && c <= 'z') ||
             (c >= 'A' && c <= 'Z') ||
             (c >= '0' && c <= '9') ||
             (c == '-') ||
             (c == '\\') ||
             (c == '.') ||
             (c == ' ');
      }

    /// <summary>
    /// Verify throws ArgumentException before anything is built. A new builder on each call keeps
    /// the text of an earlier Execute from being sent again.
    /// </summary>
    public void Execute()
      {
      Verify();
      _builder = new StringBuilder();

      CreateLogin();
      CreateUserDatabase();
      SetRoles();

      FlushCommand();
      }

    private void Verify()
      {
      if (!CanExecute(out string error))
        throw new ArgumentException(error);
      }

    /// <summary>
    /// Doubles single quotes for a T-SQL string literal: O'k becomes O''k; a null password becomes
    /// empty.
    /// </summary>
    private string QuotedPassword()
      {
      return (_password ?? string.Empty).Replace("'", "''");
      }

    /// <summary>
    /// A name with a backslash becomes a Windows login even with a password, e.g. "CORP\ann". An
    /// existing login is enabled, and its password is reset when one was given.
    /// </summary>
    private void CreateLogin()
      {
      bool isWindowsUser = _integrated || _user.Contains("\\");
      _builder.Append("IF NOT EXISTS(SELECT * FROM sys.server_principals ");
      _builder.Append("WHERE name = '");
      _builder.Append(_user);
      _builder.AppendLine("')");
      _builder.AppendLine("BEGIN");
      _builder.Append("    CREATE LOGIN [");
      _builder.Append(_user);

      if (isWindowsUser)
        _builder.AppendLine("] FROM WINDOWS;");
      else
        {
        _builder.Append("] WITH PASSWORD = '");
        _builder.Append(QuotedPassword());
        _builder.AppendLine("';");
        }

      _builder.AppendLine("END;");
      _builder.AppendLine("ELSE");
      _builder.AppendLine("BEGIN");
      _builder.Append("ALTER LOGIN [");
      _builder.Append(_user);
      _builder.AppendLine("] ENABLE;");

      if (!_integrated)
        {
        _builder.Append("ALTER LOGIN [");
        _builder.Append(_user);
        _builder.Append("] WITH PASSWORD = '");
        _builder.Append(QuotedPassword());
        _builder.AppendLine("';");
        }

      _builder.AppendLine("END;");
      }

    /// <summary>
    /// Runs in the connection's current database and adds the user only if no database principal of
    /// that name exists there, with dbo as default schema.
    /// </summary>
    private void CreateUserDatabase()
      {
      _builder.Append("IF NOT EXISTS(SELECT * FROM sys.database_principals WHERE name = '");
      _builder.Append(_user);
      _builder.AppendLine("')");
      _builder.AppendLine("BEGIN");
      _builder.Append("CREATE USER [");
      _builder.Append(_user);
      _builder.AppendLine("] WITH DEFAULT_SCHEMA = [dbo];");
      _builder.AppendLine("END;");
      }

    /// <summary>
    /// Adds the user to db_owner. Each server role is added only while HAS_PERMS_BY_NAME reports no
    /// CREATE DATABASE permission. The second check runs after the first role may already have been
    /// granted.
    /// </summary>
    private void SetRoles()
      {
      _builder.AppendLine("DECLARE @user sysname;");
      _builder.Append("SET @user = '");
      _builder.Append(_user);
      _builder.AppendLine("';");
      _builder.AppendLine("EXEC sp_addrolemember 'db_owner', @user;");
      _builder.AppendLine("BEGIN");
      _builder.AppendLine(" IF HAS_PERMS_BY_NAME(NULL, NULL, 'CREATE DATABASE') = 0");
      _builder.AppendLine("  EXEC sp_addsrvrolemember @user, 'dbcreator';");
      _builder.AppendLine(" IF HAS_PERMS_BY_NAME(NULL, NULL, 'CREATE DATABASE') = 0");
      _builder.AppendLine("  EXEC sp_addsrvrolemember @user, 'securityadmin';");
      _builder.AppendLine("END;");
      }

    /// <summary>
    /// Any error from the batch propagates to Execute's caller; nothing here catches it.
    /// </summary>
    private void FlushCommand()
      {
      using (SqlCommand cmd = new SqlCommand(_builder.ToString(), _parent.GetConnection(), _parent.GetSQLTransaction()))
        {
        SQLDebug.ExecuteNonQuery(cmd);
        }
      }
    }
  }
