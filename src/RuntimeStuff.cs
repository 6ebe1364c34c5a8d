/*
 * Instantiates each listed prefab on Awake, then destroys its own GameObject.
 */
using UnityEngine;

public class RuntimeStuff : MonoBehaviour {
    public GameObject[] prefabs;

    void Awake() {
        foreach (var p in prefabs) {
            Instantiate(p);
        }
        Destroy(gameObject);
    }
}
