// Stand-in for UnityEngine.Application, RuntimePlatform and SystemLanguage: data folder, platform, language, OpenURL and Quit.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
		LinuxPlayer = 13, LinuxEditor = 16, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20
	}

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English,
		Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian,
		Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian,
		Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified,
		ChineseTraditional, Unknown
	}

	public static class Application
	{
		static string dataFolder = "./persistent";
		static readonly List<KeyValuePair<string, Action<string>>> urlHandlers = new List<KeyValuePair<string, Action<string>>>();

		/// <summary>The app's writable folder; created when first asked for.</summary>
		public static string persistentDataPath
		{
			get
			{
				Directory.CreateDirectory(dataFolder);
				return dataFolder;
			}
			set { dataFolder = value; }
		}

		public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		public static bool isPlaying { get { return true; } }

		/// <summary>Set by Quit; the player ends when it sees it.</summary>
		public static bool isQuitRequested;

		/// <summary>URLs starting with the prefix are handed to the handler (the longest matching
		/// prefix wins) after being printed and recorded.</summary>
		public static void RegisterUrlHandler(string prefix, Action<string> handler)
		{
			urlHandlers.Add(new KeyValuePair<string, Action<string>>(prefix, handler));
		}

		public static void OpenURL(string url)
		{
			Console.WriteLine("OpenURL: " + url);
			Action<string> handler = null;
			int best = -1;
			foreach (var entry in urlHandlers)
			{
				if (url != null && url.StartsWith(entry.Key, StringComparison.Ordinal) && entry.Key.Length > best)
				{
					best = entry.Key.Length;
					handler = entry.Value;
				}
			}
			if (handler != null)
				handler(url);
		}

		public static void Quit()
		{
			isQuitRequested = true;
		}
	}
}
