// Stand-in for the Unity engine (UnityEngine): AudioClip and AudioSource, timed by game time (no sound is made).
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        // Length in seconds.
        public float length { get { return frequency > 0 ? samples / (float)frequency : 0f; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.samples = lengthSamples;
            clip.channels = channels;
            clip.frequency = frequency;
            return clip;
        }
    }

    // Playing state follows Time.time: from Play/PlayDelayed (the delay counts as playing, as in Unity)
    // until the rest of the clip has passed, unless looping.
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1f;

        // The last clip given to PlayOneShot (lets the host and tests see which sound was played).
        public AudioClip lastOneShot;

        private bool playing;
        private float startAt;       // Time.time when the clip starts sounding (after any delay)
        private float startOffset;   // position in the clip at startAt
        private float position;      // position while not playing

        public bool isPlaying
        {
            get
            {
                if (!playing || clip == null || clip.length <= 0f)
                {
                    return false;
                }
                return loop || Time.time < startAt + clip.length - startOffset;
            }
        }

        // Playback position in seconds.
        public float time
        {
            get
            {
                if (!isPlaying)
                {
                    return position;
                }
                if (Time.time < startAt)
                {
                    return startOffset;
                }
                float t = startOffset + Time.time - startAt;
                return loop ? t % clip.length : t;
            }
            set
            {
                if (isPlaying)
                {
                    startOffset = value;
                    if (Time.time > startAt)
                    {
                        startAt = Time.time;
                    }
                }
                else
                {
                    position = value;
                }
            }
        }

        public void Play()
        {
            PlayDelayed(0f);
        }

        public void PlayDelayed(float delay)
        {
            playing = clip != null && clip.length > 0f;
            startAt = Time.time + delay;
            startOffset = position;
            position = 0f;
        }

        public void PlayOneShot(AudioClip clip)
        {
            lastOneShot = clip;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            lastOneShot = clip;
        }

        public void Stop()
        {
            playing = false;
            position = 0f;
        }
    }
}
