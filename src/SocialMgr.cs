/*
 * Keeps a component reachable through a static field across scene loads.
 */
using UnityEngine;

public class SocialMgr : MonoBehaviour {
  public static SocialMgr Inst;
  void Awake() {
      // Each Awake overwrites Inst, so the most recently awakened instance wins.
      Inst = this;
      DontDestroyOnLoad(gameObject);
      EnsureInitialized();
  }
  void EnsureInitialized() {
  }
}
