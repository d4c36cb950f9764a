/*
 * Spins one of several voxel models about its vertical axis and keeps a second camera, kaleidoCam,
 * in step with the room's camera. SetVoxelMode chooses which model is shown, which pivot Update
 * turns and how fast, and it resets the shared angle. Update also copies the room background color
 * to kaleidoCam on every frame.
 */
using UnityEngine;

public class RDRotatingVoxel : MonoBehaviour
{
    public float speed;
    public float angle;
    public RotatingVoxelMode voxelMode;
    public RDRoom room;
    public Camera kaleidoCam;
    public VideoBloom bloomComp;
    public Transform pivot;
    public GameObject heartWhole;
    public GameObject heartHalf;
    public GameObject baseball;
    public Transform baseballPivot;
    public GameObject zenGarden;
    public Transform zenPivot;
    public GameObject cubes;
    public GameObject fallingBaseballs;
    private float speedMult = 1;

    private void Update() 
    {
        SetBgColor(room.camera.backgroundColor);
        // angle grows without wrapping. With speed 90 in Baseball mode (speedMult 2), it advances
        // 180 degrees per second.
        angle += Time.deltaTime * speed * speedMult;
        // Only the current mode's pivot turns. Heart, BrokenHeart, Empty and any other mode all
        // share pivot.
        if (voxelMode == RotatingVoxelMode.ZenGarden)
        {
            zenPivot.localRotation = Quaternion.Euler(0,angle,0);
        }
        else if (voxelMode == RotatingVoxelMode.Baseball) 
        {
            baseballPivot.localRotation = Quaternion.Euler(0,angle,0);
        }
        else
        {
            pivot.localRotation = Quaternion.Euler(0,angle,0);
        }
    }
    
    private void LateUpdate() 
    {
        // Runs after every Update, so kaleidoCam follows any change made this frame to whether the
        // room camera is enabled.
        kaleidoCam.enabled = room.camera.enabled;
    }

    public void SetSpeed(float speed)
    {
        this.speed = speed;
    }

    public void SetVoxelMode(RotatingVoxelMode newMode)
    {
        bool currentModeNoBloom = voxelMode == RotatingVoxelMode.Empty || voxelMode == RotatingVoxelMode.BrokenHeart;
        bool newModeNoBloom = newMode == RotatingVoxelMode.Empty || newMode == RotatingVoxelMode.BrokenHeart;
        // Zeroes all three pivots as well as angle, so a pivot that stops turning keeps no
        // leftover rotation.
        ResetRotation();
        speedMult = newMode == RotatingVoxelMode.ZenGarden ? 0.5f : newMode == RotatingVoxelMode.Baseball ? 2 : 1;
        // Entering Empty or BrokenHeart from another mode turns bloomComp on, and entering any
        // other mode turns it off. Moving between Empty and BrokenHeart leaves bloomComp
        // untouched.
        if (newModeNoBloom)
        {
            if (!currentModeNoBloom)
            {
                // Dirty hack, sometimes the bloom will cause the screen to go all white. so just turn it off and on to stop it from doing this
                bloomComp.enabled = true;
            }
        }
        else
        {
            bloomComp.enabled = false;
        }
        voxelMode = newMode;
        // Each model is active only in its own mode, and Empty shows none of them.
        heartWhole.SetActive(voxelMode == RotatingVoxelMode.Heart);
        heartHalf.SetActive(voxelMode == RotatingVoxelMode.BrokenHeart);
        zenGarden.SetActive(voxelMode == RotatingVoxelMode.ZenGarden);
        baseball.SetActive(voxelMode == RotatingVoxelMode.Baseball);
    }

    public void SetBgColor(Color color)
    {
        kaleidoCam.backgroundColor = color;
    }

    public void ResetRotation()
    {
        pivot.localRotation = Quaternion.identity;
        zenPivot.localRotation = Quaternion.identity;
        baseballPivot.localRotation = Quaternion.identity;
        angle = 0;
    }

    /// <summary>
    /// Cubes and falling baseballs are toggled separately from voxelMode, and SetVoxelMode leaves
    /// them as they are.
    /// </summary>
    public void SetCubeMode(bool enableCubes)
    {
        cubes.SetActive(enableCubes);
    }
    
    public void SetFallingBaseballs(bool enableBaseballs)
    {
        fallingBaseballs.SetActive(enableBaseballs);
    }
}
