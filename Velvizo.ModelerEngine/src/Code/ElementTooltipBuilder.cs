/*
 * Resolves an element.member identifier to tooltip data from the standard library metadata.
 * LoadElementTip first splits the identifier and looks up the element id in the request's
 * id-to-type map. It then searches the element type's calls, its events, and finally the global
 * library calls, storing IsPublic and Signature from the first match.
 */
using System;
using Velvizo.CommonUI.Reference;
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.ModelerEngine.Commands.Code;

namespace Velvizo.ModelerEngine.Code
{
    internal sealed class ElementTooltipBuilder
    {
        private readonly LoadTooltip.RequestInfo _request;
        private string _elementId;
        private string _member;
        private HtmlElementType _type;

        public bool IsPublic { get; private set; }

        public CompiledSignature Signature { get; private set; }

        public ElementTooltipBuilder(LoadTooltip.RequestInfo request)
        {
            _request = request;
        }

        /// <summary>
        /// On failure the out value is whatever Signature already held, which is null for a builder
        /// that has never matched.
        /// </summary>
        public bool LoadElementTip(string identifier, out CompiledSignature signature)
        {
            var success = Match(identifier) && LoadTooltip();
            signature = Signature;
            return success;
        }

        /// <summary>
        /// ElementType and Method are set by Match, so they are meaningful only after
        /// LoadElementTip has run.
        /// </summary>
        public HtmlElementType ElementType => _type;

        public string Method => _member;

        private bool Match(string identifier)
        {
            return _request.Elements != null
                && ParseElementMember(identifier, out _elementId, out _member)
                && _request.Elements.TryGetValue(_elementId, out _type);
        }

        private static bool ParseElementMember(string identifier, out string elementId, out string member)
        {
            // Splits at the first dot, which must be neither the first nor the last character:
            // "btn.click" gives "btn" and "click", "a.b.c" gives "a" and "b.c", while ".x" and
            // "x." fail.
            var position = identifier.IndexOf('.');
            if (position > 0 && position < identifier.Length - 1)
            {
                elementId = identifier.Substring(0, position);
                member = identifier.Substring(position + 1);
                return true;
            }
            else
            {
                elementId = null;
                member = null;
                return false;
            }
        }


        private bool LoadTooltip()
        {
            if (GetStandardLibraryTooltip(out FunctionCallMetadata call))
            {
                IsPublic = call.Tooltip.IsPublic;
                Signature = call.Tooltip.Signature;
                return true;
            }
            return false;
        }
        
        private bool GetStandardLibraryTooltip(out FunctionCallMetadata call)
        {
            var reference = StandardLibraryMetadata.GetInstance();
            return GetElementTypeMethod(out call, reference)
                || GetGlobalMethod(out call, reference);
        }

        private bool GetElementTypeMethod(out FunctionCallMetadata call, StandardLibraryMetadata reference)
        {
            call = null;
            // Calls are tried before events, so a call wins when both use the same member name.
            return reference.Elements.TryGetValue(_type, out LibraryMetadata element)
                && (element.Calls.TryGetValue(_member, out call)
                || element.Events.TryGetValue(_member, out call));
        }

        private bool GetGlobalMethod(out FunctionCallMetadata call, StandardLibraryMetadata reference)
        {
            return reference.Libraries[Base.LibraryNames.Global].Calls.TryGetValue(_member, out call);
        }
    }
}
