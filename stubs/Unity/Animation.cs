// Stand-in for the Unity engine: ScriptableObject and a state-only Animator (not the real engine).
using System;
using System.Collections.Generic;

namespace UnityEngine;

public class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
}

public struct AnimatorStateInfo
{
    internal string name;
    public float normalizedTime { get; internal set; }
    public bool IsName(string name) => this.name == name;
}

// No clips: keeps the parameters and the state last played; Update moves the state's time on by deltaTime.
public class Animator : Behaviour
{
    [NonSerialized] readonly Dictionary<string, bool> bools = new();
    [NonSerialized] AnimatorStateInfo state;

    public bool GetBool(string name) => bools.TryGetValue(name, out var v) && v;
    public void SetBool(string name, bool value) => bools[name] = value;
    public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => state;

    public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) =>
        state = new() { name = stateName, normalizedTime = float.IsInfinity(normalizedTime) ? 0 : normalizedTime };

    public void Update(float deltaTime) => state.normalizedTime += deltaTime;
}
