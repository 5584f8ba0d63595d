/// <summary>
/// The same downloader for a plain UI Image: CircleImage is an Image, so the circle downloader
/// serves both.
/// </summary>
public class AsyncImageDownload : AsyncCircleImageDownload
{
}
