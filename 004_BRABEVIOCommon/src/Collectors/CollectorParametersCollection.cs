/*
 * Holds the CollectorParameters that CollectorParametersInitializer builds: one entry from the
 * command line, or one per matching active XML collector instance.
 */
using System;
using System.Collections;
using BRABEVIO.Common.Collections;

namespace BRABEVIO.Common.Collectors
{
	public class CollectorParametersCollection : CollectionBase
	{
		public CollectorParametersCollection()
		{
		}

		public CollectorParameters Item(int Index)
		{
			return (CollectorParameters) base.List[Index];
		}


		public void Add(CollectorParameters cp)
		{
			base.List.Add(cp);
		}


		public void Remove(int index)
		{
			base.List.RemoveAt(index);
		}
	}
}
