using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Web.DynamicData.ModelProviders;

using GarlaNia.DataSources.DataContext;
using GarlaNia.DataSources.Descriptors;
using GarlaNia.DataSources.EntityDAO;

namespace GarlaNia.DataSources.DynamicData.Providers {
   /// <summary>
   /// Dynamic Data TableProvider that describes one entity class through its EntityDescriptor.
   /// </summary>
   public class EntityDAOTableProvider : TableProvider {
      protected List<ColumnProvider> fColumns;
      PropertyDescriptorCollection fMetadataTypeColumnDescriptors;

      /// <summary>
      /// Constructor used by EntityDAOModelProvider.
      /// </summary>
      /// <param name="pModelProvider"></param>
      /// <param name="pEntityType"></param>
      /// <param name="pTableUsesColumnDbInfoAttribute">When null, it is true only if the EntityDAO is an ADOEntityDAO.</param>
      public EntityDAOTableProvider(EntityDAOModelProvider pModelProvider, Type pEntityType, bool? pTableUsesColumnDbInfoAttribute) : base(pModelProvider) {
         if (pEntityType == null) throw new ArgumentNullException("EntityType must be assigned.");
         BaseEntityDescriptor vEntityDescriptor = EntityDescriptors.GetCachedEntityDescriptor(pEntityType);
         // An explicit value wins. Otherwise the flag is set only when the entity's DAO type is
         // built on ADOEntityDAO<>.
         if (pTableUsesColumnDbInfoAttribute.HasValue) {
            TableUsesColumnDbInfoAttribute = pTableUsesColumnDbInfoAttribute.Value;
         }
         else {
            TableUsesColumnDbInfoAttribute = false;
            BaseDAOStyleEntityDescriptor vDAOStyleDescriptor = vEntityDescriptor as BaseDAOStyleEntityDescriptor;
            if (vDAOStyleDescriptor != null && vDAOStyleDescriptor.EntityDAOType != null &&
                ExtensionMethods.IsForGenericTypes(vDAOStyleDescriptor.EntityDAOType, typeof(ADOEntityDAO<>)))
               TableUsesColumnDbInfoAttribute = true;
         }
         // Runs last so the flag is already set when column providers are created.
         Initialize(vEntityDescriptor);
      }

      public EntityDAOTableProvider(POCOModelProvider pModelProvider, Type pEntityType) : base(pModelProvider) {
         if (pEntityType == null) throw new ArgumentNullException("EntityType must be assigned.");
         Initialize(EntityDescriptors.GetCachedEntityDescriptor(pEntityType));
      }

      public EntityDAOTableProvider(POCOModelProvider pModelProvider, BaseEntityDescriptor pEntityDescriptor) : base(pModelProvider) {
         if (pEntityDescriptor == null) throw new ArgumentNullException("pEntityDescriptor must be assigned.");
         Initialize(pEntityDescriptor);
      }

      /// <summary>
      /// Assigns the entity type and names and creates a column provider for each property that is kept.
      /// </summary>
      /// <param name="pEntityDescriptor"></param>
      protected virtual void Initialize(BaseEntityDescriptor pEntityDescriptor) {
         EntityType = pEntityDescriptor.EntityType;
         EntityDescriptor = pEntityDescriptor;
         Name = EntityType.Name;
         DataContextPropertyName = EntityType.Name;
         PropertyDescriptorCollection vProperties = TypeDescriptor.GetProperties(EntityType);
         // Properties that KeepProperty rejects become null and are filtered out by OfType, so
         // Columns holds only kept properties, in the order the type descriptor lists them.
         fColumns = vProperties.OfType<PropertyDescriptor>()
            .Select(p => KeepProperty(p) ? CreateColumnProvider(p) : null)
            .OfType<ColumnProvider>().ToList();
      }

      /// <summary>
      /// The name of the table's property on the data context. Mono's runtime TableProvider lacks it.
      /// </summary>
      public new string DataContextPropertyName { get; protected set; }

      public bool TableUsesColumnDbInfoAttribute { get; private set; }

      public BaseEntityDescriptor EntityDescriptor { get; private set; }

      public override ReadOnlyCollection<ColumnProvider> Columns {
         get { return fColumns.AsReadOnly(); }
      }

      /// <summary>
      /// Returns the column provider whose name matches pPropertyName or null.
      /// </summary>
      public POCOEntityColumnProvider FindColumnProvider(string pPropertyName) {
         // Every column must be a POCOEntityColumnProvider, or the foreach cast throws. Names are
         // matched case-sensitively.
         foreach (POCOEntityColumnProvider vColumn in fColumns) {
            if (vColumn.Name.Equals(pPropertyName))
               return vColumn;
         }
         return null;
      }

      /// <summary>
      /// Returns the column provider whose association uses pPropertyNameForKey as a key property or null.
      /// </summary>
      public POCOEntityColumnProvider FindAssociatedColumnProvider(string pPropertyNameForKey) {
         foreach (POCOEntityColumnProvider vColumn in fColumns) {
            POCOEntityAssociationProvider vAssociation = vColumn.Association as POCOEntityAssociationProvider;
            if (vAssociation != null) {
               foreach (string vName in vAssociation.ThisPropertyNamesWithKey) {
                  if (vName.Equals(pPropertyNameForKey))
                     return vColumn;
               }
            }
         }
         return null;
      }

      /// <summary>
      /// Keeps the property unless it, or its counterpart on the metadata class, has [Browsable(false)].
      /// </summary>
      protected virtual bool KeepProperty(PropertyDescriptor pPropertyDescriptor) {
         if (pPropertyDescriptor.PropertyType == null) return false;
         BrowsableAttribute vBrowsable = pPropertyDescriptor.Attributes.OfType<BrowsableAttribute>().FirstOrDefault();
         // A Browsable attribute on the entity property wins. The metadata class is consulted only
         // when the entity property has none.
         if (vBrowsable == null) {
            PropertyDescriptor vMetadataProperty = GetMetadataTypePropertyDescriptor(pPropertyDescriptor);
            if (vMetadataProperty != null)
               vBrowsable = vMetadataProperty.Attributes.OfType<BrowsableAttribute>().FirstOrDefault();
         }
         // Properties without any Browsable attribute are kept.
         return vBrowsable == null || vBrowsable.Browsable;
      }

      public override IQueryable GetQuery(object pDataContext) {
         if (pDataContext is IQueryableDataContext)
            return ((IQueryableDataContext)pDataContext).GetQueryableTable(EntityType, Name);
         // Only IQueryableDataContext contexts can be queried. A null context throws a
         // NullReferenceException here rather than this exception.
         throw new ArgumentException("EntityDAOModelProvider does not support the context type " + pDataContext.GetType().FullName + " for queries.");
      }

      protected virtual POCOEntityColumnProvider CreateColumnProvider(PropertyDescriptor pPropertyDescriptor) {
         return new POCOEntityColumnProvider(this, pPropertyDescriptor);
      }

      /// <summary>
      /// Returns the property with the same name on the entity's metadata class, or null.
      /// </summary>
      public PropertyDescriptor GetMetadataTypePropertyDescriptor(PropertyDescriptor pPropertyDescriptor) {
         PropertyDescriptor vResult = null;
         if (EntityDescriptor.MetadataClassType != null) {
            // The metadata class properties are read once and reused for all later lookups.
            if (fMetadataTypeColumnDescriptors == null)
               fMetadataTypeColumnDescriptors = TypeDescriptor.GetProperties(EntityDescriptor.MetadataClassType);
            vResult = fMetadataTypeColumnDescriptors[pPropertyDescriptor.Name];
         }
         return vResult;
      }

      /// <summary>
      /// Called after all tables are created. Initializes associations and removes columns marked for removal.
      /// </summary>
      public virtual void FinishInit() {
         // Associations refer to other tables, so this must run only after every table provider
         // exists. That is why it is separate from the constructor.
         foreach (POCOEntityColumnProvider vColumn in fColumns) {
            if (vColumn.Association != null)
               ((POCOEntityAssociationProvider)vColumn.Association).Initialize();
         }
         // Columns are removed after association setup, because that setup can mark columns for
         // removal.
         fColumns.RemoveAll(vCP => ((POCOEntityColumnProvider)vCP).ShouldRemove);
      }
   }
}
