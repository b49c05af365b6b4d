using System;
using UnityEngine;

namespace BRATAVIK.Skald
{
    /// <summary>
    /// Pieces placed on the title screen for effect, not for a reason.
    ///
    /// A placed piece has every behaviour removed and every collider switched off, so what is left is a
    /// model standing still.
    /// </summary>
    internal static class Scenery
    {
        public const string HotTub = "piece_bathtub";

        /// <summary>
        /// Only the most recent tub is tracked. Placing a second one without calling Clear leaves
        /// the first in the scene, out of reach of Clear.
        /// </summary>
        private static GameObject _tub;

        public static bool TubAlive
        {
            get { return _tub != null; }
        }

        /// <summary>
        /// Found by walking the build piece tables of the items in <c>ObjectDB</c>. A piece that cannot be
        /// found gives null, and the rest of the title screen still appears without it.
        /// </summary>
        public static GameObject Piece(string name)
        {
            try
            {
                if (ObjectDB.instance == null || string.IsNullOrEmpty(name))
                {
                    return null;
                }

                // Returns the first piece with that exact name, searching items in ObjectDB order
                // and pieces in table order.
                foreach (GameObject item in ObjectDB.instance.m_items)
                {
                    if (item == null)
                    {
                        continue;
                    }

                    PieceTable table = item.GetComponent<ItemDrop>()?.m_itemData?.m_shared?.m_buildPieces;
                    if (table == null || table.m_pieces is null)
                    {
                        continue;
                    }

                    foreach (GameObject piece in table.m_pieces)
                    {
                        if (piece != null && piece.name == name)
                        {
                            return piece;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Safety.Failed("Scenery.Piece", ex);
            }

            return null;
        }

        /// <summary>
        /// Places a stripped copy of the hot tub piece at the given position and rotation.
        /// </summary>
        public static GameObject PlaceTub(Vector3 position, Quaternion rotation)
        {
            try
            {
                GameObject prefab = Piece(HotTub);
                if (prefab == null)
                {
                    Safety.Warn("Scenery.NoTub", "could not find '" + HotTub + "' on any piece table, so there is no hot tub. Everything else on the title screen is unaffected.");
                    return null;
                }

                // Instantiate the prefab as a child of an inactive holder so the copy stays asleep while it
                // is stripped, then move it out and activate it, all with network views kept from
                // initialising.
                GameObject holder = new GameObject("SkaldSceneryHolder");
                // Children of an inactive holder do not run Awake or OnEnable. The behaviours are
                // therefore destroyed before any of them has started.
                holder.SetActive(false);

                GameObject tub = null;
                Safety.WithoutZNetInit(() =>
                {
                    tub = UnityEngine.Object.Instantiate(prefab, holder.transform, false);
                    Strip<MonoBehaviour>(tub);
                    foreach (Collider c in tub.GetComponentsInChildren<Collider>(true))
                    {
                        c.enabled = false;
                    }

                    // worldPositionStays is false, so the local position under the holder is
                    // discarded and the position and rotation set next are the only ones that
                    // count.
                    tub.transform.SetParent(null, false);
                    tub.transform.position = position;
                    tub.transform.rotation = rotation;
                    tub.name = "SkaldHotTub";
                    tub.SetActive(true);
                });
                // The copy was moved out of the holder first, so destroying the holder does not
                // take the tub with it.
                UnityEngine.Object.Destroy(holder);

                _tub = tub;
                return tub;
            }
            catch (Exception ex)
            {
                Safety.Failed("Scenery.PlaceTub", ex);
                return null;
            }
        }

        private static void Strip<T>(GameObject go) where T : Component
        {
            foreach (T c in go.GetComponentsInChildren<T>(true))
            {
                // Object.Destroy would run at the end of the frame, leaving the components to wake
                // when the copy is activated inside the same call, so they are removed at once.
                UnityEngine.Object.DestroyImmediate(c);
            }
        }

        public static void Clear()
        {
            if (_tub != null)
            {
                UnityEngine.Object.Destroy(_tub);
            }
            _tub = null;
        }

        public static string Report()
        {
            // This looks the piece up again rather than checking the placed tub, so it reports
            // whether the piece can be found, not whether a tub is standing.
            return "hot tub '" + HotTub + "': " + (Piece(HotTub) != null ? "resolved" : "missing");
        }
    }
}
