using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>The director: the replay editor that plays a recorded take back to cut.</summary>
    public static class SwingDirector
    {
        /// <summary>True while the director owns the screen.</summary>
        /// <remarks>Held by the take's player object, so a take that goes with its scene is closed too.</remarks>
        public static bool On => _cut != null;
        static Cut _cut;

        /// <summary>The take open now, or null.</summary>
        public static string Open { get; private set; }

        /// <summary>Opens a recorded take; fromMenu when the menu asked for it.</summary>
        /// <remarks>The take plays once through its recorded camera, from its first point to its
        /// last; Escape closes it early. Where the world was taped with it, the world plays back
        /// in step through SwingReplay. Returns with nothing opened when a take is already open or
        /// the file has no points.</remarks>
        public static void OpenTake(string file, bool fromMenu)
        {
            if (On) return;
            var shots = Read(file);
            if (shots == null || shots.Count < 2)
            {
                Debug.LogWarning("[SWING] director · no take to open in " + (file ?? "nothing"));
                return;
            }
            var go = new GameObject("~SwingDirector");
            Object.DontDestroyOnLoad(go);
            var cut = _cut = go.AddComponent<Cut>();
            cut.file = file;
            cut.shots = shots;
            // The tape plays the world only when it was taped with this file.
            cut.world = SwingPathRecorder.HasWorld(file) && SwingReplay.Begin();
            Open = file;
            Debug.Log($"[SWING] director · {(fromMenu ? "the menu opens" : "J opens")} {Path.GetFileName(file)}: {shots[shots.Count - 1].t:0.0} s, {shots.Count} points{(cut.world ? ", the world with it" : "")}");
        }

        /// <summary>Closes the take open now: the world goes back to now and the camera to the rig.</summary>
        public static void Close()
        {
            if (!On) return;
            if (_cut.world) SwingReplay.End();
            Object.Destroy(_cut.gameObject);
            _cut = null;
            Debug.Log("[SWING] director · closed " + Path.GetFileName(Open));
            Open = null;
            // Play entered by the CAMERA card goes on as play once its take is done.
            SwingHomeScreen.LeaveCameraMode();
        }

        /// <summary>The last take saved this run, or else the newest take in the recorder's folder;
        /// null when there is none.</summary>
        public static string Newest()
        {
            if (SwingPathRecorder.LastFile != null && File.Exists(SwingPathRecorder.LastFile)) return SwingPathRecorder.LastFile;
            if (!Directory.Exists(SwingPathRecorder.Folder)) return null;
            string best = null;
            var bestAt = System.DateTime.MinValue;
            foreach (string f in Directory.GetFiles(SwingPathRecorder.Folder, "path_*.json"))
            {
                var at = File.GetLastWriteTimeUtc(f);
                if (best == null || at > bestAt) { best = f; bestAt = at; }
            }
            return best;
        }

        /// <summary>The folder takes are exported to: ~/Movies/SWING.</summary>
        public static string ExportFolder =>
            Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), "Movies", "SWING");

        /// <summary>Writes a copy of the take to the export folder under its own name; returns the
        /// copy's path, or null when there is no take or it can't be written.</summary>
        public static string Export(string file)
        {
            if (string.IsNullOrEmpty(file) || !File.Exists(file)) return null;
            try
            {
                Directory.CreateDirectory(ExportFolder);
                string to = Path.Combine(ExportFolder, Path.GetFileName(file));
                File.Copy(file, to, true);
                Debug.Log("[SWING] director · exported " + Path.GetFileName(file) + " -> " + to);
                return to;
            }
            catch (System.Exception e)
            {
                Debug.LogWarning("[SWING] director · could not export " + Path.GetFileName(file) + ": " + e.Message);
                return null;
            }
        }

        /// <summary>One point of a take: its time, where he was, and the camera if it was taped.</summary>
        public struct Shot
        {
            public float t;
            public Vector3 him, cp;
            public Quaternion cr;
            public float cf;
            public bool cam;
        }

        /// <summary>The points of a take file as SwingPathRecorder writes it, one a line; null when
        /// the file is missing.</summary>
        public static List<Shot> Read(string file)
        {
            if (string.IsNullOrEmpty(file) || !File.Exists(file)) return null;
            var shots = new List<Shot>(1024);
            var f = new float[4];
            foreach (string raw in File.ReadLines(file))
            {
                string line = raw.TrimStart();
                if (!line.StartsWith("{\"t\":")) continue;
                var s = new Shot();
                if (Floats(line, "t", f, 1) < 1) continue;
                s.t = f[0];
                if (Floats(line, "p", f, 3) == 3) s.him = new Vector3(f[0], f[1], f[2]);
                if (Floats(line, "cp", f, 3) == 3)
                {
                    s.cp = new Vector3(f[0], f[1], f[2]);
                    s.cam = Floats(line, "cr", f, 4) == 4;
                    s.cr = new Quaternion(f[0], f[1], f[2], f[3]);
                    s.cf = Floats(line, "cf", f, 1) == 1 ? f[0] : 60f;
                }
                shots.Add(s);
            }
            return shots;
        }

        /// <summary>Reads up to n numbers of the field key ("key":x or "key":[x,y,...]) into into;
        /// returns how many were read.</summary>
        static int Floats(string line, string key, float[] into, int n)
        {
            string tag = "\"" + key + "\":";
            int at = line.IndexOf(tag, System.StringComparison.Ordinal);
            if (at < 0) return 0;
            at += tag.Length;
            if (at < line.Length && line[at] == '[') at++;
            int got = 0;
            while (got < n && at < line.Length)
            {
                int end = at;
                while (end < line.Length && line[end] != ',' && line[end] != ']' && line[end] != '}') end++;
                if (!float.TryParse(line.Substring(at, end - at), NumberStyles.Float, CultureInfo.InvariantCulture, out into[got])) break;
                got++;
                if (end >= line.Length || line[end] != ',') break;
                at = end + 1;
            }
            return got;
        }

        /// <summary>Plays the open take: after the camera rig, so its camera is the take's.</summary>
        [DefaultExecutionOrder(32100)]
        sealed class Cut : MonoBehaviour
        {
            public string file;
            public List<Shot> shots;
            public bool world;
            float _t;
            int _at;

            void Update()
            {
                var kb = UnityEngine.InputSystem.Keyboard.current;
                if (kb != null && kb.escapeKey.wasPressedThisFrame) { Close(); return; }
                _t += Time.unscaledDeltaTime;
                if (_t > shots[shots.Count - 1].t) { Close(); return; }
                // The world is posed before the tape applies it later this frame.
                if (world && SwingPathRecorder.WorldTime(file, _t, out float gameT)) SwingReplay.Pose(gameT);
            }

            void LateUpdate()
            {
                var cam = Camera.main;
                if (cam == null) return;
                while (_at < shots.Count - 2 && shots[_at + 1].t <= _t) _at++;
                Shot a = shots[_at], b = shots[_at + 1];
                if (!a.cam || !b.cam) return;
                float f = b.t > a.t ? Mathf.Clamp01((_t - a.t) / (b.t - a.t)) : 0f;
                cam.transform.SetPositionAndRotation(Vector3.Lerp(a.cp, b.cp, f), Quaternion.Slerp(a.cr, b.cr, f));
                cam.fieldOfView = Mathf.Lerp(a.cf, b.cf, f);
            }
        }
    }
}
