using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Agilent.SAPhysics.HMT;

namespace HADS
{
	/// <summary>
	/// Elements are grouped by name prefix, with a list of (suffix, value) pairs for each prefix.
	/// Adding the same name twice keeps both entries.
	/// </summary>
	public class HardwareElementList<T> : System.Collections.Generic.IEnumerable<T>
	{
		private Dictionary <string, List<KeyValuePair<string, T>>> m_HardwareElements;
		private Regex				m_SplitRegex;
		/// <summary>
		/// Counts pairs, not prefixes. Add and Remove keep it in step by hand.
		/// </summary>
		private uint				m_NumberOfEntries;
		
		public HardwareElementList()
		{
			this.m_HardwareElements = new Dictionary <string, List<KeyValuePair<string, T>>>();
			// Only a trailing number counts as a suffix. "Rx_12" splits into "Rx" and "12". "Rx_A"
			// does not match, so it is stored whole under suffix "*".
			this.m_SplitRegex = new Regex("(?<prefix>.+)_(?<suffix>\\d+)$", RegexOptions.IgnoreCase);
			this.m_NumberOfEntries = 0;
		}
		
		public uint Count
		{
			get
			{
				return this.m_NumberOfEntries;
			}
		}
		
		public void Add(string key, T value)
		{
			string [] components = this.SplitKey(key);
			
			List<KeyValuePair<string, T>> suffixList;
			
			m_HardwareElements.TryGetValue(components[0], out suffixList);
			if (suffixList != null)
			{
				suffixList.Add(new KeyValuePair<string, T>(components[1], value));
				m_NumberOfEntries++;
			}
			else
			{
				suffixList = new List<KeyValuePair<string, T>>();
				suffixList.Add(new KeyValuePair<string, T>(components[1], value));
				m_HardwareElements.Add (components[0], suffixList);
				m_NumberOfEntries++;
			}
		}
		
		public bool Remove(string key)
		{
			bool result = false;
			
			string [] components = this.SplitKey(key);
			
			List<KeyValuePair<string, T>>suffixList;
			
			m_HardwareElements.TryGetValue(components[0], out suffixList);
			if (suffixList != null)
			{
				foreach (KeyValuePair<string, T> pair in suffixList)
				{
					if (string.Equals(pair.Key, components[1]))
					{
						// Removes only the first matching pair. Leaving the loop right away keeps
						// the list from changing while it is being enumerated. An emptied prefix
						// list stays in the dictionary.
						suffixList.Remove(pair);
						m_NumberOfEntries--;
						result = true;
						break;
					}
				}
			}
			
			return result;
		}
		
		public void Clear()
		{
			m_HardwareElements.Clear();
			m_NumberOfEntries = 0;
		}
		
		/// <summary>
		/// A key with no numeric suffix picks a default: an entry stored as "*", then
		/// defaultSuffix, then the lowest suffix. If nothing matches, it returns default(T).
		/// </summary>
		public T Get(string key, string defaultSuffix)
		{
			T value = default(T);
			string[] components = new string[2];
			string firstSuffix = null;

			List<KeyValuePair<string, T>> suffixList;

			// check if we have to match the special "*" suffix, when no NumberSuffix has been specified
			m_HardwareElements.TryGetValue(key, out suffixList);
			
			// The whole key is tried first as a prefix, so "Rx" selects a default before any
			// split. A key like "Rx_1" falls through to the exact lookup.
			if (suffixList == null)
			{				
				components = this.SplitKey(key);
				m_HardwareElements.TryGetValue(components[0], out suffixList);			
			}
			else
			{
				components[0] = key;
				components[1] = "*";	
			}
			
			if (suffixList != null)
			{
				if (string.Compare(components[1], "*") == 0)				// to get a "default" suffix
				{
					foreach (KeyValuePair<string, T> pairs in suffixList)	// go through all specified suffix numbers
					{
						string name = pairs.Key;
						if (string.Compare(name, components[1]) == 0)		// the unlikely case where '*' has been primarily specified
						{													// in the Custom configuration file
						  	value = pairs.Value;
							break;
						}
						
						if (defaultSuffix != null && string.Compare(name, defaultSuffix) == 0)
						{
							// specification of default suffix in the XML document can be used (optional)
							// this takes precedence over routine/function logic, which tries to find the lowest suffix number
							value = pairs.Value;
							break;
						}

						if (firstSuffix == null) 
						{
							firstSuffix = name;
							value = pairs.Value;
						}
						else if (CompareSuffix(name, firstSuffix) < 0)
						{
							// try to determine the lowest suffix number in the available list of suffix numbers
							firstSuffix = name;
							value = pairs.Value;
						}
					}
				}      
		        else																// do the "fixed lookup", because "components[1]"
				{																	// has been specified and is != "*"
					foreach (KeyValuePair<string, T> pairs in suffixList)
					{
						if (string.Compare(pairs.Key, components[1]) == 0)
						{
							value = pairs.Value;
							break;
						}
					}
				}
			}

			return value;
		}
		
		// Compares two numeric suffixes by their value, not by their text.
		private static int CompareSuffix(string a, string b)
		{
			string x = a.TrimStart('0');
			string y = b.TrimStart('0');
			if (x.Length != y.Length)
				return x.Length - y.Length;
			return string.CompareOrdinal(x, y);
		}
		
		// return a list of objects based on the generic class being used
		public List<T> GetList(string name)
		{
			List<KeyValuePair<string, T>> suffixList;
			
			// The name must be an exact prefix. A suffixed name returns null, not a one-item list.
			m_HardwareElements.TryGetValue(name, out suffixList);
			
			if (suffixList != null)
			{
				List<T> newList = new List<T>();
				
				foreach (KeyValuePair<string, T> value in suffixList)
				{
					newList.Add(value.Value);
				}

				return newList;
			}

			// Unknown names return null, not an empty list.
			return null;
		}
		
		public bool Contains(string key)
		{
			bool contains = false;
			string [] components = this.SplitKey(key);
			
			List<KeyValuePair<string, T>> suffixList;
			
			m_HardwareElements.TryGetValue(components[0], out suffixList);
			if (suffixList != null)
			{
				foreach (KeyValuePair<string, T> pairs in suffixList)
				{
					// Compares suffix text exactly. A key without a suffix only matches an entry
					// stored as "*".
					if (components[1].Equals(pairs.Key))
					{
						contains = true;
						break;
					}
				}
			}
			
			return contains;
		}
		
		//Only handles single dimension arrays
		public void CopyTo(Array array, int arrayIndex)
		{
			foreach (KeyValuePair<string, List<KeyValuePair<string, T>>> outerPair in m_HardwareElements)
			{
				foreach (KeyValuePair<string, T> innerPair in outerPair.Value)
				{
					// Fills slots in dictionary order with no bounds check. The array needs at
					// least Count slots after arrayIndex.
					array.SetValue(innerPair.Value, arrayIndex++);
				}
			}
		}

		/// <summary>
		/// Returns an IEnumerator that can iterate over all the elements. This method is part of the 
		/// System.Collection::IEnumerable interface.
		/// Usage:
		/// 
		/// LogicalMeasHWFactory factory = mFactory as LogicalMeasHWFactory;
		/// if (factory != null)
		/// {
		/// 	foreach(IHWControlWrapper device in factory.GetDeviceList<IHWControlWrapper>("PathControl"))
		/// 	{
		/// 		// perform customized management of selected wrapper
		/// 	}
		/// }
		/// </summary>
		/// <returns></returns>
		public IEnumerator<T> GetEnumerator ()
		{
			foreach (KeyValuePair<string, List<KeyValuePair<string, T>>> outerPair in m_HardwareElements)
			{
				foreach (KeyValuePair<string, T> innerPair in outerPair.Value)
				{
					yield return innerPair.Value;
				}
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		// This routine parses "key" into its prefix and suffix components
		// If a suffix is not present, GetList will return the "*" as the
		// suffix.
		// Will also handle device names with postfix numbers if specified
		private string [] SplitKey(string key)
		{
			string [] stringList = new string[2];
			
			Match match = this.m_SplitRegex.Match(key);
			
			if (match.Success)
			{
				stringList[0] = match.Result("${prefix}");
				stringList[1] = match.Result("${suffix}");
			}
			else
			{
				stringList[0] = key;
				stringList[1] = "*";
			}
			
			return stringList;
		}
	}
}
