using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// MaxRects bin packing: the bin's free space is kept as a list of maximal, possibly overlapping
/// free rectangles. A rectangle is scored against them, then placed, which splits every free
/// rectangle it overlaps and drops those contained in others.
/// </summary>
public class MaxRectsBinPack
{
	public enum FreeRectChoiceHeuristic
	{
		/// <summary>
		/// Prefer the free rectangle whose shorter leftover side is smallest; ties go to the smaller
		/// longer leftover side.
		/// </summary>
		RectBestShortSideFit
	}

	private bool allowRotations;
	private List<Rect> freeRectangles = new List<Rect>();

	public MaxRectsBinPack(int width, int height, bool allowRotations)
	{
		this.allowRotations = allowRotations;
		freeRectangles.Add(new Rect(0, 0, width, height));
	}

	/// <summary>
	/// Where a width x height rectangle would go, without placing it. A turned fit comes back with
	/// width and height swapped. When it fits nowhere both scores are int.MaxValue and the rect is
	/// empty.
	/// </summary>
	public Rect ScoreRect(int width, int height, FreeRectChoiceHeuristic method, ref int score1, ref int score2)
	{
		score1 = int.MaxValue;
		score2 = int.MaxValue;
		Rect bestNode = new Rect();
		for (int i = 0; i < freeRectangles.Count; i++)
		{
			Rect free = freeRectangles[i];
			if (free.width >= width && free.height >= height)
				ScoreNode(free, width, height, ref bestNode, ref score1, ref score2);
			if (allowRotations && free.width >= height && free.height >= width)
				ScoreNode(free, height, width, ref bestNode, ref score1, ref score2);
		}
		if (bestNode.height == 0)
		{
			score1 = int.MaxValue;
			score2 = int.MaxValue;
		}
		return bestNode;
	}

	private static void ScoreNode(Rect free, int width, int height, ref Rect bestNode, ref int bestShortSideFit, ref int bestLongSideFit)
	{
		int leftoverHoriz = (int)free.width - width;
		int leftoverVert = (int)free.height - height;
		int shortSideFit = Mathf.Min(leftoverHoriz, leftoverVert);
		int longSideFit = Mathf.Max(leftoverHoriz, leftoverVert);
		if (shortSideFit < bestShortSideFit || (shortSideFit == bestShortSideFit && longSideFit < bestLongSideFit))
		{
			bestNode = new Rect(free.x, free.y, width, height);
			bestShortSideFit = shortSideFit;
			bestLongSideFit = longSideFit;
		}
	}

	/// <summary>
	/// Places a rect returned by ScoreRect.
	/// </summary>
	public void PlaceRect(Rect node)
	{
		int count = freeRectangles.Count;
		for (int i = 0; i < count; i++)
		{
			if (SplitFreeNode(freeRectangles[i], node))
			{
				freeRectangles.RemoveAt(i);
				i--;
				count--;
			}
		}
		PruneFreeList();
	}

	// Adds the parts of free not covered by used; false when they don't overlap.
	private bool SplitFreeNode(Rect free, Rect used)
	{
		if (used.x >= free.x + free.width || used.x + used.width <= free.x ||
			used.y >= free.y + free.height || used.y + used.height <= free.y)
			return false;

		if (used.x < free.x + free.width && used.x + used.width > free.x)
		{
			if (used.y > free.y && used.y < free.y + free.height)
			{
				Rect newNode = free;
				newNode.height = used.y - newNode.y;
				freeRectangles.Add(newNode);
			}
			if (used.y + used.height < free.y + free.height)
			{
				Rect newNode = free;
				newNode.y = used.y + used.height;
				newNode.height = free.y + free.height - (used.y + used.height);
				freeRectangles.Add(newNode);
			}
		}

		if (used.y < free.y + free.height && used.y + used.height > free.y)
		{
			if (used.x > free.x && used.x < free.x + free.width)
			{
				Rect newNode = free;
				newNode.width = used.x - newNode.x;
				freeRectangles.Add(newNode);
			}
			if (used.x + used.width < free.x + free.width)
			{
				Rect newNode = free;
				newNode.x = used.x + used.width;
				newNode.width = free.x + free.width - (used.x + used.width);
				freeRectangles.Add(newNode);
			}
		}
		return true;
	}

	// Drops every free rectangle that lies inside another.
	private void PruneFreeList()
	{
		for (int i = 0; i < freeRectangles.Count; i++)
		{
			for (int j = i + 1; j < freeRectangles.Count; j++)
			{
				if (IsContainedIn(freeRectangles[i], freeRectangles[j]))
				{
					freeRectangles.RemoveAt(i);
					i--;
					break;
				}
				if (IsContainedIn(freeRectangles[j], freeRectangles[i]))
				{
					freeRectangles.RemoveAt(j);
					j--;
				}
			}
		}
	}

	private static bool IsContainedIn(Rect a, Rect b)
	{
		return a.x >= b.x && a.y >= b.y && a.x + a.width <= b.x + b.width && a.y + a.height <= b.y + b.height;
	}
}
