using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The detailed car body that a traffic shell wears up close: its cockpit, the figures seated
    /// in it, its doors, its wheels' animation and the van's driver and lamps.
    /// </summary>
    public static class SwingFidelityCar
    {
        const float U = 6.76f;

        /// <summary>What is kept of one car's body: the parts that move or are shown and hidden.</summary>
        sealed class Rig
        {
            public Transform visual, cabin, driver, passenger, body;
            public readonly Transform[] hinge = new Transform[2];
            public readonly List<Transform> spins = new List<Transform>();
            public readonly List<Quaternion> spinRest = new List<Quaternion>();
            public readonly List<Transform> steers = new List<Transform>();
            public float turned, lean;
        }

        static readonly Dictionary<SwingTraffic.Car, Rig> _rigs = new Dictionary<SwingTraffic.Car, Rig>();
        /// <summary>How many ghosts hold each mesh that was lent out.</summary>
        static readonly Dictionary<Mesh, int> _lent = new Dictionary<Mesh, int>();
        static Material _trim, _seat, _skin, _glass, _lamp, _barRed, _barBlue, _rubber;

        static Material Std(string name, Color c)
        {
            return new Material(Shader.Find("Standard")) { name = name, color = c };
        }

        static Material Trim => _trim ? _trim : (_trim = Std("FidelityTrim", new Color(0.12f, 0.13f, 0.15f)));
        static Material Seat => _seat ? _seat : (_seat = Std("FidelitySeat", new Color(0.2f, 0.18f, 0.17f)));
        static Material Glass => _glass ? _glass : (_glass = Std("FidelityGlass", new Color(0.1f, 0.13f, 0.19f, 0.6f)));
        static Material Lamp => _lamp ? _lamp : (_lamp = Std("FidelityLamp", new Color(1f, 0.94f, 0.8f)));
        static Material Rubber => _rubber ? _rubber : (_rubber = Std("FidelityRubber", new Color(0.05f, 0.05f, 0.05f)));
        static Material BarRed => _barRed ? _barRed : (_barRed = Std("FidelityBarRed", new Color(0.9f, 0.1f, 0.08f)));
        static Material BarBlue => _barBlue ? _barBlue : (_barBlue = Std("FidelityBarBlue", new Color(0.1f, 0.25f, 0.95f)));
        static Material Skin => _skin ? _skin : (_skin = Std("FidelitySkin", new Color(0.78f, 0.6f, 0.48f)));

        /// <summary>A box part in metres under parent, with no collider.</summary>
        static Transform Part(Transform parent, string name, Material mat, Vector3 size, Vector3 at)
        {
            var go = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer));
            go.transform.SetParent(parent, false);
            go.GetComponent<MeshFilter>().sharedMesh = SwingPrimitives.Cube;
            go.GetComponent<MeshRenderer>().sharedMaterial = mat;
            go.transform.localPosition = at;
            go.transform.localScale = size;
            return go.transform;
        }

        static Transform Group(Transform parent, string name, Vector3 at)
        {
            var t = new GameObject(name).transform;
            t.SetParent(parent, false);
            t.localPosition = at;
            return t;
        }

        /// <summary>A seated figure: head, chest, arms, hands, pelvis, legs and feet, sized for a seat.</summary>
        static Transform Figure(Transform parent, string name, Vector3 hip)
        {
            Transform f = Group(parent, name, hip);
            Part(f, "pelvis", Skin, new Vector3(0.36f, 0.16f, 0.3f), new Vector3(0f, 0.05f, 0f));
            Part(f, "legs", Skin, new Vector3(0.34f, 0.14f, 0.46f), new Vector3(0f, 0.04f, 0.3f));
            Part(f, "feet", Skin, new Vector3(0.3f, 0.1f, 0.14f), new Vector3(0f, -0.3f, 0.55f));
            Part(f, "chest", Skin, new Vector3(0.4f, 0.5f, 0.24f), new Vector3(0f, 0.4f, -0.04f));
            Part(f, "arms", Skin, new Vector3(0.52f, 0.14f, 0.34f), new Vector3(0f, 0.46f, 0.16f));
            Part(f, "hands", Skin, new Vector3(0.4f, 0.08f, 0.08f), new Vector3(0f, 0.46f, 0.36f));
            Part(f, "head", Skin, new Vector3(0.22f, 0.26f, 0.24f), new Vector3(0f, 0.82f, -0.02f));
            return f;
        }

        /// <summary>The rig of a car's body; for a plain traffic shell it is found from its parts on first use.</summary>
        static Rig RigOf(SwingTraffic.Car car)
        {
            if (car == null || car.root == null) return null;
            if (_rigs.TryGetValue(car, out Rig rig)) return rig;
            rig = new Rig { body = car.root.Find("StreetBody") };
            // A traffic shell's wheels and rims spin; there is no cockpit or seated figure in it.
            foreach (Transform t in car.root.GetComponentsInChildren<Transform>(true))
            {
                if (t.name != "Wheel" && t.name != "Rim") continue;
                rig.spins.Add(t);
                rig.spinRest.Add(t.localRotation);
            }
            Keep(car, rig);
            return rig;
        }

        /// <summary>Keeps a car's rig, first dropping the rigs of cars whose objects are gone.</summary>
        static void Keep(SwingTraffic.Car car, Rig rig)
        {
            if (_rigs.Count >= 64 && _rigs.Count % 64 == 0)
            {
                var dead = new List<SwingTraffic.Car>();
                foreach (var pair in _rigs) if (pair.Key.root == null) dead.Add(pair.Key);
                foreach (var c in dead) _rigs.Remove(c);
            }
            _rigs[car] = rig;
        }

        /// <summary>Builds the detailed body on the car's shell.</summary>
        public static void Build(SwingTraffic.Car car)
        {
            if (car == null || car.root == null) return;
            SwingTraffic.Kind k = car.kind;
            // Kinds without a size (an unnamed default) take the sedan reference body.
            float w = (k.w > 0f ? k.w : SwingTraffic.CarW) / U, l = (k.l > 0f ? k.l : SwingTraffic.CarL) / U;
            float h = (k.h > 0f ? k.h : 8f) / U, top = (k.top > 0f ? k.top : SwingTraffic.CarTop) / U;
            float wheelR = 2.6f * SwingTraffic.CarScale / U;
            var paint = Std("FidelityPaint", k.colour);

            var rig = new Rig();
            Transform root = Group(car.root, "driverFidelityRoot", Vector3.zero);
            rig.visual = Group(root, "driverFidelityVisual", Vector3.zero);
            rig.body = rig.visual;
            Transform ext = Group(rig.visual, "driverExterior", Vector3.zero);
            float bodyY = wheelR + h * 0.5f - 0.1f;
            Part(ext, "bodySkin", paint, new Vector3(w, h, l), new Vector3(0f, bodyY, 0f));
            Part(ext, "roofSkinV2", paint, new Vector3(w * 0.82f, 0.06f, l * 0.42f), new Vector3(0f, top - 0.03f, -l * 0.05f));
            Part(ext, "glassCabin", Glass, new Vector3(w * 0.84f, top - bodyY - h * 0.5f, l * 0.46f), new Vector3(0f, (top + bodyY + h * 0.5f) * 0.5f, -l * 0.05f));
            for (int side = -1; side <= 1; side += 2)
            {
                Part(ext, "headlamp", Lamp, new Vector3(w * 0.2f, h * 0.18f, 0.05f), new Vector3(side * w * 0.3f, bodyY + h * 0.2f, l * 0.5f + 0.02f));
                Part(ext, "taillamp", BarRed, new Vector3(w * 0.2f, h * 0.16f, 0.05f), new Vector3(side * w * 0.3f, bodyY + h * 0.2f, -l * 0.5f - 0.02f));
            }
            if (k.k == "cruiser")
            {
                Part(ext, "policeBarRed", BarRed, new Vector3(w * 0.3f, 0.1f, 0.2f), new Vector3(-w * 0.17f, top + 0.05f, -l * 0.02f));
                Part(ext, "policeBarBlue", BarBlue, new Vector3(w * 0.3f, 0.1f, 0.2f), new Vector3(w * 0.17f, top + 0.05f, -l * 0.02f));
            }
            for (int axle = -1; axle <= 1; axle += 2)
            {
                for (int side = -1; side <= 1; side += 2)
                {
                    Transform wheel = Group(ext, axle > 0 ? "wheelFront" : "wheelRear", new Vector3(side * (w * 0.5f - 0.12f), wheelR, axle * l * 0.31f));
                    Transform spin = Group(wheel, "spin", Vector3.zero);
                    var tyre = new GameObject("tyre", typeof(MeshFilter), typeof(MeshRenderer));
                    tyre.transform.SetParent(spin, false);
                    tyre.GetComponent<MeshFilter>().sharedMesh = SwingPrimitives.Cylinder;
                    tyre.GetComponent<MeshRenderer>().sharedMaterial = Rubber;
                    tyre.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
                    tyre.transform.localScale = new Vector3(wheelR * 2f, 0.12f, wheelR * 2f);
                    rig.spins.Add(spin);
                    rig.spinRest.Add(spin.localRotation);
                    if (axle > 0) rig.steers.Add(wheel);
                }
            }
            // Four doors, each on a hinge at its front edge, so an opened door swings out.
            string[] doorName = { "FrontLeft", "FrontRight", "RearLeft", "RearRight" };
            for (int d = 0; d < 4; d++)
            {
                float side = d % 2 == 0 ? -1f : 1f;
                float z0 = d < 2 ? l * 0.14f : -l * 0.1f;
                Transform hinge = Group(rig.visual, "driverDoor" + doorName[d] + "Hinge", new Vector3(side * w * 0.5f, bodyY, z0));
                Part(hinge, "door" + doorName[d] + "Skin", paint, new Vector3(0.04f, h * 0.9f, l * 0.22f), new Vector3(side * 0.02f, 0f, -l * 0.11f));
                if (d < 2) rig.hinge[d] = hinge;
            }
            // The cockpit: dash, seats and wheel, with the driver on the left and the passenger
            // (not there until one is wanted) on the right.
            rig.cabin = Group(rig.visual, "driverCabin", Vector3.zero);
            float seatY = bodyY;
            Part(rig.cabin, "dash", Trim, new Vector3(w * 0.86f, 0.2f, 0.3f), new Vector3(0f, bodyY + h * 0.4f, l * 0.16f));
            Part(rig.cabin, "steeringWheel", Trim, new Vector3(0.36f, 0.36f, 0.04f), new Vector3(-w * 0.22f, bodyY + h * 0.5f, l * 0.1f));
            for (int side = -1; side <= 1; side += 2)
                Part(rig.cabin, "seat", Seat, new Vector3(w * 0.3f, 0.5f, 0.14f), new Vector3(side * w * 0.22f, seatY + 0.3f, -l * 0.06f));
            rig.driver = Figure(rig.cabin, "SeatedDriver", new Vector3(-w * 0.22f, seatY, -l * 0.02f));
            Keep(car, rig);
        }

        /// <summary>Turns the wheels and sways the body: steer, speed, lean and the frame's time.</summary>
        public static void Animate(SwingTraffic.Car car, float steer, float speed, float lean, float dt)
        {
            Rig rig = RigOf(car);
            if (rig == null) return;
            // The wheels turn by the distance rolled over their radius (speed and radius in source units).
            float r = car.wheelR > 0f ? car.wheelR : 2.6f * SwingTraffic.CarScale;
            rig.turned = Mathf.Repeat(rig.turned + speed * dt / r * Mathf.Rad2Deg, 360f);
            for (int i = 0; i < rig.spins.Count; i++)
                if (rig.spins[i] != null) rig.spins[i].localRotation = Quaternion.AngleAxis(rig.turned, Vector3.right) * rig.spinRest[i];
            for (int i = 0; i < rig.steers.Count; i++)
                if (rig.steers[i] != null) rig.steers[i].localRotation = Quaternion.Euler(0f, steer, 0f);
            // The body leans into the corner, eased so a step in lean does not jerk it; a zero step sets it outright.
            rig.lean = dt > 0f ? Mathf.Lerp(rig.lean, lean, Mathf.Min(1f, dt * 6f)) : lean;
            if (rig.body != null) rig.body.localRotation = Quaternion.Euler(0f, 0f, rig.lean);
        }

        /// <summary>The seated driver's figure, or null.</summary>
        public static Transform SeatedDriverTransform(SwingTraffic.Car car)
        {
            Rig rig = RigOf(car);
            return rig != null && rig.driver != null ? rig.driver : null;
        }

        /// <summary>The seated passenger's figure, or null.</summary>
        public static Transform SeatedPassengerTransform(SwingTraffic.Car car)
        {
            Rig rig = RigOf(car);
            return rig != null && rig.passenger != null ? rig.passenger : null;
        }

        /// <summary>Makes sure the car has a passenger seat with a figure; false when it can't have one.</summary>
        public static bool EnsurePassenger(SwingTraffic.Car car)
        {
            Rig rig = RigOf(car);
            // Only a built body has a cockpit to seat anyone in.
            if (rig == null || rig.cabin == null || rig.driver == null) return false;
            if (rig.passenger != null) return true;
            Vector3 at = rig.driver.localPosition;
            rig.passenger = Figure(rig.cabin, "SeatedPassenger", new Vector3(-at.x, at.y, at.z));
            rig.passenger.gameObject.SetActive(false);
            return true;
        }

        public static void SetCockpitVisible(SwingTraffic.Car car, bool on)
        {
            Rig rig = RigOf(car);
            if (rig != null && rig.cabin != null) rig.cabin.gameObject.SetActive(on);
        }

        public static void SetSeatedDriverVisible(SwingTraffic.Car car, bool on)
        {
            Rig rig = RigOf(car);
            if (rig != null && rig.driver != null) rig.driver.gameObject.SetActive(on);
        }

        public static void SetSeatedPassengerVisible(SwingTraffic.Car car, bool on)
        {
            Rig rig = RigOf(car);
            if (rig != null && rig.passenger != null) rig.passenger.gameObject.SetActive(on);
        }

        /// <summary>Dresses the car for the camera: the whole body from outside, the cockpit from the seat.</summary>
        public static void SetCameraDressing(SwingTraffic.Car car, bool thirdPerson)
        {
            Rig rig = RigOf(car);
            if (rig == null) return;
            SetCockpitVisible(car, true);
            // He sits in the driver's seat, so its stand-in figure is hidden either way.
            SetSeatedDriverVisible(car, false);
            // From the seat the roof, the cabin glass and the body shell would fill the view.
            foreach (Renderer r in car.root.GetComponentsInChildren<Renderer>(true))
            {
                string n = r.name;
                if (n == "roofSkinV2" || n == "glassCabin" || n == "Cabin" || n == "Cap") r.enabled = thirdPerson;
            }
        }

        /// <summary>The hinge of the front door on a side (-1 left, 1 right), or null.</summary>
        public static Transform FrontDoorHinge(SwingTraffic.Car car, int side)
        {
            Rig rig = RigOf(car);
            return rig == null ? null : rig.hinge[side < 0 ? 0 : 1];
        }

        /// <summary>A point by the driver's head in the car's local space, scaled to the kind from source offsets.</summary>
        public static Vector3 DriverPointLocal(SwingTraffic.Kind kind, float x, float y, float z)
        {
            // The offsets are the sedan reference body's, drawn at CarScale; each axis stretches
            // with the kind's own width, roof height and length.
            float sx = kind.w > 0f ? kind.w / SwingTraffic.CarW : 1f;
            float sy = kind.top > 0f ? kind.top / SwingTraffic.CarTop : 1f;
            float sz = kind.l > 0f ? kind.l / SwingTraffic.CarL : 1f;
            return new Vector3(x * sx, y * sy, z * sz) * SwingTraffic.CarScale / U;
        }

        /// <summary>The van's driver figure, shown or hidden, from outside or the seat.</summary>
        public static void VanDriver(SwingVan van, bool on, bool thirdPerson)
        {
            if (van == null || van.root == null) return;
            Transform fig = van.root.Find("VanDriver");
            if (fig == null)
            {
                if (!on) return;
                Vector3 eye = SwingVanBody.DriverEye;
                fig = Figure(van.root, "VanDriver", new Vector3(eye.x + van.cabShift.x, eye.y + van.cabShift.y - 0.8f * U, -(eye.z + van.cabShift.z)) / U);
            }
            // From the seat his own figure would be the camera's; it shows only from outside.
            fig.gameObject.SetActive(on && thirdPerson);
        }

        /// <summary>The van's lamps on or off.</summary>
        public static void VanLights(SwingVan van, bool on)
        {
            if (van == null || van.root == null) return;
            foreach (Renderer r in van.root.GetComponentsInChildren<Renderer>(true))
            {
                string n = r.name.ToLowerInvariant();
                if (!n.Contains("headlamp") && !n.Contains("taillamp")) continue;
                Material m = r.material;
                m.EnableKeyword("_EMISSION");
                m.SetColor("_EmissionColor", on ? m.color : Color.black);
            }
        }

        /// <summary>Lends a replay ghost the car meshes it shows; lent receives them.</summary>
        public static void Share(GameObject ghost, List<Mesh> lent)
        {
            if (ghost == null || lent == null) return;
            foreach (MeshFilter f in ghost.GetComponentsInChildren<MeshFilter>(true))
            {
                Mesh m = f.sharedMesh;
                if (m == null) continue;
                _lent[m] = _lent.TryGetValue(m, out int n) ? n + 1 : 1;
                lent.Add(m);
            }
        }

        /// <summary>Takes back meshes lent to a ghost.</summary>
        public static void Unshare(List<Mesh> lent)
        {
            if (lent == null) return;
            foreach (Mesh m in lent)
            {
                if (m == null || !_lent.TryGetValue(m, out int n)) continue;
                if (n <= 1) _lent.Remove(m);
                else _lent[m] = n - 1;
            }
            lent.Clear();
        }
    }
}
