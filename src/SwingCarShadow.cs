using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>The soft shadow quad under each car.</summary>
    public static class SwingCarShadow
    {
        const float U = 6.76f;
        /// <summary>How far above the street the quad floats, source units, so it never fights the road.</summary>
        const float Lift = 0.12f;
        static Material _mat;

        /// <summary>The shadow's plain dark see-through material, shared by every car.</summary>
        static Material Mat
        {
            get
            {
                if (_mat) return _mat;
                Shader s = Shader.Find("Unlit/Transparent");
                _mat = new Material(s ? s : Shader.Find("Standard")) { name = "CarShadow", color = new Color(0f, 0f, 0f, 0.45f) };
                return _mat;
            }
        }

        /// <summary>Puts a shadow of the car's width and length (source units) under root; returns it.</summary>
        public static MeshRenderer Attach(Transform root, float w, float l)
        {
            if (root == null) return null;
            var go = GameObject.CreatePrimitive(PrimitiveType.Quad);
            go.name = "ContactShadow";
            Object.Destroy(go.GetComponent<Collider>());
            go.transform.SetParent(root, false);
            // The quad faces up, a little larger than the body so its soft edge shows round it.
            go.transform.localPosition = new Vector3(0f, Lift / U, 0f);
            go.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
            go.transform.localScale = new Vector3(w * 1.1f, l * 1.06f, 1f) / U;
            var r = go.GetComponent<MeshRenderer>();
            r.sharedMaterial = Mat;
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            return r;
        }

        /// <summary>Lays the car's shadow on the ground under pos.</summary>
        public static void Hug(SwingTraffic.Car car, Vector3 pos)
        {
            if (car == null || car.shadow == null || car.root == null) return;
            Transform t = car.shadow.transform;
            float ground = SwingCityBoxes.StreetSurfaceHeightAt(pos.x, pos.z);
            // The shadow stays flat on the street under a tumbling or flying body, turned with its heading.
            t.position = new Vector3(pos.x, ground + Lift, pos.z) / U;
            t.rotation = Quaternion.Euler(90f, car.root.eulerAngles.y, 0f);
            // It is hidden once the body is more than four car heights up.
            float height = Mathf.Max(0f, pos.y - ground);
            car.shadow.enabled = height < car.kind.top * 4f;
        }

        /// <summary>Sets the car's shadow flat under it where it stands.</summary>
        public static void Settle(SwingTraffic.Car car)
        {
            if (car == null || car.shadow == null) return;
            Transform t = car.shadow.transform;
            t.localPosition = new Vector3(0f, Lift / U, 0f);
            t.localRotation = Quaternion.Euler(90f, 0f, 0f);
            car.shadow.enabled = true;
        }
    }
}
