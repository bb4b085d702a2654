using System;
using System.Linq;
using GarlaNia.DataSources.Attributes;
using System.ComponentModel.DataAnnotations;


namespace GarlaNia.DataSources.Descriptors {

  /// <summary>
  /// Extends BaseEntityDescriptor to provide more DAO-style metadata. This is extended by SQLEntityDescriptor
  /// </summary>
  public abstract class BaseDAOStyleEntityDescriptor : BaseEntityDescriptor {


    /// <summary>
    /// The constructor.
    /// </summary>
    /// <param name="pEntityType">The entity type that this reflects. Required.</param>
    public BaseDAOStyleEntityDescriptor(Type pEntityType) : base(pEntityType) {
      // EntityDAOType and MetadataClassType must be set before the table name lookup, which reads
      // both. MetadataClassType also has to be in place before any GetCustomAttribute call, so
      // metadata class attributes are seen.
      object[] vAttribs = Attribute.GetCustomAttributes(pEntityType, typeof(EntityDAOTypeAttribute), true);
      if (vAttribs.Length > 0) {
        EntityDAOType = ((EntityDAOTypeAttribute)vAttribs[0]).EntityDAOType;
      }
      vAttribs = Attribute.GetCustomAttributes(pEntityType, typeof(MetadataTypeAttribute), true);
      if (vAttribs.Length > 0) {
        MetadataClassType = ((MetadataTypeAttribute)vAttribs[0]).MetadataClassType;
      }
      TableName = Misc.GetTableNameFromAttribute(pEntityType, MetadataClassType, EntityDAOType);
      // A missing table name fails at construction. The message names the DAO type when one is
      // declared, otherwise the entity type.
      if (string.IsNullOrEmpty(TableName)) {
        throw new ArgumentException("Assign the TableNameAttribute to the class [" + (EntityDAOType != null ? EntityDAOType : pEntityType).FullName + "]. Its value should match the actual table name.");
      }

      //Check for a display column. It is optional.
      vAttribs = Attribute.GetCustomAttributes(pEntityType, typeof(System.ComponentModel.DataAnnotations.DisplayColumnAttribute), true);
      if (vAttribs.Length > 0) {
        System.ComponentModel.DataAnnotations.DisplayColumnAttribute vAttrib = (System.ComponentModel.DataAnnotations.DisplayColumnAttribute)vAttribs[0];
        DisplayPropertyName = vAttrib.DisplayColumn;
        // The sort is set only when SortColumn is given. Example: SortColumn "Created" with
        // SortDescending gives "Created DESC"; without a SortColumn, DefaultSortExpression stays
        // null.
        if (!string.IsNullOrEmpty(vAttrib.SortColumn)) {
          DefaultSortExpression = vAttrib.SortColumn;
          if (vAttrib.SortDescending) {
            DefaultSortExpression += " DESC";
          }
        }
      }
    }


    /// <summary>
    /// The type that defines the EntityDAO class that is associated with Entity.
    /// </summary>
    public Type EntityDAOType { get; private set; }

    /// <summary>
    /// Defines the default sorting for ths class.
    /// </summary>
    /// <remarks>
    /// This supports DynamicData so that a DynamicData Shell page can automatically sort EntityDAODataSource objects
    /// without requiring developers to configuration sorting.
    /// </remarks>
    public string DefaultSortExpression { get; private set; }

    /// <summary>
    /// Defines the property (or column) to display in this entity in drop down lists.
    /// </summary>
    /// <remarks>
    /// This supports DynamicData so that a DynamicData Shell page can automatically display foreign key listings from other SQL tables
    /// without requiring developers to specify the text and value properties in entity data sources.
    /// All foreign key classes must define their entity descriptor's DisplayPropertyName to be enable that. This is configured
    /// with the System.ComponentModel.DataAnnotations.DisplayColumnAttribute attribute.
    /// 
    /// If it is not part of the DisplayPropertyName, you can specify it in DynamicTableAttribute's OnDropDownValueFields for the
    /// the related DAO.
    /// </remarks>
    public string DisplayPropertyName { get; private set; }


  }
}
