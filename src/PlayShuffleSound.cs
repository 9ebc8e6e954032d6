/*
 * While enabled, waits a second and checks whether messageText shows the shuffling text; if so it
 * plays the shuffle sound and checks again three seconds later. Once the text differs, the loop
 * ends until the object is enabled again.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PlayShuffleSound : MonoBehaviour
{
    public Text messageText;
    Coroutine shuffleSoundCoroutine;

    private void Start()
    {
        
    }

    private void OnEnable()
    {
        shuffleSoundCoroutine = StartCoroutine(PlayShuffleSoundLoop());
    }

    private void OnDisable()
    {
        StopCoroutine(shuffleSoundCoroutine);
    }

    private IEnumerator PlayShuffleSoundLoop()
    {
        yield return new WaitForSeconds(1);
        if (messageText.text.Equals("Shuffling cards...."))
        {
            SoundManager.Instance.PlayOneShot(SoundManager.SoundState.Shuffle, 1);

            yield return new WaitForSeconds(2);
            if (gameObject.activeSelf)
            {
                // Storing the new coroutine lets OnDisable stop the one currently running.
                shuffleSoundCoroutine = StartCoroutine(PlayShuffleSoundLoop());
            }
        }
    }
}
