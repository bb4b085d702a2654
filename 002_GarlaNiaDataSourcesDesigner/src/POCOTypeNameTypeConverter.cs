using System;
using System.ComponentModel;
using GarlaNia.DataSources;
using GarlaNia.DataSources.DataContext;
using System.Web.UI;
using GarlaNia.DataSources.Attributes;

namespace GarlaNia.DataSources.Designer
{
    /// <summary>
   /// Modifies the inherited behavior to include only POCO types and exclude types that are already
   /// identified by the EntityDAOType attribute
   /// </summary>
   public class POCOTypeNameTypeConverter : BaseTypeNameTypeConverter
   {
      #region SupportedType Method
      /// <summary>
      /// Decides which types appear in the type-name list. The checks run in order, so
      /// auto-registering types are accepted even if a later rule would exclude them.
      /// </summary>
      public override bool SupportedType(Type pTypeToEvaluate)
      {
         // don't compare to PEDC since it will use PESC instead, which is going to be the default
         if (typeof(IAutoRegisterWithPOCODataContext).IsAssignableFrom(pTypeToEvaluate))
            return true;  

         // Exclude all controls
         if (typeof(Control).IsAssignableFrom(pTypeToEvaluate))
            return false;

         // Exclude DAO classes
         if (System.Attribute.GetCustomAttributes(pTypeToEvaluate, typeof(EntityDAOTypeAttribute), true).Length > 0)
            return false;


         // Exclude EntityDAODataSourceDefaultAttribute
         if (System.Attribute.GetCustomAttributes(pTypeToEvaluate, typeof(EntityDAODataSourceDefaultsAttribute), true).Length > 0)
            return false;


         // Exclude all classes implementing PEDC
         if (typeof(IEntityFactoryDataContext).IsAssignableFrom(pTypeToEvaluate))
            return false;
         // Exclude the Visual Web Site's Global Class that isn't width global_asax designer class
         if (pTypeToEvaluate.Name == ("global_asax"))
            return false;
         return true;
      }
      #endregion
   }
}
