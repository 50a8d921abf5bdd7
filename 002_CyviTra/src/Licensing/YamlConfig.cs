/*
 * Reads and writes a YAML document held as nested Dictionary<object, object> maps, addressing
 * values by dotted paths such as "a.b.c". Every accessor repeats one walk: split the path on '.',
 * descend through all segments but the last only while each value found is a map, then inspect the
 * final key. Readers return a default, null or an empty list when a step is missing or has the
 * wrong type, while SetValue and SetIfAbsent create or replace intermediate maps on the way.
 * GetSection wraps a nested map without copying it, so writes through a section change the parent,
 * and ToYaml serializes Data as it stands.
 */
using System.Globalization;
using StringResources;
using YamlDotNet.Serialization;

namespace Licensing
{
	public class YamlConfig
	{
		// Super class for a YAML-based data structure.
		// The member variable Data contains the deserialized YAML, 
		// which is stored as a dictionary of dynamically typed objects.
		public Dictionary<object, object> Data;

		public YamlConfig(string yamlString)
		{
			// Null or empty text gives an empty map without calling the deserializer, so lookups
			// start from an empty map.
			if (string.IsNullOrEmpty(yamlString))
			{
				Data = new Dictionary<object, object>();
				return;
			}
			// Deserialize the YAML string into a dictionary of objects.
			var deserializer = new Deserializer();
			// The root of the text must be a mapping. Path segments are strings, so a key only
			// matches if it is stored as a string equal to the segment.
			Data = deserializer.Deserialize<Dictionary<object, object>>(new StringReader(yamlString));
		}

		/// <summary>
		/// The dictionary is kept by reference, not copied, so the caller's dictionary and this
		/// instance see each other's changes.
		/// </summary>
		public YamlConfig(Dictionary<object, object> yamlDictionary)
		{
			// Build the YAML dictionary directly.
			Data = yamlDictionary;
		}

		public bool HasKey(string key)
		{
			// Check if the key holds a list.
			var value = FindList(key);
			return value != null;
		}

		public List<string> GetStringList(string key)
		{
			// Get value as a list of strings. 
			var list = FindList(key);
			if (list == null)
			{
				return null;
			}
			// Elements become their ToString() text and null elements become
			// StringTable.GetString0(), so the count and order match the YAML list.
			var stringList = new List<string>(list.Count);
			for (int i = 0; i < list.Count; i++)
				stringList.Add(list[i]?.ToString() ?? StringTable.GetString0());
			return stringList;
		}

		/// <summary>
		/// Returns the List&lt;object&gt; at the path, or null when a segment is missing, an
		/// intermediate value is not a map, or the final value is not a List&lt;object&gt;.
		/// </summary>
		public List<object> FindList(string key)
		{
			var keys = key.Split('.');

			// Traverse through each sub-dictionary to get the final key/value.
			int index = 0;
			var currentDict = Data;
			// The loop stops one segment short so that keys[index] then names the final key: for
			// "audio.devices" it enters map "audio" and leaves index at 1, pointing at "devices".
			while (index < keys.Length - 1)
			{
				// Check if the key exists in the current dictionary.
				var value = currentDict.ContainsKey(keys[index]) ? currentDict[keys[index]] : null;
				if (value == null || !(value is Dictionary<object, object>))
				{
					return null;
				}
				currentDict = (Dictionary<object, object>)value;
				index++;
			}

				// Check if key is present and is a list.
			if (!currentDict.ContainsKey(keys[index]) || 
				(!(currentDict[keys[index]] is List<string>) && !(currentDict[keys[index]] is List<object>)))
			{
				return null;
			}

			if (currentDict[keys[index]] is List<object>)
				return (List<object>)currentDict[keys[index]];
			return null;
		}

		public float GetFloat(string key, float defaultValue)
		{
			return (float)GetDouble(key, defaultValue);
		}

		public double GetDouble(string key, double defaultValue)
		{
			var keys = key.Split('.');

			// Traverse through each sub-dictionary to get the final key/value.
			int index = 0;
			object currentDict = Data;
			while (index < keys.Length - 1)
			{
				// Check if the key exists in the current dictionary.
				var value = ((Dictionary<object, object>)currentDict).ContainsKey(keys[index]) ? ((Dictionary<object, object>)currentDict)[keys[index]] : null;
				if (value == null || !(value is Dictionary<object ,object>))
				{
					return defaultValue;
				}
				currentDict = value;
				index++;
			}

			if (!((Dictionary<object, object>)currentDict).ContainsKey(keys[index]))
			{
				return defaultValue;
			}

			// Get value as a double.
			var valueObj = ((Dictionary<object, object>)currentDict)[keys[index]];
			// Boxed numbers are unboxed by their exact type, since a boxed int cannot be cast
			// straight to double; anything else falls back to double.TryParse on its text with the
			// invariant culture, so "2.5" gives 2.5 and "abc" gives defaultValue.
			if (valueObj is double)
			{
				return (double)valueObj;
			}
			if (valueObj is float)
			{
				return (float)valueObj;
			}
			if (valueObj is long)
			{
				return (long)valueObj;
			}
			if (valueObj is int)
			{
				return (int)valueObj;
			}
			if (valueObj != null && double.TryParse(valueObj.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out double result))
			{
				return result;
			}
			return defaultValue;
		}

		/// <summary>
		/// The long is cast unchecked, so values outside the int range wrap: 4294967297 becomes 1.
		/// </summary>
		public int GetInt(string key, int defaultValue)
		{
			return (int)GetLong(key, defaultValue);
		}

		public long GetLong(string key, long defaultValue)
		{
			var keys = key.Split('.');

			// Traverse through each sub-dictionary to get the final key/value.
			int index = 0;
			object currentDict = Data;
			while (index < keys.Length - 1)
			{
				// Check if the key exists in the current dictionary.
				var value = ((Dictionary<object, object>)currentDict).ContainsKey(keys[index]) ? ((Dictionary<object, object>)currentDict)[keys[index]] : null;
				if (value == null || !(value is Dictionary<object, object>))
				{
					return defaultValue;
				}
				currentDict = value;
				index++;
			}

			if (!((Dictionary<object, object>)currentDict).ContainsKey(keys[index]))
			{
				return defaultValue;
			}

			// Get value as a long.
			var valueObj = ((Dictionary<object, object>)currentDict)[keys[index]];
			if (valueObj is long)
			{
				return (long)valueObj;
			}
			if (valueObj is int)
			{
				return (int)valueObj;
			}
			if (valueObj is double)
			{
				// Doubles and floats are truncated toward zero, so 2.9 gives 2; text goes through
				// long.TryParse, which rejects "2.9" and returns defaultValue.
				return (long)(double)valueObj;
			}
			if (valueObj is float)
			{
				return (long)(float)valueObj;
			}
			if (valueObj != null && long.TryParse(valueObj.ToString(), out long result))
			{
				return result;
			}
			return defaultValue;
		}

		/// <summary>
		/// Any stored value, even a list or a map, is turned into text by ToString(); only a
		/// missing path or a null value gives defaultValue.
		/// </summary>
		public string GetString(string key, string defaultValue)
		{
			var obj = GetValue(key, defaultValue);
			if (obj == null)
			{
				return defaultValue;
			}
			return obj.ToString();
		}

		/// <summary>
		/// Returns the stored object as it is, which may be a scalar, a List&lt;object&gt; or a
		/// nested map; a key that is present with a null value returns null rather than
		/// defaultValue.
		/// </summary>
		public object GetValue(string key, object defaultValue)
		{
			var keys = key.Split('.');

			// Traverse through each sub-dictionary to get the final key/value.
			int index = 0;
			object currentDict = Data;
			while (index < keys.Length - 1)
			{
				// Check if the key exists in the current dictionary.
				var value = ((Dictionary<object, object>)currentDict).ContainsKey(keys[index]) ? ((Dictionary<object, object>)currentDict)[keys[index]] : null;
				if (value == null || !(value is Dictionary<object, object>))
				{
					return defaultValue;
				}
				currentDict = value;
				index++;
			}

			if (!((Dictionary<object, object>)currentDict).ContainsKey(keys[index]))
			{
				return defaultValue;
			}
			return ((Dictionary<object, object>)currentDict)[keys[index]];
		}

		public bool HasChild(string key, string value)
		{
			return GetChildKeys(key).Contains(value);
		}

		/// <summary>
		/// A null or empty key lists the root's keys; otherwise the keys of the map at the path are
		/// returned as strings, with null keys as StringTable.GetString0(), and a missing path or a
		/// non-map value gives an empty list.
		/// </summary>
		public List<string> GetChildKeys(string key)
		{
			// Get all keys for the current yaml configuration.
			if (string.IsNullOrEmpty(key))
			{
				var result = new List<string>();
				foreach (var item in Data.Keys)
					result.Add(item?.ToString() ?? StringTable.GetString0());
				return result;
			}

			var keys = key.Split('.');

			// Traverse through each sub-dictionary to get the final key/value.
			int index = 0;
			var currentDict = Data;
			while (index < keys.Length - 1)
			{
				// Check if the key exists in the current dictionary.
				var value = currentDict.ContainsKey(keys[index]) ? currentDict[keys[index]] : null;
				if (value == null || !(value is Dictionary<object, object>))
				{
					return new List<string>();
				}
				currentDict = (Dictionary<object, object>)value;
				index++;
			}

			if (!currentDict.ContainsKey(keys[index]))
			{
				return new List<string>();
			}


			var potentialMap = currentDict[keys[index]];
			if (potentialMap is Dictionary<object, object>)
			{
				var keyCollection = ((Dictionary<object, object>)potentialMap).Keys;
				var result = new List<string>();
				foreach (var item in keyCollection)
					result.Add(item?.ToString() ?? StringTable.GetString0());

				return result;
			}
			if (!(potentialMap is Dictionary<string, object>))
			{
				return new List<string>();
			}

			var results = new List<string>();
			foreach (var item in ((Dictionary<string, object>)potentialMap).Keys)
				results.Add(item?.ToString() ?? StringTable.GetString0());
			return results;
		}

		/// <summary>
		/// An empty key wraps Data itself; otherwise the nested map at the path is wrapped, and a
		/// missing path or a non-map value gives null.
		/// </summary>
		public YamlConfig GetSection(string key)
		{
			// Navigate to the YAML map and wrap it in a new configuration.
			if (string.IsNullOrEmpty(key))
			{
				return new YamlConfig(Data);
			}
			var keys = key.Split('.');

			int index = 0;
			object currentDict = Data;
			while (index < keys.Length - 1)
			{
				var value = ((Dictionary<object, object>)currentDict).ContainsKey(keys[index]) ? ((Dictionary<object, object>)currentDict)[keys[index]] : null;
				if (value == null || !(value is Dictionary<object, object>))
				{
					return null;
				}
				currentDict = value;
				index++;
			}

			if (!((Dictionary<object, object>)currentDict).ContainsKey(keys[index]))
			{
				return null;
			}

			// Get value as a yaml map.
			var valueObj = ((Dictionary<object, object>)currentDict)[keys[index]];
			if (!(valueObj is Dictionary<object, object>))
			{
				return null;
			}
			return new YamlConfig((Dictionary<object, object>)valueObj);
		}

		/// <summary>
		/// Writes only when the final key is absent, so a key present with a null value stays as it
		/// is. On an empty config, SetIfAbsent("a.b", 1) creates map a and stores b = 1; a later
		/// call with 2 leaves 1.
		/// </summary>
		public void SetIfAbsent(string key, object value)
		{
			var keys = key.Split('.');

			int index = 0;
			object currentDict = Data;
			while (index < keys.Length - 1)
			{
				var value2 = ((Dictionary<object, object>)currentDict).ContainsKey(keys[index]) ? ((Dictionary<object, object>)currentDict)[keys[index]] : null;
				// A scalar or list standing where a map is needed is replaced by a new map, so its
				// old value is lost.
				if (value2 == null || !(value2 is Dictionary<object, object>))
				{
					value2 = new Dictionary<object, object>();
					((Dictionary<object, object>)currentDict)[keys[index]] = value2;
				}
				currentDict = value2;
				index++;
			}

			if (!((Dictionary<object, object>)currentDict).ContainsKey(keys[index]))
			{
				((Dictionary<object, object>)currentDict)[keys[index]] = value;
			}
		}
		/// <summary>
		/// Walks and builds the path like SetIfAbsent but always writes; a null value removes the
		/// final key instead of storing null, and intermediate maps created on the way stay even if
		/// they are left empty.
		/// </summary>
		public void SetValue(string key, object value)
		{
			var keys = key.Split('.');

			int index = 0;
			object currentDict = Data;
			while (index < keys.Length - 1)
			{
				var value2 = ((Dictionary<object, object>)currentDict).ContainsKey(keys[index]) ? ((Dictionary<object, object>)currentDict)[keys[index]] : null;
				if (value2 == null || !(value2 is Dictionary<object, object>))
				{
					value2 = new Dictionary<object, object>();
					((Dictionary<object, object>)currentDict)[keys[index]] = value2;
				}
				currentDict = value2;
				index++;
			}

			if (value == null)
				((Dictionary<object, object>)currentDict).Remove(keys[index]);
			else
				((Dictionary<object, object>)currentDict)[keys[index]] = value;
		}
		public string ToYaml()
		{
			var serializer = new Serializer();
			var writer = new StringWriter();
			serializer.Serialize(writer, Data);
			// Get the yaml as a string.
			return writer.ToString();
		}
	}
}
