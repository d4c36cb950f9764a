/*
 * Rearranges the space scene for a close-up shot. It hides the ship, moves the planet, asteroids,
 * stars and background plane to fixed poses, speeds up the asteroids, and narrows the main
 * camera's field of view.
 */
using UnityEngine;

public class RDSpaceBackground : MonoBehaviour
{
    public Camera starsCam;
    public Camera mainCam;
    public Transform planet;
    public ParticleSystem stars;
    public ParticleSystem asteroids;
    public Transform bgPlane;
    public GameObject ship;
    [HideInInspector]
    public bool isCloseup = false;
    
    public void SwitchToCloseupMode()
    {
        // No method here sets isCloseup back or restores the previous layout.
        isCloseup = true;
        ship.SetActive(false);

        planet.localPosition = new Vector3(-500, -97, -3070);
        planet.localRotation = Quaternion.Euler(0,-100f,-72);

        asteroids.transform.localPosition = new Vector3(-500, -60, -2840);
        ParticleSystem.MainModule asteroidsMain = asteroids.main;
        asteroidsMain.simulationSpeed = 3;

        stars.transform.localPosition = new Vector3(-730, 1072, -700);
        stars.transform.localRotation = Quaternion.Euler(-90,-70.365f,0);
        ParticleSystem.ShapeModule starsShape = stars.shape;
        starsShape.scale = new Vector3(0,600,600);
        
        bgPlane.localPosition = new Vector3(10, 10, 13.6f);
        
        mainCam.fieldOfView = 50;
        
        Color mainCamColor = mainCam.backgroundColor;
        // The main camera now clears only depth. The stars camera, set to depth -3 so it renders
        // first, fills the background with the color the main camera had.
        mainCam.clearFlags = CameraClearFlags.Depth;
        starsCam.clearFlags = CameraClearFlags.SolidColor;
        starsCam.backgroundColor = mainCamColor;
        starsCam.depth = -3;
    }
}
