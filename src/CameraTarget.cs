using UnityEngine;

public class CameraTarget : MonoBehaviour {
    public GameObject targetObject;
    public Vector3 TargetOffset;
    private Rigidbody2D _rigidBody;

    public float ParallaxX;
    public float ParallaxY;

    //Set up the camera shaking variables
    private Camera _camera;
    private Vector3 _currentPos;
    private Vector3 _prevPos;
    private Vector2 _shake;
    private Vector2 _randShake;
    private float _shakeDuration;
    private float _shakeTime;

    //Set up the camera zooming variables
    private bool _isZooming;
    private float _prevZoom;
    private float _currentZoom;
    private float _targetZoom;
    private float _zoomDuration;
    private float _zoomTime;

    void Awake() {
        TargetOffset = new Vector3(0.0f, 0.0f, 0.0f);

        _currentPos = gameObject.transform.position;
        _prevPos = gameObject.transform.position;

        LeanTween.init(800);

        _shake.x = 0.1f;
        _shake.y = 0.1f;

        _shakeTime = 0;
        _shakeDuration = 0;

        ParallaxX = 0;
        ParallaxY = 0;
    }

	// Use this for initialization
	void Start () {
        // This must be set before ZoomCamera, which reads _camera.
        _camera = gameObject.GetComponent<Camera>();
        ShakeCamera(.3f, .3f , .5f);
        // Starting at size 12 and easing to 8 over one second gives the intro zoom-in.
        GetComponent<Camera>().orthographicSize = 12f;
        ZoomCamera(8f, 1f);
    }

    //Camera Shake
    public void ShakeCamera(float x, float y, float time) {
        _shake.x = x;
        _shake.y = y;

        //Set up the values if the camera is being called again
        // to retrigger a camera shake
        _shakeTime = 0f;
        _shakeDuration = time;
    }

    //Zoom Camera
    public void ZoomCamera(float x, float time, GameObject newTarget = null) {
        // Starting from the current size lets a zoom retriggered mid-zoom continue smoothly from
        // where it is.
        _prevZoom = _camera.orthographicSize;
        _targetZoom = x;

        _zoomTime = 0f;
        _zoomDuration = time;

        if (newTarget != null)
            targetObject = newTarget;
    }

    //Update is called once per frame
    void Update() {
        // Each frame adds a fresh random offset within ±_shake; this method never undoes it.
        if(_shakeTime < _shakeDuration) {
            _shakeTime += Time.deltaTime;

            _randShake.x = Random.Range(-_shake.x, _shake.x);
            _randShake.y = Random.Range(-_shake.y, _shake.y);

            gameObject.transform.Translate(_randShake.x, _randShake.y, 0.0f);
        }
        
        if(_zoomTime < _zoomDuration) {
            _zoomTime += Time.deltaTime;

            // Clamped so a long last frame ends the ease on the target.
            float t = Mathf.Min(_zoomTime, _zoomDuration);
            float b = _zoomDuration;
            float c = _targetZoom - _prevZoom;
            float d = _prevZoom;
            float value = 0;

            // This is ease-in-out quadratic over the zoom. For example, going from 12 to 8 over 1s
            // gives size 10 at 0.5s and 8 at 1s.
            t /= b / 2f;
            if(t < 1) {
                value = (c / 2f) * t * t + d;
            } else {
                t--;
                value = -c / 2f * (t * (t - 2f) - 1f) + d;
            }

            _camera.orthographicSize = value;
        }
    }

    void FixedUpdate()
    {
        if (targetObject != null)
        {
            Vector3 tempPos;

            // tempPos is the camera's previous position minus the target position and offset, so
            // it is the gap still to close.
            if (targetObject.GetComponent<Rigidbody2D>() != null)
                tempPos = _prevPos - (Vector3)targetObject.GetComponent<Rigidbody2D>().position - TargetOffset;
            else
                tempPos = _prevPos - targetObject.transform.position - TargetOffset;

            //Check if we are performing the zoom
            if(_zoomTime >= _zoomDuration) {
                CharControl charDude = targetObject.GetComponent<CharControl>();
                if(charDude != null) {
                    tempPos.x -= charDude.getWalkSpeed() * 1f;
                }

                //Slow down the camera movement a bit more
                tempPos.x *= 0.75f * Time.fixedDeltaTime;
                tempPos.y *= 5f * Time.fixedDeltaTime;

            } else {
                //Slow down the camera movement a bit more
                tempPos.x *= 0.1f;
                tempPos.y *= 0.1f;
            }
            gameObject.transform.Translate(-(tempPos.x), -(tempPos.y), 0);

            // This stores the new position for the next step's gap.
            _prevPos = gameObject.transform.position;

            // Exposes this step's camera movement for parallax.
            ParallaxX = tempPos.x;
            ParallaxY = tempPos.y;
        }
    }

    //When the current character is swapped
    public void ResetCamera(Vector3 newPos) {
        // Swapping characters triggers a fresh zoom to 8 over 0.8s from the current size.
        ZoomCamera(8f, .8f);
    }

}
