using UnityEngine;

/// <summary>
/// Start component placed in the AR scene; starts the game.
/// </summary>
public class GameMainMono : MonoBehaviour
{
    void Start()
    {
        GameMain.Instance.Init();
    }
}
