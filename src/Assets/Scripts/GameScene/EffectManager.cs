/*
 * Plays the game scene's visual feedback: particle effects, flying and fading sprites, floating
 * labels, bullets, camera shakes and punches. At Awake it builds stacks of inactive,
 * pre-instantiated sprites, labels, daggers, lightning and other effect objects under the effect
 * root. Each Get method pops one, reparents it under the tile root and activates it. DOTween
 * tweens or timed coroutines then return it through an Add…ToPool method, which resets its state
 * for the next user. A shared counter of running actions is raised by chained bullets and blades
 * and lowered when their tweens finish, so callers can tell when those animations are over.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class EffectManager : MonoBehaviour
{
    /// <summary>
    /// Signature of the event raised once per sprite when a flying collectible reaches its UI
    /// target, carrying the collectible type.
    /// </summary>
    public delegate void OnSpriteDidFlyOutDelegate( COLLECTIBLE_TYPE type );

    /// <summary>
    /// Raised from OnSpriteDidFlyToDestination, so a single FlyCollectibleToUI call with 18 coins
    /// raises it 18 times. It is cleared in OnDestroy.
    /// </summary>
    public event OnSpriteDidFlyOutDelegate OnSpriteDidFlyOutCallback;

    // static reference to this object
    private static EffectManager  m_instance;

    /// <summary>
    /// Number of coin sprites flown for a small gold pickup when the caller leaves count at its
    /// default of 1.
    /// </summary>
    private const int SMALL_COIN_EFFECT_COUNT = 6;
    /// <summary>
    /// Coin sprites flown for a medium gold pickup when count is 1.
    /// </summary>
    private const int MEDIUM_COIN_EFFECT_COUNT = 12;
    /// <summary>
    /// Coin sprites flown for a big gold pickup when count is 1.
    /// </summary>
    private const int BIG_COIN_EFFECT_COUNT = 18;

    /**
     * effect prefab
     */
    public GameObject m_effectGamePrefab;
    /// <summary>
    /// Template for the general effect sprite pool. Each Get…Sprite helper that takes a sprite name
    /// draws its object from the pool built from this prefab.
    /// </summary>
    public GameObject m_effectPrefab;
    /// <summary>
    /// Template for nine-sliced effects such as the tower laser and the mimic flash, whose
    /// dimensions are resized per use.
    /// </summary>
    public GameObject m_slicedEffectPrefab;
    /// <summary>
    /// Template for the floating number labels shown by ShowNumberLabel and ShowDamageLabel.
    /// </summary>
    public GameObject m_numberLabelPrefab;
    /// <summary>
    /// Template for the floating word labels such as resist, miss, fail and critical.
    /// </summary>
    public GameObject m_textLabelPrefab;
    public GameObject m_daggerPrefab;
    /// <summary>
    /// Instantiated once only. GetAlienPowerSprite hands out this single instance rather than a
    /// pooled copy.
    /// </summary>
    public GameObject m_effectAlienPowerPrefab;
    /// <summary>
    /// Template for LightningController objects. It is also used to grow the lightning pool when
    /// that pool is empty.
    /// </summary>
    public GameObject m_lightningPrefab;

    /**
     * effect parent
     */
    public Transform m_effectRoot;
    /// <summary>
    /// Parent for objects while they are in use. Objects waiting in a pool sit under m_effectRoot
    /// instead.
    /// </summary>
    public Transform m_tileRoot;
    /// <summary>
    /// Prefabs for particle effects start here. GetFXPrefab maps each FX value to one of them, and
    /// CFX_SpawnSystem supplies the instances.
    /// </summary>
    public GameObject m_robotQuantumPrefab;
    public GameObject m_robotWeaponBlockerPrefab;
    public GameObject m_collectCoinPrefab;
    public GameObject m_collectCrystalPrefab;
    public GameObject m_collectPodPrefab;
    public GameObject m_collectPotionPrefab;
    public GameObject m_collectPotionPoisonPrefab;
    public GameObject m_collectSparkBluePrefab;
    public GameObject m_collectSparkGreenPrefab;
    public GameObject m_collectSparkPurplePrefab;
    public GameObject m_collectSparkYellowPrefab;
    public GameObject m_collectSparkRedPrefab;
    public GameObject m_collectSparkSupremePrefab;
    public GameObject m_collectArrowPrefab;
    public GameObject m_collectTilePrefab;
    public GameObject m_activatePortalPrefab;
    public GameObject m_breakForceFieldPrefab;
    public GameObject m_breakIcePrefab;
    public GameObject m_breakStonePrefab;
    public GameObject m_tileDestroyPrefab;
    public GameObject m_hitShieldPrefab;
    public GameObject m_alienHealPrefab;
    public GameObject m_robotHealPrefab;
    public GameObject m_fireMeteorPrefab;
    public GameObject m_thunderPrefab;
    public GameObject m_electricPrefab;
    public GameObject m_iceFrostPrefab;
    public GameObject m_robotDestroyPrefab;
    public GameObject m_bossDestroyedPrefab;
    public GameObject m_robotPowerShootIcePrefab;
    public GameObject m_robotPowerShootFirePrefab;
    public GameObject m_robotPowerShootSandPrefab;
    public GameObject m_robotPowerShootPoisonPrefab;
    public GameObject m_robotShootForcePrefab;
    public GameObject m_robotShootWallThornPrefab;
    public GameObject m_fireBurnPrefab;
    public GameObject m_collectLavaPrefab;
    public GameObject m_poisonRobotPrefab;
    public GameObject m_poisonAlienPrefab;
    public GameObject m_shufflePrefab;
    public GameObject m_magnetPrefab;
    public GameObject m_frozenWalkerPrefab;
    public GameObject m_reviveAlienPrefab;
    public GameObject m_dashTrailPrefab;
    public GameObject m_selfExplosionPrefab;
    public GameObject m_jumpSmokePrefab;
    public GameObject m_jumpBossSmokePrefab;
    public GameObject m_revealStonePrefab;
    public GameObject m_meleeHitPrefab;
    public GameObject m_alienHitByWeaponPrefab;
    public GameObject m_robotHitByWeaponPrefab;
    public GameObject m_spitFirePrefab;
    public GameObject m_alchemistPrefab;
    public GameObject m_reduceDamagePrefab;
    public GameObject m_increaseDamagePrefab;
    public GameObject m_destroyAllStonesPrefab;
    public GameObject m_quantumTargetPrefab;
    public GameObject m_activateArrowPrefab;
    public GameObject m_dejavuSmokePrefab;
    public GameObject m_alienDiedPrefab;
    public GameObject m_thunderStonePrefab;
    public GameObject m_stunSparkPrefab;
    public GameObject m_stunLightningPrefab;
    public GameObject m_laserChargePrefab;
    public GameObject m_rocketSmokePrefab;
    public GameObject m_weaponBlockerPrefab;
    public GameObject m_hoverEffectPrefab;

    /**
     * effect pool
     */
    private Stack<tk2dSprite> m_effectPool;
    /// <summary>
    /// Holds sprites created from m_effectGamePrefab. These must come back through
    /// AddEffectObjectToPool with isGameEffect true, or they end up in the wrong stack.
    /// </summary>
    private Stack<tk2dSprite> m_effectGamePool;
    private Stack<tk2dSlicedSprite> m_slicedEffectPool;
    private Stack<LightningController> m_lightningPool;
    private Stack<tk2dTextMesh> m_numberLabelPool;
    private Stack<tk2dTextMesh> m_textLabelPool;
    private Stack<Dagger> m_daggerPool;
    /// <summary>
    /// The single alien power sprite, shared by every caller of GetAlienPowerSprite.
    /// </summary>
    private tk2dSprite m_effectAlienPower;
    private Stack<RobotQuantumEffect> m_robotQuantumPool;
    private Stack<tk2dBaseSprite> m_robotWeaponBlockerPool;
    /// <summary>
    /// Count of animations still in flight. ShootWeaponBullet and AnimateBlade raise it, and
    /// OnTweenFinished lowers it, clamping at zero.
    /// </summary>
    private int m_runningActions;

    /// <summary>
    /// Cached in Awake from Camera.main. Every shake and punch moves this transform.
    /// </summary>
    private Transform m_cameraTransform;
    /// <summary>
    /// The most recent shake or punch tween. It is kept so that a new shake can complete the old
    /// one instead of stacking two position tweens on the camera.
    /// </summary>
    private Tweener m_shakeTweener;
    /// <summary>
    /// Sorting order of a freshly created effect sprite, read in Awake. Returned sprites and the
    /// laser and mimic effects are reset to it.
    /// </summary>
    private int m_defaultSortingOrder;

    public int m_shakeVibrato = 10;
    /// <summary>
    /// Exposes m_runningActions, so callers can wait until it drops to zero before continuing.
    /// </summary>
    public int RunningActions
    {
        get
        {
            return m_runningActions;
        }
    }

    /// <summary>
    /// Registers the singleton and fills every pool before any other script can request an effect.
    /// Camera.main and all prefabs must be assigned when this runs. The pools other than lightning
    /// never grow later, so these counts are their capacities.
    /// </summary>
    void Awake()
    {
        m_instance = this;
        m_runningActions = 0;
        m_shakeTweener = null;

        m_cameraTransform = Camera.main.transform;
        // The number passed to each Stack constructor is only an initial capacity. The loops below
        // decide how many objects are actually created.
        m_effectPool = new Stack<tk2dSprite>(300);
        m_effectGamePool = new Stack<tk2dSprite>(10);
        m_slicedEffectPool = new Stack<tk2dSlicedSprite>(50);
        m_numberLabelPool = new Stack<tk2dTextMesh>(50);
        m_textLabelPool = new Stack<tk2dTextMesh>(20);
        m_daggerPool = new Stack<Dagger>(28);
        m_robotQuantumPool = new Stack<RobotQuantumEffect>(10);
        m_lightningPool = new Stack<LightningController>(10);
        m_robotWeaponBlockerPool = new Stack<tk2dBaseSprite>(14);

        // Each pooled object is created inactive under m_effectRoot, so it stays hidden until a
        // Get method reparents and activates it.
        for (int i = 0; i < 300; i ++)
        {
            GameObject eftGO = (GameObject) GameObject.Instantiate (m_effectPrefab, Vector3.zero, Quaternion.identity);
            eftGO.transform.parent = m_effectRoot;
            eftGO.SetActive(false);
            m_effectPool.Push(eftGO.GetComponent<tk2dSprite>());
        }

        // The game effect stack is created with room for 10 but filled with 300 here. Stack grows
        // as needed, so all 300 are stored.
        for (int i = 0; i < 300; i ++)
        {
            GameObject eftGO = (GameObject)GameObject.Instantiate(m_effectGamePrefab, Vector3.zero, Quaternion.identity);
            eftGO.transform.parent = m_effectRoot;
            eftGO.SetActive(false);
            m_effectGamePool.Push(eftGO.GetComponent<tk2dSprite>());
        }

        for (int i = 0; i < 50; i ++)
        {
            GameObject eftGO = (GameObject) GameObject.Instantiate (m_slicedEffectPrefab, Vector3.zero, Quaternion.identity);
            eftGO.transform.parent = m_effectRoot;
            eftGO.SetActive(false);
            m_slicedEffectPool.Push(eftGO.GetComponent<tk2dSlicedSprite>());
        }

        for (int i = 0; i < 50; i ++)
        {
            GameObject eftGO = (GameObject) GameObject.Instantiate (m_numberLabelPrefab, Vector3.zero, Quaternion.identity);
            eftGO.transform.parent = m_effectRoot;
            eftGO.SetActive(false);
            m_numberLabelPool.Push(eftGO.GetComponent<tk2dTextMesh>());
        }

        for (int i = 0; i < 20; i ++)
        {
            GameObject eftGO = (GameObject) GameObject.Instantiate (m_textLabelPrefab, Vector3.zero, Quaternion.identity);
            eftGO.transform.parent = m_effectRoot;
            eftGO.SetActive(false);
            m_textLabelPool.Push(eftGO.GetComponent<tk2dTextMesh>());
        }

        for (int i = 0; i < 28; i ++)
        {
            GameObject eftGO = (GameObject) GameObject.Instantiate (m_daggerPrefab, Vector3.zero, Quaternion.identity);
            eftGO.transform.parent = m_effectRoot;
            eftGO.SetActive(false);
            m_daggerPool.Push(eftGO.GetComponent<Dagger>());
        }

        for (int i = 0; i < 10; i ++)
        {
            GameObject eftGO = (GameObject) GameObject.Instantiate (m_robotQuantumPrefab, Vector3.zero, Quaternion.identity);
            eftGO.transform.parent = m_effectRoot;
            eftGO.SetActive(false);
            m_robotQuantumPool.Push(eftGO.GetComponent<RobotQuantumEffect>());
        }

        for (int i = 0; i < 14; i ++)
        {
            GameObject eftGO = (GameObject) GameObject.Instantiate(m_robotWeaponBlockerPrefab, Vector3.zero, Quaternion.identity);
            eftGO.transform.parent = m_effectRoot;
            eftGO.SetActive(false);
            m_robotWeaponBlockerPool.Push(eftGO.GetComponent<tk2dBaseSprite>());
        }

        for (int i = 0; i < 10; i ++)
        {
            GameObject eftGO = (GameObject) GameObject.Instantiate (m_lightningPrefab, Vector3.zero, Quaternion.identity);
            eftGO.transform.parent = m_effectRoot;
            eftGO.SetActive(false);
            m_lightningPool.Push(eftGO.GetComponent<LightningController>());
        }

        // alien power
        GameObject alienPowerGO = (GameObject) GameObject.Instantiate (m_effectAlienPowerPrefab, Vector3.zero, Quaternion.identity);
        alienPowerGO.transform.parent = m_effectRoot;
        alienPowerGO.SetActive(false);
        m_effectAlienPower = alienPowerGO.GetComponent<tk2dSprite>();

        // Every effect sprite shares one prefab, so the top one's sorting order serves as the
        // default for all of them. This must run after the pool is filled, because Peek throws on
        // an empty stack.
        m_defaultSortingOrder = m_effectPool.Peek().SortingOrder;
    }

    /// <summary>
    /// Clears the static reference and drops all event subscribers, so stale listeners are not kept
    /// alive after the scene unloads.
    /// </summary>
    void OnDestroy()
    {
        m_instance = null;
        OnSpriteDidFlyOutCallback = null;
    }

    /// <summary>
    /// Set in Awake and cleared in OnDestroy. It is null before the first Awake and after
    /// destruction.
    /// </summary>
    public static EffectManager Instance 
    {
        get
        {
            return m_instance;
        }
    }

    /// <summary>
    /// Default shake: offset 90 on x and y, vibrato 105, and the default 0.22 s duration.
    /// </summary>
    public void ShakeCamera()
    {
        ShakeCamera( 90, 105 );
    }

    /// <summary>
    /// Waits delay seconds, then shakes. Callers must run it through StartCoroutine, otherwise
    /// nothing happens.
    /// </summary>
    public IEnumerator ShakeCameraCoroutine( float offset, int vibrato, float duration, float delay )
    {
        yield return new WaitForSeconds( delay );
        ShakeCamera( offset, vibrato, duration );
    }

    /// <summary>
    /// Shakes the camera on x and y only (z offset 0), with randomness 90, no snapping, and fading
    /// out. When the shake completes, OnCameraShaken puts x and y back to 0.
    /// </summary>
    public void ShakeCamera( float offset, int vibrato, float duration = 0.22f )
    {
        // Completing a running shake first ends its position tween before the new one starts. This
        // keeps two tweens from fighting over the camera position.
        if( m_shakeTweener != null && m_shakeTweener.IsPlaying() )
        {
            m_shakeTweener.Complete();
        }

        m_shakeTweener = m_cameraTransform.DOShakePosition( duration, new Vector3( offset, offset, 0f ), vibrato, 90, false, true ).OnComplete(
            ()=>
            {
                OnCameraShaken();
            });
    }

    /// <summary>
    /// Punches the camera against the move direction, more strongly for higher multiplier and kill
    /// values. Example: multiplier 3 and kill 2 give duration min(0.2+0.4, 1) = 0.6 s, a move of
    /// 15+min(30,60)+20 = 65 units, and vibrato 19. With moveX 1 the punch is -65 on x.
    /// </summary>
    public void PunchCamera( int moveX, int moveY, int multiplier = 0, int kill = 0 )
    {
        // Duration grows by 0.2 s per kill and is capped at 1 s.
        float punchDuration = Mathf.Min( 0.2f + 0.2f * kill, 1.0f );
        // The multiplier adds 10 units each, capped at 60, while kills add 10 units each with no
        // cap.
        float punchMove = ( 15f + Mathf.Min( multiplier * 10f, 60f ) + 10f * kill );
        int vibrato = 17 + kill;
        // The punch vector starts from the current local position. Because OnCameraShaken resets x
        // and y to 0 after each shake, at rest this vector equals just the computed offset.
        Vector3 position = m_cameraTransform.localPosition;
        position.x += -moveX * punchMove;
        position.y += -moveY * punchMove;
        // Zeroing z keeps the punch in the screen plane.
        position.z = 0;
        if( m_shakeTweener != null && m_shakeTweener.IsPlaying() )
        {
            m_shakeTweener.Complete();
        }
        m_shakeTweener = m_cameraTransform.DOPunchPosition( position, punchDuration, vibrato, 1, false ).OnComplete(
            ()=>
            {
                OnCameraShaken();
            });
    }

    /// <summary>
    /// Shows a particle effect in place. Passing the same point as start and target makes
    /// ShowFXCoroutine skip the movement tween.
    /// </summary>
    public void ShowFX( FX fx, Vector2 targetPos, float delay = 0f, bool isTileRoot = true )
    {
        ShowFX( fx, targetPos, targetPos, 0.0f, delay, isTileRoot );
    }

    /// <summary>
    /// Starts the effect asynchronously, so it appears after delay seconds even though this method
    /// returns at once.
    /// </summary>
    public void ShowFX( FX fx, Vector2 fromPos, Vector2 targetPos, float moveDuration = 0.0f, float delay = 0f, bool isTileRoot = true ) 
    {
        StartCoroutine( ShowFXCoroutine( fx, fromPos, targetPos, moveDuration, delay, isTileRoot ) );
    }

    /// <summary>
    /// Gets a particle instance for the FX from CFX_SpawnSystem and parents it either to the tile
    /// root or to the scene root. Returns null when the FX has no prefab mapped in GetFXPrefab.
    /// </summary>
    public ParticleSystem GetFXObject( FX fx, bool isTileRoot = true )
    {
        GameObject prefab = GetFXPrefab( fx );
        if( prefab != null )
        {
            GameObject go = CFX_SpawnSystem.GetNextObject( prefab );
            if( isTileRoot )
            {
                go.transform.parent = m_tileRoot;
            }
            else
            {
                // A null parent puts the object at the scene root. Its local position is then a
                // world position rather than a tile-space position.
                go.transform.parent = null;
            }
            ParticleSystem particle = go.GetComponent< ParticleSystem >();
            return particle;
        }
        return null;
    }

    /// <summary>
    /// Joins the prefix and damage with a space: prefix "-" and damage 12 give "- 12". The label is
    /// shown for 0.75 s.
    /// </summary>
    public void ShowDamageLabel( Vector3 pos, string prefix, int damage, Color color )
    {
        string desp = prefix + " " + damage.ToString();
        ShowNumberLabel( pos, desp, color, 0.75f );
    }

    public void ShowResistLabel( Vector3 pos, float delay = 0.0f )
    {
        // The four status labels share this pattern: a localized string, upper-cased, shown for 1
        // s. Resist, miss and critical are yellow, and fail is red.
        ShowTextLabel( pos, Language.Get( "ui_resist" ).ToUpper(), Color.yellow, 1f, delay );
    }

    public void ShowFailLabel( Vector3 pos, float delay = 0.0f )
    {
        ShowTextLabel( pos, Language.Get( "ui_fail" ).ToUpper(), Color.red, 1f, delay );
    }

    public void ShowMissLabel( Vector3 pos, float delay = 0.0f )
    {
        ShowTextLabel( pos, Language.Get( "ui_miss" ).ToUpper(), Color.yellow, 1f, delay );
    }
    
    public void ShowCriticalLabel( Vector3 pos, float delay = 0.0f )
    {
        ShowTextLabel( pos, Language.Get( "ui_critical" ).ToUpper(), Color.yellow, 1f, delay );
    }

    /// <summary>
    /// The label jumps in a 50-unit arc to 40 units above pos over the duration. Its alpha fades
    /// out over the second half. Example: duration 0.75 and delay 0 start the fade at 0.375 s and
    /// end it at 0.75 s, when the label goes back to the pool.
    /// </summary>
    public void ShowNumberLabel( Vector3 pos, string text, Color color, float duration, float delay = 0.0f )
    {
        tk2dTextMesh label = GetNumberLabel();
        label.color = color;
        label.text = text;
        label.transform.localPosition = pos;
        Vector3 jumpPosition = pos;
        jumpPosition.y += 40f;

        Color newColor = label.color;
        newColor.a = 0f;
        
        // The fade waits for the delay plus half the duration. Its own length is half the
        // duration, so it ends exactly when the jump ends.
        DOTween.To ( ()=>label.color, x => label.color = x, newColor, duration*0.5f ).SetDelay( duration*0.5f + delay );
        label.transform.DOLocalJump ( jumpPosition, 50f, 1, duration ).SetDelay(delay);
        // Returns the label once the delay and full duration have passed. This lines up with the
        // end of both tweens.
        StartCoroutine( RefillNumberLabel( label, duration + delay ) );
    }

    /// <summary>
    /// Same timing as ShowNumberLabel, but it draws from and returns to the text label pool.
    /// </summary>
    public void ShowTextLabel( Vector3 pos, string text, Color color, float duration, float delay = 0.0f )
    {
        tk2dTextMesh label = GetTextLabel();
        label.color = color;
        label.text = text;
        label.transform.localPosition = pos;
        Vector3 jumpPosition = pos;
        jumpPosition.y += 40f;

        Color newColor = label.color;
        newColor.a = 0f;
        
        DOTween.To ( ()=>label.color, x => label.color = x, newColor, duration*0.5f ).SetDelay( duration*0.5f + delay );
        label.transform.DOLocalJump ( jumpPosition, 50f, 1, duration ).SetDelay(delay);
        StartCoroutine( RefillTextLabel( label, duration + delay ) );
    }

    /// <summary>
    /// Fires a robot bullet sprite in a straight line at constant speed. A big bullet spins and a
    /// small one points along its path. The sprite goes back to the main pool after the duration.
    /// </summary>
    public void ShootMonsterBullet( Vector3 from, Vector3 targetPos, float duration, bool isBigBullet = false )
    {
        tk2dSprite bullet = GetMonsterBullet( isBigBullet );
        // Atan2 gives the direction to the target in radians, converted here to degrees. For
        // example, a target straight above gives 90.
        float angle = Mathf.Atan2(targetPos.y - from.y, targetPos.x - from.x) * 180 / Mathf.PI;
        bullet.transform.localPosition = from;

        if( isBigBullet )
        {
            // A big bullet gets a continuous rotation instead of a fixed heading. The heading is
            // only set for a small bullet.
            DOTweenUtils.CreateRotation( bullet, -20f, 0.01f );
            AudioManager.Instance.PlaySoundEffect( Audio.ROBOT_SHURIKEN );
        }
        else
        {
            bullet.transform.localEulerAngles = new Vector3( 0, 0, angle );
            // Picks one of 3 variations of the robot attack sound.
            AudioManager.Instance.PlaySoundEffect( AudioManager.GetAudioVariation( Audio.ROBOT_ATTACK_1, 3 ) );
        }
        bullet.transform.DOLocalMove( targetPos, duration ).SetEase( Ease.Linear ).OnComplete(
            ()=>
            {
                // Kills any other tweens still on the bullet, such as the big bullet's spin,
                // before RefillEffect resets it.
                bullet.transform.DOKill( false );
            });
        StartCoroutine( RefillEffect( bullet, duration ) );
    }

    /// <summary>
    /// Maps the shoot type to its particle FX, moves that FX from the shooter to the target over
    /// duration, and plays the power-shot sound.
    /// </summary>
    public void ShootMonsterPower( Vector3 from, Vector3 targetPos, float duration, MONSTER_POWER_SHOOT_TYPE eftType )
    {
        FX fx = FX.NONE;
        switch( eftType )
        {
        case MONSTER_POWER_SHOOT_TYPE.FIRE:
            fx = FX.ROBOT_SHOOT_FIRE;
            break;
        case MONSTER_POWER_SHOOT_TYPE.ICE:
            fx = FX.ROBOT_SHOOT_ICE;
            break;
        case MONSTER_POWER_SHOOT_TYPE.SAND:
            fx = FX.ROBOT_SHOOT_SAND;
            break;
        case MONSTER_POWER_SHOOT_TYPE.POISON:
            fx = FX.ROBOT_SHOOT_POISON;
            break;
        case MONSTER_POWER_SHOOT_TYPE.FORCE_FIELD:
            fx = FX.ROBOT_SHOOT_FORCE_FIELD;
            break;
        case MONSTER_POWER_SHOOT_TYPE.WALL_THORN:
            fx = FX.ROBOT_SHOOT_WALL_THORN;
            break;
        }

        ShowFX( fx, from, targetPos, duration, 0f, true );

        AudioManager.Instance.PlaySoundEffect( Audio.ROBOT_SHOOT_POWER );
    }
    /// <summary>
    /// Single-target form. It wraps the target in a one-element list for the chained version.
    /// </summary>
    public void ShootWeaponBullet( WEAPON_TYPE type, Vector3 firstPos, Vector3 target, float duration )
    {
        List <Vector3> targetList = new List<Vector3>{target};
        ShootWeaponBullet( type, firstPos, targetList, duration );
    }

    /// <summary>
    /// Fires a chain of bullets, one per target. Each segment starts where the previous one ended
    /// and waits for the segments before it. Example: three targets and duration 0.2 give delays 0,
    /// 0.2 and 0.4 s, so the chain ends at 0.6 s.
    /// </summary>
    public void ShootWeaponBullet( WEAPON_TYPE type, Vector3 firstPos, List <Vector3> targetList, float duration )
    {
        Vector3 from = firstPos;
        float offset = 0f;
        for ( int i = 0; i < targetList.Count; i ++ )
        {
            // One running action per segment. OnTweenFinished releases each one when that
            // segment's bullet arrives.
            m_runningActions ++;
            StartCoroutine( ShootLightningCoroutine( type, from, targetList[i], duration, offset ) );
            from = targetList[i];
            offset += duration;
        }
    }

    /// <summary>
    /// Charges a particle at fromPos for chargeDuration, then stretches a sliced laser sprite steps
    /// tiles long in direction dir. It fades the laser out and returns both objects through
    /// OnLaserEffectDone. Callers must run it through StartCoroutine.
    /// </summary>
    public IEnumerator ShootTowerLaserCoroutine( Vector3 fromPos, int steps, DIRECTION dir, float chargeDuration, float shootDuration )
    {
        ParticleSystem particle = GetFXObject( FX.LASER_CHARGE, true );
        particle.transform.localPosition = fromPos;
        particle.Play();
        AudioManager.Instance.PlaySoundEffect( Audio.POWER_SHUFFLE );
        
        yield return new WaitForSeconds( chargeDuration );

        // Stops the charge particle, including its children, so it stops emitting once the laser
        // fires.
        particle.Stop( true );

        tk2dSlicedSprite eft = GetTowerLaser();
        eft.SortingOrder = m_defaultSortingOrder;
        Vector3 angles = eft.transform.localEulerAngles;
        // The 90 degrees added to the direction angle line the laser sprite up with dir.
        angles.z = GameUtils.GetEulerAngleByDirection( dir ) + 90;
        eft.transform.localEulerAngles = angles;
        Vector2 newDimensions = eft.dimensions;
        // Example: 3 steps give 3 × TILE_SIZE + 10 units of length.
        newDimensions.x = steps * GameUtils.TILE_SIZE + 10;//give sprite some more pixel to avoid missing gap
        eft.dimensions = newDimensions;
        eft.transform.localPosition = fromPos;

        AudioManager.Instance.PlaySoundEffect( Audio.ROBOT_ATTACK_1 );

        DOTweenUtils.FadeOut( eft, 0.4f, false, shootDuration, Ease.Linear ).OnComplete(
            ()=>
            {
                OnLaserEffectDone( eft, particle );
            } );
    }
    /// <summary>
    /// Same straight-line shot as the small monster bullet: aimed with Atan2, moved linearly, and
    /// returned to the main pool after duration.
    /// </summary>
    public void ShootPowerBolt( Vector3 from, Vector3 targetPos, float duration )
    {
        tk2dSprite bullet = GetPowerBolt();
        float angle = Mathf.Atan2(targetPos.y - from.y, targetPos.x - from.x) * 180 / Mathf.PI;
        bullet.transform.localEulerAngles = new Vector3( 0, 0, angle );
        bullet.transform.localPosition = from;

        bullet.transform.DOLocalMove( targetPos, duration ).SetEase( Ease.Linear ).OnComplete(
            ()=>
            {
                bullet.transform.DOKill( false );
            });
        StartCoroutine( RefillEffect( bullet, duration ) );
    }

    /// <summary>
    /// Shows two blade sprites from one point, mirrored on x. They share the rotation for the
    /// facing direction and each animates to its own length through AnimateBlade, where a size of 3
    /// gives scale 1.
    /// </summary>
    public void ShootDoubleBlades( Vector3 fromPos, DIRECTION facing, int leftSize, int rightSize, float duration )
    {
        tk2dSprite left = GetBlade();
        tk2dSprite right = GetBlade();

        switch( facing )
        {
        case DIRECTION.UP:
            left.transform.localEulerAngles = Vector3.zero;
            break;
        case DIRECTION.DOWN:
            left.transform.localEulerAngles = new Vector3( 0f, 0f, 180f );
            break;
        case DIRECTION.LEFT:
            left.transform.localEulerAngles = new Vector3( 0f, 0f, 90f );
            break;
        case DIRECTION.RIGHT:
            left.transform.localEulerAngles = new Vector3( 0f, 0f, -90f );
            break;
        // TOTAL is not a real direction. The left blade then keeps the identity rotation it got in
        // InitEffectSprite.
        case DIRECTION.TOTAL:
            Debug.LogWarning( "ERROR! Why blade direction is ZERO?!" );
            break;
        }

        right.transform.localEulerAngles = left.transform.localEulerAngles;
        // Flipping x mirrors the right blade so that it extends the opposite way from the left
        // one.
        right.transform.localScale = new Vector3( -1, 1, 1 );

        left.transform.localPosition = fromPos;
        right.transform.localPosition = fromPos;

        float leftScale = rightSize/3f;
        float rightScale = leftSize/3f;
        AnimateBlade( left, leftScale, duration );
        AnimateBlade( right, rightScale, duration );
    }

    public void ShootSpears( Vector3 fromPos, Vector2 startGrid, float duration )
    {
        Vector2[] list = new Vector2[8];
        list[0] = startGrid;
        list[0].x ++;
        list[1] = list[0];
        list[1].y --;
        list[2] = startGrid;
        list[2].y --;
        list[3] = list[2];
        list[3].x --;
        list[4] = startGrid;
        list[4].x --;
        list[5] = list[4];
        list[5].y ++;
        list[6] = startGrid;
        list[6].y ++;
        list[7] = list[0];
        list[7].y ++;
        
        float offset = 0f;
        // Eight spears from the same point, rotated 0, -45, -90 and so on down to -315 degrees,
        // one per compass direction. Each grows to scale 1 through AnimateBlade.
        for ( int i = 0; i < 8; i ++ )
        {
            tk2dSprite eft = GetSpear();
            eft.transform.localPosition = fromPos;
            eft.transform.localEulerAngles = new Vector3( 0f, 0f, offset );
            offset -= 45f;
            AnimateBlade( eft, 1f, duration );
        }
    }

    /// <summary>
    /// Plays the thunder stone particle on each listed grid cell at once. An empty list shows
    /// nothing.
    /// </summary>
    public void ShowObstacleExplosion( List<Vector2> gridList )
    {
        for ( int i = 0; i < gridList.Count; i ++ )
        {
            Vector3 tilePos = GameUtils.GetTilePosition( gridList[i] );
            Instance.ShowFX( FX.THUNDER_STONE, tilePos, 0f, true );
        }
    }

    /// <summary>
    /// Drops a stun spark from height fromPosY straight down onto targetPos. It accelerates because
    /// of InQuad easing and is deactivated when it lands. The stun lightning FX is delayed by the
    /// same duration so that it appears on landing.
    /// </summary>
    public void DropStunnerObject( float fromPosY, Vector3 targetPos, float duration )
    {
        ParticleSystem stunSpark = GetFXObject( FX.STUN_SPARK, true );
        Vector3 startPos = targetPos;
        startPos.y = fromPosY;
        stunSpark.transform.localPosition = startPos;
        stunSpark.transform.DOLocalMove( targetPos, duration ).SetEase( Ease.InQuad ).OnComplete(
            ()=>
            {
                OnParticleEffectDone( stunSpark );
            });

        ShowFX( FX.STUN_LIGHTNING, targetPos, duration, true );
    }

    /// <summary>
    /// Draws a heal ray from fromPos to targetPos with dots running along it. After duration
    /// seconds, ray and dots fade out over 0.2 s and go back to the main pool. When the two
    /// positions are equal, nothing is drawn.
    /// </summary>
    public void ShootHealingWave( Vector3 fromPos, Vector3 targetPos, float duration )
    {
        if( !fromPos.Equals( targetPos ) )
        {
            tk2dSprite ray = GetEffectSprite( "eft_heal_ray" );
            ray.transform.localPosition = fromPos;

            // stretch the ray to the target
            Vector3 direction = targetPos - fromPos;
            float distance = direction.magnitude;
            Vector3 rayScale = ray.transform.localScale;
            // Scales the ray on y so its height covers the distance. For example, a 40-unit sprite
            // and a 200-unit distance give y scale 5.
            rayScale.y = distance / ray.GetBounds().size.y;
            ray.transform.localScale = rayScale;
            float angle = Mathf.Atan2(targetPos.y - fromPos.y, targetPos.x - fromPos.x) * 180 / Mathf.PI;
            // The 90 degrees taken off the angle turn the sprite's vertical axis toward the
            // target.
            ray.transform.localEulerAngles = new Vector3( 0f, 0f, angle - 90f );
            direction.Normalize();

            // moving dots along the ray
            List<tk2dSprite> dots = new List<tk2dSprite>();
            // One dot per 20 units of distance, so a 200-unit ray gets 10 dots and one under 20
            // units gets none.
            int dotCount = Mathf.FloorToInt( distance / 20f );
            Vector3 endPos = ray.transform.localPosition + direction * distance;
            // The tween below is speed-based, so this value is in units per second, not a
            // duration. travelDuration is the time for one pass: 200 units at 100 per second take
            // 2 s.
            float speed = 100f;
            float travelDuration = distance / speed;
            for ( int i = 0; i < dotCount; i ++ )
            {
                tk2dSprite dot = GetEffectSprite( "eft_heal_wave" );
                dot.name = "DOT" + i;
                dot.transform.localEulerAngles = ray.transform.localEulerAngles;
                dot.SortingOrder = ray.SortingOrder + 1;
                Color dotColor = dot.color;
                dotColor.a = 0.6f;
                dot.color = dotColor;
                dot.transform.localPosition = ray.transform.localPosition;
                // Each dot loops from the ray start to endPos 10 times, restarting at the start
                // each time.
                Tweener tweener = dot.transform.DOLocalMove( endPos, speed ).SetSpeedBased( true ).SetLoops( 10, LoopType.Restart ).SetEase( Ease.Linear );
                float progress = (float)i / (float)dotCount;
                // Skips each dot ahead by its share of one pass, so the dots are spread evenly
                // along the ray. For example, dot 3 of 10 on a 2 s pass starts 0.6 s, or 60 units,
                // along.
                tweener.Goto( progress * travelDuration, true );
                dots.Add( dot );
            }

            FadeOutSprite( ray, true, duration );
            for ( int i = 0; i < dots.Count; i ++ )
            {
                FadeOutSprite( dots[i], true, duration );
            }
        }
        else
        {
            Debug.Log( "Self heal" );
        }
    }

    /// <summary>
    /// Sends five aim sprites from each of the four directions into targetPos. Within each
    /// direction, later sprites start farther out, are more transparent and take longer. Each one
    /// fades out after it arrives and goes back to the main pool.
    /// </summary>
    public void LaunchRobotAim( Vector3 targetPos, float duration )
    {
        int aimCount = 5;
        float minDuration = 0.15f;
        // Spreads the move times evenly between 0.15 s and the full duration. Example: duration
        // 0.65 gives a step of 0.1, so the five sprites take 0.15, 0.25, 0.35, 0.45 and 0.55 s.
        float durationStep = ( duration - minDuration ) / aimCount;
        for ( int dirIndex = 0; dirIndex < 4; dirIndex ++ )
        {
            Vector2 move = GameUtils.GetMoveFromDirection( (DIRECTION)dirIndex );
            float angle = GameUtils.GetEulerAngleByDirection( (DIRECTION)dirIndex );
            for ( int i = 0; i < aimCount; i ++ )
            {
                tk2dSprite aim = GetRobotAimSprite();
                aim.transform.localEulerAngles = new Vector3( 0f, 0f, angle );
                Vector3 startPos = targetPos;
                // Sprite i starts 656 units out from the target plus i sprite-widths farther, so
                // the five form a line.
                startPos += (Vector3)( move * aim.GetBounds().size.x * i ) + (Vector3)( move * 656f );
                aim.transform.localPosition = startPos;
                Color aimColor = aim.color;
                // Alpha falls by 0.15 per sprite: 1, 0.85, 0.7, 0.55 and 0.4.
                aimColor.a = 1f - i * 0.15f;
                aim.color = aimColor;
                float moveDuration = i * durationStep + minDuration;
                aim.transform.DOLocalMove( targetPos, moveDuration );
                // The move time is passed as the fade delay, so the fade starts on arrival and
                // lasts the default 0.2 s.
                FadeOutSprite( aim, true, moveDuration );
            }
        }
    }

    /// <summary>
    /// Spins a spiral sprite while it scales from 0 up to 1 and later back to 0. It is returned to
    /// the pool when the shrink ends.
    /// </summary>
    public void RotateInOutSprite( Vector3 targetPos, float duration )
    {
        tk2dSprite sprite = GetSpiralSprite();
        sprite.transform.localPosition = targetPos;
        // Turns -30 degrees every 0.05 s for 20 incremental loops, which is 600 degrees over 1 s
        // regardless of duration.
        sprite.transform.DOLocalRotate( new Vector3( 0f, 0f, -30f ), 0.05f, RotateMode.Fast ).SetEase( Ease.Linear ).SetLoops( 20, LoopType.Incremental );

        // Grow and shrink each take 40% of the duration. Example: duration 1 grows over 0.4 s and
        // starts shrinking at 0.6 s, finishing at 1 s.
        float scaleDuration = duration * 0.4f;
        sprite.transform.localScale = Vector3.zero;
        sprite.transform.DOScale( Vector3.one, scaleDuration ).SetEase( Ease.OutSine );
        sprite.transform.DOScale( 0f, scaleDuration ).SetEase( Ease.InSine ).SetDelay( duration - scaleDuration ).OnComplete(
            ()=>
            {
                OnEffectSpriteDone( sprite );
            });
    }

    /// <summary>
    /// Shows three spinning saw sprites, stacked at the target and staggered by 0.05 s. Each grows
    /// over 10% of the duration, shrinks over the full duration, and then returns to the pool.
    /// </summary>
    public void LaunchAlienSaw( Vector3 targetPos, float duration )
    {
        float scaleInDuration = duration * 0.1f;
        float scaleOutDuration = duration;
        for ( int i = 0; i < 3; i ++ )
        {
            tk2dSprite sprite = GetSawSprite();
            sprite.transform.localPosition = targetPos;
            Color sawColor = sprite.color;
            // Alpha is 1, 0.8 and 0.6 for the three saws.
            sawColor.a = 1f - i * 0.2f;
            sprite.color = sawColor;
            float delay = i * 0.05f;

            sprite.transform.localScale = Vector3.zero;
            sprite.transform.DOScale( Vector3.one, scaleInDuration ).SetDelay( delay ).SetEase( Ease.OutSine );
            sprite.transform.DOLocalRotate( new Vector3( 0f, 0f, -60f ), 0.1f, RotateMode.Fast ).SetDelay( delay ).SetEase( Ease.Linear ).SetLoops( 20, LoopType.Incremental );
            // The shrink waits for the grow to finish, so each saw lasts 1.1 × duration plus its
            // stagger.
            sprite.transform.DOScale( Vector3.zero, scaleOutDuration ).SetDelay( scaleInDuration + delay ).SetEase( Ease.InSine ).OnComplete(
                ()=>
                {
                    OnEffectSpriteDone( sprite );
                });
        }
    }

    /// <summary>
    /// Plays the animated morph sprite at pos. After duration it fades over 0.2 s and goes back to
    /// the pool, where its animator is stopped.
    /// </summary>
    public void ShowMorphEffect( Vector3 pos, float duration = 0.3f )
    {
        tk2dSprite morph = Instance.GetMorphSprite();
        morph.transform.localPosition = pos;
        Instance.FadeOutSprite( morph, true, duration );
    }

    /// <summary>
    /// Spawns several sprites for a collected item. Each bursts out to a random point near startPos
    /// and then flies to targetPos, raising OnSpriteDidFlyOutCallback as it arrives. tag selects
    /// the spark colour or supreme type for spark collectibles.
    /// </summary>
    public void FlyCollectibleToUI( Vector3 startPos, Vector3 targetPos, COLLECTIBLE_TYPE type, int tag = 0, int count = 1, float minRadius = 80f, float maxRadius = 150f )
    {
        string spriteName = string.Empty;
        switch( type )
        {
        case COLLECTIBLE_TYPE.BIG_GOLD:
            // A count of 1 means the caller gave no explicit amount, so gold uses its preset
            // burst. For example, BIG_GOLD with count 1 flies 18 coins, while BIG_GOLD with count
            // 5 flies 5.
            if( count == 1 )
            {
                count = BIG_COIN_EFFECT_COUNT;
            }
            break;
        case COLLECTIBLE_TYPE.MEDIUM_GOLD:
            if( count == 1 )
            {
                count = MEDIUM_COIN_EFFECT_COUNT;
            }
            break;
        case COLLECTIBLE_TYPE.SMALL_GOLD:
            if( count == 1 )
            {
                count = SMALL_COIN_EFFECT_COUNT;
            }
            break;
        case COLLECTIBLE_TYPE.BIG_SPARK:
            spriteName = TileBigSpark.GetSpriteName( (POWER_CARD_COLOR)tag );
            break;
        case COLLECTIBLE_TYPE.SMALL_SPARK:
            spriteName = TileSmallSpark.GetSpriteName( (POWER_CARD_COLOR)tag );
            break;
        case COLLECTIBLE_TYPE.SUPREME_SPARK:
            spriteName = TileSupremeSpark.GetSpriteName( (SUPREME_SPARK_TYPE)tag );
            break;
        case COLLECTIBLE_TYPE.COLLECTION:
            spriteName = "tile_item_001";
            break;
        case COLLECTIBLE_TYPE.CRYSTAL:
            // Crystal and potion always fly 10 particles, whatever count was passed.
            count = 10;
            spriteName = "ptc_potion";
            break;
        case COLLECTIBLE_TYPE.POTION:
            count = 10;
            spriteName = "ptc_potion";
            break;
        }

        for ( int i = 0; i < count; i ++ )
        {
            tk2dSprite eft = null;
            // Gold uses the animated coin flip sprite. Every other type uses a static sprite
            // chosen by name above.
            if( type == COLLECTIBLE_TYPE.BIG_GOLD || type == COLLECTIBLE_TYPE.MEDIUM_GOLD || type == COLLECTIBLE_TYPE.SMALL_GOLD )
            {
                eft = GetCoinFlip();
            }
            else
            {
                eft = GetEffectSprite( spriteName );
            }

            if( type != COLLECTIBLE_TYPE.POTION && type != COLLECTIBLE_TYPE.CRYSTAL )
            {
                if( type == COLLECTIBLE_TYPE.BIG_GOLD || type == COLLECTIBLE_TYPE.MEDIUM_GOLD || type == COLLECTIBLE_TYPE.SMALL_GOLD )
                {
                    // Coins and the crystal and potion particles are drawn at 0.6 scale. Other
                    // types are drawn at full size.
                    eft.transform.localScale = new Vector3( 0.6f, 0.6f, 0.6f );
                }
                else
                {
                    eft.transform.localScale = Vector3.one;
                }
            }
            else
            {
                eft.transform.localScale = new Vector3( 0.6f, 0.6f, 0.6f );
                if( type == COLLECTIBLE_TYPE.POTION )
                {
                    eft.color = Color.red;
                }
                else
                {
                    // Crystal particles are tinted light blue and potion particles red. Both use
                    // the same sprite.
                    eft.color = new Color( 0f, 206f / 255f, 1f );
                }
            }

            FlySpriteToUI( startPos, targetPos, eft, type, minRadius, maxRadius );
        }
    }

    /// <summary>
    /// First leg of the flight: a speed-based ease-out to a random point on an arc around startPos.
    /// OnSpriteDidFlyOut then starts the second leg toward the UI.
    /// </summary>
    private void FlySpriteToUI( Vector3 startPos, Vector3 targetPos, tk2dSprite eft, COLLECTIBLE_TYPE type, float minRadius, float maxRadius )
    {
        // These are speeds in units per second, because both tweens are speed-based. The second
        // leg is twice as fast as the first.
        float firstSpeed = 600f;
        float secondSpeed = 1200f;
        Vector3 flyOutPos = startPos;
        float maxAngle = 180f;
        // A negative max angle puts crystals and potions on the lower half-circle. Other types
        // burst into the upper half.
        if( type == COLLECTIBLE_TYPE.CRYSTAL || type == COLLECTIBLE_TYPE.POTION )
        {
            maxAngle = -180f;
        }

        float angle = UnityEngine.Random.Range( 0f, maxAngle );
        float radius = UnityEngine.Random.Range( minRadius, maxRadius );
        // Polar to Cartesian. For example, angle 90 and radius 100 give a point 100 units straight
        // above startPos.
        flyOutPos.x = startPos.x + radius * Mathf.Cos( Mathf.Deg2Rad * angle );
        flyOutPos.y = startPos.y + radius * Mathf.Sin( Mathf.Deg2Rad * angle );

        // A sorting order of 200 keeps flying sprites drawn over normal effects.
        // AddEffectObjectToPool restores the default.
        eft.SortingOrder = 200;
        eft.transform.localPosition = startPos;
        // The integer Range excludes its upper bound, so the starting tilt is 0 to 180 degrees.
        eft.transform.localEulerAngles = new Vector3( 0f, 0f, UnityEngine.Random.Range( 0, 181 ) );
        eft.transform.DOLocalMove( flyOutPos, firstSpeed ).SetEase( Ease.OutQuad ).SetSpeedBased( true ).OnComplete(
            ()=>
            {
                OnSpriteDidFlyOut( eft, targetPos, secondSpeed, type );
            });
    }

    /// <summary>
    /// Defaults to fading in over 0.15 s, holding for 0.35 s and fading out over 0.5 s, 1 s in
    /// total.
    /// </summary>
    public void FlashSprite( tk2dSprite sprite )
    {
        float inDuration = 0.15f;
        float stayDuration = 0.35f;
        float outDuration = 0.5f;
        FlashSprite( sprite, inDuration, stayDuration, outDuration );
    }

    /// <summary>
    /// Sets alpha to 0, fades it to 1, holds, then fades back to 0 and returns the sprite to the
    /// main pool. The sprite must have come from that pool.
    /// </summary>
    public void FlashSprite( tk2dSprite sprite, float inDuration, float stayDuration, float outDuration )
    {
        Color flashColor = sprite.color;
        flashColor.a = 0f;
        sprite.color = flashColor;
        // The same Color value is changed and reused. DOTween.To takes the end value when called,
        // so the first tween ends at alpha 1 and the second at alpha 0.
        flashColor.a = 1f;
        DOTween.To ( ()=> sprite.color, x=> sprite.color = x, flashColor, inDuration ).SetEase( Ease.OutQuad );
        flashColor.a = 0f;
        DOTween.To ( ()=> sprite.color, x=> sprite.color = x, flashColor, outDuration ).SetEase( Ease.InQuad ).SetDelay( inDuration + stayDuration ).OnComplete(
            ()=>
            {
                OnEffectSpriteDone( sprite );
            });
    }

    /// <summary>
    /// Squashes the sprite's own scale to 1.4 wide by 0.7 tall and back again over two 0.08 s yoyo
    /// loops. z is left unchanged. The tween is returned so callers can chain or kill it.
    /// </summary>
    public Tweener WobbleSprite( tk2dSprite sprite )
    {
        Vector3 wobbleScale = sprite.scale;
        wobbleScale.x = 1.4f;
        wobbleScale.y = 0.7f;
        return DOTween.To ( ()=> sprite.scale, x=> sprite.scale = x, wobbleScale, 0.08f ).SetLoops( 2, LoopType.Yoyo );
    }

    /// <summary>
    /// Maps each FX value to its prefab field. An unlisted value logs a warning and returns null,
    /// which makes GetFXObject return null too.
    /// </summary>
    GameObject GetFXPrefab( FX fx )
    {
        GameObject fxGameObject = null;
        switch( fx )
        {
        case FX.BREAK_FORCE_FIELD:
            fxGameObject = m_breakForceFieldPrefab;
            break;
        case FX.BREAK_ICE:
            fxGameObject = m_breakIcePrefab;
            break;
        case FX.BREAK_STONE:
            fxGameObject = m_breakStonePrefab;
            break;
        case FX.COLLECT_COIN:
            fxGameObject = m_collectCoinPrefab;
            break;
        case FX.COLLECT_CRYSTAL:
            fxGameObject = m_collectCrystalPrefab;
            break;
        case FX.ACTIVATE_PORTAL:
            fxGameObject = m_activatePortalPrefab;
            break;
        case FX.COLLECT_POD:
            fxGameObject = m_collectPodPrefab;
            break;
        case FX.COLLECT_POTION:
            fxGameObject = m_collectPotionPrefab;
            break;
        case FX.COLLECT_POTION_POISON:
            fxGameObject = m_collectPotionPoisonPrefab;
            break;
        case FX.COLLECT_SPARK_BLUE:
            fxGameObject = m_collectSparkBluePrefab;
            break;
        case FX.COLLECT_SPARK_GREEN:
            fxGameObject = m_collectSparkGreenPrefab;
            break;
        case FX.COLLECT_SPARK_PURPLE:
            fxGameObject = m_collectSparkPurplePrefab;
            break;
        case FX.COLLECT_SPARK_RED:
            fxGameObject = m_collectSparkRedPrefab;
            break;
        case FX.COLLECT_SPARK_SUPREME:
            fxGameObject = m_collectSparkSupremePrefab;
            break;
        case FX.COLLECT_SPARK_YELLOW:
            fxGameObject = m_collectSparkYellowPrefab;
            break;
        case FX.COLLECT_ARROW:
            fxGameObject = m_collectArrowPrefab;
            break;
        case FX.COLLECT_TILE:
            fxGameObject = m_collectTilePrefab;
            break;
        case FX.TILE_DESTROYED:
            fxGameObject = m_tileDestroyPrefab;
            break;
        case FX.HIT_SHIELD:
            fxGameObject = m_hitShieldPrefab;
            break;
        case FX.ALIEN_HEALING:
            fxGameObject = m_alienHealPrefab;
            break;
        case FX.ROBOT_HEALING:
            fxGameObject = m_robotHealPrefab;
            break;
        case FX.FIRE_METEOR:
            fxGameObject = m_fireMeteorPrefab;
            break;
        case FX.THUNDER_STRIKE:
            fxGameObject = m_thunderPrefab;
            break;
        case FX.ELECTRIC_HIT:
            fxGameObject = m_electricPrefab;
            break;
        case FX.ICE_FROST:
            fxGameObject = m_iceFrostPrefab;
            break;
        case FX.ROBOT_DESTROYED:
            fxGameObject = m_robotDestroyPrefab;
            break;
        case FX.ROBOT_SHOOT_FIRE:
            fxGameObject = m_robotPowerShootFirePrefab;
            break;
        case FX.ROBOT_SHOOT_ICE:
            fxGameObject = m_robotPowerShootIcePrefab;
            break;
        case FX.ROBOT_SHOOT_SAND:
            fxGameObject = m_robotPowerShootSandPrefab;
            break;
        case FX.ROBOT_SHOOT_POISON:
            fxGameObject = m_robotPowerShootPoisonPrefab;
            break;
        case FX.ROBOT_SHOOT_FORCE_FIELD:
            fxGameObject = m_robotShootForcePrefab;
            break;
        case FX.ROBOT_SHOOT_WALL_THORN:
            fxGameObject = m_robotShootWallThornPrefab;
            break;
        case FX.FIRE_BURN:
            fxGameObject = m_fireBurnPrefab;
            break;
        case FX.COLLECT_LAVA:
            fxGameObject = m_collectLavaPrefab;
            break;
        case FX.POISON_ALIEN:
            fxGameObject = m_poisonAlienPrefab;
            break;
        case FX.POISON_ROBOT:
            fxGameObject = m_poisonRobotPrefab;
            break;
        case FX.SHUFFLE:
            fxGameObject = m_shufflePrefab;
            break;
        case FX.MAGNETIC_WALKER:
            fxGameObject = m_magnetPrefab;
            break;
        case FX.FROZEN_WALKER:
            fxGameObject = m_frozenWalkerPrefab;
            break;
        case FX.REVIVE_ALIEN:
            fxGameObject = m_reviveAlienPrefab;
            break;
        case FX.DASH_TRAIL:
            fxGameObject = m_dashTrailPrefab;
            break;
        case FX.SELF_EXPLOSION:
            fxGameObject = m_selfExplosionPrefab;
            break;
        case FX.JUMP_LAND_SMOKE:
            fxGameObject = m_jumpSmokePrefab;
            break;
        case FX.JUMP_LAND_BOSS_SMOKE:
            fxGameObject = m_jumpBossSmokePrefab;
            break;
        case FX.REVEAL_STONE:
            fxGameObject = m_revealStonePrefab;
            break;
        case FX.SPIT_FIRE:
            fxGameObject = m_spitFirePrefab;
            break;
        case FX.MELEE_HIT:
            fxGameObject = m_meleeHitPrefab;
            break;
        case FX.ALIEN_HIT_BY_WEAPON:
            fxGameObject = m_alienHitByWeaponPrefab;
            break;
        case FX.ROBOT_HIT_BY_WEAPON:
            fxGameObject = m_robotHitByWeaponPrefab;
            break;
        case FX.BOSS_DESTROYED:
            fxGameObject = m_bossDestroyedPrefab;
            break;
        case FX.ALCHEMIST:
            fxGameObject = m_alchemistPrefab;
            break;
        case FX.REDUCE_DAMAGE:
            fxGameObject = m_reduceDamagePrefab;
            break;
        case FX.INCREASE_DAMAGE:
            fxGameObject = m_increaseDamagePrefab;
            break;
        case FX.DESTROY_ALL_STONES:
            fxGameObject = m_destroyAllStonesPrefab;
            break;
        case FX.QUANTUM_TARGET:
            fxGameObject = m_quantumTargetPrefab;
            break;
        case FX.ACTIVATE_ARROW:
            fxGameObject = m_activateArrowPrefab;
            break;
        case FX.DEJAVU_SMOKE:
            fxGameObject = m_dejavuSmokePrefab;
            break;
        case FX.ALIEN_DIED:
            fxGameObject = m_alienDiedPrefab;
            break;
        case FX.THUNDER_STONE:
            fxGameObject = m_thunderStonePrefab;
            break;
        case FX.STUN_SPARK:
            fxGameObject = m_stunSparkPrefab;
            break;
        case FX.STUN_LIGHTNING:
            fxGameObject = m_stunLightningPrefab;
            break;
        case FX.WEAPON_BLOCKER:
            fxGameObject = m_weaponBlockerPrefab;
            break;
        case FX.LASER_CHARGE:
            fxGameObject = m_laserChargePrefab;
            break;
        case FX.ROCKET_SMOKE:
            fxGameObject = m_rocketSmokePrefab;
            break;
        case FX.HOVER_EFFECT:
            fxGameObject = m_hoverEffectPrefab;
            break;
        default:
            Debug.LogWarning( fx + " isn't particle types" );
            break;
        }
        return fxGameObject;
    }

    /// <summary>
    /// Grows a blade along x from 0 to targetScale while fading it in over 0.05 s. It holds, fades
    /// it out, and recycles it. A scale of zero or less skips all animation and returns the blade
    /// to the pool right away.
    /// </summary>
    void AnimateBlade( tk2dSprite blade, float targetScale, float duration )
    {
        float sustain = 0.25f;

        if( targetScale > 0f )
        {
            // Only animated blades count as running actions. OnTweenFinished releases the count
            // when the fade-out completes.
            m_runningActions ++;

            Color hiddenColor = blade.color;
            hiddenColor.a = 0f;
            blade.color = hiddenColor;

            blade.scale = new Vector3( 0f, 1f, 1f );
            Vector3 newScale = Vector3.one;
            newScale.x = targetScale;

            // animate
            float inDuration = 0.05f;
            DOTween.To ( ()=>blade.scale, x=> blade.scale = x, newScale, inDuration ).SetEase( Ease.OutQuad );
            hiddenColor.a = 1f;
            DOTween.To ( ()=>blade.color, x=> blade.color = x, hiddenColor, inDuration ).SetEase( Ease.Linear );
            hiddenColor.a = 0f;
            // The fade-out starts after duration + sustain and lasts duration. It therefore ends
            // at 2 × duration + sustain, the same time passed to RefillEffect below. Example:
            // duration 0.3 ends at 0.85 s.
            DOTween.To ( ()=>blade.color, x=> blade.color = x, hiddenColor, duration ).SetEase( Ease.Linear ).SetDelay(duration + sustain).OnComplete(
                ()=>
                {
                    OnTweenFinished( blade.transform );
                });
        }
        else
        {
            // Zeroing both values makes the refill time 0, so RefillEffect returns the unused
            // blade within this call.
            sustain = 0f;
            duration = 0f;
        }

        StartCoroutine( RefillEffect( blade, duration + duration + sustain ) );
    }

    /// <summary>
    /// Pops a dagger and activates it under the tile root. The pool holds 28 and never grows, and
    /// Stack.Pop throws InvalidOperationException when all 28 are in use.
    /// </summary>
    public Dagger GetDagger()
    {
        Dagger dagger = m_daggerPool.Pop ();
        dagger.transform.parent = m_tileRoot;
        dagger.gameObject.SetActive(true );
        return dagger;
    }

    /// <summary>
    /// The only pool that grows. When it is empty, one new controller is instantiated and pushed,
    /// and the recursive call then pops it.
    /// </summary>
    public LightningController GetLightningController()
    {
        if( m_lightningPool.Count > 0 )
        {
            LightningController controller = m_lightningPool.Pop();
            // Lightning is parented to the scene root, not the tile root, so its positions are in
            // world space.
            controller.transform.parent = null;
            controller.gameObject.SetActive( true );
            return controller;
        }

        GameObject eftGO = (GameObject) GameObject.Instantiate (m_lightningPrefab, Vector3.zero, Quaternion.identity);
        eftGO.transform.parent = m_effectRoot;
        eftGO.SetActive(false);
        m_lightningPool.Push(eftGO.GetComponent<LightningController>());
        return GetLightningController();
    }

    /// <summary>
    /// Pops one of the 10 pooled quantum effects. Like the other fixed pools, it throws when none
    /// are left.
    /// </summary>
    public RobotQuantumEffect GetRobotQuantum()
    {
        RobotQuantumEffect quantum = m_robotQuantumPool.Pop();
        quantum.transform.parent = m_tileRoot;
        quantum.gameObject.SetActive(true);
        return quantum;
    }

    /// <summary>
    /// These animated sprites come from the main pool without InitEffectSprite, so they keep the
    /// rotation and sprite set at return time. Enabling the animator here is undone by
    /// AddEffectObjectToPool.
    /// </summary>
    public tk2dSprite GetTrapperShock()
    {
        tk2dSprite sprite = m_effectPool.Pop();
        sprite.transform.parent = m_tileRoot;
        sprite.gameObject.SetActive(true);
        tk2dSpriteAnimator animator = sprite.GetComponent<tk2dSpriteAnimator>();
        animator.enabled = true;
        animator.Play("monster_power_trapper_shock_2");

        return sprite;
    }
    public tk2dSprite GetCoinFlip()
    {
        tk2dSprite sprite = m_effectPool.Pop();
        sprite.transform.parent = m_tileRoot;
        sprite.gameObject.SetActive(true);
        tk2dSpriteAnimator animator = sprite.GetComponent<tk2dSpriteAnimator>();
        animator.enabled = true;
        animator.Play("coin_flip");

        return sprite;
    }

    public tk2dSprite GetMorphSprite()
    {

        tk2dSprite sprite = m_effectPool.Pop();
        sprite.transform.parent = m_tileRoot;
        sprite.gameObject.SetActive(true);
        tk2dSpriteAnimator animator = sprite.GetComponent<tk2dSpriteAnimator>();
        animator.enabled = true;
        animator.Play("morphling");

        return sprite;
    }
    
    /// <summary>
    /// Number and text labels have their own pools of 50 and 20 and are returned by their refill
    /// coroutines.
    /// </summary>
    public tk2dTextMesh GetNumberLabel()
    {
        tk2dTextMesh label = m_numberLabelPool.Pop();
        label.transform.parent = m_tileRoot;
        label.gameObject.SetActive(true);
        return label;
    }

    public tk2dTextMesh GetTextLabel()
    {
        tk2dTextMesh label = m_textLabelPool.Pop();
        label.transform.parent = m_tileRoot;
        label.gameObject.SetActive(true);
        return label;
    }

    /// <summary>
    /// Bosses get a separate shield sprite. Both come from the main pool.
    /// </summary>
    public tk2dSprite GetTitaniumShield( bool isBoss )
    {
        if( !isBoss )
        {
            return GetEffectSprite( "eft_titanium_shield" );
        }
        else
        {
            return GetEffectSprite( "eft_titanium_shield_b" );
        }
    }

    public tk2dSprite GetRobotAimSprite()
    {
        return GetEffectSprite( "eft_robot_aim" );
    }

    public tk2dSprite GetTrapperBall()
    {
        return GetEffectSprite( "robot_trapper_ball" );
    }
    public tk2dSprite GetDoubleBounce()
    {
        return GetEffectSprite( "HL_pwr_bounce" );
    }
    public tk2dSprite GetRobotField()
    {
        return GetEffectSprite( "eft_robot_field" );
    }
    public tk2dSprite GetFrozen( bool isBig )
    {
        if( isBig )
        {
            return GetEffectSprite( "eft_alien_frozen_boss" );
        }

        return GetEffectSprite( "eft_alien_frozen" );
    }

    public tk2dSprite GetSpear()
    {
        return GetEffectSprite( "eft_alien_spear" );
    }

    public tk2dSprite GetPowerBolt()
    {
        return GetEffectSprite( "eft_alien_bullet" );
    }

    /// <summary>
    /// Chain lightning, poison and ultimate weapons have their own bullet sprites. Every other
    /// weapon type uses "eft_bullet".
    /// </summary>
    public tk2dSprite GetBullet( WEAPON_TYPE type )
    {
        string name = "eft_bullet";
        switch( type )
        {
        case WEAPON_TYPE.CHAIN_LIGHTNING:
            name = "eft_bullet_lighting";
            break;
        case WEAPON_TYPE.POISON:
            name = "eft_bullet_acid";
            break;
        case WEAPON_TYPE.ULTIMATE:
            name = "eft_bullet_fire";
            break;
        }

        return GetEffectSprite( name );
    }

    public tk2dSprite GetSpiralSprite()
    {
        return GetEffectSprite( "eft_robot_spiral" );
    }

    public tk2dSprite GetBlade()
    {
        return GetEffectSprite( "eft_alien_blade" );
    }

    public tk2dSprite GetWallPower()
    {
        return GetEffectSprite( "eft_border_x2" );
    }

    public tk2dSprite GetAlienPowerAura()
    {
        return GetEffectSprite( "eft_alien_aura" );
    }

    public tk2dSprite GetAlienShellAura()
    {
        return GetEffectSprite( "eft_shell_flash" );
    }

    public tk2dSlicedSprite GetMimicFlash()
    {
        return GetSlicedEffectSprite( "eft_tile_mimic_01" );
    }

    public tk2dSlicedSprite GetTowerLaser()
    {
        return GetSlicedEffectSprite( "eft_robot_laser" );
    }
    public tk2dSprite GetTileTransformFlash()
    {
        return GetEffectSprite( "eft_tile_flash" );
    }

    public tk2dSprite GetPortalTransformFlash()
    {
        return GetEffectSprite( "eft_potal_power" );
    }

    public tk2dSprite GetMonsterBullet( bool isBig )
    {
        if( !isBig )
        {
            return GetEffectSprite( "eft_robot_bullet" );
        }
        else
        {
            return GetEffectSprite( "eft_robot_bullet_big" );
        }
    }

    public tk2dSprite GetShock()
    {
        return GetEffectSprite( "eft_robot_shock" );
    }

    public tk2dSprite GetSawSprite()
    {
        return GetEffectSprite( "eft_alien_saw" );
    }

    public tk2dSprite GetTileJumpHitSprite()
    {
        return GetEffectSprite( "eft_jump_fist" );
    }

    /// <summary>
    /// Flips or rotates the single up-facing fist sprite to point in dir. DOWN mirrors y, LEFT
    /// rotates 90 degrees, and RIGHT rotates 90 degrees and mirrors y. Any other value leaves it
    /// facing up.
    /// </summary>
    public tk2dSprite GetFistSprite( DIRECTION dir )
    {
        tk2dSprite fist = GetEffectSprite( "eft_bigfist_up" );

        Vector3 scale = Vector3.one;
        float angle = 0f;
        switch( dir )
        {
        case DIRECTION.UP:
            break;
        case DIRECTION.DOWN:
            scale.y = -1f;
            break;
        case DIRECTION.LEFT:
            angle = 90f;
            break;
        case DIRECTION.RIGHT:
            angle = 90f;
            scale.y = -1f;
            break;
        }
        fist.transform.localEulerAngles = new Vector3( 0f, 0f, angle );
        fist.transform.localScale = scale;

        return fist;
    }

    /// <summary>
    /// Always returns the same object, so two effects that use it at once share one sprite. Its
    /// colour is reset to white on each call.
    /// </summary>
    public tk2dSprite GetAlienPowerSprite()
    {
        m_effectAlienPower.color = Color.white;
        InitEffectSprite( m_effectAlienPower, null );
        return m_effectAlienPower;
    }

    /// <summary>
    /// Unlike the sprite getters, this leaves the blocker under m_effectRoot and only activates it.
    /// </summary>
    public tk2dBaseSprite GetRobotWeaponBlocker( int dir )
    {
        tk2dBaseSprite weaponBlocker = m_robotWeaponBlockerPool.Pop();
        weaponBlocker.gameObject.SetActive(true);
        return weaponBlocker;
    }

    /// <summary>
    /// With no name, the sprite keeps whatever frame it had. ShowMimicFlashEffect then sets the
    /// frame by sprite id.
    /// </summary>
    public tk2dSprite GetGameEffectSprite( string name = null)
    {
        tk2dSprite eft = m_effectGamePool.Pop();
        InitEffectSprite( eft, name );
        return eft;
    }

    /// <summary>
    /// Shared entry point for every named effect sprite. It pops from the 300-object main pool, and
    /// the pool must not be empty.
    /// </summary>
    public tk2dSprite GetEffectSprite( string name )
    {
        tk2dSprite eft = m_effectPool.Pop();
        InitEffectSprite( eft, name );
        return eft;
    }

    public tk2dSlicedSprite GetSlicedEffectSprite( string name )
    {
        tk2dSlicedSprite sprite = m_slicedEffectPool.Pop();
        InitEffectSprite( sprite, name );
        return sprite;
    }

    /// <summary>
    /// Gets a pooled sprite ready for use. It optionally sets the frame, moves it under the tile
    /// root, clears any rotation left from earlier use, and activates it.
    /// </summary>
    private void InitEffectSprite( tk2dBaseSprite eft, string name )
    {
        if( name != null )
        {
            eft.SetSprite( name );
        }
        eft.transform.parent = m_tileRoot;
        eft.transform.localRotation = Quaternion.identity;
        eft.gameObject.SetActive( true );
    }

    /// <summary>
    /// Returns a sprite to the main pool after duration. With a duration of 0 or less, it returns
    /// the sprite at once, during the StartCoroutine call.
    /// </summary>
    public IEnumerator RefillEffect( tk2dSprite effect, float duration )
    {
        if( duration > 0f )
        {
            yield return new WaitForSeconds( duration );
        }
        AddEffectObjectToPool( effect );
    }

    public IEnumerator RefillNumberLabel( tk2dTextMesh label, float duration )
    {
        yield return new WaitForSeconds( duration );
        AddNumberLabelToPool( label );
    }

    public IEnumerator RefillTextLabel( tk2dTextMesh label, float duration )
    {
        yield return new WaitForSeconds( duration );
        AddTextLabelToPool( label );
    }

    /// <summary>
    /// Resets the transform, sort order, colour and scale so the next GetSlicedEffectSprite caller
    /// starts clean. The dimensions are left as they were, so callers set their own.
    /// </summary>
    public void AddSlicedEffectObjectToPool( tk2dSlicedSprite effect )
    {
        effect.transform.parent = m_effectRoot;
        effect.gameObject.SetActive( false );
        effect.transform.localEulerAngles = Vector3.zero;
        effect.transform.localScale = Vector3.one;
        effect.SortingOrder = m_defaultSortingOrder;
        effect.color = Color.white;
        effect.scale = Vector3.one;
        m_slicedEffectPool.Push( effect );
    }

    /// <summary>
    /// Resets every property that effects change, so a reused sprite looks like a new one.
    /// isGameEffect must match the pool the sprite came from, or the two stacks drift in size.
    /// </summary>
    public void AddEffectObjectToPool( tk2dSprite effect, bool isGameEffect = false )
    {
        effect.transform.parent = m_effectRoot;
        effect.gameObject.SetActive( false );
        effect.transform.localEulerAngles = Vector3.zero;
        effect.transform.localScale = Vector3.one;
        effect.SortingOrder = m_defaultSortingOrder;
        effect.color = Color.white;
        effect.scale = Vector3.one;
        tk2dSpriteAnimator animator = effect.GetComponent<tk2dSpriteAnimator>();
        // Animated getters enable the animator. Stopping and disabling it here keeps a static
        // sprite taken later from playing the old clip.
        if( animator != null && animator.enabled )
        {
            animator.Stop();
            animator.enabled = false;
        }

        if( !isGameEffect )
        {
            m_effectPool.Push( effect );
        }
        else
        {
            m_effectGamePool.Push( effect );
        }
    }

    public void AddRobotQuantumToPool( RobotQuantumEffect effect )
    {
        effect.transform.parent = m_effectRoot;
        effect.gameObject.SetActive( false );
        m_robotQuantumPool.Push( effect );
    }
    public void AddRobotWeaponBlockerToPool( tk2dBaseSprite sprite )
    {
        sprite.transform.parent = m_effectRoot;
        sprite.gameObject.SetActive( false );
        m_robotWeaponBlockerPool.Push( sprite );
    }

    /// <summary>
    /// Rotation is cleared because daggers come back rotated. GetDagger does not reset it.
    /// </summary>
    public void AddDaggerObjectToPool( Dagger dagger )
    {
        dagger.transform.parent = m_effectRoot;
        dagger.transform.localEulerAngles = Vector3.zero;
        dagger.gameObject.SetActive( false );
        m_daggerPool.Push( dagger );
    }

    /// <summary>
    /// Lightning controllers are returned as they are, with only their parent and active state
    /// changed.
    /// </summary>
    public void AddLightningToPool( LightningController lightning )
    {
        lightning.transform.parent = m_effectRoot;
        lightning.gameObject.SetActive( false );
        m_lightningPool.Push( lightning );
    }

    /// <summary>
    /// Colour goes back to white because ShowNumberLabel faded the alpha to 0. Without this, the
    /// next label would be invisible.
    /// </summary>
    public void AddNumberLabelToPool( tk2dTextMesh label )
    {
        label.transform.parent = m_effectRoot;
        label.gameObject.SetActive( false );
        label.transform.localScale = Vector3.one;
        label.color = Color.white;
        m_numberLabelPool.Push( label );
    }

    public void AddTextLabelToPool( tk2dTextMesh label )
    {
        label.transform.parent = m_effectRoot;
        label.gameObject.SetActive( false );
        label.transform.localScale = Vector3.one;
        label.color = Color.white;
        m_textLabelPool.Push( label );
    }

    /// <summary>
    /// Hops the sprite to local y 15 and down to 1.7, 0.04 s each way. It does nothing while any
    /// tween is running on the transform, so repeated calls don't stack.
    /// </summary>
    public void JumpSprite( tk2dSprite sprite )
    {
        float moveUpDuration = 0.04f;
        if( !DOTween.IsTweening( sprite.transform ) )
        {
            sprite.transform.DOLocalMoveY( 15f, moveUpDuration ).SetEase( Ease.OutQuad );
            sprite.transform.DOLocalMoveY( 1.7f, moveUpDuration ).SetEase( Ease.InQuad ).SetDelay( moveUpDuration );
        }
    }

    /// <summary>
    /// Flashes a tinted sliced sprite, two tiles long and one tile wide, over the boundary next to
    /// the tile. A copy of copyTile's sprite slides from the neighbouring tile in direction dir
    /// back onto tilePos while fading. Both are returned to their pools when their tweens end.
    /// </summary>
    public void ShowMimicFlashEffect( Vector3 tilePos, Tile copyTile, DIRECTION dir, float duration )
    {
        tk2dSlicedSprite eft = GetMimicFlash();
        eft.SortingOrder = m_defaultSortingOrder;
        Vector2 dimension = eft.dimensions;
        dimension.x = GameUtils.TILE_SIZE * 2;
        dimension.y = GameUtils.TILE_SIZE;
        eft.dimensions = dimension;
        eft.color = new Color( 0.16f, 0.69f, 1f );

        // rotate it according to the direction
        float angle = GameUtils.GetEulerAngleByDirection( dir ) + 90;
        Vector3 newAngle = eft.transform.localEulerAngles;
        newAngle.z = angle;
        eft.transform.localEulerAngles = newAngle;

        // set position
        DIRECTION moveOppositeDir = GameUtils.GetOppositeDirection( dir );
        Vector2 oppositeDirMove = GameUtils.GetMoveFromDirection( moveOppositeDir );
        // Half a tile toward the side opposite dir, from the tile's centre.
        Vector2 offsetFromCenter = new Vector2( oppositeDirMove.x * GameUtils.TILE_SIZE * 0.5f, oppositeDirMove.y * GameUtils.TILE_SIZE * 0.5f );
        Vector2 mimicFlashPos = tilePos;
        mimicFlashPos += offsetFromCenter;
        eft.transform.localPosition = mimicFlashPos;

        // tween
        DOTweenUtils.FadeOut ( eft, duration, false, 0.0f, Ease.OutQuad ).OnComplete(
            ()=>
            {
                OnSlicedEffectSpriteDone( eft );
            });


        // clone the copy tile
        tk2dSprite clone = GetGameEffectSprite();
        // The clone takes the copied tile's frame by sprite id. It is drawn one order below the
        // flash, so the flash stays in front.
        clone.SetSprite ( copyTile.Sprite.spriteId );
        clone.SortingOrder = m_defaultSortingOrder - 1;
        UIUtils.SetSpriteOpacity( clone, 1f );//set its alpha to 1

        // move effect
        Vector2 startPos = tilePos;
        Vector2 endOffset = GameUtils.GetMoveFromDirection( dir );
        Vector2 endPos = new Vector2( endOffset.x * GameUtils.TILE_SIZE, endOffset.y * GameUtils.TILE_SIZE );
        // The clone starts one full tile away in direction dir and then moves back onto tilePos.
        startPos += endPos;
        clone.transform.localPosition = startPos;

        // clone tween
        DOTweenUtils.FadeOut ( clone, duration, false, 0f, Ease.OutQuad ).SetEase( Ease.InQuad ); ;
        clone.transform.DOLocalMove( tilePos, duration ).SetEase( Ease.Linear ).OnComplete(
            ()=>
            {
                OnGameEffectSpriteDone( clone );
            });
    }

    /// <summary>
    /// One segment of a chained weapon shot. It waits its turn, aims a bullet from fromPos toward
    /// targetPos and moves it linearly. It releases its running action on arrival and returns the
    /// bullet to the pool.
    /// </summary>
    IEnumerator ShootLightningCoroutine( WEAPON_TYPE type, Vector3 fromPos, Vector3 targetPos, float duration, float delay )
    {
        if( delay > 0f )
        {
            yield return new WaitForSeconds( delay );
        }

        tk2dSprite bullet = GetBullet( type );
        float angle = Mathf.Atan2(targetPos.y - fromPos.y, targetPos.x - fromPos.x) * 180 / Mathf.PI;
        bullet.transform.localEulerAngles = new Vector3( 0, 0, angle );
        bullet.transform.localPosition = fromPos;

        bullet.transform.DOLocalMove( targetPos, duration ).SetEase( Ease.Linear ).OnComplete(
        ()=>
        {
            OnTweenFinished( bullet.transform );
        });
        StartCoroutine( RefillEffect( bullet, duration ) );
    }

    /// <summary>
    /// Spawns the particle after the delay. It places it at the target, or moves it from fromPos to
    /// targetPos over moveDuration when the two points differ.
    /// </summary>
    IEnumerator ShowFXCoroutine( FX fx, Vector2 fromPos, Vector2 targetPos, float moveDuration = 0.0f, float delay = 0f, bool isTileRoot = true )
    {
        if( delay > 0f )
        {
            yield return new WaitForSeconds( delay );
        }

        ParticleSystem particle = GetFXObject( fx, isTileRoot );
        if( fromPos.x == targetPos.x && fromPos.y == targetPos.y )
        {
            // Converting from Vector2 gives z 0.
            Vector3 localPos = targetPos;

            // set different z index for tile effect
            if( fx == FX.MELEE_HIT )
            {
                // Melee hit and destroy-all-stones are placed at z 150. Every other in-place
                // effect stays at z 0.
                localPos.z = 150f;
            }
            else if( fx == FX.DESTROY_ALL_STONES )
            {
                localPos.z = 150f;
            }

            particle.transform.localPosition = localPos;
        }
        else
        {
            particle.transform.localPosition = fromPos;
            particle.transform.DOLocalMove( targetPos, moveDuration );
        }
    }

    /// <summary>
    /// Waits delay seconds, then fades over duration. If destroy is true, it returns the sprite to
    /// the main pool, so only main-pool sprites may be destroyed here.
    /// </summary>
    IEnumerator FadeOutSpriteCoroutine  ( tk2dSprite sprite, bool destroy, float delay, float duration )
    {
        if( delay > 0f )
        {
            yield return new WaitForSeconds( delay );
        }

        Tweener tweener = DOTweenUtils.FadeOut ( sprite, duration, false, 0.0f, Ease.OutQuad );
        if( destroy )
        {
            tweener.OnComplete (
                ()=>
                {
                    OnEffectSpriteDone( sprite );
                });
        }
    }

    /// <summary>
    /// The fade-in counterpart. With destroy set, the sprite goes back to the main pool when it
    /// becomes fully visible.
    /// </summary>
    IEnumerator FadeInSpriteCoroutine( tk2dSprite sprite, bool destroy, float delay, float duration )
    {
        if( delay > 0f )
        {
            yield return new WaitForSeconds( delay );
        }

        Tweener tweener = DOTweenUtils.FadeIn ( sprite, duration, false, 1f );
        if( destroy )
        {
            tweener.OnComplete (
                ()=>
                {
                    OnEffectSpriteDone( sprite );
                });
        }
    }

    /// <summary>
    /// Defaults are no delay and a 0.2 s fade.
    /// </summary>
    public void FadeInSprite( tk2dSprite sprite, bool destroy, float delay = 0f, float duration = 0.2f )
    {
        StartCoroutine( FadeInSpriteCoroutine( sprite, destroy, delay, duration ) );
    }
    /// <summary>
    /// destroy defaults to true, so a plain call recycles the sprite into the main pool.
    /// </summary>
    public void FadeOutSprite( tk2dSprite sprite, bool destroy = true, float delay = 0f, float duration = 0.2f )
    {
        StartCoroutine( FadeOutSpriteCoroutine( sprite, destroy, delay, duration ) );
    }

    /// <summary>
    /// Fades from 0 to 1 over duration, then back to 0 over another duration, 2 × duration in
    /// total. Only the fade-out recycles the sprite when destroy is true.
    /// </summary>
    public void FadeInOutSprite( tk2dSprite sprite, float duration, bool destroy )
    {
        Color startColor = sprite.color;
        startColor.a = 0f;
        sprite.color = startColor;
        startColor.a = 1f;
        DOTween.To ( ()=> sprite.color, x=> sprite.color = x, startColor, duration ).SetEase( Ease.Linear );
        startColor.a = 0f;
        Tweener tweener = DOTween.To ( ()=> sprite.color, x=> sprite.color = x, startColor, duration ).SetEase( Ease.Linear ).SetDelay( duration );
        if( destroy )
        {
            tweener.OnComplete( ()=>
            {
                OnEffectSpriteDone( sprite );
            });
        }
    }

    /// <summary>
    /// Moves a tile in an arc onto targetGrid. Y rises for half the duration to two rows above the
    /// higher of the two rows and then drops onto the target, while X moves linearly the whole
    /// time. The tile is scaled up and drawn on top during the flight. The returned tween is the
    /// final drop.
    /// </summary>
    public Tweener JumpTileToTarget( Tile tile, Vector2 targetGrid, float duration )
    {
        float targetY;

        float halfSustain = duration * 0.5f;

        // Example: a tile in row 3 jumping to row 5 peaks at row 7, and one jumping to row 1 peaks
        // at row 5.
        if( targetGrid.y > tile.Grid.y )
        {
            targetY = targetGrid.y + 2;
        }
        else
        {
            targetY = tile.Grid.y + 2;
        }

        Vector2 targetPos = targetGrid;
        targetPos.y = targetY;

        Vector3 pos3d = GameUtils.GetTilePosition( targetPos, tile.Size );
        tile.transform.DOLocalMoveY( pos3d.y, halfSustain ).SetEase( Ease.OutQuad );
        tile.transform.DOLocalMoveX( pos3d.x, duration ).SetEase( Ease.Linear );
        // Grows to 1.4 on the way up and returns to 1 over the last 10% of the duration.
        tile.transform.DOScale( 1.4f, halfSustain );
        // The original order is captured before raising it to 190, so OnJumpTileEnded can restore
        // it when the tile lands.
        int defaultSortingOrder = tile.SortingOrder;
        tile.SetSortingLayer( 190 );
        tile.transform.DOScale( 1.0f, duration * 0.1f ).SetDelay ( duration * 0.9f ).SetEase( Ease.Linear );

        pos3d = GameUtils.GetTilePosition( targetGrid, tile.Size );
        return tile.transform.DOLocalMoveY( pos3d.y, halfSustain ).SetEase( Ease.InQuad ).SetDelay( halfSustain ).OnComplete(
        ()=>
        {
            OnJumpTileEnded( tile, defaultSortingOrder );
        });
    }

    void OnJumpTileEnded( Tile tile, int defaultSortingOrder )
    {
        tile.SetSortingLayer( defaultSortingOrder );
    }

    /// <summary>
    /// Tints to toColor over 0.075 s and yoyos back, so the sprite ends at its original colour
    /// after 0.15 s.
    /// </summary>
    public Tweener FlashToColor( tk2dSprite sprite, Color toColor )
    {
        float duration = 0.15f;
        return DOTween.To ( ()=>sprite.color, x => sprite.color = x, toColor, duration * 0.5f ).SetEase( Ease.Linear ).SetLoops(2, LoopType.Yoyo );
    }

    /// <summary>
    /// Converts 0–255 channel values to Unity's 0–1 range. For example, 255, 128, 0 becomes 1,
    /// about 0.5, 0.
    /// </summary>
    public void FadeToColor( tk2dSprite sprite, int r, int g, int b )
    {
        Color toColor = new Color( r / 255f, g / 255f, b / 255f );
        FadeToColor( sprite, toColor );
    }

    public void FadeToColor( tk2dSprite sprite, Color color )
    {
        float duration = 0.2f;
        DOTween.To ( ()=>sprite.color, x => sprite.color = x, color, duration ).SetEase( Ease.Linear );
    }

    /// <summary>
    /// Scales to 1.5 and back while turning -80 degrees per loop for 5 loops. The sprite fades in
    /// and out and is returned to the main pool after 2 × duration.
    /// </summary>
    public void RotateFadeInOutSprite( tk2dSprite sprite, float duration, bool destroy )
    {
        sprite.transform.DOScale ( 1.5f, duration ).SetEase( Ease.Linear );
        sprite.transform.DOScale ( 1f, duration ).SetDelay( duration ).SetEase( Ease.Linear );
        sprite.transform.DOLocalRotate( new Vector3( 0, 0, -80f ), duration, RotateMode.Fast ).SetEase(Ease.Linear).SetLoops (5, LoopType.Incremental );
        FadeInOutSprite( sprite, duration, true );
    }

    /// <summary>
    /// Moves to targetPos and doubles its scale over 0.1 s. It then fades over 0.2 s and is
    /// returned to the main pool.
    /// </summary>
    public void MoveToAndFadeOut( tk2dSprite sprite, Vector3 targetPos )
    {
        float duration = 0.1f;
        sprite.transform.DOLocalMove ( targetPos, duration ).SetEase( Ease.OutQuad );
        Vector3 scale = sprite.transform.localScale;
        scale *= 2;
        sprite.transform.DOScale ( scale, duration );
        FadeOutSprite( sprite, true, duration );
    }

    /// <summary>
    /// Punches the unit's rotation and position together for 0.12 s. For units other than aliens
    /// that have an HP bar, it calls SetHPBarParent(true) first and SetHPBarParent(false) when the
    /// sequence completes.
    /// </summary>
    public Sequence ShakeUnitSprite( TileUnit unit )
    {   
        // move hp bar away
        if( unit.m_hpBar != null && unit.TileType != TILE_TYPE.ALIEN )
        {
            unit.SetHPBarParent ( true );
        }

        Sequence seq = DOTween.Sequence();
        seq.OnComplete(
            ()=>
            {
                OnUnitEffectSpriteDone( unit );
            });
        Vector3 punchAngle = new Vector3( 0f, 0f, -20f );
        Vector3 pos = new Vector3( 25f, 0f, 0f );
        float duration = 0.12f;
        seq.Append ( unit.transform.DOPunchRotation( punchAngle, duration, 10, 1f ) );
        seq.Join( unit.transform.DOPunchPosition( pos, duration, 20, 1f ) );

        return seq;
    }

    /// <summary>
    /// Squashes the transform to 1.2 by 0.8 and bounces it back to scale 1, 0.08 s each. The
    /// sequence is returned for the caller to manage.
    /// </summary>
    public Sequence ShowIdleEffect( Transform trans )
    {
        float duration = 0.08f;

        Sequence sequence = DOTween.Sequence ();
        Vector3 tmpScale = new Vector3( 1.2f, 0.8f, 1f );
        sequence.Append( DOTween.To ( ()=>trans.localScale, x => trans.localScale = x, tmpScale, duration ).SetEase( Ease.OutQuad ) );
        sequence.Append( DOTween.To ( ()=>trans.localScale, x => trans.localScale = x, Vector3.one, duration ).SetEase( Ease.OutBounce ) );

        return sequence;
    }

    /// <summary>
    /// Puts the camera back at x 0 and y 0 after a shake or punch, keeping z. Later punches rely on
    /// this when they build their vector from the current position.
    /// </summary>
    void OnCameraShaken()
    {
        Vector3 reset = m_cameraTransform.localPosition;
        reset.x = 0;
        reset.y = 0;
        m_cameraTransform.localPosition = reset;
    }

    /// <summary>
    /// Only deactivates the particle. It is not pushed to any stack here.
    /// </summary>
    void OnParticleEffectDone( ParticleSystem particle )
    {
        particle.gameObject.SetActive( false );
    }

    void OnHealDotReachesEndPoint( tk2dSprite eft, Vector3 endPos, Vector3 startPos, float speed )
    {
        eft.transform.localPosition = startPos;
        eft.transform.DOLocalMove( endPos, speed ).SetSpeedBased( true ).OnComplete(
            ()=>
            {
                OnHealDotReachesEndPoint( eft, endPos, startPos, speed );
            });
    }

    /// <summary>
    /// Second leg of a collectible flight: a speed-based ease-in from the burst point to the UI
    /// target.
    /// </summary>
    void OnSpriteDidFlyOut( tk2dSprite eft, Vector3 targetPos, float speed, COLLECTIBLE_TYPE type )
    {
        eft.transform.DOLocalMove( targetPos, speed ).SetEase( Ease.InQuad ).SetSpeedBased(true ).OnComplete(
            ()=>
            {
                OnSpriteDidFlyToDestination( eft, type );
            });
    }

    /// <summary>
    /// Notifies listeners once for this sprite and then recycles it into the main pool.
    /// </summary>
    void OnSpriteDidFlyToDestination( tk2dSprite eft, COLLECTIBLE_TYPE type )
    {
        if( OnSpriteDidFlyOutCallback != null ) 
        {
            OnSpriteDidFlyOutCallback( type );
        }

        OnEffectSpriteDone( eft );
    }

    /// <summary>
    /// Jumps any remaining tweens on the transform to their end without callbacks before pooling.
    /// This keeps a tween from moving the sprite after it is reused.
    /// </summary>
    void OnEffectSpriteDone( tk2dSprite sprite )
    {
        sprite.transform.DOComplete( false );
        AddEffectObjectToPool( sprite, false );
    }

    /// <summary>
    /// Same as OnEffectSpriteDone, but returns the sprite to the game effect pool.
    /// </summary>
    void OnGameEffectSpriteDone( tk2dSprite sprite )
    {
        sprite.transform.DOComplete( false );
        AddEffectObjectToPool( sprite, true );
    }

    void OnSlicedEffectSpriteDone( tk2dSlicedSprite sprite )
    {
        sprite.transform.DOComplete( false );
        AddSlicedEffectObjectToPool( sprite );
    }

    /// <summary>
    /// Recycles the laser sprite and turns off its charge particle together, once the laser fade
    /// ends.
    /// </summary>
    void OnLaserEffectDone( tk2dSlicedSprite sprite, ParticleSystem particle )
    {
        sprite.transform.DOComplete( false );
        AddSlicedEffectObjectToPool( sprite );

        particle.gameObject.SetActive( false );
    }

    void OnUnitEffectSpriteDone( TileUnit unit )
    {
        if( unit.m_hpBar != null && unit.TileType != TILE_TYPE.ALIEN )
        {
            unit.SetHPBarParent ( false );
        }
    }

    /// <summary>
    /// Kills the transform's tweens and releases one running action. The count is clamped at zero,
    /// so an extra release cannot push RunningActions negative.
    /// </summary>
    void OnTweenFinished( Transform trans )
    {
        trans.DOKill( false );
        m_runningActions --;
        if( m_runningActions < 0 )
        {
            m_runningActions = 0;
        }
    }
}
