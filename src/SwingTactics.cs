/*
 * Runs the combat tactics for gunners: it picks cover, peeks, flanks, flees and reloads, and
 * decides when they may shoot. Think runs on a randomized timer of roughly half a second and sets
 * the SwingOpponent tactic string, timers and positions. Steer runs each frame, reads that state,
 * and either writes movement into its ref outputs or returns false so the caller moves the body.
 * FindCover scores candidate spots with Consider, which uses Shielded and SolidAt to test whether
 * something solid stands between a spot and the threat. FireToken caps how many of one side aim or
 * fire at once. Bark throttles spoken lines and raises the Shout event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Swing.UnityPort;

namespace Swing.UnityPort
{
    /// <summary>
    /// Cover seeking, peeking, flanking and fleeing for gunners, with a shared cap on
    /// how many of one side fire at once.
    /// </summary>
    public static class SwingTactics
    {
        private const float U = 6.76f;
        /// <summary>
        /// The bearing step in FindCover is 0.62831855 rad, which is 2π/10, so these ten bearings
        /// cover a full circle in 36° steps.
        /// </summary>
        private const int Bearings = 10;

        /// <summary>
        /// Raised for a spoken line: source position (scaled down by U), faction,
        /// line key, and whether the speaker is a woman.
        /// </summary>
        public static event System.Action<Vector3, string, string, bool> Shout;

        /// <summary>
        /// Each opponent's barkT sets how often it may speak. The timer moves forward even when
        /// nobody listens to Shout, so a line that had no listener still starts the wait.
        /// </summary>
        public static void Bark(SwingOpponent o, string line, float gap = 4f)
        {
            if (o == null || Time.time < o.barkT) { return; }
            // The next line may come after gap plus 0 to 2 random seconds. With the default gap of
            // 4, that is 4 to 6 seconds from now.
            o.barkT = Time.time + gap + UnityEngine.Random.value * 2f;
            Action<Vector3, string, string, bool> shout = Shout;
            if (shout == null) { return; }
            // The sound comes from the body node N[1] when the node array exists. Otherwise it
            // comes from 9 u above the anchor.
            Vector3 chest = o.N != null ? o.N[1].pos : o.anchor + Vector3.up * 9f;
            shout.Invoke(chest / U, o.faction, line, false);
        }

        /// <summary>
        /// A bystander's line; the source is scaled down by U just like Bark's.
        /// </summary>
        public static void BarkCiv(UnityEngine.Vector3 chestSource, string line, bool woman)
        {
            Action<Vector3, string, string, bool> shout = Shout;
            if (shout != null)
            {
                shout.Invoke(chestSource / U, "civ", line, woman);
            }
        }

        /// <summary>
        /// Clears the per-engagement tactic state. thinkTac gets a random 0 to 0.4 s so that
        /// opponents reset together do not all think on the same frame. A partial reset keeps the
        /// magazine count, morale result, one-time flank flag, backup timer and cop pursuit flag. A
        /// full reset sets mag to -1, and MagSize rolls it again on the next Think or shot.
        /// </summary>
        public static void Reset(SwingOpponent o, bool full)
        {
            o.tac = "";
            o.hasCover = false;
            o.hasPeek = false;
            o.coverLow = false;
            o.tacT = 0f;
            o.thinkTac = UnityEngine.Random.value * 0.4f;
            o.noSightT = 0f;
            o.losT = 0f;
            o.crouch = 0f;
            o.reloadT = 0f;
            o.pcHas = false;
            o.lastHealth = o.health;
            if (full)
            {
                o.mag = -1;
                o.broke = false;
                o.moraleChecked = false;
                o.flankDone = false;
                o.backupT = 0f;
                o.tgtFleeing = false;
            }
        }

        /// <summary>
        /// Only these opponents get tactics: crooks, and cops while police are not set to attack
        /// the player. Gunless, city-crook and disabled bodies never get them.
        /// </summary>
        public static bool Uses(SwingOpponent o)
        {
            // Gunners only; army men only when the army rules allow tactics.
            return o.gun
                && !o.cityCrook
                && !o.populationDisabled
                && !(o.armyMan && !SwingArmyRules.Tactics)
                && (o.faction == "crook" || (o.faction == "cop" && !SwingOpponentAI.PolicePlayerAggro));
        }

        private static int MagSize(SwingOpponent o)
        {
            // Crooks fire 12-18 rounds before a reload, cops 10-14.
            return o.faction == "cop" ? 10 + (int)(UnityEngine.Random.value * 5f) : 12 + (int)(UnityEngine.Random.value * 7f);
        }

        /// <summary>
        /// Distances out from a spot, nearest first, where Shielded probes for a solid blocker
        /// toward the threat.
        /// </summary>
        private static readonly float[] ShieldSteps = new float[] { 3.6f, 6.6f, 9.6f, 12.6f };

        /// <summary>0 = nothing solid, 1 = a car or other low blocker, 2 = a city box.</summary>
        public static int SolidAt(float x, float z, float y)
        {
            // City boxes are tested first at any height, so a box wins over a car at the same
            // point.
            if (SwingCityBoxes.BlocksWalker(x, z, y, 0.5f))
            {
                return 2;
            }
            // Cars, loose cars and cruisers count only below 2.2·U height. Vans and walk blockers
            // below are tested at any height.
            if (y < 2.2f * U)
            {
                if (SwingTraffic.CarAt(x, z, null, 0.5f) != null)
                {
                    return 1;
                }
                if (SwingLooseCars.LooseCarAt(x, z, 0.5f))
                {
                    return 1;
                }
                if (SwingCopCars.CruiserAt(x, z, 0.5f, null))
                {
                    return 1;
                }
            }
            if (SwingVanController.VanSolidAt(x, y, z, 0.5f))
            {
                return 1;
            }
            if (SwingWalkBlockers.Blocked(x, z, y, 0.3f, false))
            {
                return 1;
            }
            return 0;
        }

        /// <summary>The wall type 3.6->12.6 u out from p toward threat, or 0.</summary>
        public static int Shielded(Vector3 p, Vector3 threat)
        {
            // Measures flat (x, z) distance only. The height of p is passed on to SolidAt
            // unchanged.
            float dx = threat.x - p.x;
            float dz = threat.z - p.z;
            float dl = Mathf.Sqrt(dx * dx + dz * dz);
            // A threat under 16 u away gets no cover reading at all. Within that range even a wall
            // 3.6 u out is treated as no shield.
            if (dl < 16f)
            {
                return 0;
            }
            // Unit direction from p toward the threat. The first probe that hits something decides
            // the kind, so a car at 3.6 u hides a box at 9.6 u.
            dx /= dl;
            dz /= dl;
            for (int i = 0; i < ShieldSteps.Length; i++)
            {
                int s = SolidAt(p.x + dx * ShieldSteps[i], p.z + dz * ShieldSteps[i], p.y);
                if (s != 0)
                {
                    return s;
                }
            }
            return 0;
        }

        /// <summary>
        /// A standing spot must pass the AI's own free-spot test and must also have no cruiser
        /// within 2 u.
        /// </summary>
        private static bool SpotFree(float x, float z, float y)
        {
            return SwingOpponentAI.StandingSpotFree(x, z, y)
                && !SwingCopCars.CruiserAt(x, z, 2f, null);
        }

        /// <summary>
        /// Search radii around the opponent's anchor. FindCover tries them from the inside out.
        /// </summary>
        private static readonly float[] Rings = new float[] { 7f, 14f, 22f, 32f, 44f };

        /// <summary>
        /// Searches for a cover spot shielded from the threat. Its distance to the threat must lie
        /// in [minT, maxT], and scoring prefers spots close to the opponent and near idealT from
        /// the threat. It returns false when nothing qualifies, and the out values then stay at
        /// their defaults. Think and ThinkCop write the out values straight into the opponent's
        /// cover fields.
        /// </summary>
        public static bool FindCover(SwingOpponent o, IReadOnlyList<SwingOpponent> opps,
            Vector3 threat, float minT, float maxT, float idealT, bool fight,
            out Vector3 spot, out bool low, out Vector3 peek, out bool hasPeek)
        {
            spot = default(Vector3);
            peek = default(Vector3);
            low = false;
            hasPeek = false;
            float cx = o.anchor.x;
            float cz = o.anchor.z;
            float dx = threat.x - cx;
            float dz = threat.z - cz;
            float dl = Mathf.Sqrt(dx * dx + dz * dz);
            // An anchor standing exactly on the threat has no away direction, so no search is
            // made.
            if (dl < 0.001f)
            {
                return false;
            }
            dx /= dl;
            dz /= dl;
            // The angle pointing directly away from the threat. Bearing 0 of every ring therefore
            // lies on the far side from the threat.
            float baseAng = Mathf.Atan2(-dz, -dx);
            float best = float.NegativeInfinity;
            SwingVan v = o.faction == "crook" ? SwingVanController.VanOf(o) : null;
            // Only a crook's own van counts, and only when it is active and nearly stopped (speed
            // under 2). A moving van gives no fixed shelter.
            if (v != null && v.initialized && v.root != null && v.root.gameObject.activeSelf && v.speed < 2f)
            {
                // Spots just behind a stopped van, on the far side from the threat.
                float vx = v.pos.x - threat.x;
                float vz = v.pos.z - threat.z;
                float vl = Mathf.Sqrt(vx * vx + vz * vz);
                // The van is used only if it lies within maxT + 30 of the threat, so its spots are
                // not far beyond the usable range.
                if (vl > 0.001f && vl < maxT + 30f)
                {
                    vx /= vl;
                    vz /= vl;
                    // Three spots, each 17 u past the van centre along the threat-to-van line and
                    // offset -12, 0 or +12 u sideways. They get a bonus of 8, so they usually beat
                    // ring spots at a similar distance.
                    for (int side = -1; side <= 1; side++)
                    {
                        float ex = v.pos.x + vx * 17f - vz * side * 12f;
                        float ez = v.pos.z + vz * 17f + vx * side * 12f;
                        Consider(o, opps, o.anchor, threat, ex, ez,
                            minT, maxT, idealT, fight, 8f, ref best, ref spot, ref low, ref peek, ref hasPeek);
                    }
                }
            }
            for (int rr = 0; rr < Rings.Length; rr++)
            {
                float rd = Rings[rr];
                for (int b = 0; b < Bearings; b++)
                {
                    // Each ring is rotated by a further 0.31 rad, so that bearings on neighbouring
                    // rings do not line up on the same rays.
                    float a = baseAng + b * 0.62831855f + rr * 0.31f;
                    float x = cx + Mathf.Cos(a) * rd;
                    float z = cz + Mathf.Sin(a) * rd;
                    Consider(o, opps, o.anchor, threat, x, z,
                        minT, maxT, idealT, fight, 0f, ref best, ref spot, ref low, ref peek, ref hasPeek);
                }
                // Any accepted spot, including a van spot found above, ends the search after the
                // current ring. Farther rings are searched only when nearer ones give nothing.
                if (best > float.NegativeInfinity)
                {
                    break; // nearest ring that worked
                }
            }
            return best > float.NegativeInfinity;
        }

        /// <summary>
        /// Scores one candidate (x, z) and replaces the running best through the refs only when it
        /// scores higher. The cheap tests run before the costly ones: height, distance band, early
        /// score cut-off, free spot, shield probe, peek search, clear path, and spacing from
        /// teammates.
        /// </summary>
        private static void Consider(SwingOpponent o, IReadOnlyList<SwingOpponent> opps,
            Vector3 self, Vector3 threat, float x, float z, float minT, float maxT, float idealT, bool fight,
            float bonus, ref float best, ref Vector3 spot, ref bool low, ref Vector3 peek, ref bool hasPeek)
        {
            // The candidate is placed on the street surface height at (x, z). Later checks use
            // that height rather than the opponent's own.
            float gy = SwingCityBoxes.StreetSurfaceHeightAt(x, z);
            // Don't pick a spot on another level.
            if (Mathf.Abs(gy - self.y) > 3f)
            {
                return;
            }
            float dToThreat = Mathf.Sqrt((threat.x - x) * (threat.x - x) + (threat.z - z) * (threat.z - z));
            if (dToThreat < minT || dToThreat > maxT)
            {
                return;
            }
            float dChg = Mathf.Sqrt((x - self.x) * (x - self.x) + (z - self.z) * (z - self.z));
            // The score falls by 1 per unit walked and by 0.25 per unit off idealT. Example: a
            // spot 14 u away and 100 u from the threat, with idealT 95, gives 0 - 14 - 1.25 =
            // -15.25. A car there would raise it to -9.25.
            float s = bonus - dChg - Mathf.Abs(dToThreat - idealT) * 0.25f;
            // A car is worth 6 more; skip early if even that can't win.
            if (s + 6f <= best)
            {
                return;
            }
            if (!SpotFree(x, z, gy))
            {
                return;
            }
            Vector3 spotV = new Vector3(x, gy, z);
            int kind = Shielded(spotV, threat);
            if (kind == 0)
            {
                return;
            }
            Vector3 peekV = default(Vector3);
            bool havePeek = false;
            // A city-box spot taken for fighting needs a peek point. Without one the spot is
            // rejected. Car cover and non-fighting searches skip this step.
            if (kind == 2 && fight)
            {
                // (px, pz) is the unit vector perpendicular to the line from the spot to the
                // threat. Peek points are tried 7.5 u to each side, left first.
                float px = -(threat.z - z) / dToThreat;
                float pz = (threat.x - x) / dToThreat;
                for (int sd = -1; sd <= 1 && !havePeek; sd += 2)
                {
                    float qx = x + px * sd * 7.5f;
                    float qz = z + pz * sd * 7.5f;
                    float qy = SwingCityBoxes.StreetSurfaceHeightAt(qx, qz);
                    Vector3 q = new Vector3(qx, qy, qz);
                    // A peek point must be free and must not be shielded, so from there the line
                    // to the threat is open.
                    if (SpotFree(qx, qz, qy) && Shielded(q, threat) == 0)
                    {
                        peekV = q;
                        havePeek = true;
                    }
                }
                if (!havePeek)
                {
                    return;
                }
            }
            if (kind == 1)
            {
                s += 6f;
            }
            if (s <= best)
            {
                return;
            }
            // The opponent must be able to walk straight to the spot. A clear run ending more than
            // 1 u short rejects it. Spots within 1 u skip the test.
            if (dChg > 1f && SwingCityBoxes.WalkerClearRun(self.x, self.z, self.y, (x - self.x) / dChg, (z - self.z) / dChg, dChg, 2.2f) < dChg - 1f)
            {
                return;
            }
            for (int i = 0; i < opps.Count; i++)
            {
                SwingOpponent q = opps[i];
                // Only other live, standing, non-passenger opponents of any side count for
                // spacing.
                if (q != o && !q.populationDisabled && !q.vanPassenger && !q.Dead && q.state == "stand")
                {
                    // A spot is rejected if it lies within 9 u (81 = 9²) of another opponent's
                    // claimed cover, or within 5 u (25 = 5²) of where another opponent stands.
                    if (q.hasCover && (q.coverPos.x - x) * (q.coverPos.x - x) + (q.coverPos.z - z) * (q.coverPos.z - z) < 81f)
                    {
                        return;
                    }
                    if ((q.anchor.x - x) * (q.anchor.x - x) + (q.anchor.z - z) * (q.anchor.z - z) < 25f)
                    {
                        return;
                    }
                }
            }
            best = s;
            spot = spotV;
            // low is true only for car-type cover (kind 1).
            low = kind == 1;
            peek = peekV;
            hasPeek = havePeek;
        }

        /// <summary>Fire token: at most 2 (cop: 3, army: its own cap) standing gunners
        /// of one side within 500 u aiming or firing at once.</summary>
        public static bool FireToken(SwingOpponent o, IReadOnlyList<SwingOpponent> opps)
        {
            // Sets the cap on others already aiming or firing. An army rule cap above zero
            // replaces the faction default for army men.
            int cap = o.faction == "cop" ? 3 : 2;
            if (o.armyMan && SwingArmyRules.FireCap > 0)
            {
                cap = SwingArmyRules.FireCap;
            }
            int n = 0;
            for (int i = 0; i < opps.Count; i++)
            {
                SwingOpponent q = opps[i];
                // Only same-faction opponents that are standing and not held count. They must be
                // aiming or bursting, share o's army status, and stand within 500 u (250000 =
                // 500²).
                if (q == o || q.faction != o.faction || q.populationDisabled
                    || q.state != "stand")
                {
                    continue;
                }
                if (q.aiMode != "aim" && q.aiMode != "burst")
                {
                    continue;
                }
                if (q.armyHold || q.armyMan != o.armyMan)
                {
                    continue;
                }
                if ((q.anchor - o.anchor).sqrMagnitude > 250000f)
                {
                    continue;
                }
                // o itself is not counted, so o gets the token only while fewer than cap others
                // hold it. With a cop cap of 3, two others firing still lets o fire, and a third
                // does not.
                if (++n >= cap)
                {
                    return false; // take cover instead
                }
            }
            return true;
        }

        /// <summary>
        /// Called per shot. Only crooks using tactics track a magazine. It returns true only on the
        /// shot that empties the magazine and starts a reload lasting 2 to 2.8 s.
        /// </summary>
        public static bool OnShot(SwingOpponent o)
        {
            if (!Uses(o) || o.faction != "crook")
            {
                return false;
            }
            // A mag of -1 means no magazine has been rolled yet, so the first shot rolls one
            // before counting.
            if (o.mag < 0) { o.mag = MagSize(o); }
            if (o.mag > 0) { o.mag--; }
            if (o.mag > 0)
            {
                return false;
            }
            o.tac = "reload";
            o.reloadT = 2f + UnityEngine.Random.value * 0.8f;
            o.thinkTac = 0f;   // fresh think the instant the reload ends
            Bark(o, "reloading", 4f);
            return true;
        }

        /// <summary>
        /// Runs every call, but makes decisions only when the randomized thinkTac timer runs out. A
        /// drop in health forces an immediate decision. Cops go to ThinkCop. Crooks check morale,
        /// move through the tactic state machine, may flank, and then find or keep cover. Their
        /// tactic and positions are what Steer acts on.
        /// </summary>
        public static void Think(SwingOpponent o, float dt, IReadOnlyList<SwingOpponent> opps,
            Vector3? foe, Vector3 tgt, bool tgtIsPlayer, float toPL, bool atCar)
        {
            // tacT and reloadT advance on every call, not only on thinking calls, so tactic
            // timeouts are measured in real time.
            o.tacT += dt;
            if (o.reloadT > 0f)
            {
                o.reloadT -= dt;
            }
            // A negative lastHealth is treated as unset and is synced to current health, so no
            // false hurt is seen.
            if (o.lastHealth < 0f)
            {
                o.lastHealth = o.health;
            }
            // Hurt means over 6 health lost since the last thinking call, because lastHealth is
            // refreshed at every think.
            bool hurt = o.health < o.lastHealth - 6f;
            if (hurt)
            {
                o.thinkTac = 0f;
            }
            o.thinkTac -= dt;
            if (o.thinkTac > 0f)
            {
                return;
            }
            // Decisions come every 0.38 to 0.54 s, and the step length is also what ThinkCop adds
            // to its no-sight timer.
            float step = 0.38f + UnityEngine.Random.value * 0.16f;
            o.thinkTac = step;
            if (o.mag < 0) { o.mag = MagSize(o); }
            if (o.faction == "cop")
            {
                ThinkCop(o, step, opps, foe, tgt, toPL, atCar);
                o.lastHealth = o.health;
                return;
            }
            if (!o.broke
                && !(o.armyMan && SwingArmyRules.NoFlee))
            {
                SwingVan myVan = SwingVanController.VanOf(o);
                // Morale is rolled only for a crook whose van carries 3 or more passengers. broke
                // is never cleared here, so a broken crook stays broken.
                if (myVan != null && myVan.passengers.Count >= 3)
                {
                    int alive = 0; // only villains still in the fight count toward morale
                    for (int i = 0; i < myVan.passengers.Count; i++)
                    {
                        SwingOpponent q = myVan.passengers[i];
                        if (!q.populationDisabled && !q.Dead)
                        {
                            alive++;
                        }
                    }
                    // Once a crew's down to a third or less it's a 75% chance to break.
                    // Rolled at most once per body.
                    if (alive * 3 <= myVan.passengers.Count && !o.moraleChecked)
                    {
                        o.moraleChecked = true;
                        if (UnityEngine.Random.value < 0.75f)
                        {
                            o.broke = true;
                        }
                    }
                }
                // A separate chance to break: a hurt crook under 30% of max health breaks with 30%
                // odds on each hurt think.
                if (!o.broke && hurt && o.health < o.maxHealth * 0.3f
                    && UnityEngine.Random.value < 0.3f)
                {
                    o.broke = true;
                }
                if (o.broke)
                {
                    o.tac = "flee";
                    o.tacT = 0f;
                    o.hasCover = false;
                    // FleeHeading writes the flee destination into flankPos, which Steer reads
                    // while the tactic is flee.
                    FleeHeading(o, tgt);
                    Bark(o, "retreat", 2f);
                }
            }
            o.lastHealth = o.health;
            switch (o.tac)
            {
                case "flee":
                    // Fleeing ends after 12 s or beyond 260 u from the target. Because broke stays
                    // set, later cover searches use the retreat settings.
                    if (toPL > 260f || o.tacT > 12f)
                    {
                        o.tac = "cover";
                        o.tacT = 0f;
                        o.hasCover = false;
                    }
                    else
                    {
                        FleeHeading(o, tgt);
                    }
                    return;
                // Advance, flee and flank return early and skip the cover logic. Reload and hurt
                // fall through to keep or find cover.
                case "advance":
                    if (o.tacT > 3f)
                    {
                        o.tac = "";
                        o.tacT = 0f;
                    }
                    return;
                case "flank":
                    // The flank ends after 8 s, within 14 u of the flank spot (196 = 14²), or once
                    // within 30 u of the target.
                    if (o.tacT > 8f || (o.flankPos - o.anchor).sqrMagnitude < 196f || toPL < 30f)
                    {
                        o.tac = "cover";
                        o.tacT = 0f;
                        o.hasCover = false;
                    }
                    return;
                case "reload":
                    if (o.reloadT <= 0f)
                    {
                        // A fresh magazine is rolled when the reload timer runs out, and the crook
                        // goes back to cover.
                        o.mag = MagSize(o);
                        o.tac = "cover";
                        o.tacT = 0f;
                    }
                    break;
                case "hurt":
                    if (o.tacT > 2.2f)
                    {
                        o.tac = "cover";
                        o.tacT = 0f;
                    }
                    break;
            }
            // Taking a hit switches to the hurt tactic for 2.2 s, unless the crook is reloading,
            // fleeing, or within 22 u of the target.
            if (hurt && o.tac != "reload" && o.tac != "flee" && toPL > 22f)
            {
                o.tac = "hurt";
                o.tacT = 0f;
                Bark(o, "hit", 3f);
            }
            // One crew member at a time may flank, once.
            if ((o.tac == "" || o.tac == "cover") && !o.flankDone && toPL > 60f && toPL < 360f
                && TryFlank(o, tgt, toPL))
            {
                return;
            }
            // Reloading, hurt or broken crooks search with retreat settings: minimum 34 and ideal
            // 140 instead of 40 and 95, with no peek point required. This is decided before an
            // empty tactic becomes cover.
            bool noCover = o.tac == "reload" || o.tac == "hurt" || o.broke;
            if (o.tac == "")
            {
                o.tac = "cover";
            }
            if (o.tac != "cover" && o.tac != "reload" && o.tac != "hurt" && o.tac != "peek")
            {
                return;
            }
            if (o.hasCover)
            {
                float ddx = o.coverPos.x - tgt.x;
                float ddz = o.coverPos.z - tgt.z;
                float d2 = ddx * ddx + ddz * ddz;
                // Re-check the wall is still between us and it.
                if (d2 < 900f || d2 > 108900f || Shielded(o.coverPos, tgt) == 0)
                {
                    o.hasCover = false;
                }
            }
            if (!o.hasCover)
            {
                if (FindCover(o, opps, tgt, noCover ? 34f : 40f, 300f, noCover ? 140f : 95f, !noCover,
                    out o.coverPos, out o.coverLow, out o.peekPos, out o.hasPeek))
                {
                    o.hasCover = true;
                    o.noSightT = 0f;
                    if (!noCover)
                    {
                        Bark(o, "cover", 6f);
                    }
                }
                else
                {
                    // A failed search delays the next think to 1.1 to 1.5 s, which limits repeated
                    // costly searches when no cover exists.
                    o.thinkTac = 1.1f + UnityEngine.Random.value * 0.4f;
                    if (o.tac == "cover" || o.tac == "peek")
                    {
                        o.tac = "";
                    }
                }
            }
            // A crook that has not seen the target for over 3.5 s leaves cover and advances for 3
            // s, then returns to an empty tactic and looks for cover again.
            if (o.tac == "cover" && o.noSightT > 3.5f && !o.broke)
            {
                o.tac = "advance";
                o.tacT = 0f;
                o.hasCover = false;
                o.noSightT = 0f;
            }
        }

        /// <summary>
        /// Picks a flee heading among the turns in FleeTurns and stores a destination in flankPos.
        /// When the opponent stands exactly on the target, it uses +x as the away direction.
        /// </summary>
        private static void FleeHeading(SwingOpponent o, Vector3 tgt)
        {
            float dx = o.anchor.x - tgt.x;
            float dz = o.anchor.z - tgt.z;
            float dl = Mathf.Sqrt(dx * dx + dz * dz);
            if (dl < 0.001f) { dx = 1f; dz = 0f; dl = 1f; }
            dx /= dl;
            dz /= dl;
            // Try headings turned off straight-away; score is clear run over a 90 u
            // probe (weight 1.3) plus how directly it leads away.
            float bestScore = float.NegativeInfinity;
            float bestX = dx, bestZ = dz;
            float bestClear = 10f;
            for (int i = 0; i < FleeTurns.Length; i++)
            {
                float ca = Mathf.Cos(FleeTurns[i]);
                float sa = Mathf.Sin(FleeTurns[i]);
                float rx = dx * ca - dz * sa;
                float rz = dx * sa + dz * ca;
                // Example scores: straight away with only 30 u clear gives 30/90·1.3 + 1 ≈ 1.43. A
                // 0.61 rad turn that is fully clear gives 1.3 + cos 0.61 ≈ 2.12, so the open side
                // wins.
                float free = SwingCityBoxes.WalkerClearRun(o.anchor.x, o.anchor.z, o.anchor.y, rx, rz, 90f, 2.2f);
                float score = free / 90f * 1.3f + ca;
                if (score > bestScore)
                {
                    bestScore = score;
                    bestX = rx;
                    bestZ = rz;
                    bestClear = free;
                }
            }
            // Head 6 u short of whatever blocks that heading, at least 10 u out.
            float destDist = Mathf.Max(10f, bestClear - 6f);
            // Example: with a heading clear for the full 90 u, the destination is 84 u out. With
            // only 12 u clear it is still 10 u out.
            Vector3 dest = new Vector3(o.anchor.x + bestX * destDist, 0f, o.anchor.z + bestZ * destDist);
            dest.y = SwingCityBoxes.StreetSurfaceHeightAt(dest.x, dest.z);
            o.flankPos = dest;
        }

        /// <summary>
        /// With 3+ of the van crew standing and nobody already flanking, the last
        /// willing member in the crew list runs out to the target's side.
        /// </summary>
        private static bool TryFlank(SwingOpponent o, Vector3 tgt, float toPL)
        {
            // Only crooks tied to a van can flank. This gives one flanker per crew.
            SwingVan v = SwingVanController.VanOf(o);
            if (v == null)
            {
                return false;
            }
            int alive = 0;          // crew still fit to fight
            SwingOpponent willing = null;
            for (int i = 0; i < v.passengers.Count; i++)
            {
                SwingOpponent q = v.passengers[i];
                // Only standing crew off the van and not dismounting count, whether as fit members
                // or as flank candidates.
                if (q.populationDisabled || q.Dead || q.vanPassenger || q.dismount
                    || q.state != "stand")
                {
                    continue;
                }
                alive++;
                if (q.tac == "flank")
                {
                    return false;              // a teammate is already flanking
                }
                if (!q.flankDone && q.tac != "reload" && q.tac != "flee")
                {
                    // willing ends up as the last eligible member in passenger order. Only that
                    // member may flank, and only if it is o.
                    willing = q;
                }
            }
            if (alive < 3 || willing != o)
            {
                return false;
            }
            // Flank spot: 60-140 u from the target, mostly off to one side.
            float dx = o.anchor.x - tgt.x;
            float dz = o.anchor.z - tgt.z;
            float dl = Mathf.Sqrt(dx * dx + dz * dz);
            if (dl < 0.001f)
            {
                return false;
            }
            dx /= dl; dz /= dl;
            // skinIdx parity picks the side: even goes to the left of the target-to-o line, odd to
            // the right.
            float side = ((o.skinIdx & 1) == 0 ? 1f : -1f);
            float fx = -dz * side;
            float fz = dx * side;
            // Example: a target 100 u away gives a flank distance of 80. The 0.35/0.94 mix puts
            // the spot about 70° off the current line, on o's side of the target.
            float fDist = Mathf.Clamp(toPL * 0.8f, 60f, 140f);
            float px = dx * 0.35f + fx * 0.94f;
            float pz = dz * 0.35f + fz * 0.94f;
            float pl2 = Mathf.Sqrt(px * px + pz * pz);
            Vector3 spot = new Vector3(
                tgt.x + (px / pl2) * fDist,
                0f,
                tgt.z + (pz / pl2) * fDist);
            spot.y = SwingCityBoxes.StreetSurfaceHeightAt(spot.x, spot.z);
            // The one flank attempt is used up before the spot test, so a blocked spot still stops
            // this crook from trying again.
            o.flankDone = true;
            if (!SwingOpponentAI.FreeStandingSpot(ref spot))
            {
                return false;              // no clear spot
            }
            o.flankPos = spot;
            o.tac = "flank";
            o.tacT = 0f;
            o.hasCover = false;
            Bark(o, "flank", 3f);
            return true;
        }

        /// <summary>
        /// Cop tactics: track whether the target is a fleeing crook, count no-sight time, call
        /// backup when outnumbered, and take cover unless a chase condition holds. The chase cases
        /// leave tac empty, and Steer then returns control to the caller.
        /// </summary>
        private static void ThinkCop(SwingOpponent o, float step, IReadOnlyList<SwingOpponent> opps,
            Vector3? foe, Vector3 tgt, float toPL, bool atCar)
        {
            if (!foe.HasValue)
            {
                o.tac = "";
                o.hasCover = false;
                o.tgtFleeing = false;
                return;
            }
            SwingOpponent foeOpp = null;
            for (int i = 0; i < opps.Count; i++)
            {
                // The foe is found by matching its N[1] position to the given foe position. If no
                // opponent matches, tgtFleeing stays false.
                if (opps[i].N[1].pos == foe.Value)
                {
                    foeOpp = opps[i];
                    break;
                }
            }
            bool was = o.tgtFleeing;
            o.tgtFleeing = foeOpp != null && foeOpp.faction == "crook" && foeOpp.tac == "flee";
            if (o.tgtFleeing && !was)
            {
                Bark(o, "pursuit", 3f);
            }
            if (toPL < 420f)
            {
                // Line of sight is tested only within 420 u. Farther off, noSightT keeps its last
                // value.
                o.noSightT = SwingBullets.GunnerLOS(o, tgt, false) ? 0f : o.noSightT + step;
            }
            o.backupT -= step;
            if (o.backupT <= 0f)
            {
                // The backup count runs every 1.5 s. It counts non-ragdoll, non-passenger bodies
                // within 260 u (67600 = 260²).
                o.backupT = 1.5f;
                int crooks = 0, cops = 0;
                for (int i = 0; i < opps.Count; i++)
                {
                    SwingOpponent q = opps[i];
                    if (q.populationDisabled || q.vanPassenger || q.Dead || q.state == "ragdoll")
                    {
                        continue;
                    }
                    if ((q.anchor - o.anchor).sqrMagnitude > 67600f)
                    {
                        continue;
                    }
                    if (q.faction == "crook")
                    {
                        crooks++;
                    }
                    else if (q.faction == "cop")
                    {
                        cops++;
                    }
                }
                // _backupAt is shared by all cops, so backup is reported at most once every 18 s
                // overall, whichever cop sees the need.
                if (crooks > cops && Time.time > _backupAt)
                {
                    _backupAt = Time.time + 18f;
                    o.backupT = 18f;
                    SwingCopCars.Report(o.anchor);
                    Bark(o, "backup", 2f);
                }
            }
            if (o.tac == "cover" && o.hasCover)
            {
                // Re-check the wall is still between us and the target.
                float ddx = o.coverPos.x - tgt.x;
                float ddz = o.coverPos.z - tgt.z;
                float d2 = ddx * ddx + ddz * ddz;
                // A cop drops cover when the target comes within 54 u (2916 = 54²), goes past 330
                // u, or is no longer shielded.
                if (d2 < 2916f || d2 > 108900f || Shielded(o.coverPos, tgt) == 0)
                {
                    o.hasCover = false;
                }
            }
            if (o.tac == "cover" && o.noSightT > 3.5f)
            {
                o.tac = "";
                o.hasCover = false;
            }
            // Cops chase instead of covering when at a car, when the target is a fleeing crook,
            // when sight has been lost for over 3.5 s, or when the target is inside 58 u.
            bool chase = atCar || o.tgtFleeing || o.noSightT > 3.5f || toPL < 58f;
            if (chase)
            {
                if (o.tac == "cover")
                {
                    o.tac = "";
                    o.hasCover = false;
                }
                return;
            }
            if (!o.hasCover)
            {
                // Cop cover sits farther out than crook cover: at least 58 u, ideally 115 u, and
                // it always needs a peek point for city-box cover.
                if (FindCover(o, opps, tgt, 58f, 300f, 115f, true,
                    out o.coverPos, out o.coverLow, out o.peekPos, out o.hasPeek))
                {
                    o.hasCover = true;
                    o.tac = "cover";
                    o.noSightT = 0f;
                    Bark(o, "cover", 8f);
                }
                else
                {
                    o.tac = "";
                    // A failed search delays the next cop think to 1.2 to 1.6 s.
                    o.thinkTac = 1.2f + UnityEngine.Random.value * 0.4f;
                }
            }
        }

        /// <summary>Steers one body for a frame; returns whether the tactics took over
        /// the movement.</summary>
        public static bool Steer(SwingOpponent o, float dt, IReadOnlyList<SwingOpponent> opps,
            Vector3 tgt, bool tgtIsPlayer, float toPL, float fx, float fz,
            ref float moveX, ref float moveZ, ref float targetSpeed, out bool wantAim)
        {
            wantAim = false;
            float skill = SwingOpponentAI.VillainSkill;
            // A cop that is chasing straightens up and leaves movement to the caller.
            if (o.faction == "cop" && (o.tgtFleeing || o.noSightT > 3.5f))
            {
                o.crouch = Mathf.MoveTowards(o.crouch, 0f, dt * 4f);
                return false;
            }
            if (o.tac == "flee")
            {
                // Within 10 u the fleeing body does not steer, and the caller's movement applies.
                if (toPL < 10f)
                {
                    return false;
                }
                o.aiMode = "chase";
                float ddx = o.flankPos.x - o.anchor.x;
                float ddz = o.flankPos.z - o.anchor.z;
                float dl2 = Mathf.Sqrt(ddx * ddx + ddz * ddz);
                if (dl2 > 4f)
                {
                    moveX = ddx / dl2;
                    moveZ = ddz / dl2;
                }
                else
                {
                    // Once within 4 u of the flee destination, it moves opposite to (fx, fz) with
                    // a sideways strafe mix of 0.3.
                    moveX = -fx + fz * o.strafe * 0.3f;
                    moveZ = -fz - fx * o.strafe * 0.3f;
                }
                targetSpeed = 12.5f + skill * 3f;
                FaceMove(o, moveX, moveZ, dt);
                o.crouch = Mathf.MoveTowards(o.crouch, 0f, dt * 4f);
                return true;
            }
            // At close range, or while advancing, the tactics let go so the caller's movement
            // applies.
            if (toPL < 22f || o.tac == "advance")
            {
                o.crouch = Mathf.MoveTowards(o.crouch, 0f, dt * 4f);
                return false;
            }
            if (o.tac == "flank")
            {
                // Run to the flank spot; Think drops back to cover on timeout or arrival.
                float ddx = o.flankPos.x - o.anchor.x;
                float ddz = o.flankPos.z - o.anchor.z;
                float dl = Mathf.Sqrt(ddx * ddx + ddz * ddz);
                if (dl < 0.001f)
                {
                    return false;
                }
                o.aiMode = "chase";
                moveX = ddx / dl;
                moveZ = ddz / dl;
                // A flanker runs at 12 + 3.5·skill, slightly faster than the 12.5 + 3·skill of a
                // fleeing body whenever skill is above 1.
                targetSpeed = 12f + skill * 3.5f;
                FaceMove(o, moveX, moveZ, dt);
                o.crouch = Mathf.MoveTowards(o.crouch, 0f, dt * 4f);
                return true;
            }
            bool noCover = o.tac == "reload" || o.tac == "hurt";
            if (o.tac == "peek" && o.hasPeek)
            {
                float ddx = o.peekPos.x - o.anchor.x;
                float ddz = o.peekPos.z - o.anchor.z;
                float dl = Mathf.Sqrt(ddx * ddx + ddz * ddz);
                o.crouch = Mathf.MoveTowards(o.crouch, 0f, dt * 5f);
                o.aiMode = "circle";
                // The body walks to the peek point for up to 2.5 s of tactic time. After arriving
                // or timing out it switches back to cover, but still shoots this frame if it can.
                if (dl > 2.5f && o.tacT < 2.5f)
                {
                    moveX = ddx / dl;
                    moveZ = ddz / dl;
                    targetSpeed = 7f;
                    return true;
                }
                if (dl <= 2.5f || o.tacT >= 2.5f)
                {
                    o.tac = "cover";
                    o.tacT = 0f;
                }
                if (o.attackCool <= 0f && SwingBullets.GunnerLOS(o, tgt, tgtIsPlayer))
                {
                    wantAim = true;
                    o.noSightT = 0f;
                }
                else
                {
                    // No sight from the peek point increases the no-sight count by one on each
                    // such call.
                    o.noSightT++;
                }
                return true;
            }
            if ((o.tac == "cover" || noCover) && o.hasCover)
            {
                float ddx = o.coverPos.x - o.anchor.x;
                float ddz = o.coverPos.z - o.anchor.z;
                float dl = Mathf.Sqrt(ddx * ddx + ddz * ddz);
                if (dl > 3f)
                {
                    o.aiMode = "chase";
                    moveX = ddx / dl;
                    moveZ = ddz / dl;
                    // Running speed eases off near the spot: dl·3 + 4 is the cap whenever dl is
                    // under 3 + skill. Crouching starts within 12 u.
                    targetSpeed = Mathf.Min(13f + skill * 3f, dl * 3f + 4f);
                    o.crouch = Mathf.MoveTowards(o.crouch, dl < 12f ? 0.4f : 0f, dt * 3f);
                    return true;
                }
                o.aiMode = "circle";
                // Within 3 u, the raw offset is the move vector and dl·2 is the speed, so the body
                // settles onto the spot with little speed left.
                moveX = ddx;
                moveZ = ddz;
                targetSpeed = dl * 2f;
                // Bodies that are reloading, hurt, or broken and over 90 u away stay crouched and
                // never try to fire.
                if (noCover || (o.broke && toPL > 90f))
                {
                    o.crouch = Mathf.MoveTowards(o.crouch, 1f, dt * 5f);
                    return true;
                }
                o.crouch = Mathf.MoveTowards(o.crouch, 1f, dt * 5f);
                if (o.attackCool > 0f)
                {
                    return true;
                }
                o.losT -= dt;
                if (o.losT > 0f)
                {
                    return true;
                }
                // Line of sight is tested only every 0.3 to 0.5 s, and only after the shoot
                // cooldown has ended.
                o.losT = 0.3f + UnityEngine.Random.value * 0.2f;
                // Without a fire token the body stays down in cover and tries again after the next
                // LOS interval.
                if (!FireToken(o, opps))
                {
                    return true;
                }
                if (SwingBullets.GunnerLOS(o, tgt, tgtIsPlayer))
                {
                    wantAim = true;
                    o.noSightT = 0f;
                    if (o.faction == "crook")
                    {
                        Bark(o, "suppress", 7f);
                    }
                }
                else if (o.hasPeek)
                {
                    o.tac = "peek";
                    o.tacT = 0f;
                }
                else
                {
                    // The wait just set in losT is added to the no-sight time, which leads Think
                    // toward advancing once it passes 3.5.
                    o.noSightT += o.losT;
                }
                return true;
            }
            // A body that needs cover but has none backs away from (fx, fz) at speed 6 with half
            // strafe.
            if (noCover)
            {
                o.aiMode = "backoff";
                moveX = -fx + fz * o.strafe * 0.5f;
                moveZ = -fz - fx * o.strafe * 0.5f;
                targetSpeed = 6f;
                o.crouch = Mathf.MoveTowards(o.crouch, 0f, dt * 4f);
                return true;
            }
            o.crouch = Mathf.MoveTowards(o.crouch, 0f, dt * 4f);
            if (o.faction == "cop")
            {
                return false;
            }
            // Far off, or free to shoot with a token: leave it to the main AI.
            // Otherwise circle the target, drifting toward about 90 u off.
            if (toPL > 160f)
            {
                return false;
            }
            if (o.attackCool <= 0f && FireToken(o, opps))
            {
                return false;
            }
            o.aiMode = "circle";
            // Example: at 150 u band is 1, so 0.8 of (fx, fz) is added to the strafe. At 90 u band
            // is 0, which gives pure strafe. At 30 u band is -1, which reverses that drift.
            float band = Mathf.Clamp((toPL - 90f) / 60f, -1f, 1f);
            moveX = fz * o.strafe + fx * band * 0.8f;
            moveZ = -fx * o.strafe + fz * band * 0.8f;
            targetSpeed = 7f + skill * 3f;
            return true;
        }

        /// <summary>
        /// Turns forward toward the move direction on the flat plane at a rate of min(1, dt·10). At
        /// dt = 1/60, each frame covers about 17% of the gap. Near-zero moves leave forward
        /// unchanged.
        /// </summary>
        private static void FaceMove(SwingOpponent o, float mx, float mz, float dt)
        {
            float m = Mathf.Sqrt(mx * mx + mz * mz);
            if (m < 0.001f)
            {
                return;
            }
            float t = Mathf.Min(1f, dt * 10f);
            o.forward = new Vector3(
                o.forward.x + (mx / m - o.forward.x) * t,
                0f,
                o.forward.z + (mz / m - o.forward.z) * t).normalized;
        }

        /// <summary>
        /// Turns in radians off straight-away, tried from the straightest outward, in steps of
        /// about 35° up to about 105°.
        /// </summary>
        private static readonly float[] FleeTurns = new float[] { 0f, 0.61f, -0.61f, 1.22f, -1.22f, 1.83f, -1.83f };

        /// <summary>
        /// Shared backup cooldown for all cops. Its negative start value lets the first qualifying
        /// check report right away.
        /// </summary>
        private static float _backupAt = -99f;
    }
}
