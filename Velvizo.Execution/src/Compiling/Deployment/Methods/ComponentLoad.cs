/*
 * Loads a component's form into an element. Execute resolves the descriptor to a form and then has
 * a ComponentLoadRunner run the load, built from the context, the element id, that form and the
 * parameter expressions as they are.
 */
#nullable disable

using System.Collections.Generic;
using System.Threading.Tasks;
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Running;

namespace Velvizo.Execution.Compiling.Deployment.Methods
{
    [System.Serializable]
    internal sealed class ComponentLoad : ICompiledMethod, ICompiledStatement
    {
        #region Declarations/ElementId

        private string elementIdCO;
        public string ElementId
        {
            get { return elementIdCO; }
            set { elementIdCO = value; }
        }

        #endregion
        #region Declarations/Component

        private IComponentDescriptor componentCO;
        public IComponentDescriptor Component
        {
            get { return componentCO; }
            set { componentCO = value; }
        }

        #endregion
        #region Declarations/Parameters

        private List<ICompiledExpression> parametersCO;
        public List<ICompiledExpression> Parameters
        {
            get { return parametersCO; }
            set { parametersCO = value; }
        }

        #endregion

        public async Task<StatementExecutionResult> Execute(IExecutionContext context)
        {
            var Module = await Component.ResolveFormReference(context);
            // The element id fills both id arguments because the target is not derived from a grid
            // position. A new runner is created on every execution and is not kept.
            await new ComponentLoadRunner(context, ElementId, ElementId, Module, Parameters).RunLoad();
            return StatementExecutionResult.None;
        }
    }
}
