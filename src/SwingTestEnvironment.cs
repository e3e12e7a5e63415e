using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The test environment: a bare stage for trying things, in place of the city. The city is
    /// hidden while it is up, and a flat floor with a few plain blocks to climb stands at the
    /// city's middle.
    /// </summary>
    public static class SwingTestEnvironment
    {
        static GameObject _stage;

        /// <summary>True while the test environment is up.</summary>
        public static bool Active => _stage;

        /// <summary>Puts the test environment up.</summary>
        public static void Activate()
        {
            if (_stage) return;
            var city = SwingCityGenerator.Instance;
            if (city && city.Root) city.Root.gameObject.SetActive(false);
            _stage = new GameObject("TestStage");
            var floor = GameObject.CreatePrimitive(PrimitiveType.Cube);
            floor.name = "Floor";
            floor.transform.SetParent(_stage.transform, false);
            floor.transform.localPosition = new Vector3(0f, -0.5f, 0f);
            floor.transform.localScale = new Vector3(200f, 1f, 200f);
            // Blocks of 1, 2, 4 and 8 m, to vault, climb and wall run.
            for (int i = 0; i < 4; i++)
            {
                float h = 1 << i;
                var block = GameObject.CreatePrimitive(PrimitiveType.Cube);
                block.name = "Block " + h + " m";
                block.transform.SetParent(_stage.transform, false);
                block.transform.localPosition = new Vector3(-15f + i * 10f, h * 0.5f, 20f);
                block.transform.localScale = new Vector3(4f, h, 6f);
            }
            var motor = Object.FindFirstObjectByType<SwingPlayerMotor>();
            if (motor)
            {
                var body = motor.GetComponent<Rigidbody>();
                if (body) { body.position = Vector3.up; body.linearVelocity = Vector3.zero; }
                motor.transform.position = Vector3.up;
            }
            Debug.Log("[SWING] test · the bare stage is up, the city hidden");
        }

        /// <summary>Takes the stage down and shows the city again.</summary>
        internal static void PutAway()
        {
            if (!_stage) return;
            Object.Destroy(_stage);
            _stage = null;
            var city = SwingCityGenerator.Instance;
            if (city && city.Root) city.Root.gameObject.SetActive(true);
        }
    }
}
