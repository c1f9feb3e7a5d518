// Stand-in for the Unity engine's post-processing stack: the profile chain the callers read (not the real engine).
namespace UnityEngine.PostProcessing;

public class PostProcessingBehaviour : MonoBehaviour
{
    public PostProcessingProfile profile = new();
}

public class PostProcessingProfile
{
    public BloomModel bloom = new();
}

public class BloomModel
{
    public Settings m_Settings = new() { lensDirt = new() { intensity = 3 } };

    public struct Settings
    {
        public LensDirtSettings lensDirt;
    }

    public struct LensDirtSettings
    {
        public float intensity;
    }
}
