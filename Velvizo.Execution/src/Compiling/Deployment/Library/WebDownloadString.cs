/*
 * Evaluates the address expression, downloads that address over HTTP and returns the response body
 * as a cell.
 */
using Velvizo;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Running;
using Velvizo.Extensibility;
using Velvizo.Extensibility.Operation;
using System;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Library {
  [Serializable]
  sealed class WebDownloadString : Expressions.ICompiledExpression {
    /// <summary>
    /// Built once in the static constructor and shared by every instance; being static, it is never
    /// serialized.
    /// </summary>
    static readonly HttpClient _client;
    ICompiledExpression address;

    [MethodImpl(MethodImplOptions.NoInlining)]
    static WebDownloadString() {
      _client = new HttpClient();
    }

    public ICompiledExpression Address {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get => address;
      [MethodImpl(MethodImplOptions.NoInlining)]
      set => address = value;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public async Task<Cell> Execute(IExecutionContext context) {
      string address = (string) await Address.Execute(context);
      // GetStringAsync throws on a non-success status, so failures surface as exceptions, not as
      // cells.
      return (Cell) await _client.GetStringAsync(address);
    }
  }
}
