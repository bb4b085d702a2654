using System;
using System.ComponentModel.DataAnnotations;
using System.Web.DynamicData.ModelProviders;
using System.Reflection;
using GarlaNia.DataSources.Attributes;
using GarlaNia.DataSources.Descriptors;
using System.ComponentModel;

namespace GarlaNia.DataSources.DynamicData.Providers {
  /// <summary>
  /// A Dynamic Data column descriptor for a column in an EntityDAO. Serves the same purpose as the 
  /// RuntimeColumnProvider and RowColumnProvider set does for LINQ To SQL
  /// </summary>
  public class POCOEntityColumnProvider : ColumnProvider {

    AssociationProvider fAssociationProvider;
    PropertyInfo fEntityTypeProperty;
    ColumnDescriptor fColumnDescriptor;

    /// <summary>
    /// The constructor.
    /// </summary>
    /// <param name="pTableProvider">The table that copntains this column.</param>
    /// <param name="pPropertyDescriptor">The column's property descriptor. It must have a type assigned to it. </param>
    /// <remarks>
    /// When the table provides no metadata or will not provide the value, these implementations are used:
    /// DataType is determined by PropertyDescriptor.PropertyType.
    /// IsCustomProperty is true when the table uses ColumnDbInfoAttribute.
    /// IsGenerated is false.
    /// IsPrimaryKey is true if the column is tagged with System.ComponentModel.DataAnnotations.KeyAttribute.
    /// Nullable is true if the PropertyType is nullable.
    /// IsReadOnly is PropertyDescriptor.IsReadOnly. 
    /// </remarks>
    public POCOEntityColumnProvider(EntityDAOTableProvider pTableProvider, PropertyDescriptor pPropertyDescriptor)
      : base(pTableProvider) {
      // Checked before ColumnType is assigned, because nullability below is derived from it.
      if (pPropertyDescriptor.PropertyType == null) {
        throw new ArgumentNullException("Column must have a type");
      }
      Name = pPropertyDescriptor.Name;
      ColumnType = pPropertyDescriptor.PropertyType;
      // Sources are tried in order: the entity descriptor's column, then an association attribute,
      // then the bare property with its own attributes. A descriptor column wins over everything
      // else.
      ColumnDescriptor? vColDescriptorMaybe = pTableProvider.EntityDescriptor.FindByPropertyName(Name);
      if (vColDescriptorMaybe.HasValue) {
        fColumnDescriptor = vColDescriptorMaybe.Value;
        fEntityTypeProperty = fColumnDescriptor.PropertyInfo;
        IsGenerated = fColumnDescriptor.IsDbGenerated;
        IsPrimaryKey = fColumnDescriptor.IsPrimaryKey;
        Nullable = fColumnDescriptor.IsNullable;
        MaxLength = fColumnDescriptor.MaxLength;
        IsSortable = fColumnDescriptor.IsSortable;
        IsReadOnly = fColumnDescriptor.IsReadOnly;
        IsCustomProperty = fColumnDescriptor.IsCustomProperty;
      } else {
        //Check for an Association to another model.
        AssociationDbInfoAttribute vAssocAttrib = pTableProvider.EntityDescriptor.GetCustomAttribute<AssociationDbInfoAttribute>(Name);
        if (vAssocAttrib != null) {
          // Associations are never sortable and never primary keys. Their read-only state comes
          // from the property descriptor.
          fAssociationProvider = new POCOEntityAssociationProvider(vAssocAttrib, this);
          IsReadOnly = pPropertyDescriptor.IsReadOnly;
          IsSortable = false;
          IsPrimaryKey = false;
        } else {
          // Determine primary keys
          IsPrimaryKey = pTableProvider.EntityDescriptor.GetCustomAttribute<KeyAttribute>(Name) != null;

          //Determine nullability
          Nullable = (System.Nullable.GetUnderlyingType(ColumnType) != null) || (!ColumnType.IsValueType);

          IsSortable = false;
          // On a table described by ColumnDbInfoAttribute, a property with no column descriptor
          // counts as custom.
          if (pTableProvider.TableUsesColumnDbInfoAttribute) {
            IsCustomProperty = true;
          }
          IsReadOnly = pPropertyDescriptor.IsReadOnly;
        }
        // Lookup by name over public instance properties. GetProperty yields null when no such
        // property exists.
        fEntityTypeProperty = pTableProvider.EntityType.GetProperty(Name, BindingFlags.Public | BindingFlags.Instance);
      }
    }

    /// <summary>
    /// Returns the AssociationProvider for this column. If it is not for an association, it returns null.
    /// </summary>
    /// <returns>The <see cref="T:System.Web.DynamicData.ModelProviders.AssociationProvider"/> instance that represents the foreign-key relationship 
    /// that this column belongs to, or null otherwise.</returns>
    public override AssociationProvider Association {
      get {
        return fAssociationProvider;
      }
    }

    /// <summary>
    /// The PropertyInfo object that is the actual property in the entity.
    /// </summary>
    /// <returns>The field information for this column.</returns>
    public override PropertyInfo EntityTypeProperty {
      get {
        return fEntityTypeProperty;
      }
    }

    /// <summary>
    /// The Column Descriptor for this Property in the entity.
    /// </summary>
    /// <value>The column descriptor instance for this column.</value>
    public ColumnDescriptor ColumnDescriptor {
      // ColumnDescriptor is a struct. For association and plain-property columns this returns its
      // default value, not a descriptor from the entity.
      get {
        return fColumnDescriptor;
      }
    }


    /// <summary>
    /// True when the column cannot be written to. Mono's runtime ColumnProvider lacks it.
    /// </summary>
    public new bool IsReadOnly { get; protected set; }

    protected internal bool ShouldRemove {
      get;
      set;
    }

    internal void MarkAsForeignKeyComponent() {
      IsForeignKeyComponent = true;
    }
  }
}
