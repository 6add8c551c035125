// Stand-in of the Unity engine, for running the game's scripts here: animator, sound and 2D
// physics components, with only the members the scripts use.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        public RuntimeAnimatorController(string name)
        {
            this.name = name;
        }
    }

    /// <summary>Plays nothing; remembers the triggers it is given, so a run can read them.</summary>
    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;

        [NonSerialized]
        public readonly List<string> triggers = new List<string>();

        public void SetTrigger(string name)
        {
            triggers.Add(name);
        }

        public void StopPlayback()
        {
        }
    }

    public class AudioClip : Object
    {
        public AudioClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }

        public float length { get; private set; }
    }

    /// <summary>Plays silently: a clip is playing until its length has passed, or for ever when it loops.</summary>
    public class AudioSource : Behaviour, IEngineUpdate
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        float startedAt;

        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
            startedAt = Time.time;
        }

        public void Stop()
        {
            isPlaying = false;
        }

        void IEngineUpdate.EngineUpdate()
        {
            if (isPlaying && !loop && (clip == null || Time.time - startedAt >= clip.length))
            {
                isPlaying = false;
            }
        }
    }

    public enum ForceMode2D
    {
        Force,
        Impulse
    }

    /// <summary>A body that only turns: velocity in degrees a second, slowed by its angular drag
    /// each frame and put to sleep, at exactly 0, below the sleep speed.</summary>
    public class Rigidbody2D : Component, IEngineUpdate
    {
        const float sleepAngularVelocity = 2f;

        public float angularVelocity;
        public float rotation;
        public float angularDrag = 0.05f;
        public float inertia = 1f;

        public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force)
        {
            angularVelocity += torque / inertia * (mode == ForceMode2D.Force ? Time.fixedDeltaTime : 1f);
        }

        void IEngineUpdate.EngineUpdate()
        {
            float dt = Time.deltaTime;
            if (angularVelocity == 0 || dt == 0)
            {
                return;
            }
            angularVelocity *= 1f / (1f + dt * angularDrag);
            if (Math.Abs(angularVelocity) < sleepAngularVelocity)
            {
                angularVelocity = 0;
            }
            rotation += angularVelocity * dt;
            transform.eulerAngles = new Vector3(0, 0, rotation);
        }
    }
}
