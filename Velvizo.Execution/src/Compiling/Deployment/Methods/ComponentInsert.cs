/*
 * Inserts a component's form at a position that is computed at run time. Execute resolves the
 * component descriptor to a form and evaluates the index expression. It then hands both, with the
 * element id and parameter expressions, to a ComponentLoadRunner whose RunInsert does the work.
 * The statement always returns StatementExecutionResult.None.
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
    internal sealed class ComponentInsert : ICompiledMethod, ICompiledStatement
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
        #region Declarations/Index

        private ICompiledExpression indexCO;
        public ICompiledExpression Index
        {
            get { return indexCO; }
            set { indexCO = value; }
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
            // The expression result is unboxed straight to int, so a null result or a boxed value
            // of another numeric type throws here instead of being converted. The local shadows
            // the property, hence this.Index.
            var Index = (int)await this.Index.Execute(context);
            // The same element id fills both id arguments; only the grid variant passes two
            // different ones.
            await new ComponentLoadRunner(context, ElementId, ElementId, Module, Parameters).RunInsert(Index);
            return StatementExecutionResult.None;
        }
    }
}
