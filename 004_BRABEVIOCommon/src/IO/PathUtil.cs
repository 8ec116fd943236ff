using System; 
using System.IO;

namespace BRABEVIO.Common.IO
{
	public sealed class PathUtil
	{
		#region Path Manipulations 
		/// <summary>
		/// This routine returns the number of "levels" in a given path.  
		/// </summary>
		/// <param name="pathValue">Path to examine.</param>
		/// <returns>Number of levels in the path.</returns>
		public static int NumLevels(string pathValue) 
		{
			// Check if too small
			if (pathValue.Length < 2)
			{
				// Strings of length 0 or 1 have no levels; a null path throws.
				return 0;
			}

			// Check form of path: a drive (X:), or a rooted path (/dir) where there are no drives
			if (pathValue[1] == ':' || pathValue[0] == '/') 
			{
				if (pathValue.Length == 2) 
				{
					// Just the beginning drive specifier
					return 0; 
				} 
				else if (pathValue.Length == 3 && pathValue[2] == '\\') 
				{
					// One char of the form X:\  (minimum path)
					return 0; 
				} 
				else if (pathValue.StartsWith(@"\\"))
				{
					// Strip two leading slashes
					pathValue = pathValue.Substring(2, pathValue.Length - 2); 
				} 
				else if (pathValue.Length >= 2 && pathValue[1] == ':')
				{
					// --OR-- Strip two leading drive chars (skip past ':')
					pathValue = pathValue.Substring(2, pathValue.Length - 2); 
				}

				// Remove any leading slash after drive specifier 
				if (pathValue.StartsWith(@"\")) 
				{
					pathValue = pathValue.Substring(1, pathValue.Length-1); 
				}

				// ASSERTION - Clean path and no host 
				int numLevels=0; 
				int lastOffset=0; 

				// Start continue until you can't
				numLevels = 1; // Basically one layer 
				for (;;) 
				{
					lastOffset = pathValue.IndexOf(@"\",lastOffset); 
					// Stops at "not found" and also at index 0, which cannot occur after the
					// leading slash is removed.
					if (lastOffset <= 0) 
					{
						break; 
					}
					numLevels++; 
					lastOffset++; 
				}
				
				// Return number of levels
				return numLevels;
			} 
			else if (pathValue.StartsWith(@"\\"))
			{
				// Must be hostname 
				int lastOffset = pathValue.IndexOf(@"\", 3); // 0-based index

				// Check if it's just a host: \\host
				if (lastOffset < 0) 
				{
					return 0; 
				}

				// Check if it's of the form \\host\
				if (lastOffset+1<pathValue.Length) 
				{
					int checkOffset = pathValue.IndexOf(@"\", lastOffset+1); 
					if (checkOffset < 0) 
					{
						return 0; 
					}
					// Check if it's of the form \\host\share\
					if (checkOffset + 1 >= pathValue.Length) 
					{
						// "\\host\share\" counts as one level.
						return 1;
					}

					// ASSERTION:  Have \\host\[0 or more "\" steps 
					
					// Start continue until you can't...
					checkOffset++;
					// After the share separator each further separator adds one:
					// "\\host\share\a\b" gives 2.
					int levelCount=1; // Easiest is to create off "1" since it could be "root dir"
					for (;;) 
					{
						checkOffset = pathValue.IndexOf(@"\", checkOffset); 
						if (checkOffset <= 0) 
						{
							break; 
						}
						levelCount++; 
						checkOffset++; 
					}
					return levelCount;
				}
				// \\host\ alone is a host as well
				return 0;
			}

			// Worst case - a filename node, partial pathname fragment, relative path to it 
			return 1; 
		}
#endregion
	}
}
