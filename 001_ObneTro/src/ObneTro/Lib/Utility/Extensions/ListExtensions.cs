/*
 * Reorders list items in place, either by swapping an item with a neighbour or by moving it to a
 * new index.
 */
namespace ObneTro.Lib.Utility.Extensions
{
	using System.Collections.Generic;
	using UnityEngine;

	public static class ListExtensions
	{

		public static void Move<T>(this IList<T> list, int indexToMove, MoveDirection direction)
		{
			// Up swaps with index-1 and any other direction with index+1, so moving the first item
			// up or the last item down throws.
			if (direction == MoveDirection.Up)
			{
				T tmp = list[indexToMove - 1];
				list[indexToMove - 1] = list[indexToMove];
				list[indexToMove] = tmp;
			}
			else
			{
				T tmp = list[indexToMove + 1];
				list[indexToMove + 1] = list[indexToMove];
				list[indexToMove] = tmp;
			}
		}

		public static void Move<T>(this IList<T> list, int indexToMove, int toIndex)
		{
			T item = list[indexToMove];

			// For example, moving index 3 to 1 in [A,B,C,D] shifts B and C right and gives
			// [A,D,B,C].
			if (indexToMove > toIndex)
			{
				for (int i = indexToMove - 1; i >= toIndex; i--)
				{
					list[i + 1] = list[i];
				}
			}
			else
			{
				for (int i = indexToMove; i < toIndex; i++)
				{
					list[i] = list[i + 1];
				}
			}
			list[toIndex] = item;

		}
	}
}
