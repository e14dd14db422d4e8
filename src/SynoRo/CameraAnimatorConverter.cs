/*
 * Moves this object under the follow camera's aspect-ratio corrector and scales it so that a
 * layout authored for FollowCamera.screenWidthRef fills the camera's frustum width at the object's
 * depth. The scale is recomputed at Start and again whenever the field of view changes by more
 * than 0.05.
 */
using UnityEngine;

namespace SynoRo
{
public class CameraAnimatorConverter : MonoBehaviour
{
    public bool resetPosition = true;

    const float DELTA_THRESHOLD = 0.05f;

    Camera mainCamera;
    float previousZoom;

    public void Start()
    {
        var followCamera = GameController.Instance.Camera;
        mainCamera = followCamera.Camera;
        previousZoom = mainCamera.fieldOfView;
        transform.SetParent( followCamera.m_aspectRatioCorrector.transform , true );

        if ( resetPosition )
            transform.localPosition = new Vector3( 0f , 0f , transform.localPosition.z );

        ConvertScale();
    }

    public void Update()
    {
        float currentZoom = mainCamera.fieldOfView;

        if ( Mathf.Abs( previousZoom - currentZoom ) > DELTA_THRESHOLD )
        {
            previousZoom = currentZoom;
            ConvertScale();
        }
    }

    void ConvertScale()
    {
        float animatorViewportWidth = GameController.Instance.Camera.GetFrustumWidthForObject( transform.position.z );

        float chosenSpaceHorizontalSize = animatorViewportWidth / 2;
        float unitySpaceHorizontalSize = FollowCamera.screenWidthRef / 2;
        // Example: a frustum width of 40 at this depth against a reference width of 20 gives a
        // scale of 2, since the two halvings cancel; z scale stays 1.
        float deltaScale = chosenSpaceHorizontalSize / unitySpaceHorizontalSize;
        transform.localScale = new Vector3( deltaScale , deltaScale , 1 );
    }
}

}
