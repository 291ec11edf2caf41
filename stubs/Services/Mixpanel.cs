// Stand-in for the Mixpanel track endpoint: decodes the base64 JSON event in "data", checks the project token and records the event.
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Services
{
	public sealed class MixpanelServer : Service
	{
		/// <summary>The project token events must carry (the game's placeholder unless a run sets another).</summary>
		public string Token = "YOUR_MIXPANEL_TOKEN";

		public sealed class Event
		{
			public string Name;
			public JsonObject Properties;
		}

		public readonly List<Event> Events = new List<Event>();

		public override string Name { get { return "Mixpanel"; } }
		public override string[] Hosts { get { return new[] { "api.mixpanel.com" }; } }

		/// <summary>Answers "1" for a recorded event, "0" for a refused one, as Mixpanel does.</summary>
		public override Response Handle(Request r)
		{
			if (r.Path != "/track" && r.Path != "/track/") return null;
			// Form decoding, as a web server does: a '+' left bare in the base64 text is a space.
			string data;
			HttpServer.DecodeForm(r.Method == "POST" ? r.Text : r.RawQuery).TryGetValue("data", out data);
			try
			{
				JsonObject e = JsonNode.Parse(Convert.FromBase64String(data ?? "")) as JsonObject;
				JsonObject properties = e?["properties"] as JsonObject;
				string name = e?["event"]?.GetValue<string>();
				if (string.IsNullOrEmpty(name) || properties?["token"]?.GetValue<string>() != Token) return Response.Text(200, "0");
				Events.Add(new Event { Name = name, Properties = properties });
				return Response.Text(200, "1");
			}
			catch (Exception e) when (e is FormatException || e is JsonException || e is InvalidOperationException)
			{
				return Response.Text(200, "0");
			}
		}
	}
}
