using System;
using System.Collections.Specialized; 

namespace BRABEVIO.Common.IO.CSRParser
{
	/// <summary>
	/// Represents a single identifier field.  
	/// Identifiers are name/value pairs of strings.
	/// </summary>
	public class CSRIdentifier : ICloneable
	{
		#region Member Variables
		private string	_name = null;
		private string	_value = null;
		#endregion 

		//Ctor
		public CSRIdentifier() {}
		public CSRIdentifier(string identName, string identValue) 
		{
			_name = identName;
			_value = identValue;
		}

		#region Properties 
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}
		public string Value
		{
			get { return _value; }
			set { _value = value; }
		}
		#endregion Properties

		#region Methods
		//
		// Create and return a copy of this object.
		//
		// RETURN: new copy of this object. 
		public Object Clone() 
		{
			// Makes a new identifier holding the same Name and Value strings.
			return new CSRIdentifier(Name, Value);
		}
		#endregion 
	}

	/// <summary>
	/// Support for storage of identifiers.
	/// </summary>
	public class CSRIdentifierCollection : NameObjectCollectionBase, ICloneable
	{
		/// <summary>
		/// Keyed by Name; NameObjectCollectionBase allows duplicate keys, so repeated names are all
		/// kept and only index access reaches them all.
		/// </summary>
		public void Add(CSRIdentifier csrIdent)
		{
			BaseAdd(csrIdent.Name, csrIdent);
		}

		public void Clear()
		{
			while (Count > 0)
			{
				BaseRemoveAt(0);
			}
			BaseClear();
		}

		//
		// Create and return a copy of this object.
		//
		// RETURN: new copy of this object. 
		public Object Clone() 
		{
			// Each identifier is cloned in order, so the copy keeps the original's index order.
			CSRIdentifierCollection newCloneCsrIdentCollection  = new CSRIdentifierCollection();
			for (int i=0; i<Count; i++) 
			{
				newCloneCsrIdentCollection.Add(Item(i).Clone() as CSRIdentifier);
			}
			return newCloneCsrIdentCollection;
		}

		public CSRIdentifier Item(int idx)
		{
			return (CSRIdentifier)(BaseGet(idx));
		}
	}
}
