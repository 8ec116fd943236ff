/*
 * Reads an RTF template from templatePath and finds the offset of the first "<BRABEVIO" marker.
 * GenerateRTF returns rtfContents, which is still the empty string it was initialized with.
 */
using System;
using System.IO;
using System.Collections;

namespace briberix
{
	/// <summary>
	/// Summary description for CIMSRTF.
	/// </summary>
 
	public class CIMSRTF
	{
		
		private string rtfContents = "";

		private ArrayList Tokens;
		private ArrayList Values;
		private int startPos = 0;
		
		public CIMSRTF(System.Data.DataView dv,string templatePath)
		{
			StreamReader reader = new StreamReader(templatePath);
			string contents = reader.ReadToEnd();
			reader.Close();
			// Without the marker, IndexOf returns -1 and the Substring call throws.
			startPos = contents.IndexOf("<BRABEVIO");									
			string strNewContents = contents.Substring(startPos,contents.Length - startPos);										
		}
		public string GenerateRTF()
		{
			return this.rtfContents;			
		}
	}
}
