// Stand-in for the Unity engine (UnityEngine), written here: audio sources and clips. Nothing is heard; what
// plays is recorded by clip name in EngineHost.PlayedSounds.
namespace UnityEngine
{
    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            if (!clip) return;
            EngineHost.PlayedSounds.Add(clip.name);
            isPlaying = true;
        }

        public void Stop() { isPlaying = false; }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip) EngineHost.PlayedSounds.Add(clip.name);
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f)
        {
            if (clip) EngineHost.PlayedSounds.Add(clip.name);
        }
    }
}
