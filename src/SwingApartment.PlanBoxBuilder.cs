/*
 * Turns each plan box, a dictionary of sizes in feet, into a built scene piece and sorts it into
 * the enclosing builder's shared lists and counters: obstacles, walls, furniture, panes, props,
 * seats, screens, light fixtures, windows and walkable solids. BuildPlanBox works in a fixed
 * order. It scales the box, trims stair soffits, classifies home detail, then drops lobby clutter
 * and shelled boxes before anything is built. After that it builds the piece and adds colliders,
 * breakable marks, rotation and lights. PlaceFurniture takes lists of the same tuple shape that
 * BuildPlanBox puts in furnNow and adds seats. IsSpawnClear reads the homeObstacles entries that
 * BuildPlanBox writes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    public static partial class SwingApartment
    {
        private sealed partial class PlanBoxBuilder
        {
            /// <summary>
            /// Returns early, building nothing, for non-dictionary input, for lobby clutter and for
            /// shelled boxes. Every later step assumes the piece exists.
            /// </summary>
            internal void BuildPlanBox(object o)
            {
                var d = o as Dictionary<string, object>;
                if (d == null) return;
                // Missing keys give zero size and position; the vertical position is shifted up by
                // apronTop.
                float w = F(d, "w", 0f) * Ft, h = F(d, "h", 0f) * Ft, dd = F(d, "d", 0f) * Ft;
                float x = F(d, "x", 0f) * Ft, y = F(d, "y", 0f) * Ft + apronTop, z = F(d, "z", 0f) * Ft;

                // A tall, deep box of this colour sitting on a stair surface is cut to the one-foot
                // slice under the stair (a soffit), so the flight above no longer blocks the one
                // below.
                if ((int)F(d, "c", 0f) == 0xA9A49C
                    && Mathf.Min(w, dd) >= 3.6315f && h > 2.431f)
                {
                    // The box's top and bottom faces; only the top is matched against the stair
                    // surfaces.
                    float hitTop = y + h * 0.5f, hitBot = y - h * 0.5f;
                    for (int si = 0; si < stairSurfaces.Count; si++)
                    {
                        var s = stairSurfaces[si];
                        // A surface matches when its height (Item5) is within SlabT of the box
                        // top, and the box centre lies inside its half-extents (Item3 on x, Item4
                        // on z) around its centre (Item1, Item2).
                        if (Mathf.Abs(s.Item5 - hitTop) > SlabT) continue;
                        if (Mathf.Abs(x - s.Item1) > s.Item3) continue;
                        if (Mathf.Abs(z - s.Item2) > s.Item4) continue;
                        // The box keeps at most Ft of height under its top. With hitTop 10 and
                        // hitBot 5, the box becomes the slab from 10 - Ft up to 10, re-centred
                        // halfway between those two heights.
                        float newTop = Mathf.Max(hitBot, hitTop - Ft);
                        // If trimming would leave a box 0.01 or thinner, the loop stops and the
                        // box is left as it was; only the first matching surface is ever used.
                        if (newTop <= hitBot + 0.01f) break;
                        y = (hitTop + newTop) * 0.5f;
                        h = hitTop - newTop;
                        soffitTrimmed++;
                        break;
                    }
                }

                // A home detail is a box overlapping the band from SlabT to 14.526 above homeBase,
                // whose smaller footprint side is under 72.63.
                bool homeDetail = home != null
                                  && y + h * 0.5f > homeBase + SlabT && y - h * 0.5f < homeBase + 14.526f
                                  && Mathf.Min(w, dd) < 72.63f;
                if (homeDetail)
                {
                    float ow = w, od = dd;
                    var qq = L(d, "q");
                    // A y quaternion component near ±0.7071 is read as a quarter turn, so width
                    // and depth swap for the footprint. Obstacles hold half-extents, which
                    // IsSpawnClear compares against directly.
                    if (qq != null && qq.Count == 4 && Mathf.Abs(Mathf.Abs(F(qq[1])) - 0.7071f) < 0.05f) { ow = dd; od = w; }
                    (boxFlat != null ? boxFlat.obstacles : homeObstacles).Add(new Vector4(x, z, ow * 0.5f, od * 0.5f));
                    // Tall, thin, non-furniture pieces longer than WinSill are recorded as walls
                    // with full (not half) extents.
                    if (h > 12.105f && Mathf.Min(ow, od) < 3.8736f
                        && Mathf.Min(ow, od) >= SlabT && Mathf.Max(ow, od) > WinSill
                        && F(d, "f", 0f) < 0.5f)
                        (boxFlat != null ? boxFlat.walls : homeWalls).Add(new Vector4(x, z, ow, od));
                    if (F(d, "f", 0f) > 0.5f)
                        (boxFlat != null ? boxFlat.furn : homeFurn).Add(new Vector2(x, z));
                }

                // Opacity defaults to 1, so boxes without "o" count as opaque.
                float opacity = F(d, "o", 1f);
                // Furniture low in the bottom storey and within 14.526 of the lobby axis is
                // counted and never built.
                if (F(d, "f", 0f) > 0.5f && y < apronTop + story * 0.9f
                    && Mathf.Abs(x - lobbyAxisX) < 14.526f)
                {
                    lobbyCleared++;
                    return;
                }
                // Outside the walked storeys and below the roof, see-through panes are set aside as
                // shell glass, and only a few listed colours or overflowing boxes get built;
                // everything else is counted as shelled and dropped.
                if (!IsWalkedStorey(y) && y < roofBaseY)
                {
                    int c0 = (int)F(d, "c", 0f);
                    // The pane lies along the box's longer horizontal side. It is pushed toward
                    // the outer face by half the thickness less 0.04842, on the side given by the
                    // sign of z or x. A box at z = -20 with depth 1 lies along X with n = -1, so
                    // the pane sits at z = -20.45158. Mathf.Sign gives 1 at zero.
                    if (opacity < 0.999f && h > 4.842f
                        && Mathf.Max(w, dd) > 3.6315f)
                    {
                        bool alongX = w >= dd;
                        float n = alongX ? Mathf.Sign(z) : Mathf.Sign(x);
                        float off = Mathf.Min(w, dd) * 0.5f - 0.04842f;
                        float px = alongX ? x : x + n * off, pz = alongX ? z + n * off : z;
                        shellPanes.Add(new ValueTuple<float, float, float, float, float, bool, float>
                            (px, y, pz, alongX ? w : dd, h, alongX, n));
                        allPanes.Add(new ValueTuple<float, float, float, float, float, bool, float>
                            (px, y, pz, alongX ? w : dd, h, alongX, n));
                        shelled++;
                        return;
                    }
                    // Overflow means the box reaches within 2.9052 of the shell's half-extent on
                    // either axis.
                    bool overflow = Mathf.Abs(x) + w * 0.5f > shellHalfX - 2.9052f
                                    || Mathf.Abs(z) + dd * 0.5f > shellHalfZ - 2.9052f;
                    bool tinyGlass = c0 == 0xCABFAD && h <= 0.84735f && w * dd > 293.06207f;
                    // Furniture is always shelled here. Other boxes survive only if they overflow,
                    // are large low panels of one colour, or have one of three listed colours.
                    if (!(overflow || tinyGlass || c0 == 0x8A9098 || c0 == 0xA9A49C || c0 == 0xB9AFA0) || F(d, "f", 0f) > 0.5f)
                    {
                        shelled++;
                        return;
                    }
                }
                // The material comes from colour, "r" (default 0.85), "m", opacity and the
                // emissive flag.
                var mat = PlanMat((int)F(d, "c", 0f), F(d, "r", 0.85f), F(d, "m", 0f), opacity,
                                  F(d, "e", 0f) > 0.5f);
                bool solid = F(d, "s", 0f) > 0.5f;
                // Furniture at least 2.9052 tall is built as a solid named "Furn" even when "s" is
                // not set.
                bool visibleLight = F(d, "f", 0f) > 0.5f && h >= 2.9052f;
                // Glass inside the walked storeys becomes a real glass piece, and only glass near the
                // shell edge is also recorded as a pane.
                bool innerGlass = opacity < 0.999f && IsWalkedStorey(y)
                                  && h > 4.842f
                                  && Mathf.Max(w, dd) > 3.6315f;
                // Inner glass near the shell edge joins allPanes but not shellPanes, using the
                // same outer-face offset as shell panes.
                if (innerGlass && (Mathf.Abs(x) + Mathf.Max(w, dd) * 0.5f > shellHalfX - 2.9052f
                                   || Mathf.Abs(z) + Mathf.Max(w, dd) * 0.5f > shellHalfZ - 2.9052f))
                {
                    bool wideX = w >= dd;
                    float n = wideX ? Mathf.Sign(z) : Mathf.Sign(x);
                    float off = Mathf.Min(w, dd) * 0.5f - 0.04842f;
                    allPanes.Add(new ValueTuple<float, float, float, float, float, bool, float>
                        (wideX ? x : x + n * off, y, wideX ? z + n * off : z, wideX ? w : dd, h, wideX, n));
                }
                // Inner glass takes the real glass material and falls back to the plan material
                // when that returns null; non-solid, non-light boxes become decoration.
                Transform piece = innerGlass
                    ? Solid(boxParent, "Glass~nomerge", RealGlassMat(rootSrc) ?? mat, w, h, dd, x, y, z)
                    : (solid || visibleLight ? Solid(boxParent, visibleLight ? "Furn" : "B", mat, w, h, dd, x, y, z)
                                             : Deco(boxParent, "D", mat, w, h, dd, x, y, z));
                if (F(d, "f", 0f) > 0.5f && !innerGlass)
                {
                    // k is a pseudo-random amount from 0.002 to 0.006 (times Ft / U), fixed by the
                    // box position. Each axis of furniture shrinks by k but never below half its
                    // scale.
                    float k = (0.002f + 0.004f * Mathf.Repeat(Mathf.Sin(x * 12.9898f + y * 78.233f + z * 37.719f) * 43758.5453f, 1f))
                              * Ft / U;
                    Vector3 sc = piece.localScale;
                    piece.localScale = new Vector3(Mathf.Max(sc.x - k, sc.x * 0.5f), Mathf.Max(sc.y - k, sc.y * 0.5f),
                        Mathf.Max(sc.z - k, sc.z * 0.5f));
                }
                bool pieceOfShell = Mathf.Min(w, dd) > 53.262f || h > 26.631f;
                bool pieceBehindGlass = Mathf.Abs(x) + Mathf.Max(w, dd) * 0.5f > shellHalfX - 3.6315f
                                        || Mathf.Abs(z) + Mathf.Max(w, dd) * 0.5f > shellHalfZ - 3.6315f;
                bool chairSearch = F(d, "f", 0f) < 0.5f && h > 12.105f
                                   && Mathf.Min(w, dd) < 3.8736f;
                // True when the piece has a door component or its name contains "Door", ignoring
                // case.
                bool inStairwell = piece != null && (piece.GetComponent<SwingApartmentDoor>() != null
                                                 || piece.name.IndexOf("Door", StringComparison.OrdinalIgnoreCase) >= 0);
                // Only home-detail solids that are not shell-sized, near the shell edge,
                // tall-and-thin or door-like become breakable.
                if (homeDetail && !innerGlass && (solid || visibleLight)
                    && piece != null && !pieceOfShell && !pieceBehindGlass && !chairSearch && !inStairwell)
                {
                    bool light = F(d, "f", 0f) > 0.5f;
                    piece.name = (light ? "Furn" : "Fitting") + "~nomerge";
                    // A chair here is furniture shorter than 3.8736 whose smaller footprint side
                    // exceeds 6.0525.
                    bool chair = light && h < 3.8736f && Mathf.Min(w, dd) > 6.0525f;
                    Vector3 sz = new Vector3(w, h, dd) / U;
                    var st = SwingBreakable.What(mat, sz, chair);
                    SwingBreakable.Mark(piece, mat, st, SwingBreakable.Toughness(sz, st));
                    breakables++;
                }
                if (F(d, "f", 0f) > 0.5f && IsWalkedStorey(y))
                {
                    furnNow.Add(new ValueTuple<Transform, float, float, float, float, float, float>(piece, x, z, w, dd, y - h * 0.5f, y + h * 0.5f));
                    int c0 = (int)F(d, "c", 0f);
                    // lf is the floor under the box bottom. FloorTFt is added before flooring so a
                    // bottom just below a floor line counts as standing on it. With story 10 and
                    // apronTop 0, a bottom at 19.9 gives floor(1.99 + FloorTFt), which is 2 (lf
                    // 20) once FloorTFt is at least 0.01.
                    float lf = apronTop + Mathf.Floor((y - h * 0.5f - apronTop) / story + FloorTFt) * story;
                    float topR = (y + h * 0.5f - lf) / Ft, botR = (y - h * 0.5f - lf) / Ft;
                    float longX = Mathf.Max(w, Mathf.Max(h, dd)) / Ft, shortX = Mathf.Min(w, dd) / Ft;
                    // Small non-solid furniture, no longer than PlanApron feet on any axis and
                    // standing at least 0.7 ft off its floor, becomes a movable prop.
                    if (longX <= PlanApron && shortX >= 0.06f && botR >= 0.7f && !(solid || visibleLight))
                    {
                        piece.name = "Prop~nomerge";
                        piece.gameObject.AddComponent<SwingProp>();
                        props++;
                    }
                    else if (h < 2.9052f && topR >= 0.8f && topR <= 4.5f
                        && w >= 1.9368f && dd >= 1.9368f && piece.GetComponent<Collider>() == null)
                    {
                        var col = piece.gameObject.AddComponent<BoxCollider>();
                        col.size = Vector3.one;
                        if (homeDetail && !pieceBehindGlass)
                        {
                            piece.name = "Furn~nomerge";
                            Vector3 sz = new Vector3(w, h, dd) / U;
                            var st = SwingBreakable.What(mat, sz, false);
                            SwingBreakable.Mark(piece, mat, st, SwingBreakable.Toughness(sz, st));
                            breakables++;
                            SwingPropSupports.Register(col);
                        }
                        else
                        {
                            piece.gameObject.layer = 2;
                            SwingPropSupports.Register(col);
                        }
                    }
                    else if (homeDetail && !pieceBehindGlass && !pieceOfShell && piece.GetComponent<Collider>() == null
                             && Mathf.Max(w, Mathf.Max(h, dd)) > 0.84735f && topR >= 1f)
                    {
                        piece.gameObject.AddComponent<BoxCollider>().size = Vector3.one;
                        piece.name = "Furn~nomerge";
                        Vector3 sz = new Vector3(w, h, dd) / U;
                        var st = SwingBreakable.What(mat, sz, false);
                        SwingBreakable.Mark(piece, mat, st, SwingBreakable.Toughness(sz, st));
                        breakables++;
                    }
                    // Two dark colours, when thin, at least 2.9052 wide and 1.9368 tall, become
                    // screens. An existing breakable mark is retyped to Screen with toughness 1.3.
                    if (c0 == 0x202C33 || c0 == 0x20262B)
                    {
                        if (Mathf.Min(w, dd) <= 0.33894f && Mathf.Max(w, dd) >= 2.9052f && h >= 1.9368f)
                        {
                            piece.gameObject.AddComponent<SwingScreen>();
                            screens++;
                            var b = piece.GetComponent<SwingBreakable>();
                            if (b != null) { b.stuff = SwingBreakable.Stuff.Screen; b.toughness = 1.3f; }
                        }
                    }
                }
                float topFt = (y + h * 0.5f - homeBase) / Ft;
                // Fallback for home details still without a collider: any piece longer than 1.4526
                // on some axis and topping out at least 1 ft above homeBase gets one.
                if (homeDetail && !innerGlass && !pieceOfShell && !pieceBehindGlass && piece != null
                    && piece.GetComponent<Collider>() == null
                    && Mathf.Max(w, Mathf.Max(h, dd)) > 1.4526f && topFt >= 1f)
                {
                    piece.gameObject.AddComponent<BoxCollider>().size = Vector3.one;
                    piece.name = "Fitting~nomerge";
                }
                var q = L(d, "q");
                // Rotation is applied after sizing, so scale and collider stay in the box's local
                // axes.
                if (q != null && q.Count == 4)
                    piece.localRotation = new Quaternion(F(q[0]), F(q[1]), F(q[2]), F(q[3]));
                if (innerGlass)
                {
                    // The glass is configured with its longer horizontal side, in units.
                    Vector3 rx = (w >= dd ? new Vector3(w, 0, 0) : new Vector3(0, 0, dd)) / U;
                    piece.gameObject.AddComponent<SwingApartmentGlass>().Configure(rx);
                    glassPanes++;
                }
                // Thin slabs of large area whose bottom sits 9 to 10.6 ft above homeBase are
                // handed to the lights as ceilings; this is skipped while homeBase is NaN.
                if (!float.IsNaN(homeBase) && piece != null && h <= 1.4526f && w * dd >= 351.67444f)
                {
                    float bottomFt = (y - h * 0.5f - homeBase) / Ft;
                    if (bottomFt > 9f && bottomFt < 10.6f)
                        lights.AddCeiling(piece.GetComponent<Renderer>());
                }
                if (F(d, "e", 0f) > 0.5f)
                {
                    float ex = x, ez = z;
                    // The emitter position is rotated by YawXZ, offset by rootSrc and dropped
                    // 0.9684 below the box centre.
                    YawXZ(ref ex, ref ez);
                    Vector3 at = new Vector3(rootSrc.x + ex, rootSrc.y + y - 0.9684f, rootSrc.z + ez);
                    SwingLightBake.AddEmitter(at, fixtureCol, 520f, 120f, 1.75f);
                    int k = lights.AddFixture(at / U, piece.GetComponent<Renderer>(), null, 0f, 0f);
                    fixtures++;
                    // Fixture records keep the storey base found from one foot below the box
                    // centre.
                    if (IsWalkedStorey(y))
                        fixtureRecs.Add(new ValueTuple<int, Renderer, float, float, float>
                            (k, piece.GetComponent<Renderer>(), x, z,
                             apronTop + Mathf.Floor((y - apronTop - Ft) / story) * story));
                }
                else if (opacity < 0.999f && IsWalkedStorey(y) && h > 4.842f && boxFlat == null)
                {
                    float alongPane = Mathf.Max(w, dd);
                    // The window emitter sits 2 ft outward from the plan centre. A box at the
                    // origin uses Vector2.up instead of normalising a zero vector.
                    var outward = -new Vector2(x, z);
                    if (outward.sqrMagnitude < 0.001f) outward = Vector2.up; else outward.Normalize();
                    float sx = x + outward.x * 2f * Ft, sz2 = z + outward.y * 2f * Ft;
                    YawXZ(ref sx, ref sz2);
                    Vector3 at = new Vector3(rootSrc.x + sx, rootSrc.y + y, rootSrc.z + sz2);
                    // Strength scales with pane length: 19.368 gives 420, 9.684 or less gives 210,
                    // and 38.736 or more gives 840.
                    float strength = 420f * Mathf.Clamp(alongPane / 19.368f, 0.5f, 2f);
                    SwingLightBake.AddEmitter(at, new Color(0.78f, 0.86f, 1.0f), strength, 200f, 1.6f);
                    int k = lights.AddWindow(at / U);
                    windows++;
                    float along = w, acrossXf = dd;
                    // The same quarter-turn test as the obstacles decides whether the window runs
                    // along x.
                    if (q != null && q.Count == 4 && Mathf.Abs(Mathf.Abs(F(q[1])) - 0.7071f) < 0.05f)
                    { along = dd; acrossXf = w; }
                    windowRecs.Add(new ValueTuple<int, float, float, float, bool>(k, x, z, y, along >= acrossXf));
                }

                // Only unrotated solids on walked storeys outside a flat become walkable. The last
                // argument flags low ones, 2.9052 tall or less.
                if (solid) { solidN++; if (q == null && IsWalkedStorey(y) && boxFlat == null) AddWalkSolid(x, y, z, w, h, dd, h <= 2.9052f); }
                else { decoN++; }
            }

            /// Turns low flat-topped furniture into seats: a piece whose top stands 0.9 to 2.1 feet above
            /// its floor, at least 1.4 feet each way and no more than 0.7 feet thick, that either has a
            /// taller narrow piece close beside it or is couch-sized.
            internal void PlaceFurniture(List<ValueTuple<Transform, float, float, float, float, float, float>> among)
            {
                foreach (var c in among)
                {
                    // Tuple fields are piece, x, z, width, depth, bottom and top; the floor is
                    // found as in BuildPlanBox.
                    float lf = apronTop + Mathf.Floor((c.Item6 - apronTop) / story + FloorTFt) * story;
                    float topR = (c.Item7 - lf) / Ft, sizeFt = (c.Item7 - c.Item6) / Ft;
                    float xFt = c.Item4 / Ft, zFt = c.Item5 / Ft;
                    if (topR < 0.9f || topR > 2.1f || xFt < 1.4f || zFt < 1.4f || sizeFt > 0.7f) continue;
                    bool couch = xFt >= 4f && zFt >= 4f;
                    Vector2 seen = Vector2.zero;
                    int picked = 0;
                    foreach (var p in among)
                    {
                        // Neighbours must be other pieces whose bottoms are within 0.8 of a storey
                        // of this one.
                        if (p.Item1 == c.Item1 || Mathf.Abs(p.Item6 - c.Item6) > story * 0.8f) continue;
                        // dx and dz are the gaps between the two footprints, zero where they
                        // overlap, so a neighbour counts only within 0.6 ft.
                        float dx = Mathf.Max(0f, Mathf.Abs(p.Item2 - c.Item2) - (p.Item4 + c.Item4) * 0.5f) / Ft;
                        float dz = Mathf.Max(0f, Mathf.Abs(p.Item3 - c.Item3) - (p.Item5 + c.Item5) * 0.5f) / Ft;
                        if (Mathf.Max(dx, dz) > 0.6f) continue;
                        float overheadR = (p.Item7 - lf) / Ft;
                        float underR = (p.Item6 - lf) / Ft;
                        // A neighbour must rise above the seat top by 0.6 ft (FloorTFt for
                        // couches) and start no more than 0.4 ft above it. Its smaller side must
                        // also be at most 1.3 ft.
                        if (overheadR < topR + (couch ? FloorTFt : 0.6f)
                            || underR > topR + 0.4f) continue;
                        if (Mathf.Min(p.Item4, p.Item5) / Ft > 1.3f) continue;
                        // Summing offsets away from each neighbour gives a facing that points away
                        // from what stands beside the seat.
                        seen += new Vector2(c.Item2 - p.Item2, c.Item3 - p.Item3);
                        picked++;
                    }
                    if (picked == 0 && !couch) continue;
                    // With no neighbours, or offsets that cancel, a couch faces along z if its x
                    // side is the longer, otherwise along x.
                    if (seen.sqrMagnitude < 0.0001f) seen = xFt >= zFt ? Vector2.up : Vector2.right;
                    c.Item1.gameObject.AddComponent<SwingSeat>().Configure(new Vector3(seen.x, 0, seen.y));
                    // A seat replaces any prop behaviour and is renamed.
                    var wasProp = c.Item1.GetComponent<SwingProp>();
                    if (wasProp != null)
                    {
                        UnityEngine.Object.Destroy(wasProp);
                        c.Item1.name = "Seat";
                    }
                    seats++;
                }
            }

            /// <summary>
            /// The point is blocked when it falls inside any home obstacle's half-extents widened
            /// by a.clear on both axes; an empty list always allows it.
            /// </summary>
            internal bool IsSpawnClear(float px, float pz, ref SpawnClearance a)
            {
                foreach (var o in homeObstacles)
                    if (Mathf.Abs(px - o.x) < o.z + a.clear && Mathf.Abs(pz - o.y) < o.w + a.clear) return false;
                return true;
            }

            /// <summary>
            /// a.doorZ switches the plate, label and button between the x and z walls. Each sits a
            /// small fixed depth behind b.px or b.pz, and the label and button are offset along the
            /// wall by fractions of the plate width.
            /// </summary>
            internal void CarButton(int stopIndex, float along, float by, ref ButtonCar a, ref ButtonPlate b)
            {
                float zx = a.doorZ ? b.px - 0.09684f : b.px + along;
                float zz = a.doorZ ? b.pz - along : b.pz - 0.09684f;
                Deco(a.car, "Plate", b.plateMat, a.doorZ ? 0.09684f : b.plateW,
                     b.plateH, a.doorZ ? b.plateW : 0.09684f, zx, by, zz);
                float side = along - b.plateW * 0.24f;
                LabelSmall(a.car, StopLabel(stops[stopIndex], floorCount - 1),
                           a.doorZ ? b.px - 0.21789001f : b.px + side,
                           by, a.doorZ ? b.pz - side : b.pz - 0.21789001f,
                           a.doorZ ? PlanYaw : 0f);
                float offset = along + b.plateW * 0.26f;
                var button = DecoCylinder(a.car, "CarButton" + stopIndex, Metal, b.btnR, 0.14525999f,
                    a.doorZ ? b.px - 0.19368f : b.px + offset, by,
                    a.doorZ ? b.pz - offset : b.pz - 0.19368f, a.doorZ);
                // The button is bound to the lift stop it is built for and labelled with the same
                // text as its plate.
                var sb = button.gameObject.AddComponent<SwingLiftButton>();
                sb.Configure(a.lift, stopIndex);
                sb.SetReachFt(b.reach);
                sb.Label = StopLabel(stops[stopIndex], floorCount - 1);
            }

            /// <summary>
            /// Width, height and thickness default to 3.5 ft, DoorHFt and 0.5 ft. Only y comes from
            /// the dictionary, and it is raised by apronTop like plan boxes.
            /// </summary>
            internal void BuildFlatDoor(Dictionary<string, object> dd, float xFt, float zFt, bool horiz, ref FlatDoorLook a)
            {
                HingedDoor(root, "FlatDoor", xFt * Ft, F(dd, "y", 0f) * Ft + apronTop,
                    zFt * Ft, horiz, F(dd, "w", 3.5f) * Ft, F(dd, "hgt", DoorHFt) * Ft,
                    F(dd, "t", 0.5f) * Ft, a.doorMat, true, false);
            }
        }
    }
}
