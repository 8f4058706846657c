/*
 * Spins the progress bar sprite one full turn every 0.6 seconds at constant speed, looping until
 * StopAnimation kills the tween.
 */
using UnityEngine;
using DG.Tweening;

public class ProgressUI : MonoBehaviour
{
    public tk2dSprite m_progressBar;

    private Tweener m_tweener;

    public void StartAnimation()
    {
        m_progressBar.transform.localEulerAngles = Vector3.zero;
        Vector3 desRotation = new Vector3(0f, 0f, 360f);
        m_tweener = DOTween.To(() => m_progressBar.transform.localEulerAngles,
                                            x => m_progressBar.transform.localEulerAngles = x, desRotation, 0.6f)
                                            .SetLoops(-1, LoopType.Restart)
                                            .SetEase(Ease.Linear);
    }

    public void StopAnimation()
    {
        // Must follow StartAnimation, since m_tweener is null when no tween is running.
        m_tweener.Kill();
        m_tweener = null;
    }
}
