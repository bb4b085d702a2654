using System;
using System.Web.DynamicData.ModelProviders;

using GarlaNia.DataSources.DataContext;

namespace GarlaNia.DataSources.DynamicData.Providers {
   /// <summary>
   /// Dynamic Data DataModelProvider for the POCO types of a POCODataContext. Each POCO type becomes a
   /// table described by its POCOEntityDescriptor.
   /// </summary>
   public class POCOModelProvider : EntityDAOModelProvider {
      /// <summary>
      /// The context being registered, read by CreateContext while the base constructor runs.
      /// </summary>
      [ThreadStatic]
      private static POCODataContext sRegistering;
      private POCODataContext fDataContext;

      protected POCOModelProvider() : base(typeof(POCODataContext)) {
         fDataContext = sRegistering;
      }

      /// <summary>
      /// Creates the model provider for the POCO types of pDataContext and assigns it to
      /// pDataContext.ModelProvider.
      /// </summary>
      public static POCOModelProvider CreateForMetaModel(POCODataContext pDataContext) {
         sRegistering = pDataContext;
         try {
            POCOModelProvider vProvider = new POCOModelProvider();
            pDataContext.ModelProvider = vProvider;
            return vProvider;
         }
         finally {
            sRegistering = null;
         }
      }

      /// <summary>
      /// Returns the registered POCODataContext.
      /// </summary>
      public override object CreateContext() {
         return fDataContext ?? sRegistering;
      }

      protected override EntityDAOTableProvider CreateTableProvider(Type pEntityType, bool? pTablesUseColumnDbInfoAttribute) {
         return new EntityDAOTableProvider(this, pEntityType);
      }
   }
}
