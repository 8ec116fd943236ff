/*
 * Builds a list of machine names for a Windows network domain in two interchangeable ways behind
 * one list interface. One walks the WinNT directory provider's children, filtered to computer
 * objects. The other walks the Windows network browse tree through the mpr.dll WNet enumeration
 * calls, collecting server names and descending into containers. Each RefreshList empties the list
 * first, and the parameterless form uses a fixed default domain name. Names are added with Add and
 * read back by position with Item.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.DirectoryServices;

namespace BRABEVIO.Common.MachineList
{
	/// <summary>
	/// Object holds the results of a machine pool search.
	/// 
	/// MachinePoll acts as an NT "domain" enumerator class.
	/// </summary>
	public interface IDomainMachineNameList: IList
	{
		void Add(string item);
		string Item(int index);
		void RefreshList();
		void RefreshList(string domainName);
	}

	public class DomainMachineNameListADSI: CollectionBase, IDomainMachineNameList
	{
		public void Add(String item)
		{
			this.List.Add(item);
		}
		public string Item(int index)
		{
			return (string) this.List[index];
		}

		public void RefreshList() 
		{
			RefreshList("CIMSLAB");
		}
		public void RefreshList(string domainName) 
		{
			// Clean out old list...
			this.Clear();

			// Make a new one 
			try 
			{
				DirectoryEntry dir = new DirectoryEntry("WinNT://" + domainName); 
				DirectoryEntries entries = dir.Children; 
				// The schema filter limits the enumerated children to computer objects, so users,
				// groups and other domain objects are not added.
				entries.SchemaFilter.Add("computer"); 
				foreach(DirectoryEntry entry in entries) {
					this.Add(entry.Name);
				}
			} 
			catch (Exception ex) 
			{
				// Empties the list before rethrowing so a failed refresh leaves no partial results
				// behind.
				this.Clear();  
				throw ex;
			}
		}
	}

	public class DomainMachineNameListWin32: CollectionBase, IDomainMachineNameList
	{
		#region Win32 API Interface 
		/// <summary>
		/// Native declarations for the WNet enumeration API. Of the constants, only GLOBALNET
		/// scope, ANY type, ALL and CONTAINER usage, and the SERVER and DOMAIN display types are
		/// used. RESOURCEUSAGE_ALL is 0x13, the CONNECTABLE, CONTAINER and ATTACHED bits together
		/// (0x01 | 0x02 | 0x10).
		/// </summary>
		private sealed class Win32API
		{
			// Scope values 
			public const uint RESOURCE_CONNECTED   =   0x00000001;
			public const uint RESOURCE_GLOBALNET   =   0x00000002;
			public const uint RESOURCE_REMEMBERED  =   0x00000003;
			public const uint RESOURCE_RECENT      =   0x00000004;
			public const uint RESOURCE_CONTEXT     =   0x00000005;

			// Type Values 
			public const uint RESOURCETYPE_ANY     =   0x00000000;
			public const uint RESOURCETYPE_DISK    =   0x00000001;
			public const uint RESOURCETYPE_PRINT   =   0x00000002;
			public const uint RESORUCETYPE_RESERVED=   0x00000008;
			public const uint RESOURCETYPE_UNKNOWN =   0xFFFFFFFF;

			// Usage Values
			public const uint RESOURCEUSAGE_CONNECTABLE=  0x00000001;
            public const uint RESOURCEUSAGE_CONTAINER  =  0x00000002;
			public const uint RESOURCEUSAGE_NOLOCALDEVICE=0x00000004;
			public const uint RESOURCEUSAGE_SIBLING    =  0x00000008;
			public const uint RESOURCEUSAGE_ATTACHED   =  0x00000010;
			public const uint RESOURCEUSAGE_ALL        =  0x00000013;
			public const uint RESOURCEUSAGE_RESERVED    = 0x80000000;

			// Display types values 
			public const uint RESOURCEDISPLAYTYPE_GENERIC= 0x00000000;
			public const uint RESOURCEDISPLAYTYPE_DOMAIN  = 0x00000001;
			public const uint RESOURCEDISPLAYTYPE_SERVER  = 0x00000002;
			public const uint RESOURCEDISPLAYTYPE_SHARE   = 0x00000003;
			public const uint RESOURCEDISPLAYTYPE_FILE    = 0x00000004;
			public const uint RESOURCEDISPLAYTYPE_GROUP   = 0x00000005;
			public const uint RESOURCEDISPLAYTYPE_NETWORK = 0x00000006;
			public const uint RESOURCEDISPLAYTYPE_ROOT    = 0x00000007;
			public const uint RESOURCEDISPLAYTYPE_SHAREADMIN= 0x00000008;
			public const uint RESOURCEDISPLAYTYPE_DIRECTORY = 0x00000009;
			public const uint RESOURCEDISPLAYTYPE_TREE      = 0x0000000A;
			public const uint RESOURCEDISPLAYTYPE_NDSCONTAINER= 0x0000000B;

			/// <summary>
			/// Declared as a class with sequential layout so it can be passed by reference, or as
			/// null for the top of the tree; the field order must match the native structure.
			/// </summary>
			[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
			public class NETRESOURCE 
			{
				public uint dwScope=0;
				public uint dwType=0;
				public uint dwDisplayType=0;
				public uint dwUsage=0;
				[MarshalAs(UnmanagedType.LPTStr)] public string LocalName=null;
				[MarshalAs(UnmanagedType.LPTStr)] public string RemoteName=null;
				[MarshalAs(UnmanagedType.LPTStr)] public string Comment=null;
				[MarshalAs(UnmanagedType.LPTStr)] public string Provider=null;
			};

			[DllImport("mpr.dll", CharSet = CharSet.Auto)]
			public static extern int WNetOpenEnum(uint scope, uint type, uint usage, [In] NETRESOURCE resource, out IntPtr handle);
			[DllImport("mpr.dll", CharSet = CharSet.Auto)]
			public static extern int WNetEnumResource(IntPtr handle, ref int count, IntPtr buffer, ref int size);
			[DllImport("mpr.dll", CharSet = CharSet.Auto)]
			public static extern int WNetCloseEnum(IntPtr handle);
		}
		#endregion

		#region Class Member methods
		public void Add(String item)
		{
			this.List.Add(item);
		}
		public string Item(int index)
		{
			return (string) this.List[index];
		}

		public void RefreshList() 
		{
			RefreshList("CIMSLAB");
		}

		/// <summary>
		/// Walks the browse tree depth-first with an explicit stack instead of recursion. Each pass
		/// opens an enumeration at the top when the stack is empty, otherwise at a popped
		/// container. It then reads entries in batches into one reusable 16 KB buffer and closes
		/// the handle. Any exception is swallowed, so the list may end up partial or empty.
		/// </summary>
		public void RefreshList(string domainName)
		{
			// Clean out old list...
			this.Clear();

			// Make a new one 
			try 
			{
				int r=0;
				// Do the MS Network Enumeration 
				IntPtr handle=IntPtr.Zero;
				Win32API.NETRESOURCE nr;

				// Use a callstack to do recursive calls
				Stack nrStack = new Stack(); 
				IntPtr buffer=IntPtr.Zero;
				int count, size=16384;
				buffer=Marshal.AllocHGlobal(size);
				Type t = typeof(Win32API.NETRESOURCE); 
				int NRsize = Marshal.SizeOf(t);

				// Until no networked shares listed.
				do 
				{

					if (nrStack.Count == 0) 
					{
						r = Win32API.WNetOpenEnum(Win32API.RESOURCE_GLOBALNET, 
							Win32API.RESOURCETYPE_ANY, 
							Win32API.RESOURCEUSAGE_ALL, 
							null, // Start with out first starting pos
							out handle);
					} 
					else 
					{
						nr  = (Win32API.NETRESOURCE)nrStack.Pop(); 
						r = Win32API.WNetOpenEnum(Win32API.RESOURCE_GLOBALNET, 
							Win32API.RESOURCETYPE_ANY, 
							Win32API.RESOURCEUSAGE_ALL, 
							nr,
							out handle);
					}

					//Win32API.WNetEnumResource handle to the resorce to enumerate 
					while(true) 
					{
						// A count of -1 asks for as many entries as fit in the buffer; on return
						// it holds how many were written.
						count = -1;   // Enumerate all the memebers...
						r = Win32API.WNetEnumResource(handle, 
							ref count, 
							buffer, 
							ref size);
						if (r == 259)   // ERROR_NO_MORE_ITEMS
						{
							break;
						}

						// Any other error or an empty batch ends this container's enumeration, but
						// the walk continues with the rest of the stack.
						if (r != 0 || count < 1) 
						{
							Console.WriteLine("Win32API.WNetEnumResource failed {0}", r);
							break;
						}

						// How to get information back out...
						long buffPtr = buffer.ToInt64();
						for (int i=0; i<count; i++)
						{
							// The buffer holds a packed array of NETRESOURCE structures, stepped
							// through by NRsize. PtrToStructure copies each one and its strings
							// into a new managed object, so pushed entries stay valid after the
							// buffer is reused.
							nr = (Win32API.NETRESOURCE)Marshal.PtrToStructure(new IntPtr(buffPtr), t);

							// Only container entries are looked at. Servers are collected by their
							// remote name, domains are descended only when their name matches
							// domainName ignoring case, and every other container is descended.
							if ((nr.dwUsage & Win32API.RESOURCEUSAGE_CONTAINER)==Win32API.RESOURCEUSAGE_CONTAINER) 
							{
								// Check type...
								if (nr.dwDisplayType == Win32API.RESOURCEDISPLAYTYPE_SERVER)
								{
									this.Add(nr.RemoteName);
								} 
								// Of the domains, only the named one is entered.
								else if (nr.dwDisplayType != Win32API.RESOURCEDISPLAYTYPE_DOMAIN || String.Compare(nr.RemoteName, domainName, true) == 0)
								{
									// Container - enumerate over sub network
									nrStack.Push(nr);
								}
							}
							buffPtr += NRsize;
						}
					}

					r = Win32API.WNetCloseEnum(handle);

				} while (nrStack.Count > 0);
			
				Marshal.FreeHGlobal(buffer);
			} 
			catch 
			{/* Never mind if unable to find other machines...*/};
		}
		#endregion
	}
}
