/*
 * Plays sound effects, looping sounds and background music, and keeps the music and effects on/off
 * switches in PlayerPrefs. Clips arrive as index-aligned id and clip arrays, which are either
 * assigned beforehand or, when m_isStreamingAssets is set, loaded one file at a time from paths
 * that AudioMapper supplies. A caller must call startLoadData. It turns those arrays into lookup
 * dictionaries and one AudioSource per loop, then fires the caller's callback, waiting for
 * streaming to finish if needed. The play and change methods depend on those dictionaries. Music
 * fades are DOTween tweens targeted at the AudioSource, and with m_crossFadeBGM two sources take
 * turns as m_bgm.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using DG.Tweening;

public class AudioManager : MonoBehaviour {

    /// <summary>
    /// Each index a pairs m_sIds[a] with m_sClips[a], and the music and loop arrays pair the same
    /// way; loadDataFromClips reads all six into dictionaries and then sets them to null.
    /// </summary>
    [HideInInspector]
    public Audio[] m_sIds;
    [HideInInspector]
    public AudioClip[] m_sClips;
    [HideInInspector]
    public Music[] m_mIds;
    [HideInInspector]
    public AudioClip[] m_mClips;
    [HideInInspector]
    public LoopAudio[] m_lIds;
    [HideInInspector]
    public AudioClip[] m_lClips;

    private const string PREFS_MUSIC_NAME = "MusicSet";
    private const string PREFS_SOUND_NAME = "SoundSet";

    private static AudioManager m_instance;

    /// <summary>
    /// Stored by startLoadData, invoked at most once, then cleared.
    /// </summary>
    private Action m_dataLoadedEvent;
    /// <summary>
    /// Set only after loadDataFromClips has built the dictionaries and bgm sources.
    /// </summary>
    private bool m_isAudioManagerReady;
    /// <summary>
    /// True once the clip arrays are available, which is immediate unless streaming.
    /// </summary>
    private bool m_isMappingDone;
    /// <summary>
    /// Set when startLoadData is called while streaming is still running, so initAudioManagers
    /// starts the load itself.
    /// </summary>
    private bool m_isPendingLoadAudio;
    /// <summary>
    /// Holds one slot, or two when cross-fading; loadDataFromClips fills it, putting the scene's
    /// m_bgm in slot 0.
    /// </summary>
    private AudioSource[] m_bgmSources;
    
    public bool m_bgmOnOff { get; private set; }
    public bool m_sfxOnOff { get; private set; }
    /// <summary>
    /// Falls back to a scene search when read before Awake has run, and keeps the found object
    /// across scene loads.
    /// </summary>
    public static AudioManager Instance {
        get {
            if (m_instance == null) {
                m_instance = FindObjectOfType<AudioManager>();
                DontDestroyOnLoad(m_instance.gameObject);
            }
            return m_instance;
        }
    }

    protected Dictionary<Audio, AudioClip> m_soundClipList;
    protected Dictionary<Music, AudioClip> m_bgmClipList;
    protected Dictionary<LoopAudio, AudioSource> m_loopSoundClipList;
    protected List<LoopAudio> m_loopList;

    /// <summary>
    /// Ids played within the last m_nextSoundEffectDelay seconds; PlaySoundEffect skips any id
    /// present here.
    /// </summary>
    protected Dictionary<Audio, AudioClip> m_playingSoundClipList;

    public AudioSource m_bgm;

    public AudioSource m_soundEffect;
    public GameObject m_loopSound;
    /// <summary>
    /// Throttle window in seconds; at 0 or below the entry is removed during the same call, so no
    /// repeat is suppressed.
    /// </summary>
    public float m_nextSoundEffectDelay = 0.01f;
    public bool m_crossFadeBGM;
    public bool m_isStreamingAssets;


    /// <summary>
    /// The first instance initializes; any later copy destroys its GameObject. When streaming,
    /// m_isMappingDone stays false until the coroutine finishes.
    /// </summary>
    private void Awake() {
        if (m_instance == null || m_instance == this)	{
            m_instance = this;
            init();

            if (m_isStreamingAssets) {
                Debug.Log("Streaming audio assets...");
                m_isMappingDone = false;
                StartCoroutine(initAudioManagers());
            }
            else {
                m_isMappingDone = true;
            }
        }else if (this != m_instance)
            Destroy(gameObject);
    }



    /// <summary>
    /// Loads effects, then music, then loops, one file per yielded request, copying each id from
    /// AudioMapper at the same index as its path; music is requested as Ogg Vorbis. Completion sets
    /// m_isMappingDone and starts any load that startLoadData deferred.
    /// </summary>
    private IEnumerator initAudioManagers() {
        //Initialize sound effects
        m_sIds = new Audio[AudioMapper.Instance.m_audioIds.Length];
        m_sClips = new AudioClip[AudioMapper.Instance.m_audioIds.Length];
        for (int a = 0; a < m_sIds.Length; ++a) {
            string filePath = AudioMapper.Instance.GetAudioClipPath(a);
            WWW www = new WWW("file://"+filePath);
            yield return www;
            m_sIds[a] = AudioMapper.Instance.m_audioIds[a];
            m_sClips[a] = www.GetAudioClip(false, false);
        }

        //Music
        m_mIds = new Music[AudioMapper.Instance.m_musicIds.Length];
        m_mClips = new AudioClip[AudioMapper.Instance.m_musicIds.Length];
        for (int a = 0; a < m_mIds.Length; ++a) {
            string filePath = AudioMapper.Instance.GetMusicClipPath(a);
            WWW www = new WWW("file://"+filePath);
            yield return www;
            m_mIds[a] = AudioMapper.Instance.m_musicIds[a];
            m_mClips[a] = www.GetAudioClip(false, false, AudioType.OGGVORBIS);
        }

        //Loop
        m_lIds = new LoopAudio[AudioMapper.Instance.m_loopAudioIds.Length];
        m_lClips = new AudioClip[AudioMapper.Instance.m_loopAudioIds.Length];
        for (int a = 0; a < m_lIds.Length; ++a) {
            string filePath = AudioMapper.Instance.GetLoopAudioClipPath(a);
            WWW www = new WWW("file://"+filePath);
            yield return www;
            m_lIds[a] = AudioMapper.Instance.m_loopAudioIds[a];
            m_lClips[a] = www.GetAudioClip(false, false);
        }

        m_isMappingDone = true;
        Debug.Log("Audio streaming done");

        if (m_isPendingLoadAudio){
            m_isPendingLoadAudio = false;
            StartCoroutine(loadDataFromClips());
        }
    }


	/// <summary>
	/// Both switches default to on (1) when no preference is stored.
	/// </summary>
	protected void init()
	{
		DontDestroyOnLoad(gameObject);

        m_isAudioManagerReady = false;

        m_loopList = new List<LoopAudio>();
        m_dataLoadedEvent = null;
        m_playingSoundClipList = new Dictionary<Audio, AudioClip>();

        if (m_crossFadeBGM == true)
        {
            //Setup a second bgm source for cross fading purpose
            m_bgmSources = new AudioSource[2];
        }
        else
        {
            m_bgmSources = new AudioSource[1];
        }

        m_bgmOnOff = PlayerPrefs.GetInt(PREFS_MUSIC_NAME, 1) == 1 ? true : false;
        m_sfxOnOff = PlayerPrefs.GetInt(PREFS_SOUND_NAME, 1) == 1 ? true : false;


	}

	/// <summary>
	/// The flag is set before PlayBGM and cleared after StopBGM because both return at once while
	/// it is off; the other order would leave the music unchanged. Disabling fades out over 0.6 s,
	/// and the fade's completion stops the source.
	/// </summary>
	public void SetBGMOn(bool isOn, bool saveSettings = true)
	{
		if (isOn) {
			m_bgmOnOff = true;
            PlayBGM(true, 0.6f);
		}
		else {
            StopBGM(true, 0.6f);
			m_bgmOnOff = false;
		}

		if (saveSettings)
			SaveSetting();
	}

	/// <summary>
	/// The same ordering applies, since the loop helpers do nothing while m_sfxOnOff is false.
	/// Turning off keeps m_loopList, so turning on restarts exactly those loops.
	/// </summary>
	public void SetSFXOn(bool isOn, bool saveSettings = true)
	{
		if (isOn) {
			m_sfxOnOff = true;
			ResumeAllLoopSound();
		} else {
			TemporaryStopAllLoopSound();
			m_sfxOnOff = false;
		}


		if (saveSettings)
			SaveSetting();
	}

	public void ToggleBGM()
	{
		if (m_bgmOnOff)
		{
			SetBGMOn(false);
		}
		else
		{
			SetBGMOn(true);
		}
	}

	public void ToggleSFX()
	{
		if (m_sfxOnOff)
		{
			SetSFXOn(false);
		}
		else
		{
			SetSFXOn(true);
		}
	}

    /// <summary>
    /// Completing a running tween first snaps the volume to that tween's end value, so the new
    /// linear tween starts from a settled volume. If music is off or not playing, the volume is set
    /// at once, provided a clip is assigned.
    /// </summary>
    public void TuneDownBgm(float _volume, float _time = 0.5f)
    {
        //Don't do anything if the background music is off
        if (m_bgmOnOff && m_bgm.isPlaying)
        {
            DOTween.Complete(m_bgm);

            DOTween.To(() => m_bgm.volume, x => m_bgm.volume = x, _volume, _time).SetTarget(m_bgm).SetEase(Ease.Linear);
        }
        else
        {
            if (m_bgm.clip != null)
            {
                m_bgm.volume = _volume;
            }
        }
    }

    /// <summary>
    /// Mirrors TuneDownBgm, with full volume as the default target.
    /// </summary>
    public void TuneUpBgm(float _volume = 1f, float _time = 0.5f)
    {
        if (m_bgmOnOff && m_bgm.isPlaying)
        {
            DOTween.Complete(m_bgm);

            DOTween.To(() => m_bgm.volume, x => m_bgm.volume = x, _volume, _time).SetTarget(m_bgm).SetEase(Ease.Linear);
        }
        else
        {
            if (m_bgm.clip != null)
            {
                m_bgm.volume = _volume;
            }
        }
    }



    //Internal call
    private void SaveSetting()
    {
        PlayerPrefs.SetInt(PREFS_MUSIC_NAME, m_bgmOnOff ? 1 : 0);
        PlayerPrefs.SetInt(PREFS_SOUND_NAME, m_sfxOnOff ? 1 : 0);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// After an id plays, it is blocked for m_nextSoundEffectDelay seconds: the id is added to
    /// m_playingSoundClipList and a coroutine removes it later. A missing id, or a call before
    /// startLoadData has built m_soundClipList, throws inside the try and is logged as a warning.
    /// </summary>
    public void PlaySoundEffect(Audio _soundId, float _vol = 1f)
    {
        try
        {
            //There's a workaround for playing the same sound continously in a short time.
            //There'll be no restriction for looping sound effect, of course.
            if (m_sfxOnOff)
            {
                if (!m_playingSoundClipList.ContainsKey(_soundId))
                {
                    m_soundEffect.PlayOneShot(m_soundClipList[_soundId], _vol);
                    m_playingSoundClipList.Add(_soundId, m_soundClipList[_soundId]);
                    StartCoroutine(removeAudioFromPlayingList(_soundId, m_nextSoundEffectDelay));
                }
            }
        }
        catch
        {
            Debug.LogWarning("Audio Id Not Found!: " + _soundId);
        }
    }

    /// <summary>
    /// Restarts the loop's own AudioSource at the given volume and records the id once in
    /// m_loopList, so pause, resume and StopAllLoopSound can reach it. Nothing is recorded while
    /// effects are off.
    /// </summary>
    public void PlayLoopSound(LoopAudio _loopAudioId, float _vol = 1f)
    {
        try
        {
            if (m_sfxOnOff)
            {
                m_loopSoundClipList[_loopAudioId].volume = _vol;
                m_loopSoundClipList[_loopAudioId].Play();
                if (!m_loopList.Contains(_loopAudioId))
                    m_loopList.Add(_loopAudioId);
            }
        }
        catch
        {
            Debug.LogWarning("LoopAudio Id Not Found!: " + _loopAudioId);
        }
    }

    /// <summary>
    /// The id leaves m_loopList even while effects are off, so a later SetSFXOn(true) will not
    /// restart it. Unlike PlayLoopSound, an unknown id is not caught here.
    /// </summary>
    public void StopLoopSound(LoopAudio _loopAudioId, float _fadeOutTime = 0f)
    {
        if (m_sfxOnOff)
        {
            m_loopSoundClipList[_loopAudioId].Stop();
        }
        m_loopList.Remove(_loopAudioId);
    }

    /// <summary>
    /// Does nothing while effects are off, which leaves m_loopList intact; otherwise it stops and
    /// removes entries from the front until the list is empty.
    /// </summary>
    public void StopAllLoopSound()
    {
        if (!m_sfxOnOff)
            return;

        while (m_loopList.Count > 0)
        {
            m_loopSoundClipList[m_loopList[0]].Stop();
            m_loopList.RemoveAt(0);
        }
    }

	/// <summary>
	/// Stops the sources but keeps their ids so that ResumeAllLoopSound can restart them.
	/// </summary>
	public void TemporaryStopAllLoopSound()
	{
		if (!m_sfxOnOff)
			return;

		for (int i = 0; i < m_loopList.Count; ++i)
		{
			m_loopSoundClipList[m_loopList[i]].Stop();
		}
	}

	public void ResumeAllLoopSound()
	{
		if (!m_sfxOnOff)
			return;

		for (int i = 0; i < m_loopList.Count; ++i)
		{
			m_loopSoundClipList[m_loopList[i]].Play();
		}
	}

	public void SetBGMVolume (float vol)
	{
		// Volume changes are ignored while music is off.
		if (!m_bgmOnOff)
			return;

		m_bgm.volume = vol;
	}

	//Should be called if the bgm state changes from "stop" to "play"
	public void PlayBGM(bool _animate = true, float _inTime = 0.6f)
	{
		if (!m_bgmOnOff)
			return;

         
        m_bgm.Play();
		
        // When animated, the clip restarts from silence and fadeAudioIn raises it to 1 over
        // _inTime; otherwise it plays at full volume at once.
        if (_animate)
        {
            m_bgm.volume = 0f;
            fadeMusicIn(_inTime);
        }
        else
        {
            m_bgm.volume = 1f;
        }
	}

	//Should be called if the bgm state changes from "play" to "stop"
	public void StopBGM(bool _animate = true, float _outTime = 0.6f)
	{	
		if (!m_bgmOnOff)
			return;

        // An animated stop fades only an audible, playing source, and the fade's completion stops
        // it; a silent or stopped source is left as it is.
        if (_animate)
        {
            if (m_bgm.isPlaying && m_bgm.volume > 0f) {
                fadeMusicOut(_outTime);
            }
        }
        else{
            m_bgm.Stop();
        }		
	}

    public void ChangeBGMDirectly(Music _newMusic)
    {
        // While music is off only the clip is swapped, so a later PlayBGM starts it. While on, a
        // different clip starts at once at full volume with no fade.
        if (!m_bgmOnOff)
        {
            m_bgm.clip = m_bgmClipList[_newMusic];
        }
        else
        {
            //Do nothing if the music is still the same
            if (m_bgm.clip == m_bgmClipList[_newMusic])
                return;

            m_bgm.clip = m_bgmClipList[_newMusic];
            m_bgm.volume = 1f;
            m_bgm.Play();
        }
       
    }

    public void ChangeBGM(Music _newMusic, float _inTime = 0.6f, float _outTime = 0.6f)
    {
        // Without cross-fading, one source fades out, switches clip and fades in through
        // internalChangeBGM. With cross-fading, the old source fades out while the idle one fades
        // the new clip in, then m_bgm is repointed, so the two sources swap roles on each change.
        if (!m_crossFadeBGM)
        {
            if (!m_bgmOnOff)
            {
                m_bgm.clip = m_bgmClipList[_newMusic];
            }
            else
            {
                //Do nothing if the music is still the same
                if (m_bgm.clip == m_bgmClipList[_newMusic])
                    return;

                StartCoroutine(internalChangeBGM(_newMusic, _inTime, _outTime));
            }
        }
        else
        {
            if (m_bgmOnOff)
            {
                //Just do nothing if the music is still the same
                if (m_bgm.clip == m_bgmClipList[_newMusic])
                {
                    // The clip is the same but stopped, so it is restarted and faded in instead of
                    // cross-faded into itself.
                    if (!m_bgm.isPlaying)
                    {
                        m_bgm.Play();
                        fadeAudioIn(m_bgm, _inTime);
                    }
                    
                    return;
                }

                //Fade out current bgm
                fadeAudioOut(m_bgm, _outTime);

                //Setup the idle bgm source
                idleBgmSource.clip = m_bgmClipList[_newMusic];
                idleBgmSource.volume = 0f;
                idleBgmSource.Play();
                fadeAudioIn(idleBgmSource, _inTime);
                // From here on, idleBgmSource returns the source that is fading out.
                m_bgm = idleBgmSource;
            }
            else
            {
                //Resetup the bgm source
                m_bgmSources[0].clip = m_bgmClipList[_newMusic];
                m_bgm = m_bgmSources[0];
            }
        }
    }

    public void LoadMusicData(Music music)   
    {
        // Loads sample data only when the clip's data is unloaded; clips that are loading or
        // loaded are left alone.
        if (m_bgmClipList[music].loadState == AudioDataLoadState.Unloaded)
        {
            m_bgmClipList[music].LoadAudioData();
        }
    }

    public void UnloadUnusedMusic()
    {
        // Unloads the data of the clips for Music values 1 through 3, skipping the one assigned to
        // m_bgm; each of those values must be a key in m_bgmClipList.
        for (int i = 1, l = 4; i < l; i++)
        {
            AudioClip clip = m_bgmClipList[(Music)i];
            if (m_bgm.clip != clip)
            {
                clip.UnloadAudioData();
            }
        }
    }

	IEnumerator internalChangeBGM(Music _newMusic, float _inTime, float _outTime)
	{
		//if not playing, both fade in and fade out timing are based on in tweening
		if (!m_bgm.isPlaying)
		{
            m_bgm.volume = 0f;
			m_bgm.Play();
		}
		
		fadeMusicOut(_outTime);

        yield return new WaitForSeconds(0.81f);

        
        m_bgm.clip = m_bgmClipList[_newMusic];
        m_bgm.Play();
        fadeMusicIn(_inTime);
	}

	private void fadeMusicIn(float _inTime)
	{
        fadeAudioIn(m_bgm, _inTime);
	}

	private void fadeMusicOut(float _outTime)
	{
        fadeAudioOut(m_bgm, _outTime);
	}

    private void fadeAudioIn(AudioSource source, float _inTime)
    {
        // Kill does not run the old tween's completion, so a pending fade-out will no longer stop
        // this source.
        if (DOTween.IsTweening(source))
        {
            DOTween.Kill(source);
        }

        // SetUpdate(true) runs the tween on unscaled time, so fades continue while Time.timeScale
        // is 0.
        DOTween.To(() => source.volume, x => source.volume = x, 1f, _inTime).SetTarget(source).SetEase(Ease.Linear).SetUpdate(true).timeScale = 1f;
    }

	private void fadeAudioOut(AudioSource source, float _outTime)
	{
        if (DOTween.IsTweening(source))
        {
            DOTween.Kill(source);
        }

        // Only a playing, audible source gets a tween, whose completion calls onAudioFadeOut to
        // stop it; otherwise any existing tween is just killed.
        if (source.isPlaying && source.volume > 0f)
        {
			DOTween.To(()=> source.volume, x=> source.volume = x, 0f, _outTime).SetTarget(source).SetEase(Ease.Linear).OnComplete(()=>onAudioFadeOut(source)).SetUpdate(true).timeScale = 1f;
        }    
	}

    IEnumerator removeAudioFromPlayingList(Audio _soundId, float _delay)
    {
        // With no delay there is no yield, so removal happens inside the StartCoroutine call
        // itself.
        if (_delay > 0)
            yield return new WaitForSeconds(_delay);

        if (m_playingSoundClipList.ContainsKey(_soundId))
        {
            m_playingSoundClipList.Remove(_soundId);
        }
        
    }

    public float BGMVolume { get { return m_bgm.volume; } }

    private AudioSource idleBgmSource
    {
        get
        {
            // Returns whichever slot is not m_bgm; it is only read on the cross-fade path, where
            // the array holds two sources.
            if (m_bgm == m_bgmSources[0])
            {
                return m_bgmSources[1];
            }
            else
            {
                return m_bgmSources[0];
            }
        }
    }

    public static Audio GetAudioVariation(Audio sfx, int count)
    {
        // Random.Range excludes its upper bound, so with sfx = 10 and count = 3 the result is 10,
        // 11 or 12. A count of 1 returns sfx.
        int randIndex = UnityEngine.Random.Range(0, count);

        return (Audio)((int)sfx + randIndex);
    }

    private void onAudioFadeOut(AudioSource _audio)
	{
		
		_audio.Stop();
	}

// =========================== Manager Initialization ==========================
// =============================================================================

    public void startLoadData(Action _event)
    {
        // There are three cases. If the data is already loaded, the callback runs now. If the
        // clips are available but not loaded, loading starts and calls the callback when done. If
        // streaming is still running, the request is flagged and initAudioManagers starts the
        // load.
        m_dataLoadedEvent = _event;

        if (m_isAudioManagerReady && m_dataLoadedEvent != null)
        {
            m_dataLoadedEvent();
            m_dataLoadedEvent = null;
        }
        else if (!m_isAudioManagerReady && m_isMappingDone)
        {
            StartCoroutine(loadDataFromClips());
        }
        else
        {
            m_isPendingLoadAudio = true;
        }        
    }

    private IEnumerator loadDataFromClips()
    {

        // Each id array must match its clip array in length and order, and a repeated id makes
        // Dictionary.Add throw. The body does not yield until the last line, so readiness and the
        // callback happen inside the StartCoroutine call.
        m_bgmClipList = new Dictionary<Music, AudioClip>();
        m_soundClipList = new Dictionary<Audio, AudioClip>();
        m_loopSoundClipList = new Dictionary<LoopAudio, AudioSource>();

        for (int a = 0; a < m_mIds.Length; ++a)
        {
            m_bgmClipList.Add(m_mIds[a], m_mClips[a]);
        }

        for (int a = 0; a < m_sIds.Length; ++a)
        {
            m_soundClipList.Add(m_sIds[a], m_sClips[a]);
        }

        for (int a = 0; a < m_lIds.Length; ++a)
        {
            // Each loop id gets its own looping, non-spatial AudioSource on m_loopSound.
            AudioSource sound = m_loopSound.AddComponent<AudioSource>();
            sound.clip = m_lClips[a];
            sound.playOnAwake = false;
            sound.spatialBlend = 0f;
            sound.loop = true;
            m_loopSoundClipList.Add(m_lIds[a], sound);
        }

        m_bgmSources[0] = m_bgm;

        if (m_crossFadeBGM)
        {
            // The second source copies the first's playback settings so the music sounds the same
            // on either source after a swap.
            m_bgmSources[1] = m_bgm.gameObject.AddComponent<AudioSource>();
            m_bgmSources[1].playOnAwake = m_bgm.playOnAwake;
            m_bgmSources[1].spatialBlend = m_bgm.spatialBlend;
            m_bgmSources[1].loop = m_bgm.loop;
            m_bgmSources[1].volume = m_bgm.volume;
            m_bgmSources[1].priority = m_bgm.priority;
            m_bgmSources[1].pitch = m_bgm.pitch;
            m_bgmSources[1].panStereo = m_bgm.panStereo;
            m_bgmSources[1].reverbZoneMix = m_bgm.reverbZoneMix;
        }

        // The arrays are released once the dictionaries hold the clips, so the set methods must be
        // called before startLoadData.
        m_mIds = null;
        m_mClips = null;
        m_sIds = null;
        m_sClips = null;
        m_lIds = null;
        m_lClips = null;

        m_isAudioManagerReady = true;

        if (m_dataLoadedEvent != null)
        {
            m_dataLoadedEvent();
            m_dataLoadedEvent = null;
        }

        yield return null;
    }

    public void setMusic(Music[] _ids, AudioClip[] _clips)
    {
        // Keeps the arrays by reference for loadDataFromClips; ids and clips must be
        // index-aligned.
        m_mIds = _ids;
        m_mClips = _clips;
    }

    public void setSound(Audio[] _ids, AudioClip[] _clips)
    {
        m_sIds = _ids;
        m_sClips = _clips;
    }

    public void setLoopSound(LoopAudio[] _ids, AudioClip[] _clips)
    {
        m_lIds = _ids;
        m_lClips = _clips;
    }


}
