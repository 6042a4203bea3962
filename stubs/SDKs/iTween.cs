// Stand-in for the iTween script: MoveTo moves the object to the target in a straight line over the time.
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public static void MoveTo(GameObject target, Vector3 position, float time) =>
        MoveTo(target, new Hashtable { { "position", position }, { "time", time } });

    public static void MoveTo(GameObject target, Hashtable args)
    {
        var tween = target.AddComponent<iTween>();
        tween.StartCoroutine(tween.Move((Vector3)args["position"], args.ContainsKey("time") ? System.Convert.ToSingle(args["time"]) : 1f));
    }

    IEnumerator Move(Vector3 to, float time)
    {
        Vector3 from = transform.position;
        for (float t = 0; t < time; t += Time.deltaTime)
        {
            transform.position = Vector3.Lerp(from, to, t / time);
            yield return null;
        }
        transform.position = to;
        Destroy(this);
    }
}
