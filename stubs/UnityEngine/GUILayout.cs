// Stand-in for UnityEngine.GUILayout and GUILayoutOption: automatic layout stacking controls top to bottom inside areas and scroll views.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class GUILayout
	{
		// A vertical run of controls: its width and the y where the next control goes.
		class Run
		{
			public float width;
			public float height;
			public float cursor;
			public int scrollIndex = -1;
		}

		static readonly Stack<Run> s_Runs = new Stack<Run>();
		// Content size of each scroll view (by order in the frame) from the last frame, for clamping.
		static readonly Dictionary<int, Vector2> s_ScrollContent = new Dictionary<int, Vector2>();
		static int s_ScrollCount;

		public static void BeginArea(Rect screenRect)
		{
			GUI.Sync();
			GUI.PushOffset(new Vector2(screenRect.x, screenRect.y));
			s_Runs.Push(new Run { width = screenRect.width, height = screenRect.height });
		}

		public static void EndArea()
		{
			GUI.Sync();
			if (s_Runs.Count > 0)
				s_Runs.Pop();
			GUI.PopOffset();
		}

		// The view fills the rest of the enclosing run; the position is kept within the content
		// measured last frame, as Unity clamps it.
		public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar, params GUILayoutOption[] options)
		{
			GUI.Sync();
			Run outer = Current();
			float viewWidth = outer.width;
			float viewHeight = System.Math.Max(0f, outer.height - outer.cursor);
			int index = s_ScrollCount++;
			Vector2 content;
			if (s_ScrollContent.TryGetValue(index, out content))
			{
				scrollPosition = new Vector2(
					System.Math.Min(System.Math.Max(scrollPosition.x, 0f), System.Math.Max(content.x - viewWidth, 0f)),
					System.Math.Min(System.Math.Max(scrollPosition.y, 0f), System.Math.Max(content.y - viewHeight, 0f)));
			}
			GUI.PushOffset(new Vector2(-scrollPosition.x, outer.cursor - scrollPosition.y));
			s_Runs.Push(new Run { width = viewWidth, height = viewHeight, scrollIndex = index });
			return scrollPosition;
		}

		public static void EndScrollView()
		{
			GUI.Sync();
			if (s_Runs.Count == 0)
				return;
			Run view = s_Runs.Pop();
			if (view.scrollIndex >= 0)
				s_ScrollContent[view.scrollIndex] = new Vector2(view.width, view.cursor);
			GUI.PopOffset();
			Run outer = Current();
			outer.cursor += view.height;
		}

		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
		{
			GUI.Sync();
			Run run = Current();
			float width = style.fixedWidth > 0f ? style.fixedWidth : run.width;
			float height = style.LayoutHeight(text, width);
			GUI.Label(new Rect(0f, run.cursor, width, height), text, style);
			run.cursor += height;
		}

		// Outside any area the run is the whole screen.
		static Run Current()
		{
			if (s_Runs.Count == 0)
				s_Runs.Push(new Run { width = Screen.width, height = Screen.height });
			return s_Runs.Peek();
		}

		internal static void ResetFrame()
		{
			s_Runs.Clear();
			s_ScrollCount = 0;
		}
	}

	public sealed class GUILayoutOption
	{
	}
}
