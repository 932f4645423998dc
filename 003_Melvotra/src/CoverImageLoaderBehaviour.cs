/*
 * Loads cover textures into RawImages, spreading disk loads over frames and keeping loaded
 * textures in a cache of three parallel lists indexed together. SetRawImageTexture applies a
 * cached texture at once or queues the image and address. A coroutine started in Awake takes a few
 * queued entries each frame and loads them through LoadTexture, which caches only textures that
 * exist locally. UnloadTextures destroys flagged textures and empties the cache while keeping
 * pending requests queued.
 */
using System.Collections.Generic;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.UI;

// Retain textures in Cache as long as this script's gameobject is alive

public class CoverImageLoaderBehaviour : MonoBehaviour
{
    public List<string> CacheKey = new List<string>();
    public List<Texture2D> CacheVal = new List<Texture2D>();
    /// <summary>
    /// Destroy flag per entry, set from a second existence check when the entry is added.
    /// ReloadTexture leaves an existing flag unchanged.
    /// </summary>
    public List<bool> CacheSafeDelete = new List<bool>();
    private List<RawImage> RawImagesToSet = new List<RawImage>();
    private List<string> AddressesToSet = new List<string>();
    /// <summary>
    /// Doubled to 6 in Awake on newer iOS devices.
    /// </summary>
    private int MaxCoverLoadPerFrame = 3;
    public MyCabinetMenuBehaviour MyCabinet;

    void Awake() {
        StartCoroutine(ImageLoaderCorouitine());
        if (SETTINGS.IOS_DEVICE_NEW)
            MaxCoverLoadPerFrame = MaxCoverLoadPerFrame * 2;
    }

    System.Collections.IEnumerator ImageLoaderCorouitine()
    {
        while (true)
        {
            // Each pass takes the head of both queues while l grows, so it stops when l meets the
            // shrinking count. With 3 queued and a limit of 3, two load now and one loads next
            // frame. A null or destroyed image is dropped without loading.
            if (RawImagesToSet.Count > 0)
                for (int l = 0; l < MaxCoverLoadPerFrame && l < RawImagesToSet.Count; l++)
                {
                    if (RawImagesToSet[0] != null)
                    {
                        RawImagesToSet[0].color = Color.white;
                        RawImagesToSet[0].texture = LoadTexture(AddressesToSet[0]);
                    }

                    RawImagesToSet.RemoveAt(0);
                    AddressesToSet.RemoveAt(0);
                }

            yield return null;
        }
    }

    /// <summary>
    /// Cache hits are applied immediately. Misses wait for the coroutine, and the image colour is
    /// set to white only when its texture arrives.
    /// </summary>
    public void SetRawImageTexture(RawImage ri, string address) {

        int CacheIndex = CacheKey.IndexOf(address);
        if (CacheIndex > -1)
        {
            ri.color = Color.white;
            ri.texture = CacheVal[CacheIndex];
            return;
        }

        RawImagesToSet.Add(ri);
        AddressesToSet.Add(address);
    }

    Texture2D LoadTexture(string address)
    {
        int CacheIndex = CacheKey.IndexOf(address);

        // Textures missing locally are still requested from the loader but not cached, so each
        // request for them loads again.
        if (CacheIndex == -1)
            if (PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.TextureExists(address))
            {
                CacheKey.Add(address);
                CacheVal.Add(PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.LoadLocalTexture2D(address));
                CacheSafeDelete.Add(PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.TextureExists(address));
                CacheIndex = CacheVal.Count - 1;
            }
            else
                return PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.LoadLocalTexture2D(address);

        return CacheVal[CacheIndex];
    }

    public int GetNumberOfTexturesInCache() {
        return CacheKey.Count;
    }

    public bool ContainsTexture(string address)
    {
        return CacheKey.IndexOf(address) > -1;
    }

    /// <summary>
    /// Refreshes a cached entry in place, or adds it when the file exists locally. A missing,
    /// uncached texture is ignored.
    /// </summary>
    public void ReloadTexture(string address)
    {
        int CacheIndex = CacheKey.IndexOf(address);

        if (CacheIndex > -1)
            CacheVal[CacheIndex] = PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.LoadLocalTexture2D(address);
        else
        {
            if (PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.TextureExists(address))
            {
                CacheKey.Add(address);
                CacheVal.Add(PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.LoadLocalTexture2D(address));
                CacheSafeDelete.Add(PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.TextureExists(address));
            }
        }
    }
    public void UnloadTextures()
    {
        // Stops the loader coroutine too; it is started again once the cache is cleared.
        StopAllCoroutines();

        for (int l = 0; l < CacheVal.Count; l++)
            if (CacheSafeDelete[l])
            {
                Destroy(CacheVal[l]);
            }

        CacheKey = new List<string>();
        CacheVal = new List<Texture2D>();
        CacheSafeDelete = new List<bool>();

        StartCoroutine(ImageLoaderCorouitine());
    }
}
