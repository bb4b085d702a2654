using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Web.UI.WebControls;

using GarlaNia.DataSources.Attributes;

namespace GarlaNia.DataSources.Descriptors
  {
  public class POCOEntityDescriptor : BaseEntityDescriptor
    {

    /// <summary>
    /// Without the attribute, the base constructor's type stays the EntityType.
    /// </summary>
    public POCOEntityDescriptor (Type pPOCOType) : base (pPOCOType)
      {
      // When the class has an ActualPOCOTypeAttribute, it is the metadata class
      // and the attribute supplies the actual POCO type used as EntityType.
      object[] lAttributes = System.Attribute.GetCustomAttributes (pPOCOType, typeof (ActualPOCOTypeAttribute), true);
      if (lAttributes.Length > 0)
        {
        MetadataClassType = pPOCOType;
        pPOCOType = (lAttributes[0] as ActualPOCOTypeAttribute).ActualPOCOType;
        // This check runs after MetadataClassType is set, so the message can name the metadata
        // class.
        if (pPOCOType == null) throw new ArgumentException ("Must assign the NativePOCOType property on the ActualPOCOTypeAttribute that is assigned to the class " + MetadataClassType.FullName + ".");
        EntityType = pPOCOType;
        }
      }

    public override void Initialize (Type pActualPOCOType)
      {
      // Only public properties whose type is not a class (strings excepted) and that are browsable become columns.
      foreach (PropertyInfo lProp in pActualPOCOType.GetProperties (BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy))
        {
        Type lType = lProp.PropertyType;
        // Reference-type properties, such as navigation or collections, are skipped. Enums and
        // nullable value types still pass.
        if (lType.IsClass && lType != typeof (string))
          {
          continue;
          }
        var lBrowsable = GetCustomAttribute<BrowsableAttribute> (lProp.Name);
        if (lBrowsable != null && !lBrowsable.Browsable)
          {
          continue;
          }
        // Nullable<T> has TypeCode Object, so a nullable property maps through Object, not its
        // underlying type.
        var lTypeCode = Type.GetTypeCode (lType);
        var lDbType = Parameter.ConvertTypeCodeToDbType (lTypeCode);
        ColumnDescriptor lColumn = new ColumnDescriptor (
          lProp.Name,
          false, // not database generated
                false,  // always false as POCO does not support primary keys
                lDbType,
                0, // always zero as there is no way to define a MaxLength on a POCO property
                false, // not nullable
                false, // sortable. Not supported as POCO expects little from the database.
                !lProp.CanWrite,
                false, // always false as POCO does not support database-calculated values
                lProp,
                this);

        // The order of the columns follows the reflection order of the properties, which is not
        // guaranteed to be declaration order.
        Columns.Add (lColumn);
        }
      }

    }
  }
