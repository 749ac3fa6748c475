/*
 * Keeps CachedValue objects in a string-keyed dictionary, plus a parallel lru dictionary holding
 * each key's last-access time. Every add, set, successful find or successful get refreshes that
 * key's time to DateTime.Now. RemoveItem and Clear drop the key from both maps. No shown member
 * evicts entries or reads the timestamps, so the cache grows until items are removed or cleared.
 */
using System;
using System.Collections.Generic;

namespace Utility.Cache
{
    [ Serializable()]
    public class Cache
    {
        public const int DEFAULT_MAX_ITEMS = 512;


        private Dictionary<string, CachedValue> entry = new Dictionary<string, CachedValue>();
        public Dictionary<string, DateTime> lru = new Dictionary<string, DateTime>();

        public Cache()
        {
            entry = new Dictionary<string, CachedValue>();
            lru = new Dictionary<string, DateTime>();
        }

        public Cache( int max )
        {
            // max only presizes the two dictionaries; it does not cap the number of entries.
            entry = new Dictionary<string, CachedValue>( max );
            lru = new Dictionary<string, DateTime>( max );
        }


        public void Clear()
        {
            entry.Clear();
            lru.Clear();
        }




        public Dictionary<string, CachedValue> List
        {
            get { return entry; }
            // Replacing the dictionary leaves lru untouched, so the old keys keep their timestamps
            // until removed or cleared.
            set { entry = value; }
        }


        /// <summary>
        /// Adds a value to the cache.
        /// </summary>
        /// <param name="obj">Object to cache.</param>
        public void AddItem( CachedValue obj )
        {
            // Keyed by obj.Key; an existing entry with the same key is replaced, and a null key
            // makes the dictionary throw.
            if( !entry.ContainsKey( obj.Key ) )
                entry.Add( obj.Key, obj );
            else
                entry[ obj.Key ] = obj;


            if( !lru.ContainsKey( obj.Key ) )
                lru.Add( obj.Key, DateTime.Now );
            else
                lru[ obj.Key ] = DateTime.Now;
        }


        public void SetItem( string key, CachedValue obj )
        {
            // Stores under key, which need not equal obj.Key, so GetItem(key) can return a value
            // whose own Key differs.
            entry[ key ] = obj;

            if( !lru.ContainsKey( key ) )
                lru.Add( key, DateTime.Now );
            else
                lru[ key ] = DateTime.Now;
        }



        public bool FindItem( string key )
        {
            if( entry.ContainsKey( key ) )
            {
                // A successful lookup counts as a use and refreshes the time even though no value
                // is returned.
                lru[ key ] = DateTime.Now;
                return true;
            }

            return false;
        }


        /// <summary>
        /// Gets a cached value.
        /// </summary>
        /// <param name="key">Retrieval Key</param>
        /// <returns>Cached Item, or null</returns>
        public CachedValue GetItem( string key )
        {
            if( entry.ContainsKey( key ) )
            {
                lru[ key ] = DateTime.Now;
                return entry[ key ];
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// Removes an entry from cache.
        /// </summary>
        /// <param name="key"></param>
        public void RemoveItem( string key )
        {
            // Dictionary.Remove on a missing key returns false without throwing, so removing an
            // absent key changes nothing.
            entry.Remove( key );

            if( lru.ContainsKey( key ) )
                lru.Remove( key );
        }


    }


    /// <summary>
    /// Holds a cached Key/Value
    /// </summary>
    [ Serializable() ]
    public class CachedValue
    {
        private string key;
        private object val;


        public CachedValue()
        {
            key = "";
            val = null;
        }

        public CachedValue( string newKey, object newValue )
        {
            key = newKey;
            val = newValue;
        }


        public string Key
        {
            get { return key; }
            set { key = value; }
        }
        public object Value
        {
            get { return val; }
            set { val = value; }
        }
    }
}
