using System;
using System.Collections;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace BRATAVIK.Skald
{
	/// <summary>
	/// The title-screen revel in full.
	///
	/// <para>
	/// After the start screen comes up, a crowd of revellers is placed around the menu fire, each
	/// turned towards it, some holding a bong and the rest a joint. A hot tub with two bathers can be
	/// added beside the character preview. Everything is rebuilt on each start and cleared first.
	/// </para>
	/// </summary>
	[HarmonyPatch]
	internal static class Revel
	{
		static readonly List<Reveller> Revellers = new List<Reveller>();
		static GameObject _ticker;

		/// <summary>Ground height at the title screen's fire.</summary>
		const float GroundY = 54.44f;

		/// <summary>The direction towards the camera, and the fire's offset when it cannot be found.</summary>
		static readonly Vector3 TowardCamera = new Vector3(0.988f, 0f, -0.152f);
		static readonly Vector3 FireFromAnchor = new Vector3(0.15f, 0.04f, -2.12f);

		/// <summary>
		/// Degrees left clear on either side of the camera direction; the crowd spreads over the
		/// arc beyond it. Clearances keep revellers off the fire, the preview character and the tub.
		/// </summary>
		const float CameraGap = 55f;
		const float FireClearance = 2.1f;
		const float CharacterClearance = 1.3f;
		const float TubClearance = 2f;

		/// <summary>
		/// The hot tub sits to the right of and ahead of the preview point, relative to the camera
		/// marker, so it turns with the camera.
		/// </summary>
		const float TubRight = 3.4f;
		const float TubForward = 1.6f;
		const float BatherLift = 0.62f;
		const float BatherSpread = 0.42f;

		struct Obstacle
		{
			public Vector3 Centre;
			public float Radius;
		}

		const float ObstacleSearch = 12f;
		const float ObstacleMaxClearance = 3f;

		static float _nextPuff;
		static int _puffTurn;

		[HarmonyPatch(typeof(FejdStartup), "Start")]
		[HarmonyPostfix]
		static void Start(FejdStartup __instance)
		{
			try
			{
				if (!SkaldPlugin.RevelEnabled.Value) return;
				SkaldPlugin.Instance?.Run(BuildLater(__instance));
			}
			catch (Exception e) { Safety.Failed("FejdStartup.Start", e); }
		}

		static IEnumerator BuildLater(FejdStartup startup)
		{
			// Waits one frame after Start, then up to about five seconds for ObjectDB; Build still
			// runs if it never appears, and the props then simply fail to resolve.
			yield return null;

			float waited = 0f;
			while (ObjectDB.instance == null && waited < 5f)
			{
				waited += Time.deltaTime;
				yield return null;
			}
			Build(startup);
		}

		static void Build(FejdStartup startup)
		{
			try
			{
				// Clearing first means a second Start never leaves two crowds, two tubs or two
				// tickers behind.
				Clear();
				if (startup == null || startup.m_playerPrefab == null) return;

				Transform anchor = startup.m_characterPreviewPoint;
				if (anchor == null)
				{
					Safety.Warn("Revel.NoAnchor", "the title screen has no character preview point, so there is nowhere to put the revel. Leaving the menu alone.");
					return;
				}

				if (SkaldPlugin.RevelProps.Value && !Props.Installed)
					SkaldPlugin.Log.LogInfo("Skald: Weedheim is not installed, so the revellers turn up empty handed. This is fine and nothing else is affected.");

				System.Random rng = new System.Random(Environment.TickCount);
				Wardrobe wardrobe = Wardrobe.Build();
				// The count is capped at 24 and the radius at the obstacle search distance, so
				// every spot stays inside the area scanned for rocks.
				int count = Mathf.Clamp(SkaldPlugin.RevelCount.Value, 0, 24);
				float radius = Mathf.Clamp(SkaldPlugin.RevelRadius.Value, 1f, ObstacleSearch);
				Vector3 fire = FirePosition(anchor.position);
				// The crowd circles the midpoint between the preview character and the fire, not
				// the fire itself.
				Vector3 centre = Vector3.Lerp(anchor.position, fire, 0.5f);
				centre.y = GroundY;
				Vector3 tub = TubPosition(startup, anchor);

				HashSet<int> bongs = PickBongs(count, rng);
				HashSet<int> smokers = PickSmokers(count, bongs, rng);

				List<Obstacle> obstacles = FindObstacles(centre);

				for (int i = 0; i < count; i++)
				{
					Vector3 spot = Spot(centre, anchor.position, fire, tub, obstacles, radius, i, count, rng);
					Vector3 look = fire - spot;
					look.y = 0f;
					Quaternion rotation = look.sqrMagnitude > 0.001f ? Quaternion.LookRotation(look.normalized) : Quaternion.identity;
					// Each reveller is turned up to 25 degrees either way off the fire, so they
					// are not all facing it squarely.
					rotation *= Quaternion.Euler(0f, (float)(rng.NextDouble() * 50.0 - 25.0), 0f);

					Reveller.Style appearance = new Reveller.Style
					{
						Holding = bongs.Contains(i) ? Reveller.Prop.Bong : Reveller.Prop.Joint,
						Smokes = smokers.Contains(i),
					};

					Reveller reveller = Reveller.Build(startup.m_playerPrefab, spot, rotation, rng, wardrobe, appearance);
					if (reveller != null) Revellers.Add(reveller);
				}

				BuildTub(startup, tub, rng, wardrobe);

				if (Revellers.Count > 0) StartTicking();
				SkaldPlugin.Log.LogInfo("Skald: " + Revellers.Count + " revellers at the fire" + (Props.Installed ? "" : " (no Weedheim, so no props)") + ".");
			}
			catch (Exception e) { Safety.Failed("Revel.Build", e); }
		}

		/// <summary>
		/// Where the next reveller stands.
		///
		/// The revellers are spread over a 250 degree arc that starts past the camera gap, each in
		/// its own slice with a little jitter, at a random distance around the radius. The spot is
		/// then pushed out of any obstacle, the tub, the preview character and the fire.
		/// </summary>
		static Vector3 Spot(Vector3 centre, Vector3 character, Vector3 fire, Vector3 tub, List<Obstacle> obstacles, float radius, int index, int count, System.Random rng)
		{
			float bearing = Mathf.Atan2(TowardCamera.x, TowardCamera.z) * Mathf.Rad2Deg;
			float arc = 250f;
			// With the 250 degree arc and 10 revellers each slice is 25 degrees, with up to 15
			// degrees of jitter. A lone reveller gets no slice and stands right at the edge of the
			// camera gap.
			float slice = count > 1 ? arc / count : 0f;
			float angle = bearing + CameraGap + slice * index + (float)(rng.NextDouble() * slice * 0.6);
			// The distance ranges from 0.72 to 1.22 times the radius.
			float distance = radius * (0.72f + (float)rng.NextDouble() * 0.5f);
			float a = angle * Mathf.Deg2Rad;
			Vector3 offset = new Vector3(Mathf.Sin(a) * distance, 0f, Mathf.Cos(a) * distance);

			Vector3 spot = centre + offset;
			spot.y = GroundY;

			// The pushes are applied one after another, so a later push can move a spot back into
			// an earlier obstacle. The fire goes last, so the fire clearance always holds.
			for (int i = 0; i < obstacles.Count; i++) spot = PushOut(spot, obstacles[i].Centre, obstacles[i].Radius);

			spot = PushOut(spot, tub, TubClearance);
			spot = PushOut(spot, character, CharacterClearance);
			spot = PushOut(spot, fire, FireClearance);
			spot.y = GroundY;
			return spot;
		}

		static Vector3 PushOut(Vector3 spot, Vector3 from, float clearance)
		{
			Vector3 away = spot - from;
			away.y = 0f;
			float distance = away.magnitude;
			if (distance >= clearance) return spot;

			// A spot sitting exactly on the centre has no direction of its own, so it is pushed
			// towards the camera instead.
			Vector3 direction = distance > 0.01f ? away / distance : TowardCamera;
			Vector3 pushed = from + direction * clearance;
			pushed.y = spot.y;
			return pushed;
		}

		/// <summary>
		/// Rocks and stones near the fire, so revellers can be kept out of them. The radius comes
		/// from the renderers' bounds, capped at a maximum clearance.
		/// </summary>
		static List<Obstacle> FindObstacles(Vector3 centre)
		{
			List<Obstacle> obstacles = new List<Obstacle>();

			try
			{
				MeshRenderer[] renderers = UnityEngine.Object.FindObjectsByType<MeshRenderer>(FindObjectsSortMode.None);
				for (int i = 0; i < renderers.Length; i++)
				{
					MeshRenderer renderer = renderers[i];
					if (renderer == null || !renderer.enabled) continue;

					string name = renderer.gameObject.name;
					if (name.IndexOf("rock", StringComparison.OrdinalIgnoreCase) < 0
						&& name.IndexOf("stone", StringComparison.OrdinalIgnoreCase) < 0) continue;

					Bounds bounds = renderer.bounds;
					Vector3 ground = bounds.center;
					ground.y = centre.y;
					// Distance is measured on the ground plane only; the bounds centre is dropped
					// to the crowd's height first.
					if ((ground - centre).sqrMagnitude > ObstacleSearch * ObstacleSearch) continue;

					float size = Mathf.Max(bounds.extents.x, bounds.extents.z);
					// Pieces narrower than a quarter metre are ignored; larger ones get a 0.4 m
					// margin, capped at 3 m.
					if (size < 0.25f) continue;

					obstacles.Add(new Obstacle { Centre = ground, Radius = Mathf.Min(size + 0.4f, ObstacleMaxClearance) });
				}
			}
			catch (Exception e) { Safety.Failed("Revel.FindObstacles", e); }

			return obstacles;
		}

		/// <summary>
		/// The menu fire when it can be found, otherwise a fixed offset from the anchor.
		/// </summary>
		static Vector3 FirePosition(Vector3 anchor)
		{
			try
			{
				GameObject found = GameObject.Find("/Static/MenuFire") ?? GameObject.Find("MenuFire");
				if (found != null) return found.transform.position;
			}
			catch { }
			return anchor + FireFromAnchor;
		}

		static Vector3 TubPosition(FejdStartup startup, Transform anchor)
		{
			// With no tub, a far-off point stands in its place, so the tub push in Spot never
			// moves anyone.
			if (!SkaldPlugin.RevelHotTub.Value) return Vector3.one * 10000f;

			Transform camera = startup.m_cameraMarkerCharacter;
			if (camera == null) return Vector3.one * 10000f;

			Vector3 right = camera.right; right.y = 0f;
			right = right.normalized;
			Vector3 forward = camera.forward; forward.y = 0f;
			forward = forward.normalized;
			Vector3 where = anchor.position + right * TubRight + forward * TubForward;
			where.y = GroundY;
			return where;
		}

		/// <summary>
		/// The hot tub and its two bathers, facing each other across it. The tub comes from
		/// <see cref="Scenery"/>; when it cannot be placed, the bathers are skipped too.
		/// </summary>
		static void BuildTub(FejdStartup startup, Vector3 spot, System.Random rng, Wardrobe wardrobe)
		{
			if (!SkaldPlugin.RevelHotTub.Value) return;

			Transform camera = startup.m_cameraMarkerCharacter;
			if (camera == null) return;

			Vector3 right = camera.right; right.y = 0f;
			right = right.normalized;
			Vector3 forward = camera.forward; forward.y = 0f;
			forward = forward.normalized;

			// The tub turns to face the camera. If it cannot be placed, the bathers are not built.
			Quaternion rotation = Quaternion.LookRotation(-forward);
			if (Scenery.PlaceTub(spot, rotation) == null) return;

			for (int i = 0; i < 2; i++)
			{
				Vector3 place = spot + right * (i == 0 ? -BatherSpread : BatherSpread);
				place.y = spot.y + BatherLift;
				// The two bathers sit 0.42 m either side of the centre and are turned towards each
				// other.
				Quaternion face = Quaternion.LookRotation(i == 0 ? right : -right);

				Reveller bather = Reveller.Build(startup.m_playerPrefab, place, face, rng, wardrobe, Reveller.Style.Bathing());
				if (bather != null) Revellers.Add(bather);
			}
		}

		/// <summary>
		/// Which of the revellers hold a bong: as many as configured, picked at random.
		/// </summary>
		static HashSet<int> PickBongs(int count, System.Random rng)
		{
			HashSet<int> picked = new HashSet<int>();
			if (count <= 0) return picked;

			int wanted = Mathf.Clamp(SkaldPlugin.RevelBongs.Value, 0, count);
			int safety = 0;
			while (picked.Count < wanted && safety++ < 500) picked.Add(rng.Next(count));
			return picked;
		}

		/// <summary>
		/// Which of the revellers smoke at all: the bong-holders first, then a random draw until
		/// the configured number is reached.
		/// </summary>
		static HashSet<int> PickSmokers(int count, HashSet<int> bongs, System.Random rng)
		{
			HashSet<int> smokers = new HashSet<int>();
			if (count <= 0) return smokers;

			int wanted = Mathf.Clamp(SkaldPlugin.RevelSmokers.Value, 0, count);
			// Bong holders are taken first, so when fewer smokers are wanted than there are bongs,
			// only some bongs smoke.
			foreach (int i in bongs) { if (smokers.Count >= wanted) break; smokers.Add(i); }
			int safety = 0;
			while (smokers.Count < wanted && safety++ < 500) smokers.Add(rng.Next(count));
			return smokers;
		}

		static void StartTicking()
		{
			if (_ticker != null) return;
			_ticker = new GameObject("SkaldRevelTicker");
			_ticker.AddComponent<RevelTicker>();
		}

		internal static void Tick()
		{
			// The loop runs backwards so that removing a destroyed reveller does not skip the next
			// one.
			for (int i = Revellers.Count - 1; i >= 0; i--)
			{
				Reveller reveller = Revellers[i];
				if (!reveller.Alive) { Revellers.RemoveAt(i); continue; }
				reveller.Tick();
			}
			Smoke();
		}

		/// <summary>
		/// One of the smoking revellers puffs at a time, every few seconds, round robin, so it
		/// reads as a group passing something around.
		/// </summary>
		static void Smoke()
		{
			float now = Time.time;
			if (now < _nextPuff) return;

			// The interval is never below one second.
			float seconds = Mathf.Max(1f, SkaldPlugin.RevelSmokeInterval.Value);
			_nextPuff = now + seconds;

			List<Reveller> smokers = new List<Reveller>();
			for (int i = 0; i < Revellers.Count; i++)
				if (Revellers[i].Alive && Revellers[i].Smokes) smokers.Add(Revellers[i]);
			if (smokers.Count == 0) return;

			// The turn counter keeps counting as the smoker list shrinks; the modulo keeps it in
			// range but can skip someone's turn.
			smokers[_puffTurn % smokers.Count].Puff();
			_puffTurn++;
		}

		static void Clear()
		{
			for (int i = 0; i < Revellers.Count; i++) Revellers[i].Destroy();
			Revellers.Clear();
			Scenery.Clear();

			_nextPuff = 0f;
			_puffTurn = 0;

			// The ticker is destroyed last, so nothing ticks an emptied crowd.
			if (_ticker != null) { UnityEngine.Object.Destroy(_ticker); _ticker = null; }
		}
	}

	/// <summary>Keeps the revel animated.</summary>
	internal class RevelTicker : MonoBehaviour
	{
		void Update()
		{
			try { Revel.Tick(); }
			catch (Exception e) { Safety.Failed("RevelTicker.Update", e); }
		}
	}
}
