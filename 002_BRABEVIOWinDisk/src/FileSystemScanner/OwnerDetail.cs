using System;

namespace BRABEVIO.WinDisk.FileSystemScanner
{
	/// <summary>
	/// Owner detail stores the total file count and total file size by 
	/// NT security account.
	/// Class is a container for the following items.
	///		Domain: Name of the NT security domain.
	/// 	Account:	Name of the NT security account.
	/// </summary>
	public class OwnerDetail
	{
		private string _nameAccount = null;
		private string _nameDomain = null;
		private long _totalFileCount = 0;
		private long _totalFileSize = 0;

		/// <summary>
		/// The default constructor.
		/// </summary>
		public OwnerDetail()
		{
		}

		/// <summary>
		/// The OwnerDetail(string nameDomain, string nameAccount) constructor.
		/// </summary>
		public OwnerDetail(string nameDomain, string nameAccount)
		{
			// Interning makes equal names share one string instance across all OwnerDetail
			// objects. String.Intern throws ArgumentNullException on null, so both names must be
			// non-null.
			_nameDomain =  String.Intern(nameDomain);
			_nameAccount =  String.Intern(nameAccount);
		}
		/// <summary>
		/// Concatenates the Domain and Account, and returns the hash 
		/// value of the string as the hash cide.
		/// </summary>
		public override int GetHashCode()
		{
			// Example: domain D and account A hash as the text D\A, the same text the scanners use
			// as the OwnerDetails key.
			string comp = _nameDomain + @"\" + _nameAccount ;
			return comp.GetHashCode();
		}

		/// <summary>
		/// Specifies the NT security account name.
		/// </summary>
		public string Account
		{
			get{ return(_nameAccount);}
			// Same rule as the constructor: String.Intern rejects null.
			set{ _nameAccount = String.Intern(value);}
		}
		
		/// <summary>
		/// Specifies the NT security domain name.
		/// </summary>
		public string Domain
		{
			get{ return(_nameDomain);}
			set{ _nameDomain = String.Intern(value);}
		}

		/// <summary>
		/// Specifies the total file count for the domain\account combination.
		/// </summary>
		public long TotalFiles
		{
			get{ return(_totalFileCount);}
			set{ _totalFileCount = value;}
		}

		/// <summary>
		/// Specifies the total file size for the domain\account combination.
		/// </summary>
		public long TotalFileSize
		{
			get{ return(_totalFileSize);}
			set{_totalFileSize = value;}
		}



	}
}
