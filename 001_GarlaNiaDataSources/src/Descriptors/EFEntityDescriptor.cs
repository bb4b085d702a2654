/*
 * Builds the column list for an entity backed by an Entity Framework model. It matches each
 * property of the conceptual entity against the CLR class's public properties and reads type, key,
 * nullability and length from the metadata. Initialize also looks up the storage-model entity, so
 * that IsDbGenerated can read its StoreGeneratedPattern facet. ColumnDbInfo attributes then adjust
 * each column before its ColumnDescriptor is added to Columns. Initialize reads EFEntityType and
 * DataContext, which the constructor stores.
 */
using System;
using System.Reflection;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.Web.DynamicData;

using System.Data.Metadata.Edm;
using System.Data.EntityClient;
using System.Data.Objects;
using System.Data;
using System.Data.SqlClient;
using System.Web.UI.WebControls;
using System.ComponentModel;

namespace GarlaNia.DataSources.Descriptors
  {
  public class EFEntityDescriptor : BaseDAOStyleEntityDescriptor
    {

    public EFEntityDescriptor (Type pEntityType, EntityType pEFEntityType, ObjectContext pDataContext) : base (pEntityType)
      {
      EFEntityType = pEFEntityType;
      DataContext = pDataContext;
      }

    public EntityType EFEntityType { get; private set; }
    public ObjectContext DataContext { get; private set; }

    public override void Initialize (Type pEntityType)
      {
      // The cast requires the context's connection to be an EntityConnection; its workspace
      // carries both the conceptual and the storage metadata.
      MetadataWorkspace lWS = ((EntityConnection)DataContext.Connection).GetMetadataWorkspace ();
      EdmType eType = null;
      try
        {
        // The storage namespace is the context type's namespace plus ".Store"; for example, a
        // context in namespace Shop is searched in "Shop.Store".
        eType = lWS.GetType (TableName, DataContext.GetType ().Namespace + ".Store", DataSpace.SSpace);
        }
      catch (ArgumentException)
        {
        // A failed lookup is replaced by an ArgumentException that names the entity class and the
        // table name it asked for.
        throw new ArgumentException ("The TableNameAttribute associated with the Entity class [" + pEntityType + "] specifies \"" + TableName + "\". This value does not match any tables stored in the Entity Framework's metadata.");
        }

      // This is null when the storage type is not an EntityType, and IsDbGenerated then returns
      // false for every column.
      EntityType lStorageEntityType = eType as EntityType;
      PropertyInfo[] lProperties = pEntityType.GetProperties (BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy | BindingFlags.GetProperty | BindingFlags.SetProperty);
      foreach (EdmProperty vEdmProperty in EFEntityType.Properties)
        {
        // The match uses string.Equals, so it is ordinal and case-sensitive.
        PropertyInfo lNativeProp = lProperties.FirstOrDefault (p => p.Name.Equals (vEdmProperty.Name));
        // if there isn't a property on the class, then it is not visible as its not an actual database column.
        if (lNativeProp == null)
          continue;

        // we only support database values that have a PrimitiveType. Skip anything else.
        var eProperty = vEdmProperty.TypeUsage.EdmType as PrimitiveType;
        if (eProperty == null)
          continue;

        // already verified that the Entity contains a property of this name at run time.
        var lBrowsable = GetCustomAttribute<BrowsableAttribute> (lNativeProp.Name);
        if (lBrowsable != null && !lBrowsable.Browsable)
          {
          continue;
          }

        bool lIsDbGenerated = IsDbGenerated (vEdmProperty.Name, lStorageEntityType);
        // Key membership comes from the conceptual entity, not from the storage one.
        bool lIsPrimaryKey = EFEntityType.KeyMembers.Contains (vEdmProperty);
        bool lIsNullable = vEdmProperty.Nullable;
        bool lIsReadOnly = false;
        bool lIsDbCalculated = false;
        bool lIsSortable = false;
        Type lClrType = eProperty.ClrEquivalentType;
        TypeCode lTypeCode = Type.GetTypeCode (lClrType);
        DbType lDbType = Parameter.ConvertTypeCodeToDbType (lTypeCode);
        int lMaxLength = 0;
        // An unbounded MaxLength facet becomes int.MaxValue, and a missing or non-int facet leaves
        // 0.
        foreach (var vFacet in vEdmProperty.TypeUsage.Facets)
          {
          switch (vFacet.Name)
            {
            case "MaxLength":
              if (vFacet.IsUnbounded)
                {
                lMaxLength = int.MaxValue;
                }
              else if (vFacet.Value != null && vFacet.Value is int)
                {
                lMaxLength = (int)vFacet.Value;
                }
              break;
            }
          }

        // The ColumnDbInfo attribute lets the programmer override the values.
        Attributes.ColumnDbInfoAttribute lClassDbInfo = GetCustomAttribute<Attributes.ColumnDbInfoAttribute> (lNativeProp.Name);
        // Overrides can only switch values on. A false IsNullable or IsPrimaryKey never clears
        // what the metadata set, and a MaxLength of 0 keeps the metadata length.
        if (lClassDbInfo != null)
          {
          if (lClassDbInfo.IsDbGenerated)
            lIsDbGenerated = true;
          if (lClassDbInfo.IsPrimaryKey)
            lIsPrimaryKey = true;
          if (lClassDbInfo.HasDbType)
            lDbType = lClassDbInfo.DbType;
          if (lClassDbInfo.MaxLength > 0)
            lMaxLength = lClassDbInfo.MaxLength;
          if (lClassDbInfo.IsNullable)
            lIsNullable = true;
          if (lClassDbInfo.IsSortable.HasValue)
            {
            if (lClassDbInfo.IsSortable.Value)
              lIsSortable = true;
            }
          }

        // Determine if we support sorting for this column
        if (!lIsSortable)
          {
          // This runs whenever no override set sortable to true, including an explicit false, so
          // Misc.GetIsSortable can still make the column sortable.
          lIsSortable = Misc.GetIsSortable (lDbType, lMaxLength);
          }

        ColumnDescriptor lColumn = new ColumnDescriptor (
                vEdmProperty.Name,
                lIsDbGenerated,
                lIsPrimaryKey,
                lDbType,
                lMaxLength,
                lIsNullable,
                lIsSortable,
                lIsReadOnly,
                lIsDbCalculated,
                lNativeProp,
                this);
        Columns.Add (lColumn);
        }
      }

    private bool IsDbGenerated (string pPropertyName, EntityType pStorageEntityType)
      {
      if (pStorageEntityType != null)
        {

        // I am not going to check for a ColumnAttribute, as the code Microsoft wrote to map ColumnAttribute was wacky. Also, if
        // I find one, I do not know what I could do useful with it.
        EdmProperty lEntityProperty;
        // This lookup ignores case because of the true argument, unlike the case-sensitive match
        // against CLR properties in Initialize.
        if (pStorageEntityType.Properties.TryGetValue (pPropertyName, true, out lEntityProperty))
          {
          var lm = lEntityProperty.TypeUsage.Facets.Where (f => f.Name == "StoreGeneratedPattern").FirstOrDefault ();
          // Only the "Identity" pattern counts, so a column whose pattern is "Computed" is not
          // reported as generated.
          if (lm != null && lm.Value.ToString () == "Identity")
            {
            return true;
            }
          }
        }
      return false;
      }


    }
  }
