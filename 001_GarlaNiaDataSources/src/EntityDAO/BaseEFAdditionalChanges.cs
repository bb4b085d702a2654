using System;
using System.Data.Objects;

namespace GarlaNia.DataSources.EntityDAO
{
    /// <summary>
    /// Changes held back until an ObjectContext and owning entity are at hand, then applied in one
    /// call.
    /// </summary>
    public abstract class BaseEFAdditionalChanges
    {
        /// <summary>
        /// Applies all of the changes to the Entity.
        /// </summary>
        /// <param name="pObjectContext"></param>
        /// <param name="pEntity"></param>
        public abstract void Apply(ObjectContext pObjectContext, Object pEntity);
        /// <summary>
        /// Reports whether Apply would do any work.
        /// </summary>
        public abstract bool HasChanges();
    }

}
