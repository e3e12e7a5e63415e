using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The city's work trucks in the traffic: delivery trucks, fire engines and ambulances.
    /// </summary>
    /// <remarks>
    /// Each truck is a van (SwingVan) driven as a rail body by the traffic: longer than a car, it
    /// turns wider, waits for a clear junction and keeps its own cruise. Source units.
    /// </remarks>
    public static class SwingWorkTrucks
    {
        const float U = 6.76f;

        /// <summary>How many delivery trucks drive.</summary>
        public static int DeliveryCount = 8;
        /// <summary>How many fire engines drive.</summary>
        public static int EngineCount = 2;
        /// <summary>How many ambulances drive.</summary>
        public static int AmbulanceCount = 1;

        /// <summary>A truck's kind: name, size (width, length, roof), mass, paint, cruise and turning radius.</summary>
        static SwingTraffic.Kind KindOf(string name, out float cruise, out float turn)
        {
            switch (name)
            {
                case "engine":
                    cruise = 105f; turn = 58f;
                    return new SwingTraffic.Kind { k = name, w = 19.5f, l = 72f, h = 14f, top = 20f, m = 14000f, colour = new Color(0.78f, 0.08f, 0.06f) };
                case "ambulance":
                    cruise = 125f; turn = 44f;
                    return new SwingTraffic.Kind { k = name, w = 18.5f, l = 50f, h = 13f, top = 18f, m = 4200f, colour = new Color(0.94f, 0.94f, 0.92f) };
                default:
                    cruise = 110f; turn = 50f;
                    return new SwingTraffic.Kind { k = "delivery", w = 18.5f, l = 56f, h = 14f, top = 19.5f, m = 6500f, colour = new Color(0.86f, 0.8f, 0.62f) };
            }
        }

        /// <summary>Puts the counted trucks of each kind into the traffic; returns how many went.</summary>
        public static int Spawn(SwingTraffic traffic)
        {
            if (traffic == null) return 0;
            int made = 0;
            for (int i = 0; i < DeliveryCount; i++, made++) Make(traffic, "delivery", i);
            for (int i = 0; i < EngineCount; i++, made++) Make(traffic, "engine", i);
            for (int i = 0; i < AmbulanceCount; i++, made++) Make(traffic, "ambulance", i);
            Debug.Log(string.Format("[SWING] work trucks · {0} delivery, {1} fire engines, {2} ambulances in the traffic", DeliveryCount, EngineCount, AmbulanceCount));
            return made;
        }

        static void Make(SwingTraffic traffic, string name, int i)
        {
            SwingTraffic.Kind kind = KindOf(name, out float cruise, out float turn);
            var root = new GameObject("Truck_" + kind.k + "_" + i).transform;
            root.SetParent(traffic.transform, false);
            Body(root, kind);
            var van = new SwingVan
            {
                root = root, carKind = kind, initialized = true,
                BoxHalfW = kind.w * 0.5f, BoxHalfL = kind.l * 0.5f, BoxTop = kind.top,
            };
            var car = new SwingTraffic.Car
            {
                root = root, kind = kind, truck = van,
                railNose = kind.l * 0.5f, railTail = kind.l * 0.5f, railCruise = cruise, railTurn = turn,
                wheelR = 3.2f,
            };
            car.shadow = SwingCarShadow.Attach(root, kind.w, kind.l);
            van.Shell = car;
            SwingVanController.Add(van);
            traffic.AddRail(car);
        }

        /// <summary>The truck's plain body: the box behind, the cab in front, the wheels and its lamps.</summary>
        static void Body(Transform root, SwingTraffic.Kind k)
        {
            var paint = new Material(Shader.Find("Standard")) { name = "Truck_" + k.k, color = k.colour };
            var trim = new Material(Shader.Find("Standard")) { name = "TruckTrim", color = new Color(0.1f, 0.1f, 0.12f) };
            float cab = k.l * 0.26f;
            Part(root, "BoxBody", paint, new Vector3(k.w, k.top - 4f, k.l - cab), new Vector3(0f, 4f + (k.top - 4f) * 0.5f, -cab * 0.5f));
            Part(root, "Cab", paint, new Vector3(k.w, k.top * 0.7f - 4f, cab), new Vector3(0f, 4f + (k.top * 0.7f - 4f) * 0.5f, (k.l - cab) * 0.5f));
            Part(root, "CabGlass", trim, new Vector3(k.w * 0.9f, 3f, 0.4f), new Vector3(0f, k.top * 0.62f, k.l * 0.5f + 0.1f));
            for (int side = -1; side <= 1; side += 2)
            {
                Part(root, "Headlamp", SwingTraffic.LampHead, new Vector3(2.6f, 1.4f, 0.5f), new Vector3(side * k.w * 0.32f, 5.5f, k.l * 0.5f + 0.2f));
                Part(root, "Taillamp", SwingTraffic.LampTail, new Vector3(2.4f, 1.2f, 0.5f), new Vector3(side * k.w * 0.34f, 5.5f, -k.l * 0.5f - 0.2f));
                for (int axle = -1; axle <= 1; axle += 2)
                {
                    Transform wheel = Part(root, "Wheel", trim, new Vector3(6.4f, 1.8f, 6.4f), new Vector3(side * (k.w * 0.5f - 1f), 3.2f, axle * k.l * 0.32f));
                    wheel.GetComponent<MeshFilter>().sharedMesh = SwingPrimitives.Cylinder;
                    wheel.localRotation = Quaternion.Euler(0f, 0f, 90f);
                }
            }
            // Engines and ambulances carry a light bar on the cab.
            if (k.k != "delivery")
            {
                var red = new Material(Shader.Find("Standard")) { name = "TruckBar", color = new Color(0.95f, 0.1f, 0.08f) };
                Part(root, "LightBar", red, new Vector3(k.w * 0.7f, 1f, 1.6f), new Vector3(0f, k.top * 0.7f + 0.5f, (k.l - cab) * 0.5f));
            }
        }

        /// <summary>A box part in source units under root, with no collider.</summary>
        static Transform Part(Transform root, string name, Material mat, Vector3 size, Vector3 at)
        {
            var go = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer));
            go.transform.SetParent(root, false);
            go.GetComponent<MeshFilter>().sharedMesh = SwingPrimitives.Cube;
            go.GetComponent<MeshRenderer>().sharedMaterial = mat;
            go.transform.localPosition = at / U;
            go.transform.localScale = size / U;
            return go.transform;
        }

        /// <summary>Sets a new work truck up on car.</summary>
        public static void Fresh(SwingTraffic.Car car)
        {
            if (car == null || car.truck == null) return;
            // Put back on the street afresh: no walker waits and no held crossings carried over.
            car.truck.letPassUntil = 0f;
            car.truck.speed = 0f;
            car.railHeld = car.railWalk = 0f;
            car.railGoAt = 0f;
            car.deadEnd = false;
            car.hasPreviousWorld = false;
            SwingCarShadow.Settle(car);
        }

        /// <summary>car rolled on for dt.</summary>
        public static void Rolled(SwingTraffic.Car car, float dt)
        {
            if (car == null || car.truck == null) return;
            SwingFidelityCar.Animate(car, 0f, Mathf.Abs(car.speed), 0f, dt);
        }

        /// <summary>True when a work truck may stand at p.</summary>
        public static bool SpotOk(Vector3 p)
            => SwingRoads.RoadAllowed(p.x, p.z, 6f) && !SwingWarehouseDistrict.IsWarehouseWorld(p.x, p.z);
    }
}
