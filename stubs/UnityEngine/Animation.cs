// Stand-in for Unity's Animator, ParticleSystem, AudioSource and AudioClip: nothing moves, shines or
// sounds. Animator.Play records the state; a clip that the host declared (its length, the
// animation event in it, once or looping) sends the event to the animator's object on time. A
// ParticleSystem plays for its duration. AudioSource records what played.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        [Serializable]
        public class Clip
        {
            public string state;
            public float length;
            public string eventName;
            public float eventTime;
            public bool loop;
        }

        public List<Clip> clips = new List<Clip>();
        private int plays;

        // Driver hook (not Unity's): the state last played.
        public string state { get; private set; }

        // Driver hook (not Unity's): declares that the state's clip lasts length seconds and, when
        // eventName is given, calls that method (as an animation event does) on the animator's
        // object eventTime seconds into the clip (at its end when not given); a looping clip calls
        // it again each round while the state plays.
        public void DeclareClip(string state, float length, string eventName, float eventTime = 0, bool loop = false)
        {
            clips.Add(new Clip { state = state, length = length, eventName = eventName, eventTime = eventTime, loop = loop });
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            state = stateName;
            int play = ++plays;
            foreach (Clip clip in clips)
            {
                if (clip.state != stateName || clip.eventName == null) continue;
                float start = normalizedTime > 0 ? normalizedTime * clip.length : 0f;
                SendLater(clip, play, (clip.eventTime > 0 ? clip.eventTime : clip.length) - start);
            }
        }

        private void SendLater(Clip clip, int play, float seconds)
        {
            Engine.RunLater(seconds, () =>
            {
                if (play != plays || !this || !isActiveAndEnabled) return;
                Engine.SendToObject(gameObject, clip.eventName);
                if (clip.loop) SendLater(clip, play, clip.length);
            });
        }
    }

    public class ParticleSystem : Component
    {
        public struct MainModule
        {
            internal ParticleSystem system;
            public bool playOnAwake { get { return system.playOnAwake; } set { system.playOnAwake = value; } }
            public float duration { get { return system.duration; } }
        }

        public struct EmissionModule
        {
            internal ParticleSystem system;
            public bool enabled { get { return system.emissionEnabled; } set { system.emissionEnabled = value; } }
        }

        [SerializeField] private bool playOnAwake = true;
        [SerializeField] private float duration = 5f;
        [SerializeField] private bool emissionEnabled = true;

        private bool playing;
        private float playedAt;

        // Playing from Play until Stop or until its duration has passed.
        public bool isPlaying { get { return playing && Time.time < playedAt + duration; } }
        public MainModule main { get { return new MainModule { system = this }; } }
        public EmissionModule emission { get { return new EmissionModule { system = this }; } }

        public void Play()
        {
            playing = true;
            playedAt = Time.time;
        }

        public void Stop() { playing = false; }
    }

    public class AudioClip : Object {}

    public class AudioSource : Behaviour
    {
        // Driver hook (not Unity's): the names of the clips played, oldest first.
        public static readonly List<string> played = new List<string>();

        public AudioClip clip;
        public bool loop;

        public bool isPlaying { get; private set; }

        public void Play()
        {
            if (clip != null) played.Add(clip.name);
            isPlaying = clip != null;
        }

        public void Stop() { isPlaying = false; }

        public void PlayOneShot(AudioClip clip) { PlayClipAtPoint(clip, Vector3.zero); }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
            if (clip != null) played.Add(clip.name);
        }
    }
}
