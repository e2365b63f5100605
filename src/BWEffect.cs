using UnityEngine;

[ExecuteInEditMode]
public class BWEffect : MonoBehaviour
{
    public float intensity;
    private Material material;

    // Creates a private material used to the effect
    void Awake ()
    {
        // The material must exist before the first render; Awake also runs in edit mode here.
        material = new Material( Shader.Find("Hidden/BWDiffuse") );
    }

    // The private material goes with the component.
    void OnDestroy ()
    {
        DestroyImmediate( material );
    }


    // Postprocess the image
    void OnRenderImage (RenderTexture source, RenderTexture destination)
    {
        // Zero intensity copies the frame unchanged and skips the shader.
        if (intensity == 0) {
            Graphics.Blit (source, destination);
            return;
        }

        material.SetFloat("_bwBlend", intensity);
        Graphics.Blit (source, destination, material);
    }
}
