/*
 * Builds a whole apartment tower under `root` from the plan asset's dictionaries (boxes, doors,
 * lifts, stops, home, bounds). It returns false before touching any state when there is no plan or
 * the box list is missing or empty. Otherwise it runs its passes in order: it resets the static
 * per-build state, collects stair surfaces, builds every box, then dressing and furniture, wires
 * the light switches, finds the home spawn, builds the lift cars and then the doors and landing
 * doors, and finishes with the lobby, the stair audit and, for a room tower, the room flats. The
 * passes talk through shared static fields, so their order matters. The box pass fills
 * `_fixtureRecs` before the switch wiring reads it, and every car is registered in `liftsById`
 * before the landing doors look cars up by shaft id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    public static partial class SwingApartment
    {
        /// <summary>Build the tower from the plan asset.</summary>
        /// <param name="root">Parent of the tower; its local rotation is set to the plan's yaw here.</param>
        /// <param name="rootSrc">The parent's source-unit position.</param>
        /// <param name="apronTop">Source-unit Y of the apron; every plan height is lifted onto it.</param>
        /// <returns>False when there is no plan or it holds no boxes.</returns>
        private static bool BuildFromPlan(Transform root, Vector3 rootSrc, float apronTop)
        {
            var plan = Plan;
            if (plan == null) return false;
            // This is the first point where anything can fail. Returning here happens before any
            // static field is reset, so a failed call leaves the previous build's state as it was.
            var boxes = L(plan, "boxes");
            if (boxes == null || boxes.Count == 0) return false;

            // A fresh visit rebuilds: the flats and openings were
            // destroyed with the old tree, so the queue must not point
            // at the last tree's renderers.
            _flatSteps  = null;
            _roomFlats.Clear();
            _flatOpenings.Clear();
            _flatQueue.Clear();
            _flatBuilding  = null;
            _flatBuildingFor = null;

            // A room tower needs both `_flatsWanted` and a "home" entry. Only then are shut leaves
            // on the home floor recorded and the room-flat pass at the end run.
            var roomTower = _flatsWanted && D(plan, "home") != null;
            var planDoorList = L(plan, "doors");
            if (roomTower)
            {
                // For a room tower the door list becomes a separate copy of the plan's list, and a
                // missing list becomes an empty one. That copy is what `_planDoors` and
                // `PrepareRoomFlats` receive later.
                planDoorList = new List<object>(planDoorList ?? new List<object>());
            }

            var story  = F(plan, "storyFt", 10.3f) * Ft;
            // A missing home floor gives -1. The `>= 0` check below keeps it out of the stops, but
            // `_hisBaseY` and `_wireBaseY` are still computed from it, which puts them one storey
            // below `apronTop`.
            var homeFloor  = (int)F(plan, "homeFloor", -1f);
            // Clamped so a plan with a missing or zero floor count still counts one storey; this
            // feeds `roofFloor`'s default and the stop labels.
            var floorCount = Mathf.Max(1, (int)F(plan, "floors", 1f));

            // The storeys the lifts stop at: the plan's list, the ground floor
            // when it lists none, and always his home floor.
            var walkedFloors = new List<int>();
            var stopList  = L(plan, "stops");
            // Each listed stop is truncated to an int. Duplicates in the plan's list are kept;
            // only the home floor is checked with `Contains`.
            if (stopList != null) foreach (var s in stopList) walkedFloors.Add((int)F(s));
            if (walkedFloors.Count == 0) walkedFloors.Add(0);          // no stops ⇒ the ground floor.
            if (homeFloor >= 0 && !walkedFloors.Contains(homeFloor)) walkedFloors.Add(homeFloor);
            // Ascending order puts the lowest stop first, which is where each car starts and which
            // button index 0 refers to. Example: stops [3, 0] with home floor 5 become [0, 3, 5].
            walkedFloors.Sort();

            // The capacity is only a size hint; the list holds exactly the sorted walked floors.
            var stops = new List<int>(floorCount);
            stops.AddRange(walkedFloors);

            // Only the root is rotated; later world-space points (emitters, closet spot, fixtures,
            // lift footprints) rotate their plan x/z by hand with `YawXZ`.
            root.localRotation = Quaternion.Euler(0, PlanYaw, 0);

            var geo = new GameObject("PlanGeometry").transform;
            geo.SetParent(root, false);
            // The solid and deco box counters restart for each build and are reported in the final
            // log line.
            _solidN = 0; _decoN = 0;

            var lights = root.gameObject.AddComponent<SwingApartmentLights>();
            _fixtures = 0; _windows = 0; _glassPanes = 0;
            // One warm tone for every ceiling bulb.
            _fixtureCol = new Color(1f, 0.92f, 0.78f);
            // Old extra emitters are cleared before each lift car adds its own below, so a rebuild
            // does not stack emitters.
            SwingLightBake.ClearExtraEmitters();

            var home = D(plan, "home");
            // NaN when there is no home. Every later use of `homeBase` sits inside a `home !=
            // null` block or behind `roomTower`, which also requires a home.
            var homeBase = home != null ? F(home, "y", 0f) * Ft + apronTop : float.NaN;
            _homeObstacles = new List<Vector4>();     // x, z, halfX, halfZ footprints
            _homeWalls = new List<Vector4>();         // x, z, halfX, halfZ of his own envelope
            _homeFurn = new List<Vector2>();          // floor positions of his furniture

            _homeSpawnLocal = Vector3.zero;
            HasClosetSpot = false;               // set again below once the closet spot is known
            // Footprints of the furniture placed by the box pass.
            var furn = new List<(Transform t, float hx, float hz, float topY, float baseY, float cx, float cz)>();
            // The lobby's axis: the mean x of the ground floor's openable doors.
            _lobbyAxisX = 0f;
            // Sums the x of ground-floor openable doors. Example: doors at x 4 ft and 10 ft give a
            // lobby axis of 7 ft (scaled by `Ft`); with no such door the axis stays 0.
            int cabN = 0;
            foreach (var tv in planDoorList ?? new List<object>())
            {
                var td = tv as Dictionary<string, object>;
                if (td != null && S(td, "k") == "openable" && (int)F(td, "fi", 0f) == 0)
                { _lobbyAxisX += F(td, "x", 0f) * Ft; cabN++; }
            }
            if (cabN > 0) _lobbyAxisX /= cabN;
            _lobbyCleared = 0;               // each (re)build re-counts
            _shelled = 0;                   // and the shell storeys it drops
            _shellPanes = new List<(float cx, float cz, float hx, float hz, float baseY, bool x, float xW)>();
            _allPanes = new List<(float cx, float cz, float hx, float hz, float baseY, bool x, float xW)>();
            var bounds = D(plan, "bounds");
            // Half the plan's extent per axis. Example: minX -20, maxX 30 gives a half-width of 25
            // ft; with no bounds, 1e9 leaves the shell effectively unlimited.
            _shellHalfX = bounds != null ? (F(bounds, "maxX", 0f) - F(bounds, "minX", 0f)) * 0.5f * Ft : 1e9f;
            _shellHalfZ = bounds != null ? (F(bounds, "maxZ", 0f) - F(bounds, "minZ", 0f)) * 0.5f * Ft : 1e9f;
            // The default roof floor is two below the floor count, e.g. 12 floors put the roof
            // slab 10 storeys above the apron. Doors at or above it are kept by the door filter
            // even on unwalked storeys.
            var roofBaseY = apronTop + F(plan, "roofFloor", floorCount - 2) * story;   // the slab the upper floors stand on
            _seats = 0; _screens = 0; _props = 0; _switches = 0; _breakables = 0;
            _fixtureRecs = new List<(int fi, Renderer r, float cx, float cz, float cy)>();
            _windowRecs = new List<(int fi, float cx, float cz, float baseY, bool x)>();
            _stairSurfaces = new List<(float cx, float cz, float hx, float hz, float riserY)>();
            // Stair surfaces come from boxes of one specific colour code. They are gathered in a
            // pass of their own, so the full list exists before any box is built.
            foreach (var ts in boxes)
            {
                var td = ts as Dictionary<string, object>;
                if (td != null && (int)F(td, "c", 0) == 12169120)
                    _stairSurfaces.Add((F(td, "x", 0f) * Ft, F(td, "z", 0f) * Ft,
                                       F(td, "w", 0f) * Ft * 0.5f, F(td, "d", 0f) * Ft * 0.5f,
                                       (F(td, "y", 0f) - F(td, "h", 0f) * 0.5f) * Ft + apronTop));
            }
            _soffitTrimmed = 0;

            // `BuildPlanBox` takes its parent, current flat and furniture sink from these statics,
            // so they must be set before the loop.
            _boxParent = geo; _boxFlat = null; _furnNow = furn;
            foreach (var tv in boxes) BuildPlanBox(tv);
            // Shell panes are merged into one mesh only when the box pass collected any.
            if (_shellPanes.Count > 0) BuildShellPaneMesh(geo, _shellPanes, story);   // one merged pane mesh instead of a renderer per pane.
            BuildTowerDressing(geo, plan, apronTop, story, floorCount, roofBaseY, _allPanes);
            // Furniture is placed only after the box pass has filled `furn` through `_furnNow`.
            PlaceFurniture(furn);
            _wireStorey = null;
            _hisBaseY = apronTop + homeFloor * story;
            _hisFlatRooms = new HashSet<int>();
            _storeyWalls = null;

            // —— Light switches: a grid over the plan's outline, wired once per
            // storey that has ceiling fixtures.
            _gridX0 = bounds != null ? F(bounds, "minX", 0f) * Ft : -145.26f;
            _gridX1 = bounds != null ? F(bounds, "maxX", 0f) * Ft :  145.26f;
            _gridZ0 = bounds != null ? F(bounds, "minZ", 0f) * Ft : -108.945f;
            _gridZ1 = bounds != null ? F(bounds, "maxZ", 0f) * Ft :  108.945f;
            _gridCell = Ft;
            // Cells are one foot, so `Ft` cancels, and the +1 gives both edges a cell. Example: a
            // 40 ft wide plan gives 41 columns.
            _gridW = Mathf.CeilToInt((_gridX1 - _gridX0) / _gridCell) + 1;
            _gridH = Mathf.CeilToInt((_gridZ1 - _gridZ0) / _gridCell) + 1;
            var fixtureHeights = new List<float>();
            // Reduces the fixture records to distinct ceiling heights, merging any within 1 unit;
            // the first height seen is kept. Example: 50.0, 50.4 and 62 give [50.0, 62].
            foreach (var rec in _fixtureRecs)
            {
                var seen = false;
                foreach (var y in fixtureHeights)
                {
                    if (Mathf.Abs(y - rec.cy) < 1f) { seen = true; break; }
                }
                if (!seen) fixtureHeights.Add(rec.cy);
            }
            _switchMat = PlanMat(14473165, 0.5f, 0f, 1f, false);
            _rockerMat = PlanMat(16447732, 0.45f, 0f, 1f, false);
            _switchEdge = PlanMat(9407104, 0.4f, 0f, 1f, false);
            // `WireStorey` reads these statics, so wall thickness, doors and base Y are set before
            // it runs.
            _planWallT = F(plan, "wallTFt", 0.5f) * Ft;
            _planDoors = planDoorList;
            _wireBaseY = apronTop + homeFloor * story;
            // Each distinct fixture height is wired once here while `_wireStorey` is still null;
            // the delegate is stored only after this loop.
            foreach (var height in fixtureHeights) WireStorey(height, null);
            _wireStorey = WireStorey;
            Debug.Log(string.Format("[SWING] apartment furniture: {0} seats, {1} screens, {2} prop candidates, {3} light switches on the walked storeys; {4} pieces in his own flat that break; {5} plan pieces kept out of the lobby walkway; {6} interior boxes skipped on shell storeys.",
                _seats, _screens, _props, _switches, _breakables, _lobbyCleared, _shelled));

            // —— His spawn: rings of candidate points around the plan's home
            // position, widening until one is clear of every obstacle.
            if (home != null)
            {
                var homeX = F(home, "x", 0f) * Ft;
                var homeZ = F(home, "z", 0f) * Ft;
                // The home position itself is tested first; the rings are searched only when it is
                // blocked.
                var clear = 3.8736f;
                var found = IsSpawnClear(homeX, homeZ, clear);
                var spawnX = homeX;
                var spawnZ = homeZ;
                // Rings grow by `WallT` up to 33.894. Each ring samples `max(8,
                // round(radius/WallT)*6)` points, so the first three rings take 8, 12 and 18
                // samples, and the first clear point found wins.
                for (var radius = WallT; !found && radius <= 33.894f; radius += WallT)
                {
                    var samples = Mathf.Max(8, Mathf.RoundToInt(radius / WallT) * 6);
                    for (var k = 0; k < samples && !found; k++)
                    {
                        var ang = k * Mathf.PI * 2f / samples;
                        var x = homeX + Mathf.Cos(ang) * radius;
                        var z = homeZ + Mathf.Sin(ang) * radius;
                        if (IsSpawnClear(x, z, clear))
                        {
                            found = true;
                            spawnX = x;
                            spawnZ = z;
                        }
                    }
                }
                // If no point is clear, `_homeSpawnLocal` keeps the zero set earlier and the log
                // reports "NOT found".
                if (found)
                    _homeSpawnLocal = new Vector3(spawnX, homeBase + 4.842f, spawnZ);
                // An x of NaN in `_closetSpotFt` means no closet spot was found by the earlier
                // passes, and then `HasClosetSpot` stays false.
                if (!float.IsNaN(_closetSpotFt.x))
                {
                    var closetX = _closetSpotFt.x * Ft;
                    var closetZ = _closetSpotFt.y * Ft;
                    YawXZ(ref closetX, ref closetZ);
                    // The closet spot is rotated by the plan yaw, offset by the root's source
                    // position at the home floor's height, then divided by `U` into world units.
                    ClosetSpotWorld = new Vector3(rootSrc.x + closetX, rootSrc.y + homeBase, rootSrc.z + closetZ) / U;
                    var roomX = -1f;
                    var roomZ = 0f;
                    YawXZ(ref roomX, ref roomZ);
                    // The room-ward direction is local -X rotated by the plan yaw; it is
                    // normalized so it is a pure direction.
                    ClosetRoomwardWorld = new Vector3(roomX, 0f, roomZ).normalized;
                    HasClosetSpot = true;
                }
                Debug.Log(string.Format("[SwingApartmentPlan] home spawn {0} at ({1:0.0}, {2:0.0}) ft, {3} obstacles on the home storey",
                    found ? "found" : "NOT found", spawnX / Ft, spawnZ / Ft, _homeObstacles.Count));
                DressHome(geo, homeX, homeZ, homeBase, _homeObstacles, _homeWalls, _homeFurn, lights, rootSrc);
                var floorY = (rootSrc.y + homeBase) / U;
                // The home storey's solids are swept and then assembled over the same vertical
                // band, from its floor up one storey, in world units.
                SwingFlatSolids.Sweep(geo, floorY, floorY + story / U, true);
                SwingFlatSolids.Assemble(geo, floorY, floorY + story / U);
            }

            // —— The lift cars: one per plan lift, each with its walls, light,
            // doors, floor-button panel and floor indicator.
            var liftsById = new Dictionary<string, SwingApartmentLift>();
            var stopLabels = new string[stops.Count];
            for (var i = 0; i < stops.Count; i++)
                stopLabels[i] = StopLabel(stops[i], floorCount - 1);
            var lobbyDoors = new List<Vector2>();
            var lobbyLine = 0f;
            var lobbyFacing = 1f;
            var lobbyAlongX = true;
            var lifts = L(plan, "lifts");
            if (lifts != null)
            {
                foreach (var liftObj in lifts)
                {
                    var liftData = liftObj as Dictionary<string, object>;
                    var lx = F(liftData, "x", 0f) * Ft;
                    var lz = F(liftData, "z", 0f) * Ft;
                    // The car is one foot narrower and shallower than the shaft footprint the plan
                    // gives.
                    var carW = F(liftData, "w", 0f) * Ft - Ft;
                    var carD = F(liftData, "d", 0f) * Ft - Ft;
                    var stopYs = new float[stops.Count];
                    for (var i = 0; i < stops.Count; i++)
                        stopYs[i] = apronTop + stops[i] * story + CarLip;

                    var car = new GameObject("LiftCar~nomerge").transform;
                    car.SetParent(root, false);
                    // Every car starts at the lowest stop because the stops are sorted.
                    car.localPosition = new Vector3(lx, stopYs[0], lz) / U;
                    var wallMat = PlanMat(12172996, FloorTFt, FloorTFt, 1f, false);
                    var floorMat = PlanMat(3816768, 0.5f, 0.2f, 1f, false);
                    Solid(car, "CarFloor", floorMat, carW, SlabT, carD, 0f, -0.36315f, 0f);
                    var side = S(liftData, "side") ?? "s";
                    var carH = 20.820599f;
                    var carWall = 0.4842f;
                    var doorH = F(plan, "doorHFt", DoorHFt) * Ft;
                    // South and north doors open in a Z-facing wall. `facing` is +1 for south or
                    // east and -1 for north or west, and it places the back wall on the opposite
                    // side.
                    var doorZ = side == "s" || side == "n";
                    var facing = side == "s" || side == "e" ? 1f : -1f;
                    if (doorZ)
                    {
                        foreach (var sx in new[] { -1f, 1f })
                            Solid(car, "CarSide", wallMat, carWall, carH, carD, sx * (carW * 0.5f - carWall * 0.5f), carH * 0.5f, 0f);
                        Solid(car, "CarBack", wallMat, carW, carH, carWall, 0f, carH * 0.5f, -facing * (carD * 0.5f - carWall * 0.5f));
                    }
                    else
                    {
                        foreach (var sz in new[] { -1f, 1f })
                            Solid(car, "CarSide", wallMat, carW, carH, carWall, 0f, carH * 0.5f, sz * (carD * 0.5f - carWall * 0.5f));
                        Solid(car, "CarBack", wallMat, carWall, carH, carD, -facing * (carW * 0.5f - carWall * 0.5f), carH * 0.5f, 0f);
                    }
                    Solid(car, "CarCeiling", Plaster, carW, carWall, carD, 0f, carH, 0f);
                    var carLight = Deco(car, "CarLight", PlanMat(16249309, 0.55f, 0f, 1f, true), carW * 0.5f, 0.12105f, carD * 0.5f, 0f, carH - carWall * 0.6f, 0f);
                    lights.AddMovingFixture(carLight);
                    var ex = lx;
                    var ez = lz;
                    YawXZ(ref ex, ref ez);
                    // Each car adds one bake emitter at its lowest stop, just under the ceiling,
                    // at the yaw-rotated shaft position.
                    SwingLightBake.AddEmitter(new Vector3(rootSrc.x + ex, rootSrc.y + stopYs[0] + carH - WallT, rootSrc.z + ez), _fixtureCol, 450f, PlanYaw, 1.75f);
                    Deco(car, "CarRail", wallMat,
                        doorZ ? carW - carWall * 2f : 0.29051998f, 0.29051998f, doorZ ? 0.29051998f : carD - carWall * 2f,
                        doorZ ? 0f : -facing * (carW * 0.5f - carWall - 0.2421f), WinSill,
                        doorZ ? -facing * (carD * 0.5f - carWall - 0.2421f) : 0f);

                    var lift = car.gameObject.AddComponent<SwingApartmentLift>();
                    var bulb = new GameObject("CarBulb").AddComponent<Light>();
                    bulb.transform.SetParent(car, false);
                    bulb.transform.localPosition = new Vector3(0f, (carH - 1.6947f) / U, 0f);
                    bulb.type = LightType.Point;
                    bulb.color = _fixtureCol;
                    bulb.shadows = LightShadows.None;
                    // The bulb reaches 1.5 times the car's largest dimension in `U` units. It
                    // starts disabled and is handed to the lift as its interior light.
                    bulb.range = Mathf.Max(carW, carD, carH) / U * 1.5f;
                    bulb.intensity = 1.5f;
                    bulb.enabled = false;
                    lift.interior = bulb;
                    var ux = lx;
                    var uz = lz;
                    YawXZ(ref ux, ref uz);
                    // When the plan yaw exceeds 45 degrees either way, width and depth are swapped
                    // so the footprint given to `ConfigureStops` matches the rotated axes.
                    // Example: at yaw 90 a 10 by 6 car is passed as 6 by 10.
                    lift.ConfigureStops(rootSrc, new Vector2(ux, uz),
                        Mathf.Abs(PlanYaw) > 45f ? carD : carW,
                        Mathf.Abs(PlanYaw) > 45f ? carW : carD, stopYs);
                    // Cars are keyed by plan id; a repeated id replaces the earlier car in the
                    // map.
                    liftsById[S(liftData, "id")] = lift;

                    // Car door leaves, returns and head are built only for north and south cars;
                    // east and west cars get none here.
                    if (doorZ)
                    {
                        // The opening is two plan cells wide and the returns fill the rest.
                        // Example: a 4 ft cell gives an 8 ft door, and a car 11 ft wide leaves 1.5
                        // ft returns.
                        var doorW = 2f * F(plan, "cellFt", 4f) * Ft;
                        var leafW = doorW * 0.5f;
                        var returnW = (carW - doorW) * 0.5f;
                        var frontZ = facing * (carD * 0.5f - carWall * 0.5f);
                        var doorMat = PlanMat(14146527, 0.28f, 0.85f, 1f, false);
                        foreach (var sx in new[] { -1f, 1f })
                            Solid(car, "CarReturn", wallMat, returnW, carH, carWall, sx * (doorW * 0.5f + returnW * 0.5f), carH * 0.5f, frontZ);
                        Solid(car, "CarHead", wallMat, doorW, carH - doorH, carWall, 0f, doorH + (carH - doorH) * 0.5f, frontZ);
                        var leafL = Deco(car, "CarDoorL", doorMat, leafW, doorH, 0.29051998f, -leafW * 0.5f, doorH * 0.5f, frontZ - facing * 0.16f * Ft);
                        var leafR = Deco(car, "CarDoorR", doorMat, leafW, doorH, 0.29051998f, leafW * 0.5f, doorH * 0.5f, frontZ - facing * 0.16f * Ft);
                        leafL.gameObject.AddComponent<BoxCollider>().size = Vector3.one;
                        leafR.gameObject.AddComponent<BoxCollider>().size = Vector3.one;
                        // Only the left leaf carries the door component, which is given both
                        // leaves to drive.
                        leafL.gameObject.AddComponent<SwingApartmentLiftDoor>().ConfigureCarDoor(lift, leafL, leafR, leafW);
                    }

                    // Floor-button panel: ground floor on its own row, the rest five to a row above it.
                    var stopCount = stops.Count;
                    const int perRow = 5;
                    // Rows above the ground row for the other stops. Example: 7 stops leave 6,
                    // which need ceil(6/5) = 2 rows, so the panel is 3 row steps plus 1.6947 tall.
                    var rows = Mathf.CeilToInt((float)(stopCount - 1) / perRow);
                    var rowStep = 1.01682f;
                    var colStep = 1.8883799f;
                    var plateW = 1.50102f;
                    var plateH = SlabT;
                    var btnR = 0.26631f;
                    var panelW = perRow * colStep + WallT;
                    var panelH = (rows + 1) * rowStep + 1.6947f;
                    // The panel is centred near 12.105 but its base never drops below 4.842.
                    var panelBase = Mathf.Max(4.842f, 12.105f - panelH * 0.5f);
                    var px = doorZ ? carW * 0.5f - carWall - 0.12105f : facing * (carW * 0.5f - 6.2946f);
                    var pz = doorZ ? facing * (carD * 0.5f - 6.2946f) : carD * 0.5f - carWall - 0.12105f;
                    var panelMat = PlanMat(13225168, FloorTFt, 0.75f, 1f, false);
                    var plateMat = PlanMat(1316118, 0.6f, 0.1f, 1f, false);
                    Deco(car, "CarPanel", panelMat, doorZ ? 0.14525999f : panelW, panelH, doorZ ? panelW : 0.14525999f, px, panelBase + panelH * 0.5f, pz);
                    var reach = Mathf.Max(carW, carD) / Ft + 2f;
                    var firstRow = panelBase + 1.08945f + rowStep;
                    // Upper buttons fill columns left to right, centred on the panel. Example:
                    // stop index 7 is slot 6, so it sits in column 1 at offset (1 - 2) * `colStep`
                    // on the second row. The number passed is the index into `stops`, not the
                    // floor number.
                    for (var stop = 1; stop < stopCount; stop++)
                    {
                        var slot = stop - 1;
                        CarButton(stop, (slot % perRow - (perRow - 1) * 0.5f) * colStep, firstRow + slot / perRow * rowStep,
                            car, lift, doorZ, px, pz, plateW, plateH, btnR, plateMat, reach);
                    }
                    // The ground button sits alone in the leftmost column on the base row.
                    CarButton(0, (0f - (perRow - 1) * 0.5f) * colStep, panelBase + 1.08945f,
                        car, lift, doorZ, px, pz, plateW, plateH, btnR, plateMat, reach);

                    var indX = doorZ ? 0f : facing * (carW * 0.5f - carWall - 0.2421f);
                    var indZ = doorZ ? facing * (carD * 0.5f - SlabT) : 0f;
                    Deco(car, "CarIndicatorPlate", PlanMat(1776928, PlanShellShare, 0.2f, 1f, false),
                        doorZ ? 3.3894f : 0.14525999f, 1.4526f, doorZ ? 0.14525999f : 3.3894f, indX, carH - 2.9052f, indZ);
                    var indicator = LabelMesh(car, "",
                        doorZ ? indX : indX - facing * 0.05f * Ft, carH - 2.9052f,
                        doorZ ? indZ - facing * 0.05f * Ft : indZ,
                        doorZ ? (facing > 0f ? 0f : 180f) : (facing > 0f ? PlanYaw : -90f),
                        new Color(1f, 0.6f, 0.15f));
                    // `LabelMesh` can return null, and then the car simply has no floor indicator.
                    if (indicator != null)
                        indicator.gameObject.AddComponent<SwingLiftIndicator>().Configure(lift, stopLabels, indicator);
                }
            }

            // —— Doors: flat and stair doors hinge, lift doors are grouped per
            // floor and shaft, everything else is a shut leaf.
            _shutLeaves = new Dictionary<Dictionary<string, object>, Transform>();
            var liftDoorGroups = new Dictionary<string, List<Dictionary<string, object>>>();
            var hingedDoors = 0;
            var shutDoors = 0;
            if (planDoorList != null)
            {
                foreach (var doorObj in planDoorList)
                {
                    var door = doorObj as Dictionary<string, object>;
                    // A door with no kind is treated as static and built as a shut leaf.
                    var kind = S(door, "k") ?? "static";
                    // An `h` above 0.5 marks a door whose width runs along X; otherwise its width
                    // runs along Z.
                    var alongX = F(door, "h", 0f) > 0.5f;
                    var dx = F(door, "x", 0f) * Ft;
                    var dy = F(door, "y", 0f) * Ft + apronTop;
                    var dz = F(door, "z", 0f) * Ft;
                    // Doors are kept on walked storeys, at or above the roof slab, or when they
                    // are lift doors. Lift doors are always kept so every shaft landing gets a
                    // frame.
                    if (!(IsWalkedStorey(dy) || dy >= roofBaseY || kind == "lift")) continue;

                    var w = F(door, "w", 3.5f) * Ft;
                    var hgt = F(door, "hgt", DoorHFt) * Ft;
                    var thick = F(door, "t", 0.5f) * Ft;
                    var mat = PlanMat((int)F(door, "c", 0f), 0.66f, 0f, 1f, false);
                    if (kind == "lift")
                    {
                        // Lift door cells are grouped by floor index and shaft. Example: floor 3
                        // of shaft "A" gives the key "3@A", and each group becomes one landing
                        // opening below.
                        var key = ((int)F(door, "fi", 0f)).ToString() + "@" + S(door, "shaft");
                        if (!liftDoorGroups.TryGetValue(key, out var group))
                            liftDoorGroups[key] = group = new List<Dictionary<string, object>>();
                        group.Add(door);
                    }
                    else if (kind == "openable" || kind == "stair")
                    {
                        // Paired when another openable door on the same floor sits
                        // in line with it, close by on its lower side.
                        var paired = false;
                        foreach (var otherObj in planDoorList)
                        {
                            var other = otherObj as Dictionary<string, object>;
                            if (other == door) continue;
                            if ((S(other, "k") ?? "") != "openable" || (int)F(other, "fi", 0f) != (int)F(door, "fi", 0f)) continue;
                            var ox = F(other, "x", 0f) * Ft;
                            var oz = F(other, "z", 0f) * Ft;
                            var aligned = alongX ? Mathf.Abs(oz - dz) < 0.5f : Mathf.Abs(ox - dx) < 0.5f;
                            var gap = alongX ? dx - ox : dz - oz;
                            if (aligned && Mathf.Abs(gap) < PlanApron * F(plan, "cellFt", 4f) * Ft && gap > 0f)
                                paired = true;
                        }
                        // Stair doors can pair only with openable doors, because the scan skips
                        // every other kind.
                        HingedDoor(root, kind == "stair" ? "StairDoor" : "FlatDoor", dx, dy, dz, alongX, w, hgt, thick, mat, IsWalkedStorey(dy), paired);
                        hingedDoors++;
                    }
                    else
                    {
                        // A shut leaf is 64% of the plan thickness and is centred half its height
                        // above the door's base.
                        var leaf = Solid(geo, "Door", mat, alongX ? w : thick * 0.64f, hgt, alongX ? thick * 0.64f : w, dx, dy + hgt * 0.5f, dz);
                        // On a room tower, shut leaves on the home floor are remembered, keyed by
                        // their plan dictionary.
                        if (roomTower && (int)F(door, "fi", 0f) == homeFloor)
                            _shutLeaves[door] = leaf;
                        shutDoors++;
                    }
                }
            }

            // —— Lift landing doors: one pair of leaves per group, with frame,
            // indicator and, where a car serves the floor, a call button.
            var liveLiftDoors = 0;
            var shutLiftDoors = 0;
            foreach (var pair in liftDoorGroups)
            {
                var group = pair.Value;
                if (group.Count == 0) continue;
                var first = group[0];
                var alongX = F(first, "h", 0f) > 0.5f;
                var baseY = F(first, "y", 0f) * Ft + apronTop;
                var doorH = F(first, "hgt", DoorHFt) * Ft;
                var thick = F(first, "t", 0.5f) * Ft;
                var floorIdx = (int)F(first, "fi", 0f);
                // The landing centre is the mean of the cells' positions, and the opening is one
                // cell per member. Example: cells at x 20 and 24 ft with a 4 ft cell give a centre
                // of 22 ft, an 8 ft opening and 4 ft leaves.
                var cx = 0f;
                var cz = 0f;
                foreach (var member in group)
                {
                    cx += F(member, "x", 0f);
                    cz += F(member, "z", 0f);
                }
                cx = cx / group.Count * Ft;
                cz = cz / group.Count * Ft;
                var openW = group.Count * F(plan, "cellFt", 4f) * Ft;
                var leafW = openW * 0.5f;
                var doorMat = PlanMat((int)F(first, "c", 0f), 0.28f, 0.85f, 1f, false);
                // A floor is served only if it is in `stops`; served groups get the "~nomerge"
                // suffix on their leaf names.
                var served = stops.Contains(floorIdx);
                var suffix = served ? "~nomerge" : "";
                Transform leafL, leafR;
                if (alongX)
                {
                    leafL = Deco(root, "LiftDoorL" + suffix, doorMat, leafW, doorH, 0.36315f, cx - leafW * 0.5f, baseY + doorH * 0.5f, cz);
                    leafR = Deco(root, "LiftDoorR" + suffix, doorMat, leafW, doorH, 0.36315f, cx + leafW * 0.5f, baseY + doorH * 0.5f, cz);
                }
                else
                {
                    leafL = Deco(root, "LiftDoorL" + suffix, doorMat, 0.36315f, doorH, leafW, cx, baseY + doorH * 0.5f, cz - leafW * 0.5f);
                    leafR = Deco(root, "LiftDoorR" + suffix, doorMat, 0.36315f, doorH, leafW, cx, baseY + doorH * 0.5f, cz + leafW * 0.5f);
                }
                leafL.gameObject.AddComponent<BoxCollider>().size = Vector3.one;
                leafR.gameObject.AddComponent<BoxCollider>().size = Vector3.one;

                var shaftId = S(first, "shaft") ?? "";
                var side = "s";
                // The facing side comes from the lift whose id matches the shaft; the last match
                // wins, and "s" is used when none matches.
                if (lifts != null)
                {
                    foreach (var liftObj in lifts)
                    {
                        var liftData = liftObj as Dictionary<string, object>;
                        if (S(liftData, "id") == shaftId)
                            side = S(liftData, "side") ?? "s";
                    }
                }
                var facing = side == "s" || side == "e" ? 1f : -1f;
                var frameMat = PlanMat(12172996, FloorTFt, 0.8f, 1f, false);
                var frameW = 0.84735f;
                var frameOut = thick * 0.5f + 0.16947f;
                var frameH = doorH + frameW;
                var plateMat = PlanMat(1776928, PlanShellShare, 0.2f, 1f, false);
                var amber = new Color(1f, 0.6f, 0.15f);
                if (alongX)
                {
                    Deco(root, "LiftJamb", frameMat, frameW, frameH, 0.33894f, cx - openW * 0.5f - frameW * 0.5f, baseY + frameH * 0.5f, cz + facing * frameOut);
                    Deco(root, "LiftJamb", frameMat, frameW, frameH, 0.33894f, cx + openW * 0.5f + frameW * 0.5f, baseY + frameH * 0.5f, cz + facing * frameOut);
                    Deco(root, "LiftHead", frameMat, openW + frameW * 2f, frameW, 0.33894f, cx, baseY + doorH + frameW * 0.5f, cz + facing * frameOut);
                    Deco(root, "LiftIndicatorPlate", plateMat, 3.8736f, 1.4526f, 0.19368f, cx, baseY + doorH + frameW + 1.33155f, cz + facing * frameOut);
                    // The landing indicator is added only on served floors whose shaft has a built
                    // car.
                    if (served && liftsById.TryGetValue(shaftId, out var indicatorLift))
                    {
                        var label = LabelMesh(root, "", cx, baseY + doorH + frameW + 1.33155f, cz + facing * (frameOut + 0.12105f), facing > 0f ? 180f : 0f, amber);
                        if (label != null)
                            label.gameObject.AddComponent<SwingLiftIndicator>().Configure(indicatorLift, stopLabels, label);
                    }
                }
                else
                {
                    Deco(root, "LiftJamb", frameMat, 0.33894f, frameH, frameW, cx + facing * frameOut, baseY + frameH * 0.5f, cz - openW * 0.5f - frameW * 0.5f);
                    Deco(root, "LiftJamb", frameMat, 0.33894f, frameH, frameW, cx + facing * frameOut, baseY + frameH * 0.5f, cz + openW * 0.5f + frameW * 0.5f);
                    Deco(root, "LiftHead", frameMat, 0.33894f, frameW, openW + frameW * 2f, cx + facing * frameOut, baseY + doorH + frameW * 0.5f, cz);
                    Deco(root, "LiftIndicatorPlate", plateMat, 0.19368f, 1.4526f, 3.8736f, cx + facing * frameOut, baseY + doorH + frameW + 1.33155f, cz);
                    if (served && liftsById.TryGetValue(shaftId, out var indicatorLift))
                    {
                        var label = LabelMesh(root, "", cx + facing * (frameOut + 0.12105f), baseY + doorH + frameW + 1.33155f, cz, facing > 0f ? -90f : PlanYaw, amber);
                        if (label != null)
                            label.gameObject.AddComponent<SwingLiftIndicator>().Configure(indicatorLift, stopLabels, label);
                    }
                }
                // Ground-floor groups feed the lobby finishes. Each one adds its centre and width,
                // while the line, axis and facing are overwritten, so the last ground group
                // decides them.
                if (floorIdx == 0)
                {
                    lobbyDoors.Add(new Vector2(alongX ? cx : cz, openW));
                    lobbyLine = alongX ? cz : cx;
                    lobbyAlongX = alongX;
                    lobbyFacing = facing;
                    // The lobby spawn is set only while it is still zero, and this method never
                    // resets it, so the first ground landing ever built keeps it.
                    if (_lobbySpawnLocal == Vector3.zero)
                    {
                        _lobbySpawnLocal = alongX
                            ? new Vector3(cx, baseY + 4.842f, cz + facing * WallHFt * Ft)
                            : new Vector3(cx + facing * WallHFt * Ft, baseY + 4.842f, cz);
                    }
                }
                // A landing is live only when its floor is served, its wall runs along X and its
                // shaft has a car. Every other group is counted as shut and gets no call button or
                // fixture.
                if (served && alongX && liftsById.TryGetValue(S(first, "shaft") ?? "", out var lift))
                {
                    // The landing door's stop height uses the same floor-plus-`CarLip` formula as
                    // the car's stop list, so both match at this floor.
                    leafL.gameObject.AddComponent<SwingApartmentLiftDoor>().Configure(lift, apronTop + floorIdx * story + CarLip, leafL, leafR, leafW);
                    Deco(root, "LiftCallPlate", Plaster, WallT, 1.9368f, 0.12105f, cx + openW * 0.5f + Ft, baseY + 9.1998f, cz + facing * (thick * 0.5f + 0.2421f));
                    Deco(root, "LiftCall~nomerge", Metal, SlabT, SlabT, 0.29051998f, cx + openW * 0.5f + Ft, baseY + 9.1998f, cz + facing * (thick * 0.5f + 0.4842f))
                        .gameObject.AddComponent<SwingLiftButton>().Configure(lift, stops.IndexOf(floorIdx));
                    liveLiftDoors++;
                    var fx = cx;
                    // Each live landing gets a ceiling fixture 5 ft out in front of the doors,
                    // rotated into world space.
                    var fz = cz + facing * 5f * Ft;
                    YawXZ(ref fx, ref fz);
                    var fixture = lights.AddFixture(new Vector3(rootSrc.x + fx, rootSrc.y + baseY + WallH - 1.4526f, rootSrc.z + fz) / U);
                    // Only the home floor's landing fixture is made real; the others stay
                    // registered fixtures.
                    if (floorIdx == homeFloor)
                        lights.MakeReal(fixture, default(SwingApartmentLights.RealKind), default(Vector3));
                    // `continue` skips the shut-door count for live landings.
                    continue;
                }
                shutLiftDoors++;
            }

            BuildLobbyFinishes(root, plan, apronTop, lifts, lobbyDoors, lobbyLine, lobbyAlongX, lobbyFacing);
            BuildLobbyInterior(root, rootSrc, plan, apronTop, lights, lobbyLine, lobbyFacing);
            Debug.Log(string.Format("[SWING] apartment lighting: {0} ceiling fixtures + {1} windows registered as bake emitters + pool candidates; {2} real panes open/break.",
                _fixtures, _windows, _glassPanes));
            Debug.Log(string.Format("[SWING] apartment tower built from plan: {0} solid + {1} deco boxes, ", _solidN, _decoN)
                + string.Format("{0} hinged doors, {1} shut doors, {2} live + {3} shut lift doors, ", hingedDoors, shutDoors, liveLiftDoors, shutLiftDoors)
                + string.Format("{0} lift{1} stopping at storeys {2}; ", liftsById.Count, liftsById.Count == 1 ? "" : "s", string.Join("/", stops))
                + string.Format("{0} under-stair masses cut to a {1:0.0} ft soffit so the flight above no longer blocks the one below.", _soffitTrimmed, 1f));
            // The stair audit runs last, after every box, door and lift exists.
            AuditStairs(geo, plan, apronTop, story, floorCount);

            // —— His storey is split into room flats that build in step.
            if (roomTower)
            {
                // Keeps the boxes that span the home storey's wall band: their bottom is at most
                // 3.6315 above its floor and their top at least 12.105 above it. Example: a box
                // from 0 to 25 above the floor qualifies, but a 1-unit curb does not.
                _storeyWalls = new List<object>(1100);
                foreach (var boxObj in boxes)
                {
                    var box = boxObj as Dictionary<string, object>;
                    if (box == null) continue;
                    var bh = F(box, "h", 0f) * Ft;
                    var by = F(box, "y", 0f) * Ft + apronTop - bh * 0.5f;
                    if (by <= _hisBaseY + 3.6315f && by + bh >= _hisBaseY + 12.105f)
                        _storeyWalls.Add(boxObj);
                }
                // Room flats are prepared before the runner is added, so the home rooms set is
                // filled by the time it is passed to `Add`.
                PrepareRoomFlats(plan, boxes, planDoorList, _hisBaseY);
                _flatRunner = root.gameObject.AddComponent<SwingRoomFlats>();
                _flatRunner.Configure(lights);
                // The runner gets the home rooms, the home point raised 12.105 and converted
                // through `geo` to world space, and the home flats' renderers.
                _flatRunner.Add(_hisFlatRooms,
                    geo.TransformPoint(new Vector3(F(home, "x", 0f) * Ft, homeBase + 12.105f, F(home, "z", 0f) * Ft) / U),
                    HisFlatsRenderers(geo, homeBase));
                // `_flatSteps` is assigned last; it was nulled at the start, so nothing built
                // earlier in this call sees it.
                _flatSteps = FlatSteps;
            }
            return true;
        }
    }
}
