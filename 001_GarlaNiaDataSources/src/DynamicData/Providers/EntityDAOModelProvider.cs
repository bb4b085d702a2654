using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Web.DynamicData.ModelProviders;

using GarlaNia.DataSources.DataContext;

namespace GarlaNia.DataSources.DynamicData.Providers {
   /// <summary>
   /// Dynamic Data DataModelProvider for a data context that implements IDataContext,
   /// or for a single entity class through a DummyDataContext.
   /// </summary>
   public class EntityDAOModelProvider : DataModelProvider {
      List<TableProvider> fTables = new List<TableProvider>();

      /// <summary>
      /// This static list is never pruned. Every provider built with a context stays registered for
      /// FindDataContext.
      /// </summary>
      protected static List<EntityDAOModelProvider> GlobalProviders = new List<EntityDAOModelProvider>();

      protected EntityDAOModelProvider(Type pDataContextType) {
         ContextType = pDataContextType;
         InitializeUsingDataContext(null);
      }

      protected EntityDAOModelProvider(Type pDataContextType, bool pTablesUseColumnDbInfoAttribute) {
         ContextType = pDataContextType;
         InitializeUsingDataContext(pTablesUseColumnDbInfoAttribute);
      }

      /// <summary>
      /// Creates a table provider for each type owned by the data context.
      /// </summary>
      /// <param name="pTablesUseColumnDbInfoAttribute"></param>
      protected void InitializeUsingDataContext(bool? pTablesUseColumnDbInfoAttribute) {
         // CreateContext uses ContextType, so ContextType must be set before this call.
         IDataContext vDataContext = CreateContext() as IDataContext;
         if (vDataContext == null)
            throw new ArgumentException("The DataContext class must implement IDataContext or be subclassed from BaseDAOStyleDataContext.");
         if (ContextType == null)
            ContextType = vDataContext.GetType();
         GlobalProviders.Add(this);
         // All tables are created before FinishInit runs, because association setup looks up the
         // other tables.
         foreach (Type vEntityType in vDataContext.OwnedTypes) {
            fTables.Add(CreateTableProvider(vEntityType, pTablesUseColumnDbInfoAttribute));
         }
         foreach (EntityDAOTableProvider vTable in Tables) {
            vTable.FinishInit();
         }
      }

      protected EntityDAOModelProvider(bool pAutoDefineContext, Type pEntityType) : this(pAutoDefineContext, pEntityType, null) {
      }

      protected EntityDAOModelProvider(bool pAutoDefineContext, Type pEntityType, bool? pTablesUseColumnDbInfoAttribute) {
         if (pAutoDefineContext) {
            // DummyDataContext is registered globally only when it is auto-defined. In this
            // constructor FinishInit is never called, so associations stay uninitialised.
            ContextType = typeof(DummyDataContext<>).MakeGenericType(new Type[] { pEntityType });
            GlobalProviders.Add(this);
         }
         fTables.Add(CreateTableProvider(pEntityType, pTablesUseColumnDbInfoAttribute));
      }

      /// <summary>
      /// Creates the model provider for a MetaModel.
      /// </summary>
      /// <param name="pDataContextOrEntityType">Either a class that implements IDataContext or an entity class.</param>
      public static EntityDAOModelProvider CreateForMetaModel(Type pDataContextOrEntityType) {
         // Types that implement IDataContext are treated as contexts. Any other type is treated as
         // a single entity class.
         if (typeof(IDataContext).IsAssignableFrom(pDataContextOrEntityType))
            return new EntityDAOModelProvider(pDataContextOrEntityType);
         return new EntityDAOModelProvider(true, pDataContextOrEntityType);
      }

      public static EntityDAOModelProvider CreateForMetaModel(Type pDataContextOrEntityType, bool pTablesUseColumnDbInfoAttribute) {
         if (typeof(IDataContext).IsAssignableFrom(pDataContextOrEntityType))
            return new EntityDAOModelProvider(pDataContextOrEntityType, pTablesUseColumnDbInfoAttribute);
         return new EntityDAOModelProvider(true, pDataContextOrEntityType, pTablesUseColumnDbInfoAttribute);
      }

      protected virtual EntityDAOTableProvider CreateTableProvider(Type pEntityType, bool? pTablesUseColumnDbInfoAttribute) {
         return new EntityDAOTableProvider(this, pEntityType, pTablesUseColumnDbInfoAttribute);
      }

      public override ReadOnlyCollection<TableProvider> Tables {
         get { return fTables.AsReadOnly(); }
      }

      public override object CreateContext() {
         return DataContextFactoryManager.OnCreate(ContextType);
      }

      /// <summary>
      /// Finds the data context type of the registered model provider that has a table for pEntityType.
      /// </summary>
      /// <param name="pEntityType"></param>
      /// <param name="pThrowOnDuplicate">When true, throws if more than one data context uses the type. When false, returns the first one.</param>
      /// <returns>null if not found</returns>
      public static Type FindDataContext(Type pEntityType, bool pThrowOnDuplicate) {
         Type vResult = null;
         foreach (EntityDAOModelProvider vProvider in GlobalProviders) {
            foreach (EntityDAOTableProvider vTable in vProvider.Tables) {
               if (vTable.EntityType == pEntityType) {
                  // A second match always throws, even when pThrowOnDuplicate is false. It is
                  // reached only when the first match did not return early.
                  if (vResult != null)
                     throw new Exception("There are more than one BaseDAOStyleDataContext subclasses that use the type " + pEntityType.FullName + ".");
                  if (!pThrowOnDuplicate)
                     return vProvider.ContextType;
                  vResult = vProvider.ContextType;
               }
            }
         }
         return vResult;
      }

      /// <summary>
      /// Returns the table provider for pEntityType or null.
      /// </summary>
      public EntityDAOTableProvider FindTableProvider(Type pEntityType) {
         foreach (EntityDAOTableProvider vTable in Tables) {
            if (vTable.EntityType == pEntityType)
               return vTable;
         }
         return null;
      }
   }
}
