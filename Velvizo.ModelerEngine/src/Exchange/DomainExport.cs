/*
 * Bundles a domain object with its domain record and field definition for export and import. The
 * constructor loads all three together from the connection. On import, ConsolidateNew builds a
 * create-domain command from the object and its definition, then takes the domain id the command
 * returns. ConsolidateUpdate builds a modify-domain command and leaves the id unchanged. Both
 * methods pass back the command's user error message and return its success flag.
 */
using System;
using System.Runtime.Serialization;
using Velvizo.Database.Interfaces;
using Velvizo.ModelerEngine.Commands.Domains;
using Velvizo.ModelerEngine.Domains;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Solution;

namespace Velvizo.ModelerEngine.Exchange
{
    [Serializable]
    [DataContract]
    internal sealed class DomainExport : IObjectExport
    {
        private ObjectRecord _object;
        private DomainRecord _domain;
        private FieldDefinitionRecord _definition;

        public DomainExport(IConnection db, ObjectRecord record)
        {
            Object = record;
            // The domain is looked up by the object's id, and the field definition by the domain's
            // FieldDefId, so these two lookups must stay in this order.
            Domain = DomainRecord.GetFromSolution(db, record.Id);
            FieldDefinition = FieldDefinitionRecord.GetFromSolution(db, Domain.FieldDefId);
        }
        [DataMember]
        public ObjectRecord Object { get { return _object; } set { _object = value; } }
        [DataMember]
        public DomainRecord Domain { get { return _domain; } set { _domain = value; } }
        [DataMember]
        public FieldDefinitionRecord FieldDefinition { get { return _definition; } set { _definition = value; } }
        public string Key
        {
            get { return ObjectRecord.GetKey(DevObjectType.Domain, Object.Id); }
        }
        public bool ConsolidateNew(ImportContext context, out string error)
        {
            var command = context.Service.CommandFactory.CreateDomain();
            command.Request.ObjectInfo.CopyFrom(Object);
            command.Request.Definition.CopyFrom(FieldDefinition);
            context.Service.ExecuteDebug(command);
            // The id returned by the create command is written back before Success is checked, so
            // it is assigned whether or not the command succeeded.
            Object.Id = command.Response.DomainId;
            error = command.Response.UserErrorMessage;
            return command.Response.Success;
        }
        public bool ConsolidateUpdate(ImportContext context, out string error)
        {
            var command = context.Service.CommandFactory.ModifyDomain();
            command.Request.ObjectInfo.CopyFrom(Object);
            command.Request.Definition.CopyFrom(FieldDefinition);
            context.Service.ExecuteDebug(command);
            error = command.Response.UserErrorMessage;
            return command.Response.Success;
        }
    }
}
