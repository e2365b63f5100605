/// <summary>
/// Asset warm-up, called through PreloadInterface.LoadAssetsFromBehaviours.
/// </summary>
public interface IPreloadable
{
    void PreloadAssets();
}
