// Stands in for ValvitixGhost, the maker's ghost-replay library: GhostManager records a car's path over
// time (lines of "time x y z yaw") or loads such a path and plays it back on a GhostPlayer car, which
// raises PlaybackEnded when the path ends.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

namespace ValvitixGhost
{
    public class GhostManager : MonoBehaviour
    {
        public static GhostManager Instance { get; private set; }

        public GhostPlayer ghostCar { get; private set; }

        public event Action GhostLoaded;

        private Transform recordedCar;
        private float recordingStart;
        private StringBuilder recording;

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public void StartRecording(Transform car)
        {
            recordedCar = car;
            recordingStart = Time.time;
            recording = new StringBuilder();
        }

        public void StopRecording(string filePath)
        {
            recordedCar = null;
            File.WriteAllText(filePath, recording.ToString());
        }

        private void LateUpdate()
        {
            if (recordedCar != null)
            {
                Vector3 p = recordedCar.position;
                recording.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3} {4}", Time.time - recordingStart, p.x, p.y, p.z, recordedCar.eulerAngles.y));
            }
        }

        /// <summary>
        /// Replaces the ghost car by a copy of carPrefab standing at the start of the path; it plays once enabled.
        /// </summary>
        public void LoadGhost(string path, GameObject carPrefab)
        {
            if (ghostCar != null)
            {
                Destroy(ghostCar.gameObject);
            }
            ghostCar = Instantiate(carPrefab).AddComponent<GhostPlayer>();
            ghostCar.Load(path);
            if (GhostLoaded != null)
            {
                GhostLoaded();
            }
        }
    }

    public class GhostPlayer : MonoBehaviour
    {
        public event Action PlaybackEnded;

        private readonly List<float[]> frames = new List<float[]>();
        private float time;

        internal void Load(string path)
        {
            foreach (string line in path.Split('\n'))
            {
                if (line.Trim().Length > 0)
                {
                    frames.Add(Array.ConvertAll(line.Trim().Split(' '), s => float.Parse(s, CultureInfo.InvariantCulture)));
                }
            }
            enabled = false;
            Place(frames[0], frames[0], 0);
        }

        private void Update()
        {
            time += Time.deltaTime;
            int i = frames.FindIndex(f => f[0] > time);
            if (i < 0)
            {
                Place(frames[frames.Count - 1], frames[frames.Count - 1], 0);
                enabled = false;
                if (PlaybackEnded != null)
                {
                    PlaybackEnded();
                }
                return;
            }
            float[] a = frames[Mathf.Max(i - 1, 0)], b = frames[i];
            Place(a, b, i == 0 ? 0 : (time - a[0]) / (b[0] - a[0]));
        }

        private void Place(float[] a, float[] b, float t)
        {
            transform.position = Vector3.Lerp(new Vector3(a[1], a[2], a[3]), new Vector3(b[1], b[2], b[3]), t);
            transform.rotation = Quaternion.Lerp(Quaternion.Euler(0, a[4], 0), Quaternion.Euler(0, b[4], 0), t);
        }
    }
}
