using System;
using System.Collections.Generic;
using UnityEngine;

// Plays the game's music and sound effects from the main camera
public class AudioManager : MonoBehaviour
{
    [Serializable]
    public class Sound
    {
        public string name;
        public AudioClip clip;
    }

    public List<Sound> sounds;

    public AudioSource musicSource;
    public AudioSource effectsSource;

    // plays a named sound where it happens in the world
    public void PlaySound(string name, Vector3 position)
    {
        Sound sound = sounds.Find(s => s.name == name);
        if (sound == null)
        {
            Debug.LogWarning("Sound " + name + " not found!");
            return;
        }

        AudioSource.PlayClipAtPoint(sound.clip, position);
    }

    // plays a sound heard the same everywhere
    public void PlaySound2D(AudioClip clip)
    {
        effectsSource.PlayOneShot(clip);
    }

    public void PlayMusic(AudioClip clip, float volume)
    {
        musicSource.clip = clip;
        musicSource.volume = volume;
        musicSource.loop = true;
        musicSource.Play();
    }

    public void StopMusic()
    {
        musicSource.Stop();
    }
}
