/*
 * Assembles an IDatabaseSpecs from flat calls, with Specs returning the result and Clear starting
 * over. Parts nest by id: every field, index, foreign key and primary key position names its
 * owning table id, and index or foreign key positions also name the index or foreign key id they
 * extend.
 */
using Velvizo.Database;
using Velvizo.Extensibility.Operation;


namespace Velvizo.Database.Structure
{
  public interface IDatabaseSpecsBuilder
  {
    void Clear();
    void AddPackage(long id, string name);
    void AddTable(long id, string name, long packageId);
    void AddField(long tableId, int fieldId, string name, DBDataTypes type, int maxLen, int decimals, bool allowNulls, bool autoNumber, int autoStart);
    void AddField(long tableId, int fieldId, string name, DBDataTypes type, int maxLen, int decimals, bool allowNulls);
    void AddPrimaryKeyPosition(long tableId, int fieldId);
    void AddIndex(long tableId, int indexId, string indexName, bool unique);
    void AddIndexPosition(long tableId, int indexId, int fieldId, bool desc);
    void AddForeignKey(long tableId, int fkId, string name, long tableIdTo);
    void AddForeignKeyPosition(long tableId, int fkId, int fieldId);
    void IndexForeignKey(long tableId, int fkId, string indexName, int indexId);
    IDatabaseSpecs Specs { get; }
  }
}
