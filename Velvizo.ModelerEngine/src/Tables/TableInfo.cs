/*
 * Describes one table as serializable data: fields, the ordered primary key, indexes and foreign
 * keys, with fields, indexes and foreign keys each held in a dictionary keyed by a number. The
 * nested types FieldInfo, IndexInfo, IndexPosition and ForeignKey hold the parts, and each has its
 * own IsEqualTo. TableInfo.IsEqualTo uses these to compare two whole tables. It matches dictionary
 * entries by the number stored inside each value, not by the dictionary key. The collection
 * properties have private setters, so callers fill and change the collections the constructor
 * creates rather than swapping them out.
 */
#region Using directives

using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

using Velvizo.Extensibility.Operation;

using Velvizo.ModelerEngine.Domains;

#endregion // Using directives

namespace Velvizo.ModelerEngine.Tables
  {
  [System.Serializable]
  [DataContract]
  public sealed class TableInfo
    {
    #region Properties

    private int lastFieldNumber;
    /// <summary>
    /// Stored and serialized but never read by IsEqualTo, so two tables that differ only in this
    /// value compare as equal.
    /// </summary>
    [DataMember]
    public int LastFieldNumber
      {
      [MethodImpl(MethodImplOptions.NoInlining)] get { return this.lastFieldNumber; }
      [MethodImpl(MethodImplOptions.NoInlining)] set { this.lastFieldNumber = value; }
      }

    private Dictionary<int, FieldInfo> fields;

    /// <summary>
    /// FieldsEqual finds the other table's entry through each value's FieldNbr, so each key is
    /// expected to equal its FieldInfo's FieldNbr. If a key differs from its FieldNbr, lookups go
    /// to the wrong entry.
    /// </summary>
    [DataMember]
    public Dictionary<int, FieldInfo> Fields
      {
      [MethodImpl(MethodImplOptions.NoInlining)] get { return this.fields; }
      [MethodImpl(MethodImplOptions.NoInlining)] private set { this.fields = value; }
      }

    private List<int> primaryKeyPositions;

    /// <summary>
    /// An ordered list of field numbers; IsFieldInPrimaryKey compares its values with FieldNbr.
    /// Order counts in PrimaryKeyEqual, so [1,2] and [2,1] are different keys.
    /// </summary>
    [DataMember]
    public List<int> PrimaryKeyPositions
      {
      [MethodImpl(MethodImplOptions.NoInlining)] get { return this.primaryKeyPositions; }
      [MethodImpl(MethodImplOptions.NoInlining)] private set { this.primaryKeyPositions = value; }
      }

    private Dictionary<int, IndexInfo> indexes;

    /// <summary>
    /// Keyed the same way as Fields: IndexesEqual looks entries up by each value's IndexNbr.
    /// </summary>
    [DataMember]
    public Dictionary<int, IndexInfo> Indexes
      {
      [MethodImpl(MethodImplOptions.NoInlining)] get { return this.indexes; }
      [MethodImpl(MethodImplOptions.NoInlining)] private set { this.indexes = value; }
      }

    private Dictionary<int, ForeignKey> foreignKeys;

    /// <summary>
    /// IndexesEqual's counterpart here is ForeignKeysEqual, which looks entries up by each value's
    /// FKNbr, so keys are expected to match FKNbr.
    /// </summary>
    [DataMember]
    public Dictionary<int, ForeignKey> ForeignKeys
      {
      [MethodImpl(MethodImplOptions.NoInlining)] get { return this.foreignKeys; }
      [MethodImpl(MethodImplOptions.NoInlining)] private set { this.foreignKeys = value; }
      }

    #endregion // Properties

    #region Constructors

    /// <summary>
    /// Starts every collection empty rather than null, so the count checks in the equality methods
    /// and the scan in IsFieldInPrimaryKey work on a new table.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public TableInfo()
      {
      Fields = new Dictionary<int, FieldInfo>();
      PrimaryKeyPositions = new List<int>();
      Indexes = new Dictionary<int, IndexInfo>();
      ForeignKeys = new Dictionary<int, ForeignKey>();
      }

    #endregion // Constructors

    #region FieldInfo Type

    /// <summary>
    /// One column. Its type comes either from its own FieldDefinition or, when DomainId is set,
    /// from a domain whose name and definition are copied into the Domain* members.
    /// </summary>
    [System.Serializable]
    [DataContract]
    public sealed class FieldInfo
      {
#region Properties

      private int fieldNbr;

      [DataMember]
      public int FieldNbr
        {
        [MethodImpl(MethodImplOptions.NoInlining)] get { return this.fieldNbr; }
        [MethodImpl(MethodImplOptions.NoInlining)] set { this.fieldNbr = value; }
        }

      private string name;

      [DataMember]
      public string Name
        {
        [MethodImpl(MethodImplOptions.NoInlining)] get { return this.name; }
        [MethodImpl(MethodImplOptions.NoInlining)] set { this.name = value; }
        }

      private FieldDefinitionRecord fieldDefinition;

      [DataMember]
      public FieldDefinitionRecord FieldDefinition
        {
        [MethodImpl(MethodImplOptions.NoInlining)] get { return this.fieldDefinition; }
        [MethodImpl(MethodImplOptions.NoInlining)] set { this.fieldDefinition = value; }
        }

      /// <summary>
      /// Whether this has a value decides both DefinitionType and which branch TypeDescription
      /// takes.
      /// </summary>
      private long? domainId;

      [DataMember]
      public long? DomainId
        {
        [MethodImpl(MethodImplOptions.NoInlining)] get { return this.domainId; }
        [MethodImpl(MethodImplOptions.NoInlining)] set { this.domainId = value; }
        }

      /// <summary>
      /// Not checked by IsEqualTo. The same goes for DataType, MaxLen, DomainPackageName,
      /// DomainName and DomainFieldDefinition.
      /// </summary>
      private bool allowNulls;

      [DataMember]
      public bool AllowNulls
        {
        [MethodImpl(MethodImplOptions.NoInlining)] get { return this.allowNulls; }
        [MethodImpl(MethodImplOptions.NoInlining)] set { this.allowNulls = value; }
        }

      private bool autoNumber;

      [DataMember]
      public bool AutoNumber
        {
        [MethodImpl(MethodImplOptions.NoInlining)] get { return this.autoNumber; }
        [MethodImpl(MethodImplOptions.NoInlining)] set { this.autoNumber = value; }
        }

      private int autoStart;

      [DataMember]
      public int AutoStart
        {
        [MethodImpl(MethodImplOptions.NoInlining)] get { return this.autoStart; }
        [MethodImpl(MethodImplOptions.NoInlining)] set { this.autoStart = value; }
        }

      private string domainPackageName;

      [DataMember]
      public string DomainPackageName
        {
        [MethodImpl(MethodImplOptions.NoInlining)] get { return this.domainPackageName; }
        [MethodImpl(MethodImplOptions.NoInlining)] set { this.domainPackageName = value; }
        }

      private string domainName;

      [DataMember]
      public string DomainName
        {
        [MethodImpl(MethodImplOptions.NoInlining)] get { return this.domainName; }
        [MethodImpl(MethodImplOptions.NoInlining)] set { this.domainName = value; }
        }
      
      private FieldDefinitionRecord domainFieldDefinition;

      [DataMember]
      public FieldDefinitionRecord DomainFieldDefinition
        {
        [MethodImpl(MethodImplOptions.NoInlining)] get { return this.domainFieldDefinition; }
        [MethodImpl(MethodImplOptions.NoInlining)] set { this.domainFieldDefinition = value; }
        }

      private DBDataTypes dataType;

      [DataMember]
      public DBDataTypes DataType
        {
        [MethodImpl(MethodImplOptions.NoInlining)] get { return this.dataType; }
        [MethodImpl(MethodImplOptions.NoInlining)] set { this.dataType = value; }
        }

      private int maxLen;

      [DataMember]
      public int MaxLen
        {
        [MethodImpl(MethodImplOptions.NoInlining)] get { return this.maxLen; }
        [MethodImpl(MethodImplOptions.NoInlining)] set { this.maxLen = value; }
        }
      
      /// <summary>
      /// The field's own definition wins and the domain's is the fallback. This returns null when
      /// both are null.
      /// </summary>
      public FieldDefinitionRecord CompiledFieldDefinition
        {
        [MethodImpl(MethodImplOptions.NoInlining)] get
          {
          return this.FieldDefinition ?? DomainFieldDefinition;
          }
        }

      /// <summary>
      /// Decided only by DomainId, not by which definition is present. A field that has a DomainId
      /// and also its own FieldDefinition reports Domain, while CompiledFieldDefinition still
      /// returns its own definition.
      /// </summary>
      public FieldDefinitionType DefinitionType
        {
        [MethodImpl(MethodImplOptions.NoInlining)] get
          {
          return DomainId.HasValue ? FieldDefinitionType.Domain : FieldDefinitionType.Self;
          }
        }

#endregion // Properties

#region Constructor

      [MethodImpl(MethodImplOptions.NoInlining)]
      public FieldInfo()
        {
        }

#endregion // Constructor

#region Methods

      /// <summary>
      /// Returns false for a null other and otherwise checks the members in order, stopping at the
      /// first mismatch. Name uses string ==, which compares content and is case-sensitive.
      /// DomainId uses lifted nullable equality, so two nulls match, but null against 5 does not.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public bool IsEqualTo(FieldInfo other)
        {
        return other != null && 
          FieldNbr == other.FieldNbr &&
          Name == other.Name &&
          SameFieldDefinition(other) &&
          DomainId == other.DomainId &&
          AutoNumber == other.AutoNumber &&
          AutoStart == other.AutoStart;
        }

      /// <summary>
      /// Two null definitions count as the same, and a null here against a non-null there counts as
      /// different. When this side is non-null, the comparison goes to
      /// FieldDefinitionRecord.IsEqualTo, even if the other side is null.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private bool SameFieldDefinition(FieldInfo other)
        {
        if (this.FieldDefinition == null)
          return other.FieldDefinition == null;
        return this.FieldDefinition.IsEqualTo(other.FieldDefinition);
        }

      /// <summary>
      /// A domain field returns DomainName as stored. Any other field reads FieldDefinition, not
      /// CompiledFieldDefinition, so FieldDefinition must be non-null here or the call throws a
      /// NullReferenceException.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public string TypeDescription()
        {
        if (DomainId.HasValue) return DomainName;
        return FieldDefinition.TypeDescription();
        }

#endregion // Methods
      }

#endregion // FieldInfo Type

#region IndexInfo Type

    /// <summary>
    /// A named index over an ordered list of columns, each with its own sort direction.
    /// </summary>
    [System.Serializable]
    [DataContract]
    public sealed class IndexInfo
      {
#region Properties

      private int indexNbr;

      [DataMember]
      public int IndexNbr
        {
        [MethodImpl(MethodImplOptions.NoInlining)] get { return this.indexNbr; }
        [MethodImpl(MethodImplOptions.NoInlining)] set { this.indexNbr = value; }
        }

      private string name;

      [DataMember]
      public string Name
        {
        [MethodImpl(MethodImplOptions.NoInlining)] get { return this.name; }
        [MethodImpl(MethodImplOptions.NoInlining)] set { this.name = value; }
        }

      private bool unique;

      [DataMember]
      public bool Unique
        {
        [MethodImpl(MethodImplOptions.NoInlining)] get { return this.unique; }
        [MethodImpl(MethodImplOptions.NoInlining)] set { this.unique = value; }
        }

      /// <summary>
      /// The order is the index's column order and counts in EqualPositions.
      /// </summary>
      private List<IndexPosition> positions;

      [DataMember]
      public List<IndexPosition> Positions
        {
        [MethodImpl(MethodImplOptions.NoInlining)] get { return this.positions; }
        [MethodImpl(MethodImplOptions.NoInlining)] private set { this.positions = value; }
        }
#endregion // Properties

#region Constructor
      [MethodImpl(MethodImplOptions.NoInlining)]
      public IndexInfo()
        {
        this.Positions = new List<IndexPosition>();
        }
#endregion // Constructor

#region Methods

      /// <summary>
      /// other must not be null: unlike FieldInfo.IsEqualTo there is no null check, and the first
      /// access to other.IndexNbr would throw.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public bool IsEqualTo(IndexInfo other)
        {
        return
          this.IndexNbr == other.IndexNbr &&
          this.Name == other.Name &&
          this.Unique == other.Unique &&
          EqualPositions(other);
        }

      /// <summary>
      /// Compares the lists element by element, so order matters. [(1,asc),(2,asc)] and
      /// [(2,asc),(1,asc)] have equal counts but fail at index 0 because the field numbers differ.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private bool EqualPositions(IndexInfo other)
        {
        if (this.Positions.Count != other.Positions.Count)
          return false;
        for (int i = 0; i < this.Positions.Count; i ++)
          {
          IndexPosition pos = this.Positions[i];
          IndexPosition otherPos = other.Positions[i];
          if (!pos.IsEqualTo(otherPos))
            return false;
          }
        return true;
        }
#endregion // Methods
      }
#endregion // IndexInfo Type

#region IndexPosition Type

    /// <summary>
    /// One entry in an index: the field number of a column plus whether it is sorted descending.
    /// </summary>
    [System.Serializable]
    [DataContract]
    public sealed class IndexPosition
      {
#region Attributes

      private int fieldNbr;

      [DataMember]
      public int FieldNbr
        {
        [MethodImpl(MethodImplOptions.NoInlining)] get { return this.fieldNbr; }
        [MethodImpl(MethodImplOptions.NoInlining)] set { this.fieldNbr = value; }
        }

      private bool descending;

      [DataMember]
      public bool Descending
        {
        [MethodImpl(MethodImplOptions.NoInlining)] get { return this.descending; }
        [MethodImpl(MethodImplOptions.NoInlining)] set { this.descending = value; }
        }
#endregion // Attributes
#region Constructor
      [MethodImpl(MethodImplOptions.NoInlining)]
      public IndexPosition(int fieldNbr, bool descending)
        {
        FieldNbr = fieldNbr;
        Descending = descending;
        }
#endregion // Constructor
#region Instance methods
      /// <summary>
      /// Both parts must match. The same field in the opposite direction counts as a different
      /// position.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      internal bool IsEqualTo(IndexPosition other)
        {
        return FieldNbr == other.FieldNbr && Descending == other.Descending;
        }
#endregion // Instance methods
      }
#endregion // IndexPosition Type

#region ForeignKey Type

    /// <summary>
    /// A reference from an ordered list of this table's field numbers to the table identified by
    /// TableToId.
    /// </summary>
    [System.Serializable]
    [DataContract]
    public sealed class ForeignKey
      {
#region Attributes

      private int fkNbr;

      [DataMember]
      public int FKNbr
        {
        [MethodImpl(MethodImplOptions.NoInlining)] get { return this.fkNbr; }
        [MethodImpl(MethodImplOptions.NoInlining)] set { this.fkNbr = value; }
        }

      private string name;

      [DataMember]
      public string Name
        {
        [MethodImpl(MethodImplOptions.NoInlining)] get { return this.name; }
        [MethodImpl(MethodImplOptions.NoInlining)] set { this.name = value; }
        }

      private long tableToId;

      [DataMember]
      public long TableToId
        {
        [MethodImpl(MethodImplOptions.NoInlining)] get { return this.tableToId; }
        [MethodImpl(MethodImplOptions.NoInlining)] set { this.tableToId = value; }
        }

      /// <summary>
      /// An ordered list of field numbers in this table. EqualFields compares it by position, so
      /// order counts.
      /// </summary>
      private List<int> fields;

      [DataMember]
      public List<int> Fields
        {
        [MethodImpl(MethodImplOptions.NoInlining)] get { return this.fields; }
        [MethodImpl(MethodImplOptions.NoInlining)] private set { this.fields = value; }
        }

      private string tableToPackageName;

      [DataMember]
      public string TableToPackageName
        {
        [MethodImpl(MethodImplOptions.NoInlining)] get { return this.tableToPackageName; }
        [MethodImpl(MethodImplOptions.NoInlining)] set { this.tableToPackageName = value; }
        }

      private string tableToName;

      [DataMember]
      public string TableToName
        {
        [MethodImpl(MethodImplOptions.NoInlining)] get { return this.tableToName; }
        [MethodImpl(MethodImplOptions.NoInlining)] set { this.tableToName = value; }
        }
#endregion // Attributes
#region Constructor
      [MethodImpl(MethodImplOptions.NoInlining)]
      public ForeignKey()
        {
        this.Fields = new List<int>();
        }
#endregion // Constructor
#region Instance methods
      /// <summary>
      /// The target table is compared by TableToId only; TableToPackageName and TableToName are not
      /// checked. other must not be null.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      internal bool IsEqualTo(ForeignKey other)
        {
        return this.FKNbr == other.FKNbr &&
          this.Name == other.Name &&
          this.TableToId == other.TableToId &&
          EqualFields(other);
        }

      /// <summary>
      /// Same pattern as EqualPositions: a count check first, then a walk by index. [3,4] against
      /// [4,3] returns false at i = 0.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private bool EqualFields(ForeignKey other)
        {
        if (this.Fields.Count != other.Fields.Count)
          return false;
        for (int i = 0; i < this.Fields.Count; i ++)
          {
          int pos = this.Fields[i];
          int otherPos = other.Fields[i];
          if (pos != otherPos)
            return false;
          }
        return true;
        }
#endregion // Instance methods
      }
#endregion // ForeignKey Type

    /// <summary>
    /// The four checks short-circuit left to right, so a fields mismatch skips the key, index and
    /// foreign-key work. LastFieldNumber is not compared.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsEqualTo(TableInfo other)
      {
      if (other == null)
        return false;
      return FieldsEqual(other) && PrimaryKeyEqual(other) && IndexesEqual(other) && ForeignKeysEqual(other);
      }

    /// <summary>
    /// Checking counts first lets a one-way lookup stand for a two-way match when keys equal
    /// FieldNbr. For example, this {1:A,2:B} against other {1:A,3:C}: the counts are 2 and 2, A
    /// matches, and B's FieldNbr 2 is not found, so the result is false.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool FieldsEqual(TableInfo other)
      {
      if (this.Fields.Count != other.Fields.Count)
        return false;
      foreach (FieldInfo inf in this.Fields.Values)
        {
        if (!other.Fields.TryGetValue(inf.FieldNbr, out FieldInfo otherInf))
          return false;
        if (!inf.IsEqualTo(otherInf))
          return false;
        }
      return true;
      }

    /// <summary>
    /// Unlike fields, the key is compared position by position, so the same field numbers in
    /// another order give false.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool PrimaryKeyEqual(TableInfo other)
      {
      if (this.PrimaryKeyPositions.Count != other.PrimaryKeyPositions.Count)
        return false;
      for (int i = 0; i < this.PrimaryKeyPositions.Count; i ++)
        {
        int pos = this.PrimaryKeyPositions[i];
        int otherPos = other.PrimaryKeyPositions[i];
        if (pos != otherPos)
          return false;
        }
      return true;
      }

    /// <summary>
    /// Works like FieldsEqual, using IndexNbr as the lookup key and IndexInfo.IsEqualTo for each
    /// pair found.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool IndexesEqual(TableInfo other)
      {
      if (this.Indexes.Count != other.Indexes.Count)
        return false;
      foreach (IndexInfo inf in this.Indexes.Values)
        {
        if (!other.Indexes.TryGetValue(inf.IndexNbr, out IndexInfo otherInf))
          return false;
        if (!inf.IsEqualTo(otherInf))
          return false;
        }
      return true;
      }

    /// <summary>
    /// Works like FieldsEqual, using FKNbr as the lookup key and ForeignKey.IsEqualTo for each pair
    /// found.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool ForeignKeysEqual(TableInfo other)
      {
      if (this.ForeignKeys.Count != other.ForeignKeys.Count)
        return false;
      foreach (ForeignKey fk in this.ForeignKeys.Values)
        {
        if (!other.ForeignKeys.TryGetValue(fk.FKNbr, out ForeignKey otherFK))
          return false;
        if (!fk.IsEqualTo(otherFK))
          return false;
        }
      return true;
      }

    /// <summary>
    /// The values start at 1, so default(FieldDefinitionType), which is 0, is neither Self nor
    /// Domain. FieldInfo.DefinitionType only ever returns 1 or 2.
    /// </summary>
    public enum FieldDefinitionType
      {
      Self = 1,
      Domain = 2
      }

    /// <summary>
    /// A linear scan that returns at the first match. An empty primary key gives false, and a
    /// repeated field number still gives true.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsFieldInPrimaryKey(int fieldNbr)
      {
      foreach (int pkFieldNbr in this.PrimaryKeyPositions)
        {
        if (pkFieldNbr == fieldNbr)
          return true;
        }
      return false;
      }
    }
  }
