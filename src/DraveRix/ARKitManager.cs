/*
 * Unity component whose Start adds an ARKit camera manager and a plane generator to its
 * GameObject, raises the static StartEvent with itself and disables the ARKit background
 * behaviour. SetPlanePrefab forwards to that generator, so it works only after Start has run. Run
 * and Pause do nothing.
 */
using DraveRix;
using System;
using UnityEngine.XR.iOS;
using UnityEngine;

namespace DraveRix
{
public class ARKitManager : MonoBehaviour {

    //这两个对象用来更新显示背景的模型，一个是ARKit，一个是EasyAR
    public UnityARCameraBehaviour ARKitPlane;
    public GameObject EasyARPlane;

    UnityARCameraManager mCameraController;
    PointCloudParticle mPointCloudParticle;
    public ParticleSystem clouldParticle;

    UnityARGeneratePlane mPlaneGenerater;
    UnityARHitTest mhitTest;
    public static UnityARSessionNativeInterface ARSession;

    public bool isSlamWorking
    {
        get;
        private set;
    }

    public static EventHandler<ARkitEvenArgs> StartEvent;
    public class ARkitEvenArgs : EventArgs
    {
        public ARKitManager Instance;
    }
    // Use this for initialization
    void Start ()
    {
        mCameraController = gameObject.AddComponent<UnityARCameraManager>();
        mPlaneGenerater = gameObject.AddComponent<UnityARGeneratePlane>();//平面生成器

        isSlamWorking = false;

        // StartEvent is invoked without a null check, so a handler must be subscribed before this
        // component starts.
        StartEvent(this, new ARkitEvenArgs() { Instance = this });

        ARKitPlane.enabled = false;
    }
    public void SetPlanePrefab(GameObject prefab)
    {
        // mPlaneGenerater is assigned in Start, so calling this earlier dereferences null.
        mPlaneGenerater.SetPlanePrefab(prefab);
    }
    public void Run()
    {
    }

    public void Pause()
    {
    }
}
}
