using System;
using System.Collections.Specialized;
namespace BRABEVIO.Common.Collections
{
	/// <summary>
	/// Keys may repeat: Add appends, and lookup by key returns the first entry stored under that
	/// key.
	/// </summary>
	public class NameObjectCollection : NameObjectCollectionBase
	{		
		public NameObjectCollection()
		{
		}
		
		
		/// <summary>
		/// Get the value associated with the item in the collection with the specified string key.
		/// </summary>
		public object Item(string key)
		{
			return BaseGet(key);
		}
	
		/// <summary>
		/// Gets the item from the collection at the specified integer index location
		/// </summary>
		public object Item(int index)
		{
			return BaseGet(index);
		}
		
		
		public void Add(String key, object ovalue)
		{
			BaseAdd(key,ovalue);
		}
		
		public void Clear()
		{
			BaseClear();
		}
		
	}
}
