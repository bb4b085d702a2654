using System;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Caching;

namespace GarlaNia.DataSources.EntityCache
{
  /// <summary>
  /// This class provides an easier way to create a CacheItemPolicy
  /// when using a relative cache duration.
  /// </summary>
  [Serializable]
  public class EntityCacheItemPolicy : CacheItemPolicy
  {
    #region Construction
    public EntityCacheItemPolicy() : base()
    {
    }

    /// <summary>
    /// Creates the policy setting the CacheDuration and its sliding or
    /// absolute expiration.
    /// </summary>
    /// <param name="pCacheDuration">The number of seconds to keep the cache alive</param>
    /// <param name="pSliding">true=sliding expiration, false=absolute expiration</param>
    public EntityCacheItemPolicy (int pCacheDuration, bool pSliding) : base()
    {
      // Throws ArgumentException when pCacheDuration is below 1.
      SetCacheDuration (pCacheDuration, pSliding);
    }

    /// <summary>
    /// Creates the policy setting the absolute expiration to the provided DateTimeOffset.
    /// </summary>
    /// <param name="pAbsoluteExpiration"></param>
    public EntityCacheItemPolicy(DateTimeOffset pAbsoluteExpiration)
      : base()
    {
      AbsoluteExpiration = pAbsoluteExpiration;
    }


    /// <summary>
    /// Assigns the SlidingExpiration to the TimeSpan provided.
    /// </summary>
    /// <param name="pSlidingExpiration"></param>
    public EntityCacheItemPolicy(TimeSpan pSlidingExpiration)
      : base()
    {
      SlidingExpiration = pSlidingExpiration;
    }

    /// <summary>
    /// Creates the policy setting the CacheDuration and its sliding or
    /// absolute expiration and adds a change monitor to the policy.
    /// </summary>
    /// <param name="pCacheDuration">The number of seconds to keep the cache alive</param>
    /// <param name="pSliding">true=sliding expiration, false=absolute expiration</param>
    /// <param name="pChangeMonitor">The change monitor to attach</param>
    public EntityCacheItemPolicy(int pCacheDuration, bool pSliding, ChangeMonitor pChangeMonitor)
      : base()
    {
      SetCacheDuration(pCacheDuration, pSliding);
      // The monitor is added unchecked; a null here reaches the policy as given.
      ChangeMonitors.Add(pChangeMonitor);
    }

    /// <summary>
    /// Creates the policy setting the absolute expiration to the provided DateTime.
    /// </summary>
    /// <param name="pAbsoluteExpiration"></param>
    public EntityCacheItemPolicy(DateTime pAbsoluteExpiration, ChangeMonitor pChangeMonitor)
      : base()
    {
      AbsoluteExpiration = pAbsoluteExpiration;
      ChangeMonitors.Add(pChangeMonitor);
    }


    /// <summary>
    /// Assigns the SlidingExpiration to the TimeSpan provided.
    /// </summary>
    /// <param name="pSlidingExpiration"></param>
    public EntityCacheItemPolicy(TimeSpan pSlidingExpiration, ChangeMonitor pChangeMonitor)
      : base()
    {
      SlidingExpiration = pSlidingExpiration;
      ChangeMonitors.Add(pChangeMonitor);
    }
    #endregion

    #region Methods

    public void SetCacheDuration(int pCacheDuration, bool pSliding)
    {
      // Zero or negative durations are rejected rather than treated as no expiry.
      if (pCacheDuration < 1) throw new ArgumentException("pCacheDuration must be 1 or higher.");
      if (pSliding)
      {
        // Sliding and absolute expiry cannot both be set on one policy, so the other is reset to
        // its "none" value.
        SlidingExpiration = new TimeSpan(0, 0, 0, pCacheDuration);
        AbsoluteExpiration = ObjectCache.InfiniteAbsoluteExpiration;
      }
      else
      {
        // Counted from construction, not from when the item is added; with 60 the item expires 60
        // seconds after this call.
        AbsoluteExpiration = DateTimeOffset.Now.AddSeconds (Convert.ToDouble (pCacheDuration));
        SlidingExpiration = ObjectCache.NoSlidingExpiration;
      }
    }
    #endregion
  }
}
