/*-------------------------------------------------------------------
 * This class contains PKVs that have cached result sets, plus any new entities that are part of the query.
 * This is designed to be a member of EntitiesCache.
 * ------------------------------------------------------------------ */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GarlaNia.DataSources.Descriptors;
using GarlaNia.DataSources.EntityDAO;


namespace GarlaNia.DataSources.EntityCache
{
  /// <summary>
  /// A list of primary-key value sets for one cached query, kept in the order the query returned
  /// its entities. The entities themselves live in the owner's entity cache and are looked up by
  /// these keys.
  /// </summary>
  public class CachedQuery<TEntity, TEntityDAO> : List<PrimaryKeyValues>
    where TEntity : class, new()
    where TEntityDAO : BaseEntityDAO<TEntity>
  {
    #region Constructors
    public CachedQuery(SelectArgs pSelectArgs, SharedEntitiesCache<TEntity, TEntityDAO> pOwner)
      : base()
    {
      Owner = pOwner;
      SelectArgs = pSelectArgs;
    }
    #endregion
    #region Properties
    /// <summary>Stores the SharedEntitiesCache that owns this object.</summary>
    public SharedEntitiesCache<TEntity, TEntityDAO> Owner { get; private set; }
    /// <summary>Stores the SelectArgs associated with this cache. It has already been cleaned by being passed through PrepareArgs()</summary>
    public SelectArgs SelectArgs { get; private set; }
    #endregion
    #region Methods
    /// <summary>
    /// Rebuilds the key list from scratch. Duplicate entities produce duplicate keys, so the list
    /// length always equals the number of entities enumerated.
    /// </summary>
    public void CreateFromList(IEnumerable<TEntity> pEntitiesToCache)
    {
      // pEntities can contain multiple, identical entities (with the same
      // PKV values.) That is acceptable and our cached query must not fail.
      this.Clear();
      ColumnDescriptors lPKCDs = Owner.PrimaryKeyColumnDescriptors;

      System.Collections.IEnumerator Enumerator = pEntitiesToCache.GetEnumerator();
      PrimaryKeyValues lPKV;
      while (Enumerator.MoveNext())
      {
        TEntity lEntity = (TEntity)Enumerator.Current;

        // In the cache's query hash, we need a list of PKVs. Each PKV must have the same
        // data type as the entity's member variable. So a PKV gets created for this entity.
        lPKV = new PrimaryKeyValues();
        // Keys are built in the order of the owner's primary-key descriptors; later comparisons
        // index both by the same position.
        foreach (ColumnDescriptor lPKCD in lPKCDs)              // loop thru all members of the PKV
        {
          // add the value of that property from the entity
          lPKV.Add(lPKCD.GetValue(lEntity));
        }
        // add that PKV
        this.Add(lPKV);

        // Now add that entity to the core cache for data entities by passing that PKV with the entity and the cache
        Owner.AddToEntitiesCache(lPKV, lEntity, SelectArgs);
      }
    }

    /// <summary>
    /// Returns null when more entities are missing than the owner's RetrieveMissingLimit allows, or
    /// when they cannot be refetched; otherwise returns the entities in cached order.
    /// </summary>
    public IEnumerable<TEntity> GetCachedQuery(SelectArgs pSelectArgs)
    {
      List<TEntity> lEntitiesInCachedSet = new List<TEntity>();
      // First, scan the PKVs for missing entities. None missing? Just use them
      Dictionary<int, PrimaryKeyValues> lMissingPKVs = null;
      int lMissingEntities = 0;
      foreach (PrimaryKeyValues lPKV in this)
      {
        TEntity lEntity = Owner.GetFromEntitiesCache(lPKV, SelectArgs);
        if (lEntity != null)
        { // found it
          lEntitiesInCachedSet.Add(lEntity);
        }
        else
        { // missing
          lMissingEntities++;
          // Gives up early so that a mostly evicted query is not refetched one key at a time.
          if (lMissingEntities > Owner.RetrieveMissingLimit)
            return null;
          if (lMissingPKVs == null)
            lMissingPKVs = new Dictionary<int, PrimaryKeyValues>();

          // The key is the position the placeholder null is about to take, so the refetched entity
          // can be written back into the same slot.
          lMissingPKVs.Add(lEntitiesInCachedSet.Count, lPKV);
          // use null as the placeholder. We'll fill it in with the
          // entity that is retrieved from the database.
          lEntitiesInCachedSet.Add(null);
        }
      }
      if (lMissingPKVs != null)
        return GetMissingEntities(lEntitiesInCachedSet, lMissingPKVs, pSelectArgs);
      else
        return lEntitiesInCachedSet;
    }

    /// <summary>This method is responsible for retrieving the missing entities into the 
    /// list of entities to be returned. </summary>
    /// <param name="pEntities">All the entities within the cached query. Replace
    /// null values with a missing entity.</param>
    /// <param name="pMissingPKVs">A dictionary of the missing entities. The key is the
    /// index in pEntities to replace. The value is the PKV</param>
    /// <returns>The full list of entities. Returning null tells the owner that
    /// caching cannot be done.</returns>
    protected virtual IEnumerable<TEntity> GetMissingEntities(List<TEntity> pEntities, Dictionary<int, PrimaryKeyValues> pMissingPKVs, SelectArgs pSelectArgs)
    {
      // Only ADO-based DAOs can run a raw where clause; any other DAO makes caching unavailable
      // for this request.
      if (Owner.EntityDAO is ADOEntityDAO<TEntity>)
      {
        ADOEntityDAO<TEntity> lADOEntityDAO = (ADOEntityDAO<TEntity>)Owner.EntityDAO;
        // build a WhereClause that lists all of the relevant PKVs that are missing.
        IEnumerable<TEntity> lRetrievedEntities = lADOEntityDAO.SelectUsingWhereClause(
          CreateWhereClauseForMissingEntities(pMissingPKVs)
          );
        // Now replace the missing entities with them.
        if (!ReplaceMissingEntities(pEntities, lRetrievedEntities, pMissingPKVs, pSelectArgs))
          return null;
    
        return pEntities;
      }
      else
        return null;
    }

    /// <summary>Creates a WhereClause that has all of the relevant PKVs that are missing</summary>
    /// <param name="pMissingPKVs"></param>
    /// <returns></returns>
    protected virtual WhereClause CreateWhereClauseForMissingEntities(Dictionary<int, PrimaryKeyValues> pMissingPKVs)
    {
      // Builds "(A=@A_0 AND B=@B_0) OR (A=@A_1 AND B=@B_1)" with one parenthesized group per
      // missing key. For example, two missing keys on a single column Id give "(Id=@Id_0) OR
      // (Id=@Id_1)".
      WhereClause lWhereClause = new WhereClause("");

      ColumnDescriptors lPKCDs = Owner.PrimaryKeyColumnDescriptors;
      int I = 0;
      StringBuilder lClause = new StringBuilder();
      // We need a separate criteria for each missing PKV, so take the
      // PKV's values and make them parameters.
      foreach (int lIndex in pMissingPKVs.Keys)
      {
        if (I > 0)
          lClause.Append(" OR ");
        lClause.Append("(");
        PrimaryKeyValues lPKV = pMissingPKVs[lIndex];

        // We put together a clause that has searches on each PK.
        for (int lPKIndex = 0; lPKIndex < lPKV.Count; lPKIndex++)
        {
          if (lPKIndex > 0)
            lClause.Append(" AND ");

          ColumnDescriptor lColumnDescriptor = lPKCDs[lPKIndex];

          lClause.Append("(");
          lClause.Append(lColumnDescriptor.ColumnName);
          lClause.Append("=");
          // The suffix is the group counter, not the dictionary key, so the names stay unique and
          // sequential however sparse the indexes are.
          string lOurColumnName = "@" + lColumnDescriptor.ColumnName + "_" + I.ToString();
          lClause.Append(lOurColumnName);
          lClause.Append(")");

          WhereClause.DbParameterData lPD = new WhereClause.DbParameterData(lOurColumnName, lColumnDescriptor, lPKV[lPKIndex]);
          lWhereClause.Parameters.Add(lPD);
        }

        lClause.Append(")");
        I++;   // I makes each parameter name unique within the clause
      }

      lWhereClause.Clause = lClause.ToString();

      return lWhereClause;
    }

    /// <summary>Iterates thru pRetrievedEntities and compares the PKVs with those in pMissingPKVs. When it
    /// finds a match, it remplaces the missing entity in pListWithMissingEntities, which is referenced thru
    /// the index in pMissingPKVs</summary>
    /// <param name="pListWithMissingEntities"></param>
    /// <param name="pRetrievedEntities"></param>
    /// <param name="pMissingPKVs"></param>
    /// <returns>False if the list of entities returned by pRetrievedEntities is different than those in pMissingPKVs. E.g, if it fails to retrieve
    /// any entity, causing us to retrieve fewer entities than missing ones.</returns>
    protected virtual bool ReplaceMissingEntities(List<TEntity> pListWithMissingEntities, IEnumerable<TEntity> pRetrievedEntities, Dictionary<int, PrimaryKeyValues> pMissingPKVs, SelectArgs pSelectArgs)
    {
      ColumnDescriptors lPKCDs = Owner.PrimaryKeyColumnDescriptors;

      // Every retrieved entity must match a missing key. One that matches none makes the whole
      // result unusable.
      System.Collections.IEnumerator lEnumerator = pRetrievedEntities.GetEnumerator();
      while (lEnumerator.MoveNext())
      {
        TEntity lEntity = (TEntity)lEnumerator.Current;
        bool lFound = false;
        foreach (KeyValuePair<int, PrimaryKeyValues> lMissingPKV in pMissingPKVs)
        {
          // compare the PKVs
          bool lMatched = true;
          for (int lPKIndex = 0; lPKIndex < lMissingPKV.Value.Count; lPKIndex++)
          {
            // Assumes every key value implements IComparable and is non-null; otherwise this cast
            // or call throws.
            int lCompare = ((IComparable)(lMissingPKV.Value[lPKIndex])).CompareTo(lPKCDs[lPKIndex].GetValue(lEntity));
            if (lCompare != 0)
            {
              lMatched = false;
              break;
            }
          }
          if (lMatched)
          {
            // Fills the placeholder and puts the entity back into the shared cache, so the next
            // read finds it without another query.
            pListWithMissingEntities[lMissingPKV.Key] = lEntity;
            Owner.AddToEntitiesCache(lMissingPKV.Value, lEntity, pSelectArgs);
            lFound = true;
            break;
          }
        }
        if (!lFound)
          return false;
      }

      // A placeholder still empty, such as a row deleted since, or a key listed twice of which
      // only the first slot was filled, fails the whole result too.
      return pMissingPKVs.Keys.All(i => pListWithMissingEntities[i] != null);
    }
    #endregion


  }
}
