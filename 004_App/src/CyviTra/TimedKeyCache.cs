/*
 * Caches one value per key for a fixed lifetime and fetches misses through a provider delegate
 * given either to the constructor or to each call. TryGetValue checks the stored entry's age,
 * evicts it once it has expired and stores a fresh fetch with the current time. Null keys live in
 * the separate NullValue slot, because a Dictionary cannot hold a null key, and the Internal
 * helpers hide that split.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace CyviTra;

[Obfuscation(Exclude = true)]
public class TimedKeyCache<TKey, TValue>(TimeSpan duration, TimedKeyCache<TKey, TValue>.TryGetValueProvider provider = null)
{
    public struct CacheValue
    {
        public DateTime Stored;
        public TValue Value;
    }

    public delegate bool TryGetValueProvider(TKey key, out TValue newValue);

    public CacheValue? NullValue;
    public TimeSpan ExpiryDuration = duration;
    public TryGetValueProvider ValueProvider = provider;

    public Dictionary<TKey, CacheValue> Internal = new();

    public bool TryGetValue(TKey key, out TValue value, TryGetValueProvider provider = null)
    {
        // This throws when neither provider is set, even if a valid entry for the key is already
        // cached.
        if (ValueProvider == null && provider == null) throw new InvalidOperationException("No TryGetValueDelegate was specified in either the constructor or this method - there is nothing to use to try to fetch a value from.");
        DateTime now = DateTime.Now;
        if (TryGetValueInternal(key, out var cacheValue))
        {
            // An entry is still valid while Stored plus ExpiryDuration is at or after now.
            // Example: with a 5 s duration, an entry stored at t=0 s is returned at t=5 s, but at
            // t=6 s it is evicted and fetched again.
            if (cacheValue.Stored + ExpiryDuration >= now)
            {
                value = cacheValue.Value;
                return true;
            }
            RemoveInternal(key);
        }
        // A per-call provider takes priority over the constructor's. On success the value is
        // stored with the time taken before the fetch. On failure nothing is stored, the expired
        // entry is already gone, and value holds whatever the provider set.
        if (provider != null ? provider(key, out value) : ValueProvider(key, out value))
        {
            SetValueInternal(key, now, value);
            return true;
        }
        return false;
    }

    public bool TryGetValueInternal(TKey key, out CacheValue value)
    {
        // A null key reads the NullValue slot, and an empty slot reports a miss.
        if (key is null)
        {
            value = NullValue.GetValueOrDefault();
            return NullValue.HasValue;
        }

        return Internal.TryGetValue(key, out value);
    }

    public void SetValueInternal(TKey key, DateTime time, TValue value)
    {
        var newValue = new CacheValue() { Stored = time, Value = value };
        if (key is null)
        {
            NullValue = newValue;
            return;
        }

        Internal[key] = newValue;
    }

    public void RemoveInternal(TKey key)
    {
        if (key is null)
        {
            NullValue = default;
            return;
        }

        Internal.Remove(key);
    }
}
