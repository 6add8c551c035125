// Stand-in of the asset bundle manager, for running the game's scripts here: a machine's bundle
// holds its scene, which is loaded from the engine stand-in's registry of scenes.
using System.Collections;
using UnityEngine;

namespace AssetBundles
{
    public abstract class AssetBundleLoadOperation : IEnumerator
    {
        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return !IsDone();
        }

        public void Reset()
        {
        }

        public abstract bool IsDone();
    }

    public class AssetBundleLoadManifestOperation : AssetBundleLoadOperation
    {
        public override bool IsDone()
        {
            return true;
        }
    }

    public class AssetBundleLoadLevelOperation : AssetBundleLoadOperation
    {
        readonly AsyncOperation operation;

        public AssetBundleLoadLevelOperation(AsyncOperation operation)
        {
            this.operation = operation;
        }

        public override bool IsDone()
        {
            return operation.isDone;
        }
    }

    public static class AssetBundleManager
    {
        public static AssetBundleLoadManifestOperation Initialize()
        {
            Debug.Log("[AssetBundleManager] Initialize");
            return new AssetBundleLoadManifestOperation();
        }

        public static AssetBundleLoadOperation LoadLevelAsync(string assetBundleName, string levelName, bool isAdditive)
        {
            Debug.Log("[AssetBundleManager] LoadLevelAsync " + assetBundleName + " " + levelName);
            // The bundle name is only logged and isAdditive is ignored: the scene loads by level
            // name alone, where the real manager loads the bundle first and honours isAdditive.
            return new AssetBundleLoadLevelOperation(Application.LoadLevelAsync(levelName));
        }

        public static void UnloadAssetBundle(string assetBundleName)
        {
            Debug.Log("[AssetBundleManager] UnloadAssetBundle " + assetBundleName);
        }
    }
}
