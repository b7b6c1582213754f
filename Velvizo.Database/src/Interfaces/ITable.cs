/*
 * Schema editing for one table inside a transaction: it creates and drops fields, indexes, foreign
 * keys and the primary key by spec or id, and it exposes an editor for the table's rows.
 */
using Velvizo.Database.Structure;

namespace Velvizo.Database.Interfaces
{
  public interface ITable
  {
    ITransaction Parent { get; }
    ITableSpecs TableSpecs { get; }
    void CreateIndex(IIndexSpecs specs);
    void CreateForeignKey(IForeignKeySpecs specs, ITableSpecs foreignTableSpecs);
    void CreateField(IFieldSpecs specs);
    void DropPrimaryKey();
    void CreatePrimaryKey(IPrimaryKeySpecs specs);
    void DropIndex(int id);
    void DropForeignKey(int id);
    void DropField(int id);
    void RenameIndex(int id, string newName);
    void RenameForeignKey(int id, string newConstraint);
    void ModifyField(IFieldSpecs fieldSpecs);
    IEditorAsync Editor { get; }
  }
}
