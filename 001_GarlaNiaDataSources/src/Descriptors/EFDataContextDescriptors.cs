using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Metadata.Edm;
using System.Reflection;
using System.Data.Objects;
using System.Web.DynamicData.ModelProviders;


namespace GarlaNia.DataSources.Descriptors
{
    /// <summary>
    /// Builds and registers an entity descriptor for each entity set the context exposes as a
    /// public property.
    /// </summary>
    public static class EFDataContextDescriptors
    {  
        /// <summary>
        /// This is a utility method that can be called by the Application_Start() method in the 
        /// Global.asax.cs file.
        /// </summary>
        /// <param name="pDataContext" >pDataContext - An instance of your DataContext class</param> 
        public static void RegisterEFDataContext(ObjectContext pDataContext)
        {
            // Conceptual (CSpace) metadata of the default container is used, so sets in other
            // containers are not registered.
            EntityContainer lEntityContainer = pDataContext.MetadataWorkspace.GetEntityContainer(pDataContext.DefaultContainerName, DataSpace.CSpace);

            //    Dictionary of ENTITY_TYPES and the Entity Sets each one is in.
            IDictionary<EntityType, EntitySet> lEntitySets = lEntityContainer.BaseEntitySets.OfType<EntitySet>().ToDictionary(e => e.ElementType);

			//    For every Table in our DataContext
			PropertyInfo[] lPropertyInfos = pDataContext.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy | BindingFlags.GetProperty | BindingFlags.SetProperty);
			// Only public instance properties whose type is built on ObjectQuery<T> are treated as
			// entity sets.
			foreach (PropertyInfo lInfo in lPropertyInfos)
			{
				//    If its an ObjectQuery
				if (lInfo.PropertyType.IsForGenericTypes(typeof(ObjectQuery<>)))
				{
					//    Okay its a table, not something else
                    Type lType = lInfo.PropertyType.GetGenericArguments()[0];
                    // Matched by type name, as the Entity Framework maps classes to the model, because
                    // the model's namespace is seldom the classes' own; only the first match is registered.
                    foreach (KeyValuePair<EntityType, EntitySet> lEntitySetKey in lEntitySets)
                    {
                        if (lEntitySetKey.Key.Name.Equals(lType.Name))
                        {
                            CreateEntityDescriptor(lType, lEntitySetKey.Key, pDataContext);
                            break;
                        }
                    }
				}
			}
        }

        /// <summary>
        /// Public so an entity type can also be registered on its own, outside
        /// RegisterEFDataContext.
        /// </summary>
        public static void CreateEntityDescriptor(Type pEntityType, EntityType pEFEntityType, ObjectContext pDataContext)
        {
            EFEntityDescriptor lDescriptor = new EFEntityDescriptor(pEntityType, pEFEntityType, pDataContext);
            EntityDescriptors.InitializeEntityDescriptor(lDescriptor);
        }
    }
}
