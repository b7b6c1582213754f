/*
 * Resolves the name on the left of an assignment to a compiled setter: a variable becomes a local
 * or instance variable setter, and an element identifier becomes a text or attribute setter. Value
 * keys and unknown names add an error and return an error setter.
 */
using Velvizo.Execution.Compiling.Deployment.Common;
using Velvizo.Execution.Compiling.Deployment.Setters;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Lexing;
using d = Velvizo.Execution.Compiling.Deployment;

namespace Velvizo.Execution.Compiling.Compilers
{
	/// <summary>
	/// Implementa el compilador de valores para el lado izquierdo de una asignación.
	/// </summary>
	internal static class SetterCompiler
	{
		/// <summary>
		/// Compila un valor para un asignador
		/// </summary>
		public static d.Setters.ICompiledSetter Compile(FunctionCompileContext context, IToken identifier)
		{
			var name = identifier.Text;

			// Variables are looked up before element identifiers, so a variable hides an element
			// member of the same name.
			if (context.TryGetVariable(name, out int variableId, out bool local))
			{
				if (local) return new CompiledLocalVariableSet(variableId);

				return new CompiledInstanceVariableSet(variableId);
			}

			if (context.TryGetElementIdentifier(name, out ElementIdentifier member))
			{
				if (member.IdentifierType == ElementIdentifierType.Text)
				{
					return new CompiledElementTextSet(member.ElementId);
				}

				else if (member.IdentifierType == ElementIdentifierType.Attribute)
				{
					return new CompiledElementPropertySet(member.ElementId, member.Attribute);
				}

				else if (member.IdentifierType == ElementIdentifierType.ValueKey)
				{
					// A value key can be read as an expression but never assigned here.
					context.Errors.Add(identifier, Resources.CannotSetValueKeyFromInstruction);

					return new CompiledErrorSetter();
				}
			}

			// Also reached for an element identifier whose type is not text, attribute or value
			// key.
			var message = string.Format(Resources.IdentifierNameNotRecognized1, identifier.Text);

			context.Errors.Add(identifier, message);

			return new CompiledErrorSetter();
		}
	}
}
