// Stand-in for the image effects (camera components): their settings only, nothing is drawn.
using UnityEngine;

public class FastBloom : MonoBehaviour
{
    public float intensity = 0.75f;
}

public class Vignetting : MonoBehaviour
{
    public float intensity = 0.375f;
}
