/*
 * Tests fights in the booted world. They cover crooks seeing and shooting the hero, damage and
 * ragdolls on both sides, cover, fire tokens, the hero's death and return, and the morality
 * record. They also cover rounds breaking lamps, panes and car glass, the rival, panicking
 * bystanders, the kill cam, and where the opponent director stands crooks. Most tests start
 * through Boot, which fixes the crook count and turns the police and cameo walkers off. Transforms
 * are in scene units; crooks, rounds and the rival use world units U times larger. Several tests
 * put changed static settings back before they end.
 */
using System.Collections.Generic;
using System.Linq;
using Swing.UnityPort;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Swing.Tests
{
    public class FightTests : Scene
    {
        /// <summary>
        /// Scene to world is × U and back is ÷ U. The open ground at world x 20200 is 20200 / 6.76
        /// ≈ 2988.2 on the hero's transform.
        /// </summary>
        const float U = 6.76f;

        /// <summary>Boots the start with the given crooks and no police, the hero held still.</summary>
        static (SwingOpponentDirector dir, GameObject hero) Boot(int crooks)
        {
            Host.Boot(typeof(SwingWorldSession).Assembly);
            var dir = Object.FindFirstObjectByType<SwingOpponentDirector>();
            var hero = Object.FindFirstObjectByType<SwingPlayerCombatState>().gameObject;
            // With his motor off the hero stays where a test sets his transform.
            hero.GetComponent<SwingPlayerMotor>().enabled = false;
            Frames(1);
            // The saved settings are put on the director on the first frame; the test's counts after.
            dir.enemyPopulation = crooks;
            dir.policeEnabled = false;
            Object.FindFirstObjectByType<SwingBystanders>().cameos = 0;
            // A second frame runs with the new counts in place before the test goes on.
            Frames(1);
            return (dir, hero);
        }

        /// <summary>Stands the first crook on a free spot near the hero with a clear line to him.</summary>
        static SwingOpponent CrookInSight(SwingOpponentDirector dir, GameObject hero, float range)
        {
            // The crook's slot, on the street even if the grid has held him back out of sight.
            var o = dir.Opponents[0];
            // Putting the slot back in play lets the director count and show him.
            o.populationDisabled = false;
            Vector3 h = hero.transform.position * U;
            // Sixteen bearings 22.5° apart are tried in turn around the hero at the given world
            // range. For example b = 4 gives a = π/2 and the spot (h.x, 0, h.z + range).
            for (int b = 0; b < 16; b++)
            {
                float a = b * Mathf.PI / 8f;
                var spot = new Vector3(h.x + Mathf.Cos(a) * range, 0f, h.z + Mathf.Sin(a) * range);
                // FreeStandingSpot may move the spot by ref; bearings where it returns false are
                // skipped.
                if (!SwingOpponentAI.FreeStandingSpot(ref spot)) continue;
                o.anchor = spot;
                // sx and sz are set to the same spot as the anchor.
                o.sx = spot.x; o.sz = spot.z;
                SwingOpponentPose.PrepareStanding(o, "idle");
                // The first bearing with a gunner line to the hero wins. One frame then runs with
                // the crook in his new pose before he is returned.
                if (SwingBullets.GunnerLOS(o, h, true)) { Frames(1); return o; }
            }
            // No bearing gave both a free spot and a clear line; callers assert that a crook came
            // back.
            return null;
        }

        [Fact]
        public void ACrookOnTheStreetSeesHimAndHisRoundsHitHim()
        {
            var (dir, hero) = Boot(1);
            // With a population of one, every crook slot after the first must be switched off.
            Assert.All(dir.Opponents.Where(q => q.faction == "crook").Skip(1), q => Assert.True(SwingOpponentDirector.Off(q)));
            var o = CrookInSight(dir, hero, 90f);
            Assert.NotNull(o);
            Assert.True(dir.Shows(o));
            var health = hero.GetComponent<SwingPlayerDamage>();
            float window = SwingOpponentDirector.Window;
            // The window is shortened to two seconds inside try, and the finally block puts the
            // old value back even if an assertion fails.
            SwingOpponentDirector.Window = 2f;
            try
            {
                // He has up to sixty frames to notice the hero, and up to three hundred more to
                // land a hit.
                for (int i = 0; i < 60 && !o.noticed; i++) Frames(1);
                Assert.True(o.noticed);
                float saw = Time.time;
                for (int i = 0; i < 300 && health.Taken == 0f; i++) Frames(1);
                // As a worked bound, a VillainSkill of 1 would let the first hit come no sooner
                // than 2 − 0.4 = 1.6 seconds after he noticed.
                Assert.True(health.Taken > 0f);
                // He answers once the response window has run, no sooner.
                Assert.True(Time.time - saw >= SwingOpponentDirector.Window - SwingOpponentAI.VillainSkill * 0.4f);
            }
            finally { SwingOpponentDirector.Window = window; }
        }

        [Fact]
        public void HisBlowsAndRoundsPutACrookDownForGood()
        {
            var (dir, hero) = Boot(1);
            var o = CrookInSight(dir, hero, 60f);
            // The record is taken before any harm, so the fight below can be shown to leave it
            // unchanged.
            float record = SwingMorality.Record;
            // His round takes some health and staggers him on his feet.
            Vector3 his = hero.transform.position * U + Vector3.up * 8f;
            his += (o.N[1].pos - his).normalized * 20f;   // out past his own body
            SwingBullets.Instance.FireFrom(his, o.N[1].pos - his, 80f, 0f);
            Frames(10);
            Assert.True(o.health < o.maxHealth);
            Assert.Equal("stand", o.state);
            // His strikes stagger him; the one that kills him throws him and the body settles.
            for (int i = 0; i < 4 && !o.Dead; i++) { o.cd = 0f; SwingOpponentDamage.Hit(o, 1f, 0f, 80f, 26f); Assert.True(o.Dead || o.state == "stand"); }
            Assert.True(o.Dead);
            Assert.Equal("ragdoll", o.state);
            Assert.Equal(record, SwingMorality.Record);   // a crook fighting him costs his record nothing
            // The body gets up to three hundred frames to pass from "ragdoll" to "dead".
            for (int i = 0; i < 300 && o.state != "dead"; i++) Frames(1);
            Assert.Equal("dead", o.state);
        }

        [Fact]
        public void AGangCrookUnderFireTakesCoverBehindAWall()
        {
            var (dir, hero) = Boot(1);
            // The crook's slot, already hurt: he knows there is a fight, so the grid keeps him
            // where he is put (a fresh man is never stood up in the hero's sight).
            var o = dir.Opponents[0];
            // The slot is made live, hurt below full health and set as already having noticed the
            // hero.
            o.populationDisabled = false;
            o.health = 80f;
            o.noticed = true;
            // Open ground past the city's edge, with one wall between him and the hero.
            var p = new Vector3(20200f, 0f, 0f);
            // The hero's transform takes the scene position of world point p.
            hero.transform.position = p / U;
            // The box stands at world x 20040, between the crook near 20000 and the hero at 20200.
            // It is 10 wide on x, 40 deep on z and 40 tall. The finally block removes the last
            // entry in the list, which is this box.
            SwingCityBoxes.Boxes.Add(new SwingCityBoxes.Box { x = 20040f, z = 0f, w = 10f, d = 40f, top = 40f });
            try
            {
                // The crook stands 40 units short of the wall on the far side from the hero, 12
                // off the line between them.
                o.anchor = new Vector3(20000f, 0f, 12f);
                o.sx = o.anchor.x; o.sz = o.anchor.z;
                Frames(1);
                // One frame in, the tactics must apply to this crook.
                Assert.True(SwingTactics.Uses(o));
                // The crook gets up to three hundred frames to find cover within four units of
                // where he stands.
                for (int i = 0; i < 300 && !(o.hasCover && (o.coverPos - o.anchor).magnitude < 4f); i++) Frames(1);
                Assert.True(o.hasCover);
                // A nonzero Shielded result means the wall stands between the cover spot and the
                // hero at p.
                Assert.NotEqual(0, SwingTactics.Shielded(o.coverPos, p));
                Assert.True((o.coverPos - o.anchor).magnitude < 4f);
            }
            finally { SwingCityBoxes.Boxes.RemoveAt(SwingCityBoxes.Boxes.Count - 1); }
        }

        [Fact]
        public void OnlyTwoCrooksOrThreeCopsFireAtOnce()
        {
            // A bare opponent of the given side and aiMode, not placed in the world.
            SwingOpponent Man(string side, string mode) => new SwingOpponent { faction = side, aiMode = mode };
            var crooks = new List<SwingOpponent> { Man("crook", "aim"), Man("crook", "burst"), Man("crook", "chase") };
            // Only one other crook (in "aim") is firing, so the crook in "chase" gets a token.
            Assert.True(SwingTactics.FireToken(crooks[2], new List<SwingOpponent> { crooks[0], crooks[2] }));
            // "aim" and "burst" already make two firing crooks, so the third is refused.
            Assert.False(SwingTactics.FireToken(crooks[2], crooks));
            var cops = new List<SwingOpponent> { Man("cop", "aim"), Man("cop", "burst"), Man("cop", "") };
            // Two cops firing leave room for the third cop.
            Assert.True(SwingTactics.FireToken(cops[2], cops));
            cops.Insert(0, Man("cop", "aim"));
            // With a second "aim" cop there are three firing cops, so the one with an empty mode
            // is refused.
            Assert.False(SwingTactics.FireToken(cops[3], cops));
        }

        [Fact]
        public void HeGoesDownAfterHisRoundsAndComesBackWhole()
        {
            var (_, hero) = Boot(0);
            var health = hero.GetComponent<SwingPlayerDamage>();
            // SuperLife is a static switch; ten rounds with it on leave him alive.
            SwingPlayerDamage.SuperLife = true;
            for (int i = 0; i < 10; i++) health.Round(true);
            Assert.False(SwingPlayerDamage.Dead);     // with his powers he can't die
            SwingPlayerDamage.SuperLife = false;
            // Once it is off, a single further round puts him down.
            health.Round(false);
            Assert.True(SwingPlayerDamage.Dead);
            Assert.True(hero.GetComponent<SwingPlayerCombatState>().TakeBullet(1f, 0f, true));   // rounds fly on over him
            // 250 frames later he is back up with no damage counted.
            Frames(250);
            Assert.False(SwingPlayerDamage.Dead);
            Assert.Equal(0f, health.Taken);
        }

        [Fact]
        public void HarmCostsHisRecordByWhoItWas()
        {
            // The record starts at zero here and is zeroed again at the end, so other tests see a
            // clean start.
            SwingMorality.SetRecord(0f);
            SwingMorality.Harm(SwingMorality.Who.Fighting, 1f, "test", Vector3.zero);
            // Harm to someone fighting him costs nothing.
            Assert.Equal(0f, SwingMorality.Record);
            SwingMorality.Harm(SwingMorality.Who.Defenceless, 1f, "test", Vector3.zero);
            // At an amount of 1, harm to the defenceless costs H / 100.
            Assert.Equal(-SwingMorality.H / 100f, SwingMorality.Record, 4);
            SwingMorality.Harm(SwingMorality.Who.Cop, 1f, "test", Vector3.zero);
            // A cop costs a further H·(1 − FCop) / 100; were H 10 and FCop 0.5, the record would
            // fall from −0.1 to −0.15.
            Assert.Equal(-(SwingMorality.H + SwingMorality.H * (1f - SwingMorality.FCop)) / 100f, SwingMorality.Record, 4);
            SwingMorality.Help(1f, "test");
            // After one help the record's standing reads "UNKNOWN".
            Assert.Equal("UNKNOWN", SwingMorality.Standing);
            SwingMorality.SetRecord(0f);
        }

        [Fact]
        public void ARoundPutsOutTheStreetLampItPasses()
        {
            Boot(0);
            Assert.True(SwingStreetLamps.BulbCount > 0);
            // BulbAt gives world units: the firing point 30 units along −x is passed to FireFrom
            // unscaled.
            Vector3 bulb = SwingStreetLamps.BulbAt(0);
            Vector3 from = bulb + new Vector3(-30f, 0f, 0f);
            SwingBullets.Instance.FireFrom(from, bulb - from, 60f, 0f);
            Frames(4);
            // Only the bulb the round crossed goes out; its neighbour stays lit.
            Assert.False(SwingStreetLamps.Lit(0));
            Assert.True(SwingStreetLamps.Lit(1));
        }

        [Fact]
        public void ARoundThroughAPaneBreaksItPutsUpThePigeonsAndKnocksOutItsTeeth()
        {
            Boot(0);
            // Sorting by instance id fixes which pane is first.
            var panes = Object.FindObjectsByType<SwingApartmentGlass>(FindObjectsSortMode.InstanceID);
            Assert.NotEmpty(panes);
            // A round fired square at the first pane, from a step out from the glass.
            Bounds b = panes[0].GetComponent<Collider>().bounds;
            // The pane's thin side gives its facing: a bounds box narrower on x than on z is
            // crossed along x.
            Vector3 across = b.size.x < b.size.z ? Vector3.right : Vector3.forward;
            // Birds within six scene units of the pane centre count as the ones on its sill; the
            // first bird's height marks the sill.
            var birds = SwingPigeons.All.Where(q => (q.position - b.center).magnitude < 6f).ToList();
            Assert.NotEmpty(birds);
            float sill = birds[0].position.y;
            // The round starts two scene units out on the +across side and flies back through the
            // glass; the × U turns that point into world units.
            SwingBullets.Instance.FireFrom((b.center + across * 2f) * U, -across, 40f, 0f);
            Frames(4);
            Assert.True(panes[0].Broken);
            // Every nearby bird has risen more than two units above the sill.
            Assert.All(birds, q => Assert.True(q.position.y > sill + 2f));
            var teeth = Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).Where(q => q.name == SwingGlassShards.ToothName).ToList();
            // The broken pane leaves three teeth, found by their object name.
            Assert.Equal(3, teeth.Count);
            // A second round through a tooth knocks it out.
            Vector3 tooth = teeth[0].position;
            SwingBullets.Instance.FireFrom((tooth + across * 2f) * U, -across, 40f, 0f);
            Frames(4);
            // A destroyed Unity object compares equal to null, so this shows the second round
            // removed the tooth.
            Assert.True(teeth[0] == null);
        }

        [Fact]
        public void HeBreaksAPaneHeRunsIntoButNoWall()
        {
            Boot(0);
            var pane = Object.FindFirstObjectByType<SwingApartmentGlass>();
            Bounds b = pane.GetComponent<Collider>().bounds;
            Vector3 across = b.size.x < b.size.z ? Vector3.right : Vector3.forward;
            // A three-unit ray from two units out reaches the pane's collider.
            Assert.True(Physics.Raycast(b.center + across * 2f, -across, out RaycastHit hit, 3f));
            Assert.True(SwingWindowBreak.TryBreak(hit, -across));
            Assert.True(pane.Broken);
            // The pane broken here was closed before it broke.
            Assert.False(SwingWindowBreak.LastWasOpen);
            // The primitive cube has a unit box collider; set at (0, 500, 0), its near face is at
            // z = −0.5, which the five-unit ray from z = −3 reaches.
            var wall = GameObject.CreatePrimitive(PrimitiveType.Cube);
            wall.transform.position = new Vector3(0f, 500f, 0f);
            // The ray must hit the cube so that TryBreak is handed a non-glass hit.
            Assert.True(Physics.Raycast(new Vector3(0f, 500f, -3f), Vector3.forward, out hit, 5f));
            Assert.False(SwingWindowBreak.TryBreak(hit, Vector3.forward));
        }

        [Fact]
        public void ARoundThroughACarsCabinBreaksItsGlass()
        {
            Boot(0);
            var cars = SwingTraffic.Instance.Cars;
            // From the cars with no other car within twelve scene units, the one nearest the
            // origin is taken, so the round can only meet this car.
            var car = cars.Where(c => c.root != null && !cars.Any(o => o != c && (o.root.position - c.root.position).magnitude < 12f))
                .OrderBy(c => c.root.position.sqrMagnitude).First();
            // The cabin's renderer is looked up by its path under the car root; a disabled
            // renderer shows the glass as broken.
            var cabin = car.root.Find("StreetBody/Cabin").GetComponent<Renderer>();
            Assert.True(cabin.enabled);
            // From in front of the car, level with the middle of the glass: over the bonnet.
            Vector3 at = cabin.bounds.center, ahead = -car.root.forward;
            // The round starts five units ahead of the glass's centre and flies back at it, over
            // the bonnet.
            SwingBullets.Instance.FireFrom((at + ahead * 5f) * U, -ahead, 40f, 0f);
            Frames(6);
            Assert.False(cabin.enabled);
        }

        [Fact]
        public void TheFightInTheAirPutsUpHelicoptersInTheWorld()
        {
            Boot(0);
            // Begin returns true once the flying part of the dam story has started; the finally
            // block always ends it.
            Assert.True(SwingStoryDam.Begin(SwingStoryDam.Fly));
            try
            {
                Frames(2);
                var helis = Object.FindObjectsByType<SwingHeli>(FindObjectsSortMode.None);
                // Five helicopters stand in the world, and each one's damage component is in
                // SwingHeliDamage.All.
                Assert.Equal(5, helis.Length);
                Assert.All(helis, h => Assert.Contains(h.GetComponent<SwingHeliDamage>(), SwingHeliDamage.All));
            }
            finally { SwingStoryDam.End(); }
        }

        [Fact]
        public void AnArrangementSetsTheArmysArrangedOptionsTogether()
        {
            SwingArmyOptions.Arrange(3);
            Assert.Equal(64, SwingArmyOptions.MenAtOnce);
            Assert.False(SwingArmyOptions.StandIns);
            Assert.True(SwingArmyOptions.Matches(3));
            Assert.False(SwingArmyOptions.Matches(0));
            // Arrangement 0 sets 16 men at once.
            SwingArmyOptions.Arrange(0);
            Assert.Equal(16, SwingArmyOptions.MenAtOnce);
            Assert.True(SwingArmyOptions.Matches(0));
            // A row moved away from it no longer matches; the custom one keeps what is there.
            SwingArmyOptions.Pool = 40;
            Assert.False(SwingArmyOptions.Matches(0));
            SwingArmyOptions.Arrange(4);
            Assert.Equal(40, SwingArmyOptions.Pool);
            Assert.True(SwingArmyOptions.Matches(4));
            // Arrangement 0 is put back so later tests start from it.
            SwingArmyOptions.Arrange(0);
        }

        [Fact]
        public void TheRivalClosesInGoesDownUnderHisBlowsAndGetsUp()
        {
            var (_, hero) = Boot(0);
            var rival = Object.FindFirstObjectByType<SwingRival>();
            Assert.NotNull(rival);
            // Both are on open ground past the city; the rival stands 40 world units from the hero
            // along x.
            hero.transform.position = new Vector3(20200f, 0f, 0f) / U;
            rival.pos = new Vector3(20240f, 0f, 0f);
            Frames(30);
            // Within thirty frames he has closed at least five units and is approaching.
            Assert.True(rival.pos.x < 20235f);        // he comes at him
            Assert.Equal("approach", rival.mode);
            // One hit puts him into ragdoll with his health lowered and his chest node above the
            // ground.
            rival.TakeHit(1f, 0f, 104f, 20f);
            Assert.Equal("ragdoll", rival.mode);
            Assert.True(rival.health < SwingRival.MaxHealth);
            Assert.True(rival.Rag.N[1].pos.y > 0f);
            // He has up to four hundred frames to come out of ragdoll.
            for (int i = 0; i < 400 && rival.mode == "ragdoll"; i++) Frames(1);
            Assert.NotEqual("ragdoll", rival.mode);   // back on his feet
            rival.cd = 0f;
            // This hit, with the two added arguments, leaves him defeated.
            rival.TakeHit(1f, 0f, 104f, 20f, 0.25f, 1000f);
            Assert.True(rival.Defeated);
        }

        /// <summary>Past the title in the sandbox, the rival standing six units from him.</summary>
        static SwingRival RivalBesideHim()
        {
            // Enter is queued for frame 5; the loop below waits up to four hundred frames for the
            // settings screen to close.
            ScriptedInput.Add(5, "key press Enter");   // SANDBOX: his keys are his past the title
            var (_, hero) = Boot(0);
            for (int i = 0; i < 400 && hero.GetComponent<SwingInput>().SettingsOpen; i++) Frames(1);
            var rival = Object.FindFirstObjectByType<SwingRival>();
            hero.transform.position = new Vector3(20200f, 0f, 0f) / U;
            // Six world units on x from the hero's world position.
            rival.pos = new Vector3(20206f, 0f, 0f);
            return rival;
        }

        [Fact]
        public void HisPunchAndHisKickLandOnTheRival()
        {
            var rival = RivalBesideHim();
            // X is pressed on the next frame; twelve frames later the rival has lost 1 health and
            // backed off.
            ScriptedInput.Add(Host.Frame + 1, "key press X");
            Frames(12);
            Assert.Equal(SwingRival.MaxHealth - 1f, rival.health, 3);   // the first stage's punch
            Assert.Equal("backoff", rival.mode);
            // He is put back six units away, since backing off moved him.
            rival.pos = new Vector3(20206f, 0f, 0f);
            ScriptedInput.Add(Host.Frame + 1, "key press C");
            Frames(12);
            // The kick takes another 1.2, so 2.2 has gone in all.
            Assert.Equal(SwingRival.MaxHealth - 2.2f, rival.health, 3);   // and the kick after it
        }

        [Fact]
        public void HisPunchThatSpendsTheRivalsHealthPutsHimDownForGood()
        {
            var rival = RivalBesideHim();
            rival.health = 1f;                          // one punch from the end
            ScriptedInput.Add(Host.Frame + 1, "key press X");
            Frames(12);
            Assert.True(rival.Defeated);
            // Four hundred frames pass with no recovery, unlike the rival who was only knocked
            // down above.
            Frames(400);
            Assert.Equal("ragdoll", rival.mode);        // he stays down
        }

        [Fact]
        public void ARoundDropsABystanderAndTheOthersNearRun()
        {
            Boot(0);
            var crowd = Object.FindFirstObjectByType<SwingBystanders>();
            // Four cameo walkers are let in, and two frames pass for them to appear.
            crowd.cameos = 4;
            Frames(2);
            // One at a cop-car post only shrugs a round off. The round is fired from just above his
            // head: from a spot off to the side it may meet a passing car or another walker first.
            var c = crowd.Civs.First(q => q.routeActive && q.state == "stand" && !q.posted
                && SwingBullets.ClearLine(q.chest + Vector3.up * 12f, q.chest));
            // The round starts twelve units above his chest and flies straight down onto it.
            Vector3 from = c.chest + Vector3.up * 12f;
            SwingBullets.Instance.FireFrom(from, c.chest - from, 60f, 0f);
            Frames(8);
            Assert.True(c.isDead);
            Assert.Equal("ragdoll", c.state);
            // Every other live walker on a route within 250 world units of him is panicking.
            var near = crowd.Civs.Where(q => q != c && q.routeActive && !q.isDead && (q.pos - c.pos).magnitude < 250f).ToList();
            Assert.All(near, q => Assert.True(q.panicT > 0f));
            float chest = c.chest.y;
            Frames(60);
            // Sixty frames later his chest is lower than when he died.
            Assert.True(c.chest.y < chest);           // the body falls
        }

        [Fact]
        public void HeTakesLowCoverHoldsItAndLeaves()
        {
            // Into play from the title screen, as a player would.
            ScriptedInput.Add(5, "key press Enter");
            Host.Boot(typeof(SwingWorldSession).Assembly);
            // The SwingCover component is found on the hero's object.
            var hero = Object.FindFirstObjectByType<SwingCover>();
            Frames(10);
            for (int i = 0; i < 400 && hero.GetComponent<SwingInput>().SettingsOpen; i++) Frames(1);
            Assert.NotNull(hero);
            // The GUNNER ability is selected before cover is tried.
            SwingAbilityWheel.Reselect("GUNNER");
            // A low wall a metre and a half ahead of him, the way the camera looks.
            Vector3 look = Camera.main.transform.forward; look.y = 0f; look.Normalize();
            var wall = GameObject.CreatePrimitive(PrimitiveType.Cube);
            // A 3 × 1 × 0.4 cube, its centre 1.6 ahead and 0.5 up, faces him along the look; its
            // top is one scene unit up.
            wall.transform.position = hero.transform.position + look * 1.6f + Vector3.up * 0.5f;
            wall.transform.rotation = Quaternion.LookRotation(look);
            wall.transform.localScale = new Vector3(3f, 1f, 0.4f);
            Frames(2);
            // Each TakesPress call here stands for a cover press: this one sends him into cover,
            // and the later one takes him out three frames on.
            Assert.True(SwingCover.TakesPress());
            for (int i = 0; i < 120 && !SwingCover.Holding; i++) Frames(1);
            Assert.True(SwingCover.Holding);
            Assert.True(SwingCover.Low);
            // Behind the low wall the top of the body that can be hit is brought below the 9
            // given.
            Assert.True(SwingCover.HitTop(9f) < 9f);   // down behind it, his body is harder to hit
            Assert.True(SwingCover.TakesPress());
            Frames(3);
            Assert.False(SwingCover.Active);
        }

        [Fact]
        public void TheKillCamRidesHisScopedKillingRoundToTheManAndGivesTheViewBack()
        {
            ScriptedInput.Add(5, "key press Enter");   // SANDBOX: his gun is off over the title
            var (dir, hero) = Boot(1);
            for (int i = 0; i < 400 && hero.GetComponent<SwingInput>().SettingsOpen; i++) Frames(1);
            // Open ground past the city's edge, a crook 14 m off.
            hero.transform.position = new Vector3(20200f, 0f, 0f) / U;
            Frames(30);   // the director holds a fresh man back from his sight on open ground: the crook slot, put there
            var o = dir.Opponents[0]; o.populationDisabled = false;
            // 95 world units ahead on x, 95 / 6.76 ≈ 14.05 scene units.
            o.anchor = new Vector3(20295f, 0f, 0f);
            o.sx = o.anchor.x; o.sz = o.anchor.z;
            SwingOpponentPose.PrepareStanding(o, "idle");
            // At one health, a single round kills him.
            o.health = 1f;
            SwingAbilityWheel.Reselect("GUNNER");
            var gun = hero.GetComponent<SwingGunner>();
            gun.MissionWeapon(SwingGunner.Weapon.Sniper, 0);
            var rig = Object.FindAnyObjectByType<SwingCameraRig>();
            rig.SetFirstPerson(true);
            // At the screen centre (640, 360) the right button is held from the next frame, then
            // the middle button is clicked a frame later; after twenty frames the gun must be
            // scoped.
            ScriptedInput.Add(Time.frameCount + 1, "mouse down 640 360 right");
            ScriptedInput.Add(Time.frameCount + 2, "mouse click 640 360 middle");
            Frames(20);
            Assert.True(gun.Scoped);
            // The view straight at his chest, the scope only ride on.
            Vector3 eye = hero.transform.position + Vector3.up * rig.pivotHeight, to = o.N[1].pos / U - eye;
            // Yaw is atan2(x, z) and pitch is asin of the normalized y, both in degrees. A level
            // target straight along +x gives yaw 90 and pitch 0.
            rig.SnapLook(Mathf.Atan2(to.x, to.z) * Mathf.Rad2Deg, Mathf.Asin(to.normalized.y) * Mathf.Rad2Deg);
            SwingBulletCam.Mode = 1;
            // The shot at screen centre is taken two frames on, once the snapped view has turned.
            ScriptedInput.Add(Time.frameCount + 2, "mouse click 640 360");   // once the camera has turned
            Frames(12);
            Assert.True(o.Dead);
            Assert.True(SwingBulletCam.Riding);
            // The camera rides the round, time runs slow, and the man is dead.
            Assert.True(Time.timeScale < 1f);
            // The camera must be more than three units nearer the target than the eye is.
            Assert.True((Camera.main.transform.position - (eye + to)).magnitude < to.magnitude - 3f);
            // The ride gets up to three hundred frames to finish.
            for (int i = 0; i < 300 && SwingBulletCam.Riding; i++) Frames(1);
            Assert.False(SwingBulletCam.Riding);
            // Normal time is restored as soon as the ride ends.
            Assert.Equal(1f, Time.timeScale);
            Frames(1);
            // A frame after the ride, the camera is back at the eye.
            Assert.True((Camera.main.transform.position - eye).magnitude < 0.1f);
            // Mode 1 leaves a round from the hip alone; mode 0 rides none.
            Assert.False(SwingBulletCam.Ride(eye, eye + to, false).MoveNext());
            // Ride returns an enumerator; a first MoveNext of false means it yields nothing and
            // rides no round.
            SwingBulletCam.Mode = 0;
            Assert.False(SwingBulletCam.Ride(eye, eye + to, true).MoveNext());
            Assert.False(SwingBulletCam.Riding);
            // The kill cam mode is left at 2 when the test ends.
            SwingBulletCam.Mode = 2;
        }

        [Fact]
        public void AfterAJumpTheCrooksStandUpRoundHimOutOfHisSight()
        {
            var (dir, hero) = Boot(30);
            // The hero is moved to a scene position on a street.
            hero.transform.position = new Vector3(0f, 0.2f, -140.5f);   // a street place the map travels to
            Frames(2);
            Vector3 h = hero.transform.position * U;
            // The crooks the director has stood up after the move.
            var up = dir.Opponents.Where(q => q.faction == "crook" && !SwingOpponentDirector.Off(q)).ToList();
            Assert.NotEmpty(up);
            // None of them may be both within 330 world units of the hero and in a clear line from
            // 9 above his anchor to 6 above the hero.
            Assert.All(up, q => Assert.False(new Vector2(q.anchor.x - h.x, q.anchor.z - h.z).magnitude < 330f
                && SwingBullets.ClearLine(q.anchor + Vector3.up * 9f, h + Vector3.up * 6f)));
        }

        [Fact]
        public void AtTheQuayTheCrooksAndTheirCrimesStandUpOnLandNotOverTheSea()
        {
            var (dir, hero) = Boot(30);
            // The bridge's city end is in scene units; a fifth of a unit up keeps him on the
            // surface.
            hero.transform.position = SwingDam.BridgeCityEnd + Vector3.up * 0.2f;   // the grid half over the sea
            Frames(2);
            var up = dir.Opponents.Where(q => q.faction == "crook" && !SwingOpponentDirector.Off(q)).ToList();
            Assert.NotEmpty(up);
            // Every crook stood up there has his anchor on land.
            Assert.All(up, q => Assert.True(SwingOcean.IsLand(q.anchor.x, q.anchor.z)));
            for (int i = 0; i < 20; i++)
            {
                // Twenty draws of a crime spot between 1700 and 4700 world units out: each is
                // either none or on land.
                var spot = SwingOpponentDirector.CrimeSpot(hero.transform.position * U, 1700f, 4700f);
                Assert.True(spot == null || SwingOcean.IsLand(spot.Value.x, spot.Value.z));
            }
        }

        [Fact]
        public void TheCrooksAlarmLastsAsLongAsTheirFight()
        {
            var (dir, hero) = Boot(1);
            var o = CrookInSight(dir, hero, 90f);
            // Already aware of the hero, he fires a shot 50 units ahead along his own facing.
            o.noticed = true;
            SwingBullets.Instance.FireGunnerShot(o, o.anchor + o.forward * 50f, false, Vector3.zero);
            Frames(1);
            // One frame after the shot the crook alarm is raised.
            Assert.True(SwingOpponentAI.CrookAlarm);
            // With his health at zero, the alarm is cleared on the next frame.
            o.health = 0f;   // the last of them down: the cruisers go back to their beat
            Frames(1);
            Assert.False(SwingOpponentAI.CrookAlarm);
        }

        [Fact]
        public void WhileHeIsDownHisInputDoesNotMoveHimAndOnceBackItDoes()
        {
            // Booted directly, with the home screen switched off and the settings closed, so that
            // key input reaches the motor.
            Host.Boot(typeof(SwingWorldSession).Assembly);
            Frames(2);
            Object.FindFirstObjectByType<SwingHomeScreen>().enabled = false;
            var motor = Object.FindFirstObjectByType<SwingPlayerMotor>();
            motor.input.SetSettingsOpen(false);
            var health = motor.GetComponent<SwingPlayerDamage>();
            while (!SwingPlayerDamage.Dead) health.Round(true);
            // W is held from the next frame on; over sixty frames his ground position moves less
            // than 0.05.
            ScriptedInput.Add(Host.Frame + 1, "key down W");
            Vector3 from = motor.transform.position;
            Frames(60);
            Assert.True(SwingPlayerDamage.Dead);
            Assert.True(Vector3.ProjectOnPlane(motor.transform.position - from, Vector3.up).magnitude < 0.05f);
            // He has up to three hundred frames to come back.
            for (int i = 0; i < 300 && SwingPlayerDamage.Dead; i++) Frames(1);
            Assert.False(SwingPlayerDamage.Dead);
            from = motor.transform.position;
            Frames(60);
            // Back up, the same held key moves him more than one unit over sixty frames.
            Assert.True(Vector3.ProjectOnPlane(motor.transform.position - from, Vector3.up).magnitude > 1f);
        }
    }
}
