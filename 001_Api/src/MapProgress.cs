/*
 * Turns the skybox material's _Rotation by 10 degrees per second, wrapping back below 360.
 */
using UnityEngine;

public class MapProgress : MonoBehaviour
{
    private void UpdateSkybox()
    {
        float rotation = RenderSettings.skybox.GetFloat("_Rotation");
        rotation += 10 * Time.deltaTime;
        if (rotation >= 360)
        {
            rotation -= 360;
        }
        RenderSettings.skybox.SetFloat("_Rotation", rotation);
    }
}
