/*
 * Engine stand-in: addressable asset references. An AssetReference's Asset stays null until
 * Addressables loads it.
 */
namespace UnityEngine.AddressableAssets
{
    public class AssetReference
    {
        internal readonly Object stored;
        public Object Asset { get; internal set; }

        /// <summary>Host: a reference to an asset that is not loaded yet.</summary>
        public AssetReference(Object asset) { stored = asset; }

        /// <summary>Loads the asset and keeps it on this reference.</summary>
        public AsyncOperationHandle<T> LoadAssetAsync<T>() where T : Object => Addressables.LoadAssetAsync<T>(this);
    }

    public static class Addressables
    {
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object
        {
            AssetReference reference = (AssetReference)key;
            reference.Asset = reference.stored;
            return new AsyncOperationHandle<T>(reference.Asset as T);
        }
    }

    public struct AsyncOperationHandle<T>
    {
        readonly T result;
        internal AsyncOperationHandle(T result) { this.result = result; }
        public T WaitForCompletion() => result;
    }
}
