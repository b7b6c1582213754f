/*
 * Loads a component's form into one cell of a grid. The row and column expressions are evaluated,
 * and GridCommon.EnsureElementId produces the cell's element id from the base id and that
 * position. A ComponentLoadRunner then loads the resolved form there with the given parameter
 * expressions.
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
    internal sealed class ComponentLoadGrid : ICompiledMethod, ICompiledStatement
    {
        #region Declarations/Row

        private ICompiledExpression rowCO;
        public ICompiledExpression Row
        {
            get { return rowCO; }
            set { rowCO = value; }
        }

        #endregion
        #region Declarations/Col

        private ICompiledExpression colCO;
        public ICompiledExpression Col
        {
            get { return colCO; }
            set { colCO = value; }
        }

        #endregion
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
            // Both coordinates are unboxed directly to int, so a null or non-int result throws.
            // The locals shadow the properties, which is why the following lines use this.
            var Row = (int)await this.Row.Execute(context);
            var Col = (int)await this.Col.Execute(context);
            var ElementId = GridCommon.EnsureElementId(context, this.ElementId, Row, Col);
            // The derived cell id goes first and the configured base id second, unlike the plain
            // load, which passes the same id twice.
            await new ComponentLoadRunner(context, ElementId, this.ElementId, Module, Parameters).RunLoad();
            return StatementExecutionResult.None;
        }
    }
}
