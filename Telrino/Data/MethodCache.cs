using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Web;
using System.Web.Caching;

namespace Telrino.Data
{
	/// <summary>
	/// Used for database caching
	/// </summary>
	public class MethodCache
	{
		// configuration flags
		private Cache _cache;
		/// <summary>
		/// Caching is off when the EnableCaching app setting is missing or not a boolean, or when
		/// no cache is given. Callers may also switch it off through Enabled.
		/// </summary>
		private bool _enabled;
		private string _instanceName;
		private string _cacheKey;

		// private static member variables
		private static object _insertLock = new object();

		// available sliding expired options
		public enum SlidingExpiration
		{
			/// <summary>
			/// Indicates that the item should not be cached
			/// </summary>
			None = 0,

			/// <summary>
			/// Indicates that the item should be cached for 1 hours
			/// </summary>
			Default = 1,

			/// <summary>
			/// Indicates that the item should be cached for 20 minutes
			/// </summary>
			Short = 2,

			/// <summary>
			/// Indicates that the item should be cached for 6 hours
			/// </summary>
			Long = 3,

			/// <summary>
			/// Indicates the item should be cached for 1 minute
			/// </summary>
			VeryShort = 4,

			/// <summary>
			/// Indicates the item should be cached for 12 hours
			/// </summary>
			VeryLong = 5
		}

		/// <summary>
		/// Retrieves a static value that determines
		/// if caching is enabled.
		/// </summary>
		public static bool EnableCaching
		{
			get
			{
        try
        {
          // Convert.ToBoolean returns false for a missing setting. Text that is not a boolean
          // throws and is caught.
          return Convert.ToBoolean(ConfigurationManager.AppSettings["EnableCaching"]);
        }
        catch
        {
          return false;
        }
			}
		}

		private MethodCache(Cache cache, string instanceName)
		{
			// set memberReader variables
			_cache = cache;
			_enabled = EnableCaching && (_cache != null);
			_instanceName = instanceName;
		}

		public MethodCache(Cache cache, string instanceName, string method) : this(cache, instanceName)
		{
			// With no instance name the key stays null. Get then calls Cache.Get with a null key,
			// and Insert fails inside the empty catch.
			if ((_cache != null) && (!string.IsNullOrEmpty(instanceName)))
			{
				_cacheKey = BuildCacheKey(instanceName, method, null);
			}
		}

		public MethodCache(Cache cache, string instanceName, string method, string parameter): this(cache, instanceName)
		{
			if ((cache != null) && (!string.IsNullOrEmpty(instanceName)))
			{
				var parameters = new StringCollection();
				parameters.Add(parameter);
				_cacheKey = BuildCacheKey(instanceName, method, parameters);
			}
		}

		public MethodCache(Cache cache, string instanceName, string method, StringCollection parameters) : this(cache, instanceName)
		{
			if ((cache != null) && (!string.IsNullOrEmpty(instanceName)))
			{
				_cacheKey = BuildCacheKey(instanceName, method, parameters);
			}
		}

		/// <summary>
		/// Lets a caller switch caching off for one call by turning the requested expiry into None.
		/// </summary>
		internal static SlidingExpiration GetSlidingExpirationOrNone(bool useCache, SlidingExpiration defaultValue)
		{
			return (useCache) ? defaultValue : SlidingExpiration.None;
		}

		/// <summary>
		/// Builds the key by joining the parts with underscores. For example, instance "A", method
		/// "GetUser" and parameters "5" and "x" give "A_GetUser_5_x". A parameter that contains an
		/// underscore can give the same key as different parameters.
		/// </summary>
		private static string BuildCacheKey(string instanceName, string method, StringCollection parameters)
		{
			var key = instanceName + "_" + method;

			if (parameters != null)
			{
				foreach (var s in parameters)
				{
					key += ("_" + s);
				}
			}

			return key;
		}

		public object Get()
		{
			object cachedResultSet = null;

			if (_enabled && (_cache != null))
			{
				// try to get the cached result set
				cachedResultSet = _cache.Get(_cacheKey);
			}

			return cachedResultSet;
		}

		/// <summary>
		/// Insert an item into the cache
		/// </summary>
		/// <param name="val"></param>
		/// <param name="se"></param>
		public void Insert(object val, SlidingExpiration se)
		{
			// None means the value is never stored. Any failure while storing is ignored, so a
			// call never fails because of the cache.
			if (_enabled && (_cache != null) && (se != SlidingExpiration.None))
			{
                try
                {
                    lock (_insertLock)
                    {
                        TimeSpan expirationTime = CreateTimeSpanFromSlidingExpiration(se);
                        // Absolute expiry is MaxValue, so only the sliding time evicts the item.
                        // Each read restarts that time.
                        _cache.Insert(_cacheKey, val, null, DateTime.MaxValue, expirationTime);
                    }
                }
                catch (Exception)
                {
                }
			}
		}

        /// <summary>
        /// Calculates the sliding expiration time span
        /// </summary>
        /// <param name="se"></param>
        /// <returns></returns>
        private static TimeSpan CreateTimeSpanFromSlidingExpiration(SlidingExpiration se)
        {
            switch (se)
            {
                case SlidingExpiration.VeryLong:
                    return TimeSpan.FromHours(12);
                case SlidingExpiration.Long:
                    return TimeSpan.FromHours(6);
                case SlidingExpiration.Short:
                    return TimeSpan.FromMinutes(20);
                case SlidingExpiration.VeryShort:
                    return TimeSpan.FromMinutes(1);
                case SlidingExpiration.Default:
                default:
                    // Any value not handled above falls back to one hour.
                    return TimeSpan.FromHours(1);
            }
        }

		/// <summary>
		/// Indicates that the method should be cached
		/// </summary>
		public bool Enabled
		{
			get { return _enabled; }
			set { _enabled = value; }
		}

		public string Key
		{
			get { return _cacheKey; }
		}
	}
}
