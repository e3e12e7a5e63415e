using System.Linq;
using Swing.UnityPort;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Swing.Tests
{
    /// <summary>The street traffic as the start joins it: cars on the city's lanes, loose bodies
    /// knocked out of them, and him at the wheel.</summary>
    public class TrafficTests : Scene
    {
        const float U = 6.76f;

        /// <summary>Boots the game with the same chances each run, so that the traffic is where the test expects it.</summary>
        static SwingTraffic Boot()
        {
            Random.InitState(7);
            Host.Boot(typeof(SwingWorldSession).Assembly);
            Frames(3);
            var traffic = SwingTraffic.Instance;
            Assert.NotNull(traffic);
            return traffic;
        }

        /// <summary>The moving lane car nearest him (he starts at the middle of the city).</summary>
        static SwingTraffic.Car Flowing(SwingTraffic traffic) =>
            traffic.Cars.Where(c => !c.loose && !c.parked && c.turn == null && c.speed > 20f).OrderBy(c => c.root.position.sqrMagnitude).First();

        [Fact]
        public void TrafficRunsBothWaysOnTheLanesAndTurnsAtJunctions()
        {
            var traffic = Boot();
            Assert.Equal(SwingTraffic.SourceCarCount, traffic.Cars.Count);
            // Both ways on both axes, each car on a lane of its road.
            Assert.Contains(traffic.Cars, c => c.dir > 0f);
            Assert.Contains(traffic.Cars, c => c.dir < 0f);
            foreach (var c in traffic.Cars.Where(c => c.turn == null))
            {
                float cell = c.alongZ ? SwingCityBoxes.CellX : SwingCityBoxes.CellZ;
                float road = (Mathf.Round(c.lane / cell - 0.5f) + 0.5f) * cell;
                Assert.Equal(SwingRoads.LaneAt(c.alongZ, road, c.dir, c.laneIdx), c.laneGoal, 2);
            }
            // The work trucks drive among them as long bodies.
            Assert.Equal(SwingWorkTrucks.DeliveryCount + SwingWorkTrucks.EngineCount + SwingWorkTrucks.AmbulanceCount, traffic.Rails.Count);
            var truckAt = traffic.Rails.ToDictionary(c => c, c => c.root.position);
            var axis = traffic.Cars.ToDictionary(c => c, c => c.alongZ);
            var at = traffic.Cars.ToDictionary(c => c, c => c.pos);
            Frames(360);
            // Cars moved along their lanes and some turned onto the other axis at a junction.
            Assert.Contains(traffic.Cars, c => axis.ContainsKey(c) && axis[c] == c.alongZ && Mathf.Abs(c.pos - at[c]) > 200f);
            Assert.Contains(traffic.Cars, c => axis.ContainsKey(c) && axis[c] != c.alongZ);
            Assert.All(traffic.Cars, c => Assert.True(c.root.position.y * U > -1f));
            Assert.Contains(traffic.Rails, r => Vector3.Distance(truckAt[r], r.root.position) > 20f);
        }

        [Fact]
        public void ACarLeftFarOffInATurnIsPutNearHimAndDrivesOnFromThere()
        {
            var traffic = Boot();
            SwingTraffic.Car car = null;
            for (int i = 0; i < 600 && car == null; i++)
            {
                Frames(1);
                car = traffic.Cars.FirstOrDefault(c => !c.loose && !c.parked && !c.bway && c.turn != null && c.turn.s < 0.3f);
            }
            Assert.NotNull(car);
            // He goes 7000 off, past the 6500 at which a car is put back near him.
            Vector3 was = car.root.position;
            var motor = Object.FindFirstObjectByType<SwingPlayerMotor>();
            motor.GetComponent<Rigidbody>().position = new Vector3(was.x + (was.x > 0f ? -7000f : 7000f) / U, 30f, was.z);
            Frames(1);
            Vector3 at = car.root.position;
            Assert.True(Vector3.Distance(at, was) > 100f);
            // From there it drives on along its new street, not back round the old corner.
            for (int i = 0; i < 30; i++)
            {
                Frames(1);
                Assert.True(Vector3.Distance(car.root.position, at) < 2f);
                at = car.root.position;
            }
        }

        [Fact]
        public void ACarKnockedLooseSlidesToRestAndGoesBackWhenSunk()
        {
            var traffic = Boot();
            var car = Flowing(traffic);
            Vector3 from = car.root.position;
            traffic.MakeDriverless(car);
            Assert.True(car.loose && SwingLooseCars.Holds(car));
            SwingLooseCars.AddLift(car, 120f);
            Frames(20);
            Assert.True(car.root.position.y > from.y + 0.5f);   // thrown up
            SwingLooseCars.ReadState(car, out Vector3 lv, out _);
            SwingLooseCars.SetContactVelocity(car, lv.x * 0.25f, lv.z * 0.25f, 0f, 40f);
            for (int i = 0; i < 900 && !SwingLooseCars.Resting(car, 0.5f); i++) Frames(1);
            Assert.True(SwingLooseCars.Resting(car, 0.5f));     // down, rolled to a stop
            Assert.True((car.root.position - from).magnitude > 1f);
            Assert.True(car.loose);                            // in sight: not taken back yet

            // Dropped over the sea it sinks, and is put back in the traffic.
            SwingLooseCars.Displace(car, SwingTraffic.CityHalfX * 3f - car.root.position.x * U, 0f);
            SwingLooseCars.GoLoose(car, 1f, 0f);
            for (int i = 0; i < 900 && car.loose; i++) Frames(1);
            Assert.False(car.loose);
            Assert.Contains(car, traffic.Cars);
        }

        [Fact]
        public void ALooseBodyStopsAtABuildingAndKnocksALaneCarOutOfItsLane()
        {
            // A car rectangle driven into a box is pushed out and loses its way in.
            var box = new SwingCityBoxes.Box { x = 0f, z = 0f, w = 100f, d = 100f, top = 200f };
            var pos = new Vector3(-55f, 0f, 0f);
            var lv = new Vector3(150f, 0f, 0f);
            float spin = 0f;
            Assert.True(SwingLooseCars.BuildingContact(box, ref pos, Mathf.PI * 0.5f, 9f, 22f, 1500f, 0f, ref lv, ref spin, out float slam));
            Assert.True(pos.x <= -72f + 0.01f && lv.x <= 0f && slam > 100f);

            var traffic = Boot();
            var lane = Flowing(traffic);
            // One on the other axis, so it lies across the lane car's way and meets it at once.
            var thrown = traffic.Cars.First(c => c != lane && !c.loose && c.turn == null && c.alongZ != lane.alongZ);
            traffic.MakeDriverless(thrown);
            Vector3 at = lane.root.position * U;
            SwingLooseCars.Displace(thrown, at.x - thrown.root.position.x * U - 30f, at.z - thrown.root.position.z * U);
            SwingLooseCars.SetContactVelocity(thrown, 250f, 0f, 0f, 300f);
            Frames(3);
            Assert.True(lane.loose);
        }

        /// <summary>Off the title screen, he stands by a lane car stopped for him and gets in.</summary>
        static SwingTraffic.Car TakeACar(SwingTraffic traffic)
        {
            ScriptedInput.Add(Host.Frame + 1, "key press Enter");
            Frames(30);
            Assert.False(SwingHomeScreen.Active);
            var car = Flowing(traffic);
            traffic.MakeDriverless(car);
            SwingLooseCars.SetContactVelocity(car, 0f, 0f, 0f, 0f);
            var motor = Object.FindFirstObjectByType<SwingPlayerMotor>();
            motor.GetComponent<Rigidbody>().position = car.root.position - car.root.right * 2.2f;
            ScriptedInput.Add(Host.Frame + 2, "key press T");
            Frames(60);
            Assert.True(SwingDriver.Active);
            Assert.Same(car, SwingDriver.Instance.Car);
            return car;
        }

        [Fact]
        public void HeTakesACarDrivesItAndGetsOut()
        {
            var car = TakeACar(Boot());
            var motor = Object.FindFirstObjectByType<SwingPlayerMotor>();
            Vector3 from = car.root.position;
            ScriptedInput.Add(Host.Frame + 1, "key down W");
            float fastest = 0f;   // the top speed, as a car in the lane ahead may stop it short
            for (int i = 0; i < 120; i++) { Frames(1); fastest = Mathf.Max(fastest, SwingDriver.Mph); }
            Assert.True(fastest > 10f && SwingDriver.Throttle == 1f);
            Assert.True((car.root.position - from).magnitude > 5f);
            Assert.True((motor.transform.position - car.root.position).magnitude < 3f);   // in his seat
            // A round through his seat is his to take: it kills no driver of the car.
            Vector3 seat = car.root.TransformPoint(SwingFidelityCar.DriverPointLocal(car.kind, -3.08f, 5.38f, -2.9f));
            Assert.False(SwingTrafficOccupants.Shoot(car, seat - car.root.right, seat + car.root.right, car.root.right * 300f, 0.1f, out _, out _));
            Assert.True(SwingCabinMuffle.K > 0.9f);                                       // the cab muffles the world
            Assert.NotNull(Object.FindFirstObjectByType<SwingCarSynth>());                // and the engine is heard
            // With the gun picked on the wheel, fire held puts it up out of his window and it fires.
            SwingAbilityWheel.Reselect("GUNNER");
            ScriptedInput.Add(Host.Frame + 1, "key down E");
            bool flew = false;   // a round in flight, however soon it meets something
            for (int i = 0; i < 10; i++) { Frames(1); flew |= SwingBullets.Instance.GetComponentsInChildren<Transform>().Any(t => t.name == "Tracer"); }
            Assert.True(SwingDriveBy.Up);
            Assert.True(flew);
            ScriptedInput.Add(Host.Frame + 1, "key up E");
            Frames(2);
            Assert.False(SwingDriveBy.Up);
            ScriptedInput.Add(Host.Frame + 1, "key up W");
            ScriptedInput.Add(Host.Frame + 2, "key down S");
            Frames(120);
            ScriptedInput.Add(Host.Frame + 1, "key up S");
            // Out once the car has all but stopped, so where it coasts to doesn't depend on the speed it had.
            for (int i = 0; i < 600 && (SwingDriver.Mph > 1f || i < 2); i++) Frames(1);
            ScriptedInput.Add(Host.Frame + 1, "key press T");
            Frames(60);
            Assert.False(SwingDriver.Active || SwingDriver.Transitioning);
            Assert.True(car.loose && SwingLooseCars.Holds(car));   // left standing as a loose body
            Assert.True((motor.transform.position - car.root.position).magnitude < 4f);
        }

        [Fact]
        public void CruisersPatrolWithTheirCrewsWhoDieInTheirSeats()
        {
            Boot();
            // No street crooks for the crews to leave their seats for (the saved settings are in by now).
            Object.FindFirstObjectByType<SwingOpponentDirector>().enemiesEnabled = false;
            ScriptedInput.Add(Host.Frame + 1, "key press Enter");
            Frames(60);
            var cruisers = SwingCopCars.AllCruisers;
            Assert.Equal(SwingCopCars.CopCarCount, cruisers.Count);
            var from = cruisers.ToDictionary(k => k, k => k.pos);
            Frames(60);
            Assert.Contains(cruisers, k => k.root.gameObject.activeSelf && Vector3.Distance(from[k], k.pos) > 20f);   // on their beat
            var c = cruisers.First(k => k.root.gameObject.activeSelf && !k.loose && k.responders.Count(o => o.vanPassenger && !o.Dead) == 2);
            // A blast at the car kills both in their seats; the driver gone, it rolls on loose.
            var blast = new SwingBystanders.SeatBlow { at = c.root.position, reach = 4f, force = 300f, harm = SwingBystanders.Harm.Blast };
            Assert.True(SwingBystanders.HitSeated(blast) >= 2);
            Assert.All(c.responders, o => Assert.True(o.Dead));
            Assert.NotNull(c.seatBody[0]);
            Assert.True(c.loose);
            // A burning car throws its dead out onto the street.
            var body = c.seatBody[0];
            body.Eject(SwingTrafficOccupants.OutOfTheSeat(c.shell, body, c.root.right), Vector3.zero, c.root.right, 20f, 7f);
            Assert.True(body.Over && body.Root.parent == null);
            Assert.True(Vector3.Distance(body.Root.position, c.root.position) > 1f);
        }

        [Fact]
        public void AStreetCrooksShotRingsTheCruisersRoundIt()
        {
            Boot();
            var director = Object.FindFirstObjectByType<SwingOpponentDirector>();
            director.enemyPopulation = 1;   // one crook on the street: the incident is where he stands
            director.policeEnabled = false;   // no cops on foot to end his fight before the cruisers come
            ScriptedInput.Add(Host.Frame + 1, "key press Enter");
            Frames(60);
            var crook = director.Opponents.First(o => o.faction == "crook" && !o.cityCrook && !SwingOpponentDirector.Off(o) && !o.Dead);
            // Out of sight when the alarm goes up, the cruisers come in from all round it. The crook
            // fires in his fight, which lasts while the hero can't go down.
            SwingCopCars.PutAllAway();
            crook.noticed = true;
            SwingPlayerDamage.SuperLife = true;
            SwingBullets.Instance.FireGunnerShot(crook, crook.anchor + crook.forward * 50f, false, Vector3.zero);
            Assert.True(SwingOpponentAI.CrookAlarm);
            var parkedAt = new System.Collections.Generic.Dictionary<SwingCopCars.Cruiser, Vector3>();
            float frame = Host.FrameSeconds;
            Host.FrameSeconds = 1f / 20f;
            try
            {
                for (int i = 0; i < 600 && parkedAt.Count < SwingCopCars.CopCarCount; i++)
                {
                    Frames(1);
                    foreach (var c in SwingCopCars.AllCruisers)
                        if (c.state == "parked" && c.ringed && c.deployedCount > 0 && !parkedAt.ContainsKey(c)) parkedAt[c] = c.pos - crook.N[1].pos;
                }
            }
            finally { Host.FrameSeconds = frame; SwingPlayerDamage.SuperLife = false; }
            // Parked on the ring with their crews out, all round the crook as he moves rather than on
            // one side, and on the whole nearer than the spots they came in at (320 out). The way in
            // is felt out street by street, and a car may stick at a kerb on the way.
            Assert.True(parkedAt.Count >= 3);
            Vector3 sides = Vector3.zero;
            foreach (var off in parkedAt.Values)
                sides += new Vector3(off.x, 0f, off.z).normalized;
            Assert.True(sides.magnitude < parkedAt.Count * 0.5f);
            Assert.True(parkedAt.Values.Average(off => new Vector2(off.x, off.z).magnitude) < 320f);
        }

        [Fact]
        public void ACruiserStoppedWithItsCrewOutComesToTheRingAtItsSpeed()
        {
            Boot();
            var director = Object.FindFirstObjectByType<SwingOpponentDirector>();
            director.enemyPopulation = 1;
            director.policeEnabled = false;   // no cops on foot to end the crook's fight
            ScriptedInput.Add(Host.Frame + 1, "key press Enter");
            Frames(60);
            var crook = director.Opponents.First(o => o.faction == "crook" && !o.cityCrook && !SwingOpponentDirector.Off(o) && !o.Dead);
            // The nearest cruiser on the street stands at a stop of its beat, its crew out.
            var car = SwingCopCars.AllCruisers.Where(k => k.root.gameObject.activeSelf).OrderBy(k => (k.pos - crook.anchor).magnitude).First();
            car.state = "parked";
            car.deployedCount = 2;
            foreach (var o in car.responders) o.vanPassenger = false;
            crook.noticed = true;
            SwingPlayerDamage.SuperLife = true;   // his fight lasts while the hero can't go down
            SwingBullets.Instance.FireGunnerShot(crook, crook.anchor + crook.forward * 50f, false, Vector3.zero);
            float frame = Host.FrameSeconds, top = 0f;
            Host.FrameSeconds = 1f / 20f;
            try
            {
                for (int i = 0; i < 600 && !(car.state == "parked" && car.ringed); i++)
                {
                    Frames(1);
                    if (car.state == "responding") top = Mathf.Max(top, car.speed);
                }
            }
            finally { Host.FrameSeconds = frame; SwingPlayerDamage.SuperLife = false; }
            Assert.True(top > 40f);                   // not the crawl of a car beside its crew
            Assert.True(car.state == "parked" && car.ringed);
            Vector3 off = car.pos - crook.N[1].pos;   // round the crook as he moves, not where he first fired
            Assert.True(new Vector2(off.x, off.z).magnitude < 320f);
        }

        [Fact]
        public void ACrimeIsMarkedStoppingItIsAGoodDeedAndThePoliceCome()
        {
            Boot();
            ScriptedInput.Add(Host.Frame + 1, "key press Enter");
            Frames(30);
            Assert.True(SwingCrime.CallIn(300f, 900f));
            Assert.True(SwingCrime.Active);
            var director = Object.FindFirstObjectByType<SwingOpponentDirector>();
            var crew = director.Opponents.Where(o => o.crimeMan).ToList();
            Assert.True(crew.Count >= 2);
            Frames(30);
            float before = SwingMorality.Record;
            foreach (var o in crew) SwingOpponentDamage.Hit(o, 1f, 0f, 74f, 14f, null, 9999f, false, -1, false);
            float harm = SwingMorality.Record - before;    // taking men down costs a little
            Frames(3);
            Assert.False(SwingCrime.Active);
            Assert.True(SwingMorality.Record - before > harm);   // and stopping the crime pays it back
            // The police come for the crooks: a cruiser drives in, parks by the scene and its crew get out.
            Assert.Equal(1, SwingResponders.Live);
            var cruiser = GameObject.Find("Responders cruiser 1~nomerge").transform;
            var officer = GameObject.Find("Officer 1").transform;
            float frame = Host.FrameSeconds;
            Host.FrameSeconds = 1f / 20f;
            try { for (int i = 0; i < 600 && Vector3.Distance(officer.position, cruiser.position) < 2f; i++) Frames(1); }
            finally { Host.FrameSeconds = frame; }
            Assert.True(Vector3.Distance(cruiser.position, SwingCrime.Site) < 25f);
            Assert.True(Vector3.Distance(officer.position, cruiser.position) > 2f);
        }

        [Fact]
        public void TheEngineNoteFollowsTheRevsAndTheCabMuffleCutsTheTop()
        {
            var core = new SwingCarSynthCore(48000);
            var idle = new float[4800];
            var high = new float[4800];
            core.Set(new SwingCarSoundState { rpm = 800f, health = 1f, gain = 1f });
            core.Render(new float[96000], 2);
            core.Render(idle, 2);
            core.Set(new SwingCarSoundState { rpm = 6000f, load = 1f, health = 1f, gain = 1f });
            core.Render(new float[96000], 2);
            core.Render(high, 2);
            // More revs, more firing pulses; silence with no gain.
            Assert.True(Pulses(high) > Pulses(idle) * 3);
            var mute = new SwingCarSynthCore(48000);
            var quiet = new float[4800];
            mute.Set(new SwingCarSoundState { rpm = 3000f, health = 1f, gain = 0f });
            mute.Render(quiet, 2);
            Assert.All(quiet, v => Assert.Equal(0f, v));
        }

        [Fact]
        public void TheEngineHearsHisCarHigherAtHigherRevsAndTheCabMufflesTheStreet()
        {
            TakeACar(Boot());
            // What the car's synth renders into its source, and what reaches his ear.
            var car = Object.FindFirstObjectByType<SwingCarSynth>().gameObject.AddComponent<Tap>();
            var ear = Camera.main.gameObject.AddComponent<Tap>();
            // A street's hiss round him, heard through the cab.
            var street = new GameObject("Street").AddComponent<AudioSource>();
            var hiss = new float[48000];
            for (int i = 0; i < hiss.Length; i++) hiss[i] = Random.Range(-0.5f, 0.5f);
            street.clip = AudioClip.Create("hiss", hiss.Length, 1, 48000, false);
            street.clip.SetData(hiss, 0);
            street.loop = true;
            street.Play();
            Frames(30);
            int idle = Pulses(car.heard.ToArray());
            Assert.True(Roughness(ear.heard.ToArray()) < 0.2f * Roughness(hiss));
            ScriptedInput.Add(Host.Frame + 1, "key down W");
            Frames(30);
            car.heard.Clear();
            Frames(30);
            Assert.True(Pulses(car.heard.ToArray()) > idle * 2);
        }

        /// <summary>Keeps, buffer after buffer, the samples that the engine's audio filters pass on its object down to it.</summary>
        sealed class Tap : MonoBehaviour
        {
            public readonly System.Collections.Generic.List<float> heard = new System.Collections.Generic.List<float>();
            void OnAudioFilterRead(float[] data, int channels) => heard.AddRange(data);
        }

        /// <summary>The saw's resets: the drops of more than half its swing in the left channel.</summary>
        static int Pulses(float[] data)
        {
            int n = 0;
            float swing = data.Max() - data.Min();
            for (int i = 2; i < data.Length; i += 2) if (data[i] - data[i - 2] < -swing / 2f) n++;
            return n;
        }

        /// <summary>How far a sample moves from the one before against its size: high for hiss, low once the top is cut.</summary>
        static float Roughness(float[] data)
        {
            float step = 0f, size = 0f;
            for (int i = 2; i < data.Length; i += 2) { step += Mathf.Abs(data[i] - data[i - 2]); size += Mathf.Abs(data[i]); }
            return step / size;
        }
        [Fact]
        public void RespondersSentToAnIncidentParkGetOutAndLeave()
        {
            var traffic = Boot();
            float frame = Host.FrameSeconds;
            Host.FrameSeconds = 1f / 20f;   // the drive, the stay and the leaving take half a minute
            try
            {
                Vector3 at = Flowing(traffic).root.position;
                Assert.True(SwingResponders.Dispatch(at, true, true));
                Assert.Equal(1, SwingResponders.Live);
                var engine = GameObject.Find("Responders fire engine~nomerge").transform;
                var crew = GameObject.Find("Firefighter 5").transform;
                Frames(2);
                float startOff = Vector3.Distance(engine.position, at);
                Assert.True(Vector3.Distance(crew.position, engine.position) < 2f);   // riding in his seat
                // Driven in and parked near the incident, its crew out beside it on the street.
                for (int i = 0; i < 1500 && Vector3.Distance(crew.position, engine.position) < 2f; i++) Frames(1);
                Assert.True(startOff > 60f);
                Assert.True(Vector3.Distance(engine.position, at) < 25f);
                Assert.True(Vector3.Distance(crew.position, engine.position) > 2f);
                Vector3 parked = engine.position;
                Frames(20);
                Assert.Equal(parked, engine.position);
                // The call over, the crew get back in and the engine drives off and is gone.
                for (int i = 0; i < 1500 && engine.position == parked; i++) Frames(1);
                Assert.True(Vector3.Distance(crew.position, engine.position) < 2f);
                for (int i = 0; i < 3000 && engine.gameObject.activeSelf; i++) Frames(1);
                Assert.False(engine.gameObject.activeSelf);
                Assert.True(Vector3.Distance(engine.position, parked) > 20f);
                Assert.False(crew.gameObject.activeSelf);   // with its crew aboard
            }
            finally { Host.FrameSeconds = frame; }
        }
    }
}
