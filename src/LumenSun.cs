/*
 * Publishes the object's backward direction each frame, in edit mode too.
 */
using UnityEngine;

[ExecuteAlways]
public class LumenSun : MonoBehaviour
{
    void LateUpdate()
    {
        Shader.SetGlobalVector("LUMEN_SunDir", -transform.forward);
    }
}
