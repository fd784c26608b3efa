/*
 * Abstract storage contract for byte blobs addressed by table and key; create and update report a
 * bool to a callback, and reads hand back bytes.
 */
using System;

public abstract class StorageSystemBase
{
    public abstract void CreateBlob(string table, string key, byte[] data, Action<bool> completionHandler);
    public abstract void UpdateBlob(string table, string key, byte[] data, Action<bool> completionHandler);
    public abstract void GetBlob(string table, string key, Action<byte[]> completionHandler);
    /// <summary>
    /// Unlike the other three methods, deletion takes several keys at once and has no completion
    /// callback.
    /// </summary>
    public abstract void DeleteBlobs(string table, string[] keys);
}
