/*
 * Removes a module from the solution database by deleting the rows carrying its id from the
 * Dependency, Compiled, Module and Object tables; validation never rejects the request and leaves
 * an empty message.
 */
#region Imports

using System;
using System.Collections.Generic;
using Velvizo.Database.Interfaces;
using Velvizo.ModelerEngine.Commands.Solution;

#endregion

namespace Velvizo.ModelerEngine.Modules
  {
  /// <summary>
  /// Deleting a Module
  /// </summary>
  internal sealed class DropModuleHelper : IDropHelper
    {
    private readonly long _moduleId;
    
    
    public DropModuleHelper(long moduleId)
      {
      _moduleId = moduleId;
      }
    
    
    public bool CodeOnlyConsumers => true;

    public bool ValidateRequest(IConnection db, out string errorMessage)
      {
      errorMessage = "";
      return true;
      }

    /// <summary>
    /// List order is deletion order: Dependency and Compiled rows go before the Module row, and the
    /// Object row is deleted last.
    /// </summary>
    public void ExecuteValidated(ITransaction tx)
      {
      // Remove dependancies on this Module
      var tableCodes = new List<Transport.SolutionDbBuilder.TablesEnum>();
      tableCodes.Add(Transport.SolutionDbBuilder.TablesEnum.Dependency);
      tableCodes.Add(Transport.SolutionDbBuilder.TablesEnum.Compiled);
      tableCodes.Add(Transport.SolutionDbBuilder.TablesEnum.Module);
      tableCodes.Add(Transport.SolutionDbBuilder.TablesEnum.Object);

      foreach (var tableCode in tableCodes)
        DropObject.DeleteObjectRecords(tx, tableCode, _moduleId);
      }
    }
  }
