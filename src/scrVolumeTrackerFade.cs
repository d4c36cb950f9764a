/*
 * Each frame, samples the audio listener's spectrum and maps the log of one bin, divided by ten,
 * linearly into a fade value that OnGUI prints as an on-screen label.
 */
using UnityEngine;

public class scrVolumeTrackerFade : MonoBehaviour
{    
    public AudioSource conductoraudio;
    public int freq = 20;
    /// <summary>
    /// Holds 1024 bins, so freq must stay between 0 and 1023.
    /// </summary>
    private float[] spectrum = new float[1024];

    private float currentFade;

    float maxmultiplier=1.2f;
    float minmultiplier=1f;
    // Start is called before the first frame update
    void Start()
    {
        conductoraudio = scrConductor.instance.gameObject.GetComponent<AudioSource>();
    }

    // Update is called once per frame
    void Update()
    {
        AudioListener.GetSpectrumData(spectrum, 0, FFTWindow.BlackmanHarris);
        float input = Mathf.Log(spectrum[freq]) / 10;
        float multiply = (input * (maxmultiplier-minmultiplier)) + minmultiplier;        
        currentFade = multiply;        
    }    

    void OnGUI()
    {        
        GUI.Label(new Rect(150, 0, 100, 50), "fade = " + currentFade.ToString());        
    }
}
