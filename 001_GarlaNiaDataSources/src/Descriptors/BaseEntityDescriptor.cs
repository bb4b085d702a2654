using System;
using System.Collections.Generic;
using GarlaNia.DataSources.Attributes;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Data.Linq.Mapping;

namespace GarlaNia.DataSources.Descriptors {
  /// <summary>
  /// Abstract class for an EntityDescriptor. An Entity Descriptor is a class that defines the columns and metadata of an
  /// SQL Database's table where the data gets its schema.
  /// </summary>
  public abstract class BaseEntityDescriptor {

    /// <summary>
    /// Filled on the first AllPrimaryKeys call and reused afterwards.
    /// </summary>
    private ColumnDescriptors fAllPrimaryKeys;
    public ColumnDescriptors Columns = new ColumnDescriptors();

    /// <summary>
    /// The constructor.
    /// </summary>
    /// <param name="pEntityType">The entity type that this reflects. Required.</param>
    public BaseEntityDescriptor(Type pEntityType) {
      EntityType = pEntityType;
    }

    /// <summary>
    /// The type that defines the entity that this reflects.
    /// </summary>
    public Type EntityType { get; protected set; }

    /// <summary>
    /// The type that defines a metadata class for the entity. This is optional.
    /// </summary>
    public Type MetadataClassType { get; protected set; }

    /// <summary>
    /// This is the table name that the EntityDAO connects to. This is required and expected to be accurate so on Insert, Update, Delete operations
    /// you don't need to set the table name again.
    /// </summary>
    public string TableName { get; protected set; }

    /// <summary>
    /// True when no table (entity set) stands behind the entity, as with POCO classes. Entity
    /// caches do not cache such entities.
    /// </summary>
    public bool DoesNotHaveSets {
      get { return string.IsNullOrEmpty(TableName); }
    }

    /// <summary>
    /// The abstract method that gets called to load in the properties and TableName, and if EntityDAO ise used, the DisplayTextPropertyName and
    /// DefaultSortExpression.
    /// </summary>
    /// <param name="pEntityType">The entity type.</param>
    public abstract void Initialize(Type pEntityType);

    /// <summary>
    /// Search the Columns collection for the property matching the pPropertyName.
    /// </summary>
    /// <param name="pPropertyName">The Property to find.</param>
    /// <returns>The column descriptor within a nullable object or null if not found.</returns>
    public ColumnDescriptor? FindByPropertyName(string pPropertyName) {
      return Columns.FindByPropertyName(pPropertyName);
    }

    /// <summary>
    /// Search the Columns collection for the column matching the pColumnName.
    /// </summary>
    /// <param name="pColumnName">The database column name to find. ColumnName if specified, otherwise the PropertyName.</param>
    /// <returns>The column descriptor within a nullable object or null if not found.</returns>
    public ColumnDescriptor? FindByColumnName(string pColumnName) {
      return Columns.FindByColumnName(pColumnName);
    }

    /// <summary>
    /// Returns the first primary key in Columns.
    /// </summary>
    /// <returns>The column descriptor within a nullable object. Null when there are no values.</returns>
    public ColumnDescriptor? FirstPrimaryKey() {
      return Columns.FirstPrimaryKey();
    }


    /// <summary>
    /// Scans the Columns collection for all primary keys.
    /// </summary>
    /// <returns>
    /// A ColumnDescriptors object with all primary keys. Can be empty, without error.
    /// </returns>
    public ColumnDescriptors AllPrimaryKeys() {
      // Call this only after Initialize has filled Columns. The list is built once, so columns
      // added later are not reflected.
      if (fAllPrimaryKeys == null) {
        ColumnDescriptors vList = new ColumnDescriptors();
        foreach (ColumnDescriptor vCol in Columns) {
          if (vCol.IsPrimaryKey) {
            vList.Add(vCol);
          }
        }
        fAllPrimaryKeys = vList;
      }
      return fAllPrimaryKeys;
    }


    /// <summary>
    /// A list of all the columns with a data annotation attribute that marks it as a calculated columned.
    /// </summary>
    /// <remarks>
    /// This abstraction allows us to integrate with multiple SQL DAO-style frameworks besides just LINQ to Entities. It also calculates the
    /// properties as part of the list items.
    /// </remarks>
    /// <returns>The list of EntityColumnDescriptors that are tagged with the CalculatedColumnDbInfoAttribute attribute.</returns>
    public List<ColumnDescriptor> CalculatedColumns() {
      // Returns a new list on every call.
      return Columns.FindAll(pP => pP.CalculatedColumnDbInfoAttribute != null);
    }

    
    /// <summary>
    /// Fetches the CustomAttribute that matches the passed type for the indicated property.
    /// </summary>
    /// <remarks>
    /// This method is used to get information about a property's attribute such as the CalculatedColumnAttribute or
    /// ColumnTypeAttribute, which don't use the EntityColumnDescriptor.
    /// It also supports a MetadataClass.
    /// </remarks>
    /// <typeparam name="T">The attribute type.</typeparam>
    /// <param name="pPropertyName">The property name to look for.</param>
    /// <returns>The specified attribute or null if it can't be found.</returns>
    public T GetCustomAttribute<T>(String pPropertyName) {
      return BaseEntityDescriptor.GetCustomAttribute<T>(this, pPropertyName);
    }

    /// <summary>
    /// Static version of the GetCustomAttribute member function.
    /// </summary>
    /// <typeparam name="T">The attribute type.</typeparam>
    /// <param name="pPropertyName">The property name to look for.</param>
    /// <param name="pEntityDescriptor">The entity descriptor that holds the information. Required.</param>
    /// <returns>The specified attribute or null if it can't be found.</returns>
    public static T GetCustomAttribute<T>(BaseEntityDescriptor pEntityDescriptor, String pPropertyName) {
      // pPropertyName must name a public instance property of EntityType. With none, info is null
      // and GetCustomAttributes throws. An attribute on the entity itself wins over one on the
      // metadata class, and inherited attributes count.
      PropertyInfo info = pEntityDescriptor.EntityType.GetProperty(pPropertyName, BindingFlags.Public | BindingFlags.Instance);
      Object[] attributes = Attribute.GetCustomAttributes(info, typeof(T), true);
      if (attributes.Length > 0) {
        // When several match, only the first is returned.
        return (T)attributes[0];
      }

      // Check whether the metadata class has the attribute.
      if (pEntityDescriptor.MetadataClassType != null) {

        // A metadata class lacking the property is simply skipped.
        PropertyInfo metadataClassProperty = pEntityDescriptor.MetadataClassType.GetProperty(pPropertyName, BindingFlags.Public | BindingFlags.Instance);
        if (metadataClassProperty != null) {
          attributes = Attribute.GetCustomAttributes(metadataClassProperty, typeof(T), true);
          if (attributes.Length > 0) {
            return (T)attributes[0];
          }
        }
      }
      // For attribute types, default(T) is null.
      return default(T);
    }

  }
}
