using System;
using System.Collections.Generic;
using System.Linq;
using GarlaNia.DataSources.EntityDAO;
using GarlaNia.DataSources.EntityCache;
using GarlaNia.DataSources.Descriptors;

namespace GarlaNia.DataSources.EntityCache {
   /// <summary>
   /// An Enumerable-based query cache for shared Entities caches. 
   /// This implementation builds a Table of entities in one or more pages of data. It is a dumb table; for caching goals each record
   /// is unrelated to other entities. It does not sort or filter (though it can trim to size a request); that is the job of its subclass.
   /// </summary>
   /// <typeparam name="TEntity">The Entity's class</typeparam>
   /// <typeparam name="TEntityDAO"></typeparam>
   public class CachedQuery<TEntity, TEntityDAO> where TEntity : class, new() where TEntityDAO : BaseEntityDAO<TEntity> {
      /// <summary>
      /// This is extra data you can use in your derived classes. Its reset when you call Clear.
      /// </summary>
      public object ExtraData { get; set; }
      public SharedEntitiesCache<TEntity, TEntityDAO> ParentCache;
      /// <summary>
      /// This is used by SQLQuery to get the start index and total records. When you apply some custom filtering, you won't have
      /// the information to calculate that, and so the result will be null. This is used to return that information.
      /// </summary>
      public int? FirstIndex;
      public int? TotalRecords;

      /// <summary>
      /// pSelectArgs is not kept; the query's identity lives only in the key the parent cache
      /// stores it under, so one instance serves every page of that query.
      /// </summary>
      public CachedQuery(SelectArgs pSelectArgs,  SharedEntitiesCache<TEntity, TEntityDAO> pParentCache) {
         ParentCache = pParentCache;
         Clear();
      }

      List<PrimaryKeyValues> fReference;   // a table of primary keys
      bool[] fLoadedMap; // parallel array with fData with true when its been loaded. Used when CreateFromList is used
      /// <summary>
      /// Sizes both arrays from ParentCache.MaxRecordsPerCache, so it must run after ParentCache is
      /// assigned. Calling it again drops every stored key and the paging results.
      /// </summary>
      public void Clear() {
         fReference = new List<PrimaryKeyValues>(ParentCache.MaxRecordsPerCache);
         fLoadedMap = new bool[ParentCache.MaxRecordsPerCache];
         ExtraData = null;
         FirstIndex = null;
         TotalRecords = null;
      }
      /// <summary>
      /// The original data source returned an Enumerable. Items within that enumeration might not have the same instances as
      /// items in the Entity cache, maybe never could due to lazy evaluation. This is used to grab what might have been cached.
      /// </summary>
      /// <param name="pEntityList">The results from the original query (caching is based on pSelectArgs)</param>
      public void CreateFromList(IEnumerable<TEntity> pEntityList) {
         // Caps the stored rows at MaxRecordsPerCache. For example, with a limit of 100 and 250
         // results, only rows 0 to 99 are kept and the rest are never cached.
         int lEndIdx = Math.Min(ParentCache.MaxRecordsPerCache, 0 + pEntityList.Count());
         for (int iP = 0; iP < lEndIdx; iP++) {
            // ElementAt re-walks a lazy sequence on each call, so the source query can be
            // enumerated once per row.
            TEntity vEntity = pEntityList.ElementAt(iP);
            // Primary keys are generated before the null check, so a null entity still takes its
            // slot and keeps later rows at their result index.
            PrimaryKeyValues vPKV = ParentCache.GeneratePrimaryKeys(vEntity);
            fReference.Add(vPKV);
            if (vEntity != null) {
               fLoadedMap[iP] = true;
               ParentCache.AddToEntitiesCache(vPKV, vEntity, null);
            }
         }
         // Pads fReference to exactly MaxRecordsPerCache entries. Because of this,
         // fReference.Count is the capacity rather than the number of real results.
         for (int iP = lEndIdx; iP < ParentCache.MaxRecordsPerCache; iP++) { 
            fReference.Add(null);
            fLoadedMap[iP] = false;
         }
      }
      /// <summary>
      /// This gets a list of items from the cache. It gets all items from the cache before the first missing entity. 
      /// It then checks ahead a few more to see if they are missing and might be cached elsewhere. If it finds any,
      /// it stops there.
      /// 
      /// Logic: If SelectArgs is querying the entire resultset (the initial query), then the cached data should be used. The data 
      /// should only be missing records because the cache expired. Refetch them.  
      /// If SelectArgs is querying for a page, its in a grid, and the fetch is only done because it wants to sort and needs all the data to do it. 
      /// Only send what the grid wants.
      /// </summary>
      /// <param name="pSelectArgs">The indexing and filtering properties that control what entities to return</param>
      /// <returns></returns>
      public IEnumerable<TEntity> GetCachedQuery(SelectArgs pSelectArgs) {
         // Only reachable when nothing was ever loaded. For a page request it still records the
         // caller's index and count before reporting a miss.
         if (fReference.Count == 0 && pSelectArgs.TotalRowCount != null) {
            this.FirstIndex = pSelectArgs.StartRowIndex;
            this.TotalRecords = pSelectArgs.TotalRowCount;   
            return null;   // nothing here
         }

         List<TEntity> lEntities = new List<TEntity>(pSelectArgs.MaxRows);
         
         bool vFoundNull = false;
         // A null TotalRowCount marks a full-set request, where any gap rejects the whole cached
         // result. A non-null count marks a page request, which tolerates gaps.
         bool vDoFullSet = pSelectArgs.TotalRowCount == null;   // if it didn't ask for the row count, we are grabbing a set.
                                                            // if it did include it, we are looking for a page.
         // A page request stops once it holds MaxRows entities.
         for (int iR = pSelectArgs.StartRowIndex; iR <= fReference.Count-1 && (vDoFullSet || lEntities.Count < pSelectArgs.MaxRows); iR++) {
            PrimaryKeyValues vPKV = fReference[iR];
            TEntity vEntity = vPKV == null ? null : ParentCache.GetFromEntitiesCache(vPKV, pSelectArgs);
            // A null key is CreateFromList's padding past the last result, which no entity is
            // missing from.
            if (vEntity == null && vPKV != null) { 
               vFoundNull = true; 
            }
            
            if (vPKV == null || vEntity == null)  { 
               if (vDoFullSet) {
                  // Clearing empties the key list in place, so that slot then behaves as empty for
                  // every later reader of this shared query.
                  if (vPKV != null) vPKV.Clear();
                  continue; 
               }
               else break;   // stop at the first Null when its just trying to cache a page.
            }
            
            lEntities.Add(vEntity);
            
         }
         
         // A full set with any expired entity returns null so the caller refetches everything
         // rather than showing partial data.
         if (vFoundNull && vDoFullSet) {
            return null;
         } 
         
         if (vFoundNull && !vDoFullSet) {   // didn't find all the data, look at up to RetrieveMissingLimit to see if they exist elsewhere
            int lNullFound = 0;
            // Resumes one past the first gap. Each further miss counts toward
            // RetrieveMissingLimit, and hits are appended after the earlier rows, so the results
            // are no longer contiguous.
            for (int iR = pSelectArgs.StartRowIndex + lEntities.Count + 1; iR <= fReference.Count - 1 && lEntities.Count < pSelectArgs.MaxRows; iR++) {
               PrimaryKeyValues vPKV = fReference[iR];
               TEntity vEntity = vPKV == null ? null : ParentCache.GetFromEntitiesCache(vPKV, pSelectArgs);
               if (vEntity == null)  { 
                  if (vPKV != null) vPKV.Clear();
                  lNullFound++;
                  // With RetrieveMissingLimit at 0, lNullFound reaches 1 on the first miss and the
                  // look-ahead still stops there.
                  if (lNullFound >= ParentCache.RetrieveMissingLimit) break; 
                  continue; 
               }
               lEntities.Add(vEntity);
            }
         }

         
         
         if (lEntities.Count == 0) return null;

         this.FirstIndex = pSelectArgs.StartRowIndex;
         // For a full-set request this falls back to the number of keys that CreateFromList
         // stored, leaving out its padding.
         this.TotalRecords = pSelectArgs.TotalRowCount != null ? pSelectArgs.TotalRowCount : this.fReference.Count(p => p != null);
         return lEntities;
      }
      
   }
}
