using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Web.DynamicData.ModelProviders;
using System.Linq.Expressions;
using System.Web.UI;

using GarlaNia.DataSources.Descriptors;

namespace GarlaNia.DataSources.DynamicData.Providers
  {
  /// <summary>
  /// An Association identifies a relationship between columns from different tables.
  /// </summary>
  /// <remarks>
  /// This class implements the abstract class AssociationProvider. 
  /// An Association connects a Table to another Table, and connects 
  /// a Column from one Table to a Column from the other Table.
  /// FromColumn or ToColumn can be null: That indicates that
  /// one-to-many or many-to-one is not supported. The same is true for the
  /// Table properties as well.
  /// </remarks>
  public class POCOEntityAssociationProvider : AssociationProvider
    {

    public POCOEntityAssociationProvider(GarlaNia.DataSources.Attributes.AssociationDbInfoAttribute pAttribute, POCOEntityColumnProvider pColumnProvider) : this(pAttribute.Name, pAttribute.ThisKey, pAttribute.OtherKey, pColumnProvider) { }
    public POCOEntityAssociationProvider (string pName, string pThisPropertyNamesWithKey, string pOtherPropertyNamesWithKey, POCOEntityColumnProvider pColumnProvider ) : base()
      {
      Name = pName;
      FromColumn = pColumnProvider;
      // A key list such as "Id,Code" becomes { "Id", "Code" }. An empty string gives an empty
      // array: no key on that side.
      ThisPropertyNamesWithKey = pThisPropertyNamesWithKey.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
      OtherPropertyNamesWithKey = pOtherPropertyNamesWithKey.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
      }

    /// <summary>
    /// Optional. Lets you attach a name that documents this attribute and lets you search for its POCOEntityAssociationProvider by name.
    /// </summary>
    [Description("Optional. Lets you attach a name that documents this attribute and lets you search for its POCOEntityAssociationProvider by name.")]
    public string Name { get; set; }

    /// <summary>
    /// Contains the associated Entity class.
    /// </summary>
    /// <remarks>
    /// We need it to determine relationships at run time.
    /// </remarks>
    public Type OtherEntity { get; private set; }

    /// <summary>
    /// Contains a list of properties to use from the Entity with this property and its associated Column.
    /// </summary>
    public string[] ThisPropertyNamesWithKey { get; private set; }

    /// <summary>
    /// Contabs a list of properties to use from the Other Entity with the property and its associated 
    /// Column.
    /// </summary>
    public string[] OtherPropertyNamesWithKey { get; private set; }

    /// <summary>
    /// Separated out so subclasses can call it.
    /// </summary>
    public virtual void Initialize ()
      {
      // A collection column on this side means one-to-many, and a collection column on the other
      // side means many-to-one. Both together is rejected below.
      bool lIsOneToMany = false;
      bool lIsManyToOne = false;
      
      Type lColumnType = FromColumn.ColumnType;
      // The first generic argument of the collection, such as Order in IEnumerable<Order>, is the
      // associated entity.
      if (lColumnType.IsForGenericTypes (typeof (IEnumerable<>)))
        {
        var lGenericTypes = lColumnType.GetGenericArguments ();
        OtherEntity = lGenericTypes[0];
        lIsOneToMany = true;
        }
      else if (lColumnType.IsClass && lColumnType != typeof (string))
        {
        OtherEntity = lColumnType;
        }
      else
        {
        (FromColumn as POCOEntityColumnProvider).ShouldRemove = true;
        return; // there is no association
        }

      var lToDataModelProvider = (FromColumn.Table.DataModel as EntityDAOModelProvider);
      // An entity type that the model has no table for cannot be associated, so the column is
      // dropped the same way.
      var lTableProvider = lToDataModelProvider.FindTableProvider (OtherEntity);
      if (lTableProvider == null)
        {
        (FromColumn as POCOEntityColumnProvider).ShouldRemove = true;
        return; // there is no association
        }
      ToTable = lTableProvider;
      // An empty other key names no reverse column, so only the table is linked.
      if (OtherPropertyNamesWithKey.Length == 0)
        {
        ToTable = lTableProvider;
        }
      else
        {
        POCOEntityColumnProvider lOtherColumnProvider;
        // The first listed name that resolves to a column wins. Any later names are ignored.
        foreach (string lPropertyName in OtherPropertyNamesWithKey)
          {
          lOtherColumnProvider = lTableProvider.FindAssociatedColumnProvider (lPropertyName);
          if (lOtherColumnProvider != null)
            {
            ToColumn = lOtherColumnProvider;
            if (lOtherColumnProvider.ColumnType.IsForGenericTypes (typeof (IEnumerable<>)))
              {
              lIsManyToOne = true;
              }
            break;
            }
          }
        // None of the listed names resolved, so the association is reported with the full list and
        // both class names.
        if (ToColumn == null)
          {
          throw new ArgumentException ("Cannot find the property " + string.Join (",", OtherPropertyNamesWithKey) + " on the class " + OtherEntity.FullName + " to use with the association on " + FromColumn.Table.Name + "." + FromColumn.Name + ".");
          }
        }

      if (lIsOneToMany && lIsManyToOne)
        {
        throw new NotSupportedException ("POCOEntityAssociationProvider does not support many-to-many relationships.");
        }

      if (lIsOneToMany)
        {
        Direction = AssociationDirection.OneToMany;
        }
      else if (lIsManyToOne)
        {
        Direction = AssociationDirection.ManyToOne;
        }
      else
        {
        Direction = AssociationDirection.OneToOne;
        }

      // This runs only after Direction is set. The early returns above leave the foreign keys
      // unset for removed columns.
      SetAssociationKeyInfo ();
      }

    /// <summary>
    /// Sets the foreign key information from the columns named in ThisPropertyNamesWithKey.
    /// </summary>
    protected virtual void SetAssociationKeyInfo ()
      {
      List<string> lForeignKeyNamesTemp = new List<string> ();
      foreach (string lKeyName in ThisPropertyNamesWithKey)
        {
        var lLocalColumn = (FromColumn.Table as EntityDAOTableProvider).FindColumnProvider (lKeyName);
        if (lLocalColumn == null)
          {
          throw new ArgumentException ("Cannot find the property " + lKeyName + " on the class " + FromColumn.Table.EntityType.FullName + " to use with the association on " + FromColumn.Table.Name + "." + FromColumn.Name + ".");
          }
        lForeignKeyNamesTemp.Add (lLocalColumn.Name);
        if (lLocalColumn.IsPrimaryKey)
          {
          IsPrimaryKeyInThisTable = true;
          }
        // Every key column is marked, so a composite key marks each of its parts.
        lLocalColumn.MarkAsForeignKeyComponent ();
        }

      ForeignKeyNames = new ReadOnlyCollection<string> (lForeignKeyNamesTemp);
      }

    }
  }
