/*
 * Fills Columns for an entity type by reflecting over its public instance properties and making a
 * ColumnDescriptor for each one that carries a recognized column attribute. Attribute lookups go
 * through GetCustomAttribute, which also checks the metadata class the base constructor found, so
 * Initialize must run after construction.
 */
using System;
using System.Data.Linq.Mapping;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.ComponentModel;
using GarlaNia.DataSources.Attributes;

namespace GarlaNia.DataSources.Descriptors {
  /// <summary>
  /// An entity descriptor that connects to a SQL Server database.
  /// </summary>
  public class SQLEntityDescriptor : BaseDAOStyleEntityDescriptor {

    /// <summary>
    /// Columns stays empty here; it is filled only when Initialize is called.
    /// </summary>
    public SQLEntityDescriptor(Type pEntityType) : base(pEntityType) {

    }

    /// <summary>
    /// Called internally to decode the entity descriptor into schema and attributes.
    /// </summary>
    /// <param name="pEntityType">The entity type.</param>
    public override void Initialize(Type pEntityType) {
      PropertyInfo[] vProps = pEntityType.GetProperties(BindingFlags.FlattenHierarchy | BindingFlags.Instance | BindingFlags.Public);
      foreach (PropertyInfo vPropInfo in vProps) {
        BrowsableAttribute vBrowsable = GetCustomAttribute<BrowsableAttribute>(vPropInfo.Name);
        // A property is skipped only when it is marked Browsable(false); having no
        // BrowsableAttribute keeps it.
        if (vBrowsable == null || vBrowsable.Browsable) {
          // ColumnDbInfoAttribute takes precedence over ColumnAttribute, which takes precedence
          // over CalculatedColumnDbInfoAttribute, so each property yields at most one descriptor.
          ColumnDbInfoAttribute vInfoAttrib = GetCustomAttribute<ColumnDbInfoAttribute>(vPropInfo.Name);
          if (vInfoAttrib != null) {
            ColumnDescriptor vDesc = new ColumnDescriptor(vInfoAttrib, vPropInfo, this);
            this.Columns.Add(vDesc);
          } else {
            ColumnAttribute vColumnAttrib = GetCustomAttribute<ColumnAttribute>(vPropInfo.Name);
            if (vColumnAttrib != null) {
              ColumnDescriptor vDesc = new ColumnDescriptor(vColumnAttrib, vPropInfo, this);
              this.Columns.Add(vDesc);
            } else {
              // Build calculated columns
              CalculatedColumnDbInfoAttribute vCalculatedColumn = GetCustomAttribute<CalculatedColumnDbInfoAttribute>(vPropInfo.Name);
              // A property with none of the three attributes gets no column.
              if (vCalculatedColumn != null) {
                ColumnDescriptor vDesc = new ColumnDescriptor(vCalculatedColumn, vPropInfo, this);
                this.Columns.Add(vDesc);
              }
            }
          }

        }
      }
    }

  }
}
