using UnityEngine;

public class TargetFPS : MonoBehaviour
{
    /// <summary>
    ///     Awake is called when the script instance is being loaded.
    /// </summary>
    private void Awake()
    {
        // Asks for up to 300 frames per second. The platform or vsync may cap it lower.
        Application.targetFrameRate = 300;
    }
}
