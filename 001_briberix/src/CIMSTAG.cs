/*
 * Declares CIMSTAG, a class with only an empty constructor.
 */
namespace briberix
{
	/// <summary>
	/// Summary description for CIMSTAG.
	/// </summary>
	public class CIMSTAG
	{		

		public CIMSTAG()
		{
		}
	}
}
