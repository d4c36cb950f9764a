/*
 * Loads the audio file at the path typed in the input field, picking the audio type from its
 * extension, and plays it on this object's AudioSource.
 */
using UnityEngine;
using RDTools;
using System.IO;
using UnityEngine.Networking;
using UnityEngine.UI;

public class SoundFileOpener : MonoBehaviour
{
    public InputField pathBox;

    void Start()
    {
        
    }

    public void PlayFile()
    {
        AudioType audioType = RDUtils.GetAudioType(Path.GetExtension(pathBox.text));
        UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip(pathBox.text, audioType);
        www.SendWebRequest();

        // Spins on the main thread until the request finishes, so the frame is blocked for the
        // whole load.
        do
        {
            
        } while (!www.isDone);

         
        // Errors are only printed; the clip is still assigned afterward.
        if (RDPluginsUtils.AnyErrors(www))
            print(www.error);

        DownloadHandlerAudioClip downloadHandAudio = www.downloadHandler as DownloadHandlerAudioClip;

        GetComponent<AudioSource>().clip = downloadHandAudio.audioClip;
        GetComponent<AudioSource>().Play();
    }
}
