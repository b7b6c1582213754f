/*
 * Carries a style object's record and its CSS style so an import can recreate or overwrite that
 * style; the style is read from the solution database when the object is constructed.
 * ConsolidateNew runs a create-style command, takes the returned id, then hands off to
 * ConsolidateUpdate. ConsolidateUpdate sends every selector of the style in a modify-style
 * command. Both methods report the command's user error message through error and return its
 * success flag.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Velvizo.Database.Interfaces;
using Velvizo.Execution.Server.Css;
using Velvizo.ModelerEngine.Commands.Styles;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Solution;
using Velvizo.ModelerEngine.Styles;

namespace Velvizo.ModelerEngine.Exchange
{
    [Serializable]
    [DataContract]
    internal sealed class StyleExport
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
        public CssStyle Style
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public StyleExport(IConnection db, ObjectRecord record)
        {
            Object = record;
            var reader = new StyleReader();
            Style = reader.ReadFromSolution(db, record.Id);
        }

        public string Key
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return ObjectRecord.GetKey(DevObjectType.Style, Object.Id);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ConsolidateNew(ImportContext context, out string error)
        {
            var createStyle = context.Service.CommandFactory.CreateStyle();
            createStyle.Request.ObjectInfo.CopyFrom(Object);
            context.Service.ExecuteDebug(createStyle);
            // The new id is copied into both Object and Style so that the following update
            // addresses the style that was just created.
            Object.Id = createStyle.Response.StyleId;
            Style.Id = Object.Id;

            // If creation fails, the update is skipped and error keeps the create message; if
            // creation succeeds, ConsolidateUpdate overwrites error with its own message.
            error = createStyle.Response.UserErrorMessage;

            // Now change style values.
            return createStyle.Response.Success && ConsolidateUpdate(context, out error);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ConsolidateUpdate(ImportContext context, out string error)
        {
            // Keeps Style.Id in line with Object.Id, which ConsolidateNew, or a caller through the
            // public setter, may have changed.
            Style.Id = Object.Id;
            var modifyStyle = context.Service.CommandFactory.ModifyStyle();
            modifyStyle.Request.ObjectInfo.CopyFrom(Object);
            // Every selector of Style is appended to the request in enumeration order.
            foreach (var selector in Style.Selectors) { modifyStyle.Request.Selectors.Add(selector); }
            context.Service.ExecuteDebug(modifyStyle);
            error = modifyStyle.Response.UserErrorMessage;
            return modifyStyle.Response.Success;
        }
    }
}
