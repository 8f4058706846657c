/*
 * Holds index-aligned arrays of effect, music and loop ids with their relative file paths, and
 * builds a full path under Application.streamingAssetsPath from an index. AudioManager reads the
 * ids and paths by the same index when it streams clips.
 */
using UnityEngine;

public class AudioMapper : MonoBehaviour {

    //This could be moved to ingame manager if needed for more optimization.

    private static AudioMapper m_instance;

    [HideInInspector]
    public Audio[] m_audioIds;
    [HideInInspector]
    public string[] m_audioPaths;
    
    [HideInInspector]
    public Music[] m_musicIds;
    [HideInInspector]
    public string[] m_musicPaths;
    
    [HideInInspector]
    public LoopAudio[] m_loopAudioIds;
    [HideInInspector]
    public string[] m_loopAudioPaths;


    /// <summary>
    /// Falls back to a scene search before Awake and returns null when no AudioMapper exists.
    /// </summary>
    public static AudioMapper Instance {
        get {
            if (m_instance == null) {
                m_instance = FindObjectOfType<AudioMapper>();
                if (m_instance != null)
                    DontDestroyOnLoad(m_instance.gameObject);
            }    
            return m_instance;
        }
    }

    // Use this for initialization
    void Awake()
    {
        // Only the first instance registers; later copies destroy their GameObjects.
        if (m_instance == null)
        {
            m_instance = this;
        }
        else if (this != m_instance)
            Destroy(gameObject);
    }

    public string GetAudioClipPath(int index)
    {
        // An index outside m_audioPaths throws IndexOutOfRangeException.
        return Application.streamingAssetsPath + "/" + m_audioPaths[index];
    }

    public string GetMusicClipPath(int index)
    {
        return Application.streamingAssetsPath + "/" + m_musicPaths[index];
    }

    public string GetLoopAudioClipPath(int index)
    {
        return Application.streamingAssetsPath + "/" + m_loopAudioPaths[index];
    }

}
