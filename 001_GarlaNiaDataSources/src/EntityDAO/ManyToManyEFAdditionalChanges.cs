using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Data;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Reflection;
using System.Collections;

namespace GarlaNia.DataSources.EntityDAO
{
    /// <summary>
    /// Manages many to many relationship data sent from the client that must update a database
    /// using Entity Framework. It applies all changes that have been reported. Each control or conduit
    /// can have an instance of this object to manage many values.
    /// 
    /// This design assumes there is a many to many relationship table that follows a specific
    /// set of guidelines:
    /// 
    /// 1. It contains only those two many-to-many primary key columns: it is ONLY the "join table"
    ///    corresponding to a many-to-many table.
    ///    If the table has more columns, this needs to be modified to work.
    ///    
    /// 2. Entity Framework 4.0 must be used to make this object generically work with the Entity class,
    ///    the anonymous type with the foreign key and the anonymous type with the non-primary key
    ///    id value.
    ///    
    /// 3. You must know the property names. Here are some examples:
    ///    A typical Entity Framework association looks like this:
    /// 
    ///    MyVendor_x_Category  //Entity Framework's Entity class for the join table
    ///      MyVendorReference  //property to a MyVendor Entity - and how its been named in this demo
    ///      MyCategoryReference //property to a MyCategory Entity - and how its been named in this demo
    ///      
    ///      MyVendor
    ///      MyCategory
    ///      
    /// Here's a terrible example - not setup by EF
    ///      Food_x_FoodToppingGroup
    ///        // Property named MyCategoryReference by EF before I changed it
    ///        MyFoodReference //property to a MyVendor Entity - and how its been named in this demo
    ///        MyFoodToppingGroupReference //property to a MyCategory Entity - and how its been named in this demo
    ///    
    ///      MyFoodTypes
    ///      MyFoodToppingGroup
    ///    
    /// 4. Furthermore, you cannot rely on the join table to contain a primary key consisting of two ID columns.
    /// </summary>
    public class ManyToManyEFAdditionalChanges : BaseEFAdditionalChanges
    {
        /// <summary>
        /// Both lists stay null until the first queued entity, so null means nothing was queued of
        /// that kind.
        /// </summary>
        private List<Object> fRemoved = null;
        private List<Object> fAdded = null;

        public ManyToManyEFAdditionalChanges(string pEntitySetName, string pPropertyName)
        {
            PropertyName = pPropertyName;
            EntitySetName = pEntitySetName;
        }

        /// <summary>
        /// Bundles what the add and remove hooks need; subclasses can extend it through
        /// CreateModifyEntitiesInRelationshipArgs.
        /// </summary>
        protected class ModifyEntitiesInRelationshipArgs
        {
            public ModifyEntitiesInRelationshipArgs(ObjectContext pObjectContext, Object pOwnerEntity)
            {
                ObjectContext = pObjectContext;
                OwnerEntity = pOwnerEntity;
            }
            public ObjectContext ObjectContext { get; set; }
            public Object OwnerEntity { get; set; }
            public string PropertyName {get;set;}
            public IList EntitiesInRelationship { get; set; }
        }
        protected virtual ModifyEntitiesInRelationshipArgs CreateModifyEntitiesInRelationshipArgs(ObjectContext pObjectContext, Object pOwnerEntity)
        {
            return new ModifyEntitiesInRelationshipArgs(pObjectContext, pOwnerEntity);
        }

        /// <summary>
        /// The name of the property on the Entity that represents a many to one property.
        /// </summary>
        /// 
        public string PropertyName { get; private set; }

        /// <summary>
        /// The name of the Entity FW Entity set on the ObjectContext. Its the name of
        /// either a table or a join table.
        /// </summary>
        public string EntitySetName { get; private set; }

        /// <summary>
        /// Queues an entity for Apply; nothing touches the context until then, and queuing the same
        /// entity twice queues it twice.
        /// </summary>
        public void AddToRelationship(Object pEntity)
        {
            if (fAdded == null)
                fAdded = new List<object>();
            fAdded.Add(pEntity);
        }

        /// <summary>
        /// Queues an entity whose key is matched against the relationship when Apply runs.
        /// </summary>
        public void RemoveFromRelationship(Object pEntity)
        {
            if (fRemoved == null)
                fRemoved = new List<object>();
            fRemoved.Add(pEntity);
        }

        /// <summary>
        /// Additions are applied before removals, so an entity queued both ways ends up removed
        /// once the keys match.
        /// </summary>
        public override void Apply(ObjectContext pObjectContext, object pEntity)
        {
            /*
             * Documentation of Entity Framework won't help here. Here's how this works:
             * The join table is the class owning the ActualTable property.
             * 
             * The remote table is the one we are interested in:
             *   either the table related via CategoryReference
             *   or the one via FoodReference
             *   
             *   We call the method on RelatedEnd to manage the many to many relationship.
             *   We don't touch the Join Table, because we don't need to, cannot solve that,
             *   and this technique handles it.
             * 
             * RemoveFromRelationship and AddToRelationship deal with Entity objects, but we
             * only have the ActualTable.Column value data. Thus we have to figure out:
             * + The Entity FW Entity Sets that correspond to the two columns in ALL RelatedEnd
             * + The key to track down the actual Entity that has a CategoryReference.
             * 
             * Further complication: The join table might have a different Entity set on the
             * ObjectContext than the remote table. OK: then I have to get the EntityKeyMember
             * information from ObjectContext where I can map the ActualTable.Column to the
             * Entity Set on ObjectContext. Bleck.
             */

            // This method requires that EF4.0 is used:
            if (fAdded == null && fRemoved == null) return;
            // The property is found by name at run time, so a misspelled PropertyName only fails
            // here, with the message below.
            PropertyInfo lProp = pEntity.GetType().GetProperty(PropertyName);
            if (lProp == null)
                throw new Exception("Cannot find the property [" + PropertyName + "] in the Entity class [" + pEntity.GetType().FullName + "].");

            // Collection properties such as EntityCollection derive from RelatedEnd; a reference
            // or scalar property fails this cast.
            RelatedEnd lValues = lProp.GetValue(pEntity, null) as RelatedEnd;
            if (lValues == null)
                throw new Exception("The property [" + PropertyName + "] does not contain Many to Many relationship data. Its type must be System.Data.Objects.DataClasses.RelatedEnd.");

            // Built through a virtual factory so a subclass can supply a derived args type to its
            // overridden hooks.
            ModifyEntitiesInRelationshipArgs lArgs = CreateModifyEntitiesInRelationshipArgs(pObjectContext, pEntity);

            // EntitiesInRelationship, aka RelatedEnd.GetList() is internally managed already. We just set it here to make it easier to access.
            lArgs.EntitiesInRelationship = ((IListSource)lValues).GetList();
            // Copied so overridden hooks can see which property is being changed.
            lArgs.PropertyName = PropertyName;

            if (fAdded != null)
                foreach (Object lNewValue in fAdded)
                {
                    // Entity Framework can look up and attach an object using just its values, except for the
                    // join table associated with the en entire many-to-many relationship.
                    pObjectContext.AttachTo(EntitySetName, lNewValue);
                    // Attaching first lets the added entity join the relationship as an existing
                    // row rather than a new insert.
                    AddToEntitiesInRelationship(lNewValue, lArgs);
                }
            if (fRemoved != null)
                foreach (Object lDeletedValue in fRemoved)
                {
                    // Queued removals may be different instances from those loaded, so they are
                    // matched by EntityKey rather than by reference.
                    EntityKey lKey = pObjectContext.CreateEntityKey(EntitySetName, lDeletedValue);
                    // Indexing through all items in the relationship, which presumably is a low number:
                    foreach (Object lValue in lArgs.EntitiesInRelationship)
                    {
                        // Every related entity is assumed to belong to EntitySetName;
                        // CreateEntityKey builds its key from that set.
                        EntityKey lTempKey = pObjectContext.CreateEntityKey(EntitySetName, lValue);
                        // If they are equal, then this is the one that should be removed from the relationship
                        if (lTempKey.Equals(lKey))
                        {
                            // Removing while enumerating is safe only because the loop breaks
                            // right after, so at most one match is removed per queued value.
                            RemoveFromEntitiesInRelationship(lValue, lArgs);
                            break;
                        }
                    }
                }
        }

        /// <summary>
        /// Adds it to the EntityInRelationship IList.
        /// </summary>
        /// <param name="pEntityToAdd"></param>
        protected virtual void AddToEntitiesInRelationship(Object pEntityToAdd, ModifyEntitiesInRelationshipArgs pArgs)
        {
            // Goes through the RelatedEnd's list so Entity Framework records the link change
            // itself.
            pArgs.EntitiesInRelationship.Add(pEntityToAdd);
        }
        protected virtual void RemoveFromEntitiesInRelationship(Object pEntityToRemove, ModifyEntitiesInRelationshipArgs pArgs)
        {
            pArgs.EntitiesInRelationship.Remove(pEntityToRemove);
        }

        /// <summary>
        /// True once anything was queued, even if Apply has already run, since the lists are never
        /// cleared.
        /// </summary>
        public override bool HasChanges()
        {
            return fAdded != null || fRemoved != null;
        }
    }
}
