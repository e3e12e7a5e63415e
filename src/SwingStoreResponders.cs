/*
 * Ends a responder vehicle's part in the scene and builds the police cruisers. KillAboard finds
 * the Truck that owns a car, either by its own shell or by its van's shell. It then silences and
 * darkens the truck, kills everyone still aboard, and strands the wreck. StartLeave marks a parked
 * truck as leaving. A cruiser first backs out of its bay under Leave for 3.2 seconds and then gets
 * a drive-off path from LeavePath; other kinds get that path straight away. Each call to Leave
 * moves the truck by dt along the resampled points in tr.pts and tr.acc until it is hidden and
 * marked gone. MakeCruiser builds one inactive cruiser on the shared traffic car body, bakes its
 * static meshes and adds it to _trucks.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    public sealed partial class SwingStoreResponders : MonoBehaviour
    {
        private sealed partial class Response
        {
            /// <summary>
            /// A responder's car went up: its lamps, siren and motor die, every
            /// rider still aboard is killed, and the wreck is stranded where it
            /// lies. Returns whether the car was one of this response's.
            /// </summary>
            public bool KillAboard(SwingTraffic.Car car, Vector3 centre, bool his = false)
            {
                // Returns false when this response is not live or no car is given, so a caller can
                // offer the car to another response.
                if (!live || car == null)
                {
                    return false;
                }
                // The first pass matches the car against each truck's own shell. The tr == null
                // condition stops both loops at the first hit, so the second pass only runs when
                // no shell matched.
                Truck tr = null;
                for (int i = 0; i < _trucks.Count && tr == null; i++)
                {
                    if (ReferenceEquals(_trucks[i].shell, car))
                    {
                        tr = _trucks[i];
                    }
                }
                // The second pass matches van shells and skips trucks that are already gone.
                for (int i = 0; i < _trucks.Count && tr == null; i++)
                {
                    Truck t = _trucks[i];
                    if (t.van != null && ReferenceEquals(t.van.Shell, car) && !t.gone)
                    {
                        tr = t;
                    }
                }
                // A truck with no root cannot be placed or stranded, so it is reported as not this
                // response's.
                if (tr == null || tr.root == null)
                {
                    return false;
                }
                // Unbake and Sync run before the blown and burnt flags are set and before any
                // lamp, sound or rider changes.
                Unbake(tr);
                Sync(tr);
                tr.blown = tr.burnt = true;
                // All four flash groups are switched off, each with its own colour.
                Glow(tr.flashA, tr.colA, false);
                Glow(tr.flashB, tr.colB, false);
                Glow(tr.flashC, tr.colC, false);
                Glow(tr.flashD, tr.colD, false);
                if (tr.light != null)
                {
                    tr.light.enabled = false;
                }
                // The siren and motor objects are destroyed and nulled, and motorClip is cleared,
                // so nothing later finds a sound to play on the wreck.
                if (tr.siren != null)
                {
                    Object.Destroy(tr.siren.gameObject);
                    tr.siren = null;
                }
                if (tr.motor != null)
                {
                    Object.Destroy(tr.motor.gameObject);
                    tr.motor = null;
                }
                tr.motorClip = null;
                // Only hands riding in this truck that are still alive are killed here.
                foreach (Hand h in _hands)
                {
                    if (h.car != tr || !h.inCar || h.dead)
                    {
                        continue;
                    }
                    // A seated driver is skipped in this loop because the driver block below kills
                    // him through KillAtWheel.
                    if (h == tr.wheel && tr.driverIn && tr.shell != null)
                    {
                        continue;
                    }
                    h.dead = true;
                    h.talking = false;
                    h.crouch = 0f;
                    Debug.Log(Mark + h.name.ToLowerInvariant() + " killed in " + tr.name + " as it went up" + (his ? " (his fire)" : ""));
                    if (his)
                    {
                        // Blame goes to the officer side for cruiser occupants and to the civilian
                        // side otherwise. It is placed at the rider's frame if there is one, else
                        // at the truck root.
                        SwingBystanders.Side side = tr.kind == Kind.Cruiser ? SwingBystanders.Side.Officer : SwingBystanders.Side.Civilian;
                        SwingBystanders.ByHim(side, false, true, 1f, "innocent killed",
                            h.ride != null && h.ride.frame != null ? h.ride.frame.position : tr.root.position);
                    }
                    if (h.ride != null)
                    {
                        // The body is thrown away from the blast centre. If the rider sits within
                        // 0.01 of the centre (sqrMagnitude 0.0001), straight up is used instead of
                        // normalizing a near-zero vector.
                        Vector3 at = h.ride.frame != null ? h.ride.frame.position : tr.root.position;
                        Vector3 away = at - centre;
                        SwingCabCrew.Kill(h.ride, at, away.sqrMagnitude > 0.0001f ? away.normalized : Vector3.up);
                        SwingTrafficOccupants.Char(h.ride.slump);
                    }
                }
                // The driver is killed only if he is still in his seat and not already dead at the
                // wheel. His position is the seated driver transform, or the root plus one up when
                // there is none.
                if (tr.driverIn && !tr.wheelDead && tr.shell != null)
                {
                    Transform seat = SwingFidelityCar.SeatedDriverTransform(tr.shell);
                    Vector3 at = seat != null ? seat.position : tr.root.position + Vector3.up;
                    Vector3 away = at - centre;
                    away = away.sqrMagnitude > 0.0001f ? away.normalized : Vector3.up;
                    KillAtWheel(tr, away, at, "killed at the wheel of " + tr.name + " as it went up");
                    if (his)
                    {
                        SwingBystanders.ByHim(SwingBystanders.Side.Officer, false, true, 1f, "officer killed", at);
                    }
                }
                // The truck is marked dark and stranded as burnt out, so it stays in place as a
                // wreck.
                tr.dark = true;
                Strand(tr, "burnt out");
                Debug.Log(Mark + tr.name + " went up: a burnt-out wreck where it lies, its lamps out");
                return true;
            }

            private void StartLeave(Truck tr, string why)
            {
                // Only a parked truck that is not leaving, gone or stuck can start, so repeated
                // calls do nothing.
                if (tr == null || tr.leaving || tr.gone || !tr.parked || tr.stuck)
                {
                    return;
                }
                tr.leaving = true;
                tr.parked = false;
                // Clearing parked flags the blocker set as dirty.
                _blockersDirty = true;
                tr.leaveT = 0f;
                // Cruisers back out first. Other kinds skip the reverse and take the drive-off
                // path at once, below.
                tr.reverse = tr.kind == Kind.Cruiser;
                tr.leaveFrom = tr.root.position;
                tr.leaveYaw0 = tr.root.eulerAngles.y;
                // The end yaw of the reverse faces along the lane axis in the travel direction.
                tr.leaveYaw1 = YawOf(_ax * _dir);
                // The collider is switched off for the whole departure.
                if ((UnityEngine.Object)tr.col != null)
                {
                    tr.col.enabled = false;
                }
                if (!tr.reverse)
                {
                    LeavePath(tr);
                }
                // The store flag changes only the log wording.
                Debug.Log($"{Mark}{tr.name} pulls away ({why})" + (store ? ", lights and no siren" : ", no lights, no siren"));
            }

            /// <summary>
            /// The drive-off path: a curve out into the lane, held clear of any
            /// wreck or body ahead, then straight along the lane until out of reach.
            /// </summary>
            private void LeavePath(Truck tr)
            {
                // Reverse, time and speed are reset because this also runs when a cruiser finishes
                // backing out.
                tr.reverse = false;
                tr.leaveT = 0f;
                tr.v = 0f;
                // Travelling with the flow uses the near outbound lane; travelling against it uses
                // the far lane.
                float lane = _dir == _flow ? _zNearOut : _zFar;
                List<Vector2> path = new List<Vector2>(400);
                Vector2 from = Loc(tr.root.position);
                // The default swing-out is 16 long; Round can only shorten it and pull the lane
                // lower.
                float run = 16f;
                float half = tr.wid * 0.5f;

                // a blocker ahead pulls the lane in and shortens the swing out
                void Round(Transform o, float oLen, float oWid)
                {
                    Vector3 fwd = o.forward;
                    Vector2 heading = new Vector2(Vector3.Dot(fwd, _ax), Vector3.Dot(fwd, _az));
                    // The blocker's footprint corners are found in lane coordinates. Its heading
                    // is its forward vector projected on _ax and _az, falling back to the travel
                    // direction when that projection is near zero.
                    Corners(Loc(o.position), heading.sqrMagnitude > 0.0001f ? heading.normalized : new Vector2(_dir, 0f), oLen, oWid, _c4);
                    float minX = float.MaxValue;
                    float maxX = float.MinValue;
                    float minY = float.MaxValue;
                    float maxY = float.MinValue;
                    for (int c = 0; c < 4; c++)
                    {
                        minX = Mathf.Min(minX, _c4[c].x);
                        maxX = Mathf.Max(maxX, _c4[c].x);
                        minY = Mathf.Min(minY, _c4[c].y);
                        maxY = Mathf.Max(maxY, _c4[c].y);
                    }
                    float near = (_dir > 0f ? minX : maxX) - from.x;
                    // A blocker is ignored if its far edge is behind or level with the start, or
                    // its near edge is further ahead than RideDropOut.
                    if (((_dir > 0f ? maxX : minX) - from.x) * _dir <= 0f || near * _dir > RideDropOut)
                    {
                        return;
                    }
                    // A blocker is also ignored if its box lies clear of the band between the
                    // start and the lane, widened by half the truck's width plus 0.3.
                    if (maxY < Mathf.Min(from.y, lane) - half - 0.3f || minY > Mathf.Max(from.y, lane) + half + 0.3f)
                    {
                        return;
                    }
                    // The lane moves to 0.6 plus half the width below the blocker's lowest y. Run
                    // becomes the gap minus half the truck's length minus 0.6, but never under 6.
                    // For example, a gap of 14 and length 4.6 give 11.1, and a gap of 8 gives 6.
                    lane = Mathf.Min(lane, minY - 0.6f - half);
                    run = Mathf.Min(run, Mathf.Max(6f, near * _dir - tr.len * 0.5f - 0.6f));
                }

                // Wrecks are checked only when _anyWreck is set, and only stuck or thrown trucks
                // that are still active and not this truck.
                for (int i = 0; _anyWreck && i < _trucks.Count; i++)
                {
                    Truck other = _trucks[i];
                    if (other == tr || !(other.stuck || other.thrown))
                    {
                        continue;
                    }
                    if (!other.gone && other.root != null && other.root.gameObject.activeSelf)
                    {
                        Round(other.root, other.len, other.wid);
                    }
                }
                // Bodies from HisLeft are steered around in the same way.
                for (int i = 0, n = HisLeftCount; i < n; i++)
                {
                    Transform body = HisLeft(i, out float len, out float wid, out _);
                    if (body != null)
                    {
                        Round(body, len, wid);
                    }
                }
                // The swing-out is a cubic Bezier of 25 points. Its control points sit 0.375 × run
                // along the lane from each end, so the curve starts and ends parallel to the lane.
                // For run 16 that pull is 6.
                Vector2 to = new Vector2(from.x + _dir * run, lane);
                float pull = run * 0.375f;
                for (int k = 0; k <= 24; k++)
                {
                    path.Add(Bez(from, from + new Vector2(_dir * pull, 0f), to - new Vector2(_dir * pull, 0f), to, k / 24f));
                }
                // Straight points follow every 0.5 until the path reaches RideDropOut from the
                // start.
                float x = to.x + _dir * 0.5f;
                while (Mathf.Abs(x - from.x) < RideDropOut)
                {
                    path.Add(new Vector2(x, lane));
                    x += _dir * 0.5f;
                }
                // The path is resampled to 0.5 spacing into tr.pts, with cumulative lengths in
                // tr.acc. Total is the last length, or 0 when the path is empty.
                Resample(path, 0.5f, tr.pts, tr.acc);
                tr.total = tr.acc.Count > 0 ? tr.acc[tr.acc.Count - 1] : 0f;
                tr.s = 0f;
                tr.motorClip = "car_eng_low_on";
                // Any old motor is destroyed before the low engine loop is started, so only one
                // motor sound remains.
                if (tr.motor != null)
                {
                    Object.Destroy(tr.motor.gameObject);
                    tr.motor = null;
                }
                tr.motor = Loop(tr.root, tr.motorClip, 5f, 140f, out tr.motorLp);
            }

            private void Leave(Truck tr, float dt)
            {
                // leaveT counts time through both the reverse and the drive-off phases.
                tr.leaveT += dt;
                if (tr.reverse)
                {
                    // backing out of the bay before taking the drive-off path
                    float t = Smooth(tr.leaveT / 3.2f);
                    Vector3 fwd = Quaternion.Euler(0f, tr.leaveYaw0, 0f) * Vector3.forward;
                    Vector3 pos = tr.leaveFrom - fwd * 4.2f * t - _az * 0.9f * t * t;
                    pos.y = RoadY(pos);
                    // The speed follows a triangle that peaks at 1.8375 at 1.6 seconds. At 0.8
                    // seconds the ratio is 0.25, |2·0.25 − 1| is 0.5, and v is about 0.919.
                    tr.v = 1.8374999f * (1f - Mathf.Abs(2f * Mathf.Clamp01(tr.leaveT / 3.2f) - 1f));
                    tr.root.position = pos;
                    tr.root.rotation = Quaternion.Euler(0f, Mathf.LerpAngle(tr.leaveYaw0, tr.leaveYaw1, t), 0f);
                    // The steer starts at 24 times the opposite of KerbSide and fades to zero as
                    // the yaw reaches leaveYaw1.
                    tr.steer = -KerbSide(tr) * 24f * (1f - t);
                    Wheels(tr, dt);
                    // After 3.2 seconds the drive-off path is built. The return means the forward
                    // motion only begins on the next call.
                    if (tr.leaveT >= 3.2f)
                    {
                        LeavePath(tr);
                    }
                    return;
                }
                // Stops for anything in the way within the braking distance v²/TwiceBraking
                // plus 6; otherwise aims for 12. It speeds up at 2.4 per second and brakes at 7
                // per second.
                float target = InTheWay(tr) || DeadAhead(tr, tr.v * tr.v / TwiceBraking + 6f, out _) >= 0f ? 0f : 12f;
                // Something found by HisAhead within the same braking distance also brings the
                // target to a stop.
                if (HisAhead(tr, tr.v * tr.v / TwiceBraking + 6f, out _) >= 0f)
                {
                    target = 0f;
                }
                tr.v = Mathf.MoveTowards(tr.v, target, (target > tr.v ? 2.4f : 7f) * dt);
                // The arc position is capped at the path length, so the truck never runs past the
                // last point.
                tr.s = Mathf.Min(tr.total, tr.s + tr.v * dt);
                // The deceleration since the last call is passed to PlaceOnPath with the new arc
                // position.
                float decel = (tr.lastV - tr.v) / dt;
                tr.lastV = tr.v;
                PlaceOnPath(tr, dt, decel);
                // The truck is done once it is past 90 along the path and out of sight, within 0.5
                // of the path end, or after 45 seconds. It is then hidden, its motor destroyed,
                // and goneNote added to the log.
                if ((tr.s > 90f && !InSight(tr.root.position + Vector3.up)) || tr.s >= tr.total - 0.5f || tr.leaveT > 45f)
                {
                    tr.gone = true;
                    tr.root.gameObject.SetActive(false);
                    if (tr.motor != null)
                    {
                        Object.Destroy(tr.motor.gameObject);
                        tr.motor = null;
                    }
                    Debug.Log(Mark + tr.name + " gone" + tr.goneNote);
                }
            }

            private Truck MakeCruiser(int i)
            {
                // The random phase sets where this cruiser starts in its flash cycle.
                Truck tr = new Truck
                {
                    kind = Kind.Cruiser,
                    name = "cruiser " + i,
                    speed = PoliceSpeed,
                    rate = 1.55f,
                    phase = Random.value,
                };
                tr.root = new GameObject("Responders cruiser " + i + "~nomerge").transform;
                tr.root.SetParent(_root, false);

                SwingTraffic.Kind cruiser = default(SwingTraffic.Kind);
                // The first traffic kind keyed "cruiser" supplies the body; its colour is set to a
                // dark hex before the shell is built.
                foreach (SwingTraffic.Kind k in SwingTraffic.Kinds)
                {
                    if (k.k == "cruiser")
                    {
                        cruiser = k;
                        break;
                    }
                }
                cruiser.colour = Hex(0x14171b);
                tr.shell = new SwingTraffic.Car { root = tr.root, kind = cruiser };
                SwingFidelityCar.Build(tr.shell);

                SwingFidelityCar.SetCockpitVisible(tr.shell, false);
                tr.cabinShown = false;
                tr.driverShown = false;
                // Length and width come from the kind's dimensions divided by U.
                tr.len = cruiser.l / U;
                tr.wid = cruiser.w / U;
                tr.tall = 1.7562131f;
                tr.wheelR = 0.36f;
                tr.wheelBase = 2.9f;

                // the cruiser's shell carries its own contact shadow
                tr.shell.shadow = SwingCarShadow.Attach(tr.root, cruiser.w, cruiser.l);
                SwingTrafficOccupants.DressAvatar(SwingFidelityCar.SeatedDriverTransform(tr.shell), CopUniform);

                // white door and roof skins, and the red and blue bar lamps
                Material copWhite = Mat("Cruiser door white", 0xeef1f4, 0.62f, 0.2f, null);
                Renderer barRed = null, barBlue = null;
                // Every renderer, inactive ones included, is scanned. The bar lamps are found by
                // name, and door skins and the roof skin are repainted white.
                foreach (Renderer rd in tr.root.GetComponentsInChildren<Renderer>(true))
                {
                    string n = rd.name;
                    if (n == "policeBarRed") barRed = rd;
                    else if (n == "policeBarBlue") barBlue = rd;
                    if ((n.StartsWith("door") && n.EndsWith("Skin")) || n == "roofSkinV2")
                    {
                        rd.sharedMaterial = copWhite;
                    }
                }

                // Red goes to flash group A and blue to group C; groups B and D are not set here.
                // barLamps holds whichever bar lamps were found.
                tr.flashA = barRed != null ? new[] { barRed } : null; tr.colA = Red;
                tr.flashC = barBlue != null ? new[] { barBlue } : null; tr.colC = Blue;
                var barArr = new List<Renderer>(2);
                if (barRed != null) barArr.Add(barRed);
                if (barBlue != null) barArr.Add(barBlue);
                tr.barLamps = barArr.ToArray();

                // rear door hinges, wheel spins and steerers, badges and lettering
                Transform visual = tr.root.Find("driverFidelityRoot/driverFidelityVisual");
                if (visual != null)
                {
                    tr.doors[2] = visual.Find("driverDoorRearLeftHinge");
                    tr.doors[3] = visual.Find("driverDoorRearRightHinge");
                    Transform exterior = visual.Find("driverExterior");
                    if (exterior != null)
                    {
                        foreach (Transform wheel in exterior)
                        {
                            // Both wheel kinds have their spin child collected; only front wheels
                            // are added as steerers.
                            if (wheel.name == "wheelFront" || wheel.name == "wheelRear")
                            {
                                Transform spin = wheel.Find("spin");
                                if (spin != null)
                                {
                                    tr.spin.Add(spin);
                                    Bake(spin, null, null, null);
                                }
                                if (wheel.name == "wheelFront")
                                {
                                    tr.steerers.Add(wheel);
                                }
                            }
                        }
                    }
                    // Side −1 is left and +1 is right. Each badge and star is placed in root space
                    // and then reparented with world position kept, so it swings with its front
                    // door.
                    for (int side = -1; side <= 1; side += 2)
                    {
                        Transform hinge = SwingFidelityCar.FrontDoorHinge(tr.shell, side);
                        if (hinge != null)
                        {
                            Vector3 at = new Vector3(side * (tr.wid * 0.5f + 0.012f), 0.86f, 0.36f);
                            Transform badge = Part(tr.root, "Door badge", SwingPrimitives.Cube, Mat("Cruiser badge", 0xc9a227, 0.7f, 0.8f, null), 0f, 0f, 0f);
                            badge.localPosition = at;
                            badge.localScale = new Vector3(0.02f, 0.24f, 0.2f);
                            badge.SetParent(hinge, true);
                            Transform star = Label(tr.root, "★", at + new Vector3(side * 0.012f, 0f, 0f), side > 0 ? -90f : 90f, 0.2f, new Color(0.35f, 0.25f, 0.05f));
                            if (star != null)
                            {
                                star.SetParent(hinge, true);
                            }
                        }
                        // Rear door 2 is left and 3 is right; each carries a POLICE label turned
                        // ±90 degrees to face outward.
                        Transform rearDoor = tr.doors[side < 0 ? 2 : 3];
                        if (rearDoor != null)
                        {
                            Transform word = Label(tr.root, "POLICE", new Vector3(side * (tr.wid * 0.5f + 0.02f), 0.78f, -0.62f), side > 0 ? -90f : 90f, 0.16f, new Color(0.05f, 0.08f, 0.13f));
                            if (word != null)
                            {
                                word.SetParent(rearDoor, true);
                            }
                        }
                    }
                }
                // Each door opens up to 62 degrees, with the sign alternating by side. Exit points
                // sit 0.5 outside the body, at z 0.45 for front doors and −0.75 for rear ones.
                tr.doorSign[0] = 1f;
                tr.doorSign[1] = -1f;
                tr.doorSign[2] = 1f;
                tr.doorSign[3] = -1f;
                for (int d = 0; d < 4; d++)
                {
                    tr.doorMax[d] = 62f;
                }
                float outX = tr.wid * 0.5f + 0.5f;
                tr.doorOut[0] = new Vector3(-outX, 0f, 0.45f);
                tr.doorOut[1] = new Vector3(outX, 0f, 0.45f);
                tr.doorOut[2] = new Vector3(-outX, 0f, -0.75f);
                tr.doorOut[3] = new Vector3(outX, 0f, -0.75f);

                // everything that never moves is baked; doors, cabin, wheels, bar, shadow and light stay live
                tr.unbaked = new List<MeshRenderer>(64);
                tr.baked = new List<GameObject>(MaxRiding);
                // The predicate keeps doors, cabin, wheels, bar lamps, the shadow and the light
                // unbaked. It returns the number of new meshes, which is only logged.
                int newShards = Bake(tr.root, t => t.name.StartsWith("driverDoor") || t.name == "driverCabin" ||
                    t.name == "wheelFront" || t.name == "wheelRear" || t.name.StartsWith("policeBar") ||
                    t.name == "ContactShadow" || t.name.StartsWith("Responders light"), tr.unbaked, tr.baked);
                // Only cruiser 1 gets a real point light on its bar.
                if (i == 1)
                {
                    tr.light = BarLight(tr.root, new Vector3(0f, 1.75f, 0.05f));
                }

                // The cruiser is built inactive and is only added to _trucks.
                tr.root.gameObject.SetActive(false);
                _trucks.Add(tr);
                Debug.Log("[SWING] responders · cruiser " + i + " made (the city's body, " +
                    newShards + " meshes for what doesn't move" +
                    (tr.light != null ? ", one real light on its bar" : "") + ")");
                return tr;
            }

            private Light BarLight(Transform on, Vector3 local)
            {
                // The point light starts disabled at zero intensity, red, with a range of 9 and no
                // shadows.
                GameObject g = new GameObject("Responders light~nomerge");
                g.transform.SetParent(on, false);
                g.transform.localPosition = local;
                Light bar = g.AddComponent<Light>();
                bar.type = LightType.Point;
                bar.range = 9f;
                bar.intensity = 0f;
                bar.color = Red;
                bar.shadows = LightShadows.None;
                bar.renderMode = LightRenderMode.Auto;
                bar.enabled = false;
                return bar;
            }
        }
    }
}
