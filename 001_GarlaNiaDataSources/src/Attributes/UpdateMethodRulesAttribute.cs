using System;
using System.ComponentModel.DataAnnotations;

namespace GarlaNia.DataSources.Attributes {
   /// <summary>
   /// Put this on an entity class to specify how the POCODataSource will call an EntityDAO's OnAddNewEntity and OnUpdateEntity methods.
   /// </summary>
   [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
   public class UpdateMethodRulesAttribute : Attribute {
      public UpdateMethodRulesAttribute() {
      }
      /// <summary>
      /// Lets the attribute be written positionally, for example [UpdateMethodRules(true)].
      /// </summary>
      public UpdateMethodRulesAttribute(bool pOriginalFirst) {
         this.OriginalFirst = pOriginalFirst;
      }

      /// <summary>
      /// Tell the POCODataSource to call with the originalEntity parameter first when calling the EntityDAO's methods, OnAddNewEntity 
      /// and OnUpdateEntity.
      /// </summary>
      public bool OriginalFirst { get; set; }


   }


}
