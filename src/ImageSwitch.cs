using UnityEngine;
using UnityEngine.UI;

public class ImageSwitch : MonoBehaviour
{

    public Sprite[] spirteList;

    private Image image;

    private int index = 0;

    private float time = 0;

    // Use this for initialization
    void Start()
    {
        image = GetComponent<Image>();
    }

    // Update is called once per frame
    void Update()
    {
        time += Time.deltaTime;

        // Frames advance every 0.3 s. After the last sprite, index wraps to 0.
        if (time > 0.3f)
        {
            if (index < spirteList.Length)
            {
                DrawSprite(index);
                index++;
            }
            else
            {
                index = 0;
                DrawSprite(index);
                index++;
            }

            time = 0;
        }
    }

    void DrawSprite(int _index)
    {
        image.overrideSprite = spirteList[_index];
    }
}
