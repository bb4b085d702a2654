using System;
using System.Collections.Generic;
using System.Reflection;

namespace GarlaNia.DataSources.EntityDAO
{
    /// <summary>
    /// A dictionary that caches results of Type.GetProperties(). It uses a static instance Cache
    /// that is thread-safe, so a single cache is made and shared for all subsequent
    /// read requests.
    /// </summary>
    public class PropertyInfoCache : Dictionary<Type,PropertyInfoList>
    {
        /// <summary>
        /// A static instance that is thread-safe and manages the cache of property information.
        /// </summary>
        public static PropertyInfoCache Cache = new PropertyInfoCache();

        /// <summary>
        /// Returns the cached list for the type, building it from its public instance properties on
        /// first use; concurrent callers for the same new type all receive the one list that was
        /// stored first.
        /// </summary>
        public PropertyInfoList GetProperties(Type pEntityType)
        {
            PropertyInfoList lResult;
            // This first lookup takes the lock too, since a Dictionary cannot be read while it is written.
            bool lFound;
            lock (this)
                lFound = TryGetValue(pEntityType, out lResult);
            if (lFound)
                return lResult;
            else
            {
                lResult = new PropertyInfoList();
                PropertyInfo[] props = pEntityType.GetProperties(BindingFlags.Instance | BindingFlags.Public);
                foreach (PropertyInfo member in props)
                {
                    lResult.Add(member);
                }

                // Two threads may both build a list for the same type; the second check inside the
                // lock keeps Add from throwing on a duplicate key.
                lock (this)
                {
                    // Check again to see if a different thread has added it to the list while this
                    // thread was filling in lResult:
                    PropertyInfoList lResult2;
                    if (TryGetValue(pEntityType, out lResult2))
                        return lResult2;
                    Add(pEntityType, lResult);
                    return lResult;
                }
            }
        }
    }

    /// <summary>
    /// Returns the PropertyInfo objects for an Entity class.
    /// </summary>
    public class PropertyInfoList : SortedDictionary<string, PropertyInfo>
    {
        /// <summary>
        /// Keys by property name, so the list is ordered by name and a second property with the
        /// same name makes Add throw.
        /// </summary>
        public void Add(PropertyInfo pPropertyInfo)
        {
            Add(pPropertyInfo.Name, pPropertyInfo);
        }
    }

}
