/*
 * Carries a table object's record and its table definition so an import can create or modify that
 * table; the definition is read from the database at construction. ConsolidateNew and
 * ConsolidateUpdate both first resolve references given by name into ids. Each domain-typed field
 * gets a DomainId and each foreign key gets a TableToId, looked up in the import context cache and
 * then in the database. The create-table or modify-table command is sent with the updated Table
 * only when every reference resolves. Resolution stops at the first unresolved name and returns a
 * formatted message through error.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Velvizo.Database.Interfaces;
using Velvizo.Execution.Server.Front;
using Velvizo.Execution.Server.VirtualDom;
using Velvizo.ModelerEngine.Commands.Tables;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Solution;
using Velvizo.ModelerEngine.Tables;

namespace Velvizo.ModelerEngine.Exchange
{
    [Serializable]
    [DataContract]
    internal sealed class TableExport
        : IObjectExport
    {
        [DataMember]
        public ObjectRecord Object
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        [DataMember]
        public TableInfo Table
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TableExport(IConnection db, ObjectRecord record)
        {
            Object = record;
            Table = TableInfoReader.ReadTable(db, record.Id);
        }

        public string Key
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return ObjectRecord.GetKey(DevObjectType.Table, Object.Id);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TableExport GetNoForeignKeysVersion()
        {
            // Returns a clone whose Table has no foreign keys, so ResolveForeignKeys on it loops
            // over nothing and always succeeds.
            var ret = Cloner.Clone<TableExport>(this);
            ret.Table.ForeignKeys.Clear();
            return ret;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ConsolidateNew(ImportContext context, out string error)
        {
            // Resolution runs first so the ids it writes into Table are part of the create
            // request; if resolution fails, no command is sent.
            return ResolveTableReferences(context, out error) && SaveNew(context, out error);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ResolveTableReferences(ImportContext context, out string error)
        {
            return ResolveDomains(context, out error) && ResolveForeignKeys(context, out error);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ResolveDomains(ImportContext context, out string error)
        {
            foreach (var field in Table.Fields.Values)
            {
                // Fields of other definition types are left untouched, and an empty field set
                // resolves successfully with an empty error.
                if (field.DefinitionType == TableInfo.FieldDefinitionType.Domain)
                {
                    long domainId;
                    if (FindDomain(context, field, out domainId)) { field.DomainId = domainId; }
                    else
                    {
                        // Returns at the first unresolved domain. Earlier fields already carry
                        // their newly resolved DomainId, and later fields are not visited.
                        error = String.Format(Resources.Strings.Msg_DomainNotFound, field.DomainPackageName, field.DomainName);
                        return false;
                    }
                }
            }
            error = "";
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool FindDomain(ImportContext context, TableInfo.FieldInfo field, out long domainId)
        {
            var domainObjectName = GetDomainObjectName(field.DomainName);
            // The cache is checked first and the database lookup runs only on a cache miss. Both
            // lookups use the package name and the stripped object name.
            return context.Cache.TryGetId(field.DomainPackageName, domainObjectName, UserObjectType.Domain, out domainId)
                || ObjectRecord.FindObjectId(context.Db, field.DomainPackageName, domainObjectName, out domainId, out _);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetDomainObjectName(string domainName)
        {
            // Drops everything up to and including the first underscore when that underscore is
            // not the first character. For example, "Sales_Region" gives "Region" and "A_B_C"
            // gives "B_C", while "_Region" and "Region" come back unchanged.
            var idx = domainName.IndexOf('_');
            if (idx > 0) { return domainName.Substring(idx + 1); }
            return domainName;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ResolveForeignKeys(ImportContext context, out string error)
        {
            foreach (var fk in Table.ForeignKeys.Values)
            {
                long tableToId;
                if (FindTableTo(context, fk, out tableToId)) { fk.TableToId = tableToId; }
                else
                {
                    error = String.Format(Resources.Strings.Msg_TableNotFound, fk.TableToPackageName, fk.TableToName);
                    return false;
                }
            }
            error = "";
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool FindTableTo(ImportContext context, TableInfo.ForeignKey fk, out long tableToId)
        {
            // Unlike domain names, the target table name is used as given, with no prefix
            // stripped.
            return context.Cache.TryGetId(fk.TableToPackageName, fk.TableToName, UserObjectType.Table, out tableToId)
                || ObjectRecord.FindObjectId(context.Db, fk.TableToPackageName, fk.TableToName, out tableToId, out _);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool SaveNew(ImportContext context, out string error)
        {
            var createTable = context.Service.CommandFactory.CreateTable();
            createTable.Request.ObjectInfo.CopyFrom(Object);
            createTable.Request.TableInfo = Table;
            context.Service.ExecuteDebug(createTable);
            // The id returned by the command replaces Object.Id, so Key and any later step refer
            // to the created table.
            Object.Id = createTable.Response.TableId;
            error = createTable.Response.UserErrorMessage;
            return createTable.Response.Success;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ConsolidateUpdate(ImportContext context, out string error)
        {
            // Uses the same resolution step as ConsolidateNew, then sends a modify command built
            // from Object instead of a create.
            return ResolveTableReferences(context, out error) && SaveUpdate(context, out error);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool SaveUpdate(ImportContext context, out string error)
        {
            var modifyTable = context.Service.CommandFactory.ModifyTable();
            modifyTable.Request.ObjectInfo.CopyFrom(Object);
            modifyTable.Request.TableInfo = Table;
            context.Service.ExecuteDebug(modifyTable);
            error = modifyTable.Response.UserErrorMessage;
            return modifyTable.Response.Success;
        }
    }
}
