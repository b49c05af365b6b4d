using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace BRATAVIK.Skald
{
	/// <summary>
	/// Resolves Weedheim's props and hands them back as prefabs.
	///
	/// <para>
	/// We keep no reference to Weedheim's assembly. The bong and the joints are found by their item
	/// name through <c>ObjectDB.GetItemPrefab</c>, and the mouth smoke is read by reflection from a
	/// public static field. Every lookup here may miss: without Weedheim nothing resolves and the
	/// revellers simply turn up empty handed.
	/// </para>
	/// </summary>
	internal static class Props
	{
		public const string WeedheimGuid = "MagicMike.Weedheim";
		public const string Bong = "LokisMagicalBong";

		/// <summary>Weedheim's eight joint prefabs, by item name.</summary>
		public static readonly string[] Joints =
		{
			"jointbadger", "jointcherry", "jointdesire", "jointkush",
			"jointlights", "jointmystic", "jointpoison", "jointwidow",
		};

		static bool _probed;
		static GameObject _mouthSmoke;

		/// <summary>Is Weedheim present? Presence only.</summary>
		public static bool Installed => FindWeedheimType() != null;

		/// <summary>The prefab of an ingame item by name, or null when it does not resolve.</summary>
		public static GameObject Item(string name)
		{
			try
			{
				// Both guards sit inside the try so that any throw from the lookup still comes
				// back as null rather than reaching the caller.
				if (string.IsNullOrEmpty(name)) return null;
				if (ObjectDB.instance == null) return null;
				return ObjectDB.instance.GetItemPrefab(name);
			}
			catch (Exception e)
			{
				Safety.Failed("Props.Item", e);
				return null;
			}
		}

		public static bool Has(string name) => Item(name) != null;

		/// <summary>A joint that actually exists, or null. Never counts on all eight being there.</summary>
		public static string RandomJoint(System.Random rng)
		{
			List<string> present = new List<string>();
			// Only joints that resolve right now are candidates, so a partial install still hands
			// out a real prop.
			for (int i = 0; i < Joints.Length; i++) if (Has(Joints[i])) present.Add(Joints[i]);
			if (present.Count == 0) return null;
			return present[rng.Next(present.Count)];
		}

		/// <summary>
		/// Weedheim's mouth smoke, borrowed as artwork. Probed once; the result, found or not, is cached.
		/// </summary>
		public static GameObject MouthSmoke()
		{
			if (_probed) return _mouthSmoke;
			// Set before the lookup, so a miss or a throw is cached as well and the reflection and
			// the warning happen at most once.
			_probed = true;

			try
			{
				Type weedheim = FindWeedheimType();
				if (weedheim == null) return null;

				// The first field name is tried before the second; either one counts only if it
				// holds a GameObject.
				_mouthSmoke = StaticGameObject(weedheim, "spliffMouthSmoke") ?? StaticGameObject(weedheim, "MouthSmoke");
				if (_mouthSmoke == null)
					Safety.Warn("Props.Smoke",
						"Weedheim is installed but its smoke effects could not be read, so the revellers " +
						"smoke without smoke. Everything else still works.");
			}
			catch (Exception e)
			{
				Safety.Failed("Props.MouthSmoke", e);
			}
			return _mouthSmoke;
		}

		static GameObject StaticGameObject(Type type, string field)
			=> type.GetField(field, BindingFlags.Public | BindingFlags.Static)?.GetValue(null) as GameObject;

		static Type FindWeedheimType()
		{
			try
			{
				foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
				{
					string name = assembly.GetName().Name;
					// The name filter is a substring match, so assemblies whose names merely
					// contain the word are also searched for the type.
					if (name.IndexOf("Weedheim", StringComparison.OrdinalIgnoreCase) < 0) continue;

					Type t = assembly.GetType("Weedheim.WeedheimMod", false);
					if (t != null) return t;
				}
			}
			catch { }
			return null;
		}

		/// <summary>
		/// A diagnostic summary of which props resolve, followed by the scenery report.
		/// </summary>
		public static string Report()
		{
			List<string> lines = new List<string>();

			bool installed = Installed;
			lines.Add("Weedheim assembly: " + (installed ? "found" : "NOT found"));
			lines.Add("ObjectDB: " + (ObjectDB.instance != null ? "up" : "not built yet"));
			lines.Add("bong '" + Bong + "': " + (Has(Bong) ? "resolved" : "missing"));

			int present = 0;
			List<string> missing = new List<string>();
			for (int i = 0; i < Joints.Length; i++)
			{
				if (Has(Joints[i])) present++;
				else missing.Add(Joints[i]);
			}
			lines.Add("joints: " + present + " of " + Joints.Length + " resolved" +
				(missing.Count > 0 ? " (missing: " + string.Join(", ", missing.ToArray()) + ")" : ""));
			// This call runs the cached probe, so a report taken before ObjectDB is up can fix the
			// smoke result for the rest of the session.
			lines.Add("mouth smoke: " + (MouthSmoke() != null ? "resolved" : "missing"));

			lines.Add(Scenery.Report());

			return string.Join("\n", lines.ToArray());
		}
	}
}
