/*
 * Wraps the ParticleSystem on the same GameObject. It caches the lookups and offers setters for
 * play/stop, start color, start rotation and emission rate. When ScaleWithCamera is on, Update
 * rescales the transform each frame to the ratio of the main camera's orthographic size to
 * NormalCameraScale, so the effect keeps its on-screen size while the camera zooms. An inspector
 * button captures the current camera size as that reference.
 */
using Sirenix.OdinInspector;
using UnityEngine;

public class ParticleEffect : MonoBehaviour
{
    [Tooltip("Эффект игнорирования размера камеры")]
    public bool ScaleWithCamera;
        
    private ParticleSystem _particleSystem;
    private Camera _mainCamera;
        
    [ShowIf("ScaleWithCamera")]
    public float NormalCameraScale = 10;

    public ParticleSystem particleSystem
    {
        get
        {
            // Fetched on first use; a null cache is fetched again, so the component can be looked
            // up before Awake.
            if (_particleSystem == null)
            {
                _particleSystem = GetComponent<ParticleSystem>();
            }

            return _particleSystem;
        }
    }
        
    public ParticleSystem.MainModule mainModule => particleSystem.main;

    private Camera mainCamera
    {
        get
        {
            if (_mainCamera != null)
            {
                return _mainCamera;
            }

            // Camera.main is queried again while the cache is null, so a camera created later is
            // still picked up.
            return _mainCamera = Camera.main;
        }
    }
        
    private void Update()
    {
        if (ScaleWithCamera)
        {
            UpdateScaleWithCamera();
        }
    }
        
    public void Stop(bool includeChildren = true)
    {
        particleSystem.Stop(includeChildren);
    }

    public void Play(bool includeChildren = true)
    {
        particleSystem.Play(includeChildren);
    }

    public void StartColor(Color color)
    {
        // Copying the module into a local is the usual Unity pattern; module structs forward their
        // setters to the live particle system.
        var main = mainModule;
        main.startColor = new ParticleSystem.MinMaxGradient(color);
    }

    public void StartRotation(float constant)
    {
        StartRotation(new ParticleSystem.MinMaxCurve(constant));
    }
        
    public void StartRotation(ParticleSystem.MinMaxCurve minMaxCurve)
    {
        var main = mainModule;
        main.startRotation = minMaxCurve;
    }

    public void SetStartRotation()
    {
        var main = GetComponent<ParticleSystem>().main;
        main.startRotation = new ParticleSystem.MinMaxCurve(90);
    }

    public void SetEmission(int value)
    {
        var emission = particleSystem.emission;
        // A constant curve replaces whatever emission curve the asset had.
        emission.rateOverTime = new ParticleSystem.MinMaxCurve(value);
    }

    [ShowIf("ScaleWithCamera")]
    [Button]
    private void GetCameraSize()
    {
        // Captures the zoom the effect was authored at, which becomes scale 1.
        NormalCameraScale = mainCamera.orthographicSize;
    }
        
    private void UpdateScaleWithCamera()
    {
        if (mainCamera == null)
        {
            return;
        }
            
        // With NormalCameraScale 10 and an orthographic size of 5, the scale becomes 0.5.
        transform.localScale =
            Vector3.one * (mainCamera.orthographicSize / NormalCameraScale);
    }
}
