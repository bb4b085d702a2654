using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.DynamicData;

namespace GarlaNia.DataSources
  {
  /// <summary>
  /// This is a WhereParameter that you can add YourEntityDAODataSource.WhereParameters that uses
  /// Dynamic Data to determine its DbType and Size. It lets you set the PropertyNameOnEntity
  /// to the name of the Where field, so that it can implicitly determine the DbType and Size.
  /// </summary>
  /// <remarks>
  /// SmartWhereParameter lets you leave DbType and Size to zero. When you set the PropertyNameEntity
  /// to the name of the Where field, it looks up that Where field's variable type from the
  /// Customer Entity using Reflection. It converts the type to the DbType.
  /// 
  /// Technical: At design time it will still try to gather this information. All of this is possible
  /// because YourEntityDAODataSource.EntityType specifies the Type of the Entity.
  /// </remarks>
  public class SmartWhereParameter : BaseSmartParameter
    {
    public SmartWhereParameter ()
      {
      }

    /// <summary>
    /// Constructor. This makes it easy to dynamically create these objects at run time.
    /// </summary>
    public SmartWhereParameter (string pPropertyNameOnEntity, SourceForParameterValue pSourceForValue, string pValue) :
        base (pPropertyNameOnEntity, pSourceForValue, pValue)
      {
      }

    public SmartWhereParameter (Parameter pOriginal) : base (pOriginal)
        {
        }

    /// <summary>
    /// Creates the WhereParameter object and assigns it [Name, DbType, Size]. It uses the
    /// IDynamicDataSource to gather the Metadata used to determine these properties.
    /// </summary>
    /// <param name="pDataSource">IDynamicDataSource that is the parent of this
    /// WhereParameter's collection.</param>
    /// <returns>The new WhereParameter object with properties assigned.</returns>
    protected override Parameter CreateParameter (IDynamicDataSource pDataSource)
      {
      // The base does all of the work of getting standard Parameter attributes.

      Parameter lParam = base.CreateParameter (pDataSource);
      // We can validate these values already.
      if (string.IsNullOrEmpty (this.PropertyNameOnEntity))
        {
        // The check runs after base.CreateParameter, so the message can quote the Name the base
        // assigned.
        throw new Exception ("The PropertyNameOnEntity property must be set on the SmartWhereParameter whose Name property is [" + lParam.Name + "].");
        }
      // This overwrites whatever name the base produced with this parameter's own Name, even when
      // that Name is empty.
      lParam.Name = this.Name;  // if base has no name.

      // Use the GarlaNia.DataSources.Descriptors.EntityDescriptors to get the default DbType and Size.
      var lDbInfo = GarlaNia.DataSources.Descriptors.EntityDescriptors.GetCachedColumnDescriptor ((pDataSource as EntityDAODataSource).EntityType, PropertyNameOnEntity);
      if (lDbInfo != null)
        {
        lParam.DbType = lDbInfo.Value.GetActualDbType ();
        // Size takes the column MaxLength. That is 0 when none is known, and int.MaxValue for
        // unbounded columns.
        lParam.Size = lDbInfo.Value.MaxLength;
        }
      else
        {
        // The lookup is case-sensitive, which is why the message reminds the reader to match case.
        throw new Exception ("The PropertyNameOnEntity property on the SmartWhereParameter whose Name property is [" + lParam.Name + "] contains the value [" + this.PropertyNameOnEntity + "]. This value cannot be found as a property on the Entity class [" + (pDataSource as EntityDAODataSource).EntityTypeName + "]. Be sure the case matches.");
        }
      return lParam;
      }

    protected override Parameter Clone ()
      {
      // Clone copies through the Parameter constructor, so the copy keeps the SmartWhereParameter
      // behavior.
      return new SmartWhereParameter (this);
      }

    }
  }
