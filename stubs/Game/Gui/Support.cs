// Stand-in for the game's classes the screens use that the mod never calls: effect lists and chat message types (not the real game).
using System;
using UnityEngine;

public partial class EffectList
{
    public GameObject[] m_effectPrefabs = Array.Empty<GameObject>();

    // Spawns each effect prefab at the position.
    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null)
    {
        var spawned = new GameObject[m_effectPrefabs.Length];
        for (int i = 0; i < spawned.Length; i++)
        {
            spawned[i] = UnityEngine.Object.Instantiate(m_effectPrefabs[i], baseParent);
            spawned[i].transform.position = basePos;
            spawned[i].transform.rotation = baseRot;
        }
        return spawned;
    }
}

public partial class Talker : MonoBehaviour
{
    public enum Type { Whisper, Normal, Shout, Ping }
}
