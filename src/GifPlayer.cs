using UnityEngine;
using OldMoatGames;

public class GifPlayer : MonoBehaviour
{
    public OldMoatGames.AnimatedGifPlayer AnimatedGifPlayer;
    public string filename;
    public bool needScaleToFitUI = true;

    private void Awake()
    {
        //add event
        AnimatedGifPlayer = GetComponent<AnimatedGifPlayer>();
        AnimatedGifPlayer.AutoPlay = true;
        AnimatedGifPlayer.OnReady += OnGifLoaded;
        AnimatedGifPlayer.OnLoadError += OnGifLoadError;
    }

    void OnDestroy()
    {
        //remove event - always remember to clean up after yourself
        AnimatedGifPlayer.OnReady -= OnGifLoaded;
        AnimatedGifPlayer.OnLoadError -= OnGifLoadError;
    }

    // Use this for initialization
    void Start()
    {
		Play ();
    }

    //event is called once the GIF has been loaded and is ready to be played
    private void OnGifLoaded()
    {
        //play the GIF, which has also been set to autoplay
        if (needScaleToFitUI)
        {
            // When needScaleToFitUI is false, playback relies on the AutoPlay set in Awake.
            AnimatedGifPlayer.Play();
        }

        Debug.Log("GIF size: width: " + AnimatedGifPlayer.Width + "px, height: " + AnimatedGifPlayer.Height + " px");
    }

    void Rotate180()
    {
        this.transform.localRotation = Quaternion.Euler(0f, 0f, 180);
    }

    private void OnGifLoadError()
    {
        Debug.Log("Error Loading GIF");
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void Play()
    {
        //if a GIF is playing or loading, ignore the play request
        if (AnimatedGifPlayer.State == GifPlayerState.Playing || AnimatedGifPlayer.State == GifPlayerState.Loading)
        {
            return;
        }


        // With an empty filename the request does nothing.
        if(!string.IsNullOrEmpty(filename)){
            AnimatedGifPlayer.FileName = filename;

            //finally, call the initialize method on the GIF player
            AnimatedGifPlayer.Init();
        }

    }
}
