/*
 * Keeps its object alive across scene loads while the UiManager daily-gift coroutine runs, then
 * removes only this component.
 */
using System.Collections;
using UnityEngine;

public class DailyGift : MonoBehaviour
{
    private void Start()
    {
        DontDestroyOnLoad(this);
        StartCoroutine(DailyGiftIEnumerator());
    }

    private IEnumerator DailyGiftIEnumerator()
    {
        yield return Assets.Scripts.UiManager.Instance.DailyGiftDrawingsEnumerator();
        DestroyImmediate(this);
    }
}
