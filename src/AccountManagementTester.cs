/*
 * When the component starts, a coroutine instantiates the account manager prefab and destroys that
 * new instance in the same step.
 */
using System.Collections;
using UnityEngine;

public class AccountManagementTester : MonoBehaviour
{
    private void Start()
    {
        StartCoroutine(RunTestsRoutine());
    }

    private IEnumerator RunTestsRoutine()
    {
        OurAccountManager newObject = Instantiate(Dir.gm.accountManagerPrefab);

        Destroy(newObject.gameObject);
        yield break;
    }
}
