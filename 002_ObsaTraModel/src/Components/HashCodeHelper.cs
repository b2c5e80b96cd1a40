/*
 * Combines hash codes by repeated multiply-and-add, counting null values as 0.
 */
using System.Collections.Generic;

namespace ObsaTra.Model.Components
{
	internal class HashCodeHelper
	{
		/// <summary>
		/// For example, Combine(a) gives 17 * 23 + hash(a) = 391 + hash(a).
		/// </summary>
		public static int Combine(params object[] values)
		{
			int hash = 17;
			foreach (var val in values)
				hash = hash * 23 + (val?.GetHashCode() ?? 0);
			return hash;
		}

		/// <summary>
		/// A null list hashes to 0 and an empty one to the seed 19; changing item order changes the
		/// result.
		/// </summary>
		public static int CombineList<T>(IEnumerable<T> list)
		{
			if (list == null) return 0;

			int hash = 19;
			foreach (var item in list)
			{
				hash = hash * 31 + (item?.GetHashCode() ?? 0);
			}
			return hash;
		}
	}
}
