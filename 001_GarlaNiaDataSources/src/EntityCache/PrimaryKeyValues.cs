using System;
using System.Linq;
using System.Collections;
using GarlaNia.DataSources.Descriptors;

namespace GarlaNia.DataSources.EntityCache {
   /// <summary>
   /// The primary keys for one entity
   /// </summary>
   public class PrimaryKeyValues : ArrayList, IComparable {
      /// <summary>
      /// Used to test if the items in Values are identical. 
      /// </summary>
      /// <param name="pOtherValue"></param>
      /// <returns></returns>
      public int CompareTo (object pOtherValue) {
         // Comparing with a non-key value or a key of a different length throws, rather than
         // returning an ordering.
         PrimaryKeyValues vOtherValueTyped = pOtherValue as PrimaryKeyValues;
         if (vOtherValueTyped == null || this.Count != vOtherValueTyped.Count) throw new NotSupportedException();
         for (int i = 0; i < this.Count; i++) {
            // Each element must implement IComparable. The first unequal element decides the
            // result, so the order of the key columns matters.
            int vResult = ((IComparable)this[i]).CompareTo(vOtherValueTyped[i]);
            if (vResult != 0)
               return vResult;
         }
         return 0;
      }
   }
}
