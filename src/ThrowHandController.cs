/*
 * On start, waits 1.5 s, then starts an iTween move of this object to one screen height below the
 * HUD throw button. The move also lasts 1.5 s. The release sound and the released-hand sprite are
 * applied right away, as the tween begins, not when it ends.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ThrowHandController : MonoBehaviour
{
    public Image handVisu;
    public Sprite releasedHandSprite;
    public AudioClip releaseSound;

    void Start()
    {
        StartCoroutine(ReleaseRoutine());
    }

    IEnumerator ReleaseRoutine()
    {
        // Used as both the initial wait and the tween duration.
        float moveTime = 1.5f;
        yield return new WaitForSeconds(moveTime);

        Vector3 handPos = Dir.hud.throwButton.transform.position - new Vector3(0, Screen.height, 0);
        var args = new Hashtable();
        args.Add("time", moveTime);
        args.Add("position", handPos);

        iTween.MoveTo(gameObject, args);

        Dir.gm.PlayAudioEffect(releaseSound);

        handVisu.sprite = releasedHandSprite;
    }
}
