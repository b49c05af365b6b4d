using System;
using UnityEngine;

namespace BRATAVIK.Skald
{
	/// <summary>
	/// One figure in the crowd at the title-screen fire.
	///
	/// <para>
	/// The copy is made from the player prefab, so it is stripped down after instantiation: its
	/// <c>Rigidbody</c> is removed, its animators run in normal update mode and its colliders are
	/// disabled. It is then dressed, set to an emote and given a head position for its smoke.
	/// </para>
	/// </summary>
	internal class Reveller
	{
		static readonly int EmoteTag = Animator.StringToHash("emote");

		struct Emote
		{
			public readonly string Name;
			public readonly bool Loops;
			public readonly int Weight;

			public Emote(string name, bool loops, int weight)
			{
				Name = name;
				Loops = loops;
				Weight = weight;
			}
		}

		/// <summary>
		/// What one reveller holds, or doesn't.
		/// </summary>
		public enum Prop
		{
			None,
			Bong,
			Joint,
		}

		/// <summary>
		/// How one reveller looks and behaves: its prop, whether it smokes, whether it goes without
		/// armour, and an optional fixed emote.
		/// </summary>
		public struct Style
		{
			public Prop Holding;
			public bool Smokes;
			public bool Bare;
			public string Emote;
			public bool EmoteLoops;

			/// <summary>A bather in the hot tub: sitting, no armour, no prop.</summary>
			public static Style Bathing()
			{
				return new Style { Holding = Prop.None, Smokes = false, Bare = true, Emote = "sit", EmoteLoops = true };
			}
		}

		const float MouthDrop = 0.48f;
		const float MouthForward = 0.12f;
		const float PuffBackstop = 30f;

		static readonly Emote[] Emotes = new Emote[]
		{
			new Emote("dance", false, 46),
			new Emote("headbang", false, 14),
			new Emote("cheer", false, 8),
			new Emote("laugh", false, 6),
			new Emote("sit", true, 12),
			new Emote("relax", true, 8),
			new Emote("rest", true, 6),
		};

		GameObject _go;
		Animator _animator;
		Emote _emote;
		Transform _head;
		bool _smokes;

		public bool Alive => _go != null;
		public bool Smokes => _smokes;

		/// <summary>Instantiates, dresses and animates one reveller, or returns null if that could not happen.</summary>
		public static Reveller Build(GameObject prefab, Vector3 position, Quaternion rotation, System.Random rng, Wardrobe wardrobe, Style style)
		{
			if (prefab == null) return null;

			GameObject go = null;
			try
			{
				// Instantiated with network initialisation held off.
				Safety.WithoutZNetInit(() => { go = UnityEngine.Object.Instantiate(prefab, position, rotation); });
				go.name = "SkaldReveller";

				Rigidbody rigidbody = go.GetComponent<Rigidbody>();
				if (rigidbody != null) UnityEngine.Object.Destroy(rigidbody);

				Animator[] animators = go.GetComponentsInChildren<Animator>();
				// Setting every animator to normal update mode ties the animation to ordinary
				// frame updates.
				for (int i = 0; i < animators.Length; i++) animators[i].updateMode = AnimatorUpdateMode.Normal;

				Collider[] colliders = go.GetComponentsInChildren<Collider>();
				// Colliders are disabled rather than destroyed here. Joints instead have theirs
				// destroyed.
				for (int i = 0; i < colliders.Length; i++) colliders[i].enabled = false;

				Reveller reveller = new Reveller
				{
					_go = go,
					_animator = go.GetComponentInChildren<Animator>(),
					_smokes = style.Smokes,
				};

				reveller.Dress(go.GetComponent<Player>(), rng, wardrobe, style);
				reveller.StartEmote(rng, style);
				reveller.FindHead(go);

				return reveller;
			}
			catch (Exception e)
			{
				Safety.Failed("Reveller.Build", e);
				if (go != null) UnityEngine.Object.Destroy(go);
				return null;
			}
		}

		void Dress(Player player, System.Random rng, Wardrobe wardrobe, Style style)
		{
			if (player == null) return;

			VisEquipment vis = player.GetComponent<VisEquipment>();
			if (vis == null) return;

			vis.SetModel(0);
			vis.SetHairItem(Hash(wardrobe.Hair(rng)));
			vis.SetBeardItem(Hash(wardrobe.Beard(rng)));
			vis.SetSkinColor(wardrobe.SkinColor(rng));
			vis.SetHairColor(wardrobe.HairColor(rng));

			if (!style.Bare)
			{
				vis.SetChestItem(Hash(wardrobe.Pick(wardrobe.Chests, rng)));
				vis.SetLegItem(Hash(wardrobe.Pick(wardrobe.Legs, rng)));
				// A helmet is added 35% of the time and a cape 30% of the time; bathers get no
				// armour at all.
				if (rng.Next(100) < 35) vis.SetHelmetItem(Hash(wardrobe.Pick(wardrobe.Helmets, rng)));
				if (rng.Next(100) < 30) vis.SetShoulderItem(Hash(wardrobe.Pick(wardrobe.Capes, rng)), 0, 1);
			}

			HoldProp(vis, style, rng);
		}

		/// <summary>
		/// The prop. A bong goes into the right-hand item slot; a joint, when one resolves, is
		/// attached to the right hand as a bare visual.
		/// </summary>
		void HoldProp(VisEquipment vis, Style style, System.Random rng)
		{
			if (!SkaldPlugin.RevelProps.Value) return;

			switch (style.Holding)
			{
				case Prop.Bong:
					if (!Props.Has(Props.Bong)) return;
					vis.SetRightItem(Hash(Props.Bong), 1);
					return;

				case Prop.Joint:
					break;

				default:
					return;
			}

			string joint = Props.RandomJoint(rng);
			if (joint != null) Attach(vis, joint);
		}

		/// <summary>
		/// Parents a joint to the right hand without the rest of the prefab. The copy is made under
		/// an inactive holder, stripped of behaviours, rigidbodies and colliders, and only then moved
		/// to the hand and activated.
		/// </summary>
		void Attach(VisEquipment vis, string jointName)
		{
			try
			{
				Transform hand = vis.m_rightHand;
				if (hand == null) return;

				GameObject prefab = Props.Item(jointName);
				if (prefab == null) return;

				GameObject holder = new GameObject("SkaldJointHolder");
				// The holder starts inactive, so the instantiated joint's behaviours are stripped
				// before they ever become active.
				holder.SetActive(false);

				Safety.WithoutZNetInit(() =>
				{
					GameObject go = UnityEngine.Object.Instantiate(prefab, holder.transform, false);

					Strip<MonoBehaviour>(go);
					Strip<Rigidbody>(go);
					Collider[] colliders = go.GetComponentsInChildren<Collider>(true);
					for (int i = 0; i < colliders.Length; i++) UnityEngine.Object.DestroyImmediate(colliders[i]);

					// The joint is reparented to the hand before the holder is destroyed;
					// otherwise it would be destroyed along with the holder.
					go.transform.SetParent(hand, false);
					go.transform.localPosition = new Vector3(0.02f, 0.03f, 0.01f);
					go.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
					go.transform.localScale = Vector3.one;
					go.name = "SkaldJoint";
					go.SetActive(true);
				});

				UnityEngine.Object.Destroy(holder);
			}
			catch (Exception e) { Safety.Failed("Reveller.Attach", e); }
		}

		static void Strip<T>(GameObject go) where T : Component
		{
			T[] parts = go.GetComponentsInChildren<T>(true);
			// Removed at once: a deferred Destroy would leave them to wake when the joint goes under the hand.
			for (int i = 0; i < parts.Length; i++) UnityEngine.Object.DestroyImmediate(parts[i]);
		}

		void FindHead(GameObject go)
		{
			Transform head = go.transform.Find("EyePos");
			_head = head != null ? head : go.transform;
		}

		void StartEmote(System.Random rng, Style style)
		{
			// A fixed emote from the style overrides the weighted pick; its weight is unused.
			_emote = style.Emote != null ? new Emote(style.Emote, style.EmoteLoops, 1) : PickEmote(rng);

			if (_animator == null) return;

			if (_emote.Loops)
			{
				_animator.ResetTrigger("emote_stop");
				_animator.SetBool("emote_" + _emote.Name, true);
			}
			else
			{
				_animator.ResetTrigger("emote_stop");
				_animator.SetTrigger("emote_" + _emote.Name);

				// Arrive mid-performance instead of all reaching for their pose together.
				if (_emote.Name == "dance") _animator.Play("Base Layer.Emotes.Dance", 0, (float)rng.NextDouble());
			}
		}

		static Emote PickEmote(System.Random rng)
		{
			int total = 0;
			for (int i = 0; i < Emotes.Length; i++) total += Emotes[i].Weight;

			// The weights add up to 100, so for example a pick of 50 passes dance at 46 and lands
			// on headbang.
			int pick = rng.Next(total);
			for (int i = 0; i < Emotes.Length; i++)
			{
				pick -= Emotes[i].Weight;
				if (pick < 0) return Emotes[i];
			}
			// Reached only if the weights are inconsistent with the total; dance is the fallback.
			return Emotes[0];
		}

		/// <summary>
		/// Restarts a one-shot emote once the animator has left the emote state.
		/// </summary>
		public void Tick()
		{
			if (_go == null || _animator == null) return;

			try
			{
				if (!_emote.Loops && !_animator.IsInTransition(0))
				{
					// A one-shot emote counts as finished when the animator's current state no
					// longer carries the emote tag, and it is then fired again.
					if (_animator.GetCurrentAnimatorStateInfo(0).tagHash != EmoteTag)
					{
						_animator.ResetTrigger("emote_stop");
						_animator.SetTrigger("emote_" + _emote.Name);
					}
				}
			}
			catch (Exception e) { Safety.Failed("Reveller.Tick", e); }
		}

		/// <summary>
		/// A puff of Weedheim's mouth smoke a little below and in front of the head, see
		/// <see cref="Props.MouthSmoke"/>. The copy is destroyed after a fixed backstop time.
		/// </summary>
		public void Puff()
		{
			try
			{
				if (!_smokes || _go == null || _head == null) return;

				GameObject smoke = Props.MouthSmoke();
				if (smoke == null) return;

				Vector3 mouth = _head.position + Vector3.down * MouthDrop + _go.transform.forward * MouthForward;
				Safety.WithoutZNetInit(() =>
				{
					GameObject puff = UnityEngine.Object.Instantiate(smoke, mouth, _go.transform.rotation);
					// The puff is always destroyed after the 30 second backstop, whatever the
					// smoke prefab does on its own.
					UnityEngine.Object.Destroy(puff, PuffBackstop);
				});
			}
			catch (Exception e) { Safety.Failed("Reveller.Puff", e); }
		}

		/// <summary>
		/// Removes the reveller from the scene.
		/// </summary>
		public void Destroy()
		{
			if (_go != null) UnityEngine.Object.Destroy(_go);
			// Clearing the fields makes Alive false at once, without waiting for Unity's deferred
			// destroy.
			_go = null;
			_animator = null;
			_head = null;
		}

		static int Hash(string name)
		{
			// A missing name hashes to 0.
			return string.IsNullOrEmpty(name) ? 0 : name.GetStableHashCode();
		}
	}
}
