/*
 * Drives a three-layer parallax background and a random star field. Awake allows all screen
 * orientations, measures the visible width and spawns the stars, some of them with looping fade
 * tweens. Scrolling moves the foreground, and UpdateBgsPosition clamps it and slides the middle
 * and back layers by the same fraction of their own spare width. Update re-runs that layout
 * whenever the measured width changes.
 */
using UnityEngine;
using DG.Tweening;

public class BackgroundManager : MonoBehaviour 
{
    public tk2dSprite m_starPrefab;
    public tk2dSprite m_foreground;
    public tk2dSprite m_midground;
    public tk2dSprite m_background;

    public Transform m_starRoot;

    public int m_blinkStarCount = 50;

    public float m_bgWidth = 2304;
    public float m_midWidth = 3840;
    public float m_foreWidth = 6144;

    private float m_lastForeX;
    private float m_scaledWidth;
    private float m_posPercent;        // 从左到右为 0-1
    private int m_blinkCount;

    void Awake()
    {
        Screen.orientation = ScreenOrientation.AutoRotation;
        Screen.autorotateToLandscapeLeft = true;
        Screen.autorotateToLandscapeRight = true;
        Screen.autorotateToPortrait = true;
        Screen.autorotateToPortraitUpsideDown = true;

        // The visible width is taken as twice the distance of the foreground's parent from the
        // origin.
        m_scaledWidth = Mathf.Abs(m_foreground.transform.parent.localPosition.x) * 2;

        // Spawn bigger
        for (int i = 0; i < 80; ++i)
        {
            // Random.Range with ints excludes the upper bound, so big stars get a scale of 0.5 to
            // 1.0 and small stars 0.1 to 0.4.
            float scale = Random.Range(5, 11) * 0.1f;
            SpawnStars(scale);
        }

        // Spawn small
        for (int i = 0; i < 500; ++i)
        {
            float scale = Random.Range(1, 5) * 0.1f;
            SpawnStars(scale);
        }
    }

    void OnDestroy()
    {
        // This kills every DOTween tween, not only the star fades.
        DOTween.KillAll();

        Screen.autorotateToLandscapeLeft = false;
        Screen.autorotateToLandscapeRight = false;
        Screen.autorotateToPortrait = true;
        Screen.autorotateToPortraitUpsideDown = true;
        Screen.orientation = ScreenOrientation.AutoRotation;
    }

    private void SpawnStars(float scale)
    {
        GameObject star = Instantiate(m_starPrefab.gameObject, Vector3.zero, Quaternion.identity) as GameObject;
        star.transform.parent = m_starRoot;

        tk2dSprite sprite = star.GetComponent<tk2dSprite>();

        // Picks only 3 or 4.
        int spriteType = Random.Range(3, 5);
        sprite.SetSprite("z01_bg_star_0" + spriteType);
        sprite.scale = new Vector3(scale, scale, 1);

        Vector2 pos = new Vector2(Random.Range(0, m_bgWidth), Random.Range(450f, 1136f));          
        star.transform.localPosition = pos;

        // Blinking
        if (m_blinkCount < m_blinkStarCount)
        {
            // Each star rolls until m_blinkStarCount stars are blinking; big stars spawn first and
            // so get the first rolls.
            int blinkVal = Random.Range(0, 100);
            if (blinkVal < 65)
            {
                Color end = sprite.color;
                end.a = 0;
                // Alpha fades to 0 and back forever, with a period of 2 to 5 whole seconds.
                DOTween.To(
                    delegate()
                    {
                        return sprite.color;
                    },
                    delegate(Color x)
                    {
                        sprite.color = x;
                    }, end, Random.Range(2, 6)).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.Linear);
                m_blinkCount++;
            }
        }
    }

    void Update()
    {
        // If the screen is rotate, update the background position
        if (m_scaledWidth != Mathf.Abs(m_foreground.transform.parent.parent.localPosition.x) * 2)
        {
            m_scaledWidth = Mathf.Abs(m_foreground.transform.parent.parent.localPosition.x) * 2;
            UpdateBgsPosition(m_foreground.transform.localPosition);
        }     
    }

    public void OnMapScroll(tk2dUIScrollableArea scroll)
    {
        if (m_lastForeX != m_foreground.transform.localPosition.x)
        {
            UpdateBgsPosition(m_foreground.transform.localPosition);
            // This stores the clamped x, so repeated callbacks at the same spot skip the layout
            // work.
            m_lastForeX = m_foreground.transform.localPosition.x;
        }
    }

    public void OnTouchUp()
    {
        // -1 makes the next scroll callback recompute unless the foreground sits exactly at x -1.
        m_lastForeX = -1;
    }

    private void UpdateBgsPosition(Vector3 newPos)
    {
        float diff = m_foreWidth - m_scaledWidth;

        if (newPos.x > 0)
        {
            newPos.x = 0;
        }
        else if (newPos.x < -diff)
        {
            newPos.x = -diff;
        }
            
        m_foreground.transform.localPosition = newPos;

        // 计算百分比 
        m_posPercent = newPos.x / diff;

        // Mid
        Vector2 midPos = m_midground.transform.localPosition;
        // The ratio runs from 0 at x 0 to -1 at x -diff. For example, scaled width 1024 gives diff
        // 5120; x -2560 gives -0.5, so mid x is -1408 and background x is -640.
        midPos.x = (m_midWidth - m_scaledWidth) * m_posPercent;
        m_midground.transform.localPosition = midPos;

        // Background
        Vector2 bgPos = m_background.transform.localPosition;
        bgPos.x = (m_bgWidth - m_scaledWidth) * m_posPercent;
        m_background.transform.localPosition = bgPos;
    }
}
