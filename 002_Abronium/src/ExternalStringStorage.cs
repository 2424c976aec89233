/// <summary>
/// Keys of the asset names held by ExternalStringStorage.
/// </summary>
public enum ExternalStorageKeys
{
    ANIMATED_LOADING_VECTOR_FRAMES_ASSET,
    TRANSITION_VIEW_ASSET
}

/// <summary>
/// Looks up an asset name by its key; the name held for a key is the key's own name.
/// </summary>
public static class ExternalStringStorage
{
    public static string GetStringValue(ExternalStorageKeys key)
    {
        return key.ToString();
    }
}
