// Stand-in for Unity's AudioClip (engine replaced by a plain .NET stand-in): samples kept, nothing is played.
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        private float[] _data = new float[0];

        public int samples { get; private set; }

        public int channels { get; private set; }

        public int frequency { get; private set; }

        /// <summary>In seconds.</summary>
        public float length
        {
            get { return frequency > 0 ? (float)samples / frequency : 0f; }
        }

        /// <summary>
        /// The stream flag is ignored here, and the sizes go unchecked; Unity rejects a length,
        /// channel count or frequency below 1.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.samples = lengthSamples;
            clip.channels = channels;
            clip.frequency = frequency;
            clip._data = new float[lengthSamples * channels];
            return clip;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels;
            int count = Math.Min(data.Length, _data.Length - start);
            if (count <= 0)
            {
                return false;
            }
            Array.Copy(data, 0, _data, start, count);
            return true;
        }
    }
}
