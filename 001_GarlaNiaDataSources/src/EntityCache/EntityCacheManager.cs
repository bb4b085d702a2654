using System;
using GarlaNia.DataSources.EntityDAO;
using GarlaNia.DataSources.Descriptors;
using GarlaNia.DataSources.DataContext;

namespace GarlaNia.DataSources.EntityCache {
   /// <summary>
   /// Static class used to manage named EntityCache resources. 
   /// </summary>
   public static class EntityCacheManager {

      /// <summary>
      /// Expects to find TEntity to have a EntityDescriptor supporting the DAO paradigm. This means the class must have the 
      /// EntityTable attribute. 
      /// 
      /// If a pDataContextType is provided, it will try to find a Factory reference first
      /// </summary>
      /// <param name="pDataContextType">If null, it just creates the BaseEntityDAO and gets its Cache</param>
      public static void ClearByEntityType<TEntity>(Type pDataContextType) where TEntity : class, new() {
         // Only DAO-style descriptors carry an EntityDAOType. Any other kind of descriptor is
         // treated the same as having none.
         BaseDAOStyleEntityDescriptor vED = EntityDescriptors.GetCachedEntityDescriptor(typeof(TEntity)) as BaseDAOStyleEntityDescriptor;
         if (vED == null) throw new Exception("The class " + typeof(TEntity).FullName + " does not have an associated EntityDescriptor.");

         BaseEntityDAO<TEntity> vDAO = null;
         IEntityCache<TEntity> vCache = null;

         if (pDataContextType != null) {
            // The context is always released in the finally block, including on the early return
            // after clearing.
            object vDataContext = DataContextFactoryManager.OnCreate(pDataContextType);
            try {

               if (vDataContext is IEntityFactoryDataContext) {
                  // The cast throws if the factory returns a DAO that is not built for TEntity.
                  vDAO = (BaseEntityDAO<TEntity>)((IEntityFactoryDataContext)vDataContext).CreateEntityDAO(vED.EntityDAOType);

                  vCache = vDAO.GetEntityCache();
                  vCache.ClearAll();

                  return;
               }

            }
            finally {
               DataContextFactoryManager.OnRelease(vDataContext);
            }
         }
         // as fallback, use the EntityDAOType
         vDAO = (BaseEntityDAO<TEntity>)Activator.CreateInstance(vED.EntityDAOType);
         vCache = vDAO.GetEntityCache();
         vCache.ClearAll();

      }


   }
}
