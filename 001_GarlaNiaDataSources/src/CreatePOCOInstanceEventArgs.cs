using System;

namespace GarlaNia.DataSources {
   /// <summary>
   /// Passed to the POCODataSource.CreatePOCOInstance event: the handler assigns POCOInstance with an
   /// instance of POCOType.
   /// </summary>
   public class CreatePOCOInstanceEventArgs : EventArgs {
      public CreatePOCOInstanceEventArgs (Type pPOCOType) {
         this.POCOType = pPOCOType;
      }

      /// <summary>
      /// The requested type. Null when the data source has no POCOType yet.
      /// </summary>
      public Type POCOType { get; private set; }

      /// <summary>
      /// The instance created by the handler. When left null, POCOType's parameterless constructor
      /// creates it.
      /// </summary>
      public object POCOInstance { get; set; }
   }
}
